using UnityEngine;
using System;

/// <summary>
/// One bone turned by HeadLookController. The character scripts set effect (0..1): the aiming segments while aiming,
/// the others while only looking.
/// </summary>
[Serializable]
public class HeadLookSegment
{
	public Transform bone;
	public float effect = 1;
	public bool useForAiming;
	public float maxAngle = 60;
	[NonSerialized] public Quaternion animatedRotation;
	[NonSerialized] public Quaternion lookedRotation;
}

/// <summary>
/// Turns the segments' bones (spine to head) toward targetTransform after the animation has posed them. The turn from
/// the character's facing to the target, at most maxAngle per bone, is shared among the bones by their effect, so the
/// whole chain turns once when the effects add up to 1 or more.
/// </summary>
[Serializable]
public class HeadLookController : MonoBehaviour
{
	public Transform targetTransform;
	public HeadLookSegment[] segments;

	public virtual void LateUpdate()
	{
		float total = 0;
		foreach (HeadLookSegment s in segments)
		{
			if (s.bone == null) continue;
			// A bone still in our last pose was not posed again by an animation: go back to its animated pose first.
			if (s.bone.localRotation == s.lookedRotation) s.bone.localRotation = s.animatedRotation;
			s.animatedRotation = s.bone.localRotation;
			total += Mathf.Clamp01(s.effect);
		}
		foreach (HeadLookSegment s in segments)
		{
			if (s.bone == null) continue;
			if (targetTransform != null && total > 0)
			{
				Vector3 direction = targetTransform.position - s.bone.position;
				Quaternion turn = Quaternion.FromToRotation(transform.forward, direction);
				float angle = Vector3.Angle(transform.forward, direction);
				if (angle > s.maxAngle) turn = Quaternion.Slerp(Quaternion.identity, turn, s.maxAngle / angle);
				s.bone.rotation = Quaternion.Slerp(Quaternion.identity, turn, Mathf.Clamp01(s.effect) / Mathf.Max(1, total)) * s.bone.rotation;
			}
			s.lookedRotation = s.bone.localRotation;
		}
	}
}

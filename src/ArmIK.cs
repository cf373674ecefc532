using UnityEngine;
using System;

/// <summary>
/// One arm of ArmIK: three bones, the point the hand is brought to (aimWeapon, e.g. a gun's left-hand grip) and the
/// weight of the correction (adjustment, 0 = animated pose, 1 = hand on the point).
/// </summary>
[Serializable]
public class IKArm
{
	public Transform upperArm;
	public Transform forearm;
	public Transform hand;
	public Transform aimWeapon;
	public float adjustment;
}

/// <summary>
/// Two-bone arm IK after the animation: the elbow bends in its present plane so that the hand reaches aimWeapon and
/// takes its rotation, weighted by adjustment.
/// </summary>
[Serializable]
public class ArmIK : MonoBehaviour
{
	public IKArm[] arms = new IKArm[] { new IKArm() };

	public virtual void LateUpdate()
	{
		foreach (IKArm arm in arms)
		{
			if (arm.aimWeapon == null || arm.upperArm == null || arm.forearm == null || arm.hand == null || arm.adjustment <= 0) continue;
			float weight = Mathf.Clamp01(arm.adjustment);
			Vector3 shoulder = arm.upperArm.position;
			Vector3 elbow = arm.forearm.position;
			Vector3 target = Vector3.Lerp(arm.hand.position, arm.aimWeapon.position, weight);
			float upper = Vector3.Distance(shoulder, elbow);
			float lower = Vector3.Distance(elbow, arm.hand.position);
			Vector3 toTarget = target - shoulder;
			float reach = Mathf.Clamp(toTarget.magnitude, Mathf.Abs(upper - lower) + 0.001f, upper + lower - 0.001f);
			if (toTarget.magnitude < 0.0001f || upper < 0.0001f) continue;
			Vector3 axis = toTarget.normalized;
			// The elbow is put where both bone lengths meet, on the side where it bends now (law of cosines).
			float along = (upper * upper - lower * lower + reach * reach) / (2 * reach);
			Vector3 bend = (elbow - shoulder) - Vector3.Project(elbow - shoulder, axis);
			if (bend.sqrMagnitude < 0.000001f) bend = arm.upperArm.rotation * -Vector3.up - Vector3.Project(arm.upperArm.rotation * -Vector3.up, axis);
			Vector3 newElbow = shoulder + axis * along + bend.normalized * Mathf.Sqrt(Mathf.Max(0, upper * upper - along * along));
			arm.upperArm.rotation = Quaternion.FromToRotation(elbow - shoulder, newElbow - shoulder) * arm.upperArm.rotation;
			arm.forearm.rotation = Quaternion.FromToRotation(arm.hand.position - arm.forearm.position, target - arm.forearm.position) * arm.forearm.rotation;
			arm.hand.rotation = Quaternion.Slerp(arm.hand.rotation, arm.aimWeapon.rotation, weight);
		}
	}
}

using UnityEngine;
using System;

/// <summary>
/// Turns the head bone with the view of the main camera after the animation has posed it; rotationMultiplier (0..1)
/// is the share of the turn (TPSAnimation sets it to 0 while shooting, busy or in third person view).
/// </summary>
[Serializable]
public class HeadLook : MonoBehaviour
{
	public Transform head;
	public float rotationMultiplier = 1;

	private Quaternion animatedRotation;
	private Quaternion lookedRotation;

	public virtual void LateUpdate()
	{
		if (head == null) return;
		// A head still in our last pose was not posed again by an animation: go back to its animated pose first.
		if (head.localRotation == lookedRotation) head.localRotation = animatedRotation;
		animatedRotation = head.localRotation;
		if (rotationMultiplier > 0 && Camera.main != null)
			head.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.FromToRotation(transform.forward, Camera.main.transform.forward), rotationMultiplier) * head.rotation;
		lookedRotation = head.localRotation;
	}
}

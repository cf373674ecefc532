using UnityEngine;
using System;

/// <summary>
/// Plain locomotion for the legs: once started (startAutomatically, which the character scripts set in Start) it adds
/// locomotionClip to the character's Animation as the looping "LocomotionSystem" state (an empty state without a
/// clip) that the character scripts weight, plays it at a speed that follows the ground speed of the
/// CharacterController (clipSpeed m/s at speed 1), and sends OnFootStrike every stepLength metres on the ground.
/// </summary>
[Serializable]
public class LegAnimator : MonoBehaviour
{
	public bool startAutomatically;
	public AnimationClip locomotionClip;
	public float clipSpeed = 1.5f;
	public float stepLength = 0.8f;

	private Animation a;
	private CharacterController controller;
	private AnimationState state;
	private float walked;

	public virtual void Update()
	{
		if (state == null)
		{
			if (!startAutomatically) return;
			a = GetComponentInChildren<Animation>();
			controller = GetComponent<CharacterController>();
			if (a == null) return;
			if (a["LocomotionSystem"] == null) a.AddClip(locomotionClip != null ? locomotionClip : new AnimationClip(), "LocomotionSystem");
			state = a["LocomotionSystem"];
			state.wrapMode = WrapMode.Loop;
			a.Play("LocomotionSystem");
		}
		if (controller == null) return;
		Vector3 velocity = controller.velocity;
		velocity.y = 0;
		state.speed = clipSpeed > 0 ? velocity.magnitude / clipSpeed : 1;
		if (!controller.isGrounded) return;
		walked += velocity.magnitude * Time.deltaTime;
		if (walked < stepLength) return;
		walked = 0;
		BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
	}
}

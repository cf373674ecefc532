/*
 * Settings for AIAnims' no-locomotion clips: speed, feet, and an unserialized footstep timer.
 */
using UnityEngine;
using System;

[Serializable]
public class AINoLocomotion {
	public bool hasNoLocomotion;
	public float speedMultiplier = 1f;
	public Transform leftFoot;
	public Transform rightFoot;
	public bool swapFoot;
	[NonSerialized] public float footstepTimer;
}

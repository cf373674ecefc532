using UnityEngine;
using System;

// Clips of one weapon slot of AIAnimation; the no-locomotion clips are used with AINoLocomotion.hasNoLocomotion.
[Serializable]
public class AIAnims {
	public string locomotionAnim = "locomotion";
	public AnimationClip aimingAnim;
	public AnimationClip shootAnim;
	public AnimationClip reloadAnim;
	public AnimationClip noLocomotionStand;
	public AnimationClip noLocomotionWalk;
	public AnimationClip noLocomotionRun;
	public int walkCycles = 1;
	public int runCycles = 1;
}

/*
 * Holds inspector settings for a first-person player. FPSMovement groups the touch joysticks, fire
 * tap count, turn speed and the speed multipliers for crouching, walking, water and low health.
 * FPSAnims groups the animation clips for each stance, aim and fire state, along with the
 * weapon-change timing.
 */
using UnityEngine;

[System.Serializable]
public class FPSMovement
{
	public Joystick     movementJoystick;
	public Joystick     jumpJoystick;
	public Joystick     aimJoystick;
	public Joystick     fireJoystick;
	public int			fireTapCount = 2;
	public float 		maxRotationSpeed = 540;
	public float        crouchMultiplier = 0.8f;
	public float        walkMultiplier = 0.5f;
	public bool         defaultIsWalk;
	public float        waterMultiplier = 0.6f;
	public float        depthToReduceSpeed = 0.6f;
	public float        minHealthMultiplier = 0.4f;
	/// <summary>
	/// Because it is non-serialized, canAim is not stored with the scene or prefab and starts true
	/// on every new instance.
	/// </summary>
	[System.NonSerialized]
	public bool         canAim = true;
}
[System.Serializable]
public class FPSAnims
{
	public Animation     animatedMesh;
	public AnimationClip standAnim;
	public AnimationClip standAimAnim;
	public AnimationClip standShootAnim;
	public AnimationClip walkAnim;
	public AnimationClip walkAimAnim;
	public AnimationClip walkShootAnim;
	public AnimationClip runAnim;
	public AnimationClip runAimAnim;
	public AnimationClip runShootAnim;
	public AnimationClip reloadAnim;
	public AnimationClip changeWeaponAnim;
	public bool          setTimeForChange;
	public float         timeForChangeWeapon = 0.3f;
	public AnimationClip deactivateAnimation;
	public AnimationClip jumpingAnimation;
	public AnimationClip[] idleAnimations;
}

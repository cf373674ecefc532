using UnityEngine;
using System;

// Clips and Animation state names of one weapon slot of the third-person player; an empty group name means none.
[Serializable]
public class TPSAnims
{
	public string normalGroup = "";
	public string crouchGroup = "";
	public string normalAimGroup = "";
	public string crouchAimGroup = "";
	public string normalFireGroup = "";
	public string crouchFireGroup = "";
	public AnimationClip reloadAnim;
	public AnimationClip crouchReloadAnim;
	public AnimationClip changeWeaponAnim;
	public AnimationClip crouchChangeWeapon;
	public bool setTimeForChange;
	public float timeForChangeWeapon = 0.3f;
	public bool alwaysSnapHandToWeapon;
	public AnimationClip noLocomotionStand;
	public AnimationClip noLocomotionStandAim;
	public AnimationClip noLocomotionStandFire;
	public AnimationClip noLocomotionCrouch;
	public AnimationClip noLocomotionCrouchAim;
	public AnimationClip noLocomotionCrouchFire;
}

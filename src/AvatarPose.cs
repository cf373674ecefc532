/*
 * Declares serializable avatar poses: stand and crouch, each with aiming variants, plus three
 * idles.
 */
using UnityEngine;

[System.Serializable]
public enum AvatarPose
{
Stand,
StandAim,
Crouch,
CrouchAim,
Idle,
Idle2,
Idle3
}

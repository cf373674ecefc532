using UnityEngine;
using System;

// FPSJumping plus the jump clip, where in it the jump starts, and how fast the landing dip comes (1/seconds).
[Serializable]
public class TPSJumping : FPSJumping
{
	public AnimationClip jumpingAnimation;
	public float jumpTimeStart;
	public float jumpLandCrouchAmount = 2;
}

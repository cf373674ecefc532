using UnityEngine;
using System;

// FPSIdle plus the body clips; with idleAnimSpine set the clips play on the upper body only.
[Serializable]
public class TPSIdle : FPSIdle
{
	public AnimationClip[] idleAnimations;
	public Transform idleAnimSpine;
}

using UnityEngine;
using System;

// FPSMovement plus aiming speed and the run/rest cycle used when hunger is on.
[Serializable]
public class TPSMovement : FPSMovement
{
	public float aimMultiplier = 0.6f;
	public float minRestTime = 3;
	public float maxRunTime = 10;
	public AudioClip restSound;
	[NonSerialized] public float currWalkMultiplier;
	[NonSerialized] public float lastRestTime;
	[NonSerialized] public float lastRunTime;
}

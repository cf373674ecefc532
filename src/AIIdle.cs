/*
 * Serializable idle settings (clips, a spine transform, sounds and a threshold) plus runtime
 * timers and flags.
 */
using UnityEngine;
using System;

[Serializable]
public class AIIdle {
	public AnimationClip[] idleAnimations;
	public Transform idleAnimSpine;
	public AudioClip[] idleSounds;
	public float idleTimeThreshold = 5f;
	/// <summary>
	/// NonSerialized: these are never saved and start at defaults.
	/// </summary>
	[NonSerialized] public bool doWaiting;
	[NonSerialized] public float idleTimer;
	[NonSerialized] public float idleLengthTimer;
	[NonSerialized] public AnimationClip waitingAnimation;
}

using UnityEngine;
using System;

// Jumping and falling are handled only when jumpingAnimation is set.
[Serializable]
public class AIJumping {
	public AnimationClip jumpingAnimation;
	public float jumpTimeStart;
	public AudioClip landingSound;
	public float fallTimeThreshold = 0.4f;
	public bool fallingDamage = true;
	public float injuredHeight = 5f;
	public float deadHeight = 10f;
	[NonSerialized] public bool doJumping;
	[NonSerialized] public bool jump;
	[NonSerialized] public float fallingTimer;
	[NonSerialized] public float startingHeight;
}

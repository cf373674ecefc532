/*
 * Serializable jump sounds, timings and fall-height settings, followed by runtime jump and fall
 * state that NonSerialized excludes from saved data.
 */
using System;
using UnityEngine;

[Serializable]
public class FPSJumping
{
    public AudioClip jumpingSound;
    public AudioClip landingSound;

    public float jumpLandCrouchTime    = 0.5f;
    public float fallTimeThreshold     = 0.2f;
    public bool fallingDamage          = true;
    public float injuredHeight         = 4f;
    public float deadHeight            = 8f;

    [NonSerialized] public bool doJumping;
    [NonSerialized] public bool jump;
    [NonSerialized] public bool superJump;
    /// <summary>
    /// Because it is not serialized, this starts true on every construction rather than being
    /// restored.
    /// </summary>
    [NonSerialized] public bool canJump                = true;
    [NonSerialized] public bool doJump;
    [NonSerialized] public float currJumpHeight;
    [NonSerialized] public float fallingTimer;
    [NonSerialized] public float startingHeight;
}

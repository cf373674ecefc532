/*
 * Holds serializable idle settings: idle clips, a spine transform, idle sounds and a threshold
 * that defaults to 5, plus runtime-only timers and state.
 */
using UnityEngine;

[System.Serializable]
public class AnimalIdle
{
    public AnimationClip[] idleAnim;
    public Transform idleAnimSpine;
    public AudioClip[] idleSounds;
    public float idleTimeThreshold;
    
    [System.NonSerialized]
    public bool doWaiting;

    [System.NonSerialized]
    public float idleTimer;
    [System.NonSerialized]
    public float idleLengthTimer;
    [System.NonSerialized]
    public AnimationClip waitingAnimation;

    public AnimalIdle ()
    {
        idleTimeThreshold = 5.0f;
    }
}

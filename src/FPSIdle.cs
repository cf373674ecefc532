/*
 * Serializable idle settings plus runtime idle state that NonSerialized keeps out of saved data.
 */
using System;
using UnityEngine;

[Serializable]
public class FPSIdle
{
    public AudioClip[] idleSounds;

    public float idleTimeThreshold = 5f;
    [NonSerialized] public bool doWaiting;
    [NonSerialized] public float idleTimer;
    [NonSerialized] public string waitingAnimation;
}

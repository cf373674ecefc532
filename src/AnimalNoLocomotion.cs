/*
 * Holds serializable settings for a standing, walk and run clip with cycle counts, a speed
 * multiplier and foot transforms. The defaults are one cycle each and a multiplier of 1.
 */
using UnityEngine;

[System.Serializable]
public class AnimalNoLocomotion
{
    public bool hasNoLocomotion;
    public AnimationClip standingAnim;
    public AnimationClip walkAnim;
    public AnimationClip runAnim;
    public int walkCycles;
    public int runCycles;
    public float speedMultiplier;
    public Transform leftFoot;
    public Transform rightFoot;
    public bool swapFoot;
    /// <summary>
    /// This timer is runtime-only and is not serialized.
    /// </summary>
    [System.NonSerialized]
    public float footstepTimer;

    public AnimalNoLocomotion ()
    {
        walkCycles = 1;
        runCycles = 1;

        speedMultiplier = 1.0f;
    }
}

/*
 * Holds serializable jump and fall settings: jump clips, start time, landing sound, fall threshold
 * and fall-damage heights. The runtime jump state below is not serialized.
 */
using UnityEngine;

[System.Serializable]
public class AnimalJumping
{
    public AnimationClip[] jumpAnim;
    public float jumpTimeStart;
    public AudioClip landingSound;

    public float fallTimeThreshold;
    public bool fallingDamage;

    public float injuredHeight;
    public float deadHeight;

    [System.NonSerialized]
    public bool doJumping;

    [System.NonSerialized]
    public bool jump;
    [System.NonSerialized]
    public float fallingTimer;
    [System.NonSerialized]
    public float startingHeight;
    [System.NonSerialized]
    public AnimationClip jumpingAnimation;

    public AnimalJumping ()
    {
        fallTimeThreshold = 0.4f;
        fallingDamage = true;

        // By default the injured height is set below the dead height.
        injuredHeight = 5.0f;
        deadHeight = 10.0f;
    }
}

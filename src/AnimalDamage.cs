/*
 * Holds serializable damage settings: impact clip arrays for four directions in light and heavy
 * variants, death clips per direction, and an impact stop flag and force. The constructor sets
 * stopOnImpact to true and impactForce to 0.02.
 */
using UnityEngine;

[System.Serializable]
public class AnimalDamage
{
    public AnimationClip[] impactFront;
    public AnimationClip[] impactBack;
    public AnimationClip[] impactLeft;
    public AnimationClip[] impactRight;

    public AnimationClip[] impactHeavyFront;
    public AnimationClip[] impactHeavyBack;
    public AnimationClip[] impactHeavyLeft;
    public AnimationClip[] impactHeavyRight;

    public bool stopOnImpact;
    public float impactForce;

    public AnimationClip[] deathFront;
    public AnimationClip[] deathBack;
    public AnimationClip[] deathLeft;
    public AnimationClip[] deathRight;

    /// <summary>
    /// This field and the one below are runtime state only. They are not serialized, so they are
    /// neither saved nor shown in the Inspector.
    /// </summary>
    [System.NonSerialized]
    public bool noRepeat;
    [System.NonSerialized]
    public AnimationClip damageAnimation;

    public AnimalDamage ()
    {
        stopOnImpact = true;
        impactForce = 0.02f;
    }
}

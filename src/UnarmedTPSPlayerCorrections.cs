using System;
using UnityEngine;
using UnityScript;
using UnityScript.Lang;

[Serializable]
[AddComponentMenu("Shooter Engine/Player/Unarmed TPSPlayer Corrections")]
public class UnarmedTPSPlayerCorrections : MonoBehaviour
{
    public AnimationClip noLocomotionStand;

    public float maxForwardSpeed;

    public float walkMultiplier;

    public float jumpLandCrouchAmount;

    public int idleAnimsSize;

    [HideInInspector]
    public bool checkAgain;

    private CharacterMotor cm;

    private Player player;

    private TPSAnimation tpsAnim;

    private float currForwardSpeed;

    private float currWalkMultiplier;

    private float currLandCrouchAmount;

    private bool unarmed;

    private UnityScript.Lang.Array idleAnimations;

    private int i;

    public UnarmedTPSPlayerCorrections()
    {
        maxForwardSpeed = 4f;
        walkMultiplier = 0.5f;
        idleAnimsSize = 1;
        unarmed = true;
    }

    /// <summary>
    /// Caches the armed values before any override so Update can restore them; the saved idle list
    /// must be taken here, before Update shrinks it.
    /// </summary>
    public virtual void Awake()
    {
        cm = ((Component)this).GetComponent<CharacterMotor>();
        player = ((Component)this).GetComponent<Player>();
        tpsAnim = ((Component)this).GetComponent<TPSAnimation>();
        currForwardSpeed = cm.movement.maxForwardSpeed;
        currWalkMultiplier = tpsAnim.tpsMovement.walkMultiplier;
        currLandCrouchAmount = tpsAnim.tpsJumping.jumpLandCrouchAmount;
        // Unarmed means the slot has no weapon object, is not held, or uses this component's stand
        // clip as its no-locomotion pose.
        bool flag = (UnityEngine.Object)player.weapons[player.currentWeapon].weapon == (UnityEngine.Object)null;
        if (!flag)
        {
            flag = !player.weapons[player.currentWeapon].hasWeapon;
        }

        if (!flag)
        {
            flag = (UnityEngine.Object)tpsAnim.tpsAnims[player.currentWeapon].noLocomotionStand == (UnityEngine.Object)noLocomotionStand;
        }

        unarmed = flag;
        idleAnimations = new UnityScript.Lang.Array((System.Collections.IEnumerable)tpsAnim.tpsIdle.idleAnimations);
    }

    public virtual void Update()
    {
        if ((UnityEngine.Object)player.weapons[player.currentWeapon].weapon == (UnityEngine.Object)null || !player.weapons[player.currentWeapon].hasWeapon || (UnityEngine.Object)tpsAnim.tpsAnims[player.currentWeapon].noLocomotionStand == (UnityEngine.Object)noLocomotionStand)
        {
            // Runs once per switch: unarmed is set false after applying, so it re-applies only
            // after an armed frame or when checkAgain is set.
            if (checkAgain || unarmed)
            {
                // Keeps the first idleAnimsSize saved clips; indexing the saved list assumes it
                // holds at least idleAnimsSize entries.
                if (Extensions.get_length((System.Array)tpsAnim.tpsIdle.idleAnimations) != idleAnimsSize)
                {
                    tpsAnim.tpsIdle.idleAnimations = ((AnimationClip[])(new AnimationClip[idleAnimsSize]));
                    i = 0;
                    while (i < Extensions.get_length((System.Array)tpsAnim.tpsIdle.idleAnimations))
                    {
                        AnimationClip[] animationClips = tpsAnim.tpsIdle.idleAnimations;
                        int num = i;
                        object obj1 = idleAnimations[i];
                        if (!(obj1 is AnimationClip))
                        {
                            // Entries come from an untyped Array, so they are coerced before
                            // storing.
                            obj1 = Boo.Lang.Runtime.RuntimeServices.Coerce(obj1, typeof(AnimationClip));
                        }

                        animationClips[num] = (AnimationClip)obj1;
                        i++;
                    }
                }

                cm.movement.maxForwardSpeed = maxForwardSpeed;
                tpsAnim.tpsMovement.currWalkMultiplier = walkMultiplier;
                tpsAnim.tpsJumping.jumpLandCrouchAmount = jumpLandCrouchAmount;
                checkAgain = false;
                unarmed = false;
            }
        }
        else if (checkAgain || !unarmed)
        {
            // A length equal to idleAnimsSize is taken as the trimmed unarmed list, so the full
            // saved list is copied back.
            if (Extensions.get_length((System.Array)tpsAnim.tpsIdle.idleAnimations) == idleAnimsSize)
            {
                tpsAnim.tpsIdle.idleAnimations = ((AnimationClip[])(new AnimationClip[idleAnimations.length]));
                i = 0;
                while (i < Extensions.get_length((System.Array)tpsAnim.tpsIdle.idleAnimations))
                {
                    AnimationClip[] animationClips1 = tpsAnim.tpsIdle.idleAnimations;
                    int num1 = i;
                    object obj2 = idleAnimations[i];
                    if (!(obj2 is AnimationClip))
                    {
                        obj2 = Boo.Lang.Runtime.RuntimeServices.Coerce(obj2, typeof(AnimationClip));
                    }

                    animationClips1[num1] = (AnimationClip)obj2;
                    i++;
                }
            }

            cm.movement.maxForwardSpeed = currForwardSpeed;
            tpsAnim.tpsMovement.currWalkMultiplier = currWalkMultiplier;
            tpsAnim.tpsJumping.jumpLandCrouchAmount = currLandCrouchAmount;
            checkAgain = false;
            unarmed = true;
        }
    }

    public virtual void Main()
    {
    }
}

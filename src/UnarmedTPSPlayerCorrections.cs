/*
 * Each frame, checks whether the current weapon slot counts as unarmed. It is unarmed when the
 * slot has no weapon object, hasWeapon is false, or its noLocomotionStand clip equals this
 * component's clip. On entering that state it cuts the idle list to idleAnimsSize clips and
 * applies the unarmed speed, walk multiplier and land crouch. On leaving it, it restores the full
 * idle list and the values saved in Awake. The unarmed field is true while the unarmed settings
 * are not applied, so each switch is done once unless checkAgain forces it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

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

    private List<AnimationClip> idleAnimations;

    private int i;

    public UnarmedTPSPlayerCorrections()
    {
        maxForwardSpeed = 4f;
        walkMultiplier = 0.5f;
        idleAnimsSize = 1;
        unarmed = true;
    }

    public virtual void Awake()
    {
        cm = GetComponent<CharacterMotor>();
        player = GetComponent<Player>();
        tpsAnim = GetComponent<TPSAnimation>();
        // Armed values read before any change, so they can be restored when a weapon is drawn.
        currForwardSpeed = cm.movement.maxForwardSpeed;
        currWalkMultiplier = tpsAnim.tpsMovement.walkMultiplier;
        currLandCrouchAmount = tpsAnim.tpsJumping.jumpLandCrouchAmount;
        // Same three tests as Update; starting unarmed makes the first Update apply the unarmed
        // settings.
        bool isUnarmed = player.weapons[player.currentWeapon].weapon == null;
        if (!isUnarmed)
        {
            isUnarmed = !player.weapons[player.currentWeapon].hasWeapon;
        }

        if (!isUnarmed)
        {
            isUnarmed = tpsAnim.tpsAnims[player.currentWeapon].noLocomotionStand == noLocomotionStand;
        }

        unarmed = isUnarmed;
        // Full copy of the idle clips, used to rebuild the array in both directions.
        idleAnimations = new List<AnimationClip>(tpsAnim.tpsIdle.idleAnimations);
    }

    public virtual void Update()
    {
        if (player.weapons[player.currentWeapon].weapon == null || !player.weapons[player.currentWeapon].hasWeapon || tpsAnim.tpsAnims[player.currentWeapon].noLocomotionStand == noLocomotionStand)
        {
            // Runs once per switch into unarmed, or again when checkAgain is set from outside.
            if (checkAgain || unarmed)
            {
                // The copy reads idleAnimsSize entries from the saved list, so idleAnimsSize must
                // not exceed its count; for example, with three saved clips and size 1, only the
                // first clip is kept.
                if (tpsAnim.tpsIdle.idleAnimations.Length != idleAnimsSize)
                {
                    tpsAnim.tpsIdle.idleAnimations = new AnimationClip[idleAnimsSize];
                    i = 0;
                    while (i < tpsAnim.tpsIdle.idleAnimations.Length)
                    {
                        tpsAnim.tpsIdle.idleAnimations[i] = idleAnimations[i];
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
            // The full list is rebuilt only when the array still has the unarmed size.
            if (tpsAnim.tpsIdle.idleAnimations.Length == idleAnimsSize)
            {
                tpsAnim.tpsIdle.idleAnimations = new AnimationClip[idleAnimations.Count];
                i = 0;
                while (i < tpsAnim.tpsIdle.idleAnimations.Length)
                {
                    tpsAnim.tpsIdle.idleAnimations[i] = idleAnimations[i];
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
}

/*
 * Holds serializable movement tuning. The defaults set run speed to twice walk speed (5 versus
 * 2.5), cap rotation at 540 and use 0.6 for both water values.
 */
using UnityEngine;

[System.Serializable]
public class AnimalMovement
{
    public float maxRotationSpeed;
    public float minMovementSpeed;
    public float walkSpeed;
    public float runSpeed;
    public float waterMultiplier;
    public float depthToReduceSpeed;

    public AnimalMovement ()
    {
        maxRotationSpeed = 540.0f;
        minMovementSpeed = 0.1f;

        walkSpeed = 2.5f;
        runSpeed = 5.0f;

        waterMultiplier = 0.6f;
        depthToReduceSpeed = 0.6f;
    }
}

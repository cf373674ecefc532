/*
 * Declares the three gun fire modes that UniversalGun cycles through: Single, Burst, Auto.
 */
using UnityEngine;

[System.Serializable]
public enum BurstMode
{
Single,
Burst,
Auto
}

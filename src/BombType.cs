/*
 * Declares the two serializable bomb actions: activating or deactivating a bomb.
 */
using UnityEngine;

[System.Serializable]
public enum BombType
{
ActivateBomb,
DeactivateBomb
}

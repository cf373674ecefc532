/*
 * Declares serializable damage kinds, from strikes, bullets and explosions to water, falls and
 * infection.
 */
using UnityEngine;

[System.Serializable]
public enum DamageType
{
Strike,
Bullet,
Explosion,
Water,
Fall,
InfectedStrike,
Infection
}

using System;
using UnityEngine;

/// <summary>
/// Only holds settings; being serializable lets Unity store and edit these fields wherever this
/// class is a serialized field.
/// </summary>
[Serializable]
public class RandomMassEnemy
{
    public GameObject[] enemyPrefab;

    public GameObject respawnEffect;

    public AudioClip respawnSound;

    public float respawnVolume = 1f;

    public GameObject[] respawnPoint;

    public GameObject[] invSpawnPoint;

    public float respawnDelayMin;

    public float respawnDelayMax;

    /// <summary>
    /// Both bounds default to 12, so the range starts as one fixed count.
    /// </summary>
    public int minNumberOfEnemies = 12;

    public int maxNumberOfEnemies = 12;

    public int startRateEnemies = 6;

    public float respawnRate = 3f;

    /// <summary>
    /// Defaults to one entry, "Shared".
    /// </summary>
    public string[] waypointsGroupName = new string[1]
    {
        "Shared"
    };
}

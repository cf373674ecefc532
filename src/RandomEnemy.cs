using UnityEngine;
using System;

// One spawn set of EnemyRespawn: like RandomMassEnemy, plus the circle/grid layout of a group.
[Serializable]
public class RandomEnemy {
	public GameObject[] enemyPrefab;
	public GameObject respawnEffect;
	public AudioClip respawnSound;
	public float respawnVolume = 1f;
	public GameObject[] respawnPoint;
	public GameObject[] invSpawnPoint;
	public float respawnDelayMin;
	public float respawnDelayMax;
	public bool spawnInGrid;
	public int gridX = 1;
	public int gridY = 1;
	public float spacing = 2f;
	public float radius = 2f;
	public string[] waypointsGroupName = new string[1] { "Shared" };
}

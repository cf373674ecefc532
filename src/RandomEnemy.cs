using UnityEngine;
using System;

// One spawn set of EnemyRespawn: RandomMassEnemy's prefabs, points and delays, plus the circle/grid layout of a group.
[Serializable]
public class RandomEnemy : RandomMassEnemy {
	public bool spawnInGrid;
	public int gridX = 1;
	public int gridY = 1;
	public float spacing = 2f;
	public float radius = 2f;
}

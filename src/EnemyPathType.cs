/*
 * Declares the serializable path handling choices for enemies: None, Internal, AStar.
 */
using UnityEngine;

[System.Serializable]
public enum EnemyPathType
{
None,
Internal,
AStar
}

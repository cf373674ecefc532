/*
 * Declares the serializable path handling choices for animals: None, Internal, AStar.
 */
using UnityEngine;

[System.Serializable]
public enum AnimalPathType
{
None,
Internal,
AStar
}

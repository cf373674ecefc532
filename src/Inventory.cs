using UnityEngine;
using System;

// One inventory slot of the player; points are the charges of one item, maxPoints is taken from points in Player.Awake.
[Serializable]
public class Inventory
{
	public PickupType inventoryType;
	public string inventoryName = "";
	public Texture inventoryTexture;
	public int amount;
	public int points;
	public int price;
	public float infectionProbability;
	[NonSerialized]
	public float maxPoints;
}

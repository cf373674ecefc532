/*
 * Describes one goods entry: its pickup type, index and amount are serialized, while the
 * runtime-only fields below are skipped.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class Goods
{
	public PickupType goodsType = PickupType.Weapon;

	public int index;

	public int amount;

	/// <summary>
	/// NonSerialized fields come back as defaults after deserialization and must be set again, for
	/// example through the constructor.
	/// </summary>
	[NonSerialized]
	public int price;

	[NonSerialized]
	public int points;

	[NonSerialized]
	public float maxPoints;

	[NonSerialized]
	public string name;

	[NonSerialized]
	public Texture texture;

	public Goods(PickupType goodsType, int index, int amount, int price, int points, float maxPoints, string name, Texture texture)
	{
		this.goodsType = goodsType;
		this.index = index;
		this.amount = amount;
		this.price = price;
		this.points = points;
		this.maxPoints = maxPoints;
		this.name = name;
		this.texture = texture;
	}
}

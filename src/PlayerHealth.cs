/*
 * Groups the player's health settings in one serialized class. These cover limits and current
 * values for hit points, armor, oxygen and food, the regeneration and infection rates, shop
 * prices, HUD textures and sounds, and the dead replacement with its offset and time. The
 * [NonSerialized] fields at the end hold run-time values: fractions, the current amount, the
 * explosion flag, volumes and the damage sound's object and source. These fields restart at their
 * defaults on each run.
 */
using UnityEngine;
using System;

// Health, armor, lives and survival needs of the player. Speeds are per second; foodSpeed is negative so food drains.
[Serializable]
public class PlayerHealth
{
	public float hitPoints = 100;
	/// <summary>
	/// hitPoints starts equal to this maximum, so a new player is at full health.
	/// </summary>
	public float maximumHitPoints = 100;
	public int lives = 3;
	public bool regenerateHealth;
	public float regeneratingSpeed = 1;
	public bool healthAffectsSpeed;
	public bool infected;
	public float infectionSpeed = 1;
	public bool hasArmor;
	public float armor;
	/// <summary>
	/// armor starts at 0 even when hasArmor is set.
	/// </summary>
	public float maxArmor = 100;
	public GameObject armorObject;
	public bool underwaterDamage = true;
	public float oxigenAmount = 100;
	public float maxOxigenAmount = 100;
	public float oxigenSpeed = 5;
	public bool hungerDamage;
	public float foodAmount = 100;
	public float maxFoodAmount = 100;
	public float foodSpeed = -0.5f;
	public Texture healthTexture;
	public Texture infectedTexture;
	public Texture armorTexture;
	public Texture lifeTexture;
	public int armorPrice = 100;
	public int lifePrice = 200;
	public AudioClip damageFX;
	public AudioClip explosionFX;
	public AudioClip painBig;
	public AudioClip painLittle;
	public AudioClip gaspBig;
	public AudioClip gaspLittle;
	public AudioClip breathSound;
	public AudioClip[] dieSound;
	public Transform deadReplacement;
	public float deadOffsetY;
	public float deadTime = 3;
	public bool deathSlowsTime;
	/// <summary>
	/// healthFraction defaults to 1 and armorFraction to 0, matching full hit points and no armor.
	/// </summary>
	[NonSerialized] public float healthFraction = 1;
	[NonSerialized] public float foodFraction = 1;
	[NonSerialized] public float armorFraction;
	[NonSerialized] public float currAmount;
	[NonSerialized] public bool explosion;
	[NonSerialized] public float currListenerVolume;
	[NonSerialized] public float currFXVolume;
	[NonSerialized] public GameObject damageFXgo;
	[NonSerialized] public AudioSource damageFXau;
}

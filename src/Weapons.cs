using UnityEngine;
using System;

// One weapon slot of the player (Player.weapons); weapon is the slot's gun, null for an empty or non-gun slot.
[Serializable]
public class Weapons {
	public bool hasWeapon;
	public UniversalGun weapon;
	public int weaponMaxClips;
	public string weaponName;
	public string ammoName;
	public Texture crosshairTexture;
	public Texture weaponTexture;
	public Texture ammoTexture;
	public AudioClip weaponChangeSound;
	public bool enableAutoAiming = true;
	public int weaponPrice;
	public int ammoPrice;
	// Pickup prefab thrown by Player.Drop from dropPosition at about dropSpeed.
	public Rigidbody droppableWeapon;
	public Transform dropPosition;
	public float dropSpeed;
}

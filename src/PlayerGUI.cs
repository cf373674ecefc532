/*
 * Gathers the player's HUD elements in one serialized group. It holds GUITexture bars and icons,
 * GUIText counters and messages, and three label strings.
 */
using UnityEngine;
using System;

// HUD references of the player; the fade scripts and scope values are taken at run time.
[Serializable]
public class PlayerGUI
{
	public GUITexture healthGUI;
	public GUITexture oxigenGUI;
	public GUITexture foodGUI;
	public GUITexture armorGUI;
	public GUITexture scopeGUI;
	public GUITexture crosshairGUI;
	public GUITexture weaponGUI;
	public GUITexture inventoryGUI;
	public GUIText invNameGUI;
	public GUIText invAmountGUI;
	public GUIText invPointsGUI;
	public GUIText livesGUI;
	public GUIText burstModeGUI;
	public GUIText bulletsLeftGUI;
	public GUIText clipsGUI;
	public GUIText itemsGUI;
	public GUIText enemiesGUI;
	public GUIText bossesGUI;
	public GUIText scoreGUI;
	public GUIText infoTextGUI;
	public string enemies = "Enemies";
	public string bosses = "Bosses";
	/// <summary>
	/// The score label defaults to "Money", not "Score".
	/// </summary>
	public string score = "Money";
	/// <summary>
	/// These fields are not serialized, so they start empty or zero each run and are never saved
	/// with the scene.
	/// </summary>
	[NonSerialized]
	public FadeGUITexture oxigenFadeGUI;
	[NonSerialized]
	public FadeGUITexture foodFadeGUI;
	[NonSerialized]
	public float scopeAspect;
	[NonSerialized]
	public Vector3 scopePosition;
}

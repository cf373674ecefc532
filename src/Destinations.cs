/*
 * Serializable data holder; its constructor starts with an empty level name and AI zone 1.
 */
using UnityEngine;
using Lean;
using System;

[System.Serializable]
public class Destinations  {
	
	public string levelToLoad;
	public Transform[] teleportPos;
	public int aiZone;
	public bool inHouse;
	public bool caves;
	public float waterLevel;
	
	public Destinations (){
		levelToLoad = string.Empty;
		aiZone = 1;
	}
}

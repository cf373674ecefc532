/*
 * Serializable data record: a flag, a weapon index, a transform and a level string.
 */
using UnityEngine;
using System;

[Serializable]
public class AlternatePlayer {

public bool useAlternatePlayer;

public int currentWeapon = 1;

//position of alternate player
public Transform position;

public string additionalLevel = "";
}

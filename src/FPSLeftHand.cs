/*
 * Three serializable boolean options, each false unless set by serialized data.
 */
using UnityEngine;
using System;

[Serializable]
public class FPSLeftHand
{
	public bool alwaysSnapHandToWeapon;
	public bool includingJump;
	public bool includingIdle;
}

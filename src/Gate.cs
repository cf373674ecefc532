/*
 * One gate's settings: its opening condition, object, camera, sound, text and time, plus hidden
 * run-time animation and used flag.
 */
using UnityEngine;
using System;

[Serializable]
public class Gate {
	public GateType gateType;
	public GameObject gateObject;
	public Transform gateCamera;
	public AudioClip gateSound;
	public string gateText = "Gate Opened";
	public float gateTime = 2;
	[HideInInspector] public Animation gateAnim;
	[HideInInspector] public bool gateUsed;
}

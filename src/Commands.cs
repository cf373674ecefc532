/*
 * Serializable data only: a layer mask whose -1 default selects every layer, and several audio
 * clips.
 */
using UnityEngine;
using System;

[Serializable]
public class Commands
{
	public LayerMask navmeshMask = -1;
	public AudioClip[] numberedSound;
	public AudioClip moveToSound;
	public AudioClip returnSound;
	public AudioClip ceaseFireSound;
	public AudioClip fireAtWillSound;
	public AudioClip dismissSound;
	public AudioClip thereSound;
}

/*
 * Plays a randomly chosen clip from its AudioSource over and over, but only while the sky system's
 * time of day is inside a set window. A coroutine started on each enable first waits
 * fromStartDelay. It then polls the window every frame and plays one clip at a time. If
 * muteBackMusic found a BackgroundMusic at Awake, that music is paused through its pause flag
 * while each clip plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;

[Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Audio/Ambience Random Sound")]
[UnityEngine.RequireComponent(typeof(AudioSource))]
public class AmbienceRandomSound : UnityEngine.MonoBehaviour
{
	public AudioClip[] clips;

	public float fromStartDelay;

	public float timeFrom;

	public float timeTo;

	public float nextClipDelayMin;

	public float nextClipDelayMax;

	public bool muteBackMusic;

	private AudioSource au;

	private BackgroundMusic backMusic;

	public AmbienceRandomSound()
	{
		this.clips = new AudioClip[1];
		this.timeTo = 1f;
	}

	public virtual void Awake()
	{
		this.au = this.GetComponent<AudioSource>();
		this.au.loop = false;
		this.au.playOnAwake = false;
		// backMusic stays null unless muteBackMusic is set when Awake runs, and a null backMusic
		// turns off all the pausing below.
		if (this.muteBackMusic)
			this.backMusic = (BackgroundMusic)UnityEngine.Object.FindObjectOfType(typeof(BackgroundMusic));
	}

	public virtual void OnEnable()
	{
		this.au.pitch = 1f;
		this.StartCoroutine(this.PlayAudio());
	}

	// A clip cut short by a disable or destroy must not leave the background music paused.
	public virtual void OnDisable()
	{
		if (this.backMusic != null)
			this.backMusic.pause = false;
	}

	public virtual IEnumerator PlayAudio()
	{
		yield return new WaitForSeconds(this.fromStartDelay);
		while (true)
		{
			bool inTimeWindow;
			// When timeFrom is below timeTo, the window is the open range between them. Otherwise
			// it wraps past the end of the day, so timeFrom 0.8 and timeTo 0.2 accept 0.9 and 0.1
			// but reject 0.5. The defaults 0 and 1 accept every time except exactly 0 and 1.
			if (!(this.timeFrom >= this.timeTo))
			{
				inTimeWindow = (LevelStatus.skySystem.time > this.timeFrom && LevelStatus.skySystem.time < this.timeTo);
			}
			else
			{
				inTimeWindow = (LevelStatus.skySystem.time > this.timeFrom || LevelStatus.skySystem.time < this.timeTo);
			}
			if (!inTimeWindow)
			{
				yield return null;
				continue;
			}
			if (this.backMusic != null)
				this.backMusic.pause = true;
			this.au.clip = this.clips[UnityEngine.Random.Range(0, this.clips.Length)];
			this.au.Play();
			// With background music, the pause lasts only as long as the clip, and the optional
			// gap comes after the music is unpaused. The gap is skipped when both bounds are zero.
			if (this.backMusic != null)
			{
				yield return new WaitForSeconds(this.au.clip.length);
				this.backMusic.pause = false;
				if (this.nextClipDelayMin != 0 || this.nextClipDelayMax != 0)
				{
					yield return new WaitForSeconds(UnityEngine.Random.Range(this.nextClipDelayMin, this.nextClipDelayMax));
				}
			}
			else
			{
				// Without background music, the clip length and the random gap are waited out as
				// one delay.
				yield return new WaitForSeconds(this.au.clip.length + UnityEngine.Random.Range(this.nextClipDelayMin, this.nextClipDelayMax));
			}
		}
	}
}

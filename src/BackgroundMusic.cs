/*
 * Cross-fades two looping music sources, one for fights and one for calm play, following
 * LevelStatus.fight. Start stores each source's inspector volume as its full level, silences it
 * and picks a random clip. Update then smooths each source's volume toward a target volume every
 * frame. The pause flag, which ambience sounds set, silences and pauses both sources, as do a slow
 * time scale, a playing intro and a music volume of zero.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;

[Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Audio/Background Music")]
public class BackgroundMusic : UnityEngine.MonoBehaviour
{
	public AudioClip[] fightMusic;

	public AudioClip[] alternateFightMusic;

	public AudioSource fightMusicSource;

	public AudioClip[] backMusic;

	public AudioClip[] alternateBackMusic;

	public AudioSource backMusicSource;

	public float mixTime;

	public float mixInterval;

	[UnityEngine.HideInInspector]
	public bool pause;

	private bool changed;

	private float origFightVolume;

	private float origBackVolume;

	private float currFightVolume;

	private float currBackVolume;

	private float fVelocity;

	private float bVelocity;

	private float mixFightTimer;

	private float mixBackTimer;

	public BackgroundMusic()
	{
		this.mixTime = 2f;
		this.mixInterval = 1f;
		this.origFightVolume = 1f;
		this.origBackVolume = 1f;
		this.mixFightTimer = -1f;
		this.mixBackTimer = -1f;
	}

	public virtual void Start()
	{
		if (this.fightMusicSource == null && this.backMusicSource == null)
		{
			UnityEngine.Debug.Log("No AudioSource was assigned for BackgroundMusic script!");
			this.enabled = false;
		}
		else
		{
			// The source's inspector volume becomes the full level it later fades back to, scaled
			// by GameStatus.musicVolume. Starting the source at 0 lets the first Updates fade it
			// in.
			if (this.fightMusicSource != null)
			{
				this.origFightVolume = this.fightMusicSource.volume;
				this.fightMusicSource.volume = 0f;
				// A spatialBlend of 0 makes the music fully 2D, so the listener's position does
				// not change it.
				this.fightMusicSource.spatialBlend = 0f;
				this.fightMusicSource.bypassReverbZones = true;
				this.fightMusicSource.loop = true;
				if (this.fightMusic.Length != 0)
					this.fightMusicSource.clip = this.fightMusic[UnityEngine.Random.Range(0, this.fightMusic.Length)];
				this.fightMusicSource.playOnAwake = false;
			}
			if (this.backMusicSource != null)
			{
				this.origBackVolume = this.backMusicSource.volume;
				this.backMusicSource.volume = 0f;
				this.backMusicSource.spatialBlend = 0f;
				this.backMusicSource.bypassReverbZones = true;
				this.backMusicSource.loop = true;
				if (this.backMusic.Length != 0)
					this.backMusicSource.clip = this.backMusic[UnityEngine.Random.Range(0, this.backMusic.Length)];
				this.backMusicSource.playOnAwake = false;
			}
		}
	}

	public virtual void Update()
	{
		// Time scales at or below 0.5 count as paused. The target volumes are not changed here, so
		// on resume the sources fade up from 0 toward the targets they had before.
		if (this.pause || UnityEngine.Time.timeScale <= 0.5f || LevelStatus.introIsPlaying || GameStatus.musicVolume == 0)
		{
			if (this.fightMusicSource != null && this.fightMusicSource.isPlaying)
			{
				this.fightMusicSource.volume = 0f;
				this.fightMusicSource.Pause();
			}
			if (this.backMusicSource != null && this.backMusicSource.isPlaying)
			{
				this.backMusicSource.volume = 0f;
				this.backMusicSource.Pause();
			}
		}
		else
		{
			if (this.fightMusicSource != null)
			{
				// SmoothDamp reaches the target in roughly mixTime seconds, 2 by default.
				// fVelocity and bVelocity carry each source's rate of change from one frame to the
				// next, so each source needs its own.
				this.fightMusicSource.volume = Mathf.SmoothDamp(this.fightMusicSource.volume, this.currFightVolume, ref this.fVelocity, this.mixTime);
			}
			if (this.backMusicSource != null)
			{
				this.backMusicSource.volume = Mathf.SmoothDamp(this.backMusicSource.volume, this.currBackVolume, ref this.bVelocity, this.mixTime);
			}
			// Each side raises its target only after the other side's hold timer has run out.
			// During a fight mixBackTimer is pushed mixInterval ahead every frame, and during calm
			// play mixFightTimer is. With mixInterval 1, a fight starting at t = 10 fades the back
			// music out at once, but the fight music starts rising only near t = 11. Both timers
			// start at -1, so the first frame needs no wait.
			if (LevelStatus.fight)
			{
				this.currBackVolume = 0f;
				if (!(UnityEngine.Time.time <= this.mixFightTimer))
				{
					this.currFightVolume = this.origFightVolume * GameStatus.musicVolume;
					if (this.fightMusic.Length != 0 && this.fightMusicSource != null)
					{
						// changed is true only after a calm phase has run, so a new fight track is
						// drawn once per fight. The alternate list is used when the player is the
						// state machine's alternate player.
						if (this.changed)
							this.fightMusicSource.clip = (this.alternateFightMusic.Length != 0 && LevelStatus.player != null && LevelStatus.player == LevelStatus.player.levelStateMachine.alternatePlayer) ? this.alternateFightMusic[UnityEngine.Random.Range(0, this.alternateFightMusic.Length)] : this.fightMusic[UnityEngine.Random.Range(0, this.fightMusic.Length)];
						if (!this.fightMusicSource.isPlaying)
							this.fightMusicSource.Play();
					}
					this.changed = false;
				}
				this.mixBackTimer = UnityEngine.Time.time + this.mixInterval;
			}
			else
			{
				this.currFightVolume = 0f;
				if (!(UnityEngine.Time.time <= this.mixBackTimer))
				{
					this.currBackVolume = this.origBackVolume * GameStatus.musicVolume;
					if (this.backMusic.Length != 0 && this.backMusicSource != null)
					{
						// changed starts false, so the first calm phase, and each calm phase after
						// a fight, draws a new back track once.
						if (!this.changed)
							this.backMusicSource.clip = (this.alternateBackMusic.Length != 0 && LevelStatus.player != null && LevelStatus.player == LevelStatus.player.levelStateMachine.alternatePlayer) ? this.alternateBackMusic[UnityEngine.Random.Range(0, this.alternateBackMusic.Length)] : this.backMusic[UnityEngine.Random.Range(0, this.backMusic.Length)];
						if (!this.backMusicSource.isPlaying)
							this.backMusicSource.Play();
					}
					this.changed = true;
					this.mixFightTimer = UnityEngine.Time.time + this.mixInterval;
				}
			}
		}
	}

	/// <summary>
	/// Draws fresh clips for both sources by the same alternate-player rule. It calls neither Play
	/// nor Pause and leaves volumes and timers alone.
	/// </summary>
	public virtual void ResetMusic()
	{
		if (this.fightMusic.Length != 0 && this.fightMusicSource != null)
			this.fightMusicSource.clip = (this.alternateFightMusic.Length != 0 && LevelStatus.player != null && LevelStatus.player == LevelStatus.player.levelStateMachine.alternatePlayer) ? this.alternateFightMusic[UnityEngine.Random.Range(0, this.alternateFightMusic.Length)] : this.fightMusic[UnityEngine.Random.Range(0, this.fightMusic.Length)];
		if (this.backMusic.Length != 0 && this.backMusicSource != null)
			this.backMusicSource.clip = (this.alternateBackMusic.Length != 0 && LevelStatus.player != null && LevelStatus.player == LevelStatus.player.levelStateMachine.alternatePlayer) ? this.alternateBackMusic[UnityEngine.Random.Range(0, this.alternateBackMusic.Length)] : this.backMusic[UnityEngine.Random.Range(0, this.backMusic.Length)];
	}
}

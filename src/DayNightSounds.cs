using UnityEngine;
using System;

// Loops the day or night ambience (by the sky's nightStart/nightEnd) and lowers it inside houses, caves and under water.
[Serializable]
[RequireComponent(typeof(AudioSource))]
public class DayNightSounds : MonoBehaviour {
	public AudioClip daySound;
	public AudioClip nightSound;
	public float inHouseVolume = 0.3f;
	[HideInInspector] public bool inHouse;
	// Set by doors: the player came to the current door from outside.
	[HideInInspector] public bool accessedOutside;
	private AudioSource au;
	private float volume;
	private bool night;

	public virtual void Start() {
		SetupSounds();
		SetInHouseEffect();
	}

	public virtual void Update() {
		if (IsNight() != night)
			SetupSounds();
	}

	bool IsNight() {
		MobileSkySystem sky = LevelStatus.skySystem;
		return sky != null && (sky.time < sky.nightEnd || sky.time > sky.nightStart);
	}

	// The sky's Awake may call in before this Awake, so the source is looked up here.
	AudioSource Source() {
		if (au == null) {
			au = GetComponent<AudioSource>();
			if (au == null)
				au = gameObject.AddComponent<AudioSource>();
			volume = au.volume;
			au.loop = true;
		}
		return au;
	}

	public virtual void SetupSounds() {
		night = IsNight();
		AudioClip clip = night ? nightSound : daySound;
		if (Source().clip == clip && au.isPlaying)
			return;
		au.clip = clip;
		if (clip != null) au.Play(); else au.Stop();
	}

	public virtual void SetInHouseEffect() {
		MobileSkySystem sky = LevelStatus.skySystem;
		bool inside = inHouse || (sky != null && sky.caves) || (LevelStatus.underwaterScript != null && LevelStatus.underwaterScript.belowWater);
		Source().volume = inside ? volume * inHouseVolume : volume;
	}
}

// Stand-in for the game engine's API (not the engine): audio as recorded state only, no sound. A source "plays" for
// its clip's length at its pitch (unless it loops), advanced by the frame loop; what was played is kept for the host.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
		public float length { get; private set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f, spatialBlend, minDistance = 1f;
		public bool loop, playOnAwake = true, bypassReverbZones, ignoreListenerPause, ignoreListenerVolume;
		bool playing, paused;
		float at;
		int liveFrame = -1, playFrame = -1;
		// What was played, for the host: the last clip started by Play, how many Plays, every PlayOneShot clip.
		public AudioClip lastPlayed;
		public int playCount;
		public List<AudioClip> oneShots = new List<AudioClip>();

		public bool isPlaying { get { return playing && !paused && isActiveAndEnabled; } }
		public float time { get { return at; } set { at = value; } }

		// Plays from time (0 after Stop or the clip's end, kept by Pause, or as set); a playing source starts over. A
		// disabled source does not play.
		public void Play()
		{
			if (!isActiveAndEnabled || clip == null) return;
			if (isPlaying) at = 0f;
			playing = true; paused = false; playFrame = Time.frameCount;
			lastPlayed = clip; playCount++;
		}
		public void Stop() { playing = paused = false; at = 0f; }
		public void Pause() { if (playing) paused = true; }
		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { if (clip != null) oneShots.Add(clip); }

		internal override void AfterClone()
		{
			playing = paused = false; at = 0f; liveFrame = playFrame = -1;
			lastPlayed = null; playCount = 0; oneShots = new List<AudioClip>();
		}

		// Each frame: a source that (re)appears plays on awake; a disabled one, or one that was playing before its
		// object went inactive, stops; the others advance by dt * pitch and stop at their clip's end unless looping.
		internal static void StepAll(float dt)
		{
			foreach (AudioSource s in Engine.Live<AudioSource>())
			{
				if (!s.enabledField) { s.Stop(); s.liveFrame = -1; continue; }
				if (s.liveFrame < Time.frameCount - 1)
				{
					if (s.liveFrame >= 0 && s.playFrame <= s.liveFrame) s.Stop();
					if (s.playOnAwake && !s.playing) s.Play();
				}
				s.liveFrame = Time.frameCount;
				if (!s.playing || s.paused || AudioListener.pause && !s.ignoreListenerPause) continue;
				if (s.clip == null) { s.Stop(); continue; }
				s.at += dt * s.pitch;
				if (s.at < s.clip.length) continue;
				if (s.loop && s.clip.length > 0f) s.at %= s.clip.length;
				else s.Stop();
			}
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
		internal static void Reset() { volume = 1f; pause = false; }
	}
}

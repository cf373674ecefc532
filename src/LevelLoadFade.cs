/*
 * Fades the screen to a texture or colour and back around a scene load. Both overloads put a Fader
 * on a new object kept across loads. Its Start coroutine raises alpha to 1, loads the level, waits
 * a frame, lowers alpha to 0 and destroys the object. Meanwhile OnGUI draws the tinted texture
 * over the whole screen at that alpha.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections;

// Returns at once; a kept object fades the screen out over fadeLength, loads the level (single mode), fades in and goes.
public static class LevelLoadFade {
	public static void FadeAndLoadLevel(string level, Texture2D fadeTexture, float fadeLength) {
		Begin(level, fadeTexture, Color.white, fadeLength);
	}

	public static void FadeAndLoadLevel(string level, Color fadeColor, float fadeLength) {
		// A colour fade tints the engine's plain white texture.
		Begin(level, Texture2D.whiteTexture, fadeColor, fadeLength);
	}

	static void Begin(string level, Texture2D texture, Color color, float length) {
		GameObject go = new GameObject("LevelLoadFade");
		UnityEngine.Object.DontDestroyOnLoad(go);
		Fader fader = go.AddComponent<Fader>();
		fader.level = level;
		fader.texture = texture;
		fader.color = color;
		fader.length = length;
	}

	class Fader : MonoBehaviour {
		public string level;
		public Texture2D texture;
		public Color color;
		public float length;
		float alpha;

		IEnumerator Start() {
			yield return StartCoroutine(Fade(1));
			SceneManager.LoadScene(level);
			// LoadScene finishes on the next frame, so the fade-in begins after the new scene is
			// up.
			yield return null;
			yield return StartCoroutine(Fade(0));
			Destroy(gameObject);
		}

		// Real time, so a paused game (timeScale 0) still fades.
		IEnumerator Fade(float to) {
			float from = alpha, start = Time.realtimeSinceStartup, t = 0;
			while (t < 1) {
				// With a length of 0 or less, t is 1 at once and the fade jumps to its end value.
				t = length > 0 ? (Time.realtimeSinceStartup - start) / length : 1;
				alpha = Mathf.Lerp(from, to, t);
				yield return null;
			}
		}

		void OnGUI() {
			if (texture == null)
				return;
			Color old = GUI.color;
			GUI.color = new Color(color.r, color.g, color.b, color.a * alpha);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), texture);
			GUI.color = old;
		}
	}
}

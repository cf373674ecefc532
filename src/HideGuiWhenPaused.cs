/*
 * Disables only the parts that are enabled when the pause begins and lists them, so the resume
 * re-enables exactly those and leaves parts that were already off alone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// Hides the GUITextures, GUITexts and renderers under it while fm hides the GUI, and shows again those it hid.
[Serializable]
public class HideGuiWhenPaused : MonoBehaviour {
	private bool hidden;
	private List<Behaviour> guis = new List<Behaviour>();
	private List<Renderer> renderers = new List<Renderer>();

	public virtual void DidPause(bool paused) {
		// A repeated call with the same state returns here, so a second pause cannot list parts
		// that are already hidden.
		if (paused == hidden)
			return;
		hidden = paused;
		if (paused) {
			foreach (GUITexture g in GetComponentsInChildren<GUITexture>())
				if (g.enabled) { g.enabled = false; guis.Add(g); }
			foreach (GUIText g in GetComponentsInChildren<GUIText>())
				if (g.enabled) { g.enabled = false; guis.Add(g); }
			foreach (Renderer r in GetComponentsInChildren<Renderer>())
				if (r.enabled) { r.enabled = false; renderers.Add(r); }
		} else {
			foreach (Behaviour g in guis)
				if (g != null) g.enabled = true;
			foreach (Renderer r in renderers)
				if (r != null) r.enabled = true;
			guis.Clear();
			renderers.Clear();
		}
	}
}

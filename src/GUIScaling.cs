using UnityEngine;
using System;

// Rescales the touch HUD under it after a resolution change (fm.Qualities).
[Serializable]
public class GUIScaling : MonoBehaviour {
	private float factor = 1;

	// Scales the GUITextures that are not sticks and keeps the factor for ScaleSticks.
	public virtual void ScaleGUI(float factor) {
		this.factor = factor;
		foreach (GUITexture g in GetComponentsInChildren<GUITexture>(true))
			if (g.GetComponent<Joystick>() == null)
				Scale(g);
	}

	public virtual void ScaleSticks() {
		foreach (Joystick j in GetComponentsInChildren<Joystick>(true)) {
			GUITexture g = j.GetComponent<GUITexture>();
			if (g != null)
				Scale(g);
		}
	}

	void Scale(GUITexture g) {
		Rect r = g.pixelInset;
		g.pixelInset = new Rect(r.x * factor, r.y * factor, r.width * factor, r.height * factor);
	}
}

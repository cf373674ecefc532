using UnityEngine;
using System;

/// <summary>
/// Fades the GUITexture on this object in or out over fadeTime when told by Fade(visible), which may be called every
/// frame; it is switched off once faded out.
/// </summary>
[Serializable]
[RequireComponent(typeof(GUITexture))]
public class FadeGUITexture : MonoBehaviour
{
	public float fadeTime = 0.3f;

	private GUITexture gui;
	private float maxAlpha = 1;
	private float alpha;
	private bool visible;

	public virtual void Awake()
	{
		gui = GetComponent<GUITexture>();
		maxAlpha = gui.color.a;
		visible = gui.enabled;
		alpha = visible ? maxAlpha : 0;
		Color color = gui.color;
		color.a = alpha;
		gui.color = color;
	}

	public virtual void Fade(bool visible)
	{
		this.visible = visible;
		if (visible) gui.enabled = true;
	}

	public virtual void Update()
	{
		// Nothing changes while paused or once faded, so other scripts may switch the texture meanwhile.
		if (Time.deltaTime == 0 || alpha == (visible ? maxAlpha : 0)) return;
		float step = fadeTime > 0 ? maxAlpha * Time.deltaTime / fadeTime : maxAlpha;
		alpha = visible ? Mathf.Min(maxAlpha, alpha + step) : Mathf.Max(0, alpha - step);
		Color color = gui.color;
		color.a = alpha;
		gui.color = color;
		if (alpha <= 0) gui.enabled = false;
	}
}

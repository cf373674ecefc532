using UnityEngine;
using System;

// A level intro: the quest intro's fields plus level start, intro-only levels and their loading screen.
[Serializable]
public class Intro : QuestIntro {
	public bool introOnLevelStart = true;
	public bool isIntroLevel;
	public string introNextLevel = "";
	public GameObject introProgressBarPrefab;
	public GUISkin introGuiSkin;
	public Color introGuiColor = Color.white;
	public string loadingTextGuiStyle = "loadingText";
	public Texture2D introFadeTexture;
	public Color introFadeColor = Color.black;
	public float introFadeTime = 1;
	public Vector2 originalRes = new Vector2(1024, 768);
	[HideInInspector] public float guiMult = 1;
	[HideInInspector] public GameObject progressBar;
	[HideInInspector] public GUITexture progressBarGUI;
	[HideInInspector] public Rect originalPixelRect;
}

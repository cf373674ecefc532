using UnityEngine;
using System;

[Serializable]
public class QuestIntro {

public IntroType introType = IntroType.NoIntro;

//should play intro automatically when quest will start
public bool introOnQuestStart = true;

//for Iphone
public string iPhoneMoviePath = "Intro.mp4";

//intro camera
public Transform introCamera;

/// <summary>
/// Duration of the intro, in seconds if read as time by the player of this intro.
/// </summary>
public float introTime;

public bool hidePlayer;

/// <summary>
/// Empty means no extra level is loaded.
/// </summary>
public string additionalLevel = "";
}

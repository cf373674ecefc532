/*
 * Holds serializable settings classes for levels, quests, the main menu, the in-game menu, the
 * shop and auto-aim. The constructors set defaults, and Unity's serializer then overwrites the
 * serialized fields with the values saved in the Inspector. Fields marked NonSerialized are never
 * saved, so they keep their constructor values or get runtime objects. GameOver reads the MainMenu
 * skin, colour, fade settings and style names.
 */
using System;
using UnityEngine;

[Serializable]
public class Quests
{
	public string level;

	public string additionalLevel;

	public bool questDone;

	public bool isMandatory;

	public bool activateNext;

	public string questDescription;

	public string questTask;

	public Texture questThumbnail;

	public float showTaskDelay;

	/// <summary>
	/// Hidden from the Inspector, so it starts at NotActivated from the constructor and changes
	/// only at runtime.
	/// </summary>
	[HideInInspector]
	public QuestState questState;

	/// <summary>
	/// Hidden from the Inspector and left at 0 unless set at runtime.
	/// </summary>
	[HideInInspector]
	public int number;

	public Quests()
	{
		// Empty strings are used rather than null.
		additionalLevel = string.Empty;
		questTask = string.Empty;
		// The delay is in seconds and is waited before the task text is shown.
		showTaskDelay = 6f;
		questState = QuestState.NotActivated;
	}
}

[Serializable]
public class Levels
{
	public string level;

	public string additionalLevel;

	public bool levelDone;

	public string levelDescription;

	public string levelTask;

	public Texture levelThumbnail;

	public Texture2D loadFadeTexture;

	public Quests[] quests;

	public bool runFirstQuestOnStart;

	/// <summary>
	/// These are the defaults for a new entry until Inspector values replace them.
	/// </summary>
	public Levels()
	{
		level = "Level01";
		additionalLevel = string.Empty;
		levelDescription = "Tiberius Station";
		levelTask = string.Empty;
	}
}

[Serializable]
public class MainMenu
{
	public GUISkin phoneSkin;

	public GUISkin tabletSkin;

	/// <summary>
	/// Not serialized, so it is assigned at runtime, from phoneSkin or tabletSkin. It
	/// stays null until then, and GameOver keeps the current skin when it is null.
	/// </summary>
	[NonSerialized]
	public GUISkin guiSkin;

	/// <summary>
	/// GameOver assigns this to GUI.color, which tints all drawn controls. White leaves them
	/// untinted.
	/// </summary>
	public Color guiColor;

	public Color fadeColor;

	public Texture2D fadeTexture;

	/// <summary>
	/// GameOver uses this in seconds both as the fade length for the level load and as the input
	/// lockout after a level loads.
	/// </summary>
	public float fadeTime;

	public Vector2 originalRes;

	public int defaultFontSize;

	public float menuWidth;

	public float menuHeight;

	public string gameTitle;

	/// <summary>
	/// GameOver passes these names where a GUIStyle is expected. The string converts by a lookup in
	/// the current GUI.skin, so each name must match a style in the skin.
	/// </summary>
	public string titlesGuiStyle;

	public string textGuiStyle;

	public string backGuiStyle;

	public string loadingTextGuiStyle;

	public int quitButtonStyleIndex;

	public int languageStyleIndex;

	/// <summary>
	/// These runtime objects are not saved with the settings.
	/// </summary>
	[NonSerialized]
	public GameObject progressBar;

	[NonSerialized]
	public GUITexture progressBarGUI;

	public GameObject progressBarPrefab;

	[NonSerialized]
	public Rect originalPixelRect;

	[NonSerialized]
	public int percents;

	public string pauseFilterEffect;

	public Texture2D alternateBackground;

	public WhenGameOver whenGameOver;

	public string[] credits;

	public string creditsButtonText;

	public string creditsUrl;

	public Texture[] creditIcons;

	public string[] loadingTips;

	public GameObject tipsPrefab;

	[NonSerialized]
	public GameObject tips;

	[NonSerialized]
	public GUIText tipsGUI;

	/// <summary>
	/// The list is created in the constructor because the serializer never fills NonSerialized
	/// fields.
	/// </summary>
	[NonSerialized]
	public System.Collections.Generic.List<string> usedTips;

	public MainMenu()
	{
		guiColor = Color.white;
		fadeColor = Color.black;
		// This is one second for both the fade and the GameOver input lockout.
		fadeTime = 1f;
		// This is the reference resolution that GUI sizes are designed for; the scale multiplier
		// is derived from it.
		originalRes = new Vector2(1024f, 768f);
		defaultFontSize = 12;
		menuWidth = 520f;
		menuHeight = 480f;
		gameTitle = "Shooter Engine 2.5";
		titlesGuiStyle = "mainMenuTitle";
		textGuiStyle = "menuText";
		backGuiStyle = "background";
		loadingTextGuiStyle = "loadingText";
		languageStyleIndex = 1;
		pauseFilterEffect = "PauseMenuEffect";
		// RestartLevelMenu is the default choice for what follows a game over.
		whenGameOver = WhenGameOver.RestartLevelMenu;
		// These are the default credit lines, one entry per line.
		credits = new string[]
		{
			"Developer - http://alveren.example",
			"You can support further development,",
			"and receive content updates,",
			"buying Donate version of the game!"
		};
		creditsButtonText = "Occupation Donate page at Google Play";
		creditsUrl = "https://play.google.com/store/apps/details?id=com.alveren.OccDonate";
		// -1 marks that no load progress is shown.
		percents = -1;
		usedTips = new System.Collections.Generic.List<string>();
	}
}

[Serializable]
public class IngameMenu
{
	public float ingameWidth;

	public float ingameHeight;

	public string buttonsGuiStyle;

	public string backGuiStyle;

	public Texture fpsView;

	public Texture tpsView;

	public Texture inSight;

	public Texture outOfSight;

	public Texture crouched;

	public Texture standing;

	public Texture singleFireMode;

	public Texture burstFireMode;

	public Texture autoFireMode;

	public Texture primaryMode;

	public Texture secondaryMode;

	public Texture previousWeapon;

	public Texture nextWeapon;

	public Texture dropWeapon;

	public Texture pauseMenu;

	public IngameMenu()
	{
		// These are the default in-game menu dimensions, 360 by 120.
		ingameWidth = 360f;
		ingameHeight = 120f;
		buttonsGuiStyle = "ingameMenu";
		backGuiStyle = "background";
	}
}

[Serializable]
public class ShopGuiStyles
{
	/// <summary>
	/// These are the default shop area and button dimensions.
	/// </summary>
	public float shopWidth;

	public float shopHeight;

	public float buttonWidth;

	public float buttonHeight;

	public string areaGuiStyle;

	public string buttonGuiStyle;

	public string labelGuiStyle;

	public string markedGuiStyle;

	public string emptySellGuiStyle;

	public AudioClip purchaseSound;

	public ShopGuiStyles()
	{
		shopWidth = 520f;
		shopHeight = 480f;
		buttonWidth = 50f;
		buttonHeight = 50f;
		// These names look up styles in the active skin in the same way as the MainMenu style
		// names.
		areaGuiStyle = "box";
		buttonGuiStyle = "button";
		labelGuiStyle = "box";
		markedGuiStyle = "box";
		emptySellGuiStyle = "box";
	}
}

[Serializable]
public class AutoAim
{
	/// <summary>
	/// This stays false by default because the constructor does not set it.
	/// </summary>
	public bool autoAiming;

	public bool relativeToPlayer;

	public float thirdPersonMaxAngle;

	public float aimToClosestRange;

	public AutoAim()
	{
		relativeToPlayer = true;
		// These are the defaults: an angle limit of 90 and a closest-target range of 10.
		thirdPersonMaxAngle = 90f;
		aimToClosestRange = 10f;
	}
}

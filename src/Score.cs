/*
 * Shows an end-of-level statistics screen and moves on to the next level on input. Start frees the
 * cursor and finds the GameStatus object. OnGUI draws per-level and total counters, read mostly
 * from GameStatus statics. Update starts loading GameStatus.nextLevel once the menu fade time has
 * passed. The isLoading flag both stops repeated load requests and hides the screen after loading
 * begins.
 */
using System;
using UnityEngine;
using Lean;

[Serializable]
[AddComponentMenu("Shooter Engine/Level/Score")]
public class Score : MonoBehaviour
{
	private GameStatus gameStatus;

	/// <summary>
	/// Set once loading starts and never cleared here, so input after that is ignored.
	/// </summary>
	private bool isLoading;

	public virtual void Start()
	{
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		// Later code uses gameStatus without checks, so the scene needs a GameStatus object.
		gameStatus = (GameStatus)UnityEngine.Object.FindObjectOfType(typeof(GameStatus));
	}

	public virtual void Update()
	{
		if (Input.anyKeyDown || Input.touchCount > 0)
		{
			if (!isLoading)
			{
				// Input is accepted only strictly after fadeTime seconds since level load, so
				// presses during the fade-in are dropped.
				if (!(Time.timeSinceLevelLoad <= gameStatus.mainMenu.fadeTime))
				{
					GameStatus.LoadLevelWithProgress(GameStatus.nextLevel, GameStatus.nextTexture);
					isLoading = true;
				}
			}
		}
	}

	public virtual void OnGUI()
	{
		if (!isLoading)
		{
			if (gameStatus.mainMenu.guiSkin != null)
			{
				GUI.skin = gameStatus.mainMenu.guiSkin;
			}
			GUI.color = gameStatus.mainMenu.guiColor;
			// Everything is drawn in a space scaled by guiMult, so screen sizes are divided by
			// guiMult to get layout units; the area starts at 5% of the screen height and fills
			// the remaining 95%.
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(GameStatus.guiMult, GameStatus.guiMult, 1f));
			GUILayout.BeginArea(new Rect(0f, Screen.height / GameStatus.guiMult * 0.05f, Screen.width / GameStatus.guiMult, (Screen.height - Screen.height * 0.05f) / GameStatus.guiMult));
			GUILayout.BeginVertical();
			// With one level or none, the game title replaces the level name and the per-level
			// block below is skipped.
			GUILayout.Label((gameStatus.levels.Length <= 1) ? gameStatus.mainMenu.gameTitle : GameStatus.currentLevelName, gameStatus.mainMenu.titlesGuiStyle);
			GUILayout.FlexibleSpace();
			if (gameStatus.levels.Length > 1)
			{
				GUILayout.Label(LeanLocalization.GetTranslationText("Level score:"), gameStatus.mainMenu.textGuiStyle);
				GUILayout.Space(20f);
				if (GameStatus.bossesOnLevel > 0)
				{
					GUILayout.Label(LeanLocalization.GetTranslationText("Bosses Killed:") + " " + GameStatus.bossesKilled, gameStatus.mainMenu.textGuiStyle);
				}
				// Enemy and item lines appear only when the level had any; deaths, time and score
				// are always shown.
				if (GameStatus.enemiesOnLevel > 0)
				{
					GUILayout.Label(LeanLocalization.GetTranslationText("Enemies Killed:") + " " + GameStatus.enemiesKilled, gameStatus.mainMenu.textGuiStyle);
				}
				if (GameStatus.itemsOnLevel > 0)
				{
					GUILayout.Label(LeanLocalization.GetTranslationText("Items Found:") + " " + GameStatus.itemsFound + " " + LeanLocalization.GetTranslationText("from") + " " + GameStatus.itemsOnLevel, gameStatus.mainMenu.textGuiStyle);
				}
				GUILayout.Label(LeanLocalization.GetTranslationText("Player Deaths:") + " " + GameStatus.playerDeaths, gameStatus.mainMenu.textGuiStyle);
				GUILayout.Label(LeanLocalization.GetTranslationText("Level Time:") + " " + TimeConverter(GameStatus.levelTime), gameStatus.mainMenu.textGuiStyle);
				GUILayout.Label(LeanLocalization.GetTranslationText("Level Score:") + " " + GameStatus.levelScore, gameStatus.mainMenu.textGuiStyle);
				GUILayout.Space(40f);
			}
			GUILayout.Label(LeanLocalization.GetTranslationText((gameStatus.levels.Length > 1) ? "Totals:" : "Game Statistics:"), gameStatus.mainMenu.textGuiStyle);
			GUILayout.Space(20f);
			if (GameStatus.totalBossesKilled > 0)
			{
				GUILayout.Label(LeanLocalization.GetTranslationText("Total Bosses Killed:") + " " + GameStatus.totalBossesKilled, gameStatus.mainMenu.textGuiStyle);
			}
			if (GameStatus.totalEnemies > 0)
			{
				GUILayout.Label(LeanLocalization.GetTranslationText("Total Enemies Killed:") + " " + GameStatus.totalEnemiesKilled, gameStatus.mainMenu.textGuiStyle);
			}
			if (GameStatus.totalItems > 0)
			{
				GUILayout.Label(LeanLocalization.GetTranslationText("Total Items Found:") + " " + GameStatus.totalItemsFound + " " + LeanLocalization.GetTranslationText("from") + " " + GameStatus.totalItems, gameStatus.mainMenu.textGuiStyle);
			}
			GUILayout.Label(LeanLocalization.GetTranslationText("Total Player Deaths:") + " " + GameStatus.totalPlayerDeaths, gameStatus.mainMenu.textGuiStyle);
			GUILayout.Label(LeanLocalization.GetTranslationText("Total Game Time:") + " " + TimeConverter(GameStatus.totalGameTime), gameStatus.mainMenu.textGuiStyle);
			GUILayout.Label(LeanLocalization.GetTranslationText("Total Score:") + " " + GameStatus.totalScore, gameStatus.mainMenu.textGuiStyle);
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
	}

	public virtual string TimeConverter(float sec)
	{
		// Splits seconds into zero-padded hh:mm:ss; e.g. 3725 gives hours 1, minutes
		// floor(125/60)=2, seconds 5, printed as 01:02:05. Hours of 100 or more print with more
		// digits.
		float hours = Mathf.Floor(sec / 3600f);
		float minutes = Mathf.Floor(sec % 3600f / 60f);
		float seconds = Mathf.Floor(sec % 3600f % 60f);
		return ((hours >= 10f) ? hours.ToString() : ("0" + hours)) + ":" + ((minutes >= 10f) ? minutes.ToString() : ("0" + minutes)) + ":" + ((seconds >= 10f) ? seconds.ToString() : ("0" + seconds));
	}
}

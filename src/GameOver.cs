/*
 * Runs the game-over screen. Start unlocks the cursor, finds the scene's GameStatus and reads the
 * stored high score under the key "rec". OnGUI compares that score with GameStatus.totalScore and
 * draws the matching lines. Update waits for a key or touch once the fade time has passed, saves a
 * higher score, resets the game and fades to the main menu. Setting isLoading then stops both
 * further input handling and GUI drawing.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Level/Game Over")]
public class GameOver : MonoBehaviour
{
	/// <summary>
	/// Found once in Start and used by Update and OnGUI, so the scene must contain a GameStatus.
	/// </summary>
	private GameStatus gameStatus;

	private int previousRecord;

	/// <summary>
	/// Set once the fade-and-load starts, so the save, reset and load run only once.
	/// </summary>
	private bool isLoading;

	public virtual void Start()
	{
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		gameStatus = (GameStatus)FindObjectOfType(typeof(GameStatus));
		// PlayerPrefs.GetInt returns 0 for a missing key, so a first game reads a record of 0.
		previousRecord = PlayerPrefs.GetInt("rec");
	}

	public virtual void Update()
	{
		// Input counts only after fadeTime has elapsed since the level loaded. With fadeTime 1, a
		// press at 0.8 seconds is ignored.
		if ((Input.anyKeyDown || Input.touchCount > 0) && !isLoading && !(Time.timeSinceLevelLoad <= gameStatus.mainMenu.fadeTime))
		{
			// This is a strict comparison, so a tie leaves the stored record unchanged.
			if (previousRecord < GameStatus.totalScore)
			{
				PlayerPrefs.SetInt("rec", GameStatus.totalScore);
			}

			gameStatus.ResetGame();
			LevelLoadFade.FadeAndLoadLevel(gameStatus.mainMenuLevel, gameStatus.mainMenu.fadeColor, gameStatus.mainMenu.fadeTime);
			isLoading = true;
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
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(GameStatus.guiMult, GameStatus.guiMult, 1f));
			// The matrix scales by guiMult, so screen sizes are divided by it. With guiMult 2 and
			// a 768 pixel screen, the area starts at 19.2 units, which is 38.4 pixels.
			GUILayout.BeginArea(new Rect(0, Screen.height / GameStatus.guiMult * 0.05f, Screen.width / GameStatus.guiMult, (Screen.height - Screen.height * 0.05f) / GameStatus.guiMult));
			GUILayout.BeginVertical();
			GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Game Over"), gameStatus.mainMenu.titlesGuiStyle);
			GUILayout.FlexibleSpace();

			// A record of 0 is treated as no earlier record, so only the new score is shown.
			if (previousRecord == 0)
			{
				GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Your New High Score:") + " " + GameStatus.totalScore, gameStatus.mainMenu.textGuiStyle);
			}
			else if (previousRecord < GameStatus.totalScore)
			{
				GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Your New High Score:") + " " + GameStatus.totalScore, gameStatus.mainMenu.textGuiStyle);
				GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Your Previous High Score:") + " " + previousRecord, gameStatus.mainMenu.textGuiStyle);
			}
			else if (previousRecord >= GameStatus.totalScore)
			{
				// Reached on a tie or a lower score.
				GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Your Score:") + " " + GameStatus.totalScore, gameStatus.mainMenu.textGuiStyle);
				GUILayout.Label(Lean.LeanLocalization.GetTranslationText("Your High Score:") + " " + previousRecord, gameStatus.mainMenu.textGuiStyle);
			}

			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}
	}
}

using UnityEngine;
using System;
using System.Collections;

// The final cut-scene; its camera's animation events arrive through FinalSceneCamera.
[Serializable]
public class FinalSceneScript : MonoBehaviour {
	public string infoText = "The End";
	public float infoTime = 5;
	private bool showText;

	// Ends the level the way an intro-only level does: score, then the next level (GameOver after the last).
	public virtual void LoadLevel() {
		if (LevelStatus.gameStatus == null)
			return;
		if (LevelStatus.pauseMenu != null)
			LevelStatus.pauseMenu.gameOver = true;
		LevelStatus.gameStatus.GetScore(LevelStatus.player);
		GameStatus.LoadLevelWithProgress(GameStatus.nextLevel, GameStatus.nextTexture);
	}

	public virtual IEnumerator InfoText() {
		showText = true;
		yield return new WaitForSeconds(infoTime);
		showText = false;
	}

	// Runs on GameStatus, because completing the quest may unload the scene holding this script.
	public virtual void CompleteQuest() {
		GameStatus gameStatus = LevelStatus.gameStatus;
		if (gameStatus != null && gameStatus.IsAnyQuestActive())
			gameStatus.StartCoroutine(gameStatus.QuestCompleted());
	}

	public virtual void OnGUI() {
		if (showText)
			GUI.Label(new Rect(0, Screen.height * 0.8f, Screen.width, Screen.height * 0.1f), Lean.LeanLocalization.GetTranslationText(infoText));
	}
}

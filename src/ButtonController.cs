using UnityEngine;
using System;
using System.Collections;

// Holds the current task: sets GameStatus.currLevelTask (shown by fm.ShowTask) and announces new tasks on the HUD info text.
[Serializable]
public class ButtonController : MonoBehaviour {
	// Same as the default Quests.showTaskDelay: a task follows the info text that explains it.
	const float taskDelay = 6;
	[HideInInspector] public bool showTaskButton;

	public virtual void Awake() {
		LevelStatus.buttonController = this;
	}

	// announce: also show the task as info text (new tasks); false only records it (restored or re-shown tasks).
	public virtual IEnumerator SetNewTask(string task, bool announce, float delay) {
		if (delay > 0)
			yield return new WaitForSeconds(delay);
		GameStatus.currLevelTask = task ?? "";
		ShowTaskButton(GameStatus.currLevelTask != "");
		if (announce && GameStatus.currLevelTask != "" && LevelStatus.player != null)
			LevelStatus.player.InfoText(GameStatus.currLevelTask);
	}

	public virtual void SetNewTaskDelayed(string task) {
		StartCoroutine(SetNewTask(task, true, taskDelay));
	}

	public virtual void ShowTaskButton(bool show) {
		showTaskButton = show;
	}
}

/*
 * Removes an object at level start when saved progress says it was already used, and records its
 * keys when it is disabled. CheckState runs a frame after Start, and ResetState deletes its
 * PlayerPrefs entries.
 */
using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("Shooter Engine/Level/Save Load State")]
[Serializable]
public class SaveLoadState : MonoBehaviour
{
	public bool onlyForEndlessWar;
	public bool placedOnAddLevel;
	private string objectName;
	
	public virtual void Start()
	{
		StartCoroutine(CheckState());
	}

	public virtual void OnDisable()
	{
		LevelStatus.gameStatus.counterStates.Add("counter" + objectName);
		LevelStatus.gameStatus.saveStates.Add(objectName);
	}

	public virtual IEnumerator CheckState()
	{
		yield return Time.timeSinceLevelLoad > 0;
		// Outside arcade mode the key is prefixed with the level index, so in level 2 it becomes
		// "2" followed by the name.
		objectName = LevelStatus.gameStatus.arcadeMode ? name : GameStatus.currLevelIndex + name;
		LevelStatus.gameStatus.pickups.Add(name);
		// The object is destroyed if it belongs to the other mode, endless or normal, or if a
		// saved entry's counter matches the current run. Outside endless mode, the saved value
		// must also be within completedQuestsCounter, or below the current level index in arcade
		// mode.
		if ((!LevelStatus.gameStatus.endless ? onlyForEndlessWar : !onlyForEndlessWar)
		    || (PlayerPrefs.HasKey(objectName)
		    && (LevelStatus.gameStatus.endless ? PlayerPrefs.GetInt("counter" + objectName) == LevelStatus.gameStatus.endlessCounter
		    : PlayerPrefs.GetInt("counter" + objectName) == LevelStatus.gameStatus.newGameCounter
		    && (!LevelStatus.gameStatus.arcadeMode ? PlayerPrefs.GetInt(objectName) <= LevelStatus.gameStatus.completedQuestsCounter : PlayerPrefs.GetInt(objectName) < GameStatus.currLevelIndex))))
		{
			Spawner.Destroy(gameObject);
			yield break;
		}
		// Objects on an additional level are also removed when OnDisable has already recorded
		// their key in saveStates.
		if (placedOnAddLevel && LevelStatus.gameStatus.saveStates.Count > 0)
		{
			foreach (string ss in LevelStatus.gameStatus.saveStates)
			{
				if (ss == objectName)
					Spawner.Destroy(gameObject);
			}
		}
	}

	public virtual void ResetState()
	{
		if (LevelStatus.gameStatus.arcadeMode)
		{
			if (PlayerPrefs.HasKey("counter" + name))
				PlayerPrefs.DeleteKey("counter" + name);
			if (PlayerPrefs.HasKey(name))
				PlayerPrefs.DeleteKey(name);
		}
		else
		{
			for (int i = 0; i < LevelStatus.gameStatus.levels.Length; i++)
			{
				if (PlayerPrefs.HasKey("counter" + i + name))
					PlayerPrefs.DeleteKey("counter" + i + name);
				if (PlayerPrefs.HasKey(i + name))
					PlayerPrefs.DeleteKey(i + name);
			}
		}
	}
}

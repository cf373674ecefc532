/*
 * Tracks a quest's completion conditions and completes the quest once they are met. Start sets the
 * scores, an optional player swap or repositioning and the intro, then snapshots the global kill
 * and item counters; if any condition is enabled, it polls CheckState on a timer. OnTriggerEnter
 * runs the same checks when the player touches the trigger and shows the first one still unmet.
 * Either path calls QuestCompleted and sets used, so later checks do nothing. Count-based
 * conditions compare GameStatus counters against the Start snapshot, while the others inspect
 * spawners, pickups, the player's key flags and target objects directly.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

[AddComponentMenu("Shooter Engine/Level/QuestStatus")]
[Serializable]
public class QuestStatus : MonoBehaviour
{
	public string questNameToShow;
	public bool needToKillAllEnemies;
	public int questEnemies;
	public int questBosses;
	public EnemyRespawn[] enemyRespawns;
	public EnemyMassRespawn[] enemyMassRespawns;
	public bool needToFindAllItems;
	public int itemsNeeded;
	public Pickup[] itemsToFind;
	public bool needToOpenAllDoors;
	public bool needToDestroyObjects;
	public GameObject[] objectsToDestroy;
	public int questCompletionReward;
	public int negativeScoreNeeded;
	public float updateInterval = 0.5f;
	public QuestIntro questIntro = new QuestIntro();
	public AlternatePlayer alternatePlayer = new AlternatePlayer();
	public bool useQuestGoal;
	public GameObject questGoal;
	private LevelStatus levelStateMachine;
	/// <summary>
	/// Set once the quest is completed; OnTriggerEnter and CheckState both return without acting
	/// after that.
	/// </summary>
	private bool used;
	private bool allSpawned;
	private bool enemiesKilled;
	/// <summary>
	/// Values of the global counters when Start ran, so questEnemies, questBosses and itemsNeeded
	/// count only progress made after this quest began.
	/// </summary>
	private int wereEnemies;
	private int wereBosses;
	private int wereItems;

	public virtual IEnumerator Start()
	{
		LevelStatus.questStatus = this;
		levelStateMachine = (LevelStatus)FindObjectOfType(typeof(LevelStatus));
		levelStateMachine.negativeScore.negativeScoreNeeded = negativeScoreNeeded;
		// Each quest starts its negative score from zero and offers questCompletionReward as its
		// score.
		GameStatus.negativeScore = 0;
		GameStatus.questScore = questCompletionReward;
		if (questGoal != null)
		{
			// The goal object is shown at start only if the saved state of the current quest in
			// the current level is already Completed.
			QuestState questGoalState = LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState;
			questGoal.SetActive(questGoalState == QuestState.Completed);
		}
		if (levelStateMachine.alternatePlayer != null && alternatePlayer.useAlternatePlayer)
		{
			// The additional scene is loaded only when one is named and it is not already the
			// loaded one, and Start waits for it before swapping players.
			if (alternatePlayer.additionalLevel != String.Empty && GameStatus.addLevel != alternatePlayer.additionalLevel)
			{
				GameStatus.currAddLevel = GameStatus.addLevel;
				yield return StartCoroutine(levelStateMachine.LoadAdditionalLevel(alternatePlayer.additionalLevel));
			}
			levelStateMachine.currPlayer = LevelStatus.player;
			LevelStatus.player = levelStateMachine.alternatePlayer;
			// The previous player is remembered in currPlayer and hidden, and the alternate player
			// becomes the one LevelStatus.player refers to.
			levelStateMachine.currPlayer.gameObject.SetActive(false);
			LevelStatus.player.transform.position = alternatePlayer.position.position;
			// Only the yaw of the spawn point is copied; the player's own pitch and roll are kept.
			float yaw = alternatePlayer.position.rotation.eulerAngles.y;
			Quaternion newRot = LevelStatus.player.transform.rotation;
			Vector3 eul = newRot.eulerAngles; eul.y = yaw;
			newRot.eulerAngles = eul;
			LevelStatus.player.transform.rotation = newRot;
			LevelStatus.player.gameObject.SetActive(true);
			levelStateMachine.ChangeCamera(LevelStatus.player.camTransform);
			// The alternate player keeps only the weapon at index alternatePlayer.currentWeapon,
			// and only if that slot holds a weapon object; every other slot is cleared.
			for (int i = 0; i < LevelStatus.player.weapons.Length; i++)
			{
				if (i == alternatePlayer.currentWeapon)
				{
					LevelStatus.player.weapons[i].hasWeapon = LevelStatus.player.weapons[i].weapon != null;
					LevelStatus.player.currentWeapon = LevelStatus.player.FindPrimary(i);
					LevelStatus.player.BroadcastMessage("SelectCurrentWeapon", LevelStatus.player.currentWeapon, SendMessageOptions.DontRequireReceiver);
				}
				else
					LevelStatus.player.weapons[i].hasWeapon = false;
			}
			// The swapped-in player starts with health, oxygen, food and armor at their maximums
			// and without infection.
			LevelStatus.player.playerHealth.hitPoints = LevelStatus.player.playerHealth.maximumHitPoints;
			LevelStatus.player.playerHealth.oxigenAmount = LevelStatus.player.playerHealth.maxOxigenAmount;
			LevelStatus.player.playerHealth.foodAmount = LevelStatus.player.playerHealth.maxFoodAmount;
			LevelStatus.player.playerHealth.armor = LevelStatus.player.playerHealth.maxArmor;
			LevelStatus.player.playerHealth.infected = false;
			BackgroundMusic bm = (BackgroundMusic)FindObjectOfType(typeof(BackgroundMusic));
			if (bm != null)
				bm.ResetMusic();
		}
		else if (alternatePlayer.position != null)
		{
			if (alternatePlayer.additionalLevel != String.Empty && GameStatus.addLevel != alternatePlayer.additionalLevel)
				yield return StartCoroutine(levelStateMachine.LoadAdditionalLevel(alternatePlayer.additionalLevel));
			// The player is disabled while it is moved and re-enabled, unless a camera intro that
			// plays at quest start is set to hide it.
			LevelStatus.player.gameObject.SetActive(false);
			LevelStatus.player.transform.position = alternatePlayer.position.position;
			float yaw = alternatePlayer.position.rotation.eulerAngles.y;
			Quaternion newRot = LevelStatus.player.transform.rotation;
			Vector3 eul = newRot.eulerAngles; eul.y = yaw;
			newRot.eulerAngles = eul;
			LevelStatus.player.transform.rotation = newRot;
			if (questIntro.introType != IntroType.IntroCamera || !questIntro.introOnQuestStart || !questIntro.hidePlayer)
				LevelStatus.player.gameObject.SetActive(true);
		}
		if (questIntro.introType != IntroType.NoIntro)
		{
			levelStateMachine.intro.introTime = questIntro.introTime;
			levelStateMachine.intro.hidePlayer = questIntro.hidePlayer;
		}
		if (questIntro.introType == IntroType.IntroMovie)
		{
			levelStateMachine.intro.iPhoneMoviePath = questIntro.iPhoneMoviePath;
			if (questIntro.introOnQuestStart)
				levelStateMachine.PlayIntroMovie();
		}
		else if (questIntro.introType == IntroType.IntroCamera)
		{
			levelStateMachine.intro.introCamera = questIntro.introCamera;
			levelStateMachine.intro.additionalLevel = questIntro.additionalLevel;
			// A camera intro that is not played at quest start has its camera switched off so it
			// does not render.
			if (!questIntro.introOnQuestStart && questIntro.introCamera != null)
				questIntro.introCamera.gameObject.SetActive(false);
			if (questIntro.introOnQuestStart)
				StartCoroutine(levelStateMachine.PlayIntroCamera());
		}
		if (needToKillAllEnemies || needToFindAllItems || needToOpenAllDoors || needToDestroyObjects)
		{
			wereEnemies = GameStatus.enemiesKilled;
			wereBosses = GameStatus.bossesKilled;
			wereItems = GameStatus.itemsFound;
			// The first CheckState call comes after a random delay between 0 and updateInterval,
			// then repeats every updateInterval seconds.
			float invokeRate = Random.Range(0, updateInterval);
			InvokeRepeating("CheckState", invokeRate, updateInterval);
		}
		StartCoroutine(ShowQuestName());
	}

	public virtual void OnTriggerEnter(Collider col)
	{
		if (used)
			return;
		Player player = col.GetComponent<Player>();
		if (player == null)
			return;
		// With explicit counts, for example wereEnemies 10 and questEnemies 5, enemiesKilled must
		// reach 15, and bosses are checked the same way. When both counts are zero, the
		// spawner-based CheckEnemies decides instead.
		if (needToKillAllEnemies && ((questEnemies > 0 || questBosses > 0) ? GameStatus.enemiesKilled < wereEnemies + questEnemies || GameStatus.bossesKilled < wereBosses + questBosses : !CheckEnemies()))
		{
			string toShow = "Not all enemies were killed yet";
			player.InfoText(toShow);
			LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", toShow);
		}
		else
		{
			if (needToFindAllItems && ((itemsNeeded > 0) ? GameStatus.itemsFound < wereItems + itemsNeeded : !CheckItems()))
			{
				string toShow = "Not all items were found yet";
				player.InfoText(toShow);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", toShow);
				return;
			}
			// Doors count as open only when all three key flags on the current player are set.
			if (needToOpenAllDoors && ((LevelStatus.player.firstKeyUsed && LevelStatus.player.secondKeyUsed && LevelStatus.player.thirdKeyUsed) ? false : true))
			{
				string toShow = "Not all doors were opened yet";
				player.InfoText(toShow);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", toShow);
				return;
			}
			if (needToDestroyObjects && !CheckObjects())
			{
				string toShow = "Not all required objects were destroyed yet";
				player.InfoText(toShow);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", toShow);
			}
			else
			{
				// Completing here does not cancel the repeating CheckState, but its next calls
				// return immediately because used is set.
				QuestCompleted();
				used = true;
			}
		}
	}

	/// <summary>
	/// Polled by InvokeRepeating, this checks the four conditions in the same order as
	/// OnTriggerEnter, and a disabled condition counts as met. On success it completes the quest
	/// and stops the polling.
	/// </summary>
	public virtual void CheckState()
	{
		if (!used)
		{
			bool enemiesDone;
			if (needToKillAllEnemies)
			{
				if (questEnemies > 0 || questBosses > 0)
				{
					enemiesDone = GameStatus.enemiesKilled >= wereEnemies + questEnemies;
					if (enemiesDone)
					{
						enemiesDone = GameStatus.bossesKilled >= wereBosses + questBosses;
					}
				}
				else
					enemiesDone = CheckEnemies();
			}
			else
				enemiesDone = !needToKillAllEnemies;
			if (enemiesDone)
			{
				bool itemsDone = !needToFindAllItems || ((itemsNeeded > 0) ? GameStatus.itemsFound >= wereItems + itemsNeeded : CheckItems());
				if (itemsDone)
				{
					bool doorsDone;
					if (needToOpenAllDoors)
					{
						doorsDone = LevelStatus.player.firstKeyUsed;
						if (doorsDone)
						{
							doorsDone = LevelStatus.player.secondKeyUsed;
						}
						if (doorsDone)
						{
							doorsDone = LevelStatus.player.thirdKeyUsed;
						}
					}
					else
						doorsDone = !needToOpenAllDoors;
					if (doorsDone)
					{
						if (!needToDestroyObjects || CheckObjects())
						{
							QuestCompleted();
							CancelInvoke();
							used = true;
						}
					}
				}
			}
		}
	}

	public virtual void QuestCompleted()
	{
		// With a quest goal, the quest is only marked Completed and its goal object shown, so the
		// game status completion routine is not started.
		if (useQuestGoal)
		{
			LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState = QuestState.Completed;
			if (questGoal != null)
				questGoal.SetActive(true);
		}
		else
			StartCoroutine(LevelStatus.gameStatus.QuestCompleted());
	}

	/// <summary>
	/// Works in two phases. Until every spawner has finished spawning, it only updates allSpawned
	/// and returns the stored enemiesKilled, which starts false. After that, it reports whether
	/// every spawner has run out of tracked enemies. The call that first sets allSpawned still
	/// returns false, so completion shows up on a later call; with empty spawner arrays, the second
	/// call returns true.
	/// </summary>
	public virtual bool CheckEnemies()
	{
		if (!allSpawned)
		{
			bool allOut = true;
			foreach (EnemyRespawn respawn in enemyRespawns)
			{
				if (respawn.wasOutside)
					allOut = false;
			}
			foreach (EnemyMassRespawn respawn in enemyMassRespawns)
			{
				if (respawn.respawnedEnemies < respawn.numberOfEnemies)
					allOut = false;
			}
			allSpawned = allOut;
		}
		else
		{
			bool noneAlive = true;
			foreach (EnemyRespawn respawn in enemyRespawns)
			{
				// A spawner blocks completion while its arr list still holds entries or its
				// destroyedEnemies exceeds numberOfEnemies.
				if (respawn.arr.Count > 0 || respawn.destroyedEnemies > respawn.numberOfEnemies)
					noneAlive = false;
			}
			foreach (EnemyMassRespawn respawn in enemyMassRespawns)
			{
				if (respawn.arr.Count > 0 || respawn.destroyedEnemies > respawn.numberOfEnemies)
					noneAlive = false;
			}
			enemiesKilled = noneAlive;
		}
		return enemiesKilled;
	}

	/// <summary>
	/// Returns true once every listed reference compares equal to null, which Unity's equality also
	/// reports for destroyed objects, and returns true at once for an empty array.
	/// </summary>
	public virtual bool CheckItems()
	{
		foreach (Pickup pickup in itemsToFind)
		{
			if (pickup != null)
				return false;
		}
		return true;
	}

	/// <summary>
	/// Uses the same rule as CheckItems, applied to objectsToDestroy.
	/// </summary>
	public virtual bool CheckObjects()
	{
		foreach (GameObject obj in objectsToDestroy)
		{
			if (obj != null)
				return false;
		}
		return true;
	}

	public virtual IEnumerator ShowQuestName()
	{
		// Yielding a plain bool makes Unity resume on the next frame, whatever its value.
		yield return Time.timeSinceLevelLoad > 0;
		GameStatus.currentLevelName = questNameToShow;
		StartCoroutine(LevelStatus.pauseMenu.ShowLevelName());
	}
}

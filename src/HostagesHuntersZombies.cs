using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Shooter Engine/Level/Hostages-Hunters-Zombies")]
[System.Serializable]
public class HostagesHuntersZombies : MonoBehaviour {
	#region Variables
	//списки мест размывания врагов, с которых будут стартовать заложники и охотники
	public EnemyMassRespawn[] respawnsToReuse;					//какие места спавна будем использовать для заложников и охотников
	/// <summary>
	/// Copies of the chosen spawns are parented here; Update only starts hostages, hunters or
	/// zombies while this root is inactive.
	/// </summary>
	public GameObject respawnsRoot;								//из какого корня берём места спавна
	public int minQuestIndex = 1;								//минимальный квест, с которого можем начать спавнить заложников и охотников

	public int hostagesNumber = 2;								//сколько заложников
	public int huntersNumber = 2;								//сколько охотников
	public GameObject[] hunterPrefabs;							//префабы охотников
	public bool makeZombies = true;								//делать ли зомби

	public int minZombiesQuestIndex = 2;						//минимальный квест, с которого можем начать спавнить зомби
	public int minZombiesPerRespawn = 1;						//минимальное количество зомби при спавне
	public int maxZombiesPerRespawn = 3;						//максимальное количество зомби при спавне
	public GameObject[] zombiesPrefabs;							//префабы зомби

	public int maxQuestIndex = 16;								//если текущий квест >= этого индекса и последний квест выполнен - удаляем этот скрипт
	private List<EnemyMassRespawn> hostages = new List<EnemyMassRespawn>();				//заложники
	private List<EnemyMassRespawn> hunters = new List<EnemyMassRespawn>();				//охотники
	private bool used;											//была инициализация?
	private bool busy;											//зомби созданы?
	private GameObject newRoot;									//корень со спавном для новых квестов
	#endregion
	
	#region Create new
	//инициализация
	public virtual IEnumerator Reuse() {
		//проверка
		if (respawnsToReuse.Length < hostagesNumber + huntersNumber) {
			Debug.LogError("respawnsToReuse length is less than hostages and hunters amount!", transform);
			yield break;
		}
		//создаем новые корни
		yield return StartCoroutine(SelectRespawns());
		newRoot = new GameObject("HostagesHuntersRespawns");
		//меняем заложников
		int i = 0;
		// Distances come from the player's level state machine, so LevelStatus.player must already
		// exist when this coroutine runs.
		for (i = 0; i < hostages.Count; i++) {
			//появление через
			hostages[i].timeTo = 0.95f;

			//заложники тупо стоят и страдают
			hostages[i].streetTrafficMode = false;

			//минимальная/максимальная/потеря дистанция до игрока
			hostages[i].setMinDistToPlayer = true;
			hostages[i].minDistanceToPlayer = LevelStatus.player.levelStateMachine.hostages.hostagesMinDistToPlayer;
			hostages[i].setMaxDistToPlayer = true;
			hostages[i].maxDistanceToPlayer = LevelStatus.player.levelStateMachine.hostages.hostagesMaxDistToPlayer;
			hostages[i].setPlayerLostDist = true;
			hostages[i].playerLostDistance = LevelStatus.player.levelStateMachine.hostages.hostagesPlayerLostDist;

			//минимум и максимум вражин
			foreach (var item in hostages[i].randomEnemy) {
				item.minNumberOfEnemies = 1;
				item.maxNumberOfEnemies = 1;
				// An empty array clears the per-enemy respawn points; presumably the spawn's own
				// position is then used.
				item.respawnPoint = new GameObject[0];
			}		

			//не респавним в пещерах
			hostages[i].disableInCaves = true;

			//не выбирать оружие врагам
			hostages[i].selectEnemyWeapon = false;

			//переносим в новый корень
			hostages[i].transform.parent = newRoot.transform;
		}
		//меняем охотников
		for (i = 0; i < hunters.Count; i++) {
			//появление через
			hunters[i].timeTo = 0.95f;

			//охотники бродят
			hunters[i].streetTrafficMode = false;
		
			//минимум и максимум вражин
			foreach (var item in hunters[i].randomEnemy) {
				item.minNumberOfEnemies = 1;
				item.maxNumberOfEnemies = 1;
				item.respawnPoint = new GameObject[0];
				// A fresh array per entry, so later edits to hunterPrefabs don't reach already
				// configured spawns.
				item.enemyPrefab = new GameObject[hunterPrefabs.Length];
				for (var j = 0; j < item.enemyPrefab.Length; j++) item.enemyPrefab[j] = hunterPrefabs[j];
			}	

			//не респавним в пещерах
			hunters[i].disableInCaves = true;

			//выбирать оружие врагам
			hunters[i].selectEnemyWeapon = true;

			//переносим в новый корень
			hunters[i].transform.parent = newRoot.transform;
		}
		
	}

	//создаем зомби
	public virtual void MakeZombies() {
		// Zombies reuse the original respawnsToReuse objects, not the copies, and move them under
		// newRoot. That root only exists after Reuse, which is why Update waits for it.
		foreach (EnemyMassRespawn item in respawnsToReuse) {
			//появление через
			item.timeTo = 0.25f;

			//если не убиты боссы - врагов не спавним
			item.doNotSpawnIfBossAlive = true;
			//зомби бродят
			item.streetTrafficMode = false;
			//вероятность появления врагов увеличена
			item.inRangeProbability = 0.65f;
			//враги атакуют нас
			item.prefabRecognition = Recognition.Enemy;
			//минимум и максимум вражин
			foreach (var subitem in item.randomEnemy) {
				// Delays and rate are fixed numbers; only the enemy counts come from the
				// inspector.
				subitem.respawnDelayMin = 30;
				subitem.respawnDelayMax = 120;
				//минимальное количество по конфигу
				subitem.minNumberOfEnemies = minZombiesPerRespawn;
				//максимальное количество по конфигу
				subitem.maxNumberOfEnemies = maxZombiesPerRespawn;
				//чаще спавним
				subitem.respawnRate = 180;
				//задаем сами префабы
				subitem.enemyPrefab = new GameObject[zombiesPrefabs.Length];
				for (var j = 0; j < subitem.enemyPrefab.Length; j++) subitem.enemyPrefab[j] = zombiesPrefabs[j];
			}
			//логика скрипта Respouns
			item.aiZone = 1;
			//теперь корень - новый, созданный для этих целей
			item.transform.parent = newRoot.transform;
		}
	}

	//выделяем места спавна, с которых будут респавнить эти враги
	public virtual IEnumerator SelectRespawns() {
		// Picks one random index per frame and retries on a name clash. With 2 hostages and 2
		// hunters from 4 spawns, the last pick may take several frames.
		while (true) {
			int a;
			int index = 0;
			bool alreadyUsed = false;
			GameObject newRespawn = null;
			//заложники
			if (hostages.Count < hostagesNumber) {
				if (hostages.Count == 0) {
					//точки для заложников
					index = Random.Range(0, respawnsToReuse.Length);
					// The first hostage needs no duplicate check because the lists are still
					// empty.
					newRespawn = Spawner.Spawn(respawnsToReuse[index].gameObject, respawnsToReuse[index].transform.position, respawnsToReuse[index].transform.rotation);
					newRespawn.transform.parent = respawnsRoot.transform;
					hostages.Add(newRespawn.GetComponent<EnemyMassRespawn>());
				} else {
					//точки для заложников
					alreadyUsed = false;
					index = Random.Range(0, respawnsToReuse.Length);
					//проверяем - уже был создан этот спавн
					for (a = 0; a < hostages.Count; a++) if (hostages[a].gameObject.name == respawnsToReuse[index].gameObject.name) alreadyUsed = true;
					if (alreadyUsed == false) {
						newRespawn = Spawner.Spawn(respawnsToReuse[index].gameObject, respawnsToReuse[index].transform.position, respawnsToReuse[index].transform.rotation);
						newRespawn.transform.parent = respawnsRoot.transform;
						hostages.Add(newRespawn.GetComponent<EnemyMassRespawn>());
					}
				}		
			} else if (hunters.Count < huntersNumber) {
				//точки охотников
				if (hunters.Count == 0) {
					//точки для охотников
					alreadyUsed = false;
					index = Random.Range(0, respawnsToReuse.Length);
					//проверяем - уже был создан этот спавн для заложника
					for (a = 0; a < hostages.Count; a++) if (hostages[a].gameObject.name == respawnsToReuse[index].gameObject.name) alreadyUsed = true;
					if (alreadyUsed == false) {
						newRespawn = Spawner.Spawn(respawnsToReuse[index].gameObject, respawnsToReuse[index].transform.position, respawnsToReuse[index].transform.rotation);
						newRespawn.transform.parent = respawnsRoot.transform;
						hunters.Add(newRespawn.GetComponent<EnemyMassRespawn>());
					}
				} else {
					//точки для охотников
					alreadyUsed = false;
					index = Random.Range(0, respawnsToReuse.Length);
					//проверяем - уже был создан этот спавн для заложника
					for (a = 0; a < hostages.Count; a++) if (hostages[a].gameObject.name == respawnsToReuse[index].gameObject.name) alreadyUsed = true;
					if (alreadyUsed == false) {
						//проверяем - уже был создан этот спавн для охотника
						for (a = 0; a < hunters.Count; a++) if (hunters[a].gameObject.name == respawnsToReuse[index].gameObject.name) alreadyUsed = true;
						if (alreadyUsed == false) {
							newRespawn = Spawner.Spawn(respawnsToReuse[index].gameObject, respawnsToReuse[index].transform.position, respawnsToReuse[index].transform.rotation);
							newRespawn.transform.parent = respawnsRoot.transform;
							hunters.Add(newRespawn.GetComponent<EnemyMassRespawn>());
						}
					}
				}						
			} else {
				//уже точки выделены
				yield break;
			}
			// Yielding each pass spreads the spawning over frames instead of blocking on repeated
			// random clashes.
			yield return null;
		}
	}
	#endregion

	#region General
	public virtual void Update () {
		//если игра не бесконечная, текущий квест >= maxQuestIndex и последний квест выполнен - удаляем этот независимый компонент
		if (!LevelStatus.gameStatus.endless && GameStatus.currQuestIndex >= maxQuestIndex && LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[maxQuestIndex].questState == QuestState.Done) {
			// Without a created root nothing is destroyed, and the component keeps being checked
			// every frame.
			if (newRoot != null) {
				Destroy(newRoot);
				Destroy(this);
			}
		} else {
			//если ещё не были сменены квесты
			if (!used) {
				//если текущий квест больше минимального, с которого можно создавать новые квесты и мы не показывали врагов
				if (GameStatus.currQuestIndex > minQuestIndex && !respawnsRoot.activeSelf) {
					// Set before the coroutine starts so later frames never launch a second Reuse.
					used = true;
					StartCoroutine(Reuse());
				}
			}
			//если делаем зомби
			if (makeZombies) {
				//если корень создан
				if (!busy && newRoot != null) {
					//если текущий квест больше минимального для зомби
					if (GameStatus.currQuestIndex > minZombiesQuestIndex && !respawnsRoot.activeSelf) {
						// One-shot flag; MakeZombies runs at most once.
						busy = true;
						MakeZombies();
					}
				}
			}
		}
	}
	#endregion
}

using UnityEngine;
using System.Collections;
using Lean;

//уровень пройден
[AddComponentMenu("Shooter Engine/Level/Level Completed")]
[System.Serializable]
public class LevelCompleted : MonoBehaviour {
	public AudioClip sound;
	private bool used;
	
	#region Player trigger
	//игрок достиг финиша, если используем лихие колайдеры
	public virtual IEnumerator OnTriggerEnter(Collider col) {
		//проверка на игрока
		Player player = col.GetComponent<Player>();
		// used is set only after every check passes, so a failed attempt can be retried by leaving
		// and re-entering.
		if (used || player == null) yield break;
		//должны убить всех
		if (player.levelStateMachine.needToKillAllEnemies) {
			//если не всех
			if (GameStatus.enemiesKilled < GameStatus.enemiesOnLevel || GameStatus.bossesKilled < GameStatus.bossesOnLevel) {
				string needToKillEnemiesText = "Not all enemies were killed yet";
				player.InfoText(needToKillEnemiesText);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", needToKillEnemiesText);
				yield break;
			}
		}
		//должны собрать все предметы
		if (player.levelStateMachine.needToFindAllItems) {
			//если не всех
			if (GameStatus.itemsFound < GameStatus.itemsOnLevel) {
				string needToFindItemsText = "Not all items were found yet";
				player.InfoText(needToFindItemsText);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", needToFindItemsText);

				yield break;
			}
		}
		//должны открыть двери
		if (player.levelStateMachine.needToOpenAllDoors) {
			//если не все двери открыты
			if (!player.firstKeyUsed || !player.secondKeyUsed || !player.thirdKeyUsed) {
				string needToOpenDoorsText = "Not all doors were opened yet";
				player.InfoText(needToOpenDoorsText);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", needToOpenDoorsText);
				yield break;
			}
		}
		//должны выполнить все квесты
		if (player.levelStateMachine.needToCompleteQuests) {
			//если не всех
			if (!LevelStatus.questsCompleted) {
				string needToCompleteText = "Not all quests were completed yet";
				player.InfoText(needToCompleteText);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", needToCompleteText);
				yield break;
			}
		}
		//должны уничтожить объекты
		if (player.levelStateMachine.needToDestroyObjects) {
			//если не уничтожены объекты
			if (!player.levelStateMachine.CheckObjects()) {
				string needToDestroyText = "Not all required objects were destroyed yet";
				player.InfoText(needToDestroyText);
				LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", needToDestroyText);
				yield break;
			}
		}
		//игрок добрался до финиша в первый раз
		used = true;
		//звук
		if (sound) LevelStatus.PlayAudioClip(sound, 1.0f, 1.0f, transform.position, 1.0f);
		//анимация
		if (GetComponent<Animation>() && GetComponent<Animation>().clip) {
			GetComponent<Animation>().Play();
			yield return new WaitForSeconds(GetComponent<Animation>().clip.length);
		}
		//игрок завершил уровень
		player.LevelCompleted();
	}
	#endregion
}

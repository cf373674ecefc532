using UnityEngine;
using System.Collections;
using Lean;

[AddComponentMenu("Shooter Engine/Level/Key Opens Door")]
[System.Serializable]
public class KeyOpensDoor : MonoBehaviour {
	public KeyType keyType = KeyType.FirstKey;			//ключ для открытия
	public int inventoryIndex;							//индекс предмета в инвентаре игрока, который надо отдать для открытия двери
	public GameObject doorObject;						//объект двери	(может быть без скрипта Doors)
	public AudioClip lockedSound;						//звук закрытия
	public AudioClip openSound;							//звук открытия			
	public float openDistance = 1.5f;					//дистанция, с которой можно открыть дверь кнопкой
	/// <summary>
	/// Only used when the door has a Doors script and is neither one-time nor hidden.
	/// </summary>
	public float timeOpened = 2.0f;						//время до закрытия двери (если oneTimeUse = false и hideDoorOnAction = false)
	public float actionDelay = 0.5f;					//задержка перед срабатыванием
	public bool hideDoorOnAction = false;				//скрыть доску при действии?
	public bool openDoorOnStart = false;				//открыть дверь сразу при старте?
	public bool oneTimeUse = true;						//можно удалить после одного использования и не закрывать

	/// <summary>
	/// True while DoorActions runs, so a repeated trigger during the delay or open time is ignored.
	/// </summary>
	private bool busy;									//кнопка занята
	/// <summary>
	/// Set only when oneTimeUse is on, so the lock stays spent for good.
	/// </summary>
	private bool used;									//кнопку используют
	
	//открытие двери при старте
	public virtual void Start() {
		// Still goes through the key check, so without the key this only plays the locked
		// feedback.
		if (openDoorOnStart) OpenDoor();
	}

	//активация замка
	public virtual void OnTriggerEnter(Collider col) {
		Player player = col.GetComponent<Player>();
		if (!player) return;
		//открытие двери
		OpenDoor();
	}

	//открытие двери
	public virtual void OpenDoor() {
		// Both guards also keep the locked message from repeating while the door is busy.
		if (busy || used) return;
		//выбор нужного ключа
		switch (keyType) {
			case KeyType.FirstKey:
				if (LevelStatus.player.hasFirstKey) {
					LevelStatus.player.InfoText("Blue access card used");
					LevelStatus.player.firstKeyUsed = true;
					StartCoroutine(DoorActions());
				} else {
					LevelStatus.player.InfoText("Blue access card required");
					LevelStatus.player.transform.SendMessage("NoKey", SendMessageOptions.DontRequireReceiver);
					// Needs an AudioSource on this object whenever lockedSound is set.
					if (lockedSound) GetComponent<AudioSource>().PlayOneShot(lockedSound, GetComponent<AudioSource>().volume);
				}
			break;
			case KeyType.SecondKey:
				if (LevelStatus.player.hasSecondKey) {
					LevelStatus.player.InfoText("Yellow access card used");
					LevelStatus.player.secondKeyUsed = true;
					StartCoroutine(DoorActions());
				} else {
					LevelStatus.player.InfoText("Yellow access card required");
					LevelStatus.player.transform.SendMessage("NoKey", SendMessageOptions.DontRequireReceiver);
					if (lockedSound) GetComponent<AudioSource>().PlayOneShot(lockedSound, GetComponent<AudioSource>().volume);
				}
			break;
			case KeyType.ThirdKey:
				if (LevelStatus.player.hasThirdKey) {
					LevelStatus.player.InfoText("Red access card used");
					LevelStatus.player.thirdKeyUsed = true;
					StartCoroutine(DoorActions());
				} else {
					LevelStatus.player.InfoText("Red access card required");
					LevelStatus.player.transform.SendMessage("NoKey", SendMessageOptions.DontRequireReceiver);
					if (lockedSound) GetComponent<AudioSource>().PlayOneShot(lockedSound, GetComponent<AudioSource>().volume);
				}
			break;
			case KeyType.AnotherInventory:
				// inventoryIndex must be a valid index into the player's inventory. The item is
				// checked but never taken away.
				if (LevelStatus.player.inventory[inventoryIndex].amount > 0) {
					LevelStatus.player.InfoText(Lean.LeanLocalization.GetTranslationText(LevelStatus.player.inventory[inventoryIndex].inventoryName) + " " + Lean.LeanLocalization.GetTranslationText("used"));
					StartCoroutine(DoorActions());
				} else {
					LevelStatus.player.InfoText(Lean.LeanLocalization.GetTranslationText(LevelStatus.player.inventory[inventoryIndex].inventoryName) + " " + Lean.LeanLocalization.GetTranslationText("required"));
					LevelStatus.player.transform.SendMessage("NoKey", SendMessageOptions.DontRequireReceiver);
					if (lockedSound) GetComponent<AudioSource>().PlayOneShot(lockedSound, GetComponent<AudioSource>().volume);
				}
			break;
		}
	}
	//действия при открытии двери
	public virtual IEnumerator DoorActions() {
		//если используем лишь один раз
		if (oneTimeUse) used = true;
		// Set before the first yield so overlapping calls are blocked at once.
		busy = true;
		//звук
		if (openSound) LevelStatus.PlayAudioClip(openSound, 1.0f, 1.0f, transform.position, GetComponent<AudioSource>().volume);
		//задержка
		yield return new WaitForSeconds(actionDelay);
		Doors doors = doorObject.GetComponent<Doors>();
		//есть скрипт двери
		if (doors != null) {
			doors.OpenDoors(true);
			//не одноразовая и не скрываем доску
			if (!oneTimeUse && !hideDoorOnAction) {
				//задержка до закрытия
				yield return new WaitForSeconds(timeOpened);
				doors.CloseDoors(true);
			}
		} else {
			//AudioSource
			if (doorObject.GetComponent<AudioSource>()) doorObject.GetComponent<AudioSource>().Play();
			//Animation
			if (doorObject.GetComponent<Animation>() && doorObject.GetComponent<Animation>().clip) {
				doorObject.GetComponent<Animation>().Play();
				// Waits for the animation so hiding the door doesn't cut it off.
				yield return new WaitForSeconds(doorObject.GetComponent<Animation>().clip.length);
			}			
			//скрыть доску после задержки
			if (hideDoorOnAction) doorObject.gameObject.SetActive(false);
		}
		// Reset even for one-time doors; used still blocks them from reopening.
		busy = false;
	}

	//можно ли пользоваться
	public virtual bool CanSeeTarget() {	
		//дистанция до игрока
		if (Vector3.Distance(transform.position, LevelStatus.player.playerTransform.position) > openDistance) return false;
		//объекты, попавшие в луч проверки видимости
		RaycastHit hit = new RaycastHit();	
		//проверка видимости игрока
		if (Physics.Linecast(transform.position, LevelStatus.player.playerTransform.position, out hit))
			if (hit.transform == LevelStatus.player.playerTransform) return true;
		return false;
	}
}

using UnityEngine;
using System;

// One weapon of the player (primaryWeapon at slot primaryIndex), optionally paired with a secondary
// mode at secondaryIndex; the pair is owned, dropped and counted as one weapon (see Player).
[Serializable]
public class SwitchWeapons : MonoBehaviour {
	public GameObject primaryWeapon;
	public int primaryIndex;
	public GameObject secondaryWeapon;
	public int secondaryIndex;

	// Toggles between the two halves when the current weapon is one of them.
	public virtual void PrimarySecondary() {
		Player player = transform.root.GetComponent<Player>();
		if (player == null || primaryWeapon == null || secondaryWeapon == null || !player.weapons[secondaryIndex].hasWeapon) return;
		if (player.currentWeapon == primaryIndex) player.currentWeapon = secondaryIndex;
		else if (player.currentWeapon == secondaryIndex) player.currentWeapon = primaryIndex;
		else return;
		player.primary = player.currentWeapon == primaryIndex;
		player.BroadcastMessage("SelectCurrentWeapon", player.currentWeapon);
	}
}

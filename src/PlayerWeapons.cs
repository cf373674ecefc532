using UnityEngine;
using System;

// In the player's children: shows the selected slot's gun and tells the player ("WeaponChanged").
[Serializable]
public class PlayerWeapons : MonoBehaviour {
	Player player;

	Player P { get { if (player == null) player = transform.root.GetComponent<Player>(); return player; } }

	// The gun reads "LaserSight" and "BurstMode" itself; here: the wheel, "Reload", and the scope while down the sight.
	public virtual void Update() {
		if (Time.timeScale == 0 || P.isDead) return;
		float wheel = Input.GetAxis("Mouse ScrollWheel");
		if (GameStatus.scrollSelectsWeapons && wheel != 0) { if (wheel > 0) NextWeapon(); else PreviousWeapon(); }
		UniversalGun gun = P.weapons[P.currentWeapon].weapon;
		if (gun == null || !gun.gameObject.activeInHierarchy) return;
		if (Input.GetButtonDown("Reload")) gun.StartCoroutine(gun.Reload());
		if (P.tpsCam != null ? TPSCamera.downSight : FPSCamera.downSight) gun.ShowOptics(); else gun.HideOptics();
	}

	// Guns (and switch-pair objects) of other slots are hidden; the slot's are shown only when the player owns it.
	public virtual void SelectCurrentWeapon(int slot) {
		Weapons[] w = P.weapons;
		if (slot < 0 || slot >= w.Length) return;
		P.currentWeapon = slot;
		for (int i = 0; i < w.Length; i++) if (w[i].weapon != null && i != slot) w[i].weapon.gameObject.SetActive(false);
		foreach (SwitchWeapons sw in P.switchWeapons) {
			if (sw.primaryWeapon != null) sw.primaryWeapon.SetActive(sw.primaryIndex == slot && w[slot].hasWeapon);
			if (sw.secondaryWeapon != null) sw.secondaryWeapon.SetActive(sw.secondaryIndex == slot && w[slot].hasWeapon);
		}
		if (w[slot].weapon != null) w[slot].weapon.gameObject.SetActive(w[slot].hasWeapon);
		P.BroadcastMessage("WeaponChanged", SendMessageOptions.DontRequireReceiver);
	}

	public virtual void HideCurrentWeapon() {
		UniversalGun gun = P.weapons[P.currentWeapon].weapon;
		if (gun != null) gun.gameObject.SetActive(false);
	}

	public virtual void NextWeapon() { Cycle(1); }

	public virtual void PreviousWeapon() { Cycle(-1); }

	// Steps to the next owned slot, visiting each primary/secondary pair once (as its primary).
	void Cycle(int step) {
		int n = P.weapons.Length;
		int current = P.FindPrimary(P.currentWeapon);
		for (int k = 1; k < n; k++) {
			int i = ((current + step * k) % n + n) % n;
			if (!P.weapons[i].hasWeapon || P.FindPrimary(i) != i) continue;
			P.primary = true;
			P.currentWeapon = i;
			P.BroadcastMessage("SelectCurrentWeapon", i);
			return;
		}
	}
}

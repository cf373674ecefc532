using UnityEngine;
using System;
using System.Collections.Generic;

// On the player: "Action" recruits the closest FriendlyAI within recruitDistance, up to `recruits`
// squad members. A recruit keeps following the player (isRecruit) and takes the squad orders of fm.
[Serializable]
public class RecruitFriend : MonoBehaviour {
	public float recruitDistance = 5;
	public int recruits = 4;
	[NonSerialized] public List<FriendlyAI> recruitedFriends = new List<FriendlyAI>();
	[NonSerialized] public bool activated;

	Player player;

	public virtual void Awake() {
		player = GetComponent<Player>();
	}

	public virtual void Update() {
		if (!player.isDead && (Input.GetButtonDown("Action") || player.action)) Recruit();
	}

	public virtual void Recruit() {
		if (recruitedFriends.Count >= recruits) return;
		FriendlyAI closest = null;
		float distance = recruitDistance;
		foreach (FriendlyAI f in FindObjectsOfType(typeof(FriendlyAI)) as FriendlyAI[]) {
			float d = Vector3.Distance(f.transform.position, transform.position);
			if (d > distance || f.isRecruit || !f.enabled || f.aiAnim == null || f.aiAnim.cd.isDead || f.closestEnemy == player.playerTransform) continue;
			closest = f;
			distance = d;
		}
		if (closest == null) return;
		closest.isRecruit = true;
		closest.playerDetected = true;
		recruitedFriends.Add(closest);
		activated = true;
	}

	// Moves the friends to `to`, each keeping its ground offset from `from` (where the player left).
	public virtual void TeleportFriends(Vector3 from, Transform to, List<FriendlyAI> friends, GameObject effect, AudioClip sound) {
		foreach (FriendlyAI f in friends) {
			if (f == null) continue;
			Vector3 offset = f.transform.position - from;
			offset.y = 0;
			f.transform.position = to.position + offset;
			f.transform.rotation = Quaternion.Euler(0, to.eulerAngles.y, 0);
			if (effect != null) Spawner.Spawn(effect, f.transform.position, f.transform.rotation);
		}
		if (sound != null) LevelStatus.PlayAudioClip(sound, 1, 1, to.position, 1);
	}
}

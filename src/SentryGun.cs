/*
 * Attack runs as one coroutine from OnEnable until Disable stops it. Each pass picks the nearest
 * visible target and tracks it through a random wait. It then tracks it through a random burst,
 * firing on each frame where the remaining angle is within shootAngle. Losing sight of the target
 * ends either phase early, and the next pass picks a new target. Objects tagged Friend and the
 * player are compared by squared distance, and only candidates that pass the range and
 * line-of-sight test count.
 */
using UnityEngine;
using System;
using System.Collections;

// Turret AI: turns toward the closest visible player or "Friend" within attackRange and, once aimed,
// broadcasts "Fire" to its guns in bursts of burstTime every burstInterval (as EnemyAI does).
[Serializable]
public class SentryGun : MonoBehaviour {
	public float attackRange = 50;
	public float burstIntervalMin = 0.5f;
	public float burstIntervalMax = 1;
	public float burstTimeMin = 0.05f;
	public float burstTimeMax = 0.3f;
	public float aimSpeed = 15;
	public float shootAngle = 4;
	public Transform lookFrom;
	public LayerMask lookFromLayerMask = -1;

	Transform target;

	public virtual void OnEnable() {
		StartCoroutine(Attack());
	}

	// Sent by DamageReceiver when the turret is broken.
	public virtual void Disable() {
		StopAllCoroutines();
		enabled = false;
	}

	IEnumerator Attack() {
		while (true) {
			target = FindClosest();
			// With nobody in sight, the search repeats every frame.
			if (target == null) { yield return null; continue; }
			for (float wait = UnityEngine.Random.Range(burstIntervalMin, burstIntervalMax); wait > 0 && CanSeeTarget(target); wait -= Time.deltaTime) {
				TurnToTarget();
				yield return null;
			}
			for (float burst = UnityEngine.Random.Range(burstTimeMin, burstTimeMax); burst > 0 && CanSeeTarget(target); burst -= Time.deltaTime) {
				if (TurnToTarget() <= shootAngle) BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
				yield return null;
			}
		}
	}

	// Returns the angle left between the turret's forward and the target.
	float TurnToTarget() {
		Vector3 direction = target.position - transform.position;
		// Slerp by deltaTime times aimSpeed closes a fraction of the remaining angle each frame:
		// at 60 fps and aimSpeed 15 that is a quarter of it.
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction, Vector3.up), Time.deltaTime * aimSpeed);
		return Vector3.Angle(transform.forward, direction);
	}

	bool CanSeeTarget(Transform who) {
		RaycastHit hit;
		Vector3 eye = lookFrom != null ? lookFrom.position : transform.position;
		// The first collider the linecast hits must belong to the candidate itself, so anything
		// between the eye and the target blocks the shot.
		return who != null && who.gameObject.activeInHierarchy && Vector3.Distance(transform.position, who.position) <= attackRange
			&& Physics.Linecast(eye, who.position, out hit, lookFromLayerMask.value) && hit.transform == who;
	}

	Transform FindClosest() {
		Transform closest = null;
		float distance = Mathf.Infinity;
		foreach (GameObject go in GameObject.FindGameObjectsWithTag("Friend")) Closer(go.transform, ref closest, ref distance);
		if (LevelStatus.player != null) Closer(LevelStatus.player.playerTransform, ref closest, ref distance);
		return closest;
	}

	void Closer(Transform candidate, ref Transform closest, ref float distance) {
		float d = (candidate.position - transform.position).sqrMagnitude;
		if (d < distance && CanSeeTarget(candidate)) { closest = candidate; distance = d; }
	}
}

using UnityEngine;
using System;
using System.Collections;

// Loot thrown out by Droppable: Bounce flies the object along impulse * force under gravity until it
// lands on a collider of groundMask; its own colliders are off and `busy` is true meanwhile (Pickup waits).
[Serializable]
public class DroppableMover : MonoBehaviour {
	public float force = 5;
	public LayerMask groundMask = -1;
	[NonSerialized] public bool busy;

	public virtual void Bounce(Vector3 impulse) {
		StopAllCoroutines();
		StartCoroutine(Fly(impulse * force));
	}

	IEnumerator Fly(Vector3 velocity) {
		busy = true;
		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach (Collider c in colliders) c.enabled = false;
		RaycastHit hit;
		// Ten seconds at most, in case there is no ground below.
		float end = Time.time + 10;
		while (Time.time < end) {
			velocity -= Vector3.up * 9.81f * Time.deltaTime;
			Vector3 step = velocity * Time.deltaTime;
			if (step != Vector3.zero && Physics.Raycast(transform.position, step, out hit, step.magnitude, groundMask.value)) {
				transform.position = hit.point;
				break;
			}
			transform.position += step;
			yield return null;
		}
		foreach (Collider c in colliders) c.enabled = true;
		busy = false;
	}
}

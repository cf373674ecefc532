using UnityEngine;

// Spawn/destroy facade. The copy keeps the source's name: save keys and HostagesHuntersZombies compare names.
public static class Spawner {
	public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation) {
		GameObject copy = UnityEngine.Object.Instantiate(prefab, position, rotation);
		copy.name = prefab.name;
		return copy;
	}

	// Deferred to the end of the frame, as the engine's Destroy.
	public static void Destroy(GameObject go) {
		if (go != null) UnityEngine.Object.Destroy(go);
	}
}

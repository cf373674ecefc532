using UnityEngine;

// Activates randomly one of the referenced objects
[AddComponentMenu("Shooter Engine/Misc/Random Activator")]
public class RandomActivator : MonoBehaviour {
	
	public GameObject[] objects;
	
	public void OnEnable(){
		// The integer Random.Range excludes the upper bound, so exactly one object is active. Each
		// enable rolls again.
		int rand = Random.Range(0, objects.Length);
		for (int i = 0; i < objects.Length; i++) {
			objects[i].SetActive(i == rand);	
		}
	}
	
}

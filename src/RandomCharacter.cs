/*
 * Dresses a character at random: Start picks one index per part array and deactivates every other
 * entry, leaving the chosen one as it was, and OnEnable repeats that deactivation with the stored
 * indices on later enables, so a pooled or reactivated character keeps the same look.
 */
using UnityEngine;

// Activates one of the accesories randomly enabling only one element at the same time

[AddComponentMenu("Shooter Engine/Misc/Random Character")]
public class RandomCharacter : MonoBehaviour {
	public GameObject[] faces;
	public GameObject[] hairs;
	public GameObject[] tops;
	public GameObject[] pants;
	public GameObject[] shoes;
	
	private int face;
	private int hair;
	private int top;
	private int pant;
	private int shoe;
	/// <summary>
	/// Unity calls OnEnable before the first Start, when no index has been chosen yet; this flag
	/// turns that first call into a no-op.
	/// </summary>
	private bool started = false;
	
	public void Start(){
		if (faces.Length != 0) {
			// The int overload of Random.Range excludes the upper bound, so three faces give 0, 1
			// or 2, always a valid index.
			face = Random.Range(0, faces.Length);
			for (int i = 0; i < faces.Length; i++) {
				if (i != face) faces[i].SetActive(false);
			}
		}
		if (hairs.Length != 0) {
			hair = Random.Range(0, hairs.Length);
			for (int i = 0; i < hairs.Length; i++) {
				if (i != hair) hairs[i].SetActive(false);	
			}
		}
		if (tops.Length != 0) {
			top = Random.Range(0, tops.Length);
			for (int i = 0; i < tops.Length; i++) {
				if (i != top) tops[i].SetActive(false);	
			}
		}
		if (pants.Length != 0) {
			pant = Random.Range(0, pants.Length);
			for (int i = 0; i < pants.Length; i++) {
				if (i != pant) pants[i].SetActive(false);	
			}
		}
		if (shoes.Length != 0) {
			shoe = Random.Range(0, shoes.Length);
			for (int i = 0; i < shoes.Length; i++) {
				if (i != shoe) shoes[i].SetActive(false);	
			}
		}
		started = true;
	}
	
	public void OnEnable(){
		if (!started) return;
		if (faces.Length != 0) {
			for (int i = 0; i < faces.Length; i++) {
				if (i != face) faces[i].SetActive(false);
			}
		}
		if (hairs.Length != 0) {
			for (int i = 0; i < hairs.Length; i++) {
				if (i != hair) hairs[i].SetActive(false);	
			}
		}
		if (tops.Length != 0) {
			for (int i = 0; i < tops.Length; i++) {
				if (i != top) tops[i].SetActive(false);	
			}
		}
		if (pants.Length != 0) {
			for (int i = 0; i < pants.Length; i++) {
				if (i != pant) pants[i].SetActive(false);	
			}
		}
		if (shoes.Length != 0) {
			for (int i = 0; i < shoes.Length; i++) {
				if (i != shoe) shoes[i].SetActive(false);	
			}
		}	
	}
}

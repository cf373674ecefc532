/*
 * Spins the object each frame about whichever local axes are switched on, at the given degrees per
 * second, and pauses itself while no camera sees its renderer, so offscreen objects cost no
 * updates.
 */
using UnityEngine;

[AddComponentMenu("Shooter Engine/Misc/Object Rotator")]
public class ObjectRotator : MonoBehaviour {

	public bool rotateAroundX;
	public float speedX = 45.0f;
	
	public bool rotateAroundY = true;
	public float speedY = 45.0f;
	
	public bool rotateAroundZ;
	public float speedZ = 45.0f;
	
	private Transform t;

	public void Start () {
		t = transform;	
	}

	public void Update () {
		if (rotateAroundX) {
			t.Rotate(speedX * Time.deltaTime, 0, 0);	
		}
		if (rotateAroundY) {
			t.Rotate(0, speedY * Time.deltaTime, 0);	
		}
		if (rotateAroundZ) {
			t.Rotate(0, 0, speedZ * Time.deltaTime);	
		}
	}

	public void OnBecameVisible () {
		this.enabled = true;	
	}

	public void OnBecameInvisible () {
		this.enabled = false;	
	}
}

using UnityEngine;

// Simple script to face the current camera only while visible for efficiency

[AddComponentMenu("Shooter Engine/Misc/Prop Effects Look At")]
public class PropEffectsLookAt : MonoBehaviour {
	
	public bool worldUp;								// Does the object face upwards in world coordinates
	
	private Transform t;

	public void Start () {
		t = transform;	
	}

	public void Update () {
		if (worldUp) {
			Vector3 worldTarget = LevelStatus.currCamera.position;
			// Flattening the target to this object's height keeps the turn to the vertical axis.
			worldTarget.y = t.position.y;
			t.LookAt(worldTarget, Vector3.up);
		} else {
			t.LookAt(LevelStatus.currCamera);
		}
	}

	/// <summary>
	/// Update, and so the per-frame LookAt, runs only while a renderer here is visible.
	/// </summary>
	public void OnBecameVisible () {
		this.enabled = true;	
	}

	public void OnBecameInvisible () {
		this.enabled = false;	
	}
}

using UnityEngine;

// Tree with one material randomit doesn't check quality
[AddComponentMenu("Shooter Engine/Misc/Random Tree")]
public class RandomTree : MonoBehaviour {	
	
	public float minScale = 1.0f;						// Scale and rotation parameters
	public float maxScale = 2.0f;

	public Material[] materials;						// Random material
	public bool setShaderDir = true;					// Propagate forward direction to the shader's color

	public bool checkDistance;							// Weather tree activity should be controlled by distance
	public float activeDistance = 100.0f;				// Distance in unity units when the renderers is activated or deactivated
	public float updateInterval = 1.0f;					// The interval to check the distance second interval
	
	/// <summary>
	/// These references are never fetched here. They must be serialized before Start.
	/// </summary>
	[HideInInspector]
	public Transform treeTransform;
	[HideInInspector]
	public Renderer treeRenderer;
	[HideInInspector]
	public Collider treeCollider;
	
	/// <summary>
	/// Stays negative until checking starts, so OnEnable restarts checks only after Start.
	/// </summary>
	private float startIn = -1.0f;						// Randomizer start in value	

	public void OnEnable(){
		if (startIn >= 0)
			StartChecking ();
	}

	public void Start () {

		// This replaces any authored local rotation with a random yaw.
		treeTransform.localRotation = Quaternion.AngleAxis(Random.value * 360, Vector3.up);
		// Multiplies the authored scale. The float range includes both ends, so the defaults give
		// 1× to 2×.
		treeTransform.localScale = treeTransform.localScale * Random.Range (minScale, maxScale);

		if (materials.Length != 0) {
			treeRenderer.material = materials[Random.Range (0, materials.Length)];
		}		
		
		// Set after the material choice so it lands on the renderer's own copy. It uses this
		// object's forward, not treeTransform's.
		if (setShaderDir) {
			Vector3 dir = transform.TransformDirection(Vector3.forward);
			treeRenderer.material.SetColor("_Dir", new Color(dir.x, dir.y, dir.z, 0));
		}
		
		StartChecking ();
	}
	
	public void StartChecking () {
		// Without checkDistance the renderer keeps its authored state and no timer runs.
		if (checkDistance) {
			
			// Deactivate renderers in case they are already active in the editor
			treeRenderer.enabled = false;
			if (treeCollider != null)
				treeCollider.enabled = false;

			
			// Check randomly at each update interval
			startIn = Random.Range(0, updateInterval);
			InvokeRepeating("CheckLOD", startIn, updateInterval);
		}
	}
	
	public void CheckLOD () {
		// Is the distance small or great than activeDistance?
		bool isActive = Vector3.Distance (treeTransform.position, LevelStatus.currCamera.position) < activeDistance ? true : false;
		treeRenderer.enabled = isActive;
		if (treeCollider != null)
			treeCollider.enabled = isActive;
	}

	public void OnDisable(){
		// Cancel invoke to check for lod when disabled ( e.g. when the level is unloaded )
		if (checkDistance)
			CancelInvoke();
	}

}

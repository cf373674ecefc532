using UnityEngine;

// Tree with material for each quality level and possibility to switch trees material for lod version

// Tree material for quality and lod
[System.Serializable]
public class TreeMaterials {
	/// <summary>
	/// One tree variant, with a material per quality tier plus its lod material.
	/// </summary>
	public Material hQMaterial;
	public Material mQMaterial;
	public Material lQMaterial;
	public Material lodMaterial;		// lod material
}

[AddComponentMenu("Shooter Engine/Misc/Random Tree 2")]
public class RandomTree2 : MonoBehaviour {
	
	public float minScale = 1.0f;						// Scale and rotation parameters
	public float maxScale = 2.0f;

	public TreeMaterials[] treeMaterials;				// List of materials for the tree
	public bool setShaderDir = true;					// Propagate forward direction to the shader's color

	// Tree will be active between the lodDistance and active Distance
	public bool checkDistance;							// Weather tree activity should be controlled by distance
	public float lodDistance = 50.0f;					// The distance to activate the lod
	public float activeDistance = 100.0f;				// Distance in unity units covering the whole active area with lod.
	public float updateInterval = 1.0f;					// The interval to check the distance second interval
	
	/// <summary>
	/// These references are never fetched here. They must be serialized before Start.
	/// </summary>
	[HideInInspector]
	public Transform prefabRootTransform;
	[HideInInspector]
	public Renderer treeRenderer;
	[HideInInspector]
	public Renderer lodRenderer;
	[HideInInspector]
	public Collider treeCollider;						// Should the tree have or not collider
	
	private float startIn = -1.0f;						// Randomizer start in value
	/// <summary>
	/// -1 means treeMaterials is empty. CheckLOD then skips quality handling and never swaps to lod
	/// for quality reasons.
	/// </summary>
	private int treeIndex = -1;							// Current tree
	private int currQuality = -1;
	
	public void OnEnable(){
		if (startIn >= 0)
			StartChecking ();
	}
	
	public void Start () {
		
		prefabRootTransform.localRotation = Quaternion.AngleAxis(Random.value * 360, Vector3.up);
		prefabRootTransform.localScale = prefabRootTransform.localScale * Random.Range (minScale, maxScale);

		// The variant is drawn once. Later quality changes only move between tiers of the same
		// entry.
		if (treeMaterials.Length != 0) {
			// The quality is stored per componenet and it can change during the gameplay but tree index remains the same
			treeIndex = Random.Range (0, treeMaterials.Length);
			
			// Set the current material
			currQuality = QualitySettings.GetQualityLevel ();
			treeRenderer.material = SelectMaterial ();
			
			// Set lod material
			lodRenderer.material = treeMaterials[treeIndex].lodMaterial;
		}
		
		if (setShaderDir) {
			Vector3 dir = transform.TransformDirection(Vector3.forward);
			treeRenderer.material.SetColor("_Dir", new Color(dir.x, dir.y, dir.z, 0));
		}
		
		StartChecking ();
	}
	
	/// <summary>
	/// Quality changes are also detected only inside CheckLOD, so without checkDistance the tree
	/// keeps its Start material.
	/// </summary>
	public void StartChecking () {
		if (checkDistance) {
			
			// Deactivate renderers in case they are already active in the editor
			treeRenderer.enabled = false;
			lodRenderer.enabled = false;
			if (treeCollider != null)
				treeCollider.enabled = false;
			
			// Check randomly at each update interval
			startIn = Random.Range(0, updateInterval);
			InvokeRepeating("CheckLOD", startIn, updateInterval);
		}
	}
	
	public void CheckLOD () {
		
		// The the game quality has changed then update materials and set the direction shader parameter
		if (treeIndex >= 0 && QualitySettings.GetQualityLevel () != currQuality) {		// No need to check unless trees have materials
			
			currQuality = QualitySettings.GetQualityLevel ();
			
			treeRenderer.material = SelectMaterial ();
			
			if (setShaderDir) {
				Vector3 dir = transform.TransformDirection(Vector3.forward);
				treeRenderer.material.SetColor("_Dir", new Color(dir.x, dir.y, dir.z, 0));
			}
		}
		
		float distance = Vector3.Distance (prefabRootTransform.position, LevelStatus.currCamera.position);
		
		// Activate the lod or the full tree when close to player
		treeRenderer.enabled = (treeIndex < 0 || currQuality >= (LevelStatus.gameStatus.minTreesQualityLevel - 2)) && distance <= lodDistance;
		// && binds tighter than ||, so this reads as (low quality with materials) or (beyond
		// lodDistance), all within activeDistance.
		lodRenderer.enabled = (treeIndex >= 0 && currQuality < (LevelStatus.gameStatus.minTreesQualityLevel - 2) || distance > lodDistance) && distance < activeDistance;

		// The collider follows distance only, regardless of quality.
		if (treeCollider != null)
			treeCollider.enabled = (distance <= lodDistance);
		
	}
	
	public Material SelectMaterial () {
		
		// Default material
		Material newMaterial = null;
		// Requires a valid treeIndex, so it is only called when treeMaterials is non-empty.
		TreeMaterials elem = treeMaterials[treeIndex];
		
		if (elem.hQMaterial != null && currQuality >= LevelStatus.gameStatus.minTreesQualityLevel) {
			newMaterial = elem.hQMaterial;	
		} else if (elem.mQMaterial != null && currQuality >= (LevelStatus.gameStatus.minTreesQualityLevel - 1)) {
			newMaterial = elem.mQMaterial;	
		} else if (elem.lQMaterial != null && currQuality >= (LevelStatus.gameStatus.minTreesQualityLevel - 2)) {
			newMaterial = elem.lQMaterial;	
		} else if (elem.lodMaterial != null) {
			newMaterial = elem.lodMaterial;	
		}
		
		return newMaterial;
	}
	
	
	public void OnDisable(){
		// Cancel invoke to check for lod when disabled ( e.g. when the level is unloaded )
		if (checkDistance)
			CancelInvoke();
	}
	
}

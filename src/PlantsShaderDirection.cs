using UnityEngine;

// Sets texture that is stored in material but changes wind direction so that prop/levels don't share the same material

[AddComponentMenu("Shooter Engine/Misc/Plants Shader Direction")]
public class PlantsShaderDirection : MonoBehaviour {
	public Material hQMaterial;
	public Material mQMaterial;
	public Material lQMaterial;
	public Material lodMaterial;
	
	public bool checkMaterial;
	public float updateInterval = 5.0f;
	
	public Transform plantTransform;
	public Renderer plantRenderer;

	private float startIn = -1.0f;
	/// <summary>
	/// Holds the level read in Start. Later checks reselect only when the quality level differs
	/// from it.
	/// </summary>
	private int currQuality = -1;
	
	public void OnEnable(){
		if (startIn >= 0)
			StartChecking ();
	}
	
	public void Start () {
		if (checkMaterial) {
			currQuality = QualitySettings.GetQualityLevel ();
			// Renderer.material returns a per-renderer copy, so _Dir below does not alter the
			// shared asset.
			plantRenderer.material = SelectMaterial ();
		}
		
		if (plantTransform != null) {
			// The world forward direction is packed into rgb, with alpha 0.
			Vector3 dir = plantTransform.TransformDirection(Vector3.forward);
			plantRenderer.material.SetColor("_Dir", new Color(dir.x, dir.y, dir.z, 0));
		}
		
		StartChecking ();
	}
	
	public void StartChecking () {
		if (checkMaterial) {
			// Check randomly at each update interval
			startIn = Random.Range(0, updateInterval);
			InvokeRepeating("CheckLOD", startIn, updateInterval);
		}
	}
	
	
	public void CheckLOD () {
		
		// The the game quality has changed then update materials and set the direction shader parameter
		if (QualitySettings.GetQualityLevel () != currQuality) {
			
			currQuality = QualitySettings.GetQualityLevel ();
			
			// Assigning replaces the material copy, so _Dir has to be written again.
			plantRenderer.material = SelectMaterial ();
			
			if (plantTransform != null) {
				Vector3 dir = plantTransform.TransformDirection(Vector3.forward);
				plantRenderer.material.SetColor("_Dir", new Color(dir.x, dir.y, dir.z, 0));
			}

		}
		
	}
	
	
	public Material SelectMaterial () {
		
		// Default material
		Material newMaterial = null;
		
		// Tiers are relative to minTreesQualityLevel. With 3: quality 3+ gives HQ, 2 gives MQ, 1
		// gives LQ, and anything lower gives the lod material. A null tier falls through to the
		// next, and null is returned if all are missing.
		if (hQMaterial != null && currQuality >= LevelStatus.gameStatus.minTreesQualityLevel) {
			newMaterial = hQMaterial;	
		} else if (mQMaterial != null && currQuality >= (LevelStatus.gameStatus.minTreesQualityLevel - 1)) {
			newMaterial = mQMaterial;	
		} else if (lQMaterial != null && currQuality >= (LevelStatus.gameStatus.minTreesQualityLevel - 2)) {
			newMaterial = lQMaterial;	
		} else if (lodMaterial != null) {
			newMaterial = lodMaterial;	
		}
		
		return newMaterial;
	}	
	
	/// <summary>
	/// Invokes exist only if checkMaterial started them.
	/// </summary>
	public void OnDisable(){
		// Cancel invoke to check for lod when disabled ( e.g. when the level is unloaded )
		if (checkMaterial)
			CancelInvoke();
	}	
	
}

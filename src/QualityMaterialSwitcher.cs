using UnityEngine;

// Checks the current quality level and changes the material accordingly

[AddComponentMenu("Shooter Engine/Misc/Quality Material Switcher")]
public class QualityMaterialSwitcher : MonoBehaviour {
	public Material lQMaterial;
	public Material hQMaterial;
	public int qualityIndex = 3;
	public float updateInterval = 5.0f;

	private float startIn = -1.0f;
	/// <summary>
	/// Quality levels start at 0, so -1 makes the first check always assign a material.
	/// </summary>
	private int currQuality = -1;
	
	public void OnEnable(){
		if (startIn >= 0)
			StartChecking ();
	}
	
	public void Start () {
		StartChecking ();
	}
	
	public void StartChecking () {
		// Check randomly at each update interval
		startIn = Random.Range(0, updateInterval);
		InvokeRepeating("CheckLOD", startIn, updateInterval);
	}
	
	
	public void CheckLOD () {
		
		// The the game quality has changed then update materials
		if (QualitySettings.GetQualityLevel () != currQuality) {
			
			currQuality = QualitySettings.GetQualityLevel ();
			
			// With qualityIndex 3, levels 0 to 2 get the low material and 3 and up the high one.
			GetComponent<Renderer>().material = currQuality >= qualityIndex ? hQMaterial : lQMaterial;

		}
		
	}
	
	/// <summary>
	/// OnEnable calls StartChecking again after this.
	/// </summary>
	public void OnDisable(){
		// Cancel invoke to check for lod when disabled ( e.g. when the level is unloaded )
		CancelInvoke();
	}	

}

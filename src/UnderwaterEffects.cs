// This script enable underwater effect when player dive in a water volume trigger.

using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Misc/Underwater Effects")]
public class UnderwaterEffects : MonoBehaviour {
	     /// <summary>
	     /// Camera height compared in each Update. A camera strictly below it counts as under
	     /// water, and one strictly above counts as out. A camera exactly at this height keeps its
	     /// current state.
	     /// </summary>
	     public float waterLevel;
	     /// <summary>
	     /// Component type names looked up on every camera under the rig. Found ones are enabled
	     /// under water when GameStatus.enableEffects is set, and disabled above water.
	     /// </summary>
	     public string[] underwaterEffects = new string[]{"BlurEffect","TwirlEffect"};
	     public Renderer underwaterSurface;
	     public AudioClip uAudio;
	     public Color uColor = new Color(1,1,1,1);
	     public float uDensity = 0.05f;
	     /// <summary>
	     /// Handled the opposite way: disabled under water and set back to GameStatus.enableEffects
	     /// on surfacing.
	     /// </summary>
	     public string[] disableEffects;
	     public Renderer waterSurface;
	     public AudioClip aAudio;
	     public GameObject aAudioObject;
	     public float colliderHeight = 0.02f;
	     /// <summary>
	     /// Starts true so the first Update with the camera above water runs the surfacing branch
	     /// and applies above-water fog, audio and effects.
	     /// </summary>
	     [HideInInspector]public bool belowWater = true;
	
	     /// <summary>
	     /// Overwritten in Start with the scene's RenderSettings fog and restored on surfacing when
	     /// there is no sky system.
	     /// </summary>
	     private Color aColor = new Color(1,1,1,1);
	     private float aDensity = 0.008f;
	     private FogMode aMode;
	     private Transform currCamera;
	     private AudioSource currAudio;
	     private MonoBehaviour uEffect;
	     private MonoBehaviour dEffect;
	     private Camera[] cams;
	
	/// <summary>
	/// LevelStatus.currCamera must be assigned before this runs; inactive child cameras are
	/// collected too.
	/// </summary>
	public void  Start (){
		currCamera = LevelStatus.currCamera;
		currAudio = currCamera.GetComponent<AudioSource>();
		cams = currCamera.GetComponentsInChildren<Camera>(true);
		aDensity = RenderSettings.fogDensity;
		aColor = RenderSettings.fogColor;
		aMode = RenderSettings.fogMode;
	}
		
	public void  Update (){
		// The two checks are separate ifs, but their conditions exclude each other, so no frame
		// flips the state twice.
		if (belowWater){
			if (!(currCamera.position.y <= waterLevel)){
				belowWater = false;
				if (currAudio != null && aAudio != null){
					currAudio.clip = aAudio;
					currAudio.loop = true;
					currAudio.Play();
				} else if (currAudio != null) {
					currAudio.Stop();
				}
				if (aAudioObject != null) {
					aAudioObject.SetActive(true);
				}
				RenderSettings.fogMode = aMode;
				RenderSettings.fogDensity = aDensity;
				RenderSettings.fogColor = LevelStatus.skySystem == null ? aColor : LevelStatus.skySystem.currentFogColor;
				if (LevelStatus.skySystem != null) LevelStatus.skySystem.soundsScript.SetInHouseEffect();
				foreach (Camera cam in cams){
					if (underwaterEffects.Length != 0){
						foreach (string uName in underwaterEffects){
							uEffect = cam.GetComponent(uName) as MonoBehaviour;
							if (uEffect != null) uEffect.enabled = false;
						}
					}
					if (disableEffects.Length != 0){
						foreach (string dName in disableEffects){
							dEffect = cam.GetComponent(dName) as MonoBehaviour;
							if (dEffect != null) dEffect.enabled = GameStatus.enableEffects;
						}
					}
				}
				if (waterSurface != null && underwaterSurface != null){
					waterSurface.enabled = true;
					underwaterSurface.enabled = false;
				}
			}
		} 
		if (!belowWater) { 
			if (!(currCamera.position.y >= waterLevel)){
				belowWater = true;
				if (currAudio != null && uAudio != null){
					currAudio.clip = uAudio;
					currAudio.loop = true;
					currAudio.Play();
				} else if (currAudio != null) {
					currAudio.Stop();
				}
				if (aAudioObject != null) {
					aAudioObject.SetActive(false);
				}
				RenderSettings.fogMode = FogMode.ExponentialSquared;
				RenderSettings.fogDensity = uDensity;
				// Fog color is the sky ambient light times uColor per channel, e.g. (0.5,0.5,0.5)
				// times (0.2,0.4,0.6) gives (0.1,0.2,0.3).
				RenderSettings.fogColor = LevelStatus.skySystem == null ? uColor : LevelStatus.skySystem.currentAmbientLight * uColor;
				if (LevelStatus.skySystem != null) LevelStatus.skySystem.soundsScript.SetInHouseEffect();
				foreach (Camera cam in cams){
					if (underwaterEffects.Length != 0){
						foreach (string uName in underwaterEffects){
							uEffect = cam.GetComponent(uName) as MonoBehaviour;
							if (uEffect != null) uEffect.enabled = GameStatus.enableEffects;
						}
					}
					if (disableEffects.Length != 0){
						foreach (string dName in disableEffects){
							dEffect = cam.GetComponent(dName) as MonoBehaviour;
							if (dEffect != null) dEffect.enabled = false;
						}
					}
				}
				if (waterSurface != null && underwaterSurface != null){
					waterSurface.enabled = false;
					underwaterSurface.enabled = true;
				}
			}
		}
	}
	
	public void  SwitchCamera ( Transform newCamera  ){
		if (currAudio != null) currAudio.Stop();
		currCamera = newCamera;
		currAudio = newCamera.GetComponent<AudioSource>();
		cams = newCamera.GetComponentsInChildren<Camera>(true);
		// Set opposite to the new camera's real side (true when above), so the next Update takes
		// the transition branch and reapplies everything to the new cameras.
		belowWater = waterLevel < currCamera.position.y;
	}
}

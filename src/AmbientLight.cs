using UnityEngine;

/// <summary>
/// Ambient light.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Ambient Light")]
[System.Serializable]
public class AmbientLight : MonoBehaviour {
	/// <summary>
	/// The ambient light.
	/// </summary>
	public Light ambientLight;
	
	/// <summary>
	/// The original light.
	/// </summary>
	private float origLight=1;
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	public virtual void Awake ()
	{
		if(ambientLight!=null)
			origLight=ambientLight.intensity;
		else
			this.enabled=false;
	}
	
	/// <summary>
	/// Raises the enable event.
	/// </summary>
	public virtual void OnEnable ()
	{
		if(ambientLight!=null)
			ambientLight.enabled=false;
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	public virtual void Update ()
	{
		if(LevelStatus.skySystem!=null)
		{
			// Intensity rises as the scene ambient gets darker: with baseFlashlight 0.2, origLight
			// 1 and ambient grayscale 0.7, intensity is 0.2 + 1 * 0.3 = 0.5.
			ambientLight.intensity=LevelStatus.skySystem.baseFlashlight+origLight*(1-RenderSettings.ambientLight.grayscale);
			// The light stays off when lights are disabled or the quality level is below
			// minWaterQualityLevel.
			ambientLight.enabled=GameStatus.enableLights && QualitySettings.GetQualityLevel()>=LevelStatus.gameStatus.minWaterQualityLevel;
		}
	}
}

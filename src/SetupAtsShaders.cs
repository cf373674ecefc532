using UnityEngine;

// Script that sets the wind direction, color and intensity on the custom shaders defined in the levelStatus.gameStatus.windProperties. Should be attached to some object usually the Main Camera when the game wind is needed.
public class SetupAtsShaders : MonoBehaviour {
	public Color vertexLitTranslucencyColor = new Color(0.73f, 0.85f, 0.4f, 1.0f);
	public Vector4 wind = new Vector4 (0.3f,0.0f,0.3f,0.5f);						// xyz - Direction and speed magnitude

	public float grassWindFrequency = 1.5f;											// How oft the wind changes directiom
	
	private Color grassWindRGBA;

	public void Start(){
		// Set once, so runtime edits to the color have no effect.
		Shader.SetGlobalColor("_VertexLitTranslucencyColor", vertexLitTranslucencyColor);
	}

	public void Update(){
		// realtimeSinceStartup ignores timeScale, so the wind keeps swaying in slow motion and
		// pause. Rgb swings between -wind and +wind with a period of 2π/1.5 ≈ 4.2 seconds.
		grassWindRGBA = wind * Mathf.Sin(Time.realtimeSinceStartup * grassWindFrequency);		// F*Sin (t)
		grassWindRGBA.a = wind.w;
		Shader.SetGlobalColor ("_GrassWind", grassWindRGBA);
	}
}

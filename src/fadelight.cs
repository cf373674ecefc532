using UnityEngine;

/* Fade Light Script */
/* Fades the light component of an object out after some time.
 * If there is no light in the object, the script will be destroyed instead.
 */
/* Version 1.1 */
public class FadeLight : MonoBehaviour {
	public float delay = 0.3f;		//Light to stay at maximum intensity during this parameter time
	public float fadeTime = 0.5f;	//Time to fade light out
	
	Light l;						//Particle Light
	float fadeSpeed;				//How fast the light has to fade
	float originalIntensity;		//Original light intensity
	
	/// <summary>
	/// Runs on every enable so pooled objects reread intensity and restart the fade.
	/// </summary>
	public void OnEnable(){
		//Gets light from the object
		l = GetComponent<Light>();
		//If lights are disabled, then the script and the light must be disabled
		if(!GameStatus.enableLights){
			if(l != null) l.enabled = false;
			enabled = false;
			return;
		}
		//If light is not found, then the script is destroyed
		if(l == null){
			// Only the component is removed; the object and its other components stay.
			Destroy(this);
			return;
		}
		l.enabled = true;
		//Setting properly fadetime and the fadespeed
		originalIntensity = l.intensity;
		// A negative fadeTime is treated as positive; zero fades the whole intensity in one
		// second.
		fadeTime = Mathf.Abs(fadeTime);
		// Linear fade: intensity 2 over 0.5 seconds gives 4 per second.
		if(fadeTime > 0) fadeSpeed = originalIntensity/fadeTime;
		else fadeSpeed = originalIntensity;

	}
	
	/// <summary>
	/// Restores intensity so the next enable fades from full brightness again.
	/// </summary>
	public void OnDisable(){
		//Restores original intensity
		if(l != null) l.intensity = originalIntensity;
	}
	
	/// <summary>
	/// The delay is not reset on enable, so a reused object only waits once.
	/// </summary>
	public void Update () {
		//If the object still has a delay time
		if(delay > 0){
			delay -= Time.deltaTime;
		//If it already had a delay time. Fades light
		}else if(l.intensity > 0){
			l.intensity = l.intensity - fadeSpeed*Time.deltaTime;
			//If the light intensity reached 0, then it disables its component, but the gameobject stays in the level
			if(l.intensity <= 0) l.enabled = false;
		}
	}
}

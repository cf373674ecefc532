using UnityEngine;

/* Flickering Light Script */
/* Allows emulates a flickering light. The user can control the intensity, frequency, how long a flickering step lasts
 * and probability of changing from light to dim. It can also pay some sound effects*/
/* Version 1.1 */
[AddComponentMenu("Shooter Engine/Misc/Flickering Light")]
[RequireComponent (typeof (Light))]
public class FlickeringLight : MonoBehaviour {
	public float @base = 0.0f;				//Base light
	public float amplitude = 1.0f;			//Max light value
	public float phase = 0.0f;				//Light Phase
	public float frequency = 0.5f;			//How many cycles per second
	public float flickeringProbability = 0.05f;	//Probability of a flash being way dimmer
	public float soundProbability = 0.5f;		//Prob of playing flickering sounds
	public AudioClip[] sounds;				//Array of flickering sounds

	Light l;								//The light component of this object
	AudioSource au;							//The audio component of this object. Isn y needed if no sound will play
	/// <summary>
	/// The wave multiplies originalColor each frame, so the stored base keeps factors from
	/// compounding.
	/// </summary>
	Color originalColor;					//The original color of the light, to avoid modifying it to eachother changing like it happens if no temporary var is used
	float originalLight;					//The original intensity of the light, in order to avoid modifying it to eachother changing like it happens if no temporary var is used
	float originalVolume; 					//Original volume of sound
	bool switched = true;					//True if the light enabled or disabled
	
	public void Start () {
		l = GetComponent<Light>();
		//If there is no light found, then the script must be disabled
		if(l == null){
			enabled = false;
			return;
		}
		//Saving original colors and disabling the light 
		originalColor = l.color;
		originalLight = l.intensity;
		// Starts off; Update turns it on only at night with lights allowed and quality high
		// enough.
		l.enabled = false;
		au = GetComponent<AudioSource>();

		if(au != null) originalVolume = au.volume;
		
	}
	
	public void OnEnable(){
		if(l != null) l.enabled = false;
	}
	
	public void Update () {
		//Sets if the light should be switched on or off
		if(LevelStatus.skySystem != null) switched = LevelStatus.skySystem.nightStart < LevelStatus.skySystem.nightEnd ? LevelStatus.skySystem.time >= LevelStatus.skySystem.nightStart && LevelStatus.skySystem.time <= LevelStatus.skySystem.nightEnd :  LevelStatus.skySystem.time >= LevelStatus.skySystem.nightStart || LevelStatus.skySystem.time <= LevelStatus.skySystem.nightEnd ;
		//If lights are dissabled, then the light must not be activated
		l.enabled = switched && GameStatus.enableLights && (QualitySettings.GetQualityLevel() >= LevelStatus.gameStatus.minLightsQualityLevel);
		//Modifies light
		if(l.enabled){
			l.color = originalColor*EvalWave();
			// Intensity rises as the ambient light grows darker: grayscale 0.2 gives base plus 80
			// percent of the original.
			if(LevelStatus.skySystem != null) l.intensity = LevelStatus.skySystem.baseFlashlight + originalLight*(1 - RenderSettings.ambientLight.grayscale);
		}
	}
	
	/// <summary>
	/// Most frames return 1, the unchanged color; with flickeringProbability of 0.05 about one
	/// frame in twenty flickers.
	/// </summary>
	public virtual float EvalWave () {
		//Should the light be flashed in the interval?
		if(Random.value <= flickeringProbability){
			//Should a sound be played?
			if(au != null && sounds.Length > 0){
				if(Random.value <= soundProbability){
					au.volume = originalVolume;
					//Plays sound with the original sound volume. The used function doesn't stop a sound that is being played, such as the standart audioclip and its variations
					if(! au.isPlaying) au.PlayOneShot(sounds[Random.Range(0, sounds.Length)], originalVolume);
				}else au.volume = 0;
			}
			float x = (Time.time + phase)*frequency;
			float y;
			x -= Mathf.Floor(x);
			// y is random in the range -1 to 1, so the result spans base plus or minus amplitude.
			y = 1 - Random.value*2;
			return y*amplitude + @base;
		}
		return 1;
	}

}

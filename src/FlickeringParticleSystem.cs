using UnityEngine;

/* Flickering Particle System Script */
/* A script to control a particle system to not look constant, such as flames, steam and water sprays. Allows to stop, modify settings and emit sound effects and their colliders.
 * 
 */
/* Version 1.3 */
[AddComponentMenu("Shooter Engine/Misc/Flickering Particle System")]
public class FlickeringParticleSystem : MonoBehaviour {
	public float minInterval = 0.8f;		//Min interval between emissions
	public float maxInterval = 3.0f;		//Max interval between emissions
	public Light particleLight;				//Particle Light
	public AudioSource source;				//AudioSource
	public AudioClip[] sounds;				//SOunds to play
	ParticleSystem[] ps;					//Particle system components
	Collider col;							//Collider Component (if any)
	UnityEngine.AI.NavMeshObstacle obs;
	float originalLight;					//Original light intensity
	float interval;							//Random time interval
	/// <summary>
	/// Starts at -1 so the first Update always passes the time check and switches on.
	/// </summary>
	float timer = -1;						//A timer to start or stop the particle
	bool on;								//If the particle system is active or inactive
	
	public void Start () {
		// Collected once in Start; particle systems added later are not controlled.
		ps = GetComponentsInChildren<ParticleSystem>();
		col = GetComponentInChildren<Collider>();
		obs = GetComponentInChildren<UnityEngine.AI.NavMeshObstacle>();
		//Sets light properly
		if(particleLight != null) originalLight = particleLight.intensity;
		//Gets Source if there is none in the inspector
		if(source == null)source = GetComponent<AudioSource>();
		if(source != null){
			source.playOnAwake = false;
			source.loop = true;
		}
	}
	
	public void OnEnable(){
		//disable light
		if(particleLight != null) particleLight.enabled = false;
	}
	
	public void Update () {
		//If particles are on and the time reached the level, they must stop or
		//If particles are off and the time reached the level, they must start
		if(on && Time.time > timer){
			on = false;
			if(col != null) col.enabled = false;
			if(obs != null) obs.enabled = false;
			if(particleLight != null) particleLight.enabled = false;
			if(source != null) source.Stop();
			foreach(ParticleSystem p in ps){
				// Stops emission only, so particles already alive finish their lifetime instead of
				// vanishing.
				p.Stop(false, ParticleSystemStopBehavior.StopEmitting);
			}
			// Lets other components on this object react; none is required to receive it.
			SendMessage("SetState", false, SendMessageOptions.DontRequireReceiver);
			// Off period reuses the last on interval, so each on and off pair lasts about the same
			// time.
			timer = Time.time + interval;
		}else if(!on && Time.time > timer){
			on = true;
			//Sets collider, light and flaming sound properly
			if(col != null) col.enabled = true;
			if(obs != null) obs.enabled = true;
			if(particleLight != null){
				if(LevelStatus.skySystem != null) particleLight.intensity = LevelStatus.skySystem.baseFlashlight + originalLight*(1 - RenderSettings.ambientLight.grayscale);
				// This light is gated on the water quality level, not the lights level.
				particleLight.enabled = GameStatus.enableLights && (QualitySettings.GetQualityLevel() >= LevelStatus.gameStatus.minWaterQualityLevel);
			}
			//Does not play the clip from the begining every time and modifies its pitch by 5% to avoid a robotic sound
			if(source != null && sounds.Length > 0){
				source.clip = sounds[Random.Range(0, sounds.Length)];
				// Starts up to halfway into the clip and varies pitch by up to 5% so repeats sound
				// less alike.
				source.time = Random.Range(0, source.clip.length*0.5f);
				source.pitch = Random.Range(0.95f, 1.05f);
				source.Play();
			}
			foreach(ParticleSystem p in ps){
				p.Play(false);
			}
			SendMessage("SetState", true, SendMessageOptions.DontRequireReceiver);
			// Random.Range with floats may return maxInterval itself.
			interval = Random.Range(minInterval, maxInterval);
			timer = Time.time + interval;
		}
	}

}

using UnityEngine;

// Slow motion effect to avoid changing Time.timeScale directly ( it has caused auto-save script to stop saving until the time is back to normal )
// It even changes the audio sources pitches
[AddComponentMenu("Shooter Engine/Misc/Slow Motion")]
public class SlowMo : MonoBehaviour {
	public float timeMultiplier = 1.0f;
	public float smoothTime = 0.8f;
	public string excludeTag = "InCamera";
	
	private bool adjusted = false;
	/// <summary>
	/// SmoothDamp velocity is carried between frames.
	/// </summary>
	private float tVelocity = 1.0f;

	public void Update () {
		
		if (Time.deltaTime == 0 || Time.timeScale == 0)
			return;		// Don't process if the game is paused
		
		if (adjusted) {
			// SmoothDamp steps by the scaled deltaTime, so easing slows as timeScale drops.
			float newTimeScale = Mathf.SmoothDamp(Time.timeScale, timeMultiplier, ref tVelocity, smoothTime);
			Time.timeScale = newTimeScale;
			
			// Searched every adjusting frame. Tagged sources keep their pitch while slowed.
			AudioSource[] sources = FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
			foreach(AudioSource source in sources) {
				if(!source.CompareTag(excludeTag)) 
					source.pitch = Time.timeScale;
			}
			
			// Close enough so stop ajusting	
			if( (Time.timeScale > 0.95f && Time.timeScale < 1.05f) && (timeMultiplier == 1.0f ) ) {
				// The final reset sets every source to pitch 1, including tagged ones.
				Time.timeScale = 1.0f;
				foreach (AudioSource source in sources) {
					source.pitch = 1.0f;
				}
				
				adjusted = false;			
			}
		} else {
			if(timeMultiplier != 1.0f) 
				adjusted = true;
		}
	
		// Keypad keys step 1, 0.5, 0.25, 0.125, clamped to that range.
		if(Input.GetKeyDown("[+]")) {
			timeMultiplier *= 2;
			if(timeMultiplier > 1.0f) timeMultiplier = 1.0f;
		}
		if(Input.GetKeyDown("[-]")) {
			timeMultiplier /= 2;
			if(timeMultiplier < 0.125f) timeMultiplier = 0.125f;
		}
	}
}

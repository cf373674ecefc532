using UnityEngine;
using System.Collections;

/* Doors Script */
/* Allows the player (and other units, FriendlyAI and enemyAI, depending on what the user wants) to open and close doors when the user is close to them*/
/* Version 1.2 */
[AddComponentMenu("Shooter Engine/Misc/Doors")]
public class Doors : MonoBehaviour{
	public Transform doorL;								//Left door transform (can be null)
	public Transform doorR;								//Right door transform (can be null)
	public bool isTriggerWhenOpened;					//True if the doors can be passed trough
	public float rotateAngle  = 120.0f;					//Angle to open the doors
	
	public float rotateTime = 1.0f;						//Time to open or close the doors
	public AudioClip openSound;							//Sound of doors opening
	public AudioClip closeSound;						//Sound of doors closing
	public bool useTrigger;								//If the doors react when a unit passes close. If its false, the doors are triggered by bullets
	public bool openInEndlessMode;						//True if the doors should open in endless mode
	
	public bool affectAmbience;							//True if the door affects the ambiance. That are different (inside a house volume or outside)
	
	
	GameObject other;									//Object that opened a door
	
	/// <summary>
	/// Captured in Start and used as the closed pose; only z is ever animated, x and y are restored
	/// from these each frame.
	/// </summary>
	Vector3 origRotL = Vector3.zero;					//Origin rotations
	Vector3 origRotR = Vector3.zero;
	
	bool openedByPlayer;								//True if the player oppened a door
	bool openedByOther;									//True if an unit different than the player opened the gate
	bool closed = true;									//Auxiliar var to prevent doors from translate below their origin
	
	public void Start(){
		if(doorL != null) origRotL = doorL.localEulerAngles;
		if(doorR != null) origRotR = doorR.localEulerAngles;
		if(openInEndlessMode && LevelStatus.gameStatus.endless) OpenDoors(false);
	}
	
	public void OnTriggerEnter(Collider col){
		Player p = col.GetComponent<Player>();
		//If the door should trigger ambiance things and the colliding unit is a player, set Ambient sound properly
		if(affectAmbience && p != null) LevelStatus.skySystem.soundsScript.accessedOutside = LevelStatus.skySystem.soundsScript.inHouse? false : true;
		
		//If the door isn't a trigger, then this function must return
		if(!useTrigger) return;
		// Animals count only with canOpenDoors set. The player is never stored in other, so other
		// tracks the last non-player opener.
		if(p != null || col.GetComponent<FriendlyAI>() != null || col.GetComponent<EnemyAI>() != null || (col.GetComponent<AnimalAI>() != null && col.GetComponent<AnimalAI>().canOpenDoors)){
				if(p == null) other = col.gameObject;
				OpenDoors(p != null);
			}
	}
	
	public void OnTriggerExit(Collider col){
		//If the door isn't a trigger, then this function must return
		if(!useTrigger) return;
		Player p = col.GetComponent<Player>();
		if(p != null || col.GetComponent<FriendlyAI>() != null || col.GetComponent<EnemyAI>() != null || (col.GetComponent<AnimalAI>() != null && col.GetComponent<AnimalAI>().canOpenDoors)){
				// Only clears other when the same unit leaves, so a second unit leaving does not
				// drop the first one's claim.
				if(p == null && other == col.gameObject) other = null;
				CloseDoors(p != null);
			}
	}
	
	public virtual void OpenDoors(bool isPlayer){
		// Bullet-driven doors ignore a repeat open while already open, and a repeat close while
		// closed; trigger doors always restart.
		if(!useTrigger && !closed) return;
		// Stops an in-progress rotation so opening and closing never animate the leaves at the
		// same time.
		StopAllCoroutines();
		StartCoroutine(RotateDoors(true, isPlayer));
	}
	
	public virtual void CloseDoors(bool isPlayer){
		if(!useTrigger && closed) return;
		StopAllCoroutines();
		StartCoroutine(RotateDoors(false, isPlayer));
	}
	
	/// <summary>
	/// Tracks who opened the door so ambience and ownership rules stay consistent, then animates
	/// and restores collision.
	/// </summary>
	public virtual IEnumerator RotateDoors(bool open, bool isPlayer){
		if(affectAmbience){
			if(open){
				if(!isPlayer) openedByOther = true;
				else{
					openedByPlayer = true;
					LevelStatus.currentDoor = this;
				}
			}else{
				if(!isPlayer) openedByOther = false;
				else{
					// The player leaving a door that another unit still holds open, while not
					// marked as outside, puts the player in the house ambience.
					if(openedByOther && LevelStatus.currentDoor == this && !LevelStatus.skySystem.soundsScript.accessedOutside){
						openedByPlayer = false;
						LevelStatus.currentDoor = null;
						LevelStatus.skySystem.soundsScript.inHouse = true;
						LevelStatus.skySystem.soundsScript.SetInHouseEffect();
					}else if(isPlayer){
						openedByPlayer = false;
						LevelStatus.currentDoor = this;
					}
				}
			}
		}
		
		//If the door was opened by another entity than the player, then the player shouldn't be able to open/close it
		//If the door was opened by the player, then its behavior by the other units are basicly the same as the player
		if(isPlayer? !openedByOther || (!closed && (other == null || !other.activeSelf)) : !openedByPlayer){
			//This causes the door to not interact with anything for the time it opens
			if(doorL != null) doorL.GetComponent<Collider>().isTrigger = true;
			if(doorR != null) doorR.GetComponent<Collider>().isTrigger = true;
			AudioSource au = GetComponent<AudioSource>();
			//If there is a door sound then it plays
			if(au != null && ((open && closed) || (!open && !closed))){
				au.clip = closed? openSound : closeSound;
				au.pitch = 1.0f;
				au.Play();
			}
			// Waits for the full rotation before updating closed, so closed reflects the finished
			// pose.
			yield return StartCoroutine(Rotate(open));
			closed = !open;
			//If the door does not remain open or does not remain a trigger with the door oppened,
			//Then it should be a trigger only when it is opened
			if(closed || !isTriggerWhenOpened){
				if(doorL != null) doorL.GetComponent<Collider>().isTrigger = false;
				if(doorR != null) doorR.GetComponent<Collider>().isTrigger = false;
			}
		}
		
		if(affectAmbience){
			// Once shut, all ownership resets so the next opener starts fresh.
			if(closed){
				openedByPlayer = false;
				openedByOther = false;
				other = null;
			}
			if(LevelStatus.currentDoor == this){
				// Inside ambience when shut, or when held open only by another unit, unless marked
				// outside.
				LevelStatus.skySystem.soundsScript.inHouse = (closed || (openedByOther && !openedByPlayer)) && !LevelStatus.skySystem.soundsScript.accessedOutside;
				LevelStatus.skySystem.soundsScript.SetInHouseEffect();
				if(isPlayer && closed) LevelStatus.currentDoor = null;
			}
		}
		
	}
	
	public virtual IEnumerator Rotate(bool open){
		float startTime = Time.time;
		//The null checks are necessary to avoid nasty bugs, just in case a door is set as null
		float startValueL = doorL != null? doorL.localEulerAngles.z : 0;
		float startValueR = doorR != null? doorR.localEulerAngles.z : 0;
		// Leaves swing in opposite directions: left adds rotateAngle, right subtracts it, e.g.
		// origin 0 and 120 gives 120 and -120.
		float goalValueL = doorL != null? (open? origRotL.z + rotateAngle : origRotL.z) : 0;
		float goalValueR = doorR != null? (open? origRotR.z - rotateAngle : origRotR.z) : 0;
		//While the door is rotating, rotates the door. LerpAngle is used because it leads to more natural results.
		while(Time.time < startTime + rotateTime){
			// LerpAngle takes the short way round, so 350 to 10 moves 20 degrees rather than 340.
			if(doorL != null) doorL.localEulerAngles = new Vector3(origRotL.x, origRotL.y, Mathf.LerpAngle(startValueL, goalValueL, Mathf.InverseLerp(startTime, startTime + rotateTime, Time.time)));
			if(doorR != null) doorR.localEulerAngles = new Vector3(origRotR.x, origRotR.y, Mathf.LerpAngle(startValueR, goalValueR, Mathf.InverseLerp(startTime, startTime + rotateTime, Time.time)));
			yield return null;
		}
		//Just ot make sure everything went fine
		if(doorL != null) doorL.localEulerAngles = new Vector3(origRotL.x, origRotL.y, goalValueL);
		if(doorR != null) doorR.localEulerAngles = new Vector3(origRotR.x, origRotR.y, goalValueR);
	}
	
	public virtual void SetOutside(bool isOutside){
		LevelStatus.skySystem.soundsScript.accessedOutside = isOutside;
	}

	public virtual void Detonate(){
		// Toggles the door: open when closed, closed when open, acting as a non-player unit.
		StopAllCoroutines();
		StartCoroutine(RotateDoors(closed, false));
	}

}

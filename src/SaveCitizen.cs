using UnityEngine;

// Script that must be atteched to the player character in order to save the citizens

[AddComponentMenu("Shooter Engine/Misc/Save Citizen")]
public class SaveCitizen : MonoBehaviour {
	public string newWaypointsName = "Shared";
	public bool moveCitizenThroughBarrier = true;
	public bool useHostageReward = true;
	
	CharacterController citizenController;
	FriendlyAI friend;
	bool busy;
	
	// Move citizen and assign new waypoints names
	public void OnTriggerEnter (Collider col) {
		// Find and check the citizen
		friend = col.gameObject.GetComponent<FriendlyAI>();
		// The hostage follow distance marks a citizen as not yet saved. Saving changes
		// playerLostDistance below, so the same citizen is not rewarded twice unless both
		// distances are equal.
		if(busy || friend == null || !friend.playerDetected || friend.aiAnim.hasWeapon || friend.playerLostDistance != LevelStatus.player.levelStateMachine.hostages.hostagesPlayerLostDist) return;
			
		if(moveCitizenThroughBarrier) {
			// While busy, other citizens entering are ignored, not queued, since citizenController
			// holds only one controller.
			busy = true;
			citizenController = friend.gameObject.GetComponent<CharacterController>();
			citizenController.detectCollisions = false;
			// The controller is off so the position can be set directly: 2 units up plus 2 along
			// this trigger's up.
			citizenController.enabled = false;
			friend.transform.position = friend.transform.position + Vector3.up*2 + transform.up*2; 
			// Collisions return 0.2 seconds later, once the citizen is past the barrier.
			Invoke("EnableController", 0.2f);
		}
		
		// To avoid new following to be set
		friend.waypointsGroupName = newWaypointsName;
		friend.NextWaypoint();
		friend.playerLostDistance = LevelStatus.player.levelStateMachine.hostages.savedPlayerLostDist;
		friend.minDistanceToPlayer = LevelStatus.player.levelStateMachine.hostages.savedMinDistToPlayer;
		friend.maxDistanceToPlayer = LevelStatus.player.levelStateMachine.hostages.savedMaxDistToPlayer;
		
		// The player gets the reward here by just saving the civilians
		if(useHostageReward) {
			LevelStatus.player.InfoText(Lean.LeanLocalization.GetTranslationText("Citizen saved, money")+" + "+LevelStatus.player.levelStateMachine.hostages.savedHostageReward);
			LevelStatus.player.levelStateMachine.LevelScore(LevelStatus.player.levelStateMachine.hostages.savedHostageReward, false);
		}
	}
	
	public void EnableController () {
		citizenController.enabled = true;
		citizenController.detectCollisions = true;
		busy = false;	
	}
}

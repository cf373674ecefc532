using UnityEngine;
using System;

[Serializable]
[AddComponentMenu("Shooter Engine/Level/Quest")]
public class Quest : MonoBehaviour {

//health required to start quest
public int requiredHealth = 50;
//required to start quest
public int[] requiredWeapons;
//required to start quest
public int[] requiredInventory;

//if player can return to the location at specific time
public float requiredMinTime;
public float requiredMaxTime = 1;

public int requiredRecruits;

public string requiredText = "";

//index of quest to start
public int questIndex;

//objects to activate when quest will start
public GameObject questToActivate;

//activate the new quest and deactivate this game object
public bool activateQuest = true;

//one time use stuff
public bool finishQuest = true;


/// <summary>
/// Checks run in a fixed order and stop at the first failure; each failure shows a message and
/// sends requiredText instead when it is set.
/// </summary>
public void OnTriggerEnter(Collider col) {

//get player component
Player player = col.GetComponent<Player>();
//check if component found
if (player == null) return;
    
    //if need to activate new quest
    if (activateQuest && !LevelStatus.gameStatus.IsAnyQuestActive()) {
    
    //check if player is infected and required health is above ZERO
    if (requiredHealth > 0 && player.playerHealth.infected) {
    
    string text = Lean.LeanLocalization.GetTranslationText("You are infected! Heal yourself to start the quest");
    player.InfoText(text);
    LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", requiredText == string.Empty ? text : requiredText);
    return;
    } 
    
    //if player does not have enough health
    if (requiredHealth > 0 && player.playerHealth.hitPoints < requiredHealth) {
    string text = Lean.LeanLocalization.GetTranslationText("You need at least")+" "+requiredHealth+" "+Lean.LeanLocalization.GetTranslationText("hitpoints to start the quest");
    player.InfoText(text);
    LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", requiredText == string.Empty ? text : requiredText);
    return;
    }
    
    
    //if player dont have required weapons
    if (requiredWeapons.Length > 0) {
    
    // Weapon and inventory entries are indices into the player's arrays and must be within range.
    foreach (var weaponIndex in requiredWeapons)
    if (!player.weapons[weaponIndex].hasWeapon) {
    string text = Lean.LeanLocalization.GetTranslationText("To start the quest, get")+" "+player.weapons[weaponIndex].weaponName+" "+Lean.LeanLocalization.GetTranslationText("firstly");
    player.InfoText(text);
    LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", requiredText == string.Empty ? text : requiredText);
    return;
    }
    
    
    }
    
    //if player dont have required inventory 
    if (requiredInventory.Length > 0) {
    
    foreach (var inventoryIndex in requiredInventory)
    if (player.inventory[inventoryIndex].amount <= 0) {
  	string text = Lean.LeanLocalization.GetTranslationText("To start the quest, get")+" "+player.inventory[inventoryIndex].inventoryName+" "+Lean.LeanLocalization.GetTranslationText("firstly");
    player.InfoText(text);
    LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", requiredText == string.Empty ? text : requiredText);
    return;
    }
    }
    
    //if we have time to return to place 
    if (requiredMinTime > 0 || requiredMaxTime < 1) {
    
    	bool timeAllowed;
	    if (requiredMinTime < requiredMaxTime) {
	        timeAllowed = LevelStatus.skySystem.time > requiredMinTime && LevelStatus.skySystem.time < requiredMaxTime;
	    } else {
	        timeAllowed = LevelStatus.skySystem.time > requiredMinTime || LevelStatus.skySystem.time < requiredMaxTime;
	    }
	

    if (!timeAllowed) {
    string text = Lean.LeanLocalization.GetTranslationText("Return here between")+" "+LevelStatus.skySystem.GetTime(requiredMinTime, false)+" "+Lean.LeanLocalization.GetTranslationText("and")+" "+LevelStatus.skySystem.GetTime(requiredMaxTime, false);
    player.InfoText(text);
    LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", requiredText == string.Empty ? text : requiredText);
    return;
    }
    
    }
    
    //if player has no recruits
    if (requiredRecruits > 0 && player.recruitFriend != null && player.recruitFriend.recruitedFriends.Count < requiredRecruits) {
    string text = Lean.LeanLocalization.GetTranslationText("You need")+" "+requiredRecruits+" "+Lean.LeanLocalization.GetTranslationText("recruits to start the quest");
    player.InfoText(text);
	LevelStatus.buttonController.SendMessage("SetNewTaskDelayed", requiredText == string.Empty ? text : requiredText);
    return;
    }

    StartCoroutine(LevelStatus.gameStatus.QuestActivated(questIndex, questToActivate));
                    
    // Clearing activateQuest lets the next entry reach the finish branch; without finishQuest the
    // trigger is removed at once.
    activateQuest = false;
    if (!finishQuest)
    Spawner.Destroy(gameObject);   
    }
    
    //if need to finish new quest
    else if (finishQuest && GameStatus.currQuestIndex == questIndex && LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[questIndex].questState == QuestState.Completed) {
    StartCoroutine(LevelStatus.gameStatus.QuestCompleted());
    Spawner.Destroy(gameObject);
    }
    
}


}

/*
 * Toggles GameObjects for the current quest index, or uses a fixed set in endless mode. The set is
 * applied at Start and applied again whenever the static current quest index changes to any value
 * other than -1.
 */
using UnityEngine;
using System;

[Serializable]
public class QuestObjects {

    public GameObject[] objectsToActivate;
    public GameObject[] objectsToDeactivate;

}

[Serializable]
[AddComponentMenu("Shooter Engine/Level/Quests and Level Objects")]
public class QuestsAndLevelObjects : MonoBehaviour {

//objects for activate when quest is start
public QuestObjects[] questObjects = new QuestObjects[1];

//objects to show for the endless game
public GameObject[] endlessToActivate;
public GameObject[] endlessToDeactivate;

int currQuest = -1;

public void Start() {
// A negative index is clamped, so -1 becomes 0.
currQuest = GameStatus.currQuestIndex > 0 ? GameStatus.currQuestIndex : 0;
HideShowObjects(currQuest);
}

public void Update() {

// -1 is ignored, so the previous quest's objects stay as they are.
if (GameStatus.currQuestIndex != currQuest && GameStatus.currQuestIndex != -1) {
currQuest = GameStatus.currQuestIndex;
HideShowObjects(GameStatus.currQuestIndex);
}
}


public void HideShowObjects(int index) {
//for endless game
        if (LevelStatus.gameStatus.endless) {
        if (endlessToDeactivate.Length != 0) {
        	foreach (var obj in endlessToDeactivate)
        		if (obj != null) obj.SetActive(false);
        }

        if (endlessToActivate.Length != 0) {
        	foreach (var obj in endlessToActivate)
        		if (obj != null) obj.SetActive(true);
        }

        } else {
         //hide gameobjects
        if (questObjects.Length != 0) {  

        // The index must be within questObjects. Deactivation runs first, so an object in both
        // lists ends up active.
        foreach (var obj in questObjects[index].objectsToDeactivate) 
        	if (obj != null) obj.SetActive(false);

        foreach (var obj in questObjects[index].objectsToActivate)
        	if (obj != null) obj.SetActive(true);
        
        }
        }
}
}

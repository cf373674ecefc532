/*
 * Raises a water surface while one quest is active, then returns it to its starting height,
 * writing the height to the shared underwater level each frame. When the quest becomes Activated,
 * Action(true) swaps in the moving surface, snaps it to startWaterLevel and enables
 * LevelStatus.useGlobalWaterLevel. LateUpdate then damps it toward maxWaterLevel. Once the quest
 * is Done, it damps back to the height recorded in Start, and Action(false) restores the normal
 * surface. ResetWater restores immediately and sets busy, which makes LateUpdate return at once.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Misc/Water Level")]
public class WaterLevel : MonoBehaviour {	
	     public int questIndex = 12;
		    
	     public Transform waterSurfNormal;
	     public Transform waterSurfToMove;
	     public Transform underwaterSurf;
		
	     public float maxWaterLevel = 20.0f;
	     /// <summary>
	     /// Below this height the rise uses upTime as SmoothDamp smooth time, and at or above it
	     /// speedTime. With the defaults, the rise is slow until 6, then faster.
	     /// </summary>
	     public float speedWaterLevel = 6.0f;
	     public float startWaterLevel;
	
	     public float speedTime = 30.0f;
	     public float upTime = 320.0f;
	     public float downTime = 30.0f;
	     
	     private bool triggered;
	     private bool reached;
	     private bool busy;
	
	     private float currWaterLevel;
	     private float levelVelocity;

	public void  Start (){
		currWaterLevel = waterSurfNormal.position.y;
		StartCoroutine (Check());
	}
	
	public void  LateUpdate (){
		if (busy) return;
		
		if (!triggered && GameStatus.currQuestIndex == questIndex && LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Activated){
			triggered = true;
			Action(true);
		}
		
		if (triggered){
			// Smooth time is downTime while descending.
			float y = Mathf.SmoothDamp(waterSurfToMove.position.y, reached ? currWaterLevel : maxWaterLevel, ref levelVelocity, reached ? downTime : waterSurfToMove.position.y >= speedWaterLevel ? speedTime : upTime);
			waterSurfToMove.position = new Vector3(waterSurfToMove.position.x, y, waterSurfToMove.position.z);
			underwaterSurf.position = waterSurfToMove.position;
			
			LevelStatus.underwaterScript.waterLevel = y;
			
			// Velocity is zeroed so the descent starts from rest.
			if (!reached && LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Done){
				levelVelocity = 0;
				reached = true;
			}
			else if (reached){
				// The reset waits until the surface is within 0.01 of its resting height.
				if (Mathf.Abs(waterSurfToMove.position.y - currWaterLevel) >= 0.01f)
					return;
				Action(false);
				reached = false;
				triggered = false;
			}
		}
	}
	
	public void  Action ( bool  prepare  ){
		if (waterSurfToMove != waterSurfNormal) {
			waterSurfNormal.gameObject.SetActive(!prepare);
			waterSurfToMove.gameObject.SetActive(prepare);
		}
		
		float level = !prepare ? currWaterLevel : startWaterLevel;
		Vector3 surfPos = waterSurfToMove.position;
		surfPos.y = level;
		waterSurfToMove.position = surfPos;
		float surfY = waterSurfToMove.position.y;
		Vector3 underPos = underwaterSurf.position;
		underPos.y = surfY;
		underwaterSurf.position = underPos;
		
		LevelStatus.useGlobalWaterLevel = prepare;
	}	
	
	public IEnumerator  Check (){		
		// Yielding a plain value waits one frame, so the check runs after the first frame.
		yield return Time.timeSinceLevelLoad > 0;
			
		if (GameStatus.currQuestIndex == questIndex && LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Done)
			LevelStatus.underwaterScript.waterLevel = currWaterLevel;
	}
	
	public void  ResetWater (){
		if (!triggered) return;
		busy = true;
		Action(false);
		reached = false;
		triggered = false;
	}
}

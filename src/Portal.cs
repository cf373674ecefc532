/*
 * A trigger component that, when a living Player enters it, runs a coroutine moving that player to
 * a randomly chosen destination. The coroutine hides the player and GUI, loads the destination's
 * additional level and waits for it, then places the player on one of that destination's
 * transforms, taking only its yaw. It then writes the destination's cave, in-house, AI zone and
 * water level values into shared LevelStatus state, toggles the listed objects and paths, and
 * restores the player. It also brings eligible recruits along and can set the sky time or complete
 * the current quest.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
[AddComponentMenu("Shooter Engine/Level/Portal")]

public class Portal : MonoBehaviour {

public bool setTime;
/// <summary>
/// Passed to the sky system only when setTime is true.
/// </summary>
public float teleportTime = 0.5f;

/// <summary>
/// Needs at least one entry, because the chosen index is used on this array without a bounds check.
/// </summary>
public Destinations[] destinations = new Destinations[1];

public GameObject teleportEffect;
public AudioClip teleportSound;

public GameObject[] objectsToActivate;
public GameObject[] objectsToDeactivate;

public string[] pathsToActivate;
public string[] pathsToDeactivate;

public bool completeQuest;

//teleport the player to random location inside the level
 public void OnTriggerEnter(Collider col) {

 Player player = col.GetComponent<Player>();
            if (player == null) return;
            //if player is dead
            if (player.isDead) return;

 StartCoroutine(Teleportation(player));
 }

 public IEnumerator Teleportation(Player player) {

            player.HidePlayer(true);
            //disable GUI
            LevelStatus.pauseMenu.HideGUI(true);
            player.tpsCam.gameObject.SetActive(true);
            player.tpsCam.thdTarget.gameObject.SetActive(true);

            // The integer overload excludes the upper bound, so three destinations yield 0, 1 or
            // 2.
            int index = UnityEngine.Random.Range(0, destinations.Length);
            List<FriendlyAI> recruits = new List<FriendlyAI>();

            // Only friends that are non-null, not under a move command and active are collected.
            // They get the destination's water level before the level load.
            if (player.recruitFriend.recruitedFriends.Count > 0) {
                for (int i = 0; i < player.recruitFriend.recruitedFriends.Count; i++){
                    if (player.recruitFriend.recruitedFriends[i] != null &&
                        !player.recruitFriend.recruitedFriends[i].commandMove && player.recruitFriend.recruitedFriends[i].gameObject.activeSelf) {
                        player.recruitFriend.recruitedFriends[i].SendMessage("SetWaterLevel", destinations[index].waterLevel, SendMessageOptions.DontRequireReceiver);
                        recruits.Add(player.recruitFriend.recruitedFriends[i]);
                    }
                }
            }
            // Yielding waits for the additional level to finish loading before the destination's
            // teleport transforms are read.
            yield return StartCoroutine(player.levelStateMachine.LoadAdditionalLevel(destinations[index].levelToLoad));

            Transform randomPos = destinations[index].teleportPos[UnityEngine.Random.Range(0, destinations[index].teleportPos.Length)];
            player.transform.position = randomPos.position;
            // Only yaw is copied. With a target yaw of 90 and player Euler angles (0, 30, 0), the
            // result is (0, 90, 0).
            float rotY = randomPos.rotation.eulerAngles.y;
            Quaternion playerRotation = player.transform.rotation;
            Vector3 playerEuler = playerRotation.eulerAngles;
            playerEuler.y = rotY;
            playerRotation.eulerAngles = playerEuler;
            player.transform.rotation      = playerRotation;

            LevelStatus.skySystem.caves = destinations[index].caves;
            LevelStatus.skySystem.soundsScript.inHouse = destinations[index].inHouse;
            // Runs after inHouse is assigned so the effect uses the destination's value.
            LevelStatus.skySystem.soundsScript.SetInHouseEffect();

            if (setTime) 
            LevelStatus.skySystem.SetTime(teleportTime);

            LevelStatus.aiZone = destinations[index].aiZone;    
            LevelStatus.underwaterScript.waterLevel = destinations[index].waterLevel;

            if (objectsToActivate.Length != 0) {
                foreach (var obj in objectsToActivate)  obj.SetActive(true);
            }

            if (objectsToDeactivate.Length != 0) {
                foreach (var obj in objectsToDeactivate)  obj.SetActive(false);
            }

            // GameObject.Find only returns active objects, and a path that matches nothing is
            // skipped.
            if (pathsToActivate.Length != 0) {
                foreach (var path in pathsToActivate) {
                GameObject obj = GameObject.Find(path);
                if (obj != null) obj.SetActive(true);
                }
            }

            if (pathsToDeactivate.Length != 0) {
                foreach (var path in pathsToDeactivate) {
                GameObject obj = GameObject.Find(path);
                if (obj != null) obj.SetActive(false);
                }
            }
            
            player.HidePlayer(false);
            //enable GUI
            LevelStatus.pauseMenu.HideGUI(false);
            // DontRequireReceiver keeps these messages from logging errors when no component
            // handles them.
            player.BroadcastMessage("IsDead", SendMessageOptions.DontRequireReceiver);
            player.SendMessage("EnableControl", SendMessageOptions.DontRequireReceiver);

            // Effect and sound play at the arrival transform, not at the portal.
            if (teleportEffect != null)
            Spawner.Spawn(teleportEffect, randomPos.position, randomPos.rotation);
            //play sound
            if (teleportSound != null)
            LevelStatus.PlayAudioClip(teleportSound, 1, 1, randomPos.position, 1);

            // The portal's own position and the arrival transform are passed so listed recruits
            // can follow.
            if (recruits.Count > 0)
            player.recruitFriend.TeleportFriends(transform.position, randomPos, recruits, teleportEffect, teleportSound);

            //if quest still running finish it
            if (completeQuest && LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Activated) {
                StartCoroutine(LevelStatus.gameStatus.QuestCompleted());
            }
        }


}

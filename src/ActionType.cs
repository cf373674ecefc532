/*
 * Declares a serializable enum of 45 named actions covering audio, animation, object activation,
 * messaging, quests, level and camera state, doors, respawn and time. Values follow declaration
 * order, so inserting or reordering members changes the meaning of any stored integer.
 */
using UnityEngine;

[System.Serializable]
public enum ActionType
{
PlayAudio,
StopAudio,
AudioPlayStopTrigger,
AudioPlayPauseTrigger,
AudioChangeVolTrigger,
PlayAnimation,
StopAnimation,
AnimationPlayStopTrigger,
SetActive,
SetInactive,
ActiveInactiveTrigger,
BroadcastMsgDetonate,
DestroyObject,
InfoText,
GameOver,
PlayIntroMovie,
PlayIntroCamera,
OpenLevelStatusGate,
AnimatedCamera,
LevelCompleted,
SetNewRadarTarget,
ActivateQuest,
CompleteQuest,
PlayerHungerOn,
PlayerHungerOff,
SetRecruitNumber,
SetMaxLevelFriends,
SetMaxLevelEnemies,
BroadcastMessage,
AddLevelScore,
QuestCompletedMusic,
NewLevelTask,
SetDefaultTask,
CavesOn,
CavesOff,
InHouseOn,
InHouseOff,
SetAIZone,
SetPlayerAsEnemyForRespawn,
OpenDoors,
CloseDoors,
DoorsUseTrigger,
RestartRespawn,
SetTime,
NewWaypointNameForRespawn
}

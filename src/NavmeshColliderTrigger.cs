/*
 * Trigger component that reacts only to colliders carrying a Player component. On enter it sets
 * the shared LevelStatus.isPlayerInsideGroundTrigger flag, and on exit it clears it. In both cases
 * it turns the player's level state machine navmesh collider object on or off to match, when one
 * is assigned.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Audio/Navmesh Collider Trigger")]
public class NavmeshColliderTrigger : MonoBehaviour
{

	public virtual void OnTriggerEnter( Collider col  ){

		if( !col.GetComponent< Player >() )
			return;
		LevelStatus.isPlayerInsideGroundTrigger = true;

		if (LevelStatus.player.levelStateMachine.navmeshCollider != null)
			LevelStatus.player.levelStateMachine.navmeshCollider.SetActive (true);

	}

	public virtual void OnTriggerExit( Collider col  ){

		if( !col.GetComponent< Player >() )
			return;
		LevelStatus.isPlayerInsideGroundTrigger = false;

		if (LevelStatus.player.levelStateMachine.navmeshCollider != null)
			LevelStatus.player.levelStateMachine.navmeshCollider.SetActive (false);

	}
}

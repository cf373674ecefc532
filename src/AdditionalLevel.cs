/*
 * When a collider with a Player component enters this trigger, the player's level state machine
 * loads the named additional level.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/Additional Level Loader")]
public class AdditionalLevel : MonoBehaviour
{
    public string levelToLoad = "";

    public void OnTriggerEnter(Collider col)
    {
        Player player = col.GetComponent<Player>();
        if (player == null) return;

        StartCoroutine(player.levelStateMachine.LoadAdditionalLevel(levelToLoad));
    }
}

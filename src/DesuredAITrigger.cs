/*
 * Sends "Action" to actionObject when a FriendlyAI enters this trigger and its GameObject appears
 * in the arr list of the linked EnemyRespawn or EnemyMassRespawn. If neither component is
 * assigned, OnEnable looks them up on the scene object at respawnPath. A match in both lists, or a
 * duplicate entry, sends Action more than once.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Misc/Desured AI Trigger")]
public class DesuredAITrigger : MonoBehaviour
{
    public EnemyRespawn enemyRespawn;

    public EnemyMassRespawn enemyMassRespawn;

    public string respawnPath;

    public GameObject actionObject;

    private FriendlyAI friend;

    public DesuredAITrigger()
    {
        respawnPath = string.Empty;
    }

    public virtual void OnEnable()
    {
        StartCoroutine(FindRespawn());
    }

    public virtual IEnumerator FindRespawn()
    {
        if (enemyRespawn == null && enemyMassRespawn == null && respawnPath != string.Empty)
        {
            // Yielding the bool waits a single frame whatever its value; the object is then
            // searched once more, and if it is missing both references stay null.
            yield return GameObject.Find(respawnPath) != null;
            GameObject respawnObject = GameObject.Find(respawnPath);
            if (respawnObject != null)
            {
                enemyRespawn = respawnObject.GetComponent<EnemyRespawn>();
                enemyMassRespawn = respawnObject.GetComponent<EnemyMassRespawn>();
            }
        }
    }

    public virtual void OnTriggerEnter(Collider col)
    {
        // Colliders without FriendlyAI return here, so no list is scanned for them.
        friend = col.gameObject.GetComponent<FriendlyAI>();
        if (friend == null)
        {
            return;
        }

        int i = 0;
        if (enemyRespawn != null && enemyRespawn.arr.Count > 0)
        {
            i = 0;
            while (i < enemyRespawn.arr.Count)
            {
                // There is no break, so every matching entry sends its own Action.
                if (friend.gameObject == enemyRespawn.arr[i] && actionObject != null)
                {
                    actionObject.SendMessage("Action", SendMessageOptions.DontRequireReceiver);
                }

                i++;
            }
        }

        if (enemyMassRespawn != null && enemyMassRespawn.arr.Count > 0)
        {
            i = 0;
            while (i < enemyMassRespawn.arr.Count)
            {
                if (friend.gameObject == enemyMassRespawn.arr[i] && actionObject != null)
                {
                    actionObject.SendMessage("Action", SendMessageOptions.DontRequireReceiver);
                }

                i++;
            }
        }
    }
}

using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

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

    /// <summary>
    /// Resolves the respawner by path only when neither reference is set in the inspector.
    /// </summary>
    public virtual IEnumerator FindRespawn()
    {
        if ((UnityEngine.Object)enemyRespawn == (UnityEngine.Object)null && (UnityEngine.Object)enemyMassRespawn == (UnityEngine.Object)null && respawnPath != string.Empty)
        {
            // Yielding a bool only waits one frame; it does not wait until the object exists, so
            // the lookup below can still fail.
            yield return (object)((UnityEngine.Object)GameObject.Find(respawnPath) != (UnityEngine.Object)null);
            GameObject enemy = GameObject.Find(respawnPath);
            if ((UnityEngine.Object)enemy != (UnityEngine.Object)null)
            {
                enemyRespawn = enemy.GetComponent<EnemyRespawn>();
                enemyMassRespawn = enemy.GetComponent<EnemyMassRespawn>();
            }
        }
    }

    /// <summary>
    /// Sends "Action" when a friendly AI entering the trigger is among the spawner's current
    /// spawned objects.
    /// </summary>
    public virtual void OnTriggerEnter(Collider col)
    {
        friend = ((Component)col).gameObject.GetComponent<FriendlyAI>();
        if ((UnityEngine.Object)friend == (UnityEngine.Object)null)
        {
            return;
        }

        int num = default(int);
        // Both spawners are checked, so a friend listed in both, or twice, sends "Action" more
        // than once.
        if ((UnityEngine.Object)enemyRespawn != (UnityEngine.Object)null && enemyRespawn.arr.Count > 0)
        {
            num = 0;
            while (num < enemyRespawn.arr.Count)
            {
                if ((UnityEngine.Object)((Component)friend).gameObject == (UnityEngine.Object)enemyRespawn.arr[num] && (UnityEngine.Object)actionObject != (UnityEngine.Object)null)
                {
                    actionObject.SendMessage("Action", SendMessageOptions.DontRequireReceiver);
                }

                num++;
            }
        }

        if ((UnityEngine.Object)enemyMassRespawn != (UnityEngine.Object)null && enemyMassRespawn.arr.Count > 0)
        {
            num = 0;
            while (num < enemyMassRespawn.arr.Count)
            {
                if ((UnityEngine.Object)((Component)friend).gameObject == (UnityEngine.Object)enemyMassRespawn.arr[num] && (UnityEngine.Object)actionObject != (UnityEngine.Object)null)
                {
                    actionObject.SendMessage("Action", SendMessageOptions.DontRequireReceiver);
                }

                num++;
            }
        }
    }

    public virtual void Main()
    {
    }
}

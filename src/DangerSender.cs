/*
 * When a collider tagged Player or Friend enters this trigger, its root object is sent DangerEnemy
 * with enemyTransform.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Audio/Danger Sender")]
public class DangerSender : MonoBehaviour
{
    public Transform enemyTransform;

    public virtual void OnTriggerEnter(Collider col)
    {
        if (col.CompareTag("Player") || col.CompareTag("Friend"))
            col.transform.root.SendMessage("DangerEnemy", enemyTransform, SendMessageOptions.DontRequireReceiver);
    }
}

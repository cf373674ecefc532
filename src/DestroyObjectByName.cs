/*
 * When a collider enters this trigger and its GameObject's name exactly matches nameToDestroy, the
 * object is passed to Spawner.Destroy; Reset makes the required Rigidbody kinematic.
 */
using System;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Misc/Destroy Object By Name")]
[RequireComponent(typeof(Rigidbody))]
public class DestroyObjectByName : MonoBehaviour
{
    public string nameToDestroy;

    public DestroyObjectByName()
    {
        nameToDestroy = string.Empty;
    }

    public virtual void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.name == nameToDestroy)
        {
            Spawner.Destroy(col.gameObject);
        }
    }

    public virtual void Reset()
    {
        if (GetComponent<Rigidbody>() != null)
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }
    }
}

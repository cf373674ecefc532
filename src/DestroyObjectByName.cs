using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
[AddComponentMenu("Shooter Engine/Misc/Destroy Object By Name")]
[RequireComponent(typeof(Rigidbody))]
public class DestroyObjectByName : MonoBehaviour
{
    /// <summary>
    /// Exact, case-sensitive match against the entering object's name.
    /// </summary>
    public string nameToDestroy;

    public DestroyObjectByName()
    {
        nameToDestroy = string.Empty;
    }

    public virtual void OnTriggerEnter(Collider col)
    {
        if (((Component)col).gameObject.name == nameToDestroy)
        {
            // Removal goes through Spawner rather than Object.Destroy.
            Spawner.Destroy(((Component)col).gameObject);
        }
    }

    /// <summary>
    /// Editor Reset: makes the required Rigidbody kinematic so it triggers without being moved by
    /// physics.
    /// </summary>
    public virtual void Reset()
    {
        if ((UnityEngine.Object)((Component)this).GetComponent<Rigidbody>() != (UnityEngine.Object)null)
        {
            ((Component)this).GetComponent<Rigidbody>().isKinematic = true;
        }
    }

    public virtual void Main()
    {
    }
}

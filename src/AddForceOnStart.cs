/*
 * Waits fromStartDelay seconds after Start, then sets the Rigidbody's velocity to velocity units
 * per second along the object's own forward axis.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class AddForceOnStart : MonoBehaviour
{
    public float fromStartDelay;

    public float velocity;

    public AddForceOnStart()
    {
        velocity = 5f;
    }

    public virtual IEnumerator Start()
    {
        yield return new WaitForSeconds(fromStartDelay);
        GetComponent<Rigidbody>().velocity = transform.TransformDirection(0, 0, velocity);
    }
}

/*
 * Spawns one random pickup from dropPrefab near this object, either once a ragdoll object is
 * enabled or when it is detonated, and sends it bouncing.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/Droppable")]
public class Droppable : MonoBehaviour
{
    public bool isRagdoll = true;
    public DroppableMover[] dropPrefab;
    public float probability=1;
    public float initialOffsetY=1.5f;
    public float delay=3;

	public void OnEnable()
    {
        if(isRagdoll) StartCoroutine(Drop());
    }

    public void Detonate(DamageInfo damageInfo)
    {
        StartCoroutine(Drop());
    }

    public IEnumerator Drop()
    {
        // The chance roll happens before the delay; a probability of 0.3 drops about 30% of the
        // time, and values above 1 clamp to always.
        if (dropPrefab.Length > 0 && Random.value <= Mathf.Clamp01(probability))
        {
            if (delay > 0) yield return new WaitForSeconds(delay);

            //Getting random direction
            Vector3 randDir = Random.onUnitSphere;
            // Flipping y keeps the direction in the upper hemisphere, so the drop starts upward.
            if (randDir.y < 0) randDir.y = -randDir.y;

            //Getting starting position and spawning target
            Vector3 position = transform.TransformPoint(Vector3.up * initialOffsetY) + randDir * 0.5f;
            
            DroppableMover dropped = Spawner.Spawn(dropPrefab[Random.Range(0, dropPrefab.Length)].gameObject, position, Quaternion.identity).GetComponent<DroppableMover>();
            // Bounce strength ranges from 0.2 to 1.2 times the unit direction.
            dropped.Bounce(randDir * (Random.value + 0.2f));
        }
    }
}

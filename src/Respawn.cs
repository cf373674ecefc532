using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Checkpoint: the player who enters its trigger makes it the current respawn point (the first one awake is current
/// until then). A dead player or respawning character comes back at its position and yaw with its world state
/// (additional level to load, AI zone, in-house and caves ambience, water level); FireEffect shows effect for
/// effectTime and plays the AudioSource on this object.
/// </summary>
[Serializable]
public class Respawn : MonoBehaviour
{
	[NonSerialized]
	public static Respawn currentRespawn;

	public string additionalLevel = "";
	public int aiZone = 1;
	public bool inHouse;
	public bool caves;
	public float waterLevel;
	public GameObject effect;
	public float effectTime = 2;

	public virtual void Awake()
	{
		if (currentRespawn == null) currentRespawn = this;
		if (effect != null) effect.SetActive(false);
	}

	public virtual void OnTriggerEnter(Collider col)
	{
		if (col.GetComponent<Player>() != null) currentRespawn = this;
	}

	public virtual IEnumerator FireEffect()
	{
		AudioSource au = GetComponent<AudioSource>();
		if (au != null) au.Play();
		if (effect == null) yield break;
		effect.SetActive(true);
		yield return new WaitForSeconds(effectTime);
		effect.SetActive(false);
	}
}

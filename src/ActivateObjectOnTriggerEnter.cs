using UnityEngine;

/// <summary>
/// Activate an object on trigger enter.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Bags Activate Object On Trigger Enter")]
[System.Serializable]
public class ActivateObjectOnTriggerEnter : MonoBehaviour {
	/// <summary>
	/// Bags number.
	/// </summary>
	public int bagsWeaponIndex=7;
	
	/// <summary>
	/// The object to activate.
	/// </summary>
	public GameObject objectToActivate;
	
	/// <summary>
	/// The used.
	/// </summary>
	private bool used;
	/// <summary>
	/// Only a Player carrying the weapon slot bagsWeaponIndex, with at least one item found,
	/// activates the object, and only once; later entries return early once used is set.
	/// </summary>
	public virtual void OnTriggerEnter (Collider col)
	{
		Player player=col.GetComponent<Player>();
		if(used||player==null)
			return;
		if(player.currentWeapon==bagsWeaponIndex&&GameStatus.itemsFound>0)
		{
			objectToActivate.SetActive(true);
			used=true;
		}
	}
}

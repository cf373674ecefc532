using UnityEngine;

/// <summary>
/// Change water level.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Change Water Level")]
[System.Serializable]
public class ChangeWaterLevel : MonoBehaviour {
	/// <summary>
	/// The new water level.
	/// </summary>
	public float newWaterLevel;
	
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	public virtual void OnTriggerEnter (Collider col)
	{
		Player player=col.GetComponent<Player>();
		// The player changes the global underwater level; other character controllers get the
		// level through SetWaterLevel.
		if(player!=null)
			LevelStatus.underwaterScript.waterLevel=newWaterLevel;
		else if(col.GetComponent<CharacterController>()!=null)
			col.SendMessage("SetWaterLevel",newWaterLevel,SendMessageOptions.DontRequireReceiver);
	}
}

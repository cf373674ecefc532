using UnityEngine;

/// <summary>
/// Destroy on trigger enter by tag.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Destroy On Trigger Enter by Tag")]
[RequireComponent(typeof(Rigidbody))]
[System.Serializable]
public class DestroyOnTriggerEnterByTag : MonoBehaviour {
	/// <summary>
	/// The tag to destroy.
	/// </summary>
	public string tagToDestroy="Thing";
	
	/// <summary>
	/// Raises the trigger enter event.
	/// </summary>
	/// <param name='col'>
	/// Col.
	/// </param>
	public virtual void OnTriggerEnter (Collider col)
	{
		// Tagged objects are removed through Spawner.Destroy instead of being destroyed directly.
		if(col.CompareTag(tagToDestroy))
			Spawner.Destroy(col.gameObject);
	}
	
	/// <summary>
	/// Reset this instance.
	/// </summary>
	public virtual void Reset ()
	{
		// Reset runs when the component is added in the editor; a kinematic body lets this object
		// get trigger events without being moved by physics.
		if(GetComponent<Rigidbody>()!=null)
			GetComponent<Rigidbody>().isKinematic=true;
	}
}

using UnityEngine;

/// <summary>
/// Barrier teleporter.
/// </summary>
[AddComponentMenu("Shooter Engine/Misc/Barrier Teleporter")]
[System.Serializable]
public class BarrierTeleporter : MonoBehaviour {
	/// <summary>
	/// The barrier tag.
	/// </summary>
	public string barrierTag="Barrier";
	
	/// <summary>
	/// The teleport distance.
	/// </summary>
	public float teleportDistance=1.5f;
	
	/// <summary>
	/// The teleport height.
	/// </summary>
	public float teleportHeight=1.5f;
	
	/// <summary>
	/// My controller.
	/// </summary>
	private CharacterController controller;
	
	/// <summary>
	/// Raises the controller collider hit event.
	/// </summary>
	/// <param name='hit'>
	/// Hit.
	/// </param>
	public virtual void OnControllerColliderHit (ControllerColliderHit hit)
	{
		// Only static barriers cause a push; a barrier with a rigidbody is ignored.
		if(hit.gameObject.CompareTag(barrierTag) && hit.rigidbody==null)
		{
			controller=GetComponent<CharacterController>();
			// The controller is turned off before moving the transform, because an enabled
			// CharacterController can override a direct position change.
			controller.detectCollisions=false;
			controller.enabled=false;
			// The player is lifted by teleportHeight and pushed back against the hit normal by
			// teleportDistance, away from the barrier face.
			transform.position=transform.position+Vector3.up*teleportHeight-hit.normal*teleportDistance;
			Invoke("EnableController",0.2f);
		}
	}
	
	/// <summary>
	/// Enables the controller.
	/// </summary>
	public virtual void EnableController ()
	{
		// Collisions are restored 0.2 seconds later, and then Teleport is sent to any listeners on
		// this object.
		controller.enabled=true;
		controller.detectCollisions=true;
		SendMessage("Teleport",SendMessageOptions.DontRequireReceiver);
	}
}

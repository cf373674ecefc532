/*
 * Gives non-kinematic rigidbodies on pushLayers a horizontal velocity when the CharacterController
 * walks into them.
 */
using UnityEngine;

[System.Serializable, RequireComponent (typeof (CharacterController)), 
		AddComponentMenu ("Shooter Engine/Player/First Person Push Bodies")]
public class FirstPersonPushBodies : MonoBehaviour
{
	public float                pushPower = 1.0f;
	public LayerMask            pushLayers = -1;

	private CharacterController controller;
	private CharacterMotor      cm;
	
	public void Start()
	{
		controller = GetComponent<CharacterController>();
		cm = GetComponent<CharacterMotor>();
	}
	
	public void OnControllerColliderHit(ControllerColliderHit hit)
	{
		Rigidbody body = hit.collider.attachedRigidbody;
		
		if (body == null || body.isKinematic)
		{
			return;
		}
		
		// A layer index of 8 gives mask 256, which is tested against pushLayers; the default -1
		// has every bit set.
		int bodyLayerMask = 1 << body.gameObject.layer;
		
		if ((bodyLayerMask & pushLayers.value) == 0)
		{
			return;
		}
		
		// Hits made while moving steeply downward, such as standing on the body, are ignored.
		if (hit.moveDirection.y < -0.3f)
		{
			return;
		}
		
		Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
		// Speed is capped at the motor's maxForwardSpeed: moving at 6 with a cap of 4 and
		// pushPower 1 gives the body a speed of 4 along the horizontal move direction.
		body.velocity = pushDir * pushPower * Mathf.Min(controller.velocity.magnitude, cm.movement.maxForwardSpeed);
	}
}

using UnityEngine;

[System.Serializable]
public class CharacterMotorMovement
{
	public float maxForwardSpeed = 10;
	public bool  useAcceleration;
	public float maxGroundAcceleration = 30;
	public float maxAirAcceleration = 20;
	public bool  useRaycast;
	public LayerMask groundMask = 1;
	public float gravity = 10;
	public float maxFallSpeed = 20;
	
	/// <summary>
	/// NonSerialized fields are runtime state that is neither saved nor shown in the inspector.
	/// </summary>
	[System.NonSerialized]
	public CollisionFlags collisionFlags;
	[System.NonSerialized]
	public Vector3        velocity;
}

[System.Serializable]
public class CharacterMotorJumping
{
	public bool  enabled = true;
	public float baseHeight = 1.0f;
	
	[System.NonSerialized]
	public bool  jumping;
	[System.NonSerialized]
	public bool  holdingJumpButton;
	/// <summary>
	/// Starts at -100 seconds, well before any real Time.time value.
	/// </summary>
	[System.NonSerialized]
	public float lastButtonDownTime = -100;
	/// <summary>
	/// Defaults to straight up.
	/// </summary>
	[System.NonSerialized]
	public Vector3 jumpDir = Vector3.up;
}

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

/// <summary>
/// Moves the sibling CharacterController each frame by inputMoveDirection at movement.maxForwardSpeed, with gravity,
/// jumps (jumping.baseHeight high) when inputJump is given on the ground, and climbs without gravity while
/// ladderClimbing. Upside down, gravity and jumps are reversed (the ceiling is the ground).
/// </summary>
public class CharacterMotor : MonoBehaviour
{
	public bool canControl = true;
	public bool upsidedown;
	public CharacterMotorMovement movement = new CharacterMotorMovement();
	public CharacterMotorJumping jumping = new CharacterMotorJumping();

	[System.NonSerialized]
	public Vector3 inputMoveDirection = Vector3.zero;
	[System.NonSerialized]
	public bool inputJump;
	[System.NonSerialized]
	public bool grounded = true;
	[System.NonSerialized]
	public bool ladderClimbing;

	private CharacterController controller;
	private bool jumped;
	private bool consumed;

	public virtual void Awake()
	{
		controller = GetComponent<CharacterController>();
	}

	public virtual void Update()
	{
		if (controller == null || !controller.enabled || Time.deltaTime == 0) return;
		float dt = Time.deltaTime;
		float up = upsidedown ? -1 : 1;
		Vector3 input = canControl ? inputMoveDirection : Vector3.zero;
		bool jumpInput = canControl && inputJump;
		// The false left by our own clearing after a jump is not a release of the button.
		if (!jumpInput && !consumed) jumping.holdingJumpButton = false;
		consumed = false;
		Vector3 velocity = movement.velocity;
		if (ladderClimbing)
		{
			velocity = input * movement.maxForwardSpeed;
			jumping.jumping = false;
		}
		else
		{
			Vector3 desired = new Vector3(input.x, 0, input.z) * movement.maxForwardSpeed;
			Vector3 horizontal = new Vector3(velocity.x, 0, velocity.z);
			// With useAcceleration the speed changes by at most maxGround/AirAcceleration per second.
			Vector3 change = desired - horizontal;
			float maxChange = (grounded ? movement.maxGroundAcceleration : movement.maxAirAcceleration) * dt;
			horizontal = !movement.useAcceleration || change.magnitude <= maxChange ? desired : horizontal + change.normalized * maxChange;
			// Vertical speed is measured along the motor's up (world down when upside down).
			float vertical = velocity.y * up;
			if (grounded && vertical < 0) vertical = 0;
			if (grounded && jumpInput && !jumping.holdingJumpButton && jumping.enabled)
			{
				// v = sqrt(2gh) reaches baseHeight at the top of the jump.
				vertical = Mathf.Sqrt(2 * Mathf.Max(0, jumping.baseHeight) * movement.gravity);
				jumping.jumping = true;
				jumping.holdingJumpButton = true;
				jumping.lastButtonDownTime = Time.time;
				jumping.jumpDir = Vector3.up * up;
				jumped = true;
			}
			vertical = Mathf.Max(vertical - movement.gravity * dt, -movement.maxFallSpeed);
			velocity = horizontal + Vector3.up * (vertical * up);
		}
		movement.collisionFlags = controller.Move(velocity * dt);
		// Climbing speed is not kept: off the ladder the motor starts from rest.
		if (ladderClimbing) velocity = Vector3.zero;
		grounded = (movement.collisionFlags & (upsidedown ? CollisionFlags.Above : CollisionFlags.Below)) != 0;
		if (!ladderClimbing && (movement.collisionFlags & (upsidedown ? CollisionFlags.Below : CollisionFlags.Above)) != 0 && velocity.y * up > 0) velocity.y = 0;
		if (grounded && velocity.y * up <= 0) jumping.jumping = false;
		movement.velocity = velocity;
	}

	public virtual void LateUpdate()
	{
		// inputJump is consumed once this frame's readers have seen the take-off.
		if (!jumped) return;
		jumped = false;
		inputJump = false;
		consumed = true;
	}
}

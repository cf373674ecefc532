using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// First-person twin of TPSAnimation on the player: turns the input into CharacterMotor movement relative to the
/// body, jumps and lands (fall damage as in third person), aims (Fire2, or down the sights) and fires the current
/// weapon (Fire1), crouches, plays the fpsAnims clips on the arms and the idle clips after idleTimeThreshold.
/// Reloading, WeaponChanged, PlayDamageAnim and GunIsEmpty from the gun and the player are kept as state; busy blocks
/// firing and reloading while one of them runs.
/// </summary>
[Serializable]
public class FPSAnimation : MonoBehaviour
{
	public FPSMovement fpsMovement = new FPSMovement();
	public FPSAnims fpsAnims = new FPSAnims();
	public FPSIdle fpsIdle = new FPSIdle();
	public FPSJumping fpsJumping = new FPSJumping();
	public FPSLeftHand fpsLeftHand = new FPSLeftHand();
	public float crouchedControllerHeight = 0.9f;

	[NonSerialized]
	public static bool busy;

	[HideInInspector] public bool run = true;
	[HideInInspector] public bool crouch;
	[HideInInspector] public bool aim;
	[HideInInspector] public bool shoot;
	[HideInInspector] public bool gunIsEmpty;
	[HideInInspector] public bool stopWaiting;
	[HideInInspector] public bool waiting;
	[HideInInspector] public bool reloading;
	[HideInInspector] public bool weaponChanged;
	[HideInInspector] public bool cantControl;

	private Transform t;
	private Player player;
	private CharacterMotor cm;
	private CharacterController controller;
	private Animation a;
	private AudioSource au;
	private float standHeight;
	private float cameraY;
	private bool grounded = true;
	private bool inSight;
	private bool offLadder = true;

	public virtual void Start()
	{
		t = transform;
		player = GetComponent<Player>();
		cm = player.cm;
		controller = player.controller;
		au = player.au;
		a = fpsAnims.animatedMesh;
		standHeight = controller.height;
		cameraY = player.camTransform.localPosition.y;
		run = !fpsMovement.defaultIsWalk;
		fpsJumping.currJumpHeight = cm.jumping.baseHeight;
		fpsJumping.doJumping = true;
		fpsIdle.doWaiting = fpsAnims.idleAnimations.Length != 0;
		IsDead();
	}

	public virtual void Update()
	{
		if (Time.deltaTime == 0 || Time.timeScale == 0) return;
		bool hidden = LevelStatus.pauseMenu != null && LevelStatus.pauseMenu.hideGUI;
		cm.canControl = player.playerHealth.hitPoints > 0 && !cantControl && !hidden;
		busy = cm.ladderClimbing || reloading || weaponChanged || hidden;

		// Movement relative to the body, with the same quadratic stick response and speed factors as third person.
		Vector2 stick = Input.touchCount != 0 ? (fpsMovement.movementJoystick != null ? fpsMovement.movementJoystick.position : Vector2.zero) : new Vector2(Input.GetAxis("Horizontal") + Input.GetAxis("Horizontal2"), Input.GetAxis("Vertical") + Input.GetAxis("Vertical2"));
		Vector3 direction = cm.ladderClimbing ? new Vector3(0, stick.y, 0) : new Vector3(stick.x, 0, stick.y);
		bool moving = direction != Vector3.zero;
		if (moving) direction = direction.normalized * Mathf.Min(1, direction.sqrMagnitude);
		bool walk = (Input.GetKey("left shift") || Input.GetKey("right shift") || !run) != fpsMovement.defaultIsWalk;
		if (walk) direction *= fpsMovement.walkMultiplier;
		if (crouch) direction *= fpsMovement.crouchMultiplier;
		if (player.waterScript != null && player.waterScript.waterDepth > fpsMovement.depthToReduceSpeed || player.underWater) direction *= fpsMovement.waterMultiplier;
		if (player.playerHealth.healthAffectsSpeed) direction *= Mathf.Clamp(player.playerHealth.healthFraction * 2, fpsMovement.minHealthMultiplier, 1);
		cm.inputMoveDirection = t.rotation * direction;

		UpdateJumping();

		Weapons weapon = player.weapons[player.currentWeapon];
		if (weapon.weapon != null || weapon.hasWeapon)
		{
			if (Input.GetButtonDown("DropWeapon")) player.Drop(player.currentWeapon, true);
			bool fire = (Input.touchCount == 0 && Input.GetButton("Fire1")) || (fpsMovement.fireJoystick != null && fpsMovement.fireJoystick.tapCount >= fpsMovement.fireTapCount && fpsMovement.fireJoystick.IsFingerDown());
			if (FPSCamera.downSight) aim = true;
			// Fire2 leaves aim and the sights, and brings both back, as in third person.
			if (Input.touchCount == 0 && Input.GetButtonDown("Fire2"))
			{
				aim = !aim;
				if (aim) FPSCamera.downSight = inSight;
				inSight = !aim && FPSCamera.downSight;
			}
			if (fire && !busy) BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
			shoot = weapon.weapon != null ? weapon.weapon.shoot : fire && !busy;
		}
		else
		{
			aim = false;
			shoot = false;
		}
		if (!aim || busy) FPSCamera.downSight = false;

		if (Input.GetButtonDown("Crouch")) Crouch();
		// The camera follows the crouch height.
		Vector3 cameraPosition = player.camTransform.localPosition;
		cameraPosition.y = Mathf.Lerp(cameraPosition.y, cameraY - (crouch ? standHeight - crouchedControllerHeight : 0), Time.deltaTime * 10);
		player.camTransform.localPosition = cameraPosition;

		if (fpsIdle.doWaiting)
		{
			if (busy || aim || crouch || moving || !grounded || stopWaiting || waiting && (a == null || !a.IsPlaying(fpsIdle.waitingAnimation))) StopIdle();
			else if (!waiting && Time.time > fpsIdle.idleTimer + fpsIdle.idleTimeThreshold)
			{
				int i = UnityEngine.Random.Range(0, fpsAnims.idleAnimations.Length);
				if (fpsAnims.idleAnimations[i] != null)
				{
					fpsIdle.waitingAnimation = fpsAnims.idleAnimations[i].name;
					if (a != null) a.CrossFade(fpsIdle.waitingAnimation, 0.3f);
					if (fpsIdle.idleSounds.Length > i && fpsIdle.idleSounds[i] != null)
					{
						au.clip = fpsIdle.idleSounds[i];
						au.Play();
					}
					waiting = true;
				}
			}
		}

		if (a != null && !reloading && !weaponChanged && !waiting)
		{
			AnimationClip clip = !grounded && fpsAnims.jumpingAnimation != null ? fpsAnims.jumpingAnimation : !moving ? Pick(fpsAnims.standAnim, fpsAnims.standAimAnim, fpsAnims.standShootAnim) : walk || crouch ? Pick(fpsAnims.walkAnim, fpsAnims.walkAimAnim, fpsAnims.walkShootAnim) : Pick(fpsAnims.runAnim, fpsAnims.runAimAnim, fpsAnims.runShootAnim);
			if (clip != null) a.CrossFade(clip.name, 0.2f);
		}
	}

	public virtual AnimationClip Pick(AnimationClip normal, AnimationClip aimed, AnimationClip shooting)
	{
		return shoot && shooting != null ? shooting : (aim || shoot) && aimed != null ? aimed : normal;
	}

	public virtual void UpdateJumping()
	{
		cm.inputJump = Input.GetButton("Jump") || fpsJumping.doJump;
		if (grounded && (Input.GetButtonDown("Jump") || fpsJumping.doJump))
		{
			fpsJumping.doJump = false;
			cm.ladderClimbing = false;
			grounded = false;
			fpsJumping.jump = true;
			fpsJumping.startingHeight = t.position.y;
			if (fpsJumping.jumpingSound != null && !player.underWater) au.PlayOneShot(fpsJumping.jumpingSound);
		}
		else if (grounded && !cm.grounded)
		{
			fpsJumping.startingHeight = t.position.y;
			grounded = false;
		}
		else if (!grounded && cm.grounded)
		{
			if (fpsJumping.fallingTimer > fpsJumping.fallTimeThreshold)
			{
				if (fpsJumping.landingSound != null && !player.inWater && !player.underWater) au.PlayOneShot(fpsJumping.landingSound);
				// Measured from the highest point: deadHeight or more deals twice the maximum, injuredHeight half of it.
				float fall = fpsJumping.startingHeight - t.position.y;
				if (fpsJumping.fallingDamage && !fpsJumping.superJump && !player.underWater && fall >= fpsJumping.injuredHeight)
					BroadcastMessage("ApplyDamage", new DamageInfo((fall >= fpsJumping.deadHeight ? 2 : 0.5f) * player.playerHealth.maximumHitPoints, controller.velocity, DamageType.Fall, false, null));
			}
			if (!cm.ladderClimbing) offLadder = true;
			fpsJumping.fallingTimer = 0;
			fpsJumping.jump = false;
			fpsJumping.superJump = false;
			cm.jumping.baseHeight = fpsJumping.currJumpHeight;
			grounded = true;
		}
		else if (!grounded)
		{
			fpsJumping.fallingTimer += Time.deltaTime;
			if (t.position.y > fpsJumping.startingHeight) fpsJumping.startingHeight = t.position.y;
		}
	}

	public virtual void Crouch()
	{
		// Standing up needs free room above the crouched head (layer mask 1, as in third person).
		if (!grounded || crouch && Physics.Raycast(t.position + Vector3.up * (controller.height + controller.skinWidth * 2), Vector3.up, standHeight - controller.height, 1)) return;
		crouch = !crouch;
		controller.height = crouch ? crouchedControllerHeight : standHeight;
		Vector3 center = controller.center;
		center.y = controller.height * 0.5f + controller.skinWidth;
		controller.center = center;
	}

	public virtual void StopIdle()
	{
		if (waiting && a != null) a.Stop(fpsIdle.waitingAnimation);
		fpsIdle.idleTimer = Time.time;
		waiting = false;
	}

	public virtual IEnumerator Reloading(float reloadTime)
	{
		if (busy) yield break;
		reloading = true;
		int slot = player.currentWeapon;
		if (a != null && fpsAnims.reloadAnim != null) a.CrossFade(fpsAnims.reloadAnim.name, 0.3f);
		while (reloadTime > 0 && slot == player.currentWeapon)
		{
			yield return null;
			reloadTime -= Time.deltaTime;
		}
		gunIsEmpty = false;
		reloading = false;
	}

	public virtual IEnumerator WeaponChanged()
	{
		weaponChanged = true;
		AnimationClip clip = fpsAnims.changeWeaponAnim;
		if (a != null && clip != null) a.CrossFade(clip.name, 0.3f);
		yield return new WaitForSeconds(fpsAnims.setTimeForChange || clip == null ? fpsAnims.timeForChangeWeapon : clip.length);
		gunIsEmpty = false;
		weaponChanged = false;
	}

	public virtual void PlayDamageAnim(DamageInfo damageInfo)
	{
		// There is no body to animate in first person: the view is jolted and a death goes on at once.
		player.deathTime = 0;
		if (player.fpsCam != null) player.fpsCam.inertialY -= damageInfo.heavyDamage ? 4 : 2;
	}

	public virtual void GunIsEmpty()
	{
		gunIsEmpty = true;
	}

	// The ladder rules of third person: a "Ladder" trigger starts one climb, "TopLadder" ends it, and a second later
	// (or on landing) the next climb may start.
	public virtual void OffLadder()
	{
		offLadder = true;
	}

	public virtual void OnTriggerEnter(Collider col)
	{
		if (!offLadder && col.tag == "TopLadder")
		{
			cm.ladderClimbing = false;
			Invoke("OffLadder", 1f);
		}
	}

	public virtual void OnTriggerStay(Collider col)
	{
		if (offLadder && col.tag == "Ladder")
		{
			cm.ladderClimbing = true;
			offLadder = false;
		}
	}

	public virtual void IsDead()
	{
		aim = false;
		shoot = false;
		busy = false;
		reloading = false;
		weaponChanged = false;
		cantControl = false;
		gunIsEmpty = false;
		FPSCamera.downSight = false;
		grounded = true;
		if (crouch) Crouch();
		cm.ladderClimbing = false;
		fpsJumping.fallingTimer = 0;
		fpsJumping.jump = false;
		StopIdle();
	}
}

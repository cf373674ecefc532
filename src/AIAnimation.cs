/*
 * Drives an AI character's animation from its CharacterController and CharacterMotor, using either
 * a legacy Animation component (clips copied, named and layered in Start) or, when there is none,
 * an Animator driven by bool, float and trigger parameters. Start caches sibling components and
 * prepares clips. Update then handles takeoff, falling, landing and fall damage, random idles, the
 * left-arm IK weight and, in no-locomotion mode, the stand, walk and run clips and footstep
 * timing. SetSpeed, RotateTowards, MoveTowards and MoveBackwards write into the motor and into
 * facingDirection, which UpdateFacingDirection turns into rotation each frame. The Reloading and
 * PlayDamageAnim coroutines raise busy and aiDamage.noRepeat, and IsDead clears them on enable.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/AI Animation")]
public class AIAnimation : MonoBehaviour
{
	/// <summary>
	/// When false, Start sets cd.weaponIndex to -1 and registers no aiming, shoot or reload copies,
	/// and Update skips the Animator "fire" parameter.
	/// </summary>
	public bool hasWeapon = true;

	public AnimalMovement aiMovement = new AnimalMovement();

    /// <summary>
    /// When hasNoLocomotion is set, this component picks the stand, walk and run clips and sends
    /// footsteps itself; otherwise Start hands the legs to a LegAnimator.
    /// </summary>
    public AINoLocomotion aiNoLocomotion = new AINoLocomotion();

    /// <summary>
    /// Mask bone for the aiming, shoot and reload copies, so they blend only on this transform and
    /// its children.
    /// </summary>
    public Transform spine;

    /// <summary>
    /// One entry per weapon, read at weaponIndex.
    /// </summary>
    public AIAnims[] aiAnims = new AIAnims[1];

    public bool useCrouchLayer;

    public float crouchedControllerHeight = 0.9f;

    public float crouchedLookFromY = 0.8f;

    public AnimalDamage aiDamage = new AnimalDamage();

	public AIJumping aiJumping = new AIJumping();

	public AIIdle aiIdle = new AIIdle();

	public FPSLeftHand aiLeftHand = new FPSLeftHand();

	[HideInInspector]
	public Animation a;

	[HideInInspector]
	public Animator avatar;

	[HideInInspector]
	public CharacterDamage cd;

	[HideInInspector]
	public CharacterController controller;

	[HideInInspector]
	public int weaponIndex;

	[HideInInspector]
	public float currControllerHeight;

	[HideInInspector]
	public Vector3 facingDirection;

	[HideInInspector]
	public bool aim;

	[HideInInspector]
	public bool busy;

	[HideInInspector]
	public bool waiting;

	[HideInInspector]
	public bool stopWaiting;

	[HideInInspector]
	public bool crouch;

	[HideInInspector]
	public bool reachedEndOfPath;

	private Transform t;

	private CharacterMotor cm;

	private AIWeapons aiWeapons;

	private LegAnimator legAnimator;

	private ArmIK armIK;

	private AudioSource au;

	private Vector3 localVelocity;

	private float velocityMagnitude;

	private float speedDampTime = 0.2f;

	/// <summary>
	/// Stored as a float because it is damped into the Animator "waiting" parameter.
	/// </summary>
	private float lastIdleIndex;

	private float crouchValue;

	/// <summary>
	/// This component's own ground flag. It lags cm.grounded so that Update can see the frame of
	/// takeoff or landing.
	/// </summary>
	private bool grounded = true;

	/// <summary>
	/// Volume captured in Start, reused for idle sounds and landing sounds.
	/// </summary>
	private float vol;

	public virtual void Start()
	{
		// Start dereferences cd and controller without null checks, so CharacterDamage and
		// CharacterController must be on the same object.
		t = base.transform;
		a = base.GetComponent<Animation>();
		avatar = base.GetComponent<Animator>();
		controller = base.GetComponent<CharacterController>();
		cm = base.GetComponent<CharacterMotor>();
		cd = base.GetComponent<CharacterDamage>();
		aiWeapons = base.GetComponent<AIWeapons>();
		armIK = base.GetComponent<ArmIK>();
		au = base.GetComponent<AudioSource>();
		// No LegAnimator moves the feet in this mode, so the footprint script is given the feet
		// set here.
		if (aiNoLocomotion.hasNoLocomotion && cd.footprintsScript != null)
		{
			cd.footprintsScript.leftFoot = aiNoLocomotion.leftFoot;
			cd.footprintsScript.rightFoot = aiNoLocomotion.rightFoot;
			cd.footprintsScript.alternative = false;
		}
		if (aiWeapons != null)
		{
			// The index is used only when there is one aiAnims entry per weapon. For example, one
			// entry for three weapons gives weaponIndex 0.
			weaponIndex = ((aiAnims.Length != aiWeapons.weapons.Length) ? 0 : aiWeapons.weaponIndex);
		}
		if (!hasWeapon)
		{
			cd.weaponIndex = -1;
		}
		currControllerHeight = controller.height;
		if (au != null)
		{
			vol = au.volume;
		}
		// A direction set counts only if back, left and right all hold clips. Later code tests
		// just the front array's length, so emptying it turns the whole set off. For example, an
		// empty impactLeft clears impactFront and disables light impacts.
		if (aiDamage.impactBack.Length == 0 || aiDamage.impactLeft.Length == 0 || aiDamage.impactRight.Length == 0)
		{
			aiDamage.impactFront = new AnimationClip[0];
		}
		if (aiDamage.impactHeavyBack.Length == 0 || aiDamage.impactHeavyLeft.Length == 0 || aiDamage.impactHeavyRight.Length == 0)
		{
			aiDamage.impactHeavyFront = new AnimationClip[0];
		}
		if (aiDamage.deathBack.Length == 0 || aiDamage.deathLeft.Length == 0 || aiDamage.deathRight.Length == 0)
		{
			aiDamage.deathFront = new AnimationClip[0];
		}
		// One counter is shared by every loop below and reset before each.
		int i = 0;
		if (a != null)
		{
			if (aiDamage.impactFront.Length != 0)
			{
				// SetupAnimations looks up states by clip name, so these clips must already be in
				// the Animation component.
				SetupAnimations(aiDamage.impactFront, false);
				SetupAnimations(aiDamage.impactBack, false);
				SetupAnimations(aiDamage.impactLeft, false);
				SetupAnimations(aiDamage.impactRight, false);
			}
			if (aiDamage.impactHeavyFront.Length != 0)
			{
				SetupAnimations(aiDamage.impactHeavyFront, false);
				SetupAnimations(aiDamage.impactHeavyBack, false);
				SetupAnimations(aiDamage.impactHeavyLeft, false);
				SetupAnimations(aiDamage.impactHeavyRight, false);
			}
			if (aiDamage.deathFront.Length != 0)
			{
				SetupAnimations(aiDamage.deathFront, false);
				SetupAnimations(aiDamage.deathBack, false);
				SetupAnimations(aiDamage.deathLeft, false);
				SetupAnimations(aiDamage.deathRight, false);
			}
			if (a != null && hasWeapon)
			{
				i = 0;
                // Only the current weapon's clips are copied. With weaponIndex 2 they become
                // "aiming2", "shoot2" and "reload2" on layers 2, 3 and 4, the names that Reloading
                // and IsDead use.
                for (int count = aiAnims.Length; i < count; i++)
				{
					if (i != weaponIndex)
					{
						continue;
					}
                    SetupAnimation(aiAnims[i].aimingAnim, "aiming" + i,2, spine);
                    SetupAnimation(aiAnims[i].shootAnim, "shoot" + i,3, spine);
                    SetupAnimation(aiAnims[i].reloadAnim, "reload" + i,4, spine);
                }
			}
		}
		if (aiJumping.jumpingAnimation != null)
		{
			if (a != null)
			{
				// The jump clip holds its last frame until landing stops or replaces it. In
				// no-locomotion mode it is on layer 1, above the looping stand, walk and run
				// clips.
				a[aiJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
				if (aiNoLocomotion.hasNoLocomotion)
				{
					a[aiJumping.jumpingAnimation.name].layer = 1;
				}
			}
			// Starting ungrounded makes the first grounded frame pass through the landing branch,
			// which resets the fall timer.
			aiJumping.doJumping = true;
			grounded = false;
		}
		if (aiIdle.idleAnimations.Length != 0)
		{
			if (a != null)
			{
				i = 0;
				for (int j = aiIdle.idleAnimations.Length; i < j; i++)
				{
					if (aiIdle.idleAnimations[i] == null)
					{
						continue;
					}
                    if (aiIdle.idleAnimSpine != null)
					{
						// Masked idle copies go on layer 2 under "idleAnimation" plus the index,
						// the name Update reads back when it picks an idle.
						SetupAnimation(aiIdle.idleAnimations[i], "idleAnimation" + i,2, aiIdle.idleAnimSpine);
					}
					else
					{
                        if (aiNoLocomotion.hasNoLocomotion)
                        {
							a[aiIdle.idleAnimations[i].name].layer = 1;
						}
					}
				}
			}
			// Idling is enabled whenever idle clips exist, with either animation system.
			aiIdle.doWaiting = true;
		}
		if (a == null)
		{
			return;
		}
		// Stops the default clip from starting by itself, since Update and LegAnimator choose what
		// plays.
		a.playAutomatically = false;
		if (aiNoLocomotion.hasNoLocomotion)
		{
			i = 0;
			for (int k = aiAnims.Length; i < k; i++)
			{
				if (i == weaponIndex)
				{
					if (aiAnims[i].noLocomotionStand != null)
					{
						a[aiAnims[i].noLocomotionStand.name].wrapMode = WrapMode.Loop;
					}
					if (aiAnims[i].noLocomotionWalk != null)
					{
						a[aiAnims[i].noLocomotionWalk.name].wrapMode = WrapMode.Loop;
					}
					if (aiAnims[i].noLocomotionRun != null)
					{
						a[aiAnims[i].noLocomotionRun.name].wrapMode = WrapMode.Loop;
					}
				}
			}
		}
		else
		{
			// A LegAnimator is required when there is no no-locomotion mode; it is dereferenced at
			// once.
			legAnimator = GetComponent<LegAnimator>();
			legAnimator.startAutomatically = true;
		}
	}

    /// <summary>
    /// Adds a named copy of the clip, optionally masked to animSpine, looping on the given layer. A
    /// null clip adds nothing, so later lookups by that name find no state.
    /// </summary>
    public virtual void SetupAnimation(AnimationClip animationClip, string newName, int animLayer, Transform animSpine)
	{
		if (animationClip != null)
		{
			a.AddClip(animationClip, newName);
			if (animSpine != null)
			{
                a[newName].AddMixingTransform(animSpine);
			}
			a[newName].wrapMode = WrapMode.Loop;
            a[newName].layer = animLayer;
        }
	}

	/// <summary>
	/// Damage clips clamp on their last frame, so a death pose holds. In no-locomotion mode they
	/// use layer 100 to override the jump and locomotion layers.
	/// </summary>
	public virtual void SetupAnimations(AnimationClip[] damageAnimations, bool additive)
	{
        foreach (AnimationClip clip in damageAnimations)
        {
            a[clip.name].wrapMode = (WrapMode.ClampForever);
            if (additive)
                a[clip.name].blendMode = (AnimationBlendMode.Additive);
            if (aiNoLocomotion.hasNoLocomotion)
                a[clip.name].layer = (100);
        }
	}

	public virtual void OnEnable()
	{
		// On the first enable this runs before Start, while cm is still null, so IsDead skips the
		// motor and weapon broadcast.
		IsDead();
	}

	public virtual void Update()
	{
		UpdateFacingDirection();
		// Read by both the idle check and the locomotion choice below.
		velocityMagnitude = controller.velocity.magnitude;
		if (aiJumping.doJumping)
		{
			// The motor's jump request is consumed here, and the takeoff height is kept for fall
			// damage.
			if (cm.inputJump)
			{
				cm.inputJump = false;
				grounded = false;
				aiJumping.jump = true;
				aiJumping.startingHeight = t.position.y;
				if (a != null)
				{
					a.CrossFade(aiJumping.jumpingAnimation.name, 0.1f);
					a[aiJumping.jumpingAnimation.name].time = aiJumping.jumpTimeStart;
					a[aiJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
				}
				else
				{
					avatar.SetBool("jump", true);
				}
			}
			else if (grounded && !cm.grounded)
			{
				// Walking off an edge starts a fall from the height where the ground was lost.
				aiJumping.startingHeight = t.position.y;
				grounded = false;
			}
			else if (!grounded && cm.grounded)
			{
				// Only airborne times longer than fallTimeThreshold count as real falls. With
				// deadHeight 10 and injuredHeight 4, a 6-unit drop deals half of maximumHitPoints
				// and a 12-unit drop deals all of them.
				if (aiJumping.fallingTimer > aiJumping.fallTimeThreshold)
				{
					if (aiJumping.landingSound != null && !cd.inWater && !cd.underWater)
					{
						au.PlayOneShot(aiJumping.landingSound, vol);
					}
					if (aiJumping.fallingDamage && !cd.underWater)
					{
						if (Mathf.Abs(aiJumping.startingHeight - t.position.y) >= aiJumping.deadHeight)
						{
							BroadcastMessage("ApplyDamage", new DamageInfo(cd.maximumHitPoints, Vector3.zero, DamageType.Fall, false, null));
						}
						else
						{
							if (Mathf.Abs(aiJumping.startingHeight - t.position.y) >= aiJumping.injuredHeight)
							{
								BroadcastMessage("ApplyDamage", new DamageInfo(cd.maximumHitPoints * 0.5f, controller.velocity, DamageType.Fall, false, null));
							}
						}
					}
				}
				// This reduces to jump or a long fall, the cases in which the jump clip was
				// started.
				if (aiJumping.jump || (!aiJumping.jump && aiJumping.fallingTimer > aiJumping.fallTimeThreshold))
				{
					if (a != null)
					{
						if (!aiNoLocomotion.hasNoLocomotion)
						{
							a.CrossFade(aiAnims[weaponIndex].locomotionAnim, 0.1f);
						}
						else
						{
							a.Stop(aiJumping.jumpingAnimation.name);
						}
					}
					else
					{
						avatar.SetBool("jump", false);
					}
				}
				aiJumping.fallingTimer = 0;
				aiJumping.jump = false;
				grounded = true;
			}
			else if (!grounded && aiJumping.fallingTimer < aiJumping.fallTimeThreshold)
			{
				// Air time accumulates only up to the threshold. Reaching it without a jump starts
				// the jump clip as a fall pose, and later frames fall through to the peak tracking
				// below.
				aiJumping.fallingTimer += Time.deltaTime;
				if (aiJumping.fallingTimer >= aiJumping.fallTimeThreshold && !aiJumping.jump)
				{
					if (a != null)
					{
						a.CrossFade(aiJumping.jumpingAnimation.name, 0.2f);
						a[aiJumping.jumpingAnimation.name].time = aiJumping.jumpTimeStart;
						a[aiJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
					}
					else
					{
						avatar.SetBool("jump", true);
					}
				}
			}
			else if (!grounded && t.position.y > aiJumping.startingHeight)
			{
				// Rising moves startingHeight up, so fall distance is measured from the highest
				// point.
				aiJumping.startingHeight = t.position.y;
			}
		}
		if (aiIdle.doWaiting)
		{
			// StopIdle also restarts idleTimer, so an idle begins only after idleTimeThreshold
			// seconds of standing still.
			if (velocityMagnitude > 0.01f || !grounded || stopWaiting || crouch)
			{
				StopIdle();
			}
			// A new idle starts either after the wait, or when the current one ends. The legacy
			// path reads the clip state's time; the Animator path uses idleLengthTimer. Finished
			// idles therefore chain into random new ones.
			if ((!waiting && Time.time > aiIdle.idleTimer + aiIdle.idleTimeThreshold) || (waiting && ((a != null) ? a[aiIdle.waitingAnimation.name].time >= aiIdle.waitingAnimation.length : Time.time >= aiIdle.idleLengthTimer)))
			{
				// The integer Range excludes the maximum, so idleIndex is a valid index. A null entry
				// ends idling and restarts the timer.
				int idleIndex = UnityEngine.Random.Range(0, aiIdle.idleAnimations.Length);
				if (aiIdle.idleAnimations[idleIndex] != null)
				{
					lastIdleIndex = idleIndex;
					if (a != null && aiIdle.idleAnimSpine != null)
					{
						aiIdle.waitingAnimation = a["idleAnimation" + idleIndex].clip;
					}
					else
					{
						aiIdle.waitingAnimation = aiIdle.idleAnimations[idleIndex];
					}
					if (a != null)
					{
						// The clip is rewound and clamped, so the time check above sees it end.
						a[aiIdle.waitingAnimation.name].time = 0f;
						a[aiIdle.waitingAnimation.name].wrapMode = WrapMode.ClampForever;
						a.CrossFade(aiIdle.waitingAnimation.name, 0.3f);
					}
					else
					{
						// The Animator exposes no clip time here, so the end time is computed.
						aiIdle.idleLengthTimer = Time.time + aiIdle.waitingAnimation.length;
						avatar.SetBool("idle", true);
					}
					// idleSounds is indexed with the same idleIndex, so a non-empty sound array must be
					// at least as long as idleAnimations.
					if (aiIdle.idleSounds.Length != 0 && aiIdle.idleSounds[idleIndex] != null)
					{
						au.clip = aiIdle.idleSounds[idleIndex];
						au.volume = vol;
						au.Play();
					}
					else if (aiIdle.idleSounds.Length != 0)
					{
						au.Stop();
					}
					waiting = true;
				}
				else
				{
					StopIdle();
				}
			}
		}
		if (armIK != null && armIK.arms[0].aimWeapon != null && ((!aiLeftHand.alwaysSnapHandToWeapon) ? aim : (!busy)) && (((grounded) ? (!waiting) : aiLeftHand.includingJump) || (aiLeftHand.includingIdle && waiting)))
		{
			// The weight is 1 when an aim weapon exists and, with snapping, nothing is busy or,
			// without snapping, the character is aiming. Grounded, the character must not be
			// idling; airborne, it needs includingJump. Idling with includingIdle also counts.
			armIK.arms[0].adjustment = 1;
		}
		else if (armIK != null)
		{
			armIK.arms[0].adjustment = 0;
		}
		if (aiNoLocomotion.hasNoLocomotion)
		{
			// The sign of local z sets the playback direction, so walking backward plays the clip
			// reversed.
			localVelocity = t.InverseTransformDirection(controller.velocity);
			// Below 0.3 the character stands. Otherwise it walks when the motor's forward limit is
			// at most walkSpeed and runs when it is above, so the final else-if always holds once
			// reached.
			if (!(velocityMagnitude > 0.3f))
			{
				if (a != null)
				{
					a.CrossFade(aiAnims[weaponIndex].noLocomotionStand.name, 0.3f);
				}
				else
				{
					if (avatar != null)
					{
						avatar.speed = 1f;
						avatar.SetFloat("speed", 0f);
					}
				}
			}
			else if (!(cm.movement.maxForwardSpeed > aiMovement.walkSpeed))
			{
				if (a != null)
				{
					a.CrossFade(aiAnims[weaponIndex].noLocomotionWalk.name, 0.3f);
					// Playback follows speed over walkSpeed, clamped to 0.5 to 2. With walkSpeed
					// 2, a velocity of 1 gives 0.5 and 5 gives 2, times speedMultiplier.
					a[aiAnims[weaponIndex].noLocomotionWalk.name].speed = aiNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / aiMovement.walkSpeed, 0.5f, 2f) * Mathf.Sign(localVelocity.z);
				}
				else
				{
					if (avatar != null)
					{
						avatar.speed = aiNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / aiMovement.walkSpeed, 0.5f, 2f);
						avatar.SetFloat("speed", 0.5f);
					}
				}

                if (grounded && Time.time > aiNoLocomotion.footstepTimer)
                {
                    // Feet alternate through swapFoot. With no left foot set, every step uses the
                    // right one.
                    if (aiNoLocomotion.leftFoot != null && aiNoLocomotion.swapFoot)
                    {
						BroadcastMessage("FootPrint", aiNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
						aiNoLocomotion.swapFoot=(!aiNoLocomotion.swapFoot);
                    }
                    else
                        if (aiNoLocomotion.rightFoot != null)
						{
							BroadcastMessage("FootPrint", aiNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
							aiNoLocomotion.swapFoot=(!aiNoLocomotion.swapFoot);
						}
					BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
					if (a != null)
					{
						// Steps come twice per cycle, scaled by playback speed. A 2-second clip
						// with 2 cycles at speed 1 gives 0.5 s; Abs keeps reversed playback
						// positive.
						aiNoLocomotion.footstepTimer = Time.time + 0.5f * (a[aiAnims[weaponIndex].noLocomotionWalk.name].length / aiAnims[weaponIndex].walkCycles) / Mathf.Abs(a[aiAnims[weaponIndex].noLocomotionWalk.name].speed);
					}
					else
					{
						if (avatar != null)
						{
							aiNoLocomotion.footstepTimer = Time.time + 0.5f * (aiAnims[weaponIndex].noLocomotionWalk.length / aiAnims[weaponIndex].walkCycles) / Mathf.Abs(avatar.speed);
						}
					}
				}
			}
			else if (cm.movement.maxForwardSpeed > aiMovement.walkSpeed)
            {
                if (a != null)
                {
                    a.CrossFade(aiAnims[weaponIndex].noLocomotionRun.name, 0.3f);
                    // As for walking, but relative to runSpeed.
                    a[aiAnims[weaponIndex].noLocomotionRun.name].speed = aiNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / aiMovement.runSpeed, 0.5f, 2f) * Mathf.Sign(localVelocity.z);
                }
                else
                {
                    if (avatar != null)
                    {
                        avatar.speed = aiNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / aiMovement.runSpeed, 0.5f, 2f);
                        avatar.SetFloat("speed", 1f);
                    }
                }
                if (grounded && Time.time > aiNoLocomotion.footstepTimer)
                {
                    if (aiNoLocomotion.leftFoot != null && aiNoLocomotion.swapFoot)
                    {
                        BroadcastMessage("FootPrint", aiNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
                        aiNoLocomotion.swapFoot = !aiNoLocomotion.swapFoot;
                    }
                    else if (aiNoLocomotion.rightFoot != null)
                    {
                        BroadcastMessage("FootPrint", aiNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
                        aiNoLocomotion.swapFoot = !aiNoLocomotion.swapFoot;
                    }
                    BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
                    // Same half-cycle spacing, based on the run clip and runCycles.
                    if (a != null)
                        aiNoLocomotion.footstepTimer = Time.time + 0.5f * (a[aiAnims[weaponIndex].noLocomotionRun.name].length / aiAnims[weaponIndex].runCycles) / Mathf.Abs(a[aiAnims[weaponIndex].noLocomotionRun.name].speed);
                    else
                    {
                        if (avatar != null)
                            aiNoLocomotion.footstepTimer = Time.time + 0.5f * (aiAnims[weaponIndex].noLocomotionRun.length / aiAnims[weaponIndex].runCycles) / Mathf.Abs(avatar.speed);
                    }
                }
            }
		}
		if (avatar != null)
		{
            if (hasWeapon)
            {
                if (aiNoLocomotion.hasNoLocomotion)
                {
					// localVelocity is computed only in no-locomotion mode, so this parameter is
					// updated only there.
					avatar.SetFloat("backwards", (!(localVelocity.z >= 0)) ? 1f : 0f);
				}
				// The value is 0 when not aiming, 0.5 when aiming, and 1 when the current
				// universal weapon reports shoot. The Animator path needs aiWeapons when hasWeapon
				// is set.
				avatar.SetFloat("fire", (!aim) ? 0f : ((aiWeapons.universalWeapons[aiWeapons.weaponIndex] == null || !aiWeapons.universalWeapons[aiWeapons.weaponIndex].shoot) ? 0.5f : 1f));
			}
			// The last chosen idle index, as a float, is damped toward the Animator's
			// waiting parameter.
			avatar.SetFloat("waiting", lastIdleIndex, speedDampTime, Time.deltaTime);
			if (useCrouchLayer)
			{
				// Eases toward 1 when crouched and 0 otherwise. At 60 fps the step factor is about
				// 0.33 per frame, and the result weights Animator layer 1.
				crouchValue = Mathf.SmoothStep(crouchValue, (!crouch) ? 0f : 1f, 20f * Time.deltaTime);
				avatar.SetLayerWeight(1, crouchValue);
			}
		}
	}

	/// <summary>
	/// Skipped when the motor is missing or not controllable, during a damage reaction, or after
	/// death. In the air the turn rate is scaled by air over ground acceleration: 180 degrees per
	/// second with 10 over 30 gives 60.
	/// </summary>
	public virtual void UpdateFacingDirection()
	{
		if (cm == null || !cm.canControl || aiDamage.noRepeat || cd.isDead)
		{
			return;
		}
		if (!(facingDirection.sqrMagnitude <= 0.01f))
		{
			float max = ((!cm.grounded) ? (aiMovement.maxRotationSpeed * cm.movement.maxAirAcceleration / cm.movement.maxGroundAcceleration) : aiMovement.maxRotationSpeed);
			Vector3 direction = ConstantSlerp(t.forward, facingDirection, max * Time.deltaTime);
			// Removing the up component keeps the character upright when facingDirection has a
			// vertical part.
			direction = ProjectOntoPlane(direction, t.up);
			t.rotation = Quaternion.LookRotation(direction, t.up);
		}
	}

	public virtual Vector3 ProjectOntoPlane(Vector3 v, Vector3 normal)
	{
		// Subtracts the part of v along normal.
		return v - Vector3.Project(v, normal);
	}

	/// <summary>
	/// Turns by at most angle degrees. If the target is 30 degrees away and the step is 6, the
	/// fraction is 0.2; a step beyond the gap caps at 1.
	/// </summary>
	public virtual Vector3 ConstantSlerp(Vector3 from, Vector3 to, float angle)
	{
		float fraction = Mathf.Min(1f, angle / Vector3.Angle(from, to));
		return Vector3.Slerp(from, to, fraction);
	}

	/// <summary>
	/// If the idle played on its own layer (spine mask or no-locomotion layer 1), stopping it
	/// reveals the lower layers. Otherwise it had replaced locomotion, so locomotion is crossfaded
	/// back when grounded.
	/// </summary>
	public virtual void StopIdle()
	{
		if (waiting)
		{
			if (a != null)
			{
				if (aiIdle.idleAnimSpine != null || aiNoLocomotion.hasNoLocomotion)
				{
					a.Stop(aiIdle.waitingAnimation.name);
				}
				else
				{
					if (grounded)
					{
						a.CrossFade(aiAnims[weaponIndex].locomotionAnim, 0.3f);
					}
				}
			}
			else
			{
				if (avatar != null)
				{
					avatar.SetBool("idle", false);
				}
			}
			if (aiIdle.idleSounds.Length != 0)
			{
				au.Stop();
			}
		}
		// This runs even when not waiting, which is how Update's per-frame calls keep postponing
		// the next idle.
		aiIdle.idleTimer = Time.time;
		waiting = false;
	}

	public virtual void ReachedEndOfPath(bool reached)
	{
		reachedEndOfPath = reached;
	}

	/// <summary>
	/// Speeds at or below minMovementSpeed stop the motor. In deep water or underwater the speed is
	/// scaled: 4 with waterMultiplier 0.5 gives 2. &amp;&amp; binds tighter than ||, so underWater
	/// alone is enough.
	/// </summary>
	public virtual void SetSpeed(float speed)
	{
		if (cm != null)
		{
			if (!(speed > aiMovement.minMovementSpeed))
			{
				cm.movement.maxForwardSpeed = 0;
				cm.inputMoveDirection = Vector3.zero;
			}
			else
			{
				if (null != cd.waterScript && cd.waterScript.waterDepth > aiMovement.depthToReduceSpeed || cd.underWater)
				{
					cm.movement.maxForwardSpeed = speed * aiMovement.waterMultiplier;
				}
				else
				{
					cm.movement.maxForwardSpeed = speed;
				}
			}
		}
	}

	/// <summary>
	/// Longer vectors are normalized; shorter ones keep their length.
	/// </summary>
	public virtual void RotateTowards(Vector3 direction)
	{
		facingDirection = direction;
		if (!(facingDirection.magnitude <= 1f))
		{
			facingDirection = facingDirection.normalized;
		}
	}

	/// <summary>
	/// Movement always uses the character's own forward axis; the turn toward direction comes from
	/// facingDirection. With minMovementSpeed above 0, speed is scaled by the cosine of the heading
	/// error: 0.5 at 60 degrees and 0 behind. Scaling applies to the current limit, so repeated
	/// calls without SetSpeed compound it.
	/// </summary>
	public virtual void MoveTowards(Vector3 direction)
	{
		if (!aiDamage.noRepeat && !cd.isDead)
		{
			facingDirection = direction;
			if (!(facingDirection.magnitude <= 1f))
			{
				facingDirection = facingDirection.normalized;
			}
			if (aiMovement.minMovementSpeed > 0)
			{
				Vector3 forward = t.TransformDirection(Vector3.forward);
				float speedFactor = Vector3.Dot(forward, direction.normalized);
				speedFactor = Mathf.Clamp01(speedFactor);
				cm.movement.maxForwardSpeed = cm.movement.maxForwardSpeed * speedFactor;
			}
			Vector3 moveDirection = Vector3.forward;
			if (!(moveDirection.magnitude <= 1f))
			{
				moveDirection = moveDirection.normalized;
			}
			if (!(cm.movement.maxForwardSpeed > aiMovement.minMovementSpeed))
			{
				cm.inputMoveDirection = Vector3.zero;
			}
			else
			{
				cm.inputMoveDirection = t.TransformDirection(moveDirection);
			}
		}
	}

	/// <summary>
	/// Pushes the motor along the character's local backward axis, leaving the facing unchanged.
	/// </summary>
	public virtual void MoveBackwards(Vector3 direction)
	{
		if (!aiDamage.noRepeat && !cd.isDead)
		{
			Vector3 moveDirection = -Vector3.forward;
			if (!(moveDirection.magnitude <= 1f))
			{
				moveDirection = moveDirection.normalized;
			}
			cm.inputMoveDirection = t.TransformDirection(moveDirection);
		}
	}

	/// <summary>
	/// Keeps busy set for reloadTime. The legacy path plays the "reload" copy registered in Start
	/// only when it exists; the Animator path toggles "reload".
	/// </summary>
	public virtual IEnumerator Reloading(float reloadTime)
	{
		busy = true;
		if (a != null)
		{
			if (null != a["reload" + weaponIndex])
			{
				a.CrossFade("reload" + weaponIndex, 0.3f);
			}
		}
		else
		{
			if (avatar != null)
			{
				avatar.SetBool("reload", true);
			}
		}
		yield return new WaitForSeconds(reloadTime);
		if (a != null)
		{
			if (null != a["reload" + weaponIndex])
			{
				a.Stop("reload" + weaponIndex);
			}
		}
		else
		{
			if (avatar != null)
			{
				avatar.SetBool("reload", false);
			}
		}
		busy = false;
	}

	public virtual IEnumerator PlayDamageAnim(DamageInfo damageInfo)
	{
		if (cd != null)
		{
			// Exits when already reacting while alive, when alive with no impact set, or when dead
			// with no death set.
			if (cd.hitPoints > 0 && aiDamage.noRepeat || ((cd.hitPoints > 0 && aiDamage.impactFront.Length == 0 && aiDamage.impactHeavyFront.Length == 0) || (cd.hitPoints <= 0 && aiDamage.deathFront.Length == 0)))
			{
				yield break;
			}
			// Heavy clips are used for heavy damage when a heavy set exists, or whenever only the
			// heavy set exists.
			bool heavy = damageInfo.heavyDamage && aiDamage.impactHeavyFront.Length != 0 || (aiDamage.impactFront.Length == 0 && aiDamage.impactHeavyFront.Length != 0);
			aiDamage.noRepeat = true;
			busy = true;
			StopIdle();
			// The reversed damage direction is flattened to the ground plane. The controller is
			// nudged along the damage direction by impactForce.
			Vector3 hitDirection = -damageInfo.direction;
			hitDirection.y = 0f;
			hitDirection = hitDirection.normalized;
			controller.Move(controller.velocity * Time.deltaTime - hitDirection * aiDamage.impactForce);
			hitDirection = t.InverseTransformDirection(hitDirection);
			if (cd.hitPoints <= 0 || aiDamage.stopOnImpact)
			{
				cm.canControl = false;
			}
			// The larger local axis picks the set. For example, local (0.3, 0, -0.9) has |z|
			// greater than |x| and negative z, so it picks the back clips and a damage parameter
			// of 1; 0, 2 and 3 are front, left and right.
			if (!(Mathf.Abs(hitDirection.z) < Mathf.Abs(hitDirection.x)))
			{
				if (hitDirection.z > 0)
				{
					if (avatar != null)
					{
						avatar.SetFloat("damage", 0f);
					}
					if (cd.hitPoints > 0)
					{
						aiDamage.damageAnimation = (!heavy) ? aiDamage.impactFront[UnityEngine.Random.Range(0, aiDamage.impactFront.Length)] : aiDamage.impactHeavyFront[UnityEngine.Random.Range(0, aiDamage.impactHeavyFront.Length)];
					}
					else if (aiDamage.deathFront.Length != 0)
					{
						aiDamage.damageAnimation = aiDamage.deathFront[UnityEngine.Random.Range(0, aiDamage.deathFront.Length)];
					}
				}
				else
				{
					if (avatar != null)
					{
						avatar.SetFloat("damage", 1f);
					}
					if (cd.hitPoints > 0)
					{
						aiDamage.damageAnimation = ((!heavy) ? aiDamage.impactBack[UnityEngine.Random.Range(0, aiDamage.impactBack.Length)] : aiDamage.impactHeavyBack[UnityEngine.Random.Range(0, aiDamage.impactHeavyBack.Length)]);
					}
					else if (aiDamage.deathFront.Length != 0)
					{
						aiDamage.damageAnimation = aiDamage.deathBack[UnityEngine.Random.Range(0, aiDamage.deathBack.Length)];
					}
				}
			}
			else
			{
				if (hitDirection.x < 0)
				{
					if (avatar != null)
					{
						avatar.SetFloat("damage", 2f);
					}
					if (cd.hitPoints > 0)
					{
						aiDamage.damageAnimation = ((!heavy) ? aiDamage.impactLeft[UnityEngine.Random.Range(0, aiDamage.impactLeft.Length)] : aiDamage.impactHeavyLeft[UnityEngine.Random.Range(0, aiDamage.impactHeavyLeft.Length)]);
					}
					else if (aiDamage.deathFront.Length != 0)
					{
						aiDamage.damageAnimation = aiDamage.deathLeft[UnityEngine.Random.Range(0, aiDamage.deathLeft.Length)];
					}
				}
				else
				{
					if (avatar != null)
					{
						avatar.SetFloat("damage", 3f);
					}
					if (cd.hitPoints > 0)
					{
						aiDamage.damageAnimation = ((!heavy) ? aiDamage.impactRight[UnityEngine.Random.Range(0, aiDamage.impactRight.Length)] : aiDamage.impactHeavyRight[UnityEngine.Random.Range(0, aiDamage.impactHeavyRight.Length)]);
					}
					else if (aiDamage.deathFront.Length != 0)
					{
						aiDamage.damageAnimation = aiDamage.deathRight[UnityEngine.Random.Range(0, aiDamage.deathRight.Length)];
					}
				}
			}
			// A death sets deathTime to the death clip's length; a survived hit sets it to 0.
			cd.deathTime = ((cd.hitPoints > 0) ? 0f : aiDamage.damageAnimation.length);
			if (a != null)
			{
				AnimationState animationState = a[aiDamage.damageAnimation.name];
				animationState.time = 0f;
				animationState.wrapMode = WrapMode.ClampForever;
				a.CrossFade(aiDamage.damageAnimation.name, 0.1f);
			}
			else
			{
				if (cd.hitPoints > 0)
				{
					avatar.SetTrigger((!heavy) ? "medDamageTrigger" : "heavyDamageTrigger");
				}
				else
				{
					avatar.SetBool("death", true);
				}
			}
			// After a death nothing is reset here, so noRepeat and busy stay true until IsDead
			// runs.
			yield return new WaitForSeconds(aiDamage.damageAnimation.length);
			if (cd.hitPoints > 0)
			{
				if (a != null)
				{
					if (aiNoLocomotion.hasNoLocomotion)
					{
						a.Stop(aiDamage.damageAnimation.name);
					}
					else
					{
						if (grounded)
						{
							a.CrossFade(aiAnims[weaponIndex].locomotionAnim, 0.1f);
						}
					}
				}
				if (aiDamage.stopOnImpact)
				{
					cm.canControl = true;
				}
				busy = false;
				aiDamage.noRepeat = false;
			}
		}
	}

	/// <summary>
	/// Resets aiming, busy, crouch, idle and damage state and restores motor control. It is called
	/// from OnEnable. Clearing grounded when jumping is enabled makes the next grounded frame run
	/// the landing reset.
	/// </summary>
	public virtual void IsDead()
	{
		aim = false;
		busy = false;
		crouch = false;
		aiDamage.noRepeat = false;
		if (aiJumping.doJumping)
		{
			grounded = false;
		}
		StopIdle();
		if (null != cm)
		{
			cm.canControl = true;
			BroadcastMessage("WeaponChanged", SendMessageOptions.DontRequireReceiver);
		}
		if (a != null)
		{
			if (hasWeapon)
			{
				// These are the per-weapon copy names created in Start.
				a.Stop("aiming" + weaponIndex);
				a.Stop("shoot" + weaponIndex);
				a.Stop("reload" + weaponIndex);
			}
			if (aiDamage.damageAnimation != null)
			{
				a.Stop(aiDamage.damageAnimation.name);
			}
			if (!aiNoLocomotion.hasNoLocomotion)
			{
				a.Play(aiAnims[weaponIndex].locomotionAnim);
			}
		}
		else
		{
			if (avatar != null)
			{
				avatar.SetBool("jump", false);
				avatar.SetBool("death", false);
			}
		}
	}
}

/*
 * Drives an animal character's behaviour: it patrols waypoints, notices opponents, flees, hides,
 * follows the player or attacks, and maps the resulting motion onto legacy Animation clips or an
 * Animator. Start caches components and prepares clips, and OnEnable resets state through IsDead
 * and starts FindPlayer, which launches the Patrol coroutine and the step-sound loop. Patrol hands
 * control to one nested coroutine at a time (StopAttack, Flee, AttackPlayer, GoTogether, Idle)
 * with yield return StartCoroutine, and resumes when that one ends. The coroutines only set a
 * speed limit, a move input and facingDirection through SetSpeed, FindPath and MoveTowards; each
 * Update then turns the animal and plays jump, idle and movement animations. Public methods such
 * as Danger, DangerEnemy, SetEnemy and DamageEnemy change the flags that the coroutines poll each
 * frame, and SendEnemy calls the last two on nearby allies.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Only the CharacterController is required here; CharacterMotor, CharacterDamage, LegAnimator,
/// AudioSource and the rest are fetched with GetComponent in Start and used by most methods without
/// a null check.
/// </summary>
[AddComponentMenu("Shooter Engine/Enemy/Animal AI")]
[RequireComponent (typeof(CharacterController))]
[Serializable]

public class AnimalAI : MonoBehaviour 
{
	// -----------------------------------------------------------
	// Class Members
	// -----------------------------------------------------------

	[HideInInspector]
	public Transform target;
	/// <summary>
	/// Set when the target is seen in Patrol or AttackPlayer, and cleared when the target is lost,
	/// in Idle, Flee, StopAttack and OnDisable; while it is true Update keeps the idle animation
	/// from starting.
	/// </summary>
	[HideInInspector]
	public bool wasDetected;
	/// <summary>
	/// Used only by friendly animals: once set, Patrol re-enters GoTogether without a new
	/// line-of-sight check, until GoTogether clears it because the player is too far away or gone,
	/// or IsDead resets it.
	/// </summary>
	[HideInInspector]
	public bool playerDetected;
	/// <summary>
	/// Set by Shoot together with strike; it feeds the Animator "fire" parameter and blocks impact
	/// reactions in PlayDamageAnim. With jumpWhenAttack, Shoot leaves both set, and AttackPlayer or
	/// Patrol clears them once the target is out of jumpRange, unseen or gone.
	/// </summary>
	[HideInInspector]
	public bool attack;
	[HideInInspector]
	public bool strike;
	/// <summary>
	/// Set by Danger. While it holds, Patrol runs StopAttack and PickNextWaypoint chooses the
	/// nearest waypoint above the water level from every waypoint; StopAttack clears it again only
	/// when the animal is not underwater.
	/// </summary>
	[HideInInspector]
	public bool danger;
	/// <summary>
	/// True while a damage reaction plays in PlayDamageAnim; Shoot and PlaySounds do nothing while
	/// it holds, and a running Shoot stops early.
	/// </summary>
	[HideInInspector]
	public bool busy;
	/// <summary>
	/// Horizontal direction of at most unit length that UpdateFacingDirection turns toward every
	/// frame. MoveTowards and RotateTowards write it; MoveBackwards does not, so backing away keeps
	/// the last facing.
	/// </summary>
	[HideInInspector]
	public Vector3 facingDirection;

	private Transform t;
	private Animation a;
	private Animator avatar;
	private CharacterController controller;
	private CharacterMotor cm;
	private CharacterDamage cd;
	private UnityEngine.AI.NavMeshAgent agent;
	private HeadLookController headLookControl;
	private LegAnimator la;
	private AudioSource au;
	/// <summary>
	/// Keeps the player-detection sound in GoTogether to a single play; it is cleared only when
	/// GoTogether gives up on the player.
	/// </summary>
	private bool playerDetection;
	/// <summary>
	/// Set by SetEnemy or ForceEnemy when another source names the target; Patrol and AttackPlayer
	/// then pursue that target even without line of sight, until the target is lost or a retreat
	/// ends the attack.
	/// </summary>
	private bool wasReceived;
	/// <summary>
	/// Taken from lookFrom's tag in Start. It flips which tags count as opponents in FindClosest
	/// and as allies in SendEnemy, and it makes the player and "Friend" objects something to follow
	/// or flee rather than attack.
	/// </summary>
	private bool friendly;
	/// <summary>
	/// This component's own ground state, separate from the CharacterMotor's. Comparing the two
	/// each frame is how Update detects take-off and landing; Start and IsDead set it false when
	/// jumping is on, so the first contact with the ground runs the landing branch.
	/// </summary>
	private bool grounded = true;
	/// <summary>
	/// True while an idle clip is playing; StopIdle clears it.
	/// </summary>
	private bool waiting;
	/// <summary>
	/// Part of the follow rule in GoTogether: it becomes true once the animal has come within
	/// minDistanceToPlayer, and false again when the player is farther than maxDistanceToPlayer.
	/// </summary>
	private bool reached;
	private bool retreat;
	private bool playing;
	/// <summary>
	/// The opponent that a DangerEnemy message named. While it is set, Patrol runs StopAttack and
	/// PickNextWaypoint prefers waypoints lying away from it.
	/// </summary>
	private Transform dangerEnemy;
	private AutoWayPoint curWayPoint;
	private AutoWayPoint prevWayPoint;
	/// <summary>
	/// Next point toward the goal when A* pathfinding is used; it changes only through
	/// CurrentWaypoint, and IsDead resets it to the current position.
	/// </summary>
	private Vector3 currentWaypoint;
	private Vector3 initialPosition;
	/// <summary>
	/// Last destination handed to the pathfinder; FindPath compares it with the new destination to
	/// decide whether to ask for a path sooner.
	/// </summary>
	private Vector3 oldDestination;
	private Vector3 localVelocity;
	private float velocityMagnitude;
	private float speedDampTime = 0.2f;
	private float randomJumping;
	private float randomAttack;
	private float randomWaiting;
	private float patrolPauseTime = 10f;
	private float attackSpeed;
	private float intuitiveSearchTime = 4f;
	/// <summary>
	/// The -1 start value lets the first path request in FindPath go through at once. The sound and
	/// attack timers below start at -1 for the same reason.
	/// </summary>
	private float repathTimer = -1f;
	private float stopTimeout;
	private float panicTimer = -1f;
	private float panicRepathTimer = -1f;
	private float barkTimer = -1f;
	private float growlTimer = -1f;
	private float attackTimer = -1f;
	/// <summary>
	/// Written by ReachedEndOfPath; SearchPlayer stops the animal in place when it is true and A*
	/// pathfinding is in use.
	/// </summary>
	private bool reachedEndOfPath;
	private AnimationClip attackAnimation;
	/// <summary>
	/// Holds lookFrom's tag as it was in Start, so that IsDead can restore it after PlayDamageAnim
	/// has retagged a dead animal "Flesh".
	/// </summary>
	private string lookFromTag = "Enemy";
	/// <summary>
	/// The AudioSource volume as it was in Start. Every sound is played relative to it because
	/// PlayStepSounds overwrites the source's own volume.
	/// </summary>
	private float vol;

	// -----------------------------------------------------------
	// Class Public Properties
	// -----------------------------------------------------------

	public AnimalMovement animalMovement = new AnimalMovement();

	/// <summary>
	/// Clip that jumps, idles, attacks and damage reactions cross-fade back to when a LegAnimator
	/// drives the legs, that is when hasNoLocomotion is false.
	/// </summary>
	public string locomotionAnim = "locomotion";
	public AnimalNoLocomotion animalNoLocomotion = new AnimalNoLocomotion();

	/// <summary>
	/// With attackAnimSpine set, Start makes a copy of each attack clip named with an "UpperBody"
	/// suffix and mixed only from that bone down; Shoot then plays the copy, so the legs keep their
	/// movement animation.
	/// </summary>
	public bool useAttackAnim;
	public AnimationClip[] attackAnim;
	public Transform attackAnimSpine;

	/// <summary>
	/// Inside jumpRange the animal turns on the spot when this is true, and keeps moving onto the
	/// target when it is false.
	/// </summary>
	public bool stopWhenAttack;
	public bool jumpWhenAttack = true;
	/// <summary>
	/// Lets Shoot stop an attack clip once the target has moved out of jumpRange; see the timing
	/// rule in Shoot.
	/// </summary>
	public bool stopAttackOnDist;
	/// <summary>
	/// Makes AttackPlayer chase a point ahead of a target that has a CharacterMotor instead of the
	/// target itself.
	/// </summary>
	public bool usePredictedPos;
	public AnimalJumping animalJumping = new AnimalJumping();

	/// <summary>
	/// Largest distance at which CanSeeTarget is asked to see opponents, and the radius SendEnemy
	/// uses to reach allies.
	/// </summary>
	public float sightRange = 40f;
	public bool canOpenDoors;
	public bool receiveEnemies;
	/// <summary>
	/// Chance from 0 to 1, clamped, that a detection leads to Flee instead of AttackPlayer;
	/// DangerEnemy uses the same chance when a friendly animal is warned about the player.
	/// </summary>
	public float fleeProbability;
	public float minFleeTime = 15f;
	public float fleeDistance = 5f;
	/// <summary>
	/// Beyond this distance a detected target is approached at walking speed; inside it the animal
	/// runs, or follows chaseMode.
	/// </summary>
	public float attackRange = 20f;
	public float attackAngle = 10f;
	/// <summary>
	/// Distance at which attacks and retreats take place instead of chasing.
	/// </summary>
	public float jumpRange = 2.5f;
	public float retreatProbability;
	public bool retreatBackwards = true;
	public float retreatDistance = 3f;
	/// <summary>
	/// Makes the animal attack only from beyond jumpRange, when the bark timer allows, and always
	/// retreat when close instead of attacking.
	/// </summary>
	public bool onlyRetreat;
	/// <summary>
	/// Inside attackRange this switches between walking and running based on how the target faces
	/// and moves; see AttackPlayer.
	/// </summary>
	public bool chaseMode;
	/// <summary>
	/// Random range in seconds for SearchPlayer when it searches for the current target.
	/// </summary>
	public float searchTimeMin = 30f;
	public float searchTimeMax = 60f;

	/// <summary>
	/// Group name passed to LevelStatus.FindClosest when the nearest waypoint is looked up.
	/// </summary>
	public string waypointsGroupName = "Shared";
	public float pickNextWaypointDistance = 2f;
	/// <summary>
	/// GoTogether stops inside minDistanceToPlayer, starts following again beyond
	/// maxDistanceToPlayer and gives up beyond playerLostDistance.
	/// </summary>
	public float minDistanceToPlayer = 5f;
	public float maxDistanceToPlayer = 15f;
	public float playerLostDistance = 50f;

	/// <summary>
	/// Origin of every sight line; its tag ("Enemy" or "Friend") decides friendly in Start, so it
	/// must be assigned.
	/// </summary>
	public Transform lookFrom;
	/// <summary>
	/// The default of -1 selects every layer for the sight linecast and for the SendEnemy overlap
	/// sphere.
	/// </summary>
	public LayerMask lookFromLayerMask = -1;

	public AnimalIdle animalIdle = new AnimalIdle();
	public AnimalDamage animalDamage = new AnimalDamage();

	public AudioClip[] walkSounds;
	public AudioClip[] runSounds;

	public AudioClip[] playerDetectionSound;

	public AudioClip[] panicSound;
	/// <summary>
	/// Each sound interval here is multiplied by a random factor between 0.75 and 1.25 when the
	/// next play time is set.
	/// </summary>
	public float panicInterval = 6f;
	public float panicRepathInterval = 1f;

	public AudioClip[] barkSound;
	public float barkInterval = 3f;

	public AudioClip[] growlSound;
	public float growlInterval = 6f;

	public AudioClip[] attackSound;
	public float attackInterval = 1f;

	/// <summary>
	/// Used only by GridProjection, as the mask for its downward raycast.
	/// </summary>
	public LayerMask gridProjectionMask;
	public AnimalPathType usePathfinding = AnimalPathType.None;
	/// <summary>
	/// Base time in seconds between path requests in FindPath, also multiplied by a random factor
	/// between 0.75 and 1.25.
	/// </summary>
	public float repathRate = 1f;

	// -----------------------------------------------------------
	// Function	: Start
	// Description	: initialize animations and ai
	// -----------------------------------------------------------
	public virtual void  Start () 
	{
		// Start keeps the spawn point as the place Patrol returns to when no waypoint is found.
		t = transform;
		initialPosition = t.position;
		oldDestination = initialPosition;

		// Only the "Enemy" and "Friend" tags are checked; any other tag leaves friendly at its
		// default of false.
		if(lookFrom.CompareTag("Enemy"))
			friendly = false;
		else if(lookFrom.CompareTag("Friend"))
			friendly = true;

		lookFromTag = lookFrom.tag;

		a = GetComponentInChildren<Animation>();
		avatar = GetComponentInChildren<Animator>();
		controller = GetComponent<CharacterController>();
		cm = GetComponent<CharacterMotor>();
		cd = GetComponent<CharacterDamage>();
		agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
		// The agent only plans paths and never moves or turns the transform; Update copies the
		// real position back into agent.nextPosition every frame, and movement goes through the
		// CharacterMotor.
		if(agent != null)
		{
			agent.updatePosition = false;
			agent.updateRotation = false;
			agent.updateUpAxis = false;
		}
		headLookControl = GetComponent<HeadLookController>();

		// Models without a LegAnimator get their foot bones from AnimalNoLocomotion, which Update
		// also uses when it broadcasts FootPrint.
		if(animalNoLocomotion.hasNoLocomotion && cd.footprintsScript != null)
		{
			cd.footprintsScript.leftFoot = animalNoLocomotion.leftFoot;
			cd.footprintsScript.rightFoot = animalNoLocomotion.rightFoot;
			cd.footprintsScript.alternative = false;
		}

		au = GetComponent<AudioSource>();
		if(au != null)
		{
			au.loop = false;
			vol = au.volume;
		}

		// If a friendly animal already sees the player within minDistanceToPlayer, playerDetection
		// is set so that GoTogether does not play the detection sound on the first approach.
		if(friendly)
		{
			if(CanSeeTarget(LevelStatus.player.playerTransform, minDistanceToPlayer))
				playerDetection = true;
		}

		if(a != null)
		{
			// The clip names made here must match the lookups in Shoot: the "UpperBody" copy when
			// attackAnimSpine is set, otherwise the clip's own name. The copy plays once, and
			// layer 2 puts it above the walk and run clips.
			if(attackAnim.Length != 0 && useAttackAnim)
			{
				foreach(AnimationClip attackClip in attackAnim)
				{
					if(attackAnimSpine != null)
					{
						a.AddClip(a[attackClip.name].clip, attackClip.name + "UpperBody");
						a[attackClip.name + "UpperBody"].AddMixingTransform(attackAnimSpine);
					}

					a[attackAnimSpine != null ? attackClip.name + "UpperBody" : attackClip.name].wrapMode = WrapMode.Once;
					if(animalNoLocomotion.hasNoLocomotion)
						a[attackAnimSpine != null ? attackClip.name + "UpperBody" : attackClip.name].layer = 2;
				}
			}
		}

		// Jumping is enabled only when jump clips exist. doJumping gates the whole jump branch in
		// Update, and grounded starts false so that the first ground contact counts as a landing.
		if(animalJumping.jumpAnim.Length != 0)
		{
			if(a != null)
			{
				foreach(AnimationClip jumpClip in animalJumping.jumpAnim)
				{	
					a[jumpClip.name].wrapMode = WrapMode.ClampForever;
					if(animalNoLocomotion.hasNoLocomotion)
						a[jumpClip.name].layer = 1;
				}
			}
			animalJumping.doJumping = true;
			grounded = false;
		}

		// With idleAnimSpine set, each idle clip is copied as "idleAnimation" plus its index,
		// masked to the spine and put on layer 2; Update builds the same name from the random
		// index.
		if(animalIdle.idleAnim.Length != 0)
		{
			if(a != null)
			{
				for(int n = 0;n < animalIdle.idleAnim.Length;n++)
				{
					if(animalIdle.idleAnim[n] != null)
					{
						if(animalIdle.idleAnimSpine != null)
						{
							a.AddClip(animalIdle.idleAnim[n], "idleAnimation" + n);
							a["idleAnimation" + n].AddMixingTransform(animalIdle.idleAnimSpine);
							a["idleAnimation" + n].layer = 2;
						}
						else if(animalNoLocomotion.hasNoLocomotion)
							a[animalIdle.idleAnim[n].name].layer = 1;
					}
				}
			}
			animalIdle.doWaiting = true;
		}

		// Each directional set is used only when back, left and right all have clips. Otherwise
		// its front array is emptied, and from then on the front array's length alone tells
		// whether the set is in use.
		if(animalDamage.impactBack.Length == 0 || animalDamage.impactLeft.Length == 0 || animalDamage.impactRight.Length == 0)
			animalDamage.impactFront = new AnimationClip[0];
		if(animalDamage.impactHeavyBack.Length == 0 || animalDamage.impactHeavyLeft.Length == 0 || animalDamage.impactHeavyRight.Length == 0)
			animalDamage.impactHeavyFront = new AnimationClip[0];
		if(animalDamage.deathBack.Length == 0 || animalDamage.deathLeft.Length == 0 || animalDamage.deathRight.Length == 0)
			animalDamage.deathFront = new AnimationClip[0];

		if(a != null)
		{
			if(animalDamage.impactFront.Length != 0)
			{
				SetupAnimations(animalDamage.impactFront, false);
				SetupAnimations(animalDamage.impactBack, false);
				SetupAnimations(animalDamage.impactLeft, false);
				SetupAnimations(animalDamage.impactRight, false);
			}
			if(animalDamage.impactHeavyFront.Length != 0)
			{
				SetupAnimations(animalDamage.impactHeavyFront, false);
				SetupAnimations(animalDamage.impactHeavyBack, false);
				SetupAnimations(animalDamage.impactHeavyLeft, false);
				SetupAnimations(animalDamage.impactHeavyRight, false);
			}
			if(animalDamage.deathFront.Length != 0)
			{
				SetupAnimations(animalDamage.deathFront, false);
				SetupAnimations(animalDamage.deathBack, false);
				SetupAnimations(animalDamage.deathLeft, false);
				SetupAnimations(animalDamage.deathRight, false);
			}

			// Animation clips start only when this script calls them. Without hasNoLocomotion the
			// LegAnimator is started and drives walking.
			a.playAutomatically = false;
			if(animalNoLocomotion.hasNoLocomotion)
			{
				if(animalNoLocomotion.standingAnim != null)
					a[animalNoLocomotion.standingAnim.name].wrapMode = WrapMode.Loop;
				if(animalNoLocomotion.walkAnim != null)
					a[animalNoLocomotion.walkAnim.name].wrapMode = WrapMode.Loop;
				if(animalNoLocomotion.runAnim != null)
					a[animalNoLocomotion.runAnim.name].wrapMode = WrapMode.Loop;
			}
			else
			{
				la = GetComponent<LegAnimator>();
				la.startAutomatically = true;
			}
		}
	}

	// -----------------------------------------------------------
	// Function	: SetupAnimations
	// Description	: additional initialization of animation
	// -----------------------------------------------------------
	public virtual void  SetupAnimations ( AnimationClip[] damageAnimations ,   bool additive )
	{
		// ClampForever holds the last frame, so an impact or death pose stays until something
		// cross-fades away from it; layer 100 puts these clips above every movement and idle
		// layer.
		foreach(AnimationClip clip in damageAnimations)
		{
			a[clip.name].wrapMode = WrapMode.ClampForever;
			if(additive)
				a[clip.name].blendMode = AnimationBlendMode.Additive;
			if(animalNoLocomotion.hasNoLocomotion)
				a[clip.name].layer = 100;
		}
	}

	// -----------------------------------------------------------
	// Function	: OnEnable
	// Description	: execute the find player coroutine
	// -----------------------------------------------------------
	public virtual void  OnEnable ()
	{
		// IsDead resets attack, danger, idle and animation state, so a component that is enabled
		// again does not carry flags from its last run.
		IsDead();
		StartCoroutine(FindPlayer());
	}

	// -----------------------------------------------------------
	// Function	: OnDisable
	// Description	: reset the detected state and stop the coroutines
	// -----------------------------------------------------------
	public virtual void  OnDisable ()
	{
		wasDetected = false;
		// This stops Patrol, any nested behaviour and the step-sound loop together; OnEnable
		// starts them again through FindPlayer.
		StopAllCoroutines();
	}
	
	// -----------------------------------------------------------
	// Function	: FindPlayer
	// Description	: start patrolling and step sounds
	// -----------------------------------------------------------
	public virtual IEnumerator  FindPlayer ()
	{
		// wait until controller is initialized
		if(controller == null)
			yield return controller != null;

		// Patrol is the only root behaviour loop; every other behaviour coroutine runs nested
		// inside it.
		StartCoroutine(Patrol());

		// Step sounds run only when both walk and run clips are supplied, because PlayStepSounds
		// picks from either array.
		if(walkSounds.Length != 0 && runSounds.Length != 0)
			StartCoroutine(PlayStepSounds());
	}

	// -----------------------------------------------------------
	// Function	: Update
	// Description	: update animations state based on ai
	// -----------------------------------------------------------
	public virtual void  Update ()
	{
		UpdateFacingDirection();
		// Cached once per frame; the idle, movement-animation and step-sound code all read it.
		velocityMagnitude = controller.velocity.magnitude;

		// Keeps the agent's internal position on the real transform, since updatePosition is off.
		if(agent != null)
			agent.nextPosition = t.position;

		// draw when -AStar is turned on
		if(usePathfinding == AnimalPathType.AStar)
			Debug.DrawLine(t.position, currentWaypoint, Color.blue);

		if(target != null && target.gameObject.activeInHierarchy)
		{
			Debug.DrawLine(t.position, target.position, Color.red);
			Debug.DrawRay(target.position,  Vector3.up * 10, Color.red);
		}
		// -----------------------------------------------------------
		//  Jumping
		// -----------------------------------------------------------
		if(animalJumping.doJumping)
		{
			// An attack sets inputJump (jumpWhenAttack), and CharacterMotor clears it after the take-off.
			// Here the take-off height is stored so the landing branch can measure the fall.
			if(cm.inputJump)
			{
				// Random jump clip: the legacy path plays it from jumpTimeStart, and the Animator
				// path passes the index as the "jumping" float.
				grounded = false;
				animalJumping.jump = true;
				animalJumping.startingHeight = t.position.y;

				int jumpIndex = UnityEngine.Random.Range(0, animalJumping.jumpAnim.Length);
				if(a != null)
				{
					animalJumping.jumpingAnimation = animalJumping.jumpAnim[jumpIndex];
					a.CrossFade(animalJumping.jumpingAnimation.name, 0.1f);
					a[animalJumping.jumpingAnimation.name].time = animalJumping.jumpTimeStart;
					a[animalJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
				}
				else
				{
					randomJumping = jumpIndex;
					avatar.SetBool("jump", true);
				}
			}
			else if(grounded && !cm.grounded)
			{
				animalJumping.startingHeight = t.position.y;
				grounded = false;
			}
			else if(!grounded && cm.grounded)
			{
				// Fall damage applies only when the fall lasted longer than fallTimeThreshold.
				// Example: a drop from a height of 10 to 4 is 6; with injuredHeight 5 and
				// deadHeight 8 the animal takes half its maximum hit points, and a drop of 8 or
				// more takes all of them.
				if(animalJumping.fallingTimer > animalJumping.fallTimeThreshold)
				{
					if(animalJumping.landingSound != null && !cd.inWater && !cd.underWater)
						au.PlayOneShot(animalJumping.landingSound, vol);
					if(animalJumping.fallingDamage && !cd.underWater)
					{
						if(Mathf.Abs(animalJumping.startingHeight - t.position.y) >= animalJumping.deadHeight)
							BroadcastMessage("ApplyDamage", new DamageInfo(cd.maximumHitPoints, Vector3.zero, DamageType.Fall, false, null));
						else if(Mathf.Abs(animalJumping.startingHeight - t.position.y) >= animalJumping.injuredHeight)
							BroadcastMessage("ApplyDamage", new DamageInfo(cd.maximumHitPoints * 0.5f, controller.velocity, DamageType.Fall, false, null));
					}
				}

				// The jump or fall animation is ended only after a real jump or a long fall, so a
				// short step down does not interrupt the current clip.
				if(animalJumping.jump || (!animalJumping.jump && animalJumping.fallingTimer > animalJumping.fallTimeThreshold))
				{
					if(a != null)
					{
						if(!animalNoLocomotion.hasNoLocomotion)
							a.CrossFade(locomotionAnim, 0.1f);
						else
							a.Stop(animalJumping.jumpingAnimation.name);
					}
					else
					{
						avatar.SetBool("jump", false);
					}
				}
				animalJumping.fallingTimer = 0;
				animalJumping.jump = false;
				grounded = true;
			}
			else if(!grounded && animalJumping.fallingTimer < animalJumping.fallTimeThreshold)
			{
				// The falling timer counts up only until the threshold; reaching it without a jump
				// means a real fall, and a random jump clip is then started as the fall animation.
				animalJumping.fallingTimer += Time.deltaTime;
				if(animalJumping.fallingTimer >= animalJumping.fallTimeThreshold && !animalJumping.jump)
				{	
					int jumpIndex = UnityEngine.Random.Range(0, animalJumping.jumpAnim.Length);
					if(a != null)
					{
						animalJumping.jumpingAnimation = animalJumping.jumpAnim[jumpIndex];
						a.CrossFade(animalJumping.jumpingAnimation.name, 0.2f);
						a[animalJumping.jumpingAnimation.name].time = animalJumping.jumpTimeStart;
						a[animalJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
					}
					else
					{
						randomJumping = jumpIndex;
						avatar.SetBool("jump", true);
					}
				}
			}
			else if(!grounded)
			{
				// Once the timer has passed the threshold, any gain in height moves startingHeight
				// up, so the landing check measures from the highest point reached after that.
				if(t.position.y > animalJumping.startingHeight)
				   animalJumping.startingHeight = t.position.y;
			}
		}
		
		// -----------------------------------------------------------
		//  Idle
		// -----------------------------------------------------------
		if(animalIdle.doWaiting)
		{
			// Any movement, airborne state or alert ends the idle, and StopIdle also resets
			// idleTimer; an idle therefore starts only after idleTimeThreshold seconds of calm
			// standing.
			if(velocityMagnitude > 0.01f || !grounded || wasDetected || wasReceived || danger || dangerEnemy != null)
				StopIdle();
			
			// A new random idle starts either after the calm delay or when the current one has
			// finished: the legacy path compares the state's time with the clip length, and the
			// Animator path compares with idleLengthTimer.
			if((!waiting && Time.time > animalIdle.idleTimer + animalIdle.idleTimeThreshold) || 
			   (waiting && (a != null ? a[animalIdle.waitingAnimation.name].time >= animalIdle.waitingAnimation.length : Time.time >= animalIdle.idleLengthTimer)))
			{ 
				int idleIndex = UnityEngine.Random.Range(0, animalIdle.idleAnim.Length);
				// A null entry in idleAnim ends idling instead of playing nothing.
				if(animalIdle.idleAnim[idleIndex] != null)
				{
					randomWaiting = idleIndex;
					if(a != null && animalIdle.idleAnimSpine != null)
						animalIdle.waitingAnimation = a["idleAnimation" + idleIndex].clip;
					else
						animalIdle.waitingAnimation = animalIdle.idleAnim[idleIndex];

					if(a != null)
					{
						a[animalIdle.waitingAnimation.name].time = 0;
						a[animalIdle.waitingAnimation.name].wrapMode = WrapMode.ClampForever;
						a.CrossFade(animalIdle.waitingAnimation.name, 0.3f);
					}
					else
					{
						animalIdle.idleLengthTimer = Time.time + animalIdle.waitingAnimation.length;
						avatar.SetBool ("idle", true);
					}

					// idleSounds is indexed with the same idleIndex, so a non-empty idleSounds
					// needs an entry for every idle clip; a null entry stops any idle sound that
					// is playing.
					if(animalIdle.idleSounds.Length != 0 && animalIdle.idleSounds[idleIndex] != null)
					{
						au.clip = animalIdle.idleSounds[idleIndex];
						au.volume = vol;
						au.Play();
						playing = true;
					}
					else if(animalIdle.idleSounds.Length != 0)
					{
						au.Stop();
						playing = false;
					}

					waiting = true; 
				}
				else
					StopIdle();
			} 
		}
		
		// -----------------------------------------------------------
		//  Movement
		// -----------------------------------------------------------
		if(animalNoLocomotion.hasNoLocomotion)
		{
			localVelocity = t.InverseTransformDirection(controller.velocity);
			// Movement animation for models without a LegAnimator; below a speed of 0.3 the
			// standing clip plays.
			if(velocityMagnitude <= 0.3f)
			{
				if(a != null)
					a.CrossFade(animalNoLocomotion.standingAnim.name, 0.3f);
				else if(avatar != null)
				{
					avatar.speed = 1f;
					avatar.SetFloat("speed", 0);
				}
			}
			else 
			{
				// Walk or run is chosen from the speed limit that SetSpeed set, not from the
				// measured velocity.
				if(cm.movement.maxForwardSpeed <= animalMovement.walkSpeed)
				{
					if(a != null)
					{
						a.CrossFade(animalNoLocomotion.walkAnim.name, 0.3f);
						// Playback speed follows actual speed, clamped between 0.5 and 2 times,
						// and its sign follows local forward velocity, so moving backward plays
						// the clip in reverse. Example: walkSpeed 2 and velocity 3 give 1.5 times
						// speedMultiplier; velocity 0.4 gives 0.5 times.
						a[animalNoLocomotion.walkAnim.name].speed = animalNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / animalMovement.walkSpeed, 0.5f, 2) * Mathf.Sign(localVelocity.z);
					}
					else if(avatar != null)
					{
						avatar.speed = animalNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / animalMovement.walkSpeed, 0.5f, 2);
						avatar.SetFloat("speed", 0.5f);
					}

					if(grounded && Time.time > animalNoLocomotion.footstepTimer)
					{
						// swapFoot makes the feet alternate; with no leftFoot assigned every step
						// is broadcast for the right foot.
						if(animalNoLocomotion.leftFoot != null && animalNoLocomotion.swapFoot)
						{
							BroadcastMessage("FootPrint", animalNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
							animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
						}
						else if(animalNoLocomotion.rightFoot != null)
						{
							BroadcastMessage("FootPrint", animalNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
							animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
						}
						BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);
						
						// The next footstep comes half a cycle later, scaled by playback speed.
						// Example: a 1.2 s clip with 2 walkCycles has 0.6 s cycles, so 0.3 s per
						// step, and 0.2 s at speed 1.5.
						if(a != null)
							animalNoLocomotion.footstepTimer = Time.time + 0.5f * (a[animalNoLocomotion.walkAnim.name].length / animalNoLocomotion.walkCycles) / Mathf.Abs(a[animalNoLocomotion.walkAnim.name].speed);
						else if(avatar != null)
							animalNoLocomotion.footstepTimer = Time.time + 0.5f * (animalNoLocomotion.walkAnim.length / animalNoLocomotion.walkCycles) / Mathf.Abs(avatar.speed);
					}
				}
				else if(cm.movement.maxForwardSpeed > animalMovement.walkSpeed)
				{
					if(a != null)
					{
						a.CrossFade(animalNoLocomotion.runAnim.name, 0.3f);
						a[animalNoLocomotion.runAnim.name].speed = animalNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / animalMovement.runSpeed, 0.5f, 2) * Mathf.Sign(localVelocity.z);
					}
					else if(avatar != null)
					{
						avatar.speed = animalNoLocomotion.speedMultiplier * Mathf.Clamp(velocityMagnitude / animalMovement.runSpeed, 0.5f, 2);
						avatar.SetFloat("speed", 1f);
					}
					
					if(grounded && Time.time > animalNoLocomotion.footstepTimer)
					{
						if(animalNoLocomotion.leftFoot != null && animalNoLocomotion.swapFoot)
						{
							BroadcastMessage("FootPrint", animalNoLocomotion.leftFoot, SendMessageOptions.DontRequireReceiver);
							animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
						}
						else if(animalNoLocomotion.rightFoot != null)
						{
							BroadcastMessage("FootPrint", animalNoLocomotion.rightFoot, SendMessageOptions.DontRequireReceiver);
							animalNoLocomotion.swapFoot = !animalNoLocomotion.swapFoot;
						}
						BroadcastMessage("OnFootStrike", SendMessageOptions.DontRequireReceiver);

						if(a != null)
							animalNoLocomotion.footstepTimer = Time.time + 0.5f * (a[animalNoLocomotion.runAnim.name].length / animalNoLocomotion.runCycles) / Mathf.Abs(a[animalNoLocomotion.runAnim.name].speed);
						else if(avatar != null)
							animalNoLocomotion.footstepTimer = Time.time + 0.5f * (animalNoLocomotion.runAnim.length / animalNoLocomotion.runCycles) / Mathf.Abs(avatar.speed);
					}
				}
			}
		}
		if(avatar != null)
		{
			if(animalNoLocomotion.hasNoLocomotion)
				avatar.SetFloat("backwards", localVelocity.z >= 0 ? 0 : 1);
			avatar.SetFloat("jumping", randomJumping);
			avatar.SetFloat("firing", randomAttack);
			avatar.SetFloat("fire", !attack ? 0 : 1);
			// The waiting index is damped by speedDampTime, so the Animator blends between idle
			// variants instead of jumping to one.
			avatar.SetFloat("waiting", randomWaiting, speedDampTime, Time.deltaTime);
		}
	}

	// -----------------------------------------------------------
	// Function	: SetSpeed
	// Description	: setup final speed
	// -----------------------------------------------------------
	public virtual void  SetSpeed ( float speed  )
	{
		if(cm == null)
			return;

		// At or below minMovementSpeed the animal stops completely: both the speed limit and the
		// move input are zeroed.
		if(speed <= animalMovement.minMovementSpeed)
		{ 
			cm.movement.maxForwardSpeed = 0;
			cm.inputMoveDirection = Vector3.zero;
		}
		else
			cm.movement.maxForwardSpeed = cd.waterScript != null && cd.waterScript.waterDepth > animalMovement.depthToReduceSpeed || cd.underWater ? speed * animalMovement.waterMultiplier : speed;
	}

	// -----------------------------------------------------------
	// Function	: FindPath
	// Description	: find path for ai to reach position
	// -----------------------------------------------------------
	public virtual void  FindPath ( Vector3 destination  )
	{
		if(!enabled)
			return;

		// The NavMeshAgent is enabled on demand and then used only to plan; MoveTowards steers
		// toward its next corner, steeringTarget.
		if(usePathfinding == AnimalPathType.Internal)
		{
			if(!agent.enabled)
				agent.enabled = true;

			// A new path is asked for when the agent has none and none is pending, when the
			// destination changed and repathTimer has passed, or for an unchanged destination 5 s
			// after repathTimer.
			if(!agent.hasPath && !agent.pathPending || (destination != oldDestination ? Time.time > repathTimer : Time.time > repathTimer + 5f))
			{
				oldDestination = destination;
				agent.destination = destination;
				// The random factor spreads requests: with repathRate 1 the next one waits 0.75 to
				// 1.25 s.
				repathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * repathRate;
			}
			foreach(Vector3 p in agent.path.corners)
				Debug.DrawRay(p, Vector3.up * 2, Color.yellow);
			MoveTowards(agent.steeringTarget);
		}
		else if(usePathfinding == AnimalPathType.AStar)
		{
			// The A* path is requested by a TargetPosition message to this object; movement
			// follows currentWaypoint. The equality test lets the first request through, since
			// IsDead sets currentWaypoint to the current position.
			if((destination != oldDestination || currentWaypoint == t.position) ? Time.time > repathTimer : Time.time > repathTimer + 5f)
			{
				oldDestination = destination;
				SendMessage("TargetPosition", destination, SendMessageOptions.DontRequireReceiver);
				repathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * repathRate;
			}
			MoveTowards(currentWaypoint);
		}
		else
			MoveTowards(destination);
	}

	// -----------------------------------------------------------
	// Function	: ReachedEndOfPath
	// Description	: notification from FindPath function
	// -----------------------------------------------------------
	public virtual void  ReachedEndOfPath ( bool reached  )
	{
		reachedEndOfPath = reached;
	}
	
	// -----------------------------------------------------------
	// Function	: CurrentWaypoint
	// Description	: notification from FindPath function
	// -----------------------------------------------------------
	public virtual void  CurrentWaypoint ( Vector3 position  )
	{
		currentWaypoint = position;
	}
	
	// -----------------------------------------------------------
	// Function	: NextWaypoint
	// Description	: look for next waypoint
	// -----------------------------------------------------------
	public virtual void  NextWaypoint ()
	{
		// Moves on from the waypoint nearest the current position, using PickNextWaypoint's rules.
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		if(curWayPoint != null)
			curWayPoint = PickNextWaypoint(curWayPoint);
		prevWayPoint = curWayPoint;
	}

	// -----------------------------------------------------------
	// Function	: Patrol
	// Description	: walk between defined waypoints in circular loop
	// -----------------------------------------------------------
	public virtual IEnumerator  Patrol ()
	{
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		prevWayPoint = curWayPoint;

		while(true)
		{ 
			// if no target remove all events
			if(target == null || !target.gameObject.activeInHierarchy)
			{
				attack = false;
				strike = false;
				wasDetected = false;
				wasReceived = false;
			}

			// find cloest enemy or player
			if(FindClosest() != null)
				target = FindClosest().transform;
			
			// Danger has priority over all other reactions.
			if(danger || dangerEnemy != null)
			{
				yield return StartCoroutine("StopAttack");
			}
			else if(CanSeeTarget(target, sightRange) || wasReceived)
			{
				// The bark is also when nearby allies are told about the target. Both wait for
				// barkTimer and for no other sound to be playing.
				if(barkSound.Length != 0 && !(Time.time <= barkTimer) && !playing)
				{
					StartCoroutine(PlaySounds(barkSound[UnityEngine.Random.Range(0, barkSound.Length)], vol));
					barkTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * barkInterval;
					SendEnemy(target);
				}

				wasDetected = true;
				// The flee-or-attack choice is rolled again each time Patrol finds the target.
				if(UnityEngine.Random.value <= Mathf.Clamp01(fleeProbability))
				{
					yield return StartCoroutine("Flee");
					// After fleeing, a friendly animal drops the player or a friend as its target,
					// so the next pass does not follow or flee from them again unless they are
					// seen.
					if(friendly && target != null)
					{
						if(target.CompareTag("Player") || target.CompareTag("Friend"))
							target = null;
					}
				}
				else
					yield return StartCoroutine("AttackPlayer");
			}
			else if(friendly && !wasReceived)
			{
				// A friendly animal with no opponent follows the player once it is detected or
				// visible within playerLostDistance.
				if(playerDetected || CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
				{
					playerDetected = true;
					yield return StartCoroutine("GoTogether");
				}
			}

			SetHeadLookEffect(target, 0f, 0f, 5f);

			Vector3 point;
			// if no waypoints go back to initial position
			if(curWayPoint == null)
				point = initialPosition;
			else
			{
				point = curWayPoint.transform.position;
				patrolPauseTime = curWayPoint.pauseTime;
			}

			// On arriving within pickNextWaypointDistance, the next waypoint is chosen before Idle
			// runs, so the pause happens at the reached point.
			if(Vector3.Distance(point, t.position) < pickNextWaypointDistance)
			{
				// pick next waypoint
				if(curWayPoint != null)
				{
					prevWayPoint = curWayPoint;
					curWayPoint = PickNextWaypoint(curWayPoint);
				}

				yield return StartCoroutine("Idle");
			}

			SetSpeed(animalMovement.walkSpeed);
			FindPath(point);
			yield return null;
		}
	}
	
	// -----------------------------------------------------------
	// Function	: Flee
	// Description	: run away from player
	// -----------------------------------------------------------
	public virtual IEnumerator  Flee ()
	{
		// start is where the target was when the flight began; the animal runs away from that
		// point, not from the target's current position.
		Vector3 start = target.position;
		Vector3 dir   = target.position - t.position;
		dir.y = 0;
		Vector3 point = t.position - dir * fleeDistance;

		// Flight lasts minFleeTime times a random factor between 0.75 and 1.25.
		float timeout = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;

		while(true)
		{ 
			// find cloest enemy or player
			if(FindClosest() != null)
				target = FindClosest().transform;
			
			// At timeout the flight is extended if the target is still visible within 1.3 times
			// sightRange and there is no danger; otherwise the flags are cleared and the animal
			// returns to its route.
			if(danger || Time.time > timeout)
			{
				if(!danger && CanSeeTarget(target, sightRange * 1.3f))
				{
					start = target.position;
					SendEnemy(target);
					timeout = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;
				}
				else
				{ 
					wasDetected = false;
					wasReceived = false;
					if(prevWayPoint != null)
						curWayPoint = PickNextWaypoint(prevWayPoint);

					yield break;
				}
			}

			if(!cd.underWater && panicSound.Length != 0 && !(Time.time <= panicTimer) && !playing)
			{
				StartCoroutine(PlaySounds(panicSound[UnityEngine.Random.Range(0, panicSound.Length)], vol));
				panicTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicInterval;
			}

			// find direction
			dir   = Vector3.Normalize(start - t.position);
			dir.y = 0;

			// start fleeing away from the player
			point = t.position - dir * fleeDistance;

			SetHeadLookEffect(target, 0f, 0f, 5f);
			SetSpeed(animalMovement.runSpeed);
			FindPath(point);
			yield return null;
		}
	}

	// -----------------------------------------------------------
	// Function	: SetStopTimeout
	// Description	: setup timeout variable
	// -----------------------------------------------------------
	public virtual void  SetStopTimeout ()
	{
		// StopAttack and DangerEnemy share this deadline, which is based on minFleeTime.
		stopTimeout = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;
	}

	// -----------------------------------------------------------
	// Function	: StopAttack
	// Description	: find safe place
	// -----------------------------------------------------------
	public virtual IEnumerator  StopAttack ()
	{
		// The escape waypoint is chosen at once, under the danger rules of PickNextWaypoint.
		curWayPoint = PickNextWaypoint(curWayPoint);
		Transform lastDangerEnemy = dangerEnemy;

		SetStopTimeout();

		while(true)
		{ 
			// find cloest enemy or player
			if(FindClosest() != null)
				target = FindClosest().transform;
			
			// Hiding ends once the deadline passes, unless the animal is both in danger and
			// underwater, or earlier when there is no danger and the target is visible.
			if(Time.time > stopTimeout && (!danger || !cd.underWater) || (!danger && CanSeeTarget(target, sightRange)))
			{ 
				// danger stays set while underwater, so an animal in the water keeps looking for a
				// dry waypoint.
				if(!cd.underWater)
					danger = false;
				wasDetected = false;
				wasReceived = false;
				dangerEnemy = null;

				if(prevWayPoint != null)
					curWayPoint = PickNextWaypoint(prevWayPoint);
				else
					curWayPoint = null;

				yield break; 
			}

			if(!cd.underWater && panicSound.Length != 0 && !(Time.time <= panicTimer) && !playing)
			{
				StartCoroutine(PlaySounds(panicSound[UnityEngine.Random.Range(0, panicSound.Length)], vol));
				if(dangerEnemy != null)
					SendEnemy(dangerEnemy);
				panicTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicInterval;
			}
			
			SetHeadLookEffect(target, 0f, 0f, 5f);

			// A new waypoint is picked when the repath interval passes, when the danger enemy
			// changes, or when the current waypoint is reached. While danger holds, dangerEnemy is
			// cleared so that the nearest-dry-waypoint rule applies.
			if(Time.time > panicRepathTimer || (danger ? dangerEnemy != null : dangerEnemy != lastDangerEnemy) || 
			   (curWayPoint != null && Vector3.Distance(curWayPoint.transform.position, t.position) < pickNextWaypointDistance))
			{
				if(danger)
					dangerEnemy = null;

				if(dangerEnemy != lastDangerEnemy)
					lastDangerEnemy = dangerEnemy;

				// pick next waypoint from current
				if(curWayPoint != null)
					curWayPoint = PickNextWaypoint(curWayPoint);
				panicRepathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicRepathInterval;
			}

			if(curWayPoint != null)
			{
				SetSpeed(animalMovement.runSpeed);
				FindPath(curWayPoint.transform.position);
			}
			yield return null;
		}
	}
	
	// -----------------------------------------------------------
	// Function	: Idle
	// Description	: stop a while
	// -----------------------------------------------------------
	public virtual IEnumerator  Idle ()
	{
		wasDetected = false;

		// The pause length comes from the last waypoint's pauseTime, times a random factor between
		// 0.75 and 1.25.
		float timeout = UnityEngine.Random.Range(0.75f, 1.25f) * patrolPauseTime;
		while(timeout > 0)
		{
			// find cloest enemy or player
			if(FindClosest() != null)
				target = FindClosest().transform;

			// Any danger, report or sighting ends the pause at once, and so does a friendly animal
			// seeing the player within playerLostDistance.
			if(danger || dangerEnemy != null || wasReceived || CanSeeTarget(target, sightRange) || 
			   (friendly && CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance)))
				yield break;
			
			SetHeadLookEffect(target, 0f, 0f, 5f);
			// The speed is zeroed every frame because other code may have set it meanwhile.
			SetSpeed(0f);

			timeout -= Time.deltaTime;
			yield return null;
		}
	}
	
	// -----------------------------------------------------------
	// Function	: StopIdle
	// Description	: stop waiting
	// -----------------------------------------------------------
	public virtual void  StopIdle ()
	{
		if(waiting)
		{ 
			if(a != null)
			{
				// A spine-masked or layered idle clip is simply stopped; otherwise the animal
				// cross-fades to the locomotion clip, but only when grounded, so a jump clip is
				// not replaced.
				if(animalIdle.idleAnimSpine != null || animalNoLocomotion.hasNoLocomotion)
					a.Stop(animalIdle.waitingAnimation.name);
				else if(grounded)
					a.CrossFade(locomotionAnim, 0.3f);
			}
			else if(avatar != null)
				avatar.SetBool("idle", false);

			if(animalIdle.idleSounds.Length != 0)
			{
				au.Stop();
				playing = false;
			}
		}
		// idleTimer is reset on every call, even when no idle was playing; Update calls this each
		// frame while moving, which keeps delaying the next idle.
		animalIdle.idleTimer = Time.time; 
		waiting = false;
	}
	
	// -----------------------------------------------------------
	// Function	: GoTogether
	// Description	: walk with the player together
	// -----------------------------------------------------------
	public virtual IEnumerator  GoTogether ()
	{
		reached = false;

		while(true)
		{ 		
			// Following ends when the player is gone or any danger appears, and the detection
			// sound may play again next time.
			if(LevelStatus.player == null || !LevelStatus.player.playerObject.activeInHierarchy || danger || dangerEnemy != null)
			{
				playerDetection = false;
				playerDetected = false;
				yield break;
			}

			// find cloest enemy or player
			if(FindClosest() != null)
				target = FindClosest().transform;

			// A visible opponent within attackRange, or a reported one, ends following so that
			// Patrol can attack.
			if(CanSeeTarget(target, attackRange) || wasReceived)
				yield break;

			float dist    = Vector3.Distance(t.position, LevelStatus.player.playerTransform.position);
			// stop following the player after playerLostDistance
			if(dist > playerLostDistance)
			{ 
				playerDetected = false;
				yield break;
			}

			SetHeadLookEffect(LevelStatus.player.playerTransform, 0f, waiting ? 0f : 1f, 10f);
			// Walks within the midpoint of the follow band and runs beyond it. Example:
			// minDistanceToPlayer 5 and maxDistanceToPlayer 15 give a midpoint of 10, so it walks
			// at 8 and runs at 12.
			attackSpeed = dist <= (minDistanceToPlayer + maxDistanceToPlayer) * 0.5f ? animalMovement.walkSpeed : animalMovement.runSpeed;
			SetSpeed(attackSpeed);

			if(CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
			{
				Vector3 faceFwd = t.TransformDirection(Vector3.forward);
			
				Vector3 p = LevelStatus.player.playerTransform.position - t.position;
				p.y = 0;

				float angle = Vector3.Angle(p, faceFwd);
			
				// approach the player.
				if(dist < minDistanceToPlayer)
				{ 
					reached = true;
					SetSpeed(0);

					if(playerDetectionSound.Length != 0 && !playerDetection)
					{
						if(!LevelStatus.fight)
							StartCoroutine(PlaySounds(playerDetectionSound[UnityEngine.Random.Range(0, playerDetectionSound.Length)], vol));
						playerDetection = true;
					}
				}
				
				// Before reaching the player it moves while farther than minDistanceToPlayer;
				// after reaching, it stays until the player is beyond maxDistanceToPlayer. Example
				// with 5 and 15: it stops at 4.9 and waits until the player is more than 15 away.
				if((!reached && dist > minDistanceToPlayer) || (reached && dist > maxDistanceToPlayer))
				{ 
					FindPath(LevelStatus.player.playerTransform.root.position);

					if(dist > maxDistanceToPlayer)
						reached = false;
				}
			}
			else
			{
				// With the player out of sight, SearchPlayer walks toward the player's last known
				// position; afterwards the approach starts again.
				yield return StartCoroutine("SearchPlayer", LevelStatus.player.playerTransform);
				reached = false;
			}

			yield return null;
		}
	}
	
	// -----------------------------------------------------------
	// Function	: CanSeeTarget
	// Description	: check if target is visible
	// -----------------------------------------------------------
	public virtual bool  CanSeeTarget ( Transform target ,   float distanceToTarget  )
	{
		// The cheap distance test comes before the linecast.
		if(target == null || !target.gameObject.activeInHierarchy)
			return false;

		if(Vector3.Distance(t.position, target.position) > distanceToTarget)
			return false;

		RaycastHit hit = new RaycastHit();

		// True only when the first collider hit on lookFromLayerMask reports target as its
		// transform, so any object in between hides the target.
		return Physics.Linecast(lookFrom.position, target.position, out hit, lookFromLayerMask.value) && hit.transform == target;
	}
	
	// -----------------------------------------------------------
	// Function	: Danger
	// Description	: listen for danger message
	// -----------------------------------------------------------
	public virtual void  Danger ()
	{
		danger = true;
	}

	// -----------------------------------------------------------
	// Function	: DangerEnemy
	// Description	: listen for enemy or player close-by
	// -----------------------------------------------------------
	public virtual void  DangerEnemy ( Transform enemy  )
	{
		// A non-friendly animal always takes the warning, and so does a friendly one when the
		// threat is not the player or a friend; for those two, a friendly animal takes it only
		// with fleeProbability. A taken warning starts a new StopAttack deadline.
		if(!friendly || !(enemy.CompareTag("Player") || enemy.CompareTag("Friend")) || UnityEngine.Random.value <= Mathf.Clamp01(fleeProbability))
		{
			dangerEnemy = enemy;
			SetStopTimeout();
		}
	}
	
	// -----------------------------------------------------------
	// Function	: SendEnemy
	// Description	: notify close-by ai about enemy
	// -----------------------------------------------------------
	public virtual void  SendEnemy ( Transform enemy  )
	{ 
		if(enemy == null)
			return;

		// Allies are colliders within sightRange on lookFromLayerMask with this animal's own side
		// tag, excluding this animal's own lookFrom.
		Collider[] colliders = Physics.OverlapSphere(t.position, sightRange, lookFromLayerMask.value);

		foreach(Collider collider in colliders)
		{
			if((!friendly ? collider.CompareTag("Enemy") : collider.CompareTag("Friend")) && collider.transform != lookFrom)
			{
				// Friendly animals warned about the player or a friend are told to hide
				// (DangerEnemy); in every other case allies are asked to join against the enemy
				// (SetEnemy). Messages go to each collider's root object.
				if(friendly && (enemy.CompareTag("Player") || enemy.CompareTag("Friend")))
					collider.transform.root.SendMessage("DangerEnemy", enemy, SendMessageOptions.DontRequireReceiver);
				else
					collider.transform.root.SendMessage("SetEnemy", enemy, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	// -----------------------------------------------------------
	// Function	: SetEnemy
	// Description	: get the info that ai is under attack
	// -----------------------------------------------------------
	public virtual IEnumerator  SetEnemy ( Transform enemy  )
	{
		if(enemy == null)
			yield break;

		// The one-second delay runs before the report is accepted; it is accepted only if there is
		// no live target by then.
		yield return new WaitForSeconds(1);

		if(enemy != null)
		{
			if(receiveEnemies || (friendly && (enemy.CompareTag("Player") || enemy.CompareTag("Friend"))))
			{
				if(target == null || !target.gameObject.activeInHierarchy)
				{
					target = enemy;
					wasReceived = true;
				}
			}
		}
	}

	// -----------------------------------------------------------
	// Function	: DamageEnemy
	// Description	: if damaged ai by someone that is close by attack him
	// -----------------------------------------------------------
	public virtual void  DamageEnemy ( Transform enemy  )
	{
		if(enemy == null)
			return;

		// A friendly animal hit by the player or a friend does not fight back; it only warns its
		// allies.
		if(friendly)
		{
			if(enemy.CompareTag("Player") || enemy.CompareTag("Friend"))
			{
				SendEnemy(enemy);
				return;
			}
		}

		StartCoroutine(ForceEnemy(enemy));
	}

	// -----------------------------------------------------------
	// Function	: Accedentally
	// Description	: report accedental fire to this animal
	// -----------------------------------------------------------
	public virtual bool  Accedentally ()
	{
		// True while LevelStatus.fight is set, or while the player's weapon points within 60
		// degrees of PlayerSpeech.enemy.
		Transform weapons = LevelStatus.player.playerWeapons.transform;
		return LevelStatus.fight || (PlayerSpeech.enemy != null && Vector3.Angle(weapons.TransformDirection(Vector3.forward), PlayerSpeech.enemy.position - weapons.position) < 60f);
	}
	
	// -----------------------------------------------------------
	// Function	: ForceEnemy
	// Description	: just force ai to attack enemy no matter distance
	// -----------------------------------------------------------
	public virtual IEnumerator  ForceEnemy ( Transform enemy  )
	{
		// A target that is already visible needs no help: Patrol's own sighting picks it up.
		if(t != null && CanSeeTarget(enemy, sightRange))
			yield break;

		// Clearing the target ends any running AttackPlayer loop; after a one-second delay the
		// attacker becomes the target and is pursued without line of sight through wasReceived.
		target = null;
		yield return new WaitForSeconds(1);
		if(enemy != null)
		{
			target = enemy;
			wasReceived = true;
		}
	}

	// -----------------------------------------------------------
	// Function	: Shoot
	// Description	: attack = true to actually do damage
	// -----------------------------------------------------------
	public virtual IEnumerator  Shoot ()
	{
		if(!busy)
		{ 
			attack = true;
			strike = true;

			// With no attack clips the index is drawn over the attack sounds instead.
			int attackIndex = UnityEngine.Random.Range(0, attackAnim.Length == 0 ? attackSound.Length : attackAnim.Length);

			// When the sound and clip arrays have the same length they are paired by index;
			// otherwise the sound is drawn on its own.
			if(attackSound.Length != 0)
				StartCoroutine(PlaySounds(attackSound[attackSound.Length != attackAnim.Length ? UnityEngine.Random.Range(0, attackSound.Length) : attackIndex], vol));
			
			if(jumpWhenAttack)
			{
				// The CharacterMotor's upsidedown case sets the jump height from the distance to
				// the target; inputJump then starts Update's jump branch on the next frame.
				if(cm.upsidedown)
					cm.jumping.baseHeight = Vector3.Distance(t.position, target.position) + lookFrom.localPosition.y;
				cm.inputJump = true;
			}

			if(attackAnim.Length != 0 && useAttackAnim)
			{
				randomAttack = attackIndex;
				attackAnimation = a != null ? (attackAnimSpine != null ? a[attackAnim[attackIndex].name + "UpperBody"].clip : a[attackAnim[attackIndex].name].clip) : attackAnim[attackIndex];

				if(a != null)
					a.CrossFade(attackAnimation.name, 0.2f);

				float timeout = attackAnimation.length;
				while(timeout > 0)
				{
					// Abort when busy, or with stopAttackOnDist when the target has left jumpRange
					// after the first second of the clip, or after half of it for clips of 1 s or
					// less. Example: a 2.5 s clip can abort once 1 s has passed, and a 0.8 s clip
					// after 0.4 s.
					if(busy || (stopAttackOnDist && !onlyRetreat && (target == null || Vector3.Distance(t.position, target.position) > jumpRange) &&
					   (attackAnimation.length > 1 ? timeout < attackAnimation.length - 1 : timeout < attackAnimation.length * 0.5f)))
					{
						if(a != null)
							a.Stop(attackAnimation.name);
						else
						{
							// On abort the Animator path clears attack and strike here; the legacy
							// path only stops the clip and leaves the flags to AttackPlayer or
							// Patrol.
							attack = false;
							strike = false;	
						}
						yield break;
					}

					SetHeadLookEffect(target, 1f, 0f, 15f);

					// A retreat-only animal keeps facing or chasing its target while the attack
					// clip plays.
					if(target != null && onlyRetreat && stopWhenAttack)
						RotateTowards(target.position);
					else if(target != null && onlyRetreat)
						FindPath(target.root.position);

					timeout -= Time.deltaTime;
					yield return null;
				}

				if(a != null && !animalNoLocomotion.hasNoLocomotion && cd.hitPoints > 0)
					a.CrossFade(locomotionAnim, 0.1f);
				
				// With jumpWhenAttack the flags stay set after the clip; AttackPlayer clears them
				// once the target is outside jumpRange.
				if(!jumpWhenAttack)
				{
					attack = false; 
					strike = false; 
				}
			}
		}
	}

	// -----------------------------------------------------------
	// Function	: AttackPlayer
	// Description	: hunt player
	// -----------------------------------------------------------
	public virtual IEnumerator  AttackPlayer ()
	{
		Vector3 lastPos = Vector3.zero;
		Transform cachedTarget = null;
		CharacterMotor targetMotor = null;
		Vector3 predictedPos = Vector3.zero;

		float currentTimer = Time.time;
		float velocityTimer = Time.time;
		// Random reaction delays for chaseMode's switch between walking and running, drawn once
		// per attack.
		float fastRandom = UnityEngine.Random.Range(0.5f, 1.0f);
		float slowRandom = UnityEngine.Random.Range(0.25f, 0.75f);

		retreat = false;

		while(target != null && target.gameObject.activeInHierarchy)
		{	
			if(danger || dangerEnemy != null)
				yield break;

			// find cloest enemy or player
			if(FindClosest() != null)
				target = FindClosest().transform;

			float dist = 0f;
			float horDist = 0f;
			Vector3 tempPos = target.position;
			tempPos.y = t.position.y;

			horDist = Vector3.Distance(t.position, tempPos);
			// The upsidedown case uses only horizontal distance.
			dist = !cm.upsidedown ? Vector3.Distance(t.position, target.position) : horDist;
			// Pursuit continues within sightRange, or without a distance limit when the target was
			// reported.
			if(dist <= sightRange || wasReceived)
			{
				if(CanSeeTarget(target, sightRange))
				{
					wasDetected = true;
					Vector3 faceFwd = t.TransformDirection(Vector3.forward);
					Vector3 normDir = target.position - t.position;
					normDir.y = 0;

					float angle = Vector3.Angle(normDir, faceFwd);

					if(dist > attackRange)
					{
						attackSpeed = animalMovement.walkSpeed;
						SetSpeed(attackSpeed);

						// Beyond attackRange the animal walks and growls at randomized intervals.
						if(growlSound.Length != 0 && !(Time.time <= growlTimer) && !playing)
						{
							StartCoroutine(PlaySounds(growlSound[UnityEngine.Random.Range(0, growlSound.Length)], vol));
							growlTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * growlInterval;
						}
					}
					else if(chaseMode)
					{ 
						bool walkEmu = false;
						if(target.CompareTag("Player"))
						{
							bool walkCondition;
							// Since the animal faces its target, more than 90 degrees between the
							// two forward vectors means the target faces back toward it. A player
							// also counts when moving slower than 2 units per second; in that case
							// the animal walks.
							walkCondition = Vector3.Angle(target.root.TransformDirection(Vector3.forward), faceFwd) > 90;
							if(!walkCondition)
								walkCondition = LevelStatus.player.controller.velocity.magnitude < 2f;
							
							if(walkCondition)
							{ 
								walkEmu = true;
								currentTimer = Time.time;
							}
							else
							{ 
								walkEmu = false;
								velocityTimer = Time.time;
							}
						}
						else if(Vector3.Angle(target.root.TransformDirection(Vector3.forward), faceFwd) > 90)
						{ 
							walkEmu = true;
							currentTimer = Time.time;
						}
						else
						{ 
							walkEmu = false;
							velocityTimer = Time.time;
						}
				
						// The animal switches to running only after walking has not been chosen
						// for over fastRandom seconds, and back to walking after it has been
						// chosen for over slowRandom; in between attackSpeed keeps its previous
						// value.
						if(!walkEmu && !(currentTimer >= Time.time - fastRandom))
							attackSpeed = animalMovement.runSpeed;
						else if(walkEmu && !(velocityTimer >= Time.time - slowRandom))
							attackSpeed = animalMovement.walkSpeed;
						
						SetSpeed(attackSpeed);
					}
					else
					{ 
						attackSpeed = animalMovement.runSpeed;
						SetSpeed(attackSpeed);
					}
					
					// Outside jumpRange the animal chases and clears any earlier attack flags.
					if(dist > jumpRange)
					{
						attack = false;
						strike = false;
						retreat = false;

						SetHeadLookEffect(target, 0f, 1f, 10f);

						if(usePredictedPos)
						{ 
							if(target != cachedTarget)
							{ 
								targetMotor = target.root.GetComponent<CharacterMotor>();
								cachedTarget = target;
							}
					
							if(targetMotor != null)
							{ 
								// Lead grows from 0 at jumpRange to the full target speed at twice
								// jumpRange, and that speed is capped at twice jumpRange. Example:
								// jumpRange 2.5, dist 3.75 and a target speed of 4 give a lead of
								// 2 units along the target's input direction.
								float targetSpeed = (lastPos - target.root.position).magnitude / Time.deltaTime;
								float cappedSpeed = Mathf.Lerp(0, jumpRange * 2f, Mathf.InverseLerp(0, jumpRange * 2f, targetSpeed));
								float lead = Mathf.Lerp(0, cappedSpeed, Mathf.InverseLerp(jumpRange, jumpRange * 2f, dist));	

								// calculate prediction to shoot at
								predictedPos = target.root.position + targetMotor.inputMoveDirection * lead;
						
								// simple prediction errors adjustment
								if(Physics.Linecast(target.root.position + Vector3.up * 0.5f, predictedPos + Vector3.up * 0.5f, 1))
									predictedPos = target.root.position;
								
								// debug lines
								Debug.DrawRay(predictedPos, Vector3.up * 2, Color.magenta);
						
								// remember player position for the next frame
								lastPos = target.root.position;
							}
						}

						FindPath(targetMotor != null ? predictedPos : target.root.position);

						// barkTimer paces both the chase barks and, for retreat-only animals,
						// their long-range attacks.
						if(Time.time > barkTimer)
						{
							if(onlyRetreat)
							{
								yield return StartCoroutine("Shoot");
								SendEnemy(target);
							}
							else
							{ 
								if(barkSound.Length != 0 && !playing)
								{
									StartCoroutine(PlaySounds(barkSound[UnityEngine.Random.Range(0, barkSound.Length)], vol));
									SendEnemy(target);
								}
							}
							barkTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * barkInterval;
						}
					}
					else
					{
						SetHeadLookEffect(target, 0f, 1f, 10f);

						// Inside jumpRange the animal either turns on the spot or keeps pushing
						// onto the target.
						if(stopWhenAttack)
							RotateTowards(target.position);
						else
							MoveTowards(target.position);

						// shoot = true only when player faces us
						if(angle < attackAngle && !onlyRetreat)
						{
							// Attacks happen only when the target is within attackAngle degrees
							// ahead, paced by attackInterval.
							if(Time.time > attackTimer)
							{
								yield return StartCoroutine("Shoot");
								SendEnemy(target);
								attackTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * attackInterval;
							}
						}
						else if(!retreat)
						{
							retreat = true;

							if(UnityEngine.Random.value <= Mathf.Clamp01(retreatProbability) || onlyRetreat)
							{
								// The point lies behind the animal along the horizontal line to
								// the target. Example: horizontal distance 2 and retreatDistance 3
								// give a point 2 units back, 4 from the target.
								Vector3 retreatPos = t.position - normDir * (retreatDistance - dist);
								yield return StartCoroutine("Retreat", retreatPos);

								if(retreatBackwards)
								{
									wasReceived = false;
									// A backward retreat ends the whole attack; Patrol may find
									// the target again.
									break;
								}
							}
						}
					}
				}
				else
				{
					attack = false;
					strike = false;
					wasReceived = false;
					// With the target out of sight, the animal searches, then drops the target and
					// returns to Patrol if it is still unseen.
					yield return StartCoroutine("SearchPlayer", target);

					if(!CanSeeTarget(target, sightRange))
					{ 
						target = null;
						break;
					}
				}
			}
			else
			{
				// A target beyond sightRange that was not reported is given up at once.
				target = null;
				break;
			}
			yield return null;
		}
	}

	// -----------------------------------------------------------
	// Function	: Retreat
	// Description	: disable any motion in global ai behaviour
	// -----------------------------------------------------------
	public virtual IEnumerator  Retreat ( Vector3 position  )
	{
		// The retreat lasts as long as covering retreatDistance at runSpeed would take, for
		// example 3 / 6 = 0.5 s. Backward retreats walk straight back along the current facing.
		float timeout = retreatDistance / animalMovement.runSpeed;
		while(timeout > 0)
		{
			SetHeadLookEffect(target, 0f, 1f, 10f);
			SetSpeed(animalMovement.runSpeed);

			if(retreatBackwards)
				MoveBackwards(position);
			else
				FindPath(position);

			timeout -= Time.deltaTime;
			yield return null;
		}
		// Clearing retreat allows AttackPlayer another retreat roll on a later frame.
		retreat = false;
	}

	// -----------------------------------------------------------
	// Function	: SearchPlayer
	// Description	: timeout when ai lost sight with the player
	// -----------------------------------------------------------
	public virtual IEnumerator  SearchPlayer ( Transform @object  )
	{
		// A search for the current target lasts between searchTimeMin and searchTimeMax; any other
		// object, such as the player in GoTogether, gets a whole number of seconds from 60 to 119.
		float timeout = !(@object == target) ? UnityEngine.Random.Range(60, 120) : UnityEngine.Random.Range(searchTimeMin, searchTimeMax);
		// For roughly the first intuitiveSearchTime seconds the goal follows the target's true
		// position even unseen; after that it freezes. Example: timeout 40 and intuitiveSearchTime
		// 4 give about 4 s of tracking.
		float predictionTimer = timeout - UnityEngine.Random.Range(0.8f, 1.25f) * intuitiveSearchTime;
		float runTimer = timeout - 1f;
		Vector3 rootPos = @object.root.position;

		while(timeout > 0)
		{
			// The search stops when its object is gone or danger appears, and for a friendly
			// animal looking for the player also when the player is seen or farther than
			// playerLostDistance.
			if(@object == null || !@object.gameObject.activeInHierarchy || danger || dangerEnemy != null || 
			   (friendly && @object == LevelStatus.player.playerTransform && (CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance) ||
				!(Vector3.Distance(t.position, LevelStatus.player.playerTransform.position) <= playerLostDistance))))
				yield break;

			// find cloest enemy or player
			if(FindClosest() != null)
				target = FindClosest().transform;

			// look for player or enemy
			if(CanSeeTarget(target, sightRange))
				yield break;

			// if have point to update last object position
			if(@object == target)
			{ 
				// After the tracking window, rootPos keeps the last position it recorded.
				if(!(timeout <= predictionTimer))
					rootPos = target.root.position;
			}
			else
				rootPos = LevelStatus.player.playerTransform.root.position;

			// simulate genuine behaviour
			if(@object == target && barkSound.Length != 0 && !(Time.time <= barkTimer) && !attack && !playing)
			{
				StartCoroutine(PlaySounds(barkSound[UnityEngine.Random.Range(0, barkSound.Length)], vol));
				barkTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * barkInterval;
			}

			// With A* and the path end reached, the animal stands and looks around; during the
			// first second it moves at attackSpeed, then at runSpeed.
			if(usePathfinding == AnimalPathType.AStar && reachedEndOfPath)
			{ 
				SetSpeed(0);
				SetHeadLookEffect(@object, 0f, 0f, 5f);
			}
			else if(!(timeout <= runTimer))
			{
				SetSpeed(attackSpeed);
				SetHeadLookEffect(@object, 0f, 1f, 10f);
			}
			else
			{ 
				SetSpeed(animalMovement.runSpeed);
				SetHeadLookEffect(@object, 0f, 0f, 5f);
			}

			FindPath(rootPos);

			timeout -= Time.deltaTime;
			yield return null;
		}
	}

	// -----------------------------------------------------------
	// Function	: SetHeadLookEffect
	// Description	: smoothly control head look
	// -----------------------------------------------------------
	public virtual void  SetHeadLookEffect ( Transform targetTransform ,   float aimed ,   float notAimed ,   float speed  )
	{
		if(headLookControl == null) return;

		// A dead animal that is not a ragdoll lets the head-look effect fade to zero.
		if(cd.isDead && !cd.isRagdoll)
		{ 
			aimed    = 0;
			notAimed = 0;
		}

		headLookControl.targetTransform = targetTransform;
		// Each segment's effect eases toward the aimed or not-aimed weight; the fraction per frame
		// is Time.deltaTime times speed, so speed 10 at 60 fps closes one sixth of the gap each
		// frame.
		for(int n = 0;n < headLookControl.segments.Length;n++)
			headLookControl.segments[n].effect = Mathf.Lerp(headLookControl.segments[n].effect, !headLookControl.segments[n].useForAiming ? notAimed : aimed, Time.deltaTime * speed);
	}
	
	// -----------------------------------------------------------
	// Function	: RotateTowards
	// Description	: rotate based on position and speed
	// -----------------------------------------------------------
	public virtual void  RotateTowards ( Vector3 position  )
	{
		// Stops the animal and only sets the direction to turn toward.
		SetSpeed(0);

		Vector3 relative = position - t.position;
		relative.y = 0;

		Debug.DrawRay(t.position, relative * relative.magnitude, Color.magenta);

		facingDirection = relative;
		if(facingDirection.magnitude > 1)
			facingDirection = facingDirection.normalized;
	}
	
	// -----------------------------------------------------------
	// Function	: MoveTowards
	// Description	: move based speed and direction
	// -----------------------------------------------------------
	public virtual void  MoveTowards ( Vector3 position  )
	{
		// No movement during a damage reaction or after death.
		if(animalDamage.noRepeat || cd.isDead) return;

		Vector3 relative = position - t.position;
		relative.y = 0;

		Debug.DrawRay(t.position, relative * relative.magnitude, Color.green);

		// rotate based on speed
		facingDirection = relative;
		if(facingDirection.magnitude > 1)
			facingDirection = facingDirection.normalized;

		// With a positive minMovementSpeed, the speed limit is scaled by how far the target lies
		// ahead: 60 degrees off gives half speed, and anything behind gives 0, which zeroes the
		// input so the animal turns in place first. Callers set the speed with SetSpeed
		// beforehand, since this multiplies the current limit.
		if(animalMovement.minMovementSpeed > 0)
		{
			// movement direction
			Vector3 facing     = t.TransformDirection(Vector3.forward);
			float facingAmount = Vector3.Dot(facing, relative.normalized);
			facingAmount       = Mathf.Clamp01(facingAmount);
			cm.movement.maxForwardSpeed = cm.movement.maxForwardSpeed * facingAmount;
		}

		Vector3 vec = Vector3.forward;
		if(vec.magnitude > 1)
			vec = vec.normalized;

		// The animal always pushes along its own forward axis; steering comes only from
		// UpdateFacingDirection turning toward facingDirection.
		cm.inputMoveDirection = cm.movement.maxForwardSpeed <= animalMovement.minMovementSpeed ? Vector3.zero : t.TransformDirection(vec);
	}
	
	// -----------------------------------------------------------
	// Function	: MoveBackwards
	// Description	: if back movement is activated
	// -----------------------------------------------------------
	public virtual void  MoveBackwards ( Vector3 position  )
	{
		if(animalDamage.noRepeat || cd.isDead) return;

		Vector3 relative = position - t.position;
		relative.y = 0;

		Vector3 vec = -Vector3.forward;
		if(vec.magnitude > 1)
			vec = vec.normalized;

		// Pushes along the local backward axis while the facing stays unchanged.
		cm.inputMoveDirection = t.TransformDirection(vec);
	}

	// -----------------------------------------------------------
	// Function	: UpdateFacingDirection
	// Description	: rotate towards the facing direction
	// -----------------------------------------------------------
	public virtual void  UpdateFacingDirection ()
	{
		// No turning while the CharacterMotor's control is off, during a damage reaction or after
		// death.
		if(!cm.canControl || animalDamage.noRepeat || cd.isDead) return;

		if(facingDirection.sqrMagnitude > 0.01f)
		{
			// In the air the turn rate is scaled by the ratio of air to ground acceleration.
			float rot = cm.grounded ? animalMovement.maxRotationSpeed : animalMovement.maxRotationSpeed * cm.movement.maxAirAcceleration / cm.movement.maxGroundAcceleration;
			
			// Turns by at most the rate times the frame time; for example 270 degrees per second
			// at 60 fps gives 4.5 degrees per frame, and projecting onto the plane keeps the
			// animal upright.
			Vector3 newForward = ConstantSlerp(t.forward, facingDirection, rot * Time.deltaTime);
			newForward = ProjectOntoPlane(newForward, t.up);
			t.rotation = Quaternion.LookRotation(newForward, t.up);
		}
	}
	
	// -----------------------------------------------------------
	// Function	: ProjectOntoPlane
	// Description	: project vector onto plane
	// -----------------------------------------------------------
	public virtual Vector3 ProjectOntoPlane ( Vector3 v ,   Vector3 normal  )
	{
		// Removes the part of v along normal and leaves the part in the plane.
		return v - Vector3.Project(v, normal);
	}
	
	// -----------------------------------------------------------
	// Function	: ConstantSlerp
	// Description	: rotate vector by a constant angle
	// -----------------------------------------------------------
	public virtual Vector3 ConstantSlerp ( Vector3 from ,   Vector3 to ,   float angle  )
	{
		// The fraction is the allowed angle divided by the remaining angle, capped at 1. Example:
		// 4.5 degrees of a remaining 90 gives 0.05; when the remaining angle is smaller than the
		// allowed one, the result lands exactly on the destination direction.
		float value = Mathf.Min(1, angle / Vector3.Angle(from, to));
    	return Vector3.Slerp(from, to, value);
	}
	
	// -----------------------------------------------------------
	// Function	: PickNextWaypoint
	// Description	: find random next waypoint or go in backwards direction
	// -----------------------------------------------------------
	public virtual AutoWayPoint  PickNextWaypoint ( AutoWayPoint currentWaypoint  )
	{
		AutoWayPoint result;

		// return next waypoint if connected
		if(!danger && dangerEnemy == null && currentWaypoint != null && currentWaypoint.nextWaypoint != null)
			result = currentWaypoint.nextWaypoint;
		else
		{
			// if ai is at danger try different direction than player
			Vector3 dangerDir = dangerEnemy != null ? t.position - dangerEnemy.position : t.TransformDirection(Vector3.forward);

			AutoWayPoint closest = currentWaypoint;
			float closestDist = 1000000f;
			float bestDot = -10f;

			// go through connected waypoints to find closest one
			for(int n = 0;n < (!danger && dangerEnemy == null ? currentWaypoint.connected.Count : LevelStatus.waypoints.Count);n++)
			{
				AutoWayPoint waypoint = !danger && dangerEnemy == null ? currentWaypoint.connected[n] : LevelStatus.waypoints[n];
				if(waypoint != null)
				{
					Vector3 waypointPos = waypoint.transform.position;
					// The current waypoint is never chosen again, and under danger waypoints at or
					// below the water level are skipped.
					if(waypoint != currentWaypoint && !(danger && waypointPos.y <= cd.waterLevel))
					{
						if(danger)
						{
							// find closest waypoint
							float waypointDist = Vector3.Distance(waypointPos, t.position);
							// Under danger the nearest remaining waypoint wins.
							if(!(waypointDist >= closestDist))
							{
								closestDist = waypointDist;
								closest = waypoint;
							}
						}
						else
						{
							// find closest direction to player or the furthest from enemy
							Vector3 dir = Vector3.Normalize(waypointPos - t.position);
							float dot = Vector3.Dot(dir, dangerDir);
							if(!(dot <= bestDot))
							{ 
								bestDot = dot;
								closest = waypoint;
							}
						}
					}
				}
			}
			// If no candidate qualifies, the current waypoint is returned.
			result = closest;
		}
		return result;
	}

	// -----------------------------------------------------------
	// Function	: FindClosest
	// Description	: find closest enemy that is in view
	// -----------------------------------------------------------
	public virtual GameObject  FindClosest ()
	{ 
		List<GameObject> all = new List<GameObject>();
		GameObject[] friends;
		GameObject[] enemies;

		// Non-friendly animals hunt the player and "Friend" objects; friendly ones look for
		// "Enemy" objects.
		if(!friendly)
		{
			if(LevelStatus.player != null)
				all.Add(LevelStatus.player.playerObject);
			friends = GameObject.FindGameObjectsWithTag("Friend");
			foreach(GameObject friend in friends) 
				all.Add(friend);
		}
		else
		{ 
			enemies = GameObject.FindGameObjectsWithTag("Enemy"); 
			foreach(GameObject enemy in enemies) 
				all.Add(enemy);
		}

		GameObject bestOne = null;
		float closestDist  = Mathf.Infinity;
		Vector3 pos        = t.position;

		for(int n = 0;n < all.Count;n++)
		{ 
			Vector3 offset = all[n].transform.position - pos;
			float sqrDist = offset.sqrMagnitude;
			// Squared distances are enough for ordering; only candidates visible within sightRange
			// count, so the result is null when none is seen.
			if(!(sqrDist >= closestDist) && CanSeeTarget(all[n].transform, sightRange))
			{ 
				bestOne = all[n];
				closestDist = sqrDist;
			}
		}
		return bestOne;
	}
	
	// -----------------------------------------------------------
	// Function	: PlayStepSounds
	// Description	: play animal step sounds when they are walking or running
	// -----------------------------------------------------------
	public virtual IEnumerator  PlayStepSounds ()
	{
		if(cd.isDead)
			yield break;

		if(controller == null)
			yield return controller != null;

		while(true)
		{ 
			// Steps sound only while grounded, moving faster than 0.3 and not underwater;
			// otherwise the check repeats next frame.
			if(!controller.isGrounded || velocityMagnitude <= 0.3f || cd.underWater)
				yield return null;
			else
			{
				au.clip = cm.movement.maxForwardSpeed > animalMovement.walkSpeed ? runSounds[UnityEngine.Random.Range(0, runSounds.Length)] : 
					walkSounds[UnityEngine.Random.Range(0, walkSounds.Length)];
				
				// Step sounds play at half the base volume.
				au.volume = vol * 0.5f;

				// Each step starts at a random point in the first half of its clip, and the loop
				// waits for the rest. Example: a 0.8 s clip started at 0.3 s waits 0.5 s.
				float stepTime = UnityEngine.Random.Range(0, au.clip.length * 0.5f);
				au.time = stepTime;

				au.Play();
				yield return new WaitForSeconds(au.clip.length - stepTime);
			}
		}
	}

	// -----------------------------------------------------------
	// Function	: PlaySounds
	// Description	: calls to play animal sounds
	// -----------------------------------------------------------
	public virtual IEnumerator  PlaySounds ( AudioClip sound ,   float soundVolume  )
	{
		// playing stays true for the clip's length; the bark, growl, panic and idle code waits for
		// it, so those sounds do not overlap.
		if(sound == null || busy || cd.underWater || cd.isDead)
			yield break;
		playing = true;
		au.PlayOneShot(sound, soundVolume);
		yield return new WaitForSeconds(sound.length);
		playing = false;
	}

	// -----------------------------------------------------------
	// Function	: GridProjection
	// Description	: calculate ray to grid in order to prevent motorcycle sliding
	// -----------------------------------------------------------
	public virtual Vector3 GridProjection (Vector3 target, float gridProjectionDist)
	{
		Vector3 projectPlayerPos;
		
		// check if there is distance to the hit and save the position
		RaycastHit hit = new RaycastHit();
		// Casts down at most gridProjectionDist and returns the hit point, or the input point when
		// nothing is hit.
		if(Physics.Raycast(target, -Vector3.up, out hit,  gridProjectionDist, gridProjectionMask.value)) 
		{
			// draw line to the point
			Debug.DrawRay(target, -Vector3.up * hit.distance,  Color.cyan);
			projectPlayerPos = hit.point;
		}
		else
			projectPlayerPos = target;
		return projectPlayerPos;
	}

	// -----------------------------------------------------------
	// Function	: PlayDamageAnim
	// Description	: calls to play damage animation
	// -----------------------------------------------------------
	public virtual IEnumerator  PlayDamageAnim ( DamageInfo damageInfo  )
	{
		// A dead animal plays a reaction only if death clips exist; a living one only when not
		// attacking, not already reacting, and some impact set exists.
		if(cd != null && (cd.hitPoints <= 0 ? animalDamage.deathFront.Length != 0 :
					(!attack && !animalDamage.noRepeat && (animalDamage.impactFront.Length != 0 || animalDamage.impactHeavyFront.Length != 0))))
		{
			// Heavy hits use the heavy set when it exists; normal hits use it only when there is
			// no normal set.
			bool heavyTest = damageInfo.heavyDamage ? animalDamage.impactHeavyFront.Length != 0 : (animalDamage.impactFront.Length == 0 ? animalDamage.impactHeavyFront.Length != 0 : false);
		
			// These flags lock out MoveTowards, Shoot, sounds and a second reaction until the clip
			// ends.
			animalDamage.noRepeat = true;
			busy = true;
		
			StopIdle();
		
			// direction points back toward where the hit came from; the move pushes the animal
			// impactForce along the hit itself.
			Vector3 direction = -damageInfo.direction;
			direction.y       = 0;
			direction         = direction.normalized;
			controller.Move(controller.velocity * Time.deltaTime - direction * animalDamage.impactForce);
		
			direction = t.InverseTransformDirection(direction);
		
			if(cd.hitPoints <= 0 || animalDamage.stopOnImpact)
				cm.canControl = false;

			// A dead animal's lookFrom is retagged "Flesh", which takes it out of tag-based
			// searches; IsDead restores the tag.
			if(cd.isDead)
				lookFrom.tag = "Flesh";

			// The dominant local axis picks the set: source ahead gives front (0), behind gives
			// back (1), left gives 2 and right gives 3 for the Animator. Example: a local
			// direction of (0.3, 0, -0.9) gives back.
			if(Mathf.Abs(direction.z) >= Mathf.Abs(direction.x))
			{
				if(direction.z > 0)
				{
					if(avatar != null)
						avatar.SetFloat("damage", 0);

					if(cd.hitPoints > 0)
						animalDamage.damageAnimation = !heavyTest ? animalDamage.impactFront[UnityEngine.Random.Range(0, animalDamage.impactFront.Length)] : animalDamage.impactHeavyFront[UnityEngine.Random.Range(0, animalDamage.impactHeavyFront.Length)];
					else if(animalDamage.deathFront.Length != 0)
						animalDamage.damageAnimation = animalDamage.deathFront[UnityEngine.Random.Range(0, animalDamage.deathFront.Length)];
				}
				else
				{
					if(avatar != null)
						avatar.SetFloat("damage", 1);

					if(cd.hitPoints > 0)
						animalDamage.damageAnimation = !heavyTest ? animalDamage.impactBack[UnityEngine.Random.Range(0, animalDamage.impactBack.Length)] : animalDamage.impactHeavyBack[UnityEngine.Random.Range(0, animalDamage.impactHeavyBack.Length)];
					else if(animalDamage.deathFront.Length != 0)
						animalDamage.damageAnimation = animalDamage.deathBack[UnityEngine.Random.Range(0, animalDamage.deathBack.Length)];
				}
			}
			else
			{
				if(direction.x < 0)
				{
					if(avatar != null)
						avatar.SetFloat("damage", 2);

					if(cd.hitPoints > 0)
						animalDamage.damageAnimation = !heavyTest ? animalDamage.impactLeft[UnityEngine.Random.Range(0, animalDamage.impactLeft.Length)] : animalDamage.impactHeavyLeft[UnityEngine.Random.Range(0, animalDamage.impactHeavyLeft.Length)];
					else if(animalDamage.deathFront.Length != 0)
						animalDamage.damageAnimation = animalDamage.deathLeft[UnityEngine.Random.Range(0, animalDamage.deathLeft.Length)];
				}
				else
				{
					if(avatar != null)
						avatar.SetFloat("damage", 3);

					if(cd.hitPoints > 0)
						animalDamage.damageAnimation = !heavyTest ? animalDamage.impactRight[UnityEngine.Random.Range(0, animalDamage.impactRight.Length)] : animalDamage.impactHeavyRight[UnityEngine.Random.Range(0, animalDamage.impactHeavyRight.Length)];
					else if(animalDamage.deathFront.Length != 0)
						animalDamage.damageAnimation = animalDamage.deathRight[UnityEngine.Random.Range(0, animalDamage.deathRight.Length)];
				}
			}
			
			// A dead animal's deathTime is set to the death clip's length.
			cd.deathTime = cd.hitPoints <= 0 ? animalDamage.damageAnimation.length : 0;

			if(a != null)
			{
				AnimationState state = a[animalDamage.damageAnimation.name];
				state.time = 0;
				state.wrapMode = WrapMode.ClampForever;
				a.CrossFade(animalDamage.damageAnimation.name, 0.1f);
			}
			else if (cd.hitPoints <= 0)
				avatar.SetBool("death", true);
			else
				avatar.SetTrigger(!heavyTest ? "medDamageTrigger" : "heavyDamageTrigger");

			yield return new WaitForSeconds(animalDamage.damageAnimation.length);

			// Only a surviving animal gets control and movement back; a dead one stays locked
			// until IsDead runs.
			if(cd.hitPoints > 0)
			{
				if(a != null)
				{
					if(animalNoLocomotion.hasNoLocomotion)
						a.Stop(animalDamage.damageAnimation.name);
					else if(grounded)
						a.CrossFade(locomotionAnim, 0.1f);
				}

				if(animalDamage.stopOnImpact)
					cm.canControl = true;
				busy = false;
				animalDamage.noRepeat = false;
			}
		}
	}
	
	// -----------------------------------------------------------
	// Function	: IsDead
	// Description	: reset all bools and setup animations
	// -----------------------------------------------------------
	public virtual void  IsDead ()
	{
		// Resetting currentWaypoint and oldDestination makes the next A* request in FindPath go
		// through without waiting.
		currentWaypoint = transform.position;
		oldDestination = currentWaypoint;
	
		playerDetected = false;
		busy = false;
		attack = false;
		strike = false;
		danger = false;
		dangerEnemy = null;
		playing = false;
		animalDamage.noRepeat = false;
		
		if(lookFrom.CompareTag("Flesh"))
			lookFrom.tag = lookFromTag;
		// grounded is set false so that the next ground contact runs the landing branch in Update
		// and restores the movement animation.
		if(animalJumping.doJumping)
			grounded = false;

		StopIdle();
		
		if(cm != null)
			cm.canControl = true;
		if(a != null)
		{
			if(attackAnimation != null)
				a.Stop(attackAnimation.name);
			if(animalDamage.damageAnimation != null)
				a.Stop(animalDamage.damageAnimation.name);
			// Without hasNoLocomotion the locomotion clip is started again after the attack and
			// damage clips are stopped.
			if(a != null && !animalNoLocomotion.hasNoLocomotion)
				a.Play(locomotionAnim);
		}
		else if(avatar != null)
		{
			avatar.SetBool("jump", false);
			avatar.SetBool("death", false);
		}
	}
}

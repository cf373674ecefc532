/*
 * Runs a friendly NPC as a set of coroutines. Patrol loops once per frame and hands control to
 * StopAttack when in danger, to Flee or AttackPlayer when an enemy is seen or passed on by another
 * friend, to GoTogether to follow the player, and to Idle at waypoints, waiting for each before it
 * resumes. All movement goes through FindPath, which uses a NavMeshAgent, an A* helper reached by
 * SendMessage, or straight steering, and then gives AIAnimation a flattened direction. Message
 * handlers (Danger, DangerEnemy, SetEnemy, Command*) write shared flags such as closestEnemy,
 * danger, dangerEnemy, wasReceived and commandMove, and the loops read those flags to decide when
 * to break out. Speech is throttled by per-category timers and by one playing flag.
 */
#pragma warning disable 109

using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using FriendlyPathType = EnemyPathType;

/// <summary>
/// A component added per friendly NPC; OnEnable starts the coroutine chain and OnDisable stops all
/// of it.
/// </summary>
[System.Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Friendly AI")]
public class FriendlyAI : MonoBehaviour
{
	/// <summary>
	/// Filled in Start; FindPlayer waits a frame when it is still null, because OnEnable runs
	/// before Start.
	/// </summary>
	[HideInInspector]
	public AIAnimation aiAnim;
	
	public string friendName = "John";
	public Texture avatar;
	public Texture deactivatedAvatar;
	
	/// <summary>
	/// The current target. FindClosest results, SetEnemy and ForceEnemy set it, and the attack and
	/// search loops clear it once the target is lost.
	/// </summary>
	[HideInInspector]
	public Transform closestEnemy;
	
	/// <summary>
	/// Base length of an Idle pause. It is copied from each waypoint's pauseTime, and CommandStop
	/// and CommandMove set it to 1800 so a commanded NPC waits 1350–2250 seconds after the
	/// 0.75–1.25 scaling.
	/// </summary>
	float patrolPauseTime = 10;
	
	public float attackRange = 50;
	/// <summary>
	/// Clamped to 0..1 and tested against Random.value at each engagement, so 0.25 flees in about
	/// one engagement in four.
	/// </summary>
	public float fleeProbability;
	public float minFleeTime = 10;
	public float fleeDistance = 5;
	
	public float shootRange = 30;
	/// <summary>
	/// If the enemy's distance moves more than this from currDistance, the next burst fires before
	/// shootTimer runs out.
	/// </summary>
	public float shootDistStep = 5;
	/// <summary>
	/// Base pause between bursts, scaled by 0.75–1.25 into shootTimer after each burst.
	/// </summary>
	public float shootTimeStep = 5;
	public float shootAngle = 4;
	/// <summary>
	/// Inside this distance the NPC stops chasing and may fire again on the next loop without
	/// waiting for shootTimer.
	/// </summary>
	public float dontComeCloserRange = 5;
	
	/// <summary>
	/// Lets SetEnemy accept targets that are neither player nor friend, but only while no move or
	/// cease-fire command is active.
	/// </summary>
	public bool receiveEnemies;
	[HideInInspector]
	public bool wasDetected;
	
	[HideInInspector]
	public bool playerDetected;
	public bool shootEnemies = true;
	
	public bool moveTowardsEnemies = true;
	public bool searchForEnemies = true;
	/// <summary>
	/// A shorter sight range, used in place of attackRange under cease-fire or during an unfinished
	/// move command.
	/// </summary>
	public float moveOnRange = 10;
	public float searchTimeMin = 15;
	public float searchTimeMax = 30;
	/// <summary>
	/// Roughly how long SearchPlayer keeps following an enemy's live position before it heads for
	/// the last tracked spot.
	/// </summary>
	float intuitiveSearchTime = 4;
	
	/// <summary>
	/// The interval range sets how long Shoot aims before firing; the burstTime range sets how long
	/// it keeps calling Fire.
	/// </summary>
	public float burstIntervalMin = 0.5f;
	public float burstIntervalMax = 1;
	public float burstTimeMin = 0.05f;
	public float burstTimeMax = 0.3f;
	
	Transform t;
	/// <summary>
	/// Earliest time at which FindPath may request a new route; -1 lets the first call through.
	/// </summary>
	float repathTimer = -1;
	
	/// <summary>
	/// Passed to LevelStatus.FindClosest, so the NPC only patrols waypoints from this group.
	/// </summary>
	public string waypointsGroupName = "Shared";
	public float pickNextWaypointDistance = 2;
	[HideInInspector]
	public Vector3 waypointPosition;
	
	[HideInInspector]
	public bool danger;
	/// <summary>
	/// The attacker reported through DangerEnemy. While it is set, Patrol runs StopAttack and
	/// PickNextWaypoint steers away from it.
	/// </summary>
	Transform dangerEnemy;
	[HideInInspector]
	public bool idle;

	/// <summary>
	/// An offset in the player's root space; GoTogether walks to this point, not to the player's
	/// origin.
	/// </summary>
	public Vector3 offsetFromPlayer;
	/// <summary>
	/// minDistanceToPlayer and maxDistanceToPlayer form a hysteresis band: the NPC approaches until
	/// within min, then stays put until the player moves past max.
	/// </summary>
	public float minDistanceToPlayer = 3;
	public float maxDistanceToPlayer = 6;
	public float playerLostDistance = 50;
	public bool avengeForFriendKill = true;
	public bool isRecruit;

	public AudioClip[] playerDetectionSound;
	public AudioClip[] playerDetectionTransmit;
	public AudioClip[] conversationSound;
	public AudioClip[] conversationTransmit;
	
	public AudioClip[] enemyDetectionSound;
	public AudioClip[] enemyDetectionTransmit;
	public float enemyDetectionInterval = 10;
	/// <summary>
	/// Every voice timer starts at -1 so its first check passes. Each use then sets it to now plus
	/// the interval times 0.75–1.25.
	/// </summary>
	float enemyDetectionTimer = -1;
	
	public AudioClip[] panicSound;
	public AudioClip[] panicTransmit;
	public float panicInterval = 6;
	public float panicRepathInterval = 1;
	
	public AudioClip[] beforeShootSound;
	public AudioClip[] beforeShootTransmit;
	public float beforeShootInterval = 10;
	
	public AudioClip[] playerSearchSound;
	public AudioClip[] playerSearchTransmit;
	public float playerSearchInterval = 30;
	
	public AudioClip[] enemySearchSound;
	public AudioClip[] enemySearchTransmit;
	public float enemySearchInterval = 30;
	
	public AudioClip[] enemyDeadSound;
	public AudioClip[] enemyDeadTransmit;
	public float enemyDeadInterval = 10;
	
	public AudioClip[] numberedSound;
	public AudioClip[] numberedTransmit;

	public AudioClip[] confirmOrderSound;
	public AudioClip[] confirmOrderTransmit;
	public AudioClip[] confirmMoveSound;
	public AudioClip[] confirmMoveTransmit;
	public AudioClip[] readySound;
	public AudioClip[] readyTransmit;
	
	public Transform lookFrom;
	/// <summary>
	/// -1 sets every layer bit, so line-of-sight casts hit all layers unless this is narrowed in
	/// the Inspector.
	/// </summary>
	public LayerMask lookFromLayerMask = -1;
	public LayerMask gridProjectionMask;
	
	/// <summary>
	/// Selects which branch of FindPath steers: agent corners, A* waypoints, or the straight line
	/// to the destination.
	/// </summary>
	public FriendlyPathType usePathfinding = FriendlyPathType.None;
	public float repathRate = 1;
	
	HeadLookController headLookControl;
	AIWeapons aiWeapons;
	AimWeapons[] aimWeapons;
	AimOffscreen aimOffscreen;
	NavMeshAgent agent;
	AutoWayPoint curWayPoint;
	AutoWayPoint prevWayPoint;
	/// <summary>
	/// The next A* corner. Apart from OnEnable's reset, it changes only through the CurrentWaypoint
	/// message.
	/// </summary>
	Vector3 currentWaypoint;
	Vector3 initialPosition;
	/// <summary>
	/// The last destination sent to a planner. Repeating it lengthens the repath wait by 5 seconds.
	/// </summary>
	Vector3 oldDestination;
	/// <summary>
	/// The distance at which the last burst was fired. AttackPlayer compares the current distance
	/// with it to decide whether to fire early.
	/// </summary>
	float currDistance;
	
	/// <summary>
	/// Deadline that ends StopAttack, set to minFleeTime scaled by 0.75–1.25.
	/// </summary>
	float stopTimeout;
	float panicTimer = -1;
	float panicRepathTimer = -1;
	float shootTimer = -1;
	float beforeShootTimer = -1;
	float playerSearchTimer = -1;
	float enemySearchTimer = -1;
	float enemyDeadTimer = -1;
	float orderMoveTimer = -1;
	/// <summary>
	/// Facing tolerance in degrees; GoTogether only rotates toward the player or enemy when the
	/// angle exceeds it.
	/// </summary>
	float angleToPlayer = 90;
	float randomValue = 0.5f;
	/// <summary>
	/// Stops Crouch from running twice at once while its random delay is pending.
	/// </summary>
	bool busy;
	bool wasReceived;
	/// <summary>
	/// GoTogether's hysteresis state: true once within minDistanceToPlayer, false again when the
	/// player moves beyond maxDistanceToPlayer.
	/// </summary>
	bool reached;
	/// <summary>
	/// Speech lock shared by MaySpeak and IndexedSpeak, so a new clip is skipped while one is still
	/// playing.
	/// </summary>
	bool playing;
	/// <summary>
	/// Saved in Start so OnEnable can restore the tag after PlayDamageAnim changes it to "Flesh".
	/// </summary>
	string lookFromTag = "Friend";
	float currLookFromY;

	/// <summary>
	/// Set once the greeting has played or the player starts close and visible, so the greeting
	/// plays at most once.
	/// </summary>
	[HideInInspector]
	public bool playerDetection;
	/// <summary>
	/// commandMove marks an active order, and commandMoveReached records arrival at its point.
	/// Patrol, GoTogether and SearchPlayer all check them.
	/// </summary>
	[HideInInspector]
	public bool commandMove;
	[HideInInspector]
	public bool commandMoveReached;
	[HideInInspector]
	public bool commandCease;
	
	AudioSource au;
	/// <summary>
	/// The AudioSource volume captured in Start. It is reapplied before each clip and also used for
	/// the clips sent to the player.
	/// </summary>
	float vol;
	
	// Find player
	public virtual IEnumerator FindPlayer()
	{
		// Yields one frame when Start has not yet cached the components, so aimWeapons is filled
		// before it is used.
		if (aiAnim == null) yield return null;
		
		if (aimWeapons.Length > 0)
		{
			foreach (AimWeapons aimWeapon in aimWeapons)
			{
				aimWeapon.on = false;
			}
		}
		// Patrol runs as its own coroutine, and FindPlayer ends here.
		StartCoroutine(Patrol());
	}
  
	public virtual void Start ()
	{
		t = transform;
		initialPosition = t.position;
		oldDestination = initialPosition;
		aiAnim = GetComponent<AIAnimation>();
		headLookControl = GetComponent<HeadLookController>();
		aiWeapons = GetComponent<AIWeapons>();
		aimWeapons = GetComponentsInChildren<AimWeapons>(true);
		aimOffscreen = GetComponentInChildren<AimOffscreen>();
		
		agent = GetComponent<NavMeshAgent>();
		if(agent != null)
		{
			// The agent only plans routes; AIAnimation moves the body, and Update writes the
			// transform back into nextPosition.
			agent.updatePosition = false;
			agent.updateRotation = false;
			agent.updateUpAxis = false;
		}
		
		// If the player is already within minDistanceToPlayer and visible at spawn, the greeting
		// is marked as done.
		if(CanSeeTarget(LevelStatus.player.playerTransform, minDistanceToPlayer)) playerDetection = true;

		lookFromTag = lookFrom.tag;
		currLookFromY = lookFrom.localPosition.y;
		au = GetComponent<AudioSource>();
		if (au != null) vol = au.volume;
	}
	
	public virtual void OnEnable ()
	{
		currentWaypoint = transform.position;
		oldDestination = currentWaypoint;
		currDistance = shootRange;
		// Recruits keep following the player across a disable and re-enable; other friends have to
		// detect the player again.
		if(!isRecruit) playerDetected = false;
		danger = false;
		dangerEnemy = null;
		playing = false;
		// Undoes the death retag from PlayDamageAnim when a dead NPC is re-enabled.
		if(lookFrom.CompareTag("Flesh")) lookFrom.tag = lookFromTag;
		StartCoroutine(FindPlayer());
	}
	
	public virtual void OnDisable ()
	{
		wasDetected = false;
		// Stops Patrol and every coroutine nested in it; OnEnable restarts the chain from
		// FindPlayer.
		StopAllCoroutines();
	}
	
	public virtual void Update ()
	{
		// Any alert state tells AIAnimation to stop waiting.
		aiAnim.stopWaiting = danger || dangerEnemy != null || wasDetected || wasReceived;
		
		if(agent != null)
		{
			// Keeps the agent's simulated position on the real transform, because updatePosition
			// is off.
			agent.nextPosition = t.position;
		}
		
		if(usePathfinding == FriendlyPathType.AStar)
		{
			Debug.DrawLine(t.position, currentWaypoint, Color.blue);
		}
		
		if(closestEnemy != null && closestEnemy.gameObject.activeInHierarchy) Debug.DrawLine(t.position, closestEnemy.position, Color.red);
		
		if(aiAnim.useCrouchLayer)
		{
			if(isRecruit && playerDetected)
			{
				// Recruits copy the player's crouch; Crouch applies the change after a delay, and
				// busy prevents repeated starts.
				if(LevelStatus.player.tpsAnim.crouch != aiAnim.crouch) StartCoroutine(Crouch());
			}
			else if(aiAnim.crouch) aiAnim.crouch = false;
		}
	}
	
	public virtual IEnumerator Crouch ()
	{
		if(busy) yield break;
		
		busy = true;
		// A random 1–3 second lag, after which the crouch state is checked again.
		yield return new WaitForSeconds(Random.Range(1.0f, 3.0f));
		
		// Crouch is set only if the NPC is still a following recruit and the player is still
		// crouched after the delay.
		aiAnim.crouch = isRecruit && playerDetected && LevelStatus.player.tpsAnim.crouch;
		
		if(aiAnim.crouch)
		{
			aiAnim.controller.height = aiAnim.crouchedControllerHeight;
			
			// Lifts the capsule so its bottom sits skinWidth above the pivot: height 1.2 and
			// skinWidth 0.08 give a center y of 0.68.
			float centerY = aiAnim.controller.height * 0.5f + aiAnim.controller.skinWidth;
			Vector3 center = aiAnim.controller.center;
			center.y = centerY;    
			aiAnim.controller.center = center;
			
			float currentY = aiAnim.crouchedLookFromY;
			Vector3 lookFromPosition = lookFrom.localPosition;
			lookFromPosition.y = currentY;
			lookFrom.localPosition = lookFromPosition;
		}
		else
		{
			aiAnim.controller.height = aiAnim.currControllerHeight;
			
			float centerY = aiAnim.controller.height * 0.5f + aiAnim.controller.skinWidth;
			Vector3 center = aiAnim.controller.center;
			center.y = centerY;    
			aiAnim.controller.center = center;
			
			float currentY = currLookFromY;
			Vector3 lookFromPosition = lookFrom.localPosition;
			lookFromPosition.y = currentY;
			lookFrom.localPosition = lookFromPosition;
		}
		
		busy = false;
	}
	
	public virtual void FindPath (Vector3 destination)
	{
		// FindPath is reached from other coroutines too, so a disabled component does not steer.
		if(!enabled) return;
		
		if(usePathfinding == FriendlyPathType.Internal)
		{
			if(!agent.enabled) agent.enabled = true;
			
			// Repaths when the agent has no path and none is pending, or when the repath timer has
			// run out. With repathRate 1 a new destination waits 0.75–1.25 s, and the same
			// destination waits 5 s more.
			if(!agent.hasPath && !agent.pathPending || (destination == oldDestination ? Time.time > repathTimer + 5 : Time.time > repathTimer))
			{
				oldDestination = destination;
				agent.destination = destination;
				repathTimer = Time.time + Random.Range(0.75f, 1.25f) * repathRate;
			}
			
			foreach(Vector3 point in agent.path.corners)
			{
				Debug.DrawRay(point, Vector3.up * 2, Color.yellow);
			}
			
			// Steers toward the agent's next corner instead of the final destination.
			MoveTowards(agent.steeringTarget);
		}
		else if(usePathfinding == FriendlyPathType.AStar)
		{
			// With the same destination and a corner that is not yet reached, the request waits 5
			// seconds longer. The route goes out by TargetPosition, and its corners come back
			// through CurrentWaypoint.
			if(destination == oldDestination && currentWaypoint != t.position ? Time.time > repathTimer + 5 : Time.time > repathTimer)
			{
				oldDestination = destination;
				SendMessage("TargetPosition", destination, SendMessageOptions.DontRequireReceiver);
				repathTimer = Time.time + Random.Range(0.75f, 1.25f) * repathRate;
			}
			
			MoveTowards(currentWaypoint);
		}
		else MoveTowards(destination);
	}
	
	public virtual void CurrentWaypoint (Vector3 position)
	{
		// Receives the next A* corner that FindPath steers toward.
		currentWaypoint = position;
	}

	public virtual void NextWaypoint ()
	{
		//search the nearest waypoint
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		// Moves on from the nearest waypoint in the group, so the next goal is not the point the
		// NPC is standing on.
		if(curWayPoint != null) curWayPoint = PickNextWaypoint(curWayPoint);
		prevWayPoint = curWayPoint;
	}
	
	public virtual IEnumerator Patrol ()
	{
		// Starts from the nearest waypoint in the group; a null result makes Patrol use
		// initialPosition.
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		prevWayPoint = curWayPoint;
		
		while(true)
		{
			// A lost or inactive target ends the alert and received-target states.
			if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy)
			{
				wasDetected = false;
				wasReceived = false;
			}
			
			// Only a visible enemy replaces closestEnemy, so a target received from another friend
			// survives while it is out of sight.
			if(FindClosest() != null) closestEnemy = FindClosest().transform;
			
			// Danger takes priority over everything; StopAttack runs until its own timeout or
			// until it sees an enemy.
			if(danger || dangerEnemy != null)
			{
				yield return StartCoroutine("StopAttack");
			}
			else
			{
				//search for a new enemy
				if(wasReceived && closestEnemy != null || CanSeeTarget(closestEnemy, commandCease || (commandMove && !commandMoveReached) ? moveOnRange : attackRange))
				{
					// The detection voice and the alert to nearby friends share one timer, so both
					// are throttled together.
					if((enemyDetectionSound.Length > 0 || enemyDetectionTransmit.Length > 0) && Time.time > enemyDetectionTimer)
					{
						StartCoroutine(MaySpeak(enemyDetectionSound, enemyDetectionTransmit, .3f));
						enemyDetectionTimer = Time.time + Random.Range(0.75f, 1.25f) * enemyDetectionInterval;
						SendEnemy(closestEnemy);
					}
					
					wasDetected = true;
					
					if (Random.value <= Mathf.Clamp01(fleeProbability))
					{
						yield return StartCoroutine("Flee");
						// After fleeing from the player or a friend, that target is dropped so the
						// NPC does not engage it.
						if(closestEnemy != null && (closestEnemy.CompareTag("Player") || closestEnemy.CompareTag("Friend"))) closestEnemy = null;
					}
					else if (shootEnemies)
					{
						// Without shootEnemies, and when it does not flee, the NPC only marks the
						// enemy as detected and carries on patrolling.
						yield return StartCoroutine("AttackPlayer");
					}
				}
				else
				{
					// Follows the player when no received target or active move order blocks it,
					// and the player is already known or visible within playerLostDistance.
					if(!wasReceived && closestEnemy != LevelStatus.player.playerTransform && (!commandMove || commandMoveReached) && (playerDetected || CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance)))
					{
						playerDetected = true;
						// An armed NPC with moveTowardsEnemies off stays on patrol instead of
						// following.
						if(!aiAnim.hasWeapon || moveTowardsEnemies)
						{
							yield return StartCoroutine("GoTogether");
						}
					}
				}
			}
			
			// Relaxes the head look toward the target at speed 5.
			SetHeadLookEffect(closestEnemy, 0, 0, 5);
			
			// During a command, waypointPosition holds the ordered point, so waypoint selection is
			// skipped.
			if(!commandMove)
			{
				if(curWayPoint == null) waypointPosition = initialPosition;
				else
				{
					waypointPosition = curWayPoint.transform.position;
					patrolPauseTime = curWayPoint.pauseTime;
				}
			}
			
			// A command counts as reached within 1 unit; a patrol waypoint counts as reached
			// within pickNextWaypointDistance.
			if(Vector3.Distance(waypointPosition, t.position) < (commandMove ? 1 : pickNextWaypointDistance))
			{
				if(commandMove && !commandMoveReached)
				{
					commandMoveReached = true;
					// orderMoveTimer stops the "ready" line from overlapping the move confirmation
					// played in the 3 seconds before.
					if((readySound.Length > 0 || readyTransmit.Length > 0) && Time.time > orderMoveTimer) StartCoroutine(CommandMoveReached());
				}
				
				if(curWayPoint != null && !commandMove)
				{
					prevWayPoint = curWayPoint;
					curWayPoint = PickNextWaypoint(curWayPoint);
				}
				
				// Every arrival pauses in Idle. During a command that pause is the long 1800-based
				// hold.
				yield return StartCoroutine("Idle");
			}
			else commandMoveReached = false;
			
			aiAnim.SetSpeed(!commandMove ? aiAnim.aiMovement.walkSpeed : aiAnim.aiMovement.runSpeed);
			// Runs every frame, so FindPath's timers decide how often a new route is actually
			// requested.
			FindPath(waypointPosition);
			yield return null;
		}
	}
	
	public virtual IEnumerator Flee ()
	{
		// The threat position is recorded once and refreshed only when the enemy is seen again
		// after the timeout.
		Vector3 enemyPos = closestEnemy.position;
		Vector3 enemyDirection = closestEnemy.position - t.position;
		enemyDirection.y = 0;
		Vector3 enemyPosition = t.position - enemyDirection * fleeDistance;
		// Base flee time; minFleeTime 10 gives 7.5–12.5 seconds.
		float timeout = Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
		while(true)
		{
			if(FindClosest() != null) closestEnemy = FindClosest().transform;
			
			//go away
			if (danger || Time.time > timeout)
			{
				// Once the timeout ends, an enemy still visible within 1.3 × attackRange (65 when
				// the range is 50) restarts the flee and alerts friends. Otherwise the NPC returns
				// to its waypoints.
				if(!danger && CanSeeTarget(closestEnemy, attackRange * 1.3f))
				{
					enemyPos = closestEnemy.position;
					SendEnemy(closestEnemy);
					timeout = Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
				}
				else
				{
					wasDetected = false;
					wasReceived = false;
					if(prevWayPoint != null)
						curWayPoint = PickNextWaypoint(prevWayPoint);
					break;
				}
			}

			// Panic lines are skipped underwater and while another clip is playing.
			if(!aiAnim.cd.underWater && panicSound.Length > 0 && Time.time > panicTimer && !playing)
			{
				StartCoroutine(MaySpeak(panicSound, panicTransmit, 0.3f));
				panicTimer = Time.time + Random.Range(0.75f, 1.25f) * panicInterval;
			}
			
			enemyDirection = Vector3.Normalize(enemyPos - t.position);
			enemyDirection.y = 0;
			// The flee point is recalculated each frame as fleeDistance units straight away from
			// the recorded threat.
			enemyPosition = t.position - enemyDirection * fleeDistance;
			SetHeadLookEffect(closestEnemy, 0, 0, 5);
			
			aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
			FindPath(enemyPosition);
			yield return null;
		}
	}
	
	public virtual void SetStopTimeout ()
	{
		// Shared by StopAttack and DangerEnemy, so a new attacker extends the current panic.
		stopTimeout = Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
	}
	
	public virtual IEnumerator StopAttack ()
	{
		// PickNextWaypoint uses the danger rules here: nearest above water, or away from
		// dangerEnemy.
		curWayPoint = PickNextWaypoint(curWayPoint);
		Transform tempDangerEnemy = dangerEnemy;
		
		SetStopTimeout();
		
		while(true)
		{
			if(FindClosest() != null) closestEnemy = FindClosest().transform;
			
			// Ends after the timeout unless the NPC is in danger and underwater. It also ends at
			// once when the NPC is not in danger and sees an enemy, so Patrol can engage it.
			if(Time.time > stopTimeout && (!danger || !aiAnim.cd.underWater) || !danger && CanSeeTarget(closestEnemy, attackRange))
			{
				// Underwater danger stays set, so Patrol returns here until the NPC surfaces.
				if(!aiAnim.cd.underWater) danger = false;
				wasDetected = false;
				wasReceived = false;
				dangerEnemy = null;
				
				if(prevWayPoint != null)
					curWayPoint = PickNextWaypoint(prevWayPoint);
				else
					curWayPoint = null;
				
				break;
			}

			if(!aiAnim.cd.underWater && panicSound.Length > 0 && Time.time > panicTimer && !playing)
			{
				StartCoroutine(MaySpeak(panicSound, panicTransmit, 0.3f));
				if(dangerEnemy != null) SendEnemy(dangerEnemy);
				panicTimer = Time.time + Random.Range(0.75f, 1.25f) * panicInterval;
			}
			
			SetHeadLookEffect(closestEnemy, 0, 0, 5);
			
			// Picks a new waypoint when the repath timer runs out, when the attacker changes, or
			// when the current waypoint is reached.
			if(Time.time > panicRepathTimer || (danger ? dangerEnemy != null : dangerEnemy != tempDangerEnemy) || curWayPoint != null && Vector3.Distance(curWayPoint.transform.position, t.position) < pickNextWaypointDistance)
			{
				// With general danger the attacker is forgotten, so the nearest waypoint wins and
				// no direction is avoided.
				if(danger) dangerEnemy = null;
				if(dangerEnemy != tempDangerEnemy) tempDangerEnemy = dangerEnemy;
				if(curWayPoint != null)
					curWayPoint = PickNextWaypoint(curWayPoint);
				
				panicRepathTimer = Time.time + Random.Range(0.75f, 1.25f) * panicRepathInterval;
			}
			
			if(curWayPoint != null)
			{
				aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
				FindPath(curWayPoint.transform.position);
			}
			
			yield return null;
		}
	}
	
	public virtual IEnumerator Idle ()
	{
		idle = true;
		wasDetected = false;
		// patrolPauseTime 10 gives an 7.5–12.5 second pause.
		float timeout = Random.Range(0.75f, 1.25f) * patrolPauseTime;
		while(timeout > 0)
		{
			if(FindClosest() != null) closestEnemy = FindClosest().transform;
			
			// Any alert, a visible enemy or a visible player cuts the pause short; the command
			// flags then stay unchanged.
			if(!idle || danger || dangerEnemy != null || wasReceived || CanSeeTarget(closestEnemy, attackRange) || CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
			{
				idle = false;
				yield break;
			}
			
			SetHeadLookEffect(closestEnemy, 0, 0, 5);
			aiAnim.SetSpeed(0);
			timeout -= Time.deltaTime;
			yield return null;
		}
		
		// Only a full timeout ends a command hold, which sends the NPC back to its waypoints.
		commandMove = false;
		commandMoveReached = false;
		idle = false;
	}
	
	public virtual IEnumerator GoTogether ()
	{
		reached = false;
		
		while(true)
		{
			// Without an active player object, the NPC stops following; only recruits stay marked
			// as following.
			if(LevelStatus.player == null || LevelStatus.player.playerObject.activeInHierarchy == false)
			{
				if(!isRecruit) playerDetected = false;
				yield break;
			}

			// Danger, a received target or an unfinished move order ends following, so Patrol can
			// handle it.
			if(!danger && dangerEnemy == null && (!commandMove || commandMoveReached) && !wasReceived)
			{
				if(FindClosest() != null) closestEnemy = FindClosest().transform;
				
				bool attackEnemy = false;
				if (CanSeeTarget(closestEnemy, attackRange))
				{
					wasDetected = true;
					attackEnemy = true;
					// A visible enemy hands control back to Patrol to fight. Under cease-fire the
					// NPC keeps following unless the enemy is within moveOnRange.
					if(!commandCease || CanSeeTarget(closestEnemy, moveOnRange)) yield break;
				}
				else
				{
					wasDetected = false;
					attackEnemy = false;
				}
				
				float distance = Vector3.Distance(t.position, LevelStatus.player.playerTransform.position);
				// Non-recruits lose the player beyond playerLostDistance; recruits keep following
				// at any distance.
				if(!isRecruit && distance > playerLostDistance)
				{
					playerDetected = false;
					yield break;
				}
				
				//player's direction
				Vector3 forward = t.TransformDirection(Vector3.forward);
				// The facing angle is measured to the enemy when one is visible, otherwise to the
				// player.
				Vector3 playerDir = !attackEnemy ? LevelStatus.player.playerTransform.position - t.position : closestEnemy.position - t.position;
				playerDir.y = 0;
				float facingAngle = Vector3.Angle(playerDir, forward);
				
				//----player----
				if(CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
				{
					// With min 3 and max 6, the NPC walks in until within 3 units, then does not
					// move again until the player is more than 6 away.
					if(!reached ? distance > minDistanceToPlayer : distance > maxDistanceToPlayer)
					{
						if(!commandMove)
						{
							// The NPC runs once it has reached the player or is within 0.5 of
							// playerLostDistance, and walks only at the edge of that range.
							aiAnim.SetSpeed(reached || distance <= (playerLostDistance - 0.5f) ? aiAnim.aiMovement.runSpeed : aiAnim.aiMovement.walkSpeed);
							FindPath(LevelStatus.player.playerTransform.root.TransformPoint(offsetFromPlayer));
						}
						else aiAnim.SetSpeed(0);
						if(distance > maxDistanceToPlayer) reached = false;
					}
					else
					{
						if(distance <= minDistanceToPlayer)
						{
							reached = true;
							// The greeting plays at most once, and not during a fight, but
							// playerDetection is set either way.
							if(!attackEnemy && facingAngle > angleToPlayer) RotateTowards(LevelStatus.player.playerTransform.position);
							
							if(playerDetectionSound.Length > 0 || playerDetectionTransmit.Length > 0) if(playerDetection == false) { if(!LevelStatus.fight) StartCoroutine(MaySpeak(playerDetectionSound, playerDetectionTransmit, 0.5f)); playerDetection = true; }
							
							//backward-walk the player
							if(distance < 1.5f && isRecruit && !commandMove && !commandMoveReached)
							{
								// A recruit closer than 1.5 units backs away until the player is
								// farther off.
								yield return StartCoroutine("StepBackwards", LevelStatus.player.playerTransform);
							}
						}
						
						aiAnim.SetSpeed(0);
						if (attackEnemy)
						{
							if (facingAngle > angleToPlayer) RotateTowards(closestEnemy.position);
							SetHeadLookEffect(closestEnemy, 0, 1, 10);
						}
						else SetHeadLookEffect(LevelStatus.player.playerTransform, 0, aiAnim.waiting ? 0 : 1, 10);
					}
				}
				else
				{
					// When the player is out of sight, the NPC searches for them, unless a command
					// holds it in place.
					if(distance > minDistanceToPlayer)
					{
						if(!commandMove)
						{
							yield return StartCoroutine("SearchPlayer", LevelStatus.player.playerTransform);
						}
						reached = false;
					}
					else
					{
						reached = true;
						aiAnim.SetSpeed(0);
						if (attackEnemy)
						{
							if (facingAngle > angleToPlayer) RotateTowards(closestEnemy.position);
							SetHeadLookEffect(closestEnemy, 0, 1, 10);
						}
						else SetHeadLookEffect(LevelStatus.player.playerTransform, 0, 0, 10);
					}
				}
			}
			else
				break;
			yield return null;
		}
	}
	
	public virtual bool CanSeeTarget (Transform target, float distanceToTarget)
	{
		// Null and inactive targets fail before any distance or physics check.
		if(target == null || !target.gameObject.activeInHierarchy) return false;
		if(Vector3.Distance(t.position, target.position) > distanceToTarget) return false;
		RaycastHit hit = new RaycastHit();
		// The first thing hit must be the target's own transform, so a hit on a child collider or
		// on cover counts as unseen.
		return Physics.Linecast(lookFrom.position, target.position, out hit, lookFromLayerMask.value) && hit.transform == target;
	}
	
	public virtual bool CanSeeAimed ()
	{
		// Aiming also fails while AIAnimation is busy.
		if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy || aiAnim.busy) return false;

		Transform weapon = null;
		if(aiWeapons.universalWeapons[aiWeapons.weaponIndex] != null) weapon = aiWeapons.universalWeapons[aiWeapons.weaponIndex].transform;

		if(aiWeapons.universalWeapons[aiWeapons.weaponIndex] != null)
		{
			RaycastHit hit = new RaycastHit();
			Vector3 toEnemy = closestEnemy.position - weapon.position;
			// Checks both the eye line and the barrel line, with the barrel ray limited to
			// attackRange; a clear or empty ray counts as aimed.
			bool isHit = Physics.Linecast(lookFrom.position, closestEnemy.position, out hit, lookFromLayerMask.value);
			if(isHit && hit.transform != closestEnemy) return false;
			isHit = Physics.Raycast(weapon.position, toEnemy, out hit, attackRange, lookFromLayerMask.value);
			if(isHit && hit.transform != closestEnemy) return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Starts general danger; Patrol moves into StopAttack on its next loop.
	/// </summary>
	public virtual void Danger () { danger = true; }
	
	public virtual void DangerEnemy (Transform enemy)
	{
		// An armed NPC does not treat the player or a friend as a danger enemy; an unarmed NPC
		// treats any attacker as one.
		if(!aiAnim.hasWeapon || !enemy.CompareTag("Player") && !enemy.CompareTag("Friend"))
		{
			dangerEnemy = enemy;
			SetStopTimeout();
		}
	}
	
	public virtual void SendEnemy (Transform enemy)
	{
		if(enemy == null) return;
		
		// Friends within attackRange on the look layers are notified, excluding this NPC's own
		// lookFrom.
		Collider[] colliders = Physics.OverlapSphere(t.position, attackRange, lookFromLayerMask);
		foreach (Collider collider in colliders)
		{
			if(collider.CompareTag("Friend") && collider.transform != lookFrom)
			{
				// While this NPC is alive, a player or friend attacker only makes the others
				// panic.
				if(aiAnim.cd.hitPoints > 0 && (enemy.CompareTag("Player") || enemy.CompareTag("Friend")))
				{
					collider.transform.root.SendMessage("DangerEnemy", enemy, SendMessageOptions.DontRequireReceiver);
					continue;
				}
				// After death, a player attacker is passed on unless Accedentally is true, and a
				// friend attacker is not passed on. Any other enemy is always passed on.
				if(enemy.CompareTag("Player") ? !Accedentally() : !enemy.CompareTag("Friend")) collider.transform.root.SendMessage("SetEnemy", enemy, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public virtual IEnumerator SetEnemy (Transform enemy)
	{
		// With avengeForFriendKill off, the player is never taken as a target.
		if(enemy == null || !avengeForFriendKill && enemy.CompareTag("Player")) yield break;
		yield return new WaitForSeconds(1);
		// After a one-second delay, the target is taken only if nothing active is targeted.
		// Enemies that are not player or friend also require receiveEnemies and no command.
		if(enemy != null && (enemy.CompareTag("Player") || enemy.CompareTag("Friend") || receiveEnemies && !commandMove && !commandCease) && (closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy))
		{
			closestEnemy = enemy;
			wasReceived = true;
			// A recruit that targets the player leaves the squad.
			if(isRecruit && enemy.CompareTag("Player")) ForceDismiss();
		}
	}
	
	public virtual void DamageEnemy (Transform enemy)
	{
		if(enemy == null) return;
		
		// Hits on the player or a friend are broadcast; other enemies are forced as targets on
		// this NPC.
		if(enemy.CompareTag("Player") || enemy.CompareTag("Friend")) SendEnemy(enemy);
		else StartCoroutine(ForceEnemy(enemy));
	}
	
	public virtual bool Accedentally ()
	{
		Transform weapons = LevelStatus.player.playerWeapons.transform;
		// True during a fight, or when the player's weapons point within 60 degrees of
		// PlayerSpeech.enemy.
		return LevelStatus.fight || (PlayerSpeech.enemy != null && Vector3.Angle(weapons.TransformDirection(Vector3.forward), PlayerSpeech.enemy.position - weapons.position) < 60);
	}

	public virtual IEnumerator ForceEnemy (Transform enemy)
	{
		// An enemy that is already visible needs no forcing; Patrol will find it.
		if(t != null && CanSeeTarget(enemy, attackRange)) yield break;

		closestEnemy = null;
		// The target is cleared for a second and then set as received, so Patrol chases it even
		// when it is out of sight.
		yield return new WaitForSeconds(1);
		if(enemy != null)
		{
			closestEnemy = enemy;
			wasReceived = true;
		}
	}
	
	public virtual IEnumerator Shoot ()
	{
		// All aim rigs and the offscreen aimer point at closestEnemy for this burst.
		aiAnim.aim = true;
		
		if(aimWeapons.Length > 0)
		{
			foreach (AimWeapons aimWeapon in aimWeapons)
			{
				aimWeapon.on = true;
				aimWeapon.customTargetSettings.customTarget = closestEnemy;
			}
		}
		
		if(aimOffscreen != null) aimOffscreen.target = closestEnemy;
		
		if(aiAnim.a != null) aiAnim.a.CrossFade("aiming" + aiAnim.weaponIndex, 0.1f);
		
		// Aiming lasts a random burstInterval, for example 0.5–1 second, while the NPC faces the
		// enemy; losing the target ends Shoot with no burst.
		float burstInterval = Random.Range(burstIntervalMin, burstIntervalMax);
		
		while(burstInterval > 0)
		{
			if(closestEnemy != null && (closestEnemy.gameObject.activeInHierarchy) && !aiAnim.busy)
			{
				SetHeadLookEffect(closestEnemy, 1, 0, 10);
				RotateTowards(closestEnemy.position);
				burstInterval -= Time.deltaTime;
				yield return null;
			}
			else yield break;
		}
		
		// Refreshed once per burst.
		randomValue = Random.value;
		bool aimed;
		burstInterval = Random.Range(burstTimeMin, burstTimeMax);
		while(true)
		{
			aimed = CanSeeAimed();
			
			// Fire is sent to every child while the burst time lasts and the shot is clear.
			if(burstInterval > 0 && aimed)
				BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
			else
			{
				// After the burst, the loop keeps going until the weapon reports that it has
				// stopped shooting, which lets an ongoing shot finish.
				if(aiWeapons.universalWeapons[aiWeapons.weaponIndex] == null || aiWeapons.universalWeapons[aiWeapons.weaponIndex].shoot == false)
				{
					if(aiAnim.a != null) aiAnim.a.Stop("shoot" + aiAnim.weaponIndex);
					break;
				}
			}
			
			// The shoot animation follows the weapon's shoot flag each frame.
			if(aiAnim.a != null && aiWeapons.universalWeapons[aiWeapons.weaponIndex] != null)
				if(aiWeapons.universalWeapons[aiWeapons.weaponIndex].shoot) aiAnim.a.CrossFade("shoot" + aiAnim.weaponIndex, 0.0f);
				else aiAnim.a.Stop("shoot" + aiAnim.weaponIndex);
			
			if(aimed)
			{
				SetHeadLookEffect(closestEnemy, 1, 0, 10);
				RotateTowards(closestEnemy.position);
			}
			burstInterval -= Time.deltaTime;
			yield return null;
		}
	}
	public virtual void StopAim ()
	{
		aiAnim.aim = false;
		if(aimWeapons.Length > 0)
		{
			foreach (AimWeapons aimWeapon in aimWeapons)
			{
				aimWeapon.on = false;
			}
		}
		
		SetHeadLookEffect(closestEnemy, 0, 1, 10);
		
		// Aiming ends by stopping the aiming animation and turning the head-look weight to its
		// not-aimed segments.
		if(aiAnim.a != null) aiAnim.a.Stop("aiming" + aiAnim.weaponIndex);
	}
	
	public virtual IEnumerator Reloading (float reloadTime)
	{
		// Only waits for reloadTime.
		yield return new WaitForSeconds(reloadTime);
	}
	
	public virtual IEnumerator AttackPlayer ()
	{
		while(true)
        {
			// Aiming is reset at the top of every loop; Shoot turns it back on for a burst.
			StopAim();
			
			if(danger || dangerEnemy != null)
			{
				yield break;
			}
			
			// When the target dies or is disabled, the NPC may say the enemy-dead line before
			// returning to Patrol.
			if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy)
			{
				if((enemyDeadSound.Length > 0 || enemyDeadTransmit.Length > 0) && Time.time > enemyDeadTimer)
				{
					StartCoroutine(MaySpeak(enemyDeadSound, enemyDeadTransmit, 0.5f));
					enemyDeadTimer = Time.time + Random.Range(0.75f, 1.25f) * enemyDeadInterval;
				}
				yield break;
			}
			
			if(FindClosest() != null) closestEnemy = FindClosest().transform;
			float dist = Vector3.Distance(t.position, closestEnemy.position);
			// A received target may be beyond attackRange; any other target is dropped there.
			if(dist > attackRange && !wasReceived)
			{
				closestEnemy = null;
				yield break;
			}
			
			// Under cease-fire or during an unfinished move order, enemies count as seen only
			// within moveOnRange.
			if(CanSeeTarget(closestEnemy, commandCease || (commandMove && !commandMoveReached) ? moveOnRange : attackRange))
			{
				if((enemyDetectionSound.Length > 0 || enemyDetectionTransmit.Length > 0) && Time.time > enemyDetectionTimer)
				{
					StartCoroutine(MaySpeak(enemyDetectionSound, enemyDetectionTransmit, .3f));
					enemyDetectionTimer = Time.time + Random.Range(0.75f, 1.25f) * enemyDetectionInterval;
					SendEnemy(closestEnemy);
				}
				
				wasDetected = true;
				
				//chase
				//direction in front of the NPC
				Vector3 forward = t.TransformDirection(Vector3.forward);
				Vector3 toEnemy = closestEnemy.position - t.position;
				toEnemy.y = 0;
				float angle = Vector3.Angle(toEnemy, forward);
				// An enemy inside moveOnRange turns chasing and searching back on for good.
				if(dist < moveOnRange)
				{
					if(!moveTowardsEnemies || !searchForEnemies)
					{
						moveTowardsEnemies = true;
						searchForEnemies = true;
					}
				}
				// A target beyond shootRange resets currDistance, so the next burst is not held
				// back by the distance test.
				if(dist > shootRange) currDistance = shootRange;
				// Closer than 2 units, the NPC backs off for half a second.
				if(dist < 2)
				{
					aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
					yield return StartCoroutine("MoveBackwards");
				}
				else
				{
					// With shootRange 30, currDistance 20 and step 5, an enemy at 26 is fired on
					// at once, while one at 22 waits for shootTimer.
					if(dist < shootRange && ((dist <= dontComeCloserRange || Mathf.Abs(dist - currDistance) > shootDistStep) || (Time.time > shootTimer)))
					{
						RotateTowards(closestEnemy.position);
						if(angle < shootAngle && !aiAnim.busy)
						{
							if((beforeShootSound.Length > 0 || beforeShootTransmit.Length > 0) && Time.time > beforeShootTimer)
							{
								StartCoroutine(MaySpeak(beforeShootSound, beforeShootTransmit, .1f));
								beforeShootTimer = Time.time + Random.Range(0.75f, 1.25f) * beforeShootInterval;
							}
							
							yield return StartCoroutine("Shoot");
							
							SendEnemy(closestEnemy);
							
							// Inside dontComeCloserRange the timer is left at now, so the next
							// loop may fire again straight away.
							currDistance = dist <= dontComeCloserRange ? dontComeCloserRange : dist;
							shootTimer = dist <= dontComeCloserRange ? Time.time : Time.time + Random.Range(0.75f, 1.25f) * shootTimeStep;
						}
					}
					else if(moveTowardsEnemies && !commandMove && dist > dontComeCloserRange)
					{
						// Chases the enemy's root only when the NPC is allowed to approach and is
						// not under a command.
						aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
						FindPath(closestEnemy.root.position);
					}
					else
						aiAnim.SetSpeed(0);
				}
			}
			else
			{
				// Losing sight resets the distance memory and clears the received state before any
				// search.
				currDistance = shootRange;
				wasReceived = false;
				if(searchForEnemies && !commandMove && !commandCease)
				{
					yield return StartCoroutine("SearchPlayer", closestEnemy);
				}
				// If the enemy is still not visible after the search, the target is dropped and
				// control returns to Patrol.
				if(!CanSeeTarget(closestEnemy, commandCease || (commandMove && !commandMoveReached) ? moveOnRange : attackRange))
				{
					closestEnemy = null;
					break;
				}
			}
			yield return null;
		}
	}
	
	public virtual IEnumerator SearchPlayer (Transform target)
	{
		// An enemy is searched for searchTimeMin–searchTimeMax seconds; the player is searched for
		// 60–119 seconds, from the integer overload.
		float timeout = target == closestEnemy ? Random.Range(searchTimeMin, searchTimeMax) : Random.Range(60, 120);
		// With a 20-second timeout, changePos falls at 15.2–16.8, so the enemy's live position is
		// tracked for the first 3.2–4.8 seconds.
		float changePos = timeout - Random.Range(0.8f, 1.25f) * intuitiveSearchTime;
		Vector3 position = target.root.position;
		while(timeout > 0)
		{
			// Danger, a command, or cease-fire while hunting an enemy ends the search at once.
			if(target == null || !target.gameObject.activeInHierarchy || danger || dangerEnemy != null || commandMove || (commandCease && target == closestEnemy)) yield break;
			
			// A player search ends when the player is seen again, or for non-recruits when the
			// player is beyond playerLostDistance.
			if(target != closestEnemy && target == LevelStatus.player.playerTransform && (CanSeeTarget(target, playerLostDistance) || !isRecruit && Vector3.Distance(t.position, LevelStatus.player.playerTransform.position) > playerLostDistance)) yield break;
			
			if(FindClosest() != null) closestEnemy = FindClosest().transform;
			// A newly seen enemy ends any search, so AttackPlayer or Patrol can react to it.
			if(CanSeeTarget(closestEnemy, !commandCease ? attackRange : moveOnRange)) yield break;
			
			//keep tracking the enemy's position for a short time
			if(target == closestEnemy) { if(timeout > changePos) position = closestEnemy.root.position; }
			else position = LevelStatus.player.playerTransform.root.position;
			SetHeadLookEffect(closestEnemy, 0, 0, 5);
			
			if((playerSearchSound.Length > 0 || playerSearchTransmit.Length > 0) && target != closestEnemy && target == LevelStatus.player.playerTransform && Time.time > playerSearchTimer)
			{
				StartCoroutine(MaySpeak(playerSearchSound, playerSearchTransmit, 0.5f));
				playerSearchTimer = Time.time + Random.Range(0.75f, 1.25f) * playerSearchInterval;
			}
			
			if((enemySearchSound.Length > 0 || enemySearchTransmit.Length > 0) && target == closestEnemy && Time.time > enemySearchTimer)
			{
				StartCoroutine(MaySpeak(enemySearchSound, enemySearchTransmit, 0.5f));
				enemySearchTimer = Time.time + Random.Range(0.75f, 1.25f) * enemySearchInterval;
			}
			
			// With A*, the NPC stands still when AIAnimation reports that the path has ended.
			aiAnim.SetSpeed(usePathfinding == FriendlyPathType.AStar && aiAnim.reachedEndOfPath ? 0 : aiAnim.aiMovement.runSpeed);
			FindPath(position);
			timeout -= Time.deltaTime;
			yield return null;
		}
	}
	
	public virtual void SetHeadLookEffect (Transform targetTransform, float aimed, float notAimed, float speed)
	{
		if(headLookControl == null) return;
		
		// A busy, or dead but not ragdolled, NPC blends every segment weight toward zero.
		if(aiAnim.busy || aiAnim.cd.isDead && !aiAnim.cd.isRagdoll)
		{
			aimed = 0;
			notAimed = 0;
		}
		
		headLookControl.targetTransform = targetTransform;
		for (int i = 0; i < headLookControl.segments.Length; i++)
		{
			// With deltaTime 0.02 and speed 10, each frame closes 20% of the gap to the target
			// weight.
			headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, !headLookControl.segments[i].useForAiming ? notAimed : aimed, Time.deltaTime * speed);
		}
	}
	
	public virtual void RotateTowards (Vector3 position)
	{
		// Stops forward motion so the NPC turns in place.
		aiAnim.SetSpeed(0);
		Vector3 dir = position - t.position;
		dir.y = 0;
		aiAnim.RotateTowards(dir);
	}

	public virtual void MoveTowards (Vector3 position)
	{
		Vector3 dir = position - t.position;
		// Flattened, so height differences do not tilt the move direction.
		dir.y = 0;
		aiAnim.MoveTowards(dir);
	}
	
	public virtual IEnumerator MoveBackwards()
	{
		Vector3 direction = new Vector3();
		// A fixed half-second back-off that faces the enemy the whole time.
		float timeout = 0.5f;
		while(timeout > 0)
		{
			if(closestEnemy == null || !closestEnemy.gameObject.activeInHierarchy) yield break;
			direction = closestEnemy.position - t.position;
			direction.y = 0;
			aiAnim.RotateTowards(direction);
			aiAnim.MoveBackwards(direction);
			timeout -= Time.deltaTime;
			yield return null;
		}
	}
	
	public virtual IEnumerator StepBackwards (Transform @object)
	{
		Vector3 direction = new Vector3();
		while(true)
		{
			if(@object == null || !@object.gameObject.activeInHierarchy) yield break;
			
			direction = @object.position - t.position;
			direction.y = 0;
			
			// Stops backing away once the object is more than 1.5 units away on the ground plane.
			if(direction.magnitude > 1.5f)
			{
				aiAnim.SetSpeed(0);
				yield break;
			}
			
			aiAnim.SetSpeed(aiAnim.aiMovement.walkSpeed);
			aiAnim.RotateTowards(direction);
			aiAnim.MoveBackwards(direction);
			
			yield return null;
		}
	}
	
	public virtual AutoWayPoint PickNextWaypoint (AutoWayPoint currentWaypoint)
	{
		//pick the next waypoint
		if(!danger && dangerEnemy == null && currentWaypoint != null && currentWaypoint.nextWaypoint != null)
		{
			// The linked next waypoint is followed only when the NPC is calm.
			return currentWaypoint.nextWaypoint;
		}
		
		// With an attacker, "forward" points away from it; the dot test below ranks normalized
		// directions, so this vector's length does not matter.
		Vector3 forward = dangerEnemy != null ? t.position - dangerEnemy.position : t.TransformDirection(Vector3.forward);
		
		AutoWayPoint nextWaypoint = currentWaypoint;
		
		//in danger search the closest waypoint, otherwise the one lying most in the forward direction
		float closestDistance = 1000000f;
		float bestDot = -10f;
		// Calm NPCs choose among connected waypoints; under danger, or with an attacker, every
		// level waypoint is a candidate.
		for(int i = 0; i < (!danger && dangerEnemy == null ? currentWaypoint.connected.Count : LevelStatus.waypoints.Count); i++)
		{
			AutoWayPoint wp = !danger && dangerEnemy == null ? currentWaypoint.connected[i] : LevelStatus.waypoints[i];
			
			if(wp == null) continue;
			
			Vector3 relative = wp.transform.position;
			
			// Under danger, waypoints at or below the water level are skipped.
			if(wp == currentWaypoint || danger && relative.y <= aiAnim.cd.waterLevel) continue;
			//pick the point in the direction the NPC should flee from
			Vector3 nextDestination = Vector3.Normalize(relative - t.position);
			float distance = Vector3.Distance(relative, t.position);
			// General danger picks the nearest waypoint; otherwise the one best lined up with
			// forward wins. If none qualifies, the current waypoint is returned.
			if(danger)
			{
				if(distance < closestDistance)
				{
					closestDistance = distance;
					nextWaypoint = wp;
				}
			}
			else
			{
				float dot = Vector3.Dot(nextDestination, forward);
				if(dot > bestDot)
				{
					bestDot = dot;
					nextWaypoint = wp;
				}
			}
		}
		
		return nextWaypoint;
	}
	
	public virtual GameObject FindClosest ()
	{
		// Every object tagged "Enemy" is scanned each call.
		GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
		GameObject closest = null;
		float distance = Mathf.Infinity;
		Vector3 position = t.position;
		
		foreach(GameObject enemy in enemies)
		{
			Vector3 diff = enemy.transform.position - position;
			float currDistance = diff.sqrMagnitude;
			// Squared distances are compared first, so line-of-sight is cast only for nearer
			// candidates; the result is the nearest visible enemy within attackRange.
			if(currDistance < distance)
			{
				if(CanSeeTarget(enemy.transform, attackRange))
				{
					closest = enemy;
					distance = currDistance;
				}
			}
		}
		
		return closest;
	}
	
	public virtual IEnumerator MaySpeak (AudioClip[] sound, AudioClip[] transmitted, float delay)
	{
		int r = 0;
		// A category with no clips skips the delay entirely.
		if(sound.Length > 0 || transmitted.Length > 0)
		{
			yield return new WaitForSeconds(delay);
			
			// Speech is dropped, not queued, while another clip plays or while the NPC is
			// underwater, in a noRepeat state, or dead.
			if(!playing && !aiAnim.cd.underWater && !aiAnim.aiDamage.noRepeat && !aiAnim.cd.isDead)
			{
				playing = true;

				// One index r is shared by both arrays. With only transmitted clips, r indexes
				// that array; a transmitted array too short for r sends nothing.
				if(sound.Length > 0) r = Random.Range(0, sound.Length);
				else r = Random.Range(0, transmitted.Length);

				if(sound.Length > 0 && sound[r] != null)
				{
					au.clip = sound[r];
					au.volume = vol;
					au.Play();
				}

				// The transmitted copy plays on the AudioSource at the player's root, at this
				// NPC's volume.
				if(transmitted.Length > r && transmitted[r] != null) LevelStatus.player.playerTransform.root.GetComponent<AudioSource>().PlayOneShot(transmitted[r], vol);
				
				// playing stays true for the length of the clip, which blocks other lines until it
				// ends.
				if(sound.Length > 0 && sound[r] != null) yield return new WaitForSeconds(sound[r].length);
				else if(transmitted.Length > r && transmitted[r] != null) yield return new WaitForSeconds(transmitted[r].length);
				playing = false;
			}
		}
	}
	
	public virtual IEnumerator IndexedSpeak (AudioClip sound, AudioClip transmitted, float delay)
	{
		// Returns at once when both clips are missing.
		if(sound == null && transmitted == null) yield break;

		yield return new WaitForSeconds(delay);
		// Unlike MaySpeak, this does not check aiDamage.noRepeat.
		if(!playing && !aiAnim.cd.underWater && !aiAnim.cd.isDead)
		{
			playing = true;

			if(sound != null)
			{
				au.clip = sound;
				au.volume = vol;
				au.Play();
			}

			if(transmitted != null) LevelStatus.player.playerTransform.root.GetComponent<AudioSource>().PlayOneShot(transmitted, vol);
			
			if(sound != null) yield return new WaitForSeconds(sound.length);
			else yield return new WaitForSeconds(transmitted.length);
			playing = false;
		}
	}
	
	public virtual void Conversation (int index, float delay)
	{
		// Plays only above water and with no visible enemy. The same index selects from both
		// arrays, and 0.3 seconds are added to the delay.
		if(conversationSound.Length > 0 || conversationTransmit.Length > 0)
			if(!aiAnim.cd.underWater && !CanSeeTarget(closestEnemy, attackRange))
				if(conversationSound.Length == 0) StartCoroutine(IndexedSpeak(null, conversationTransmit[index], delay + 0.3f));
				else if(conversationTransmit.Length == 0) StartCoroutine(IndexedSpeak(conversationSound[index], null, delay + 0.3f));
				else StartCoroutine(IndexedSpeak(conversationSound[index], conversationTransmit[index], delay + 0.3f));
	}
	
	public virtual Vector3 GridProjection (Vector3 target, float gridProjectionDist)
	{
		RaycastHit hit = new RaycastHit();
		// Drops the point onto the grid layers below it within gridProjectionDist; without a hit
		// it returns the point unchanged.
		if(Physics.Raycast(target, -Vector3.up, out hit, gridProjectionDist, gridProjectionMask.value))
		{
            Debug.DrawRay(target, -Vector3.up * hit.distance, Color.cyan);
			return hit.point;
		}
		else return target;
	}

	public virtual void PlayDamageAnim (DamageInfo damageInfo)
	{
		// A dead NPC's lookFrom is retagged, so SendEnemy from other friends no longer matches it
		// as a Friend.
		if(aiAnim.cd.isDead) lookFrom.tag = "Flesh";
	}
	
	public virtual IEnumerator CommandMoveReached ()
	{
		// A random 0.1–1.1 second lag before reporting arrival.
		float wait = Random.Range(0.1f, 1.1f);
		yield return new WaitForSeconds(wait);
		
		if(numberedSound.Length > 0 && LevelStatus.player.recruitFriend.recruitedFriends.Count > 1)
		{
			wait = 0;
			// This NPC's slot in recruitedFriends selects element i+1, so the first recruit speaks
			// numberedSound[1]; wait holds the length of that clip.
			for(int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++) if(LevelStatus.player.recruitFriend.recruitedFriends[i] == this)
			{
				wait = numberedSound[i + 1].length;
				StartCoroutine(IndexedSpeak(numberedSound[i + 1], numberedTransmit.Length == 0 ? null : numberedTransmit[i + 1], 0));
			}
			
			// Holds the ready line until the number has been spoken, plus 0.1 seconds.
			yield return new WaitForSeconds(wait + 0.1f);
		}

		StartCoroutine(MaySpeak(readySound, readyTransmit, 0));
	}
	
	public virtual void CommandStop ()
	{
		// Holds the current spot: the move already counts as reached, so Patrol goes straight into
		// the long Idle.
		waypointPosition = t.position;
		patrolPauseTime = 1800;
		commandMove = true;
		commandMoveReached = true;
		if(gameObject.activeSelf) if(confirmOrderSound.Length > 0 || confirmOrderTransmit.Length > 0) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1.0f, 2.0f)));
	}

	public virtual void CommandMove (Vector3 position)
	{
		waypointPosition = position;
		patrolPauseTime = 1800;
		commandMove = true;
		commandMoveReached = false;
		idle = false;
		// The move order is confirmed only when the target is more than twice
		// pickNextWaypointDistance away, and orderMoveTimer then blocks the ready line for 3
		// seconds.
		if(gameObject.activeSelf) if(confirmMoveSound.Length > 0 || confirmMoveTransmit.Length > 0) if(Vector3.Distance(t.position, waypointPosition) > pickNextWaypointDistance * 2)
		{
			StartCoroutine(MaySpeak(confirmMoveSound, confirmMoveTransmit, Random.Range(1.0f, 2.0f)));
			orderMoveTimer = Time.time + 3;
		}
	}

	public virtual void CommandReturn ()
	{
		commandMove = false;
		commandMoveReached = false;
		idle = false;
		// The order is acknowledged only when the NPC is not already beside the player.
		if(gameObject.activeSelf && !reached) if(confirmOrderSound.Length > 0 || confirmOrderTransmit.Length > 0) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1.0f, 2.0f)));
	}
	
	public virtual void CommandCeaseFire ()
	{
		commandCease = true;
		// Sets the flag that limits sight to moveOnRange and stops searching for enemies.
		if(gameObject.activeSelf) if(confirmOrderSound.Length > 0 || confirmOrderTransmit.Length > 0) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1.0f, 2.0f)));
	}

	public virtual void CommandFireAtWill ()
	{
		commandCease = false;
		// Clears the cease-fire flag and confirms the order.
		if(gameObject.activeSelf) if(confirmOrderSound.Length > 0 || confirmOrderTransmit.Length > 0) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1.0f, 2.0f)));
	}

	public virtual void Dismiss ()
	{
		commandMove = false;
		commandMoveReached = false;
		commandCease = false;
		idle = false;
		// Clears every command, but stays silent when dismissed for targeting the player.
		if(gameObject.activeSelf && closestEnemy != LevelStatus.player.playerTransform) if(confirmOrderSound.Length > 0 || confirmOrderTransmit.Length > 0) StartCoroutine(MaySpeak(confirmOrderSound, confirmOrderTransmit, Random.Range(1.0f, 2.0f)));
	}

	public virtual void ForceDismiss ()
	{
		// An empty squad means there is nothing to remove.
		if(LevelStatus.player.recruitFriend.recruitedFriends.Count == 0) return;
		
		for(int i = 0; i < LevelStatus.player.recruitFriend.recruitedFriends.Count; i++) if(LevelStatus.player.recruitFriend.recruitedFriends[i] == this)
		{
			Dismiss();
			
			isRecruit = false;
			// The former recruit's follow distances all collapse to recruitDistance, and isRecruit
			// turns off, so the normal lost-player rules apply.
			minDistanceToPlayer = LevelStatus.player.recruitFriend.recruitDistance;
			maxDistanceToPlayer = LevelStatus.player.recruitFriend.recruitDistance;
			playerLostDistance = LevelStatus.player.recruitFriend.recruitDistance;
			LevelStatus.player.recruitFriend.recruitedFriends.RemoveAt(i);
		}
		
		// Recruiting is switched off once the last recruit has gone.
		if(LevelStatus.player.recruitFriend.recruitedFriends.Count == 0)
		{
			LevelStatus.player.recruitFriend.recruitedFriends.Clear();
			LevelStatus.player.recruitFriend.activated = false;
		}
	}
}

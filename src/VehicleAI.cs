/*
 * Runs a patrol-and-combat AI for a vehicle-style unit as one long-lived coroutine state machine.
 * OnEnable starts FindPlayer, which starts Patrol. Each Patrol frame hands control to Flee,
 * StopAttack, AttackPlayer, GoTogether or Idle through `yield return StartCoroutine`, so the
 * patrol loop waits until that behaviour ends. SearchPlayer nests inside the attack and follow
 * behaviours in the same way. The class never moves the transform: it only writes the public
 * `speed` and horizontal `direction`, and FindPath picks the point to steer at from a
 * NavMeshAgent, from messages with an A* component, or from a straight line. The side, enemy or
 * friendly, comes from the tag of `lookFrom`. Allies are alerted by sending them a "SetEnemy"
 * message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using VehiclePathType = EnemyPathType;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Vehicle AI")]
public class VehicleAI : MonoBehaviour
{
	public float walkSpeed = 1.0f;
	public float runSpeed = 1.0f;
	/// <summary>
	/// Used as the sight distance for CanSeeTarget in most behaviours, as the candidate radius in
	/// FindClosest and as the alert radius in SendEnemy.
	/// </summary>
	public float attackRange = 50.0f;
	[HideInInspector]
	public Transform target;
	[HideInInspector]
	public bool wasDetected;
	[HideInInspector]
	public bool playerDetected;
	
	/// <summary>
	/// Clamped to 0..1. It is rolled each time Patrol sees a target, and again in DangerEnemy for
	/// friendly units hit by the player or allies.
	/// </summary>
	public float fleeProbability;
	/// <summary>
	/// Base length of a flee and of the StopAttack timeout, scaled by a random factor of 0.75–1.25.
	/// </summary>
	public float minFleeTime = 15.0f;
	public float fleeDistance = 5.0f;
	public float shootRange = 30.0f;
	/// <summary>
	/// Inside this distance (and beyond 2 units) AttackPlayer stops closing in and only turns to
	/// face the target.
	/// </summary>
	public float dontComeCloserRange = 5.0f;
	
	/// <summary>
	/// When set, SetEnemy accepts targets passed on by other units even if they are not the player
	/// or a friend.
	/// </summary>
	public bool receiveEnemies;
	public bool shootEnemies = true;
	public bool moveTowardsEnemies = true;
	public bool searchForEnemies = true;
	/// <summary>
	/// Coming within this distance of a visible target turns `moveTowardsEnemies` and
	/// `searchForEnemies` back on for good.
	/// </summary>
	public float moveOnRange = 10.0f;
	public float searchTimeMin = 15.0f;
	public float searchTimeMax = 30.0f;
	
	/// <summary>
	/// With maxDistanceToPlayer, forms a follow band in GoTogether: the unit stops inside the
	/// minimum and only moves again once past the maximum.
	/// </summary>
	public float minDistanceToPlayer = 10.0f;
	public float maxDistanceToPlayer = 20.0f;
	public float playerLostDistance = 50.0f;

	public string waypointsGroupName = "Shared";
	public float pickNextWaypointDistance = 2.0f;

	public AudioClip[] detectionSound;
	/// <summary>
	/// Each sound interval below is scaled by a random factor of 0.75–1.25 when its timer is
	/// re-armed.
	/// </summary>
	public float detectionInterval = 10.0f;

	public AudioClip[] panicSound;
	public float panicInterval = 6.0f;

	public float panicRepathInterval = 1.0f;
	public AudioClip[] beforeShootSound;
	public float beforeShootInterval = 10.0f;

	public AudioClip[] searchSound;
	public float searchInterval = 30.0f;

	public AudioClip[] playerDeadSound;
	public float playerDeadInterval = 10.0f;
	
	/// <summary>
	/// Origin of every sight line cast. Its tag ("Enemy" or "Friend") decides which side this unit
	/// is on.
	/// </summary>
	public Transform lookFrom;
	/// <summary>
	/// -1 sets every bit, so sight lines and ally searches test all layers by default.
	/// </summary>
	public LayerMask lookFromLayerMask = -1;
	public LayerMask gridProjectionMask;
	
	[HideInInspector]
	public bool danger;
	[HideInInspector]
	public float speed;
	[HideInInspector]
	public Vector3 direction = Vector3.zero;
	private Transform t;

	public VehiclePathType usePathfinding = VehiclePathType.None;
	public float repathRate = 1.0f;
	/// <summary>
	/// Used only for planning: Start turns off its control of position and rotation, and Update
	/// feeds it the real position.
	/// </summary>
	private NavMeshAgent agent;

	private AudioSource au;
	
	/// <summary>
	/// Attacker reported through DangerEnemy. While set, the unit runs from it through waypoints
	/// picked away from its position.
	/// </summary>
	private Transform dangerEnemy;
	private AutoWayPoint curWayPoint;
	private AutoWayPoint prevWayPoint;

	/// <summary>
	/// Steering point in A* mode, set only through CurrentWaypoint. OnEnable sets it to the unit's
	/// own position, which FindPath reads as "no waypoint yet".
	/// </summary>
	private Vector3 currentWaypoint;
	private Vector3 initialPosition;
	/// <summary>
	/// Last destination handed to a pathfinder. A repeated destination is re-planned less often
	/// than a new one.
	/// </summary>
	private Vector3 oldDestination;
	
	/// <summary>
	/// Overwritten from each waypoint's pauseTime when Patrol heads for it.
	/// </summary>
	private float patrolPauseTime = 10.0f;
	private float intuitiveSearchTime = 4.0f;
	
	/// <summary>
	/// Timers start at -1 so the first `Time.time &gt; timer` check passes at once.
	/// </summary>
	private float repathTimer = -1.0f;
	
	private float detectionTimer = -1.0f;
	private float stopTimeout;
	private float panicTimer = -1.0f;
	private float panicRepathTimer = -1.0f;
	private float shootTimer = -1.0f;
	private float beforeShootTimer = -1.0f;
	private float searchTimer = -1.0f;
	private float playerDeadTimer = -1.0f;
	
	/// <summary>
	/// True when the target came from another unit (SetEnemy or ForceEnemy). It lets Patrol and
	/// AttackPlayer engage without a line of sight.
	/// </summary>
	private bool wasReceived;
	private bool friendly;
	/// <summary>
	/// Saved in Start so that OnEnable can restore the tag if `lookFrom` was retagged "Flesh".
	/// </summary>
	private string lookFromTag = "Enemy";
	
	private bool disable;
	
	private bool reached;
	/// <summary>
	/// Guards the AudioSource so only one clip plays at a time; MaySpeak holds it for the clip's
	/// length.
	/// </summary>
	private bool playing;
	
	/// <summary>
	/// Set only through ReachedEndOfPath; read as the arrival test in A* mode.
	/// </summary>
	private bool reachedEndOfPath;
	
	/// <summary>
	/// Volume from the inspector, reapplied before each clip.
	/// </summary>
	private float vol;
	
	/// <summary>
	/// Caches components and the starting point, which Patrol returns to when no waypoint exists.
	/// Any tag other than "Enemy" or "Friend" leaves `friendly` at its default false.
	/// </summary>
	public virtual void Start ()
	{
		t = transform;
		initialPosition = t.position;
		oldDestination = initialPosition;
		
		agent = GetComponent<NavMeshAgent>();
		
		if (agent != null)
		{
			// The agent only plans paths; without these three lines it would move and turn the
			// transform on its own.
			agent.updatePosition = false;
			agent.updateRotation = false;
			agent.updateUpAxis = false;
		}
		
		if (lookFrom.CompareTag("Enemy"))
		{
			friendly = false;
		}
		else if (lookFrom.CompareTag("Friend"))
		{
			friendly = true;
		}
		
		lookFromTag = lookFrom.tag;

		au = GetComponent<AudioSource>();

		if (au != null)
		{
			vol = au.volume;
		}
	}
	
	/// <summary>
	/// Resets combat state and restarts the behaviour chain. Unity calls OnEnable before the first
	/// Start, so `t` can still be null here; FindPlayer handles that.
	/// </summary>
	public virtual void OnEnable ()
	{
		disable = false;
		
		danger = false;
		dangerEnemy = null;
		playing = false;
		
		currentWaypoint = transform.position;
		oldDestination = currentWaypoint;
		
		if (lookFrom.CompareTag("Flesh"))
		{
			lookFrom.tag = lookFromTag;
		}
		
		StartCoroutine(FindPlayer());
	}
	
	/// <summary>
	/// StopAllCoroutines also ends any nested behaviour coroutine. OnEnable starts the chain again
	/// from scratch.
	/// </summary>
	public virtual void OnDisable ()
	{
		disable = true;
		
		wasDetected = false;
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Cancels only Invoke calls; the behaviour coroutines keep running.
	/// </summary>
	public virtual void Disable ()
	{
		CancelInvoke();
	}
	
	/// <summary>
	/// Stops every behaviour coroutine but leaves the component enabled, so nothing restarts until
	/// it is disabled and enabled again.
	/// </summary>
	public virtual void Detonate ()
	{
		StopAllCoroutines();
	}
	
	/// <summary>
	/// On the very first enable `t` is not cached yet. Yielding any plain value waits one frame,
	/// which lets Start run before Patrol reads `t`.
	/// </summary>
	public virtual IEnumerator FindPlayer ()
	{
		if (t == null)
		{
			yield return t != null;

			StartCoroutine(Patrol());
		}
		else
		{
			StartCoroutine(Patrol());
		}
	}
	
	/// <summary>
	/// Because updatePosition is off, the agent's simulated position is set to the real one each
	/// frame; otherwise its paths would start from a stale point.
	/// </summary>
	public virtual void Update ()
	{
		if (agent != null)
		{
			agent.nextPosition = t.position;
		}

		if (usePathfinding == VehiclePathType.AStar)
		{
			Debug.DrawLine(t.position, currentWaypoint, Color.blue);
		}
	}
	
	/// <summary>
	/// Turns a destination into a steering direction. Every path ends in MoveTowards, so callers
	/// set `speed` first and this only sets `direction`. Returns at once while the component is
	/// disabled.
	/// </summary>
	public virtual void FindPath (Vector3 destination)
	{
		if (!enabled)
		{
			return;
		}

		switch (usePathfinding)
		{
			case VehiclePathType.Internal:
			{
				if (!agent.enabled)
				{
					agent.enabled = true;
				}

				// Re-plans when the agent is idle or the randomized timer has run out. For an
				// unchanged destination the timer gets 5 extra seconds: with repathRate 1, a new
				// destination re-plans after 0.75–1.25 s and the same one only after 5.75–6.25 s.
				if (!agent.hasPath && !agent.pathPending || (destination == oldDestination ? Time.time > repathTimer + 5.0f : Time.time > repathTimer))
				{
					oldDestination = destination;
					
					agent.destination = destination;
					
					repathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * repathRate;
				}

				foreach (Vector3 corner in agent.path.corners)
				{
					Debug.DrawRay(corner, Vector3.up * 2, Color.yellow);
				}

				// Steers at the agent's next corner rather than at the final destination.
				MoveTowards(agent.steeringTarget);

				break;
			}

			case VehiclePathType.AStar:
			{
				// `||` binds tighter than `?:`. A changed destination, or no waypoint received
				// yet, re-plans as soon as the timer expires; otherwise it waits the extra 5
				// seconds.
				if (destination != oldDestination || currentWaypoint == t.position ? Time.time > repathTimer : Time.time > repathTimer + 5.0f)
				{
					oldDestination = destination;

					// The path request goes to other components on this GameObject.
					// DontRequireReceiver avoids an error when none listens. The steering point is
					// read from `currentWaypoint`, which only CurrentWaypoint sets.
					SendMessage("TargetPosition", destination, SendMessageOptions.DontRequireReceiver);
					
					repathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * repathRate;
				}
				
				MoveTowards(currentWaypoint);
				
				break;
			}

			default:
			{
				// No pathfinding: head straight at the destination.
				MoveTowards(destination);

				break;
			}
		}
	}
	
	public virtual void ReachedEndOfPath (bool reached)
	{
		reachedEndOfPath = reached;
	}
	
	public virtual void CurrentWaypoint (Vector3 position)
	{
		currentWaypoint = position;
	}
	
	/// <summary>
	/// Re-anchors to the waypoint in the group nearest the current position, then advances one step
	/// from it. If the group has none, both waypoint fields become null and Patrol heads for the
	/// starting point.
	/// </summary>
	public virtual void NextWaypoint ()
	{
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		
		if (curWayPoint != null)
		{
			curWayPoint = PickNextWaypoint(curWayPoint);
		}
		
		prevWayPoint = curWayPoint;
	}
	
	/// <summary>
	/// Main loop, one pass per frame. The priority order is: danger, then StopAttack; a seen or
	/// passed-on target, then Flee or AttackPlayer; for friendly units, the player in sight, then
	/// GoTogether. After that it walks the waypoint route. Each nested behaviour blocks this loop
	/// until it ends.
	/// </summary>
	public virtual IEnumerator Patrol ()
	{
		curWayPoint = LevelStatus.FindClosest(t.position, waypointsGroupName);
		
		prevWayPoint = curWayPoint;

		while (true)
		{
			// A destroyed or inactive target clears both detection flags.
			if (target == null || !target.gameObject.activeInHierarchy)
			{
				wasDetected = false;
				wasReceived = false;
			}
			
			if (FindClosest() != null)
			{
				target = FindClosest().transform;
			}
			
			if (danger || dangerEnemy != null)
			{
				yield return StartCoroutine("StopAttack");
			}
			else
			{
				if (CanSeeTarget(target, attackRange) || wasReceived)
				{
					wasDetected = true;
					
					// Rolled again on every pass that reaches this branch. With fleeProbability
					// 0.25, about one pass in four flees instead of attacking.
					if (UnityEngine.Random.value <= Mathf.Clamp01(fleeProbability))
					{
						yield return StartCoroutine("Flee");
						
						// A friendly unit that ran from the player or an ally drops them as a
						// target afterwards.
						if (friendly)
						{
							if (target != null && (target.CompareTag("Player") || target.CompareTag("Friend")))
							{
								target = null;
							}
						}
					}
					else
					{
						// Allies are alerted here only when detection clips exist, at most once
						// per randomized interval, using the same timer as the sound.
						if (detectionSound.Length > 0)
						{
							if (Time.time > detectionTimer)
							{
								StartCoroutine(MaySpeak(detectionSound, 0.3f));
								
								detectionTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * detectionInterval;
								
								SendEnemy(target);
							}
						}
						
						if (shootEnemies)
						{
							yield return StartCoroutine("AttackPlayer");
						}
					}
				}
				else if (friendly && !wasReceived)
				{
					// `playerDetected` latches on; only GoTogether clears it.
					if (playerDetected || CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
					{
						playerDetected = true;
						
						if (moveTowardsEnemies)
						{
							yield return StartCoroutine("GoTogether");
						}
					}
				}
			}
			
			Vector3 position = Vector3.zero;

			// With no waypoint the unit walks back to where it started.
			if (curWayPoint == null)
			{
				position = initialPosition;
			}
			else
			{
				position = curWayPoint.transform.position;

				patrolPauseTime = curWayPoint.pauseTime;
			}
				
			// On arrival it advances the route, then pauses through Idle for the waypoint's pause
			// time.
			if (Vector3.Distance(position, t.position) <= pickNextWaypointDistance)
			{
				if (curWayPoint != null)
				{
					prevWayPoint = curWayPoint;
					
					curWayPoint = PickNextWaypoint(curWayPoint);
				}
					
				yield return StartCoroutine("Idle");
			}
			else
			{
				speed = walkSpeed;
				
				FindPath(position);
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Runs directly away from the enemy's last known position. Each frame it aims `fleeDistance`
	/// units from its own position on the far side of that point, so the goal keeps moving away. It
	/// stops only after the minimum time, or on danger, once the target is no longer visible within
	/// 1.3× attackRange (65 units for attackRange 50). If the target is still seen, it refreshes
	/// the last known position, alerts allies and extends the time.
	/// </summary>
	public virtual IEnumerator Flee ()
	{
		Vector3 enemyPosition = target.position;
		
		Vector3 runDirection = target.position - t.position;
		runDirection.y = 0;
		
		Vector3 runPos = t.position - runDirection * fleeDistance;
		
		float minTime = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;
		
		while (true)
		{
			if (FindClosest() != null)
			{
				target = FindClosest().transform;
			}
			
			if (danger || Time.time > minTime)
			{
				if (danger || !CanSeeTarget(target, attackRange * 1.3f))
				{
					wasDetected = false;
					wasReceived = false;
					
					// Picks a waypoint next to the one it left so that Patrol can resume the
					// route.
					if (prevWayPoint != null)
					{
						curWayPoint = PickNextWaypoint(prevWayPoint);
					}

					break;
				}
				else
				{
					enemyPosition = target.position;
					
					SendEnemy(target);
					
					minTime = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;
				}
			}
			
			if (panicSound.Length > 0)
			{
				if (Time.time > panicTimer && !playing)
				{
					StartCoroutine(MaySpeak(panicSound, 0.3f));
					
					panicTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicInterval;
				}
			}
			
			runDirection = Vector3.Normalize(enemyPosition - t.position);
			runDirection.y = 0;
			
			runPos = t.position - runDirection * fleeDistance;
			
			speed = runSpeed;
			
			FindPath(runPos);
			
			yield return null;
		}
	}

	/// <summary>
	/// Shared by StopAttack and DangerEnemy, so a new attacker report restarts the retreat timer.
	/// </summary>
	public virtual void SetStopTimeout ()
	{
		stopTimeout = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * minFleeTime;
	}

	/// <summary>
	/// Retreats along waypoints while `danger` or `dangerEnemy` is set. It ends when the timeout
	/// passes, or when there is no danger and a target is visible. On exit it clears all threat
	/// state so Patrol does not re-enter.
	/// </summary>
	public virtual IEnumerator StopAttack ()
	{
		// Remembers the attacker so that a different one arriving later can be noticed.
		Transform enemy = dangerEnemy;
		
		curWayPoint = PickNextWaypoint(curWayPoint);
		
		SetStopTimeout();
		
		while (true)
		{
			if (FindClosest() != null)
			{
				target = FindClosest().transform;
			}
			
			if (Time.time > stopTimeout || (!danger && CanSeeTarget(target, attackRange)))
			{
				danger = false;
					
				wasDetected = false;
				wasReceived = false;
					
				dangerEnemy = null;
					
				if (prevWayPoint != null)
				{
					curWayPoint = PickNextWaypoint(prevWayPoint);
				}
				else
				{
					curWayPoint = null;
				}

				break;
			}
			else
			{
				if (panicSound.Length > 0)
				{
					if (Time.time > panicTimer && !playing)
					{
						StartCoroutine(MaySpeak(panicSound, 0.3f));
					
						panicTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicInterval;
					}
				}
			
				// Re-picks the escape waypoint when the panic timer runs out, when the waypoint is
				// reached, or when the threat changes. Without danger that means a different
				// attacker; with danger it means any attacker being set.
				if (Time.time > panicRepathTimer || (!danger ? dangerEnemy != enemy : dangerEnemy != null) || (curWayPoint != null && Vector3.Distance(curWayPoint.transform.position, t.position) < pickNextWaypointDistance))
				{
					// Danger overrides a single attacker: clearing it makes PickNextWaypoint
					// choose the nearest dry waypoint.
					if (danger)
					{
						dangerEnemy = null;
					}
					
					if (dangerEnemy != enemy)
					{
						enemy = dangerEnemy;
					}
					
					if (curWayPoint != null)
					{
						curWayPoint = PickNextWaypoint(curWayPoint);
					}
					
					panicRepathTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * panicRepathInterval;
				}
				
				if (curWayPoint != null)
				{
					speed = runSpeed;

					FindPath(curWayPoint.transform.position);
				}
				else
				{
					// With nowhere to run, the unit stands still.
					speed = 0;
				}
			
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Pauses for patrolPauseTime scaled by 0.75–1.25 (7.5–12.5 s for a pause of 10). It returns
	/// early as soon as any threat, passed-on target, visible target, or for friendly units the
	/// visible player, appears.
	/// </summary>
	public virtual IEnumerator Idle ()
	{
		wasDetected = false;
		
		float timeout = UnityEngine.Random.Range(0.75f, 1.25f) * patrolPauseTime;
		
		while (timeout > 0)
		{
			if (FindClosest() != null)
			{
				target = FindClosest().transform;
			}
			
			if (danger || dangerEnemy != null || wasReceived || CanSeeTarget(target, attackRange) || (friendly && CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance)))
			{
				yield break;
			}
			else
			{
				speed = 0;
				
				timeout -= Time.deltaTime;
			
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Friendly follow behaviour. It ends on danger, on an attacker, on an enemy in sight or passed
	/// on, or when the player is missing or beyond playerLostDistance. If the player is out of
	/// sight it searches for them, then resumes.
	/// </summary>
	public virtual IEnumerator GoTogether ()
	{
		reached = false;
		
		while (true)
		{
			if (LevelStatus.player == null || !LevelStatus.player.playerObject.activeInHierarchy || danger || dangerEnemy != null)
			{
				playerDetected = false;
				
				yield break;
			}

			if (FindClosest() != null)
			{
				target = FindClosest().transform;
			}
			
			if (CanSeeTarget(target, attackRange) || wasReceived)
			{
				yield break;
			}
			else
			{
				float distance = Vector3.Distance(t.position, LevelStatus.player.playerTransform.position);
				
				if (distance > playerLostDistance)
				{
					playerDetected = false;
					
					yield break;
				}
				
				// Walks while inside shootRange of the player and runs when farther away.
				speed = distance <= shootRange ? walkSpeed : runSpeed;
				
				if (CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance))
				{
					Vector3 forward = t.TransformDirection(Vector3.forward);
					
					Vector3 targetDirection = LevelStatus.player.playerTransform.position - t.position;
					
					targetDirection.y = 0;
					
					float angle = Vector3.Angle(targetDirection, forward);
					
					if (distance < minDistanceToPlayer)
					{
						reached = true;
						
						speed = 0;
					}
					
					// Hysteresis: with min 10 and max 20, the unit stops at 9, stays put until the
					// player is past 20, then follows until it is within 10 again.
					if (reached ? distance > maxDistanceToPlayer : distance > minDistanceToPlayer)
					{
						FindPath(LevelStatus.player.playerTransform.root.position);
						
						if (distance > maxDistanceToPlayer)
						{
							reached = false;
						}
					}
				}
				else
				{
					yield return StartCoroutine("SearchPlayer", LevelStatus.player.playerTransform);
					
					reached = false;
				}
				
				yield return null;
			}
		}
	}

	/// <summary>
	/// The distance is measured from the unit, but the sight line is cast from `lookFrom`. The
	/// target counts as seen only when the first hit on the line resolves to the target's own
	/// transform, so any other collider in between blocks it.
	/// </summary>
	public virtual bool CanSeeTarget (Transform target, float distanceToTarget)
	{
		if (target == null || !target.gameObject.activeInHierarchy)
		{
			return false;
		}

		if (Vector3.Distance(t.position, target.position) > distanceToTarget)
		{
			return false;
		}
		
		RaycastHit hit = new RaycastHit();
		
		return Physics.Linecast(lookFrom.position, target.position, out hit, lookFromLayerMask.value) && hit.transform == target;
	}
	
	public virtual void Danger ()
	{
		danger = true;
	}
	
	/// <summary>
	/// A friendly unit hit by the player or an ally ignores the report unless the flee roll
	/// succeeds; with fleeProbability 0.2, four hits in five are ignored.
	/// </summary>
	public virtual void DangerEnemy (Transform enemy)
	{
		if (friendly && (enemy.CompareTag("Player") || enemy.CompareTag("Friend")) && UnityEngine.Random.value > Mathf.Clamp01(fleeProbability))
		{
			return;
		}

		dangerEnemy = enemy;
		
		SetStopTimeout();
	}
	
	/// <summary>
	/// Passes `enemy` to every same-side unit whose collider lies within attackRange on the sight
	/// mask. Friendly units never pass on an ally, and pass on the player only when Accedentally
	/// returns false.
	/// </summary>
	public virtual void SendEnemy (Transform enemy)
	{
		if (enemy == null)
		{
			return;
		}

		Collider[] colliders = Physics.OverlapSphere(t.position, attackRange, lookFromLayerMask.value);
		
		foreach (Collider collider in colliders)
		{
			// Skips this unit's own `lookFrom` collider.
			if ((friendly ? collider.CompareTag("Friend") : collider.CompareTag("Enemy")) && collider.transform != lookFrom)
			{
				if (friendly)
				{
					if (enemy.CompareTag("Player"))
					{
						bool falsePositive = Accedentally();
					
						if (falsePositive)
						{
							continue;
						}
					}
					else if (enemy.CompareTag("Friend"))
					{
						continue;
					}
				}
			
				// Sent to the root so the receiving unit's top-level components get it.
				collider.transform.root.SendMessage("SetEnemy", enemy, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	/// <summary>
	/// Waits one second before adopting the passed-on enemy, and only if there is no live target.
	/// It sets `wasReceived` so Patrol engages without a line of sight.
	/// </summary>
	public virtual IEnumerator SetEnemy (Transform enemy)
	{
		if (enemy == null)
		{
			yield break;
		}
		
		yield return new WaitForSeconds(1.0f);
		
		if (enemy != null)
		{
			if (receiveEnemies || (friendly && (enemy.CompareTag("Player") || enemy.CompareTag("Friend"))))
			{
				if (target == null || !target.gameObject.activeInHierarchy)
				{
					target = enemy;
					
					wasReceived = true;
				}
			}
		}
	}
	
	/// <summary>
	/// A friendly unit hurt by the player or an ally alerts nearby allies instead of retargeting
	/// itself; every other attacker is forced on as the target.
	/// </summary>
	public virtual void DamageEnemy (Transform enemy)
	{
		if (enemy == null)
		{
			return;
		}

		if (friendly)
		{
			if (enemy.CompareTag("Player") || enemy.CompareTag("Friend"))
			{
				SendEnemy(enemy);
				
				return;
			}
		}

		StartCoroutine(ForceEnemy(enemy));
	}
	
	/// <summary>
	/// Returns true unless a fight is on, or the player's weapons point within 60° of
	/// PlayerSpeech.enemy.
	/// </summary>
	public virtual bool Accedentally ()
	{
		Transform weapons = LevelStatus.player.playerWeapons.transform;
		
		return !LevelStatus.fight && (PlayerSpeech.enemy == null || !(Vector3.Angle(weapons.TransformDirection(Vector3.forward), PlayerSpeech.enemy.position - weapons.position) < 60.0f));
	}
	
	/// <summary>
	/// An attacker that is already visible changes nothing. Otherwise the target is cleared, and
	/// one second later the attacker is set as a passed-on target.
	/// </summary>
	public virtual IEnumerator ForceEnemy (Transform enemy)
	{
		if (t != null)
		{
			if (CanSeeTarget(enemy, attackRange))
			{
				yield break;
			}
		}

		target = null;
		
		yield return new WaitForSeconds(1.0f);
		
		if (enemy != null)
		{
			target = enemy;
			
			wasReceived = true;
		}
	}
	
	/// <summary>
	/// Per-frame combat loop. It leaves on danger or an attacker, on a dead or inactive target
	/// (playing the player-dead line), when the target is out of range and was not passed on, or
	/// when it is still unseen after a search.
	/// </summary>
	public virtual IEnumerator AttackPlayer ()
	{
		while (true)
		{
			if (danger || dangerEnemy != null)
			{
				break;
			}

			if (target == null || !target.gameObject.activeInHierarchy)
			{
				if (playerDeadSound.Length > 0)
				{
					if (Time.time > playerDeadTimer)
					{
						StartCoroutine(MaySpeak(playerDeadSound, 0.3f));
					
						playerDeadTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * playerDeadInterval;
					}
				}
				
				break;
			}
			else
			{
				if (FindClosest() != null)
				{
					target = FindClosest().transform;
				}
				
				float distance = Vector3.Distance(t.position, target.position);
				
				if (distance <= attackRange || wasReceived)
				{
					if (CanSeeTarget(target, attackRange))
					{
						wasDetected = true;
						
						Vector3 forward = t.TransformDirection(Vector3.forward);
					
						Vector3 targetDirection = target.position - t.position;
					
						targetDirection.y = 0;
					
						float angle = Vector3.Angle(targetDirection, forward);
					
						if (distance < moveOnRange)
						{
							if (!moveTowardsEnemies || !searchForEnemies)
							{
								moveTowardsEnemies = true;
								
								searchForEnemies = true;
							}
						}
					
						// Backs off so that the target ends up 2 units away. `targetDirection` is
						// not normalized, so at distance 1.5 the point lies 1.5 × 0.5 = 0.75 units
						// farther away.
						if (distance < 2.0f)
						{
							Vector3 position = t.position - targetDirection * (2.0f - distance);
						
							speed = runSpeed;
						
							MoveTowards(position);
						}
						else if (distance < dontComeCloserRange)
						{
							if (beforeShootSound.Length > 0)
							{
								if (Time.time > beforeShootTimer)
								{
									StartCoroutine(MaySpeak(beforeShootSound, 0.1f));
						
									beforeShootTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * beforeShootInterval;
									
									SendEnemy(target);
								}
							}
							
							// RotateTowards also sets speed to 0, so the unit only aims here.
							RotateTowards(target.position);
						}
						else if (moveTowardsEnemies)
						{
							// Counts as arrived when the agent is within pickNextWaypointDistance
							// (Internal) or the A* side reported the end of its path.
							if (!disable && (usePathfinding == VehiclePathType.Internal && agent.remainingDistance < pickNextWaypointDistance || usePathfinding == VehiclePathType.AStar && reachedEndOfPath))
							{
								speed = 0;
							}
							else
							{
								speed = runSpeed;
							}
							
							FindPath(target.root.position);
						}
						else if (!moveTowardsEnemies)
						{
							speed = 0;
						}
					}
					else
					{
						// Lost sight: the passed-on flag no longer applies, so after an optional
						// search the target is dropped if it is still unseen.
						wasReceived = false;
						
						if (searchForEnemies)
						{
							yield return StartCoroutine("SearchPlayer", target);
						}
						
						if (!CanSeeTarget(target, attackRange))
						{
							target = null;

							break;
						}
					}
				}
				else
				{
					target = null;
					
					break;
				}
				
				yield return null;
			}
		}
	}
		
	public virtual IEnumerator SearchPlayer (Transform @object)
	{
		float searchTime = @object != target ? UnityEngine.Random.Range(60, 120) : UnityEngine.Random.Range(searchTimeMin, searchTimeMax);
		
		float predictTime = searchTime - UnityEngine.Random.Range(0.8f, 1.25f) * intuitiveSearchTime; // Do tyle sekund postaraj się złapać gracza, po tym czasie wyznacz cel jako jego ostatnią lokację
		
		Vector3 destination = @object.root.position;
		
		while (searchTime > 0)
		{
			// Gives up on a missing or inactive object, or on any threat.
			if (@object == null || !@object.gameObject.activeInHierarchy || danger || dangerEnemy != null)
			{
				break;
			}
			
			if (friendly)
			{
				// A friendly unit looking for the player stops as soon as the player is visible
				// again or too far away.
				if (@object == LevelStatus.player.playerTransform)
				{
					if (CanSeeTarget(LevelStatus.player.playerTransform, playerLostDistance) || Vector3.Distance(t.position, LevelStatus.player.playerTransform.position) > playerLostDistance)
					{
						break;
					}
				}
			}
			
			if (FindClosest() != null)
			{
				target = FindClosest().transform;
			}
			
			// Any enemy coming into sight ends the search so the caller can react.
			if (CanSeeTarget(target, attackRange))
			{
				break;
			}
			else
			{
				if (@object == target)
				{
					if (searchTime > predictTime)
					{
						destination = target.root.position;
					}
				}
				else
				{
					// When searching for something other than the target, it heads for the
					// player's current position each frame.
					destination = LevelStatus.player.playerTransform.root.position;
				}

				if (@object == target)
				{
					if (searchSound.Length > 0)
					{
						if (Time.time > searchTimer && !playing)
						{
							StartCoroutine(MaySpeak(searchSound, 0.5f));
						
							searchTimer = Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * searchInterval;
						}
					}
				}

				if (usePathfinding == VehiclePathType.Internal && agent.remainingDistance < pickNextWaypointDistance || usePathfinding == VehiclePathType.AStar && reachedEndOfPath)
				{
					speed = 0;
				}
				else
				{
					speed = runSpeed;
				}
			
				FindPath(destination);
				
				// Counts down in real frame time, so the search lasts the chosen number of seconds
				// whatever the frame rate.
				searchTime -= Time.deltaTime;
			
				yield return null;
			}
		}
	}
	
	public virtual void RotateTowards (Vector3 position)
	{
		speed = 0;
		
		direction = position - t.position;
		
		direction.y = 0;
	}
	
	/// <summary>
	/// Only sets the horizontal heading; the length of `direction` still carries the distance to
	/// the point.
	/// </summary>
	public virtual void MoveTowards (Vector3 position)
	{
		direction = position - t.position;
		
		direction.y = 0;
	}
	
	/// <summary>
	/// Calm: follows the waypoint's `nextWaypoint` link, or else the connected waypoint best lined
	/// up with the unit's forward. With `danger`: the nearest waypoint above water level among all
	/// waypoints in the level. With only an attacker: among all waypoints, the one best lined up
	/// with the direction away from it. Falls back to the current waypoint when none qualifies.
	/// </summary>
	public virtual AutoWayPoint PickNextWaypoint (AutoWayPoint currentWaypoint)
	{
		if (!danger && dangerEnemy == null && currentWaypoint != null && currentWaypoint.nextWaypoint != null)
		{
			return currentWaypoint.nextWaypoint;
		}
		else
		{
			// Not normalized, but its length is the same for every candidate, so the ranking by
			// dot product is unchanged.
			Vector3 preferredDirection = dangerEnemy != null ? t.position - dangerEnemy.position : t.TransformDirection(Vector3.forward);
		
			AutoWayPoint nextWaypoint = currentWaypoint;
		
			float closestDist = 1000000.0f;
			float bestDot = -10.0f;
			
			// Calm mode searches only the linked waypoints; any threat widens the search to every
			// waypoint in the level.
			for (int i = 0; i < (!danger && dangerEnemy == null ? currentWaypoint.connected.Count : LevelStatus.waypoints.Count); i++)
			{
				AutoWayPoint connectedNode = !danger && dangerEnemy == null ? currentWaypoint.connected[i] : LevelStatus.waypoints[i];
				
				if (connectedNode != null)
				{
					Vector3 nodePosition = connectedNode.transform.position;
					
					if (connectedNode != currentWaypoint)
					{
						// The water-level filter applies only under `danger`.
						if (!danger || nodePosition.y > LevelStatus.underwaterScript.waterLevel)
						{
							if (danger)
							{
								float distance = Vector3.Distance(nodePosition, t.position);
						
								if (distance < closestDist)
								{
									closestDist = distance;
							
									nextWaypoint = connectedNode;
								}
							}
							else
							{
								Vector3 toWaypoint = Vector3.Normalize(nodePosition - t.position);
							
								float dot = Vector3.Dot(toWaypoint, preferredDirection);
							
								if (dot > bestDot)
								{
									bestDot = dot;
							
									nextWaypoint = connectedNode;
								}
							}
						}
					}
				}
			}
		
			return nextWaypoint;
		}
	}
	
	/// <summary>
	/// Enemy units consider the player and every object tagged "Friend"; friendly units consider
	/// every object tagged "Enemy". Returns the nearest one visible within attackRange, or null.
	/// Squared distance keeps the same order without a square root.
	/// </summary>
	public virtual GameObject FindClosest ()
	{
		List<GameObject> targets = new List<GameObject>();
		
		if (!friendly)
		{
			if (LevelStatus.player != null)
			{
				targets.Add(LevelStatus.player.playerObject);
			}
			
			GameObject[] friends = GameObject.FindGameObjectsWithTag("Friend");
			
			foreach (GameObject friend in friends)
			{
				targets.Add(friend);
			}
		}
		else
		{
			GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
			
			foreach (GameObject enemy in enemies)
			{
				targets.Add(enemy);
			}
		}
		
		GameObject closest = null;
		
		float distance = Mathf.Infinity;
		
		Vector3 position = t.position;
		
		for (int i = 0; i < targets.Count; i++)
		{
			Vector3 diff = targets[i].transform.position - position;
			
			float curDistance = diff.sqrMagnitude;
			
			if (curDistance < distance && CanSeeTarget(targets[i].transform, attackRange))
			{
				closest = targets[i];
				
				distance = curDistance;
			}
		}
		
		return closest;
	}
	
	/// <summary>
	/// After `delay` seconds, plays one random clip unless another is playing. `playing` stays set
	/// for the clip's length, so calls in the meantime do nothing. The integer Range excludes its
	/// upper bound, so every index is possible.
	/// </summary>
	public virtual IEnumerator MaySpeak (AudioClip[] sound, float delay)
	{
		if (sound.Length == 0)
		{
			yield break;
		}

		yield return new WaitForSeconds(delay);
		
		if (!playing)
		{
			playing = true;
			
			au.clip = sound[UnityEngine.Random.Range(0, sound.Length)];
			
			au.volume = vol;
			
			au.Play();
			
			yield return new WaitForSeconds(au.clip.length);
			
			playing = false;
		}
	}
    
	/// <summary>
	/// Drops a point straight down onto the first surface on gridProjectionMask within
	/// `gridProjectionDist`, and returns the point unchanged if nothing is hit.
	/// </summary>
	public virtual Vector3 GridProjection (Vector3 target, float gridProjectionDist)
	{
		RaycastHit hit = new RaycastHit();
		
		if (Physics.Raycast(target, -Vector3.up, out hit, gridProjectionDist, gridProjectionMask.value))
		{
			Debug.DrawRay(target, -Vector3.up * hit.distance, Color.cyan);
			
			return hit.point;
		}
		
		return target;
	}
}

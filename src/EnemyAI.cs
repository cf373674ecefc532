using UnityEngine;
using System.Collections;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Enemy AI")]
public class EnemyAI : MonoBehaviour
{
	public float				attackRange					=	50;	// Max distance for attack.
	
	public float				fleeProbability				=	0;	// Probability to run for cover.
	
	public float				minFleeTime					=	15;	// Minimum time coward will run.
	public float				fleeDistance				=	5;	// Distance to flee to.
	
	public float				shootRange					=	30;		// Desired distance to keep.
	public float				shootDistStep				=	5;		// Max step to fulfil range.
	public float				shootTimeStep				=	5;		// Max steptime to fulfil range.
	public float				shootAngle					=	4;		// Angle to start firing.
	public float				dontComeCloserRange			=	5;	// Don't come closer than this range.
	
	public bool					receiveEnemies;						// Will receive enemies from allies.
	public bool					shootEnemies				=	true;	// Will attack enemies when detected.
	
	public bool					moveTowardsEnemies			=	true;	// Move towards enemies?
	public bool					searchForEnemies			=	true;	// Move towards last seen position if enemy is out of sight?	
	public float				moveOnRange					=	10;		// Enemies will move towards the player in this range.
	public float				searchTimeMin				=	15;	// Minimum searching time (as if was searching for a while).
	public float				searchTimeMax				=	30;	// Maximum searching time.

	public float				burstIntervalMin			=	0.5f;	// Minimum desired time between attacks.
	public float				burstIntervalMax			=	1;		// Maximum desired time between attacks.
	
	public float				burstTimeMin				=	0.05f;	// Minimum time of attack.
	public float				burstTimeMax				=	0.3f;	// Maximum time of attack.
	
	public string				waypointsGroupName			=	"Shared";	// Group's name that this enemy prefers to patrol.
	public float				pickNextWaypointDistance	=	2;				// Distance of desired position for switching to next waypoint.
	
	public AudioClip[]			detectionSound			=	null;	// Optional sound to play when enemy detects target.
	public float				detectionInterval		=	10;		// Optional desired interval between playbacks.
	public AudioClip[]			panicSound				=	null;	// Optional sound to play when danger or fleeing.
	public float				panicInterval			=	6;		// Optional desired interval between playbacks.
	public float				panicRepathInterval		=	1;		// Repath time to seek for cover constantly while in panic.
	public AudioClip[]			beforeShootSound		=	null;	// Optional sound to play before firing.
	public float				beforeShootInterval		=	10;		// Optional desired interval between playbacks.
	public AudioClip[]			searchSound				=	null;	// Optional sound to play when searching for target.
	public float				searchInterval			=	30;		// Optional desired interval between playbacks.
	public AudioClip[]			playerDeadSound			=	null;	// Optional sound to play when target is dead.
	public float				playerDeadInterval		=	10;		// Optional desired interval between playbacks.
	
	public Transform			lookFrom;							// The point from where the enemy makes Linecasts to search player.
    public LayerMask			lookFromLayerMask		=	-1;		// Only this layers will be taken in mind by AI while searching for player.
	public LayerMask			gridProjectionMask;					// Layers to make grid projection raycasts on.
	public EnemyPathType		usePathfinding			=	EnemyPathType.None;	// Type of pathfinding to use (no pathfinding, internal or A*).
	public float				repathRate				=	1;		// Repath rate (used by internal and A* pathfinding).
	
	[HideInInspector]
	public bool					wasDetected								=	false;
	[HideInInspector]
	public bool					danger;
	
	private	Transform					t;					// The transform attached.
	private Transform					target;				// The transform of the target.
	private float						currDistance;		// The current distance to keep.
	
	private AIAnimation					aiAnim;				// Animation component.
	private HeadLookController			headLookControl;	// HeadLookController component.
	private AIWeapons					aiWeapons;			// AIWeapons component.
	
	private AimWeapons[]				aimWeapons;			// Auto turrets.
	private AimOffscreen				aimOffscreen;		// Offscreen cross controller.
	
	private UnityEngine.AI.NavMeshAgent	agent;				// The navMeshAgent attached.
	private AudioSource					au;					// Optional AudioSource for speech.
	private Transform					dangerEnemy;		// The position of danger (the closest enemy if someone is shooting at this one).
	
	private AutoWayPoint				curWayPoint;					// The actual waypoint to move towards.
	private AutoWayPoint				prevWayPoint;					// Used for searching.
	private Vector3						currentWaypoint;				// Raw waypoint position.
	private Vector3						initialPosition;				// The actual position (used when there are no waypoints).
	private Vector3						oldDestination;					// The old destination position (used to repath).
	
	private float						patrolPauseTime		=	10;			// Approximate desired time the enemy will pause while patrol.
	private float						intuitiveSearchTime	=	4;			// Additional searching time (player can move or can have moved away during this time).
	
	private float						repathTimer			=	-1;
	private float						detectionTimer		=	-1;
	private float						stopTimeout;
	private float						panicTimer			=	-1;
	private float						panicRepathTimer	=	-1;
	private float						shootTimer			=	-1;
	private float						beforeShootTimer	=	-1;
	private float						searchTimer			=	-1;
	private float						playerDeadTimer		=	-1;
	
	private float						randomValue			=	0.5f;	// Random value used to decide if a blocked aim still allows firing.
	private bool						wasReceived			=	false;	// If the target was received from ally.
	private bool						playing				=	false;	// If any speech is playing.
	private string						lookFromTag			=	"Enemy";	// Tag temporary used to emulate the undetectable state.
	private float						vol;							// Optional volume of the speech playback.
	
	
    public virtual void  Start ()
    {
		t				=	transform;
        initialPosition	=	t.position;
        oldDestination	=	initialPosition;
        
        aiAnim			=	GetComponent<AIAnimation>();
        headLookControl	=	GetComponent<HeadLookController>();
        aiWeapons		=	GetComponent<AIWeapons>();
        
        aimWeapons		=	GetComponentsInChildren<AimWeapons>(true);
        aimOffscreen	=	GetComponentInChildren<AimOffscreen>();
        
        agent			=	GetComponent<UnityEngine.AI.NavMeshAgent>();
        if (agent != null)
        {
        	// The agent only plans; movement and rotation come from the animation component, so
        	// the agent must not move the transform itself.
        	agent.updatePosition	=	false;
	        agent.updateRotation	=	false;
	        agent.updateUpAxis		=	false;
        }
        
        // Saves the original tag so it can be restored after death swaps it.
        lookFromTag		=	lookFrom.tag;
        
        au				=	GetComponent<AudioSource>();
        if (au != null)	vol	=	au.volume;
    }
    
    public virtual void  OnEnable ()
    {
    	currentWaypoint	=	transform.position; oldDestination	=	currentWaypoint;
    	currDistance	=	shootRange;
	    danger			=	false;
	        
	    dangerEnemy		=	null;
	    
	    playing			=	false;
	    // Restores the tag that PlayDamageAnim swapped to Flesh on death, so a re-enabled enemy
	    // can be seen again.
	    if (lookFrom.CompareTag("Flesh"))	lookFrom.tag	=	lookFromTag;
	    StartCoroutine(FindPlayer());
    }

    public virtual void  OnDisable ()
    {
    	wasDetected	=	false;
    	StopAllCoroutines();
    }

    public virtual IEnumerator  FindPlayer ()
    {
        // Waits one frame when no animation component is found.
        if (aiAnim == null)	yield return null;
        
        if (aimWeapons.Length != 0)	foreach (var aimWeapon in aimWeapons)	aimWeapon.on	=	false;
		StartCoroutine(Patrol());
    }
    
    public virtual void  Update ()
    {
		aiAnim.stopWaiting	=	danger || dangerEnemy != null || wasDetected || wasReceived;
		
        // Syncs the agent's simulated position back to the transform each frame, because
        // updatePosition is off and the agent would otherwise drift from the character.
        if (agent != null)	agent.nextPosition	=	t.position;
        
        if (usePathfinding == EnemyPathType.AStar)
			Debug.DrawLine(t.position, currentWaypoint, Color.blue);
    }
    
    public virtual void  FindPath (Vector3 destination)
    {
    	if (!enabled)	return;
    	
        if (usePathfinding == EnemyPathType.Internal)
        {
        	if (!agent.enabled)	agent.enabled	=	true;
			// The path is set again when there is no path and none pending, or once the repath
			// timer runs out; an unchanged destination waits five extra seconds. With repathRate 1
			// a new destination is re-sent every 0.75 to 1.25 seconds.
			if (!agent.hasPath && !agent.pathPending || (destination != oldDestination ? Time.time > repathTimer : Time.time > repathTimer + 5))
			{
				oldDestination		=	destination;
				agent.destination	=	destination;
				repathTimer			=	Time.time + Random.Range(0.75f, 1.25f) * repathRate;
			}
			
			for (var i = 0; i < agent.path.corners.Length; i++)
				Debug.DrawRay(agent.path.corners[i], Vector3.up * 2, Color.yellow);
			
      		MoveTowards(agent.steeringTarget);
      	}
      	else if (usePathfinding == EnemyPathType.AStar)
      	{
			// A new request goes out when the destination changed or no waypoint has arrived yet
			// (currentWaypoint still equals the position); otherwise the timer gets five extra
			// seconds.
			if (destination != oldDestination || currentWaypoint == t.position ? Time.time > repathTimer : Time.time > repathTimer + 5)
			{
				oldDestination	=	destination;
				// The answer comes back through CurrentWaypoint, so currentWaypoint may be stale
				// until then.
				SendMessage("TargetPosition", destination, SendMessageOptions.DontRequireReceiver);
				repathTimer		=	Time.time + Random.Range(0.75f, 1.25f) * repathRate;
			}
				
      		MoveTowards(currentWaypoint);
      	}
		else
			MoveTowards(destination);
    }
    
    // A message function called by AIPath when a new waypoint position is calculated.
    public virtual void  CurrentWaypoint (Vector3 position)
    {
    	currentWaypoint	=	position;
    }

    public virtual void  NextWaypoint ()
    {
        curWayPoint	=	LevelStatus.FindClosest(t.position, waypointsGroupName);
        if (curWayPoint != null)	curWayPoint	=	PickNextWaypoint(curWayPoint);
        prevWayPoint	=	curWayPoint;
    }

    public virtual IEnumerator  Patrol ()
    {
        curWayPoint		=	LevelStatus.FindClosest(t.position, waypointsGroupName);
        prevWayPoint	=	curWayPoint;
        
        while (true)
        {// Auto-cancel aim
            if (target == null || !target.gameObject.activeInHierarchy)
            {
            	wasDetected	=	false;
            	wasReceived	=	false;
            }
            
			// Switches to the closest visible player or friend each pass; FindClosest runs twice,
			// each time with linecasts.
			if (FindClosest() != null)	target	=	FindClosest().transform;

			if (danger || dangerEnemy != null)	yield return	StartCoroutine("StopAttack");
			else if (CanSeeTarget(target, attackRange) || wasReceived)
			{
				wasDetected	=	true;
				// Every detection pass rolls the flee chance again; values outside 0..1 are
				// clamped.
				if (Random.value <= Mathf.Clamp01(fleeProbability))	yield return	StartCoroutine("Flee");
				else
				{
					if (detectionSound.Length != 0 && Time.time > detectionTimer)
					{
						StartCoroutine(MaySpeak(detectionSound, 0.3f));
						detectionTimer	=	Time.time + Random.Range(0.75f, 1.25f) * detectionInterval;
						// Allies are warned only when the detection line plays, at most once per
						// detectionInterval.
						SendEnemy(target);
					}
						
					if (shootEnemies)	yield return	StartCoroutine("AttackPlayer");
				}
			}
			
			SetHeadLookEffect(target, 0, 0, 5);
			var waypointPosition	=	Vector3.zero;
			if (curWayPoint == null)		waypointPosition	=	initialPosition;
			else
			{
				waypointPosition	=	curWayPoint.transform.position;
				patrolPauseTime		=	curWayPoint.pauseTime;
			}
			
			if (Vector3.Distance(waypointPosition, t.position) < pickNextWaypointDistance)
			{
				if (curWayPoint != null)
				{
					prevWayPoint	=	curWayPoint;
					curWayPoint		=	PickNextWaypoint(curWayPoint);
				}
				
				yield return StartCoroutine("Idle");
			}
			else
			{
				aiAnim.SetSpeed(aiAnim.aiMovement.walkSpeed);
				FindPath(waypointPosition);
				yield return null;
			}
        }
    }
    
    public virtual IEnumerator  Flee ()
    {
        var targetPosition		=	target.position;
        
        var targetDirection		=	target.position - t.position;
        targetDirection.y		=	0;
        
		// The flee point lies fleeDistance times the raw offset away, so a far target gives a far
		// first point; later points use a normalized direction.
		var targetMoveTo		=	t.position - targetDirection * fleeDistance;
		var fleeTimeout			=	Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
		
		while (true)
        {// Auto-cancel flee
			if (FindClosest() != null)	target	=	FindClosest().transform;
			
            if (danger || Time.time > fleeTimeout)
			{
				// Past the timeout, a target still seen within 1.3 times attackRange restarts the
				// flee and alerts allies.
				if (!danger && CanSeeTarget(target, attackRange * 1.3f))
				{
					targetPosition	=	target.position;
					SendEnemy(target);
					fleeTimeout	=	Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
				}
				else
				{
					wasDetected	=	false;
					wasReceived	=	false;
					if (prevWayPoint != null)	curWayPoint	=	PickNextWaypoint(prevWayPoint);
					break;
				}
			}
			
			if (!aiAnim.cd.underWater && panicSound.Length != 0 && Time.time > panicTimer && !playing)
			{
				StartCoroutine(MaySpeak(panicSound, 0.3f));
				panicTimer	=	Time.time + Random.Range(0.75f, 1.25f) * panicInterval;
			}

			targetDirection	=	Vector3.Normalize(targetPosition - t.position);
			targetDirection.y		=	0;
			targetMoveTo		=	t.position - targetDirection * fleeDistance;
			SetHeadLookEffect(target, 0, 0, 5);
			aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
			FindPath(targetMoveTo);
			yield return null;
		}
    }
    
    public virtual void  SetStopTimeout ()
    {
    	stopTimeout	=	Time.time + Random.Range(0.75f, 1.25f) * minFleeTime;
    }

    public virtual IEnumerator  StopAttack ()
    {
    	curWayPoint		=	PickNextWaypoint(curWayPoint);
        var newDangerEnemy	=	dangerEnemy;
        SetStopTimeout();
        
        while (true)
        {// Auto-cancel flee
			if (FindClosest() != null)	target	=	FindClosest().transform;

			// Ends after the timeout unless still in danger under water, or sooner once the target
			// is seen and no danger is flagged.
			if ((Time.time > stopTimeout && !(danger && aiAnim.cd.underWater)) || (!danger && CanSeeTarget(target, attackRange)))
			{
				// Under water the danger flag is kept, so the enemy keeps running for dry ground.
				if (!aiAnim.cd.underWater)	danger			=	false;
				wasDetected		=	false;
				wasReceived		=	false;
            	dangerEnemy		=	null;
            	if (prevWayPoint != null)	curWayPoint		=	PickNextWaypoint(prevWayPoint);
            	else						curWayPoint		=	null;
				break;
			}
			
			if (!aiAnim.cd.underWater && panicSound.Length != 0 && Time.time > panicTimer && !playing)
			{
				StartCoroutine(MaySpeak(panicSound, 0.3f));
				panicTimer	=	Time.time + Random.Range(0.75f, 1.25f) * panicInterval;
			}

			SetHeadLookEffect(target, 0, 0, 5);
			// Repath when the timer expires, when the threat changes, or when the current waypoint
			// is reached.
			if (Time.time > panicRepathTimer || (!danger ? dangerEnemy != newDangerEnemy : dangerEnemy != null) || (curWayPoint != null && Vector3.Distance(curWayPoint.transform.position, t.position) < pickNextWaypointDistance))
			{
				// While in danger, the enemy reference is dropped so the next pick uses the
				// nearest dry waypoint, not flight from an enemy.
				if (danger)				dangerEnemy		=	null;
				if (dangerEnemy != newDangerEnemy)	newDangerEnemy	=	dangerEnemy;
				if (curWayPoint != null)	curWayPoint		=	PickNextWaypoint(curWayPoint);
				panicRepathTimer	=	Time.time + Random.Range(0.75f, 1.25f) * panicRepathInterval;
			}
				
			if (curWayPoint != null)
			{
				aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
				FindPath(curWayPoint.transform.position);
			}
			
			yield return null;
		}
    }
    
    public virtual IEnumerator  Idle ()
    {
    	wasDetected	=	false;
    	var timeout	=	Random.Range(0.75f, 1.25f) * patrolPauseTime;
        while (timeout > 0)
        {// Auto-cancel idle
			if (FindClosest() != null)	target	=	FindClosest().transform;

			// Idling ends early on danger, a received target or a visible target.
			if (danger || dangerEnemy != null || wasReceived || CanSeeTarget(target, attackRange))	yield break;
			SetHeadLookEffect(target, 0, 0, 5);
			aiAnim.SetSpeed(0);
            timeout	-=	Time.deltaTime;
            yield return null;
        }
    }

    public virtual bool  CanSeeTarget (Transform target, float distanceToTarget)
    {
        return (target != null 			&&
				target.gameObject.activeInHierarchy	&&
                Vector3.Distance(t.position, target.position)	<=	distanceToTarget	&&
                Physics.Linecast(lookFrom.position, target.position, out var info, lookFromLayerMask.value) && info.transform == target);
    }
    
    // Checks if the target is aimed.
    public virtual bool  CanSeeAimed ()
    {
    	if (target == null || !target.gameObject.activeInHierarchy || aiAnim.busy)	return	false;
    	
    	if(aiWeapons.universalWeapons[aiWeapons.weaponIndex] != null)
    	{
    		var gunTransform	=	aiWeapons.universalWeapons[aiWeapons.weaponIndex].transform;
	    	var gunTargetDir	=	target.position - gunTransform.position;
	    	
    		// Linecast from look from point to target.
	        if (Physics.Linecast(lookFrom.position, target.position, out var lookInfo, lookFromLayerMask.value))
	        {// When aimed blocked by enemies.
	        	// An ally in the line of fire always blocks firing; other obstacles allow firing
	        	// on roughly half the bursts, decided once per burst by randomValue.
	        	if(lookInfo.transform.CompareTag("Enemy"))	return	false;
	        	else	if(lookInfo.transform != target)	return	randomValue < 0.5f;
	        }
	        
	        // Raycast from weapon forward.
			if (Physics.Raycast(gunTransform.position, gunTargetDir, out var weaponInfo, attackRange, lookFromLayerMask.value))
			{// When weapon aimed blocked by enemies.
	        	if(weaponInfo.transform.CompareTag("Enemy"))	return	false;
	        	else	if(weaponInfo.transform != target)	return	randomValue < 0.5f;
			}
		}
		
        return	true;
    }
    
    public virtual void  Danger ()
    {
    	danger	=	true;
    }
    
    public virtual void  DangerEnemy (Transform enemy)
    {
    	dangerEnemy	=	enemy;
    	SetStopTimeout();
    }
    
    public virtual void  SendEnemy (Transform enemy)
    {
    	if (enemy == null)	return;
    	
    	var colliders	=	Physics.OverlapSphere(t.position, attackRange, lookFromLayerMask);
    	
    	foreach (var collider in colliders)
    	if (collider.CompareTag("Enemy"))
    	if (enemy.CompareTag("Player") || enemy.CompareTag("Friend"))
		if (collider.transform != lookFrom)	collider.transform.root.SendMessage ("SetEnemy", enemy, SendMessageOptions.DontRequireReceiver);
    }
    
    public virtual IEnumerator  SetEnemy (Transform enemy)
    {
    	if (enemy == null)	yield break;
    	// Allies react a second later; the target is taken only if they have none active.
    	yield return new WaitForSeconds(1);
    	
    	if (enemy != null && receiveEnemies)
    	if (target == null	|| !target.gameObject.activeInHierarchy)
    	{
    		target			=	enemy;
    		wasReceived		=	true;
    	}
    }
    
    public virtual void  DamageEnemy (Transform enemy)
    {
    	if (enemy == null)	return;

    	if (enemy.CompareTag("Player") || enemy.CompareTag("Friend"))	StartCoroutine(ForceEnemy(enemy));
    }
    
    public virtual IEnumerator  ForceEnemy (Transform enemy)
    {
		// A visible attacker needs no forcing; otherwise the target is cleared and set again a
		// second later.
		if (t != null && CanSeeTarget(enemy, attackRange))	yield break;
		
		target	=	null;
		yield return new WaitForSeconds(1);
		
		if (enemy != null)
		{
			target			=	enemy;
			wasReceived		=	true;
		}
    }
    
    // Start attacking.
    public virtual IEnumerator  Shoot ()
    {/* Rotations are made with animations, not transforms directly! */
    	if (aiAnim.busy)	yield break;
		if (FindClosest() != null)	target	=	FindClosest().transform;
		
		aiAnim.aim	=	true;
		
		// Enable aim components.
		if (aimWeapons.Length != 0)
		{
			foreach (var aimWeapon in aimWeapons)
			{
				aimWeapon.customTargetSettings.customTarget	=	target;
				aimWeapon.on					=	true;
			}
		}
		// Enable offscreen cross on target.
		if (aimOffscreen != null)	aimOffscreen.target	=	target;
		
		if (aiAnim.a != null)	aiAnim.a.CrossFade("aiming" + aiAnim.weaponIndex, 0.1f);
		
		var timeout	=	0.0f;
				
		timeout	=	Random.Range(burstIntervalMin, burstIntervalMax);
		while (timeout > 0)
		{// Auto-cancel shoot.
			if (target == null || !target.gameObject.activeInHierarchy || aiAnim.busy)	yield break;

			SetHeadLookEffect(target, 1, 0, 10);
			RotateTowards(target.position);
			
			timeout	-=	Time.deltaTime;
			yield return null;
		}
		
		// Drawn once per burst so the blocked-aim decision stays the same for the whole burst.
		randomValue	=	Random.value;
		timeout		=	Random.Range(burstTimeMin, burstTimeMax);
		while (true)
		{
			var canSeeAimed	=	CanSeeAimed();
			// Fires every frame of the burst while the aim is clear; after that the loop only ends
			// once the weapon reports it stopped shooting.
			if (timeout > 0 && canSeeAimed)	BroadcastMessage ("Fire", SendMessageOptions.DontRequireReceiver);
			else
			{
				// The weapon can be not the universal one!
				if (aiWeapons.universalWeapons[aiWeapons.weaponIndex] == null || !aiWeapons.universalWeapons[aiWeapons.weaponIndex].shoot)
				{
		    	    if (aiAnim.a != null)	aiAnim.a.Stop("shoot" + aiAnim.weaponIndex);
					yield break;
				}
			}
			
			if (aiAnim.a != null && aiWeapons.universalWeapons[aiWeapons.weaponIndex] != null)
			{
				// The weapon can be not the universal one!
				if (aiWeapons.universalWeapons[aiWeapons.weaponIndex].shoot)	aiAnim.a.CrossFade("shoot" + aiAnim.weaponIndex, 0);
				else															aiAnim.a.Stop("shoot" + aiAnim.weaponIndex);
			}

			if (canSeeAimed)
			{
				SetHeadLookEffect(target, 1, 0, 10);
				RotateTowards(target.position);
			}
				
			timeout	-=	Time.deltaTime;
			yield return null;
		}
    }

    public virtual void  StopAim ()
    {
    	aiAnim.aim	=	false;
    	if (aimWeapons.Length != 0)		foreach (var aimWeapon in aimWeapons)	aimWeapon.on										=	false;
		SetHeadLookEffect(target, 0, 1, 10);
		if (aiAnim.a != null)			aiAnim.a.Stop("aiming" + aiAnim.weaponIndex);
    }

    public virtual IEnumerator  Reloading (float reloadTime)
    {/* Reload is made with animations, not transforms directly! */
		yield return new WaitForSeconds(reloadTime);
    }

    // The main function to attack enemy.
    public virtual IEnumerator  AttackPlayer ()
    {
        var shootPos	=	target.root.position;
        Vector3 shootDirection;
        float shootAngl;

        while (true)
        {// Auto-cancel attack
			StopAim();
			
			if (danger || dangerEnemy != null)	break;
			
            if (target == null || !target.gameObject.activeInHierarchy)
			{
				if (playerDeadSound.Length != 0 && Time.time > playerDeadTimer)
				{
					StartCoroutine(MaySpeak(playerDeadSound, 0.3f));
					playerDeadTimer	=	Time.time + Random.Range(0.75f, 1.25f) * playerDeadInterval;
				}
					
				break;
			}
			
			if (FindClosest() != null)	target	=	FindClosest().transform;

            var distToTarget	=	Vector3.Distance(t.position, target.position);
            // A target received from an ally is kept even beyond attackRange.
            if (distToTarget > attackRange && !wasReceived)
            {// Out of attack range.
            	target	=	null;
            	break;
            }
            
            if (CanSeeTarget(target, attackRange))
            {// When in attack range
                wasDetected	=	true;
                
                shootPos		=	target.root.position;
                shootDirection	=	t.TransformDirection (Vector3.forward);
                var relativeTargetPos	=	shootPos - t.position;
                relativeTargetPos.y		=	0;
                
                shootAngl	=	Vector3.Angle(relativeTargetPos, shootDirection);
                    
                if (distToTarget < moveOnRange)
                {// Update if was out of bound before.
                	// Coming within moveOnRange turns chasing and searching on for good.
                	if (!moveTowardsEnemies || !searchForEnemies)
                    {
                    	moveTowardsEnemies	=	true;
                    	searchForEnemies	=	true;
                    }
                }
				
                if (distToTarget > shootRange)	currDistance	=	shootRange;
                
                // Below 2 units the enemy steps back for half a second before doing anything else.
                if (distToTarget < 2)
                {// Used to move back if enemy too close.
                    aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
                    yield return	StartCoroutine("MoveBackwards");
                }
				else if (distToTarget < shootRange && (distToTarget <= dontComeCloserRange || Mathf.Abs(distToTarget - currDistance) > shootDistStep || Time.time > shootTimer))
				{
					if (beforeShootSound.Length != 0 && Time.time > beforeShootTimer)
					{
						StartCoroutine(MaySpeak(beforeShootSound, 0.1f));
						beforeShootTimer	=	Time.time + Random.Range(0.75f, 1.25f) * beforeShootInterval;
					}
					
					RotateTowards(shootPos);
					
					if (shootAngl < shootAngle && !aiAnim.busy)
					{
						yield return StartCoroutine("Shoot");
						SendEnemy(target);
						// The distance is kept no closer than dontComeCloserRange. Within that
						// range the timer is reset to now, so the next pass may shoot at once.
						currDistance		=	distToTarget <= dontComeCloserRange ? dontComeCloserRange : distToTarget;
						shootTimer			=	distToTarget <= dontComeCloserRange ? Time.time : Time.time + Random.Range(0.75f, 1.25f) * shootTimeStep;
					}
				}
				else
				{
					if (moveTowardsEnemies && distToTarget > dontComeCloserRange)
					{
						aiAnim.SetSpeed(aiAnim.aiMovement.runSpeed);
						FindPath(shootPos);
					}
					
					else if (!moveTowardsEnemies)	aiAnim.SetSpeed(0);
				}
            }
            else
            {
                currDistance	=	shootRange;
                wasReceived		=	false;
                
                if (searchForEnemies)
                {// Remember the position before removing target and go to it.
					yield return StartCoroutine("SearchPlayer", shootPos);
                }
                
                // After searching, the target is dropped unless it is visible again.
                if (!CanSeeTarget(target, attackRange))
                {
                	target	=	null;
                	break;
                }
            }

			yield return null;
		}
    }


    // Start searching for player.
    public virtual IEnumerator  SearchPlayer (Vector3 position)
    {
        var timeout		=	Random.Range(searchTimeMin, searchTimeMax);
        // The target's live position is followed for the first few seconds of the search. With
        // timeout 20 and intuitiveSearchTime 4, tracking lasts until about 16 seconds remain.
        var resetTimer	=	timeout - Random.Range(0.8f, 1.25f) * intuitiveSearchTime;
               
        while (timeout > 0)
        {// Auto-cancel search.
        	if (target == null || !target.gameObject.activeInHierarchy || danger || dangerEnemy != null)	break;
        	if (FindClosest() != null)	target	=	FindClosest().transform;
			if (CanSeeTarget(target, attackRange))	break;
			
            // While still within the intuitive window, the search point follows the target even
            // out of sight.
            if (timeout > resetTimer)	position	=	target.root.position;
			
			SetHeadLookEffect(target, 0, 0, 5);

			if (searchSound.Length != 0 && Time.time > searchTimer)
			{
				StartCoroutine(MaySpeak(searchSound, 0.5f));
				searchTimer	=	Time.time + Random.Range(0.75f, 1.25f) * searchInterval;
			}
				
            aiAnim.SetSpeed((usePathfinding == EnemyPathType.AStar && aiAnim.reachedEndOfPath) ? 0 : aiAnim.aiMovement.runSpeed);
			FindPath(position);
            timeout	-=	Time.deltaTime;
            yield return null;
        }
    }
    
    // Changes head look on gizmos controller.
    public virtual void  SetHeadLookEffect (Transform targetTransform, float aimed, float notAimed, float speed)
    {
    	if (headLookControl == null)	return;
    	
    	// A dead, non-ragdoll character has head-look blended to zero.
    	if (aiAnim.cd.isDead && !aiAnim.cd.isRagdoll)	{aimed	=	0; notAimed	=	0;}
    	
		headLookControl.targetTransform	=	targetTransform;
		for (var i = 0; i < headLookControl.segments.Length; i++)
			headLookControl.segments[i].effect	=	Mathf.Lerp(
			headLookControl.segments[i].effect, headLookControl.segments[i].useForAiming ? aimed : notAimed, Time.deltaTime * speed);
    }

    // Rotates character towards target position.
    public virtual void  RotateTowards (Vector3 position)
    {
		// Turning always halts walking first.
		aiAnim.SetSpeed(0);
        var direction	=	position - t.position;
        direction.y		=	0;
        aiAnim.RotateTowards(direction);
    }

    public virtual void  MoveTowards (Vector3 position)
    {
        var direction	=	position - t.position;
        direction.y		=	0;
        
        aiAnim.MoveTowards(direction);
    }

    // Used to move back to maintain a safe distance from the target.
    public virtual IEnumerator  MoveBackwards ()
    {
        var direction	=	new Vector3();

        var timeout		=	0.5f;
        while (timeout > 0)
        {
			if (target == null || !target.gameObject.activeInHierarchy)	break;
			
			direction	=	target.position - t.position;
			direction.y	=	0;
			
			aiAnim.RotateTowards(direction);
        	aiAnim.MoveBackwards(direction);
            timeout	-=	Time.deltaTime;
            yield return null;
        }
        
        yield break;
    }

    // Called from waypoints.
    public virtual AutoWayPoint  PickNextWaypoint (AutoWayPoint currentWaypoint)
    {
		var preferredDirection	=	transform.TransformDirection (Vector3.forward);
		
        // With no danger, a linked next waypoint always wins over scoring.
        if (!danger && dangerEnemy == null && currentWaypoint != null && currentWaypoint.nextWaypoint != null)	return	currentWaypoint.nextWaypoint;
        else
        {
	        // With a known danger enemy, the scoring direction points away from it, so waypoints
	        // behind the enemy are favoured.
	        if (dangerEnemy != null)	preferredDirection	=	t.position - dangerEnemy.position;
        	
	        var selectedWaypoint	=	currentWaypoint;	// The waypoint that has the biggest dot product with the character's direction (used if there's no connected waypoints).
	        var minDistance			=	1000000f;			// Used to select the closest waypoint from avaliable.
	        var maxDot				=	-10.0f;				// Used to select the waypoint that the enemy is futurly facing.
	        
	        // In danger every level waypoint is a candidate; otherwise only those connected to
	        // currentWaypoint, which then must not be null.
	        var candidateCount		=	danger || dangerEnemy != null ? LevelStatus.waypoints.Count : currentWaypoint.connected.Count;
	        for (var i = 0; i < candidateCount; i++)
	        {
	            var nextWayPoint	=	danger || dangerEnemy != null ? LevelStatus.waypoints[i] : currentWaypoint.connected[i];
	            if (nextWayPoint != null)
	            {
	                var waypointPosition	=	nextWayPoint.transform.position;
		            // In danger, waypoints at or below the water level are skipped, so the enemy
		            // looks for dry cover.
		            if (nextWayPoint != currentWaypoint && (!danger || waypointPosition.y > aiAnim.cd.waterLevel ))
		            {
			            if (danger)
			            {
				            var waypointDistance	=	Vector3.Distance(waypointPosition, t.position);
				            if (waypointDistance < minDistance)
				            {
								minDistance		=	waypointDistance;
								selectedWaypoint	=	nextWayPoint;
	                		}
			            }
			            else
			            {
				            var relative	=	Vector3.Normalize(waypointPosition - t.position);
				            var dot			=	Vector3.Dot(relative, preferredDirection);
				            if(dot > maxDot)
				            {
				                maxDot				=	dot;
				                selectedWaypoint	=	nextWayPoint;
				            }
			            }
			        }
	            }
	        }
	        
	        return	selectedWaypoint;
    	}
    }
    
    // Find enemies around.
    public virtual GameObject  FindClosest ()
    {
		GameObject[] gos;
		var targets	=	new System.Collections.Generic.List<GameObject>();
		if (LevelStatus.player != null)	targets.Add(LevelStatus.player.playerObject);
		
		gos = GameObject.FindGameObjectsWithTag("Friend");
		foreach (GameObject go in gos)	targets.Add(go);

		GameObject closest	=	null;
		var distance		=	Mathf.Infinity;
		var position		=	t.position;
		for (var i = 0; i < targets.Count; i++)
		{
			var diff			=	targets[i].transform.position - position;
			var curDistance	=	diff.sqrMagnitude;
			// Squared distances are enough to compare; only visible targets within attackRange
			// count.
			if (curDistance < distance && CanSeeTarget(targets[i].transform, attackRange))
			{
				closest		=	targets[i];
				distance	=	curDistance;
			}
		}
		
		return closest;
    }
    
    // Plays some random speech sounds.
    public virtual IEnumerator  MaySpeak (AudioClip[] sound, float delay)
    {
    	if (sound.Length == 0 || au == null)	yield break;
    	yield return new WaitForSeconds(delay);
    	
    	// Checked after the delay, so state changes meanwhile cancel the line; playing keeps lines
    	// from overlapping.
    	if (playing || aiAnim.aiDamage.noRepeat || aiAnim.cd.underWater || aiAnim.cd.isDead)	yield break;
    	else
    	{
    		playing			=	true;
    		au.clip			=	sound[Random.Range(0, sound.Length)];
    		au.volume		=	vol;
    		au.Play();
    		// The flag stays set for the clip length, blocking other speech meanwhile.
    		yield return new WaitForSeconds(au.clip.length);
    		playing			=	false;
    	}
    }
    
    public virtual Vector3 GridProjection (Vector3 target, float gridProjectionDist)
    {
		// Returns the point directly below within gridProjectionDist on the mask, else the input
		// unchanged.
		if (Physics.Raycast(target, -Vector3.up, out var hit, gridProjectionDist, gridProjectionMask.value))
		{
			Debug.DrawRay(target, -Vector3.up * hit.distance, Color.cyan);
			return	hit.point;
		}
		else	return	target;
    }
    
    public virtual void PlayDamageAnim (DamageInfo damageInfo)
    {
    	// A dead enemy's look point is retagged to Flesh; OnEnable restores the saved tag.
    	if (aiAnim.cd.isDead)	lookFrom.tag	=	"Flesh";
    }
    
    public virtual void Main () {}
}

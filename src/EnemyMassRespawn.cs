/*
 * Spawns waves of prefab characters around this object when the player comes within spawnRange,
 * then keeps polling them to switch them off and on by camera distance and visibility and to
 * destroy them when a wave expires. Start checks the prefabs and sets the sign of counter
 * (positive for enemies, negative for friends, zero for neither), and RunAgain schedules
 * CheckEnemies on a repeating timer. CheckEnemies decides when a new wave may begin and starts the
 * Respawn coroutine, which places at most one character per run and configures it through
 * SetParams. The spawned objects are kept in arr. The shared boss, enemy and friend alive counts
 * in LevelStatus are raised and lowered in pairs across Respawn, AddEnemy, RemoveEnemy,
 * CheckEnemies and OnDisable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using FriendlyPathType = EnemyPathType;
using VehiclePathType = EnemyPathType;

/// <summary>
/// Puts the component in the editor's Add Component menu under the given path.
/// </summary>
[AddComponentMenu("Shooter Engine/Level/Enemy Mass Respawn")]
public class EnemyMassRespawn : MonoBehaviour
{
    /// <summary>
    /// Picks the case in the CheckEnemies switch that must hold before Respawn is started;
    /// SpecificTime also makes wave expiry follow the time window.
    /// </summary>
    public SpawnIf respawnType  =  SpawnIf.AllCases; 
    /// <summary>
    /// Compared for exact equality with GameStatus.itemsFound, so the ItemFound case fires only
    /// while the count equals this number.
    /// </summary>
    public int foundItemNumber  =  1; 
    /// <summary>
    /// Together with timeTo, bounds the sky-system time window for SpecificTime; when timeFrom is
    /// not below timeTo the window wraps past the end of the cycle.
    /// </summary>
    public float timeFrom ; 
    public float timeTo  =  1.0f; 
    /// <summary>
    /// With oneTimeEveryDay, decides whether an old wave expires when the sky-system day changes;
    /// when set, a finished wave is replaced only after that expiry.
    /// </summary>
    public  bool oneTimeRespawn  =  true;
    public  bool oneTimeEveryDay  =  true;
    /// <summary>
    /// Runs CheckEnemies once at once in RunAgain, and lets Respawn spawn while a GameStatus fade
    /// is active.
    /// </summary>
    public  bool checkPlayerOnStart ;
    /// <summary>
    /// Turns on the camera-visibility test for respawnPoint entries, so hidden points use
    /// invisibleMinRange instead of minSpawnRange.
    /// </summary>
    public  bool onInvisiblePoints ;
    public  bool doNotSpawnIfBossAlive ;
	public  bool doNotDestroyUntilKilled ;
    /// <summary>
    /// When set, characters hidden from the camera are switched off beyond enableMinRange instead
    /// of disableRange, and hidden points are never used for spawning.
    /// </summary>
    public  bool streetTrafficMode ;
    /// <summary>
    /// Rolled once per RunAgain; a failed roll means CheckEnemies is never scheduled until RunAgain
    /// runs again.
    /// </summary>
    public float onStartProbability  =  1.0f;
    /// <summary>
    /// Rolled once each time the player enters spawnRange; a failed roll blocks spawning until the
    /// wave-reset rule in CheckEnemies clears it.
    /// </summary>
    public float inRangeProbability  =  1.0f;
    public float spawnRange  =  50.0f;
    public float minSpawnRange  =  2.0f;
    public float disableRange  =  200.0f;
    /// <summary>
    /// Must stay below disableRange; Start replaces it with 0.75 of disableRange when it does not.
    /// </summary>
    public float enableMinRange  =  50.0f;
    /// <summary>
    /// Minimum camera distance for hidden points and characters, used in place of minSpawnRange or
    /// enableMinRange when the camera cannot see them.
    /// </summary>
    public float invisibleMinRange  =  5.0f;
    /// <summary>
    /// Period in seconds of the repeating CheckEnemies call; the first call comes after a random
    /// part of one period.
    /// </summary>
    public float updateInterval  =  1.0f;
    public string gizmoName;
    /// <summary>
    /// Auto reads the damage scripts on every prefab to find the kind; Enemy and Friend force a
    /// positive or negative counter without checking.
    /// </summary>
    public Recognition prefabRecognition  =  Recognition.Auto; 
    /// <summary>
    /// Pools of prefabs, spawn points and wave sizes; SetRandom picks one per wave through
    /// enemyIndex.
    /// </summary>
    public RandomMassEnemy[] randomEnemy  =  new RandomMassEnemy[1]; 
    /// <summary>
    /// Zero lets the spawner work in any zone; otherwise spawning and keeping characters active
    /// need LevelStatus.aiZone to match.
    /// </summary>
    public int aiZone ; 
    public bool disableInCaves ;
    public bool disablePathfinding ;
    /// <summary>
    /// Each set flag below gates whether SetParams copies the paired value onto a spawned
    /// character's AI; a cleared flag leaves the prefab's own value.
    /// </summary>
    public bool setWaterLevel ;
    public float waterLevel ; 
    public bool selectEnemyWeapon  =  true;
    public int weaponIndex ;
    public bool setSightRange ;
    public float sightRange  =  40.0f;
    public bool setAttackRange ;
    public float attackRange  =  50.0f;
    public bool setFlee ;
    public float fleeProbability  =  0.1f;
    public bool setRetreat ;
    public float retreatProbability  =  0.2f;
    public bool setShootRange ;
    public float shootRange  =  30.0f;
    public bool setCloserRange ;
    public float dontComeCloserRange  =  5.0f;
    public bool setBurstIntervalMin ;
    public float burstIntervalMin  =  0.5f;
    public bool setBurstIntervalMax ;
    public float burstIntervalMax  =  1.0f;
    public bool setBurstTimeMin ;
    public float burstTimeMin  =  0.05f;
    public bool setBurstTimeMax ;
    public float burstTimeMax  =  0.3f;
    public bool setMinDistToPlayer ;
    public float minDistanceToPlayer  =  3.0f;
    public bool setMaxDistToPlayer ;
    public float maxDistanceToPlayer  =  6.0f;
    public bool setPlayerLostDist ;
    public float playerLostDistance  =  50.0f;
    public bool setWaypointDistance ;
    public float pickNextWaypointDistance  =  1.0f;
    public bool setReceiveEnemies ;
    public bool receiveEnemies  =  true;
    public bool setChaseMode ;
    public bool chaseMode ;
    public bool setShoot ;
    public bool shootEnemies  =  true;
    public bool setMove ;
    public bool moveTowardsEnemies  =  true;
    public bool setSearch ;
    public bool searchForEnemies  =  true;
    [HideInInspector]
    public int numberOfEnemies ; 
    [HideInInspector]
    public int respawnedEnemies ; 
    [HideInInspector]
    public int destroyedEnemies ; 
    [HideInInspector]
    public bool wasOutside  =  true; 
    [HideInInspector]
    public List<GameObject> arr  =  new List<GameObject>();
    [HideInInspector]
    public Transform currEnemy; 
	
    /// <summary>
    /// Cached in Start, and also marks that Start got past validation; OnEnable and RestartRespawn
    /// do nothing while it is null.
    /// </summary>
    private Transform t;
    /// <summary>
    /// Lets the in-range probability be rolled only once per entry into spawnRange; reset together
    /// with a new wave.
    /// </summary>
    private bool allow  =  true; 
    private bool probability; 
    /// <summary>
    /// Cleared while Respawn waits between spawns, so overlapping coroutines cannot spawn during
    /// that wait.
    /// </summary>
    private bool doRespawn  =  true; 
    private bool timeToRespawn  =   true; 
    /// <summary>
    /// Recomputed each CheckEnemies; when true, far characters are destroyed and a one-time wave
    /// may be replaced.
    /// </summary>
    private bool timeToDestroy; 
    /// <summary>
    /// Set while the first spawn of a wave waits for its random delay, so later Respawn calls exit
    /// at once.
    /// </summary>
    private bool respawnDelay; 
    /// <summary>
    /// Sky-system day on which the current wave started; a different current day makes the wave
    /// expire.
    /// </summary>
    private int day  =  1; 
    /// <summary>
    /// Only its sign is used after Start: positive counts spawns as enemies, negative as friends,
    /// zero counts neither.
    /// </summary>
    private int counter;
    private int enemyIndex;
    /// <summary>
    /// Index into the pool's waypointsGroupName array, drawn in Respawn just before SetParams reads
    /// it.
    /// </summary>
    private int randomNumber;
    
	/// <summary>
	/// Unity calls OnEnable before Start on the first enable, when t is still null, so this only
	/// restarts polling on later re-enables after OnDisable has reset the state.
	/// </summary>
	public virtual void OnEnable ()
	{
		if (t != null)
			RunAgain ();
	}
	
    public virtual void Start ()
    {
        // An empty pool array disables the component, and Start ends without setting t, so
        // OnEnable and RestartRespawn stay inert.
        if (randomEnemy.Length  ==  0)
        {
			Debug.LogError ("Enemy Prefab was not assigned!", transform);
            enabled  =  false;
        }
        else
        {
            // Counts non-null prefabs and those with a damage script, adding one to counter for
            // each enemy or boss and taking one away for each other scripted prefab.
            if (prefabRecognition  ==  Recognition.Auto)
            {
                int prefabCount  =  0;
                int scriptedCount  =  0;
                for (int j  =  0; j < randomEnemy.Length; j++)
                {
                    // A pool with an empty prefab list or a null prefab entry disables the
                    // component at once.
                    if (randomEnemy[j].enemyPrefab.Length > 0)
                    {
                        for (int k  =  0; k < randomEnemy[j].enemyPrefab.Length; k++)
                        {
                            if (randomEnemy[j].enemyPrefab[k] != null)
                            {
                                prefabCount++;
                                // CharacterDamage is checked first; DamageReceiver decides the
                                // kind only for prefabs that lack it.
                                CharacterDamage cd  =  randomEnemy[j].enemyPrefab[k].GetComponent<CharacterDamage>();
                                DamageReceiver dr  =  randomEnemy[j].enemyPrefab[k].GetComponent<DamageReceiver>();
                                if (cd != null)
                                {
                                    scriptedCount++;
                                    if (cd.isEnemy || cd.isBoss)
                                        counter++;
                                    else
                                        counter--;
                                }
								else if (dr != null)
                                {
                                    scriptedCount++;
                                    if (dr.isEnemy || dr.isBoss)
                                        counter++;
                                    else
                                        counter--;
                                }
                            }
                            else
                            {
								Debug.LogError ("Enemy Prefab was not assigned!", transform);
                                enabled  =  false;
                                return;
                            }
                        }
                    }
                    else
                    {
						Debug.LogError ("Enemy Prefab was not assigned!", transform);
                        enabled  =  false;
                        return;
                    }
                }
                // Rejects a mix of kinds: with prefabCount non-null prefabs, |counter| must equal
                // prefabCount (all enemies or all friends) or counter must be 0 with scriptedCount 0
                // (none has a damage script). E.g. 3 enemies and 1 friend give counter 2 against
                // prefabCount 4, so the component disables itself.
                if ((counter == 0 && scriptedCount != 0) || ((counter != 0) && (Mathf.Abs (counter) != prefabCount)))
                {
					Debug.LogError ("Use only one of three variants of prefabs - enemies, friends, or without CharacterDamage or DamageReciever scripts", transform);
                    enabled  =  false;
                    return;
                }
            }
            else if (prefabRecognition  ==  Recognition.Enemy)
                counter  =  randomEnemy.Length;
            else if (prefabRecognition  ==  Recognition.Friend)
                counter  =  -randomEnemy.Length;
            t  =  transform;
            if (!(enableMinRange < disableRange))
                enableMinRange  =  0.75f * disableRange;
            RunAgain ();
        }
    }
    
    public virtual void RunAgain ()
    {
        // Mathf.Clamp01 keeps probabilities above 1 as certain and below 0 as never.
        if (Random.value  <=  Mathf.Clamp01 (onStartProbability))
        {
            SetRandom ();
            if (checkPlayerOnStart)
                CheckEnemies ();
            // The random first delay spreads the polling of many spawners across the interval
            // instead of running them on the same frame.
            InvokeRepeating ("CheckEnemies", Random.Range (0.0f, updateInterval), updateInterval);
        }
    }
    
    /// <summary>
    /// Chooses the pool for the next wave and its size.
    /// </summary>
    public virtual void SetRandom ()
    {
        enemyIndex  =  Random.Range (0, randomEnemy.Length);
        // Random.Range with int arguments excludes the maximum, hence the +1; a pool with min 2
        // and max 4 gives 2, 3 or 4.
        numberOfEnemies  =  Random.Range (randomEnemy[enemyIndex].minNumberOfEnemies, randomEnemy[enemyIndex].maxNumberOfEnemies + 1);
    }
    
    /// <summary>
    /// Polled on the InvokeRepeating timer: first manages existing characters, then decides on a
    /// new wave, then may start Respawn.
    /// </summary>
    public virtual void CheckEnemies ()
    {
        // Compared against the player's key flags in the switch below.
        bool on  =  true;
        // Distance from the spawner to the player, used for spawnRange tests; per-character tests
        // below use the camera instead.
        float distance  =  Vector3.Distance (t.position, LevelStatus.player.playerTransform.position);
        if (respawnType  ==  SpawnIf.SpecificTime)
            timeToRespawn  =  timeFrom < timeTo ? LevelStatus.skySystem.time > timeFrom && LevelStatus.skySystem.time < timeTo : LevelStatus.skySystem.time > timeFrom || LevelStatus.skySystem.time < timeTo;
        // Outside SpecificTime, a wave expires once the sky-system day differs from the day stored
        // at its first spawn, provided it is repeatable or daily.
        timeToDestroy  =  respawnType == SpawnIf.SpecificTime ? !timeToRespawn : ((!oneTimeRespawn || oneTimeEveryDay) && day != LevelStatus.skySystem.day);
        int count  =  0;
        if (arr.Count > 0)
        {
            for (int i  =  0; i < arr.Count; i++)
            {
                if (arr[i] != null)
                {
                    // Distance from the character to the camera, compared against disableRange,
                    // enableMinRange and invisibleMinRange below.
                    float dist  =  Vector3.Distance (arr[i].transform.position, LevelStatus.currCamera.position);
                    bool unseen  =  false;
                    if (dist < disableRange)
                    {
						// A character counts as hidden when it is more than 90 degrees from the
						// camera's forward direction, or when the line from one unit above it to
						// the camera hits something on the aim raycast mask (all layers when there
						// is no player). Past disableRange it stays counted as visible.
						unseen  =  (Vector3.Angle (LevelStatus.currCamera.TransformDirection (Vector3.forward), arr[i].transform.position - LevelStatus.currCamera.position) > 90) ||
									Physics.Linecast (arr[i].transform.position + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : ~0);
                    }
                    CharacterDamage cd  =  arr[i].GetComponent<CharacterDamage>();
                    DamageReceiver dr  =  arr[i].GetComponent<DamageReceiver>();
                    // Boss status comes from either damage script and decides whether
                    // bossAliveCount moves together with the kind counter.
                    bool isBoss  =  cd != null && cd.isBoss || dr != null && dr.isBoss;
                    bool recruit  =  IsRecruit (arr[i]);
                    bool mayEnable  =  true;
                    // mayEnable gates re-enabling: the boss and alive caps must allow it, and the
                    // character must not pop in near the camera. Recruits are exempt from the
                    // distance rule.
                    if (counter > 0)
                        mayEnable  =  (!doNotSpawnIfBossAlive || LevelStatus.bossAliveCount <= 0) && (LevelStatus.maxEnemies <= 0 || LevelStatus.enemyAliveCount < LevelStatus.maxEnemies) && dist > (!unseen ? enableMinRange : invisibleMinRange);
                    else if (counter < 0)
                        mayEnable  =  (!doNotSpawnIfBossAlive || LevelStatus.bossAliveCount <= 0) && (LevelStatus.maxFriends <= 0 || LevelStatus.friendAliveCount < LevelStatus.maxFriends) && 
								 (dist > (!unseen ? enableMinRange : invisibleMinRange) || recruit);
                    if (arr[i].activeSelf)
                    {
                        // Switches a character off when it is too far from the camera, when the AI
                        // zone differs, or when caves are active and it is not a recruit.
                        if (dist > ((streetTrafficMode && unseen != false) ? enableMinRange : disableRange)
                        || ((aiZone != 0 && aiZone != LevelStatus.aiZone) || (disableInCaves && LevelStatus.skySystem.caves && !recruit)))
                        {
                            // Every decrement here matches the increment made when the character
                            // was spawned or re-enabled, so the global counts follow active
                            // characters only.
                            arr[i].SetActive (false);
                            if (isBoss)
                                LevelStatus.bossAliveCount--;
                            if (counter > 0)
                                LevelStatus.enemyAliveCount--;
                            else if (counter < 0)
                                LevelStatus.friendAliveCount--;
                        }
                    }
                    // Switches a character back on only when no fade is running and the same
                    // distance, zone and cave rules that would disable it no longer hold.
                    if (!GameStatus.fade && !arr[i].activeSelf
                    && dist < ((streetTrafficMode && unseen != false) ? enableMinRange : disableRange)
                    && (aiZone == 0 || aiZone == LevelStatus.aiZone) && (!disableInCaves || !LevelStatus.skySystem.caves || recruit))
                    {
                        // Characters without a damage script skip the caps and the boss rule and
                        // are switched on without touching the counters.
                        if (cd != null || dr != null)
                        {
                            if (mayEnable)
                            {
                                arr[i].SetActive (true);
								// Weapon selection is sent again because the character is being
								// switched back on.
								if (selectEnemyWeapon)
									arr[i].BroadcastMessage ("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
                                if (isBoss)
                                    LevelStatus.bossAliveCount++;
                                if (counter > 0)
                                    LevelStatus.enemyAliveCount++;
                                else if (counter < 0)
                                    LevelStatus.friendAliveCount++;
                            }
                        }
                        else
                            arr[i].SetActive (true);
                    }
                    // Counts characters still active or recruited; zero means the low-memory
                    // cleanup below may run.
                    if (arr[i].activeSelf || recruit)
                        count++;
                    // Expired far characters are destroyed unless they must live until killed or
                    // are recruits.
                    if (dist > disableRange && timeToDestroy && !doNotDestroyUntilKilled && !recruit)
                    {
						Spawner.Destroy (arr[i]);
                        destroyedEnemies++;
                    }
                    // Characters with hit points at or below zero are dropped from tracking,
                    // though the object itself is not destroyed here.
                    if ((cd != null && cd.hitPoints <= 0) || (dr != null && dr.hitPoints <= 0))
                        arr.RemoveAt (i);
                }
                else
                    arr.RemoveAt (i);
            }
			// In low-memory mode, a group whose members are all inactive and whose spawner is
			// beyond 1.5 times spawnRange from the player is destroyed, and respawnedEnemies is
			// lowered so the survivors are spawned again on a later visit.
			if (GameStatus.lowMemory && !doNotDestroyUntilKilled && arr.Count > 0 && count == 0 && distance > spawnRange * 1.5f)
			{
				// With a finished wave of 5 and 2 survivors, the wave becomes 2 with 0 spawned;
				// with 3 of 5 spawned and all 3 alive, respawnedEnemies drops from 3 to 0.
				if (!wasOutside && respawnedEnemies >= numberOfEnemies)
				{
					numberOfEnemies  =  arr.Count;
					respawnedEnemies  =  numberOfEnemies - arr.Count;
					wasOutside  =  true;
				}
				else
					respawnedEnemies -=  arr.Count;
				foreach (GameObject enemy in arr)
					Spawner.Destroy (enemy);
				arr.Clear ();
			}
        }
        else if ((!wasOutside || (respawnedEnemies > 0 && respawnedEnemies < numberOfEnemies && distance > spawnRange))
        && ((oneTimeRespawn ? timeToDestroy : distance > spawnRange) || !probability && distance > spawnRange))
        {
            day  =  LevelStatus.skySystem.day;
            respawnedEnemies  =  0; 
            SetRandom ();
            wasOutside  =  true;
            allow  =  true; 
        }
        // The roll happens once per entry into spawnRange; allow is cleared so staying in range
        // does not roll again.
        if (allow && wasOutside && distance < spawnRange)
        {
            probability  =  Random.value <= inRangeProbability;
            // A failed roll ends this entry; wasOutside stays false until the player leaves and
            // the wave resets.
            if (!probability)
                wasOutside  =  false;
            allow  =  false;
        }
        // The coroutine is started on every poll while these hold; doRespawn and respawnDelay keep
        // the spawns spaced out.
        if (probability && wasOutside && distance < spawnRange)
        {
            switch (respawnType)
            {
                case SpawnIf.AllCases:
                    StartCoroutine (Respawn ());
                    break;
                case SpawnIf.PlayerHasFirstKey:
                    if (LevelStatus.player.hasFirstKey ==  on)
                        StartCoroutine (Respawn ());
                    break;
                case SpawnIf.PlayerUsedFirstKey:
                    if (LevelStatus.player.firstKeyUsed ==  on)
                        StartCoroutine (Respawn ());
                    break;
                case SpawnIf.PlayerHasSecondKey:
                    if (LevelStatus.player.hasSecondKey ==  on)
                        StartCoroutine (Respawn ());
                    break;
                case SpawnIf.PlayerUsedSecondKey:
                    if (LevelStatus.player.secondKeyUsed ==  on)
                        StartCoroutine (Respawn ());
                    break;
                case SpawnIf.PlayerHasThirdKey:
                    if (LevelStatus.player.hasThirdKey ==  on)
                        StartCoroutine (Respawn ());
                    break;
                case SpawnIf.PlayerUsedThirdKey:
                    if (LevelStatus.player.thirdKeyUsed ==  on)
                        StartCoroutine (Respawn ());
                    break;
                case SpawnIf.ItemFound:
                    // Equality, not at least, so the case stops firing once more items are found.
                    if (GameStatus.itemsFound ==  foundItemNumber)
                        StartCoroutine (Respawn ());
                    break;
                case SpawnIf.SpecificTime:
                    if (timeToRespawn)
                        StartCoroutine (Respawn ());
                    break;
            }
        }
    }
    
    /// <summary>
    /// Places at most one character per run and then waits, so a wave fills over several
    /// CheckEnemies polls.
    /// </summary>
    public virtual IEnumerator Respawn ()
    {
		// During a fade, spawning is skipped unless checkPlayerOnStart is set.
		if (checkPlayerOnStart || !GameStatus.fade)
		{
			if (!respawnDelay)
			{
				// The first spawn of a wave waits a random time between the pool's minimum and
				// maximum delay.
				if (respawnedEnemies  ==  0 && !respawnDelay)
				{
					respawnDelay  =  true;
					yield return new WaitForSeconds (Random.Range (randomEnemy[enemyIndex].respawnDelayMin, randomEnemy[enemyIndex].respawnDelayMax)); 
					respawnDelay  =  false;
				}
				bool capReached  =  false;
				// capReached stops spawning while the global cap for this spawner's kind is reached; a
				// cap of 0 or less means no limit.
				if (counter > 0)
					capReached  =  (LevelStatus.maxEnemies > 0 && LevelStatus.enemyAliveCount >= LevelStatus.maxEnemies);
				else if (counter < 0)
					capReached  =  (LevelStatus.maxFriends > 0 && LevelStatus.friendAliveCount >= LevelStatus.maxFriends);
				// A new spawn also needs an open wave, no running wait, a free cap, a matching AI
				// zone and no active caves when caves disable the spawner.
				if (wasOutside && doRespawn && !capReached
				&& ((aiZone == 0 || aiZone == LevelStatus.aiZone) && !(disableInCaves && LevelStatus.skySystem.caves)))
				{
					if (numberOfEnemies > respawnedEnemies)
					{
						List<GameObject> outSpawnPoint  =  new List<GameObject> ();
						bool unseen  =  false; 
						float dist  =  0;
						// Regular points are measured from the player's root when visible and from
						// the camera when hidden.
						foreach (GameObject point in randomEnemy[enemyIndex].respawnPoint)
						{
							unseen  =  false; 
							// Without any of these conditions the visibility test is skipped and
							// points count as visible.
							if (onInvisiblePoints || streetTrafficMode || invisibleMinRange < minSpawnRange)
							{
								unseen  =  (Vector3.Angle (LevelStatus.currCamera.TransformDirection (Vector3.forward), point.transform.position - LevelStatus.currCamera.position) > 90) ||
											Physics.Linecast (point.transform.position + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : ~0);
							}
							dist  =  Vector3.Distance (point.transform.position, !unseen ? LevelStatus.player.playerTransform.root.position : LevelStatus.currCamera.position);
							// Street traffic mode never uses points hidden from the camera. Other
							// points must be past the minimum range and inside disableRange of the
							// camera.
							if (!(streetTrafficMode && unseen != false))
								if (!(dist <= (!unseen ? minSpawnRange : invisibleMinRange)))
									if (!(Vector3.Distance (point.transform.position, LevelStatus.currCamera.position) >= disableRange))
										outSpawnPoint.Add (point);
						}
						// Hidden-spawn points are always measured from the camera, and visible
						// ones must be beyond enableMinRange, so characters do not appear in view
						// close to the camera.
						foreach (GameObject point in randomEnemy[enemyIndex].invSpawnPoint)
						{
							unseen  =  false; 
							if (streetTrafficMode || invisibleMinRange < enableMinRange)
							{
								unseen  =  (Vector3.Angle (LevelStatus.currCamera.TransformDirection (Vector3.forward), point.transform.position - LevelStatus.currCamera.position) > 90) ||
											Physics.Linecast (point.transform.position + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : ~0);
							}
							dist  =  Vector3.Distance (point.transform.position, LevelStatus.currCamera.position);
							if (!(streetTrafficMode && unseen != false))
								if (!(dist <= (!unseen ? enableMinRange : invisibleMinRange)))
									if (!(Vector3.Distance (point.transform.position, LevelStatus.currCamera.position) >= disableRange))
										outSpawnPoint.Add (point);
						}
						// With no eligible point nothing is spawned; the next poll tries again.
						if (outSpawnPoint.Count  ==  0)
							yield break;
						GameObject enemy  =  randomEnemy[enemyIndex].enemyPrefab[Random.Range (0, randomEnemy[enemyIndex].enemyPrefab.Length)];
						// A boss is counted before spawning; any other prefab is refused while a
						// boss is alive and doNotSpawnIfBossAlive is set.
						if (IsBoss (enemy))
							LevelStatus.bossAliveCount++;
						else if (doNotSpawnIfBossAlive && LevelStatus.bossAliveCount > 0)
							yield break;
						GameObject spawnPoint  =  outSpawnPoint[Random.Range (0, outSpawnPoint.Count)];
						GameObject newEnemy  =  Spawner.Spawn (enemy, spawnPoint.transform.position, spawnPoint.transform.rotation);
						arr.Add (newEnemy);
						respawnedEnemies  =  respawnedEnemies + 1;
						// The first spawn resets destroyedEnemies and stamps the current day,
						// which later decides expiry in CheckEnemies.
						if (respawnedEnemies  ==  1)
						{
							destroyedEnemies  =  0;
							day  =  LevelStatus.skySystem.day;
						}
						if (counter > 0)
							LevelStatus.enemyAliveCount++;
						else if (counter < 0)
							LevelStatus.friendAliveCount++;
						// Must be drawn before SetParams, which reads it to pick the waypoint
						// group.
						randomNumber  =  Random.Range (0, randomEnemy[enemyIndex].waypointsGroupName.Length);
						SetParams (newEnemy);
						// The effect and sound play only when the camera has a clear line to the
						// point and the point is not one of the hidden-spawn points.
						if (randomEnemy[enemyIndex].respawnEffect != null || randomEnemy[enemyIndex].respawnSound != null)
							if (!Physics.Linecast (spawnPoint.transform.position + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : ~0))
							{
								bool showEffect  =  true;
								if (randomEnemy[enemyIndex].invSpawnPoint.Length > 0)
									foreach (GameObject invPoint in randomEnemy[enemyIndex].invSpawnPoint)
										if (invPoint == spawnPoint)
											showEffect  =  false;
								if (showEffect)
								{
									if (randomEnemy[enemyIndex].respawnEffect != null)
										Spawner.Spawn (randomEnemy[enemyIndex].respawnEffect, spawnPoint.transform.position, spawnPoint.transform.rotation);
									if (randomEnemy[enemyIndex].respawnSound != null)
										LevelStatus.PlayAudioClip (randomEnemy[enemyIndex].respawnSound, 1.0f, Random.Range (0.9f, 1.1f), spawnPoint.transform.position, randomEnemy[enemyIndex].respawnVolume);
								}
							}
						// For spawns numbered below startRateEnemies the wait is longer: with
						// startRateEnemies 4 and respawnRate 0.5, the waits after spawns 1, 2 and
						// 3 are 1.5, 1.0 and 0.5 seconds, and later ones 0.5.
						doRespawn  =  false;
						if (respawnedEnemies < randomEnemy[enemyIndex].startRateEnemies)
							yield return new WaitForSeconds (randomEnemy[enemyIndex].respawnRate * (randomEnemy[enemyIndex].startRateEnemies - respawnedEnemies));
						else
							yield return new WaitForSeconds (randomEnemy[enemyIndex].respawnRate);
						doRespawn  =  true;
					}
					// A completed wave closes spawning until CheckEnemies starts the next one.
					if (numberOfEnemies <= respawnedEnemies)
						wasOutside  =  false;
				}
			}
		}
    }
    
    /// <summary>
    /// Sends setup messages, then applies the enabled overrides to the first AI component found,
    /// checked in the order friendly, enemy, animal, vehicle, sentry gun.
    /// </summary>
    public virtual void SetParams (GameObject enemy)
    {
        // Passes this spawner's object so the character can refer back to it.
        enemy.SendMessage ("SetRespawn", gameObject, SendMessageOptions.DontRequireReceiver);
        if (setWaterLevel)
            enemy.BroadcastMessage ("SetWaterLevel", waterLevel, SendMessageOptions.DontRequireReceiver);
		if (selectEnemyWeapon)
			enemy.BroadcastMessage ("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
		if (currEnemy != null)
			enemy.BroadcastMessage ("ForceEnemy", currEnemy, SendMessageOptions.DontRequireReceiver);
        FriendlyAI _friendlyAI  =  enemy.GetComponent<FriendlyAI>();
        EnemyAI _enemyAI  =  enemy.GetComponent<EnemyAI>();
		AnimalAI _animalAI  =  enemy.GetComponent<AnimalAI>();
		VehicleAI _vehicleAI  =  enemy.GetComponent<VehicleAI>();
        SentryGun _sentryGun  =  enemy.GetComponent<SentryGun>();
        if (_friendlyAI != null)
        {
            if (disablePathfinding)
                _friendlyAI.usePathfinding  =  FriendlyPathType.None;
            if (setFlee)
                _friendlyAI.fleeProbability  =  fleeProbability;
            if (setAttackRange)
                _friendlyAI.attackRange  =  attackRange;
            if (setShootRange)
                _friendlyAI.shootRange  =  shootRange;
            if (setCloserRange)
                _friendlyAI.dontComeCloserRange  =  dontComeCloserRange;
            if (setBurstIntervalMin)
                _friendlyAI.burstIntervalMin  =  burstIntervalMin;
            if (setBurstIntervalMax)
                _friendlyAI.burstIntervalMax  =  burstIntervalMax;
            if (setBurstTimeMin)
                _friendlyAI.burstTimeMin  =  burstTimeMin;
            if (setBurstTimeMax)
                _friendlyAI.burstTimeMax  =  burstTimeMax;
            if (setMinDistToPlayer)
                _friendlyAI.minDistanceToPlayer  =  minDistanceToPlayer;
            if (setMaxDistToPlayer)
                _friendlyAI.maxDistanceToPlayer  =  maxDistanceToPlayer;
            if (setPlayerLostDist)
                _friendlyAI.playerLostDistance  =  playerLostDistance;
			if (setShoot)
				_friendlyAI.shootEnemies  =  shootEnemies;
			if (setMove)
				_friendlyAI.moveTowardsEnemies  =  moveTowardsEnemies;
			if (setSearch)
				_friendlyAI.searchForEnemies  =  searchForEnemies;
            if (setWaypointDistance)
                _friendlyAI.pickNextWaypointDistance  =  pickNextWaypointDistance;
            if (setReceiveEnemies)
                _friendlyAI.receiveEnemies  =  receiveEnemies;
            // Uses randomNumber from the last Respawn; for characters added through AddEnemy it
            // still holds that earlier value.
            _friendlyAI.waypointsGroupName  =  randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
        }
        else if (_enemyAI != null)
        {
            if (disablePathfinding)
                _enemyAI.usePathfinding  =  EnemyPathType.None;
            if (setFlee)
                _enemyAI.fleeProbability  =  fleeProbability;
            if (setAttackRange)
                _enemyAI.attackRange  =  attackRange;
            if (setShootRange)
                _enemyAI.shootRange  =  shootRange;
            if (setCloserRange)
                _enemyAI.dontComeCloserRange  =  dontComeCloserRange;
            if (setBurstIntervalMin)
                _enemyAI.burstIntervalMin  =  burstIntervalMin;
            if (setBurstIntervalMax)
                _enemyAI.burstIntervalMax  =  burstIntervalMax;
            if (setBurstTimeMin)
                _enemyAI.burstTimeMin  =  burstTimeMin;
            if (setBurstTimeMax)
                _enemyAI.burstTimeMax  =  burstTimeMax;
			if (setShoot)
				_enemyAI.shootEnemies  =  shootEnemies;
			if (setMove)
				_enemyAI.moveTowardsEnemies  =  moveTowardsEnemies;
			if (setSearch)
				_enemyAI.searchForEnemies  =  searchForEnemies;
            if (setWaypointDistance)
                _enemyAI.pickNextWaypointDistance  =  pickNextWaypointDistance;
            if (setReceiveEnemies)
                _enemyAI.receiveEnemies  =  receiveEnemies;
            _enemyAI.waypointsGroupName  =  randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
        }
		else if (_animalAI != null)
        {
            if (disablePathfinding)
                _animalAI.usePathfinding  =  AnimalPathType.None;
            if (setFlee)
                _animalAI.fleeProbability  =  fleeProbability;
            if (setSightRange)
                _animalAI.sightRange  =  sightRange;
            if (setAttackRange)
                _animalAI.attackRange  =  attackRange;
            if (setRetreat)
                _animalAI.retreatProbability  =  retreatProbability;
            if (setWaypointDistance)
                _animalAI.pickNextWaypointDistance  =  pickNextWaypointDistance;
            if (setReceiveEnemies)
                _animalAI.receiveEnemies  =  receiveEnemies;
            if (setChaseMode)
                _animalAI.chaseMode  =  chaseMode;
            _animalAI.waypointsGroupName  =  randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
        }
        else if (_vehicleAI != null)
        {
            if (disablePathfinding)
                _vehicleAI.usePathfinding  =  VehiclePathType.None;
            if (setFlee)
                _vehicleAI.fleeProbability  =  fleeProbability;
            if (setAttackRange)
                _vehicleAI.attackRange  =  attackRange;
            if (setShootRange)
                _vehicleAI.shootRange  =  shootRange;
            if (setCloserRange)
                _vehicleAI.dontComeCloserRange  =  dontComeCloserRange;
			if (setShoot)
				_vehicleAI.shootEnemies  =  shootEnemies;
			if (setMove)
				_vehicleAI.moveTowardsEnemies  =  moveTowardsEnemies;
			if (setSearch)
				_vehicleAI.searchForEnemies  =  searchForEnemies;
            if (setWaypointDistance)
                _vehicleAI.pickNextWaypointDistance  =  pickNextWaypointDistance;
            if (setReceiveEnemies)
                _vehicleAI.receiveEnemies  =  receiveEnemies;
            _vehicleAI.waypointsGroupName  =  randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
        }
        else if (_sentryGun != null)
        {
            if (setAttackRange)
                _sentryGun.attackRange  =  attackRange;
            if (setBurstIntervalMin)
                _sentryGun.burstIntervalMin  =  burstIntervalMin;
            if (setBurstIntervalMax)
                _sentryGun.burstIntervalMax  =  burstIntervalMax;
            if (setBurstTimeMin)
                _sentryGun.burstTimeMin  =  burstTimeMin;
            if (setBurstTimeMax)
                _sentryGun.burstTimeMax  =  burstTimeMax;
        }
	}
      
	/// <summary>
	/// True only for characters with a FriendlyAI marked as a recruit; recruits are kept active,
	/// counted and never destroyed as expired by CheckEnemies.
	/// </summary>
	public virtual bool IsRecruit (GameObject enemy)
	{
        FriendlyAI friendlyAI  =  enemy.GetComponent<FriendlyAI>();
		return friendlyAI != null && friendlyAI.isRecruit;
	}
	
	public virtual bool IsBoss (GameObject enemy)
	{
        CharacterDamage cd  =  enemy.GetComponent<CharacterDamage>();
        DamageReceiver dr  =  enemy.GetComponent<DamageReceiver>();
		return cd != null && cd.isBoss || dr != null && dr.isBoss;
	}
        
    /// <summary>
    /// Adopts a character created elsewhere: tracks it, counts it like a spawn and configures it,
    /// without changing respawnedEnemies.
    /// </summary>
    public virtual void AddEnemy (GameObject enemy)
    {
		arr.Add (enemy);
		if (IsBoss (enemy))
			LevelStatus.bossAliveCount++;
		if (counter > 0)
			LevelStatus.enemyAliveCount++;
		else if (counter < 0)
			LevelStatus.friendAliveCount++;
        SetParams (enemy);
    }
    
    /// <summary>
    /// Drops the matching entry and its boss count; the kind counter is lowered once per call,
    /// whether or not a match was found.
    /// </summary>
    public virtual void RemoveEnemy (GameObject enemy)
    {
        for (int i  =  0; i < arr.Count; i++)
        {
            if (enemy == arr[i])
            {
                if (IsBoss (arr[i]))
                    LevelStatus.bossAliveCount--;
                arr.RemoveAt (i);
            }
        }
        if (counter > 0)
            LevelStatus.enemyAliveCount--;
        else if (counter < 0)
            LevelStatus.friendAliveCount--;
    }
    
    /// <summary>
    /// Cancels polling, resets the wave state and destroys every tracked character. Only active
    /// ones lower the counters, because inactive ones were already uncounted when CheckEnemies
    /// switched them off.
    /// </summary>
    public virtual void OnDisable ()
    {
        CancelInvoke ();
        day  =  1;
        currEnemy  =  null;
        wasOutside  =  true;
        allow  =  true;
        respawnedEnemies  =  0;
        respawnDelay  =  false;
        doRespawn  =  true;
        if (arr.Count > 0)
        {
            for (int ii  =  0; ii < arr.Count; ii++)
            {
                if (arr[ii] != null)
                {
                    if (arr[ii].activeSelf)
                    {
                        if (IsBoss (arr[ii]))
                            LevelStatus.bossAliveCount--;
                        if (counter > 0)
                            LevelStatus.enemyAliveCount--;
                        else if (counter < 0)
                            LevelStatus.friendAliveCount--;
                    }
					Spawner.Destroy (arr[ii]);
                }
            }
            arr.Clear ();
        }
    }
    
    /// <summary>
    /// Does nothing before Start has finished or while a recruit is tracked; otherwise it clears
    /// everything and rolls the start probability again.
    /// </summary>
    public virtual void RestartRespawn ()
    {
        if (t != null)
        {
            if (arr.Count > 0)
            {
                for (int i  =  0; i < arr.Count; i++)
                    if (IsRecruit (arr[i]))
                        return; 
            }
            OnDisable ();
            RunAgain ();
        }
    }
    
	public virtual void OnDrawGizmos ()
	{
		Gizmos.color  =  new Color (1, 1, 1, 1);
		// Draws the icon named gizmoName with a .psd extension at the spawner.
		Gizmos.DrawIcon (transform.position, gizmoName + ".psd");
	}

	/// <summary>
	/// When selected, shows spawnRange as a cyan sphere and marks each spawn point with a green up
	/// ray and a blue ray along its forward direction.
	/// </summary>
	public virtual void OnDrawGizmosSelected ()
	{
		Gizmos.color  =  new Color (0, 1, 1);
		Gizmos.DrawWireSphere(transform.position, spawnRange);
		if (randomEnemy.Length > 0)
		{
			foreach (RandomMassEnemy randomPoint in randomEnemy)
			{
				if (randomPoint.respawnPoint.Length > 0)
				{
					foreach (GameObject point in randomPoint.respawnPoint)
					{
						if (point != null)
						{
							Gizmos.color  =  Color.green;
							Gizmos.DrawRay (point.transform.position, Vector3.up * 2);
							Gizmos.color  =  Color.blue;
							Gizmos.DrawRay (point.transform.position, point.transform.forward);
						}
					}
				}
				if (randomPoint.invSpawnPoint.Length > 0)
				{
					foreach (GameObject point in randomPoint.invSpawnPoint)
					{
						if (point != null)
						{
							Gizmos.color  =  Color.green;
							Gizmos.DrawRay (point.transform.position, Vector3.up * 2);
							Gizmos.color  =  Color.blue;
							Gizmos.DrawRay (point.transform.position, point.transform.forward);
						}
					}
				}
			}
		}
	}
}

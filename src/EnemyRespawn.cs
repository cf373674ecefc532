/*
 * Spawns groups of AI units near a spawner object when the player comes within range. It then
 * keeps those units active, inactive or destroyed as the player and camera move. Start classifies
 * the prefabs as enemies or friends, picks a random prefab set with SetRandom and starts a
 * repeating CheckEnemies poll through RunAgain. Each poll deactivates, reactivates, destroys or
 * forgets the tracked units in arr and keeps the LevelStatus alive tallies in step; when the
 * respawn condition holds, it starts the Respawn coroutine, which picks a spawn point, places the
 * group in a circle or grid and configures each unit through SetParams. wasOutside, allow and
 * probability together decide when a group may spawn again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RespawnIf = SpawnIf;
using PrefabRecognition = Recognition;
using FriendlyPathType = EnemyPathType;
using VehiclePathType = EnemyPathType;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Level/Enemy Respawn")]
public class EnemyRespawn : MonoBehaviour
{
 /// <summary>
 /// Condition checked in CheckEnemies before starting Respawn. SpecificTime also decides when
 /// spawned units may be destroyed.
 /// </summary>
 public RespawnIf respawnType = RespawnIf.AllCases;
 /// <summary>
 /// Used by ItemFound: a respawn happens only while GameStatus.itemsFound equals this number
 /// exactly.
 /// </summary>
 public int foundItemNumber = 1;
 /// <summary>
 /// Sky-system time window for SpecificTime. When timeFrom is not below timeTo, the window wraps
 /// past midnight: for example, 22 to 4 accepts times above 22 or below 4.
 /// </summary>
 public float timeFrom, timeTo = 1;
 /// <summary>
 /// When true, an emptied group is rearmed by timeToDestroy, not by the player leaving spawnRange.
 /// Without oneTimeEveryDay, and outside SpecificTime, timeToDestroy stays false, so a spawned
 /// group is not rearmed.
 /// </summary>
 public bool oneTimeRespawn = true;
 /// <summary>
 /// Lets timeToDestroy turn true on a new sky-system day. That rearms a one-time group daily, lets
 /// far units be destroyed, and makes Respawn draw a new prefab set after spawning.
 /// </summary>
 public bool oneTimeEveryDay = true;
 /// <summary>
 /// When true, RunAgain runs a first check at once instead of waiting for the first interval, and
 /// Respawn proceeds even while GameStatus.fade is set.
 /// </summary>
 public bool checkPlayerOnStart;
 /// <summary>
 /// Makes Respawn test the visibility of normal respawn points, so points hidden from the camera
 /// are measured against invisibleMinRange instead of minSpawnRange.
 /// </summary>
 public bool onInvisiblePoints;
 /// <summary>
 /// Blocks reactivating tracked units, and spawning non-boss units, while
 /// LevelStatus.bossAliveCount is above zero.
 /// </summary>
 public bool doNotSpawnIfBossAlive;
 public bool doNotDestroyUntilKilled; // Если true, то не удалять ответвленных врагов вообще
 public bool streetTrafficMode; // Как город GTA, где всё время появляются и исчезают машины
 /// <summary>
 /// onStartProbability is rolled once per RunAgain; on failure, no polling happens until the next
 /// enable. inRangeProbability is rolled once each time the player enters spawnRange while the
 /// spawner is armed.
 /// </summary>
 public float onStartProbability = 1, inRangeProbability = 1; // Вероятность
 /// <summary>
 /// Player distance from the spawner that triggers a spawn. Leaving it rearms a repeating group. At
 /// 1.5 times this value (75 for the default) the low-memory purge may act.
 /// </summary>
 public float spawnRange = 50;
 public float minSpawnRange = 5; // Минимальное расстояние до игрока для нормального респавна
 public float disableRange = 200; // Дистанция, где удалить всех неактивных
 /// <summary>
 /// Camera distance beyond which a visible tracked unit may be reactivated or a visible
 /// invSpawnPoint used. Start lowers it to 0.75 of disableRange when it is not below disableRange,
 /// so 200 gives 150.
 /// </summary>
 public float enableMinRange = 150;
 /// <summary>
 /// Camera distance used instead of the visible minimums when a unit or point is hidden from the
 /// camera.
 /// </summary>
 public float invisibleMinRange = 5;
 /// <summary>
 /// Seconds between CheckEnemies polls.
 /// </summary>
 public float updateInterval = 1;
 /// <summary>
 /// Icon file name, without extension, drawn by OnDrawGizmos.
 /// </summary>
 public string gizmoName;
 /// <summary>
 /// Auto infers enemy or friend from the prefabs' damage scripts in Start. Enemy and Friend set the
 /// sign of counter directly.
 /// </summary>
 public PrefabRecognition prefabRecognition = PrefabRecognition.Auto;
 /// <summary>
 /// Alternative prefab sets. SetRandom picks one, and its points, delays, formation and waypoint
 /// groups apply to the next spawn.
 /// </summary>
 public RandomEnemy[] randomEnemy = new RandomEnemy[1];
 /// <summary>
 /// 0 accepts any zone. Otherwise units are deactivated and not spawned while LevelStatus.aiZone
 /// differs.
 /// </summary>
 public int aiZone; // В какой зоне будет возрождение
 public bool disableInCaves; // Не создавать в пещерах заспавненных врагов
 public bool disablePathfinding; // Отменить pathfinding в созданном враге
 /// <summary>
 /// setWaterLevel and each set flag below make SetParams copy the paired value into a spawned unit.
 /// With the flag false, the prefab keeps its own value.
 /// </summary>
 public bool setWaterLevel;
 public float waterLevel;
 /// <summary>
 /// Also makes CheckEnemies broadcast SelectWeapon with weaponIndex whenever it reactivates a unit.
 /// </summary>
 public bool selectEnemyWeapon = true;
 public int weaponIndex;
 public bool setSightRange;
 public float sightRange = 40;
 public bool setAttackRange;
 public float attackRange = 50;
 public bool setFlee;
 public float fleeProbability = 0.1f;
 public bool setRetreat;
 public float retreatProbability = 0.2f;
 public bool setShootRange;
 public float shootRange = 30;
 public bool setCloserRange;
 public float dontComeCloserRange = 5;
 public bool setBurstIntervalMin;
 public float burstIntervalMin = 0.5f;
 public bool setBurstIntervalMax;
 public float burstIntervalMax = 1;
 public bool setBurstTimeMin;
 public float burstTimeMin = 0.05f;
 public bool setBurstTimeMax;
 public float burstTimeMax = 0.3f;
 public bool setMinDistToPlayer;
 public float minDistanceToPlayer = 3;
 public bool setMaxDistToPlayer;
 public float maxDistanceToPlayer = 6;
 public bool setPlayerLostDist;
 public float playerLostDistance = 50;
 public bool setWaypointDistance;
 public float pickNextWaypointDistance = 1;
 public bool setReceiveEnemies;
 public bool receiveEnemies = true;
 public bool setChaseMode;
 public bool chaseMode;
 public bool setShoot;
 public bool shootEnemies = true;
 public bool setMove;
 public bool moveTowardsEnemies = true;
 public bool setSearch;
 public bool searchForEnemies = true;
 [HideInInspector]
 public int numberOfEnemies;
 [HideInInspector]
 public int destroyedEnemies;
 [HideInInspector]
 public bool wasOutside = true;
 [HideInInspector]
 public List<GameObject> arr = new List<GameObject>();
 [HideInInspector]
 public Transform currEnemy;
 /// <summary>
 /// Cached transform. It stays null until Start passes validation, so OnEnable and RestartRespawn
 /// use it as a started flag.
 /// </summary>
 private Transform t;
 /// <summary>
 /// allow permits one inRangeProbability roll per entry into spawnRange. probability holds that
 /// roll's result.
 /// </summary>
 private bool allow = true;
 private bool probability;
 /// <summary>
 /// Changes only under SpecificTime, so other respawn types keep it true.
 /// </summary>
 private bool timeToRespawn = true;
 /// <summary>
 /// True when far units may be destroyed and an emptied one-time group may rearm.
 /// </summary>
 private bool timeToDestroy;
 /// <summary>
 /// Set while a Respawn coroutine waits out its delay, so coroutines started by later polls return
 /// at once.
 /// </summary>
 private bool respawnDelay;
 /// <summary>
 /// Sky-system day of the last spawn or rearm. OnDisable resets it to 1.
 /// </summary>
 private int day = 1;
 /// <summary>
 /// Its sign marks the group: positive for enemies, negative for friends, zero for units without
 /// damage scripts. The sign picks which LevelStatus tally and cap apply.
 /// </summary>
 private int counter;
 /// <summary>
 /// Index of the prefab set for the next spawn.
 /// </summary>
 private int enemyIndex;
 /// <summary>
 /// Waypoint group index, drawn per unit before SetParams reads it.
 /// </summary>
 private int randomNumber;


 /// <summary>
 /// Restarts polling when the component is re-enabled after Start. On the first enable t is still
 /// null, and Start does the work instead.
 /// </summary>
 public void OnEnable()
 {
  if (t != null) RunAgain();
 }

 public void Start()
 {
  // An empty set list disables the spawner.
  if (randomEnemy.Length == 0)
  {
   Debug.LogError("Enemy Prefab was not assigned!", transform);
   enabled = false;
  }
  else
  {
   if (prefabRecognition == PrefabRecognition.Auto)
   {
    int prefabCount = 0;
    int scriptedCount = 0;
    // Counts every non-null prefab in every set. A null prefab or an empty set disables the
    // spawner.
    for (int c = 0; c < randomEnemy.Length; c++) if (randomEnemy[c].enemyPrefab.Length != 0)
    {
     for (int d = 0; d < randomEnemy[c].enemyPrefab.Length; d++) if (randomEnemy[c].enemyPrefab[d] != null)
     {
      prefabCount++;
      CharacterDamage cd = randomEnemy[c].enemyPrefab[d].GetComponent<CharacterDamage>();
      DamageReceiver dr = randomEnemy[c].enemyPrefab[d].GetComponent<DamageReceiver>();
      // CharacterDamage is checked before DamageReceiver. Prefabs with neither script add to
      // prefabCount only.
      if (cd != null)
      {
       scriptedCount++;
       if (cd.isEnemy || cd.isBoss) counter++;
       else counter--;
      }
      else if (dr != null)
      {
       scriptedCount++;
       if (dr.isEnemy || dr.isBoss) counter++;
       else counter--;
      }
     }
     else
     {
      Debug.LogError("Enemy Prefab was not assigned!", transform);
      enabled = false;
      return;
     }
    }
    else
    {
     Debug.LogError("Enemy Prefab was not assigned!", transform);
     enabled = false;
     return;
    }
    // Fails only when the prefabs disagree, with counter summing +1 per enemy/boss and -1 per
    // friend. Example: 3 enemies give counter 3 = prefabCount, accepted; 2 enemies and 1 friend give 1 ≠ 3,
    // rejected; all untagged give counter 0 with scriptedCount 0, accepted.
    if (counter == 0 && scriptedCount != 0 || counter != 0 && Mathf.Abs(counter) != prefabCount)
    {
     Debug.LogError("Use only one of three variants of prefabs - enemies, friends, or without CharacterDamage or DamageReciever scripts", transform);
     enabled = false;
     return;
    }
   }
   else if (prefabRecognition == PrefabRecognition.Enemy) counter = randomEnemy.Length;
   else if (prefabRecognition == PrefabRecognition.Friend) counter = -randomEnemy.Length;
   // t is assigned only after validation, which marks the spawner as started.
   t = transform;
   if (!(enableMinRange < disableRange)) enableMinRange = disableRange * 0.75f;
   SetRandom();
   RunAgain();
  }
 }

 public void RunAgain()
 {
  // A failed roll returns before InvokeRepeating, so the spawner stays idle until it is re-enabled
  // or restarted.
  if (!(Random.value <= Mathf.Clamp01(onStartProbability))) return;
  if (checkPlayerOnStart) CheckEnemies();
  // The random first delay, between 0 and updateInterval, spreads out spawners that start on the
  // same frame.
  InvokeRepeating("CheckEnemies", Random.Range(0, updateInterval), updateInterval);
 }

 public void SetRandom()
 {
  // For example, a 3 by 2 grid set gives 6, and a circle set with 4 prefabs gives 4.
  enemyIndex = Random.Range(0, randomEnemy.Length);
  numberOfEnemies = (randomEnemy[enemyIndex].spawnInGrid ? (randomEnemy[enemyIndex].gridX * randomEnemy[enemyIndex].gridY) : randomEnemy[enemyIndex].enemyPrefab.Length);
 }

 public void CheckEnemies()
 {
  bool on = true;
  // The player's distance to the spawner; it gates spawning and rearming. The unit checks below
  // use camera distance instead.
  float dist = Vector3.Distance(t.position, LevelStatus.player.playerTransform.position);
  if (respawnType == RespawnIf.SpecificTime) timeToRespawn = (timeFrom < timeTo ? (LevelStatus.skySystem.time > timeFrom && LevelStatus.skySystem.time < timeTo) : (LevelStatus.skySystem.time > timeFrom || LevelStatus.skySystem.time < timeTo));
  // Outside SpecificTime, this is true only for repeating or daily groups, and only once the
  // sky-system day differs from day.
  timeToDestroy = (respawnType == RespawnIf.SpecificTime ? !timeToRespawn : ((!oneTimeRespawn || oneTimeEveryDay) && day != LevelStatus.skySystem.day));
  int inPlay = 0;
  if (arr.Count > 0)
  {
   for (int c = 0; c < arr.Count; c++) if (arr[c] != null)
   {
    float camDist = Vector3.Distance(arr[c].transform.position, LevelStatus.currCamera.position);
    bool isInvisible = false;
    // Beyond disableRange visibility is not traced, and the unit counts as visible. A unit is
    // hidden when it lies more than 90 degrees off the camera's forward, or when the line from one
    // unit above it to the camera hits the aim raycast mask.
    if (camDist < disableRange) isInvisible = (Vector3.Angle(LevelStatus.currCamera.TransformDirection(Vector3.forward), arr[c].transform.position - LevelStatus.currCamera.position) > 90 || Physics.Linecast(arr[c].transform.position + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : -1));
    bool isBoss = false;
    CharacterDamage cd = arr[c].GetComponent<CharacterDamage>();
    DamageReceiver dr = arr[c].GetComponent<DamageReceiver>();
    if (cd != null) { isBoss = cd.isBoss; }
    else if (dr != null) { isBoss = dr.isBoss; }
    bool isRecruit = IsRecruit(arr[c]);
    bool pass = true;
    // pass allows reactivation only within the group's cap and boss rule, and only past the
    // minimum camera distance, so units do not reappear close in view. Recruited friends skip the
    // distance test.
    if (counter > 0) pass = (!doNotSpawnIfBossAlive || LevelStatus.bossAliveCount <= 0) && (LevelStatus.maxEnemies <= 0 || LevelStatus.enemyAliveCount < LevelStatus.maxEnemies) && (camDist > (!isInvisible ? enableMinRange : invisibleMinRange));
    else if (counter < 0) pass = (!doNotSpawnIfBossAlive || LevelStatus.bossAliveCount <= 0) && (LevelStatus.maxFriends <= 0 || LevelStatus.friendAliveCount < LevelStatus.maxFriends) && ((camDist > (!isInvisible ? enableMinRange : invisibleMinRange)) || isRecruit);
    if (arr[c].activeSelf)
    {
     // Deactivation uses disableRange, or enableMinRange for hidden units in traffic mode, so
     // unseen traffic goes inactive sooner. Deactivated units leave the alive tallies;
     // reactivation below adds them back.
     if (camDist > (streetTrafficMode && isInvisible == true ? enableMinRange : disableRange) || (aiZone != 0 && aiZone != LevelStatus.aiZone) || (disableInCaves && LevelStatus.skySystem.caves && !isRecruit))
     {
      arr[c].SetActive(false); // отключить дальних, дабы не грузить систему имеющимся ИИ
      if (isBoss) LevelStatus.bossAliveCount--;
      if (counter > 0) LevelStatus.enemyAliveCount--;
      else if (counter < 0) LevelStatus.friendAliveCount--;
     }
    }
    // No reactivation happens during a fade. Units without damage scripts skip pass and need only
    // the range, zone and cave rules.
    if (!GameStatus.fade && !arr[c].activeSelf)
    {
     if (camDist < (streetTrafficMode && isInvisible == true ? enableMinRange : disableRange))
     {
      if (aiZone == 0 || aiZone == LevelStatus.aiZone)
      {
       if (!disableInCaves || !LevelStatus.skySystem.caves || isRecruit)
       {
        if (cd != null || dr != null)
        {
         if (pass)
         {
          arr[c].SetActive(true); // включить ближних (вражеских)
          if (selectEnemyWeapon) arr[c].BroadcastMessage("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
          if (isBoss) LevelStatus.bossAliveCount++;
          if (counter > 0) LevelStatus.enemyAliveCount++;
          else if (counter < 0) LevelStatus.friendAliveCount++;
         }
        }
        else arr[c].SetActive(true); // включить ближних (не вражеских)
       }
      }
     }
    }
    // inPlay counts units still in play; when it stays zero the low-memory purge below may clear the
    // group.
    if (arr[c].activeSelf || isRecruit) inPlay++;
    // Destruction needs the unit to be past disableRange while timeToDestroy holds. Recruits, and
    // all units of doNotDestroyUntilKilled spawners, are kept.
    if (camDist > disableRange && timeToDestroy && !doNotDestroyUntilKilled && !isRecruit)
    {
     Spawner.Destroy(arr[c]);
     destroyedEnemies++;
    }
    // Dead units leave arr, so a group whose units are all dead empties, which lets the rearm
    // branch run on a later poll.
    if (cd != null && cd.hitPoints <= 0 || dr != null && !(dr.hitPoints > 0)) arr.RemoveAt(c);
   }
   else arr.RemoveAt(c);
   // Runs after the loop, on low memory. When no unit is active or recruited and the player is
   // beyond 1.5 times spawnRange, the whole group is destroyed and the spawner rearmed, so it
   // respawns when the player returns.
   if (GameStatus.lowMemory && !doNotDestroyUntilKilled && arr.Count > 0 && inPlay == 0 && dist > spawnRange * 1.5f)
   {
    if (!wasOutside)
    {
     wasOutside = true;
     // Remembers the group size so the respawn recreates as many as were purged, outside grid mode
     // at most one of each prefab of the current set, which the respawn indexes by number.
     numberOfEnemies = randomEnemy[enemyIndex].spawnInGrid ? arr.Count : Mathf.Min(arr.Count, randomEnemy[enemyIndex].enemyPrefab.Length);
    }
    foreach (GameObject go in arr) Spawner.Destroy(go);
    arr.Clear();
   }
  }
  else if (!wasOutside)
  {
   // With oneTimeRespawn, an emptied group rearms on timeToDestroy; otherwise it rearms when the
   // player leaves spawnRange. A failed in-range roll also rearms once the player leaves, giving a
   // fresh roll on the next entry.
   if ((oneTimeRespawn ? timeToDestroy : dist > spawnRange) || (!probability && dist > spawnRange))
   {
    day = LevelStatus.skySystem.day;
    wasOutside = true;
    allow = true;
   }
  }
  // One roll per entry: allow stays false until the next rearm. A failed roll clears wasOutside,
  // so no spawn happens on this visit.
  if (allow && wasOutside && dist < spawnRange)
  {
   probability = Random.value <= inRangeProbability;
   if (!probability) wasOutside = false;
   allow = false;
  }
  // Each poll that reaches here may start a coroutine. respawnDelay makes the extra ones exit, and
  // a successful spawn clears wasOutside to stop further starts. Since on is always true, the key
  // cases require the player flag to be set.
  if (probability && wasOutside && dist < spawnRange)
  {
   switch (respawnType)
   {
    case RespawnIf.AllCases: StartCoroutine(Respawn()); break;
    case RespawnIf.PlayerHasFirstKey: if (LevelStatus.player.hasFirstKey == on) StartCoroutine(Respawn()); break;
    case RespawnIf.PlayerUsedFirstKey: if (LevelStatus.player.firstKeyUsed == on) StartCoroutine(Respawn()); break;
    case RespawnIf.PlayerHasSecondKey: if (LevelStatus.player.hasSecondKey == on) StartCoroutine(Respawn()); break;
    case RespawnIf.PlayerUsedSecondKey: if (LevelStatus.player.secondKeyUsed == on) StartCoroutine(Respawn()); break;
    case RespawnIf.PlayerHasThirdKey: if (LevelStatus.player.hasThirdKey == on) StartCoroutine(Respawn()); break;
    case RespawnIf.PlayerUsedThirdKey: if (LevelStatus.player.thirdKeyUsed == on) StartCoroutine(Respawn()); break;
    case RespawnIf.ItemFound: if (GameStatus.itemsFound == foundItemNumber) StartCoroutine(Respawn()); break;
    case RespawnIf.SpecificTime: if (timeToRespawn) StartCoroutine(Respawn()); break;
   }
  }
 }

 /// <summary>
 /// Waits a random delay taken from the chosen set, then rechecks the cap, zone and cave rules. It
 /// gathers eligible points from both point lists, picks one at random and places the whole group
 /// around it.
 /// </summary>
 public IEnumerator Respawn() // Воспроизвести врагов
 {
  // Skipped during a fade unless checkPlayerOnStart is set, and skipped while another coroutine is
  // in its delay.
  if (checkPlayerOnStart || !GameStatus.fade) if (!respawnDelay)
   {
    if (!respawnDelay)
    {
     respawnDelay = true;
     yield return new WaitForSeconds(Random.Range(randomEnemy[enemyIndex].respawnDelayMin, randomEnemy[enemyIndex].respawnDelayMax));
     respawnDelay = false;
    }
    bool pass = false;
    // pass is true when the group would overflow the cap. Example: maxEnemies 10, 8 alive and 3 to
    // spawn gives 11 > 10, so nothing spawns and wasOutside stays true for a retry. A cap of 0
    // means no limit.
    if (counter > 0) pass = (LevelStatus.maxEnemies > 0 && LevelStatus.enemyAliveCount + numberOfEnemies > LevelStatus.maxEnemies);
    else if (counter < 0) pass = (LevelStatus.maxFriends > 0 && LevelStatus.friendAliveCount + numberOfEnemies > LevelStatus.maxFriends);
    if (wasOutside && !pass && (aiZone == 0 || aiZone == LevelStatus.aiZone) && (!disableInCaves || !LevelStatus.skySystem.caves))
    {
     List<GameObject> spawnPoints = new List<GameObject>();
     bool isInvisible = false;
     float pointDist = 0;

     for (int v = 0; v < randomEnemy[enemyIndex].respawnPoint.Length; v++)
     {
     	isInvisible = false;
      // Visibility is traced only when a rule depends on it; otherwise every point counts as
      // visible.
      if (onInvisiblePoints || streetTrafficMode || invisibleMinRange < minSpawnRange)
      {
       isInvisible = (Vector3.Angle(LevelStatus.currCamera.TransformDirection(Vector3.forward), randomEnemy[enemyIndex].respawnPoint[v].transform.position - LevelStatus.currCamera.position) > 90 || Physics.Linecast(randomEnemy[enemyIndex].respawnPoint[v].transform.position + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : -1));
      }
      // Points in view measure from the player root, hidden ones from the camera, so each side
      // uses its own minimum range.
      pointDist = Vector3.Distance(randomEnemy[enemyIndex].respawnPoint[v].transform.position, isInvisible == false ? LevelStatus.player.playerTransform.root.position : LevelStatus.currCamera.position);
      // In traffic mode only points the camera can see are used. A point must be past its
      // minimum range and closer to the camera than disableRange.
      if (!streetTrafficMode || isInvisible == false) if (!(pointDist <= (isInvisible == false ? minSpawnRange : invisibleMinRange)) && !(Vector3.Distance(randomEnemy[enemyIndex].respawnPoint[v].transform.position, LevelStatus.currCamera.position) >= disableRange)) spawnPoints.Add(randomEnemy[enemyIndex].respawnPoint[v]);
     }
     // invSpawnPoint entries are always measured from the camera: against enableMinRange when
     // visible, and invisibleMinRange when hidden.
     for (int v = 0; v < randomEnemy[enemyIndex].invSpawnPoint.Length; v++)
     {
     	isInvisible = false;
      if (streetTrafficMode || invisibleMinRange < enableMinRange)
      {
       isInvisible = (Vector3.Angle(LevelStatus.currCamera.TransformDirection(Vector3.forward), randomEnemy[enemyIndex].invSpawnPoint[v].transform.position - LevelStatus.currCamera.position) > 90 || Physics.Linecast(randomEnemy[enemyIndex].invSpawnPoint[v].transform.position + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : -1));
      }
      pointDist = Vector3.Distance(randomEnemy[enemyIndex].invSpawnPoint[v].transform.position, LevelStatus.currCamera.position);
      if (!streetTrafficMode || isInvisible == false) if (!(pointDist <= (isInvisible == false ? enableMinRange : invisibleMinRange)) && !(Vector3.Distance(randomEnemy[enemyIndex].invSpawnPoint[v].transform.position, LevelStatus.currCamera.position) >= disableRange)) spawnPoints.Add(randomEnemy[enemyIndex].invSpawnPoint[v]);
     }

     // With no eligible point nothing spawns and wasOutside stays true, so later polls retry.
     if (spawnPoints.Count != 0)
     {
      GameObject target = spawnPoints[Random.Range(0, spawnPoints.Count)];
      bool showEffect = true;
      if (!randomEnemy[enemyIndex].spawnInGrid)
      {
       for (int n = 0; n < numberOfEnemies; n++)
       {
        // Circle formation: unit n sits n/N of a turn around the point. Example: 4 units with
        // radius 2 get offsets (2,0,0), (0,0,2), (-2,0,0) and (0,0,-2).
        float a = n * Mathf.PI * 2 / numberOfEnemies;
        Vector3 newPos = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)) * randomEnemy[enemyIndex].radius;
        Vector3 spawnPos = newPos + target.transform.position;
        // Indexed by n, so numberOfEnemies must not exceed enemyPrefab.Length, which SetRandom and
        // the low-memory purge keep.
        GameObject goEnemy = randomEnemy[enemyIndex].enemyPrefab[n];
        // A boss prefab raises bossAliveCount before spawning. A non-boss that meets the boss rule
        // ends the coroutine; units already placed stay in arr, the closing steps are skipped, and
        // wasOutside stays true.
        if (IsBoss(goEnemy)) LevelStatus.bossAliveCount++;
        else if (doNotSpawnIfBossAlive && LevelStatus.bossAliveCount > 0) yield break;
        GameObject go = Spawner.Spawn(goEnemy, spawnPos, target.transform.rotation);
        this.arr.Add(go);
        if (counter > 0) LevelStatus.enemyAliveCount++;
        else if (counter < 0) LevelStatus.friendAliveCount++;
        // Drawn before SetParams, which reads randomNumber to pick the waypoint group.
        randomNumber = Random.Range(0, randomEnemy[enemyIndex].waypointsGroupName.Length);
        SetParams(go);
        // The effect and sound need a clear line from one unit above the spawn position to the
        // camera.
        if (randomEnemy[enemyIndex].respawnEffect != null || randomEnemy[enemyIndex].respawnSound != null) if (!Physics.Linecast(spawnPos + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : -1))
         {
          if (randomEnemy[enemyIndex].invSpawnPoint.Length != 0)
          {
           // Spawning at a hidden point suppresses the effect and sound. showEffect stays false
           // for the rest of this group.
           for (int v = 0; v < randomEnemy[enemyIndex].invSpawnPoint.Length; v++) if (randomEnemy[enemyIndex].invSpawnPoint[v] == target) showEffect = false;
          }
          if (showEffect)
          {
           if (randomEnemy[enemyIndex].respawnEffect != null) Spawner.Spawn(randomEnemy[enemyIndex].respawnEffect, spawnPos, target.transform.rotation);
           if (randomEnemy[enemyIndex].respawnSound != null) LevelStatus.PlayAudioClip(randomEnemy[enemyIndex].respawnSound, 1, Random.Range(0.9f, 1.1f), spawnPos, randomEnemy[enemyIndex].respawnVolume);
          }
         }
       }
      }
      else
      {
       for (int z = 0; z < randomEnemy[enemyIndex].gridY; z++)
       {
        for (int x = 0; x < randomEnemy[enemyIndex].gridX; x++)
        {
         // Grid formation along world X and Z from the point. Example: gridX 3, gridY 2 and
         // spacing 2 give x offsets 0, 2, 4 and z offsets 0, 2, making six units, each a random
         // prefab of the set with a random yaw.
         Vector3 pointInGrid = new Vector3(x, 0, z) * randomEnemy[enemyIndex].spacing;
         Vector3 spawnPos = pointInGrid + target.transform.position;
         GameObject goEnemy = randomEnemy[enemyIndex].enemyPrefab[Random.Range(0, randomEnemy[enemyIndex].enemyPrefab.Length)];
         if (IsBoss(goEnemy)) LevelStatus.bossAliveCount++;
         else if (doNotSpawnIfBossAlive && LevelStatus.bossAliveCount > 0) yield break;
         GameObject go = Spawner.Spawn(goEnemy, spawnPos, Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up));
         this.arr.Add(go);
         if (counter > 0) LevelStatus.enemyAliveCount++;
         else if (counter < 0) LevelStatus.friendAliveCount++;
         randomNumber = Random.Range(0, randomEnemy[enemyIndex].waypointsGroupName.Length);
         SetParams(go);
         if (randomEnemy[enemyIndex].respawnEffect != null || randomEnemy[enemyIndex].respawnSound != null) if (!Physics.Linecast(spawnPos + Vector3.up, LevelStatus.currCamera.position, LevelStatus.player != null ? LevelStatus.player.camTransform.GetComponent<CameraAimTargets>().aimRaycastMask.value : -1))
         {
          if (randomEnemy[enemyIndex].invSpawnPoint.Length != 0)
          {
           for (int v = 0; v < randomEnemy[enemyIndex].invSpawnPoint.Length; v++) if (randomEnemy[enemyIndex].invSpawnPoint[v] == target) showEffect = false;
          }
          if (showEffect)
          {
           if (randomEnemy[enemyIndex].respawnEffect != null) Spawner.Spawn(randomEnemy[enemyIndex].respawnEffect, spawnPos, target.transform.rotation);
           if (randomEnemy[enemyIndex].respawnSound != null) LevelStatus.PlayAudioClip(randomEnemy[enemyIndex].respawnSound, 1, Random.Range(0.9f, 1.1f), spawnPos, randomEnemy[enemyIndex].respawnVolume);
          }
         }
        }
       }
      }
      // Repeating and daily groups draw the next prefab set now, which also resets
      // numberOfEnemies.
      if (!oneTimeRespawn || oneTimeEveryDay) SetRandom();
      destroyedEnemies = 0;
      day = LevelStatus.skySystem.day;
      // Disarms the spawner until CheckEnemies rearms it.
      wasOutside = false;
      yield return null;
     }
    }
   }
 }

 /// <summary>
 /// Configures a newly spawned or adopted unit. Messages go out first. Then the first AI component
 /// found, in the order friendly, enemy, animal, vehicle, sentry, gets the flagged overrides, and
 /// only that one is touched. The four waypoint-driven types always get the waypoint group at
 /// randomNumber.
 /// </summary>
 public void SetParams(GameObject enemy)
 {
  // SendMessage reaches only the unit's own object; the messages below are broadcast to its
  // children too.
  enemy.SendMessage("SetRespawn", gameObject, SendMessageOptions.DontRequireReceiver);
  if (setWaterLevel) enemy.BroadcastMessage("SetWaterLevel", waterLevel, SendMessageOptions.DontRequireReceiver);
  if (selectEnemyWeapon) enemy.BroadcastMessage("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
  if (currEnemy != null) enemy.BroadcastMessage("ForceEnemy", currEnemy, SendMessageOptions.DontRequireReceiver);
  FriendlyAI fai = enemy.GetComponent<FriendlyAI>();
  EnemyAI ai = enemy.GetComponent<EnemyAI>();
  AnimalAI aai = enemy.GetComponent<AnimalAI>();
  VehicleAI vai = enemy.GetComponent<VehicleAI>();
  SentryGun sg = enemy.GetComponent<SentryGun>();
  if (fai != null)
  {
   // FriendlyPathType is an alias of EnemyPathType.
   if (disablePathfinding) fai.usePathfinding = FriendlyPathType.None;
   if (setFlee) fai.fleeProbability = fleeProbability;
   if (setAttackRange) fai.attackRange = attackRange;
   if (setShootRange) fai.shootRange = shootRange;
   if (setCloserRange) fai.dontComeCloserRange = dontComeCloserRange;
   if (setBurstIntervalMin) fai.burstIntervalMin = burstIntervalMin;
   if (setBurstIntervalMax) fai.burstIntervalMax = burstIntervalMax;
   if (setBurstTimeMin) fai.burstTimeMin = burstTimeMin;
   if (setBurstTimeMax) fai.burstTimeMax = burstTimeMax;
   if (setMinDistToPlayer) fai.minDistanceToPlayer = minDistanceToPlayer;
   if (setMaxDistToPlayer) fai.maxDistanceToPlayer = maxDistanceToPlayer;
   if (setPlayerLostDist) fai.playerLostDistance = playerLostDistance;
   if (setShoot) fai.shootEnemies = shootEnemies;
   if (setMove) fai.moveTowardsEnemies = moveTowardsEnemies;
   if (setSearch) fai.searchForEnemies = searchForEnemies;
   if (setWaypointDistance) fai.pickNextWaypointDistance = pickNextWaypointDistance;
   if (setReceiveEnemies) fai.receiveEnemies = receiveEnemies;
   fai.waypointsGroupName = randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
  }
  else if (ai != null)
  {
   if (disablePathfinding) ai.usePathfinding = EnemyPathType.None;
   if (setFlee) ai.fleeProbability = fleeProbability;
   if (setAttackRange) ai.attackRange = attackRange;
   if (setShootRange) ai.shootRange = shootRange;
   if (setCloserRange) ai.dontComeCloserRange = dontComeCloserRange;
   if (setBurstIntervalMin) ai.burstIntervalMin = burstIntervalMin;
   if (setBurstIntervalMax) ai.burstIntervalMax = burstIntervalMax;
   if (setBurstTimeMin) ai.burstTimeMin = burstTimeMin;
   if (setBurstTimeMax) ai.burstTimeMax = burstTimeMax;
   if (setShoot) ai.shootEnemies = shootEnemies;
   if (setMove) ai.moveTowardsEnemies = moveTowardsEnemies;
   if (setSearch) ai.searchForEnemies = searchForEnemies;
   if (setWaypointDistance) ai.pickNextWaypointDistance = pickNextWaypointDistance;
   if (setReceiveEnemies) ai.receiveEnemies = receiveEnemies;
   ai.waypointsGroupName = randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
  }
  else if (aai != null)
  {
   if (disablePathfinding) aai.usePathfinding = AnimalPathType.None;
   if (setFlee) aai.fleeProbability = fleeProbability;
   if (setSightRange) aai.sightRange = sightRange;
   if (setAttackRange) aai.attackRange = attackRange;
   if (setRetreat) aai.retreatProbability = retreatProbability;
   if (setWaypointDistance) aai.pickNextWaypointDistance = pickNextWaypointDistance;
   if (setReceiveEnemies) aai.receiveEnemies = receiveEnemies;
   if (setChaseMode) aai.chaseMode = chaseMode;
   aai.waypointsGroupName = randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
  }
  else if (vai != null)
  {
   if (disablePathfinding) vai.usePathfinding = VehiclePathType.None;
   if (setFlee) vai.fleeProbability = fleeProbability;
   if (setAttackRange) vai.attackRange = attackRange;
   if (setShootRange) vai.shootRange = shootRange;
   if (setCloserRange) vai.dontComeCloserRange = dontComeCloserRange;
   if (setShoot) vai.shootEnemies = shootEnemies;
   if (setMove) vai.moveTowardsEnemies = moveTowardsEnemies;
   if (setSearch) vai.searchForEnemies = searchForEnemies;
   if (setWaypointDistance) vai.pickNextWaypointDistance = pickNextWaypointDistance;
   if (setReceiveEnemies) vai.receiveEnemies = receiveEnemies;
   vai.waypointsGroupName = randomEnemy[enemyIndex].waypointsGroupName[randomNumber];
  }
  else if (sg != null)
  {
   if (setAttackRange) sg.attackRange = attackRange;
   if (setBurstIntervalMin) sg.burstIntervalMin = burstIntervalMin;
   if (setBurstIntervalMax) sg.burstIntervalMax = burstIntervalMax;
   if (setBurstTimeMin) sg.burstTimeMin = burstTimeMin;
   if (setBurstTimeMax) sg.burstTimeMax = burstTimeMax;
  }
 }

 /// <summary>
 /// True only for units whose FriendlyAI is marked as a recruit. Recruits escape distance
 /// destruction, cave deactivation and the low-memory purge, and they block RestartRespawn.
 /// </summary>
 public bool IsRecruit(GameObject enemy)
 {
  FriendlyAI fai = enemy.GetComponent<FriendlyAI>();
  return (fai != null && fai.isRecruit);
 }

 /// <summary>
 /// Either damage script marking the unit as a boss is enough.
 /// </summary>
 public bool IsBoss(GameObject enemy)
 {
  CharacterDamage cd = enemy.GetComponent<CharacterDamage>();
  DamageReceiver dr = enemy.GetComponent<DamageReceiver>();
  return (cd != null && cd.isBoss || dr != null && dr.isBoss);
 }

 /// <summary>
 /// Adopts a unit created elsewhere: it tracks the unit, counts it in the alive tallies as if it
 /// were spawned here, and configures it with SetParams using the current set and randomNumber.
 /// </summary>
 public void AddEnemy(GameObject enemy)
 {
  arr.Add(enemy);
  if (IsBoss(enemy)) LevelStatus.bossAliveCount++;
  if (counter > 0) LevelStatus.enemyAliveCount++;
  else if (counter < 0) LevelStatus.friendAliveCount++;
  SetParams(enemy);
 }

 /// <summary>
 /// Removes matching entries and lowers bossAliveCount for each. The enemy or friend tally drops
 /// once per call, whether or not the unit was found.
 /// </summary>
 public void RemoveEnemy(GameObject enemy)
 {
  for (int i = 0; i < arr.Count; i++) if (enemy == arr[i])
   {
    if (IsBoss(arr[i])) LevelStatus.bossAliveCount--;
    arr.RemoveAt(i);
   }
  if (counter > 0) LevelStatus.enemyAliveCount--;
  else if (counter < 0) LevelStatus.friendAliveCount--;
 }

 /// <summary>
 /// Stops polling and returns the spawner to its armed starting state, then destroys every tracked
 /// unit. Only active units are subtracted from the tallies, because deactivation already
 /// subtracted the others.
 /// </summary>
 public void OnDisable() // Убрать, когда покинули область
 {
  CancelInvoke();
  day = 1;
  currEnemy = null;
  wasOutside = true;
  allow = true;
  respawnDelay = false;
  if (arr.Count > 0)
  {
   for (int c = 0; c < arr.Count; c++) if (arr[c] != null)
    {
     if (arr[c].activeSelf)
     {
      if (IsBoss(arr[c])) LevelStatus.bossAliveCount--;
      if (counter > 0) LevelStatus.enemyAliveCount--;
      else if (counter < 0) LevelStatus.friendAliveCount--;
     }
     Spawner.Destroy(arr[c]);
    }
   arr.Clear();
  }
 }

 /// <summary>
 /// Resets and restarts a started spawner. If any tracked unit is a recruit, nothing changes.
 /// </summary>
 public void RestartRespawn()
 {
  if (t != null)
  {
   if (arr.Count > 0)
   {
    for (int c = 0; c < arr.Count; c++) if (IsRecruit(arr[c])) return;
   }
   // OnDisable cancels the old poll before RunAgain schedules a new one, so polls do not stack.
   OnDisable();
   RunAgain();
  }
 }

 public void OnDrawGizmos()
 {
  Gizmos.color = new Color(1, 1, 1, 1);
  // DrawIcon looks the file up by name in the project's Gizmos folder.
  Gizmos.DrawIcon(transform.position, gizmoName + ".psd");
 }

 public void OnDrawGizmosSelected()
 {
  Gizmos.color = new Color(0, 0.75f, 1);
  // The sphere shows spawnRange. Yellow rays mark respawn points, green rays mark invSpawnPoint
  // entries, and blue rays show each point's forward direction, which circle-mode units take as
  // their rotation.
  Gizmos.DrawWireSphere(transform.position, spawnRange);
  if (randomEnemy.Length != 0)
  {
   foreach (RandomEnemy re in randomEnemy)
   {
    if (re.respawnPoint.Length != 0)
    {
     foreach (GameObject go in re.respawnPoint) if (go != null)
      {
       Gizmos.color = Color.yellow;
       Gizmos.DrawRay(go.transform.position, Vector3.up * 2);
       Gizmos.color = Color.blue;
       Gizmos.DrawRay(go.transform.position, go.transform.forward);
      }
    }
    if (re.invSpawnPoint.Length != 0)
    {
     foreach (GameObject go in re.invSpawnPoint) if (go != null)
      {
       Gizmos.color = Color.green;
       Gizmos.DrawRay(go.transform.position, Vector3.up * 2);
       Gizmos.color = Color.blue;
       Gizmos.DrawRay(go.transform.position, go.transform.forward);
      }
    }
   }
  }
 }
}

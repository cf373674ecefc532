/*
 * Runs one configurable action on a scene object when one configured condition is met; both are
 * chosen in the Inspector. Conditions arrive by several paths: Start for timed and quest-at-load
 * cases, and Update polling of player, quest, pause and day state. They also arrive through
 * OnTriggerEnter, the Detonate message, the OnDamage and CheckRespawn polling loops, and OnEnable.
 * Each of these paths starts the Action coroutine, which the busy flag limits to one run at a time
 * and the used flag shuts off for good. Several fields serve more than one role: infoText is a
 * message, an object name or a waypoint group, and audioNewVolume is a volume, a number or a
 * duration.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Shooter Engine/Misc/Trigger")]
[System.Serializable]
public class Trigger : MonoBehaviour
{

    public TriggerType triggerType = TriggerType.ActionKey; //what triggers action
    public int foundItemNumber = 1; //number of items to find OR quest number

    public ActionType actionType = ActionType.PlayAudio; //action when triggered
    public float actionDelay = 0.0f; //delay before activating action
    public GameObject actionObject; //action takes place on this object (null = object found by the name in infoText)

    public AudioClip triggerSound; //sound played on collider
    public AudioClip actionSound; //sound played on action (AudioSource required on this object)

    public float actionKeyDistance = 1.5f; //distance for trigger to responds to
    public float fromStartDelay = 15f; //delay in seconds when 'FromStart' trigger will be activated

    /// <summary>
    /// Also read, rounded with Mathf.RoundToInt, as a quest number, score, recruit or limit count,
    /// or AI zone, and by AnimatedCamera as a fallback duration in seconds; SetTime clamps it to
    /// 0..1.
    /// </summary>
    public float audioNewVolume; //if action is Change Volume Trigger this will be the new volume
    /// <summary>
    /// Also passed as the bool argument of OpenDoors and CloseDoors, written to Doors.useTrigger,
    /// and used by PlayAudio to decide whether the object named by infoText is hidden during
    /// playback.
    /// </summary>
    public bool animCameraHidesPlayer; //true - camera hide player, else player remains visible in camera

    /// <summary>
    /// The default text doubles as a marker: while infoText is empty or still equals it, no object
    /// lookup by name takes place.
    /// </summary>
    public string infoText = "MISSION FAILED"; //temporary message on screen or unusual name for finding this object
    public bool oneTimeUse; //true = triggered action can take place only once

    /// <summary>
    /// Own transform and player transform for CanSeeTarget; Start sets target only for ActionKey,
    /// and t for ActionKey and OnSetActive.
    /// </summary>
    Transform t;
    Transform target;

    /// <summary>
    /// The two phases of CheckRespawn: allSpawned turns true once the watched respawner has put its
    /// wave out, enemiesKilled once that wave is gone; OnEnable clears both.
    /// </summary>
    bool allSpawned;
    bool enemiesKilled;

    /// <summary>
    /// Edge flag for state-based triggers: set when the condition turns on so Action starts once,
    /// cleared when the condition turns off again unless the trigger is used up.
    /// </summary>
    bool triggered;
    /// <summary>
    /// used blocks every later Action for good; busy stays true for a whole Action run, including
    /// its delays and waits, so calls during that time are dropped.
    /// </summary>
    bool used;
    bool busy;

    /// <summary>
    /// Volume of actionObject's AudioSource read in Start, the value AudioChangeVolTrigger switches
    /// back to.
    /// </summary>
    float currentvolume;
    /// <summary>
    /// Holds the highest count of Damage-tagged objects seen by OnDamage or, for OnNextDayStarted,
    /// the last sky-system day seen.
    /// </summary>
    int getDamageFrom;

    /// <summary>
    /// Seconds left in an AnimatedCamera shot; Update sets it to 0 to skip. endTime is the earliest
    /// Time.time at which a touch may skip it.
    /// </summary>
    float timeout;
    float endTime;

    Radar radar;
    EnemyRespawn enemyRespawn;
    EnemyMassRespawn enemyMassRespawn;

    /// <summary>
    /// Runs as a coroutine so the FromStart case can wait fromStartDelay seconds without blocking;
    /// the other cases finish in the first frame.
    /// </summary>
    public IEnumerator Start()
    {
        // Capture the starting volume before any toggle changes it.
        if (actionType == ActionType.AudioChangeVolTrigger)
        {
            if (actionObject != null && actionObject.GetComponent<AudioSource>() != null)
                currentvolume = actionObject.GetComponent<AudioSource>().volume;
        }

        if (triggerType == TriggerType.OnSetActive || triggerType == TriggerType.ActionKey)
            t = transform;

        switch (triggerType)
        {
            case TriggerType.ActionKey:
                target = LevelStatus.player.playerTransform;
                break;
            case TriggerType.FromStart:
                yield return new WaitForSeconds(fromStartDelay);
                StartCoroutine(Action());
                break;
            case TriggerType.OnDamage:
                StartCoroutine(OnDamage());
                break;
            // Only caches the respawner components; the once-a-second polling itself is started in
            // OnEnable.
            case TriggerType.AllSpawnEnemiesKilled:
                if (actionObject != null)
                    enemyRespawn = actionObject.GetComponent<EnemyRespawn>();
                if (actionObject != null)
                    enemyMassRespawn = actionObject.GetComponent<EnemyMassRespawn>();
                break;
            case TriggerType.OnStartQuestNumber:
                // Fires once at load when the current quest index has reached foundItemNumber;
                // e.g. index 3 with foundItemNumber 2 fires, index 1 does not.
                if (GameStatus.currQuestIndex >= foundItemNumber)
                    StartCoroutine(Action());
                break;

            case TriggerType.OnNextDayStarted:
                // Stores the current day so that only a later change, seen in Update, counts as a
                // new day.
                getDamageFrom = LevelStatus.skySystem.day;
                break;
        }
    }

    public void Update()
    {
        // Closes a running AnimatedCamera early. Touch can skip it only once 2 seconds have passed
        // since it started (see endTime). Checked before the action key, so the press that starts
        // a shot does not also end it.
        if (timeout > 0) //closes InfoText when player presses a button or touches the screen
            if (Input.GetKeyDown("return") || Input.GetButtonDown("Action") || (Input.touchCount > 0 && endTime < Time.time))
                timeout = 0;

        switch (triggerType)
        {
            case TriggerType.ActionKey:
                // Either the Action button or the player's action flag, but only within
                // actionKeyDistance and with a clear line to the player.
                if (Input.GetButtonDown("Action") || LevelStatus.player.action)
                    if (CanSeeTarget())
                        StartCoroutine(Action());
                break;
            // The key cases start Action on every frame the player flag holds; repeats are held
            // back only by busy and used, so without oneTimeUse the action can run again after
            // each finished run.
            case TriggerType.PlayerHasFirstKey:
                if (LevelStatus.player.hasFirstKey)
                    StartCoroutine(Action());
                break;
            case TriggerType.PlayerUsedFirstKey:
                if (LevelStatus.player.firstKeyUsed)
                    StartCoroutine(Action());
                break;
            case TriggerType.PlayerHasSecondKey:
                if (LevelStatus.player.hasSecondKey)
                    StartCoroutine(Action());
                break;
            case TriggerType.PlayerUsedSecondKey:
                if (LevelStatus.player.secondKeyUsed)
                    StartCoroutine(Action());
                break;
            case TriggerType.PlayerHasThirdKey:
                if (LevelStatus.player.hasThirdKey)
                    StartCoroutine(Action());
                break;
            case TriggerType.PlayerUsedThirdKey:
                if (LevelStatus.player.thirdKeyUsed)
                    StartCoroutine(Action());
                break;
            // Requires an exact match: with foundItemNumber 3 the action runs while exactly three
            // items are found, not once a fourth is found.
            case TriggerType.ItemFound:
                if (GameStatus.itemsFound == foundItemNumber)
                    StartCoroutine(Action());
                break;
            case TriggerType.PlayerDetectedEnemy:
                // Runs once when detection starts; the else branch re-arms it when detection ends,
                // so each new detection fires again until used is set.
                if (!triggered && LevelStatus.player.playerSpeech.wasDetected)
                {
                    triggered = true;
                    StartCoroutine(Action());
                }
                else
                    if (!used && triggered && LevelStatus.player.playerSpeech.wasDetected == false)
                        triggered = false;
                break;
            case TriggerType.OnQuestActivate:
                // Fires once, when the quest whose index is foundItemNumber is current and
                // Activated; triggered is never cleared for this case.
                if (!triggered &&
                    GameStatus.currQuestIndex == foundItemNumber &&
                    LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Activated)
                {
                    triggered = true;
                    StartCoroutine(Action());
                }
                break;
            case TriggerType.OnQuestComplete:
                // Besides being current and Done, the quest's number must equal
                // completedQuestsCounter before the action fires.
                if (!triggered &&
                    GameStatus.currQuestIndex == foundItemNumber &&
                    LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].number == LevelStatus.gameStatus.completedQuestsCounter &&
                    LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Done)
                {
                    triggered = true;
                    StartCoroutine(Action());
                }
                break;
            case TriggerType.OnPlayerDeath:
                // Same on/off pattern as detection: once per death, re-armed after the player is
                // alive again.
                if (!triggered && LevelStatus.player.isDead)
                {
                    triggered = true;
                    StartCoroutine(Action());
                }
                else
                    if (!used && triggered && !LevelStatus.player.isDead)
                        triggered = false;
                break;
            case TriggerType.OnGamePaused:
                // A timeScale of 0 is taken as paused; fires once per pause and re-arms on resume.
                if (!triggered && Time.timeScale == 0)
                {
                    triggered = true;
                    StartCoroutine(Action());
                }
                else
                    if (!used && triggered && Time.timeScale != 0)
                        triggered = false;
                break;
            case TriggerType.OnNextDayStarted:
                // Compares with the stored day; e.g. stored 4 and sky day now 5 stores 5 and
                // starts Action once.
                if (getDamageFrom != LevelStatus.skySystem.day)
                {
                    getDamageFrom = LevelStatus.skySystem.day;
                    StartCoroutine(Action());
                }
                break;
        }
    }

    /// <summary>
    /// Only the OnCollide type reacts, and only to a collider whose GameObject has a Player
    /// component.
    /// </summary>
    public void OnTriggerEnter(Collider col)
    {
        if (triggerType != TriggerType.OnCollide || used) return;
        if (col.GetComponent<Player>() == null) return;
        StartCoroutine(Action());
    }

    /// <summary>
    /// Runs on every activation, and ReEnableScript calls it again to restart respawn polling.
    /// </summary>
    public void OnEnable()
    {
        // Resolves actionObject by name from infoText when none is assigned; skipped for InfoText
        // and BroadcastMessage, which use infoText as text, and for the default marker text.
        // GameObject.Find finds only active objects.
        if (actionObject == null && (actionType != ActionType.InfoText && actionType != ActionType.BroadcastMessage) && (infoText != string.Empty && infoText != "MISSION FAILED"))
            actionObject = GameObject.Find(infoText);

        if (triggerType == TriggerType.OnSetActive)
        {
            // Unity runs OnEnable before Start, so on the first enable t is still null and Start
            // is started here to set it up.
            if (t == null)
                StartCoroutine(Start());

            StartCoroutine(Action());
        }

        if (triggerType == TriggerType.AllSpawnEnemiesKilled)
        {
            allSpawned = false;
            enemiesKilled = false;

            // A random first delay between 0 and 1 second offsets this trigger's once-a-second
            // checks from those of other triggers.
            float firstCheckDelay = UnityEngine.Random.Range(0f, 1f);
            InvokeRepeating("CheckRespawn", firstCheckDelay, 1f);
        }

        // Resets the day baseline on re-enable, so days that passed while disabled do not fire.
        if (triggerType == TriggerType.OnNextDayStarted)
            if (LevelStatus.skySystem != null)
                getDamageFrom = LevelStatus.skySystem.day;
    }

    public void OnDisable()
    {    
        // The OnDisable type does not run its own Action; it sends an Action message to
        // actionObject, and a receiver is optional.
        if (triggerType == TriggerType.OnDisable)
            if (actionObject != null)
                actionObject.SendMessage("Action", SendMessageOptions.DontRequireReceiver);

        // Stops CheckRespawn polling; OnEnable starts it again.
        CancelInvoke();
    }

    /// <summary>
    /// Polls Damage-tagged objects every 0.2 to 0.5 seconds. The stored count only rises; the first
    /// time the count falls below the highest seen, Action starts and the trigger is marked used.
    /// Example: counts 0, 2, 3, then 2 fire at the drop from 3 to 2.
    /// </summary>
    public IEnumerator OnDamage()
    {
        GameObject[] damageObjects;
        while (true)
        {
            damageObjects = GameObject.FindGameObjectsWithTag("Damage");
            if (getDamageFrom < damageObjects.Length)
            {
                getDamageFrom = damageObjects.Length;
            }
            else if (getDamageFrom > damageObjects.Length)
            {
                StartCoroutine(Action());
                // Set after Action has already passed its used check in this call, so that run
                // continues while later ones are blocked.
                used = true;
                yield break;
            }
            yield return new WaitForSeconds(
                UnityEngine.Random.Range(
                0.2f, 
                0.5f));
        }
    }

    /// <summary>
    /// Receives the Detonate message, e.g. from another trigger's BroadcastMsgDetonate action;
    /// trigger types other than OnDetonate ignore it.
    /// </summary>
    public void Detonate()
    {
        if (triggerType == TriggerType.OnDetonate) StartCoroutine(Action());
    }

    /// <summary>
    /// Called once a second by InvokeRepeating from OnEnable.
    /// </summary>
    public void CheckRespawn()
    {
        if (!allSpawned)
        {
            bool waveOut = false;
            // EnemyRespawn counts as spawned while wasOutside is false and it holds entries;
            // EnemyMassRespawn counts once respawnedEnemies reaches numberOfEnemies.
            if (enemyRespawn != null && !enemyRespawn.wasOutside && enemyRespawn.arr.Count > 0) waveOut = true;
            if (enemyMassRespawn != null && enemyMassRespawn.respawnedEnemies == enemyMassRespawn.numberOfEnemies) waveOut = true;

            allSpawned = waveOut;
        }
        else
        {
            bool waveCleared = false;
            // Cleared when the respawner's list is empty and destroyedEnemies is still below
            // numberOfEnemies.
            if (enemyRespawn != null && enemyRespawn.arr.Count == 0 && enemyRespawn.destroyedEnemies < enemyRespawn.numberOfEnemies) waveCleared = true;
            if (enemyMassRespawn != null && enemyMassRespawn.arr.Count == 0 && enemyMassRespawn.destroyedEnemies < enemyMassRespawn.numberOfEnemies) waveCleared = true;

            enemiesKilled = waveCleared;
        }

        if (enemiesKilled)
        {
            // Polling stops before Action; if the trigger may repeat, ReEnableScript restarts it
            // once the respawner is ready again.
            CancelInvoke();
            StartCoroutine(Action());

            if (!oneTimeUse)
                StartCoroutine(ReEnableScript());
        }
    }

    /// <summary>
    /// Waits frame by frame until the respawner leaves the state that counted as spawned and no
    /// Action is running, then reruns OnEnable, which clears both phase flags and restarts polling.
    /// </summary>
    public IEnumerator ReEnableScript()
    {
        if (enemyRespawn != null)
            while (!enemyRespawn.wasOutside)
                yield return null;
        if (enemyMassRespawn != null)
            while (enemyMassRespawn.respawnedEnemies == enemyMassRespawn.numberOfEnemies)
                yield return null;
        while (busy)
            yield return null;

        OnEnable();
    }

    public IEnumerator Action()
    {
        // Never changed, so ActiveInactiveTrigger below toggles: active objects are deactivated,
        // inactive ones activated.
        bool visible = true;

        // Drop the call while another run is in progress or once used; busy is cleared at the end
        // of this coroutine.
        if (used || busy) yield break;
        busy = true;

        // triggerSound plays on this object's own AudioSource before the delay; actionSound then
        // replaces the clip on the same source after it.
        if (triggerSound && GetComponent<AudioSource>())
        {
            GetComponent<AudioSource>().clip = triggerSound;
            GetComponent<AudioSource>().Play();
        }

        if (actionDelay > 0) yield return new WaitForSeconds(actionDelay);

        if (actionSound && GetComponent<AudioSource>())
        {
            GetComponent<AudioSource>().clip = actionSound;
            GetComponent<AudioSource>().Play();
        }

        // Repeats the name lookup from OnEnable for objects not found then, such as ones activated
        // since.
        if (actionObject == null && (actionType != ActionType.InfoText && actionType != ActionType.BroadcastMessage) && (infoText != string.Empty && infoText != "MISSION FAILED"))
            actionObject = GameObject.Find(infoText);

        // Loop index shared by the respawn cases.
        int i = 0;

        switch (actionType)
        {
            case ActionType.PlayAudio:
                // Only a source that is not already playing is used, so a repeat does not restart
                // its sound.
                AudioSource au = null;
                if (actionObject != null)
                    if (actionObject.GetComponent<AudioSource>() != null)
                         if (!actionObject.GetComponent<AudioSource>().isPlaying)
                             au = actionObject.GetComponent<AudioSource>();

                GameObject disabledObject = null;

                // With animCameraHidesPlayer set, the object named by infoText is deactivated for
                // the clip's length and reactivated after.
                if (animCameraHidesPlayer && infoText != string.Empty && infoText != "MISSION FAILED")
                    disabledObject = GameObject.Find(infoText);

                if (au != null)
                {                    
                    au.Play();

                    if (disabledObject != null) disabledObject.SetActive(false);

                    // Counts the clip length down by Time.deltaTime each frame, so the wait
                    // follows scaled time; e.g. a 3 s clip at timeScale 0.5 lasts 6 real seconds.
                    float auTime = au.clip.length;
                    while (auTime > 0)
                    {
                        if (foundItemNumber == 0) au.volume = GameStatus.musicVolume; //foundItemNumber 0 makes the sound follow the music volume

                        auTime -= Time.deltaTime;
                        yield return null;
                    }

                    if (disabledObject != null) disabledObject.SetActive(true);
                }

                // Check only logs when actionObject is unset; in that case the action above has
                // done nothing.
                Check();
                break;
            case ActionType.StopAudio:
                if (actionObject != null)
                    if (actionObject.GetComponent<AudioSource>() != null)
                        if (actionObject.GetComponent<AudioSource>().isPlaying)
                            actionObject.GetComponent<AudioSource>().Stop();

                Check();
                break;
            case ActionType.AudioPlayStopTrigger:
                if (actionObject != null)
                    if (actionObject.GetComponent<AudioSource>() != null)
                        if (!actionObject.GetComponent<AudioSource>().isPlaying)
                            actionObject.GetComponent<AudioSource>().Play();
                        else
                            actionObject.GetComponent<AudioSource>().Stop();

                Check();
                break;
            case ActionType.AudioPlayPauseTrigger:
                if (actionObject != null)
                    if (actionObject.GetComponent<AudioSource>() != null)
                        if (!actionObject.GetComponent<AudioSource>().isPlaying)
                            actionObject.GetComponent<AudioSource>().Play();
                        else
                            actionObject.GetComponent<AudioSource>().Pause();

                Check();
                break;
            case ActionType.AudioChangeVolTrigger:
                if (actionObject != null)
                    if (actionObject.GetComponent<AudioSource>() != null)
                        if (!actionObject.GetComponent<AudioSource>().isPlaying)
                            actionObject.GetComponent<AudioSource>().Play();
                        else
                            if (actionObject.GetComponent<AudioSource>().volume == currentvolume)
                                actionObject.GetComponent<AudioSource>().volume = audioNewVolume;
                            else
                                actionObject.GetComponent<AudioSource>().volume = currentvolume;
                Check();
                break;
            case ActionType.PlayAnimation:
                if (actionObject != null)
                    if (actionObject.GetComponent<Animation>() != null)
                        if (!actionObject.GetComponent<Animation>().isPlaying)
                            actionObject.GetComponent<Animation>().Play();

                Check();
                break;
            case ActionType.StopAnimation:
                if (actionObject != null)
                    if (actionObject.GetComponent<Animation>() != null)
                        if (actionObject.GetComponent<Animation>().isPlaying)
                            actionObject.GetComponent<Animation>().Stop();

                Check();
                break;
            case ActionType.AnimationPlayStopTrigger:
                if (actionObject != null)
                    if (actionObject.GetComponent<Animation>() != null)
                        if (!actionObject.GetComponent<Animation>().isPlaying)
                            actionObject.GetComponent<Animation>().Play();
                        else
                            actionObject.GetComponent<Animation>().Stop();

                Check();
                break;
            case ActionType.SetActive:
                if (actionObject != null)
                    actionObject.SetActive(true);
                Check();
                break;
            case ActionType.SetInactive:
                if (actionObject != null)
                    actionObject.SetActive(false);
                Check();
                break;
            case ActionType.ActiveInactiveTrigger:
                if (actionObject != null)
                    if (actionObject.activeSelf == visible)
                        actionObject.SetActive(false);
                    else
                        actionObject.SetActive(true);

                Check();
                break;
            case ActionType.BroadcastMsgDetonate:
                // BroadcastMessage reaches actionObject and all its children, so OnDetonate
                // triggers there start their own Action through Detonate.
                if (actionObject != null)
                    actionObject.BroadcastMessage("Detonate", SendMessageOptions.DontRequireReceiver);

                Check();
                break;
            case ActionType.DestroyObject:
                // Check runs before the destroy; setting used blocks any later run of this
                // trigger.
                Check();
                Spawner.Destroy((actionObject != null) ? actionObject : this.gameObject);
                used = true;
                break;
            case ActionType.InfoText:
                // Here infoText is the message shown, not an object name.
                LevelStatus.player.InfoText(infoText);
                break;
            case ActionType.GameOver:
                LevelStatus.player.InfoText(infoText);
                StartCoroutine(LevelStatus.pauseMenu.GameOver(true));
                break;
            case ActionType.PlayIntroMovie:
                LevelStatus.player.levelStateMachine.PlayIntroMovie();
                break;
            case ActionType.PlayIntroCamera:
                StartCoroutine(LevelStatus.player.levelStateMachine.PlayIntroCamera());
                break;
            case ActionType.OpenLevelStatusGate:
                StartCoroutine(LevelStatus.player.levelStateMachine.OpenGate());
                break;
            case ActionType.AnimatedCamera:
                Check();
                if (actionObject != null)
                {
                    if (infoText != string.Empty) LevelStatus.player.InfoText(infoText);

                    Transform currCamera = LevelStatus.currCamera;
                    
                    LevelStatus.player.levelStateMachine.ChangeCamera(actionObject.transform);
                    LevelStatus.pauseMenu.HideGUI(true);

                    if (animCameraHidesPlayer) LevelStatus.player.HidePlayer(true);

                    // Shot length is the Animation clip length if actionObject has one, else
                    // audioNewVolume seconds; e.g. no clip and 4 gives a 4-second shot.
                    timeout = (actionObject.GetComponent<Animation>() && actionObject.GetComponent<Animation>().clip) ? actionObject.GetComponent<Animation>().clip.length : audioNewVolume;
                    // A touch may skip the shot only after 2 seconds; see Update.
                    endTime = Time.time + 2;

                    LevelStatus.introIsPlaying = true;
                    while (timeout > 0)
                    {
                        timeout -= Time.deltaTime;
                        yield return null;
                    }
                    LevelStatus.introIsPlaying = false;

                    // The GUI, the player and the previous camera are restored only if the player
                    // is alive; otherwise they stay as the shot left them.
                    if (!LevelStatus.player.isDead)
                    {
                        LevelStatus.pauseMenu.HideGUI(false);
                        if (animCameraHidesPlayer) LevelStatus.player.HidePlayer(false);
                        LevelStatus.player.levelStateMachine.ChangeCamera(currCamera);
                    }
                }
                break;
            case ActionType.LevelCompleted:
                LevelStatus.player.LevelCompleted();
                used = true;
                break;
            case ActionType.SetNewRadarTarget:
                // Searches the scene for a Radar on each run; with no actionObject the radar
                // target is cleared.
                radar = (Radar)FindObjectOfType(typeof(Radar));
                radar.target = (actionObject != null) ? actionObject.transform : null;
                break;
            case ActionType.ActivateQuest:
                // Only when no quest is active. The rounded audioNewVolume gives the quest number,
                // e.g. 2.6 -> 3, and 2.5 -> 2 because Mathf.RoundToInt rounds halves to even.
                // While a quest is active, used stays false, so a later run can retry unless
                // oneTimeUse is set.
                if (!LevelStatus.gameStatus.IsAnyQuestActive())
                {
                    StartCoroutine(LevelStatus.gameStatus.QuestActivated(Mathf.RoundToInt(audioNewVolume), actionObject));
                    used = true;
                }
                break;
            case ActionType.CompleteQuest:
                // Completes only when the current quest's index equals the rounded audioNewVolume
                // and its state is Activated or Completed; actionObject, if set, is first handed
                // over as LevelStatus.questToDestroy.
                if (GameStatus.currQuestIndex == Mathf.RoundToInt(audioNewVolume))
                    if (LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Activated ||
                        LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questState == QuestState.Completed)
                    {
                        if (actionObject != null)
                            LevelStatus.questToDestroy = actionObject;

                        StartCoroutine(LevelStatus.gameStatus.QuestCompleted());
                        used = true;
                    }
                break;
            case ActionType.PlayerHungerOn:
                LevelStatus.player.playerHealth.hungerDamage = true;
                used = true;
                break;
            case ActionType.PlayerHungerOff:
                LevelStatus.player.playerHealth.hungerDamage = false;
                used = true;
                break;
            case ActionType.SetRecruitNumber:
                LevelStatus.player.recruitFriend.recruits = Mathf.RoundToInt(audioNewVolume);
                break;
            case ActionType.SetMaxLevelFriends:
                LevelStatus.maxFriends = Mathf.RoundToInt(audioNewVolume);
                break;
            case ActionType.SetMaxLevelEnemies:
                LevelStatus.maxEnemies = Mathf.RoundToInt(audioNewVolume);
                break;
            case ActionType.BroadcastMessage:
                // infoText names the method broadcast to actionObject and its children.
                if (actionObject != null)
                    actionObject.BroadcastMessage(infoText, SendMessageOptions.DontRequireReceiver);

                Check();
                break;
            case ActionType.AddLevelScore:
                if (infoText != string.Empty) LevelStatus.player.InfoText(infoText);
                // The second argument is true only when no info text was shown.
                LevelStatus.player.levelStateMachine.LevelScore(Mathf.RoundToInt(audioNewVolume), infoText == string.Empty);
                break;
            case ActionType.QuestCompletedMusic:
                StartCoroutine(LevelStatus.gameStatus.QuestCompletedMusic());
                break;
            case ActionType.NewLevelTask:
                StartCoroutine(LevelStatus.buttonController.SetNewTask(infoText, true, actionDelay));
                break;
            case ActionType.SetDefaultTask:
                // Shows the level task when no quest is active, else the current quest's task.
                StartCoroutine(LevelStatus.buttonController.SetNewTask(
                    !LevelStatus.gameStatus.IsAnyQuestActive() ?
                    LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].levelTask :
                    LevelStatus.gameStatus.levels[GameStatus.currLevelIndex].quests[GameStatus.currQuestIndex].questTask,
                    false, 0));
                break;
            case ActionType.CavesOn: 
                LevelStatus.skySystem.caves = true;
                LevelStatus.skySystem.soundsScript.SetInHouseEffect();
                if (actionObject != null) actionObject.SetActive(false);
                break;
            case ActionType.CavesOff: 
                LevelStatus.skySystem.caves = false;
                LevelStatus.skySystem.soundsScript.SetInHouseEffect();
                if (actionObject != null) actionObject.SetActive(true);
                break;
            case ActionType.InHouseOn: 
                // With an actionObject, the house state is left to its SetOutside handler;
                // otherwise the sound script is switched directly.
                if (actionObject != null)
                    actionObject.SendMessage("SetOutside", false, SendMessageOptions.DontRequireReceiver);
                else
                {
                    LevelStatus.skySystem.soundsScript.inHouse = true;
                    LevelStatus.skySystem.soundsScript.SetInHouseEffect();
                }
                break;
            case ActionType.InHouseOff: 
                // Unlike InHouseOn, the sound script is always switched and actionObject is told
                // as well.
                LevelStatus.skySystem.soundsScript.inHouse = false;
                LevelStatus.skySystem.soundsScript.SetInHouseEffect();
                if (actionObject != null) actionObject.SendMessage("SetOutside", true, SendMessageOptions.DontRequireReceiver);
                break;
            case ActionType.SetAIZone:
                LevelStatus.aiZone = Mathf.RoundToInt(audioNewVolume);
                break;
            case ActionType.SetPlayerAsEnemyForRespawn:
                Check();
                if (actionObject != null) enemyRespawn = actionObject.GetComponent<EnemyRespawn>();
                if (actionObject != null) enemyMassRespawn = actionObject.GetComponent<EnemyMassRespawn>();
                // Points the respawner's currEnemy at the player and sends ForceEnemy with the
                // player transform to every non-null spawned object.
                if (enemyRespawn != null)
                {
                    enemyRespawn.currEnemy = LevelStatus.player.playerTransform;
                    if (enemyRespawn.arr.Count > 0)
                    {
                        for (i = 0; i < enemyRespawn.arr.Count; i++)
                            if (enemyRespawn.arr[i] != null)
                                enemyRespawn.arr[i].BroadcastMessage("ForceEnemy", LevelStatus.player.playerTransform, SendMessageOptions.DontRequireReceiver);
                    }
                }

                if (enemyMassRespawn != null)
                {
                    enemyMassRespawn.currEnemy = LevelStatus.player.playerTransform;
                    if (enemyMassRespawn.arr.Count > 0)
                    {
                        for (i = 0; i < enemyMassRespawn.arr.Count; i++)
                            if (enemyMassRespawn.arr[i] != null)
                                enemyMassRespawn.arr[i].BroadcastMessage("ForceEnemy", LevelStatus.player.playerTransform, SendMessageOptions.DontRequireReceiver);
                    }
                }

                break;
            case ActionType.OpenDoors:
                // animCameraHidesPlayer goes along as the message argument.
                if (actionObject != null) actionObject.SendMessage("OpenDoors", animCameraHidesPlayer, SendMessageOptions.DontRequireReceiver);
                Check();
                break;
            case ActionType.CloseDoors:
                if (actionObject != null) actionObject.SendMessage("CloseDoors", animCameraHidesPlayer, SendMessageOptions.DontRequireReceiver);
                Check();
                break;
            case ActionType.DoorsUseTrigger:
                if (actionObject != null)
                    if (actionObject.GetComponent<Doors>() != null)
                        actionObject.GetComponent<Doors>().useTrigger = animCameraHidesPlayer;

                Check();
                break;
            case ActionType.RestartRespawn:
                if (actionObject != null) actionObject.SendMessage("RestartRespawn", SendMessageOptions.DontRequireReceiver);
                Check();
                break;
            case ActionType.SetTime:
                // Clamped to 0..1, e.g. 1.4 -> 1.
                LevelStatus.skySystem.SetTime(Mathf.Clamp01(audioNewVolume));
                break;
            case ActionType.NewWaypointNameForRespawn:
                if (actionObject != null) enemyRespawn = actionObject.GetComponent<EnemyRespawn>();
                if (actionObject != null) enemyMassRespawn = actionObject.GetComponent<EnemyMassRespawn>();
                // Writes infoText as the only waypoint group of every randomEnemy entry, then
                // sends each non-null spawned object to it through SetWaypointName.
                if (enemyRespawn != null)
                {
                    for (i = 0; i < enemyRespawn.randomEnemy.Length; i++)
                        enemyRespawn.randomEnemy[i].waypointsGroupName = new string[1] { infoText };
                     
                    if (enemyRespawn.arr.Count > 0)
                    {
                        for (i = 0; i < enemyRespawn.arr.Count; i++)
                            if (enemyRespawn.arr[i] != null)
                                SetWaypointName(enemyRespawn.arr[i]);

                    }
                }

                if (enemyMassRespawn != null)
                {
                    for (i = 0; i < enemyMassRespawn.randomEnemy.Length; i++)
                        enemyMassRespawn.randomEnemy[i].waypointsGroupName = new string[1] { infoText };

                    if (enemyMassRespawn.arr.Count > 0)
                    {
                        for (i = 0; i < enemyMassRespawn.arr.Count; i++)
                            if (enemyMassRespawn.arr[i] != null)
                                SetWaypointName(enemyMassRespawn.arr[i]);

                    }
                }

                Check();
                break;          
        }

        // Reached only when the switch finishes; oneTimeUse closes the trigger after its first
        // completed run.
        busy = false;
        if (oneTimeUse) used = true;
    }

    /// <summary>
    /// Updates only the first of FriendlyAI, EnemyAI, AnimalAI or VehicleAI found, in that order,
    /// then calls its NextWaypoint.
    /// </summary>
    public void SetWaypointName(GameObject go)
    {
        FriendlyAI f = go.GetComponent<FriendlyAI>();
        EnemyAI e = go.GetComponent<EnemyAI>();
        AnimalAI an = go.GetComponent<AnimalAI>();
        VehicleAI v = go.GetComponent<VehicleAI>();

        if (f != null)
        {
            f.waypointsGroupName = infoText;
            f.NextWaypoint();
        }
        else if (e != null)
        {
            e.waypointsGroupName = infoText;
            e.NextWaypoint();
        }
        else if (an != null)
        {
            an.waypointsGroupName = infoText;
            an.NextWaypoint();
        }
        else if (v != null)
        {
            v.waypointsGroupName = infoText;
            v.NextWaypoint();
        }
    }

    /// <summary>
    /// Logs a red message with this GameObject as the context object when actionObject is unset.
    /// </summary>
    public void Check()
    {
        if (actionObject == null)
            Debug.Log(gameObject.name + "<color=red> - Action Object not defined</color>", gameObject);
    }

    /// <summary>
    /// True only within actionKeyDistance and when a Linecast from this object to the player hits
    /// the player's own transform first; any collider in between makes it false.
    /// </summary>
    public bool CanSeeTarget()
    {
        if (Vector3.Distance(t.position, target.position) > actionKeyDistance) return false;

        RaycastHit hit = new RaycastHit();

        return (Physics.Linecast(t.position, target.position, out hit) &&
            hit.transform == target);
    }
}

/*
 * Drives the player character's voice lines and the shared combat-awareness state that other
 * scripts read. Each Update picks a target enemy and the nearest visible friend through
 * FindClosestEnemy, FindClosestFriend and CanSeeTarget. It then sets the static view, auto-aim and
 * fight-camera flags and runs cooldown and accumulator timers that decide when to speak about
 * enemies, friends, shots and searches. Clips go through three coroutines that share the static
 * playing flag: MaySpeak gives way to anything already playing, while PrioritySpeak and
 * IndexedSpeak stop the current clip. Public methods such as GetHealth, NoKey and SayCommand let
 * other components ask for lines directly, and SendEnemy passes targets to nearby friends by
 * message.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
[UnityEngine.AddComponentMenu("Shooter Engine/Player/Player Speech")]
public class PlayerSpeech : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Maximum distance at which an enemy counts as seen. Update may lower the live value by 2 in
    /// some aiming states, and origSeekRange keeps the configured value so it can be restored.
    /// </summary>
    public float seekRange = 30.0f;
    /// <summary>
    /// A friend closer than this, with no enemy in view, makes the conversation timer run.
    /// </summary>
    public float conversationDistance = 4.0f;
    /// <summary>
    /// Distance limit for seeing a friend, and the radius of the sphere used to list nearby friends
    /// when one is detected.
    /// </summary>
    public float friendLostDistance = 30.0f;
    public UnityEngine.AudioClip[] atLevelStartSound;
    /// <summary>
    /// Seconds MaySpeak waits before the level-start line.
    /// </summary>
    public float atLevelStartDelay = 1.0f;
    public UnityEngine.AudioClip[] triggeredSound;
    public UnityEngine.AudioClip[] noKeySound;
    public UnityEngine.AudioClip[] getHealthSound;
    public UnityEngine.AudioClip[] getLifeSound;
    public UnityEngine.AudioClip[] getFoodSound;
    public UnityEngine.AudioClip[] getItemSound;
    public UnityEngine.AudioClip[] friendDetectionSound;
    /// <summary>
    /// Minimum seconds between friend detection checks, and also how long the level must have run
    /// before a detection line is spoken.
    /// </summary>
    public float friendDetectionInterval = 1.0f;
    public UnityEngine.AudioClip[] conversationSound;
    /// <summary>
    /// Seconds a friend must stay continuously within conversationDistance before a conversation
    /// starts.
    /// </summary>
    public float conversationInterval = 10.0f;
    public UnityEngine.AudioClip[] friendlyShootSound;
    /// <summary>
    /// Base cooldown shared by the friendly-fire and friend-death lines through friendlyShootTimer.
    /// Like the other intervals scaled by Random.Range(0.75, 1.25), 2 seconds becomes a wait of 1.5
    /// to 2.5 seconds.
    /// </summary>
    public float friendlyShootInterval = 2.0f;
    public UnityEngine.AudioClip[] friendSearchSound;
    /// <summary>
    /// Seconds between search lines while a detected friend is out of sight; friendSearchingTime is
    /// the total time after which that friend stops counting as detected.
    /// </summary>
    public float friendSearchInterval = 30.0f;
    public float friendSearchingTime = 40.0f;
    public UnityEngine.AudioClip[] friendDeadSound;
    public UnityEngine.AudioClip[] enemyDetectionSound;
    public UnityEngine.AudioClip[] enemyTalkSound;
    public float enemyTalkInterval = 10.0f;
    public UnityEngine.AudioClip[] inSightSound;
    public float inSightInterval = 10.0f;
    public UnityEngine.AudioClip[] shootSound;
    public float shootInterval = 10.0f;
    public UnityEngine.AudioClip[] enemySearchSound;
    public float enemySearchInterval = 30.0f;
    public float enemySearchingTime = 40.0f;
    public UnityEngine.AudioClip[] currEnemyDeadSound;
    public float currEnemyDeadInterval = 10.0f;
    public UnityEngine.AudioClip[] enemyDeadSound;
    public float enemyDeadInterval = 10.0f;
    /// <summary>
    /// Used by the weapon raycasts, CanSeeTarget's linecast and SendEnemy's overlap. The value -1
    /// sets every bit, so all layers count by default.
    /// </summary>
    public UnityEngine.LayerMask layerMask = -1;
    public Commands commands = new Commands();

    /// <summary>
    /// These statics are shared by every PlayerSpeech instance and can be read by other classes.
    /// playing is the lock MaySpeak checks before it starts a clip.
    /// </summary>
    [System.NonSerialized]
    public static bool playing;
    [System.NonSerialized]
    public static bool autoAim;
    [System.NonSerialized]
    public static bool downSight;
    [System.NonSerialized]
    public static bool fpsView;
    [System.NonSerialized]
    public static bool tpsView;
    [System.NonSerialized]
    public static bool fightOn;
    [System.NonSerialized]
    public static UnityEngine.Transform enemy;
    [System.NonSerialized]
    public static UnityEngine.Transform currEnemy;
    [System.NonSerialized]
    public static UnityEngine.Vector3 targetDir;
    [System.NonSerialized]
    public static UnityEngine.Quaternion enemyRotation;
    [System.NonSerialized]
    public static UnityEngine.Vector3 fightCamDir;
    [System.NonSerialized]
    public static UnityEngine.Quaternion fightCamRot;
    [System.NonSerialized]
    public static UnityEngine.Vector3 fightCamNewDir;
    [System.NonSerialized]
    public static UnityEngine.Quaternion fightCamNewRot;

    /// <summary>
    /// Last friend whose CharacterDamage was cached in cd. It is compared with friend so
    /// GetComponent runs only when the friend changes.
    /// </summary>
    [UnityEngine.HideInInspector]
    public UnityEngine.Transform oldFriend;
    [UnityEngine.HideInInspector]
    public UnityEngine.Transform friend;
    [UnityEngine.HideInInspector]
    public bool canSeeEnemy;
    /// <summary>
    /// True while the player is engaged with an enemy. Seeing or shooting an enemy sets it; the
    /// search timeout or the enemy-death check in Update clears it.
    /// </summary>
    [UnityEngine.HideInInspector]
    public bool wasDetected;
    [UnityEngine.HideInInspector]
    public bool canSeeFriend;
    [UnityEngine.HideInInspector]
    public float friendDistance;
    /// <summary>
    /// Friends already announced. A friend found in this list is not announced again, and this
    /// class only ever adds to it.
    /// </summary>
    [UnityEngine.HideInInspector]
    public List<UnityEngine.Transform> detectedFriends = new List<UnityEngine.Transform>();

    private Player player;
    private UnityEngine.Transform originalHeadLookTarget;
    private UnityEngine.Transform forwardTransform;
    /// <summary>
    /// Enemy most recently hit by the player's shot. The death check compares it with enemy to
    /// choose the current-enemy death line.
    /// </summary>
    private UnityEngine.Transform currentEnemy;
    private UnityEngine.Camera cam;
    /// <summary>
    /// CharacterDamage of the last seen friend. The friend-death check reads its hit points after
    /// the friend disappears.
    /// </summary>
    private CharacterDamage cd;
    private float origSeekRange;
    /// <summary>
    /// Deadline timers hold the Time.time after which a line or a retarget is allowed again.
    /// Starting at -1 lets the first check pass at once, since Time.time is never below 0.
    /// </summary>
    private float enemyAimTimer = -1.0f;
    private float enemyAngle;
    private float enemyDistance;
    /// <summary>
    /// Unlike the deadline timers, this one and the search timers add Time.deltaTime each frame and
    /// are zeroed when their condition resets.
    /// </summary>
    private float conversationTimer;
    private float enemyTalkTimer = -1.0f;
    private float inSightTimer = -1.0f;
    private float shootTimer = -1.0f;
    private float friendDetectionTimer = -1.0f;
    private float friendlyShootTimer = -1.0f;
    private float friendSearchTimer;
    private float friendSearchingTimer;
    private float enemySearchTimer;
    private float enemySearchingTimer;
    private float currEnemyDeadTimer = -1.0f;
    private float enemyDeadTimer = -1.0f;
    private bool enemyVisible;
    /// <summary>
    /// Set once an enemy is seen; the detection line plays only while this is still false.
    /// </summary>
    private bool enemyDetected;
    private bool friendDetected;
    /// <summary>
    /// Keeps the same conversation from repeating until the player leaves range or an enemy
    /// appears.
    /// </summary>
    private bool played;
    /// <summary>
    /// Volume captured at Start; each speak coroutine restores it before playing.
    /// </summary>
    private float vol;

    /// <summary>
    /// Caches the Player on the same object and its original head-look target. It also caches the
    /// camera whose field of view the angle checks use: the third-person camera if present,
    /// otherwise the Camera on the first-person camera transform. Finally it stores the configured
    /// seekRange and the AudioSource volume.
    /// </summary>
    public virtual void Start()
    {
        player = GetComponent<Player>();
        if (player.headLookControl != null)
            originalHeadLookTarget = player.headLookControl.targetTransform;
        cam = player.tpsCam != null ? player.tpsCam.cameraR : player.camTransform.GetComponent<UnityEngine.Camera>();
        origSeekRange = seekRange;
        vol = player.au.volume;
        if (atLevelStartSound.Length != 0)
            StartCoroutine(MaySpeak(atLevelStartSound, atLevelStartDelay));
    }

    /// <summary>
    /// Clears the speech lock and the conversation and detection flags each time the component is
    /// enabled; in Unity this runs before the first Start.
    /// </summary>
    public virtual void OnEnable()
    {
        playing = false;
        played = false;
        friendDetected = false;
        wasDetected = false;
    }

    /// <summary>
    /// Runs in a fixed order each frame. The death checks come first and use the enemy, friend and
    /// distances left from the previous frame, before targets are refreshed. Then come view flags,
    /// visibility, auto aim, friend lines, weapon ray checks, and finally the enemy-present or
    /// enemy-lost branch.
    /// </summary>
    public virtual void Update()
    {
        // Check if enemy is dead
        if (wasDetected)
        {
            if (enemy == null || !enemy.gameObject.activeSelf)
            {
                // enemyDistance is still last frame's value because the enemy is gone. The
                // current-enemy line wins when the vanished enemy is the one last hit by a shot;
                // otherwise the general line needs that enemy to have been within seekRange.
                if (currEnemyDeadSound.Length != 0 && enemy == currentEnemy && !(UnityEngine.Time.time <= currEnemyDeadTimer))
                {
                    StartCoroutine(MaySpeak(currEnemyDeadSound, 0.5f));
                    // Example: with an interval of 10, the next line is allowed 7.5 to 12.5
                    // seconds from now.
                    currEnemyDeadTimer = UnityEngine.Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * currEnemyDeadInterval;
                }
                else if (enemyDeadSound.Length != 0 && !(enemyDistance >= seekRange) && !(UnityEngine.Time.time <= enemyDeadTimer))
                {
                    StartCoroutine(MaySpeak(enemyDeadSound, 0.5f));
                    enemyDeadTimer = UnityEngine.Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * enemyDeadInterval;
                }
                // wasDetected stays true only while friendlyShootTimer still lies in the future;
                // otherwise the engagement ends here.
                wasDetected = friendlyShootTimer > UnityEngine.Time.time;
            }
        }

        // Check if friend is dead
        if (friendDetected)
        {
            if (friend == null || !friend.gameObject.activeSelf)
            {
                // Speaks only if the cached friend's CharacterDamage shows no hit points left, so
                // a friend that merely walked away or was disabled stays silent. It shares
                // friendlyShootTimer with the friendly-fire line.
                if (cd != null && cd.hitPoints <= 0 && friendDeadSound.Length != 0 && !(friendDistance >= seekRange) && !(UnityEngine.Time.time <= friendlyShootTimer))
                {
                    StartCoroutine(MaySpeak(friendDeadSound, 0.1f));
                    friendlyShootTimer = UnityEngine.Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * friendlyShootInterval;
                }
                friendDetected = false;
            }
        }

        // Retargeting is rate-limited by enemyAimTimer. FindClosestEnemy sets enemyAngle as a side
        // effect, and the value from the second call drives the delay.
        if (!(UnityEngine.Time.time <= enemyAimTimer) && FindClosestEnemy() != null)
        {
            enemy = FindClosestEnemy();
            // The delay is 0.3 s plus up to 0.6 s scaled by angle. For example, 90° gives 0.3 +
            // 0.6 × 0.5 = 0.6 s, and 180° gives 0.9 s.
            enemyAimTimer = UnityEngine.Time.time + 0.3f + 0.6f * (enemyAngle / 180);
        }

        // friend keeps its old value when no friend is visible, so the friend block below can keep
        // tracking a friend that has gone out of sight.
        if (FindClosestFriend() != null)
            friend = FindClosestFriend().transform;

        // Is player aiming down sights with auto aim on?
        downSight = player.gameStatus.autoAim.autoAiming && ((player.fpsCam != null && FPSCamera.downSight) || (player.tpsCam != null && TPSCamera.downSight));

        // Is first person perspective active?
        fpsView = player.fpsCam != null || !player.gameStatus.autoAim.relativeToPlayer || player.tpsCam != null && (!player.tpsCam.startThirdPerson || TPSCamera.downSight || GameStatus.fightCamera);

        // Is third person perspective active?
        tpsView = player.tpsCam != null && player.tpsCam.startThirdPerson && !TPSCamera.downSight;

        // If enemy is present
        if (enemy != null)
        {
            // enemyVisible is measured before y is zeroed, against 75% of the camera field of view
            // (60° gives 45°), and is always true in first person. Flattening afterwards makes
            // enemyRotation a yaw-only heading.
            targetDir = enemy.root.position - player.playerTransform.root.position;
            enemyVisible = fpsView || UnityEngine.Vector3.Angle(player.camTransform.TransformDirection(UnityEngine.Vector3.forward), targetDir) < cam.fieldOfView * 0.75f;
            targetDir.y = 0;

            enemyRotation = UnityEngine.Quaternion.LookRotation(targetDir, UnityEngine.Vector3.up);
        }

        // Can player see an enemy or friend?
        canSeeEnemy = CanSeeTarget(enemy, seekRange);
        canSeeFriend = CanSeeTarget(friend, friendLostDistance);

        // Uses the first-person animation when present and the third-person one otherwise, so one
        // of them must exist.
        bool isAiming = player.fpsAnim != null ? player.fpsAnim.aim : player.tpsAnim.aim;
        bool isBusy = player.fpsAnim != null ? FPSAnimation.busy : TPSAnimation.busy;

        // Updated only while enemy is non-null; the stale value is what the death check and
        // fightOn see afterwards.
        if (enemy != null)
            enemyDistance = UnityEngine.Vector3.Distance(player.playerTransform.root.position, enemy.position);

        // Toggle autoaim
        autoAim = (player.gameStatus.autoAim.autoAiming && player.weapons[player.currentWeapon].enableAutoAiming) && canSeeEnemy && isAiming && !isBusy;

        // Toggle fight camera
        fightOn = GameStatus.fightCamera && autoAim && enemyDistance > 2.0f;

        // Recomputed from origSeekRange every frame, so the 2-unit cut never accumulates. For
        // example, 30 becomes 28 while aiming in third person with auto aim enabled but not
        // engaged and the enemy outside the view cone.
        seekRange = (tpsView && player.gameStatus.autoAim.autoAiming && !autoAim && isAiming && !enemyVisible) ? origSeekRange - 2.0f : origSeekRange;

        if (friend != null && friend.gameObject.activeInHierarchy)
        {
            friendDistance = UnityEngine.Vector3.Distance(player.playerTransform.position, friend.position);

            if (conversationSound.Length != 0 && friendDistance < conversationDistance && canSeeEnemy == false)
            {
                conversationTimer += UnityEngine.Time.deltaTime;

                if (conversationTimer > conversationInterval && !played)
                {
                    FriendlyAI fa = friend.root.GetComponent<FriendlyAI>();

                    if (fa != null)
                    {
                        // A conversation needs lines on both sides. The player's random line c
                        // plays, and the friend's FriendlyAI receives the same index and the clip
                        // length.
                        if (fa.conversationSound.Length != 0 || fa.conversationTransmit.Length != 0)
                        {
                            int c = UnityEngine.Random.Range(0, conversationSound.Length);
                            StartCoroutine(IndexedSpeak(conversationSound[c], 0));
                            fa.Conversation(c, conversationSound[c].length);
                            played = true;
                        }
                    }
                }
            }
            else
            {
                // Leaving range or seeing an enemy resets the timer and allows a new conversation.
                conversationTimer = 0;
                played = false;
            }

            if (canSeeFriend)
            {
                if (friendDetectionSound.Length != 0 && !(UnityEngine.Time.time <= friendDetectionTimer))
                {
                    // A friend already in the list skips the whole detection step. Otherwise every
                    // Friend-tagged collider within friendLostDistance is listed at once, so a
                    // group is announced with one line rather than one per member.
                    bool alreadyListed = false;
                    for (int i = 0; i < detectedFriends.Count; i++)
                        if (friend == detectedFriends[i])
                            alreadyListed = true;
                    if (!alreadyListed)
                    {
                        UnityEngine.Collider[] hitColliders = UnityEngine.Physics.OverlapSphere(player.playerTransform.position, friendLostDistance);

                        foreach (var h in hitColliders)
                        {
                            if (h.CompareTag("Friend"))
                                detectedFriends.Add(h.transform);
                        }
                        // The line is held back during fades, the intro, fights and the first
                        // friendDetectionInterval seconds of the level, but the friends are still
                        // listed.
                        if (!GameStatus.fade && !LevelStatus.introIsPlaying && !LevelStatus.fight && !(UnityEngine.Time.timeSinceLevelLoad < friendDetectionInterval))
                                StartCoroutine(MaySpeak(friendDetectionSound, 0.3f));
                    }
                    // The cooldown restarts even when the friend was already listed, so the list
                    // is scanned at most once per interval.
                    friendDetectionTimer = UnityEngine.Time.time + friendDetectionInterval;
                }

                if (oldFriend != friend)
                {
                    cd = friend.root.GetComponent<CharacterDamage>();
                    oldFriend = friend;
                }

                // Seeing the friend cancels any running search and marks the friend as detected,
                // which arms the death check.
                friendSearchTimer = 0;
                friendSearchingTimer = 0;
                friendDetected = true;
            }
            else if (friendDetected)
            {
                // Once a detected friend is out of sight, a search line plays every
                // friendSearchInterval seconds until friendSearchingTime passes. With 30 and 40,
                // one line plays at 30 s and the search ends at 40 s.
                friendSearchTimer += UnityEngine.Time.deltaTime;
                friendSearchingTimer += UnityEngine.Time.deltaTime;

                if (friendSearchSound.Length != 0 && friendSearchTimer > friendSearchInterval)
                {
                    StartCoroutine(MaySpeak(friendSearchSound, 0.5f));
                    friendSearchTimer = 0;
                }

                if (friendSearchingTimer > friendSearchingTime)
                    friendDetected = false;
            }
        }

        if (player.weapons[player.currentWeapon].weapon != null)
        {
            // The ray starts at the weapon's sightTarget along its forward axis with no length
            // limit; only the first hit on layerMask counts.
            UnityEngine.Transform sightTarget = player.weapons[player.currentWeapon].weapon.sightTarget;

            UnityEngine.Vector3 direction = sightTarget.TransformDirection(UnityEngine.Vector3.forward);
            UnityEngine.Ray ray = new UnityEngine.Ray(sightTarget.position, direction);

            UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();

            bool downSights = player.fpsAnim != null ? (isAiming && (FPSCamera.downSight)) : (isAiming && (TPSCamera.downSight));

            // Is enemy in sight
            if (downSights && !canSeeEnemy && UnityEngine.Physics.Raycast(ray, out hit, UnityEngine.Mathf.Infinity, layerMask.value) && hit.transform.tag == "Enemy")
            {
                if (inSightSound.Length != 0 && !(UnityEngine.Time.time <= inSightTimer))
                {
                    StartCoroutine(MaySpeak(inSightSound, 0.3f));
                    inSightTimer = UnityEngine.Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * inSightInterval;
                }
            }

            // Shoot Enemy
            bool shoot = player.fpsAnim != null ? player.fpsAnim.shoot : player.tpsAnim.shoot;
            // Runs every frame the shoot flag is set. The hit object's root receives the message,
            // and DontRequireReceiver avoids an error when no script handles it.
            if (shoot && UnityEngine.Physics.Raycast(ray, out hit, UnityEngine.Mathf.Infinity, layerMask.value))
            {
                if (hit.transform.tag == "Enemy")
                {
                    // Shooting an enemy makes it currentEnemy, starts the engagement and alerts
                    // friends within seekRange.
                    currentEnemy = hit.transform;
                    wasDetected = true;
                    SendEnemy(currentEnemy);
                    hit.transform.root.SendMessage("OnFire", UnityEngine.SendMessageOptions.DontRequireReceiver);

                    if (shootSound.Length != 0 && !(UnityEngine.Time.time <= shootTimer))
                    {
                        StartCoroutine(MaySpeak(shootSound, 0.1f));
                        shootTimer = UnityEngine.Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * shootInterval;
                    }
                }
                else if (hit.transform.tag == "Friend")
                {
                    // Notify friend to react if attacked
                    hit.transform.root.SendMessage("DangerEnemy", player.playerTransform, UnityEngine.SendMessageOptions.DontRequireReceiver);

                    // Say that you shot a friend
                    if (friendlyShootSound.Length != 0 && !(UnityEngine.Time.time <= friendlyShootTimer))
                    {
                        StartCoroutine(MaySpeak(friendlyShootSound, 0.1f));
                        friendlyShootTimer = UnityEngine.Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * friendlyShootInterval;
                    }
                }
            }
        }

        // Enemy present
        if (canSeeEnemy)
        {
            // With an enemy in view the player stops idle waiting. In third person the head turns
            // to the enemy when looking at enemies is allowed and the player is not aiming, or
            // when auto aim is on.
            if (player.tpsAnim != null)
            {
                player.tpsAnim.stopWaiting = true;
                player.tpsAnim.lastFireTime = UnityEngine.Time.time;
                if (player.headLookControl != null)
                    player.headLookControl.targetTransform = (player.tpsCam.startThirdPerson && (player.tpsAnim.lookAtEnemies && !isAiming || autoAim)) ? enemy : originalHeadLookTarget;
            }
            else
                player.fpsAnim.stopWaiting = true;

            // Say there are enemies
            if (enemyDetectionSound.Length != 0 && !enemyDetected)
                StartCoroutine(MaySpeak(enemyDetectionSound, 0.5f));

            // Say enemy alert
            if (enemyTalkSound.Length != 0 && wasDetected && !(UnityEngine.Time.time <= enemyTalkTimer))
            {
                StartCoroutine(MaySpeak(enemyTalkSound, 0.5f));
                SendEnemy(enemy);
                enemyTalkTimer = UnityEngine.Time.time + UnityEngine.Random.Range(0.75f, 1.25f) * enemyTalkInterval;
            }

            enemySearchTimer = 0;
            enemySearchingTimer = 0;
            enemyDetected = true;
            wasDetected = true;
        }
        // Enemy lost
        else
        {
            // With no enemy in view, in third person the head may turn toward a visible friend
            // instead.
            if (player.tpsAnim != null)
            {
                player.tpsAnim.stopWaiting = false;
                if (player.headLookControl != null)
                    player.headLookControl.targetTransform = (player.tpsAnim.lookAtFriends && canSeeFriend && !isAiming && player.tpsCam.startThirdPerson) ? friend : originalHeadLookTarget;
            }
            else
                player.fpsAnim.stopWaiting = false;

            // The search continues only while an enemy is remembered. After enemySearchingTime the
            // engagement ends, which also stops the alert lines.
            if (enemy != null && wasDetected)
            {
                enemySearchTimer += UnityEngine.Time.deltaTime;
                enemySearchingTimer += UnityEngine.Time.deltaTime;

                if (enemySearchSound.Length != 0 && enemySearchTimer > enemySearchInterval)
                {
                    StartCoroutine(MaySpeak(enemySearchSound, 0.5f));
                    enemySearchTimer = 0;
                }

                if (enemySearchingTimer > enemySearchingTime)
                    wasDetected = false;
            }
        }
    }

    /// <summary>
    /// Sends SetEnemy to the root of every Friend-tagged collider inside seekRange on layerMask. A
    /// root with several such colliders gets the message once per collider, and a null enemy sends
    /// nothing.
    /// </summary>
    public virtual void SendEnemy(UnityEngine.Transform enemy)
    {
        UnityEngine.Collider[] hitColliders = UnityEngine.Physics.OverlapSphere(player.playerTransform.position, seekRange, layerMask);

        foreach (var h in hitColliders)
        {
            if (enemy != null && h.CompareTag("Friend"))
                h.transform.root.SendMessage("SetEnemy", enemy, UnityEngine.SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// index must lie within triggeredSound; the clip interrupts whatever is playing.
    /// </summary>
    public virtual void TriggeredSound(int index)
    {
        if (triggeredSound.Length != 0)
            StartCoroutine(IndexedSpeak(triggeredSound[index], 0));
    }

    /// <summary>
    /// Waits 1 second and is dropped if another line is playing by then.
    /// </summary>
    public virtual void NoKey()
    {
        StartCoroutine(MaySpeak(noKeySound, 1.0f));
    }

    /// <summary>
    /// Pickup lines use PrioritySpeak, so they stop any line in progress.
    /// </summary>
    public virtual void GetHealth()
    {
        StartCoroutine(PrioritySpeak(getHealthSound, 0.3f));
    }

    /// <summary>
    /// Uses a longer 1-second delay than the health and food lines.
    /// </summary>
    public virtual void GetLife()
    {
        StartCoroutine(PrioritySpeak(getLifeSound, 1.0f));
    }

    public virtual void GetFood()
    {
        StartCoroutine(PrioritySpeak(getFoodSound, 0.3f));
    }

    /// <summary>
    /// With k items found and at least k clips, plays clip k − 1 (the third item uses index 2).
    /// With more items than clips, or no clips, it falls back to a random clip, which does nothing
    /// for an empty array. The indexed branch needs itemsFound to be at least 1.
    /// </summary>
    public virtual void GetItem()
    {
        if (getItemSound.Length != 0 && getItemSound.Length >= GameStatus.itemsFound)
            StartCoroutine(IndexedSpeak(getItemSound[GameStatus.itemsFound - 1], 1.0f));
        else
            StartCoroutine(PrioritySpeak(getItemSound, 1.0f));
    }

    /// <summary>
    /// Low-priority speech that checks the shared playing flag only after the delay. Among lines
    /// requested together, the first to finish waiting plays and the others are dropped. Underwater
    /// the request is discarded and the flag cleared; otherwise playing stays set for the clip's
    /// length.
    /// </summary>
    public virtual IEnumerator MaySpeak(UnityEngine.AudioClip[] sound, float delay)
    {
        if (sound.Length == 0)
            yield break;

        if (player.underWater)
        {
            playing = false;
            yield break;
        }

        yield return new UnityEngine.WaitForSeconds(delay);

        if (playing == false)
        {
            playing = true;
            player.au.clip = sound[UnityEngine.Random.Range(0, sound.Length)];
            player.au.loop = false;
            player.au.volume = vol;
            player.au.Play();
            yield return new UnityEngine.WaitForSeconds(player.au.clip.length);
            playing = false;
        }
    }

    /// <summary>
    /// Like MaySpeak, but it always plays after its delay and stops whatever the AudioSource holds.
    /// </summary>
    public virtual IEnumerator PrioritySpeak(UnityEngine.AudioClip[] sound, float delay)
    {
        if (sound.Length == 0)
            yield break;

        if (player.underWater)
        {
            playing = false;
            yield break;
        }

        yield return new UnityEngine.WaitForSeconds(delay);

        playing = true;
        player.au.Stop();
        player.au.clip = sound[UnityEngine.Random.Range(0, sound.Length)];
        player.au.loop = false;
        player.au.volume = vol;
        player.au.Play();
        yield return new UnityEngine.WaitForSeconds(player.au.clip.length);
        playing = false;
    }

    /// <summary>
    /// Plays one given clip and interrupts the current one; a null clip does nothing. Used where
    /// the line must match an index rather than be picked at random.
    /// </summary>
    public virtual IEnumerator IndexedSpeak(UnityEngine.AudioClip sound, float delay)
    {
        if (sound == null)
            yield break;

        if (player.underWater)
        {
            playing = false;
            yield break;
        }

        yield return new UnityEngine.WaitForSeconds(delay);

        playing = true;
        player.au.Stop();
        player.au.clip = sound;
        player.au.loop = false;
        player.au.volume = vol;
        player.au.Play();
        yield return new UnityEngine.WaitForSeconds(player.au.clip.length);
        playing = false;
    }

    /// <summary>
    /// If numbered clips exist, first plays numberedSound[toWhom + 1] (toWhom 0 uses index 1) and
    /// waits for its length. It then plays the clip for commandNumber 1 to 5: move to, return,
    /// cease fire, fire at will and dismiss. Any other number adds nothing.
    /// </summary>
    public virtual IEnumerator SayCommand(int commandNumber, int toWhom)
    {
        if (commands.numberedSound.Length != 0)
        {
            StartCoroutine(IndexedSpeak(commands.numberedSound[toWhom + 1], 0));
            yield return new UnityEngine.WaitForSeconds(commands.numberedSound[toWhom + 1].length);
        }

        if (commandNumber == 1)
            StartCoroutine(IndexedSpeak(commands.moveToSound, 0));
        else if (commandNumber == 2)
            StartCoroutine(IndexedSpeak(commands.returnSound, 0));
        else if (commandNumber == 3)
            StartCoroutine(IndexedSpeak(commands.ceaseFireSound, 0));
        else if (commandNumber == 4)
            StartCoroutine(IndexedSpeak(commands.fireAtWillSound, 0));
        else if (commandNumber == 5)
            StartCoroutine(IndexedSpeak(commands.dismissSound, 0));
    }

    /// <summary>
    /// Waits 0.3 seconds plus one further yield, then plays commands.thereSound through
    /// IndexedSpeak, which interrupts anything playing.
    /// </summary>
    public virtual IEnumerator SayCommandWhere()
    {
        yield return new UnityEngine.WaitForSeconds(0.3f);
        yield return !playing;
        StartCoroutine(IndexedSpeak(commands.thereSound, 0));
    }

    /// <summary>
    /// Applies its checks cheapest first: presence, distance, view angle, then a linecast. The
    /// angle limit is thirdPersonMaxAngle from the player body outside first person, or 75% of the
    /// camera field of view from the camera in first person. Friends skip the angle check while the
    /// intro plays. The linecast's first hit on layerMask must be the target's own transform.
    /// </summary>
    public virtual bool CanSeeTarget(UnityEngine.Transform target, float distanceToTarget)
    {
        if (target == null || !target.gameObject.activeInHierarchy)
            return false;

        if (UnityEngine.Vector3.Distance(player.playerTransform.position, target.position) > distanceToTarget)
            return false;

        forwardTransform = !fpsView ? player.playerTransform : player.camTransform;

        if (!LevelStatus.introIsPlaying || !target.CompareTag("Friend"))
            if (UnityEngine.Vector3.Angle(forwardTransform.TransformDirection(UnityEngine.Vector3.forward), target.position - player.playerTransform.position) > (!fpsView ? player.gameStatus.autoAim.thirdPersonMaxAngle : cam.fieldOfView * 0.75f))
                return false;

        UnityEngine.RaycastHit hit = new UnityEngine.RaycastHit();
        return UnityEngine.Physics.Linecast(player.playerTransform.position, target.position, out hit, layerMask.value) && hit.transform == target;
    }

    /// <summary>
    /// Has two selection modes. With auto aim off, or when the current enemy is visible and farther
    /// than aimToClosestRange, it picks the visible enemy best aligned with the camera's forward.
    /// For enemies 10° and 40° off-axis, the dot products are 0.98 and 0.77, so the 10° one wins
    /// even if it is farther away. Otherwise it picks the nearest visible enemy by squared
    /// distance.
    /// </summary>
    public virtual UnityEngine.Transform FindClosestEnemy()
    {
        UnityEngine.GameObject[] gos = UnityEngine.GameObject.FindGameObjectsWithTag("Enemy");

        UnityEngine.Transform closest = null;
        float bestTargetScore = 0;
        float distanceSqr = UnityEngine.Mathf.Infinity;
        // Despite its name, this holds the player position, the origin of every enemy direction.
        UnityEngine.Vector3 directionToTarget = player.playerTransform.position;
        UnityEngine.Vector3 aimingDirection = player.camTransform.TransformDirection(UnityEngine.Vector3.forward);
        UnityEngine.Vector3 objectDirection = aimingDirection;
        // -10 is below any dot product of unit vectors (at least -1), so the first visible enemy
        // always replaces it.
        float dotProduct = -10.0f;

        foreach (UnityEngine.GameObject go in gos)
        {
            UnityEngine.Transform potentialTarget = go.transform;

            // The mode test reads only fields the loop does not change, so every enemy is judged
            // the same way.
            if (!player.gameStatus.autoAim.autoAiming || (enemy != null && enemyVisible && enemyDistance > LevelStatus.gameStatus.autoAim.aimToClosestRange))
            {
                UnityEngine.Vector3 directionToPotentialTarget = UnityEngine.Vector3.Normalize(potentialTarget.position - directionToTarget);
                float dotProductForPotentialTarget = UnityEngine.Vector3.Dot(directionToPotentialTarget, aimingDirection);
                if (dotProductForPotentialTarget <= dotProduct || !CanSeeTarget(potentialTarget, seekRange))
                    continue;

                closest = potentialTarget;
                dotProduct = dotProductForPotentialTarget;
                objectDirection = directionToPotentialTarget;
            }
            else
            {
                UnityEngine.Vector3 directionToPotentialTarget = potentialTarget.position - directionToTarget;
                float distanceSqrForPotentialTarget = directionToPotentialTarget.sqrMagnitude;
                if (distanceSqrForPotentialTarget >= distanceSqr || !CanSeeTarget(potentialTarget, seekRange))
                    continue;

                closest = potentialTarget;
                distanceSqr = distanceSqrForPotentialTarget;
                objectDirection = directionToPotentialTarget;
            }
        }

        // Sets enemyAngle against the player's forward. When no enemy qualifies, objectDirection
        // is still the camera forward, so the result is the angle between camera and body.
        enemyAngle = UnityEngine.Vector3.Angle(objectDirection, player.playerTransform.TransformDirection(UnityEngine.Vector3.forward));

        return closest;
    }

    /// <summary>
    /// Returns the nearest Friend-tagged object that passes CanSeeTarget within friendLostDistance,
    /// or null if none does.
    /// </summary>
    public virtual UnityEngine.GameObject FindClosestFriend()
    {
        UnityEngine.GameObject[] gos = UnityEngine.GameObject.FindGameObjectsWithTag("Friend");

        UnityEngine.GameObject closest = null;
        float distanceSqr = UnityEngine.Mathf.Infinity;
        UnityEngine.Vector3 directionToTarget = player.playerTransform.position;

        foreach (UnityEngine.GameObject go in gos)
        {
            UnityEngine.Vector3 directionToPotentialTarget = go.transform.position - directionToTarget;
            float distanceSqrForPotentialTarget = directionToPotentialTarget.sqrMagnitude;
            if (distanceSqrForPotentialTarget >= distanceSqr || !CanSeeTarget(go.transform, friendLostDistance))
                continue;

            closest = go;
            distanceSqr = distanceSqrForPotentialTarget;
        }

        return closest;
    }
}

/*
 * Drives a third-person player each frame: it turns mouse, gamepad, touch-joystick and gyroscope
 * input into a yaw and pitch, builds a camera rotation from them, derives a move direction for the
 * CharacterMotor, and blends the weights of the Animation component's standing, crouching, aiming,
 * firing, jumping, ladder and idle states. Start caches components from the Player and registers
 * extra clips under indexed names and layers, which Update and the coroutines later look up by
 * those names. State is shared with other scripts through public flags such as aim, shoot and
 * reloading, the static busy, and statics on PlayerSpeech, TPSCamera, GameStatus and LevelStatus.
 * The coroutines Reloading, WeaponChanged, DeactivateBomb, PlayDamageAnim and MovePlayer set flags
 * while they run and clear them when done; Update reads those flags to block input and fade
 * weights. IsDead returns the control state to neutral and runs from Start and from every later
 * enable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
[AddComponentMenu("Shooter Engine/Player/TPS Animation")]
public class TPSAnimation : MonoBehaviour
{
    /// <summary>
    /// Movement settings and runtime state: walk and run multipliers, stamina timers, the rest
    /// sound and the touch joysticks, which Update reads and writes each frame.
    /// </summary>
    public TPSMovement tpsMovement = new TPSMovement();

    /// <summary>
    /// Seconds after lastFireTime after which Update drops aim while the third-person player moves
    /// with no enemy in view; zero or less turns this off.
    /// </summary>
    public float aimTime;

    public bool lookAtFriends;

    public bool lookAtEnemies = true;

    /// <summary>
    /// Bone passed to AddMixingTransform for the reload, weapon-change and deactivate clips, so
    /// those clips drive only this bone and its children while the legs keep their own animation.
    /// </summary>
    public Transform spine;

    /// <summary>
    /// One entry per weapon slot, indexed by player.currentWeapon. Start registers its clips under
    /// names ending in the slot index, and Update walks every index of player.weapons into this
    /// array, so it needs at least that many entries.
    /// </summary>
    public TPSAnims[] tpsAnims = new TPSAnims[1];

    /// <summary>
    /// When set, Update lowers the weight of the state named LocomotionSystem by the summed weights
    /// of the current weapon's no-locomotion clips.
    /// </summary>
    public bool noLocomotionOnStops;

    /// <summary>
    /// Registered in Start as deactivateUpperBody on layer 2 and played by DeactivateBomb.
    /// </summary>
    public AnimationClip deactivateAnimation;

    /// <summary>
    /// Put on layer 1 with ClampForever; Update sets its playback speed from the controller's
    /// vertical velocity while climbing.
    /// </summary>
    public AnimationClip ladderClimbAnimation;

    /// <summary>
    /// Impact, heavy impact and death clip sets per direction; Start empties a set's front array
    /// when any of its other three directions has no clips, and the front array then decides
    /// whether the set is used.
    /// </summary>
    public AnimalDamage tpsDamage = new AnimalDamage();

    public TPSJumping tpsJumping = new TPSJumping();

    public TPSIdle tpsIdle = new TPSIdle();

    public FPSLeftHand tpsLeftHand = new FPSLeftHand();

    /// <summary>
    /// Controller height while crouched; Crouch also moves the controller center so the capsule
    /// bottom stays in place.
    /// </summary>
    public float crouchedControllerHeight = 0.9f;

    /// <summary>
    /// Target local Y of the player object while crouched, reached smoothly by the SmoothDamp at
    /// the end of Update.
    /// </summary>
    public float crouchedPlayerObjectY = 0.8f;

    /// <summary>
    /// Static, so shared by every instance of this component; recomputed at the top of each Update
    /// and cleared by IsDead. True while any action that blocks facing, aiming and firing is in
    /// progress.
    /// </summary>
    [NonSerialized]
    public static bool busy;

    /// <summary>
    /// Accumulated yaw in degrees, fed by mouse, stick, gyro, follow camera and fight camera;
    /// seeded from the body rotation so the first frame doesn't snap.
    /// </summary>
    [HideInInspector]
    public float inputX;

    /// <summary>
    /// Accumulated pitch in degrees; outside the full-VR and headset gyro path it is clamped to the
    /// camera's yMinLimit and yMaxLimit each frame.
    /// </summary>
    [HideInInspector]
    public float inputY;

    /// <summary>
    /// x and y are extra yaw and pitch offsets on the camera rotation that Update decays toward
    /// zero each frame.
    /// </summary>
    [HideInInspector]
    public float x;

    [HideInInspector]
    public float y;

    /// <summary>
    /// enemyOld, enemyInputX and enemyIncrement track how far the yaw toward the current enemy has
    /// moved since the fight camera locked on, so only the change per frame is applied.
    /// </summary>
    [HideInInspector]
    public float enemyOld;

    [HideInInspector]
    public float enemyInputX;

    [HideInInspector]
    public float enemyIncrement;

    /// <summary>
    /// Time of the last aim start or shot; the aimTime auto-drop is measured from it.
    /// </summary>
    [HideInInspector]
    public float lastFireTime;

    [HideInInspector]
    public Gyroscope gyro;

    /// <summary>
    /// Yaw taken from the body when the gyro is attached; used as the base in full-VR gyro mode
    /// without finger rotation.
    /// </summary>
    [HideInInspector]
    public Quaternion cameraBase = Quaternion.identity;

    /// <summary>
    /// Inverse of baseOrientation times inverse of calibration, put in front of the filtered
    /// attitude so the attach-time pose counts as neutral.
    /// </summary>
    [HideInInspector]
    public Quaternion referenceRotation = Quaternion.identity;

    /// <summary>
    /// Target camera rotation computed fresh each frame before inertia and offsets are applied.
    /// </summary>
    [HideInInspector]
    public Quaternion gyroRotation = Quaternion.identity;

    /// <summary>
    /// Final camera rotation used to turn stick input into world movement and to set body yaw.
    /// </summary>
    [HideInInspector]
    public Quaternion camRotation = Quaternion.identity;

    /// <summary>
    /// Toggled by Run; Start sets it to the opposite of tpsMovement.defaultIsWalk.
    /// </summary>
    [HideInInspector]
    public bool run;

    [HideInInspector]
    public bool crouch;

    [HideInInspector]
    public bool aim;

    [HideInInspector]
    public bool shoot;

    /// <summary>
    /// Set by GunIsEmpty and cleared when a reload finishes or a weapon change ends outside a
    /// deactivate.
    /// </summary>
    [HideInInspector]
    public bool gunIsEmpty;

    /// <summary>
    /// While true, each Update stops any idle animation and restarts the idle timer.
    /// </summary>
    [HideInInspector]
    public bool stopWaiting;

    /// <summary>
    /// True while an idle clip is playing; StopIdle clears it.
    /// </summary>
    [HideInInspector]
    public bool waiting;

    /// <summary>
    /// reloading, weaponChanged and deactivate are each owned by the coroutine of the same purpose,
    /// which sets the flag on entry and clears it on exit; all three feed busy.
    /// </summary>
    [HideInInspector]
    public bool reloading;

    [HideInInspector]
    public bool weaponChanged;

    [HideInInspector]
    public bool deactivate;

    /// <summary>
    /// Set by PlayDamageAnim on death or on impact with stopOnImpact; removes movement control
    /// through cm.canControl.
    /// </summary>
    [HideInInspector]
    public bool cantControl;

    /// <summary>
    /// Remembers that down-sight view was left because the aim target was lost or aim was
    /// cancelled, so it can be restored once the target is aimed at again.
    /// </summary>
    [HideInInspector]
    public bool inSight;

    private Transform t;

    private Animation a;

    private AudioSource au;

    private CharacterController controller;

    private CharacterMotor cm;

    private Player player;

    private TPSCamera tpsCam;

    private FadeGUITexture crosshair;

    private AimWeapons[] aimWeapons;

    private LegAnimator la;

    private ArmIK armIK;

    private HeadLook headLook;

    private HeadLookController headLookControl;

    /// <summary>
    /// The HeadLook rotationMultiplier captured in Start, restored when the player is not shooting,
    /// not busy and not in third person.
    /// </summary>
    private float headLookRotation;

    private bool iCadeFire;

    private bool iCadeFireDown;

    /// <summary>
    /// The TopLadder trigger object reached last; OffLadder sends ToggleTop to it.
    /// </summary>
    private GameObject ladderTop;

    /// <summary>
    /// Runs from 1 on the ground to 0 while jumping, falling past the threshold, climbing, sliding
    /// or playing a damage clip; it scales every locomotion group weight.
    /// </summary>
    private float groundedWeight = 1f;

    private float crouchWeight;

    private float aimWeight;

    private float fireWeight;

    /// <summary>
    /// Kept between frames: the follow camera aims at the direction computed in the previous frame.
    /// </summary>
    private Vector3 directionVector = Vector3.zero;

    private Quaternion lookRot = Quaternion.identity;

    /// <summary>
    /// Keeps the follow camera turning after sideways input stops, until mouse input, aiming or a
    /// forward-only push cancels it.
    /// </summary>
    private bool unfinished;

    /// <summary>
    /// Set while MovePlayer or DeactivateBomb controls the body; input-driven movement is skipped
    /// while it is true.
    /// </summary>
    private bool moved;

    /// <summary>
    /// This component's own grounded state, compared with the motor's each frame to detect takeoff
    /// and landing.
    /// </summary>
    private bool grounded = true;

    private bool sliding;

    /// <summary>
    /// True when the player may start climbing again on touching a Ladder trigger.
    /// </summary>
    private bool offLadder = true;

    /// <summary>
    /// Armed by a second fire press while aiming; firing requires it.
    /// </summary>
    private bool readyToFire;

    /// <summary>
    /// Standing controller height and standing player-object Y captured in Start, restored when
    /// leaving a crouch.
    /// </summary>
    private float currControllerHeight;

    private float currPlayerObjectY;

    /// <summary>
    /// Target local Y for the player object, with its SmoothDamp velocity in the next field.
    /// </summary>
    private float playerObjectPos;

    private float playerObjectVelocity;

    /// <summary>
    /// Audio volume captured in Start and reapplied whenever a clip is restarted or cleared.
    /// </summary>
    private float vol;

    private Quaternion calibration = Quaternion.identity;

    private Quaternion baseOrientation = Quaternion.Euler(90f, 0f, 0f);

    private Quaternion gyroFiltered = Quaternion.identity;

    /// <summary>
    /// Must run before Update, which indexes states by the names registered here.
    /// </summary>
    public virtual void Start()
    {
        // These come from the Player component on the same object, so its fields must be set
        // before this runs.
        t = transform;
        a = GetComponent<Animation>();
        player = GetComponent<Player>();
        au = player.au;
        cm = player.cm;
        tpsCam = player.tpsCam;
        controller = player.controller;
        headLookControl = player.headLookControl;
        aimWeapons = GetComponentsInChildren<AimWeapons>(true);
        la = GetComponent<LegAnimator>();
        armIK = GetComponent<ArmIK>();
        headLook = GetComponent<HeadLook>();
        if (headLook != null)
        {
            headLookRotation = headLook.rotationMultiplier;
        }
        if (player.playerGUI.crosshairGUI != null)
        {
            crosshair = player.playerGUI.crosshairGUI.gameObject.GetComponent<FadeGUITexture>();
        }
        // Seeding yaw and pitch from the current rotation keeps the camera from jumping on the
        // first frame.
        inputX = t.localRotation.eulerAngles.y;
        inputY = t.localRotation.eulerAngles.x;
        // currWalkMultiplier keeps the configured walking value; when running is the default,
        // walkMultiplier starts at 1 and Update switches between the two.
        run = !tpsMovement.defaultIsWalk;
        tpsMovement.currWalkMultiplier = tpsMovement.walkMultiplier;
        if (!tpsMovement.defaultIsWalk)
        {
            tpsMovement.walkMultiplier = 1f;
        }
        // Base jump height kept so landing can restore it after a SuperJump raised it.
        tpsJumping.currJumpHeight = cm.jumping.baseHeight;
        // Standing sizes captured before any crouch changes them.
        currControllerHeight = controller.height;
        currPlayerObjectY = player.playerTransform.localPosition.y;
        playerObjectPos = currPlayerObjectY;
        vol = au.volume;
        if (GameStatus.useGyro || GameStatus.headsetMode)
        {
            AttachGyro(true);
        }
        // A slot with no weapon object but marked hasWeapon starts in aim.
        if (player.weapons[player.currentWeapon].weapon == null && player.weapons[player.currentWeapon].hasWeapon)
        {
            aim = true;
        }
        // Each slot's clips are added as copies named reload0, creload0, changeWeapon0 and so on,
        // on layer 3 above the layer-2 deactivate and idle clips, and mixed only from the spine
        // down.
        for (int i = 0; i < tpsAnims.Length; i++)
        {
            SetupAnimation(tpsAnims[i].reloadAnim, "reload" + i, 3, spine);
            SetupAnimation(tpsAnims[i].crouchReloadAnim, "creload" + i, 3, spine);
            SetupAnimation(tpsAnims[i].changeWeaponAnim, "changeWeapon" + i, 3, spine);
            SetupAnimation(tpsAnims[i].crouchChangeWeapon, "cchangeWeapon" + i, 3, spine);
        }
        SetupAnimation(deactivateAnimation, "deactivateUpperBody", 2, spine);
        // Layer 1 lets the climb clip override the base locomotion layer.
        if (ladderClimbAnimation != null)
        {
            a[ladderClimbAnimation.name].wrapMode = WrapMode.ClampForever;
            a[ladderClimbAnimation.name].layer = 1;
        }
        // A direction set is kept only when back, left and right all have clips; otherwise the
        // front array is emptied, and later code treats an empty front as the whole set being
        // absent.
        if (tpsDamage.impactBack.Length == 0 || tpsDamage.impactLeft.Length == 0 || tpsDamage.impactRight.Length == 0)
        {
            tpsDamage.impactFront = new AnimationClip[0];
        }
        if (tpsDamage.impactHeavyBack.Length == 0 || tpsDamage.impactHeavyLeft.Length == 0 || tpsDamage.impactHeavyRight.Length == 0)
        {
            tpsDamage.impactHeavyFront = new AnimationClip[0];
        }
        if (tpsDamage.deathBack.Length == 0 || tpsDamage.deathLeft.Length == 0 || tpsDamage.deathRight.Length == 0)
        {
            tpsDamage.deathFront = new AnimationClip[0];
        }
        // Damage sets go on layer 100 with WrapMode.Once so they sit above every other clip.
        if (tpsDamage.impactFront.Length != 0)
        {
            SetupAnimations(tpsDamage.impactFront, false);
            SetupAnimations(tpsDamage.impactBack, false);
            SetupAnimations(tpsDamage.impactLeft, false);
            SetupAnimations(tpsDamage.impactRight, false);
        }
        if (tpsDamage.impactHeavyFront.Length != 0)
        {
            SetupAnimations(tpsDamage.impactHeavyFront, false);
            SetupAnimations(tpsDamage.impactHeavyBack, false);
            SetupAnimations(tpsDamage.impactHeavyLeft, false);
            SetupAnimations(tpsDamage.impactHeavyRight, false);
        }
        if (tpsDamage.deathFront.Length != 0)
        {
            SetupAnimations(tpsDamage.deathFront, false);
            SetupAnimations(tpsDamage.deathBack, false);
            SetupAnimations(tpsDamage.deathLeft, false);
            SetupAnimations(tpsDamage.deathRight, false);
        }
        // Without a jumping clip doJumping stays false and Update skips all jump, fall and landing
        // handling.
        if (tpsJumping.jumpingAnimation != null)
        {
            a[tpsJumping.jumpingAnimation.name].wrapMode = WrapMode.Once;
            a[tpsJumping.jumpingAnimation.name].layer = 1;
            tpsJumping.doJumping = true;
        }
        // With idleAnimSpine, each idle clip is copied as idleAnimationN on layer 2 and masked to
        // that bone; without it the original clip plays on layer 1 over the whole body. Update
        // picks the state name the same way.
        if (tpsIdle.idleAnimations.Length != 0)
        {
            for (int i = 0; i < tpsIdle.idleAnimations.Length; i++)
            {
                if (tpsIdle.idleAnimSpine != null)
                {
                    SetupAnimation(tpsIdle.idleAnimations[i], "idleAnimation" + i, 2, tpsIdle.idleAnimSpine);
                }
                else
                {
                    a[tpsIdle.idleAnimations[i].name].layer = 1;
                }
            }
            tpsIdle.doWaiting = true;
        }
        // Resets control state; Start needs this because OnEnable skips it before t is set.
        IsDead();
        // The legs system is started automatically instead of the Animation component playing its
        // default clip.
        a.playAutomatically = false;
        la.startAutomatically = true;
    }

    /// <summary>
    /// Adds the clip under newName so one clip can exist as several states; with animSpine set,
    /// only that bone and its children are animated. A null clip adds nothing, so later lookups by
    /// that name return null, which Reloading tests for.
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
            a[newName].wrapMode = WrapMode.ClampForever;
            a[newName].layer = animLayer;
        }
    }

    /// <summary>
    /// Sets existing states named after each clip to play once on layer 100, additive when asked;
    /// the clips must already be states of the Animation component, as a missing name gives a null
    /// state.
    /// </summary>
    public virtual void SetupAnimations(AnimationClip[] damageAnimations, bool additive)
    {
        foreach (AnimationClip animationClip in damageAnimations)
        {
            a[animationClip.name].wrapMode = WrapMode.Once;
            if (additive)
            {
                a[animationClip.name].blendMode = AnimationBlendMode.Additive;
            }
            a[animationClip.name].layer = 100;
        }
    }

    /// <summary>
    /// Before Start runs t is null, so the first enable leaves the reset to Start; every enable
    /// stops idle and restarts its timer.
    /// </summary>
    public void OnEnable()
    {
        if (t != null)
        {
            IsDead();
        }
        StopIdle();
    }

    public virtual void Update()
    {
        // Skipped while the game is paused or a frame has no time step.
        if (Time.deltaTime == 0 || Time.timeScale == 0)
        {
            return;
        }
        // Motor control needs the player alive, not stunned, and either the GUI shown or a
        // scripted move running.
        cm.canControl = player.playerHealth.hitPoints > 0 && !cantControl && (!LevelStatus.pauseMenu.hideGUI || moved);
        busy = cm.ladderClimbing || sliding || reloading || weaponChanged || deactivate || tpsDamage.noRepeat || LevelStatus.pauseMenu.hideGUI && !moved || LevelStatus.pauseMenu.showDestination;

        Vector2 leftPad = Vector2.zero;
        Vector2 rightPad = Vector2.zero;
        // While any finger touches the screen, look and move values come from the on-screen
        // joysticks, or zero without them; otherwise mouse axes and two gamepad stick axes are
        // summed, each scaled by its multiplier.
        float mouseX = Input.touchCount != 0 ? (tpsCam.cameraJoystick != null ? tpsCam.cameraJoystick.position.x : 0) : Input.GetAxis("Mouse X") * LevelStatus.gameStatus.mouseMultiplier + (Input.GetAxis("Horizontal3") + Input.GetAxis("Horizontal4") + rightPad.x) * LevelStatus.gameStatus.gamepadMultiplier;
        float mouseY = Input.touchCount != 0 ? (tpsCam.cameraJoystick != null ? tpsCam.cameraJoystick.position.y : 0) : Input.GetAxis("Mouse Y") * LevelStatus.gameStatus.mouseMultiplier + (Input.GetAxis("Vertical3") + Input.GetAxis("Vertical4") + rightPad.y) * LevelStatus.gameStatus.gamepadMultiplier;
        float horizontal = Input.touchCount != 0 ? (tpsMovement.movementJoystick != null ? tpsMovement.movementJoystick.position.x : 0) : Input.GetAxis("Horizontal") + Input.GetAxis("Horizontal2") + leftPad.x;
        float vertical = Input.touchCount != 0 ? (tpsMovement.movementJoystick != null ? tpsMovement.movementJoystick.position.y : 0) : Input.GetAxis("Vertical") + Input.GetAxis("Vertical2") + leftPad.y;
        // With the GUI hidden, look input does not change yaw or pitch.
        if (!LevelStatus.pauseMenu.hideGUI)
        {
            inputX += mouseX * tpsCam.fovMultiplier * GameStatus.mouseSensitivityX;
            inputY -= mouseY * tpsCam.fovMultiplier * GameStatus.mouseSensitivityY;
        }
        // Follow camera: while free in third person, pushing sideways past 0.25 turns yaw toward
        // last frame's move direction at followSpeed, and unfinished keeps the turn going after
        // the push ends.
        if (GameStatus.followCamera && !GameStatus.useGyro)
        {
            if (directionVector != Vector3.zero)
            {
                lookRot = Quaternion.LookRotation(directionVector, Vector3.up);
            }
            bool freeFollow = !PlayerSpeech.autoAim && !aim && !busy && tpsCam.startThirdPerson && !TPSCamera.downSight;
            bool sidewaysFollow = freeFollow && Mathf.Abs(horizontal) > 0.25f;
            if (sidewaysFollow)
            {
                unfinished = true;
            }
            if (!freeFollow || Mathf.Abs(mouseX) > 0 || (!(Mathf.Abs(horizontal) >= 0.25f) && vertical != 0f))
            {
                unfinished = false;
            }
            if (sidewaysFollow || unfinished)
            {
                inputX = Mathf.LerpAngle(inputX, lookRot.eulerAngles.y, Time.deltaTime * tpsCam.followSpeed);
            }
        }
        // While fighting, on a new enemy the yaw to it is stored as a reference; each frame after
        // that, the gap between that reference and the current yaw to the enemy is measured and
        // only its change since the last frame is subtracted from inputX, so mouse input still
        // adds on top. Example: reference 90, enemy now at 80, gap 10, last frame 6: inputX drops
        // by 4.
        if (PlayerSpeech.fightOn)
        {
            if (PlayerSpeech.enemy != null)
            {
                if (PlayerSpeech.enemy != PlayerSpeech.currEnemy)
                {
                    PlayerSpeech.currEnemy = PlayerSpeech.enemy;
                    PlayerSpeech.fightCamDir = PlayerSpeech.enemy.root.position - player.camTransform.position;
                    PlayerSpeech.fightCamDir.y = 0f;
                    PlayerSpeech.fightCamRot = Quaternion.LookRotation(PlayerSpeech.fightCamDir, Vector3.up);
                    enemyOld = 0f;
                    enemyInputX = 0f;
                }
                if (PlayerSpeech.currEnemy == PlayerSpeech.enemy)
                {
                    PlayerSpeech.fightCamNewDir = PlayerSpeech.enemy.root.position - player.camTransform.position;
                    PlayerSpeech.fightCamNewDir.y = 0f;
                    PlayerSpeech.fightCamNewRot = Quaternion.LookRotation(PlayerSpeech.fightCamNewDir, Vector3.up);
                    enemyOld = enemyInputX;
                    enemyInputX = PlayerSpeech.fightCamRot.eulerAngles.y - PlayerSpeech.fightCamNewRot.eulerAngles.y;
                    enemyIncrement = enemyInputX - enemyOld;
                    inputX -= enemyIncrement;
                }
            }
            else
            {
                PlayerSpeech.currEnemy = null;
                enemyOld = 0f;
                enemyInputX = 0f;
            }
        }
        else
        {
            PlayerSpeech.currEnemy = null;
            enemyOld = 0f;
            enemyInputX = 0f;
        }
        // Full-VR and headset modes read the attitude, smoothed by Slerp when gyroSmoothing is not
        // 1, rebase it by referenceRotation and convert its handedness. Headset mode adds stick
        // yaw; finger rotation adds stick yaw before and stick pitch after; otherwise the
        // attach-time cameraBase replaces stick yaw.
        if (GameStatus.useGyro && GameStatus.fullVR || GameStatus.headsetMode)
        {
            Quaternion pitchRotation = Quaternion.Euler(inputY, 0f, 0f);
            Quaternion yawRotation = Quaternion.Euler(0f, inputX, 0f);
            gyroFiltered = GameStatus.gyroSmoothing != 1f ? Quaternion.Slerp(gyroFiltered, gyro.attitude, GameStatus.gyroSmoothing) : gyro.attitude;
            if (GameStatus.headsetMode)
            {
                gyroRotation = yawRotation * ConvertRotation(referenceRotation * gyroFiltered);
            }
            else if (GameStatus.fingerRotation)
            {
                gyroRotation = yawRotation * ConvertRotation(referenceRotation * gyroFiltered) * pitchRotation;
            }
            else
            {
                gyroRotation = cameraBase * ConvertRotation(referenceRotation * gyroFiltered);
            }
        }
        else
        {
            // In other modes the gyro's rotation rate is added to yaw and pitch like extra mouse
            // input, and pitch is clamped before building the rotation.
            if (GameStatus.useGyro)
            {
                inputX -= gyro.rotationRateUnbiased.y * GameStatus.gyroSensitivity;
                inputY -= gyro.rotationRateUnbiased.x * GameStatus.gyroSensitivity;
            }
            inputY = ClampAngle(inputY, tpsCam.yMinLimit, tpsCam.yMaxLimit);
            gyroRotation = Quaternion.Euler(inputY, inputX, 0f);
        }
        // The offsets decay at a quarter of maxInertialSpeed per second; with inertia they are
        // folded into the target before the slerp, otherwise applied straight onto it.
        x = Mathf.Lerp(x, 0f, Time.deltaTime * tpsCam.maxInertialSpeed * 0.25f);
        y = Mathf.Lerp(y, 0f, Time.deltaTime * tpsCam.maxInertialSpeed * 0.25f);
        if (tpsCam.inertia)
        {
            gyroRotation *= Quaternion.Euler(y, x, 0f);
            camRotation = Quaternion.Slerp(camRotation, gyroRotation, Time.deltaTime * tpsCam.maxInertialSpeed);
        }
        else
        {
            camRotation = gyroRotation * Quaternion.Euler(y, x, 0f);
        }
        // Input-driven movement runs unless a scripted move is in progress or a damage clip is
        // playing.
        if (!moved && !tpsDamage.noRepeat)
        {
            directionVector = Vector3.zero;
            // When the body faces with the camera (aiming and not busy, first person, or down
            // sight), input is body-local on the XZ plane, or straight up for ladders. Otherwise
            // it stays in a camera-plane XY form rotated below, with ladder input along -z.
            if (PlayerSpeech.autoAim ? (!tpsCam.startThirdPerson || TPSCamera.downSight) : (aim && !busy || !tpsCam.startThirdPerson || TPSCamera.downSight))
            {
                directionVector = cm.ladderClimbing ? new Vector3(0f, vertical, 0f) : new Vector3(horizontal, 0f, vertical);
            }
            else
            {
                directionVector = cm.ladderClimbing ? new Vector3(0f, 0f, -vertical) : new Vector3(horizontal, vertical, 0f);
            }
            // Normalizes, then scales by the square of the magnitude clamped to 1, giving finer
            // control near the stick center: a push of 0.5 moves at 0.25, and a full diagonal of
            // length 1.41 is limited to 1.
            if (directionVector != Vector3.zero)
            {
                float inputMagnitude = directionVector.magnitude;
                directionVector /= inputMagnitude;
                inputMagnitude = Mathf.Min(1f, inputMagnitude);
                inputMagnitude *= inputMagnitude;
                directionVector *= inputMagnitude;
            }
            // The camera-plane vector is turned by the camera or enemy rotation, then rotated so
            // the camera's back vector maps onto the body's up, laying the view plane on the
            // ground so pushing up moves away from the camera even when it pitches.
            if (PlayerSpeech.autoAim ? (tpsCam.startThirdPerson && !TPSCamera.downSight) : ((!aim || busy) && tpsCam.startThirdPerson && !TPSCamera.downSight))
            {
                directionVector = (!PlayerSpeech.fightOn ? camRotation : PlayerSpeech.enemyRotation) * directionVector;
                Quaternion cameraToGround = Quaternion.FromToRotation((!PlayerSpeech.fightOn ? camRotation : PlayerSpeech.enemyRotation) * -Vector3.forward, t.up);
                directionVector = cameraToGround * directionVector;
            }
            // A walk request is shift held or run off; when it differs from defaultIsWalk the
            // walking multiplier applies. Otherwise speed is full unless hunger damage is on,
            // which brings in the stamina rules below.
            if ((Input.GetKey("left shift") || Input.GetKey("right shift") || !run) != tpsMovement.defaultIsWalk)
            {
                tpsMovement.walkMultiplier = tpsMovement.currWalkMultiplier;
            }
            else if (!player.playerHealth.hungerDamage)
            {
                tpsMovement.walkMultiplier = 1f;
            }
            else if (player.playerSpeech.wasDetected && !(player.playerHealth.foodFraction <= 0.2f))
            {
                tpsMovement.walkMultiplier = 1f;
                if (au.isPlaying && tpsMovement.restSound != null && au.clip == tpsMovement.restSound)
                {
                    au.clip = null;
                    au.volume = vol;
                    au.Stop();
                }
            }
            else if (tpsMovement.walkMultiplier == tpsMovement.currWalkMultiplier || directionVector == Vector3.zero)
            {
                if (Time.time - tpsMovement.lastRestTime > tpsMovement.minRestTime / Mathf.Clamp(player.playerHealth.foodFraction, 0.25f, 1f))
                {
                    tpsMovement.lastRunTime = Time.time;
                    tpsMovement.walkMultiplier = 1f;
                }
                // The rest sound plays only while still walking with food left, and pauses in
                // third person outside down sight, during speech or under water; once running
                // resumes or food runs out it is stopped and cleared.
                if (tpsMovement.restSound != null && au.clip == tpsMovement.restSound)
                {
                    if (tpsMovement.walkMultiplier != 1f && !(player.playerHealth.foodAmount <= 0))
                    {
                        if (tpsCam.startThirdPerson && !TPSCamera.downSight || PlayerSpeech.playing || player.underWater)
                        {
                            au.Pause();
                        }
                        else if (!au.isPlaying && !PlayerSpeech.playing && !player.underWater)
                        {
                            au.volume = vol;
                            au.Play();
                        }
                    }
                    else if (au.isPlaying)
                    {
                        au.clip = null;
                        au.volume = vol;
                        au.Stop();
                    }
                }
            }
            else if (!(player.playerHealth.foodFraction >= 0.9f) && !(Time.time - tpsMovement.lastRunTime <= player.playerHealth.foodFraction * tpsMovement.maxRunTime))
            {
                tpsMovement.lastRestTime = Time.time;
                tpsMovement.walkMultiplier = tpsMovement.currWalkMultiplier;
                if (tpsMovement.restSound != null && !au.isPlaying && !(player.playerHealth.foodAmount <= 0))
                {
                    au.clip = tpsMovement.restSound;
                }
            }
            // Multipliers stack, with crouch taking the place of the aim multiplier: walk 0.5, aim
            // 0.6 and water 0.5 give 0.15.
            directionVector *= tpsMovement.walkMultiplier;
            if (crouch)
            {
                directionVector *= tpsMovement.crouchMultiplier;
            }
            else if (aim || reloading || weaponChanged)
            {
                directionVector *= tpsMovement.aimMultiplier;
            }
            if (player.waterScript != null && player.waterScript.waterDepth > tpsMovement.depthToReduceSpeed || player.underWater)
            {
                directionVector *= tpsMovement.waterMultiplier;
            }
            // Health halves speed no earlier than half health: 0.5 health gives 1, 0.25 gives 0.5,
            // never below minHealthMultiplier.
            if (player.playerHealth.healthAffectsSpeed)
            {
                directionVector *= Mathf.Clamp(player.playerHealth.healthFraction * 2f, tpsMovement.minHealthMultiplier, 1f);
            }
            // Input is divided by the time scale, e.g. doubled at 0.5.
            if (Time.timeScale != 1f)
            {
                directionVector /= Time.timeScale;
            }
            // Body-facing mode: input is rotated by the body rotation, except under auto-aim in
            // third person, and body yaw eases toward the camera or enemy yaw at a quarter of
            // maxInertialSpeed while aiming and three quarters otherwise.
            if (aim && !busy || (!tpsCam.startThirdPerson || TPSCamera.downSight))
            {
                cm.inputMoveDirection = PlayerSpeech.autoAim && tpsCam.startThirdPerson && !TPSCamera.downSight ? directionVector : t.rotation * directionVector;
                float bodyYaw = Mathf.LerpAngle(t.localRotation.eulerAngles.y, PlayerSpeech.autoAim && tpsCam.startThirdPerson && !TPSCamera.downSight ? PlayerSpeech.enemyRotation.eulerAngles.y : camRotation.eulerAngles.y, aim && !busy ? Time.deltaTime * tpsCam.maxInertialSpeed * 0.25f : Time.deltaTime * tpsCam.maxInertialSpeed * 0.75f);
                Quaternion localRotation = t.localRotation;
                Vector3 eulerAngles = localRotation.eulerAngles;
                eulerAngles.y = bodyYaw;
                localRotation.eulerAngles = eulerAngles;
                t.localRotation = localRotation;
            }
            else
            {
                // Free mode: input is already in world space and the body turns toward it, except
                // on ladders where OnTriggerStay sets facing.
                cm.inputMoveDirection = directionVector;
                if (!cm.ladderClimbing)
                {
                    UpdateFacingDirection(directionVector);
                }
            }
        }
        // Sent once movement input is set, so receivers on this object and its children see this
        // frame's values.
        BroadcastMessage("Update2", SendMessageOptions.DontRequireReceiver);
        int i = 0;
        // Clamped vertical velocity sets the climb clip's speed, so it plays backward while
        // descending and holds when still.
        if (ladderClimbAnimation != null && cm.ladderClimbing)
        {
            a.CrossFade(ladderClimbAnimation.name, 0.2f);
            a[ladderClimbAnimation.name].speed = Mathf.Clamp(controller.velocity.y, -1f, 1f);
        }
        else if (ladderClimbAnimation != null)
        {
            a.Stop(ladderClimbAnimation.name);
        }
        if (tpsJumping.doJumping)
        {
            // Jump joystick double tap: released while aiming leaves aim and down sight; held
            // while not aiming jumps once, until taps reset and canJump is rearmed.
            if (tpsMovement.jumpJoystick != null)
            {
                if (aim && tpsMovement.jumpJoystick.tapCount == 2 && !tpsMovement.jumpJoystick.IsFingerDown())
                {
                    if (TPSCamera.downSight)
                    {
                        TPSCamera.downSight = false;
                        inSight = true;
                    }
                    aim = false;
                }
                else if (!aim && tpsJumping.canJump && tpsMovement.jumpJoystick.tapCount == 2 && tpsMovement.jumpJoystick.IsFingerDown())
                {
                    Jump();
                    tpsJumping.canJump = false;
                }
                if (tpsMovement.jumpJoystick.tapCount == 0 && !tpsMovement.jumpJoystick.IsFingerDown())
                {
                    tpsJumping.canJump = true;
                }
            }
            // Held input feeds the motor continuously, while the takeoff below needs a fresh press
            // or a queued doJump from Jump or SuperJump.
            cm.inputJump = Input.GetButton("Jump") || tpsJumping.doJump;
            // Takeoff: records the start height for fall damage and starts the jump clip at
            // jumpTimeStart with ClampForever, so it holds its last frame until landing stops it.
            if (grounded && (Input.GetButtonDown("Jump") || tpsJumping.doJump))
            {
                tpsJumping.doJump = false;
                cm.ladderClimbing = false;
                grounded = false;
                tpsJumping.jump = true;
                tpsJumping.startingHeight = t.position.y;
                if (tpsJumping.jumpingSound != null && !player.underWater)
                {
                    au.PlayOneShot(tpsJumping.jumpingSound, vol);
                }
                a.CrossFade(tpsJumping.jumpingAnimation.name, 0.1f);
                a[tpsJumping.jumpingAnimation.name].time = tpsJumping.jumpTimeStart;
                a[tpsJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
            }
            else if (grounded && !cm.grounded)
            {
                tpsJumping.startingHeight = t.position.y;
                grounded = false;
            }
            else if (!grounded && cm.grounded)
            {
                if (tpsJumping.jump || (!tpsJumping.jump && !(tpsJumping.fallingTimer <= tpsJumping.fallTimeThreshold)))
                {
                    a.Stop(tpsJumping.jumpingAnimation.name);
                }
                if (!cm.ladderClimbing)
                {
                    offLadder = true;
                }
                if (!(tpsJumping.fallingTimer <= tpsJumping.fallTimeThreshold))
                {
                    if (tpsJumping.landingSound != null && !player.inWater && !player.underWater)
                    {
                        au.PlayOneShot(tpsJumping.landingSound, vol);
                    }
                    if (tpsJumping.fallingDamage && !tpsJumping.superJump && !player.underWater)
                    {
                        if (!(Mathf.Abs(tpsJumping.startingHeight - t.position.y) < tpsJumping.deadHeight))
                        {
                            BroadcastMessage("ApplyDamage", new DamageInfo(2f * player.playerHealth.maximumHitPoints, controller.velocity, DamageType.Fall, false, null));
                        }
                        else if (!(Mathf.Abs(tpsJumping.startingHeight - t.position.y) < tpsJumping.injuredHeight))
                        {
                            BroadcastMessage("ApplyDamage", new DamageInfo(0.5f * player.playerHealth.maximumHitPoints, controller.velocity, DamageType.Fall, false, null));
                        }
                    }
                }
                tpsJumping.fallingTimer = 0;
                tpsJumping.jump = false;
                tpsJumping.superJump = false;
                cm.jumping.baseHeight = tpsJumping.currJumpHeight;
                grounded = true;
            }
            else if (!grounded && !(tpsJumping.fallingTimer >= tpsJumping.fallTimeThreshold))
            {
                tpsJumping.fallingTimer = tpsJumping.fallingTimer + Time.deltaTime;
                if (!(tpsJumping.fallingTimer < tpsJumping.fallTimeThreshold) && !tpsJumping.jump)
                {
                    a.CrossFade(tpsJumping.jumpingAnimation.name, 0.2f);
                    a[tpsJumping.jumpingAnimation.name].time = tpsJumping.jumpTimeStart;
                    a[tpsJumping.jumpingAnimation.name].wrapMode = WrapMode.ClampForever;
                }
            }
            else if (!grounded && !(t.position.y <= tpsJumping.startingHeight))
            {
                tpsJumping.startingHeight = t.position.y;
            }
        }
        if (tpsIdle.doWaiting)
        {
            // Idle stops on busy outside the intro, aim, crouch, motion above 0.01, not fully
            // grounded, or stopWaiting.
            if (!LevelStatus.introIsPlaying && busy || aim || crouch || controller.velocity.magnitude > 0.01f || groundedWeight < 1f || stopWaiting)
            {
                StopIdle();
            }
            // A new idle starts after the idle timer exceeds the threshold, at once during the
            // intro, or when the current clip has reached its end, which ClampForever lets time
            // pass.
            if (!waiting && (LevelStatus.introIsPlaying && !moved && !stopWaiting || Time.time > tpsIdle.idleTimer + tpsIdle.idleTimeThreshold) || waiting && !(a[tpsIdle.waitingAnimation].time < a[tpsIdle.waitingAnimation].length))
            {
                // idleSounds is read with the same random index, so a non-empty sound array needs
                // an entry for each idle clip.
                int idleIndex = UnityEngine.Random.Range(0, tpsIdle.idleAnimations.Length);
                tpsIdle.waitingAnimation = tpsIdle.idleAnimSpine != null ? a["idleAnimation" + idleIndex].name : tpsIdle.idleAnimations[idleIndex].name;
                a[tpsIdle.waitingAnimation].time = 0f;
                a[tpsIdle.waitingAnimation].wrapMode = WrapMode.ClampForever;
                a.CrossFade(tpsIdle.waitingAnimation, 0.3f);
                if (tpsIdle.idleSounds.Length != 0 && tpsIdle.idleSounds[idleIndex] != null && !LevelStatus.introIsPlaying)
                {
                    au.clip = tpsIdle.idleSounds[idleIndex];
                    au.volume = vol;
                    au.Play();
                }
                else
                {
                    au.Stop();
                }
                waiting = true;
            }
        }
        // Crouch fades in over 0.3 s; while airborne, jumpLandCrouchAmount sets the fade time to
        // its inverse, e.g. 2 gives 0.5 s; otherwise it fades out over 0.35 s.
        if (crouch)
        {
            crouchWeight = CrossFadeUp(crouchWeight, 0.3f);
        }
        else if (!grounded && !(tpsJumping.jumpLandCrouchAmount <= 0f))
        {
            crouchWeight = CrossFadeUp(crouchWeight, 1f / tpsJumping.jumpLandCrouchAmount);
        }
        else
        {
            crouchWeight = CrossFadeDown(crouchWeight, 0.35f);
        }
        float standWeight = 1f - crouchWeight;
        // aimPoseWeight is what is left of aimWeight after firing, so aim and fire poses split it:
        // aim 1 and fire 0.4 give aim pose 0.6 and no-aim 0.
        if (shoot)
        {
            aimWeight = CrossFadeUp(aimWeight, 0.1f);
            fireWeight = CrossFadeUp(fireWeight, 0.1f);
        }
        else if (aim && !busy && !CameraAimTargets.tooClose && !LevelStatus.pauseMenu.hideGUI)
        {
            aimWeight = CrossFadeUp(aimWeight, 0.15f);
            fireWeight = CrossFadeDown(fireWeight, 0.1f);
        }
        else
        {
            aimWeight = CrossFadeDown(aimWeight, 0.3f);
            fireWeight = CrossFadeDown(fireWeight, 0.1f);
        }
        float noAimWeight = 1f - aimWeight;
        float aimPoseWeight = aimWeight - fireWeight;
        // While airborne, climbing, sliding or hit, grounded weight fades out in 0.2 s, and
        // returns in 0.1 s once clear.
        if (tpsJumping.jump || (!tpsJumping.jump && tpsJumping.fallingTimer > tpsJumping.fallTimeThreshold) || cm.ladderClimbing || sliding || tpsDamage.noRepeat)
        {
            groundedWeight = CrossFadeDown(groundedWeight, 0.2f);
        }
        else
        {
            groundedWeight = CrossFadeUp(groundedWeight, 0.1f);
        }
        float locomotionWeight = 1f;
        i = 0;
        // For the current slot, stand and crouch times no-aim, aim pose and fire give weights that
        // together equal groundedWeight. Other slots' groups are zeroed unless they share a name
        // with the current slot's, which would undo the weight just set.
        while (i < player.weapons.Length)
        {
            if (i == player.currentWeapon)
            {
                a[tpsAnims[i].normalGroup].weight = standWeight * noAimWeight * groundedWeight;
                if (tpsAnims[i].crouchGroup != string.Empty)
                {
                    a[tpsAnims[i].crouchGroup].weight = crouchWeight * noAimWeight * groundedWeight;
                }
                if (player.weapons[player.currentWeapon].weapon != null || player.weapons[player.currentWeapon].hasWeapon)
                {
                    if (tpsAnims[i].normalAimGroup != string.Empty)
                    {
                        a[tpsAnims[i].normalAimGroup].weight = standWeight * aimPoseWeight * groundedWeight;
                    }
                    if (tpsAnims[i].crouchAimGroup != string.Empty)
                    {
                        a[tpsAnims[i].crouchAimGroup].weight = crouchWeight * aimPoseWeight * groundedWeight;
                    }
                    if (tpsAnims[i].normalFireGroup != string.Empty)
                    {
                        a[tpsAnims[i].normalFireGroup].weight = standWeight * fireWeight * groundedWeight;
                    }
                    if (tpsAnims[i].crouchFireGroup != string.Empty)
                    {
                        a[tpsAnims[i].crouchFireGroup].weight = crouchWeight * fireWeight * groundedWeight;
                    }
                }
                // With noLocomotionOnStops, every point of weight in the stop clips is taken from
                // the locomotion state.
                if (noLocomotionOnStops)
                {
                    if (!crouch)
                    {
                        locomotionWeight *= 1f - (a[tpsAnims[i].noLocomotionStand.name].weight + a[tpsAnims[i].noLocomotionStandAim.name].weight + a[tpsAnims[i].noLocomotionStandFire.name].weight);
                    }
                    else
                    {
                        locomotionWeight *= 1f - (a[tpsAnims[i].noLocomotionCrouch.name].weight + a[tpsAnims[i].noLocomotionCrouchAim.name].weight + a[tpsAnims[i].noLocomotionCrouchFire.name].weight);
                    }
                }
            }
            else if (player.weapons.Length > 1)
            {
                if (tpsAnims[i].normalGroup != string.Empty && tpsAnims[i].normalGroup != tpsAnims[player.currentWeapon].normalGroup)
                {
                    a[tpsAnims[i].normalGroup].weight = 0f;
                }
                if (tpsAnims[i].crouchGroup != string.Empty && tpsAnims[i].crouchGroup != tpsAnims[player.currentWeapon].crouchGroup)
                {
                    a[tpsAnims[i].crouchGroup].weight = 0f;
                }
                if (player.weapons[player.currentWeapon].weapon != null || player.weapons[player.currentWeapon].hasWeapon)
                {
                    if (tpsAnims[i].normalAimGroup != string.Empty && tpsAnims[i].normalAimGroup != tpsAnims[player.currentWeapon].normalAimGroup)
                    {
                        a[tpsAnims[i].normalAimGroup].weight = 0f;
                    }
                    if (tpsAnims[i].crouchAimGroup != string.Empty && tpsAnims[i].crouchAimGroup != tpsAnims[player.currentWeapon].crouchAimGroup)
                    {
                        a[tpsAnims[i].crouchAimGroup].weight = 0f;
                    }
                    if (tpsAnims[i].normalFireGroup != string.Empty && tpsAnims[i].normalFireGroup != tpsAnims[player.currentWeapon].normalFireGroup)
                    {
                        a[tpsAnims[i].normalFireGroup].weight = 0f;
                    }
                    if (tpsAnims[i].crouchFireGroup != string.Empty && tpsAnims[i].crouchFireGroup != tpsAnims[player.currentWeapon].crouchFireGroup)
                    {
                        a[tpsAnims[i].crouchFireGroup].weight = 0f;
                    }
                }
            }
            i++;
        }
        if (noLocomotionOnStops)
        {
            a["LocomotionSystem"].weight = locomotionWeight;
        }
        if (player.weapons[player.currentWeapon].weapon != null || player.weapons[player.currentWeapon].hasWeapon)
        {
            if (Input.GetButtonDown("DropWeapon"))
            {
                // Drops the current slot's weapon.
                player.Drop(player.currentWeapon, true);
            }
            // Fire is held through Fire1 without touch, or the fire joystick pressed after the set
            // number of taps.
            bool shootDown = (Input.touchCount == 0 && (Input.GetButton("Fire1") || iCadeFire)) || (tpsMovement.fireJoystick != null && tpsMovement.fireJoystick.tapCount >= tpsMovement.fireTapCount && tpsMovement.fireJoystick.IsFingerDown());
            // A press while not aiming only raises the weapon; a later press while aiming arms
            // readyToFire. The fire check runs before the arming check, so shots start the frame
            // after that press while held.
            if (!aim && Input.touchCount == 0 && (Input.GetButtonDown("Fire1") || iCadeFireDown))
            {
                lastFireTime = Time.time;
                readyToFire = false;
                aim = true;
            }
            else if (aim)
            {
                // A slot with no weapon object fires without the aim-target checks.
                if (!busy && (player.weapons[player.currentWeapon].weapon == null || !CameraAimTargets.tooClose && CameraAimTargets.aimed) && readyToFire)
                {
                    if (shootDown)
                    {
                        BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
                        lastFireTime = Time.time;
                    }
                }
                if (Input.touchCount == 0 && (Input.GetButtonDown("Fire1") || iCadeFireDown))
                {
                    readyToFire = true;
                }
            }
            // With a weapon object, shoot mirrors that weapon's own flag.
            shoot = player.weapons[player.currentWeapon].weapon == null ? readyToFire && !busy && shootDown : player.weapons[player.currentWeapon].weapon.shoot;
            if (TPSCamera.downSight)
            {
                aim = true;
            }
            // Fire2 toggles aim and holding Zoom forces it; Fire2 cannot leave aim while Zoom is
            // held.
            if (Input.touchCount == 0)
            {
                if (!aim && Input.GetButtonDown("Fire2") || Input.GetButton("Zoom"))
                {
                    lastFireTime = Time.time;
                    aim = true;
                }
                else if (aim && Input.GetButtonDown("Fire2") && !Input.GetButton("Zoom"))
                {
                    aim = false;
                }
            }
            // Aim joystick double tap toggles aim, ignored while the fire joystick is being
            // tapped; canAim rearms once its taps reset.
            if (tpsMovement.aimJoystick != null && (tpsMovement.fireJoystick == null || tpsMovement.fireJoystick.tapCount == 0))
            {
                if (aim && tpsMovement.canAim && tpsMovement.aimJoystick.tapCount == 2 && !tpsMovement.aimJoystick.IsFingerDown())
                {
                    aim = false;
                    tpsMovement.canAim = false;
                }
                else if (!aim && tpsMovement.canAim && tpsMovement.aimJoystick.tapCount == 2 && tpsMovement.aimJoystick.IsFingerDown())
                {
                    aim = true;
                    lastFireTime = Time.time;
                    tpsMovement.canAim = false;
                }
                if (tpsMovement.aimJoystick.tapCount == 0 && !tpsMovement.aimJoystick.IsFingerDown())
                {
                    tpsMovement.canAim = true;
                }
            }
            if (headLook != null)
            {
                headLook.rotationMultiplier = !shoot && !busy && !tpsCam.startThirdPerson ? headLookRotation : 0;
            }
            // Aiming, not busy and not airborne. A lost target hides the crosshair and leaves down
            // sight, remembering it in inSight; an aimed target shows the crosshair and returns to
            // down sight when remembered; in down sight the crosshair hides and lastFireTime
            // refreshes so the auto-drop cannot fire there.
            if (aim && !busy && !(groundedWeight <= 0f))
            {
                if (player.weapons[player.currentWeapon].weapon != null)
                {
                    if (!CameraAimTargets.aimed)
                    {
                        if (crosshair != null)
                        {
                            crosshair.Fade(false);
                        }
                        if (TPSCamera.downSight)
                        {
                            TPSCamera.downSight = false;
                            inSight = true;
                        }
                    }
                    else if (!TPSCamera.downSight)
                    {
                        if (crosshair != null)
                        {
                            crosshair.Fade(true);
                        }
                        if (inSight)
                        {
                            TPSCamera.downSight = true;
                        }
                    }
                    else if (TPSCamera.downSight)
                    {
                        if (crosshair != null)
                        {
                            crosshair.Fade(false);
                        }
                        inSight = false;
                        lastFireTime = Time.time;
                    }
                    if (aimWeapons.Length != 0 && !(aimWeight <= 0f))
                    {
                        foreach (AimWeapons aimWeapon in aimWeapons)
                        {
                            aimWeapon.on = true;
                        }
                    }
                }
                // Aiming segments take aimWeight and the others noAimWeight; for a slot with no
                // weapon object the two are swapped.
                i = 0;
                while (i < headLookControl.segments.Length)
                {
                    if (headLookControl.segments[i].useForAiming)
                    {
                        headLookControl.segments[i].effect = player.weapons[player.currentWeapon].weapon != null ? aimWeight : noAimWeight;
                    }
                    else
                    {
                        headLookControl.segments[i].effect = player.weapons[player.currentWeapon].weapon != null ? noAimWeight : aimWeight;
                    }
                    i++;
                }
            }
            else
            {
                // Not aiming: disarms firing, hides the crosshair, remembers and leaves down
                // sight, and turns off the AimWeapons.
                readyToFire = false;
                if (crosshair != null)
                {
                    crosshair.Fade(false);
                }
                if (TPSCamera.downSight)
                {
                    TPSCamera.downSight = false;
                    inSight = true;
                }
                if (aimWeapons.Length != 0)
                {
                    foreach (AimWeapons aimWeapon in aimWeapons)
                    {
                        aimWeapon.on = false;
                    }
                }
                // Head look eases to zero at rate 3 per second while busy, airborne or idle;
                // during deactivate the values set by DeactivateBomb are kept.
                if (!busy && !(groundedWeight <= 0f) && !waiting && !deactivate)
                {
                    i = 0;
                    while (i < headLookControl.segments.Length)
                    {
                        if (headLookControl.segments[i].useForAiming)
                        {
                            headLookControl.segments[i].effect = aimWeight;
                        }
                        else
                        {
                            headLookControl.segments[i].effect = noAimWeight;
                        }
                        i++;
                    }
                }
                else if (!deactivate)
                {
                    i = 0;
                    while (i < headLookControl.segments.Length)
                    {
                        headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, 0f, Time.deltaTime * 3f);
                        i++;
                    }
                }
            }
            // Auto-drop: with aimTime 3, aim ends 3 s after the last shot while moving faster than
            // 0.3 with no enemy seen and no flashlight.
            if (aim && !(aimTime <= 0f) && !(Time.time - lastFireTime <= aimTime) && tpsCam.startThirdPerson && !(controller.velocity.magnitude <= 0.3f) && !player.playerSpeech.canSeeEnemy && !player.flashlight && player.weapons[player.currentWeapon].weapon != null)
            {
                aim = false;
            }
            // Left-arm IK snaps the hand to the weapon's leftArmPos when aiming, or whenever not
            // busy if the slot says always snap; in the air it follows includingJump, when idle
            // includingIdle.
            if (armIK != null && player.weapons[player.currentWeapon].weapon != null && player.weapons[player.currentWeapon].weapon.leftArmPos != null && (tpsAnims[player.currentWeapon].alwaysSnapHandToWeapon ? (!busy) : (aim && !busy && !CameraAimTargets.tooClose)) && ((groundedWeight <= 0 ? tpsLeftHand.includingJump : !waiting) || (tpsLeftHand.includingIdle && waiting)))
            {
                armIK.arms[0].aimWeapon = player.weapons[player.currentWeapon].weapon.leftArmPos;
                armIK.arms[0].adjustment = 1;
            }
            else if (armIK != null)
            {
                armIK.arms[0].adjustment = 0;
            }
        }
        else
        {
            // With no weapon in the slot, aim and shoot are cleared and head look uses the same
            // rules as the non-aiming case.
            aim = false;
            shoot = false;
            if (!busy && !(groundedWeight <= 0f) && !waiting && !deactivate)
            {
                i = 0;
                while (i < headLookControl.segments.Length)
                {
                    if (headLookControl.segments[i].useForAiming)
                    {
                        headLookControl.segments[i].effect = aimWeight;
                    }
                    else
                    {
                        headLookControl.segments[i].effect = noAimWeight;
                    }
                    i++;
                }
            }
            else if (!deactivate)
            {
                i = 0;
                while (i < headLookControl.segments.Length)
                {
                    headLookControl.segments[i].effect = Mathf.Lerp(headLookControl.segments[i].effect, 0f, Time.deltaTime * 3f);
                    i++;
                }
            }
        }
        // Eases the player object's local Y toward playerObjectPos in about 0.1 s, so crouching
        // lowers the model gradually.
        float playerObjectY = Mathf.SmoothDamp(player.playerTransform.localPosition.y, playerObjectPos, ref playerObjectVelocity, 0.1f);
        Vector3 localPosition = player.playerTransform.localPosition;
        localPosition.y = playerObjectY;
        player.playerTransform.localPosition = localPosition;
        if (Input.GetButtonDown("Crouch"))
        {
            Crouch();
        }
    }

    /// <summary>
    /// Turns at most maxRotationSpeed degrees per second on the ground; in the air this is scaled
    /// by air over ground acceleration, e.g. 500, 20 and 30 give 333. Directions of length 0.1 or
    /// less are ignored, and projecting on the up plane keeps the body upright.
    /// </summary>
    public virtual void UpdateFacingDirection(Vector3 facingDirection)
    {
        if (!cm.canControl)
        {
            return;
        }
        if (!(facingDirection.sqrMagnitude <= 0.01f))
        {
            float rotationSpeed = cm.grounded ? tpsMovement.maxRotationSpeed : tpsMovement.maxRotationSpeed * cm.movement.maxAirAcceleration / cm.movement.maxGroundAcceleration;
            Vector3 newForward = ConstantSlerp(t.forward, facingDirection, rotationSpeed * Time.deltaTime);
            newForward = ProjectOntoPlane(newForward, t.up);
            t.rotation = Quaternion.LookRotation(newForward, t.up);
        }
    }

    /// <summary>
    /// Removes the part of v along normal, leaving its component in the plane.
    /// </summary>
    public virtual Vector3 ProjectOntoPlane(Vector3 v, Vector3 normal)
    {
        return v - Vector3.Project(v, normal);
    }

    /// <summary>
    /// Turns by at most angle degrees: a 90-degree gap with a 10-degree step gives a fraction of
    /// 1/9, and a gap smaller than the step reaches the target.
    /// </summary>
    public virtual Vector3 ConstantSlerp(Vector3 from, Vector3 to, float angle)
    {
        float fraction = Mathf.Min(1f, angle / Vector3.Angle(from, to));
        return Vector3.Slerp(from, to, fraction);
    }

    /// <summary>
    /// Linear ramps clamped to 0..1 that cross the whole range in fadeTime seconds; at 60 fps a 0.3
    /// s fade moves about 0.056 per frame.
    /// </summary>
    public virtual float CrossFadeUp(float weight, float fadeTime)
    {
        return Mathf.Clamp01(weight + Time.deltaTime / fadeTime);
    }

    public virtual float CrossFadeDown(float weight, float fadeTime)
    {
        return Mathf.Clamp01(weight - Time.deltaTime / fadeTime);
    }

    /// <summary>
    /// Coroutine that moves walkMultiplier linearly to goalValue over fadeLength seconds and sets
    /// it exactly at the end; it returns at once when already there.
    /// </summary>
    public virtual IEnumerator CrossFadeMaxSpeed(float goalValue, float fadeLength)
    {
        if (tpsMovement.walkMultiplier == goalValue)
        {
            yield break;
        }
        float startTime = Time.time;
        float startValue = tpsMovement.walkMultiplier;
        while (Time.time < startTime + fadeLength)
        {
            tpsMovement.walkMultiplier = Mathf.Lerp(startValue, goalValue, Mathf.InverseLerp(startTime, startTime + fadeLength, Time.time));
            yield return null;
        }
        tpsMovement.walkMultiplier = goalValue;
    }

    /// <summary>
    /// Refused while not fully grounded, when the slot has no crouch group, or when standing up is
    /// blocked by a hit on layer 0 within the standing height above the player object.
    /// </summary>
    public virtual void Crouch()
    {
        if (groundedWeight != 1f || tpsAnims[player.currentWeapon].crouchGroup == string.Empty || (crouch && Physics.Raycast(player.playerTransform.position, Vector3.up, currControllerHeight + controller.skinWidth * 2 - player.playerTransform.localPosition.y, 1)))
        {
            return;
        }
        if (!crouch)
        {
            controller.height = crouchedControllerHeight;
            // Center at half height plus skin width keeps the capsule bottom at skinWidth: height
            // 0.9 with skin 0.08 gives center 0.53.
            float centerY = controller.height * 0.5f + controller.skinWidth;
            Vector3 center = controller.center;
            center.y = centerY;
            controller.center = center;
            playerObjectPos = crouchedPlayerObjectY;
            crouch = true;
        }
        else
        {
            controller.height = currControllerHeight;
            float centerY = controller.height * 0.5f + controller.skinWidth;
            Vector3 center = controller.center;
            center.y = centerY;
            controller.center = center;
            playerObjectPos = currPlayerObjectY;
            crouch = false;
        }
    }

    /// <summary>
    /// Toggles aim; entering aim disarms firing so a separate ReadyToFire call or press is needed
    /// before shots.
    /// </summary>
    public virtual void Aim()
    {
        if (!aim)
        {
            lastFireTime = Time.time;
            readyToFire = false;
            aim = true;
        }
        else
        {
            aim = false;
        }
    }

    /// <summary>
    /// First call raises the weapon, a call while aiming arms firing, matching the two-press Fire1
    /// flow in Update.
    /// </summary>
    public virtual void ReadyToFire()
    {
        if (!aim)
        {
            lastFireTime = Time.time;
            readyToFire = false;
            aim = true;
        }
        else
        {
            readyToFire = true;
        }
    }

    /// <summary>
    /// Restarting the idle timer makes the idle threshold count from this call.
    /// </summary>
    public virtual void StopIdle()
    {
        if (waiting)
        {
            a.Stop(tpsIdle.waitingAnimation);
            if (tpsIdle.idleSounds.Length != 0)
            {
                au.Stop();
            }
        }
        tpsIdle.idleTimer = Time.time;
        waiting = false;
    }

    /// <summary>
    /// Scripted walk: turns on the flat plane toward position and walks forward until within
    /// minDistance and facing within 5 degrees. moved stays set while a deactivate runs, since
    /// DeactivateBomb clears it.
    /// </summary>
    public virtual IEnumerator MovePlayer(Vector3 position, float minDistance)
    {
        moved = true;
        while (true)
        {
            Vector3 direction = position - t.position;
            direction.y = 0f;
            float angleToTarget = Vector3.Angle(t.forward, direction);
            float dist = Vector3.Distance(t.position, position);
            if (angleToTarget < 5f && dist <= minDistance)
            {
                cm.inputMoveDirection = Vector3.zero;
                if (!deactivate)
                {
                    moved = false;
                }
                yield break;
            }
            Vector3 facingDirection = direction;
            facingDirection = facingDirection.magnitude <= 1f ? facingDirection : facingDirection.normalized;
            UpdateFacingDirection(facingDirection);
            Vector3 moveDirection = Vector3.forward;
            moveDirection = moveDirection.magnitude <= 1f ? moveDirection : moveDirection.normalized;
            // Forward motion stops once within range while the body keeps turning.
            cm.inputMoveDirection = dist <= minDistance ? Vector3.zero : t.TransformDirection(moveDirection);
            yield return null;
        }
    }

    /// <summary>
    /// Refused while busy. Plays the standing or crouched reload copy for the slot and ends after
    /// reloadTime, counted with scaled time, or as soon as the weapon slot changes.
    /// </summary>
    public virtual IEnumerator Reloading(float reloadTime)
    {
        if (busy)
        {
            yield break;
        }
        reloading = true;
        int slot = player.currentWeapon;
        if (!crouch && a["reload" + player.currentWeapon] != null)
        {
            a.CrossFade("reload" + player.currentWeapon, 0.3f);
        }
        else if (a["creload" + player.currentWeapon] != null)
        {
            a.CrossFade("creload" + player.currentWeapon, 0.3f);
        }
        while (true)
        {
            reloadTime -= Time.deltaTime;
            if (reloadTime <= 0f || slot != player.currentWeapon)
            {
                if (a["reload" + slot] != null && a.IsPlaying("reload" + slot))
                {
                    a.Stop("reload" + slot);
                }
                else if (a["creload" + slot] != null)
                {
                    a.Stop("creload" + slot);
                }
                gunIsEmpty = false;
                reloading = false;
                yield break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Plays the slot's change clip and waits either the slot's fixed time or the clip's length
    /// before stopping it; gunIsEmpty is kept during a deactivate.
    /// </summary>
    public virtual IEnumerator WeaponChanged()
    {
        if (a == null)
        {
            yield break;
        }
        weaponChanged = true;
        if (!crouch)
        {
            a.CrossFade("changeWeapon" + player.currentWeapon, 0.3f);
        }
        else
        {
            a.CrossFade("cchangeWeapon" + player.currentWeapon, 0.3f);
        }
        if (tpsAnims[player.currentWeapon].setTimeForChange)
        {
            yield return new WaitForSeconds(tpsAnims[player.currentWeapon].timeForChangeWeapon);
        }
        else if (!crouch)
        {
            yield return new WaitForSeconds(a["changeWeapon" + player.currentWeapon].length);
        }
        else if (crouch)
        {
            yield return new WaitForSeconds(a["cchangeWeapon" + player.currentWeapon].length);
        }
        if (a.IsPlaying("changeWeapon" + player.currentWeapon))
        {
            a.Stop("changeWeapon" + player.currentWeapon);
        }
        else
        {
            a.Stop("cchangeWeapon" + player.currentWeapon);
        }
        if (!deactivate)
        {
            gunIsEmpty = false;
        }
        weaponChanged = false;
    }

    /// <summary>
    /// Crouches when possible, runs the whole weapon change, hides the weapon and plays the
    /// upper-body clip with non-aiming head segments at full effect. The wait subtracts the change
    /// time so the total is about deactivateTime: 5 s with a 1 s change waits 4 s more. A crouch
    /// made here is undone at the end.
    /// </summary>
    public virtual IEnumerator DeactivateBomb(float deactivateTime)
    {
        deactivate = true;
        moved = true;
        aim = false;
        bool wasCrouch = false;
        if (!crouch && tpsAnims[player.currentWeapon].crouchGroup != string.Empty)
        {
            Crouch();
        }
        else
        {
            wasCrouch = true;
        }
        yield return StartCoroutine(WeaponChanged());
        BroadcastMessage("HideCurrentWeapon", SendMessageOptions.DontRequireReceiver);
        a.CrossFade("deactivateUpperBody", 0f);
        for (int i = 0; i < headLookControl.segments.Length; i++)
        {
            headLookControl.segments[i].effect = !headLookControl.segments[i].useForAiming ? 1f : 0;
        }
        if (tpsAnims[player.currentWeapon].setTimeForChange)
        {
            yield return new WaitForSeconds(deactivateTime - tpsAnims[player.currentWeapon].timeForChangeWeapon);
        }
        else
        {
            yield return new WaitForSeconds(deactivateTime - a["cchangeWeapon" + player.currentWeapon].length);
        }
        a.Stop("deactivateUpperBody");
        BroadcastMessage("SelectCurrentWeapon", player.currentWeapon, SendMessageOptions.DontRequireReceiver);
        if (!wasCrouch)
        {
            Crouch();
        }
        moved = false;
        deactivate = false;
    }

    /// <summary>
    /// A new hit is ignored while alive and a damage clip plays, but a death can interrupt it.
    /// </summary>
    public virtual IEnumerator PlayDamageAnim(DamageInfo damageInfo)
    {
        if (player.playerHealth.hitPoints > 0 && tpsDamage.noRepeat)
        {
            yield break;
        }
        if (player.playerHealth.hitPoints <= 0 ? tpsDamage.deathFront.Length != 0 : (tpsDamage.impactFront.Length != 0 || tpsDamage.impactHeavyFront.Length != 0))
        {
            // Heavy clips are used when the hit is heavy and a heavy set exists, or when only the
            // heavy set exists.
            bool heavy = damageInfo.heavyDamage && tpsDamage.impactHeavyFront.Length != 0 || (tpsDamage.impactFront.Length == 0 && tpsDamage.impactHeavyFront.Length != 0);
            tpsDamage.noRepeat = true;
            StopIdle();
            Vector3 direction = -damageInfo.direction;
            direction.y = 0f;
            direction = direction.normalized;
            // Pushes the controller along the hit direction by impactForce, then converts the
            // reversed direction to body space to choose a side.
            controller.Move(controller.velocity * Time.deltaTime - direction * tpsDamage.impactForce);
            direction = t.InverseTransformDirection(direction);
            if (player.playerHealth.hitPoints <= 0 || tpsDamage.stopOnImpact)
            {
                cantControl = true;
            }
            // Larger forward component picks front when positive and back otherwise, else left
            // when negative and right otherwise; a hit from ahead points backward, reversed to
            // forward, giving front.
            if (!(Mathf.Abs(direction.z) < Mathf.Abs(direction.x)))
            {
                if (!(direction.z <= 0f))
                {
                    if (!(player.playerHealth.hitPoints <= 0))
                    {
                        tpsDamage.damageAnimation = !heavy ? tpsDamage.impactFront[UnityEngine.Random.Range(0, tpsDamage.impactFront.Length)] : tpsDamage.impactHeavyFront[UnityEngine.Random.Range(0, tpsDamage.impactHeavyFront.Length)];
                    }
                    else if (tpsDamage.deathFront.Length != 0)
                    {
                        tpsDamage.damageAnimation = tpsDamage.deathFront[UnityEngine.Random.Range(0, tpsDamage.deathFront.Length)];
                    }
                }
                else if (!(player.playerHealth.hitPoints <= 0))
                {
                    tpsDamage.damageAnimation = !heavy ? tpsDamage.impactBack[UnityEngine.Random.Range(0, tpsDamage.impactBack.Length)] : tpsDamage.impactHeavyBack[UnityEngine.Random.Range(0, tpsDamage.impactHeavyBack.Length)];
                }
                else if (tpsDamage.deathFront.Length != 0)
                {
                    tpsDamage.damageAnimation = tpsDamage.deathBack[UnityEngine.Random.Range(0, tpsDamage.deathBack.Length)];
                }
            }
            else if (!(direction.x >= 0f))
            {
                if (!(player.playerHealth.hitPoints <= 0))
                {
                    tpsDamage.damageAnimation = !heavy ? tpsDamage.impactLeft[UnityEngine.Random.Range(0, tpsDamage.impactLeft.Length)] : tpsDamage.impactHeavyLeft[UnityEngine.Random.Range(0, tpsDamage.impactHeavyLeft.Length)];
                }
                else if (tpsDamage.deathFront.Length != 0)
                {
                    tpsDamage.damageAnimation = tpsDamage.deathLeft[UnityEngine.Random.Range(0, tpsDamage.deathLeft.Length)];
                }
            }
            else if (!(player.playerHealth.hitPoints <= 0))
            {
                tpsDamage.damageAnimation = !heavy ? tpsDamage.impactRight[UnityEngine.Random.Range(0, tpsDamage.impactRight.Length)] : tpsDamage.impactHeavyRight[UnityEngine.Random.Range(0, tpsDamage.impactHeavyRight.Length)];
            }
            else if (tpsDamage.deathFront.Length != 0)
            {
                tpsDamage.damageAnimation = tpsDamage.deathRight[UnityEngine.Random.Range(0, tpsDamage.deathRight.Length)];
            }
            AnimationState animationState = a[tpsDamage.damageAnimation.name];
            // Tells the player how long the death clip lasts; zero for a survivable hit.
            player.deathTime = player.playerHealth.hitPoints <= 0 ? animationState.length : 0;
            animationState.time = 0f;
            animationState.wrapMode = WrapMode.Once;
            a.CrossFade(tpsDamage.damageAnimation.name, 0.1f);
            yield return new WaitForSeconds(animationState.length);
            // After a survivable hit, the clip stops, control returns if stopOnImpact took it, and
            // new hits are accepted.
            if (!(player.playerHealth.hitPoints <= 0))
            {
                a.Stop(tpsDamage.damageAnimation.name);
                if (tpsDamage.stopOnImpact)
                {
                    cantControl = false;
                }
                tpsDamage.noRepeat = false;
            }
        }
    }

    public virtual void GunIsEmpty()
    {
        gunIsEmpty = true;
    }

    public virtual void Run()
    {
        run = !run;
    }

    /// <summary>
    /// Queues a jump that Update performs on the next grounded frame.
    /// </summary>
    public virtual void Jump()
    {
        if (tpsJumping.doJumping && !tpsJumping.jump)
        {
            tpsJumping.doJump = true;
        }
    }

    /// <summary>
    /// Raises the motor's jump height until landing restores it; the landing also skips fall
    /// damage.
    /// </summary>
    public virtual void SuperJump(float superHeight)
    {
        if (tpsJumping.doJumping && !tpsJumping.superJump)
        {
            cm.jumping.baseHeight = superHeight;
            tpsJumping.superJump = true;
            tpsJumping.doJump = true;
        }
    }

    /// <summary>
    /// Runs one second after the top trigger, letting OnTriggerStay grab a ladder again.
    /// </summary>
    public virtual void OffLadder()
    {
        offLadder = true;
        ladderTop.SendMessage("ToggleTop", false);
    }

    /// <summary>
    /// A Ladder trigger resets the top on its root; a TopLadder trigger during a climb ends
    /// climbing and raises the top.
    /// </summary>
    public virtual void OnTriggerEnter(Collider col)
    {
        if (col.tag == "Ladder")
        {
            col.transform.root.BroadcastMessage("ToggleTop", false, SendMessageOptions.DontRequireReceiver);
        }
        else if (!offLadder && col.tag == "TopLadder")
        {
            ladderTop = col.gameObject;
            ladderTop.SendMessage("ToggleTop", true);
            cm.ladderClimbing = false;
            Invoke("OffLadder", 1f);
            Debug.Log("OffLadder!");
        }
    }

    /// <summary>
    /// Grabs the ladder once per climb, and in third person faces against the ladder's forward.
    /// </summary>
    public virtual void OnTriggerStay(Collider col)
    {
        if (col.tag == "Ladder")
        {
            if (offLadder)
            {
                cm.ladderClimbing = true;
                Debug.Log("Ladder!");
                offLadder = false;
            }
            if (tpsCam.startThirdPerson)
            {
                UpdateFacingDirection(-col.transform.forward);
            }
        }
    }

    /// <summary>
    /// Calibration must come before RecalculateReferenceRotation, which combines it with
    /// baseOrientation.
    /// </summary>
    public virtual void AttachGyro(bool attach)
    {
        gyro = Input.gyro;
        gyro.enabled = attach;
        if (attach)
        {
            UpdateCalibration(true);
            UpdateCameraBaseRotation(true);
            RecalculateReferenceRotation();
        }
    }
    /// <summary>
    /// Horizontal mode keeps only the body's yaw, falling back to identity when the camera looks
    /// straight up or down.
    /// </summary>
    public virtual void UpdateCameraBaseRotation(bool onlyHorizontal)
    {
        if (onlyHorizontal)
        {
            Vector3 flatForward = tpsCam.transform.forward;
            flatForward.y = 0f;
            if (flatForward == Vector3.zero)
            {
                cameraBase = Quaternion.identity;
            }
            else
            {
                cameraBase = Quaternion.Euler(0f, t.localRotation.eulerAngles.y, 0f);
            }
        }
        else
        {
            cameraBase = tpsCam.transform.rotation;
        }
    }
    /// <summary>
    /// Horizontal mode keeps only the roll: the attitude's back vector is flattened onto the XY
    /// plane and up is rotated onto it.
    /// </summary>
    public virtual void UpdateCalibration(bool onlyHorizontal)
    {
        if (onlyHorizontal)
        {
            Vector3 upwards = gyro.attitude * -Vector3.forward;
            upwards.z = 0f;
            if (upwards == Vector3.zero)
            {
                calibration = Quaternion.identity;
            }
            else
            {
                calibration = Quaternion.FromToRotation(Vector3.up, upwards);
            }
        }
        else
        {
            calibration = gyro.attitude;
        }
    }
    public virtual void RecalculateReferenceRotation()
    {
        referenceRotation = Quaternion.Inverse(baseOrientation) * Quaternion.Inverse(calibration);
    }
    /// <summary>
    /// Negating z and w switches the gyroscope's right-handed attitude to the left-handed axes
    /// Unity uses.
    /// </summary>
    public static Quaternion ConvertRotation(Quaternion q)
    {
        return new Quaternion(q.x, q.y, 0f - q.z, 0f - q.w);
    }

    /// <summary>
    /// Wraps a single turn before clamping: 370 becomes 10 and -400 becomes -40.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360f)
        {
            angle += 360f;
        }
        if (angle > 360f)
        {
            angle -= 360f;
        }
        return Mathf.Clamp(angle, min, max);
    }

    /// <summary>
    /// Returns to a neutral state: yaw and pitch from the body, jump and ladder clips stopped, all
    /// action flags cleared, standing up, full walk speed.
    /// </summary>
    public virtual void IsDead()
    {
        inputX = t.localRotation.eulerAngles.y;
        inputY = t.localRotation.eulerAngles.x;
        x = 0f;
        y = 0f;
        if (tpsJumping.doJumping)
        {
            tpsJumping.fallingTimer = 0;
            a.Stop(tpsJumping.jumpingAnimation.name);
        }
        aim = false;
        shoot = false;
        busy = false;
        reloading = false;
        weaponChanged = false;
        deactivate = false;
        cantControl = false;
        unfinished = false;
        tpsDamage.noRepeat = false;
        TPSCamera.downSight = false;
        if (crouch)
        {
            Crouch();
        }
        if (cm.ladderClimbing)
        {
            if (ladderClimbAnimation != null)
            {
                a.Stop(ladderClimbAnimation.name);
            }
            offLadder = true;
            cm.ladderClimbing = false;
        }
        if (tpsDamage.damageAnimation != null)
        {
            a.Stop(tpsDamage.damageAnimation.name);
        }
        tpsMovement.lastRunTime = Time.time;
        tpsMovement.walkMultiplier = 1f;
    }
}

/*
 * Tracks a level's goals and runs the camera sequences around them. Awake caches scene objects
 * into static fields, hides the cutscene cameras and decides whether the exit starts unlocked;
 * Start resets audio and score and may launch the intro. Each frame, Update checks the goal flags
 * against the GameStatus counters and the player's keys, then opens the optional gate or starts
 * UnlockLevelExit, which can go on to LevelCompleted. The cutscene coroutines share introDuration,
 * introEndTime and busy, so Update can cut any of them short. Static helpers keep a shared
 * waypoint list and spawn one-shot audio sources that destroy themselves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Lean;

[AddComponentMenu("Shooter Engine/Level/Level Status")]
[System.Serializable]
public class LevelStatus : MonoBehaviour
{	
	/// <summary>
	/// Copied into GameStatus.currentLevelName by Awake when a GameStatus object exists.
	/// </summary>
	public string levelNameToShow;
	public AudioClip levelPauseMusic;
	public bool setSavedTimeOnStart;
	/// <summary>
	/// Copied into the static maxFriends and maxEnemies by Awake when a GameStatus object exists.
	/// </summary>
	public int maxFriendsOnLevel;
	public int maxEnemiesOnLevel;
	/// <summary>
	/// Static scene references, shared by every user of this class; Awake fills gameStatus,
	/// pauseMenu, underwaterScript and player with FindObjectOfType.
	/// </summary>
	[HideInInspector] public static GameStatus gameStatus;
	[HideInInspector] public static QuestStatus questStatus;
	[HideInInspector] public static fm pauseMenu;
	[HideInInspector] public static MobileSkySystem skySystem;
	[HideInInspector] public static UnderwaterEffects underwaterScript;
	/// <summary>
	/// A zero here lets Awake fall back to the spawn or pickup count when that count is positive,
	/// and the chosen value is written back; for example, 0 enemies with enemiesInSpawns 5 gives 5.
	/// </summary>
	public int enemiesOnLevel;
	public int bossesOnLevel;
	public int itemsNeeded;
	/// <summary>
	/// When positive, LevelScore unlocks the exit as soon as levelScore reaches this value,
	/// whatever the needTo flags say.
	/// </summary>
	public int scoreNeeded;
	/// <summary>
	/// If all five needTo flags are false, Awake marks the exit unlocked at once, so Update never
	/// starts UnlockLevelExit for them.
	/// </summary>
	public bool needToKillAllEnemies;
	public bool needToFindAllItems;
	public bool needToOpenAllDoors;
	public bool needToCompleteQuests;
	public bool needToDestroyObjects;
	/// <summary>
	/// CheckObjects reports the goal met only when every entry is null; an empty array counts as
	/// met.
	/// </summary>
	public GameObject[] objectsToDestroy;
	public NegativeScore negativeScore = new NegativeScore();
	public Hostages hostages = new Hostages();
	public Intro intro = new Intro();
	public Gate gate = new Gate();
	public GameObject exitGateway;
	public Transform unlockedGateCamera;
	public AudioClip unlockedGateSound;
	public string unlockedGateText = "Exit Unlocked";
	/// <summary>
	/// Seconds the unlock camera is held; zero makes the coroutine use the camera's animation clip
	/// length, if it has one.
	/// </summary>
	public float unlockedGateTime = 2;
	/// <summary>
	/// When false, UnlockLevelExit starts LevelCompleted itself; when true, it only activates
	/// levelGoal.
	/// </summary>
	public bool useLevelGoal = true;
	public GameObject levelGoal;
	public Transform levelCompleteCamera;
	public AudioClip levelCompleteSound;
	public string levelCompleteText = "Level Completed";
	public float levelCompleteTime = 2;
	public bool hidePlayer;
	public GameObject navmeshCollider;
	[HideInInspector] public static Player player;
	[HideInInspector] public static  Transform currCamera;
	[HideInInspector] public static MonoBehaviour pauseEffect;
	[HideInInspector] public static ButtonController buttonController;
	[HideInInspector] public static Radar radar;
	/// <summary>
	/// Shared by the intro, gate, unlock and completion sequences. Update sets introDuration to 0
	/// to skip the current one, and ignores touches until introEndTime, two seconds after a
	/// sequence starts.
	/// </summary>
	[HideInInspector] public static bool introIsPlaying;
	[HideInInspector] public static float introDuration;
	[HideInInspector] public static float introEndTime;
	[HideInInspector] public static int maxFriends;
	[HideInInspector] public static int maxEnemies;
	/// <summary>
	/// Reset to zero by Awake when a GameStatus object exists.
	/// </summary>
	[HideInInspector] public static int friendAliveCount;
	[HideInInspector] public static int enemyAliveCount;
	[HideInInspector] public static int bossAliveCount;
	/// <summary>
	/// Recomputed by Fight every half second.
	/// </summary>
	[HideInInspector] public static bool fight;	
	[HideInInspector] public static Doors currentDoor;
	[HideInInspector] public static GameObject questToDestroy;
	[HideInInspector] public static bool questsCompleted;
	[HideInInspector] public static bool isPlayerInsideGroundTrigger;
	[HideInInspector] public static BaseSeige baseSeige;
	[HideInInspector] public static bool useGlobalWaterLevel;
	public LayerMask waypointsMask = 1;
	[HideInInspector] public static int aiZone = 1;
	public Player alternatePlayer;
	public int seigeAiZone = 2;
	[System.NonSerialized] public Player currPlayer;
	
	private EnemyRespawn[] enemySpawns;
	private EnemyMassRespawn[] enemyMassSpawns;
	private Pickup[] pickups;
	/// <summary>
	/// Fallback totals that Awake uses when the matching inspector count is zero.
	/// </summary>
	private int enemiesInSpawns, bossesInSpawns, itemsInPickups;
	private int counter;
	private Animation exitGatewayAnim, levelGoalAnim;
	/// <summary>
	/// unlocked stops the exit from unlocking twice and blocks the gate once the exit is open. busy
	/// is true while a gate, unlock or completion camera runs, and during that time Update only
	/// handles skip input. isLoading makes OnGUI show streaming progress.
	/// </summary>
	private bool unlocked, busy, isLoading;

	/// <summary>
	/// Shared by all instances; RebuildWaypointList fills it and FindClosest searches it.
	/// </summary>
	[HideInInspector] public static List<AutoWayPoint> waypoints = new List<AutoWayPoint>();


	public virtual void Awake()
	{	
		gameStatus = FindObjectOfType(typeof(GameStatus)) as GameStatus;
		pauseMenu = FindObjectOfType(typeof(fm)) as fm;
		underwaterScript = FindObjectOfType(typeof(UnderwaterEffects)) as UnderwaterEffects;
		player = FindObjectOfType(typeof(Player)) as Player;
		if (Camera.main != null)
		{
			// Chooses the active view: the FPSCamera transform in first person, otherwise the
			// TPSCamera rotateTransform, or Camera.main when there is no player. Because
			// currCamera already equals this transform, ChangeCamera only activates it and sets
			// viewports, skipping the underwater switch and the animation.
			currCamera = player != null ? (GameStatus.gameType == GameType.FirstPerson ? ((FPSCamera)player.GetComponentInChildren(typeof(FPSCamera))).transform : ((TPSCamera)player.GetComponentInChildren(typeof(TPSCamera))).rotateTransform) : Camera.main.transform;
			ChangeCamera(currCamera);
		}
		
		// The intro camera stays active only when it will be used as an IntroCamera intro at level
		// start.
		if (intro.introCamera != null && (intro.introType != IntroType.IntroCamera || !intro.introOnLevelStart))
			intro.introCamera.gameObject.SetActive(false);
		if (gate.gateCamera != null)
			gate.gateCamera.gameObject.SetActive(false);
		if (unlockedGateCamera != null)
			unlockedGateCamera.gameObject.SetActive(false);
		if (levelCompleteCamera != null) 
			levelCompleteCamera.gameObject.SetActive(false);
		
		if (gate.gateObject != null)
		{
			// Automatic playback is turned off so the gate, exit and goal animations play only
			// when the coroutines call Play.
			gate.gateAnim = gate.gateObject.GetComponentInChildren(typeof(Animation)) as Animation;
			if (gate.gateAnim != null)
				gate.gateAnim.playAutomatically = false;
		}
		if (exitGateway != null)
		{
			exitGatewayAnim = exitGateway.GetComponentInChildren(typeof(Animation)) as Animation;
			if (exitGatewayAnim != null)
				exitGatewayAnim.playAutomatically = false;
		}
		if (levelGoal != null) 
		{
			levelGoalAnim = levelGoal.GetComponentInChildren(typeof(Animation)) as Animation;
			if (levelGoalAnim != null)
				levelGoalAnim.playAutomatically = false;
			// Hidden until UnlockLevelExit activates it.
			levelGoal.gameObject.SetActive(false);
		}		
		
		if (!needToKillAllEnemies && !needToFindAllItems && !needToOpenAllDoors && !needToCompleteQuests && !needToDestroyObjects)
			unlocked = true;
		
		// Without a GameStatus the scene runs standalone. The GUI scale is computed and, for an
		// intro level, a progress bar is created, scaled and hidden until OnGUI shows it while the
		// next level streams.
		if (gameStatus == null)			
		{
			CalculateGUIMult();
			if (intro.isIntroLevel && intro.introProgressBarPrefab != null)
			{
				intro.progressBar = Instantiate(intro.introProgressBarPrefab, new Vector3(0.5f, 0.1f, 2000), Quaternion.identity);
				intro.progressBarGUI = intro.progressBar.GetComponent(typeof(GUITexture)) as GUITexture;
				ScaleProgress(intro.guiMult);
				intro.progressBarGUI.enabled = false;
			}
		}
		else
		{
			// Restores the negative-score threshold for this level.
			negativeScore.currNegativeScoreNeeded = negativeScore.negativeScoreNeeded;
			GameStatus.currentLevelName = levelNameToShow;	
			// Publishes the totals that Update and the gate checks compare against the kill and
			// find counters.
			GameStatus.enemiesOnLevel = enemiesOnLevel == 0 && enemiesInSpawns > 0 ? enemiesInSpawns : enemiesOnLevel;
			GameStatus.bossesOnLevel = bossesOnLevel == 0 && bossesInSpawns > 0 ? bossesInSpawns : bossesOnLevel;
			GameStatus.itemsOnLevel = itemsNeeded == 0 && itemsInPickups > 0 ? itemsInPickups : itemsNeeded;
			enemiesOnLevel = GameStatus.enemiesOnLevel;
			bossesOnLevel = GameStatus.bossesOnLevel;
			itemsNeeded = GameStatus.itemsOnLevel;

			maxFriends = maxFriendsOnLevel;
			maxEnemies = maxEnemiesOnLevel;
			friendAliveCount = 0;
			enemyAliveCount = 0;
			bossAliveCount = 0;
			aiZone = 1;
			questsCompleted = false;
			useGlobalWaterLevel = false;
		}
	}	
	

	/// <summary>
	/// Called after every Awake, so gameStatus and player are already looked up here.
	/// </summary>
	public virtual void Start() 
    {
		if (gameStatus != null)
		{
			// Unpauses audio and applies the stored listener volume before the score is reset;
			// standalone scenes read the volume from PlayerPrefs instead.
			AudioListener.pause = false;
			AudioListener.volume = GameStatus.listenerVolume;
			gameStatus.ResetScore(player);
		}
		else
		{
			if (PlayerPrefs.HasKey("listenerVolume"))
				AudioListener.volume = PlayerPrefs.GetFloat("listenerVolume");
		}
        
		introIsPlaying = false;		
		if (intro.introOnLevelStart)
			StartCoroutine(PlayIntro());
		fight = false;
		// Fight first runs after 0.2 seconds and then every 0.5 seconds for the life of the
		// component.
		InvokeRepeating("Fight", 0.2f, 0.5f);
    }


	public virtual void Update() 
	{
		if (introIsPlaying || intro.isIntroLevel || busy)
		{
			// During any cutscene, or on an intro level, Return, the Action button or a late touch
			// zeroes introDuration so the waiting loop ends on its next frame.
			if (Input.GetKeyDown(KeyCode.Return) || Input.GetButtonDown("Action") || (Input.touchCount > 0 && Time.time > introEndTime))
			    introDuration = 0;
		}
		else
		{
			if (!unlocked)
			{
				// By operator precedence the kill goal reads (needToKill and enemies done and
				// bosses done) or not needToKill. The other goals each pass when their flag is
				// off. For example, with only needToFindAllItems set and 3 of 3 items found, the
				// exit unlocks.
				if ((needToKillAllEnemies && GameStatus.enemiesKilled >= GameStatus.enemiesOnLevel && 
					GameStatus.bossesKilled >= GameStatus.bossesOnLevel || !needToKillAllEnemies) && 
					(!needToFindAllItems || GameStatus.itemsFound >= GameStatus.itemsOnLevel) &&
					(!needToOpenAllDoors || (player.firstKeyUsed && player.secondKeyUsed && player.thirdKeyUsed))
					&& (!needToCompleteQuests || questsCompleted) && 
					(!needToDestroyObjects || CheckObjects()))
				{
					StartCoroutine(UnlockLevelExit());
					unlocked = true;				
				}
			}
			
			// A gate opens only once (gateUsed), only while the exit is still locked, and only
			// when the condition for its type holds; these checks compare with ==.
			GateType gateType = gate.gateType;
			if (gateType == GateType.AllEnemiesKilled)
			{
				if (gate.gateObject != null && !gate.gateUsed && !unlocked && GameStatus.enemiesOnLevel == GameStatus.enemiesKilled && GameStatus.bossesOnLevel == GameStatus.bossesKilled)
					StartCoroutine(OpenGate());
			}
			else if (gateType == GateType.AllItemsFound)
			{
				if (gate.gateObject != null && !gate.gateUsed && !unlocked && GameStatus.itemsFound == GameStatus.itemsOnLevel)
					StartCoroutine(OpenGate());
			}
			else if (gateType == GateType.AllDoorsOpened)
			{
				if (gate.gateObject != null && !gate.gateUsed && !unlocked && player.firstKeyUsed && player.secondKeyUsed && player.thirdKeyUsed)
					StartCoroutine(OpenGate());
			}
			else if (gateType == GateType.AllObjectsDestroyed)
				 if (gate.gateObject != null && !gate.gateUsed && !unlocked && CheckObjects())
					StartCoroutine(OpenGate());
		}		

	}


	public virtual void OnGUI()
	{
		if (isLoading)
		{
			if (intro.introGuiSkin != null)
				GUI.skin = intro.introGuiSkin;
			GUI.color = intro.introGuiColor;
			// Streaming progress for the next level, from 0 to 1.
			float introNextLevelPrecentage = Application.GetStreamProgressForLevel(intro.introNextLevel);
			if (intro.progressBar != null)
			{
				intro.progressBarGUI.enabled = true;
				// Stretches the bar from its scaled left edge; for example, xMin 100, width 400
				// and progress 0.25 give xMax 200.
				float xMax = intro.originalPixelRect.xMin + (introNextLevelPrecentage * intro.originalPixelRect.width);
				Rect pixInset = intro.progressBarGUI.pixelInset;
				pixInset.xMax = xMax;
				intro.progressBarGUI.pixelInset = pixInset;
			}
			int ceilPerc = Mathf.RoundToInt(introNextLevelPrecentage * 100);
			// Scales the GUI by guiMult, so the label rectangle is given in original-resolution
			// units and covers the bottom tenth of the screen.
			GUI.matrix = Matrix4x4.TRS ( Vector3.zero, Quaternion.identity, new Vector3 ( intro.guiMult, intro.guiMult, 1 ) );
			GUI.Label(new Rect(0.0f, (Screen.height / intro.guiMult) * 0.9f, Screen.width / intro.guiMult, (Screen.height / intro.guiMult) * 0.1f), Lean.LeanLocalization.GetTranslationText("Downloaded") + " " + ceilPerc + "%", intro.loadingTextGuiStyle);
			// When the level is fully streamed and loadable, loading stops and the level is loaded
			// with a fade, using the texture if one is set and the colour otherwise.
			if (introNextLevelPrecentage == 1 && Application.CanStreamedLevelBeLoaded(intro.introNextLevel))
			{
				if (intro.progressBar != null)
					intro.progressBarGUI.enabled = false;
				isLoading = false;
				if (intro.introFadeTexture != null)
					LevelLoadFade.FadeAndLoadLevel(intro.introNextLevel, intro.introFadeTexture, intro.introFadeTime);
				else
					LevelLoadFade.FadeAndLoadLevel(intro.introNextLevel, intro.introFadeColor, intro.introFadeTime);
			}
		}			
	}


	public virtual IEnumerator PlayIntro() 
	{
		// Yielding a bool waits one frame before the intro starts.
		yield return (Time.timeSinceLevelLoad > 0);
		IntroType introType = intro.introType;
		if (introType == IntroType.IntroMovie)
			PlayIntroMovie();
		else if (introType == IntroType.IntroCamera)
			StartCoroutine(PlayIntroCamera());
	}
		

	/// <summary>
	/// introIsPlaying is set and cleared around the movie call. Afterwards an intro level saves the
	/// score and loads the next level, or starts OnGUI streaming when standalone; any other level
	/// shows the player again.
	/// </summary>
	public virtual void PlayIntroMovie()
	{
		if (player != null && intro.hidePlayer)
			player.HidePlayer(true);
		introIsPlaying = true;
		Handheld.PlayFullScreenMovie(intro.iPhoneMoviePath, intro.introFadeColor, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);		
		introIsPlaying = false;
		if (intro.isIntroLevel)
		{
			if (gameStatus != null)
			{
				gameStatus.GetScore(player);
				GameStatus.LoadLevelWithProgress(GameStatus.nextLevel, GameStatus.nextTexture);
			}
			else
				isLoading = true;
		}
		else if (player != null && intro.hidePlayer)
			player.HidePlayer(false);
	}


	public virtual IEnumerator PlayIntroCamera() 
	{
		// Remembers the loaded additive scene and the camera so both can be restored after the
		// intro.
		string currAddLevel = GameStatus.addLevel;
		Transform currentCam = currCamera;
		
		// Loads the intro's own additive scene first, when it differs from the loaded one.
		if (intro.additionalLevel != string.Empty && intro.additionalLevel != GameStatus.addLevel)
			yield return StartCoroutine(LoadAdditionalLevel(intro.additionalLevel));
		
		ChangeCamera(intro.introCamera);		
		if (player != null)
		{
			pauseMenu.HideGUI(true);
			if (!intro.hidePlayer)
			{
				if (player.tpsAnim != null)
				{
					player.tpsAnim.aim = false;
					if (player.tpsAnim.crouch)
						player.tpsAnim.Crouch();
				}
			}
			else
				player.HidePlayer(true);
		}
		// Uses introTime when it is positive or when the camera has no animation clip; otherwise
		// the clip length. For example, introTime 0 and a 5-second clip give 5.
		introDuration = intro.introTime > 0 || intro.introCamera.GetComponent<Animation>() == null || intro.introCamera.GetComponent<Animation>().clip == null ? intro.introTime : intro.introCamera.GetComponent<Animation>().clip.length;
		introEndTime = Time.time + 2;
		introIsPlaying = true;
		// Counts down with frame time; Update may zero introDuration to end the loop early.
		while (introDuration > 0)
		{
			introDuration -= Time.deltaTime;
			yield return null;
		}
		introIsPlaying = false;
		
		if (!intro.isIntroLevel)
		{
			// Restores the previous scene and camera only if the intro camera is still current, so
			// a switch made during the intro is kept.
			if ((currCamera == intro.introCamera) && (currAddLevel != string.Empty) && (currAddLevel != GameStatus.addLevel))
				yield return StartCoroutine(LoadAdditionalLevel(currAddLevel));
			if (player != null)
			{
				pauseMenu.HideGUI(false);
				if (intro.hidePlayer)
					player.HidePlayer(false);
			}
			if (currCamera == intro.introCamera)
				ChangeCamera(currentCam);
		}
		else
		{
			// An intro level never returns to play: it saves the score and loads the next level,
			// or streams it when standalone.
			if (gameStatus != null)
			{
				gameStatus.GetScore(player);
				GameStatus.LoadLevelWithProgress(GameStatus.nextLevel, GameStatus.nextTexture);
			}
			else
				isLoading = true;
		}		
	}

	
	public virtual IEnumerator OpenGate() 
	{
		// Set first so Update does not start a second OpenGate on the next frame.
		gate.gateUsed = true;
		
		// Stops any looping sound on the gate before the opening sound plays.
		if (gate.gateObject.GetComponentInChildren(typeof(AudioSource)) != null)
			((AudioSource)gate.gateObject.GetComponentInChildren(typeof(AudioSource))).Stop();
		if (gate.gateSound != null)
			PlayAudioClip(gate.gateSound, 1, 1, gate.gateObject.transform.position, 1);
		// Without a playable animation, the gate is simply deactivated.
		if (gate.gateAnim != null && gate.gateAnim.clip != null)
			gate.gateAnim.Play();
		else
			gate.gateObject.gameObject.SetActive(false);
		player.InfoText(gate.gateText);
		
		if (gate.gateCamera != null)
		{
			Transform currentCam = currCamera;
			ChangeCamera(gate.gateCamera);
			pauseMenu.HideGUI(true);			
			introDuration = gate.gateTime > 0 || gate.gateCamera.GetComponent<Animation>() == null || gate.gateCamera.GetComponent<Animation>().clip == null ? gate.gateTime : gate.gateCamera.GetComponent<Animation>().clip.length;
			introEndTime = Time.time + 2;
			busy = true;
			while (introDuration > 0)
			{
				introDuration -= Time.deltaTime;
				yield return null;
			}
			busy = false;	
			// If the player died during the sequence, the GUI and camera are left for the death
			// handling.
			if (!player.isDead)
			{
				pauseMenu.HideGUI(false);
				ChangeCamera(currentCam);
			}
		}
	}


	public virtual void LevelScore(int score, bool showScoreInfo) 
	{
		// Positive scores go to levelScore, negative ones to GameStatus.negativeScore.
		if (score > 0)
		{
			GameStatus.levelScore += score;			
			if (showScoreInfo && player != null)
				player.InfoText(Lean.LeanLocalization.GetTranslationText("Money") + " + " + score);
			// A score goal unlocks the exit directly, regardless of the other goal flags. Once the
			// exit counts as unlocked, only the score that reaches the goal does so.
			if (scoreNeeded > 0 && GameStatus.levelScore >= scoreNeeded && (!unlocked || GameStatus.levelScore - score < scoreNeeded))
			{
				StartCoroutine(UnlockLevelExit());
				unlocked = true;
			}
		}
		else if (score < 0)
		{
			GameStatus.negativeScore += score;		
			// Game over triggers only with a negative threshold that the total falls below; for
			// example, a threshold of -100, a total of -90 and a score of -20 give -110, which
			// ends the game.
			if (negativeScore.negativeScoreNeeded < 0 && GameStatus.negativeScore < negativeScore.negativeScoreNeeded)
			{
				if (player != null)
					player.InfoText(negativeScore.gameOverText);
				StartCoroutine(pauseMenu.GameOver(true));
			}
			else if (showScoreInfo && player != null)
				player.InfoText(negativeScore.scoreInfoText);		
		}
	}


	public virtual IEnumerator UnlockLevelExit() 
	{
		if (exitGateway != null)
		{
			// Same sequence as OpenGate: stop looping audio, play the sound, then animate or hide
			// the exit gateway.
			if (exitGateway.GetComponentInChildren(typeof(AudioSource)) != null)
				((AudioSource)exitGateway.GetComponentInChildren(typeof(AudioSource))).Stop();
			if (unlockedGateSound != null)
				PlayAudioClip(unlockedGateSound, 1, 1, exitGateway.transform.position, 1);
			if (exitGatewayAnim != null && exitGatewayAnim.clip != null)
				exitGatewayAnim.Play();
			else
				exitGateway.gameObject.SetActive(false);
		}
		if (levelGoal != null) 
			levelGoal.gameObject.SetActive(true);
		player.InfoText(unlockedGateText);
		
		if (unlockedGateCamera != null)
		{
			Transform currentCam = currCamera;
			ChangeCamera(unlockedGateCamera);
			pauseMenu.HideGUI(true);			
			introDuration = unlockedGateTime > 0 || unlockedGateCamera.GetComponent<Animation>() == null || unlockedGateCamera.GetComponent<Animation>().clip == null ? unlockedGateTime : unlockedGateCamera.GetComponent<Animation>().clip.length;
			introEndTime = Time.time + 2;
			busy = true;
			while (introDuration > 0)
			{
				introDuration -= Time.deltaTime;
				yield return null;
			}
			busy = false;	
			if (!player.isDead)
			{
				pauseMenu.HideGUI(false);
				ChangeCamera(currentCam);
			}
		}
		
		// Waits until the player is alive before completing, so completion never starts during a
		// death.
		while (player.isDead)
			yield return null;		
		if (!useLevelGoal)
			StartCoroutine(LevelCompleted());
	}
	

	public virtual IEnumerator LevelCompleted() 
	{
		// Needs a GameStatus object, because it saves the score and reads scoreLevel and mainMenu
		// from it.
		gameStatus.GetScore(player);
		if (levelGoal != null && useLevelGoal)
		{
			if (levelCompleteSound != null)
				PlayAudioClip(levelCompleteSound, 1, 1, levelGoal.transform.position, 1);
			if (levelGoalAnim != null && levelGoalAnim.clip != null)
				levelGoalAnim.Play();
		}
		player.InfoText(levelCompleteText);
		
		if (levelCompleteCamera != null)
		{
			pauseMenu.HideGUI(true);
			// In third person with the player shown, HideHead false is broadcast so the head is
			// visible to the completion camera.
			if (hidePlayer)
				player.HidePlayer(true);
			else if (GameStatus.gameType == GameType.ThirdPerson)
				player.BroadcastMessage("HideHead", false);
			ChangeCamera(levelCompleteCamera);
			introDuration = levelCompleteTime > 0 || levelCompleteCamera.GetComponent<Animation>() == null || levelCompleteCamera.GetComponent<Animation>().clip == null ? levelCompleteTime : levelCompleteCamera.GetComponent<Animation>().clip.length;
			introEndTime = Time.time + 2;
			// busy is not cleared, so Update only handles skip input until the score level loads.
			busy = true;
			while (introDuration > 0)
			{
				introDuration -= Time.deltaTime;
				yield return null;
			}
		}
		else
			yield return new WaitForSeconds(levelCompleteTime);
		
		// Marks the game over for pauseMenu before the score level loads.
		pauseMenu.gameOver = true;
		GameStatus.LoadLevelWithProgress(gameStatus.scoreLevel, gameStatus.mainMenu.fadeTexture);	
	}
	

	public virtual void ChangeCamera(Transform newCamera)
	{
		// Deactivates the previous view so only one camera rig is active.
		if (currCamera != null && newCamera != currCamera)
			currCamera.gameObject.SetActive(false);
		newCamera.gameObject.SetActive(true);
		if (gameStatus != null && pauseMenu != null)
		{
			Camera[] cams = newCamera.GetComponentsInChildren<Camera>(true);
			for (int i = 0; i < cams.Length; i++)
			{
				if (cams[i].CompareTag("MainCamera"))
					cams[i].rect = GameStatus.headsetMode && !pauseMenu.IsGamePaused() && cams.Length == 2 ? new Rect(0.5f, 0, 0.5f, 1) : new Rect(0, 0, 1, 1);
				else
				{
					cams[i].rect = new Rect(0, 0, 0.5f, 1);
					cams[i].gameObject.SetActive(GameStatus.headsetMode && !pauseMenu.IsGamePaused());
				}
				
				if (!pauseMenu.isMainMenu)
				{
					// The pause effect component is enabled only while paused and when effects are
					// turned on; it is skipped in the main menu.
					pauseEffect = cams[i].GetComponent(GameStatus.pauseEffect) as MonoBehaviour;
					if (pauseEffect != null)
						pauseEffect.enabled = GameStatus.enableEffects && pauseMenu.IsGamePaused();
				}
			}
		}
		// The underwater switch and the camera animation run only on an actual change of camera.
		if (newCamera != currCamera)
		{
			if (underwaterScript != null)
				underwaterScript.SwitchCamera(newCamera);
			if (newCamera.GetComponent<Animation>() != null && newCamera.GetComponent<Animation>().clip != null)
				newCamera.GetComponent<Animation>().Play();
			currCamera = newCamera;
		}
		
		// Skipped while the level is still on its first frame.
		if (Time.timeSinceLevelLoad > 0)
			StartCoroutine(CheckNavmesh(newCamera));
	}
	
	
	public virtual IEnumerator CheckNavmesh(Transform newCamera)
	{
		if (navmeshCollider != null)
		{
			// The navmesh collider stays on whenever the view is not the player's camera or the
			// player is inside the ground trigger. Otherwise it turns off after 3 seconds, unless
			// the player has entered the trigger by then.
			if ((newCamera != player.camTransform) || isPlayerInsideGroundTrigger)
				navmeshCollider.SetActive(true);
			else
			{
				yield return new WaitForSeconds(3);
				if (navmeshCollider != null && !isPlayerInsideGroundTrigger)
					navmeshCollider.SetActive(false);
			}
		}
	}

	
	public virtual IEnumerator LoadAdditionalLevel(string levelToLoad) 
	{
		// Does nothing for an empty name or for the scene that is already loaded.
		if (levelToLoad != string.Empty && GameStatus.addLevel != levelToLoad)
		{
			GameStatus.fade = true;			
			string levelLoaded = GameStatus.addLevel;
			bool lowMemory = GameStatus.lowMemory;
			// Recorded before loading so other checks of addLevel see the new scene at once.
			GameStatus.addLevel = levelToLoad;
			// Normally the new scene loads before the old one unloads; with lowMemory the old
			// scene's unload is requested first. GameStatus.fade stays true for the whole swap.
			if (!lowMemory)
				yield return StartCoroutine(gameStatus.LoadLevelAdditive(levelToLoad));
			SceneManager.UnloadSceneAsync(levelLoaded);
			if (lowMemory)
				yield return StartCoroutine(gameStatus.LoadLevelAdditive(levelToLoad));
			GameStatus.fade = false;
		}
	}


    public virtual bool CheckObjects()
    {
        foreach(GameObject g in objectsToDestroy)
            if (g != null)
                return false;
        return true;
    }	


	/// <summary>
	/// Counts detections: the player being detected, plus each friend or animal root (tagged
	/// Friend) that was detected and is targeting something other than the player. fight is true
	/// when the count is above zero.
	/// </summary>
	public virtual void Fight()
	{
		counter = 0;
		if ((player != null) && player.playerSpeech.wasDetected)
			counter++;
		GameObject[] friends = GameObject.FindGameObjectsWithTag("Friend");
		FriendlyAI currFriend;
		AnimalAI currAnimal;
		foreach(GameObject g in friends)
		{
			currFriend = g.transform.root.GetComponent<FriendlyAI>();
			currAnimal = g.transform.root.GetComponent<AnimalAI>();
			if ((currFriend != null && currFriend.wasDetected && (currFriend.closestEnemy != player.playerTransform)) ||
				(currAnimal != null && currAnimal.wasDetected && (currAnimal.target != player.playerTransform)))
					counter++;
		}
		fight = counter > 0;
	}
	

	public virtual void CalculateGUIMult()
	{		
		// For example, a 1920-pixel screen with originalRes.x of 1280 gives a scale of 1.5.
		intro.guiMult = Screen.width / intro.originalRes.x;		
    }


    public virtual void ScaleProgress(float mult)
    {
        Rect inset = intro.progressBarGUI.pixelInset;
        inset.x = inset.x * mult;
        inset.y = inset.y * mult;
        inset.width = inset.width * mult;
        inset.height = inset.height * mult;
        intro.progressBarGUI.pixelInset = inset;
        // The scaled inset becomes the full extent of the bar that OnGUI fills in.
        intro.originalPixelRect = intro.progressBarGUI.pixelInset;
    }


	[ContextMenu("Update Waypoints")]
	public virtual void UpdateWaypoints()
    {
		RebuildWaypointList();
    }


    public virtual void RebuildWaypointList()
    {
        // Every waypoint is collected before any links are built, because each point links against
        // the complete list.
        waypoints = new List<AutoWayPoint>();
        AutoWayPoint[] wp = FindObjectsOfType(typeof(AutoWayPoint)) as AutoWayPoint[];
        foreach(AutoWayPoint w in wp)
            waypoints.Add(w);
        for (int i = 0; i < waypoints.Count; i++)
            RecalculateConnectedWaypoints(waypoints[i]);
    }


    public virtual void RecalculateConnectedWaypoints(AutoWayPoint point)
    {
        point.connected = new List<AutoWayPoint>();
        for (int i = 0; i < waypoints.Count; i++)
        {
            // Links a point to every other point in the same group. If either point is
            // visibility-only, the link also needs a clear line on waypointsMask. Links are built
            // from this point's side only.
            if (waypoints[i] == null || waypoints[i] == point) continue;
            if (waypoints[i].groupName == point.groupName)
                if (point.useOnlyIfVisible || waypoints[i].useOnlyIfVisible)
                {
                    if (!Physics.Linecast(point.transform.position, waypoints[i].transform.position, waypointsMask))
                        point.connected.Add(waypoints[i]);
                }
                else
                    point.connected.Add(waypoints[i]);
        }
        point.added = true;
    }


    public virtual void RemoveWaypointFromList(AutoWayPoint point)
    {
        for (int i = 0; i < waypoints.Count; i++)
            if (point == waypoints[i])
                waypoints.RemoveAt(i);
        // Clears the flag that RecalculateConnectedWaypoints sets.
        point.added = false;
    }


    public static AutoWayPoint FindClosest(Vector3 pos, string name)
    {
        AutoWayPoint closest = null;
        // Only points within 100000 units can be chosen; null is returned when no point of the
        // group qualifies.
        float minDist = 100000;
        for (int i = 0; i < waypoints.Count; i++)
            if (waypoints[i] != null && name == waypoints[i].groupName)
            {
                float dist = Vector3.Distance(waypoints[i].transform.position, pos);
                if (dist < minDist)
                {
                    minDist = dist;
                    closest = waypoints[i];
                }
            }
        return closest;
    }


    public static AudioSource PlayAudioClip(AudioClip clip, float audioMinDistance, float pitch, Vector3 position, float volume)
    {
        GameObject audioGameObject = new GameObject("One shot audio");
        audioGameObject.transform.position = position;
        AudioSource source = audioGameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        source.clip = clip;
        source.volume = volume;
        // A fully 3D source at the given position, destroyed after the clip's length in seconds.
        source.spatialBlend = 1;
        source.minDistance = audioMinDistance;
        source.pitch = pitch;
        source.Play();
        Destroy(audioGameObject, clip.length);
        return source;
    }


    public static AudioSource Play2DAudio(AudioClip clip, float volume)
    {
        GameObject audioGameObject = new GameObject("One shot audio");
        AudioSource source = audioGameObject.AddComponent(typeof(AudioSource)) as AudioSource;
        source.clip = clip;
        source.volume = volume;
        // A 2D source that skips reverb zones, destroyed after the clip's length in seconds.
        source.spatialBlend = 0;
        source.bypassReverbZones = true;
        source.Play();
        Destroy(audioGameObject, clip.length);
        return source;
    }
}

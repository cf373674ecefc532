/*
 * Drives the game's scene flow end to end through the test Engine. Each test registers scene
 * builders by name and loads one. It then advances single frames with Step or simulated seconds
 * with Run. Finally it checks the active scene, the drawn GUI text, static GameStatus and
 * LevelStatus fields, and PlayerPrefs. LevelScene and Status build what a level or a menu needs,
 * while Key and Click press input and step so the reaction can be read. Static fields and
 * PlayerPrefs outlive scene loads, so tests set them before Load whenever the loaded scene reads
 * them at start.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FlowTests : GameTest
{
	/// <summary>
	/// The player from the latest LevelScene or FirstPerson build; builders reassign it on every
	/// load, so asserts after a scene change reach the new instance.
	/// </summary>
	Player P;
	/// <summary>
	/// The current level's HUD text, where messages such as Exit Unlocked and Money + 50 are
	/// expected to appear.
	/// </summary>
	GUIText info;

	// Answers a dialog's callback.
	class Receiver : MonoBehaviour { public int oks; void OnOk() { oks++; } }

	// A level scene: the shared level objects, the player with a HUD info text, the task holder, then the extras.
	void LevelScene(string name, Action<GameStatus, LevelStatus> setup = null, Action extra = null)
	{
		// The builder runs on each load of the scene rather than now, so P and info are refreshed
		// whenever the scene loads again, as in the Level01 to Level02 test.
		Engine.RegisterScene(name, () =>
		{
			// setup receives the session's GameStatus and the level's LevelStatus, and its values
			// are in place before the player is made.
			Level(setup);
			P = MakePlayer(Vector3.zero);
			// The info object gets a TimedFadeText and is handed to the player's GUI, so level
			// messages land in the field the tests read.
			GameObject go = Obj("Info", Vector3.zero);
			info = Add<GUIText>(go);
			Add<TimedFadeText>(go);
			P.playerGUI.infoTextGUI = info;
			Add<ButtonController>(Obj("Buttons", Vector3.zero));
			// extra runs last, after the player and HUD exist.
			if (extra != null) extra();
		});
	}

	// The session's GameStatus as the start menu makes it; menu adds the menu's camera, LevelStatus and fm.
	static GameStatus Status(bool menu, params string[] levels)
	{
		// The tablet skin is built with two custom styles named quit and language, and the phone
		// skin reuses the same object, so both screen sizes draw with these styles.
		GameStatus g = Add<GameStatus>(Obj("GameStatus", Vector3.zero), s => s.mainMenu.tabletSkin = new GUISkin { customStyles = new[] { new GUIStyle("quit"), new GUIStyle("language") } });
		g.mainMenu.phoneSkin = g.mainMenu.tabletSkin;
		// Each name becomes one Levels entry in order; with Level01 and Level02 they sit at index
		// 0 and 1, which later show up as currLevelIndex and nextLevel.
		g.levels = Array.ConvertAll(levels, l => new Levels { level = l });
		if (menu)
		{
			// Tagged MainCamera so main-camera lookups in the menu scene find it.
			Add<Camera>(Obj("Main Camera", Vector3.zero)).tag = "MainCamera";
			GameObject menuObj = Obj("Menu", Vector3.zero);
			Add<LevelStatus>(menuObj);
			Add<fm>(menuObj, f => f.isMainMenu = true);
		}
		return g;
	}

	/// <summary>
	/// Replaces the level list so Level01 is followed by Level02, for tests that need a next level
	/// or a score screen.
	/// </summary>
	static void TwoLevels(GameStatus g) { g.levels = new[] { new Levels { level = "Level01" }, new Levels { level = "Level02" } }; }
	/// <summary>
	/// The trigger is 2 units on each side and centred on pos; at (0, 1, 10) it covers y 0 to 2 and
	/// z 9 to 11, which the player enters when moved to (0, 0, 10).
	/// </summary>
	static GameObject Box(string name, Vector3 pos) { GameObject go = Obj(name, pos); Add<BoxCollider>(go, c => { c.isTrigger = true; c.size = Vector3.one * 2f; }); return go; }
	/// <summary>
	/// One frame after the load makes the scene active; some start-time work appears only after
	/// further steps, as the resumed-game test shows.
	/// </summary>
	static void Load(string scene) { Engine.LoadScene(scene); Step(); }
	/// <summary>
	/// Press and release each get their own frame, so code reacting to key down and to key up both
	/// see the key.
	/// </summary>
	static void Key(string key) { Engine.SetKey(key, true); Step(); Engine.SetKey(key, false); Step(); }
	/// <summary>
	/// Two frames, so the click and the screen it leads to are both processed before Shown is read.
	/// </summary>
	static void Click(string text) { Engine.Click(text); Step(); Step(); }
	static void Tablet() { Screen.SetResolution(1024, 768, false); }
	/// <summary>
	/// All GUI text drawn in the last frame, as one string whose lines the WebGL check splits on
	/// newline.
	/// </summary>
	static string Shown { get { return Engine.ScreenText; } }

	[Fact]
	public void OneGameStatusKeepsTheSessionSettings()
	{
		// Saved before the menu loads; the session is expected to read it into the static
		// musicVolume.
		PlayerPrefs.SetFloat("musicVolume", 0.3f);
		GameStatus first = null;
		// first keeps the StartMenu instance, while Level01 builds a second one that must not
		// survive alongside it.
		Engine.RegisterScene("StartMenu", () => first = Status(false, "Level01"));
		Engine.RegisterScene("Level01", () => Status(false, "Level01"));
		Load("StartMenu");
		// Loaded through SceneManager and stepped twice, giving the duplicate GameStatus time to
		// go.
		SceneManager.LoadScene("Level01");
		Step();
		Step();
		Assert.Single(UnityEngine.Object.FindObjectsOfType(typeof(GameStatus)));
		Assert.True(first != null);
		Assert.Equal(0.3f, GameStatus.musicVolume);
		// A single session start is expected to count runNum up to 1.
		Assert.Equal(1, PlayerPrefs.GetInt("runNum"));
	}

	[Fact]
	public void LoadWithProgressFadesOutThenLoads()
	{
		Engine.RegisterScene("Menu", () => Status(false, "Level01"));
		Engine.RegisterScene("Level01", () => Obj("Marker", Vector3.zero));
		Load("Menu");
		// Null progress target; the test expects Menu to stay active at 0.5 seconds and Level01 to
		// be active by 1.1 seconds in total.
		GameStatus.LoadLevelWithProgress("Level01", null);
		Run(0.5f);
		Assert.Equal("Menu", Engine.ActiveScene);
		Run(0.6f);
		Assert.Equal("Level01", Engine.ActiveScene);
		Assert.NotNull(GameObject.Find("Marker"));
		// Level01 builds no GameStatus, so the one found must be the Menu's, carried over.
		Assert.NotNull(GameObject.Find("GameStatus"));
	}

	[Fact]
	public void NewGameWithAnUnknownLevelNameWaitsAtZeroPercent()
	{
		// Levl01 matches no registered scene, so the download never progresses.
		Engine.RegisterScene("StartMenu", () => Status(true, "Levl01"));
		Load("StartMenu");
		Click("New Game");
		// Two seconds later the menu is still active and the progress text still reads 0%.
		Run(2f);
		Assert.Equal("StartMenu", Engine.ActiveScene);
		Assert.Contains("Downloaded 0%", Shown);
	}

	[Fact]
	public void EnteringAnAreaSwapsTheAdditiveSceneAndShowsItsName()
	{
		GameObject dock = null;
		LevelScene("Level01", null, () =>
		{
			// The kinematic crate sits inside the trigger from the start; the first 0.2-second
			// check expects no swap, so only the player's entry counts.
			Add<AdditionalLevel>(Box("ToHarbour", new Vector3(0f, 1f, 10f)), a => a.levelToLoad = "AreaB");
			Add<Rigidbody>(Add<BoxCollider>(Obj("Crate", new Vector3(0f, 1f, 10f))).gameObject, r => r.isKinematic = true);
		});
		Engine.RegisterScene("AreaA", () => dock = Obj("Dock", Vector3.zero));
		Engine.RegisterScene("AreaB", () => Add<AdditionalLevelStatus>(Obj("Harbour", Vector3.zero), a => a.levelNameToShow = "Harbour"));
		Load("Level01");
		// AreaA is loaded additively and named as the current additive scene by hand, as if it had
		// been entered earlier.
		SceneManager.LoadScene("AreaA", LoadSceneMode.Additive);
		GameStatus.addLevel = "AreaA";
		Run(0.2f);
		Assert.Equal("AreaA", GameStatus.addLevel);
		P.transform.position = new Vector3(0f, 0f, 10f);
		Run(0.2f);
		Assert.Equal("AreaB", GameStatus.addLevel);
		// Unity's overloaded == reports a destroyed object as null, so this is true once AreaA's
		// Dock is gone with its scene.
		Assert.True(dock == null);
		Assert.NotNull(GameObject.Find("Harbour"));
		// The area name appears only after a further 1.2 seconds.
		Run(1.2f);
		Assert.Contains("Harbour", Shown);
	}

	[Fact]
	public void LevelStartResetsTheCountersAndFindsTheNextLevel()
	{
		GameObject doneCam = null;
		LevelScene("Level01", (g, ls) =>
		{
			TwoLevels(g);
			ls.enemiesOnLevel = 3;
			ls.levelCompleteCamera = (doneCam = Obj("DoneCam", Vector3.zero)).transform;
		});
		// Set before loading so the test can see level start reset it to 0.
		GameStatus.enemiesKilled = 5;
		Load("Level01");
		Step();
		Assert.Same(P, LevelStatus.player);
		// The current camera is expected to be the player's rig, named CameraRig.
		Assert.Equal("CameraRig", LevelStatus.currCamera.name);
		Assert.Equal(3, GameStatus.enemiesOnLevel);
		Assert.Equal(0, GameStatus.enemiesKilled);
		Assert.Equal(0, GameStatus.currLevelIndex);
		// Levels Level01 and Level02 with current index 0 give index 1, Level02, as the next
		// level.
		Assert.Equal("Level02", GameStatus.nextLevel);
		// The completion camera stays hidden until the level is completed.
		Assert.False(doneCam.activeSelf);
	}

	[Fact]
	public void CameraSwitchAndNavmeshColliderFollowThePlayer()
	{
		GameObject rigB = null, navmesh = null;
		LevelScene("Level01", (g, ls) => ls.navmeshCollider = navmesh = Obj("NavmeshCollider", Vector3.zero), () =>
		{
			rigB = Obj("RigB", new Vector3(0f, 5f, -5f));
			Add<Camera>(rigB).tag = "MainCamera";
			Add<NavmeshColliderTrigger>(Box("Yard", new Vector3(0f, 1f, 20f)));
		});
		Load("Level01");
		Run(0.1f);
		LevelStatus ls = P.levelStateMachine;
		Transform rigA = LevelStatus.currCamera;
		// Switching to RigB deactivates the old rig, activates the new one and makes it current.
		ls.ChangeCamera(rigB.transform);
		Assert.False(rigA.gameObject.activeSelf);
		Assert.True(rigB.activeSelf);
		Assert.Same(rigB.transform, LevelStatus.currCamera);
		// Just after a camera change the navmesh collider is on; switching back and waiting 3.1
		// seconds turns it off again.
		Assert.True(navmesh.activeSelf);
		ls.ChangeCamera(rigA);
		Run(3.1f);
		Assert.False(navmesh.activeSelf);
		// Standing in the Yard trigger at z 20 turns it on, and walking out turns it off within
		// 0.1 seconds.
		P.transform.position = new Vector3(0f, 0f, 20f);
		Run(0.1f);
		Assert.True(navmesh.activeSelf);
		P.transform.position = Vector3.zero;
		Run(0.1f);
		Assert.False(navmesh.activeSelf);
	}

	[Fact]
	public void GoalNeedsAllKillsThenUnlocksAndCompletesTheLevel()
	{
		GameObject exit = null, beacon = null;
		LevelScene("Level01", (g, ls) =>
		{
			TwoLevels(g);
			ls.enemiesOnLevel = 1;
			// With kills required, the goal refuses the player while enemiesKilled is below
			// enemiesOnLevel, here 0 of 1.
			ls.needToKillAllEnemies = true;
			ls.exitGateway = exit = Obj("Exit", new Vector3(0f, 1f, 8f));
			ls.levelGoal = beacon = Obj("Beacon", new Vector3(0f, 3f, 10f));
		}, () => Add<LevelCompleted>(Box("Goal", new Vector3(0f, 1f, 10f))));
		Engine.RegisterScene("Score", () => Obj("ScoreScreen", Vector3.zero));
		Load("Level01");
		Run(0.1f);
		P.transform.position = new Vector3(0f, 0f, 10f);
		Run(0.1f);
		Assert.Equal("Not all enemies were killed yet", info.text);
		// Six seconds later the refusal is still the current level task.
		Run(6f);
		Assert.Equal("Not all enemies were killed yet", GameStatus.currLevelTask);
		P.transform.position = Vector3.zero;
		// Reaching 1 of 1 kills while away from the goal hides the exit blocker, shows the beacon
		// and posts Exit Unlocked.
		GameStatus.enemiesKilled = 1;
		Run(0.1f);
		Assert.False(exit.activeSelf);
		Assert.True(beacon.activeSelf);
		Assert.Equal("Exit Unlocked", info.text);
		P.transform.position = new Vector3(0f, 0f, 10f);
		Run(0.1f);
		Assert.Equal("Level Completed", info.text);
		Assert.Equal(1, GameStatus.totalEnemiesKilled);
		// Completion stores 1 under the level's name; the start menu test reads that same key to
		// offer the following level.
		Assert.Equal(1, PlayerPrefs.GetInt("Level01"));
		// 3.2 seconds after completion the Score scene is active.
		Run(3.2f);
		Assert.Equal("Score", Engine.ActiveScene);
	}

	[Fact]
	public void GateOpensOnItsOwnGoalWhileTheExitWaitsForItems()
	{
		GameObject gate = null, gateCam = null, exit = null;
		LevelScene("Level01", (g, ls) =>
		{
			ls.enemiesOnLevel = 1;
			ls.itemsNeeded = 1;
			ls.needToFindAllItems = true;
			ls.exitGateway = exit = Obj("Exit", Vector3.zero);
			ls.gate.gateObject = gate = Obj("Gate", Vector3.zero);
			ls.gate.gateTime = 1f;
			ls.gate.gateCamera = (gateCam = Obj("GateCam", Vector3.zero)).transform;
			Add<Camera>(gateCam).tag = "MainCamera";
		});
		Load("Level01");
		Run(0.1f);
		// Killing the only enemy opens the gate: the gate object hides, the gate camera becomes
		// current and the pause GUI hides for gateTime.
		GameStatus.enemiesKilled = 1;
		Run(0.1f);
		Assert.False(gate.activeSelf);
		Assert.Equal("Gate Opened", info.text);
		Assert.Same(gateCam.transform, LevelStatus.currCamera);
		Assert.True(LevelStatus.pauseMenu.hideGUI);
		// Items found during the 1-second gate view: at 0.5 seconds the exit still stands; at 1.1
		// seconds the rig and GUI are back and the exit has opened.
		GameStatus.itemsFound = 1;
		Run(0.5f);
		Assert.True(exit.activeSelf);
		Run(0.6f);
		Assert.Equal("CameraRig", LevelStatus.currCamera.name);
		Assert.False(LevelStatus.pauseMenu.hideGUI);
		Assert.False(exit.activeSelf);
	}

	[Fact]
	public void MoneyAddsAndTooMuchNegativeScoreEndsTheGame()
	{
		Tablet();
		LevelScene("Level01");
		Load("Level01");
		Run(0.1f);
		LevelStatus ls = P.levelStateMachine;
		// 50 is added to levelScore and posted as Money + 50.
		ls.LevelScore(50, true);
		Assert.Equal(50, GameStatus.levelScore);
		Assert.Equal("Money + 50", info.text);
		// The score goal unlocks the exit once, not again for each further score.
		ls.scoreNeeded = 60;
		// 50 + 10 reaches scoreNeeded 60, so this call posts Exit Unlocked instead of the money
		// text.
		ls.LevelScore(10, true);
		Assert.Equal("Exit Unlocked", info.text);
		ls.LevelScore(10, true);
		Assert.Equal("Money + 10", info.text);
		// A negative amount with a threshold of 0 posts the friend-down message.
		ls.negativeScore.negativeScoreNeeded = 0;
		ls.LevelScore(-30, true);
		Assert.Equal("Friend is down!", info.text);
		// With the threshold at -20, a further -10 passed with false posts Too many people died!;
		// 3.1 seconds later time is stopped at 0 and Game Over is drawn.
		ls.negativeScore.negativeScoreNeeded = -20;
		ls.LevelScore(-10, false);
		Assert.Equal("Too many people died!", info.text);
		Run(3.1f);
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("Game Over", Shown);
	}

	[Fact]
	public void IntroCameraHidesThePlayerUntilSkipped()
	{
		GameObject introCam = null;
		LevelScene("Level01", (g, ls) =>
		{
			introCam = Obj("IntroCamera", new Vector3(0f, 10f, -10f));
			Add<Camera>(introCam);
			ls.intro.introType = IntroType.IntroCamera;
			ls.intro.introCamera = introCam.transform;
			ls.intro.introTime = 3f;
			ls.intro.hidePlayer = true;
		});
		Load("Level01");
		// One second into the 3-second intro, the intro camera is current, the player is hidden
		// and the pause GUI is off.
		Run(1f);
		Assert.True(LevelStatus.introIsPlaying);
		Assert.Same(introCam.transform, LevelStatus.currCamera);
		Assert.True(P.hidePlayer);
		Assert.True(LevelStatus.pauseMenu.hideGUI);
		// Return ends the intro early: player and GUI come back, the rig is current again and the
		// intro camera is switched off.
		Key("return");
		Assert.False(LevelStatus.introIsPlaying);
		Assert.False(P.hidePlayer);
		Assert.False(LevelStatus.pauseMenu.hideGUI);
		Assert.Equal("CameraRig", LevelStatus.currCamera.name);
		Assert.False(introCam.activeSelf);
	}

	[Fact]
	public void FirstPersonPlayerStaysShownThroughTheIntroCamera()
	{
		GameObject introCam = null;
		// hidePlayer is left unset and the intro lasts 1 second. At 0.5 seconds the intro camera
		// is current, and by 1.5 seconds the first-person camera is current with the player shown.
		Build(() =>
		{
			Level((g, ls) =>
			{
				introCam = Obj("IntroCamera", new Vector3(0f, 10f, -10f));
				Add<Camera>(introCam);
				ls.intro.introType = IntroType.IntroCamera;
				ls.intro.introCamera = introCam.transform;
				ls.intro.introTime = 1f;
			});
			P = FirstPerson();
		});
		Run(0.5f);
		Assert.Same(introCam.transform, LevelStatus.currCamera);
		Run(1f);
		Assert.False(LevelStatus.introIsPlaying || P.hidePlayer);
		Assert.Same(P.camTransform, LevelStatus.currCamera);
	}

	[Fact]
	public void IntroOnlyLevelWithoutGameStatusLoadsTheNextLevel()
	{
		// Built by hand with no GameStatus: an intro level whose LevelStatus names Level01 as the
		// next scene.
		Engine.RegisterScene("Intro", () =>
		{
			Add<Camera>(Obj("Main Camera", Vector3.zero)).tag = "MainCamera";
			GameObject cam = Obj("IntroCamera", Vector3.zero);
			Add<Camera>(cam);
			Add<LevelStatus>(Obj("Level", Vector3.zero), ls =>
			{
				ls.intro.introType = IntroType.IntroCamera;
				ls.intro.introCamera = cam.transform;
				ls.intro.introTime = 1f;
				ls.intro.isIntroLevel = true;
				ls.intro.introNextLevel = "Level01";
			});
		});
		Engine.RegisterScene("Level01", () => Obj("Marker", Vector3.zero));
		Load("Intro");
		// Still playing at 0.9 seconds of a 1-second intro; by 2.2 seconds Level01 is active.
		Run(0.9f);
		Assert.True(LevelStatus.introIsPlaying);
		Run(1.3f);
		Assert.Equal("Level01", Engine.ActiveScene);
	}

	[Fact]
	public void SavedGameResumesWhereThePlayerSaved()
	{
		LevelScene("Level01", (g, ls) =>
		{
			// With arcadeMode off, Level01 carries quests Q0 and Q1, and the pause menu offers
			// Save Game, which the arcade test expects to be absent.
			g.arcadeMode = false;
			g.levels[0].quests = new[] { new Quests { level = "Q0" }, new Quests { level = "Q1" } };
		});
		Engine.RegisterScene("Q0", () => { });
		Load("Level01");
		Run(0.1f);
		GameStatus status = LevelStatus.gameStatus;
		// Activating quest 0 and then completing it is expected to store 3 under Q0's name.
		P.StartCoroutine(status.QuestActivated(0, null));
		Run(0.1f);
		Assert.Equal(QuestState.Activated, status.levels[0].quests[0].questState);
		P.StartCoroutine(status.QuestCompleted());
		Run(0.1f);
		Assert.Equal(3, PlayerPrefs.GetInt("Q0"));
		// Player state is changed just before saving; each value is checked in prefs and again
		// after Load current.
		P.playerHealth.hitPoints = 60f;
		P.transform.position = new Vector3(10f, 0f, 5f);
		P.weapons[1].hasWeapon = true;
		P.currentWeapon = 1;
		Key("escape");
		Click("Save Game");
		Assert.Equal(60f, PlayerPrefs.GetFloat("resumehitPoints"));
		Assert.Equal(10f, PlayerPrefs.GetFloat("resumeposX"));
		// resumeQuestState holds the same 3 as the completed quest.
		Assert.Equal(3, PlayerPrefs.GetInt("resumeQuestState"));
		Key("escape");
		Click("Load Game");
		Click("Load current");
		Run(1.5f);
		Assert.Equal(60f, P.playerHealth.hitPoints);
		Assert.Equal(10f, P.transform.position.x, 2);
		Assert.Equal(5f, P.transform.position.z, 2);
		Assert.Equal(1, P.currentWeapon);
		Assert.True(P.weapons[1].hasWeapon);
		P.playerHealth.hitPoints = 50f;
		// Quitting saves again, so the later 50 hit points replace the 60 saved from the menu.
		Application.Quit();
		Assert.Equal(50f, PlayerPrefs.GetFloat("resumehitPoints"));
	}

	[Fact]
	public void CollectedObjectsStayGoneInAResumedGame()
	{
		// Prefs as a saved game leaves them. Crate7 is marked under 0Crate7, with counter0Crate7
		// at 4, equal to newGameCounter. Crate8 has no entry, so only Crate7 is expected to go.
		PlayerPrefs.SetInt("resumeQuestIndex", 0);
		PlayerPrefs.SetInt("resumeQuestState", 3);
		PlayerPrefs.SetInt("resumeQuestNumber", 1);
		PlayerPrefs.SetInt("newGameCounter", 4);
		PlayerPrefs.SetInt("0Crate7", 1);
		PlayerPrefs.SetInt("counter0Crate7", 4);
		LevelScene("Level01", (g, ls) =>
		{
			g.arcadeMode = false;
			g.resume = true;
			g.levels[0].quests = new[] { new Quests { level = "Q0" } };
		}, () =>
		{
			Add<SaveLoadState>(Obj("Crate7", Vector3.zero));
			Add<SaveLoadState>(Obj("Crate8", Vector3.zero));
			// Barrel is flagged onlyForEndlessWar and is expected to be removed in this quest
			// game.
			Add<SaveLoadState>(Obj("Barrel", Vector3.zero), s => s.onlyForEndlessWar = true);
		});
		Load("Level01");
		// The removal shows only after two more frames, not right at load.
		Assert.NotNull(GameObject.Find("Crate7"));
		Step();
		Step();
		Assert.Null(GameObject.Find("Crate7"));
		Assert.Null(GameObject.Find("Barrel"));
		Assert.NotNull(GameObject.Find("Crate8"));
	}

	[Fact]
	public void ArcadeLevelCarriesPlayerStateAndCollectedObjectsToTheNext()
	{
		GameObject crate = null;
		LevelScene("Level01", (g, ls) => TwoLevels(g), () =>
		{
			crate = Add<SaveLoadState>(Obj("Crate", Vector3.zero)).gameObject;
			Add<LevelCompleted>(Box("Goal", new Vector3(0f, 1f, 10f)));
		});
		LevelScene("Level02", (g, ls) => TwoLevels(g), () => Add<SaveLoadState>(Obj("Crate", Vector3.zero)));
		Engine.RegisterScene("Score", () => Add<Score>(Obj("Score", Vector3.zero)));
		Load("Level01");
		Run(0.1f);
		// The crate is collected through Spawner, then the player reaches the goal with 70 hit
		// points.
		Spawner.Destroy(crate);
		Step();
		P.playerHealth.hitPoints = 70f;
		P.transform.position = new Vector3(0f, 0f, 10f);
		Run(3.3f);
		Assert.Equal("Score", Engine.ActiveScene);
		// By the time Score is active, the 70 hit points are stored under 1hitPoints.
		Assert.Equal(70f, PlayerPrefs.GetFloat("1hitPoints"));
		Run(1f);
		// Space one second into Score leads to Level02, where health comes back as 70 and the
		// crate collected in Level01 is removed.
		Key("space");
		Run(1.2f);
		Assert.Equal("Level02", Engine.ActiveScene);
		Assert.Equal(70f, P.playerHealth.hitPoints);
		Assert.Null(GameObject.Find("Crate"));
	}

	[Fact]
	public void EscapePausesContinueResumesAndNewGameStarts()
	{
		Tablet();
		Engine.RegisterScene("StartMenu", () => Status(true, "Level01"));
		LevelScene("Level01", (g, ls) => Add<AudioSource>(ls.gameObject));
		Load("StartMenu");
		Click("New Game");
		Run(1.2f);
		Assert.Equal("Level01", Engine.ActiveScene);
		// Escape pauses time and audio, and this arcade session shows no Save Game.
		Key("escape");
		Assert.Equal(0f, Time.timeScale);
		Assert.True(AudioListener.pause);
		Assert.Contains("Paused", Shown);
		Assert.Contains("Continue", Shown);
		Assert.DoesNotContain("Save Game", Shown);
		Click("Continue");
		Assert.Equal(1f, Time.timeScale);
		Assert.False(AudioListener.pause);
		Assert.DoesNotContain("Paused", Shown);
		// Kept to check that leaving for the main menu destroys this session's GameStatus and that
		// StartMenu makes a new one.
		GameStatus session = LevelStatus.gameStatus;
		Key("escape");
		Click("Main Menu");
		Run(1.2f);
		Assert.Equal("StartMenu", Engine.ActiveScene);
		Assert.True(session == null && LevelStatus.gameStatus != null);
		// Running as a WebGL page on another host should add at least one new menu line; finally
		// restores platform and URL so later tests start as before.
		Application.platform = RuntimePlatform.WebGLPlayer;
		Application.absoluteURL = "http://elsewhere.example/";
		try
		{
			string before = Shown;
			Step();
			Assert.Contains(Shown.Split('\n'), l => !before.Contains(l));
		}
		finally
		{
			Application.platform = RuntimePlatform.LinuxPlayer;
			Application.absoluteURL = "";
		}
	}

	[Fact]
	public void StartMenuOffersTheLevelAfterASavedCompletion()
	{
		// Level01 marked complete, so Load Game offers Level02, listed as Tiberius Station, and
		// Load opens it.
		PlayerPrefs.SetInt("Level01", 1);
		Engine.RegisterScene("StartMenu", () => Status(true, "Level01", "Level02"));
		Engine.RegisterScene("Level02", () => Obj("Marker", Vector3.zero));
		Load("StartMenu");
		Click("Load Game");
		Assert.Contains("Tiberius Station", Shown);
		Click("Load");
		Run(1.2f);
		Assert.Equal("Level02", Engine.ActiveScene);
	}

	[Fact]
	public void OptionsAreSavedFpsShownAndLanguageSwitched()
	{
		// English Language1 reads Deutsch and German Audio reads Ton; the English Flag texture
		// gives the button that opens the language list.
		Lean.LeanLocalization.AddPhrase("English", "Language1", "Deutsch");
		Lean.LeanLocalization.AddPhrase("Deutsch", "Audio", "Ton");
		Lean.LeanLocalization.AddObject("English", "Flag", new Texture2D(1, 1) { name = "Flag" });
		GUIText fps = null;
		Engine.RegisterScene("StartMenu", () =>
		{
			Status(true, "Level01");
			fps = Add<GUIText>(Obj("FPS", Vector3.zero));
			Add<ShowFps>(fps.gameObject);
		});
		Load("StartMenu");
		Run(0.1f);
		Click("Options");
		Assert.Contains("Audio", Shown);
		// Set directly; Save/Back must then write it to prefs.
		GameStatus.musicVolume = 0.2f;
		Click("System");
		Click("Show FPS");
		Click("Save/Back");
		Assert.Equal(0.2f, PlayerPrefs.GetFloat("musicVolume"));
		Run(1.1f);
		// After 1.1 seconds the text matches a form such as 16.7 ms, 60.0 FPS.
		Assert.Matches(@"^[\d.]+ ms, [\d.]+ FPS", fps.text);
		// Renaming the button changes the text Click must match; clicking it opens creditsUrl.
		LevelStatus.gameStatus.mainMenu.creditsButtonText = "Support page";
		Click("Credits");
		Assert.Contains("buying Donate version of the game!", Shown);
		Click("Support page");
		Assert.Equal(LevelStatus.gameStatus.mainMenu.creditsUrl, Application.lastOpenedURL);
		Click("Back");
		// Choosing Deutsch saves lang, and reopening Options then shows Ton where Audio was.
		Click("Flag");
		Click("Deutsch");
		Assert.Equal("Deutsch", PlayerPrefs.GetString("lang"));
		Click("Back");
		Click("Options");
		Assert.Contains("Ton", Shown);
	}

	[Fact]
	public void DialogAnswersItsCallerAndTheTaskShows()
	{
		Receiver caller = null;
		GUITexture hud = null;
		LevelScene("Level01", null, () =>
		{
			caller = Add<Receiver>(Obj("Caller", Vector3.zero));
			hud = Add<GUITexture>(Obj("Hud", Vector3.zero));
			Add<HideGuiWhenPaused>(hud.gameObject);
		});
		Load("Level01");
		Run(0.1f);
		fm menu = LevelStatus.pauseMenu;
		// Message Hi with one line L1, callback name OnOk and target caller; pressing Action
		// answers it, sending OnOk to the Receiver exactly once.
		menu.Dialog("Hi", new[] { "L1" }, "OnOk", caller.gameObject);
		Step();
		Assert.Contains("L1", Shown);
		// HideGuiWhenPaused keeps the HUD texture disabled while the dialog is open and enables it
		// again afterwards.
		Assert.False(hud.enabled);
		// Pressed and released on separate frames, like Key.
		Engine.SetButton("Action", true);
		Step();
		Engine.SetButton("Action", false);
		Step();
		Assert.Equal(1, caller.oks);
		Assert.False(menu.showDialog);
		Assert.True(hud.enabled);
		GameStatus.currLevelTask = "Find the key";
		menu.ShowTask();
		Step();
		Assert.Contains("Find the key", Shown);
		Click("Ok");
		Assert.DoesNotContain("Find the key", Shown);
		// The in-game menu page lists the player controls.
		menu.InGameMenu();
		Step();
		Assert.Contains("Player controls:", Shown);
	}

	[Fact]
	public void FirstPersonQuickMenuUsesTheFpsParts()
	{
		Build(() =>
		{
			Level((g, l) =>
			{
				IngameMenu m = g.ingameMenu;
				// The quick-menu buttons are clicked by these texture names, so each texture is
				// named after its button.
				m.standing = new Texture2D(1, 1) { name = "Standing" }; m.crouched = new Texture2D(1, 1) { name = "Crouched" };
				m.outOfSight = new Texture2D(1, 1) { name = "OutOfSight" }; m.inSight = new Texture2D(1, 1) { name = "InSight" };
			});
			P = FirstPerson();
		});
		Run(0.2f);
		LevelStatus.pauseMenu.InGameMenu();
		// Standing makes the first-person player crouch, with controller height 0.9; Crouched
		// stands it back up.
		Click("Standing");
		Assert.True(P.fpsAnim.crouch);
		Assert.Equal(0.9f, P.controller.height);
		Click("Crouched");
		Assert.False(P.fpsAnim.crouch);
		// Down the sights the FPS view narrows to sightFieldOfView.
		Click("OutOfSight");
		Assert.True(FPSCamera.downSight);
		Run(0.5f);
		// Half a second after going down the sights, the field of view is between 40 and 41.
		Assert.InRange(P.camTransform.GetComponent<Camera>().fieldOfView, 40f, 41f);
		Click("InSight");
		Assert.False(FPSCamera.downSight);
	}

	[Fact]
	public void FirstPersonPlayerGoesToTheMainMenuFromPause()
	{
		Engine.RegisterScene("StartMenu", () => Status(true, "Level01"));
		// The first-person form of leaving for the main menu from the pause menu.
		Build(() => { Level(); P = FirstPerson(); });
		Run(0.2f);
		Key("escape");
		Click("Main Menu");
		Run(1.2f);
		Assert.Equal("StartMenu", Engine.ActiveScene);
	}

	[Fact]
	public void LastLifeLostOpensTheGameOverMenuAndAsksForAnAd()
	{
		Tablet();
		LevelScene("Level01", null, () => Add<Respawn>(Obj("Respawn", Vector3.zero)));
		Load("Level01");
		Run(0.1f);
		// With one life left, 200 bullet damage ends the game.
		P.playerHealth.lives = 1;
		int ads = ChartboostSDK.Chartboost.interstitialRequests;
		P.SendMessage("ApplyDamage", new DamageInfo(200f, Vector3.zero, DamageType.Bullet, false, null));
		// Time still runs at 2.8 seconds; by 3.1 seconds the game-over menu has stopped it and
		// offers restart and main menu but no Continue.
		Run(2.8f);
		Assert.Equal(1f, Time.timeScale);
		Run(0.3f);
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("Game Over", Shown);
		Assert.Contains("Restart Level", Shown);
		Assert.Contains("Main Menu", Shown);
		Assert.DoesNotContain("Continue", Shown);
		// The game over makes one interstitial request, and a second GameOver(false) call adds
		// none.
		Assert.Equal(ads + 1, ChartboostSDK.Chartboost.interstitialRequests);
		LevelStatus.pauseMenu.StartCoroutine(LevelStatus.pauseMenu.GameOver(false));
		Assert.Equal(ads + 1, ChartboostSDK.Chartboost.interstitialRequests);
		// AdShown(false) lets time run, and AdShown(true) stops it again.
		LevelStatus.gameStatus.AdShown(false);
		Assert.Equal(1f, Time.timeScale);
		LevelStatus.gameStatus.AdShown(true);
		Assert.Equal(0f, Time.timeScale);
		// Restarting resumes time and revives the player with 3 lives.
		Click("Restart Level");
		Run(1.2f);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(P.isDead);
		Assert.Equal(3, P.playerHealth.lives);
	}

	[Fact]
	public void ScoreScreenListsTheLevelAndGoesOnOnce()
	{
		int loads = 0;
		Engine.RegisterScene("Score", () => { Status(false, "Level01", "Level02"); Add<Score>(Obj("Score", Vector3.zero)); });
		// Counts Level02 loads so the test can check that repeated presses load it once.
		Engine.RegisterScene("Level02", () => loads++);
		GameStatus.currentLevelName = "Docks";
		GameStatus.levelScore = 120;
		GameStatus.nextLevel = "Level02";
		Load("Score");
		// Space right after the load, plus one second, leaves Score active; the two later presses
		// lead to exactly one load of Level02.
		Key("space");
		Run(1f);
		Assert.Equal("Score", Engine.ActiveScene);
		Assert.Contains("Docks", Shown);
		Assert.Contains("Level Score: 120", Shown);
		Key("space");
		Key("space");
		Run(1.2f);
		Assert.Equal("Level02", Engine.ActiveScene);
		Assert.Equal(1, loads);
	}

	[Fact]
	public void FinalSceneEndsTheGameWithANewRecord()
	{
		PlayerPrefs.SetInt("rec", 300);
		FinalSceneCamera cam = null;
		LevelScene("Level02", (g, ls) => TwoLevels(g), () =>
		{
			FinalSceneScript final = Add<FinalSceneScript>(Obj("Final", Vector3.zero));
			GameObject rig = Obj("Rig", Vector3.zero, final.gameObject);
			cam = Add<FinalSceneCamera>(Obj("FinalCamera", Vector3.zero, rig), c => c.finalSceneScript = final);
		});
		Engine.RegisterScene("GameOver", () => Add<GameOver>(Obj("GameOver", Vector3.zero)));
		Engine.RegisterScene("StartMenu", () => Obj("Menu", Vector3.zero));
		Load("Level02");
		Run(0.1f);
		GameStatus.levelScore = 500;
		// CompleteQuest detaches the camera's rig from the Final object, so the rig ends up at the
		// scene root.
		cam.SendMessage("CompleteQuest");
		Assert.Null(cam.transform.parent.parent);
		cam.SendMessage("InfoText");
		Step();
		Assert.Contains("The End", Shown);
		// LoadLevel moves to GameOver; levelScore 500 beats the saved 300, so both appear, and
		// space stores 500 as rec.
		cam.SendMessage("LoadLevel");
		Run(1.2f);
		Assert.Equal("GameOver", Engine.ActiveScene);
		Run(1f);
		Assert.Contains("Your New High Score: 500", Shown);
		Assert.Contains("Your Previous High Score: 300", Shown);
		Key("space");
		Run(1.2f);
		Assert.Equal(500, PlayerPrefs.GetInt("rec"));
		Assert.Equal("StartMenu", Engine.ActiveScene);
		// Back at StartMenu no GameStatus remains.
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(GameStatus)));
	}

	[Fact]
	public void GameOverScreenKeepsATiedRecord()
	{
		// A score of 500 against a record of 500 ties, so the screen shows Your High Score and no
		// new record.
		PlayerPrefs.SetInt("rec", 500);
		GameStatus.totalScore = 500;
		Engine.RegisterScene("GameOver", () => { Status(false, "Level01"); Add<GameOver>(Obj("GameOver", Vector3.zero)); });
		Engine.RegisterScene("StartMenu", () => { });
		Load("GameOver");
		Run(1.1f);
		Assert.Contains("Your Score: 500", Shown);
		Assert.Contains("Your High Score: 500", Shown);
		Assert.DoesNotContain("New High Score", Shown);
	}
}

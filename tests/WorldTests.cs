/*
 * Scenario tests for level gameplay: triggers, quests, the shop, doors and key locks, portals,
 * carried bags and small prop scripts. Nearly every test calls World, which builds the level, the
 * player and the HUD info line, and stores the player and that line in the shared fields. It takes
 * an optional callback that adds the test's own objects inside the same build. The test then
 * drives the scene with Walk, Press, Click, Step and Run. Assertions read object state, the info
 * text, screen text and the static GameStatus and LevelStatus values.
 */
using System;
using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
	/// <summary>
	/// Set inside World's build. Arm, Walk and the assertions read it, so they only work after
	/// World or inside its callback.
	/// </summary>
	Player P;
	/// <summary>
	/// The HUD line the tests read to check trigger, quest and lock messages.
	/// </summary>
	GUIText info;

	// A level with two quests (the second with scene "Q1", whose QuestStatus rewards 100), the third-person player at
	// the origin, the task holder, the HUD info line, and a collider on the player's model so triggers can see it.
	void World(Action extra = null)
	{
		// The guard keeps a scene a test registered earlier. The quest-goal test registers its own
		// "Q1" before calling World, and this line then leaves it in place. Loading "Q1" is how
		// quest index 1 brings in its QuestStatus.
		if (!Engine.HasScene("Q1")) Engine.RegisterScene("Q1", () => Add<QuestStatus>(Obj("Rescue", Vector3.zero), q => { q.questCompletionReward = 100; q.questNameToShow = "Rescue"; }));
		Build(() =>
		{
			// Tests refer to these quests by index: quests[0] has no scene and quests[1] is the
			// one tied to "Q1".
			Level((g, l) => g.levels[0].quests = new[] { new Quests { level = "", questTask = "Find the key", showTaskDelay = 0f }, new Quests { level = "Q1", questTask = "Cross the bridge", showTaskDelay = 0f } });
			P = MakePlayer(Vector3.zero);
			Add<ButtonController>(Obj("Buttons", Vector3.zero));
			info = Add<GUIText>(Obj("Info", Vector3.zero));
			// Added to the same object as the info text, next to the GUIText it belongs with.
			Add<TimedFadeText>(info.gameObject);
			P.playerGUI.infoTextGUI = info;
			// At the origin the box spans y 0.3 to 1.7 and x, z from -0.7 to 0.7. A size-2 trigger
			// at z = 10 spans z 9 to 11, so it touches the player after Walk(10) but not at z = 0.
			Add<BoxCollider>(GameObject.FindWithTag("Player"), c => { c.isTrigger = true; c.center = Vector3.up; c.size = Vector3.one * 1.4f; });
			// Runs after the player and HUD exist, so callbacks can use P (Arm does) and find the
			// GameStatus object (MakeShop does).
			if (extra != null) extra();
		});
	}

	/// <summary>
	/// Builds a cube collider of edge size. With trigger false it is a solid obstacle, such as the
	/// wall that blocks sight or the fence the barrier lifts the player over.
	/// </summary>
	static GameObject Box(string name, Vector3 pos, bool trigger, float size = 2f)
	{
		GameObject go = Obj(name, pos);
		Add<BoxCollider>(go, c => { c.isTrigger = trigger; c.size = Vector3.one * size; });
		return go;
	}

	/// <summary>
	/// Returns the Trigger so callers can set one more field (delay, infoText, oneTimeUse,
	/// audioNewVolume) in a chained assignment.
	/// </summary>
	static Trigger AddTrigger(GameObject go, TriggerType when, ActionType what, GameObject target)
	{
		return Add<Trigger>(go, t => { t.triggerType = when; t.actionType = what; t.actionObject = target; });
	}

	// A day sky with its ambience (the level's sound mood) and an underwater watcher far below.
	static MobileSkySystem Sky()
	{
		// The ambience object the sky later exposes as soundsScript. Tests compare its AudioSource
		// volume before and after cave or in-house actions.
		Add<DayNightSounds>(Obj("Ambience", Vector3.zero), d => d.daySound = new AudioClip("birds", 5f));
		Add<UnderwaterEffects>(Obj("Underwater", Vector3.zero), u => u.waterLevel = -50f);
		// One 2×1 texture is reused as the clouds texture and for all four gradient slots on the
		// last line of the setup.
		Texture2D grad = new Texture2D(2, 1);
		return Add<MobileSkySystem>(Obj("Sky", Vector3.zero), s =>
		{
			s.time = 0.3f;
			// Both renderers are created before they are looked up by name below, so "ClearSky"
			// and "Clouds" must not be used elsewhere in the scene.
			foreach (string n in new[] { "ClearSky", "Clouds" }) Add<MeshRenderer>(Obj(n, Vector3.zero)).sharedMaterial = new Material((Shader)null);
			s.clearSkyMesh = GameObject.Find("ClearSky").transform;
			s.cloudsMesh = GameObject.Find("Clouds").transform;
			s.clouds = new Texture2D[] { grad };
			s.sunDirectLight = Add<Light>(Obj("Sun", Vector3.zero)).transform;
			s.moonDirectLight = Add<Light>(Obj("Moon", Vector3.zero)).transform;
			s.sunBillboard = Obj("SunBoard", Vector3.zero).transform;
			s.moonBillboard = Obj("MoonBoard", Vector3.zero).transform;
			s.sunColorGradient = s.customAmbientLight = s.noSunAmbientLight = s.customCloudsTint = grad;
		});
	}

	// Two door leaves (with colliders) under a Doors root.
	static Doors MakeDoors(string name, Vector3 pos)
	{
		GameObject root = Obj(name, pos);
		// Left is parented before Right, so GetChild(0) is the left leaf and GetChild(1) the right
		// one. Swapping these two lines would swap doorL and doorR.
		Box("Left", pos - Vector3.right, false, 1f).transform.parent = root.transform;
		Box("Right", pos + Vector3.right, false, 1f).transform.parent = root.transform;
		// playOnAwake is off, so the door's AudioSource only plays what the door asks for. Tests
		// check its clip name, creak or slam, to tell which sound was chosen last.
		Add<AudioSource>(root, a => a.playOnAwake = false);
		return Add<Doors>(root, d => { d.doorL = root.transform.GetChild(0); d.doorR = root.transform.GetChild(1); d.openSound = new AudioClip("creak", 1f); });
	}

	// The smallest real enemy (cf. EnemyTests.Body): EnemyAI + AIAnimation (stand/walk/run) on a controller and motor.
	static EnemyAI Soldier(Vector3 pos)
	{
		GameObject root = Obj("Soldier", pos);
		// The "Enemy" tag goes on the root, which also carries the controller and EnemyAI.
		root.tag = "Enemy";
		Add<CharacterController>(root, c => c.center = Vector3.up);
		Add<CharacterMotor>(root);
		Animation a = Add<Animation>(root);
		// Each clip lasts 1 s and is named for the slot it fills below: stand, walk, run.
		AnimationClip[] clips = Array.ConvertAll(new[] { "stand", "walk", "run" }, n => new AnimationClip { name = n, length = 1f });
		foreach (AnimationClip c in clips) a.AddClip(c, c.name);
		Add<CharacterDamage>(root, d => d.isRagdoll = false);
		// The head sits 1.6 m above the root and is used as the EnemyAI's lookFrom point.
		Transform head = Obj("Head", pos + Vector3.up * 1.6f, root).transform;
		// Replaces the first AIAnims entry and marks the unit as having no locomotion animations,
		// so the three clips cover standing, walking and running.
		Add<AIAnimation>(root, an => { an.hasWeapon = false; an.aiNoLocomotion.hasNoLocomotion = true; an.aiAnims[0] = new AIAnims { noLocomotionStand = clips[0], noLocomotionWalk = clips[1], noLocomotionRun = clips[2] }; });
		return Add<EnemyAI>(root, e => { e.lookFrom = head; e.shootEnemies = false; });
	}

	// Weapon slots: 0 bare hands (owned), then a gun with its switch for each further price (none for a negative one).
	void Arm(params int[] prices)
	{
		// One weapon and one TPS animation entry per price, so slot indices match in both arrays.
		P.weapons = new Weapons[prices.Length];
		P.GetComponent<TPSAnimation>().tpsAnims = Array.ConvertAll(prices, p => new TPSAnims { normalGroup = "normal", setTimeForChange = true });
		GameObject holder = P.GetComponentInChildren<PlayerWeapons>().gameObject;
		for (int i = 0; i < prices.Length; i++)
		{
			// A per-iteration copy for the SwitchWeapons lambda. A C# for-loop variable is shared
			// by all iterations, so capturing i would see its final value.
			int slot = i;
			// Only slot 0 starts owned. The price and a texture named like the gun are what the
			// shop lists and charges.
			P.weapons[i] = new Weapons { hasWeapon = i == 0, weaponPrice = prices[i], weaponName = "Gun" + i, weaponTexture = new Texture2D(1, 1) { name = "Gun" + i } };
			// Slot 0 and any negative price get no gun object, so weapons[i].weapon stays unset
			// for them. For example, Arm(0, 50, 100, -1) gives guns only in slots 1 and 2.
			if (i == 0 || prices[i] < 0) continue;
			// Each gun hangs under its own "Slot" object under the PlayerWeapons holder. The slot
			// carries SwitchWeapons, which names the gun and this slot index.
			GameObject gun = Obj("Gun" + i, holder.transform.position, Obj("Slot" + i, holder.transform.position, holder));
			P.weapons[i].weapon = Add<UniversalGun>(gun, u => u.sightTarget = gun.transform);
			Add<SwitchWeapons>(gun.transform.parent.gameObject, w => { w.primaryWeapon = gun; w.primaryIndex = w.secondaryIndex = slot; });
			// Guns start hidden. Tests check activeSelf to see which weapon is selected.
			gun.SetActive(false);
		}
	}

	Shop MakeShop(params Goods[] goods)
	{
		// The shop is a size-2 trigger at z = 10, entered by Walk(10). A commission of 0.7 means a
		// sale returns 70% of the price, as the selling test checks.
		Shop shop = Add<Shop>(Box("Shop", new Vector3(0f, 1f, 10f), true), s => { s.goods = goods; s.comission = 0.7f; });
		Add<AudioSource>(shop.gameObject);
		((GameStatus)UnityEngine.Object.FindObjectOfType(typeof(GameStatus))).shopGuiStyles.purchaseSound = new AudioClip("till", 1f);
		// The returned Shop lets tests call ShowShop or inspect goods and one-shot sounds.
		return shop;
	}

	/// <summary>
	/// One unit of the weapon in the given slot. The listed name comes from that slot's weaponName,
	/// "Gun" plus the index.
	/// </summary>
	static Goods Stock(int weapon) { return new Goods(PickupType.Weapon, weapon, 1, 0, 0, 0, "", null); }

	/// <summary>
	/// Teleports the player and advances one frame, so entry is noticed on that step. Walking back
	/// to z = 0 between entries leaves the zone, so the next Walk(10) counts as a new entry.
	/// </summary>
	void Walk(float z) { P.transform.position = new Vector3(0f, 0f, z); Step(); }

	void Click(string text) { Engine.Click(text); Step(); }

	/// <summary>
	/// The button is down for one frame and up on the next, which gives exactly one press.
	/// </summary>
	void Press(string button) { Engine.SetButton(button, true); Step(); Engine.SetButton(button, false); Step(); }

	[Fact]
	public void TriggersFireOnEntryOnActionKeyAndAfterDelay()
	{
		// All three targets start inactive, so SetActive can be seen to take effect.
		GameObject entered = null, keyed = null, timed = null;
		World(() =>
		{
			entered = Obj("Entered", Vector3.zero); entered.SetActive(false);
			keyed = Obj("Keyed", Vector3.zero); keyed.SetActive(false);
			timed = Obj("Timed", Vector3.zero); timed.SetActive(false);
			AddTrigger(Box("Door", new Vector3(0f, 1f, 10f), true), TriggerType.OnCollide, ActionType.SetActive, entered);
			// The switch is 1 m from the player, so the action key reaches it at the origin, while
			// the door trigger at z = 10 is out of reach.
			AddTrigger(Obj("Switch", new Vector3(0f, 1f, 1f)), TriggerType.ActionKey, ActionType.SetActive, keyed);
			// The clock fires on its own after 2 s. It is still off after the first few frames and
			// on after Run(2).
			AddTrigger(Obj("Clock", Vector3.zero), TriggerType.FromStart, ActionType.SetActive, timed).fromStartDelay = 2f;
		});
		Press("Action");
		Assert.True(keyed.activeSelf);
		Assert.False(entered.activeSelf);
		Walk(10f);
		Assert.True(entered.activeSelf);
		Assert.False(timed.activeSelf);
		Run(2f);
		Assert.True(timed.activeSelf);
	}

	// A one-time trigger fires on the first entry only, a reusable one on each; the action key needs the player in
	// range and in sight; a missing target is found by the name in infoText, else logged.
	[Fact]
	public void TriggerRulesOneTimeUseSightAndTargetByName()
	{
		GameObject once = null, every = null, keyed = null, named = null;
		World(() =>
		{
			once = Obj("Once", Vector3.zero); every = Obj("Every", Vector3.zero); keyed = Obj("Keyed", Vector3.zero);
			named = Obj("Named", Vector3.zero);
			// All four triggers below share this zone, so a single entry fires them together.
			GameObject zone = Box("Zone", new Vector3(0f, 1f, 10f), true);
			AddTrigger(zone, TriggerType.OnCollide, ActionType.ActiveInactiveTrigger, once).oneTimeUse = true;
			AddTrigger(zone, TriggerType.OnCollide, ActionType.ActiveInactiveTrigger, every);
			// No target object: the trigger finds "Named" through infoText. For "Nobody" no object
			// exists, and the test expects the missing-object log instead.
			AddTrigger(zone, TriggerType.OnCollide, ActionType.SetInactive, null).infoText = "Named";
			AddTrigger(zone, TriggerType.OnCollide, ActionType.SetInactive, null).infoText = "Nobody";
			// The switch is 1 m behind the origin, and the wall below stands between it and the
			// player.
			AddTrigger(Obj("Switch", new Vector3(0f, 1f, -1f)), TriggerType.ActionKey, ActionType.ActiveInactiveTrigger, keyed);
			// The unit cube is scaled to a 2 × 2 × 0.1 slab at z -0.9 to -0.8, across the line of
			// sight from the player to the switch.
			Box("Wall", new Vector3(0f, 1f, -0.85f), false, 1f).transform.localScale = new Vector3(2f, 2f, 0.1f);
		});
		Walk(10f);
		Walk(0f);
		Walk(10f);
		// Two entries: the one-time target toggled once, from active to inactive, and the reusable
		// one toggled twice, ending active.
		Assert.True(once.activeSelf == false && every.activeSelf);
		Assert.False(named.activeSelf);
		Assert.Contains(Engine.Log, l => l.Contains("Action Object not defined"));
		Walk(0f);
		Press("Action");
		// Still active: the press was blocked by the wall. Once the wall is off, the next press
		// toggles the object off. At z = 5 the switch is out of range and nothing changes.
		Assert.True(keyed.activeSelf);
		GameObject.Find("Wall").SetActive(false);
		Press("Action");
		Assert.False(keyed.activeSelf);
		Walk(5f);
		Press("Action");
		Assert.False(keyed.activeSelf);
	}

	[Fact]
	public void TriggerActionsPlayToggleDestroyAndScore()
	{
		// The trigger objects below have no colliders, so only the direct "Action" messages fire
		// them.
		AudioSource speaker = null; GameObject lamp = null, crate = null; Trigger play = null, score = null, toggle = null, remove = null;
		World(() =>
		{
			speaker = Add<AudioSource>(Obj("Speaker", Vector3.zero), a => { a.clip = new AudioClip("song", 3f); a.playOnAwake = false; });
			lamp = Obj("Lamp", Vector3.zero);
			crate = Obj("Crate", Vector3.zero);
			play = AddTrigger(Obj("Radio", Vector3.zero), TriggerType.OnCollide, ActionType.PlayAudio, speaker.gameObject);
			// The audio waits 1 s. It is not playing right after firing and is playing after
			// Run(1).
			play.actionDelay = 1f;
			score = AddTrigger(Obj("Reward", Vector3.zero), TriggerType.OnCollide, ActionType.AddLevelScore, null);
			// For AddLevelScore, audioNewVolume is the amount added: 25 gives a score of 25 and
			// the text "Money + 25".
			score.audioNewVolume = 25f; score.infoText = "";
			toggle = AddTrigger(Obj("Switch", Vector3.zero), TriggerType.OnCollide, ActionType.ActiveInactiveTrigger, lamp);
			remove = AddTrigger(Obj("Remover", Vector3.zero), TriggerType.OnCollide, ActionType.DestroyObject, crate);
			AddTrigger(Obj("Sign", Vector3.zero), TriggerType.OnCollide, ActionType.InfoText, null).infoText = "Keep out";
		});
		Step();
		foreach (Trigger t in new[] { play, score, toggle, remove }) t.SendMessage("Action");
		Step();
		Assert.False(speaker.isPlaying);
		Assert.Equal(25, GameStatus.levelScore);
		Assert.Equal("Money + 25", info.text);
		Assert.False(lamp.activeSelf);
		// Compared with == null so Unity's equality sees the destroyed object as null.
		Assert.True(crate == null);
		Run(1f);
		Assert.True(speaker.isPlaying);
		// A second toggle brings the lamp back.
		toggle.SendMessage("Action");
		Assert.True(lamp.activeSelf);
		GameObject.Find("Sign").SendMessage("Action");
		Assert.Equal("Keep out", info.text);
	}

	[Fact]
	public void AnimatedCameraTakesTheViewUntilSkipped()
	{
		GameObject cut = null;
		World(() =>
		{
			cut = Obj("CutCamera", new Vector3(5f, 5f, 5f));
			Add<Animation>(cut, a => a.clip = new AnimationClip { name = "fly", length = 3f });
			// The switch is 1 m from the player, so the action press reaches it without walking.
			Trigger t = AddTrigger(Obj("Switch", new Vector3(0f, 1f, 1f)), TriggerType.ActionKey, ActionType.AnimatedCamera, cut);
			t.animCameraHidesPlayer = true; t.infoText = "Look";
		});
		// The normal camera, saved so the test can check it is restored after skipping.
		Transform rig = LevelStatus.currCamera;
		Press("Action");
		Run(1f);
		Assert.Equal(cut.transform, LevelStatus.currCamera);
		Assert.True(LevelStatus.pauseMenu.hideGUI && P.hidePlayer && LevelStatus.introIsPlaying);
		Assert.Equal("Look", info.text);
		// Holding return skips the cut-scene. Two frames later the saved camera, GUI, player and
		// intro flag are back, and the cut camera object is off.
		Engine.SetKey("return", true);
		Step();
		Step();
		Assert.Equal(rig, LevelStatus.currCamera);
		Assert.False(LevelStatus.pauseMenu.hideGUI || P.hidePlayer || LevelStatus.introIsPlaying);
		Assert.False(cut.activeSelf);
	}

	[Fact]
	public void TriggersStartQuestsAndSetZoneTaskRadarAndHunger()
	{
		GameObject box = null; Radar radar = null; Trigger first = null, second = null;
		World(() =>
		{
			box = Obj("Box", new Vector3(30f, 0f, 0f));
			GameStatus.showRadar = false;
			// The radar camera is 50 m up and gets an orthographic Camera on the next line. Radar
			// display is switched off beforehand.
			radar = Add<Radar>(Obj("Radar", Vector3.zero), r => { r.radarCamera = Obj("RadarCam", Vector3.up * 50f).transform; r.mapMaterial = new Material((Shader)null); });
			Add<Camera>(radar.radarCamera.gameObject, c => c.orthographic = true);
			// For ActivateQuest, audioNewVolume carries the quest index: this trigger starts quest
			// 1. The second trigger keeps the default and aims at quest 0.
			first = AddTrigger(Obj("Start1", Vector3.zero), TriggerType.OnCollide, ActionType.ActivateQuest, null);
			first.audioNewVolume = 1f;
			second = AddTrigger(Obj("Start0", Vector3.zero), TriggerType.OnCollide, ActionType.ActivateQuest, null);
			// Here the same field is the AI zone number, 3, as asserted below.
			AddTrigger(Obj("Zone", Vector3.zero), TriggerType.OnCollide, ActionType.SetAIZone, null).audioNewVolume = 3f;
			AddTrigger(Obj("Beacon", Vector3.zero), TriggerType.OnCollide, ActionType.SetNewRadarTarget, box);
			AddTrigger(Obj("Task", Vector3.zero), TriggerType.OnCollide, ActionType.NewLevelTask, null).infoText = "Go north";
			AddTrigger(Obj("Hunger", Vector3.zero), TriggerType.OnCollide, ActionType.PlayerHungerOn, null);
		});
		Step();
		first.SendMessage("Action");
		// Sent while quest 1 is active. The asserts show quest 0 stays not activated and the task
		// is quest 1's. Quest 0 starts only once quest 1 is set to Done and the trigger fires
		// again.
		second.SendMessage("Action");
		Step();
		Quests[] quests = LevelStatus.gameStatus.levels[0].quests;
		Assert.Equal(1, GameStatus.currQuestIndex);
		Assert.Equal(QuestState.Activated, quests[1].questState);
		Assert.Equal(QuestState.NotActivated, quests[0].questState);
		Assert.Equal("Cross the bridge", GameStatus.currLevelTask);
		foreach (string name in new[] { "Zone", "Beacon", "Task", "Hunger" }) GameObject.Find(name).SendMessage("Action");
		Step();
		Assert.Equal(3, LevelStatus.aiZone);
		Assert.Equal(box.transform, radar.target);
		Assert.Equal("Go north", GameStatus.currLevelTask);
		Assert.True(P.playerHealth.hungerDamage);
		quests[1].questState = QuestState.Done;
		second.SendMessage("Action");
		Step();
		Assert.Equal(QuestState.Activated, quests[0].questState);
	}

	[Fact]
	public void TriggersSetTimeOpenDoorsCavesAndRespawnPaths()
	{
		MobileSkySystem sky = null; Doors doors = null; EnemyRespawn spawner = null; DayNightSounds amb = null; EnemyAI unit = null;
		World(() =>
		{
			sky = Sky();
			unit = Soldier(new Vector3(-30f, 0f, 0f));
			// Waypoint A sits where the unit stands. B is 15 m south, where the unit is expected
			// to head after the path name changes.
			Add<AutoWayPoint>(Obj("A", unit.transform.position), w => { w.groupName = "A"; w.pauseTime = 0.1f; });
			Add<AutoWayPoint>(Obj("B", new Vector3(-30f, 0f, -15f)), w => w.groupName = "B");
			doors = MakeDoors("Gate", new Vector3(0f, 0f, 20f));
			GameObject pen = Obj("Pen", Vector3.zero);
			// The respawn component lives on an inactive object, so it serves here only as the
			// holder of the enemy list whose waypoint group the trigger renames.
			pen.SetActive(false);
			spawner = Add<EnemyRespawn>(pen);
			// For SetTime the field is the time of day, and the sky's time is expected to read
			// 0.5.
			AddTrigger(Obj("Clock", Vector3.zero), TriggerType.OnCollide, ActionType.SetTime, null).audioNewVolume = 0.5f;
			AddTrigger(Obj("Opener", Vector3.zero), TriggerType.OnCollide, ActionType.OpenDoors, doors.gameObject).animCameraHidesPlayer = true;
			AddTrigger(Obj("Cave", Vector3.zero), TriggerType.OnCollide, ActionType.CavesOn, null);
			AddTrigger(Obj("Paths", Vector3.zero), TriggerType.OnCollide, ActionType.NewWaypointNameForRespawn, pen).infoText = "B";
		});
		// Set after the build: the unit is registered with group "A", and the Paths trigger then
		// renames both the list entry and the live unit's group to "B".
		spawner.randomEnemy[0].waypointsGroupName = new[] { "A" };
		spawner.AddEnemy(unit.gameObject);
		Step();
		amb = sky.soundsScript;
		// Measured after one frame, as the baseline that the caves action is expected to lower.
		float loud = amb.GetComponent<AudioSource>().volume;
		foreach (string name in new[] { "Clock", "Opener", "Cave", "Paths" }) GameObject.Find(name).SendMessage("Action");
		Assert.Equal(0.5f, sky.time, 2);
		Assert.True(sky.caves);
		Assert.True(amb.GetComponent<AudioSource>().volume < loud);
		Assert.Equal(new[] { "B" }, spawner.randomEnemy[0].waypointsGroupName);
		Assert.Equal("creak", doors.GetComponent<AudioSource>().clip.name);
		Run(1.1f);
		// After 1.1 s the leaves stand at about 120° and 240°, which is ±120° from closed.
		Assert.InRange(doors.doorL.localEulerAngles.z, 119f, 121f);
		Assert.InRange(doors.doorR.localEulerAngles.z, 239f, 241f);
		Assert.Equal("B", unit.waypointsGroupName);
		Run(2f);
		Assert.True(unit.transform.position.z < -1f, "the live unit heads for B: " + unit.transform.position);
	}

	// The shop ignores an entry while the GUI is hidden (a cut-scene) and is forced shut while the player is dead.
	[Fact]
	public void ShopIgnoresHiddenGuiEntryAndShutsForTheDead()
	{
		// Slot 1 costs 10 and is stocked. Arm runs inside the callback because it needs P.
		World(() => { Arm(0, 10); MakeShop(Stock(1)); });
		Step();
		// With the GUI hidden, as in a cut-scene, entry is ignored. Only a fresh entry after
		// showing it again, leaving and coming back opens the shop.
		LevelStatus.pauseMenu.HideGUI(true);
		Walk(10f);
		Assert.False(LevelStatus.pauseMenu.showShop);
		LevelStatus.pauseMenu.HideGUI(false);
		Walk(0f);
		Walk(10f);
		Assert.True(LevelStatus.pauseMenu.showShop);
		P.isDead = true;
		Step();
		Assert.False(LevelStatus.pauseMenu.showShop);
		Assert.DoesNotContain("Buy Goods", Engine.ScreenText);
	}

	[Fact]
	public void QuestGiverRefusesTheWeakStartsAndHandsInTheQuest()
	{
		GameObject bridge = null;
		World(() =>
		{
			bridge = Obj("Bridge", Vector3.zero);
			bridge.SetActive(false);
			// Entry 1 matches quest index 1 and turns the hidden bridge on when that quest starts.
			Add<QuestsAndLevelObjects>(Obj("QuestObjects", Vector3.zero), q => q.questObjects = new[] { new QuestObjects(), new QuestObjects { objectsToActivate = new[] { bridge } } });
			// The giver is a trigger at z = 10 and needs 50 hit points.
			Add<Quest>(Box("Giver", new Vector3(0f, 1f, 10f), true), q => { q.questIndex = 1; q.requiredHealth = 50; });
		});
		Step();
		Quests quest = LevelStatus.gameStatus.levels[0].quests[1];
		P.playerHealth.hitPoints = 30f;
		Walk(10f);
		Assert.Equal("You need at least 50 hitpoints to start the quest", info.text);
		Assert.Equal(QuestState.NotActivated, quest.questState);
		P.playerHealth.hitPoints = 80f;
		Walk(0f);
		// Leaving and re-entering with 80 HP starts quest 1. That loads scene "Q1", whose reward
		// of 100 shows up as questScore and whose "Rescue" object appears.
		Walk(10f);
		Step();
		Assert.Equal(QuestState.Activated, quest.questState);
		Assert.Equal("Cross the bridge", GameStatus.currLevelTask);
		Assert.True(bridge.activeSelf);
		Assert.NotNull(GameObject.Find("Rescue"));
		Assert.Equal(100, GameStatus.questScore);
		// Marking the quest completed and entering again hands it in: the reward of 100 is added
		// to levelScore, and "Rescue" and the giver are both removed.
		quest.questState = QuestState.Completed;
		int money = GameStatus.levelScore;
		Walk(0f);
		Walk(10f);
		Step();
		Assert.Equal(QuestState.Done, quest.questState);
		Assert.Equal(money + 100, GameStatus.levelScore);
		Assert.Equal(3, PlayerPrefs.GetInt("Q1"));
		Assert.Null(GameObject.Find("Rescue"));
		Assert.Null(GameObject.Find("Giver"));
	}

	[Fact]
	public void QuestSceneSwapsInTheAlternatePlayerAndShowsItsName()
	{
		Player alt = null; Transform spot = null;
		World(() =>
		{
			// The alternate player starts inactive 50 m away and is handed to LevelStatus. The
			// quest status below moves it to the spot and makes it current.
			alt = MakePlayer(new Vector3(50f, 0f, 0f));
			alt.gameObject.SetActive(false);
			UnityEngine.Object.FindObjectOfType<LevelStatus>().alternatePlayer = alt;
			spot = Obj("Spot", new Vector3(40f, 0f, 40f)).transform;
			// The spot faces 90° yaw, which the alternate player is expected to take.
			spot.rotation = Quaternion.Euler(0f, 90f, 0f);
			Add<QuestStatus>(Obj("Rescue", Vector3.zero), q =>
			{
				q.questCompletionReward = 100; q.questNameToShow = "Rescue";
				q.alternatePlayer.useAlternatePlayer = true; q.alternatePlayer.position = spot;
			});
		});
		Step();
		Assert.Equal(100, GameStatus.questScore);
		Assert.Same(alt, LevelStatus.player);
		Assert.False(P.gameObject.activeSelf);
		Assert.Equal(spot.position, alt.transform.position);
		Assert.InRange(alt.transform.eulerAngles.y, 89f, 91f);
		Assert.Equal(alt.camTransform, LevelStatus.currCamera);
		// The swapped-in player is expected to have weapon 1 unowned and full health.
		Assert.True(alt.weapons[1].hasWeapon == false && alt.playerHealth.hitPoints == alt.playerHealth.maximumHitPoints);
		Run(1.1f);
		Assert.Contains("Rescue", Engine.ScreenText);
	}

	[Fact]
	public void QuestGoalsWaitForKillsAndItemsThenShowTheGoal()
	{
		GameObject goal = null, key = null;
		// Replaces the default "Q1" before World runs, and the guard in World keeps it.
		Engine.RegisterScene("Q1", () =>
		{
			goal = Obj("Goal", Vector3.zero);
			key = Obj("Key", new Vector3(5f, 0f, 0f));
			Pickup item = Add<Pickup>(key);
			Add<QuestStatus>(Box("Exit", new Vector3(0f, 1f, 10f), true), q =>
			{
				// The quest needs two kills and the key item gone. The goal object is shown only
				// after both are met.
				q.needToKillAllEnemies = true; q.questEnemies = 2; q.needToFindAllItems = true; q.itemsToFind = new[] { item };
				q.useQuestGoal = true; q.questGoal = goal;
			});
		});
		World();
		Step();
		GameStatus gs = LevelStatus.gameStatus;
		// Starts quest 1 directly, which loads this test's scene.
		gs.StartCoroutine(gs.QuestActivated(1, null));
		Run(0.1f);
		Assert.False(goal.activeSelf);
		Walk(10f);
		Assert.Equal("Not all enemies were killed yet", info.text);
		// Two kills meet questEnemies = 2. The quest stays activated because the key still exists,
		// and becomes completed, with the goal shown, once the key is destroyed.
		GameStatus.enemiesKilled += 2;
		Run(0.6f);
		Assert.Equal(QuestState.Activated, gs.levels[0].quests[1].questState);
		UnityEngine.Object.Destroy(key);
		Run(0.6f);
		Assert.Equal(QuestState.Completed, gs.levels[0].quests[1].questState);
		Assert.True(goal.activeSelf);
	}

	[Fact]
	public void ShopOpensOnEntryBuysAndRefusesWithoutMoney()
	{
		Shop shop = null;
		World(() => { Arm(0, 50, 100, 100); shop = MakeShop(Stock(2), Stock(3)); });
		Step();
		// With 150 money, Gun2 at 100 leaves 50. Gun3 at 100 is then more than 50 and is refused.
		GameStatus.levelScore = 150;
		P.transform.position = new Vector3(0f, 0f, 10f);
		Step();
		Assert.True(LevelStatus.pauseMenu.showShop && Cursor.visible);
		Assert.Contains("Money: 150", Engine.ScreenText);
		Click("Buy Goods");
		Click("Gun2");
		Assert.Contains("Money left: 50", Engine.ScreenText);
		Click("Buy");
		Assert.True(P.weapons[2].hasWeapon);
		Assert.Equal(50, GameStatus.levelScore);
		Assert.Single(shop.GetComponent<AudioSource>().oneShots);
		Click("Buy Goods");
		Step();
		// The one unit of Gun2 sold out, so its row is gone from the list.
		Assert.DoesNotContain("Gun2", Engine.ScreenText);
		Click("Gun3");
		Assert.Contains("Not enough money!", Engine.ScreenText);
		Assert.False(P.weapons[3].hasWeapon);
		Click("Cancel");
		Click("Exit");
		Assert.False(LevelStatus.pauseMenu.showShop || Cursor.visible);
	}

	[Fact]
	public void SellingTheHeldWeaponPaysCommissionAndReselects()
	{
		Shop shop = null;
		// Slot 3 has no gun and is not owned: it is no replacement for the sold one.
		World(() => { Arm(0, 50, 100, -1); shop = MakeShop(Stock(1)); });
		// Set after the build and before the first frame, so the player owns slots 1 and 2 from
		// the start.
		P.weapons[1].hasWeapon = P.weapons[2].hasWeapon = true;
		Step();
		P.BroadcastMessage("SelectCurrentWeapon", 2);
		GameStatus.levelScore = 10;
		Run(0.5f);
		Assert.True(P.weapons[2].weapon.gameObject.activeSelf);
		P.transform.position = new Vector3(0f, 0f, 10f);
		Step();
		Click("Sell Goods");
		Click("Gun2");
		// 10 in hand plus 70% of Gun2's price of 100 gives 80.
		Assert.Contains("Money left: 80", Engine.ScreenText);
		Click("Sell");
		Assert.Equal(80, GameStatus.levelScore);
		Assert.False(P.weapons[2].hasWeapon);
		// The sale falls back to slot 1, the only other owned slot with a gun. The sold gun is
		// added to the shop's stock as one unit of index 2.
		Assert.Equal(1, P.currentWeapon);
		Assert.True(P.weapons[1].weapon.gameObject.activeSelf && !P.weapons[2].weapon.gameObject.activeSelf);
		Assert.Contains(shop.goods, g => g.index == 2 && g.amount == 1);
	}

	// Purchase drops the stock rows that ran out; two such rows in a row both go (Shop.cs:824).
	[Fact]
	public void ShopDropsEverySoldOutRow()
	{
		Shop shop = null;
		// Gun2 and Gun3 cost 10 each: 100 - 20 = 80. Both sold-out rows go, and only the Gun4 row
		// is left.
		World(() => { Arm(0, 0, 10, 10, 10); shop = MakeShop(Stock(2), Stock(3), Stock(4)); });
		Step();
		GameStatus.levelScore = 100;
		// Opens the shop directly rather than by walking in.
		shop.ShowShop(true);
		Click("Buy Goods");
		Click("Gun2");
		Click("Gun3");
		Click("Buy");
		Assert.Equal(80, GameStatus.levelScore);
		Assert.Single(shop.goods);
		Assert.Equal(4, shop.goods[0].index);
	}

	[Fact]
	public void KeyLockRefusesWithoutTheCardThenOpensAndClosesTheDoor()
	{
		Doors door = null; AudioSource lockAudio = null; Animation hatch = null;
		World(() =>
		{
			hatch = Add<Animation>(Obj("Hatch", new Vector3(0f, 0f, 24f)), a => a.clip = new AnimationClip { name = "lift", length = 1f });
			// A second lock at z = 20 for the hatch, reached later by Walk(20).
			Add<KeyOpensDoor>(Box("Lock2", new Vector3(0f, 1f, 20f), true), k => k.doorObject = hatch.gameObject);
			door = MakeDoors("Door", new Vector3(0f, 0f, 14f));
			GameObject lockBox = Box("Lock", new Vector3(0f, 1f, 10f), true);
			lockAudio = Add<AudioSource>(lockBox);
			// Reusable lock whose door stays open 2 s. The door is open after 1.6 s and closed
			// again 3 s later.
			Add<KeyOpensDoor>(lockBox, k => { k.doorObject = door.gameObject; k.lockedSound = new AudioClip("buzz", 0.5f); k.oneTimeUse = false; k.timeOpened = 2f; });
		});
		Walk(10f);
		Assert.Equal("Blue access card required", info.text);
		Assert.Single(lockAudio.oneShots);
		Walk(0f);
		// With the card, re-entering the lock uses it, sets firstKeyUsed and opens the door.
		P.hasFirstKey = true;
		Walk(10f);
		Assert.Equal("Blue access card used", info.text);
		Assert.True(P.firstKeyUsed);
		Run(1.6f);
		Assert.InRange(door.doorL.localEulerAngles.z, 119f, 121f);
		Run(3f);
		Assert.InRange(door.doorL.localEulerAngles.z, -0.1f, 0.1f);
		Walk(20f);
		// The hatch is not playing right on entry, but is playing "lift" 0.6 s later.
		Assert.False(hatch.isPlaying);
		Run(0.6f);
		Assert.True(hatch.IsPlaying("lift"));
	}

	[Fact]
	public void DoorSwingsForThePlayerAndShutsHimIntoTheHouseAmbience()
	{
		Doors door = null; MobileSkySystem sky = null; EnemyAI unit = null;
		World(() =>
		{
			sky = Sky();
			unit = Soldier(new Vector3(30f, 0f, 0f));
			door = MakeDoors("Door", new Vector3(0f, 1f, 10f));
			// Only the left leaf is used, and it is the one the asserts check.
			door.doorR = null;
			door.useTrigger = door.affectAmbience = true;
			door.closeSound = new AudioClip("slam", 1f);
			// The door's own trigger, spanning z 9 to 11, opens it as the player or the soldier
			// comes near.
			Add<BoxCollider>(door.gameObject, c => { c.isTrigger = true; c.size = Vector3.one * 2f; });
			AddTrigger(Box("Hall", new Vector3(0f, 1f, 14f), true), TriggerType.OnCollide, ActionType.InHouseOn, door.gameObject);
		});
		Step();
		DayNightSounds amb = sky.soundsScript;
		float loud = amb.GetComponent<AudioSource>().volume;
		Walk(10f);
		Run(1.1f);
		Assert.InRange(door.doorL.localEulerAngles.z, 119f, 121f);
		Assert.Equal("creak", door.GetComponent<AudioSource>().clip.name);
		// While open, the leaf's collider is solid rather than a trigger.
		Assert.False(door.doorL.GetComponent<Collider>().isTrigger);
		Assert.False(amb.inHouse);
		// Entering the hall slams the door shut and sets the ambience to in-house, at a lower
		// volume.
		Walk(14f);
		Assert.Equal("slam", door.GetComponent<AudioSource>().clip.name);
		Run(1.1f);
		Assert.InRange(door.doorL.localEulerAngles.z, -0.1f, 0.1f);
		Assert.True(amb.inHouse);
		Assert.True(amb.GetComponent<AudioSource>().volume < loud);
		// Moving the soldier into the door trigger reopens it with a creak. After 0.5 s it is
		// expected to be partway, between 30° and 119°.
		unit.transform.position = new Vector3(0f, 0f, 10f);
		Run(0.5f);
		Assert.Equal("creak", door.GetComponent<AudioSource>().clip.name);
		Assert.InRange(door.doorL.localEulerAngles.z, 30f, 119f);
	}

	[Fact]
	public void PortalSendsTheLivingPlayerAwayAndTheBarrierLiftsHimAcross()
	{
		// The barrier moves the player up and 1.5 m against the hit normal, so past a thin fence (BarrierTeleporter.cs:47).
		Transform dest = null; GameObject wall = null;
		World(() =>
		{
			Sky();
			// RecruitFriend and BarrierTeleporter go on the player root, and the TPS camera gets a
			// target 1 m up.
			Add<RecruitFriend>(P.gameObject);
			Add<BarrierTeleporter>(P.gameObject);
			P.GetComponentInChildren<TPSCamera>().thdTarget = Obj("Target", Vector3.up, P.gameObject).transform;
			dest = Obj("Dest", new Vector3(100f, 0f, 100f)).transform;
			// A single destination, with AI zone 2 and the teleport point at (100, 0, 100).
			Add<Portal>(Box("Portal", new Vector3(0f, 1f, 10f), true), p => p.destinations = new[] { new Destinations { aiZone = 2, teleportPos = new[] { dest } } });
			wall = Box("Fence", new Vector3(100f, 1f, 102f), false, 1f);
			wall.transform.localScale = new Vector3(4f, 2f, 0.2f);
			// A 4 × 2 × 0.2 slab at z 101.9 to 102.1, tagged "Barrier", 2 m ahead of the
			// destination.
			wall.tag = "Barrier";
		});
		Step();
		// A dead player entering is not moved: he stays at z = 10.
		P.isDead = true;
		Walk(10f);
		Assert.Equal(10f, P.transform.position.z);
		P.isDead = false;
		Walk(0f);
		Walk(10f);
		Assert.Equal(dest.position, P.transform.position);
		Assert.Equal(2, LevelStatus.aiZone);
		Assert.False(P.hidePlayer || LevelStatus.pauseMenu.hideGUI);
		CharacterController cc = P.GetComponent<CharacterController>();
		// Moving 2 m forward hits the fence. The expected result is z about 102.8 to 103, y about
		// 1.5, and the controller off for a short time, back on within 0.3 s.
		cc.Move(Vector3.forward * 2f);
		Assert.InRange(P.transform.position.z, 102.8f, 103f);
		Assert.InRange(P.transform.position.y, 1.4f, 1.6f);
		Assert.False(cc.enabled);
		Run(0.3f);
		Assert.True(cc.enabled);
	}

	[Fact]
	public void BagsAreCarriedWhileWalkingSetDownWhenStillAndDelivered()
	{
		CarringTheBags bags = null; GameObject truck = null;
		World(() =>
		{
			// Slot 1 has a gun, and slots 2 to 7 exist with no guns and unowned. The bags put the
			// player on slot 7 while walking and back on slot 1 when stopping.
			Arm(0, 50, -1, -1, -1, -1, -1, -1);
			// 13 inventory entries, so the one at index 12 can hold the bag item.
			P.inventory = new Inventory[13];
			for (int i = 0; i < 13; i++) P.inventory[i] = new Inventory();
			Add<UnarmedTPSPlayerCorrections>(P.gameObject, u => u.idleAnimsSize = 0);
			// Each part is placed at x equal to its name length, so they start apart from each
			// other and from the player.
			Transform[] parts = Array.ConvertAll(new[] { "LeftBag", "RightBag", "LeftHand", "RightHand" }, n => Box(n, new Vector3(n.Length, 0.5f, 0f), false, 0.3f).transform);
			bags = Add<CarringTheBags>(P.gameObject, b => { b.leftBag = parts[0]; b.rightBag = parts[1]; b.leftHand = parts[2]; b.rightHand = parts[3]; });
			truck = Obj("Truck", Vector3.zero);
			truck.SetActive(false);
			Add<ActivateObjectOnTriggerEnter>(Box("Depot", new Vector3(0f, 1f, 30f), true), a => a.objectToActivate = truck);
		});
		Step();
		GameStatus gs = LevelStatus.gameStatus;
		gs.StartCoroutine(gs.QuestActivated(0, null));
		// One unit of item 12 and one found item while quest 0 is active switch the bags on and
		// cap forward speed at 1.5.
		P.inventory[12].amount = 1;
		GameStatus.itemsFound = 1;
		Step();
		Assert.True(bags.switched && bags.leftBag.gameObject.activeSelf);
		Assert.Equal(1.5f, P.GetComponent<UnarmedTPSPlayerCorrections>().maxForwardSpeed);
		// A forward axis input means walking. The test expects slot 7 selected and owned, and the
		// left bag parented to the left hand.
		Engine.SetAxis("Vertical", 1f);
		Run(0.2f);
		Assert.Equal(7, P.currentWeapon);
		Assert.True(P.weapons[7].hasWeapon);
		Assert.Same(bags.leftHand, bags.leftBag.parent);
		Walk(30f);
		Assert.True(truck.activeSelf);
		Engine.SetAxis("Vertical", 0f);
		// Stopping goes back to slot 1, takes away slot 7 and unparents the bag.
		Run(0.2f);
		Assert.Equal(1, P.currentWeapon);
		Assert.False(P.weapons[7].hasWeapon);
		Assert.Null(bags.leftBag.parent);
		// The story quest is done while the bags are in hand: they are delivered once.
		Engine.SetAxis("Vertical", 1f);
		Run(0.2f);
		gs.arcadeMode = false;
		gs.StartCoroutine(gs.QuestCompleted());
		Run(0.2f);
		Assert.Equal(0, GameStatus.itemsFound);
		Assert.False(bags.switched || bags.leftBag.gameObject.activeSelf);
	}

	[Fact]
	public void MoversAndRotatorsTurnAndMoveTheirObjects()
	{
		ObjectRotator rot = null; moveThis mover = null; moveThisAdvanced thrown = null; PropEffectsLookAt prop = null;
		World(() =>
		{
			// 90°/s for 1 s in total gives a yaw of about 90. The lift moves at 2 m/s along z, so
			// about 2 m in the same time.
			rot = Add<ObjectRotator>(Obj("Fan", Vector3.zero), r => r.speedY = 90f);
			mover = Add<moveThis>(Obj("Lift", Vector3.zero), m => { m.translationSpeedY = 0f; m.translationSpeedZ = 2f; });
			thrown = Add<moveThisAdvanced>(Obj("Spark", Vector3.zero), m => { m.forceY = 5f; m.gravity = -9.8f; });
			// From x = 10 a yaw of 270° faces along -x toward the origin. worldUp is expected to
			// keep the pitch at 0.
			prop = Add<PropEffectsLookAt>(Obj("Smoke", new Vector3(10f, 0f, 0f)), l => l.worldUp = true);
		});
		Run(0.2f);
		// The spark rises at first and has fallen below -1 m by the end of the second run.
		Assert.True(thrown.transform.position.y > 0.05f);
		Assert.InRange(prop.transform.eulerAngles.y, 269f, 271f);
		Assert.InRange(prop.transform.eulerAngles.x, -0.1f, 0.1f);
		Run(0.8f);
		Assert.InRange(rot.transform.eulerAngles.y, 88f, 92f);
		Assert.InRange(mover.transform.position.z, 1.9f, 2.1f);
		Assert.True(thrown.transform.position.y < -1f);
	}

	[Fact]
	public void PropHelpersActivateOneDestroyOnTimeAndPush()
	{
		GameObject[] objs = new GameObject[3]; GameObject timed = null, crate = null, other = null; Rigidbody ball = null;
		// Uses Build without World: there is no player, only the props.
		Build(() =>
		{
			for (int i = 0; i < 3; i++) objs[i] = Obj("o" + i, Vector3.zero);
			Add<RandomActivator>(Obj("Random", Vector3.zero), r => r.objects = objs);
			timed = Obj("Timed", Vector3.zero);
			Add<destroyThisTimed>(timed, d => d.destroyTime = 2f);
			ball = Add<Rigidbody>(Obj("Ball", new Vector3(0f, 50f, 0f)), b => b.useGravity = false);
			// No gravity, and a push of 10 after 0.5 s. With about 1 s of motion by the first
			// check, z is expected between 9 and 10.5.
			Add<AddForceOnStart>(ball.gameObject, f => { f.fromStartDelay = 0.5f; f.velocity = 10f; });
			// The shredder's Rigidbody is made kinematic so it stays put while the boxes are moved
			// into it.
			Add<DestroyOnTriggerEnterByTag>(Box("Shredder", new Vector3(20f, 0f, 0f), true), d => d.GetComponent<Rigidbody>().isKinematic = true);
			crate = Box("Crate", new Vector3(20f, 0f, 3f), false, 1f);
			other = Box("Barrel", new Vector3(20f, 0f, 3f), false, 1f);
			// Only the crate is tagged. When both are moved into the shredder the crate is
			// destroyed and the barrel stays.
			crate.tag = "Thing";
		});
		Step();
		Assert.Equal(1, Array.FindAll(objs, o => o.activeSelf).Length);
		Assert.Equal(Vector3.zero, ball.velocity);
		crate.transform.position = other.transform.position = new Vector3(20f, 0f, 0f);
		Run(1.5f);
		// The timed object lasts 2 s: still present at 1.5 s and gone after another 0.5 s.
		Assert.True(timed != null && other != null);
		Assert.True(crate == null);
		Assert.InRange(ball.transform.position.z, 9f, 10.5f);
		Run(0.5f);
		Assert.True(timed == null);
	}
}

/*
 * Drives the player through the shared engine. Each test builds a level and player inside Build,
 * sets fields or fakes input with Engine.SetButton, SetAxis and SetKey, advances time with Step or
 * Run, and then asserts on health, animation, audio, HUD and static flags. The static helpers add
 * the parts a scenario needs: HUD texts, a respawn world with sky and water, guns in slots,
 * enemies and animation clips. A button is set, held for one Step and released, so it counts as
 * one press. OrderTaker at the end records the enemy a friend is sent after.
 */
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
	/// <summary>
	/// Builds a hit of the given amount, type and travel direction. The direction defaults to zero,
	/// and the last two arguments are always false and null here.
	/// </summary>
	static DamageInfo Hit(float damage, DamageType type, Vector3 direction = default(Vector3)) { return new DamageInfo(damage, direction, type, false, null); }

	/// <summary>
	/// Half-second clips, named so the tests can find them among AudioSource.oneShots or as the
	/// current clip.
	/// </summary>
	static AudioClip Sound(string name) { return new AudioClip(name, 0.5f); }

	// A HUD text that shows InfoText (its TimedFadeText fades the text's own material).
	static GUIText InfoGUI(Player p)
	{
		GameObject go = Obj("InfoText", Vector3.zero);
		GUIText text = Add<GUIText>(go);
		Add<TimedFadeText>(go);
		// Assigning it to playerGUI is what links this text to the player's info messages.
		p.playerGUI.infoTextGUI = text;
		return text;
	}

	// What a respawn needs: a checkpoint, the sky with its ambience (DayNightSounds) and the global water level.
	static Respawn World(Vector3 respawnAt)
	{
		Add<DayNightSounds>(Obj("Ambience", Vector3.zero));
		GameObject sky = Obj("Sky", Vector3.zero);
		Texture2D tex = new Texture2D(1, 1);
		// Each sky part is a child of Sky carrying a MeshRenderer with a shader-less material and
		// a Light, so one helper fills the mesh, light and billboard slots alike.
		System.Func<string, Transform> part = n => { GameObject g = Obj(n, Vector3.zero, sky); g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null); g.AddComponent<Light>(); return g.transform; };
		Add<MobileSkySystem>(sky, s =>
		{
			// One 1×1 texture serves every gradient and tint field.
			s.noSunAmbientLight = s.customAmbientLight = s.customCloudsTint = s.sunColorGradient = tex;
			s.clouds = new Texture2D[] { tex };
			s.clearSkyMesh = part("ClearSky"); s.cloudsMesh = part("Clouds");
			s.sunDirectLight = part("Sun"); s.moonDirectLight = part("Moon");
			s.sunBillboard = part("SunBoard"); s.moonBillboard = part("MoonBoard");
		});
		// Water at -10 keeps a player at ground height (y 0) dry. Tests that need drowning or
		// silence raise it to 5 through LevelStatus.underwaterScript.
		Add<UnderwaterEffects>(Obj("Water", Vector3.zero), w => w.waterLevel = -10f);
		// The returned checkpoint is where a dead player reappears. Tests place it at z 20, so a
		// respawn shows as a jump in position.
		return Add<Respawn>(Obj("Checkpoint", respawnAt));
	}

	// A gun in a slot, shown and hidden through its SwitchWeapons (Player.ActivateWeapon owns slots that way).
	static UniversalGun Gun(Player p, int slot, int bullets, int clips)
	{
		// Parented under the PlayerWeapons object, one metre above the player.
		GameObject go = Obj("Gun" + slot, p.transform.position + Vector3.up, p.GetComponentInChildren<PlayerWeapons>().gameObject);
		go.AddComponent<AudioSource>();
		// The gun's own transform is its sight target.
		UniversalGun gun = Add<UniversalGun>(go, g => { g.bulletsLeft = bullets; g.clips = clips; g.sightTarget = go.transform; });
		Add<SwitchWeapons>(go, w => { w.primaryWeapon = go; w.primaryIndex = slot; });
		// Marks the slot as armed. This matters for slots that start empty, such as slot 1 in
		// MakePlayer.
		p.weapons[slot].weapon = gun;
		p.weapons[slot].hasWeapon = true;
		return gun;
	}

	/// <summary>
	/// Adds a HUD element of type T on its own object at the origin.
	/// </summary>
	static T Hud<T>(string name) where T : Behaviour { return Add<T>(Obj(name, Vector3.zero)); }

	/// <summary>
	/// With hasArmor on and 100 armor, a 20-point bullet is expected to split 16 to armor and 4 to
	/// health (84 and 96). An InfectedStrike then sets the infected flag and puts its message on
	/// the info text.
	/// </summary>
	[Fact]
	public void BulletHitWearsArmorThenHealthAndInfects()
	{
		Player p = null; GUIText info = null;
		Build(() => { Level(); p = MakePlayer(Vector3.zero); info = InfoGUI(p); p.playerHealth.hasArmor = true; p.playerHealth.armor = 100f; });
		Step();
		// Sent as a message, so every component on the player with an ApplyDamage method receives
		// it.
		p.SendMessage("ApplyDamage", Hit(20f, DamageType.Bullet, Vector3.forward));
		Assert.Equal(84f, p.playerHealth.armor, 3);
		Assert.Equal(96f, p.playerHealth.hitPoints, 3);
		p.SendMessage("ApplyDamage", Hit(10f, DamageType.InfectedStrike));
		Assert.True(p.playerHealth.infected);
		Assert.Equal("You are infected!", info.text);
	}

	/// <summary>
	/// Each case resets health and armor to 100, so the expected values read as shares of 40:
	/// Strike gives 26 to armor and 14 to health, Explosion 20 and 20, and Fall nothing to armor
	/// and all 40 to health.
	/// </summary>
	[Fact]
	public void ArmorTakesItsShareByDamageTypeUntilItBreaks()
	{
		Player p = null;
		Build(() => { Level(); p = MakePlayer(Vector3.zero); p.playerHealth.painBig = Sound("painBig"); });
		Step();
		// damage 40 with full armor: type -> (armor left, health left)
		foreach (var c in new[] { (DamageType.Strike, 74f, 86f), (DamageType.Explosion, 80f, 80f), (DamageType.Fall, 100f, 60f) })
		{
			p.playerHealth.hitPoints = 100f; p.playerHealth.hasArmor = true; p.playerHealth.armor = 100f;
			p.ApplyDamage(Hit(40f, c.Item1));
			Assert.Equal(c.Item2, p.playerHealth.armor, 3);
			Assert.Equal(c.Item3, p.playerHealth.hitPoints, 3);
		}
		// The hit that empties the armor counts in full; a hit over 30 % of the maximum is heavy and hurts aloud.
		p.playerHealth.hitPoints = 100f; p.playerHealth.armor = 10f;
		// Only 10 armor is left and hasArmor is still true from the loop. The 40-point bullet
		// breaks the armor and still takes the full 40 from health, 100 to 60.
		DamageInfo big = Hit(40f, DamageType.Bullet);
		p.ApplyDamage(big);
		Assert.False(p.playerHealth.hasArmor);
		Assert.Equal(60f, p.playerHealth.hitPoints, 3);
		// heavyDamage is written onto the object the test passed in, which is why the test keeps
		// it in big.
		Assert.True(big.heavyDamage);
		Assert.Contains(p.au.oneShots, a => a.name == "painBig");
		// No hits while the GUI is hidden for a cut-scene.
		LevelStatus.pauseMenu.hideGUI = true;
		p.ApplyDamage(Hit(40f, DamageType.Bullet));
		// Still 60 after the ignored hit.
		Assert.Equal(60f, p.playerHealth.hitPoints, 3);
	}

	/// <summary>
	/// One scenario runs through regeneration, hunger and drowning in turn, so each phase starts
	/// from the health the previous one left.
	/// </summary>
	[Fact]
	public void RegenerationHungerAndDrowning()
	{
		Player p = null;
		Build(() => { Level(); World(new Vector3(0f, 0f, 20f)); p = MakePlayer(Vector3.zero); p.playerHealth.regenerateHealth = true; p.playerHealth.gaspLittle = Sound("gasp"); p.playerHealth.gaspBig = Sound("gaspBig"); });
		p.playerHealth.hitPoints = 50f;
		// Five seconds take health from 50 to about 55, so regeneration is near 1 point per
		// second.
		Run(5f);
		Assert.InRange(p.playerHealth.hitPoints, 54.5f, 55.5f);
		// Out of food: no regeneration, health drains at twice the food rate.
		p.playerHealth.hungerDamage = true; p.playerHealth.foodAmount = 0.1f;
		// Two seconds use up the 0.1 food and then drain health from about 55 to between 53 and
		// 54.5.
		Run(2f);
		Assert.Equal(0f, p.playerHealth.foodAmount);
		Assert.InRange(p.playerHealth.hitPoints, 53f, 54.5f);
		// Hunger is switched off again so it does not add to the drowning drain measured next.
		p.playerHealth.hungerDamage = false;
		// Head under the global water level: oxygen runs out, then health drains with gasps, then death by water.
		LevelStatus.underwaterScript.waterLevel = 5f;
		// 4 oxygen is gone within one second under water.
		p.playerHealth.oxigenAmount = 4f;
		Run(1f);
		Assert.Equal(0f, p.playerHealth.oxigenAmount);
		float hp = p.playerHealth.hitPoints;
		Run(1f);
		// Once oxygen is empty, about 5 health drains per second: one second takes between 4.5 and
		// 5.5.
		Assert.InRange(p.playerHealth.hitPoints, hp - 5.5f, hp - 4.5f);
		Assert.Contains(p.au.oneShots, a => a.name == "gasp");
		// With 1 health left, the next drain kills, and death is checked half a second later.
		p.playerHealth.hitPoints = 1f;
		Run(0.5f);
		Assert.True(p.isDead);
	}

	/// <summary>
	/// Two lives give one respawn. The first death drops lives to 1 and respawns the player; the
	/// second drops them to 0 and the player stays dead.
	/// </summary>
	[Fact]
	public void DeathSwapsForRagdollRespawnsAndEndsInGameOver()
	{
		Player p = null; Respawn checkpoint = null;
		Build(() =>
		{
			Level(); checkpoint = World(new Vector3(0f, 0f, 20f));
			p = MakePlayer(Vector3.zero);
			// The replacement body carries a TimedObjectDestructor and its own TPSCamera with a
			// Camera, and it is handed to playerHealth.deadReplacement.
			GameObject ragdoll = Engine.Prefab("Ragdoll");
			ragdoll.AddComponent<TimedObjectDestructor>();
			Add<TPSCamera>(Obj("RagdollCamera", Vector3.up, ragdoll)).gameObject.AddComponent<Camera>();
			p.playerHealth.deadReplacement = ragdoll.transform;
			p.playerHealth.lives = 2;
		});
		Step();
		// 200 damage is twice the full health, and one Step later the player is dead.
		p.ApplyDamage(Hit(200f, DamageType.Bullet));
		Step();
		Assert.True(p.isDead);
		Assert.Equal(1, p.playerHealth.lives);
		Assert.Equal(1, GameStatus.playerDeaths);
		GameObject body = GameObject.Find("Ragdoll");
		Assert.NotNull(body);
		Assert.True(p.hidePlayer);
		// While hidden, the player is already moved to the checkpoint at z 20.
		Assert.Equal(new Vector3(0f, 0f, 20f), p.transform.position);
		// After 3.1 s the player is back with full health.
		Run(3.1f);
		Assert.False(p.isDead);
		Assert.False(p.hidePlayer);
		Assert.Equal(100f, p.playerHealth.hitPoints);
		// For a destroyed Unity object, == null is true, so this shows the ragdoll has been
		// destroyed.
		Assert.True(body == null);
		// The current camera is the player's own again, not the ragdoll's.
		Assert.Equal(p.camTransform, LevelStatus.currCamera);
		// The last life: the body stays and the game-over menu comes 3 s later.
		p.ApplyDamage(Hit(200f, DamageType.Bullet));
		// 3.5 s covers the 3 s wait before game over.
		Run(3.5f);
		Assert.Equal(0, p.playerHealth.lives);
		Assert.True(p.hidePlayer);
		Assert.True(LevelStatus.pauseMenu.gameOver);
		// The game-over menu has drawn its Restart Level entry into the screen text.
		Assert.Contains("Restart Level", Engine.ScreenText);
	}

	/// <summary>
	/// Health 50 of 100 on a 200-pixel inset gives a 100-pixel bar: the width follows the health
	/// fraction.
	/// </summary>
	[Fact]
	public void HudShowsAmmoAndHealthAndFadesInfoText()
	{
		Player p = null; GUIText info = null;
		Build(() =>
		{
			// A gun in slot 1 with 12 bullets and 3 clips, the numbers the HUD texts must show.
			Level(); p = MakePlayer(Vector3.zero); info = InfoGUI(p); Gun(p, 1, 12, 3);
			p.playerGUI.bulletsLeftGUI = Hud<GUIText>("Bullets");
			p.playerGUI.clipsGUI = Hud<GUIText>("Clips");
			p.playerGUI.healthGUI = Hud<GUITexture>("Health");
			p.playerGUI.healthGUI.pixelInset = new Rect(0f, 0f, 200f, 20f);
		});
		p.playerHealth.hitPoints = 50f;
		Step();
		Assert.Equal("12", p.playerGUI.bulletsLeftGUI.text);
		Assert.Equal("3", p.playerGUI.clipsGUI.text);
		Assert.Equal(100f, p.playerGUI.healthGUI.pixelInset.width, 3);
		p.InfoText("Hello");
		// Six seconds in, the text is still shown but its material alpha has started to drop. By
		// 7.1 s the text is empty.
		Run(6f);
		Assert.Equal("Hello", info.text);
		Assert.True(info.material.color.a < 1f);
		Run(1.1f);
		Assert.Equal("", info.text);
	}

	/// <summary>
	/// The Medkit adds its 30 points to 50 health (80), and the selection moves to the next slot
	/// once its amount reaches 0. The Pills slow time to about a quarter, with the player's audio
	/// pitch following the time scale, until both are back at 1.
	/// </summary>
	[Fact]
	public void HealthBagHealsAndDrugsSlowTimeFor15Seconds()
	{
		Player p = null; GUIText info = null;
		Build(() =>
		{
			Level(); Add<SlowMo>(Obj("SlowMo", Vector3.zero));
			p = MakePlayer(Vector3.zero); info = InfoGUI(p);
			p.inventory = new Inventory[]
			{
				new Inventory { inventoryType = PickupType.HealthBag, inventoryName = "Medkit", amount = 1, points = 30 },
				new Inventory { inventoryType = PickupType.Drugs, inventoryName = "Pills", amount = 1, points = 10 },
			};
		});
		p.playerHealth.hitPoints = 50f;
		Step();
		// UseInventory held for exactly one Step uses the current slot once.
		Engine.SetButton("UseInventory", true); Step(); Engine.SetButton("UseInventory", false);
		Assert.Equal(80f, p.playerHealth.hitPoints);
		Assert.Equal("Health + 30", info.text);
		Assert.Equal(0, p.inventory[0].amount);
		Assert.Equal(1, p.currentInventory);
		Engine.SetButton("UseInventory", true); Step(); Engine.SetButton("UseInventory", false);
		Run(8f);
		// Checked well inside the effect, 8 s after use.
		Assert.InRange(Time.timeScale, 0.24f, 0.27f);
		Assert.Equal(Time.timeScale, p.au.pitch, 3);
		// Run on until the slow time is over.
		Run(54f);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(1f, p.au.pitch);
		Assert.Equal(0, p.inventory[1].amount);
	}

	/// <summary>
	/// FoundItem takes an inventory index and an amount. An index past the end (1 in a one-slot
	/// inventory) must change nothing, including the found-items count.
	/// </summary>
	[Fact]
	public void FoundItemStaysWithinTheInventory()
	{
		Player p = null;
		Build(() => { Level(); p = MakePlayer(Vector3.zero); p.inventory = new Inventory[] { new Inventory { inventoryType = PickupType.Item, inventoryName = "Key" } }; });
		Step();
		p.FoundItem(1, 1);
		Assert.Equal(0, GameStatus.itemsFound);
		// A valid index adds the amount both to the slot and to GameStatus.itemsFound.
		p.FoundItem(0, 2);
		Assert.Equal(2, p.inventory[0].amount);
		Assert.Equal(2, GameStatus.itemsFound);
	}

	/// <summary>
	/// The dropped weapon is the rifle in slot 1. It leaves a thrown pickup flying forward and
	/// control falls back to the gun in slot 0.
	/// </summary>
	[Fact]
	public void DropWeaponThrowsPickupAndSelectsBestLeft()
	{
		Player p = null; UniversalGun rifle = null;
		Build(() =>
		{
			Level(); p = MakePlayer(Vector3.zero);
			Gun(p, 0, 10, 1); rifle = Gun(p, 1, 30, 2);
			GameObject pickup = Engine.Prefab("RiflePickup");
			pickup.AddComponent<BoxCollider>();
			Rigidbody body = pickup.AddComponent<Rigidbody>();
			// Every slot shares the same pickup body, a drop point at 1.5 m up and 0.5 m ahead,
			// and a 4 m/s throw, so any dropped slot sends the pickup along +z.
			foreach (Weapons w in p.weapons) { w.droppableWeapon = body; w.dropPosition = Obj("DropAt", new Vector3(0f, 1.5f, 0.5f), p.gameObject).transform; w.dropSpeed = 4f; }
		});
		Step();
		Engine.SetButton("DropWeapon", true); Step(); Engine.SetButton("DropWeapon", false);
		GameObject thrown = GameObject.Find("RiflePickup");
		Assert.NotNull(thrown);
		// Above 3 of the 4 m/s throw speed, along z.
		Assert.True(thrown.GetComponent<Rigidbody>().velocity.z > 3f);
		Assert.False(p.weapons[1].hasWeapon);
		Assert.False(rifle.gameObject.activeSelf);
		Assert.Equal(0, p.currentWeapon);
		Assert.True(p.weapons[0].weapon.gameObject.activeSelf);
		// The last weapon is kept.
		Engine.SetButton("DropWeapon", true); Step(); Engine.SetButton("DropWeapon", false);
		Assert.True(p.weapons[0].hasWeapon);
	}

	/// <summary>
	/// A target the player can see and hit: tagged Enemy, with a 1 by 2 by 1 box collider.
	/// </summary>
	static GameObject Enemy(Vector3 position)
	{
		GameObject enemy = Obj("Soldier", position);
		enemy.tag = "Enemy";
		enemy.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
		return enemy;
	}

	/// <summary>
	/// The contact clip is 3 s long, so the voice stays busy for most of the following checks.
	/// </summary>
	[Fact]
	public void VoiceLinesOneAtATimeAndSilentUnderWater()
	{
		Player p = null; PlayerSpeech speech = null;
		Build(() =>
		{
			Level(); World(new Vector3(0f, 0f, 20f)); p = MakePlayer(Vector3.zero); Enemy(new Vector3(0f, 1f, 10f));
			speech = p.GetComponent<PlayerSpeech>();
			speech.enemyDetectionSound = new AudioClip[] { new AudioClip("contact", 3f) };
			speech.noKeySound = new AudioClip[] { Sound("locked") };
			speech.getHealthSound = new AudioClip[] { Sound("better") };
		});
		// 0.7 s is enough for the enemy 10 m ahead to be noticed and the contact line to start.
		Run(0.7f);
		Assert.Equal("contact", p.au.clip.name);
		Assert.True(p.au.isPlaying);
		// A low-priority line waits its turn and is dropped; a priority line cuts in.
		p.SendMessage("NoKey");
		// Still the contact clip after 1.1 s: NoKey did not replace it.
		Run(1.1f);
		Assert.Equal("contact", p.au.clip.name);
		p.SendMessage("GetHealth");
		Run(0.4f);
		Assert.Equal("better", p.au.clip.name);
		Run(1f);
		// PlayerSpeech.playing is static, so one flag covers every PlayerSpeech, and it is clear
		// once the line has ended.
		Assert.False(PlayerSpeech.playing);
		LevelStatus.underwaterScript.waterLevel = 5f;
		Step();
		// Comparing playCount before and after shows that no new line started under water.
		int plays = p.au.playCount;
		p.SendMessage("GetHealth");
		Run(1f);
		Assert.Equal(plays, p.au.playCount);
	}

	/// <summary>
	/// Auto-aiming is switched on in the level setup and fightCamera before the first Step. One
	/// Fire2 press then locks onto the enemy 15 m ahead, sets the speech fight and auto-aim flags,
	/// and passes the enemy to the Friend-tagged OrderTaker.
	/// </summary>
	[Fact]
	public void AimingLocksOnVisibleEnemyAndSendsFriends()
	{
		Player p = null; GameObject enemy = null; OrderTaker friend = null;
		Build(() =>
		{
			Level((g, l) => g.autoAim.autoAiming = true); p = MakePlayer(Vector3.zero); Gun(p, 1, 30, 2);
			enemy = Enemy(new Vector3(0f, 1f, 15f));
			GameObject mate = Obj("Mate", new Vector3(3f, 1f, 0f));
			mate.tag = "Friend";
			mate.AddComponent<BoxCollider>();
			friend = mate.AddComponent<OrderTaker>();
			p.GetComponent<PlayerSpeech>().enemyTalkSound = new AudioClip[] { Sound("there") };
		});
		GameStatus.fightCamera = true;
		Step();
		Engine.SetButton("Fire2", true); Step(); Engine.SetButton("Fire2", false);
		Run(0.2f);
		Assert.Equal(enemy.transform, PlayerSpeech.enemy);
		Assert.True(PlayerSpeech.autoAim);
		Assert.True(PlayerSpeech.fightOn);
		Assert.Equal(enemy.transform, friend.enemy);
		// A dead (deactivated) enemy ends the lock.
		enemy.SetActive(false);
		Run(0.1f);
		Assert.False(PlayerSpeech.autoAim);
	}

	/// <summary>
	/// Half a second of full stick covers 4 to 5.5 m, about 8 to 11 m/s. With shift held, the same
	/// time covers 2 to 2.8 m.
	/// </summary>
	[Fact]
	public void StickMovesMouseTurnsShiftWalksAndCratesGetPushed()
	{
		Player p = null; Rigidbody crate = null;
		Build(() =>
		{
			// FirstPersonPushBodies is added so that walking into the crate 12 m ahead moves it.
			Level(); p = MakePlayer(Vector3.zero); p.gameObject.AddComponent<FirstPersonPushBodies>();
			GameObject box = Obj("Crate", new Vector3(0f, 0.5f, 12f));
			box.AddComponent<BoxCollider>();
			// Without gravity the crate starts at rest, so a positive z velocity must come from
			// the player.
			crate = Add<Rigidbody>(box, r => r.useGravity = false);
		});
		Step();
		Engine.SetAxis("Vertical", 1f);
		Run(0.5f);
		Assert.True(p.cm.inputMoveDirection.z > 0.9f);
		Assert.InRange(p.transform.position.z, 4f, 5.5f);
		// In slow motion on dry land the stick is scaled up by the time scale alone.
		float speed = p.cm.inputMoveDirection.z;
		Time.timeScale = 0.5f;
		Step();
		// At time scale 0.5 the input direction is doubled, 1 / 0.5.
		Assert.Equal(speed * 2f, p.cm.inputMoveDirection.z, 3);
		Time.timeScale = 1f;
		Engine.SetKey("left shift", true);
		float z = p.transform.position.z;
		Run(0.5f);
		Assert.InRange(p.transform.position.z - z, 2f, 2.8f);
		Engine.SetKey("left shift", false);
		Run(0.5f);
		// By now the walk has reached the crate at z 12.
		Assert.True(crate.velocity.z > 0f);
		Assert.True(crate.transform.position.z > 12f);
		Engine.SetAxis("Mouse X", 0.5f);
		Run(0.5f);
		// Half a second of Mouse X at 0.5 turns the yaw to between 20 and 90 degrees.
		Assert.InRange(p.transform.eulerAngles.y, 20f, 90f);
	}

	/// <summary>
	/// The player starts 6 m up, so the first 1.5 s is a fall onto the ground box, whose top is at
	/// y 0 (centre -0.5, height 1).
	/// </summary>
	[Fact]
	public void FallHurtsJumpPlaysClipAndLaddersAreClimbed()
	{
		Player p = null; Animation anim = null;
		Build(() =>
		{
			Level(); p = MakePlayer(new Vector3(0f, 6f, 0f));
			anim = p.GetComponent<Animation>();
			AnimationClip jump = new AnimationClip("jump", 1f);
			anim.AddClip(jump, "jump");
			TPSAnimation tps = p.GetComponent<TPSAnimation>();
			tps.tpsJumping.jumpingAnimation = jump;
			tps.tpsJumping.jumpingSound = Sound("hop");
			GameObject ladder = Obj("Ladder", new Vector3(0f, 1f, 4f));
			ladder.tag = "Ladder";
			// Turned 90 degrees about y, the ladder faces +x. The climber is expected to end up at
			// yaw 270, facing -x.
			ladder.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			Add<BoxCollider>(ladder, b => { b.isTrigger = true; b.size = new Vector3(1f, 6f, 1f); });
		});
		// A 6 m fall (over injuredHeight 4) takes half the health.
		Run(1.5f);
		Assert.Equal(0f, p.transform.position.y, 2);
		Assert.Equal(50f, p.playerHealth.hitPoints, 2);
		Engine.SetButton("Jump", true); Step(); Engine.SetButton("Jump", false);
		Assert.True(anim.IsPlaying("jump"));
		Assert.Contains(p.au.oneShots, a => a.name == "hop");
		Run(0.2f);
		Assert.True(p.transform.position.y > 0.3f);
		Run(1f);
		// The 1 s jump clip has stopped 1.2 s after the press.
		Assert.False(anim.IsPlaying("jump"));
		// Walking into the ladder starts the climb facing it; the stick then climbs.
		Engine.SetAxis("Vertical", 1f);
		// 0.6 s of walking reaches the ladder trigger 4 m ahead.
		Run(0.6f);
		Assert.True(p.cm.ladderClimbing);
		Assert.InRange(p.transform.eulerAngles.y, 265f, 275f);
		float y = p.transform.position.y;
		Run(0.3f);
		// The player rises more than 1 m in 0.3 s.
		Assert.True(p.transform.position.y > y + 1f);
	}

	/// <summary>
	/// The top trigger sits at 4.5 m on the same ladder. Entering it ends ladderClimbing with the
	/// player above 2 m.
	/// </summary>
	[Fact]
	public void FirstPersonClimbsFromALadderTriggerUntilItsTop()
	{
		Player p = null;
		Build(() =>
		{
			Level(); p = FirstPerson();
			GameObject ladder = Obj("Ladder", new Vector3(0f, 1f, 2f));
			ladder.tag = "Ladder";
			Add<BoxCollider>(ladder, b => { b.isTrigger = true; b.size = new Vector3(1f, 6f, 1f); });
			GameObject top = Obj("LadderTop", new Vector3(0f, 4.5f, 2f));
			top.tag = "TopLadder";
			Add<BoxCollider>(top, b => { b.isTrigger = true; b.size = new Vector3(1f, 0.5f, 1f); });
		});
		Step();
		// Walking into the ladder starts the climb, the stick climbs, and its top ends the climb.
		Engine.SetAxis("Vertical", 1f);
		Run(0.3f);
		Assert.True(p.cm.ladderClimbing);
		Assert.True(p.transform.position.y > 0.5f);
		Run(0.3f);
		Assert.False(p.cm.ladderClimbing);
		Assert.True(p.transform.position.y > 2f);
	}

	/// <summary>
	/// Slot 1 starts empty in MakePlayer and the gun goes into slot 0, so the rig begins unarmed.
	/// </summary>
	[Fact]
	public void RigStatesCrouchIdleAndUnarmedSpeed()
	{
		Player p = null; Animation anim = null; TPSAnimation tps = null;
		Build(() =>
		{
			Level(); p = MakePlayer(Vector3.zero); Gun(p, 0, 30, 2);
			Add<UnarmedTPSPlayerCorrections>(p.gameObject, u => u.noLocomotionStand = new AnimationClip("unarmed", 1f));
			anim = p.GetComponent<Animation>();
			tps = p.GetComponent<TPSAnimation>();
			foreach (string n in new[] { "crouch", "idle" }) anim.AddClip(new AnimationClip(n, 2f), n);
			foreach (TPSAnims t in tps.tpsAnims) { t.crouchGroup = "crouch"; t.reloadAnim = new AnimationClip("reload", 2f); }
			tps.spine = Obj("Spine", Vector3.up, p.gameObject).transform;
			tps.tpsIdle.idleAnimations = new AnimationClip[] { new AnimationClip("idle", 2f) };
		});
		Step();
		// Per-slot reload states are named reload plus the slot index. The expectations put them
		// on layer 3 with ClampForever.
		Assert.Equal(3, anim["reload1"].layer);
		Assert.Equal(WrapMode.ClampForever, anim["reload0"].wrapMode);
		// Slot 1 holds no weapon: the unarmed motor speed; the gun in slot 0 brings the armed one back.
		Assert.Equal(4f, p.cm.movement.maxForwardSpeed);
		// BroadcastMessage with the slot boxed as object reaches SelectCurrentWeapon on every
		// component under the player.
		p.BroadcastMessage("SelectCurrentWeapon", (object)0);
		Run(0.5f);
		Assert.Equal(10f, p.cm.movement.maxForwardSpeed);
		// Standing still long enough plays an idle clip.
		Run(5.5f);
		// Six seconds standing still in total before idle is checked.
		Assert.True(anim.IsPlaying("idle"));
		Engine.SetButton("Crouch", true); Step(); Engine.SetButton("Crouch", false);
		Assert.True(tps.crouch);
		// Crouching shortens the controller to 0.9.
		Assert.Equal(0.9f, p.controller.height);
		Run(0.5f);
		Assert.False(anim.IsPlaying("idle"));
		// Half a second later the crouch state's weight is above 0.9 and the idle clip has
		// stopped.
		Assert.True(anim["crouch"].weight > 0.9f);
		// Under a low ceiling the player cannot stand up.
		Obj("Ceiling", new Vector3(0f, 1.7f, 0f)).AddComponent<BoxCollider>();
		// Toggling again: a unit box at 1.7 m spans 1.2 to 2.2, leaving no room for the 2 m
		// standing height, so crouch stays on.
		Engine.SetButton("Crouch", true); Step(); Engine.SetButton("Crouch", false);
		Assert.True(tps.crouch);
	}

	/// <summary>
	/// The first Fire1 press only raises the gun: aim turns on, the aim target is set, and all 30
	/// bullets remain.
	/// </summary>
	[Fact]
	public void FirstClickAimsSecondFiresAndSightsComeBack()
	{
		Player p = null; UniversalGun gun = null; TPSAnimation tps = null;
		Build(() =>
		{
			Level(); p = MakePlayer(Vector3.zero); tps = p.GetComponent<TPSAnimation>();
			gun = Gun(p, 1, 30, 2);
			gun.bullet = new GameObject[] { Engine.Prefab("Round") };
		});
		Step();
		Engine.SetButton("Fire1", true); Step(); Engine.SetButton("Fire1", false); Step();
		Assert.True(tps.aim);
		Assert.Equal(30, gun.bulletsLeft);
		Assert.True(CameraAimTargets.aimed);
		Engine.SetButton("Fire1", true);
		// Holding Fire1 for 1 s spends 8 to 11 of the 30 rounds and spawns the Round bullet
		// prefab.
		Run(1f);
		Engine.SetButton("Fire1", false);
		Assert.InRange(gun.bulletsLeft, 19, 22);
		Assert.NotNull(GameObject.Find("Round"));
		// Down the sights the view narrows; Fire2 leaves them, and the next aim goes back to them.
		TPSCamera.downSight = true;
		Run(0.5f);
		// Down the sights, the main camera's field of view settles between 29 and 35 degrees
		// within 0.5 s.
		Assert.InRange(p.tpsCam.cameraR.fieldOfView, 29f, 35f);
		Engine.SetButton("Fire2", true); Step(); Engine.SetButton("Fire2", false); Step();
		Assert.False(tps.aim);
		Assert.False(TPSCamera.downSight);
		// The second Fire2 press aims again, and downSight comes back on without being set.
		Engine.SetButton("Fire2", true); Step(); Engine.SetButton("Fire2", false); Step();
		Assert.True(tps.aim);
		Assert.True(TPSCamera.downSight);
	}

	/// <summary>
	/// The same round trip as the TPS test. Setting FPSCamera.downSight directly puts the arms in
	/// aim, and two Fire2 presses leave the sights and restore them.
	/// </summary>
	[Fact]
	public void FirstPersonFire2LeavesTheSightsAndBringsThemBack()
	{
		Player p = null;
		Build(() => { Level(); p = FirstPerson(); });
		Step();
		FPSCamera.downSight = true;
		Step();
		Assert.True(p.fpsAnim.aim);
		Engine.SetButton("Fire2", true); Step(); Engine.SetButton("Fire2", false); Step();
		Assert.False(p.fpsAnim.aim);
		Assert.False(FPSCamera.downSight);
		Engine.SetButton("Fire2", true); Step(); Engine.SetButton("Fire2", false); Step();
		Assert.True(p.fpsAnim.aim);
		Assert.True(FPSCamera.downSight);
	}

	/// <summary>
	/// Registers the clip on the Animation under its name and returns it in a one-element array,
	/// the shape the impact and death fields take.
	/// </summary>
	static AnimationClip[] Clips(Animation anim, string name, float length)
	{
		AnimationClip clip = new AnimationClip(name, length);
		anim.AddClip(clip, name);
		return new AnimationClip[] { clip };
	}

	/// <summary>
	/// The gun in slot 1 starts with 0 bullets and 2 clips, so the second Fire1 press brings a
	/// reload instead of a shot.
	/// </summary>
	[Fact]
	public void ReloadHitAndDeathAnimationsThenResetOnRespawn()
	{
		Player p = null; UniversalGun gun = null; TPSAnimation tps = null; Animation anim = null;
		Build(() =>
		{
			Level(); World(new Vector3(0f, 0f, 20f)); p = MakePlayer(Vector3.zero);
			tps = p.GetComponent<TPSAnimation>(); anim = p.GetComponent<Animation>();
			gun = Gun(p, 1, 0, 2);
			tps.tpsAnims[1].reloadAnim = new AnimationClip("reload", 2f);
			AnimalDamage d = tps.tpsDamage;
			d.impactFront = Clips(anim, "hitFront", 0.5f); d.impactBack = Clips(anim, "hitBack", 0.5f);
			d.impactLeft = Clips(anim, "hitLeft", 0.5f); d.impactRight = Clips(anim, "hitRight", 0.5f);
			d.deathFront = Clips(anim, "dieFront", 1.5f); d.deathBack = Clips(anim, "dieBack", 1.5f);
			d.deathLeft = Clips(anim, "dieLeft", 1.5f); d.deathRight = Clips(anim, "dieRight", 1.5f);
		});
		Step();
		// Aim, then fire with an empty gun: it reloads for 2 s, the body busy with "reload1".
		Engine.SetButton("Fire1", true); Step(); Engine.SetButton("Fire1", false); Step();
		// Held for two Steps after the aiming press.
		Engine.SetButton("Fire1", true); Step(); Step(); Engine.SetButton("Fire1", false);
		Run(0.5f);
		Assert.True(anim.IsPlaying("reload1"));
		Assert.True(TPSAnimation.busy);
		Run(2.1f);
		Assert.False(anim.IsPlaying("reload1"));
		// The reload refills the gun to 30 and spends one clip, 2 to 1.
		Assert.Equal(30, gun.bulletsLeft);
		Assert.Equal(1, gun.clips);
		// A hit from behind plays the back impact and takes control away until it ends.
		p.ApplyDamage(Hit(10f, DamageType.Bullet, Vector3.forward));
		Step();
		Assert.True(anim.IsPlaying("hitBack"));
		Assert.True(tps.cantControl);
		Run(0.6f);
		Assert.False(tps.cantControl);
		// A killing shot from the front plays the front death clip for its length before the ragdoll.
		p.ApplyDamage(Hit(200f, DamageType.Bullet, -Vector3.forward));
		Step();
		Assert.True(anim.IsPlaying("dieFront"));
		// deathTime is the front death clip's 1.5 s length.
		Assert.Equal(1.5f, p.deathTime);
		Assert.False(p.hidePlayer);
		// The player is hidden only after the death clip, 1.6 s on.
		Run(1.6f);
		Assert.True(p.hidePlayer);
		// 3.1 s later the respawn has cleared the control, impact and aim state.
		Run(3.1f);
		Assert.False(p.isDead);
		Assert.False(tps.cantControl);
		Assert.False(tps.tpsDamage.noRepeat);
		Assert.False(tps.aim);
	}

	/// <summary>
	/// Slot 1 is reloading. Selecting slot 0 must stop the slot-1 reload clip and clear reloading
	/// within 0.1 s.
	/// </summary>
	[Fact]
	public void ReloadCutShortBySlotChangeStopsItsOwnClip()
	{
		Player p = null; TPSAnimation tps = null; Animation anim = null;
		Build(() =>
		{
			Level(); p = MakePlayer(Vector3.zero); Gun(p, 0, 30, 2); Gun(p, 1, 0, 2);
			tps = p.GetComponent<TPSAnimation>(); anim = p.GetComponent<Animation>();
			tps.tpsAnims[1].reloadAnim = new AnimationClip("reload", 2f);
			tps.tpsAnims[0].changeWeaponAnim = null;
			tps.tpsAnims[0].setTimeForChange = true;
			// Impact clips without all four sides are switched off.
			tps.tpsDamage.impactFront = Clips(anim, "hitFront", 0.5f);
		});
		Step();
		// Only impactFront was given, so the impact array is empty once the game starts.
		Assert.Empty(tps.tpsDamage.impactFront);
		// Reloading takes the reload time as its argument, here 2 s.
		p.SendMessage("Reloading", 2f);
		Step();
		Assert.True(anim.IsPlaying("reload1"));
		p.BroadcastMessage("SelectCurrentWeapon", (object)0);
		Run(0.1f);
		Assert.False(tps.reloading);
		Assert.False(anim.IsPlaying("reload1"));
	}

	/// <summary>
	/// The first-person rig: full stick covers 4 to 5.5 m in half a second, shift 2 to 2.8 m, and
	/// crouching 3.5 to 4.2 m with the camera lowered to between 0.5 and 0.6 m.
	/// </summary>
	[Fact]
	public void FirstPersonPlayerMovesJumpsAndCrouches()
	{
		Player p = null;
		Build(() => { Level(); p = FirstPerson(); });
		FPSAnimation fps = p.fpsAnim;
		Step();
		Engine.SetAxis("Vertical", 1f);
		Run(0.5f);
		Assert.InRange(p.transform.position.z, 4f, 5.5f);
		// Shift walks at walkMultiplier, crouching moves at crouchMultiplier.
		float z = p.transform.position.z;
		Engine.SetKey("left shift", true);
		Run(0.5f);
		Assert.InRange(p.transform.position.z - z, 2f, 2.8f);
		Engine.SetKey("left shift", false);
		Engine.SetButton("Crouch", true); Step(); Engine.SetButton("Crouch", false);
		Assert.True(fps.crouch);
		Assert.Equal(0.9f, p.controller.height);
		z = p.transform.position.z;
		Run(0.5f);
		Assert.InRange(p.transform.position.z - z, 3.5f, 4.2f);
		Assert.InRange(p.camTransform.localPosition.y, 0.5f, 0.6f);
		Engine.SetAxis("Vertical", 0f);
		// With the stick released, a second Crouch press stands the player back up to height 2.
		Engine.SetButton("Crouch", true); Step(); Engine.SetButton("Crouch", false);
		Assert.False(fps.crouch);
		Assert.Equal(2f, p.controller.height);
		// A jump leaves the ground and lands.
		float ground = p.transform.position.y;
		Engine.SetButton("Jump", true); Step(); Engine.SetButton("Jump", false);
		Run(0.2f);
		Assert.True(p.transform.position.y > ground + 0.3f);
		Assert.True(fps.fpsJumping.jump);
		Run(1f);
		// Back at the starting height within 1.2 s, and the full 100 health shows the jump caused
		// no fall damage.
		Assert.Equal(ground, p.transform.position.y, 2);
		Assert.False(fps.fpsJumping.jump);
		Assert.Equal(100f, p.playerHealth.hitPoints);
		// A reload keeps the arms busy for its time.
		p.SendMessage("Reloading", 0.5f);
		// 0.4 s into a 0.5 s reload the arms are busy; 0.2 s later they are free.
		Run(0.4f);
		Assert.True(FPSAnimation.busy);
		Run(0.2f);
		Assert.False(FPSAnimation.busy);
	}

	/// <summary>
	/// A conversationInterval of 1 s lets the player open the chat within 1.2 s. The Friend-tagged
	/// mate, whose eye child is also tagged Friend, answers on its own AudioSource, and its radio
	/// clip plays as a one-shot on the player's.
	/// </summary>
	[Fact]
	public void FriendNearbyAnswersTheChatAndItsRadioPlaysOnThePlayer()
	{
		Player p = null; FriendlyAI mate = null;
		Build(() =>
		{
			Level(); p = MakePlayer(Vector3.zero);
			PlayerSpeech speech = p.GetComponent<PlayerSpeech>();
			speech.conversationSound = new AudioClip[] { Sound("how are you") };
			speech.conversationInterval = 1f;
			GameObject go = Obj("Mate", new Vector3(1f, 0f, 2f));
			go.tag = "Friend";
			// Centre one metre up, as in MakePlayer.
			go.AddComponent<CharacterController>().center = Vector3.up;
			go.AddComponent<CharacterMotor>();
			go.AddComponent<AudioSource>();
			go.AddComponent<Animation>();
			go.AddComponent<LegAnimator>();
			go.AddComponent<CharacterDamage>();
			go.AddComponent<AIAnimation>();
			// The eye at 1.5 m is the mate's lookFrom point.
			Obj("Eye", new Vector3(1f, 1.5f, 2f), go).tag = "Friend";
			mate = Add<FriendlyAI>(go, f => { f.lookFrom = go.transform.Find("Eye"); f.conversationSound = new AudioClip[] { Sound("fine") }; f.conversationTransmit = new AudioClip[] { Sound("radio") }; });
		});
		Run(1.2f);
		Assert.Equal("how are you", p.au.clip.name);
		Run(1f);
		Assert.Equal("fine", mate.GetComponent<AudioSource>().clip.name);
		Assert.Contains(p.au.oneShots, a => a.name == "radio");
	}
}

/// <summary>
/// Keeps the transform passed to SetEnemy in a public field, so the aiming test can read which
/// enemy the friend was sent after.
/// </summary>
public class OrderTaker : MonoBehaviour
{
	public Transform enemy;
	public void SetEnemy(Transform target) { enemy = target; }
}

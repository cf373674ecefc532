/*
 * Exercises the game's guns, bullets, damage receivers, pickups and aiming scripts by building a
 * small scene inside Build, advancing time with Step and Run, and then checking component state.
 * Shared helpers make a camera-backed level, a bullet prefab, guns held by soldiers or by the
 * player, trigger pickups, and boxes whose tag names their surface, so each test only adds what it
 * checks. Firing goes through Finger, which broadcasts Fire every frame while held. Ear records
 * the messages the game sends to shooters and targets as strings, in order. Assertions on
 * GameStatus counters expect them to start from zero in each test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests : GameTest
{
	// Hears what the game sends a shooter or a target.
	public class Ear : MonoBehaviour
	{
		/// <summary>
		/// Entries are appended in arrival order, so tests can compare whole sequences as well as
		/// single messages.
		/// </summary>
		public List<string> heard = new List<string>();
		public void GunIsEmpty() { heard.Add("GunIsEmpty"); }
		/// <summary>
		/// The reload time is formatted into the text, so a 2-second reload is recorded as
		/// Reloading 2.
		/// </summary>
		public void Reloading(float t) { heard.Add("Reloading " + t); }
		public void DamageEnemy(Transform t) { heard.Add("DamageEnemy " + t.name); }
		/// <summary>
		/// Only the damage amount is kept: a 20-point hit records PlayDamageAnim 20.
		/// </summary>
		public void PlayDamageAnim(DamageInfo d) { heard.Add("PlayDamageAnim " + d.damage); }
		public void SetEnemy(Transform t) { heard.Add("SetEnemy " + t.name); }
		public void Disable() { heard.Add("Disable"); }
		public void RemoveEnemy(GameObject go) { heard.Add("RemoveEnemy " + go.name); }
		/// <summary>
		/// Danger is recorded only the first time it arrives, so repeated calls still leave a
		/// single entry.
		/// </summary>
		public void Danger() { if (!heard.Contains("Danger")) heard.Add("Danger"); }
		public void GetHealth() { heard.Add("GetHealth"); }
	}

	// A level seen by a main camera at (0, 2, -10) looking along +z.
	static LevelStatus Scene()
	{
		GameObject cam = Obj("Main Camera", new Vector3(0f, 2f, -10f));
		// The MainCamera tag is what lets Camera.main find this camera.
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return Level();
	}

	static GameObject BulletPrefab()
	{
		GameObject b = Engine.Prefab("Bullet");
		// The cached transform is set to the prefab's own transform. The 20 damage is the figure
		// the tests subtract, as in 100 hit points falling to 80 after one hit.
		Add<UniversalBullet>(b, u => { u.thisTransform = b.transform; u.damage = 20f; u.speed = 100f; });
		return b;
	}

	// A soldier (no player) holding a gun that fires the bullet prefab forward (+z).
	static UniversalGun Gun(GameObject holder, GameObject bullet, System.Action<UniversalGun> setup = null)
	{
		// The gun sits one unit above its holder and is parented to it. This lets
		// GetComponentInChildren on the holder find it, lets a Fire broadcast from the holder
		// reach it, and makes it turn when the holder turns.
		GameObject g = Obj("Gun", holder.transform.position + Vector3.up, holder);
		g.AddComponent<AudioSource>();
		// Setup runs after the defaults of 30 rounds, one bullet prefab and the holder as owner,
		// so a test can override any of them, including the bullet array.
		return Add<UniversalGun>(g, u => { u.bullet = new GameObject[] { bullet }; u.bulletsLeft = 30; u.fromWhom = holder.transform; if (setup != null) setup(u); });
	}

	// A gun in the player's weapon selector, owned as slot `slot`.
	static UniversalGun PlayerGun(Player p, int slot, System.Action<UniversalGun> setup = null)
	{
		// The gun hangs under the player's PlayerWeapons object, which becomes the holder passed
		// to Gun.
		GameObject holder = p.GetComponentInChildren<PlayerWeapons>().gameObject;
		UniversalGun gun = Gun(holder, BulletPrefab(), setup);
		gun.name = "Gun" + slot;
		// Gun set the owner to the PlayerWeapons object, so it is replaced with the player root.
		// Damage is then blamed on the player itself.
		gun.fromWhom = p.transform;
		gun.sightTarget = gun.transform;
		// Primary and secondary index are both set to the slot, so either selection path points at
		// this gun.
		Add<SwitchWeapons>(gun.gameObject, w => { w.primaryWeapon = gun.gameObject; w.primaryIndex = w.secondaryIndex = slot; });
		p.weapons[slot].weapon = gun;
		p.weapons[slot].hasWeapon = true;
		// Each call makes its own slot current, so the last PlayerGun call decides the selected
		// weapon. Making slot 2 and then slot 0 leaves slot 0 current.
		p.currentWeapon = slot;
		return gun;
	}

	/// <summary>
	/// The button is down for exactly one frame, so each Press is a single press, not a held
	/// button.
	/// </summary>
	static void Press(string button) { Engine.SetButton(button, true); Step(); Engine.SetButton(button, false); }

	// The HUD line where Player.InfoText shows its messages.
	static GUIText Info(Player p)
	{
		GameObject go = Obj("Info", Vector3.zero);
		go.AddComponent<GUIText>();
		go.AddComponent<TimedFadeText>();
		// The GUIText is both returned and wired in as the player's info line, so tests read
		// info.text for the latest message.
		return p.playerGUI.infoTextGUI = go.GetComponent<GUIText>();
	}

	static void Hit(Component target, float damage, Transform from, DamageType type = DamageType.Bullet)
	{
		// The damage goes out as an ApplyDamage message, so every component on the target with
		// that method receives it. The source transform may be null for hits with no shooter.
		target.SendMessage("ApplyDamage", new DamageInfo(damage, Vector3.forward, type, false, from));
	}

	static Pickup Item(string name, PickupType type, int index, int amount, float x, System.Action<Pickup> setup = null)
	{
		// Pickups sit at y 1, z 5, and WalkTo places the player at the same x and z, so walking to
		// an item's x puts the player inside its trigger.
		GameObject go = Obj(name, new Vector3(x, 1f, 5f));
		go.AddComponent<BoxCollider>().isTrigger = true;
		// Setting the minimum and maximum to the same value fixes the amount given, so results can
		// be compared exactly.
		return Add<Pickup>(go, k => { k.pickupType = type; k.index = index; k.amountMin = k.amountMax = amount; k.deleteAfterUse = true; if (setup != null) setup(k); });
	}

	/// <summary>
	/// The player is moved directly, with no walking, and 0.1 s of time lets the trigger contact
	/// register.
	/// </summary>
	static void WalkTo(Player p, float x) { p.transform.position = new Vector3(x, 0f, 5f); Run(0.1f); }

	/// <summary>
	/// FindObjectsOfType skips inactive objects, so a bullet that is only switched off drops out of
	/// the count just as a destroyed one does.
	/// </summary>
	static int Count<T>() where T : Object { return Object.FindObjectsOfType(typeof(T)).Length; }

	// Holds the trigger as the game's callers do: "Fire" broadcast from the shooter's Update each frame.
	public class Finger : MonoBehaviour
	{
		public bool hold;
		/// <summary>
		/// BroadcastMessage reaches the shooter and all of its children, so a gun parented under
		/// the shooter gets Fire once per frame.
		/// </summary>
		void Update() { if (hold) BroadcastMessage("Fire"); }
	}

	static void Hold(GameObject shooter, float seconds)
	{
		// An existing Finger is reused, so repeated holds never stack two broadcasters on one
		// shooter.
		Finger f = shooter.GetComponent<Finger>() ?? shooter.AddComponent<Finger>();
		// After release, one more frame runs with hold false, so the gun sees the trigger come up
		// before the next hold starts.
		f.hold = true; Run(seconds); f.hold = false; Step();
	}

	[Fact]
	public void BurstFiresThreeShotsPerHoldAutoFiresAtFireRate()
	{
		GameObject soldier = null; UniversalGun gun = null; Ear ear = null; GameObject bullet = BulletPrefab();
		Build(() =>
		{
			Scene();
			soldier = Obj("Soldier", Vector3.zero);
			ear = Add<Ear>(soldier);
			// The far-shot sound gives the AudioSource one one-shot per shot fired, which is how
			// the shot count is checked next to the ammo count.
			gun = Gun(soldier, bullet, u => { u.burstMode = BurstMode.Burst; u.bullet = new GameObject[] { bullet, null }; u.shotFarSound = new AudioClip("bang", 0.5f); });
		});
		Step();
		// In Burst mode one second of holding spends exactly three rounds (30 to 27), and each
		// shot leaves a live bullet.
		Hold(soldier, 1f);
		Assert.Equal(27, gun.bulletsLeft);
		Assert.Equal(3, Count<UniversalBullet>());
		Assert.Contains("GunIsEmpty", ear.heard);
		Assert.Equal(3, gun.GetComponent<AudioSource>().oneShots.Count);
		// The extra frame separates the burst hold from the Auto hold, so the mode change applies
		// to a fresh trigger pull.
		Step();
		gun.burstMode = BurstMode.Auto;
		Hold(soldier, 1f);
		// The range 16 to 18 rounds left allows about ten Auto shots in one second, give or take
		// one for frame timing.
		Assert.InRange(gun.bulletsLeft, 27 - 11, 27 - 9);
	}

	[Fact]
	public void EmptyGunReloadsFromClipsThenReportsEmpty()
	{
		Player p = null; UniversalGun gun = null; Ear ear = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(Vector3.zero);
			ear = Add<Ear>(p.gameObject);
			gun = PlayerGun(p, 0, u => { u.bulletsLeft = 0; u.clips = 1; });
		});
		Step();
		// With zero rounds and one clip, pulling the trigger starts a reload instead of a shot,
		// and it reports a reload time of 2 s.
		Hold(p.gameObject, 0.1f);
		Assert.Contains("Reloading 2", ear.heard);
		// At 1.5 s into the 2-second reload the magazine is still empty. By 2.1 s it is full and
		// the only clip has been used.
		Run(1.5f);
		Assert.Equal(0, gun.bulletsLeft);
		Run(0.6f);
		Assert.Equal(30, gun.bulletsLeft);
		Assert.Equal(0, gun.clips);
		gun.bulletsLeft = 0;
		// With no rounds and no clips left there is nothing to reload from, so the trigger only
		// reports GunIsEmpty.
		Hold(p.gameObject, 0.1f);
		Assert.Contains("GunIsEmpty", ear.heard);
	}

	[Fact]
	public void ReloadButtonRefillsButNotWhileTheBodyIsBusy()
	{
		Player p = null; UniversalGun gun = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(Vector3.zero);
			gun = PlayerGun(p, 0, u => { u.bulletsLeft = 10; u.clips = 3; u.reloadTime = 1f; });
		});
		p.tpsAnim.tpsAnims[0].setTimeForChange = true;
		// A weapon change now takes 1 s of body animation for slot 0.
		p.tpsAnim.tpsAnims[0].timeForChangeWeapon = 1f;
		Step();
		// Reselecting the current weapon starts that 1-second change. The first Reload press falls
		// inside it, so the clip count stays at 3.
		p.BroadcastMessage("SelectCurrentWeapon", p.currentWeapon);
		Press("Reload");
		Run(1.5f);
		Assert.Equal(3, gun.clips);
		// Once the change is over the press is accepted. A 1 s reload time fits inside 1.5 s, and
		// the refill takes one clip (3 to 2) and tops the magazine up to 30.
		Press("Reload");
		Run(1.5f);
		Assert.Equal(30, gun.bulletsLeft);
		Assert.Equal(2, gun.clips);
	}

	[Fact]
	public void LaserSightTogglesFlashlightScopeOnlyDownTheSightAiLightInTheDark()
	{
		Player p = null; UniversalGun gun = null, aiGun = null; Light light = null; Camera scope = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(Vector3.zero);
			gun = PlayerGun(p, 0, u => { u.scopeTexture = new Texture(); });
			light = gun.gameObject.AddComponent<Light>();
			scope = Obj("Scope", Vector3.zero, gun.gameObject).AddComponent<Camera>();
			gun.flashlight = light; gun.scopeCamera = scope;
			// This soldier's gun has no player owner and has its own lamp, so it tests the AI
			// lighting rule apart from the player's toggle.
			aiGun = Gun(Obj("Soldier", new Vector3(5f, 0f, 0f)), BulletPrefab(), u => u.flashlight = Obj("Lamp", Vector3.zero).AddComponent<Light>());
		});
		Step();
		// Each LaserSight press toggles the player's flashlight flag and the gun's Light together.
		// Two presses return both to off.
		Press("LaserSight");
		Assert.True(p.flashlight && light.enabled);
		Press("LaserSight");
		Assert.False(p.flashlight || light.enabled);
		Assert.False(scope.enabled);
		Assert.False(gun.inScope);
		// The scope camera and inScope follow TPSCamera.downSight, which is read on the next
		// frame.
		TPSCamera.downSight = true;
		Step();
		Assert.True(scope.enabled);
		Assert.True(gun.inScope);
		// The AI lamp follows the scene's ambient light: it is off under white ambient light and
		// on under black.
		RenderSettings.ambientLight = Color.white;
		Step();
		Assert.False(aiGun.flashlight.enabled);
		RenderSettings.ambientLight = Color.black;
		Step();
		Assert.True(aiGun.flashlight.enabled);
	}

	/// <summary>
	/// The tag names the surface the bullet code reacts to, such as Water, Glass, Metal, Concrete
	/// or Enemy. The collider takes the object's scale.
	/// </summary>
	static GameObject Box(string name, string tag, Vector3 pos, Vector3 scale)
	{
		GameObject go = Obj(name, pos);
		go.tag = tag;
		go.transform.localScale = scale;
		go.AddComponent<BoxCollider>();
		return go;
	}

	static CharacterDamage Npc(string name, Vector3 pos, float hp = 100f)
	{
		// Regeneration is off, so hit points change only through damage and can be compared
		// exactly.
		return Add<CharacterDamage>(Box(name, "Enemy", pos, new Vector3(1f, 2f, 1f)), c => { c.maximumHitPoints = c.hitPoints = hp; c.regenerateHealth = false; });
	}

	[Fact]
	public void BulletPassesWaterAndHurtsTheEnemyItHits()
	{
		GameObject soldier = null; CharacterDamage enemy = null; Ear ear = null;
		GameObject bullet = BulletPrefab();
		UniversalBullet ub = bullet.GetComponent<UniversalBullet>();
		ub.bulletWaterImpact = new GameObject[] { Engine.Prefab("Splash") };
		ub.bulletFleshImpact = new GameObject[] { Engine.Prefab("Blood") };
		Build(() =>
		{
			Scene();
			soldier = Obj("Soldier", Vector3.zero);
			Gun(soldier, bullet, u => u.burstMode = BurstMode.Single);
			// The pond is a thin wall at z 5 crossing the line of fire from the gun at (0, 1, 0).
			// The bullet splashes through it and goes on to the enemy at z 10.
			Box("Pond", "Water", new Vector3(0f, 1f, 5f), new Vector3(4f, 4f, 0.2f));
			enemy = Npc("Enemy", new Vector3(0f, 1f, 10f));
			ear = Add<Ear>(enemy.gameObject);
		});
		Step();
		Hold(soldier, 0.1f);
		// At speed 100 the 10-unit trip takes about 0.1 s, so 0.3 s lets the bullet hit, deal its
		// 20 damage and leave no live bullet behind.
		Run(0.3f);
		Assert.Equal(80f, enemy.hitPoints);
		Assert.Contains("DamageEnemy Soldier", ear.heard);
		Assert.NotNull(GameObject.Find("Splash"));
		Assert.NotNull(GameObject.Find("Blood"));
		Assert.Equal(0, Count<UniversalBullet>());
	}

	[Fact]
	public void EachBulletMarksWaterAndGlassOnce()
	{
		GameObject soldier = null, pane = null;
		GameObject bullet = BulletPrefab();
		UniversalBullet ub = bullet.GetComponent<UniversalBullet>();
		ub.bulletWaterImpact = new GameObject[] { Engine.Prefab("Splash") };
		ub.bulletGlassHole = new GameObject[] { Engine.Prefab("Hole") };
		Build(() =>
		{
			Scene();
			soldier = Obj("Soldier", Vector3.zero);
			// Zero inaccuracy keeps both shots on the same line, through the pond and into the
			// pane.
			Gun(soldier, bullet, u => { u.burstMode = BurstMode.Single; u.baseInaccuracy = u.maximumInaccuracy = 0f; });
			Box("Pond", "Water", new Vector3(0f, 1f, 5f), new Vector3(4f, 4f, 0.2f));
			pane = Box("Pane", "Glass", new Vector3(0f, 1f, 10f), new Vector3(4f, 4f, 0.2f));
		});
		Step();
		Hold(soldier, 0.1f);
		Run(0.3f);
		Hold(soldier, 0.1f);
		Run(0.5f);
		Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Splash"));
		// Each glass hole is parented under the pane it marks, so its child count equals the
		// number of shots, with one hole per bullet.
		Assert.Equal(2, pane.transform.childCount);
	}

	[Fact]
	public void MetalAt60DegreesRicochetsAboutHalfTheShotsAtHalfDamage()
	{
		GameObject soldier = null, wall = null; CharacterDamage catcher = null;
		GameObject bullet = BulletPrefab();
		bullet.GetComponent<UniversalBullet>().bulletMetalHole = new GameObject[] { Engine.Prefab("Hole") };
		Build(() =>
		{
			Scene();
			soldier = Obj("Soldier", Vector3.zero);
			Gun(soldier, bullet, u => { u.baseInaccuracy = u.maximumInaccuracy = 0f; u.fireRate = 0.2f; });
			// Turning the soldier 60 degrees points the barrel along (0.866, 0, 0.5). Shots strike
			// the metal wall at z 5 near x 8.66, at 60 degrees from its normal.
			soldier.transform.rotation = Quaternion.Euler(0f, 60f, 0f);
			wall = Box("Wall", "Metal", new Vector3(0f, 1f, 5f), new Vector3(30f, 4f, 0.2f));
			// A shot that bounces travels along (0.866, 0, -0.5) and reaches x 20 near z -1.55.
			// The catcher, stretched to span z -10 to 4, sits in that path. Its 1000 hit points
			// outlast every bounce.
			catcher = Npc("Catcher", new Vector3(20f, 1f, -3f), 1000f);
			catcher.transform.localScale = new Vector3(1f, 4f, 14f);
		});
		Step();
		// At a 0.2 s fire rate, two seconds of holding gives about ten shots.
		Hold(soldier, 2f);
		Run(1f);
		int shots = 30 - soldier.GetComponentInChildren<UniversalGun>().bulletsLeft;
		Assert.Equal(shots, wall.transform.childCount);
		float lost = 1000f - catcher.hitPoints;
		// Every shot leaves a hole in the wall. Each bounce deals 10, half of the bullet's 20, so
		// the total loss is a multiple of 10. The count of bounces must lie between 2 and shots
		// minus 2, neither none nor all.
		Assert.Equal(0f, lost % 10f);
		Assert.InRange(lost / 10f, 2, shots - 2);
	}

	[Fact]
	public void ReusedBulletHitsAtFullDamageAfterARicochet()
	{
		CharacterDamage target = null;
		GameObject bullet = BulletPrefab();
		Build(() =>
		{
			Scene();
			Box("Wall", "Metal", new Vector3(0f, 1f, 5f), new Vector3(30f, 4f, 0.2f));
			target = Npc("Target", new Vector3(-10f, 1f, 20f));
		});
		Step();
		// At 60 degrees to metal about half the shots bounce off: the first that does is taken back
		// from the pool and shot again, behind the wall, at the target.
		GameObject b = null;
		for (int i = 0; i < 20 && b == null; i++)
		{
			b = Spawner.Spawn(bullet, new Vector3(0f, 1f, 0f), Quaternion.Euler(0f, 60f, 0f));
			Run(0.2f);
		}
		// Switching the bullet off and on again models reuse from a pool. It is then put 5 units
		// in front of the target, facing +z, so the next contact is a direct hit. A result of 100
		// to 80 shows the full 20 damage, with no halving carried over from its ricochet.
		b.SetActive(false);
		b.transform.position = new Vector3(-10f, 1f, 15f);
		b.transform.rotation = Quaternion.identity;
		b.SetActive(true);
		Run(0.2f);
		Assert.Equal(80f, target.hitPoints);
	}

	[Fact]
	public void RocketBlastsOnImpactButNotWithinSafeDistance()
	{
		GameObject shooter = null, rocket = Engine.Prefab("Rocket"), blast = Engine.Prefab("Blast");
		rocket.AddComponent<Rigidbody>().useGravity = false;
		rocket.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
		// A safe distance of 5 means a rocket only explodes when its impact point is at least 5
		// units from where it started.
		Add<UniversalBullet>(rocket, u => { u.thisTransform = rocket.transform; u.thisRigidbody = rocket.GetComponent<Rigidbody>(); u.thisCollider = rocket.GetComponent<Collider>(); u.explosion = blast; u.safeDistance = 5f; u.safeTime = 1f; });
		Build(() =>
		{
			Scene();
			shooter = Obj("Shooter", Vector3.zero);
			Box("Near", "Concrete", new Vector3(0f, 1f, 3f), new Vector3(2f, 2f, 0.2f));
			Box("Far", "Concrete", new Vector3(5f, 1f, 10f), new Vector3(2f, 2f, 0.2f));
		});
		Step();
		// Both rockets start at z 0.5. The one at x 0 meets the Near box after 2.5 units, inside
		// the safe distance. The one at x 5 meets the Far box after 9.5 units and explodes near x
		// 5.
		foreach (float x in new[] { 0f, 5f })
		{
			GameObject r = Spawner.Spawn(rocket, new Vector3(x, 1f, 0.5f), Quaternion.identity);
			r.GetComponent<Rigidbody>().velocity = Vector3.forward * 30f;
			r.SendMessage("FromWhom", shooter.transform);
		}
		// At 30 units per second, 0.5 s covers 15 units, enough for both rockets to reach their
		// boxes.
		Run(0.5f);
		GameObject[] blasts = System.Array.FindAll(Object.FindObjectsOfType<Transform>(), t => t.name == "Blast").Select(t => t.gameObject).ToArray();
		Assert.Single(blasts);
		Assert.InRange(blasts[0].transform.position.x, 4f, 6f);
		Assert.Equal(1, Count<UniversalBullet>());
		// The rocket that hit inside the safe distance stays without a blast and is gone by 1.5 s,
		// past its 1 s safe time.
		Run(1f);
		Assert.Equal(0, Count<UniversalBullet>());
	}

	/// <summary>
	/// The angle is in degrees between the transform's forward axis and the direction to the point.
	/// Zero means facing it straight on.
	/// </summary>
	static float AngleTo(Transform from, Vector3 to) { return Vector3.Angle(from.forward, to - from.position); }

	[Fact]
	public void TurretFollowsThePlayerOffscreenAimJittersEyeSnapsWhileSeen()
	{
		Player p = null; Transform turret = null, barrel = null, sniper = null, eye = null, snap = null, decal = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(Vector3.zero);
			turret = Obj("Turret", new Vector3(0f, 1f, 20f)).transform;
			turret.rotation = Quaternion.Euler(0f, 180f, 0f);
			Add<AimWeapons>(turret.gameObject, a => { a.targetType = Target.EnemyWeapon; a.customTargetSettings.customTarget = p.transform; });
			sniper = Obj("Sniper", new Vector3(3f, 1f, 15f)).transform;
			sniper.gameObject.AddComponent<MeshRenderer>();
			barrel = Obj("Barrel", sniper.position, sniper.gameObject).transform;
			// The sniper has a renderer, so it can be seen or off screen. Its barrel aims at the
			// player with 10 degrees of inaccuracy.
			Add<AimOffscreen>(sniper.gameObject, a => { a.aimObject = barrel; a.target = p.transform; a.inaccuracy = 10f; });
			eye = Obj("Eye", new Vector3(5f, 1f, 10f), Obj("Head", new Vector3(5f, 1f, 10f))).transform;
			snap = Obj("Snap", new Vector3(0f, 3f, 10f)).transform;
			decal = Obj("Decal", new Vector3(-2f, 1f, 10f)).transform;
			decal.gameObject.AddComponent<MeshRenderer>();
			// The decal's renderer decides whether the eye is held at the snap point or allowed to
			// return.
			Add<LookFromSnap>(decal.gameObject, l => { l.lookFromTransform = eye; l.snapToTransform = snap; });
		});
		// After one second the turret faces the player and the eye is snapped onto Snap. The
		// sniper's barrel stays at rest while the sniper is seen.
		Run(1f);
		Assert.InRange(AngleTo(turret, p.transform.position), 0f, 2f);
		Assert.Equal(snap.position, eye.position);
		Assert.Equal(Quaternion.identity, barrel.localRotation);
		p.transform.position = new Vector3(30f, 0f, 20f);
		// Both renderers move to z -30, so the barrel starts aiming and the eye is released.
		sniper.position = decal.position = new Vector3(0f, 1f, -30f);
		Run(2f);
		Assert.InRange(Vector3.Angle(turret.forward, -Vector3.forward), 0f, 2f);
		// The lower bound of 0.01 degrees shows that the aim is jittered, never dead on, and the
		// upper bound of 3 degrees keeps it near the player.
		Assert.InRange(AngleTo(barrel, p.transform.position), 0.01f, 3f);
		// Once the decal is moved away, the eye ends within 0.1 of its own starting point (5, 1,
		// 10), not at Snap.
		Assert.InRange(Vector3.Distance(eye.position, new Vector3(5f, 1f, 10f)), 0f, 0.1f);
		// Moving the sniper next to the player resets the barrel to its rest rotation within a
		// single frame.
		sniper.position = p.transform.position + new Vector3(0f, 1f, 10f);
		Step();
		Assert.Equal(Quaternion.identity, barrel.localRotation);
	}

	[Fact]
	public void SelectWeaponShowsOneGunHidesTheRestAndTellsTheBody()
	{
		GameObject soldier = null, rifle = null, pistol = null, knife = null; AIWeapons ai = null; ArmIK ik = null; CharacterDamage cd = null;
		Build(() =>
		{
			soldier = Obj("Soldier", Vector3.zero);
			cd = Add<CharacterDamage>(soldier);
			ik = Add<ArmIK>(soldier);
			rifle = Gun(soldier, BulletPrefab()).gameObject;
			pistol = Gun(soldier, BulletPrefab(), u => u.leftArmPos = Obj("Grip", Vector3.zero, soldier).transform).gameObject;
			knife = Obj("Knife", Vector3.zero, soldier);
			// Selecting on start shows the first weapon and hides the others. universalWeapons
			// holds each weapon's UniversalGun, with null for the knife, which has none.
			ai = Add<AIWeapons>(soldier, a => { a.weapons = new[] { rifle, pistol, knife }; a.selectWeaponOnStart = true; });
		});
		Step();
		Assert.True(rifle.activeSelf && !pistol.activeSelf && !knife.activeSelf);
		Assert.Equal(new[] { rifle.GetComponent<UniversalGun>(), pistol.GetComponent<UniversalGun>(), null }, ai.universalWeapons);
		int one = 1, two = 2;
		soldier.SendMessage("SelectWeapon", one);
		Assert.True(!rifle.activeSelf && pistol.activeSelf);
		// The pistol's leftArmPos Grip becomes the arm IK aim point, and CharacterDamage records
		// the selected index.
		Assert.Equal("Grip", ik.arms[0].aimWeapon.name);
		Assert.Equal(1, cd.weaponIndex);
		soldier.SendMessage("SelectWeapon", two);
		Assert.True(knife.activeSelf && !pistol.activeSelf);
		// The knife has no gun, so selecting it leaves the IK aim point at the pistol's Grip.
		Assert.Equal("Grip", ik.arms[0].aimWeapon.name);
		Assert.Equal(2, cd.weaponIndex);
	}

	[Fact]
	public void WolfBiteHurtsThePlayerOncePerStrikeThenCoolsDown()
	{
		Player p = null; AnimalAI wolf = null; mp jaw = null; GameObject bite = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(Vector3.zero);
			GameObject w = Obj("Wolf", new Vector3(0f, 0f, 5f));
			GameObject body = Obj("Body", w.transform.position, w);
			body.AddComponent<BoxCollider>();
			// The AI is switched off, so only the bite code changes the strike flag.
			wolf = Add<AnimalAI>(w, a => { a.enabled = false; a.lookFrom = body.transform; a.strike = true; });
			bite = Obj("Jaw", new Vector3(0f, 1f, 5f), w);
			bite.AddComponent<SphereCollider>().isTrigger = true;
			bite.AddComponent<AudioSource>();
			// A layer mask of -1 has every bit set, so the jaw can damage objects on any layer.
			jaw = Add<mp>(bite, m => { m.damage = 10f; m.damageLayers = -1; m.fromWhom = w.transform; m.sounds = new[] { new AudioClip("growl", 1f) }; });
		});
		Step();
		bite.transform.position = new Vector3(0f, 1f, 0f);
		// The first contact while striking takes 10 from 100, clears strike, plays a growl and
		// does not infect.
		Run(0.1f);
		Assert.Equal(90f, p.playerHealth.hitPoints);
		Assert.False(wolf.strike);
		Assert.True(bite.GetComponent<AudioSource>().isPlaying);
		Assert.False(p.playerHealth.infected);
		bite.transform.position = new Vector3(0f, 1f, 5f);
		Step();
		wolf.strike = true;
		bite.transform.position = new Vector3(0f, 1f, 0f);
		// Strike is set again after only one frame apart, yet this contact deals no damage: the
		// bite is still cooling down.
		Run(0.1f);
		Assert.Equal(90f, p.playerHealth.hitPoints);
		bite.transform.position = new Vector3(0f, 1f, 5f);
		Run(1.3f);
		jaw.infectionProbability = 1f;
		bite.transform.position = new Vector3(0f, 1f, 0f);
		// After 1.3 s apart the bite lands again, taking about 10 more. With infection probability
		// 1 it always infects.
		Run(0.1f);
		Assert.InRange(p.playerHealth.hitPoints, 79f, 80f);
		Assert.True(p.playerHealth.infected);
	}

	[Fact]
	public void NpcLosesHealthBlamesTheShooterAndDrownsUnderWater()
	{
		Player p = null; CharacterDamage npc = null, crate = null; Ear ear = null; UnderwaterEffects water = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(new Vector3(0f, 0f, -10f));
			// The water starts at y -10, well below everyone, so nothing is underwater until the
			// level is raised.
			water = Add<UnderwaterEffects>(Obj("Water", Vector3.zero), u => u.waterLevel = -10f);
			crate = Npc("Crate", new Vector3(5f, 1f, 0f));
			GameObject go = Obj("Npc", Vector3.zero);
			go.AddComponent<CharacterController>();
			go.AddComponent<AudioSource>();
			ear = Add<Ear>(go);
			npc = Add<CharacterDamage>(go, c => { c.painLittle = new AudioClip("ouch", 1f); c.gaspLittle = c.gaspBig = new AudioClip("gasp", 1f); c.maxUnderwaterTime = 1f; c.underwaterDamageSpeed = 40f; });
		});
		Step();
		Hit(npc, 20f, p.transform);
		Assert.Equal(80f, npc.hitPoints);
		// The shooter is reported before the damage animation is played. PlayerRoot is the
		// player's object name.
		Assert.Equal(new[] { "DamageEnemy PlayerRoot", "PlayDamageAnim 20" }, ear.heard);
		Assert.Equal("ouch", npc.GetComponent<AudioSource>().oneShots[0].name);
		// Raising the water to y 5 puts both the NPC at y 0 and the crate at y 1 under it.
		water.waterLevel = 5f;
		Run(1f);
		// During the first second, within maxUnderwaterTime, health rises from 80 to between 81
		// and 83.
		Assert.InRange(npc.hitPoints, 81f, 83f);
		Assert.True(crate.underWater);
		Run(1f);
		Assert.Contains("Danger", ear.heard);
		Assert.Equal("gasp", npc.GetComponent<AudioSource>().oneShots[1].name);
		// Past the one-second limit the NPC gasps, signals Danger once and loses about 40 per
		// second, landing between 30 and 60.
		Assert.InRange(npc.hitPoints, 30f, 60f);
		Run(1.5f);
		// Drowning destroys the NPC within another 1.5 s and counts it as one kill.
		Assert.True(npc == null);
		Assert.Equal(1, GameStatus.enemiesKilled);
	}

	[Fact]
	public void KillCountsOnceScoresDropsARagdollAndARespawnerComesBack()
	{
		Player p = null; GUIText info = null; Ear spawner = null; CharacterDamage guard = null; GameObject point = null;
		GameObject ragdoll = Engine.Prefab("Ragdoll");
		Obj("Spine", Vector3.zero, ragdoll);
		GameObject grunt = Engine.Prefab("Grunt");
		grunt.AddComponent<BoxCollider>();
		Obj("Spine", Vector3.zero, grunt);
		// The grunt carries a score of 10, shows it as an info message and is replaced on death by
		// the ragdoll, which has a matching Spine child.
		Add<CharacterDamage>(grunt, c => { c.score = 10; c.showScoreInfo = true; c.deadReplacement = ragdoll.transform; });
		Build(() =>
		{
			Level();
			p = MakePlayer(new Vector3(0f, 0f, -10f));
			info = Info(p);
			spawner = Add<Ear>(Obj("Spawner", Vector3.zero));
			point = Obj("RespawnPoint", new Vector3(0f, 0f, 20f));
			Add<Respawn>(point);
			guard = Npc("Guard", new Vector3(5f, 0f, 0f));
			guard.respawn = true; guard.lives = 3; guard.respawnTime = 2f;
			Obj("Helmet", guard.transform.position, guard.gameObject);
		});
		Step();
		CharacterDamage g = Spawner.Spawn(grunt, new Vector3(0f, 0f, 5f), Quaternion.identity).GetComponent<CharacterDamage>();
		// Registering the spawner means the grunt's death is reported to it with RemoveEnemy.
		g.SendMessage("SetRespawn", spawner.gameObject);
		g.transform.Find("Spine").localPosition = new Vector3(0f, 1.5f, 0f);
		Hit(g, 100f, p.transform);
		// A second lethal hit on a dead grunt adds no second kill, score or RemoveEnemy.
		Hit(g, 100f, p.transform);
		Run(0.1f);
		Assert.True(g == null);
		Assert.Equal(new[] { "RemoveEnemy Grunt" }, spawner.heard);
		Assert.Equal(1, GameStatus.enemiesKilled);
		Assert.Equal(10, GameStatus.levelScore);
		Assert.Equal("Money + 10", info.text);
		// The ragdoll's Spine is placed where the grunt's Spine was: spawn (0, 0, 5) plus local
		// (0, 1.5, 0) gives (0, 1.5, 5).
		Assert.Equal(new Vector3(0f, 1.5f, 5f), GameObject.Find("Ragdoll").transform.Find("Spine").position);
		Hit(guard, 100f, p.transform);
		Run(0.1f);
		// A respawning guard with lives left is hidden by switching off its children and is moved
		// to the respawn point.
		Assert.False(guard.transform.Find("Helmet").gameObject.activeSelf);
		Assert.Equal(point.transform.position, guard.transform.position);
		Run(2f);
		// After its 2 s respawn time the guard comes back with its children shown, full health and
		// one life fewer. The death still counts as a kill.
		Assert.True(guard.transform.Find("Helmet").gameObject.activeSelf);
		Assert.Equal(100f, guard.hitPoints);
		Assert.Equal(2, guard.lives);
		Assert.Equal(2, GameStatus.enemiesKilled);
	}

	[Fact]
	public void BrokenVehicleLetsOutItsCrewThenExplodesIntoAWreck()
	{
		Player p = null; DamageReceiver tank = null, jeep = null; Ear ear = null;
		GameObject crew = Engine.Prefab("Crew"), blast = Engine.Prefab("Blast"), wreck = Engine.Prefab("Wreck");
		Add<Ear>(crew);
		Build(() =>
		{
			Level();
			p = MakePlayer(new Vector3(0f, 0f, -10f));
			GameObject t = Box("Tank", "Enemy", new Vector3(0f, 1f, 10f), new Vector3(3f, 2f, 5f));
			t.AddComponent<AudioSource>();
			ear = Add<Ear>(t);
			// The spawn point is local to the tank. Its scale of (3, 2, 5) turns offset (1, 0, 0)
			// into world (3, 1, 10) from the tank's centre at (0, 1, 10).
			tank = Add<DamageReceiver>(t, d => { d.brokenSound = new AudioClip("crack", 1f); d.crewPrefabs = new[] { crew.transform }; d.crewSpawnPoints = new[] { new Vector3(1f, 0f, 0f) }; d.crewSpawnDelay = 1f; d.explosion = blast.transform; d.deadReplacement = wreck.transform; d.score = 50; });
			jeep = Add<DamageReceiver>(Box("Jeep", "Enemy", new Vector3(10f, 1f, 10f), Vector3.one), d => d.brokenDelay = 1f);
		});
		Step();
		// 95 damage breaks the tank without killing it. It plays the broken sound and sends
		// Disable to itself.
		Hit(tank, 95f, p.transform);
		Assert.Equal("crack", tank.GetComponent<AudioSource>().oneShots[0].name);
		Assert.Contains("Disable", ear.heard);
		Run(1.1f);
		GameObject c = GameObject.Find("Crew");
		Assert.Equal(new Vector3(3f, 1f, 10f), c.transform.position);
		// The crew appears after the 1 s delay and is told to target the one who broke the tank.
		Assert.Equal(new[] { "SetEnemy PlayerRoot" }, c.GetComponent<Ear>().heard);
		Hit(tank, 10f, p.transform);
		Hit(tank, 10f, p.transform);
		// Two more hits of 10 destroy the tank, leaving the blast and the wreck, one kill and its
		// 50 points.
		Step();
		Assert.True(tank == null);
		Assert.NotNull(GameObject.Find("Blast"));
		Assert.NotNull(GameObject.Find("Wreck"));
		Assert.Equal(1, GameStatus.enemiesKilled);
		Assert.Equal(50, GameStatus.levelScore);
		Hit(jeep, 95f, p.transform);
		// With brokenDelay 1, the broken jeep dies on its own between 0.5 and 1.1 s without any
		// further hit.
		Run(0.5f);
		Assert.True(jeep != null);
		Run(0.6f);
		Assert.True(jeep == null);
		Assert.Equal(2, GameStatus.enemiesKilled);
	}

	[Fact]
	public void ReusedUnitBreaksAndLetsOutItsCrewAgain()
	{
		DamageReceiver jeep = null;
		GameObject crew = Engine.Prefab("Crew");
		Build(() =>
		{
			Level();
			GameObject j = Box("Jeep", "Enemy", new Vector3(0f, 1f, 10f), Vector3.one);
			j.AddComponent<AudioSource>();
			jeep = Add<DamageReceiver>(j, d => { d.brokenSound = new AudioClip("crack", 1f); d.crewPrefabs = new[] { crew.transform }; d.crewSpawnPoints = new[] { Vector3.zero }; d.crewSpawnDelay = 0.5f; d.explosion = Engine.Prefab("Blast").transform; });
		});
		Step();
		Hit(jeep, 95f, null);
		Run(0.6f);
		// The first life runs in full: broken, crew out after 0.5 s, then killed.
		Hit(jeep, 10f, null);
		// Taken back from a pool: switched off and on, then broken and killed before its crew is out.
		jeep.gameObject.SetActive(false); jeep.gameObject.SetActive(true);
		Hit(jeep, 95f, null);
		Hit(jeep, 10f, null);
		Assert.Equal(2, jeep.GetComponent<AudioSource>().oneShots.Count(a => a.name == "crack"));
		// Two crack sounds and two crews show that the reused jeep breaks again, and that its crew
		// comes out at once when it dies before the spawn delay.
		Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Crew"));
	}

	[Fact]
	public void AmmoFillsClipsUntilFullWeaponPickupIsOwnedAndSelected()
	{
		Player p = null; GUIText info = null; UniversalGun rifle = null, shotgun = null; Pickup ammo = null, more = null, gunPickup = null;
		Build(() =>
		{
			Level((g, l) => g.autoselectWeapons = true);
			p = MakePlayer(Vector3.zero);
			info = Info(p);
			// Slot 1 is an empty Weapons entry. The rifle holds up to 5 clips and the shotgun up
			// to 4.
			p.weapons = new Weapons[] { new Weapons { weaponMaxClips = 5, ammoName = "Bullets" }, new Weapons(), new Weapons { weaponMaxClips = 4, weaponName = "Shotgun", ammoName = "Shells" } };
			p.GetComponent<TPSAnimation>().tpsAnims = new TPSAnims[3];
			for (int i = 0; i < 3; i++) p.GetComponent<TPSAnimation>().tpsAnims[i] = new TPSAnims { normalGroup = "normal", setTimeForChange = true, timeForChangeWeapon = 0.2f };
			shotgun = PlayerGun(p, 2, u => u.clips = 0);
			// PlayerGun marked the shotgun as owned, so ownership is taken back here and the
			// weapon pickup has something to grant. The rifle is made last so it is the current
			// weapon.
			p.weapons[2].hasWeapon = false;
			rifle = PlayerGun(p, 0, u => u.clips = 3);
			ammo = Item("Ammo", PickupType.Ammo, 0, 2, 5f);
			more = Item("MoreAmmo", PickupType.Ammo, 0, 2, 10f);
			gunPickup = Item("ShotgunPickup", PickupType.Weapon, 2, 2, 15f);
		});
		Step();
		Assert.False(shotgun.gameObject.activeSelf);
		// Three clips plus two picked up reach the rifle's maximum of 5.
		WalkTo(p, 5f);
		Assert.Equal(5, rifle.clips);
		Assert.Equal("2 Bullets", info.text);
		Assert.True(ammo == null);
		// With the rifle full, the second ammo pickup is left in place, not used up.
		WalkTo(p, 10f);
		Assert.Equal(5, rifle.clips);
		Assert.True(more != null);
		// Picking up the shotgun grants it with 2 clips. With autoselectWeapons it becomes the
		// current, visible weapon.
		WalkTo(p, 15f);
		Assert.True(p.weapons[2].hasWeapon);
		Assert.Equal("Shotgun and 2 Shells", info.text);
		Assert.Equal(2, shotgun.clips);
		Assert.Equal(2, p.currentWeapon);
		Assert.True(shotgun.gameObject.activeSelf && !rifle.gameObject.activeSelf);
		Assert.True(gunPickup == null);
		// From slot 2 the next weapon wraps to slot 0, passing slot 1, which holds no weapon.
		p.playerWeapons.NextWeapon();
		Assert.Equal(0, p.currentWeapon);
		Assert.True(rifle.gameObject.activeSelf && !shotgun.gameObject.activeSelf);
		p.BroadcastMessage("HideCurrentWeapon");
		Assert.False(rifle.gameObject.activeSelf);
	}

	[Fact]
	public void KeysMoneyHealthArmorLifeAndItemsGoToThePlayer()
	{
		Player p = null; GUIText info = null; Ear ear = null; GameObject vest = null; Pickup full = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(Vector3.zero);
			info = Info(p);
			ear = Add<Ear>(p.gameObject);
			// Inventory entries are matched to pickups by type and index: the key uses FirstKey,
			// and the Gem pickup's index 1 points at the Gem entry.
			p.inventory = new Inventory[] { new Inventory { inventoryType = PickupType.FirstKey, inventoryName = "Red key" }, new Inventory { inventoryType = PickupType.Item, inventoryName = "Gem" } };
			p.playerHealth.maxArmor = 100f;
			vest = Obj("Vest", Vector3.zero, p.gameObject);
			p.playerHealth.armorObject = vest;
			Item("Key", PickupType.FirstKey, 0, 1, 5f);
			Item("Cash", PickupType.Score, 0, 1, 10f, k => { k.score = 25; });
			full = Item("Medkit", PickupType.Health, 0, 30, 15f);
			Item("Vest", PickupType.Armor, 0, 1, 20f);
			Item("ExtraLife", PickupType.Life, 0, 1, 25f);
			Item("Gem", PickupType.Item, 1, 2, 30f);
			Item("Bag", PickupType.HealthBag, 5, 1, 35f);
		});
		Step();
		WalkTo(p, 5f);
		Assert.True(p.hasFirstKey);
		Assert.Equal(1, p.inventory[0].amount);
		Assert.Equal("You've got Red key", info.text);
		WalkTo(p, 10f);
		Assert.Equal(25, GameStatus.levelScore);
		Assert.Equal("Money + 25", info.text);
		WalkTo(p, 15f);
		// At full health the medkit is not used and stays in place.
		Assert.True(full != null);
		// Dropping to 50 while standing in the medkit's trigger lets it apply its 30 points and
		// remove itself.
		p.playerHealth.hitPoints = 50f;
		Run(0.1f);
		Assert.Equal(80f, p.playerHealth.hitPoints);
		Assert.Equal("Health + 30", info.text);
		Assert.Contains("GetHealth", ear.heard);
		Assert.True(full == null);
		WalkTo(p, 20f);
		Assert.True(p.playerHealth.hasArmor && vest.activeSelf);
		Assert.Equal(100f, p.playerHealth.armor);
		int lives = p.playerHealth.lives;
		WalkTo(p, 25f);
		Assert.Equal(lives + 1, p.playerHealth.lives);
		// The extra life adds one to the life count and restores health to 100.
		Assert.Equal(100f, p.playerHealth.hitPoints);
		WalkTo(p, 30f);
		Assert.Equal(2, p.inventory[1].amount);
		// The Gem pickup amount of 2 both raises the inventory count and counts toward items
		// found.
		Assert.Equal(2, GameStatus.itemsFound);
		WalkTo(p, 35f);
		Assert.Null(GameObject.Find("Bag"));
	}

	[Fact]
	public void MedkitRespawnsAfterItIsTakenAndLootBouncesOutOfTheDead()
	{
		Player p = null; CharacterDamage npc = null;
		GameObject medkit = Engine.Prefab("Medkit");
		medkit.AddComponent<BoxCollider>().isTrigger = true;
		Add<Pickup>(medkit, k => { k.amountMin = k.amountMax = 30; k.deleteAfterUse = true; });
		GameObject coin = Engine.Prefab("Coin");
		coin.AddComponent<BoxCollider>().isTrigger = true;
		coin.AddComponent<DroppableMover>();
		Add<Pickup>(coin, k => { k.pickupType = PickupType.Score; k.score = 5; k.deleteAfterUse = true; });
		GameObject ragdoll = Engine.Prefab("Ragdoll");
		Add<Droppable>(ragdoll, d => d.dropPrefab = new[] { coin.GetComponent<DroppableMover>() });
		Build(() =>
		{
			Level();
			p = MakePlayer(new Vector3(0f, 0f, -10f));
			// The spot keeps a medkit within 20 units and brings one back 5 s after it is taken.
			Add<PickupRespawn>(Obj("MedkitSpot", Vector3.zero), r => { r.enemyPrefab = new[] { medkit }; r.spawnRange = 20f; r.respawnDelay = 5f; });
			npc = Npc("Npc", new Vector3(20f, 1f, 0f));
			npc.deadReplacement = ragdoll.transform;
		});
		Run(3.1f);
		Assert.NotNull(GameObject.Find("Medkit"));
		p.playerHealth.hitPoints = 50f;
		p.transform.position = new Vector3(0f, 0f, 0f);
		Run(0.1f);
		Assert.Equal(80f, p.playerHealth.hitPoints);
		// Taking the medkit heals 50 to 80 and removes it.
		Assert.Null(GameObject.Find("Medkit"));
		p.transform.position = new Vector3(0f, 0f, -10f);
		Run(4f);
		// Four seconds after it was taken the spot is still empty, and by 8.5 s, past the 5 s
		// delay, a new medkit has appeared.
		Assert.Null(GameObject.Find("Medkit"));
		Run(4.5f);
		Assert.NotNull(GameObject.Find("Medkit"));

		Hit(npc, 100f, p.transform, DamageType.Explosion);
		Run(2.9f);
		// An explosion kill drops the ragdoll at once. Its coin is still absent at 2.9 s and
		// present at 3.1 s.
		Assert.Null(GameObject.Find("Coin"));
		Run(0.2f);
		DroppableMover loot = GameObject.Find("Coin").GetComponent<DroppableMover>();
		// The coin first rises above y 1, then settles to ground level within 2 s and stops being
		// busy. After that it can be picked up for 5 points.
		Assert.True(loot.busy && loot.transform.position.y > 1f);
		Run(2f);
		Assert.False(loot.busy);
		Assert.InRange(loot.transform.position.y, -0.01f, 0.01f);
		p.transform.position = loot.transform.position;
		Run(0.1f);
		Assert.Equal(5, GameStatus.levelScore);
	}

	[Fact]
	public void TimedObjectDestructorDestroysOnTimeUnlessRemovedFirst()
	{
		GameObject a = null, b = null;
		Build(() => { a = Obj("A", Vector3.zero); b = Obj("B", Vector3.zero); });
		Step();
		a.AddComponent<TimedObjectDestructor>().timeOut = 1f;
		b.AddComponent<TimedObjectDestructor>().timeOut = 1f;
		Step();
		// Removing the destructor one frame after it is added keeps B alive, while A goes between
		// 0.9 and 1.1 s, around its 1 s timeout.
		Object.Destroy(b.GetComponent<TimedObjectDestructor>());
		Run(0.9f);
		Assert.True(a != null);
		Run(0.2f);
		Assert.True(a == null && b != null);
	}

	[Fact]
	public void BurstModeButtonCyclesOnlyThePlayersGunSkippingDisabledModes()
	{
		Player p = null; UniversalGun gun = null, enemyGun = null;
		Build(() =>
		{
			Level();
			p = MakePlayer(Vector3.zero);
			gun = PlayerGun(p, 0, u => u.useBurstFire = false);
			enemyGun = Gun(Obj("Soldier", new Vector3(5f, 0f, 0f)), BulletPrefab());
		});
		Step();
		// The gun starts in Auto, as the untouched enemy gun shows. With burst fire disabled, the
		// first press skips Burst and lands on Single, and the second returns to Auto.
		Press("BurstMode");
		Assert.Equal(BurstMode.Single, gun.burstMode);
		Press("BurstMode");
		Assert.Equal(BurstMode.Auto, gun.burstMode);
		Assert.Equal(BurstMode.Auto, enemyGun.burstMode);
		gun.useSingleFire = false;
		// With single fire also disabled, Auto is the only mode left, so the button leaves it
		// unchanged.
		Press("BurstMode");
		Assert.Equal(BurstMode.Auto, gun.burstMode);
	}

	[Fact]
	public void NpcDeathByBulletPlaysTheHitForDeathTimeExplosionGoesStraightToRagdoll()
	{
		CharacterDamage shot = null, blown = null; Ear shotEar = null, blownEar = null;
		GameObject ragdoll = Engine.Prefab("Ragdoll");
		Build(() =>
		{
			shot = Npc("Shot", Vector3.zero);
			blown = Npc("Blown", new Vector3(5f, 0f, 0f));
			shot.deadReplacement = blown.deadReplacement = ragdoll.transform;
			shotEar = Add<Ear>(shot.gameObject);
			blownEar = Add<Ear>(blown.gameObject);
		});
		Step();
		shot.deathTime = 1f;
		// With a death time of 1 s, a bullet kill plays the damage animation and keeps the NPC
		// alive until that time runs out. The explosion kill skips the animation and swaps in the
		// ragdoll on the next frame.
		Hit(shot, 100f, null);
		Hit(blown, 100f, null, DamageType.Explosion);
		Step();
		Assert.Equal(new[] { "PlayDamageAnim 100" }, shotEar.heard);
		Assert.Empty(blownEar.heard);
		Assert.True(shot != null && blown == null);
		Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Ragdoll");
		Run(1f);
		Assert.True(shot == null);
		// Once the death time has passed, the shot NPC is replaced by its own ragdoll, so both
		// deaths are counted.
		Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Ragdoll"));
		Assert.Equal(2, GameStatus.enemiesKilled);
	}
}

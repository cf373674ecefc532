/*
 * Integration tests for enemy soldiers, their animated bodies, spawners, waypoints and the level
 * scripts that steer them. Each test builds a scene inside Build with layered helpers: Soldier
 * calls Body, Body calls Gun, and Group wraps a soldier fitted onto a prefab by SoldierPrefab.
 * Time then advances with Run or Step, and the test asserts on positions, flags, playing clips and
 * counters. Several tests read or write static state in LevelStatus and GameStatus, such as
 * maxEnemies, aiZone, lowMemory and currQuestIndex. Each test sets that state itself before
 * running, so the order of setting and stepping matters.
 */
using System;
using UnityEngine;
using Xunit;

public class EnemyTests : GameTest
{
	/// <summary>
	/// Builds a clip with only a name and a length. Body leaves the length at its one-second
	/// default, so every body clip lasts one second.
	/// </summary>
	static AnimationClip Clip(string name, float length = 1f) { return new AnimationClip { name = name, length = length }; }

	// An enemy soldier: EnemyAI + AIAnimation (stand/walk/run, aiming/shoot/reload clips) + AIWeapons with a gun that
	// fires a bullet prefab, on a controller + motor + agent + CharacterDamage; "Head" is where it looks from.
	static EnemyAI Soldier(Vector3 pos, Action<EnemyAI> setup = null, GameObject root = null)
	{
		// Body gets no animation setup from here, so AIAnimation tweaks have to go through Body
		// directly. Passing root fits the parts onto an existing object, such as a prefab, instead
		// of a new scene object.
		root = Body(pos, null, root);
		// Transform.Find searches only direct children by name, so Head must stay a direct child
		// of root. The caller's setup runs after lookFrom is assigned and can still replace it.
		return Add<EnemyAI>(root, ai => { ai.lookFrom = root.transform.Find("Head"); if (setup != null) setup(ai); });
	}

	/// <summary>
	/// Assembles the soldier without EnemyAI: controller, motor, nav agent, audio, an Animation
	/// holding sixteen named one-second clips, damage, a Head child, weapons and AIAnimation. The
	/// optional setup receives the AIAnimation after its default clip table is filled.
	/// </summary>
	static GameObject Body(Vector3 pos, Action<AIAnimation> setup = null, GameObject root = null)
	{
		// A null root means a fresh object named Soldier at pos. A root passed in keeps its own
		// name.
		if (root == null) root = Obj("Soldier", pos);
		root.tag = "Enemy";
		// With the controller's default 2 m height, raising the centre by 1 m puts the capsule
		// bottom at the object's origin, so the body stands on the ground instead of half below
		// it.
		root.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
		root.AddComponent<CharacterMotor>();
		root.AddComponent<UnityEngine.AI.NavMeshAgent>();
		root.AddComponent<AudioSource>();
		Animation a = root.AddComponent<Animation>();
		string[] names = { "stand", "walk", "run", "aim", "shoot", "reload", "jump", "idle", "hitF", "hitB", "hitL", "hitR", "dieF", "dieB", "dieL", "dieR" };
		// ConvertAll keeps the order of names, so clips[0] to clips[5] are stand, walk, run, aim,
		// shoot and reload, as slot 0 below relies on.
		AnimationClip[] clips = Array.ConvertAll(names, n => Clip(n));
		// Each clip is registered under its own name. Clips and IsPlaying look clips up by that
		// name later.
		foreach (AnimationClip c in clips) a.AddClip(c, c.name);
		// Health regeneration and ragdoll mode are off for every test body, so the death test can
		// check the death clip and deathTime directly.
		Add<CharacterDamage>(root, d => { d.regenerateHealth = false; d.isRagdoll = false; });
		GameObject head = Obj("Head", pos + Vector3.up * 1.6f, root);
		// The Head tag is checked after death and again after reactivation: it reads Flesh while
		// dead and Enemy once revived.
		head.tag = "Enemy";
		// The gun sits 0.3 m right, 1.4 m up and 0.5 m forward of the body, below the 1.6 m Head.
		Add<AIWeapons>(root, w => w.weapons = new[] { Gun(root, pos + new Vector3(0.3f, 1.4f, 0.5f)) });
		Add<AIAnimation>(root, an =>
		{
			// Every test body uses the no-locomotion clip set filled in on the next line.
			an.aiNoLocomotion.hasNoLocomotion = true;
			// Later tests check for states named aiming0, shoot0 and reload0. These follow slot
			// index 0 rather than the clip names aim, shoot and reload.
			an.aiAnims[0] = new AIAnims { noLocomotionStand = clips[0], noLocomotionWalk = clips[1], noLocomotionRun = clips[2], aimingAnim = clips[3], shootAnim = clips[4], reloadAnim = clips[5] };
			// Setup runs last so a test can add idle, jump or impact clips on top of these
			// defaults.
			if (setup != null) setup(an);
		});
		return root;
	}

	// A gun child firing a bullet prefab (2 damage) at 200 m/s.
	static GameObject Gun(GameObject root, Vector3 pos)
	{
		// The gun is parented under root, so GetComponentInChildren on the body finds it.
		GameObject gun = Obj("Gun", pos, root);
		gun.AddComponent<AudioSource>();
		// Engine.Prefab supplies the bullet template that the gun's bullet array refers to.
		GameObject bullet = Engine.Prefab("Bullet");
		Add<UniversalBullet>(bullet, b => { b.speed = 200f; b.damage = 2f; b.thisTransform = bullet.transform; });
		// The magazine holds thirty rounds and base inaccuracy is zero, so shots at a target
		// straight ahead land. fromWhom is the body root, not the gun child.
		Add<UniversalGun>(gun, g => { g.bullet = new[] { bullet }; g.bulletsLeft = 30; g.fromWhom = root.transform; g.baseInaccuracy = 0f; });
		return gun;
	}

	/// <summary>
	/// Looks up clips already registered on the body's Animation. An unregistered name gives a null
	/// state, and the .clip access then throws.
	/// </summary>
	static AnimationClip[] Clips(GameObject body, params string[] names)
	{
		Animation a = body.GetComponent<Animation>();
		return Array.ConvertAll(names, n => a[n].clip);
	}

	/// <summary>
	/// Waypoints join a group by name. pause defaults to two seconds, the wait the patrol test
	/// observes at each point.
	/// </summary>
	static AutoWayPoint Point(string group, Vector3 pos, float pause = 2f)
	{
		return Add<AutoWayPoint>(Obj("Waypoint", pos), w => { w.groupName = group; w.pauseTime = pause; });
	}

	// The player with a hit box on its "Player"-tagged model, so that enemies can see and shoot it.
	static Player Target(Vector3 pos)
	{
		Player p = MakePlayer(pos);
		GameObject model = p.transform.Find("Model").gameObject;
		// Centred 1 m up with height 2.2, the box spans y from -0.1 to 2.1 m, enough to cover a
		// standing body.
		model.AddComponent<BoxCollider>().center = Vector3.up;
		model.GetComponent<BoxCollider>().size = new Vector3(1.2f, 2.2f, 1.2f);
		return p;
	}

	/// <summary>
	/// The unit cube collider is scaled to size and centred on pos. A 3 m tall wall therefore needs
	/// y 1.5 to stand on the ground.
	/// </summary>
	static void Wall(Vector3 pos, Vector3 size)
	{
		GameObject wall = Obj("Wall", pos);
		wall.transform.localScale = size;
		wall.AddComponent<BoxCollider>();
	}

	/// <summary>
	/// A bare character with only a controller and a tag, used as a sight target or as a visitor to
	/// a trigger.
	/// </summary>
	static GameObject Walker(string name, Vector3 pos, string tag)
	{
		GameObject go = Obj(name, pos);
		go.tag = tag;
		go.AddComponent<CharacterController>().center = Vector3.up;
		return go;
	}

	/// <summary>
	/// Horizontal distance: a takes b's height, so only x and z count. For example, (3,5,4) against
	/// (0,0,0) gives 5.
	/// </summary>
	static float Flat(Vector3 a, Vector3 b) { a.y = b.y; return Vector3.Distance(a, b); }

	[Fact]
	public void PatrolWalksBetweenWaypointsAndPauses()
	{
		EnemyAI ai = null; AutoWayPoint far = null;
		Build(() =>
		{
			// The player is parked 300 m away so it never comes into the soldier's sight during
			// the patrol.
			Level(); MakePlayer(new Vector3(300f, 0f, 0f));
			Point("A", new Vector3(0f, 0f, 0f)); far = Point("A", new Vector3(0f, 0f, 20f));
			// The soldier starts 0.5 m from the first point of group A, so it is already there
			// when the patrol begins.
			ai = Soldier(new Vector3(0.5f, 0f, 0f), e => e.waypointsGroupName = "A");
		});
		Run(1f);
		// After one second it is still inside its two-second pause at the first point.
		Assert.True(Flat(ai.transform.position, Vector3.zero) < 1f, "pauses at the first point");
		Run(9f);
		// Nine more seconds cover the rest of the pause and the 20 m walk. The 2 m tolerance
		// allows for stopping short of the point.
		Assert.True(Flat(ai.transform.position, far.transform.position) < 2f, "walked to the second point: " + ai.transform.position);
		Vector3 there = ai.transform.position;
		Run(1f);
		Assert.True(Flat(ai.transform.position, there) < 0.1f, "pauses there");
		Run(5f);
		// Group A has only two points, so the next target lies back toward z 0, and z must fall by
		// more than 3 m.
		Assert.True(ai.transform.position.z < there.z - 3f, "goes on to the next point");
	}

	[Fact]
	public void SwitchedOffEnemyIgnoresThePlayerUntilSwitchedOn()
	{
		EnemyAI ai = null; Player player = null;
		Build(() => { Level(); player = Target(new Vector3(0f, 0f, 300f)); ai = Soldier(Vector3.zero); });
		// One Step lets the soldier start up before it is switched off.
		Step();
		ai.enabled = false;
		// The player now stands 20 m straight ahead, in plain view.
		player.transform.position = new Vector3(0f, 0f, 20f);
		Run(1f);
		Assert.False(ai.wasDetected, "no patrol runs while switched off");
		ai.enabled = true;
		// Once re-enabled, detection resumes within a second at the same distance.
		Run(1f);
		Assert.True(ai.wasDetected);
	}

	[Fact]
	public void SeesPlayerBarksAimsShootsThenSearches()
	{
		EnemyAI ai = null; Player player = null; AudioClip bark = new AudioClip("spotted", 0.5f), search = new AudioClip("where", 0.5f);
		Build(() =>
		{
			Level(); player = Target(new Vector3(0f, 0f, 20f));
			ai = Soldier(Vector3.zero, e => { e.detectionSound = new[] { bark }; e.searchSound = new[] { search }; });
		});
		// Half a second is enough for detection and for the bark on the soldier's own AudioSource.
		Run(0.5f);
		AudioSource au = ai.GetComponent<AudioSource>();
		Assert.True(au.clip == bark && au.isPlaying, "barks on detection");
		// Four seconds of aiming and firing at a target 20 m away must cost the player hit points.
		Run(4f);
		Assert.True(player.playerHealth.hitPoints < player.playerHealth.maximumHitPoints, "shot the player");
		Assert.True(ai.GetComponent<Animation>().IsPlaying("aiming0") || ai.GetComponent<Animation>().IsPlaying("shoot0"));
		// The player steps behind a wall: the enemy stops shooting and runs to where it was last seen, calling out.
		Build(() => Wall(new Vector3(0f, 1.5f, 24f), new Vector3(12f, 3f, 0.5f)));
		player.transform.position = new Vector3(0f, 0f, 27f);
		Run(1f);
		// Hit points are sampled only after a second behind the wall, so a bullet already in
		// flight has landed by then and the equality below tests only later shots.
		float hp = player.playerHealth.hitPoints;
		Run(4f);
		// Passing z 18 shows the soldier advancing toward where the player was last seen.
		Assert.True(ai.transform.position.z > 18f, "searches toward the last spot: " + ai.transform.position);
		Assert.Equal(hp, player.playerHealth.hitPoints);
		Assert.Same(search, au.clip);
	}

	[Fact]
	public void CowardFleesWithPanicLinesAndDangerSendsToDryCover()
	{
		EnemyAI coward = null, soaked = null; AudioClip panic = new AudioClip("help", 0.5f);
		Build(() =>
		{
			Level(); Target(new Vector3(0f, 0f, 20f));
			// A flee probability of 1 makes the coward flee on detection. minFleeTime keeps it
			// fleeing for at least four seconds.
			coward = Soldier(Vector3.zero, e => { e.fleeProbability = 1f; e.minFleeTime = 4f; e.panicSound = new[] { panic }; });
			// Group B has one point on the ground behind the second soldier at z -5 and one raised
			// to y 1.5 ahead of it at z 12.
			Point("B", new Vector3(100f, 0f, -5f)); Point("B", new Vector3(100f, 1.5f, 12f));
			soaked = Soldier(new Vector3(100f, 0f, 0f), e => e.waypointsGroupName = "B");
			Wall(new Vector3(100f, 1.5f, 16f), new Vector3(10f, 3f, 0.5f));
		});
		Run(2f);
		// The player is at z 20, so fleeing shows as z falling below -4.
		Assert.True(coward.transform.position.z < -4f, "runs away: " + coward.transform.position);
		Assert.Same(panic, coward.GetComponent<AudioSource>().clip);
		// Drowning: CharacterDamage sends Danger; only waypoints above the water count as cover.
		soaked.GetComponent<CharacterDamage>().waterLevel = 1f;
		soaked.SendMessage("Danger");
		Run(3f);
		// Only the dry point at z 12 can pull the soldier past z 5.
		Assert.True(soaked.transform.position.z > 5f, "runs to the dry point: " + soaked.transform.position);
	}

	[Fact]
	public void AllyAlertedWithoutSightAndHitForcesTarget()
	{
		EnemyAI spotter = null, ally = null, deaf = null; Player player = null;
		Build(() =>
		{
			Level(); player = Target(new Vector3(0f, 0f, 20f));
			spotter = Soldier(Vector3.zero, e => { e.detectionSound = new[] { new AudioClip("there", 0.5f) }; });
			// The ally stands 10 m to the side and accepts targets passed on by other soldiers.
			ally = Soldier(new Vector3(10f, 0f, 0f), e => e.receiveEnemies = true);
			deaf = Soldier(new Vector3(-10f, 0f, 0f));
			// Each wall stands 3 m in front of a flanking soldier. For the ally at x 10, the sight
			// line to the player at (0, 20) crosses z 3 at x 8.5, inside the wall's 8 to 12 span,
			// so neither flank can see the player.
			Wall(new Vector3(10f, 1.5f, 3f), new Vector3(4f, 3f, 0.5f));
			Wall(new Vector3(-10f, 1.5f, 3f), new Vector3(4f, 3f, 0.5f));
		});
		Run(0.5f);
		Assert.True(spotter.wasDetected);
		// Half a second in, only the spotter has reacted.
		Assert.False(ally.wasDetected, "reacts a second later");
		Run(1f);
		Assert.True(ally.wasDetected, "takes the spotter's target");
		Assert.False(deaf.wasDetected, "receiveEnemies off ignores alerts");
		// The damage names the player's transform as its source, which makes the deaf soldier
		// target the player without any alert.
		deaf.SendMessage("ApplyDamage", new DamageInfo(10f, Vector3.zero, DamageType.Bullet, false, player.playerTransform));
		Run(1.2f);
		Assert.True(deaf.wasDetected, "the attacker becomes the target");
	}

	[Fact]
	public void BodyWalksOnTheMotorAndDiesOfALongFall()
	{
		GameObject walker = null, faller = null, avatar = null;
		Build(() =>
		{
			Level();
			walker = Body(Vector3.zero);
			// The faller starts 15 m up and gets the jump clip, so its airborne state shows up as
			// that clip playing.
			faller = Body(new Vector3(10f, 15f, 0f), an => an.aiJumping.jumpingAnimation = an.GetComponent<Animation>()["jump"].clip);
			// A body without Animation runs on an Animator.
			avatar = Obj("Avatar", new Vector3(-10f, 0f, 0f));
			avatar.AddComponent<CharacterController>().center = Vector3.up;
			avatar.AddComponent<CharacterMotor>();
			avatar.AddComponent<CharacterDamage>();
			avatar.AddComponent<Animator>();
			// The avatar has no AIWeapons, and hasWeapon is set false to match. Only a walk clip
			// is supplied.
			Add<AIAnimation>(avatar, an => { an.hasWeapon = false; an.aiNoLocomotion.hasNoLocomotion = true; an.aiAnims[0].noLocomotionWalk = Clip("walk"); });
		});
		Run(1f);
		Assert.True(faller.GetComponent<Animation>().IsPlaying("jump"), "falling");
		CharacterDamage cd = faller.GetComponent<CharacterDamage>();
		AIAnimation[] bodies = { walker.GetComponent<AIAnimation>(), avatar.GetComponent<AIAnimation>() };
		// Each of the fifty steps re-issues the walk speed and a forward direction. The 2 to 3 m
		// expected along z is the distance walkSpeed covers over those steps.
		for (int i = 0; i < 50; i++) { foreach (AIAnimation an in bodies) { an.SetSpeed(an.aiMovement.walkSpeed); an.MoveTowards(Vector3.forward); } Step(); }
		Assert.InRange(walker.transform.position.z, 2f, 3f);
		Assert.True(walker.GetComponent<Animation>().IsPlaying("walk"));
		Assert.InRange(avatar.transform.position.z, 2f, 3f);
		// The Animator receives a speed parameter of 0.5 for walking.
		Assert.Equal(0.5f, avatar.GetComponent<Animator>().GetFloat("speed"));
		Assert.True(cd.isDead, "a 15 m drop kills");
		// The fall kills the faller, and GameStatus.enemiesKilled counts it as the single kill.
		Assert.Equal(1, GameStatus.enemiesKilled);
	}

	[Fact]
	public void UpperBodyReloadsWhenTheGunRunsDryAndIdlesWithSound()
	{
		GameObject body = null; AudioClip yawn = new AudioClip("yawn", 1f);
		Build(() =>
		{
			Level();
			// The setup gives the body one idle clip and one idle sound.
			body = Body(Vector3.zero, an => { an.aiIdle.idleAnimations = Clips(an.gameObject, "idle"); an.aiIdle.idleSounds = new[] { yawn }; });
		});
		// Six seconds without orders let the body drop into idle.
		Run(6f);
		Assert.True(body.GetComponent<Animation>().IsPlaying("idle"));
		Assert.True(body.GetComponent<AudioSource>().isPlaying && body.GetComponent<AudioSource>().clip == yawn);
		UniversalGun gun = body.GetComponentInChildren<UniversalGun>();
		// An empty magazine with two spare clips makes Fire start a reload instead of a shot.
		gun.bulletsLeft = 0; gun.clips = 2;
		gun.SendMessage("Fire");
		AIAnimation aiAnim = body.GetComponent<AIAnimation>();
		// busy and the reload0 state are set by the Fire message itself, before any time passes.
		Assert.True(aiAnim.busy && body.GetComponent<Animation>().IsPlaying("reload0"));
		Run(2.1f);
		Assert.False(aiAnim.busy);
		// After 2.1 s the reload is over and the magazine is back to its full thirty.
		Assert.Equal(30, gun.bulletsLeft);
	}

	[Fact]
	public void IdlesWithoutSoundsOrAudioSource()
	{
		GameObject body = null;
		Build(() =>
		{
			Level();
			// The body is disabled at build time so that it cannot start while its AudioSource
			// still exists.
			body = Body(Vector3.zero, an => { an.aiIdle.idleAnimations = Clips(an.gameObject, "idle"); an.enabled = false; });
			// Destroy takes effect at the end of the frame, which is why a Step comes before the
			// body is re-enabled.
			UnityEngine.Object.Destroy(body.GetComponent<AudioSource>());
		});
		Step();
		// The body starts only now, after its audio source is gone.
		body.GetComponent<AIAnimation>().enabled = true;
		Run(6f);
		// Idle still plays with no AudioSource and no idle sounds assigned.
		Assert.True(body.GetComponent<Animation>().IsPlaying("idle"));
	}

	[Fact]
	public void HitFromLeftPlaysLeftImpactDeathRetagsAndReEnableRevives()
	{
		EnemyAI ai = null;
		Build(() =>
		{
			Level();
			ai = Soldier(Vector3.zero);
			AIAnimation an = ai.GetComponent<AIAnimation>();
			// An impact force of 0.5 gives the hit a visible push, checked below through the x
			// position.
			AnimalDamage d = an.aiDamage; d.impactForce = 0.5f;
			// Each direction gets one named clip, so the clip that plays shows which side the hit
			// was read as coming from.
			d.impactFront = Clips(an.gameObject, "hitF"); d.impactBack = Clips(an.gameObject, "hitB"); d.impactLeft = Clips(an.gameObject, "hitL"); d.impactRight = Clips(an.gameObject, "hitR");
			d.deathFront = Clips(an.gameObject, "dieF"); d.deathBack = Clips(an.gameObject, "dieB"); d.deathLeft = Clips(an.gameObject, "dieL"); d.deathRight = Clips(an.gameObject, "dieR");
		});
		Step();
		Animation a = ai.GetComponent<Animation>();
		// Damage travelling along +x is read as a hit from the left and plays hitL.
		ai.SendMessage("ApplyDamage", new DamageInfo(10f, Vector3.right, DamageType.Bullet, false, null));
		Assert.True(a.IsPlaying("hitL"));
		Assert.True(ai.transform.position.x > 0.1f, "pushed along the hit");
		// 1.2 s is longer than the one-second impact clip, so the killing shot does not land
		// mid-impact.
		Run(1.2f);
		// 500 damage is fatal. The assertion shows that a hit travelling along -z maps to the
		// front death clip, dieF.
		ai.SendMessage("ApplyDamage", new DamageInfo(500f, -Vector3.forward, DamageType.Bullet, false, null));
		CharacterDamage cd = ai.GetComponent<CharacterDamage>();
		Assert.True(a.IsPlaying("dieF"));
		// deathTime matches the one-second length that Body gives every clip.
		Assert.Equal(1f, cd.deathTime);
		Assert.Equal("Flesh", ai.lookFrom.tag);
		// A pooled enemy switched off and on again is alive and can be seen.
		ai.gameObject.SetActive(false); ai.gameObject.SetActive(true);
		Assert.Equal("Enemy", ai.lookFrom.tag);
		// Reactivation restores full hit points and clears busy.
		Assert.Equal(cd.maximumHitPoints, cd.hitPoints);
		Assert.False(ai.GetComponent<AIAnimation>().busy);
	}

	/// <summary>
	/// Soldier receives the prefab as its root, so the whole soldier is fitted onto the object that
	/// spawners copy.
	/// </summary>
	static GameObject SoldierPrefab() { return Soldier(Vector3.zero, null, Engine.Prefab("Soldier")).gameObject; }

	// The level's sky clock, which spawners read (day, time, caves), without its sky objects.
	static void Sky() { LevelStatus.skySystem = Engine.Prefab("Sky").AddComponent<MobileSkySystem>(); }

	/// <summary>
	/// Builds an EnemyRespawn whose first slot lists the same prefab count times. Units are placed
	/// on a 3 m radius around the spawner itself.
	/// </summary>
	static EnemyRespawn Group(Vector3 pos, int count, GameObject prefab = null)
	{
		GameObject soldier = prefab ?? SoldierPrefab();
		return Add<EnemyRespawn>(Obj("Spawner", pos), r =>
		{
			// ConvertAll over a new int array of length count only repeats the prefab. Count 3
			// gives three entries.
			r.randomEnemy[0].enemyPrefab = Array.ConvertAll(new int[count], i => soldier);
			r.randomEnemy[0].radius = 3f;
			// The spawner is its own respawn point, so the ring of units is centred on it.
			r.randomEnemy[0].respawnPoint = new[] { r.gameObject };
		});
	}

	[Fact]
	public void GroupSpawnerSetsACircleOfSoldiersWhenThePlayerComesNear()
	{
		EnemyRespawn group = null;
		// The player stands 20 m from the spawner, close enough to set it off.
		Build(() => { Level(); Sky(); MakePlayer(Vector3.zero); group = Group(new Vector3(0f, 0f, 20f), 3); });
		Run(1.5f);
		Assert.Equal(3, group.arr.Count);
		Assert.Equal(3, LevelStatus.enemyAliveCount);
		foreach (GameObject go in group.arr)
		{
			// Each unit lies on the 3 m radius, within 0.1 m either way.
			Assert.InRange(Flat(go.transform.position, group.transform.position), 2.9f, 3.1f);
			// Every spawned unit's damage component points back to the spawner that made it.
			Assert.Same(group.gameObject, go.GetComponent<CharacterDamage>().respawnObject);
		}
	}

	[Fact]
	public void LowMemoryPurgeOfAGroupWithAnAddedUnitRespawnsThePrefabs()
	{
		EnemyRespawn group = null; Player player = null; GameObject extra = null;
		// The extra soldier stands 5 m from the spawner but is not one of its units.
		Build(() => { Level(); Sky(); player = MakePlayer(Vector3.zero); group = Group(new Vector3(0f, 0f, 20f), 1); extra = Soldier(new Vector3(5f, 0f, 20f)).gameObject; });
		GameStatus.lowMemory = true;
		Run(1.5f);
		// AddEnemy hands the extra soldier to the group after the first spawn.
		group.SendMessage("AddEnemy", extra);
		// At z 270 the player is far enough away that the low-memory purge empties the group,
		// added unit included.
		player.transform.position = new Vector3(0f, 0f, 270f);
		Run(1f);
		Assert.Empty(group.arr);
		player.transform.position = Vector3.zero;
		Run(1.5f);
		// The group respawns from its prefab list, which has one entry, so only one unit comes
		// back and the added soldier is not rebuilt.
		Assert.Single(group.arr);
	}

	[Fact]
	public void TrickleSpawnerAddsOneAtATimeUpToItsNumber()
	{
		EnemyMassRespawn mass = null;
		Build(() =>
		{
			Level(); Sky(); MakePlayer(Vector3.zero);
			GameObject soldier = SoldierPrefab();
			mass = Add<EnemyMassRespawn>(Obj("Mass", new Vector3(0f, 0f, 20f)), r =>
			{
				RandomMassEnemy e = r.randomEnemy[0];
				e.enemyPrefab = new[] { soldier };
				// Four units at most, two to start with, then more at one-second intervals, spread
				// over two respawn points.
				e.minNumberOfEnemies = e.maxNumberOfEnemies = 4; e.startRateEnemies = 2; e.respawnRate = 1f;
				e.respawnPoint = new[] { Obj("P1", new Vector3(5f, 0f, 20f)), Obj("P2", new Vector3(-5f, 0f, 20f)) };
			});
		});
		Run(1.5f);
		// After 1.5 s only one or two units have appeared.
		Assert.InRange(mass.arr.Count, 1, 2);
		Run(8f);
		// By 9.5 s the spawner has reached its limit of four, and both counters agree.
		Assert.Equal(4, mass.arr.Count);
		Assert.Equal(4, mass.respawnedEnemies);
		Assert.Equal(4, LevelStatus.enemyAliveCount);
	}

	[Fact]
	public void FarUnitsSwitchOffDeadLeaveAndDisableDestroysAll()
	{
		EnemyRespawn group = null; Player player = null;
		Build(() => { Level(); Sky(); player = MakePlayer(Vector3.zero); group = Group(new Vector3(0f, 0f, 20f), 3); });
		Run(1.5f);
		GameObject first = group.arr[0];
		// Moving the player to 270 m switches the units off, and the alive count drops to zero.
		player.transform.position = new Vector3(0f, 0f, 270f);
		Run(1f);
		Assert.False(first.activeSelf);
		Assert.Equal(0, LevelStatus.enemyAliveCount);
		// At 190 m the units are active again and counted as alive.
		player.transform.position = new Vector3(0f, 0f, 190f);
		Run(1f);
		Assert.True(first.activeSelf);
		Assert.Equal(3, LevelStatus.enemyAliveCount);
		first.SendMessage("ApplyDamage", new DamageInfo(500f, Vector3.zero, DamageType.Explosion, false, null));
		// The kill is removed from the group and from the alive count at once, before any Step.
		Assert.Equal(2, group.arr.Count);
		Assert.Equal(2, LevelStatus.enemyAliveCount);
		GameObject second = group.arr[0];
		group.enabled = false;
		Step();
		// Disabling the spawner destroys its remaining units. Unity's equality against null
		// becomes true for a destroyed object after the frame.
		Assert.True(second == null);
		Assert.Equal(0, LevelStatus.enemyAliveCount);
	}

	[Fact]
	public void RestartAfterAFailedInRangeRollSpawnsAgain()
	{
		EnemyRespawn group = null; EnemyMassRespawn mass = null;
		Build(() =>
		{
			Level(); Sky(); MakePlayer(Vector3.zero);
			GameObject soldier = SoldierPrefab();
			group = Group(new Vector3(0f, 0f, 20f), 1, soldier);
			mass = Add<EnemyMassRespawn>(Obj("Mass", new Vector3(0f, 0f, -20f)), r => { r.randomEnemy[0].enemyPrefab = new[] { soldier }; r.randomEnemy[0].respawnPoint = new[] { r.gameObject }; });
			// A zero in-range probability makes every roll fail even with the player close.
			group.inRangeProbability = mass.inRangeProbability = 0f;
		});
		Run(4f);
		Assert.Empty(group.arr); Assert.Empty(mass.arr);
		group.inRangeProbability = mass.inRangeProbability = 1f;
		// RestartRespawn lets both spawners roll again, now with probability 1.
		group.SendMessage("RestartRespawn"); mass.SendMessage("RestartRespawn");
		Run(4f);
		Assert.Single(group.arr); Assert.NotEmpty(mass.arr);
	}

	[Fact]
	public void WaypointsRegisterLinkByVisibilityAndLeaveWhenDisabled()
	{
		AutoWayPoint a = null, b = null, c = null;
		Build(() =>
		{
			Level(); MakePlayer(new Vector3(100f, 0f, 0f));
			// a and b are 10 m apart along x. c is 10 m from a along z, with a wall across z 5
			// between them.
			a = Point("A", new Vector3(0f, 0.5f, 0f)); b = Point("A", new Vector3(10f, 0.5f, 0f));
			c = Point("A", new Vector3(0f, 0.5f, 10f)); c.useOnlyIfVisible = true;
			// The group B point at x 9 is close to b but in another group.
			Point("B", new Vector3(9f, 0.5f, 0f));
			Wall(new Vector3(0f, 1f, 5f), new Vector3(4f, 3f, 0.5f));
		});
		Step();
		Assert.Equal(4, LevelStatus.waypoints.Count);
		// Links form only within group A and only along a clear line. The a-to-c line crosses the
		// wall, while c's line to b passes x 5 at z 5, outside the wall's -2 to 2 span, so both a
		// and c see just b.
		Assert.Equal(new[] { b }, a.connected.ToArray());
		Assert.Equal(new[] { b }, c.connected.ToArray());
		// From (8, 1), b is about 2.2 m away and a about 8.1 m, so b is the closest point in group
		// A.
		Assert.Same(b, LevelStatus.FindClosest(new Vector3(8f, 0f, 1f), "A"));
		b.gameObject.SetActive(false);
		// Deactivating b removes it from the registry at once, with no Step, and a becomes
		// closest.
		Assert.Equal(3, LevelStatus.waypoints.Count);
		Assert.Same(a, LevelStatus.FindClosest(new Vector3(8f, 0f, 1f), "A"));
	}

	[Fact]
	public void OneRandomFaceKeptAfterReEnableAndStartPose()
	{
		GameObject man = null; GameObject[] faces = new GameObject[3]; Animator animator = null;
		Build(() =>
		{
			man = Obj("Man", Vector3.zero);
			// Three faces sit as children under one character.
			for (int i = 0; i < 3; i++) faces[i] = Obj("Face" + i, Vector3.zero, man);
			Add<RandomCharacter>(man, r => r.faces = faces);
			animator = man.AddComponent<Animator>();
			Add<AnimatorPoseSelector>(man, p => p.poseOnStart = AvatarPose.Crouch);
		});
		Step();
		GameObject face = Array.Find(faces, f => f.activeSelf);
		Assert.Single(Array.FindAll(faces, f => f.activeSelf));
		// All faces are forced on, then the character is cycled off and on. Only the face chosen
		// at start is active again.
		foreach (GameObject f in faces) f.SetActive(true);
		man.SetActive(false); man.SetActive(true);
		Assert.Equal(new[] { face }, Array.FindAll(faces, f => f.activeSelf));
		// The Crouch pose reaches the Animator as the integer 2.
		Assert.Equal(2, animator.GetInteger("pose"));
	}

	[Fact]
	public void HostagesAndHuntersGetOwnSpawnerCopiesThenZombies()
	{
		HostagesHuntersZombies hhz = null; GameObject root = null;
		Build(() =>
		{
			Level(); Sky(); MakePlayer(Vector3.zero);
			GameObject hostage = Engine.Prefab("Hostage");
			hostage.AddComponent<CharacterDamage>();
			root = Obj("Respawns", Vector3.zero);
			// The root holding the reusable spawners starts inactive.
			root.SetActive(false);
			EnemyMassRespawn[] reuse = new EnemyMassRespawn[4];
			// Four spawners are placed from x 500 in 10 m steps, all using the hostage prefab.
			for (int i = 0; i < 4; i++) reuse[i] = Add<EnemyMassRespawn>(Obj("R" + i, new Vector3(500f + 10f * i, 0f, 0f), root), r => r.randomEnemy[0].enemyPrefab = new[] { hostage });
			hhz = Add<HostagesHuntersZombies>(Obj("HHZ", Vector3.zero), h => { h.respawnsToReuse = reuse; h.respawnsRoot = root; h.hunterPrefabs = new[] { hostage }; h.zombiesPrefabs = new[] { hostage }; });
		});
		Step();
		// Quest index 2 starts the hostages and hunters stage.
		GameStatus.currQuestIndex = 2;
		Run(1f);
		Transform made = GameObject.Find("HostagesHuntersRespawns").transform;
		Assert.Equal(4, made.childCount);
		string[] names = new string[4];
		for (int i = 0; i < 4; i++) names[i] = made.GetChild(i).name;
		// The set of names has four members, so each of the four copies has its own name.
		Assert.Equal(4, new System.Collections.Generic.HashSet<string>(names).Count);
		GameStatus.currQuestIndex = 3;
		Step();
		Assert.Equal(8, made.childCount);
		// At quest 3 four more copies are added, making eight. The original root is left with no
		// children.
		Assert.Equal(0, root.transform.childCount);
		// The last quest done: the new spawners go.
		hhz.maxQuestIndex = 3;
		// Only the fourth quest is marked done, matching maxQuestIndex 3.
		LevelStatus.gameStatus.levels[0].quests = new[] { new Quests(), new Quests(), new Quests(), new Quests { questState = QuestState.Done } };
		Step();
		Assert.True(made == null);
	}

	[Fact]
	public void SiegeTakesOverTheAiZoneAndHandsItBackOnLeaving()
	{
		BaseSeige siege = null; GameObject[] picks = new GameObject[2]; GameObject obj = null; Player player = null;
		Build(() =>
		{
			Level(); Sky(); player = MakePlayer(new Vector3(0f, 0f, 10f));
			picks[0] = Obj("A", Vector3.zero); picks[1] = Obj("B", Vector3.zero); obj = Obj("Camp", Vector3.zero);
			foreach (GameObject go in new[] { picks[0], picks[1], obj }) go.SetActive(false);
			siege = Add<BaseSeige>(Obj("Siege", Vector3.zero), b => { b.randomObjects = picks; b.@object = obj; b.maxLevelEnemies = 7; });
		});
		// Time 0.5 lies outside the siege window, so nothing starts yet.
		LevelStatus.skySystem.time = 0.5f;
		Run(1.5f);
		// Before the siege, the AI zone is 1.
		Assert.Equal(1, LevelStatus.aiZone);
		// The sky clock reaches the siege's window.
		LevelStatus.skySystem.time = siege.time + 0.01f;
		Run(1f);
		Assert.Equal(2, LevelStatus.aiZone);
		Assert.Equal(7, LevelStatus.maxEnemies);
		// Exactly one of the random objects is switched on, along with the camp object.
		Assert.Single(Array.FindAll(picks, p => p.activeSelf));
		Assert.True(obj.activeSelf);
		// Moving the player 300 m away ends the siege: the zone returns to 1 and the enemy limit
		// to 0.
		player.transform.position = new Vector3(0f, 0f, 300f);
		Run(1.5f);
		Assert.Equal(1, LevelStatus.aiZone);
		Assert.Equal(0, LevelStatus.maxEnemies);
	}

	[Fact]
	public void SpawnedFriendFiresTheTriggerAndDangerZoneScaresAnNpc()
	{
		GameObject friend = null, stranger = null; Trigger action = null; AudioClip ring = new AudioClip("ring", 1f); EnemyAI npc = null;
		Build(() =>
		{
			Level(); MakePlayer(new Vector3(300f, 0f, 0f));
			// The spawner is disabled, so it never spawns and only serves as the list of its
			// units.
			EnemyRespawn spawner = Add<EnemyRespawn>(Obj("FriendSpawner", new Vector3(0f, 0f, 50f)), r => r.enabled = false);
			friend = Walker("Friend", new Vector3(0f, 0f, -5f), "Friend");
			// The stranger shares the Friend tag but is never added to the spawner.
			stranger = Walker("Stranger", new Vector3(0f, 0f, -5f), "Friend");
			// FriendlyAI is disabled on both so they stay wherever the test moves them.
			foreach (GameObject f in new[] { friend, stranger }) Add<FriendlyAI>(f, a => a.enabled = false);
			spawner.AddEnemy(friend);
			GameObject t = Obj("Trigger", Vector3.zero);
			t.AddComponent<AudioSource>();
			action = Add<Trigger>(t, tr => tr.triggerSound = ring);
			GameObject zone = Obj("Zone", Vector3.zero);
			Add<BoxCollider>(zone, b => { b.isTrigger = true; b.size = new Vector3(4f, 4f, 4f); });
			// The 4 m trigger around the origin is linked to the spawner and to the trigger object
			// it fires.
			Add<DesuredAITrigger>(zone, d => { d.enemyRespawn = spawner; d.actionObject = t; });
			GameObject wolf = Obj("Wolf", new Vector3(100f, 0f, -10f));
			GameObject danger = Obj("Danger", new Vector3(100f, 0f, 0f));
			Add<BoxCollider>(danger, b => { b.isTrigger = true; b.size = new Vector3(4f, 4f, 4f); });
			// The danger zone at x 100 names the wolf, 10 m behind it at z -10, as the threat.
			Add<DangerSender>(danger, d => d.enemyTransform = wolf.transform);
			Point("N", new Vector3(100f, 0f, -15f)); Point("N", new Vector3(100f, 0f, 25f));
			npc = Soldier(new Vector3(100f, 0f, 0f), e => e.waypointsGroupName = "N");
			// The Friend tag lets the npc count as a visitor to the danger trigger it stands in.
			npc.tag = "Friend";
		});
		stranger.transform.position = Vector3.zero;
		Run(0.2f);
		// The stranger enters the trigger without firing it, because only the spawner's own units
		// count.
		Assert.NotSame(ring, action.GetComponent<AudioSource>().clip);
		friend.transform.position = Vector3.zero;
		Run(0.2f);
		Assert.Same(ring, action.GetComponent<AudioSource>().clip);
		Run(3f);
		// The npc moves away from the wolf, toward the group N point at z 25.
		Assert.True(npc.transform.position.z > 3f, "flees away from the wolf: " + npc.transform.position);
	}

	[Fact]
	public void AStarUnitWalksTheStandInPath()
	{
		EnemyAI ai = null;
		Build(() =>
		{
			Level(); MakePlayer(new Vector3(300f, 0f, 0f));
			Point("A", new Vector3(6f, 0f, 8f));
			ai = Soldier(Vector3.zero, e => { e.usePathfinding = EnemyPathType.AStar; e.waypointsGroupName = "A"; });
			// An AIPath component is added to the soldier after it is built.
			ai.gameObject.AddComponent<AIPath>();
		});
		Run(5f);
		// Within five seconds the soldier reaches the single waypoint, about 10 m away diagonally.
		Assert.True(Flat(ai.transform.position, new Vector3(6f, 0f, 8f)) < 2f, "at the waypoint: " + ai.transform.position);
	}

	[Fact]
	public void WallBlocksSightAndADeadTargetIsDropped()
	{
		EnemyAI ai = null; GameObject friend = null; GameObject wall = null;
		Build(() =>
		{
			Level(); MakePlayer(new Vector3(300f, 0f, 0f));
			friend = Walker("Friend", new Vector3(0f, 0f, 15f), "Friend");
			// The friend gets the same 1.2 by 2.2 by 1.2 m hit box that Target gives the player.
			friend.AddComponent<BoxCollider>().size = new Vector3(1.2f, 2.2f, 1.2f);
			ai = Soldier(Vector3.zero);
			Wall(new Vector3(0f, 1.5f, 8f), new Vector3(4f, 3f, 0.5f));
			// A handle to the wall is kept so the test can remove it later.
			wall = GameObject.Find("Wall");
		});
		Run(2f);
		Assert.False(ai.wasDetected, "the wall hides the friend");
		UnityEngine.Object.Destroy(wall);
		Run(1f);
		// With the wall gone, the friend is detected within a second.
		Assert.True(ai.wasDetected);
		UnityEngine.Object.Destroy(friend);
		Run(1f);
		Assert.False(ai.wasDetected, "a dead target is dropped");
		// Once its target is destroyed, the soldier also stops aiming.
		Assert.False(ai.GetComponent<AIAnimation>().aim);
	}

	[Fact]
	public void TooCloseTargetMakesTheEnemyBackOff()
	{
		EnemyAI ai = null;
		// The player stands only 1.6 m in front of the soldier.
		Build(() => { Level(); Target(new Vector3(0f, 0f, 1.6f)); ai = Soldier(Vector3.zero); });
		Run(0.3f);
		// Within 0.3 s the soldier steps back past z -0.5.
		Assert.True(ai.transform.position.z < -0.5f, "backs off: " + ai.transform.position);
	}

	[Fact]
	public void SpawnersRejectBadPrefabsAndKeepTheEnemyLimit()
	{
		EnemyRespawn empty = null, mixed = null, group = null; EnemyMassRespawn mass = null;
		Build(() =>
		{
			Level(); Sky(); MakePlayer(Vector3.zero);
			GameObject soldier = SoldierPrefab(), friend = Engine.Prefab("Friend");
			// The friend prefab's damage component is marked as not an enemy.
			friend.AddComponent<CharacterDamage>().isEnemy = false;
			// This spawner has no prefabs at all.
			empty = Add<EnemyRespawn>(Obj("Empty", Vector3.zero));
			mixed = Group(new Vector3(0f, 0f, 20f), 1, soldier);
			// A list mixing the soldier with the non-enemy friend.
			mixed.randomEnemy[0].enemyPrefab = new[] { soldier, friend };
			group = Group(new Vector3(0f, 0f, 20f), 3, soldier);
			mass = Add<EnemyMassRespawn>(Obj("Mass", new Vector3(0f, 0f, -20f)), r =>
			{
				RandomMassEnemy e = r.randomEnemy[0];
				e.enemyPrefab = new[] { soldier }; e.respawnRate = 0.5f; e.startRateEnemies = 1;
				e.respawnPoint = new[] { r.gameObject };
			});
		});
		// The enemy limit of 2 is set after Build but before any time runs.
		LevelStatus.maxEnemies = 2;
		Run(6f);
		Assert.False(empty.enabled);
		Assert.False(mixed.enabled);
		// Each bad spawner disables itself and logs exactly one error.
		Assert.Equal(2, Engine.Log.FindAll(l => l.StartsWith("Error:")).Count);
		// The three-unit group cannot fit under the limit of two and spawns nothing.
		Assert.Empty(group.arr);
		// The trickle spawner fills up to the limit of two, and the level count agrees.
		Assert.Equal(2, mass.arr.Count);
		Assert.Equal(2, LevelStatus.enemyAliveCount);
	}

	[Fact]
	public void SpawnedSentryGunTakesTheSpawnersRangeAndShoots()
	{
		EnemyMassRespawn mass = null; Player player = null;
		Build(() =>
		{
			Level(); Sky(); player = Target(Vector3.zero);
			GameObject turret = Engine.Prefab("Turret");
			turret.AddComponent<SentryGun>();
			// The turret carries the same gun as the soldiers.
			Gun(turret, new Vector3(0f, 0f, 0.5f));
			mass = Add<EnemyMassRespawn>(Obj("Mass", new Vector3(0f, 1f, 20f)), r =>
			{
				r.randomEnemy[0].enemyPrefab = new[] { turret }; r.randomEnemy[0].minNumberOfEnemies = r.randomEnemy[0].maxNumberOfEnemies = 1;
				r.randomEnemy[0].respawnPoint = new[] { r.gameObject };
				// The spawner passes its own 40 m attack range on to each unit it spawns.
				r.setAttackRange = true; r.attackRange = 40f;
			});
		});
		Run(4f);
		Assert.Equal(40f, mass.arr[0].GetComponent<SentryGun>().attackRange);
		// The turret, 20 m from the player, shoots the player within four seconds.
		Assert.True(player.playerHealth.hitPoints < player.playerHealth.maximumHitPoints, "the turret shot the player");
	}
}

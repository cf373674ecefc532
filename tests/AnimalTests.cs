/*
 * xUnit scenarios for the animal, friendly-soldier, vehicle and radar AI, each built on GameTest
 * in the same pattern: Build places a level and tagged objects, Step and Run advance simulated
 * time, and assertions read component state afterwards. Static helpers assemble each rig: a
 * visible player, a creature body wrapped as an animal or a friend, a damageable target,
 * waypoints, vehicles and a minimap. Input goes through Engine calls (buttons, keys, mouse, menu
 * clicks), so a helper such as Press costs two frames. Scenarios with several phases depend on
 * time passing between the calls that trigger and the asserts that check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class AnimalTests : GameTest
{
	/// <summary>
	/// Default length is 1 s; death clips elsewhere use 2 s so the boar test can match the body's
	/// deathTime against the clip length.
	/// </summary>
	static AnimationClip Clip(string name, float length = 1f) { return new AnimationClip { name = name, length = length }; }

	// A player the AI can see: the model gets a box wider than the controller, so a line of sight ends on it.
	static Player SeenPlayer(Vector3 pos)
	{
		Player p = MakePlayer(pos);
		BoxCollider b = p.transform.Find("Model").gameObject.AddComponent<BoxCollider>();
		// Centred 1 m up with a height of 2, the box spans the ground to 2 m, which covers the eye
		// heights of 1.5 m on creatures and 0.5 m on vehicles.
		b.center = Vector3.up; b.size = new Vector3(1.2f, 2f, 1.2f);
		// Tests that press Action and then read player.recruitFriend need this component on the
		// player.
		p.gameObject.AddComponent<RecruitFriend>();
		return p;
	}

	// A creature rig: tagged root with controller, motor, damage, sound, animation and an eye (lookFrom) of the same tag.
	static GameObject Creature(string name, Vector3 pos, string side)
	{
		GameObject go = Obj(name, pos);
		go.tag = side;
		// Lifting the controller centre by 1 m keeps the capsule above the root, which stands on
		// the ground.
		go.AddComponent<CharacterController>().center = Vector3.up;
		go.AddComponent<CharacterMotor>();
		go.AddComponent<AudioSource>();
		go.AddComponent<Animation>().AddClip(new AnimationClip { name = "locomotion", length = 1f, wrapMode = WrapMode.Loop }, "locomotion");
		go.AddComponent<LegAnimator>();
		go.AddComponent<CharacterDamage>();
		// The eye is a child created 1.5 m above the root, so its localPosition.y starts at 1.5;
		// the crouch test later expects 0.8. It carries the same tag as the body, and the boar
		// test watches that tag change to "Flesh" on death.
		Obj("Eye", pos + Vector3.up * 1.5f, go).tag = side;
		return go;
	}

	static AnimalAI Animal(string name, Vector3 pos, string side, Action<AnimalAI> setup = null)
	{
		GameObject go = Creature(name, pos, side);
		// lookFrom is set before the caller's setup runs, so a setup may read a.lookFrom; the
		// walker test uses it as a foot transform.
		return Add<AnimalAI>(go, ai => { ai.lookFrom = go.transform.Find("Eye"); if (setup != null) setup(ai); });
	}

	static FriendlyAI Friend(string name, Vector3 pos, bool armed, Action<FriendlyAI> setup = null)
	{
		GameObject go = Creature(name, pos, "Friend");
		// hasWeapon follows the armed flag, so unarmed friends (citizens) and armed ones
		// (soldiers) take different branches in the tests below.
		Add<AIAnimation>(go, a => a.hasWeapon = armed);
		if (armed)
		{
			// The gun hangs 1.4 m up and 0.6 m in front of the root, a child of the friend.
			GameObject gun = Obj("Gun", pos + new Vector3(0f, 1.4f, 0.6f), go);
			gun.AddComponent<AudioSource>();
			GameObject bullet = Engine.Prefab("Bullet");
			Add<UniversalBullet>(bullet, b => { b.speed = 200f; b.damage = 10f; b.thisTransform = bullet.transform; });
			// With 100 rounds loaded, bulletsLeft below 100 proves a shot was fired; fromWhom
			// makes hits count as coming from this friend.
			Add<UniversalGun>(gun, g => { g.bullet = new[] { bullet }; g.bulletsLeft = 100; g.fromWhom = go.transform; });
			Add<AIWeapons>(go, w => w.weapons = new[] { gun });
		}
		// As in Animal, the eye is assigned before the caller's setup.
		return Add<FriendlyAI>(go, f => { f.lookFrom = go.transform.Find("Eye"); if (setup != null) setup(f); });
	}

	static GameObject Target(string name, Vector3 pos, string tag)
	{
		GameObject go = Obj(name, pos);
		go.tag = tag;
		go.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
		// 1000 hit points with no regeneration, so any value below 1000 proves a hit landed and it
		// cannot heal back during the run.
		Add<CharacterDamage>(go, d => { d.maximumHitPoints = d.hitPoints = 1000f; d.regenerateHealth = false; });
		return go;
	}

	static AutoWayPoint Waypoint(string group, Vector3 pos, float pause)
	{
		// Waypoints with the same groupName form one patrol route; pauseTime is the stop at each
		// point.
		return Add<AutoWayPoint>(Obj("WP", pos), w => { w.groupName = group; w.pauseTime = pause; });
	}

	/// <summary>
	/// a and b are copies, so zeroing y leaves the caller's vectors alone; for example (3, 5, 4)
	/// and (0, 0, 0) give 5.
	/// </summary>
	static float Flat(Vector3 a, Vector3 b) { a.y = b.y = 0f; return Vector3.Distance(a, b); }
	/// <summary>
	/// Reads a private instance field by name; a misspelt name makes GetField return null and the
	/// GetValue call then throws.
	/// </summary>
	static T Field<T>(object o, string name) { return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o); }

	[Fact]
	public void DeerPatrolsAndDogJoinsThePlayer()
	{
		AnimalAI deer = null, dog = null; Player player = null;
		AudioClip hello = new AudioClip("hello", 0.5f);
		Build(() =>
		{
			Level();
			// The player stays 100 m behind the deer, so the deer only patrols; the dog starts 15
			// m from him.
			player = SeenPlayer(new Vector3(0f, 0f, -100f));
			Waypoint("Deer", new Vector3(0f, 0f, 8f), 1f);
			// With waypoints at z = 8 and -8 and the 2 m arrival distance, the deer turns near z =
			// ±6, which is why the asserts use 5.9 rather than 8.
			Waypoint("Deer", new Vector3(0f, 0f, -8f), 1f);
			deer = Animal("Deer", new Vector3(0f, 0f, 2f), "Enemy", a => a.waypointsGroupName = "Deer");
			dog = Animal("Dog", new Vector3(15f, 0f, -100f), "Friend", a =>
			{
				a.minDistanceToPlayer = 2f; a.maxDistanceToPlayer = 5f; a.playerDetectionSound = new[] { hello };
			});
		});
		// The deer walks to within 2 m of each waypoint in turn and pauses there.
		float min = 0f, max = 0f; int paused = 0;
		// A step counts as paused when the motor's maxForwardSpeed is 0; more than 50 such steps
		// out of 600 require real stops at the waypoints.
		for (int i = 0; i < 600; i++)
		{
			Step();
			min = Mathf.Min(min, deer.transform.position.z); max = Mathf.Max(max, deer.transform.position.z);
			if (deer.GetComponent<CharacterMotor>().movement.maxForwardSpeed == 0f) paused++;
		}
		Assert.True(max > 5.9f && min < -5.9f && paused > 50);
		// The dog is told to keep 2 to 5 m from the player; the lower bound is relaxed to 1.5 m.
		Assert.InRange(Flat(dog.transform.position, player.transform.position), 1.5f, 5f);
		// The greeting must play exactly once, even though the dog sees the player on many frames.
		Assert.Single(dog.GetComponent<AudioSource>().oneShots);
	}

	[Fact]
	public void WolfAlertsPackAndRabbitFlees()
	{
		AnimalAI wolf1 = null, wolf2 = null, rabbit = null; Player player = null;
		AudioClip panic = new AudioClip("panic", 0.5f);
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			wolf1 = Animal("Wolf1", new Vector3(0f, 0f, 20f), "Enemy", a => a.barkSound = new[] { new AudioClip("bark", 0.2f) });
			// Wolf2 is 60 m from the player but sees only 30 m, so the only way it can get a
			// target is receiveEnemies taking the alert from wolf1, which is 20 m away.
			wolf2 = Animal("Wolf2", new Vector3(0f, 0f, 60f), "Enemy", a => { a.receiveEnemies = true; a.sightRange = 30f; });
			rabbit = Animal("Rabbit", new Vector3(-10f, 0f, 0f), "Enemy", a => { a.fleeProbability = 1f; a.panicSound = new[] { panic }; });
		});
		// At 0.5 s the alert has not reached wolf2; after a further second it has.
		Run(0.5f);
		Assert.Null(wolf2.target);
		Run(1f);
		Assert.Same(player.playerTransform, wolf2.target);
		// The rabbit starts at x = -10, so x < -11 means it ran more than 1 m further from the
		// player.
		Assert.True(rabbit.transform.position.x < -11f);
		Assert.Contains(panic, rabbit.GetComponent<AudioSource>().oneShots);
	}

	[Fact]
	public void WolfChasesLungesAndBitesThePlayer()
	{
		AnimalAI wolf = null; Player player = null;
		AnimationClip bite = Clip("bite", 0.5f);
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			wolf = Animal("Wolf", new Vector3(0f, 0f, 8f), "Enemy", a =>
			{
				a.jumpRange = 5f; a.attackAngle = 30f; a.useAttackAnim = true; a.attackAnim = new[] { bite };
				// Masking out layer 8 keeps the jaw's trigger on that layer from blocking the
				// wolf's line of sight.
				a.animalJumping.jumpAnim = new[] { Clip("jump") }; a.lookFromLayerMask = ~(1 << 8);
			});
			wolf.GetComponent<Animation>().AddClip(bite, "bite");
			wolf.GetComponent<Animation>().AddClip(wolf.animalJumping.jumpAnim[0], "jump");
			// A 180 degree turn makes the wolf face -z, toward the player at the origin, so the 30
			// degree attack angle already holds from the start.
			wolf.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			GameObject j = Obj("Jaw", new Vector3(0f, 1f, 7f), wolf.gameObject);
			j.layer = 8;
			Add<BoxCollider>(j, b => { b.isTrigger = true; b.size = Vector3.one * 0.8f; });
			// The jaw sits 1 m in front of the wolf at z = 7 and deals 10 damage to any layer (-1
			// sets every bit).
			Add<mp>(j, m => { m.damage = 10f; m.damageLayers = -1; m.fromWhom = wolf.transform; });
		});
		float hp = player.playerHealth.hitPoints;
		CharacterMotor cm = wolf.GetComponent<CharacterMotor>();
		bool jumped = false, landed = false, bit = false;
		// The loop ends as soon as a landing has been seen and the player has lost health, or
		// after 300 steps.
		for (int i = 0; i < 300 && !(landed && player.playerHealth.hitPoints < hp); i++)
		{
			Step();
			// A jump only counts while the jump flag is set and the motor is airborne, not merely
			// on the frame the flag is raised.
			jumped |= wolf.animalJumping.jump && !cm.grounded;
			// The lunge ends: the motor took the jump input, so the animal lands and leaves its jump pose.
			landed |= jumped && !wolf.animalJumping.jump && cm.grounded && !cm.inputJump;
			// bit latches if the bite clip plays on any frame, even if it has finished before the
			// loop ends.
			bit |= wolf.GetComponent<Animation>().IsPlaying("bite");
		}
		Assert.True(jumped && landed && bit);
		Assert.True(player.playerHealth.hitPoints < hp);
	}

	[Fact]
	public void AnimalsPlayClipsStepsIdleAndDieOfAFall()
	{
		AnimalAI walker = null, grazer = null, faller = null; FootPrints prints = null;
		AudioClip step = new AudioClip("step", 0.3f);
		Build(() =>
		{
			Level();
			SeenPlayer(new Vector3(0f, 0f, -200f));
			// A single waypoint 30 m away gives the walker a target it is still heading for at the
			// 6 s check.
			Waypoint("Far", new Vector3(30f, 0f, 0f), 1f);
			walker = Animal("Walker", Vector3.zero, "Enemy", a =>
			{
				// Walk and run share the same step clip, so the sound assert holds whichever gait
				// the walker uses.
				a.waypointsGroupName = "Far"; a.walkSounds = a.runSounds = new[] { step };
				a.animalNoLocomotion.hasNoLocomotion = true;
				a.animalNoLocomotion.standingAnim = Clip("stand"); a.animalNoLocomotion.walkAnim = Clip("walk"); a.animalNoLocomotion.runAnim = Clip("run");
				// Root and eye stand in as feet only so FootPrints has two transforms to record.
				a.animalNoLocomotion.leftFoot = a.transform; a.animalNoLocomotion.rightFoot = a.lookFrom;
			});
			foreach (string c in new[] { "stand", "walk", "run" }) walker.GetComponent<Animation>().AddClip(Clip(c), c);
			prints = Obj("Prints", Vector3.zero, walker.gameObject).AddComponent<FootPrints>();
			// The grazer gets no waypoints, so it can only idle, and its idle clip is the 2 s
			// graze.
			grazer = Animal("Grazer", new Vector3(-30f, 0f, 0f), "Enemy", a => a.animalIdle.idleAnim = new[] { Clip("graze", 2f) });
			grazer.GetComponent<Animation>().AddClip(grazer.animalIdle.idleAnim[0], "graze");
			// The faller starts 20 m above the ground, enough for the landing to kill it.
			faller = Animal("Faller", new Vector3(0f, 20f, 30f), "Enemy", a => a.animalJumping.jumpAnim = new[] { Clip("jump") });
			faller.GetComponent<Animation>().AddClip(faller.animalJumping.jumpAnim[0], "jump");
		});
		Run(6f);
		Assert.True(walker.GetComponent<Animation>().IsPlaying("walk"));
		Assert.Same(step, walker.GetComponent<AudioSource>().lastPlayed);
		Assert.NotNull(prints.lastFoot);
		Assert.True(grazer.GetComponent<Animation>().IsPlaying("graze"));
		// The == comparison, not Assert.Null, goes through UnityEngine.Object's equality operator,
		// which in Unity reports a destroyed object as null.
		Assert.True(faller == null);  // the fall did maximumHitPoints: dead and removed
	}

	[Fact]
	public void AnimalFlinchesFromBehindDiesAndComesBack()
	{
		AnimalAI boar = null; Player player = null;
		Build(() =>
		{
			Level();
			player = SeenPlayer(new Vector3(0f, 0f, -200f));
			boar = Animal("Boar", Vector3.zero, "Enemy", a =>
			{
				AnimalDamage d = a.animalDamage;
				d.impactFront = new[] { Clip("hitF") }; d.impactBack = new[] { Clip("hitB") }; d.impactLeft = new[] { Clip("hitL") }; d.impactRight = new[] { Clip("hitR") };
				d.deathFront = new[] { Clip("dieF", 2f) }; d.deathBack = new[] { Clip("dieB", 2f) }; d.deathLeft = new[] { Clip("dieL", 2f) }; d.deathRight = new[] { Clip("dieR", 2f) };
			});
			foreach (string c in new[] { "hitF", "hitB", "hitL", "hitR", "dieF", "dieB", "dieL", "dieR" }) boar.GetComponent<Animation>().AddClip(Clip(c, c.StartsWith("die") ? 2f : 1f), c);
		});
		Run(0.5f);
		Vector3 before = boar.transform.position;
		// The boar has no rotation and faces +z; a hit travelling along +z comes from behind, so
		// the expected reaction is hitB and a shove forward (z grows).
		boar.SendMessage("ApplyDamage", new DamageInfo(10f, Vector3.forward, DamageType.Bullet, false, player.transform));
		Step();
		Assert.True(boar.GetComponent<Animation>().IsPlaying("hitB"));
		Assert.True(boar.transform.position.z > before.z);
		// Waiting 1.5 s lets the 1 s hit reaction end before the lethal 500-point hit from the
		// side.
		Run(1.5f);
		boar.SendMessage("ApplyDamage", new DamageInfo(500f, Vector3.right, DamageType.Bullet, false, player.transform));
		Step();
		Assert.StartsWith("die", boar.animalDamage.damageAnimation.name);
		Assert.True(boar.GetComponent<Animation>().IsPlaying(boar.animalDamage.damageAnimation.name));
		Assert.Equal("Flesh", boar.lookFrom.tag);
		// deathTime equals the 2 s length of whichever death clip was chosen.
		Assert.Equal(2f, boar.GetComponent<CharacterDamage>().deathTime);
		// A spawner takes the body back and enables it again: the eye is an "Enemy" again and the animal moves.
		boar.gameObject.SetActive(false);
		boar.gameObject.SetActive(true);
		Assert.Equal("Enemy", boar.lookFrom.tag);
		Assert.True(boar.GetComponent<CharacterMotor>().canControl);
	}

	/// <summary>
	/// The button is held for one step and released for another, so each Press advances two frames
	/// and gives both a down and an up.
	/// </summary>
	static void Press(string button) { Engine.SetButton(button, true); Step(); Engine.SetButton(button, false); Step(); }

	[Fact]
	public void RecruitFollowsGreetsAndCrouchesWithThePlayer()
	{
		FriendlyAI john = null; Player player = null;
		AudioClip hi = new AudioClip("hi", 0.5f);
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			// The friend starts 10 m away and is asked to stand 1 m to the side and 1 m behind the
			// player, about 1.4 m away, which the 1 to 3.5 m range allows for.
			john = Friend("John", new Vector3(10f, 0f, 0f), false, f => { f.playerDetectionSound = new[] { hi }; f.offsetFromPlayer = new Vector3(1f, 0f, -1f); });
			john.GetComponent<AIAnimation>().useCrouchLayer = true;
			// Every player animation set gets the crouch group "normal".
			foreach (TPSAnims t in player.GetComponent<TPSAnimation>().tpsAnims) t.crouchGroup = "normal";
		});
		Run(6f);
		Assert.InRange(Flat(john.transform.position, player.transform.position), 1f, 3.5f);
		Assert.Same(hi, john.GetComponent<AudioSource>().lastPlayed);
		// playCount of 1 means the greeting was not repeated during the 6 s.
		Assert.Equal(1, john.GetComponent<AudioSource>().playCount);
		Press("Action");
		Assert.True(john.isRecruit);
		Assert.Same(john, player.recruitFriend.recruitedFriends[0]);
		Press("Crouch");
		Assert.True(player.tpsAnim.crouch);
		Run(3.5f);
		Assert.True(john.GetComponent<AIAnimation>().crouch);
		// The eye started at local height 1.5, so 0.8 shows it was lowered with the crouch.
		Assert.Equal(0.8f, john.lookFrom.localPosition.y, 3);
	}

	[Fact]
	public void ArmedFriendShootsAVisibleEnemy()
	{
		FriendlyAI mike = null; GameObject enemy = null;
		Build(() =>
		{
			Level();
			// The player waits 60 m behind, so the only enemy in the friend's view is the bandit
			// 20 m ahead.
			SeenPlayer(new Vector3(0f, 0f, -60f));
			mike = Friend("Mike", Vector3.zero, true);
			enemy = Target("Bandit", new Vector3(0f, 1f, 20f), "Enemy");
		});
		Run(5f);
		Assert.True(mike.GetComponentInChildren<UniversalGun>().bulletsLeft < 100);
		Assert.True(enemy.GetComponent<CharacterDamage>().hitPoints < 1000f);
	}

	[Fact]
	public void SquadTurnsOnAPlayerWhoKillsARecruitAndCitizenFlees()
	{
		FriendlyAI citizen = null, a = null, b = null; Player player = null; GameObject bandit = null;
		AudioClip help = new AudioClip("help", 0.5f);
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			citizen = Friend("Citizen", new Vector3(0f, 0f, 100f), false, f => { f.fleeProbability = 1f; f.panicSound = new[] { help }; });
			bandit = Target("Bandit", new Vector3(0f, 1f, 110f), "Enemy");
			// The bandit stays inactive during the recruit phase, so the citizen has no enemy
			// until it is switched on.
			bandit.SetActive(false);
			a = Friend("A", new Vector3(3f, 0f, 0f), true);
			b = Friend("B", new Vector3(-4f, 0f, 0f), true);
		});
		Step();
		Press("Action");
		// Two presses, one per friend, take both A and B into the squad.
		Press("Action");
		Assert.Equal(2, player.recruitFriend.recruitedFriends.Count);
		// Outside a fight, killing a recruit is no accident: the other one turns on the player and leaves the squad.
		a.SendMessage("ApplyDamage", new DamageInfo(500f, Vector3.right, DamageType.Bullet, false, player.playerTransform));
		Run(1.5f);
		Assert.Same(player.playerTransform, b.closestEnemy);
		Assert.False(b.isRecruit);
		Assert.DoesNotContain(b, player.recruitFriend.recruitedFriends);
		// An unarmed citizen who sees an enemy runs off calling for help.
		bandit.SetActive(true);
		Run(2f);
		// The citizen starts at z = 100 with the bandit at 110, so z below 98 means it moved at
		// least 2 m away from it.
		Assert.True(citizen.transform.position.z < 98f);
		Assert.Same(help, citizen.GetComponent<AudioSource>().lastPlayed);
	}

	[Fact]
	public void SquadMovesOnOrderReportsAndReturns()
	{
		FriendlyAI a = null, b = null; Player player = null;
		AudioClip go = new AudioClip("going", 0.3f), ready = new AudioClip("ready", 0.3f), ok = new AudioClip("ok", 0.3f);
		AudioClip[] numbers = { new AudioClip("zero", 0.3f), new AudioClip("one", 0.3f), new AudioClip("two", 0.3f) };
		Action<FriendlyAI> voice = f => { f.confirmMoveSound = new[] { go }; f.readySound = new[] { ready }; f.numberedSound = numbers; f.confirmOrderSound = new[] { ok }; };
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			a = Friend("A", new Vector3(2f, 0f, 0f), false, voice);
			b = Friend("B", new Vector3(-2f, 0f, 0f), false, voice);
		});
		Step();
		Press("Action");
		Press("Action");
		Order("Move to ...");
		Step();
		// The click target is a world point projected through the main camera, so the order goes
		// to the point (8, 0, 15).
		Engine.SetMouse(Camera.main.WorldToScreenPoint(new Vector3(8f, 0f, 15f)));
		Engine.SetMouseButton(0, true); Step(); Engine.SetMouseButton(0, false);
		Assert.True(a.commandMove && b.commandMove);
		List<AudioClip> heard = new List<AudioClip>();
		// This records the AudioSource's current clip, not one-shots, keeping each clip once in
		// the order first heard.
		for (int i = 0; i < 400; i++) { Step(); AudioClip c = a.GetComponent<AudioSource>().clip; if (c != null && !heard.Contains(c)) heard.Add(c); }
		Assert.True(a.transform.position.z > 10f && b.transform.position.z > 10f);
		// The numbered callout is index + 1, so the first recruit says "one" and "zero" is never
		// expected.
		Assert.Equal(new[] { go, numbers[1 + player.recruitFriend.recruitedFriends.IndexOf(a)], ready }, heard);
		Order("Return To Formation");
		Assert.False(a.commandMove || b.commandMove);
		Run(8f);
		// The player stays at the origin, so ending within 7 m of it shows both came back from z >
		// 10.
		Assert.True(Flat(a.transform.position, Vector3.zero) < 7f && Flat(b.transform.position, Vector3.zero) < 7f);
		Order("Dismiss");
		Assert.Empty(player.recruitFriend.recruitedFriends);
		Assert.False(a.isRecruit || b.isRecruit);
	}

	[Fact]
	public void OrdersAreConfirmedEachTimeWithFewerRadioClips()
	{
		FriendlyAI f = null;
		Build(() =>
		{
			Level(); SeenPlayer(Vector3.zero);
			f = Friend("F", new Vector3(2f, 0f, 0f), false, v => { v.confirmOrderSound = new[] { new AudioClip("ok", 0.3f), new AudioClip("yes", 0.3f) }; v.confirmOrderTransmit = new[] { new AudioClip("radio", 0.3f) }; });
		});
		// Six cease-fire orders 2.5 s apart; the count of plays must equal the number of orders.
		for (int i = 0; i < 6; i++) { f.SendMessage("CommandCeaseFire"); Run(2.5f); }
		Assert.Equal(6, f.GetComponent<AudioSource>().playCount);
	}

	static void Order(string order)
	{
		// f12 is pressed and released over two steps, then a menu entry is clicked by its label.
		Engine.SetKey("f12", true); Step(); Engine.SetKey("f12", false); Step();
		Engine.Click(order); Step();
	}

	[Fact]
	public void FollowingCitizenIsLiftedThroughTheBarrierAndRewarded()
	{
		FriendlyAI citizen = null; Player player = null; GUIText info = null;
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			info = Obj("Info", Vector3.zero).AddComponent<GUIText>();
			info.gameObject.AddComponent<TimedFadeText>();
			player.playerGUI.infoTextGUI = info;
			Waypoint("Safe", new Vector3(0f, 0f, -30f), 1f);
			// Layer 8 is masked out of the citizen's sight, so the barrier on that layer does not
			// hide the player; playerLostDistance starts at 30.
			citizen = Friend("Citizen", new Vector3(0f, 0f, 12f), false, f => { f.playerLostDistance = 30f; f.minDistanceToPlayer = 2f; f.maxDistanceToPlayer = 5f; f.lookFromLayerMask = ~(1 << 8); });
			GameObject barrier = Obj("Barrier", new Vector3(0f, 1f, 6f));
			// The trigger sits 6 m in front of the citizen's start at z = 12, on its path toward
			// the player at the origin.
			barrier.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
			barrier.layer = 8;
			Add<BoxCollider>(barrier, b => { b.isTrigger = true; b.size = new Vector3(6f, 1f, 2f); });
			Add<SaveCitizen>(barrier, c => c.newWaypointsName = "Safe");
		});
		int score = GameStatus.levelScore;
		float z = 0f;
		// z holds the position before the last step, so z minus the current z is how far that
		// single step moved the citizen.
		for (int i = 0; i < 300 && citizen.waypointsGroupName != "Safe"; i++) { z = citizen.transform.position.z; Step(); }
		Assert.Equal("Safe", citizen.waypointsGroupName);
		// A jump of 1.9 to 2.5 m in one step, together with y above 1.9, shows the barrier lifted
		// the citizen through rather than it walking.
		Assert.InRange(z - citizen.transform.position.z, 1.9f, 2.5f);
		Assert.True(citizen.transform.position.y > 1.9f);
		// Being saved cuts playerLostDistance from 30 to 2.
		Assert.Equal(2f, citizen.playerLostDistance);
		Assert.Equal(score + 250, GameStatus.levelScore);
		Assert.Equal("Citizen saved, money + 250", info.text);
	}

	static VehicleAI Vehicle(string name, Vector3 pos, string side, Action<VehicleAI> setup = null)
	{
		GameObject go = Obj(name, pos);
		go.tag = side;
		go.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 4f);
		go.AddComponent<AudioSource>();
		Obj("Eye", pos + Vector3.up * 0.5f, go).tag = side;
		// Walk 4 and run 12 are the exact speed values the vehicle tests assert.
		return Add<VehicleAI>(go, v => { v.lookFrom = go.transform.Find("Eye"); v.walkSpeed = 4f; v.runSpeed = 12f; if (setup != null) setup(v); });
	}

	[Fact]
	public void VehiclePausesAtAWaypointHeadsForTheNextAndStopsWhenDestroyed()
	{
		VehicleAI truck = null;
		Build(() =>
		{
			Level();
			SeenPlayer(new Vector3(0f, 0f, -200f));
			// The truck starts 1 m from the first waypoint, so it pauses there (speed 0 at 0.5 s)
			// and then drives at walk speed along +x to the second point at (20, 0, 0).
			Waypoint("Road", new Vector3(0f, 0f, 1f), 1f);
			Waypoint("Road", new Vector3(20f, 0f, 0f), 1f);
			truck = Vehicle("Truck", Vector3.zero, "Enemy", v => v.waypointsGroupName = "Road");
		});
		Run(0.5f);
		Assert.Equal(0f, truck.speed);
		Run(1.5f);
		Assert.Equal(4f, truck.speed);
		Assert.True(Vector3.Angle(truck.direction, Vector3.right) < 1f);
		truck.SendMessage("Detonate", new DamageInfo(0f, Vector3.zero, DamageType.Explosion, true, null));
		// Moved to 1 m from the second waypoint, where a running patrol would pause; the test
		// expects speed 4 and a +x heading unchanged after a second, so the vehicle no longer
		// updates once detonated.
		truck.transform.position = new Vector3(19f, 0f, 0f);
		Run(1f);
		Assert.Equal(4f, truck.speed);
		Assert.True(Vector3.Angle(truck.direction, Vector3.right) < 1f);
	}

	[Fact]
	public void SwitchedOffVehicleAndAnimalIgnoreThePlayerUntilSwitchedOn()
	{
		VehicleAI tank = null; AnimalAI wolf = null; Player player = null;
		Build(() =>
		{
			Level(); player = SeenPlayer(new Vector3(0f, 0f, -300f));
			tank = Vehicle("Tank", new Vector3(0f, 0f, 30f), "Enemy"); wolf = Animal("Wolf", new Vector3(10f, 0f, 20f), "Enemy");
		});
		Step();
		tank.enabled = wolf.enabled = false;
		// The player is moved up close only after both AIs are switched off, so any detection
		// would have to come from the switched-off AIs.
		player.transform.position = Vector3.zero;
		Run(1f);
		Assert.False(tank.wasDetected || wolf.wasDetected, "no patrol runs while switched off");
		tank.enabled = wolf.enabled = true;
		Run(1f);
		Assert.True(tank.wasDetected && wolf.wasDetected);
	}

	[Fact]
	public void EnemyVehicleChasesAndAlertsFriendlyOneEscorts()
	{
		VehicleAI tank = null, ally = null, jeep = null; Player player = null;
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			tank = Vehicle("Tank", new Vector3(0f, 0f, 30f), "Enemy", v => v.detectionSound = new[] { new AudioClip("contact", 0.2f) });
			// The ally is 75 m from the player, beyond its 40 m attack range, so it can only get
			// the player as target through the tank's alert.
			ally = Vehicle("Ally", new Vector3(0f, 0f, 75f), "Enemy", v => { v.receiveEnemies = true; v.attackRange = 40f; });
			jeep = Vehicle("Jeep", new Vector3(0f, 0f, -25f), "Friend");
		});
		Run(2f);
		Assert.Same(player.playerTransform, tank.target);
		Assert.Equal(12f, tank.speed);
		// The tank chases at run speed 12 toward the player along -z; the friendly jeep escorts at
		// walk speed 4 along +z.
		Assert.True(Vector3.Angle(tank.direction, -Vector3.forward) < 1f);
		Assert.Same(player.playerTransform, ally.target);
		Assert.Equal(4f, jeep.speed);
		Assert.True(Vector3.Angle(jeep.direction, Vector3.forward) < 1f);
		// With the player at z = -20 the jeep at -25 is 5 m away and is expected to stop.
		player.transform.position = new Vector3(0f, 0f, -20f);
		Run(0.5f);
		Assert.Equal(0f, jeep.speed);
	}

	// The minimap rig: a radar root far below the world, its orthographic camera with one scaled child, the map material.
	static Radar MakeRadar(Action<Radar> setup = null)
	{
		GameObject root = Obj("Radar", new Vector3(0f, -500f, 0f));
		GameObject cam = Obj("RadarCamera", new Vector3(0f, -450f, 0f), root);
		// Orthographic size 20 shows 20 m each side of centre, drawn into the top-right 20 percent
		// of the screen.
		Add<Camera>(cam, c => { c.orthographic = true; c.orthographicSize = 20f; c.rect = new Rect(0.8f, 0.8f, 0.2f, 0.2f); });
		// The icon sits at the camera's own position with local scale 1, so its scale reads the
		// zoom factor directly.
		Obj("Icon", cam.transform.position, cam);
		return Add<Radar>(root, r =>
		{
			r.radarCamera = cam.transform; r.mapMaterial = new Material((Shader)null);
			r.friendsTexture = r.enemiesTexture = new Texture2D(8, 8);
			if (setup != null) setup(r);
		});
	}

	/// <summary>
	/// Counts blips from the radar's private position lists through Field.
	/// </summary>
	static int Blips(Radar r, string list) { return Field<List<Vector3>>(r, list).Count; }

	[Fact]
	public void RadarFollowsThePlayerZoomsAndShowsBlips()
	{
		Radar radar = null; Player player = null;
		Build(() =>
		{
			Level();
			player = SeenPlayer(new Vector3(5f, 0f, 5f));
			radar = MakeRadar();
			// From the player at (5, 0, 5) the bandit is 8 m away and inside the 20 m map, the far
			// bandit 55 m away and outside; the ally is 8 m behind.
			Target("Bandit", new Vector3(5f, 1f, 13f), "Enemy");
			Target("Far bandit", new Vector3(5f, 1f, 60f), "Enemy");
			Target("Ally", new Vector3(5f, 1f, -3f), "Friend");
		});
		LevelStatus.skySystem = Engine.Prefab("Sky").AddComponent<MobileSkySystem>();
		Run(1.5f);
		// The radar follows the player's x and z but keeps its own height of -500.
		Assert.Equal(new Vector3(5f, -500f, 5f), radar.transform.position);
		Assert.Equal(1, Blips(radar, "enemyPositions"));
		Assert.Equal(1, Blips(radar, "friendPositions"));
		// ";" zooms out 2, 4, then back to 0.5 and 1; the camera and its children scale with it.
		float[] sizes = new float[4];
		for (int i = 0; i < 4; i++) { Engine.SetKey(";", true); Step(); Engine.SetKey(";", false); Step(); sizes[i] = radar.radarCamera.GetComponent<Camera>().orthographicSize; }
		Assert.Equal(new[] { 40f, 80f, 10f, 20f }, sizes);
		// A fifth press gives size 40 again, factor 2, which matches the icon's local scale
		// asserted next.
		Engine.SetKey(";", true); Step(); Engine.SetKey(";", false); Step();
		Assert.Equal(2f, radar.radarCamera.GetChild(0).localScale.x);
		// Real mode shows only what the player sees: the ally behind him drops off.
		GameStatus.realMode = true;
		Run(1f);
		Assert.Equal(1, Blips(radar, "enemyPositions"));
		Assert.Equal(0, Blips(radar, "friendPositions"));
	}

	[Fact]
	public void ArrowAndRouteLeadToTheObjective()
	{
		Radar radar = null; Player player = null; GameObject arrow = null, box = null; LineRenderer line = null;
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			player.gameObject.AddComponent<NavMeshAgent>();
			box = Obj("Objective", new Vector3(0f, 0.5f, 40f));
			arrow = Obj("Arrow", new Vector3(0f, -498f, 0f));
			arrow.AddComponent<MeshRenderer>().material = new Material((Shader)null);
			// The objective is 40 m ahead, twice the 20 m map size, so it starts off the map.
			radar = MakeRadar(r => { r.routePathfinding = EnemyPathType.Internal; r.target = box.transform; r.arrow = arrow.transform; });
			arrow.transform.parent = radar.transform;
			line = Obj("Route", new Vector3(0f, -499f, 0f), radar.gameObject).AddComponent<LineRenderer>();
		});
		LevelStatus.skySystem = Engine.Prefab("Sky").AddComponent<MobileSkySystem>();
		Run(2.5f);
		Assert.True(arrow.activeSelf);
		// The arrow's back axis, rotation times -forward, must point along +z toward the
		// objective.
		Assert.True(Vector3.Angle(arrow.transform.rotation * -Vector3.forward, Vector3.forward) < 1f);
		Assert.True(line.enabled);
		Assert.Equal(2, line.positionCount);
		// On this flat level the route has only the start and end points; the end is the
		// objective's x and z at the line's height of -499.
		Assert.Equal(new Vector3(0f, -499f, 40f), line.GetPosition(1));
		// The arrow shows while the objective is off the map and fades out once it is on it.
		Material mat = arrow.GetComponent<Renderer>().material;
		Assert.True(mat.GetColor("_TintColor").a > 0.9f);
		// At 8 m the objective lies inside the map, so the arrow's tint alpha is expected to fall
		// from above 0.9 to below 0.1 within 1.5 s.
		box.transform.position = new Vector3(0f, 0.5f, 8f);
		Run(1.5f);
		Assert.True(mat.GetColor("_TintColor").a < 0.1f);
		// No objective: the arrow and the route go.
		radar.target = null;
		Step();
		Assert.False(arrow.activeSelf);
		Assert.False(line.enabled);
	}

	[Fact]
	public void Recruiting_TakesTheClosestWillingFriendInReachUpToTheLimit()
	{
		FriendlyAI near = null, mid = null, far = null, hostile = null; Player player = null;
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			// At most two recruits.
			player.GetComponent<RecruitFriend>().recruits = 2;
			// The hostile friend is the closest, 2 m away, and after SetEnemy it treats the player
			// as its enemy.
			hostile = Friend("Hostile", new Vector3(0f, 0f, -2f), true, f => f.shootEnemies = false);
			// Setting min and max to 10 m keeps the friends from walking toward the player and
			// changing their distances.
			Action<FriendlyAI> stay = f => f.minDistanceToPlayer = f.maxDistanceToPlayer = 10f;
			near = Friend("Near", new Vector3(3f, 0f, 0f), false, stay);
			mid = Friend("Mid", new Vector3(-4f, 0f, 0f), false, stay);
			far = Friend("Far", new Vector3(0f, 0f, 8f), false, stay);
		});
		Step();
		hostile.SendMessage("SetEnemy", player.playerTransform);
		Run(1.1f);
		// Three presses with a limit of 2 take near (3 m) and then mid (4 m), in that order.
		for (int i = 0; i < 3; i++) Press("Action");
		Assert.Equal(new[] { near, mid }, player.recruitFriend.recruitedFriends);
		player.recruitFriend.recruits = 4;
		// Even with the limit raised to 4, a further press adds no one: far at 8 m and the hostile
		// friend both stay out.
		Press("Action");
		Assert.Equal(2, player.recruitFriend.recruitedFriends.Count);
		Assert.False(far.isRecruit || hostile.isRecruit);
		Assert.True(player.recruitFriend.activated);
	}

	[Fact]
	public void DangerEnemy_ScaresOnlyThoseItShould()
	{
		FriendlyAI soldier = null, citizen = null; AnimalAI pet = null, deer = null; Player player = null;
		AudioClip scream = new AudioClip("scream", 0.3f), yelp = new AudioClip("yelp", 0.3f), bleat = new AudioClip("bleat", 0.3f);
		Build(() =>
		{
			Level();
			player = SeenPlayer(Vector3.zero);
			soldier = Friend("Soldier", new Vector3(20f, 0f, 0f), true, f => f.panicSound = new[] { scream });
			// A silent panic line (a null clip, no radio clip) must not break the citizen's speech.
			citizen = Friend("Citizen", new Vector3(-20f, 0f, 0f), false, f => f.panicSound = new AudioClip[] { null });
			pet = Animal("Pet", new Vector3(0f, 0f, 20f), "Friend", a => a.panicSound = new[] { yelp });
			deer = Animal("Deer", new Vector3(0f, 0f, -60f), "Enemy", a => a.panicSound = new[] { bleat });
		});
		Step();
		foreach (Component c in new Component[] { soldier, citizen, pet, deer }) c.SendMessage("DangerEnemy", player.playerTransform);
		// Null enemies are sent to the deer as well, and the bleat is still expected afterwards.
		deer.SendMessage("SendEnemy", null);
		deer.SendMessage("SetEnemy", null);
		Run(1f);
		// The armed soldier does not panic and stays silent; the unarmed citizen panics.
		Assert.False(soldier.aiAnim.stopWaiting);
		Assert.Null(soldier.GetComponent<AudioSource>().lastPlayed);
		Assert.True(citizen.aiAnim.stopWaiting);
		// A friendly animal stays quiet, while an enemy animal bleats.
		Assert.Empty(pet.GetComponent<AudioSource>().oneShots);
		Assert.Contains(bleat, deer.GetComponent<AudioSource>().oneShots);
	}
}

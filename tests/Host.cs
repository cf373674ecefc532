// What the tests share: a fresh engine (and PlayerPrefs file) for each test, and small scene-building helpers.
using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".txt");

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs);
		Engine.Reset();
	}

	// A test fails when the game logged an exception, unless the test cleared the log after reading it.
	public void Dispose()
	{
		string exception = Engine.Log.Find(l => l.StartsWith("Exception:"));
		Engine.Reset();
		if (File.Exists(prefs)) File.Delete(prefs);
		Xunit.Assert.Null(exception);
	}

	protected static GameObject Obj(string name, Vector3 position, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.position = position;
		return go;
	}

	protected static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
	{
		T c = go.AddComponent<T>();
		if (setup != null) setup(c);
		return c;
	}

	// The objects every level has: a ground box, the session's GameStatus, the level's LevelStatus and pause menu.
	protected static LevelStatus Level(Action<GameStatus, LevelStatus> setup = null)
	{
		GameObject ground = Obj("Ground", new Vector3(0f, -0.5f, 0f));
		ground.transform.localScale = new Vector3(400f, 1f, 400f);
		ground.AddComponent<BoxCollider>();
		GameStatus status = Add<GameStatus>(Obj("GameStatus", Vector3.zero), g =>
		{
			g.mainMenu.tabletSkin = new GUISkin();
			g.mainMenu.tabletSkin.customStyles = new GUIStyle[] { new GUIStyle("quit"), new GUIStyle("language") };
			g.mainMenu.phoneSkin = g.mainMenu.tabletSkin;
			g.levels = new Levels[] { new Levels() };
			g.levels[0].level = Engine.ActiveScene;
		});
		GameObject level = Obj("Level", Vector3.zero);
		LevelStatus ls = Add<LevelStatus>(level);
		Add<fm>(level);
		if (setup != null) setup(status, ls);
		return ls;
	}

	// The third-person player: controller, motor, animation, a "Player"-tagged model, the camera rig with the main
	// camera, and the weapon selector.
	protected static Player MakePlayer(Vector3 position)
	{
		GameObject root = Obj("PlayerRoot", position);
		root.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
		root.AddComponent<CharacterMotor>();
		root.AddComponent<AudioSource>();
		root.AddComponent<Animation>().AddClip(new AnimationClip { name = "normal", length = 1f, wrapMode = WrapMode.Loop }, "normal");
		root.AddComponent<LegAnimator>();
		root.AddComponent<HeadLookController>();
		Player player = root.AddComponent<Player>();
		player.weapons = new Weapons[] { new Weapons { hasWeapon = true }, new Weapons() };
		// Every slot needs a change clip: selecting a weapon plays it (TPSAnimation.WeaponChanged).
		AnimationClip change = new AnimationClip("change", 0.3f);
		root.AddComponent<TPSAnimation>().tpsAnims = new TPSAnims[] { new TPSAnims { normalGroup = "normal", changeWeaponAnim = change }, new TPSAnims { normalGroup = "normal", changeWeaponAnim = change } };
		root.AddComponent<PlayerSpeech>();
		Obj("Model", position, root).tag = "Player";
		GameObject rig = Obj("CameraRig", position + Vector3.up * 1.6f, root);
		GameObject cam = Obj("Main Camera", rig.transform.position + new Vector3(0f, 0f, -2.5f), rig);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		rig.AddComponent<CameraAimTargets>();
		Add<TPSCamera>(rig, c => c.rotateTransform = rig.transform);
		Obj("Weapons", position + Vector3.up, root).AddComponent<PlayerWeapons>();
		return player;
	}

	// A first-person player: no TPS parts, the main camera carries FPSCamera (LevelStatus starts on it in FirstPerson).
	protected static Player FirstPerson()
	{
		GameStatus.gameType = GameType.FirstPerson;
		GameObject root = Obj("PlayerRoot", Vector3.zero);
		// Centre and radius as crouching (0.9 m) expects: the feet stay where they are.
		Add<CharacterController>(root, c => { c.radius = 0.4f; c.center = new Vector3(0f, c.height * 0.5f + c.skinWidth, 0f); });
		root.AddComponent<CharacterMotor>();
		root.AddComponent<AudioSource>();
		Player player = root.AddComponent<Player>();
		player.weapons = new Weapons[] { new Weapons(), new Weapons { hasWeapon = true } };
		root.AddComponent<FPSAnimation>();
		root.AddComponent<PlayerSpeech>();
		Obj("Model", Vector3.zero, root).tag = "Player";
		GameObject cam = Obj("Main Camera", Vector3.up * 1.6f, root);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<FPSCamera>();
		return player;
	}

	protected static void Build(Action build) { Engine.Build(build); }
	protected static void Run(float seconds) { Engine.Run(seconds); }
	protected static void Step() { Engine.Step(); }
}

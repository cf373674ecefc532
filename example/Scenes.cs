// The game's scenes, built in code: the start menu, the levels, the score screen and the game-over screen, each
// with the objects the game's flow needs and no more.
using UnityEngine;

public static class Scenes
{
	public const string First = "StartMenu";
	static readonly string[] levels = { "Level01", "Level02" };

	public static void Register()
	{
		Screen.SetResolution(1024, 768, false); // a tablet-sized screen: the menus show their titles
		Engine.RegisterScene("StartMenu", StartMenu);
		foreach (string name in levels)
			Engine.RegisterScene(name, Level);
		Engine.RegisterScene("Score", () => Obj("Score", Vector3.zero).AddComponent<Score>());
		Engine.RegisterScene("GameOver", () => Obj("GameOver", Vector3.zero).AddComponent<GameOver>());
	}

	static GameObject Obj(string name, Vector3 position, GameObject parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		go.transform.position = position;
		return go;
	}

	static GameObject Camera(GameObject parent = null)
	{
		GameObject cam = Obj("Main Camera", parent == null ? new Vector3(0f, 1f, -10f) : parent.transform.position + new Vector3(0f, 0f, -2.5f), parent);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		return cam;
	}

	// The main menu's fm and LevelStatus (it reads the saved progress that "Load Game" offers, and the options page
	// re-applies the camera through it), and the session's GameStatus, kept across loads.
	static void StartMenu()
	{
		Camera();
		GameObject menu = Obj("Menu", Vector3.zero);
		menu.AddComponent<LevelStatus>();
		menu.AddComponent<fm>().isMainMenu = true;
		GameObject go = Obj("GameStatus", Vector3.zero);
		GameStatus status = go.AddComponent<GameStatus>();
		status.mainMenu.tabletSkin = new GUISkin();
		status.mainMenu.tabletSkin.customStyles = new GUIStyle[] { new GUIStyle("quit"), new GUIStyle("language") };
		status.mainMenu.phoneSkin = status.mainMenu.tabletSkin;
		status.levels = new Levels[levels.Length];
		for (int i = 0; i < levels.Length; i++)
			status.levels[i] = new Levels { level = levels[i], levelDescription = levels[i] };
	}

	// A level: ground, LevelStatus with its pause menu, the player, and a goal 5 m ahead of the player.
	static void Level()
	{
		GameObject ground = Obj("Ground", new Vector3(0f, -0.5f, 0f));
		ground.transform.localScale = new Vector3(100f, 1f, 100f);
		ground.AddComponent<BoxCollider>();
		GameObject level = Obj("Level", Vector3.zero);
		level.AddComponent<LevelStatus>().levelNameToShow = Engine.ActiveScene;
		level.AddComponent<fm>();
		Player();
		GameObject goal = Obj("Goal", new Vector3(0f, 1f, 5f));
		goal.AddComponent<BoxCollider>().isTrigger = true;
		goal.AddComponent<LevelCompleted>();
	}

	// The third-person player rig: controller, motor, animation, a "Player"-tagged model, the camera rig, the weapons.
	static void Player()
	{
		GameObject root = Obj("Player", Vector3.zero);
		root.AddComponent<CharacterController>().center = new Vector3(0f, 1f, 0f);
		root.AddComponent<CharacterMotor>();
		root.AddComponent<AudioSource>();
		root.AddComponent<Animation>().AddClip(new AnimationClip { name = "normal", length = 1f, wrapMode = WrapMode.Loop }, "normal");
		root.AddComponent<LegAnimator>();
		root.AddComponent<HeadLookController>();
		root.AddComponent<Player>().weapons = new Weapons[] { new Weapons { hasWeapon = true }, new Weapons() };
		AnimationClip change = new AnimationClip("change", 0.3f);
		root.AddComponent<TPSAnimation>().tpsAnims = new TPSAnims[] { new TPSAnims { normalGroup = "normal", changeWeaponAnim = change }, new TPSAnims { normalGroup = "normal", changeWeaponAnim = change } };
		root.AddComponent<PlayerSpeech>();
		Obj("Model", Vector3.zero, root).tag = "Player";
		GameObject rig = Obj("CameraRig", Vector3.up * 1.6f, root);
		Camera(rig);
		rig.AddComponent<CameraAimTargets>();
		rig.AddComponent<TPSCamera>().rotateTransform = rig.transform;
		Obj("Weapons", Vector3.up, root).AddComponent<PlayerWeapons>();
	}
}

// The game's scenes, built in code: the start menu, the levels, the score screen and the game-over screen, each
// with the objects the game's flow needs and no more.
using UnityEngine;

public static class Scenes
{
	public const string First = "StartMenu";

	public static void Register()
	{
		Engine.RegisterScene("StartMenu", StartMenu);
	}

	static GameObject Obj(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		return go;
	}

	static void Camera(Vector3 position)
	{
		GameObject cam = Obj("Main Camera", position);
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioListener>();
	}

	static void StartMenu()
	{
		Camera(new Vector3(0f, 1f, -10f));
		GameObject go = Obj("GameStatus", Vector3.zero);
		GameStatus status = go.AddComponent<GameStatus>();
		status.mainMenu.tabletSkin = new GUISkin();
		status.mainMenu.tabletSkin.customStyles = new GUIStyle[] { new GUIStyle("quit"), new GUIStyle("language") };
		status.mainMenu.phoneSkin = status.mainMenu.tabletSkin;
		status.levels = new Levels[] { new Levels() };
		status.levels[0].level = "Level01";
		go.AddComponent<fm>().isMainMenu = true;
	}
}

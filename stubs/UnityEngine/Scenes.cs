// Stand-in for the game engine's API (not the engine): scene loading through the host's registered scenes,
// AsyncOperation, and Application.
using System;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		readonly string sceneName;
		internal Scene(string name) { sceneName = name ?? ""; }
		public string name { get { return sceneName; } }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene(Engine.CurrentSceneName); }
		public static void LoadScene(string sceneName) { Engine.QueueLoad(sceneName, false); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.QueueLoad(sceneName, mode == LoadSceneMode.Additive); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.QueueLoad(sceneName, mode == LoadSceneMode.Additive); }
		public static AsyncOperation UnloadSceneAsync(string sceneName) { return Engine.Unload(sceneName); }
	}
}

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal bool isDoneField;
		internal float progressField;
		public bool isDone { get { return isDoneField; } }
		public float progress { get { return progressField; } }
	}

	public enum RuntimePlatform { WindowsEditor, OSXPlayer, WindowsPlayer, LinuxPlayer, IPhonePlayer, Android, WebGLPlayer }

	public static class Application
	{
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		/// <summary>
		/// This is always false here. In Unity it is true when running inside the Editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static string absoluteURL { get; set; } = "";
		/// <summary>
		/// Here this is a fixed folder under the temp path. Unity gives a per-platform,
		/// per-application data folder.
		/// </summary>
		public static string persistentDataPath { get { return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-data"); } }
		public static string lastOpenedURL { get; private set; }
		public static void Quit() { Engine.Quit(); }
		internal static void Reset() { platform = RuntimePlatform.LinuxPlayer; absoluteURL = ""; lastOpenedURL = null; }
		public static void OpenURL(string url) { lastOpenedURL = url; Debug.Log("OpenURL " + url); }
		public static float GetStreamProgressForLevel(string levelName) { return Engine.HasScene(levelName) ? 1f : 0f; }
		public static bool CanStreamedLevelBeLoaded(string levelName) { return Engine.HasScene(levelName); }
	}
}

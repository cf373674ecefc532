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

	public void Dispose()
	{
		Engine.Reset();
		if (File.Exists(prefs)) File.Delete(prefs);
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

	protected static void Build(Action build) { Engine.Build(build); }
	protected static void Run(float seconds) { Engine.Run(seconds); }
	protected static void Step() { Engine.Step(); }
}

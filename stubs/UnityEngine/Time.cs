// Stand-in for the game engine's API (not the engine): Time, advanced only by the host's steps; Debug, which
// writes to standard output and keeps the lines for the host.
using System;

namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;
		static float frameDelta;
		static bool inFixed;
		internal static float levelLoadTime;

		/// <summary>
		/// This keeps the frame time even during a fixed step. Unity returns fixedTime when time is
		/// read inside FixedUpdate.
		/// </summary>
		public static float time { get; private set; }
		public static float deltaTime { get { return inFixed ? fixedDeltaTime : frameDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get; private set; }
		public static float timeScale
		{
			get { return scale; }
			set { if (value < 0f) throw new ArgumentException("Time.timeScale is out of range."); scale = value; }
		}

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			frameDelta = dt * scale;
			time += frameDelta;
		}
		internal static void BeginFixed() { inFixed = true; fixedTime += fixedDeltaTime; }
		internal static void EndFixed() { inFixed = false; }
		internal static void Reset()
		{
			scale = 1f; frameDelta = 0f; inFixed = false; levelLoadTime = 0f; time = 0f; fixedTime = 0f; unscaledTime = 0f;
			unscaledDeltaTime = 0f; frameCount = 0; fixedDeltaTime = 0.02f;
		}
	}

	public static class Debug
	{
		static void Write(string kind, object message)
		{
			string line = kind + (message == null ? "Null" : message.ToString());
			Engine.Log.Add(line);
			Console.WriteLine(line);
		}
		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception e) { Write("Exception: ", e); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
}

// Stand-in for the game engine's API (not the engine): input answered from a state the host sets. Keys (lower-case
// names, KeyCode values map to the same names), virtual buttons, axes and the mouse; a "Down" holds for the
// frame after the host changed the state and is cleared at the frame's end. No touches; the gyroscope is recorded.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None, Return }
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
	}

	public class Gyroscope
	{
		public bool enabled { get; set; }
		public Quaternion attitude { get; set; } = Quaternion.identity;
		public Vector3 rotationRateUnbiased { get; set; }
	}

	public static class Input
	{
		sealed class Store
		{
			public readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>();
			public void Set(string name, bool isDown) { if (!isDown) held.Remove(name); else if (held.Add(name)) down.Add(name); }
			public void EndFrame() { down.Clear(); }
			public void Reset() { held.Clear(); EndFrame(); }
		}

		static readonly Store keys = new Store(), buttons = new Store();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly Touch[] noTouches = new Touch[0];
		static Gyroscope gyroField = new Gyroscope();

		static string KeyName(string name) { return (name ?? "").Trim().ToLowerInvariant(); }
		static string KeyName(KeyCode key) { return key.ToString().ToLowerInvariant(); }
		static string MouseName(int button) { return "mouse " + button; }

		internal static void SetKey(string key, bool down) { keys.Set(KeyName(key), down); }
		internal static void SetButton(string name, bool down) { buttons.Set(name ?? "", down); }
		internal static void SetAxis(string name, float value) { axes[name ?? ""] = value; }
		internal static void SetMousePosition(Vector3 position) { mousePosition = position; }
		internal static void SetMouseButton(int button, bool down) { keys.Set(MouseName(button), down); }
		internal static void EndFrame() { keys.EndFrame(); buttons.EndFrame(); }
		internal static void Reset() { keys.Reset(); buttons.Reset(); axes.Clear(); mousePosition = Vector3.zero; gyroField = new Gyroscope(); }

		/// <summary>
		/// Any name is accepted here, and an unknown one just reads as not held and not pressed;
		/// the engine throws an ArgumentException for a key name it does not know.
		/// </summary>
		public static bool GetKey(string name) { return keys.held.Contains(KeyName(name)); }
		public static bool GetKeyDown(string name) { return keys.down.Contains(KeyName(name)); }
		public static bool GetKeyDown(KeyCode key) { return keys.down.Contains(KeyName(key)); }
		/// <summary>
		/// A button or axis that was never set reads as false or 0 here, where the engine throws an
		/// ArgumentException for a name not set up in its input settings.
		/// </summary>
		public static bool GetButton(string name) { return buttons.held.Contains(name ?? ""); }
		public static bool GetButtonDown(string name) { return buttons.down.Contains(name ?? ""); }
		public static float GetAxis(string name) { float v; return axes.TryGetValue(name ?? "", out v) ? v : 0f; }
		public static bool GetMouseButtonDown(int button) { return keys.down.Contains(MouseName(button)); }
		public static Vector3 mousePosition { get; private set; }
		public static bool anyKeyDown { get { return keys.down.Count > 0 || buttons.down.Count > 0; } }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return noTouches; } }
		public static Touch GetTouch(int index) { return noTouches[index]; }
		public static Gyroscope gyro { get { return gyroField; } }
	}
}

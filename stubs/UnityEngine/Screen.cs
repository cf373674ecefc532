// Stand-in for the game engine's API (not the engine): Screen and Cursor, recorded state the host may set.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width, height;
		public override string ToString() { return width + " x " + height; }
	}

	public static class Screen
	{
		static readonly Resolution[] offered = { new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };

		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 96f;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; } = -2;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		/// <summary>
		/// This returns three fixed modes plus the current size. Unity lists the modes the display
		/// supports.
		/// </summary>
		public static Resolution[] resolutions
		{
			get
			{
				List<Resolution> list = new List<Resolution>(offered);
				if (!list.Contains(currentResolution)) list.Add(currentResolution);
				return list.ToArray();
			}
		}
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
		internal static void Reset() { width = 1280; height = 720; dpi = 96f; fullScreen = false; sleepTimeout = -2; Cursor.visible = true; Cursor.lockState = CursorLockMode.None; }
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}
}

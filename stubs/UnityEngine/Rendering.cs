// Stand-in for the game engine's API (not the engine): rendering as recorded state only. Nothing is drawn. Renderers
// have world bounds and become visible to the main camera by a simple cone test; materials keep their properties in a
// dictionary; cameras convert points with a plain pinhole projection; settings are plain statics with a Reset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		// The box in the object's own space that bounds covers (a unit cube unless the host sets it).
		public Bounds localBounds = new Bounds(Vector3.zero, Vector3.one);
		Material[] mats = new Material[0];
		bool visible;

		public Material sharedMaterial { get { return mats.Length > 0 ? mats[0] : null; } set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; } }
		// Reading material makes this renderer's own copy of the shared one, once.
		public Material material
		{
			get
			{
				if (mats.Length == 0 || mats[0] == null) return null;
				if (mats[0].owner != this) mats[0] = new Material(mats[0]) { name = mats[0].name + " (Instance)", owner = this };
				return mats[0];
			}
			set { sharedMaterial = value; }
		}

		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Vector3 lo = localBounds.min, hi = localBounds.max;
				Bounds b = new Bounds(t.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++) b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
				return b;
			}
		}

		internal override void AfterClone() { visible = false; }

		// After LateUpdate: a renderer is visible while the main camera sees its bounds' center.
		internal static void UpdateVisibility()
		{
			Camera cam = Camera.main;
			foreach (Renderer r in Engine.Live<Renderer>())
			{
				// Here only the main camera and the bounds' center point count. In Unity, any
				// camera that renders any part of the bounds makes the renderer visible.
				bool v = r.enabled && cam != null && cam.Sees(r.bounds.center);
				if (v == r.visible) continue;
				r.visible = v;
				r.gameObject.SendMessage(v ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] points = new Vector3[0];
		public float startWidth = 1f, endWidth = 1f;

		public int positionCount { get { return points.Length; } set { Array.Resize(ref points, Math.Max(0, value)); } }
		public void SetPosition(int index, Vector3 position) { points[index] = position; }
		public Vector3 GetPosition(int index) { return points[index]; }
	}

	public class Material : Object
	{
		internal Renderer owner;
		readonly Dictionary<string, object> props;
		public Shader shader;

		public Material(Shader shader) { this.shader = shader; props = new Dictionary<string, object> { { "_Color", Color.white } }; if (shader != null) name = shader.name; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(string key) { object v; return props.TryGetValue(key, out v) && v is T ? (T)v : default(T); }
		public void SetColor(string key, Color value) { props[key] = value; }
		public Color GetColor(string key) { return Get<Color>(key); }
		public void SetTexture(string key, Texture value) { props[key] = value; }
		public Texture GetTexture(string key) { return Get<Texture>(key); }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public static void SetGlobalColor(string key, Color value) { globals[key] = value; }
		public static Color GetGlobalColor(string key) { object v; return globals.TryGetValue(key, out v) ? (Color)v : default(Color); }
		internal static void Reset() { globals.Clear(); }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		static Texture2D white;
		Color[] pixels;

		public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }

		public static Texture2D whiteTexture
		{
			get
			{
				if (white == null) { white = new Texture2D(4, 4) { name = "White" }; for (int i = 0; i < 16; i++) white.pixels[i] = Color.white; }
				return white;
			}
		}
		public Color GetPixel(int x, int y) { return pixels[Wrap(y, height) * width + Wrap(x, width)]; }
		public void SetPixel(int x, int y, Color color) { pixels[Wrap(y, height) * width + Wrap(x, width)] = color; }
		// Bilinear sample at normalized (u, v), repeating at the edges.
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * width - 0.5f, y = v * height - 0.5f;
			int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}
		static int Wrap(int i, int n) { return (i % n + n) % n; }
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
		public bool orthographic;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		public static Camera main
		{
			get
			{
				foreach (Camera c in Engine.Live<Camera>()) if (c.enabledField && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float aspect { get { Rect r = pixelRect; return r.width / r.height; } }

		// Half extents of the view at distance z (perspective) or at any distance (orthographic).
		Vector2 Half(float z)
		{
			float h = orthographic ? orthographicSize : MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
			return new Vector2(h * aspect, h);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Transform t = transform;
			Vector3 l = Quaternion.Inverse(t.rotation) * (p - t.position);
			Vector2 half = Half(l.z);
			return new Vector3(0.5f + 0.5f * l.x / half.x, 0.5f + 0.5f * l.y / half.y, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 half = Half(v.z);
			Transform t = transform;
			return t.position + t.rotation * new Vector3((v.x * 2f - 1f) * half.x, (v.y * 2f - 1f) * half.y, v.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		Vector3 ToViewport(Vector3 s) { Rect r = pixelRect; return new Vector3((s.x - r.x) / r.width, (s.y - r.y) / r.height, s.z); }
		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
			return new Ray(near, far - near);
		}
		public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ToViewport(s)); }

		// In front within the far plane and inside the view's pyramid.
		internal bool Sees(Vector3 p)
		{
			if (!isActiveAndEnabled) return false;
			Vector3 v = WorldToViewportPoint(p);
			return v.z >= nearClipPlane && v.z <= farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
		}
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class RenderSettings
	{
		public static Color ambientLight, fogColor;
		public static FogMode fogMode;
		public static float fogDensity;

		internal static void Reset() { ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f); fogColor = Color.gray; fogMode = FogMode.ExponentialSquared; fogDensity = 0.01f; }
		static RenderSettings() { Reset(); }
	}

	public static class QualitySettings
	{
		static int level;
		/// <summary>
		/// These six names are fixed here. In Unity they come from the project's quality settings.
		/// </summary>
		public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }

		public static int GetQualityLevel() { return level; }
		/// <summary>
		/// Only the clamped index is stored and applyExpensiveChanges is ignored. In Unity, setting
		/// the level applies that level's settings to rendering.
		/// </summary>
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { level = Mathf.Clamp(index, 0, names.Length - 1); }
		public static void IncreaseLevel() { SetQualityLevel(level + 1); }
		public static void DecreaseLevel() { SetQualityLevel(level - 1); }
		internal static void Reset() { level = names.Length - 1; }
		static QualitySettings() { Reset(); }
	}

	/// <summary>
	/// Every value here is a constant. Unity reads these from the actual device.
	/// </summary>
	public static class SystemInfo
	{
		public static int systemMemorySize { get { return 8192; } }
		public static int processorCount { get { return 4; } }
		public static string processorType { get { return "x86_64 (stand-in)"; } }
		public static string graphicsDeviceName { get { return "Stand-in graphics"; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static string graphicsDeviceVersion { get { return "OpenGL 4.5 (stand-in)"; } }
		public static int graphicsMemorySize { get { return 2048; } }
		public static int graphicsShaderLevel { get { return 50; } }
		public static string operatingSystem { get { return "Linux (stand-in)"; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}

	public class GUITexture : Behaviour
	{
		public Texture texture;
		public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
		public Rect pixelInset;
	}

	public class GUIText : Behaviour
	{
		public string text = "";
		public Material material = new Material((Shader)null); // the font's material
	}

	public class Projector : Behaviour
	{
		public float orthographicSize = 10f;
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

	// Plays or stops by a flag, with its child systems unless told not to.
	public class ParticleSystem : Component
	{
		bool playing;

		public bool isPlaying { get { return playing; } }
		public void Play(bool withChildren = true) { foreach (ParticleSystem p in Systems(withChildren)) p.playing = true; }
		/// <summary>
		/// stopBehavior is ignored, and both choices only clear the flag. In Unity,
		/// StopEmittingAndClear removes live particles at once, while StopEmitting lets them finish
		/// their lifetime.
		/// </summary>
		public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) { foreach (ParticleSystem p in Systems(withChildren)) p.playing = false; }
		ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }
	}

	public class TerrainData : Object
	{
		public Color wavingGrassTint;
	}

	public class Terrain : Behaviour
	{
		public TerrainData terrainData;
		/// <summary>
		/// This is always null here. In Unity it returns the scene's active terrain, if there is
		/// one.
		/// </summary>
		public static Terrain activeTerrain { get { return null; } }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static class Handheld
	{
		/// <summary>
		/// Nothing plays here, and the call always reports true. In Unity it shows the movie full
		/// screen on handheld devices.
		/// </summary>
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) { return true; }
	}
}

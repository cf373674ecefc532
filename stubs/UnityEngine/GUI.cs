// Stand-in for the game engine's API (not the engine): the immediate-mode GUI. Nothing is drawn: every text a
// control shows goes into the frame's screen text, one line per control in call order, and a click the host queued
// on a control's text (or on an image's name, for a control that shows only an image) answers that control once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Styles, skins and layout options are plain data here: no control in this file reads a style,
	/// an option, a colour or the matrix. Only the text, the queued clicks and the enabled and
	/// changed flags have any effect.
	/// </summary>
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	[Serializable]
	public class RectOffset
	{
		public int left, right, top, bottom;
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		internal RectOffset Copy() { return new RectOffset(left, right, top, bottom); }
	}

	[Serializable]
	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
		internal GUIStyleState Copy() { return new GUIStyleState { textColor = textColor, background = background }; }
	}

	[Serializable]
	public class GUIStyle
	{
		public string name = "";
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();
		public RectOffset padding = new RectOffset(), margin = new RectOffset();
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public float fixedWidth, fixedHeight;

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name; normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
			padding = other.padding.Copy(); margin = other.margin.Copy(); fontSize = other.fontSize; fontStyle = other.fontStyle;
			alignment = other.alignment; wordWrap = other.wordWrap; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
		}
		internal GUIStyle(string styleName) { name = styleName ?? ""; }

		public static implicit operator GUIStyle(string styleName) { return GUI.skin.GetStyle(styleName); }
		public override string ToString() { return name; }
	}

	public class GUISkin : Object
	{
		public GUIStyle label = new GUIStyle("label"), box = new GUIStyle("box"), button = new GUIStyle("button"), toggle = new GUIStyle("toggle");
		public GUIStyle textField = new GUIStyle("textfield"), window = new GUIStyle("window"), horizontalSlider = new GUIStyle("horizontalslider");
		public GUIStyle[] customStyles = new GUIStyle[0];

		public GUIStyle FindStyle(string styleName)
		{
			foreach (GUIStyle s in new[] { label, box, button, toggle, textField, window, horizontalSlider })
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			foreach (GUIStyle s in customStyles ?? new GUIStyle[0])
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}
		/// <summary>
		/// A name that no style carries gives a new empty style of that name in this stub, where
		/// Unity's GetStyle logs an error and returns the skin's error style.
		/// </summary>
		public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? new GUIStyle(styleName); }
	}

	public class GUIContent
	{
		public Texture image;
		public GUIContent(Texture image) { this.image = image; }
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;
		internal GUILayoutOption(string kind, float value) { this.kind = kind; this.value = value; }
	}

	public static class GUI
	{
		static List<string> shown = new List<string>(), lastShown = new List<string>();
		static readonly List<string> queued = new List<string>(), clicks = new List<string>();
		static GUISkin skinField, builtIn;

		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static GUISkin skin
		{
			get { return skinField != null ? skinField : BuiltInSkin; }
			set { skinField = value; }
		}
		// The skin used when none is set: its custom styles carry the style names the game's menus ask for.
		static GUISkin BuiltInSkin
		{
			get
			{
				if (builtIn == null)
				{
					builtIn = new GUISkin { name = "default" };
					builtIn.customStyles = Array.ConvertAll(new[] { "mainMenuTitle", "menuText", "background", "loadingText", "ingameMenu" }, n => new GUIStyle(n));
				}
				return builtIn;
			}
		}

		internal static string LastScreenText { get { return string.Join("\n", lastShown); } }
		internal static void QueueClick(string text) { if (!string.IsNullOrEmpty(text)) queued.Add(text); }
		internal static void BeginFrame() { shown = new List<string>(); clicks.Clear(); clicks.AddRange(queued); queued.Clear(); }
		internal static void EndFrame() { lastShown = shown; shown = new List<string>(); clicks.Clear(); }
		internal static void Reset()
		{
			shown = new List<string>(); lastShown = new List<string>(); queued.Clear(); clicks.Clear();
			enabled = true; changed = false; depth = 0; color = backgroundColor = contentColor = Color.white;
			matrix = Matrix4x4.identity; skinField = null; builtIn = null;
		}

		internal static void Show(string text) { if (!string.IsNullOrEmpty(text)) shown.Add(text); }
		internal static bool Press(string text, Texture image)
		{
			Show(text);
			string key = !string.IsNullOrEmpty(text) ? text : image != null ? image.name : null;
			if (string.IsNullOrEmpty(key) || !enabled || !clicks.Remove(key)) return false;
			changed = true;
			return true;
		}
		internal static bool Flip(bool value, string text) { return Press(text, null) ? !value : value; }
		internal static int Choose(int selected, string[] texts)
		{
			int result = selected;
			for (int i = 0; i < (texts ?? new string[0]).Length; i++) if (Press(texts[i], null) && result == selected) result = i;
			return result;
		}

		public static void Label(Rect position, string text) { Show(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Show(text); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Press(text, null); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return Press(null, image); }
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("height", height); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption("expandWidth", expand ? 1f : 0f); }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.Show(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Show(text); }
		public static void Label(Texture image, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { GUI.Show(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Press(text, null); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Press(text, null); }
		public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options) { return GUI.Press(null, image); }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.Press(null, content?.image); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Flip(value, text); }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return GUI.Choose(selected, texts); }
		/// <summary>
		/// The slider ignores leftValue and rightValue and always returns value as passed, so no
		/// queued click can move it, whereas in Unity the user's drag sets the returned value.
		/// </summary>
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }

		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		/// <summary>
		/// Begin and End calls keep no stack here, so an unmatched pair goes unnoticed, where Unity
		/// reports a GUI layout error.
		/// </summary>
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { GUI.Show(text); }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}

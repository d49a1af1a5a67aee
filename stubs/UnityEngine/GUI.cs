// Stand-in for the Unity engine (UnityEngine): IMGUI (GUI.skin, GUILayout). Nothing is drawn: each control
// adds a text line to the frame's record; the host's clicks, typing and toggles reach the controls (see Host).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GUIStyleState
	{
		public Color textColor { get; set; } = new Color(0, 0, 0);
	}

	public sealed class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public bool richText { get; set; }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle textField { get; set; } = new GUIStyle();
		public GUIStyle textArea { get; set; } = new GUIStyle();
		public GUIStyle toggle { get; set; } = new GUIStyle();
	}

	public static class GUI
	{
		static GUISkin _skin;
		internal static GUISkin defaultSkin = new GUISkin();
		public static GUISkin skin { get { return _skin ?? defaultSkin; } set { _skin = value; } }

		// The frame's record and the host's input for the controls.
		internal static List<string> lines = new List<string>();
		internal static int fieldIndex;
		internal static readonly List<string> clicks = new List<string>(), toggles = new List<string>();
		internal static readonly Dictionary<int, string> typed = new Dictionary<int, string>();

		internal static void Reset()
		{
			_skin = null; defaultSkin = new GUISkin();
			lines = new List<string>(); fieldIndex = 0;
			clicks.Clear(); toggles.Clear(); typed.Clear();
		}
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		/// <summary>
		/// Returns the given position unchanged, so the view never scrolls here; Unity returns the
		/// position after the user scrolls.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }

		public static void Label(string text, params GUILayoutOption[] options) { GUI.lines.Add("Label: " + text); }
		public static string TextArea(string text, params GUILayoutOption[] options) { GUI.lines.Add("TextArea: " + text); return text; }
		public static string TextField(string text, params GUILayoutOption[] options) { return Field("TextField", text, null); }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return Field("PasswordField", password, maskChar); }

		/// <summary>
		/// Nothing is drawn; this returns true only when the host queued a click on this exact
		/// text, and each queued click is used once, whereas Unity returns true when the user
		/// clicks the button.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			GUI.lines.Add("Button: " + text);
			return GUI.clicks.Remove(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			if (GUI.toggles.Remove(text)) value = !value;
			GUI.lines.Add("Toggle: [" + (value ? "x" : " ") + "] " + text);
			return value;
		}

		static string Field(string kind, string text, char? mask)
		{
			int i = GUI.fieldIndex++;
			if (GUI.typed.TryGetValue(i, out string t)) { text = t; GUI.typed.Remove(i); }
			text = text ?? "";
			GUI.lines.Add(kind + "[" + i + "]: " + (mask.HasValue ? new string(mask.Value, text.Length) : text));
			return text;
		}
	}
}

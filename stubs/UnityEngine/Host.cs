// Stand-in for the Unity engine (UnityEngine): the host loop (not Unity API). It runs the frames of the scene
// and feeds the input: what Unity's player does around the scripts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Host
	{
		static readonly List<string> pendingClicks = new List<string>(), pendingToggles = new List<string>();
		static readonly Dictionary<int, string> pendingTyped = new Dictionary<int, string>();
		static IReadOnlyList<string> guiLines = new string[0];

		public static IReadOnlyList<string> GuiLines { get { return guiLines; } }
		public static IReadOnlyList<GameObject> Objects { get { return GameObject.scene.ToArray(); } }
		public static bool TouchSupported { get { return Input.touchSupported; } set { Input.touchSupported = value; } }

		// Start once on new behaviours, then Update, then OnGUI, on every enabled behaviour, in creation order;
		// behaviours made during the frame wait for the next one.
		public static void Frame(float deltaTime = 1f / 60f)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Input.BeginFrame();
			GUI.clicks.AddRange(pendingClicks); pendingClicks.Clear();
			GUI.toggles.AddRange(pendingToggles); pendingToggles.Clear();
			foreach (var t in pendingTyped) GUI.typed[t.Key] = t.Value;
			pendingTyped.Clear();

			List<MonoBehaviour> all = Behaviours();
			foreach (MonoBehaviour b in all)
				if (b.enabled && !b.started) { b.started = true; Magic.Call(b, "Start"); }
			// No LateUpdate pass follows, unlike Unity's player, which calls LateUpdate after
			// every Update of the frame.
			foreach (MonoBehaviour b in all)
				if (b.enabled && b.started) Magic.Call(b, "Update");
			GUI.lines = new List<string>();
			GUI.fieldIndex = 0;
			// OnGUI runs once a frame here, unlike Unity, which calls it once per GUI event, such
			// as layout and repaint.
			foreach (MonoBehaviour b in all)
				if (b.enabled && b.started) Magic.Call(b, "OnGUI");
			guiLines = GUI.lines.AsReadOnly();

			GUI.clicks.Clear(); GUI.toggles.Clear(); GUI.typed.Clear();
			Input.EndFrame();
		}

		public static void Quit()
		{
			foreach (MonoBehaviour b in Behaviours()) Magic.Call(b, "OnApplicationQuit");
		}

		public static void Reset()
		{
			GameObject.scene.Clear();
			Resources.loaded.Clear();
			Input.Reset();
			GUI.Reset();
			pendingClicks.Clear(); pendingToggles.Clear(); pendingTyped.Clear();
			guiLines = new string[0];
			Time.time = 0; Time.deltaTime = 0;
		}

		public static void Mouse(float x, float y) { Input.pendingMouse = new Vector3(x, y, 0); }
		public static void Press() { Input.pendingPress = true; }
		public static void Release() { Input.pendingRelease = true; }
		public static void Scroll(float delta) { Input.pendingScroll += delta; }

		public static void Touch(TouchPhase phase, params Vector2[] positions)
		{
			Input.pendingPhase = phase;
			Input.pendingTouches = (Vector2[])(positions ?? new Vector2[0]).Clone();
		}

		public static void Click(string label) { pendingClicks.Add(label); }
		public static void Type(int index, string text) { pendingTyped[index] = text; }
		public static void Toggle(string label) { pendingToggles.Add(label); }

		static List<MonoBehaviour> Behaviours()
		{
			return GameObject.scene.ToArray().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
		}
	}
}

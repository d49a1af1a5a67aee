// Stand-in for the Unity engine (UnityEngine): Input, Touch, TouchPhase; the host feeds them (see Host).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public TouchPhase phase { get; internal set; }
		public int tapCount { get; internal set; }
	}

	public static class Input
	{
		static bool _down, _up;
		static float _scroll;
		static Touch[] _touches = new Touch[0];

		public static Vector3 mousePosition { get; private set; }
		public static bool touchSupported { get; internal set; }
		public static bool multiTouchEnabled { get { return true; } }
		public static int touchCount { get { return _touches.Length; } }
		public static Touch[] touches { get { return (Touch[])_touches.Clone(); } }
		/// <summary>
		/// Only button 0 is tracked here, so other buttons always read false; Unity also reports
		/// the right and middle buttons.
		/// </summary>
		public static bool GetMouseButtonDown(int button) { return button == 0 && _down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && _up; }
		/// <summary>
		/// Other axis names give 0 in this stub, whereas Unity throws for an axis that is not set
		/// up.
		/// </summary>
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? _scroll : 0f; }

		// Pending host input, applied at the start of the next frame.
		internal static Vector3? pendingMouse;
		internal static bool pendingPress, pendingRelease;
		internal static float pendingScroll;
		internal static TouchPhase pendingPhase;
		internal static Vector2[] pendingTouches;
		// Per finger: when and where its last touch ended, and its tap count.
		static readonly Dictionary<int, (float time, Vector2 position, int taps)> ended = new Dictionary<int, (float, Vector2, int)>();
		const float TapTime = 0.5f, TapDistance = 50f;

		internal static void BeginFrame()
		{
			if (pendingMouse.HasValue) mousePosition = pendingMouse.Value;
			if (pendingPress) _down = true;
			if (pendingRelease) _up = true;
			_scroll = pendingScroll;
			pendingMouse = null; pendingPress = pendingRelease = false; pendingScroll = 0;

			if (pendingTouches == null)
			{
				for (int i = 0; i < _touches.Length; ++i) _touches[i].deltaPosition = Vector2.zero;
				return;
			}
			Touch[] old = _touches, now = new Touch[pendingTouches.Length];
			for (int i = old.Length - 1; i >= now.Length; --i)
				if (old[i].phase != TouchPhase.Ended && old[i].phase != TouchPhase.Canceled) ended[i] = (Time.time, old[i].position, old[i].tapCount);
			for (int i = 0; i < now.Length; ++i)
			{
				Vector2 p = pendingTouches[i];
				bool had = i < old.Length;
				Touch t = new Touch { position = p, phase = pendingPhase, tapCount = had ? old[i].tapCount : 1 };
				t.deltaPosition = had && pendingPhase != TouchPhase.Began ? p - old[i].position : Vector2.zero;
				if (pendingPhase == TouchPhase.Began)
					t.tapCount = ended.TryGetValue(i, out var e) && Time.time - e.time <= TapTime && (p - e.position).magnitude <= TapDistance ? e.taps + 1 : 1;
				if (pendingPhase == TouchPhase.Ended || pendingPhase == TouchPhase.Canceled) ended[i] = (Time.time, p, t.tapCount);
				now[i] = t;
			}
			_touches = now;
			pendingTouches = null;
		}

		internal static void EndFrame() { _down = _up = false; _scroll = 0; }

		internal static void Reset()
		{
			_down = _up = false; _scroll = 0; _touches = new Touch[0];
			mousePosition = Vector3.zero; touchSupported = false;
			pendingMouse = null; pendingPress = pendingRelease = false; pendingScroll = 0; pendingTouches = null;
			ended.Clear();
		}
	}
}

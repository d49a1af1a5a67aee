// Stand-in for the Unity engine (UnityEngine): Debug, Time, Screen, Application, RuntimePlatform, Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message ?? "Null"); }
		public static void LogError(object message) { Console.Error.WriteLine(message ?? "Null"); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1024 by 768 here; Unity reports the actual screen or window size.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

	public static class Application
	{
		/// <summary>
		/// Always LinuxPlayer here; Unity reports the platform that is actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string unityVersion { get { return "4.6.0f1"; } }
		public static string persistentDataPath { get { return Directory.GetCurrentDirectory(); } }
		public static string dataPath { get { return Directory.GetCurrentDirectory(); } }
	}

	// Materials only: Resources/<path>.mat beside the assembly gives a Material named after the file.
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			if (loaded.TryGetValue(path, out Object o)) return o;
			if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".mat"))) return null;
			return loaded[path] = new Material(Path.GetFileName(path));
		}
	}
}

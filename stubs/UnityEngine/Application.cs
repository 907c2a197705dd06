// Stand-in for UnityEngine.Application: the platform this runs on, scene loading (scenes are what the start or the tests registered) and quitting.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
	}

	public static partial class Application
	{
		static readonly List<string> s_levels = new List<string>();	// scene indices, in the order names were first seen
		static readonly Dictionary<string, Action> s_builders = new Dictionary<string, Action>();

		public static RuntimePlatform platform
		{
			get { return System.OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor { get { return false; } }
		public static bool runInBackground { get; set; }
		public static int loadedLevel { get; private set; }
		public static string loadedLevelName { get; private set; } = "";

		// The load happens at the start of the next frame.
		public static void LoadLevel(string name) { Engine.s_nextLevel = name; }

		public static void LoadLevel(int index)
		{
			if(index < 0 || index >= s_levels.Count) Debug.LogError("Application.LoadLevel: no scene with index " + index + ".");
			else LoadLevel(s_levels[index]);
		}

		// The frame loop stops at the end of this frame.
		public static void Quit() { Engine.s_quit = true; }

		// The start or the tests: what the scene holds, built (as by Engine.Build) when it is loaded.
		public static void RegisterScene(string name, Action build)
		{
			IndexOf(name);
			s_builders[name] = build;
		}

		static int IndexOf(string name)
		{
			int index = s_levels.IndexOf(name);
			if(index >= 0) return index;
			s_levels.Add(name);
			return s_levels.Count - 1;
		}

		internal static Action Loaded(string name)
		{
			loadedLevel = IndexOf(name);
			loadedLevelName = name;
			Action build;
			return s_builders.TryGetValue(name, out build) ? build : null;
		}

		internal static void ResetLevels()
		{
			s_levels.Clear();
			s_builders.Clear();
			loadedLevel = 0;
			loadedLevelName = "";
		}
	}
}

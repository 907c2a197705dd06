// Stand-in for UnityEngine.Debug: logging goes to the console; the draw calls draw nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		// False, as in a release build.
		public static bool isDebugBuild { get; }

		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
	}
}

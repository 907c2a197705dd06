// Stand-in for UnityEngine.Screen: a fixed 1280x720 screen holding the cursor and full-screen settings.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static bool fullScreen { get; set; }
		public static bool lockCursor { get; set; }
		public static bool showCursor { get; set; } = true;
	}
}

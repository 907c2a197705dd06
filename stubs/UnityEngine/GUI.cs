// Stand-in for UnityEngine.GUI, GUILayout, GUIStyle and GUIStyleState: immediate-mode GUI that holds its settings and draws nothing.
namespace UnityEngine
{
	public class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
	}

	public class GUILayout
	{
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}
}

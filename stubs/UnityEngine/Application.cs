// Stand-in for UnityEngine.Application: the platform this runs on.
namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
	}

	public static partial class Application
	{
		public static RuntimePlatform platform
		{
			get { return System.OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer; }
		}
	}
}

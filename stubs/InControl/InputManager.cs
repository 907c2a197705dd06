// Stand-in for InControl's InputManager: no pads are attached, so the device list stays empty.
using System.Collections.Generic;

namespace InControl
{
	public static class InputManager
	{
		private static readonly List<InputDevice> s_devices = new List<InputDevice>();

		public static List<InputDevice> Devices
		{
			get { return s_devices; }
		}

		public static void Setup()
		{
		}

		public static void Update()
		{
		}
	}
}

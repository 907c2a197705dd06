// Stand-in for InControl's InputDevice: a pad and its controls (indexed by InputControlType).
using UnityEngine;

namespace InControl
{
	public class InputDevice
	{
		public string Name { get; private set; }
		public bool IsKnown { get; private set; }
		public InputControl[] Controls { get; private set; }

		public Vector2 Direction
		{
			get { return Vector2.zero; }
		}

		public InputControl Action1
		{
			get { return GetControl(InputControlType.Action1); }
		}

		public InputControl Action2
		{
			get { return GetControl(InputControlType.Action2); }
		}

		public InputControl Action4
		{
			get { return GetControl(InputControlType.Action4); }
		}

		// InputControl.Null for a control the device does not have.
		public InputControl GetControl(InputControlType inputControlType)
		{
			int index = (int)inputControlType;
			if (index < 0 || index >= Controls.Length || Controls[index] == null)
			{
				return InputControl.Null;
			}
			return Controls[index];
		}
	}
}

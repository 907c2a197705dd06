// Stand-in for InControl's InputControl: one button or axis of a device; with no pads it stays at rest.
namespace InControl
{
	public class InputControl
	{
		// What a device returns for a control it does not have.
		public static readonly InputControl Null = new InputControl();

		public float Value { get; private set; }
		public bool IsPressed { get; private set; }
		public bool WasPressed { get; private set; }

		public bool IsNull
		{
			get { return ReferenceEquals(this, Null); }
		}

		public static implicit operator bool(InputControl control)
		{
			return control.IsPressed;
		}
	}
}

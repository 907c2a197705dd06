/// <summary>
/// Input devices. Pads come first, so a pad's value is its InControl device index; keyboards and
/// pads are contiguous ranges. MAX counts every device, mouse included.
/// </summary>
public enum eController
{
	None = -1,

	Controller1 = 0,
	Controller2,
	Controller3,
	Controller4,
	Keyboard1,
	Keyboard2,
	Keyboard3,
	Keyboard4,
	Mouse,

	MAX,
	Count = MAX,
}

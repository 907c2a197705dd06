/// <summary>
/// Inputs of one controller. The values are bit indices in the input masks and indices into the
/// saved bindings and the bind strings of SystemInput, so their order is fixed. The first two are
/// the controller's own stick axes, which are never rebound.
/// </summary>
public enum eInput
{
	Horizontal = 0,
	Vertical,
	Left,
	Right,
	Up,
	Down,
	Action,
	Alt,
	Start,

	MaxInput,

	/// <summary>
	/// The back button is the alt button ("special/back").
	/// </summary>
	Back = Alt,
}

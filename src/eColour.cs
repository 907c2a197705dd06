/// <summary>
/// Colour presets of Colours, indexing its preset array; 0 is no colour.
/// </summary>
public enum eColour
{
	None = 0,
	Gold,
	HeroBlood,
	DeadPlayer,
}

/// <summary>
/// The stat a hero level raises; the value indexes Constants.m_heroUpgradeTypes. None lies outside
/// it, so that level grants nothing.
/// </summary>
public enum eHeroUpgradeType
{
	None = -1,
	Vitality,
	Strength,
	Dexterity,
	Wisdom,
	Charisma,
}

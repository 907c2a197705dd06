/// <summary>
/// One change to a value, filed under the source that made it. Stacks apply modifiers in order of
/// priority, lowest first.
/// </summary>
public class ValueModifier
{
	public enum eModifierType
	{
		Add = 0,
		Multiply,
	}

	public string m_source;
	public eModifierType m_type;
	public float m_value;
	public float m_priority;

	public ValueModifier(string source, eModifierType type, float value, float priority)
	{
		m_source = source;
		m_type = type;
		m_value = value;
		m_priority = priority;
	}
}

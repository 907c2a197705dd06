using System.Collections.Generic;

/// <summary>
/// Modifiers applied one after another to a base value, lowest priority first; equal priorities
/// apply in the order they were added. Add adds its value, Multiply multiplies by it, so an Add
/// before a Multiply is scaled by it and one after is not.
/// </summary>
public class ValueModifierStack
{
	// Kept sorted by priority.
	private List<ValueModifier> m_modifiers = new List<ValueModifier>();

	public void Add(string source, ValueModifier.eModifierType type, float value, float priority)
	{
		Add(new ValueModifier(source, type, value, priority));
	}

	public void Add(ValueModifier modifier)
	{
		int index = m_modifiers.Count;
		while (index > 0 && m_modifiers[index - 1].m_priority > modifier.m_priority)
		{
			index--;
		}
		m_modifiers.Insert(index, modifier);
	}

	/// <summary>
	/// Removes every modifier of the source.
	/// </summary>
	public void Remove(string source)
	{
		m_modifiers.RemoveAll(delegate(ValueModifier modifier) { return (modifier.m_source == source); });
	}

	public int Count()
	{
		return m_modifiers.Count;
	}

	public float Modify(float value)
	{
		foreach (ValueModifier modifier in m_modifiers)
		{
			if (modifier.m_type == ValueModifier.eModifierType.Multiply)
			{
				value *= modifier.m_value;
			}
			else
			{
				value += modifier.m_value;
			}
		}
		return value;
	}

	/// <summary>
	/// One line per modifier, in the order they apply.
	/// </summary>
	public string DebugGetString(string indent)
	{
		string str = string.Empty;
		foreach (ValueModifier modifier in m_modifiers)
		{
			str += indent + modifier.m_source + ": " + modifier.m_type + " " + modifier.m_value + " (priority " + modifier.m_priority + ")\n";
		}
		return str;
	}
}

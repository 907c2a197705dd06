using UnityEngine;

/// <summary>
/// Shows an enum field in the inspector as a set of flags of the given enum type.
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
	public System.Type m_enumType;

	public BitMaskAttribute(System.Type enumType)
	{
		m_enumType = enumType;
	}
}

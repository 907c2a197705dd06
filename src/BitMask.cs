using UnityEngine;

/// <summary>
/// Up to 32 flags in one int. A struct, so assigning one mask to another copies it.
/// </summary>
[System.Serializable]
public struct BitMask
{
	[SerializeField] private int m_value;

	public BitMask(int value)
	{
		m_value = value;
	}

	public BitMask(int[] bits)
	{
		m_value = 0;
		foreach (int bit in bits)
		{
			SetAt(bit);
		}
	}

	public int Value
	{
		get { return m_value; }
		set { m_value = value; }
	}

	public bool IsSet(int bit)
	{
		return ((m_value & (1 << bit)) != 0);
	}

	public void SetAt(int bit)
	{
		m_value |= (1 << bit);
	}

	public void UnsetAt(int bit)
	{
		m_value &= ~(1 << bit);
	}

	public void Clear()
	{
		m_value = 0;
	}
}

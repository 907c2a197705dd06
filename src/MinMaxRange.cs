using UnityEngine;

/// <summary>
/// A range of values set in the editor. GetRandom rolls a fresh value on each call; Randomise rolls
/// a value that is kept, and the conversion to float returns that kept value.
/// </summary>
[System.Serializable]
public class MinMaxRange
{
	public float m_min;
	public float m_max;

	// The kept value is rolled on first use, so it always lies in the range the data set.
	[System.NonSerialized] private float m_value;
	[System.NonSerialized] private bool m_hasValue = false;

	public MinMaxRange()
	{
	}

	public MinMaxRange(float value)
	{
		m_min = value;
		m_max = value;
	}

	public MinMaxRange(float min, float max)
	{
		m_min = min;
		m_max = max;
	}

	public float Min
	{
		get { return m_min; }
	}

	public float Max
	{
		get { return m_max; }
	}

	public float GetRandom()
	{
		return Random.Range(m_min, m_max);
	}

	public void Randomise()
	{
		m_value = GetRandom();
		m_hasValue = true;
	}

	public bool IsZero()
	{
		return (m_min == 0.0f && m_max == 0.0f);
	}

	public static implicit operator float(MinMaxRange range)
	{
		if (!range.m_hasValue)
		{
			range.Randomise();
		}
		return range.m_value;
	}
}

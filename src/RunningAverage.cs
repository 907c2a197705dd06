/// <summary>
/// The mean of the values added since the average was last set; the set average counts as one
/// value.
/// </summary>
public class RunningAverage
{
	private float m_total = 0.0f;
	private int m_count = 0;

	public void AddValue(int value)
	{
		m_total += value;
		m_count++;
	}

	public void SetAverage(int value)
	{
		m_total = value;
		m_count = 1;
	}

	public float GetAverage()
	{
		return (m_count > 0) ? (m_total / m_count) : 0.0f;
	}
}

using UnityEngine;

/// <summary>
/// Moves the object to and fro about where it started along a sine wave, while enabled.
/// </summary>
public class SinMotion : MonoBehaviour
{
	/// <summary>
	/// The largest local offset from the start.
	/// </summary>
	[SerializeField] private Vector3 m_amplitude = Vector3.up;
	/// <summary>
	/// Seconds per full wave.
	/// </summary>
	[SerializeField] private float m_period = 1f;

	private Vector3 m_origin;
	private float m_time = 0f;

	private void Start()
	{
		m_origin = transform.localPosition;
	}

	private void Update()
	{
		m_time += Time.deltaTime;
		transform.localPosition = m_origin + m_amplitude * Mathf.Sin(m_time * 2f * Mathf.PI / m_period);
	}
}

using UnityEngine;

/// <summary>
/// Moves the object to and fro along a sine wave, while enabled. It moves by the change of the
/// wave each frame, so movement given by other scripts (such as a menu pointer's drift) is kept.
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

	private Vector3 m_offset = Vector3.zero;
	private float m_time = 0f;

	private void Update()
	{
		m_time += Time.deltaTime;
		Vector3 offset = m_amplitude * Mathf.Sin(m_time * 2f * Mathf.PI / m_period);
		transform.localPosition += offset - m_offset;
		m_offset = offset;
	}
}

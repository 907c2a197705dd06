using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game camera. It eases toward its target position and orthographic size; a zoom started by
/// an animation overrides both until it is stopped, and a shake adds a random offset on top.
/// </summary>
public class CameraMain : MonoBehaviour
{
	public enum eShake
	{
		Tiny,
		Soft,
		Medium,
		Hard,
		Mega,
	}

	/// <summary>
	/// A struct, so CameraTags can offset its copy without changing the stored entry.
	/// </summary>
	[System.Serializable]
	public struct ZoomParams
	{
		/// <summary>
		/// World position once CameraTags has added the hero's or its own position.
		/// </summary>
		public Vector2 m_position;
		public bool m_zoomOnHero;
		/// <summary>
		/// Orthographic size while zoomed; zero or less keeps the room's size.
		/// </summary>
		public float m_size;
	}

	/// <summary>
	/// Share of the remaining distance and size covered per second.
	/// </summary>
	[SerializeField] private float m_followSpeed = 5f;
	/// <summary>
	/// Indexed by eShake: the largest offset, in world units, of each strength.
	/// </summary>
	[SerializeField] private float[] m_shakeAmounts = { 0.5f, 1f, 2f, 4f, 8f };

	/// <summary>
	/// The camera's place without the shake offset.
	/// </summary>
	private Vector3 m_position;
	private Vector3 m_targetPosition;
	private float m_targetSize;
	private bool m_zoomed = false;
	private ZoomParams m_zoom;
	private float m_shakeTime = 0f;
	private float m_shakeAmount = 0f;

	public void SetTargetPosition(Vector3 position)
	{
		m_targetPosition = position;
	}

	public void Snap(Vector3 position)
	{
		m_position = new Vector3(position.x, position.y, m_position.z);
		m_targetPosition = m_position;
		transform.position = m_position;
	}

	/// <summary>
	/// Sets the size that shows every point of the bounds, given relative to position, from the
	/// target position; snap applies it at once.
	/// </summary>
	public void SetTargetZoomToFit(Vector3 position, List<Vector2> bounds, bool snap)
	{
		float size = 0f;
		foreach (Vector2 point in bounds)
		{
			Vector2 offset = (Vector2)position + point - (Vector2)m_targetPosition;
			size = Mathf.Max(size, Mathf.Max(Mathf.Abs(offset.y), Mathf.Abs(offset.x) / GetAspect()));
		}
		if (size > 0f)
		{
			m_targetSize = size;
			if (snap)
			{
				camera.orthographicSize = size;
			}
		}
	}

	public void ZoomStart(ZoomParams zoom)
	{
		m_zoom = zoom;
		m_zoomed = true;
	}

	public void ZoomStop()
	{
		m_zoomed = false;
	}

	public bool GetZoomed()
	{
		return m_zoomed;
	}

	/// <summary>
	/// A shake started during another lasts as long as the longer one, at the stronger amount.
	/// </summary>
	public void Shake(float time, eShake strength)
	{
		float amount = m_shakeAmounts[(int)strength];
		m_shakeAmount = m_shakeTime > 0f ? Mathf.Max(m_shakeAmount, amount) : amount;
		m_shakeTime = Mathf.Max(m_shakeTime, time);
	}

	/// <summary>
	/// Whether the position is inside the view shrunk by border world units on each side; a
	/// negative border widens it.
	/// </summary>
	public bool GetOnScreen(Vector3 position, float border)
	{
		Vector2 offset = (Vector2)position - (Vector2)transform.position;
		return Mathf.Abs(offset.x) <= camera.orthographicSize * GetAspect() - border && Mathf.Abs(offset.y) <= camera.orthographicSize - border;
	}

	private float GetAspect()
	{
		return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
	}

	private void Start()
	{
		m_position = transform.position;
		m_targetPosition = m_position;
		m_targetSize = camera.orthographicSize;
	}

	private void LateUpdate()
	{
		Vector2 target = m_zoomed ? m_zoom.m_position : (Vector2)m_targetPosition;
		float size = m_zoomed && m_zoom.m_size > 0f ? m_zoom.m_size : m_targetSize;
		float t = Mathf.Clamp01(m_followSpeed * Time.deltaTime);
		m_position = Vector3.Lerp(m_position, new Vector3(target.x, target.y, m_position.z), t);
		camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, size, t);
		Vector3 shake = Vector3.zero;
		if (m_shakeTime > 0f)
		{
			m_shakeTime -= Time.deltaTime;
			shake = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * m_shakeAmount;
		}
		transform.position = m_position + shake;
	}
}

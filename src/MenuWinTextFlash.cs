using UnityEngine;

/// <summary>
/// Toggles the renderer every m_flashTime seconds, starting visible.
/// </summary>
public class MenuWinTextFlash : MonoBehaviour 
{
	private float m_timer = 0.0f;
	public float m_flashTime = 1.0f;
	private bool m_on = true;

	// Use this for initialization
	private void Start () 
	{
		m_timer = m_flashTime;
	}
	
	// Update is called once per frame
	private void Update () 
	{
		m_timer -= Time.deltaTime;
		if (m_timer < 0.0f)
		{
			m_timer = m_flashTime;
			m_on = !m_on;
			gameObject.renderer.enabled = m_on;
		}
	}
}

/*
 * Scrolls this object horizontally across the GUI camera's view, starting just off one edge, with
 * speed blended from the centre setting to the edge setting by distance from centre.
 */
using UnityEngine;
using ex2D;

public class EffectTextMarquee : MonoBehaviour
{
	[SerializeField] private float m_width = 240.0f;
	[SerializeField] private float m_centerSpeed = 20.0f;
	[SerializeField] private float m_edgeSpeed = 100.0f;

	private Camera m_camera;
	private float m_center;
	private float m_left;
	private float m_right;
	
	private Camera GetGUICamera()
	{
		if(m_camera == null)
		{
			Camera[] cameras = FindObjectsOfType(typeof(Camera)) as Camera[];
			foreach(Camera camera in cameras)
			{
				// The first camera with z below -500 is taken as the GUI camera; otherwise the
				// first one found.
				if(camera.transform.position.z < -500)			
				{
					m_camera = camera;
					break;
				}
			}
			
			if(m_camera == null && cameras.Length > 0)
			{
				m_camera = cameras[0];
			}
		}
		
		return m_camera;
	}
	
	void Start () 
	{
		if(GetGUICamera() == null)
		{
			return;
		}
		
		m_center = m_camera.ViewportToWorldPoint(Vector3.right * 0.5f).x;
		m_left = m_camera.ViewportToWorldPoint(Vector3.zero).x;
		m_right = m_camera.ViewportToWorldPoint(Vector3.one).x;
		
		// A positive centre speed starts it one width beyond the left edge, otherwise one width
		// beyond the right.
		this.transform.position = new Vector3(m_centerSpeed > 0 ? m_left - m_width : m_right + m_width, this.transform.position.y, this.transform.position.z);
	}
	
	void Update () 
	{
		if(GetGUICamera() == null)
		{
			return;
		}
		
		// Ratio is distance from centre over the span to one width past the right edge: with
		// centre 0, right edge 160 and width 240, x = 200 gives 0.5, a speed midway between the
		// settings.
		float ratio = Mathf.Abs(this.transform.position.x - m_center) / (m_right + m_width - m_center);
		float speed = Mathf.Lerp(m_centerSpeed, m_edgeSpeed, ratio);
		
		this.transform.position = this.transform.position + (Vector3.right * (speed * Time.smoothDeltaTime));
	}
}

/*
 * Scrolls a TextMesh left as an endless ticker, paired with a copy placed one text width to the
 * right. Each copy jumps two widths right once it passes x = −80 minus the width.
 */
using UnityEngine;

public class MenuWinScrollText : MonoBehaviour 
{
	public string m_text;
	public float m_speed = 20.0f;
	
	private TextMesh m_textMesh;
	private float m_width;
	private GameObject m_other;

	// Use this for initialization
	private void Start () 
	{
		m_textMesh = GetComponent<TextMesh>();
		m_textMesh.text = m_text;

		m_width = m_textMesh.renderer.bounds.max.x - m_textMesh.renderer.bounds.min.x;

		if (enabled)
		{
			// The copy is made while this component is disabled, so the copy's component stays
			// disabled. It never runs Start or Update, and this Update moves both.
			enabled = false;
			m_other = Instantiate( this.gameObject, transform.position + new Vector3( m_width, 0.0f, 0.0f ), transform.rotation ) as GameObject;
			enabled = true;
		}
	}
	
	// Update is called once per frame
	private void Update () 
	{
		transform.Translate( new Vector3( -m_speed * Time.smoothDeltaTime, 0.0f, 0.0f ) );
		m_other.transform.Translate( new Vector3( -m_speed * Time.smoothDeltaTime, 0.0f, 0.0f ) );

		if (transform.position.x < (-80.0f - m_width))
		{
			transform.Translate( new Vector3( m_width * 2.0f, 0.0f, 0.0f ) );
		}

		if (m_other.transform.position.x < (-80.0f - m_width))
		{
			m_other.transform.Translate( new Vector3( m_width * 2.0f, 0.0f, 0.0f ) );
		}
	}
} 

/*
 * Sets text, character size and colour on a child TextMesh and FontColor, wrapping text to
 * m_wrapWidth when that is positive. Each setter looks its component up on first use, so it works
 * even if called before Start.
 */
using UnityEngine;

public class EffectText : MonoBehaviour 
{	
	TextMesh m_mesh;
	FontColor m_colour;
	[SerializeField]
	float m_wrapWidth = 0;
	TextWrapper m_textWrapper;
	
	
	public void SetText(string text)
	{
		if(m_mesh == null)
		{
			m_mesh = this.GetComponentInChildren<TextMesh>();
		}
		
		if(m_mesh != null)
		{
			// The wrapper is created at Start if the wrap width is positive, or here on first use.
			if(m_wrapWidth > 0)			
			{
				if(m_textWrapper == null)
				{
					m_textWrapper = new TextWrapper(m_mesh);
				}
				// The wrapped string replaces the input; a width of zero or less leaves the text
				// untouched.
				text = m_textWrapper.WrapText(text, m_wrapWidth);
			}
			
			m_mesh.text = text;
		}
	}
		
	public void SetFontScale(float scale)
	{
		if(m_mesh == null)
		{
			m_mesh = this.GetComponentInChildren<TextMesh>();
		}
		
		if(m_mesh != null)
		{
			m_mesh.characterSize = scale;
		}
	}

	public void SetColour(Color colour)
	{
		if(m_colour == null)
		{
			m_colour = this.GetComponentInChildren<FontColor>();
		}
		
		if(m_colour != null)
		{
			m_colour.Colour = colour;
		}
	}

	void Start() 
	{
		m_mesh = this.GetComponentInChildren<TextMesh>();
		m_colour = this.GetComponentInChildren<FontColor>();
		if(m_wrapWidth > 0)
		{
			m_textWrapper = new TextWrapper(m_mesh);
		}
	}
}

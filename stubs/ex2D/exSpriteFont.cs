// Stand-in for ex2D's exSpriteFont: keeps its text and colours; nothing is drawn.
using UnityEngine;

public class exSpriteFont : exSpriteBase
{
	[SerializeField] private string m_text = "";
	[SerializeField] private Color m_topColor = Color.white;
	[SerializeField] private Color m_botColor = Color.white;
	[SerializeField] private Color m_shadowColor = Color.black;

	public string text
	{
		get { return m_text; }
		set { m_text = value; }
	}

	public Color topColor
	{
		get { return m_topColor; }
		set { m_topColor = value; }
	}

	public Color botColor
	{
		get { return m_botColor; }
		set { m_botColor = value; }
	}

	public Color shadowColor
	{
		get { return m_shadowColor; }
		set { m_shadowColor = value; }
	}
}

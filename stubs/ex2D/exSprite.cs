// Stand-in for ex2D's exSprite: keeps its atlas element and colour; nothing is drawn.
using UnityEngine;

public class exSprite : exSpriteBase
{
	[SerializeField] private exAtlas m_atlas;
	[SerializeField] private int m_index = -1;
	[SerializeField] private Color m_color = Color.white;
	[SerializeField] private bool m_customSize;
	[SerializeField] private bool m_useTextureOffset;

	public exAtlas atlas
	{
		get { return m_atlas; }
	}

	public int index
	{
		get { return m_index; }
	}

	public Color color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public bool customSize
	{
		get { return m_customSize; }
		set { m_customSize = value; }
	}

	public bool useTextureOffset
	{
		get { return m_useTextureOffset; }
		set { m_useTextureOffset = value; }
	}

	public void SetSprite(exAtlas atlas, int index, bool checkSize = true)
	{
		m_atlas = atlas;
		m_index = index;
	}
}

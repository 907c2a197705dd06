// Stand-in for ex2D's exSpriteBase: a plane with a scale and shear; flipping negates the horizontal scale.
using UnityEngine;

public class exSpriteBase : exPlane
{
	[SerializeField] private Vector2 m_scale = Vector2.one;
	[SerializeField] private Vector2 m_shear;

	public Vector2 scale
	{
		get { return m_scale; }
		set { m_scale = value; }
	}

	public Vector2 shear
	{
		get { return m_shear; }
		set { m_shear = value; }
	}

	public bool isHFlipped
	{
		get { return m_scale.x < 0.0f; }
	}

	public void HFlip()
	{
		m_scale = new Vector2(-m_scale.x, m_scale.y);
	}

	public void UpdateMesh(Mesh mesh)
	{
	}

	internal override Vector2 PlaneScale()
	{
		return m_scale;
	}
}

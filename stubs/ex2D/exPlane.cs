// Stand-in for ex2D's exPlane: a sized, anchored rectangle; nothing is drawn.
using UnityEngine;

public class exPlane : MonoBehaviour
{
	public enum Anchor
	{
		TopLeft,
		TopCenter,
		TopRight,
		MidLeft,
		MidCenter,
		MidRight,
		BotLeft,
		BotCenter,
		BotRight,
	}

	[SerializeField] private float m_width;
	[SerializeField] private float m_height;
	[SerializeField] private Anchor m_anchor = Anchor.MidCenter;
	[SerializeField] private Vector2 m_offset;
	[SerializeField] private Camera m_renderCamera;

	public float width
	{
		get { return m_width; }
		set { m_width = value; }
	}

	public float height
	{
		get { return m_height; }
		set { m_height = value; }
	}

	public Anchor anchor
	{
		get { return m_anchor; }
		set { m_anchor = value; }
	}

	public Vector2 offset
	{
		get { return m_offset; }
		set { m_offset = value; }
	}

	public Camera renderCamera
	{
		get { return m_renderCamera; }
		set { m_renderCamera = value; }
	}

	// ex2D keeps its mesh on a MeshFilter beside the plane, adding one when missing.
	public MeshFilter meshFilter
	{
		get
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter : gameObject.AddComponent<MeshFilter>();
		}
	}

	// The plane's rectangle in local space: its size, placed by the anchor, moved by the offset.
	public Rect boundingRect
	{
		get
		{
			Vector2 scale = PlaneScale();
			float w = Mathf.Abs(m_width * scale.x);
			float h = Mathf.Abs(m_height * scale.y);
			int column = (int)m_anchor % 3;
			int row = (int)m_anchor / 3;
			float left = column == 0 ? 0.0f : (column == 1 ? -w * 0.5f : -w);
			float bottom = row == 0 ? -h : (row == 1 ? -h * 0.5f : 0.0f);
			return new Rect(left + m_offset.x, bottom + m_offset.y, w, h);
		}
	}

	internal virtual Vector2 PlaneScale()
	{
		return Vector2.one;
	}
}

/*
 * Scales this object so its size equals its starting size plus the renderer bounds of the tracked
 * objects on each axis.
 */
using UnityEngine;
using ex2D;

public class GUIContain : MonoBehaviour {
	[SerializeField] private GameObject m_containX;
	[SerializeField] private GameObject m_containY;

	private Vector2 m_initialScale = Vector2.one;
	private Vector2 m_spriteSizeInverted = Vector2.one;
	private Vector2 m_pixelSize = Vector2.one;

	// Use this for initialization
	void Start () {
		exSprite sprite = this.GetComponent<exSprite>();
		
		Vector2 spriteSize = Vector2.one;
		if(sprite)
		{
			spriteSize = new Vector2(sprite.width, sprite.height);
			spriteSize.Scale(sprite.scale);
		}

		m_initialScale = this.transform.localScale;
		m_pixelSize = spriteSize;
		// Starting size in world units is the sprite size times the initial scale.
		m_pixelSize.Scale(m_initialScale);

		m_spriteSizeInverted.x = 1.0f / spriteSize.x;
		m_spriteSizeInverted.y = 1.0f / spriteSize.y;
	}

	// Update is called once per frame
	void Update () {
		Vector2 containsSize = Vector2.zero;
		if(m_containX && m_containX.renderer != null)
		{
			containsSize.x = m_containX.renderer.bounds.size.x;
		}

		if(m_containY && m_containY.renderer != null)
		{
			containsSize.y = m_containY.renderer.bounds.size.y;
		}

		// Converts back to a scale: a 10-wide sprite at initial scale 2 is 20 wide, and containing
		// 30 gives (20 + 30) / 10 = 5.
		Vector2 finalSize = m_pixelSize + containsSize;
		finalSize.Scale(m_spriteSizeInverted);

		this.transform.localScale = finalSize.WithZ(1.0f);
	}
}

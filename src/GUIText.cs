/*
 * Sets text, character size and colour on the first TextMesh found in this object or its children.
 * The mesh is looked up lazily by whichever method runs first. Text is wrapped to m_wrapWidth by a
 * TextWrapper when that width is positive. When no mesh exists, every call does nothing and
 * GetColour returns white.
 */
using UnityEngine;

public class GUIText : MonoBehaviour
{
	// --------------------------------
	// INSPECTOR
	// --------------------------------
	[SerializeField] private float m_wrapWidth;

	// --------------------------------
	// PRIVATE
	// --------------------------------
	private TextMesh m_mesh;
	private TextWrapper m_textWrapper;
	/// <summary>
	/// Keeps the unwrapped text, which is what the wrapper is given.
	/// </summary>
	private string m_originalText;

	// --------------------------------
	// PUBLIC METHODS
	// --------------------------------
	public void SetText(string text)
	{
		m_originalText = text;

		if (m_mesh == null)
		{
			m_mesh = GetComponentInChildren<TextMesh>();
		}
		if (m_mesh != null)
		{
			if (m_wrapWidth > 0.0f)
			{
				if (m_textWrapper == null)
				{
					// Created once, bound to the mesh found above, and reused on later calls.
					m_textWrapper = new TextWrapper(m_mesh);
				}
				text = m_textWrapper.WrapText(m_originalText, m_wrapWidth);
			}

			m_mesh.text = text;
		}
	}

	public void SetFontScale(float scale)
	{
		if (m_mesh == null)
		{
			m_mesh = GetComponentInChildren<TextMesh>();
		}
		if (m_mesh != null)
		{
			m_mesh.characterSize = scale;
		}
	}

	public void SetColour(Color colour)
	{
		if (m_mesh == null)
		{
			m_mesh = GetComponentInChildren<TextMesh>();
		}
		if (m_mesh != null)
		{
			m_mesh.color = colour;
		}
	}

	public Color GetColour()
	{
		if (m_mesh == null)
		{
			m_mesh = GetComponentInChildren<TextMesh>();
		}
		if (m_mesh != null)
		{
			return m_mesh.color;
		}

		// Fallback when no TextMesh can be found.
		return Color.white;
	}
}

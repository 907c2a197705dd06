/*
 * Gives a TextMesh its own copy of the font material and tints that copy with the serialized
 * colour, in play mode and in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FontColor : MonoBehaviour
{
	Material m_mat = null;
	[SerializeField] Color m_colour = Color.white;

	public Color Colour {
		get { return m_colour; }
		set { m_colour = value; if(m_mat != null) m_mat.color = value; }
	}
	
	void Start()
	{
		m_mat = new Material(GetComponent<TextMesh>().font.material);
	}
		
	void Update()
	{
		// Rebuilds the copy when it or the renderer's material is missing.
		if(renderer.sharedMaterial == null || m_mat == null)
		{
			m_mat = new Material(GetComponent<TextMesh>().font.material);
		}
		
		if(m_mat.color != m_colour)
		{
			m_mat.color = m_colour;
		}
		
		if(renderer.sharedMaterial != m_mat)
		{
			renderer.sharedMaterial = m_mat;
		}
	}
}

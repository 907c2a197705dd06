using UnityEngine;
using System.Text;

/// <summary>
/// Breaks text into lines that fit a width on a TextMesh, measuring each line as the mesh lays it
/// out.
/// </summary>
public class TextWrapper
{
	private TextMesh m_mesh;

	public TextWrapper(TextMesh mesh)
	{
		m_mesh = mesh;
	}

	/// <summary>
	/// Breaks at spaces, keeping the text's own line breaks; a word wider than the width gets a
	/// line to itself. The mesh's text is left as it was.
	/// </summary>
	public string WrapText(string text, float width)
	{
		string meshText = m_mesh.text;
		StringBuilder result = new StringBuilder();
		string[] lines = text.Split('\n');
		for (int i = 0; i < lines.Length; i++)
		{
			if (i > 0)
			{
				result.Append('\n');
			}
			string line = string.Empty;
			foreach (string word in lines[i].Split(' '))
			{
				string longer = (line.Length == 0) ? word : (line + " " + word);
				if (line.Length > 0 && GetWidth(longer) > width)
				{
					result.Append(line).Append('\n');
					line = word;
				}
				else
				{
					line = longer;
				}
			}
			result.Append(line);
		}
		m_mesh.text = meshText;
		return result.ToString();
	}

	private float GetWidth(string line)
	{
		m_mesh.text = line;
		return m_mesh.renderer.bounds.size.x;
	}
}

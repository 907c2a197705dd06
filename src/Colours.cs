/*
 * Maps eColour values, used as array indices, to inspector-set colours through a singleton kept
 * across scene loads.
 */
using UnityEngine;

[System.Serializable]
public class ColourPreset
{
    public string m_name;
    public Color m_colour;
}

public class Colours : Singleton<Colours>
{
    [SerializeField]
    private ColourPreset[] m_colours;

    void Start()
    {
        DontDestroyOnLoad(this);
    }

	public static bool HasColour(eColour colour)
	{
		// Index 0 and anything at or beyond the array length count as absent, so GetColour returns
		// black for them; with 5 presets only 1 to 4 resolve.
		return (int)colour > 0 && (int)colour < Instance.m_colours.Length;
	}

	public static Color GetColour(eColour colour)
	{
		if (HasColour(colour))
		{
			return Instance.m_colours[(int)colour].m_colour;
		}
		return Color.black;
	}
}

// Stand-in for ex2D's exAtlas: a list of named sprite elements.
using UnityEngine;

public class exAtlas : ScriptableObject
{
	[System.Serializable]
	public class Element
	{
		public string name;
	}

	public Element[] elements = new Element[0];

	// -1 when no element has that name.
	public int GetIndexByName(string name)
	{
		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i] != null && elements[i].name == name)
			{
				return i;
			}
		}
		return -1;
	}
}

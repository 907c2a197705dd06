// Stand-in for ex2D's exClipping: keeps the planes it clips; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class exClipping : exPlane
{
	[SerializeField] private List<exPlane> m_planes = new List<exPlane>();
	[SerializeField] private bool m_isDyanmic;

	public bool isDyanmic
	{
		get { return m_isDyanmic; }
		set { m_isDyanmic = value; }
	}

	public void AddPlane(exPlane plane)
	{
		if (!m_planes.Contains(plane))
		{
			m_planes.Add(plane);
		}
	}

	public void RemovePlane(exPlane plane)
	{
		m_planes.Remove(plane);
	}
}

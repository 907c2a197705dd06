using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Finds paths across a room around its obstacles. The room's outline and the obstacles are
/// polygons; the path nodes are their corners pushed a little off the walls, linked wherever two
/// nodes see each other without crossing an edge. A path is the shortest chain of links.
/// </summary>
public class Pathfinder
{
	// How far corners are pushed off the walls, on top of the radius given to CalculateLinks.
	private static readonly float NODE_OFFSET = 2.0f;
	// A waypoint nearer than this has been reached, so the path goes on to the next one.
	private static readonly float NODE_REACHED_DIST = 1.0f;

	private class Polygon
	{
		public Vector2[] m_points;
		public bool m_obstacle;
	}

	private List<Polygon> m_polygons = new List<Polygon>();
	private List<Vector2> m_nodes = new List<Vector2>();
	private List<int>[] m_links = new List<int>[0];

	/// <summary>
	/// An obstacle is solid inside; a polygon that is not an obstacle is the outline of the walkable
	/// area.
	/// </summary>
	public void AddPolygon(Vector2[] points, bool obstacle)
	{
		Polygon polygon = new Polygon();
		polygon.m_points = points;
		polygon.m_obstacle = obstacle;
		m_polygons.Add(polygon);
	}

	/// <summary>
	/// Places the nodes and links them; call once every polygon is added. The radius is the
	/// walker's: corners are pushed that much further off the walls.
	/// </summary>
	public void CalculateLinks(float radius)
	{
		m_nodes.Clear();
		foreach (Polygon polygon in m_polygons)
		{
			Vector2[] points = polygon.m_points;
			// Clockwise outlines have a negative area; the normals are flipped to point outwards.
			float side = (GetArea(points) >= 0.0f) ? 1.0f : -1.0f;
			// Obstacle corners are pushed out of the obstacle, outline corners into the room.
			if (!polygon.m_obstacle)
			{
				side = -side;
			}
			for (int i = 0; i < points.Length; i++)
			{
				Vector2 prev = points[(i + points.Length - 1) % points.Length];
				Vector2 next = points[(i + 1) % points.Length];
				Vector2 push = (GetEdgeNormal(prev, points[i]) + GetEdgeNormal(points[i], next)).normalized * side;
				Vector2 node = points[i] + push * (radius + NODE_OFFSET);
				// Corners pushed into another obstacle or out of the room are no use.
				if (IsFree(node))
				{
					m_nodes.Add(node);
				}
			}
		}

		m_links = new List<int>[m_nodes.Count];
		for (int i = 0; i < m_nodes.Count; i++)
		{
			m_links[i] = new List<int>();
		}
		for (int i = 0; i < m_nodes.Count; i++)
		{
			for (int j = i + 1; j < m_nodes.Count; j++)
			{
				if (IsVisible(m_nodes[i], m_nodes[j]))
				{
					m_links[i].Add(j);
					m_links[j].Add(i);
				}
			}
		}
	}

	/// <summary>
	/// The next point to walk to on the way from one point to another: the goal itself when it can
	/// be seen, otherwise the first corner of the shortest path round. With no way round, the goal.
	/// </summary>
	public Vector2 FindNextPoint(Vector2 from, Vector2 to)
	{
		if (IsVisible(from, to))
		{
			return to;
		}

		// Dijkstra over the nodes, starting from every node the start can see.
		int count = m_nodes.Count;
		float[] dist = new float[count];
		int[] previous = new int[count];
		bool[] done = new bool[count];
		for (int i = 0; i < count; i++)
		{
			dist[i] = IsVisible(from, m_nodes[i]) ? (m_nodes[i] - from).magnitude : float.MaxValue;
			previous[i] = -1;
		}

		int last = -1;
		float bestTotal = float.MaxValue;
		while (true)
		{
			int current = -1;
			for (int i = 0; i < count; i++)
			{
				if (!done[i] && dist[i] < float.MaxValue && (current < 0 || dist[i] < dist[current]))
				{
					current = i;
				}
			}
			// Nothing left that could beat the best path found.
			if (current < 0 || dist[current] >= bestTotal)
			{
				break;
			}
			done[current] = true;

			if (IsVisible(m_nodes[current], to))
			{
				float total = dist[current] + (to - m_nodes[current]).magnitude;
				if (total < bestTotal)
				{
					bestTotal = total;
					last = current;
				}
			}

			foreach (int link in m_links[current])
			{
				float linkDist = dist[current] + (m_nodes[link] - m_nodes[current]).magnitude;
				if (!done[link] && linkDist < dist[link])
				{
					dist[link] = linkDist;
					previous[link] = current;
				}
			}
		}

		if (last < 0)
		{
			return to;
		}

		List<int> path = new List<int>();
		for (int node = last; node >= 0; node = previous[node])
		{
			path.Insert(0, node);
		}
		foreach (int node in path)
		{
			if ((m_nodes[node] - from).sqrMagnitude > NODE_REACHED_DIST * NODE_REACHED_DIST)
			{
				return m_nodes[node];
			}
		}
		return to;
	}

	/// <summary>
	/// Whether the straight line between the points crosses no polygon edge and does not pass
	/// through an obstacle's corner.
	/// </summary>
	private bool IsVisible(Vector2 a, Vector2 b)
	{
		foreach (Polygon polygon in m_polygons)
		{
			Vector2[] points = polygon.m_points;
			for (int i = 0; i < points.Length; i++)
			{
				if (SegmentsCross(a, b, points[i], points[(i + 1) % points.Length]))
				{
					return false;
				}
			}
		}
		return IsFree((a + b) * 0.5f);
	}

	/// <summary>
	/// Inside every outline and outside every obstacle.
	/// </summary>
	private bool IsFree(Vector2 point)
	{
		foreach (Polygon polygon in m_polygons)
		{
			if (Utils.IsPointInPolygon(point, polygon.m_points) == polygon.m_obstacle)
			{
				return false;
			}
		}
		return true;
	}

	private static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		return (Cross(b - a, c - a) * Cross(b - a, d - a) < 0.0f) && (Cross(d - c, a - c) * Cross(d - c, b - c) < 0.0f);
	}

	private static float Cross(Vector2 u, Vector2 v)
	{
		return u.x * v.y - u.y * v.x;
	}

	/// <summary>
	/// Twice the signed area: positive for an anticlockwise outline.
	/// </summary>
	private static float GetArea(Vector2[] points)
	{
		float area = 0.0f;
		for (int i = 0; i < points.Length; i++)
		{
			area += Cross(points[i], points[(i + 1) % points.Length]);
		}
		return area;
	}

	/// <summary>
	/// The unit normal on the right of the edge, which is outwards for an anticlockwise outline.
	/// </summary>
	private static Vector2 GetEdgeNormal(Vector2 a, Vector2 b)
	{
		Vector2 edge = b - a;
		return new Vector2(edge.y, -edge.x).normalized;
	}
}

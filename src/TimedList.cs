using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A set of entries, each either held until removed or timed to drop out after a number of
/// seconds. Adding an entry again replaces its time.
/// </summary>
public class TimedList<T>
{
	// Seconds left per entry; zero or less means the entry has no time limit.
	private Dictionary<T, float> m_list = new Dictionary<T, float>();

	public void Add(T item)
	{
		m_list[item] = 0.0f;
	}

	/// <summary>
	/// A time of zero or less adds the entry without a limit.
	/// </summary>
	public void Add(T item, float time)
	{
		m_list[item] = time;
	}

	public bool Remove(T item)
	{
		return m_list.Remove(item);
	}

	public bool Contains(T item)
	{
		return m_list.ContainsKey(item);
	}

	public void Clear()
	{
		m_list.Clear();
	}

	public bool Empty()
	{
		return (m_list.Count == 0);
	}

	public Dictionary<T, float> GetList()
	{
		return m_list;
	}

	/// <summary>
	/// Counts the timed entries down by a frame and drops the expired ones. Returns whether any
	/// entry is left.
	/// </summary>
	public bool Update()
	{
		UpdateReturnModified();
		return !Empty();
	}

	/// <summary>
	/// As Update, but returns whether any entry expired.
	/// </summary>
	public bool UpdateReturnModified()
	{
		bool modified = false;
		List<T> keys = new List<T>(m_list.Keys);
		foreach (T key in keys)
		{
			float time = m_list[key];
			if (time <= 0.0f)
			{
				continue;
			}
			time -= Time.deltaTime;
			if (time <= 0.0f)
			{
				m_list.Remove(key);
				modified = true;
			}
			else
			{
				m_list[key] = time;
			}
		}
		return modified;
	}
}

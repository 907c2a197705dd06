using UnityEngine;
using System.Collections.Generic;

public static class ExtentionMethods
{
	public static bool IsIndexValid<T>(this IList<T> list, int index)
	{
		return (list != null && index >= 0 && index < list.Count);
	}

	public static Vector3 WithZ(this Vector2 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}

	public static Color WithAlpha(this Color c, float alpha)
	{
		c.a = alpha;
		return c;
	}

	/// <summary>
	/// The first T on the object itself or on any of its parents, or null.
	/// </summary>
	public static T GetComponentInParents<T>(this GameObject obj) where T : Component
	{
		Transform t = obj.transform;
		while (t != null)
		{
			T component = t.GetComponent<T>();
			if ((Component)component != null)
			{
				return component;
			}
			t = t.parent;
		}
		return null;
	}

	/// <summary>
	/// The smallest rect holding both.
	/// </summary>
	public static Rect Encapsulate(this Rect rect, Rect other)
	{
		return Rect.MinMaxRect(Mathf.Min(rect.xMin, other.xMin), Mathf.Min(rect.yMin, other.yMin), Mathf.Max(rect.xMax, other.xMax), Mathf.Max(rect.yMax, other.yMax));
	}

	/// <summary>
	/// Shuffles in place.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// A shuffled copy; the array itself keeps its order.
	/// </summary>
	public static T[] ShuffleCopy<T>(this T[] array)
	{
		T[] copy = (T[])array.Clone();
		copy.Shuffle();
		return copy;
	}

	/// <summary>
	/// The vector turned a quarter anticlockwise.
	/// </summary>
	public static Vector2 GetTangent(this Vector2 v)
	{
		return Utils.GetVector2Tangent(v);
	}

	/// <summary>
	/// The vector turned a quarter clockwise.
	/// </summary>
	public static Vector2 GetTangentR(this Vector2 v)
	{
		return Utils.GetVector2TangentR(v);
	}
}

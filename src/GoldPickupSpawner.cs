using System.Collections;
using UnityEngine;

/// <summary>
/// Spills the gold a god statue gives for favour as pickups around it.
/// </summary>
public static class GoldPickupSpawner
{
	/// <summary>
	/// The pickup values, largest first, in the order the prefabs are passed.
	/// </summary>
	private static readonly int[] VALUES = { 20, 10, 5, 1 };

	/// <summary>
	/// Counts the favour down on the text one point at a time, spilling an even share of the gold
	/// for each point (the last takes the remainder) in the largest pickups that fit, one pickup a
	/// frame. A value whose prefab is missing is made up from the smaller ones; without a 1 prefab
	/// a remainder below the smallest pickup is lost.
	/// </summary>
	public static IEnumerator CoroutineSpawnGold(int favour, int gold, TextMesh text, GameObject[] prefabs, Vector3 position, Transform parent)
	{
		for (int i = Mathf.Max(favour, 1); i > 0; --i)
		{
			int share = gold / i;
			gold -= share;
			if (text != null)
			{
				text.text = (i - 1).ToString();
			}
			for (int p = 0; p < VALUES.Length; ++p)
			{
				while (prefabs[p] != null && share >= VALUES[p])
				{
					share -= VALUES[p];
					// A random facing, as other drops are spawned, scatters the pickups.
					prefabs[p].Spawn(position, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)), parent);
					yield return null;
				}
			}
		}
	}
}

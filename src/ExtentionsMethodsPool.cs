using UnityEngine;

/// <summary>
/// Spawning through SystemPool, callable as GameObject extensions. SpawnBegin returns the object
/// before its spawn is finished, so callers can send it set-up messages; SpawnFinalize then
/// finishes it. Spawn does both. Without a position or rotation, the prefab's own are used.
/// </summary>
public static class ExtentionsMethodsPool
{
	public static GameObject Spawn(this GameObject prefab)
	{
		return Spawn(prefab, prefab.transform.position, prefab.transform.rotation);
	}

	public static GameObject Spawn(this GameObject prefab, Vector3 position)
	{
		return Spawn(prefab, position, prefab.transform.rotation);
	}

	public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
	{
		GameObject spawned = SystemPool.SpawnBegin(prefab, position, rotation, parent);
		SystemPool.SpawnFinalize(spawned);
		return spawned;
	}

	public static GameObject SpawnBegin(this GameObject prefab)
	{
		return SpawnBegin(prefab, prefab.transform.position, prefab.transform.rotation);
	}

	public static GameObject SpawnBegin(this GameObject prefab, Vector3 position)
	{
		return SpawnBegin(prefab, position, prefab.transform.rotation);
	}

	public static GameObject SpawnBegin(this GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return SystemPool.SpawnBegin(prefab, position, rotation, null);
	}

	public static void SpawnFinalize(this GameObject obj)
	{
		SystemPool.SpawnFinalize(obj);
	}

	public static void Despawn(this GameObject obj)
	{
		SystemPool.Despawn(obj);
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps despawned objects of the prefabs in m_prefabsPooled for reuse by their prefab. A reused
/// object gets "Recycle" (with its prefab) and "PreSpawn" as it is taken, and "OnSpawn" when its
/// spawn is finalized; a new one runs Awake and Start instead. Objects of other prefabs, and all
/// without a pool, are instantiated on spawn and destroyed on despawn.
/// </summary>
public class SystemPool : Singleton<SystemPool>
{
	[SerializeField] private List<GameObject> m_prefabsPooled = new List<GameObject>();
	private Dictionary<GameObject, List<GameObject>> m_pooled = new Dictionary<GameObject, List<GameObject>>();
	private Dictionary<GameObject, GameObject> m_spawnedPrefabs = new Dictionary<GameObject, GameObject>();
	private List<GameObject> m_reused = new List<GameObject>();

	public static GameObject SpawnBegin(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
	{
		List<GameObject> pooled;
		if (HasInstance() && m_instance.m_pooled.TryGetValue(prefab, out pooled))
		{
			while (pooled.Count > 0)
			{
				GameObject obj = pooled[pooled.Count - 1];
				pooled.RemoveAt(pooled.Count - 1);
				// Pooled objects go with the scene or parent they were left in.
				if (obj == null)
				{
					continue;
				}
				obj.transform.parent = parent;
				obj.transform.position = position;
				obj.transform.rotation = rotation;
				obj.SetActive(true);
				obj.SendMessage("Recycle", prefab, SendMessageOptions.DontRequireReceiver);
				obj.SendMessage("PreSpawn", SendMessageOptions.DontRequireReceiver);
				m_instance.m_spawnedPrefabs[obj] = prefab;
				m_instance.m_reused.Add(obj);
				return obj;
			}
		}
		GameObject spawned = Instantiate(prefab, position, rotation) as GameObject;
		if (parent != null)
		{
			spawned.transform.parent = parent;
		}
		if (HasInstance() && m_instance.m_prefabsPooled.Contains(prefab))
		{
			m_instance.m_spawnedPrefabs[spawned] = prefab;
		}
		return spawned;
	}

	public static void SpawnFinalize(GameObject obj)
	{
		if (HasInstance() && m_instance.m_reused.Remove(obj))
		{
			obj.SendMessage("OnSpawn", SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// An object the pool did not spawn, or not of a pooled prefab, is taken out of play at once
	/// and destroyed.
	/// </summary>
	public static void Despawn(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		GameObject prefab;
		if (HasInstance() && m_instance.m_spawnedPrefabs.TryGetValue(obj, out prefab))
		{
			m_instance.m_spawnedPrefabs.Remove(obj);
			m_instance.m_reused.Remove(obj);
			obj.SetActive(false);
			if (!m_instance.m_pooled.ContainsKey(prefab))
			{
				m_instance.m_pooled[prefab] = new List<GameObject>();
			}
			m_instance.m_pooled[prefab].Add(obj);
		}
		else
		{
			obj.SetActive(false);
			Destroy(obj);
		}
	}

	/// <summary>
	/// The game scene is going: its pooled objects are destroyed and the pool starts empty.
	/// </summary>
	public static void OnGameLevelDeload()
	{
		foreach (List<GameObject> pooled in m_instance.m_pooled.Values)
		{
			foreach (GameObject obj in pooled)
			{
				if (obj != null)
				{
					Destroy(obj);
				}
			}
		}
		m_instance.m_pooled.Clear();
		m_instance.m_spawnedPrefabs.Clear();
		m_instance.m_reused.Clear();
	}

	void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
	}
}

using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// What starts locked and what games have unlocked. Each completed game unlocks the next locked
/// entry of the list, in order; the state and the number of games played are saved.
/// </summary>
public class SystemUnlocks : Singleton<SystemUnlocks>, ISaveable
{
	[Serializable]
	public class Unlock
	{
		public GameObject m_prefab;
		/// <summary>
		/// The sub-item of the prefab this unlocks (a deity or combo name); empty for the prefab
		/// itself.
		/// </summary>
		public string m_type;
		public string m_description;
		public exSpriteAnimClip m_iconAnimation;
	}

	private static readonly string STR_SAVE_GAMES = "unlocks.games";
	private static readonly string STR_SAVE_UNLOCKED = "unlocks.unlocked";

	[SerializeField] private List<Unlock> m_unlocks = new List<Unlock>();

	// Indexed like m_unlocks.
	private bool[] m_unlocked = new bool[0];
	private int m_numGamesPlayed = 0;
	private List<Unlock> m_lastUnlocks = new List<Unlock>();

	/// <summary>
	/// Only what is in the unlock list can be locked.
	/// </summary>
	public static bool GetLocked(GameObject obj)
	{
		return GetLocked(obj, string.Empty);
	}

	public static bool GetLocked(GameObject obj, string subItem)
	{
		if (!HasInstance())
		{
			return false;
		}
		for (int i = 0; i < m_instance.m_unlocks.Count; i++)
		{
			Unlock unlock = m_instance.m_unlocks[i];
			if ((unlock.m_prefab == obj) && ((unlock.m_type ?? string.Empty) == (subItem ?? string.Empty)))
			{
				return !m_instance.IsUnlocked(i);
			}
		}
		return false;
	}

	public static bool GetUnlocked(GameObject obj)
	{
		return !GetLocked(obj);
	}

	public static bool GetUnlocked(GameObject obj, string subItem)
	{
		return !GetLocked(obj, subItem);
	}

	/// <summary>
	/// The last completed game unlocked something that has yet to be shown.
	/// </summary>
	public static bool GetUnlocksPending()
	{
		return HasInstance() && (m_instance.m_lastUnlocks.Count > 0);
	}

	public static int GetNumGamesPlayed()
	{
		return HasInstance() ? m_instance.m_numGamesPlayed : 0;
	}

	public List<Unlock> GetLastUnlocks()
	{
		return m_lastUnlocks;
	}

	/// <summary>
	/// Every unlock, so the unlock screen can be shown on its own.
	/// </summary>
	public List<Unlock> GetLastUnlocksDebug()
	{
		return new List<Unlock>(m_unlocks);
	}

	public static void OnGameCompleted()
	{
		if (!HasInstance())
		{
			return;
		}
		SystemUnlocks self = m_instance;
		self.m_numGamesPlayed++;
		self.m_lastUnlocks.Clear();
		for (int i = 0; i < self.m_unlocks.Count; i++)
		{
			if (!self.IsUnlocked(i))
			{
				if (self.m_unlocked.Length < self.m_unlocks.Count)
				{
					Array.Resize(ref self.m_unlocked, self.m_unlocks.Count);
				}
				self.m_unlocked[i] = true;
				self.m_lastUnlocks.Add(self.m_unlocks[i]);
				break;
			}
		}
	}

	private bool IsUnlocked(int index)
	{
		return (index < m_unlocked.Length) && m_unlocked[index];
	}

	public void Sync(SaveHelper save)
	{
		save.Sync(STR_SAVE_GAMES, ref m_numGamesPlayed);
		save.Sync(STR_SAVE_UNLOCKED, ref m_unlocked);
	}

	void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
		SystemMain.RegisterSaveable(this);
	}

	void OnDestroy()
	{
		if (SystemMain.GetShutdownInProgress())
		{
			return;
		}
		if (Singleton<SystemMain>.HasInstance())
		{
			SystemMain.UnregisterSaveable(this);
		}
	}
}

/*
 * Defines inspector-set deity data and a singleton that serves it. Lock state is not kept here. It
 * is looked up in SystemUnlocks using m_prefab and the deity's name, and the random pickers use it
 * to return only unlocked deities.
 */
using UnityEngine;

[System.Serializable]
public class Deity
{
	[SerializeField] string				m_name = string.Empty;
	[SerializeField] string				m_text = string.Empty;
	[SerializeField] exSpriteAnimClip	m_portrait;
	[SerializeField] GameObject[]		m_startingMonsters;
	[SerializeField] PlayerModifier[] 	m_modifiers;
	[SerializeField] int				m_gold;
	[SerializeField] Weapon 			m_startingWeapon;
	[SerializeField] Powerup[]			m_startingPowerups;
	
	public string GetName() { return m_name; }
	public string GetText() { return m_text; }
	public exSpriteAnimClip GetPortraitAnim() { return m_portrait; }
	
	public GameObject[] GetStartingMonsters() { return m_startingMonsters; }
	/// <summary>
	/// The index must lie within m_startingMonsters, or the array access throws.
	/// </summary>
	public GameObject GetStartingMonster(int index) { return m_startingMonsters[index]; }
	
	public PlayerModifier[] GetModifiers() { return m_modifiers; }
	
	public int GetStartingGold() { return m_gold; }
	public Weapon GetStartingWeapon() { return m_startingWeapon; }
	public Powerup[] GetStartingPowerups() { return m_startingPowerups; }
	
	/// <summary>
	/// Linear scan comparing each starting monster prefab with the given one; m_startingMonsters
	/// must be assigned.
	/// </summary>
	public bool IsStartingMonster(GameObject monsterPrefab)
	{
		for(int i = 0; i < m_startingMonsters.Length; ++i) {
			if (m_startingMonsters[i] == monsterPrefab) return true;
		}
		return false;
	}
};

public class SystemDeity : Singleton<SystemDeity>
{
	[SerializeField]	Deity[]		m_deities;
	[SerializeField]	Deity[]		m_deitiesDisabled;
	[SerializeField]	GameObject	m_prefab;

	/// <summary>
	/// Lock state is keyed by m_prefab plus the deity name, so two deities with the same name share
	/// one state.
	/// </summary>
	public static bool GetLocked(Deity deity)
	{
		return SystemUnlocks.GetLocked(Instance.m_prefab, deity.GetName());
	}
	
	public static bool GetUnlocked(Deity deity)
	{
		return SystemUnlocks.GetUnlocked(Instance.m_prefab, deity.GetName());
	}
	
	public static Deity[] GetDeities()
	{
		return Get.m_deities;
	}
	
	public static Deity GetDeity(int index)
	{
		// Out-of-range indices, including the -1 from GetRandomUnlockedDeityId, return null
		// instead of throwing.
		if (Get.m_deities.IsIndexValid(index))
		{
			return Get.m_deities[index];
		}
		return null;
	}
	public static Deity GetRandomUnlockedDeity()
	{
		SystemDeity self = Instance;
		
		// Shuffle deities.
		Deity[] shuffled = self.m_deities.ShuffleCopy();
		
		// Find the first unlocked deity.
		for (int i = 0; i < shuffled.Length; ++i) {
			if (SystemUnlocks.GetUnlocked(self.m_prefab, shuffled[i].GetName())) {
				return shuffled[i];
			}
		}

		// Reached when the array is empty or no deity is unlocked.
		return null;
	}
	
	public static int GetRandomUnlockedDeityId()
	{
		SystemDeity self = Instance;
		
		// Create an array of data indices and shuffle it.
		int[] shuffled = new int[self.m_deities.Length];
		
		for (int i = 0; i < shuffled.Length; ++i) {
			shuffled[i] = i;
		}
		
		shuffled.Shuffle();
		
		// Find the first unlocked deity.
		for (int i = 0; i < shuffled.Length; ++i) {
			if (SystemUnlocks.GetUnlocked(self.m_prefab, self.m_deities[shuffled[i]].GetName())) {
				return shuffled[i];
			}
		}
		
		// -1 means no deity is unlocked.
		return -1;	
	}
}

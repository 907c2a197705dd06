/*
 * Keeps one float per eStat value in an array that eStat.Count sizes, and indexes it by the enum.
 * AddStats sums another set into this one element by element. MaxStats keeps the larger value of
 * each entry, and Reset sets every entry to zero. SetStat and IncrementStat return the stored
 * result.
 */
using UnityEngine;

[System.Serializable]
public class PlayerStats
{
	public enum eStat
	{
		KillsHero,
		KillsMonster,
		KillsFriendly,

		DamageHero,
		DamageMonster,
		DamageFriendly,

		HitsHero,
		HitsMonster,
		HitsFriendly,

		TimeHero,
		TimeMonster,
		TimeTotal,

		DeathsHero,
		DeathsMonster,

		FavourEarned,
		FavourSpent,

		XPEarned,
		XPSpent,

		Level,
		LevelSpent,

		HeroVitality,
		HeroStrength,
		HeroDexterity,
		HeroWisdom,
		HeroCharisma,

		VitaeEarned,
		VitaeSpent,

		GoldEarned,
		GoldSpent,

		EctoplasmEarned,
		EctoplasmSpent,

		BossAttempts,

		/// <summary>
		/// Must stay last, because it sizes the array and bounds every loop.
		/// </summary>
		Count
	}

	private float[] m_stats = new float[(int)eStat.Count];

	public float GetStat(eStat stat) {return m_stats[(int)stat];}
	public float SetStat(eStat stat, float val) {return m_stats[(int)stat] = val;}
	public float IncrementStat(eStat stat, float val) {return m_stats[(int)stat] += val;}

	public void AddStats(PlayerStats rhs)
	{
		for(int i=0; i<(int)eStat.Count; ++i)
		{
			m_stats[i] += rhs.m_stats[i];
		}
	}

	public void MaxStats(PlayerStats rhs)
	{
		for(int i=0; i<(int)eStat.Count; ++i)
		{
			m_stats[i] = Mathf.Max(m_stats[i], rhs.m_stats[i]);
		}
	}

	public void Reset()
	{
		for(int i=0; i<(int)eStat.Count; ++i)
		{
			m_stats[i] = 0;
		}
	}
}

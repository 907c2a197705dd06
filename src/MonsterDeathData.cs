using UnityEngine;

/// <summary>
/// How long a dead monster's ghost waits to appear. Each monster death adds to the wait, and the
/// added time wears off, so monsters dying close together come back spaced out.
/// </summary>
[System.Serializable]
public class MonsterDeathData
{
	[SerializeField] private float m_ghostSpawnDelay = 1.0f;
	[SerializeField] private float m_ghostSpawnDelayPerDeath = 0.5f;
	/// <summary>
	/// Seconds for one death to stop counting.
	/// </summary>
	[SerializeField] private float m_deathForgetTime = 5.0f;

	private float m_recentDeaths = 0.0f;

	public float GhostSpawnDelay
	{
		get { return m_ghostSpawnDelay + m_recentDeaths * m_ghostSpawnDelayPerDeath; }
	}

	public void OnMonsterDeath(PlayerData killed)
	{
		m_recentDeaths += 1.0f;
	}

	public void Update()
	{
		if (m_deathForgetTime > 0.0f)
		{
			m_recentDeaths = Mathf.Max(0.0f, m_recentDeaths - Time.deltaTime / m_deathForgetTime);
		}
		else
		{
			m_recentDeaths = 0.0f;
		}
	}
}

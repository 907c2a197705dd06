using UnityEngine;

/// <summary>
/// Timings of the hero change after the hero is killed: the effect on the killer, the slow motion
/// and the waits between the steps.
/// </summary>
[System.Serializable]
public class HeroAscendData
{
	public GameObject m_spawnEffect;
	public float m_waitTimeEffect;
	public float m_waitTimeAscend;
	public float m_waitTimeHeroChange;
	public float m_waitTimeEnd;
	/// <summary>
	/// Game speed while the new hero ascends.
	/// </summary>
	public float m_ascendGameSpeed = 1.0f;
}

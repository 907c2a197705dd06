using System.Collections;
using UnityEngine;

public partial class PropGodStatueGold
{
	/// <summary>
	/// The favour is counted down on the statue's text while the gold spills out at the spawn
	/// offset; the statue then deactivates by itself, as the hero has no favour left.
	/// </summary>
	private IEnumerator CoroutineSpawnGold(int favour, int gold)
	{
		GameObject[] prefabs = { m_prefabGold20, m_prefabGold10, m_prefabGold5, m_prefabGold1 };
		return GoldPickupSpawner.CoroutineSpawnGold(favour, gold, m_textBlood, prefabs, (Vector2)transform.position + m_goldSpawnOffset, transform.parent);
	}
}

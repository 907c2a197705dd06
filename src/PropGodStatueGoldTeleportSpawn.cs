using System.Collections;
using UnityEngine;

public partial class PropGodStatueGoldTeleport
{
	/// <summary>
	/// Converting fills the statue: it plays Action, which shows the favour text as it counts
	/// down, and from then on offers the teleport to the powerup room instead.
	/// </summary>
	private IEnumerator CoroutineSpawnGold(int favour, int gold)
	{
		m_full = true;
		m_states.SetState("Action");
		GameObject[] prefabs = { m_prefabGold20, m_prefabGold10, m_prefabGold5, m_prefabGold1 };
		return GoldPickupSpawner.CoroutineSpawnGold(favour, gold, m_textBlood, prefabs, (Vector2)transform.position + m_goldSpawnOffset, transform.parent);
	}
}

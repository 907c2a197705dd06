using System.Collections;
using UnityEngine;

public partial class PropGodStatueGold
{
	/// <summary>
	/// The favour is counted down on the statue's text while the gold spills out at the spawn
	/// offset; the statue then deactivates by itself, as the hero has no favour left. Converting
	/// activates the store teleporter the statue placed in its room.
	/// </summary>
	private IEnumerator CoroutineSpawnGold(int favour, int gold)
	{
		if (m_propStoreTeleporter != null)
		{
			m_propStoreTeleporter.SendMessage("MsgActivate", SendMessageOptions.DontRequireReceiver);
		}
		GameObject[] prefabs = { m_prefabGold20, m_prefabGold10, m_prefabGold5, m_prefabGold1 };
		return GoldPickupSpawner.CoroutineSpawnGold(favour, gold, m_textBlood, prefabs, (Vector2)transform.position + m_goldSpawnOffset, transform.parent);
	}
}

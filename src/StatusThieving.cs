/*
 * A status that takes effect once when applied and is never kept active: it takes a random amount
 * of the player's gold and drops it as pickups.
 */
using UnityEngine;

public class StatusThieving : Status
{
    [SerializeField]
    private GameObject m_prefabGoldPickup = null;

    [SerializeField]
    private MinMaxRange m_goldToDrop = new MinMaxRange(1f);

    public override bool OnAdd(GameObject gameObject, PlayerData playerData)
    {
        if(playerData != null && playerData.GameObject != null && m_prefabGoldPickup != null)
        {
            // The amount is capped at the gold the player holds.
            float gold = Mathf.Min(m_goldToDrop.GetRandom(), playerData.Gold);
            playerData.SpendGold(gold);

            // One pickup is spawned per whole unit, plus one for any fraction; for example, 2.3
            // gold spends 2.3 and spawns three pickups.
            for (int i = 0; i < gold; ++i)
            {
                m_prefabGoldPickup.Spawn(playerData.GameObject.transform.position);
            }
        }

        // Returning false stops PlayerStatusManager from listing the status.
        return false;
    }
}

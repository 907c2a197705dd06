/*
 * Serializable hit settings that DamageEffect reads for each contact: a layer filter, what to
 * spawn and how to orient it, the knockback direction, contact animations, and whether corpses and
 * friendly targets can be hit.
 */
using UnityEngine;

[System.Serializable]
public class ContactData
{
    /// <summary>
    /// DamageEffect.CalcContactDirection interprets these values, and any value it does not handle
    /// behaves like eBackwards.
    /// </summary>
    public enum eSpawnDirection
    {
        eBackwards,
        eForwards,
        eContactToAttacker,
        eReceiverToContact,
        eEffectToReceiver,
        eEffectToReceiverCenter,
        eAttackerToReciever,
        eReceiverToEffect,
    }

    public bool m_destroyOnHit;
    public GameObject m_spawnOnHit;
    public eSpawnDirection m_spawnDirection;
    public eSpawnDirection m_knockbackDirection;
    public exSpriteAnimClip m_animOnContact;
    public exSpriteAnimClip m_animOnContactVictim;
    public LayerMask m_layerMask = ~0;
    public bool m_spawnAtMiddle = true;
    public bool m_hitCorpses = true;
    public bool m_hitFriendly = true;

    public ContactData()
    {
        m_layerMask = ~0;
        m_destroyOnHit = false;
        m_spawnOnHit = null;
        m_spawnDirection = eSpawnDirection.eBackwards;
        m_knockbackDirection = eSpawnDirection.eBackwards;
    }
}

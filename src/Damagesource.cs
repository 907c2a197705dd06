/*
 * Records who dealt a hit and what it carried. DamageSource names the attacking object, its owner
 * and the owning player. DamageInfo bundles the amount, knockback, stun time and direction with
 * that source. Health.Damage reads and rescales it before forwarding it in messages.
 */
using UnityEngine;

public class DamageSource
{
    public GameObject m_source;
    public GameObject m_sourceOwner;
    public GameObject m_sourceOwnerPlayer;
    public PlayerData m_sourcePlayer;
    public int m_sourceAttack;
    public int m_sourceAttackUId;
    public ValueModifierStack m_damageMod;
    public bool m_attached;

    public DamageSource(GameObject source, GameObject sourceOwner, PlayerData sourcePlayer)
    {
        m_source = source;
        m_sourceOwner = sourceOwner;
        m_sourcePlayer = sourcePlayer;
        // When a PlayerData is given, its GameObject becomes the owning player; otherwise the
        // owner object stands in. Health compares this field against the hero.
        m_sourceOwnerPlayer = sourcePlayer != null ? sourcePlayer.GameObject : sourceOwner;

        // -1 in both attack fields marks a source with no attack attached.
        m_sourceAttack = -1;
        m_sourceAttackUId = -1;
        m_attached = false;
    }

    public DamageSource(GameObject source, GameObject sourceOwner, PlayerData sourcePlayer, int sourceAttack, int sourceAttackUId, ValueModifierStack damageMod, bool attached)
    {
        m_source = source;
        m_sourceOwner = sourceOwner;
        m_sourcePlayer = sourcePlayer;
        m_sourceOwnerPlayer = sourcePlayer != null ? sourcePlayer.GameObject : sourceOwner;

        m_sourceAttack = sourceAttack;
        m_sourceAttackUId = sourceAttackUId;
        m_damageMod = damageMod;
        m_attached = attached;
    }

    public bool IsFriendly(GameObject player)
    {
        // Returns true for a null player, or when neither the source's owning player nor the given
        // player is the hero. A hit involving the hero on either side is never friendly.
        return player == null || (m_sourceOwnerPlayer != SystemPlayers.GetHeroPlayerData().GameObject && player != SystemPlayers.GetHeroPlayerData().GameObject);
    }
}

public class DamageInfo
{
    public float m_amount;
    /// <summary>
    /// The initializer only matters before construction, since the sole constructor overwrites it.
    /// </summary>
    public float m_knockbackMultiplier = 1.0f;
    public float m_stunTime;
    public Status m_status;
    public DamageSource m_source;
    public Vector2 m_direction;
    public GameObject m_victim;
    public exSpriteAnimClip m_animOnContact;
    public exSpriteAnimClip m_animOnContactVictim;

    public DamageInfo(float amount, float knockbackMultiplier, float stunTime, Vector2 direction, DamageSource source)
    {
        m_amount = amount;
        m_knockbackMultiplier = knockbackMultiplier;
        m_stunTime = stunTime;
        m_source = source;
        m_direction = direction;
    }
}

/*
 * Lets an object block DamageEffects that touch it. Its own attacker identity comes from a
 * DamageEffect on the same GameObject, found in Start. DamageEffect.FixedUpdate calls CanNullify
 * to decide whether a contact is blocked and later calls Nullify. Nullify repeats the ownership
 * test, spawns a hit prefab, may give the blocked attacker's player a status, pushes its own owner
 * and plays a bounce animation.
 */
using UnityEngine;

public class DamageNullifier : MonoBehaviour 
{
    private const string ANIM_HIT_NAME = "AnimHitBounce";

    [SerializeField]
    private bool m_nullifyOwnEffects;
    [SerializeField]
    private GameObject m_spawnOnHit;
    [SerializeField]
    private Status m_statusOnHit;
    [SerializeField]
    private float m_statusChance = 0.0f;
    [SerializeField]
    private float m_knockbackMultiplier = 0.0f;

    private DamageEffect m_damageEffect = null;

	void Start ()
    {
        m_damageEffect = GetComponent<DamageEffect>();

	}
	
	void Update () {
	
	}

    public DamageSource GetSource()
    {
        if (m_damageEffect != null)
            return m_damageEffect.GetSource();

        return null;
    }

    /// <summary>
    /// Blocks only attacks from a different player unless m_nullifyOwnEffects is set. A blocked
    /// effect with no source counts as another player's; this effect needs a source.
    /// </summary>
    public bool CanNullify(DamageEffect toNullify)
    {
        if (m_damageEffect == null || toNullify == null)
            return false;

        return m_nullifyOwnEffects || toNullify.GetSource() == null || (m_damageEffect.GetSource().m_sourcePlayer != toNullify.GetSource().m_sourcePlayer);
    }

    /// <summary>
    /// Same ownership rule applied to a player: a null player returns false, and this object's
    /// DamageEffect needs a source.
    /// </summary>
    public bool CanNullify(PlayerData player)
    {
        if (m_damageEffect == null || player == null)
            return false;

        return m_nullifyOwnEffects || (m_damageEffect.GetSource().m_sourcePlayer != player);
    }
	
	public bool Nullify (DamageEffect toNullify, Vector2 knockbackDirection, float knockbackMultiplier) 
    {
        if (m_damageEffect == null || toNullify == null)
            return false;

        bool nullified = m_nullifyOwnEffects || toNullify.GetSource() == null || (m_damageEffect.GetSource().m_sourcePlayer != toNullify.GetSource().m_sourcePlayer);
        if (nullified)
        {
            if (m_spawnOnHit != null)
            {
                var spawn = ExtentionsMethodsPool.SpawnBegin(m_spawnOnHit, (Vector2)transform.position, transform.rotation);
                // Copying the scale keeps a mirrored blocker's hit prefab mirrored.
                spawn.transform.localScale = transform.localScale;
                ExtentionsMethodsPool.SpawnFinalize(spawn);
            }

            // The status goes to the player owning the blocked effect, only when that effect's
            // source is attached, and this object's source and name are passed along.
            // m_statusChance defaults to 0, so this stays off unless it is set.
            if (m_statusOnHit && (m_statusChance >= UnityEngine.Random.value) && (m_damageEffect != null))
            {
                var source = toNullify.GetSource();
                if (source != null && source.m_attached)
                {
                    var parent = source.m_sourceOwnerPlayer;
                    if (parent != null)
                    {
                        var player = parent.GetComponent<Player>();
                        if (player != null)
                            player.AddStatus(m_statusOnHit, m_damageEffect.GetSource(), name);
                    }
                }
            }

            // Pushes this blocker's own owner along knockbackDirection, scaled by the incoming
            // multiplier times m_knockbackMultiplier (e.g. 1 × 0.5 = 0.5); the default 0 disables
            // it. DamageEffect passes the negated knockback direction, so with eBackwards the push
            // follows the attacker's facing.
            if (m_knockbackMultiplier > 0f && m_damageEffect != null && m_damageEffect.GetSource() != null)
            {
                var owner = m_damageEffect.GetSource().m_sourceOwnerPlayer;
                if (owner != null)
                {
                    var player = owner.GetComponent<Player>();
                    if (player != null)
                        player.KnockbackPush(knockbackDirection, knockbackMultiplier * m_knockbackMultiplier);
                }
            }

            PlayHitAnim();
        }
        
        return nullified;
	}

    void PlayHitAnim()
    {
        var anim = GetComponent<Animation>();
        if (anim != null)
        {
            // Rewinding a clip that is already playing restarts it, so repeated blocks each show
            // the full bounce. Without an Animation component nothing plays.
            if (anim.IsPlaying(ANIM_HIT_NAME))
            {
                anim.Rewind(ANIM_HIT_NAME);
            }
            else
            {
                anim.Play(ANIM_HIT_NAME);
            }
        }
    }
}

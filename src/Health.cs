/*
 * Holds an object's hit points and decides whether a hit lands and how much it takes. Max health
 * and resistance start from serialized base values and can be reshaped through ValueModifierStack.
 * Damage filters the hit (active invincibility sources, self-hits), then scales the amount by the
 * source's modifier, the friendly multiplier, resistance and vulnerability. It then either defers
 * to a contact animation or subtracts health and sends OnKilled or OnDamaged upward, plus
 * MsgOnAttackContact to the attacker. Invincibility is a TimedList of named sources that Update
 * ticks; Awake adds a timed "spawned" entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class Health : MonoBehaviour
{
    private static readonly string ANIM_SOURCE = "ANIM";
    private static readonly string STRING_SPAWNED = "spawned";

    [SerializeField]
    private float m_healthMax;
    [SerializeField]
    private bool m_allowAnyDamageSource;
    private float m_healthMaxFinal;
    private float m_healthCurrent;
    private float m_damageResistanceFinal;

    private bool m_vulnerable;
    [SerializeField]
    private float m_vulnerableDamageMult = 1.0f;

    [SerializeField]
    private float m_spawnInvulnerableTime = 0.5f;
    private TimedList<string> m_invincibilityList = new TimedList<string>();
    [SerializeField]
    private string m_vulnerableState = string.Empty;

    [SerializeField]
    private float m_damageResistance = 1.0f;

    [SerializeField]
    private bool m_flashOnHit = true;

    private static readonly string MSG_CONTACTANIM = "MsgContactAnim";
    private static readonly string MSG_ONKILLED = "OnKilled";
    private static readonly string MSG_ONDAMAGED = "OnDamaged";
    private static readonly string MSG_ONATTACKCONTACT = "MsgOnAttackContact";

    public float GetHealthCurrent() { return m_healthCurrent; }
    public float GetHealthMax() { return m_healthMaxFinal; }
    /// <summary>
    /// Clamped to 0..1, so 50 current against a 40 max reads as 1.
    /// </summary>
    public float GetHealthRatio() { return Mathf.Clamp01(m_healthCurrent / m_healthMaxFinal); }
    public bool GetAllowAnyDamageSource() { return m_allowAnyDamageSource; }

    public void ModifyHealthMax(ValueModifierStack modifier)
    {
        // Applies while alive, or before any max has been set.
        if (IsAlive() || m_healthMaxFinal == 0.0f)
        {
            float oldMax = m_healthMaxFinal;
            m_healthMaxFinal = modifier.Modify(m_healthMax);
            // Growth in max is added to current health; a shrink only clamps. Max 100 to 120 with
            // 80 current gives 100. Max 100 to 60 gives 60.
            if (m_healthMaxFinal > oldMax)
            {
                m_healthCurrent += m_healthMaxFinal - oldMax;
            }
            m_healthCurrent = Mathf.Min(m_healthCurrent, m_healthMaxFinal);
        } 
    }

    public void ModifyDamageResistance(ValueModifierStack modifier)
    {
        m_damageResistanceFinal = modifier.Modify(m_damageResistance);
    }

    /// <summary>
    /// Sets health directly with no clamp to the max. It only logs, and only in debug builds, if
    /// the object is dead.
    /// </summary>
    public void ChangeHealth(float newhealth)
    {
        if (IsDead() && Debug.isDebugBuild)
        {
            Debug.LogError("Changed health while dead!");
        }
        m_healthCurrent = newhealth;
    }

    public void AnimVulnerableOn() { m_vulnerable = true; }
    public void AnimVulnerableOff() { m_vulnerable = false; }
    /// <summary>
    /// Drops the animation's invincibility source and vulnerability; other invincibility sources
    /// stay.
    /// </summary>
    public void AnimClearTags() {
        AnimStopInvincibility();
        AnimVulnerableOff();
    }

    public void AnimStartInvincibility()
    {
        StartInvincibility(ANIM_SOURCE);
    }
    public void AnimStopInvincibility()
    {
        StopInvincibility(ANIM_SOURCE);
    }

    /// <summary>
    /// Each string names one source; the object is invincible while any source remains. Stopping
    /// one source leaves the others in place.
    /// </summary>
    public void StartInvincibility(string source)
    {
        m_invincibilityList.Add(source);
    }
    public void StartInvincibility(string source, float time)
    {
        m_invincibilityList.Add(source, time);
    }
    public void StopInvincibility(string source)
    {
        m_invincibilityList.Remove(source);
    }

    /// <summary>
    /// Checks the same gates as Damage without changing anything, and also refuses when the target
    /// is already dead.
    /// </summary>
    public bool CanDamage(DamageSource damageSource)
    {
        if (!m_invincibilityList.Empty())
        {
            return false;
        }
        if (damageSource.m_sourcePlayer != null && damageSource.m_sourcePlayer.GameObject == this.gameObject)
        {
            return false;
        }
        if (!IsAlive())
        {
            return false;
        }
        // Unless any source is allowed, a hit passes only when the hero is the attacker's owning
        // player or is this object.
        if (!m_allowAnyDamageSource && ((SystemPlayers.GetHeroPlayerData().GameObject != damageSource.m_sourceOwnerPlayer && SystemPlayers.GetHeroPlayerData().GameObject != this.gameObject)))
        {
            return false;
        }
        return true;
    } 

    public bool Damage(DamageInfo damage)
    {
        if (!m_invincibilityList.Empty())
        {
            return false;
        }
        if (damage.m_source == null)
        {
            return false;
        }
        if (damage.m_source.m_sourcePlayer != null && damage.m_source.m_sourcePlayer.GameObject == this.gameObject)
        {
            return false;
        }

        // The amount in the caller's DamageInfo is overwritten here and below. The scaled value is
        // what the message receivers see.
        if (damage.m_source.m_damageMod != null)
        {
            damage.m_amount = damage.m_source.m_damageMod.Modify(damage.m_amount);
        }

        // Same condition CanDamage rejects on; here it scales the hit by the friendly multiplier
        // instead of blocking it.
        bool isFriendlyPlayer = !m_allowAnyDamageSource && (SystemPlayers.GetHeroPlayerData().GameObject != damage.m_source.m_sourceOwnerPlayer && SystemPlayers.GetHeroPlayerData().GameObject != this.gameObject);
        if (isFriendlyPlayer)
        {
            damage.m_amount *= SystemBalance.FriendlyDamageMultiplier;
        }

        // A resistance of 2 halves damage and 0.5 doubles it. For example, 10 becomes 5 at
        // resistance 2, then 7.5 with a vulnerable multiplier of 1.5.
        damage.m_amount /= m_damageResistanceFinal;

        if (m_vulnerable)
        {
            damage.m_amount *= m_vulnerableDamageMult;
        }

        // A non-friendly hit with a victim contact animation is handed to MsgContactAnim and
        // reported as landed, without reducing health here.
        if (damage.m_animOnContactVictim && !isFriendlyPlayer)
        {
            SendMessageUpwards(MSG_CONTACTANIM, damage);
            return true;
        }

        // Flashes only on a living target taking positive damage, adding a ColorTinter if the
        // object has none.
        if (m_flashOnHit && m_healthCurrent > 0.0f && damage.m_amount > 0.0f)
        {
            ColorTinter tint = this.GetComponent<ColorTinter>();
            if (tint == null)
            {
                tint = this.gameObject.AddComponent<ColorTinter>();
            }
            tint.AddTint(Singleton<Constants>.Get.m_healthFlashColor, Singleton<Constants>.Get.m_healthFlashTime);
        }

        m_healthCurrent -= damage.m_amount;
        // Health never goes below zero, so IsDead and IsAlive stay exact opposites.
        m_healthCurrent = Mathf.Max(0.0f, m_healthCurrent);

        if (m_healthCurrent <= 0.0f)
        {
            SendMessageUpwards(MSG_ONKILLED, damage, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            SendMessageUpwards(MSG_ONDAMAGED, damage, SendMessageOptions.DontRequireReceiver);

            // One non-friendly hit taken while vulnerable clears the flag and requests
            // m_vulnerableState.
            if (m_vulnerable && !isFriendlyPlayer && !string.IsNullOrEmpty(m_vulnerableState))
            {
                m_vulnerable = false;
                SendMessageUpwards(Constants.MSG_SETSTATE, m_vulnerableState, SendMessageOptions.DontRequireReceiver);
            }
        }

        // The attacking object is told of the contact, and so is its owning player when that is a
        // different non-null object.
        if (damage.m_source.m_source != null)
        {
            damage.m_source.m_source.SendMessage(MSG_ONATTACKCONTACT, damage, SendMessageOptions.DontRequireReceiver);

            if (damage.m_source.m_source != damage.m_source.m_sourceOwnerPlayer && damage.m_source.m_sourceOwnerPlayer != null)
            {
                damage.m_source.m_sourceOwnerPlayer.SendMessage(MSG_ONATTACKCONTACT, damage, SendMessageOptions.DontRequireReceiver);
            }
        }

        return true;
    }

    public void Suicide()
    {
        if (m_healthCurrent > 0.0f)
        {
            m_healthCurrent = 0.0f;
            // Guarded by the alive check, so repeated calls send OnKilled only once. The synthetic
            // hit names this object as its own source.
            SendMessageUpwards(MSG_ONKILLED, new DamageInfo(1.0f, 0.0f, 0.0f, Vector2.right, new DamageSource(this.gameObject, this.gameObject, null)), SendMessageOptions.DontRequireReceiver);
        }
    }

    public void MsgHeal(MsgParams msgParams)
    {
        Heal(msgParams.m_float);
    }

    public void Heal(float amount)
    {
        if (IsDead() && Debug.isDebugBuild)
        {
            Debug.LogError("Chagned health while dead!");
        }
        m_healthCurrent += amount;
        // Healing is capped at the current max.
        m_healthCurrent = Mathf.Min(m_healthCurrent, m_healthMaxFinal);
    }

    public void Resurrect(float withHealth)
    {
        // Lifts health above zero first so ChangeHealth does not log the dead-object error.
        m_healthCurrent = 0.1f;
        ChangeHealth(withHealth);
    }

    public bool IsAlive()
    {
        return m_healthCurrent > 0.0f;
    }

    public bool IsDead()
    {
        return m_healthCurrent <= 0.0f;
    }

    /// <summary>
    /// Resets vulnerability and all invincibility sources; health is left unchanged here.
    /// </summary>
    private void Recycle(GameObject prefab)
    {
        m_vulnerable = false;
        m_invincibilityList.Clear();
    }

    private void Awake()
    {
        PreSpawn();
    }

    /// <summary>
    /// Starts from the base values, so any earlier modifier results are discarded.
    /// </summary>
    private void PreSpawn()
    {
        m_healthMaxFinal = m_healthMax;
        m_healthCurrent = m_healthMaxFinal;
        m_damageResistanceFinal = m_damageResistance;

        if (m_spawnInvulnerableTime > 0.0f)
        {
            StartInvincibility(STRING_SPAWNED, m_spawnInvulnerableTime);
        }
    }

    private void Update()
    {
        // Ticks the list so timed sources such as the spawn grace expire.
        m_invincibilityList.Update();
    }
}

/*
 * Defines weapon templates and combos. Weapon is a component holding the base attack list, combos,
 * special attacks, magic, statuses, and the ranges and chances that WeaponData rolls from. Each
 * Combo chooses a subset of the attacks through a bit mask and scales cost, damage and speed.
 * WeaponMagicEffectData is a damage effect that needs a minimum rolled magic level.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Serializable]
public class Combo
{
    /// <summary>
    /// Each value is a single bit, so several can be combined in Combo.m_attacks; bit i selects
    /// Weapon.m_attacks[i] in WeaponData.CreateWeaponAttackData.
    /// </summary>
    public enum eComboIds
    {
        Combo0 = 1,
        Combo1 = 2,
        Combo2 = 4,
        Combo3 = 8,
        Combo4 = 16,
        Combo5 = 32,
        Combo6 = 64,
        Combo7 = 128,
        Combo8 = 256,
        Combo9 = 512,
        Combo10 = 1024,
        Combo11 = 2048,
        Combo12 = 4096,
        Combo13 = 8192,
        Combo14 = 16384,
        Combo15 = 32768,
    }

	public string		m_name;
	public string		m_description				= string.Empty;
	/// <summary>
	/// Multiplied into the weapon's base cost in WeaponData.GetCost.
	/// </summary>
	public float		m_costMultiplier            = 1f;
	public float		m_comboCooldown             = 0.7f;

	/// <summary>
	/// Multiplied into the rolled multipliers in WeaponData.Init; low and high rolls are then
	/// judged against these values.
	/// </summary>
	public float		m_damageMult                = 1f;
	public float		m_speedMult					= 1f;
    /// <summary>
    /// Used in place of the weapon's relative values by the WeaponData comparisons when this combo
    /// is chosen.
    /// </summary>
    public int			m_relativeDamage;
    public int          m_relativeSpeed;
    public int          m_relativeRange;

	/// <summary>
	/// -1 has every bit set, so a default combo includes all attacks.
	/// </summary>
	[BitMaskAttribute(typeof(eComboIds))]
	public int		m_attacks                       = -1;
}

//------------------------------

public class Weapon : MonoBehaviour
{
    public string               m_weaponName;
    public string               m_weaponDescription;
    public int			        m_cost								= 20;
	public bool                 m_shouldBotPurchase					= true;
    public exSpriteAnimClip     m_animationPurchasableBubble        = null;

    public exSpriteAnimClip     m_animationIdle = null;
    public exSpriteAnimClip     m_animationRun = null;
    public Vector2              m_attackSpawnNode					= Vector2.right;

    public Attacks.eAttackOrderType m_attackOrderType;

    public float                m_attackSpeed						= 1f;
    public float                m_comboResetTime;
    public bool                 m_showDirectionIndicator;

    public List<Combo>              m_combos;
    public List<AttackData>         m_attacks;
    public List<DamageEffectData>   m_attackDamageEffects;
            
    public MinMaxRange          m_magicLevelRange;
    public MinMaxRange          m_magicChanceRange;
    public List<WeaponMagic>    m_magic;

    public List<SpecialAttackData> m_specialAttacks;

    public MinMaxRange          m_damageMultRange;
    public MinMaxRange          m_speedMultRange;

    /// <summary>
    /// The low chance is rolled first, and the high chance only if low fails; with 0.1 and 0.1 that
    /// gives a 10% low, 9% high and 81% normal result.
    /// </summary>
    public float                m_chanceOfDamageLow					= 0.1f;
    public float                m_chanceOfDamageHigh				= 0.1f;
    public float                m_chanceOfSpeedLow					= 0.1f;
    public float                m_chanceOfSpeedHigh					= 0.1f;

    public float                m_chanceOfOwnerStatus				= 0f;
    public List<Status>         m_ownerStatus;
    public float                m_chanceOfStatus				    = 0f;
    public List<Status>         m_status;
    /// <summary>
    /// WeaponData.Init rolls this range into m_statusChance, the chance shown for the rolled
    /// m_status.
    /// </summary>
    public MinMaxRange          m_critChanceRange;

    public List<PlayerModifier> m_modifiers;

    public int                  m_relativeDamage;
    public int                  m_relativeSpeed;
    public int                  m_relativeRange;

    /// <summary>
    /// Every list gets a non-null default, and the combo list starts with one Combo that includes
    /// all attacks.
    /// </summary>
    public Weapon()
    {
        m_weaponName = string.Empty;
        m_weaponDescription = string.Empty;

        m_combos = new List<Combo>(1) { new Combo() };
        m_attacks = new List<AttackData>(1);
        m_attackDamageEffects = new List<DamageEffectData>(1);
        m_magic = new List<WeaponMagic>();
        m_specialAttacks = new List<SpecialAttackData>();
        m_ownerStatus = new List<Status>();
        m_status = new List<Status>();

        m_critChanceRange = new MinMaxRange(0.1f, 0.5f);

        m_modifiers = new List<PlayerModifier>();
    }
}

[System.Serializable]
public class WeaponMagicEffectData: DamageEffectData
{
    public string m_name;
    /// <summary>
    /// Compared with the rolled magic level in WeaponData.GetMagicTagResult.
    /// </summary>
    public int m_magicLevelRequired;
}

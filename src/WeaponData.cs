/*
 * One rolled instance of a Weapon, as offered for purchase. Init picks an unlocked combo and rolls
 * the damage and speed multipliers, special attack, magic, statuses and status chance.
 * CreateWeaponAttackData turns that roll into the attack set the player uses. Cost, display name
 * and description are built on first request and cached, so their random picks stay fixed
 * afterwards. Init must run first, since these methods read m_weapon and the rolled values.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponData: IPurchasable
{
    public Weapon                       m_weapon    = null;
    public float                        m_damageMult; 
    public float                        m_speedMult;
    public SpecialAttackData            m_specialAttack = null;
    public WeaponMagic                  m_magic = null; 
    public int                          m_magicLevel = 0;
    public float                        m_magicChance = 0f;
    public Status                       m_ownerStatus = null;
    public Status                       m_status = null;
    public float                        m_statusChance = 0f;
    public Combo						m_combo = null;

    /// <summary>
    /// -1 means not yet computed; GetCost caches any value of 0 or more.
    /// </summary>
    private float                       m_cost = -1;
    /// <summary>
    /// Null or empty means not yet built; an empty result is rebuilt on each call.
    /// </summary>
    private string                      m_name = null;
    private string                      m_description = null;

    public void Init(Weapon weapon)
    {
        // With no combos, index 0 is out of range, so the overload leaves m_combo null.
        if (weapon.m_combos.Count == 0)
        {
            Init(weapon, 0);
            return;
        }

        List<int> unlockedCombos = new List<int>();

        for (int i = 0; i < weapon.m_combos.Count; ++i)
        {
            // Combos are tested for locking by name, and one is picked uniformly from those
            // unlocked.
            if(!SystemUnlocks.GetLocked(weapon.gameObject, weapon.m_combos[i].m_name))
            {
                unlockedCombos.Add(i);
            }
        }

        // If every combo is locked, an error is logged in debug builds and the first combo is
        // used.
        if(unlockedCombos.Count == 0)
        {
            if(Debug.isDebugBuild)
            {
                Debug.LogError("Unlocked weapon that shoud be locked: " + weapon.m_weaponName);
            }

            Init(weapon, 0);            
            return;
        }

        Init(weapon, unlockedCombos[Random.Range(0, unlockedCombos.Count)]);
    }

    public void Init(Weapon weapon, int combo)
    {
        m_weapon        = weapon;

        m_speedMult     = 1f;
        m_damageMult    = 1f;

        // Each branch draws a fresh Random.value, so the high roll only happens after the low roll
        // fails.
        if (Random.value < m_weapon.m_chanceOfDamageLow)
        {
            m_damageMult = m_weapon.m_damageMultRange.Min;
        }
        else if (Random.value < m_weapon.m_chanceOfDamageHigh)
        {
            m_damageMult = m_weapon.m_damageMultRange.Max;
        }

        if (Random.value < m_weapon.m_chanceOfSpeedLow)
        {
            m_speedMult = m_weapon.m_speedMultRange.Min;
        }
        else if (Random.value < m_weapon.m_chanceOfSpeedHigh)
        {
            m_speedMult = m_weapon.m_speedMultRange.Max;
        }

        m_specialAttack = null;
        if(m_weapon.m_specialAttacks.Count > 0)
        {
            m_specialAttack = m_weapon.m_specialAttacks[Random.Range(0, m_weapon.m_specialAttacks.Count)];
        }

        // The level range is rolled as a float and rounded, for example 2.5 becomes 2 and 2.6
        // becomes 3.
        m_magicLevel	= Mathf.RoundToInt(m_weapon.m_magicLevelRange.GetRandom());
        m_magicChance	= m_weapon.m_magicChanceRange.GetRandom();

        // Magic is chosen only when both the level and the chance are positive; on a fresh object
        // it stays null otherwise.
        if (m_magicLevel > 0 && m_magicChance > 0f && m_weapon.m_magic.Count > 0)
            m_magic = m_weapon.m_magic[Random.Range(0, m_weapon.m_magic.Count)];

        if(Random.value <= m_weapon.m_chanceOfOwnerStatus && m_weapon.m_ownerStatus.Count > 0)
        {
            m_ownerStatus = m_weapon.m_ownerStatus[Random.Range(0, m_weapon.m_ownerStatus.Count)];

            // A rolled status whose object is still locked is discarded, not re-rolled.
            if(SystemUnlocks.GetLocked(m_ownerStatus.gameObject))
            {
                m_ownerStatus = null;
            }
        }

        if(Random.value <= m_weapon.m_chanceOfStatus && m_weapon.m_status.Count > 0)
        {
            m_status = m_weapon.m_status[Random.Range(0, m_weapon.m_status.Count)];

            if(SystemUnlocks.GetLocked(m_status.gameObject))
            {
                m_status = null;
            }
        }

        m_statusChance = m_weapon.m_critChanceRange.GetRandom();

        // Combo multipliers are applied after the roll. A low damage roll of 0.8 with a combo of
        // 1.25 gives 1.0, and GetLowDamage still reports low because it compares against 1.25.
        if (combo < weapon.m_combos.Count)
        {
            m_combo = m_weapon.m_combos[combo];
            m_speedMult *= m_combo.m_speedMult;
            m_damageMult *= m_combo.m_damageMult;
        }
    }
    
    /// <summary>
    /// Builds the attack set for the player from the weapon settings, the combo mask and the
    /// special attack.
    /// </summary>
    public Attacks.PlayerAttacksData CreateWeaponAttackData()
    {
		Attacks.PlayerAttacksData attackData = new Attacks.PlayerAttacksData();

		attackData.m_attackOrderType   = m_weapon.m_attackOrderType;
        attackData.m_attackSpeed       = m_weapon.m_attackSpeed;
		attackData.m_comboResetTime    = m_weapon.m_comboResetTime;
		attackData.m_comboCooldown     = m_combo != null ? m_combo.m_comboCooldown : 0f;
		attackData.m_showDirectionIndicator = m_weapon.m_showDirectionIndicator;

        attackData.m_attacks = new List<AttackData>();
	    for (int i = 0; i < m_weapon.m_attacks.Count; ++i)
	    {
			bool includeInWeaponAttack = true;

	        if (m_combo != null)
	        {
                // Bit i of the mask selects attack i; for example, mask 5 (Combo0 | Combo2) keeps
                // attacks 0 and 2.
                includeInWeaponAttack = ((1 << i) & m_combo.m_attacks) != 0;
			}

            if (includeInWeaponAttack)
            {
                attackData.m_attacks.Add(m_weapon.m_attacks[i]);
            }
		}

        if (m_specialAttack != null)
        {
            // The special attack is appended last, and its index is stored so it can be found in
            // the list; -1 means none.
            attackData.m_attacks.Add(m_specialAttack.m_attackData);
            attackData.m_specialAttackId = attackData.m_attacks.Count - 1;
        }
        else
        {
            attackData.m_specialAttackId = -1;            
        }

		// Assigns the weapon's own list reference, so changes to it show in both places.
		attackData.m_attackDamageEffects	= m_weapon.m_attackDamageEffects;        
        
		return attackData;
    }

    /// <summary>
    /// The weapon's magic level must meet the magic's requirement and a fresh roll must pass; the
    /// tag's effect then has to meet its own level requirement too.
    /// </summary>
    public DamageEffectData GetMagicTagResult(string tag)
    {
        // The level checks use >= like IsMagic, so a weapon exactly at the required level
        // can trigger.
        if (m_magic && m_magicLevel >= m_magic.GetLevelRequired() && m_magicChance >= Random.value)
        {
			WeaponMagicEffectData result = m_magic.GetEffect(tag);
			if(result != null && m_magicLevel >= result.m_magicLevelRequired)
			{
				return result;
			}
	    }

		return null;
    }

    /// <summary>
    /// The cost is the base times the combo multiplier times (1 + trait adjustment), plus the magic
    /// and status add-ons, scaled by the balance multiplier, rounded and clamped at 0. For example,
    /// base 20 with combo 1.5 gives 30; a high damage roll with a max multiplier of 1.4 adds 0.2,
    /// giving 36.
    /// </summary>
    public float GetCost()
	{
        if(m_cost >= 0f)
        {
            return m_cost;
        }

        m_cost = m_weapon.m_cost;

		if (m_combo != null)
		{
			m_cost *= m_combo.m_costMultiplier;
		}

		float modCost = 0f;
		if (GetLowDamage())
		{
			// Each low or high trait moves the cost by half the gap between 1 and the min or max
			// constant.
			modCost -= (1f - Constants.Get.m_weaponCostMultMin) * 0.5f;
		}
		if (GetHighDamage())
		{
			modCost += (Constants.Get.m_weaponCostMultMax - 1f) * 0.5f;
		}
		if (GetLowSpeed())
		{
			modCost -= (1f - Constants.Get.m_weaponCostMultMin) * 0.5f;
		}
		if (GetHighSpeed())
		{
			modCost += (Constants.Get.m_weaponCostMultMax - 1f) * 0.5f;
		}

		m_cost *= 1f + modCost;

        if (m_magic != null)
        {
            // The magic add-on scales with the rolled chance, not the level.
            m_cost += m_magic.GetWeaponCostPerLevel() * m_magicChance;
        }

        if (m_ownerStatus != null)
        {
            // The owner status adds a flat amount, while the target status below scales with its
            // rolled chance.
            m_cost += m_ownerStatus.m_weaponCost;
        }

        if(m_status != null)
        {
            m_cost += m_status.m_weaponCost * m_statusChance;
        }

        m_cost = Mathf.Max(0, Mathf.RoundToInt(m_cost * SystemBalance.PowerupCostMultiplier));
        return m_cost;
	}

    public bool IsMagic()
    {
        if (m_magic == null)
            return false;

        // Unlike GetMagicTagResult, this needs only a chance above zero, with no random roll.
        return m_magicLevel >= m_magic.GetLevelRequired() && m_magicChance > 0f;
    }

    public string GetDisplayName()
    {
        if(!string.IsNullOrEmpty(m_name))
            return m_name;

        if (m_weapon == null)
            return string.Empty;

        // Collects candidate prefixes; a single one is picked at random at the end.
        List<string> prefixes = new List<string>();

        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        if (m_ownerStatus != null && m_ownerStatus.m_weaponNames.Length > 0)
        {
            prefixes.Add(m_ownerStatus.m_weaponNames[Random.Range(0, m_ownerStatus.m_weaponNames.Length)]);
        }

        if(m_status != null && m_status.m_weaponNames.Length > 0)
        {
            prefixes.Add(m_status.m_weaponNames[Random.Range(0, m_status.m_weaponNames.Length)]);
        }

        // Speed and damage words are used only when no status supplies a prefix, at most one of
        // each.
        if(prefixes.Count <= 0)
        {
            if (GetLowSpeed() && Constants.Get.m_weaponNamesSlow.Length > 0)
            {
                prefixes.Add(Constants.Get.m_weaponNamesSlow[Random.Range(0, Constants.Get.m_weaponNamesSlow.Length)]);
            }
            else if (GetHighSpeed() && Constants.Get.m_weaponNamesFast.Length > 0)
            {
                prefixes.Add(Constants.Get.m_weaponNamesFast[Random.Range(0, Constants.Get.m_weaponNamesFast.Length)]);
            }

            if (GetLowDamage() && Constants.Get.m_weaponNamesWeak.Length > 0)
            {
                prefixes.Add(Constants.Get.m_weaponNamesWeak[Random.Range(0, Constants.Get.m_weaponNamesWeak.Length)]);
            }
            else if (GetHighDamage() && Constants.Get.m_weaponNamesStrong.Length > 0)
            {
                prefixes.Add(Constants.Get.m_weaponNamesStrong[Random.Range(0, Constants.Get.m_weaponNamesStrong.Length)]);
            }
		}

        if(prefixes.Count > 0)
        {
            builder.Append(prefixes[Random.Range(0, prefixes.Count)]);
            builder.Append(' ');
        }

        // The combo name replaces the weapon name when a combo is set.
        if (m_combo != null)
        {
            builder.Append(m_combo.m_name);
        }
        else
        {
            builder.Append(m_weapon.m_weaponName);
        }

        m_name = builder.ToString();
        return m_name;
    }

    public string GetDescription()
    {
        if(!string.IsNullOrEmpty(m_description))
        {
            return m_description;
        }

        if (m_weapon == null)
            return string.Empty;

        System.Text.StringBuilder builder = new System.Text.StringBuilder();

        if (m_combo != null && !string.IsNullOrEmpty(m_combo.m_description))
        {
            builder.Append(m_combo.m_description);
            builder.Append('.');
        }
        else if (!string.IsNullOrEmpty(m_weapon.m_weaponDescription))
        {
            builder.Append(m_weapon.m_weaponDescription);
            builder.Append('.');
        }

        // A random template from the constants is filled with the coloured magic name as {0}.
        if (IsMagic())
        {
			string magicType   = string.Format("<color=#28bbcc>{0}</color>", m_magic.GetDisplayName());
            string magicDescription = Constants.Get.m_weaponMagicDescription[Random.Range(0, Constants.Get.m_weaponMagicDescription.Length)];
            builder.Append('\n');
            builder.AppendFormat(magicDescription, magicType);
        }

        if(m_ownerStatus != null)
        {
            builder.AppendFormat("\n<color=#774789>{0}.</color>", m_ownerStatus.m_description);
        }

        string weaponName = m_combo != null ? m_combo.m_name : m_weapon.m_weaponName;
        // showComma is true until the first trait phrase is written. The first phrase starts with
        // "\nHas " and later ones join with " with ", for example "Has an unusually fast attack
        // speed with abnormally high damage for a" followed by the name.
        bool showComma = true;

        if (GetHighSpeed())
        {
            if(showComma)
                builder.Append("\nHas ");
            else
                builder.Append(" with ");

            builder.Append("an unusually <color=#a19473>fast attack speed</color>");
            showComma = false;
        }

        if (GetHighDamage())
        {
			if (showComma)
				builder.Append("\nHas ");
			else
				builder.Append(" with ");

			builder.Append("abnormally <color=#a19473>high damage</color>");
            showComma = false;
		}

        if (GetLowSpeed())
        {
			if (showComma)
				builder.Append("\nHas ");
			else
				builder.Append(" with ");

			builder.Append("an unusually <color=#a19473>low attack speed</color>");
            showComma = false;
		}

        if (GetLowDamage())
        {
			if (showComma)
				builder.Append("\nHas ");
			else
				builder.Append(" with ");

			builder.Append("abnormally <color=#a19473>poor damage</color>");
            showComma = false;
		}

        if(!showComma)
        {
            builder.AppendFormat(" for a {0}", weaponName);
            builder.Append(".");
        }

        if(m_status != null)
        {
            // The chance is shown as a rounded percentage, for example 0.237 becomes 24%.
            builder.AppendFormat("\n<color=#b78f2d>{0}% chance of {1}.</color>", Mathf.RoundToInt(m_statusChance * 100f), m_status.m_description);
        }

        m_description = builder.ToString();
        return m_description;
    }

    public exSpriteAnimClip GetPurchasableAnim()
    {
        return m_weapon != null ? m_weapon.m_animationPurchasableBubble : null;
    }

    public bool GetShouldBotsPurchase()
    {
        return m_weapon != null ? m_weapon.m_shouldBotPurchase : false;
    }

    /// <summary>
    /// Positive means this weapon hits harder. A tie in relative damage is broken only by this
    /// weapon's own low or high roll; the other weapon's roll is not considered.
    /// </summary>
    public int CompareWeaponDamage(WeaponData other)
    {
        int otherDamage = other.m_combo == null ? other.m_weapon.m_relativeDamage : other.m_combo.m_relativeDamage;
        int thisDamage = m_combo == null ? m_weapon.m_relativeDamage : m_combo.m_relativeDamage;

        int result = thisDamage - otherDamage;

        if (result == 0 && GetLowDamage())
        {
            result--;
        }

        if (result == 0 && GetHighDamage())
        {
            result++;
        }

        return result;
    }

    public int CompareWeaponSpeed(WeaponData other)
    {
        int otherSpeed = other.m_combo == null ? other.m_weapon.m_relativeSpeed : other.m_combo.m_relativeSpeed;
        int thisSpeed = m_combo == null ? m_weapon.m_relativeSpeed : m_combo.m_relativeSpeed;

        int result = thisSpeed - otherSpeed;

        if (result == 0 && GetLowSpeed())
        {
            result--;
        }

        if (result == 0 && GetHighSpeed())
        {
            result++;
        }

        return result;
    }

    /// <summary>
    /// There is no tie-break, because range is never rolled.
    /// </summary>
    public int CompareWeaponRange(WeaponData other)
    {
        int otherRange = other.m_combo == null ? other.m_weapon.m_relativeRange : other.m_combo.m_relativeRange;
        int thisRange = m_combo == null ? m_weapon.m_relativeRange : m_combo.m_relativeRange;

        int result = thisRange - otherRange;

        return result;
    }

    /// <summary>
    /// The rolled part is judged against the combo's multiplier, or against 1 without a combo, with
    /// a 0.001 margin for float error.
    /// </summary>
    private bool GetLowDamage()
    {
		return m_damageMult < (m_combo == null ? 1 : m_combo.m_damageMult - 0.001f);
    }

    private bool GetHighDamage()
    {
		return m_damageMult > (m_combo == null ? 1 : m_combo.m_damageMult + 0.001f);
    }

    private bool GetLowSpeed()
    {
        return m_speedMult < (m_combo == null ? 1 : m_combo.m_speedMult - 0.001f);
    }

    private bool GetHighSpeed()
    {
		return m_speedMult > (m_combo == null ? 1 : m_combo.m_speedMult + 0.001f);
	}
}

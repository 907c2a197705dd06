/*
 * Shop item prop that offers a weapon or powerup to the hero, shows its info box and sells it for
 * gold. Each public SetPurchasable overload stores the item and records its category and button
 * label. It then calls the private overload, which caches the sprite and tinter, sets the
 * affordable state and swaps the sprite to the item's anim. OnPlayerCanAction raises a flag that
 * Update turns into Activate or Deactivate and then clears, and Update also re-tints the prop when
 * the hero's gold crosses the cost. OnAction checks ownership, spends gold, hands the item to the
 * player and despawns the prop.
 */
using UnityEngine;
using System.Text;

public class PropPurchasable : Prop
{
    public enum eType
    {
        Weapon,
        Spell,
        Artifact,
        Potion,
    }

	[SerializeField] private GameObject m_indicator;
    [SerializeField] private GameObject m_cantAfford;
    [SerializeField] private Animation m_bubbleAnim;
    [SerializeField] private AudioCue m_soundPurchase;
    [SerializeField] private AudioCue m_soundPurchaseCantAfford;
    /// <summary>
    /// Tint added while the hero can't afford the item and removed when they can; its default has
    /// zero alpha.
    /// </summary>
    [SerializeField] private Color m_cantAffordTint = Color.white.WithAlpha(0f);

	private exSprite m_sprite;
    private ColorTinter m_tint;
	private bool m_actionPossible;
	private PlayerData m_actionerData;
	private IPurchasable m_purchasable;
    private WeaponData m_weaponData;
    private Powerup m_powerup;
	private bool m_active;
    /// <summary>
    /// Last affordability result; Update compares it with a fresh check so the indicator and tint
    /// change only when the answer flips.
    /// </summary>
    private bool m_canAffordCached;
    /// <summary>
    /// Button label passed to the info box, replaced by the SetPurchasable overloads.
    /// </summary>
    private string m_buyText = "BUY";
    /// <summary>
    /// Set when a swapped item is re-offered; it makes GetCost return 0.
    /// </summary>
    private bool m_swapped;
    private eType m_purchasableType;
    
    /// <summary>
    /// With this false, OnAction despawns the prop after every purchase.
    /// </summary>
    private static readonly bool ALLOW_SWAP = false;

    public eType GetPurchasableType()
    {
        return m_purchasableType;
    }

    public WeaponData GetWeaponData()
    {
        return m_weaponData;
    }

    public Powerup GetPowerup()
    {
        return m_powerup;
    }

	public void SetPurchasable(WeaponData purchasable)
    {
        m_weaponData = purchasable;
        // The cast routes to the shared private overload instead of recursing into this one.
        SetPurchasable((IPurchasable)purchasable);
        m_buyText = "BUY WEAPON";
        m_purchasableType = eType.Weapon;
	}

	public void SetPurchasable(Powerup purchasable, eType type)
    {
        m_powerup = purchasable;
        SetPurchasable(purchasable);
        m_purchasableType = type;
        
        // A Weapon type passed here leaves the label as it was, since only Potion, Artifact and
        // Spell set one.
        if(type == eType.Potion)
        {
            m_buyText = "BUY POTION";
        }

        if(type == eType.Artifact)
        {
            m_buyText = "BUY ARTIFACT";
        }

        if(type == eType.Spell)
        {
            m_buyText = "BUY SPELL";
        }
	}

    void SetPurchasable(IPurchasable purchasable)
    {
        // Components are fetched once and reused by later calls.
        if(m_sprite == null)
        {
            m_sprite = GetComponent<exSprite>();
        }

        if(m_tint == null)
        {
            m_tint = GetComponent<ColorTinter>();
        }

        m_purchasable = purchasable;
        // Needs hero data here, unlike GetCost, which has a branch for none.
        m_canAffordCached = SystemLevel.GetHeroPlayerData().Gold >= this.GetCost();

        if(m_cantAfford != null)
        {
            m_cantAfford.SetActive(!m_canAffordCached);
        }
        if(m_canAffordCached)
        {
            m_tint.RemoveTint(m_cantAffordTint);
        }
        else
        {
            m_tint.AddTint(m_cantAffordTint);
        }

        // The item's anim name is looked up as a sprite index in the prop's own atlas; with no
        // atlas the sprite stays as it was.
        if(purchasable.GetPurchasableAnim() != null)
        {
            if(m_sprite.atlas != null)
            {
                m_sprite.SetSprite(m_sprite.atlas, m_sprite.atlas.GetIndexByName(purchasable.GetPurchasableAnim().name), true);
            }
        }
    }

	public float GetCost()
    {
		// Swapped items cost nothing. Otherwise the base cost goes through the hero's
		// PurchasableCost modifier and is floored, e.g. 25 modified to 22.5 gives 22.
		if(m_purchasable == null || m_swapped){ return 0f; }

        if(SystemLevel.GetHeroPlayerData() != null)
        {
            return Mathf.Floor(SystemLevel.GetHeroPlayerData().GameData.Modify(PlayerModifier.eType.PurchasableCost, m_purchasable.GetCost()));
        }
        else
        {
            return Mathf.Floor(m_purchasable.GetCost());
        }
	}

    public bool GetShouldBotPurchase()
    {
        if(m_purchasable == null){ return false;}

        return m_purchasable.GetShouldBotsPurchase();
    }
	
	public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
		// Only a hero may buy, and only once an item is set; the alternate button is refused.
		if(m_purchasable == null || actioner == null){ return false; }
		if(!actioner.IsHero){ return false; }
        if(altButton){ return false; }

        return true;
	}

    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if(!GetCanAction(actioner, altButton))
        {
            return false;
        }

        m_actionPossible = true;
        m_actionerData = actioner;

        return true;
    }

	public override bool OnAction(Player actioner, bool altButton)
    {
		if(!GetCanAction(actioner.GetPlayerData(), altButton)){ return false; }
		// m_active only turns true in Update after the range flag is seen, so an action on the
		// very frame the player arrives is refused.
		if(!m_active){ return false; }

        GUIGame gui = SystemLevel.GetGUI();
		if(gui)
        {
            // Ownership is checked before spending, so an owned artifact never costs gold; a
            // refused purchase still returns true, marking the action as handled.
            if(GetAlreadyOwned())
            {
                SystemAudio.Play(m_soundPurchaseCantAfford);
                return true;
            }

			// SpendGold decides affordability itself rather than m_canAffordCached, so the cached
			// value only drives visuals.
			if(!actioner.GetPlayerData().SpendGold(GetCost()))
            {
                SystemAudio.Play(m_soundPurchaseCantAfford);
				return true;
            }
            else
            {
                SystemAudio.Play(m_soundPurchase);
            }
			
			if(m_weaponData != null)
			{
                // The prop keeps whatever ChangeWeapon returns; a null result or ALLOW_SWAP being
                // false despawns the prop and hides the info box.
                m_weaponData = actioner.ChangeWeapon(m_weaponData as WeaponData);
                if(m_weaponData == null || !ALLOW_SWAP)
                {
				    ExtentionsMethodsPool.Despawn(gameObject);
                    gui.HideInfoBox();
                }
                else
                {
                    m_swapped = true;
                    SetPurchasable(m_weaponData);
                    ShowInfoBox();
                }
			}
            else if(m_powerup)
			{
                // Same handling as the weapon branch, using what Collect returns.
                this.m_powerup = m_powerup.Collect(actioner.GetPlayerData());
                if(m_powerup == null || !ALLOW_SWAP)
                {
                    ExtentionsMethodsPool.Despawn(gameObject);
                    gui.HideInfoBox();
                }
                else
                {
                    m_swapped = true;
                    SetPurchasable(m_powerup);
                    ShowInfoBox();
                }
			}
		}

		return true;
	}

    public bool GetAlreadyOwned()
    {
        // Only artifacts of stack type NoStack count as owned. Non-artifacts short-circuit before
        // m_powerup is touched, so weapon props with no powerup are fine here.
        return (this.m_purchasableType == eType.Artifact && this.m_powerup.GetStackType() == Powerup.eStackType.NoStack && SystemLevel.GetHeroPlayerData().GameData.HasPowerup(this.m_powerup));
    }

    private void Start() 
    {
		m_indicator.gameObject.SetActive(false);
	}

    private void Update() 
    {
        // Activate and Deactivate run only when the range flag changes, so the info box is shown
        // once per approach.
        if(!m_active)
        {
            if(m_actionPossible){ Activate(); }
        }
        else
        {
            if(!m_actionPossible){ Deactivate(); }
        }

        if(m_purchasable != null) 
        {
            // Rechecked every frame because gold or the cost modifier can change while the item is
            // on display.
            if(m_canAffordCached != (SystemLevel.GetHeroPlayerData().Gold >= this.GetCost()))
            {
                m_canAffordCached = SystemLevel.GetHeroPlayerData().Gold >= this.GetCost();
                if(m_cantAfford != null)
                {
                    m_cantAfford.SetActive(!m_canAffordCached);

                    if(!m_canAffordCached)
                    {
                        // The cant-afford sprite is re-enabled and set to white each time it
                        // reappears, so it shows at full opacity whatever state it was left in.
                        exSprite cantAffordSprite = m_cantAfford.GetComponent<exSprite>();
                        cantAffordSprite.enabled = true;
                        cantAffordSprite.color = Color.white;
                    }
                }
                if(m_canAffordCached)
                {
                    m_tint.RemoveTint(m_cantAffordTint);
                }
                else
                {
                    m_tint.AddTint(m_cantAffordTint);
                }
            }
        }
        
        // Cleared every frame; OnPlayerCanAction must raise it again before the next Update to
        // keep the prop active.
        m_actionPossible = false;
    }

    private void Activate()
    {
        m_active = true;
        // The indicator and bubble still show when no item is set; only the info box needs one.
        if(m_purchasable != null)
        {
            this.ShowInfoBox();
        }
        
        m_indicator.gameObject.SetActive(true);
        m_bubbleAnim.Play("BubbleActivate");
    }

    private void Deactivate()
    {
        m_active = false;
        m_bubbleAnim.Play("BubbleDeactivate");
        GUIGame gui = SystemLevel.GetGUI();
        if(gui)
        {
            gui.HideInfoBox();
        }
    }

    private void ShowInfoBox()
    {
        bool alreadyOwned = false;
        GUIGame gui = SystemLevel.GetGUI();
        if(gui && m_purchasable != null)
        {
            string description = m_purchasable.GetDescription();
            // Only one note is added, chosen in this order: spell replacement, owned artifact,
            // weapon comparison.
            if(this.m_purchasableType == eType.Spell && SystemLevel.GetHeroPlayerData().GameData.GetPowerupSwappable() != null)
            {
                description = description + "\n\nReplaces " + SystemLevel.GetHeroPlayerData().GameData.GetPowerupSwappable().GetDisplayName();
            }
            else if(GetAlreadyOwned())
            {
                description += "\n\nYou already own this artifact.";

                alreadyOwned = true;
            }
            else if(this.m_purchasableType == eType.Weapon)
            {
                StringBuilder compDescription = new StringBuilder();
                compDescription.Append(description);
                compDescription.Append("\n\nCURRENT WEAPON COMPARISON: ");

                WeaponData equipped = SystemPlayers.GetHeroPlayerData().GameData.GetWeaponData();
                // Each comparison maps to a tag: below -1 gives a double minus, -1 a minus, 0 an
                // equals, 1 a plus, above 1 a double plus, with minus and plus tags wrapped in
                // colour markup; e.g. damage 2, speed -1, range 0 reads ++DAMAGE -SPEED =RANGE.
                int comp = this.m_weaponData.CompareWeaponDamage(equipped);
                if(comp < -1) { compDescription.Append("<color=#b6442e>--DAMAGE</color> "); }
                else if(comp == -1) { compDescription.Append("<color=#b6442e>-DAMAGE</color> "); }
                else if(comp == 0) { compDescription.Append("=DAMAGE "); }
                else if(comp == 1) { compDescription.Append("<color=#7fa135>+DAMAGE</color> "); }
                else { compDescription.Append("<color=#7fa135>++DAMAGE</color> "); }

                comp = this.m_weaponData.CompareWeaponSpeed(equipped);
                if(comp < -1) { compDescription.Append("<color=#b6442e>--SPEED</color> "); }
                else if(comp == -1) { compDescription.Append("<color=#b6442e>-SPEED</color> "); }
                else if(comp == 0) { compDescription.Append("=SPEED "); }
                else if(comp == 1) { compDescription.Append("<color=#7fa135>+SPEED</color> "); }
                else { compDescription.Append("<color=#7fa135>++SPEED</color> "); }

                comp = this.m_weaponData.CompareWeaponRange(equipped);
                if(comp < -1) { compDescription.Append("<color=#b6442e>--RANGE</color> "); }
                else if(comp == -1) { compDescription.Append("<color=#b6442e>-RANGE</color> "); }
                else if(comp == 0) { compDescription.Append("=RANGE "); }
                else if(comp == 1) { compDescription.Append("<color=#7fa135>+RANGE</color> "); }
                else { compDescription.Append("<color=#7fa135>++RANGE</color> "); }
                
                description = compDescription.ToString();
            }

            // An owned artifact is shown as unaffordable, with ALREADY OWNED in place of NOT
            // ENOUGH GOLD.
            bool canAfford = m_canAffordCached && !alreadyOwned;
            string nextText = alreadyOwned ? "ALREADY OWNED" : "NOT ENOUGH GOLD";
            gui.ShowInfoBox(
                m_purchasable.GetDisplayName(),
                description,
                m_buyText,
                nextText,
                m_purchasable.GetPurchasableAnim(),
                (int)this.GetCost(),
                canAfford
                );
        }
    }
}

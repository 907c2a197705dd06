/*
 * Menu item showing a monster portrait, an evolve-available star and, in purchasable mode, a price
 * or lock marker. Every visual state (normal, disabled, selected, action) is shown through
 * MenuFlashEffect by calling EndFlash and then StartFlash with that state's colour and size,
 * because StartFlash is ignored while an earlier flash is active. SetMonster or
 * SetMonsterPurchasable fills the item from a Player. Start moves the item and its price object
 * under a new shared parent, which OnDestroy removes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuItemMonster : MenuTextMenuItem
{	
	// Editor	
	[SerializeField] private exSprite m_image;
	[SerializeField] private exSprite m_background;
	[SerializeField] private MenuFlashEffect m_flashEffect;
	[SerializeField] private GameObject m_lock;
	[SerializeField] private TextMesh m_star;
	[SerializeField] private GameObject m_price;
	[SerializeField] private TextMesh m_priceText;
	[SerializeField] private Color m_disabledTint = Color.black;
	[SerializeField] private Color m_priceTextColorCantAfford = Color.red;
	[SerializeField] private Color m_actionColorCantAfford = Color.red;

	// Variables
	private bool m_canAfford = true;
	/// <summary>
	/// Set by SetMonsterPurchasable before it calls SetEnabled, which reads it to decide whether
	/// the lock and price markers are shown.
	/// </summary>
	private bool m_purchasable ;

	public override void Initialise(GameObject messageObject, MenuTextMenuItemData data)
	{
		base.Initialise(messageObject, data);

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			// m_textSize acts as a scale factor on the item's transform, not as a font size.
			m_flashEffect.StartFlash(m_textColor, m_textSize);
		}
	}
	public override Rect GetHotspot()
	{
		if (m_background != null && m_background.renderer != null)
		{
			// World-space extents are divided by the item's own local scale. For example, extents
			// of 2.4 at a local scale of 1.2 give a half-width of 2 around the bounds centre.
			Vector2 extentsHalf = new Vector2(m_background.renderer.bounds.extents.x / transform.localScale.x, m_background.renderer.bounds.extents.y / transform.localScale.y);
			return Rect.MinMaxRect(m_background.renderer.bounds.center.x - extentsHalf.x, m_background.renderer.bounds.center.y - extentsHalf.y, m_background.renderer.bounds.center.x + extentsHalf.x, m_background.renderer.bounds.center.y + extentsHalf.y);
		}
		// Without a background renderer, the hotspot is an empty rect at the origin.
		return new Rect(0.0f,0.0f,0.0f,0.0f);
	}
	public void SetMonster(Player player, PlayerData playerData)
	{
		SetMonster(player);

		if (player != null)
		{

			bool evolveStar = false;
			// The star lights if any evolve target is both affordable with current Vitae and
			// unlocked, and the loop stops at the first such target.
			foreach (Player evolve in player.GetEvolveTo())
			{
				if (playerData.Vitae >= evolve.GetEvolveCost(playerData.GameData) && SystemUnlocks.GetUnlocked(evolve.gameObject))
				{
					evolveStar = true;
					break;
				}
			}

			if (m_star != null)
			{
				m_star.gameObject.SetActive(evolveStar);
				m_star.color = playerData.Setup.m_colourLevelResults;
			}
		}
	}
	public void SetMonsterPurchasable(Player player, PlayerData playerData)
	{
		m_purchasable = true;
		SetMonster(player);

		if (player != null)
		{
			// The displayed price is the evolve cost times ten, rounded up, so a cost of 2.35
			// shows 24.
			m_priceText.text = Mathf.CeilToInt(player.GetEvolveCost(playerData.GameData) * 10.0f).ToString();
			bool locked = SystemUnlocks.GetLocked(player.gameObject);
			// A locked monster counts as unaffordable even when there is enough Vitae.
			m_canAfford = playerData.Vitae >= player.GetEvolveCost(playerData.GameData) && !locked;
			m_priceText.color = (m_canAfford) ? playerData.Setup.m_colourLevelResults : m_priceTextColorCantAfford;
			if (m_star != null)
			{
				m_star.gameObject.SetActive(m_canAfford);
				m_star.color = playerData.Setup.m_colourLevelResults;
			}
			// SetMonster has just hidden both the price and the lock, and SetEnabled shows
			// whichever one matches the locked state.
			SetEnabled(!locked);
		}
	}
	private void SetMonster(Player player)
	{
		if (player != null)
		{	
			player.SetupPortrait(m_image);
			exClipping clipper = m_image.GetComponent<exClipping>();
			clipper.AddPlane(m_image.GetComponent<exPlane>());

			Utils.SetPalettedClipShader(player.renderer, m_image.renderer);

			m_price.SetActive(false);
			m_lock.SetActive(false);

		}
	}
	public override void SetEnabled(bool enabled)
	{
		base.SetEnabled(enabled);

		// Outside purchasable mode, both markers stay hidden.
		m_lock.SetActive(m_purchasable && !enabled);
		m_price.SetActive(m_purchasable && enabled);

		if (m_flashEffect != null)
		{
			if (enabled)
			{
				m_flashEffect.EndFlash();
				m_flashEffect.StartFlash(m_textColor, m_textSize);

				m_image.GetComponent<ColorTinter>().RemoveTint(m_disabledTint);

			}
			else
			{
				m_flashEffect.EndFlash();
				m_flashEffect.StartFlash(m_textColorDisabled, m_textSize);

				m_image.GetComponent<ColorTinter>().AddTint(m_disabledTint);
			}
		}

	}
	public override void OnSelect(bool instant)
	{
		base.OnSelect(instant);

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColorSelected, m_textSizeSelected);
		}
	}
	public override void OnDeselect()
	{
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColor, m_textSize);
		}
		base.OnDeselect();
	}
	public override void OnAction()
	{
		base.OnAction();

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			// The can't-afford colour is used only when the item is purchasable and unaffordable.
			m_flashEffect.StartFlash((m_canAfford || !m_purchasable) ? m_textColorAction : m_actionColorCantAfford, m_textSizeSelected);
		}

		// After m_actionWaitTime, the coroutine returns the item to its selected look.
		StartCoroutine(CoroutineOnAction());
	}

	///////////////////////////////////////////////////////////////////////////////
	// override Implementation
	///////////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	void Start () 
	{
		// A new "Item" object takes this item's place in the hierarchy and holds both the item and
		// its price object. This happens before base.Start runs.
		GameObject parent = new GameObject("Item");
		parent.transform.parent = transform.parent;
		m_price.transform.parent = parent.transform;
		transform.parent = parent.transform;

		base.Start();
	}
	void Update()
	{
		base.Update();
	}
	void OnDestroy()
	{
		// During shutdown, the wrapper object is left alone.
		if (SystemMain.GetShutdownInProgress())
		{
			return;
		}
		// Destroys the wrapper created in Start, which is also this item's parent.
		Destroy(m_price.transform.parent.gameObject);
	}

	///////////////////////////////////////////////////////////////////////////////
	// Methods
	///////////////////////////////////////////////////////////////////////////////
	IEnumerator CoroutineOnAction()
	{
		yield return Wait.WaitForTime(this, m_actionWaitTime);

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColorSelected, m_textSizeSelected);
		}
	}
}

/*
 * A pickup that costs favour. It cannot be collected for its first two seconds, and it shows a
 * price label below itself while its sprite is nearly opaque. It refuses collectors with no player
 * data or too little favour, and it deducts the scaled price before passing collection to the base
 * pickup.
 */
using UnityEngine;

public class PickupPowerup : Pickup
{
	[SerializeField] private float m_favourRequired = 15;
	
	private EffectText m_priceText;
	private exSprite m_sprite;
	private float m_timer = 0f;
	
	private void Start ()
	{
		// Collection starts off; Update turns the collider back on once m_timer passes 2 seconds.
		collider.enabled = false;
		
		if (m_favourRequired > 0f)
		{
			GameObject priceTextObj = Constants.Get.m_prefabEffectTextPickupCost.gameObject.Spawn(transform.position + new Vector3(0f, -5f, -50f), Quaternion.identity, transform);
			m_priceText = priceTextObj.GetComponent<EffectText>();
			// The label shows the scaled price without rounding, e.g. 15 with multiplier 2 gives
			// "f30".
			m_priceText.SetText("f" + (m_favourRequired*SystemBalance.PowerupCostMultiplier));
		}
		
		m_sprite = GetComponent<exSprite>();
	}
	
	private void Update ()
	{
		m_timer += Time.deltaTime;
		
		if (m_timer > 2f)
		{
			collider.enabled = true;
		}
		
		if (m_priceText != null && m_sprite != null && renderer.material != null)
		{
			// The label follows the sprite's fade and is shown only while alpha is above 0.9.
			bool visible = m_sprite.color.a > 0.9f;
		
			if (m_priceText.gameObject.activeSelf != visible)
			{
				m_priceText.gameObject.SetActive(visible);
			}
		}
	}
	
	public override bool CanCollect (GameObject obj, IPickupCollector collector)
	{
		if (collector.GetPlayerData() == null)
		{
			return false;
		}
		
		// This uses the same scaled price as the label and Collect, so a player holding exactly
		// the price can collect.
		if (m_favourRequired*SystemBalance.PowerupCostMultiplier > collector.GetPlayerData().Favour)
		{
			//Player is too poor
			return false;
		}
		
		return base.CanCollect(obj, collector);
	}
	
	public override bool Collect (GameObject obj, IPickupCollector actioner)
	{
		if (actioner.GetPlayerData() != null)
		{
			// Favour is spent before base Collect runs, whatever that call returns.
			actioner.GetPlayerData().SpendFavour(m_favourRequired*SystemBalance.PowerupCostMultiplier);
		}
		
		return base.Collect(obj, actioner);
	}
}

/*
 * Inspector-set data for one weapon magic: required level, contact-effect prefab, display name,
 * cost per level, swipe tint and named effects, exposed through plain getters.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponMagic : MonoBehaviour {
	[SerializeField] private int m_magicLevelRequired;
	[SerializeField] private GameObject m_prefabContactEffect;
	[SerializeField] private string m_displayName = string.Empty;
	[SerializeField] private float m_weaponCostPerLevel = 20;
	[SerializeField] private Color m_swipeTint = Color.white;
	[SerializeField] private List<WeaponMagicEffectData> m_effects = new List<WeaponMagicEffectData>();

	public WeaponMagicEffectData GetEffect(string name)
	{
		// Returns the first effect whose m_name matches exactly, or null if none does.
		foreach (var item in m_effects) {
			if (item.m_name == name)
				return item;
		}

		return null;
	}

	public string GetDisplayName() {
		return m_displayName;
	}

	public float GetWeaponCostPerLevel() {
		return m_weaponCostPerLevel;
	}

	public List<WeaponMagicEffectData> GetEffects()
	{
		// Returns the component's own list, so changes made by callers persist.
		return m_effects;
	}

	public int GetLevelRequired() {
		return m_magicLevelRequired;
	}

	public GameObject GetContactEffect()
	{
		return m_prefabContactEffect;
	}

	public Color GetColor()
	{
		return m_swipeTint;
	}
}

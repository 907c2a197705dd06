/*
 * Draws one player's powerups as a row of animated icons, the swappable powerup first and then the
 * rest. Update fetches the player by the id from SetPlayerId and walks the powerups with a shared
 * index. Icon objects are created the first time an index is reached and reused afterwards. Icons
 * at indexes beyond the current count are not touched.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIPowerups : MonoBehaviour
{
	// --------------------------------
	// INSPECTOR
	// --------------------------------
	[SerializeField] private int m_offset;

	// --------------------------------
	// PRIVATE
	// --------------------------------
	private PlayerData m_player;
	private int m_playerId;
	private List<exSpriteAnimation> m_icons = new List<exSpriteAnimation>(1);

	// --------------------------------
	// PUBLIC METHODS
	// --------------------------------
	public void SetPlayerId(int playerId) { m_playerId = playerId; }

	// --------------------------------

	void Start()
	{
	}

	void Update()
	{
		m_player = SystemPlayers.GetPlayer(m_playerId);
		if (m_player == null || !m_player.IsActive) return;

		// Display swappable powerup before the rest.
		int index = 0;
		UpdateIcon(m_player.GameData.GetPowerupSwappable(), ref index);

		// Display remaining powerups.
		foreach (Powerup powerup in m_player.GameData.GetPowerups())
		{
			UpdateIcon(powerup, ref index);
		}
	}

	private void UpdateIcon(Powerup pup, ref int index)
	{
		// Powerups that are null or have no GUI icon are skipped and take no slot, so later icons
		// move left.
		if (pup && pup.GetGUIIcon() != null)
		{
			// Create new icon?
			if (index >= m_icons.Count)
			{
				GameObject iconObj = new GameObject("PowerupIcon");
				iconObj.transform.parent = transform;
				// Icons are spaced along X by m_offset. With an offset of 12, index 2 sits at x =
				// 24.
				iconObj.transform.localPosition = new Vector3(m_offset * index, 0.0f, 0.0f);
				iconObj.layer = 17;

				exSprite sprite = iconObj.AddComponent<exSprite>();
				// Uses the atlas from the powerup's own sprite, at frame 0. The animation supplies
				// the frames that are actually shown.
				sprite.SetSprite(pup.GetComponent<exSprite>().atlas, 0, false);

				m_icons.Add(iconObj.AddComponent<exSpriteAnimation>());
			}

			// Update icon animation.
			exSpriteAnimation anim = m_icons[index];
			if (anim != null)
			{
				// The clip is swapped only when it differs from the one playing. It is registered
				// under the powerup's name cut to 10 characters, and an existing clip of that name
				// is reused.
				if (anim.GetCurrentAnimation() == null || anim.GetCurrentAnimation().clip != pup.GetGUIIcon())
				{
					string str = pup.name;
					str = str.Substring(0, Mathf.Min(10, str.Length));
					if (anim.GetAnimation(str) == null)
					{
						anim.AddAnimation(str, pup.GetGUIIcon());
					}
					anim.Play(str);
				}
			}
			++index;
		}
	}
}

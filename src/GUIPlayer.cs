/*
 * A per-player HUD panel that looks up its player's record in SystemPlayers by id every frame and
 * refreshes the on-screen values from it: name and special-bar heights, level, hero health,
 * special charge, fodder, favour, vitae, gold and the portrait. SetPlayer stores the id, and Start
 * reads that id once to copy the name and GUI colours, so the id should be set before Start runs.
 * Increases are found by comparing each value with an integer cached from the previous frame, and
 * an increase triggers a short flash. Favour gains are summed into a tally that a timer shows and
 * then hands to CoroutineFavourTally, and CleanupCoroutineFavourTally restores the normal favour
 * display.
 */
using UnityEngine;
using System.Collections;

public class GUIPlayer : MonoBehaviour
{
	// Inspector assigned //
	[SerializeField] private GUIBar m_barHealth;
	[SerializeField] private exSprite m_barHealthFront;
	/// <summary>
	/// Upper limit for the health bar. A hero with 12 maximum health is drawn with a maximum of
	/// 9.25.
	/// </summary>
	[SerializeField] private float m_barHealthMax = 9.25f;
	[SerializeField] private GUIBar m_barSpecial;
	[SerializeField] private GUIBar m_barFodder;
	[SerializeField] private TextMesh m_name;
	[SerializeField] private TextMesh m_level;
	[SerializeField] private MenuFlashEffect m_levelContainer;
	[SerializeField] private TextMesh m_favour;
	[SerializeField] private MenuFlashEffect m_favourContainer;
	[SerializeField] private MenuFlashEffect m_favourTallyContainer;
	[SerializeField] private TextMesh m_favourTallyText;
	[SerializeField] private Color m_favourTallyColour = Color.red;
	[SerializeField] private float m_favourTallyTime = 5.0f;
	[SerializeField] private AnimationCurve m_favourTallyMoveCurve = new AnimationCurve();
	[SerializeField] private TextMesh m_gold;
	[SerializeField] private MenuFlashEffect m_goldContainer;
	[SerializeField] private TextMesh m_vitae;
	[SerializeField] private MenuFlashEffect m_vitaeContainer;
	[SerializeField] private exSprite m_portrait;
	[SerializeField] private GUIPowerups m_powerups;

	[SerializeField] private float m_nameHeight;
	[SerializeField] private float m_nameHeightHero;
	[SerializeField] private float m_barSpecialHeight;
	[SerializeField] private float m_barSpecialHeightHero;
	// --------------------------------
	// PRIVATE
	// --------------------------------
	private int m_playerId;
	private GameObject m_playerObject;
	private WeaponData m_playerWeapon;
	/// <summary>
	/// Starts at 1, so a first reading above 1 flashes the level.
	/// </summary>
	private int m_levelCached = 1;
	private int m_goldCached;
	private int m_favourCached;
	private int m_vitaeCached;
	private float m_favourTallyTimer;
	/// <summary>
	/// Favour gained since the tally display began, shown as "+N".
	/// </summary>
	private int m_favourTally;
	/// <summary>
	/// True while CoroutineFavourTally owns the favour display. While it is set, Update leaves the
	/// favour text alone.
	/// </summary>
	private bool m_favourTallyActive;
	/// <summary>
	/// Replaced in Start by the favour text's real scale. Cleanup restores the text to this scale.
	/// </summary>
	private Vector3 m_favourOriginalScale = Vector2.one;
	// --------------------------------
	// PUBLIC METHODS
	// --------------------------------
	public void SetPlayer(int playerId)
	{
		// Also passes the id to the powerup row and to the player-number component, if either is
		// present.
		m_playerId = playerId;

		if (m_powerups != null)
		{
			m_powerups.SetPlayerId(playerId);
		}

		MenuPlayerNumber playerNumberComponent = GetComponent<MenuPlayerNumber>();
		if (playerNumberComponent != null)
		{
			playerNumberComponent.SetPlayerNumber(playerId);
		}
	}

	public void FlashGoldStart()
	{
		m_goldContainer.StartFlashRepeating(Colours.GetColour(eColour.Gold), 1.1f, 0.2f, 0.2f);
	}

	public void FlashGoldStop()
	{
		m_goldContainer.StopFlashRepeating();
	}

	public void FlashFavourStart()
	{
		m_favourContainer.StartFlashRepeating(Colours.GetColour(eColour.HeroBlood), 1.1f, 0.2f, 0.2f);
	}

	public void FlashFavourStop()
	{
		m_favourContainer.StopFlashRepeating();
	}
	// --------------------------------

	void OnDisable()
	{
		// Stopping the coroutines first means cleanup is the last thing to touch the favour and
		// tally containers.
		StopAllCoroutines();
		CleanupCoroutineFavourTally();
	}

	void Start()
	{
		// Attaches the portrait's plane to its clipping component. Update detaches it and attaches
		// it again whenever it rebuilds the portrait.
		exClipping clipping = m_portrait.GetComponent<exClipping>();
		clipping.AddPlane(m_portrait.GetComponent<exPlane>());

		PlayerData data = SystemPlayers.GetPlayer(m_playerId);
		if (data == null) return;

		m_name.text = data.Name;
		m_name.color = data.Setup.m_colourGUI;
		m_level.color = data.Setup.m_colourGUI;
		m_barHealthFront.color = data.Setup.m_colourGUI;
		// Seeds the caches from current values so the first Update does not treat existing favour
		// or gold as a gain.
		m_favourCached = Mathf.FloorToInt(data.Favour);
		m_goldCached = Mathf.FloorToInt(data.Gold);
		m_favourOriginalScale = m_favour.transform.localScale;
	}

	void Update()
	{
		PlayerData data = SystemPlayers.GetPlayer(m_playerId);
		if (data == null) return;

		// Update name position.
		Vector3 namePos = m_name.transform.localPosition;
		namePos.y = data.IsHero ? m_nameHeightHero : m_nameHeight;
		m_name.transform.localPosition = namePos;

		// Update special bar position.
		Vector3 specBarPos = m_barSpecial.transform.localPosition;
		specBarPos.y = data.IsHero ? m_barSpecialHeightHero : m_barSpecialHeight;
		m_barSpecial.transform.localPosition = specBarPos;

		// Update level.
		int level = Mathf.FloorToInt(data.Level);
		m_level.text = level.ToString();
		if (level > m_levelCached)
		{
			// The flash plays only when the level rises. A drop just updates the text and the
			// cache.
			m_levelContainer.Flash(Color.white, 1.1f, 0.15f);
		}
		m_levelCached = level;

		// Update health (hero only).
		if (m_barHealth)
		{
			m_barHealth.gameObject.SetActive(data.IsHero);
			if (data.IsHero && data.GameObject != null)
			{
				// Health is read from the hero returned by SystemLevel, not from this panel's own
				// record.
				Health hp = SystemLevel.GetHeroPlayerData().GameObject.GetComponent<Health>();
				m_barHealth.SetMax(Mathf.Min(m_barHealthMax, hp.GetHealthMax()));
				m_barHealth.SetValue(Mathf.Min(m_barHealthMax, hp.GetHealthCurrent()));
			}
		}

		// Update special bar.
		if (m_barSpecial != null)
		{
			// The bar is hidden and set to zero unless the player object exists and has a special
			// or powerup attack.
			bool active = false;
			if (data.GameObject != null)
			{
				Player player = data.GameObject.GetComponent<Player>();
				if (player != null && player.HasSpecialOrPowerupAttack())
				{
					m_barSpecial.gameObject.SetActive(true);
					m_barSpecial.SetValue(player.GetSpecialChargeRatio());
					active = true;
				}
			}

			if (!active)
			{
				m_barSpecial.gameObject.SetActive(false);
				m_barSpecial.SetValue(0.0f);
			}
		}

		// Update fodder bar.
		if (m_barFodder != null)
		{
			// The fodder bar shows only while the player is not alive. Its maximum is
			// SystemBalance.EctoplasmMax passed through the player's EctoplasmMax modifier.
			if (!data.IsAlive)
			{
				m_barFodder.SetMax(data.GameData.Modify(PlayerModifier.eType.EctoplasmMax, SystemBalance.EctoplasmMax));
				m_barFodder.gameObject.SetActive(true);
				m_barFodder.SetValue(data.Ectoplasm);
			}
			else
			{
				m_barFodder.gameObject.SetActive(false);
			}
		}

		// Update favour.
		if (m_favour != null)
		{
			int favour = Mathf.FloorToInt(data.Favour);

			if (!m_favourTallyActive)
			{
				// Each new gain adds to the tally and restarts the timer. For example, cached 10
				// and now 13 gives +3 for 5 seconds; a further +2 later makes +5 and resets the
				// timer to 5.
				if (favour > m_favourCached)
				{
					m_favourTallyTimer = m_favourTallyTime;
					m_favourTally += favour - m_favourCached;

					StartCoroutine(CoroutineFavourFlash());
				}

				if (m_favourTallyTimer > 0.0f)
				{
					m_favour.text = "+" + m_favourTally.ToString();

					if (SystemLevel.GetDoorsLocked())
					{
						// While the doors are locked, the timer is held at 1 second, so the tally
						// stays on screen until they unlock.
						m_favourTallyTimer = 1.0f;
					}
					else
					{
						m_favourTallyTimer -= Time.deltaTime;
					}
					if (m_favourTallyTimer <= 0.0f)
					{
						// The coroutine sets m_favourTallyActive before its first yield. From the
						// next frame on, this branch is skipped, so the coroutine is not started
						// twice.
						StartCoroutine(CoroutineFavourTally());
					}
				}
				else
				{
					m_favour.text = favour.ToString();
				}
			}

			// The cache updates even during the tally animation, so gains made during it are not
			// counted into a later tally.
			m_favourCached = favour;
		}

		// Update vitae.
		if (m_vitae != null && m_vitaeContainer != null && m_vitaeContainer.gameObject.activeSelf)
		{
			// Shown as ten times the stored value, floored. For example, 2.37 displays as 23.
			int vitae = Mathf.FloorToInt(data.Vitae * 10);
			m_vitae.text = vitae.ToString();
			if (vitae > m_vitaeCached)
			{
				m_vitaeContainer.Flash(Color.white, 1.1f, 0.15f);
			}
			m_vitaeCached = vitae;
		}

		// Update gold.
		if (m_gold != null)
		{
			int gold = Mathf.FloorToInt(data.Gold);
			m_gold.text = gold.ToString();
			if (gold > m_goldCached)
			{
				m_goldContainer.Flash(Color.white, 1.1f, 0.15f);
			}
			m_goldCached = gold;
		}

		// Update portrait reference.
		if (m_playerObject != data.GameObject || (object)m_playerWeapon != data.GameData.GetWeaponData())
		{
			m_playerObject = data.GameObject;
			m_playerWeapon = data.GameData.GetWeaponData();
			if (data.GameObject != null)
			{
				exClipping clipping = m_portrait.GetComponent<exClipping>();

				// The plane is detached while SetupPortrait changes the portrait and attached
				// again afterwards. A paletted clip shader is then applied from the player's
				// renderer.
				clipping.RemovePlane(m_portrait.GetComponent<exPlane>());
				data.GameObject.GetComponent<Player>().SetupPortrait(m_portrait);
				clipping.AddPlane(m_portrait.GetComponent<exPlane>());
				Utils.SetPalettedClipShader(data.GameObject.renderer, m_portrait.renderer);
			}
		}
	}

	// Flashes favour text _separately_ to flash timer.
	private IEnumerator CoroutineFavourFlash()
	{
		// Shows white for 0.15 seconds, then switches to the tally colour. This runs independently
		// of the tally timer.
		m_favourContainer.EndFlash();
		m_favourContainer.StartFlash(Color.white, 1.1f);

		yield return Wait.WaitForTime(this, 0.15f);

		m_favourContainer.EndFlash();
		m_favourContainer.StartFlash(m_favourTallyColour, 1.0f);
	}

	// Flip favour from player container to favour tally container and animate it moving off screen.
	private IEnumerator CoroutineFavourTally()
	{
		m_favourTallyActive = true;

		// Turn off and clean up favour component.
		m_favourContainer.EndFlash();
		m_favourContainer.gameObject.SetActive(false);
		m_favourTallyText.text = m_favourTally.ToString();

		// Turn on and flash favour tally component.
		m_favourTallyContainer.gameObject.SetActive(true);
		// Waits one frame after activation before reading the container's position. That position
		// is the base for the move.
		yield return Wait.WaitForEndOfFrame(this);
		Vector3 favourTallyPos = m_favourTallyContainer.transform.localPosition;
		m_favourTallyContainer.StartFlash(Color.white, 1.0f);

		yield return Wait.WaitForTime(this, 0.1f);
		m_favourTallyContainer.EndFlash();

		// Move favour tally container off screen using Animation Curve.
		float timer = 0.0f;
		// Runs until the time of the curve's last key, each frame adding the curve's value as a Y
		// offset from the starting position.
		while (timer < m_favourTallyMoveCurve.keys[m_favourTallyMoveCurve.length - 1].time)
		{
			timer += Time.deltaTime;
			m_favourTallyContainer.transform.localPosition = favourTallyPos + new Vector3(0.0f, m_favourTallyMoveCurve.Evaluate(timer), 0.0f);
			yield return Wait.WaitForEndOfFrame(this);
		}

		yield return Wait.WaitForTime(this, 0.2f);

		// Ten on/off cycles of 0.1 seconds each, about 2 seconds of blinking.
		for (int i = 0; i < 10; ++i)
		{
			m_favourTallyContainer.StartFlash(Color.white, 1.0f);
			yield return Wait.WaitForTime(this, 0.1f);
			m_favourTallyContainer.EndFlash();
			yield return Wait.WaitForTime(this, 0.1f);
		}

		// Restores the favour container and clears the tally. The flag is then set again so the
		// enlarged text is still treated as part of the tally phase, and the final cleanup can
		// shrink it back.
		CleanupCoroutineFavourTally();

		// Scale up the favour text and flash container.
		m_favourTallyActive = true;
		m_favour.transform.localScale = m_favourOriginalScale * 1.5f;
		for (int i = 0; i < 5; ++i)
		{
			m_favourContainer.StartFlash(Color.white, 1.0f);
			yield return Wait.WaitForTime(this, 0.1f);
			m_favourContainer.EndFlash();
			yield return Wait.WaitForTime(this, 0.1f);
		}

		CleanupCoroutineFavourTally();
	}

	private void CleanupCoroutineFavourTally()
	{
		if (m_favourTallyActive)
		{
			m_favourContainer.gameObject.SetActive(true);
			m_favourTallyContainer.gameObject.SetActive(false);

			// Moves the tally container back onto the favour container's position, ready for the
			// next tally.
			m_favourTallyContainer.transform.localPosition = m_favourContainer.transform.localPosition;
			m_favourContainer.EndFlash();
			m_favour.transform.localScale = m_favourOriginalScale;

			m_favourTallyActive = false;
			m_favourTally = 0;
		}
	}
}

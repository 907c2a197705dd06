/*
 * An XP bar drawn over a player. It stays hidden until the XP value changes, then shows for
 * m_showTime seconds after the last change or movement. The data comes from SetPlayerData or,
 * failing that, from the Player on the root object. Three sprites show the level's maximum, the
 * real value and an animated value. After m_animWaitTime the animated value moves toward the real
 * value. When the player has gained levels, GetValue reports the old maximum so the bar fills up,
 * wraps to zero and advances m_lastLevel one level at a time, spawning level-up and upgrade
 * effects.
 */
using UnityEngine;
using System.Collections;

public class GUIXPBar : MonoBehaviour
{
	public exSprite m_total;
	public exSprite m_current;
	public exSprite m_currentAnimated;
	public float m_showTime = 0.5f;
	public float m_animWaitTime = 0.5f;
	public float m_animDecreaseSpeed = 5.0f;
	public float m_animIncreaseSpeed = 5.0f;
	public float m_valueScale = 1.0f;
	private Player m_player;
	private PlayerData m_data;
	private float m_lastValue;
	private float m_showTimer;
	private float m_animWaitTimer;
	private float m_valueAnimated;
	/// <summary>
	/// The level currently drawn, which may lag behind the player's real level during the fill
	/// animation.
	/// </summary>
	private float m_lastLevel;
	private float m_lastValueMax;

	public void SetPlayerData(PlayerData data)
	{
		m_data = data;
	}

	private float GetValue()
	{
		// For example, at level 3 with a maximum of 100, reaching level 4 with 20 XP makes this
		// return 100 until the animation reaches 100. m_lastLevel then becomes 4, the maximum is
		// reloaded, and it returns 20.
		return (m_data.Level == m_lastLevel) ? m_data.XP : m_lastValueMax;
	}

	private float GetValueMax()
	{
		return m_lastValueMax;
	}

	void Start()
	{
		// All three sprites start hidden until an XP change turns them on.
		m_total.enabled = false;
		m_current.enabled = false;
		m_currentAnimated.enabled = false;
	}

	void Update()
	{
		// Undo a negative scale inherited from the parent.
		if (transform.lossyScale.x < 0.0f)
		{
			transform.localScale = new Vector3(-transform.localScale.x, 1.0f, 1.0f);
		}

		if (m_data == null)
		{
			m_player = transform.root.GetComponent<Player>();
			if (m_player != null)
			{
				m_data = m_player.GetPlayerData();
				m_lastLevel = m_data.Level;
				m_lastValue = m_data.XP;
				m_valueAnimated = m_lastValue;
				m_lastValueMax = m_data.XPRequired;
			}
		}
		if (m_data != null)
		{
			m_showTimer -= Time.deltaTime;

			if (!Mathf.Approximately(m_lastValue, GetValue()))
			{
				m_showTimer = m_showTime;
				m_lastValue = GetValue();
				// A change in a direction whose animation speed is not positive snaps straight
				// to the new value; otherwise it animates.
				if (m_lastValue < m_valueAnimated && m_animDecreaseSpeed <= 0.0f)
				{
					m_valueAnimated = m_lastValue;
				}
				if (m_lastValue > m_valueAnimated && m_animIncreaseSpeed <= 0.0f)
				{
					m_valueAnimated = m_lastValue;
				}
				m_animWaitTimer = m_animWaitTime;
			}

			if (m_showTimer <= 0.0f)
			{
				m_total.enabled = false;
				m_current.enabled = false;
				m_currentAnimated.enabled = false;
			}
			else
			{
				m_animWaitTimer -= Time.deltaTime;
				// While the animation is still waiting, the visibility timer is held full so the
				// bar does not hide before it moves.
				if (m_animWaitTimer > 0.0f)
				{
					m_showTimer = m_showTime;
				}
				if (m_animWaitTimer <= 0.0f)
				{
					if (m_valueAnimated > GetValue() && m_animDecreaseSpeed > 0.0f)
					{
						m_valueAnimated = Mathf.Max(m_valueAnimated - m_animDecreaseSpeed * Time.smoothDeltaTime, GetValue());
					}
					if (m_valueAnimated < GetValue() && m_animIncreaseSpeed > 0.0f)
					{
						m_showTimer = m_showTime;
						m_valueAnimated += m_animIncreaseSpeed * Time.smoothDeltaTime;
						if (m_valueAnimated >= GetValueMax() && m_lastLevel < m_data.Level)
						{
							m_lastLevel += 1.0f;
							m_valueAnimated = 0.0f;
							m_lastValueMax = m_data.XPRequired;
							// If the drawn level is more than 5 behind the real level, it jumps
							// straight to the real level.
							if (m_data.Level > (m_lastLevel + 5.0f))
							{
								m_lastLevel = m_data.Level;
							}
							// The effect at the level's index is used when that index exists,
							// otherwise the first one. Reaching level 10 also starts the game
							// music.
							if (Singleton<Constants>.Get.m_heroLevelUpEffects.Length > 0)
							{
								GameObject effect = Singleton<Constants>.Get.m_heroLevelUpEffects[0];
								int level = Mathf.RoundToInt(m_data.Level);
								if (Singleton<Constants>.Get.m_heroLevelUpEffects.IsIndexValid(level))
								{
									effect = Singleton<Constants>.Get.m_heroLevelUpEffects[level];
								}
								if (level == 10)
								{
									SystemMain.PlayMusicGame();
								}
								if (m_data.GameObject != null)
								{
									if (effect != null)
									{
										ExtentionsMethodsPool.Spawn(effect, m_data.GameObject.transform.position, Quaternion.identity);
									}
									// The stat upgrade effect is chosen by the upgrade type of the
									// newly drawn level and spawned one second later.
									int heroUpgradeType = (int)SystemBalance.GetUpgradeType(m_lastLevel);
									if (Singleton<Constants>.Get.m_heroUpgradeTypes.IsIndexValid(heroUpgradeType) &&
										Singleton<Constants>.Get.m_heroUpgradeTypes[heroUpgradeType].m_effect != null)
									{
										StartCoroutine(CoroutineStatUpgrade(Singleton<Constants>.Get.m_heroUpgradeTypes[heroUpgradeType].m_effect));
									}
								}
							}
						}
						// Stops an overshoot at the target value.
						m_valueAnimated = Mathf.Min(m_valueAnimated, GetValue());
					}
				}
				m_total.enabled = true;
				m_current.enabled = true;
				m_currentAnimated.enabled = true;
				m_total.scale = new Vector2(GetValueMax() * m_valueScale, m_total.scale.y);
				m_current.scale = new Vector2(GetValue() * m_valueScale, m_current.scale.y);
				m_currentAnimated.scale = new Vector2(m_valueAnimated * m_valueScale, m_currentAnimated.scale.y);
				// The widths are value times m_valueScale, and all three sprites are placed at
				// minus the maximum width, so they share one left edge.
				float totalScale = -GetValueMax() * m_valueScale;
				m_total.transform.localPosition = new Vector3(totalScale, 0, m_total.transform.localPosition.z);
				m_current.transform.localPosition = new Vector3(totalScale, 0, m_current.transform.localPosition.z);
				m_currentAnimated.transform.localPosition = new Vector3(totalScale, 0, m_currentAnimated.transform.localPosition.z);
			}
		}
	}

	private IEnumerator CoroutineStatUpgrade(GameObject prefab)
	{
		// After the delay, the data, prefab and player object are checked again before spawning.
		yield return Wait.WaitForTime(this, 1.0f);

		if (m_data != null && prefab != null && m_data.GameObject != null)
		{
			ExtentionsMethodsPool.Spawn(prefab, m_data.GameObject.transform.position, Quaternion.identity);
		}
	}
}

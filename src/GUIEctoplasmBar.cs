/*
 * Shows the hero's progress toward the next fodder unit as a fraction from 0 to 1, binding lazily
 * to the Player on its root. The bars stay hidden until that fraction changes, then show for
 * m_showTime, while a trailing bar waits m_animWaitTime and then moves toward the current value at
 * the configured speeds per second.
 */
using UnityEngine;
using System.Collections;
using ex2D;

public class GUIEctoplasmBar : MonoBehaviour 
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

	private float m_lastFodderAvailable;

	public void SetPlayerData(PlayerData data)
	{
		m_data = data;
		m_lastFodderAvailable = m_data.GetFodderAvailable();
	}

	/// <summary>
	/// Reports 1 while more fodder is available than last recorded, so the bar reads full until
	/// hiding resyncs m_lastFodderAvailable; otherwise it is ectoplasm left over past whole fodder
	/// costs, divided by one cost.
	/// </summary>
	float GetValue()
	{
		// If we have enough points to upgrade, always show the upgrade bar full
		return m_data.GetFodderAvailable() > m_lastFodderAvailable ? 1.0f : ((m_data.Ectoplasm % SystemBalance.EctoplasmFodderCost) / SystemBalance.EctoplasmFodderCost);
	}
		
	float GetValueMax()
	{
		return 1.0f;
	}
	
	void Start () 
	{
		m_total.enabled = false;
		m_current.enabled = false;
		m_currentAnimated.enabled = false;
	}
	
	void Update () 
	{
		// Flip ourselves around backwards
		if(this.transform.lossyScale.x < 0)
		{
			// Negating local x when the lossy scale is negative cancels a mirrored parent, so the
			// bar reads the same way; y and z are reset to 1.
			this.transform.localScale = new Vector3(-this.transform.localScale.x, 1, 1);
		}
		
		if(m_data == null)
		{
			m_player = this.transform.root.GetComponent<Player>();
			if(m_player != null)
			{
				m_data = m_player.GetPlayerData();
				m_lastValue = m_data.Ectoplasm;
				m_valueAnimated = m_lastValue;
			}
		}
		
		if(m_data != null)
		{
			m_showTimer -= Time.deltaTime;

			// If we have enough points to buy a unit, set the last available fodder to the same so the bar appears the same as if the unit had spawned
			if(m_data.GetFodderAvailable() < m_lastFodderAvailable)
			{
				m_lastFodderAvailable = m_data.GetFodderAvailable();
			}

			if(Mathf.Approximately(m_lastValue, GetValue()) == false)
			{
				m_showTimer = m_showTime;
				m_lastValue = GetValue();
				
				// On a drop the trailing bar jumps to the new value and the show timer is zeroed,
				// which hides the bars this same frame.
				if(m_lastValue < m_valueAnimated && m_animIncreaseSpeed > 0)
				{
					m_valueAnimated = m_lastValue;
					m_showTimer = 0;
					m_animWaitTimer = 0;
				}
				
				if(m_lastValue > m_valueAnimated && m_animDecreaseSpeed > 0)
				{
					m_valueAnimated = m_lastValue;
				}
				
				m_animWaitTimer = m_animWaitTime;
			}
			
			if(m_showTimer <= 0)
			{		
				m_total.enabled = false;
				m_current.enabled = false;
				m_currentAnimated.enabled = false;

				// Make sure the last available fodder is the same as the player data so the bar appears correct when it shows again
				m_lastFodderAvailable = m_data.GetFodderAvailable();
			}
			else
			{
				// Hold animation after change
				m_animWaitTimer -= Time.deltaTime;
				// While the hold lasts, the show timer keeps being refilled so the bars can't hide
				// mid-hold.
				if(m_animWaitTimer > 0)
				{
					m_showTimer = m_showTime;
				}
				
				// After the hold, the trailing bar moves by speed times frame time and is clamped
				// at the current value; the 0.001 margin stops it chasing rounding noise.
				if(m_animWaitTimer <= 0 && m_valueAnimated > GetValue() + 0.001f && m_animDecreaseSpeed > 0)
				{
					m_valueAnimated = Mathf.Max(m_valueAnimated - m_animDecreaseSpeed * Time.smoothDeltaTime, GetValue());
				}
				
				if(m_animWaitTimer <= 0 && m_valueAnimated < GetValue() - 0.001f && m_animIncreaseSpeed > 0)
				{
					m_showTimer = m_showTime;
					m_valueAnimated += m_animIncreaseSpeed * Time.smoothDeltaTime;						
					m_valueAnimated = Mathf.Min(m_valueAnimated, GetValue());
				}
				
				m_total.enabled = true;
				m_current.enabled = true;
				m_currentAnimated.enabled = true;
				
				m_total.scale = new Vector2(GetValueMax() * m_valueScale, m_total.scale.y);
				m_current.scale = new Vector2(GetValue() * m_valueScale, m_current.scale.y);
				m_currentAnimated.scale = new Vector2(m_valueAnimated * m_valueScale, m_currentAnimated.scale.y);
				
				// All three bars share an x offset of minus the full length, so they start at a
				// common point and differ only in x scale.
				float posX = -1 * GetValueMax() * m_valueScale;
				m_total.transform.localPosition = new Vector3(posX, 0f, m_total.transform.localPosition.z);
				m_current.transform.localPosition = new Vector3(posX, 0f, m_current.transform.localPosition.z);
				m_currentAnimated.transform.localPosition = new Vector3(posX, 0f, m_currentAnimated.transform.localPosition.z);
			}
		}
	}	
	
	IEnumerator CoroutineStatUpgrade(GameObject prefab)
	{	
		yield return Wait.WaitForTime(this, 1.0f);
		
		if(m_data != null && prefab != null && m_data.GameObject != null)
		{
			prefab.Spawn(m_data.GameObject.transform.position, Quaternion.identity);
		}
	}
}

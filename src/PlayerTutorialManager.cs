/*
 * Tracks tutorial tooltips for one player and decides from gameplay state when to spawn or remove
 * them. TutorialData holds the tunable thresholds and the prefab list, read through
 * Constants.Get.m_tutorialData. PlayerTuteManager keeps one ToolTip record per eTuteToolTip value.
 * Initialise must run before Update, which every frame ages shown tips, despawns those flagged to
 * hide, and runs one rule per tip kind. OnXPSpawned, OnXPCollected and OnSpecialUsed are event
 * hooks feeding the counters and timers those rules read.
 */
using UnityEngine;

[System.Serializable]
public class TutorialData
{
	public GameObject[] m_toolTipPrefabs;		// Indexed by PlayerTuteManager.eTuteToolTip
	
	// Healer
	public float m_toolTipXpMissedRatio = 0.75f;	// Ratio of floating XP missed to display the tooltip
	/// <summary>
	/// Minimum count of spawned but uncollected XP, tested before the missed ratio.
	/// </summary>
	public float m_toolTipXpMissedAmount = 10f;
	public int m_toolTipXPShowCount = 2;			// Number of times this tool tip should show
	public float m_toolTipXPMaxLevel = 5f;			// If healer is at this level, never ask for XP again
	
	// Fighter
	public float m_toolTipSpecialUnusedTime = 30f;	// Time the special was ready before prompt spawns
	public int m_toolTipSpecialShowCount = 2;		// Number of times this tool tip should show
	
	// Immortal
	public float m_toolTipExitBossTime = 15f;		// Time the immortal has sat in a trap
}

public class PlayerTuteManager
{
	// Indexed into m_toolTipPrefabs
	public enum eTuteToolTip
	{
		/// <summary>
		/// Order must match m_toolTipPrefabs. Count sizes the ToolTip array and bounds the Update
		/// loop.
		/// </summary>
		Special = 0,
		XP,
		ExitBoss,
		Attack,
		
		Count
	}
	
	/// <summary>
	/// m_shownCount counts spawns and m_timeShown is seconds since the last spawn. m_hide asks
	/// Update to despawn, and m_canShow, once false, is never set back to true.
	/// </summary>
	public class ToolTip
	{
		public GameObject m_gameObject;
		
		public int m_shownCount;
		public float m_timeShown;
		public bool m_hide;
		public bool m_canShow = true;
	}
	
	// Player owner
	PlayerData m_data;
	
	// XP collection 
	int m_xpCollected;
	/// <summary>
	/// Totals since the last XP tooltip spawn; their difference is the XP the healer has missed.
	/// </summary>
	int m_xpSpawned;
	
	// Fighter timers
	float m_timeSpecial;
	
	// Immortal timers
	float m_timeInTrap;
	
	// Tooltips
	ToolTip[] m_toolTips = new ToolTip[(int)eTuteToolTip.Count];
	
	// Healer
	bool m_toolTipReadyXP;
	/// <summary>
	/// Seconds m_toolTipReadyXP has stayed true without a break; reset to zero whenever it is
	/// false.
	/// </summary>
	float m_toolTipReadyXPTimer;
	GameObject m_xpToolTipAttachee;
	
	public void Initialise( PlayerData data )
	{
		m_data = data;
		
		// Every slot must be filled here, since Update reads each ToolTip without a null check.
		for( int i = 0; i < (int)eTuteToolTip.Count; i++ )
		{
			m_toolTips[i] = new ToolTip();
		}
	}
	
	public void Update() 
	{
		if( !Singleton<SystemLevel>.HasInstance() ) 
		{
			return;
		}
		
		Player player = null;
		if( m_data.GameObject != null )
		{
			player = m_data.GameObject.GetComponent<Player>();
		}
		
		// Common tooltip management
		for( int iLoop = 0; iLoop < (int)eTuteToolTip.Count; iLoop++ )
		{
			ToolTip tip = m_toolTips[iLoop];
			if( tip.m_gameObject != null )
			{
				tip.m_timeShown += Time.deltaTime;
				// m_timeShown is not reset when hiding, so a tip already up for over a second
				// despawns on the next frame, while a fresh one lingers until it reaches one
				// second.
				if( tip.m_hide && tip.m_timeShown > 1f )
				{
					tip.m_hide = false;
					tip.m_timeShown = 0f;
					ExtentionsMethodsPool.Despawn( tip.m_gameObject );
					tip.m_gameObject = null;
				}
			}
			
			switch( (eTuteToolTip)iLoop )
			{
				// FIGHTER
				case eTuteToolTip.Special:
				{
					if( m_data.GameObject != null && m_data.IsAlive && m_data.IsHero == false && m_data.IsBot == false )
					{
						if( player != null && player.GetSpecialReady() && tip.m_canShow )
						{
							// Accumulates only while the special is ready and is reset only by
							// OnSpecialUsed, so separate ready periods add up.
							m_timeSpecial += Time.deltaTime;
							if( m_timeSpecial > Constants.Get.m_tutorialData.m_toolTipSpecialUnusedTime && tip.m_gameObject == null && Constants.Get.m_tutorialData.m_toolTipPrefabs.IsIndexValid( iLoop ) )
							{
								// The special tip is attached to the player and shows at most
								// m_toolTipSpecialShowCount times.
								player.AttachEffect( SpawnTip( (eTuteToolTip)iLoop, Constants.Get.m_tutorialData.m_toolTipSpecialShowCount ) );
							}
						}
					}
					else if( tip.m_gameObject != null )
					{
						HideToolTip( eTuteToolTip.Special );
					}
					break;
				}
				
				// HEALER
				case eTuteToolTip.XP:
				{
					if( m_data.GameObject != null && m_data.IsAlive && m_data.IsHero && m_data.IsBot == false )
					{
						if( tip.m_canShow && m_toolTipReadyXP )
						{
							m_toolTipReadyXPTimer += Time.deltaTime;
							// Readiness must hold for over 1.5 seconds. After the spawn the XP
							// counters restart, so the next tip needs a new run of missed XP.
							if( m_toolTipReadyXPTimer > 1.5f && tip.m_gameObject == null && Constants.Get.m_tutorialData.m_toolTipPrefabs.IsIndexValid( iLoop ) )
							{
								SpawnTip( (eTuteToolTip)iLoop, Constants.Get.m_tutorialData.m_toolTipXPShowCount );
								RelocateXPTooltip();
								m_xpSpawned = 0;
								m_xpCollected = 0;
							}
						}
						else
						{
							m_toolTipReadyXPTimer = 0f;
						}
					}
					else
					{
						HideToolTip( eTuteToolTip.XP );
						
					}
					
					if( tip.m_gameObject != null )
					{
						// Moves the tip to another XP pickup when the tracked one is gone or
						// inactive, or hides it if the room has none.
						if( m_xpToolTipAttachee == null || m_xpToolTipAttachee.activeSelf == false )
						{
							RelocateXPTooltip();
						}
						
						// Track the pickup XP
						if( m_xpToolTipAttachee != null )
						{
							tip.m_gameObject.transform.position = m_xpToolTipAttachee.transform.position;
						}
						
						// Hide after awhile
						if( tip.m_timeShown > 30f )
						{
							HideToolTip( eTuteToolTip.XP );
						}
					}
					break;
				}
				
				// IMMORTAL
				case eTuteToolTip.ExitBoss:
				{
					// Applies only with fewer than MAX_PLAYERS active, during a boss encounter,
					// and to a dead non-bot player whose object exists.
					if( SystemPlayers.GetActivePlayers() < Constants.MAX_PLAYERS
						&& SystemLevel.GetBossEncounterActive() == true 
						&& m_data.IsAlive == false 
						&& m_data.GameObject != null 
						&& m_data.IsBot == false )
					{
						if( player.IsInProp() )
						{
							if( tip.m_canShow )
							{
								m_timeInTrap += Time.deltaTime;
								if( m_timeInTrap > Constants.Get.m_tutorialData.m_toolTipExitBossTime )
								{
									// A show limit of 1 disables the tip after this spawn, so it
									// appears only once.
									GameObject obj = SpawnTip( eTuteToolTip.ExitBoss, 1 );
									obj.transform.position  = m_data.GameObject.transform.position;
								}
							}
						}
						else if( m_timeInTrap > 1f )
						{
							// Leaving the prop after more than a second in it disables the tip
							// permanently and despawns it immediately, bypassing the one-second
							// hide delay.
							tip.m_canShow = false;
							if( tip.m_gameObject != null )
							{
								ExtentionsMethodsPool.Despawn( tip.m_gameObject );
							}
						}
					}
					else
					{
						HideToolTip( eTuteToolTip.ExitBoss );
					}
					
					break;
				}
				
				// No rule for this kind; only the common hide handling above applies.
				case eTuteToolTip.Attack:
				break;
			}
		}
	}
	
	// Called from player when picking up XP, used by the healer player to decide when to ask for an XP tooltip
	public void OnXPCollected()
	{
		if( m_data.IsHero )
		{
			m_xpCollected++;
			// Example: 40 spawned and 5 collected gives 35 missed, which is above 10, and 35/40 =
			// 0.875, which is above 0.75, so the tip becomes ready. The amount test runs first, so
			// with nothing spawned yet and a non-negative amount setting, the division is never
			// reached.
			m_toolTipReadyXP = ( m_data.Level < Constants.Get.m_tutorialData.m_toolTipXPMaxLevel
									&& ( m_xpSpawned - m_xpCollected ) > Constants.Get.m_tutorialData.m_toolTipXpMissedAmount
									&& ( (float)( m_xpSpawned - m_xpCollected ) / m_xpSpawned ) 
										> Constants.Get.m_tutorialData.m_toolTipXpMissedRatio );
		}
	}
	
	public void OnXPSpawned( int XP )
	{
		if( m_data.IsHero )
		{
			m_xpSpawned += XP;
			// Same readiness test as OnXPCollected, rerun as new XP appears.
			m_toolTipReadyXP = ( m_data.Level < Constants.Get.m_tutorialData.m_toolTipXPMaxLevel
									&& ( m_xpSpawned - m_xpCollected ) > Constants.Get.m_tutorialData.m_toolTipXpMissedAmount
									&& ( (float)( m_xpSpawned - m_xpCollected ) / m_xpSpawned ) 
										> Constants.Get.m_tutorialData.m_toolTipXpMissedRatio );
		}
	}
	
	// Fighter stuff
	public void OnSpecialUsed()
	{
		if( m_data != null
		   	&& m_data.IsAlive 
			&& m_data.IsHero == false 
		  )
		{
			// Resetting the timer means the special must again sit unused for the full time before
			// the next prompt.
			m_timeSpecial = 0f;
			HideToolTip( eTuteToolTip.Special );
		}
	}
	
	private void HideToolTip( eTuteToolTip tip )
	{
		// Only flags the tip; Update despawns it once its shown time exceeds one second.
		if( m_toolTips[(int)tip].m_gameObject != null )
		{
			m_toolTips[(int)tip].m_hide = true;
		}
	}
	
	private GameObject SpawnTip( eTuteToolTip tipId, int maxShowCount )
	{
		ToolTip tip = m_toolTips[(int)tipId];
		
		// Spawns at the player's position, so callers check m_data.GameObject first, and callers
		// that need another position move the returned object.
		tip.m_gameObject = ExtentionsMethodsPool.Spawn( Constants.Get.m_tutorialData.m_toolTipPrefabs[(int)tipId], m_data.GameObject.transform.position );
		tip.m_timeShown = 0f;
		tip.m_hide = false;
		tip.m_shownCount++;
		// With a limit of 2, the second spawn brings the count to 2 and blocks further spawns.
		if( tip.m_shownCount >= maxShowCount )
		{
			tip.m_canShow = false;
		}
		
		return tip.m_gameObject;
	}
	
	private void RelocateXPTooltip()
	{
		// Find another XP collectable, if none hide tooltip
		Room room = SystemLevel.GetCurrentRoom();
		if( room != null )
		{
			// Only active pickups are searched, and the first one carrying the XP message wins. If
			// none is found, the previous attachee is left in place and the tip is flagged to
			// hide.
			Pickup[] pickups = room.GetComponentsInChildren<Pickup>(false);
			foreach( var pickup in pickups )
			{
				if( pickup.GetMessage() == "MsgCollectXP" )
				{
					m_xpToolTipAttachee = pickup.gameObject;
					return;
				}
			}
		}
		HideToolTip( eTuteToolTip.XP );
	}
}

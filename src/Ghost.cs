using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Ghost
/// </summary>
public class Ghost : MonoBehaviour
{
	// Implementation
	private Player						m_player;
	private exSprite					m_sprite;
	private List<exSprite>				m_fodderIndicators = new List<exSprite>();
	
	/// <summary>
	/// Spawn a fodder - if any available
	/// </summary>
	public bool SpawnFodder()
	{
		// Verify player and data
		if( m_player == null ) return false;
		PlayerData playerData = m_player.GetPlayerData();
		if( playerData == null ) return false;

		// Attempt spawning
		bool spawned = false;
		if( playerData.CanSpawnFodder() )
		{
			// Tries each indicator position until one spawn succeeds; at most one fodder per call.
			for( int i = 0; i < m_fodderIndicators.Count && !spawned; ++i )
			{
				spawned = SystemLevel.Get.SpawnFodder( m_player, m_fodderIndicators[i].transform.position );
				if( spawned )
				{
					// Update player data
					playerData.OnFodderSpawned();
					
					// Remove indicator for equal to new number available, so indicator spawns in proper spot when we release this one in preparation for release and draw
					m_fodderIndicators[i].gameObject.Despawn();
					// Removing inside the loop is allowed because the loop ends once spawned is
					// true.
					m_fodderIndicators.RemoveAt( i );
				}
			}
		}
		return spawned;
	}
	
	/// <summary>
	/// Called by player when entering a prop - should disable fodder indicator
	/// </summary>
	public void OnEnterProp()
	{
		// Disable all fodder indicators
		for( int i = 0; i < m_fodderIndicators.Count; ++i )
		{
			m_fodderIndicators[i].renderer.enabled = false;
		}
	}

	/// <summary>
	/// Called by player when exiting a prop - should enable fodder based on number expected
	/// </summary>
	public void OnExitProp()
	{
		// Re-enable fodder indicators and snap them to our current position
		for( int i = 0; i < m_fodderIndicators.Count; ++i )
		{
			if( m_fodderIndicators[i] != null )
			{
				m_fodderIndicators[i].transform.position = transform.position;
				m_fodderIndicators[i].renderer.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Fodders can go when this is enabled - we disable this when player is 'eaten'/'carried'/destroyed etc by enemy
	/// </summary>
	private void OnEnable()
	{
		// Re-activate all indicators and snap them to our current position
		for( int i = 0; i < m_fodderIndicators.Count; ++i )
		{
			if( m_fodderIndicators[i] != null )
			{
				m_fodderIndicators[i].transform.position = transform.position;
				m_fodderIndicators[i].gameObject.SetActive( true );
			}
		}
	}
	
	/// <summary>
	/// Stop fodder from going, when disabling for any reason anywhere
	/// </summary>
	private void OnDisable()
	{
		// Enforce all indicators cannot go anywhere if this gear is disabled
		for( int i = 0; i < m_fodderIndicators.Count; ++i )
		{
			if( m_fodderIndicators[i] != null )
			{
				m_fodderIndicators[i].gameObject.SetActive( false );
			}
		}
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Store refs
		m_player = GetComponent<Player>();
		m_sprite = GetComponent<exSprite>();
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// Fade out distance depended on player position, simple ghost effect
		PlayerData heroPlayer = SystemLevel.GetHeroPlayerData();
		if( heroPlayer != null && heroPlayer.GameObject != null )
		{
			// Alpha grows with squared distance to the hero: (d² + 100) / 625, so it starts at
			// 0.16 when overlapping and is fully opaque from 22.9 units.
			m_sprite.color = m_sprite.color.WithAlpha( Mathf.Lerp( 0f, 1f, ((heroPlayer.GameObject.transform.position - transform.position).sqrMagnitude + 100f) / 625f ));
		}

		// Update number of fodder 'available' - if there are too few, but we have some available - spawn new fodders - for example if enabled after a prop where disabled
		PlayerData playerData = m_player.GetPlayerData();
		if( playerData != null )
		{
			int numAvailableFodder = playerData.GetFodderAvailable();
			// Tops up missing indicators without the spawn effect; surplus indicators are not
			// removed here.
			while( m_fodderIndicators.Count < numAvailableFodder )
			{
				SpawnFodderIndicator( false );
			}
		}
		
		// Update each fodder
		foreach( exSprite fodderIndicator in m_fodderIndicators )
		{
			// Indicators show only while the ghost sprite does, at half its alpha.
			fodderIndicator.enabled = m_sprite.enabled;
			if( fodderIndicator.enabled )
			{
				fodderIndicator.color = fodderIndicator.color.WithAlpha( m_sprite.color.a * 0.5f );
			}
		}
	}
	
	/// <summary>
	/// Spawns the fodder indicator.
	/// </summary>
	private void SpawnFodderIndicator( bool spawnEffect )
	{
		PlayerData playerData = m_player.GetPlayerData();
		if( playerData == null ) return;
		
		// Spawn indicator, trails the ghost, helps visually show you can spawn more
		GameObject indicatorObj = playerData.Setup.m_ghostFodderIndicator.SpawnBegin( (Vector2)transform.position, Quaternion.identity );
		m_fodderIndicators.Add( indicatorObj.GetComponent<exSprite>() );
		// The indicator receives the player as its attack owner, e.g. so FamiliarMotion trails it.
		indicatorObj.SendMessage( "MsgSetAttacker", m_player );
		indicatorObj.SpawnFinalize();
		
		// Spawn the effect - creates cool effect on spawning
		if( spawnEffect && playerData.Setup.m_ghostFodderIndicatorSpawnEffect != null )
		{
			playerData.Setup.m_ghostFodderIndicatorSpawnEffect.Spawn( (Vector2)indicatorObj.transform.position, Quaternion.identity, indicatorObj.transform );
		}
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		// Prevent orhans in shutdown, when attempt to unpool or unlink something no longer loaded or ready - we also shutdown when in editor finishing play to prevent it
		if( SystemMain.GetShutdownInProgress() ) return;

		// Despawn all indicators
		for( int i = 0; i < m_fodderIndicators.Count; ++i )
		{
			if( m_fodderIndicators[i] != null ) m_fodderIndicators[i].gameObject.Despawn();
		}
	}
	
	/// <summary>
	/// Spawns a fodder as they become available, after a short wait for when gear renderer first enabled
	/// </summary>
	private IEnumerator CoroutineSpawnFodder()
	{
		// Wait for renderer to be enabled
		while( !renderer.enabled )
		{
			yield return Wait.WaitForTime( this, 0.25f );
		}
		
		// Initial check for existing player
		if( m_player == null ) yield break;
		PlayerData playerData = m_player.GetPlayerData();
		if( playerData == null ) yield break;
		
		// Spawn all fodder available
		int numFodder = playerData.GetFodderAvailable();
		for( int i = 0; i < numFodder; ++i )
		{
			// Spawn indicator, trails the ghost, helps visually show you can spawn more
			GameObject indicatorObj = playerData.Setup.m_ghostFodderIndicator.SpawnBegin( (Vector2)transform.position, Quaternion.identity );
			m_fodderIndicators.Add( indicatorObj.GetComponent<exSprite>() );
			indicatorObj.SendMessage( "MsgSetAttacker", m_player );
			indicatorObj.SpawnFinalize();
		}
	}

	/// <summary>
	/// Collects the ectoplasm.
	/// </summary>
	public void MsgCollectEctoplasm( MsgParams msgParams )
	{
		// Verify player and data
		if( m_player == null ) return;
		PlayerData playerData = m_player.GetPlayerData();
		if( playerData == null ) return;

		if( playerData != null )
		{
			playerData.OnEctoplasmCollected( msgParams.m_float );
			
			// Update fodder indicator number
			int fodderAvailable = playerData.GetFodderAvailable();
			// Flash index 0 signals that the fodder limit is reached; index 1 is used when a new
			// indicator appears.
			if( m_fodderIndicators.Count == fodderAvailable ) // can't spawn anymore, play anim
			{
				// Flash the player as can't spawn more
				SendMessage( "AnimFlash", 0 );
			}
			else // else spawn indicator and play small effect
			{
				// Play small flash as in other circumstances why not...
				SendMessage( "AnimFlash", 1 );

				// Spawn indicator
				SpawnFodderIndicator( true );
			}
		}
	}
}

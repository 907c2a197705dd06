using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class PropGodStatueGoldTeleport : Prop
{
	// Properties
	[SerializeField]
	private float m_textTimeOut = 2.0f;

	[SerializeField]
	private Vector2 m_goldSpawnOffset = Vector2.zero;

	[SerializeField]
	private GameObject m_actionIndicatorBlood;

	[SerializeField]
	private GameObject m_actionIndicatorGold;

    [SerializeField]
	private GameObject m_textContainerBlood;
    [SerializeField]
	private GameObject m_textContainerGold;

    [SerializeField]
	private TextMesh m_textBlood;

	[SerializeField]
	private GameObject m_effectOnAction;

	[SerializeField]
	private GameObject m_prefabGold1;
	[SerializeField]
	private GameObject m_prefabGold5;
	[SerializeField]
	private GameObject m_prefabGold10;
	[SerializeField]
	private GameObject m_prefabGold20;

	[SerializeField]
	private float m_teleportCost = 15.0f;

	[SerializeField]
	private exSpriteAnimClip m_playerExitToStoreAnim;

	[SerializeField]
	private exSpriteAnimClip m_playerEnterStoreAnim;

	// Member data
	private bool					m_full = false;
	private AnimStateMachine		m_states = null;
	private bool					m_inRange = false;
	private PlayerData				m_actionerData = null;
	private float					m_textTimeOutTimer = 0.0f;
	private int						m_favourCached = 0;
	private Room					m_powerupRoom = null;
	
	//------------------------------------------------------------------------
	public override bool GetCanAction(PlayerData actioner, bool altButton)
	{
		// A statue that is not full needs at least one whole favour. A full statue instead needs
		// the teleport cost in gold and a powerup room.
		if( altButton == true )							return false; // not supported
		if( actioner == null )							return false;
		if( actioner.IsHero == false )					return false;
		if( m_states.GetStateName() == "Disabled" )		return false;
		// Favour is floored, so 0.5 favour counts as none.
		if( m_full == false && Mathf.FloorToInt( actioner.Favour ) <= 0 ) 
													return false; // not enough favour
		// Gold is compared as a float with m_teleportCost. With the default of 15, a hero holding
		// 14 gold is refused.
		if( m_full == true && 
			( actioner.Gold < m_teleportCost ||
				m_powerupRoom == null ) )
													return false; // not enough gold, or no powerup room

		return true;
	}
	//------------------------------------------------------------------------
	public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
	{
		if( actioner != null && actioner.IsHero == true )
			m_inRange = true;

		if( GetCanAction(actioner, altButton) == false )
			return false;

		// Unlike the plain gold statue, the actioner is stored only when the action is possible.
		m_actionerData = actioner;
		m_textTimeOutTimer = m_textTimeOut;
		m_favourCached = Mathf.FloorToInt(actioner.Favour);
		return true;
	}
	//------------------------------------------------------------------------
	public override bool OnAction(Player actioner, bool altButton)
	{
		if( OnPlayerCanAction(actioner.GetPlayerData(), altButton) == true )
		{
			// Don't do action if we're in a "State Machine Transition state"
			if( m_states.GetStateName() == "Activate" )
				return false;

			bool validAction = false;
			// Only ActiveInRange converts favour and only FullInRange teleports. Every other state
			// returns false and spawns no effect.
			if( m_states.GetStateName() == "ActiveInRange" )
			{
				int favour = Mathf.FloorToInt( actioner.GetPlayerData().Favour );
				int gold = actioner.GetPlayerData().ConvertFavourToGold();

				StartCoroutine( CoroutineSpawnGold(favour, gold) );
				validAction = true;
			}
			else if( /* Room is full! */ m_states.GetStateName() == "FullInRange" )
			{
				StartCoroutine( CoroutineGoToStore(actioner) );
				validAction = true;
			}

			// Common stuff!
			if( validAction == true )
			{
				if( m_effectOnAction != null && m_actionerData != null && m_actionerData.GameObject != null )
					m_effectOnAction.Spawn((Vector3)(Vector2)m_actionerData.GameObject.transform.position, Quaternion.identity);
			}

			return validAction;
		}
		return false;
	}
	//------------------------------------------------------------------------
	private IEnumerator CoroutineGoToStore(Player hero)
	{
		// Both values are checked because the powerup room is looked up at Start and may be
		// missing.
		if( m_powerupRoom == null || hero == null )
			yield break;

		// Turn off UI
		m_textContainerBlood.SetActive(false);
		m_textContainerGold.SetActive(false);
		if( m_actionIndicatorBlood )
			m_actionIndicatorBlood.SetActive( false );
		if( m_actionIndicatorGold )
			m_actionIndicatorGold.SetActive( false );

		// Remove gold
		hero.GetPlayerData().SpendGold( m_teleportCost );

		// Move back statue to inactive state and get ready for the next player to reach the store
		m_states.SetState("FullAction");

		// Send the hero into the portal
		PlayerData heroPlayerData =  hero.GetPlayerData();
		exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();
		hero.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);

		if( m_playerExitToStoreAnim )
		{
			// play heroAnim in portal
			heroAnim.AddAnimation( m_playerExitToStoreAnim );
			heroAnim.Play( m_playerExitToStoreAnim.name );

			// Wait for the hero's animation to end
			do
			{
				// The do-while yields at least one frame before it checks IsPlaying, giving the
				// clip time to start.
				yield return Wait.ForEndOfFrame();
			} while( heroAnim.IsPlaying( m_playerExitToStoreAnim.name ) == true );
		}

		// Add some delay and move the hero into the new room
		yield return Wait.ForTime(0.25f);
		hero.transform.position = m_powerupRoom.transform.position; // check me out in the powerup room!

		// Tell the level that we've "teleported" (to make sure we can fade between rooms etc
		Singleton<SystemLevel>.Get.OnTeleportToRoom(m_powerupRoom);

		// Hide the hero
		hero.gameObject.renderer.enabled = false;
		yield return Wait.ForTime(0.25f);
		// Kill all other players (but don't destroy them!) so they don't get gold from a "free kill"!
		for( int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i )
		{
			PlayerData player = SystemPlayers.GetPlayer(i);
			// A slot is assumed to return a non-null PlayerData for every index below
			// GetMaxPlayers.
			if( player.IsHero == false && player.GameObject != null )
			{
				// Kill player
				player.GameObject.Despawn();
				// Make sure we spawn a ghost for that player
				Singleton<SystemLevel>.Get.SpawnGhost(player, null);
			}
		}

		// Show the hero again
		hero.gameObject.renderer.enabled = true;
		if( m_playerEnterStoreAnim != null )
		{
			// play heroAnim in portal
			heroAnim.AddAnimation( m_playerEnterStoreAnim );
			heroAnim.Play( m_playerEnterStoreAnim.name );

			// Wait for the hero's animation to end
			do
			{
				yield return Wait.ForEndOfFrame();
			} while( heroAnim.IsPlaying( m_playerEnterStoreAnim.name ) == true );
		}

		// Recreate the hero! Say the destruction phase is over!
		hero.SendMessage("MsgExitPortal", SendMessageOptions.DontRequireReceiver);
	}
	//------------------------------------------------------------------------
	private void Start()
	{
		// Components
		m_states = GetComponent<AnimStateMachine>();
		m_states.SetDelegateUpdateState(UpdateState);
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);	

		// Set states
		m_textContainerBlood.SetActive(false);
		m_textContainerGold.SetActive(false);
		if( m_actionIndicatorBlood )
			m_actionIndicatorBlood.SetActive( false );
		if( m_actionIndicatorGold )
			m_actionIndicatorGold.SetActive( false );

		// Powerup
		if( GetRoom() != null )
		{
			m_powerupRoom = GetRoom().FindPowerupRoom(null);
		}
	}
	//------------------------------------------------------------------------
	private void UpdateState(int stateId, string stateName)
	{
		// In debug builds only, the powerup room is looked up again each update while it is still
		// missing.
		if( Debug.isDebugBuild  && m_powerupRoom == null && GetRoom() != null )
		{
			// Last chance room? or lazy hooking up?
			m_powerupRoom = GetRoom().FindPowerupRoom(null);
		}

		// Cache conditions
		PlayerData heroPlayerData = SystemLevel.GetHeroPlayerData();
		bool isActive = false;
		if( heroPlayerData != null )
			isActive = heroPlayerData.Favour >= 1.0f && IsCurrentRoom();
				
		// Countdown
		m_textTimeOutTimer -= Time.deltaTime;
		switch( stateName )
		{
		case "Inactive":					
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == true )
			{
				m_states.QueueState("Disabled");
			}
			if( isActive == true )
			{
				m_states.QueueState("Activate");
			}
			else if( m_inRange == true )
			{
				m_states.QueueState("InactiveInRange");
			}
			break;

		case "InactiveInRange":				
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == true )
			{
				m_states.QueueState("Disabled");
			}
			if( isActive == true )
			{
				m_states.QueueState("Activate");
			}
			else if( m_inRange == false )
			{
				m_states.QueueState("Inactive");
			}
			break;

		case "Active":
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == true )
			{
				m_states.QueueState("Disabled");
			}			
			else if( isActive == false )
			{
				m_states.QueueState("Deactivate");
			}
			else if( m_inRange == true )
			{
				m_states.QueueState("ActiveInRange");
			}
			break;

		case "ActiveInRange":
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == true )
			{
				m_states.QueueState("Disabled");
			}			
			else if( isActive == false )
			{
				m_states.QueueState("Deactivate");
			}
			else if( m_inRange == false )
			{
				m_states.QueueState("Active");
			}
			break;

		case "FullActive":
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == true )
			{
				// Full states go to FullDeactivate instead of Disabled when there is no powerup
				// room or the hero is in another room.
				m_states.QueueState("Disabled");
			}
			else if( m_powerupRoom == null || IsCurrentRoom() == false )
			{
				// No powerup room! Or... not our room?
				m_states.QueueState("FullDeactivate");
			}
			else if( m_inRange == true )
			{
				m_states.QueueState("FullInRange");
			}
			break;

		case "FullInRange":
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == true )
			{
				m_states.QueueState("Disabled");
			}
			else if( m_powerupRoom == null || IsCurrentRoom() == false )
			{
				// No powerup room! Or... not our room?
				m_states.QueueState("FullDeactivate");
			}
			else if( m_inRange == false )
			{
				m_states.QueueState("FullActive");
			}
			break;

		case "Disabled":
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == false )
			{
				// A full statue goes back to FullActive once the doors unlock, so its full state
				// is not lost.
				m_states.QueueState(m_full ? "FullActive" : "Inactive");
			}
			break;
		}	

		// Reset conditions
		m_inRange = false;
		m_actionerData = null;
	}
	//------------------------------------------------------------------------
	private void OnEnterState(int oldStateId, string oldStateName)
	{
		// Handle special case where we need to revert to deactivate first because full animation is one shot
		if( m_full == true && m_states.GetStateName() == "Inactive" )
		{
			m_full = false;
		}

		switch( m_states.GetStateName() )
		{
			case "InactiveInRange": // Player is near statue, but kill requirement not met
				m_textContainerBlood.SetActive(true);
				m_textBlood.text = m_favourCached.ToString();

				m_textContainerGold.SetActive(false);
				break;

			case "ActiveInRange": // (CONVERT) Player is near statue, kill requirements have been met
				if( m_actionIndicatorBlood )
					m_actionIndicatorBlood.SetActive( true );

				m_textContainerBlood.SetActive(true);
				m_textBlood.text = m_favourCached.ToString();

				m_textContainerGold.SetActive(false);
				break;

			case "Action": // quick action delay state
				if( m_actionIndicatorBlood )
					m_actionIndicatorBlood.SetActive( false );
				m_textContainerBlood.SetActive(true);	
				break;

			case "FullInRange": // (TELEPORT) Player is near statue, but the shop is full!
				// The gold indicator is shown only if the hero can afford the teleport on entering
				// FullInRange. It is not re-checked while the state lasts.
				if( m_actionIndicatorGold && SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroPlayerData().Gold >= m_teleportCost )
					m_actionIndicatorGold.SetActive( true );
				m_textContainerBlood.SetActive(false);
				m_textContainerGold.SetActive(true);
				break;

			default:
				// Any state not listed hides all text and both indicators.
				m_textContainerBlood.SetActive(false);
				m_textContainerGold.SetActive(false);

				if( m_actionIndicatorBlood != null )
					m_actionIndicatorBlood.SetActive( false );

				if( m_actionIndicatorGold != null )
					m_actionIndicatorGold.SetActive( false );
				break;
		}		
	}
	//------------------------------------------------------------------------
	private void OnExitState(int newStateId, string newStateName)
	{
	}
}

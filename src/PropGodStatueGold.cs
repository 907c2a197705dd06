/*
 * Gold-converting statue that lets the hero trade favour for gold, driven by an AnimStateMachine
 * whose callbacks are this class's UpdateState, OnEnterState and OnExitState. On each update,
 * UpdateState reads the hero's favour and room, picks the next state, and clears the in-range
 * flags that OnPlayerCanAction sets while a hero is near. Entering an in-range state shows the
 * cached favour count and starts the GUI favour flash for the actioner, and leaving that state
 * stops it. OnAction converts only in ActiveInRange, then spawns the action effect and starts
 * CoroutineSpawnGold.
 */
using UnityEngine;

public partial class PropGodStatueGold : Prop
{
	// Properties
	[SerializeField]
	private Vector2 m_goldSpawnOffset = Vector2.zero;

	[SerializeField]
	private GameObject m_actionIndicator;

    [SerializeField]
	private GameObject m_textContainer;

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
	private GameObject m_propStoreTeleporterPrefab = null;

	// Member data
	private AnimStateMachine	m_states = null;
	private bool				m_actionPossible = false;
	private bool				m_inRange = false;
	/// <summary>
	/// Last PlayerData passed to OnPlayerCanAction, stored even when the check fails, so the flash
	/// calls in OnEnterState and OnExitState have an Id in either in-range state.
	/// </summary>
	private PlayerData			m_actionerData = null;
	/// <summary>
	/// Floored favour from the last passing check, shown by m_textBlood on entering an in-range
	/// state.
	/// </summary>
	private int					m_favourCached = 0;
	private GameObject			m_propStoreTeleporter = null;

	//------------------------------------------------------------------------
	public override bool GetCanAction(PlayerData actioner, bool altButton)
	{
		if( altButton == true )							return false; // not supported
		if( actioner == null )							return false;
		if( actioner.IsHero == false )					return false;
		if( m_states.GetStateName() == "Disabled" )		return false;
		// Favour is floored, so 0.9 counts as 0 and is refused, while 1.2 counts as 1 and is
		// accepted.
		if( Mathf.FloorToInt( actioner.Favour ) <= 0 )	return false;
		return true;
	}
	//------------------------------------------------------------------------
	public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
	{
		// m_inRange is set for any hero before the action check, so a hero without enough favour
		// still drives the move from Inactive to InactiveInRange.
		if( actioner != null && actioner.IsHero == true )
			m_inRange = true;
		m_actionerData = actioner;

		if( GetCanAction(actioner, altButton) == false )
			return false;

		// Set only when the full check passes; UpdateState uses it to move from Active to
		// ActiveInRange.
		m_actionPossible = true;
		m_favourCached = Mathf.FloorToInt(actioner.Favour);
		return true;
	}
	//------------------------------------------------------------------------
	public override bool OnAction(Player actioner, bool altButton)
	{
		if( OnPlayerCanAction(actioner.GetPlayerData(), altButton) == true )
		{
			// Passing the check is not enough: the machine must already be in ActiveInRange, so an
			// action during Activate or Active returns false.
			if( m_states.GetStateName() != "ActiveInRange" )
				return false;

			// Favour is read before ConvertFavourToGold is called, so the coroutine gets the count
			// from before the conversion.
			int favour = Mathf.FloorToInt( actioner.GetPlayerData().Favour );
			int gold = actioner.GetPlayerData().ConvertFavourToGold();
		
			if( m_effectOnAction != null && m_actionerData != null && m_actionerData.GameObject != null )
				m_effectOnAction.Spawn((Vector3)(Vector2)m_actionerData.GameObject.transform.position, Quaternion.identity);

			StartCoroutine( CoroutineSpawnGold(favour, gold) );
			
			return true;
		}
		return false;
	}
	//------------------------------------------------------------------------
	private void Start()
	{
		// Components
		m_states = GetComponent<AnimStateMachine>();
		// GetCanAction and every callback read m_states, so none of them can run before Start has
		// set it.
		m_states.SetDelegateUpdateState(UpdateState);
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateOnExitState(OnExitState);	

		// Set states
		m_textContainer.SetActive(false);
		if( m_actionIndicator )
			m_actionIndicator.SetActive( false );
	}
	//------------------------------------------------------------------------
	private void MsgSpawnProps()
	{
		// The store teleporter is spawned into this room only when a prefab is set and the room
		// finds a powerup room.
		if( m_propStoreTeleporterPrefab != null && GetRoom() != null && GetRoom().FindPowerupRoom(null) != null )
		{
			m_propStoreTeleporter = GetRoom().SpawnInRoom( m_propStoreTeleporterPrefab );
		}
	}
	//------------------------------------------------------------------------
	private void UpdateState(int stateId, string stateName)
	{
		// Cache conditions
		PlayerData heroPlayerData = SystemLevel.GetHeroPlayerData();
		bool isActive = false;
		if( heroPlayerData != null )
			isActive = Mathf.FloorToInt( heroPlayerData.Favour ) >= 1.0f && IsCurrentRoom();
				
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
			if( m_actionPossible == true )
			{
				m_states.QueueState("ActiveInRange");
			}
			if( isActive == false )
			{
				m_states.QueueState("Deactivate");
			}
			break;

		case "ActiveInRange":
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == true )
			{
				m_states.QueueState("Disabled");
			}			
			if( m_actionPossible == false )
			{
				m_states.QueueState("Active");
			}
			if( isActive == false )
			{
				m_states.QueueState("Deactivate");
			}
			break;

		case "Disabled":
			// Disabled lasts while the room's doors are locked and goes back to Inactive once they
			// unlock.
			if( GetRoom() != null && GetRoom().GetDoorsLocked() == false )
			{
				m_states.QueueState("Inactive");
			}
			break;
		}	

		// Reset conditions
		m_actionPossible = false;
		m_inRange = false;
	}
	//------------------------------------------------------------------------
	private void OnEnterState(int oldStateId, string oldStateName)
	{
		switch( m_states.GetStateName() )
		{
			case "InactiveInRange": // Player is near statue, but kill requirement not met
			m_textBlood.text = m_favourCached.ToString();
			if( m_actionerData != null )
			{
				SystemLevel.GetGUI().FlashFavourStart(m_actionerData.Id);
			}
			break;

			case "ActiveInRange": // (CONVERT) Player is near statue, kill requirements have been met
				m_textBlood.text = m_favourCached.ToString();
				// The indicator shows only in ActiveInRange, where OnAction can convert, and
				// OnExitState hides it again.
				if( m_actionIndicator )
					m_actionIndicator.SetActive( true );
				if( m_actionerData != null )
				{
					SystemLevel.GetGUI().FlashFavourStart(m_actionerData.Id);
				}
				break;
		}		
	}
	//------------------------------------------------------------------------
	private void OnExitState(int newStateId, string newStateName)
	{
		// Switches on the machine's state name rather than the newStateName argument, and stops
		// the flash in the same two states that started it.
		switch( m_states.GetStateName() )
		{
			case "InactiveInRange":
			if( m_actionerData != null )
			{
				SystemLevel.GetGUI().FlashFavourStop(m_actionerData.Id);
			}
			break;

			case "ActiveInRange":
			if( m_actionIndicator != null )
			{
				m_actionIndicator.SetActive( false );
			}
			if( m_actionerData != null )
			{
				SystemLevel.GetGUI().FlashFavourStop(m_actionerData.Id);
			}
			break;
		}		
	}
}

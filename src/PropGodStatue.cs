/*
 * A statue that lets the hero raise the stat chosen by m_godType while holding level tokens.
 * UpdateState moves its AnimStateMachine from Inactive to Activate while the hero has tokens and
 * this room is current. It switches between Active and ActiveInRange as OnPlayerCanAction reports
 * a nearby eligible hero, and goes to Deactivate when the room stops being current or the tokens
 * run out. Entering ActiveInRange shows the name prompt and indicator, and leaving it hides them.
 * OnAction re-runs the check, calls the matching upgrade and spawns an effect on success.
 */
using UnityEngine;

public class PropGodStatue : Prop 
{
	public enum eGod
	{
		Vitality,
		Strength,
		Dexterity,
		Wisdom,
		Charisma,
	}
    
    /// <summary>
    /// Indexed by (int)eGod, so its order must match the enum.
    /// </summary>
    static readonly string[] STAT_TEXT = { "VIT", "STR", "DEX", "WIS", "CHA" };
	
	[SerializeField]
	eGod m_godType = eGod.Vitality;
	
	AnimStateMachine m_states;
	
	bool m_actionPossible;
	
	[SerializeField]
	TextMesh m_textName;
	
	[SerializeField]
	TextMesh m_textInstruction;
	
	[SerializeField]
	GameObject m_actionIndicator;
	
	[SerializeField]
	GameObject m_effectOnUpgrade;
	
	PlayerData m_actionerData;
	
	public override bool OnPlayerCanAction( PlayerData actioner, bool altButton )
	{
		if( altButton )
		{
			return false;
		}
		
		// First, check if this is a hero
		if( actioner == null )
		{
			return false;
		}
		if( !actioner.IsHero )
		{
			return false;
		}
		if( actioner.LevelTokens <= 0f )
		{
			return false;
		}
		
		// UpdateState clears both fields, so they only reflect a check made since the last state
		// update.
		m_actionPossible = true;
		m_actionerData = actioner;
		
		return true;
	}
	
	public override bool OnAction( Player actioner, bool altButton )
	{
		if( OnPlayerCanAction( actioner.GetPlayerData(), altButton ) )
		{
			// No upgrade while the statue is still activating.
			if( m_states.GetStateName() == "Activate" )
			{
				return false;
			}
			
			bool upgraded = false;
			switch( m_godType )
			{
				// Any value outside the named gods falls back to Vitality.
				default:
				case eGod.Vitality:
				upgraded = actioner.GetPlayerData().UpgradeHeroVitality();
				break;
				case eGod.Strength:
				upgraded = actioner.GetPlayerData().UpgradeHeroStrength();
				break;
				case eGod.Dexterity:
				upgraded = actioner.GetPlayerData().UpgradeHeroDexterity();
				break;
				case eGod.Wisdom:
				upgraded = actioner.GetPlayerData().UpgradeHeroWisdom();
				break;
				case eGod.Charisma:
				upgraded = actioner.GetPlayerData().UpgradeHeroCharisma();
				break;
			}
			
			// m_actionerData was just set by the OnPlayerCanAction call above. The effect spawns
			// at the hero's x and y with z 0.
			if( upgraded && m_effectOnUpgrade != null && m_actionerData != null && m_actionerData.GameObject != null )
			{
				ExtentionsMethodsPool.Spawn( m_effectOnUpgrade, (Vector3)(Vector2)m_actionerData.GameObject.transform.position, Quaternion.identity );
			}
			
			return ( upgraded );
		}
		
		return false;
	}
	
	
	// Use this for initialization
	void Start()
	{
		m_states = GetComponent<AnimStateMachine>();
		
		m_states.SetDelegateUpdateState( new AnimStateMachine.DelegateUpdateState( UpdateState ) );
		m_states.SetDelegateOnEnterState( new AnimStateMachine.DelegateOnEnterState( OnEnterState ) );
		m_states.SetDelegateOnExitState( new AnimStateMachine.DelegateOnExitState( OnExitState ) );
		
		// Prevent showing text initially
		if( m_textName )
		{
			m_textName.gameObject.SetActive( false );
		}
		if( m_textInstruction)
		{
		    m_textInstruction.gameObject.SetActive( false );     
		}
		if( m_actionIndicator )
		{
			m_actionIndicator.SetActive( false );
		}
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	
	private void UpdateState( int stateId, string stateName )
	{
		PlayerData data = SystemLevel.GetHeroPlayerData();
		
		bool InHeroRoom = false;
		if( data != null )
		{
			// Requires the hero to have tokens and this statue's room to be current; no hero data
			// means false.
			InHeroRoom = data.LevelTokens > 0f && IsCurrentRoom();
		}
		
		switch( stateName )
		{
			case "Inactive":
			{
				if( InHeroRoom )
				{
					m_states.QueueState( "Activate" );
				}
				break;
			}
			case "Active":
			{
				if( m_actionPossible )
				{
					m_states.QueueState( "ActiveInRange" );
				}
				if( InHeroRoom == false )
				{
					m_states.QueueState( "Deactivate" );
				}
				break;
			}
			
			// For detecting loss of range, send it back to active,
			// let the active code decide to deactivate etc.
			case "ActiveInRange":
			{
				if( m_actionPossible == false )
				{
					m_states.QueueState( "Active" );
				}
				if( InHeroRoom == false )
				{
					m_states.QueueState( "Deactivate" );
				}
				break;
			}
		}
		
		m_actionPossible = false;
		m_actionerData = null;
	}
	
	private void OnEnterState( int oldStateId, string oldStateName )
	{
		switch( m_states.GetStateName() )
		{
			case "ActiveInRange" :
			{
				if( m_textName != null )
				{
					m_textName.gameObject.SetActive( true );
				}
				
				if( m_textName != null )
				{
					// A Strength statue, for example, shows "(B) STR Up".
					m_textName.text = string.Format("(B) {0} Up", STAT_TEXT[(int)m_godType]);
				}
					
				if( m_actionIndicator )
				{
					m_actionIndicator.SetActive( true );
				}
		        break;
			}
			
			default:
			break;
		}
	}
	private void OnExitState( int newStateId, string newStateName )
	{
		// Hides the name, instruction and indicator when the machine still reports ActiveInRange
		// at exit.
		switch( m_states.GetStateName() )
		{
			case "ActiveInRange" :
			{
				if( m_textName != null )
				{
					m_textName.gameObject.SetActive( false );
				}
				
				if( m_textInstruction != null )
				{
					m_textInstruction.gameObject.SetActive( false );
				}
				
				if( m_actionIndicator != null )
				{
					m_actionIndicator.SetActive( false );
				}
		        break;
			}
			
			default:
			break;
		}
	}
}

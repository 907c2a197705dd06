/*
 * Lets a dead, non-hero player spend favour to summon an AI enemy near this prop, up to m_maxUses
 * times. OnPlayerCanAction is polled while such a player is near, and it drives the
 * AnimStateMachine: it wakes an Inactive prop and keeps an Active one from deactivating. OnAction
 * repeats that check, charges the favour and enters the Action state, whose entry handler spawns
 * the enemy.
 */
using UnityEngine;

public class PropFodderSpawner : Prop 
{
	[SerializeField]
	float m_favourCost = 1f;
	
	[SerializeField]
	GameObject m_enemyPrefab;
	
	[SerializeField]
	int m_maxUses = 3;
	
	AnimStateMachine m_states;
	
	bool m_actionPossible;
	
	GameObject m_actioner;
	
	int m_timesUsed;
	
	public override bool OnPlayerCanAction( PlayerData actioner, bool altButton )
	{
		bool canAction = false;
		if( altButton )
		{
			return false;
		}
		
		if( m_timesUsed >= m_maxUses )
		{
			return false;
		}
		
		if( actioner.IsAlive )
		{
			return false;
		}
		if( actioner.IsHero )
		{
			return false;
		}
		
		// Set before the state check, so a prop that is still activating also counts as attended;
		// UpdateState clears it on each update.
		m_actionPossible = true;
		
		if( m_states.GetStateName() == "Active" || m_states.GetStateName() == "Activate" )
		{
			canAction = true;
		}
		else if( m_states.GetStateName() == "Inactive" )
		{
			// Waking the prop returns false this time; the action becomes possible from the
			// Activate state on.
			m_states.SetState( "Activate" );
		}
		
		m_actioner = actioner.GameObject;
		
		return canAction;
	}
	
	public override bool OnAction( Player actioner, bool altButton )
	{
		if( OnPlayerCanAction( actioner.GetPlayerData(), altButton ) )
		{
			actioner.GetPlayerData().SpendFavour( m_favourCost );
			
			if( Debug.isDebugBuild )
			{
				Debug.Log( "Actioned fodder spawner" );
			}
			
			m_actioner = actioner.gameObject;
			
			m_states.SetState( "Action" );
			
			m_timesUsed++;
			
			return true;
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
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	
	private void UpdateState( int stateId, string stateName )
	{
		// Deactivate the pedestal if no one is nearby to activate it.
		if( stateName == "Active"  )
		{
			if( m_actionPossible == false )
			{
				m_states.SetState( "Deactivate" );
			}
		}
		
		// Cleared on every state update, so Active falls to Deactivate on the first update with no
		// OnPlayerCanAction call since the last one.
		m_actionPossible = false;
	}
	private void OnEnterState( int oldStateId, string oldStateName )
	{
		if( m_states.GetStateName() == "Action" )
		{
			if( m_enemyPrefab != null )
			{
				Vector3 spawnPoint = transform.position;
				spawnPoint.z = 0f;
				// Offset is x in [-14, 18) and y in [-6, 10), with z forced to 0.
				spawnPoint.x += Random.Range( -14f, 18f );
				spawnPoint.y += Random.Range( -6f, 10f );
				
				GameObject enemy = ExtentionsMethodsPool.Spawn( m_enemyPrefab, spawnPoint, Quaternion.identity );
				Player plr = enemy.GetComponent<Player>();
				plr.InitAsAI( m_actioner );
			}
		}
	}
	private void OnExitState( int newStateId, string newStateName )
	{
		
	}
}

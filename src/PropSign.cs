/*
 * Sign prop that lets a human hero open the tips menu. OnPlayerCanAction raises a range flag that
 * OnUpdateState turns into the Activate or Deactivate state before clearing it, and OnAction shows
 * tips only while the machine reports Active.
 */
using UnityEngine;

public class PropSign : Prop
{
	private AnimStateMachine m_states;
	private bool m_actionPossible;
	
	public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        if(altButton){ return false; }
	    if(!actioner.IsHero){ return false; }
        // Bots are refused even when they are heroes.
        if(actioner.IsBot){ return false; }

		return true;
	}

    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if(GetCanAction(actioner, altButton))
        {
		    m_actionPossible = true;
		    return true;
	    }
        return false;
    }

	public override bool OnAction(Player actioner, bool altButton)
    {
		bool handledAction = false;
		if(OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            if(m_states.GetStateName() == "Active")
            {
                Singleton<SystemMenu>.Get.ShowTips( actioner.GetPlayerData().Id );
            }
		}
		return handledAction;
	}
	
    private void Start() 
    {
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState( OnUpdateState );
        m_states.SetDelegateOnEnterState( OnEnterState );
        m_states.SetDelegateOnExitState( OnExitState );
	}

    void OnUpdateState(int stateId, string stateName)
    {
        if(stateName == "Inactive")
        {
            // SetState switches at once instead of queueing; the flag is then cleared, so it must
            // be raised again before the next update.
            if(m_actionPossible){ m_states.SetState( "Activate" ); }
        }
        else if(stateName == "Active")
        {
            if(!m_actionPossible){ m_states.SetState( "Deactivate" ); }
        }

		m_actionPossible = false;
    }

    void OnEnterState(int oldStateId, string oldStateName)
    {
    }

    void OnExitState(int newStateId, string newStateName)
    {
    }
}

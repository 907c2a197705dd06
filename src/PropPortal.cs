/*
 * Drives a portal prop through named AnimStateMachine states, waking its stones once the hero
 * reaches level 10. Update watches the hero's level and queues Active or Inactive.
 * OnPlayerCanAction raises a range flag that OnUpdateState turns into the InRange variants and
 * then clears, and OnAction queues Action only from ActiveInRange. OnEnterState reacts to each
 * state by setting the triforce and portal animations, the text objects and the looping sounds. It
 * keeps two AudioSource handles so loops are not started twice and can be faded later. Once
 * Action, TeleportBack or DestroyPortal is entered, m_used stops the level watch.
 */
using UnityEngine;

public class PropPortal : Prop
{
    [SerializeField] private exSpriteAnimation[] m_stones;
    [SerializeField] private GameObject[] m_prefabStoneMeltEffects;
    [SerializeField] private GameObject m_textInactiveInRange;
    [SerializeField] private GameObject m_textActiveInRange;
    [SerializeField] private AnimStateMachine m_portal;
    [SerializeField] private AnimStateMachine m_triforce;
    [SerializeField] private AudioCue m_soundLoopActive;
    [SerializeField] private AudioCue m_soundLoopOpen;
    [SerializeField] private AudioCue m_soundPortalOpen;
    [SerializeField] private AudioCue m_soundPortalClose;

    private AnimStateMachine m_states;
    /// <summary>
    /// Set by OnPlayerCanAction and cleared at the end of every OnUpdateState, so it stays true
    /// only while the range check keeps running between state updates.
    /// </summary>
    private bool m_actionPossible;
    /// <summary>
    /// Level result from the previous Update, compared with the new one so stones and states change
    /// only on the frame the level crosses 10.
    /// </summary>
    private bool m_levelHighEnough;
    /// <summary>
    /// Once true, Update no longer checks the level, so the portal stays wherever the action flow
    /// leaves it.
    /// </summary>
    private bool m_used;
    /// <summary>
    /// Looping active sound; null means no loop is playing, which the Active and InRange states
    /// check before starting another.
    /// </summary>
    private AudioSource m_soundHandleActive;
    private AudioSource m_soundHandleOpen;

    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if(altButton){ return false; }
        if(actioner == null){ return false; }
	    if(!actioner.IsHero){ return false; }

		// Raised before the state check so being in range is recorded in every state, letting
		// Inactive move to InactiveInRange even though the action itself is refused.
		m_actionPossible = true;

        if(m_states.GetStateName() != "ActiveInRange"){ return false; }
		return true;
	}

	public override bool OnAction(Player actioner, bool altButton)
    {
        // Reuses the range check, which also raises the range flag, so Action can only be queued
        // while the machine reports ActiveInRange.
        if(this.OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            m_states.QueueState( "Action" );
            return true;
        }
        return false;
	}

	private void Start() 
    {
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState( OnUpdateState );
        m_states.SetDelegateOnEnterState( OnEnterState );
        m_states.SetDelegateOnExitState( OnExitState );

        // Texts and portal start hidden; the InRange and OpenPortal states show them.
        m_textInactiveInRange.gameObject.SetActive(false);
        m_textActiveInRange.gameObject.SetActive(false);
        m_portal.gameObject.SetActive(false);

        // Every stone starts on its second animation, the same one played when the level drops
        // back below 10.
        for(int i = 0; i < m_stones.Length; ++i)
        {
            m_stones[i].Play( m_stones[i].animations[1].name );
        }
	}

    private void Update()
    {
        if(!m_used)
        {
            bool levelHighEnough = false;
            // With no hero data the level counts as too low, so a missing hero sends an already
            // active portal back to Inactive.
            if(SystemLevel.GetHeroPlayerData() != null)
            {
                levelHighEnough = (SystemLevel.GetHeroPlayerData().Level >= 10f);
            }

            if(!m_levelHighEnough && levelHighEnough)
            {
                // Two stones per boss attempt stay on their current animation; e.g. with one
                // attempt, stones from index 2 onward switch to the first animation. If attempts
                // times two reaches the stone count, none switch.
                int numUsed = SystemPlayers.GetTotalBossAttempts() * 2;
                for(int i = numUsed; i < m_stones.Length; ++i)
                {
                    m_stones[i].Play( m_stones[i].animations[0].name );
                }

                m_states.QueueState("Active");
            }
            else if(m_levelHighEnough && !levelHighEnough)
            {
                m_portal.gameObject.SetActive(false);
                for(int i = 0; i < m_stones.Length; ++i)
                {
                    m_stones[i].Play( m_stones[i].animations[1].name );
                }

                m_states.QueueState( "Inactive" );
            }

            m_levelHighEnough = levelHighEnough;
        }
    }

    void OnUpdateState(int stateId, string stateName)
    {
        // Each in-range pair flips on the flag; states not listed here are left alone, so Action
        // and the portal states ignore range.
        switch( stateName )
        {
        case "Inactive":      if( m_actionPossible ) { m_states.QueueState( "InactiveInRange" ); } break;
        case "InactiveInRange":     if( !m_actionPossible ) { m_states.QueueState( "Inactive" ); } break;
        case "Active":      if( m_actionPossible ) { m_states.QueueState( "ActiveInRange" ); } break;
        case "ActiveInRange":     if( !m_actionPossible ) { m_states.QueueState( "Active" ); } break;
        }

        // Cleared after every update, so an InRange state falls back within one update once
        // OnPlayerCanAction stops being called.
        m_actionPossible = false;
    }

    void OnEnterState(int oldStateId, string oldStateName)
    {
        // Holds allowed boss attempts minus attempts made, clamped at zero, and picks the triforce
        // state suffix; e.g. with two left, entering Active from Inactive sets Active2.
        int numUsedTotal = Mathf.Max(0, Constants.BOSS_ATTEMPTS_ALLOWED - SystemPlayers.GetTotalBossAttempts());
        switch( m_states.GetStateName() )
        {
        case "Inactive":
            {
                SystemAudio.StopFade(m_soundHandleActive, 0.5f);
                m_soundHandleActive = null;

                if(oldStateName == "Active")
                {
                    // Zero and three both use the plain Inactive state, so only one and two get
                    // numbered variants.
                    if(numUsedTotal == 0 || numUsedTotal == 3)
                    {
                        m_triforce.SetState( "Inactive" );
                    }
                    else
                    {
                        m_triforce.SetState( "Inactive" + numUsedTotal.ToString());
                    }
                }
                break;
            }
        case "InactiveInRange":
            {
                SystemAudio.StopFade(m_soundHandleActive, 0.5f);
                m_soundHandleActive = null;
                m_textInactiveInRange.gameObject.SetActive(true);
                m_textActiveInRange.gameObject.SetActive(false);
                break;
            }
        case "Active":
            {
                // Guarded so moving between Active and ActiveInRange keeps one loop instead of
                // stacking sources.
                if(m_soundHandleActive == null){ m_soundHandleActive = SystemAudio.Play(m_soundLoopActive, transform); }

                // The triforce only changes when arriving from Inactive, not when returning from
                // ActiveInRange.
                if(oldStateName == "Inactive")
                {
                    if(numUsedTotal == 0)
                    {
                        m_triforce.SetState( "Depleted" );
                    }
                    else
                    {
                        m_triforce.SetState( "Active" + numUsedTotal.ToString() );
                    }
                }
                
                m_textActiveInRange.gameObject.SetActive(false);
                break;
            }
        case "ActiveInRange":
            {
                if(m_soundHandleActive == null){ m_soundHandleActive = SystemAudio.Play(m_soundLoopActive, transform); }
                m_textActiveInRange.gameObject.SetActive(true);
                break;
            }
        case "Action":
            {
                m_used = true;
                // m_used is set first so Update cannot queue Active or Inactive over the action
                // flow.
                Singleton<SystemLevel>.Get.OnEnterPortal( gameObject );
                if(numUsedTotal > 0)
                {
                    m_triforce.SetState( "Action" + numUsedTotal.ToString() );
                }
                break;
            }
        case "OpenPortal":
            {
                m_portal.gameObject.SetActive(true);
                m_portal.SetState( "Activate" );

                // The open loop is started, then at once given a three second fade and its handle
                // cleared, so it plays out as a fading tail while the active loop fades over one
                // second.
                if(m_soundHandleOpen == null){ m_soundHandleOpen = SystemAudio.Play(m_soundLoopOpen); }
                SystemAudio.Play(m_soundPortalOpen, transform);

                SystemAudio.StopFade(m_soundHandleOpen, 3f);
                m_soundHandleOpen = null;

                SystemAudio.StopFade(m_soundHandleActive, 1f);
                m_soundHandleActive = null;
                break;
            }
        case "TeleportBack":
            {
                // Blocks the level watch, and restarts each loop only if its handle was cleared.
                m_used = true;
                if(m_soundHandleOpen == null){ m_soundHandleOpen = SystemAudio.Play(m_soundLoopOpen, transform); }
                if(m_soundHandleActive == null){ m_soundHandleActive = SystemAudio.Play(m_soundLoopActive, transform); }
                break;
            }
        case "Disabled":
            {
                m_portal.SetState( "Deactivate" );
                // The triforce only gets a numbered Inactive state while attempts remain; at zero
                // it keeps its current state.
                if(numUsedTotal > 0)
                {
                    m_triforce.SetState( "Inactive" + numUsedTotal.ToString() );
                }

                SystemAudio.Play(m_soundPortalClose, transform);

                SystemAudio.StopFade(m_soundHandleOpen, 0.5f);
                m_soundHandleOpen = null;

                SystemAudio.StopFade(m_soundHandleActive, 2f);
                m_soundHandleActive = null;
                break;
            }
        case "DestroyPortal":
            {
                m_used = true;
                m_portal.SetState( "DeactivateFinal" );

                // Short fades cut both loops almost at once.
                SystemAudio.StopFade(m_soundHandleOpen, 0.1f);
                m_soundHandleOpen = null;

                SystemAudio.StopFade(m_soundHandleActive, 0.1f);
                m_soundHandleActive = null;
                break;
            }
        }
    }

    void OnExitState(int newStateId, string newStateName)
    {
        // Hides the text of the InRange state the machine reports while exiting; other states have
        // no exit work.
        switch( m_states.GetStateName() )
        {
        case "InactiveInRange": 
            {
                m_textInactiveInRange.gameObject.SetActive(false);
                break;
            }
        case "ActiveInRange":
            {
                m_textActiveInRange.gameObject.SetActive(false);
                break;
            }
        }
    }

    /// <summary>
    /// Switches every stone to its third animation and, where the effect array holds a non-null
    /// prefab at the same index, spawns it at the stone's x and y with z 0, parented to the portal;
    /// the effect array may be shorter than the stone array.
    /// </summary>
    private void MsgMeltStones()
    {
        for(int i = 0; i < m_stones.Length; ++i)
        {
            m_stones[i].Play( m_stones[i].animations[2].name );
            if(m_prefabStoneMeltEffects.IsIndexValid(i) && m_prefabStoneMeltEffects[i] != null)
            {
                ExtentionsMethodsPool.Spawn(m_prefabStoneMeltEffects[i], ((Vector2)m_stones[i].transform.position).WithZ(0f), Quaternion.identity, transform);
            }
        }
    }
}

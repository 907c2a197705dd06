/*
 * Runs a menu as a list of MenuState entries, each identified by its position in m_states. Start
 * resolves state names to indices, registers clips, and enters state 0. Each Update advances the
 * state timer and calls the update delegate. It then checks forward triggers (animation end,
 * timer, Action or Start input) and back triggers (timer, Alt input), and finally applies any
 * queued state. SetState fires the exit delegate, switches the index, runs the entry actions and
 * resets the timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuStateMachine : MonoBehaviour
{
    #region Public Delegates

    /// <summary>
    /// The enter delegate receives the previous state, while the exit delegate receives the state
    /// being moved to.
    /// </summary>
    public  delegate void DelegateOnEnterState(int oldStateId, string oldStateName);
    public  delegate void DelegateOnExitState(int newStateId, string newStateName);
    public  delegate void DelegateUpdateState(int stateId, string stateName);

    #endregion

    #region Public Fields

    public List<MenuState> m_states = new List<MenuState>();

    #endregion

    #region Private Fields

    private DelegateUpdateState m_delegateUpdateState;
    private DelegateOnEnterState m_delegateOnEnterState;
    private DelegateOnExitState m_delegateOnExitState;

    /// <summary>
    /// Seconds since the last SetState; timed transitions compare against it.
    /// </summary>
    private float m_stateTime = 0f;
    /// <summary>
    /// The clip that was playing when this state began watching its animation object; a change from
    /// it counts as finished.
    /// </summary>
    private exSpriteAnimState m_stateTransitionOnAnimEndAnimation;

    private static readonly string STR_MSGSETSTATE = "MsgSetState";

    /// <summary>
    /// -1 until the first state is entered; Update and GetStateName treat it as no state.
    /// </summary>
    private int m_state = -1;
    /// <summary>
    /// -1 means nothing is queued; any SetState clears it.
    /// </summary>
    private int m_stateQueued = -1;

    /// <summary>
    /// Negative means input from any player is accepted.
    /// </summary>
    private int m_playerId = -1;

    #endregion

    #region Public Methods

    public void SetPlayerId(int playerId)
    {
        this.m_playerId = playerId;
    }

    public void SetDelegateUpdateState(DelegateUpdateState delegateUpdateState)
    {
        m_delegateUpdateState = delegateUpdateState;
    }

    public void SetDelegateOnEnterState(DelegateOnEnterState delegateOnEnterState)
    {
        m_delegateOnEnterState = delegateOnEnterState;
    }

    public void SetDelegateOnExitState(DelegateOnExitState delegateOnExitState)
    {
        m_delegateOnExitState = delegateOnExitState;
    }

    public int GetState()
    {
        return m_state;
    }

    public string GetStateName()
    {
        return m_state == -1 ? string.Empty : m_states[m_state].m_name;
    }

    public float GetStateTime()
    {
        return m_stateTime;
    }

    /// <summary>
    /// Linear search; with duplicate names the first match wins, and an unknown name returns -1.
    /// </summary>
    public int GetStateId(string stateName)
    {
        for (int stateIndex = 0; stateIndex < m_states.Count; ++stateIndex)
        {
            if (stateName == m_states[stateIndex].m_name)
            {
                return stateIndex;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same as SetState(string) but silent when the name is unknown.
    /// </summary>
    public void SetStateIfFound(string stateName)
    {
        int stateId = GetStateId(stateName);
        if (stateId != -1)
        {
            SetState(stateId);
        }
    }

    public void SetState(string stateName)
    {
        int stateId = GetStateId(stateName);
        if (stateId != -1)
        {
            SetState(stateId);
        }
        else
        {
            Debug.LogError("Tried to set invalid state name: " + stateName);
        }
    }

    /// <summary>
    /// Steps one index at a time so every state in between runs its entry actions; for example,
    /// going from 1 to 4 enters 2, 3 and then 4.
    /// </summary>
    public void TraverseToState(string state)
    {
        int targetState = GetStateId(state);
        if (targetState != -1)
        {
            while (m_state < targetState)
            {
                SetState(m_state + 1);
            }
            while (m_state > targetState)
            {
                SetState(m_state - 1);
            }
        }
    }

    /// <summary>
    /// Follows each state's back link, or index-1 when there is none. It stops at state 0 or after
    /// 15 steps so that circular back links cannot hang, and warns in debug builds if the target
    /// was not reached.
    /// </summary>
    public void TraverseBackToState(string state)
    {
        int targetState = GetStateId(state);
        const int constMaxLoopLimit = 15;
        int loopLimit = constMaxLoopLimit;
        if (targetState != -1)
        {
            while (m_state != targetState && loopLimit > 0)
            {
                --loopLimit;
                if (m_states.IsIndexValid(m_states[m_state].m_backStateId))
                {
                    SetState(m_states[m_state].m_backStateId);
                }
                else if (m_state > 0)
                {
                    SetState(m_state - 1);
                }
                else
                {
                    break;
                }
            }
            if (Debug.isDebugBuild == true && targetState != m_state)
            {
                Debug.LogWarning("Couldn't traverse to state " + state);
                if (loopLimit <= 0)
                {
                    Debug.LogWarning("...Due to infinite state traverse back loop");
                }
            }
        }
    }

    public void MsgSetState(string stateName)
    {
        SetState(stateName);
    }

    public void MsgQueueState(string stateName)
    {
        // An unknown name queues -1, which cancels any pending queued state.
        QueueState(GetStateId(stateName));
    }

    public void QueueState(int state)
    {
        m_stateQueued = state;
    }

    public void QueueState(string stateName)
    {
        QueueState(GetStateId(stateName));
    }

    #endregion

    #region Unity Methods

    /// <summary>
    /// Clips are added to their exSpriteAnimation up front so that later Play calls by name can
    /// find them. Each state's m_animate list must be non-null here.
    /// </summary>
    private void Start()
    {
        foreach (MenuState state in m_states)
        {
            for (int actionsIndex = 0; actionsIndex < state.m_animate.Count; ++actionsIndex)
            {
                MenuStateActionAnimate action = state.m_animate[actionsIndex];
                if (action.m_object != null && action.m_animation != null)
                {
                    action.m_animatedObject = action.m_object.GetComponent<exSpriteAnimation>();
                    if (action.m_animatedObject != null)
                    {
                        action.m_animatedObject.AddAnimation(action.m_animation);
                    }
                }
            }
            foreach (MenuStateAction action in state.m_actions)
            {
                if (action.m_animatedObject && action.m_playAnimation)
                {
                    action.m_animatedObject.AddAnimation(action.m_playAnimation);
                }
            }
            // Names are resolved only after all states exist; a name that is not found gives -1.
            state.m_nextStateId = !string.IsNullOrEmpty(state.m_nextState) ? GetStateId(state.m_nextState) : -1;
            state.m_backStateId = !string.IsNullOrEmpty(state.m_backState) ? GetStateId(state.m_backState) : -1;
        }
        if (m_states.Count > 0)
        {
            SetState(0);
        }
    }

    void Update()
    {
        m_stateTime += Time.deltaTime;
        if (m_delegateUpdateState != null && m_state >= 0)
        {
            m_delegateUpdateState(m_state, m_states[m_state].m_name);
        }
        if (m_state >= 0)
        {
            MenuState state = m_states[m_state];
            bool transitionOn = false;
            bool transitionBackOn = false;
            if (state.m_transitionOnAnimFinishObject != null)
            {
                // On the first frame of watching, this records the clip in use; a later different
                // clip, or playback stopping, triggers the forward move.
                if (m_stateTransitionOnAnimEndAnimation == null)
                {
                    m_stateTransitionOnAnimEndAnimation = state.m_transitionOnAnimFinishObject.GetCurrentAnimation();
                }
                if (state.m_transitionOnAnimFinishObject.GetCurrentAnimation() != m_stateTransitionOnAnimEndAnimation)
                {
                    transitionOn = true;
                    m_stateTransitionOnAnimEndAnimation = null;
                }
                transitionOn |= !state.m_transitionOnAnimFinishObject.IsPlaying();
            }
            else
            {
                m_stateTransitionOnAnimEndAnimation = null;
            }
            // Strictly greater: with a value of 2, the move happens on the first frame after more
            // than 2 s in the state.
            transitionOn |= state.m_transitionOnTime > 0f && m_stateTime > state.m_transitionOnTime;
            transitionBackOn |= state.m_backTransitionOnTime > 0f && m_stateTime > state.m_backTransitionOnTime;
            if (state.m_transitionOnInput == true)
            {
                if (m_playerId >= 0)
                {
					// Non-short-circuit OR, so both Action and Start are polled.
					transitionOn |= SystemInput.InputDown(eInput.Action, m_playerId) | SystemInput.InputDown(eInput.Start, m_playerId);
                }
                else
                {
					transitionOn |= SystemInput.InputDown(eInput.Action) | SystemInput.InputDown(eInput.Start);
                }
            }
            if (state.m_backTransitionOnInput == true)
            {
                if (m_playerId >= 0)
                {
					transitionBackOn |= SystemInput.InputDown(eInput.Alt, m_playerId);
                }
                else
                {
					transitionBackOn |= SystemInput.InputDown(eInput.Alt);
                }
            }
            // Forward wins if both directions fire in the same frame. A forward target past the
            // last state, or a back target below 0, is ignored.
            if (transitionOn == true)
            {
                int nextState = state.m_nextStateId >= 0 ? state.m_nextStateId : m_state + 1;
                if (nextState < m_states.Count) 
                {
                    SetState(nextState);
                }
            }
            else if (transitionBackOn == true)
            {
                int backState = state.m_backStateId >= 0 ? state.m_backStateId : m_state - 1;
                if (backState >= 0)
                {
                    SetState(backState);
                }
            }
        }
        // Applied after any triggered transition, so a queued state overrides it and both sets of
        // entry actions run this frame.
        if (m_stateQueued != -1)
        {
            SetState(m_stateQueued);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Applies the current state's entry actions in order: turn on, animate, turn off, actions,
    /// sound, then the enter delegate. Its m_turnOn, m_animate and m_turnOff lists must be
    /// non-null.
    /// </summary>
    void OnEnterState(int oldState)
    {
        MenuState state = m_states[m_state];
        // When arriving from a higher index, a state marked instant-back passes straight to its
        // back target without running its actions. Consecutive instant states chain this way.
        if (state.m_backTransitionInstant == true && m_state < oldState && (state.m_backStateId >= 0 || m_state > 0))
        {
            SetState(state.m_backStateId >= 0 ? state.m_backStateId : m_state - 1);
            return;
        }
        int count = state.m_turnOn.Count;
        for (int i = 0; i < count; ++i)
        {
            GameObject go = state.m_turnOn[i];
            if (go != null)
            {
                go.SetActive(true);
            }
        }
        count = state.m_animate.Count;
        for (int i = 0; i < count; ++i)
        {
            MenuStateActionAnimate action = state.m_animate[i];
            if (!string.IsNullOrEmpty(state.m_animate[i].m_state) && action.m_object != null)
            {
                // Only the first argument reaches the receiver; without a receiver nothing
                // happens.
                action.m_object.SendMessage(STR_MSGSETSTATE, action.m_state, SendMessageOptions.DontRequireReceiver);
            }
            if (action.m_animatedObject != null && action.m_animation != null)
            {
				action.m_animatedObject.gameObject.SetActive(true);
                // A clip that is already playing is not restarted.
                if (action.m_animatedObject.IsPlaying(action.m_animation.name) == false)
                {
                    action.m_animatedObject.Play(action.m_animation.name);
                }
            }
        }
        // Runs after turn-on, so an object listed in both lists ends up inactive.
        count = state.m_turnOff.Count;
        for (int i = 0; i < count; ++i)
        {
            GameObject go = state.m_turnOff[i];
            if (go != null)
            {
                go.SetActive(false);
            }
        }
        foreach (MenuStateAction action in state.m_actions)
        {
            bool stateSent = false;
            if (action.m_object != null)
            {
                action.m_object.SetActive(action.m_enableObject);
                if (string.IsNullOrEmpty(action.m_setState) == false)
                {
                    stateSent = true;
                    action.m_object.SendMessage(STR_MSGSETSTATE, action.m_setState, SendMessageOptions.DontRequireReceiver);
                }
            }
			if (action.m_animatedObject != null)
            {
                if (action.m_playAnimation != null)
                {
					action.m_animatedObject.gameObject.SetActive(true);
                    if (action.m_animatedObject.IsPlaying(action.m_playAnimation.name) == false)
                    {
                        action.m_animatedObject.Play(action.m_playAnimation.name);
                    }
                }
                // The state message goes to the animated object only if m_object did not already
                // receive it.
                if (string.IsNullOrEmpty(action.m_setState) == false && stateSent == false)
                {
					action.m_animatedObject.gameObject.SetActive(true);
                    action.m_animatedObject.SendMessage(STR_MSGSETSTATE, action.m_setState, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        if (state.m_sound != null)
        {
            SystemAudio.Play(state.m_sound, transform);
        }
        // Skipped on the first entry, when there is no previous state.
        if (m_delegateOnEnterState != null && oldState >= 0)
        {
            m_delegateOnEnterState(oldState, m_states[oldState].m_name);
        }
        // Cleared so the next Update records the new state's current clip afresh.
        m_stateTransitionOnAnimEndAnimation = null;
    }

    void OnExitState(int newState)
    {
        if (m_delegateOnExitState != null && newState >= 0)
        {
            m_delegateOnExitState(newState, m_states[newState].m_name);
        }
    }

    /// <summary>
    /// No range check is done, so callers must pass a valid index. The queue is cleared first, so a
    /// QueueState made from the delegates during this switch survives. The timer resets only after
    /// entry, so even a nested instant-back switch ends at zero.
    /// </summary>
    public void SetState(int state)
    {
        m_stateQueued = -1;
        OnExitState(state);
        int currentState = m_state;
        m_state = state;
        OnEnterState(currentState);
        m_stateTime = 0f;
    }
    #endregion
}

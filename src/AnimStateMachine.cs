using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a prop's animation as a list of states. A state leaves on its own after a random time in
/// its range or when its clip has finished, for its next state or else the following index.
/// </summary>
public class AnimStateMachine : MonoBehaviour
{
	#region Public Delegates

	public delegate void DelegateOnEnterState(int oldStateId, string oldStateName);
	public delegate void DelegateOnExitState(int newStateId, string newStateName);
	public delegate void DelegateUpdateState(int stateId, string stateName);

	#endregion

	#region Public Fields

	public List<AnimState> m_states = new List<AnimState>();

	#endregion

	#region Private Fields

	private DelegateUpdateState m_delegateUpdateState;
	private DelegateOnEnterState m_delegateOnEnterState;
	private DelegateOnExitState m_delegateOnExitState;

	private exSpriteAnimation m_spriteAnimation;
	private float m_stateTime = 0f;
	/// <summary>
	/// Rolled from the state's range on entry; zero or less turns the timer off.
	/// </summary>
	private float m_stateTransitionTime = 0f;

	private static readonly string STR_ANIMSETSTATE = "AnimSetState";

	private int m_state = -1;
	/// <summary>
	/// One slot, applied at the end of the next Update after that frame's own transitions: a state
	/// queued later in the same update takes the place of an earlier one. -1 means none.
	/// </summary>
	private int m_stateQueued = -1;

	#endregion

	#region Public Methods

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
	/// Time left before the current state's timed transition; 0 when it has none.
	/// </summary>
	public float GetStateTimeRemaining()
	{
		return m_stateTransitionTime > 0f ? Mathf.Max(0f, m_stateTransitionTime - m_stateTime) : 0f;
	}

	/// <summary>
	/// The longest time the named state can last before its timed transition; 0 for an unknown
	/// name or an untimed state.
	/// </summary>
	public float GetStateTransitionTime(string stateName)
	{
		int stateId = GetStateId(stateName);
		return stateId != -1 ? m_states[stateId].m_transitionOnTime.Max : 0f;
	}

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
	/// Received by name from other objects, e.g. the animate lists of a parent machine; a name this
	/// machine lacks is ignored.
	/// </summary>
	public void AnimSetState(string stateName)
	{
		SetStateIfFound(stateName);
	}

	/// <summary>
	/// Received by name, e.g. the boss encounter setting the portal's states.
	/// </summary>
	public void MsgSetState(string stateName)
	{
		SetState(stateName);
	}

	public void QueueState(int state)
	{
		m_stateQueued = state;
	}

	/// <summary>
	/// An unknown name queues -1, which is the same as no queued state.
	/// </summary>
	public void QueueState(string stateName)
	{
		QueueState(GetStateId(stateName));
	}

	/// <summary>
	/// Every change goes through here, timed, on finish, queued or called. It clears any queued
	/// state and is refused when the current state's m_allowedTransitions lacks the new index's
	/// bit; re-entering the current state needs its own bit and runs exit and entry again.
	/// </summary>
	public void SetState(int state)
	{
		m_stateQueued = -1;
		if (m_state >= 0 && ((int)m_states[m_state].m_allowedTransitions & (1 << state)) == 0)
		{
			return;
		}
		OnExitState(state);
		int currentState = m_state;
		m_state = state;
		OnEnterState(currentState);
		m_stateTime = 0f;
	}

	#endregion

	#region Unity Methods

	/// <summary>
	/// Clips are registered with their animation components before state 0 is entered, so the first
	/// state can play them.
	/// </summary>
	private void Start()
	{
		m_spriteAnimation = GetComponent<exSpriteAnimation>();
		foreach (AnimState state in m_states)
		{
			if (m_spriteAnimation != null && state.m_animation != null)
			{
				m_spriteAnimation.AddAnimation(state.m_animation);
			}
			if (state.m_animate != null)
			{
				foreach (AnimStateActionAnimate action in state.m_animate)
				{
					if (action.m_object != null && action.m_animation != null)
					{
						action.m_animatedObject = action.m_object.GetComponent<exSpriteAnimation>();
						if (action.m_animatedObject != null)
						{
							action.m_animatedObject.AddAnimation(action.m_animation);
						}
					}
				}
			}
			foreach (AnimStateAction action in state.m_actions)
			{
				if (action.m_animatedObject != null && action.m_playAnimation != null)
				{
					action.m_animatedObject.AddAnimation(action.m_playAnimation);
				}
			}
			// Resolved only after every state is loaded, as GetStateId searches the full list.
			state.m_nextStateId = !string.IsNullOrEmpty(state.m_nextState) ? GetStateId(state.m_nextState) : -1;
		}
		if (m_states.Count > 0)
		{
			SetState(0);
		}
	}

	private void Update()
	{
		m_stateTime += Time.deltaTime;
		if (m_delegateUpdateState != null && m_state >= 0)
		{
			m_delegateUpdateState(m_state, m_states[m_state].m_name);
		}
		if (m_state >= 0)
		{
			AnimState state = m_states[m_state];
			bool transitionOn = m_stateTransitionTime > 0f && m_stateTime > m_stateTransitionTime;
			// A state with no clip to play counts as finished at once.
			transitionOn |= state.m_transitionOnFinish && (m_spriteAnimation == null || state.m_animation == null || !m_spriteAnimation.IsPlaying(state.m_animation.name));
			if (transitionOn)
			{
				// Past the last state a transition to the following index is ignored.
				int nextState = state.m_nextStateId >= 0 ? state.m_nextStateId : m_state + 1;
				if (nextState < m_states.Count)
				{
					SetState(nextState);
				}
			}
		}
		if (m_stateQueued != -1)
		{
			SetState(m_stateQueued);
		}
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// oldState is -1 on the first entry, in which case the enter delegate is not called.
	/// </summary>
	private void OnEnterState(int oldState)
	{
		AnimState state = m_states[m_state];
		m_stateTransitionTime = state.m_transitionOnTime.GetRandom();
		if (state.m_turnOn != null)
		{
			foreach (GameObject go in state.m_turnOn)
			{
				if (go != null)
				{
					go.SetActive(true);
				}
			}
		}
		if (state.m_animate != null)
		{
			foreach (AnimStateActionAnimate action in state.m_animate)
			{
				if (!string.IsNullOrEmpty(action.m_state) && action.m_object != null)
				{
					action.m_object.SendMessage(STR_ANIMSETSTATE, action.m_state, SendMessageOptions.DontRequireReceiver);
				}
				if (action.m_animatedObject != null && action.m_animation != null)
				{
					action.m_animatedObject.gameObject.SetActive(true);
					if (action.m_animatedObject.IsPlaying(action.m_animation.name) == false)
					{
						action.m_animatedObject.Play(action.m_animation.name);
					}
				}
			}
		}
		// Turn-off runs after turn-on, so an object in both lists ends up inactive.
		if (state.m_turnOff != null)
		{
			foreach (GameObject go in state.m_turnOff)
			{
				if (go != null)
				{
					go.SetActive(false);
				}
			}
		}
		foreach (AnimStateAction action in state.m_actions)
		{
			if (action.m_object != null)
			{
				action.m_object.SetActive(action.m_enableObject);
			}
			if (action.m_animatedObject != null && action.m_playAnimation != null)
			{
				action.m_animatedObject.gameObject.SetActive(true);
				if (action.m_animatedObject.IsPlaying(action.m_playAnimation.name) == false)
				{
					action.m_animatedObject.Play(action.m_playAnimation.name);
				}
			}
		}
		// The state's own clip restarts even on re-entry, so a repeated state replays it.
		if (m_spriteAnimation != null && state.m_animation != null)
		{
			m_spriteAnimation.Play(state.m_animation.name);
		}
		if (state.m_sound != null)
		{
			SystemAudio.Play(state.m_sound, transform);
		}
		// The enter delegate receives the previous state and the exit delegate the next one; in
		// the exit delegate GetState() still returns the state being left.
		if (m_delegateOnEnterState != null && oldState >= 0)
		{
			m_delegateOnEnterState(oldState, m_states[oldState].m_name);
		}
	}

	private void OnExitState(int newState)
	{
		if (m_delegateOnExitState != null && newState >= 0)
		{
			m_delegateOnExitState(newState, m_states[newState].m_name);
		}
	}

	#endregion
}

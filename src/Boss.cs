/*
 * Runs a boss built from several parts, turning damage and death messages into animation states on
 * a body state machine and on each listed part. A coroutine polls until the enclosing Room reports
 * it has been seen, then calls SystemLevel.StartGameOverSequence. When the critical part dies, the
 * body-death state plays, traps on the other parts are disabled and the level singleton is told
 * the boss was killed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Boss : MonoBehaviour
{
	[SerializeField] private GameObject m_criticalPart;
	[SerializeField] private AnimStateMachine m_bodyState;
	[SerializeField] private List<GameObject> m_parts = new List<GameObject>();

	void Start()
	{
		StartCoroutine(CoroutineSeenBoss());
	}

	IEnumerator CoroutineSeenBoss()
	{
		var room = gameObject.GetComponentInParents<Room>();
		// Polls every five seconds; with no Room among the parents the loop is skipped and the
		// sequence starts at once.
		while (room != null && !room.GetSeenRoom())
		{
			yield return Wait.WaitForTime(this, 5.0f);
		}
		SystemLevel.StartGameOverSequence();
	}

	void OnDamaged(DamageInfo info)
	{
		if (m_bodyState != null)
		{
			m_bodyState.SetStateIfFound("PartHit");
		}
		foreach (GameObject part in m_parts)
		{
			// The part that took the hit is skipped, and every other part plays PartHit.
			if (info.m_victim != part)
			{
				var partAnim = part.GetComponent<AnimStateMachine>();
				partAnim.SetStateIfFound("PartHit");
			}
		}
	}

	void OnKilled(DamageInfo info)
	{
		// Only the critical part's death ends the boss; any other victim, or a null one, takes the
		// PartDeath branch.
		if (info.m_victim != null && info.m_victim == m_criticalPart)
		{
			if (m_bodyState != null)
			{
				m_bodyState.SetStateIfFound("BodyDeath");
			}
			foreach (GameObject part in m_parts)
			{
				if (info.m_victim != part)
				{
					var partAnim = part.GetComponent<AnimStateMachine>();
					partAnim.SetStateIfFound("BodyDeath");

					var partTrap = part.GetComponent<PropTrap>();
					if (partTrap != null)
					{
						partTrap.DisableAction();
					}
				}
			}
			Singleton<SystemLevel>.Get.OnBossKilled();
		}
		else
		{
			if (m_bodyState != null)
			{
				m_bodyState.SetStateIfFound("PartDeath");
			}
			foreach (GameObject part in m_parts)
			{
				if (info.m_victim != part)
				{
					var partAnim = part.GetComponent<AnimStateMachine>();
					partAnim.SetStateIfFound("PartDeath");
				}
			}
		}
	}

	/// <summary>
	/// Unlike the damage handlers, this excludes no victim and sets the state on the body and every
	/// part.
	/// </summary>
	void AnimSetPartState(string stateName)
	{
		if (m_bodyState != null)
		{
			m_bodyState.SetStateIfFound(stateName);
		}
		foreach (GameObject part in m_parts)
		{
			var partAnim = part.GetComponent<AnimStateMachine>();
			partAnim.SetStateIfFound(stateName);
		}
	}
}

/*
 * Shows the player's recent unlocks one at a time, driven by the MenuStateMachine. Entering
 * "UnlockIn" fills the caption and icons for m_unlocks[m_currUnlock]. Entering "UnlockFinished"
 * advances the index and moves either back to "UnlockIn" or on to "Finished". "Finished" resets
 * the game. Start reads the list, and uses the debug list when no players are active.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuUnlock : MonoBehaviour 
{
	[SerializeField] private exSpriteAnimation m_icon;
	[SerializeField] private exSprite m_iconMonster;
	[SerializeField] private exSprite m_iconMonsterFrom;
	[SerializeField] private exSprite m_monsterArrow;
	[SerializeField] private TextMesh m_text;
	[SerializeField] private string m_textStartingMonsterUnlock = "NEW MONSTER UNLOCKED";
	[SerializeField] private string m_textMonsterUnlock = "NEW EVOLUTION UNLOCKED";
	[SerializeField] private string m_textUnlockPostFix = " UNLOCKED";
	private MenuStateMachine m_states;
	private List<SystemUnlocks.Unlock> m_unlocks;
	/// <summary>
	/// UnlockIn reads m_unlocks at this index without a range check, so an entry must exist there.
	/// </summary>
	private int m_currUnlock;

	// Use this for initialization
	private void Start() 
	{
		m_unlocks = Singleton<SystemUnlocks>.Get.GetLastUnlocks();
		m_states = GetComponent<MenuStateMachine>();
		m_states.SetDelegateOnEnterState(OnEnterState);
		m_states.SetDelegateUpdateState(OnUpdateState);
		m_states.SetDelegateOnExitState(OnExitState);

		//debugging - can't reset everything if you haven't started the game
		if (SystemPlayers.GetActivePlayers() == 0)
		{
			// Replaces the list read just above.
			m_unlocks = Singleton<SystemUnlocks>.Get.GetLastUnlocksDebug();
		}
	}
	
	// Update is called once per frame
	private void Update() 
	{
	}

	private void OnEnterState( int oldStateId, string oldState )
	{
		switch (m_states.GetStateName())
		{
		case "UnlockIn":
		{
			SystemUnlocks.Unlock unlock = m_unlocks[m_currUnlock];

			//work out text/name
			if (!string.IsNullOrEmpty(unlock.m_description))
			{
				m_text.text = (unlock.m_description + m_textUnlockPostFix).ToUpper();
			}
			else if (!string.IsNullOrEmpty(unlock.m_type))
			{
				m_text.text = (unlock.m_type + m_textUnlockPostFix).ToUpper();
			}
			else
			{
				m_text.text = (unlock.m_prefab.name + m_textUnlockPostFix).ToUpper();
			}

			//reset off all sprites
			m_icon.gameObject.SetActive(false);
			m_iconMonster.gameObject.SetActive(false);
			m_iconMonsterFrom.gameObject.SetActive(false);
			m_monsterArrow.gameObject.SetActive(false);

			// An animated icon takes priority. Otherwise the prefab's exSprite, if it has one, is
			// copied onto m_icon together with its material.
			if (unlock.m_iconAnimation != null)
			{
				//anim icon
				m_icon.gameObject.SetActive(true);
				m_icon.AddAnimation(unlock.m_iconAnimation);
				m_icon.Play(unlock.m_iconAnimation.name);
			}
			else
			{
				exSprite sprite = unlock.m_prefab.GetComponent<exSprite>();
				if (sprite != null)
				{
					//sprite icon
					m_icon.gameObject.SetActive(true);
					m_icon.GetComponent<exSprite>().SetSprite(sprite.atlas, sprite.index, false);
					// The material goes onto m_icon with its sprite.
					m_icon.renderer.material = sprite.renderer.sharedMaterial;
				}
			}

			//player work
			Player player = unlock.m_prefab.GetComponent<Player>();
			if (player != null)
			{
				//work out text
				m_text.text = m_textMonsterUnlock;
				if (SystemPlayers.IsStartingMonster(player.gameObject))
				{
					//starting monster
					m_text.text = m_textStartingMonsterUnlock;
				}
				else
				{
					Player parent = SystemPlayers.CalculateEvolveParent(player);
					if (parent != null)
					{
						//arrow animation
						m_text.text = m_textMonsterUnlock;
						m_icon.gameObject.SetActive(false);
						m_monsterArrow.gameObject.SetActive(true);

						//monster icon
						exSprite icon = m_icon.GetComponent<exSprite>();
						m_iconMonster.gameObject.SetActive(true);
						m_iconMonster.SetSprite(icon.atlas, icon.index, false);
						m_iconMonster.renderer.material = icon.renderer.sharedMaterial;

						//monster from icon
						exSprite monsterFrom = parent.GetComponent<exSprite>();
						if (monsterFrom != null)
						{
							m_iconMonsterFrom.gameObject.SetActive(true);
							m_iconMonsterFrom.GetComponent<exSprite>().SetSprite(monsterFrom.atlas, monsterFrom.index, false);
							m_iconMonsterFrom.renderer.material = monsterFrom.renderer.sharedMaterial;
						}
					}
					else
					{
						//starting monster
						m_text.text = m_textStartingMonsterUnlock;
					}
				}
			}

			break;
		}
		case "UnlockFinished":
		{
			// With three unlocks, the index goes 0→1→2, and then 3 ≥ 3 moves to "Finished".
			m_currUnlock++;
			if (m_currUnlock >= m_unlocks.Count)
			{
				m_states.SetState("Finished");
			}
			else
			{
				m_states.SetState("UnlockIn");
			}
			break;
		}
		case "Finished":
			SystemMain.ResetNewGame();
			break;
		default:
			break;
		}
	}

	private void OnUpdateState( int stateId, string state )
	{
	}

	private void OnExitState( int newStateId, string newState )
	{
	}
}

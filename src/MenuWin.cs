/*
 * Builds the end-of-game results in Start. With no active players it fakes a random roster with
 * names and XP; otherwise it logs stats. It then collects the active players, sorts them hero
 * first and then by XP descending, and fills the score slots through a table chosen by player
 * count. When the hero lost, the places shift and ghost sprites appear, and the hero profile is
 * deleted and saved. The "Finished" state then loads the unlock scene when unlocks are pending, or
 * resets for a new game.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MenuWin : MonoBehaviour 
{
	[System.Serializable]
	private class GameOverPlayerData
	{
		public GameObject m_scoreObject;
		public TextMesh m_textName;
		public TextMesh m_textNumber;
		public TextMesh m_textNumberExt;
		public TextMesh m_textXP;
	}

	[SerializeField] private List<GameOverPlayerData> m_gameOverPlayerData;
	[SerializeField] private OverlayText m_heroNameText;
	[SerializeField] private exSprite m_heroSprite;
    
	[SerializeField] private exSpriteAnimation[] m_ghostSprites;
	[SerializeField] private exSpriteAnimClip[] m_ghostAnims1st;
	[SerializeField] private exSpriteAnimClip[] m_ghostAnims2nd;
	[SerializeField] private exSpriteAnimClip[] m_ghostAnims3rd;

	private MenuStateMachine m_stateMachine;

	private bool m_debug = false;
	private PlayerData m_heroPlayerData;

	[SerializeField] private bool m_heroWon = true;

	/// <summary>
	/// Only the -1 entries matter: they mark slots left empty. Players fill the remaining slots in
	/// sorted order. Two players use slots 0 and 2; three use slots 0, 1 and 3.
	/// </summary>
	private static readonly int[] PLAYER_INDEX_2 = { 0, -1, 1, -1 };
	private static readonly int[] PLAYER_INDEX_3 = { 0, 1, -1, 2 };
	private static readonly int[] PLAYER_INDEX_4 = { 0, 1, 2, 3 };
	private static readonly string[] PLACE_NUMS = { "1", "2", "3", "4" };
	private static readonly string[] PLACE_EXTS = { "ST", "ND", "RD", "TH" };

	// Use this for initialization
	private void Start() 
	{
		bool heroLoses = !m_heroWon;

		m_heroPlayerData = SystemPlayers.GetHeroPlayerData();

		m_stateMachine = GetComponent<MenuStateMachine>();
		m_stateMachine.SetDelegateOnEnterState(OnEnterState);
		m_stateMachine.SetDelegateUpdateState(OnUpdateState);

		m_debug = SystemPlayers.GetActivePlayers() == 0;
		if (m_debug)
		{
			//Debug import of player data
			Singleton<SystemPlayers>.Get.UnassignAll();

			//random chance to assign each player to have a play - at least 2 will play
			if (UnityEngine.Random.value < 0.75f)
			{
				// Players 0 and 1 each join with a 75% chance. Players 2 and 3 are also forced in
				// while the active count is below 1 and 2 respectively.
				Singleton<SystemPlayers>.Get.AssignPlayer( 0, eController.Keyboard1 );
			}
			if (UnityEngine.Random.value < 0.75f)
			{
				Singleton<SystemPlayers>.Get.AssignPlayer( 1, eController.Controller1 );
			}
			if (UnityEngine.Random.value < 0.75f || SystemPlayers.GetActivePlayers() < 1)
			{
				Singleton<SystemPlayers>.Get.AssignPlayer( 2, eController.Controller2 );
			}
			if (UnityEngine.Random.value < 0.75f || SystemPlayers.GetActivePlayers() < 2)
			{
				Singleton<SystemPlayers>.Get.AssignPlayer( 3, eController.Controller3 );
			}

			//setup stats for debug game
			for (int i=0 ; i<SystemPlayers.GetMaxPlayers() ; i++)
			{
				PlayerData pd = SystemPlayers.GetPlayer(i);
				//if no name assigned, assign it one...
				if (pd.Name.Length == 0)
				{
					// The fallback names are indexed by player slot, so there are four of them.
					string[] names = { "AAA", "BBB", "CCC", "DDD" };
					pd.SetName( names[i] );
				}
				//add some xp
				pd.DebugIncrementLifeStat( PlayerStats.eStat.XPEarned, UnityEngine.Random.Range(5, 200) );
			}
		}

		//log game stats
		if (!m_debug)
		{
			Singleton<SystemMain>.Get.LogStats();
		}

		//get valid indexes
		int activePlayers = SystemPlayers.GetActivePlayers();
		// Any count other than 3 or 4 uses the two-player table.
		int[] playerIndexMapping = (activePlayers == 4) ? PLAYER_INDEX_4 : (activePlayers == 3 ? PLAYER_INDEX_3 : PLAYER_INDEX_2);

		//passed 4 players
		List<PlayerData> players = new List<PlayerData>(SystemPlayers.GetMaxPlayers());
		for (int i=0 ; i<SystemPlayers.GetMaxPlayers() ; i++)
		{
			if (SystemPlayers.GetPlayer(i).IsActive)
			{
				players.Add(SystemPlayers.GetPlayer(i));
			}
		}

		//sort by xp
		players.Sort( PlayerDataCompare );

		if (heroLoses)
		{
			//turn off appropriate sprites since hero looses
			for (int i=0 ; i<3 ; i++)
			{
				// The first three ghosts are hidden up front, and the slot loop below turns each
				// one back on for its place.
				if (m_ghostSprites.IsIndexValid(i))
				{
					m_ghostSprites[i].gameObject.SetActive(false);
				}
			}
		}

		//setup scores
		int playerMappingIndex = 0;
		//set options
		for (int i=0 ; i<Constants.MAX_PLAYERS ; i++)
		{
			//no more player data available
			if (playerMappingIndex >= players.Count || playerIndexMapping[i] == -1)
			{
				// A skipped slot does not consume a player, so the player goes into the next
				// visible slot.
				m_gameOverPlayerData[i].m_scoreObject.SetActive(false);
				continue;
			}

			//found a valid player
			m_gameOverPlayerData[i].m_scoreObject.SetActive(true);
			PlayerData pd = players[playerMappingIndex];

			//set name
			if (pd.Name == string.Empty)
			{
				pd.SetName( "MAN" );
			}

			MenuPlayerNumber playerNumberScript = m_gameOverPlayerData[i].m_scoreObject.GetComponent<MenuPlayerNumber>();
			if (playerNumberScript != null)
			{
				playerNumberScript.SetPlayerNumber( pd.Id );
			}

			if (m_gameOverPlayerData[i].m_textName != null)
			{
				m_gameOverPlayerData[i].m_textName.text = pd.Name;
			}

			//set xp
			if (playerMappingIndex > 0)
			{
				// Index 0 is the hero after sorting, so the hero gets no XP text. Others show
				// floor(XP / XPPerPickup); for example, 150 XP at 10 per pickup shows "15".
				m_gameOverPlayerData[i].m_textXP.text = Mathf.FloorToInt(pd.StatsGame.GetStat(PlayerStats.eStat.XPEarned) / SystemBalance.XPPerPickup).ToString();
			}

			// When the hero won, the hero gets no place text and others take their sorted index,
			// so index 1 shows "2" and "ND".
			if (m_heroWon && playerMappingIndex > 0)
			{
				//set position
				m_gameOverPlayerData[i].m_textNumber.text = PLACE_NUMS[playerMappingIndex];
				m_gameOverPlayerData[i].m_textNumberExt.text = PLACE_EXTS[playerMappingIndex];
			}
			else if (heroLoses)
			{
				//determine WORST score
				int worstPlayerMappingIndex = (playerMappingIndex - 1 < 0) ? (players.Count - 1) : (playerMappingIndex - 1);
				m_gameOverPlayerData[i].m_textNumber.text = PLACE_NUMS[worstPlayerMappingIndex];
				m_gameOverPlayerData[i].m_textNumberExt.text = PLACE_EXTS[worstPlayerMappingIndex];
			}

			if (heroLoses && m_ghostSprites.IsIndexValid(playerMappingIndex - 1))
			{
				// Each non-hero gets the ghost at index one below its own, and its clip comes from
				// its place's array, indexed by the player's Id.
				exSpriteAnimation animFrame = m_ghostSprites[playerMappingIndex - 1];
				animFrame.gameObject.SetActive(true);
				
				exSpriteAnimClip[] clips = null;
                
				if (playerMappingIndex == 1)
				{
					clips = m_ghostAnims1st;
				}
				else if (playerMappingIndex == 2)
				{
					clips = m_ghostAnims2nd;
				}
				else if (playerMappingIndex == 3)
				{
					clips = m_ghostAnims3rd;
				}
                
				if (clips != null)
				{
					exSpriteAnimClip anim = clips[players[playerMappingIndex].Id];
					animFrame.AddAnimation(anim);
					animFrame.Play(anim.name);
				}
			}
            
			++playerMappingIndex;
		} 
        
		//set hero name
		if (m_heroNameText != null)
        {
            m_heroNameText.SetText(SystemPlayers.GetHeroPlayerData().Name );
            m_heroNameText.UpdateColours();
        }

		//set hero sprite colour
		if (m_heroWon && m_heroSprite != null && m_heroSprite.renderer != null && m_heroSprite.renderer.material != null)
		{
			m_heroSprite.renderer.material = m_heroPlayerData.Setup.m_heroMaterial;
		}

		if (heroLoses)
		{
			// The profile is deleted only on a loss, and saved straight after.
			SystemPlayers.DeleteProfile(m_heroPlayerData);
			SystemMain.Save();
		}
	}

	/// <summary>
	/// Reference comparisons put the hero before every other player. The rest sort by XP
	/// descending, using the floored difference. First 30 and second 30.5 gives floor(0.5) = 0, an
	/// equal result; first 30.5 and second 30 gives −1, so the first player goes earlier.
	/// </summary>
	private int PlayerDataCompare( PlayerData first, PlayerData second )
	{
		if ((object)first == (object)second)
		{
			return 0;
		}
		if ((object)first == (object)m_heroPlayerData)
		{
			return -10000;
		}
		if ((object)second == (object)m_heroPlayerData)
		{
			return 10000;
		}
		return Mathf.FloorToInt(second.StatsGame.GetStat(PlayerStats.eStat.XPEarned) - first.StatsGame.GetStat(PlayerStats.eStat.XPEarned));
	}

	private void OnEnterState( int oldStateId, string oldState )
	{
		if (m_stateMachine.GetStateName() == "Finished")
		{
			//win screen always grows ands add to unlocks, so don't worry for SEND TO ISTASH
			if (SystemUnlocks.GetUnlocksPending())
			{
				//new evolution?
				Application.LoadLevel("SceneMenuUnlock");
			}
			else
			{
				//reset to default GAME state
				SystemMain.ResetNewGame();
			}
		}

		// During a soak test, "Outro" is queued from "WaitForInput" so the run continues without
		// input.
		if (SystemDebug.GetSoakTest() && m_stateMachine.GetStateName() == "WaitForInput")
		{
			//DEBUG - autoguid out of wait for input state so soak test can progress
			m_stateMachine.QueueState( "Outro" );
		}
	}

	private void OnUpdateState( int stateID, string state )
	{
	}
}

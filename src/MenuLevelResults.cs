/*
 * Drives the post-level results screen through a MenuStateMachine, with one MenuLevelResultsPlayer
 * menu per player slot. OnEnterState reacts to the screen's states. OnUpdateState steps through
 * the per-player level sequence one player at a time and toggles between Upgrade and Ready.
 * MsgOnAddLevel shares out Vitae with a catch-up bias toward lower-level players. Player menus
 * start hidden, and later states consider only menus that are active in the hierarchy.
 */
using UnityEngine;

public class MenuLevelResults : MonoBehaviour
{
	//Editor
	[SerializeField] bool m_debugSkipToUpgrade;
	[SerializeField] MenuLevelResultsPlayer[] m_playerMenues;

	// Vars
	MenuStateMachine		m_stateMachine;
	bool 					m_debug;

	// Level state
	int						m_playerInProgess;

	///////////////////////////////////////////////////////////////////////////////
	// MonoBehaviour Implementation
	///////////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	void Start () 
	{
		m_stateMachine = GetComponent<MenuStateMachine>();   		

		m_stateMachine.SetDelegateOnEnterState(OnEnterState);
		m_stateMachine.SetDelegateOnExitState(OnExitState);
		m_stateMachine.SetDelegateUpdateState(OnUpdateState);

		// With no active players the scene runs in debug mode: four controllers are assigned,
		// empty names are filled from a fixed list, and every slot is treated as active.
		if (SystemPlayers.GetActivePlayers() == 0)
		{
			m_debug = true;
			SystemPlayers.Get.UnassignAll();
			SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
			SystemPlayers.Get.AssignPlayer(1, eController.Controller1);
			SystemPlayers.Get.AssignPlayer(2, eController.Controller2);
			SystemPlayers.Get.AssignPlayer(3, eController.Controller3);

            for(int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
				PlayerData data = SystemPlayers.GetPlayer(i);

				if (data.Name.Length == 0)
				{
					string[] names = {
						"ZED", "KIP", "MOX", "TUL"};

					data.SetName(names[i]);
				}
			}
		}

        for(int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
			if (SystemPlayers.GetPlayer(i).IsActive || m_debug)
			{
				m_playerMenues[i].Initialise(gameObject, i, m_debug);
			}
			
			// All menus start hidden, and IntroDone shows the active ones.
			m_playerMenues[i].gameObject.SetActive(false);
		}
	}
	// Update is called once per frame
	void Update () 
	{
	}

	///////////////////////////////////////////////////////////////////////////////
	// Methods
	///////////////////////////////////////////////////////////////////////////////
	void OnEnterState(int oldStateId, string oldState)
	{
		switch(m_stateMachine.GetStateName())
		{
		case "IntroDone":
			for(int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
			{
				if (SystemPlayers.GetPlayer(i).IsActive || m_debug)
				{
					m_playerMenues[i].gameObject.SetActive(true);
				}
			}
			// Debug shortcut that gives every menu 10 Vitae and jumps straight to LevelDone.
			if (m_debugSkipToUpgrade)
			{
				for(int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
				{
					m_playerMenues[i].AddVitae(10.0f);
				}
				m_stateMachine.SetState("LevelDone");
			}
			break;

		case "Level":
			{

				// The level sequence starts at slot 0. If that slot is inactive, OnUpdateState
				// skips ahead and starts the next active slot.
				m_playerInProgess = 0;
				if (SystemPlayers.GetPlayer(m_playerInProgess).IsActive || m_debug)
				{
					m_playerMenues[m_playerInProgess].SetState("NameFlash");
				}
			}
			break;
		case "UpgradeIntro":
			foreach(MenuLevelResultsPlayer _player in m_playerMenues)
			{
				if (!_player.gameObject.activeInHierarchy)
				{
					continue;
				}
				
				_player.SetState("UpgradeIntro");
			}		
			break;
		case "Upgrade":
			// Coming back from Ready does not reset the player menus, so a player who un-readies
			// keeps their place.
			if (oldState != "Ready")
			{
				foreach(MenuLevelResultsPlayer _player in m_playerMenues)
				{
					if (!_player.gameObject.activeInHierarchy)
					{
						continue;
					}
					
					_player.SetState("Upgrade");
				}
			}
			break;
		case "Finished":
			Application.LoadLevel("SceneGame");
			break;
		default:
			break;
		}
	}
	void OnExitState(int oldStateId, string oldState)
	{
	}
	void OnUpdateState(int stateID, string state)
	{
		switch (state)
		{
		case "Level":
			bool started = false;
			// Because && binds tighter than ||, a slot is skipped if it is inactive outside debug
			// mode, or if its menu has already reached LevelDone.
			while(m_playerInProgess < Constants.MAX_PLAYERS && (SystemPlayers.GetPlayer(m_playerInProgess).IsActive == false && m_debug == false || m_playerMenues[m_playerInProgess].GetStateName() == "LevelDone"))
			{
				m_playerInProgess++;
				started = true;
			}
			if (m_playerInProgess < Constants.MAX_PLAYERS)
			{
				// NameFlash is sent only when the index moved this frame, so a player already in
				// progress is not restarted.
				if (started == true)
				{
					m_playerMenues[m_playerInProgess].SetState("NameFlash");
				}
			}
			else
			{
				// Once the index passes the last slot, the whole screen moves on.
				m_stateMachine.SetState("LevelDone");
			}
			break;

		case "Upgrade":
			if (GetAllReady())
			{
				m_stateMachine.SetState("Ready");
			}
			break;
		case "Ready":
			if (!GetAllReady())
			{
				m_stateMachine.SetState("Upgrade");
			}
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// True when every active menu is in Ready, and also true when no menu is active.
	/// </summary>
	bool GetAllReady()
	{
		bool allReady = true;
		foreach(MenuLevelResultsPlayer _player in m_playerMenues)
		{
			if (!_player.gameObject.activeInHierarchy)
			{
				continue;
			}
			
			if (_player.GetStateName() != "Ready")
			{
				allReady = false;
				break;
			}
		}

		return allReady;
	}

	void MsgOnAddLevel()
	{
		// Levels come from every active menu, including ones still in the Level state, with 1 used
		// when a menu has no player data. They are capped at 10 before the spread is taken.
		float maxLevel = 0.0f;
		float minLevel = 99.0f;
		foreach(MenuLevelResultsPlayer _player in m_playerMenues)
		{
			if (!_player.gameObject.activeInHierarchy)
			{
				continue;
			}

			float curLevel = _player.GetPlayerData() != null ? _player.GetPlayerData().Level : 1.0f;
			if (curLevel > maxLevel)
			{
				maxLevel = curLevel;
			}
			if (curLevel < minLevel)
			{
				minLevel = curLevel;
			}
		}
		maxLevel = Mathf.Min(10.0f, maxLevel);
		minLevel = Mathf.Min(10.0f, minLevel);

		float difference = maxLevel - minLevel;

		// The level spread scales the rubber-band strength: a spread of 9 applies the full
		// VitaeRubberBandedRatio and a spread of 0 applies none.
		float curveRatio = SystemBalance.VitaeRubberBandedRatio * (difference / 9.0f);

		float ratioTotal = 0.0f;
		float totalCount = 0.0f;
		foreach(MenuLevelResultsPlayer _player in m_playerMenues)
		{
			if (!_player.gameObject.activeInHierarchy)
			{
				continue;
			}

			// Only menus that have left the Level state receive Vitae and count toward the total.
			if (_player.GetStateName() != "Level")
			{
				float curLevel = Mathf.Min(10.0f, _player.GetPlayerData() != null ? _player.GetPlayerData().Level : 1.0f);

				float ratio = (difference > 0.0f ? (curLevel - minLevel) / difference : 1.0f);

				// This simplifies to 1 - curveRatio * ratio, so the lowest level gets weight 1 and
				// the highest gets 1 - curveRatio.
				float newRatio = 1.0f - curveRatio + curveRatio * (1.0f - ratio);

				ratioTotal += newRatio;
				totalCount += 1.0f;
			}

		}

		foreach(MenuLevelResultsPlayer _player in m_playerMenues)
		{
			if (!_player.gameObject.activeInHierarchy)
			{
				continue;
			}


			if (_player.GetStateName() != "Level")
			{
				float curLevel = Mathf.Min(10.0f, _player.GetPlayerData() != null ? _player.GetPlayerData().Level : 1.0f);

				float ratio = (difference > 0.0f ? (curLevel - minLevel) / difference : 1.0f);

				float newRatio = 1.0f - curveRatio + curveRatio * (1.0f - ratio);

				// Weights are normalised to average 1 over the receiving menus. Example with a
				// ratio of 0.5 and levels 1 and 10: curveRatio is 0.5, the weights are 1.0 and
				// 0.5, the total is 1.5 and the count is 2. That gives 1.33 and 0.67 times
				// VitaePerLevel.
				newRatio = (newRatio / ratioTotal) * totalCount;
				_player.AddVitae(newRatio * SystemBalance.VitaePerLevel);
			}
		}
	}
}

/*
 * Runs one game level from map building to exit. While the state is BUILDING_MAP, FixedUpdate
 * steps the map generator. Its two callbacks switch the state to PLAYING and start the level start
 * coroutine, which places the hero and ghosts in the root room. Each frame, Update makes the most
 * recently touched room the current room. That moves the camera, and a room's first visit fills it
 * with content paced by the shared m_roomsSince* counters. The class also tracks spawned monsters,
 * hands the hero role to a killer through the ascend coroutine, and rebuilds the door guidance
 * arrows. Reaching the stairs switches to EXITINGLEVEL, which loads the results scene after
 * EXIT_TIME.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SystemLevel : Singleton<SystemLevel>
{
	/// <summary>
	/// Inspector-set prefabs and tuning for the guidance arrows that UpdateDoorArrows places at the
	/// current room's doors, plus the thresholds that decide whether a helping hand arrow is shown.
	/// </summary>
	[System.Serializable]
	public class ArrowData
	{
		public GameObject m_prefabGoArrow;
		public GameObject m_prefabGoArrowStairs;
		public GameObject m_prefabGoArrowPowerups;
		public GameObject m_prefabGoArrowPortal;
		public GameObject m_prefabGoArrowHelpingHand;

		/// <summary>
		/// Seconds that m_goArrowTimer counts down before arrows are rebuilt: the new room delay is
		/// set on a first visit, the old room delay when re-entering a room while no countdown is
		/// running, and the unlock delay is reapplied every frame while doors are locked or the
		/// room holds powerups.
		/// </summary>
		public float m_goArrowDelayNewRoom = 0.1f;
		public float m_goArrowDelayOldRoom = 0.5f;
		public float m_goArrowDelayUnlock = 0.1f;

		/// <summary>
		/// Helping hand needs hero favour of at least this amount, hero level no higher than
		/// m_helpingHandMaxLevel, and some player at or above m_helpingHandEnemyMinLevel. For
		/// example: favour 25, hero level 2 and another player at level 6 passes all three checks.
		/// </summary>
		public float m_helpingHandFavourRequired = 20f;
		public float m_helpingHandMaxLevel = 3f;
		public float m_helpingHandEnemyMinLevel = 5f;
	}

	/// <summary>
	/// States move forward in order: BUILDING_MAP until the map generator reports completion,
	/// PLAYING until stairs are reached, then EXITINGLEVEL until the scene is left. SetState resets
	/// m_stateTime each time.
	/// </summary>
	private enum eGameState
	{
		BUILDING_MAP,
		PLAYING,
		EXITINGLEVEL,
	}

	[SerializeField]
	private AnimationCurve m_knockbackCurve;
	[SerializeField]
	private bool m_startWith4Heroes;
	[SerializeField]
	private AnimationClip m_spawnAnimation;
	[SerializeField]
	private GameObject m_prefabHero;
	[SerializeField]
	private GameObject m_prefabGhost;
	[SerializeField]
	private GameObject m_prefabPropSpawner;
	[SerializeField]
	private SpawnGroup m_prefabTraps;
	[SerializeField]
	private SpawnGroup m_prefabLocks;
	[SerializeField]
	private SpawnGroup m_prefabPropsSmall;
	[SerializeField]
	private SpawnGroup m_prefabPropsLarge;
	[SerializeField]
	private SpawnGroup m_prefabPropsFeature;
	[SerializeField]
	private SpawnGroup m_prefabStatues;
	[SerializeField]
	private GameObject m_prefabGodStatue;
	[SerializeField]
	private GameObject m_prefabSignTips;
	[SerializeField]
	private SpawnGroup[] m_prefabPickupsBalanced;
	[SerializeField]
	private GameObject m_flickerEffect;
	[SerializeField]
	private GameObject m_prefabTextEffectPickup;
	[SerializeField]
	private GameObject m_prefabEffectLowHealth;
	[SerializeField]
	private LevelTitle m_prefabLevelTitle;

	public GameObject m_testSpecialAttack;

	/// <summary>
	/// m_stateTime holds seconds since the last SetState. Update adds to it after its state logic,
	/// so the exit check compares against time already spent in EXITINGLEVEL.
	/// </summary>
	private eGameState m_state;
	private float m_stateTime;
	private CameraMain m_camera;
	private Camera m_cameraGUI;
	private EffectFlicker m_flicker;
	private GUIGame m_gui;
	private PlayerData m_heroPlayerData;
	/// <summary>
	/// Kept equal to m_monstersSpawned.Count by the spawn and despawn handlers. DebugOpenDoors is
	/// the one place that sets it directly.
	/// </summary>
	private int m_enemiesAlive;
	/// <summary>
	/// Each counter counts rooms given content since that content type last appeared.
	/// SpawnRoomContent compares it with the matching SystemBalance gap, resets it to zero on a
	/// successful spawn and increments it after every room.
	/// </summary>
	private int m_roomsSinceEnemies;
	private int m_roomsSinceBoss;
	private int m_roomsSinceTraps;
	private int m_roomsSinceLocks;
	private int m_roomsSinceStatues;
	private int m_roomsSinceGodStatues;
	private int m_roomsSincePickups;
	/// <summary>
	/// Rooms visited so far. GetNumUnvisitedRooms subtracts it from the map's room count.
	/// </summary>
	private int m_numSeenRooms;
	/// <summary>
	/// Set once a god statue spawns on this floor. It blocks the early god statue placed near the
	/// end of the floor.
	/// </summary>
	private bool m_floorHasGodStatue;
	private GameObject m_dynamicObjectFolder;
	/// <summary>
	/// Timer and index for showing one arrow at a time when several arrows share a door position.
	/// </summary>
	private float m_goArrowCycleTimer;
	private int m_goArrowCycleId;
	private Room m_currentRoom;
	/// <summary>
	/// Countdown in seconds. While it runs, arrows are cleared, and when it crosses zero the arrow
	/// set is rebuilt once.
	/// </summary>
	private float m_goArrowTimer;
	/// <summary>
	/// Discovery flags set on first visits. They decide which long-range arrows (stairs, powerups,
	/// portal) are offered.
	/// </summary>
	private bool m_foundStairs;
	private bool m_foundPowerups;
	private bool m_foundPortal;
	private bool m_debugGuiEnabled;
	private int m_debugWeaponId;
	private int m_debugComboId;
	private int m_debugMonsterId;
	private int m_debugPowerupId;
	/// <summary>
	/// Ring buffer of 240 delta times that the debug GUI uses for its average and slowest FPS
	/// figures, with m_frameIndex as the write position.
	/// </summary>
	private float[] m_frames;
	private int m_frameIndex;

	[SerializeField]
	private MapGenerator m_mapGenerator = new MapGenerator();
	[SerializeField]
	private BossEncounter m_bossEncounter = new BossEncounter();
	[SerializeField]
	private GhostPickupManager m_ghostPickupManager = new GhostPickupManager();
	[SerializeField]
	private HeroAscendData m_heroAscendData = new HeroAscendData();
	[SerializeField]
	private MonsterDeathData m_monsterDeathData = new MonsterDeathData();
	[SerializeField]
	private Color m_backgroundColor = Color.white;
	[SerializeField]
	private float m_roomFadeInTime = 1f;
	[SerializeField]
	private float m_floorFadeOutTime = 1f;
	[SerializeField]
	private float m_floorFadeOutAlpha = 0.5f;
	[SerializeField]
	private float m_wallFadeOutTime = 1f;
	[SerializeField]
	private ArrowData m_arrowData = new ArrowData();

	private List<GameObject> m_monstersSpawned = new List<GameObject>();
	/// <summary>
	/// Running average of enemy spawners per room. When it falls below
	/// SystemBalance.EnemiesPerRoomAverage, enemy spawning is forced at the maximum count.
	/// </summary>
	private RunningAverage m_averageSpawners = new RunningAverage();
	/// <summary>
	/// m_goArrows holds arrows shown steadily. m_goArrowCycling holds arrows that share a position
	/// and take turns being active. An arrow is in only one list after a rebuild.
	/// </summary>
	private List<GameObject> m_goArrows = new List<GameObject>();
	private List<GameObject> m_goArrowCycling = new List<GameObject>();
	/// <summary>
	/// Maps each room the hero has touched to the Time.timeSinceLevelLoad of that touch. Update
	/// picks the room with the latest value as the driving room.
	/// </summary>
	private Dictionary<Room, float> m_roomsInDictionary = new Dictionary<Room, float>();

	/// <summary>
	/// Seconds spent in EXITINGLEVEL before the next scene is loaded.
	/// </summary>
	private static readonly float EXIT_TIME = 1f;
	/// <summary>
	/// Seconds each overlapping arrow stays visible before the next one in m_goArrowCycling is
	/// shown.
	/// </summary>
	private static readonly float GO_ARROW_CYCLE_TIME = 0.75f;

//	//----------------------------------------------------
//	// STATIC PUBLIC METHODS
	//----------------------------------------------------
	public static AnimationClip SpawnAnimation
	{ 
		get
		{
			return Singleton<SystemLevel>.Instance.m_spawnAnimation;
		}
	}
	public static GameObject PrefabPropSpawner
	{
		get
		{
			return Singleton<SystemLevel>.Instance.m_prefabPropSpawner;
		}
	}
	public static SpawnGroup PrefabTraps
	{
		get
		{
			return Singleton<SystemLevel>.Instance.m_prefabTraps;
		}
	}
	public static GameObject PrefabTextEffectPickup
	{
		get
		{
			return Singleton<SystemLevel>.Instance.m_prefabTextEffectPickup;
		}
	}
	public static GameObject PrefabEffectLowHealth
	{
		get
		{
			return Singleton<SystemLevel>.Instance.m_prefabEffectLowHealth;
		}
	}
	public static float GhostSpawnDelay
	{
		get
		{
			return Singleton<SystemLevel>.Instance.m_monsterDeathData.GhostSpawnDelay;
		}
	}
	public static MapGenerator MapGenerator
	{ 
		get
		{
			return Singleton<SystemLevel>.Instance.m_mapGenerator;
		}
	}
	/// <summary>
	/// These Get accessors read m_instance directly and return a fallback (null, zero, white or 1)
	/// when no level instance exists, so they can be called while no level is loaded.
	/// </summary>
	public static CameraMain GetCamera()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? null : Singleton<SystemLevel>.m_instance.m_camera;
	}
	public static Camera GetCameraGUI()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? null : Singleton<SystemLevel>.m_instance.m_cameraGUI;
	}
	public static PlayerData GetHeroPlayerData()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? null : Singleton<SystemLevel>.m_instance.m_heroPlayerData;
	}
	public static int GetEnemiesAlive()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? 0 : Singleton<SystemLevel>.m_instance.m_enemiesAlive;
    }
	/// <summary>
	/// Returns the live list, not a copy. Adding or removing through it bypasses the m_enemiesAlive
	/// update done by OnMonsterSpawned and OnMonsterDespawned.
	/// </summary>
	public List<GameObject> GetMonstersSpawned()
	{
		return m_monstersSpawned;
	}
	/// <summary>
	/// For example, a map of 15 rooms with 12 seen gives 3. Any value below 4 lets SpawnRoomContent
	/// place the early god statue.
	/// </summary>
	public int GetNumUnvisitedRooms()
	{
		return m_mapGenerator.GetNumRooms() - m_numSeenRooms;
	}
	public static Transform GetDynamicObjectFolder()
	{
		return Singleton<SystemLevel>.Instance.m_dynamicObjectFolder.transform;
	}
    /// <summary>
    /// The argument must be a GameObject. The as-cast yields null for any other Object type, and
    /// reading transform on it then throws.
    /// </summary>
    public static void AddToDynamicObjectFolder(Object gameObject)
    {
        (gameObject as GameObject).transform.parent = Singleton<SystemLevel>.Instance.m_dynamicObjectFolder.transform;
    }
	public static AnimationCurve GetKnockbackCurve()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? null : Singleton<SystemLevel>.m_instance.m_knockbackCurve;
	}
	public static Color GetBackgroundColor()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? Color.white : Singleton<SystemLevel>.m_instance.m_backgroundColor;
	}
	public static float GetRoomFadeInTime()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? 1f : Singleton<SystemLevel>.m_instance.m_roomFadeInTime;
	}
	public static float GetFloorFadeOutTime()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? 1f : Singleton<SystemLevel>.m_instance.m_floorFadeOutTime;
	}
	public static float GetFloorFadeOutAlpha()
	{
		// The fallback here is 1, which differs from the serialized default of 0.5.
		return (Singleton<SystemLevel>.m_instance == null) ? 1f : Singleton<SystemLevel>.m_instance.m_floorFadeOutAlpha;
	}
	public static float GetWallFadeOutTime()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? 1f : Singleton<SystemLevel>.m_instance.m_wallFadeOutTime;
	}
	public static GUIGame GetGUI()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? null : Singleton<SystemLevel>.m_instance.m_gui;
	}
	public static GameObject GetPrefabHero()
	{
		return (Singleton<SystemLevel>.m_instance == null) ? null : Singleton<SystemLevel>.m_instance.m_prefabHero;
	}
	public static void StartGameOverSequence()
	{
		Singleton<SystemLevel>.Instance.StartCoroutine(Singleton<SystemLevel>.Instance.GameOverSequence());
	}
    /// <summary>
    /// Reports unlocked when there is no instance or no current room yet, for example during map
    /// building.
    /// </summary>
    public static bool GetDoorsLocked()
    {
        if (Singleton<SystemLevel>.HasInstance() && Singleton<SystemLevel>.m_instance.m_currentRoom != null)
        {
            return Singleton<SystemLevel>.m_instance.m_currentRoom.GetDoorsLocked();
        }
        return false;
    }
	public static Room GetCurrentRoom()
	{
		return Singleton<SystemLevel>.Instance.m_currentRoom;
	}
	/// <summary>
	/// Only direct children of the current room's transform count. Objects nested deeper, or
	/// parented under the dynamic object folder, return false.
	/// </summary>
	public static bool GetInCurrentRoom(Transform transform)
	{
		if (Singleton<SystemLevel>.Instance.m_currentRoom == null || transform == null)
			return false;

		return (transform.parent == Singleton<SystemLevel>.Instance.m_currentRoom.transform);
	}
	public static bool GetInCurrentRoom(Vector2 position)
	{
		if (Singleton<SystemLevel>.Instance.m_currentRoom == null)
			return false;

		return (Singleton<SystemLevel>.Instance.m_currentRoom.IsPointInRoom(position));
	}
    /// <summary>
    /// True only when the given room is the current room and IsFullyInRoom also holds for it. The
    /// room argument must not be null, because it is dereferenced whenever the first test passes.
    /// </summary>
    public static bool IsCurrentRoom(Room room)
    {
        return Singleton<SystemLevel>.Instance.m_currentRoom == room && room.IsFullyInRoom();
    }
	public static bool GetBossEncounterActive()
	{
		return Singleton<SystemLevel>.Instance.m_bossEncounter.GetActive();
	}
	public bool GetBossEncounterAttempted()
	{
		return m_bossEncounter.GetEncounterAttempted();
	}
	public static SpawnGroup GetWeaponsGroup()
	{
		return Singleton<SystemLevel>.Instance.m_mapGenerator.GetPowerupRoomData().GetWeaponsGroup();
	}
	public static SpawnGroup GetArtifactsGroup()
	{
		return Singleton<SystemLevel>.Instance.m_mapGenerator.GetPowerupRoomData().GetArtifactsGroup();
	}
	public static SpawnGroup GetPotionsGroup()
	{
		return Singleton<SystemLevel>.Instance.m_mapGenerator.GetPowerupRoomData().GetPotionsGroup();
	}
	public static SpawnGroup GetSpellsGroup()
	{
		return Singleton<SystemLevel>.Instance.m_mapGenerator.GetPowerupRoomData().GetSpellsGroup();
	}

//	//----------------------------------------------------
//	// MONOBEHAVIOURS
	//----------------------------------------------------
	private void Awake()
	{
		// Registered in Awake so that other components can reach Instance from their own Start,
		// which runs after every Awake in the scene.
		SetSingleton();
	}

	private void Start()
	{
		// Taken here so the player binding loop below can recognise the hero. It is chosen again
		// in CoroutineLevelStartSequence once the players are set up.
		m_heroPlayerData = SystemPlayers.GetHeroPlayerData();

		SetState(eGameState.BUILDING_MAP);
		m_enemiesAlive = 0;
		// The int cast drops any fraction, so a target of 2.7 seeds the average at 2. That sits
		// below the target, and the first eligible room then gets the maximum enemy count.
		m_averageSpawners.SetAverage((int)SystemBalance.EnemiesPerRoomAverage);
		// Seeding each counter with a random gap varies how many rooms pass before the first
		// enemies, traps, locks and pickups appear. Statues start from the minimum gap instead.
		m_roomsSinceEnemies = Mathf.RoundToInt(SystemBalance.RoomsBetweenEnemies.GetRandom());
		m_roomsSinceGodStatues = Mathf.RoundToInt(SystemBalance.RoomsBetweenGodStatues.GetRandom());
		m_roomsSinceTraps = Mathf.RoundToInt(SystemBalance.RoomsBetweenTraps.GetRandom());
		m_roomsSinceStatues = Mathf.RoundToInt(SystemBalance.RoomsBetweenStatues.Min);
		m_roomsSinceLocks = Mathf.RoundToInt(SystemBalance.RoomsBetweenLocks.GetRandom());
		m_roomsSincePickups = Mathf.RoundToInt(SystemBalance.RoomsBetweenPickups.GetRandom());
		m_numSeenRooms = 0;
		m_camera = null;
		m_cameraGUI = null;

		// In attract mode, the large values put enemies and traps past their gaps straight away,
		// while god statues start their gap from zero.
		if (SystemMenu.GetAttractMode())
		{
			m_roomsSinceEnemies = 1000;
			m_roomsSinceTraps = 1000;
			m_roomsSinceGodStatues = 0;
		}

		m_dynamicObjectFolder = new GameObject("DynamicObjects");

		// CAMERA
		GameObject cameraObj = GameObject.Find("CameraMain");
		m_camera = cameraObj.GetComponent<CameraMain>();
        GameObject cameraObjGUI = GameObject.Find("CameraGUI");
		// Legacy shortcut property for the Camera component on that object.
		m_cameraGUI = cameraObjGUI.camera;

		// PLAYERS
		GameObject[] players = GameObject.FindGameObjectsWithTag( "Player" );
		// Binds scene objects tagged Player to PlayerData slots, up to the maximum player count.
		// The hero object gets the hero data. Each other object gets the first slot from index 1
		// upward that has no GameObject and is not the hero data. An enabled Bot component marks
		// that data as a bot.
		for ( int i = 0; i < players.Length && i < SystemPlayers.GetMaxPlayers(); i++ )
		{
			PlayerData plrData = null;
			Player plrComponent = players[i].GetComponent<Player>();
			if ( plrComponent.GetIsHero() )
			{
				plrData = m_heroPlayerData;
				if ( plrComponent.GetComponent<Bot>() && plrComponent.GetComponent<Bot>().enabled )
				{
					plrData.DebugSetBot();
				}
			}
			else
			{
				for ( int j = 1; j < SystemPlayers.GetMaxPlayers(); j++ )
				{
					if ( SystemPlayers.GetPlayer( j ).GameObject == null && SystemPlayers.GetPlayer( j ) != m_heroPlayerData )
					{
						plrData = SystemPlayers.GetPlayer( j );
						if ( plrComponent.GetComponent<Bot>() && plrComponent.GetComponent<Bot>().enabled )
						{
							plrData.DebugSetBot();
						}
						break;
					}
				}
			}

			// When no free slot is found, the object is left without player data.
			if ( plrData != null )
			{
				plrComponent.InitAsPlayer( plrData );
			}
		}

		// Create map
		m_mapGenerator.Start(OnMapBuildingComplete, OnFirstRoomComplete);

		m_flicker = (ExtentionsMethodsPool.Spawn(m_flickerEffect) as GameObject).GetComponent<EffectFlicker>();

		for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
		{
			PlayerData plrData = SystemPlayers.GetPlayer( i );
			// Unnamed players get a default name by slot index. The table has four entries, so a
			// slot index of 4 or more would throw here.
			if ( plrData.Name.Length == 0 )
			{
				string[] names = { "KAI", "LOU", "MAX", "NED" };
				plrData.SetName( names[i] );
			}
		}

		GameObject guiGameObj = GameObject.Find( "GUIGame" );
		if ( guiGameObj != null )
		{
			m_gui = guiGameObj.GetComponent<GUIGame>();
		}

		// Undone in OnDestroy so that the player system does not call back into a destroyed level.
		Singleton<SystemPlayers>.Get.RegisterCallbacks( OnPlayerAssigned, OnPlayerUnassigned, OnPlayerReassigned );

		m_ghostPickupManager.Initialise(gameObject);

		// OnDestroy removes these items by their label text, so a label changed here must also be
		// changed there.
		SystemDebug.AddDebugItem( "A-System", "Toggle Debug Gui", DebugToggleGuiEnabled );
		SystemDebug.AddDebugItem( "I-Player", "Print Player Modifiers", DebugPrintModifiers);
		SystemDebug.AddDebugItem( "I-Player", "Print Stats", DebugPrintStats );
		SystemDebug.AddDebugItem( "J-Room", "Open Doors", DebugOpenDoors );
		SystemDebug.AddDebugItem( "J-Room", "Win Game", DebugEndGameWin );
		SystemDebug.AddDebugItem( "J-Room", "Lose Game", DebugEndGameLose );
		SystemDebug.AddDebugItem( "J-Room", "Reload Level", DebugReloadLevel );
		SystemDebug.AddDebugItem( "J-Room", "Go To Store", DebugTeleportToStore );
		SystemDebug.AddDebugItem( "J-Room", "Go To Boss", DebugSkipToBoss );
        SystemDebug.AddDebugItem("J-Room", "Go To Portal", DebugTeleportToPortal);
        SystemDebug.AddDebugItem( "H-Boss", "Skip to Last Boss Attempt", DebugSkipToLastBossAttempt );
	}

	private void OnDestroy()
	{
		// During application shutdown, the other systems may already be gone, so cleanup is
		// skipped entirely.
		if (SystemMain.GetShutdownInProgress())
			return;

		// HasInstance guards against the pool and player singletons having been destroyed before
		// this object.
		if ( Singleton<SystemPool>.HasInstance() )
		{
			SystemPool.OnGameLevelDeload();
		}

		if ( Singleton<SystemPlayers>.HasInstance() )
		{
			Singleton<SystemPlayers>.Get.UnregisterCallbacks();
		}

		SystemDebug.RemoveDebugItem( "Print Player Modifiers" );
		SystemDebug.RemoveDebugItem( "Print Stats" );
		SystemDebug.RemoveDebugItem( "Open Doors" );
		SystemDebug.RemoveDebugItem( "Toggle Debug Gui" );
		SystemDebug.RemoveDebugItem( "Win Game" );
		SystemDebug.RemoveDebugItem( "Lose Game" );
		SystemDebug.RemoveDebugItem( "Reload Level" );
		SystemDebug.RemoveDebugItem( "Go To Boss" );
        SystemDebug.RemoveDebugItem("Go To Portal");
		SystemDebug.RemoveDebugItem( "Go To Store" );
		SystemDebug.RemoveDebugItem( "Skip to Last Boss Attempt" );
	}

	private void OnApplicationFocus( bool hasFocus )
	{
		// Pauses only while playing, outside the editor and in full screen mode. It passes -1, the
		// same player value the keyboard pause path uses.
		if ( m_state == eGameState.PLAYING && !Application.isEditor && Screen.fullScreen )
		{
			// Focus must have been lost, so pause
			ShowPauseMenuIfPossible( -1 );
		}
	}

	private void Update()
	{
		// Every touched room has its player flag cleared, and the one touched most recently gets
		// it back. For example, with room A touched at 10.2s and room B at 10.5s, B drives the
		// camera and becomes current. A touch recorded at exactly 0 can never win, because
		// drivingTime starts at 0 and the comparison is strict.
		if ( m_state == eGameState.PLAYING )
		{
			// Find the defining room
			Room drivingRoom = null;
			float drivingTime = 0;
			foreach ( KeyValuePair< Room, float > pair in m_roomsInDictionary )
			{
				if ( pair.Key != null )
				{
					pair.Key.SetPlayerInRoom( false );
					if ( pair.Value > drivingTime )
					{
						drivingTime = pair.Value;
						drivingRoom = pair.Key;
					}
				}
			}

			if ( drivingRoom != null )
			{
				drivingRoom.SetPlayerInRoom( true );
				m_camera.SetTargetPosition(drivingRoom.transform.position + (Vector3)drivingRoom.m_cameraNode);
				m_camera.SetTargetZoomToFit(drivingRoom.transform.position, drivingRoom.GetRoomBounds(), false);
				// Entry handling runs only when the driving room changes, not on every frame spent
				// in the room.
				if (m_currentRoom != drivingRoom)
				{
					OnEnteredRoom(drivingRoom);
				}
			}

			UpdateDoorArrows();

			bool paused = false;

			// Player pause check
			for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
			{
				if ( SystemInput.InputDown( eInput.Start, i ) )
				{
					paused = ShowPauseMenuIfPossible( i );
					break;
				}
			}

			// Key Pause Check
			if ( !paused && SystemInput.GetShouldPause() )
			{
				paused = ShowPauseMenuIfPossible( -1 );
			}
		}
		else if ( m_state == eGameState.EXITINGLEVEL )
		{
			// After EXIT_TIME, attract mode simply ends. A normal run first notifies the players
			// that the level is complete and then loads the results scene.
			if ( m_stateTime > EXIT_TIME )
			{
				if ( SystemMenu.GetAttractMode() )
				{
					SystemMenu.EndAttractMode();
				}
				else
				{
                    Singleton<SystemPlayers>.Instance.OnLevelComplete();
					Application.LoadLevel( "SceneMenuLevelResults" );
				}
			}
		}

		// These run in every state, including map building and exiting.
		m_stateTime += Time.deltaTime;
		m_monsterDeathData.Update();
		m_ghostPickupManager.Update();

		UpdateDebugKeys();
	}

	private void FixedUpdate()
	{
		// The map is built in steps on the fixed timestep, and only while in BUILDING_MAP.
		if (m_state == eGameState.BUILDING_MAP)
		{
			m_mapGenerator.FixedUpdate();
		}
	}

	//----------------------------------------------------
	// EVENT CALLBACK NOTIFICATION METHODS
	//----------------------------------------------------
	public void OnDoorOpened(Room room1, Room room2)
	{
	}

	/// <summary>
	/// Only records the touch time. Update decides each frame which touched room is current.
	/// </summary>
	public void OnHeroTouchedRoom( Room room )
	{
		if ( room == null || m_camera == null )
		{
			// It's likely the hero reached the boss and teleported to this room
			return;
		}

		// A touch before the camera is set up in Start is ignored by the guard above.
		m_roomsInDictionary[ room ] = Time.timeSinceLevelLoad;
	}

	public void OnExitRoom( Room room )
	{
		if ( room == null || m_camera == null )
		{
			// It's likely the hero reached the boss and teleported to this room
			return;
		}

		if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("Exited Room");
	}

	/// <summary>
	/// List.Add allows duplicates, so adding the same object twice counts it twice, and each
	/// OnMonsterDespawned call removes a single occurrence.
	/// </summary>
	public void OnMonsterSpawned( GameObject monster )
	{
		m_monstersSpawned.Add( monster );
		m_enemiesAlive = m_monstersSpawned.Count;
	}

	public void OnMonsterDespawned( GameObject monster )
	{
		m_monstersSpawned.Remove( monster );
		m_enemiesAlive = m_monstersSpawned.Count;
	}

	/// <summary>
	/// There are three outcomes. No PlayerData means the object is only removed from the monster
	/// list. A hero death is passed to the boss encounter while it is active, or otherwise starts
	/// the ascend coroutine with the killer's data as the new hero. A monster death despawns it and
	/// spawns a ghost if its data is still active, or otherwise just unbinds the object.
	/// </summary>
	public void OnPlayerKilled( Player killed, DamageInfo damage )
	{
		PlayerData killedData = killed.GetPlayerData();

		// no player data, likely an ai player
		if ( killedData == null )
		{
			OnMonsterDespawned( killed.gameObject );
			return;
		}
		else if( killedData.IsHero )
		{
			// Hero Death
			if ( m_bossEncounter.GetActive() )
			{
				m_bossEncounter.OnHeroKilled( killed, damage );
			}
			else
			{
				// The coroutine stops at once if the damage source has no PlayerData. Only the
				// part up to its first wait runs before OnPlayerDied below.
				StartCoroutine( CoroutineHeroDeath( killedData, damage.m_source.m_sourcePlayer ) );
			}
			killedData.OnPlayerDied();
		}
		else
		{
			// Monster Death
			killedData.OnPlayerDied();

			if ( killedData.IsActive )
			{
				OnMonsterDespawned( killedData.GameObject );
				m_monsterDeathData.OnMonsterDeath( killedData );
				// The ghost spawns at the dying monster's position, because its object is passed
				// in.
				SpawnGhost( killedData, killedData.GameObject );
			}
			else
			{
				if ( killedData.GameObject != null )
				{
					// An inactive player's object is detached from its data, so the data no longer
					// points at a dead object.
					killedData.GameObject.GetComponent<Player>().ResetPlayerData();
					killedData.OnGameObjectUnassigned();
				}
			}
		}
	}

	public void OnBossKilled( )
	{
		m_bossEncounter.OnBossKilled();
	}

	public void OnBossDeathComplete()
	{
		m_bossEncounter.OnBossDeathComplete();
	}

	/// <summary>
	/// Starts the hero's stairs animation and the flicker despawn. EXITINGLEVEL then leaves the
	/// scene after EXIT_TIME.
	/// </summary>
	public void OnStairsReached(GameObject stairs, exSpriteAnimClip heroAnim, Vector2 heroOffset)
	{
		m_heroPlayerData.GameObject.GetComponent<Player>().GoDownStairs( stairs, heroAnim, heroOffset );
		m_flicker.PlayDespawnAnim();

		SetState( eGameState.EXITINGLEVEL );
	}

	/// <summary>
	/// Only a dead non-hero player can be respawned. The new monster object is bound to that
	/// player's existing PlayerData, and the current room's doors close. Returns false when nothing
	/// spawns, including when the prefab is null.
	/// </summary>
	public bool SpawnMonster( Player player, Player monsterPrefab, Vector2 position )
	{
		// tries to spawn a prefab, if they are dead
		bool spawned = false;
		PlayerData plrData = player.GetPlayerData();

		if ( (plrData.IsHero == false) && (plrData.IsAlive == false) )
		{
			if ( monsterPrefab == null )
			{
				return false;
			}

			GameObject spawnedMonster = ExtentionsMethodsPool.Spawn( monsterPrefab.gameObject, position, Quaternion.identity ) as GameObject;
			spawned = true;

			Player plrComponent = spawnedMonster.GetComponent<Player>();
			plrComponent.InitAsPlayer( plrData );

			if ( m_currentRoom != null )
			{
				m_currentRoom.CloseDoors();
			}
		}

		return spawned;
	}

	public bool SpawnFodder( Player fromPlayer, Vector2 position )
	{
		// Tries spawning fodder, if the position is in the current room and not a powerup room
		if ( m_currentRoom.IsFullyInRoom() && m_currentRoom.IsPointInRoom( position ) && !m_currentRoom.m_isPowerupRoom && fromPlayer.GetPlayerData().Setup.m_fodder != null )
		{
			GameObject spawnedMonster = ExtentionsMethodsPool.Spawn( fromPlayer.GetPlayerData().Setup.m_fodder, position, Quaternion.identity ) as GameObject;

			Player plrComponent = spawnedMonster.GetComponent<Player>();
			// Fodder is bound as AI to the spawning player's object rather than to a PlayerData
			// slot.
			plrComponent.InitAsAI( fromPlayer.gameObject );

			if ( m_currentRoom != null )
			{
				m_currentRoom.CloseDoors();
			}
		}
		else
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Returns Vector2.zero when there is no current room. Callers cannot tell this apart from a
	/// real point at the origin.
	/// </summary>
	public Vector2 CalcRandomPointInCurrentRoom(float distFromWall)
	{
		if (m_currentRoom == null)
		{
			if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.LogError("current room is null");
			return Vector2.zero;
		}

		return m_currentRoom.CalcRandomPointInRoom(distFromWall);
	}

	public Vector2 GetCurrentRoomCenter()
	{
		if (m_currentRoom == null)
		{
			if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.LogError("current room is null");
			return Vector2.zero;
		}

		// The centre reported is the room position plus its camera node offset, the same point the
		// camera targets.
		return (Vector2)m_currentRoom.transform.position + m_currentRoom.m_cameraNode;
	}

    public void OnEnterPortal(GameObject portal)
	{
        // The boss encounter is started in the current room with the portal that was entered.
        m_bossEncounter.Start(m_currentRoom, portal);
	}

	/// <summary>
	/// Moves level state to the given room directly, without waiting for Update's touch tracking.
	/// In order, it swaps the player flags, runs exit and entry handling, snaps the camera instead
	/// of easing it, resets the flicker, and finally replaces each active non-hero's object with a
	/// fresh ghost. m_currentRoom must already be set, because it is dereferenced before any check.
	/// </summary>
	public void OnTeleportToRoom(Room room)
	{
		if (m_currentRoom == room)
			return;

		bool firstTime = !room.GetSeenRoom();

		m_currentRoom.SetPlayerInRoom(false);
		room.SetPlayerInRoom(true);

		OnExitRoom(m_currentRoom);

		if (firstTime)
		{
			m_numSeenRooms++;
			OnEnteredRoomFirstTime(room);
		}
		OnEnteredRoom(room);

		m_camera.Snap(room.transform.position + (Vector3)room.m_cameraNode);
		m_camera.SetTargetZoomToFit(room.transform.position, room.GetRoomBounds(), true);

		Singleton<SystemLevel>.Get.ClearFlickerFocusPointInstant();
		FlickerReposition();

		// Spawn ghosts for any players who died before the room spawned
		for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
		{
			PlayerData plyrData = SystemPlayers.GetPlayer( i );
			
			if ( plyrData.IsHero == false && plyrData.IsActive)
			{
				if ( plyrData.GameObject != null )
				{
					ExtentionsMethodsPool.Despawn( plyrData.GameObject );
				}

				// No object is passed, and OnEnteredRoom has already made the target the current
				// room, so each ghost appears at a random point in the new room.
				Singleton<SystemLevel>.Get.SpawnGhost( plyrData, null );
			}
		}
	}

	public void FlickerDespawn()
	{
		m_flicker.PlayDespawnAnim();
	}

	public void FlickerReposition()
	{
		m_flicker.Reposition();
	}

	public void FlickerSpawn()
	{
		m_flicker.PlaySpawnAnim();
	}

	public void SetFlickerFocusPoint(Vector2 point)
	{
		m_flicker.SetFocusPoint(point);
	}

	public void ClearFlickerFocusPoint()
	{
		m_flicker.ClearFocusPoint();
	}

	public void ClearFlickerFocusPointInstant()
	{
		m_flicker.ClearFocusPointInstant();
	}

	public void OnPlayerAssigned( int playerId )
	{
		PlayerData plrData = SystemPlayers.GetPlayer( playerId );

		// A player who joins while dead and without an object gets a ghost. With a null object,
		// SpawnGhost places it at a random point in the current room, or failing that at the hero.
		if ( !plrData.IsAlive && ( plrData.GameObject == null ) )
		{
			SpawnGhost( plrData, plrData.GameObject );
		}
	}

	public void OnPlayerUnassigned( int playerId )
	{
	}

	public void OnPlayerReassigned( int playerId, int playerIdNew )
	{
		PlayerData plrData = SystemPlayers.GetPlayer( playerIdNew );

		if ( !plrData.IsAlive && ( plrData.GameObject == null ) )
		{
			SpawnGhost( plrData, plrData.GameObject );
		}
	}

	//----------------------------------------------------
	// PRIVATE METHODS
	//----------------------------------------------------
    private void OnEnteredRoom(Room room)
	{
		if (room.GetSeenRoom() == false)
		{
			OnEnteredRoomFirstTime(room);
		}

		room.OnEntered();
		m_ghostPickupManager.OnEnterRoom( room );

		if (m_goArrowTimer <= 0)
		{
			m_goArrowTimer = m_arrowData.m_goArrowDelayOldRoom;
		}

		m_currentRoom = room;
	}

	/// <summary>
	/// Fills a room once, guarded by m_hasContent. Steps run in order and read flags set by the
	/// earlier ones: placed statues block enemies and traps, a god statue blocks enemies and traps,
	/// traps are required for locks, and enemies block locks. Decorative props are always added,
	/// and the pacing counters then advance.
	/// </summary>
	private void SpawnRoomContent(Room room)
	{
		if (room.m_hasContent)
			return;

		if (room != m_mapGenerator.GetRootRoom() || SystemMenu.GetAttractMode())
		{
			// Near the end of the floor (fewer than 4 unvisited rooms) with no god statue yet, one
			// is placed once its gap has passed. Rooms next to the powerup room are skipped, and a
			// powerup room must exist.
			if (m_floorHasGodStatue == false && GetNumUnvisitedRooms() < 4 && m_roomsSinceGodStatues > SystemBalance.RoomsBetweenGodStatues && !room.HasDoorToPowerupRoom() && m_mapGenerator.GetHasPowerupRoom())
			{
				GameObject godStatue = room.SpawnInRoom(m_prefabGodStatue);
				if (godStatue != null)
				{
					godStatue.SendMessage("MsgSpawnProps", SendMessageOptions.DontRequireReceiver);
					m_floorHasGodStatue = true;
					m_roomsSinceGodStatues = 0;
					room.m_hasGodStatues = true;
					// Picks a new gap for the next god statue.
					SystemBalance.RoomsBetweenGodStatues.Randomise();
				}
			}

			int spawnedStatues = 0;
			// Statues appear only from level 2 on, in rooms not already marked as having enemies,
			// outside powerup rooms and corridors, and never in attract mode. The count is capped
			// by the room's statue limit.
			if (SystemMain.GetLevel() > 1 && room.m_hasEnemies == false && room.m_isPowerupRoom == false && room.m_corridor == false && m_roomsSinceStatues > SystemBalance.RoomsBetweenStatues && !SystemMenu.GetAttractMode())
			{
				int statuesToSpawn = Mathf.Min(room.m_maxStatues, Mathf.RoundToInt(SystemBalance.StatuesPerRoom.GetRandom()));
				spawnedStatues = room.SpawnProps(m_prefabStatues, statuesToSpawn);
				if (spawnedStatues > 0)
				{
					m_roomsSinceStatues = 0;
					SystemBalance.RoomsBetweenStatues.Randomise();
				}
			}

			int spawnedSpawnerCount = 0;

			// Enemies spawn when their gap has passed or when the running average is below target.
			// In the below-target case the count is forced to EnemiesPerRoom.Max. The result, even
			// zero, is added to the average, so a room that spawned none pulls the average down
			// further and makes forced spawning more likely next time.
			if (m_roomsSinceEnemies > SystemBalance.RoomsBetweenEnemies || m_averageSpawners.GetAverage() < SystemBalance.EnemiesPerRoomAverage)
			{
				if (spawnedStatues == 0 && !room.m_hasGodStatues && !room.m_corridor)
				{
					int numSpawners = Mathf.RoundToInt(SystemBalance.EnemiesPerRoom.GetRandom());
					if (m_averageSpawners.GetAverage() < SystemBalance.EnemiesPerRoomAverage)
					{
						numSpawners = Mathf.RoundToInt(SystemBalance.EnemiesPerRoom.Max);
					}
					spawnedSpawnerCount = room.SpawnEnemySpawners(numSpawners);
					if (spawnedSpawnerCount > 0)
					{
						room.m_hasEnemies = true;
						m_roomsSinceEnemies = 0;
						SystemBalance.RoomsBetweenEnemies.Randomise();
					}

					m_averageSpawners.AddValue(spawnedSpawnerCount);
					if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("Avg Enemies per room: " + m_averageSpawners.GetAverage());
				}
			}

			if (room.m_isPowerupRoom == false && !room.m_hasGodStatues && spawnedStatues == 0 && m_roomsSinceTraps > SystemBalance.RoomsBetweenTraps)
			{
				int trapsToSpawn = Mathf.Min(room.m_maxTraps, Mathf.RoundToInt(SystemBalance.TrapsPerRoom.GetRandom()));
				if (spawnedSpawnerCount > 0)
				{
					// With enemies present, traps are limited so that traps plus enemies stay near
					// EnemiesPerRoom.Max. For example: 3 traps rolled, Max 5 and a room enemy
					// limit of 4 gives min(3, min(4, 2)) = 2 traps.
					trapsToSpawn = Mathf.Min(trapsToSpawn, Mathf.Min(room.GetMaxEnemies(), Mathf.RoundToInt(SystemBalance.EnemiesPerRoom.Max - trapsToSpawn)));
				}

				if (trapsToSpawn > 0 && room.SpawnProps(m_prefabTraps, trapsToSpawn) > 0)
				{
					room.m_hasTraps = true;
					m_roomsSinceTraps = 0;
					SystemBalance.RoomsBetweenTraps.Randomise();
				}
			}

			// Locks go only into rooms that got traps but no enemies, that are not powerup rooms
			// and that hold no stairs.
			if (room.m_hasEnemies == false && room.m_hasTraps && room.m_isPowerupRoom == false && !room.HasStairs() && m_roomsSinceLocks > SystemBalance.RoomsBetweenLocks)
			{
				if (room.SpawnProps(m_prefabLocks, Mathf.Min(room.m_maxCrystals, Mathf.RoundToInt(SystemBalance.LocksPerRoom.GetRandom()))) > 0)
				{
					m_roomsSinceLocks = 0;
					SystemBalance.RoomsBetweenLocks.Randomise();
				}
			}

			// Unlike the early check above, this ignores whether the floor already has a god
			// statue and how many rooms remain, so several can appear on one floor once the gap
			// passes.
			if (!room.m_hasGodStatues && m_roomsSinceGodStatues > SystemBalance.RoomsBetweenGodStatues && !room.HasDoorToPowerupRoom() && m_mapGenerator.GetHasPowerupRoom())
			{
				GameObject godStatue = room.SpawnInRoom(m_prefabGodStatue);
				if (godStatue != null)
				{
					godStatue.SendMessage("MsgSpawnProps", SendMessageOptions.DontRequireReceiver);
					m_floorHasGodStatue = true;
					m_roomsSinceGodStatues = 0;
					room.m_hasGodStatues = true;
					SystemBalance.RoomsBetweenGodStatues.Randomise();
				}
			}

			// Pickups need level 2 or higher and a passed gap. SpawnProps runs inside the
			// condition only when the earlier tests pass, because && stops at the first false.
			// SystemBalance.Index selects which pickup set is used.
			if (SystemMain.GetLevel() > 1 && m_roomsSincePickups > SystemBalance.RoomsBetweenPickups && room.SpawnProps(m_prefabPickupsBalanced[SystemBalance.Index], Mathf.RoundToInt(SystemBalance.PickupsPerRoom.GetRandom())) > 0)
			{
				m_roomsSincePickups = 0;
				SystemBalance.RoomsBetweenPickups.Randomise();
			}
		}
		else
		{
			// The root room outside attract mode gets only the tips sign (with the tutorial on)
			// and, from level 2, a god statue whenever the floor has a powerup room, with no gap
			// check, plus the usual pickup check.
			if (m_prefabSignTips != null && SystemMenu.GetTutorialEnabled())
			{
				room.SpawnInRoom(m_prefabSignTips);
			}

			if (SystemMain.GetLevel() > 1)
			{
				if (m_mapGenerator.GetHasPowerupRoom())
				{
					GameObject godStatue = room.SpawnInRoom(m_prefabGodStatue);
					if (godStatue != null)
					{
						godStatue.SendMessage("MsgSpawnProps", SendMessageOptions.DontRequireReceiver);
						m_floorHasGodStatue = true;
						m_roomsSinceGodStatues = 0;
						room.m_hasGodStatues = true;
						SystemBalance.RoomsBetweenGodStatues.Randomise();
					}
				}

				if (m_roomsSincePickups > SystemBalance.RoomsBetweenPickups && room.SpawnProps(m_prefabPickupsBalanced[SystemBalance.Index], Mathf.RoundToInt(SystemBalance.PickupsPerRoom.GetRandom())) > 0)
				{
					m_roomsSincePickups = 0;
					SystemBalance.RoomsBetweenPickups.Randomise();
				}
			}
		}

		// Always spawn these props
		room.SpawnProps(m_prefabPropsFeature, Mathf.RoundToInt(room.m_maxFeatureProps.GetRandom()));
		room.SpawnProps(m_prefabPropsLarge, Mathf.RoundToInt(room.m_maxLargeProps.GetRandom()));
		room.SpawnProps(m_prefabPropsSmall, Mathf.RoundToInt(room.m_maxSmallProps.GetRandom()));

		// Every room advances these counters. Corridors do not advance the enemy, boss and statue
		// counters, so a corridor never brings those spawns closer.
		m_roomsSinceTraps++;
		m_roomsSinceLocks++;
		m_roomsSinceGodStatues++;
		m_roomsSincePickups++;
		room.m_hasContent = true;
		if (!room.m_corridor)
		{
			m_roomsSinceEnemies++;
			m_roomsSinceBoss++;
			m_roomsSinceStatues++;
		}
	}

	/// <summary>
	/// Counts the visit, starts the short new room arrow delay, sets the discovery flags used by
	/// UpdateDoorArrows, lets the room run its own first entry, and then spawns its content in that
	/// order.
	/// </summary>
	private void OnEnteredRoomFirstTime(Room room)
	{
		m_numSeenRooms++;
		m_goArrowTimer = m_arrowData.m_goArrowDelayNewRoom;

		if ( room.HasDoorToPowerupRoom() || room.HasPowerups() )
		{
			m_foundPowerups = true;
		}

		if (room.HasStairs())
		{
			m_foundStairs = true;
		}

		if (room.HasPortal())
		{
			m_foundPortal = true;
		}

		room.OnEnteredFirstTime();

		SpawnRoomContent(room);
	}

    /// <summary>
    /// When online, objects are created through Network.Instantiate in group 0 so that peers also
    /// receive them. Offline they come from the local pool.
    /// </summary>
    private Object HackInstantiate( Object obj, Vector3 pos, Quaternion rotation )
    {
        if ( Utils.IsOnline )
        {
            return Network.Instantiate( obj, pos, rotation, 0 );
        }

        return ExtentionsMethodsPool.Spawn( obj as GameObject, pos, rotation );
    }

	private void OnFirstRoomComplete()
	{
		StartCoroutine(CoroutineLevelStartSequence());
	}

	private void OnMapBuildingComplete()
	{
		SetState(eGameState.PLAYING);
	}

	/// <summary>
	/// True from the moment the map completes, including during EXITINGLEVEL.
	/// </summary>
	public bool GetMapBuildingComplete()
	{
		return ( m_state != eGameState.BUILDING_MAP );
	}

	private void SetState(eGameState state)
	{
		m_stateTime = 0;
		m_state = state;
	}

    /// <summary>
    /// The ghost position falls back through the given object's position, then a random point 0.1
    /// from the current room's walls, then the hero's position, and finally the origin. z is set to
    /// 0 for the 2D play plane. The prefab comes from the player's setup, and the new ghost is
    /// bound to the same PlayerData.
    /// </summary>
    public void SpawnGhost( PlayerData plrData, GameObject plrObject )
    {
        Vector3 playerPosition = Vector3.zero;
        if ( plrObject != null )
        {
            playerPosition = plrObject.transform.position;
        }
        else if ( m_currentRoom != null )
        {
            playerPosition = m_currentRoom.CalcRandomPointInRoom(0.1f);
        }
		else if ( m_heroPlayerData.GameObject != null )
		{
			playerPosition = m_heroPlayerData.GameObject.transform.position;
		}

        GameObject ghostPrefab = m_prefabGhost;
        ghostPrefab = plrData.Setup.m_ghost;

        playerPosition.z = 0;

        GameObject ghostObject = HackInstantiate( ghostPrefab, playerPosition, Quaternion.identity ) as GameObject;
        Player plrComponent = ghostObject.GetComponent<Player>();

        plrComponent.InitAsPlayer( plrData );
    }

	public static GhostPickupManager GetGhostPickupManager()
	{
		// Unlike the other static accessors, this has no null check for a missing instance.
		return Singleton<SystemLevel>.m_instance.m_ghostPickupManager;
	}

	/// <summary>
	/// Hands the hero role to the killer in four timed phases from m_heroAscendData. First a spawn
	/// effect is attached to the killer. Then slow motion starts and the killer becomes invincible
	/// and cannot attack. Then the killer's object is replaced by a hero object bound to the
	/// killer's data, and the old hero becomes a ghost. Finally slow motion and the locks are
	/// lifted. newHeroData.GameObject is read again after each wait, because the object bound to
	/// that data may differ by then.
	/// </summary>
	private IEnumerator CoroutineHeroDeath( PlayerData killedData, PlayerData newHeroData )
	{
		if (killedData == null || newHeroData == null)
		{
			yield break;
		}

		GameObject killer = null;

		GameObject spawnedEffectInstance = null;
		yield return Wait.WaitForTime( this, m_heroAscendData.m_waitTimeEffect );

		killer = newHeroData.GameObject;
		if ( killer != null )
		{
			if ( m_heroAscendData.m_spawnEffect != null )
			{
				// Placed at the killer's 2D position and parented to the killer so it follows the
				// killer until the new hero exists.
				spawnedEffectInstance = ExtentionsMethodsPool.Spawn( m_heroAscendData.m_spawnEffect, (Vector3)(Vector2)killer.transform.position, Quaternion.identity, ( killer ) ? killer.transform : null );
			}
		}
		else
		{
            if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("Killer == null");
		}

		if ( newHeroData != null && newHeroData.Setup.m_ascendEffect != null)
		{
			ExtentionsMethodsPool.Spawn( newHeroData.Setup.m_ascendEffect );
		}

		yield return Wait.WaitForTime(this, m_heroAscendData.m_waitTimeAscend);

		killer = newHeroData.GameObject;

        // Slow motion, invincibility and attack lock all use the key "ascend". The final phase
        // releases them with the same key, so the keys must stay identical.
        SystemTime.SlowMoBegin( "ascend", m_heroAscendData.m_ascendGameSpeed );
		if ( killer != null )
		{
			if ( killer != null )
			{
				killer.GetComponent<Health>().StartInvincibility( "ascend" );
				killer.GetComponent<Player>().AttackOff( "ascend" );
			}
		}
		else
		{
			if (UnityEngine.Debug.isDebugBuild) UnityEngine.Debug.Log("Killer == null #2");
		}

		yield return Wait.WaitForTime(this, m_heroAscendData.m_waitTimeHeroChange);

		killer = newHeroData.GameObject;

		// Create the new hero
		Player killerPlayer = null;
		if (newHeroData != null && killedData != null)
		{
			Vector3 playerPos = Vector3.zero;

			if ( killer != null )
			{
				killerPlayer = killer.GetComponent<Player>();
				// A killer still alive as a monster is taken off the monster list and its monster
				// record is cleared before its object is replaced.
				if ( killerPlayer.GetPlayerData().IsAlive )
				{
					OnMonsterDespawned( killerPlayer.GetPlayerData().GameObject );
					killerPlayer.GetPlayerData().GameData.ClearCurrentMonster();
				}
				playerPos = killer.transform.position;
				// If the killer stood outside the current room, the hero spawn point is
				// recalculated from that position so the new hero starts inside the room.
				if ( m_currentRoom != null && !m_currentRoom.IsPointInRoom( playerPos ) )
				{
					playerPos = m_currentRoom.CalcPlayerSpawnPos( playerPos );
				}
			}
			else if ( m_currentRoom != null )
			{
				// Garuntee the player is in the room
				playerPos = m_currentRoom.CalcPlayerSpawnPos( playerPos );
			}
			
			playerPos.z = 0f;

			// Create the hero object
			GameObject heroGameObject = ExtentionsMethodsPool.Spawn( m_prefabHero, playerPos, Quaternion.identity );
			Player heroPlayer = heroGameObject.GetComponent<Player>();
			heroPlayer.InitAsPlayer(newHeroData);
			if ( killerPlayer != null )
			{
				// Detaches the killer's old object from newHeroData, which the new hero object now
				// owns.
				killerPlayer.ResetPlayerData();
			}

			// Update level stuff
			m_heroPlayerData = newHeroData;

			if ( spawnedEffectInstance != null)
			{
				// The effect moves onto the new hero object. Its own z is kept while x and y are
				// snapped to the hero.
				spawnedEffectInstance.transform.parent = newHeroData.GameObject.transform;
				spawnedEffectInstance.transform.position = ((Vector2)newHeroData.GameObject.transform.position).WithZ( spawnedEffectInstance.transform.position.z );
			}

			if ( killer != null && killer.gameObject != null)
			{
				ExtentionsMethodsPool.Despawn( killer.gameObject );
			}
			
			killer = heroGameObject;

			// Create ghost of killed hero
			GameObject killedObject = killedData.GameObject;
			if ( killedData.GameObject != null )
			{
				killedData.GameObject.GetComponent<Player>().ResetPlayerData();
				killedData.OnGameObjectUnassigned();
			}
			SpawnGhost( killedData, killedObject );

			Singleton<SystemPlayers>.Get.OnHeroChange();
			// The new hero restarts the pacing: the enemy average is reset, enemy and statue gaps
			// restart from zero, and the pickup counter gets a fresh random value.
			m_averageSpawners.SetAverage( (int)SystemBalance.EnemiesPerRoomAverage );
			m_roomsSinceEnemies = 0;
			m_roomsSinceStatues = 0;
			m_roomsSincePickups = Mathf.RoundToInt( SystemBalance.RoomsBetweenPickups.GetRandom() );
		}
		else
		{
			UnityEngine.Debug.LogError("Failed to create new hero, newHeroData == null || killedData == null");
		}

		yield return Wait.WaitForTime(this, m_heroAscendData.m_waitTimeEnd);

		killer = newHeroData.GameObject;

		// End the slow mo
        SystemTime.SlowMoEnd( "ascend" );
		if (killer != null)
		{
			killer.GetComponent<Health>().StopInvincibility("ascend");
			killer.GetComponent<Player>().AttackOn( "ascend" );
		}
	}

	/// <summary>
	/// Places an arrow at the door position, pulled back 10 units against the door's direction
	/// vector and rotated to face along it. Returns null when the door or prefab is missing, and
	/// callers skip null arrows.
	/// </summary>
	private GameObject CreateArrow(DoorData doorData, GameObject prefabArrow)
	{
		if ( doorData != null && prefabArrow != null)
		{
			Vector3 pos = (Vector3)((Vector2)m_currentRoom.transform.position + doorData.m_position + doorData.GetDirectionVector() * -10.0f);
			Quaternion rotation = Utils.GetDirectionRotation(doorData.GetDirectionVector());
			return ExtentionsMethodsPool.Spawn(prefabArrow, pos, rotation);
		}

		return null;
	}

	public bool HasFoundPortal()
	{
		return m_foundPortal;
	}

	public bool HasFoundStairs()
	{
		return m_foundStairs;
	}

	public bool HasFoundPowerups()
	{
		return m_foundPowerups;
	}

	/// <summary>
	/// Arrows are rebuilt once, when m_goArrowTimer crosses zero outside a boss encounter. On every
	/// countdown frame before that, existing arrows are despawned, so they vanish on entering a
	/// room and reappear after the delay. The countdown is held at the unlock delay while doors are
	/// locked or powerups remain, so arrows reappear shortly after the room is cleared.
	/// </summary>
	private void UpdateDoorArrows()
	{
		if (m_currentRoom != null)
		{
			if (m_currentRoom.GetDoorsLocked() || m_currentRoom.HasPowerups())
			{
				m_goArrowTimer = m_arrowData.m_goArrowDelayUnlock;
			}

			if (m_goArrowTimer > 0)
			{
				m_goArrowTimer -= Time.smoothDeltaTime;
				if (m_goArrowTimer <= 0 && !m_bossEncounter.GetActive())
				{
					m_goArrows.Clear();
					m_goArrowCycling.Clear();

					// Portal arrow: hero level 10 or above and no boss attempt made yet.
					if (!GetBossEncounterAttempted() && GetHeroPlayerData().Level >= 10 && m_arrowData.m_prefabGoArrowPortal != null)
					{
						GameObject arrow = CreateArrow( m_currentRoom.GetDoorToPortalRoom(), m_arrowData.m_prefabGoArrowPortal );
						if ( arrow != null )
						{
							m_goArrows.Add( arrow );
						}
					}

					// Stairs arrow: once stairs were found, or at hero level 10 or above after a
					// boss attempt.
					if (m_foundStairs || ( GetHeroPlayerData().Level >= 10 && GetBossEncounterAttempted()))
					{
						if (m_arrowData.m_prefabGoArrowStairs != null)
						{
							GameObject arrow = CreateArrow( m_currentRoom.GetDoorToStairs(), m_arrowData.m_prefabGoArrowStairs );
							if ( arrow != null )
							{
								m_goArrows.Add( arrow );
							}
						}
					}
					
					if ( m_foundPowerups && m_arrowData.m_prefabGoArrowPowerups != null)
					{
						DoorData doordata = m_currentRoom.GetDoorToPowerupRoom();
						if ( doordata != null)
						{
							GameObject arrow = CreateArrow( doordata, m_arrowData.m_prefabGoArrowPowerups );
							if ( arrow != null )
							{
								m_goArrows.Add( arrow );
							}
						}
					}

					// Cycling arrows
					if ( m_goArrows.Count > 1 )
					{
						for ( int i = 0; i < m_goArrows.Count; i++ )
						{
							for ( int j = i + 1; j < m_goArrows.Count; j++ )
							{
								if ( (Vector2)m_goArrows[i].transform.position == (Vector2)m_goArrows[j].transform.position )
								{
									m_goArrowCycling.Add( m_goArrows[i] );
									m_goArrowCycling.Add( m_goArrows[j] );
								}
							}
						}
					}

					if ( m_goArrowCycling.Count > 0 )
					{
						// The cycle timer starts at zero so that the first arrow is shown in the
						// same frame.
						m_goArrowCycleTimer = 0f;
						m_goArrowCycleId = 0;
						foreach ( GameObject arrow in m_goArrowCycling )
						{
							m_goArrows.Remove( arrow );
						}
					}

					bool helpingHand = ( m_heroPlayerData != null ) && ( m_heroPlayerData.Favour >= m_arrowData.m_helpingHandFavourRequired ) && ( m_heroPlayerData.Level <= m_arrowData.m_helpingHandMaxLevel );
					if ( helpingHand )
					{
						// The scan includes the hero, but the hero's level is at most
						// m_helpingHandMaxLevel here. With the defaults 3 and 5, another player
						// must reach level 5.
						int maxPlayerLevel = 0;
						for ( int i = 0; i < Constants.MAX_PLAYERS; i++)
						{
							maxPlayerLevel = Mathf.Max( maxPlayerLevel, (int)SystemPlayers.GetPlayer( i ).Level );
						}

						helpingHand = ( maxPlayerLevel >= m_arrowData.m_helpingHandEnemyMinLevel );
					}

					if ( m_arrowData.m_prefabGoArrowHelpingHand && helpingHand && !m_currentRoom.HasPowerups() && !m_currentRoom.HasGodStatues() )
					{
						GameObject arrow = null;

						// The arrow targets the powerup room door if powerups were found,
						// otherwise the store teleporter door, and finally the powerup room door
						// regardless of discovery.
						if ( m_foundPowerups )
						{
							arrow = CreateArrow( m_currentRoom.GetDoorToPowerupRoom(), m_arrowData.m_prefabGoArrowHelpingHand );
							if ( arrow != null )
							{
								m_goArrows.Add( arrow );
							}
						}
						
						if ( arrow == null )
						{
							int index = 0;
							arrow = CreateArrow( m_currentRoom.GetDoorToStoreTeleporter( null, ref index ), m_arrowData.m_prefabGoArrowHelpingHand );
							if ( arrow != null )
							{
								m_goArrows.Add( arrow );
							}
						}

						if ( arrow == null )
						{
							arrow = CreateArrow( m_currentRoom.GetDoorToPowerupRoom(), m_arrowData.m_prefabGoArrowHelpingHand );
							if ( arrow != null )
							{
								m_goArrows.Add( arrow );
							}
						}
					}
					
					// Plain arrows mark doors leading to unseen rooms or to rooms with a door not
					// yet opened, skipping rooms that hold powerups. These sit on the door
					// position itself, without the pull-back used by CreateArrow.
					foreach (DoorData door in m_currentRoom.m_doors)
					{
						int junk = 0;
						if (door.m_room != null && !door.m_room.HasPowerups())
						{
							if (door.m_room.GetSeenRoom() == false || door.m_room.GetDoorToUnopenedDoor(m_currentRoom, ref junk) != null)
							{
								Vector3 pos = m_currentRoom.transform.position + (Vector3)door.m_position;
								Quaternion rotation = Utils.GetDirectionRotation(door.GetDirectionVector());
								m_goArrows.Add(ExtentionsMethodsPool.Spawn(m_arrowData.m_prefabGoArrow, pos, rotation));
							}
						}
					}
				}
				else
				{
					foreach (GameObject go in m_goArrows)
					{
						ExtentionsMethodsPool.Despawn(go);
					}
					m_goArrows.Clear();

					foreach (GameObject go in m_goArrowCycling)
					{
						ExtentionsMethodsPool.Despawn(go);
					}
					m_goArrowCycling.Clear();
				}
			}

			// Shows one overlapping arrow at a time for GO_ARROW_CYCLE_TIME each. With two arrows:
			// index 0 is shown and the id becomes 1, then 0.75s later index 1 is shown and the id
			// wraps to 0.
			if ( m_goArrowCycling.Count > 1 )
			{
				m_goArrowCycleTimer -= Time.deltaTime;
				if ( m_goArrowCycleTimer <= 0f )
				{
					for ( int i = 0; i < m_goArrowCycling.Count; i++ )
					{
						m_goArrowCycling[i].SetActive( i == m_goArrowCycleId );
					}

					m_goArrowCycleId++;
					m_goArrowCycleTimer = GO_ARROW_CYCLE_TIME;
					if ( m_goArrowCycleId >= m_goArrowCycling.Count )
					{
						m_goArrowCycleId = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Debug shortcuts run only when the debug system is enabled. Each one needs Tab held, and the
	/// else-if chain acts on at most one key per frame.
	/// </summary>
	private void UpdateDebugKeys()
	{
		if ( !SystemDebug.Enabled )
		{
			return;
		}

		if (UnityEngine.Debug.isDebugBuild)
		{
			// In debug builds, player assignment input is checked with Tab's held state passed
			// along.
			Singleton<SystemPlayers>.Get.CheckAssignmentInput( Input.GetKey( KeyCode.Tab ), false );
		}
		if (Input.GetKey(KeyCode.Tab))
		{
			if (Input.GetKeyDown(KeyCode.R))
			{
				DebugReloadLevel();
			}
			else if (Input.GetKeyDown(KeyCode.F))
			{
				for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
				{
					SystemPlayers.GetPlayer( i ).DebugIncrementLifeStat( PlayerStats.eStat.FavourEarned, 5.0f );
				}
			}
			else if (Input.GetKeyDown(KeyCode.G))
			{
				for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
				{
					SystemPlayers.GetPlayer( i ).DebugIncrementLifeStat( PlayerStats.eStat.GoldEarned, 10.0f );
				}
			}
			else if ( Input.GetKeyDown( KeyCode.X ) )
			{
				for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
				{
					SystemPlayers.GetPlayer( i ).OnCollectXP( 1.0f );
				}
			}
			else if (Input.GetKeyDown(KeyCode.D))
			{
				DebugOpenDoors();			
			}
			else if ( Input.GetKeyDown( KeyCode.B ) )
			{
				DebugSkipToBoss();
			}
			else if ( Input.GetKeyDown( KeyCode.S ) )
			{
				DebugTeleportToStore();
			}
			else if (Input.GetKeyDown(KeyCode.M))
			{
				// spawn the next debug monster where there's a ghost
				int nextId = -1;
				PlayerData plrData = null;
				for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
				{
					plrData = SystemPlayers.GetPlayer( i );
					if ( plrData != null && plrData.IsActive && !plrData.IsHero )
					{
						nextId = i;
						break;
					}
				}

				if ( nextId >= 0 && plrData.GameObject != null && Singleton<Constants>.Get.m_debugMonsterList != null && Singleton<Constants>.Get.m_debugMonsterList.Count > 0 )
				{
					m_debugMonsterId++;
					if ( m_debugMonsterId >= Singleton<Constants>.Get.m_debugMonsterList.Count )
					{
						m_debugMonsterId = 0;
					}

					GameObject prefab = Singleton<Constants>.Get.m_debugMonsterList[m_debugMonsterId].gameObject;
					if ( prefab == null )
					{
						return;
					}

					Vector3 playerPos = plrData.GameObject.transform.position;
					playerPos.z = 0f;

					GameObject instance = ExtentionsMethodsPool.Spawn( prefab, playerPos, Quaternion.identity );

					if (plrData.IsAlive)
					{
						OnMonsterDespawned( plrData.GameObject );
					}
					ExtentionsMethodsPool.Despawn( plrData.GameObject );

					Player plrComp = instance.GetComponent<Player>();
					plrComp.InitAsPlayer( plrData );
				}
			}
			else if (Input.GetKeyDown(KeyCode.W))
			{
				if ( m_heroPlayerData != null && m_heroPlayerData.IsActive && m_heroPlayerData.GameObject != null )
				{
					Player heroPlayer = m_heroPlayerData.GameObject.GetComponent<Player>();
					if ( heroPlayer != null && Singleton<Constants>.Get.m_debugWeaponList != null && Singleton<Constants>.Get.m_debugWeaponList.Count > 0 )
					{
						// Steps to the next debug weapon and resets the combo to 0 for it.
						m_debugWeaponId++;
						if ( m_debugWeaponId >= Singleton<Constants>.Get.m_debugWeaponList.Count )
						{
							m_debugWeaponId = 0;
						}

						WeaponData wData = new WeaponData();
						m_debugComboId = 0;
						wData.Init( Singleton<Constants>.Get.m_debugWeaponList[m_debugWeaponId], m_debugComboId );
						UnityEngine.Debug.Log( "Weapon: " + wData.GetDisplayName() + " - " + wData.GetCost() + "g\n" + wData.GetDescription() );
						heroPlayer.ChangeWeapon( wData );
					}
				}
			}
			else if ( Input.GetKeyDown( KeyCode.A ) )
			{
				if ( m_heroPlayerData != null && m_heroPlayerData.IsActive && m_heroPlayerData.GameObject != null )
				{
					Player heroPlayer = m_heroPlayerData.GameObject.GetComponent<Player>();
					if ( heroPlayer != null && Singleton<Constants>.Get.m_debugWeaponList != null && Singleton<Constants>.Get.m_debugWeaponList.Count > 0 )
					{
						// Reapplies the current weapon with the current combo, then advances the
						// combo for the next press. For example, with 3 combos and id 2, combo 2
						// is applied and the id wraps to 0.
						WeaponData wData = new WeaponData();
						wData.Init( m_heroPlayerData.GameData.GetWeaponData().m_weapon, m_debugComboId );
						if ( wData.m_weapon.m_combos.Count > 0 )
						{
							m_debugComboId++;
							if ( m_debugComboId >= wData.m_weapon.m_combos.Count )
							{
								m_debugComboId = 0;
							}
						}

						UnityEngine.Debug.Log( "Weapon: " + wData.GetDisplayName() + " - " + wData.GetCost() + "g\n" + wData.GetDescription() );
						heroPlayer.ChangeWeapon( wData );
					}
				}
			}
			else if (Input.GetKeyDown(KeyCode.P))
			{
				if ( m_heroPlayerData != null && m_heroPlayerData.IsActive && Singleton<Constants>.Get.m_debugPowerupList != null && Singleton<Constants>.Get.m_debugPowerupList.Count > 0 )
				{
					// Steps to the next debug powerup, wrapping at the end, and collects it for
					// the hero.
					m_debugPowerupId++;
					if ( m_debugPowerupId >= Singleton<Constants>.Get.m_debugPowerupList.Count )
					{
						m_debugPowerupId = 0;
					}

					Singleton<Constants>.Get.m_debugPowerupList[m_debugPowerupId].Collect( m_heroPlayerData, true );

					UnityEngine.Debug.Log( "Powerup: " + Singleton<Constants>.Get.m_debugPowerupList[m_debugPowerupId].m_displayName );
				}
			}
			else if (Input.GetKeyDown(KeyCode.T))
			{
				DebugToggleGuiEnabled();
			}
		}
	}

	private void DebugPrintStats()
	{
		Singleton<SystemMain>.Get.LogStats();
	}

	private void DebugPrintModifiers()
	{
		Singleton<SystemPlayers>.Get.DebugPrintModifiers();
	}

	/// <summary>
	/// Unlocks the current room, kills every living non-hero in the first GetActivePlayers slots
	/// that has a Health component, and zeroes the enemy count directly.
	/// </summary>
	private void DebugOpenDoors()
	{
		m_currentRoom.DebugUnlockDoors();

		for ( int i = 0; i < SystemPlayers.GetActivePlayers(); i++ )
		{
			if ( SystemPlayers.GetPlayer(i).GameObject != null && !SystemPlayers.GetPlayer( i ).IsHero && SystemPlayers.GetPlayer( i ).IsAlive && SystemPlayers.GetPlayer( i ).GameObject.GetComponent<Health>() != null )
			{
				SystemPlayers.GetPlayer( i ).GameObject.GetComponent<Health>().Suicide();
			}
		}

		m_enemiesAlive = 0;
	}

	/// <summary>
	/// Plays the menu appear sound 60 times with random gaps of up to 0.1 seconds, skipping plays
	/// when no sound is set.
	/// </summary>
	private IEnumerator CoroutineDebugAudioTest()
	{
		for ( int i = 0; i < 60; i++ )
		{
			yield return new WaitForSeconds( Random.value * 0.1f );
			if ( Singleton<Constants>.Get.m_soundMenuAppear )
			{
				SystemAudio.Play(Singleton<Constants>.Get.m_soundMenuAppear, transform);
			}
		}
	}

	private void DebugToggleGuiEnabled()
	{
		m_debugGuiEnabled = !m_debugGuiEnabled;
	}

	private void DebugEndGameWin()
	{
		SystemMain.OnGameCompleted( true );
	}

	private void DebugEndGameLose()
	{
		SystemMain.OnGameCompleted( false );
	}

	private void DebugReloadLevel()
	{
		Application.LoadLevel(Application.loadedLevel);
	}

	private void DebugSkipToBoss()
	{
		m_bossEncounter.Start(m_currentRoom, null);
	}

	private void DebugTeleportToStore()
	{
		Room storeRoom = m_currentRoom.FindPowerupRoom();
		if ( storeRoom != null )
		{
			// The hero is moved to the room's origin first, and then the room change is applied
			// immediately through OnTeleportToRoom.
			m_heroPlayerData.GameObject.transform.position = storeRoom.transform.position;
			OnTeleportToRoom( storeRoom );
		}
	}

    private void DebugTeleportToPortal()
    {
        Room portalRoom = m_currentRoom.FindPortalRoom();
        if (portalRoom != null)
        {
            m_heroPlayerData.GameObject.transform.position = portalRoom.transform.position;
            OnTeleportToRoom(portalRoom);
        }
    }

	/// <summary>
	/// Grants XP one point at a time until the hero reaches level 10, then adds boss attempts until
	/// one remains, and reloads. For example, with 3 attempts allowed and none used, two attempts
	/// are added.
	/// </summary>
	private void DebugSkipToLastBossAttempt()
	{
		if ( GetHeroPlayerData() != null )
		{
			// Set player level = 10
			while( GetHeroPlayerData().Level < 10f )
			{
				GetHeroPlayerData().OnCollectXP( 1f );
			}

			// Leave only the last boss attempt
			while ( ( Constants.BOSS_ATTEMPTS_ALLOWED - GetHeroPlayerData().BossAttempts) > 1 )
			{
				GetHeroPlayerData().DebugIncrementLifeStat( PlayerStats.eStat.BossAttempts, 1f );
			}

			// Reload level
			Application.LoadLevel( Application.loadedLevel );
		}
	}

	/// <summary>
	/// Runs once the first room is built. It sets up the players, picks the hero, shows the title,
	/// spawns the hero near a random root room door, adds ghosts or test heroes, enters the root
	/// room and snaps the camera, then ends the hero cutscene and removes the title after two 0.75
	/// second waits.
	/// </summary>
	private IEnumerator CoroutineLevelStartSequence()
	{
		Room rootRoom = m_mapGenerator.GetRootRoom();

        // Configure each player's unique widgets, use the level to set appropriate visibility
        Singleton<SystemPlayers>.Instance.OnLevelStart();

		m_heroPlayerData = SystemPlayers.GetHeroPlayerData();

        // If this is the first level then choose a random player that will be spawned as the initial hero
        if ( ( SystemMain.GetLevel() == 1 ) || SystemMenu.GetAttractMode())
        {
            // Picks the hero uniformly among active players by counting active slots. For example,
            // with slots 0 and 2 active and randId 1, slot 2 becomes the hero.
            int activeId = 0;
            int randId = Random.Range( 0, SystemPlayers.GetActivePlayers() );
            for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i )
            {
                PlayerData plrData = SystemPlayers.GetPlayer( i );
                if ( plrData != null && plrData.IsActive )
                {
                    if ( activeId == randId )
                    {
                        m_heroPlayerData = plrData;
                    }

                    ++activeId;
                }
            }
        }

		GameObject levelName = null;
        // Display the level title if this isn't the attract mode level
        if ( !SystemMenu.GetAttractMode() )
        {
			if ( m_prefabLevelTitle != null)
			{
                if ( SystemMain.GetLevel() <= 1 )
                {
                    // Title strings are reshuffled only on the first level, so later floors keep
                    // the same order.
                    m_prefabLevelTitle.ShufflePrefabStrings();
                }

				levelName = ExtentionsMethodsPool.Spawn( m_prefabLevelTitle.gameObject );
			}

            SystemMain.PlayMusicGame();

			yield return Wait.WaitForTime(this, 2f);
		}
        else
        {
            yield return Wait.WaitForFixedUpdate( this );
        }

		// Spawn the local hero if it has no game object yet
		if ( ( m_heroPlayerData.GameObject == null ) && ( m_heroPlayerData.IsLocalPlayer ) )
		{
			DoorData spawnNearDoor = rootRoom.m_doors[Random.Range(0, rootRoom.m_doors.Count)];
            // The hero appears 16 to 32 units back from a random root room door, against the
            // door's direction vector.
            Vector3 playerSpawnPos = rootRoom.transform.position + (Vector3)(spawnNearDoor.m_position - spawnNearDoor.GetDirectionVector() * Random.Range( 16.0f, 32.0f ));

            GameObject heroGameObject = HackInstantiate( m_prefabHero, (Vector3)(Vector2)playerSpawnPos, Quaternion.identity ) as GameObject;
			heroGameObject.GetComponent<Player>().InitAsPlayer( m_heroPlayerData );

			// Set our health if required
			if ( Singleton<SystemPlayers>.Get.GetHeroInitialHealth() > 0 )
			{
				heroGameObject.GetComponent<Health>().ChangeHealth(Singleton<SystemPlayers>.Get.GetHeroInitialHealth());
				heroGameObject.SendMessage( "MsgSnapHealth" );
			}

			heroGameObject.GetComponent<Player>().StartCutscene( true );
		}

		// TEST
		if ( SystemMain.GetLevel() == 1 && m_startWith4Heroes == true )
		{
			// With the start-with-four-heroes option on the first level, every active local player
			// gets a hero object, three seconds without input and half health, and is counted on
			// the monster list. The root room doors are closed further down.
			for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
			{
				PlayerData plrData = SystemPlayers.GetPlayer( i );
				if ( plrData.IsActive && plrData.IsLocalPlayer)
				{
					if ( plrData.IsHero == false )
					{
						DoorData spawnNearDoor = rootRoom.m_doors[Random.Range( 0, rootRoom.m_doors.Count )];
                        Vector3 playerSpawnPos = rootRoom.transform.position + (Vector3)(spawnNearDoor.m_position - spawnNearDoor.GetDirectionVector() * Random.Range( 16.0f, 32.0f ));

                        GameObject heroGameObject = HackInstantiate( m_prefabHero, (Vector3)(Vector2)playerSpawnPos, Quaternion.identity ) as GameObject;
						heroGameObject.GetComponent<Player>().InitAsPlayer( plrData );
					}

					plrData.GameObject.GetComponent<PlayerMovement>().InputOff( "intro", 3.0f );
					plrData.GameObject.GetComponent<Health>().ChangeHealth( 0.5f );
					plrData.GameObject.SendMessage( "MsgSnapHealth" );
					
					OnMonsterSpawned( plrData.GameObject );
				}
			}
		}
		else
		{
			for ( int i = 0; i < SystemPlayers.GetMaxPlayers(); i++ )
			{
				PlayerData plrData = SystemPlayers.GetPlayer( i );
				if ( plrData.IsActive && !plrData.IsHero && plrData.IsLocalPlayer)
				{
					// The current room is not set yet at this point, so a ghost for a player with
					// no object spawns at the hero's position.
					SpawnGhost( plrData, plrData.GameObject );
				}
			}
		}

		// Entering the root room through the normal first-visit and entry path spawns its content
		// and makes it the current room.
		m_numSeenRooms = 1;
		OnEnteredRoomFirstTime( rootRoom );
		OnEnteredRoom(rootRoom);

        // Ensure that the room in which the player will spawn in is the focus of the level camera and HUD
		rootRoom.SetPlayerInRoom( true );

		// Snapping avoids easing in from the camera's scene position on the first frame.
		m_camera.Snap(rootRoom.transform.position + (Vector3)rootRoom.m_cameraNode);
		m_camera.SetTargetZoomToFit(rootRoom.transform.position, rootRoom.GetRoomBounds(), true);

		// TEST
		if ( SystemMain.GetLevel() == 1 && m_startWith4Heroes == true )
		{
			rootRoom.CloseDoors();
		}

		m_flicker.PlaySpawnAnim();

		yield return Wait.WaitForTime(this, 0.75f);

		if (m_heroPlayerData != null && m_heroPlayerData.GameObject != null)
		{
			m_heroPlayerData.GameObject.GetComponent<Player>().EndCutscene();
		}

		yield return Wait.WaitForTime(this, 0.75f);
		if ( levelName != null )
		{
			Object.Destroy( levelName );
		}
	}

	/// <summary>
	/// Waits 2 seconds, despawns the flicker, waits 2 more, and then completes the game with true.
	/// </summary>
	private IEnumerator GameOverSequence()
	{
		yield return Wait.WaitForTime(this, 2f);
		Singleton<SystemLevel>.Get.FlickerDespawn();
		yield return Wait.WaitForTime(this, 2f);
		SystemMain.OnGameCompleted(true);
	}

	private void OnGUI()
	{
		if (m_debugGuiEnabled)
		{
			GUIStyle guiStyle = new GUIStyle();
			guiStyle.fontSize = (int)(Screen.height / 20f);

			GUI.contentColor = Color.white;
			guiStyle.normal.textColor = Color.white;
			GUI.color = Color.white;

			GUI.contentColor = Color.white;

			// Unity can call OnGUI several times per frame, so the buffer records one sample per
			// call. FPS is the inverse of frame time, so an average of 0.02s shows 50 FPS, and the
			// slowest sample gives the lowest figure.
			if (m_frames == null)
			{
				m_frames = new float[240];
			}
			m_frames[m_frameIndex] = Time.deltaTime;
			float averageTimePerFrame = 0f;
			float slowestTimePerFrame = 0f;
			for (int i = 0; i < 240; i++)
			{
				averageTimePerFrame += m_frames[i];
				slowestTimePerFrame = Mathf.Max(slowestTimePerFrame, m_frames[i]);
			}
			averageTimePerFrame /= 240f;
			m_frameIndex++;
			if (m_frameIndex >= 240)
			{
				m_frameIndex = 0;
			}
			GUILayout.Label(string.Format("FPS: {0:f1}\n     {1:f1} (avg)\n     {2:f1} (lowest)", 1f / Time.deltaTime, 1f / averageTimePerFrame, 1f / slowestTimePerFrame), guiStyle);

			PlayerData data = GetHeroPlayerData();
			float timeSeconds = data.StatsGame.GetStat( PlayerStats.eStat.TimeTotal );
			// Total seconds are split into minutes and seconds, so 135.7s is shown as 02:15.
			int timeMins = (int)timeSeconds / 60;
			int timeSecs = (int)timeSeconds % 60;
			GUILayout.Label( string.Format( "Time: {0}:{1}", timeMins.ToString( "00" ), timeSecs.ToString( "00" ) ), guiStyle );
		}
	}

	/// <summary>
	/// Pause is refused in attract mode or when the game is already paused. The return value tells
	/// Update whether a pause was opened.
	/// </summary>
	private bool ShowPauseMenuIfPossible( int player )
	{
		if ( !SystemMenu.GetAttractMode() &&
			!SystemTime.Paused )
		{
			Singleton<SystemMenu>.Get.ShowPause( player );
			return true;
		}

		return false;
	}
}

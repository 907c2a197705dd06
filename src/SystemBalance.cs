/*
 * Singleton holding three BalanceData tuning sets, edited in the inspector, and exposing the
 * active set's fields through static properties. The active set is chosen by m_index, which
 * OnActivePlayersChanged derives from the number of active players. Every static getter reads
 * through m_instance without a check, so Awake must have registered the singleton before any
 * property is used. Awake also keeps the object alive across scene loads, so the selected set
 * persists between scenes. Arrays and the AnimationCurve are returned as the stored objects, not
 * copies.
 */
using SmartLocalization;
using System;
using UnityEngine;


public class SystemBalance : Singleton<SystemBalance>
{
    /// <summary>
    /// One complete set of tuning values. It is serializable so Unity can store and edit each
    /// element of m_balance in the inspector.
    /// </summary>
    [Serializable]
    public class BalanceData
    {
        // Character stats
        public float m_heroHealth = 15;
        public float m_monsterHealthMultiplier = 1;
        /// <summary>
        /// Player modifiers are read only through the PlayerModifiers property; this set may leave
        /// the array null.
        /// </summary>
        public PlayerModifier[] m_playerModifiers;
        public int m_monsterLives = -1;   // -1 is infinite
        public float m_evolveMultiplier = 1;

        // Navigation
        public MinMaxRange m_roomsBetweenEnemies = new MinMaxRange(1, 2);
        public MinMaxRange m_roomsBetweenTraps = new MinMaxRange(0, 2);
        public MinMaxRange m_roomsBetweenLocks = new MinMaxRange(0, 3);
        public MinMaxRange m_roomsBetweenStatues = new MinMaxRange(3, 6);
        public MinMaxRange m_roomsBetweenGodStatues = new MinMaxRange(0, 3);
        public MinMaxRange m_roomsBetweenPickups = new MinMaxRange(0, 3);

        // Per room
        public float m_enemiesPerRoomAverage = 3;   // Used for Powerup spawning
        public MinMaxRange m_enemiesPerRoom = new MinMaxRange(1, 5);
        public MinMaxRange m_powerupsPerRoom = new MinMaxRange(1, 2);
        public MinMaxRange m_trapsPerRoom = new MinMaxRange(0, 4);
        public MinMaxRange m_locksPerRoom = new MinMaxRange(0, 4);
        public MinMaxRange m_propsPerRoom = new MinMaxRange(3, 15);
        public MinMaxRange m_statuesPerRoom = new MinMaxRange(1, 3);
        public MinMaxRange m_godStatuesPerRoom = new MinMaxRange(1, 2);
        public MinMaxRange m_pickupsPerRoom = new MinMaxRange(1, 2);
        public float m_favourStarting;
        public float m_favourPerHit;
        public float m_favourPerDamage = 1;
        public float m_favourPerKill = 1;
        public float m_goldStarting;
        public float m_goldPerFavour = 3;
        public float m_friendlyDamageMultiplier;

        // XP and VITAE
        public float m_xpPerHeroKilled = 2;
        public float m_xpPerMonsterKilled = 1;
        public float m_xpPerPickup = 0.24f;
        /// <summary>
        /// The curve starts with no keys until keys are set in the serialized data.
        /// </summary>
        public AnimationCurve m_xpCurve = new AnimationCurve();
        public float m_vitaePerLevel = 2;
        public float m_vitaeRubberBandedRatio = 0.5f;
        public float m_powerupCostMultiplier = 1;
        public float m_ectoplasmMax = 3;
        public float m_ectoplasmPerPickup = 1;
        public float m_ectoplasmFodderCost = 1;

        // Boss
        public float m_bossResistanceMultiplier = 1;
        public float m_bossDamageMultiplier = 1;
        /// <summary>
        /// GetUpgradeType indexes this array by level minus one, so entry 0 holds the upgrade for
        /// level 1.
        /// </summary>
        public eHeroUpgradeType[] m_heroLevelUpgrades;
        /// <summary>
        /// RoomsCount reads Length directly, so a null array here makes that property throw.
        /// </summary>
        public Room[] m_rooms;
    }



    /// <summary>
    /// Selects which BalanceData set the getters read. OnActivePlayersChanged keeps it between 0
    /// and 2.
    /// </summary>
    private int m_index = 0;
    [SerializeField]
    private BalanceData[] m_balance = new BalanceData[3]; // 0 is 2 players, 1 is 3 players, 2 is 4 players



    // Accessors to Difficulty parameters

    public static int Index
    {
        // Exposes the selected set index so callers can tell which player-count tuning is in
        // effect.
        get { return m_instance.m_index; }
    }

    public static float HeroHealth
    {
        // Every property below follows this pattern: it indexes m_balance with m_index and returns
        // one field from that set.
        get { return m_instance.m_balance[m_instance.m_index].m_heroHealth; }
    }

    public static float MonsterHealthMultiplier
    {
        get { return m_instance.m_balance[m_instance.m_index].m_monsterHealthMultiplier; }
    }

    public static PlayerModifier[] PlayerModifiers
    {
        get { return m_instance.m_balance[m_instance.m_index].m_playerModifiers; }
    }

    public static int MonsterLives
    {
        // The field comment defines -1 as infinite lives, so callers must treat -1 as a special
        // value, not as a count.
        get { return m_instance.m_balance[m_instance.m_index].m_monsterLives; }
    }

    public static float EvolveMultiplier
    {
        get { return m_instance.m_balance[m_instance.m_index].m_evolveMultiplier; }
    }

    public static MinMaxRange RoomsBetweenEnemies
    {
        get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenEnemies; }
    }

    public static MinMaxRange RoomsBetweenTraps
    {
        get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenTraps; }
    }

    public static MinMaxRange RoomsBetweenLocks
    {
        get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenLocks; }
    }

    public static MinMaxRange RoomsBetweenStatues
    {
        get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenStatues; }
    }

    public static MinMaxRange RoomsBetweenGodStatues
    {
        get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenGodStatues; }
    }

    public static MinMaxRange RoomsBetweenPickups
    {
        get { return m_instance.m_balance[m_instance.m_index].m_roomsBetweenPickups; }
    }

    public static float EnemiesPerRoomAverage
    {
        get { return m_instance.m_balance[m_instance.m_index].m_enemiesPerRoomAverage; }
    }

    public static MinMaxRange EnemiesPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_enemiesPerRoom; }
    }

    public static MinMaxRange PowerupsPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_powerupsPerRoom; }
    }

    public static MinMaxRange TrapsPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_trapsPerRoom; }
    }

    public static MinMaxRange LocksPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_locksPerRoom; }
    }

    public static MinMaxRange PropsPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_propsPerRoom; }
    }

    public static MinMaxRange StatuesPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_statuesPerRoom; }
    }

    public static MinMaxRange GodStatuesPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_godStatuesPerRoom; }
    }

    public static MinMaxRange PickupsPerRoom
    {
        get { return m_instance.m_balance[m_instance.m_index].m_pickupsPerRoom; }
    }

    public static float FavourStarting
    {
        get { return m_instance.m_balance[m_instance.m_index].m_favourStarting; }
    }

    public static float FavourPerHit
    {
        get { return m_instance.m_balance[m_instance.m_index].m_favourPerHit; }
    }

    public static float FavourPerDamage
    {
        get { return m_instance.m_balance[m_instance.m_index].m_favourPerDamage; }
    }

    public static float FavourPerKill
    {
        get { return m_instance.m_balance[m_instance.m_index].m_favourPerKill; }
    }

    public static float GoldStarting
    {
        get { return m_instance.m_balance[m_instance.m_index].m_goldStarting; }
    }

    public static float GoldPerFavour
    {
        get { return m_instance.m_balance[m_instance.m_index].m_goldPerFavour; }
    }

    public static float FriendlyDamageMultiplier
    {
        get { return m_instance.m_balance[m_instance.m_index].m_friendlyDamageMultiplier; }
    }

    public static float XPPerHeroKilled
    {
        get { return m_instance.m_balance[m_instance.m_index].m_xpPerHeroKilled; }
    }

    public static float XPPerMonsterKilled
    {
        get { return m_instance.m_balance[m_instance.m_index].m_xpPerMonsterKilled; }
    }

    public static float XPPerPickup
    {
        get { return m_instance.m_balance[m_instance.m_index].m_xpPerPickup; }
    }

    public static AnimationCurve XPCurve
    {
        // The stored curve object is returned, so changes to its keys alter this tuning set for
        // the rest of the session.
        get { return m_instance.m_balance[m_instance.m_index].m_xpCurve; }
    }

    public static float VitaePerLevel
    {
        get { return m_instance.m_balance[m_instance.m_index].m_vitaePerLevel; }
    }

    public static float VitaeRubberBandedRatio
    {
        get { return m_instance.m_balance[m_instance.m_index].m_vitaeRubberBandedRatio; }
    }

    public static float PowerupCostMultiplier
    {
        get { return m_instance.m_balance[m_instance.m_index].m_powerupCostMultiplier; }
    }

    public static float EctoplasmMax
    {
        get { return m_instance.m_balance[m_instance.m_index].m_ectoplasmMax; }
    }

    public static float EctoplasmPerPickup
    {
        get { return m_instance.m_balance[m_instance.m_index].m_ectoplasmPerPickup; }
    }

    public static float EctoplasmFodderCost
    {
        get { return m_instance.m_balance[m_instance.m_index].m_ectoplasmFodderCost; }
    }

    public static float BossResistanceMultiplier
    {
        get { return m_instance.m_balance[m_instance.m_index].m_bossResistanceMultiplier; }
    }

    public static float BossDamageMultiplier
    {
        get { return m_instance.m_balance[m_instance.m_index].m_bossDamageMultiplier; }
    }

    public static eHeroUpgradeType GetUpgradeType(float level)
    {
        // The float level is rounded to the nearest whole level and shifted to a zero-based index.
        // Level 3.4 gives RoundToInt(2.4) = 2, the third entry.
        int indexLevel = Mathf.RoundToInt(level - 1);
        // Any index that IsIndexValid rejects, such as the -1 that level 0 produces, falls through
        // to None.
        if (m_instance.m_balance[m_instance.m_index].m_heroLevelUpgrades.IsIndexValid(indexLevel))
        {
            return m_instance.m_balance[m_instance.m_index].m_heroLevelUpgrades[indexLevel];
        }

        return eHeroUpgradeType.None;
    }

    public static Room[] Rooms
    {
        get { return m_instance.m_balance[m_instance.m_index].m_rooms; }
    }

    public static int RoomsCount
    {
        // Counts the rooms in the active set by reading the array length, unlike Rooms, which
        // returns the array itself.
        get { return m_instance.m_balance[m_instance.m_index].m_rooms.Length; }
    }



    #region Monobehaviour

    // Called when the Game Object is created i.e. Scene load
    void Awake()
    {
                
        SetSingleton(); // try make instance and store pointer or make this the singleton

        DontDestroyOnLoad(this); // don't destory this system between scene loads
    }


    // Update is called once per frame
    void Update()
    {

    }
    #endregion

    public static void OnActivePlayersChanged(int numActivePlayers)
    {
        // Maps the player count to a set: 2 players give 0, 3 give 1 and 4 give 2. The clamp sends
        // 1 or fewer players to set 0 and 5 or more to set 2.
        Instance.m_index = Mathf.Clamp(numActivePlayers - 2, 0, 2); 
    }

}

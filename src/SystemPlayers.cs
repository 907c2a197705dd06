/*
 * Keeps the fixed set of player slots and maps controllers, bots and network peers onto them;
 * every assign or unassign path ends in OnAssignmentChange, which drops the cached player counts,
 * tells SystemBalance the new active count, rebuilds each slot's base modifiers and runs the
 * registered callbacks. Saved profiles pair a name with the controller it last used, so menus can
 * offer names in recent-first order. It also tracks hero health between levels and drives attract
 * mode, where every slot becomes a levelled, equipped bot. Awake must run before the static
 * getters, which all read m_instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A saved name together with the controller it last confirmed with and when; written by
/// OnPlayersConfirmed and persisted through Sync.
/// </summary>
public class Profile
{
    public string m_name;
    /// <summary>
    /// Holds an eController cast to int, so it can be compared against (int)controllerId.
    /// </summary>
    public int m_lastController;
    /// <summary>
    /// Set from Utils.GetUnixTimestamp; the profile sort orders by this, largest first.
    /// </summary>
    public int m_timestampLastSeen;
}

/// <summary>
/// Per-slot look and prefabs; Reset hands element i to slot i, so the array order is the player
/// order.
/// </summary>
[Serializable]
public class PlayerSetup
{
    public Color m_colour;
    public Color m_colourHighlight;
    public Color m_colourGUI;
    public Color m_colorSpecialShadowEffect;
    public Color m_colourLevelTitle;
    public Color m_colourLevelResults = Color.white;
    public Color m_colourLevelResultsAlt = Color.white;
    public GameObject m_indicator;
    public GameObject m_ghost;
    public GameObject m_ghostFodderIndicator;
    public GameObject m_ghostFodderIndicatorSpawnEffect;
    public GameObject m_ascendEffect;
    public GameObject m_fodder;
    public Material m_heroMaterial;
    public Material m_heroClipMaterial;
}

public class SystemPlayers : Singleton<SystemPlayers>, ISaveable
{
    /// <summary>
    /// Save keys are built as "prof" for the count and "prof" + index + suffix per field, for
    /// example "prof2.tstamp".
    /// </summary>
    private static readonly string STR_SAVE_PROFILE = "prof";
    private static readonly string STR_SAVE_NAME = ".name";
    private static readonly string STR_SAVE_CONTROLLER = ".ctrlr";
    private static readonly string STR_SAVE_TIMESTAMP = ".tstamp";
    private static readonly string STRING_NUMPLRS = "NumPlrs";

    public delegate void DelegatePlayerAssigned(int playerId);

    public delegate void DelegatePlayerReassigned(int playerIdOld, int playerIdNew);

    public delegate void DelegatePlayerUnassigned(int playerId);

    /// <summary>
    /// May be shorter than m_maxPlayers; slots past its end get a null setup in Reset.
    /// </summary>
    [SerializeField] private PlayerSetup[] m_playerSetup;

    /// <summary>
    /// One entry per slot, always m_maxPlayers long after Reset; slots are reused and toggled
    /// between active and inactive, never removed.
    /// </summary>
    private PlayerData[] m_players;
    /// <summary>
    /// Cache for GetHeroPlayerData, cleared by Reset.
    /// </summary>
    private PlayerData m_hero;
    /// <summary>
    /// Hero health captured at level end, handed back through GetHeroInitialHealth; zero after
    /// Reset.
    /// </summary>
    private float m_heroHealth;

    private DelegatePlayerAssigned m_delegatePlayerAssigned;
    private DelegatePlayerUnassigned m_delegatePlayerUnassigned;
    private DelegatePlayerReassigned m_delegatePlayerReassigned;

    [SerializeField] [Range(2, 6)] private int m_maxPlayers = 4;
    [SerializeField] private int m_numPlayerMonsters = 4;

    /// <summary>
    /// One bit per controller index, set when a local controller takes a slot and cleared when that
    /// slot is unassigned.
    /// </summary>
    private BitMask m_assignedInputs = new BitMask();

    /// <summary>
    /// Seconds since the last queued assignment was handled or queued; CheckAssignmentInput gates
    /// the queue on it.
    /// </summary>
    private float m_timeSinceAssign = 0;

    private List<Profile> m_profiles = new List<Profile>();

    public float GetHeroInitialHealth()
    {
        return m_heroHealth;
    }

    /// <summary>
    /// Rebuilds every slot from scratch, so any assignment is lost; the counts are invalidated
    /// before the modifiers are reapplied so both start from the fresh slots.
    /// </summary>
    public void Reset()
    {
        m_assignedInputs.Clear();

        m_players = new PlayerData[m_maxPlayers];
        for (int i = 0; i < m_maxPlayers; i++)
        {
            // With 4 slots and 3 setups, slot 3 is built with a null setup.
            m_players[i] = new PlayerData(i, (i < m_playerSetup.Length) ? m_playerSetup[i] : null, m_numPlayerMonsters);
        }
        m_hero = null;

        RecalcNumActivePlayers();
        ReapplyBaseModifiers();

        m_heroHealth = 0;
    }

    /// <summary>
    /// Counts alive players that have a game object, leaving out the first hero found; further
    /// heroes count as enemies. Example: one alive hero and two alive monsters give 2.
    /// </summary>
    public static int GetNumAliveEnemies()
    {
        int count = 0;

        int heroCount = 0;
        foreach (PlayerData player in m_instance.m_players)
        {
            if ((player.GameObject != null) && (player.IsAlive))
            {
                if (player.IsHero)
                {
                    heroCount++;
                    if (heroCount > 1)
                    {
                        count++;
                    }
                }
                else
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// A ghost is an active slot whose player is not alive.
    /// </summary>
    public static int GetNumGhosts()
    {
        int count = 0;
        foreach (PlayerData player in m_instance.m_players)
        {
            if (player.IsActive && !player.IsAlive)
            {
                count++;
            }
        }
        return count;
    }

    public static int GetTotalBossAttempts()
    {
        int count = 0;
        foreach (PlayerData player in m_instance.m_players)
        {
            if (player.IsActive)
            {
                count += player.BossAttempts;
            }
        }

        return count;
    }

    /// <summary>
    /// Plain subtraction with no clamp, so the result drops below zero once attempts pass the
    /// allowed total.
    /// </summary>
    public static int GetTotalBossAttemptsRemaining()
    {
        return Constants.BOSS_ATTEMPTS_ALLOWED - GetTotalBossAttempts();
    }

    public static int GetMaxPlayers()
    {
        return m_instance.m_maxPlayers;
    }

    /// <summary>
    /// Lazily counts active slots and caches the result; a value below zero means stale, and
    /// RecalcNumActivePlayers sets it back to -1.
    /// </summary>
    public static int GetActivePlayers()
    {
        if (m_instance.m_numActivePlayers < 0)
        {
            m_instance.m_numActivePlayers = 0;
            foreach (PlayerData player in m_instance.m_players)
            {
                if (player.IsActive)
                {
                    m_instance.m_numActivePlayers++;
                }
            }
        }
        return m_instance.m_numActivePlayers;
    }

    /// <summary>
    /// Same caching as GetActivePlayers, counting only active slots that are not bots.
    /// </summary>
    public static int GetNumHumanPlayers()
    {
        if (m_instance.m_numHumanPlayers < 0)
        {
            m_instance.m_numHumanPlayers = 0;
            foreach (PlayerData player in m_instance.m_players)
            {
                if (player.IsActive && !player.IsBot)
                {
                    m_instance.m_numHumanPlayers++;
                }
            }
        }
        return m_instance.m_numHumanPlayers;
    }

    /// <summary>
    /// Out-of-range ids give null instead of throwing.
    /// </summary>
    public static PlayerData GetPlayer(int id)
    {
        if (id < 0 || id >= m_instance.m_players.Length)
        {
            return null;
        }

        return m_instance.m_players[id];
    }

    /// <summary>
    /// Reuses the cached hero while it still reports IsHero, otherwise scans the slots in order and
    /// caches the first hero.
    /// </summary>
    public static PlayerData GetHeroPlayerData()
    {
        PlayerData hero = m_instance.m_hero;
        if (hero == null || !hero.IsHero)
        {
            for (int i = 0; i < m_instance.m_maxPlayers; ++i)
            {
                if (m_instance.m_players[i].IsHero)
                {
                    m_instance.m_hero = m_instance.m_players[i];
                    break;
                }
            }

            hero = m_instance.m_hero;
        }

        // With nothing cached, slot 0 is returned, so callers always get a slot.
        if (m_instance.m_hero == null)
        {
            m_instance.m_hero = m_instance.m_players[0];
            hero = m_instance.m_hero;
        }

        return hero;
    }

    /// <summary>
    /// Returns the lowest slot using that controller, or null when none does.
    /// </summary>
    public static PlayerData GetPlayerWithController(eController controller)
    {
        for (int i = 0; i < m_instance.m_maxPlayers; i++)
        {
            if (m_instance.m_players[i].ControllerId == controller)
            {
                return m_instance.m_players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Removes the first profile with the player's name; nothing is saved here, so the removal
    /// persists only with a later save.
    /// </summary>
    public static void DeleteProfile(PlayerData data)
    {
        if (data != null) {
            if (SystemPlayers.HasInstance()) { 
                Profile profile = SystemPlayers.m_instance.FindProfile(data.Name);
                if (profile != null) { 
                    SystemPlayers.m_instance.m_profiles.Remove(profile);
                }
            }
        }
    }

    /// <summary>
    /// Replaces any earlier set of delegates rather than adding to it; only one listener per event
    /// is kept.
    /// </summary>
    public void RegisterCallbacks(DelegatePlayerAssigned delegatePlayerAssigned,
        DelegatePlayerUnassigned delegatePlayerUnassigned, DelegatePlayerReassigned delegatePlayerReassigned)
    {
        m_delegatePlayerAssigned = delegatePlayerAssigned;
        m_delegatePlayerUnassigned = delegatePlayerUnassigned;
        m_delegatePlayerReassigned = delegatePlayerReassigned;
    }

    public void UnregisterCallbacks()
    {
        m_delegatePlayerAssigned = null;
        m_delegatePlayerUnassigned = null;
        m_delegatePlayerReassigned = null;
    }

    private List<Action> m_actionsOnAssignmentChange = new List<Action>();

    /// <summary>
    /// Every callback added here runs at the end of OnAssignmentChange, in the order added.
    /// </summary>
    public void RegisterAssignmentChangeCallback(Action callback)
    {
        m_actionsOnAssignmentChange.Add(callback);
    }

    /// <summary>
    /// Drops every callback whose delegate target is the given object, so all of a component's
    /// method callbacks go in one call.
    /// </summary>
    public void UnregisterAssignmentChangeChangeCallback(UnityEngine.Object obj)
    {
        m_actionsOnAssignmentChange.RemoveAll(toRemove => (UnityEngine.Object)toRemove.Target == obj);
    }

    /// <summary>
    /// First slot that is inactive or held by a bot, so a human may take over a bot's slot; -1 when
    /// every slot has a human.
    /// </summary>
    public int FindUnassignedPlayer()
    {
        for (int i = 0; i < m_maxPlayers; ++i)
        {
            if (!m_players[i].IsActive || m_players[i].IsBot)
            {
                return i;
            }
        }

        return -1;
    }

    public void UnassignAll()
    {
        for (int i = 0; i < m_maxPlayers; ++i)
        {
            UnassignPlayer(i);
        }
    }

    /// <summary>
    /// Puts a controller on a specific slot: any current occupant is removed first, then the
    /// controller is pulled off whatever other slot held it, so one controller maps to at most one
    /// slot.
    /// </summary>
    public void AssignPlayer(int playerId, eController controllerId)
    {
        if (playerId < 0 || playerId >= m_maxPlayers)
        {
            return;
        }

        if (GetPlayer(playerId).IsActive)
        {
            // Unassign the old player.
            UnassignPlayer(playerId);
        }

        // Unassigning clears this controller's bit, so the bit is set again below after the new
        // assignment.
        UnassignController(controllerId);

        m_players[playerId].AssignController(controllerId);
        m_assignedInputs.SetAt((int)controllerId);

        if (m_delegatePlayerAssigned != null)
        {
            m_delegatePlayerAssigned(playerId);
        }

        OnAssignmentChange();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Assigned " + controllerId + " to Player " + playerId);
        }
    }

    /// <summary>
    /// Puts a controller on a slot of the code's choosing; freeing the controller first means
    /// re-pressing with an assigned controller moves it rather than duplicating it.
    /// </summary>
    public void AssignPlayer(eController controllerId)
    {
        UnassignController(controllerId);

        int assignPlayerId = -1;
        // On that platform the slot index follows the controller index, for example controller 2
        // goes to slot 2, unless a human already holds it.
        if (Constants.PLATFORM_OUYA)
        {
            assignPlayerId = (int)controllerId;
        }

        if (assignPlayerId < 0 || (m_players[assignPlayerId].IsActive && !m_players[assignPlayerId].IsBot))
        {
            assignPlayerId = FindUnassignedPlayer();
        }

        // FindUnassignedPlayer may return a bot's slot; the bot is removed before the controller
        // takes it.
        if (m_players[assignPlayerId].IsBot)
        {
            // Unassign the old bot.
            UnassignPlayer(assignPlayerId);
        }

        m_players[assignPlayerId].AssignController(controllerId);
        m_assignedInputs.SetAt((int)controllerId);

        if (m_delegatePlayerAssigned != null)
        {
            m_delegatePlayerAssigned(assignPlayerId);
        }

        OnAssignmentChange();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Assigned " + controllerId + " to Player " + assignPlayerId);
        }
    }

    /// <summary>
    /// Any occupant, human or bot, is removed before the bot is placed, which also frees that
    /// slot's controller bit.
    /// </summary>
    public void AssignBot(int playerId)
    {
        if (playerId < 0 || playerId >= m_maxPlayers)
        {
            return;
        }

        UnassignPlayer(playerId);

        m_players[playerId].AssignBot();

        if (m_delegatePlayerAssigned != null)
        {
            m_delegatePlayerAssigned(playerId);
        }

        OnAssignmentChange();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Assigned Bot to Player " + playerId);
        }
    }

    /// <summary>
    /// Unlike the local paths, this neither unassigns the slot first nor sets a bit in
    /// m_assignedInputs.
    /// </summary>
    public void AssignNetworkPlayer(int playerId, eController controllerId, NetworkPlayer networkPlayer)
    {
        if (playerId < 0 || playerId >= m_maxPlayers)
        {
            return;
        }

        m_players[playerId].AssignNetworkPlayer(networkPlayer, controllerId);

        if (m_delegatePlayerAssigned != null)
        {
            m_delegatePlayerAssigned(playerId);
        }

        OnAssignmentChange();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Assigned network player " + networkPlayer + " to Player " + playerId);
        }
    }

    /// <summary>
    /// Every slot owned by the peer is cleared through Unassign directly, so the unassigned
    /// delegate is not invoked and input bits are left as they are; the change hook runs once even
    /// if several slots were cleared.
    /// </summary>
    public void UnassignNetworkPlayer(NetworkPlayer networkPlayer)
    {
        bool changed = false;
        for (int i = 0; i < m_maxPlayers; ++i)
        {
            if (m_players[i].NetworkPlayer == networkPlayer)
            {
                m_players[i].Unassign();
                changed = true;
            }
        }

        if (changed)
        {
            OnAssignmentChange();
        }
    }

    /// <summary>
    /// None and Count are not real controllers, so they are ignored; otherwise every slot using the
    /// controller is unassigned.
    /// </summary>
    public void UnassignController(eController controllerId)
    {
        if (controllerId == eController.None || controllerId == eController.Count)
        {
            return;
        }

        for (int i = 0; i < m_maxPlayers; ++i)
        {
            if (m_players[i].ControllerId == controllerId)
            {
                UnassignPlayer(i);
            }
        }
    }

    /// <summary>
    /// Clears the slot locally, then tells the other peers; their RpcUnassign calls only the
    /// internal method, so the message is not sent back.
    /// </summary>
    public void UnassignPlayer(int playerId)
    {
        UnassignPlayerInternal(playerId);

        if (Utils.IsOnline)
        {
            networkView.RPC("RpcUnassign", RPCMode.Others, playerId);
        }
    }

    /// <summary>
    /// Reads the bit set when the controller was assigned; None and Count always report false.
    /// </summary>
    public bool GetInputAssigned(eController controllerId)
    {
        if (controllerId == eController.None || controllerId == eController.Count)
        {
            return false;
        }
        return m_assignedInputs.IsSet((int)controllerId);
    }

    /// <summary>
    /// True once any active player reaches level 10 or more.
    /// </summary>
    public bool GetHasPortalOpened()
    {
        foreach (PlayerData player in m_players)
        {
            if (player.IsActive && player.Level >= 10)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lets each slot finish the level, then records the hero's health so the next level can start
    /// from it.
    /// </summary>
    public void OnLevelComplete()
    {
        foreach (PlayerData player in m_players)
        {
            if (player != null)
            {
                player.OnLevelComplete();
            }
        }

        if (m_hero != null && m_hero.GameObject != null)
        {
            m_heroHealth = m_hero.GameObject.GetComponent<Health>().GetHealthCurrent();
        }
    }

    /// <summary>
    /// Bot purchases happen before the slots' own level-start handling.
    /// </summary>
    public void OnLevelStart()
    {
        if (SystemMenu.GetAttractMode())
        {
            // Buy stuff for the bots.
            SetupAttractModePurchasables();
        }

        foreach (PlayerData player in m_players)
        {
            if (player != null)
            {
                player.OnLevelStart();
            }
        }
    }

    public void OnHeroChange()
    {
        foreach (PlayerData player in m_players)
        {
            if (player != null)
            {
                player.OnHeroChange();
            }
        }
    }

    /// <summary>
    /// Fills every slot with a bot and grows it to a random level. Range on ints excludes the top,
    /// so minLevel is 1 to 5, and with minLevel 3 the cap is 6 and each bot reaches level 3, 4 or
    /// 5.
    /// </summary>
    public void StartAttractMode()
    {
        int minLevel = UnityEngine.Random.Range(1, 6);
        int maxLevel = Mathf.Min(9, minLevel + 3);

        for (int i = 0; i < m_maxPlayers; ++i)
        {
            AssignBot(i);

            PlayerData player = m_players[i];

            int toLevel = UnityEngine.Random.Range(minLevel, maxLevel);
            // Levels are reached one XP at a time until the target level.
            while (player.Level < toLevel)
            {
                player.OnCollectXP(1);
            }
            // Vitae scales with the shared minimum level, for example minLevel 2 gives 4 times
            // VitaePerLevel, before evolving as far as it allows.
            player.OnVitaeCollected((float)minLevel * SystemBalance.VitaePerLevel * 2);
            while (player.EvolveRandomMonster()) { }
            // Gold grows with each bot's own level: a level 5 bot gets 200.
            player.OnGoldCollected(40 * toLevel);
        }
    }

    public void EndAttractMode()
    {
        UnassignAll();
    }

    /// <summary>
    /// For each slot: from six drawn weapons the costliest one the bot allows and can afford is
    /// kept and paid once, then it buys at most one spell from two draws, any affordable potions
    /// from three draws and artifacts from two, and ends with 5 to 29 spare gold.
    /// </summary>
    private void SetupAttractModePurchasables()
    {
        for (int i = 0; i < m_maxPlayers; ++i)
        {
            PlayerData player = m_players[i];

            float curPrice = 0;
            for (int w = 0; w < 6; ++w)
            {
                GameObject newWeapon = SystemLevel.GetWeaponsGroup().GetObject();

                if (newWeapon)
                {
                    Weapon weapon = newWeapon.GetComponent<Weapon>();
                    WeaponData data = new WeaponData();
                    data.Init(weapon);
                    // The weapon may cost exactly the bot's gold, while the powerups below must
                    // cost strictly less.
                    if (weapon != null && data.GetShouldBotsPurchase() &&
                        data.GetCost() > curPrice && data.GetCost() <= player.Gold)
                    {
                        player.GameData.SetWeaponData(data);
                        curPrice = data.GetCost();
                    }
                }
            }
            // Only the chosen weapon is paid for; zero when nothing qualified.
            player.SpendGold(curPrice);

            for (int sp = 0; sp < 2; ++sp)
            {
                GameObject newSpell = SystemLevel.GetSpellsGroup().GetObject();
                if (newSpell)
                {
                    Powerup spell = newSpell.GetComponent<Powerup>();
                    if (spell != null && spell.GetShouldBotsPurchase() && spell.GetCost() < player.Gold)
                    {
                        player.SpendGold(spell.GetCost());
                        spell.Collect(player, false);
                        // Stops at the first spell bought, so each bot gets at most one.
                        break;
                    }
                }
            }

            for (int m = 0; m < 3; ++m)
            {
                GameObject newMagicitem = SystemLevel.GetPotionsGroup().GetObject();
                if (newMagicitem)
                {
                    Powerup item = newMagicitem.GetComponent<Powerup>();
                    if (item != null && item.GetShouldBotsPurchase() && item.GetCost() < player.Gold)
                    {
                        player.SpendGold(item.GetCost());
                        item.Collect(player, false);
                    }
                }
            }

            for (int a = 0; a < 2; ++a)
            {
                GameObject newArtifact = SystemLevel.GetArtifactsGroup().GetObject();
                if (newArtifact)
                {
                    Powerup artifact = newArtifact.GetComponent<Powerup>();
                    if (artifact != null && artifact.GetShouldBotsPurchase() && artifact.GetCost() < player.Gold)
                    {
                        player.SpendGold(artifact.GetCost());
                        artifact.Collect(player, false);
                    }
                }
            }

            player.OnGoldCollected(UnityEngine.Random.Range(5, 30));
        }
    }

    /// <summary>
    /// The same routine saves and loads: the count is synced first, and on load it drives how many
    /// fresh Profile objects are read.
    /// </summary>
    public void Sync(SaveHelper save)
    {
        int profCount = m_profiles.Count;
        save.Sync(STR_SAVE_PROFILE, ref profCount);
        if (save.GetLoading()) {
            m_profiles.Clear();
        }

        for (int i = 0; i < profCount; i++) {
            Profile profile = save.GetLoading() ? new Profile() : m_profiles[i];
            save.Sync(STR_SAVE_PROFILE + i + STR_SAVE_NAME, ref profile.m_name);
            save.Sync(STR_SAVE_PROFILE + i + STR_SAVE_CONTROLLER, ref profile.m_lastController);
            save.Sync(STR_SAVE_PROFILE + i + STR_SAVE_TIMESTAMP, ref profile.m_timestampLastSeen);
            // Loaded entries with no name are dropped, so the list can end up shorter than the
            // saved count.
            if (save.GetLoading() && !String.IsNullOrEmpty(profile.m_name)) { 
                m_profiles.Add(profile);
            }
        }
    }

    /// <summary>
    /// The singleton must be set before Reset and before anything reads m_instance; the object
    /// survives scene loads so slots persist between levels.
    /// </summary>
    private void Awake()
    {
        SetSingleton();

        DontDestroyOnLoad(this);

        Reset();

        SystemMain.RegisterSaveable(this);
    }

    /// <summary>
    /// During shutdown SystemMain may already be gone, so unregistering is skipped.
    /// </summary>
    void OnDestroy()
    {
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }

        if (Singleton<SystemMain>.HasInstance())
        {
            SystemMain.UnregisterSaveable(this);
        }
    }

    /// <summary>
    /// Each slot is ticked before debug input is read.
    /// </summary>
    private void Update()
    {
        foreach (PlayerData data in m_players)
        {
            if (data != null)
            {
                data.Update();
            }
        }

        UpdateDebugKeys();
    }

    /// <summary>
    /// Debug-only: Tab with a digit moves Keyboard1 onto slots 0 to 3 or puts bots there; in debug
    /// builds joystick button 6 moves Controller1 to the next slot with a living player.
    /// </summary>
    private void UpdateDebugKeys()
    {
        if (!SystemDebug.Enabled)
        {
            return;
        }

        // DEBUG way to assign players with tab-1,2,3,4 and bots with tab-7,8,9,0
        if (Input.GetKey(KeyCode.Tab))
        {
            // Because AssignPlayer frees the controller from its old slot, the keyboard moves
            // instead of being copied; slots beyond m_maxPlayers are ignored by its range check.
            if (Input.GetKeyDown(KeyCode.Alpha1))
            {
                AssignPlayer(0, eController.Keyboard1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha2))
            {
                AssignPlayer(1, eController.Keyboard1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha3))
            {
                AssignPlayer(2, eController.Keyboard1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha4))
            {
                AssignPlayer(3, eController.Keyboard1);
            }

            if (Input.GetKeyDown(KeyCode.Alpha7))
            {
                AssignBot(0);
            }
            if (Input.GetKeyDown(KeyCode.Alpha8))
            {
                AssignBot(1);
            }
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                AssignBot(2);
            }
            if (Input.GetKeyDown(KeyCode.Alpha0))
            {
                AssignBot(3);
            }
        }

        if (Debug.isDebugBuild)
        {
            if (Input.GetKeyDown(KeyCode.Joystick1Button6))
            {
                m_assignedInputs.SetAt((int)eController.Controller1);
                // Starts from the last slot holding Controller1, or -1 so the search begins at
                // slot 0.
                int lastPlayerIndex = -1;
                for (int i = 0; i < m_maxPlayers; ++i)
                {
                    if (m_players[i].ControllerId == eController.Controller1)
                    {
                        lastPlayerIndex = i;
                    }
                }
                // Walks the slots in order with wrap-around: from slot 1 of 4 it tries 2, 3, 0 and
                // then 1.
                for (int i = 0; i < m_maxPlayers; ++i)
                {
                    lastPlayerIndex += 1;
                    if (lastPlayerIndex >= m_maxPlayers)
                    {
                        lastPlayerIndex = 0;
                    }

                    if (m_players[lastPlayerIndex].GameObject != null && m_players[lastPlayerIndex].IsAlive)
                    {
                        AssignPlayer(lastPlayerIndex, eController.Controller1);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds a text dump of each active slot's modifiers, logs it and writes it to a file named
    /// after the games-played count, appending a, b, c and so on until the name is unused.
    /// </summary>
    public void DebugPrintModifiers()
    {
        string str = "---------------------------------------\nPlayer Modifiers: \n";
        foreach (PlayerData player in m_players)
        {
            str += " - " + player.Name + ":\n";
            if (player != null && player.IsActive)
            {
                str += player.GameData.DebugGetModifiersString();
            }
        }
        Debug.Log(str);

        string fileName = "PlrModifiers" + SystemUnlocks.GetNumGamesPlayed() + ".stats";
        char postfix = 'a';
        while (File.Exists(fileName))
        {
            fileName = "PlrModifiers" + SystemUnlocks.GetNumGamesPlayed() + postfix + ".stats";
            ++postfix;
        }
        StreamWriter w = File.CreateText(fileName);
        w.Write(str);
        w.Close();
    }

    /// <summary>
    /// Subtracting a's timestamp from b's gives a negative result when a is newer, so List.Sort
    /// puts the most recent profile first.
    /// </summary>
    int CompareProfiles(Profile a, Profile b) {
        return b.m_timestampLastSeen - a.m_timestampLastSeen; // Most recent first
    }

    /// <summary>
    /// Sorts the shared list in place and returns the newest profile last seen with this
    /// controller, or null.
    /// </summary>
    public string GetProfileNameForInput(eController controllerId) {
        if (m_profiles.Count <= 0) {
            return null;
        }

        m_profiles.Sort(CompareProfiles);
        for (int i = 0; i < m_profiles.Count; i++) {
            Profile profile = m_profiles[i];
            if (profile.m_lastController == (int)controllerId) {
                return profile.m_name;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns all names newest first, with the newest profile for this controller moved to the
    /// front. Example: sorted A, B, C with B matching gives B, A, C; with no match the result is
    /// plain recency order.
    /// </summary>
    public string[] GetProfileNamesOrdered(eController controllerId) {
        if (m_profiles.Count <= 0) {
            return null;
        }

        string[] toRet = new string[m_profiles.Count];
        m_profiles.Sort(CompareProfiles);

        int mostRecentInputProfile = -1;
        for (int i = 0; i < m_profiles.Count; i++) {
            Profile profile = m_profiles[i];
            if (profile.m_lastController == (int)controllerId) {
                mostRecentInputProfile = i;
                toRet[0] = profile.m_name;
                break;
            }
        }
        for (int i = 0; i < m_profiles.Count; i++) {
            Profile profile = m_profiles[i];
            // Profiles ahead of the match shift one place down to make room at index 0; those
            // after it keep their index, so no entry is lost.
            if (i < mostRecentInputProfile) {
                toRet[i + 1] = profile.m_name;
            }
            else if (i > mostRecentInputProfile) {
                toRet[i] = profile.m_name;
            }
        }
        return toRet;
    }

    /// <summary>
    /// Creates or refreshes a profile for each active slot that has a controller and a name,
    /// stamping the time and controller, then saves at once.
    /// </summary>
    public void OnPlayersConfirmed() {
        for (int i = 0; i < m_maxPlayers; ++i) {
            PlayerData player = m_players[i];
            if (player.IsActive && (int)player.ControllerId >= 0 && !String.IsNullOrEmpty(player.Name)) {
                Profile profile = FindProfile(player.Name);
                if (profile == null) {
                    profile = new Profile();
                    profile.m_name = player.Name;
                    m_profiles.Add(profile);
                }
                profile.m_timestampLastSeen = Utils.GetUnixTimestamp();
                profile.m_lastController = (int)player.ControllerId;
            }
        }
        SystemMain.Save();
    }

    /// <summary>
    /// Exact, case-sensitive name match; returns the first hit or null.
    /// </summary>
    Profile FindProfile(string name) {
        for (int i = 0; i < m_profiles.Count; i++) {
            Profile profile = m_profiles[i];
            if (profile.m_name == name) {
                return profile;
            }
        }
        return null;
    }

    /// <summary>
    /// Reference comparison against the configured starting monster objects.
    /// </summary>
    public static bool IsStartingMonster(GameObject player)
    {
        GameObject[] startMon = Constants.Get.m_startingMonsters;
        for (int i = 0; i < startMon.Length; ++i)
        {
            if (startMon[i] == player)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Searches each starting monster's evolve tree in turn and returns the first monster found
    /// that evolves directly into target, or null.
    /// </summary>
    public static Player CalculateEvolveParent(Player target)
    {
        Player toRet = null;
        GameObject[] startMon = Constants.Get.m_startingMonsters;
        for (int i = 0; i < startMon.Length; ++i)
        {
            toRet = CalculateEvolveParent(target, startMon[i].GetComponent<Player>());
            if (toRet != null)
            {
                break;
            }
        }
        return toRet;
    }

    /// <summary>
    /// Depth-first search; a locked monster stops the search down its branch, so parents reachable
    /// only through locked entries are not found. Example: with A to B to C, target C returns B.
    /// </summary>
    private static Player CalculateEvolveParent(Player target, Player current)
    {
        if (current == null)
        {
            return null;
        }

        if (SystemUnlocks.GetLocked(current.gameObject))
        {
            return null;
        }

        Player toRet = null;
        foreach (Player evolveTo in current.GetEvolveTo())
        {
            if (evolveTo == target)
            {
                toRet = current;
            }
            else
            {
                toRet = CalculateEvolveParent(target, evolveTo);
            }
            if (toRet != null)
            {
                break;
            }
        }
        
        return toRet;
    }

    /// <summary>
    /// Call once per frame: polls controller indices 0 to 8 for an assignment press and returns
    /// true when a local assignment happened this call.
    /// </summary>
    public bool CheckAssignmentInput(bool allowMouse, bool allowAnyButton)
    {
        m_timeSinceAssign += Time.deltaTime;
        bool changed = false;
        if (GetNumHumanPlayers() < GetMaxPlayers())
        {
            for (int i = 0; i < 9; i++)
            {
                eController newToAssign = (eController)i;
                if (SystemInput.GetAssignmentInputDown(newToAssign, allowMouse, allowAnyButton))
                {
                    // Offline presses are queued and the clock restarts, so presses close together
                    // delay handling until input settles.
                    if (Utils.IsOffline)
                    {
                        m_toAssign.Add(newToAssign);
                        m_timeSinceAssign = 0;
                    }
                    else if (Network.isServer)
                    {
                        // The server assigns its own controllers directly to a free slot on every
                        // peer, skipping controllers it already owns.
                        if (!IsControllerAssignedTo(newToAssign, Network.player))
                        {
                            int newPlayer = SystemPlayers.m_instance.FindUnassignedPlayer();
                            networkView.RPC("RpcAssign", RPCMode.All, newPlayer, newToAssign, Network.player);
                        }
                    }
                    else
                    {
                        // Clients cannot pick a slot, so they ask the server, which replies
                        // through RpcAssign.
                        networkView.RPC("RpcRequestAssign", RPCMode.Server, newToAssign);
                    }
                }
            }
        }

        if (m_toAssign.Count > 0 && m_timeSinceAssign > 0.04f) // Some dumb hack to protect against double-assignments
        {
            // Only the first queued controller is handled and the rest are discarded; one already
            // holding a slot is ignored.
            eController newToAssign = m_toAssign[0];
            if (!SystemPlayers.m_instance.GetInputAssigned(newToAssign))
            {
                changed = true;
                Get.AssignPlayer(newToAssign);
            }
            m_toAssign.Clear();
            m_timeSinceAssign = 0;
        }
        return changed;
    }

    /// <summary>
    /// Counts are invalidated first so GetActivePlayers recounts before SystemBalance sees it, and
    /// modifiers are rebuilt after SystemBalance has updated.
    /// </summary>
    private void OnAssignmentChange()
    {
        RecalcNumActivePlayers();
        SystemBalance.OnActivePlayersChanged(SystemPlayers.GetActivePlayers());
        ReapplyBaseModifiers();

        foreach (Action callback in m_actionsOnAssignmentChange) {
            callback();
        }
    }

    /// <summary>
    /// Clears everything filed under the shared key before adding, so repeated assignment changes
    /// never stack the same modifiers.
    /// </summary>
    private void ReapplyBaseModifiers()
    {
        foreach (PlayerData data in m_players)
        {
            if (data != null)
            {
                data.GameData.RemoveModifiers(STRING_NUMPLRS);
                data.GameData.AddModifier(STRING_NUMPLRS, new PlayerModifier
                {
                    m_value = SystemBalance.HeroHealth,
                    m_priority = -128f // Should be applied first so that rest of the modifiers has a proper health in case hero HP modifier changed
                });
                data.GameData.AddModifier(STRING_NUMPLRS, new PlayerModifier
                {
                    m_modify = PlayerModifier.eType.MonsterHealth,
                    m_value = SystemBalance.MonsterHealthMultiplier,
                    m_type = ValueModifier.eModifierType.Multiply,
                    m_priority = -128f // Should be applied first so that rest of the modifiers has a proper health in case hero HP modifier changed
                });

                // Balance-defined modifiers go under the same key, so the next reapply removes
                // them too.
                PlayerModifier[] custom = SystemBalance.PlayerModifiers;
                foreach (PlayerModifier modifier in custom)
                {
                    data.GameData.AddModifier(STRING_NUMPLRS, modifier);
                }
            }
        }
    }

    /// <summary>
    /// Runs on the server; the chosen slot is sent to every peer, including the server, together
    /// with the sender's identity.
    /// </summary>
    [RPC]
    void RpcRequestAssign(int controllerId, NetworkMessageInfo info)
    {
        int newPlayer = SystemPlayers.m_instance.FindUnassignedPlayer();
        if (newPlayer >= 0)
        {
            networkView.RPC("RpcAssign", RPCMode.All, newPlayer, controllerId, info.sender);
        }
    }

    [RPC]
    void RpcAssign(int playerId, int controllerId, NetworkPlayer networkPlayer)
    {
        SystemPlayers.m_instance.AssignNetworkPlayer(playerId, (eController)controllerId, networkPlayer);
    }

    /// <summary>
    /// Applies a peer's unassign locally without sending it on again.
    /// </summary>
    [RPC]
    void RpcUnassign(int playerId)
    {
        UnassignPlayerInternal(playerId);
    }

    /// <summary>
    /// Inactive and out-of-range slots are ignored, so no callbacks fire for them. The controller
    /// bit is cleared before the slot forgets its controller.
    /// </summary>
    private void UnassignPlayerInternal(int playerId)
    {
        if (playerId < 0 || playerId >= m_maxPlayers)
        {
            return;
        }

        if (!m_players[playerId].IsActive)
        {
            return;
        }

        int controllerId = (int)m_players[playerId].ControllerId;
        // Bots and other slots without a real controller carry a negative id and have no bit to
        // clear.
        if (controllerId >= 0)
        {
            m_assignedInputs.UnsetAt(controllerId);
        }

        m_players[playerId].Unassign();

        OnAssignmentChange();

        if (Debug.isDebugBuild)
        {
            Debug.Log("Unassigned Player " + playerId);
        }

        if (m_delegatePlayerUnassigned != null)
        {
            m_delegatePlayerUnassigned(playerId);
        }

        RecalcNumActivePlayers();

        // Any pending queued assignment is dropped whenever a slot is freed.
        m_toAssign.Clear();
    }

    /// <summary>
    /// A match needs both the same controller and the same network peer, since peers can use the
    /// same controller index.
    /// </summary>
    private bool IsControllerAssignedTo(eController controllerId, NetworkPlayer networkPlayer)
    {
        for (int i = 0; i < m_maxPlayers; ++i)
        {
            if (m_players[i].ControllerId == controllerId && m_players[i].NetworkPlayer == networkPlayer)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// -1 marks the cached count as stale; GetActivePlayers recounts on the next read.
    /// </summary>
    private int m_numActivePlayers = -1;
    private int m_numHumanPlayers = -1;
    /// <summary>
    /// Controllers pressed offline that wait for CheckAssignmentInput's delay before being
    /// assigned.
    /// </summary>
    private List<eController> m_toAssign = new List<eController>();

    /// <summary>
    /// Only marks the counts stale; the recount happens lazily in the getters.
    /// </summary>
    private void RecalcNumActivePlayers()
    {
        m_numActivePlayers = -1;
        m_numHumanPlayers = -1;
    }
}

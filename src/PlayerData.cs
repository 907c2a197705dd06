/*
 * Keeps everything about one player slot: where its input comes from (a controller or a bot), the
 * object it currently controls and whether that is the hero, its currencies, its stats and its
 * hero upgrades. Every stat change goes through IncrementLifeStat, which adds the same amount to
 * the per-life, per-level and whole-game stat sets. Each currency balance is read back as earned
 * minus spent from the game set. After construction, one of the Assign methods activates the slot;
 * AssignController and AssignBot also pick a random deity through SetDeity. Update then runs each
 * frame, and the level, spawn and death callbacks reset the life and level sets or fold them into
 * the max records. PlayerMonsterData holds one monster prefab that can step along its evolve list,
 * and PlayerModifier is a serializable record of which value to change and how.
 */
using UnityEngine;

using ex2D.Detail;

[System.Serializable]
public class PlayerData
{
    private static readonly NetworkPlayer NETWORK_PLAYER_EMPTY = new NetworkPlayer();

	//---------------------------------------
	// Members:
	//---------------------------------------
	private PlayerSetup m_setup = null;
	private PlayerGameData m_gameData = null;
    private PlayerBotData m_botData = null;

    /// <summary>
    /// Whole-game totals; Favour, Gold, Vitae, Ectoplasm, XP, Level and LevelTokens are all
    /// computed from this set.
    /// </summary>
    private PlayerStats m_statsGame = new PlayerStats();
    /// <summary>
    /// Per-stat best values of m_statsLevel, updated only in OnLevelComplete.
    /// </summary>
    private PlayerStats m_statsLevelMax = new PlayerStats();
    /// <summary>
    /// Per-stat best values of m_statsLife, updated when the player dies and when a level
    /// completes.
    /// </summary>
    private PlayerStats m_statsLifeMax = new PlayerStats();
    /// <summary>
    /// Stats since the last OnLevelStart.
    /// </summary>
    private PlayerStats m_statsLevel = new PlayerStats();
    /// <summary>
    /// Stats since the last death; reset in OnPlayerDied.
    /// </summary>
    private PlayerStats m_statsLife = new PlayerStats();

	/// <summary>
	/// Set by the Assign methods and cleared by Unassign; Update does nothing while this is false.
	/// </summary>
	private bool m_active = false;
	private bool m_isHero = false;
	private GameObject m_playerObject = null;
	private bool m_alive = false;

	private string m_name =  string.Empty;
	private int m_playerId = -1;
	private eController m_controllerId = eController.None;

	/// <summary>
	/// Only meaningful while m_hasNetworkPlayer is true; Unassign clears the flag but leaves this
	/// value in place.
	/// </summary>
	private NetworkPlayer m_networkPlayer = new NetworkPlayer();
	private bool m_hasNetworkPlayer = false;

    private PlayerTuteManager m_tuteManager = new PlayerTuteManager();

	//---------------------------------------
	// Constructor(s):
	//---------------------------------------
	public PlayerData(int playerId, PlayerSetup setup, int numPlayerMonsters)
	{
		m_playerId = playerId;
		m_active = false;
		m_isHero = false;
		m_alive = false;
		m_controllerId = eController.None;
		m_setup = setup;
		m_name = string.Empty;

		// Game data is created first because the weapon and powerup steps below write into it.
		m_gameData = new PlayerGameData(numPlayerMonsters);

        WeaponData wd = new WeaponData();
        wd.Init(Constants.Get.m_startingWeapons.GetSpawnItem().m_object.GetComponent<Weapon>());
        m_gameData.SetWeaponData(wd);
        if (Constants.Get.m_startingPowerup != null)
        {
            Constants.Get.m_startingPowerup.Collect(this, false);
        }

        // Counts level 1 in all three stat sets, so LevelTokens starts at 1 - 0 - 1 = 0 and the
        // first token comes with level 2.
        IncrementLifeStat(PlayerStats.eStat.Level, 1.0f);

        m_tuteManager.Initialise(this);
	}

    public PlayerStats StatsGame
    {
        get { return m_statsGame; }
    }

    public PlayerStats StatsLevelMax
    {
        get { return m_statsLevelMax; }
    }

    public PlayerStats StatsLifeMax
    {
        get { return m_statsLifeMax; }
    }

    public PlayerStats StatsLevel
    {
        get { return m_statsLevel; }
    }

    public PlayerStats StatsLife
    {
        get { return m_statsLife; }
    }

    public string Name
    {
        get { return m_name; }
    }

    public PlayerSetup Setup
    {
        get { return m_setup; }
    }

    public PlayerGameData GameData
    {
        get { return m_gameData; }
    }

    public PlayerBotData BotData
    {
        get { return m_botData; }
    }

    public bool IsActive
    {
        get { return m_active; }
    }

    public bool IsHero
    {
        get { return m_isHero; }
    }

    public bool IsBot
    {
        get { return m_botData != null; }
    }

    public GameObject GameObject
    {
        get { return m_playerObject; }
    }

    public bool IsAlive
    {
        get { return m_alive; }
    }

    public NetworkPlayer NetworkPlayer
    {
        get { return m_networkPlayer; }
    }

    public bool IsNetworkPlayer
    {
        get { return m_hasNetworkPlayer; }
    }

    /// <summary>
    /// True for players with no network player (local controllers and bots) and for the network
    /// player that is this machine's Network.player.
    /// </summary>
    public bool IsLocalPlayer
    {
        get { return !m_hasNetworkPlayer || m_networkPlayer == Network.player; }
    }
    public int Id
    {
        get { return m_playerId; }
    }

    public eController ControllerId
    {
        get { return m_controllerId; }
    }

    /// <summary>
    /// Every input getter follows this pattern: a bot, when present, supplies the input; otherwise
    /// SystemInput is read for the assigned controller.
    /// </summary>
    public Vector2 GetInputMove()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputMove();
        }

        return SystemInput.InputAxes(m_controllerId);
    }

    public bool GetInputDownAction()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputDownAction();
        }

        return SystemInput.InputDown(eInput.Action, m_controllerId);
    }

    public bool GetInputDownBack()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputDownBack();
        }

        // Back is read from eInput.Alt in the Down, Up and held getters alike.
        return SystemInput.InputDown(eInput.Alt, m_controllerId);
    }

    public bool GetInputDownStart()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputDownStart();
        }

        return SystemInput.InputDown(eInput.Start, m_controllerId);
    }

    public bool GetInputUpAction()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputUpAction();
        }

        return SystemInput.InputUp(eInput.Action, m_controllerId);
    }

    public bool GetInputUpBack()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputUpBack();
        }

        return SystemInput.InputUp(eInput.Alt, m_controllerId);
    }

    public bool GetInputUpStart()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputUpStart();
        }

        return SystemInput.InputUp(eInput.Start, m_controllerId);
    }

    public bool GetInputAction()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputAction();
        }

        return SystemInput.InputState(eInput.Action, m_controllerId);
    }

    public bool GetInputBack()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputBack();
        }

        return SystemInput.InputState(eInput.Alt, m_controllerId);
    }

    public bool GetInputStart()
    {
        if (m_botData != null)
        {
            return m_botData.GetInputStart();
        }

        return SystemInput.InputState(eInput.Start, m_controllerId);
    }

    public float Favour
    {
        // Balance as earned minus spent; for example 10 earned and 4 spent gives 6. The other
        // currencies below are computed the same way.
        get { return m_statsGame.GetStat(PlayerStats.eStat.FavourEarned) - m_statsGame.GetStat(PlayerStats.eStat.FavourSpent); }
    }

    public float Vitae
    {
        get { return m_statsGame.GetStat(PlayerStats.eStat.VitaeEarned) - m_statsGame.GetStat(PlayerStats.eStat.VitaeSpent); }
    }

    public float Gold
    {
        get { return m_statsGame.GetStat(PlayerStats.eStat.GoldEarned) - m_statsGame.GetStat(PlayerStats.eStat.GoldSpent); }
    }

    public float Ectoplasm
    {
        get { return m_statsGame.GetStat(PlayerStats.eStat.EctoplasmEarned) - m_statsGame.GetStat(PlayerStats.eStat.EctoplasmSpent); }
    }

    public float XP
    {
        get { return m_statsGame.GetStat(PlayerStats.eStat.XPEarned) - m_statsGame.GetStat(PlayerStats.eStat.XPSpent); }
    }

    public float XPRequired
    {
        // The XP needed for the next level is the curve evaluated at the current Level, so it
        // changes as Level rises.
        get { return SystemBalance.XPCurve.Evaluate(m_statsGame.GetStat(PlayerStats.eStat.Level)); }
    }

    public float Level
    {
        get { return m_statsGame.GetStat(PlayerStats.eStat.Level); }
    }

    public float LevelTokens
    {
        // The starting level is not a token: a player at level 4 who has spent 2 tokens has 4 - 2
        // - 1 = 1 left.
        get { return m_statsGame.GetStat(PlayerStats.eStat.Level) - m_statsGame.GetStat(PlayerStats.eStat.LevelSpent) - 1.0f; }
    }

    public int BossAttempts
    {
        // The stat is a float, so it is floored to return whole attempts.
        get { return Mathf.FloorToInt(m_statsGame.GetStat(PlayerStats.eStat.BossAttempts)); }
    }

    public int GetGoldForFavour()
    {
        // Uses the same formula as ConvertFavourToGold but spends nothing, so it can preview the
        // result.
        return Mathf.FloorToInt(Favour * SystemBalance.GoldPerFavour);
    }

    /// <summary>
    /// The gold is computed from the full balance before that balance is marked spent. Any fraction
    /// is lost: with 3.3 Favour and 2 gold per favour, 6.6 floors to 6 and all 3.3 Favour is spent.
    /// The gold is returned, not added to Gold.
    /// </summary>
    public int ConvertFavourToGold()
    {
        int gold = Mathf.FloorToInt(Favour * SystemBalance.GoldPerFavour);
        IncrementLifeStat(PlayerStats.eStat.FavourSpent, Favour);

        return gold;
    }

    public bool SpendFavour(float amount)
    {
        // Spending exactly the whole balance is allowed; only an amount above the balance is
        // refused, and then nothing is recorded.
        if (amount > Favour)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.FavourSpent, amount);

        return true;
    }

    public void OnVitaeCollected(float amount)
    {
        IncrementLifeStat(PlayerStats.eStat.VitaeEarned, amount);
    }

    public bool SpendVitae(float amount)
    {
        if (amount > Vitae)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.VitaeSpent, amount);

        return true;
    }

    public void OnGoldCollected(float amount)
    {
        IncrementLifeStat(PlayerStats.eStat.GoldEarned, amount);
    }

    public bool SpendGold(float amount)
    {
        if (amount > Gold)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.GoldSpent, amount);

        return true;
    }

    public void OnEctoplasmCollected(float amount)
    {
        // The pickup is scaled first, and then the result is clamped to the deity- or
        // powerup-modified maximum.
        amount = SystemBalance.EctoplasmPerPickup * amount;

        float ectoplasmMax = GameData.Modify(PlayerModifier.eType.EctoplasmMax, SystemBalance.EctoplasmMax);
        float total = Ectoplasm + amount;

        // Only the part below the cap is kept; for example, with a cap of 10, a balance of 8 and 3
        // scaled, the total of 11 trims the amount to 2.
        if (total > ectoplasmMax)
        {
            amount -= (total - ectoplasmMax);
        }

        // At or above the cap the trimmed amount is zero or negative, so nothing is recorded and
        // the balance is never lowered here.
        if (amount > 0.0f)
        {
            IncrementLifeStat(PlayerStats.eStat.EctoplasmEarned, amount);
        }
    }

    public bool SpendEctoplasm(float amount)
    {
        if (amount > Ectoplasm)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.EctoplasmSpent, amount);

        return true;
    }

    public bool CanSpawnFodder()
    {
        return Ectoplasm >= SystemBalance.EctoplasmFodderCost;
    }

    public void OnFodderSpawned()
    {
        // Callers are expected to check CanSpawnFodder first, since the result of SpendEctoplasm
        // is not used.
        SpendEctoplasm(SystemBalance.EctoplasmFodderCost);
    }

    public int GetFodderAvailable()
    {
        // Whole spawns the balance can pay for; for example, 7 ectoplasm at a cost of 2 gives 3.
        return Mathf.FloorToInt(Ectoplasm / SystemBalance.EctoplasmFodderCost);
    }

    public void OnBossEncounterStarted()
    {
        IncrementLifeStat(PlayerStats.eStat.BossAttempts, 1.0f);
    }

	public void SetName(string name)
	{
		m_name = name;
	}

    /// <summary>
    /// Reapplies everything a deity grants, so it can run again when the deity changes. The weapon
    /// is replaced only when no object is assigned or the player is not the hero, which keeps the
    /// weapon of a living hero. Powerups are cleared and then granted in order: the global starting
    /// powerup, the debug list in development builds, then the deity's own.
    /// </summary>
    public void SetDeity(Deity deity)
    {
        GameData.SetDeity(deity);

        m_gameData.SetStartingMonsters(deity.GetStartingMonsters());

        if (m_playerObject == null || m_isHero == false)
        {
            if (deity.GetStartingWeapon() != null)
            {
                WeaponData wd = new WeaponData();
                wd.Init(deity.GetStartingWeapon());
                m_gameData.SetWeaponData(wd);
            }
            else
            {
                WeaponData wd = new WeaponData();
                wd.Init(Constants.Get.m_startingWeapons.GetSpawnItem().m_object.GetComponent<Weapon>());
                m_gameData.SetWeaponData(wd);
            }

        }

        m_gameData.ClearPowerups();

        if (Constants.Get.m_startingPowerup != null)
        {
            Constants.Get.m_startingPowerup.Collect(this, false);
        }

        if(Debug.isDebugBuild)
        {
            foreach (Powerup pickup in Constants.Get.m_debugPowerupStartList)
            {
                pickup.Collect(this, false);
            }
        }

        foreach (Powerup pickup in deity.GetStartingPowerups())
        {
            pickup.Collect(this, false);
        }

        // modifiers
        {
            // Old deity modifiers are removed under the same key before the new ones are added, so
            // repeated calls do not stack them.
            m_gameData.RemoveModifiers("deity");

            foreach (PlayerModifier modifier in deity.GetModifiers())
            {
                m_gameData.AddModifier("deity", modifier);
            }
        }

        // Adding the negative of the game total sets game FavourEarned to zero before the starting
        // amount is added. The same delta goes to the life and level sets, which drop by that
        // amount rather than to zero. Spent totals are left as they are.
        IncrementLifeStat(PlayerStats.eStat.FavourEarned, -m_statsGame.GetStat(PlayerStats.eStat.FavourEarned));
        IncrementLifeStat(PlayerStats.eStat.FavourEarned, SystemBalance.FavourStarting);

        IncrementLifeStat(PlayerStats.eStat.GoldEarned, -m_statsGame.GetStat(PlayerStats.eStat.GoldEarned));
        IncrementLifeStat(PlayerStats.eStat.GoldEarned, SystemBalance.GoldStarting);
        // Deity gold is added on top of the global starting gold, and only when it is positive.
        if (deity.GetStartingGold() > 0)
        {
            IncrementLifeStat(PlayerStats.eStat.GoldEarned, deity.GetStartingGold());
        }
    }

	//---------------------------------------
	// Methods:
	//---------------------------------------
	public void AssignController(eController controllerId)
	{
		// A negative id is logged in debug builds but is still stored, and activation still goes
		// ahead.
		if (controllerId < 0)
		{
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Tried to assign invalid controllerId to player " + m_playerId);
            }
		}

		m_controllerId = controllerId;
		OnAssigned();
	}

    public void AssignBot()
    {
        // With bot data present, IsBot is true and every input getter reads from the bot.
        m_botData = new PlayerBotData();
        OnAssigned();
    }

    public void DebugSetBot()
    {
        // Unlike AssignBot, this leaves the slot inactive and picks no deity.
        m_botData = new PlayerBotData();
    }

    private void OnAssigned()
    {
        m_active = true;

		// Random.Range with int arguments excludes the maximum, so any deity index from 0 to
		// Length - 1 can be chosen. Through SetDeity this also resets Favour and Gold earned.
		this.SetDeity(SystemDeity.GetDeities()[UnityEngine.Random.Range(0, SystemDeity.GetDeities().Length)]);
    }

	public void AssignNetworkPlayer(NetworkPlayer networkPlayer, eController controllerId)
	{
		m_active = true;
		m_hasNetworkPlayer = true;
		m_networkPlayer = networkPlayer;

		// Every network player is marked active, but only the one on this machine gets a
		// controller and, through AssignController, a deity.
		if (networkPlayer == Network.player)
		{
			this.AssignController(controllerId);
		}
	}

	public void Unassign()
	{
		// Only the assignment is cleared; stats, game data, the object reference and the stored
		// network player remain.
		m_active = false;
		m_controllerId = eController.None;
		m_hasNetworkPlayer = false;
        m_botData = null;
	}

    public void OnLevelComplete()
    {
        // Folds the current life and level stats into their max records without resetting them.
        m_statsLifeMax.MaxStats(m_statsLife);
        m_statsLevelMax.MaxStats(m_statsLevel);
    }

	public void OnLevelStart()
	{
        // Only the level set is reset; life stats carry on across levels until the next death.
        m_statsLevel.Reset();
		m_gameData.OnLevelStart();
	}

    public void OnHeroChange()
    {
        m_gameData.OnHeroChange();
    }

    public void OnGameObjectAssigned(GameObject obj, bool isHero, bool isAlive)
    {
        m_playerObject = obj;
        m_isHero = isHero;
        m_alive = isAlive;

        // Game data receives the same object and flags so its own state follows the new body.
        m_gameData.OnPlayerDataAssigned(m_playerObject, m_isHero, m_alive);
    }

    public void OnGameObjectUnassigned()
    {
        // Role and alive flags are kept; for a non-hero that was alive, the next Update marks it
        // not alive.
        m_playerObject = null;
    }

	public void OnPlayerDied()
	{
        // Only a monster loses its current monster; a hero keeps its game data.
        if (m_isHero == false)
        {
            m_gameData.ClearCurrentMonster();
        }

        // The role is read before it is cleared at the end of this method, so the death is counted
        // against the role the player died in.
        PlayerStats.eStat stat = m_isHero ? PlayerStats.eStat.DeathsHero : PlayerStats.eStat.DeathsMonster;
        IncrementLifeStat(stat, 1.0f);

        // add max for last life
        m_statsLifeMax.MaxStats(m_statsLife);
        m_statsLife.Reset();

        m_alive = false;
        m_isHero = false;
	}

    /// <summary>
    /// Sorts the hit by the roles of both players: same role counts as friendly, a hero hitting a
    /// monster counts as a monster hit, and a monster hitting the hero earns Favour and tells game
    /// data whether the hit was fatal. A null target returns before anything is counted.
    /// </summary>
    public void OnAttackFirstHit(PlayerData other, DamageInfo damage)
    {
        PlayerStats.eStat stat = PlayerStats.eStat.HitsHero;

        if (other == null)
        {
            return;
        }

        if (other.IsHero == m_isHero)
        {
            stat = PlayerStats.eStat.HitsFriendly;
        }
        else if (other.IsHero == false)
        {
            stat = PlayerStats.eStat.HitsMonster;
        }
        else
        {
            bool fatal = false;

            if(other.GameObject != null)
            {
                Health health = other.GameObject.GetComponent<Health>();

                if (health != null)
                {
                    // Compares current health with this hit's damage; for example, 5 health and 5
                    // damage counts as fatal.
                    fatal = health.GetHealthCurrent() <= damage.m_amount;
                }
            }

            IncrementLifeStat(PlayerStats.eStat.FavourEarned, SystemBalance.FavourPerHit);

            m_gameData.OnHitHero(fatal);
        }

        IncrementLifeStat(stat, 1.0f);

        if (m_isHero)
        {
            // Only a hero attacker notifies its powerups.
            this.GameData.MessagePowerups("OnHitEnemy");
        }
    }

    /// <summary>
    /// Uses the same role sorting as OnAttackFirstHit; damage to the hero earns Favour in
    /// proportion, FavourPerDamage times the damage.
    /// </summary>
    public void OnDamagedPlayer(PlayerData other, float damage)
    {
        PlayerStats.eStat stat = PlayerStats.eStat.DamageHero;

        if (other == null)
        {
            return;
        }

        if (other.IsHero == m_isHero)
        {
            stat = PlayerStats.eStat.DamageFriendly;
        }
        else if (other.IsHero == false)
        {
            stat = PlayerStats.eStat.DamageMonster;
        }
        else
        {
            IncrementLifeStat(PlayerStats.eStat.FavourEarned, SystemBalance.FavourPerDamage * damage);
        }

        IncrementLifeStat(stat, damage);
    }

    public void OnKilledPlayer(PlayerData other)
    {
        if (other == null)
        {
            return;
        }

        PlayerStats.eStat stat = PlayerStats.eStat.KillsHero;

        // Friendly kills give no XP; killing a monster gives monster XP, and killing the hero
        // gives Favour and hero XP.
        if (other.IsHero == m_isHero)
        {
            stat = PlayerStats.eStat.KillsFriendly;
        }
        else if (other.IsHero == false)
        {
            stat = PlayerStats.eStat.KillsMonster;
            OnCollectXP(SystemBalance.XPPerMonsterKilled);
        }
        else
        {
            IncrementLifeStat(PlayerStats.eStat.FavourEarned, SystemBalance.FavourPerKill);
            OnCollectXP(SystemBalance.XPPerHeroKilled);
        }

        IncrementLifeStat(stat, 1.0f);
    }

    public void DebugIncrementLifeStat(PlayerStats.eStat stat, float amount)
    {
        IncrementLifeStat(stat, amount);
    }

	/// <summary>
	/// Runs only for active players. The bot updates first, so its input is current for this frame.
	/// </summary>
	public void Update()
	{
		if (m_active)
		{
            if (m_botData != null)
            {
                m_botData.Update();
            }

			// A non-hero whose object is gone is marked dead here; a hero keeps its alive flag.
			if (m_playerObject == null && m_alive && m_isHero == false)
			{
				m_alive = false;
                if (Debug.isDebugBuild)
                {
                    Debug.Log("Player marked as not alive");
                }
			}

            // Role time counts only while alive, while TimeTotal counts every active frame.
            if (m_alive)
            {
                PlayerStats.eStat lifeTimeStat = m_isHero ? PlayerStats.eStat.TimeHero : PlayerStats.eStat.TimeMonster;
                IncrementLifeStat(lifeTimeStat, Time.deltaTime);
            }

            IncrementLifeStat(PlayerStats.eStat.TimeTotal, Time.deltaTime);

            // tutorials
            m_tuteManager.Update();
		}
	}

    /// <summary>
    /// Each upgrade needs at least one token and spends exactly one; on failure nothing changes.
    /// </summary>
    public bool UpgradeHeroVitality()
    {
        if (LevelTokens <= 0.0f)
        {
            return false;
        }
        
        IncrementLifeStat(PlayerStats.eStat.LevelSpent, 1.0f);
        IncrementLifeStat(PlayerStats.eStat.HeroVitality, 1.0f);

        // m_modify is not set, so it keeps the enum default of 0, which is HeroHealth.
        GameData.AddModifier("Vitality", new PlayerModifier() { m_value = 1.0f, m_type = ValueModifier.eModifierType.Add });

        return true;
    }

    public bool UpgradeHeroStrength()
    {
        if (LevelTokens <= 0.0f)
        {
            return false;
        }
        
        IncrementLifeStat(PlayerStats.eStat.LevelSpent, 1.0f);
        IncrementLifeStat(PlayerStats.eStat.HeroStrength, 1.0f);

        // A damage modifier is added on every third point of strength (3, 6, 9 and so on), each as
        // another entry under the same key.
        if (m_statsGame.GetStat(PlayerStats.eStat.HeroStrength) % 3 == 0)
        {
            GameData.AddModifier("Strength", new PlayerModifier() { m_modify = PlayerModifier.eType.HeroDamage, m_value = 1.25f, m_type = ValueModifier.eModifierType.Multiply });
        }

        return true;
    }

    public bool UpgradeHeroDexterity()
    {
        if (LevelTokens <= 0.0f)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.LevelSpent, 1.0f);
        IncrementLifeStat(PlayerStats.eStat.HeroDexterity, 1.0f);

        if (m_statsGame.GetStat(PlayerStats.eStat.HeroDexterity) % 3 == 0)
        {
            GameData.AddModifier("Dexterity", new PlayerModifier() { m_modify = PlayerModifier.eType.HeroSpeed, m_value = 1.1f, m_type = ValueModifier.eModifierType.Multiply });
            // The cooldown factor is the inverse of the speed factor, about 0.909, so attacks come
            // 10 percent more often.
            GameData.AddModifier("Dexterity", new PlayerModifier() { m_modify = PlayerModifier.eType.HeroAttackCooldown, m_value = 1.0f / 1.1f, m_type = ValueModifier.eModifierType.Multiply });
            GameData.AddModifier("Dexterity", new PlayerModifier() { m_modify = PlayerModifier.eType.HeroAttackAnimSpeed, m_value = 1.1f, m_type = ValueModifier.eModifierType.Multiply });
            GameData.AddModifier("Dexterity", new PlayerModifier() { m_modify = PlayerModifier.eType.HeroMoveAnimSpeed, m_value = 1.1f, m_type = ValueModifier.eModifierType.Multiply });
        }

        return true;
    }

    /// <summary>
    /// Wisdom and Charisma only record the stat here; no modifier is added.
    /// </summary>
    public bool UpgradeHeroWisdom()
    {
        if (LevelTokens <= 0.0f)
        {
            return false;
        }
        
        IncrementLifeStat(PlayerStats.eStat.LevelSpent, 1.0f);
        IncrementLifeStat(PlayerStats.eStat.HeroWisdom, 1.0f);

        return true;
    }

    public bool UpgradeHeroCharisma()
    {
        if (LevelTokens <= 0.0f)
        {
            return false;
        }

        IncrementLifeStat(PlayerStats.eStat.LevelSpent, 1.0f);
        IncrementLifeStat(PlayerStats.eStat.HeroCharisma, 1.0f);

        return true;
    }

    public void OnSpawnXP(int amount)
    {
        m_tuteManager.OnXPSpawned(amount);
    }

    public void OnCollectXP(float xp)
    {
        // Zero or negative XP returns early, so the tutorial is not notified either.
        if (xp <= 0.0f)
        {
            return;
        }

        IncrementLifeStat(PlayerStats.eStat.XPEarned, xp);

        // At most one level is gained per call: with 100 required, 90 held and 30 collected, 100
        // is spent and 20 carries over. XPRequired on the next line is still evaluated at the old
        // level, because Level rises only after it.
        if (XP >= XPRequired)
        {
            IncrementLifeStat(PlayerStats.eStat.XPSpent, XPRequired);
            IncrementLifeStat(PlayerStats.eStat.Level, 1); 

            // The upgrade table is indexed by the new level; an index outside the table adds no
            // modifiers but keeps the level.
            int index = (int)SystemBalance.GetUpgradeType(Level);

            if (Constants.Get.m_heroUpgradeTypes.IsIndexValid(index))
            {
                Constants.HeroUpgradeType upgrade = Constants.Get.m_heroUpgradeTypes[index];

                foreach (PlayerModifier modifier in upgrade.m_modifiers)
                {
                    GameData.AddModifier("HeroLevel", modifier);
                }
            }
        }

        m_tuteManager.OnXPCollected();
    }

    public void OnSpecialAttack()
    {
        m_tuteManager.OnSpecialUsed();
    }

    /// <summary>
    /// Makes up to three random draws over monster slots 0 to 2. For each filled slot it scans that
    /// monster's evolve targets from a random start, wrapping around, for the first one that is
    /// unlocked and affordable in Vitae. The choice is then checked again, and the monster evolves
    /// only if the Vitae is actually spent.
    /// </summary>
    public bool EvolveRandomMonster()
    {
        int fromEvolveIndex = -1;
        int toEvolveIndex = -1;

        // choose from existing monsters if we have an evolve available
        for (int search = 0; search < 3 && fromEvolveIndex < 0 && toEvolveIndex < 0; search++)
        {
            int randomMonsterIndex = UnityEngine.Random.Range(0, 3);
            PlayerMonsterData monsterData = this.GameData.GetMonsterData()[randomMonsterIndex];

            if (monsterData != null)
            {
                int randomEvolveIndex = UnityEngine.Random.Range(0, monsterData.GetEvolvedPrefabs().Length);

                for (int evolveSearch = 0; evolveSearch < monsterData.GetEvolvedPrefabs().Length && fromEvolveIndex < 0 && toEvolveIndex < 0; evolveSearch++)
                {
                    Player evolveTo = monsterData.GetEvolvedPrefabs()[randomEvolveIndex];

                    // The cost is computed against this player's GameData, the same call used
                    // again before spending.
                    if (this.Vitae >= evolveTo.GetEvolveCost(this.GameData) && SystemUnlocks.GetUnlocked(evolveTo.gameObject))
                    {
                        fromEvolveIndex = randomMonsterIndex;
                        toEvolveIndex = randomEvolveIndex;
                    }

                    randomEvolveIndex++;

                    if (randomEvolveIndex >= monsterData.GetEvolvedPrefabs().Length)
                    {
                        randomEvolveIndex = 0;
                    }
                }

                randomMonsterIndex++;

                if (randomMonsterIndex >= 3)
                {
                    randomMonsterIndex = 0;
                }
            }
        }

        if (fromEvolveIndex >= 0 && toEvolveIndex >= 0)
        {
            PlayerMonsterData monsterData = this.GameData.GetMonsterData()[fromEvolveIndex];

            if (monsterData != null && monsterData.GetEvolvedPrefabs().IsIndexValid(toEvolveIndex))
            {
                Player evolveTo = monsterData.GetEvolvedPrefabs()[toEvolveIndex];

                // Vitae is checked and spent in one step, so a failed spend leaves the monster
                // unevolved and returns false.
                if (SpendVitae(evolveTo.GetEvolveCost(this.GameData)))
                {
                    // The index works here because Evolve(int) reads the same GetEvolveTo list
                    // that GetEvolvedPrefabs returned.
                    monsterData.Evolve(toEvolveIndex);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The only write path for stats: the same delta goes to all three running sets, while the max
    /// sets change only through MaxStats.
    /// </summary>
    private void IncrementLifeStat(PlayerStats.eStat stat, float amount)
    {
        m_statsLife.IncrementStat(stat, amount);
        m_statsLevel.IncrementStat(stat, amount);
        m_statsGame.IncrementStat(stat, amount);
    }

}

/// <summary>
/// One monster slot, held as the Player component of its prefab; evolving replaces that prefab with
/// one of its evolve targets.
/// </summary>
[System.Serializable]
public class PlayerMonsterData
{
    private Player m_prefab = null;

    public PlayerMonsterData()
    {
    }

    //---------------------------------------
    // Methods:
    //---------------------------------------
    public void Initialise(GameObject prefab)
    {
        // Stores the Player component, so a prefab without one leaves the slot empty.
        m_prefab = prefab.GetComponent<Player>();
    }

    public GameObject GetPrefab()
    {
        return m_prefab.gameObject;
    }

    public void Evolve(Player prefab)
    {
        m_prefab = prefab;
    }

    public bool Evolve(int id)
    {
        // An empty slot or an out-of-range index returns false and leaves the prefab unchanged.
        // Otherwise the target's own evolve list becomes the next set of choices.
        if (m_prefab != null && m_prefab.GetEvolveTo().IsIndexValid(id))
        {
            m_prefab = m_prefab.GetEvolveTo()[id];
            return true;
        }

        return false;
    }

    public bool GetHasEvolution()
    {
        if (m_prefab == null)
        {
            return false;
        }

        return m_prefab.GetEvolveTo().Length > 0;
    }

    public Player[] GetEvolvedPrefabs()
    {
        if (m_prefab == null)
        {
            // An empty slot returns null rather than an empty array.
            return null;
        }

        return m_prefab.GetEvolveTo();
    }

}

/// <summary>
/// A serializable record of one stat change: which value to change, whether to add or multiply, the
/// amount, and a priority.
/// </summary>
[System.Serializable]
public class PlayerModifier
{
    public enum eType
    {
        /// <summary>
        /// Values are implicit from 0, so inserting an entry shifts every later value, and Unity
        /// stores enum fields as those integers.
        /// </summary>
        HeroHealth = 0,
        MonsterHealth,
        HeroSpeed,
        MonsterSpeed,
        HeroAccel,
        MonsterAccel,
        HeroDecel,
        MonsterDecel,
        HeroDamage,
        MonsterDamage,
        HeroAttackCooldown,
        MonsterAttackCooldown,
        PowerupCooldown,
        AttackMovement,
        HeroMoveAnimSpeed,
        MonsterMoveAnimSpeed,
        HeroAttackAnimSpeed,
        MonsterAttackAnimSpeed,
        TrapDamage,
        PowerupDamage,
        EctoplasmMax,
        PurchasableCost,
        XPSpawned,
        EvolveCost,
        HeroDamageResistance,
        MonsterDamageResistance,
        HeroBleedRatio,
        MonsterBleedRatio,
        HeroSpecialChargeTime,
        MonsterSpecialChargeTime,

        /// <summary>
        /// Kept last so its value, 30, equals the number of real entries.
        /// </summary>
        Count,
    };

    /// <summary>
    /// Defaults to HeroHealth when left unset, as in UpgradeHeroVitality.
    /// </summary>
    public eType m_modify;
    public ValueModifier.eModifierType m_type;
    public float m_value;
    public float m_priority;
}

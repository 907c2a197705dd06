/*
 * Holds one player's state for a game session: 30 modifier stacks indexed by PlayerModifier.eType,
 * a roster of monster data with a shuffled spawn order, the equipped weapon, the deity, and
 * powerup prefabs with their spawned instances. Modifiers are added and removed by a source
 * string, so a weapon or powerup can strip its own earlier contributions before adding new ones.
 * Once OnPlayerDataAssigned sets an observer object, each change to the modifier stacks is
 * announced to that object by SendMessage. SetStartingMonsters has to run before
 * FindMonsterToSpawn, because until then the monster data entries are null.
 */
using SmartLocalization;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Player Game Data 
/// data of the player within the current game session
/// </summary>
[System.Serializable]
public class PlayerGameData
{
    /// <summary>
    /// Builds one modifier stack per modifier type and a shuffled monster order sized to the given
    /// count; SetStartingMonsters later resizes both the monster data and the shuffle list.
    /// </summary>
    public PlayerGameData(int numplayerMonsters)
    {
        m_numPlayerMonsters = numplayerMonsters;
        // Entries stay null here; SetStartingMonsters replaces this array with initialised
        // entries.
        m_monsterData = new PlayerMonsterData[m_numPlayerMonsters];
        // The bound matches the length of m_modifiers. Every slot needs a stack because Modify,
        // RemoveModifiers and DebugGetModifiersString dereference each entry without a null check.
        for (int i = 0; i < 30; ++i)
            m_modifiers[i] = new ValueModifierStack();
        // create shuffled monster ids.
        CreateShuffledMonsterIds();
    }

    /// <summary>
    /// One id per monster, walked from the start by FindMonsterToSpawn.
    /// </summary>
    private void CreateShuffledMonsterIds()
    {
        // With 3 monsters the list starts as 0,1,2 and Shuffle then reorders it. Resetting the
        // cursor makes the next FindMonsterToSpawn read from the front of the new order.
        m_shuffledMonsterIdList = new int[m_numPlayerMonsters];
        for (int i=0; i<m_numPlayerMonsters; ++i)
        {
            m_shuffledMonsterIdList[i] = i;
        }
        m_shuffledMonsterIdList.Shuffle();
        m_currMonsterShuffleId = 0;
    }
 

    //===================================
    // WEAPON
    //===================================
    public WeaponData GetWeaponData() { return m_weapon; }
    /// <summary>
    /// Calling this again replaces the old weapon's effects rather than stacking them, because
    /// everything the weapon adds is tagged with the same source and removed first.
    /// </summary>
    public void SetWeaponData(WeaponData data)
    {
        m_weapon = data;
        // add weapon modifiers
        RemoveModifiers(STR_WEAPONMODIFIER);
        AddModifier(STR_WEAPONMODIFIER, new PlayerModifier
        {
            m_modify = PlayerModifier.eType.HeroDamage,
            m_value = data.m_damageMult,
            m_type = ValueModifier.eModifierType.Multiply
        });
        // Cooldown is scaled by the reciprocal of the speed multiplier. A speed of 2 gives a
        // cooldown factor of 0.5, and a speed of 0 gives float infinity.
        AddModifier(STR_WEAPONMODIFIER, new PlayerModifier
        {
            m_modify = PlayerModifier.eType.HeroAttackCooldown,
            m_value = 1f / data.m_speedMult,
            m_type = ValueModifier.eModifierType.Multiply
        });
        // Null entries in the weapon's own modifier list are skipped. Each AddModifier call here
        // also notifies the observer, when one is set.
        foreach (var modifier in data.m_weapon.m_modifiers)
        {
            if (modifier != null)
                AddModifier(STR_WEAPONMODIFIER, modifier);
        }
    }

    //===================================
    // POWER-UPS/MODIFIERS
    //===================================
    public ValueModifierStack GetModifier(PlayerModifier.eType modifier) { return m_modifiers[(int)modifier]; }
    /// <summary>
    /// The enum value is used directly as an array index, so every PlayerModifier.eType value must
    /// stay below 30.
    /// </summary>
    public float Modify(PlayerModifier.eType modifier, float baseValue) { return m_modifiers[(int)modifier].Modify(baseValue); }

    /// <summary>
    /// Message name sent to the observer object, with the affected modifier type as its argument.
    /// </summary>
    private static readonly string MSG_ONMODIFIER = "MsgOnModifier";
    private static readonly string STR_WEAPONMODIFIER = "WEP";
    private int m_numPlayerMonsters = 3;
    private ValueModifierStack[] m_modifiers = new ValueModifierStack[30];
    /// <summary>
    /// Prefabs are the lasting record of owned powerups. m_powerups holds live instances and is
    /// rebuilt from these prefabs by InstantiatePowerups.
    /// </summary>
    private List<Powerup> m_powerupPrefabs = new List<Powerup>();
    private List<Powerup> m_powerups = new List<Powerup>();
    private int[] m_shuffledMonsterIdList;
    private int m_currMonsterShuffleId;
    private Powerup m_powerupSwappablePrefab;
    private Powerup m_powerupSwappable;
    /// <summary>
    /// -1 means there is no current monster; GetMonsterDataCurrent then returns null.
    /// </summary>
    private int m_currMonster = -1;
    private PlayerMonsterData[] m_monsterData;
    private WeaponData m_weapon;
    private Deity m_deity;
    private GameObject m_modifierObserver;

    //===================================
    // MONSTERS
    //===================================
    public PlayerMonsterData[] GetMonsterData() { return m_monsterData; }
    public PlayerMonsterData GetMonsterDataCurrent()
    {
        if (m_currMonster < 0) return null;
        return m_monsterData[m_currMonster];
    }

    public void SetStartingMonsters(GameObject[] monsters)
    {
        // The roster is resized to the prefab count. The shuffle list is rebuilt afterwards so
        // that every id it yields indexes inside the new array.
        m_numPlayerMonsters = monsters.Length;
        m_monsterData = new PlayerMonsterData[m_numPlayerMonsters];
        for (int i = 0; i < m_numPlayerMonsters; ++i)
        {
            m_monsterData[i] = new PlayerMonsterData();
            m_monsterData[i].Initialise(monsters[i]);
        }
        CreateShuffledMonsterIds();
    }

    //===================================
    // POWERUPS
    //===================================
    public void InstantiatePowerups(GameObject playerObject)
    {
        // clear any currently instantiated powerups
        foreach (var prefab in m_powerups)
        {
            // Despawns each existing instance, including the swappable one, before respawning so
            // that repeated calls do not leave duplicates in the scene.
            if (prefab != null)
                prefab.gameObject.Despawn();
        }
        m_powerups.Clear();
        if (m_powerupSwappable != null)
            m_powerupSwappable.gameObject.Despawn();
        m_powerupSwappable = null;

        // Only instances that spawn and carry a Powerup component are kept. Any others are dropped
        // from the list.
        foreach (var powerupPrefab in m_powerupPrefabs)
        {
            GameObject powerupInstance = powerupPrefab.gameObject.Spawn();
            if (powerupInstance != null)
            {
                Powerup powerup = powerupInstance.GetComponent<Powerup>();
                if (powerup != null)
                {
                    m_powerups.Add(powerup);
                    powerup.SetPlayer(playerObject);
                }
            }
        }

        if (m_powerupSwappablePrefab != null)
        {
            GameObject powerupInstance = m_powerupSwappablePrefab.gameObject.Spawn();
            Powerup powerup = powerupInstance.GetComponent<Powerup>();
            if (powerup != null)
            {
                m_powerupSwappable = powerup;
                powerup.SetPlayer(playerObject);
            }
        }
    }

    //===================================
    // LEVEL EVENTS
    //===================================
    public void OnLevelStart()
    {

    }


    /// <summary>
    /// Setting the observer first routes all later modifier messages to this player. A null player
    /// clears the observer and leaves the current powerups as they are.
    /// </summary>
    public void OnPlayerDataAssigned(GameObject player, bool isHero, bool isAlive)
    {
        m_modifierObserver = player;
        if (player != null)
        {
            InstantiatePowerups(player);
            foreach(Powerup powerup in m_powerups)
                powerup.SetPlayer(player);
            if (m_powerupSwappable != null)
                m_powerupSwappable.SetPlayer(player);
        }
    }




    public void OnMonsterDeath()
    {

    }

    /// <summary>
    /// Passing -1 goes through the else branch of SetCurrentMonster, which also strips the
    /// "MonsterLevel" modifiers.
    /// </summary>
    public void ClearCurrentMonster()
    {
        // used when player deaths as monster
        SetCurrentMonster(-1);
    }


    public void OnHitHero(bool killedHero)
    {
    }

    public void OnHeroChange()
    {

    }


    //===================================
    // DEITY
    //===================================
    public Deity GetDeity() { return m_deity; }
    public void SetDeity(Deity deity)
    {
        m_deity = deity;
    }

    /// <summary>
    /// Modifiers tagged "MonsterLevel" are removed on every switch, even when the same id is set
    /// again. Ids at or beyond the roster size become -1, while negative ids are stored as given.
    /// </summary>
    private void SetCurrentMonster(int id)
    {
        RemoveModifiers("MonsterLevel");
        if (id >= m_numPlayerMonsters)
        {
            m_currMonster = -1;
        }
        else
        {
            m_currMonster = id;
        }

    }

    public GameObject FindMonsterToSpawn()
    {
        // With 3 monsters and the order 2,0,1, successive calls pick 2, then 0, then 1. After the
        // third call the cursor reaches 3, wraps to 0 and the list is reshuffled, so each monster
        // is offered once per round. The reshuffle happens after the id is read, so it never
        // changes the current pick.
        int monsterId = m_shuffledMonsterIdList[m_currMonsterShuffleId];
        m_currMonsterShuffleId++;
        if (m_currMonsterShuffleId >= m_numPlayerMonsters)
        {
            m_currMonsterShuffleId = 0;
            // reshuffle
            m_shuffledMonsterIdList.Shuffle();
        }
        if (m_monsterData[monsterId].GetPrefab() != null)
        {
            SetCurrentMonster(monsterId);
            return m_monsterData[monsterId].GetPrefab();
        }
        else
        {
            // A roster entry without a prefab sets m_currMonster directly and returns null;
            // callers must handle a null result.
            m_currMonster = -1;
            return null;
        }
    }


    //===================================
    // MELEE POWER-UPS
    //===================================
    public int GetPowerupCount() { return m_powerupPrefabs.Count; }
    /// <summary>
    /// Returns the live prefab list, so any change the caller makes also changes this player's
    /// powerups.
    /// </summary>
    public List<Powerup> GetPowerups() { return m_powerupPrefabs; }
    public bool HasPowerup(Powerup prefab) { return m_powerupPrefabs.Contains(prefab); }
    public Powerup GetPowerupSwappablePrefab() { return m_powerupSwappablePrefab; }
    public Powerup GetPowerupSwappable() { return m_powerupSwappable; }
    /// <summary>
    /// Keeps the prefab and instance lists in step, one entry each per call.
    /// </summary>
    public void AddPowerup(Powerup prefab, Powerup instance) 
    {
        m_powerupPrefabs.Add(prefab);
        m_powerups.Add(instance);
    }
    public void AddPowerupSwappable(Powerup prefab, Powerup instance)
    {
        m_powerupSwappablePrefab = prefab;
        m_powerupSwappable = instance;
    }
    /// <summary>
    /// Modifiers are removed under each prefab's name, so powerup modifiers must be added with that
    /// name as their source for this to clear them. Instances are only forgotten here, not
    /// despawned.
    /// </summary>
    public void ClearPowerups()
    {
        foreach (var powerup in m_powerupPrefabs)
            RemoveModifiers(powerup.name);
        m_powerupPrefabs.Clear();
        m_powerups.Clear();
        m_powerupSwappablePrefab = null;
        m_powerupSwappable = null;
    }

    public void MessagePowerups(string message)
    {
        foreach (var powerup in m_powerups)
        {
            // Unity's bool conversion skips instances that have been destroyed.
            // DontRequireReceiver lets a message go to powerups that have no handler for it.
            if (powerup)
                powerup.transform.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
        if (m_powerupSwappable != null)
            m_powerupSwappable.transform.SendMessage(message, SendMessageOptions.DontRequireReceiver);
    }

    //===================================
    // MODIFIERS
    //===================================
    public void AddModifier(string source, PlayerModifier modifier)
    {
        // The stack is chosen by the modifier's m_modify type. Source, operation, value and
        // priority are all stored, so a later RemoveModifiers call with the same source can find
        // the entry.
        m_modifiers[(int)modifier.m_modify].Add(source, modifier.m_type, modifier.m_value, modifier.m_priority);

        if (m_modifierObserver != null)
            m_modifierObserver.SendMessage(MSG_ONMODIFIER, modifier.m_modify);
    }

    public void RemoveModifiers(string source)
    {
        // prevCount is read only when there is an observer, because its one use is to decide
        // whether a message is needed.
        int prevCount = 0;
        for (int i = 0; i < m_modifiers.Length; ++i)
        {
            ValueModifierStack modifierStack = m_modifiers[i];

            // push messages if stacks are being changed
            if (m_modifierObserver != null)
                prevCount = modifierStack.Count();

            modifierStack.Remove(source);

            // push messages if stacks have changed
            if (m_modifierObserver != null && modifierStack.Count() < prevCount)
                m_modifierObserver.SendMessage(MSG_ONMODIFIER, (PlayerModifier.eType)i, SendMessageOptions.DontRequireReceiver);
        }
    }

    public string DebugGetModifiersString()
    {
        string str = string.Empty;
        for (int i = 0; i < m_modifiers.Length; ++i)
        {
            ValueModifierStack modifierStack = m_modifiers[i];
            if (modifierStack.Count() > 0)
            {
                str += "   " + ((PlayerModifier.eType)i).ToString() + ":\n" + modifierStack.DebugGetString("      ");
                // Total is the result of running a base value of 1 through the stack, which shows
                // the combined effect of that stack.
                str += "    Total=" + modifierStack.Modify(1) + "\n";
            }
        }
        return str;
    }
}

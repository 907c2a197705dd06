/*
 * Singleton holding bot settings: the selected difficulty, a PvP difficulty worked out each frame,
 * the bot count, and a shared list of projectiles bots can look up for avoidance. Each change to
 * difficulty or bot count runs every registered change callback. The bot count is capped at 4
 * minus the number of human players, and Awake subscribes to player assignment changes so the
 * count is trimmed when humans are added. DifficultyData holds the per-difficulty tuning indexed
 * by the enum, and DebugMenuItem is a small name/type/action record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bot behaviour could be defined by pure criteria first and then bot AI second?
/// </summary>
public class SystemBot : Singleton<SystemBot>
{
    public enum eDifficulty
    {
        Easy,
        Normal,
        Hard,
        /// <summary>
        /// Count marks the number of levels and sizes m_data; it is not a selectable difficulty.
        /// </summary>
        Count,
    }

    [SerializeField]
    private DifficultyData[] m_data = new DifficultyData[(int)eDifficulty.Count];
    private int m_difficultyIndex = (int)eDifficulty.Normal;
    /// <summary>
    /// Recomputed every frame in Update. It stays Hard unless an active, living human player is
    /// found.
    /// </summary>
    private int m_difficultyIndexPVP = (int)eDifficulty.Normal;

    private List<Action> m_actionsOnDataChange = new List<Action>();
    private int m_numBots;
    private bool m_debugSceneCameraFollow;
    private List<ParticleMotion> m_avoidableProjectiles = new List<ParticleMotion>();

    public static DifficultyData Data
    {
        get { return m_instance.m_data[Instance.m_difficultyIndex]; }
    }

    public static DifficultyData DataPVP
    {
        get { return m_instance.m_data[Instance.m_difficultyIndexPVP]; }
    }

    /// <summary>
    /// Steps downward and wraps: Normal goes to Easy, Easy goes to index Length-1, which is Hard
    /// with three entries, and then back to Normal. Callbacks run on every call.
    /// </summary>
    public eDifficulty ToggleDifficulty()
    {
        m_difficultyIndex--;
        if (m_difficultyIndex < 0)
        {
            m_difficultyIndex = m_data.Length - 1;
        }
        InvokeChangeCallback();
        return (eDifficulty)m_difficultyIndex;
    }

    /// <summary>
    /// Callbacks run only when the value actually changes.
    /// </summary>
    public void SetDifficulty(eDifficulty difficulty)
    {
        if (m_difficultyIndex != (int)difficulty)
        {
            m_difficultyIndex = (int)difficulty;
            InvokeChangeCallback();
        }
    }

    public eDifficulty GetDifficulty()
    {
        return (eDifficulty)m_difficultyIndex;
    }

    public int GetNumBots()
    {
        return m_numBots;
    }

    public void ResetNumBots()
    {
        if (m_numBots != 0)
        {
            m_numBots = 0;
            InvokeChangeCallback();
        }
    }

    public int ToggleNumBots()
    {
        int prevNumBots = m_numBots;
        m_numBots++;
        // With 2 humans the limit is 2, so the count cycles 0, 1, 2, 0. With 4 humans the limit is
        // 0; the count goes 0 to 1, exceeds the limit and resets to 0, and no callback runs
        // because nothing changed.
        if (m_numBots > (4 - SystemPlayers.GetNumHumanPlayers()))
        {
            m_numBots = 0;
        }
        if (prevNumBots != m_numBots)
        {
            InvokeChangeCallback();
        }
        return m_numBots;
    }

    public void DecrementNumBots()
    {
        if (m_numBots > 0)
        {
            m_numBots--;
            InvokeChangeCallback();
        }
    }

    public void RegisterChangeCallback(Action callback)
    {
        m_actionsOnDataChange.Add(callback);
    }

    public void UnregisterChangeCallback(UnityEngine.Object obj)
    {
        // Removes every callback whose delegate target is obj. Callbacks that are static methods
        // or lambdas have a different target and are not removed this way.
        m_actionsOnDataChange.RemoveAll((toRemove) =>
        {
            return toRemove.Target as UnityEngine.Object == obj;
        });
    }

    public static bool DebugGetSceneCameraFollow()
    {
        // Returns false when no instance exists, so it can be called before or after the system is
        // alive.
        return HasInstance() && m_instance.m_debugSceneCameraFollow;
    }

    public static void AddAvoidableProjectile(ParticleMotion projectile)
    {
        if (HasInstance()) m_instance.m_avoidableProjectiles.Add(projectile);
    }

    public static void RemoveAvoidableProjectile(ParticleMotion projectile)
    {
        if(HasInstance()) m_instance.m_avoidableProjectiles.Remove(projectile);
    }

    public static List<ParticleMotion> GetAvoidableProjectiles()
    {
        // Gives callers the live list, not a copy, or null when no instance exists.
        return HasInstance() ? m_instance.m_avoidableProjectiles : null;
    }

    #region Monobehaviour

    // Called when the Game Object is created i.e. Scene load
    void Awake()
    {
        SetSingleton(); // try make instance and store pointer or make this the singleton

        DontDestroyOnLoad(this); // don't destory this system between scene loads

        // Registration happens only if SystemPlayers already exists at Awake; otherwise this
        // object receives no assignment-change notifications.
        if (SystemPlayers.HasInstance())
        {
            SystemPlayers.Get.RegisterAssignmentChangeCallback(OnPlayerAssignmentChange);
        }
    }

    void OnDestroy()
    {
        // Removes the debug item that Start added under the same name.
        SystemDebug.RemoveDebugItem("Scene Camera Follow Hero");

        if (SystemPlayers.HasInstance())
        {
            SystemPlayers.Get.UnregisterAssignmentChangeChangeCallback(this);
        }
    }

    private void OnPlayerAssignmentChange()
    {
        // The bot count is lowered only when it exceeds the new limit; it is never raised here.
        int maxBotsAvailable = (4 - SystemPlayers.GetNumHumanPlayers());
        if (m_numBots > maxBotsAvailable)
        {
            m_numBots = maxBotsAvailable;
            InvokeChangeCallback();
        }
    }

    private void InvokeChangeCallback()
    {
        foreach (var action in m_actionsOnDataChange)
        {
            action.Invoke();
        }
    }

    // Use this for initialization
    void Start()
    {
        SystemDebug.AddDebugItem("Bots", "Scene Camera Follow Hero", DebugToggleSceneCameraFollow);
    }

    // Update is called once per frame
    void Update()
    {
        // determine pvp difficulty
        m_difficultyIndexPVP = (int)eDifficulty.Hard;
        if (SystemPlayers.HasInstance())
        {
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                PlayerData playerData = SystemPlayers.GetPlayer(i);
                if (playerData.IsActive
                && playerData.IsAlive
                && playerData.IsBot == false)
                {
                    m_difficultyIndexPVP = m_difficultyIndex;
                    break;
                }
            }
        }


        // Debug shortcuts: Tab with Comma lowers the difficulty and Tab with Period raises it.
        // Both are clamped to Easy through Hard instead of wrapping, and callbacks run even when
        // the value is already at a limit.
        if (SystemDebug.Enabled)
        {
            if (Input.GetKey(KeyCode.Tab))
            {
                if (Input.GetKeyDown(KeyCode.Comma))
                {
                    m_difficultyIndex = Mathf.Max(0, m_difficultyIndex - 1);
                    InvokeChangeCallback();
                    Debug.Log("Bot Difficulty: " + ((eDifficulty)m_difficultyIndex).ToString());
                }
                else if (Input.GetKeyDown(KeyCode.Period))
                {
                    m_difficultyIndex = Mathf.Min((int)eDifficulty.Hard, m_difficultyIndex + 1);
                    InvokeChangeCallback();
                    Debug.Log("Bot Difficulty: " + ((eDifficulty)m_difficultyIndex).ToString());
                }
            }
        }
    }
    #endregion



    #region Debug functions
    private void DebugToggleSceneCameraFollow()
    {
        m_debugSceneCameraFollow = !m_debugSceneCameraFollow;
    }
    #endregion
}

/// <summary>
/// Plain record pairing a menu name and type with the action to run.
/// </summary>
public class DebugMenuItem
{
    public string m_name;
    public string m_type;

    public Action m_action;
}


/// <summary>
/// One difficulty's bot tuning, serialized so each element of SystemBot.m_data can be edited in the
/// inspector. Several timings are MinMaxRange values built from a single number or a pair.
/// </summary>
[Serializable]
public class DifficultyData
{
    public string m_displayName;

    public float m_retreatRunAngleRange;

    public float m_targetAngleErrorMax = 10;

    public MinMaxRange m_targetErrorUpdateFrequency = new MinMaxRange(0.01f, 0.5f);

    public float m_followVelTightness = 2;

    public float m_followPosTightness = 20;

    public MinMaxRange m_specialDelayMult = new MinMaxRange(0);

    public float m_rangeRetreatMax = 1000;

    public MinMaxRange m_retreatTargetUpdateTime = new MinMaxRange(0.1f);

    public MinMaxRange m_idleTargetUpdateTime = new MinMaxRange(0.5f, 1);

    public float m_idleRunAngleRange = 20;

    public MinMaxRange m_ghostNewTargetSelectDelay = new MinMaxRange(0.5f, 1.25f);

    public MinMaxRange m_ghostSeePowerupDelay = new MinMaxRange(1f, 3f);

    public MinMaxRange m_heroEnterNewRoomThinkTime = new MinMaxRange(0.7f, 1.25f);

    public MinMaxRange m_heroEnterOldRoomThinkTime = new MinMaxRange(0.3f, 0.75f);

    /// <summary>
    /// The four time multipliers each start at 1 and are kept separately for hero and monster roles
    /// and for aggressive and defensive behaviour.
    /// </summary>
    public float m_heroAgressiveTimeMult = 1;

    public float m_heroDefensiveTimeMult = 1;

    public float m_monsterAgressiveTimeMult = 1;

    public float m_monsterDefensiveTimeMult = 1;

    public MinMaxRange m_attackDelayMult = new MinMaxRange(0);

    public MinMaxRange m_trapDelayMult = new MinMaxRange(0);

    public MinMaxRange m_damageAvoidOnTime = new MinMaxRange(0);

    public MinMaxRange m_damageAvoidOffTime = new MinMaxRange(0);
}

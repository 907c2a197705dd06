/*
 * Holds game-wide values in two forms: static readonly constants read without an instance, and
 * inspector-set tuning values, prefabs, audio cues and debug lists reached through the singleton.
 * The object persists across scene loads. At Start it picks a version entry for the running
 * platform and formats the static version string from it, so that string is empty until Start has
 * run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Constants : Singleton<Constants>
{
    /// <summary>
    /// One version entry, applied on every platform in its list.
    /// </summary>
    [Serializable]
    private class PlatformVersion
    {
        public RuntimePlatform[] m_platforms;
        public int m_majorVersion;
        public int m_minorVersion;
        public int m_buildNumber;
        /// <summary>
        /// Filled with major, minor and build number in that order: 1, 2, 30 gives "v1.2.30".
        /// </summary>
        public string m_format = "v{0}.{1}.{2}";
    }

    /// <summary>
    /// Checked in order against Application.platform; when several entries list the same platform,
    /// the last one wins.
    /// </summary>
    [SerializeField]
    private PlatformVersion[] m_versionPlatformOverrides;
    [SerializeField]
    private PlatformVersion m_versionDefault = new PlatformVersion();

	//
	// CONSTANTS

	public static readonly bool PLATFORM_OUYA = false;
    public static readonly int MAX_PLAYERS = 4;
	/// <summary>
	/// BossEncounter compares the total boss attempts against this to choose between respawn and
	/// the final loss.
	/// </summary>
	public static readonly int BOSS_ATTEMPTS_ALLOWED = 3;

	public static readonly string MSG_SETSPAWNER = "MsgSetSpawner";
    public static readonly string MSG_GRAB = "MsgGrab";
	public static readonly string MSG_ONOBJECTSPAWN = "MsgOnObjectSpawn";
	public static readonly string MSG_SETCRIT = "MsgSetCrit";
	public static readonly string MSG_SETATTACKER = "MsgSetAttacker";
	public static readonly string MSG_REGISTERSTAYCALLBACK = "MsgRegisterStayCallback";
	public static readonly string MSG_ONDAMAGESTAY = "MsgOnDamageStay";
    public static readonly string MSG_SETSTATE = "MsgSetState";

    public static readonly UnityEngine.Vector2 TOP_WALL_OFFSET = new UnityEngine.Vector2(0f, 14f);

    public static readonly string STR_SHADER_SPRITEPALETTED = "CyleRia/SpritePaletted";
    public static readonly string STR_MAINTEX = "_MainTex";
    public static readonly string STR_COLORRAMP = "_ColorRamp";

    //
	// TIMING VARIABLES

    public float m_buttonQueueTimer = 0.1f;
    public float m_buttonQueueTimerSpecial = 0.2f;
    public float m_knockbackStunCooldown = 0.8f;
    public float m_networkSendTime = 0.25f;
	/// <summary>
	/// Stored already squared: 4 units gives 16.
	/// </summary>
	public float m_networkSendDistSqr = 4f * 4f;
	public float m_networkSendVelDiffSqr = 4f * 4f;

    //
	// GUI VARIABLES

    public float m_guiNameBubbleDelay = 0.5f;

    //
    // PLAYER VARIABLES

    public EffectText m_prefabEffectTextPickupCost;
    public GameObject m_guiNameBubble;
    public GameObject m_pickupXP;

    public Color m_healthFlashColor = Color.red;
    public float m_healthFlashTime = 0.1f;
    public float m_bleedingHealthRatio = 0.15f;

    public float m_heroDropXPMin = 4f;
    public float m_heroDropXPMax = 8f;

    public GameObject m_attackCooldownEffect;
    public float m_attackCooldownEffectMinTime = 1f;
	public float m_attackCooldownEffectLookahead = 0.2f;

    public GameObject[] m_startingMonsters;
    public SpawnGroup m_startingWeapons;
    public Powerup m_startingPowerup;

    public exSpriteAnimClip m_heroGrabDeathAnim;
    public AnimationClip m_unityAnimAttackPrevented;

    //
	// GRAPHICS

    public SpawnGroup m_prefabBloodPools;
    public SpawnGroup m_prefabBloodSmears;
    
    public GameObject m_prefabAttackDirectionIndicator;

    public GameObject[] m_heroLevelUpEffects;
    public HeroUpgradeType[] m_heroUpgradeTypes;

    public GameObject m_prefabPixelSprite;
    public Shader m_clipShader;

	public GUIHealthBar m_guiHealthBar;
	public GUIXPBar m_guiXPBar;
	public GUIEctoplasmBar m_guiEctoplasmBar;

    //
	// DATA

	public string[] m_weaponNamesSlow;
    public string[] m_weaponNamesFast;
    public string[] m_weaponNamesWeak;
    public string[] m_weaponNamesStrong;
	public string[] m_weaponMagicDescription;
    
	public Material m_materialHeroPaletteClip;
	public Material m_materialMonsterPaletteClip;

	/// <summary>
	/// Range only limits the inspector slider; code can still assign any value.
	/// </summary>
	[Range(0f, 1f)]
	public float m_weaponCostMultMin = 0.75f;
	[Range(1f, 5f)]
	public float m_weaponCostMultMax = 1.25f;

    //
	// AUDIO

	public AudioCue m_musicTitle;
	public AudioCue m_musicGame;
	/// <summary>
	/// Played after a respawn from the boss encounter.
	/// </summary>
	public AudioCue m_musicLevel10;
	public AudioCue m_musicBossLeadIn;
	public AudioCue m_musicBoss;
	public AudioCue m_musicWin;
	public AudioCue m_musicLose;

	public AudioCue m_soundMenuAppear;
	public AudioCue m_soundMenuDisappear;
	public AudioCue m_soundGuiAppear;
	public AudioCue m_soundGuiDisappear;

    //
    // Spawngroup container

    public GameObject m_spawnGroupContainer;

    //
	// TUTORIAL

	public TutorialData m_tutorialData = new TutorialData();

    //
    // DEBUGGING

    public List<Weapon> m_debugEndGameWeapon;
    public Status m_debugEndGameStatus;
    public List<Powerup> m_debugEndGamePowerups1;
    public List<Powerup> m_debugEndGamePowerups2;

    public List<Player> m_debugMonsterList;
    public List<Weapon> m_debugWeaponList;
    public List<Powerup> m_debugPowerupList;
    public List<Powerup> m_debugPowerupStartList;

    public bool m_debugPrintDPS = false;

    /// <summary>
    /// Static so it can be read without the instance, but it stays null until Start has run.
    /// </summary>
    public static string m_versionString;

    void Start()
    {
        DontDestroyOnLoad(this);

        PlatformVersion version = m_versionDefault;
        for (int i = 0; i < m_versionPlatformOverrides.Length; ++i)
        {
            PlatformVersion pv = m_versionPlatformOverrides[i];
            // The break exits only this platform list, so the outer loop keeps going and a later
            // matching entry replaces an earlier one.
            for (int j = 0; j < pv.m_platforms.Length; ++j)
            {
                if (Application.platform == pv.m_platforms[j])
                {
                    version = pv;
                    break;
                }
            }
        }

        // With no matching entry, the default entry and its format are used.
        m_versionString = string.Format(version.m_format, version.m_majorVersion, version.m_minorVersion, version.m_buildNumber);
    }

    /// <summary>
    /// Stat upgrade entry listed in m_heroUpgradeTypes: a name, the stat it affects, the modifiers
    /// it applies and an optional effect object.
    /// </summary>
    [Serializable]
	public class HeroUpgradeType
    {
        public string m_name;
        public eHeroUpgradeType m_stat;
        public PlayerModifier[] m_modifiers;
        public GameObject m_effect;
    }
}

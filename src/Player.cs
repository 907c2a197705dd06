using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// As IAttacksOwner it answers the attack sets' questions about spawn node, facing, flip, credited
/// player and modifier stacks. As IPickupCollector it is passed to pickups found in trigger
/// contacts.
/// </summary>
public class Player : MonoBehaviour, IAttacksOwner, IPickupCollector
{
    /// <summary>
    /// State values are bit positions in STATES_CAN_ATTACK and are sent as ints through
    /// RpcSetState, so reordering members changes both the mask and the network values. None never
    /// lasts: entering it goes straight to Idle, and as m_stateNext it means no transition is
    /// pending.
    /// </summary>
    public enum ePlayerState
    {
        None,
        Spawn,
        Idle,
        Run,
        Attack,
        AttackSpecial,
        Stun,
        Knockback,
        InProp,
        ContactAnim,
        Dead,
        Stairs,
        Cutscene
    }

    /// <summary>
    /// Legacy Animation clip names for the hit flicker and for the spawn clip that Init registers.
    /// PlayUnityAnimClip and StopUnityAnimClip refuse to interrupt either of them.
    /// </summary>
    static readonly string ANIM_HIT_NAME = "AnimHitBounce";
    static readonly string ANIM_SPAWN_NAME = "AnimSpawn";
    /// <summary>
    /// SpawnIndicatorEffect sets the timer to this value, and Update only counts the timer down
    /// while it is above zero. With 0 the indicator spawns once from InitAsPlayer and never
    /// repeats.
    /// </summary>
    static readonly float INDICATOR_EFFECT_TIME = 0.0f;
    /// <summary>
    /// States in which the attack direction indicator may show. Every pass through OnEnterState
    /// ends by passing IsSet for the new state to SetAllowDirectionIndicator.
    /// </summary>
    static readonly BitMask STATES_CAN_ATTACK = new BitMask(new int[] { (int)ePlayerState.Attack, (int)ePlayerState.AttackSpecial, (int)ePlayerState.Idle, (int)ePlayerState.Run });
    /// <summary>
    /// Source name for the equipped weapon's owner status, so EquipWeapon can remove the previous
    /// weapon's status by the same key before adding a new one.
    /// </summary>
    static readonly string STR_WEAPONSTATUS = "WEP";
    /// <summary>
    /// Size of the m_attacksHit ring of recent attack ids. With 10 slots, the eleventh distinct
    /// attack overwrites the oldest entry.
    /// </summary>
    static readonly int ATTACKS_HIT_COUNT = 10;

    /// <summary>
    /// Refreshed only in debug builds at the end of Update's ownership block. Otherwise
    /// GetCurrentStateName returns null.
    /// </summary>
    private string m_dbgStateName;

    /// <summary>
    /// Set by InitAsPlayer and cleared by ResetPlayerData. An object started only through InitAsAI
    /// keeps it null and relies on m_spawner, which is why many members check it before use.
    /// </summary>
    private PlayerData m_playerData = null;

    [SerializeField]
    private bool m_isHero = false;
    [SerializeField]
    private bool m_isGhost = false;
    [SerializeField]
    private bool m_knockbackCancelsAttack = false;
    [SerializeField]
    private List<MonsterUpgradeLevel> m_monsterUpgradeLevels = null;
    [SerializeField]
    private Player[] m_evolveTo = null;
    [SerializeField]
    private float m_knockbackSpeed = 200.0f;
    [SerializeField]
    private float m_knockbackTime = 0.3f;
    [SerializeField]
    private MinMaxRange m_xpOnKill = new MinMaxRange(3, 4);
    [SerializeField]
    private float m_evolveCost = 1.0f;
    [SerializeField]
    private Vector2 m_attackSpawnNode = Vector2.right;

    /// <summary>
    /// Init registers the idle, run and dead clips every time it runs. The knockback clip is
    /// registered only when set, and with no knockback clip Knockback never enters its state.
    /// </summary>
    [SerializeField]
    private exSpriteAnimClip m_animationIdle = null;
    [SerializeField]
    private exSpriteAnimClip m_animationRun = null;
    [SerializeField]
    private exSpriteAnimClip m_animationDead = null;
    [SerializeField]
    private exSpriteAnimClip m_animationKnockback = null;
    /// <summary>
    /// Not played here, only handed out through GetAnimationStatue.
    /// </summary>
    [SerializeField]
    private exSpriteAnimClip m_animationStatue = null;

    [SerializeField]
    private GameObject m_spawnOnHit = null;

    [SerializeField]
    private Attacks.eAttackOrderType m_attackOrderType = Attacks.eAttackOrderType.Randomised;
    [SerializeField]
    private float m_comboResetTime = 1.0f;
    [SerializeField]
    private bool m_showDirectionIndicator = true;
    [SerializeField]
    private List<AttackData> m_attacks = new List<AttackData>(1);
    [SerializeField]
    private bool m_hasSpecialAttack = false;
    [SerializeField]
    private AttackData m_specialAttack = null;
    [SerializeField]
    private float m_specialAttackChargeTime = 5.0f;
    [SerializeField]
    private AudioCue m_soundHit = null;
    [SerializeField]
    private AudioCue m_soundDie = null;
    [SerializeField]
    private List<DamageEffectData> m_attackDamageEffects = new List<DamageEffectData>(1);

    [SerializeField]
    private PlayerShadow m_shadowPrefab = null;

    /// <summary>
    /// Read only by SetupPortrait. The offset is subtracted from the sprite offset, and the flag
    /// chooses the portrait's horizontal facing.
    /// </summary>
    [SerializeField]
    public Vector2 m_portraitOffset = Vector2.zero;
    [SerializeField]
    private bool m_portraitFlipped = false;

    /// <summary>
    /// m_playerAttackBase holds the character's own attacks. m_playerAttacks is the active set: a
    /// separate weapon-driven set for heroes with data and a weapon, otherwise Init makes it the
    /// same object as the base. AnimAttack fires on the active set, AnimEffect on the base set.
    /// </summary>
    private Attacks m_playerAttacks = new Attacks();
    private Attacks m_playerAttackBase = new Attacks();
    /// <summary>
    /// Initialised by Init with the active attack set, movement and health. Status changes to the
    /// animation set call back into OnAnimationSetChanged.
    /// </summary>
    private PlayerStatusManager m_statusManager = new PlayerStatusManager();
    /// <summary>
    /// m_state is the current state. m_stateNext is a pending request applied at the end of Update,
    /// with None meaning nothing is pending. m_stateTime counts seconds spent in the current state
    /// and is zeroed by SetState.
    /// </summary>
    private Player.ePlayerState m_state;
    private Player.ePlayerState m_stateNext;
    private float m_stateTime;
    private exSprite m_sprite;
    private exSpriteAnimation m_spriteAnimation;
    private Animation m_unityAnimation;
    private PlayerMovement m_playerMovement;
    private Health m_health;
    /// <summary>
    /// Gates Update. Init sets it and nothing here clears it, so a pooled object stays initialised
    /// between uses.
    /// </summary>
    private bool m_initialised;
    /// <summary>
    /// Raised by the AnimRun frame event and cleared when leaving Attack, Stun or Knockback. While
    /// raised, held movement can end an attack or knockback before its clip finishes.
    /// </summary>
    private bool m_animRunOn = false;
    /// <summary>
    /// Once the hero first presses action or moves, Update stops counting the indicator timer.
    /// </summary>
    private bool m_hasEverPressedButton;
    private float m_indicatorEffectTimer;
    /// <summary>
    /// Layer restored by AnimCollideOn on every state exit. Init records the starting layer;
    /// OnKilled overwrites it with the death layer, so later state exits keep the dead layer.
    /// </summary>
    private int m_originalLayer;
    private bool m_ai;

    /// <summary>
    /// PlayerData of the player whose object spawned this AI. It receives kill and damage credit,
    /// filters out friendly hits in OnDamaged and decides local ownership in HackIsLocalPlayer.
    /// </summary>
    private PlayerData m_spawner = null;

    private float m_shadowAlpha = 1.0f;
    /// <summary>
    /// Remaining stun seconds, counted down in the Stun and Knockback states. It starts at -1 so no
    /// stun is pending, and Stun only ever raises it.
    /// </summary>
    private float m_stunTime = -1.0f;
    private PlayerAI m_playerAI = null;
    /// <summary>
    /// Grows every frame and is zeroed when Knockback is entered or left. Knockback only enters the
    /// Knockback state again once this exceeds the knockback stun cooldown.
    /// </summary>
    private float m_timeSinceKnockback;

    /// <summary>
    /// Low-health effect parented to this object. It is spawned while GetBleeding is true and
    /// despawned when GetBleeding turns false or the character is killed.
    /// </summary>
    private GameObject m_lowHealthEffect;

    /// <summary>
    /// Props touched during the current physics step. Trigger callbacks fill the list and
    /// FixedUpdate clears it, so the input handlers see only props that are still overlapped.
    /// </summary>
    private List<Prop> m_props = new List<Prop>();
    /// <summary>
    /// Last floor zone touched. FixedUpdate resets it to Normal while the body moves faster than 1
    /// unit per second.
    /// </summary>
    private FloorZone.eType m_floorType = FloorZone.eType.Normal;

    /// <summary>
    /// Seconds accumulated toward the special. It grows every frame and returns to zero only when
    /// HandleAlternateInput spends it.
    /// </summary>
    private float m_specialCharge = 0.0f;
    /// <summary>
    /// Names of sources currently blocking attacks. Any entry, timed or not, makes both input
    /// handlers return without acting or buffering.
    /// </summary>
    private TimedList<string> m_dontAttackList = new TimedList<string>();

    /// <summary>
    /// Times of presses that have not been used yet. A press within the queue timer of now still
    /// fires. -10 keeps the buffer empty at level start, and -1 is written once a press has been
    /// acted on.
    /// </summary>
    private float m_timePressedAttack = -10;
    private float m_timePressedSpecial = -10;

    /// <summary>
    /// Damage info of a grab in which this character is the victim. AnimGrabDamage applies it,
    /// CoroutineOnGrabbedDeath reads its grabber, and it is cleared when the contact clip ends.
    /// </summary>
    private DamageInfo m_grabDamage = null;

    /// <summary>
    /// Countdown to showing the hero's name bubble. Negative means no bubble is pending.
    /// </summary>
    private float m_nameBubbleTimer = -1.0f;

    private GUIHealthBar m_healthbar;

    /// <summary>
    /// Ring of the unique ids of recent attacks that have already reported a first hit.
    /// m_attacksHitIndex points at the latest slot written.
    /// </summary>
    private int[] m_attacksHit = new int[ATTACKS_HIT_COUNT];
    private int m_attacksHitIndex = 0;

    #region API

    ///<summary>
    /// Initialise a Player spawn from pool
    ///</summary>
    public void InitAsPlayer(PlayerData playerData)
    {
        // The data is stored before Init because Init reads it to apply modifiers, pick a weapon
        // and create the XP bar. A null argument skips everything, including Init.
        m_playerData = playerData;
        if (m_playerData != null)
        {
            // Bot players use the same initialisation as anyone else; an attached Bot component is
            // also enabled and given the data.
            if (m_playerData.IsBot)
            {
                // Bot code using the old bot script
                Bot bot = GetComponent<Bot>();
                if (null != bot)
                {
                    bot.enabled = true;
                    bot.SetPlayerData(playerData);
                }
            }

            m_ai = false;
            // If the data was already bound to a different object, that object's Player drops its
            // reference first, and a ghost object despawns itself.
            if (playerData.GameObject != null && playerData.GameObject != gameObject)
            {
                playerData.GameObject.GetComponent<Player>().ResetPlayerData();
            }
            // The binding is reported before Init. The last argument is false for ghosts and for a
            // character whose state is already Dead.
            m_playerData.OnGameObjectAssigned(this.gameObject, m_isHero, !m_isGhost && m_state != ePlayerState.Dead);
            Init();
            // Init already initialises movement with the same data, so this call repeats that
            // initialisation after all of Init has finished.
            if (m_playerMovement != null)
            {
                m_playerMovement.InitAsPlayer(m_playerData);
            }
            // AI steering is turned off for player control. InitAsAI turns it back on.
            if (m_playerAI != null)
            {
                m_playerAI.enabled = false;
            }

            if (m_isHero)
            {
                gameObject.name = "Hero";
            }
            else if (m_isGhost)
            {
                gameObject.name = "Ghost";
            }
            // Active, non-ghost players get the indicator effect once here. With
            // INDICATOR_EFFECT_TIME at 0 it does not repeat.
            if (m_playerData.IsActive && !m_isGhost)
            {
                SpawnIndicatorEffect();
            }

            // Only the local owner announces the binding, by player id, so each remote copy runs
            // RpcInitAsPlayer and looks up the same PlayerData.
            if (m_playerData.IsLocalPlayer && networkView != null && Utils.IsOnline)
            {
                networkView.RPC("RpcInitAsPlayer", RPCMode.Others, m_playerData.Id);
            }

            // Heroes start the name-bubble countdown that Update handles and switch to the setup's
            // hero material.
            if (m_isHero)
            {
                m_nameBubbleTimer = Constants.Get.m_guiNameBubbleDelay;
                if (renderer != null && renderer.material != null)
                {
                    renderer.material = m_playerData.Setup.m_heroMaterial;
                }
            }
        }
    }

    ///<summary>
    /// Initialise a monster spawn from pool
    ///</summary>
    public void InitAsAI(GameObject spawner)
    {
        // Init runs first because it caches m_playerAI, which the movement's InitAsAI call below
        // needs. m_playerData is not touched, so any data assigned earlier remains.
        Init();
        m_ai = true;
        // A null spawner leaves m_spawner unchanged. Outside boss encounters, Update then kills an
        // AI whose m_spawner is null or is the hero.
        if (spawner)
        {
            m_spawner = spawner.GetComponent<Player>().GetPlayerData();
        }

        m_playerMovement.InitAsAI(m_playerAI);
        if (m_playerAI != null)
        {
            m_playerAI.enabled = true;
        }

        // Spawner is responsible for sending this to clients...

        if (Utils.IsOnline && m_spawner != null && m_spawner.IsLocalPlayer && networkView != null)
        {
            // The spawner's owner sends the spawner's id, and receivers resolve it back to a
            // GameObject in RpcInitAsAI.
            networkView.RPC("RpcInitAsAI", RPCMode.Others, m_spawner.Id);
        }
    }

    public void SpawnIndicatorEffect()
    {
        // The indicator is placed at depth 5 under this transform, so it follows the player. This
        // needs m_playerData and its setup.
        Vector3 indicatorPos = transform.position;
        indicatorPos.z = 5;
        ExtentionsMethodsPool.Spawn(m_playerData.Setup.m_indicator, indicatorPos, Quaternion.identity, transform);
        m_indicatorEffectTimer = INDICATOR_EFFECT_TIME;
    }


    public void ResetPlayerData()
    {
        // Ghost objects exist only to carry a player, so a ghost that loses its data goes back to
        // the pool.
        m_playerData = null;
        if (m_isGhost)
        {
            ExtentionsMethodsPool.Despawn(gameObject);
        }
    }

    public string GetCurrentStateName()
    {
        return m_dbgStateName;
    }

    public PlayerData GetPlayerData()
    {
        return m_playerData;
    }

    public bool GetIsHero()
    {
        return m_isHero;
    }

    public bool GetIsAI()
    {
        return m_ai;
    }

    public Attacks GetAttackComponent()
    {
        return m_playerAttacks;
    }

    public List<MonsterUpgradeLevel> GetMonsterUpgradeLevels()
    {
        return m_monsterUpgradeLevels;
    }
    public Player[] GetEvolveTo()
    {
        return m_evolveTo;
    }

    public float GetEvolveCost(PlayerGameData gameData)
    {
        // Passes the base cost through the player's EvolveCost modifier stack, so the result is
        // whatever that stack makes of m_evolveCost.
        return gameData.Modify(PlayerModifier.eType.EvolveCost, m_evolveCost);
    }

    public float GetStateTime()
    {
        return m_stateTime;
    }

    public float GetIdleTime()
    {
        // Other states report 0, so callers measure only an uninterrupted stretch of idling.
        return (m_state == ePlayerState.Idle) ? m_stateTime : 0.0f;
    }

    public FloorZone.eType GetFloorType()
    {
        return m_floorType;
    }

    public Health GetHealthComponent()
    {
        return m_health;
    }

    public bool HasSpecialOrPowerupAttack()
    {
        // A hero's swappable powerup with a special counts even when the character's own attacks
        // have none.
        if (m_isHero && m_playerData != null && m_playerData.GameData.GetPowerupSwappable() != null && m_playerData.GameData.GetPowerupSwappable().HasSpecialAttack())
        {
            return true;
        }
        return m_playerAttacks.HasSpecialAttack();
    }

    public bool GetInAttackState()
    {
        return m_state == ePlayerState.Attack || m_state == ePlayerState.AttackSpecial;
    }

    ///<summary>
    /// Returns true if this player has a special attack
    /// Does not include swappable powerup.
    /// Use HasSpecialOrPowerupAttack() instead if that includes ths power up.
    ///</summary>
    public bool HasSpecialAttack()
    {
        // Checks only the active attack set, so a special that comes only from a powerup does not
        // count here.
        return m_playerAttacks.HasSpecialAttack();
    }

    ///<summary>
    /// Returns true if this player has a PREPPED special attack
    ///</summary>
    public bool GetSpecialReady()
    {
        // Needs player data, some special source and a living player, so AI characters never
        // report ready.
        if (m_playerData == null || !HasSpecialOrPowerupAttack())
        {
            return false;
        }
        if (!m_playerData.IsAlive)
        {
            return false;
        }
        // The comparison is strict: with a charge time of 5 s, the special becomes ready on the
        // first frame the charge passes 5.
        return m_specialCharge > GetSpecialChargeTime();
    }

    ///<summary>
    /// Returns the current value of the special attack charger
    ///</summary>
    public float GetSpecialChargeTimer()
    {
        return m_specialCharge;
    }

    ///<summary>
    /// Returns true if this player has a PREPPED special attack (or will soon have)
    ///</summary>
    public bool GetSpecialReady(float leadInTime)
    {
        if (m_playerData == null || !HasSpecialOrPowerupAttack())
        {
            return false;
        }
        if (!m_playerData.IsAlive)
        {
            return false;
        }
        // The lead-in lets callers look ahead. With a charge of 4.2, a lead-in of 1 and a charge
        // time of 5, 5.2 > 5 gives true.
        return m_specialCharge + leadInTime > GetSpecialChargeTime();
    }

    public float GetSpecialChargeRatio()
    {
        // Clamped to 0..1 because the charge keeps growing after the special is ready. For
        // example, 7.5 s of charge over a 5 s charge time gives 1.
        return Mathf.Clamp(m_specialCharge / GetSpecialChargeTime(),0,1);
    }

    public float GetSpecialChargeTime()
    {
        // For heroes with data, the base time comes first from the weapon's special attack, then
        // from the swappable powerup's special, then from this prefab's own value, each passed
        // through the hero charge-time modifier.
        if (m_isHero && m_playerData != null)
        {
            if (m_playerData.GameData.GetWeaponData() != null && m_playerData.GameData.GetWeaponData().m_specialAttack != null)
            {
                return m_playerData.GameData.Modify(PlayerModifier.eType.HeroSpecialChargeTime, m_playerData.GameData.GetWeaponData().m_specialAttack.m_chargeTime);
            }
            else if (m_playerData.GameData.GetPowerupSwappable() != null && m_playerData.GameData.GetPowerupSwappable().HasSpecialAttack())
            {
                return m_playerData.GameData.Modify(PlayerModifier.eType.HeroSpecialChargeTime, m_playerData.GameData.GetPowerupSwappable().GetSpecialChargeTime());
            }

            return m_playerData.GameData.Modify(PlayerModifier.eType.HeroSpecialChargeTime, m_specialAttackChargeTime);
        }

        // Characters that are not heroes pass the prefab's own time through the monster
        // charge-time modifier of their data.
        return m_playerData.GameData.Modify(PlayerModifier.eType.MonsterSpecialChargeTime, m_specialAttackChargeTime);
    }

    ///<summary>
    /// Returns true if this player is bleeding
    ///</summary>
    public bool GetBleeding()
    {
        // A dead character never bleeds, and one at 1 health or less always does. Otherwise the
        // health ratio is compared with the bleeding ratio, modified for the hero or monster side
        // when data exists. For example, a ratio of 0.25 and 20 of 100 health gives 0.2 ≤ 0.25, so
        // it bleeds.
        if (m_health.IsDead())
        {
            return false;
        }
        if (m_health.GetHealthCurrent() <= 1.0f)
        {
            return true;
        }
        if (m_playerData != null)
        {
            PlayerModifier.eType ratioType = (m_isHero) ? PlayerModifier.eType.HeroBleedRatio : PlayerModifier.eType.MonsterBleedRatio;
            return m_health.GetHealthRatio() <= m_playerData.GameData.Modify(ratioType, Constants.Get.m_bleedingHealthRatio);
        }
        return m_health.GetHealthRatio() <= Constants.Get.m_bleedingHealthRatio;
    }

    public ePlayerState GetState()
    {
        return m_state;
    }

    public void GoDownStairs(GameObject stairs, exSpriteAnimClip heroAnim, Vector2 heroOffset)
    {
        // Entering Stairs stops movement and makes the character invincible. The given clip is
        // then registered and played, and the position snaps to the stairs plus the offset.
        // Assigning a Vector2 to the position sets z to 0.
        SetState(ePlayerState.Stairs);
        // add new animation and set it
        m_spriteAnimation.AddAnimation(heroAnim);
        m_spriteAnimation.Play(heroAnim.name);
        // jump to stairs
        transform.position = (Vector2)stairs.transform.position + heroOffset;
    }

    public void EnterProp(Vector2 position)
    {
        // Entering InProp hides the sprite, blocks input and makes the character invincible. The
        // position is set both before and after stopping movement, and the current z depth is
        // kept.
        SetState(ePlayerState.InProp);
        transform.position = new Vector3(position.x, position.y, transform.position.z);
        m_playerMovement.Stop();
        transform.position = new Vector3(position.x, position.y, transform.position.z);

        // A name bubble with a 1.0 argument is attached at the spawn node, 20 units in front in z.
        GameObject name = ExtentionsMethodsPool.SpawnBegin(Constants.Get.m_guiNameBubble);
        name.GetComponent<GUINameBubble>().Initialise(m_playerData, 1.0f);
        name.transform.parent = transform;
        name.transform.localPosition = new Vector3(m_attackSpawnNode.x, m_attackSpawnNode.y, -20);
        ExtentionsMethodsPool.SpawnFinalize(name);
    }

    public void ExitProp(Vector2 position)
    {
        // SetState then runs OnExitState for InProp, which restores visibility, input and
        // vulnerability.
        transform.position = new Vector3(position.x, position.y, transform.position.z);
        SetState(ePlayerState.Idle);
    }

    public WeaponData ChangeWeapon(WeaponData weapon)
    {
        // Returns the weapon that was equipped before, or null without player data. The new weapon
        // goes through the full EquipWeapon path, which rebuilds the attack data.
        WeaponData oldWeapon = null;
        if (m_playerData != null)
        {
            oldWeapon = m_playerData.GameData.GetWeaponData();
        }
        EquipWeapon(weapon, false);
        return oldWeapon;
    }

    public bool IsInProp()
    {
        return m_state == ePlayerState.InProp;
    }


    public exSpriteAnimClip GetAnimationStatue()
    {
        return m_animationStatue;
    }

    ///<summary>
    /// Attempt to stop all attacks by this player
    ///</summary>
    public void AttackOff(string source)
    {
        // Blocks attacks until AttackOn removes this same source name.
        m_dontAttackList.Add(source);
    }

    ///<summary>
    /// Attempt to stop all attacks by this player for a period
    ///</summary>
    public void AttackOff(string source, float time)
    {
        // The timed entry is kept by m_dontAttackList, which Update ticks every frame for the
        // owning side.
        m_dontAttackList.Add(source, time);
    }

    ///<summary>
    /// Attempt to start all attacks by this player
    ///</summary>
    public void AttackOn(string source)
    {
        // Removes one source only; attacks stay blocked while any other source remains.
        m_dontAttackList.Remove(source);
    }

    public void SetupPortrait(exSprite portraitSprite)
    {
        // The sprite is fetched here if missing, so this works before Init has run.
        if (m_sprite == null)
        {
            m_sprite = GetComponent<exSprite>();
        }
        // setup the portrait
        Vector2 portraitOffset = m_sprite.offset - m_portraitOffset;
        // The portrait offset is relative to the sprite offset and scaled by the portrait's scale.
        // For example, a sprite offset of (0,10), a portrait offset of (0,4) and a scale of 2 give
        // (0,12). It flips only when the portrait's current facing disagrees with
        // m_portraitFlipped, and mirrors the offset's x as it does.
        portraitOffset.Scale(portraitSprite.scale);
        // check if we need to flip the portraitSprite
        if (m_portraitFlipped && !portraitSprite.isHFlipped)
        {
            // change offset
            portraitOffset.x = -portraitOffset.x;
            portraitSprite.HFlip();
        }
        else if (!m_portraitFlipped && portraitSprite.isHFlipped)
        {
            // change offset
            portraitOffset.x = -portraitOffset.x;
            portraitSprite.HFlip();
        }
        portraitSprite.offset = portraitOffset;
        // Shows the first frame of whichever idle clip GetIdleAnim picks, which may be a status or
        // weapon override.
        portraitSprite.SetSprite(GetIdleAnim().frameInfos[0].atlas, GetIdleAnim().frameInfos[0].index);
    }

    public void AttachEffect(GameObject effect)
    {
        // Attached through the active set at zero offset.
        m_playerAttacks.AttachEffect(effect, Vector2.zero);
    }

    public Vector2 GetAttackSpawnNode(int forEffectId)
    {
        // The IAttacksOwner queries ignore the effect id and answer for the character as a whole.
        return m_attackSpawnNode;
    }

    public Quaternion GetFaceRotation(int forEffectId)
    {
        return m_playerMovement.GetFaceRotation();
    }

    public bool GetFlipped(int forEffectId)
    {
        // A negative x scale means the character is flipped, that is, facing left.
        return (transform.localScale.x < 0.0f);
    }

    public GameObject GetAttackSpawner(int forEffectId)
    {
        return gameObject;
    }

    public PlayerData GetAttackSpawnerPlayer()
    {
        // Attacks made by an AI are credited to the player who spawned it.
        return m_ai ? m_spawner : m_playerData;
    }

    public ValueModifierStack GetDamageModifierStack(bool isSpecial)
    {
        // Specials get no damage modifier stack. Normal attacks use the hero or monster damage
        // stack, chosen by the data's IsHero, and without data the result is null.
        if (!isSpecial && m_playerData != null)
        {
            if (m_playerData.IsHero)
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroDamage);
            }
            else
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterDamage);
            }
        }
        return null;
    }

    public ValueModifierStack GetCooldownModifierStack(bool isSpecial)
    {
        // Unlike damage, the cooldown and animation-speed stacks apply to specials as well.
        if (m_playerData != null)
        {
            if (m_playerData.IsHero)
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroAttackCooldown);
            }
            else
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterAttackCooldown);
            }
        }
        return null;
    }

    public ValueModifierStack GetAttackSpeedModifierStack(bool isSpecial)
    {
        if (m_playerData != null)
        {
            if (m_playerData.IsHero)
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroAttackAnimSpeed);
            }
            else
            {
                return m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterAttackAnimSpeed);
            }
        }
        return null;
    }

    public bool GetSpawnCooldownEffect()
    {
        // Always true: attack sets may always show cooldown effects for this owner.
        return true;
    }

    ///<summary>
    /// Called by Status Manager if an animation set has changed
    ///</summary>
    public void OnAnimationSetChanged()
    {
        // if not hurt, dead or special or attack change to idle state
        if (m_health.IsAlive() &&
            (m_state == ePlayerState.Idle || m_state == ePlayerState.Run
            || m_state == ePlayerState.Knockback || m_state == ePlayerState.Attack || m_state == ePlayerState.AttackSpecial)
            )
        {
            // Re-entering Idle replays the idle clip, which GetIdleAnim now chooses from the
            // changed set. Stun, props, contact, stairs, cutscene, spawn and death keep their
            // current clips.
            SetState(ePlayerState.Idle);
        }
    }

    public void MsgOnModifier(PlayerModifier.eType type)
    {

        // Only modifier types for this character's side matter. Health and resistance are
        // recomputed from the full modifier stack; other types are ignored.
        if ((m_isHero && type == PlayerModifier.eType.HeroHealth) 
            || (!m_isHero && type == PlayerModifier.eType.MonsterHealth))
        {
            // recalc health max
            if (m_health != null)
            {
                m_health.ModifyHealthMax(m_playerData.GameData.GetModifier(type));
            }
        }
        else if ((m_isHero && type == PlayerModifier.eType.HeroDamageResistance)
            || (!m_isHero && type == PlayerModifier.eType.MonsterDamageResistance))
        {
            if (m_health != null)
            {
                m_health.ModifyDamageResistance(m_playerData.GameData.GetModifier(type));
            }
        }
        else if ((m_isHero && type == PlayerModifier.eType.HeroMoveAnimSpeed)
                || (!m_isHero && type == PlayerModifier.eType.MonsterMoveAnimSpeed))
        {
            // The move-speed modifier applied to a base of 1.0 becomes the playback speed of the
            // clip that is playing now. Entering Run sets the speed again on the run clip it
            // chooses.
            if (m_spriteAnimation != null && m_playerData != null)
            {
                //update anim speed
                m_spriteAnimation.GetCurrentAnimation().speed = m_playerData.GameData.Modify(type, 1.0f);
            }
        }

    }

    private void MsgSuckToDoor(Vector2 amount)
    {
        // The pull toward a door moves the character only while running; idle, attacking or
        // stunned characters stay where they are.
        if (m_state == ePlayerState.Run)
        {
            transform.Translate(amount);
        }
    }

    public PlayerStatusManager GetStatusManager()
    {
        return m_statusManager;
    }

    public void AddStatus(Status status, DamageSource damageSource, string sourceName)
    {
        // Statuses are dropped once health reports death.
        if (m_health.IsAlive())
        {
            m_statusManager.AddStatus(status, damageSource, sourceName);
        }
    }

    public void AddStatus(Status status, string sourceName)
    {
        if (m_health.IsAlive())
        {
            m_statusManager.AddStatus(status, null, sourceName);
        }
    }

    public void RemoveStatus(string sourceName)
    {
        // Removal works regardless of health, so a dead character can still shed a status.
        m_statusManager.RemoveStatus(sourceName);
    }

    #endregion Public Methods


    ///<summary>
    /// Get the current idle anim
    ///</summary>
    private exSpriteAnimClip GetIdleAnim()
    {
        // Priority order: the status idle clip, which is registered with the sprite animation on
        // first use; then a hero's weapon idle clip; then the prefab's own idle clip.
        if (m_statusManager != null)
        {
            if (m_statusManager.GetIdleAnim() != null)
            {
                if (m_spriteAnimation.GetAnimation(m_statusManager.GetIdleAnim().name) == null)
                {
                    m_spriteAnimation.AddAnimation(m_statusManager.GetIdleAnim());
                }

                return m_statusManager.GetIdleAnim();
            }
        }

        // if no special anim look for a weapon override
        if (m_isHero && m_playerData != null && m_playerData.GameData.GetWeaponData() != null && m_playerData.GameData.GetWeaponData().m_weapon.m_animationIdle != null)
        {
            return m_playerData.GameData.GetWeaponData().m_weapon.m_animationIdle;
        }
        return m_animationIdle;
    }

    ///<summary>
    /// Play the players idle anim
    ///</summary>
    private void PlayIdleAnim()
    {
        m_spriteAnimation.Play(GetIdleAnim().name);
    }

    ///<summary>
    /// Play the players Hurt anim
    ///</summary>
    private void PlayKnockbackAnim()
    {
        // if an hurt specific anim exists then play it
        if (m_statusManager.GetKnockbackAnim() != null)
        {
            // Status clips are registered lazily, the first time they are needed.
            if (m_spriteAnimation.GetAnimation(m_statusManager.GetKnockbackAnim().name) == null)
            {
                m_spriteAnimation.AddAnimation(m_statusManager.GetKnockbackAnim());
            }
            m_spriteAnimation.Play(m_statusManager.GetKnockbackAnim().name);
        }
        else
        {
            // Callers only reach this when m_animationKnockback is set, because the Knockback
            // state otherwise falls back to Idle.
            m_spriteAnimation.Play(m_animationKnockback.name);
        }
    }

    ///<summary>
    /// Stun the player for the given amount of time.
    /// Cancel the attack animation if requested
    ///</summary>
    public void Stun(float time, bool cancelAnim)
    {
        // if Dead or spawn no stun will get set
        if (m_state != ePlayerState.Dead && m_state != ePlayerState.Spawn)
        {
            // Dead and Spawn ignore stuns. The longer of the remaining and the new duration wins;
            // for example, 0.5 s left plus a new 0.3 s stun keeps 0.5.
            m_stunTime = Mathf.Max(m_stunTime, time);
            if (m_stunTime > 0.0f)
            {
                // Input is locked for the whole stun under the source name Stun, which OnExitState
                // for Stun releases.
                m_playerMovement.InputOff("Stun", m_stunTime);
            }

            // set idle to stop running / attack anim


            if (m_state != ePlayerState.Knockback)
            {
                // The run clip is always replaced by idle. Other clips, such as an attack, keep
                // playing unless cancelAnim is set. During a Knockback state none of this happens,
                // though the stun time still counts down there.
                if (cancelAnim || m_state == ePlayerState.Run)
                {
                    PlayIdleAnim();
                }

                // set to stun state if not already there
                if (m_state != ePlayerState.Stun)
                {
                    // A character already in Stun stays in it: m_stateTime keeps running and no
                    // exit/enter cycle happens.
                    SetState(ePlayerState.Stun);
                }
            }
        }
    }

    public void MsgCollectPowerup(MsgParams msgParams)
    {
        if (m_playerData != null && msgParams.m_object != null)
        {
            // The powerup collects itself into the player's data. The player is then briefly
            // stunned, with the clip cancelled, and made invincible for the same 0.3 s.
            Powerup powerup = msgParams.m_object.GetComponent<Powerup>();
            powerup.Collect(m_playerData);
            Stun(0.3f, true);
            m_health.StartInvincibility("pupget", 0.3f);
        }
    }

    public void MsgCollectXP(MsgParams msgParams)
    {
        if (m_playerData != null)
        {
            // The message parameters are unused; each XP pickup grants the fixed amount per
            // pickup.
            m_playerData.OnCollectXP(SystemBalance.XPPerPickup);
        }
    }

    public void MsgCollectGold(MsgParams msgParams)
    {
        if (m_playerData != null)
        {
            // The gold amount travels in the message's float.
            m_playerData.OnGoldCollected(msgParams.m_float);
        }
    }

    public void MsgCollectHealth(MsgParams msgParams)
    {
        if (m_health != null)
        {
            // Heals by the float carried in the message, and only needs a Health component.
            m_health.Heal(msgParams.m_float);
        }
    }

    ///<summary>
    /// Stops the player from requesting input. Player will play an increase the anim then
    /// idle
    /// </summary>
    public void StartCutscene(exSpriteAnimClip animation)
    {
        // A supplied clip is added before it is played. Without one, the idle clip plays.
        if (animation != null)
        {
            m_spriteAnimation.AddAnimation(animation);
            m_spriteAnimation.Play(animation.name);
        }
        else
        {
            // default to idle
            PlayIdleAnim();
        }

        // Cutscene stops movement and input and makes the character invincible until EndCutscene
        // or MsgExitPortal returns it to Idle.
        SetState(ePlayerState.Cutscene);
    }

    ///<summary>
    /// Stops the player from requesting input. Player will play an increase the anim then
    /// idle
    ///</summary>
    public void StartCutscene(bool playIdleAnim)
    {
        // Passing false leaves whatever clip is playing.
        if (playIdleAnim)
        {
            PlayIdleAnim();
        }
        SetState(ePlayerState.Cutscene);
    }

    ///<summary>
    /// Allows the player to requst input again and sets back to idle.
    ///</summary>
    public void EndCutscene()
    {
        SetState(ePlayerState.Idle);
    }

    public void MsgEnterPortal()
    {

        // Portals reuse the Cutscene state to freeze and protect the character while it is inside.
        SetState(ePlayerState.Cutscene);
    }

    public void MsgExitPortal()
    {

        SetState(ePlayerState.Idle);
    }

    public void MsgSetSpawner(DamageSource source)
    {
        // A damage source with an owner turns this object into an AI spawned by that owner.
        if (source != null)
        {
            InitAsAI(source.m_sourceOwnerPlayer);
        }
    }

    #region Animation Messages

    ///<summary>
    /// Attacks are started by whichever frame the animation is on.
    ///</summary>
    private void AnimAttack(int effectId)
    {
        // Animation frame events name an effect id, which starts on the active set (the weapon's
        // set for armed heroes).
        m_playerAttacks.StartAttack(effectId);
    }

    ///<summary>
    /// Attacks are started by whichever frame the animation is on.
    ///</summary>
    private void AnimEffect(int effectId)
    {
        // Starts on the base set whatever weapon is equipped.
        m_playerAttackBase.StartAttack(effectId);
    }

    ///<summary>
    /// Define a frame in which a small range of movement becomes allowed (or cancels existing
    /// idle/attack).
    /// This should not be used for deciding if an attack is allowed as the player
    /// will be locked in their movement direction during an attack.
    /// Use AnimAttack for that.
    ///</summary>
    private void AnimRun()
    {
        // Raised here and lowered when Attack, Stun or Knockback is left.
        m_animRunOn = true;
    }

    ///<summary>
    /// This message is called by WindUp Anims to turn off collisions between player. This
    /// allows tegra3 and kindles to not take a hit on the wind up, esp for charge anims.
    /// Animation duty to call AnimCollideOn to enable (used for weapons that don't auto re-
    /// enable - I.E. chargers, daggers(?) )
    ///</summary>
    public void AnimCollideOff()
    {
        // Moves to a fixed layer. OnExitState calls AnimCollideOn on every transition, so this
        // override never outlives the state that set it.
        gameObject.layer = 15;
    }

    public void AnimCollideOn()
    {
        gameObject.layer = m_originalLayer;
    }

    ///<summary>
    /// This message is called by Death anims to turn shadow effect on and off
    ///</summary>
    private void AnimShadowAlpha(float alpha)
    {
        // Nothing happens when the alpha is unchanged. Below 1 the shadow's effects are hidden; at
        // 1 or more they are shown. The cached alpha only changes when a shadow child exists.
        if (m_shadowAlpha != alpha)
        {
            PlayerShadow shadow = transform.GetComponentInChildren<PlayerShadow>();
            if (shadow)
            {
                if (alpha < 1.0f)
                {
                    shadow.HideEffects();
                }
                else
                {
                    shadow.ShowEffects();
                }
                shadow.GetComponent<exSprite>().color = new Color(1.0f, 1.0f, 1.0f, alpha);
                m_shadowAlpha = alpha;
            }
        }
    }

    public void AnimShake1(float time)
    {
        // The four shake events differ only in strength: Soft, Medium, Hard and Mega.
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Soft);
    }

    public void AnimShake2(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Medium);
    }

    public void AnimShake3(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Hard);
    }

    public void AnimShake4(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Mega);
    }

    public void AnimSlowMo(float speed)
    {
        // Slow motion is keyed by the object's name, and OnExitState ends it on every transition.
        SystemTime.SlowMoBegin(name, speed);
    }

    public void AnimSlowMoEnd()
    {
        SystemTime.SlowMoEnd(name);
    }

    ///<summary>
    /// Sets the game to a temporary pause, does NOT pause animations.
    ///</summary>
    public void AnimSlowMoPause(float time)
    {
        SystemTime.SlowMoPause(name, time);
    }

    ///<summary>
    /// Can be used if nothing else is playing - I.E. POOFs on enter/exit portal.
    /// Animaiton has to be added to the animation component.
    ///</summary>
    private void AnimPlayAnim(UnityEngine.Object animation)
    {
        // Plays a legacy clip by name. If Play reports the clip missing, it is added first and
        // played again. Arguments that are not AnimationClips are ignored.
        Animation anim = GetComponent<Animation>();
        AnimationClip animClip = animation as AnimationClip;
        if (anim != null && animClip != null)
        {
            if (!anim.Play(animClip.name))
            {
                anim.AddClip(animClip, animClip.name);
                anim.Play(animClip.name);
            }
        }
    }

    #endregion Animation Messages

    private void AnimMagic(string name)
    {
        // Try and find effect
        if (m_isHero && GetPlayerData() != null)
        {
            // Heroes with data look up the tag on their current weapon. Tags with no result spawn
            // nothing.
            WeaponData weaponData = GetPlayerData().GameData.GetWeaponData();
            DamageEffectData result = weaponData.GetMagicTagResult(name);
            if (result != null)
            {
                m_playerAttacks.SpawnEffect(result);
            }
        }
    }

    private void AnimGrabDamage()
    {
        // Applied only while the grab's contact clip runs. Both contact clips are cleared first,
        // so the damage reaches health without them.
        if (m_state == ePlayerState.ContactAnim && m_grabDamage != null)
        {
            m_grabDamage.m_animOnContact = null;
            m_grabDamage.m_animOnContactVictim = null;
            m_health.Damage(m_grabDamage);
        }
    }

    ///<summary>
    /// Show reticle or arrow
    ///</summary>
    private void AnimAimShow()
    {
        // The aim events toggle the active set's direction indicator; SetState also sets whether
        // it is allowed.
        GetAttackComponent().SetDirectionIndicatorEnabled(true);
    }


    ///<summary>
    /// Hide reticle or arrow
    ///</summary>
    private void AnimAimHide()
    {
        GetAttackComponent().SetDirectionIndicatorEnabled(false);
    }

    #region Internal

    private void Init()
    {
        // The starting layer is recorded before any animation event can change it.
        m_originalLayer = gameObject.layer;
        m_sprite = GetComponent<exSprite>();
        m_spriteAnimation = GetComponent<exSpriteAnimation>();

        m_unityAnimation = GetComponent<Animation>();
        m_playerMovement = GetComponent<PlayerMovement>();
        // Movement is initialised as a player even for AI; InitAsAI initialises it again
        // afterwards.
        m_playerMovement.InitAsPlayer(m_playerData);
        m_health = GetComponent<Health>();

        // Add all the animations
        m_spriteAnimation.AddAnimation(m_animationIdle);
        // Base clips are added on every Init. Status, weapon and contact clips are added lazily
        // when first played.
        m_spriteAnimation.AddAnimation(m_animationRun);
        m_spriteAnimation.AddAnimation(m_animationDead);
        if (m_animationKnockback != null)
        {
            m_spriteAnimation.AddAnimation(m_animationKnockback);
        }
        // The grab death clip is preloaded so that the Dead state can play it by name.
        if (m_isHero && Constants.Get.m_heroGrabDeathAnim != null)
        {
            m_spriteAnimation.AddAnimation(Constants.Get.m_heroGrabDeathAnim);
        }

        m_playerMovement = GetComponent<PlayerMovement>();
        m_playerAI = GetComponent<PlayerAI>();

        m_initialised = true;

        // Base attack data is built from the prefab's own settings. The weapon set, if any, is
        // built separately below.
        Attacks.PlayerAttacksData attackData = new Attacks.PlayerAttacksData();
        // The special attack id is its index in the list. For example, three normal attacks put
        // the special at index 3. Without a special, -1 means none.
        if (m_hasSpecialAttack)
        {
            // This appends to the serialized list only if the special attack is not already its
            // last entry, so a pooled object initialised twice keeps a single copy.
            if (m_attacks.Count == 0 || m_attacks[m_attacks.Count - 1] != m_specialAttack)
            {
                m_attacks.Add(m_specialAttack);
            }
            attackData.m_specialAttackId = m_attacks.Count - 1;
        }
        else
        {
            attackData.m_specialAttackId = -1;
        }
        attackData.m_attackOrderType = m_attackOrderType;
        // Base attack speed is fixed at 1; speed changes come through GetAttackSpeedModifierStack.
        attackData.m_attackSpeed = 1.0f;
        attackData.m_comboResetTime = m_comboResetTime;
        attackData.m_attacks = m_attacks;
        attackData.m_attackDamageEffects = m_attackDamageEffects;
        attackData.m_showDirectionIndicator = m_showDirectionIndicator;
        // initialise non-weapon attacking
        m_playerAttackBase.Initialise(this, attackData);

        // Setuyp SpawnAnimation
        GetComponent<Animation>().AddClip(SystemLevel.SpawnAnimation, ANIM_SPAWN_NAME);

        // Create the HP Bar
        Vector3 guiPos = new Vector3(transform.position.x, transform.position.y + m_sprite.offset.y + (m_sprite.height) + (m_isHero ? 4 : 12), -50.0f);
        // The bar sits above the sprite's top edge, 4 units higher for heroes and 12 for others,
        // at depth -50. For example, a position y of 0, sprite offset y of 8 and height of 32 put
        // a hero's bar at 44. Heroes' bars are half width.
        GameObject health = ExtentionsMethodsPool.SpawnBegin(Constants.Get.m_guiHealthBar.gameObject, guiPos, Quaternion.identity);
        health.transform.parent = transform;
        if (m_isHero)
        {
            health.transform.localScale = new Vector3(0.5f, 1.0f, 1.0f);
        }
        else
        {
            health.transform.localScale = Vector3.one;
        }
        ExtentionsMethodsPool.SpawnFinalize(health);
        m_healthbar = health.GetComponent<GUIHealthBar>();

        // Monsters that are not ghosts register with the level on every Init.
        if (!m_isHero && !m_isGhost)
        {
            Singleton<SystemLevel>.Get.OnMonsterSpawned(gameObject);
        }

        // apply game data to stats
        if (m_playerData != null)
        {
            // Modifiers are applied once here; later changes arrive through MsgOnModifier.
            if (m_isHero)
            {
                m_health.ModifyHealthMax(m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroHealth));
                m_health.ModifyDamageResistance(m_playerData.GameData.GetModifier(PlayerModifier.eType.HeroDamageResistance));
            }
            else
            {
                m_health.ModifyHealthMax(m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterHealth));
                m_health.ModifyDamageResistance(m_playerData.GameData.GetModifier(PlayerModifier.eType.MonsterDamageResistance));
            }
        }

        // Only heroes with data and a weapon get a separate weapon set. Everyone else uses the
        // base set, so both fields then hold the same object.
        bool equipWeapon = (m_playerData != null && m_isHero && m_playerData.GameData.GetWeaponData() != null);
        if (equipWeapon)
        {
            m_playerAttacks.Initialise(this, m_playerData.GameData.GetWeaponData().CreateWeaponAttackData());
        }
        else
        {
            m_playerAttacks = m_playerAttackBase;
        }

        // The status manager receives the active set, so it has to be initialised after the weapon
        // choice above.
        m_statusManager.Initialise(gameObject, m_playerData, m_playerAttacks, m_playerMovement, m_health, OnAnimationSetChanged);

        // With onInit true, EquipWeapon skips rebuilding the attack data, which was done above,
        // and skips OnAnimationSetChanged. It still stores the weapon, re-adds the powerup special
        // and adds the weapon's status and clips, and the status needs the manager initialised
        // above.
        if (equipWeapon)
        {
            // Call once now incase a default weapon has been set
            EquipWeapon(m_playerData.GameData.GetWeaponData(), true);
        }
        // A hero's swappable powerup adds its special to the active set.
        if (m_playerData != null && m_isHero && m_playerData.GameData.GetPowerupSwappable() != null)
        {
            Powerup powerup = m_playerData.GameData.GetPowerupSwappable();
            powerup.AddSpecialAttackToPlayer(m_playerAttacks);
        }

        // Create the XP Bar
        if (m_isHero && m_health.IsAlive())
        {
            // Only living heroes get an XP bar, placed 2 units below the health bar; ghosts get an
            // ectoplasm bar in the same spot.
            ExtentionsMethodsPool.Spawn(Constants.Get.m_guiXPBar.gameObject, guiPos + Vector3.down * 2, Quaternion.identity, transform);
        }

        if (m_isGhost)
        {
            ExtentionsMethodsPool.Spawn(Constants.Get.m_guiEctoplasmBar.gameObject, guiPos + Vector3.down * 2, Quaternion.identity, transform);
        }

        // Entering Spawn: non-ghosts play the spawn clip and move on to Idle at once, while ghosts
        // stay hidden with input off until Spawn is left.
        SetState(ePlayerState.Spawn);
    }

    private void EquipWeapon(WeaponData weapon, bool onInit)
    {
        // During Init the attack set was already built from this weapon.
        if (!onInit)
        {
            m_playerAttacks.SetAttackData(weapon.CreateWeaponAttackData());
        }

        if (m_playerData != null)
        {
            // The weapon is stored on the player's game data, where GetIdleAnim, the Run entry and
            // GetSpecialChargeTime read it. A hero's powerup special is added again after the
            // attack data has changed.
            m_playerData.GameData.SetWeaponData(weapon);
            if (m_isHero && m_playerData.GameData.GetPowerupSwappable() != null)
            {
                Powerup powerup = m_playerData.GameData.GetPowerupSwappable();
                powerup.AddSpecialAttackToPlayer(m_playerAttacks);
            }
        }

        // remove any old weapon status manually first time
        RemoveStatus(STR_WEAPONSTATUS);

        // Add weapons status if any
        if (weapon.m_ownerStatus != null)
        {
            // The weapon's status goes through AddStatus, so a dead character does not get it.
            AddStatus(weapon.m_ownerStatus, STR_WEAPONSTATUS);
        }

        // Weapon idle and run clips are registered by name once, so later Play calls by name find
        // them.
        if (weapon.m_weapon.m_animationIdle != null && m_spriteAnimation.GetAnimation(weapon.m_weapon.m_animationIdle.name) == null)
        {
            m_spriteAnimation.AddAnimation(weapon.m_weapon.m_animationIdle);
        }
        if (weapon.m_weapon.m_animationRun != null && m_spriteAnimation.GetAnimation(weapon.m_weapon.m_animationRun.name) == null)
        {
            m_spriteAnimation.AddAnimation(weapon.m_weapon.m_animationRun);
        }

        // Outside Init, a living character in a normal state goes back to Idle so that the new
        // weapon's clips take over.
        if (!onInit)
        {
            OnAnimationSetChanged();
        }

    }

    private void Start()
    {
        // reset transform
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        // Start runs once for the component, so the shadow is spawned once, not on every pool
        // reuse.
        if (m_shadowPrefab)
        {
            m_shadowPrefab.SpawnOnPlayer(this);
        }
    }

    private void OnEnable()
    {
        // Ghosts skip the room-containment loop; others start it each time the object is enabled.
        if (!m_isGhost)
        {
            StartCoroutine(CoroutineCheckInsideRoom());
        }
    }

    private void OnDisable()
    {
        StopCoroutine("CoroutineCheckInsideRoom");
    }

    private void OnDestroy()
    {
        // Cleanup is skipped while the main system reports that shutdown is in progress.
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }

        if (m_statusManager != null)
        {
            m_statusManager.OnDestroy();
        }
        if (m_playerAttacks != null)
        {
            m_playerAttacks.OnOwnerDestroyed();
        }
    }

    private void FixedUpdate()
    {
        // FixedUpdate runs before the physics step's trigger callbacks refill the list, so the
        // list holds only props still being touched.
        m_props.Clear();
        // A squared speed above 1 means moving faster than 1 unit per second. That forgets the
        // floor zone; a zone still touched sets it again through OnTriggerStay.
        if (rigidbody.velocity.sqrMagnitude > 1.0f)
        {
            m_floorType = FloorZone.eType.Normal;
        }
    }

    ///<summary>
    /// This function is used to see if all RPCs for this monster should be
    /// synchronized. Simplified exploit protection for the PlayerHas___ messages.
    /// Only "real" player monsters can cast the modifiers.
    ///</summary>
    private bool HackIsLocalPlayer()
    {
        // An AI follows its spawner's ownership and a player follows its own data. With neither,
        // the object counts as local.
        if (m_ai && m_spawner != null)
        {
            return m_spawner.IsLocalPlayer;
        }
        else if (m_playerData != null)
        {
            return m_playerData.IsLocalPlayer;
        }
        return true;
    }

    private void Update()
    {
        // Nothing runs until Init has cached the components.
        if (!m_initialised)
        {
            return;
        }

        // Only the owning side ticks attacks, statuses and state logic. Remote copies change state
        // only through RpcSetState.
        if (HackIsLocalPlayer())
        {
            m_dontAttackList.Update();

            // Update attacks
            m_playerAttacks.Update();

            // Update status's
            m_statusManager.Update();

            // Update state
            OnUpdateState();

            // handle state changes
            if (m_stateNext != ePlayerState.None)
            {
                // The request queued during OnUpdateState is applied here, once per frame, after
                // all state logic has run.
                SetState(m_stateNext);
            }
        }
        if (Debug.isDebugBuild)
        {
            m_dbgStateName = m_state.ToString();
        }

        // The indicator countdown only runs until the hero first acts or moves.
        if (m_isHero && !m_hasEverPressedButton && m_playerData != null)
        {
            if (m_playerData.GetInputDownAction() || IsMoving())
            {
                m_hasEverPressedButton = true;
            }
            if (m_indicatorEffectTimer > 0.0f)
            {
                m_indicatorEffectTimer -= Time.deltaTime;
                if (m_indicatorEffectTimer <= 0.0f)
                {
                    SpawnIndicatorEffect();
                }
            }
        }

        // Outside boss encounters, an AI whose spawner is missing or is the hero kills itself.
        if (m_ai && m_health.IsAlive() && !SystemLevel.GetBossEncounterActive())
        {
            if (m_spawner == null || m_spawner.IsHero)
            {
                m_health.Suicide();
            }
        }

        // Non-boss AI may need to be killed if they leave the room
        if (m_ai && m_health.IsAlive() && !SystemLevel.GetInCurrentRoom(transform.position))
        {
            // This room check runs on every peer, not only the owner.
            m_health.Suicide();
        }

        // When the countdown crosses zero, a name bubble with the default duration is attached
        // once.
        if (m_nameBubbleTimer > 0.0f)
        {
            m_nameBubbleTimer -= Time.deltaTime;
            if (m_nameBubbleTimer <= 0.0f)
            {
                GameObject name = ExtentionsMethodsPool.SpawnBegin(Constants.Get.m_guiNameBubble);
                name.GetComponent<GUINameBubble>().Initialise(m_playerData);
                name.transform.parent = transform;
                name.transform.localPosition = new Vector3(m_attackSpawnNode.x, m_attackSpawnNode.y, -20);
                ExtentionsMethodsPool.SpawnFinalize(name);
            }
        }

        // These timers grow on every peer and in every state, including while dead.
        m_specialCharge += Time.deltaTime;
        m_timeSinceKnockback += Time.deltaTime;
        // GetBleeding is checked every frame. Because it returns false for a dead character, the
        // low-health effect is removed on death.
        if (m_lowHealthEffect == null && GetBleeding())
        {
            m_lowHealthEffect = ExtentionsMethodsPool.Spawn(SystemLevel.PrefabEffectLowHealth, transform.position, Quaternion.identity, transform);
        }
        else if (m_lowHealthEffect != null && !GetBleeding())
        {
            ExtentionsMethodsPool.Despawn(m_lowHealthEffect.gameObject);
            m_lowHealthEffect = null;
        }

    }

    private void SetState(ePlayerState state)
    {
        // Order matters: OnExitState sees the old m_state, then OnEnterState sees the new one and
        // receives the old one as an argument. m_stateNext is cleared before entering, so a
        // request made during entry survives.
        OnExitState(state);

        ePlayerState oldState = m_state;
        m_state = state;
        m_stateNext = ePlayerState.None;
        // A SetState inside OnEnterState (for None, Spawn, or Attack with no attacks) nests a full
        // transition. The outer call then zeroes m_stateTime and sends its own RPC after the inner
        // one.
        OnEnterState(oldState);
        m_stateTime = 0.0f;

        // Send Net messages
        if (m_playerData != null && networkView != null && m_playerData.IsLocalPlayer && Utils.IsOnline)
        {
            // The state travels as its int value. Receivers replay it through SetState, and only a
            // receiver whose data is the local player sends it on.
            networkView.RPC("RpcSetState", RPCMode.Others, (int)state);
        }
    }

    [RPC]
    private void RpcSetState(int stateId)
    {
        // Applies the remote state with the full exit and enter logic, even on copies that skip
        // OnUpdateState.
        SetState((ePlayerState)stateId);
    }

    private void SetStateDeferred(ePlayerState state)
    {
        // Only the last request in a frame counts; Update applies it.
        m_stateNext = state;
    }

    private void OnEnterState(ePlayerState oldState)
    {
        switch (m_state)
        {
            case ePlayerState.None:
                {
                    // None never lasts and moves straight on to Idle.
                    SetState(ePlayerState.Idle);
                    break;
                }
            case ePlayerState.Spawn:
                {
                    if (!m_isGhost)
                    {
                        // Non-ghosts play the legacy spawn clip and continue straight to Idle,
                        // spending no frame in Spawn.
                        GetComponent<Animation>().Play(ANIM_SPAWN_NAME);
                        SetState(ePlayerState.Idle);
                    }
                    else
                    {
                        // Ghosts stay in Spawn, hidden and without input. OnUpdateState leaves
                        // Spawn after the ghost spawn delay, and OnExitState shows them again.
                        renderer.enabled = false;
                        m_playerMovement.InputOff("Spawn");
                        PlayIdleAnim();
                    }
                    break;
                }
            case ePlayerState.Idle:
                {
                    PlayIdleAnim();

                    // add the override idle anim
                    PlayUnityAnimClip(m_statusManager.GetUnityIdleAnim());
                    break;
                }
            case ePlayerState.Run:
                {
                    // The run clip is chosen like the idle one: a status clip (registered on first
                    // use), then a hero's weapon clip, then the prefab's own.
                    string runAnim;
                    if (m_statusManager.GetRunAnim() != null)
                    {
                        if (m_spriteAnimation.GetAnimation(m_statusManager.GetRunAnim().name) == null)
                        {
                            m_spriteAnimation.AddAnimation(m_statusManager.GetRunAnim());
                        }
                        runAnim = m_statusManager.GetRunAnim().name;
                    }
                    else if (m_isHero && m_playerData != null && m_playerData.GameData.GetWeaponData() != null && m_playerData.GameData.GetWeaponData().m_weapon.m_animationRun != null)
                    {
                        runAnim = m_playerData.GameData.GetWeaponData().m_weapon.m_animationRun.name;
                    }
                    else
                    {
                        runAnim = m_animationRun.name;
                    }

                    // apply the movement multiplier
                    if (m_playerData != null)
                    {
                        // The move-speed modifier scales the chosen clip's playback. For example,
                        // a modifier result of 1.5 plays the run cycle 50% faster.
                        m_spriteAnimation.GetAnimation(runAnim).speed = m_playerData.GameData.Modify((m_isHero ? PlayerModifier.eType.HeroMoveAnimSpeed : PlayerModifier.eType.MonsterMoveAnimSpeed), 1.0f);
                    }

                    m_spriteAnimation.Play(runAnim);

                    // new unity anim
                    PlayUnityAnimClip(m_statusManager.GetUnityRunAnim());
                    break;
                }
            case ePlayerState.Attack:
            case ePlayerState.AttackSpecial:
                {
                    // With no configured attacks the character goes straight back to Idle.
                    // m_attacks also holds the special when one is configured.
                    if(m_attacks.Count == 0)
                    {
                        SetState(ePlayerState.Idle);
                        break;
                    }
                    if (m_ai)
                    {
                        // this should not execute for specials
                        if (m_playerAI != null)
                        {
                            // The AI picks the attack index itself and is told that the attack
                            // began.
                            m_playerAttacks.OnEnterAttackState(m_playerAI.GetAttackToStart());
                            m_playerAI.OnAttack();
                        }
                    }
                    else
                    {
                        // Player specials notify the data and start the special on the active set.
                        if (m_state == ePlayerState.AttackSpecial)
                        {
                            m_playerData.OnSpecialAttack();
                            m_playerAttacks.OnEnterAttackStateSpecial();
                        }
                        else
                        {
                            Status status = null;
                            if (m_isHero && m_playerData != null && m_playerData.GameData.GetWeaponData() != null)
                            {
                                WeaponData weapon = m_playerData.GameData.GetWeaponData();
                               
                                // Normal hero attacks roll the weapon's status chance. For
                                // example, a chance of 0.25 attaches the status to roughly one
                                // attack in four.
                                if (weapon.m_status != null && UnityEngine.Random.value <= weapon.m_statusChance)
                                {
                                    status = weapon.m_status;
                                }
                            }
                            // The first argument is true only when Attack is entered again from
                            // Attack, as happens when a press arrives mid-attack.
                            m_playerAttacks.OnEnterAttackState(oldState == ePlayerState.Attack, status);
                        }
                    }
                    // Powerups hear OnAttack only for a hero's normal attacks.
                    if (m_state == ePlayerState.Attack && m_playerData != null && m_isHero)
                    {
                        m_playerData.GameData.MessagePowerups("OnAttack");
                    }
                    break;
                }
            case ePlayerState.Stun:
                {
                    break;
                }
            case ePlayerState.Knockback:
                {
                    m_timeSinceKnockback = 0;
                    // Without a knockback clip, the state queues Idle instead of playing a clip.
                    if (m_animationKnockback == null)
                    {
                        // should be overridden already by knockback method, but this stops hanging
                        // if the method is forgotten.
                        SetStateDeferred(ePlayerState.Idle);
                    }
                    else
                    {
                        // Input is paused while the clip plays; OnExitState turns it back on for
                        // every transition.
                        PlayKnockbackAnim();
                        m_playerMovement.AnimInputOff();
                    }
                    break;
                }
            case ePlayerState.InProp:
                {
                    // Invincibility and input blocking use the source name Prop, which OnExitState
                    // for InProp releases.
                    m_health.StartInvincibility("Prop");
                    m_playerMovement.InputOff("Prop");
                    renderer.enabled = false;
                    m_spriteAnimation.enabled = false;
                    if (m_isGhost)
                    {
                        GetComponent<Ghost>().OnEnterProp();
                    }
                    break;
                }
            case ePlayerState.ContactAnim:
                {
                    // The collider is off during the contact clip. OnExitState turns it back on
                    // and restores input.
                    collider.enabled = false;
                    m_playerMovement.InputOff("grab");
                    m_playerAttacks.SetAllowDirectionIndicator(false);
                    break;
                }

            case ePlayerState.Stairs:
                {
                    // OnExitState has no Stairs case, so leaving Stairs does not undo any of this.
                    m_playerMovement.InputOff("stairs");
                    m_playerMovement.Stop();
                    m_playerMovement.enabled = false;
                    m_health.StartInvincibility("stairs");
                    transform.localScale = Vector3.one;
                    break;
                }

            case ePlayerState.Cutscene:
                {
                    // Undone by OnExitState for Cutscene under the same source name, cut.
                    m_playerMovement.InputOff("cut");
                    m_playerMovement.Stop();
                    m_health.StartInvincibility("cut");
                    break;
                }

            case ePlayerState.Dead:
                {
                    // A hero killed while in a contact animation plays the grab death clip, if one
                    // exists, and starts the coroutine that releases the grabber.
                    bool grab = m_isHero && oldState == ePlayerState.ContactAnim;
                    m_spriteAnimation.Play(grab && Constants.Get.m_heroGrabDeathAnim != null ? Constants.Get.m_heroGrabDeathAnim.name : m_animationDead.name);
                    if (grab)
                    {
                        StartCoroutine(CoroutineOnGrabbedDeath());
                    }
                    break;
                }
            default:
                break;
        }


        // This runs after every entry, nested ones included, so the last state entered decides
        // whether the indicator is allowed.
        m_playerAttacks.SetAllowDirectionIndicator(STATES_CAN_ATTACK.IsSet((int)m_state));
    }


    private void CancelGrab()
    {
        SetState(ePlayerState.Idle);
    }

    private void OnExitState(ePlayerState newState)
    {
        // reset some static stuff used in anim messenger
        AnimCollideOn();
        AnimShadowAlpha(1.0f);
        m_playerMovement.AnimInputOn();
        m_playerMovement.AnimMoveStop();
        m_playerMovement.AnimInputMultiplyStop();
        // Every transition first clears the overrides that animation events may have set:
        // collision layer, shadow alpha, animated input and movement, health animation tags and
        // slow motion. None of them carries into the next state.
        if (m_health)
        {
            m_health.AnimClearTags();
        }

        // this is for knockbacks which spawn a new knockback state as they enter
        // state, meaning the old one doesnt to knockback specific logic
        if (m_state != ePlayerState.Knockback)
        {
            m_playerMovement.ForceRotationUpdate();
        }
        m_playerMovement.SetAnimMoveEnabled(true);
        SystemTime.SlowMoEnd(name);

        // Then the old state's own setup is undone. Leaving Dead turns input off under the source
        // name Death rather than on.
        switch (m_state)
        {
            case ePlayerState.Idle:
                {
                    StopUnityAnimClip();
                    break;
                }
            case ePlayerState.Run:
                {
                    StopUnityAnimClip();
                    break;
                }
            case ePlayerState.Spawn:
                {
                    if (m_isGhost)
                    {
                        renderer.enabled = true;
                        m_playerMovement.InputOn("Spawn");
                    }
                    break;
                }
            case ePlayerState.Attack:
            case ePlayerState.AttackSpecial:
                {
                    // The attack set is told the attack is over, and the AnimRun flag resets.
                    m_playerAttacks.OnExitAttackState();
                    m_animRunOn = false;
                    break;
                }
            case ePlayerState.Stun:
                {
                    m_animRunOn = false;
                    // Releases the input lock that Stun placed under the source name Stun.
                    m_playerMovement.InputOn("Stun");
                    break;
                }
            case ePlayerState.Knockback:
                {
                    m_animRunOn = false;
                    // Leaving Knockback restarts the cooldown, so the next Knockback state needs
                    // the full cooldown from this moment.
                    m_timeSinceKnockback = 0;
                    break;
                }

            case ePlayerState.InProp:
                {
                    // Undoes everything InProp set up under the source name Prop.
                    m_health.StopInvincibility("Prop");
                    m_playerMovement.InputOn("Prop");
                    renderer.enabled = true;
                    m_spriteAnimation.enabled = true;
                    if (m_isGhost)
                    {
                        GetComponent<Ghost>().OnExitProp();
                    }
                    break;
                }
            case ePlayerState.ContactAnim:
                {
                    collider.enabled = true;
                    m_playerMovement.InputOn("grab");

                    // Relying on spawner to kill us, else it looks bad.

                    break;
                }

            case ePlayerState.Dead:
                {
                    // A character leaving Dead has no input under the source name Death.
                    m_playerMovement.InputOff("Death");
                    break;
                }

            case ePlayerState.Cutscene:
                {
                    m_playerMovement.InputOn("cut");
                    m_health.StopInvincibility("cut");
                    break;
                }
            default:
                break;
        }
    }

    ///<summary>
    /// Check if the player has activated an action
    ///</summary>
    private bool HandleActionInput()
    {
        bool startedAction = false;

        // AI characters start an attack whenever their AI reports a non-negative attack index;
        // player input is not read.
        if (m_ai)
        {
            if (m_playerAI != null && m_playerAI.GetAttackToStart() >= 0)
            {
                startedAction = true;
                SetStateDeferred(ePlayerState.Attack);
            }
            return startedAction;
        }

        // Without data, or with any source blocking attacks, the handler returns and the press is
        // not buffered.
        if (m_playerData == null || !m_dontAttackList.Empty())
        {
            return false;
        }

        bool sendEvent = m_playerData.GetInputDownAction();
        // A press made within m_buttonQueueTimer seconds still counts. For example, a press at
        // 10.00 s with a 0.2 s queue can still fire at 10.15 s once an attack is allowed.
        bool pressedBuffered = (Time.timeSinceLevelLoad - m_timePressedAttack) < Constants.Get.m_buttonQueueTimer;

        // Check props first
        m_props.RemoveAll(p => p == null);

        // closest to player is first
        IComparer<Prop> comparer = new PropComparer(transform.position);

        // Props are sorted nearest first, using a comparer built on the current position.
        m_props.Sort(comparer);

        // Only the nearest prop that accepts an action is tried. It takes the press, and farther
        // props are never tried, even when no press is pending.
        foreach (Prop prop in m_props)
        {
            // check for actions
            if (prop.OnPlayerCanAction(GetPlayerData(), false))
            {
                if (sendEvent || pressedBuffered)
                {
                    prop.OnAction(this, false);
                    startedAction = true;
                }
                break;
            }
        }

        // Attacks need the attack set's permission. If a status prevents attacking, the blocked
        // clip plays instead.
        if (sendEvent || pressedBuffered)
        {
            if (!startedAction)
            {
                if (m_playerAttacks.CanAttack(false))
                {
                    if (!m_statusManager.GetPreventAttack())
                    {
                        startedAction = true;
                        SetStateDeferred(ePlayerState.Attack);
                    }
                    else if(Constants.Get.m_unityAnimAttackPrevented != null)
                    {
                        PlayUnityAnimClip(Constants.Get.m_unityAnimAttackPrevented);
                    }
                }
            }
        }

        // A used press is cleared. A fresh press that did nothing is remembered for buffering.
        if (startedAction)
        {
            m_timePressedAttack = -1;
        }
        else if (sendEvent)
        {
            m_timePressedAttack = Time.timeSinceLevelLoad;
        }

        return startedAction;
    }

    ///<summary>
    /// Check if the player has activated an Special
    ///</summary>
    private bool HandleAlternateInput()
    {
        // Specials are for players only, and any attack block also stops them.
        if (m_ai || m_playerData == null || !m_dontAttackList.Empty())
        {
            return false;
        }

        bool startedAction = false;
        bool sendEvent = m_playerData.GetInputDownBack();
        // Specials use their own queue timer.
        bool pressedBuffered = (Time.timeSinceLevelLoad - m_timePressedSpecial) < Constants.Get.m_buttonQueueTimerSpecial;

        // Check props first
        foreach (Prop prop in m_props)
        {
            // check for actions
            if (prop.OnPlayerCanAction(GetPlayerData(), true))
            {
                if (sendEvent || pressedBuffered)
                {
                    prop.OnAction(this, true);
                    startedAction = true;
                }
                break;
            }
        }

        // Ghosts first spend a fresh press on spawning fodder. If the spawn fails, the press is
        // left for the special.
        if(sendEvent && !startedAction && m_isGhost)
        {
            startedAction = GetComponent<Ghost>().SpawnFodder();
        }

        if (sendEvent || pressedBuffered)
        {
            if (!startedAction)
            {
                // A special needs the set's permission and some special source. If the charge has
                // not passed the charge time, or a status prevents attacking, the blocked clip
                // plays.
                if (m_playerAttacks.CanAttack(true) && HasSpecialOrPowerupAttack())
                {
                    if (GetSpecialReady() && !m_statusManager.GetPreventAttack())
                    {
                        // The charge is spent as soon as the special is chosen. Powerups hear
                        // OnSpecial even when the special comes only from a powerup, in which case
                        // no attack state is entered here.
                        m_specialCharge = 0.0f;
                        startedAction = true;
                        m_playerData.GameData.MessagePowerups("OnSpecial");
                        if (HasSpecialAttack())
                        {
                            // When the level has a test special assigned, its effect spawns
                            // directly at the mirrored spawn node instead of the character
                            // entering AttackSpecial.
                            if (SystemLevel.Instance.m_testSpecialAttack == null)
                            {
                                SetStateDeferred(ePlayerState.AttackSpecial);
                            }
                            else
                            {
                                // For designer level iterating
                                Vector3 offset = m_attackSpawnNode;
                                if (transform.localScale.x < 0.0f)
                                {
                                    offset.x = -offset.x;
                                }
                                Vector3 fxPos = transform.position;
                                // Effects without a DepthHandler get their z lowered by 10; others
                                // sit at z 0.
                                if (SystemLevel.Instance.m_testSpecialAttack.GetComponent<DepthHandler>() == null)
                                {
                                    offset.z -= 10;
                                }
                                else
                                {
                                    fxPos.z = 0;
                                }
                                fxPos += offset;
                                GameObject spawned = ExtentionsMethodsPool.SpawnBegin(SystemLevel.Instance.m_testSpecialAttack, fxPos, GetFaceRotation(-1));
                                // The spawner message gives the effect the same credit a normal
                                // attack would carry, using effect id -1.
                                spawned.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(spawned, GetAttackSpawner(-1), GetAttackSpawnerPlayer()), SendMessageOptions.DontRequireReceiver);
                                ExtentionsMethodsPool.SpawnFinalize(spawned);
                            }
                        }
                    }
                    else if (Constants.Get.m_unityAnimAttackPrevented != null)
                    {
                        PlayUnityAnimClip(Constants.Get.m_unityAnimAttackPrevented);
                    }
                }
            }
        }

        if (startedAction)
        {
            m_timePressedSpecial = -1;
        }
        else if (sendEvent)
        {
            m_timePressedSpecial = Time.timeSinceLevelLoad;
        }

        return startedAction;
    }

    private void OnUpdateState()
    {
        switch (m_state)
        {

            case ePlayerState.None:
                {
                    // A None state is left on the next apply.
                    SetStateDeferred(ePlayerState.Idle);
                    break;
                }
            case ePlayerState.Spawn:
                {
                    // Spawn ends after the ghost spawn delay. Until then, a non-ghost still in
                    // Spawn is kept hidden and without input on every frame.
                    if (m_stateTime > SystemLevel.GhostSpawnDelay)
                    {
                        SetStateDeferred(ePlayerState.Idle);
                    }
                    // super duper stupid hack #1
                    else if (!m_isGhost)
                    {
                        renderer.enabled = false;
                        m_playerMovement.InputOff("Spawn");
                    }
                    break;
                }
            case ePlayerState.Idle:
                {
                    // Movement and input are both checked in the same frame. A special taken by
                    // HandleAlternateInput skips the normal action, and a later request replaces
                    // the Run request because only the last request counts.
                    if (IsMoving())
                    {
                        SetStateDeferred(ePlayerState.Run);
                    }

                    if (!HandleAlternateInput())
                    {
                        HandleActionInput();
                    }

                    // Restarts the status's legacy idle clip whenever legacy animation has
                    // stopped. The sprite idle clip decides whether a status override is active.
                    if (m_unityAnimation != null && m_statusManager.GetIdleAnim() != null && !m_unityAnimation.isPlaying)
                    {
                        PlayUnityAnimClip(m_statusManager.GetUnityIdleAnim());
                    }

                    break;
                }
            case ePlayerState.Run:
                {
                    // Run mirrors Idle: stopping queues Idle, and either input can queue an attack
                    // instead.
                    if (!IsMoving())
                    {
                        SetStateDeferred(ePlayerState.Idle);
                    }

                    if (!HandleAlternateInput())
                    {
                        HandleActionInput();
                    }

                    if (m_unityAnimation != null && m_statusManager.GetRunAnim() != null && !m_unityAnimation.isPlaying)
                    {
                        PlayUnityAnimClip(m_statusManager.GetUnityRunAnim());
                    }

                    break;
                }
            case ePlayerState.Attack:
            case ePlayerState.AttackSpecial:
                {
                    // During an attack, a new press chains straight into another attack or
                    // special. Otherwise the state ends when the clip finishes, or earlier, into
                    // Run, when movement is held after an AnimRun event.
                    if (!HandleActionInput() && !HandleAlternateInput())
                    {
                        bool AnimFinished = !m_spriteAnimation.IsPlaying();
                        if (HasMovementInput())
                        {
                            if (AnimFinished || m_animRunOn)
                            {
                                SetStateDeferred(ePlayerState.Run); // cancel out after anim is finished
                            }
                        }
                        else if (AnimFinished) // cancel out after anim is finished
                        {
                            SetStateDeferred(ePlayerState.Idle);
                        }
                    }
                    break;
                }
            case ePlayerState.Stun:
                {
                    // When the clip ends, idle replays, so idle loops for the rest of the stun.
                    if(!m_spriteAnimation.IsPlaying())
                    {
                        PlayIdleAnim();
                    }
                    // Stun(0.5) at 60 fps leaves after roughly 30 frames, once the counter drops
                    // below zero.
                    m_stunTime -= Time.deltaTime;

                    if (m_stunTime < 0.0f)
                    {
                        SetStateDeferred(ePlayerState.Idle);
                    }
                    break;
                }
            case ePlayerState.Knockback:
                {
                    // Knockback ends with its clip. After an AnimRun event, remaining stun time
                    // turns it into Stun, or held movement turns it into Run. Actions are allowed
                    // again once no stun time remains.
                    if (!m_spriteAnimation.IsPlaying())
                    {
                        SetStateDeferred(ePlayerState.Idle);
                    }

                    m_stunTime -= Time.deltaTime;
                    if (m_animRunOn)
                    {
                        if (m_stunTime > 0)
                        {
                            SetStateDeferred(ePlayerState.Stun);
                        }
                        else if (HasMovementInput())
                        {
                            SetStateDeferred(ePlayerState.Run);
                        }
                    }
                    if (m_stunTime <= 0 && !HandleAlternateInput())
                    {
                        HandleActionInput();
                    }
                    break;
                }
            case ePlayerState.InProp:
                {
                    // sod all
                    break;
                }
            case ePlayerState.Dead:
                {
                    // sod all
                    break;
                }

            case ePlayerState.Stairs:
                {
                    // Stops going down forced anim affecting depth but you cant stop message that calcs depth
                    transform.localScale = Vector3.one;
                    // Reapplied on every frame so the scale stays at one for as long as the
                    // character is in Stairs.
                    break;
                }

            case ePlayerState.ContactAnim:
                {
                    // The grab damage is cleared when the contact clip ends, so AnimGrabDamage
                    // cannot fire later.
                    if(!m_spriteAnimation.IsPlaying())
                    {
                        SetStateDeferred(ePlayerState.Idle);
                        m_grabDamage = null;
                    }
                    break;
                }

            default:
                break;
        }

        // Counted after the state logic, so during the first update in a state m_stateTime is
        // still 0.
        m_stateTime += Time.deltaTime;
    }

    public void KnockbackPush(Vector2 direction, float multiplier)
    {
        // Dont push if speed is zero
        float s = (m_knockbackSpeed * multiplier);
        // The push is skipped only when speed × multiplier is about zero. Otherwise direction ×
        // speed × multiplier is held for m_knockbackTime seconds.
        if (!Mathf.Approximately(s, 0.0f))
        {
            Vector2 force = direction * m_knockbackSpeed * multiplier;
            m_playerMovement.Push(force, m_knockbackTime);
        }
    }

    private void Knockback(DamageInfo info, float knockbackMultiplier)
    {
        // Dont push if direction is zero
        if (info.m_direction == Vector2.zero)
        {
            return;
        }

        // Initial hit knock back - as long as something has attacked us then we react
        if (m_spawnOnHit && info.m_amount > 0.0f)
        {
            // Spawn offset needs a rotation applying (Left only atm)
            Vector2 offset = m_attackSpawnNode;

            // Is source available?
            if (info.m_source != null && info.m_source.m_source != null)
            {
                // If source is flipped left then apply a flip on this too...
                if (info.m_source.m_source.transform.localScale.x < 0.0f)
                {
                    // The offset's x is mirrored when the attacker faces left.
                    offset.x = -offset.x;
                }
            }

            // The hit effect is rotated along the hit direction.
            ExtentionsMethodsPool.Spawn(m_spawnOnHit, (Vector2)transform.position + offset, Utils.GetDirectionRotation(info.m_direction));
        }


        // The push combines the prefab speed, the damage's multiplier and the caller's multiplier.
        // For example, 200 × 1.5 × 0.25 gives 75 for a hit on an already dead body.
        float s = (m_knockbackSpeed * info.m_knockbackMultiplier) * knockbackMultiplier;
        if (!Mathf.Approximately(s, 0.0f))
        {
            Vector2 force = info.m_direction * m_knockbackSpeed * info.m_knockbackMultiplier * knockbackMultiplier;
            m_playerMovement.Push(force, m_knockbackTime);
        }

        // The character reacts only to real damage while alive. An attack is interrupted only when
        // m_knockbackCancelsAttack allows it. Within the cooldown, or without a knockback clip, an
        // interrupted attack becomes a zero-length stun, while an idle or running character is
        // only pushed.
        if (info.m_amount > 0.0f && m_health.IsAlive())
        {
            // Tell the attacks that we have been cut off
            if (m_knockbackCancelsAttack || !GetInAttackState())
            {
                if (m_animationKnockback != null && m_timeSinceKnockback > Constants.Get.m_knockbackStunCooldown)
                {
                    SetState(ePlayerState.Knockback);
                }
                else if (GetInAttackState())
                {
                    Stun(0.0f, true);
                }
            }
        }
    }

    ///<summary>
    /// Player has been damaged
    ///</summary>
    private void OnDamaged(DamageInfo info)
    {
        // Hits whose source player is this character's own data, or its spawner for an AI, are
        // dropped entirely. For an AI with no spawner, a source with no player also matches.
        if (m_ai && m_spawner == info.m_source.m_sourcePlayer || m_playerData != null && m_playerData == info.m_source.m_sourcePlayer)
        {
            // protect against friendly fire / healing / bugs
            return;
        }

        // Tell the original attacker
        Player player = null;
        // The attacker is found through the owner object of the damage source.
        if (info.m_source.m_sourceOwnerPlayer != null)
        {
            player = info.m_source.m_sourceOwnerPlayer.GetComponent<Player>();
        }

        // The attacker's data hears of the damage, except during boss encounters.
        if (player != null && player.m_playerData != null && !SystemLevel.GetBossEncounterActive())
        {
            player.m_playerData.OnDamagedPlayer(m_playerData, info.m_amount);
        }

        // While this character is held in a contact animation there is no knockback, stun, sound,
        // flash or powerup message; statuses still see the hit.
        if (m_state != ePlayerState.ContactAnim)
        {

            Knockback(info, 1.0f);

            // Check if the monster is to go into stun anim for some time instead
            if (info.m_stunTime > 0)
            {
                // Stun runs after Knockback, so a Knockback state just entered keeps its clip and
                // Stun only extends the stun time.
                Stun(info.m_stunTime, false);
            }

            if (m_soundHit)
            {
                SystemAudio.Play(m_soundHit, transform);
            }


            PlayHitAnim();


            if (m_playerData != null && m_isHero)
            {
                m_playerData.GameData.MessagePowerups("OnDamaged");
            }
        }


        // Statuses see every hit that gets past the friendly filter.
        m_statusManager.OnDamaged(info);
    }

    ///<summary>
    /// Player has been killed
    ///</summary>
    private void OnKilled(DamageInfo info)
    {
        // The low-health effect goes away with the kill.
        if (m_lowHealthEffect != null)
        {
            ExtentionsMethodsPool.Despawn(m_lowHealthEffect.gameObject);
        }

        Player player = null;
        if (info.m_source.m_sourceOwnerPlayer != null)
        {
            player = info.m_source.m_sourceOwnerPlayer.GetComponent<Player>();
        }

        // The first kill runs the death sequence. Later hits on a dead body get only a
        // quarter-strength knockback and the hit flash.
        if (m_state != ePlayerState.Dead)
        {
            if (SystemLevel.GetBossEncounterActive() && m_isHero)
            {
                // The boss encounter handles pretty much the whole of the players death.
                // It despawns the monster, adds the blood, changes the sprite, cleans up system level, etc.
                // The MagicToTalk ability uses this path...
                m_statusManager.OnKilled();
                Singleton<SystemLevel>.Instance.OnPlayerKilled(this, info);

                m_playerMovement.InputOff("Death");
                // The death layer is also recorded as the one AnimCollideOn restores, so state
                // exits do not bring the old layer back.
                gameObject.layer = 18;
                m_originalLayer = gameObject.layer;
                SetState(ePlayerState.Dead);

                gameObject.name = "Dead " + gameObject.name;
            }
            else
            {
                // Outside boss encounters, deaths still get a full-strength knockback.
                Knockback(info, 1.0f);

                // Spawn gore
                if (Constants.Get.m_prefabBloodPools != null)
                {
                    // Blood pools go into the level's dynamic object folder; smears are attached
                    // to this body.
                    GameObject[] gore = Constants.Get.m_prefabBloodPools.InstantiateObjects(transform.position, transform.rotation);
                    if (gore != null)
                    {
                        foreach (GameObject effect in gore)
                        {
                            SystemLevel.AddToDynamicObjectFolder(effect);
                        }
                    }
                }

                // Spawn gore
                if (Constants.Get.m_prefabBloodSmears != null)
                {
                    GameObject[] gore = Constants.Get.m_prefabBloodSmears.InstantiateObjects(transform.position, transform.rotation);
                    if (gore != null)
                    {
                        foreach (GameObject effect in gore)
                        {
                            // Do not need to add to dynamic object folder as
                            // they are added to this object and so go with the parent.
                            m_playerAttackBase.AttachEffect(effect, Vector2.zero);
                        }
                    }
                }

                // A dying hero tells its powerups.
                if (m_playerData != null && m_isHero)
                {
                    m_playerData.GameData.MessagePowerups("OnDeath");
                }

                m_statusManager.OnKilled();

                // Kill credit and XP need a killer with data and no boss encounter. An AI victim
                // credits its spawner.
                if (player != null && player.m_playerData != null && !SystemLevel.GetBossEncounterActive())
                {
                    if (!SystemLevel.GetBossEncounterActive())
                    {
                        player.m_playerData.OnKilledPlayer(m_ai ? m_spawner : m_playerData);
                    }
                    // No XP drops when the killer is the victim's own data. The prefab's
                    // m_xpOnKill must be positive as an int even for heroes.
                    if ((int)m_xpOnKill > 0 && player.m_playerData != m_playerData && Constants.Get.m_pickupXP != null && !SystemLevel.GetBossEncounterActive())
                    {
                        // Heroes drop an amount interpolated by level between the hero XP bounds:
                        // level 1 gives the minimum, level 10 the maximum. For example, bounds of
                        // 10 and 30 at level 5 give 10 + 20 × 4/9 ≈ 18.9 before the killer's
                        // XPSpawned modifier and rounding. Monsters use m_xpOnKill.
                        int XpSpawnAmount = Mathf.RoundToInt(player.m_playerData.GameData.Modify(PlayerModifier.eType.XPSpawned, m_isHero ? (Mathf.Lerp(Constants.Get.m_heroDropXPMin, Constants.Get.m_heroDropXPMax, (m_playerData.Level - 1.0f) / 9.0f)) : (float)m_xpOnKill));
                        // Each pickup spawns at the body with a random rotation.
                        for (int i = XpSpawnAmount; i > 0; i--)
                        {
                            ExtentionsMethodsPool.Spawn(Constants.Get.m_pickupXP, transform.position, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360)));
                        }
                        // The hero's data hears how many pickups spawned, whoever the killer was.
                        PlayerData heroData = SystemPlayers.GetHeroPlayerData();
                        if (heroData != null)
                        {
                            heroData.OnSpawnXP(XpSpawnAmount);
                        }
                    }
                }
                // The level is told before the state changes.
                Singleton<SystemLevel>.Instance.OnPlayerKilled(this, info);

                m_playerMovement.InputOff("Death");
                gameObject.layer = 18;
                m_originalLayer = gameObject.layer;
                SetState(ePlayerState.Dead);

                if (m_soundDie && !SystemLevel.GetBossEncounterActive())
                {
                    SystemAudio.Play(m_soundDie, transform);
                }

                gameObject.name = "Dead " + gameObject.name;

                // The hit flash and the death coroutine start after Dead has been entered.
                PlayHitAnim();

                StartCoroutine(CoroutineDeathSequence());
            }
        }
        else
        {
            // A dead body keeps reacting to hits with a weak push.
            Knockback(info, 0.25f);
            PlayHitAnim();
        }

        // The AI is switched off on every call, first kill or not.
        if (m_playerAI != null)
        {
            m_playerAI.enabled = false;
        }
    }

    ///<summary>
    /// Play hit anim/ flicker effect
    ///</summary>
    private void PlayHitAnim()
    {
        if (null == m_unityAnimation)
        {
            return;
        }

        // A legacy clip that is already playing is rewound instead of switched, so the hit clip
        // only starts when nothing else is playing.
        if (m_unityAnimation.isPlaying)
        {
            m_unityAnimation.Rewind();
        }
        else
        {
            m_unityAnimation.Play(ANIM_HIT_NAME);
        }
    }

    ///<summary>
    /// Play the mix
    ///</summary>
    private void PlayUnityAnimClip(AnimationClip clip)
    {
        if (m_unityAnimation == null || clip == null)
        {
            return;
        }

        // as long as either of these anims isnt playing we can change the anim
        if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME) || m_unityAnimation.IsPlaying(ANIM_SPAWN_NAME))
        {
            // Override clips never cut off the hit flicker or the spawn clip.
            return;
        }

        // Rewinding, sampling and stopping puts the current clip's first-frame pose back before
        // the next clip starts.
        if (m_unityAnimation.isPlaying)
        {
            m_unityAnimation.Rewind();
            m_unityAnimation.Sample();
            m_unityAnimation.Stop();
        }
        // Clips are registered by name on first use.
        if (m_unityAnimation.GetClip(clip.name) == null)
        {
            m_unityAnimation.AddClip(clip, clip.name);
        }
        m_unityAnimation.Play(clip.name);
    }

    private void StopUnityAnimClip()
    {
        if (m_unityAnimation == null)
        {
            return;
        }

        // as long as either of these anims isnt playing we can change the anim
        if (m_unityAnimation.IsPlaying(ANIM_HIT_NAME) || m_unityAnimation.IsPlaying(ANIM_SPAWN_NAME))
        {
            return;
        }
        // Resets the pose the same way PlayUnityAnimClip does, without starting anything new.
        if (m_unityAnimation.isPlaying)
        {
            m_unityAnimation.Rewind();
            m_unityAnimation.Sample();
            m_unityAnimation.Stop();
        }
    }

    private void OnTriggerColliding(Collider other)
    {
        // Characters without data never reveal rooms or touch props, zones or pickups.
        if (m_playerData == null)
        {
            return;
        }
        // Dont pickup any props if we get killed mid-air!
        bool roomReveal = false;
        bool propFound = false;
        bool floorZone = false;
        // A living hero touching a collider named RoomBounds under a Room reveals that room. Such
        // a contact is not then checked as a prop, floor zone or pickup.
        if (other.transform.parent && m_playerData.IsHero && m_playerData.IsAlive && other.name == "RoomBounds")
        {
            Room room = other.transform.parent.GetComponent<Room>();
            if (room)
            {
                Singleton<SystemLevel>.Instance.OnHeroTouchedRoom(room);
                roomReveal = true;
            }
        }
        if (!roomReveal)
        {
            // Props are looked up on the collider, then on its parent, and gathered for the input
            // handlers, for active players only.
            Prop prop = other.GetComponent<Prop>();
            if (prop == null && other.transform.parent != null)
            {
                prop = other.transform.parent.transform.GetComponent<Prop>();
            }
            if (prop && m_playerData.IsActive)
            {
                m_props.Add(prop);
                propFound = true;
            }
        }

        if (!roomReveal)
        {
            // A floor zone sets the current floor type; FixedUpdate forgets it when the character
            // moves fast.
            FloorZone zone = other.GetComponent<FloorZone>();
            if (zone != null)
            {
                m_floorType = zone.m_type;
                floorZone = true;
            }
        }

        // Pickups are tried only when the collider was none of the above, and the pickup is asked
        // first whether it can be collected.
        if (!roomReveal && !propFound && !floorZone)
        {
            Pickup otherPickup = other.transform.GetComponent<Pickup>();
            if (otherPickup && m_playerData.IsActive && otherPickup.OnContactCanCollect(gameObject, this))
            {
                otherPickup.Collect(gameObject, this);
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Enter and Stay share one handler, so props and zones are gathered again on every physics
        // step.
        OnTriggerColliding(other);
    }

    private void OnTriggerStay(Collider other)
    {
        // Skeletons decals sit on players for eternity. This means that everytime the player goes in or out a room, the room is revealed, but only if stay/updated.
        // If we changed the decal layer to something non colliding with player or modified the scripts in bone walls a little, we could go back to enter/exit.
        // But stay does not specifically enough spawn floor zone and special attack logic...
        OnTriggerColliding(other);
    }

    private void MsgOnAttackContact(DamageInfo damage)
    {
        Player contactPlayer = null;
        PlayerData contactPlayerData = null;
        if (damage.m_victim != null)
        {
            contactPlayer = damage.m_victim.GetComponent<Player>();
            if (contactPlayer)
            {
                contactPlayerData = contactPlayer.GetPlayerData();
            }
        }

        // True when this object owns the attack that made contact.
        bool isFromMe = damage.m_source.m_sourceOwner == gameObject;

        // Only contacts with a living player-controlled victim on the other side are tracked.
        if (m_playerData != null && contactPlayerData != null && contactPlayerData.IsAlive)
        {
            if (contactPlayerData.IsHero != m_isHero)
            {
                bool newAttack = false;
                // Scans the ring for this attack's unique id; a match means the first hit was
                // already reported.
                for (int i = 0; i < ATTACKS_HIT_COUNT; i++)
                {
                    if (m_attacksHit[i] == damage.m_source.m_sourceAttackUId)
                    {
                        newAttack = true;
                        break;
                    }
                }
                if (!newAttack)
                {
                    // An unseen id goes into the next ring slot, wrapping after 10; for example,
                    // with the index at 9 the next id lands in slot 0. Only then does the data
                    // hear of a first hit, so a multi-hit attack reports once.
                    m_attacksHitIndex++;
                    if (m_attacksHitIndex >= ATTACKS_HIT_COUNT)
                    {
                        m_attacksHitIndex = 0;
                    }
                    m_attacksHit[m_attacksHitIndex] = damage.m_source.m_sourceAttackUId;
                    m_playerData.OnAttackFirstHit(contactPlayerData, damage);
                }


                // The attacker's contact clip plays and it enters ContactAnim; the victim's side
                // is handled by MsgContactAnim.
                if (isFromMe && damage.m_animOnContact != null)
                {
                    if (m_spriteAnimation.GetAnimation(damage.m_animOnContact.name) == null)
                    {
                        m_spriteAnimation.AddAnimation(damage.m_animOnContact);
                    }
                    m_spriteAnimation.Play(damage.m_animOnContact.name);
                    SetState(ePlayerState.ContactAnim);
                }
            }
            else if (isFromMe && m_isHero)
            {
                // A hero hitting its own side only tells its powerups.
                m_playerData.GameData.MessagePowerups("OnFriendlyFire");
            }
        }
        // The active set hears about every contact its owner makes, whoever the victim is.
        if (isFromMe)
        {
            m_playerAttacks.OnAttackContact(damage);
        }
    }

    private void MsgContactAnim(DamageInfo info)
    {
        // The victim plays its clip, enters ContactAnim, snaps onto the grabber's position and
        // faces along the grabber's x scale.
        if (info.m_animOnContactVictim != null)
        {
            if (m_spriteAnimation.GetAnimation(info.m_animOnContactVictim.name) == null)
            {
                m_spriteAnimation.AddAnimation(info.m_animOnContactVictim);
            }
            m_spriteAnimation.Play(info.m_animOnContactVictim.name);
            SetState(ePlayerState.ContactAnim);
            transform.position = info.m_source.m_sourceOwnerPlayer.transform.position;
            m_playerMovement.SetDirection(new Vector2(info.m_source.m_sourceOwnerPlayer.transform.localScale.x, 0));

            // so the effect inside the attack can modify on the fly (mainly stunnning time)
            m_grabDamage = info;
        }
    }

    private void MsgShowHealth(bool snap)
    {
        // Both health messages do nothing when Init did not create a bar.
        if (m_healthbar != null)
        {
            m_healthbar.Show(snap);
        }
    }

    private void MsgSnapHealth()
    {
        if (m_healthbar != null)
        {
            m_healthbar.Snap();
        }
    }


    [RPC]
    private void RpcInitAsPlayer(int id)
    {
        // Looks up the player by the id sent from the owner and binds it locally.
        PlayerData data = SystemPlayers.GetPlayer(id);
        InitAsPlayer(data);
    }
    [RPC]
    private void RpcInitAsAI(int spawnerId)
    {
        // The spawner is looked up by player id and its current GameObject is used.
        GameObject spawner = SystemPlayers.GetPlayer(spawnerId).GameObject;
        InitAsAI(spawner);
    }
    #endregion Internal

    public void DBG_BatchProcess()
    {
        // Replaces m_evolveTo with a one-element array holding the first evolution named by an
        // upgrade level. Levels that name none leave it unchanged.
        List<MonsterUpgradeLevel> levels = GetMonsterUpgradeLevels();
        for (int i = 0; i < levels.Count; ++i)
        {
            if (levels[i].m_evolveTo != null)
            {
                m_evolveTo = new Player[] { levels[i].m_evolveTo };
                break;
            }
        }
    }

    ///<summary>
    /// Determines if the player is moving (with potential movement limitations applied)
    ///</summary>
    private bool IsMoving()
    {
        // Status movement blocks override what the movement component reports.
        return m_playerMovement.GetIsMoving() && !m_statusManager.GetPreventMove();
    }

    ///<summary>
    /// Determines if the player is has input to move (with potential movement limitations applied)
    ///</summary>
    private bool HasMovementInput()
    {
        return m_playerMovement.GetHasInput() && !m_statusManager.GetPreventMove();
    }

    private IEnumerator CoroutineOnGrabbedDeath()
    {
        // After 0.3 s the grabbing player is released back to Idle.
        yield return Wait.WaitForTime(this, 0.3f);
        m_grabDamage.m_source.m_sourceOwnerPlayer.GetComponent<Player>().CancelGrab();
    }

    private IEnumerator CoroutineDeathSequence()
    {
        // disable despawn for the time being
        m_health.StartInvincibility("DEAD");
        // Heroes lie for 2 s and others for 0.4 s before the dead tint, and invincibility under
        // the name DEAD lasts through the whole sequence.
        yield return Wait.WaitForTime(this, m_isHero ? 2.0f : 0.4f);

        // Change from Death Shader to ColorTint
        ColorTinter tinter = GetComponent<ColorTinter>();
        if (tinter != null)
        {
            tinter.AddTint(Colours.GetColour(eColour.DeadPlayer));
        }

        yield return Wait.WaitForTime(this, 1);

        // some quick flickers to indicate it will disappear
        for (int i = 0; i < 10; i++)
        {
            // Alpha alternates between 0 and 1 on the sprite and its shadow, 0.133 s apart, about
            // 1.3 s in all, then the object returns to the pool.
            m_sprite.color = m_sprite.color.WithAlpha(i % 2);
            AnimShadowAlpha(i % 2);
            yield return Wait.WaitForTime(this, 0.133f);
        }

        ExtentionsMethodsPool.Despawn(gameObject);
    }

    ///<summary>
    /// Check if monster is still inside room every now and then
    ///</summary>
    private IEnumerator CoroutineCheckInsideRoom()
    {
        while (true)
        {
            // Checks about once a second, with a random wait between 1 and 1.1 s.
            yield return Wait.WaitForTime(this, UnityEngine.Random.Range(1, 1.1f));
            // Ghosts, the dead, and objects with no level instance are skipped.
            if (!Singleton<SystemLevel>.HasInstance() || m_isGhost || !m_health.IsAlive())
            {
                continue;
            }
            if (m_isHero && m_state == ePlayerState.Run && !SystemLevel.GetCurrentRoom().GetDoorsLocked())
            {
                // hero is running and doors are open
                continue;
            }

            // move monster towards room
            Vector2 position = transform.position;
            // Steps toward the current room's centre with growing steps of 1, 2, 3 and so on, one
            // per physics step, until inside. For example, after 4 steps the character has moved
            // 10 units.
            float offset = 1;
            while (!SystemLevel.GetInCurrentRoom(transform.position) && SystemLevel.GetCurrentRoom() != null)
            {
                Vector2 toRoomCenter = (SystemLevel.GetCurrentRoom().transform.position - (Vector3)position);
                transform.position = position = position + toRoomCenter.normalized * offset;
                ++offset;
                yield return Wait.WaitForFixedUpdate(this);
            }
        }
    }
}

/*
 * Drives a computer-controlled hero by writing joystick and button input into m_data.BotData every
 * frame. Update runs a fixed priority chain of Update* behaviours: escape damage, room entry,
 * pickups, boss fight, enemies, locks, gold idol, store, exploring and idle. The first behaviour
 * that returns true owns the frame, and timed pauses can restrict which behaviours may run at all.
 * A movement goal set through SeekPathTarget only raises a flag; coroutines later turn it into
 * m_pathDirection using the current room's pathfinder. Behaviours steer along that direction
 * through EvaluateDirectionCollisionDefensive, and a panic timer escalates when the hero stays
 * inside a small area too long.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class BotHero : Bot
{
    [Serializable]
    public class Attack
    {
        public float m_rangeRetreat;
        public float m_rangeInner;
        public float m_rangeOuter;
        public bool m_retreatWhileAttacking;
    }

    /// <summary>
    /// Counts down in UpdateCombatTarget; when it reaches zero the closest monster is chosen again.
    /// Setting it to 0 elsewhere forces a new choice on the next encounter update.
    /// </summary>
    private float m_targetChangeTimer = 0f;
    [SerializeField]
    private MinMaxRange m_targetChangeTime = new MinMaxRange(2f, 4f);   // Must update target in this amount of time
    [SerializeField]
    private float m_targetChangeFirstMult = 0.125f;                     // For first monster encounter have some reaction time
    [SerializeField]
    private MinMaxRange m_agressiveTime = new MinMaxRange(2f, 3f);      // This range is multiplied by time modifier
    [SerializeField]
    private MinMaxRange m_defensiveTime = new MinMaxRange(0.5f, 1.5f);  // This range is multiplied by time modifier
    [SerializeField]
    private float m_pathAvoidRadiusMin;                                 // The radius the hero needs to be to avoid monsters & retreat
    [SerializeField]
    private float m_pathAvoidRadiusMax = 5f;                            // The radius the hero needs to be to approach monsters
    [SerializeField]
    private float m_pathAvoidRayAngle = 15f;
    [SerializeField]
    private float m_pathAvoidAngleCorrect = 120f;

    private static readonly float m_retreatWallAvoidDistMin = 5f;   // The radius the hero needs to be to avoid a wall when retreating
    private static readonly float m_retreatWallAvoidDistMax = 30f;  // The radius the hero needs to be to avoid a wall when retreating

    private bool m_pathfinderLock = false;      // To protect the pathfinder from calculating too quick
    private bool m_updatePathFinder = false;    // Set every frame to determine if we need to calc the path anymore
    private bool m_updatePath = false;          // Whether we need to update the path in this frame
    /// <summary>
    /// When true, UpdatePath copies each new waypoint into m_panicTarget, so the panic teleport in
    /// Update lands on the next path point rather than on the final goal.
    /// </summary>
    private bool m_updatePathPanicTarget;

    /// <summary>
    /// Static, so every BotHero shares one press-frequency range; TryAttack re-randomises it after
    /// each successful press.
    /// </summary>
    private static readonly MinMaxRange m_buttonPressTimer = new MinMaxRange(0.125f, 0.3f);
    private static readonly float m_targetAttackRangeTemp = 40f;

    /// <summary>
    /// Written by UpdatePath: a unit direction toward the next waypoint, the goal set by
    /// SeekPathTarget, and the distance to that waypoint. Behaviours read m_pathDirection in the
    /// same frame they request a path, so they steer along the result of an earlier path update.
    /// </summary>
    private Vector2 m_pathDirection = Vector2.zero;
    private Vector2 m_pathTarget = Vector2.zero;
    private float m_pathDistance = 0f;

    private PropDoorLockBreakable[] m_locks;
    private PropHitable[] m_pickupsSmashable;
    private Pickup[] m_pickups;
    private Prop m_godStatue;
    private bool m_godStatueIsTeleporter;
    private List<PropPurchasable> m_purchasables;
    private BossDestructableDoor m_bossDoor;
    private BossTentacleBlob m_boss;
    private BossTentacleBlobBomb m_bossBomb;

    /// <summary>
    /// While m_pauseTime is non-negative, ShouldUpdate lets only the actions whose bits are set in
    /// m_pauseExceptions run. Update lowers the timer every frame.
    /// </summary>
    private float m_pauseTime;
    private BitMask m_pauseExceptions;
    private bool m_mapBuildingComplete;
    /// <summary>
    /// Last seen total of gold plus gold-for-favour; any change triggers a new store choice in
    /// Update.
    /// </summary>
    private float m_goldCached;

    private bool m_powerupMoveToUse;
    private bool m_powerupUseLikeSpecial;
    private bool m_powerupUseDefensivly;
    private bool m_powerupUseOnRetreat;
    private bool m_powerupUseToGetToEnemy;

    private float m_idleRunTimer;
    private GameObject m_lastTargetPickup;
    /// <summary>
    /// Timer and phase flag for the boss fight: they alternate short attacking bursts with longer
    /// waits while the boss is attackable but not vulnerable.
    /// </summary>
    private float m_nonVulnerableAttackTimer;
    private bool m_nonVulnerableAgressive;

    private bool m_aggressive = true;           // Whether to be aggressive or passive
    private float m_agressionTimer = 0f;        // Timer used to know when to flip agression

    /// <summary>
    /// These action radii are compared against squared distances, so 25 means stopping within 5
    /// units, 9 within 3 units and 100 within 10 units.
    /// </summary>
    private static readonly float ACTION_RADIUS_GOLD_STATUE = 25f;   // Distance to stop at to allow gold statue use
    private static readonly float ACTION_RADIUS_PURCHASABLE = 9f;   // Distance to stop at to allow buying
    private static readonly float ACTION_RADIUS_PURCHASABLE_CLOSE = 100f;
    private static readonly float ACTION_RADIUS_PORTAL = 100f;   // Distance to stop at to allow entering portal
    private static readonly Vector2 TARGET_OFFSET_PURCHASABLE = new Vector2(0f, -12f);               // Center the purchasable is considered an item in this aim

    private float m_attackDelayTimer = 0f;      // If set then AI will delay attack slightly at times of low hp
    /// <summary>
    /// m_retreating is raised by TryAttack during a frame and cleared at the end of Update.
    /// m_retreatTime accumulates while retreating and drains while aggressive, clamped to 0..3
    /// seconds.
    /// </summary>
    private bool m_retreating;
    private float m_retreatTime;

    private static readonly float BOMB_TARGET_OFFSET = 10f;
    private static readonly float BOMB_BOSS_TARGET_ANGLE = 5f;        // The acceptable bomb's angle between direction it is moving, and angle it is from the boss
    private static readonly Vector2 TARGET_OFFSET_BOSS_WEAKPOINT = new Vector2(5f, -10f);          // Center the weakpoint is considered an item in this aim, will aim a little to the right where the orb is
    private PropPurchasable m_nextPurchasable;
    private static readonly float BOSS_NONVULNERABLE_ATTACKRANGE = 99f;      // If attack range is over this, and boss is attackable but not vulnerable, the AI will attack it's forehead
    private static readonly float RETREAT_TIME_MAX = 1f;                    // Only allow retreating / running away once hp down for this amount of time in a boss battle

    /// <summary>
    /// Vector2.zero marks "no idle destination yet", and UpdateIdle picks a new point whenever it
    /// sees that value.
    /// </summary>
    Vector2 m_idleRunPos = Vector2.zero;
    private static readonly MinMaxRange IDLE_RUN_TIME = new MinMaxRange(0.5f, 2f);
    private static readonly float ACTION_RADIUS_IDLE = 100f;             // Radius to stop and look for new idle location

    /// <summary>
    /// Panic state is public so it can be read or set from outside. m_panicPosition is the centre
    /// of the area the hero is considered stuck in, and m_panicTimer is how long it has stayed
    /// there.
    /// </summary>
    [HideInInspector]
    public float m_panicTimer;
    [HideInInspector]
    public Vector2 m_panicPosition = Vector2.zero;
    private Vector2 m_panicTarget = Vector2.zero;
    [HideInInspector]
    public float m_panicRadius = PANIC_RADIUS;
    public static readonly float PANIC_RADIUS = 20f;
    public static readonly float PANIC_TIME = .5f;

    // Hit Layers
    private static readonly int LAYER_WALL = 1 << 9;                           // Things like walls (can be shot over / ignored)
    /// <summary>
    /// Mask for layers 25 and 14. TryAttack treats hits on either layer as possible damage
    /// nullifiers rather than walls.
    /// </summary>
    private static readonly int LAYER_DAMAGABLE = 1 << 25 | 1 << 14;

    private static readonly float PICKUP_DIRECT_MOVE_RADIUS = 15f;      // If pickup's this close go straight for it
    private static readonly float ACCEL_JOYSTICK_FAST = 20f;

    /// <summary>
    /// While this is above zero, EvaluateDirectionCollisionDefensive skips the general wall
    /// avoidance pass. The panic handling sets it to 1 so a stuck hero keeps pushing toward its
    /// target.
    /// </summary>
    private float m_noAvoidanceTime = 1f;

    /// <summary>
    /// Set in FixedUpdate and cleared at the end of Update. UpdateEscapeDamage resets the collected
    /// damage contact only on frames that followed a physics step, so contacts reported between
    /// steps are read at least once.
    /// </summary>
    private bool m_fixedUpdate;
    private bool m_allowPanic;

    /// <summary>
    /// Closest damaging contact seen since the last reset. MsgOnDamageStay keeps the smallest
    /// distance and an escape direction pointing away from that contact.
    /// </summary>
    private float m_escapeDamageDist = float.MaxValue;
    private Vector2 m_escapeDamageDirection = Vector2.zero;
    private bool m_inDamageCollision;


    /// <summary>
    /// Configures how and when the special/powerup button (eInput.Alt) is used: as a special
    /// attack, defensively when hit, on retreat, or to close distance. extraCooldown is added to
    /// every powerup wait in ResetPowerupUseTimer.
    /// </summary>
    public void SetPowerupData(MinMaxRange extraCooldown, bool moveToUse, bool useLikeSpecial, bool useDefensivly,
        bool useOnRetreat, bool useToGetToEnemy)
    {
        m_powerupExtraCooldown = extraCooldown;
        m_powerupMoveToUse = moveToUse;
        m_powerupUseLikeSpecial = useLikeSpecial;
        m_powerupUseDefensivly = useDefensivly;
        m_powerupUseOnRetreat = useOnRetreat;
        m_powerupUseToGetToEnemy = useToGetToEnemy;
    }

    /// <summary>
    /// The six radius getters return the matching range from the next normal or the special
    /// attack's bot data, and 0 when the hero has no such attack.
    /// </summary>
    public float GetAttackRadiusInner()
    {
        if (GetNextAttackData() != null)
            return GetNextAttackData().m_rangeInner;
        return 0f;
    }

    public float GetAttackRadiusOuter()
    {
        if (GetNextAttackData() != null)
            return GetNextAttackData().m_rangeOuter;
        return 0f;
    }

    public float GetAttackRadiusRetreat()
    {
        if (GetNextAttackData() != null)
            return GetNextAttackData().m_rangeRetreat;
        return 0f;
    }

    public float GetSpecialAttackRadiusInner()
    {
        if (GetSpecialAttackData() != null)
            return GetSpecialAttackData().m_rangeInner;
        return 0f;
    }

    public float GetSpecialAttackRadiusOuter()
    {
        if (GetSpecialAttackData() != null)
            return GetSpecialAttackData().m_rangeOuter;
        return 0f;
    }

    public float GetSpecialAttackRadiusRetreat()
    {
        if (GetSpecialAttackData() != null)
            return GetSpecialAttackData().m_rangeRetreat;
        return 0f;
    }

    /// <summary>
    /// Starts the three polling coroutines and sets m_enterRoomThinkTimer to float.MaxValue, which
    /// keeps UpdateEnterRoom inactive until OnRoomChange resets it. The aggression timer starts at
    /// a random value between 0 and the defensive maximum.
    /// </summary>
    void Start()
    {
        base.Start();

        // Give the player a random agression time so they don't start with the same timers
        m_agressionTimer = UnityEngine.Random.value * m_defensiveTime.Max;

        StartCoroutine(CoroutineUpdatePathfinder());
        StartCoroutine(CoroutineUpdatePath());
        StartCoroutine(CoroutineFindPickups());
        m_enterRoomThinkTimer = float.MaxValue;

        // Calc random wanted purchasables
        SetPurchasables();
    }

    /// <summary>
    /// Builds the list of store items this bot may want, from every PropPurchasable in the scene.
    /// Walking the list backwards lets RemoveAt drop entries without skipping the next one.
    /// </summary>
    private void SetPurchasables()
    {
        // List all wanted
        m_purchasables = new List<PropPurchasable>(FindObjectsOfType(typeof(PropPurchasable)) as PropPurchasable[]);

        // AI isn't worried if purchasables already owned or non existent
        for (int i = m_purchasables.Count - 1; i >= 0; i--)
        {
            PropPurchasable item = m_purchasables[i];

            // Items the bot must not buy or already owns are always dropped. Otherwise a random
            // share is removed by type: weapons with 20% chance, spells 50%, everything else 60%.
            // This gives each bot a different wish list.
            if (!item.GetShouldBotPurchase() ||  item.GetAlreadyOwned())
            {
                m_purchasables.RemoveAt(i);
            }
            else if (item.GetPurchasableType() == PropPurchasable.eType.Weapon)
            {
                if (UnityEngine.Random.value < 0.2f)
                    m_purchasables.RemoveAt(i);
            }
            else if (item.GetPurchasableType() == PropPurchasable.eType.Spell)
            {
                if (UnityEngine.Random.value < 0.5f)
                    m_purchasables.RemoveAt(i);
            }
            else
            {
                if (UnityEngine.Random.value < 0.6f)
                    m_purchasables.RemoveAt(i);
            }
        }

        CalculateNextStoreItemToBuy();
    }

    // If returns false then can't attack now
    private bool TryAttack(BotAttackData attackData, eInput attackButton, bool moveToUse, bool ignoreRetreat)
    {
        // Return false if not back of front of player close to a baddie, if within retreat range then will retreat
        bool advance = false;
        // Only the distance is checked here. The target may still be null, in which case the ray
        // checks are skipped and the attack is allowed when the distance test passes.
        bool inRange = GetTargetDist() < attackData.m_rangeOuter;

        if (GetTarget() != null && inRange)
        {
            // Casts two parallel rays, each shifted 2 units to one side of the target direction,
            // so a partial obstruction on either side counts. The outer loop stops as soon as one
            // ray clears inRange.
            for (int i = 0; i < 2 && inRange; ++i)
            {
                RaycastHit[] hits = Physics.RaycastAll((Vector3)GetAttackPos() + (Vector3)(GetTargetDir().GetTangent() * (i == 0 ? 2 : -2)),
                    (Vector3)GetTargetDir(), GetTargetDist(), LAYER_WALL | LAYER_DAMAGABLE);
                for (int j = 0; j < hits.Length; ++j)
                {
                    // A hit on layer 14 or 25 carrying a DamageNullifier that can nullify this
                    // hero and whose source is hostile pauses EnemyEncounter for 0.2 s and cancels
                    // the attack. Other hits (walls) cancel it only when the attack needs line of
                    // sight and the hit is not part of the target.
                    if (hits[j].collider.gameObject.layer == 14 || hits[j].collider.gameObject.layer == 25)
                    {
                        DamageNullifier damageNullifier = hits[j].collider.transform.root.GetComponent<DamageNullifier>();
                        if (damageNullifier != null && damageNullifier.CanNullify(m_data) && damageNullifier.GetSource() != null &&
                            !damageNullifier.GetSource().IsFriendly(gameObject))
                        {
                            PauseHeroActions(0.2f, eUpdateActions.EnemyEncounter);
                            inRange = false;
                            break;  // pause and reevaluate when done
                        }
                    }
                    else if (attackData.m_requireLineOfSight && !(hits[j].collider.transform.IsChildOf(GetTarget().transform)))
                    {
                        inRange = false;
                        break;
                    }
                }
            }
        }

        if (inRange)
        {
            // Checks for retreat
            bool inRetrateRange = GetTargetDist() <= attackData.m_rangeRetreat;
            // Marks this frame as retreating, which makes Update add to m_retreatTime. Once that
            // total passes RETREAT_TIME_MAX (1 s), the condition below attacks even inside retreat
            // range. For example, after 1.2 s spent retreating the bot stops backing off and
            // fires.
            if (inRetrateRange)
            {
                m_retreating = true;
            }

            if (ignoreRetreat || !inRetrateRange || m_retreatTime > RETREAT_TIME_MAX)
            {
                // Attack according to hp
                advance = true;

                // Move in
                m_data.BotData.SetInputJoystick(GetTargetDirError());

                // Fire
                if (m_data.BotData.PressInputWithFrequency(attackButton, m_buttonPressTimer))
                {
                    m_debugString = "Attack Ready: StartedAttack";
                    m_buttonPressTimer.Randomise();

                    // Only the normal attack sets a post-attack delay: a random multiplier times
                    // the attack cooldown. UpdateEnemyEncounter counts this delay down before
                    // allowing the next normal attack.
                    if (attackButton == eInput.Action)
                        m_attackDelayTimer = SystemBot.DataPVP.m_attackDelayMult.GetRandom() * m_attacks.GetCooldownTime();
                }
                else
                {
                    m_debugString = "Attack Ready: PressingButton";
                }
            }
            else if (moveToUse)
            {
                m_debugString = "Attack Ready: Retreat";
                advance = true;

                // Retreating into retreat range. Either fires the powerup while pushing away from
                // the target once the powerup timer runs out, or accelerates away while dodging
                // walls.
                if (m_powerupUseOnRetreat && m_player.GetSpecialReady())
                {
                    m_powerupUseTimer -= Time.deltaTime;
                    if (m_powerupUseTimer < 0f)
                    {
                        ResetPowerupUseTimer();
                        m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(-GetTargetDirError(),
                            m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f));
                        m_data.BotData.PressInput(eInput.Alt);
                    }
                }
                else
                {
                    // No need to specify values here, this my magic number, values are OK
                    m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(-GetTargetDirError(),
                        m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f), ACCEL_JOYSTICK_FAST);
                }
            }
        }
        else if (moveToUse)
        {
            m_debugString = "Attack Ready: Advancing";

            Vector2 direction = GetTargetDirError();

            // If layer 24 or the wall layer blocks the straight line to the target, the bot
            // follows the pathfinder instead. It uses m_pathDirection only while the next waypoint
            // is more than 4 units away, since a closer waypoint would give a jittery direction.
            if (Physics.Raycast(transform.position, (Vector3)GetTargetDirBase(), GetTargetDistBase(), 1 << 24 | 1 << 9))
            {
                SeekPathTarget(GetTargetPosBase());
                if (m_pathDistance > 4f)
                {
                    direction = m_pathDirection;
                }
            }

            advance = true;
            // No need to specify values here, this my magic number, values are OK
            m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(direction,
                m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f), ACCEL_JOYSTICK_FAST);

            if (m_powerupUseToGetToEnemy && m_player.GetSpecialReady())
            {
                m_powerupUseTimer -= Time.deltaTime;
                if (m_powerupUseTimer < 0f)
                {
                    ResetPowerupUseTimer();
                    m_data.BotData.PressInput(eInput.Alt);
                }
            }
        }

        return advance;
    }

    /// <summary>
    /// Flags that a physics step happened since the last Update and wakes the rigidbody so it keeps
    /// receiving physics contacts.
    /// </summary>
    void FixedUpdate()
    {
        m_fixedUpdate = true;

        // From base
        if (rigidbody != null && rigidbody.IsSleeping())
        {
            rigidbody.WakeUp();
        }
    }

    /// <summary>
    /// Per-frame driver. It validates state, refreshes the store choice, runs the priority chain,
    /// updates retreat bookkeeping and then the stuck/panic escalation. m_allowPanic and
    /// m_fixedUpdate only live for one frame and are cleared at the end.
    /// </summary>
    void Update()
    {
        base.Update();

        // Validation
        if (!enabled)
        {
            return;
        }

        if (m_data == null || m_data.BotData == null)
        {
            return;
        }

        // Don't update the Player until the game has really started
        if (SystemLevel.GetHeroPlayerData() == null || !SystemLevel.GetHeroPlayerData().IsActive)
        {
            return;
        }

        // When map built we can start trying the random baddies
        if (!m_mapBuildingComplete &&
            Singleton<SystemLevel>.Get.GetMapBuildingComplete())
        {
            // The store choice is computed once more when map building finishes, because
            // purchasables may not all exist earlier.
            m_mapBuildingComplete = true;
            CalculateNextStoreItemToBuy();
        }

        // If gold changes we need to recalc the next item to buy
        float gold = m_data.Gold + m_player.GetPlayerData().GetGoldForFavour();
        // Exact float comparison is enough here: any gold change, up or down, picks a new target
        // item.
        if (m_goldCached != gold)
        {
            CalculateNextStoreItemToBuy();
            m_goldCached = gold;
        }

        // Path requests must be renewed every frame. If no behaviour calls SeekPathTarget this
        // frame, the path coroutines stop recomputing.
        m_updatePath = false;
        m_updatePathFinder = false;

        // Pause action updates
        m_pauseTime -= Time.deltaTime;

        // Priority chain. ShouldUpdate returns false once any behaviour has reported true, so
        // earlier entries win. GetPickups appears twice: first a 40-unit search that needs a clear
        // line, checked before fighting, and later a 120-unit search without that check.
        bool updated = false;
        if (ShouldUpdate(updated, eUpdateActions.EscapeDamage))
            updated = UpdateEscapeDamage();
        if (ShouldUpdate(updated, eUpdateActions.EnterRoom))
            updated = UpdateEnterRoom();
        if (ShouldUpdate(updated, eUpdateActions.GetPickups))
            updated = UpdateGetPickups(40f, true);
        if (ShouldUpdate(updated, eUpdateActions.BossFight))
            updated = UpdateBossFight();
        if (ShouldUpdate(updated, eUpdateActions.EnemyEncounter))
            updated = UpdateEnemyEncounter();
        if (ShouldUpdate(updated, eUpdateActions.GetPickups))
            updated = UpdateGetPickups(120f, false);
        if (ShouldUpdate(updated, eUpdateActions.BreakLocks))
            updated = UpdateBreakLocks();
        if (ShouldUpdate(updated, eUpdateActions.UseGoldIdol))
            updated = UpdateUseGoldIdol();
        if (ShouldUpdate(updated, eUpdateActions.UseStore))
            updated = UpdateUseStore();
        if (ShouldUpdate(updated, eUpdateActions.Explore))
            updated = UpdateExplore();
        if (ShouldUpdate(updated, eUpdateActions.IdleMovement))
            updated = UpdateIdle();

        // AI states
        if (!updated)
        {
            // No behaviour acted, so the stick eases back to rest instead of keeping the last
            // input.
            m_botData.AccelInputJoystick(Vector2.zero, ACCEL_JOYSTICK_FAST);
        }

        // Retreat time only drains while aggressive. A defensive phase that is not retreating
        // leaves it unchanged.
        if (m_retreating)
        {
            m_retreatTime += Time.deltaTime;
        }
        else if (GetAggressive())
        {
            m_retreatTime -= Time.deltaTime;
        }

        m_retreatTime = Mathf.Clamp(m_retreatTime, 0f, RETREAT_TIME_MAX * 3f);
        m_retreating = false;

        // Panic is cancelled when there is no player or the player has been in a non-Run state for
        // more than 0.1 s. Only a hero that keeps trying to run can count as stuck.
        if (m_player == null || (m_player.GetState() != Player.ePlayerState.Run && m_player.GetStateTime() > 0.1f))
            m_allowPanic = false;

        if (m_allowPanic)
        {
            // The stuck-area radius scales with the HeroSpeed modifier, so faster heroes need to
            // leave a larger circle to reset the timer.
            m_panicRadius = m_data.GameData.Modify(PlayerModifier.eType.HeroSpeed, PANIC_RADIUS);

            Vector2 dir = m_panicPosition - (Vector2)transform.position;
            float dist = Utils.NormalizeMag(ref dir);
            // Leaving the circle restarts stuck detection, centred on the new position.
            if (dist > m_panicRadius)
            {
                // Moved out of area without dying, reset time
                m_panicTimer = 0f;
                m_panicPosition = (Vector2)this.transform.position;
            }

            m_panicTimer += Time.deltaTime;

            // Stuck?
            if (m_panicTimer > PANIC_TIME)
            {
                // Strafe at destructables
                bool strafe = false;
                // Escalation while stuck, measured in multiples of PANIC_TIME (0.5 s). After 0.5 s
                // the bot attacks any hitable prop within 6 units toward the panic target. After
                // 1.5 s every behaviour except idle movement is paused for 2 s. After 2 s
                // collision animation is turned off. After 4 s the hero is moved straight to
                // m_panicTarget.
                Vector2 toTarget = m_panicTarget - (Vector2)this.transform.position;
                float dToTarget = Utils.NormalizeMag(ref toTarget);

                // Stop avoidance so AI doesn't back off attacking
                if (!strafe)
                    m_noAvoidanceTime = 1f;

                RaycastHit[] hits = Physics.RaycastAll(transform.position, (Vector3)toTarget, 6f, LAYER_DAMAGABLE);
                for (int i = 0; i < hits.Length; ++i)
                {
                    if (hits[i].collider.gameObject && hits[i].collider.gameObject.GetComponentInParents<PropHitable>() != null)
                    {
                        // Not controlled by the joystick (player.cs) to help get them unstuck
                        m_botData.PressInputWithFrequency(eInput.Action, m_buttonPressTimer);
                        strafe = true;
                        break;
                    }
                }

                if (m_panicTimer > PANIC_TIME * 3f)
                {
                    PauseHeroWithExceptions(2f, eUpdateActions.IdleMovement);
                }

                if (m_panicTimer > PANIC_TIME * 4f)
                {
                    // Layer 16 is skipped, so AnimCollideOff is only called when the player is on
                    // another layer.
                    if (m_player.gameObject.layer != 16)
                    {
                        m_player.AnimCollideOff();
                    }
                }

                if (m_panicTimer > PANIC_TIME * 8f)
                {
                    m_player.transform.position = m_panicTarget;
                }
            }
        }
        else
        {
            m_panicTimer = 0f;
        }

        m_noAvoidanceTime -= Time.deltaTime;

        // The panic allowance must be granted again next frame by SeekPathTarget or UpdateExplore,
        // otherwise the timer resets.
        m_allowPanic = false;
        m_fixedUpdate = false;
    }

    /// <summary>
    /// Grants panic for this frame and sets where a stuck hero would be moved to.
    /// </summary>
    private void UpdatePanicTarget(Vector2 panicTarget)
    {
        m_allowPanic = true;
        m_panicTarget = panicTarget;
    }

    private enum eUpdateActions
    {
        EscapeDamage,
        EnterRoom,
        GetPickups,
        EnemyEncounter,
        BossFight,
        BreakLocks,
        UseGoldIdol,
        UseStore,
        Explore,
        IdleMovement,
    }

    private static readonly float PROJECTILE_PROJECT_TIME = 0.5f;
    private static readonly float PROJECTILE_AVOID_RAD_BODY = 10f;
    private static readonly float PROJECTILE_AVOID_RAD_SHADOW = 4f;

    private static readonly float RAY_SHADOW_WIDTH = 8f;
    private static readonly Vector2 RAY_SHADOW_STARTOFFSET = new Vector2(-RAY_SHADOW_WIDTH / 2f, 0f);

    private static readonly float RAY_BODY_WIDTH = 8f;
    private static readonly float RAY_BODY_HEIGHT = 20f;
    private static readonly Vector2 RAY_BODY_STARTOFFSET = new Vector2(-RAY_BODY_WIDTH / 2f, RAY_BODY_HEIGHT / 2f);
    private static readonly Vector2 PLAYER_HITABLE_OFFSET = new Vector2(0f, 10f);

    /// <summary>
    /// An action runs only if nothing ran yet this frame, and either no pause is active
    /// (m_pauseTime below 0) or the action's bit is set in m_pauseExceptions.
    /// </summary>
    private bool ShouldUpdate(bool updated, eUpdateActions action)
    {
        return !updated && (m_pauseTime < 0f || m_pauseExceptions.IsSet((int)action));
    }

    private MinMaxRange m_powerupExtraCooldown = new MinMaxRange();     // Because the monster says he's ready, but we need to animate, then wait before we can
    private float m_powerupUseTimer;

    /// <summary>
    /// Wait before the next powerup press: a random extra cooldown plus a random share of the
    /// special's charge time.
    /// </summary>
    private void ResetPowerupUseTimer()
    {
        m_powerupUseTimer = m_powerupExtraCooldown.GetRandom() + SystemBot.DataPVP.m_specialDelayMult.GetRandom() * m_player.GetSpecialChargeTime();
    }

    /// <summary>
    /// Moves away from whatever damage MsgOnDamageStay last reported, unless the hero is aggressive
    /// and damage avoidance is off. In that case it returns false so lower priorities, such as
    /// attacking, take over. A ready defensive powerup is fired instead of steering on that frame.
    /// </summary>
    private bool UpdateEscapeDamage()
    {
        bool updated = false;

        if (m_inDamageCollision)
        {
            // Moving to attack instead or they won't move, unless boss fight then always escape
            if (m_damageAvoidOn || !GetAggressive())
            {
                m_debugString = "Escape Collision";

                bool powerupUsed = false;
                if (m_powerupUseDefensivly && m_player.GetSpecialReady())
                {
                    // Activate at same time of retreat
                    powerupUsed = true;
                    ResetPowerupUseTimer();
                    m_data.BotData.PressInput(eInput.Alt);
                }

                if (!powerupUsed)
                {
                    m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(m_escapeDamageDirection, m_pathAvoidRadiusMin,
                        m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect));
                }
                updated = true;
            }
        }

        // Contact data is reset only after a physics step, so the next round of stay messages
        // rebuilds it from scratch.
        if (m_fixedUpdate)
        {
            m_inDamageCollision = false;
            m_escapeDamageDist = float.MaxValue;
            m_escapeDamageDirection = Vector2.zero;
        }

        return updated;
    }

    private float m_enterRoomThinkTime = 0f;
    private float m_enterRoomThinkTimer = 0f;
    private bool UpdateEnterRoom()
    {
        // Active only for the think time rolled in OnRoomChange. Start sets the timer to
        // float.MaxValue, which keeps this disabled before the first room change.
        if (m_enterRoomThinkTimer > m_enterRoomThinkTime)
            return false;

        m_debugString = "Entering Room";
        m_enterRoomThinkTimer += Time.deltaTime;

        // For the first 0.25 s the bot keeps heading to the random point chosen on entry. After
        // that it wanders with UpdateIdle until the think time ends.
        if (m_enterRoomThinkTimer < 0.25f)
            SeekPathTarget(true);
        else
            UpdateIdle();

        return true;
    }

    /// <summary>
    /// Resets per-room timers and caches the room's locks, smashables, pickups, gold idol or store
    /// teleporter, and boss objects for the Update* behaviours. Resetting m_targetChangeTimer to 0
    /// forces an immediate target choice.
    /// </summary>
    protected override void OnRoomChange(Room newRoom)
    {
        if (newRoom == null)
            return;

        // Rooms visited at most once get the new-room think time; revisited rooms get the old-room
        // range.
        m_enterRoomThinkTime = newRoom.GetTimesVisited() <= 1 ? SystemBot.Data.m_heroEnterNewRoomThinkTime.GetRandom() :
            SystemBot.Data.m_heroEnterOldRoomThinkTime.GetRandom();
        m_enterRoomThinkTimer = 0f;
        m_idleRunTimer = 0f;
        m_targetChangeTimer = 0f;

        SeekPathTarget(newRoom.CalcRandomPointInRoom(16f), true);

        m_locks = newRoom.transform.GetComponentsInChildren<PropDoorLockBreakable>();
        m_pickupsSmashable = newRoom.transform.GetComponentsInChildren<PropHitable>();
        m_pickups = newRoom.transform.GetComponentsInChildren<Pickup>();

        m_godStatue = newRoom.transform.GetComponentInChildren<PropGodStatueGold>();
        m_godStatueIsTeleporter = false;
        // With no gold statue, the store teleporter takes its place, and UpdateUseGoldIdol applies
        // extra conditions to it.
        if (m_godStatue == null)
        {
            m_godStatue = newRoom.transform.GetComponentInChildren<PropStoreTeleporter>();
            m_godStatueIsTeleporter = true;
        }

        if (newRoom.m_isPowerupRoom)
            CalculateNextStoreItemToBuy();

        // Boss references are only kept during an active boss encounter, so UpdateBossFight sees
        // null in every other room.
        if (SystemLevel.GetBossEncounterActive())
        {
            m_bossDoor = newRoom.GetComponentInChildren<BossDestructableDoor>();
            m_boss = newRoom.GetComponentInChildren<BossTentacleBlob>();
        }
        else
        {
            m_bossDoor = null;
            m_boss = null;
        }
    }

    /// <summary>
    /// Refreshes the pickup list every 0.15 s, since pickups appear and disappear after
    /// OnRoomChange cached them.
    /// </summary>
    private IEnumerator CoroutineFindPickups()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.15f);

            if (m_currentRoom != null)
                m_pickups = m_currentRoom.GetComponentsInChildren<Pickup>();
        }
    }

    /// <summary>
    /// Targets the first eligible pickup in array order, not the nearest. If none qualifies, it
    /// tries to smash hitable props within the radius. Returns true as soon as one target is being
    /// pursued.
    /// </summary>
    private bool UpdateGetPickups(float inRadius, bool needLineOfSight)
    {
        // Smash chests first
        if (m_pickups == null)
            return false;

        for (int i = 0; i < m_pickups.Length; ++i)
        {
            Pickup pickup = m_pickups[i];
            if (pickup == null)
                continue;

            if (!pickup.CanCollect(m_player.gameObject, m_player))
                continue;

            // Don't need to collect health
            if (m_health.GetHealthRatio() > 0.95f && pickup.GetMessage() == "MsgCollectHealth")
                continue;

            Vector2 dir = (Vector2)pickup.transform.position - (Vector2)this.transform.position;
            float dist = Utils.NormalizeMag(ref dir);
            // Pickups outside inRadius are ignored. With needLineOfSight, a pickup is also skipped
            // when RayDamage finds a hostile damage effect or status zone (layers 19 and 13) on
            // the straight line to it.
            if (dist > inRadius)
                continue;

            if (needLineOfSight && RayDamage((Vector2)transform.position, dir, dist, 1 << 19 | 1 << 13))
                continue;

            SeekPathTarget(pickup.transform.position);

            // Within 15 units the bot follows the path direction directly. Defensive avoidance
            // could otherwise turn it away just short of the pickup.
            if (dist < PICKUP_DIRECT_MOVE_RADIUS)
            {
                m_data.BotData.AccelInputJoystick(m_pathDirection, ACCEL_JOYSTICK_FAST);
            }
            else
            {
                m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                    m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);
            }

            // Switching to a different pickup resets the stuck timer, since a new destination is
            // not evidence of being stuck.
            if (pickup.gameObject != m_lastTargetPickup)
                m_panicTimer = 0f;

            m_lastTargetPickup = pickup.gameObject;

            m_debugString = "Getting Pickups";

            return true;
        }

        // Smash other locked things like chests
        for (int i = 0; i < m_pickupsSmashable.Length; ++i)
        {
            // The loop runs without a null check on the array itself, so OnRoomChange must have
            // run before this point is reached.
            PropHitable hitable = m_pickupsSmashable[i];
            if (hitable != null)
            {
                if (!hitable.GetShouldBotTarget())
                    continue;

                Health health = hitable.GetComponent<Health>();
                if (health != null && !health.IsAlive())
                    continue;

                // Squared distance against inRadius squared, e.g. a radius of 40 accepts props up
                // to 1600 squared units away.
                if (((Vector2)hitable.transform.position - (Vector2)transform.position).sqrMagnitude > inRadius * inRadius)
                    continue;

                // A smashable only counts when UpdateSmashSmashable acts on it, which happens
                // whenever attack data exists.
                if (!UpdateSmashSmashable(hitable.gameObject))
                    continue;

                m_debugString = "Opening Chest";

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Targets the prop and either walks toward it, attacks it, or continues an ongoing attack's
    /// movement. It reports true whenever attack data exists, even when it only stands still.
    /// Resetting m_targetChangeTimer means the next enemy encounter picks a monster immediately.
    /// </summary>
    private bool UpdateSmashSmashable(GameObject prop)
    {
        SetTarget(prop.gameObject);

        bool advance = false;

        BotAttackData attackData = GetNextAttackData();
        if (attackData == null)
            return false;

        // Only the wall layer (9) blocks the line of sight here, and hits that belong to the
        // target prop do not count.
        bool inRange = GetTargetDist() <= attackData.m_rangeOuter;
        if (attackData.m_requireLineOfSight)
        {
            RaycastHit[] hits = Physics.RaycastAll((Vector3)GetAttackPos(), (Vector3)GetTargetDir(), GetTargetDist(), 1 << 9);
            for (int i = 0; i < hits.Length; ++i)
            {
                if (GetTarget() != null && !(hits[i].collider.transform.IsChildOf(GetTarget().transform)))
                {
                    inRange = false;
                    break;
                }
            }
        }

        if (!inRange)
        {
            // Paths to a point 2 units below the prop.
            SeekPathTarget((Vector2)prop.transform.position + -Vector2.up * 2f, true);
            m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);

            advance = true;
        }

        if (!advance)
        {
            // Attacks when the cooldown has ended, or when an attack is running but has not
            // spawned its effect yet, so the button can still be pressed during wind-up.
            // ignoreRetreat is true because props are not a threat.
            if (m_attacks.GetCooldownTimeRemaining() <= 0f || m_attacks.GetAttacking() && !m_attacks.GetHasCurrAttackSpawnedEffect())
            {
                advance = TryAttack(attackData, eInput.Action, true, true);
            }
        }

        if (!advance)
        {
            advance = UpdateAttackMovement();
        }

        if (!advance)
        {
            m_data.BotData.AccelInputJoystick(Vector2.zero, ACCEL_JOYSTICK_FAST);
        }

        m_targetChangeTimer = 0f;

        return true;
    }

    private bool UpdateBreakLocks()
    {
        if (m_locks == null)
            return false;

        m_debugString = "Smashing Locks";

        for (int i = 0; i < m_locks.Length; ++i)
        {
            PropDoorLockBreakable breakable = m_locks[i];
            // Only locked breakables are attacked. The first one that UpdateSmashSmashable acts on
            // takes the frame.
            if (breakable.GetLocked())
            {
                if (UpdateSmashSmashable(breakable.gameObject))
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Pauses every action except those in the given mask.
    /// </summary>
    private void PauseHeroWithExceptions(float time, BitMask exceptions)
    {
        m_pauseTime = time;
        m_pauseExceptions = exceptions;
    }

    /// <summary>
    /// Pauses every action except the listed ones, e.g. (2f, IdleMovement) leaves only idle
    /// wandering running for 2 s.
    /// </summary>
    private void PauseHeroWithExceptions(float time, params eUpdateActions[] exceptions)
    {
        m_pauseTime = time;
        m_pauseExceptions.Clear();
        foreach (eUpdateActions i in exceptions)
            m_pauseExceptions.SetAt((int)i);
    }

    private void PauseHeroActions(float time, params eUpdateActions[] actionsToPause)
    {
        m_pauseTime = time;
        m_pauseExceptions.Clear();
        // Sets every bit and then clears the listed actions, so only those actions are paused and
        // all others keep running.
        m_pauseExceptions.Value = ~0;
        foreach (eUpdateActions i in actionsToPause)
            m_pauseExceptions.UnsetAt((int)i);
    }

    bool m_usingGoldIdol;
    bool m_usingPurchsable;
    /// <summary>
    /// Uses the room's gold statue, or the store teleporter when the statue is absent. The
    /// teleporter is skipped once powerups have been found or favour is below 20.
    /// </summary>
    private bool UpdateUseGoldIdol()
    {
        if (m_godStatue == null || !m_godStatue.GetCanAction(m_data, false) ||
            m_godStatueIsTeleporter && (m_data.Favour < 20f || Singleton<SystemLevel>.Get.HasFoundPowerups()))
        {
            m_usingGoldIdol = false;
            return false;
        }

        m_debugString = "Using Gold Idol";

        Vector2 pos = m_godStatue.collider.bounds.center;
        // Squared distance against 25, so the bot walks until it is within 5 units of the collider
        // centre.
        if ((pos - (Vector2)m_player.transform.position).sqrMagnitude > ACTION_RADIUS_GOLD_STATUE)
        {
            SeekPathTarget(pos);

            m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);
        }
        else
        {
            m_data.BotData.AccelInputJoystick(Vector2.zero, ACCEL_JOYSTICK_FAST);

            // Two steps. On arrival the bot waits 0.2–0.5 s with only combat and damage escape
            // allowed. On the next call it presses Action and pauses 1.5–2 s, still allowing this
            // action so it can press again.
            if (!m_usingGoldIdol)
            {
                m_usingGoldIdol = true;
                PauseHeroWithExceptions(UnityEngine.Random.Range(0.2f, 0.5f), eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
            }
            else
            {
                m_botData.PressInput(eInput.Action);
                PauseHeroWithExceptions(UnityEngine.Random.Range(1.5f, 2f), eUpdateActions.UseGoldIdol, eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
            }
        }

        return true;
    }

    /// <summary>
    /// Walks to the chosen store item, aiming 12 units below it, then buys it with a wait–press
    /// sequence.
    /// </summary>
    private bool UpdateUseStore()
    {
        if (m_currentRoom == null)
            return false;

        if (!m_currentRoom.m_isPowerupRoom || !ShouldVisitStore())
        {
            m_usingPurchsable = false;
            return false;
        }

        Vector2 pos = (Vector2)GetNextStoreItemToBuy().transform.position + TARGET_OFFSET_PURCHASABLE;
        float sqrDist = (pos - (Vector2)m_player.transform.position).sqrMagnitude;
        // Beyond 3 units (9 squared) the bot moves. Under 10 units (100 squared) it heads straight
        // there at half stick without the pathfinder; farther away it follows the path with
        // avoidance.
        if (sqrDist > ACTION_RADIUS_PURCHASABLE)
        {
            if (sqrDist < ACTION_RADIUS_PURCHASABLE_CLOSE)
            {
                Vector2 dir = (pos - (Vector2)m_player.transform.position).normalized;
                m_data.BotData.SetInputJoystick(dir * 0.5f);    // Don't actually seek a path, too slow, and we're close, just head for it
            }
            else
            {
                SeekPathTarget(pos);

                m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                    m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect));
                m_debugString = "Store: Moving to item";
            }
        }
        else
        {
            m_data.BotData.SetInputJoystick(Vector2.zero);

            // First arrival waits 1.5–2 s. The next call presses Action, clears the flag and waits
            // 0.2–0.5 s, so a further item starts again from the first step.
            if (!m_usingPurchsable)
            {
                m_usingPurchsable = true;
                PauseHeroWithExceptions(UnityEngine.Random.Range(1.5f, 2f), eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
            }
            else
            {
                m_botData.PressInput(eInput.Action);
                m_usingPurchsable = false;
                PauseHeroWithExceptions(UnityEngine.Random.Range(0.2f, 0.5f), eUpdateActions.EnemyEncounter, eUpdateActions.EscapeDamage);
            }

            m_debugString = "Store: Purchasing item";
        }
        return true;
    }

    /// <summary>
    /// The store is only worth visiting once powerups have been found, the bot holds at least 20
    /// gold including favour, and an item has been chosen.
    /// </summary>
    private bool ShouldVisitStore()
    {
        if (Singleton<SystemLevel>.Get.HasFoundPowerups() == false)
            return false;

        if (m_data.Gold + m_data.GetGoldForFavour() < 20f)
            return false;

        if (GetNextStoreItemToBuy() == null)
            return false;

        return true;
    }

    // All vars need to be in gamedata for bots still, previously was being stored in playerdata
    private void CalculateNextStoreItemToBuy()
    {
        // Chooses one item in strict tiers and stops at the first tier with a match. First come
        // weapons pricier than the current weapon's modified cost, then spells pricier than the
        // current swappable powerup, then artifacts and potions. Within a tier it takes the most
        // expensive affordable one. Example: 150 gold, current weapon 80, weapons at 100 and 200 →
        // the 100 weapon.
        if (m_player == null || m_data == null)
            return;

        PlayerGameData gameData = m_data.GameData;

        m_nextPurchasable = null;

        // Weapon
        float currentWeaponCost = gameData.Modify(PlayerModifier.eType.PurchasableCost, gameData.GetWeaponData().GetCost());
        float playerGold = m_data.Gold + m_data.GetGoldForFavour();
        // The first pass also removes null and owned entries, which lets the later passes call
        // GetCost without null checks.
        for (int i = m_purchasables.Count - 1; i >= 0; i--)
        {
            PropPurchasable purchasable = m_purchasables[i];
            if (purchasable == null || purchasable.GetAlreadyOwned())
            {
                m_purchasables.RemoveAt(i);
            }
            else
            {
                float cost = purchasable.GetCost();
                if (purchasable.GetPurchasableType() == PropPurchasable.eType.Weapon)
                {
                    if (cost <= playerGold && cost > currentWeaponCost)
                    {
                        if (m_nextPurchasable == null || cost > m_nextPurchasable.GetCost())
                            m_nextPurchasable = purchasable;
                    }
                }
            }
        }

        // Only swap for better weapon
        if (m_nextPurchasable != null)
        {
            return;
        }

        // Swapper (Artifact valued slightly under new weapon will replace what you have)
        float playerArtifactCost = gameData.Modify(PlayerModifier.eType.PurchasableCost, gameData.GetPowerupSwappablePrefab().GetCost());
        // Spell tier: an affordable spell only counts when it costs more than the currently held
        // swappable powerup after cost modifiers.
        for (int i = 0; i < m_purchasables.Count; i++)
        {
            PropPurchasable purchasable = m_purchasables[i];
            float cost = purchasable.GetCost();
            if (purchasable.GetPurchasableType() == PropPurchasable.eType.Spell && cost <= playerGold && cost > playerArtifactCost)
            {
                if (m_nextPurchasable == null || cost > m_nextPurchasable.GetCost())
                    m_nextPurchasable = purchasable;
            }
        }

        if (m_nextPurchasable != null)
        {
            return;
        }

        // Artifacts (Only buy a potion when you have this cash)
        for (int i = 0; i < m_purchasables.Count; i++)
        {
            PropPurchasable purchasable = m_purchasables[i];
            float cost = purchasable.GetCost();
            // Last tier: any affordable artifact or potion, with no comparison against what is
            // already owned.
            if (purchasable.GetPurchasableType() == PropPurchasable.eType.Artifact || purchasable.GetPurchasableType() == PropPurchasable.eType.Potion)
            {
                if (cost <= playerGold)
                {
                    if (m_nextPurchasable == null || cost > m_nextPurchasable.GetCost())
                        m_nextPurchasable = purchasable;
                }
            }
        }
    }

    private PropPurchasable GetNextStoreItemToBuy()
    {
        return m_nextPurchasable;
    }

    /// <summary>
    /// Combat against the current target. When aggressive it tries the powerup or special and then
    /// the normal attack. Failing that it keeps an ongoing attack moving. Otherwise it backs off
    /// when close, or circles the target. It returns false only without a target or attack data, so
    /// lower priorities run.
    /// </summary>
    private bool UpdateEnemyEncounter()
    {
        UpdateCombatTarget(false);

        if (GetTarget() == null)
            return false;

        UpdateAgressionState();

        // The post-attack delay only counts down while no attack is running and the cooldown has
        // fully passed.
        if (!m_attacks.GetAttacking() && m_attacks.GetCooldownTimeRemaining() < 0f)
            m_attackDelayTimer -= Time.deltaTime;

        bool acting = false;
        if (GetAggressive())
        {
            BotAttackData attackData = GetNextAttackData();
            if (attackData == null)
                return false;

            // A ready special is either pressed as a plain powerup or tried as a special attack
            // through TryAttack. Both are gated by the shared powerup timer.
            if (m_player.GetSpecialReady())
            {
                if (m_powerupUseLikeSpecial)
                {
                    m_powerupUseTimer -= Time.deltaTime;

                    if (m_powerupUseTimer < 0f)
                    {
                        ResetPowerupUseTimer();
                        m_data.BotData.PressInput(eInput.Alt);
                    }
                }
                else if (m_attacks.HasSpecialAttack())
                {
                    m_powerupUseTimer -= Time.deltaTime;

                    if (m_powerupUseTimer < 0f)
                    {
                        ResetPowerupUseTimer();
                        acting = TryAttack(GetSpecialAttackData(), eInput.Alt, m_powerupMoveToUse, false);
                        if (acting)
                        {
                            // If we used the special, that is actually our correct attack range
                            attackData = GetSpecialAttackData();
                        }
                    }
                }
            }

            // The normal attack is tried only if the special did not act and the delay set by the
            // last normal attack has expired.
            if (!acting && m_attackDelayTimer <= 0f)
            {
                if (m_attacks.GetCooldownTimeRemaining() <= 0f || m_attacks.GetAttacking() && !m_attacks.GetHasCurrAttackSpawnedEffect())
                {
                    acting = TryAttack(attackData, eInput.Action, true, false);
                }
            }
        }

        if (!acting)
        {
            acting = UpdateAttackMovement();
        }

        if (!acting)
        {
            BotAttackData attackData = GetNextAttackData();
            if (attackData == null)
                return false;

            // Backs off when the target is inside 40 units, the inner range or the retreat range,
            // but only while closer than the configured retreat maximum. Beyond that it strafes
            // sideways.
            if ((GetTargetDist() < m_targetAttackRangeTemp ||
                GetTargetDist() < attackData.m_rangeInner ||
                GetTargetDist() < attackData.m_rangeRetreat) &&
                GetTargetDist() < SystemBot.DataPVP.m_rangeRetreatMax)
            {
                m_debugString = "Retreat" + m_agressionTimer;

                bool powerupUsed = false;
                if (m_powerupUseOnRetreat && m_player.GetSpecialReady())
                {
                    m_powerupUseTimer -= Time.deltaTime;
                    if (m_powerupUseTimer < 0f)
                    {
                        powerupUsed = true;
                        ResetPowerupUseTimer();
                        m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(-GetTargetDirError(), m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f));
                        m_data.BotData.PressInput(eInput.Alt);
                    }
                }
                if (!powerupUsed)
                {
                    m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(-GetTargetDirError(),
                        m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f), ACCEL_JOYSTICK_FAST);
                }
            }
            else
            {
                m_debugString = "Idle" + m_agressionTimer;

                // Circles the target along the tangent of its direction, with half the wall-avoid
                // distances and a gentler acceleration of 10.
                m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(GetTargetDirError().GetTangent(),
                    m_retreatWallAvoidDistMin * 0.5f, m_retreatWallAvoidDistMax * 0.5f, 30f, 120f), 10f);
            }
        }

        return true;
    }

    /// <summary>
    /// A status that says to run away overrides the aggressive phase.
    /// </summary>
    protected override bool GetAggressive()
    {
        return m_aggressive && !GetStatusShouldRunAway();
    }

    private void UpdateAgressionState()
    {
        m_agressionTimer -= Time.deltaTime;

        // Flips between aggressive and defensive phases. Each new phase length is its own random
        // range times a DataPVP multiplier.
        if (m_agressionTimer <= 0f)
        {
            m_aggressive = !m_aggressive;
            m_agressionTimer = m_aggressive ? m_agressiveTime.GetRandom() * SystemBot.DataPVP.m_heroAgressiveTimeMult :
                m_defensiveTime.GetRandom() * SystemBot.DataPVP.m_heroDefensiveTimeMult;
        }
    }

    /// <summary>
    /// Drops a dead target. When the change timer expires, or force is set, it picks the closest
    /// living spawned monster. With no monsters at all it clears the target and shortens the timer,
    /// so the first monster to appear is chosen quickly.
    /// </summary>
    private void UpdateCombatTarget(bool force)
    {
        List<GameObject> monsters = Singleton<SystemLevel>.Get.GetMonstersSpawned();
        if (monsters.Count > 0)
        {
            if (GetTarget() != null)
            {
                Health health = GetTarget().GetComponent<Health>();
                if (health.IsDead())
                {
                    SetTarget(null);
                }
            }

            m_targetChangeTimer -= Time.deltaTime;
            if (m_targetChangeTimer <= 0f || force)
            {
                m_targetChangeTimer = m_targetChangeTime.GetRandom();

                float closestSqrDist = float.MaxValue;
                GameObject closestTarget = null;
                for (int i = 0; i < monsters.Count; ++i)
                {
                    GameObject obj = monsters[i];
                    if (obj != null)
                    {
                        float sqrDist = ((Vector2)obj.transform.position - (Vector2)transform.position).sqrMagnitude;
                        if (sqrDist < closestSqrDist)
                        {
                            // The retreat radius is compared directly against squared distances.
                            // Once a candidate beyond that value is held, a nearer one inside it
                            // does not replace it: with retreat 10 and a monster held at 50, one
                            // at 8 is skipped and one at 20 is taken.
                            if ((sqrDist > GetAttackRadiusRetreat() || closestSqrDist <= GetAttackRadiusRetreat()) ||
                                closestTarget == null)
                            {
                                closestSqrDist = sqrDist;
                                closestTarget = obj;
                            }
                        }
                    }
                }

                SetTarget(closestTarget);
            }
        }
        else if (GetTarget() != null)
        {
            SetTarget(null);
            m_targetChangeTimer = m_targetChangeTime * m_targetChangeFirstMult;
            m_targetChangeTime.Randomise();
        }
    }

    // If returns false then shouldn't attack now
    private bool UpdateAttackMovement()
    {
        // Steers only while an attack is in progress. It backs away for attacks flagged to
        // retreat, closes to the inner range, or stands still for accuracy. A false result tells
        // callers to choose movement themselves.
        if (!m_attacks.GetAttacking())
            return false;

        BotAttackData attackData = GetCurrAttackData();
        if (attackData == null)
            return false;

        if (attackData.m_retreatWhileAttacking)
        {
            m_data.BotData.SetInputJoystick(EvaluateDirectionCollisionDefensive(-GetTargetDirError(),
                m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect));
        }
        else if (GetTargetDist() > attackData.m_rangeInner)
        {
            m_debugString = "Attacking: Move";
            m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(GetTargetDirError(),
                m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax,
                m_pathAvoidRayAngle, m_pathAvoidAngleCorrect));
        }
        else
        {
            m_debugString = "Attacking: Still";
            // Stop for accuracy
            m_data.BotData.AccelInputJoystick(Vector2.zero, ACCEL_JOYSTICK_FAST);
        }

        return true;
    }

    [HideInInspector]
    public string m_debugString;

    private bool UpdateBossFight()
    {
        if (!SystemLevel.GetBossEncounterActive())
            return false;

        bool advance = false;

        // Once the boss door can be passed, this behaviour gives way to lower priorities.
        if (m_bossDoor != null && m_bossDoor.GetCanGoThrough())
            return false;

        bool actNow = false;
        bool inRange = false;
        BotAttackData attackData = GetNextAttackData();
        if (attackData == null)
            return false;

        bool attackable = m_boss != null && m_boss.GetAttackable();
        bool vunerable = m_boss != null && m_boss.GetVulnerable();

        // Order of choices: the weak point when the boss is vulnerable, otherwise a bomb to hit,
        // otherwise occasional attacks on the non-vulnerable point with long-range attacks, else
        // idling.
        if (attackable && vunerable)
        {
            // Boss attackable, so go after weak point
            m_debugString = "Boss: Attacking weak point";
            SeekPathTarget(m_boss.GetVulnerableTargetPosition() + TARGET_OFFSET_BOSS_WEAKPOINT, false);
            SetTarget(m_boss.GetVulnerableTargetPosition() + TARGET_OFFSET_BOSS_WEAKPOINT);
            inRange = GetTargetDist() <= attackData.m_rangeOuter;
            actNow = true;
        }
        else
        {
            UpdateCombatTarget(false);

            // A normal target that is not a bomb is left to the enemy encounter behaviour.
            if (GetTarget() != null && (GetTarget().GetComponent<BossTentacleBlobBomb>() == null))
                return false;

            // Don't spam searching for bomb
            if (SystemTime.TimePassed(1.01f))
                m_bossBomb = FindObjectOfType(typeof(BossTentacleBlobBomb)) as BossTentacleBlobBomb;

            // The bomb reference is refreshed at most at the rate SystemTime.TimePassed(1.01f)
            // allows, since FindObjectOfType searches the whole scene.
            if (m_bossBomb != null && m_bossBomb.gameObject.activeSelf)
            {
                // Boss not able to be attacked. go after bomb
                m_debugString = "Boss: Pursuing bomb";

                SetTarget(m_bossBomb.gameObject);

                // Calc an offset
                Vector2 toBoss = m_bossBomb.GetBombTarget() - GetTargetPos();
                toBoss.Normalize();
                Vector2 toHero = GetTargetPos() - GetAttackPos();
                float dist = Utils.NormalizeMag(ref toHero);

                // When the bomb is level with or above the hero, the bot stands behind the bomb on
                // the side away from the boss, BOMB_TARGET_OFFSET back and shifted by the attack
                // offset, so a hit sends it at the boss. Otherwise it stands 16 units to the side.
                Vector2 pos = m_bossBomb.transform.position.y - transform.position.y >= 0f ? GetTargetPos() - toBoss * BOMB_TARGET_OFFSET -
                    GetAttackPosOffset() : GetTargetPos() - new Vector2(16f * Mathf.Sign(toHero.x), 0f);
                SeekPathTarget(pos, false);
                // A hit counts only when the hero, the bomb and the boss are nearly in line: the
                // dot product must exceed cos 5° (about 0.996) as well as the range check.
                inRange = dist < attackData.m_rangeOuter && Vector2.Dot(toBoss, toHero) > Mathf.Cos(BOMB_BOSS_TARGET_ANGLE * Mathf.Deg2Rad);
                actNow = true;
            }
            else
            {
                // Wait for bombs
                m_debugString = "Boss: Waiting for fodder";

                // Only attacks reaching past 99 units try the non-vulnerable point. The bot
                // alternates 0.5–1.5 s of attacking with 3–4 s of waiting.
                if (attackable && attackData.m_rangeOuter > BOSS_NONVULNERABLE_ATTACKRANGE)
                {
                    m_nonVulnerableAttackTimer -= Time.deltaTime;
                    if (m_nonVulnerableAttackTimer <= 0f)
                    {
                        m_nonVulnerableAgressive = !m_nonVulnerableAgressive;
                        m_nonVulnerableAttackTimer = m_nonVulnerableAgressive ? UnityEngine.Random.Range(0.5f, 1.5f) : UnityEngine.Random.Range(3f, 4f);
                    }

                    if (m_nonVulnerableAgressive)
                    {
                        m_debugString = "Boss: Attacking weak point (non-vulnerable)";
                        SeekPathTarget(m_boss.GetNonVulnerableTargetPosition(), false);
                        SetTarget(m_boss.GetNonVulnerableTargetPosition());
                        inRange = GetTargetDist() <= attackData.m_rangeOuter;
                        actNow = true;
                    }
                }
            }
        }

        if (actNow)
        {
            if (!inRange)
            {
                m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                    m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);
                advance = true;
            }

            if (!advance)
            {
                if (m_attacks.GetCooldownTimeRemaining() <= 0f || m_attacks.GetAttacking() && !m_attacks.GetHasCurrAttackSpawnedEffect())
                {
                    advance = TryAttack(attackData, eInput.Action, true, true);
                }
            }

            if (!advance)
            {
                advance = UpdateAttackMovement();
            }

            if (!advance)
            {
                m_data.BotData.AccelInputJoystick(Vector2.zero, ACCEL_JOYSTICK_FAST);
            }
        }
        else
        {
            UpdateIdle();
        }

        return true;
    }

    /// <summary>
    /// Chooses where to go when there is nothing else to do. It enters the portal when ready,
    /// otherwise picks a door by priority and walks through it. Returns false only when there is no
    /// room or its doors are locked.
    /// </summary>
    private bool UpdateExplore()
    {
        Room room = m_currentRoom;
        if (!room)
            return false;

        // Portal readiness needs level 10 or more and no boss attempt yet. A pending store visit
        // goes first.
        bool readyForPortalLevel = m_data.Level >= 10f && !Singleton<SystemLevel>.Get.GetBossEncounterAttempted();
        if (readyForPortalLevel && room.HasPortal() && !ShouldVisitStore())
        {
            PropPortal portal = room.GetComponentInChildren<PropPortal>();
            Vector2 pos = portal.transform.position;
            if ((pos - (Vector2)m_player.transform.position).sqrMagnitude > ACTION_RADIUS_PORTAL)
            {
                SeekPathTarget(pos);

                m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                    m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);
            }
            else
            {
                m_botData.PressInput(eInput.Action);
            }
            m_debugString = "Going to Portal";
            return true;
        }

        if (!room.GetDoorsLocked())
        {
            int unopened = 0;

            DoorData doorData = null;

            // Door priority: store room, portal room, an unopened door (at level 10 or below, or
            // during a boss encounter), the stairs if in this room, a door toward known stairs,
            // any unopened door, then the first door.
            if (doorData == null && ShouldVisitStore())
            {
                m_debugString = "Going to Store";
                doorData = room.GetDoorToPowerupRoom(null);
            }

            if (doorData == null && readyForPortalLevel)
            {
                m_debugString = "Going to Portal Room";
                doorData = room.GetDoorToPortalRoom(null);
            }

            if (doorData == null)
            {
                if (m_data.Level <= 10f || SystemLevel.GetBossEncounterActive())
                {
                    m_debugString = "Going to Unopened door";
                    doorData = room.GetDoorToUnopenedDoor(null, ref unopened);
                }
            }

            if (doorData == null)
            {
                if (room.HasStairs())
                {
                    m_debugString = "Going to Stairs";
                    Stairs stairs = room.GetComponentInChildren<Stairs>();
                    SeekPathTarget(stairs.transform.position);
                    m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                        m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);
                    return true;
                }

                if (doorData == null)
                {
                    // Stairs are sought through doors once they have been found, or when the
                    // portal boss was already attempted at level 10 or more.
                    if (Singleton<SystemLevel>.Get.HasFoundStairs() || (m_data.Level >= 10f && Singleton<SystemLevel>.Get.GetBossEncounterAttempted()))
                    {
                        m_debugString = "Going to Stairs";
                        doorData = room.GetDoorToStairs(null);
                    }
                }

                if (doorData == null)
                {
                    m_debugString = "Searching for Stairs";
                    doorData = room.GetDoorToUnopenedDoor(null, ref unopened);
                }
            }

            if (doorData == null)
            {
                m_debugString = "Going to fallback door";
                // Just try what's available
                doorData = room.GetFirstDoor();
            }

            if (doorData != null)
            {
                Vector2 pos = (Vector2)room.transform.position + doorData.m_position;
                // Within 10 units (100 squared) of the door the bot pushes straight through it
                // along the door's direction. Panic is armed with a target 15 units beyond, so a
                // blocked doorway ends in a teleport.
                if ((pos - (Vector2)transform.position).sqrMagnitude < ACTION_RADIUS_PORTAL)
                {
                    m_data.BotData.AccelInputJoystick(doorData.GetDirectionVector(), ACCEL_JOYSTICK_FAST);
                    m_allowPanic = true;
                    m_panicTarget = pos + doorData.GetDirectionVector() * 15f;
                }
                else
                {
                    // From farther away it paths to a point 5 units inside the room in front of
                    // the door.
                    SeekPathTarget(pos + -doorData.GetDirectionVector() * 5f);

                    m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
                        m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Wanders to random points in the current room. It always returns true, so it is the final
    /// fallback.
    /// </summary>
    private bool UpdateIdle()
    {
        m_idleRunTimer -= Time.deltaTime;

        // A new point is chosen when the run timer expires, the hero is within 10 units of the
        // point (100 squared), or no point exists yet. The stuck timer is reset with each new
        // point.
        if (m_idleRunTimer < 0f || ((Vector2)transform.position - m_idleRunPos).sqrMagnitude < ACTION_RADIUS_IDLE ||
            m_idleRunPos == Vector2.zero)
        {
            m_idleRunTimer = IDLE_RUN_TIME.GetRandom();
            m_idleRunPos = Singleton<SystemLevel>.Get.CalcRandomPointInCurrentRoom(12f);
            m_panicTimer = 0f;
        }

        SeekPathTarget(m_idleRunPos);

        m_data.BotData.AccelInputJoystick(EvaluateDirectionCollisionDefensive(m_pathDirection, m_pathAvoidRadiusMin,
            m_pathAvoidRadiusMax, m_pathAvoidRayAngle, m_pathAvoidAngleCorrect), ACCEL_JOYSTICK_FAST);

        m_debugString = "Nothing To Do";
        return true;
    }

    /// <summary>
    /// Every 2 s, if some behaviour requested a path this frame, rebuilds the current room's
    /// pathfinder.
    /// </summary>
    IEnumerator CoroutineUpdatePathfinder()
    {
        while (true)
        {
            yield return new WaitForSeconds(2f);
            if (m_updatePathFinder && !m_pathfinderLock)
            {
                m_pathfinderLock = true;

                Room currentRoom = m_currentRoom;
                if (currentRoom)
                    currentRoom.InitPathfinder();

                m_pathfinderLock = false;
            }
        }
    }

    /// <summary>
    /// Recomputes the path about every 0.15 s. Update clears m_updatePath at its start, so this
    /// only runs for requests made during the current frame's Update.
    /// </summary>
    IEnumerator CoroutineUpdatePath()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1501f);
            UpdatePath();
        }
    }

    private void UpdatePath()
    {
        if (m_updatePath && !m_pathfinderLock)
        {
            m_pathfinderLock = true;

            Room room = m_currentRoom;
            if (room)
            {
                if (room.GetPathfinder() == null)
                {
                    room.InitPathfinder();
                }

                // FindNextPoint gives the next waypoint toward m_pathTarget. The direction is
                // normalised in place and the original length is kept as m_pathDistance.
                Vector2 point = room.GetPathfinder().FindNextPoint((Vector2)transform.position, m_pathTarget);
                m_pathDirection = point - (Vector2)transform.position;
                m_pathDistance = Utils.NormalizeMag(ref m_pathDirection);
                // A waypoint under 1 unit away gives no direction, so the hero does not jitter on
                // the spot.
                if (m_pathDistance < 1f)
                    m_pathDirection = Vector2.zero;

                if (m_updatePathPanicTarget)
                {
                    m_panicTarget = point;
                }

                if (Application.isEditor)
                {
                    Debug.DrawLine(m_pathTarget - Vector2.up, m_pathTarget + Vector2.up, Color.red, 0.25f);
                    Debug.DrawLine(m_pathTarget - Vector2.right, m_pathTarget + Vector2.right, Color.red, 0.25f);

                    Debug.DrawLine(point - Vector2.up, point + Vector2.up, Color.yellow, 0.25f);
                    Debug.DrawLine(point - Vector2.right, point + Vector2.right, Color.yellow, 0.25f);
                }
            }

            m_pathfinderLock = false;
        }
    }

    /// <summary>
    /// Flags a path request for this frame and sets panic for it. When the hero is already within 1
    /// unit of the target (1 squared), the path is updated immediately instead of waiting for the
    /// coroutine.
    /// </summary>
    private void SeekPathTarget(bool allowPanic)
    {
        m_updatePath = true;
        m_updatePathFinder = true;
        m_allowPanic = allowPanic;
        m_updatePathPanicTarget = allowPanic;

        if ((m_pathTarget - (Vector2)transform.position).sqrMagnitude < 1f)
        {
            UpdatePath();
        }
    }

    private void SeekPathTarget(Vector2 target, bool allowPanic = true)
    {
        m_pathTarget = target;
        SeekPathTarget(allowPanic);
    }

    private BotAttackData GetCurrAttackData()
    {
        if (m_attacks == null)
            return null;

        AttackData data = m_attacks.GetCurrAttackData();
        if (data == null)
            return null;
        return data.m_botData;
    }

    /// <summary>
    /// Bot tuning for the next attack in the combo, depending on whether the player is currently in
    /// an attack state. Returns null when there are no attacks or no data.
    /// </summary>
    private BotAttackData GetNextAttackData()
    {
        if (m_attacks == null)
            return null;

        AttackData data = m_attacks.GetNextAttackData(m_player.GetInAttackState());
        if (data == null)
            return null;
        return data.m_botData;
    }

    private BotAttackData GetSpecialAttackData()
    {
        if (m_attacks == null)
            return null;

        AttackData data = m_attacks.GetSpecialAttackData();
        if (data == null)
            return null;
        return data.m_botData;
    }

    /// <summary>
    /// Adjusts a desired direction in three stages. It sidesteps the first incoming projectile that
    /// threatens the hero, applies wall avoidance unless m_noAvoidanceTime is active, and steers
    /// around hostile layer 19 and 13 areas when escaping. Projectile and hazard steps run only
    /// when avoiding damage, when defensive, or during a boss encounter.
    /// </summary>
    public Vector2 EvaluateDirectionCollisionDefensive(Vector2 direction, float radiusMin, float radiusMax, float rayAngle, float correctionAngle)
    {
        bool escapeDamage = m_damageAvoidOn || !GetAggressive() || SystemLevel.GetBossEncounterActive();

        // Process incoming projectiles
        if (escapeDamage)
        {
            List<ParticleMotion> projectiles = SystemBot.GetAvoidableProjectiles();

            int count = projectiles.Count;
            for (int i = 0; i < count; i++)
            {
                ParticleMotion particle = projectiles[i];

                if (particle == null || !particle.gameObject.activeSelf)
                {
                    continue;
                }

                // Layer 19 projectiles are tested against the hero's ground position; others
                // against a point 10 units up at body height.
                bool shadow = particle.gameObject.layer == 19;

                Vector2 heroPos = transform.position;

                if (!shadow)
                    heroPos.y += 10f;

                // A projectile counts only if it moves toward the hero and the desired direction
                // moves toward it.
                Vector2 fromParticle = heroPos - (Vector2)particle.transform.position;

                // Is it even going towards the hero?
                if (Vector2.Dot(fromParticle, particle.GetVelocity()) > 0f
                    && Vector2.Dot(fromParticle, direction) < 0f)
                {
                    // If heading towards us, we need to check distance from projected path (start, start + velocity)
                    // Closest point to line segment
                    float particleDist = particle.GetVelocity().magnitude * PROJECTILE_PROJECT_TIME;

                    // Projects the hero onto the projectile's path, clamped to the distance it
                    // covers in 0.5 s. Example: velocity (20,0) from (0,0), hero offset (8,3):
                    // path length 10, closest point (8,0), miss distance 3. That is a threat if 3
                    // is under the avoid radius.
                    Vector2 closestToHero = particle.GetDirection() *
                                            Mathf.Clamp(Vector2.Dot(particle.GetDirection(), fromParticle), 0f, particleDist);
                    float avoidRadius = particle.GetBotAvoidRadius() + (shadow ? PROJECTILE_AVOID_RAD_SHADOW : PROJECTILE_AVOID_RAD_BODY);

                    if ((closestToHero - fromParticle).sqrMagnitude < avoidRadius * avoidRadius)
                    {
                        // The sidestep is the path's perpendicular on the side the hero is already
                        // on. The loop stops after the first threat.
                        Vector2 tangent = particle.GetDirection().GetTangent();
                        if (Vector2.Dot(tangent, fromParticle) > 0f)
                        {
                            direction = tangent;
                        }
                        else
                        {
                            direction = -tangent;
                        }
                        break;
                    }
                }
            }
        }

        if (m_noAvoidanceTime <= 0f)
            direction = EvaluateDirectionCollision(direction, radiusMin, radiusMax, rayAngle, correctionAngle);

        if (escapeDamage)
        {
            // Ensure it goes in direction of the avoidance but is never 'behind' the player (going back the way it came)
            direction = EvaluateDirectionCollision(direction, 4f, 20f, rayAngle, 90f, 1 << 19);
            float avoidDist = Utils.Interpolate(0f, 20f, -0.8f, 0.8f, Mathf.Abs(direction.y));
            direction = EvaluateDirectionCollision((Vector2)transform.position + new Vector2(0f, avoidDist), direction,
                15f, 25f, rayAngle, 90f, 1 << 13);
        }

        return direction;
    }

    // Dir is normalised for player
    private bool RayDamage(Vector2 start, Vector2 dir, float dist, int mask)
    {
        // Returns true on the first hit not proven to belong to this hero. Hits on layers 13 and
        // 19 are friendly only when their DamageEffect or StatusZone source is this player's data;
        // hits on any other layer in the mask count as hostile.
        RaycastHit[] hits = Physics.RaycastAll(start, dir, dist, mask);

        for (int i = 0; i < hits.Length; ++i)
        {
            bool enemy = true;
            if (hits[i].collider.gameObject.layer == 13 || hits[i].collider.gameObject.layer == 19)
            {
                // Ensure friendly is not the bot, is nullable?
                DamageEffect damageEffect = hits[i].collider.gameObject.GetComponentInParents<DamageEffect>();

                if (damageEffect)
                {
                    if (damageEffect.GetSource() != null)
                        enemy = damageEffect.GetSource().m_sourcePlayer != m_data;
                }
                else
                {
                    StatusZone statusZone = hits[i].collider.gameObject.GetComponentInParents<StatusZone>();

                    if (statusZone && statusZone.GetSource() != null)
                        enemy = statusZone.GetSource().m_sourcePlayer != m_data;
                }
            }

            if (enemy)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Sweeps a horizontal ray of RAY_SHADOW_WIDTH centred on pos, at ground level.
    /// </summary>
    private bool RayDamageShadow(Vector2 pos, Vector2 dir, float dist)
    {
        Vector2 rayStart = pos + RAY_SHADOW_STARTOFFSET;
        return RayDamage(rayStart, Vector2.right, RAY_SHADOW_WIDTH, 1 << 19 | 1 << 13);
    }

    /// <summary>
    /// Checks a vertical ray up the body height first, then a horizontal ray across the body's
    /// middle.
    /// </summary>
    private bool RayDamageBody(Vector2 pos, Vector2 dir, float dist, int mask)
    {
        bool damage = RayDamage(pos, Vector2.up, RAY_BODY_HEIGHT, 1 << 19 | 1 << 13);
        if (!damage)
        {
            Vector2 rayStart = pos + RAY_BODY_STARTOFFSET;
            damage = RayDamage(rayStart, Vector2.right, RAY_BODY_WIDTH, 1 << 19 | 1 << 13);
        }

        return damage;
    }

    #region Avoidance V2

    /// <summary>
    /// Approximates the collider as an axis-aligned rectangle in its local space and projects the
    /// point onto the nearest of the four edge lines. Collider types other than box, capsule and
    /// sphere get zero size.
    /// </summary>
    private Vector2 GetClosestPointOnCollider(Collider collider, Vector2 pos)
    {
        Vector2 sizeRadius = Vector2.zero;
        Vector2 center = Vector2.zero;

        if (collider.GetType() == typeof(BoxCollider))
        {
            BoxCollider box = (BoxCollider)collider;
            sizeRadius = (Vector2)box.size * 0.5f;
            center.Set(box.center.x, box.center.y);
        }
        else if (collider.GetType() == typeof(CapsuleCollider))
        {
            CapsuleCollider capsule = (CapsuleCollider)collider;
            // Capsule direction 0 is the X axis and 1 the Y axis. Along the axis the half extent
            // is the larger of radius and half height; the Z axis case uses the radius both ways.
            if (capsule.direction == 0)
            {
                sizeRadius.Set(Mathf.Max(capsule.radius, capsule.height * 0.5f), capsule.radius);
            }
            else if (capsule.direction == 1)
            {
                sizeRadius.Set(capsule.radius, Mathf.Max(capsule.radius, capsule.height * 0.5f));
            }
            else
            {
                sizeRadius.Set(capsule.radius, capsule.radius);
            }
            center.Set(capsule.center.x, capsule.center.y);
        }
        else if (collider.GetType() == typeof(SphereCollider))
        {
            SphereCollider sphere = (SphereCollider)collider;
            sizeRadius.Set(sphere.radius, sphere.radius);
            center.Set(sphere.center.x, sphere.center.y);
        }

        pos = (Vector2)collider.transform.InverseTransformPoint(pos);
        float dist = 0f;
        float closestDist = float.MaxValue;
        Vector2 point = Vector2.zero;

        // Example: box size (10,4) at the origin, local point (3,1). Edge distances are 8, 2, 3
        // and 1, so the top edge wins and the result is (3,2). The point is not clamped to the
        // edge's length.
        dist = Mathf.Abs(pos.x - (center.x - sizeRadius.x));
        closestDist = dist;
        point.Set(center.x - sizeRadius.x, pos.y);

        dist = Mathf.Abs(pos.x - (center.x + sizeRadius.x));
        if (dist < closestDist)
        {
            closestDist = dist;
            point.Set(center.x + sizeRadius.x, pos.y);
        }

        dist = Mathf.Abs(pos.y - (center.y - sizeRadius.y));
        if (dist < closestDist)
        {
            closestDist = dist;
            point.Set(pos.x, center.y - sizeRadius.y);
        }

        dist = Mathf.Abs(pos.y - (center.y + sizeRadius.y));
        if (dist < closestDist)
        {
            closestDist = dist;
            point.Set(pos.x, center.y + sizeRadius.y);
        }

        return (Vector2)collider.transform.TransformPoint(point);
    }

    /// <summary>
    /// Records a continuing damage contact: the hero is marked as in collision, and the closest
    /// contact so far sets the escape direction that UpdateEscapeDamage steers along.
    /// </summary>
    private void MsgOnDamageStay(GameObject obj)
    {
        // If disabled, don't message them while inactive
        if (!enabled)
            return;

        m_inDamageCollision = true;

        Collider collider = obj.collider;

        // Hitabless are fat, so account for that
        Vector2 pos = (Vector2)transform.position;
        if (obj.layer == 13)
        {
            pos += PLAYER_HITABLE_OFFSET;
        }

        // Measured from the hero's position.
        Vector3 point = GetClosestPointOnCollider(collider, transform.position);
        Vector2 dir = (Vector2)point - (Vector2)transform.position;

        float dist = Utils.NormalizeMag(ref dir);


        // Debug rays
        if (Application.isEditor)
        {
            Debug.DrawLine(point - Vector3.left * 0.2f, point + Vector3.left * 0.2f, Color.blue);
            Debug.DrawLine(point - Vector3.up * 0.2f, point + Vector3.up * 0.2f, Color.blue);
        }

        // Only a nearer contact replaces the stored one. The stored distance goes back to
        // float.MaxValue after each physics step.
        if (dist < m_escapeDamageDist)
        {
            m_escapeDamageDist = dist;

            // The edge direction is flipped when it points toward the collider's centre, so the
            // hero is pushed out of the collider rather than further in.
            if (dist > 0f)
            {
                // Make the direction to be away from the player
                if (Vector2.Dot(dir, (Vector2)collider.bounds.center - (Vector2)transform.position) > 0f)
                {
                    dir = -dir;
                }

                m_escapeDamageDirection = dir;
            }
            else
            {
                // If this dist is 0, our closest point is ourself, which means our point is useless
                // So we just use direction to collider center
                m_escapeDamageDirection = ((Vector2)collider.bounds.center - (Vector2)transform.position).normalized;
            }
        }
    }

    /// <summary>
    /// For repeating damage effects, sends MSG_REGISTERSTAYCALLBACK with this hero to the damage
    /// source object. DontRequireReceiver makes sources without a handler ignore it.
    /// </summary>
    private void OnDamaged(DamageInfo info)
    {
        // Disabled is handled in callback function

        if (!enabled || info == null || info.m_source == null || info.m_source.m_source == null)
            return;

        DamageEffect damageEffect = info.m_source.m_source.GetComponent<DamageEffect>();
        if (damageEffect != null)
        {
            // Continuous tracking of damages
            if (damageEffect.GetRepeating())
            {
                info.m_source.m_source.SendMessage(Constants.MSG_REGISTERSTAYCALLBACK, gameObject, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    /// <summary>
    /// Same registration as OnDamaged, but for entering a status zone, without checking whether the
    /// damage repeats.
    /// </summary>
    private void MsgEnterStatusZone(DamageSource source)
    {
        // Disabled is handled in callback function

        if (!enabled || source == null || source.m_source == null)
            return;

        // Continuous tracking of damages
        source.m_source.SendMessage(Constants.MSG_REGISTERSTAYCALLBACK, gameObject, SendMessageOptions.DontRequireReceiver);
    }

    #endregion
}

/*
 * Runs a trap prop that a player whose IsAlive is false can enter and steer. OnAction seats the
 * player with EnterProp, starts activation, hands bot control to the trap's own Bot and flashes a
 * tint. Each tick, UpdateState disables the trap while its room still has unspawned enemies. It
 * also aims from the occupant's move input through EvaluateAngle, moves the direction indicator,
 * queues Action on action input, and ejects the occupant through ReleasePlayer when they leave the
 * room, go off screen or press back. An Attacks instance performs the attacks and calls back
 * through the IAttacksOwner methods here. Animation events AnimAttack and AnimEffect trigger each
 * attack, while Update advances the attack timers and releases the occupant once Health reports
 * dead.
 */
using UnityEngine;
using System.Collections.Generic;


//-----------------------------------------------------------------------
// Component
//-----------------------------------------------------------------------
public class PropTrap : Prop, IAttacksOwner
{
    /// <summary>
    /// When false, input is ignored and every attack uses m_attackAngleInitial.
    /// </summary>
    [SerializeField] bool m_directional = true;
    [SerializeField] bool m_showIndicator = true;
    [Range(0.0f, 360.0f)]
    [SerializeField] float m_attackAngleInitial = 0.0f;
    /// <summary>
    /// A zero range leaves the aim unclamped.
    /// </summary>
    [SerializeField] MinMaxRange m_attackAngleRange = new MinMaxRange();

    [Range(0.0f, 180.0f)]
    [SerializeField] float m_attackAngleSnap = 0.0f;

    [SerializeField] Attacks.eAttackOrderType m_attackOrderType = Attacks.eAttackOrderType.InOrder;
    [SerializeField] float m_comboResetTime = 0.0f;

    /// <summary>
    /// Local offset returned to Attacks and also used as the base of the indicator position.
    /// </summary>
    [SerializeField] Vector2 m_attackSpawnNode = Vector2.right;

    [SerializeField] List<AttackData> m_attacks = new List<AttackData>(1);
    [SerializeField] List<DamageEffectData> m_attackDamageEffects = new List<DamageEffectData>(1);

    [SerializeField] float m_actionableIndicatorOffset = 2.0f;
    /// <summary>
    /// Entry 0 replaces the shared prefab at Start; later entries are swapped in when the next
    /// attack id matches their index.
    /// </summary>
    [SerializeField] GameObject[] m_directionIndicatorOverride;
    /// <summary>
    /// Dereferenced in Start without a check, so it must be assigned.
    /// </summary>
    [SerializeField] PropTrapData m_sharedData = null;
    [SerializeField] bool m_canAimMidCombo = true;

    /// <summary>
    /// Added to the trap position both when the player enters and when they are released.
    /// </summary>
    [SerializeField] Vector2 m_exitOffset = Vector2.zero;

    [SerializeField] bool m_allowEnterWhileDisabled = false;

    //runtime
    Attacks m_playerAttacks = new Attacks();
    AnimStateMachine m_states = null;
    /// <summary>
    /// Set by OnPlayerCanAction and cleared at the end of every UpdateState; it only drives the
    /// actionable indicator.
    /// </summary>
    bool m_actionPossible = false;
    bool m_actionerInside = false;
    Player m_actioner = null;
    PlayerData m_actionerData = null;
    Vector2 m_attackDir = new Vector2();
    /// <summary>
    /// Z-only rotation shared by GetFaceRotation and the direction indicator.
    /// </summary>
    Quaternion m_attackRot = new Quaternion();
    GameObject m_directionIndicator = null;
    GameObject m_actionableIndicator = null;
    Health m_health = null;
    bool m_actionDisabled = false;
    int m_currDirectionIndicatorId = 0;
    /// <summary>
    /// Stays -1 until Start looks up the Disabled state id.
    /// </summary>
    int m_stateIdDisabled = -1;
    /// <summary>
    /// Counts up while the trap is empty and stays at zero while occupied.
    /// </summary>
    float m_timeSinceTrapExit = 0.0f;
    float m_timeSinceAttack = 0.0f;
    ValueModifierStack m_damageModifierStackOverride = null;
    ColorTinter m_tintComponent = null;
    List<ColorTinter> m_extraTintComponents = null;

    //-----------------------------------------------------------------------
    // Summary
    //-----------------------------------------------------------------------
    public float GetTimeSinceTrapExit()
    {
        return m_timeSinceTrapExit;
    }
    public float GetTimeSinceAttack()
    {
        return m_timeSinceAttack;
    }

    /// <summary>
    /// Also ejects any current occupant; DisableActionLeavePlayer keeps them inside.
    /// </summary>
    public void DisableAction()
    {
        m_actionDisabled = true;
        ReleasePlayer();
    }

    public void DisableActionLeavePlayer()
    {
        m_actionDisabled = true;
    }

    public void EnableAction()
    {
        m_actionDisabled = false;
    }

    public void SetDamageModifierStackOverride(ValueModifierStack modifierStack)
    {
        m_damageModifierStackOverride = modifierStack;
    }

    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        if (altButton) { return false; }

        // Only a player whose IsAlive is false may enter.
        if (actioner.IsAlive) { return false; }

        if (m_actionDisabled && !m_allowEnterWhileDisabled) { return false; }

        // One occupant at a time.
        if (m_actionerInside) { return false; }

        if (m_health && m_health.IsDead()) { return false; }

        if (!IsCurrentRoom()) { return false; }

        // Null-checked because this can be asked before Start has run.
        if (m_states != null && m_states.GetState() == m_stateIdDisabled) { return false; }

        return true;
    }

    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if (GetCanAction(actioner, altButton))
        {
            m_actionPossible = true;            
            return true;
        }

        return false;
    }
    public override bool OnAction(Player actioner, bool altButton)
    {
        if (OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            m_actioner = actioner;
            m_actioner.EnterProp( (Vector2)transform.position + m_exitOffset);
            m_actionerInside = true;
            m_actionerData = m_actioner.GetPlayerData();

            // When action is disabled, the player still enters (if allowed) but the machine is not
            // activated.
            if (!m_actionDisabled)
            {
                if ((m_states.GetStateName() == "Inactive") ||
                    (m_states.GetStateName() == "Deactivate"))
                {
                    m_states.SetState("Activate");
                }
            }

            // For a bot occupant, the trap's own Bot takes its player data and the occupant's Bot
            // is switched off; ReleasePlayer reverses both.
            if (((m_actioner != null) && (m_actioner.GetPlayerData()) != null) && m_actioner.GetPlayerData().IsBot)
            {
                //disable propbot since we are using player as input, unless actioner is bot
                Bot bot = GetComponent<Bot>();
                if (bot != null)
                {
                    bot.enabled = true;
                    bot.SetPlayerData(m_actioner.GetPlayerData());
                }

                bot = m_actioner.GetComponent<Bot>();
                if (bot != null)
                {
                    bot.enabled = false;
                }
            }

            // Looked up once, or added when missing, then cached for later entries.
            if (m_tintComponent == null)
            {
                m_tintComponent = GetComponent<ColorTinter>();
            }
            if (m_tintComponent == null)
            {
                m_tintComponent = gameObject.AddComponent<ColorTinter>();
            }
            if (m_tintComponent != null)
            {
                ColorTinter.FlashTintData flashData = new ColorTinter.FlashTintData();
                // Flashes in the occupant's special shadow colour at 0.8 alpha for 0.3 seconds at
                // a 0.15 rate, on this tinter and every extra one.
                flashData.m_colour = actioner.GetPlayerData().Setup.m_colorSpecialShadowEffect.WithAlpha(0.8f);
                flashData.m_duration = 0.3f;
                flashData.m_rate = 0.15f;
                m_tintComponent.StartFlash(flashData);

                if (m_extraTintComponents != null)
                {
                    for (int i = 0; i < m_extraTintComponents.Count; ++i)
                    {
                        m_extraTintComponents[i].StartFlash(flashData);
                    }
                }
            }

            return true;
        }
        return false;
    }

    public bool GetInhabited()
    {
        return m_actionerInside;
    }

    /// <summary>
    /// Adds the time left in the Action state to the attack cooldown; for example, 0.5 remaining
    /// cooldown plus 0.3 of Action gives 0.8.
    /// </summary>
    public float GetCooldown()
    {
        float cooldown = m_playerAttacks.GetCooldownTimeRemaining();
        if (m_states != null && m_states.GetStateName() == "Action")
        {
            cooldown += m_states.GetStateTimeRemaining();
        }
        return cooldown;
    }

    public void AddColorTintElement(ColorTinter tinter)
    {
        if (m_extraTintComponents == null)
        {
            m_extraTintComponents = new List<ColorTinter>();
        }

        m_extraTintComponents.Add(tinter);
    }

    //-----------------------------------------------------------------------
    // Attack Interface
    //-----------------------------------------------------------------------
    public Vector2 GetAttackSpawnNode(int forEffectId)
    {
        return m_attackSpawnNode;
    }
    public Quaternion GetFaceRotation(int forEffectId)
    {
        return m_attackRot;
    }
    public bool GetFlipped(int forEffectId)
    {
        return false;
    }
    public GameObject GetAttackSpawner(int forEffectId)
    {
        return gameObject;
    }
    public PlayerData GetAttackSpawnerPlayer()
    {
        return m_actionerData;
    }
    /// <summary>
    /// Precedence is the explicit override, then the occupant's TrapDamage modifier, then null.
    /// </summary>
    public ValueModifierStack GetDamageModifierStack(bool isSpecial)
    {
        if (m_damageModifierStackOverride != null)
        {
            return m_damageModifierStackOverride;
        }

        if (m_actioner != null && m_actioner.GetPlayerData() != null)
        {
            return m_actioner.GetPlayerData().GameData.GetModifier(PlayerModifier.eType.TrapDamage);
        }

        return null;
    }
    public ValueModifierStack GetCooldownModifierStack(bool isSpecial)
    {
        return null;
    }
    public ValueModifierStack GetAttackSpeedModifierStack(bool isSpecial)
    {
        return null;
    }
    public bool GetSpawnCooldownEffect()
    {
        return false;
    }
    /// <summary>
    /// Clamps to the configured range, then snaps relative to the initial angle. With an initial
    /// angle of 10 and a snap of 45, an angle of 60 is snapped as 50 and then shifted back by 10,
    /// so the steps line up with the initial angle rather than with zero.
    /// </summary>
    public float EvaluateAngle(float angle)
    {
        float evaluatedAngle = angle;

        if (!m_directional)
        {
            evaluatedAngle = m_attackAngleInitial;
        }
        else
        {
            if (!m_attackAngleRange.IsZero())
            {
                evaluatedAngle = Utils.ClampAngle(evaluatedAngle, m_attackAngleRange.Min, m_attackAngleRange.Max);
            }

            if (m_attackAngleSnap != 0.0f)
            {
                evaluatedAngle -= m_attackAngleInitial;
                evaluatedAngle = Utils.Snap(evaluatedAngle, m_attackAngleSnap);
                evaluatedAngle += m_attackAngleInitial;
            }
        }

        return evaluatedAngle;
    }
    public Attacks GetAttackComponent()
    {
        return m_playerAttacks;
    }

    //-----------------------------------------------------------------------
    // Internal
    //-----------------------------------------------------------------------
    void Start()
    {
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState(UpdateState);
        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateOnExitState(OnExitState);



        // Attack speed is fixed at 1 and special attack id -1; the serialized lists are passed as
        // references, not copies.
        Attacks.PlayerAttacksData attackData = new Attacks.PlayerAttacksData();

        attackData.m_attackOrderType = m_attackOrderType;
        attackData.m_specialAttackId = -1;
        attackData.m_attackSpeed = 1.0f;
        attackData.m_comboResetTime = m_comboResetTime;
        attackData.m_attacks = m_attacks;
        attackData.m_attackDamageEffects = m_attackDamageEffects;
        m_playerAttacks.Initialise(this, attackData);



        // The starting aim, kept until steering input changes it.
        m_attackRot.eulerAngles = new Vector3(0, 0, m_attackAngleInitial);

        if (m_showIndicator == true)
        {
            GameObject indicatorPrefab = m_sharedData.m_directionIndicator;
            // m_currDirectionIndicatorId starts at 0 to match this choice of entry 0.
            if (m_directionIndicatorOverride.Length > 0)
            {
                indicatorPrefab = m_directionIndicatorOverride[0];
            }
            if (indicatorPrefab != null)
            {
                m_directionIndicator = indicatorPrefab.Spawn(GetIndicatorPosition(), Quaternion.identity);
                m_directionIndicator.transform.parent = transform;
                m_directionIndicator.SetActive(false);
            }
        }


        // Placed m_actionableIndicatorOffset units above the trap, with z set to zero by the
        // Vector2 cast.
        if (m_sharedData.m_actionableIndicator != null)
        {
            m_actionableIndicator = m_sharedData.m_actionableIndicator.Spawn();
            m_actionableIndicator.transform.parent = transform;
            m_actionableIndicator.transform.position = (Vector2)(transform.position + Vector3.up * m_actionableIndicatorOffset);
            m_actionableIndicator.SetActive(false);
        }

        m_health = GetComponent<Health>();
        m_stateIdDisabled = m_states.GetStateId("Disabled");
    }

    void Update()
    {
        m_playerAttacks.Update();

        // Unity's null comparison also catches a destroyed occupant, which clears the inside flag
        // without calling ExitProp.
        if (m_actionerInside && (m_actioner == null))
        {
            m_actionerInside = false;
        }

        // A dead trap releases its occupant.
        if (m_actionerInside && m_health && m_health.IsDead())
        {
            ReleasePlayer();
        }

        if (!m_actionerInside)
        {
            m_timeSinceTrapExit += Time.deltaTime;
        }
        else
        {
            m_timeSinceTrapExit = 0.0f;
        }

        m_timeSinceAttack += Time.deltaTime;
    }

    /// <summary>
    /// Skipped during shutdown; otherwise a disabled trap releases its occupant.
    /// </summary>
    void OnDisable()
    {
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }

        if (m_actionerInside)
        {
            ReleasePlayer();
        }
    }

    void UpdateIndicatorPosition()
    {
        m_directionIndicator.transform.localRotation = m_attackRot;
        m_directionIndicator.transform.position = GetIndicatorPosition();
    }

    /// <summary>
    /// Starts at the spawn node, moves along the aim by the shared offset, scales by localScale and
    /// adds the trap position, then forces the shared depth. For example, node (1,0), aim 90 and
    /// offset 10 give (1,10) before scaling.
    /// </summary>
    Vector3 GetIndicatorPosition()
    {
        Vector3 pos = (Vector3)m_attackSpawnNode + m_attackRot * Vector3.right * m_sharedData.m_directionIndicatorOffset;
        pos.Scale(transform.localScale);
        pos += transform.position;
        pos.z = m_sharedData.m_directionIndicatorDepth;
        return pos;
    }

    /// <summary>
    /// Clears only the inside flag; m_actioner and m_actionerData are kept, so the owner callbacks
    /// still see the last occupant.
    /// </summary>
    void ReleasePlayer()
    {
        m_actionerInside = false;

        if (m_actioner)
        {
            m_actioner.ExitProp((Vector2)transform.position + m_exitOffset);            
            if ((m_actioner.GetPlayerData() != null) && m_actioner.GetPlayerData().IsBot)
            {
                //disable propbot since we are using player as input, unless actioner is bot
                Bot bot = GetComponent<Bot>();
                if (bot != null)
                {
                    bot.enabled = false;
                }
                bot = m_actioner.GetComponent<Bot>();
                if (bot != null)                {
                    bot.enabled = true;
                }
            }            
        }
    }

    void UpdateState(int stateId, string stateName)
    {
        // True only while a live occupant object with player data is inside.
        bool canAttack = m_actioner && (m_actionerData != null) && m_actionerInside;
        bool canStartAttack = false;

        // Unspawned enemies force Disabled; once none remain, Disabled falls back to Inactive.
        if (GetRoom() != null && GetRoom().GetNumUnspawnedEnemies() > 0)
        {
            if (stateId != m_stateIdDisabled)
            {
                m_states.QueueState(m_stateIdDisabled);
            }
        }
        else
        {
            if (stateId == m_stateIdDisabled)
            {
                m_states.QueueState("Inactive");
            }
        }

        // Attacks may start in Active, or after 0.2 seconds in Activate; an empty trap in either
        // state is sent to Deactivate.
        if ((stateName == "Active") ||
            (stateName == "Activate" && m_states.GetStateTime() > 0.2f))
        {
            canStartAttack = true;
            if (!canAttack)
            {
                m_states.QueueState("Deactivate");
            }
        }
        else
        {            
            // Outside the attack-ready states, the direction indicator is hidden.
            if (m_showIndicator && m_directionIndicator != null)
            {
                m_directionIndicator.SetActive(false);
            }
        }


        // Also requires the Attacks cooldown to allow a new attack.
        canStartAttack &= m_playerAttacks.CanAttack(false);
        canStartAttack &= canAttack;

        if (canStartAttack)
        {
            if (m_directional)
            {
                // With m_canAimMidCombo false, the aim is frozen while a combo is running.
                if (m_canAimMidCombo || !m_playerAttacks.IsComboing())
                {
                    Vector2 aimDir = m_actionerData.GetInputMove();
                    Vector2 unitAimDir = aimDir;
                    float magnitude = Utils.NormalizeMag(ref unitAimDir);
                    // Input longer than 1 is clamped to unit length.
                    if (magnitude > 1)
                    {
                        aimDir = unitAimDir;
                        magnitude = 1;
                    }

                    // Input of 0.1 or less counts as none and keeps the previous aim.
                    if (magnitude > 0.1f)
                    {
                        m_attackDir = unitAimDir;
                        m_attackRot = Utils.GetDirectionRotation(m_attackDir);
                    }

                    // Runs every tick, so clamping and snapping also apply to the kept aim.
                    float evaluatedAngle = EvaluateAngle(m_attackRot.eulerAngles.z);
                    m_attackRot.eulerAngles = new Vector3(0, 0, evaluatedAngle);
                }
            }

            if (m_showIndicator && m_directionIndicator != null)
            {
                int attackId = m_playerAttacks.GetNextAttackId(true);
                // Swaps the indicator prefab when the next attack id changes and has an override
                // entry; ids without one keep the current indicator.
                if (m_currDirectionIndicatorId != attackId && attackId >= 0 && attackId < m_directionIndicatorOverride.Length)
                {
                    m_currDirectionIndicatorId = attackId;
                    m_directionIndicator.Despawn();
                    m_directionIndicator = m_directionIndicatorOverride[attackId].Spawn(GetIndicatorPosition(), Quaternion.identity);
                    m_directionIndicator.transform.parent = transform;
                }
                m_directionIndicator.SetActive(true);
                UpdateIndicatorPosition();
            }

            if (m_actionerData.GetInputDownAction())
            {
                m_states.QueueState("Action");
            }


        }

        if (m_actionerInside && m_actionerData != null)
        {
            // Any one of these conditions ejects the occupant: leaving the current room, the trap
            // going off screen, or back input.
            if (!IsCurrentRoom())
            {
                //if room locks and player is in trap, it needs to eject the player
                //room can lock due to some wavespawner reset logic or boss room lock closing
                ReleasePlayer();
            }
            else if (!SystemLevel.GetCamera().GetOnScreen(transform.position, -10.0f))
            {
                ReleasePlayer();
            }
            else if (m_actionerData.GetInputUpBack())
            {
                ReleasePlayer();
            }
        }

        // Toggles the indicator only when its active state needs to change.
        if (m_actionableIndicator != null && m_actionPossible && !m_actionableIndicator.activeSelf)
        {
            m_actionableIndicator.SetActive(true);
        }
        else if (m_actionableIndicator != null && !m_actionPossible && m_actionableIndicator.activeSelf)
        {
            m_actionableIndicator.SetActive(false);
        }
        m_actionPossible = false;

    }

    void OnEnterState(int oldStateId, string oldStateName)
    {
        if (m_states.GetStateName() == "Action")
        {
            m_timeSinceAttack = 0.0f;

            // Tells Attacks whether the previous state was also Action.
            m_playerAttacks.OnEnterAttackState((oldStateName == "Action"),null);
        }
    }

    void OnExitState(int newStateId, string newStateName)
    {
        if (m_states.GetStateName() == "Action")
        {
            m_playerAttacks.OnExitAttackState();
        }
    }


    /// <summary>
    /// Turns off rigidbody collision detection and disables the colliders that
    /// GetComponentsInChildren returns, which are only active ones by default.
    /// </summary>
    void AnimCollideOff()
    {
        if (rigidbody != null)
        {
            rigidbody.detectCollisions = false;
        }
        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider c in colliders)
        {
            c.enabled = false;
        }
    }



    void AnimCollideOn()
    {
        if (rigidbody != null)
        {
            rigidbody.detectCollisions = true;
        }

        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider c in colliders)
        {
            c.enabled = true;
        }
    }

    /// <summary>
    /// AnimAttack and AnimEffect both start the attack for the given effect id.
    /// </summary>
    void AnimAttack(int effectId)
    {
        m_playerAttacks.StartAttack(effectId);
    }

    void AnimEffect(int effectId)
    {
        m_playerAttacks.StartAttack(effectId);
    }
}

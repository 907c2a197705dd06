/*
 * Drives a monster bot by writing joystick and button input into m_data.BotData rather than moving
 * it directly. Each Update it retargets the hero and toggles between aggressive and defensive
 * phases on random timers. While aggressive it tries a special attack, then a normal one, through
 * TryAttack. If neither steers the bot, it keeps steering through an attack in progress, retreats
 * from a close target, or wanders. TryAttack sets m_retreating, and the end of Update turns that
 * into m_retreatTime, which later decides whether a too-close target is attacked anyway.
 */
using UnityEngine;
using System;

public class BotMonster : Bot
{
    [HideInInspector]
    public string m_debugString;

    [SerializeField]
    private Boolean m_moveToUseSpecial = true;

    /// <summary>
    /// Static, so one press interval is shared by every BotMonster, and each randomisation after a
    /// press affects all of them.
    /// </summary>
    private static readonly MinMaxRange m_buttonPressTimer = new MinMaxRange(0.125f, 0.3f);
    private static readonly float m_targetAttackRangeTemp = 40f;
    private static readonly float RETREAT_TIME_MAX = 1f;
    private static readonly MinMaxRange IDLE_DIRECTION_UPDATE_TIME = new MinMaxRange(1f, 3f);
    /// <summary>
    /// Cosine of 30 degrees, about 0.866; for unit vectors a dot product above it means the
    /// joystick points within 30 degrees of the target direction.
    /// </summary>
    private static readonly float TRYATTACK_JOYSTICK_TOLERANCE_ANGLE = Mathf.Cos(Mathf.Deg2Rad * 30f);
    private static readonly int LAYER_DAMAGABLE = 1 << 14 | 1 << 25;

    [SerializeField]
    private MinMaxRange m_agressiveTime = new MinMaxRange(2f, 3f);
    [SerializeField]
    private MinMaxRange m_defensiveTime = new MinMaxRange(0.5f, 1.5f);

    /// <summary>
    /// Minimum and maximum distances passed to EvaluateDirectionCollision whenever the bot retreats
    /// or wanders.
    /// </summary>
    private float m_retreatWallAvoidDistMin = 5f;
    private float m_retreatWallAvoidDistMax = 30f;

    private float m_agressionTimer;
    private Boolean m_aggressive = true;

    private Boolean m_retreating;
    private float m_retreatTime;

    private Vector2 m_idleDirection = Vector2.zero;
    private float m_idleDirectionUpdateTimer;
    private float m_idleAngle;

    private float m_attackDelayTimer;
    private float m_specialWaitTime;

    public BotMonster()
    {
    }

    /// <summary>
    /// This and the range getters below return 0 when there is no next or special attack data.
    /// </summary>
    public float GetAttackRadiusInner()
    {
        if (GetNextAttackData() != null)
            return GetNextAttackData().m_rangeInner;

        return 0;
    }

    public float GetAttackRadiusOuter()
    {
        if (GetNextAttackData() != null)
            return GetNextAttackData().m_rangeOuter;

        return 0;
    }

    public float GetAttackRadiusRetreat()
    {
        if (GetNextAttackData() != null)
            return GetNextAttackData().m_rangeRetreat;

        return 0;
    }

    public float GetSpecialAttackRadiusInner()
    {
        if (GetSpecialAttackData() != null)
            return GetSpecialAttackData().m_rangeInner;

        return 0;
    }

    public float GetSpecialAttackRadiusOuter()
    {
        if (GetSpecialAttackData() != null)
            return GetSpecialAttackData().m_rangeOuter;

        return 0;
    }

    public float GetSpecialAttackRadiusRetreat()
    {
        if (GetSpecialAttackData() != null)
            return GetSpecialAttackData().m_rangeRetreat;

        return 0;
    }

    void Start()
    {
        base.Start();

        // m_aggressive starts true, so the first aggressive phase lasts a random time between 0
        // and the defensive maximum, spreading out when monsters first switch phase.
        m_agressionTimer = UnityEngine.Random.value * m_defensiveTime.Max;
    }

    protected override bool GetAggressive()
    {
        // Even in an aggressive phase, a run-away status makes the bot behave defensively.
        return m_aggressive && !GetStatusShouldRunAway();
    }

    /// <summary>
    /// Returns true when this attack is steering the bot, so Update skips its other movement. The
    /// target must lie inside the outer range. The bot then checks the line to it for an unfriendly
    /// DamageNullifier that can block this bot. If one is found, the bot turns defensive for 0.5
    /// seconds and treats the target as out of range.
    /// </summary>
    private bool TryAttack(BotAttackData attackData, eInput attackButton, bool moveToUse)
    {
        Boolean moveToTarget = false;
        Boolean targetInRange = (GetTargetDist() < attackData.m_rangeOuter);

        if ((GetTarget() != null) && targetInRange == true)
        {
            // Casts from the attack position towards the target, only as far as the target,
            // against the damagable layer mask.
            RaycastHit[] hits = Physics.RaycastAll(GetAttackPos(), GetTargetDir(), GetTargetDist(), LAYER_DAMAGABLE);
            foreach (RaycastHit rHit in hits)
            {
                DamageNullifier damageNullifier = rHit.collider.transform.root.GetComponent<DamageNullifier>();
                if ((damageNullifier != null) && (damageNullifier.CanNullify(m_data) == true) && (damageNullifier.GetSource() != null) && (damageNullifier.GetSource().IsFriendly(this.gameObject) == false))
                {
                    m_aggressive = false;
                    m_agressionTimer = 0.5f;
                    targetInRange = false;
                    break;
                }
            }
        }

        if (targetInRange)
        {
            Boolean target_LessThanRetreatDist = GetTargetDist() <= attackData.m_rangeRetreat;
            // Being inside the retreat distance marks the bot as retreating for this frame. It
            // still attacks once m_retreatTime exceeds 1 second: with a retreat range of 10 and a
            // target at 8, it backs off until that time builds up.
            if (target_LessThanRetreatDist)
                m_retreating = true;

            if (target_LessThanRetreatDist == false || m_retreatTime > RETREAT_TIME_MAX)
            {
                moveToTarget = true;

                // The button is pressed only once the joystick is already aligned; otherwise the
                // joystick is snapped to the target direction and the press waits for a later
                // frame.
                if (Vector2.Dot(m_data.BotData.GetInputJoystick(), GetTargetDirError()) > TRYATTACK_JOYSTICK_TOLERANCE_ANGLE)
                {
                    m_data.BotData.SetInputJoystick(GetTargetDirError());
                    if (m_data.BotData.PressInputWithFrequency(attackButton, m_buttonPressTimer))
                    {
                        m_debugString = "Attack Ready: StartedAttack";
                        m_buttonPressTimer.Randomise();

                        // Only the normal attack sets a follow-up delay, e.g. a multiplier of 1.5
                        // times a cooldown of 2 seconds gives 3 seconds.
                        if (attackButton == eInput.Action)
                            m_attackDelayTimer = SystemBot.DataPVP.m_attackDelayMult.GetRandom() * m_attacks.GetCooldownTime();
                    }
                    else
                        m_debugString = "Attack Ready: PressingButton";
                }
                else
                    m_data.BotData.SetInputJoystick(GetTargetDirError());
            }
            else if (moveToUse)
            {
                m_debugString = "Attack Ready: Retreat";

                moveToTarget = true;
                // Backs away along the reversed target direction, adjusted by
                // EvaluateDirectionCollision with the wall distances and the 30 and 120 arguments.
                m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(-GetTargetDirError(), m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f));
            }
        }
        else
        {
            // Out of range, the bot advances along the last-seen direction only if it may move for
            // this attack and has a path; otherwise it returns false and Update decides the
            // movement.
            if (moveToUse && HasPathToTarget())
            {
                m_debugString = "Attack Ready: Advancing";
                m_data.BotData.SetInputJoystick(GetTargetLastSeenDir());
                moveToTarget = true;
            }
            else
            {
            }
        }

        return moveToTarget;
    }

    void Update()
    {
        base.Update();
        if (!enabled) return;

        // The target is reset to the hero whenever they differ, so the monster always chases the
        // current hero.
        if (SystemLevel.GetHeroPlayerData() != null && (GetTarget() != SystemLevel.GetHeroPlayerData().GameObject))
        {
            SetTarget(SystemLevel.GetHeroPlayerData().GameObject);
        }

        if (SystemLevel.GetHeroPlayerData() == null || !SystemLevel.GetHeroPlayerData().IsActive)
            return;

        m_agressionTimer -= Time.deltaTime;

        if (m_agressionTimer <= 0f)
        {
            // Each time the timer runs out, the phase flips and a new length is drawn, e.g. an
            // aggressive range of 2 to 3 seconds with a multiplier of 1 gives 2 to 3 seconds.
            m_aggressive = !m_aggressive;
            m_agressionTimer = (m_aggressive ? (m_agressiveTime.GetRandom() * SystemBot.DataPVP.m_monsterAgressiveTimeMult) : (m_defensiveTime.GetRandom() * SystemBot.DataPVP.m_monsterDefensiveTimeMult));
        }

        // Counted down every frame but reset only in the retreat and idle branches, when a new
        // wander direction is picked.
        m_idleDirectionUpdateTimer -= Time.deltaTime;

        BotAttackData attackData = GetNextAttackData();
        if (attackData == null)
            return;

        // The attack delay only runs down while the bot is not attacking and the cooldown has gone
        // below zero.
        if (!m_attacks.GetAttacking() && m_attacks.GetCooldownTimeRemaining() < 0)
            m_attackDelayTimer -= Time.deltaTime;

        Boolean attacking = false;

        //	Attacking
        if (GetAggressive())
        {
            // A special fires once the charge timer passes the charge time plus a random wait.
            // When the special isn't ready, a wait is drawn if none is pending, e.g. charge time 4
            // and multiplier 0.5 mean firing after the timer passes 6. The wait is cleared when
            // the attempt starts.
            if (m_player.GetSpecialReady() && m_attacks.HasSpecialAttack() && m_player.GetSpecialChargeTimer() > m_player.GetSpecialChargeTime() + m_specialWaitTime)
            {
                if (m_player.GetSpecialChargeTimer() > m_player.GetSpecialChargeTime() + m_specialWaitTime)
                {
                    m_specialWaitTime = 0.0f;
                    attacking = TryAttack(GetSpecialAttackData(), eInput.Alt, m_moveToUseSpecial);
                    if (attacking)
                        attackData = GetSpecialAttackData();
                }
            }
            else if (m_specialWaitTime <= 0.0f)
                m_specialWaitTime = SystemBot.DataPVP.m_specialDelayMult.GetRandom() * m_player.GetSpecialChargeTime();


            // The normal attack is tried only if the special did not claim this frame, and it
            // always lets the bot move into range.
            if (!attacking && m_attackDelayTimer <= 0f && m_attacks.GetCooldownTimeRemaining() <= 0)
                attacking = TryAttack(attackData, eInput.Action, true);
        }

        Boolean trying = attacking;

        if (trying)
        { }
        else if (m_attacks.GetAttacking())
        {
            BotAttackData currAttackData = GetCurrAttackData();
            // Returning here also skips the retreat-time bookkeeping and debug line at the end of
            // Update.
            if (currAttackData == null)
                return;

            if (currAttackData.m_retreatWhileAttacking)
                m_data.BotData.SetInputJoystick(EvaluateDirectionCollision(-GetTargetDirError(), m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f));
            else if (GetTargetDist() > currAttackData.m_rangeInner)
            {
                m_debugString = "Attacking: Move";
                m_data.BotData.SetInputJoystick(GetTargetDirError());
            }
            else
            {
                m_debugString = "Attacking: Still";
                m_data.BotData.SetInputJoystick(GetTargetDirError() * 0.2f);
            }
        }

        else
        {
            // The bot retreats when the target is within 40 units, the inner range or the retreat
            // range, but only inside the global maximum retreat range.
            if ((GetTargetDist() < m_targetAttackRangeTemp ||
                GetTargetDist() < attackData.m_rangeInner ||
                GetTargetDist() < attackData.m_rangeRetreat) &&
                GetTargetDist() < SystemBot.DataPVP.m_rangeRetreatMax
            )
            {
                m_debugString = "Retreat";

                if (m_idleDirectionUpdateTimer <= 0f)
                {
                    m_idleDirectionUpdateTimer = SystemBot.DataPVP.m_retreatTargetUpdateTime.GetRandom();
                    //	Run Away/Strafe
                    m_idleAngle = 180f + GetTargetAngleError() + UnityEngine.Random.Range(-SystemBot.DataPVP.m_retreatRunAngleRange, SystemBot.DataPVP.m_retreatRunAngleRange);
                    // The angle is 180 degrees from the target plus a random spread, turned into a
                    // direction by rotating the x axis.
                    m_idleDirection = Quaternion.Euler(0f, 0f, m_idleAngle) * Vector2.right;
                }

                // The joystick is eased towards the new direction at rate 20 instead of being set
                // at once.
                m_data.BotData.AccelInputJoystick(EvaluateDirectionCollision(m_idleDirection, m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f), 20f);

            }
            else
            {
                m_debugString = "Idle";

                if (m_idleDirectionUpdateTimer <= 0f)
                {
                    m_idleDirectionUpdateTimer = SystemBot.DataPVP.m_idleTargetUpdateTime.GetRandom();
                    //	Strafe away
                    m_idleAngle = ((UnityEngine.Random.value > 0.5f) ? -90f : 90f) + UnityEngine.Random.Range(-SystemBot.DataPVP.m_idleRunAngleRange, SystemBot.DataPVP.m_idleRunAngleRange);
                    // The bot strafes 90 degrees left or right plus a spread; if room collision
                    // lies within 40 units along the previous idle direction, the angle is turned
                    // a further 180 degrees.
                    if (Physics.Raycast((Vector2)this.transform.position, m_idleDirection, 40f, ROOM_COLLISION_MASK))
                        m_idleAngle += 180f;
                    m_idleDirection = Quaternion.Euler(0f, 0f, m_idleAngle) * Vector2.right;
                }

                //	Idle Wander
                m_data.BotData.AccelInputJoystick(0.9f * EvaluateDirectionCollision(m_idleDirection, m_retreatWallAvoidDistMin, m_retreatWallAvoidDistMax, 30f, 120f), 10f);
            }

        }


        // Retreat time grows while TryAttack reported retreating and shrinks in aggressive phases
        // otherwise, clamped to 0 to 3 seconds.
        if (m_retreating)
            m_retreatTime += Time.deltaTime;
        else if (m_aggressive)
            m_retreatTime -= Time.deltaTime;

        m_retreatTime = Mathf.Clamp(m_retreatTime, 0f, RETREAT_TIME_MAX * 3f);
        // Cleared every frame, so only a TryAttack call in the next frame can mark the bot as
        // retreating again.
        m_retreating = false;

        Debug.DrawLine(this.transform.position, (Vector3)((Vector2)this.transform.position + m_data.BotData.GetInputJoystick() * 5f), Color.cyan);
    }

    /// <summary>
    /// These three helpers return null when there is no attack component or no matching AttackData,
    /// and otherwise return its bot data.
    /// </summary>
    private BotAttackData GetCurrAttackData()
    {
        if (m_attacks == null)
            return null;

        AttackData attackData = m_attacks.GetCurrAttackData();
        if (attackData == null)
            return null;

        return attackData.m_botData;
    }

    private BotAttackData GetNextAttackData()
    {
        if (m_attacks == null)
            return null;

        // The player's attack state is passed on, so the next attack chosen can depend on whether
        // the player is already attacking.
        AttackData attackData = m_attacks.GetNextAttackData(m_player.GetInAttackState());
        if (attackData == null)
            return null;

        return attackData.m_botData;
    }

    private BotAttackData GetSpecialAttackData()
    {
        if (m_attacks == null)
            return null;

        AttackData attackData = m_attacks.GetSpecialAttackData();
        if (attackData == null)
            return null;

        return attackData.m_botData;
    }


    [Serializable]
    public class Attack
    {
        public float    m_rangeRetreat;
        public float    m_rangeInner;
        public float    m_rangeOuter;
        public Boolean  m_retreatWhileAttacking;
    }
}

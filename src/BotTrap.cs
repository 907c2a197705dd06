/*
 * Controls a bot sitting in a PropTrap: it aims the joystick at the hero and presses Action when
 * the hero is within the trap's distance and angle limits and a random delay has passed. It
 * presses Alt to leave when, after an attack, the trap is cooling down, or when the hero has been
 * out of reach for a while. Even then, it leaves only if another trap in the room is ready to be
 * entered. The bot disables itself once its trap is no longer inhabited.
 */
using UnityEngine;
using System;

public class BotTrap : Bot
{
    private PropTrap m_trap;
    private float m_heroOutOfRangeTime;

    [SerializeField]
    private float m_rangeEnter = 1000.0f;
    [SerializeField]
    private float m_rangeAttack = 1000.0f;
    [SerializeField]
    private float m_rangeAttackAngle = 1000.0f;
    [SerializeField]
    private float m_rangeAttackTangent = 1000.0f;

    /// <summary>
    /// These ranges are static, so every BotTrap shares them, and the randomisation in
    /// ShouldExitTrap changes them for all traps.
    /// </summary>
    private static MinMaxRange m_exitTrapAfterAttackWait = new MinMaxRange(0.4f, 0.7f);
    private static MinMaxRange m_exitTrapWhenCooldown = new MinMaxRange(0.7f);
    private static MinMaxRange m_exitTrapWhenHeroOutOfRange = new MinMaxRange(1.0f, 2.0f);
    private static float m_exitTrapAfterAttackChance = 0.75f;
    /// <summary>
    /// Redrawn after each attack press, true with 75 percent chance, so some attacks are not
    /// followed by leaving the trap.
    /// </summary>
    private Boolean m_exitTrapAfterAttack = true;
    private static MinMaxRange m_buttonPressTimer = new MinMaxRange(0.125f, 0.5f);

    private BotTrap[] m_otherTraps;
    private float m_attackDelayTimer;

    public float GetBotRangeEnter()
    {
        return m_rangeEnter;
    }

    public PropTrap GetTrap()
    {
        if (m_trap == null)
            m_trap = gameObject.GetComponent<PropTrap>();

        return m_trap;
    }

    public override void SetPlayerData(PlayerData data)
    {
        base.SetPlayerData(data);

        SetTarget(SystemLevel.GetHeroPlayerData().GameObject);
        // Gathers every BotTrap under the current room, inactive ones included. The list also
        // contains this bot, which ShouldExitTrap skips.
        m_otherTraps = SystemLevel.GetCurrentRoom().transform.GetComponentsInChildren<BotTrap>(true);
    }

    void Start()
    {
        base.Start();

        m_trap = gameObject.GetComponent<PropTrap>();
        m_exitTrapAfterAttack = true;
    }

    void Update()
    {
        base.Update();
        if (!enabled) return;

        if (m_trap != null && !m_trap.GetInhabited())
        {
            // Once disabled here, Update stops running for this bot.
            enabled = false;
            return;
        }

        if (SystemLevel.GetHeroPlayerData() != null && (GetTarget() != SystemLevel.GetHeroPlayerData().GameObject))
        {
            SetTarget(SystemLevel.GetHeroPlayerData().GameObject);
        }

        // Turns the joystick towards the hero at rate 8 every frame, whether or not it attacks.
        m_data.BotData.AccelInputJoystick(GetTargetDirError(), 8f);

        Boolean heroIsInRange = CanTrapHitHero();
        // The delay only runs down while the trap's attack component reports it can attack.
        if (m_trap.GetAttackComponent().CanAttack(false))
            m_attackDelayTimer -= Time.deltaTime;

        // A press needs the delay over, the hero in reach, Action not already set this frame, and
        // the press interval passed.
        if ((m_attackDelayTimer <= 0.0f) && heroIsInRange && !m_data.BotData.GetInputAction() && m_data.BotData.PressInputWithFrequency(eInput.Action, m_buttonPressTimer))
        {
            m_buttonPressTimer.Randomise();
            // E.g. a multiplier of 1.2 times a trap cooldown of 2 seconds gives a 2.4 second wait
            // before the next press.
            m_attackDelayTimer = SystemBot.Data.m_trapDelayMult.GetRandom() * m_trap.GetAttackComponent().GetCooldownTime();
            m_exitTrapAfterAttack = UnityEngine.Random.value < m_exitTrapAfterAttackChance;
        }

        if (!heroIsInRange)
            m_heroOutOfRangeTime += Time.deltaTime;
        else
            m_heroOutOfRangeTime = 0f;

        // Alt is pressed to leave only if Back is not set in the current input.
        if (ShouldExitTrap() && !m_data.BotData.GetInputBack())
        {
            m_data.BotData.PressInput(eInput.Alt);
        }
    }

    public Boolean CanTrapHitHero()
    {
        if ((GetTarget() == null) && (SystemLevel.GetHeroPlayerData() != null))
        {
            SetTarget(SystemLevel.GetHeroPlayerData().GameObject);
        }

        if (GetTargetDist() > m_rangeAttack)
            return false;

        float targetAngle = m_trap.EvaluateAngle(GetTargetAngle());
        // Past the distance check, the target angle is first mapped through the trap's
        // EvaluateAngle, then tested against the angle and tangent limits.
        return GetTargetInAngleRange(targetAngle, m_rangeAttackAngle, m_rangeAttackTangent);
    }

    public Boolean ShouldEnterTrap()
    {
        // A trap is worth entering only when it is off cooldown and was left more than 2 seconds
        // ago.
        return (m_trap != null) && (m_trap.GetCooldown() <= 0) && (m_trap.GetTimeSinceTrapExit() > 2f);
    }

    public Boolean ShouldExitTrap()
    {
        // Either the post-attack conditions or the hero being out of reach too long can trigger
        // leaving; both compare against the shared random ranges.
        if (((m_trap != null)
            && m_exitTrapAfterAttack
            && (m_trap.GetCooldown() > m_exitTrapWhenCooldown)
            && (m_trap.GetTimeSinceAttack() > m_exitTrapAfterAttackWait))
        || (m_heroOutOfRangeTime > m_exitTrapWhenHeroOutOfRange))
        {
            if (m_otherTraps != null)
            {
                m_exitTrapWhenCooldown.Randomise();
                m_exitTrapAfterAttackWait.Randomise();
                m_exitTrapWhenHeroOutOfRange.Randomise();

                // Leaving also needs another trap that can act and should be entered; if none is
                // found, this returns false and the bot stays.
                for (int idx = 0; idx < m_otherTraps.Length; ++idx)
                {
                    BotTrap otherBot = m_otherTraps[idx];

                    if ((otherBot != null)
                        && (otherBot != this)
                        && otherBot.GetTrap().GetCanAction(m_data, false)
                        && otherBot.ShouldEnterTrap())
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}

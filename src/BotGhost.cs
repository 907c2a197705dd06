/*
 * Steers a ghost-controlled bot each frame by picking a target in the current room and feeding it
 * simulated joystick and button input. Once a random selection delay runs out, Update tries
 * targets in priority order: pickups within 60 units, then the closest usable spawner, statue and
 * trap, then a pickup at any distance. With no target, the bot drifts to a viewport point on the
 * side the hero faces and circles it. OnRoomChange refills the prop arrays that Update reads, and
 * a coroutine rebuilds the on-screen pickup list every quarter second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/* BotGhost
 * 
 *  State Machine for Bot behaviour.
 *  Handles how to control the Bot Movement and Bot Buttons.
 */
public class BotGhost : Bot
{
    /// <summary>
    /// Viewport fractions (0 to 1 across the screen) used as the two ends of the Random.Range calls
    /// that place idle targets; for example a left target gets x between 0.2 and 0.4.
    /// </summary>
    static readonly float m_idleViewportPosLeftMin = 0.2f;
    static readonly float m_idleViewportPosLeftMax = 0.4f;
    static readonly float m_idleViewportPosTopMin = 0.7f;
    static readonly float m_idleViewportPosTopMax = 0.4f;
    static readonly float m_idleViewportPosRightMin = 0.8f;
    static readonly float m_idleViewportPosRightMax = 0.6f;
    static readonly float m_idleViewportPosBotMin = 0.2f;
    static readonly float m_idleViewportPosBotMax = 0.4f;
    /// <summary>
    /// Hysteresis for the idle target: within 20 units the bot counts as arrived, and it approaches
    /// again only once it is more than 60 away; 60 is also the first-pass pickup radius.
    /// </summary>
    static readonly float m_rangeAtIdleTarget = 20.0f;
    static readonly float m_rangeOutsideIdleTarget = 60.0f;
    /// <summary>
    /// Chance on entering a room that fodder spawning is switched off for that room; after each
    /// spawn, the second chance decides whether to switch it off.
    /// </summary>
    static readonly float m_spawnFodderChance = 0.25f;
    static readonly float m_spawnAnotherFodderChance = 0.667f;
    /// <summary>
    /// Seconds between Alt presses, re-rolled after every successful fodder spawn.
    /// </summary>
    static readonly MinMaxRange m_fodderSpawnFrequency = new MinMaxRange(0.125f, 0.5f);
    /// <summary>
    /// Compared squared: within 10 units the bot presses Action, and within about 14.1 units
    /// (squared distance under 200) it steers hard.
    /// </summary>
    static readonly float m_actionRadiusProp = 10.0f;
    static readonly float PICKUP_COLLECTED_RADIUS = 10.0f;

    /// <summary>
    /// Update reads Length on the spawner and trap arrays without a null check, so OnRoomChange
    /// must fill them before the selection timer first expires.
    /// </summary>
    PropSpawner[] m_spawners;
    PropMonsterStatue[] m_statues;
    BotTrap[] m_traps;
    List<Pickup> m_pickups;
    
    /// <summary>
    /// Drives the approach-or-circle choice at the end of Update.
    /// </summary>
    bool m_idleAtTarget;                                        // when true, will no longer accelerate toward the idle target
    Vector2 m_idleViewportTarget = Vector2.zero;                           // idle target position
    /// <summary>
    /// Weight of the circling blend, re-rolled together with each new idle target.
    /// </summary>
    MinMaxRange m_circleSpeed = new MinMaxRange(0.2f, 0.4f);
    bool m_circleRight;
    bool m_dontSpawnFodderThisRoom;
    float m_newTargetSelectTimer;
    float m_ghostSeePowerupTimer;

	void Start ()
    {
        base.Start();
        m_idleAtTarget = true;
        // The first idle target is the bot's own spawn point in viewport space, so it circles
        // there until the hero turns toward a screen edge.
        m_idleViewportTarget = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(transform.position);
        m_newTargetSelectTimer = SystemBot.Data.m_ghostNewTargetSelectDelay.GetRandom();
        m_ghostSeePowerupTimer = SystemBot.Data.m_ghostSeePowerupDelay.GetRandom();
        // Runs for the bot's lifetime and owns the pickup list.
        StartCoroutine(CoroutineFindPickups());
    }

    void Update()
    {
        base.Update();
        // The base update may disable the component, in which case no input is fed this frame.
        if (!enabled) return;

        bool find = false;
        Vector2 pos = Vector2.zero;
        // Squared distance; each prop loop runs only when nothing was found, so each starts from
        // MaxValue.
        float dist = float.MaxValue;
        // Update never resets this timer, so once it reaches zero the search runs every frame
        // until OnRoomChange re-rolls it.
        m_newTargetSelectTimer -= Time.deltaTime;

        if (m_newTargetSelectTimer <= 0.0f)
        {
            if (!find) find = UpdateGetPickups(m_rangeOutsideIdleTarget);

            if (!find)
            {
                for (int i = 0; i < m_spawners.Length; ++i)
                {
                    PropSpawner spawner = m_spawners[i];
                    // Only props the ghost's player is allowed to use right now are candidates.
                    if (spawner.GetCanAction(m_player.GetPlayerData(), false))
                    {
                        float d = ((Vector2)transform.position - (Vector2)spawner.transform.position).sqrMagnitude;
                        if (d < dist)
                        {
                            find = true;
                            pos = spawner.transform.position;
                            dist = d;
                        }
                    }
                }

                if (find)
                    UpdateActionProp(pos, dist);
            }

            if (!find)
            {
                for (int i = 0; i < m_statues.Length; ++i)
                {
                    PropMonsterStatue statue = m_statues[i];
                    if (statue != null && statue.GetCanAction(m_player.GetPlayerData(), false))
                    {
                        float d = ((Vector2)transform.position - (Vector2)statue.transform.position).sqrMagnitude;
                        if (d < dist)
                        {
                            find = true;
                            pos = statue.transform.position;
                            dist = d;
                        }
                    }
                }

                if (find)
                    UpdateActionProp(pos, dist);
            }

            if (!find)
            {
                // Becomes true when the trap last chosen cannot hit the hero; the next qualifying
                // trap is then tried whatever its distance.
                bool enterSoloTrap = false;
                for (int i = 0; i < m_traps.Length; ++i)
                {
                    BotTrap trap = m_traps[i];
                    if (trap != null && trap.GetTrap().GetCanAction(m_player.GetPlayerData(), false) && trap.ShouldEnterTrap())
                    {
                        float d = ((Vector2)transform.position - (Vector2)trap.transform.position).sqrMagnitude;
                        if (d < dist || enterSoloTrap)
                        {
                            bool tooSmall = !trap.CanTrapHitHero();
                            // Example: trap A at squared distance 100 cannot hit the hero, so it
                            // is chosen and the flag is set; trap B at 400 can hit, so it replaces
                            // A and clears the flag. Shuffling makes the order random.
                            if ((!tooSmall && enterSoloTrap) || d < dist)
                            {
                                find = true;
                                pos = trap.transform.position;
                                dist = d;
                            }
                            enterSoloTrap = tooSmall;
                        }
                    }
                }
                if (find)
                    UpdateActionProp(pos, dist);
            }

            // Last resort: a 10000 radius accepts nearly any listed pickup.
            if (!find)
                find = UpdateGetPickups(10000.0f);
        }

        // Idle steering also runs during the selection delay, before any target search.
        if (!find)
        {
            PlayerMovement heroMove = SystemLevel.GetHeroPlayerData().GameObject.GetComponent<PlayerMovement>();
            Vector2 viewportPos = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(heroMove.transform.position);
            
            // When the hero faces left inside the left quarter of the screen and the target is not
            // already in the left band, the target moves there. Each branch also re-rolls circle
            // speed and direction, and the else chain lets at most one branch fire per frame.
            if (heroMove.GetFaceDirection().x < -0.5f && viewportPos.x < 0.25f && m_idleViewportTarget.x > m_idleViewportPosLeftMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosLeftMin, m_idleViewportPosLeftMax);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosBotMin, m_idleViewportPosTopMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f ? true : false;
            }
            else if (heroMove.GetFaceDirection().x > 0.5f && viewportPos.x > 0.75f && m_idleViewportTarget.x < m_idleViewportPosRightMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosRightMax, m_idleViewportPosRightMin);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosBotMin, m_idleViewportPosTopMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f ? true : false;
            }
            else if (heroMove.GetFaceDirection().y < -0.5f && viewportPos.y < 0.25f && m_idleViewportTarget.y > m_idleViewportPosBotMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosLeftMin, m_idleViewportPosRightMin);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosBotMax, m_idleViewportPosBotMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f ? true : false;
            }
            else if (heroMove.GetFaceDirection().y > 0.5f && viewportPos.y > 0.75f && m_idleViewportTarget.y < m_idleViewportPosTopMax)
            {
                m_idleViewportTarget.x = Random.Range(m_idleViewportPosLeftMin, m_idleViewportPosRightMin);
                m_idleViewportTarget.y = Random.Range(m_idleViewportPosTopMax, m_idleViewportPosTopMin);
                m_idleAtTarget = false;
                m_circleSpeed.Randomise();
                m_circleRight = Random.value > 0.5f ? true : false;
            }

            // The target is stored in viewport space, so its world position follows the camera.
            Vector2 toTarget = (Vector2)SystemLevel.GetCamera().GetComponent<Camera>().ViewportToWorldPoint(m_idleViewportTarget) - (Vector2)transform.position;
            // Afterwards toTarget is used as a direction and mag as the distance.
            float mag = Utils.NormalizeMag(ref toTarget);
            
            if (!m_idleAtTarget && mag < m_rangeAtIdleTarget)
            {
                m_idleAtTarget = true;
            }
            else if (m_idleAtTarget && mag > m_rangeOutsideIdleTarget)
            {
                m_idleAtTarget = false;
            }

            if (!m_idleAtTarget)
            {
                m_data.BotData.AccelInputJoystick(toTarget, 2.0f);
            }
            else
            {
                // Blends a tangent weighted by the speed s with an inward pull of (1 - s) * s; for
                // s = 0.3 that is 0.3 tangent and 0.21 inward.
                m_data.BotData.AccelInputJoystick(((float)m_circleSpeed * (m_circleRight ? toTarget.GetTangent() : toTarget.GetTangentR()) + (1.0f - (float)m_circleSpeed) * toTarget * (float)m_circleSpeed), 2.0f);
            }
        }
    }

    void UpdateActionProp(Vector2 position, float distanceSqr)
    {
        // Pressing only when Action is not already down avoids holding the button, and the zero
        // joystick input brakes the bot on the prop.
        if (distanceSqr < m_actionRadiusProp * m_actionRadiusProp && !m_botData.GetInputDownAction())
        {
            m_botData.PressInput(eInput.Action);
            m_data.BotData.AccelInputJoystick(Vector3.zero, 5.0f);
        }

        if (distanceSqr < m_actionRadiusProp * m_actionRadiusProp * 2)
        {
            m_data.BotData.AccelInputJoystick((position - (Vector2)transform.position).normalized, 20.0f);
        }
        else
        {
            m_data.BotData.AccelInputJoystick((position - (Vector2)transform.position).normalized, 2.0f);
            UpdateSpawnFodder();
        }
    }

    /// <summary>
    /// Returns true while the bot steers toward a pickup. The first collectible pickup inside the
    /// radius wins, and the list is shuffled each refresh.
    /// </summary>
    bool UpdateGetPickups(float inRadius)
    {
        if (m_pickups == null)
            return false;

        for (int i = 0; i < m_pickups.Count; ++i)
        {
            Pickup pickup = m_pickups[i];
		    if(pickup == null)
                continue;
            if (!pickup.CanCollect(m_player.gameObject, m_player))
                continue;

            Vector2 toTarget = (Vector2)pickup.transform.position - (Vector2)transform.position;
            float mag = Utils.NormalizeMag(ref toTarget);
            if (mag > inRadius)
                continue;
            
            // This counts down only on frames with a pickup in range; until it reaches zero the
            // method returns false and lower-priority targets get their turn.
            m_ghostSeePowerupTimer -= Time.deltaTime;
            if(m_ghostSeePowerupTimer > 0.0f)
                return false;

            m_data.BotData.AccelInputJoystick(((Vector2)pickup.transform.position - (Vector2)transform.position).normalized, 2.0f);
            UpdateSpawnFodder();   
            
            if(mag < PICKUP_COLLECTED_RADIUS)
            {
                // Reaching the pickup restarts the delay before the next one is chased.
                m_ghostSeePowerupTimer = SystemBot.Data.m_ghostSeePowerupDelay.GetRandom();
            }
            
            return true;
        }

        return false;
    }
           
    /// <summary>
    /// Spawns fodder only while the hero's health ratio is below 0.25, fodder is not switched off
    /// for the room, and the ghost's data allows it; returns true on a spawn.
    /// </summary>
    bool UpdateSpawnFodder()
    {
        PlayerData hero = SystemLevel.GetHeroPlayerData();
        if (!m_dontSpawnFodderThisRoom && m_data.CanSpawnFodder() && hero.GameObject.GetComponent<Health>().GetHealthRatio() < 0.25f)
        {
            if(m_data.BotData.PressInputWithFrequency(eInput.Alt, (float)m_fodderSpawnFrequency))
            {
                m_fodderSpawnFrequency.Randomise();
                // With a 0.667 chance, this spawn ends fodder spawning for the rest of the room.
                m_dontSpawnFodderThisRoom = Random.value < m_spawnAnotherFodderChance;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shuffling the spawners and traps varies which equal-distance candidate wins, since ties go
    /// to the first one seen.
    /// </summary>
    protected override void OnRoomChange(Room newRoom)
    {
        m_spawners = newRoom.transform.GetComponentsInChildren<PropSpawner>();
        m_spawners.Shuffle();
        m_statues = newRoom.transform.GetComponentsInChildren<PropMonsterStatue>();
        // The true argument includes inactive traps.
        m_traps = newRoom.transform.GetComponentsInChildren<BotTrap>(true);
        m_traps.Shuffle();
        m_dontSpawnFodderThisRoom = Random.value < m_spawnFodderChance;
        m_newTargetSelectTimer = SystemBot.Data.m_ghostNewTargetSelectDelay.GetRandom();
    }

    IEnumerator CoroutineFindPickups()
    {
        m_pickups = new List<Pickup>();
        while (true)
        {
            yield return new WaitForSeconds(0.25f);
            // The list is left as it is while the camera is zoomed or before the bot has a room.
            if (m_currentRoom != null && !SystemLevel.GetCamera().GetZoomed())
            {
                int prevPickups = m_pickups == null ? 0 : m_pickups.Count;
                Pickup[] pickups = SystemLevel.GetGhostPickupManager().GetGhostPickups();
                m_pickups.Clear();
                for(int i = 0; i < pickups.Length; ++i)
                {
                    Pickup pickup = pickups[i];
                    Vector3 viewportPos = SystemLevel.GetCamera().GetComponent<Camera>().WorldToViewportPoint(pickup.transform.position);
                    // Keeps only pickups inside the on-screen area the ghost can move in; the
                    // horizontal limit is used on both sides of the center.
                    if (viewportPos.x >= (1.0f - PlayerMovement.GHOST_CONSTRAINT_HORIZ) && viewportPos.x <= (PlayerMovement.GHOST_CONSTRAINT_HORIZ)
                    &&  viewportPos.y >= (1.0f - PlayerMovement.GHOST_CONSTRAINT_BOTTOM) && viewportPos.y <= (PlayerMovement.GHOST_CONSTRAINT_TOP))
                    {
                        m_pickups.Add(pickup);
                    }
                }
                // When pickups appear after none were listed, the bot waits a random delay before
                // reacting to them.
                if(prevPickups == 0 && m_pickups != null && m_pickups.Count > 0)
                {
                    m_ghostSeePowerupTimer = SystemBot.Data.m_ghostSeePowerupDelay.GetRandom();
                }
                m_pickups.Shuffle();
            }
        }
    }
}

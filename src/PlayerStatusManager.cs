/*
 * Tracks the timed status effects on one player and turns them into per-frame gameplay state.
 * AddStatus keeps one entry per status asset, and a repeat add is ignored unless the status
 * stacks. On the first add it spawns the effects, pushes the modifiers into the player's game data
 * and tints the player. Every accepted add records a named source with a duration. Update, called
 * each frame after Initialise, rebuilds the attack and move blocks and the animation overrides,
 * applies periodic damage, and removes entries whose sources report inactive. RemoveStatus undoes
 * the spawning, tint, modifiers and health change, and OnKilled and OnDestroy clear every entry.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerStatusManager
{
    /// <summary>
    /// Passed to both InputOff and InputOn, so the movement lock taken in Update is released under
    /// the same name.
    /// </summary>
    static readonly string STR_STATUS = "Status";
    /// <summary>
    /// Source name recorded for statuses that arrive through OnDamaged, so RemoveStatus(string)
    /// with this name drops exactly those sources.
    /// </summary>
    static readonly string STR_STATUS_DAMAGE = "Damage";

    /// <summary>
    /// These getters return what the last Update computed; before the first Update they hold false
    /// or null.
    /// </summary>
    public bool GetPreventAttack() { return m_preventAttack; }
    public bool GetPreventMove() { return m_preventMove; }
    public exSpriteAnimClip GetIdleAnim() { return m_idleAnim; }
    public exSpriteAnimClip GetRunAnim() { return m_runAnim; }
    public exSpriteAnimClip GetKnockbackAnim() { return m_knockbackAnim; }
    public AnimationClip GetUnityIdleAnim() { return m_unityIdleAnim; }
    public AnimationClip GetUnityRunAnim() { return m_unityRunAnim; }

    /// <summary>
    /// Called from Update when the chosen idle or run animation changes; it may be null, and Update
    /// checks for that.
    /// </summary>
    private System.Action m_actionOnAnimationSetChanged = null;

    private GameObject m_player = null;
    private PlayerData m_playerData = null;
    private Attacks m_playerAttacks = null;
    private Health m_healthComponent = null;
    
    private bool m_preventAttack;
    private bool m_preventMove;
    private exSpriteAnimClip m_runAnim;
    private exSpriteAnimClip m_idleAnim;
    private exSpriteAnimClip m_knockbackAnim;

    private AnimationClip m_unityIdleAnim;
    private AnimationClip m_unityRunAnim;

    private PlayerMovement m_moveComponent = null;
    private ColorTinter m_colorTinter = null;

    /// <summary>
    /// Holds at most one entry per Status asset, because AddStatus reuses an existing entry for the
    /// same asset; newer entries sit at the end.
    /// </summary>
    List<ActiveStatus> m_statuses = new List<ActiveStatus>();


    /// <summary>
    /// Must run before any other call, since later methods use these references without checks
    /// (only playerData and playerAttacks are tested in places). A ColorTinter is added if missing,
    /// so later tint calls always have a target.
    /// </summary>
    public void Initialise(GameObject player, PlayerData playerData, Attacks playerAttacks, PlayerMovement moveComponent, Health healthComponent, System.Action actionOnAnimSetChanged)
    {
        m_player = player;
        m_playerData = playerData;
        m_playerAttacks = playerAttacks;
        m_healthComponent = healthComponent;
        m_moveComponent = moveComponent;
        m_actionOnAnimationSetChanged = actionOnAnimSetChanged;

        m_colorTinter = m_player.GetComponent<ColorTinter>();
        if (m_colorTinter == null)
        {
            m_colorTinter = m_player.AddComponent<ColorTinter>();
        }
    }

    public void OnDestroy()
    {
        Clear();
    }

    public void AddStatus(Status status, DamageSource damageSource, string sourceName)
    {
        // A non-stacking status that is already active is ignored completely; no source is added
        // and its duration is not refreshed.
        if(!status.m_stacks)
        {
            if (m_statuses.Find(p => p.m_data == status) != null)
                return;
        }
     
    
        // OnAdd can veto the status before anything is recorded; StatusThieving always returns
        // false, so it acts once and never appears in the list.
        if (!status.OnAdd(m_player, m_playerData))
            return;
       

        ActiveStatus as_status = null;

        // A stacking status may already have an entry; reusing it means its effects, modifiers and
        // health refill are applied only once, and the new call adds only a source.
        foreach (ActiveStatus existingStatus in m_statuses)
        {
            if(status == existingStatus.m_data)
            {
                as_status = existingStatus;
                break;
            }
        }

        if(as_status == null)
        {
            as_status = new ActiveStatus();
            as_status.m_data = status;
            as_status.m_damageSource = damageSource;
            m_statuses.Add(as_status);

            if (status.m_effects != null)
            {
                as_status.m_effects = new GameObject[status.m_effects.Length];

                for (int i = 0; i < status.m_effects.Length; ++i)
                {
                    as_status.m_effects[i] = m_playerAttacks.SpawnEffect(status.m_effects[i]);
                }
            }

            if(m_playerData != null)
            {
                bool healthChange = false;
                float prevHealth = m_healthComponent.GetHealthCurrent();

                foreach (PlayerModifier mod in status.m_modifiers)
                {
                    // Modifiers are registered under the status name, so RemoveStatus can drop all
                    // of them in one call.
                    m_playerData.GameData.AddModifier(status.name, mod);

                    healthChange = healthChange || mod.m_modify == PlayerModifier.eType.HeroHealth || mod.m_modify == PlayerModifier.eType.MonsterHealth;
                }

                //Refresh health bar
                if (healthChange)
                {
                    // Saves the health from before the modifiers so RemoveStatus can restore it;
                    // it stays 0 when no health modifier was added, which RemoveStatus treats as
                    // nothing to restore.
                    as_status.m_prevHealth = prevHealth;

                    if (m_healthComponent.IsAlive())
                    {
                        // Fills health to the new maximum, so a health-changing status fully
                        // refills the bar while it is active.
                        m_healthComponent.ChangeHealth(m_healthComponent.GetHealthMax());
                        m_playerData.GameObject.SendMessage("MsgSnapHealth", SendMessageOptions.RequireReceiver);
                    }
                }
            }
        }

        // Black means no tint. A positive duration gives a timed tint; otherwise the tint lasts
        // until RemoveStatus removes it.
        if (status.m_tintColour != Color.black)
        {
            if (status.m_duration > 0f)
            {
                m_colorTinter.AddTint(status.m_tintColour, status.m_duration);
            }
            else
            {
                m_colorTinter.AddTint(status.m_tintColour);
            }
        }

        as_status.m_sources.Add(sourceName, status.m_duration);
    }

    public void RemoveStatus(Status status)
    {
        // Iterates backwards because RemoveStatus(ActiveStatus) removes entries from the list
        // being walked.
        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            ActiveStatus as_status = m_statuses[i];

            if(status == as_status.m_data)
            {
                RemoveStatus(as_status);
            }            
        }
    }

    /// <summary>
    /// Only the named source is dropped from each entry. An entry is removed later, in Update, once
    /// its sources report inactive.
    /// </summary>
    public void RemoveStatus(string sourceName)
    {
        foreach (ActiveStatus status in m_statuses)
        {
            status.m_sources.Remove(sourceName);
        }
    }

    public void RemoveStatus(ActiveStatus activeStatus)
    {
        // Remove returns false for an entry that is not in the list, so a second call for the same
        // entry undoes nothing twice.
        if(m_statuses.Remove(activeStatus))
        {
            if (activeStatus.m_effects != null)
            {
                foreach (GameObject effect in activeStatus.m_effects)
                {
                    effect.Despawn();
                }

                activeStatus.m_effects = null;
            }


            if (activeStatus.m_data.m_tintColour != Color.black)
            {
                ColorTinter colorTinter = m_player.GetComponent<ColorTinter>();
                if (colorTinter == null)
                {
                    colorTinter = m_player.AddComponent<ColorTinter>();
                }

                colorTinter.RemoveTint(activeStatus.m_data.m_tintColour);
            }

            if (m_playerData != null)
            {
                m_playerData.GameData.RemoveModifiers(activeStatus.m_data.name);

                // Restores the pre-status health only if one was saved and the player is still
                // alive.
                if (activeStatus.m_prevHealth > 0f && m_healthComponent.IsAlive())
                {
                    m_healthComponent.ChangeHealth(activeStatus.m_prevHealth);
                    m_playerData.GameObject.SendMessage("MsgSnapHealth", SendMessageOptions.RequireReceiver);
                }
            }

            // The on-remove effect needs player data and an Attacks component to spawn from.
            if(m_playerData != null && activeStatus.m_data.m_effectOnRemove != null && m_playerAttacks != null)
            {
                m_playerAttacks.SpawnEffect(activeStatus.m_data.m_effectOnRemove);
            }
        }
    }

    public void OnDamaged(DamageInfo info)
    {
        // The status sticks only when the hit itself could damage this player.
        if (info.m_status != null && m_healthComponent != null && m_healthComponent.CanDamage(info.m_source))
        {
            AddStatus(info.m_status, info.m_source, STR_STATUS_DAMAGE);
        }
    }

    public void OnKilled()
    {
        Clear();
    }

    public bool GetBotShouldRunAway()
    {
        // True if any active status asks bots to flee.
        return m_statuses.Find(s => s.m_data.m_botShouldRunAway) != null;
    }

    public void Update()
    {
        // Update values everyframe
        m_preventAttack = false;
        // Previous values are kept so the code after the loop can react only to changes.
        bool prevPreventMove = m_preventMove;
        m_preventMove = false;
        exSpriteAnimClip prevIdleAnim = m_idleAnim;
        exSpriteAnimClip prevRunAnim = m_runAnim;
        m_idleAnim = null;
        m_runAnim = null;
        m_knockbackAnim = null;
        AnimationClip prevUnityIdleAnim = m_unityIdleAnim;
        AnimationClip prevUnityRunAnim = m_unityRunAnim;
        m_unityIdleAnim = null;
        m_unityRunAnim = null;

        // Backwards iteration lets entries be removed in the loop. It also means the newest status
        // with an animation wins, because only the first non-null animation found is kept.
        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            ActiveStatus as_status = m_statuses[i];
            m_preventAttack |= as_status.m_data.m_preventAttack;
            m_preventMove |= as_status.m_data.m_preventMove;

            if (as_status.m_data.m_idleAnim != null && m_idleAnim == null)
                m_idleAnim = as_status.m_data.m_idleAnim;

            if (as_status.m_data.m_runAnim != null && m_runAnim == null)
                m_runAnim = as_status.m_data.m_runAnim;

            if (as_status.m_data.m_knockbackAnim != null && m_knockbackAnim == null)
                m_knockbackAnim = as_status.m_data.m_knockbackAnim;

            if (as_status.m_data.m_unityIdleAnim != null && m_unityIdleAnim == null)
                m_unityIdleAnim = as_status.m_data.m_unityIdleAnim;

            if (as_status.m_data.m_unityRunAnim != null && m_unityRunAnim == null)
                m_unityRunAnim = as_status.m_data.m_unityRunAnim;

            // While the sources report active, the entry ticks. Otherwise it is removed, and
            // removing by asset drops this same entry.
            if (as_status.m_sources.Update())
            {
                float prevTime = as_status.m_timeActive;
                as_status.m_timeActive -= Time.deltaTime;

                // A damage tick fires when the remainder jumps upward, which means the time
                // crossed a multiple of m_damageRate. For example, with rate 1, a change from
                // -0.95 to -1.05 gives remainders -0.95 and -0.05, so one tick fires.
                if(as_status.m_data.m_damage > 0.0f && (as_status.m_timeActive % as_status.m_data.m_damageRate) > (prevTime % as_status.m_data.m_damageRate))
                {
                    m_healthComponent.Damage(new DamageInfo(
                        as_status.m_data.m_damage,
                        0f,
                        0f,
                        Vector2.zero,
                        as_status.m_damageSource));

                    // Spawns the damage effect for each damage tick, if one is set and an Attacks
                    // component is present.
                    if (as_status.m_data.m_damageEffect != null && m_playerAttacks != null)
                    {
                        m_playerAttacks.SpawnEffect(as_status.m_data.m_damageEffect);
                    }
                }
            }
            else
            {
                RemoveStatus(as_status.m_data);
            }
        }

        // Input is switched only on transitions, so each InputOff is paired with one InputOn.
        if (m_preventMove && m_preventMove != prevPreventMove)
        {
            m_moveComponent.InputOff(STR_STATUS);
        }
        else if(!m_preventMove && prevPreventMove)
        {
            m_moveComponent.InputOn(STR_STATUS);
        }

        // The callback can fire twice in one frame when both the sprite set and the Unity
        // animation set changed.
        if (m_actionOnAnimationSetChanged != null)
        {
            if(prevIdleAnim != m_idleAnim || prevRunAnim != m_runAnim)
            {
                m_actionOnAnimationSetChanged();
            }

            if (prevUnityIdleAnim != m_unityIdleAnim || prevUnityRunAnim != m_unityRunAnim)
            {
                m_actionOnAnimationSetChanged();
            }
        }
    }

    private void Clear()
    {
        // Nothing is removed during shutdown, so the undo steps in RemoveStatus do not run then.
        if (SystemMain.GetShutdownInProgress())
            return;

        for (int i = m_statuses.Count - 1; i >= 0; --i)
        {
            RemoveStatus(m_statuses[i]);
        }
    }
}

/*
 * Runs a character's attacks: it picks which entry of the attack list plays next (in order, at
 * random, or as a combo), starts that attack's sprite animation and sound, and runs a cooldown. It
 * spawns damage-effect objects from effect data, either at once or after a delay. The owner
 * interface supplies spawner objects, spawn nodes, facing, flip state and modifier stacks.
 * Initialise must run first. After that, each attack goes through an OnEnterAttackState overload,
 * then StartAttack with an effect id, then OnExitAttackState. Update must run every frame to tick
 * the timers, keep attached effects on their spawners and show or hide the direction indicator.
 */
using UnityEngine;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class Attacks
{
    /// <summary>
    /// Sets how GetNextAttackId advances. InOrder falls into the default branch, which cycles
    /// through the list. Randomised picks any index. Combo steps forward until the combo reset
    /// timer runs out.
    /// </summary>
    public enum eAttackOrderType
    {
        InOrder,
        Randomised,
        Combo,
    };

    /// <summary>
    /// Configuration passed by value. The struct is copied, but its Lists are references, so
    /// SetSpecialAttack's Add and RemoveAt also change the list the caller passed in.
    /// </summary>
    public struct PlayerAttacksData
	{
        /// <summary>
        /// Index into m_attacks; a negative value means there is no special attack.
        /// </summary>
        public int m_specialAttackId;
        public eAttackOrderType m_attackOrderType;

        /// <summary>
        /// Used as the animation speed, through the modifier stack if there is one. When a cooldown
        /// modifier stack exists it also divides the cooldown, so it must be non-zero there.
        /// </summary>
        public float m_attackSpeed;
        /// <summary>
        /// Copied into m_comboResetTimer when a Combo attack ends. While that timer is positive,
        /// the next attack carries on the combo instead of restarting at 0.
        /// </summary>
        public float m_comboResetTime;
        /// <summary>
        /// Added to the cooldown of the hit after which the combo wraps back to index 0.
        /// </summary>
        public float m_comboCooldown;
        
        public List<AttackData> m_attacks;
        /// <summary>
        /// Indexed by the effect id given to StartAttack. Every attack uses this list except the
        /// special one while the special override is set.
        /// </summary>
        public List<DamageEffectData> m_attackDamageEffects;

        public bool m_showDirectionIndicator;
	};

    PlayerAttacksData m_data;

    IAttacksOwner m_owner;
    exSpriteAnimation m_spriteAnimation;
    PlayerMovement m_playerMovement;

    /// <summary>
    /// Cooldown captured at the end of StartAttackAnim. GetCooldownTime returns it, and Update
    /// compares it with the minimum time for the cooldown effect.
    /// </summary>
    float m_attackCooldownTotal;
    /// <summary>
    /// Counts down in Update without a floor, so it goes negative; CanAttack treats any value of
    /// zero or less as ready.
    /// </summary>
    float m_attackCooldown = 0.0f;
    float m_comboResetTimer = 0.0f;

    /// <summary>
    /// Starts at -1, which means no attack has started yet; GetCurrAttackData returns null in that
    /// state.
    /// </summary>
    int m_attackId = -1;
    /// <summary>
    /// A fresh random value for each swing. Spawned effects carry it in their DamageSource, so
    /// OnAttackContact ignores hits from earlier swings of the same attack index.
    /// </summary>
    int m_attackUId = -1;

    /// <summary>
    /// Objects that Update moves with their spawner each frame. SpawnEffect and AttachEffect add to
    /// it; EndAttackCleanup despawns the entries flagged for the end of an attack.
    /// </summary>
    List<tAttachedObject> m_attackAttachedEffects;

    /// <summary>
    /// Must run before any other call: it takes the animation and movement components from the
    /// default spawner (id -1) and creates the attached-effects list. The movement component may be
    /// missing; the code checks for null wherever it uses it.
    /// </summary>
    public void Initialise(IAttacksOwner owner, PlayerAttacksData data)
    {
        m_owner = owner;
        m_spriteAnimation = owner.GetAttackSpawner(-1).GetComponent<exSpriteAnimation>();
        m_playerMovement = owner.GetAttackSpawner(-1).GetComponent<PlayerMovement>();

        m_data = data;

        // Add all animations from the data to the sprite
        for (int i = 0; i < m_data.m_attacks.Count; ++i)
        {
            AddAttackAnims(m_data.m_attacks[i]);
        }

        m_attackAttachedEffects = new List<tAttachedObject>();
        
        SetUpDirectionIndicator( data.m_showDirectionIndicator );
        m_directionIndicatorEnabled = data.m_showDirectionIndicator;
    }

    /// <summary>
    /// Cleans up first, while the old data is still in place, so the combo reset timer is set from
    /// the outgoing order type and reset time. Animations from the previous attack set are not
    /// removed.
    /// </summary>
    public void SetAttackData(PlayerAttacksData data)
    {
        EndAttackCleanup();
        m_data = data;
        
        // Add all animations from the data to the sprite
        for (int i = 0; i < m_data.m_attacks.Count; ++i)
        {
            AddAttackAnims(m_data.m_attacks[i]);
        }

        // Passing false despawns an indicator that already exists.
        SetUpDirectionIndicator( data.m_showDirectionIndicator );
        m_directionIndicatorEnabled = data.m_showDirectionIndicator;
    }

    public float GetCooldownTime()
    {
        return(m_attackCooldownTotal);
    }

    /// <summary>
    /// Can be negative once the cooldown has run out, because Update never clamps it.
    /// </summary>
    public float GetCooldownTimeRemaining()
    {
        return(m_attackCooldown);
    }

    /// <summary>
    /// Reset to false when an attack animation starts. It becomes true once SpawnEffect finds a
    /// non-null effect object to spawn.
    /// </summary>
    public bool GetHasCurrAttackSpawnedEffect()
    {
        return( m_attackEffectSpawned );
    }

    /// <summary>
    /// True only in Combo mode when the next index exists and is not the special one. For example,
    /// with attacks [a, b, c, special at 3] and current index 2, the next index 3 is the special,
    /// so this returns false.
    /// </summary>
    public bool GetInCombo()
    {
        if (m_attackId+1 >= m_data.m_attacks.Count || m_attackId+1 == m_data.m_specialAttackId)
        {
            return(false);
        }

        return(m_data.m_attackOrderType == eAttackOrderType.Combo);
    }

    public bool HasSpecialAttack()
    {
        return(m_data.m_specialAttackId >= 0);
    }

    public int GetSpecialAttackId()
    {
        return(m_data.m_specialAttackId);
    }

    /// <summary>
    /// Replaces any existing special. It removes the old entry and its animations, then appends the
    /// new attack and records its index. For example, with three normal attacks the special becomes
    /// index 3.
    /// </summary>
    public void SetSpecialAttack(AttackData attackData, List<DamageEffectData> damageEffectData)
    {
        // If already used a special attack slot, remove it
        if (m_data.m_attacks.IsIndexValid(m_data.m_specialAttackId))
        {
            // Remove animations from the data to the sprite
            RemoveAttackAnims(m_data.m_attacks[m_data.m_specialAttackId]);

            m_data.m_attacks.RemoveAt(m_data.m_specialAttackId);
            m_data.m_specialAttackId = -1;
        }

        // When the special override is set, StartAttack and SpawnDamageEffect use this list
        // instead of m_attackDamageEffects for the special attack.
        m_specialDamageEffects = damageEffectData;

        m_data.m_attacks.Add(attackData);
        m_data.m_specialAttackId = (m_data.m_attacks.Count-1);
        m_specialAttackOverride = true;
        
        // Add all animations from the data to the sprite
        AddAttackAnims(attackData);
    }

    /// <summary>
    /// Clears the override as well, so the special-effect list stops being used even if no special
    /// attack was in the list.
    /// </summary>
    public void RemoveSpecialAttack()
    {
        // If already used a special attack slot, remove it
        if (m_data.m_specialAttackId >= 0)
        {
            RemoveAttackAnims(m_data.m_attacks[m_data.m_specialAttackId]);
            m_data.m_attacks.RemoveAt(m_data.m_specialAttackId);
            m_data.m_specialAttackId = -1;            
        }

        m_specialDamageEffects = null;
        m_specialAttackOverride = false;
    }

    /// <summary>
    /// Manually attached objects follow the default spawner (effect id -1) at the given offset and
    /// are never despawned by EndAttackCleanup.
    /// </summary>
    public void AttachEffect( GameObject obj, Vector2 offset)
    {
        tAttachedObject attachedObject = new tAttachedObject();
        attachedObject.m_object = obj;
        attachedObject.m_destroyOnAnimEnd = false;
        attachedObject.m_offset = offset;
        attachedObject.m_effectId = -1;
        m_attackAttachedEffects.Add(attachedObject);
    }

    public void Update()
    {
        // The previous value is kept so the code can detect the single frame on which the cooldown
        // crosses the lookahead threshold.
        float prevAttackTimer = m_attackCooldown;

        m_attackCooldown -= Time.deltaTime;

        m_comboResetTimer -= Time.deltaTime;

        // Removing an item inside foreach would break the enumerator, so the loop stops after one
        // removal. At most one dead entry is pruned per frame, and entries after it are not moved
        // on that frame.
        foreach (tAttachedObject obj in m_attackAttachedEffects)
        {
            if(obj.m_object)
            {
                obj.m_object.transform.position = m_owner.GetAttackSpawner(obj.m_effectId).transform.position + obj.m_offset;
            }
            else
            {
                m_attackAttachedEffects.Remove(obj);
                break;
            }
        }

        // Only one delayed effect can be pending; a later StartAttack with a delay overwrites both
        // the id and the timer.
        if (m_attackEffectDelayTimer > 0)
        {
            m_attackEffectDelayTimer -= Time.deltaTime;

            if (m_attackEffectDelayTimer < 0)
            {
                SpawnDamageEffect(m_attackEffectDelayId);
                m_attackEffectDelayId = -1;
            }
        }

        // Spawns the cooldown effect once per attack, on the frame the cooldown passes through the
        // lookahead, and only when the attack's total cooldown is above the minimum. For example,
        // with a lookahead of 0.2, going from 0.25 to 0.18 triggers it. The effect is attached
        // with a zero offset so it follows the owner.
        if (m_owner.GetSpawnCooldownEffect() && Singleton<Constants>.Get.m_attackCooldownEffect != null && m_playerMovement != null)
        {
            if(m_attackCooldownTotal > Singleton<Constants>.Get.m_attackCooldownEffectMinTime)
            {
                if (prevAttackTimer > Singleton<Constants>.Get.m_attackCooldownEffectLookahead && m_attackCooldown <= Singleton<Constants>.Get.m_attackCooldownEffectLookahead)
                {
                    AttachEffect(ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_attackCooldownEffect, m_playerMovement.transform.position, m_owner.GetFlipped() ? Quaternion.Euler(0, 0, 180) : Quaternion.identity), Vector2.zero);
                }
            }

        }
        
        // Update the direction indicator
        if ( m_directionIndicator != null )
        {
            if ( m_directionIndicatorEnabled )
            {
                if (!m_allowDirectionIndicator || m_attackCooldown > 0.0f )
                {
                    if (m_directionIndicator.activeSelf)
                    {
                        m_directionIndicator.SetActive(false);
                    }
                }
                else if ( m_allowDirectionIndicator )
                {
                    if (!m_directionIndicator.activeSelf)
                    {
                        m_directionIndicator.SetActive(true);
                    }
                }
            }
            else if (!m_directionIndicatorOverride)
            {
                if ( m_directionIndicator.activeSelf )
                {
                    m_directionIndicator.SetActive(false);
                }
            }
            else if (!m_directionIndicator.activeSelf)
            {
                m_directionIndicator.SetActive(true);
            }

            // Uses the same placement as SetUpDirectionIndicator: spawn node offset plus spawner
            // position, turned to the owner's facing.
            m_directionIndicator.transform.position = m_owner.GetAttackSpawnNode(-1) + (Vector2)m_owner.GetAttackSpawner(-1).transform.position;
            m_directionIndicator.transform.rotation = m_owner.GetFaceRotation(-1);
        }
    }

    /// <summary>
    /// Plays the given index directly, with no critical-hit status. StartAttackAnim indexes
    /// m_attacks with it, so it must be a valid index.
    /// </summary>
    public void OnEnterAttackState(int specificAttack)
    {
        // Do nothing if no attacks
        if(m_data.m_attacks.Count <= 0)
        {
            return;
        }

        m_attackId = specificAttack;
        m_currentAttackCritStatus = null;
        StartAttackAnim();
    }

    /// <summary>
    /// Keeps the critical-hit status so that SpawnEffect passes it on to every effect this attack
    /// spawns.
    /// </summary>
    public void OnEnterAttackState(bool alreadyAttacking, Status criticalHitStatus)
    {
        // Do nothing if no attacks
        if (m_data.m_attacks.Count <= 0)
        {
            return;
        }

        m_currentAttackCritStatus = criticalHitStatus;
        m_attackId = GetNextAttackId(alreadyAttacking);

        StartAttackAnim();
    }

    public int GetCurrAttackId()
    {
        return (m_attackId);
    }

    /// <summary>
    /// Reads state but never writes it. With an empty list the switch is skipped. For example,
    /// InOrder with three attacks goes from -1 to 0, and from 2 wraps to 0.
    /// </summary>
    public int GetNextAttackId(bool alreadyAttacking)
    {
        int newAttackId = m_attackId;

        // Do nothing if no attacks
        if (m_data.m_attacks.Count > 0)
        {
            // Update current attack id based on attack order type
            switch (m_data.m_attackOrderType)
            {
                case eAttackOrderType.Randomised:
                {
                    newAttackId = Random.Range(0, m_data.m_attacks.Count);
                    break;
                }
                case eAttackOrderType.Combo:
                {
                    // Reset ids
                    if(m_comboResetTimer <= 0.0f && !alreadyAttacking)
                    {
                        newAttackId = 0;
                    }
                    else
                    {
                        ++newAttackId;
                    }
			        if( newAttackId >= m_data.m_attacks.Count )
			        {
				        newAttackId = 0;
			        }

                    break;
                }
                default:
                {
                    // Increment id
                    newAttackId++;
                    if (newAttackId >= m_data.m_attacks.Count)
                    {
                        newAttackId = 0;
                    }
                    break;
                }
            }
        }

        // Steps past the special attack once. For example, with [a, b, special at 2] and current
        // index 1, the result 2 becomes 3, which wraps to 0.
        if(newAttackId == m_data.m_specialAttackId)
        {
            ++newAttackId;
            if(newAttackId >= m_data.m_attacks.Count)
            {
                newAttackId = 0;
            }
        }

        return (newAttackId);
    }

    public AttackData GetCurrAttackData()
    {
        if (m_data.m_attacks.IsIndexValid(m_attackId))
        {
            return (m_data.m_attacks[m_attackId]);
        }
        return (null);
    }
    
    /// <summary>
    /// Only peeks at the next attack. In Randomised mode the actual next attack is drawn again, so
    /// it can differ from this result.
    /// </summary>
    public AttackData GetNextAttackData(bool alreadyAttacking)
    {
        int attackId = GetNextAttackId(alreadyAttacking);

        if (m_data.m_attacks.IsIndexValid(attackId))
        {
            return (m_data.m_attacks[attackId]);
        }
        return (null);
    }

    public AttackData GetSpecialAttackData()
    {
        if (m_data.m_attacks.IsIndexValid(m_data.m_specialAttackId))
        {
            return (m_data.m_attacks[m_data.m_specialAttackId]);
        }
        return (null);
    }

    /// <summary>
    /// Clears the crit status before the empty-list and no-special checks, so it is cleared even
    /// when no special attack starts.
    /// </summary>
    public void OnEnterAttackStateSpecial()
    {
        m_currentAttackCritStatus = null;

        // Do nothing if no attacks
        if (m_data.m_attacks.Count <= 0)
        {
            return;
        }

        // Do nothing we don't have a special attack
        if (m_data.m_specialAttackId < 0)
        {
            return;
        }

        m_attackId = m_data.m_specialAttackId;
        StartAttackAnim();
    }

    public void OnExitAttackState()
    {
        EndAttackCleanup();
    }

    /// <summary>
    /// The special attack may cut through the cooldown unless the current attack is already the
    /// special. For example, with a cooldown of 0.5, current index 1 and special index 3, a special
    /// is allowed but a normal attack is not.
    /// </summary>
    public bool CanAttack(bool special)
    {
        // If it's the special attack allow no matter what attack we are on, else wait for cooldown
        return( (special && m_data.m_specialAttackId != m_attackId) || m_attackCooldown <= 0.0f );
    }

    /// <summary>
    /// The effect id selects an entry from the effect list, which is the special list when the
    /// override applies. A random delay of zero or less spawns the effect now; a positive delay is
    /// handed to Update.
    /// </summary>
    public void StartAttack(int effectId)
    {
        List<DamageEffectData> effectDataArray = m_data.m_attackDamageEffects;
        if (m_specialAttackOverride && m_attackId == m_data.m_specialAttackId)
        {
            effectDataArray = m_specialDamageEffects;
        }

        if (effectId < 0 || effectId >= effectDataArray.Count)
        {
            Debug.LogWarning("No effect with id " + effectId + " in player " + m_owner.GetAttackSpawner(-1).name);
            return;
        }

        float delay = effectDataArray[effectId].m_spawnDelay.GetRandom();
        if (delay <= 0.0f)
        {
            SpawnDamageEffect(effectId);
        }
        else
        {
            m_attackEffectDelayId = effectId;
            m_attackEffectDelayTimer = delay;
        }
    }

    /// <summary>
    /// The attack index and the per-swing unique id must both match, so only contacts from effects
    /// of the current swing play the contact sound or move the owner.
    /// </summary>
    public void OnAttackContact(DamageInfo damage)
    {
        // Class specific attack?
        if ( m_attackId >= 0 && damage.m_source.m_sourceAttack == m_attackId && damage.m_source.m_sourceAttackUId == m_attackUId)
        {
            AttackData attackData = m_data.m_attacks[m_attackId];
            if(attackData.m_soundContact != null)
            {
                SystemAudio.Play(attackData.m_soundContact, m_owner.GetAttackSpawner(-1).transform);
            }

            if(m_playerMovement != null)
            {
                if (attackData.m_stopOnContact)
                {
                    m_playerMovement.StopOnAttackContact();
                }

                if (attackData.m_pushOnContact > 0)
                {
                    // Pushes the owner against the hit direction. For example, a direction of
                    // (1,0) with a push of 2 gives (-2,0).
                    m_playerMovement.Push(damage.m_direction * -attackData.m_pushOnContact, attackData.m_pushTime);
                }
            }
        }
    }

	public bool GetAttacking()
	{
		return( m_attacking );
	}

    /// <summary>
    /// True while an attack is playing, or in Combo mode while the reset window is still open.
    /// </summary>
    public bool IsComboing()
    {
        if(m_attacking)
        {
            return(true);
        }

        if (m_data.m_attackOrderType == eAttackOrderType.Combo)
        {
			return( m_comboResetTimer > 0.0f );
        }

        return(false);
    }

    /// <summary>
    /// Requires m_attackId to be a valid index. It sets the animation, sound, cooldown and the new
    /// per-swing id.
    /// </summary>
    private void StartAttackAnim()
    {
        AttackData attackData = m_data.m_attacks[m_attackId];
        // Random.Range with int arguments excludes the maximum; the value only has to differ
        // between swings.
        m_attackUId = Random.Range(-2147483648, 2147483647);

        // Get animation to use
        if(m_playerMovement != null)
        {   
            m_playerMovement.SetAnimMoveInputRatios(attackData.m_moveInputRatioMin, attackData.m_moveInputRatioMax);

            // The front animation is the fallback when no angle entry matches.
            string animToPlay = attackData.m_animationFront ? attackData.m_animationFront.name : null;
         
            // Start off it angle animation, find one in the correct angle range, if any
            foreach (var animAngle in attackData.m_animAngles)
            {
                // Both bounds are exclusive. The first matching entry wins, and the front
                // animation, if any, is used when none match.
                if (animAngle.m_animation && m_playerMovement.GetInputAngle() > animAngle.m_angleRange.m_min && m_playerMovement.GetInputAngle() < animAngle.m_angleRange.Max)
                {
                    animToPlay = animAngle.m_animation.name;
                    break;
                }
            }
            
            ValueModifierStack attackSpeedModifierStack = m_owner.GetAttackSpeedModifierStack();
            if (animToPlay != null)
            {
                // The speed is written to the animation state on every start, so a change in the
                // modifier stack takes effect on the next swing.
                m_spriteAnimation.GetAnimation(animToPlay).speed = (attackSpeedModifierStack != null ? attackSpeedModifierStack.Modify(m_data.m_attackSpeed) : m_data.m_attackSpeed);
                m_spriteAnimation.Play(animToPlay);
            }
        }
        else if (attackData.m_animationFront)
        {
            m_spriteAnimation.Play(attackData.m_animationFront.name);
        }

        // Play attack sound
        if (attackData.m_sound)
        {
            SystemAudio.Play(attackData.m_sound, m_owner.GetAttackSpawner(-1).transform );
        }

        m_attacking = true;
        m_attackCooldown = attackData.m_cooldown;

        // Only the hit that makes the combo wrap to 0 gets the extra combo cooldown.
        // GetNextAttackId(true) ignores the reset timer here. For example, three hits with 0.3
        // cooldown each and a comboCooldown of 1 give the third hit 1.3.
        if(m_data.m_attackOrderType == eAttackOrderType.Combo)
        {
            // Apply combo cooldown cooldown when over (and we are not in a combo)
            if (m_attackId != m_data.m_specialAttackId && GetNextAttackId(true) == 0)
            {
                m_attackCooldown += m_data.m_comboCooldown;
            }
        }

        ValueModifierStack cooldownStack = m_owner.GetCooldownModifierStack();
        if (cooldownStack != null)
        {
            // The speed scales the cooldown only when a cooldown stack exists. For example, a
            // modified value of 1.2 at speed 2 gives 0.6.
            m_attackCooldown = cooldownStack.Modify(m_attackCooldown) * (1.0f / m_data.m_attackSpeed);
        }

        m_attackCooldownTotal = m_attackCooldown;

        m_attackEffectSpawned = false;
    }

    /// <summary>
    /// Builds an offset, picks a base position from the spawn point, sets z and rotation, then
    /// spawns through the pool. The messages and the attach step all happen between SpawnBegin and
    /// SpawnFinalize.
    /// </summary>
    private GameObject SpawnEffect(DamageEffectData effectData, int effectId)
    {
        if(effectData.m_object == null)
        {
            return(null);
        }

        m_attackEffectSpawned = true;
        
        // Only the Node spawn point uses the spawn-node offset; every other spawn point starts
        // from a zero offset.
        Vector2 offset = (effectData.m_spawnPoint == DamageEffectData.eSpawnPoint.Node ? m_owner.GetAttackSpawnNode(effectId) : Vector2.zero);
        if (m_owner.GetFlipped( effectId ) && effectData.m_rotateOffsetX)
        {
            // A rotated X offset already faces the right way, so only the node offset is mirrored
            // here. Otherwise the mirror below flips the node and the X offset together.
            offset.x = -offset.x;
        }

        Vector3 scale = Vector3.one;

        float angle = effectData.m_angle.GetRandom();

        // With rotation on, the X offset is turned by the facing rotation; without it, the offset
        // is added along world X and mirrored further down.
        if( effectData.m_rotateOffsetX )
        {
            offset += (Vector2)(m_owner.GetFaceRotation( effectId ) * new Vector2(effectData.m_offsetX.GetRandom(), 0.0f));
           
        }
        else
        {
            offset.x +=effectData.m_offsetX.GetRandom();
        }
        offset += new Vector2(0, effectData.m_offsetY.GetRandom());

        // When flipped, the random angle is mirrored as well; for example, 30 becomes 330.
        if (m_owner.GetFlipped( effectId ))
        {
            if (!effectData.m_rotateOffsetX)
            {
                offset.x = -offset.x;
            }
            angle = 360.0f - angle;
        }

        // The weight is 1 minus the angular distance from straight up divided by 90, clamped.
        // Facing 90 gives the full offset, 45 gives half, and 0 or 180 give none.
        if (effectData.m_offsetAimUp != Vector2.zero )
        {
            Vector2 offsetAim = Vector2.Lerp(Vector2.zero, effectData.m_offsetAimUp, 1.0f - Mathf.Clamp01(Mathf.Abs(Mathf.DeltaAngle(90.0f, m_owner.GetFaceRotation( effectId ).eulerAngles.z)/90.0f)));
            if (m_owner.GetFlipped( effectId ))
            {
                offsetAim.x = -offsetAim.x;
            }
            offset += offsetAim;
        }

        if (effectData.m_offsetAimDown != Vector2.zero)
        {
            // The same weighting measured from straight down; a facing of 270 is 0 degrees from
            // -90 and gets the full offset.
            Vector2 offsetAim = Vector2.Lerp(Vector2.zero, effectData.m_offsetAimDown, 1.0f - Mathf.Clamp01(Mathf.Abs(Mathf.DeltaAngle(-90.0f, m_owner.GetFaceRotation( effectId ).eulerAngles.z)/-90.0f)));
            if (m_owner.GetFlipped( effectId ))
            {
                offsetAim.x = -offsetAim.x;
            }
            offset += offsetAim;
        }
        
        // A spawn point that no case below handles leaves the base position at the origin.
        Vector3 nodePosition = Vector3.zero;
        
        switch (effectData.m_spawnPoint)
        {
            case DamageEffectData.eSpawnPoint.Node:
            {
                nodePosition = m_owner.GetAttackSpawner(effectId).transform.position;
                break;
            }
            case DamageEffectData.eSpawnPoint.ClosestEnemy:
            {
                // A non-hero owner targets the hero while the hero is alive with an object;
                // otherwise the base stays at the origin.
                if(!m_owner.GetAttackSpawnerPlayer().IsHero)
                {
                    if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroPlayerData().IsAlive && SystemLevel.GetHeroPlayerData().GameObject != null)
                    {
                        nodePosition = SystemLevel.GetHeroPlayerData().GameObject.transform.position;
                    }
                }
                else
                {
                    // A hero owner targets the nearest living non-hero player and falls back to
                    // its own spawner position when none is found.
                    float closestDistSqr = float.MaxValue;
                    Vector2 closestPos = m_owner.GetAttackSpawner(effectId).transform.position;
                    nodePosition = closestPos;
                    for(int playerId = 0; playerId < SystemPlayers.GetMaxPlayers(); ++playerId)
                    {
                        if(m_owner.GetAttackSpawnerPlayer().Id == playerId)
                        {
                            continue;
                        }
                        PlayerData potentialPlayerData = SystemPlayers.GetPlayer(playerId);
                        if(!potentialPlayerData.IsHero && potentialPlayerData.IsAlive && potentialPlayerData.GameObject != null)
                        {
                            // Distances are always measured from the owner's spawner, because
                            // nodePosition is not changed inside the loop.
                            Vector2 heroToThis = (Vector2)potentialPlayerData.GameObject.transform.position - (Vector2)nodePosition;

                            float distSqr = heroToThis.sqrMagnitude;
                            if (distSqr < closestDistSqr)
                            {
                                closestDistSqr = distSqr;
                                closestPos = potentialPlayerData.GameObject.transform.position;
                            }
                        }
                    }
                    nodePosition = closestPos;
                }

                break;
            }
            case DamageEffectData.eSpawnPoint.RoomCenter:
            {
                nodePosition = Singleton<SystemLevel>.Get.GetCurrentRoomCenter();

                break;
            }
            case DamageEffectData.eSpawnPoint.RoomRandom:
            {
                nodePosition = Singleton<SystemLevel>.Get.CalcRandomPointInCurrentRoom(8.0f);

                break;
            }
        }

        // Objects without a DepthHandler keep the base z lowered by 10; objects with one start at
        // z 0.
        if (effectData.m_object.GetComponent<DepthHandler>() == null)
        {
            nodePosition.z -= 10;
        }
        else
        {
            nodePosition.z = 0;
        }

        // The offset has zero z, so this adds only x and y on top of the z chosen above.
        nodePosition = nodePosition + (Vector3)offset;
        
        scale.x *= effectData.m_scaleX.GetRandom();
        scale.y *= effectData.m_scaleY.GetRandom();

        Vector3 ea = m_owner.GetFaceRotation( effectId).eulerAngles;
        // The effect's rotation is the owner's facing plus the random, possibly mirrored, angle
        // about z.
        GameObject spawned = ExtentionsMethodsPool.SpawnBegin(effectData.m_object, nodePosition, Quaternion.Euler( ea.x, ea.y, ea.z + angle));
        // DamageSource records the attack index and per-swing id that OnAttackContact checks
        // later. The damage modifier stack is requested for the special attack only when the
        // special is the current attack.
        spawned.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(spawned, m_owner.GetAttackSpawner(effectId), m_owner.GetAttackSpawnerPlayer(), m_attackId, m_attackUId, m_owner.GetDamageModifierStack(m_data.m_specialAttackId == m_attackId), effectData.m_attach), SendMessageOptions.DontRequireReceiver);

        // A spawned object that has a Player component is set up as an AI tied to the owner's
        // player object.
        Player aiPlayer = spawned.GetComponent<Player>();
        if (aiPlayer != null)
        {
            aiPlayer.InitAsAI(m_owner.GetAttackSpawnerPlayer().GameObject);
        }

        // Pass on the critical hit info if this attack used it
        if (m_currentAttackCritStatus != null)
        {
            spawned.SendMessage(Constants.MSG_SETCRIT, m_currentAttackCritStatus, SendMessageOptions.DontRequireReceiver);
        }

        spawned.SendMessage(Constants.MSG_SETATTACKER, m_owner, SendMessageOptions.DontRequireReceiver);

        // Tell the spawner this happened
        GameObject ownerGO = m_owner.GetAttackSpawner(effectId);
        if (ownerGO != null)
        {
            ownerGO.SendMessage(Constants.MSG_ONOBJECTSPAWN, spawned, SendMessageOptions.DontRequireReceiver);
        }

        // Attached effects are moved each frame by Update to their own spawner plus this offset.
        // If flagged, they are despawned by EndAttackCleanup.
        if (effectData.m_attach)
        {
            tAttachedObject attachedObject = new tAttachedObject();
            attachedObject.m_object = spawned;
            attachedObject.m_destroyOnAnimEnd = effectData.m_destroyOnAnimEnd;
            attachedObject.m_offset = offset;
            attachedObject.m_effectId = effectId;
            m_attackAttachedEffects.Add(attachedObject);
        }

        ExtentionsMethodsPool.SpawnFinalize( spawned );
        return( spawned );
    }

    /// <summary>
    /// Picks the effect list again at spawn time, so a delayed effect uses whichever attack is
    /// current when its timer expires.
    /// </summary>
    private void SpawnDamageEffect(int effectId)
    {
        List<DamageEffectData> effectDataArray = m_data.m_attackDamageEffects;

        if (m_specialAttackOverride && m_attackId == m_data.m_specialAttackId)
        {
            effectDataArray = m_specialDamageEffects;
        }

        if (!effectDataArray.IsIndexValid(effectId))
        {
            Debug.LogWarning("No effect with id " + effectId + " in player " + m_owner.GetAttackSpawner(effectId).name);
            return;
        }

        SpawnEffect(effectDataArray[effectId], effectId);
    }

    /// <summary>
    /// Despawns the attached objects flagged for the end of an attack but leaves their entries in
    /// the list. It also opens the combo reset window and clears the indicator override.
    /// </summary>
    private void EndAttackCleanup()
    {
        // Anything attached that should be destroyed after an attack has finished?
        if (m_attackAttachedEffects != null)
        {
            foreach (var attachedObject in m_attackAttachedEffects)
            {
                if (attachedObject.m_object && attachedObject.m_destroyOnAnimEnd)
                {
                    attachedObject.m_object.SendMessage(MSG_SPAWNONDESTROY, SendMessageOptions.DontRequireReceiver);
                    ExtentionsMethodsPool.Despawn(attachedObject.m_object);
                }
            }
        }
        
        if (m_data.m_attackOrderType == eAttackOrderType.Combo)
        {
            m_comboResetTimer = m_data.m_comboResetTime;
        }

            
        SetDirectionIndicatorEnabled(false);

        m_attacking = false;
    }

    /// <summary>
    /// Adds animations by name only if they are missing, so a clip shared by several attacks is
    /// added once.
    /// </summary>
    private void AddAttackAnims(AttackData attackData)
    {
        if(attackData.m_animationFront)
        {
            if (m_spriteAnimation.GetAnimation(attackData.m_animationFront.name) == null)
                m_spriteAnimation.AddAnimation(attackData.m_animationFront);
        }

        foreach (var animAngle in attackData.m_animAngles)
        {
            if (animAngle.m_animation)
            {
                if (m_spriteAnimation.GetAnimation(animAngle.m_animation.name) == null)
                    m_spriteAnimation.AddAnimation(animAngle.m_animation);
            }
        }
    }

    private void RemoveAttackAnims(AttackData attackData)
    {
        if (attackData.m_animationFront)
        {
            m_spriteAnimation.RemoveAnimation(attackData.m_animationFront);
        }

        foreach (var animAngle in attackData.m_animAngles)
        {
            if (animAngle.m_animation)
            {
                m_spriteAnimation.RemoveAnimation(animAngle.m_animation);
            }
        }
    }

    /// <summary>
    /// Spawns the indicator once, at z -20, at the spawn node; passing false despawns it and clears
    /// the reference.
    /// </summary>
    private void SetUpDirectionIndicator(bool enabled)
    {
        // If it's enabled but has not been setup
        if ( enabled )
        {
            if ( m_directionIndicator == null )
            {
                Vector3 pos = m_owner.GetAttackSpawnNode(-1) + (Vector2)m_owner.GetAttackSpawner(-1).transform.position;
                pos.z = -20.0f;
                m_directionIndicator = ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_prefabAttackDirectionIndicator, pos, Quaternion.identity);
            }
        }
        else if ( m_directionIndicator != null )
        {
            ExtentionsMethodsPool.Despawn(m_directionIndicator);
            m_directionIndicator = null;
        }
    }

    /// <summary>
    /// Read by Update only when the data enables the indicator.
    /// </summary>
    public void SetAllowDirectionIndicator( bool allow )
    {
        m_allowDirectionIndicator = allow;
    }

    /// <summary>
    /// Passing true creates the indicator if needed and keeps it shown even when the data disables
    /// it. Passing false hides it at once unless the data enables it.
    /// </summary>
    public void SetDirectionIndicatorEnabled( bool enabled )
    {
        if (enabled)
        {
            SetUpDirectionIndicator(enabled);
        }
        m_directionIndicatorOverride = enabled;
        if (m_directionIndicator != null && !m_directionIndicatorEnabled && !m_directionIndicatorOverride && m_directionIndicator.activeSelf)
        {
            m_directionIndicator.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns with effect id -1, so the owner's default spawner and node are used.
    /// </summary>
    public GameObject SpawnEffect(DamageEffectData effectData)
    {
        return(SpawnEffect(effectData, -1));
    }

    /// <summary>
    /// Runs the normal end-of-attack cleanup, then despawns the indicator.
    /// </summary>
    public void OnOwnerDestroyed()
    {
        EndAttackCleanup();

        if(m_directionIndicator != null)
        {
            ExtentionsMethodsPool.Despawn(m_directionIndicator);
        }
    }

    /// <summary>
    /// A class rather than a struct, so the code works on each list entry by reference.
    /// </summary>
    private class tAttachedObject
    {
        public GameObject m_object;
        public Vector3 m_offset;        
        public bool m_destroyOnAnimEnd;
        public int m_effectId = -1;
    }

    /// <summary>
    /// Timer and effect id for the one delayed effect that StartAttack can schedule and Update
    /// spawns.
    /// </summary>
    private float m_attackEffectDelayTimer = 0.0f;
    int m_attackEffectDelayId = -1;

	private bool m_attacking;
    Status m_currentAttackCritStatus;

    private GameObject m_directionIndicator;
    private bool m_allowDirectionIndicator;
    private bool m_directionIndicatorOverride;
    private bool m_directionIndicatorEnabled;

    private bool m_specialAttackOverride;
    /// <summary>
    /// Effect list used for the special attack while the override is set; RemoveSpecialAttack sets
    /// it to null.
    /// </summary>
    public List<DamageEffectData> m_specialDamageEffects;

    bool m_attackEffectSpawned;
    
    static readonly string MSG_SPAWNONDESTROY = "MsgSpawnOnDestroy";
}

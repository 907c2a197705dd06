/*
 * Holds inspector-set data for a status effect: naming and weapon fields, damage over time,
 * movement and attack blocks, tint colours, player modifiers and replacement animations. Status is
 * a MonoBehaviour whose virtual OnAdd lets a subclass refuse to be applied. ActiveStatus is a
 * plain class pairing one Status with the per-object values that change while it is applied.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A status keeps track of an attached GameObject's state
/// It can be used to modify a character or prop
/// </summary>
public class Status : MonoBehaviour
{
    [SerializeField] public string m_displayNamePrefix = string.Empty;
    [SerializeField] public string m_description = "Critical hit";
    [SerializeField] public string m_class = string.Empty;
    [SerializeField] public float m_weaponCost = 100f;

    [SerializeField] public bool m_stacks = true;

    [SerializeField] public string[] m_weaponNames = null;
    
    [SerializeField] public DamageEffectData[] m_effects = null;
    [SerializeField] public DamageEffectData m_effectOnRemove = null;

    [SerializeField] public float m_duration = 0f;
    [SerializeField] public float m_damage = 0f;
    [SerializeField] public float m_damageRate = 0f;
    [SerializeField] public DamageEffectData m_damageEffect = null;

    [SerializeField] public bool m_preventAttack = false;
    [SerializeField] public bool m_preventMove = false;
    [SerializeField] public UnityEngine.Color m_tintColour = UnityEngine.Color.black;
    [SerializeField] public UnityEngine.Color m_damageEffectTintColor = UnityEngine.Color.white;

    [SerializeField] public List<PlayerModifier> m_modifiers = null;

    [SerializeField] public exSpriteAnimClip m_idleAnim = null;
    [SerializeField] public exSpriteAnimClip m_runAnim = null;
    [SerializeField] public exSpriteAnimClip m_knockbackAnim = null;

    [SerializeField] public AnimationClip m_unityIdleAnim = null;
    [SerializeField] public AnimationClip m_unityRunAnim = null;

    [SerializeField] public bool m_botShouldRunAway = false;

    //! return true to add status to player/object
    //! return false to stop
    public virtual bool OnAdd( GameObject gameObject, PlayerData playerData ) 
    {
        // The base accepts every add and ignores its arguments, so only an override can reject
        // one.
        return true; 
    }
}

/// <summary>
/// A status active on an object
/// </summary>
public class ActiveStatus
{
    /// <summary>
    /// m_data refers to the Status configuration; the fields below it are runtime state for this
    /// one application.
    /// </summary>
    public Status m_data;
    public float m_timeActive = 0f;
    public float m_prevHealth = -1f;
    public GameObject[] m_effects = null;
    public DamageSource m_damageSource = null;
    public TimedList<string> m_sources = new TimedList<string>();
}

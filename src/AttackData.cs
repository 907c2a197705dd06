using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One attack of a set: its animations, sounds, cooldown, how it moves and pushes the attacker,
/// and how bots use it.
/// </summary>
[System.Serializable]
public class AttackData
{
	public exSpriteAnimClip m_animationFront;
	/// <summary>
	/// Clips used instead of the front one when the input angle lies in their range.
	/// </summary>
	public List<AnimAngle> m_animAngles = new List<AnimAngle>();
	public AudioCue m_sound;
	public AudioCue m_soundContact;
	public float m_cooldown;
	public float m_moveInputRatioMin;
	public float m_moveInputRatioMax;
	public bool m_stopOnContact;
	/// <summary>
	/// Push back on the attacker when the attack hits, for m_pushTime seconds.
	/// </summary>
	public float m_pushOnContact;
	public float m_pushTime;
	public BotAttackData m_botData = new BotAttackData();
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Attack spawner (& connects to attacks as owner)
/// </summary>
public class EffectSpawner : MonoBehaviour, IAttacksOwner
{
	/// <summary>
	/// Local spawn offset returned for every effect id.
	/// </summary>
	[SerializeField] private Vector2				m_spawnNode = Vector2.zero;
	[SerializeField] private List<DamageEffectData>	m_effects = new List<DamageEffectData>(1);

	// Implementation
	private Attacks m_attacks = new Attacks();
	
	public Vector2 GetAttackSpawnNode( int forEffectId ) { return m_spawnNode; }
	public Quaternion GetFaceRotation( int forEffectId ) { return transform.rotation; }
	public bool GetFlipped( int forEffectId ) { return transform.lossyScale.x < 0f; }
	public GameObject GetAttackSpawner( int forEffectId ) { return gameObject; }
	/// <summary>
	/// Null player and modifier stacks mean effects spawned here carry no player stats.
	/// </summary>
	public PlayerData GetAttackSpawnerPlayer() { return null; }
	public ValueModifierStack GetDamageModifierStack( bool isSpecial ) { return null; }
	public ValueModifierStack GetCooldownModifierStack( bool isSpecial ) { return null; }
	public ValueModifierStack GetAttackSpeedModifierStack( bool isSpecial ) { return null; }
	public bool GetSpawnCooldownEffect() { return false; }
	
	/// <summary>
	/// Use this for initialization
	/// </summary>
	private void Start()
	{
		// Initialise attacks with owner refs and data
		Attacks.PlayerAttacksData playerAttacks = new Attacks.PlayerAttacksData();
		// The attack list is empty, so ids passed by animation events index into m_effects.
		playerAttacks.m_attacks = new List<AttackData>(); // No attacks, only effects
		playerAttacks.m_attackDamageEffects = m_effects; // Only effects
		m_attacks.Initialise( this, playerAttacks );
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		m_attacks.Update();
	}
	
	/// <summary>
	/// Anim regular attack - just starts the effect as an effcet
	/// </summary>
	private void AnimAttack( int effectId )
	{
		// Handled the same as AnimEffect; both start the effect by id.
		m_attacks.StartAttack( effectId );
	}

	/// <summary>
	/// Anim this instance.
	/// </summary>
	private void AnimEffect( int effectId )
	{
		// Start the effect directly as an effect
		m_attacks.StartAttack( effectId );
	}
}

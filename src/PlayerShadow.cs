/*
 * Shows a shadow sprite under a player whose animation reflects two per-frame flags: whether the
 * attack-cooldown indicator should show, and whether a special is ready. SpawnOnPlayer is called
 * on the prefab and spawns a pooled copy parented to the player. Update on that copy polls the
 * player, and only when either flag changes does it spawn or despawn the special-effect object and
 * pick a new clip. A newly spawned effect gets a short fade-in coroutine that tints it and changes
 * its alpha, and every despawn goes through DespawnSpecialEffect, which first undoes that fade-in.
 * HideEffects and ShowEffects pause all of this.
 */
using UnityEngine;
using System.Collections;

public class PlayerShadow : MonoBehaviour
{
	[SerializeField]
	private exSpriteAnimClip m_animDefault;
	
	[SerializeField]
	private exSpriteAnimClip m_animCooldown;
	
	[SerializeField]
	private exSpriteAnimClip m_animSpecial;
	
	[SerializeField]
	private exSpriteAnimClip m_animCooldownSpecial;
	
	[SerializeField]
	private GameObject m_prefabSpecialEffect;
	
	[SerializeField]
	private Color m_specialEffectStartTint = Color.white;
	
	[SerializeField]
	private float m_specialEffectStartAlpha = 1f;
	/// <summary>
	/// Sentinel for the fade-in: -1 means none is pending, while zero or more is the effect's own
	/// alpha, saved by CoroutineSpecialEffectSpawn so the cleanup can restore it.
	/// </summary>
	float m_specialEffectNormalAlpha = -1f;
	
	Player m_player;
	
	Attacks m_attacks;
	
	exSpriteAnimation m_anim;
	
	GameObject m_specialEffect;
	
	bool m_cooldown; // Effect showing for attack cooldown
	bool m_special;  // Effect showing for special charges
	
	bool m_effectsHidden;
	
	public void SpawnOnPlayer( Player plr )
	{
		GameObject shadowObj;
		
		// Runs on the prefab. The copy is placed at the player's x and y with z fixed at 90 and
		// parented to the player, and only the copy receives m_player.
		shadowObj = ExtentionsMethodsPool.Spawn( gameObject, new Vector3( plr.transform.position.x, plr.transform.position.y, 90f ), 
												Quaternion.identity, plr.transform );
		if( shadowObj )
		{
			shadowObj.GetComponent<PlayerShadow>().m_player = plr;
		}
	}
	
	// Used when transitioning
	public void HideEffects()
	{
		m_effectsHidden = true;
		
		if( m_specialEffect != null )
		{
			DespawnSpecialEffect();
		}
		
		// Clearing both flags means that, after ShowEffects, a player still on cooldown or with a
		// special ready shows up as a change on the next Update, which respawns the effect and
		// replays the matching clip.
		m_cooldown = false;
		m_special = false;
	}
	public void ShowEffects()
	{
		m_effectsHidden = false;
	}
	
	// Use this for initialization
	void Start()
	{
		m_anim = GetComponent<exSpriteAnimation>();
		
		if( m_anim )
		{
			if( m_animDefault )
			{
				m_anim.AddAnimation( m_animDefault );
			}
			if( m_animCooldown )
			{
				m_anim.AddAnimation( m_animCooldown );
			}
			if( m_animSpecial )
			{
				m_anim.AddAnimation( m_animSpecial );
			}
			if( m_animCooldownSpecial )
			{
				m_anim.AddAnimation( m_animCooldownSpecial );
			}
			
			m_anim.Play( m_anim.animations[0].name );
		}
	}
	
	void OnDisable()
	{
		// Cleanup effects
		if( m_specialEffect != null )
		{
			// Restores the tint and alpha if a fade-in was cut short by disabling; m_specialEffect
			// is not cleared here.
			CoroutineSpecialEffectSpawnCleanup( null, null );
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		if( m_effectsHidden )
		{
			return;
		}
		
		if( m_specialEffect != null )
		{
			// Check if parent transform is flipped so we can flip the effect.
			// Hard coded to only flip on the scale x
			bool parentFlip = ( transform.parent.localScale.x < 0f );
			// Keeps the sign of the effect's x scale matching the parent's, e.g. a parent at -1
			// and an effect at 2 turns the effect to -2.
			bool effectFlip = ( m_specialEffect.transform.localScale.x < 0f );
			if( parentFlip != effectFlip )
			{
				// Flip special effect
				m_specialEffect.transform.localScale = new Vector3( -m_specialEffect.transform.localScale.x,
																	m_specialEffect.transform.localScale.y,
																	m_specialEffect.transform.localScale.z );
			}
		}
		
		// Refreshed every frame because GetShowCooldown reads m_attacks.
		m_attacks = m_player.GetAttackComponent();
		// With no player data the effect is removed and the default clip restored, but m_cooldown
		// and m_special keep their last values.
		if( m_player.GetPlayerData() == null )
		{
			if( m_specialEffect != null )
			{
				DespawnSpecialEffect();
				
				if( m_anim.IsPlaying( m_animDefault.name ) == false )
				{
					m_anim.Play( m_animDefault.name );
				}
			}
		}
		else if( m_anim != null && m_player.GetPlayerData() != null )
		{
			// Previous values are kept so that effect spawning and clip changes happen only on a
			// transition, not every frame.
			bool prevCooldown = m_cooldown;
			bool prevSpecial = m_special;
			
			m_cooldown = GetShowCooldown();
			m_special = m_player.GetSpecialReady( Constants.Get.m_buttonQueueTimerSpecial );
			
			if( m_cooldown != prevCooldown ||
				m_special != prevSpecial )
			{
				if( m_prefabSpecialEffect != null )
				{
					if( ( m_special == false ) && prevSpecial == true )
					{
						// Remove special effect
						if( m_specialEffect != null )
						{
							DespawnSpecialEffect();
						}
					}
					else if( m_special && ( prevSpecial == false ) )
					{
						// Add special effect
						m_specialEffect = ExtentionsMethodsPool.Spawn( m_prefabSpecialEffect, (Vector3)(Vector2)m_player.transform.position, 
										Quaternion.identity, m_player.transform );
						// The (Vector3)(Vector2) cast above puts the effect at z 0. The fade-in
						// starts only after the effect is stored in m_specialEffect, which the
						// coroutine reads.
						StartCoroutine( CoroutineSpecialEffectSpawn() );
					}
				}
				
				// Priority is cooldown-and-special, then special, then cooldown, then default, and
				// a state whose clip is unassigned falls through: cooldown and special both true
				// with no m_animCooldownSpecial plays m_animSpecial.
				string anim = null;
				if( m_cooldown && m_special && m_animCooldownSpecial != null )
				{
					anim = m_animCooldownSpecial.name;
				}
				else if( m_special && m_animSpecial != null )
				{
					anim = m_animSpecial.name;
				}
				else if( m_cooldown && m_animCooldown != null )
				{
					anim = m_animCooldown.name;
				}
				else
				{
					anim = m_animDefault.name;
				}
				
				if( m_anim.IsPlaying( anim ) == false )
				{
					m_anim.Play( anim );
				}
			}
		}
	}
	
	/// <summary>
	/// After one frame it saves the sprite's alpha, applies the start alpha and start tint, and
	/// flashes the player's special-shadow colour for 0.3 seconds at a 0.15 rate. After another 0.3
	/// seconds it restores tint and alpha and resets the sentinel.
	/// </summary>
	private IEnumerator CoroutineSpecialEffectSpawn()
	{
		// Wait one frame so that the effect object doesn't use the spawner's color tinter
		yield return Wait.WaitForEndOfFrame( this );
		
		if( m_specialEffect != null )
		{
			ColorTinter tinter = m_specialEffect.GetComponent<ColorTinter>();
			exSprite sprite = m_specialEffect.GetComponent<exSprite>();
			// If either component is missing the sentinel stays -1, so the later cleanup returns
			// at once.
			if( sprite != null && tinter != null)
			{
				m_specialEffectNormalAlpha = sprite.color.a;
				sprite.color = sprite.color.WithAlpha( m_specialEffectStartAlpha );
				tinter.AddTint( m_specialEffectStartTint ); 
				
				ColorTinter.FlashTintData data = new ColorTinter.FlashTintData();
				data.m_colour = m_player.GetPlayerData().Setup.m_colorSpecialShadowEffect;
				data.m_duration = 0.3f;
				data.m_rate = 0.15f;
				tinter.StartFlash( data );
			}
			
			// If DespawnSpecialEffect runs during this wait it resets the sentinel to -1, so the
			// cleanup below returns early instead of touching the pooled object.
			yield return Wait.WaitForTime( this, 0.3f );
			CoroutineSpecialEffectSpawnCleanup( tinter, sprite );
			m_specialEffectNormalAlpha = -1f;
		}
	}
	// Ends a running fade-in first, so the pooled effect keeps its own tint and alpha.
	private void DespawnSpecialEffect()
	{
		// Cleanup must come before the despawn because it reads m_specialEffect to find the tinter
		// and sprite.
		CoroutineSpecialEffectSpawnCleanup( null, null );
		m_specialEffectNormalAlpha = -1f;
		ExtentionsMethodsPool.Despawn( m_specialEffect );
		m_specialEffect = null;
	}
	
	/// <summary>
	/// Removes the start tint and puts back the saved alpha, looking up any null argument on the
	/// current effect. It returns at once when the sentinel shows no fade-in pending, and callers
	/// reset the sentinel themselves afterwards.
	/// </summary>
	private void CoroutineSpecialEffectSpawnCleanup( ColorTinter tinter, exSprite sprite )
	{
		// Operation already cleaned up
		if( m_specialEffectNormalAlpha < 0f )
		{
			return;
		}
		
		if( m_specialEffect != null )
		{
			if( tinter == null )
			{
				tinter = m_specialEffect.GetComponent<ColorTinter>();
			}
			
			if( sprite == null )
			{
				sprite = m_specialEffect.GetComponent<exSprite>();
			}
			
			if( sprite != null && tinter != null )
			{
				tinter.RemoveTint( m_specialEffectStartTint );
				sprite.color = sprite.color.WithAlpha( m_specialEffectNormalAlpha );
			}
		}
	}
	
	/// <summary>
	/// Never shows for AI or without an attack component. In a combo it shows only once the player
	/// has left the attack state; outside a combo it also shows as soon as the current attack has
	/// spawned its effect.
	/// </summary>
	private bool GetShowCooldown()
	{
		if( m_player == null || m_player.GetIsAI() )
		{
			return false;
		}
		
		if( m_attacks == null )
		{
			return false;
		}
		
		bool ready = false;
		if( m_attacks.GetInCombo() == true )
		{
			ready = ( m_player.GetInAttackState() == false );
		}
		else
		{
			ready = m_attacks.GetHasCurrAttackSpawnedEffect() || ( m_player.GetInAttackState() == false );
		}
		
		// Short cooldowns are ignored, and the indicator turns off just before the cooldown ends:
		// with a lookahead of 0.2, 0.3 seconds remaining shows it and 0.1 hides it.
		ready &= ( m_attacks.GetCooldownTime() > Constants.Get.m_attackCooldownEffectMinTime );
		
		return ready &&
				( m_attacks.GetCooldownTimeRemaining() > Constants.Get.m_attackCooldownEffectLookahead );
	}
	
}

/*
 * A collectable powerup that, once taken, exists as a token trailing its player and fires effects,
 * modifiers and special attacks through an AnimStateMachine. Collect is called on the prefab: it
 * records the powerup in the player's game data, spawns an in-play copy and binds that copy with
 * SetPlayer. Each frame the copy's Update recomputes m_requirementsMet from the player's state and
 * springs the token toward the player plus an offset point. UpdateState moves between Idle, Ready
 * and Activate using that flag and a timer, while the On* hooks, OnEnterState and OnExitState
 * trigger activation and add or remove modifiers keyed by the object's name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Effect data extended with where an effect spawns from and how it faces; the per-index getters on
/// Powerup read these fields.
/// </summary>
[System.Serializable]
public class DamageEffectDataPowerup : DamageEffectData
{
	public Powerup.eEffectSpawnPosition m_effectSpawnFrom;
	public Powerup.eEffectSpawnOrientation m_effectSpawnOrientation = Powerup.eEffectSpawnOrientation.ePlayer;
}

public class Powerup : MonoBehaviour, IAttacksOwner, IPurchasable
{
	public enum eEffectSpawnPosition
	{
		eToken,
		ePlayer,
		ePlayerFeet,
		eContactPointTODO,
	}
	public enum eEffectSpawnOrientation
	{
		eToken,
		ePlayer,
		eTokenToPlayer,
		ePlayerToToken,
		eFixedTODO,
	}
	/// <summary>
	/// Controls repeat collection in Collect. NoStack does nothing visible if the player already
	/// owns it, Stack adds it again, and Swap replaces the player's swappable powerup and updates
	/// the special attack.
	/// </summary>
	public enum eStackType
	{
		NoStack,
		Stack,
		Swap,
	}	
	/// <summary>
	/// Tuning for the token's trailing motion in Update: spring acceleration, drag, sine wobble,
	/// offset points cycled on a timer, and facing flips.
	/// </summary>
	[System.Serializable]
	public class TokenMovementData
	{
		public bool m_tokenRotateWithPlayer = false;
		public float m_tokenAcceleration = 400f;
		public float m_tokenMaxSpeed = 80f;
		public float m_tokenDampeningDist = 20f;
		
		public bool m_tokenFlipWithPlayer = true;
		public float m_faceMoveDirAtSpeed = 10f;
		
		public MinMaxRange m_tokenSinX = new MinMaxRange();
		public MinMaxRange m_tokenSinDeltaX = new MinMaxRange();
		public MinMaxRange m_tokenSinY = new MinMaxRange();
		public MinMaxRange m_tokenSinDeltaY = new MinMaxRange();
		
		public List<Vector2> m_tokenOffsetPoints = new List<Vector2>();
		public bool m_tokenOffsetOrdered = true;
		public MinMaxRange m_tokenOffsetTime = new MinMaxRange(0f);
	}
	/// <summary>
	/// Trigger for moving Ready to Activate. Time uses the countdown in UpdateState, the others use
	/// the matching On* hook, and DontActivate is never triggered here.
	/// </summary>
	public enum eActivateOn
	{
		DontActivate,
		Time,
		Attack,
		Special,
		HitEnemy,
		Damaged,
		Death,
		FriendlyFire,
	}
	
	[SerializeField] public string m_displayName = string.Empty;
	[SerializeField] public string m_description = string.Empty;
	[SerializeField] public float m_cost = 0;
	[SerializeField] private exSpriteAnimClip m_animPurchasableBubble = null;
	[SerializeField] private exSpriteAnimClip m_guiIcon = null;
	[SerializeField] private eStackType m_stackType = eStackType.NoStack;
	
	[SerializeField] private eActivateOn m_activateOn = eActivateOn.DontActivate;
	[SerializeField] private MinMaxRange m_activateOnTime = new MinMaxRange(0f);
	/// <summary>
	/// None skips the floor check in Update.
	/// </summary>
	[SerializeField] private FloorZone.eType m_requireFloorType = FloorZone.eType.None;
	/// <summary>
	/// This window is checked only when Min or Max is above zero; current health must lie inside it
	/// inclusively.
	/// </summary>
	[SerializeField] private MinMaxRange m_requireHealth = new MinMaxRange(0f, 100f);
	[SerializeField] private bool m_requireFullHealth = false;
	[SerializeField] private bool m_requireNonFullHealth = false;
	[SerializeField] private bool m_requireBleeding = false;
	/// <summary>
	/// A value of zero disables the distance check; positive values require the token to be within
	/// this distance of the player.
	/// </summary>
	[SerializeField] private float m_requiredDistance = 0f;
	/// <summary>
	/// Negative disables the check; otherwise the value passes through the player's PowerupCooldown
	/// modifier before being compared with idle time.
	/// </summary>
	[SerializeField] private float m_requiredIdleTime = -1f;
	
	[SerializeField] private bool m_effectSpawnOnActivate = false;
	[SerializeField] public List<DamageEffectDataPowerup> m_effects = new List<DamageEffectDataPowerup>();
	
	/// <summary>
	/// When both flags are false, Collect adds the modifiers at once; otherwise OnEnterState adds
	/// them on entering Ready or Activate.
	/// </summary>
	[SerializeField] private bool m_modifiersRequireReady = false;
	[SerializeField] private bool m_modifiersRequireActivate = false;
	[SerializeField] private List<PlayerModifier> m_modifiers = new List<PlayerModifier>();
	
	[SerializeField] private MsgParams m_messageParams;
	[SerializeField] private bool m_messageOnActivate = false;
	[SerializeField] private string m_message = string.Empty;
	
	[SerializeField] private AttackData m_specialAttack;
	/// <summary>
	/// For Special-triggered powerups, Start overwrites this with the sum of three state transition
	/// times.
	/// </summary>
	[SerializeField] private float m_specialAttackChargeTime = 0f;
	[SerializeField] private List<DamageEffectData> m_specialAttackDamageEffects = new List<DamageEffectData>(0);
		
	[SerializeField] private TokenMovementData m_tokenMovement = new TokenMovementData();
	/// <summary>
	/// GetMovementData uses this instead of m_tokenMovement in Ready or in Activate/Active,
	/// depending on the two flags below.
	/// </summary>
	[SerializeField] private TokenMovementData m_tokenMovementAlt;
	[SerializeField] private bool m_tokenMoveAltWhenReady = false;
	[SerializeField] private bool m_tokenMoveAltWhenActive = false;	
	
	[SerializeField] public bool m_shouldBotPurchase = true;
	/// <summary>
	/// These bot flags are handed to BotHero in SetPlayer.
	/// </summary>
	[SerializeField] private bool m_botMoveToUse = false;	
	[SerializeField] private bool m_botUseLikeSpecial = false;
	[SerializeField] private bool m_botUseDefensivly = false;
	[SerializeField] private bool m_botUseOnRetreat = false;
	[SerializeField] private bool m_botUseToGetToEnemy = false;
	[SerializeField] private MinMaxRange m_botExtraCooldown = new MinMaxRange(0f);
		
	private Player m_player = null;
	/// <summary>
	/// Runs the m_effects attacks. Start initialises it with this as owner, Update ticks it, and
	/// StartAttack indices refer to m_effects entries.
	/// </summary>
	private Attacks m_playerAttacks = new Attacks();
	
	private AnimStateMachine m_states = null;
	private exSprite m_sprite = null;
	
	/// <summary>
	/// Token motion state. m_currPosition is the sprung position, and m_targetPosition is the
	/// player position plus the current offset point.
	/// </summary>
	private Vector2 m_targetPosition = Vector2.zero;
	private Vector2 m_currPosition = Vector2.zero;
	private Vector2 m_velocity = Vector2.zero;
	private float m_tokenOffsetTimer = 0f;
	private int m_tokenOffsetPoint = 0;
	
	private float m_timer = 0f;
	private float m_activateTimer = 0f;
	/// <summary>
	/// Recomputed at the start of every Update and read by UpdateState.
	/// </summary>
	private bool m_requirementsMet = false;
	/// <summary>
	/// False when the sprite was missing or disabled at Start; in that case Update never toggles
	/// hero visibility.
	/// </summary>
	private bool m_hasSprite = true;
	
	/// <summary>
	/// State ids are cached in Start and read 0 until then.
	/// </summary>
	private int m_stateReady = 0;
	private int m_stateIdle = 0;
	private int m_stateActivate = 0;
	private int m_stateActive = 0;
	
	/// <summary>
	/// Snaps the token onto the player, caches its Player and gives bot tuning to a BotHero if one
	/// exists; null only unbinds.
	/// </summary>
	public void SetPlayer(GameObject player)
	{
		if (player != null)
		{
			transform.position = player.transform.position;
			m_player = player.GetComponent<Player>();
			
			BotHero bot = player.GetComponent<BotHero>();
			
			if (bot)
			{
				bot.SetPowerupData(m_botExtraCooldown, m_botMoveToUse, m_botUseLikeSpecial, m_botUseDefensivly, m_botUseOnRetreat, m_botUseToGetToEnemy);
			}
		}
		else
		{
			m_player = null;
		}
	}
	
	public exSpriteAnimClip GetGUIIcon()
	{
		return m_guiIcon;
	}
	
	/// <summary>
	/// Called on the prefab. It returns the swappable prefab read from GameData before this powerup
	/// is added, or null for a null player.
	/// </summary>
	public Powerup Collect(PlayerData player, bool debug = false)
	{
		Powerup returnPrefab = null;
		
		if (player == null)
		{
			return null;
		}
		
		Powerup prefab = player.GameData.GetPowerupSwappablePrefab();
		
		// NoStack is skipped entirely when the player already has it, e.g. collecting a NoStack
		// powerup a second time adds nothing.
		bool showCollected = (m_stackType != eStackType.NoStack || player.GameData.HasPowerup(this) == false);
		
		if (showCollected)
		{
			// The debug flag forces swap behaviour whatever the stack type.
			bool swapPowerup = (m_stackType == eStackType.Swap || debug == true);
			
			// The spawned copy is bound to the player, and the old swappable instance is despawned
			// only when a copy was actually made.
			if (player.GameObject != null)
			{
				//show powerup visuals on player
				GameObject powerupInPlay = this.gameObject.Spawn((Vector2)player.GameObject.transform.position, Quaternion.identity);
				returnPrefab = powerupInPlay.GetComponent<Powerup>();
				
				if (returnPrefab != null)
				{
					returnPrefab.SetPlayer(player.GameObject);
					
					if (swapPowerup == true && player.GameData.GetPowerupSwappable() != null)
					{
						player.GameData.GetPowerupSwappable().gameObject.Despawn();
					}
				}
			}
			
			if (swapPowerup == true)
			{
				//swap powerup for new one
				prefab = player.GameData.GetPowerupSwappablePrefab();
				
				if (prefab != null)
				{
					// Modifiers are keyed by object name, so the old prefab's name removes exactly
					// what it added.
					player.GameData.RemoveModifiers(prefab.name);
				}
				
				player.GameData.AddPowerupSwappable(this, returnPrefab);
			}
			else
			{
				player.GameData.AddPowerup(this, returnPrefab);
			}				
			
			// Ungated modifiers are added now; gated ones are added later by the spawned copy's
			// OnEnterState.
			if (m_modifiersRequireReady == false && m_modifiersRequireActivate == false)
			{
				//enable modifiers
				foreach (PlayerModifier mod in m_modifiers)
				{
					if (mod != null)
					{
						player.GameData.AddModifier(name, mod);
					}
				}
			}
		}
		
		// For Swap powerups on a hero, the special attack follows the newest swap: it is set when
		// this powerup has a front animation and cleared otherwise.
		if (player.GameObject != null && m_stackType == eStackType.Swap && player.IsHero == true)
		{
			if (m_specialAttack.m_animationFront != null)
			{
				player.GameObject.GetComponent<Player>().GetAttackComponent().SetSpecialAttack(m_specialAttack, m_specialAttackDamageEffects);
			}
			else
			{
				player.GameObject.GetComponent<Player>().GetAttackComponent().RemoveSpecialAttack();
			}
		}
		
		return prefab;
	}
	
	/// <summary>
	/// Each On* hook queues Activate only when m_activateOn matches and the state is Ready; calls
	/// in other states are dropped. Start must already have cached m_states.
	/// </summary>
	public void OnAttack()
	{
		if (m_activateOn == eActivateOn.Attack)
		{
			if (m_states.GetState() == m_stateReady)
			{
				m_states.SetState("Activate");
			}
		}
	}
	
	public void OnSpecial()
	{
		if (m_activateOn == eActivateOn.Special)
		{
			if (m_states.GetState() == m_stateReady)
			{
				m_states.SetState("Activate");
			}
		}
	}
	
	public void OnHitEnemy()
	{
		if (m_activateOn == eActivateOn.HitEnemy)
		{
			if (m_states.GetState() == m_stateReady)
			{
				m_states.SetState("Activate");
			}
		}
	}
	
	public void OnDamaged()
	{
		if (m_activateOn == eActivateOn.Damaged)
		{
			if (m_states.GetState() == m_stateReady)
			{
				m_states.SetState("Activate");
			}
		}
	}
	
	public void OnDeath()
	{
		if (m_activateOn == eActivateOn.Death)
		{
			if (m_states.GetState() == m_stateReady)
			{
				m_states.SetState("Activate");
			}
		}
	}
	
	public void OnFriendlyFire()
	{
		if (m_activateOn == eActivateOn.FriendlyFire)
		{
			if (m_states.GetState() == m_stateReady)
			{
				m_states.SetState("Activate");
			}
		}
	}
	
	/// <summary>
	/// True for Special-triggered powerups, or whenever a special attack with a front animation is
	/// configured.
	/// </summary>
	public bool HasSpecialAttack()
	{
		return (m_activateOn == eActivateOn.Special || m_specialAttack.m_animationFront != null);
	}
	
	/// <summary>
	/// While a Special-triggered powerup sits in Ready, the charge is a token 0.1 s; otherwise it
	/// is the time set in Start or in the inspector.
	/// </summary>
	public float GetSpecialChargeTime()
	{
		if (m_activateOn == eActivateOn.Special && m_states != null && m_states.GetState() == m_stateReady)
		{
			return 0.1f;
		}
		
		return m_specialAttackChargeTime;
	}
	
	public bool GetSpecialReady()
	{
		return (m_activateOn == eActivateOn.Special && m_states.GetState() == m_stateReady);
	}
	
	/// <summary>
	/// This does nothing without a front animation; unlike Collect it never removes an existing
	/// special attack.
	/// </summary>
	public void AddSpecialAttackToPlayer(Attacks attackComponent)
	{
		if (m_specialAttack.m_animationFront != null)
		{
			attackComponent.SetSpecialAttack(m_specialAttack, m_specialAttackDamageEffects);
		}
	}
	
	/// <summary>
	/// A non-negative forEffectId must index m_effects. A negative id, eFixedTODO, or a
	/// player-relative mode with no player gives identity. eToken faces along the token's velocity.
	/// </summary>
	public Quaternion GetFaceRotation(int forEffectId)
	{
		if (forEffectId >= 0)
		{
			if (m_effects[forEffectId].m_effectSpawnOrientation == eEffectSpawnOrientation.ePlayer && m_player != null)
			{
				return m_player.GetFaceRotation(forEffectId);
			}
			else if (m_effects[forEffectId].m_effectSpawnOrientation == eEffectSpawnOrientation.eToken)
			{
				return Utils.GetDirectionRotation(m_velocity.normalized);
			}
			else if (m_effects[forEffectId].m_effectSpawnOrientation == eEffectSpawnOrientation.eTokenToPlayer && m_player != null)
			{
				return Utils.GetDirectionRotation((Vector2)((m_player.transform.position - transform.position).normalized));
			}
			else if (m_effects[forEffectId].m_effectSpawnOrientation == eEffectSpawnOrientation.ePlayerToToken && m_player != null)
			{
				return Utils.GetDirectionRotation((Vector2)((transform.position - m_player.transform.position).normalized));
			}
		}
		
		return Quaternion.identity;
	}
	
	/// <summary>
	/// For eToken, when facing-by-speed is on and a sprite exists, this reports the flip state
	/// Update maintains; otherwise the token counts as flipped while moving left.
	/// </summary>
	public bool GetFlipped(int forEffectId)
	{
		if (forEffectId >= 0)
		{
			if (m_effects[forEffectId].m_effectSpawnOrientation == eEffectSpawnOrientation.ePlayer && m_player != null)
			{
				return m_player.GetFlipped(forEffectId);
			}
			else if (m_effects[forEffectId].m_effectSpawnOrientation == eEffectSpawnOrientation.eToken)
			{
				if (GetMovementData().m_faceMoveDirAtSpeed > 0f && m_sprite != null)
				{
					return m_sprite.isHFlipped;
				}
				else
				{
					return (m_velocity.x < 0f);
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Only ePlayer effects with a bound player get the player's node; all other cases return zero.
	/// </summary>
	public Vector2 GetAttackSpawnNode(int forEffectId)//if powerup needs a special node to spawn
	{
		if (forEffectId >= 0 && m_effects[forEffectId].m_effectSpawnFrom == eEffectSpawnPosition.ePlayer && m_player != null)
		{
			return m_player.GetAttackSpawnNode(forEffectId);
		}
		
		return Vector2.zero;
	}
	
	/// <summary>
	/// ePlayer and ePlayerFeet effects spawn from the player when bound; everything else spawns
	/// from the token itself.
	/// </summary>
	public GameObject GetAttackSpawner(int forEffectId)
	{
		if (forEffectId >= 0 && (m_effects[forEffectId].m_effectSpawnFrom == eEffectSpawnPosition.ePlayer || m_effects[forEffectId].m_effectSpawnFrom == eEffectSpawnPosition.ePlayerFeet))
		{
			if (m_player != null)
			{
				return m_player.gameObject;
			}
		}
		
		return gameObject;
	}
	
	/// <summary>
	/// Expects a bound player, because m_player is not checked here.
	/// </summary>
	public PlayerData GetAttackSpawnerPlayer()
	{
		return m_player.GetPlayerData();
	}
	
	/// <summary>
	/// Damage is scaled by the player's PowerupDamage stack; null when unbound. isSpecial is
	/// ignored.
	/// </summary>
	public ValueModifierStack GetDamageModifierStack(bool isSpecial)
	{
		if (m_player != null && m_player.GetPlayerData() != null)
		{	
			return m_player.GetPlayerData().GameData.GetModifier(PlayerModifier.eType.PowerupDamage);		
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
	
	public eStackType GetStackType()
	{
		return m_stackType;
	}
	
	/// <summary>
	/// Scaled, then rounded to an integer: 15 with multiplier 1.5 gives 22.5, which RoundToInt
	/// rounds to even, so 22.
	/// </summary>
	public float GetCost()
	{
		return Mathf.RoundToInt(m_cost*SystemBalance.PowerupCostMultiplier);
	}
	
	public string GetDisplayName()
	{
		return m_displayName;
	}
	
	public string GetDescription()
	{
		return m_description;
	}
	
	public exSpriteAnimClip GetPurchasableAnim()
	{
		return m_animPurchasableBubble;
	}
	
	public bool GetShouldBotsPurchase()
	{
		return m_shouldBotPurchase;
	}
	
	/// <summary>
	/// Caches components and state ids, wires the state callbacks and builds attack data from
	/// m_effects, so effect indices match m_effects indices.
	/// </summary>
	private void Start ()
	{
		m_targetPosition = transform.position;
		m_currPosition = transform.position;
		
		m_sprite = GetComponent<exSprite>();
		
		if (m_sprite)
		{
			// Visibility toggling in Update depends on the sprite being enabled at this point.
			m_hasSprite = m_sprite.enabled;
		}
		else
		{
			m_hasSprite = false;
		}
		
		m_states = GetComponent<AnimStateMachine>();
			
		if (m_states)
		{
			// These delegates let the state machine call back into UpdateState, OnEnterState and
			// OnExitState.
			m_states.SetDelegateUpdateState(UpdateState);
			m_states.SetDelegateOnEnterState(OnEnterState);
			m_states.SetDelegateOnExitState(OnExitState);
			
			m_stateReady = m_states.GetStateId("Ready");
			m_stateIdle = m_states.GetStateId("Idle");
			m_stateActivate = m_states.GetStateId("Activate");
			m_stateActive = m_states.GetStateId("Active");
		}
			
		Attacks.PlayerAttacksData playerAttacksData;
		playerAttacksData = new Attacks.PlayerAttacksData();
		playerAttacksData.m_attacks = new List<AttackData>();
		playerAttacksData.m_attackDamageEffects = new List<DamageEffectData>();
		
		foreach (DamageEffectDataPowerup effectData in m_effects)
		{
			playerAttacksData.m_attackDamageEffects.Add(effectData);
		}
		
		m_playerAttacks.Initialise(this, playerAttacksData);
		
		// The charge time covers the Wait, Activate and WakeUp transitions, so
		// GetSpecialChargeTime reports the full cycle outside Ready.
		if (m_states != null && m_activateOn == eActivateOn.Special)
		{
			m_specialAttackChargeTime = m_states.GetStateTransitionTime("Wait") + m_states.GetStateTransitionTime("Activate") + m_states.GetStateTransitionTime("WakeUp");
		}
	}
	
	/// <summary>
	/// Recomputes requirements, syncs visibility to hero status, advances offset points, then moves
	/// the token and ticks attacks.
	/// </summary>
	private void Update ()
	{
		m_requirementsMet = true;
		
		if (m_player && m_player.GetPlayerData() != null)
		{
			// A player whose data is not a hero never meets requirements, so the token stays in
			// Idle.
			m_requirementsMet &= m_player.GetPlayerData().IsHero;
			
			// The checks below AND together, so any one failing keeps the token out of Ready.
			if (m_requireHealth.Min > 0f || m_requireHealth.Max > 0f)
			{
				Health health = m_player.GetComponent<Health>();
				m_requirementsMet &= (health.GetHealthCurrent() >= m_requireHealth.Min && health.GetHealthCurrent() <= m_requireHealth.Max);
			}
			
			if (m_requireFullHealth == true)
			{
				Health health = m_player.GetComponent<Health>();
				m_requirementsMet &= (health.GetHealthCurrent() >= health.GetHealthMax());
			}
			
			if (m_requireNonFullHealth == true)
			{
				Health health = m_player.GetComponent<Health>();
				m_requirementsMet &= (health.GetHealthCurrent() < health.GetHealthMax());
			}
			
			if (m_requireBleeding == true)
			{
				m_requirementsMet &= (m_player.GetBleeding());
			}
			
			if (m_requiredDistance > 0 && m_player != null)
			{
				// Squared distances avoid a square root: a required distance of 10 means a squared
				// distance under 100.
				m_requirementsMet &= ((m_player.transform.position - transform.position).sqrMagnitude < m_requiredDistance*m_requiredDistance);
			}
			
			if (m_requiredIdleTime > 0f)
			{
				// The cooldown modifier can lengthen or shorten the idle time needed before Ready.
				m_requirementsMet &= (m_player.GetIdleTime() > m_player.GetPlayerData().GameData.Modify(PlayerModifier.eType.PowerupCooldown, m_requiredIdleTime));
			}
			
			if (m_requireFloorType != FloorZone.eType.None)
			{
				m_requirementsMet &= (m_player.GetFloorType() == m_requireFloorType);
			}
		}
		else
		{
			m_requirementsMet = false;
		}
		
		// The token shows only for heroes, and the sprite, state machine, sprite animation and
		// child renderers are switched together. Disabling m_states also freezes state changes.
		if (m_hasSprite && m_sprite != null && m_player != null && m_player.GetPlayerData() != null)
		{
			if (m_sprite.enabled != m_player.GetPlayerData().IsHero)
			{
				m_sprite.enabled = !m_sprite.enabled;
				m_states.enabled = m_sprite.enabled;
				
				exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
				if (anim != null)
				{
					anim.enabled = m_sprite.enabled;
				}
				for (int i = 0; i < transform.childCount; i++)
				{
					Transform child = transform.GetChild(i);
					
					if (child.renderer != null)
					{
						child.renderer.enabled = m_sprite.enabled;
					}
				}
			}
		}
		
		// The accumulated smooth time drives the sine wobble phases.
		m_timer += Time.smoothDeltaTime;
		
		TokenMovementData movementData = GetMovementData();
		
		if (movementData.m_tokenOffsetPoints.Count > 0)
		{
			// The index is wrapped first because switching to alt movement data can shrink the
			// point list.
			m_tokenOffsetPoint %= movementData.m_tokenOffsetPoints.Count;
			
			// With a zero offset-time range the timer never runs and the token keeps its current
			// point.
			if (movementData.m_tokenOffsetTime.Min > 0 || movementData.m_tokenOffsetTime.Max > 0)
			{
				m_tokenOffsetTimer -= Time.deltaTime;
				
				if (m_tokenOffsetTimer <= 0f)
				{
					// A fresh random interval is rolled each time the timer expires; OnEnterState
					// sets the timer near zero to force an immediate switch.
					m_tokenOffsetTimer = movementData.m_tokenOffsetTime.GetRandom();
					
					if (movementData.m_tokenOffsetOrdered)
					{
						m_tokenOffsetPoint++;
						
						if (m_tokenOffsetPoint >= movementData.m_tokenOffsetPoints.Count)
						{
							m_tokenOffsetPoint = 0;
						}
					}
					else
					{
						m_tokenOffsetPoint = Random.Range(0, movementData.m_tokenOffsetPoints.Count);
					}
				}
			}
		}
		
		if (m_player != null)
		{
			Vector2 prevTargetPosition = m_targetPosition;
			m_targetPosition = m_player.transform.position;
			
			if (movementData.m_tokenOffsetPoints.Count > 0)
			{
				// With rotation on, the offset turns with the player's facing; otherwise it is
				// mirrored in x when the player's scale is negative.
				Vector2 offset = movementData.m_tokenOffsetPoints[m_tokenOffsetPoint];
				
				if (movementData.m_tokenRotateWithPlayer)
				{
					offset = m_player.GetFaceRotation(-1) * offset;
				}
				else if (m_player.transform.localScale.x < 0f && movementData.m_tokenFlipWithPlayer == true)
				{
					offset.x = -offset.x;
				}
				
				m_targetPosition += offset;
			}
			
			// When the target moves more than 100 units in one frame (10000 squared), the token
			// snaps to it instead of springing across.
			if ((prevTargetPosition - m_targetPosition).sqrMagnitude > 10000f)
			{
				m_currPosition = m_targetPosition;
			}
		}
		
		Vector2 df = m_targetPosition - m_currPosition;
		float dfl = Utils.NormalizeMag(ref df);
		
		// Acceleration ramps linearly up to full at m_tokenDampeningDist: with 400 and 20, dfl 10
		// gives 200, which eases the token in near the target.
		float acc = Mathf.Lerp(0f, movementData.m_tokenAcceleration, Mathf.Clamp01(dfl/movementData.m_tokenDampeningDist));
		
		m_velocity += df*acc*Time.smoothDeltaTime;
		// Drag removes acceleration/maxSpeed of velocity per second, clamped so it never reverses;
		// 400/80 = 5, so at 60 fps about 8% is lost per frame.
		m_velocity -= m_velocity*Mathf.Clamp01((movementData.m_tokenAcceleration/movementData.m_tokenMaxSpeed)*Time.smoothDeltaTime);
		
		m_currPosition += m_velocity*Time.smoothDeltaTime;
		
		float movementX = transform.position.x;
		
		// Wobble is added only above a tiny amplitude. Y has a quarter-period phase shift, so it
		// starts at full amplitude while X starts at zero.
		if (movementData.m_tokenSinX > 0.00001f || movementData.m_tokenSinY > 0.00001f)
		{
			transform.position =  (Vector3)m_currPosition +
			                      new Vector3(movementData.m_tokenSinX*Mathf.Sin(movementData.m_tokenSinDeltaX*m_timer),
			            	                  movementData.m_tokenSinY*Mathf.Sin(Mathf.PI/2 + movementData.m_tokenSinDeltaY*m_timer), transform.position.z);	 
		}
		else
		{
			transform.position = new Vector3(m_currPosition.x, m_currPosition.y, transform.position.z);
		}
		
		if (movementData.m_faceMoveDirAtSpeed > 0 && m_sprite != null)
		{
			// Speed this frame comes from the x change. A flip needs speed past the threshold,
			// e.g. -0.3 over 0.02 s is -15, which flips at threshold 10.
			movementX = transform.position.x - movementX;
			
			if (m_sprite.isHFlipped == false && (movementX/Time.smoothDeltaTime) < -movementData.m_faceMoveDirAtSpeed)
			{
				m_sprite.HFlip();
			}
			else if (m_sprite.isHFlipped && (movementX/Time.smoothDeltaTime) > movementData.m_faceMoveDirAtSpeed)
			{
				m_sprite.HFlip();
			}
		}
		
		// Attacks tick after movement, so spawns use this frame's token position.
		m_playerAttacks.Update();
	}
	
	/// <summary>
	/// Both start the attack at the given index into m_effects.
	/// </summary>
	private void AnimAttack (int effectId)
	{
		m_playerAttacks.StartAttack(effectId);
	}
	
	private void AnimEffect (int effectId)
	{
		m_playerAttacks.StartAttack(effectId);
	}
	
	/// <summary>
	/// Uses SendMessage's default option, which requires a receiver, unlike the activate path
	/// below.
	/// </summary>
	private void AnimMessage ()
	{
		if (m_player && !string.IsNullOrEmpty(m_message))
		{
			m_player.SendMessage(m_message, m_messageParams);
		}
	}
	
	/// <summary>
	/// Plays the clip by name; if the Animation component does not have it yet, it adds the clip
	/// first and plays again.
	/// </summary>
	private void AnimPlayAnim(UnityEngine.Object animation)
	{
		var anim = GetComponent<UnityEngine.Animation>();
		var animClip = animation as AnimationClip;
		
		if (anim != null && animClip != null)
		{
			if (anim.Play(animClip.name) == false)
			{
				anim.AddClip(animClip, animClip.name);
				anim.Play(animClip.name);
			}
		}
	}
	
	/// <summary>
	/// Idle moves to Ready when requirements hold and Ready falls back to Idle when they fail.
	/// Time-triggered powerups count m_activateTimer down while in Ready and queue Activate once it
	/// drops below zero.
	/// </summary>
	private void UpdateState(int stateId, string stateName)
	{
		if (stateId == m_stateIdle)
		{
			//transition to ready
			if (m_requirementsMet == true)
			{
				//ready to use
				m_states.QueueState(m_stateReady);
			}
		}
		else if (stateId == m_stateReady)
		{
			//transition to idle
			if (m_requirementsMet == false)
			{
				//not ready to use (player damaged, poor, etc)
				m_states.QueueState(m_stateIdle);				
			}
			else
			{
				//transition to activate
				if (m_activateOn == eActivateOn.Time)
				{
					//timer transition
					m_activateTimer -= Time.deltaTime;
					
					if (m_activateTimer < 0)
					{
						//activate
						m_states.QueueState(m_stateActivate);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The parameter is the state just left, and GetState already returns the new one. The timer
	/// re-rolls on every entry, so leaving Ready restarts the countdown.
	/// </summary>
	private void OnEnterState(int oldStateId, string oldStateName)
	{
		m_activateTimer = m_activateOnTime.GetRandom();
		
		if (m_states.GetState() != oldStateId)
		{
			if (m_modifiersRequireReady && m_player != null && m_player.GetPlayerData() != null)
			{
				// Entering Ready clears and then re-adds the modifiers, so repeated entries don't
				// stack duplicates; entering Idle removes them.
				if (m_states.GetState() == m_stateReady)
				{
					//enable modifiers
					m_player.GetPlayerData().GameData.RemoveModifiers(name);
					
					foreach (PlayerModifier mod in m_modifiers)
					{
						if (mod != null)
						{
							m_player.GetPlayerData().GameData.AddModifier(name, mod);
						}
					}
				}
				else if (m_states.GetState() == m_stateIdle)
				{
					//disable modifiers
					m_player.GetPlayerData().GameData.RemoveModifiers(name);
				}
			}
			
			if (m_modifiersRequireActivate && m_player != null && m_player.GetPlayerData() != null)
			{
				if (m_states.GetState() == m_stateActivate)
				{
					//enable modifiers
					m_player.GetPlayerData().GameData.RemoveModifiers(name);
					
					foreach (PlayerModifier mod in m_modifiers)
					{
						if (mod != null)
						{
							m_player.GetPlayerData().GameData.AddModifier(name, mod);
						}
					}
				}
			}
			
			// On activation only the first effect is started, and the message skips missing
			// receivers.
			if (m_states.GetState() == m_stateActivate)
			{
				//play effects
				if (m_effectSpawnOnActivate == true)
				{
					m_playerAttacks.StartAttack(0);
				}
				
				//display message
				if (m_messageOnActivate == true && m_player != null && !string.IsNullOrEmpty(m_message))
				{
					m_player.SendMessage(m_message, m_messageParams, SendMessageOptions.DontRequireReceiver);
				}
			}
			
			//instant token pos change
			if ((m_tokenMoveAltWhenActive && (m_states.GetState() == m_stateActivate || (oldStateId == m_stateActivate && m_states.GetState() != m_stateActive))) || 
			    oldStateId == m_stateActive)
			{
				// A near-zero timer makes the next Update pick a new offset point at once when
				// movement data switches.
				m_tokenOffsetTimer = 0.001f;
			}
			
			//instant token pos change
			if ((m_tokenMoveAltWhenReady))
			{
				if (m_states.GetState() == m_stateReady || oldStateId == m_stateReady)
				{
					m_tokenOffsetTimer = 0.001f;
				}
			}
		}
	}
	
	/// <summary>
	/// GetState still holds the departing state here, so gated modifiers are removed exactly when
	/// Activate ends.
	/// </summary>
	private void OnExitState(int newStateId, string newStateName)
	{
		if (m_states.GetState() == m_stateActivate && newStateId != m_stateActivate)
		{
			//disable modifiers
			if (m_modifiersRequireActivate && m_player != null && m_player.GetPlayerData() != null)
			{
				m_player.GetPlayerData().GameData.RemoveModifiers(name);
			}
		}
	}
	
	/// <summary>
	/// The Active-flag check runs last, so it wins if both flags are set.
	/// </summary>
	private TokenMovementData GetMovementData()
	{
		TokenMovementData data = m_tokenMovement;
		
		if (m_tokenMoveAltWhenReady && m_states.GetState() == m_stateReady)
		{
			data = m_tokenMovementAlt;
		}
		
		if (m_tokenMoveAltWhenActive)
		{
			if (m_states.GetState() == m_stateActivate || m_states.GetState() == m_stateActive)
			{
				data = m_tokenMovementAlt;
			}
		}
		
		return data;
	}
}

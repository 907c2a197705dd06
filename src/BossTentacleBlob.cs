/*
 * Runs a boss fight through a MenuStateMachine whose enter, update and exit callbacks are
 * registered in Start, along with a mouth trigger callback and a callback on the weak point's own
 * state machine. Update notices when the hero enters the boss's room from below and starts an
 * intro sequence that switches to "OnEnterRoom"; if the boss leaves the current room, the state is
 * forced back to "Wait". While in "Idle", the boss spawns bomber prefabs at random points around
 * itself, and a bomb reaching the mouth switches to "Vulnerable". Damage to the head from nearby
 * boss bomb explosions is redirected to the weak point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BossTentacleBlob : MonoBehaviour
{
	[SerializeField] private GameObject				m_prefabBomber = null; //prefab to spawn when bosses needs to spawn a bomb

	/// <summary>
	/// Range in seconds for the delay between bomb spawns; it is re-rolled on each entry to Idle
	/// and after each spawn.
	/// </summary>
	[SerializeField] private MinMaxRange			m_spawnBombTime = null;
	[SerializeField] private TriggerCallback		m_mouthCollision = null; //mouth collides with weakpoints and prop traps!
	/// <summary>
	/// The eye and both tentacles have their AnimStateMachines cached in m_stateTraps as eye, left,
	/// right (indices 0, 1, 2).
	/// </summary>
	[SerializeField] private PropTrap				m_tentacleL = null;
	[SerializeField] private PropTrap				m_tentacleR = null;
	[SerializeField] private PropTrap				m_eye = null;

	[SerializeField] private PropHitable			m_weakPoint = null;
	[SerializeField] private GameObject				m_headCollision = null; //Head: damage from bombs is passed on to the weakpoint

	[SerializeField] private Animation[]			m_animateOnHeadHit = null;
	[SerializeField] private ColorTinter[]			m_flashOnHeadHit = null;
	[SerializeField] private Animation[]			m_animateOnBrainHit = null;
	[SerializeField] private ColorTinter[]			m_flashOnBrainHit = null;
	
	[SerializeField] private GameObject				m_brainKilledEffect = null;
	/// <summary>
	/// Offsets relative to the boss position; the default gives x in [-50, 50] and y in [50, 150].
	/// </summary>
	[SerializeField] private Rect					m_spawnBombZone = new Rect(-50,50,100,100);
	/// <summary>
	/// Added to the boss position to give the weak point target and its spawn-on-hit offset; the
	/// Vulnerable variant is used while m_vulnerable is set.
	/// </summary>
	[SerializeField] private Vector2				m_weakPointColOffset = Vector2.zero;
	[SerializeField] private Vector2				m_weakPointColOffsetVulnerable = Vector2.zero;
	
	/// <summary>
	/// Squared and compared with the squared distance from the explosion to the boss transform, not
	/// to the head object.
	/// </summary>
	[SerializeField] private float					m_bombHitHeadRadius = 25;
	[SerializeField] private float					m_bombHitHeadDamage = 1f;
	
	[SerializeField] private string					m_animateOnHeadHitName = "AnimHitBounce";
	[SerializeField] private string					m_animateOnBrainHitName = "AnimHitBounce";
	//============================================
	private MenuStateMachine		m_state = null;
	/// <summary>
	/// Counts down only while in Idle; a bomb spawns when it reaches zero.
	/// </summary>
	private float					m_spawnBombTimer;
	/// <summary>
	/// Set once the hero is seen entering from below; cleared when the boss is no longer in the
	/// current room, so the intro can run again.
	/// </summary>
	private bool					m_inRoom = false;
	/// <summary>
	/// Set by MsgHeroKilled; the next Idle update then queues "Win" instead of spawning bombs.
	/// </summary>
	private bool					m_won = false;
	private Health					m_weakPointHealth;
	private AnimStateMachine		m_weakPointState;
	/// <summary>
	/// Mirrors the weak point's state machine and is updated only in OnWeakPointEnterState.
	/// </summary>
	private bool					m_vulnerable = false;
	//============================================
	private static readonly float	PLAYER_ENTER_Y_OFFSET = -110;
	public bool GetAttackable() 			{return (m_inRoom && m_weakPointHealth != null && m_weakPointHealth.IsAlive());}
	public bool GetVulnerable() 			{return m_vulnerable;}
	public Vector2 GetNonVulnerableTargetPosition()		{return (Vector2)transform.position + m_weakPointColOffset;}
	public Vector2 GetVulnerableTargetPosition()		{return (Vector2)transform.position + m_weakPointColOffsetVulnerable;}
	//============================================
	private AnimStateMachine[]		m_stateTraps = new AnimStateMachine[3];
	//============================================
	void Start ()
	{
		// Every serialized reference and a MenuStateMachine on this object must exist here,
		// because each one is dereferenced without a check.
		m_state = GetComponent<MenuStateMachine>();
		m_state.SetDelegateOnEnterState(OnEnterState);
		m_state.SetDelegateUpdateState(UpdateState);
		m_state.SetDelegateOnExitState(OnExitState);
		m_mouthCollision.SetDelegateOnCollisionEnter(OnMouthCollision);
		
		m_stateTraps[0] = m_eye.GetComponent<AnimStateMachine>();
		m_stateTraps[1] = m_tentacleL.GetComponent<AnimStateMachine>();
		m_stateTraps[2] = m_tentacleR.GetComponent<AnimStateMachine>();
		
		m_weakPointHealth = m_weakPoint.GetComponent<Health>();
		m_weakPointState = m_weakPoint.GetComponent<AnimStateMachine>();
		m_weakPointState.SetDelegateOnEnterState(OnWeakPointEnterState);
		
		// The weak point's damage resistance is scaled by the boss resistance multiplier, and one
		// shared stack scales the damage dealt by all three traps.
		var modStack = new ValueModifierStack();
		modStack.Add(new ValueModifier("BOSS", ValueModifier.eModifierType.Multiply, SystemBalance.BossResistanceMultiplier, 128));	
		m_weakPointHealth.ModifyDamageResistance(modStack);
		
		var modStack2 = new ValueModifierStack();
		modStack2.Add(new ValueModifier("BOSS", ValueModifier.eModifierType.Multiply, SystemBalance.BossDamageMultiplier, 128));	
		m_tentacleL.SetDamageModifierStackOverride(modStack2);
		m_tentacleR.SetDamageModifierStackOverride(modStack2);
		m_eye.SetDamageModifierStackOverride(modStack2);
		
		// Each head-flash tinter that is not on the eye's own object is also registered with the
		// eye.
		foreach(var f in m_flashOnHeadHit)
			if (f.gameObject !=  m_eye.gameObject) // tints directly? not with shader...
				m_eye.AddColorTintElement(f);
	}
	
	void Update ()
	{
		// While the boss sits at the hierarchy root, it tries every frame to reparent under the
		// named room root; once parented, this check stops passing.
		if (transform == transform.root)
		{
			var roomRoot = GameObject.Find("Room (0, 0) RoomRoot");
			if (roomRoot != null)
				transform.parent = roomRoot.transform;
		}
		
		if (m_inRoom == false)
		{
			if (SystemLevel.GetInCurrentRoom(transform) && SystemLevel.GetHeroPlayerData() != null
				&& SystemLevel.GetHeroPlayerData().GameObject != null)
			{
				float playerY = SystemLevel.GetHeroPlayerData().GameObject.transform.position.y;
				// The boss counts as entered only when the hero is in the same room and has come
				// up past the Y offset.
				if (playerY > transform.position.y + PLAYER_ENTER_Y_OFFSET)
				{
					m_inRoom = true;
	                StartCoroutine(CoroutineHeroEnterSequence());
				}
			}
		}
		else
		{
			// Override state if boss isn't in the room anymore.
			if (!SystemLevel.GetInCurrentRoom(transform))
			{
				// Clears the flicker focus that CoroutineHeroEnterSequence set.
				m_inRoom     = false;
				m_state.SetState("Wait");
				Singleton<SystemLevel>.Get.ClearFlickerFocusPoint();
			}
		}
	}

	/// <summary>
	/// Hides the GUI, focuses the flicker on the boss, fades the music over 1.6 s into boss music
	/// if one is configured, switches to OnEnterRoom, and after 0.25 s puts the hero into a
	/// cutscene; OnExitState ends the cutscene and shows the GUI when leaving "Spawn".
	/// </summary>
	private IEnumerator CoroutineHeroEnterSequence()
	{
		// If no hero exists yet, heroPlayer stays null and the cutscene step is skipped.
		Player heroPlayer = null;
        if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroPlayerData().GameObject != null)
        {
            heroPlayer = SystemLevel.GetHeroPlayerData().GameObject.GetComponent<Player>();
        }

        SystemLevel.GetGUI().Hide();

        Singleton<SystemLevel>.Get.SetFlickerFocusPoint(transform.position);
        SystemAudio.StopMusic(1.6f);
		if (Singleton<Constants>.Get.m_musicBoss)
		{
			SystemMain.PlayMusic(Singleton<Constants>.Get.m_musicBoss, 1.6f);
		}
		m_state.SetState("OnEnterRoom");

		yield return Wait.WaitForTime(this, 0.25f);

		if (heroPlayer != null)
		{
			heroPlayer.StartCutscene(true);
		}
	}

	void OnEnterState(int oldStateId, string oldStateName)
	{
		// Switches on the machine's current state name, not on the old-state parameters.
		switch(m_state.GetStateName())
		{
		case "OnEnterRoom":
			break;
			
		case "Idle":
			// Re-rolled on every entry, so the first bomb after each return to Idle comes after a
			// fresh random delay.
			m_spawnBombTimer = m_spawnBombTime.GetRandom();
			break;
		case "Vulnerable":
			// Tentacles a player is inside are deactivated, but the eye is not. Only its action is
			// disabled, and it is restored when VulnerableOut exits.
			m_eye.DisableActionLeavePlayer();
			m_tentacleL.DisableActionLeavePlayer();
			m_tentacleR.DisableActionLeavePlayer();
			if (m_tentacleL.GetInhabited())
				m_stateTraps[1].SetState("Deactivate");
			if (m_tentacleR.GetInhabited())
				m_stateTraps[2].SetState("Deactivate");
			break;
		case "VulnerableOut":
			// The tentacles come back as soon as VulnerableOut begins, while the eye waits for
			// OnExitState.
			m_tentacleL.EnableAction();
			m_tentacleR.EnableAction();
			if (m_tentacleL.GetInhabited())
				m_stateTraps[1].SetState("Activate");
			if (m_tentacleR.GetInhabited())
				m_stateTraps[2].SetState("Activate");
			break;
		case "Dead":
			Singleton<SystemLevel>.Get.OnBossDeathComplete();
			break;
		case "Win":
			// Disables the three trap components. The eye's state machine is still driven by
			// UpdateState in Win.
			m_tentacleL.enabled = false;
			m_tentacleR.enabled = false;
			m_eye.enabled = false;
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// The weak point counts as vulnerable in its loop, damage-on and Damage1 to Damage3 states,
	/// and as not vulnerable in any other state.
	/// </summary>
	void OnWeakPointEnterState(int oldStateId, string oldStateName)
	{
		// AnimVulnerableIn is not the state that is applied immediately. Jump -> VulnerableIn -> VulnerableLoop
		if (m_weakPointState.GetStateName() == "VulnerableLoop"
			|| m_weakPointState.GetStateName() == "VulnDmgOn"
			|| m_weakPointState.GetStateName() == "Damage1"
			|| m_weakPointState.GetStateName() == "Damage2"
			|| m_weakPointState.GetStateName() == "Damage3")
		{
			m_vulnerable = true;
			m_weakPoint.SetSpawnOnHitOffset(m_weakPointColOffsetVulnerable);
			m_weakPointHealth.AnimVulnerableOn();
			// The weak point's Animation component is off while vulnerable and on otherwise.
			m_weakPointHealth.GetComponent<Animation>().enabled = false;
		}
		else
		{
			m_vulnerable = false;
			m_weakPoint.SetSpawnOnHitOffset(m_weakPointColOffset);
			m_weakPointHealth.AnimVulnerableOff();
			m_weakPointHealth.GetComponent<Animation>().enabled = true;
		}
	}
	
	void UpdateState(int stateId, string stateName)
	{
		switch(stateName)
		{
		case "Idle":
			if (m_won)
			{
				m_state.QueueState("Win");
			}
			else
			{
				// Example: with the timer at 2.0 and deltaTime at 0.016, a bomb spawns after about
				// 125 frames.
				m_spawnBombTimer -= Time.deltaTime;
				if (m_spawnBombTimer <= 0)
				{
					m_spawnBombTimer = m_spawnBombTime.GetRandom();
						
					Vector2 spawnPos = (Vector2)transform.position + new Vector2(
						Random.Range(m_spawnBombZone.xMin, m_spawnBombZone.xMax),
						Random.Range(m_spawnBombZone.yMin, m_spawnBombZone.yMax));
					m_prefabBomber.gameObject.Spawn(spawnPos,Quaternion.identity);
				}
			}
			break;
		case "Win":
			// Each frame in Win, the eye is queued into the won variant of its current Inactive or
			// Active state.
			if (m_stateTraps[0].GetStateName() == "Inactive")
			{
				m_stateTraps[0].QueueState("ActivateWon");
			}
			if (m_stateTraps[0].GetStateName() == "Active")
			{
				m_stateTraps[0].QueueState("ActiveWon");
			}
			break;
		default:
			break;
		}
	}
	
	void OnExitState(int newStateId, string newStateName)
	{
		// Switches on the machine's current state name rather than on the new-state parameters.
		switch(m_state.GetStateName())
		{
		case "Spawn":
			if (SystemLevel.GetHeroPlayerData() != null && SystemLevel.GetHeroPlayerData().GameObject != null)
			{
				SystemLevel.GetHeroPlayerData().GameObject.GetComponent<Player>().EndCutscene();
			}
			SystemLevel.GetGUI().Show();
			break;
		case "VulnerableOut":
			m_eye.EnableAction();
			// The eye returns to Activate if it is inhabited, otherwise to Inactive.
			m_eye.gameObject.SendMessage("MsgSetState", m_eye.GetInhabited() ? "Activate" : "Inactive");
			break;
		default:
			break;
		}
	}
	
	// A bomb entering the mouth while idle makes the boss vulnerable.
	void OnMouthCollision(Collision collision)
	{
		// Destroy bomb!
		if (collision.gameObject.name == BossTentacleBlobBomb.STR_BOMB && m_state.GetStateName() == "Idle")
		{
			// This only happens in Idle, so further bombs reaching the mouth while vulnerable are
			// left alone.
			m_state.SetState("Vulnerable");
			Destroy(collision.gameObject);
		}
	}
	
	/// <summary>
	/// Head damage counts only for boss bomb explosions within m_bombHitHeadRadius. That damage is
	/// rewritten to hit the weak point for a fixed amount, credited to the hero. Damage to any
	/// other victim only plays brain hit reactions while vulnerable and applies no damage here.
	/// </summary>
	void OnDamaged(DamageInfo info)
	{
		if (info.m_victim == m_headCollision)
		{
			if (info.m_source.m_source.name == "Effect_BombExplosionBoss(Clone)")
			{
				// Only the head will get hit by other objects! Damage isn't passed on!
				if (((Vector2)info.m_source.m_source.transform.position - (Vector2)transform.position).sqrMagnitude < m_bombHitHeadRadius*m_bombHitHeadRadius)
				{
					info.m_victim = m_weakPoint.gameObject;
					info.m_source.m_sourceOwnerPlayer = SystemLevel.GetHeroPlayerData().GameObject;
					info.m_amount = m_bombHitHeadDamage;
					
					foreach(var anim in m_animateOnHeadHit)
					{
						// Animations already playing are rewound instead of restarted.
						if (!anim.isPlaying)
							anim.Play(m_animateOnHeadHitName);
						else
							anim.Rewind();
					}
					foreach(var anim in m_flashOnHeadHit)
					{
						anim.AddTint(Singleton<Constants>.Get.m_healthFlashColor, Singleton<Constants>.Get.m_healthFlashTime);
					}
					
					m_weakPointHealth.Damage(info);
				}
			}
		}
		else if (m_vulnerable)
		{
			// Play Hit Animation
			m_weakPointState.SetState("VulnerableLoop");
			// The int Random.Range excludes 4, so this picks Damage1, Damage2 or Damage3, which
			// OnWeakPointEnterState treats as vulnerable.
			m_weakPointState.SetState("Damage" + Random.Range(1, 4));

			foreach(var anim in m_animateOnBrainHit)
			{
				if (!anim.isPlaying)
					anim.Play(m_animateOnBrainHitName);
				else
					anim.Rewind();
			}
			foreach(var anim in m_flashOnBrainHit)
			{
				anim.AddTint(Singleton<Constants>.Get.m_healthFlashColor, Singleton<Constants>.Get.m_healthFlashTime);
			}
		}
	}

	void OnKilled(DamageInfo info)
	{
		// The brain-killed effect spawns only if the boss dies while in Vulnerable.
		if (m_brainKilledEffect != null && m_state.GetStateName() == "Vulnerable")
			ExtentionsMethodsPool.Spawn(m_brainKilledEffect, (Vector2)transform.position, Quaternion.identity);
		
		m_state.SetState("Death");
		Singleton<SystemLevel>.Get.OnBossKilled();
	}

	void MsgHeroKilled()
	{
		// The weak point is made invincible under the "WON" key, and Idle then moves the boss to
		// Win.
		m_won = true;
		if (m_weakPointHealth != null)
		{
			m_weakPointHealth.StartInvincibility("WON");
		}
	}
}

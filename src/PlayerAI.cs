/*
 * Drives a non-player character from the hero's position and produces a facing direction and a
 * move ratio, which PlayerMovement reads through GetFaceDirection and GetMoveRatio. Each Update
 * picks chase, stopped or wandering from the distance, and the two radius ranges give separate
 * start and stop thresholds. Update also selects the highest-priority attack whose radius and
 * cooldown allow it, and exposes it through GetAttackToStart. OnAttack restarts the cooldown clock
 * shared by all attacks. Wandering alternates random pauses and moves, and skips a direction whose
 * path a raycast finds blocked.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerAI : MonoBehaviour {
	#region Internal

	[System.Serializable]
	private class Attack {
		public int m_attackId;
		public int m_attackPriority;
		public float m_attackRadius = 10.0f;
		public MinMaxRange m_attackCooldown = new MinMaxRange(1.0f);
		public bool m_facePlayer = true;
	}

	#endregion

	// layers that block a random move
	private const int RANDOM_MOVE_RAYCAST_MASK = 21037584;

	[SerializeField]
	private MinMaxRange m_randomMoveTime = new MinMaxRange(0.5f, 1.0f);

	[SerializeField]
	private float m_randomMoveMultiplier = 1.0f;

	[SerializeField]
	private MinMaxRange m_randomPauseTime = new MinMaxRange(0.0f, 1.0f);

	[SerializeField]
	private MinMaxRange m_chaseStartRadius = new MinMaxRange(30.0f, 35.0f);

	[SerializeField]
	private MinMaxRange m_chaseStopRadius = new MinMaxRange(5.0f, 10.0f);

	[SerializeField]
	private float m_chaseMoveMultiplier = 1.0f;

	[SerializeField]
	private List<Attack> m_attacks = new List<Attack>();

	private bool m_chasing = false;
	private float m_randomMoveTimer = 1.0f;
	private float m_randomPauseTimer = 1.0f;

	private float m_timeSinceAttack = 0.0f;

	private Vector2 m_faceDirection = Vector2.right;
	private float m_moveRatio;
	private Attack m_currentAttack = null;

	private float m_rayTimer = 0.0f;

	/// <summary>
	/// Replaced through SetMaxSpeed, and used only to size the wall raycast for a random move.
	/// </summary>
	private float m_speedMax = 100.0f;

	#region Public interface

	public Vector2 GetFaceDirection() {
		return m_faceDirection;
	}

	public float GetMoveRatio() {
		return m_moveRatio;
	}

	public virtual int GetAttackToStart() {
		if(m_currentAttack != null) {
			return m_currentAttack.m_attackId;
		}
		return -1;
	}

	/// <summary>
	/// Restarts the one clock shared by every attack and rerolls the used attack's cooldown, so no
	/// attack can fire again until its own cooldown has passed.
	/// </summary>
	public virtual void OnAttack() {
		if(m_currentAttack != null) {
			m_timeSinceAttack = 0.0f;
			m_currentAttack.m_attackCooldown.Randomise();
		}
		m_currentAttack = null;
	}

	public void SetMaxSpeed(float speed) {
		m_speedMax = speed;
	}

	#endregion

	protected void Start () {
		m_randomMoveTimer = m_randomMoveTime.GetRandom();
		m_randomPauseTimer = m_randomPauseTime.GetRandom();
	}

	protected void Update () {
		// get player pos
		Vector2 playerPos = Vector2.zero;
		
		// With no hero, playerPos stays at the origin, so the distances below are measured to the
		// world origin.
		if(SystemPlayers.GetHeroPlayerData() != null && 
			SystemPlayers.GetHeroPlayerData().GameObject != null) {
			playerPos = SystemPlayers.GetHeroPlayerData().GameObject.transform.position;
		}

		Vector2 toPlayerDir = playerPos - (Vector2)transform.position;
		float dist = toPlayerDir.magnitude;
		toPlayerDir.Normalize();

		if(!m_chasing) {
			// With the defaults, chasing starts when the hero is nearer than 30 but farther than
			// 10, and lasts until it is beyond 35 or nearer than 5.
			if(dist < m_chaseStartRadius.Min && dist > m_chaseStopRadius.Max) {
				m_rayTimer -= Time.deltaTime;

				if(m_rayTimer < 0.0f) {
					// reset ray timer
					m_rayTimer = 0.25f;
				}

				// NOTE: we can just do this if no LOS detection for now
				m_chasing = true;
			}
		}
		else {

			if(dist > m_chaseStartRadius.Max || dist < m_chaseStopRadius.Min) {
				m_chasing = false;
			}
		}

		bool stopped = dist < m_chaseStopRadius.Max;

		// attacking logic
		bool attacking = false;

		m_timeSinceAttack += Time.deltaTime;

		// The choice is rebuilt from scratch every frame, so GetAttackToStart reflects only the
		// latest Update.
		m_currentAttack = null;

		for(int i=0; i<m_attacks.Count; i++) {
			Attack attack = m_attacks[i];

			// Only a strictly higher priority replaces the current pick, so among equal priorities
			// the earliest listed attack wins.
			if(m_currentAttack == null || attack.m_attackPriority > m_currentAttack.m_attackPriority) {
				if(dist < attack.m_attackRadius && m_timeSinceAttack >= (float)attack.m_attackCooldown) {
					m_currentAttack = attack;
				}
			}
		}

		if(m_currentAttack != null) {
			attacking = true;

			if(m_currentAttack.m_facePlayer) {
				// Chasing and stopped overwrite this facing below, so it lasts only when
				// wandering.
				m_faceDirection = toPlayerDir;
			}
		}

		// set face direction and move multiplier
		if(m_chasing) {
			m_moveRatio = m_chaseMoveMultiplier;
			m_faceDirection = toPlayerDir;
		}
		else if(stopped) {
			m_moveRatio = 0.0f;
			m_faceDirection = toPlayerDir;
		}
		else if(!attacking) {
			// random movement
			if(m_randomPauseTimer > 0.0f) {
				m_randomPauseTimer -= Time.deltaTime;

				if(m_randomPauseTimer <= 0.0f) {
					m_randomMoveTimer = m_randomMoveTime.GetRandom();

					// generate random dir
					Vector2 randomMoveDir = Quaternion.Euler(new Vector3(0.0f, 0.0f, Random.Range(0.0f, 360.0f))) * Vector3.right;

					// raycast against walls, if we hit abort and wait longer
					float rayDist = m_speedMax * m_randomMoveMultiplier * m_randomMoveTimer;

					// The ray covers the distance this move would travel, e.g. 100 × 1.0 × 0.75 s
					// = 75 units.
					RaycastHit rayHit = new RaycastHit();

					if(Physics.Raycast(transform.position, randomMoveDir, out rayHit, rayDist, RANDOM_MOVE_RAYCAST_MASK)) {
						// A blocked direction is not used, and after a 0.05 s pause a new random
						// angle is tried.
						m_randomPauseTimer = 0.05f;

						if(Debug.isDebugBuild) {
							Debug.DrawRay(transform.position, randomMoveDir * rayDist, Color.red, 2.0f);
						}
					}
					else {
						// set face dir and ratio
						m_faceDirection = randomMoveDir;
						m_moveRatio = m_randomMoveMultiplier;

						if(Debug.isDebugBuild) {
							Debug.DrawRay(transform.position, randomMoveDir * rayDist, Color.green, 1.0f);
						}
					}
				}
			}
			else if(m_randomMoveTimer > 0.0f) {
				m_randomMoveTimer -= Time.deltaTime;

				// check if we are done
				if(m_randomMoveTimer <= 0.0f) {
					// Ending a move starts a fresh random pause and zeroes the move ratio until
					// the next move begins.
					m_randomPauseTimer = m_randomPauseTime.GetRandom();
					
					m_moveRatio = 0.0f;
				}
			}
		}
	}
}

/*
 * Drives an AI bomb with a random lifetime: once that time runs out it requests attack 0 once, and
 * it despawns after that attack's combo ends. At start it aims at the room's BossDestructableDoor,
 * or at a room offset if there is none. When the hero hits it, it spawns a hit effect along the
 * weapon direction, re-aimed at the mouth edge on a near miss and named STR_BOMB so the boss mouth
 * recognizes it, then despawns.
 */
using UnityEngine;

public class BossTentacleBlobBomb : PlayerAI
{
	public static readonly string STR_BOMB = "Bomb"; //Name to be found by other objects (since it can't be read from the tag)
	[SerializeField] private MinMaxRange m_explodeTime = null;
	[SerializeField] private GameObject m_hitEffect = null;

	[SerializeField] private Vector2 m_bossMouthRoomOffset = Vector2.zero;
	[SerializeField] private float   m_mouthWidth = 10;
	[SerializeField] private float   m_mouthCorrectMax = 10;
	
	private Vector2					m_bombTargetPos = Vector2.zero;
	
	private float                   m_lifeTime;     // time it takes till the bomb exlodes
	private bool					m_hasAttacked;
	
	public override int GetAttackToStart()
	{
		// Returns attack 0 only after the lifetime is over and before any attack; otherwise it
		// returns -1, meaning no attack.
		if (m_lifeTime < 0 && !m_hasAttacked)
			return 0;
		else
			return -1;
	}
	
	public override void OnAttack()
	{
		m_hasAttacked = true;
	}
	
	public Vector2 GetBombTarget()
	{
		return m_bombTargetPos;
	}
	
	void Start()
	{
		base.Start();
		m_lifeTime = (float)m_explodeTime;

		GetComponent<Player>().InitAsAI(null);
			
		if (SystemLevel.GetCurrentRoom() != null)
		{
			BossDestructableDoor mouthCol = SystemLevel.GetCurrentRoom().GetComponentInChildren<BossDestructableDoor>();
			if (mouthCol != null)
			{
				m_bombTargetPos = mouthCol.transform.position;
			}
			else
			{
				// Without a door in the room, the target is the room position plus
				// m_bossMouthRoomOffset.
				m_bombTargetPos = (Vector2)SystemLevel.GetCurrentRoom().transform.position + m_bossMouthRoomOffset;
			}
		}
	}

	void Update() 
	{
		// The base AI stops updating once the attack has started.
		if (!m_hasAttacked)
		{
			base.Update();
		}
		
		m_lifeTime -= Time.deltaTime;
		
		// The lifetime is over and the attack has finished --> despawn the bomb
		if (m_lifeTime <= 0 && m_hasAttacked && GetComponent<Player>().GetAttackComponent().IsComboing() == false)
		{
			this.gameObject.Despawn();
		}
	}
	
	void OnDamaged(DamageInfo info)
	{
		// on hit
		if (info.m_source.m_sourcePlayer != null && info.m_source.m_sourcePlayer.IsHero && m_hitEffect != null)
		{
			Quaternion weaponRotation = info.m_source.m_sourcePlayer.GameObject.GetComponent<Player>().GetFaceRotation(info.m_source.m_sourceAttackUId);
			Vector2    weaponDirection = (Vector2)(weaponRotation * Vector3.right);
			
			Vector2 targetPos = GetBombTarget();
			Vector2 toTarget = targetPos - (Vector2)transform.position;
			// Only upward shots are corrected.
			if (weaponDirection.y > 0)
			{
				// This is the horizontal offset from the target where the shot's line reaches the
				// target's height. Example: bomb at (0,0), target at (5,40), direction ratio 0.5
				// gives 20 - 5 = 15. With width 10 and max 10, 15 falls in (10, 20), so the shot
				// is re-aimed at (15, 40).
				float getsExitX = transform.position.x + weaponDirection.x / weaponDirection.y * toTarget.y - targetPos.x;
				
				// Will miss
				if (getsExitX > m_mouthWidth && getsExitX < (m_mouthWidth + m_mouthCorrectMax))
				{
					weaponRotation = Utils.GetDirectionRotation(new Vector2(targetPos.x + m_mouthWidth, targetPos.y) - (Vector2)transform.position);
				}
				else if (getsExitX < -m_mouthWidth && getsExitX > -(m_mouthWidth + m_mouthCorrectMax))
				{
					weaponRotation = Utils.GetDirectionRotation(new Vector2(targetPos.x - m_mouthWidth, targetPos.y) - (Vector2)transform.position);
				}
			}

			var part = m_hitEffect.Spawn((Vector2)transform.position, weaponRotation);
			// Named so that OnMouthCollision on the boss recognizes the hit effect as a bomb.
			part.name = STR_BOMB;

			this.gameObject.Despawn();
		}
	}
	
	void OnKilled(DamageInfo info)
	{
		this.gameObject.Despawn();
	}
	
	void OnDestroy()
	{
		// Don't do anything if we are terminating.
		if (SystemMain.GetShutdownInProgress())
		{
			return;
		}

		if (Singleton<SystemLevel>.HasInstance())
		{
			Singleton<SystemLevel>.Get.OnMonsterDespawned(this.gameObject);
		}
	}
}

/*
 * Runs a door boss that spawns bomber prefabs on a random timer at random offsets around itself
 * until it is killed. It dies only when a boss bomb explosion strikes its head collider near its
 * centre. Update tracks whether it is in the current room each frame, and GetCanGoThrough reports
 * true once it is both killed and in that room.
 */
using UnityEngine;

public class BossDestructableDoor : MonoBehaviour
{
	[SerializeField] private GameObject m_prefabBomber;
	[SerializeField] private MinMaxRange m_spawnBombTime;
	[SerializeField] private float m_initialBombDelay = 4.0f;
	[SerializeField] private float m_bombHitRadius = 25.0f;
	/// <summary>
	/// Offsets are relative to the position: x from -50 to 50, y from 50 to 150.
	/// </summary>
	[SerializeField] private Rect m_spawnBombZone = new Rect(-50, 50, 100, 100);
	[SerializeField] private GameObject m_headCollision;
	private float m_spawnBombTimer = 0.0f;
	private bool m_inRoom = false;
	private bool m_killed = false;

	public bool GetCanGoThrough()
	{
		return m_inRoom && m_killed;
	}

	void Start() 
	{
		// The first bomb comes after the initial delay, and later ones after random intervals.
		m_spawnBombTimer = m_initialBombDelay;
	}

	void Update() 
	{
		if (!m_inRoom)
		{
			if (SystemLevel.GetInCurrentRoom(transform))
			{
				m_inRoom = true;
			}
		}
		else
		{
			if (!SystemLevel.GetInCurrentRoom(transform))
			{
				m_inRoom = false;
			}
		}
		if (!m_killed)
		{
			m_spawnBombTimer -= Time.deltaTime;
			if (m_spawnBombTimer <= 0.0f)
			{
				// The timer is reset before spawning, so each expiry spawns exactly one bomber.
				m_spawnBombTimer = m_spawnBombTime.GetRandom();
				Vector2 posSpawn = (Vector2)transform.position + new Vector2(Random.Range(m_spawnBombZone.xMin, m_spawnBombZone.xMax), Random.Range(m_spawnBombZone.yMin, m_spawnBombZone.yMax));
				m_prefabBomber.gameObject.Spawn((Vector3)posSpawn, Quaternion.identity);
			}
		}
	}

	void OnDamaged(DamageInfo info)
	{
		if (info.m_victim == m_headCollision && info.m_source.m_source.name == "Effect_BombExplosionBoss(Clone)")
		{
			// Squared distances skip a square root; a radius of 25 accepts explosions whose centre
			// lies within 25 units (625 squared).
			if (((Vector2)info.m_source.m_source.transform.position - (Vector2)transform.position).sqrMagnitude < m_bombHitRadius * m_bombHitRadius)
			{
				// The hit is retargeted to this object and credited to the hero with 1000 damage.
				info.m_victim = gameObject;
				info.m_source.m_sourceOwnerPlayer = SystemLevel.GetHeroPlayerData().GameObject;
				info.m_amount = 1000.0f;
				GetComponent<Health>().Damage(info);
				m_headCollision.rigidbody.detectCollisions = false;
				// Stops bomb spawning and lets GetCanGoThrough return true.
				m_killed = true;
			}
		}
	}
}

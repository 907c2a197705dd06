/*
 * Decides, each frame, how often to spawn ghost pickups and places them just outside the current
 * room. Initialise must run first, because it creates the container object that spawned pickups
 * are parented to and that GetGhostPickups searches. Update does nothing until OnEnterRoom
 * supplies a room. Update picks one of three spawn-rate ranges from two idle timers. When enough
 * time has built up, it tries a random point near the camera view. A pickup is spawned only if
 * that point lies outside the room.
 */
using UnityEngine;
using System;

[Serializable]
public class GhostPickupManager
{
	private float m_spawnTimer;
	private float m_heroIdleTimer;
	private float m_ghostIdleTimer;
	private Room m_room;
	private int m_roomNumInhabitables;
	
	[SerializeField]
	private MinMaxRange m_spawnRateHeroIdle = new MinMaxRange(1.0f, 3.0f);
	[SerializeField]
	private MinMaxRange m_spawnRateGhostIdle = new MinMaxRange(2.5f, 5.0f);
	[SerializeField]
	private MinMaxRange m_spawnRateBusy = new MinMaxRange(10.0f, 20.0f);
	[SerializeField]
	private float m_heroIdleTriggerDelay = 3.0f;
	[SerializeField]
	private float m_ghostIdleTriggerDelay = 3.0f;

	[SerializeField]
	private SpawnGroup m_prefabPickup;

	private GameObject m_owner;
	private Transform m_pickupContainer;

	public void Initialise(GameObject owner)
	{
		m_owner = owner;
		
		GameObject obj = new GameObject("GhostPickups");
		m_pickupContainer = obj.transform;
		m_pickupContainer.parent = owner.transform;
	}
	
	/// <summary>
	/// Counts the room's possessable objects: statues found by the default search, which skips
	/// inactive objects, plus bot traps including inactive ones. Update subtracts this count from
	/// the ghost total.
	/// </summary>
	public void OnEnterRoom(Room room)
	{
		m_room = room;
		m_roomNumInhabitables = 0;
		m_roomNumInhabitables += room.transform.GetComponentsInChildren<PropMonsterStatue>().Length;
		m_roomNumInhabitables += room.transform.GetComponentsInChildren<BotTrap>(true).Length;
	}
	
	public Pickup[] GetGhostPickups()
	{
		return m_pickupContainer.GetComponentsInChildren<Pickup>();
	}

	private Vector2 NegX(Vector2 val) {return new Vector2(-val.x, val.y);}
	private Vector2 NegY(Vector2 val) {return new Vector2(val.x, -val.y);}

	public void Update()
	{
		if(m_room == null)
			return;

		// The busy rate is the default. The hero-idle rate wins first. The ghost-idle rate is
		// considered only when the hero is not idle.
		MinMaxRange repeatRate = m_spawnRateBusy;
		bool idle = false;
		// The hero counts as idle while the doors are open and no boss fight is running. Locking
		// the doors resets the timer.
		if(!m_room.GetDoorsLocked() && !SystemLevel.GetBossEncounterActive())
		{
			m_heroIdleTimer += Time.deltaTime;
			if(m_heroIdleTimer >= m_heroIdleTriggerDelay)
			{
				idle = true;
				repeatRate = m_spawnRateHeroIdle;
			}
		}
		else
		{
			m_heroIdleTimer = 0.0f;
		}

		if(!idle)
		{
			// Surplus ghosts are ghosts left over after every unspawned enemy and every statue or
			// trap is taken. For example, 4 ghosts, 1 unspawned enemy and 2 inhabitables leave 1,
			// so the ghost-idle timer keeps running.
			int numGhosts = SystemPlayers.GetNumGhosts();
			numGhosts -= m_room.GetNumUnspawnedEnemies();
			numGhosts -= m_roomNumInhabitables;
			if(numGhosts > 0)
			{
				m_ghostIdleTimer += Time.deltaTime;
				if(m_ghostIdleTimer >= m_ghostIdleTriggerDelay)
				{
					repeatRate = m_spawnRateGhostIdle;
				}
			}
			else
			{
				m_ghostIdleTimer = 0.0f;
			}
		}

		m_spawnTimer += Time.deltaTime;
		if(m_spawnTimer > repeatRate)
		{
			bool spawned = false;
			// Offset from the camera to a viewport point near the ghost movement limits. Scaling
			// each axis by a random value in [-1, 1] spreads spawns across a box around the
			// camera.
			Vector2 pos = SystemLevel.GetCamera().camera.ViewportToWorldPoint(new Vector3(PlayerMovement.GHOST_CONSTRAINT_HORIZ, Mathf.Min(PlayerMovement.GHOST_CONSTRAINT_TOP, PlayerMovement.GHOST_CONSTRAINT_BOTTOM), 0.0f)) - SystemLevel.GetCamera().transform.position;
			
			pos.Scale(new Vector2(UnityEngine.Random.Range(-1.0f, 1.0f), UnityEngine.Random.Range(-1.0f, 1.0f)));
			pos += (Vector2)(SystemLevel.GetCamera().transform.position);
			
			// A point inside the room spawns nothing and leaves the timer running. The next frame
			// tries again with a new random point.
			if(m_room!=null && !m_room.IsPointInRoom(pos))
			{
				GameObject obj = ExtentionsMethodsPool.Spawn(m_prefabPickup.gameObject, pos, Quaternion.identity, m_pickupContainer);
				obj.transform.parent = m_pickupContainer;
				spawned = true;
			}
			
			if(spawned)
			{
				m_spawnTimer = 0.0f;
				
				// Random value to prevent uniformity in sequence
				m_spawnRateBusy.Randomise();
				m_spawnRateGhostIdle.Randomise();
				m_spawnRateHeroIdle.Randomise();
			}
		}
	}
}

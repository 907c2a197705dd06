/*
 * Builds a level map step by step, one step per physics tick, and uses a hidden physics body to
 * test whether a candidate room would overlap rooms already placed. In each step, UpdateBuildRoom
 * either spawns the candidate tested on the previous tick or moves on to another candidate. It
 * then places the test body at the next candidate's position so the physics callbacks can report
 * an overlap. The first rooms form a chain out from the root until the map length is reached. The
 * last of those rooms gets the stairs. Further branches are then added depth by depth, with a
 * lower chance per door at greater depth. Optional portal and powerup rooms are tried when the
 * distance rules allow.
 */
using UnityEngine;
using System;

[Serializable]
public class MapGenerator
{
	[SerializeField]
	private MinMaxRange m_mapLength = new MinMaxRange(5);
	[SerializeField]
	private float m_doorChance = 0.5f;
	[SerializeField]
	private float m_doorChanceDecrease = 0.2f;
	[SerializeField]
	private int m_maxDepth = 3;
	[SerializeField]
	private int m_firstPortalLevel = 3;
	[SerializeField]
	private int m_roomsBeforePortal = 3;

	[SerializeField]
	private Room m_portalRoom;
	[SerializeField]
	private PowerupRoomManager m_powerupRoomData = new PowerupRoomManager();

	[SerializeField]
	private GameObject[] m_doorPrefabs;
	[SerializeField]
	private GameObject m_prefabStairs;
	[SerializeField]
	private GameObject m_prefabPortal;

	private GameObject m_roomFolder;
	private GameObject m_doorFolder;
	private Room m_rootRoom;
	private Room m_currentRoom;

	/// <summary>
	/// Cursor state for the search. The door index is -1 when no door has been chosen for the
	/// current room. The tried counters bound the wrap-around scans over doors and room prefabs.
	/// </summary>
	private int m_currentDoorIndex = -1;
	private int m_currentDoorsTried = 0;
	private int m_currentNewRoomIndex = -1;
	private int m_currentNewRoomsTried = -1;
	private int m_currentDepth = 0;
	private int m_numRooms = 0;
	private int m_numCorridors = 0;
	private int m_numUnusedDoors = 0;

	private static readonly float RAYCAST_LENGTH = Room.DOOR_WIDTH * 3.0f;
	private static readonly float RAYCAST_HEIGHT = 0.0f;

	/// <summary>
	/// Test body for overlaps. It has a convex mesh collider, a non-kinematic but fully frozen
	/// rigidbody, and a scale just under 1 so that rooms which only touch do not count as
	/// overlapping.
	/// </summary>
	private GameObject m_sweptObject;
	private MeshFilter m_sweptObjectMesh;
	private MeshCollider m_sweptObjectCollider;
	private bool m_bodyCollided = false;
	private int m_bodywait = 0;
	private bool m_finished = false;

	private bool m_hasPortalRoom = false;
	private bool m_hasPowerupRoom = false;

	private bool m_portalRoomTrying = false;
	private bool m_portalRoomTried = false;

	private bool m_powerupRoomTrying = false;
	private bool m_powerupRoomTried = false;

	private Room m_finalRoom = null;

	private Action m_actionOnFinish;
	private Action m_actionOnFirstRoomFinished;

	public Room GetRootRoom() {return m_rootRoom;}
	public int GetNumRooms() {return m_numRooms + m_numCorridors;}
	public int GetNumUnusedDoors() {return m_numUnusedDoors;}
	public bool GetFinished() {return m_finished;}

	public PowerupRoomManager GetPowerupRoomData() {return m_powerupRoomData;}

	/// <summary>
	/// Must be called before FixedUpdate. It creates the folders and the test body and resets all
	/// search state.
	/// </summary>
	public void Start(Action actionOnFinish, Action actionOnFirstRoomFinished)
	{
		m_roomFolder = new GameObject("Rooms");
		m_doorFolder = new GameObject("Doors");

		m_sweptObject = new GameObject("RoomCollisionTester");
		m_sweptObject.transform.localScale = new Vector3(0.98f,0.98f,0.98f);
		TriggerCallback referenceCallback = m_sweptObject.AddComponent<TriggerCallback>();
		referenceCallback.SetDelegateOnCollisionEnter(CollisionCallback);
		referenceCallback.SetDelegateOnTriggerEnter(TriggerCallback);
		m_sweptObjectMesh = m_sweptObject.AddComponent<MeshFilter>();
		m_sweptObjectCollider = m_sweptObject.AddComponent<MeshCollider>();
		m_sweptObjectCollider.isTrigger = false;
		m_sweptObjectCollider.convex = true;
		Rigidbody rigidbody = m_sweptObject.AddComponent<Rigidbody>();
		rigidbody.isKinematic = false;
		rigidbody.constraints = RigidbodyConstraints.FreezeAll;
		rigidbody.useGravity = false;

		m_actionOnFinish = actionOnFinish;
		m_actionOnFirstRoomFinished = actionOnFirstRoomFinished;

		m_bodywait = 0;
		m_rootRoom = null;
		m_currentRoom = null;
		m_currentDoorIndex = -1;
		m_currentDoorsTried = 0;
		m_currentNewRoomIndex = -1;
		m_currentNewRoomsTried = -1;
		m_currentDepth = 0;
		m_numRooms = 0;
		m_numCorridors = 0;
		m_numUnusedDoors = 0;
		m_bodyCollided = false;
		m_bodywait = 0;
		m_finished = false;

		m_finalRoom = null;
	}

	/// <summary>
	/// A build step runs when m_bodywait drops below zero or a collision was flagged. Once BuildMap
	/// reports completion, the test body is despawned and the finish callback fires once, because
	/// later calls return early.
	/// </summary>
	public void FixedUpdate()
	{
		if(m_finished == true)
			return;

		m_bodywait--;
		if(m_bodywait<0 || m_bodyCollided)
		{
			m_bodywait = 0;
			m_finished = BuildMap();
		}

		if(m_finished)
		{
			if(Debug.isDebugBuild)
			{
				Debug.Log("Map Building Complete. Num rooms: "+(m_numRooms+m_numCorridors)+" Unused doors: "+m_numUnusedDoors);
			}

			ExtentionsMethodsPool.Despawn(m_sweptObject);
			if(m_actionOnFinish != null)
				m_actionOnFinish();
		}
	}

	public bool SpawnPowerupRoom(Room room, bool debug)
	{
		return m_powerupRoomData.SpawnPowerupRoom(room, debug);
	}

	public bool GetHasPowerupRoom()
	{
		return m_hasPowerupRoom;
	}

	/// <summary>
	/// Returns true when there is no room left to build from. When the current room finishes, state
	/// is cleared and BuildMap recurses in the same tick to pick the next unfinished room.
	/// </summary>
	private bool BuildMap()
	{
		// If no root, spawn the root room
		if(m_rootRoom==null)
		{
			// If we are a development run and there is a static initial room in the scene, use that one.
			GameObject preSpawnedRoom = null;
			if(Debug.isDebugBuild)
			{
				Room existingRoom = (Room)UnityEngine.Object.FindObjectOfType(typeof(Room));
				if(existingRoom)
				{
					preSpawnedRoom = existingRoom.gameObject;
					if(preSpawnedRoom){
						preSpawnedRoom.transform.position = new Vector3(0, 0, 100);
					}
				}
			}

			if(preSpawnedRoom==null)
			{
				// The root room is a random prefab placed at z = 100. Rooms spawned from doors
				// take the z of the room they grow from, so every room shares this z.
				preSpawnedRoom = ExtentionsMethodsPool.Spawn(SystemBalance.Rooms[UnityEngine.Random.Range(0, SystemBalance.RoomsCount)].gameObject, new Vector3(0, 0, 100), Quaternion.identity);
			}

			m_rootRoom = preSpawnedRoom.GetComponent<Room>();
			m_rootRoom.transform.parent = m_roomFolder.transform;
			m_rootRoom.gameObject.name = "Room (0, 0) RoomRoot";
			m_rootRoom.Depth = 0;
			m_currentRoom = m_rootRoom;
			m_numRooms += 1;
			m_numUnusedDoors = m_currentRoom.m_doors.Count;
		}

		// If no current room, try to find next incomplete room
		if(m_currentRoom==null)
		{
			m_currentRoom = FindNextUnfinishedRoom(null, null);
		}

		// If still no current room, see if we ran out of usable rooms:
		if(m_currentRoom != null)
		{
			if(UpdateBuildRoom())
			{
				m_currentRoom.FinishBuilding();
				
				if(m_currentRoom == m_rootRoom)
				{
					m_actionOnFirstRoomFinished();
				}
				
				m_currentRoom = null;
				m_currentDoorIndex = -1;
				m_currentDoorsTried = 0;
				BuildMap();
			}
		}

		return m_currentRoom==null;
	}

	/// <summary>
	/// Picks the next free door of the current room and a prefab that fits it. The scan starts at a
	/// random door and wraps around, so each door is tried at most once. Returns false when no door
	/// works. The door chance falls with depth and with the number of doors. For example, at depth
	/// 1 it is 0.5 - 0.2 = 0.3, and then 0.3 * 4/2 = 0.6 for a 2-door room or 0.3 for a 4-door
	/// room. It is forced to 1 while the chain to the map length is still being built.
	/// </summary>
	private bool IncrementCurrentDoor()
	{
		m_currentNewRoomsTried = 0;
		m_currentNewRoomIndex = -1;
		m_portalRoomTried = false;
		m_powerupRoomTried = false;

		// If not on an empty map, start reducing the door chance
		float doorChance = m_doorChance - (m_currentRoom.Depth * m_doorChanceDecrease);

		// Reduce the door chance the more doors the room has available
		doorChance *= 4f/m_currentRoom.m_doors.Count;

		if(m_numRooms <= (int)m_mapLength)
			doorChance = 1.0f;

		while(m_currentDoorsTried < m_currentRoom.m_doors.Count)
		{
			// First a random door
			if(m_currentDoorsTried<=0){
				m_currentDoorIndex = UnityEngine.Random.Range(0, m_currentRoom.m_doors.Count);
			}
			else{
				m_currentDoorIndex++;
				if(m_currentDoorIndex==m_currentRoom.m_doors.Count){
					m_currentDoorIndex = 0;
				}
			}

			m_currentDoorsTried++;

			if(m_currentRoom.m_doors[m_currentDoorIndex].m_room==null && UnityEngine.Random.value < doorChance)
			{
				// Probes from half a door width outside the door along the door's direction, over
				// three door widths. A hit means something already blocks that side, so the door
				// is skipped.
				Vector3 raycastPos = m_currentRoom.transform.position + (Vector3)m_currentRoom.m_doors[m_currentDoorIndex].m_position	+ (Vector3)m_currentRoom.m_doors[m_currentDoorIndex].GetDirectionVector() * Room.DOOR_WIDTH_HALF;
				raycastPos.z = RAYCAST_HEIGHT;
				bool didHit = Physics.Raycast(raycastPos, (Vector3)m_currentRoom.m_doors[m_currentDoorIndex].GetDirectionVector(), RAYCAST_LENGTH);
				if(didHit && Application.isEditor)
				{
					// This breaks in WebPlayer
					Debug.DrawLine(raycastPos, raycastPos + (Vector3)m_currentRoom.m_doors[m_currentDoorIndex].GetDirectionVector()*RAYCAST_LENGTH, Color.red, 10.1f);
				}
				if(!didHit){
					if(IncrementCurrentNewRoom())
						return true;
					// No prefab fit this door, so the candidate state is reset before the next
					// door is tried.
					m_currentNewRoomsTried = 0;
					m_currentNewRoomIndex = -1;
					m_portalRoomTried = false;
					m_powerupRoomTried = false;
				}
			}
		}

		// If we have tried all doors, return false
		return false;
	}

	/// <summary>
	/// Returns the prefab under test: the portal room or powerup room during their one-off
	/// attempts, and otherwise the prefab at the current index.
	/// </summary>
	private Room GetCurrentNewRoom()
	{
		if(m_portalRoomTrying)
			return m_portalRoom;

		if(m_powerupRoomTrying)
			return m_powerupRoomData.GetPrefab();

		return SystemBalance.Rooms[m_currentNewRoomIndex];
	}

	/// <summary>
	/// Depth-first walk over the door links that returns the number of links between this room and
	/// the root, or -1. Each new room is linked only to the room it grew from, so the rooms form a
	/// tree and skipping prevRoom is enough to avoid loops. For example, a room two links from the
	/// root returns 2.
	/// </summary>
	private int GetDistFromRoot(Room room, Room prevRoom, int currDist)
	{
		if(room == m_rootRoom)
			return currDist;

		++currDist;

		foreach(DoorData door in room.m_doors)
		{
			if(door.m_room!=null && door.m_room!=prevRoom)
			{
				int res = GetDistFromRoot(door.m_room, room, currDist);
				if(res >= 0)
					return res;
			}
		}

		return -1;
	}

	/// <summary>
	/// Chooses the next prefab for the current door and returns true once one has a door facing
	/// back. It recurses until that happens or until RoomsCount attempts are used up. The portal
	/// attempt, then the powerup attempt, comes first, at most once per door. The normal scan
	/// starts at a random prefab and wraps around. Special attempts count toward the same limit.
	/// </summary>
	private bool IncrementCurrentNewRoom()
	{
		bool res = false;

		int dist;
		// Until the map length is reached, the distance used for the powerup depth rule is 0.
		if(m_numRooms < (int)m_mapLength)
			dist = 0;
		else
			dist = m_currentDepth + 1;

		m_portalRoomTrying = false;
		m_powerupRoomTrying = false;
		int minDist = GetDistFromRoot(m_currentRoom, null, 0);
		if(m_portalRoomTried == false && m_hasPortalRoom == false && SystemMain.GetLevel()>=m_firstPortalLevel && minDist>=m_roomsBeforePortal)
		{
			m_portalRoomTrying = true;
			m_portalRoomTried = true;
		}
		else if(m_powerupRoomTried == false && m_hasPowerupRoom == false && dist>=m_powerupRoomData.GetMinDepth() && minDist>=m_powerupRoomData.GetMinRoomsFromStart())
		{
			m_powerupRoomTrying = true;
			m_powerupRoomTried = true;
		}
		else if(m_currentNewRoomsTried==0){
			m_currentNewRoomIndex = UnityEngine.Random.Range(0, SystemBalance.RoomsCount);
		}
		else{
			m_currentNewRoomIndex++;
			if(m_currentNewRoomIndex == SystemBalance.RoomsCount){
				m_currentNewRoomIndex = 0;
			}
		}
		m_currentNewRoomsTried++;

		if(m_currentNewRoomsTried <= SystemBalance.RoomsCount)
		{
			if(CanSpawnFromDoor(GetCurrentNewRoom(), m_currentRoom, m_currentRoom.m_doors[m_currentDoorIndex]))
			{
				res = true;
			}
			else
			{
				res = IncrementCurrentNewRoom();
			}
		}
		return res;
	}

	/// <summary>
	/// Returns true when the current room is done. A false return means the test body has been
	/// placed for the next candidate, and the following tick reads the collision flag to decide
	/// whether to spawn it.
	/// </summary>
	private bool UpdateBuildRoom()
	{
		if(m_currentRoom == null)
			return true;

		if(m_currentDepth >= m_maxDepth)
			return true;

		if(m_currentDoorIndex == -1)
		{
			if(IncrementCurrentDoor()==false)
			{
				return true;
			}
		}
		else if(!m_bodyCollided)
		{
			// No collision was reported for the candidate placed last tick, so it is spawned for
			// real.
			Room newRoom = SpawnFromDoor(GetCurrentNewRoom(), m_currentRoom, m_currentRoom.m_doors[m_currentDoorIndex]);
			if(newRoom)
			{
				if(GetCurrentNewRoom() == m_portalRoom)
				{
					SetupPortalRoom(newRoom);
				}
				else if(GetCurrentNewRoom() == m_powerupRoomData.GetPrefab())
				{
					// Spawning the powerup room ends work on the current room at once.
					if(m_powerupRoomData.SpawnPowerupRoom(newRoom, false))
						m_hasPowerupRoom = true;

					return true;
				}
			}

			// Until the final room exists, the build follows each new room, which grows one chain
			// from the root. The first non-corridor room at exactly the map length becomes the
			// final room. Its stairs may end up in a neighbour that the recursion in SpawnStairs
			// finds, and the build restarts from the root to add branches.
			if(m_finalRoom == null)
			{
				// If we still need rooms, try to create new branch from here
				if(m_numRooms < (int)m_mapLength)
				{
					m_currentRoom = newRoom;
					m_currentDoorIndex = -1;
					m_currentDoorsTried = 0;
					return UpdateBuildRoom();
				}

				// Else, create the function room for portal and finish
				else if(m_numRooms == (int)m_mapLength && !newRoom.m_corridor)
				{
					m_finalRoom = newRoom;
					m_currentRoom = m_rootRoom;
					m_currentDoorIndex = -1;
					m_currentDoorsTried = 0;
					GameObject stairsObject = SpawnStairs(m_finalRoom, null);
					Room stairsRoom = stairsObject.GetComponentInParents<Room>();
					if(stairsRoom != null)
						m_finalRoom = stairsRoom;

					m_finalRoom.FinishBuilding();
					m_finalRoom.name = "Room ("+m_finalRoom.Depth+", "+(m_numRooms+m_numCorridors)+") RoomStairs";

					// Return true so we get the branch finishing
					return true;
				}
			}

			// If we are finished this branch, return true so we finish creation
			if(IncrementCurrentDoor()==false)
				return true;
		}
		// Else if we collided with our potential new room's body, we will try the next one and follow it up
		else if(IncrementCurrentNewRoom()==false && IncrementCurrentDoor()==false)
		{
			// No more door and room combinations match, so finish the room.
			// However, if we are still lacking rooms, follow one of the connected rooms.
			if(m_numRooms < (int)m_mapLength)
			{
				// When the current room has no combination left but the map is still short, the
				// build continues from the first linked neighbour.
				foreach(DoorData door in m_currentRoom.m_doors)
				{
					if(door.m_room!=null)
					{
						m_currentRoom = door.m_room;
						m_currentDoorIndex = -1;
						m_currentDoorsTried = 0;
						return UpdateBuildRoom();
					}
				}
			}

			// No more doors to follow, finish this room.
			return true;
		}

		// The flag is cleared before the test body moves, so only collisions from the new
		// placement count.
		m_bodyCollided = false;

		Transform trans = GetCurrentNewRoom().transform.FindChild("RoomBounds");
		CollisionShape2D newRoomCollider = null;
		if(trans){
			newRoomCollider = trans.GetComponent<CollisionShape2D>();
		}

		if(newRoomCollider!=null && newRoomCollider.m_collisionMesh!=null)
		{
			m_sweptObjectMesh.sharedMesh = null; // Fix for unity not updating mesh
			m_sweptObjectCollider.sharedMesh = null; // Fix for unity not updating mesh

			m_sweptObjectMesh.sharedMesh = newRoomCollider.m_collisionMesh;
			m_sweptObjectCollider.sharedMesh = newRoomCollider.m_collisionMesh;
			// The test body is placed where the candidate would spawn, offset by the local
			// position of the candidate's RoomBounds child.
			m_sweptObject.transform.position = GetRoomSpawnPosFromDoor(GetCurrentNewRoom(), m_currentRoom, m_currentRoom.m_doors[m_currentDoorIndex]) + trans.transform.localPosition;
		}

		return false;
	}

	/// <summary>
	/// With a null room, searches depth layers from m_currentDepth up to m_maxDepth and returns the
	/// first unfinished, non-powerup room reachable from the root. Rooms deeper than the current
	/// layer cut off that branch. m_currentDepth stays raised for later searches.
	/// </summary>
	private Room FindNextUnfinishedRoom(Room room, Room prevRoom)
	{
		if(room==null)
		{
			while(m_currentDepth <= m_maxDepth)
			{
				Room checkRoom = FindNextUnfinishedRoom(m_rootRoom, null);
				if(checkRoom!=null)
				{
					return checkRoom;
				}

				++m_currentDepth;
			}
		}
		else
		{
			if(room.Depth > m_currentDepth)
			{
				return null;
			}
			else if(room.FinishedBuilding == false && room.m_isPowerupRoom == false)
			{
				return room;
			}
			else
			{
				Room res = null;
				foreach(DoorData door in room.m_doors)
				{
					if(door.m_room != prevRoom && door.m_room != null && room.Depth <= m_currentDepth)
					{
						res = FindNextUnfinishedRoom(door.m_room, room);
						if(res!=null)
						{
							return res;
						}
					}
				}
			}
		}

		return null;
	}
	private bool CanSpawnFromDoor(Room prefab, Room fromRoom, DoorData fromDoor)
	{
		// Two corridors are never joined directly. The prefab must also have a door facing the
		// opposite way from fromDoor.
		if(fromRoom.m_corridor && prefab.m_corridor)
			return false;

		DoorData oppositeDoor = prefab.FindDoor(fromDoor.GetOppositeDirection());
		return oppositeDoor != null;
	}

	private Vector3 GetRoomSpawnPosFromDoor(Room prefab, Room fromRoom, DoorData fromDoor)
	{
		DoorData oppositeDoor = prefab.FindDoor(fromDoor.GetOppositeDirection());
		if(oppositeDoor == null)
			return Vector3.zero;

		// The fromDoor position minus the new room's matching door position would put both doors
		// at the same spot. Subtracting that door's direction vector times the door width moves
		// the new room one door width further out, which leaves a gap for the door object.
		Vector3 prefabSpawnPos = fromDoor.m_position - oppositeDoor.m_position - oppositeDoor.GetDirectionVector()*Room.DOOR_WIDTH;
		prefabSpawnPos.z = 0.0f;
		prefabSpawnPos += fromRoom.transform.position;

		return prefabSpawnPos;
	}


	/// <summary>
	/// Spawns the room hidden, links both DoorData entries to each other's rooms, creates the
	/// shared door and updates the counters.
	/// </summary>
	public Room SpawnFromDoor(Room prefab, Room fromRoom, DoorData fromDoor)
	{
		DoorData oppositeDoor = prefab.FindDoor(fromDoor.GetOppositeDirection());
		if(oppositeDoor == null)
			return null;

		Vector3 prefabSpawnPos = fromDoor.m_position - oppositeDoor.m_position - oppositeDoor.GetDirectionVector()*Room.DOOR_WIDTH;
		prefabSpawnPos.z = 0.0f;
		prefabSpawnPos += fromRoom.transform.position;

		GameObject newRoomObject = ExtentionsMethodsPool.Spawn(prefab.gameObject, prefabSpawnPos, Quaternion.identity);
		newRoomObject.transform.parent = m_roomFolder.transform;

		Room newRoomData = newRoomObject.GetComponent<Room>();
		newRoomData.SetHidden(true);
		DoorData newRoomDoor = newRoomData.FindDoor(fromDoor.GetOppositeDirection());
		newRoomDoor.m_room = fromRoom;
		fromDoor.m_room = newRoomData;

		SpawnDoor(fromRoom, newRoomData, fromDoor, newRoomDoor);

		if(newRoomData.m_corridor)
			++m_numCorridors;
		else
			++m_numRooms;
		// The new room uses one of its own doors and one door of fromRoom, so the unused total
		// changes by its door count minus 2. A 3-door room adds 1, and a 1-door room removes 1.
		m_numUnusedDoors += newRoomData.m_doors.Count-2;

		if(m_numRooms <= (int)m_mapLength)
			newRoomData.Depth = 0;	// At this length there is a branch out of root, so all these rooms count as depth 0
		else
			newRoomData.Depth = fromRoom.Depth + 1;

		newRoomObject.name = "Room ("+newRoomData.Depth+", "+(m_numRooms+m_numCorridors)+") " +prefab.name;

		return newRoomData;
	}

	/// <summary>
	/// Places the door half a door width outside fromRoom's door. The prefab is chosen by the door
	/// direction's index into m_doorPrefabs. It also reserves a 16 by 38 rectangle around each side
	/// of the doorway in both rooms, swapped for Up and Right. Both DoorData entries then reference
	/// the same Door.
	/// </summary>
	public void SpawnDoor(Room fromRoom, Room toRoom, DoorData fromDoorData, DoorData toDoorData)
	{
		Vector3 doorPos = fromRoom.transform.position + (Vector3)fromDoorData.m_position;
		doorPos.z = -0.04f;
		doorPos += (Vector3)(fromDoorData.GetDirectionVector() * Room.DOOR_WIDTH_HALF);

		GameObject obj = ExtentionsMethodsPool.SpawnBegin(m_doorPrefabs[(int)fromDoorData.m_direction], doorPos, Quaternion.identity);
		obj.SetActive(false);

		obj.transform.parent = m_doorFolder.transform;
		obj.name = "Door-"+fromRoom.transform.name+"-"+toRoom.transform.name;
		ExtentionsMethodsPool.SpawnFinalize(obj);

		Door door = obj.GetComponent<Door>();
		door.SetData(fromDoorData);
		door.SetRooms(fromRoom, toRoom);

		float bounds_x = 16;
		float bounds_y = 38;
		if(fromDoorData.m_direction == DoorData.eDirection.Up || fromDoorData.m_direction == DoorData.eDirection.Right)
		{
			Utils.Swap(ref bounds_x, ref bounds_y);
		}

		Rect rect1 = new Rect(0, 0, bounds_x, bounds_y);
		rect1.center = fromRoom.transform.position + (Vector3)fromDoorData.m_position;
		fromRoom.AddPropRect(rect1);

		Rect rect2 = new Rect(0, 0, bounds_x, bounds_y);
		rect2.center = toRoom.transform.position + (Vector3)toDoorData.m_position;
		toRoom.AddPropRect(rect2);

		fromDoorData.m_doorObject = door;
		toDoorData.m_doorObject = door;
	}

	/// <summary>
	/// Tries to place stairs in this room up to three times. If that fails, it recurses depth-first
	/// into linked rooms other than prevRoom. The room that receives the stairs records them.
	/// </summary>
	private GameObject SpawnStairs(Room room, Room prevRoom)
	{
		GameObject stairs = null;

		for(int i=0; i<3 && stairs == null; ++i)
		{
			stairs = room.SpawnInRoom(m_prefabStairs);
		}

		if(stairs == null)
		{
			foreach(DoorData door in room.m_doors)
			{
				if(door.m_room != prevRoom && door.m_room != null)
				{
					stairs = SpawnStairs(door.m_room, room);
					if(stairs!=null)
						break;
				}
			}
		}
		else
		{
			room.SetStairs(stairs.GetComponent<Stairs>());
		}

		return stairs;
	}

	private void SetupPortalRoom(Room newRoom)
	{
		// The portal is placed at the room position plus the portal prefab's own position used as
		// an offset.
		GameObject portal = newRoom.SpawnInRoom(m_prefabPortal, (Vector2)(newRoom.transform.position + m_prefabPortal.transform.position));
		newRoom.m_isPortalRoom = true;

		m_hasPortalRoom = true;
	}

	/// <summary>
	/// Both callbacks only raise the flag. It is read on the next build step.
	/// </summary>
	private void CollisionCallback(Collision collision)
	{
		m_bodyCollided = true;
	}
	
	private void TriggerCallback(Collider other)
	{
		m_bodyCollided = true;
	}
}

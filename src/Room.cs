/*
 * Runs one generated room: walls for unused doorways, split back walls, a pathfinding graph, prop
 * and enemy-spawner placement, and each frame's fading and door locking. Rooms link through
 * DoorData entries whose m_room is the neighbour, and recursive searches walk those links,
 * skipping the room they came from, to find stairs, powerup, portal, god-statue or unseen rooms.
 * Update fades the room in or out from m_playerInRoom, slams the doors once the player is far
 * enough past a doorway, and reopens them when enemies run out or no lock stays active. Awake must
 * run first, because it finds the bounds polygon used by spawning and pathfinding.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One instance per room; neighbouring rooms read each other's m_floorAlpha, m_stairs, m_seenRoom
/// and lock state directly.
/// </summary>
public class Room : MonoBehaviour
{
    // Make sure these match the values on the Door prefab, if they are changed.
    public static readonly float DOOR_WIDTH = 6f;
    /// <summary>
    /// Half the door width, 3 units, is how far past the door position FinishBuilding centres each
    /// wall that fills an unused doorway.
    /// </summary>
    public static readonly float DOOR_WIDTH_HALF = DOOR_WIDTH * 0.5f;
    public static readonly float COLLISION_OFF_AFTER_TIME = 4f; // turn collision off after exiting the room.
    public static readonly float SLAM_DOOR_AT_DIST_HORIZ = 4f; // the distance the player must be from the doorway before slamming in the horizontal angle
    public static readonly float SLAM_DOOR_AT_DIST_VERT = 2f; // the distance the player must be from the doorway before slamming in the vertical angle

    [HideInInspector]
    public List<DoorData> m_doors;

    [HideInInspector]
    public Vector2 m_cameraNode;

    [HideInInspector]
    public GameObject m_wallContainer;
    [HideInInspector]
    public GameObject m_topWallContainer;

    [HideInInspector, SerializeField]
    private CollisionShape2D m_roomBounds;
    
    /// <summary>
    /// Indexed by SystemBalance.Index in GetMaxEnemies, so that index must stay below this array's
    /// length.
    /// </summary>
    public int[] m_maxEnemiesBalanced = new int[] { 10, 10, 10 };
    public int m_maxTraps = 10;
    public int m_maxCrystals = 10;
    public int m_maxStatues = 10;
    public int m_maxGodStatues = 10;
    /// <summary>
    /// A corridor stores a depth one lower than it is given; see the Depth setter.
    /// </summary>
    public bool m_corridor = false;
    public MinMaxRange m_maxSmallProps = new MinMaxRange(4f, 10f);
    public MinMaxRange m_maxLargeProps = new MinMaxRange(2f, 5f);
    public MinMaxRange m_maxFeatureProps = new MinMaxRange(0f, 2f);
    /// <summary>
    /// Back walls; those with m_split set are cut around the door whose index in m_doors is m_door.
    /// </summary>
    public List<BackWallData> m_walls;

    /// <summary>
    /// Starts at -1 so the first Update always sees a change (to 0 for an unseen room) and pushes
    /// alpha to the doors and sprites.
    /// </summary>
    float m_floorAlpha = -1f;
    float m_wallAlpha = -1f;

    /// <summary>
    /// Spawners placed by SpawnEnemySpawners; the spawns they still owe count as enemies remaining,
    /// which keeps the doors shut.
    /// </summary>
    List<PropSpawner> m_activeSpawners = new List<PropSpawner>();

    /// <summary>
    /// Areas already taken by props, spawners and SpawnConstraints children; placement reads this
    /// list so new objects avoid these areas.
    /// </summary>
    List<Rect> m_propRects = new List<Rect>();
    List<IDoorLock> m_doorLocks = new List<IDoorLock>();
    /// <summary>
    /// Lock animations spawned at each connected doorway when the doors slam; Update sends them
    /// "Unlock" when their lock opens.
    /// </summary>
    List<AnimStateMachine> m_doorLockEffects = new List<AnimStateMachine>();

    [HideInInspector]
    public bool m_playerInRoom = false;
    [HideInInspector]
    public bool m_hasContent = false;
    [HideInInspector]
    public bool m_hasEnemies = false;
    [HideInInspector]
    public bool m_isPowerupRoom = false;
    [HideInInspector]
    public bool m_isPortalRoom = false;
    [HideInInspector]
    public bool m_hasTraps = false;
    [HideInInspector]
    public bool m_hasGodStatues = false;

    int m_depth = 0;
    int m_breadth = 0;
    bool m_finishedBuilding = false;
    bool m_seenRoom = false;
    int m_timesVisited = 0;

    exSprite m_sprite;
    /// <summary>
    /// Set only while lock effects are showing; it is the front sprite of the first locked lock and
    /// marks which lock's release ends the effects.
    /// </summary>
    GameObject m_doorLockEffectPrefabFront;
    Stairs m_stairs;
    /// <summary>
    /// Recomputed at the end of every Update; neighbours read it through GetDoorsLocked to keep a
    /// shared door shut.
    /// </summary>
    bool m_doorsLocked;
    /// <summary>
    /// Set when doors slam (Update or CloseDoors) and never cleared in this class, so the reopen
    /// check in Update runs every frame after that.
    /// </summary>
    bool m_hasLockedDoors;
    bool m_shouldSpawnEnemies;
    Pathfinder m_pathfinder;

    /// <summary>
    /// Reset to zero only while the room is seen and occupied, so it counts seconds since the
    /// player last stood in it.
    /// </summary>
    float m_timeOutsideRoom;
    /// <summary>
    /// Becomes true once the player is deep enough past the nearest doorway; OnEntered clears it so
    /// each entry is judged again.
    /// </summary>
    bool m_fullyInRoom;

    public void SetPlayerInRoom(bool inRoom)
    {
        m_playerInRoom = inRoom;
    }

    public bool IsFullyInRoom() 
    {
        return m_fullyInRoom;
    }
    
    public bool GetDoorsLocked()
    {
        return m_doorsLocked;
    }

    /// <summary>
    /// Counts doorways with a door object; the rest are walled off in FinishBuilding.
    /// </summary>
    public int GetNumActiveDoors()
    {
        int count = 0;
        foreach (var door in m_doors)
        {
            if (door.m_doorObject != null)
            {
                count++;
            }    
        }

        return count;
    }

    public bool IsPointInRoom(Vector2 point) 
    {
        // The bounds polygon is stored relative to the room, so the world point is made local
        // before the test.
        point -= (Vector2)transform.position;
        return Utils.IsPointInPolygon(point, m_roomBounds.m_points);
    }
    
    public void SetStairs(Stairs stairs)
    {
        m_stairs = stairs;
    }

    public List<Vector2> GetRoomBounds()
    {
        return m_roomBounds.m_points;
    }
    
    /// <summary>
    /// With the default array {10, 10, 10}, every balance index 0 to 2 gives 10.
    /// </summary>
    public int GetMaxEnemies()
    {
        return m_maxEnemiesBalanced[SystemBalance.Index];
    }

    public bool HasContent()
    {
        return m_hasContent;
    }

    public bool HasStairs()
    {
        return m_stairs != null;
    }

    public bool HasPortal()
    {
        return m_isPortalRoom;
    }

    public bool HasPowerups()
    {
        return m_isPowerupRoom;
    }
    
    public bool HasTraps()
    {
        return m_hasTraps;
    }

    public bool HasGodStatues()
    {
        return m_hasGodStatues;
    }

    /// <summary>
    /// For each unused doorway it adds a box collider wall, plus a second copy for upward doorways,
    /// and cuts every flagged back wall into two clipped halves so an open door shows through.
    /// m_doors and m_walls must be filled first, and InitPathfinder skips the colliders made here.
    /// </summary>
    public void FinishBuilding()
    {   
        FinishedBuilding = true;

        foreach (var door in m_doors)
        {
            // Create walls
            if (door.m_doorObject == null)
            {
                GameObject doorWall = new GameObject("Wall", typeof(BoxCollider));
                // Walls on upward doorways take layer 24 and all others layer 9; the top-wall copy
                // below always uses 9.
                doorWall.layer = door.m_direction == DoorData.eDirection.Up ? 24 : 9;
                // Centred half a door width beyond the door position: a door at local (10, 0)
                // whose direction vector is (1, 0) gets a wall at room position plus (13, 0).
                doorWall.transform.localPosition = (Vector3)((Vector2)transform.position + (door.m_position + door.GetDirectionVector() * DOOR_WIDTH_HALF));
                
                // A direction vector with x beyond ±0.5 marks a side doorway, giving a box 6 wide
                // by 16 tall; otherwise it is 12 wide by 6 tall, and always 50 deep.
                doorWall.transform.localScale = new Vector3(
                    (Mathf.Abs(door.GetDirectionVector().x) > 0.5f) ? DOOR_WIDTH : 12f,
                    (Mathf.Abs(door.GetDirectionVector().x) > 0.5f) ? 16f : DOOR_WIDTH,
                    50f);

                // Without a wall container the wall stays at the scene root, so Update's collision
                // toggling does not reach it.
                if (m_wallContainer != null)
                {
                    doorWall.transform.parent = m_wallContainer.transform;
                }

                // attach to a separate top-wall container.
                if (door.m_direction == DoorData.eDirection.Up && m_topWallContainer != null)
                {
                    GameObject doorWall2 = new GameObject("Wall", typeof(BoxCollider));
                    doorWall2.layer = 9;
                    // Same wall shifted by Constants.TOP_WALL_OFFSET; it only counts while the
                    // top-wall container is active, which Update ties to the player being in the
                    // room.
                    doorWall2.transform.localPosition = (Vector3)((Vector2)transform.position + (door.m_position + door.GetDirectionVector() * DOOR_WIDTH_HALF + Constants.TOP_WALL_OFFSET));
                    
                    doorWall2.transform.localScale = new Vector3(
                        (Mathf.Abs(door.GetDirectionVector().x) > 0.5f) ? DOOR_WIDTH : 12f,
                        (Mathf.Abs(door.GetDirectionVector().x) > 0.5f) ? 16f : DOOR_WIDTH,
                        50f);

                    doorWall2.transform.parent = m_topWallContainer.transform;
                }
            }
        }

        foreach (var wall in m_walls)
        {
            // Only split walls whose door has a door object are cut; wall.m_door must be a valid
            // index into m_doors.
            if (wall.m_split == false)
            {
                continue;
            }

            if (m_doors[wall.m_door].m_doorObject == null)
            {
                continue;
            }

            GameObject splitter = new GameObject("Splitter");
            exClipping clip = splitter.AddComponent<exClipping>();
            clip.transform.parent = wall.m_sprite.transform;
            clip.transform.localPosition = Vector3.zero;

            Vector2 doorPos = m_doors[wall.m_door].m_position;

            clip.isDyanmic = true;

            // Wall centre's horizontal offset from the room, used to turn the room-local door x
            // into the wall sprite's local space.
            float tempXpos = wall.m_sprite.transform.position.x - this.transform.position.x;

            Rect rect = new Rect(0f, 0f, 1f, 1f);
            // Left half runs from the wall's left edge to 6 units left of the door: for a 40-wide
            // wall centred on the room and a door at x 5, that is -20 to -1.
            rect.xMin = -wall.m_sprite.width * 0.5f;
            rect.xMax = doorPos.x - 6f - tempXpos;
            
            rect.height = wall.m_sprite.height;
            clip.transform.localPosition = rect.center;
            clip.width = rect.width;
            clip.height = rect.height;

            Vector3 basePosition = wall.m_sprite.transform.position;
            basePosition.z = 0;

            // A pooled copy of the wall sprite, spawned under this room, supplies the right half;
            // its clipping child is taken from the copy.
            GameObject sprite2GO = ExtentionsMethodsPool.Spawn(wall.m_sprite.gameObject, basePosition, Quaternion.identity, transform);

            exClipping clip2 = sprite2GO.GetComponentInChildren<exClipping>();

            // Right half starts 6 units right of the door; in the example above it spans 11 to 20,
            // leaving a 12-unit gap over the doorway.
            rect.xMin = doorPos.x + 6f - tempXpos;
            rect.xMax = wall.m_sprite.width * 0.5f;
            clip2.transform.localPosition = rect.center;
            clip2.width = rect.width;
            clip2.height = rect.height;

            // Each clip is bound to its own sprite's plane, so each half only shows what lies
            // inside its rectangle.
            clip.AddPlane(wall.m_sprite.transform.GetComponent<exPlane>());
            clip2.AddPlane(sprite2GO.GetComponent<exPlane>());

            //have to do this for the palette tinted sprites to update properly after setting the clip rect.
            ColorTinter tinter = wall.m_sprite.GetComponent<ColorTinter>();
            if (tinter != null)
            {
                tinter.ReapplyTint();
            }
        }
    }

    public Pathfinder GetPathfinder()
    {
        return m_pathfinder;
    }

    /// <summary>
    /// The room bounds, moved to world space, are added with flag false and every qualifying
    /// obstacle with flag true; links are then worked out once. Call it after Awake (it reads
    /// m_roomBounds) and after the room's colliders exist.
    /// </summary>
    public void InitPathfinder()
    {
        m_pathfinder = new Pathfinder();

        // Add room bounds polygon
        Vector2[] bounds = m_roomBounds.m_points.ToArray();
        for( int i=0; i < bounds.Length; ++i )
            bounds[i] += (Vector2)transform.position;
        m_pathfinder.AddPolygon(bounds, false);

        // Find all the obstacles (wall tiles) in the room and add them to the pathfinder
        Collider[] colliders = transform.GetComponentsInChildren<Collider>();
        foreach (var col in colliders)
        {
            // Colliders under the wall containers are the doorway walls from FinishBuilding and
            // are left out of the graph.
            if ((m_wallContainer != null && col.transform.parent == m_wallContainer.transform) || (m_topWallContainer != null && col.transform.parent == m_topWallContainer.transform))
                continue;

            // Only colliders on layers 22, 9, 24 or 4 become obstacles; each is added as its
            // axis-aligned bounds rectangle, so rotated shapes grow to their box.
            if (col.gameObject.layer != 22 &&
                col.gameObject.layer != 9 &&
                col.gameObject.layer != 24 &&
                col.gameObject.layer != 4)
                continue;

            m_pathfinder.AddPolygon(new Vector2[] {
                new Vector2(col.bounds.min.x, col.bounds.min.y),
                new Vector2(col.bounds.min.x, col.bounds.max.y),
                new Vector2(col.bounds.max.x, col.bounds.max.y),
                new Vector2(col.bounds.max.x, col.bounds.min.y)
            }, true);
        }

        m_pathfinder.CalculateLinks(0);
    }

    // Use this for initialization
    void Awake()
    {
        m_sprite = GetComponent<exSprite>();
        // Assigns the bounds polygon used by IsPointInRoom, spawning and InitPathfinder.
        m_roomBounds = gameObject.GetComponentInChildren<CollisionShape2D>();

        if (m_topWallContainer != null)
        {
            // Hidden from the start; Update turns it on when the player is in the room.
            m_topWallContainer.SetActive(false);
        }

        SpawnConstraints[] spawnConstraints = GetComponentsInChildren<SpawnConstraints>();
        foreach (var constraint in spawnConstraints)
        {
            // Each constraint child reserves its minimum rect, centred on the child's world
            // position, so props avoid it.
            Rect rect = constraint.GetMinRect();
            rect.center = constraint.transform.position;
            m_propRects.Add(rect);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Lock effects are showing; they are released once no locked lock uses the same front
        // sprite as the one that started them.
        if (m_doorLockEffectPrefabFront)
        {
            bool allUnlocked = true;
            foreach (var doorLock in m_doorLocks)
            {
                if (doorLock.GetLocked() && m_doorLockEffectPrefabFront == doorLock.GetDoorSpriteFront())
                {
                    allUnlocked = false;
                    break;
                }
            }
            if (allUnlocked)
            {
                foreach (var effect in m_doorLockEffects)
                {
                    if (effect != null)
                    {
                       effect.SetStateIfFound("Unlock");
                    }
                }
                m_doorLockEffectPrefabFront = null;
            }
        }

        // Grows every frame and is reset below only while the player is inside a seen room.
        m_timeOutsideRoom += Time.deltaTime;

        float oldWallAlpha = m_wallAlpha;
        float oldFloorAlpha = m_floorAlpha;

        // Unseen rooms stay fully transparent. In a seen room, alpha rises by deltaTime over the
        // fade-in time: with a 0.5 s fade and 0.1 s frames it gains 0.2 per frame. When the player
        // leaves, walls fade to 0 and the floor stops at SystemLevel's floor fade-out alpha.
        if (m_seenRoom)
        {
            if (m_playerInRoom)
            {
                m_timeOutsideRoom = 0f;
                m_floorAlpha += (Time.deltaTime * 1f / SystemLevel.GetRoomFadeInTime());
                m_wallAlpha += (Time.deltaTime * 1f / SystemLevel.GetRoomFadeInTime());
                m_floorAlpha = Mathf.Clamp01(m_floorAlpha);
                m_wallAlpha = Mathf.Clamp01(m_wallAlpha);
            }
            else if (m_floorAlpha > 0f)
            {
                m_wallAlpha -= (Time.deltaTime * 1f / SystemLevel.GetWallFadeOutTime());
                m_floorAlpha -= (Time.deltaTime * 1f / SystemLevel.GetFloorFadeOutTime());
                m_wallAlpha = Mathf.Clamp01(m_wallAlpha);
                m_floorAlpha = Mathf.Clamp(m_floorAlpha, SystemLevel.GetFloorFadeOutAlpha(), 1f);
            }
        }
        else
        {
            m_wallAlpha = 0f;
            m_floorAlpha = 0f;
        }

        // When the floor alpha changes, each door is told the new alpha. The second value is this
        // room's floor alpha if this room is at least as clear as the neighbour (or has none),
        // otherwise 1.
        if (m_floorAlpha != oldFloorAlpha)
        {
            foreach (var door in m_doors)
            {
                bool attachedToClearerRoom = true;

                if (door.m_room != null)
                {
                    attachedToClearerRoom = (m_floorAlpha >= door.m_room.m_floorAlpha);
                }

                if (door.m_doorObject && door.m_doorObject.GetComponentsInChildren<exSprite>(true).Length > 0)
                {
                    door.m_doorObject.SetDoorAlpha(this, m_floorAlpha, attachedToClearerRoom ? m_floorAlpha : 1.0f);
                }
            }
        }

        // The room's own sprite gets the floor alpha and every other child sprite the wall alpha.
        // Sprites, active ColorTinters and active DepthHandlers are disabled while wall alpha is 0
        // and re-enabled above it. The floor sprite's alpha is only written here, when wall alpha
        // changed.
        if (m_wallAlpha != oldWallAlpha)
        {
            Color floorC = m_sprite.color;
            floorC.a = m_floorAlpha;
            m_sprite.color = floorC;

            Color wallC = floorC;
            wallC.a = m_wallAlpha;
            exSprite[] sprites = transform.GetComponentsInChildren<exSprite>(true);
            exSprite sprite = null;
            for (int i = 0; i < sprites.Length; ++i)
            {
                sprite = sprites[i];
                if (sprite != m_sprite)
                {
                    // Compared first so enabled is only written when it really changes.
                    if (sprite.enabled != m_wallAlpha > 0f)
                    {
                        sprite.enabled = (m_wallAlpha > 0f);
                    }
                    sprite.color = sprite.color.WithAlpha(m_wallAlpha);
                }
            }

            ColorTinter[] palColors = transform.GetComponentsInChildren<ColorTinter>(false);
            for (int i = 0; i < palColors.Length; ++i)
            {
                var palColor = palColors[i];
                if (palColor.enabled != (m_wallAlpha > 0f) )
                {
                    palColor.enabled = (m_wallAlpha > 0f);
                }
                // Enabled tinters are told the colour changed so their tint follows the new alpha.
                if( palColor.enabled )
                    palColors[i].OnSpriteColorChange();
            }

            DepthHandler[] depthMoves = transform.GetComponentsInChildren<DepthHandler>(false);
            for (int i = 0; i < depthMoves.Length; ++i)
            {
                var depthMove = depthMoves[i];
                if (depthMove.enabled != (m_wallAlpha > 0f))
                {
                    depthMove.enabled = (m_wallAlpha > 0f);
                }
            }
        }

        // Safeguard in case doors don't operate nicely
        if ( m_topWallContainer != null )
        {
            if( m_playerInRoom != m_topWallContainer.activeSelf )
                m_topWallContainer.SetActive(m_playerInRoom);
        }

        if (m_wallContainer != null)
        {
            // Only after map generation ends. Entering turns the walls on (timer is 0); after
            // leaving they stay on until the timer reaches 4 s, then go off.
            if (SystemLevel.MapGenerator.GetFinished() && m_playerInRoom != m_wallContainer.activeSelf)
            {
                m_wallContainer.SetActive((m_timeOutsideRoom < COLLISION_OFF_AFTER_TIME));
            }
        }

        // Spawns still owed by this room's spawners plus the alive count that SystemLevel reports;
        // the doors stay shut while this is above zero.
        int numSpawnedEnemiesRemaining = GetNumUnspawnedEnemies() + SystemLevel.GetEnemiesAlive();
        bool doorLocksActive = GetDoorsLocksActive();
        bool shouldSpawnOrAnyLocks = (m_shouldSpawnEnemies || doorLocksActive);

        if (m_seenRoom && m_playerInRoom)
        {
            bool noDoors = true;

            foreach (var module in m_doors)
            {
                if (module.m_doorObject != null)
                {
                    noDoors = false;
                    break;
                }
            }

            // Once locked with enemies left, or with no doors at all, the player counts as fully
            // inside without a distance check.
            if ((m_hasLockedDoors && numSpawnedEnemiesRemaining > 0) || noDoors)
            {
                m_fullyInRoom = true;
            }
            else
            {
                // Finds the door position nearest the hero by squared distance, using only
                // doorways that have a door object.
                float shortestDistance = float.MaxValue;
                DoorData shortestDoor = null;

                GameObject heroPlayerGO = SystemLevel.GetHeroPlayerData().GameObject;
                foreach (var door in m_doors)
                {
                    if (heroPlayerGO && door.m_doorObject != null)
                    {
                        float dist = ((Vector2)heroPlayerGO.transform.position-(door.m_position + (Vector2)transform.position)).sqrMagnitude;
                        if (dist < shortestDistance)
                        {
                            shortestDistance = dist;
                            shortestDoor = door;
                        }
                    }
                }

                if (shortestDoor != null)
                {
                    // Re-checked while not yet fully inside, or while within 10 units of a door,
                    // so the result can switch back near a doorway.
                    if (!m_fullyInRoom || shortestDistance < 100f) // 10 * 10 = 100
                    {
                        bool isHorizAngle = shortestDoor.m_direction == DoorData.eDirection.Left || shortestDoor.m_direction == DoorData.eDirection.Right;
                        float offset = isHorizAngle
                                            ? SLAM_DOOR_AT_DIST_HORIZ
                                            : SLAM_DOOR_AT_DIST_VERT;

                        // Projects the hero's offset from the door onto the opposite of the door's
                        // direction vector. For a side door with vector (-1, 0), a hero 5 units to
                        // its right gives 5, which is above 4, so the player is fully inside.
                        float distAlongDoorIn = Vector2.Dot(-shortestDoor.GetDirectionVector(), ((Vector2)heroPlayerGO.transform.position - (shortestDoor.m_position + (Vector2)transform.position)));
                        m_fullyInRoom = (distAlongDoorIn > offset);
                    }
                }
            }
        }

        // Slams once, on the first frame the player is fully inside while spawners are pending or
        // any lock is active.
        if (m_fullyInRoom && shouldSpawnOrAnyLocks)
        {
            if (m_hasLockedDoors == false)
            {
                AudioCue door_close = null;
                foreach (var door in m_doors)
                {
                    if (door.m_doorObject != null)
                    {
                        // Every real door slams, told whether enemies will spawn and whether locks
                        // are active; the first door's close sound is played once for all.
                        door.m_doorObject.Slam(m_shouldSpawnEnemies, doorLocksActive);
                        if (door_close == null)
                        {
                            door_close = door.m_doorObject.m_soundClose;
                        }
                    }
                }

                if (m_stairs != null)
                {
                    m_stairs.Close();
                }

                if (door_close && shouldSpawnOrAnyLocks)
                {
                    SystemAudio.Play(door_close, transform);
                }

                m_hasLockedDoors = true;

                m_doorLockEffectPrefabFront = null;
                GameObject effectPrefabSide = null;

                // Takes the front and side effect prefabs from the first locked locks that supply
                // them, stopping once both are found.
                foreach (IDoorLock doorLock in m_doorLocks)
                {
                    if (doorLock.GetLocked())
                    {
                        if (m_doorLockEffectPrefabFront == null)
                        {
                            m_doorLockEffectPrefabFront = doorLock.GetDoorSpriteFront();
                        }
                        if (effectPrefabSide == null)
                        {
                            effectPrefabSide = doorLock.GetDoorSpriteSide();
                        }
                    }

                    if (m_doorLockEffectPrefabFront && effectPrefabSide)
                    {
                        break;
                    }
                }

                foreach (var m_door in m_doors)
                {
                    if (m_door.m_room != null)
                    {
                        // Upward and downward doorways use the front effect and side doorways the
                        // side effect; doorways without a neighbouring room get none.
                        GameObject effectPrefab = m_door.m_direction == DoorData.eDirection.Down || m_door.m_direction == DoorData.eDirection.Up ? m_doorLockEffectPrefabFront : effectPrefabSide;
                        if (effectPrefab != null)
                        {
                            GameObject doorLockEffect = ExtentionsMethodsPool.SpawnBegin(effectPrefab,
                                                                                         (Vector3)((Vector2)transform.position + m_door.m_position), Quaternion.identity);
                            doorLockEffect.transform.parent = transform;
                            // Side effects face one way, so right-hand doors mirror theirs with an
                            // x scale of -1.
                            if (m_door.m_direction == DoorData.eDirection.Right)
                            {
                                doorLockEffect.transform.localScale = new Vector3(-1f, 1f, 1f);
                            }
                            m_doorLockEffects.Add(doorLockEffect.GetComponent<AnimStateMachine>());
                            ExtentionsMethodsPool.SpawnFinalize(doorLockEffect);
                        }
                    }
                }
            }
        }

        if (m_seenRoom && m_hasLockedDoors)
        {
            // Reopens once no enemies remain or no lock is active. A door is skipped if the room
            // beyond it holds the player and reports its own doors locked.
            if (numSpawnedEnemiesRemaining == 0 || !doorLocksActive)
            {
                bool usePlaySound = false;
                AudioCue door_open = null;

                foreach (var module in m_doors)
                {
                    if (module.m_doorObject)
                    {
                        bool doorLocked = (module.m_room != null && module.m_room.m_playerInRoom && module.m_room.GetDoorsLocked());
                        if (doorLocked == false)
                        {
                            // Doors open only when no enemies remain; a blocked door is unblocked
                            // as soon as no lock is active, even with enemies left.
                            if ((numSpawnedEnemiesRemaining == 0) && (module.m_doorObject.GetOpen() == false))
                            {
                                module.m_doorObject.Open();
                                door_open = module.m_doorObject.m_soundOpen;
                                usePlaySound = true;
                            }

                            if (doorLocksActive == false && module.m_doorObject.GetBlocked())
                            {
                                module.m_doorObject.Unblock();
                            }
                        }
                    }
                }

                // Opening the stairs drops the door-open sound for this frame.
                if (m_stairs != null && numSpawnedEnemiesRemaining == 0)
                {
                    m_stairs.Open();
                    usePlaySound = false;
                }

                if (usePlaySound && m_playerInRoom && door_open != null)
                {
                    SystemAudio.Play(door_open, transform);
                }
            }
        }

        // Locked if enemies are due but the doors have not slammed yet, any lock is active, or
        // enemies remain; neighbours read this through GetDoorsLocked.
        m_doorsLocked = ((m_shouldSpawnEnemies && !m_hasLockedDoors) || doorLocksActive || numSpawnedEnemiesRemaining > 0);
    }

    public void AddPropRect(Rect propRect)
    {
        m_propRects.Add(propRect);
    }

    /// <summary>
    /// Makes num attempts and returns how many spawned; an attempt fails when the group gives no
    /// object or SpawnInRoom finds no place for it.
    /// </summary>
    public int SpawnProps(SpawnGroup group, int num)
    {
        int spawnedCount = 0;
        for (int i = 0; i < num; ++i)
        {
            GameObject go = group.GetObject();
            if (go && SpawnInRoom(go) != null)
            {
                ++spawnedCount;
            }
        }

        return spawnedCount;
    }

    public int SpawnEnemySpawners(int baseEnemyCount)
    {
        int spawnCount = 0;
        // Attempts are capped at this room's maximum: with a maximum of 10 and 14 requested, 10
        // spawners are tried, each set for one spawn.
        baseEnemyCount = Mathf.Min(GetMaxEnemies(), baseEnemyCount);
        int numAttempts = baseEnemyCount;
        for (int i = 0; i < numAttempts; ++i)
        {
            int num = 0;

            num = 1; // Always spawn 1, so maxEnemies forces the number of attempted spawns.
            if (num > 0)
            {
                GameObject spawnerGO = SpawnInRoom(SystemLevel.PrefabPropSpawner);

                if (spawnerGO == null)
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log("Failed to spawn spawner, retrying");
                    }
                    // One retry; SpawnInRoom may give a new position, since the rect reserved on
                    // success is the only placement state it adds.
                    spawnerGO = SpawnInRoom(SystemLevel.PrefabPropSpawner);
                }

                if (spawnerGO == null && Debug.isDebugBuild)
                {
                    Debug.Log("Failed to spawn spawner.");
                }
                
                if (spawnerGO != null)
                {
                    spawnerGO.GetComponent<PropSpawner>().Initialise(num);
                    m_activeSpawners.Add(spawnerGO.GetComponent<PropSpawner>());
                    ++spawnCount;
                }
            }
        }

        if (spawnCount > 0)
        {
            // Any placed spawner marks the room for spawning, which Update uses to slam the doors
            // once the player is fully inside.
            m_shouldSpawnEnemies = true;

            if (Debug.isDebugBuild)
            {
                Debug.Log("Spawned " + spawnCount + " spawners, tried to spawn " + numAttempts);
            }
        }
        else if (numAttempts > 0 && Debug.isDebugBuild)
        {
            Debug.Log("Failed to spawn spawners - couldn't find position");
        }

        return spawnCount;
    }

    public void MsgAddDoorLock(IDoorLock doorLock)
    {
        m_doorLocks.Add(doorLock);
    }

	public void DebugUnlockDoors()
	{
		// With no locks, no spawners and nothing pending, the next Update can find enemies and
		// locks cleared and reopen the doors.
		m_doorLocks.Clear();
        m_activeSpawners.Clear();
        m_shouldSpawnEnemies = false;
	}

    public int GetNumUnspawnedEnemies()
    {
        int num = 0;
        foreach (var spawner in m_activeSpawners)
        {
            num += spawner.NumSpawnsRemaining;
        }
        return num;
    }

    public DoorData FindDoor(DoorData.eDirection direction)
    {
        foreach (var module in m_doors)
        {
            if (module.m_direction == direction)
            {
                return module;
            }
        }

        return null;
    }

    public int Depth
    {
        get{return m_depth;}
        set 
        { 
            // Corridors store one less than the given depth unless it is 0: a corridor given 3
            // stores 2, and given 0 stores 0.
            m_depth = m_corridor && value > 0 ? (value-1) : value;
        }
    }
    
    public int Breadth
    {
        get{return m_breadth;}
        set{m_breadth = value;} 
    }

    public bool FinishedBuilding
    {
        get{return m_finishedBuilding;}
        set{m_finishedBuilding = value;}
    }

    public bool GetSeenRoom()
    {
        return m_seenRoom;
    }

    public int GetTimesVisited()
    {
        return m_timesVisited;
    }

    public void OnDoorOpened()
    {

    }

    public void OnEntered()
    { 
        // Clears the fully-inside flag so Update checks the doorway distance again for this entry.
        m_fullyInRoom = false;
        m_timesVisited++;
    }

    /// <summary>
    /// Runs once per room: marks it seen (which lets Update fade it in), resets the visit count and
    /// reveals the room and its doors.
    /// </summary>
    public void OnEnteredFirstTime()
    {
        if (!m_seenRoom)
        {
            m_seenRoom = true;
            // Visits counted before the room is first seen are discarded here.
            m_timesVisited = 0;
            gameObject.layer = 0;
            SetHidden(false);

            foreach (var module in m_doors)
            {
                if (module.m_doorObject != null)
                {
                    module.m_doorObject.OnRoomSeen();
                }
            }
        }
    }

    public void SetHidden(bool hidden)
    {
        // Hidden rooms use layer 12 and visible ones 0. Sprites are toggled even on inactive
        // children, but door objects are only ever activated here, never deactivated.
        gameObject.layer = hidden ? 12 : 0;
        exSprite[] sprites = transform.GetComponentsInChildren<exSprite>(true);
        for (int i=0; i<sprites.Length; ++i)
        {
            sprites[i].enabled = !hidden;
        }
        if (!hidden)
        {
            foreach(var door in m_doors)
            {
                if (door.m_doorObject)
                {
                    door.m_doorObject.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Borrows a temporary SpawnConstraints for its placement logic. A zero result counts as
    /// failure, so it retries ignoring reserved prop areas; if that fails too, zero is returned.
    /// The point is not reserved.
    /// </summary>
    public Vector2 CalcRandomPointInRoom(float offsetFromWall)
    {
        SpawnConstraints sc = this.gameObject.AddComponent<SpawnConstraints>();
        sc.SetDistFromWall(offsetFromWall);
        Vector2 position = sc.GetSpawnPosition(m_propRects, m_roomBounds);
        if (position == Vector2.zero)
        {
            position = sc.GetSpawnPosition(new List<Rect>(), m_roomBounds);
        }
        Destroy(sc);
        return position;
    }

    /// <summary>
    /// Keeps the ideal position if it lies inside the bounds polygon; otherwise picks a point 4
    /// units from the walls, ignoring props, with z set to 0.
    /// </summary>
    public Vector3 CalcPlayerSpawnPos(Vector3 idealPos)
    {
        if( IsPointInRoom(idealPos) )
            return idealPos;

        SpawnConstraints sc = this.gameObject.AddComponent<SpawnConstraints>();
        sc.SetDistFromWall(4);
        Vector2 position = sc.GetSpawnPosition(new List<Rect>(), m_roomBounds);
        Destroy(sc);
        return position;
    }

    /// <summary>
    /// Places a prefab where its SpawnConstraints allow. It returns null if the prefab has none or
    /// the position comes back as zero. On success it reserves the prefab's minimum rect, takes z
    /// from the constraints and spawns under this room.
    /// </summary>
    public GameObject SpawnInRoom(GameObject prefab)
    {
        SpawnConstraints constraints = prefab.GetComponent<SpawnConstraints>();
        if (constraints == null)
        {
            return null;
        }
        
        Vector3 position = constraints.GetSpawnPosition(m_propRects, m_roomBounds);
        if (position == Vector3.zero)
        {
            return null;
        }
        
        Rect minRect = constraints.GetMinRect();
        minRect.center = position;
        m_propRects.Add(minRect);
        
        position.z = constraints.GetZDepth();

        GameObject spawnedGo = ExtentionsMethodsPool.Spawn(prefab, position, Quaternion.identity, transform);

        // Every child sprite except the room's own, not just the new object's, is set to alpha 0
        // after a spawn.
        exSprite[] sprites = transform.GetComponentsInChildren<exSprite>(true);
        exSprite sprite = null;
        for (int i = 0; i < sprites.Length; ++i)
        {
            sprite = sprites[i];
            if (sprite != m_sprite)
            {
                sprite.color = sprite.color.WithAlpha(0f);
            }
        }

        return spawnedGo;
    }

    /// <summary>
    /// Places at the given position without a placement check, but still reserves the rect so later
    /// automatic spawns avoid it; null if the prefab has no SpawnConstraints.
    /// </summary>
    public GameObject SpawnInRoom(GameObject prefab, Vector3 position)
    {
        SpawnConstraints constraints = prefab.GetComponent<SpawnConstraints>();
        if (constraints == null)
        {
            return null;
        }

        Rect propRect = constraints.GetMinRect();
        propRect.center = position;
        m_propRects.Add(propRect);

        GameObject spawnedGo = ExtentionsMethodsPool.Spawn(prefab, position, Quaternion.identity, transform);

        return spawnedGo;
    }

    /// <summary>
    /// Depth-first search for the door that leads toward a room with stairs. It skips the room it
    /// came from and returns the first matching door in m_doors order, not the nearest.
    /// </summary>
    public DoorData GetDoorToStairs(Room prevRoom = null)
    {
        foreach (var module in m_doors)
        {
            if (module.m_room != prevRoom && module.m_room != null)
            {
                if (module.m_room.m_stairs != null)
                {
                    return module;
                }
                else if (module.m_room.GetDoorToStairs(this) != null)
                {
                    return module;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same walk as GetDoorToStairs, but returns the first powerup room reached rather than the
    /// door toward it.
    /// </summary>
    public Room FindPowerupRoom(Room fromRoom = null)
    {
        foreach (var door in m_doors)
        {
            if (door.m_room != fromRoom && door.m_room != null)
            {
                if (door.m_room.m_isPowerupRoom)
                {
                    return door.m_room;
                }

                Room room = door.m_room.FindPowerupRoom(this);
                if (room != null)
                {
                    return room;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Looks only at direct neighbours, excluding fromRoom.
    /// </summary>
    public bool HasDoorToPowerupRoom(Room fromRoom = null)
    {
        foreach (var module in m_doors)
        {
            if (module.m_room != fromRoom && module.m_room != null && module.m_room.m_isPowerupRoom)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns a door leading toward a room that borders a powerup room. The neighbour test passes
    /// prevRoom, not this room, so only prevRoom is excluded from that check.
    /// </summary>
    public DoorData GetDoorToPowerupRoomEntrance(Room prevRoom)
    {
        foreach( var module in m_doors )
        {
            if (module.m_room != prevRoom && module.m_room != null)
            {
                // Check for direct door to powerup room
                if (module.m_room.HasDoorToPowerupRoom(prevRoom))
                {
                    return module;
                }
                // Check for indirect door to powerup room
                else if (module.m_room.GetDoorToPowerupRoomEntrance(this) != null)
                {
                    return module;
                }
            }
        }
        
        return null;
    }

    public DoorData GetDoorToPowerupRoom(Room prevRoom = null)
    {
        foreach( var module in m_doors )
        {
            if (module.m_room != prevRoom && module.m_room != null)
            {
                if (module.m_room.m_isPowerupRoom)
                {
                    return module;
                }
                else if (module.m_room.GetDoorToPowerupRoom(this) != null)
                {
                    return module;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Unlike the searches above, it compares all branches and keeps the one whose returned
    /// distance is smallest. A door straight into a god-statue room returns at once with distance
    /// unchanged. Otherwise distance grows by the best branch's value: from 0, a neighbour that
    /// borders a god-statue room returns 1, so distance becomes 1.
    /// </summary>
    public DoorData GetDoorToStoreTeleporter(Room prevRoom, ref int distance)
    {
        int storeTeleDistance = Int32.MaxValue;
        DoorData storeTeleDoor = null;
        foreach( var module in m_doors )
        {
            if (module.m_room != prevRoom && module.m_room != null)
            {
                // The first door into a room with god statues is returned at once.
                if (module.m_room.m_hasGodStatues)
                {
                    return module;
                }

                int newDistance = distance + 1;
                if (module.m_room.GetDoorToStoreTeleporter(this, ref newDistance) != null)
                {
                    if (newDistance < storeTeleDistance || storeTeleDoor == null)
                    {
                        storeTeleDoor = module;
                        storeTeleDistance = newDistance;
                    }
                }
            }
        }

        if (storeTeleDoor != null)
        {
            distance += storeTeleDistance;
            return storeTeleDoor;
        }

        return null;
    }

    public Room FindPortalRoom(Room fromRoom = null)
    {
        foreach (var door in m_doors)
        {
            if (door.m_room != fromRoom && door.m_room != null)
            {
                if (door.m_room.m_isPortalRoom)
                {
                    return door.m_room;
                }

                Room room = door.m_room.FindPortalRoom(this);
                if (room != null)
                {
                    return room;
                }
            }
        }

        return null;
    }

    public DoorData GetDoorToPortalRoom(Room prevRoom = null)
    {
        foreach (var module in m_doors)
        {
            if (module.m_room != prevRoom && module.m_room != null)
            {
                if (module.m_room.m_isPortalRoom)
                {
                    return module;
                }
                else if (module.m_room.GetDoorToPortalRoom(this) != null)
                {
                    return module;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// First doorway that leads to another room, whether or not it has a door object.
    /// </summary>
    public DoorData GetFirstDoor()
    {
        foreach (var module in m_doors)
        {
            if (module.m_room != null)
            {
                return module;
            }
        }

        return null;
    }

    /// <summary>
    /// Same distance-ranked search as GetDoorToStoreTeleporter; the target is a neighbour not yet
    /// seen that is not a powerup room.
    /// </summary>
    public DoorData GetDoorToUnopenedDoor(Room prevRoom, ref int distance)
    {
        int storeTeleDistance = int.MaxValue;
        DoorData storeTeleDoor = null;
        foreach (var door in m_doors)
        {
            if (door.m_room != prevRoom && door.m_room != null)
            {
                if (!door.m_room.m_seenRoom && !door.m_room.HasPowerups() )
                {
                    return door;
                }

                int newDistance = distance + 1;
                if (door.m_room.GetDoorToUnopenedDoor(this, ref newDistance) != null)
                {
                    if (newDistance < storeTeleDistance || storeTeleDoor == null)
                    {
                        storeTeleDoor = door;
                        storeTeleDistance = newDistance;
                    }
                }
            }
        }

        if (storeTeleDoor != null)
        {
            distance += storeTeleDistance;

            return storeTeleDoor;
        }

        return null;
    }

    /// <summary>
    /// Slams every door and closes the stairs at once, with no distance check. Setting
    /// m_hasLockedDoors lets Update reopen them once no enemies remain.
    /// </summary>
    public void CloseDoors()
    {
        AudioCue door_close = null;
        foreach (var module in m_doors)
        {
            if (module.m_doorObject != null)
            {  
                module.m_doorObject.Slam(true, false);
                if (door_close == null)
                {
                    door_close = module.m_doorObject.m_soundClose;
                }
            }
        }

        if (m_stairs != null)
        {
            m_stairs.Close();
        }

        if (door_close)
        {
            SystemAudio.Play(door_close, transform);
        }

        m_hasLockedDoors = true;
    }

	#region private and protected
    /// <summary>
    /// Null entries are ignored; any lock reporting locked makes this true.
    /// </summary>
    bool GetDoorsLocksActive()
    {
        foreach (var doorLock in m_doorLocks)
        {
            if (doorLock != null && doorLock.GetLocked()) 
            {
                return true;
            }
        }

        return false;
    }
    #endregion
}

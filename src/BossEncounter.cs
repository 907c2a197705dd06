/*
 * Runs a scripted boss fight entered through a portal. Start launches a coroutine that plays the
 * hero's portal animations, builds an entry room and a boss room far from the level, moves the
 * hero there and turns the other players into ghosts. The owner then reports deaths through
 * OnHeroKilled or OnBossKilled. A hero death either ends the game as a loss once total boss
 * attempts reach the allowed count, or respawns the hero at the portal and despawns the encounter
 * rooms. A boss kill ends the game as a win. All sequences are coroutines on the level system and
 * share the flags, portal and saved return room.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Serializable so Unity stores the SerializeField settings below as part of whatever object holds
/// this class.
/// </summary>
[System.Serializable]
public class BossEncounter
{
    /// <summary>
    /// Boss spawn point, added to the boss room's transform position in BeginEncounter.
    /// </summary>
    [SerializeField]
    private Vector2 m_bossPosition = Vector2.zero;

    /// <summary>
    /// Hero offset from the portal while activating it; its x is mirrored when the hero stands to
    /// the right of the portal.
    /// </summary>
    [SerializeField]
    private Vector2 m_playerEnterPortalOffset = Vector2.zero;

    /// <summary>
    /// Hero offset from the portal on respawn; its x is mirrored afterwards if the new hero ends up
    /// facing left.
    /// </summary>
    [SerializeField]
    private Vector2 m_playerExitPortalOffset = Vector2.zero;

    /// <summary>
    /// Hero position in the entry room, added to the fixed point (10000, 0, 0) near where
    /// BeginEncounter spawns that room.
    /// </summary>
    [SerializeField]
    private Vector2 m_playerEntryRoomOffset = Vector2.zero;

    [SerializeField]
    private string m_bossNameText = "- Challenge KOUROK -";

    [SerializeField]
    private Room m_bossRoom;
    /// <summary>
    /// One of these is picked with Random.Range over the whole array on each encounter.
    /// </summary>
    [SerializeField]
    private Room[] m_entryRooms;
	[SerializeField]
	private GameObject m_boss;
    [SerializeField]
    private SpawnGroup m_entryRoomStatues;
	[SerializeField]
    private SpawnGroup m_entryRoomProps;
    [SerializeField]
    private SpawnGroup m_bossRoomProps;
    
    [SerializeField]
    private exSpriteAnimClip m_playerActivatePortalAnim;
    [SerializeField]
    private exSpriteAnimClip m_playerEnterPortalAnim;
    [SerializeField]
    private exSpriteAnimClip m_playerTeleportedAnim;
    /// <summary>
    /// Indexed by the total boss attempts; see the selection loop in the death sequences.
    /// </summary>
    [SerializeField]
    private exSpriteAnimClip[] m_playerDeathAnims;
    [SerializeField]
    private exSpriteAnimClip m_playerExitPortalAnim;

    [SerializeField]
    private Vector2 m_bossTextOffset = Vector2.zero;
    [SerializeField]
    private TextMesh m_bossTextPrefab;
    /// <summary>
    /// Spawned only on the last allowed attempt, when no attempts remain.
    /// </summary>
    [SerializeField]
    private TextMesh m_bossAttemptTextPrefab;
   
    [SerializeField]
    private Vector2 m_bossKilledEffectOffset = Vector2.zero;
    [SerializeField]
    private Effect m_bossKilledEffectPrefab;


    /// <summary>
    /// Set once the portal sequence passes its hero check and cleared only at the end of a respawn;
    /// the win and loss sequences end the game with it still set.
    /// </summary>
    private bool m_encounterActive;
    /// <summary>
    /// Room the hero left from; the respawn teleports back into it.
    /// </summary>
    private Room m_teleportRoom;
    /// <summary>
    /// Hero position saved just before the move to the entry room; used for the respawn only when
    /// there is no portal.
    /// </summary>
    private Vector2 m_teleportPosition = Vector2.zero;
    /// <summary>
    /// Set by either death sequence and reset at each portal start; while set, a boss kill does
    /// nothing.
    /// </summary>
    private bool m_heroKilled;

    private GameObject m_portal;
    private GameObject m_bossInstance;

    /// <summary>
    /// BeginEncounter adds both rooms here and the respawn sequence despawns them.
    /// </summary>
    private List<GameObject> m_destroyOnEncounterEnd = new List<GameObject>();

    /// <summary>
    /// The portal may be null; the sequence then skips every portal-specific step.
    /// </summary>
    public void Start(Room currentRoom, GameObject portal)
    {
        m_teleportRoom = currentRoom;
        SystemLevel.Get.StartCoroutine(CoroutinePortalSequence(portal));
    }

    public bool GetEncounterAttempted()
    {
        // Stays true after a hero death even once the respawn clears the active flag.
        return m_encounterActive || m_heroKilled;
    }
    
    public bool GetActive()
    {
        return m_encounterActive;
    }

    public void OnHeroKilled(Player killed, DamageInfo damage)
    {
        // SendMessage runs the boss's handlers immediately, before either death sequence is
        // started.
        m_bossInstance.SendMessage("MsgHeroKilled");

	    // With 3 attempts allowed, a total of 3 or more leads to the loss sequence and 2 or fewer
	    // to a respawn.
	    if(SystemPlayers.GetTotalBossAttempts() >= Constants.BOSS_ATTEMPTS_ALLOWED)
        {
            SystemLevel.Get.StartCoroutine(CoroutineHeroKilledFinalSequence(killed, damage));
		}
		else
		{
            SystemLevel.Get.StartCoroutine(CoroutineHeroKilledSequence(killed, damage));
		}
    }
    
    public void OnBossKilled()
    {
        SystemLevel.Get.StartCoroutine(CoroutineBossKilledSequence());
    }

    public void OnBossDeathComplete()
    {
    }

    private IEnumerator CoroutinePortalSequence(GameObject portal)
    {
        // Without a hero object the coroutine ends before touching any state, so the encounter
        // never becomes active.
        if (SystemLevel.GetHeroPlayerData() == null || SystemLevel.GetHeroPlayerData().GameObject == null)
        {
            yield break;
        }
	
        m_encounterActive = true;
        m_heroKilled = false;
        m_portal = portal;

        GameObject hero = SystemLevel.GetHeroPlayerData().GameObject;
        exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();

        SystemLevel.GetHeroPlayerData().OnBossEncounterStarted();

        // Read after the hero data is told the encounter started; with 3 allowed and a total of 3
        // this is 0, which marks the last attempt.
        int bossAttemptsRemaining = Constants.BOSS_ATTEMPTS_ALLOWED - SystemPlayers.GetTotalBossAttempts();

        SystemLevel.GetHeroPlayerData().GameObject.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);
        if (m_portal != null)
        {
            // A hero left of the portal keeps scale one; otherwise the x scale of -1 flips the
            // sprite and mirrors the offset, so (1.5, 0) becomes (-1.5, 0).
            Vector3 heroScaleX = hero.transform.position.x < m_portal.transform.position.x ? Vector3.one : new Vector3(-1f, 1f, 1f);

            Vector3 offsetFlipped = m_playerEnterPortalOffset;
            offsetFlipped.Scale(heroScaleX);

            hero.transform.position = m_portal.transform.position + offsetFlipped;
            hero.transform.localScale = heroScaleX;
        }
        heroAnim.AddAnimation(m_playerActivatePortalAnim);
        heroAnim.Play(m_playerActivatePortalAnim.name);

        yield return Wait.ForTime(0.8f);

        if (m_portal != null)
        {
            m_portal.SendMessage("MsgSetState", "OpenPortal");
            m_portal.SendMessage("MsgMeltStones");
        }
        SystemAudio.StopMusic(1f);

        yield return Wait.ForTime(1.7f);

        heroAnim.AddAnimation(m_playerEnterPortalAnim);
        heroAnim.Play(m_playerEnterPortalAnim.name);

        yield return Wait.ForTime(1.2f);

        // On the last attempt the portal is destroyed and the sequence waits an extra 3 seconds.
        if (bossAttemptsRemaining == 0)
        {
            if (m_portal != null)
            {
                m_portal.SendMessage("MsgSetState", "DestroyPortal");
            }
            yield return Wait.ForTime(3f);
        }

        // The level's flicker calls bracket the room switch: despawn before BeginEncounter,
        // reposition right after it and again one frame later, and spawn once the title text is
        // up.
        SystemLevel.Get.FlickerDespawn();

        yield return Wait.ForTime(1f);

        BeginEncounter();
        SystemLevel.Get.FlickerReposition();

        yield return Wait.ForEndOfFrame();

        SystemLevel.Get.FlickerReposition();

        GameObject bossTextObj = null;
        GameObject bossText2Obj = null;
        // The title text is optional; it is despawned 1.8 seconds after it appears (0.05 + 0.3 +
        // 0.45 + 1).
        if (m_bossTextPrefab != null)
        {
            bossTextObj = m_bossTextPrefab.gameObject.Spawn();
            bossTextObj.GetComponent<TextMesh>().text = m_bossNameText;
        }
        yield return Wait.ForTime(0.05f);

        SystemMain.PlayMusic(Constants.Get.m_musicBossLeadIn, 0.1f);

        yield return Wait.ForTime(0.3f);

        SystemLevel.Get.FlickerSpawn();

        yield return Wait.ForTime(0.45f);

        heroAnim.AddAnimation(m_playerTeleportedAnim);
        heroAnim.Play(m_playerTeleportedAnim.name);

        yield return Wait.ForTime(1f);

        if (bossTextObj != null)
        {
            bossTextObj.Despawn();
        }

        yield return Wait.ForTime(1f);

        if (m_bossAttemptTextPrefab != null && bossAttemptsRemaining == 0)
        {
            bossText2Obj = m_bossAttemptTextPrefab.gameObject.Spawn();
        }

        // Waits at least one frame, then until the teleported clip stops, before sending
        // MsgExitPortal.
        do
        {
            yield return Wait.ForEndOfFrame();
        }
        while (heroAnim.IsPlaying(m_playerTeleportedAnim.name));

        SystemLevel.GetHeroPlayerData().GameObject.SendMessage("MsgExitPortal", SendMessageOptions.DontRequireReceiver);

        yield return Wait.ForTime(3.5f);

        // The attempt text stays up 3.5 seconds after the exit message.
        if (bossText2Obj != null)
        {
            bossText2Obj.Despawn();
        }
    }

    /// <summary>
    /// Builds the whole encounter in one frame: rooms, door removal, boss, props, hero move and
    /// ghosts.
    /// </summary>
    private void BeginEncounter()
    {
        Room entryRoom = null;
        // Spawned at x 10000, far from the level, so the encounter rooms stay apart from the
        // level's own rooms.
        GameObject entryRoomGO = m_entryRooms[Random.Range(0, m_entryRooms.Length)].gameObject.Spawn(new Vector3(10000f, 0, 100f), Quaternion.identity);
        entryRoom = entryRoomGO.GetComponent<Room>();

        Room bossRoom = null;
        // Each door is tried in order; the first one where the generator returns a room is used
        // and the rest are left alone.
        foreach (DoorData doorData in entryRoom.m_doors)
        {
            bossRoom = SystemLevel.MapGenerator.SpawnFromDoor(m_bossRoom, entryRoom, doorData);
            if (bossRoom != null)
            {
                break;
            }
        }

        entryRoom.FinishBuilding();
        bossRoom.FinishBuilding();

        m_destroyOnEncounterEnd.Add(entryRoom.gameObject);
        m_destroyOnEncounterEnd.Add(bossRoom.gameObject);

        // Door objects are despawned and their references cleared in both rooms, so neither room
        // keeps any door objects.
        foreach (DoorData doorData in entryRoom.m_doors)
        {
            if (doorData.m_doorObject != null)
            {
                doorData.m_doorObject.gameObject.Despawn();
            }
            doorData.m_doorObject = null;
        }
        foreach (DoorData doorData in bossRoom.m_doors)
        {
            if (doorData.m_doorObject != null)
            {
                doorData.m_doorObject.gameObject.Despawn();
            }
            doorData.m_doorObject = null;
        }

        // The instance is kept so OnHeroKilled can message the boss.
        m_bossInstance = bossRoom.SpawnInRoom(m_boss, (Vector2)bossRoom.transform.position + m_bossPosition);
        
        bossRoom.SpawnProps(m_bossRoomProps, m_entryRoomProps.GetNumToSpawn());
        bossRoom.m_hasContent = true;

        entryRoom.SpawnProps(m_entryRoomStatues, m_entryRoomStatues.GetNumToSpawn());
        entryRoom.SpawnProps(m_entryRoomProps, m_entryRoomProps.GetNumToSpawn());

        entryRoom.m_hasContent = true;

        // Saved before the hero is moved, as the respawn position used when no portal exists.
        m_teleportPosition = SystemLevel.GetHeroPlayerData().GameObject.transform.position;
        SystemLevel.GetHeroPlayerData().GameObject.transform.position = new Vector3(10000f, 0f, 0f) + (Vector3)m_playerEntryRoomOffset;

        SystemLevel.Get.OnTeleportToRoom(entryRoom);

        // Each non-hero player with a live object is despawned and replaced by a ghost; the hero's
        // slot is untouched.
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
            PlayerData player = SystemPlayers.GetPlayer(i);
            if (!player.IsHero && player.GameObject != null)
            {
                player.GameObject.Despawn();
                SystemLevel.Get.SpawnGhost(player, null);
            }
        }
    }

    /// <summary>
    /// Loss path: plays the hero's death, then ends the game as lost.
    /// </summary>
    IEnumerator CoroutineHeroKilledFinalSequence(Player hero, DamageInfo damage)
    {
        PlayerData heroPlayerData = hero.GetPlayerData();
        int bossAttempts = SystemPlayers.GetTotalBossAttempts();

        yield return Wait.ForEndOfFrame();

        // When the killing damage has a known owner, that owner is set back to its "Active"
        // animation state; the null checks let deaths without a source pass.
        if (damage != null && damage.m_source != null && damage.m_source.m_sourceOwner != null)
        {
            damage.m_source.m_sourceOwner.SendMessage("AnimSetState", "Active", SendMessageOptions.DontRequireReceiver);
        }
        m_heroKilled = true;
        SystemAudio.StopMusic(0.1f);
        SystemLevel.GetGUI().Hide();

        // Dead non-hero players with objects are despawned; the hero is excluded by comparing
        // player data.
        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
            PlayerData player = SystemPlayers.GetPlayer(i);
            if (!player.IsAlive && player.GameObject != null && player != heroPlayerData)
            {
                player.GameObject.Despawn();
            }
        }

        hero.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);
        exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();

        exSpriteAnimClip heroDeathAnimClip = null;
        // Stops after bossAttempts entries or at the first null clip, keeping the last one
        // reached: 2 attempts with clips [a, b, c] give b, and 3 attempts with [a, null, c] give
        // a.
        for (int i = 0; i < bossAttempts && i < m_playerDeathAnims.Length && m_playerDeathAnims[i] != null; ++i)
        {
            heroDeathAnimClip = m_playerDeathAnims[i];
        }

        if (heroDeathAnimClip != null)
        {
            heroAnim.AddAnimation(heroDeathAnimClip);
            heroAnim.Play(heroDeathAnimClip.name);
        }

        do
        {
            yield return Wait.ForEndOfFrame();
        }
        while (heroAnim.IsPlaying(heroDeathAnimClip.name));

        // The lose music starts 5.8 seconds after the death clip ends, and the game is completed
        // one frame later.
        yield return Wait.ForTime(5.8f);

        SystemMain.PlayMusic(Constants.Get.m_musicLose);

        yield return Wait.ForEndOfFrame();

        SystemMain.OnGameCompleted(false);
    }

    /// <summary>
    /// Respawn path: plays the death, recreates the hero at the portal and returns to the saved
    /// room.
    /// </summary>
    IEnumerator CoroutineHeroKilledSequence(Player hero, DamageInfo damage)
    {
        yield return Wait.ForEndOfFrame();

        m_heroKilled = true;
        PlayerData heroPlayerData = hero.GetPlayerData();
        int bossAttempts = SystemPlayers.GetTotalBossAttempts();

        if (damage != null && damage.m_source != null && damage.m_source.m_sourceOwner != null)
        {
            damage.m_source.m_sourceOwner.SendMessage("AnimSetState", "Active", SendMessageOptions.DontRequireReceiver);
        }

        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
            PlayerData player = SystemPlayers.GetPlayer(i);
            if (!player.IsAlive && player.GameObject != null && player != heroPlayerData)
            {
                player.GameObject.Despawn();
            }
        }

        hero.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);
        exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();

        exSpriteAnimClip heroDeathAnimClip = null;
        for (int i = 0; i < bossAttempts && i < m_playerDeathAnims.Length && m_playerDeathAnims[i] != null; ++i)
        {
            heroDeathAnimClip = m_playerDeathAnims[i];
        }

        if (heroDeathAnimClip != null)
        {
            heroAnim.AddAnimation(heroDeathAnimClip);
            heroAnim.Play(heroDeathAnimClip.name);
        }
        // Music fades over 3 seconds while the death plays, slower than the 0.1 second cut in the
        // loss path.
        SystemAudio.StopMusic(3f);

        do
        {
            yield return Wait.ForEndOfFrame();
        }
        while (heroAnim.IsPlaying(heroDeathAnimClip.name));
        yield return Wait.ForTime(0.25f);

        // respawn hero
        if (heroPlayerData == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("Can't create hero again - Hero player data is null");
            }
        }
        // Respawns at the portal plus the unmirrored exit offset, or at the position saved in
        // BeginEncounter if there is no portal.
        Vector3 createNewHeroPos = m_teleportPosition;
        if (m_portal != null)
        {
            Vector3 offsetFlipped = m_playerExitPortalOffset;
            createNewHeroPos = m_portal.transform.position + offsetFlipped;
        }

        // The new hero is initialised with the same player data and the room is switched before
        // SpawnFinalize; its renderer stays hidden until 0.25 seconds after that.
        GameObject newHero = SystemLevel.GetPrefabHero().SpawnBegin(createNewHeroPos, Quaternion.identity);
        newHero.GetComponent<Player>().InitAsPlayer(heroPlayerData);

        // The switch back and the portal's TeleportBack happen before the encounter rooms are
        // despawned.
        SystemLevel.Get.OnTeleportToRoom(m_teleportRoom);
        newHero.renderer.enabled = false;
        if (m_portal != null)
        {
            m_portal.SendMessage("MsgSetState", "TeleportBack");
        }
        foreach (GameObject go in m_destroyOnEncounterEnd)
        {
            go.Despawn();
        }
        yield return Wait.ForEndOfFrame();
        newHero.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);
        newHero.SpawnFinalize();
        yield return Wait.ForTime(0.25f);
        newHero.renderer.enabled = true;

        heroAnim = newHero.GetComponent<exSpriteAnimation>();
		heroAnim.AddAnimation(m_playerExitPortalAnim);
		heroAnim.Play(m_playerExitPortalAnim.name);
        yield return Wait.ForEndOfFrame();
        yield return Wait.ForEndOfFrame();

        // Two frames after the exit clip starts, a left-facing hero gets the exit offset with x
        // mirrored, so (1, 0) becomes (-1, 0).
        if (newHero.transform.localScale.x < 0f && m_portal != null)
        {
            Vector3 offsetFlipped = m_playerExitPortalOffset;
            offsetFlipped.x = -offsetFlipped.x;
            newHero.transform.position = m_portal.transform.position + offsetFlipped;
        }
		do
		{
            yield return Wait.ForEndOfFrame();
		}
		while (heroAnim.IsPlaying(m_playerExitPortalAnim.name));

		newHero.SendMessage("MsgExitPortal", SendMessageOptions.DontRequireReceiver);
		// The respawned hero gains 2 health; RequireReceiver makes Unity log an error if nothing
		// handles MsgShowHealth.
		newHero.GetComponent<Health>().ChangeHealth(2f);
        newHero.SendMessage("MsgShowHealth", true, SendMessageOptions.RequireReceiver);

        if (m_portal != null)
        {
            m_portal.SendMessage("MsgSetState", "Disabled");
        }
		SystemMain.PlayMusic(Constants.Get.m_musicLevel10, 0.2f);

		// The only place the active flag is cleared.
		m_encounterActive = false;
	}

    IEnumerator CoroutineBossKilledSequence()
    {
        // Ignored once the hero has died during this encounter.
        if (m_heroKilled)
        {
            yield break;
        }
		
        GameObject hero = SystemLevel.GetHeroPlayerData().GameObject;
        // If the hero object is gone the game is won at once, without the cutscene.
        if (hero == null)
        {
		    SystemMain.OnGameCompleted(true);
			yield break;
        }

		SystemAudio.StopMusic(0.1f);
        SystemLevel.GetGUI().Hide();

        for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
        {
            PlayerData player = SystemPlayers.GetPlayer(i);
            // Dead players' objects are put in a cutscene, hidden and moved 1000 units down rather
            // than despawned.
            if (!player.IsAlive && player.GameObject != null)
            {
                player.GameObject.GetComponent<Player>().StartCutscene(false);

                player.GameObject.GetComponent<exSprite>().enabled = false;
                player.GameObject.transform.position += new Vector3(0f, -1000f, 0f);
            }
        }

		yield return Wait.ForTime(0.15f);

        hero.GetComponent<Player>().StartCutscene(false);

		// The hero is made invincible under the "bossdead" tag and its animation paused for 4.2
		// seconds before the cutscene ends.
		hero.GetComponent<Health>().StartInvincibility("bossdead");
		hero.GetComponent<exSpriteAnimation>().Pause();

        yield return Wait.ForTime(4.2f);

        if (hero != null)
        {
            hero.GetComponent<Player>().EndCutscene();
        }

        if (m_bossKilledEffectPrefab != null)
        {
            m_bossKilledEffectPrefab.gameObject.Spawn(m_bossTextOffset, Quaternion.identity);
        }

        yield return Wait.ForTime(6.25f);

        // Title music is requested before the win cue.
        SystemMain.PlayMusicTitle();
        SystemMain.PlayMusic(Constants.Get.m_musicWin);

        SystemMain.OnGameCompleted(true);
    }
}

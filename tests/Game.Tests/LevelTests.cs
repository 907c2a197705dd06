using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level jobs (J17-J19, J27, J28, J30) on the objects SceneGame holds.
/// </summary>
public class LevelTests : GameTest
{
	static Room Root { get { return SceneGame.Map.GetRootRoom(); } }
	static Room[] Rooms() { return GameObject.Find("Rooms").GetComponentsInChildren<Room>(); }
	static GameObject HeroObject { get { return SceneGame.HeroData.GameObject; } }

	// The hero's collider meets the room's "RoomBounds" trigger and stands in the room's middle.
	static void Enter(Room room, int frames = 10)
	{
		HeroObject.transform.position = (Vector2)room.transform.position;
		HeroObject.SendMessage("OnTriggerEnter", room.transform.FindChild("RoomBounds").collider);
		Engine.Run(frames);
	}

	// A neighbour of the root that is a plain room (no stairs, no shop).
	static Room PlainNeighbour(Room room)
	{
		return room.m_doors.Select(d => d.m_room).First(r => r != null && !r.HasStairs() && !r.HasPowerups() && !r.m_corridor);
	}

	static void Balance(System.Action<SystemBalance.BalanceData> set)
	{
		foreach (SystemBalance.BalanceData data in (SystemBalance.BalanceData[])SceneGame.Get(Singleton<SystemBalance>.Get, "m_balance")) set(data);
	}

	static void Boot2()
	{
		Boot();
	}

	static void ReachStairs()
	{
		GameObject stairs = Object.FindObjectOfType(typeof(Stairs)) is Stairs s ? s.gameObject : null;
		stairs.SendMessage("OnTriggerEnter", HeroObject.collider);
	}

	// ---- J17: level start and map generation ----

	[Fact]
	public void LoadingTheLevelBuildsAFloorOfLinkedRoomsWithStairsAndSpawnsTheHeroInTheRoot()
	{
		SceneGame.Start(1, 1);

		Room[] rooms = Rooms();
		Assert.True(SceneGame.Level.GetMapBuildingComplete());
		Assert.Equal(SceneGame.Map.GetNumRooms(), rooms.Length);
		Assert.True(rooms.Count(r => !r.m_corridor) >= 5);
		Assert.Equal(new Vector3(0, 0, 100), Root.transform.position);
		Assert.Single(rooms, r => r.HasStairs());
		Assert.Single(rooms, r => r.HasPowerups());
		// Every link is one door object shared by the doorways on both sides; the rooms form a tree.
		foreach (Room room in rooms)
		{
			foreach (DoorData door in room.m_doors.Where(d => d.m_room != null))
			{
				DoorData back = door.m_room.FindDoor(door.GetOppositeDirection());
				Assert.Same(room, back.m_room);
				Assert.NotNull(door.m_doorObject);
				Assert.Same(door.m_doorObject, back.m_doorObject);
			}
		}
		Assert.Equal(rooms.Length - 1, GameObject.Find("Doors").transform.childCount);

		Assert.Equal("Hero", HeroObject.name);
		Assert.True(Root.IsPointInRoom(HeroObject.transform.position));
		PlayerData other = SystemPlayers.GetPlayer(1 - SceneGame.HeroData.Id);
		Assert.NotNull(other.GameObject.GetComponent<Ghost>());
		Assert.Equal((Vector2)Root.transform.position, (Vector2)SceneGame.Camera.transform.position);
		Assert.Same(Root, SystemLevel.GetCurrentRoom());
		AssertNoScriptErrors();
	}

	[Fact]
	public void TheNextFloorKeepsTheHeroAndItsHealthShowsItsTitleAndHasAPortalRoomFromThePortalLevel()
	{
		SceneGame.Start(1, 1);
		Assert.DoesNotContain(Rooms(), r => r.HasPortal());
		PlayerData hero = SceneGame.HeroData;
		HeroObject.GetComponent<Health>().ChangeHealth(2f);

		ReachStairs();
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuLevelResults", 120));
		Assert.NotNull(SceneGame.Load());

		Assert.Equal(2, SystemMain.GetLevel());
		Assert.Same(hero, SceneGame.HeroData);
		Assert.Equal(2f, HeroObject.GetComponent<Health>().GetHealthCurrent());
		Room portal = Rooms().Single(r => r.HasPortal());
		Assert.Contains(portal.GetComponentsInChildren<Transform>(), t => t.name == "Portal(Clone)");
		LevelTitle title = (LevelTitle)Object.FindObjectOfType(typeof(LevelTitle));
		Assert.Equal("Level 2", ((TextMesh)SceneGame.Get(title, "m_textLevel")).text);
		Assert.Equal(hero.Name + " leads", System.Text.RegularExpressions.Regex.Replace(((TextMesh)SceneGame.Get(title, "m_textPlayer")).text, "<[^>]*>", ""));
		AssertNoScriptErrors();
	}

	// ---- J27: level exit by the stairs ----

	[Fact]
	public void TheHeroOnOpenStairsEndsTheFloorAndGoesToTheResultsAfterTheExitTime()
	{
		SceneGame.Start(1, 1);
		Health health = HeroObject.GetComponent<Health>();
		health.ChangeHealth(3f);

		ReachStairs();
		Assert.Equal(Player.ePlayerState.Stairs, HeroObject.GetComponent<Player>().GetState());
		Engine.Run(30);
		Assert.Equal("SceneGame", Application.loadedLevelName);
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuLevelResults", 60));
		Assert.Equal(3f, SystemPlayers.Get.GetHeroInitialHealth());
		AssertNoScriptErrors();
	}

	[Fact]
	public void ClosedStairsAndOtherPlayersDoNotEndTheFloorAndAttractModeReturnsToTheTitle()
	{
		SceneGame.Start(1, 1);
		Stairs stairs = (Stairs)Object.FindObjectOfType(typeof(Stairs));
		PlayerData other = SystemPlayers.GetPlayer(1 - SceneGame.HeroData.Id);
		stairs.SendMessage("OnTriggerEnter", other.GameObject.collider);
		stairs.Close();
		stairs.SendMessage("OnTriggerEnter", HeroObject.collider);
		Engine.Run(120);
		Assert.Equal("SceneGame", Application.loadedLevelName);
		Assert.NotEqual(Player.ePlayerState.Stairs, HeroObject.GetComponent<Player>().GetState());

		SystemMenu.StartAttractMode();
		Assert.NotNull(SceneGame.RunUntilPlaying());
		ReachStairs();
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == SystemMain.SCENE_TITLE, 120));
		Assert.False(SystemMenu.GetAttractMode());
		AssertNoScriptErrors();
	}
}

/*
 * Fills a room with a shop. Spell, artifact and potion props are drawn at random from their spawn
 * groups. Weapons are priced to fit what the active players can afford. Then come treasure props
 * and treasure-styled doors. The RoomPowerup component on the room supplies the position for every
 * slot. FinishBuilding is called last, after all content is in place.
 */
using System;
using System.Linq;
using UnityEngine;


[System.Serializable]
public class PowerupRoomManager
{
	[SerializeField] Room  m_powerupRoom;
	[SerializeField] SpawnGroup m_weapons;
	[SerializeField] SpawnGroup m_spells;
	[SerializeField] SpawnGroup m_potions;
	[SerializeField] SpawnGroup m_artifacts;
	
	[SerializeField] PropPurchasable m_prefabPropPurchasable;

	[SerializeField] SpawnGroup m_prefabTreasureProps;

	[SerializeField] int m_minDepth = 3; 	// minimum dungeon depth we can spawn a powerup room at
	
	[SerializeField] int m_minRoomsFromStart = 3;
	
	/// <summary>
	/// Multiplier on a player's current weapon cost, so offered weapons start above what that
	/// player already holds.
	/// </summary>
	[SerializeField] float m_nextBestWeaponPriceMult = 1.1f;
	
	/// <summary>
	/// Upper cap on the lower price bound, so wealthy players still see weapons at or below this
	/// cost.
	/// </summary>
	[SerializeField] float m_highestMinWeaponCost = 150f;
	/// <summary>
	/// The price window is at least this wide, or the lower bound times the next multiplier,
	/// whichever is larger.
	/// </summary>
	[SerializeField] float m_minWeaponPriceRangeMin = 25;
	[SerializeField] float m_minWeaponPriceRangeMult = 0.6f;
	
	
	public PowerupRoomManager()
	{
	}
	
	public Room GetPrefab()
	{
		return m_powerupRoom;
	}
	
	// returns minimum depth that level needs to be to place a power up room
	public int GetMinDepth()
	{
		return m_minDepth;
	}

	public int GetMinRoomsFromStart()
	{
		return m_minRoomsFromStart;
	}
	
	/// <summary>
	/// Cost comparer; the difference is rounded, so costs less than 0.5 apart compare as equal.
	/// </summary>
	int PowerupCompare(Powerup first, Powerup second)
	{
		return Mathf.RoundToInt(first.GetCost() - second.GetCost());
	}
	
	int WeaponCompare(WeaponData first, WeaponData second)
	{
		return Mathf.RoundToInt(first.GetCost() - second.GetCost());
	}
	
	public SpawnGroup GetWeaponsGroup()
	{
		return m_weapons;
	}
	
	public SpawnGroup GetSpellsGroup()
	{
		return m_spells;
	}
	
	public SpawnGroup GetPotionsGroup()
	{
		return m_potions;
	}

	public SpawnGroup GetArtifactsGroup()
	{
		return m_artifacts;
	}

	public bool SpawnPowerupRoom(Room room, bool debug)
	{
		// Rooms that already have stairs get nothing spawned; the method logs and returns false.
		if(room!= null && !room.HasStairs())
		{
			RoomPowerup powerup = room.GetComponent<RoomPowerup>();
			
			GameObject[] pos = null;
			SpawnGroup group = null;
			// spells
			group = GetSpellsGroup();
			pos = powerup.GetSpellPositions();
			for(int i = 0; i < pos.Length; i++)
			{
				// A null result from SpawnInRoom leaves that slot empty, and the group is only
				// sampled for slots that spawned.
				GameObject go = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)pos[i].transform.position);
				if(go != null)
				{
					go.GetComponent<PropPurchasable>().SetPurchasable(group.GetObject().GetComponent<Powerup>(), PropPurchasable.eType.Spell);
				}
			}

			group = GetArtifactsGroup();
			pos = powerup.GetArtifactPositions();
			for(int i = 0; i < pos.Length; i++)
			{
				GameObject obj = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)pos[i].transform.position);
				if(obj != null)
				{
					obj.GetComponent<PropPurchasable>().SetPurchasable(group.GetObject().GetComponent<Powerup>(), PropPurchasable.eType.Artifact);
				}
			}
			
			// potion
			group = GetPotionsGroup();
			pos = powerup.GetPotionPositions();
			for(int i = 0; i < pos.Length; i++)
			{
				GameObject go = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)pos[i].transform.position);
				if(go != null)
				{
					go.GetComponent<PropPurchasable>().SetPurchasable(group.GetObject().GetComponent<Powerup>(), PropPurchasable.eType.Potion);
				}				
			}

			
			// weapons
			group = GetWeaponsGroup();
			pos = powerup.GetWeaponPositions();
			
			// Starts at the extremes so the first active player's values replace both bounds.
			float minWeaponCost = float.MaxValue;
			float maxWeaponCost = float.MinValue;
			// With no active players the loop below changes nothing, so both bounds become zero;
			// the range step then gives a window of 0 to 25 with the default settings.
			if(SystemPlayers.GetActivePlayers() < 1)
			{
				minWeaponCost = 0;
				maxWeaponCost = 0;
			}
			for(int p = 0; p < Constants.MAX_PLAYERS; p++)
			{
				PlayerData playerData = SystemPlayers.GetPlayer(p);
				if(playerData.IsActive)
				{
					float playerGold = playerData.Gold + playerData.GetGoldForFavour();
					// Example: gold 100, no favour gold, weapon cost 40. The lower value is
					// max(44, 50) = 50 and the upper is max(44, 100) = 100. Across players, the
					// lowest lower bound and the highest upper bound are kept.
					float minWeapon = Mathf.Max(playerData.GameData.GetWeaponData().GetCost() * m_nextBestWeaponPriceMult, playerGold * 0.5f);// maybe want to only do this if we don't have the best weapon possible
					float maxWeapon = Mathf.Max(playerData.GameData.GetWeaponData().GetCost() * m_nextBestWeaponPriceMult, playerGold);
					if(minWeapon < minWeaponCost) minWeaponCost = minWeapon;
					if(maxWeapon > maxWeaponCost) maxWeaponCost = maxWeapon;
				}
			}

			if(minWeaponCost > m_highestMinWeaponCost)
			{
				minWeaponCost = m_highestMinWeaponCost;
			}
		
			// minus hero complications first:
			float range = Mathf.Max(m_minWeaponPriceRangeMin, minWeaponCost * m_minWeaponPriceRangeMult);
			// Continuing the example: range is max(25, 50 × 0.6) = 30, and 100 is already at least
			// 80, so prices run from 50 to 100.
			if(maxWeaponCost < minWeaponCost + range)
			{
				maxWeaponCost = minWeaponCost + range;
			}

			if(Debug.isDebugBuild) Debug.Log("Weapon Prices: min " +  minWeaponCost + ", max " + maxWeaponCost);
		
			for(int i = 0; i < pos.Length; i++)
			{
				GameObject go = room.SpawnInRoom(m_prefabPropPurchasable.gameObject, (Vector2)pos[i].transform.position);
				if(go != null)
				{
					// generate a weapon weight
					WeaponData wpData = new WeaponData();
					wpData.Init(group.GetObject().GetComponent<Weapon>());
					
					// find a weapon
					int itterations =  20;
					// Rerolls a fresh weapon up to 20 times until its cost lies inside the window;
					// if none fits, the last roll is offered anyway.
					while(itterations > 0 && (wpData.GetCost() < minWeaponCost || wpData.GetCost() > maxWeaponCost))
					{
						itterations--;
						wpData = new WeaponData();
						wpData.Init(group.GetObject().GetComponent<Weapon>());
					}
						
					if(itterations <= 0)
					{
						Debug.LogWarning("Hit infinte loop finding weapon cost between "+ minWeaponCost + " and "+ maxWeaponCost);
					}
					
					if(Debug.isDebugBuild) Debug.Log(wpData.GetDisplayName() + ": " + wpData.GetCost());
					go.GetComponent<PropPurchasable>().SetPurchasable(wpData);
				}
			}

			// fill with treasure
			room.m_hasContent = true;
			// The treasure count is one random small-prop count plus one random large-prop count,
			// summed and rounded.
			room.m_isPowerupRoom = true;
			room.SpawnProps(m_prefabTreasureProps, 
				Mathf.RoundToInt(room.m_maxSmallProps.GetRandom() + room.m_maxLargeProps.GetRandom()));


			// all dors of this room should be treasure doors if they aren't stairs
			foreach(DoorData door in room.m_doors)
			{
				if(door.m_doorObject != null)
				{
					door.m_doorObject.SetDoorStyle(Door.eDoorStyle.Treasure);
					
					// Downward doors lift the camera node of the door's room by 3 units.
					if(door.m_direction == DoorData.eDirection.Down)
					{
						door.m_room.m_cameraNode.y += 3;
					}
				}
			}

			// Runs only after all content and door styles are set.
			room.FinishBuilding();
			
			return true;
		}
		
		Debug.Log("Failed to spawn powerup room!");
		return false;
	}
}

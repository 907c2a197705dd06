/*
 * Holds, per item category, the scene objects whose positions mark where a powerup room places
 * purchasable props; PowerupRoomManager reads these arrays while filling the room.
 */
using UnityEngine;

public class RoomPowerup : MonoBehaviour 
{
	[SerializeField] GameObject [] m_weaponPositions;
	[SerializeField] GameObject [] m_spellPositions;
	[SerializeField] GameObject [] m_artifactPositions;
	[SerializeField] GameObject [] m_potionPositions;
	
	public GameObject [] GetWeaponPositions()
	{
		return m_weaponPositions;
	}
	
	public GameObject [] GetSpellPositions()
	{
		return m_spellPositions;
	}

	public GameObject [] GetArtifactPositions()
	{
		return m_artifactPositions;
	}

	public GameObject [] GetPotionPositions()
	{
		return m_potionPositions;
	}
	
}

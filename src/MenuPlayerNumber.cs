using UnityEngine;

/// <summary>
/// Tells the GUI below it which player it shows, e.g. to pick that player's colours.
/// </summary>
public class MenuPlayerNumber : MonoBehaviour
{
	private int m_playerNumber = -1;

	public void SetPlayerNumber(int playerId)
	{
		m_playerNumber = playerId;
	}

	/// <summary>
	/// The number on the object or its nearest parent holding one; -1 if none does.
	/// </summary>
	public static int GetPlayerNumber(GameObject obj)
	{
		for (Transform t = obj.transform; t != null; t = t.parent)
		{
			MenuPlayerNumber number = t.GetComponent<MenuPlayerNumber>();
			if (number != null)
			{
				return number.m_playerNumber;
			}
		}
		return -1;
	}
}

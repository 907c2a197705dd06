using UnityEngine;

/// <summary>
/// The debug menu prefab; each popup is a new copy of it.
/// </summary>
public class MenuDebug : MonoBehaviour
{
	/// <summary>
	/// A playerId of -1 lets any player drive the menu.
	/// </summary>
	public GameObject CreateInstance(int playerId)
	{
		GameObject instance = Instantiate(gameObject) as GameObject;
		MenuTextMenu menu = instance.GetComponent<MenuTextMenu>();
		if (menu != null)
		{
			menu.SetPlayerId(playerId);
		}
		return instance;
	}

	/// <summary>
	/// Sent by SystemDebug when the menu closes; once the popup is gone SystemMenu resumes the game.
	/// </summary>
	private void MsgResume()
	{
		Destroy(gameObject);
	}
}

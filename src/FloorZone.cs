using UnityEngine;

/// <summary>
/// A trigger area giving the floor type that a player standing in it reports.
/// </summary>
public class FloorZone : MonoBehaviour
{
	/// <summary>
	/// None means no requirement where a type is asked for, e.g. by a powerup.
	/// </summary>
	public enum eType
	{
		None,
		Normal,
	}

	public eType m_type = eType.Normal;
}

using UnityEngine;

/// <summary>
/// A doorway of a room: its side, its position relative to the room, the room it leads to and the
/// door object placed in it once the map is built.
/// </summary>
[System.Serializable]
public class DoorData
{
	/// <summary>
	/// The wall the doorway is in; clockwise, so the opposite side is two steps on. Indexes the
	/// door prefabs of MapGenerator.
	/// </summary>
	public enum eDirection
	{
		Up = 0,
		Right,
		Down,
		Left,
	}

	public eDirection m_direction;
	public Vector2 m_position;
	public Room m_room;
	public Door m_doorObject;

	/// <summary>
	/// Unit vector pointing out of the room through the doorway.
	/// </summary>
	public Vector2 GetDirectionVector()
	{
		switch (m_direction)
		{
			case eDirection.Up: return Vector2.up;
			case eDirection.Right: return Vector2.right;
			case eDirection.Down: return -Vector2.up;
			default: return -Vector2.right;
		}
	}

	/// <summary>
	/// The side a connecting room's doorway must be on.
	/// </summary>
	public eDirection GetOppositeDirection()
	{
		return (eDirection)(((int)m_direction + 2) % 4);
	}
}

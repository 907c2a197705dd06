using UnityEngine;

/// <summary>
/// A lock that keeps a room's doors shut while it holds; rooms are given it by MsgAddDoorLock.
/// </summary>
public interface IDoorLock
{
	bool GetLocked();
	GameObject GetDoorSpriteFront();
	GameObject GetDoorSpriteSide();
}

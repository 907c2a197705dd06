/*
 * Serializable record pairing a sprite with a split flag and a door number.
 */
using UnityEngine;

[System.Serializable]
public class BackWallData
{
	public exSprite m_sprite;
	public bool m_split = false;
	public int m_door = 0;
}

using UnityEngine;

/// <summary>
/// An effect an attack spawns: the prefab, where it appears, and the random spread of its angle,
/// offset, scale and delay.
/// </summary>
[System.Serializable]
public class DamageEffectData
{
	public enum eSpawnPoint
	{
		Node = 0,
		ClosestEnemy,
		RoomCenter,
		RoomRandom,
	}

	public GameObject m_object;
	public eSpawnPoint m_spawnPoint = eSpawnPoint.Node;
	public MinMaxRange m_spawnDelay = new MinMaxRange(0.0f);
	public MinMaxRange m_angle = new MinMaxRange(0.0f);
	public MinMaxRange m_offsetX = new MinMaxRange(0.0f);
	public MinMaxRange m_offsetY = new MinMaxRange(0.0f);
	public MinMaxRange m_scaleX = new MinMaxRange(1.0f);
	public MinMaxRange m_scaleY = new MinMaxRange(1.0f);
	/// <summary>
	/// The X offset turns with the owner's facing instead of being mirrored.
	/// </summary>
	public bool m_rotateOffsetX;
	/// <summary>
	/// Extra offsets blended in as the owner aims up or down.
	/// </summary>
	public Vector2 m_offsetAimUp = Vector2.zero;
	public Vector2 m_offsetAimDown = Vector2.zero;
	/// <summary>
	/// The effect follows the owner; if set, it is destroyed when its animation ends.
	/// </summary>
	public bool m_attach;
	public bool m_destroyOnAnimEnd;
}

using UnityEngine;

/// <summary>
/// The argument of the collect and heal messages: an amount and, for powerups, the object.
/// </summary>
[System.Serializable]
public class MsgParams
{
	public float m_float;
	public GameObject m_object;
}

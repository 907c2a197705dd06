using UnityEngine;

public class PropDoorLockBreakable : MonoBehaviour, IDoorLock
{
	[SerializeField]
	GameObject m_doorEffectFront;			// Appears when player is above breakable
	
	[SerializeField]
	GameObject m_doorEffectSide;			// Appears when player is not above breakable
	
	/// <summary>
	/// Guards against registering this lock more than once with the parent door.
	/// </summary>
	bool m_locked;			// Added as a monitoring door lock
	
	// Use this for initialization
	void Start()
	{
		OnSpawn();
	}
	
	private void OnSpawn()
	{
		if( collider )
		{
			collider.enabled = true;
		}
		
		// Add as locked door
		if( !m_locked )
		{
			// Registers with whichever parent handles MsgAddDoorLock; no receiver is allowed.
			SendMessageUpwards( "MsgAddDoorLock", this, SendMessageOptions.DontRequireReceiver );
			m_locked = true;
		}
	}
	
	/// <summary>
	/// Killing the lock unlocks it and disables its collider; it is not re-registered.
	/// </summary>
	private void OnKilled( DamageInfo info )
	{
		m_locked = false;
		if( collider )
		{
			collider.enabled = false;
		}
	}
	
	public bool GetLocked()
	{
		return ( m_locked );
	}
	
	public GameObject GetDoorSpriteFront()
	{
		return ( m_doorEffectFront );
	}
	public GameObject GetDoorSpriteSide()
	{
		return ( m_doorEffectSide );
	}
}

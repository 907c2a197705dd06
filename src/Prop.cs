using UnityEngine;

/// <summary>
/// Base for interactable props; the defaults allow every action.
/// </summary>
public class Prop : MonoBehaviour
{
	Room m_room;
	
	protected Room GetRoom() 
	{
		if( m_room == null )
		{
			// Room lookup is cached on first use; a prop without a Room parent looks it up again
			// on each call.
			m_room = gameObject.GetComponentInParents< Room >();
		}
		return m_room;
	}
	
	protected bool IsCurrentRoom() 
	{
		return ( SystemLevel.IsCurrentRoom( GetRoom() ) );
	}
	
	// Client is hovering (B action command), check here if they can do the action
	// so the client can show a pickup prompt
	public virtual bool GetCanAction( PlayerData actioner, bool altButton )
	{
		return true;	
	}
	
	// A player is approximately near this item, is the item deemed available
	// for reporting to the player
	public virtual bool OnPlayerCanAction( PlayerData actioner, bool altButton )
	{
		return true;
	}
	
	// Passes (B, leftstickPressed), client or server version depending on which
	// the component runs on
	// CALLED BOTH SERVER AND CLIENT!!
	public virtual bool OnAction( Player actioner, bool altButton )
	{
		return true;
	}
}

/*
 * Sorts props by squared 2D distance from a fixed player position, nearest first, with nulls after
 * every prop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PropComparer : IComparer<Prop> 
{
	Vector2 m_playerPos;
	
	public PropComparer( Vector2 playerPos )
	{
		m_playerPos = playerPos;
	}
	
	public int Compare( Prop a, Prop b )
	{
		if( a == null )
		{
			return ( b == null ) ? 0 : 1;
		}
		if( b == null )
		{
			return -1;
		}
		
		// Squared distance gives the same order without a square root.
		float distA = ((Vector2)a.transform.position - m_playerPos).sqrMagnitude;
		float distB = ((Vector2)b.transform.position - m_playerPos).sqrMagnitude;
		
		return distA.CompareTo( distB );
	}
}

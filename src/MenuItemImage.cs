/*
 * A menu item that adds a sprite animation and a flash effect to the base text item. Each state
 * change (initialise, enable toggle, select, deselect, action) ends the current flash and restarts
 * it with the colour and size for the new state. An action flashes the action colour, then a
 * coroutine switches back to the selected look after m_actionWaitTime.
 */
using UnityEngine;
using System.Collections;

public class MenuItemImage : MenuTextMenuItem
{		
	/// <summary>
	/// The x and y values are offsets from the object's position. A zero width or height makes
	/// GetHotspot use the renderer bounds instead.
	/// </summary>
	[SerializeField] Rect	m_mouseRect = new Rect( 0, 0, 0, 0 );
	
	exSpriteAnimation 	m_animComponent = null;
	MenuFlashEffect		m_flashEffect = null;
		
	public override void Initialise( GameObject messageObject, MenuTextMenuItemData data)
	{		
		base.Initialise( messageObject, data );
		
		// Components are looked up and the flash started only on the first call, so later calls
		// keep the cached components.
		if( m_animComponent == null )
		{
			m_animComponent = GetComponent<exSpriteAnimation>();
			m_flashEffect = GetComponent<MenuFlashEffect>();
			
			if( m_flashEffect != null )
			{
				m_flashEffect.EndFlash();
				
				if( GetEnabled() )
				{
					m_flashEffect.StartFlash( m_textColor, m_textSize ); 
				}
				else
				{
					m_flashEffect.StartFlash( m_textColorDisabled, m_textSize ); 
				}
			}
		}
	}
	
	public void SetAnim( exSpriteAnimClip anim )
	{
		if( anim != null )
		{
			// m_animComponent is set only in Initialise, so Initialise must run first.
			m_animComponent.AddAnimation( "ItemAnim", anim );
			m_animComponent.Play( "ItemAnim" );
		}
	}
	
	public override void SetEnabled( bool enable )
	{
		base.SetEnabled( enable );
		
		if( m_flashEffect != null )
		{
			m_flashEffect.EndFlash();
			
			if( GetEnabled() )
			{
				m_flashEffect.StartFlash( m_textColor, m_textSize ); 
			}
			else
			{
				m_flashEffect.StartFlash( m_textColorDisabled, m_textSize ); 
			}
		}
	}
	
	public override void OnSelect( bool instant )
	{
		base.OnSelect(instant);
	
		if( m_flashEffect != null )
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorSelected, m_textSizeSelected ); 
		}
	}
	
	public override void OnDeselect()
	{
		if( m_flashEffect != null )
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColor, m_textSize ); 
		}
		
		base.OnDeselect();
	}
	
	public override void OnAction()
	{				
		if( m_flashEffect != null )
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorAction, m_textSizeSelected ); 
		}
		
		StartCoroutine( CoroutineOnAction() );
		
		base.OnAction();		
	}
	
	public override Rect GetHotspot()
	{
		// Both sides must be non-zero, so a rect with a width but zero height still uses the
		// renderer path.
		if( m_mouseRect.width != 0 && m_mouseRect.height != 0 )
		{
			Rect r = new Rect( m_mouseRect.xMin + transform.position.x,
							   m_mouseRect.yMin + transform.position.y,
							   m_mouseRect.width,
							   m_mouseRect.height );
			return r;
		}
		else if( renderer != null )
		{
			// The bounds extents are divided by the local scale. For example, an extent of 4 at
			// scale 2 gives 2.
			Vector2 extents = new Vector2( renderer.bounds.extents.x / transform.localScale.x, 
										renderer.bounds.extents.y / transform.localScale.y );
			return Rect.MinMaxRect(renderer.bounds.center.x - extents.x, renderer.bounds.center.y - extents.y, 
									renderer.bounds.center.x + extents.x, renderer.bounds.center.y + extents.y );
		}		
		
		return new Rect ( 0, 0, 0, 0 );
	}
		
	IEnumerator CoroutineOnAction()
	{
		// Runs after the action flash has started, then restores the selected colour and size.
		yield return Wait.WaitForTime( this, m_actionWaitTime );
		
		if( m_flashEffect != null )
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash( m_textColorSelected, m_textSizeSelected ); 
		}
	}	
}

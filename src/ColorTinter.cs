using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Colour tint controller
/// </summary>
public class ColorTinter : MonoBehaviour
{
	/// <summary>
	/// Flash tint data
	/// </summary>
	[System.Serializable]
	public class FlashTintData
	{
		/// <summary>
		/// Tint colour added for each flash; rate is the period between re-adds and duration is the
		/// total flash time, both in seconds.
		/// </summary>
		public Color m_colour;
		public float m_rate;
		public float m_duration;
	}

	// Constants
	private static readonly Color COLOR_NOALPHA = new Color( 1f, 1f, 1f, 0f ); // 0 alpha colour
	private static readonly string STR_SHADER_TINT = "_Tint";	// tint shader property name
	
	// Serialize to editor
	[SerializeField] private eColour		m_tint;			// if colour tags are set, tint the object to the specified colour
	[SerializeField] private FlashTintData[]	m_flashTintData;

	// Init properties
	private FlashTintData	m_currFlashData;
	private float			m_currFlashDuration;
	private float			m_currFlashTimer;
	private bool			m_hasProperty;
	
	// Tint variables
	private TimedList<Color>	m_tints = new TimedList<Color>();
	/// <summary>
	/// Transparent white marks "no tint applied"; UpdateTint compares against it to skip redundant
	/// material writes.
	/// </summary>
	private Color				m_currTint = COLOR_NOALPHA;

	/// <summary>
	/// Animation event - call flash by sending index into flasher tint data array
	/// </summary>
	public void AnimFlash( int dataIndex )
	{
		if( m_flashTintData.IsIndexValid( dataIndex ))
		{
			StartFlash( m_flashTintData[ dataIndex ] );
		}
	}
	
	/// <summary>
	/// Start flasher
	/// </summary>
	public void StartFlash( FlashTintData data )
	{
		// If we are already flashing, continue as to be efficient
		if( m_currFlashData != null ) 
		{
			// If we are trying to flash the same flash, reset
			if( m_currFlashData == data ) m_currFlashDuration = m_currFlashData.m_duration;	
			// Any other flash request is ignored while one runs; only the same data object
			// restarts its duration.
			return;
		}

		m_currFlashData = data;
		m_currFlashDuration = 0f;
		m_currFlashTimer = 0f;

		// The tint lives for half the rate, so with rate 0.2 the colour shows 0.1s then clears
		// until the next re-add at 0.2s.
		AddTint( m_currFlashData.m_colour, m_currFlashData.m_rate * 0.5f );
	}

	/// <summary>
	/// Adds a tintColor.
	/// </summary>
	public void AddTint( Color color, float time )
	{
		m_tints.Add( color, time );
		UpdateTint( true );
	}
	public void AddTint( Color color )
	{
		m_tints.Add( color );
		UpdateTint( true );
	}

	/// <summary>
	/// Removes the given tint color.
	/// </summary>
	public void RemoveTint( Color color )
	{
		// Remove from list, and check it was removed
		if( m_tints.Remove( color ) && m_hasProperty )
		{
			// If no tints left, remove tint
			if( m_tints.Empty() )
			{
				// Clearing goes straight to the material, so m_currTint keeps the removed colour
				// until the next UpdateTint.
				renderer.material.SetColor( STR_SHADER_TINT, COLOR_NOALPHA );
			}
			// Otherwise, check whether this was our current color - if it was find new one
			else if( color == m_currTint )
			{
				UpdateTint( false );
			}
		}
	}
	
	/// <summary>
	/// Force reapply the tint - for situations where tint was reset by new material directly
	/// </summary>
	public void ReapplyTint()
	{
		// Verify
		if( renderer && renderer.material )
		{
			// Check if tintable
			m_hasProperty = renderer.material.HasProperty( STR_SHADER_TINT );
			
			// Set inital using colour tags
			if( Colours.HasColour( m_tint ))
			{
				Color color = Colours.GetColour( m_tint );
				// A non-negative override replaces only the alpha, e.g. 0.3 gives the tag colour
				// at 30% strength.
				if( m_tintAmountOverride >= 0f )
				{
					color.a = m_tintAmountOverride;
				}

				AddTint( color );
				// Forced so the tag or manual tint wins over whatever tint was current before.
				UpdateTint( true );
			}
			else if( m_tintManual.a > 0f )
			{
				AddTint( m_tintManual );
				UpdateTint( true );
			}
		}
	}
	
	/// <summary>
	/// Sprite colour changed
	/// </summary>
	public void OnSpriteColorChange()
	{
		// Not forced, so the shader is only rewritten if the current tint is no longer in the
		// list.
		UpdateTint( false );
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Call spawn message to init this gear
		OnSpawn();
	}
	
	/// <summary>
	/// Negative means "use the tag colour's own alpha".
	/// </summary>
	[SerializeField] private float m_tintAmountOverride = -1f;
	/// <summary>
	/// Zero alpha disables the manual tint; it is only used when no colour tag is set.
	/// </summary>
	[SerializeField] private Color m_tintManual = COLOR_NOALPHA;

	/// <summary>
	/// Clear this instance.
	/// </summary>
	private void Recycle( GameObject prefab )
	{
		m_tints.Clear();
		m_currFlashData = null;
		m_currFlashDuration = 0f;
		m_currFlashTimer = 0f;
		m_currTint = COLOR_NOALPHA;
	}
	
	/// <summary>
	/// Respawns this instance.
	/// </summary>
	private void OnSpawn()
	{
		// Prevent tint being applied to white textures
		if( enabled && renderer && renderer.material )
		{
			// Check if tintable
			m_hasProperty = renderer.material.HasProperty( STR_SHADER_TINT );
			
			// Set inital using colour tags
			if( Colours.HasColour( m_tint ))
			{
				Color color = Colours.GetColour( m_tint );
				if( m_tintAmountOverride >= 0f )
				{
					color.a = m_tintAmountOverride;
				}

				AddTint( color );
				UpdateTint( true );
			}
			else if( m_tintManual.a > 0f )
			{
				AddTint( m_tintManual );
				UpdateTint( true );
			}
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		if( m_currFlashData != null )
		{
			// Duration counts up from zero even though a restart sets it to the full duration, so
			// a restart ends the flash on the next frame.
			m_currFlashDuration += Time.deltaTime;
			if( m_currFlashDuration > m_currFlashData.m_duration )
			{
				RemoveTint( m_currFlashData.m_colour );
				m_currFlashData = null;
			}
			else
			{
				float oldTimer = m_currFlashTimer;
				m_currFlashTimer += Time.deltaTime;
				// Fires once per crossing of the rate boundary, then wraps the timer so the flash
				// repeats every rate seconds.
				if( oldTimer < m_currFlashData.m_rate && m_currFlashTimer >= m_currFlashData.m_rate )
				{					
					m_currFlashTimer -= m_currFlashData.m_rate;
					
					AddTint( m_currFlashData.m_colour, m_currFlashData.m_rate * 0.5f );
				}
			}
		}
		
		// Expired timed tints drop out here; the tint is only recomputed when the list actually
		// changed.
		if( m_tints.UpdateReturnModified() )
		{
			UpdateTint( false );
		}
	}
	
	/// <summary>
	/// Update's the tint.
	/// </summary>
	private void UpdateTint( bool force )
	{
		// Check if tintable..try again
		if( !m_hasProperty && enabled && renderer && renderer.material )
		{
			m_hasProperty = renderer.material.HasProperty( STR_SHADER_TINT );
		}
		// Materials without a _Tint property are left untouched.
		if( !m_hasProperty ) return;

		// Reset tint if no tints present
		if( m_tints.Empty() && m_currTint != COLOR_NOALPHA )
		{
			renderer.material.SetColor( STR_SHADER_TINT, COLOR_NOALPHA );
			m_currTint = COLOR_NOALPHA;
		}

		// Find lowest tint that is new or forcing a new tint
		// If this tint is our current one, dont do anything (unless forced)
		if( m_tints.Contains( m_currTint ) && !force ) return;
		
		// Get new tint
		float minTime = float.MaxValue;
		Color newTint = COLOR_NOALPHA;

		List<Color> keys = new List<Color>( m_tints.GetList().Keys );
		foreach( Color c in keys )
		{		
			// Get timer
			float timer = m_tints.GetList()[c];
			// Unforced, tints with 0.5s or less left are skipped so a nearly expired tint is not
			// switched to.
			if( force || timer <= 0f || timer > 0.5f )
			{
				// Among candidates the one with the shortest positive time wins; the first
				// candidate is taken regardless so an untimed tint is used if nothing timed
				// qualifies.
				if(( timer > 0f && timer < minTime ) || minTime == float.MaxValue )
				{
					if( timer > 0f )
					{
						minTime = timer;
					}

					newTint = c;
				}
			}
		}

		// Update the tint
		renderer.material.SetColor( STR_SHADER_TINT, newTint );
		m_currTint = newTint;
	}
}

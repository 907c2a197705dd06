/*
 * Temporarily recolours and rescales every TextMesh, exSprite, exSpriteFont and ColorTinter on
 * this object and its children, inactive ones included, then puts them back. StartFlash records
 * each component's original colours in m_oldStates and scales the transform. EndFlash replays that
 * list and divides the scale back out, so the two calls must be paired, and StartFlash is ignored
 * while a flash is active. Flash wraps the pair in a timed coroutine, and Update calls Flash
 * periodically while repeat mode is on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuFlashEffect : MonoBehaviour
{
	bool 									m_flashing;
	bool 									m_inCoroutine;
	bool									m_repeatFlashOn;
	float 									m_repeatFlashTimeOn;
	float 									m_repeatFlashTimeOff;
	List<FlashableState> 					m_oldStates = new List<FlashableState>();
	float 									m_scale = 1.0f;
	/// <summary>
	/// -1 means no frame has been seen since StartFlashRepeating, so the first frame that lands in
	/// the on-phase triggers a flash even when it lands mid-phase.
	/// </summary>
	float									m_repeatFlashTimerPrev = -1.0f;

	float									m_repeatFlashScale = 1.0f;
	Color									m_repeatFlashColour = Color.white;

	struct FlashableState
	{
		public TextMesh 					m_mesh;
		public exSprite 					m_sprite;
		public exSpriteFont 				m_spriteFont;
		public ColorTinter 					m_tinter;
		public Color 						m_color;
		public Color 						m_color2;
		public Color 						m_color3;
	};

	///////////////////////////////////////////////////////////////////////////////
	// Methods
	///////////////////////////////////////////////////////////////////////////////
	private void OnDisable()
	{
		StopFlashRepeating();
		// A flash cut short here would never reach EndFlash, so the recorded colours and scale are
		// restored now and the flag is cleared so that a later Flash can start.
		if (m_inCoroutine)
		{
			EndFlash();
			m_inCoroutine = false;

		}
	}
	void Update()
	{	
		if (m_repeatFlashOn)
		{
			// Phase within one on-plus-off period, taken from level time. Example: on 0.5, off 1.0
			// and time 3.1 give a timer of 0.1, which is inside the on-phase.
			float timer = Time.timeSinceLevelLoad % (m_repeatFlashTimeOn + m_repeatFlashTimeOff);
			if (timer < m_repeatFlashTimeOn)
			{
				// Flash only on the frame the phase enters the on-part, meaning the previous frame
				// was in the off-part or there was none yet. It lasts for the on-time left, 0.5 -
				// 0.1 = 0.4 s in the example.
				if (m_repeatFlashTimerPrev >= m_repeatFlashTimeOn || m_repeatFlashTimerPrev < 0.0f)
				{
					Flash(m_repeatFlashColour, m_repeatFlashScale, m_repeatFlashTimeOn - timer);
				}
			}

			m_repeatFlashTimerPrev = timer;
		}
	}
	public void Flash(Color col, float scale, float time)
	{
		// Flash does nothing while this component is disabled.
		if (enabled)
		{
			StartCoroutine(CoroutineFlash(col, scale, time));
			
		}
	}
	public void StartFlashRepeating(Color col, float scale, float timeOn, float timeOff)
	{
		m_repeatFlashOn = true;
		m_repeatFlashTimerPrev = -1.0f;
		m_repeatFlashTimeOn = timeOn;
		m_repeatFlashTimeOff = timeOff;
		m_repeatFlashScale = scale;
		m_repeatFlashColour = col;
	}
	public void StopFlashRepeating()
	{
		m_repeatFlashOn = false;
	}
	public void StartFlash(Color col, float scale)
	{
		// A second StartFlash would overwrite m_scale and re-record colours that are already
		// flashed, so a caller wanting a new look calls EndFlash first.
		if (m_flashing)
		{
			return;
		}
		m_flashing = true;
		exSprite[] sprites = GetComponentsInChildren<exSprite>(true);
		exSpriteFont[] fonts = GetComponentsInChildren<exSpriteFont>(true);
		ColorTinter[] tinters = GetComponentsInChildren<ColorTinter>(true);
		TextMesh[] meshes = GetComponentsInChildren<TextMesh>(true);

		// Multiplicative, and EndFlash divides by m_scale: with 1.2, a scale of 1 becomes 1.2 and
		// later returns to 1.
		transform.localScale *= scale;
		m_scale = scale;

		foreach(exSprite sprite in sprites)
		{
			m_oldStates.Add(new FlashableState(){m_sprite = sprite, m_color = sprite.color});
			sprite.color = col;
		}
		foreach(exSpriteFont sprite in fonts)
		{
			m_oldStates.Add(new FlashableState(){m_spriteFont = sprite, m_color = sprite.topColor, m_color2 = sprite.botColor, m_color3 = sprite.shadowColor});
			sprite.topColor = col;
			sprite.botColor = col;
			sprite.shadowColor = col;
		}
		foreach(TextMesh mesh in meshes)
		{
			m_oldStates.Add(new FlashableState(){m_mesh = mesh, m_color = mesh.color});
			mesh.color = col;
		}
		foreach(ColorTinter tinter in tinters)
		{
			// The tint itself is stored instead of an old colour, so that EndFlash can remove
			// exactly this tint.
			m_oldStates.Add(new FlashableState(){m_tinter = tinter, m_color = col});
			tinter.AddTint(col);
		}
	}
	public void EndFlash()
	{
		if (!m_flashing)
		{
			return;
		}

		m_flashing = false;
		// Each entry sets only one component field, so only one branch applies per entry.
		foreach(FlashableState state in m_oldStates)
		{
			if (state.m_tinter != null)
			{
				state.m_tinter.RemoveTint(state.m_color);
			}
			if (state.m_mesh != null)
			{
				state.m_mesh.color = state.m_color;
			}
			if (state.m_sprite != null)
			{
				state.m_sprite.color = state.m_color;
			}
			if (state.m_spriteFont != null)
			{
				state.m_spriteFont.topColor = state.m_color;
				state.m_spriteFont.botColor = state.m_color2;
				state.m_spriteFont.shadowColor = state.m_color3;
			}
		}

		m_oldStates.Clear();

		transform.localScale *= (1.0f / m_scale);
	}
	IEnumerator CoroutineFlash(Color col, float scale, float time)
	{
		// If a flash is already showing, the coroutine ends at once without waiting or changing
		// anything.
		if (!m_flashing && !m_inCoroutine)
		{
			m_inCoroutine = true;

			StartFlash(col, scale);
			
			yield return Wait.WaitForTime(this, time);

			EndFlash();

			m_inCoroutine = false;
		}
	}
}

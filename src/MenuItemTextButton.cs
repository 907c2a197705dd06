/*
 * Text menu button whose displayed text comes from the item data. Its normal, disabled, selected
 * and action looks are applied through a MenuFlashEffect on the same object, and each state change
 * calls EndFlash before StartFlash because StartFlash is ignored while a flash is active. OnAction
 * shows the action look, then a coroutine restores the selected look after m_actionWaitTime.
 */
using UnityEngine;
using System.Collections;

public class MenuItemTextButton : MenuTextMenuItem
{	
	/// <summary>
	/// Looked up in Initialise. Until then, and whenever the object has none, each state change
	/// only updates the base item.
	/// </summary>
	MenuFlashEffect m_flashEffect;
	
	public override void Initialise(GameObject messageObject, MenuTextMenuItemData data)
	{
		base.Initialise(messageObject, data);

		m_flashEffect = GetComponent<MenuFlashEffect>();
		TextMesh text = GetComponent<TextMesh>();
		text.text = data.m_text;

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColor, m_textSize);
		}
	}
	public override void SetEnabled(bool enabled)
	{
		base.SetEnabled(enabled);

		if (m_flashEffect != null)
		{
			if (enabled)
			{
				m_flashEffect.EndFlash();
				m_flashEffect.StartFlash(m_textColor, m_textSize);
			}
			else
			{
				m_flashEffect.EndFlash();
				m_flashEffect.StartFlash(m_textColorDisabled, m_textSize);
			}
		}
		
	}
	public override void OnSelect(bool instant)
	{
		base.OnSelect(instant);

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColorSelected, m_textSizeSelected);
		}
	}
	public override void OnDeselect()
	{
		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColor, m_textSize);
		}
		base.OnDeselect();
	}
	public override void OnAction()
	{
		base.OnAction();

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColorAction, m_textSizeSelected);
		}

		StartCoroutine(CoroutineOnAction());
	}

	///////////////////////////////////////////////////////////////////////////////
	// override Implementation
	///////////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	void Start () 
	{
		base.Start();
	}
	void Update()
	{
		base.Update();
	}


	///////////////////////////////////////////////////////////////////////////////
	// Methods
	///////////////////////////////////////////////////////////////////////////////
	IEnumerator CoroutineOnAction()
	{
		yield return Wait.WaitForTime(this, m_actionWaitTime);

		if (m_flashEffect != null)
		{
			m_flashEffect.EndFlash();
			m_flashEffect.StartFlash(m_textColorSelected, m_textSizeSelected);
		}
	}
}

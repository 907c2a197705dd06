/*
 * A menu entry drawn with a GUIText that changes colour, font scale, sound and animation as it
 * moves between normal, selected, disabled and action looks. Initialise sets the text, the message
 * target and the flags. OnSelect, OnDeselect and OnAction then restyle the item, using clips that
 * Start registers on the Animation component. OnAction starts a coroutine that keeps GetActioning
 * true for m_actionWaitTime and then sends m_message to the message object. On each enable, an
 * optional spawn effect briefly swaps the text for a stretched pixel sprite. While the item is
 * selected, Update keeps the active clip looping.
 */
using UnityEngine;
using System.Collections;

public class MenuTextMenuItem : MonoBehaviour
{
	[SerializeField] protected Color m_textColor = Color.yellow;
	[SerializeField] protected Color m_textColorSelected = Color.white;
	[SerializeField] protected Color m_textColorDisabled = Color.grey;
	[SerializeField] protected Color m_textColorAction = Color.white;
	[SerializeField] protected float m_textSize = 1.0f;
	[SerializeField] protected float m_textSizeSelected = 1.2f;

	[SerializeField] protected AudioCue m_soundOnSelect;
	[SerializeField] protected AudioCue m_soundOnAction;

    [SerializeField] private AnimationClip m_animationOnSpawn;
    [SerializeField] private AnimationClip m_animationOnSelect;
    [SerializeField] private AnimationClip m_animationActive;
    [SerializeField] private AnimationClip m_animationOnDeselect;
    [SerializeField] private AnimationClip m_animationOnAction;

	[SerializeField] protected float m_actionWaitTime = 0.25f;
	[SerializeField] private GameObject m_effectOnAction;

	[SerializeField] private bool m_useSpawnEffect = true;

	protected bool m_enabled = false;
	protected bool m_visible = false;
	protected bool m_selected = false;

	protected string m_text = string.Empty;
	protected string m_message = string.Empty;
	protected GameObject m_messageObject;

	protected GUIText m_textComponent;
	protected Animation m_anim;
	protected exSprite m_pixel;
	private bool m_actioning = false;

	/// <summary>
	/// A hidden item reports itself as disabled even when m_enabled is set.
	/// </summary>
	public bool GetEnabled() { return (m_enabled && m_visible); }
	public bool GetVisible() { return m_visible; }
	public string GetText() { return m_text; }

	public void SetText( string text )
	{
		m_text = text;
		// The GUIText is looked up again if none is cached. Without one, only m_text is stored.
		if (m_textComponent == null)
		{
			m_textComponent = GetComponent<GUIText>();
		}
		if (m_textComponent != null)
		{
			m_textComponent.SetText(m_text);
		}
	}

	public Color GetColor() { return m_textColor; }
	public Color GetColorSelected() { return m_textColorSelected; }

	public virtual void Initialise( GameObject messageObject, MenuTextMenuItemData data )
	{
		m_messageObject = messageObject;
		m_message = data.m_message;
		m_text = data.m_text;
		if (m_textComponent == null)
		{
			m_textComponent = GetComponent<GUIText>();
		}
		if (m_textComponent != null)
		{
			m_textComponent.SetText(m_text);
			m_textComponent.SetColour(m_textColor);
			m_textComponent.SetFontScale(m_textSize);
		}
		// The enabled flag is applied after the initial colour, so a disabled item ends up in
		// m_textColorDisabled. SetVisible only stores the flag.
		SetEnabled(data.m_enabled);
		SetVisible(data.m_visible);
	}

	public virtual void SetEnabled( bool enabled )
	{
		m_enabled = enabled;
		if (m_textComponent != null)
		{
			if (enabled)
			{
				// Both branches reset the font to m_textSize, so a selected item loses its
				// enlarged size here but keeps its selected colour.
				m_textComponent.SetColour(m_selected ? m_textColorSelected : m_textColor);
				m_textComponent.SetFontScale(m_textSize);
			}
			else
			{
				m_textComponent.SetColour(m_textColorDisabled);
				m_textComponent.SetFontScale(m_textSize);
			}
		}
	}

	public virtual void SetVisible( bool visible )
	{
		m_visible = visible;
	}

	public virtual void OnSelect( bool instant )
	{
		m_selected = true;
		// An instant selection skips the sound and the clip but still applies the selected colour
		// and size.
		if (!instant)
		{
			if (m_soundOnSelect) 
			{
				m_soundOnSelect.Play();
			}

            //animation
            if (m_anim && m_animationOnSelect != null)
            {
                // Each clip here starts from unit scale rather than from whatever scale the
                // previous clip left behind.
                transform.localScale = Vector3.one;
                m_anim.Play(m_animationOnSelect.name);
            }
		}
		if (m_textComponent != null)
		{
			m_textComponent.SetColour(m_textColorSelected);
			m_textComponent.SetFontScale(m_textSizeSelected);
		}
	}

	public virtual void OnDeselect()
	{
		m_selected = false;
		if (m_textComponent != null)
		{
            m_textComponent.SetColour(m_textColor);
			m_textComponent.SetFontScale(m_textSize);
		}
        //animation
        if (m_anim && m_animationOnDeselect != null)
        {
            transform.localScale = Vector3.one;
            m_anim.Play(m_animationOnDeselect.name);
        }
        else if (m_anim && m_animationActive != null)
        {
            // When there is no deselect clip, the looping active clip is stopped and the scale
            // reset, so the item does not stay frozen mid-loop.
            m_anim.Stop();
            transform.localScale = Vector3.one;
        }
	}

	public virtual void OnAction()
	{
		// Actions on an item that is not selected are ignored entirely.
		if (m_selected)
		{
			if (m_soundOnAction)
			{
				m_soundOnAction.Play();
			}

			if (m_effectOnAction)
			{
				// The effect is spawned 0.1 units along negative z from the item.
				Instantiate( m_effectOnAction, transform.position + (Vector3.back * 0.1f), Quaternion.identity );
			}

            //animation
            if (m_anim && m_animationOnAction != null)
            {
                transform.localScale = Vector3.one;
                m_anim.Play(m_animationOnAction.name);
            }

			if (m_textComponent != null)
			{
                m_textComponent.SetColour(m_textColorAction);
			}

			StartCoroutine(CoroutineOnAction());
		}
	}

	public virtual void OnMouseOver( Vector2 offset )
	{
	}

	/// <summary>
	/// Builds a world-space rectangle from the renderer bounds, or a zero rectangle when there is
	/// no renderer. For GUIText, the extents are divided by the local scale so the selection
	/// scale-up does not grow the hotspot, and the height is cut to 60%. Example: extents (2, 1) at
	/// scale 1.2 give a half width of about 1.67 and a half height of 0.5.
	/// </summary>
	public virtual Rect GetHotspot()
	{
		if (this.renderer != null)
		{
            // Using GUIText for hotspot hack. GUIText vertical bounds are shite!
            if (m_textComponent != null) 
            {
                Vector2 halfSize = new Vector2(
                    renderer.bounds.extents.x / transform.localScale.x,
                    renderer.bounds.extents.y / transform.localScale.y);
                return Rect.MinMaxRect(renderer.bounds.center.x - halfSize.x, 
                                       renderer.bounds.center.y - halfSize.y * 0.6f, 
                                       renderer.bounds.center.x + halfSize.x, 
                                       renderer.bounds.center.y + halfSize.y * 0.6f);
            }
            else
            {
			    return Rect.MinMaxRect(renderer.bounds.min.x, renderer.bounds.min.y, renderer.bounds.max.x, renderer.bounds.max.y);
            }
		}
		return new Rect(0.0f, 0.0f, 0.0f, 0.0f);
	}

	public virtual bool GetActioning() { return m_actioning; }

	private IEnumerator CoroutineOnAction()
	{
		m_actioning = true;
		// GetActioning reports true for the whole wait.
		yield return new WaitForSeconds( m_actionWaitTime );
		m_actioning = false;
		if (m_textComponent != null)
		{
			// Selection may have changed during the wait, so the colour follows the current
			// m_selected value.
			m_textComponent.SetColour(m_selected ? m_textColorSelected : m_textColor);
		}
		// The message is skipped when there is no target object or the message name is empty.
		if (m_messageObject != null && !string.IsNullOrEmpty(m_message))
		{
			m_messageObject.SendMessage( m_message );
		}
	}

	protected void Awake()
	{
		// Cached in Awake so that Initialise or SetEnabled calls made before Start can find the
		// GUIText.
		m_textComponent = GetComponent<GUIText>();
	}

	protected void Start()
	{
        m_anim = GetComponent<Animation>();
        if (m_anim)
        {
            if (m_animationOnSpawn != null)
            {
                // Clips are registered under their asset names, which every Play call in this
                // class uses.
                m_anim.AddClip(m_animationOnSpawn, m_animationOnSpawn.name);
            }
            if (m_animationActive != null)
            {
                m_anim.AddClip(m_animationActive, m_animationActive.name);
            }
            if (m_animationOnAction != null)
            {
                m_anim.AddClip(m_animationOnAction, m_animationOnAction.name);
            }
            if (m_animationOnSelect != null)
            {
                m_anim.AddClip(m_animationOnSelect, m_animationOnSelect.name);
            }
            if (m_animationOnDeselect != null)
            {
                m_anim.AddClip(m_animationOnDeselect, m_animationOnDeselect.name);
            }
        }
	}

	protected void OnEnable()
	{
		if (m_useSpawnEffect)
		{
			StartCoroutine(CoroutineSpawn());
		}
		// A coroutine halted when the object was deactivated would otherwise leave m_actioning
		// stuck at true.
		m_actioning = false;
	}

    protected void Update()
    {
        // The active clip restarts whenever the item is selected and nothing is playing, for
        // example after the select clip ends.
        if (m_selected && m_anim != null && m_animationActive != null && !m_anim.isPlaying)
        {
            transform.localScale = Vector3.one;
            m_anim.Play(m_animationActive.name);
        }
    }

	private IEnumerator CoroutineSpawn()
	{
		//load pixel sprite if we need one
		if (m_pixel == null)
		{
			// The pixel sprite is created once, then kept hidden, parented to the item and on the
			// same layer, and reused on later enables.
			GameObject go = Instantiate(Singleton<Constants>.Get.m_prefabPixelSprite, transform.position + (Vector3.back * 0.1f), Quaternion.identity) as GameObject;
			go.transform.parent = this.transform;
			m_pixel = go.GetComponent<exSprite>();
			m_pixel.gameObject.SetActive(false);
			m_pixel.gameObject.layer = this.gameObject.layer;
		}

		//wait for TEXT object
		while (this.renderer == null)
		{
			// Polls once per frame until a renderer exists.
			yield return new WaitForEndOfFrame();
		}
		
		//wait for TEXT to update
		renderer.enabled = false;
		yield return new WaitForEndOfFrame();
		renderer.enabled = true;

		//get TEXT size
		float width = renderer.bounds.size.x;

		//turn off TEXT
		renderer.enabled = false;

		//turn on PIXEL
		m_pixel.gameObject.SetActive(true);
		// The bar is two text widths by 2 units, then 2.5 widths by 3 units. For a text 4 units
		// wide, that is 8×2 for 0.125 s, then 10×3 for 0.05 s. It uses the current text colour.
		renderer.enabled = false;
		m_pixel.customSize = true;
		m_pixel.width = width * 2.0f;
		m_pixel.height = 2.0f;
		if (m_textComponent != null)
		{
			m_pixel.color = m_textComponent.GetColour();
		}
		m_pixel.UpdateMesh(m_pixel.meshFilter.mesh);
		yield return new WaitForSeconds(0.125f);

		//all done, show TEXT
		m_pixel.width = width * 2.5f;
		m_pixel.height = 3.0f;
		m_pixel.UpdateMesh(m_pixel.meshFilter.mesh);
		yield return new WaitForSeconds(0.05f);
		m_pixel.gameObject.SetActive(false);
		// The text reappears only after the bar hides, and then the spawn clip plays.
		renderer.enabled = true;

        //animation
        if (m_anim && m_animationOnSpawn != null)
        {
            transform.localScale = Vector3.one;
            m_anim.Play(m_animationOnSpawn.name);
        }
	}
}

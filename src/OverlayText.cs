/*
 * Writes one string to this object's text and to an overlay text, using exSpriteFont and/or
 * TextMesh, and colours the exSpriteFont pair. Colours come from a single shared entry or from one
 * entry per player number. LazyGetcomponents fetches this object's own text component only when
 * the matching overlay field is assigned. As a result, the base texts change only alongside an
 * overlay.
 */
using UnityEngine;

public class OverlayText : MonoBehaviour
{
    [System.Serializable]
    class OverlayColours
    {
        public Color m_top = Color.white;
        public Color m_bottom = Color.white;

        public Color m_backTop = Color.white;
        public Color m_backBottom = Color.white;

        public Color m_frontTop = Color.white;
        public Color m_frontBottom = Color.white;

        public Color m_shadow = Color.white;
    }

    [SerializeField]
    private exSpriteFont m_overlay;
    [SerializeField]
    private TextMesh m_overlayMesh;

    [SerializeField]
    private OverlayColours[] m_colours;

    private exSpriteFont m_text;
    private TextMesh m_textMesh;

    public void SetText(string text)
    {
        LazyGetcomponents();

        if (m_text != null)
        {
            m_text.text = text;
        }
        if (m_overlay != null)
        {
            m_overlay.text = text;
        }
        if (m_textMesh != null)
        {
            m_textMesh.text = text;
        }
        if (m_overlayMesh != null)
        {
            m_overlayMesh.text = text;
        }
    }

    public void UpdateColours()
    {
        LazyGetcomponents();

        if (m_overlay)
        {
            // Any array length other than 1 or MAX_PLAYERS leaves the colours unchanged.
            if (m_colours.Length == 1)
            {
                SetColours(m_colours[0]);
            }
            else if (m_colours.Length == Constants.MAX_PLAYERS)
            {
                int playerNumber = MenuPlayerNumber.GetPlayerNumber(this.gameObject);
                // A player number outside the array falls back to the first entry.
                if (!m_colours.IsIndexValid(playerNumber))
                {
                    playerNumber = 0;
                }
                SetColours(m_colours[playerNumber]);
            }
        }
    }

	void Start()
    {
        LazyGetcomponents();

        UpdateColours();
    }

    void SetColours(OverlayColours colours)
    {
        // The base text takes the back colours and the shadow; the overlay takes the top and
        // bottom colours.
        if (m_overlay != null && m_text != null)
        {
            m_text.topColor = colours.m_backTop;
            m_text.botColor = colours.m_backBottom;
            m_text.shadowColor = colours.m_shadow;

            m_overlay.topColor = colours.m_top;
            m_overlay.botColor = colours.m_bottom;
        }
    }

    void LazyGetcomponents()
    {
        // The lookup repeats on every call while the component is missing.
        if (m_overlay && m_text == null)
        {
            m_text = GetComponent<exSpriteFont>();
        }

        if (m_overlayMesh && m_textMesh == null)
        {
            m_textMesh = GetComponent<TextMesh>();
        }
    }
}

/*
 * Shows a timed speech bubble with a player's name on that player's sprite, returns itself to the
 * pool when the timer ends, and cancels the root's mirroring so the bubble is not drawn flipped.
 */
using UnityEngine;

public class GUINameBubble : MonoBehaviour 
{
    float m_showTimer;

    [SerializeField]
    float m_showTime = 2f;
    
    /// <summary>
    /// Bubble sprite names indexed by player Id.
    /// </summary>
    [SerializeField]
    string[] m_spriteNames = new string[4];

    /// <summary>
    /// Overrides the default lifetime set in Awake.
    /// </summary>
    public void Initialise(PlayerData data, float time)
    {
        m_showTimer = time;
        Initialise(data);
    }

    public void Initialise(PlayerData data)
    {
        exSprite sprite = GetComponent<exSprite>();
        sprite.SetSprite(sprite.atlas, sprite.atlas.GetIndexByName(m_spriteNames[data.Id]), false);

        exSpriteFont font = GetComponentInChildren<exSpriteFont>();
        font.text = data.Name;
    }

    void Awake()
    {
        m_showTimer = m_showTime;
    }

    void Update()
    {
        m_showTimer -= Time.deltaTime;
        if(m_showTimer <= 0f)
        {
            ExtentionsMethodsPool.Despawn(gameObject);
        }

        // When the root is mirrored (negative x scale), x is set to -1 here, which cancels the
        // root's flip.
        transform.localScale = new Vector3(transform.root.localScale.x < 0 ? -1 : 1, 1, 1);
    }
}

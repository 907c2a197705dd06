/*
 * Draws the hero's health as a row of heart sprites, one per unit of maximum health, each shown
 * full, half or empty. Start turns the sprite names into indices in this object's atlas once, and
 * Update recolours the hearts every frame. Hearts are spawned from the pool only when the maximum
 * first grows past the row length, and extra hearts are hidden rather than removed when it
 * shrinks.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIHealth : MonoBehaviour 
{ 

    public GameObject m_prefabHeart;

    public float m_heartSpace = 6f;

    public string m_heartSpriteOn = string.Empty;
    public string m_heartSpriteOff = string.Empty;
    public string m_heartSpriteHalf = string.Empty;

    /// <summary>
    /// Atlas indices for the names above, resolved in Start from this object's own sprite atlas,
    /// which the hearts also draw from.
    /// </summary>
    int m_heartSpriteOnId;
    int m_heartSpriteOffId;
    int m_heartSpriteHalfId;

    exSprite m_sprite;

    List<GameObject> m_hearts = new List<GameObject>();

    void Start()
    {
        m_sprite = GetComponent<exSprite>();

        m_heartSpriteOnId = m_sprite.atlas.GetIndexByName(m_heartSpriteOn);
        m_heartSpriteOffId = m_sprite.atlas.GetIndexByName(m_heartSpriteOff);
        m_heartSpriteHalfId = m_sprite.atlas.GetIndexByName(m_heartSpriteHalf);
    }
	
	void Update () 
    {
        if (SystemLevel.GetHeroPlayerData().GameObject != null)
        {        
            Health health = SystemLevel.GetHeroPlayerData().GameObject.GetComponent<Health>();

            if(health)
            {
                int maxHealth = Mathf.RoundToInt(health.GetHealthMax());
                float healthCurrent = health.GetHealthCurrent();

                // Runs to the larger of the row length and the rounded maximum health, so both
                // growing the row and hiding surplus hearts happen in one pass.
                for (int i = 0; i < m_hearts.Count || i < maxHealth; i++)
                {
                    if (i >= maxHealth)
                    {
                        m_hearts[i].SetActive(false);
                    }
                    else
                    {
                        // i only goes up by one, so at most one heart is added here and it lands
                        // at index i.
                        if (i >= m_hearts.Count)
                        {
                            AddHeart();
                        }

                        m_hearts[i].SetActive(true);

                        // Example with health 2.5 out of 4: floor(2.5)=2, so hearts 0 and 1 are
                        // full; floor(3.0)=3, so heart 2 is half; heart 3 is empty. At 2.4,
                        // floor(2.9)=2, so heart 2 is empty, meaning a fraction below one half
                        // shows nothing.
                        if (i < Mathf.FloorToInt(healthCurrent)) // hardcoded min max to half
                        {
                            m_hearts[i].GetComponent<exSprite>().SetSprite(m_sprite.atlas, m_heartSpriteOnId, false);
                        }
                        else if (i < Mathf.FloorToInt(healthCurrent + 0.5f))
                        {
                            m_hearts[i].GetComponent<exSprite>().SetSprite(m_sprite.atlas, m_heartSpriteHalfId, false);
                        }
                        else
                        {
                            m_hearts[i].GetComponent<exSprite>().SetSprite(m_sprite.atlas, m_heartSpriteOffId, false);
                        }
                    }
                }
            }
        }
	}
    
    /// <summary>
    /// Each new heart sits index * m_heartSpace to the right of this object's position and is
    /// parented to it.
    /// </summary>
    void AddHeart()
    {
        int index = m_hearts.Count;

        Vector3 pos = transform.position;
        pos.x += index * m_heartSpace;
        GameObject heart = ExtentionsMethodsPool.Spawn(m_prefabHeart, pos, Quaternion.identity, transform);

        m_hearts.Add(heart);
    }
}

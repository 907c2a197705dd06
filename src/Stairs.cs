/*
 * Level exit that switches between open and locked looks and reports the hero's arrival to
 * SystemLevel. Close and Open swap the sprite, hide or show the arrow, and set z to 90 or 80. The
 * m_open guard makes repeated calls do nothing.
 */
using UnityEngine;

public class Stairs : MonoBehaviour 
{
	public AudioCue m_stairsSound;
	
	public exSpriteAnimClip m_heroAnimation;
	bool m_open = true;

    public GameObject m_goArrow;

    public Vector2 m_heroSnapOffset = Vector2.zero;

	public void Close()
	{
		if(m_open)
		{
            if (m_goArrow != null)
            {
                m_goArrow.SetActive(false);
            }

            exSprite sprite = GetComponent<exSprite>();
			sprite.SetSprite(sprite.atlas, sprite.atlas.GetIndexByName ("staircaseLocked"),false);
			m_open = false;
            transform.position = ((Vector2)transform.position).WithZ(90f);
        }
	}

	public void Open()
	{
		if(!m_open)
		{
            if (m_goArrow != null)
            {
                m_goArrow.SetActive(true);
            }

            exSprite sprite = GetComponent<exSprite>();
			sprite.SetSprite(sprite.atlas, sprite.atlas.GetIndexByName ("staircase"),false);
			m_open = true;
		    transform.position = ((Vector2)transform.position).WithZ(80f);
        }
	}
	
	void Start () 
	{
	}
	
	void Update () 
	{
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Compares transform roots, so a collider anywhere under the hero counts; closed stairs
		// ignore contact.
		if(m_open && SystemLevel.GetHeroPlayerData().GameObject != null && other.transform.root == SystemLevel.GetHeroPlayerData().GameObject.transform.root)
		{
			Singleton<SystemLevel>.Instance.OnStairsReached(gameObject, m_heroAnimation, m_heroSnapOffset);
			if(m_stairsSound)
			{
				SystemAudio.Play(m_stairsSound, transform);
			}
		}
	}
}

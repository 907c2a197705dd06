/*
 * Draws a current value over a maximum as two bars, each either one stretched sprite or a row of
 * tiled sprites, after multiplying values by m_valueScale and clamping them at zero. Awake seeds
 * each list with its inspector sprite, which stays the template for extra tiles, and SetValue also
 * moves an optional indicator.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ex2D;

public class GUIBar : MonoBehaviour 
{	
	#region Data
	public enum eType { Stretch, Tile }
	
	[SerializeField] float m_unitWidth = 1.0f;
	[SerializeField] float m_valueScale = 1.0f;
	
	[SerializeField] eType m_typeFront;
	[SerializeField] exSprite m_spriteFront;
	[SerializeField] eType m_typeBack;
	[SerializeField] exSprite m_spriteBack;
	[SerializeField] exSprite m_spriteIndicator;
	
	[SerializeField] float m_flashTime;
	[SerializeField] Color m_flashColor = Color.white;
	[SerializeField] GameObject m_flashEffect;
	
	float m_current;
	float m_max;
	bool m_firstUpdate = true;
		
	List<exSprite> m_spritesFront = new List<exSprite>();
	List<exSprite> m_spritesBack = new List<exSprite>();
	#endregion
		
	#region Public Methods
	public float GetValueScale()
	{
		return m_valueScale;
	}
		
	public void SetMax(float maxValue)
	{				
		m_max = Mathf.Max(0, maxValue * m_valueScale);
		UpdateBar(ref m_spritesBack, m_typeBack, m_max);
	}
	
	public void SetValue(float currentValue)	
	{				
		m_current = Mathf.Max(0, currentValue * m_valueScale);
		UpdateBar(ref m_spritesFront, m_typeFront, m_current);
		
		if(m_spriteIndicator != null)
		{
			// m_max cancels out, so the indicator sits at m_current * m_unitWidth whenever m_max
			// is non-zero.
			m_spriteIndicator.transform.localPosition = Vector3.right * (m_max * m_unitWidth * m_current / m_max);
		}
		
		// Tiles added after this point flash, so the bar built before the first SetValue call
		// doesn't.
		m_firstUpdate = false;
	}
	
	public void SetFrontColor(Color col)
	{
		foreach(exSprite sprite in m_spritesFront)
		{
			sprite.color = col;
		}
	}
	
	public void SetValueScale(float scale)
	{
		m_valueScale = scale;
	}
	#endregion
	
	#region Monobehaviour
	void Awake()
	{		
		if(m_spriteFront != null)
		{
			m_spritesFront.Add(m_spriteFront);
		}
		
		if(m_spriteBack != null)
		{
			m_spritesBack.Add(m_spriteBack);		
		}		
		
		UpdateBar(ref m_spritesFront, m_typeFront, m_current);
		UpdateBar(ref m_spritesBack, m_typeBack, m_max);		
	}
	
	void Update()
	{
	}
	#endregion
	
	#region Private
	private void UpdateBar(ref List<exSprite> sprites, eType type, float val)
	{		
		if(sprites.Count > 0)
		{			
			if(type == eType.Stretch)
			{
				// Stretch sets the x scale so the width is m_unitWidth per unit: a value of 3 with
				// unit width 10 on a 20-wide sprite gives scale 1.5.
				sprites[0].scale = new Vector2(m_unitWidth * val / sprites[0].width, sprites[0].scale.y);
			}
			else
			{
				int i;
				// One tile per started unit: a value of 2.5 keeps tiles 0, 1 and 2 active, and any
				// beyond are hidden rather than removed.
				for(i = 0; i < sprites.Count || i < val; ++i)
				{
					if(i >= val)
					{
						sprites[i].gameObject.SetActive(false);
					}
					else
					{
						if(i >= sprites.Count)
						{
							int current = sprites.Count;							
							Vector3 spawnPos = Vector3.zero;
							spawnPos.x += current * m_unitWidth;
							spawnPos.z = sprites[0].transform.localPosition.z;
							// New tiles are cloned from the first, parented here and placed at
							// count * m_unitWidth with the template's depth.
							GameObject spawn = ExtentionsMethodsPool.SpawnBegin(sprites[0].gameObject, Vector3.zero, sprites[0].transform.rotation);
							spawn.transform.parent = this.transform;
							spawn.transform.localScale = sprites[0].transform.localScale;
							spawn.transform.localPosition = spawnPos;
							exSprite sprite = spawn.GetComponent<exSprite>();
							sprites.Add(sprite);
							
							ExtentionsMethodsPool.SpawnFinalize(spawn);							
							
							if(m_firstUpdate == false)
							{
								if(m_flashEffect != null)
								{
									m_flashEffect.Spawn(spawnPos + Vector3.back * 0.1f, Quaternion.identity);
								}
																
								if(m_flashTime > 0)
								{
									StartCoroutine(CoroutineFlash(sprite, m_flashColor, m_flashTime));
								}
							}
						}
						
						sprites[i].gameObject.SetActive(true);
					}
				}
			}
		}		
	}

	private IEnumerator CoroutineFlash(exSprite sprite, Color col, float time)
	{
		Color oldColor = sprite.color;
		sprite.color = col;
		yield return Wait.WaitForTime(this, time);
		sprite.color = oldColor;
	}
	#endregion
}

/*
 * Keeps a screen flicker overlay on the hero player, snapped to a grid and blended toward an
 * optional focus point, and scales it with the main camera's orthographic size. The blend ratio
 * moves between 0 and 1 at m_focusChangeSpeed per second, and the position is recomputed only when
 * the animation frame changes.
 */
using UnityEngine;
using ex2D;

public class EffectFlicker : MonoBehaviour 
{
	public int m_snapSize = 8;
	public float m_baseOrthographicSize = 60.0f;
	public float m_focusChangeSpeed = 1;
	
	exSpriteAnimation m_spriteAnimComponent;
	
	float m_focusRatio = 0;
	bool m_focusPointActive = false;
	int m_currentFrame = -1;
	Vector3 m_focusPoint = Vector3.zero;
	
	public void SetFocusPoint(Vector2 point)
	{
		m_focusPoint = point;
		m_focusPoint.z = this.transform.position.z;
		// Restarting the ratio at 0 makes the overlay travel from the player toward the new point.
		m_focusRatio = 0;
		m_focusPointActive = true;
	}
	
	public void ClearFocusPoint()
	{
		m_focusPointActive = false;
	}
	
	public void ClearFocusPointInstant()
	{
		m_focusPointActive = false;
		// Unlike ClearFocusPoint, zeroing the ratio snaps straight back to the player instead of
		// easing.
		m_focusRatio = 0;
	}
		
	void Start () 
	{
		m_spriteAnimComponent = this.GetComponent<exSpriteAnimation>();	
	} 
	
	void Update () 
	{
		if(m_focusPointActive && m_focusRatio < 1)
		{
			m_focusRatio += Time.deltaTime * m_focusChangeSpeed;
		}
		else if(m_focusPointActive == false && m_focusRatio > 0)
		{
			m_focusRatio -= Time.deltaTime * m_focusChangeSpeed;						
		}
		
		m_focusRatio = Mathf.Clamp01(m_focusRatio);
		
		// If the frame has changed, reposition to the player
		int currFrame = m_spriteAnimComponent.GetCurFrameIndex();
		if(currFrame != m_currentFrame)
		{
			m_currentFrame = currFrame;
			Reposition();
		}		
		
		// A camera size of 120 against the base of 60 gives a scale of 2.
		float cameraSizeRatio = SystemLevel.GetCamera().camera.orthographicSize / m_baseOrthographicSize;
		this.transform.localScale = Vector3.one * cameraSizeRatio;
	}

	public void Reposition()
	{	
		GameObject playerObj = SystemLevel.GetHeroPlayerData().GameObject;
		
		if(playerObj != null)
		{
			// Rounds to the nearest multiple of the snap size: with 8, an x of 13 gives
			// floor(1.625 + 0.5) = 2, so 16.
			float snapInverted = 1.0f / m_snapSize;
			Vector3 snapPos = new Vector3(
				Mathf.Floor(playerObj.transform.position.x * snapInverted + 0.5f) * m_snapSize,
				Mathf.Floor(playerObj.transform.position.y * snapInverted + 0.5f) * m_snapSize,
				this.transform.position.z);
			
			this.transform.position = Vector3.Lerp(snapPos, m_focusPoint, m_focusRatio);
		}
	}
	
	public void PlaySpawnAnim()
	{
		m_spriteAnimComponent.Play("ScreenFlickerSpawn");
		Reposition();
	}
	
	public void PlayDespawnAnim()
	{
		SystemLevel.GetGUI().Hide();
		m_spriteAnimComponent.Play("ScreenFlickerDespawn");
		Reposition();
	}
	
	private void OnSpawnComplete()
	{
		SystemLevel.GetGUI().Show();
		m_spriteAnimComponent.Play("ScreenFlickerLoop");
		Reposition();
	}
}

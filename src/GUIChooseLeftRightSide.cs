/*
 * Every quarter second, works out from the camera viewport which half of the screen this object is
 * on and shows the opposite-side object, optionally moving itself to a side offset.
 */
using UnityEngine;
using System.Collections;

public class GUIChooseLeftRightSide : MonoBehaviour 
{	
	[SerializeField] GameObject m_objectLeft;    
	[SerializeField] GameObject m_objectRight;	
	[SerializeField] float m_offsetLeft;
	[SerializeField] float m_offsetRight;
	
	bool m_set = false;
	bool m_onLeft;
	
	void Start () 
	{
		OnSpawn();		
	}	    
	
    void OnSpawn()
    {		
    	m_set = false;
        StartCoroutine(CoroutineUpdate());
    }
    
    IEnumerator CoroutineUpdate()
    {    
    	while(true)
    	{
    		float viewportX = SystemLevel.GetCamera().camera.WorldToViewportPoint(this.transform.position).x;
    		// After the first check, which splits at the middle, the side changes only past 0.2 or
    		// 0.8, so small moves near the centre don't toggle it.
    		if(m_set == false)
    		{
    			m_onLeft = viewportX < 0.5f;
    			m_set = true;
    		}
    		else if(viewportX < 0.2f)
    		{
    			m_onLeft = true;
    		}
    		else if(viewportX > 0.8f)
    		{
    			m_onLeft = false;
    		}
    		
    		if(m_objectLeft)
    		{
    			m_objectLeft.SetActive(!m_onLeft);
    		}
    		
    		if(m_objectRight)
    		{
    			m_objectRight.SetActive(m_onLeft);
    		}
    		
    		// Offsets apply only when both are non-zero; on the left side the right offset is
    		// used.
    		if(m_offsetLeft != 0 && m_offsetRight != 0)
    		{
	    		this.transform.localPosition = new Vector3(
	    			m_onLeft ? m_offsetRight : m_offsetLeft,
	    			this.transform.localPosition.y,
	    			this.transform.localPosition.z);
    		}
    		
    		yield return new WaitForSeconds(0.25f);
    	}
    }
}

using UnityEngine;
using System.Collections;

/// <summary>
/// Flash sprite enabled on/off at intervals
/// </summary>
public class Flash : MonoBehaviour
{
	[SerializeField] private MinMaxRange m_timeOn = new MinMaxRange(0.5f);
	[SerializeField] private MinMaxRange m_timeOff = new MinMaxRange(0.5f);

	/// <summary>
	/// Sets the flash time.
	/// </summary>
	public void SetFlashTime( MinMaxRange timeOn, MinMaxRange timeOff )
	{
		m_timeOn = timeOn;
		m_timeOff = timeOff;
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	private void OnEnable()
	{
		StartCoroutine( CoroutineFlash() );
	}

	/// <summary>
	/// Raises the disable event.
	/// </summary>
	private void OnDisable()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Flash indefinitely
	/// </summary>
	private IEnumerator CoroutineFlash()
	{
		while( true )
		{
			if( renderer != null )
			{
				// Find how far we are into the current on/off cycle, then wait on or off for the remainder
				float timeToFlash = Time.timeSinceLevelLoad % ((float)m_timeOn+(float)m_timeOff);
				
				// On
				if( timeToFlash < (float)m_timeOn )
				{
					renderer.enabled = true;
					yield return Wait.WaitForTime( this, (float)m_timeOn - timeToFlash );
				}
				// Off
				else
				{
					renderer.enabled = false;
					// Waits until the end of the off phase, the end of the whole cycle.
					yield return Wait.WaitForTime( this, (float)m_timeOn + (float)m_timeOff - timeToFlash );

					// Do another random (since wait relied on current values)
					m_timeOn.Randomise();
					// New random times apply from the next cycle, so the phase shifts each cycle.
					m_timeOff.Randomise();
				}
			}
			else 
			{
				Debug.Log( "flash renderer missing" );
				yield return Wait.WaitForTime( this, m_timeOff.GetRandom() );
			}
		}
	}
}

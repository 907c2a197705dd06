/*
 * Shows the bomb's sprite and particle motion only while it touches water, and only within
 * m_stopTime seconds. On hitting the boss or door on layer 16, it drops the bomb 5 units and stops
 * its sprite animation.
 */
using UnityEngine;

public class BossTentacleBlobBombRoll : MonoBehaviour
{
	[SerializeField] private ParticleMotion		m_particleMotion = null;
	[SerializeField] private exSprite			m_sprite = null;
	[SerializeField] private float				m_stopTime = 1.0f;
	
	private bool								m_onWater = false;
	private float								m_timer;
	
	void OnTriggerStay(Collider other)
	{
		if (other.gameObject.name == "WaterCollision")
		{
			m_onWater = true;
		}
	}
	
	void OnCollisionEnter(Collision collision)
	{
		// Stop the bomb at the boss.
		if ((collision.collider.gameObject.GetComponentInParents<BossTentacleBlob>() != null || collision.collider.gameObject.GetComponentInParents<BossDestructableDoor>() != null)
			&& collision.gameObject.layer == 16)
		{
			transform.position = transform.position + new Vector3(0,-5,0);
			transform.root.GetComponent<exSpriteAnimation>().Stop();
		}
	}

	void Start()
	{
	}

	void FixedUpdate()
	{
		// After m_stopTime seconds (1 by default), water contact is ignored and both components
		// stay disabled.
		m_timer += Time.fixedDeltaTime;
		if (m_timer > m_stopTime)
			m_onWater = false;
	
		if (m_sprite != null)
			m_sprite.enabled = m_onWater;
		
		if (m_particleMotion != null)
			m_particleMotion.enabled = m_onWater;
		
		// Cleared each physics step, so only contact reported by OnTriggerStay after this step
		// keeps the effects on in the next one.
		m_onWater = false;
	}
}

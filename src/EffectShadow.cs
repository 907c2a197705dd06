using UnityEngine;

/// <summary>
/// Effects shadow.
/// </summary>
public class EffectShadow : MonoBehaviour
{
	[SerializeField] private float m_height = 10f;
	
	private void Start()
	{
	}

	private void Update()
	{
		// Pinned a fixed height below the hierarchy root; the shadow keeps its own z.
		transform.position = new Vector3( transform.root.position.x, transform.root.position.y - m_height, transform.position.z );
	}

	/// <summary>
	/// Anim this instance.
	/// </summary>
	private void AnimDamageOn()
	{
	}
	private void AnimDamageOff()
	{
	}
}

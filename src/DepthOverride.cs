using UnityEngine;

/// <summary>
/// This gear will be forced to a depth on spawn
/// </summary>
public class DepthOverride : MonoBehaviour
{
	/// <summary>
	/// World z applied on spawn and forced again every frame.
	/// </summary>
	[SerializeField] private float m_depth = 0f;
	
	/// <summary>
	/// Sets initial depth
	/// </summary>
	private void OnSpawn()
	{
		// Set depth on start
		transform.position = ((Vector2)transform.position).WithZ( m_depth );
	}
	
	/// <summary>
	/// Forward to OnSpawn - required because proximity spawns will be pooled - must be called in start to give transform chance to init
	/// </summary>
	private void Start()
	{
		OnSpawn();
	}
	
	/// <summary>
	/// Update's the depth
	/// </summary>
	private void Update()
	{
		// Override depth, as this won't work well with parent property
		transform.position = ((Vector2)transform.position).WithZ( m_depth );
	}
}

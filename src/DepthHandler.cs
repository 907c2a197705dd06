using UnityEngine;

public class DepthHandler : MonoBehaviour
{
	/// <summary>
	/// Z runs from -5 at the bottom of the screen band to +5 at the top, added to the spawn z.
	/// </summary>
	private static readonly float DEPTH_TOP = 5f;
	private static readonly float DEPTH_BOTTOM = -5f;
	private static readonly float SCREEN_HEIGHT = 500f;
	private static readonly float SCREEN_HEIGHT_INV = 1f / SCREEN_HEIGHT;
	/// <summary>
	/// The 500-unit band is centred on the camera, so SCREEN_BOTTOM is -250 below it.
	/// </summary>
	private static readonly float SCREEN_BOTTOM = -SCREEN_HEIGHT * 0.5f;
	
	public float m_heightOffset;	// gear will be sorted based on xySorting + heightOffset
	
	private float m_initialZ;
	private bool m_setInitial;
	private float m_finalHeightOffset;
	
	private Transform m_cameraTransform;

	/// <summary>
	/// Clear this instance.
	/// </summary>
	private void Recycle( GameObject prefab )
	{
		m_initialZ = 0f;
		m_finalHeightOffset = m_heightOffset;
		m_setInitial = false;
	}
	
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// Call presspawn to set initial depth for systems that call it before pool is ready
		PreSpawn();
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		// Call spawn message for the pooled version
		OnSpawn();
	}
	
	/// <summary>
	/// Message sent just after being spawned in pool but or before being set active - done early so it can be used by FXRenderDepthXYSorter
	/// </summary>
	private void PreSpawn()
	{
		// Store the parents initial position
		if( !m_setInitial )
		{
			m_initialZ = transform.position.z;
			m_setInitial = true;
		}
	}

	/// <summary>
	/// Reset any variables when loaded from the pool.
	/// </summary>
	private void OnSpawn()
	{
		m_finalHeightOffset = m_heightOffset;
		m_cameraTransform = null;

		UpdateDepth();
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		if( m_cameraTransform == null )
		{
			if( SystemLevel.GetCamera() != null )
			{
				m_cameraTransform = SystemLevel.GetCamera().transform;
			}
			if( m_cameraTransform == null ) return;
		}

		// Example: camera y 0, object y 0, offset 0 gives (0+250)/500 = 0.5, lerp to z 0; y 250 or
		// higher clamps to +5.
		float newZ = m_initialZ + Mathf.Lerp( DEPTH_BOTTOM, DEPTH_TOP, Mathf.Clamp01(( transform.position.y + m_finalHeightOffset - m_cameraTransform.position.y - SCREEN_BOTTOM ) * SCREEN_HEIGHT_INV ));
		if( !Utils.Approximately( transform.position.z, newZ, 0.001f ))
		{
			// Lots of distance closer 0 so use int to speed up float to int conversion
			int xDist = (int)( m_cameraTransform.position.x - transform.position.x );
			int yDist = (int)( m_cameraTransform.position.y - transform.position.y );
			// Objects more than 250 x or 180 y from the camera keep their old depth.
			if( xDist < -250 || xDist > 250 || yDist < -180 || yDist > 180 )
			{
				return;
			}

			// Validate the new position
			transform.position = new Vector3( transform.position.x, transform.position.y, newZ );
		}
	}
	
	/// <summary>
	/// Update depth
	/// </summary>
	private void UpdateDepth()
	{
		Update();
	}
	
	/// <summary>
	/// Anim the Sorter value
	/// </summary>
	private void AnimDepth( float heightOffset )
	{
		// Animation events override the sort height until AnimDepthReset restores the serialized
		// value.
		m_finalHeightOffset = heightOffset;
		UpdateDepth();
	}
	private void AnimDepthReset()
	{
		m_finalHeightOffset = m_heightOffset;
		UpdateDepth();
	}
}

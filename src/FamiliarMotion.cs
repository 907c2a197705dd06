using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class FamiliarMotionData
{
	public bool				m_rotateWithPlayer;
	/// <summary>
	/// Acceleration also sets the drag: velocity is damped each frame by acceleration / maxSpeed *
	/// dt, clamped to 1.
	/// </summary>
	public float			m_acceleration = 400f; // rate to increase velocity
	public float			m_maxSpeed = 80f; // top speed
	/// <summary>
	/// Inside this distance the pull toward the target scales down linearly, e.g. half acceleration
	/// at 10 of 20.
	/// </summary>
	public float			m_dampeningDist = 20f; // distance at which velocity will drop to 0 based on acceleration - scales linearly down from max speed
	public bool				m_flipWithPlayer = true;
	/// <summary>
	/// Zero disables facing by movement; GetShouldFlip then always returns false.
	/// </summary>
	public float			m_faceMoveDirAtSpeed = 10f;	// if 0, face last target position, else will face movement direction if x speed exceeds this value - otherwise reverts back to facing last target position
	public MinMaxRange		m_sinX = new MinMaxRange(); // configures the amount of movement about X axis +- the current position
	public MinMaxRange		m_sinDeltaX = new MinMaxRange();
	public MinMaxRange		m_sinY = new MinMaxRange();
	public MinMaxRange		m_sinDeltaY = new MinMaxRange();
	public List<Vector2>	m_offsetPoints = new List<Vector2>();
	public bool				m_offsetOrdered = true;
	/// <summary>
	/// Offset points advance only while the min or max of this range is above zero.
	/// </summary>
	public MinMaxRange		m_offsetTime = new MinMaxRange(0f); // time to hold offset node - 0 or min = 0 = hold forever
}

public class FamiliarMotion: MonoBehaviour
{
	[SerializeField] private FamiliarMotionData m_motionData;
	
	// Implementation
	private GameObject			m_target;
	private IAttacksOwner		m_owner;
	private Vector2				m_targetPosition;
	private Vector2				m_currPosition;
	private Vector2 			m_initialPosition;
	private Vector2				m_velocity;
	private float				m_offsetTimer;
	private int					m_offsetPoint;
	private float				m_timer;
	private float				m_finalVelX; // used to determine if should be flipped (if m_faceMoveDirAtSpeed > 0)
	
	/// <summary>
	/// Resets the target.
	/// </summary>
	private void MsgSetAttacker( IAttacksOwner targetAttackOwner ) { SetTarget( targetAttackOwner ); }
	public void SetTarget( GameObject target ) { m_target = target; }
	public void SetTarget( IAttacksOwner targetAttackOwner )
	{
		m_owner = targetAttackOwner;
		// -1 requests the owner's spawner object, which becomes the position target.
		SetTarget( m_owner.GetAttackSpawner( -1 ));
	}
	public void SetMotionData( FamiliarMotionData data ) { m_motionData = data; }

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start()
	{
		OnSpawn();
	}
	
	/// <summary>
	/// Resets the position to current position, resets the motion
	/// </summary>
	private void OnSpawn()
	{
		// Without a target the familiar returns to this spawn position.
		m_initialPosition = transform.position;
		m_currPosition = transform.position;
	}
	
	/// <summary>
	/// Reset variables
	/// </summary>
	private void Recycle( GameObject prefab )
	{
		m_target = null;
		m_owner = null;
		m_targetPosition = Vector2.zero;
		m_currPosition = Vector2.zero;
		m_initialPosition = Vector2.zero;
		m_velocity = Vector2.zero;
		m_offsetTimer = 0f;
		m_offsetPoint = 0;
		m_timer = 0f;
		m_finalVelX = 0f;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update()
	{
		// Store time since this is used for sin x/y offsets
		m_timer += Time.smoothDeltaTime;

		// Update time
		if( m_motionData.m_offsetPoints.Count > 0 )
		{
			if( m_motionData.m_offsetTime.m_min > 0f || m_motionData.m_offsetTime.Max > 0f )
			{
				// Update offset timer - if 0, hold this point forever
				m_offsetTimer -= Time.deltaTime;
				if( m_offsetTimer <= 0f )
				{
					// Revert offset timer to random range
					m_offsetTimer = m_motionData.m_offsetTime.GetRandom();

					// Change to next offset node or random
					if( m_motionData.m_offsetOrdered )
					{
						m_offsetPoint++;
						if( m_offsetPoint >= m_motionData.m_offsetPoints.Count )
						{
							m_offsetPoint = 0;
						}
					}
					else
					{
						// Random choice may pick the same point again.
						m_offsetPoint = Random.Range( 0, m_motionData.m_offsetPoints.Count );
					}
				}
			}
		}
		
		// Update target position
		Vector2 oldTargetPos = m_targetPosition;
		// Falls back to the spawn position if the target is gone.
		m_targetPosition = m_target != null ? (Vector2)m_target.transform.position : m_initialPosition;

		// Take offset node into account
		if( m_motionData.m_offsetPoints.Count > 0 )
		{
			// m_offsetPoint is only reset to 0 on recycle, so shrinking the offset list at runtime
			// can leave it out of range.
			Vector2 pointTaken = m_motionData.m_offsetPoints[ m_offsetPoint ];
			if( m_owner != null && m_target != null )
			{
				// If rotating with owner, rot it
				if( m_motionData.m_rotateWithPlayer )
				{
					pointTaken = m_owner.GetFaceRotation( -1 ) * pointTaken;
				}
				// Or just flip the x offset (so when owner is facing left, we tail them on the left by flipping offset) IF flipping with
				else if( m_target.transform.localScale.x < 0f && m_motionData.m_flipWithPlayer )
				{
					pointTaken.x = -pointTaken.x;
				}
			}

			m_targetPosition += pointTaken;
		}

		// Instant move if target moves a long way in one update
		if( (oldTargetPos - m_targetPosition).sqrMagnitude > 100f * 100f )
		{
			m_currPosition = m_targetPosition;
		}
		
		// Update the velocity
		Vector2 dirToTarget = m_targetPosition - m_currPosition;
		float distToTarget = Utils.NormalizeMag( ref dirToTarget );
		// Dampening distance must be non-zero or this divides by zero.
		float currentAcceleration = Mathf.Lerp( 0f, m_motionData.m_acceleration, Mathf.Clamp01( distToTarget / m_motionData.m_dampeningDist ));
		m_velocity += dirToTarget * ( currentAcceleration * Time.smoothDeltaTime );

		// Add a pull to a standstill, relative to time and a fractional of max move speed
		m_velocity -= m_velocity * Mathf.Clamp01( m_motionData.m_acceleration / m_motionData.m_maxSpeed * Time.smoothDeltaTime );
		
		// Update position
		m_currPosition += m_velocity * Time.smoothDeltaTime;
		
		// Store x position BEFORE sin applied, used to work out x velocity for facing below
		m_finalVelX = transform.position.x;

		if( (float)m_motionData.m_sinX > 0.00001f || (float)m_motionData.m_sinY > 0.00001f )
		{
			// Y uses a quarter-period phase shift, so the sway starts at the top of its arc rather
			// than the centre.
			transform.position = (Vector3)m_currPosition + new Vector3( (float)m_motionData.m_sinX * Mathf.Sin( (float)m_motionData.m_sinDeltaX * m_timer ),  (float)m_motionData.m_sinY * Mathf.Sin( Mathf.PI * 0.5f + (float)m_motionData.m_sinDeltaY * m_timer ), transform.position.z );
		}
		else
		{
			transform.position = new Vector3( m_currPosition.x, m_currPosition.y, transform.position.z );
		}

		if( m_motionData.m_faceMoveDirAtSpeed > 0f )
		{
			// Divides by smoothDeltaTime, which must be non-zero for a meaningful speed.
			m_finalVelX = (transform.position.x - m_finalVelX) / Time.smoothDeltaTime;
		}
	}
	
	/// <summary>
	/// Gets whether the child is facing the right way
	/// </summary>
	public bool GetShouldFlip( bool currentlyFlipped )
	{
		// If faceing move direction at this speed, override flip to face target
		if( m_motionData.m_faceMoveDirAtSpeed > 0f )
		{
			// Only return positive match based on sign of direction and if exceeds the required speed
			if( !currentlyFlipped && m_finalVelX < -m_motionData.m_faceMoveDirAtSpeed ) { return true; }
			else if( currentlyFlipped && m_finalVelX > m_motionData.m_faceMoveDirAtSpeed ) { return true; }
		}

		// Otherwise face target
		return false;
	}
}

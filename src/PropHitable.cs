/*
 * Hit reactions for a scenery prop. Damage above zero spawns a hit effect, plays a sound and
 * bounces the prop through a legacy Animation. A kill moves an optional AnimStateMachine to Death,
 * spawns a death effect, then either despawns the prop or turns off its collisions. Recycle undoes
 * that collision change and copies the sprite scale back from a prefab.
 */
using UnityEngine;

public class PropHitable : MonoBehaviour
{
	[SerializeField]
	private Vector2 m_spawnOnHitOffset = Vector2.zero;

	[SerializeField]
    private GameObject  m_spawnOnHit;
	[SerializeField]
    private GameObject  m_spawnOnDeath;

	[SerializeField]
	private AudioCue m_soundHit;

	[SerializeField]
    private bool        m_destroyWhenDead;
    [SerializeField]
	private bool        m_collisionOffWhenDead;
    [SerializeField]
	private bool        m_shouldBotTarget;

    /// <summary>
    /// Optional; when it is absent, OnKilled skips both the already-dead guard and the Death state
    /// change.
    /// </summary>
    private AnimStateMachine m_states = null;
    private Animation m_animation = null;

    // Const
    static readonly string ANIM_HIT_NAME = "AnimHitBounce";

    public void  SetSpawnOnHitOffset(Vector2 offset){m_spawnOnHitOffset = offset;}

	public	bool GetShouldBotTarget()
	{
		return m_shouldBotTarget;
	}

// Privates
	private void Recycle(GameObject prefab)
	{
		// Scale
		exSprite prop = GetComponent<exSprite>();
		exSprite propOriginal = prefab.GetComponent<exSprite>();
		if( prop != null && propOriginal != null )
		{
			prop.scale = propOriginal.scale;
		}		
		if( m_collisionOffWhenDead == true )
		{
			if( rigidbody != null )
			{
				rigidbody.detectCollisions = true;
			}
			// Passing true also finds colliders on inactive children, so every collider that
			// OnKilled turned off is switched back on.
			Collider[] colliders = GetComponentsInChildren<Collider>(true);
			foreach( Collider collider in colliders )
			{
				collider.enabled = true;
			}
		}
	}

	// Use this for initialization
	private void Start()
	{
		// Cache components
		m_states = GetComponent<AnimStateMachine>();
		m_animation = GetComponent<Animation>();
	}

	private void OnHit(DamageInfo info)
	{
		if( m_spawnOnHit )
		{
            // Avoid z-fighting with the wall, add some offset so prop is rendered infront of wall
            Vector3 offset = (Vector3)m_spawnOnHitOffset;
            // With m_spawnOnHitOffset at (1, 2), the effect spawns at the prop's position plus (1,
            // 2, -10).
            offset.z -= 10.0f;

			m_spawnOnHit.Spawn(transform.position + offset, Utils.GetDirectionRotation(info.m_direction), transform.parent);
		}
		if( m_soundHit )
		{
			SystemAudio.Play(m_soundHit, transform);
		}
	}

	private void OnDamaged(DamageInfo info)
	{
		if( info.m_amount > 0 )	// Can be called with 0 damage if killed. Ignore!
		{
			OnHit(info);
			PlayHitAnim();
		}
	}

	private void OnKilled(DamageInfo info)
	{
        // If already dead then skip reapplying damage!
        if( ( m_states != null) && 
            ( m_states.GetStateName() == "Death" || m_states.GetStateName() == "Dead" ) )
        {
            // Returning here keeps a second kill from spawning effects again or touching the
            // colliders.
            return;
        }

		OnHit(info);

        // update animations if we are an anim sdtate machine
        if( m_states != null )
        {
            m_states.SetStateIfFound("Death");
        }

		// Spawn death particles etc
		if( m_spawnOnDeath != null )
		{
			// The death effect uses the same offset as hits, but the Vector2 cast sets its z to 0
			// instead of moving it forward by 10.
			m_spawnOnDeath.Spawn((Vector3)((Vector2)transform.position + m_spawnOnHitOffset), Utils.GetDirectionRotation(info.m_direction), transform.parent);
		}
		if( m_destroyWhenDead )
		{
            // Despawning takes precedence, so when both flags are set the collider branch does not
            // run.
            gameObject.Despawn();
        }
		else if( m_collisionOffWhenDead )
		{
			// Disable physics
			if( rigidbody != null )
			{
				rigidbody.detectCollisions = false;
			}
			Collider[] colliders = GetComponentsInChildren<Collider>();
			foreach( Collider collider in colliders )
			{
				collider.enabled = false;
            }
        }
	}

	private void PlayHitAnim()
	{		
		// A bounce that is already playing is rewound to its start, so each new hit restarts it.
		if( m_animation.IsPlaying(ANIM_HIT_NAME) == true )
		{
			m_animation.Rewind(ANIM_HIT_NAME);
		}
		else
		{
			m_animation.Play(ANIM_HIT_NAME);			
		}
	}
}

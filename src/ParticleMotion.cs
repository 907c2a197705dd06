/*
 * Moves an object in 2D from an initial direction and speed. It applies acceleration with drag
 * that caps speed near m_speedMax. FixedUpdate can optionally bounce the object off colliders
 * found by raycasting. Update drops pooled trail objects by distance and by timer, and despawns
 * the object when it is far from the camera. While the avoid radius is positive it is registered
 * with SystemBot from spawn until disable or destroy.
 */
using UnityEngine;

public class ParticleMotion : MonoBehaviour
{
    [SerializeField]
    private MinMaxRange m_speed = new MinMaxRange(150.0f);
    [SerializeField]
    private float m_accelleration = 0.0f;
    [SerializeField]
    private MinMaxRange m_speedMax = new MinMaxRange(0.0f);
    [SerializeField]
    private float m_speedSnapToZero = 0.0f;
    [SerializeField]
    private MinMaxRange m_trailDropDistance = new MinMaxRange(50.0f);
    [SerializeField]
    private MinMaxRange m_trailDropTime = new MinMaxRange(0.0f);
    [SerializeField]
    private GameObject m_trailObject = null;
    [SerializeField]
    private bool m_destroyWhenOffScreen = true;
    [SerializeField]
    private bool m_collide = false;
    [SerializeField]
    private float m_bounce = 0.0f;
    [SerializeField]
    private LayerMask m_layerMask;

    [SerializeField]
    private float m_botAvoidRadius = 0.0f;

    private Vector2 m_velocity;
    private Vector2 m_direction;
    private float m_dropTimer = 0.0f;
    private Vector2 m_lastDropPos;
    private Vector2 m_lastPos;
    private Effect m_effect = null;

    private static readonly float MAX_RANGE_SQR = 400.0f * 400.0f;

    public Vector2 GetVelocity()
    {
        return m_velocity;
    }
    public Vector2 GetDirection()
    {
        return m_direction;
    }
    public float GetBotAvoidRadius()
    {
        return m_botAvoidRadius;
    }

    void Start()
    {
        m_effect = GetComponent<Effect>();

        OnSpawn();
    }

    void OnSpawn()
    {
        if (m_effect)
        {
            // With an Effect present, direction comes from its original rotation. Otherwise it
            // comes from the transform, flipped to the left when x scale is not positive.
            m_direction = m_effect.GetOriginalRotation() * Vector3.right;
        }
        else
        {
            m_direction = transform.rotation * (transform.localScale.x > 0.0f ? Vector3.right : Vector3.left);
        }

        m_velocity = m_direction * m_speed;

        if (m_trailObject != null)
        {
            m_lastDropPos = transform.position;
            m_dropTimer = m_trailDropTime.GetRandom();
        }

        m_lastPos = transform.position;

        if (m_botAvoidRadius > float.Epsilon)
        {
            SystemBot.AddAvoidableProjectile(this);
        }
    }

    void OnEnable()
    {
        m_lastPos = transform.position;
        m_lastDropPos = m_lastPos;
    }

    void OnDisable()
    {
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }
        if (m_botAvoidRadius > float.Epsilon)
        {
            SystemBot.RemoveAvoidableProjectile(this);
        }
    }

    void OnDestroy()
    {
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }
        if (m_botAvoidRadius > float.Epsilon)
        {
            SystemBot.RemoveAvoidableProjectile(this);
        }
    }

    void Update()
    {
        float friction = 0.0f;
        float maxSpeed = (float)m_speedMax;

        m_velocity += m_direction * m_accelleration * Time.deltaTime;
        // Drag of acceleration/maxSpeed balances acceleration exactly at maxSpeed. With accel 300
        // and max 150, friction is 2, and at speed 150 the drag is 300. A zero acceleration or
        // zero max turns drag off.
        friction = (m_accelleration == 0.0f || maxSpeed == 0.0f) ? 0.0f : m_accelleration / maxSpeed;
        m_velocity += (-m_velocity * friction) * Time.deltaTime;

        if (m_speedSnapToZero > 0.0f)
        {
            // Compared squared to avoid a square root; below the threshold the object stops dead.
            if (m_velocity.sqrMagnitude < m_speedSnapToZero * m_speedSnapToZero)
            {
                m_velocity.Set(0.0f, 0.0f);
            }
        }

        transform.position += (Vector3)(m_velocity * Time.deltaTime);

        if (m_trailObject != null)
        {
            if (m_trailDropDistance.m_min > 0)
            {
                // A jump of more than 100 units (100 squared is 10000) resets the drop point, so
                // no long line of trail objects fills the gap.
                if (((Vector2)transform.position - m_lastDropPos).sqrMagnitude > 10000.0f)
                {
                    m_lastDropPos = transform.position;
                }

                bool dropped = false;
                // Both factors are truncated to int, so a spacing of 50.7 tests against 2500.
                float dist = (int)m_trailDropDistance * (int)m_trailDropDistance;
                // Drops repeat along the path at each spacing step. With spacing 50 and 120 units
                // moved, drops land at 50 and 100, and 20 units carry over.
                while ((((Vector2)transform.position - m_lastDropPos).sqrMagnitude > dist))
                {
                    m_lastDropPos += ((Vector2)transform.position - m_lastDropPos).normalized * m_trailDropDistance;
                    Drop(m_lastDropPos);
                    dropped = true;
                }

                if (dropped)
                {
                    // A new spacing is rolled only after at least one drop this frame.
                    m_trailDropDistance.Randomise();
                }
            }
            // With a zero drop time the timer never goes positive, so only distance drops happen.
            if (m_dropTimer > 0.0f)
            {
                m_dropTimer -= Time.deltaTime;
                if (m_dropTimer <= 0.0f)
                {
                    Drop(transform.position);
                }
            }
        }

        if (m_destroyWhenOffScreen)
        {
            // Despawns at more than 400 units from the camera, measured in 3D including z.
            if ((SystemLevel.GetCamera().gameObject.transform.position - transform.position).sqrMagnitude > MAX_RANGE_SQR)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
            }
        }
    }

    void FixedUpdate()
    {
        if (m_collide)
        {
            // Casts from last frame's position to the current one, so a fast object cannot skip
            // through thin colliders.
            if (m_velocity.sqrMagnitude > 1.0f)
            {
                Vector2 movedir = (Vector2)transform.position - m_lastPos;
                float mag = Utils.NormalizeMag(ref movedir);

                RaycastHit[] hits = Physics.RaycastAll(m_lastPos, movedir, mag, m_layerMask.value);

                int closest = -1;
                for (int i = 0; i < hits.Length; ++i)
                {
                    // Hits at zero distance are skipped, and the nearest remaining hit is kept.
                    if (hits[i].distance > 0.0f)
                    {
                        if (closest < 0 || hits[i].distance < hits[closest].distance)
                        {
                            closest = i;
                        }
                    }
                }
                if (closest >= 0)
                {
                    Vector3 newPos = m_lastPos + movedir * hits[closest].distance;
                    newPos.z = transform.position.z;
                    transform.position = newPos;
                    // Removes (1+bounce) times the velocity's component along the normal. With
                    // v=(10,-5), n=(0,1) and bounce 1, v becomes (10,5); bounce 0 leaves (10,0), a
                    // slide.
                    m_velocity -= (Vector2)hits[closest].normal * (Vector2.Dot(m_velocity, hits[closest].normal) * (1.0f + m_bounce));
                    m_direction = m_velocity.normalized;
                    if (m_effect)
                    {
                        m_effect.OnDirectionChange(m_direction);
                    }
                }
            }
            // Updated every physics step, hit or not, so the next cast starts where this step left
            // off.
            m_lastPos = transform.position;
        }
    }

    void Drop(Vector2 pos)
    {
        // The clone takes this object's rotation and scale. Listeners get MSG_ONOBJECTSPAWN before
        // SpawnFinalize, so they can set it up first.
        GameObject clone = ExtentionsMethodsPool.SpawnBegin(m_trailObject, pos, transform.rotation);
        clone.transform.localScale = transform.localScale;

        // Custom properties
        SendMessage(Constants.MSG_ONOBJECTSPAWN, clone, SendMessageOptions.DontRequireReceiver);

        ExtentionsMethodsPool.SpawnFinalize(clone);

        // Both distance and timer trails restart from this drop.
        m_lastDropPos = pos;
        m_dropTimer = m_trailDropTime.GetRandom();
    }

    void AnimDrop()
    {
        Drop(transform.position);
    }
}

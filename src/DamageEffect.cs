/*
 * Turns physics contacts into damage for a hitbox object. Collision and trigger callbacks feed
 * OnColliding, which, while damage is on, queues one TempCollidees entry per matching ContactData.
 * The next FixedUpdate first looks for a DamageNullifier that blocks the effect. It then damages
 * each queued target through its Health, spawns hit objects, may despawn this object, and clears
 * the queue. A DamageSource arriving through MsgSetSpawner attributes the damage and switches
 * damage on. Update keeps the object pinned to its parent using the offset captured at Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageEffect : MonoBehaviour 
{
    /// <summary>
    /// One queued hit: the collider, its raw contacts and chosen contact point (null and zero for
    /// trigger hits), the ContactData that matched, and the collider's root object.
    /// </summary>
    private class TempCollidees
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public Vector2 contactPoint;
        public ContactData data;
        public GameObject rootObject;
    }

    /// <summary>
    /// When set, FixedUpdate stops processing further queued entries once one target has been hit
    /// in that pass.
    /// </summary>
    [HideInInspector]
    public bool m_destroyOnHit;
    [HideInInspector]
    public GameObject m_spawnOnHit;
	[SerializeField]
	private bool m_collisionOnAtStart = true;
	[SerializeField]
	private float m_damage = 1.0f;
    [SerializeField]
    private float m_damageRate = 0f;
    [SerializeField]
    private Status m_status = null;
    [SerializeField]
    private float m_stunTime = 0f;
    /// <summary>
    /// Copied by Recycle into m_statusChanceFinal, which is compared against Random.value on each
    /// hit: 1 applies the status on every hit, while 0.25 applies it on roughly a quarter of hits.
    /// </summary>
    [SerializeField]
    private float m_statusChance = 1f;
    [SerializeField]
    private float m_knockbackMultiplier = 1f;
    /// <summary>
    /// When false, DamageNullifier colliders never block this effect and are simply dropped from
    /// the queue.
    /// </summary>
    [SerializeField]
    private bool m_nullifyable = true;

    /// <summary>
    /// Each entry is tested separately in OnColliding, so one collider can be queued once per
    /// matching entry.
    /// </summary>
    public List<ContactData> m_contactData = new List<ContactData>(1);

    private bool m_collidedThisUpdate = false;
    private bool m_damageOn = false;
    /// <summary>
    /// Holds the local position divided by the lossy scale at spawn; m_localScaleInitial holds that
    /// lossy scale, not the local scale.
    /// </summary>
    private Vector3 m_localPositionInitial;
    private Quaternion m_localRotationInitial;
    private Vector3 m_localScaleInitial;
    private DamageSource m_source;
    /// <summary>
    /// Colliders already processed, each added with m_damageRate; OnColliding ignores any collider
    /// it contains. The list is updated once per FixedUpdate and cleared by AnimDamageOff and
    /// Recycle.
    /// </summary>
    private TimedList<Collider> m_colliderList = new TimedList<Collider>();
    private List<TempCollidees> m_collidees = new List<TempCollidees>();
    private Vector2 m_nullifiedPosition;
    private bool m_nullified = false;
    private List<GameObject> m_collideCallbacks = new List<GameObject>();

    private Status m_statusFinal;
    private float m_statusChanceFinal = 1f;

    public bool GetRepeating()
    {
        return m_damageRate > 0f;
    }

	public void AnimDamageOn()
	{
		m_damageOn = true;
	}

	public void AnimDamageOff()
	{
		m_damageOn = false;
        m_colliderList.Clear();
	}

	public DamageSource GetSource()
	{
		return m_source;
	}

	void Awake()
	{
        Recycle(gameObject);
	}

    void Start()
    {
        OnSpawn();
    }

    void Recycle(GameObject prefab)
    {
        m_collidedThisUpdate = false;
        m_damageOn = false;
        m_source = null;
        m_colliderList.Clear();
        m_nullifiedPosition = Vector2.zero;
        m_nullified = false;
        m_collidees.Clear();
        m_collideCallbacks.Clear();
        m_statusFinal = m_status;
        m_statusChanceFinal = m_statusChance;
    }

    void OnSpawn()
    {
        m_localPositionInitial = transform.localPosition;
        m_localRotationInitial = transform.localRotation;
        m_localScaleInitial = transform.lossyScale;
        // Example: localPosition (4, 2, 0) with lossy scale (2, 2, 1) stores (2, 1, 0); if the
        // lossy scale later becomes (-2, 2, 1), Update places the object at offset (-4, 2, 0) from
        // its parent.
        m_localPositionInitial.Scale(new Vector3(1f / m_localScaleInitial.x, 1f / m_localScaleInitial.y, 1f / m_localScaleInitial.z));
    }

    void Update()
    {
        // The offset is scaled by the current lossy scale but not rotated by the parent, while the
        // rotation does follow the parent.
        if (transform.parent)
        {
            var localPositionScaled = m_localPositionInitial;
            localPositionScaled.Scale(transform.lossyScale);

            transform.position = transform.parent.position + localPositionScaled;
            transform.rotation = transform.parent.rotation * m_localRotationInitial;
        }
    }

    void Nullify(Collider collider, Vector2 contactPoint)
    {
        if (m_nullifyable)
        {
            // The push needs an attached source whose owner has PlayerMovement. Because eBackwards
            // points opposite the effect's facing, the owner is pushed back from the blocked hit.
            if (m_source != null && m_source.m_attached && m_source.m_sourceOwner != null)
            {
                var player = m_source.m_sourceOwner.GetComponent<PlayerMovement>();
                if (player)
                    player.Push(CalcContactDirection(collider, contactPoint, ContactData.eSpawnDirection.eBackwards) * 140f, 0.3f);
            }

            m_nullifiedPosition = collider.transform.position;
            m_nullified = true;
        }
    }

    /// <summary>
    /// Friendly here means the hero is on neither side. It is true without a source, or when
    /// neither the source's owning player nor the target's root is the hero's GameObject; an
    /// enemy's attack touching another enemy is friendly, while touching the hero is not.
    /// </summary>
    bool IsFriendly(TempCollidees col)
    {
        return m_source == null ||
                ((m_source.m_sourceOwnerPlayer != SystemPlayers.GetHeroPlayerData().GameObject) &&
                (col.rootObject != SystemPlayers.GetHeroPlayerData().GameObject));
    }

    bool IsFriendly(DamageSource source)
    {
        return m_source == null || source == null ||
                ((m_source.m_sourceOwnerPlayer != SystemPlayers.GetHeroPlayerData().GameObject) &&
                (source.m_sourceOwnerPlayer != SystemPlayers.GetHeroPlayerData().GameObject));
    }

    void FixedUpdate()
    {
        m_collidedThisUpdate = false;

        for (int i = m_collideCallbacks.Count - 1; i >= 0; i--)
        {
            if (m_collideCallbacks[i] == null)
                m_collideCallbacks.RemoveAt(i);
        }

        DamageNullifier nullifier = null;
        TempCollidees nullifiedBy = null;
        // Scans from the newest entry down. The first entry whose collider carries an accepting
        // DamageNullifier marks the effect nullified and ends the scan. A nullifier that does not
        // block has its entry removed, so it is not damaged below, while entries without a
        // nullifier stay queued.
        for (int i = m_collidees.Count - 1; i >= 0; i--)
        {
            var col = m_collidees[i];
            if (col == null)
                break;

            if (m_collidedThisUpdate && m_destroyOnHit)
                break;

            if (col.collider == null)
                break;
            
            nullifier = col.collider.transform.GetComponent<DamageNullifier>();
            if (nullifier != null)
            {
                if (m_nullifyable && nullifier.CanNullify(this))
                {
                    if (col.data.m_hitFriendly || !IsFriendly(nullifier.GetSource()))
                    {
                        nullifiedBy = col;
                        m_nullifiedPosition = col.collider.transform.position;
                        m_nullified = true;
                        break;
                    }
                }

                m_collidees.RemoveAt(i);
            }
        }
        
        bool childDead = false;
        for (int i = 0; i < m_collidees.Count; i++)
        {
            var col = m_collidees[i];
            if (col == null)
                break;

            if (col.collider == null)
                break;

            if (m_collidedThisUpdate && m_destroyOnHit)
                break;

            if (m_nullified)
            {
                // When nullified, a target is hit only if it lies on this effect's side of the
                // blocker. Example: with the effect at (0, 0) and the blocker at (10, 0), a target
                // at (5, 0) gives dot((5, 0), (5, 0)) = 25 and is hit, while one at (15, 0) gives
                // -75 and is skipped. The blocker's own collider gives 0 and is also skipped.
                if (Vector2.Dot(m_nullifiedPosition - (Vector2)col.collider.transform.position, (Vector2)col.collider.transform.position - (Vector2)transform.position) <= 0f)
                    continue;
            }

            if (Application.isEditor)
            {
                Debug.DrawLine(col.contactPoint + Vector2.right * 2, col.contactPoint - Vector2.right * 2, Color.blue, 1f);
                Debug.DrawLine(col.contactPoint + Vector2.up * 2, col.contactPoint - Vector2.up * 2, Color.blue, 1f);
            }

            // Added before the corpse and friendly filters, so filtered colliders are also ignored
            // by OnColliding while they stay listed.
            m_colliderList.Add(col.collider, m_damageRate);
           
            // Looks for Health on the collider's root, then on its own object, then up its
            // parents.
            Health health = col.collider.transform.root.GetComponent<Health>();
            if (health == null)
                health = col.collider.transform.GetComponent<Health>();
            if (health == null)
                health = ExtentionMethods.GetComponentInParents<Health>(col.collider.gameObject);

            if (!col.data.m_hitCorpses && health != null && !health.IsAlive())
                continue;

            if (!col.data.m_hitFriendly && health != null && !health.GetAllowAnyDamageSource() && IsFriendly(col))
                continue;

            // Set for every entry that passes the filters, with or without Health; it drives the
            // m_destroyOnHit break and suppresses the nullifier reaction below.
            m_collidedThisUpdate = true;

            // Targets without Health count as damaged, so their spawn and despawn still run; when
            // Health is present, its Damage result decides.
            var damaged = true;

            if (health)
            {
                var dir = CalcContactDirection(col.collider, col.contactPoint, col.data.m_knockbackDirection);
                // The knockback is negated: an unmirrored effect facing +x with eBackwards gets
                // (-1, 0) from CalcContactDirection, so the victim receives (1, 0). The status is
                // rolled for each hit separately.
                var damageInfo = new DamageInfo(m_damage, m_knockbackMultiplier, m_stunTime, -dir, m_source)
                {
                    m_animOnContact = col.data.m_animOnContact,
                    m_animOnContactVictim = col.data.m_animOnContactVictim,
                    m_victim = health.gameObject,
                    m_status = (m_statusChanceFinal >= UnityEngine.Random.value) ? m_statusFinal : null
                };

                damaged &= health.Damage(damageInfo);
            }

            if (damaged)
            {
                // childDead blocks further spawns once this object has been despawned in this
                // pass, but later entries can still deal damage.
                if (col.data.m_spawnOnHit != null && !childDead)
                {
                    var dir = CalcContactDirection(col.collider, col.contactPoint, col.data.m_spawnDirection);
                    var pos = transform.root.position;

                    // Collision hits spawn at the collider's x and the contact's y, or fully at
                    // the contact when m_spawnAtMiddle is off. For example, a collider at (10, 5)
                    // with contact (8, 3) gives (10, 3) or (8, 3). Trigger hits spawn at this
                    // object's root.
                    if (col.contacts != null)
                    {
                        pos = col.collider.transform.position;
                        if (!col.data.m_spawnAtMiddle)
                            pos.x = col.contactPoint.x;

                        pos.y = col.contactPoint.y;
                    }

                    GameObject spawn = ExtentionsMethodsPool.SpawnBegin(col.data.m_spawnOnHit, (Vector2)pos, dir.GetDirectionRotation());
                    // The source is sent between SpawnBegin and SpawnFinalize, so the spawned
                    // object already has it when it is finalized.
                    spawn.SendMessage(Constants.MSG_SETSPAWNER, m_source, SendMessageOptions.DontRequireReceiver);
                    ExtentionsMethodsPool.SpawnFinalize(spawn);
                }

                if (col.data.m_destroyOnHit)
                {
                    ExtentionsMethodsPool.Despawn(gameObject);
                    childDead = true;
                }

            }
        }

        m_collidees.Clear();
        m_colliderList.Update();

        // nullifier and nullifiedBy still hold the blocker found when the scan stopped. The
        // blocker reacts and the owner is pushed only if nothing was hit this pass. Damage is
        // switched off either way, and the object despawns only when its source exists and is not
        // attached.
        if (m_nullified)
        {
            if (!m_collidedThisUpdate)
            {
                nullifier.Nullify(this, -CalcContactDirection(nullifiedBy.collider, nullifiedBy.contactPoint, nullifiedBy.data.m_knockbackDirection), m_knockbackMultiplier);
                Nullify(nullifiedBy.collider, nullifiedBy.contactPoint);
            }
            m_damageOn = false;

            if (m_source != null && !m_source.m_attached)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
            }
            
            m_nullified = false;
        }
    }

    void OnColliding(Collider collider, ContactPoint[] contacts)
    {
        if (!m_damageOn)
            return;

        var ourPlayer = false;
        if (m_source != null)
        {
            if (m_source.m_sourceOwner != null)
                ourPlayer |= collider.transform.IsChildOf(m_source.m_sourceOwner.transform);

            if (m_source.m_sourceOwnerPlayer != null)
                ourPlayer |= collider.transform.IsChildOf(m_source.m_sourceOwnerPlayer.transform);
        }

        GameObject rootObject = collider.transform.root.gameObject;
        // Registered roots get the stay message before the m_colliderList check, so they hear
        // about every contact, even from colliders already listed.
        if (!ourPlayer && m_collideCallbacks.Exists(x => x == rootObject))
            rootObject.SendMessageUpwards(Constants.MSG_ONDAMAGESTAY, gameObject);

        if (m_colliderList.Contains(collider))
            return;

        if (!ourPlayer)
        {
            foreach (var data in m_contactData)
            {
                bool collided = false;
                // Among contacts whose other collider is in the layer mask, this picks the one
                // with the smallest projection on the effect's right axis. Example: with the
                // effect at the origin facing +x, contacts at x = 3 and x = 5 give 3 and 5, so x =
                // 3 wins; ties go to the later contact.
                float closestContactPointProduct = 1000000f;
                Vector2 closestContactPoint = Vector2.zero;
                if (contacts != null)
                {
                    int closestContactPointIndex = 0;
                    for (int i = 0; i < contacts.Length; i++)
                    {
                        ContactPoint contact = contacts[i];

                        if (contact.otherCollider.gameObject.IsInLayerMask(data.m_layerMask))
                        {
                            collided = true;

                            float product = Vector2.Dot(transform.rotation * Vector2.right, (Vector2)contact.point - (Vector2)transform.position);
                            if (product <= closestContactPointProduct)
                            {
                                closestContactPointProduct = product;
                                closestContactPointIndex = i;
                            }

                            if (Application.isEditor)
                            {
                                Debug.DrawLine(contacts[i].point + Vector3.right * 2, contacts[i].point - Vector3.right * 2, Color.grey, 1f);
                                Debug.DrawLine(contacts[i].point + Vector3.up * 2, contacts[i].point - Vector3.up * 2, Color.grey, 1f);
                            }
                        }
                    }

                    if (contacts.IsIndexValid(closestContactPointIndex))
                        closestContactPoint = contacts[closestContactPointIndex].point;
                }
                else
                {
                    // Trigger hits have no contacts, so the collider's own layer decides and the
                    // contact point stays zero.
                    collided = collider.gameObject.IsInLayerMask(data.m_layerMask);
                }

                if (collided)
                {
                    // Stay callbacks call this every physics step, so the same collider can be
                    // queued several times before FixedUpdate clears the queue.
                    m_collidees.Add(new TempCollidees { collider = collider, contacts = contacts, contactPoint = closestContactPoint, data = data, rootObject = rootObject });
                }
            }
        }
    }

    void OnCollisionEnter(Collision collisionInfo)
    {
        OnColliding(collisionInfo.collider, collisionInfo.contacts);
    }

    void OnCollisionStay(Collision collisionInfo)
    {
        OnColliding(collisionInfo.collider, collisionInfo.contacts);
    }

    void OnTriggerEnter(Collider other)
    {
        OnColliding(other, null);
    }

    void OnTriggerStay(Collider other)
    {
        OnColliding(other, null);
    }
    
    /// <summary>
    /// Returns the direction used for knockback, spawn rotation and the owner push. It starts from
    /// the effect's right axis, negated when localScale.x is negative, and each case then reshapes
    /// it. Normalize turns a near-zero vector into zero.
    /// </summary>
    Vector2 CalcContactDirection(Collider collider, Vector2 contactPoint, ContactData.eSpawnDirection directionType)
    {
        Vector2 dir = transform.rotation * (Vector3)Vector2.right;
        if (transform.localScale.x < 0f)
        {
            dir.x = -dir.x;
            dir.y = -dir.y;
        }

        switch (directionType)
        {
            // Unhandled values point opposite the facing.
            default:
            case ContactData.eSpawnDirection.eBackwards:
                dir = -dir;
                break;

            case ContactData.eSpawnDirection.eForwards:
                break;

            case ContactData.eSpawnDirection.eReceiverToContact:
                {
                    // Points from the receiver's position toward the contact point.
                    dir = contactPoint - (Vector2)collider.transform.position;
                    dir.Normalize();
                }
                break;

            case ContactData.eSpawnDirection.eContactToAttacker:
                {
                    // Needs m_source with a non-null m_sourceOwner. It aims from the contact point
                    // to the attacker, offset by the attacker's sprite bounding-rect center when
                    // it has one.
                    var sprite = m_source.m_sourceOwner.GetComponent<exSprite>();
                    Vector2 attackerPosition = m_source.m_sourceOwner.transform.position;

                    if (sprite)
                        attackerPosition += sprite.boundingRect.center;

                    if (Application.isEditor)
                    {
                        Debug.DrawLine(attackerPosition + Vector2.right * 2, attackerPosition - Vector2.right * 2, Color.red, 1f);
                        Debug.DrawLine(attackerPosition + Vector2.up * 2, attackerPosition - Vector2.up * 2, Color.red, 1f);
                    }

                    dir = attackerPosition - contactPoint;
                    dir.Normalize();
                }
                break;

            case ContactData.eSpawnDirection.eEffectToReceiver:
                {
                    // Points from the receiver's root toward this effect.
                    dir = transform.position - collider.transform.root.position;

                    if (Application.isEditor)
                    {
                        Debug.DrawLine(transform.position, collider.transform.root.position, Color.blue, 5f);
                    }

                    dir.Normalize();
                }
                break;

            case ContactData.eSpawnDirection.eReceiverToEffect:
                {
                    // The reverse: points from this effect toward the receiver's root.
                    dir = -(transform.position - collider.transform.root.position);

                    if (Application.isEditor)
                    {
                        Debug.DrawLine(transform.position, collider.transform.root.position, Color.blue, 5f);
                    }

                    dir.Normalize();
                }
                break;

            case ContactData.eSpawnDirection.eEffectToReceiverCenter:
                {
                    // Points from the receiver's sprite center toward this effect's sprite center,
                    // offsetting each position by its bounding-rect center when an exSprite is
                    // present.
                    var spritePositionUs = (Vector3)transform.position;
                    var sprite = GetComponent<exSprite>();
                    if (sprite)
                        spritePositionUs += (Vector3)sprite.boundingRect.center;

                    var spritePositionThem = (Vector3)collider.gameObject.transform.position;
                    var spriteThem = collider.gameObject.GetComponent<exSprite>();
                    if (spriteThem)
                        spritePositionThem += (Vector3)spriteThem.boundingRect.center;

                    dir = spritePositionUs - spritePositionThem;
                    dir.Normalize();

                    if (Application.isEditor)
                    {
                        Debug.DrawLine(spritePositionUs, spritePositionThem, Color.blue, 5f);
                    }
                }
                break;

            case ContactData.eSpawnDirection.eAttackerToReciever:
                {
                    // Computes the same vector as eEffectToReceiverCenter, with a shorter-lived
                    // debug line.
                    var spritePositionUs = (Vector3)transform.position;
                    var sprite = GetComponent<exSprite>();
                    if (sprite)
                        spritePositionUs += (Vector3)sprite.boundingRect.center;

                    var spritePositionThem = (Vector3)collider.gameObject.transform.position;
                    var spriteThem = collider.gameObject.GetComponent<exSprite>();
                    if (spriteThem)
                        spritePositionThem += (Vector3)spriteThem.boundingRect.center;

                    dir = spritePositionUs - spritePositionThem;
                    dir.Normalize();

                    if (Application.isEditor)
                    {
                        Debug.DrawLine(spritePositionUs, spritePositionThem, Color.blue, 1f);
                    }
                }
                break;
        }

        return dir;
    }

    public void MsgSetSpawner(DamageSource source)
    {
        if (source == null)
            return;

        m_source = source;
        // Writes this object into the shared source, so MsgOnObjectSpawn forwards it to later
        // spawns.
        m_source.m_source = gameObject;
        m_damageOn = m_collisionOnAtStart;
    }

    void MsgOnObjectSpawn(GameObject obj)
    {
        if (m_source != null)
        {
            // Spawned objects get a new DamageSource copied from this one. Without a source they
            // get one with nulls and -1 ids, so a receiving MsgSetSpawner still sees a non-null
            // source.
            obj.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(
                m_source.m_source,
                m_source.m_sourceOwner,
                m_source.m_sourcePlayer,
                m_source.m_sourceAttack,
                m_source.m_sourceAttackUId,
                m_source.m_damageMod,
                false), SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            obj.SendMessage(Constants.MSG_SETSPAWNER, new DamageSource(
                null,
                null,
                null,
                -1,
                -1,
                null,
                false), SendMessageOptions.DontRequireReceiver);
        }
    }

    void MsgSetCrit(Status status)
    {
        // Forces this status on every later hit and tints the sprite until Recycle runs; needs a
        // non-null status and an exSprite on this object.
        m_statusFinal = status;
        m_statusChanceFinal = 1f;
        GetComponent<exSprite>().color = status.m_damageEffectTintColor;
    }

    void MsgRegisterStayCallback(GameObject obj)
    {
        if (!m_collideCallbacks.Exists(x => x == obj))
            m_collideCallbacks.Add(obj);
    }
}

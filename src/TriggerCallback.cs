/*
 * Forwards physics enter events from this collider object. Each collision or trigger entry is
 * first sent by SendMessage to the parent's CollisionCallback or TriggerCallback method, if one
 * exists, and then passed to the delegate registered through the matching setter.
 */
using UnityEngine;

public class TriggerCallback : MonoBehaviour
{

    public delegate void DelegateOnCollision(Collision collision);
    public delegate void DelegateOnTrigger(Collider other);

    private DelegateOnCollision m_delegateOnCollisionEnter;
    private DelegateOnTrigger m_delegateOnTriggerEnter;

    /// <summary>
    /// Replaces any earlier delegate; passing null turns the callback off.
    /// </summary>
    public void SetDelegateOnCollisionEnter(DelegateOnCollision delegateOnCollisionEnter)
    {
        m_delegateOnCollisionEnter = delegateOnCollisionEnter;
    }

    public void SetDelegateOnTriggerEnter(DelegateOnTrigger delegateOnTriggerEnter)
    {
        m_delegateOnTriggerEnter = delegateOnTriggerEnter;
    }

    void OnCollisionEnter(Collision collision)
    {
        if (transform.parent != null)
        {
            // DontRequireReceiver lets parents without a handler ignore the message.
            transform.parent.SendMessage("CollisionCallback", collision, SendMessageOptions.DontRequireReceiver);
        }

        if (m_delegateOnCollisionEnter != null)
        {
            m_delegateOnCollisionEnter(collision);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (transform.parent != null)
        {
            transform.parent.SendMessage("TriggerCallback", other, SendMessageOptions.DontRequireReceiver);
        }

        if (m_delegateOnTriggerEnter != null)
        {
            m_delegateOnTriggerEnter(other);
        }
    }
}

/*
 * Keeps this object at a fixed world offset from its parent's position while following the
 * parent's rotation, ignoring the parent's scale.
 */
using UnityEngine;

public class HitZone : MonoBehaviour
{
    private Vector3 m_originalPosition;
    private Quaternion m_originalRotation;

    void Start()
    {
        OnSpawn();
    }

    void OnSpawn()
    {
        // The world-space offset from the parent is captured once, on Start.
        m_originalPosition = transform.parent ? transform.position - transform.parent.position : transform.localPosition;
        m_originalRotation = transform.localRotation;
    }

    void Update()
    {
        if (transform.parent)
        {
            transform.position = transform.parent.position + m_originalPosition;
            transform.rotation = transform.parent.rotation * m_originalRotation;
        }
    }
}

/*
 * Plays the listed AnimationClips on a generated child object and applies that child's animated
 * local offset, z rotation and scale to this object's own transform each frame, on top of a base
 * pose. Start picks a base rotation, optionally mirrors it, builds the child and records the base
 * pose. Update then folds any outside change to the transform into that base before applying the
 * child's offsets, so other scripts can still move the object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AnimMotion : MonoBehaviour
{
    private static readonly String STR_OBJ = "Animd";

    [SerializeField]
    private Boolean m_playAutomatically;

    [SerializeField]
    private List<AnimationClip> m_animations;

    [SerializeField]
    private Boolean m_canFlip = true;

    private GameObject m_animObject;
    private Animation m_animComponent;

    private Vector3 m_originalPosition;
    private Vector3 m_cachedPosition;

    private float m_originalAngle;
    private float m_cachedAngle;
    private Quaternion m_originalRotation = Quaternion.identity;

    private Vector3 m_originalScale;
    private Vector3 m_cachedScale;
    private Boolean m_flip;

    void Start()
    {
        Effect effect = this.GetComponent<Effect>();
        if (effect)
        {
            m_originalRotation = effect.GetOriginalRotation();
        }
        else
        {
            // Without an Effect, the facing direction is right, or left when x scale is negative,
            // turned by the current rotation.
            m_originalRotation = Utils.GetDirectionRotation((Vector2)(transform.rotation * (transform.localScale.x > 0 ? Vector3.right : Vector3.left)));
        }

        if (m_canFlip)
        {
            // Angles strictly between 90 and 270 degrees face left: they set m_flip and add 180
            // degrees, e.g. z 200 becomes 380, the same as 20. Update then mirrors the child's x
            // offset.
            if (m_originalRotation.eulerAngles.z > 90f)
            {
                if (m_originalRotation.eulerAngles.z < 270f)
                {
                    m_flip = true;
                    m_originalRotation = Quaternion.Euler(m_originalRotation.eulerAngles.x, m_originalRotation.eulerAngles.y, 180f + m_originalRotation.eulerAngles.z);
                }
            }
        }
        
        // The child starts at an identity local pose, so until a clip moves it Update adds no
        // offset and the object keeps its pose.
        m_animObject = new GameObject(STR_OBJ, typeof(Animation));
        m_animObject.transform.parent = transform;
        m_animObject.transform.localPosition = Vector3.zero;
        m_animObject.transform.localRotation = Quaternion.identity;
        m_animObject.transform.localScale = Vector3.one;
        m_animComponent = m_animObject.GetComponent<Animation>();
        foreach (AnimationClip animation in m_animations)
        {
            m_animComponent.AddClip(animation, animation.name);
        }

        if (m_playAutomatically && m_animations.Count > 0)
            m_animComponent.Play(m_animations[0].name);

        m_originalPosition = transform.position;
        m_originalAngle = transform.eulerAngles.z;
        m_originalScale = new Vector3(transform.localScale.x - 1f, transform.localScale.y - 1f, 0f);

        m_cachedPosition = m_originalPosition;
        m_cachedAngle = m_originalAngle;
        m_cachedScale = transform.localScale;
    }

    void Update()
    {
        if(m_animObject == null)
            return;

        // The difference from the cached value is a move made by other code since the last Update;
        // adding it to the base keeps that move instead of overwriting it.
        m_originalPosition += transform.position - m_cachedPosition;
        Vector2 localPos = m_animObject.transform.localPosition;
        if (m_flip)
            localPos.x = -localPos.x;

        transform.position = m_originalPosition + (Vector3)(m_originalRotation * localPos);

        m_originalAngle += transform.eulerAngles.z - m_cachedAngle;
        transform.eulerAngles = new Vector3(0f, 0f, m_originalAngle + m_animObject.transform.localEulerAngles.z);

        m_originalScale += transform.localScale - m_cachedScale;
        // The child's local scale of one at rest is added here to a base that starts one below the original x/y scale.
        transform.localScale = m_originalScale + new Vector3(m_animObject.transform.localScale.x, m_animObject.transform.localScale.y, transform.localScale.z);

        // Caching the values just written means the next frame's difference holds only outside
        // changes.
        m_cachedPosition = transform.position;
        m_cachedAngle = transform.eulerAngles.z;
        m_cachedScale = transform.localScale;
    }
}

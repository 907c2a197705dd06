/*
 * Holds inspector data for a buyable item: its cost, idle and active animation clips, display name
 * and description.
 */
using UnityEngine;

public class Purchasable : MonoBehaviour
{
    [SerializeField] public float m_cost;
    [SerializeField] public exSpriteAnimClip m_animIdle;
    [SerializeField] public exSpriteAnimClip m_animActive;
    [SerializeField] public string m_displayName = string.Empty;
    [SerializeField] public string m_description = string.Empty;
}

/*
 * Each LateUpdate, passes the position's x and y through Utils.Snap with m_snapToValue, keeping z;
 * values near zero skip it.
 */
using UnityEngine;

public class Snapper : MonoBehaviour
{
    [SerializeField] private float m_snapToValue = 1f;

    private void LateUpdate()
    {
        if ( m_snapToValue > float.Epsilon )
        {
            transform.position = ExtentionMethods.WithZ( Utils.Snap( (Vector2)transform.position, m_snapToValue ), transform.position.z );
        }
    }
}

/*
 * Holds the indicator prefabs that PropTrap spawns, plus the direction indicator's distance along
 * the aim and its fixed z depth.
 */
using UnityEngine;


//-----------------------------------------------------------------------
// PropTrapData - Indicator settings shared by traps.
//-----------------------------------------------------------------------
public class PropTrapData : MonoBehaviour
{
    public GameObject m_actionableIndicator = null;
    public GameObject m_directionIndicator = null;
    public float m_directionIndicatorOffset = 10.0f;
    public float m_directionIndicatorDepth = -10.0f;
}

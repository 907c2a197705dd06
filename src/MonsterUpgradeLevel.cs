/*
 * Serializable data for one upgrade: stat kind, its value, and a Player to evolve into.
 */
using System;
using UnityEngine;

[Serializable]
public class MonsterUpgradeLevel
{
    public enum eType
    {
        None,
        Health,
        Damage,
        Speed,
    
    };

    public eType m_upgradeType;
    public Player m_evolveTo;
    public float m_upgradeValue = 1.0f;
}

/*
 * Serializable description of one special attack that a weapon may be given.
 */
using UnityEngine;
using System;

[System.Serializable]
public class SpecialAttackData
{
    public string   m_name;
    public float    m_chargeTime;
    public AttackData m_attackData;
	public float  m_cost = 10f;
}

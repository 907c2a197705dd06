/// <summary>
/// How a bot uses an attack: the distances it attacks within and retreats inside.
/// </summary>
[System.Serializable]
public class BotAttackData
{
	public float m_rangeInner;
	public float m_rangeOuter;
	public float m_rangeRetreat;
	public bool m_requireLineOfSight;
	public bool m_retreatWhileAttacking;
}

/*
 * One-use statue that a dead player in the current room can action to return as a monster. Start
 * picks the monster prefab from a spawn group, plays that monster's statue animation, and creates
 * a hidden indicator above the statue. OnPlayerCanAction sets a flag whenever the check passes,
 * and Update shows or hides the indicator from that flag, then clears it. OnAction spawns the
 * monster through SystemLevel and despawns the statue.
 */
using UnityEngine;

public class PropMonsterStatue : Prop
{
	// Properties
	[SerializeField]
	private float m_actionableIndicatorOffset = 2.0f;

	[SerializeField]
	private GameObject m_prefabActionableIndicator;

	[SerializeField]
	private SpawnGroup m_prefabMonsterGroup;

	private GameObject m_actionableIndicator;
    private bool m_actionPossible = false;
    /// <summary>
    /// Picked once in Start from m_prefabMonsterGroup, so the statue's look and the spawned monster
    /// come from the same pick.
    /// </summary>
    private Player m_prefabMonster;
	/// <summary>
	/// Set before the despawn in OnAction, so any later check on this instance refuses a second
	/// use.
	/// </summary>
	private bool m_used = false;

	private static readonly string ANIM_NAME = "statue";

    //------------------------------------------------------------------------
    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
		if( m_used == true )
			return false;
        if( altButton == true )
            return false; // not supported
        // Only a player who is not alive may use the statue.
        if( actioner.IsAlive == true )
            return false; // need dead player!
        if( IsCurrentRoom() == false )
            return false; // must be in our room!
        return true;
    }
    //------------------------------------------------------------------------
    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if( GetCanAction(actioner, altButton) == true )
        {
            m_actionPossible = true;
            return true;
        }
        return false;
    }
    //------------------------------------------------------------------------
    public override bool OnAction(Player actioner, bool altButton)
    {
        if( OnPlayerCanAction(actioner.GetPlayerData(), altButton) == true )
        {
			m_used = true;

			// Insert the monster into the system & into the world
            Singleton<SystemLevel>.Get.SpawnMonster(actioner, m_prefabMonster, transform.position); // ignore return value

            // Destroy the statue!
            gameObject.Despawn();

            return true;
        }
        return false;
    }
    //------------------------------------------------------------------------  
    private void Start()
    {
		m_used = false;

		// Components
		if( m_prefabActionableIndicator != null )
		{
			// Place the actionable indicator
			m_actionableIndicator = m_prefabActionableIndicator.Spawn();
			m_actionableIndicator.transform.parent = transform;
			// With the statue at (3, 4, 5) and an offset of 2, the indicator sits at (3, 6, 0),
			// because the Vector2 cast drops z.
			m_actionableIndicator.transform.position = (Vector3)(Vector2)(transform.position + Vector3.up * m_actionableIndicatorOffset);
			m_actionableIndicator.SetActive(false);
		}

        // Update sprite
        if( m_prefabMonsterGroup ) // don't check if null, spawngroups will complain. just check if no object
        {            
            GameObject prefabMonsterObject = m_prefabMonsterGroup.GetObject();
			if( prefabMonsterObject )
			{
				m_prefabMonster = prefabMonsterObject.GetComponent<Player>();
			}
            exSpriteAnimation anim = GetComponent<exSpriteAnimation>();
            // The statue animation is added only when a monster, a sprite animation and a statue
            // clip all exist; otherwise the sprite keeps its current clip.
            if( m_prefabMonster && anim && m_prefabMonster.GetAnimationStatue() != null )
            {
                // Add anim
                anim.AddAnimation(ANIM_NAME, m_prefabMonster.GetAnimationStatue());
                // Play anim
                anim.Play(ANIM_NAME);
            }
        }
    }
    //------------------------------------------------------------------------
    private void Update()
    {
        // If player action is not possible & currently active
        if( m_actionableIndicator != null && m_actionPossible == true && m_actionableIndicator.activeSelf == false )
        {
            // SetActive runs only when the flag and the indicator's state differ. The flag is
            // cleared afterwards, so the indicator stays on only while OnPlayerCanAction keeps
            // passing before each Update.
            m_actionableIndicator.SetActive(true);
        }
        else if( m_actionableIndicator != null && m_actionPossible == false && m_actionableIndicator.activeSelf == true )
        {
            m_actionableIndicator.SetActive(false);
        }

        // Reset
        m_actionPossible = false;
    }
}

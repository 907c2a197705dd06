/*
 * Sets up the hero figure on a player's results panel: a dynamic clipping window, idle and run
 * animations taken from the player's weapon data, and a colour-ramp shader copied from the player
 * setup. Initialise must run before Run, which only switches the animation.
 */
using UnityEngine;

public class MenuLevelResultsHero : MonoBehaviour
{	
	// Vars
	PlayerData				m_data;
	exSpriteAnimation 		m_anim;
	exClipping				m_clipper;
    bool materialSet;

	///////////////////////////////////////////////////////////////////////////////
	// MonoBehaviour Implementation
	///////////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	public void Initialise(int playerId) 
	{
		m_data = SystemPlayers.GetPlayer(playerId);
		m_anim = GetComponent<exSpriteAnimation>();

		// A 44 by 26 clip window placed at the local position, with y negated.
		m_clipper = gameObject.AddComponent<exClipping>();
		m_clipper.isDyanmic = true;
		m_clipper.width = 44.0f;
		m_clipper.height = 26.0f;
		m_clipper.offset = new Vector2(transform.localPosition.x, -transform.localPosition.y);
		m_clipper.AddPlane(GetComponent<exPlane>());

		if (m_data.GameData.GetWeaponData() != null)
		{
			m_anim.AddAnimation("Idle", m_data.GameData.GetWeaponData().m_weapon.m_animationIdle);
			m_anim.AddAnimation("Run", m_data.GameData.GetWeaponData().m_weapon.m_animationRun);
			m_anim.Play("Idle");
		}

		// materialSet limits the shader and texture swap to the first Initialise, and the tint is
		// reapplied after the material changes.
		if (renderer != null && !materialSet)
		{
            materialSet = true;
			renderer.material.shader = m_data.Setup.m_heroClipMaterial.shader;
			renderer.material.SetTexture(Constants.STR_COLORRAMP, m_data.Setup.m_heroClipMaterial.GetTexture(Constants.STR_COLORRAMP));

			// Tint
			GetComponent<ColorTinter>().ReapplyTint();
		}
    }

	void Start () 
	{
	}

	// Update is called once per frame
	void Update () 
	{	
	}

	///////////////////////////////////////////////////////////////////////////////
	// Methods
	///////////////////////////////////////////////////////////////////////////////
	public void Run()
	{
		m_anim.Play("Run");
	}
	public void AnimSound()
	{
	}
}

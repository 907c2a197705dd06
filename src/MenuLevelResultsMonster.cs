/*
 * Shows a player's chosen monster on the results screen, with a tinted copy clipped to the current
 * size of the Vitae foreground bar. SelectMonster sets the base sprite. CoroutineEvolvedEffect
 * briefly swaps both sprites to a random evolved form under a glitch, and it is started either by
 * an idle countdown in Update or by OnVitaeAdded. m_evolvedEffectOn allows only one effect to run
 * at a time.
 */
using UnityEngine;
using System.Collections;

public class MenuLevelResultsMonster : MonoBehaviour
{	
	// Editor
	[SerializeField] exSprite m_tintedSprite;
	[SerializeField] exSprite m_vitaeForegroundSprite;
	
	// Vars
	int						m_playerId;
	PlayerData				m_data;
	Glitch					m_glitch;
	exSprite				m_sprite;
	exClipping				m_clipper;

	/// <summary>
	/// Index into the player's monster data list; SelectMonster and the effect coroutine both read
	/// sprites through it.
	/// </summary>
	int						m_selectedMonster = 1;

	// Evolve effect
	[SerializeField] MinMaxRange m_evolvedEffectTimeIdle = new MinMaxRange(0.5f, 2.0f);
	[SerializeField] MinMaxRange m_evolvedEffectLengthIdle = new MinMaxRange(0.3f, 0.5f);
	[SerializeField] MinMaxRange m_evolvedEffectLengthVitae = new MinMaxRange(0.1f, 0.2f);
	float					m_evolvedEffectTimer;
	bool					m_evolvedEffectOn;
	///////////////////////////////////////////////////////////////////////////////
	// MonoBehaviour Implementation
	///////////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	public void Initialise(int playerId, bool debug)
	{
		m_playerId = playerId;
		m_data = SystemPlayers.GetPlayer(m_playerId);
		m_sprite = GetComponent<exSprite>();
		m_glitch = GetComponent<Glitch>();

		// With the default range, the first idle effect fires after a random 0.5 to 2 s.
		m_evolvedEffectTimer = m_evolvedEffectTimeIdle.GetRandom();
	}

	public void Start () 
	{
		m_clipper = m_tintedSprite.gameObject.AddComponent<exClipping>();
		m_clipper.isDyanmic = true;
		m_clipper.width = 44.0f;
		m_clipper.height = 26.0f;
		m_clipper.offset = new Vector2(transform.localPosition.x, -transform.localPosition.y);
		m_clipper.AddPlane(m_tintedSprite.GetComponent<exPlane>());

		m_tintedSprite.gameObject.GetComponent<ColorTinter>().ReapplyTint();
    }


	public void SelectMonster(int monsterId)
	{
		m_selectedMonster = monsterId;
		PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];
		exSprite prefabSprite =	(exSprite)monsterData.GetPrefab().GetComponent<exSprite>();

		m_sprite.SetSprite(prefabSprite.atlas, prefabSprite.index, true);
		m_tintedSprite.SetSprite(prefabSprite.atlas, prefabSprite.index, true);
		m_glitch.StartGlitch(0.2f);
	}
	public void OnVitaeAdded()
	{
		if (!m_evolvedEffectOn)
		{
			// Each half of a Vitae effect is half of a random length, so 0.05 to 0.1 s with the
			// defaults.
			StartCoroutine(CoroutineEvolvedEffect(m_evolvedEffectLengthVitae.GetRandom() * 0.5f, m_evolvedEffectLengthVitae.GetRandom() * 0.5f));
		}
	}
	void Update () 
	{	
		// Clipping
		m_clipper.width = m_vitaeForegroundSprite.height * m_vitaeForegroundSprite.scale.y * m_vitaeForegroundSprite.transform.localScale.y;
		m_clipper.height = m_vitaeForegroundSprite.width * m_vitaeForegroundSprite.scale.x * m_vitaeForegroundSprite.transform.localScale.x;
		// The offset is half the clip height upward plus the bar's world position relative to this
		// object.
		m_clipper.offset = Vector2.up *  m_clipper.height * 0.5f + (Vector2)(m_vitaeForegroundSprite.transform.position - transform.position);

		// Keeps the tinted copy on the same sprite as the main sprite every frame.
		m_tintedSprite.SetSprite(m_sprite.atlas, m_sprite.index, false);

		if (!m_evolvedEffectOn)
		{
			// The idle countdown pauses while an effect is running.
			m_evolvedEffectTimer -= Time.deltaTime;
			if (m_evolvedEffectTimer < 0.0f)
			{
				m_evolvedEffectTimer = (float)m_evolvedEffectTimeIdle;
				// Show and hide lengths are separate random draws scaled by 0.75 and 0.25, giving
				// 0.225 to 0.375 s and 0.075 to 0.125 s with the defaults.
				StartCoroutine(CoroutineEvolvedEffect(m_evolvedEffectLengthIdle.GetRandom() * 0.75f, m_evolvedEffectLengthIdle.GetRandom() * 0.25f));
			}
		}
	}
	IEnumerator CoroutineEvolvedEffect(float showLength, float hideLength)
	{
		m_evolvedEffectOn = true;
		m_glitch.StartGlitch(showLength + hideLength);

		PlayerMonsterData monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];

		if (monsterData.GetEvolvedPrefabs().Length > 0)
		{
			// Random.Range with ints excludes the upper bound, so every evolved prefab can be
			// picked and the index stays in range.
			exSprite prefabSprite = (exSprite)monsterData.GetEvolvedPrefabs()[Random.Range(0, monsterData.GetEvolvedPrefabs().Length)].GetComponent<exSprite>();

			m_sprite.SetSprite(prefabSprite.atlas, prefabSprite.index, true);
			m_tintedSprite.SetSprite(prefabSprite.atlas, prefabSprite.index, true);
		}

		yield return Wait.WaitForTime(this, showLength);

		// Monster data is read again after the wait, so a SelectMonster call made during the show
		// phase is respected when restoring.
		monsterData = m_data.GameData.GetMonsterData()[m_selectedMonster];
		{
			exSprite prefabSprite =	(exSprite)monsterData.GetPrefab().GetComponent<exSprite>();
			
			m_sprite.SetSprite(prefabSprite.atlas, prefabSprite.index, true);
			m_tintedSprite.SetSprite(prefabSprite.atlas, prefabSprite.index, true);
		}

		yield return Wait.WaitForTime(this, hideLength);
		// Cleared only after the hide wait, so no new effect can start during it.
		m_evolvedEffectOn = false;
	}
}

/*
 * Fills a level's title texts when it starts. The level number goes into a format string, and the
 * player line and floor name are picked by level number modulo their array lengths, so the entries
 * cycle. For example, level 7 with 3 floor names uses index 1. ShufflePrefabStrings calls Shuffle
 * on both arrays, which changes which entry a given level picks.
 */
using UnityEngine;

public class LevelTitle : MonoBehaviour
{
	// Inspector assigned //
	[SerializeField] private string[] m_stringPlayerText;
	[SerializeField] private string[] m_stringFloorNames;
	[SerializeField] private string m_stringLevelNum = "Level {0}";

	[SerializeField] private TextMesh m_textLevel;
	[SerializeField] private TextMesh m_textPlayer;
	[SerializeField] private TextMesh m_textFloor;
	// --------------------------------

	// --------------------------------
	// PUBLIC METHODS

	public void ShufflePrefabStrings()
	{
		m_stringPlayerText.Shuffle();
		m_stringFloorNames.Shuffle();
	}
	// --------------------------------

	void Start()
	{
		PlayerData heroPlayerData = SystemLevel.GetHeroPlayerData();
		if (heroPlayerData != null)
		{
			// The hero's name is wrapped in a rich-text colour tag built from the setup colour's
			// hex value and inserted into the chosen format string. Without a hero, the player
			// line is left unchanged.
			m_textPlayer.text = string.Format(m_stringPlayerText[SystemMain.GetLevel() % m_stringPlayerText.Length], "<color=#" + ColorX.RGBToHex(heroPlayerData.Setup.m_colourLevelTitle) + ">" + heroPlayerData.Name + "</color>");
		}
		m_textLevel.text = string.Format(m_stringLevelNum, SystemMain.GetLevel());
		m_textFloor.text = m_stringFloorNames[SystemMain.GetLevel() % m_stringFloorNames.Length];
	}

	void Update()
	{
	}
}

/*
 * Drives one player's panel on the level results screen through a MenuStateMachine. It counts the
 * level up from its value before the level to the new total, then lets the player spend vitae on
 * monster evolutions. Initialise binds the panel to a player and needs Awake to have cached the
 * state machine first. Entering a state builds a menu or starts a coroutine, and the menu items'
 * messages (MsgOnSelectMonster, MsgOnSelectUpgrade, MsgOnBack, MsgOnReady) move the panel between
 * states. Bots skip the menus and buy random affordable evolutions until none is left.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

public class MenuLevelResultsPlayer : MonoBehaviour
{
    [SerializeField]
    private OverlayText     m_name;
    [SerializeField]
    private Color           m_heroTint = Color.white;
    [SerializeField]
    private MenuLevelResultsHero m_hero;
    [SerializeField]
    private ColorTinter     m_heroBackground;
    [SerializeField]
    private Color           m_heroBackgroundTint = Color.white;
    [SerializeField]
    private GameObject[]    m_objectsToUsePlayerColour;
    [SerializeField]
    private MenuFlashEffect[] m_nameFlashables;

    [SerializeField]
    private OverlayText     m_levelText;
    [SerializeField]
    private GameObject      m_levelTextEffect;
    [SerializeField]
    private GUIBar          m_levelBar;
    [SerializeField]
    private MenuFlashEffect[] m_levelFlashables;
    [SerializeField]
    private float           m_levelIncreaseTime = 0.25f;
    
    [SerializeField]
    private TextMesh        m_vitaeTextNum;
    [SerializeField]
    private MenuFlashEffect[] m_vitaeFlashables;

    [SerializeField]
    private MenuTextMenu    m_selectMonsterMenu;
    [SerializeField]
    private MenuTextMenu    m_selectUpgradeMenu;

    [SerializeField]
    private GameObject	    m_upgradeTreePrev;
    [SerializeField]
    private GameObject	    m_upgradeTreeOne;
    [SerializeField]
    private GameObject	    m_upgradeTreeTwo;
    [SerializeField]
    private exSprite        m_upgradeMonsterSprite;
    [SerializeField]
    private MenuItemMonster m_prefabMenuItemMonster;
    [SerializeField]
    private MenuItemTextButton m_prefabMenuItemTextButton;

    private MenuStateMachine m_stateMachine;

    private int             m_playerId;
    private PlayerData      m_data;
    /// <summary>
    /// The level shown while counting. It starts at the value before the level and steps by whole
    /// levels up to GetStatTotal.
    /// </summary>
    private float           m_levelCurr;
    private float           m_levelIncreaseTimer;
    private GameObject      m_owner;
    /// <summary>
    /// m_selectedMonster indexes the three monster slots in GameData, and m_selectedUpgrade indexes
    /// that monster's evolved prefabs, not the rows of the upgrade menu.
    /// </summary>
    private int             m_selectedMonster;
    private int             m_selectedUpgrade;    
    private bool            m_debug;

    /// <summary>
    /// Objects still waiting for the player colour; Update empties the list as each one becomes
    /// active.
    /// </summary>
    private List<GameObject>    m_objectsToUsePlayerColourCopy = new List<GameObject>();
    
    [SerializeField]
    private AudioCue        m_soundLevelResultPlayer;
    [SerializeField]
    private AudioCue        m_soundLevelResultLevel;
    [SerializeField]
    private AudioCue        m_upgradeSound;

	private void Awake()
    {
	    m_stateMachine = GetComponent<MenuStateMachine>();
	}
	
	private void Start()
    {
	    // The delegates are registered here, so a state change made before Start never reaches
	    // OnEnterState or OnUpdateState.
	    m_stateMachine.SetDelegateOnEnterState(OnEnterState);
	    m_stateMachine.SetDelegateUpdateState(OnUpdateState);
	}

    public void Initialise(GameObject owner, int playerId, bool debug)
    {
		m_owner = owner;
        m_debug = debug;
        m_playerId = playerId;
        m_data = SystemPlayers.GetPlayer(m_playerId);
        // When the player's name is empty, the name already set in the scene stays.
        if (m_name && m_data.Name != string.Empty)
        {
            m_name.SetText(m_data.Name);
        }
        // Outside debug, an inactive player keeps only the name; the level, vitae, hero and menus
        // are left untouched.
        if (m_data.IsActive || m_debug)
        {
            m_levelCurr = GetStatOld(PlayerStats.eStat.Level);
            // The bar is capped at 10, but the text shows the full number; at level 13 the bar
            // reads 10 and the text reads "13".
            m_levelBar.SetValue(Mathf.Min(10f, m_levelCurr));
            m_levelBar.SetMax(Mathf.Min(10f, m_levelCurr));
            m_levelText.SetText(Mathf.FloorToInt(m_levelCurr).ToString());
            // Vitae is shown times ten and floored, so 2.37 vitae displays as "23".
            m_vitaeTextNum.text = (Mathf.FloorToInt(m_data.Vitae * 10f)).ToString();

            m_hero.Initialise(m_playerId);
            // These tints stay in place until CoroutineNameFlash removes them.
            m_hero.GetComponent<ColorTinter>().AddTint(m_heroTint, 100000f);
            m_heroBackground.AddTint(m_heroBackgroundTint, 100000f);
            m_name.GetComponent<MenuFlashEffect>().StartFlash(m_heroBackgroundTint, 1f);

            m_stateMachine.SetPlayerId(m_playerId);
            m_selectMonsterMenu.SetPlayerId(m_playerId);
            m_selectUpgradeMenu.SetPlayerId(m_playerId);
        }
        // The colour is applied later, in Update, because these objects may not be active yet.
        m_objectsToUsePlayerColourCopy.AddRange(m_objectsToUsePlayerColour);
    }

    public void SetState(string stateName)
    {
        m_stateMachine.SetState(stateName);
    }

    public string GetStateName()
    {
        return m_stateMachine.GetStateName();
    }

    public PlayerData GetPlayerData()
    {
        return m_data;
    }

    public void AddVitae(float amount)
    {
        m_data.OnVitaeCollected(amount);
        m_vitaeTextNum.text = (Mathf.FloorToInt(m_data.Vitae * 10f)).ToString();
        foreach (var v in m_vitaeFlashables)
        {
            v.Flash(Color.white, 1.1f, .1f);
        }
    }

    /// <summary>
    /// Gives the value before this level: the whole-game stat minus what this level added. In debug
    /// mode the level is faked as player index + 1, so index 1 starts at 2.
    /// </summary>
    private float GetStatOld(PlayerStats.eStat stat)
    {
        if (m_debug && stat == PlayerStats.eStat.Level)
        {
            return (m_playerId + 1) * 1;
        }
        return m_data.StatsGame.GetStat(stat) - m_data.StatsLevel.GetStat(stat);
    }

    /// <summary>
    /// Gives the whole-game value. The debug level is twice GetStatOld, so index 1 counts from 2 up
    /// to 4.
    /// </summary>
    private float GetStatTotal(PlayerStats.eStat stat)
    {
        if (m_debug && stat == PlayerStats.eStat.Level)
        {
            return GetStatOld(stat) + (m_playerId + 1);
        }
        return m_data.StatsGame.GetStat(stat);
    }

	private void Update()
    {
        // The loop walks backwards so that RemoveAt never skips an entry. Inactive objects stay in
        // the list and are tried again next frame. Active ones are removed after one try, even
        // without a TextMesh or m_data.
        for (int i = m_objectsToUsePlayerColourCopy.Count - 1; i >= 0; --i)
        {
            if (m_objectsToUsePlayerColourCopy[i].activeInHierarchy)
            {
                TextMesh tm = m_objectsToUsePlayerColourCopy[i].GetComponent<TextMesh>();
                if (tm != null && m_data != null)
                    tm.color = m_data.Setup.m_colourLevelResults;

                m_objectsToUsePlayerColourCopy.RemoveAt(i);
            }
        }
	}

    private void OnEnterState(int oldStateId, string oldState)
    {
		switch (m_stateMachine.GetStateName())
        {
		case "Intro":
			break;
		case "IntroDone":
			break;
		case "NameFlash":
            // Unity cannot start a coroutine on an inactive GameObject, hence the check; the
            // coroutine is what moves the panel on to Level.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(CoroutineNameFlash());
            }
			break;
		case "Level":
			// The first step comes after 0.1 seconds and later steps every m_levelIncreaseTime.
			// Re-entering Level restarts the count from the value before the level.
			m_levelIncreaseTimer = 0.1f;
            m_levelCurr = GetStatOld(PlayerStats.eStat.Level);
			break;
		case "UpgradeIntro":
			break;
		case "Upgrade":
			break;
		case "SelectMonster":
			// A human gets a menu of the three monster slots plus READY; a bot chooses at once.
			if (!m_data.IsBot)
            {
                m_selectMonsterMenu.Clear();
                for (int i = 0; i < 3; ++i)
                {
                    MenuTextMenuItemData data = new MenuTextMenuItemData();
                    data.m_enabled = true;
                    data.m_message = "MsgOnSelectMonster";
                    data.m_prefabMenuItem = m_prefabMenuItemMonster;

                    MenuTextMenuItem item = m_selectMonsterMenu.AddItem(data);
                    MenuItemMonster itemMonster = item as MenuItemMonster;
                    if (itemMonster != null)
                    {
                        // Menu row i maps to monster slot i, and an empty slot leaves its row
                        // without a monster.
                        PlayerMonsterData pmd = m_data.GameData.GetMonsterData()[i];
                        if (pmd != null)
                        {
                            itemMonster.SetMonster(pmd.GetPrefab().GetComponent<Player>(), m_data);
                        }
                    }
                }
                MenuTextMenuItemData data2 = new MenuTextMenuItemData();
                data2.m_enabled = true;
                data2.m_text = "READY";
                data2.m_message = "MsgOnReady";
                data2.m_prefabMenuItem = m_prefabMenuItemTextButton;
                m_selectMonsterMenu.AddItem(data2);

                // Restores the earlier pick when the player comes back from the upgrade menu.
                m_selectMonsterMenu.SetSelectedItem(m_selectedMonster);
            }
            else
            {
                int selectedMonster = -1;
                int selectedUpgrade = -1;
                // The scan starts from a random slot and a random evolution, and both wrap around.
                // The bot buys the first unlocked evolution it can afford from that point.
                int currMonster = UnityEngine.Random.Range(0, 3);
                // Empty slots are skipped, so each of the three slots is tried once.
                for (int i = 0; i < 3 && (selectedMonster < 0 && selectedUpgrade <0); ++i)
                {
                    PlayerMonsterData pmd = m_data.GameData.GetMonsterData()[currMonster];
                    if (pmd != null)
                    {
                        int currUpgrade = UnityEngine.Random.Range(0, pmd.GetEvolvedPrefabs().Length);
                        for (int j = 0; 
                            j < pmd.GetEvolvedPrefabs().Length &&
                                (selectedMonster < 0 && selectedUpgrade < 0); 
                            ++j)
                        {
                            Player monsterPlayer = pmd.GetEvolvedPrefabs()[currUpgrade];
                            if (m_data.Vitae >= monsterPlayer.GetEvolveCost(m_data.GameData) &&
                                SystemUnlocks.GetUnlocked(monsterPlayer.gameObject))
                            {
                                selectedMonster = currMonster;
                                selectedUpgrade = currUpgrade;
                            }
                            ++currUpgrade;
                            if (currUpgrade >= pmd.GetEvolvedPrefabs().Length)
                            {
                                currUpgrade = 0;
                            }
                        }
                    }
                    ++currMonster;
                    if (currMonster >= 3)
                    {
                        currMonster = 0;
                    }
                }
                if (selectedMonster >= 0 && selectedUpgrade >= 0)
                {
                    m_selectedMonster = selectedMonster;
                    m_selectedUpgrade = selectedUpgrade;

                    m_stateMachine.SetState("SelectUpgrade");
                    
                    // Converts the evolution index to its row in the menu that SelectUpgrade
                    // builds: one evolution sits at row 1, two sit at rows 0 and 2. For example,
                    // evolution 1 of 2 becomes row 2, and MsgOnSelectUpgrade turns it back into 1.
                    if (selectedUpgrade > 0 ||
                        m_data.GameData.GetMonsterData()[m_selectedMonster].GetEvolvedPrefabs().Length == 1)
                    {
                        selectedUpgrade++;
                    }
                    // Pads the menu to three items so that rows 0 to 2 exist before one is
                    // selected.
                    while (m_selectUpgradeMenu.GetItemCount() < 3)
                    {
                        MenuTextMenuItemData data = new MenuTextMenuItemData();
                        data.m_enabled = true;
                        m_selectUpgradeMenu.AddItem(data);
                    }
                    m_selectUpgradeMenu.SetSelectedItem(selectedUpgrade);

                    // Called directly, so the bot buys as if the row had been chosen.
                    MsgOnSelectUpgrade();
                }
                else
                {
                    // Nothing is affordable, so the bot is finished.
                    MsgOnReady();
                }
            }
			break;
		case "SelectUpgrade":
            PlayerMonsterData pmd2 = m_data.GameData.GetMonsterData()[m_selectedMonster];
            if (pmd2 != null)
            {
                Player[] monsterTree = pmd2.GetEvolvedPrefabs();
                int numUpgrades = monsterTree.Length;

                // redo the tree
                m_upgradeTreePrev.SetActive(!m_data.GameData.GetDeity().IsStartingMonster(pmd2.GetPrefab()));
                m_upgradeTreeOne.SetActive(numUpgrades == 1);
                m_upgradeTreeTwo.SetActive(numUpgrades == 2);
                
                m_selectUpgradeMenu.Clear();
                // One evolution gives five rows: blank, evolution, blank, blank, BACK. Two
                // evolutions give evolution, blank, evolution, blank, BACK. MsgOnSelectUpgrade and
                // the bot path rely on these row positions.
                if (numUpgrades == 1)
                {
                    MenuTextMenuItemData data2 = new MenuTextMenuItemData();
                    data2.m_text = string.Empty;
                    m_selectUpgradeMenu.AddItem(data2);
                }
                for (int i = 0; i < numUpgrades; ++i)
                {
                    MenuTextMenuItemData data = new MenuTextMenuItemData();
                    data.m_enabled = true;
                    data.m_message = "MsgOnSelectUpgrade";
                    data.m_prefabMenuItem = m_prefabMenuItemMonster;

                    MenuTextMenuItem item = m_selectUpgradeMenu.AddItem(data);
                    MenuItemMonster itemMonster = item as MenuItemMonster;
                    if (itemMonster != null)
                    {
                        itemMonster.SetMonsterPurchasable(monsterTree[i], m_data);
                    }

                    MenuTextMenuItemData data2 = new MenuTextMenuItemData();
                    data2.m_text = string.Empty;
                    m_selectUpgradeMenu.AddItem(data2);
                }
                if (numUpgrades == 1)
                {
                    MenuTextMenuItemData data2 = new MenuTextMenuItemData();
                    data2.m_text = string.Empty;
                    m_selectUpgradeMenu.AddItem(data2);
                }
                MenuTextMenuItemData data3 = new MenuTextMenuItemData();
                data3.m_enabled = true;
                data3.m_text = "BACK";
                data3.m_message = "MsgOnBack";
                data3.m_prefabMenuItem = m_prefabMenuItemTextButton;
                m_selectUpgradeMenu.AddItem(data3);

                m_selectUpgradeMenu.SelectFirstEnabledItem();

                // Shows the slot's current monster by copying the sprite and material from its
                // prefab.
                exSprite spr = pmd2.GetPrefab().GetComponent<exSprite>();
                m_upgradeMonsterSprite.SetSprite(spr.atlas, spr.index);
                m_upgradeMonsterSprite.renderer.material = spr.renderer.sharedMaterial;
            }
			break;

        case "SelectUpgradeMaxed":
            PlayerMonsterData pmd3 = m_data.GameData.GetMonsterData()[m_selectedMonster];
            if (pmd3 != null)
            {
                // Four blank rows keep BACK in the fifth row, as in the SelectUpgrade layout, and
                // BACK is the only item given m_enabled.
                m_selectUpgradeMenu.Clear();

                MenuTextMenuItemData data2 = new MenuTextMenuItemData();
                data2.m_text = string.Empty;
                m_selectUpgradeMenu.AddItem(data2);

                MenuTextMenuItemData data3= new MenuTextMenuItemData();
                data3.m_text = string.Empty;
                m_selectUpgradeMenu.AddItem(data3);

                data2 = new MenuTextMenuItemData();
                data2.m_text = string.Empty;
                m_selectUpgradeMenu.AddItem(data2);

                data3 = new MenuTextMenuItemData();
                data3.m_text = string.Empty;
                m_selectUpgradeMenu.AddItem(data3);

                MenuTextMenuItemData data4 = new MenuTextMenuItemData();
                data4.m_enabled = true;
                data4.m_text = "BACK";
                data4.m_message = "MsgOnBack";
                data4.m_prefabMenuItem = m_prefabMenuItemTextButton;
                m_selectUpgradeMenu.AddItem(data4);

                m_selectUpgradeMenu.SelectFirstEnabledItem();

                exSprite spr = pmd3.GetPrefab().GetComponent<exSprite>();
                m_upgradeMonsterSprite.SetSprite(spr.atlas, spr.index);
                m_upgradeMonsterSprite.renderer.material = spr.renderer.sharedMaterial;
            }
            break;
		case "Upgrading":
            StartCoroutine(CoroutineUpgradeMonster());
            break;
		case "Ready":
			break;
		default:
			break;
		}
    }

    private void OnUpdateState(int stateID, string state)
    {
		switch (state)
        {
		case "Level":
			// Steps one whole level at a time; once the shown level reaches the total, the state
			// moves to LevelDone.
			if (m_levelCurr < GetStatTotal(PlayerStats.eStat.Level))
            {
				m_levelIncreaseTimer -= Time.deltaTime;
				if (m_levelIncreaseTimer <= 0f)
                {
                    if (m_soundLevelResultLevel != null)
                    {
                        m_soundLevelResultLevel.Play();
                    }
					m_levelIncreaseTimer = m_levelIncreaseTime;
					m_levelCurr++;
                    // Only the bar's maximum follows the count, capped at 10; its value stays at
                    // the level set in Initialise.
                    m_levelBar.SetMax(Mathf.Min(10f, m_levelCurr));
                    m_levelText.SetText(Mathf.FloorToInt(m_levelCurr).ToString());
					// The owner is told once for each level gained.
					m_owner.SendMessage("MsgOnAddLevel");
                    foreach (var v in m_levelFlashables)
                    {
                        v.Flash(Color.white, 1f, .1f);
                    }
                    if (m_levelTextEffect != null)
                    {
                        Instantiate(m_levelTextEffect, m_levelText.transform.position + Vector3.back, Quaternion.identity);
                    }
				}
			}
            else
            {
                SetState("LevelDone");
            }
			break;

        case "Upgrade":
            break;

		case "Ready":
			break;

		default:
			break;
		}
	}

    /// <summary>
    /// Waits half a second and removes the hero tints and name flash that Initialise added. It then
    /// flashes the name twice, 0.1 seconds apart, and enters Level.
    /// </summary>
    private IEnumerator CoroutineNameFlash()
    {
        yield return Wait.WaitForTime(this, .5f);

        m_hero.Run();
        m_hero.GetComponent<ColorTinter>().RemoveTint(m_heroTint);
        m_heroBackground.RemoveTint(m_heroBackgroundTint);
        m_name.GetComponent<MenuFlashEffect>().EndFlash();

        if (m_soundLevelResultPlayer != null)
        {
            m_soundLevelResultPlayer.Play();
        }


        for (int i = 0; i < 2; ++i)
        {
            foreach (var m in m_nameFlashables)
            {
                m.Flash(Color.white, 1.1f, .05f);
            }
            yield return Wait.WaitForTime(this, .1f);
        }

        m_stateMachine.SetState("Level");
    }

    /// <summary>
    /// Flickers the sprite between the current form and the chosen evolution, with gaps growing
    /// from 0.1 to 0.3 seconds, and ends on the evolution before evolving the slot.
    /// MsgOnSelectUpgrade has already spent the vitae.
    /// </summary>
    private IEnumerator CoroutineUpgradeMonster()
    {
        PlayerMonsterData pmd = m_data.GameData.GetMonsterData()[m_selectedMonster];
        if (pmd != null)
        {
            // Both sprites are read before Evolve, so the "from" sprite is the form before
            // evolution.
            exSprite m_upgradingFrom = pmd.GetPrefab().GetComponent<exSprite>();
            exSprite m_upgradingTo = pmd.GetEvolvedPrefabs()[m_selectedUpgrade].GetComponent<exSprite>();

            if (m_upgradeSound != null)
            {
                m_upgradeSound.Play();
            }

            yield return Wait.WaitForTime(this, .1f);
            m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index);
            m_upgradeMonsterSprite.renderer.material = m_upgradingTo.renderer.sharedMaterial;
            yield return Wait.WaitForTime(this, .1f);
            m_upgradeMonsterSprite.SetSprite(m_upgradingFrom.atlas, m_upgradingFrom.index);
            m_upgradeMonsterSprite.renderer.material = m_upgradingFrom.renderer.sharedMaterial;
            yield return Wait.WaitForTime(this, .15f);
            m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index);
            m_upgradeMonsterSprite.renderer.material = m_upgradingTo.renderer.sharedMaterial;
            yield return Wait.WaitForTime(this, .15f);
            m_upgradeMonsterSprite.SetSprite(m_upgradingFrom.atlas, m_upgradingFrom.index);
            m_upgradeMonsterSprite.renderer.material = m_upgradingFrom.renderer.sharedMaterial;
            yield return Wait.WaitForTime(this, .2f);
            m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index);
            m_upgradeMonsterSprite.renderer.material = m_upgradingTo.renderer.sharedMaterial;
            yield return Wait.WaitForTime(this, .2f);
            m_upgradeMonsterSprite.SetSprite(m_upgradingFrom.atlas, m_upgradingFrom.index);
            m_upgradeMonsterSprite.renderer.material = m_upgradingFrom.renderer.sharedMaterial;
            yield return Wait.WaitForTime(this, .3f);
            m_upgradeMonsterSprite.SetSprite(m_upgradingTo.atlas, m_upgradingTo.index);
            m_upgradeMonsterSprite.renderer.material = m_upgradingTo.renderer.sharedMaterial;

            pmd.Evolve(m_selectedUpgrade);
            yield return Wait.WaitForTime(this, 1f);
            // A human returns to the upgrade menu for the evolved monster, or to the maxed view
            // when nothing is left to evolve. A bot returns to SelectMonster and makes another
            // random purchase; this repeats until nothing is affordable.
            if (!m_data.IsBot)
            {

                if (pmd.GetHasEvolution())
                {
                    m_stateMachine.SetState("SelectUpgrade");
                }
                else
                {
                    m_stateMachine.SetState("SelectUpgradeMaxed");
                }
            }
            else
            {
                m_stateMachine.SetState("SelectMonster");
            }
        }
    }

    private void MsgOnSelectMonster()
    {
        // The selected id is used directly as the slot index; READY sends MsgOnReady, so it never
        // reaches this method.
        m_selectedMonster = m_selectMonsterMenu.GetSelectedId();

        PlayerMonsterData pmd = m_data.GameData.GetMonsterData()[m_selectedMonster];
        // An empty slot causes no state change.
        if (pmd != null)
        {
            if (pmd.GetHasEvolution())
            {
                m_stateMachine.SetState("SelectUpgrade");
            }
            else
            {
                m_stateMachine.SetState("SelectUpgradeMaxed");
            }        
        }
    }
    
    private void MsgOnReady()
    {
        m_stateMachine.SetState("Ready");
    }
    
    private void MsgOnSelectUpgrade()
    {
        // Maps the menu row back to an evolution index: with one evolution row 1 becomes 0, and
        // with two evolutions rows 0 and 2 become 0 and 1.
        m_selectedUpgrade = m_selectUpgradeMenu.GetSelectedId();

        if (m_selectedUpgrade > 0)
        {
            m_selectedUpgrade--;
        }

        PlayerMonsterData pmd = m_data.GameData.GetMonsterData()[m_selectedMonster];
        if (pmd != null)
        {
            // Rows beyond the evolution list are rejected here.
            if (pmd.GetEvolvedPrefabs().IsIndexValid(m_selectedUpgrade))
            {
                Player monsterPlayer = pmd.GetEvolvedPrefabs()[m_selectedUpgrade];
                // When SpendVitae returns false the state stays, and the player can choose again.
                if (m_data.SpendVitae(monsterPlayer.GetEvolveCost(m_data.GameData)))
                {
                    m_vitaeTextNum.text = (Mathf.FloorToInt(m_data.Vitae * 10f)).ToString();
                    m_stateMachine.SetState("Upgrading");
                }
            }
        }
    }

    private void MsgOnBack()
    {
        // m_selectedMonster is kept, so the slot menu selects the same slot again.
        m_stateMachine.SetState("SelectMonster");
    }
}

/*
 * Builds and drives the in-game HUD for up to four player slots. Start spawns one pooled GUIPlayer
 * panel per slot and hides everything. Update follows the global GUI-hidden flag, and while shown
 * it re-lays out the panels whenever the active player count changes, using the offset array that
 * matches that count. The store info box uses a nesting counter, so paired ShowInfoBox/HideInfoBox
 * calls from several callers keep it open until the last one closes, with the hero's gold flashing
 * while it is open.
 */
using UnityEngine;

public class GUIGame : MonoBehaviour
{
    [SerializeField]
    GUIPlayer m_prefabGUIPlayer;

    [SerializeField]
    GameObject m_bottomBorder;

    [SerializeField]
    GameObject m_bottomBorder2p;

    [SerializeField]
    float[] m_plrOffset1 = new float[1];

    [SerializeField]
    float[] m_plrOffset2 = new float[2];

    [SerializeField]
    float[] m_plrOffset3 = new float[3];

    [SerializeField]
    float[] m_plrOffset4 = new float[4];

    GUIPlayer[] m_players = new GUIPlayer[4];

    /// <summary>
    /// -1 matches no real player count, so the first Update while shown always runs the layout
    /// pass.
    /// </summary>
    int m_numActivePlayers = -1;

    [SerializeField]
    GUIStore m_guiStore;

    [SerializeField]
    GameObject m_insertCoin;

    bool m_show = false;
    bool m_guiHidden = false;

    /// <summary>
    /// Nesting depth of open info-box requests; the store closes only when this falls back to 0.
    /// </summary>
    int m_showCountInfoBox = 0;

    /// <summary>
    /// Does nothing while the global GUI-hidden flag is set, so an external Show cannot override
    /// it. The borders use the count from the last layout pass; before the first pass (-1) the
    /// two-player border is chosen.
    /// </summary>
    public void Show()
    {
        if (m_guiHidden)
            return;

        m_show = true;

        for (int i = 0; i < m_players.Length; ++i)
        {
            PlayerData plr = SystemPlayers.GetPlayer(i);
            m_players[i].gameObject.SetActive(plr.IsActive);
        }

        if (m_bottomBorder != null)
        {
            m_bottomBorder.SetActive(m_numActivePlayers > 2);
        }

        if (m_bottomBorder2p != null)
        {
            m_bottomBorder2p.SetActive(m_numActivePlayers <= 2);
        }

        SystemInput.SetMouseIndicatorHidden(false);
    }

    public void Hide()
    {
        m_show = false;

        for (int i = 0; i < m_players.Length; ++i)
        {
            m_players[i].gameObject.SetActive(false);
        }

        if (m_bottomBorder != null)
        {
            m_bottomBorder.SetActive(false);
        }

        if (m_bottomBorder2p != null)
        {
            m_bottomBorder2p.SetActive(false);
        }

        SystemInput.SetMouseIndicatorHidden(true);
    }

    /// <summary>
    /// The appear sound plays only when the store object is currently inactive, so refreshing an
    /// already open box with new content is silent. The gold flash starts only on the first open
    /// (count goes 0 to 1), not on nested opens.
    /// </summary>
    public void ShowInfoBox(string title, string text, string buyText, string noBuyText, exSpriteAnimClip portrait, int gold, bool canBuy)
    {
        m_showCountInfoBox++;

        if (Singleton<Constants>.Get.m_soundGuiAppear != null)
        {
            if (m_guiStore != null && m_guiStore.gameObject.activeSelf == false)
            {
                Singleton<Constants>.Get.m_soundGuiAppear.Play();
            }
        }

        m_guiStore.Show(title, text, buyText, noBuyText, portrait, gold, canBuy);

        if(m_showCountInfoBox == 1)
        {
            FlashGoldStart(SystemPlayers.GetHeroPlayerData().Id);
        }
    }

    /// <summary>
    /// Decrements before checking, so with two open requests the first call only lowers the count
    /// to 1 and the store stays up.
    /// </summary>
    public void HideInfoBox()
    {
        m_showCountInfoBox--;

        if(m_showCountInfoBox <= 0)
        {
            FlashGoldStop(SystemPlayers.GetHeroPlayerData().Id);
        }

        if (m_showCountInfoBox <= 0 && m_guiStore != null && m_guiStore.gameObject.activeSelf == true)
        {
            if (Singleton<Constants>.Get.m_soundGuiDisappear != null)
            {
                Singleton<Constants>.Get.m_soundGuiDisappear.Play();
            }

            m_guiStore.gameObject.SetActive(false);
        }

        // An unmatched extra call would leave the count negative and make the next ShowInfoBox
        // miss its first-open flash, so the count is clamped back to 0.
        if(m_showCountInfoBox < 0)
        {
            Debug.LogWarning("Infobox count mismatch");
            m_showCountInfoBox = 0;
        }
    }

    /// <summary>
    /// playerId is used directly as the panel slot index.
    /// </summary>
    public void FlashGoldStart(int playerId)
    {
        // check valid player
        if (!m_players.IsIndexValid(playerId))
            return;

        m_players[playerId].FlashGoldStart();
    }

    public void FlashGoldStop(int playerId)
    {
        // check valid player
        if (!m_players.IsIndexValid(playerId))
            return;

        m_players[playerId].FlashGoldStop();
    }

    public void FlashFavourStart(int playerId)
    {
        // check valid player
        if (!m_players.IsIndexValid(playerId))
            return;

        m_players[playerId].FlashFavourStart();
    }

    public void FlashFavourStop(int playerId)
    {
        // check valid player
        if (!m_players.IsIndexValid(playerId))
            return;

        m_players[playerId].FlashFavourStop();
    }
    
    void Start()
    {
        if (m_prefabGUIPlayer != null)
        {
            // Each panel is told its slot index and parented under this HUD so it follows its
            // transform.
            for (int i = 0; i < Constants.MAX_PLAYERS; ++i)
            {
                GameObject newPlayer = ExtentionsMethodsPool.Spawn(m_prefabGUIPlayer.gameObject);
                
                m_players[i] = newPlayer.GetComponent<GUIPlayer>();
                PlayerData plr = SystemPlayers.GetPlayer(i);
                
                m_players[i].SetPlayer(i);
                m_players[i].gameObject.SetActive(plr.IsActive);
                m_players[i].transform.parent = transform;

            }
        }

        // Panels stay hidden until Show is called or Update sees the GUI-hidden flag toggle back
        // to false.
        Hide();

        // set insert coin
        m_insertCoin.SetActive(SystemMenu.GetAttractMode());
    }

    void Update()
    {
        // check state
        if(m_guiHidden != SystemMain.GetGUIHidden())
        {
            // Flipping is enough because the branch is entered only when the local flag differs
            // from the global one, so both match afterwards.
            m_guiHidden = !m_guiHidden;
            if(m_guiHidden)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        // The layout pass runs only while shown, so a count change during Hide is picked up after
        // the next Show.
        if (!m_show)
            return;

        if (m_numActivePlayers != SystemPlayers.GetActivePlayers() && m_prefabGUIPlayer != null)
        {
            m_numActivePlayers = SystemPlayers.GetActivePlayers();

            // With zero active players the panels keep their previous state, but the borders below
            // are still updated (the two-player border is shown).
            if (m_numActivePlayers > 0)
            {
                int plrCount = 0;
                // A count outside 2 to 4 falls back to the single-player offsets.
                float[] plrOffset = m_plrOffset1;

                if (m_numActivePlayers == 2)
                {
                    plrOffset = m_plrOffset2;
                }
                else if (m_numActivePlayers == 3)
                {
                    plrOffset = m_plrOffset3;
                }
                else if (m_numActivePlayers == 4)
                {
                    plrOffset = m_plrOffset4;
                }

                // Example with three active players in slots 0, 2 and 3: slot 0 gets
                // m_plrOffset3[0], slot 2 gets [1], slot 3 gets [2], and slot 1 is hidden.
                for(int i = 0; i < Constants.MAX_PLAYERS; ++i)
                {
                    PlayerData plr = SystemPlayers.GetPlayer(i);

                    if(plr.IsActive)
                    {
                        m_players[i].gameObject.SetActive(true);

                        m_players[i].gameObject.GetComponent<ScreenAlign>().m_offsetRatio.x = plrOffset[plrCount]; // hardcoded for 4 player support
                        plrCount++;                        
                    }
                    else
                    {
                        m_players[i].gameObject.SetActive(false);
                    }

                }
            }

            // The full-width border is for three or more players; the two-player variant covers
            // one or two.
            if (m_bottomBorder != null)
            {
                m_bottomBorder.SetActive(m_numActivePlayers > 2);
            }

            if (m_bottomBorder2p != null)
            {
                m_bottomBorder2p.SetActive(m_numActivePlayers <= 2);
            }
        }
    }

}

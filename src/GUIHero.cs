/*
 * Drives the hero's HUD panel: an XP bar, a level counter, a level-token count and a health bar
 * with a background that widens with maximum health. The XP bar moves toward the hero's real ratio
 * at one full bar per second. When the displayed level is behind, the bar fills to the end, wraps
 * to 0 and steps the level by one, spawning level-up effects at the hero's position on each step.
 * Tokens rise by one per wrap but drop at once when spent. The last hero seen is cached so a
 * change of hero re-seeds the displayed values.
 */
using UnityEngine;

public class GUIHero : MonoBehaviour 
{
    [SerializeField]
    GUIBar m_barXP;

    [SerializeField]
    GUIBar m_barTokens;

    [SerializeField]
    GUIBar m_barHealth;  

    [SerializeField]
    GameObject m_levelUpEffect;

    [SerializeField]
    exSprite[] m_backgroundSprites = new exSprite[2];

    [SerializeField]
    float m_barXPWidth;

    [SerializeField]
    exSpriteFont m_level;

    [SerializeField]
    float m_widthMin = 49f;

    [SerializeField]
    float m_widthBase = 21f;

    [SerializeField]
    float m_widthExtraPerHealth = 3f;

    /// <summary>
    /// Hero seen on the previous frame; compared by reference to detect a change of hero.
    /// </summary>
    PlayerData m_heroDataCached;

    float m_xpRatioCurrent;
    float m_tokensCurrent;
    float m_levelCurrent = 1f;

    void Start()
    {

    }

    void Update()
    {
        PlayerData hero = SystemPlayers.GetHeroPlayerData();

        if (hero != null)
        {
            float xpRequired = hero.XPRequired;

            if (m_barXP != null && m_level != null)
            {
                // check if a new hero
                if (m_heroDataCached != hero)
                {
                    // force current to
                    m_xpRatioCurrent = hero.XP;
                    m_levelCurrent = hero.Level;
                    m_tokensCurrent = hero.LevelTokens;
                }

                // update current 
                {
                    // increase rate
                    m_xpRatioCurrent = Mathf.MoveTowards(m_xpRatioCurrent, hero.Level == m_levelCurrent ? hero.XP / xpRequired : 1f, Time.deltaTime * 1f);

                    // decrease when level increases
                    if (m_xpRatioCurrent >= 1f)
                    {
                        if(hero.Level > m_levelCurrent)
                        {
                            m_levelCurrent++;

                            // Jump straight to the hero level when more than 5 levels behind
                            if(hero.Level > (m_levelCurrent + 5f))
                            {
                                m_levelCurrent = hero.Level;
                            }

                            if (m_levelUpEffect != null && hero.GameObject != null)
                            {
                                ExtentionsMethodsPool.Spawn(m_levelUpEffect, hero.GameObject.transform.position, Quaternion.identity);

                                // The extra upgrade effect depends on the level just reached and
                                // is spawned only when that upgrade type index has an entry with
                                // an effect.
                                int upgradeIndex = (int)SystemBalance.GetUpgradeType(m_levelCurrent);
                                if (Singleton<Constants>.Get.m_heroUpgradeTypes.IsIndexValid(upgradeIndex) && Singleton<Constants>.Get.m_heroUpgradeTypes[upgradeIndex].m_effect != null)
                                {
                                    ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_heroUpgradeTypes[upgradeIndex].m_effect, hero.GameObject.transform.position, Quaternion.identity);
                                }
                            }
                        }

                        // freeze ratio till we match levels before flicking back to 0
                        if (hero.LevelTokens > m_tokensCurrent)
                        {
                            m_tokensCurrent++;
                        }                         

                        // Resets after every fill, including one where only tokens were behind.
                        m_xpRatioCurrent = 0f;
                    }

                    // match defecits from token sync (using spend)
                    if (hero.LevelTokens < m_tokensCurrent)
                    {
                        m_tokensCurrent = hero.LevelTokens;
                    }
                }
                
                // display talents
                m_barTokens.SetValue(m_tokensCurrent);

                // display xp bar
                m_barXP.SetValue(m_xpRatioCurrent);
                m_barXP.SetFrontColor(hero.Setup.m_colourGUI);
                m_barXP.SetValueScale(m_barXPWidth);
                m_barXP.SetMax(1f);
                // Two-digit format: level 7 shows as "07".
                m_level.text = Mathf.RoundToInt(m_levelCurrent).ToString("00");
            }

            if (SystemLevel.GetHeroPlayerData().GameObject != null)
            {
                Health heroHealth = SystemLevel.GetHeroPlayerData().GameObject.GetComponent<Health>();

                if (heroHealth)
                {
                    if (m_barHealth != null)
                    {
                        m_barHealth.SetMax(heroHealth.GetHealthMax());
                        m_barHealth.SetValue(heroHealth.GetHealthCurrent());
                        m_barHealth.SetFrontColor(hero.Setup.m_colourGUI);
                    }

                    foreach(exSprite sprite in m_backgroundSprites)
                    {
                        // Width is half of max(m_widthMin, m_widthBase + m_widthExtraPerHealth *
                        // maxHealth * valueScale). With defaults and value scale 1, max health 5
                        // gives 36, raised to 49, so 24.5; max health 10 gives 51, so 25.5.
                        sprite.scale = new Vector2(0.5f * Mathf.Max(m_widthMin, m_widthBase + m_widthExtraPerHealth * heroHealth.GetHealthMax() * m_barHealth.GetValueScale()), sprite.scale.y);
                    }
                }
            }
        }

        // Stored even when no hero exists, so the next hero that appears is treated as new.
        m_heroDataCached = hero;
    }
}

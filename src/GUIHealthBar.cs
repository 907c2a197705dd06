/*
 * Draws a floating health bar over a character, made of stacked sprites: a full-length background,
 * the current health, a heal trail and a damage trail. The bar appears for m_showTime after any
 * change in the tracked Health value and hides again when that time runs out or health reaches
 * zero. Health gained or lost is first shown as a trail that holds for m_animWaitTime and then
 * shrinks at m_animDecreaseSpeed per second. The Health component can be set from outside, or it
 * is looked up on the root object the first time Update runs without one. The hero's bar can also
 * show a boss-protection marker.
 */
using UnityEngine;

public class GUIHealthBar : MonoBehaviour 
{
    public exSprite m_total;
    public exSprite m_barHealth;
    public exSprite m_barDamage;
    public exSprite m_barHeal;
    public exSprite m_barBossProtection;

    public Health m_health;

    public float m_showTime = 0.5f;
    public float m_animWaitTime = 0.5f;
    public float m_animDecreaseSpeed = 5f;

    /// <summary>
    /// Health value seen on the previous frame, used to measure each change.
    /// </summary>
    float m_lastHealth;
    float m_showTimer;

    float m_animWaitTimer;
    /// <summary>
    /// Trail lengths: health added or removed recently that has not yet finished animating away.
    /// </summary>
    float m_healthGained;
    float m_healthLost;

    /// <summary>
    /// True when this bar belongs to the hero's root object; only then is the boss-protection
    /// sprite managed.
    /// </summary>
    bool m_isHero;

    public void SetHealthComponent(Health health)
    {
        m_health = health;

        if (m_health != null)
        {
            m_lastHealth = health.GetHealthCurrent();
        }
    }

    /// <summary>
    /// Restarts the visible time and the trail hold without a health change; with snapValues the
    /// pending trails are dropped so the bar opens at rest.
    /// </summary>
    public void Show(bool snapValues)
    {
        m_showTimer = m_showTime;
        m_animWaitTimer = m_animWaitTime;
        if (snapValues)
        {
            Snap();
        }
    }

    /// <summary>
    /// Re-bases the change tracking on current health so the next frame sees no difference to
    /// animate.
    /// </summary>
    public void Snap()
    {
        if (m_health != null)
        {
            m_lastHealth = m_health.GetHealthCurrent();
        }
        m_healthGained = 0f;
        m_healthLost = 0f;
    }

    /// <summary>
    /// Bars start hidden and stay so until the first health change sets the show timer.
    /// </summary>
    void Start()
    {
        m_total.enabled = false;
        m_barHealth.enabled = false;
        m_barDamage.enabled = false;
        m_barHeal.enabled = false;

        if (m_health != null)
        {
            m_lastHealth = m_health.GetHealthCurrent();
        }
        m_isHero = SystemPlayers.GetHeroPlayerData().GameObject == transform.root.gameObject;
    }
    
    void Update () 
    {
        // When a parent is mirrored, the local x scale is negated so the bar is not drawn flipped;
        // y and z are forced to 1.
        if (transform.lossyScale.x < 0f)
        {
            transform.localScale = new Vector3(-transform.localScale.x, 1f, 1f);
        }

        // try and get one, only happens once (not efficient)
        if (m_health == null)
        {
            // Only runs while no Health is set; the result is checked for null before its
            // value is read.
            m_health = transform.root.GetComponent<Health>();
            if (m_health != null)
            {
                m_lastHealth = m_health.GetHealthCurrent();
            }
            m_healthGained = 0f;
            m_healthLost = 0f;
            // A zero timer keeps a newly found bar hidden until health actually changes.
            m_showTimer = 0f;
        }

        if (m_health)
        {
            float currentHealth = m_health.GetHealthCurrent();
            float maxHealth = m_health.GetHealthMax();

            m_showTimer -= Time.deltaTime;

            // update values and timers
            if (m_lastHealth != currentHealth)
            {
                // update healthbar time
                m_showTimer = m_showTime;

                // Several changes add up before the trails decay: two hits of 2 within the hold
                // time give a 4-unit damage trail.
                float difference = currentHealth - m_lastHealth;
                if (difference > 0f)
                {
                    m_healthGained += difference;
                }
                else
                {
                    m_healthLost -= difference;
                }

                m_lastHealth = currentHealth;
                // Every change restarts the hold, so trails shrink only after the health stays
                // steady for m_animWaitTime.
                m_animWaitTimer = m_animWaitTime;
            }

            if (currentHealth <= 0f || m_showTimer <= 0f)
            {
                m_total.enabled = false;
                m_barHealth.enabled = false;
                m_barDamage.enabled = false;
                m_barHeal.enabled = false;

                if (m_barBossProtection != null && m_isHero)
                {
                    m_barBossProtection.enabled = false;
                }
            }
            else
            {
                if (m_barBossProtection != null && m_isHero)
                {
                    // The protection marker shows only during an active boss encounter while the
                    // total boss attempts are below the allowed count; HasInstance prevents
                    // querying SystemLevel when no level system exists.
                    if (Singleton<SystemLevel>.HasInstance() &&
                        SystemLevel.GetBossEncounterActive() &&
                        SystemPlayers.GetTotalBossAttempts() < Constants.BOSS_ATTEMPTS_ALLOWED)
                    {
                        m_barBossProtection.enabled = true;
                    }
                    else
                    {
                        m_barBossProtection.enabled = false;
                    }
                }

                // update timers and extra health - animate bars
                m_animWaitTimer -= Time.deltaTime;

                if (m_animWaitTimer <= 0f && m_healthGained > 0f)
                {
                    m_healthGained = Mathf.Max(m_healthGained - m_animDecreaseSpeed * Time.smoothDeltaTime, 0f);
                }

                if (m_animWaitTimer <= 0f && m_healthLost > 0f)
                {
                    m_healthLost = Mathf.Max(m_healthLost - m_animDecreaseSpeed * Time.smoothDeltaTime, 0f);
                }

                // display
                m_total.enabled = true;
                m_barHealth.enabled = true;
                m_barDamage.enabled = true;
                m_barHeal.enabled = true;

                const float barHeight = 1f;
                m_total.scale = new Vector3(maxHealth * barHeight, 1f, 1f);
                // Example with max 10, health dropping from 8 to 5: the lost trail is 3, so the
                // damage bar spans 8 while the health and heal bars span 5; once the hold ends, at
                // speed 5 the damage bar shrinks back to 5 in about 0.6 s. After a heal from 5 to
                // 8, the health bar starts at 5 and the heal bar at 8, and the health bar catches
                // up as the gain decays.
                m_barHealth.scale = new Vector3((currentHealth - m_healthGained) * barHeight, 1f, 1f);
                m_barDamage.scale = new Vector3(currentHealth + m_healthLost * barHeight, 1f, 1f);
                m_barHeal.scale = new Vector3(currentHealth * barHeight, 1f, 1f);

                // All bars start at the same left edge, at minus the maximum health, and extend by
                // their scale; the different z values set their layering.
                float xOffset = -maxHealth*barHeight;

                if (m_barBossProtection != null && m_isHero)
                {
                    m_barBossProtection.transform.localPosition = new Vector3(xOffset, 0, 1.25f);
                }

                m_total.transform.localPosition = new Vector3(xOffset, 0, 1);
                m_barHealth.transform.localPosition = new Vector3(xOffset, 0, 0);
                m_barDamage.transform.localPosition = new Vector3(xOffset, 0, 0.75f);
                m_barHeal.transform.localPosition = new Vector3(xOffset, 0, 0.25f);
            }
        }
    }
}

/*
 * Plays short random visual glitches on an exSprite attached to the same object. InitGlitch builds
 * a child copy of the sprite, masked by an exClipping strip. Update counts down a timer refilled
 * from m_frequency and starts CoroutineGlitch. For the glitch's duration the coroutine rolls
 * per-frame effects (a displaced strip, tint, alpha, scale, shear), waits a random frame time,
 * then undoes whatever it applied. m_glitching keeps two coroutines from overlapping. OnDisable
 * stops the coroutines, restores the base sprite, destroys the child and clears the references, so
 * the next OnEnable rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Glitch : MonoBehaviour
{
    [SerializeField]
    MinMaxRange m_frequency = new MinMaxRange(0.5f, 3.0f);
    [SerializeField]
    MinMaxRange m_duration = new MinMaxRange(0.5f, 1.0f);
    [SerializeField]
    MinMaxRange m_frameDuration = new MinMaxRange(0.05f, 0.1f);

    [SerializeField]
    float m_glitchChance = 1.0f;
    [SerializeField]
    MinMaxRange m_glitchHeight = new MinMaxRange(1.0f, 10.0f);

    [SerializeField]
    float m_alphaChance = 0.6f;
    [SerializeField]
    MinMaxRange m_alphaAmount = new MinMaxRange(0.4f, 0.8f);

    [SerializeField]
    float m_colourChance = 0.1f;
    [SerializeField]
    float m_glitchColourChance = 0.2f;

    [SerializeField]
    float m_scaleChance = 0.1f;
    [SerializeField]
    MinMaxRange m_scaleX = new MinMaxRange(0.6f, 0.9f);
    [SerializeField]
    MinMaxRange m_scaleY = new MinMaxRange(0.6f, 0.9f);

    [SerializeField]
    float m_shearChance = 0.1f;
    [SerializeField]
    MinMaxRange m_shear = new MinMaxRange(-0.2f, 0.2f);

    exSprite m_baseSprite;
    exSprite m_glitchSprite;
    exClipping m_glitchClip;

    float m_glitchTimer;

    bool m_glitching;

    Vector2 m_originalScale;

    public void StartGlitch()
    {
        // Coroutines cannot start on an inactive object. The running coroutine sets m_glitching
        // before its first yield, which blocks a second start.
        if (this.gameObject.activeInHierarchy && !m_glitching)
        {
            StartCoroutine(this.CoroutineGlitch(m_duration.GetRandom()));
        }
    }

    public void StartGlitch(float duration)
    {
        if (this.gameObject.activeInHierarchy && !m_glitching)
        {
            StartCoroutine(this.CoroutineGlitch(duration));
        }
    }

	/// <summary>
	/// Awake and OnEnable both run on first activation, so the null check keeps only one glitch
	/// child from being built.
	/// </summary>
	void Awake()
    {
		if (m_baseSprite == null)
        {
            InitGlitch();
        }
	}

    void OnEnable()
    {
        if (m_baseSprite == null)
        {
            InitGlitch();
        }
    }

    void InitGlitch()
    {
        m_baseSprite = GetComponent<exSprite>();

        if (m_baseSprite != null)
        {
            // The child carries both its sprite and its clipping component, and sits 0.01 units
            // along negative z from the base sprite.
            GameObject glitchObject = new GameObject("glitch", typeof(exSprite), typeof(exClipping));
            glitchObject.transform.parent = this.transform;
            glitchObject.transform.localPosition = Vector3.back * 0.01f;
            m_glitchSprite = glitchObject.GetComponent<exSprite>();

            m_glitchSprite.SetSprite(m_baseSprite.atlas, m_baseSprite.index);
            m_glitchSprite.offset = m_baseSprite.offset;
            m_glitchSprite.scale = m_baseSprite.scale;
            m_glitchSprite.useTextureOffset = m_baseSprite.useTextureOffset;
            m_glitchSprite.anchor = m_baseSprite.anchor;

            m_glitchClip = glitchObject.GetComponent<exClipping>();
            // The strip is 100 wide and 1 high to begin with. CoroutineGlitch rewrites its height
            // and vertical offset on every glitch frame.
            m_glitchClip.isDyanmic = true;
            m_glitchClip.width = 100.0f;
            m_glitchClip.height = 1.0f;
            m_glitchClip.offset = new Vector2(0.0f, 10.0f);

            m_glitchClip.AddPlane(m_glitchSprite.GetComponent<exPlane>());
            m_glitchSprite.gameObject.SetActive(false);
        }
        // Update counts this timer down before the first automatic glitch.
        m_glitchTimer = m_frequency;
    }

	void Update()
    {
        if (m_glitchSprite == null || m_baseSprite == null)
        {
            return;
        }

        if (m_glitchSprite != null && m_baseSprite != null)
        {
            // Recopies the atlas frame every Update so the glitch copy follows the base sprite's
            // animation.
            m_glitchSprite.SetSprite(m_baseSprite.atlas, m_baseSprite.index);
        }

        // A zero frequency range turns off automatic glitches; StartGlitch still works.
        if (!m_frequency.IsZero())
        {
            m_glitchTimer -= Time.deltaTime;
            // The timer keeps running below zero while a glitch plays. The next glitch then starts
            // on the first Update after the current one ends.
            if (m_glitchTimer <= 0.0f && !m_glitching)
            {
                m_glitching = true;
                StartCoroutine(this.CoroutineGlitch(m_duration.GetRandom()));
                m_glitchTimer = m_frequency.GetRandom();
            }
        }
	}

    IEnumerator CoroutineGlitch(float duration)
    {
        m_glitching = true;

        bool glitched = false;
        bool coloured = false;
        bool alphaed = false;
        bool scaled = false;
        bool sheared = false;

        // The scale is captured once per glitch and restored after every frame that changed it.
        m_originalScale = m_baseSprite.scale;

        // Real time is used, so the length of a glitch ignores Time.timeScale.
        float glitchEnd = Time.realtimeSinceStartup + duration;
        while (Time.realtimeSinceStartup < glitchEnd)
        {
            // Random.value lies in 0..1, so a chance of 1.0 shows the strip on every frame and 0
            // almost never.
            if (UnityEngine.Random.value <= m_glitchChance)
            {
                glitched = true;
                m_glitchSprite.gameObject.SetActive(true);
                // The strip shifts sideways by up to half the sprite width in either direction.
                m_glitchSprite.offset = new Vector2(UnityEngine.Random.Range(-m_glitchSprite.width * 0.5f, m_glitchSprite.width * 0.5f), m_glitchSprite.offset.y);
                // The integer Range excludes its maximum, so a sprite 32 high gets a strip offset
                // of 0 to 31.
                m_glitchClip.offset = new Vector2(0.0f, UnityEngine.Random.Range(0, (int)m_glitchSprite.height));
                m_glitchClip.height = Mathf.RoundToInt(m_glitchHeight.GetRandom());
                if (UnityEngine.Random.value <= m_glitchColourChance)
                {
                    m_glitchSprite.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 1.0f);
                }
                else
                {
                    m_glitchSprite.color = Color.white;
                }
            }
            // Colour is rolled before alpha, so an alpha roll on the same frame applies to the new
            // random colour.
            if (UnityEngine.Random.value <= m_colourChance)
            {
                coloured = true;
                m_baseSprite.color = new Color(UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, 1.0f);
            }
            if (UnityEngine.Random.value <= m_alphaChance)
            {
                alphaed = true;
                m_baseSprite.color = m_baseSprite.color.WithAlpha(m_alphaAmount.GetRandom());
            }
            if (UnityEngine.Random.value <= m_scaleChance)
            {
                scaled = true;
                if (UnityEngine.Random.value > 0.5f)
                {
                    m_baseSprite.scale = new Vector2(m_scaleX.GetRandom(), m_originalScale.y);
                }
                else
                {
                    m_baseSprite.scale = new Vector2(m_originalScale.x, m_scaleY.GetRandom());
                }
            }
            if (UnityEngine.Random.value <= m_shearChance)
            {
                sheared = true;
                m_baseSprite.shear = Vector2.right * m_shear.GetRandom();
            }

            yield return Wait.WaitForTime(this, m_frameDuration.GetRandom());

            // Each frame's effects are undone before the next roll, so changes never stack across
            // frames.
            if (glitched)
            {
                m_glitchSprite.gameObject.SetActive(false);
            }
            if (alphaed)
            {
                m_baseSprite.color = m_baseSprite.color.WithAlpha(1.0f);
            }

            // Resetting to Color.white also restores alpha to 1. This runs after the alpha reset,
            // so a coloured frame always ends fully white.
            if (coloured)
            {
                m_baseSprite.color = Color.white;
            }
            if (scaled)
            {
                m_baseSprite.scale = m_originalScale;
            }
            if (sheared)
            {
                m_baseSprite.shear = Vector2.zero;
            }
            glitched = false;
            alphaed = false;
            coloured = false;
            scaled = false;
            sheared = false;
        }

        m_glitching = false;
    }

    void OnDisable()
    {
        // During shutdown the child and sprite are left as they are.
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }

        StopAllCoroutines();

        // A glitch cut off mid-frame would otherwise leave the base sprite tinted, scaled or
        // sheared.
        if (m_glitching && m_baseSprite != null)
        {
            m_glitching = false;
            m_glitchSprite.gameObject.SetActive(false);
            m_baseSprite.color = m_baseSprite.color.WithAlpha(1.0f);
            m_baseSprite.color = Color.white;
            m_baseSprite.scale = m_originalScale;
            m_baseSprite.shear = Vector2.zero;
        }

        if (m_glitchSprite != null)
        {
            DestroyObject(m_glitchSprite.gameObject);
        }
        // With these cleared, OnEnable sees a null base sprite and rebuilds the child.
        m_glitchSprite = null;
        m_glitchClip = null;
        m_baseSprite = null;
    }
}

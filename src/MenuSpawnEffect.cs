/*
 * Plays a short appear animation whenever the object is enabled or the effect is requested. After
 * one frame it measures the object's bounds and shows a pooled pixel sprite stretched across them.
 * It hides the object at zero scale, then after 0.13 s removes the sprite and shows the object
 * squashed and then stretched about the bounds center, 0.15 s each. The coroutine and
 * CleanupCoroutines share the sprite, the saved position, the saved scale and the running flag.
 * Because of that, stopping at any point can despawn the sprite and restore the rest pose.
 */
using System.Collections;
using UnityEngine;

public class MenuSpawnEffect : MonoBehaviour
{
    [SerializeField]
    private float m_width = 0.0f;

    [SerializeField]
    private Color m_colour = Color.white;

    private bool m_coroutineRunning = false;

    private GameObject m_pixelSprite;

    private Vector3 m_originalPos = Vector2.zero;
    private Vector3 m_cachedPos = Vector2.zero;
    private Vector3 m_originalScale = Vector3.one;

    public void PlaySpawnEffect()
    {
        // Stopping first and then cleaning up restores the rest position and scale before the new
        // run records m_originalPos, so a restart mid-tween does not save a squashed pose as the
        // original.
        StopAllCoroutines();
	    CleanupCoroutines ();
        StartCoroutine(CoroutineAnimAppear());
    }

    private void MsgPlaySpawnEffect()
    {
        PlaySpawnEffect();
    }

    void OnEnable()
    {
        // Captured here only, so the scale the object has when enabled is what every tween
        // multiplies and what cleanup restores.
        m_originalScale = transform.localScale;
        PlaySpawnEffect();
    }

    void OnDisable()
    {
        StopAllCoroutines();
	    CleanupCoroutines ();
    }

    private IEnumerator CoroutineAnimAppear()
    {
        m_pixelSprite = null;
        m_coroutineRunning = true;

        m_originalPos = transform.position;
        m_cachedPos = m_originalPos;

        // Bounds are measured at the end of the frame rather than at the moment the effect starts.
        yield return new WaitForEndOfFrame();

        Vector2 center = transform.position;
        float width = m_width;
        {
            // Starts as a unit box at the pivot, so with no renderers and m_width <= 0 the width
            // falls back to 1 and the center to the object's position.
            Bounds bounds = new Bounds(transform.position, Vector3.one);
            if (renderer != null)
            {
                bounds.Encapsulate(renderer.bounds);
            }
            for (int index = 0; index < transform.childCount; ++index)
            {
                Transform childTransform = transform.GetChild(index);
                // Only direct children that are active themselves add to the bounds.
                if (childTransform != null && childTransform.renderer != null && childTransform.gameObject.activeSelf == true)
                {
                    bounds.Encapsulate(childTransform.renderer.bounds);
                }
            }
            center = bounds.center;
            if (width <= 0.0f)
            {
                width = bounds.size.x;
            }
        }

        m_pixelSprite = ExtentionsMethodsPool.SpawnBegin(Singleton<Constants>.Get.m_prefabPixelSprite, center);
        m_pixelSprite.transform.parent = transform.parent;
        // The flash is 1.5 times the measured width; for example, a width of 4 gives an x scale of
        // 6.
        m_pixelSprite.transform.localScale = new Vector3(width * 1.5f, 1.0f, 1.0f);
        ExtentionsMethodsPool.SpawnFinalize(m_pixelSprite);
        exSprite pixelSpriteComponent =m_pixelSprite.GetComponent<exSprite>();
        if (Singleton<SystemLevel>.HasInstance() == true)
        {
            pixelSpriteComponent.renderCamera = SystemLevel.GetCameraGUI();
        }
        pixelSpriteComponent.color = m_colour;

        // Zero scale hides the object while the flash is showing.
        transform.localScale = Vector3.zero;

        yield return new WaitForSeconds(0.13f);

        ExtentionsMethodsPool.Despawn(m_pixelSprite);
        m_pixelSprite = null;

        // Re-read after the wait so the pivot shift is based on wherever the object is now.
        m_originalPos = transform.position;
        Vector2 offset = center - (Vector2)m_originalPos;
        const float tweenWidth = 0.8f;
        const float tweenScale = 1.25f;
        Vector3 scale = new Vector3(m_originalScale.x * tweenWidth, m_originalScale.y * tweenScale, m_originalScale.z);
        Vector2 scaledOffset = offset;
        scaledOffset.Scale(scale);

        // Shifts the pivot so the bounds center stays roughly in place while scaling. With an
        // offset of (1,0) and a unit original scale, the scale (0.8,1.25) gives a scaledOffset of
        // (0.8,0) and a move of (0.2,0).
        transform.Translate(offset - scaledOffset);

        transform.localScale = scale;

        yield return new WaitForSeconds(0.15f);

        // Undoes the previous shift before the next pose is worked out from the unshifted
        // position.
        transform.Translate(scaledOffset - offset);

        m_originalPos = transform.position;
        offset = center - (Vector2)m_originalPos;
        const float tweenWidth2nd = 1.125f;
        const float tweenScale2nd = 0.9f;
        scale = new Vector3(m_originalScale.x * tweenWidth2nd, m_originalScale.y * tweenScale2nd, m_originalScale.z);
        scaledOffset = offset;
        scaledOffset.Scale(scale);

        transform.Translate(offset - scaledOffset);
        
        transform.localScale = scale;

        yield return new WaitForSeconds(0.15f);

        transform.Translate(scaledOffset - offset);

        // Kept current so the final cleanup puts the object back at its resting position.
        m_originalPos = transform.position;
        offset = center - (Vector2)m_originalPos;

        CleanupCoroutines();
        
        yield break;
    }

	/// <summary>
	/// Acts only while a run is marked active, which also covers a run stopped partway. It despawns
	/// any live flash and resets position and scale.
	/// </summary>
	private void CleanupCoroutines() {
        if (m_coroutineRunning == true)
	    {
		    if (m_pixelSprite != null)
		    {
			    ExtentionsMethodsPool.Despawn(m_pixelSprite);
		    }

            transform.position = m_originalPos;
            transform.localScale = m_originalScale;

            m_coroutineRunning = false;
        }
    }
}

/*
 * Pooled holder for spawned group members that despawns itself once it has no children or none of
 * them is active. A coroutine started on enable checks this every 2 seconds. Disabling stops it,
 * so a reused container starts a fresh check.
 */
using UnityEngine;
using System.Collections;

public class SpawnGroupContainer : MonoBehaviour 
{
    void OnEnable()
    {
        StartCoroutine(CoroutineCheckChildren());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator CoroutineCheckChildren()
    {
        while (true)
        {
            yield return Wait.WaitForTime(this, 2);

            // no children, despawn self
            if (transform.childCount == 0)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
                break;
            }

            bool hasActiveChild = false;
            for (int i = 0; i < transform.childCount; i++)
            {
                // Ends true only when an active child is found, since the loop breaks on the first
                // one.
                hasActiveChild = transform.GetChild(i).gameObject.activeSelf;
                if (hasActiveChild)
                {
                    break;
                }
            }

            if (!hasActiveChild)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
                break;
            }
        }
    }
}

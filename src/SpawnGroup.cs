using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One weighted entry in a SpawnGroup. Each offset, angle and scale range is rolled again for every
/// instance spawned.
/// </summary>
[System.Serializable]
public class SpawnItem
{
    [HideInInspector] public GameObject m_object;
    /// <summary>
    /// This is a relative weight, not a percentage. It only counts while its object is unlocked.
    /// </summary>
    [HideInInspector] public float m_chance = 100;

    public MinMaxRange m_offsetX = new MinMaxRange(0);
    public MinMaxRange m_offsetY = new MinMaxRange(0);
    public MinMaxRange m_angle = new MinMaxRange(0);
    public MinMaxRange m_scaleX = new MinMaxRange(1);
    public MinMaxRange m_scaleY = new MinMaxRange(1);
}

// Just a group for things to spawn, not a spawner
// will be different to spawner where we need it to keep checking if we can spawn things
// these spawn once and don't care after
public class SpawnGroup : MonoBehaviour
{
    public List<SpawnItem> m_items;
    public float m_totalChance;
    public MinMaxRange m_numToSpawn = new MinMaxRange(1);

    public bool m_spawnAll;
     
    public AudioCue m_soundOnSpawn;

    public int GetNumToSpawn()
    {
        return Mathf.RoundToInt(m_numToSpawn.GetRandom());
    }
    
    void SpawnInternal(SpawnItem item)
    {
        var instance = ExtentionsMethodsPool.SpawnBegin(item.m_object, (Vector2)transform.position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom()), transform.rotation);
        instance.transform.eulerAngles += Vector3.forward * item.m_angle.GetRandom();
        instance.transform.localScale = new Vector3(item.m_scaleX.GetRandom(), item.m_scaleY.GetRandom(), 1);

        // The instance is parented beside this group, not under it.
        instance.transform.parent = transform.parent;
        ExtentionsMethodsPool.SpawnFinalize(instance);        
    }

    void Start()
    {
        UpdateChances();

        // quick and hacky, we don't get the parameters of how we called this outside of this script, so can't instantiate as group here, easy (maybe) fix, then this can return all objects, and have added similar count 
        if(m_spawnAll)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                SpawnInternal(m_items[i]);
            }
        }
        else
        {
            // Uses the count rolled by UpdateChances just above, so the rolling must come first.
            for(int i = 0; i < (int)m_numToSpawn; i++)
            {
                SpawnItem item = GetSpawnItemInternal();
                if (item != null)
                {
                    SpawnInternal(item);
                }
            }
        }
    }

    GameObject InstaniateGroupInternal(SpawnItem item, Vector3 position, Quaternion rotation, Transform parent)
    {
        var instance = ExtentionsMethodsPool.SpawnBegin(
            item.m_object, 
            (Vector2)position + new Vector2(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom()), 
            rotation);

        if (instance != null)
        {
            instance.transform.eulerAngles += Vector3.forward * item.m_angle.GetRandom();
            instance.transform.localScale = new Vector3(item.m_scaleX.GetRandom(), item.m_scaleY.GetRandom(), 1);

            if (parent)
            {
                instance.transform.parent = parent;
            }

            ExtentionsMethodsPool.SpawnFinalize(instance);
        }
        return instance;
    }

    public GameObject InstantiateGroup(Vector3 position, Quaternion rotation, Transform parent)
    {
        UpdateChances();

        GameObject container = null;
        // i should really turn this into its own thing i think, like a spawn group container or something, instead of having to do the weird children checks
        if (m_spawnAll && m_items.Count > 1 || !m_spawnAll && (int)m_numToSpawn > 1)
        {
            container = ExtentionsMethodsPool.Spawn(Singleton<Constants>.Get.m_spawnGroupContainer, position, rotation, parent);
        }

        if (m_soundOnSpawn && Singleton<SystemAudio>.HasInstance())
        {
            m_soundOnSpawn.Play();
        }

        if (m_spawnAll)
        {
            for (int i = 0; i < m_items.Count; i++)
            {
                // With no container, the first item is returned and any later items are never
                // spawned. That only works because no container means the count is 1.
                var instance = InstaniateGroupInternal(m_items[i], position, rotation, container ? container.transform : null);

                if (container == null)
                {// theres only one, so return it, don't make a container...
                    return instance;
                }
            }
        }
        else
        {
            for (int i = 0; i < (int)m_numToSpawn; i++)
            {
                SpawnItem item = GetSpawnItemInternal();
                var instance = item != null ? InstaniateGroupInternal(item, position, rotation, container ? container.transform : null) : null;

                if (container == null)
                {// theres only one, so return it, don't make a continaer...
                    return instance;
                }
            }
        }

        return container;
    }
    // same as above in terms of recycle I beleive
    void Update()
    {
        // no children, despawn self
        if (m_spawnAll || !(m_numToSpawn.IsZero()))
        {
            if (transform.childCount == 0)
            {
                ExtentionsMethodsPool.Despawn(gameObject);
            }
        }
    }

    /// <summary>
    /// Rerolls the spawn count and totals the weights of unlocked items.
    /// </summary>
    public void UpdateChances()
    {
        m_numToSpawn.Randomise();
        
        m_totalChance = 0;
        foreach (SpawnItem item in m_items)
        {
            if (SystemUnlocks.GetLocked(item.m_object))
            {
                continue;
            }

            m_totalChance += item.m_chance;
        }

        // If the total is zero, it is forced to 1 so Random.Range has a range. The picker then
        // finds no item and returns null.
        if (m_totalChance <= 0)
        {
            m_totalChance = 1;
        }
    }

    // Mainly for groups that instantiate themselves, calling their group subsequently
    public GameObject GetObject()
    {
        UpdateChances();

        // Uses half-open matching with `<` against a running sum. For example, weights 30 and 70
        // with a roll of 45 pick the second item.
        float range = UnityEngine.Random.Range(0.0f, m_totalChance);

        float current = 0;

        foreach(SpawnItem item in m_items)
        {
            if(SystemUnlocks.GetLocked(item.m_object))
            {
                continue;
            }

            current += item.m_chance;

            if(range < current) // find object to spawn
            {
                // simple "use only one random asset" for best fitting, assuming user is smart and gave us a blank item, handle that seperately...
                // Allow more than one group of the same type to be used (may not be a best fit for all uses here, also maybe a danger of stack over flow)
                SpawnGroup asGroup = item.m_object.GetComponent<SpawnGroup>();
                if (asGroup != null)
                {
                    // Nested groups recurse with no depth limit, so a group that reaches itself
                    // recurses without end.
                    return asGroup.GetObject();
                }
                
                return item.m_object;
            }
        }
        
        return null;
    }

    public SpawnItem GetSpawnItem()
    {
        UpdateChances();

        return GetSpawnItemInternal();
    }
    
    // this requires calling on itself to instantiate what it wants
    public GameObject[] InstantiateObjects( Vector3 position, Quaternion rotation)
    {
        UpdateChances();

        int numToSpawn = Mathf.RoundToInt(m_numToSpawn.GetRandom());

        GameObject[] objs = new GameObject[numToSpawn];

        for(int i = 0; i < numToSpawn; i++)
        {
            SpawnItem item = GetSpawnItemInternal();
            
            // One failed pick discards the whole batch, including instances already spawned.
            if(item == null) return null;
            
            var instance = ExtentionsMethodsPool.Spawn(item.m_object, position + new Vector3(item.m_offsetX.GetRandom(), item.m_offsetY.GetRandom(), 0), rotation);
            instance.transform.eulerAngles += Vector3.forward * item.m_angle.GetRandom();
            instance.transform.localScale = new Vector3(item.m_scaleX.GetRandom(), item.m_scaleY.GetRandom(), 1);
            objs[i] = instance;
        }

        return objs;
    }

    /// <summary>
    /// Relies on m_totalChance from an earlier UpdateChances call, so callers must refresh it
    /// first.
    /// </summary>
    SpawnItem GetSpawnItemInternal()
    {
        float range = UnityEngine.Random.Range(0.0f, m_totalChance);

        float current = 0;

        foreach(SpawnItem item in m_items)
        {
            if(SystemUnlocks.GetLocked(item.m_object))
            {
                continue;
            }

            current += item.m_chance;

            if(range < current) // find object to spawn
            {
                SpawnGroup asGroup = item.m_object.GetComponent<SpawnGroup>();
                if (asGroup != null)
                {
                    return asGroup.GetSpawnItem();
                }	
                return item;
            }
        }
        
        return null;
    }
}

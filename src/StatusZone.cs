/*
 * Trigger zone that applies its Status to Players inside it and removes it when they leave.
 * Trigger callbacks collect players into one set. FixedUpdate compares that set with the previous
 * step's set, adds the status to newcomers the source can damage, and removes it from those gone,
 * then swaps the sets. A per-spawn source name means only this zone's entries are removed. Damage
 * can be toggled by animation events. Switching it off, disabling or destroying the zone strips
 * the status from every player it touched.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StatusZone : MonoBehaviour
{
    /// <summary>
    /// Shared by all zones; each OnSpawn takes the next value to build a source name, so 7 gives
    /// "7zn".
    /// </summary>
    static int s_uid = 0;

    [SerializeField] Status m_status;
    bool m_damageOn;
    DamageSource m_damageSource;
    string m_sourceName;

    /// <summary>
    /// -1 sets every bit, so by default every layer counts.
    /// </summary>
    [SerializeField] LayerMask m_layerMask = -1;

    [SerializeField] bool m_collisionOnAtStart = true;

    HashSet<Player> m_playersInZone = new HashSet<Player>();
    /// <summary>
    /// Players seen in the previous step; these are the ones whose status is removed on leaving or
    /// in Clear.
    /// </summary>
    HashSet<Player> m_playersInZoneCached = new HashSet<Player>();

    /// <summary>
    /// Objects registered through MsgRegisterStayCallback to receive stay notifications.
    /// </summary>
    List<GameObject> m_collideCallbacks = new List<GameObject>();

    static readonly string STRING_SOURCE_NAME = "{0}zn";
    static readonly string STR_MSGENTERSTATUSZONE = "MsgEnterStatusZone";

    public Status GetStatus()
    {
        return m_status;
    }

    /// <summary>
    /// Resets per-use state; m_sourceName is left unchanged here.
    /// </summary>
    void Recycle(GameObject prefab)
    {
        m_damageOn = false;
        m_damageSource = null;

        m_playersInZone.Clear();
        m_playersInZoneCached.Clear();
    }

    void Start()
    {
        OnSpawn();        
    }

    void OnSpawn()
    {
        m_damageOn = m_collisionOnAtStart;
        s_uid++;
        m_sourceName = string.Format(STRING_SOURCE_NAME, s_uid);
    }

    public DamageSource GetSource()
    {
        return m_damageSource;
    }

    public void MsgSetSpawner(DamageSource source) // we could check player id of source vs player id of target to set buff
    {
        m_damageSource = source;
        // Marks this zone as the source's m_source and resets damage to the start setting.
        m_damageSource.m_source = gameObject;
        m_damageOn = m_collisionOnAtStart;
    }

    public void AnimDamageOn()
    {
        m_damageOn = true;
    }

    public void AnimDamageOff()
    {
        m_damageOn = false;

        Clear();
    }

    void Clear()
    {
        // During shutdown, no status removal is attempted and both sets are left as they are.
        if (SystemMain.GetShutdownInProgress())
        {
            return;
        }

        foreach(var player in m_playersInZoneCached)
        {
            player.RemoveStatus(m_sourceName);
        }
        m_playersInZoneCached.Clear();
        m_playersInZone.Clear();
    }

    void OnDisable()
    {
        Clear();
    }

    void OnDestroy()
    {
        Clear();
    }

    void FixedUpdate()
    {
        foreach (var player in m_playersInZone)
        {
            // A player still in the zone is already in the cached set, so the status is added only
            // on its first step of contact.
            if (m_playersInZoneCached.Contains(player) == false &&
                player.GetHealthComponent().CanDamage(m_damageSource))
            {
                player.AddStatus(m_status, m_damageSource, m_sourceName);
                player.gameObject.SendMessage(STR_MSGENTERSTATUSZONE, m_damageSource, SendMessageOptions.DontRequireReceiver);
            }
        }

        foreach (var player in m_playersInZoneCached)
        {
            if (m_playersInZone.Contains(player) == false)
            {
                player.RemoveStatus(m_sourceName);
            }
        }

        // Swap/Clear
        Utils.Swap(ref m_playersInZone, ref m_playersInZoneCached);
        // After the swap, the old cached set is emptied to collect the next step's contacts.
        m_playersInZone.Clear();

        // remove callbacks to anythign no longer there (not removed manually)
        for (int i = m_collideCallbacks.Count - 1; i >= 0; i--)
        {
            // Walks backwards so RemoveAt does not shift unvisited entries; destroyed objects
            // compare equal to null.
            if (m_collideCallbacks[i] == null)
            {
                m_collideCallbacks.RemoveAt(i);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        OnColliding(other);
    }

    void OnTriggerStay(Collider other)
    {
        OnColliding(other);
    }

    void OnColliding(Collider other)
    {
        if (m_damageOn == false)
            return;

        if (other.gameObject == null)
            return;

        if (Utils.IsInLayerMask(other.gameObject, m_layerMask) == false)
            return;
        
        // Objects whose root is the source's owner, owner player or source player's object are
        // ignored, so the zone never affects whoever created it.
        if (m_damageSource != null)
        {
            // Don't affect source
            GameObject damageSource = other.transform.root.gameObject;
            if (damageSource == m_damageSource.m_sourceOwner || damageSource == m_damageSource.m_sourceOwnerPlayer)
            {
                return;
            }

            if (m_damageSource.m_sourcePlayer != null && damageSource == m_damageSource.m_sourcePlayer.GameObject)
            {
                return;
            }
        }
        
        // Only a Player component on the colliding object itself is tracked, not one on its
        // parents.
        Player player = other.gameObject.GetComponent<Player>();

        if (player != null)
        {
            m_playersInZone.Add(player);
        }

        // Registered objects get the stay message sent up their hierarchy on every enter and stay
        // contact.
        if(m_collideCallbacks.Exists(x => x == other.gameObject))
        {
            other.gameObject.SendMessageUpwards(Constants.MSG_ONDAMAGESTAY, gameObject);
        }
    }

    void MsgRegisterStayCallback(GameObject obj)
    {
        if(m_collideCallbacks.Exists(x => x == obj) == false)
        {
            m_collideCallbacks.Add(obj);
        }
    }
}

/*
 * Runs three rounds of picking shared starting monsters from a ring of slots. Start fills the
 * slots with unlocked starting monsters. In each Select state, UpdatePointer moves a pointer
 * toward the nearest free slot, nudged by every active player's stick, and after a fixed time
 * locks that slot in and advances to the next state. Selected gives the three picks to every
 * active player, and Finished loads the game scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuMonsterSelect : MonoBehaviour
{
    [SerializeField]
    private float           m_chooseTime = 2f;
    [SerializeField]
    private GameObject      m_pointer;
    [SerializeField]
    private exSprite[]      m_monsters;
    [SerializeField]
    private exSprite[]      m_monstersSelected;
    [SerializeField]
    private GameObject[]    m_arrows;
    [SerializeField]
    private float           m_playerInfluenceDist = 10f;

    private MenuStateMachine    m_states;
    /// <summary>
    /// Runs parallel to m_monsters: entry i is the prefab in slot i, or null when that slot is
    /// empty, locked or already picked.
    /// </summary>
    private List<GameObject>    m_monsterObjs = new List<GameObject>();
    /// <summary>
    /// Holds the three picks, one per Select round; m_numMonstersSelected is the next free index.
    /// </summary>
    private GameObject[]        m_selectedMonsterObjs = new GameObject[3];
    private int                 m_numMonstersSelected;
    private Vector2             m_targetPos = Vector2.zero;
	
	private void Start()
    {
	    m_states = GetComponent<MenuStateMachine>();
	    m_states.SetDelegateOnEnterState(OnEnterState);
	    m_states.SetDelegateUpdateState(OnUpdateState);
	    m_states.SetDelegateOnExitState(OnExitState);

        // Spread the starting monsters evenly over the slots. Slot i gets a monster when the
        // running count reaches n. For example, with 6 slots and 3 monsters, n = 2, so slots 1, 3
        // and 5 are filled and the others stay empty.
        float n = (float)m_monsters.Length / (float)Singleton<Constants>.Get.m_startingMonsters.Length;
        float modifier = 0f;
        int index = 0;
        for (int i = 0; i < m_monsters.Length; ++i)
        {
            modifier++;
            if (modifier >= n)
            {
                modifier -= n;
                GameObject go = Singleton<Constants>.Get.m_startingMonsters[index];
                // A locked monster still uses up its starting-monster index, which leaves its slot
                // empty.
                if (!SystemUnlocks.GetLocked(go))
                {
                    m_monsterObjs.Add(go);
                    exSprite spr = go.GetComponent<exSprite>();
                    m_monsters[i].SetSprite(spr.atlas, spr.index);
                }
                else
                {
                    m_monsterObjs.Add(null);
                }
                
                index++;
            }
            else
            {
                m_monsterObjs.Add(null);
            }
            // Moves every slot to radius 45 along its current direction from the parent.
            m_monsters[i].transform.localPosition = m_monsters[i].transform.localPosition.normalized * 45f;
        }
	}
	
	private void Update()
    {
	
	}

    private void OnEnterState(int oldStateId, string oldState)
    {
        switch (m_states.GetStateName())
        {
        case "Select1":
        case "Select2":
        case "Select3":
            // With the target back at the origin, the pointer drifts toward the centre before the
            // next round.
            ResetPointer();
            break;

        case "Selected":
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                PlayerData pd = SystemPlayers.GetPlayer(i);
                if (pd.IsActive)
                {
                    // All active players share the same three starting monsters.
                    pd.GameData.SetStartingMonsters(m_selectedMonsterObjs);
                }
            }
            break;

        case "Finished":
            Application.LoadLevel("SceneGame");
            break;

        default:
            break;
        }
    }

    private void OnUpdateState(int stateId, string state)
    {
        switch (m_states.GetStateName())
        {
        case "Idle":
            break;

        case "Select1":
        case "Select2":
        case "Select3":
            if (UpdatePointer())
            {
                // Advancing by id needs Select1, Select2, Select3 and the state after them to have
                // consecutive ids.
                m_states.SetState(m_states.GetState() + 1);
            }
            break;

        default:
            break;
        }
    }

    private void OnExitState(int newStateId, string newState)
    {
        switch (m_states.GetStateName())
        {
        case "Intro":
            // The pointer's sine motion starts once Intro ends.
            m_pointer.GetComponent<SinMotion>().enabled = true;
            break;

        default:
            break;
        }
    }

    private void ResetPointer()
    {
        m_targetPos = Vector2.zero;
    }

    private bool UpdatePointer()
    {
        float minDist = float.MaxValue;
        int selection = -1;
        // Finds the nearest free slot by squared distance, which keeps the same order as plain
        // distance.
        for (int i = 0; i < m_monsters.Length; ++i)
        {
            if (m_monsterObjs[i] != null)
            {
                float dsq = (m_monsters[i].transform.position - m_pointer.transform.position).sqrMagnitude;
                if (dsq < minDist)
                {
                    minDist = dsq;
                    selection = i;
                }
            }
        }
        if (selection != -1)
        {
            // The eased value is (state time − 1) / m_chooseTime; with the default 2 seconds it is
            // 0 at 1 second and 1 at 3 seconds. The target therefore slides from the origin out to
            // the nearest slot.
            float easeTime = Utils.EaseCubic((m_states.GetStateTime() - 1f) / m_chooseTime);
            m_targetPos = m_monsters[selection].transform.position * easeTime;
            for (int i = 0; i < SystemPlayers.GetMaxPlayers(); ++i)
            {
                PlayerData pd = SystemPlayers.GetPlayer(i);
                // Players can steer only for the first m_chooseTime seconds. m_arrows is indexed
                // by player slot, so it needs an entry for each of GetMaxPlayers.
                if (pd.IsActive && m_states.GetStateTime() < m_chooseTime)
                {
                    Vector2 move = pd.GetInputMove();
                    if (Utils.NormalizeMag(ref move) > 0.1f)
                    {
                        m_arrows[i].SetActive(true);
                        m_arrows[i].transform.localRotation = Utils.GetDirectionRotation(move);
                        // The pushes from all steering players add up, and each is scaled by
                        // m_playerInfluenceDist.
                        m_targetPos += move * m_playerInfluenceDist;
                    }
                    else
                    {
                        m_arrows[i].SetActive(false);
                    }
                }
                else
                {
                    m_arrows[i].SetActive(false);
                }
            }

            Vector2 currPos = m_pointer.transform.position;
            // Each frame the pointer covers 3 × deltaTime of the gap to the target, about 5% at 60
            // fps, so it eases in rather than jumping; z is kept.
            currPos += (m_targetPos - (Vector2)m_pointer.transform.position) * Time.deltaTime * 3f;
            m_pointer.transform.position = new Vector3(currPos.x, currPos.y, m_pointer.transform.position.z);
            
            // With the defaults, the lock happens after 3 seconds in the state, on whichever slot
            // is nearest the pointer then.
            if (easeTime >= 1f && m_states.GetStateTime() > m_chooseTime + 1f)
            {
                m_monstersSelected[m_numMonstersSelected].SetSprite(m_monsters[selection].atlas, m_monsters[selection].index);
                m_selectedMonsterObjs[m_numMonstersSelected] = m_monsterObjs[selection];
                // Clearing the slot stops later rounds from picking it again.
                m_monsterObjs[selection] = null;
                m_numMonstersSelected++;
                return true;
            }
            return false;
        }
        else
        {
            // With no free slot this returns false every time, so the state never advances.
            Debug.LogError("BAD PROGRAMMING");
            return false;
        }
    }
}

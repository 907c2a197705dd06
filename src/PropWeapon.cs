/*
 * Runs a weapon pickup for heroes. OnPlayerCanAction starts activation from Inactive and returns
 * true only while the machine is in Active or Activate. OnAction, which is refused during
 * Activate, spends favour equal to the weapon cost and swaps the offered weapon for the hero's
 * weapon through ChangeWeapon. The prop then shows the weapon it got back, or despawns if none
 * came back. UpdateState shows the name and cost text only in Active, and drops to Deactivate in
 * any tick after no hero reported in.
 */
using UnityEngine;


//-----------------------------------------------------------------------
// Component
//-----------------------------------------------------------------------
public class PropWeapon : Prop
{
    /// <summary>
    /// Takes priority; otherwise the weapon comes from m_weapons' spawn item.
    /// </summary>
    [SerializeField] Weapon m_weapon = null;
    [SerializeField] SpawnGroup m_weapons = null;
    [SerializeField] TextMesh m_text = null;
    [SerializeField] TextMesh m_textCost = null;

    //runtime
    AnimStateMachine m_states = null;
    /// <summary>
    /// Set when a hero reports in and cleared every UpdateState.
    /// </summary>
    bool m_actionPossible = false;
    WeaponData m_weaponData = null;

    //-----------------------------------------------------------------------
    // Summary
    //-----------------------------------------------------------------------
    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        bool actionIndicatorActive = false;

        if (altButton || m_weaponData == null || actioner == null) { return false; }

        if (!actioner.IsHero) { return false; }

        m_actionPossible = true;

        // Any other state reports no indicator but still marks the action possible.
        if ((m_states.GetStateName() == "Active") || (m_states.GetStateName() == "Activate"))
        {
            actionIndicatorActive = true;
        }
        else if (m_states.GetStateName() == "Inactive")
        {
            m_states.SetState("Activate");
        }

        return actionIndicatorActive;
    }

    public override bool OnAction(Player actioner, bool altButton)
    {
        if (OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            if (m_states.GetStateName() == "Activate") { return false; }

            // A failed favour spend leaves both weapons unchanged.
            if (!actioner.GetPlayerData().SpendFavour(m_weaponData.GetCost()))
            {
                return false;
            }

            // The offered weapon becomes the one the hero drops; null means there is nothing left
            // to offer.
            m_weaponData = actioner.ChangeWeapon(m_weaponData);
            if (m_weaponData == null)
            {
                //last item, destoy propweapon since have no weapon to swap to
                gameObject.Despawn();
            }
            else
            {
                m_text.text = m_weaponData.GetDisplayName();
                // The cost text is hidden when the cost is zero.
                m_textCost.gameObject.SetActive(m_weaponData.GetCost() > 0);
                m_textCost.text = "f" + m_weaponData.GetCost();
            }

            return true;
        }

        return false;
    }

    //-----------------------------------------------------------------------
    // Internal
    //-----------------------------------------------------------------------
    void Start()
    {
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState(UpdateState);
        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateOnExitState(OnExitState);

        // Built at level 0 from whichever weapon source is set.
        m_weaponData = new WeaponData();
        if (m_weapon != null)
        {
            m_weaponData.Init(m_weapon, 0);
        }
        else
        {
            m_weaponData.Init(m_weapons.GetSpawnItem().m_object.GetComponent<Weapon>(), 0);
        }

        m_text.text = m_weaponData.GetDisplayName();
        m_text.gameObject.SetActive(false);
        m_textCost.text = "f" + m_weaponData.GetCost();
        m_textCost.gameObject.SetActive(false);
    }

    void UpdateState(int stateId, string stateName)
    {
        if (stateName == "Active")
        {
            m_text.gameObject.SetActive(true);
            m_textCost.gameObject.SetActive(m_weaponData.GetCost() > 0);

            // Unlike the other props, this uses SetState, so the change to Deactivate is immediate
            // rather than queued.
            if (!m_actionPossible)
            {
                m_states.SetState("Deactivate");
            }
        }
        else
        {
            m_text.gameObject.SetActive(false);
            m_textCost.gameObject.SetActive(false);
        }

        m_actionPossible = false;
    }

    void OnEnterState(int oldStateId, string oldStateName)
    {
    }

    void OnExitState(int newStateId, string newStateName)
    {
    }
}

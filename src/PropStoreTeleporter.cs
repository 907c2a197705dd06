/*
 * Runs a hero-only portal prop that charges gold or favour (chosen by m_costFavour), moves the
 * hero to the powerup room found in Start, plays the exit and enter animations, and despawns every
 * non-hero avatar into a ghost. OnPlayerCanAction sets the per-tick flags m_inRange and
 * m_actionPossible. UpdateState reads those flags, together with affordability, the current room,
 * locked doors and the statue flag set by MsgActivate, to queue AnimStateMachine states, then
 * clears both flags. OnEnterState and OnExitState show the action indicator and the favour flash
 * for the in-range states. OnAction starts the teleport coroutine only while the machine is
 * already in ActiveInRange.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


//-----------------------------------------------------------------------
// Component
//-----------------------------------------------------------------------
public class PropStoreTeleporter : Prop
{
    /// <summary>
    /// Both the affordability test and the amount spent; m_costFavour picks which currency.
    /// </summary>
    [SerializeField] private float m_cost = 15.0f;
    [SerializeField] private GameObject m_actionIndicator = null;
    [SerializeField] private GameObject m_textContainer = null;
    /// <summary>
    /// When true, activation also needs MsgActivate to have set m_goldStatueActivated, and only an
    /// affordable hero (m_actionPossible) counts as in range; when false, any hero counts
    /// (m_inRange).
    /// </summary>
    [SerializeField] bool m_requireGoldStatueActivation = true;

    [SerializeField] private exSpriteAnimClip m_playerExitToStoreAnim;
    [SerializeField] private exSpriteAnimClip m_playerEnterStoreAnim;

    [SerializeField] private bool m_costFavour = false;


    //runtime
    AnimStateMachine m_states = null;
    /// <summary>
    /// Set only when GetCanAction passes, and cleared at the end of every UpdateState, so it has to
    /// be re-reported each tick.
    /// </summary>
    bool m_actionPossible = false;
    /// <summary>
    /// Set for any hero that reports in, even one that can't afford the cost; also cleared every
    /// UpdateState.
    /// </summary>
    bool m_inRange = false;
    /// <summary>
    /// The last player to report in, which may be null or a non-hero; its Id picks the player whose
    /// favour display flashes.
    /// </summary>
    PlayerData m_actionerData = null;
    /// <summary>
    /// Cleared again on entering Activate, so each activation uses up one statue activation.
    /// </summary>
    bool m_goldStatueActivated = false;
    /// <summary>
    /// Resolved once in Start; while it is null the prop can never be used or activated.
    /// </summary>
    Room m_powerupRoom = null;

    //-----------------------------------------------------------------------
    // Summary
    //-----------------------------------------------------------------------
    public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
        if (altButton) { return false; }

        if (actioner == null) { return false; }

        if (!actioner.IsHero) { return false; }

        // Reads m_states, so this needs Start to have run first.
        if (m_states.GetStateName() == "Disabled") { return false; }

		if (m_powerupRoom == null) { return false; }

        if (!GetCanAfford(actioner)) { return false; }

        return true;
    }

    /// <summary>
    /// Records a hero as in range before checking whether it can act, which lets the
    /// InactiveInRange flash show for a hero who can't pay.
    /// </summary>
    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if ((actioner != null) && actioner.IsHero)
        {
            m_inRange = true;
        }

        // Stored before the check so the favour flash in OnEnterState has a player to target even
        // when GetCanAction fails.
        m_actionerData = actioner;
        if (!GetCanAction(actioner, altButton)) { return false; }

        m_actionPossible = true;

        return true;
    }

    public override bool OnAction(Player actioner, bool altButton)
    {
        if (OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            // Even when the check passes, the teleport waits until UpdateState has moved the
            // machine into ActiveInRange, so a first press in range does nothing.
            if (m_states.GetStateName() != "ActiveInRange") { return false; }
            StartCoroutine(CoroutineGoToStore(actioner));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Charges the cost, hides and moves the hero, despawns other avatars, then plays the enter
    /// animation, yielding between steps so animations and timed waits can finish.
    /// </summary>
    IEnumerator CoroutineGoToStore(Player hero)
    {
        if (m_powerupRoom == null || hero == null) { yield break; }

        // The cost is taken before any wait, so an interrupted coroutine still keeps the payment.
        if (m_costFavour)
        {
            hero.GetPlayerData().SpendFavour(m_cost);
        }
        else
        {
            hero.GetPlayerData().SpendGold(m_cost);
        }

        m_states.SetState("Action");

        PlayerData heroPlayerData = hero.GetPlayerData();

        exSpriteAnimation heroAnim = hero.GetComponent<exSpriteAnimation>();

        // DontRequireReceiver means a hero with no MsgEnterPortal handler raises no error.
        hero.SendMessage("MsgEnterPortal", SendMessageOptions.DontRequireReceiver);
        if (m_playerExitToStoreAnim)
        {
            heroAnim.AddAnimation(m_playerExitToStoreAnim);
            heroAnim.Play(m_playerExitToStoreAnim.name);
            // do-while yields at least one frame before the first IsPlaying check, so the clip has
            // started when it is tested.
            do
            {
                yield return Wait.ForEndOfFrame();
            }
            while (heroAnim.IsPlaying(m_playerExitToStoreAnim.name));
        }

        yield return Wait.ForTime(0.25f);

		// The hero is placed on the room's transform position before the level is told about the
		// teleport.
		hero.transform.position = m_powerupRoom.transform.position;
		SystemLevel.Get.OnTeleportToRoom(m_powerupRoom);

        //cloak character
        hero.gameObject.renderer.enabled = false;

        yield return Wait.ForTime(0.25f);

        //despawn avatars
        for (int playerId = 0; playerId < SystemPlayers.GetMaxPlayers(); ++playerId)
        {
            // Only slots that are not the hero and still have a live GameObject are despawned;
            // each one is replaced by a ghost.
            PlayerData playerData = SystemPlayers.GetPlayer(playerId);
            if ((playerData.IsHero == false) && (playerData.GameObject != null))
            {
                playerData.GameObject.Despawn();
                SystemLevel.Get.SpawnGhost(playerData, null);
            }
        }

        //uncloak character
        hero.gameObject.renderer.enabled = true;

        // Optional clip; when it is unset, MsgExitPortal is sent right after the hero is shown
        // again.
        if (m_playerEnterStoreAnim != null)
        {
            heroAnim.AddAnimation(m_playerEnterStoreAnim);
            heroAnim.Play(m_playerEnterStoreAnim.name);
            do
            {
                yield return Wait.ForEndOfFrame();
            }
            while (heroAnim.IsPlaying(m_playerEnterStoreAnim.name));
        }

        hero.SendMessage("MsgExitPortal", SendMessageOptions.DontRequireReceiver);
        yield break;
    }

    //-----------------------------------------------------------------------
    // Internal
    //-----------------------------------------------------------------------
    void Start()
    {
        // Binds the state machine callbacks; later code reads m_states without null checks, so an
        // AnimStateMachine on the same object is required.
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState(UpdateState);
        m_states.SetDelegateOnEnterState(OnEnterState);
        m_states.SetDelegateOnExitState(OnExitState);

        // Dereferenced unconditionally, so m_textContainer must be assigned; this class never
        // shows it again.
        m_textContainer.SetActive(false);
        if (m_actionIndicator)
        {
            m_actionIndicator.SetActive(false);
        }

        if (GetRoom() != null)
        {
            // Without a room, m_powerupRoom stays null and the prop is permanently unusable.
            m_powerupRoom = GetRoom().FindPowerupRoom(null);
        }
    }

    /// <summary>
    /// Inclusive test: with a cost of 15, a balance of exactly 15 can pay.
    /// </summary>
    private bool GetCanAfford(PlayerData data)
    {
        if (m_costFavour)
        {
            return (data.Favour >= m_cost);
        }
        else
        {
            return (data.Gold >= m_cost);
        }
    }

    /// <summary>
    /// With no hero in the level, canActivate and canDeactivate both stay false, so only the door
    /// lock checks can change the state.
    /// </summary>
    void UpdateState(int stateId, string stateName)
    {
        PlayerData heroPlayerData = SystemLevel.GetHeroPlayerData();

        bool canActivate = false;
        bool canDeactivate = false;
        if (heroPlayerData != null)
        {
            // For example, gold 20, cost 15, current room, a room found and the statue used gives
            // true; the same case without the statue gives false only when the statue is required.
            canActivate = GetCanAfford(heroPlayerData) && IsCurrentRoom() && m_powerupRoom != null && (m_goldStatueActivated || !m_requireGoldStatueActivation);
            // Ignores the statue flag, so clearing m_goldStatueActivated on Activate does not
            // knock an already active portal back down.
            canDeactivate = !GetCanAfford(heroPlayerData) || !IsCurrentRoom() || m_powerupRoom == null;
        }

        switch (stateName)
        {
            case "Inactive":
                // Locked doors queue Disabled, but the activation checks below still run in the
                // same tick.
                if (GetRoom() != null && GetRoom().GetDoorsLocked())
                {
                    m_states.QueueState("Disabled");
                }

                if (canActivate)
                {
                    m_states.QueueState("Activate");
                }
                else
                {
                    // With the statue required, only an affordable hero counts as in range;
                    // otherwise any nearby hero does.
                    if ((m_actionPossible && m_requireGoldStatueActivation) || (m_inRange && !m_requireGoldStatueActivation))
                    {
                        m_states.QueueState("InactiveInRange");
                    }
                }
                break;

            case "InactiveInRange":
                if (GetRoom() != null && GetRoom().GetDoorsLocked())
                {
                    m_states.QueueState("Disabled");
                }

                if (canActivate)
                {
                    m_states.QueueState("Activate");
                }
                else
                {
                    if ((!m_actionPossible && m_requireGoldStatueActivation) || (!m_inRange && !m_requireGoldStatueActivation))
                    {
                        m_states.QueueState("Inactive");
                    }
                }
                break;

            case "Active":
                if (GetRoom() != null && GetRoom().GetDoorsLocked())
                {
                    m_states.QueueState("Disabled");
                }

                // An active portal is raised to ActiveInRange only while a hero who can act keeps
                // reporting in each tick.
                if (m_actionPossible)
                {
                    m_states.QueueState("ActiveInRange");
                }

                if (canDeactivate)
                {
                    m_states.QueueState("Deactivate");
                }
                break;

            case "ActiveInRange":
                if (GetRoom() != null && GetRoom().GetDoorsLocked())
                {
                    m_states.QueueState("Disabled");
                }

                if (!m_actionPossible)
                {
                    m_states.QueueState("Active");
                }

                if (canDeactivate)
                {
                    m_states.QueueState("Deactivate");
                }
                break;

            case "Disabled":
                // Leaving Disabled needs a room whose doors are unlocked; the state then drops to
                // Inactive, not Active.
                if (GetRoom() != null && !GetRoom().GetDoorsLocked())
                {
                    m_states.QueueState("Inactive");
                }
                break;

            default:
                break;
        }

        // Cleared after every tick, so the in-range states fall back as soon as players stop
        // reporting.
        m_actionPossible = false;
        m_inRange = false;
    }

    private void OnEnterState(int oldStateId, string oldStateName)
    {
        switch (m_states.GetStateName())
        {
            // Each activation consumes the statue activation, so a later reactivation needs
            // another MsgActivate when the statue is required.
            case "Activate":

                //reset activation
                m_goldStatueActivated = false;

                break;

            case "InactiveInRange":

                if (m_actionerData != null)
                {
                    SystemLevel.GetGUI().FlashFavourStart(m_actionerData.Id);
                }

                break;

            case "ActiveInRange":

                if (m_actionIndicator)
                {
                    m_actionIndicator.SetActive(true);
                }

                if (m_actionerData != null)
                {
                    SystemLevel.GetGUI().FlashFavourStart(m_actionerData.Id);
                }

                break;

            default:
                break;
        }
    }

    private void OnExitState(int newStateId, string newStateName)
    {
        // Switches on the machine's current state name rather than newStateName; the cases mirror
        // OnEnterState so the indicator and flash are turned off again.
        switch (m_states.GetStateName())
        {
            case "InactiveInRange":

                if (m_actionerData != null)
                {
                    SystemLevel.GetGUI().FlashFavourStop(m_actionerData.Id);
                }

                break;

            case "ActiveInRange":

                if (m_actionIndicator != null)
                {
                    m_actionIndicator.SetActive(false);
                }

                if (m_actionerData != null)
                {
                    SystemLevel.GetGUI().FlashFavourStop(m_actionerData.Id);
                }

                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Found by name through Unity messaging; it only sets the statue flag that UpdateState reads.
    /// </summary>
    private void MsgActivate()
    {
        m_goldStatueActivated = true;
    }
}

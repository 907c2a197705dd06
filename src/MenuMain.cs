/*
 * Runs the title and main menu through a MenuStateMachine. The title screen waits for a button,
 * the title loop counts toward attract mode, and the menu buttons send MsgStart, MsgOptions,
 * MsgCredits or MsgQuit to change state or to exit. Re-enabling the object sends the machine back
 * to state 0 and then on to TitleIntro.
 */
using UnityEngine;

public class MenuMain : MonoBehaviour
{
    private MenuStateMachine    m_states;
    [SerializeField]
    private float               m_attractModeDelay = 10f;
    private float               m_attractModeTimer;
	
	void OnEnable()
    {
        m_states = GetComponent<MenuStateMachine>();
        // This runs only when the machine is already past state 0, so the first enable leaves the
        // starting state alone. OnEnable runs before Start, which is why m_states is also fetched
        // here.
        if (m_states.GetState() > 0)
        {
            m_states.SetState(0);
            m_states.TraverseToState("TitleIntro");
        }
	}

	private void Start()
    {
	    m_states = GetComponent<MenuStateMachine>();
	    m_states.SetDelegateOnEnterState(OnEnterState);
	    m_states.SetDelegateUpdateState(OnUpdateState);
        m_states.SetDelegateOnExitState(OnExitState);
        // Skip straight to the Cyleria state once the splash screens have been seen.
        if (SystemMenu.GetSeenSplashScreens())
        {
            m_states.TraverseToState("Cyleria");
        }
	}

	private void Update()
    {

	}

    private void MsgStart()
    {
        m_states.SetState("Outro");
    }

    private void MsgOptions()
    {
        m_states.SetState("Options");
    }

    private void MsgCredits()
    {
        m_states.SetState("Credits");
    }

    private void MsgQuit()
    {
        Application.Quit();
    }

    private void OnEnterState(int oldStateId, string oldState)
    {
        switch (m_states.GetStateName())
        {
        case "Cyleria":
            // Records that the splash screens were seen, which Start checks later.
            SystemMenu.OnSeenSplashScreens();
            break;

        case "TitleLoop":
            // Restarts the idle countdown each time the title loop is entered.
            m_attractModeTimer = 0f;
            break;

        default:
            break;
        }
    }

    private void OnUpdateState(int stateId, string state)
    {
        switch (state)
        {
        case "TitleIntro":
            // When any of these three buttons is pressed, both calls below are made, in this
            // order.
            if (SystemInput.InputDown(eInput.Action) ||
                    SystemInput.InputDown(eInput.Start) ||
                    SystemInput.InputDown(eInput.Alt))
            {
                m_states.SetStateIfFound("TitleLoop");
                m_states.SetStateIfFound("MenuIntro");
            }
            break;

        case "TitleLoop":
            // The timer is still zero only on the first update after entering TitleLoop, so a soak
            // test starts the game about three times in four.
            if (m_attractModeTimer <= 0f && SystemDebug.GetSoakTest())
            {
                if (UnityEngine.Random.value > 0.25f)
                {
                    MsgStart();
                }
            }
            m_attractModeTimer += Time.deltaTime;
            // After m_attractModeDelay seconds in TitleLoop (10 by default), attract mode starts;
            // the timer is not reset here.
            if (m_attractModeTimer > m_attractModeDelay)
            {
                SystemMenu.StartAttractMode();
            }
            break;

        case "MenuIntro":
            break;

        case "MenuLoop":
            break;

        case "Outro":
            break;

        default:
            break;
        }
    }

    private void OnExitState(int newStateId, string newState)
    {
    }
}

/*
 * Holds the simulated controller state of a bot: a joystick vector, bitmasks for held,
 * just-pressed and just-released buttons, and per-button time since the last press. Bot logic
 * writes input during its frame through the Set, Accel and Press methods. Update then derives
 * releases and press timers, moves the current mask into the previous one and clears it, so
 * presses must be issued again each frame. Getters return no input while the pause flag, read in
 * Update, is set.
 */
using UnityEngine;
using System;

[Serializable]
public class PlayerBotData
{
    private Vector2 m_inputJoystick = Vector2.zero;

    private BitMask m_inputPrev = new BitMask(0);
	private BitMask m_input = new BitMask(0);
	private BitMask m_inputDown = new BitMask(0);
	private BitMask m_inputUp = new BitMask(0);

	/// <summary>
	/// One slot per button index; Update walks indices 0 to 8, so eInput values used here have to
	/// stay below 9.
	/// </summary>
	private float[] m_timeSincePress = new float[9];

    /// <summary>
    /// Lets the after-time timer keep counting only across frames in which
    /// PressInputWithFrequencyAfterTime is called.
    /// </summary>
    private Boolean m_inputAfterTimeCalled;
    private float m_inputAfterTimeTimer;

    private Boolean m_paused;

    public PlayerBotData()
    {
    }

    public Vector2 GetInputMove()
    {
        // Same result as GetInputJoystick.
        return m_paused ? Vector2.zero : m_inputJoystick;
    }

    public Boolean GetInputDownAction()
    {
        return (m_paused == false && m_inputDown.IsSet((int)eInput.Action));
    }

    public Boolean GetInputDownBack()
    {
        return (m_paused == false && m_inputDown.IsSet((int)eInput.Back));
    }

    public Boolean GetInputDownStart()
    {
        return (m_paused == false && m_inputDown.IsSet((int)eInput.Start));
    }

    public Boolean GetInputUpAction()
    {
        return (m_paused == false && m_inputUp.IsSet((int)eInput.Action));
    }

    public Boolean GetInputUpBack()
    {
        return (m_paused == false && m_inputUp.IsSet((int)eInput.Back));
    }

    public Boolean GetInputUpStart()
    {
        return (m_paused == false && m_inputUp.IsSet((int)eInput.Start));
    }

    public Boolean GetInputAction()
    {
        return (m_paused == false && m_input.IsSet((int)eInput.Action));
    }

    public Boolean GetInputBack()
    {
        return (m_paused == false && m_input.IsSet((int)eInput.Back));
    }

    public Boolean GetInputStart()
    {
        return (m_paused == false && m_input.IsSet((int)eInput.Start));
    }

    public Vector2 GetInputJoystick()
    {
        return m_paused ? Vector2.zero : m_inputJoystick;
    }

    public void SetInputJoystick(Vector2 input)
    {
        m_inputJoystick = input;
    }

    public void SetInputJoystick(float inputX, float inputY)
    {
        m_inputJoystick.x = inputX;
        m_inputJoystick.y = inputY;
    }

    public void AccelInputJoystick(Vector2 input, float accel)
    {
        Vector2 diff = input - m_inputJoystick;
        float diffMag = Utils.NormalizeMag(ref diff);
        // Moves the joystick towards the target by at most accel times deltaTime; e.g. accel 8 at
        // deltaTime 0.02 caps the step at 0.16.
        m_inputJoystick += diff * Mathf.Min(diffMag, (accel * Time.deltaTime));
    }

    public void AccelInputJoystickNormalised(Vector2 input, float accel)
    {
        Vector2 diff = input - m_inputJoystick;
        float diffMag = Utils.NormalizeMag(ref diff);
        m_inputJoystick += diff * Mathf.Min(diffMag, (accel * Time.deltaTime));
        // Same easing, but the result is rescaled to unit length afterwards.
        m_inputJoystick.Normalize();
    }

    public Boolean PressInput(eInput inputEnum)
    {
        int enumValue = (int)inputEnum;

        // A press is refused if the previous frame's mask still has that button, so a new press
        // needs a frame in between in which it was not set.
        if (!m_inputPrev.IsSet(enumValue))
        {
            m_inputDown.SetAt(enumValue);
            m_input.SetAt(enumValue);
            return true;
        }

        return false;
    }

    public Boolean PressInputWithFrequency(eInput inputEnum, float frequency)
    {
        // E.g. a frequency of 0.125 at about 0.0167 seconds per frame needs roughly 8 updates
        // without this button before a press goes through.
        if (m_timeSincePress[(int)inputEnum] > frequency)
            return PressInput(inputEnum);

        return false;
    }

    public Boolean PressInputWithFrequencyAfterTime(eInput inputEnum, float frequency, float time)
    {
        // The timer grows only on calls to this method and resets after a successful press.
        m_inputAfterTimeTimer += Time.deltaTime;
        m_inputAfterTimeCalled = true;

        if (m_timeSincePress[(int)inputEnum] > frequency && m_inputAfterTimeTimer > time)
        {
            m_inputAfterTimeTimer = 0.0f;
            return PressInput(inputEnum);
        }

        return false;
    }

    public void Update()
    {
        m_paused = SystemTime.Paused;

        m_inputDown.Clear();
        m_inputUp.Clear();

        // A button set this frame resets its timer to 0, and one set last frame but not now gets
        // its release flag.
        for (int idx = 0; idx < 9; ++idx)
        {
            if (m_input.IsSet(idx))
                m_timeSincePress[idx] = 0.0f;
            else
                m_timeSincePress[idx] += Time.deltaTime;

            if (m_inputPrev.IsSet(idx) && !m_input.IsSet(idx))
                m_inputUp.SetAt(idx);
        }

        m_inputPrev = m_input;

        // Clearing after the roll means held input lasts exactly one frame unless it is pressed
        // again.
        m_input.Clear();

        // If this frame made no after-time call, the timer restarts from zero.
        if (!m_inputAfterTimeCalled)
            m_inputAfterTimeTimer = 0.0f;
        m_inputAfterTimeCalled = false;
    }
}

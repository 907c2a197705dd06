/*
 * Serializable inspector data that MenuStateMachine reads. Each MenuState names its next and back
 * states, the triggers that move to them, objects to toggle, clips to play and per-object state
 * messages.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MenuStateAction
{
    public GameObject m_object = null;
    public bool m_enableObject = false;
	public exSpriteAnimation m_animatedObject = null;
	public exSpriteAnimClip m_playAnimation = null;
    /// <summary>
    /// Sent to m_object, or to m_animatedObject if no object is set, as a MsgSetState message when
    /// the state is entered.
    /// </summary>
    public string m_setState;
}

[System.Serializable]
public class MenuStateActionAnimate
{
    public GameObject m_object = null;
    [HideInInspector]
    public exSpriteAnimation m_animatedObject = null;
    public exSpriteAnimClip m_animation = null;
    public string m_state;
}

[System.Serializable]
public class MenuState
{
    public string m_name = string.Empty;
    /// <summary>
    /// When set, the state moves forward once this animation stops or switches to another clip.
    /// </summary>
    public exSpriteAnimation m_transitionOnAnimFinishObject = null;
    public bool m_transitionOnInput = false;
    /// <summary>
    /// Zero or less turns the timed transition off.
    /// </summary>
    public float m_transitionOnTime = 0f;
    public string m_nextState = string.Empty;
    public bool m_backTransitionOnInput = false;
    public float m_backTransitionOnTime = 0f;
    public string m_backState = string.Empty;
    public bool m_backTransitionInstant = false;
    public AudioCue m_sound = null;
    public List<GameObject> m_turnOn = null;
    public List<GameObject> m_turnOff = null;
    public List<MenuStateActionAnimate> m_animate = null;
    public List<MenuStateAction> m_actions = new List<MenuStateAction>();

    [HideInInspector]
    public int m_nextStateId = -1;
    [HideInInspector]
    public int m_backStateId = -1;
}

using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class AnimStateAction
{
    public GameObject m_object;
    public Boolean m_enableObject = false;
    public exSpriteAnimation m_animatedObject;
    public exSpriteAnimClip m_playAnimation = null;
}

[Serializable]
public class AnimStateActionAnimate
{ 
    public GameObject m_object;
	[HideInInspector]
    public exSpriteAnimation m_animatedObject;
    public exSpriteAnimClip m_animation;
    public string m_state;
}

[Serializable]
public class AnimState
{
    public enum eStates
    {
        State0 = (1 << 0),
        State1 = (1 << 1),
        State2 = (1 << 2),
        State3 = (1 << 3),
        State4 = (1 << 4),
        State5 = (1 << 5),
        State6 = (1 << 6),
        State7 = (1 << 7),
        State8 = (1 << 8),
        State9 = (1 << 9),
        State10 = (1 << 10)
    }

    public string m_name = string.Empty;
    public exSpriteAnimClip m_animation = null;

#if UNITY_EDITOR
    [SerializeField]
    private bool m_animationFold = false;
#endif

    public AudioCue m_sound = null;
    public MinMaxRange m_transitionOnTime = new MinMaxRange(0.0f);
    public Boolean m_transitionOnFinish = false;
    public string m_nextState = string.Empty;

    [HideInInspector]
    public int m_nextStateId = -1;

    [BitMask(typeof(eStates))]
    public eStates m_allowedTransitions = (eStates)(-1);

    public List<AnimStateAction> m_actions = new List<AnimStateAction>();

    public List<GameObject> m_turnOn;
    public List<GameObject> m_turnOff;
    public List<AnimStateActionAnimate> m_animate;
}

/*
 * Serializable pair of a sprite animation clip and an angle range defaulting to 60–120.
 */
using UnityEngine;

[System.Serializable]
public class AnimAngle
{
    public exSpriteAnimClip m_animation;

    public MinMaxRange m_angleRange =  new MinMaxRange( 60, 120 );
}

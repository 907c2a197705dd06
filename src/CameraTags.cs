/*
 * Public methods each forward one call to the level camera, time system or GUI. Slow-motion calls
 * pass this object's name, so the matching end or pause call refers to the same request. AnimZoom
 * picks a serialized zoom preset and rebases its position before starting the zoom.
 */
using UnityEngine;

public class CameraTags : MonoBehaviour
{
    /// <summary>
    /// An out-of-range id is ignored. For example, a preset at (0,2) with the hero at (10,5) zooms
    /// at (10,7); if the hero has no object, the position is used unchanged.
    /// </summary>
    public void AnimZoom(int id)
    {
        if( m_zoomParams.IsIndexValid(id))
        {
            var zp = m_zoomParams[ id ];
            
            // If to be origined on the hero
            if( zp.m_zoomOnHero )
            {
                // Get hero data
                GameObject heroGo = SystemPlayers.GetHeroPlayerData().GameObject;
                if(heroGo != null)
                {
                    // Correct the requested position by the hero position
                    zp.m_position = zp.m_position + (Vector2)heroGo.transform.position;
                }
            }
            else
            {
                zp.m_position = zp.m_position + (Vector2)transform.position;
            }

            SystemLevel.GetCamera().ZoomStart( zp );
        }
    }

    public void AnimZoomEnd()
    {
        SystemLevel.GetCamera().ZoomStop();
    }

    public void AnimShake1(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Soft);
    }

    public void AnimShake2(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Medium);
    }

    public void AnimShake3(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Hard);
    }

    public void AnimShake4(float time)
    {
        SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Mega);
    }

    public void AnimSlowMo(float speed)
    {
        SystemTime.SlowMoBegin(name, speed);
    }

    public void AnimSlowMoEnd()
    {
        SystemTime.SlowMoEnd(name);
    }

    public void AnimSlowMoPause(float time)
    {
        SystemTime.SlowMoPause(name, time);
    }

    public void AnimGuiOff()
    {
        SystemLevel.GetGUI().Hide();
    }

    public void AnimGuiOn()
    {
        SystemLevel.GetGUI().Show();
    }

    /// <summary>
    /// Zoom presets indexed by the id passed to AnimZoom.
    /// </summary>
    [SerializeField]
    CameraMain.ZoomParams[] m_zoomParams;
}

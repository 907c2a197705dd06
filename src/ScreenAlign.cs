using UnityEngine;

/// <summary>
/// Holds a GUI object at a point of the GUI camera's view, so it keeps its place on any screen.
/// </summary>
public class ScreenAlign : MonoBehaviour
{
	/// <summary>
	/// Viewport ratio: (0, 0) is the bottom left of the screen and (1, 1) the top right.
	/// </summary>
	public Vector2 m_offsetRatio = new Vector2(0.5f, 0.5f);

	private void LateUpdate()
	{
		Camera guiCamera = SystemLevel.GetCameraGUI();
		if (guiCamera != null)
		{
			Vector3 position = guiCamera.ViewportToWorldPoint(new Vector3(m_offsetRatio.x, m_offsetRatio.y, 0f));
			transform.position = new Vector3(position.x, position.y, transform.position.z);
		}
	}
}

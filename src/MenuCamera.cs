using UnityEngine;

/// <summary>
/// Marks the menu scene's camera, so input can find it to turn the mouse into menu positions.
/// </summary>
public class MenuCamera : MonoBehaviour
{
}

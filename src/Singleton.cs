using UnityEngine;

/// <summary>
/// Base of the systems: one instance of T, reached through the static Get or Instance.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	protected static T m_instance;

	/// <summary>
	/// Finds the instance when none has registered yet; Constants, Colours and SystemDeity never
	/// call SetSingleton and are only found here.
	/// </summary>
	public static T Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = FindObjectOfType(typeof(T)) as T;
			}
			return m_instance;
		}
	}

	public static T Get
	{
		get { return Instance; }
	}

	/// <summary>
	/// True while a registered or found instance is alive; a destroyed one counts as none.
	/// </summary>
	public static bool HasInstance()
	{
		return (m_instance != null);
	}

	/// <summary>
	/// Makes this the instance. A second copy, such as a persistent system whose boot scene is
	/// loaded again, is destroyed and the first one kept.
	/// </summary>
	protected void SetSingleton()
	{
		if ((m_instance != null) && (m_instance != this))
		{
			Destroy(gameObject);
			return;
		}
		m_instance = this as T;
	}
}

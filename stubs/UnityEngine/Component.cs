// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the component's GameObject and its shortcuts, enabled, coroutines.
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.m_transform; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Engine.SendMessage(m_gameObject, methodName, value, options, false);
		}

		public void SendMessage(string methodName, SendMessageOptions options) { Engine.SendMessage(m_gameObject, methodName, null, options, false); }

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Engine.SendMessage(m_gameObject, methodName, value, options, true);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		// Turning it on or off calls OnEnable or OnDisable while the object is active.
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if(m_enabled == value) return;
				m_enabled = value;
				Engine.Refresh(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal Callbacks m_callbacks;
		internal bool m_awoken;		// Awake was called
		internal bool m_on;			// OnEnable was called last (active and enabled)
		internal bool m_started;	// Start was called
		internal bool m_deferred;	// waiting for the end of Engine.Build

		// Runs the routine up to its first yield now; the frame loop resumes it.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if(routine == null || m_dead || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine);
			Engine.s_coroutines.Add(coroutine);
			coroutine.Advance();
			return coroutine;
		}

		// Stops this script's coroutines whose iterator method has this name.
		public void StopCoroutine(string methodName)
		{
			foreach(Coroutine c in Engine.s_coroutines)
			{
				if(ReferenceEquals(c.m_owner, this) && c.m_name == methodName) c.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach(Coroutine c in Engine.s_coroutines)
			{
				if(ReferenceEquals(c.m_owner, this)) c.Stop();
			}
		}
	}
}

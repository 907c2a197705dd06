// Stand-in for UnityEngine.GameObject: components, active state, tag and layer, messages by name and the finds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal readonly Transform m_transform;
		internal bool m_activeSelf = true;
		internal bool m_keepOnLoad;
		internal bool m_asset;

		/// <summary>
		/// Any string is taken here, unlike Unity, which throws when the tag is not defined in the
		/// tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

		public GameObject(string name)
		{
			m_name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Engine.s_objects.Add(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach(Type type in components) Engine.AddComponent(this, type);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for(Transform t = m_transform; t is not null; t = t.m_parent)
				{
					if(!t.m_gameObject.m_activeSelf) return false;
				}
				return true;
			}
		}

		// Awake and OnEnable, or OnDisable, run for the scripts whose state this changes.
		public void SetActive(bool value)
		{
			if(m_activeSelf == value) return;
			m_activeSelf = value;
			Engine.RefreshTree(this);
		}

		public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }

		public T GetComponent<T>()
		{
			foreach(Component c in m_components)
			{
				if(c is T) return (T)(object)c;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach(Component c in m_components)
			{
				if(type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			List<T> found = new List<T>();
			Collect(found, false, true, true);
			return found.Count > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(found, includeInactive, false, true);
			return found.ToArray();
		}

		// Depth first, this object first; objects that are not active in the hierarchy are skipped
		// unless includeInactive.
		void Collect<T>(List<T> found, bool includeInactive, bool firstOnly, bool top)
		{
			if(!includeInactive && !(top ? activeInHierarchy : m_activeSelf)) return;
			foreach(Component c in m_components)
			{
				if(!(c is T)) continue;
				found.Add((T)(object)c);
				if(firstOnly) return;
			}
			foreach(Transform child in m_transform.m_children)
			{
				child.m_gameObject.Collect(found, includeInactive, firstOnly, false);
				if(firstOnly && found.Count > 0) return;
			}
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Engine.SendMessage(this, methodName, value, options, false);
		}

		public void SendMessage(string methodName, SendMessageOptions options) { Engine.SendMessage(this, methodName, null, options, false); }

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Engine.SendMessage(this, methodName, value, options, true);
		}

		// An active object with this name.
		public static GameObject Find(string name)
		{
			foreach(GameObject go in Engine.s_objects)
			{
				// The whole name is compared, so a path such as "Parent/Child" matches nothing
				// here, unlike Unity, which follows such a path down the hierarchy.
				if(!go.m_dead && !go.m_doomed && go.m_name == name && go.activeInHierarchy) return go;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined gives an empty array in this stub, unlike Unity, which
			// throws.
			List<GameObject> found = new List<GameObject>();
			foreach(GameObject go in Engine.s_objects)
			{
				if(!go.m_dead && !go.m_doomed && go.tag == tag && go.activeInHierarchy) found.Add(go);
			}
			return found.ToArray();
		}
	}
}

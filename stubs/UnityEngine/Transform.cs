// Stand-in for UnityEngine.Transform: local position, rotation and scale in a parent-child hierarchy, and the world values they give.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition = new Vector3(0f, 0f, 0f);
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		internal Transform()
		{
		}

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		/// <summary>
		/// Read-only here, unlike Unity, where localEulerAngles can also be set.
		/// </summary>
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } }

		public Vector3 position
		{
			get { return m_parent is null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent is null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent is null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent is null ? value : Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value.x, value.y, value.z); } }

		// The scales multiplied up the hierarchy (rotations ignored, as Unity's is also an approximation).
		public Vector3 lossyScale { get { return m_parent is null ? m_localScale : Scale(m_parent.lossyScale, m_localScale); } }

		// Setting it keeps the world position, rotation and scale; the scripts below run OnEnable or
		// OnDisable if this changes whether they are active.
		public Transform parent
		{
			get { return m_parent; }
			set
			{
				if(ReferenceEquals(value, m_parent)) return;
				for(Transform t = value; t is not null; t = t.m_parent)
				{
					if(ReferenceEquals(t, this))
					{
						Debug.LogError("Can't make '" + name + "' a child of its own child.");
						return;
					}
				}
				Vector3 worldPosition = position, worldScale = lossyScale;
				Quaternion worldRotation = rotation;
				if(m_parent is not null) m_parent.m_children.Remove(this);
				m_parent = value;
				if(value is not null) value.m_children.Add(this);
				position = worldPosition;
				rotation = worldRotation;
				m_localScale = value is null ? worldScale : Divide(worldScale, value.lossyScale);
				Engine.RefreshTree(m_gameObject);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while(t.m_parent is not null) t = t.m_parent;
				return t;
			}
		}

		public int childCount { get { return m_children.Count; } }
		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
		/// throws its own exception for a child out of bounds.
		/// </summary>
		public Transform GetChild(int index) { return m_children[index]; }
		/// <summary>
		/// Walks a copy of the children taken when the loop starts, so reparenting them inside a
		/// foreach skips none of them; Unity's enumerator reads the live children by index.
		/// </summary>
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		// A direct child by name, or a path of names separated by '/'.
		public Transform FindChild(string name)
		{
			Transform found = this;
			foreach(string part in name.Split('/'))
			{
				Transform next = null;
				foreach(Transform child in found.m_children)
				{
					if(child.m_gameObject.m_name == part)
					{
						next = child;
						break;
					}
				}
				if(next is null) return null;
				found = next;
			}
			return found;
		}

		public bool IsChildOf(Transform parent)
		{
			for(Transform t = this; t is not null; t = t.m_parent)
			{
				if(ReferenceEquals(t, parent)) return true;
			}
			return false;
		}

		// Moves along the object's own axes.
		public void Translate(Vector3 translation) { position = position + rotation * translation; }

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 local = m_localPosition + m_localRotation * Scale(m_localScale, position);
			return m_parent is null ? local : m_parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 local = m_parent is null ? position : m_parent.InverseTransformPoint(position);
			return Divide(Inverse(m_localRotation) * (local - m_localPosition), m_localScale);
		}

		static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }
		static Vector3 Divide(Vector3 a, Vector3 b) { return new Vector3(Divide(a.x, b.x), Divide(a.y, b.y), Divide(a.z, b.z)); }

		static Quaternion Inverse(Quaternion q)
		{
			Quaternion inverse = q;
			inverse.x = -q.x;
			inverse.y = -q.y;
			inverse.z = -q.z;
			return inverse;
		}
	}
}

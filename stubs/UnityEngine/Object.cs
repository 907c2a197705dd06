// Stand-in for UnityEngine.Object and ScriptableObject: Unity's null, names, Instantiate, Destroy, the finds and DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		internal string m_name = "";
		internal bool m_dead;	// destroyed: compares equal to null from now on
		internal bool m_doomed;	// Destroy was called: out of the finds, dies at the end of the frame

		public string name
		{
			get { Component c = this as Component; return c is null || c.m_gameObject is null ? m_name : c.m_gameObject.m_name; }
			set { Component c = this as Component; if(c is null || c.m_gameObject is null) m_name = value; else c.m_gameObject.m_name = value; }
		}

		static bool IsNull(Object o) { return o is null || o.m_dead; }

		public static implicit operator bool(Object exists) { return !IsNull(exists); }

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x), yNull = IsNull(y);
			return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public override bool Equals(object other) { Object o = other as Object; return o is null ? other is null && m_dead : this == o; }
		public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return m_dead ? "null" : name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Clone(original, false, default(Vector3), default(Quaternion)); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		public static void Destroy(Object obj) { Engine.Destroy(obj); }
		public static void DestroyObject(Object obj) { Engine.Destroy(obj); }

		// The object's whole hierarchy then outlives Application.LoadLevel.
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if(go is null && target is Component) go = ((Component)target).m_gameObject;
			if(go is not null) go.m_keepOnLoad = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// Active objects and their components only; the array has the element type asked for, as in Unity.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach(GameObject go in Engine.s_objects)
			{
				if(go.m_dead || go.m_doomed || !go.activeInHierarchy) continue;
				if(type.IsInstanceOfType(go)) found.Add(go);
				foreach(Component c in go.m_components)
				{
					if(!c.m_doomed && type.IsInstanceOfType(c)) found.Add(c);
				}
			}
			Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for(int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		// A GameObject (or a component's GameObject) is copied with its children, every component's saved
		// fields and its state; references into the original hierarchy point at the copies. Awake and
		// OnEnable run once the whole copy is there. Other objects (assets) are copied member by member.
		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if(IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject root = original as GameObject;
			if(root is null && original is Component) root = ((Component)original).m_gameObject;
			if(root is null)
			{
				Object asset = (Object)original.MemberwiseClone();
				Serialized.CopyFields(original, asset, new Dictionary<Object, Object>(), 0);
				asset.m_name = original.m_name + "(Clone)";
				asset.m_doomed = false;
				return asset;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> components = new List<Component>();
			Engine.BeginBuild();
			try
			{
				GameObject copy = CopyTree(root, map, components);
				foreach(Component c in components)
				{
					Component to = (Component)map[c];
					Serialized.CopyFields(c, to, map, 0);
					if(c is Behaviour) ((Behaviour)to).m_enabled = ((Behaviour)c).m_enabled;
				}
				copy.m_name = root.m_name + "(Clone)";
				copy.transform.localPosition = placed ? position : root.transform.position;
				copy.transform.localRotation = placed ? rotation : root.transform.rotation;
			}
			finally
			{
				Engine.EndBuild();
			}
			return map[original];
		}

		static GameObject CopyTree(GameObject from, Dictionary<Object, Object> map, List<Component> components)
		{
			GameObject go = new GameObject(from.m_name);
			go.tag = from.tag;
			go.layer = from.layer;
			go.m_activeSelf = from.m_activeSelf;
			Transform ft = from.m_transform, gt = go.m_transform;
			gt.m_localPosition = ft.m_localPosition;
			gt.m_localRotation = ft.m_localRotation;
			gt.m_localScale = ft.m_localScale;
			map[from] = go;
			map[ft] = gt;
			foreach(Component c in from.m_components.ToArray())
			{
				if(c is Transform) continue;
				map[c] = Engine.AddComponent(go, c.GetType());
				components.Add(c);
			}
			foreach(Transform child in ft.m_children.ToArray())
			{
				Transform copy = CopyTree(child.m_gameObject, map, components).m_transform;
				copy.m_parent = gt;
				gt.m_children.Add(copy);
			}
			return go;
		}
	}

	public class ScriptableObject : Object
	{
	}

	// What Unity's serializer does that the game relies on: which fields it keeps, copying them for
	// Instantiate, and the empty values it gives to null fields when it loads an object.
	internal static class Serialized
	{
		const int DEPTH = 7;	// Unity's nesting limit for serialized classes
		static readonly Assembly s_stubs = typeof(Object).Assembly;
		static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly Dictionary<(Type, bool), FieldInfo[]> s_fields = new Dictionary<(Type, bool), FieldInfo[]>();

		// Saved fields of the game's types (public or [SerializeField], of a type Unity saves); with
		// forCopy, every field of the stand-ins' own types too (their state is native in Unity), but
		// never a [NonSerialized] one.
		static FieldInfo[] Fields(Type type, bool forCopy)
		{
			FieldInfo[] found;
			if(s_fields.TryGetValue((type, forCopy), out found)) return found;
			List<FieldInfo> list = new List<FieldInfo>();
			for(Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
			{
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool nonSerialized = f.IsDefined(typeof(NonSerializedAttribute), false);
					if(forCopy && t.Assembly == s_stubs ? !nonSerialized : !nonSerialized && IsSaved(f)) list.Add(f);
				}
			}
			s_fields[(type, forCopy)] = found = list.ToArray();
			return found;
		}

		static bool IsSaved(FieldInfo f)
		{
			return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSavedType(f.FieldType, false);
		}

		static bool IsSavedType(Type t, bool element)
		{
			if(t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == s_stubs) return true;
			if(t.IsArray) return !element && t.GetArrayRank() == 1 && IsSavedType(t.GetElementType(), true);
			if(IsList(t)) return !element && IsSavedType(t.GetGenericArguments()[0], true);
			return IsSavedClass(t);
		}

		// A [Serializable] class or struct of the game's own (saved by value).
		static bool IsSavedClass(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != s_stubs && !t.IsPrimitive && !t.IsEnum && !t.IsAbstract
				&& !t.IsGenericType && !t.IsArray && (t.Namespace == null || !t.Namespace.StartsWith("System"))
				&& !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static object New(Type t)
		{
			bool hasDefault = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
			return hasDefault ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach(FieldInfo f in Fields(from.GetType(), true)) f.SetValue(to, Copy(f.GetValue(from), map, depth));
		}

		static object Copy(object value, Dictionary<Object, Object> map, int depth)
		{
			if(value is null) return null;
			Object o = value as Object;
			if(o is not null)
			{
				Object copy;
				return map.TryGetValue(o, out copy) ? copy : o;
			}
			Type t = value.GetType();
			if(t.IsPrimitive || t.IsEnum || value is string) return value;
			Array array = value as Array;
			if(array != null)
			{
				if(array.Rank != 1) return value;
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for(int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map, depth), i);
				return copy;
			}
			if(IsList(t))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach(object item in (IList)value) copy.Add(Copy(item, map, depth));
				return copy;
			}
			if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(t);
				foreach(DictionaryEntry entry in (IDictionary)value) copy[Copy(entry.Key, map, depth)] = Copy(entry.Value, map, depth);
				return copy;
			}
			bool stub = t.Assembly == s_stubs;
			if(depth >= DEPTH || (stub ? t.IsValueType : !IsSavedClass(t))) return value;
			object clone = stub ? s_memberwiseClone.Invoke(value, null) : New(t);
			CopyFields(value, clone, map, depth + 1);
			return clone;
		}

		// As when Unity loads a new component: a saved field still null gets "", an empty array or
		// List, an empty AnimationCurve, or a new instance of its [Serializable] class (filled the
		// same way), but never an Object.
		internal static void ApplyDefaults(object obj)
		{
			foreach(FieldInfo f in Fields(obj.GetType(), false)) f.SetValue(obj, Fill(f.GetValue(obj), f.FieldType, 0));
		}

		static object Fill(object value, Type t, int depth)
		{
			if(value is null)
			{
				if(t == typeof(string)) return "";
				if(t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
				if(IsList(t)) return Activator.CreateInstance(t);
				if(t == typeof(AnimationCurve)) return new AnimationCurve();
				if(depth >= DEPTH || !IsSavedClass(t)) return null;
				value = New(t);
			}
			if(depth >= DEPTH) return value;
			IList list = value as IList;
			if(list != null && (t.IsArray || IsList(t)))
			{
				Type e = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				if(e == typeof(string) || IsSavedClass(e))
				{
					for(int i = 0; i < list.Count; i++) list[i] = Fill(list[i], e, depth + 1);
				}
			}
			else if(IsSavedClass(t))
			{
				foreach(FieldInfo f in Fields(t, false)) f.SetValue(value, Fill(f.GetValue(value), f.FieldType, depth + 1));
			}
			return value;
		}
	}
}

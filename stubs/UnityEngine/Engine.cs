// Stand-in for Unity's player loop, called only by the start or the tests: the world of GameObjects, script callbacks and messages by name, coroutines, the destroy queue and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// Length of a frame in unscaled seconds.
		public static float FrameTime = 1f / 60f;

		// Exceptions thrown by scripts the engine called (the first thousand): logged and passed over, as Unity does.
		public static readonly List<Exception> Exceptions = new List<Exception>();

		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<MonoBehaviour> s_scripts = new List<MonoBehaviour>();	// those with Start or an update
		static readonly List<Object> s_destroyQueue = new List<Object>();
		static readonly List<MonoBehaviour> s_deferred = new List<MonoBehaviour>();
		static int s_building;
		static bool s_quitSent;
		internal static bool s_quit;
		internal static string s_nextLevel;

		// Application.Quit was called.
		public static bool HasQuit { get { return s_quit; } }

		// Runs frames until Application.Quit or, if frames is not negative, that many frames; returns how many ran.
		public static int Run(int frames = -1)
		{
			int count = 0;
			while(!s_quit && (frames < 0 || count < frames))
			{
				Step();
				count++;
			}
			return count;
		}

		// One frame: a pending LoadLevel, Start, FixedUpdate, Update, LateUpdate and the coroutines
		// waiting for each, then the objects destroyed during the frame go.
		public static void Step()
		{
			if(s_nextLevel != null)
			{
				string level = s_nextLevel;
				s_nextLevel = null;
				LoadLevel(level);
			}
			Time.Advance(FrameTime);
			Input.NextFrame();
			Starts();
			if(Time.deltaTime > 0f)
			{
				Updates(b => b.m_callbacks.FixedUpdate);
				Resume(typeof(WaitForFixedUpdate));
				Starts();
			}
			Updates(b => b.m_callbacks.Update);
			Resume(null);
			Updates(b => b.m_callbacks.LateUpdate);
			Resume(typeof(WaitForEndOfFrame));
			FlushDestroyed();
			if(s_quit && !s_quitSent)
			{
				s_quitSent = true;
				Broadcast("OnApplicationQuit", null);
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		// Runs build as Unity loads a scene: Awake and OnEnable of the scripts it adds wait until it
		// returns, so the fields it sets are there (with Unity's defaults filled in) when they run.
		public static void Build(Action build)
		{
			BeginBuild();
			try
			{
				build();
			}
			finally
			{
				EndBuild();
			}
		}

		// Clears the world, time, input, scenes and the quit flag (between tests). No callbacks run.
		public static void Reset()
		{
			foreach(GameObject go in s_objects)
			{
				go.m_dead = true;
				foreach(Component c in go.m_components) c.m_dead = true;
			}
			foreach(Coroutine c in s_coroutines) c.Stop();
			s_objects.Clear();
			s_coroutines.Clear();
			s_scripts.Clear();
			s_destroyQueue.Clear();
			s_deferred.Clear();
			s_building = 0;
			s_quit = s_quitSent = false;
			s_nextLevel = null;
			Exceptions.Clear();
			Time.Reset(FrameTime);
			Input.Reset();
			Application.ResetLevels();
		}

		// Makes go and its children a prefab, as the editor keeps one: out of the scene (no callbacks,
		// not found, kept across loads), ready to Instantiate. Make it inside Build so no Awake runs.
		public static GameObject Prefab(GameObject go)
		{
			List<GameObject> objects = new List<GameObject>();
			List<Component> components = new List<Component>();
			Collect(go, objects, components);
			foreach(GameObject o in objects)
			{
				o.m_asset = true;
				s_objects.Remove(o);
			}
			foreach(Component c in components)
			{
				Serialized.ApplyDefaults(c);
				s_scripts.Remove(c as MonoBehaviour);
				s_deferred.Remove(c as MonoBehaviour);
			}
			return go;
		}

		internal static void BeginBuild() { s_building++; }

		internal static void EndBuild()
		{
			if(--s_building > 0) return;
			while(s_deferred.Count > 0)
			{
				MonoBehaviour[] batch = s_deferred.ToArray();
				s_deferred.Clear();
				foreach(MonoBehaviour b in batch)
				{
					b.m_deferred = false;
					Serialized.ApplyDefaults(b);	// the data set during the build is loaded now
					Refresh(b);
				}
			}
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if(type == typeof(Transform)) return go.m_transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = go;
			Serialized.ApplyDefaults(c);
			go.m_components.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if(b is not null)
			{
				b.m_callbacks = Callbacks.Of(type);
				if(go.m_asset) return c;
				if(b.m_callbacks.Start != null || b.m_callbacks.FixedUpdate != null || b.m_callbacks.Update != null || b.m_callbacks.LateUpdate != null) s_scripts.Add(b);
				Refresh(b);
			}
			return c;
		}

		// Brings a script's callbacks in line with its state: Awake the first time its object is
		// active, then OnEnable or OnDisable when "active and enabled" changes. Deactivation stops its
		// coroutines.
		internal static void Refresh(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if(b is null || b.m_dead || b.m_gameObject is null || b.m_gameObject.m_asset) return;
			if(s_building > 0)
			{
				if(!b.m_deferred)
				{
					b.m_deferred = true;
					s_deferred.Add(b);
				}
				return;
			}
			bool active = b.m_gameObject.activeInHierarchy;
			if(active && !b.m_awoken)
			{
				b.m_awoken = true;
				Call(b, b.m_callbacks.Awake);
				active = b.m_gameObject.activeInHierarchy;
			}
			bool on = active && b.m_enabled && b.m_awoken && !b.m_dead;
			if(on != b.m_on)
			{
				b.m_on = on;
				Call(b, on ? b.m_callbacks.OnEnable : b.m_callbacks.OnDisable);
			}
			if(!active) b.StopAllCoroutines();
		}

		internal static void RefreshTree(GameObject go)
		{
			foreach(Component c in go.m_components.ToArray()) Refresh(c);
			foreach(Transform child in go.m_transform.m_children.ToArray()) RefreshTree(child.m_gameObject);
		}

		static void Starts()
		{
			for(int i = 0; i < s_scripts.Count; i++)
			{
				MonoBehaviour b = s_scripts[i];
				if(!b.m_on || b.m_started) continue;
				b.m_started = true;
				Call(b, b.m_callbacks.Start);
			}
		}

		static void Updates(Func<MonoBehaviour, MethodInfo> callback)
		{
			for(int i = 0; i < s_scripts.Count; i++)
			{
				MonoBehaviour b = s_scripts[i];
				MethodInfo m = callback(b);
				if(m != null && b.m_on && b.m_started) Call(b, m);
			}
		}

		static void Resume(Type phase)
		{
			int count = s_coroutines.Count;
			for(int i = 0; i < count; i++)
			{
				if(s_coroutines[i].Ready(phase)) s_coroutines[i].Advance();
			}
		}

		// Calls a script's method; one that returns an IEnumerator runs as a coroutine, as in Unity.
		static void Call(MonoBehaviour b, MethodInfo m, object[] args = null)
		{
			if(m == null) return;
			IEnumerator routine = Invoke(m, b, args) as IEnumerator;
			if(routine != null) b.StartCoroutine(routine);
		}

		static object Invoke(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch(TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
				return null;
			}
		}

		internal static void Report(Exception e)
		{
			if(Exceptions.Count < 1000) Exceptions.Add(e);
			Debug.LogError(e);
		}

		// Destroy: out of the finds now, gone at the end of the frame.
		internal static void Destroy(Object obj)
		{
			if(obj is null || obj.m_dead || obj.m_doomed) return;
			if(obj is Transform)
			{
				Debug.LogError("Can't destroy the Transform of '" + obj.name + "'; destroy its GameObject instead.");
				return;
			}
			Doom(obj);
			s_destroyQueue.Add(obj);
		}

		static void Doom(Object obj)
		{
			obj.m_doomed = true;
			GameObject go = obj as GameObject;
			if(go is null) return;
			foreach(Transform child in go.m_transform.m_children) Doom(child.m_gameObject);
		}

		static void FlushDestroyed()
		{
			if(s_destroyQueue.Count == 0) return;
			for(int i = 0; i < s_destroyQueue.Count; i++) Kill(s_destroyQueue[i]);	// OnDestroy may add more
			s_destroyQueue.Clear();
			Compact();
		}

		static void Compact()
		{
			s_objects.RemoveAll(go => go.m_dead);
			s_scripts.RemoveAll(b => b.m_dead);
		}

		// OnDisable, then OnDestroy (for scripts that had Awake), for the object and everything below it.
		static void Kill(Object obj)
		{
			if(obj.m_dead) return;
			List<GameObject> objects = new List<GameObject>();
			List<Component> components = new List<Component>();
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if(go is not null) Collect(go, objects, components);
			else if(component is not null) components.Add(component);
			foreach(Component c in components)
			{
				MonoBehaviour b = c as MonoBehaviour;
				if(b is not null && b.m_on)
				{
					b.m_on = false;
					Call(b, b.m_callbacks.OnDisable);
				}
			}
			foreach(Component c in components)
			{
				MonoBehaviour b = c as MonoBehaviour;
				if(b is not null && b.m_awoken) Call(b, b.m_callbacks.OnDestroy);
			}
			foreach(Component c in components)
			{
				c.m_dead = true;
				if(c is MonoBehaviour) ((MonoBehaviour)c).StopAllCoroutines();
			}
			foreach(GameObject o in objects) o.m_dead = true;
			obj.m_dead = true;
			if(component is not null) component.m_gameObject.m_components.Remove(component);
			if(go is null) return;
			Transform parent = go.m_transform.m_parent;
			if(parent is not null) parent.m_children.Remove(go.m_transform);
			go.m_transform.m_parent = null;
		}

		static void Collect(GameObject go, List<GameObject> objects, List<Component> components)
		{
			objects.Add(go);
			components.AddRange(go.m_components);
			foreach(Transform child in go.m_transform.m_children) Collect(child.m_gameObject, objects, components);
		}

		// Destroys every object whose hierarchy DontDestroyOnLoad does not keep, builds the scene the start
		// or the tests registered under that name, and sends OnLevelWasLoaded(index) to all objects.
		static void LoadLevel(string name)
		{
			FlushDestroyed();
			foreach(GameObject go in s_objects.ToArray())
			{
				if(!go.m_dead && go.m_transform.m_parent is null && !Kept(go)) Kill(go);
			}
			FlushDestroyed();
			Compact();
			Action build = Application.Loaded(name);
			Time.LevelLoaded();
			if(build == null)
			{
				Debug.Log("Application.LoadLevel: the scene '" + name + "' has no data here.");
			}
			else
			{
				BeginBuild();
				try
				{
					build();
				}
				catch(Exception e)
				{
					Report(e);
				}
				finally
				{
					EndBuild();
				}
			}
			Broadcast("OnLevelWasLoaded", Application.loadedLevel);
		}

		static bool Kept(GameObject go)
		{
			if(go.m_keepOnLoad) return true;
			foreach(Transform child in go.m_transform.m_children)
			{
				if(Kept(child.m_gameObject)) return true;
			}
			return false;
		}

		static void Broadcast(string methodName, object value)
		{
			foreach(GameObject go in s_objects.ToArray()) Send(go, methodName, value);
		}

		// SendMessage and SendMessageUpwards: every script of the (active) object, and with upwards of
		// its parents, that has a method of that name at any access level, taking the value or nothing.
		internal static void SendMessage(GameObject go, string methodName, object value, SendMessageOptions options, bool upwards)
		{
			int received = 0;
			for(Transform t = go.m_transform; t is not null; t = upwards ? t.m_parent : null) received += Send(t.m_gameObject, methodName, value);
			if(received == 0 && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		static int Send(GameObject go, string methodName, object value)
		{
			if(go.m_dead || !go.activeInHierarchy) return 0;
			int received = 0;
			foreach(Component c in go.m_components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if(b is null || b.m_dead) continue;
				MethodInfo withValue = null, withoutValue = null;
				foreach(Callbacks.Receiver r in Callbacks.Receivers(b.GetType(), methodName))
				{
					if(r.Parameter == null)
					{
						if(withoutValue == null) withoutValue = r.Method;
					}
					else if(withValue == null && (value == null ? !r.Parameter.IsValueType || Nullable.GetUnderlyingType(r.Parameter) != null : r.Parameter.IsInstanceOfType(value)))
					{
						withValue = r.Method;
					}
				}
				if(withValue != null && (value != null || withoutValue == null)) Call(b, withValue, new object[] { value });
				else if(withoutValue != null) Call(b, withoutValue);
				else continue;
				received++;
			}
			return received;
		}
	}

	// A script type's callbacks and message receivers, found once by reflection.
	internal sealed class Callbacks
	{
		internal struct Receiver
		{
			public MethodInfo Method;
			public Type Parameter;	// null: takes no argument
		}

		static readonly Dictionary<Type, Callbacks> s_types = new Dictionary<Type, Callbacks>();
		static readonly Dictionary<(Type, string), Receiver[]> s_receivers = new Dictionary<(Type, string), Receiver[]>();

		public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy;

		public static Callbacks Of(Type type)
		{
			Callbacks found;
			if(s_types.TryGetValue(type, out found)) return found;
			found = new Callbacks
			{
				Awake = Find(type, "Awake"),
				OnEnable = Find(type, "OnEnable"),
				Start = Find(type, "Start"),
				FixedUpdate = Find(type, "FixedUpdate"),
				Update = Find(type, "Update"),
				LateUpdate = Find(type, "LateUpdate"),
				OnDisable = Find(type, "OnDisable"),
				OnDestroy = Find(type, "OnDestroy"),
			};
			s_types[type] = found;
			return found;
		}

		static MethodInfo Find(Type type, string name)
		{
			foreach(Receiver r in Receivers(type, name))
			{
				if(r.Parameter == null) return r.Method;
			}
			return null;
		}

		// Instance methods of that name with at most one parameter, the most derived first.
		public static Receiver[] Receivers(Type type, string name)
		{
			Receiver[] found;
			if(s_receivers.TryGetValue((type, name), out found)) return found;
			List<Receiver> list = new List<Receiver>();
			for(Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach(MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] p = m.GetParameters();
					if(p.Length <= 1) list.Add(new Receiver { Method = m, Parameter = p.Length == 1 ? p[0].ParameterType : null });
				}
			}
			s_receivers[(type, name)] = found = list.ToArray();
			return found;
		}
	}
}

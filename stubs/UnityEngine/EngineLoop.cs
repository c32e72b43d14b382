// Stand-in for the Unity player's frame loop (no engine here): EngineLoop is this stand-in's own public entry; it calls the messages by name, runs coroutines, deferred Destroy and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static string s_PendingLevel;
		static int s_DeferActivation;
		static float s_FixedAccumulator;

		public static void RunFrame(float deltaTime)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += deltaTime;
			if (s_PendingLevel != null)
				LoadPendingLevel();
			foreach (Behaviour b in behaviours.ToArray())
			{
				if (b.m_Started || b.m_Destroyed || !b.m_EnableCalled)
					continue;
				b.m_Started = true;
				IEnumerator routine = Messages.Call(b, "Start") as IEnumerator;
				if (routine != null && b is MonoBehaviour)
					Coroutines.Start((MonoBehaviour)b, routine, null);
			}
			s_FixedAccumulator += Time.deltaTime;
			// At most eight fixed steps run per frame, and any backlog left after them is dropped.
			// For example, if fixedDeltaTime were 0.02 and a frame lasted 1 second, eight steps
			// would run and the other 0.84 seconds would be lost. Unity instead bounds catch-up
			// through Time.maximumDeltaTime, which this loop does not apply to the given
			// deltaTime.
			for (int i = 0; i < 8 && s_FixedAccumulator >= Time.fixedDeltaTime; i++)
			{
				s_FixedAccumulator -= Time.fixedDeltaTime;
				float dt = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				Time.deltaTime = dt;
				Physics2D.FixedStep();
			}
			if (s_FixedAccumulator >= Time.fixedDeltaTime)
				s_FixedAccumulator = 0f;
			Broadcast("Update");
			Coroutines.Run(false);
			Broadcast("LateUpdate");
			GUILayout.BeginFrame();
			// OnGUI runs once per frame here; Unity calls it several times a frame, once per GUI
			// event such as layout and repaint.
			Broadcast("OnGUI");
			GUILayout.EndFrame();
			Coroutines.Run(true);
			ProcessDestroy();
			if (s_PendingLevel != null)
				LoadPendingLevel();
			Input.EndFrame();
		}

		public static void RunFrames(int count, float deltaTime)
		{
			for (int i = 0; i < count; i++)
				RunFrame(deltaTime);
		}

		public static void ResetWorld()
		{
			foreach (GameObject g in sceneObjects.ToArray())
				if (!g.m_Destroyed && (object)g.m_Transform.m_Parent == null)
					DestroyTree(g, true);
			sceneObjects.Clear();
			behaviours.Clear();
			Coroutines.Clear();
			s_PendingDestroy.Clear();
			s_PendingLevel = null;
			s_Scenes.Clear();
			s_DeferActivation = 0;
			s_FixedAccumulator = 0f;
			Application.loadedLevelName = "";
			Time.Reset();
			JsonAssetLoader.ClearCache();
		}

		static void Broadcast(string message)
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (b.m_Started && b.m_EnableCalled && !b.m_Destroyed)
					Messages.Call(b, message);
		}

		internal static void RegisterScene(string sceneName, Action builder)
		{
			s_Scenes[sceneName] = builder;
		}

		internal static void RequestLevel(string name)
		{
			s_PendingLevel = name;
		}

		static void LoadPendingLevel()
		{
			string name = s_PendingLevel;
			s_PendingLevel = null;
			ProcessDestroy();
			foreach (GameObject g in sceneObjects.ToArray())
				if (!g.m_Destroyed && !g.m_DontDestroy && (object)g.m_Transform.m_Parent == null)
					DestroyTree(g, true);
			Compact();
			Application.loadedLevelName = name;
			Action builder;
			// A name with no registered builder still clears the scene and sets loadedLevelName.
			// Unity logs an error and loads nothing for a scene it cannot find.
			if (!s_Scenes.TryGetValue(name, out builder))
				return;
			s_DeferActivation++;
			try
			{
				builder();
			}
			finally
			{
				s_DeferActivation--;
			}
			foreach (GameObject g in sceneObjects.ToArray())
				if ((object)g.m_Transform.m_Parent == null)
					RefreshActivation(g);
		}

		internal static void EnterScene(GameObject g)
		{
			g.m_InScene = true;
			sceneObjects.Add(g);
			foreach (Component c in g.m_Components)
				if (c is Behaviour)
					behaviours.Add((Behaviour)c);
			foreach (Transform child in g.m_Transform.m_Children)
				EnterScene(child.gameObject);
		}

		internal static void RefreshActivation(GameObject g)
		{
			if (s_DeferActivation > 0 || g.m_Destroyed || !g.m_InScene)
				return;
			foreach (Component c in g.m_Components.ToArray())
				if (c is Behaviour)
					RefreshBehaviour((Behaviour)c);
			foreach (Transform child in g.m_Transform.m_Children.ToArray())
				RefreshActivation(child.gameObject);
		}

		internal static void RefreshBehaviour(Behaviour b)
		{
			if (s_DeferActivation > 0 || b.m_Destroyed)
				return;
			GameObject g = b.m_GameObject;
			if (!b.m_Awoken && g.activeInHierarchy)
			{
				b.m_Awoken = true;
				Messages.Call(b, "Awake");
			}
			bool should = b.m_Enabled && g.activeInHierarchy && !b.m_Destroyed;
			if (should && !b.m_EnableCalled)
			{
				b.m_EnableCalled = true;
				Messages.Call(b, "OnEnable");
			}
			else if (!should && b.m_EnableCalled)
			{
				b.m_EnableCalled = false;
				Messages.Call(b, "OnDisable");
			}
			if (!g.activeInHierarchy && b is MonoBehaviour)
				Coroutines.Stop((MonoBehaviour)b, c => true);
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj == null)
				return;
			if (!s_PendingDestroy.Contains(obj))
				s_PendingDestroy.Add(obj);
		}

		static void ProcessDestroy()
		{
			if (s_PendingDestroy.Count == 0)
				return;
			while (s_PendingDestroy.Count > 0)
			{
				Object[] batch = s_PendingDestroy.ToArray();
				s_PendingDestroy.Clear();
				foreach (Object o in batch)
					DestroyNow(o);
			}
			Compact();
		}

		static void Compact()
		{
			sceneObjects.RemoveAll(g => g.m_Destroyed);
			behaviours.RemoveAll(b => b.m_Destroyed);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
				return;
			if (obj is GameObject)
				DestroyTree((GameObject)obj, true);
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not allowed.");
			else if (obj is Component)
			{
				Component c = (Component)obj;
				if (c is Behaviour)
				{
					Behaviour b = (Behaviour)c;
					if (b.m_EnableCalled)
					{
						b.m_EnableCalled = false;
						Messages.Call(b, "OnDisable");
					}
					if (b.m_Awoken)
						Messages.Call(b, "OnDestroy");
					if (b is MonoBehaviour)
						Coroutines.Stop((MonoBehaviour)b, x => true);
				}
				c.m_Destroyed = true;
				Object.RemoveRef(c.m_GameObject.m_Components, c);
			}
			else
				obj.m_Destroyed = true;
		}

		static void DestroyTree(GameObject g, bool top)
		{
			if (g.m_Destroyed)
				return;
			SendDestroyMessages(g);
			MarkDestroyed(g);
			Transform p = g.m_Transform.m_Parent;
			if (top && (object)p != null)
				Object.RemoveRef(p.m_Children, g.m_Transform);
		}

		// The whole tree gets OnDisable and OnDestroy before any of it reads as destroyed, so siblings and children stay reachable.
		static void SendDestroyMessages(GameObject g)
		{
			foreach (Component c in g.m_Components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if ((object)b != null && b.m_EnableCalled)
				{
					b.m_EnableCalled = false;
					Messages.Call(b, "OnDisable");
				}
			}
			foreach (Transform child in g.m_Transform.m_Children.ToArray())
				if (!child.gameObject.m_Destroyed)
					SendDestroyMessages(child.gameObject);
			foreach (Component c in g.m_Components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if ((object)b != null && b.m_Awoken)
					Messages.Call(b, "OnDestroy");
				if (b is MonoBehaviour)
					Coroutines.Stop((MonoBehaviour)b, x => true);
			}
		}

		static void MarkDestroyed(GameObject g)
		{
			foreach (Transform child in g.m_Transform.m_Children.ToArray())
				MarkDestroyed(child.gameObject);
			foreach (Component c in g.m_Components)
				c.m_Destroyed = true;
			g.m_Destroyed = true;
		}
	}

	internal static class Messages
	{
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo Find(Type type, string name, bool allowArgument)
		{
			Dictionary<string, MethodInfo> byName;
			if (!s_Cache.TryGetValue(type, out byName))
				s_Cache[type] = byName = new Dictionary<string, MethodInfo>();
			string key = allowArgument ? name + "/1" : name;
			MethodInfo found;
			if (byName.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name == name && !m.IsGenericMethodDefinition && (n == 0 || (allowArgument && n == 1)))
					{
						found = m;
						if (n == 0)
							break;
					}
				}
			}
			byName[key] = found;
			return found;
		}

		internal static object Call(Object target, string name)
		{
			MethodInfo m = Find(target.GetType(), name, false);
			return m == null ? null : Invoke(target, m, null);
		}

		internal static object Invoke(object target, MethodInfo m, object value)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
				args = new object[] { value == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value };
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogException(e);
			}
			return null;
		}
	}
}

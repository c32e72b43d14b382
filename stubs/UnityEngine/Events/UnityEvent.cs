// Stand-in for Unity's UnityEngine.Events (no engine here): runtime listener lists (not copied by Instantiate, as in Unity) and Inspector-wired persistent calls (m_PersistentCalls: target object + method name, copied and remapped by Instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField]
		List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		public abstract void RemoveAllListeners();

		protected void InvokePersistent(object[] args)
		{
			foreach (PersistentCall p in m_PersistentCalls)
				p.Invoke(args);
		}
	}

	[Serializable]
	public class PersistentCall
	{
		public GameObject target;
		public string method;

		/// <summary>
		/// Here the first method of that name and argument count on any component of the target
		/// GameObject is called. A Unity persistent call names one object and a method with fixed
		/// argument types.
		/// </summary>
		internal void Invoke(object[] args)
		{
			if (target == null)
				return;
			foreach (Component c in target.GetComponents<Component>())
				foreach (System.Reflection.MethodInfo m in c.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
					if (m.Name == method && m.GetParameters().Length == args.Length)
					{
						m.Invoke(c, args);
						return;
					}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> m_Calls;

		List<UnityAction> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction>()); } }

		public void AddListener(UnityAction call) { Calls.Add(call); }
		public override void RemoveAllListeners() { Calls.Clear(); }

		public void Invoke()
		{
			InvokePersistent(new object[0]);
			foreach (UnityAction call in Calls.ToArray())
				call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		List<UnityAction<T0>> m_Calls;

		List<UnityAction<T0>> Calls { get { return m_Calls ?? (m_Calls = new List<UnityAction<T0>>()); } }

		public void AddListener(UnityAction<T0> call) { Calls.Add(call); }
		public override void RemoveAllListeners() { Calls.Clear(); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (UnityAction<T0> call in Calls.ToArray())
				call(arg0);
		}
	}
}

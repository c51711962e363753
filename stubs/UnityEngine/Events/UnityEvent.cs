// Stand-in for the Unity engine (UnityEngine.Events: UnityEventBase, UnityEvent, UnityEvent<T0>):
// runtime listeners, and the persistent calls that a scene's Inspector would hold (a target, a
// method name and its static arguments, if any; Instantiate copies them and points them at the
// copy). The UnityAction delegates are in SceneManagement.cs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	[Serializable]
	public class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
		public object[] m_Arguments;
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
		[NonSerialized] internal List<Delegate> m_Calls = new List<Delegate>();

		public int GetPersistentEventCount() { return m_PersistentCalls.Count; }

		/// <summary>The host's handle (not a Unity API): a call as the Inspector wires it, by target and method name (and static arguments).</summary>
		public void AddPersistentCall(Object target, string methodName, params object[] arguments)
		{
			m_PersistentCalls.Add(new PersistentCall { m_Target = target, m_MethodName = methodName, m_Arguments = arguments });
		}

		/// <summary>The persistent calls first, then the runtime listeners, as Unity does.</summary>
		internal IEnumerable<T> Calls<T>(params object[] args) where T : class
		{
			foreach (var p in m_PersistentCalls.ToArray()) {
				var c = p.m_Target as Component;
				if (c == null) continue;
				bool dynamic = p.m_Arguments.Length == 0 && Engine.FindMethod(c.GetType(), p.m_MethodName, args.Length) != null;
				Engine.CallMethod(c, p.m_MethodName, dynamic ? args : p.m_Arguments);
			}
			return m_Calls.ToArray().Cast<T>();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { m_Calls.Add(call); }

		public void RemoveListener(UnityAction call) { m_Calls.Remove(call); }

		public void Invoke() { foreach (var a in Calls<UnityAction>()) a(); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { m_Calls.Add(call); }

		public void RemoveListener(UnityAction<T0> call) { m_Calls.Remove(call); }

		public void Invoke(T0 arg0) { foreach (var a in Calls<UnityAction<T0>>(arg0)) a(arg0); }
	}
}

// Stand-in for UnityEngine.Events (UnityAction, UnityEvent): inspector-wired (persistent) calls, then runtime listeners, run in order by Invoke.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call wired in the inspector: a method of the target object, with a fixed argument or the event's own.
	/// Instantiate copies it with the target pointing into the copy.</summary>
	[Serializable]
	public class PersistentCall
	{
		public GameObject m_target;
		public string m_method;
		public object m_argument;

		internal void invoke(object dynamicArgument)
		{
			object a = m_argument;
			if (a is GameObject ag)
			{
				// The overload taking a component gets the object's component of that type.
				Type pt = m_target.GetComponents<MonoBehaviour>().SelectMany(c => c.GetType().GetMethods()).Where(m => m.Name == m_method)
					.Select(m => m.GetParameters().FirstOrDefault()?.ParameterType).FirstOrDefault(t => t != null && typeof(Component).IsAssignableFrom(t));
				if (pt != null) a = ag.GetComponent(pt);
			}
			// The GameObject's own methods (SetActive) can be wired too.
			MethodInfo own = typeof(GameObject).GetMethods().FirstOrDefault(m => m.Name == m_method && m.GetParameters().Length == 1);
			if (own != null) own.Invoke(m_target, new[] { a ?? dynamicArgument });
			else m_target.SendMessage(m_method, a ?? dynamicArgument, SendMessageOptions.RequireReceiver);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		public List<PersistentCall> m_persistentCalls = new List<PersistentCall>();
		public void add_persistent_call(GameObject target, string method, object argument)
		{
			m_persistentCalls.Add(new PersistentCall { m_target = target, m_method = method, m_argument = argument });
		}
		protected void invoke_persistent(object dynamicArgument)
		{
			foreach (PersistentCall c in m_persistentCalls.ToArray()) if (c.m_target) c.invoke(dynamicArgument);
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction> m_calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_calls.Add(call); }
		public void RemoveAllListeners() { m_calls.Clear(); }
		public void Invoke()
		{
			invoke_persistent(null);
			foreach (UnityAction call in m_calls.ToArray()) call();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		[NonSerialized] readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }
		public void RemoveAllListeners() { m_calls.Clear(); }
		public void Invoke(T0 arg0)
		{
			invoke_persistent(arg0);
			foreach (UnityAction<T0> call in m_calls.ToArray()) call(arg0);
		}
	}
}

// Stand-in for UnityEngine.Events (UnityAction, UnityEvent): listener lists run in order by Invoke.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> m_calls = new List<UnityAction>();
		public void AddListener(UnityAction call) { m_calls.Add(call); }
		public void RemoveAllListeners() { m_calls.Clear(); }
		public void Invoke() { foreach (UnityAction call in m_calls.ToArray()) call(); }
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> m_calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { m_calls.Add(call); }
		public void RemoveAllListeners() { m_calls.Clear(); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in m_calls.ToArray()) call(arg0); }
	}
}

// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the script lifecycle runs on StandIn.Engine's simulated frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;
		internal bool m_awoken, m_started, m_onEnabled;
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				StandIn.Engine.enabled_changed(this);
			}
		}
		internal void enabled_raw(bool v) { m_enabled = v; }
		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();
		internal readonly List<StandIn.Invocation> m_invokes = new List<StandIn.Invocation>();

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(this, routine, null);
			// On an inactive object the error is logged as in Unity, but a coroutine that never
			// runs is returned, whereas Unity returns null.
			if (!m_gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return co; }
			m_coroutines.Add(co);
			co.step();
			return co;
		}
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var m = StandIn.Engine.find_method(GetType(), methodName, value);
			var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			Coroutine co = StartCoroutine(e);
			co.m_methodName = methodName;
			return co;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_root == routine) c.stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_methodName == methodName) c.stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines.ToArray()) c.stop(); }

		public void Invoke(string methodName, float time) { m_invokes.Add(new StandIn.Invocation(methodName, time, -1f)); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { m_invokes.Add(new StandIn.Invocation(methodName, time, repeatRate)); }
		public void CancelInvoke() { m_invokes.Clear(); }
		public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.m_method == methodName); }
	}
}

// Stand-in for Unity's coroutines and yield instructions, stepped by StandIn.Engine on simulated time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		internal string m_methodName;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		float m_waitUntil;
		internal bool m_done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			m_owner = owner;
			m_root = routine;
			m_methodName = methodName;
			m_stack.Push(routine);
		}

		internal void stop()
		{
			m_done = true;
			m_owner.m_coroutines.Remove(this);
		}

		bool waiting()
		{
			switch (m_wait)
			{
				case null: return false;
				case WaitForSeconds w: return Time.time < m_waitUntil;
				case WaitForSecondsRealtime w: return Time.realtimeSinceStartup < m_waitUntil;
				case CustomYieldInstruction c: return c.keepWaiting;
				case Coroutine c: return !c.m_done;
				case AsyncOperation a: return !a.isDone;
				default: return false;
			}
		}

		// Runs the routine until its next yield; called once at start, then once a frame while it waits for nothing.
		internal void step()
		{
			if (m_done) return;
			if (waiting()) return;
			m_wait = null;
			while (m_stack.Count > 0)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); stop(); return; }
				if (m_done) return;
				if (!more) { m_stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { m_stack.Push(nested); continue; }
				m_wait = y;
				if (y is WaitForSeconds ws) m_waitUntil = Time.time + ws.m_seconds;
				else if (y is WaitForSecondsRealtime wr) m_waitUntil = Time.realtimeSinceStartup + wr.waitTime;
				return;
			}
			stop();
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		public float waitTime { get; set; }
		float m_until = -1f;
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_until) return true;
				m_until = -1f;
				return false;
			}
		}
	}
	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal float m_progress;
		internal bool m_isDone;
		public bool isDone { get { return m_isDone; } }
		public float progress { get { return m_progress; } }
		/// <summary>
		/// The flag is only stored here and nothing in this class reads it, whereas in Unity a
		/// scene load holds at progress 0.9 until the flag turns true.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
		internal void finish() { m_progress = 1f; m_isDone = true; }
	}
}

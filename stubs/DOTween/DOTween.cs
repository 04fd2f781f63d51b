// Stand-in for DOTween's manager (DG.Tweening.DOTween, DOVirtual): keeps the live tweens and advances them each frame from a hidden driver object.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public enum Ease { Linear, InSine, InBack, OutBack, OutQuad }
	public enum LoopType { Restart, Yoyo, Incremental }
	public enum LogBehaviour { ErrorsOnly }

	public static class DOTween
	{
		static readonly List<Tween> s_tweens = new List<Tween>();
		static DOTweenComponent s_driver;

		/// <summary>
		/// All three arguments are ignored here. DOTween applies them as its recycling, safe-mode
		/// and log settings and returns an object for setting capacities. This stub only makes sure
		/// the hidden driver exists.
		/// </summary>
		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { make_driver(); }

		static void make_driver()
		{
			if (s_driver != null) return;
			var go = new GameObject("[DOTween]");
			UnityEngine.Object.DontDestroyOnLoad(go);
			s_driver = go.AddComponent<DOTweenComponent>();
		}

		internal static void add(Tween t) { make_driver(); s_tweens.Add(t); }
		internal static void remove(Tween t) { s_tweens.Remove(t); }

		public static void Clear(bool destroy = false)
		{
			foreach (Tween t in s_tweens) t.m_active = false;
			s_tweens.Clear();
			if (destroy && s_driver != null) UnityEngine.Object.Destroy(s_driver.gameObject);
			if (destroy) s_driver = null;
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			return each(targetOrId, t => t.Kill(complete));
		}

		internal static int each(object targetOrId, System.Action<Tween> action)
		{
			int n = 0;
			foreach (Tween t in s_tweens.ToArray())
				if (t.m_active && (ReferenceEquals(t.m_target, targetOrId) || Equals(t.m_id, targetOrId))) { action(t); n++; }
			return n;
		}

		public static List<Tween> TweensById(object id, bool playingOnly = false)
		{
			List<Tween> list = s_tweens.FindAll(t => t.m_active && Equals(t.m_id, id) && (t.m_playing || !playingOnly));
			return list.Count > 0 ? list : null;
		}

		public static Sequence Sequence() { return new Sequence(); }

		internal static void update(float deltaTime, float unscaledDeltaTime)
		{
			foreach (Tween t in s_tweens.ToArray())
			{
				if (!t.m_active || !t.m_playing) continue;
				if (t.target_lost()) t.m_active = false;
				else t.goto_time(t.m_elapsed + (t.m_unscaled ? unscaledDeltaTime : deltaTime) * t.timeScale);
			}
			s_tweens.RemoveAll(t => !t.m_active);
		}
	}

	internal sealed class DOTweenComponent : MonoBehaviour
	{
		void Update() { DOTween.update(Time.deltaTime, Time.unscaledDeltaTime); }
	}

	public static class DOVirtual
	{
		public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
		{
			Sequence s = DOTween.Sequence().AppendInterval(delay);
			s.m_unscaled = ignoreTimeScale;
			s.m_onComplete = callback;
			return s;
		}
	}
}

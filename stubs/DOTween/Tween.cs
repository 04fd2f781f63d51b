// Stand-in for DOTween's tweens (DG.Tweening.Tween, Tweener, Sequence and their settings): time, eases, loops, callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		public float timeScale = 1f;
		internal object m_id, m_target;
		internal Ease m_ease = Ease.OutQuad;
		internal LoopType m_loopType;
		internal int m_loops = 1;
		internal bool m_relative, m_unscaled, m_active = true, m_playing = true, m_started, m_completed;
		internal float m_duration, m_elapsed;
		internal TweenCallback m_onComplete, m_onUpdate;

		internal Tween() { DOTween.add(this); }

		internal abstract void startup();
		internal abstract void render(float p, int loop);

		internal bool target_lost() { return m_target is UnityEngine.Object o && o == null; }

		public void Kill(bool complete = false)
		{
			if (!m_active) return;
			if (complete && m_loops > 0) goto_time(m_duration * m_loops);
			m_active = false;
		}

		// Puts the tween at this much elapsed time: loops, yoyo and incremental steps, then OnUpdate and OnComplete.
		internal void goto_time(float elapsed)
		{
			if (!m_started) { m_started = true; startup(); }
			m_elapsed = elapsed;
			bool done = m_loops > 0 && elapsed >= m_duration * m_loops;
			int loop = done ? m_loops - 1 : 0;
			float pos = m_duration;
			if (!done && m_duration > 0f) { loop = (int)(elapsed / m_duration); pos = elapsed - loop * m_duration; }
			float p = m_duration > 0f ? pos / m_duration : 1f;
			if (m_loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
			render(p, m_loopType == LoopType.Incremental ? loop : 0);
			m_onUpdate?.Invoke();
			if (!done || m_completed) return;
			m_completed = true;
			m_active = false;
			m_onComplete?.Invoke();
		}

		internal static float ease(Ease e, float t)
		{
			const float s = 1.70158f;
			switch (e)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
				case Ease.InBack: return t * t * ((s + 1f) * t - s);
				case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
				default: return t * (2f - t);
			}
		}
	}

	// Moves a value of up to three components (the axes picked) from where it is at its first update to its end value.
	public sealed class Tweener : Tween
	{
		readonly Func<Vector3> m_get;
		readonly Action<Vector3> m_set;
		readonly Vector3 m_to;
		readonly int m_axes;
		internal Func<Vector3, Func<float, Vector3>> m_shape;
		internal VectorOptions m_options;
		Func<float, Vector3> m_curve;
		Vector3 m_start, m_end;

		internal Tweener(object target, Func<Vector3> get, Action<Vector3> set, Vector3 to, float duration, int axes = 7)
		{
			m_target = target; m_get = get; m_set = set; m_to = to; m_duration = duration; m_axes = axes;
		}

		internal override void startup()
		{
			if (target_lost()) return;
			m_start = m_get();
			m_end = pick(m_start, m_relative ? m_start + m_to : m_to, m_axes);
			if (m_shape != null) m_curve = m_shape(m_start);
		}

		internal override void render(float p, int loop)
		{
			if (target_lost()) return;
			float e = ease(m_ease, p);
			Vector3 v = (m_curve != null ? m_curve(e) : Vector3.LerpUnclamped(m_start, m_end, e)) + (m_end - m_start) * loop;
			if (m_options.snapping) v = new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));
			m_set(m_axes == 7 ? v : pick(m_get(), v, m_axes));
		}

		static Vector3 pick(Vector3 a, Vector3 b, int axes)
		{
			return new Vector3((axes & 1) != 0 ? b.x : a.x, (axes & 2) != 0 ? b.y : a.y, (axes & 4) != 0 ? b.z : a.z);
		}
	}

	// Plays its tweens and intervals one after another; the tweens it holds are driven by it alone.
	public sealed class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> m_items = new List<KeyValuePair<float, Tween>>();

		internal Sequence() { m_ease = Ease.Linear; }

		internal void append(Tween t)
		{
			DOTween.remove(t);
			m_items.Add(new KeyValuePair<float, Tween>(m_duration, t));
			m_duration += t.m_duration * t.m_loops;
		}

		internal override void startup() { }

		/// <summary>
		/// A held tween that has completed is skipped and never set back. So when this sequence
		/// loops or yoyos, the tweens it holds stay at their ends, whereas DOTween replays them on
		/// each loop.
		/// </summary>
		internal override void render(float p, int loop)
		{
			float time = ease(m_ease, p) * m_duration;
			foreach (KeyValuePair<float, Tween> item in m_items)
				if (time >= item.Key && !item.Value.m_completed) item.Value.goto_time(time - item.Key);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetId<T>(this T t, object id) where T : Tween { t.m_id = id; return t; }
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_ease = ease; return t; }
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.m_loops = loops == 0 ? 1 : loops;
			t.m_loopType = loopType;
			return t;
		}
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.m_relative = isRelative; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_onComplete = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.m_onUpdate = action; return t; }
		public static Sequence Append(this Sequence s, Tween t) { s.append(t); return s; }
		public static Sequence AppendInterval(this Sequence s, float interval) { s.m_duration += interval; return s; }
	}
}

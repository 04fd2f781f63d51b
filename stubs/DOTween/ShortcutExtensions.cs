// Stand-in for DOTween's shortcut methods (DG.Tweening.ShortcutExtensions and its UI/sprite modules): DO* tweens on transforms, graphics and sprites.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public enum RotateMode { FastBeyond360 }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Full3D, TopDown2D }

	public static class ShortcutExtensions
	{
		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return fade(target, () => target.color, c => target.color = c, endValue, duration);
		}
		public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return fade(target, () => target.color, c => target.color = c, endValue, duration);
		}
		static Tweener fade(object target, Func<Color> get, Action<Color> set, float endValue, float duration)
		{
			return new Tweener(target, () => new Vector3(get().a, 0f, 0f), v => { Color c = get(); c.a = v.x; set(c); }, new Vector3(endValue, 0f, 0f), duration, 1);
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return new Tweener(target, () => new Vector3(target.fillAmount, 0f, 0f), v => target.fillAmount = v.x, new Vector3(Mathf.Clamp01(endValue), 0f, 0f), duration, 1);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return snap(new Tweener(target, () => target.position, v => target.position = v, new Vector3(endValue, 0f, 0f), duration, 1), snapping);
		}
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return snap(local_move(target, endValue, duration, 7), snapping);
		}
		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return snap(local_move(target, new Vector3(0f, endValue, 0f), duration, 2), snapping);
		}
		static Tweener local_move(Transform target, Vector3 endValue, float duration, int axes)
		{
			return new Tweener(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, axes);
		}
		static Tweener snap(Tweener t, bool snapping) { t.m_options.snapping = snapping; return t; }

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return new Tweener(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}
		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return new Tweener(target, () => target.localScale, v => target.localScale = v, new Vector3(0f, endValue, 0f), duration, 2);
		}

		// Turns through the full angle difference of the Euler angles, past 360 degrees when asked.
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
		{
			return new Tweener(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration);
		}

		// Runs from the current local position through the waypoints at even speed along the line or curve.
		public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			var t = local_move(target, path[path.Length - 1], duration, 7);
			t.m_shape = start => path_curve(start, path, pathType, resolution);
			return t;
		}
		static Func<float, Vector3> path_curve(Vector3 start, Vector3[] path, PathType type, int resolution)
		{
			var pts = new List<Vector3> { start };
			pts.AddRange(path);
			var samples = new List<Vector3> { start };
			for (int i = 1; i < pts.Count; i++)
			{
				if (type == PathType.Linear) { samples.Add(pts[i]); continue; }
				Vector3 p1 = pts[i - 1], p2 = pts[i];
				Vector3 p0 = i > 1 ? pts[i - 2] : p1 * 2f - p2;
				Vector3 p3 = i + 1 < pts.Count ? pts[i + 1] : p2 * 2f - p1;
				for (int k = 1; k <= resolution; k++)
				{
					float u = k / (float)resolution;
					samples.Add(0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u)));
				}
			}
			var len = new float[samples.Count];
			for (int i = 1; i < len.Length; i++) len[i] = len[i - 1] + Vector3.Distance(samples[i - 1], samples[i]);
			return e =>
			{
				if (len.Length < 2) return start;
				float d = Mathf.Clamp01(e) * len[len.Length - 1];
				int i = 1;
				while (i < len.Length - 1 && len[i] < d) i++;
				float seg = len[i] - len[i - 1];
				return Vector3.LerpUnclamped(samples[i - 1], samples[i], seg > 0f ? (d - len[i - 1]) / seg : 1f);
			};
		}

		// Goes to the end position while hopping numJumps times up to jumpPower.
		public static Tweener DOLocalJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
		{
			// DOTween gives a Sequence for a jump, but this stub gives a single Tweener whose
			// shape adds the hops to a straight line. With numJumps 2 and eased progress e of
			// 0.25, f is 0.5, so the added height is 4 × jumpPower × 0.5 × 0.5, the full
			// jumpPower. At e of 0.5, f is 0 and the hop is back down.
			var t = local_move(target, endValue, duration, 7);
			t.m_shape = start => e =>
			{
				float f = e * numJumps;
				f -= Mathf.Floor(f);
				return Vector3.LerpUnclamped(start, endValue, e) + Vector3.up * (4f * jumpPower * f * (1f - f));
			};
			return snap(t, snapping);
		}

		// Jerks the position in the XY plane vibrato times, each time roughly opposite the last, then comes back.
		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			var t = new Tweener(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration).SetRelative().SetEase(Ease.Linear);
			t.m_shape = start =>
			{
				var pts = new Vector3[vibrato + 2];
				pts[0] = pts[vibrato + 1] = start;
				float angle = UnityEngine.Random.Range(0f, 360f);
				for (int i = 1; i <= vibrato; i++)
				{
					angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
					float s = fadeOut ? strength * (vibrato - i + 1) / vibrato : strength;
					pts[i] = start + new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f) * s;
				}
				return e =>
				{
					float f = Mathf.Clamp01(e) * (pts.Length - 1);
					int i = Mathf.Min((int)f, pts.Length - 2);
					return Vector3.LerpUnclamped(pts[i], pts[i + 1], f - i);
				};
			};
			return snap(t, snapping);
		}

		public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
		public static int DOPause(this Component target) { return DOTween.each(target, t => t.m_playing = false); }
		public static int DOPlay(this Component target) { return DOTween.each(target, t => t.m_playing = true); }
	}
}

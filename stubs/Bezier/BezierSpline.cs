// Stand-in for the BezierSolution spline plug-in: a spline through its points, joined by cubic Bézier segments with automatic control points, drawn into a LineRenderer.
using System.Collections.Generic;
using UnityEngine;

namespace BezierSolution
{
	public class BezierPoint : MonoBehaviour
	{
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
	}

	public class BezierSpline : MonoBehaviour
	{
		const int SEGMENT_SAMPLES = 10;
		readonly List<BezierPoint> m_points = new List<BezierPoint>();

		public BezierPoint this[int index] { get { return m_points[index]; } }

		public void Initialize(int pointCount)
		{
			foreach (BezierPoint p in m_points) Destroy(p.gameObject);
			m_points.Clear();
			for (int i = 0; i < pointCount; i++)
			{
				var go = new GameObject("Point" + i);
				go.transform.SetParent(transform, false);
				m_points.Add(go.AddComponent<BezierPoint>());
			}
		}

		/// <summary>The point at <paramref name="normalizedT"/> (0..1) along the spline.</summary>
		public Vector3 GetPoint(float normalizedT)
		{
			int segments = m_points.Count - 1;
			if (segments < 1) return segments == 0 ? m_points[0].position : transform.position;
			float t = Mathf.Clamp01(normalizedT) * segments;
			int i = Mathf.Min((int)t, segments - 1);
			t -= i;
			// Control points lie a third of the way along each point's tangent (the chord between its neighbours, halved).
			Vector3 p0 = m_points[i].position, p3 = m_points[i + 1].position;
			Vector3 p1 = p0 + tangent(i) / 3f, p2 = p3 - tangent(i + 1) / 3f;
			float u = 1f - t;
			return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
		}

		Vector3 tangent(int i)
		{
			Vector3 prev = m_points[Mathf.Max(i - 1, 0)].position, next = m_points[Mathf.Min(i + 1, m_points.Count - 1)].position;
			return (next - prev) * 0.5f;
		}

		/// <summary>Puts the curve into this object's LineRenderer: the points alone, or <see cref="SEGMENT_SAMPLES"/> samples per segment when smooth.</summary>
		public void DrawSplineWithLineRenderer(bool smooth)
		{
			LineRenderer lr = GetComponent<LineRenderer>();
			if (lr == null) lr = gameObject.AddComponent<LineRenderer>();
			int segments = Mathf.Max(m_points.Count - 1, 0);
			int count = m_points.Count == 0 ? 0 : (smooth ? segments * SEGMENT_SAMPLES : segments) + 1;
			var positions = new Vector3[count];
			for (int k = 0; k < count; k++) positions[k] = GetPoint(count == 1 ? 0f : (float)k / (count - 1));
			lr.positionCount = count;
			lr.SetPositions(positions);
		}
	}
}

// Stand-in for UnityEngine.Transform and RectTransform: a real hierarchy with local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		Transform m_parent;
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal Transform() { }
		internal virtual void copy_from(Transform o)
		{
			m_localPosition = o.m_localPosition; m_localRotation = o.m_localRotation; m_localScale = o.m_localScale;
			m_parent = o.m_parent;
			if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(o)] = this;
			m_children.AddRange(o.m_children);
			foreach (Transform c in m_children) c.m_parent = this;
		}

		internal void copy_from_local(Transform o)
		{
			m_localPosition = o.m_localPosition; m_localRotation = o.m_localRotation; m_localScale = o.m_localScale;
			if (this is RectTransform r && o is RectTransform ro) { r.sizeDelta = ro.sizeDelta; r.pivot = ro.pivot; r.anchorMin = ro.anchorMin; r.anchorMax = ro.anchorMax; }
		}
		internal void attach(Transform p) { m_parent = p; p.m_children.Add(this); }

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = p;
			if (p != null) { p.m_children.Add(this); gameObject.m_dontDestroy = false; }
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_localScale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
			}
			bool now = gameObject.activeInHierarchy;
			if (was != now) StandIn.Engine.active_changed(gameObject, now);
		}
		static float div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public void SetSiblingIndex(int index)
		{
			// A root transform keeps its place in this stub; in Unity, SetSiblingIndex also orders
			// root objects in the scene.
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
		}
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.m_children) if (c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = m_localScale;
				for (Transform t = m_parent; t != null; t = t.m_parent) s = Vector3.Scale(s, t.m_localScale);
				return s;
			}
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(div(local.x, s.x), div(local.y, s.y), div(local.z, s.z));
		}
		public void Rotate(Vector3 euler) { m_localRotation = m_localRotation * Quaternion.Euler(euler); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		internal override void copy_from(Transform o)
		{
			base.copy_from(o);
			if (o is RectTransform r) { sizeDelta = r.sizeDelta; pivot = r.pivot; anchorMin = r.anchorMin; anchorMax = r.anchorMax; }
		}
		/// <summary>
		/// rect comes from sizeDelta and pivot only; Unity also adds the parent's size along any
		/// axis where anchorMin and anchorMax differ.
		/// </summary>
		public Rect rect { get { Vector2 s = sizeDelta; return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y); } }
	}
}

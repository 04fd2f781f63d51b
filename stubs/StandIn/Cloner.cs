// Stand-in for Unity's Instantiate: copies a GameObject tree with its components' serialized fields, references inside the tree pointing at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	public static class Cloner
	{
		public static Object clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// Unity copies a ScriptableObject or other asset through serialization, so the copy
			// gets its own lists and nested objects; MemberwiseClone here shares them with the
			// original.
			if (src == null) return (Object)typeof(Object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
			var map = new Dictionary<Object, Object>();
			GameObject copy = copy_tree(src, map);
			copy.name = src.name + "(Clone)";
			copy.m_activeSelf = false;
			foreach (var pair in map.ToArray())
				if (pair.Key is Component c && !(c is Transform)) copy_fields(c, (Component)pair.Value, map);
			if (parent != null) copy.transform.SetParent(parent, worldPositionStays);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			copy.SetActive(src.m_activeSelf);
			return original is GameObject ? copy : map[original];
		}

		static GameObject copy_tree(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name, src.transform is RectTransform);
			go.tag = src.tag;
			go.layer = src.layer;
			go.m_activeSelf = src.m_activeSelf;
			go.transform.copy_from_local(src.transform);
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_gameObject = go;
				go.m_components.Add(n);
				if (c is Behaviour b) ((Behaviour)n).enabled_raw(b.enabled);
				map[c] = n;
			}
			foreach (Transform child in src.transform.m_children)
			{
				GameObject cc = copy_tree(child.gameObject, map);
				cc.transform.attach(go.transform);
			}
			return go;
		}

		static bool engine_type(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform);
		}

		/// <summary>Copies what Unity would serialize: for the game's scripts public or [SerializeField] fields; for the stand-ins' own components every field.</summary>
		internal static void copy_fields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && !engine_type(t); t = t.BaseType)
			{
				bool standIn = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (standIn ? f.IsNotSerialized : !serialized(f)) continue;
					if (f.IsInitOnly && !standIn) continue;
					f.SetValue(to, map_value(f.GetValue(from), map, 0));
				}
			}
		}
		public static bool serialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsNotSerialized || f.IsLiteral) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			Type t = f.FieldType;
			return !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>));
		}
		static object map_value(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
			if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			// Unity serializes nested plain classes down to a depth of ten; past depth four here
			// the nested value is shared with the original rather than copied.
			if (depth > 4) return v;
			if (v is Array a)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(map_value(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) n.Add(map_value(e, map, depth + 1));
				return n;
			}
			// Unity copies a [Serializable] class even without a parameterless constructor; here
			// such a class falls through and the original instance is shared.
			if (t.IsClass && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
			{
				object n = Activator.CreateInstance(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsInitOnly && !f.IsNotSerialized) f.SetValue(n, map_value(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}

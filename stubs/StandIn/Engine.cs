// The stand-in for the Unity player loop: simulated frames of 1/60 s running the script lifecycle, coroutines, invokes, destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
	public sealed class Invocation
	{
		public readonly string m_method;
		public float m_time;
		public readonly float m_repeat;
		public Invocation(string method, float time, float repeat) { m_method = method; m_time = time; m_repeat = repeat; }
	}

	public static class Engine
	{
		public const float FRAME = 1f / 60f;
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<KeyValuePair<UnityEngine.Object, float>> s_destroys = new List<KeyValuePair<UnityEngine.Object, float>>();
		static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
		internal static string s_pendingScene;
		internal static AsyncOperation s_pendingAsync;

		/// <summary>Builds the named scene's objects; set by the player. Returns false for a scene it does not know.</summary>
		public static Func<string, bool> sceneBuilder;
		public static bool quitRequested;
		public static string activeScene = "";

		internal static void register(GameObject go) { s_objects.Add(go); }
		internal static GameObject[] all_objects() { return s_objects.Where(g => !g.m_destroyed && !g.m_asset).ToArray(); }
		public static GameObject[] roots() { return all_objects().Where(g => g.transform.parent == null).ToArray(); }

		internal static MethodInfo find_method(Type type, string name, object arg)
		{
			string key = type.FullName + "." + name + (arg == null ? "" : ":" + arg.GetType().FullName);
			if (s_methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null; t = t.BaseType)
			{
				foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (c.Name != name) continue;
					var ps = c.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))))
					{
						if (m == null || ps.Length == (arg == null ? 0 : 1)) m = c;
					}
				}
			}
			s_methods[key] = m;
			return m;
		}

		static void call(Behaviour b, string name)
		{
			if (!(b is MonoBehaviour mb)) return;
			MethodInfo m = find_method(b.GetType(), name, null);
			if (m == null || m.GetParameters().Length != 0) return;
			try
			{
				object ret = m.Invoke(b, null);
				// Any lifecycle method returning IEnumerator, Awake and Update included, starts a
				// coroutine here; Unity runs only Start as a coroutine.
				if (ret is IEnumerator e && mb.m_gameObject.activeInHierarchy) mb.StartCoroutine(e);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		static void awake_and_enable(Behaviour b)
		{
			if (b.m_destroyed || !b.m_gameObject.activeInHierarchy) return;
			if (!b.m_awoken) { b.m_awoken = true; call(b, "Awake"); }
			if (b.enabled && !b.m_onEnabled && !b.m_destroyed && b.m_gameObject.activeInHierarchy) { b.m_onEnabled = true; call(b, "OnEnable"); }
		}
		static void disable(Behaviour b)
		{
			if (b is MonoBehaviour mb && !mb.m_gameObject.activeInHierarchy) mb.StopAllCoroutines();
			if (!b.m_onEnabled) return;
			b.m_onEnabled = false;
			call(b, "OnDisable");
		}

		internal static void component_added(Component c)
		{
			if (c is Behaviour b && c.m_gameObject.activeInHierarchy) awake_and_enable(b);
		}
		internal static void enabled_changed(Behaviour b)
		{
			if (!b.m_gameObject.activeInHierarchy) return;
			if (b.enabled) awake_and_enable(b); else disable(b);
		}
		static IEnumerable<GameObject> subtree(GameObject go)
		{
			yield return go;
			foreach (Transform c in go.transform.m_children.ToArray())
				if (c.gameObject.m_activeSelf) foreach (GameObject g in subtree(c.gameObject)) yield return g;
		}
		internal static void active_changed(GameObject go, bool now)
		{
			foreach (GameObject g in subtree(go).ToArray())
				foreach (Component c in g.m_components.ToArray())
					if (c is Behaviour b) { if (now) awake_and_enable(b); else disable(b); }
		}

		internal static void schedule_destroy(UnityEngine.Object obj, float t) { s_destroys.Add(new KeyValuePair<UnityEngine.Object, float>(obj, Time.time + t)); }
		internal static void destroy_now(UnityEngine.Object obj)
		{
			if (obj.m_destroyed) return;
			if (obj is GameObject go)
			{
				GameObject[] all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
				foreach (GameObject g in all)
					foreach (Component c in g.m_components.ToArray())
						if (c is Behaviour b) disable(b);
				foreach (GameObject g in all)
					foreach (Component c in g.m_components.ToArray())
						if (c is Behaviour b && b.m_awoken) call(b, "OnDestroy");
				if (go.transform.parent != null) go.transform.parent.m_children.Remove(go.transform);
				foreach (GameObject g in all)
				{
					g.m_destroyed = true;
					foreach (Component c in g.m_components) { c.m_destroyed = true; (c as MonoBehaviour)?.m_coroutines.Clear(); }
					s_objects.Remove(g);
				}
			}
			else if (obj is Component c)
			{
				if (c is Transform) return;
				if (c is Behaviour b) { disable(b); if (b.m_awoken) call(b, "OnDestroy"); }
				(c as MonoBehaviour)?.StopAllCoroutines();
				c.m_destroyed = true;
				c.m_gameObject.m_components.Remove(c);
			}
			else obj.m_destroyed = true;
		}

		/// <summary>Runs one frame of simulated time.</summary>
		public static void frame()
		{
			Time.advance(FRAME);
			MonoBehaviour[] live = live_behaviours();
			foreach (MonoBehaviour b in live)
				if (!b.m_started && b.isActiveAndEnabled && !b.m_destroyed) { b.m_started = true; call(b, "Start"); }
			foreach (MonoBehaviour b in live) if (b.m_started && b.isActiveAndEnabled && !b.m_destroyed) call(b, "Update");
			foreach (MonoBehaviour b in live_behaviours(true))
			{
				foreach (Coroutine co in b.m_coroutines.ToArray()) if (!b.m_destroyed && b.m_gameObject.activeInHierarchy) co.step();
				foreach (Invocation inv in b.m_invokes.ToArray())
				{
					inv.m_time -= Time.deltaTime;
					if (inv.m_time > 0f || b.m_destroyed) continue;
					if (inv.m_repeat > 0f) inv.m_time += inv.m_repeat; else b.m_invokes.Remove(inv);
					MethodInfo m = find_method(b.GetType(), inv.m_method, null);
					try { m?.Invoke(b, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				}
			}
			foreach (MonoBehaviour b in live) if (b.m_started && b.isActiveAndEnabled && !b.m_destroyed) call(b, "LateUpdate");
			foreach (var d in s_destroys.ToArray())
				if (d.Value <= Time.time) { s_destroys.Remove(d); destroy_now(d.Key); }
			Input.end_frame();
			scene_step();
		}
		static MonoBehaviour[] live_behaviours(bool withDisabled = false)
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject g in all_objects())
				if (g.activeInHierarchy)
					foreach (Component c in g.m_components) if (c is MonoBehaviour mb && (withDisabled || mb.enabled)) list.Add(mb);
			return list.ToArray();
		}

		public static void run(float seconds)
		{
			// Every frame lasts exactly 1/60 s, unlike Unity's varying frames, so wait 0.5 runs 30
			// frames and any wait under 1/120 s runs none.
			long frames = (long)Math.Round(seconds / FRAME);
			for (long i = 0; i < frames && !quitRequested; i++) frame();
		}

		static void scene_step()
		{
			if (s_pendingAsync != null)
			{
				AsyncOperation op = s_pendingAsync;
				if (op.m_progress < 0.9f) op.m_progress = Math.Min(0.9f, op.m_progress + 0.3f);
				else if (op.allowSceneActivation) { s_pendingAsync = null; load(s_pendingScene); op.finish(); }
				return;
			}
			if (s_pendingScene != null) load(s_pendingScene);
		}

		/// <summary>Drops the scene's objects (not those kept by DontDestroyOnLoad) and builds the named scene.</summary>
		public static void load(string scene)
		{
			s_pendingScene = null;
			foreach (GameObject g in roots()) if (!g.m_dontDestroy) destroy_now(g);
			activeScene = scene;
			if (sceneBuilder == null || !sceneBuilder(scene)) Debug.Log("scene requested: " + scene);
		}
	}
}

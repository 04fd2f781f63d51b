// The stand-in for the Unity player: loads the first scene and runs the game on simulated frames, driven by commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;

namespace Player
{
	public static class Program
	{
		public const string FIRST_SCENE = "start";

		public static int Main(string[] args)
		{
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			start();
			string line;
			while (!Engine.quitRequested && (line = input.ReadLine()) != null)
			{
				string result = command(line);
				if (result == null) break;
				if (result.Length > 0) Console.WriteLine(result);
			}
			Servers.stop();
			return 0;
		}

		/// <summary>Points the game's hosts at the servers' stand-in, builds scenes from scenes/*.json and loads the first.</summary>
		public static void start()
		{
			Assembly.Load("Game");
			Servers.start();
			Engine.sceneBuilder = build_scene;
			Engine.load(FIRST_SCENE);
		}

		static bool build_scene(string name)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "scenes", name + ".json");
			// A scene without a file still counts as loaded: the old scene's objects are already
			// destroyed and the new one stays empty, whereas Unity refuses a scene missing from
			// the build list, logs an error and keeps the current scene.
			if (!File.Exists(file)) { Console.WriteLine("scene: " + name + " (not in the player's scene list)"); return true; }
			Console.WriteLine("scene: " + name);
			SceneBuilder.build_scene(File.ReadAllText(file));
			return true;
		}

		/// <summary>Runs one command line; returns what it prints, or null for quit.</summary>
		public static string command(string line)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, 4, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#")) return "";
			try
			{
				switch (w[0])
				{
					case "wait": Engine.run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); return "";
					case "show": return show(w.Length > 1 ? w[1] : null);
					case "where": return where(w[1]);
					case "click": return click(w[1]);
					case "send": return send(w[1], w[2], w.Length > 3 ? w[3] : null);
					case "type": find(w[1]).GetComponent<UnityEngine.UI.InputField>().text = string.Join(" ", w, 2, w.Length - 2); Engine.frame(); return "";
					case "touch": Input.touch(float.Parse(w[1]), float.Parse(w[2])); Engine.frame(); return "";
					case "key": Input.press_key((KeyCode)Enum.Parse(typeof(KeyCode), w[1])); Engine.frame(); return "";
					case "quit": return null;
					default: return "unknown command: " + w[0];
				}
			}
			catch (Exception e) when (!(e is OutOfMemoryException))
			{
				return "error: " + (e.InnerException ?? e).Message;
			}
		}

		static GameObject find(string path)
		{
			GameObject go = GameObject.Find(path);
			if (go == null) throw new ArgumentException("no active object " + path);
			return go;
		}

		static string click(string path)
		{
			GameObject go = find(path);
			var button = go.GetComponent<UnityEngine.UI.Button>();
			if (button != null)
			{
				if (!button.isActiveAndEnabled || !button.interactable) return "not interactable: " + path;
				button.onClick.Invoke();
			}
			else
			{
				var toggle = go.GetComponent<UnityEngine.UI.Toggle>();
				if (toggle == null) return "no button or toggle: " + path;
				if (!toggle.isActiveAndEnabled || !toggle.interactable) return "not interactable: " + path;
				toggle.isOn = !toggle.isOn;
			}
			Engine.frame();
			return "";
		}

		/// <summary>An active object's position in its parent (map and battle coordinates), to the unit; pooled copies of the same name may lie beside it.</summary>
		static string where(string path)
		{
			string[] names = path.Split('/');
			Transform t = find(names[0]).transform;
			for (int i = 1; i < names.Length && t != null; i++)
				t = t.Cast<Transform>().FirstOrDefault(c => c.name == names[i] && c.gameObject.activeSelf);
			if (t == null) throw new ArgumentException("no active object " + path);
			Vector3 p = t.localPosition;
			return path + " at " + Mathf.RoundToInt(p.x) + " " + Mathf.RoundToInt(p.y);
		}

		static string send(string path, string method, string arg)
		{
			object value = null;
			if (arg != null)
			{
				int i; float f;
				if (int.TryParse(arg, out i)) value = i;
				else if (float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f)) value = f;
				else value = arg;
			}
			find(path).SendMessage(method, value);
			Engine.frame();
			return "";
		}

		/// <summary>The stand-in's screen: the active objects under a path with their texts, images and button states.</summary>
		public static string show(string path)
		{
			var sb = new StringBuilder();
			sb.AppendLine("[" + Engine.activeScene + "]");
			IEnumerable<GameObject> roots = path == null ? Engine.roots().Where(g => g.name != "[assets]") : new[] { find(path) };
			foreach (GameObject r in roots) show(r, 0, sb);
			return sb.ToString().TrimEnd();
		}

		static void show(GameObject go, int depth, StringBuilder sb)
		{
			if (!go.activeInHierarchy) return;
			sb.Append(new string(' ', depth * 2)).Append(go.name);
			foreach (Component c in go.GetComponents<Component>())
			{
				string d = describe(c);
				if (d != null) sb.Append(' ').Append(d);
			}
			sb.AppendLine();
			foreach (Transform child in go.transform) show(child.gameObject, depth + 1, sb);
		}

		static string describe(Component c)
		{
			Type t = c.GetType();
			if (c is Transform || t.Namespace == "UnityEngine.EventSystems") return null;
			var parts = new List<string>();
			foreach (string p in new[] { "text", "isOn", "interactable", "value", "fillAmount" })
			{
				PropertyInfo pi = t.GetProperty(p);
				if (pi != null) parts.Add(p == "text" ? "\"" + (pi.GetValue(c) + "").Replace("\n", "\\n") + "\"" : p + "=" + pi.GetValue(c));
			}
			foreach (string p in new[] { "sprite", "texture" })
			{
				PropertyInfo pi = t.GetProperty(p);
				if (pi != null && pi.GetValue(c) is UnityEngine.Object o && o) parts.Add(p + "=" + o.name);
			}
			// A UI skeleton (SkeletonGraphic) shows as its skeleton's name.
			if (c is UnityEngine.UI.Graphic && t.GetField("skeletonDataAsset")?.GetValue(c) is UnityEngine.Object s && s) parts.Add("skeleton=" + s.name);
			if (c is Behaviour b && !b.enabled) parts.Add("disabled");
			return "<" + t.Name + (parts.Count > 0 ? " " + string.Join(" ", parts) : "") + ">";
		}
	}

	/// <summary>Starts the servers' stand-in on loopback unless GAME_SERVER names one (or "none").</summary>
	static class Servers
	{
		static bool s_started;
		public static void start()
		{
			if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER"))) return;
			Environment.SetEnvironmentVariable("GAME_SERVER", StandIn.Servers.ServerStandIn.start());
			s_started = true;
		}
		public static void stop() { if (s_started) StandIn.Servers.ServerStandIn.stop(); }
	}
}

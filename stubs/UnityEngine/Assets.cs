// Stand-in for Unity's assets and Resources: text assets and prefab descriptions come from the game's Resources folder; art and sound are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;
		public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(byte[] bytes) { m_bytes = bytes; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_bytes); } }
		public byte[] bytes { get { return m_bytes; } }
	}
	public class Texture : Object
	{
		public virtual int width { get; set; } = 4;
		public virtual int height { get; set; } = 4;
	}
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		/// <summary>Reads the size from PNG bytes; the pixels stay blank.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P') return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			return true;
		}
	}
	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; } = new Texture2D(4, 4);
		public Rect rect { get { return new Rect(0, 0, texture.width, texture.height); } }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get { return new Vector2(texture.width / 2f, texture.height / 2f); } }
		/// <summary>
		/// Ignores the rect and pivot it is given, so the sprite always spans the whole texture and
		/// pivots at its centre; Unity keeps the rect and pivot that are passed in.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, name = texture.name }; }
	}
	/// <summary>
	/// Every clip here reports a length of one second, whereas Unity reports the clip's real
	/// duration.
	/// </summary>
	public class AudioClip : Object { public float length { get { return 1f; } } }
	public class RuntimeAnimatorController : Object { }
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		public static string root()
		{
			string r = Environment.GetEnvironmentVariable("GAME_RESOURCES");
			return string.IsNullOrEmpty(r) ? Path.Combine(AppContext.BaseDirectory, "Resources") : r;
		}
		static string file(string path, params string[] exts)
		{
			foreach (string e in exts)
			{
				string f = Path.Combine(root(), path + e);
				if (File.Exists(f)) return f;
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			string key = type.Name + ":" + path;
			Object o;
			if (s_cache.TryGetValue(key, out o) && o) return o;
			o = load_new(path, type);
			if (o != null) { o.name = Path.GetFileName(path); s_cache[key] = o; }
			return o;
		}
		static Object load_new(string path, Type type)
		{
			string f;
			if (type == typeof(TextAsset))
				return (f = file(path, ".json", ".txt", ".bytes", ".csv", ".xml")) == null ? null : new TextAsset(File.ReadAllBytes(f));
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(Object))
			{
				f = file(path, ".prefab.json");
				if (f == null) return type == typeof(Object) ? load_new(path, typeof(TextAsset)) : null;
				// A prefab variant, {"base":"<path>"}, is its base's objects; like any loaded asset it takes its own name.
				string json = File.ReadAllText(f);
				for (JsonNode b; (b = JsonNode.Parse(json)["base"]) != null; ) json = File.ReadAllText(file((string)b, ".prefab.json"));
				GameObject prefab = StandIn.SceneBuilder.build_prefab(json, Path.GetFileName(path));
				return type == typeof(GameObject) || type == typeof(Object) ? prefab : (Object)prefab.GetComponent(type);
			}
			if (type == typeof(Sprite)) return new Sprite();
			if (type == typeof(Texture) || type == typeof(Texture2D)) return new Texture2D(4, 4);
			if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
			{
				// Art, sound and other assets: a blank placeholder of the asked type.
				object blank = StandIn.Placeholders.make(type, path);
				if (blank != null) return (Object)blank;
				return (Object)Activator.CreateInstance(type, true);
			}
			return null;
		}
		public static T[] LoadAll<T>(string path) where T : Object
		{
			T one = Load<T>(path);
			// Gives at most the one asset at the path itself, whereas Unity's LoadAll returns
			// every asset of the type inside that folder.
			return one == null ? new T[0] : new[] { one };
		}
	}
}

namespace StandIn
{
	/// <summary>Makers of blank placeholders for asset types that other stand-ins define (Spine skeletons, fonts...).</summary>
	public static class Placeholders
	{
		public static readonly Dictionary<Type, Func<string, object>> s_makers = new Dictionary<Type, Func<string, object>>();
		internal static object make(Type type, string path)
		{
			foreach (var m in s_makers) if (m.Key.IsAssignableFrom(type)) return m.Value(path);
			return null;
		}
	}
}

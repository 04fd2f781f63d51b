// Stand-in for Unity's Time, Debug, Application, Screen, PlayerPrefs and small engine statics; settings come from environment variables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale { get; set; } = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Simulated like the other clocks and moved only by Time.advance, whereas Unity's value
		/// follows the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		internal static void advance(float frame)
		{
			unscaledDeltaTime = frame;
			unscaledTime += frame;
			deltaTime = frame * timeScale;
			time += deltaTime;
		}
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		/// <summary>The log goes to standard error; GAME_LOG=0 keeps only errors and exceptions.</summary>
		public static Action<LogType, string> s_sink = (t, m) =>
		{
			if (t == LogType.Log || t == LogType.Warning) { if (Environment.GetEnvironmentVariable("GAME_LOG") == "0") return; }
			Console.Error.WriteLine("[" + t + "] " + m);
		};
		public static void Log(object message) { s_sink(LogType.Log, message?.ToString()); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { s_sink(LogType.Warning, message?.ToString()); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { s_sink(LogType.Error, message?.ToString()); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { s_sink(LogType.Exception, e?.ToString()); }
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
	}

	public static class Application
	{
		public static string dataDir()
		{
			string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
			if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "gamedata");
			Directory.CreateDirectory(dir);
			return Path.GetFullPath(dir);
		}
		public static string persistentDataPath { get { return dataDir(); } }
		public static string temporaryCachePath { get { string d = Path.Combine(dataDir(), "cache"); Directory.CreateDirectory(d); return d; } }
		public static SystemLanguage systemLanguage
		{
			get
			{
				SystemLanguage l;
				return Enum.TryParse(Environment.GetEnvironmentVariable("GAME_LANGUAGE") ?? "", true, out l) ? l : SystemLanguage.English;
			}
		}
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// A fixed version string here, whereas Unity returns the version set in the project's
		/// player settings.
		/// </summary>
		public static string version { get { return "1.0.0"; } }
		/// <summary>
		/// Starts at 60 here, whereas Unity's default is -1.
		/// </summary>
		public static int targetFrameRate { get; set; } = 60;
		/// <summary>Pages the game opens are printed, as the stand-in's browser.</summary>
		public static void OpenURL(string url) { Console.WriteLine("open url: " + url); }
		public static void Quit() { StandIn.Engine.quitRequested = true; Console.WriteLine("application quit"); }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		/// <summary>
		/// A fixed 320 here, whereas Unity reports the density of the device's screen.
		/// </summary>
		public static float dpi { get { return 320f; } }
		public static int sleepTimeout { get; set; }
		public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
	}

	/// <summary>Plain preferences kept in a file "prefs.txt" in the data folder (one key a line: type, key, value).</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_prefs;
		static string s_file;
		static Dictionary<string, string> prefs()
		{
			string file = Path.Combine(Application.persistentDataPath, "prefs.txt");
			if (s_prefs != null && s_file == file) return s_prefs;
			s_file = file;
			s_prefs = new Dictionary<string, string>();
			if (File.Exists(file))
				foreach (string line in File.ReadAllLines(file))
				{
					int tab = line.IndexOf('\t');
					if (tab > 0) s_prefs[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
				}
			return s_prefs;
		}
		static string get(string key) { string v; return prefs().TryGetValue(key, out v) ? v : null; }
		/// <summary>
		/// Every set rewrites the whole file at once, whereas Unity keeps changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		static void set(string key, string v) { prefs()[key] = v; Save(); }
		public static int GetInt(string key, int defaultValue = 0) { int v; return int.TryParse(get(key), out v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { float v; return float.TryParse(get(key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return get(key) ?? defaultValue; }
		public static void SetInt(string key, int value) { set(key, value.ToString()); }
		public static void SetFloat(string key, float value) { set(key, value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { set(key, value ?? ""); }
		public static bool HasKey(string key) { return prefs().ContainsKey(key); }
		public static void DeleteAll() { prefs().Clear(); Save(); }
		public static void Save()
		{
			prefs();
			File.WriteAllLines(s_file, s_prefs.Select(p => Uri.EscapeDataString(p.Key) + "\t" + Uri.EscapeDataString(p.Value)));
		}
	}

	public static class Caching { public static bool CleanCache() { return true; } }
	public static class StackTraceUtility { public static string ExtractStackTrace() { return Environment.StackTrace; } }

	/// <summary>Crash reports of the last run: the stand-in's player records none.</summary>
	public sealed class CrashReport
	{
		public static CrashReport[] reports { get { return new CrashReport[0]; } }
		public DateTime time;
		public string text;
		public void Remove() { }
	}


	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}

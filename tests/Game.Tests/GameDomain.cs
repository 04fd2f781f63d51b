using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Game.Tests
{
	/// <summary>
	/// The game loaded afresh in this process, as a new run of the program would be: its own copy of the game's,
	/// the stand-ins' and the player's assemblies (so every static starts clean), over a data folder.
	/// </summary>
	public sealed class GameDomain : IDisposable
	{
		sealed class Context : AssemblyLoadContext
		{
			public Context() : base(true) { }
			protected override Assembly Load(AssemblyName name)
			{
				string file = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
				return File.Exists(file) && name.Name != "Game.Tests" && !name.Name.StartsWith("xunit") ? LoadFromAssemblyPath(file) : null;
			}
		}

		static readonly object s_lock = new object();
		readonly Context m_context = new Context();
		readonly IDisposable m_reflection;
		public readonly Assembly m_game, m_stubs, m_player;

		/// <summary>Environment settings are the process's: one domain at a time runs.</summary>
		public GameDomain(string dataDir, string language = "English", string server = "none")
		{
			System.Threading.Monitor.Enter(s_lock);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
			Environment.SetEnvironmentVariable("GAME_LANGUAGE", language);
			Environment.SetEnvironmentVariable("GAME_SERVER", server);
			Environment.SetEnvironmentVariable("GAME_LOG", "0");
			// Assembly.Load by name (BinaryFormatter's) resolves in this context.
			m_reflection = m_context.EnterContextualReflection();
			m_stubs = m_context.LoadFromAssemblyName(new AssemblyName("Stubs"));
			m_game = m_context.LoadFromAssemblyName(new AssemblyName("Game"));
			m_player = m_context.LoadFromAssemblyName(new AssemblyName("Player"));
		}

		public Type type(string name) { return m_game.GetType(name) ?? m_stubs.GetType(name, true); }
		public object call(string typeName, string method, params object[] args)
		{
			return type(typeName).GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
		}
		/// <summary>A singleton's instance(), to use with dynamic.</summary>
		public dynamic instance(string typeName) { return call(typeName, "instance"); }

		/// <summary>Runs the player's start (the first scene) in this domain.</summary>
		public void start() { m_player.GetType("Player.Program").GetMethod("start").Invoke(null, null); }
		/// <summary>A player command; returns what it prints.</summary>
		public string command(string line) { return (string)m_player.GetType("Player.Program").GetMethod("command").Invoke(null, new object[] { line }); }
		public void run(float seconds) { call("StandIn.Engine", "run", seconds); }

		/// <summary>A data folder set up by a run in this process with the game's own calls; pastTitle puts the title's first run behind it.</summary>
		public static void prepare(string dir, bool pastTitle, Action<GameDomain, dynamic, dynamic> set)
		{
			using (var game = new GameDomain(dir))
			{
				dynamic data = game.instance("DataManager");
				game.run(0.1f);
				dynamic globals = game.instance("Globals");
				if (pastTitle) globals.firstRun = false;
				set?.Invoke(game, globals, data);
			}
		}

		/// <summary>The game started over the data folder, with the player's commands run in this process.</summary>
		public static GameDomain started(string dir, params string[] commands)
		{
			var game = new GameDomain(dir);
			game.start();
			foreach (string c in commands) game.command(c);
			return game;
		}

		/// <summary>The saved game, as a new run over the data folder reads it.</summary>
		public static void saved(string dir, Action<dynamic, dynamic> check)
		{
			using (var game = new GameDomain(dir))
			{
				game.instance("DataManager");
				game.run(0.1f);
				check(game.instance("Globals"), game.instance("DataManager"));
			}
		}

		public void Dispose()
		{
			m_reflection.Dispose();
			m_context.Unload();
			System.Threading.Monitor.Exit(s_lock);
		}
	}
}

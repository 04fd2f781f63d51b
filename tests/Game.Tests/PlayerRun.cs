using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Game.Tests
{
	/// <summary>Runs the program's start (the stand-in player) as a new process over a data folder, feeding it commands.</summary>
	public sealed class PlayerRun : IDisposable
	{
		public readonly string m_dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		public readonly Dictionary<string, string> m_env = new Dictionary<string, string>();

		public PlayerRun() { Directory.CreateDirectory(m_dataDir); }

		/// <summary>Starts the player, runs the commands and returns what it printed.</summary>
		public string run(params string[] commands)
		{
			var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\"")
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
				WorkingDirectory = m_dataDir,
			};
			psi.Environment["GAME_DATA_DIR"] = m_dataDir;
			psi.Environment["GAME_LOG"] = "0";
			// Not what an in-process game of another test left in this process's environment.
			psi.Environment.Remove("GAME_SERVER");
			psi.Environment.Remove("GAME_LANGUAGE");
			foreach (var e in m_env) psi.Environment[e.Key] = e.Value;
			using (Process p = Process.Start(psi))
			{
				var err = p.StandardError.ReadToEndAsync();
				foreach (string c in commands) p.StandardInput.WriteLine(c);
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(output); }
				return output + err.Result;
			}
		}

		/// <summary>A later run's title (the cross-promotion's close, the more-games popup's start, the touch), then the commands in the lobby.</summary>
		public static string[] lobby(params string[] commands)
		{
			return new[] { "wait 1.1", "click CanvasPopup/popupCrossPromotion/root/btnClose", "wait 1", "click CanvasPopup/popupMoreGame/root/btnStart", "wait 1", "click Canvas/SceneStartVelrovo/touch", "wait 2" }.Concat(commands).ToArray();
		}

		public void Dispose() { try { Directory.Delete(m_dataDir, true); } catch (IOException) { } }
	}
}

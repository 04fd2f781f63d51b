// Stands in for GooglePlayGames.PlayGamesPlatform: sign-in answers from GAME_SIGNED_IN; scores and achievements are logged and kept in lists.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform s_instance;

		public static PlayGamesPlatform Instance { get { return s_instance ?? (s_instance = new PlayGamesPlatform()); } }

		// What was reported this run (the stand-in's leaderboards and achievements).
		public readonly List<(string board, long score)> reportedScores = new List<(string, long)>();
		public readonly List<(string achievementID, double progress)> reportedProgress = new List<(string, double)>();

		readonly PlayGamesLocalUser m_user = new PlayGamesLocalUser();

		PlayGamesPlatform()
		{
			SavedGame = new SavedGameFiles(m_user);
		}

		// Only saved games are configured, and the stand-in keeps them whatever the configuration.
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (s_instance != null)
				Debug.LogWarning("PlayGamesPlatform already initialized. Ignoring this call.");
			else
				s_instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ISavedGameClient SavedGame { get; }

		public ILocalUser localUser { get { return m_user; } }

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (m_user.authenticated)
			{
				reportedScores.Add((board, score));
				Debug.Log("Play Games: score " + score + " to " + board);
			}
			callback?.Invoke(m_user.authenticated);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (m_user.authenticated)
			{
				reportedProgress.Add((achievementID, progress));
				Debug.Log("Play Games: achievement " + achievementID + " at " + progress + "%");
			}
			callback?.Invoke(m_user.authenticated);
		}

		public void ShowAchievementsUI()
		{
			if (m_user.authenticated)
				Debug.Log("Play Games achievements: " + string.Join(", ", reportedProgress.GroupBy(p => p.achievementID).Select(g => g.Key + " " + g.Max(p => p.progress) + "%")));
		}

		public void ShowLeaderboardUI()
		{
			if (m_user.authenticated)
				Debug.Log("Play Games leaderboards: " + string.Join(", ", reportedScores.GroupBy(s => s.board).Select(g => g.Key + " " + g.Max(s => s.score))));
		}

		// The player's best score reported this run, when signed in; the stand-in keeps no other rows.
		public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
		{
			var data = new LeaderboardScoreData(leaderboardId);
			var best = reportedScores.Where(s => s.board == leaderboardId).Select(s => (long?)s.score).Max();
			if (m_user.authenticated && best.HasValue)
				data.PlayerScore = new LeaderboardScoreData.Score { value = best.Value };
			callback?.Invoke(data);
		}
	}

	public class PlayGamesLocalUser : ILocalUser
	{
		public bool authenticated { get; private set; }

		// The device account signed in: the machine user's name.
		public string userName { get { return authenticated ? Environment.UserName : string.Empty; } }

		public void Authenticate(Action<bool, string> callback)
		{
			authenticated = Environment.GetEnvironmentVariable("GAME_SIGNED_IN") == "1";
			callback?.Invoke(authenticated, authenticated ? string.Empty : "Authentication failed");
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder EnableSavedGames() { return this; }
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}

	// A leaderboard's scores: a new one holds none; LoadScores gives the player's, when there is one.
	public class LeaderboardScoreData
	{
		internal sealed class Score : IScore
		{
			public long value { get; init; }
		}

		public LeaderboardScoreData(string leaderboardId)
		{
		}

		public IScore PlayerScore { get; internal set; }
	}

	public enum LeaderboardStart { PlayerCentered }
	public enum LeaderboardCollection { Public }
	public enum LeaderboardTimeSpan { AllTime }
}

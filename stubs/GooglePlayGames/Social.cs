// Stands in for UnityEngine.Social and UnityEngine.SocialPlatforms: calls go to the active platform; until one is activated no one is signed in.
using System;

namespace UnityEngine
{
	public static class Social
	{
		public static SocialPlatforms.ISocialPlatform Active { get; set; } = new SocialPlatforms.Local();

		public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}

	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		void Authenticate(Action<bool, string> callback);
	}

	public interface IScore
	{
		long value { get; }
	}

	// The platform in force before any is activated: no sign-in service behind it.
	sealed class Local : ISocialPlatform, ILocalUser
	{
		public ILocalUser localUser { get { return this; } }
		public bool authenticated { get { return false; } }
		public string userName { get { return string.Empty; } }
		public void Authenticate(Action<bool, string> callback) { callback?.Invoke(false, "No social platform active"); }
		public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
		public void ShowAchievementsUI() { Debug.Log("Social: no platform active, no achievements UI"); }
		public void ShowLeaderboardUI() { Debug.Log("Social: no platform active, no leaderboard UI"); }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	// Present only because GpgsCloud.cs imports this namespace; nothing in it is used on Android.
	public class GameCenterPlatform { }
}

// Stand-in for the store's listing of the game: the latest version the store offers, from GAME_STORE_VERSION
// (unset: the running build's version, Application.version).
using System;
using UnityEngine;

namespace StandIn.Store
{
	public static class PlayStore
	{
		public static string latest_version()
		{
			string v = Environment.GetEnvironmentVariable("GAME_STORE_VERSION");
			return string.IsNullOrEmpty(v) ? Application.version : v;
		}
	}
}

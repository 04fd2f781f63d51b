using UnityEngine;

/// <summary>
/// The quest popup's achievement tables, one per story difficulty: win a stage a number of times.
/// KgGameLogic.record_wave_win counts the wins.
/// </summary>
public class PopupDailyReward : MonoBehaviour {
	public static _AchieveReward[] s_achieveStory =
	{
		new _AchieveReward{stage = 5, clear = 1},
		new _AchieveReward{stage = 10, clear = 1},
		new _AchieveReward{stage = 20, clear = 1},
		new _AchieveReward{stage = 30, clear = 1},
		new _AchieveReward{stage = 50, clear = 1},
		new _AchieveReward{stage = 70, clear = 1},
	};

	public static _AchieveReward[] s_achieveChallenge =
	{
		new _AchieveReward{stage = 10, clear = 3},
		new _AchieveReward{stage = 30, clear = 3},
		new _AchieveReward{stage = 50, clear = 3},
		new _AchieveReward{stage = 70, clear = 3},
	};

	public static _AchieveReward[] s_achieveHard =
	{
		new _AchieveReward{stage = 10, clear = 5},
		new _AchieveReward{stage = 30, clear = 5},
		new _AchieveReward{stage = 50, clear = 5},
		new _AchieveReward{stage = 70, clear = 5},
	};
}

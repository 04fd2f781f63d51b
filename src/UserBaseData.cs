using System;
using CodeStage.AntiCheat.ObscuredTypes;

// Defaults are those Globals starts with, so a new install reads back as it began.
[Serializable]
public class UserBaseData
{
	public ObscuredInt gold = 0;
	public ObscuredInt gem = 0;
	public ObscuredInt star = 0;
	public ObscuredInt trophy = 0;
	public ObscuredInt trophyOpen = 0;

	public bool soundOn = true;
	public bool musicOn = true;
	public int tutorialStep = 1;

	public ObscuredInt firstHero = 1;
	public ObscuredInt secondHero = 0;
	public ObscuredInt firstPet = 1;
	public ObscuredInt firstHon = 13;
	public ObscuredInt secondHon = 0;
	public ObscuredInt thirdHon = 0;
	public ObscuredInt firstMercenary = 1;

	public ObscuredInt first7 = 0;
	public ObscuredInt first7Time = 0;
	public ObscuredInt dailyTime = 0;
}

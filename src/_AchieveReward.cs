// A story achievement: win stage (at the table's difficulty) clear times.
public struct _AchieveReward
{
	public int stage;
	public int clear;
}

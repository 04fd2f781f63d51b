/*
 * A serializable record of one owned item: id, item type, count and a time value.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class ItemUserData
{
	public int id;
	public string type;
	/// <summary>
	/// ObscuredInt keeps the count encrypted in memory; assigning a plain int converts implicitly.
	/// </summary>
	public ObscuredInt cnt;
	public int time;

	public ItemUserData(int _id, string _type, int _cnt, int _time = 0)
	{
		id = _id;
		type = _type;
		cnt = _cnt;
		time = _time;
	}
}

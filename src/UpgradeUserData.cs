/*
 * A saved upgrade level, looked up in UserData.m_upgrades by id and type together.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class UpgradeUserData
{
	public int id;
	public string type;
	public ObscuredInt lv;

	public UpgradeUserData(int _id, string _type, int _lv)
	{
		id = _id;
		type = _type;
		lv = _lv;
	}
}

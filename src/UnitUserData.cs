using System;
using CodeStage.AntiCheat.ObscuredTypes;

[Serializable]
public class UnitUserData
{
	public int id;
	public string type;
	public ObscuredInt gLv;
	public ObscuredInt gExp;

	// A unit granted without a level is owned at level 1.
	public UnitUserData(int _id, string _type, int _gLv = 1)
		: this(_id, _type, 0, _gLv)
	{
	}

	public UnitUserData(int _id, string _type, int _gExp, int _gLv)
	{
		id = _id;
		type = _type;
		gExp = _gExp;
		gLv = _gLv;
	}
}

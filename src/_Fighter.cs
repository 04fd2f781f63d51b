using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

// A hero, mercenary, warrior or monster. nLife is the lives a monster costs at the exit (and its
// score); it pays nRewardGold when killed in a stage, nRewardMod in a mode.
public struct _Fighter
{
	public _UnitStat stat;
	public _UnitInfo info;
	public ObscuredInt nLife;
	public ObscuredInt nRewardGold;
	public ObscuredInt nRewardMod;
	// Per-level bonuses by stat name (hp, ap, map, dp, mdp, speed, active_time).
	public Dictionary<string, float[]> growth;

	// _stat becomes this unit's stats plus the growth at _level; hp and attack are then scaled
	// by _rate.
	public void add_growth_data(ref _UnitStat _stat, int _level, float _rate)
	{
		_stat.fHp = grow(stat.fHp, "hp", _level, _rate);
		_stat.fAp = grow(stat.fAp, "ap", _level, _rate);
		_stat.fApMax = grow(stat.fApMax, "ap", _level, _rate);
		_stat.fMap = grow(stat.fMap, "map", _level, _rate);
		_stat.fMapMax = grow(stat.fMapMax, "map", _level, _rate);
		_stat.fDp = grow(stat.fDp, "dp", _level, 1f);
		_stat.fMdp = grow(stat.fMdp, "mdp", _level, 1f);
		_stat.fSpeed = grow(stat.fSpeed, "speed", _level, 1f);
		_stat.fCriticalRate = stat.fCriticalRate;
	}

	float[] grow(float[] _base, string _key, int _level, float _rate)
	{
		if (null == _base)
			return null;
		float add = growth.ContainsKey(_key) ? _UnitStat.at(growth[_key], _level) : 0;
		float[] values = new float[_base.Length];
		for (int i = 0; i < values.Length; i++)
			values[i] = (_base[i] + add) * _rate;
		return values;
	}
}

using UnityEngine;

// A unit's stats, one entry per level (a shorter array keeps its last entry). fMapMax is null for
// units without magic attack.
public struct _UnitStat
{
	public float[] fHp;
	public float[] fAp;
	public float[] fApMax;
	public float[] fMap;
	public float[] fMapMax;
	public float[] fDp;
	public float[] fMdp;
	public float[] fSpeed;
	public float[] fCriticalRate;

	public void copy_data(ref _UnitData _data, int _level)
	{
		_data.fHp = at(fHp, _level);
		_data.fAp = at(fAp, _level);
		_data.fApMax = at(fApMax, _level);
		_data.fMap = at(fMap, _level);
		_data.fMapMax = at(fMapMax, _level);
		_data.fDp = at(fDp, _level);
		_data.fMdp = at(fMdp, _level);
		_data.fSpeed = at(fSpeed, _level);
		_data.fCriticalRate = at(fCriticalRate, _level);
	}

	public static float at(float[] _values, int _level)
	{
		if (null == _values || 0 == _values.Length)
			return 0;
		return _values[Mathf.Clamp(_level, 0, _values.Length - 1)];
	}
}

// A unit's stats at its level, copied out of _UnitStat by copy_data.
public struct _UnitData
{
	public float fHp;
	public float fAp;
	public float fApMax;
	public float fMap;
	public float fMapMax;
	public float fDp;
	public float fMdp;
	public float fSpeed;
	public float fCriticalRate;
}

/*
 * Data structs for towers and their skills, with buy and sell gold held as obscured ints so they
 * stay encoded in memory.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;



public struct _TowerData
{
    public string id;
    public string[] strNextTower;
    public int nGrade;
    public int nTier;
    public string strIcon;
    public _UnitInfo info;
    public _UnitStat stat;
    public float fBltGapTime;
    public ObscuredInt nBuyGold;
    public ObscuredInt nSellGold;
}


public struct _TowerSkill
{
    public const int MAX_LEVEL = 3;
    public string strPic;
    public _SkillLevel[] levels;
}

/*
 * Nested upgrade data: an _UpgradeInfo lists skills, each skill lists levels, and each level
 * carries its obscured money, cash and gateStone costs, the items it needs and the buffs it
 * grants.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;


// 업그레이드 스킬
public struct _UpgradeInfo
{
    public int id;
    public string type;
    public string icon;
    public List<_UpgradeSkill> skills;
}


// 업그레이드 스킬의 개별 스킬
public struct _UpgradeSkill
{
    public int id;
    public string icon;
    public bool isLocked;
    public List<_UpgradeLevel> levels;
}


// 업그레이드 스킬 레벨
public struct _UpgradeLevel
{
    public int level;
    public ObscuredInt money;
    public ObscuredInt cash;
    public ObscuredInt gateStone;
    public string value;
    public float prev;
    public List<_UpgradeNeedItem> needItems;
    public List<_UpgradeBuff> buffs;
}


// 업그레이드 시 필요 아이템
public struct _UpgradeNeedItem
{
    public int id;
    public string type;
    public ObscuredInt amount;
}


// 업그레이드 버프
public struct _UpgradeBuff
{
    public string[] target;
    public string[] id;
    public int skill;
    /// <summary>
    /// Maps a string key to an array of string values, and struct copies share this same
    /// dictionary.
    /// </summary>
    public Dictionary<string, string[]> dicStat;
}

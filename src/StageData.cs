/*
 * Plain data structs for one stage level: a _StageLevel holds waves, each _StageWave holds attacks
 * grouped per path, and each _StagePathAttack lists _StageAttack entries under a path id. Life,
 * gold, star values and the disable flags use CodeStage Anti-Cheat obscured types, which keep the
 * values encoded in memory.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// These structs hold List references, so copying a level or wave copies only the reference, and
/// every copy reads and changes the same lists.
/// </summary>
public struct _StagePathAttack
{
    public int id;
    public List<_StageAttack> listAttacks;
}


// 딜레이 웨이브 / 간격 / 경로별 공격
public struct _StageWave
{
    public float fDelay;
    public float fTimeScale;
    public List<_StagePathAttack> listPathAttacks;
}


public struct _StageLevel
{
    public int idLevel;

    //----------------------// 기본 정보
    public ObscuredInt nLife;
    public ObscuredInt nGold;

    // 최대 타워 등급
    public ObscuredInt nMaxTowerGrade;
    public string[] disableTower;

    public List<_StageClosedSite> closedSite;

    // 공격
    public List<_StageWave> listWaves;

    // 이벤트
    public List<_StageEvent> listEvents;

    // 몬스터
    public List<Dictionary<string, int>> listMonster;

    public ObscuredInt star3;
    public ObscuredInt star2;
    public ObscuredInt star1;

    public ObscuredBool disableSummon;
    public ObscuredBool disableThunder;
    public ObscuredBool disableHero1;
    public ObscuredBool disableHero2;
    public ObscuredBool disablePet;
    public ObscuredBool disableHon;
    public ObscuredBool disableItem;

    public _StageReward firstReward;
    public _StageReward defaultReward;
    public _StageReward randomReward;
}

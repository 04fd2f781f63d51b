using System.Collections;
using UnityEngine;

/// <summary>
/// A reinforcement of the first skill slot: a warrior at the player's mercenary level that leaves
/// when its life time runs out.
/// </summary>
public class MercenaryProc : WarriorProc
{
	public void init(BarrackTower _tower, Vector3 _vPos, MonProc _target, int _index, string _key, float _fLifeTime)
	{
		UnitUserData data = DataManager.instance().get_unit_user_data(Globals.instance().firstMercenaryIndex, "Mercenary", false);
		// Mercenary level 1 grows by growth entry 0, as in the mercenary room.
		m_nLevel = data == null ? 0 : Mathf.Max(0, data.gLv - 1);
		init(_tower, _vPos, _target, _index, _key);

		_Fighter fighter = FighterInfoLoader.instance().get_data(_key);
		m_unitInfo = fighter.info;
		fighter.add_growth_data(ref m_unitStat, m_nLevel, 1f);
		reset_data();

		StartCoroutine(co_life_time(_fLifeTime));
	}

	IEnumerator co_life_time(float _fLifeTime)
	{
		yield return StartCoroutine(co_wait_for_time(_fLifeTime));
		damage(null, m_fHp);
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fighter on the player's side: a barrack's warrior, a mercenary or a hero. It waits at its
/// stand-by point, runs to a monster within reach of that point, blocks it and fights it.
/// </summary>
public class WarriorProc : Agent
{
	public static List<WarriorProc> s_listWarriors = new List<WarriorProc>();

	const float MELEE_GAP = 25f;

	[System.NonSerialized] public BarrackTower m_tower;
	[HideInInspector] public int m_index;

	void OnEnable()
	{
		enable_agent(false);
		s_listWarriors.Add(this);
	}

	void OnDisable()
	{
		s_listWarriors.Remove(this);
		disable_agent();
	}

	/// <summary>
	/// Appears at _vPos, which is also its stand-by point until told otherwise. A barrack's warrior
	/// keeps its target in the barrack's slot _index.
	/// </summary>
	public void init(BarrackTower _tower, Vector3 _vPos, MonProc _target, int _index, string _key)
	{
		m_tower = _tower;
		m_index = _index;
		init_data(_key, false);
		m_target = _target;
		m_vStandByPos = _vPos;
		transform.SetParent(KgGameLogic.instance().m_rootBattle, false);
		transform.localPosition = _vPos;
		gameObject.SetActive(true);
		start_state();
	}

	public virtual void move_to_stand_by_pos(Vector2 _vPos)
	{
		m_vStandByPos = _vPos;
		set_target(null);
	}

	void set_target(MonProc _mon)
	{
		m_target = _mon;
		if (m_tower)
			m_tower.m_assignedTargets[m_index] = _mon;
	}

	protected override Vector3 get_search_pos()
	{
		return m_vStandByPos;
	}

	MonProc find_target()
	{
		MonProc mon = m_tower ? m_tower.m_assignedTargets[m_index] : m_target as MonProc;
		if (false == is_valid(mon))
		{
			_AgentSkill skill = m_unitInfo.arrSkills[0];
			search_target(ref skill);
			mon = m_target as MonProc;
		}
		set_target(mon);
		return mon;
	}

	protected override IEnumerator co_state_idle()
	{
		while (true)
		{
			yield return StartCoroutine(co_wait_for_time(0));
			if (m_isNeutralized)
				continue;

			MonProc mon = find_target();
			if (mon == null)
			{
				if (move_to(m_vStandByPos, m_curData.fSpeed))
					loop_ani(m_idle);
				continue;
			}

			if (mon.m_blocker == null || mon.m_blocker.m_target != mon)
				mon.m_blocker = this;
			Vector3 vMon = mon.transform.localPosition;
			Vector3 vPos = vMon + new Vector3(transform.localPosition.x < vMon.x ? -MELEE_GAP : MELEE_GAP, 0);
			if (move_to(vPos, m_curData.fSpeed))
				yield return StartCoroutine(co_wait_for_time(strike(mon)));
		}
	}
}

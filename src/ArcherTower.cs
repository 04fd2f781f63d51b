using System.Collections;
using UnityEngine;

/// <summary>
/// Shoots an arrow (its skill's bullet) at the target; the arrow ends in
/// KgGameLogic.co_finalize_archer.
/// </summary>
public class ArcherTower : Agent
{
	protected override IEnumerator co_attack(_AgentSkill _skill)
	{
		MonProc mon = (MonProc)m_target;
		BltArrow arrow = PrefabPool.instance().pop_unit(_skill.bullet, "prefab", "/Bullet/").GetComponent<BltArrow>();
		arrow.m_parent = this;
		arrow.m_skill = _skill;
		arrow.m_nLevel = m_nLevel;
		arrow.fire(0, mon, transform.localPosition + new Vector3(0, 60), mon.transform.localPosition, false);
		yield return StartCoroutine(co_wait_for_time(set_ani("attack")));
	}
}

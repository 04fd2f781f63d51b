using System.Collections;
using UnityEngine;

/// <summary>
/// Lobs a bomb (its skill's bullet) where the target stands; the bomb ends in
/// KgGameLogic.finalize_bomb.
/// </summary>
public class CannonTower : Agent
{
	protected override IEnumerator co_attack(_AgentSkill _skill)
	{
		BltBomb bomb = PrefabPool.instance().pop_unit(_skill.bullet, "prefab", "/Bullet/").GetComponent<BltBomb>();
		bomb.m_parent = this;
		bomb.m_skill = _skill;
		bomb.fire(transform.localPosition + new Vector3(0, 60), m_target.transform.localPosition);
		yield return StartCoroutine(co_wait_for_time(set_ani("attack")));
	}
}

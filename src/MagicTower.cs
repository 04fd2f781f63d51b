using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Casts a homing magic ball (its skill's bullet) at the target; the ball ends in
/// KgGameLogic.finalize_magic, which also slows the target by the "MagicTarget" upgrades ("speed",
/// "speed_p" in percent, for "time" seconds).
/// </summary>
public class MagicTower : Agent
{
	[HideInInspector] public float m_targetSpeedDuration;
	[HideInInspector] public float m_targetSpeedA;
	[HideInInspector] public float m_targetSpeedP;

	public override void init(string _key, Vector3 _vStandByPos, Button _btnSite, int _idSite, bool _isSkipBuidTime)
	{
		m_targetSpeedDuration = 0;
		m_targetSpeedA = 0;
		m_targetSpeedP = 0;
		Dictionary<string, List<_UpgradeBuff>> buffs = KgGameLogic.instance().m_dicUpgradeBuff;
		if (buffs.ContainsKey("MagicTarget"))
		{
			List<_UpgradeBuff> list = buffs["MagicTarget"];
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].dicStat.ContainsKey("speed"))
					m_targetSpeedA += float.Parse(list[i].dicStat["speed"][0]);
				if (list[i].dicStat.ContainsKey("speed_p"))
					m_targetSpeedP += float.Parse(list[i].dicStat["speed_p"][0]) * 0.01f;
				if (list[i].dicStat.ContainsKey("time"))
					m_targetSpeedDuration += float.Parse(list[i].dicStat["time"][0]);
			}
		}
		base.init(_key, _vStandByPos, _btnSite, _idSite, _isSkipBuidTime);
	}

	protected override IEnumerator co_attack(_AgentSkill _skill)
	{
		BltMagic magic = PrefabPool.instance().pop_unit(_skill.bullet, "prefab", "/Bullet/").GetComponent<BltMagic>();
		magic.m_parent = this;
		magic.m_skill = _skill;
		magic.fire(transform.localPosition + new Vector3(0, 70), (MonProc)m_target);
		yield return StartCoroutine(co_wait_for_time(set_ani("attack")));
	}
}

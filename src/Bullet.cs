/*
 * Holds the skill and target of a fired bullet and reports its flight time and target y offset.
 * While enabled, it keeps itself in the shared bullet list of KgUnit, and on_finalize reports it
 * to the game logic before releasing it.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;
using UnityEngine;

public class Bullet : KgUnit
{
	public const float fDeathRayDelay = 0.35f;
	private const float m_fFlyTime = 0.55f;
	private const float m_fTargetYOffset = 10.0f;

	[HideInInspector]
	public Agent m_target;
	[HideInInspector]
	public Agent m_parent;
	[HideInInspector]
	public _AgentSkill m_skill;

	private bool m_bSkill = false;

	public float get_duration()
	{
		return m_fFlyTime;
	}

	public float get_target_y_offset()
	{
		return m_fTargetYOffset;
	}

	public bool is_skill_fire()
	{
		return m_bSkill;
	}

	public void OnEnable()
	{
		enable_unit();
		KgUnit.s_listBullet.Add(this);
	}

	public void OnDisable()
	{
		KgUnit.s_listBullet.Remove(this);
		disable_unit();
	}

	public void init(ref _AgentSkill _skill, Agent _target)
	{
		m_skill = _skill;
		m_target = _target;
	}

	public void on_finalize()
	{
		KgGameLogic.instance().finalize_bullet(this);
		release();
	}
}

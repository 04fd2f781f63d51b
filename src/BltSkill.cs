/*
 * Plays a skill effect that appears at a start point, runs a Spine "hit" animation and then jumps
 * to its target point. Spine events start the coroutine with the same name as the event. Each such
 * coroutine spawns a pooled explosion sized by the clamped level, plays a hit sound, asks the game
 * logic to finalize the skill and releases the unit after a delay. While enabled, each instance is
 * kept in the shared bullet list of KgUnit.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BltSkill : KgUnit
{
	public Spine.Unity.SkeletonAnimation m_skeletonUnit;
	public AudioClip m_audioHit;

	[HideInInspector]
	public Agent m_parent;
	[HideInInspector]
	public _AgentSkill m_skill;

	private float m_fFlyTime = 0.6f;
	private bool m_isGroundFireOn;
	/// <summary>
	/// Scale of the explosion prefab, taken from the first pooled instance and shared by every
	/// BltSkill. Scaling from this saved value keeps a reused instance that was enlarged before
	/// from growing again.
	/// </summary>
	private static Vector3 s_vOrgScale = Vector3.zero;

	public float get_duration()
	{
		return m_fFlyTime;
	}

	public bool is_ground_fire()
	{
		return m_isGroundFireOn;
	}

	void Start()
	{
		if (m_skeletonUnit) {
			if (m_skeletonUnit.state != null) {
				// Start runs once per object and OnDestroy removes the handler, so reusing a
				// pooled unit does not add a second handler.
				m_skeletonUnit.state.Event += handle_spine_event;
				m_skeletonUnit.skeleton.SetSlotsToSetupPose();
			}
		}
	}

	private void OnDestroy()
	{
		if (m_skeletonUnit) {
			if (m_skeletonUnit.state != null) {
				m_skeletonUnit.state.Event -= handle_spine_event;
			}
		}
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

	public void fire(ref _AgentSkill _skill, int _level, Vector3 _ptFrom, Vector3 _ptTo)
	{
		m_skill = _skill;
		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);
		if (m_skeletonUnit)
			m_skeletonUnit.state.SetAnimation(0, "hit", false);
		StartCoroutine(co_fire(_level, _ptFrom, _ptTo));
	}

	private IEnumerator co_fire(int _level, Vector3 _ptFrom, Vector3 _ptTo)
	{
		yield return StartCoroutine(co_wait_for_time(0));
		// Clamped to 1..3, so level 0 is used as 1 and level 5 as 3; the explosion size in the
		// event coroutines depends on this value.
		m_nLevel = (ObscuredInt)Mathf.Clamp(_level, 1, 3);
		transform.localPosition = _ptTo;
	}

	private void cb_damage()
	{
		GameObject fx = PrefabPool.instance().pop_unit("imgExp", "prefab", "/atlasAni/");
		if (s_vOrgScale.Equals(Vector3.zero)) {
			s_vOrgScale = fx.transform.localScale;
		}
		float fRate = 1.0f + 0.2f * (int)m_nLevel;
		fx.transform.localPosition = transform.localPosition + new Vector3(0, fRate * -110, 0);
		fx.transform.localScale = fRate * s_vOrgScale;
		fx.SetActive(true);
		PrefabPool.instance().return_to_pool("imgExp", fx, 3.0f);
		SoundPool.instance().play_sound("tower3_shoot_1-1");
		KgGameLogic.instance().SendMessage("finalize_skill", gameObject);
	}

	private void cb_finalize()
	{
		release();
	}

	protected void handle_spine_event(Spine.TrackEntry entry, Spine.Event e)
	{
		// StartCoroutine fails on an inactive GameObject, so events that arrive after the unit was
		// hidden are dropped.
		if (gameObject.activeSelf == false)
			return;

		// The Spine event name is used as the coroutine to run, such as H01_S1_2 below, so event
		// names must match a coroutine of this class.
		StartCoroutine(e.Data.Name);
	}
	IEnumerator H01_S1_2()
	{
		GameObject fx = PrefabPool.instance().pop_unit("imgExp", "prefab", "/atlasAni/");
		if (s_vOrgScale.Equals(Vector3.zero))
		{
			s_vOrgScale = fx.transform.localScale;
		}
		// The explosion grows by 20% per level and is pushed lower by the same factor. Level 3
		// gives fRate 1.6, a scale of 1.6 times the original and a y offset of -176.
		float fRate = 1.0f + 0.2f * (int)m_nLevel;
		fx.transform.localPosition = transform.localPosition + new Vector3(0, fRate * -110, 0);
		fx.transform.localScale = fRate * s_vOrgScale;
		fx.SetActive(true);
		PrefabPool.instance().return_to_pool("imgExp", fx, 3.0f);
		SoundPool.instance().play_sound("tower3_shoot_1-1");
		KgGameLogic.instance().SendMessage("finalize_skill", gameObject);
		yield return StartCoroutine(co_wait_for_time(0));
		release(1.5f);
	}
	IEnumerator H05_S1_2()
	{
		GameObject fx = PrefabPool.instance().pop_unit("imgExp", "prefab", "/atlasAni/");
		if (s_vOrgScale.Equals(Vector3.zero))
		{
			s_vOrgScale = fx.transform.localScale;
		}
		float fRate = 1.0f + 0.2f * (int)m_nLevel;
		fx.transform.localPosition = transform.localPosition + new Vector3(0, fRate * -110, 0);
		fx.transform.localScale = fRate * s_vOrgScale;
		fx.SetActive(true);
		PrefabPool.instance().return_to_pool("imgExp", fx, 3.0f);
		SoundPool.instance().play_sound("tower3_shoot_1-1");
		KgGameLogic.instance().SendMessage("finalize_skill", gameObject);
		yield return StartCoroutine(co_wait_for_time(0));
		release(1.5f);
	}
}

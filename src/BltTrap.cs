/*
 * Throws a trap projectile along a tweened curve, then on landing either sets it off or installs
 * it as an agent that waits for a target. The first fire overload uses the skill it is given and a
 * short three-point curve. The second takes the skill from the fighter's data, flies a nine-point
 * arch and keeps a callback that runs once when the trap goes off. An installed trap stays idle
 * while search_target returns true, then goes off through co_fire_trap, which spawns the
 * explosion, reports to the game logic and releases the unit. Enabled traps are kept in a static
 * list so they can be paused and resumed together.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using System;

public class BltTrap : Agent
{
	public AudioClip m_audioHit;
	/// <summary>
	/// Every enabled trap, added in OnEnable and removed in OnDisable.
	/// </summary>
	public static List<BltTrap> m_listTrap = new List<BltTrap>();

	[HideInInspector]
	public _Fighter m_data;
	[HideInInspector]
	public Agent m_parent;
	[HideInInspector]
	public _AgentSkill m_skill;

	private RollbackDelegate m_rollback;
	private Tween m_tween;

	public string m_bulletStart = string.Empty;
	public string m_bulletSet = "down";
	public string m_bulletIdle = "idle";
	public string m_bulletHit = "hit";
	public string m_bulletEnd = string.Empty;

	private static Vector3 s_vOrgScale = Vector3.zero;

	public static void set_game_pause_trap(bool _pause)
	{
		if (_pause)
		{
			for (int i = 0; i < m_listTrap.Count; i++)
				m_listTrap[i].pause();
		}
		else
		{
			for (int i = 0; i < m_listTrap.Count; i++)
				m_listTrap[i].resume(true);
		}
	}

	public float m_duration
	{
		get;
		private set;
	}

	public void OnEnable()
	{
		m_listTrap.Add(this);
		enable_agent(false);
	}

	public void OnDisable()
	{
		disable_agent();
		m_listTrap.Remove(this);
	}

	public void fire(ref _AgentSkill _skill, string _avatar, int _level, Vector3 _ptFrom, Vector3 _ptTo, bool _withFire = false)
	{
		m_unitType = E_UNIT_TYPE.BULLET;
		m_skill = _skill;
		m_nLevel = (ObscuredInt)_level;
		m_data = FighterInfoLoader.instance().get_data(_avatar);
		m_unitStat = m_data.stat;
		m_unitStat.copy_data(ref m_curData, (int)m_nLevel);
		m_unitInfo = m_data.info;
		m_unitInfo.reset_data(_level);

		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);
		StartCoroutine(co_fire(_ptFrom, _ptTo, _withFire));
	}
	public void fire(int _skillId, string _avatar, int _level, Vector3 _ptFrom, Vector3 _ptTo, bool _withFire = false, RollbackDelegate _rollback = null)
	{
		m_unitType = E_UNIT_TYPE.BULLET;

		m_data = FighterInfoLoader.instance().get_data(_avatar);
		m_unitStat = m_data.stat;
		m_unitStat.copy_data(ref m_curData, _level);
		m_unitInfo = m_data.info;
		m_unitInfo.reset_data(_level);
		// The skill can only be picked after the fighter data is loaded and reset, because it is
		// read from that info; _skillId must be a valid index into arrSkills.
		m_skill = m_unitInfo.arrSkills[_skillId];
		m_nLevel = (ObscuredInt)_level;

		m_rollback = _rollback;

		transform.localPosition = _ptFrom;
		gameObject.SetActive(true);
		StartCoroutine(co_fire_arch(_ptFrom, _ptTo, _withFire));
	}

	private IEnumerator co_fire(Vector3 _ptFrom, Vector3 _ptTo, bool _withFire)
	{
		yield return StartCoroutine(co_wait_for_time(0));
		float targetDis = Vector2.Distance(_ptFrom, _ptTo);
		// Flight time grows with distance: 460 units gives (460 + 240) / 700 * 1.5 = 1.5 seconds.
		float duration = ((targetDis + 240.0f) / 700.0f) * 1.5f;
		float fHeight = 50.0f;
		Vector3[] arrPoints = new Vector3[3];
		arrPoints[2] = new Vector2(_ptTo.x, _ptTo.y - 10);
		// The path starts 37.5% of the way to the landing point, raised by 50 units. It then
		// passes a midpoint raised by about 33 and lands 10 units below the target.
		arrPoints[0] = Vector3.Lerp(_ptFrom, arrPoints[2], 0.375f);
		arrPoints[0] += new Vector3(0, fHeight, 0);
		arrPoints[1] = Vector3.Lerp(arrPoints[0], arrPoints[2], 0.5f);
		arrPoints[1] += new Vector3(0, fHeight * 0.66f, 0);

		// The unit is moved to the first path point so the tween starts there and not at _ptFrom.
		transform.localPosition = arrPoints[0];
		if(_withFire)
			m_tween = transform.DOLocalPath(arrPoints, duration, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.InBack).OnComplete(cb_fire_trap_set).SetId(m_tagTween);
		else
			m_tween = transform.DOLocalPath(arrPoints, duration, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.InSine).OnComplete(cb_install_trap).SetId(m_tagTween);
		// The time scale is set from the game speed at launch.
		m_tween.timeScale = KgGameLogic.get_game_speed();
		yield return null;
	}

	private IEnumerator co_fire_arch(Vector3 _ptFrom, Vector3 _ptTo, bool _withFire)
	{
		yield return StartCoroutine(co_wait_for_time(0));
		float targetDis = Vector2.Distance(_ptFrom, _ptTo);
		// Example: from (0,0) to (240,100) the distance is 260, so the duration is (460 / 700) *
		// 1.5, about 0.99 seconds.
		float duration = ((targetDis + 200.0f) / 700.0f) * 1.5f;
		float diffY = _ptFrom.y - _ptTo.y;
		float minY = _ptTo.y;
		if (diffY < 0)
		{
			diffY = -diffY;
			minY = _ptFrom.y;
		}
		float disRate = Vector2.Distance(_ptFrom, _ptTo) / 240;
		if (disRate < 0.5f)
			disRate = 0.5f;
		// minY + diffY is the higher of the two y values, so both control points sit above it by
		// 30 units per 240 of distance, and by at least 15. In the example, disRate is about 1.08
		// and cy is 132.5, with control x values of 60 and 180.
		float cy = minY + diffY + 30.0f * disRate;
		float cx = (_ptFrom.x + _ptTo.x) * 0.5f;
		float x2 = (_ptFrom.x + cx) * 0.5f;
		float x3 = (_ptTo.x + cx) * 0.5f;
		_fire_arch3(_ptFrom, _ptTo, x2, x3, cy, cy, duration, _withFire);
	}

	private void _fire_arch3(Vector3 _ptFrom, Vector3 _ptTo, float xa, float xb, float ya, float yb, float duration, bool _withFire)
	{
		Vector3[] arrPoints = new Vector3[9];
		arrPoints[0] = _ptFrom;
		// Seven inner points sample Helper.bezierat_in at t from 0.125 to 0.875. They lie between
		// the exact start and end points, and the Catmull-Rom path runs through all nine points.
		arrPoints[1] = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.125f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.125f), 0);
		arrPoints[2] = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.25f),  Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.25f), 0);
		arrPoints[3] = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.375f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.375f), 0);
		arrPoints[4] = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.5f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.5f), 0);
		arrPoints[5] = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.625f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.625f), 0);
		arrPoints[6] = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.75f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.75f), 0);
		arrPoints[7] = new Vector3(Helper.bezierat_in(_ptFrom.x, xa, xb, _ptTo.x, 0.875f), Helper.bezierat_in(_ptFrom.y, ya, yb, _ptTo.y, 0.875f), 0);
		arrPoints[8] = _ptTo;
		if (_withFire)
			m_tween = transform.DOLocalPath(arrPoints, duration, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.InBack).OnComplete(cb_fire_trap_set).SetId(m_tagTween);
		else
			m_tween = transform.DOLocalPath(arrPoints, duration, PathType.CatmullRom, PathMode.TopDown2D).SetEase(Ease.InSine).OnComplete(cb_install_trap).SetId(m_tagTween);
		m_tween.timeScale = KgGameLogic.get_game_speed();
	}

	private void cb_install_trap()
	{
		SoundPool.instance().load_audio_clip("hero2_active_1-2", "common/Sounds/Hero/");
		SoundPool.instance().play_sound("hero2_active_1-2");
		// The set animation plays once, and the looping idle is queued after it before the state
		// machine starts.
		m_skeletonUnit.state.SetAnimation(0, m_bulletSet, false);
		m_skeletonUnit.state.AddAnimation(0, m_bulletIdle, true, 0f);

		start_state();
	}

	private void cb_fire_trap_set()
	{
		StartCoroutine(co_fire_trap(true));
	}

	private void cb_fire_trap()
	{
		StartCoroutine(co_fire_trap());
	}

	private IEnumerator co_fire_trap(bool _set = false)
	{
		if (_set)
		{
			// When the trap goes off on landing, the hit first waits for the time that set_ani
			// returns for the set animation.
			yield return StartCoroutine(co_wait_for_time(set_ani(m_bulletSet)));
		}
		set_ani(m_bulletHit);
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
		if (m_audioHit)
		{
			SoundPool.instance().play_sound(m_audioHit, transform);
		}
		else
		{
			SoundPool.instance().play_sound("tower3_shoot_1-1");
		}
		KgGameLogic.instance().finalize_trap(this);
		// Cleared after the call so it cannot run a second time for this firing.
		if(m_rollback != null)
		{
			m_rollback();
			m_rollback = null;
		}
		yield return StartCoroutine(co_wait_for_time(0));
		release();
	}

	private void cb_finalize()
	{
		release();
	}

	protected override IEnumerator co_state_idle()
	{
		yield return StartCoroutine(co_wait_for_time(0));
		set_ani(m_idle, true);

		int skillId = get_next_skill_id();
		// A negative id from get_next_skill_id falls back to the first skill.
		if (skillId < 0)
			skillId = 0;
		_AgentSkill skill = m_unitInfo.arrSkills[skillId];
		// The trap stays in this loop, waiting between checks, for as long as search_target
		// returns true.
		while (search_target(ref skill))
		{
			yield return StartCoroutine(co_wait_for_time(0));
		}
		pop_next_skill_id();
		// The hit is critical when the random roll is at or below the critical rate of the current
		// level's stats.
		skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;
		m_stateSequence.new_state("attack", co_fire_trap());
	}

	private IEnumerator co_state_neutralized()
	{
		while (m_isNeutralized)
		{
			yield return StartCoroutine(co_wait_for_time(0));
		}
	}

	private IEnumerator h2_s1_b_1(object[] param)
	{
		yield return null;
	}
}

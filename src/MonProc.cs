using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A monster. A wave monster walks its path in battle time and stops to fight whoever blocks it (a
/// warrior, hero, mercenary or hon); killed, it pays gold through KgGameLogic, and at the exit it
/// costs lives. A hon (start_hon) is the player's soul walking a path backwards, fighting the
/// monsters it meets.
/// </summary>
public class MonProc : Agent
{
	/// <summary>
	/// The wave monsters on the map, hons excepted.
	/// </summary>
	public static List<MonProc> s_listMonster = new List<MonProc>();

	[HideInInspector] public _Fighter m_data;
	[HideInInspector] public int m_idPath;
	[HideInInspector] public bool m_isUnAttackable = false;
	[System.NonSerialized] public Agent m_blocker;

	bool m_isHon = false;
	bool m_isFrozen = false;
	Vector3[] m_arrPoints;
	float m_fDist = 0;
	int m_idxPoint = 0;
	float[] m_fSpeedDec = new float[2];	// 0: less speed, 1: less by a fraction of the speed
	int[] m_idSpeedDec = new int[2];
	int m_idStun = 0;

	void OnDisable()
	{
		s_listMonster.Remove(this);
		disable_agent();
	}

	/// <summary>
	/// _fWavedTime is the time already walked at base speed (it places the monster along its
	/// points); _ani plays first, while the monster cannot be hit; _fDelay is waited before walking.
	/// </summary>
	public void start_wave(int _idPath, Vector3[] _arrPoints, Transform[] _path, string _key, float _fWavedTime, float _fDelay, string _ani = null)
	{
		start(false, _idPath, _arrPoints, _key, _fWavedTime);
		s_listMonster.Add(this);
		m_stateSequence.new_state("walk", co_state_walk(_fDelay, _ani));
	}

	public void start_hon(int _idPath, Vector3[] _arrPoints, Transform[] _path, string _key, float _fWavedTime)
	{
		start(true, _idPath, _arrPoints, _key, _fWavedTime);
		m_stateSequence.new_state("walk", co_state_walk(0, null));
	}

	void start(bool _isHon, int _idPath, Vector3[] _arrPoints, string _key, float _fWavedTime)
	{
		m_isHon = _isHon;
		m_idPath = _idPath;
		m_arrPoints = _arrPoints;
		m_data = FighterInfoLoader.instance().get_data(_key);
		init_data(_key, false);
		m_blocker = null;
		m_isFrozen = false;
		m_isUnAttackable = false;
		m_fSpeedDec[0] = m_fSpeedDec[1] = 0;
		m_fDist = Mathf.Max(0, _fWavedTime) * m_curData.fSpeed;
		gameObject.SetActive(true);
		m_idxPoint = place();
	}

	/// <summary>
	/// Walking time at base speed that covers the distance walked so far.
	/// </summary>
	public float get_waved_time()
	{
		return m_curData.fSpeed > 0 ? m_fDist / m_curData.fSpeed : 0;
	}

	float get_speed()
	{
		return Mathf.Max(0, m_curData.fSpeed - m_fSpeedDec[0]) * Mathf.Max(0, 1 - m_fSpeedDec[1]);
	}

	/// <summary>
	/// Puts the monster m_fDist along its points and returns the last point passed.
	/// </summary>
	int place()
	{
		float fDist = m_fDist;
		for (int i = 1; i < m_arrPoints.Length; i++)
		{
			float fSeg = Vector2.Distance(m_arrPoints[i - 1], m_arrPoints[i]);
			if (fDist < fSeg)
			{
				transform.localPosition = Vector3.Lerp(m_arrPoints[i - 1], m_arrPoints[i], fDist / fSeg);
				return i - 1;
			}
			fDist -= fSeg;
		}
		transform.localPosition = m_arrPoints[m_arrPoints.Length - 1];
		return m_arrPoints.Length - 1;
	}

	public void update_dir()
	{
		if (m_idxPoint + 1 < m_arrPoints.Length)
			face(m_arrPoints[m_idxPoint + 1].x - m_arrPoints[m_idxPoint].x);
	}

	IEnumerator co_state_walk(float _fDelay, string _ani)
	{
		update_dir();
		if (_ani != null)
		{
			m_isUnAttackable = true;
			yield return StartCoroutine(co_wait_for_time(set_ani(_ani)));
			m_isUnAttackable = false;
		}
		yield return StartCoroutine(co_wait_for_time(_fDelay));

		while (m_idxPoint < m_arrPoints.Length - 1)
		{
			yield return StartCoroutine(co_wait_for_time(0));
			if (m_isFrozen || m_isNeutralized)
				continue;

			Agent foe = get_foe();
			if (foe != null)
			{
				yield return StartCoroutine(co_wait_for_time(strike(foe)));
				continue;
			}

			loop_ani("walk");
			m_fDist += get_speed() * Time.deltaTime * KgGameLogic.get_game_speed();
			int idx = place();
			while (m_idxPoint < idx)
			{
				m_idxPoint++;
				if (false == m_isHon)
					KgGameLogic.instance().on_way_point_changed(m_idxPoint, this);
			}
			update_dir();
		}

		if (false == m_isHon)
			KgGameLogic.instance().decrease_life(this);
		release();
	}

	/// <summary>
	/// A wave monster fights its blocker while that one still fights it. A hon takes on the first
	/// monster within its first skill's reach and blocks it if nobody does.
	/// </summary>
	Agent get_foe()
	{
		if (false == m_isHon)
		{
			if (m_blocker != null && (m_blocker.is_dead() || false == m_blocker.gameObject.activeInHierarchy || m_blocker.m_target != this))
				m_blocker = null;
			return m_blocker;
		}

		float fReach = _UnitStat.at(m_unitInfo.arrSkills[0].mainTarget.fRx, m_nLevel);
		MonProc cur = m_target as MonProc;
		if (is_valid(cur) && Vector2.Distance(cur.transform.localPosition, transform.localPosition) <= fReach)
			return m_target;
		m_target = null;
		for (int i = 0; i < s_listMonster.Count; i++)
		{
			MonProc mon = s_listMonster[i];
			if (is_valid(mon) && Vector2.Distance(mon.transform.localPosition, transform.localPosition) <= fReach)
			{
				m_target = mon;
				if (mon.m_blocker == null)
					mon.m_blocker = this;
				break;
			}
		}
		return m_target;
	}

	protected override void on_dead()
	{
		m_blocker = null;
		if (false == m_isHon)
			KgGameLogic.instance().StartCoroutine(KgGameLogic.instance().co_monster_killed(gameObject));
		base.on_dead();
	}

	public override void resume(bool _withAni)
	{
		base.resume(_withAni && false == m_isFrozen);
	}

	public void freeze()
	{
		m_isFrozen = true;
		set_speed(0, true);
	}

	public void un_freeze()
	{
		m_isFrozen = false;
		if (false == KgGameLogic.is_game_paused())
			set_speed(KgGameLogic.get_game_speed(), true);
	}

	/// <summary>
	/// A stun stops walking and fighting; a newer stun replaces an older one.
	/// </summary>
	public IEnumerator co_stun(float _fTime)
	{
		int id = ++m_idStun;
		m_isNeutralized = true;
		yield return StartCoroutine(co_wait_for_time(_fTime));
		if (id == m_idStun)
			m_isNeutralized = false;
	}

	/// <summary>
	/// Slows by _fSpeed for _fTime; a newer slow of this kind replaces an older one.
	/// </summary>
	public IEnumerator co_speed_dec_a_buff(float _fSpeed, float _fTime)
	{
		return co_speed_dec(0, _fSpeed, _fTime);
	}

	/// <summary>
	/// Slows by the fraction _fRate of the speed for _fTime; a newer slow of this kind replaces an older one.
	/// </summary>
	public IEnumerator co_speed_dec_p_buff(float _fRate, float _fTime)
	{
		return co_speed_dec(1, _fRate, _fTime);
	}

	IEnumerator co_speed_dec(int _kind, float _fValue, float _fTime)
	{
		int id = ++m_idSpeedDec[_kind];
		m_fSpeedDec[_kind] = _fValue;
		yield return StartCoroutine(co_wait_for_time(_fTime));
		if (id == m_idSpeedDec[_kind])
			m_fSpeedDec[_kind] = 0;
	}
}

using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A unit that fights: tower, warrior, hero, monster or trap. One state coroutine runs at a time
/// (m_stateSequence); skills wait out their cool times in battle time; damage goes through the
/// target's defence.
/// </summary>
public class Agent : KgUnit
{
	/// <summary>
	/// Starting a state stops the one running, even when the running state starts it.
	/// </summary>
	public class StateSequence
	{
		Agent m_owner;
		Coroutine m_state;

		public StateSequence(Agent _owner)
		{
			m_owner = _owner;
		}

		public void new_state(string _name, IEnumerator _state)
		{
			stop();
			m_state = m_owner.StartCoroutine(_state);
		}

		public void stop()
		{
			if (m_state != null)
				m_owner.StopCoroutine(m_state);
			m_state = null;
		}
	}

	static List<Agent> s_listAgent = new List<Agent>();

	public SkeletonAnimation m_skeletonUnit;
	public string m_idle = "idle";

	[HideInInspector] public E_UNIT_TYPE m_unitType = E_UNIT_TYPE.NONE;
	[HideInInspector] public _UnitStat m_unitStat;
	[HideInInspector] public _UnitInfo m_unitInfo;
	[HideInInspector] public _UnitData m_curData;
	[System.NonSerialized] public RandomDewdney m_rand = new RandomDewdney();
	[System.NonSerialized] public StateSequence m_stateSequence;
	[HideInInspector] public bool m_isNeutralized = false;
	[HideInInspector] public bool m_isSimulate = false;
	[System.NonSerialized] public Agent m_target;
	[HideInInspector] public float m_fHp;

	// A tower's key, site and the point its units stand by (barrack rally point).
	[HideInInspector] public string m_strKey;
	[System.NonSerialized] public Button m_btnSite;
	[HideInInspector] public int m_idSite;
	[HideInInspector] public Vector3 m_vStandByPos;

	bool m_isDead = false;
	float[] m_fCoolTimes = new float[0];
	string m_strLoopAni;

	public static void set_game_pause(bool _pause)
	{
		for (int i = 0; i < s_listAgent.Count; i++)
		{
			if (_pause)
				s_listAgent[i].pause();
			else
				s_listAgent[i].resume(true);
		}
	}

	/// <summary>
	/// A monster that towers and warriors may hit: enabled, alive and attackable.
	/// </summary>
	public static bool is_valid(MonProc _mon)
	{
		return _mon != null && _mon.gameObject.activeInHierarchy && false == _mon.is_dead() && false == _mon.m_isUnAttackable;
	}

	void OnEnable()
	{
		enable_agent(false);
	}

	void OnDisable()
	{
		disable_agent();
	}

	void Update()
	{
		if (KgGameLogic.is_game_paused())
			return;
		for (int i = 0; i < m_fCoolTimes.Length; i++)
			m_fCoolTimes[i] -= Time.deltaTime * KgGameLogic.get_game_speed();
	}

	/// <summary>
	/// _startState starts the idle state at once; others start it when their setup ends.
	/// </summary>
	public void enable_agent(bool _startState)
	{
		if (m_stateSequence == null)
			m_stateSequence = new StateSequence(this);
		m_rand.init(Random.Range(1, 65536), 0x41C64E6D, 12345, 100);
		enable_unit();
		if (false == s_listAgent.Contains(this))
			s_listAgent.Add(this);
		if (_startState)
			start_state();
	}

	public void disable_agent()
	{
		s_listAgent.Remove(this);
		m_stateSequence.stop();
		disable_unit();
	}

	/// <summary>
	/// Loads a tower's or a fighter's stats and skills at m_nLevel, at full life.
	/// </summary>
	public void init_data(string _key, bool _isTower)
	{
		m_strKey = _key;
		if (_isTower)
		{
			_TowerData data = TowerInfoLoader.instance().get_data(_key);
			m_unitStat = data.stat;
			m_unitInfo = data.info;
		}
		else
		{
			_Fighter data = FighterInfoLoader.instance().get_data(_key);
			m_unitStat = data.stat;
			m_unitInfo = data.info;
		}
		reset_data();
	}

	protected void reset_data()
	{
		m_unitStat.copy_data(ref m_curData, m_nLevel);
		m_unitInfo.reset_data(m_nLevel);
		m_fHp = m_curData.fHp;
		m_isDead = false;
		m_isNeutralized = false;
		m_target = null;
		m_fCoolTimes = new float[m_unitInfo.arrSkills.Length];
	}

	/// <summary>
	/// A tower is built on its site and starts attacking once its build animation ends.
	/// </summary>
	public virtual void init(string _key, Vector3 _vStandByPos, Button _btnSite, int _idSite, bool _isSkipBuidTime)
	{
		m_isSimulate = false;
		m_nLevel = 0;
		m_btnSite = _btnSite;
		m_idSite = _idSite;
		m_vStandByPos = _vStandByPos;
		init_data(_key, true);
		transform.Find("imgArea").gameObject.SetActive(false);
		gameObject.SetActive(true);
		m_stateSequence.new_state("build", co_state_build(_isSkipBuidTime));
	}

	IEnumerator co_state_build(bool _isSkipBuidTime)
	{
		if (false == _isSkipBuidTime)
			yield return StartCoroutine(co_wait_for_time(set_ani("build")));
		start_state();
	}

	public void start_state()
	{
		m_stateSequence.new_state("idle", co_state_idle());
	}

	/// <summary>
	/// A tower's loop: when a skill is ready and a monster is in its reach, it attacks.
	/// </summary>
	protected virtual IEnumerator co_state_idle()
	{
		set_ani(m_idle, true);
		while (true)
		{
			yield return StartCoroutine(co_wait_for_time(0));
			int skillId = get_next_skill_id();
			if (skillId < 0)
				continue;
			_AgentSkill skill = m_unitInfo.arrSkills[skillId];
			if (search_target(ref skill))
				continue;
			pop_next_skill_id();
			skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;
			yield return StartCoroutine(co_attack(skill));
		}
	}

	protected virtual IEnumerator co_attack(_AgentSkill _skill)
	{
		yield break;
	}

	/// <summary>
	/// The first skill whose cool time has run out, or -1.
	/// </summary>
	public int get_next_skill_id()
	{
		for (int i = 0; i < m_fCoolTimes.Length; i++)
		{
			if (m_fCoolTimes[i] <= 0)
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Uses the next ready skill: its cool time starts again.
	/// </summary>
	public void pop_next_skill_id()
	{
		int id = get_next_skill_id();
		if (id >= 0)
			m_fCoolTimes[id] = m_unitInfo.arrSkills[id].fCoolTime;
	}

	protected virtual Vector3 get_search_pos()
	{
		return transform.localPosition;
	}

	/// <summary>
	/// Keeps the target while it is valid and within the skill's reach at this level, else takes
	/// the nearest valid monster there. Returns true while there is none, so a caller keeps
	/// searching.
	/// </summary>
	public bool search_target(ref _AgentSkill _skill)
	{
		float fRange = _UnitStat.at(_skill.mainTarget.fRx, m_nLevel);
		Vector3 vPos = get_search_pos();
		MonProc cur = m_target as MonProc;
		if (is_valid(cur) && Vector2.Distance(cur.transform.localPosition, vPos) <= fRange)
			return false;
		m_target = null;
		for (int i = 0; i < MonProc.s_listMonster.Count; i++)
		{
			MonProc mon = MonProc.s_listMonster[i];
			if (false == is_valid(mon))
				continue;
			float fDist = Vector2.Distance(mon.transform.localPosition, vPos);
			if (fDist <= fRange)
			{
				m_target = mon;
				fRange = fDist;
			}
		}
		return m_target == null;
	}

	public bool is_dead()
	{
		return m_isDead;
	}

	public virtual void damage(Agent _attacker, float _fDamage, KgUnit.eTowerType _type = KgUnit.eTowerType.eTYPE_NONE)
	{
		if (m_isDead)
			return;
		m_fHp -= _fDamage;
		if (m_fHp > 0)
			return;
		m_fHp = 0;
		m_isDead = true;
		on_dead();
	}

	protected virtual void on_dead()
	{
		m_stateSequence.new_state("die", co_state_die());
	}

	protected IEnumerator co_state_die()
	{
		yield return StartCoroutine(co_wait_for_time(set_ani("die")));
		release();
	}

	/// <summary>
	/// Damage from "ap".."ap_max" at this level (plus the skill's "ap" growth) or else from the
	/// unit's attack, times _rate, doubled by a critical, then cut by the target's defence: 100 /
	/// (100 + dp), or mdp for magic.
	/// </summary>
	public void calc_damage(ref _FuncParam _param, Agent _target, bool _isMagic, Dictionary<string, float[]> _growth, float _rate, bool _isCritical, KgUnit.eTowerType _type = KgUnit.eTowerType.eTYPE_NONE, GameObject _bullet = null)
	{
		if (_target == null || _target.is_dead())
			return;

		float fMin = _isMagic ? m_curData.fMap : m_curData.fAp;
		float fMax = _isMagic ? m_curData.fMapMax : m_curData.fApMax;
		if (_param.param != null && _param.param.ContainsKey("ap"))
		{
			fMin = param_at(_param.param["ap"]);
			fMax = _param.param.ContainsKey("ap_max") ? param_at(_param.param["ap_max"]) : fMin;
			if (_growth != null && _growth.ContainsKey("ap"))
			{
				fMin += _UnitStat.at(_growth["ap"], m_nLevel);
				fMax += _UnitStat.at(_growth["ap"], m_nLevel);
			}
		}

		float fDamage = Random.Range(fMin, Mathf.Max(fMin, fMax)) * _rate;
		if (_isCritical)
			fDamage *= 2;
		float fDefence = _isMagic ? _target.m_curData.fMdp : _target.m_curData.fDp;
		_target.damage(this, fDamage * 100f / (100f + fDefence), _type);
	}

	/// <summary>
	/// Hits the current target with the skill's function for _bullet (magic for units with magic
	/// attack).
	/// </summary>
	public void fn_melee(ref _AgentSkill _skill, string _bullet)
	{
		_FuncParam param = default(_FuncParam);
		if (_skill.funcs != null && _bullet != null && _skill.funcs.ContainsKey(_bullet))
			param = _skill.funcs[_bullet];
		calc_damage(ref param, m_target, m_curData.fMap > 0, _skill.growth, 1f, _skill.isCritical);
	}

	/// <summary>
	/// Plays an animation from its start and returns its length.
	/// </summary>
	public float set_ani(string _ani, bool _loop = false)
	{
		m_strLoopAni = _loop ? _ani : null;
		if (m_skeletonUnit == null)
			return 0;
		return m_skeletonUnit.state.SetAnimation(0, _ani, _loop).Animation.Duration;
	}

	/// <summary>
	/// Keeps a looping animation going without restarting it each frame.
	/// </summary>
	protected void loop_ani(string _ani)
	{
		if (m_strLoopAni != _ani)
			set_ani(_ani, true);
	}

	/// <summary>
	/// Strikes _foe with the first skill (the melee one) and returns the strike's length (0 while it
	/// cools down).
	/// </summary>
	protected float strike(Agent _foe)
	{
		m_target = _foe;
		face(_foe.transform.localPosition.x - transform.localPosition.x);
		if (m_fCoolTimes[0] > 0)
		{
			loop_ani(m_idle);
			return 0;
		}
		_AgentSkill skill = m_unitInfo.arrSkills[0];
		m_fCoolTimes[0] = skill.fCoolTime;
		skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;
		fn_melee(ref skill, skill.bullet);
		return set_ani("attack");
	}

	/// <summary>
	/// One battle frame's walk toward _vPos at this unit's speed; true on arrival.
	/// </summary>
	protected bool move_to(Vector3 _vPos, float _fSpeed)
	{
		Vector3 vCur = transform.localPosition;
		if (Vector2.Distance(vCur, _vPos) < 1f)
			return true;
		loop_ani("walk");
		face(_vPos.x - vCur.x);
		transform.localPosition = Vector3.MoveTowards(vCur, _vPos, _fSpeed * Time.deltaTime * KgGameLogic.get_game_speed());
		return false;
	}

	protected void face(float _dx)
	{
		if (_dx == 0)
			return;
		Vector3 scale = transform.localScale;
		scale.x = Mathf.Abs(scale.x) * (_dx < 0 ? -1 : 1);
		transform.localScale = scale;
	}
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A barrack: its warriors ("war&lt;grade&gt;") stand around the rally point m_vStandByPos and block
/// the monsters that pass. Each launcher keeps one warrior slot and sends a new warrior when the
/// slot's warrior has been dead for the first skill's cool time.
/// </summary>
public class BarrackTower : Agent
{
	const int NUM_WARRIOR = 3;

	public class Launcher
	{
		public bool m_isSetWarrior;
		public float m_fRegenTime;
		public float m_fWaitTime;

		/// <summary>
		/// Sends slot _index's warrior to _vStandByPos. From _prevTower (an upgrade), the old
		/// warrior's place is taken by one of _grade.
		/// </summary>
		public void init(int _grade, Vector3 _vStandByPos, float _fRegenTime, BarrackTower _tower, int _index, BarrackTower _prevTower)
		{
			m_fRegenTime = _fRegenTime;
			m_isSetWarrior = true;
			Vector3 vFrom = _tower.transform.localPosition;
			if (_prevTower != null && _prevTower.m_warriors[_index] != null)
			{
				vFrom = _prevTower.m_warriors[_index].transform.localPosition;
				_prevTower.m_warriors[_index].release();
				_prevTower.m_warriors[_index] = null;
			}
			string key = "war" + _grade;
			WarriorProc warrior = PrefabPool.instance().pop_unit(key, "avatar", "/Warrior/").GetComponent<WarriorProc>();
			warrior.init(_tower, vFrom, _tower.m_assignedTargets[_index], _index, key);
			warrior.m_vStandByPos = _vStandByPos;
			_tower.m_warriors[_index] = warrior;
		}
	}

	[HideInInspector] public _TowerData m_data;
	[System.NonSerialized] public WarriorProc[] m_warriors = new WarriorProc[NUM_WARRIOR];
	[System.NonSerialized] public MonProc[] m_assignedTargets = new MonProc[NUM_WARRIOR];
	[System.NonSerialized] public Launcher[] m_barrackLaunchers = new Launcher[NUM_WARRIOR];

	void OnDisable()
	{
		for (int i = 0; i < NUM_WARRIOR; i++)
		{
			if (has_warrior(i))
				m_warriors[i].release();
			m_warriors[i] = null;
		}
		disable_agent();
	}

	/// <summary>
	/// Without a rally point the warriors stand on the nearest spot of an enemy path.
	/// </summary>
	public override void init(string _key, Vector3 _vStandByPos, Button _btnSite, int _idSite, bool _isSkipBuidTime)
	{
		m_data = TowerInfoLoader.instance().get_data(_key);
		for (int i = 0; i < NUM_WARRIOR; i++)
		{
			m_warriors[i] = null;
			m_assignedTargets[i] = null;
			m_barrackLaunchers[i] = new Launcher();
		}
		if (_vStandByPos == Vector3.zero)
			_vStandByPos = nearest_path_pos();
		base.init(_key, _vStandByPos, _btnSite, _idSite, _isSkipBuidTime);
	}

	Vector3 nearest_path_pos()
	{
		Vector2 vPos = transform.localPosition;
		Vector2 vBest = vPos;
		float fBest = float.MaxValue;
		for (int i = 0; i < AMap.instance().max_path(); i++)
		{
			Transform[] path = AMap.instance().get_path_points(i);
			for (int j = 1; j < path.Length; j++)
			{
				Vector2 vA = path[j - 1].localPosition * 1.25f;
				Vector2 vAB = (Vector2)(path[j].localPosition * 1.25f) - vA;
				float t = vAB.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(vPos - vA, vAB) / vAB.sqrMagnitude) : 0;
				Vector2 vPoint = vA + vAB * t;
				if (Vector2.Distance(vPos, vPoint) < fBest)
				{
					fBest = Vector2.Distance(vPos, vPoint);
					vBest = vPoint;
				}
			}
		}
		return vBest;
	}

	bool has_warrior(int _index)
	{
		WarriorProc warrior = m_warriors[_index];
		return warrior != null && warrior.m_tower == this && warrior.gameObject.activeInHierarchy && false == warrior.is_dead();
	}

	/// <summary>
	/// Warrior _index's place in a small triangle around _vPos, a little scattered.
	/// </summary>
	public Vector3 apply_random_offset(Vector3 _vPos, int _index)
	{
		Vector3[] offsets = { new Vector3(0, 15), new Vector3(-20, -10), new Vector3(20, -10) };
		return _vPos + offsets[_index % offsets.Length] + new Vector3(Random.Range(-4f, 4f), Random.Range(-4f, 4f));
	}

	protected override IEnumerator co_state_idle()
	{
		set_ani(m_idle, true);
		while (true)
		{
			yield return StartCoroutine(co_wait_for_time(0));
			for (int i = 0; i < NUM_WARRIOR; i++)
			{
				if (has_warrior(i))
					continue;
				m_warriors[i] = null;
				Launcher launcher = m_barrackLaunchers[i];
				if (launcher.m_isSetWarrior)
				{
					launcher.m_isSetWarrior = false;
					launcher.m_fWaitTime = launcher.m_fRegenTime;
				}
				launcher.m_fWaitTime -= Time.deltaTime * KgGameLogic.get_game_speed();
				if (launcher.m_fWaitTime <= 0)
					launcher.init(m_data.nGrade, apply_random_offset(m_vStandByPos, i), m_unitInfo.arrSkills[0].fCoolTime, this, i, null);
			}
		}
	}

	/// <summary>
	/// A new rally point must lie within the barrack's reach and near an enemy path.
	/// </summary>
	public bool reset_stand_by_pos(Vector2 _vPos)
	{
		int idxGroup = -1;
		float fRange = _UnitStat.at(m_unitInfo.arrSkills[0].mainTarget.fRx, m_nLevel);
		if (Vector2.Distance(transform.localPosition, _vPos) > fRange || AMap.instance().get_available_path(_vPos, ref idxGroup) < 0)
			return false;

		m_vStandByPos = _vPos;
		for (int i = 0; i < NUM_WARRIOR; i++)
		{
			if (has_warrior(i))
				m_warriors[i].move_to_stand_by_pos(apply_random_offset(_vPos, i));
		}
		transform.Find("imgArea").gameObject.SetActive(false);
		return true;
	}

	public void on_cancel_reset_stand_by_pos()
	{
		transform.Find("imgArea").gameObject.SetActive(false);
	}
}

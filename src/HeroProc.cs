using System.Collections;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero: a warrior that walks the hero path graph to where the player sends it, fires its active
/// skill (the last of its skills) and revives after "revive_time" when killed, its buttons locked
/// meanwhile.
/// </summary>
public class HeroProc : WarriorProc
{
	public SkeletonAnimation m_skeletonSelect;

	[HideInInspector] public _Fighter m_data;
	[HideInInspector] public int m_posIndex;
	[System.NonSerialized] public Button m_btnUI;
	[System.NonSerialized] public Button m_btnActiveUI;
	[System.NonSerialized] public Text m_textLevel;

	void Start()
	{
		if (m_textLevel)
			m_textLevel.text = "Lv." + (m_nLevel + 1);
	}

	/// <summary>
	/// _level is the hero's grade level; its growth is added to the stats.
	/// </summary>
	public void init(Vector3 _vPos, _Fighter _data, int _level)
	{
		m_data = _data;
		m_strKey = prefab_name();
		m_nLevel = _level;
		_data.add_growth_data(ref m_unitStat, _level, 1f);
		m_unitInfo = _data.info;
		reset_data();
		m_vStandByPos = _vPos;
		transform.localPosition = _vPos;
		start_state();
	}

	public void set_select_effect(bool _select)
	{
		m_skeletonSelect.state.SetAnimation(0, _select ? "select" : m_idle, true);
	}

	/// <summary>
	/// Walks the shortest way along the hero path graph (straight when the graph has none).
	/// </summary>
	public override void move_to_stand_by_pos(Vector2 _vPos)
	{
		base.move_to_stand_by_pos(_vPos);
		AStar astar = GetComponent<AStar>();
		AStarNode node = astar.find_path(transform.localPosition, _vPos, true);
		Vector3[] arrPoints = node == null ? new Vector3[] { _vPos } : astar.get_path(node);
		m_stateSequence.new_state("move", co_state_move(arrPoints));
	}

	IEnumerator co_state_move(Vector3[] _arrPoints)
	{
		for (int i = 0; i < _arrPoints.Length; i++)
		{
			while (false == move_to(_arrPoints[i], m_curData.fSpeed))
				yield return StartCoroutine(co_wait_for_time(0));
		}
		start_state();
	}

	/// <summary>
	/// A skill aimed by touch needs a point near an enemy path. The trap skill throws a BltTrap
	/// that waits there; any other skill plays its BltSkill there.
	/// </summary>
	public bool active_skill(Vector2 _vPos)
	{
		if (is_dead())
			return false;

		Vector3 vTo = transform.localPosition;
		if (m_unitInfo.activeTouch)
		{
			int idxGroup = -1;
			if (AMap.instance().get_available_path(_vPos, ref idxGroup) < 0)
				return false;
			vTo = _vPos;
		}

		_AgentSkill skill = m_unitInfo.arrSkills[m_unitInfo.arrSkills.Length - 1];
		skill.isCritical = m_rand.rand() <= m_curData.fCriticalRate;
		set_ani("skill");
		Transform root = KgGameLogic.instance().m_rootBattle;
		if (skill.bullet == "blt_Trap")
		{
			BltTrap trap = PrefabPool.instance().pop_unit(skill.bullet, "prefab", "/Bullet/").GetComponent<BltTrap>();
			trap.transform.SetParent(root, false);
			trap.m_parent = this;
			trap.fire(ref skill, m_strKey, m_nLevel, transform.localPosition, vTo);
		}
		else
		{
			BltSkill blt = PrefabPool.instance().pop_unit(skill.bullet, "prefab", "/Skill/").GetComponent<BltSkill>();
			blt.transform.SetParent(root, false);
			blt.m_parent = this;
			blt.fire(ref skill, m_nLevel, vTo, vTo);
		}
		return true;
	}

	protected override void on_dead()
	{
		m_btnUI.interactable = false;
		m_btnActiveUI.interactable = false;
		m_stateSequence.new_state("die", co_state_revive());
	}

	IEnumerator co_state_revive()
	{
		yield return StartCoroutine(co_wait_for_time(set_ani("die")));
		yield return StartCoroutine(co_wait_for_time(float.Parse(m_unitInfo.dicInfo["revive_time"])));
		m_unitInfo = m_data.info;
		reset_data();
		set_ani("revive");
		m_btnUI.interactable = true;
		m_btnActiveUI.interactable = true;
		start_state();
	}
}

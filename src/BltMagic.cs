using System.Collections;
using UnityEngine;

/// <summary>
/// A magic ball homing on its target in battle time; it ends in KgGameLogic.finalize_magic, a miss
/// when the target is gone.
/// </summary>
public class BltMagic : KgUnit
{
	const float SPEED = 600f;

	[System.NonSerialized] public MonProc m_targetMon;
	[System.NonSerialized] public Agent m_parent;
	[HideInInspector] public _AgentSkill m_skill;

	void OnEnable()
	{
		enable_unit();
		s_listBullet.Add(this);
	}

	void OnDisable()
	{
		s_listBullet.Remove(this);
		disable_unit();
	}

	public void fire(Vector2 _vFrom, MonProc _target)
	{
		m_targetMon = _target;
		transform.SetParent(KgGameLogic.instance().m_rootBattle, false);
		transform.localPosition = _vFrom;
		gameObject.SetActive(true);
		StartCoroutine(co_fly());
	}

	IEnumerator co_fly()
	{
		while (Agent.is_valid(m_targetMon))
		{
			yield return StartCoroutine(co_wait_for_time(0));
			Vector3 vTo = m_targetMon.transform.localPosition;
			transform.localPosition = Vector3.MoveTowards(transform.localPosition, vTo, SPEED * Time.deltaTime * KgGameLogic.get_game_speed());
			if (Vector2.Distance(transform.localPosition, vTo) < 1f)
				break;
		}
		KgGameLogic.instance().finalize_magic(this);
		release();
	}
}

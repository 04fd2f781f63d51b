/*
 * Flies the arrow from _vFrom to _vTo in one arc and, on landing, starts KgGameLogic's mass or
 * tower finalizer coroutine. While enabled, the arrow is listed in s_listBullet. The caller sets
 * m_parent and m_skill before fire, because the poison getters read the skill's function.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// An arrow flying in an arc to where its target stood. A tower's arrow ends in
/// KgGameLogic.co_finalize_archer, a mass-archer arrow in co_finalize_mass_archer. Poison comes
/// from its skill's function: "poison_time", "poison_delay" and "poison_ap".
/// </summary>
public class BltArrow : KgUnit
{
	const float SPEED = 900f;
	const float ARC = 40f;

	public AudioClip m_audioHit;

	[System.NonSerialized] public MonProc m_target;
	[System.NonSerialized] public Agent m_parent;
	[HideInInspector] public _AgentSkill m_skill;

	float m_fDamage;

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

	public float get_damage()
	{
		return m_fDamage;
	}

	public float get_poison_duration()
	{
		return get_param("poison_time");
	}

	public float get_poison_hit_delay()
	{
		return get_param("poison_delay");
	}

	public float get_poision_damage_per_hit()
	{
		return get_param("poison_ap");
	}

	float get_param(string _key)
	{
		// A poison value is 0 when the skill has no function for its bullet or the function lacks
		// the key, so an arrow without poison gives 0.
		if (m_skill.funcs == null || m_skill.bullet == null || false == m_skill.funcs.ContainsKey(m_skill.bullet))
			return 0;
		_FuncParam func = m_skill.funcs[m_skill.bullet];
		return func.param.ContainsKey(_key) ? param_at(func.param[_key]) : 0;
	}

	public void fire(float _fDamage, MonProc _target, Vector2 _vFrom, Vector2 _vTo, bool _isMass)
	{
		// Kept only for get_damage; ArcherTower fires with 0.
		m_fDamage = _fDamage;
		m_target = _target;
		transform.SetParent(KgGameLogic.instance().m_rootBattle, false);
		transform.localPosition = _vFrom;
		gameObject.SetActive(true);

		// The flight time is distance over SPEED, so 450 units takes 0.5 s, with one jump ARC
		// high.
		Tween tween = transform.DOLocalJump(_vTo, ARC, 1, Vector2.Distance(_vFrom, _vTo) / SPEED).SetEase(Ease.Linear).SetId(m_tagTween).OnComplete(() =>
		{
			KgGameLogic logic = KgGameLogic.instance();
			logic.StartCoroutine(_isMass ? logic.co_finalize_mass_archer(this) : logic.co_finalize_archer(this));
		});
		// Set once at launch: 0 while paused, else the game speed.
		tween.timeScale = KgGameLogic.is_game_paused() ? 0 : KgGameLogic.get_game_speed();
	}
}

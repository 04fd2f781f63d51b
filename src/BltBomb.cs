using DG.Tweening;
using UnityEngine;

/// <summary>
/// A bomb. A cannon's bomb is lobbed at a point and ends in KgGameLogic.finalize_bomb; a bomb fired
/// directly (the super bomb item) falls and deals its own damage within its radius.
/// </summary>
public class BltBomb : KgUnit
{
	const float SPEED = 500f;
	const float ARC = 120f;
	const float FALL_TIME = 0.5f;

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

	public void fire(Vector2 _vFrom, Vector2 _vTo)
	{
		launch(_vFrom);
		play(transform.DOLocalJump(_vTo, ARC, 1, Vector2.Distance(_vFrom, _vTo) / SPEED).SetEase(Ease.Linear).OnComplete(() =>
		{
			KgGameLogic.instance().finalize_bomb(this);
			release();
		}));
	}

	public void fire_direct(int _level, Vector2 _vFrom, Vector2 _vTo, float _fDamage, float _fRadius)
	{
		m_nLevel = _level;
		launch(_vFrom);
		play(transform.DOLocalMove(_vTo, FALL_TIME).SetEase(Ease.InSine).OnComplete(() =>
		{
			for (int i = 0; i < MonProc.s_listMonster.Count; i++)
			{
				MonProc mon = MonProc.s_listMonster[i];
				if (Agent.is_valid(mon) && _fRadius > Vector2.Distance(mon.transform.localPosition, transform.localPosition))
					mon.damage(null, _fDamage, KgUnit.eTowerType.eTYPE_CANNON);
			}
			release();
		}));
	}

	void launch(Vector2 _vFrom)
	{
		transform.SetParent(KgGameLogic.instance().m_rootBattle, false);
		transform.localPosition = _vFrom;
		gameObject.SetActive(true);
	}

	void play(Tween _tween)
	{
		_tween.SetId(m_tagTween);
		_tween.timeScale = KgGameLogic.is_game_paused() ? 0 : KgGameLogic.get_game_speed();
	}
}

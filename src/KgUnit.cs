using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// A pooled battle object (bullet, skill, tower, fighter). Its tweens carry m_tagTween, so pause
/// and game speed reach them together with its Spine animations; release returns it to the pool
/// under its prefab name.
/// </summary>
public class KgUnit : MonoBehaviour
{
	public enum eTowerType
	{
		eTYPE_NONE,
		eTYPE_BARRACK,
		eTYPE_CANNON,
		eTYPE_ARCHER,
		eTYPE_MAGIC,
	}

	/// <summary>
	/// The enabled bullets, paused together by set_game_pause_bullet.
	/// </summary>
	public static List<KgUnit> s_listBullet = new List<KgUnit>();

	[HideInInspector] public ObscuredInt m_nLevel = 0;
	[HideInInspector] public int m_tagTween = 0;

	public static void set_game_pause_bullet(bool _pause)
	{
		for (int i = 0; i < s_listBullet.Count; i++)
		{
			if (_pause)
				s_listBullet[i].pause();
			else
				s_listBullet[i].resume(true);
		}
	}

	/// <summary>
	/// A unit enabled during a pause starts paused; otherwise it runs at the game speed.
	/// </summary>
	public void enable_unit()
	{
		if (m_tagTween == 0)
			m_tagTween = KgGameLogic.generate_tween_tag();
		set_speed(KgGameLogic.is_game_paused() ? 0 : KgGameLogic.get_game_speed(), true);
	}

	public void disable_unit()
	{
		DOTween.Kill(m_tagTween);
	}

	protected float param_at(string[] _values)
	{
		return float.Parse(_values[Mathf.Min(m_nLevel, _values.Length - 1)]);
	}

	public virtual void pause()
	{
		set_speed(0, true);
	}

	/// <summary>
	/// _withAni false leaves the animations where they are (a frozen monster).
	/// </summary>
	public virtual void resume(bool _withAni)
	{
		set_speed(KgGameLogic.get_game_speed(), _withAni);
	}

	protected void set_speed(float _speed, bool _withAni)
	{
		Helper.tween_time_scale(m_tagTween, _speed);
		if (_withAni == false)
			return;
		SkeletonAnimation[] skeletons = GetComponentsInChildren<SkeletonAnimation>(true);
		for (int i = 0; i < skeletons.Length; i++)
			skeletons[i].timeScale = _speed;
	}

	/// <summary>
	/// Battle-time wait: stalls while the game is paused and runs at the game speed.
	/// </summary>
	public IEnumerator co_wait_for_time(float _time = 0)
	{
		return KgGameLogic.co_wait_for_time(_time);
	}

	/// <summary>
	/// The pool name is the prefab name the object was popped under.
	/// </summary>
	protected string prefab_name()
	{
		return name.Replace("(Clone)", "");
	}

	public void release(float _delay = 0)
	{
		PrefabPool.instance().return_to_pool(prefab_name(), gameObject, _delay);
	}
}

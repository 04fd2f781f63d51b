using System.Collections;
using UnityEngine;

/// <summary>
/// The tutorial pointer. point() marks a STEP: the steps run in this enum's order and the furthest
/// reached is kept in Globals.tutorialStep (saved), so a step already passed is shown again only
/// when asked with _once false. point2() shows a one-off hint (its callers keep their own flags),
/// hidden after _duration seconds when that is above 0. A shown pointer stays until hide(), which
/// then runs the callback given with it. Belongs to the scene it was first used in.
/// </summary>
public class TutorialProc : MonoBehaviour
{
	public enum STEP
	{
		BUILD_TOWER = 1,	// a new install's Globals.tutorialStep
		PNT_CALL_WAVE,
		REINFORCE,
		PNT_REINFORCE_BTN,
		PLACE_REINFORCE,
		PNT_MASS_ARCHER_BTN,
		ATTACK_MASS_ARCHER,
		PNT_HON_FIRST,
		PNT_HON_SUMMON,
	}

	public enum TUTO
	{
		PNT_OPEN_ITEMBOOK,
		PNT_CHANGE_MERCENARY,
		PNT_CHANGE_HERO,
		PNT_GO_INVENTORY,
		PNT_SHOW_INVENTORY,
	}

	public delegate void Callback();

	static TutorialProc s_instance = null;

	[HideInInspector] public bool m_isTurorial = false;

	GameObject m_dim;
	GameObject m_pointer;
	GameObject m_finger;
	Callback m_callback;

	public static TutorialProc instance()
	{
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "TutorialProc";
			s_instance = obj.AddComponent(typeof(TutorialProc)) as TutorialProc;
		}
		return s_instance;
	}

	void Awake()
	{
		m_dim = child("imgDim", transform);
		m_pointer = child("imgPointer", transform);
		m_finger = child("imgFinger", m_pointer.transform);
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	public STEP getCurStep()
	{
		return (STEP)Globals.instance().tutorialStep;
	}

	public void next(STEP _step)
	{
		Globals.instance().tutorialStep = (int)_step;
	}

	/// <summary>
	/// _dim darkens the screen behind the pointer; _finger shows the finger on it. A step not shown
	/// runs _callback at once.
	/// </summary>
	public void point(Vector3 _pos, STEP _step, bool _dim = false, bool _finger = true, Callback _callback = null, bool _once = true)
	{
		if (_once && _step < getCurStep())
		{
			if (null != _callback)
				_callback();
			return;
		}

		if (_step > getCurStep())
			next(_step);
		show(_pos, _dim, _finger, _callback);
	}

	public void point2(Vector3 _pos, TUTO _tuto, bool _dim = false, bool _finger = true, float _duration = 0f)
	{
		show(_pos, _dim, _finger, null);
		if (_duration > 0f)
			StartCoroutine(co_hide(_duration));
	}

	public void hide()
	{
		if (false == m_isTurorial)
			return;

		StopAllCoroutines();
		m_isTurorial = false;
		m_dim.SetActive(false);
		m_pointer.SetActive(false);

		Callback callback = m_callback;
		m_callback = null;
		if (null != callback)
			callback();
	}

	void show(Vector3 _pos, bool _dim, bool _finger, Callback _callback)
	{
		hide();

		m_isTurorial = true;
		m_callback = _callback;
		m_dim.SetActive(_dim);
		m_pointer.transform.position = _pos;
		m_pointer.SetActive(true);
		m_finger.SetActive(_finger);
	}

	IEnumerator co_hide(float _duration)
	{
		yield return new WaitForSecondsRealtime(_duration);
		hide();
	}

	static GameObject child(string _name, Transform _parent)
	{
		GameObject obj = new GameObject(_name);
		obj.transform.SetParent(_parent, false);
		obj.SetActive(false);
		return obj;
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// Instances of prefabs by name, loaded from BundleManager's "<bundle><path><name>". Free instances
/// wait inactive under this object; a pop hands one out inactive (made on demand, _grow at a time).
/// The scene may carry the pool (the battle puts it on its battle root, so popped objects placed by
/// localPosition land in battle space); otherwise one is made for the scene.
/// set_update_speed sets the speed of delayed returns and of the Spine animations of the instances
/// made here that are not units (KgGameLogic sets the units' own speed).
/// </summary>
public class PrefabPool : MonoBehaviour
{
	static PrefabPool s_instance = null;

	Dictionary<string, List<GameObject>> m_free = new Dictionary<string, List<GameObject>>();
	Dictionary<string, int> m_grow = new Dictionary<string, int>();
	List<GameObject> m_made = new List<GameObject>();
	float m_speed = 1f;

	public static PrefabPool instance()
	{
		if (null == s_instance)
		{
			GameObject obj = new GameObject();
			obj.name = "PrefabPool";
			obj.AddComponent(typeof(PrefabPool));
		}
		return s_instance;
	}

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	public void init_pool(string _name, int _count, int _grow, string _bundle, string _path = null)
	{
		m_grow[_name] = _grow;
		List<GameObject> list = free_list(_name);
		while (list.Count < _count)
			list.Add(make(_name, _bundle, _path));
	}

	public GameObject pop_unit(string _name, string _bundle, string _path = null)
	{
		List<GameObject> list = free_list(_name);
		list.RemoveAll(o => !o);
		if (list.Count == 0)
		{
			int grow = m_grow.ContainsKey(_name) ? m_grow[_name] : 1;
			for (int i = 0; i < grow; i++)
				list.Add(make(_name, _bundle, _path));
		}

		GameObject obj = list[list.Count - 1];
		list.RemoveAt(list.Count - 1);
		return obj;
	}

	/// <summary>
	/// The object goes back after _delay seconds at the update speed; it stays as it is until then.
	/// </summary>
	public void return_to_pool(string _name, GameObject _obj, float _delay)
	{
		StartCoroutine(co_return(_name, _obj, _delay));
	}

	public void set_update_speed(float _speed)
	{
		m_speed = _speed;
		m_made.RemoveAll(o => !o);
		for (int i = 0; i < m_made.Count; i++)
			apply_speed(m_made[i]);
	}

	IEnumerator co_return(string _name, GameObject _obj, float _delay)
	{
		while (_delay > 0f)
		{
			yield return null;
			_delay -= Time.deltaTime * m_speed;
		}

		if (!_obj)
			yield break;
		_obj.SetActive(false);
		_obj.transform.SetParent(transform, false);
		List<GameObject> list = free_list(_name);
		if (!list.Contains(_obj))
			list.Add(_obj);
	}

	List<GameObject> free_list(string _name)
	{
		if (!m_free.ContainsKey(_name))
			m_free[_name] = new List<GameObject>();
		return m_free[_name];
	}

	GameObject make(string _name, string _bundle, string _path)
	{
		GameObject obj = BundleManager.instance().instantiate_resource<GameObject>(_bundle, _name, _path);
		obj.name = _name;
		obj.SetActive(false);
		obj.transform.SetParent(transform, false);
		apply_speed(obj);
		m_made.Add(obj);
		return obj;
	}

	void apply_speed(GameObject _obj)
	{
		if (null != _obj.GetComponent<KgUnit>())
			return;
		foreach (SkeletonAnimation ani in _obj.GetComponentsInChildren<SkeletonAnimation>(true))
			ani.timeScale = m_speed;
	}
}

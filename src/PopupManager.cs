using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Stack of open popups. Popups are found by name among this object's children (inactive ones
/// included); the top of the stack is curPopup.
/// </summary>
public class PopupManager : MonoBehaviour
{
	static PopupManager s_instance = null;
	public static PopupManager instance()
	{
		return s_instance;
	}

	List<GameObject> m_popups = new List<GameObject>();

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}

	/// <summary>
	/// The top open popup; popups hidden elsewhere are dropped from the stack first.
	/// </summary>
	public GameObject curPopup
	{
		get
		{
			m_popups.RemoveAll(p => p == null || !p.activeSelf);
			return m_popups.Count > 0 ? m_popups[m_popups.Count - 1] : null;
		}
	}

	public bool is_show_popup()
	{
		return curPopup != null;
	}

	GameObject find_popup(string _name)
	{
		foreach (Transform tr in GetComponentsInChildren<Transform>(true))
		{
			if (tr.name == _name)
				return tr.gameObject;
		}
		Debug.LogWarning("popup not found : " + _name);
		return null;
	}

	public void on_add_popup(string _name)
	{
		on_add_popup(find_popup(_name));
	}

	public void on_add_popup(GameObject _popup)
	{
		if (_popup == null) return;
		m_popups.Remove(_popup);
		m_popups.Add(_popup);
		_popup.SetActive(true);
		_popup.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Replaces the top popup with the named one.
	/// </summary>
	public void on_popnadd_popup(string _name)
	{
		on_close_one_popup(false);
		on_add_popup(_name);
	}

	/// <summary>
	/// Closes every popup and opens the named one alone.
	/// </summary>
	public void on_show_popup_single(string _name)
	{
		on_close_all_popup();
		on_add_popup(_name);
	}

	/// <summary>
	/// Closes the top popup at once; Back (Escape) passes true, a popup's own close button false.
	/// </summary>
	public void on_close_one_popup(bool _esc = true)
	{
		GameObject top = curPopup;
		if (top == null) return;
		close(top, _esc);
	}

	public void on_close_all_popup()
	{
		while (curPopup != null)
			close(curPopup, false);
	}

	/// <summary>
	/// Hides a popup on the stack; false when it is not there.
	/// </summary>
	public bool on_close_popup(GameObject _popup)
	{
		return close(_popup, false);
	}

	/// <summary>
	/// When the last popup of a battle closes, the battle screen takes the touches back.
	/// </summary>
	bool close(GameObject _popup, bool _esc)
	{
		if (!m_popups.Remove(_popup)) return false;
		_popup.SetActive(false);
		if (curPopup == null && KgGameLogic.instance())
			KgGameLogic.instance().m_scenePlay.hide_popup(_esc);
		return true;
	}
}

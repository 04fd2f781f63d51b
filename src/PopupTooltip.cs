/*
 * Shows a text popup at a chosen spot, with an optional blocker behind it; closing goes through
 * the popup manager.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PopupTooltip : PopupBase
{
	#region [Variables]
	public	Transform	m_root;
	public	Text		m_description;
	public	GameObject	m_blocker;
	public	GameObject	m_hand;
	#endregion	// [Variables]
	#region [MonoBehaviour Events]
	void Awake()
	{
	}
	IEnumerator Start()
	{
		yield return null;
	}
	public void OnEnable()
	{
	}
	public void OnDisable()
	{
		// The hand object is hidden whenever this popup is disabled.
		if(m_hand)
		{
			m_hand.SetActive(false);
		}
	}
	#endregion	// [MonoBehaviour Events]

	#region [External Functions]
	public void set_key(string _desc, Vector3 _pos, Vector3 _diff, bool _blocker = false)
	{
		m_description.text = _desc;
		m_root.position = _pos;
		// Runs after the world position is set, so _diff shifts the root in its parent's local
		// space.
		m_root.localPosition += _diff;

		if(m_blocker)
		{
			m_blocker.SetActive(_blocker);
		}
	}

	public void on_btn_close()
	{
		PopupManager.instance().on_close_one_popup(false);
	}
	#endregion	// [External Functions]

	#region [Internal Functions]
	#endregion	// [Internal Functions]
}

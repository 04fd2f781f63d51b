/*
 * Displays a chest description and positions the popup's root over the caller transform, or
 * centers it when there is no caller. The close button removes the top popup through the popup
 * manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupChestInfo : PopupBase
{
	public Text m_description;
	
	public Transform m_root;

	private bool m_withAds = false;

	void Awake () 
	{
	
	}

	// Use this for initialization
	System.Collections.IEnumerator Start () 
	{
		yield return null;
	}
	
	#region Monobehaviour Callbacks		
	public void OnEnable(){}
	
	//--------------------------------------------------------------------			
	public void OnDisable(){}
	#endregion Monobehaviour Callbacks
	
	public void set_key(string _desc, Transform _caller = null)
	{
		m_description.text = _desc;

		if (_caller)
		{
			m_root.position = _caller.position;
		}
		else
		{
			m_root.localPosition = Vector3.zero;
		}
	}

	public void on_btn_close()
	{
		// 팝업 제거
		PopupManager.instance().on_close_one_popup(false);
	}
}

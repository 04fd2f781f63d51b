/*
 * Shows a cross-promotion image from persistent storage, or closes itself when no image can be
 * shown. on_check activates the object with the content root hidden and starts a coroutine. After
 * one second the coroutine asks CpManager for the current entry, loads its PNG, scales it to cover
 * the screen and reveals the root. m_working stays true until the popup closes or is disabled.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class PopupCrossPromotion : PopupBase
{
	public GameObject m_root;
	public RawImage m_rawCrossPromotion;

	[HideInInspector] public bool m_showed;
	
	private bool m_isShowed = false;
	private bool m_working = false;
	private string m_crossPromotionID = string.Empty;

	public bool isShowed { get { return m_isShowed; } }
	public bool working { get { return m_working; } }

	// Use this for initialization
	void Start () 
	{
	
	}
	
	#region Monobehaviour Callbacks	
	void OnDisable()
    {
		m_working = false;
	}
	#endregion Monobehaviour Callbacks

	public void on_check()
	{
		m_root.SetActive (false);
		gameObject.SetActive (true);
		
		m_isShowed = false;
		m_working = true;

		StartCoroutine(co_check());
	}

	IEnumerator co_check ()
	{
		yield return new WaitForSeconds(1.0f);

		if (CpManager.instance().isCrossOn == true)
		{
			int count = CpManager.instance().m_appInfo.get_count ();
			int index = CpManager.instance().getCrossIndex ();
			
			// The entry's value is a path under persistentDataPath, and its key is kept as the
			// store id for the go button.
			string url = CpManager.instance().m_appInfo.get_value_by_index(index);
			m_crossPromotionID = CpManager.instance().m_appInfo.get_key_by_index(index);
			
			string localPath = null;
			
			localPath = Application.persistentDataPath + url;
			if (File.Exists (localPath))
			{
				if (CpManager.instance().isCrossPush == false)
				{
					m_rawCrossPromotion.texture = Helper.LoadPNG (localPath);
					if (m_rawCrossPromotion.texture == null)
					{
						Invoke("on_btn_close_cross_promotion", 0);
						yield break;
					}
					
					m_rawCrossPromotion.SetNativeSize ();
					
					// Takes the larger of the width ratio to 1280 and the height ratio, so the
					// image covers both axes. A 640x400 image with a screen height of 720 gets
					// max(2, 1.8) = 2 and becomes 1280x800.
					float fDesignResolution = 1280.0f;
					float fScaleWidth = fDesignResolution / m_rawCrossPromotion.rectTransform.sizeDelta.x;
					float fScaleHeight = (SceneStartVelrovo.instance().m_newHeight) / m_rawCrossPromotion.rectTransform.sizeDelta.y;
					
					float fScale = fScaleWidth;
					if (fScaleHeight > fScaleWidth)
						fScale = fScaleHeight;
					
					Vector2 size = m_rawCrossPromotion.rectTransform.sizeDelta * fScale;
					m_rawCrossPromotion.rectTransform.sizeDelta = size;
					
					m_root.SetActive (true);
					m_isShowed = true;
				}
			}
			
			// The rotation advances whether or not an image was shown.
			CpManager.instance().nextCrossIndex ();
		}
		
		if (m_isShowed == false)
		{
			Invoke("on_btn_close_cross_promotion", 0);
		}
    }

	public void on_btn_close_cross_promotion()
    {
        gameObject.SetActive(false);
		m_working = false;
	}

	public void on_btn_go_cross_promotion()
    {
		// market uri
		Application.OpenURL("market://details?id=" + m_crossPromotionID);
		gameObject.SetActive(false);
		m_working = false;
	}
}

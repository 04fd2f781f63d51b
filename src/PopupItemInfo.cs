/*
 * Shows an item info popup: set_key fills the title, description and icon, places the panel and
 * stores whether closing shows an ad. on_btn_close then closes the popup either right away or
 * after an interstitial ad.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class PopupItemInfo : PopupBase
{
	public TextMeshProUGUI	m_title;
	public Text				m_description;
	public RawImage			m_icon;
	public Transform		m_root;
	
	private bool			m_withAds;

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
		
	}

	public void set_key(string _title, string _desc, string _icon, Transform _caller=null, bool _withAds=false)
	{
		m_title.text = _title;
		m_description.text = _desc;
		// With a caller, the panel moves to the caller's world position; without one, it sits at
		// its parent's origin.
		if (_caller)
		{
			m_root.position = _caller.position;
		}
		else
		{
			m_root.localPosition = Vector3.zero;
		}

		m_withAds = _withAds;

		// Looks in /03_Item/ first and falls back to /Picture/ when nothing loads there.
		m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _icon, "/03_Item/");
		if (m_icon.texture == null)
			m_icon.texture = BundleManager.instance().load_resource<Texture>("image", _icon, "/Picture/");
	}

	public void on_btn_close()
	{
		if (m_withAds)
		{
			StartCoroutine(co_show_ads());
		}
		else
		{
			PopupManager.instance().on_close_one_popup(false);
		}
	}

	private IEnumerator co_show_ads()
	{		
		// If no ad is loaded, the popup closes at once instead of waiting.
		if (!GoogleAdMob.instance().IsLoadedInterstitial)
		{
			PopupManager.instance().on_close_one_popup(false);
			yield break;
		}

        yield return new WaitForSeconds(0.4f);
        GoogleAdMob.instance().ShowInterstitial();
        // Polls each frame until the ad flag clears, so the popup closes only after the ad ends.
        while (GoogleAdMob.instance().showInterstitial)
        {
            yield return null;
        }

        PopupManager.instance().on_close_one_popup(false);
	}
}

/*
 * Three GDPR notice popups share the same button handlers: yes stores eu_gdpr as 0, saves prefs
 * and quits the application, no closes the current popup through PopupManager, and learn more
 * opens an info page. Only PopupGDPR1 keeps a static instance, and it queues itself for display
 * when the stored country code is in its list.
 */
using UnityEngine;

public class PopupGDPR1 : PopupBase
{
	static PopupGDPR1 s_instance = null;
	public static PopupGDPR1 instance()
	{
		return s_instance;
	}

	// Countries where the GDPR applies: the EU, the rest of the EEA and the UK.
	static readonly string[] s_euCountries = { "at", "be", "bg", "hr", "cy", "cz", "dk", "ee", "fi", "fr", "de", "gr", "hu", "ie", "it", "lv", "lt",
		"lu", "mt", "nl", "pl", "pt", "ro", "sk", "si", "es", "se", "is", "li", "no", "gb" };

	public bool isShow
	{
		get { return gameObject.activeSelf; }
	}

	// The scene holds this popup active so that it registers itself; it hides until the check opens it.
	void Awake()
	{
		s_instance = this;
		gameObject.SetActive(false);
	}

	public void on_check_eu_gdpr()
	{
		// The match is exact and case-sensitive, so only a lower-case code that appears in the
		// list opens the popup.
		if (System.Array.IndexOf(s_euCountries, PlayerPrefs.GetString("country")) >= 0)
			PopupManager.instance().on_add_popup(gameObject);
	}

	public void on_btn_yes()
	{
		PlayerPrefs.SetInt("eu_gdpr", 0);
		// Saving before Quit writes the choice to disk, since Quit ends the application without a
		// later save here.
		PlayerPrefs.Save();
		
		Application.Quit();
	}
	
	public void on_btn_no()
	{
		PopupManager.instance().on_close_one_popup(false);
	}
	
	public void on_btn_learn_more()
	{
		Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
	}
}

public class PopupGDPRNotice2 : PopupBase
{
	public void on_btn_yes()
	{
		PlayerPrefs.SetInt("eu_gdpr", 0);
		PlayerPrefs.Save();
		
		Application.Quit();
	}
	
	public void on_btn_no()
	{
		PopupManager.instance().on_close_one_popup(false);
	}
	
	public void on_btn_learn_more()
	{
		Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
	}
}

public class PopupGDPRRemove : PopupBase
{
	public void on_btn_yes()
	{
		PlayerPrefs.SetInt("eu_gdpr", 0);
		PlayerPrefs.Save();
		
		Application.Quit();
	}
	
	public void on_btn_no()
	{
		PopupManager.instance().on_close_one_popup(false);
	}
	
	public void on_btn_learn_more()
	{
		Application.OpenURL("http://gdprinfo.example:33364/GdprServer/aosdesc.html");
	}
}

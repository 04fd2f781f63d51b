using UnityEngine;

/// <summary>
/// Withdrawing consent stores 0 under "eu_gdpr" and quits; the value is flushed with Save before
/// Quit so it reaches disk first.
/// </summary>
public class PopupGDPRNotice1 : PopupBase
{
	public void on_btn_yes()
	{
		PlayerPrefs.SetInt("eu_gdpr", 0);
		PlayerPrefs.Save();
		
		Application.Quit();
	}
	
	/// <summary>
	/// Dismissing only closes this popup and leaves the stored consent value unchanged.
	/// </summary>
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

using UnityEngine;

/// <summary>
/// The quit prompt: ok quits the app, cancel (PopupBase.on_close_popup) closes the prompt.
/// </summary>
public class PopupQuit : PopupBase {
	public void on_show_popup()
	{
		PopupManager.instance().on_add_popup(gameObject);
	}

	public void on_btn_ok()
	{
		Application.Quit();
	}
}

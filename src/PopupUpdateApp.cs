using UnityEngine;

/// <summary>
/// The check for a newer build in the store. When the store offers a newer version than the running one, an
/// OK/Cancel popup asks to update: OK opens the store page, cancel goes on (the callback). Otherwise the callback
/// runs at once.
/// </summary>
public class PopupUpdateApp {
	static PopupUpdateApp s_instance = null;

	public static PopupUpdateApp instance()
	{
		if (null == s_instance) {
			s_instance = new PopupUpdateApp();
		}
		return s_instance;
	}

	public void check_update(System.Action _callback)
	{
		System.Version store;
		if (System.Version.TryParse(StandIn.Store.PlayStore.latest_version(), out store) && store > new System.Version(CurrentBundleVersion.version)) {
			PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_update_app"), null, true, "popupUpdateApp",
				delegate { Application.OpenURL("market://details?id=com.velrovo.hdking"); },
				delegate { if (null != _callback) { _callback(); } });
			return;
		}

		if (null != _callback) {
			_callback();
		}
	}
}

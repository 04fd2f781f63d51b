/// <summary>
/// The check for a newer build in the store. No store answers here, so the running build counts as
/// the latest: there is nothing to prompt, and the callback runs at once.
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
		if (null != _callback) {
			_callback();
		}
	}
}

using UnityEngine;

/// <summary>
/// Base of the popups opened through PopupManager.
/// </summary>
public class PopupBase : MonoBehaviour
{
	/// <summary>
	/// Closes this popup: through PopupManager when it is on the stack, otherwise by hiding it.
	/// </summary>
	public void on_close_popup()
	{
		if (PopupManager.instance() && PopupManager.instance().on_close_popup(gameObject))
			return;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Opens a child panel of this popup as the next popup layer, so Back closes it first.
	/// </summary>
	public void on_show_child(GameObject _child)
	{
		PopupManager.instance().on_add_popup(_child);
	}
}

using UnityEngine;

/// <summary>
/// Terms consent shown on the first run; the title scene waits until it is accepted.
/// </summary>
public class PopupAcceptTerms : PopupBase
{
	[HideInInspector] public bool accepted = false;

	public void on_btn_accept()
	{
		accepted = true;
	}
}

/*
 * A rating popup is queued at most once, after get_clear_state_star(5) turns positive, using a
 * stored preference as a shown-once flag; both buttons play a click and close the top popup.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class PopupStarRating : PopupBase
{
	static private PopupStarRating s_instance = null;
	public PopupStarRating()
	{
	}

	static public PopupStarRating instance()
	{
		return s_instance;
	}

	void Awake()
	{
		// instance() returns null until Awake has run.
		s_instance = this;
	}

	void OnEnable()
	{
	}

	//-----------------------------------------------------------------------------------
	public void check_rating()
	{
		if (Globals.instance().get_clear_state_star(5) <= 0)
		{
			return;
		}
		ObscuredInt date = ObscuredPrefs.GetInt ("ratingDate");
		// Storing a nonzero value before queuing makes later calls skip the popup.
		if( date == 0 )
		{
			//评论
			ObscuredPrefs.SetInt ("ratingDate", 2018);
			ObscuredPrefs.Save ();

			PopupManager.instance().on_add_popup( gameObject );
		}
	}

	public void on_btn_ok()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);

		// Opens the store page, then grants 100 gems.
		Application.OpenURL( "market://details?id=com.velrovo.hdking" );
		Globals.instance().curGems += 100;
		PopupManager.instance().on_close_one_popup();
	}

	public void on_btn_cancel()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);
		PopupManager.instance().on_close_one_popup();
	}
}

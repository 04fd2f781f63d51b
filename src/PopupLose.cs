/*
 * Runs the game-over popup: it shows the gem price of continuing, and its buttons leave for the
 * lobby, restart the level or spend gems to resume the same run. Leaving and restarting first show
 * an interstitial ad when ads are on and one is loaded, then load the next scene. Continuing
 * charges the fee, updates KgGameLogic's static counters and life, restarts its end check and
 * closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

public class PopupLose : PopupBase
{
	public TextMeshProUGUI m_textContinue;
	public Transform m_rawIconGem;

	private GameObject m_fx;

	/// <summary>
	/// Indexed by the menu number passed to on_btn_go_menu, only for the analytics report; slot 0
	/// holds an empty string.
	/// </summary>
	private string[] m_whereToGo = new string[]{ "", "option", "upgrade", "hero", "info", "event", "shop"};

	// Update is called once per frame
	void Update ()
	{
	}

	private void OnEnable()
	{
		// run gem icon pump anim
		gameObject.SetActive(true);
		// Pumps the gem icon endlessly as a yoyo between its current scale and 1.25, taking 0.375
		// seconds each way.
		m_rawIconGem.DOScale(1.25f, 0.375f).SetLoops(-1, LoopType.Yoyo);

		StartCoroutine(co_trigger_fx());
	}

	public void OnDisable()
	{
	}

	private IEnumerator co_trigger_fx()
	{
		// The fee grows with each continue: with a base fee of 10, the first continue costs 10,
		// the second 20 and the third 30.
		var multiply = (float)((int)KgGameLogic.s_continueCount + 1);
		var fee = (int)KgGameLogic.s_continueFee * (int)multiply;
		m_textContinue.text = "-" + fee;

		yield return new WaitForSeconds(0.3f);
	}

	public void on_btn_go_menu(int _menu)
	{
		FacebookManager.instance().ReportLoseNextGo(Globals.instance().get_difficulty_string(),
			(int)Globals.instance().m_level, 
			(int)KgGameLogic.instance().m_idCurWave, 
			m_whereToGo[_menu]);

        // Stored so the lobby can open this menu after the scene loads.
        Globals.instance().m_showMenu = _menu;
        SoundPool.instance().play_sound("ui_memu_click2");
        StartCoroutine(co_show_ads_before_lobby());
	}

	public void on_btn_quit_game()
	{
        SoundPool.instance().play_sound("ui_memu_click2");
        StartCoroutine(co_show_ads_before_lobby());
	}

    private IEnumerator co_show_ads_before_lobby()
    {
        // With ads off, the coroutine skips straight to the lobby load below.
        if (GoogleAdMob.instance().isShow())
        {

            if (!GoogleAdMob.instance().IsLoadedInterstitial)
            {
                LoadScene.instance().on_lobby_scene();
                yield break;
            }

            yield return new WaitForSeconds(0.4f);
            GoogleAdMob.instance().ShowInterstitial();
            while (GoogleAdMob.instance().showInterstitial)
            {
                yield return null;
            }
        }

        LoadScene.instance().on_lobby_scene();
    }

	public void on_btn_restart()
	{
        SoundPool.instance().play_sound("ui_memu_click2");

        FacebookManager.instance().ReportLoseNextGo(Globals.instance().get_difficulty_string(), 
			(int)Globals.instance().m_level,
            (int)KgGameLogic.instance().m_idCurWave,
			"retry");

        StartCoroutine(co_show_ads_before_restart());
	}

	private IEnumerator co_show_ads_before_restart()
    {
        if (GoogleAdMob.instance().isShow())
        {

            if (!GoogleAdMob.instance().IsLoadedInterstitial)
            {
                // reload_map is called by name through Invoke, so this string must match the
                // method name.
                Invoke("reload_map", 0.125f);
                yield break;
            }

            yield return new WaitForSeconds(0.4f);
            GoogleAdMob.instance().ShowInterstitial();
            while (GoogleAdMob.instance().showInterstitial)
            {
                yield return null;
            }
        }

		Invoke("reload_map", 0.125f);
    }

	private void reload_map()
	{
		// Clearing all tweens first stops the endless gem pump and every other running tween
		// before the play scene loads again.
		DOTween.Clear(true);
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
		LoadScene.instance().on_play_scene();
	}

	public void on_btn_continue()
	{
		var multiply = (float)((int)KgGameLogic.s_continueCount + 1);
		// Uses the same fee formula as the displayed price, so the player needs at least that many
		// gems to continue.
		if ((int)Globals.instance().curGems < (int)KgGameLogic.s_continueFee * multiply)
        {
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("not_enough_jade"));
            return;
        }
		
		FacebookManager.instance().ReportSpentCredits("Continue_" + KgGameLogic.s_continueCount, (int)KgGameLogic.s_continueFee * (int)multiply);

		Globals.instance().curGems -= (int)KgGameLogic.s_continueFee * (int)multiply;
		// Counting this continue raises the price of the next one.
		KgGameLogic.s_continueCount++;
		// Refills life to the level's starting value, clears the game-over flag and restarts the
		// end check every second after a one-second delay, before play resumes.
		KgGameLogic.instance().m_curGameLife = KgGameLogic.instance().m_curLevelData.nLife;		
		KgGameLogic.s_isGameOver = false;
		KgGameLogic.instance().InvokeRepeating("check_game_end", 1f, 1f);
		KgGameLogic.instance().resume();
		KgGameLogic.instance().StartCoroutine(KgGameLogic.instance().co_continue_game());

		on_close_popup();
	}
}

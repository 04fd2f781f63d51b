/*
 * Pauses gameplay while the pause popup is shown and resumes it when the popup is hidden, unless
 * the game is over. The quit and restart buttons record the wave, then may show an interstitial ad
 * and wait for it to close before loading the lobby or reloading the play scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class PopupPause : PopupBase
{
    void OnEnable()
    {
        on_pause();
    }
    void OnDisable()
    {

        // Resuming is skipped once the game is over.
        if (KgGameLogic.s_isGameOver == false)
        {
            on_play();
        }
    }

    public void on_pause()
    {
        TutorialProc.instance().hide();
        KgGameLogic.instance().m_scenePlay.clear_selected();

        KgGameLogic.instance().pause();
    }
    public void on_play()
    {
        // The Unity object check skips resuming when the logic instance is null or destroyed.
        if (KgGameLogic.instance())
        {
            KgGameLogic.instance().resume();
        }
    }

    public void on_btn_quit_game()
    {
        SoundPool.instance().play_sound("ui_memu_click2");
        KgGameLogic.instance().record_wave();
        StartCoroutine(co_show_ads_before_lobby());
    }
    IEnumerator co_show_ads_before_lobby()
    {
        if (GoogleAdMob.instance().isShow())
        {
            // With ads enabled but no interstitial loaded, it goes straight to the lobby instead
            // of waiting.
            if(GoogleAdMob.instance().IsLoadedInterstitial == false)
            {
                LoadScene.instance().on_lobby_scene();
                yield break;
            }

            yield return new WaitForSeconds(0.4f);
            GoogleAdMob.instance().ShowInterstitial();

            // Polls once per frame until the ad flag clears, so the scene change waits for the ad
            // to close.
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
        KgGameLogic.instance().record_wave();
        StartCoroutine(co_show_ads_before_play());
    }
    IEnumerator co_show_ads_before_play()
    {
        if(GoogleAdMob.instance().isShow())
        {
            if(GoogleAdMob.instance().IsLoadedInterstitial == false)
            {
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

    void reload_map()
    {
        // Destroys all tweens and reinitializes DOTween with errors-only logging, so tweens from
        // this scene don't carry into the reloaded one.
        DOTween.Clear(true);
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        LoadScene.instance().on_play_scene();
    }
}

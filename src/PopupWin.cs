/*
 * Shows the result popup after a stage clear, then lets the player leave. Opening it runs a star
 * reveal, with a shake of the body for each star. A reward box then drops in and waits to be
 * tapped; opening it deals out the cleared stage's reward cards. Only after that are the menu
 * buttons enabled: quit, restart or next stage. Each of these may show an interstitial ad before
 * the scene changes. KgGameLogic supplies the star count and rewards, and Globals supplies the
 * level.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using Spine.Unity;

public class PopupWin : PopupBase
{
	public Transform m_body;
	public GameObject[] m_star;

	public SkeletonGraphic m_spineBox;
	public Button m_btnBox;
	public SkeletonGraphic[] m_spineCard;
	public ItemCard[] m_itemCard;

	public Button[] m_btnMenu;

	public Transform m_stone;

	/// <summary>
	/// Set before the popup is activated to skip the stars and the stone; OnDisable clears it, so
	/// it lasts for one showing only.
	/// </summary>
	[HideInInspector] public bool m_isChapter;

	public int MAX_STAR = 3;

	void Start()
	{
	}

	void OnEnable()
	{
		on_start();
	}

    void OnDisable()
    {
		m_isChapter = false;
    }

	public void on_start()
	{
		// Menu buttons stay locked until co_open_box has dealt every reward card.
		for (int i = 0; i < m_btnMenu.Length; ++i)
		{
			m_btnMenu[i].interactable = false;
		}

		if (!m_isChapter)
		{
			m_stone.gameObject.SetActive(true);

			for (int i = 0; i < m_star.Length; ++i)
			{
				m_star[i].SetActive(false);
			}
		}
		else
		{
			m_stone.gameObject.SetActive(false);
		}

		// StartCoroutine below needs an active object, so callers can open the popup through
		// on_start. Activating it runs on_start again through OnEnable, which starts the stars.
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			return;
		}

		// Card holders are returned to the box mouth at (0, 80) and hidden, since co_open_box only
		// shows the cards it fills.
		for (int i = 0; i < m_spineCard.Length; ++i)
		{
			m_spineCard[i].transform.parent.localPosition = new Vector3(0, 80);
			m_spineCard[i].transform.parent.gameObject.SetActive(false);
		}

		m_btnBox.enabled = false;

		// The star count is truncated to an int; the box then appears after the stars or, in
		// chapter mode, after only the last half-second wait.
		StartCoroutine(co_star((int)KgGameLogic.instance().m_cntClearStar));
	}


	IEnumerator co_star(int _star)
	{
		// The box is parked far above and hidden until the stars are done.
		m_spineBox.transform.localPosition = new Vector3(-6, 1400);
		m_spineBox.gameObject.SetActive(false);

		if (!m_isChapter)
		{
			// Each star appears and then starts a shake after co_shake's own delay. The next star
			// follows 0.375 s later, so with three stars the box starts 1 + 3 × 0.375 + 0.5 =
			// 2.625 s after opening.
			yield return new WaitForSeconds(1.0f);

			m_star[0].SetActive(true);
			StartCoroutine(co_shake());
			yield return new WaitForSeconds(0.25f + 0.125f);


			if (_star > 1)
			{
				m_star[1].SetActive(true);
				StartCoroutine(co_shake());
				yield return new WaitForSeconds(0.25f + 0.125f);
				if (_star > 2)
				{
					m_star[2].SetActive(true);
					StartCoroutine(co_shake());
					yield return new WaitForSeconds(0.25f + 0.125f);
					if (_star > 3)
					{
						m_star[3].SetActive(true);
						StartCoroutine(co_shake(0.5f, 0.375f));
						yield return new WaitForSeconds(0.25f + 0.25f);
						if (_star > 4)
						{
							m_star[4].SetActive(true);
							StartCoroutine(co_shake(0.5f, 0.375f));
							yield return new WaitForSeconds(0.25f + 0.25f);
						}
					}
				}
			}
		}

		yield return new WaitForSeconds(0.5f);

		m_spineBox.gameObject.SetActive(true);
		m_spineBox.AnimationState.SetAnimation(0, "enter", false);
		// Waiting one frame before moving the box to the origin keeps it parked while the enter
		// animation is first applied.
		yield return null;
		m_spineBox.transform.localPosition = new Vector3(0, 0, 0);
		m_spineBox.AnimationState.AddAnimation(0, "idle", true, 0);

		yield return new WaitForSeconds(1.0f);

		// The box only becomes tappable one second after it lands.
		m_btnBox.enabled = true;
	}

	IEnumerator co_shake(float _delay = 0.5f, float _duration = 0.25f )
	{
		yield return new WaitForSeconds(_delay);

		// Shakes m_body by 10 units with 15 vibrations; the strength and vibration count are the
		// same for every star.
		m_body.DOShakePosition( _duration, 10.0f, 15,90.0f,false,true);
	}

	public void on_btn_quit_game()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);
		StartCoroutine(co_show_ads_before_lobby());

	}

	IEnumerator co_show_ads_before_lobby()
	{
		// When ads are allowed but no interstitial is loaded, the scene changes at once. Otherwise
		// the ad is shown after 0.4 s, and the showInterstitial flag is polled each frame until it
		// clears. The two other ad coroutines follow this same pattern.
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
		SoundPool.instance().play_sound("ui_memu_click2", null);
		// Running tweens are cleared before the scene changes, so none outlives its targets;
		// reload_map clears them again and re-initialises DOTween with safe mode and error-only
		// logging.
		DOTween.Clear(true);

		StartCoroutine(co_show_ads_before_restart());
	}

	IEnumerator co_show_ads_before_restart()
	{
		if (GoogleAdMob.instance().isShow())
		{
			if (!GoogleAdMob.instance().IsLoadedInterstitial)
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
		DG.Tweening.DOTween.Clear(true);
		DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
		LoadScene.instance().on_play_scene();
	}

	public void on_btn_next_stage()
	{
		SoundPool.instance().play_sound("ui_memu_click2", null);
		Globals.instance().m_level++;
		// The level is capped at m_stageMax, so pressing next on the last stage replays it.
		if (Globals.instance().m_level > Globals.instance().m_stageMax)
		{
			Globals.instance().m_level = Globals.instance().m_stageMax;
		}
		DOTween.Clear(true);
		StartCoroutine(co_show_ads_before_play());
	}


	IEnumerator co_show_ads_before_play()
	{
		if (GoogleAdMob.instance().isShow())
		{
			if (!GoogleAdMob.instance().IsLoadedInterstitial)
			{
				LoadScene.instance().on_play_scene();
				yield break;
			}
			yield return new WaitForSeconds(0.4f);
			GoogleAdMob.instance().ShowInterstitial();

			while (GoogleAdMob.instance().showInterstitial)
			{
				yield return null;
			}
		}
		LoadScene.instance().on_play_scene();

	}

	public void on_btn_spin()
	{

	}

	public void on_btn_open_box()
	{
		m_btnBox.enabled = false;

		StartCoroutine(co_open_box());
	}

	IEnumerator co_open_box()
	{
		m_spineBox.AnimationState.SetAnimation(0, "open", false);
		SoundPool.instance().play_sound("UI_item_BOX_1-1", null);
		yield return new WaitForSeconds(0.5f);

		// Rewards are listed in a fixed order: first-clear, then default, then random. The i-th
		// reward uses the i-th card, so there must be at least as many card slots as rewards.
		List<ItemUserData> rewards = new List<ItemUserData>();
		if (KgGameLogic.instance().m_firstRewards != null)
		{
			rewards.AddRange(KgGameLogic.instance().m_firstRewards);
		}
		if (KgGameLogic.instance().m_defaultRewards != null)
		{
			rewards.AddRange(KgGameLogic.instance().m_defaultRewards);
		}
		if (KgGameLogic.instance().m_randomRewards != null)
		{
			rewards.AddRange(KgGameLogic.instance().m_randomRewards);
		}

		int count = rewards.Count;
		// Cards are spread in a row centred on zero. With 3 rewards, gap is 72 and fStart is -1,
		// so the x positions are -172, 0 and 172. With 6 rewards, gap is 0 and the spacing is 100.
		int gap = (6 - count) * 24;
		float fStart = -(float)(count - 1) * 0.5f;
		for (int i = 0; i < count; ++i)
		{
			ItemUserData itemData = rewards[i];
			_ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(itemData.id, itemData.type);
			// An unknown item leaves its slot hidden but keeps its x position, so the row keeps a
			// gap.
			if (itemInfo.id <= 0) continue;

			m_spineBox.AnimationState.SetAnimation(0, "hit", false);
			m_itemCard[i].gameObject.SetActive(false);
			m_spineCard[i].transform.parent.gameObject.SetActive(true);
			m_spineCard[i].AnimationState.SetAnimation(0, "enter", false);
			SoundPool.instance().play_sound("UI_item_BOX_1-2", null);
			yield return null;

			m_itemCard[i].gameObject.SetActive(true);
			float nx = (100 + gap) * (fStart + (float)i);
			Vector3[] path = new Vector3[3];
			path[0] = new Vector3(0, 80);
			path[1] = new Vector3(nx * 0.5f, 240);
			// Each card flies from the box mouth over an arc that peaks at y 240, halfway to its
			// slot.
			path[2] = new Vector3(nx, 20);

			m_spineCard[i].transform.parent.DOLocalPath(path, 0.45f);
			m_itemCard[i].init(itemData);

			yield return new WaitForSeconds(0.5f);
		}

		m_spineBox.AnimationState.SetAnimation(0, "open_idle", true);
		for (int i = 0; i < m_btnMenu.Length; ++i)
		{
			m_btnMenu[i].interactable = true;
		}
		// On the last stage the third menu button stays locked.
		if (Globals.instance().m_level == Globals.instance().m_stageMax)
			m_btnMenu[2].interactable = false;
	}
}

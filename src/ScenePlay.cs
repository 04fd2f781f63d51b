/*
 * Drives the in-game play screen of a tower-defense stage. It sizes the camera and canvas on load,
 * waits for KgGameLogic to finish its own setup, and then routes raw touches, the Escape key and
 * UI button callbacks into KgGameLogic's touch modes (summon, thunderbolt, hero move and active
 * skill, item use). It also runs the wave-start countdown buttons and several fill-image
 * cooldowns. It keeps the seven-point "hon" energy pool that regenerates on a timer chain of
 * delayed calls. Popups open through show_popup, which records the current PopupBase that
 * adjust_popup_build, refresh_ui and hide_popup rely on. Most timed UI tweens are tagged with ids
 * made in Start, so set_update_speed and OnDestroy can rescale or kill them as groups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Spine.Unity;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ScenePlay : MonoBehaviour
{
	public KgGameLogic m_logic;
	public Canvas m_canvas;
	public Canvas m_canvasPopup;
	public PopupQuit m_popupQuit;
    public GameObject m_popupWin;
    public GameObject m_popupLose;
	public PopupTowerRepair m_popupTowerRepair;
	public PopupTowerBuild m_popupTowerBuild;
	public PopupTowerUpgrade m_popupTowerUpgrade;
	public GameObject m_cover;
    public DynamicScrollView m_inventory;   // 인벤토리.
    public Transform m_btnItemBook;     // 아이템북 버튼.

	public UnityEngine.UI.Button m_btnPopupX;

    public TextMeshProUGUI m_curGems;
    public TextMeshProUGUI m_curGemsAds;
    public Transform m_btnSlot1;
	public Transform m_btnSlot1X;
	public Transform m_btnSlot2;
	public Transform m_btnSlot2X;

	public Transform m_btnHero1;
	public Transform m_btnHero1X;
	public Transform m_btnActive1;
	public Transform m_btnActive1X;
	public Transform m_btnActive1Root;

	public Transform m_btnHero2;
	public Transform m_btnHero2X;
	public Transform m_btnActive2;
	public Transform m_btnActive2X;
	public Transform m_btnActive2Root;

	public Transform m_btnSummonHon;
	public HonSlot[] m_honSlot;
	public RawImage m_rawPetIcon;
	public Slider m_sliderHonCost;
	public Text m_txtHonCost;
	public SkeletonGraphic m_spineHonCost;
    public SkeletonGraphic m_spineItemBook;

	public Text m_stageLife;
	public Text m_waveCount;
	public Text m_stageDifficulty;
    public Text m_stageTitle;
    public Text m_game_speed;

    // free chest.
    public Text m_txtFreeChestReward;
    public Text m_txtFreeChestRate;

    /// <summary>
    /// Seconds the next-wave countdown fill takes in the default (empty m_mode) game; the infinity
    /// value below is used in every other mode.
    /// </summary>
    public ObscuredFloat NEXT_WAVE_PROG_TIME          = 20.0f;
    public ObscuredFloat NEXT_WAVE_PROG_TIME_INFINITY = 30.0f;
    /// <summary>
    /// Gold paid per countdown second skipped by starting a wave early, see on_btn_start_wave for
    /// the worked amount.
    /// </summary>
    public ObscuredFloat INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC = 3.0f;

    /// <summary>
    /// When set, handle_touch drops any touch whose screen point this filter rejects, so only the
    /// allowed region reaches the game logic.
    /// </summary>
    [HideInInspector] public Collider2DRaycastFilter m_collider;    // 현재 씬에서 터치가 가능한 오브젝트.
    /// <summary>
    /// Index into s_itemList and into the item book's child order; -1 means no item is selected.
    /// </summary>
    [HideInInspector] public int     m_idxCurSelectedItem = -1;       // 현재 선택된 아이템.
    
    /// <summary>
    /// Half of the virtual screen height in world units; Awake replaces the 360 default, and
    /// adjust_popup_build uses it as the vertical screen edge.
    /// </summary>
    int      m_halfHeight = 360;
	bool     m_bSaveBtnEnabled = false;		// 저장 버튼 활성 유무.
    PopupBase m_curPopup;

	/// <summary>
	/// Pending delayed call that will run on_increase_hon_cost; kept so a spend or refund can kill
	/// it and restart the timer.
	/// </summary>
	Tween    m_tweenHonCost    = null;
	/// <summary>
	/// Pending 0.7 second delayed call that adds the point after the "enter" animation; cleared
	/// when it fires or is killed.
	/// </summary>
	Tween    m_tweenHonCostInc = null;

	/// <summary>
	/// DOTween ids made in Start: start is for wave countdowns, menu for cooldowns and hon timers,
	/// active1 and active2 for hero active buttons.
	/// </summary>
	int      m_tagStart    = 0;
	int      m_tagMenu     = 0;
	int      m_tagActive1  = 0;
	int      m_tagActive2  = 0;
	/// <summary>
	/// Gate so Update schedules only one cb_check_ads at a time; cb_check_ads clears it.
	/// </summary>
	bool     m_isAdsLoading  = false;
    
	/// <summary>
	/// Hon energy pool, kept between 0 and 7 by the spend, refund and regeneration code below.
	/// </summary>
	[HideInInspector] public int m_honCost    = 7;
	/// <summary>
	/// Total spent on summons since the last cancel, refunded in one step by on_cancel_summon_hon.
	/// </summary>
	[HideInInspector] public int m_curHonCost = 0;

    /// <summary>
    /// Item book display state worked out in refresh_item_ui: nothing selected, an item chosen and
    /// waiting for a touch, or the chosen item already working.
    /// </summary>
    public enum STATE
    {
        IDLE,
        SELECTED,
        RUNNING,
    }

    // 아이템 목록.
    public static ObscuredInt[] s_itemList = new ObscuredInt[] { 1, 4, 5, 3, 7 };

    //##### 세이브 유무 #####
    public bool is_save_btn_enabled { get { return m_bSaveBtnEnabled; } }

    //##### 씬 로드가 개시될 때 호출됨... #####
    void Awake()
	{
        // Frame rate comes from Globals, and the screen is kept awake for the whole stage.
        Application.targetFrameRate = Globals.instance().APP_FPS;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;


        // The game is laid out for a fixed 1280 width, so the height is scaled to the device
        // aspect; a 1920 by 1080 screen gives 1280 * 1080 / 1920 = 720.
        int newHeight = 1280 * Screen.height / Screen.width;
        Screen.SetResolution(1280, newHeight, true);
        Globals.instance().m_newHeight = newHeight;

        // With an orthographic size of half the height, one world unit equals one virtual pixel;
        // for 720 this is 360, matching the field default.
        m_halfHeight = newHeight / 2;
        Camera.main.orthographicSize = m_halfHeight;

        // The scene scroll area is stretched to the same virtual size so the map fills the screen.
        RectTransform scroll = GameObject.Find("scene/scroll").transform as RectTransform;
        scroll.sizeDelta = new Vector2(1280, newHeight);

        // The popup canvas fader fades out over half a second and is then disabled so it no longer
        // blocks the view.
        Image imgfader = m_canvasPopup.transform.Find("imgFader").GetComponent<Image>();
        imgfader.DOFade(0.0f, 0.5f).OnComplete(delegate ()
        {
            imgfader.enabled = false;
        });
     }

    /// <summary>
    /// Setup runs as a coroutine because it must wait for KgGameLogic to finish its Awake before
    /// reading hon slot counts, the boundary and lives.
    /// </summary>
    IEnumerator Start()
	{
        EventSystem evt = EventSystem.current;
        int defaultValue = evt.pixelDragThreshold;
        // Sets the drag threshold to at least half a centimetre of screen: dpi / 2.54 is pixels
        // per centimetre, so 320 dpi gives 0.5 * 320 / 2.54 = 62 pixels; if dpi reports 0 the old
        // default is kept.
        evt.pixelDragThreshold = Mathf.Max(defaultValue, (int)(0.5f * Screen.dpi / 2.54f));

        KgGameLogic.instance().set_game_speed(Globals.instance().gameSpeed);
        m_game_speed.text = string.Format("X{0}", KgGameLogic.get_speed_index());
        
        // Polls once a frame until the game logic reports its Awake is done.
        while (true)
        {
            if (m_logic.m_bAwakeFinished)
                break;
            yield return null;
        }

        // The four tags are made only after the logic is ready; they are the ids that OnDestroy
        // kills and set_update_speed rescales.
        m_tagStart = KgGameLogic.generate_tween_tag();
		m_tagMenu = KgGameLogic.generate_tween_tag();
		m_tagActive1 = KgGameLogic.generate_tween_tag();
		m_tagActive2 = KgGameLogic.generate_tween_tag();

		// Each hon slot is told the unlocked slot count and its own index, so it can set itself up
		// as open or locked.
		for (int i = 0; i < m_honSlot.Length; i++)
		{
			HonSlot honSlot = m_honSlot[i];
            honSlot.init((int)m_logic.m_honSoltCount, i);
		}

		// The hon pool starts full at 7, and the slider and label show that value.
		m_honCost = 7;
		m_sliderHonCost.value = m_honCost;
		m_txtHonCost.text = m_honCost.ToString ();

        if (null != m_stageTitle)
        {
            m_stageTitle.transform.parent.gameObject.SetActive(false);
        }

        // The inventory view is sized to the logic boundary's height less 60, and its gem
        // background sits 24 above that boundary height.
        m_inventory.set_size(0f, m_logic.m_boundary.GetComponent<RectTransform>().rect.height - (0f + 60));
        m_inventory.transform.Find("Image_GemBG").localPosition = new Vector3(0f, m_logic.m_boundary.GetComponent<RectTransform>().rect.height + 24);

        m_curGems.text    = Globals.instance().curGems.ToString("n0");
        m_curGemsAds.text = Globals.instance().curGems.ToString("n0");

        refresh_ui();

        // Item UI is refreshed one frame later, after the first refresh_ui pass, and only then do
        // the stage notifications start.
        yield return null;
        refresh_item_ui();
        
        StartCoroutine(co_processEvent());
    }

    //##### 매프레임 마다 호출됨 #####
    void Update()
	{
		// Every active touch is forwarded each frame; handle_touch decides whether it reaches the
		// game logic.
		foreach (Touch touch in Input.touches)
		{
			handle_touch(new _TouchEvent(touch.fingerId, new Vector3(touch.position.x, touch.position.y, 0), touch.phase));
		}

		// Escape is handled by the first matching case in this order: close an interstitial ad,
		// ignore while the win or lose popup is current, close one popup, hide the tutorial,
		// cancel a hon summon, cancel a touch mode, close the item book, and finally open the
		// pause popup.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
            if (GoogleAdMob.instance().showInterstitial)
            {
                GoogleAdMob.instance().DestoryInterstitial();
            }
            else if (PopupManager.instance().curPopup == m_popupWin || PopupManager.instance().curPopup == m_popupLose)
            {

            }
            else if (PopupManager.instance().is_show_popup())
			{
                PopupManager.instance().on_close_one_popup(true);
            }
	        else if (TutorialProc.instance().m_isTurorial)
	        {
		        TutorialProc.instance().hide();
	        }
            else if (m_logic.m_selectedHon.Count > 0)
            {
                on_cancel_summon_hon();
            }
            else if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
	        {
		        m_logic.on_touch_cancel();
	        }
            else if (m_inventory.gameObject.activeSelf)
            {
                StartCoroutine(co_close_itembook());
            }
            else
			{
				show_popup ("popupPause", true, false, true);
            }
		}

        // When no interstitial request is pending, schedules a check: 30 seconds after an ad
        // error, otherwise 3 seconds.
        if (!m_isAdsLoading && !GoogleAdMob.instance().HasRequestInterstitial)
        {
            m_isAdsLoading = true;
            if (GoogleAdMob.instance().HasError)
            {
                Invoke("cb_check_ads", 30f);
            }
            else
            {
                Invoke("cb_check_ads", 3f);
            }
        }
    }

    /// <summary>
    /// Re-arms the Update gate and asks for a new interstitial only if none is requested and none
    /// is on screen.
    /// </summary>
    void cb_check_ads()
    {
        m_isAdsLoading = false;
        if (!GoogleAdMob.instance().HasRequestInterstitial && !GoogleAdMob.instance().showInterstitial)
        {
            GoogleAdMob.instance().RequestInterstitial();
        }
    }

    //##### 씬 언로드 재에 호출됨... #####
    void OnDestroy()
	{
		// Kills every tween tagged with this screen's ids, so no callback runs on objects of the
		// unloaded scene.
		DOTween.Kill (m_tagStart);
		DOTween.Kill (m_tagMenu);
		DOTween.Kill (m_tagActive1);
		DOTween.Kill (m_tagActive2);
	}

	/// <summary>
	/// Any app pause opens the pause popup, unless the win or lose popup is already the current
	/// one.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
        if (PopupManager.instance().curPopup != m_popupWin && PopupManager.instance().curPopup != m_popupLose)
		    show_popup("popupPause", true, false, true);
	}

	//
    // 버튼 이벤트 처리 함수들...
    //
	void on_popup_closed_ok()
	{
        if (PopupOkCancel.instance().getName() == "popupTowerLevelNoti")
        {
            // 변하는 것 없다...
        }
	}

    /// <summary>
    /// Resets every pending selection: the touch mode, both socket X buttons (only when the level
    /// allows them), both heroes' move and active X states, and the selected item.
    /// </summary>
    public void clear_selected()
    {
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
        {
            m_logic.on_touch_cancel();
        }

        if (!m_logic.m_curLevelData.disableSummon)
        {
            on_socket1_x();
        }
        if (!m_logic.m_curLevelData.disableThunder)
        {
            on_socket2_x();
        }

        on_hero_move_cancel();
        on_hero_active_cancel();
        on_hero2_move_cancel();
        on_hero2_active_cancel();
        release_seleted_item();
    }

    /// <summary>
    /// Runs only in the default mode, and shows a one-time notice for levels 1, 2, 4 and 11, each
    /// guarded by its own PlayerPrefs flag so it appears once per install.
    /// </summary>
    IEnumerator co_processEvent()
    {
        if (Globals.instance().m_mode != string.Empty)
            yield break;

        switch ((int)Globals.instance().m_level)
        {
            case 1:
                {
                    if (PlayerPrefs.GetInt("noti_towerlevel_1", 0) == 0)
                    {
                        yield return new WaitForSeconds(0.5f);

                        // Level 1 shows the tower popup and waits until no popup is current, then
                        // points the tutorial at build site 8.
                        PopupManager.instance().on_popnadd_popup("popupTower");
                        while (PopupManager.instance().curPopup != null)
                            yield return null;

                        yield return new WaitForSeconds(0.5f);

                        Transform btnSite = m_logic.m_mapCanvas.transform.Find("btnSites/btnSite8");
                        TutorialProc.instance().point(btnSite.position, TutorialProc.STEP.BUILD_TOWER, true, true);

                        // The flag is written only after the whole sequence has run, so leaving
                        // the scene part way through shows it again next time.
                        PlayerPrefs.SetInt("noti_towerlevel_1", 1);
                    }
                }
                break;

            case 2:
                {
                    if (PlayerPrefs.GetInt("noti_towerlevel_2", 0) == 0)
                    {
                        yield return new WaitForSeconds(0.5f);

                        // "TowerOpened" is formatted with the tower level that opens here: 2 on
                        // level 2, 3 on level 4 and 4 on level 11.
                        PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 2), gameObject, false, "popupTowerLevelNoti");
                        PlayerPrefs.SetInt("noti_towerlevel_2", 1);
                    }
                }
                break;

            case 4:
                {
                    if (PlayerPrefs.GetInt("noti_towerlevel_3", 0) == 0)
                    {
                        yield return new WaitForSeconds(0.5f);

                        PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 3), gameObject, false, "popupTowerLevelNoti");
                        PlayerPrefs.SetInt("noti_towerlevel_3", 1);
                    }
                }
                break;

            case 11:
                {
                    if (PlayerPrefs.GetInt("noti_towerlevel_4", 0) == 0)
                    {
                        yield return new WaitForSeconds(0.5f);

                        PopupOkCancel.instance().show_msg_popup(string.Format(LocalTextLoader.instance().get_string("TowerOpened"), 4), gameObject, false, "popupTowerLevelNoti");
                        PlayerPrefs.SetInt("noti_towerlevel_4", 1);
                    }
                }
                break;
            default:
                break;
        }
        yield break;
    }

    /// <summary>
    /// Pans the map, and with it the popup, so a build or upgrade popup anchored at curPos fits on
    /// screen: the popup reaches 152 above, 140 below and 132 to each side, against a 1280 wide
    /// screen of height 2 * m_halfHeight.
    /// </summary>
    void adjust_popup_build(Component caller, Vector3 curPos)
    {
        float moveY = 0f;

        // Example with m_halfHeight 360: curPos.y = 300 gives 300 + 152 = 452, so moveY = 92 and
        // everything moves down by 92.
        if (curPos.y + 152 > m_halfHeight)
        {
            moveY = (curPos.y + 152) - m_halfHeight;
        }
        else if (curPos.y - 140 < -m_halfHeight)
        {
            moveY = (curPos.y - 140) + m_halfHeight;
        }

        float moveX = 0f;

        if (curPos.x + 132 > 640)
        {
            moveX = (curPos.x + 132) - 640;
        }
        else if (curPos.x - 132 < -640)
        {
            moveX = (curPos.x - 132) + 640;
        }

        if (moveX != 0 || moveY != 0)
        {
            Vector3 move = new Vector3(moveX, moveY);

            // get_available_pos clamps the map's target and can change move by reference, so the
            // popup is shifted by the same amount the map can really travel.
            PinchZoom pinchZoomMap = KgGameLogic.instance().m_sceneRoot.GetComponent<PinchZoom>();
            Vector3 pos = pinchZoomMap.get_available_pos(pinchZoomMap.transform.parent.InverseTransformPoint(pinchZoomMap.transform.position - move), ref move);
            pinchZoomMap.transform.DOLocalMove(pos, 0.5f);
            // When the popup tween ends, it is snapped back to 16 above its caller, which moved
            // with the map, so small differences between the two tweens are removed.
            m_curPopup.transform.DOLocalMove(m_curPopup.transform.localPosition - move, 0.5f).OnComplete (() =>
            {
                if (m_curPopup != null)
                {
                    m_curPopup.transform.position = caller.transform.position + new Vector3(0, 16);
                }
            });
        }
    }

    //##### 메뉴 이벤트... #####
    public void menu_callback(Component caller)
	{
        if (Globals.instance().m_level == 1)
        {
            TutorialProc.instance().hide();
        }

        if (caller.name.IndexOf("btnSite") == 0)
		{
            SoundPool.instance().play_sound("ui_memu_click2", null);

            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
            {
                m_logic.on_touch_cancel();
            }
            // "btnSite" is seven characters, so "btnSite8" leaves "8"; site numbers start at 1, so
            // site 8 reads s_openedSite[7].
            string buff = caller.name;
			buff = buff.Remove(0, 7);
			int site_num = int.Parse(buff);

			// An opened site gets the build popup; any other site gets the repair popup. Both are
			// placed 16 units above the button.
			if (PopupTowerRepair.s_openedSite[site_num - 1] == true)
			{
				Transform popup = show_popup("popupSite_build", true, true, true);
				popup.position = caller.transform.position + new Vector3 (0f, 16f);
				m_popupTowerBuild.init(caller.gameObject, site_num);
			}
			else
			{
				Transform popup = show_popup("popupSite_repair", true, true, true);
				popup.position = caller.transform.position + new Vector3 (0f, 16f);
				m_popupTowerRepair.init(caller.gameObject, site_num);
			}

            // show_popup has just set m_curPopup to this popup, which adjust_popup_build moves.
            adjust_popup_build(caller, m_curPopup.transform.position);
        }
        else if (caller.name.IndexOf("btnT") == 0)
		{
            SoundPool.instance().play_sound("ui_memu_click2", null);

            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
            {
                m_logic.on_touch_cancel();
            }
			Transform popup = show_popup ("popupSite_upgrade", true, true, true);
			popup.position = caller.transform.position + new Vector3 (0f, 16f);

			// The tower object is the button's grandparent; it becomes the logic's current tower
			// and its range image is shown until the popup closes.
			GameObject tower = caller.transform.parent.parent.gameObject;
			m_popupTowerUpgrade.init (tower.GetComponent<Agent>());
			m_logic.m_curTower = tower;
            tower.transform.Find("imgArea").gameObject.SetActive(true);

            adjust_popup_build(caller, m_curPopup.transform.position);
        }
        else if (caller.name == "btnNone")
		{
            on_btn_close_all();
        }
	}

    /// <summary>
    /// Hides the current tower's range, clears the current tower, closes all popups and cancels any
    /// touch mode.
    /// </summary>
    public void on_btn_close_all()
	{
        SoundPool.instance().play_sound("ui_memu_click2", null);
        
        if (m_logic.m_curTower != null)
        {
            m_logic.m_curTower.transform.Find("imgArea").gameObject.SetActive(false);
        }
        m_logic.m_curTower = null;

        PopupManager.instance().on_close_all_popup();

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
        {
            m_logic.on_touch_cancel();
        }
    }

	/// <summary>
	/// Shows the hon slot expansion tooltip 150 units above the given transform, after cancelling
	/// touch and hiding the tutorial.
	/// </summary>
	public void on_btn_tooltip(Transform _pos)
	{
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
        {
            m_logic.on_touch_cancel();
        }
        TutorialProc.instance().hide();

        PopupManager.instance().on_add_popup ("popupTooltip");

		PopupTooltip tooltip = PopupManager.instance().curPopup.GetComponent<PopupTooltip> ();
		if (tooltip)
        {
			tooltip.set_key(LocalTextLoader.instance().get_string("expand_hon_slot"), _pos.position, new Vector3(0, 150));
        }
	}

	/// <summary>
	/// Clears all tweens and sets DOTween up again before reloading the play scene, so no old tween
	/// points at destroyed objects.
	/// </summary>
	public void on_debug_btn_reload()
	{
        SoundPool.instance().play_sound("ui_memu_click2", null);

        DOTween.Clear(true);
        DOTween.Init(false, true, LogBehaviour.ErrorsOnly);

        LoadScene.instance ().on_play_scene ();
	}

	/// <summary>
	/// Debug shortcut that moves the wave counter forward by one and adds 100000 gold.
	/// </summary>
	public void on_debug_btn_force_call_next_wave()
	{
        SoundPool.instance().play_sound("ui_memu_click2", null);
        m_logic.m_idCurWave++;
        m_logic.update_gold(100000);
    }
    
    /// <summary>
    /// Opens the monster info popup set to "monBoss1".
    /// </summary>
    public void on_debug_btn_reset_gold()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null);

        Transform popupT = KgGameLogic.instance().m_scenePlay.show_popup("popupMonInfo", true, false, true);
        if (popupT != null)
        {
            PopupOneMonInfo popup = popupT.GetComponent<PopupOneMonInfo>();
            popup.set_key("monBoss1");
        }
    }

    public void on_btn_game_pause()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null);
        show_popup("popupPause", true, false, true);
    }

    /// <summary>
    /// Clears every selection before changing speed, then shows the new speed index as
    /// "X&lt;n&gt;".
    /// </summary>
    public void on_btn_play_speed()
    {
        SoundPool.instance().play_sound("ui_memu_click2", null);
        
        TutorialProc.instance().hide ();
        
        clear_selected();

        m_logic.on_btn_game_speed();
        m_game_speed.text = string.Format("X{0}", KgGameLogic.get_speed_index());
    }

	/// <summary>
	/// Applies the new speed to all four tween tag groups; tweens made later instead take the speed
	/// when they are created.
	/// </summary>
	public void set_update_speed(float speed)
	{
		Helper.tween_time_scale (m_tagStart, speed, true);
		Helper.tween_time_scale (m_tagMenu, speed, true);
		Helper.tween_time_scale (m_tagActive1, speed, true);
		Helper.tween_time_scale (m_tagActive2, speed, true);
	}

	/// <summary>
	/// Shows and arms the start button of each spawn path in the wave; path ids start at 1, and ids
	/// past the start list are skipped.
	/// </summary>
	public void show_next_wave_prog(_StageWave _wave, bool _isFirst = false)
    {
		for (int i = 0; i < _wave.listPathAttacks.Count; i++)
		{
			int nStart = _wave.listPathAttacks[i].id - 1;
			if (m_logic.m_listStart.Count <= nStart)
                continue;

            Component comp = m_logic.m_listStart[nStart];
			Transform trans = comp.transform;

			trans.gameObject.SetActive (true);

			Button btnStart = trans.GetComponent<Button>();
            btnStart.interactable = true;

            Image imgProg = trans.transform.Find("imgDisabled").GetComponent<Image>();
			// The first wave has no countdown and waits for a click; later waves run a linear fill
			// from 1 to 0 that starts the wave by itself when empty.
			if (_isFirst)
			{
                imgProg.enabled = false;
                imgProg.fillAmount = 0f;
            }
            else
            {
                imgProg.enabled = true;
                imgProg.fillAmount = 1f;
                imgProg.DOKill();
                if (Globals.instance().m_mode == string.Empty)
                {
                    imgProg.DOFillAmount(0f, NEXT_WAVE_PROG_TIME).SetId(m_tagStart).SetEase(Ease.Linear).OnComplete(delegate ()
                    {
                        on_btn_start_wave(false);
                    }).timeScale= KgGameLogic.get_game_speed();
                    imgProg.color = new Color(0f, 0f, 0f, 1f);
                }
                else
                {
                    imgProg.DOFillAmount(0f, NEXT_WAVE_PROG_TIME_INFINITY).SetId(m_tagStart).SetEase(Ease.Linear).OnComplete(delegate ()
                    {
                        on_btn_start_wave(false);
                    }).timeScale = KgGameLogic.get_game_speed();
                    imgProg.color = new Color(0f, 0f, 0f, 1f);
                }
            }
		}
	}

	/// <summary>
	/// Starts the current wave: hides its start buttons, opens the portals, pays a bonus for the
	/// countdown time left, and then sends "start_wave" to this object's components.
	/// </summary>
	public void on_btn_start_wave(bool _isClick = false)
	{
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
        {
            m_logic.on_touch_cancel();
        }

        // Wave index 0 plays a different start sound from later waves.
        if(0 == m_logic.m_idCurWave)
        {
            SoundPool.instance().play_sound("ingame_effect_1", null);
        }
        else
        {
            SoundPool.instance().play_sound("ingame_stage_start_1", null);
        }

		TutorialProc.instance().hide ();

        // Holds the fill left on the last start button handled; with several paths, the final one
        // read decides the bonus.
        float rest = 0f;

        if (m_logic.m_curLevelData.listWaves.Count > m_logic.m_idCurWave)
        {
            _StageWave wave = m_logic.m_curLevelData.listWaves[m_logic.m_idCurWave];
            for (int i = 0; i < wave.listPathAttacks.Count; i++)
            {
                int nStart = wave.listPathAttacks[i].id - 1;
                if (m_logic.m_listStart.Count <= nStart)
                    continue;

                Component comp = m_logic.m_listStart[nStart];
                Transform trans = comp.transform;

                Button btnStart = trans.GetComponent<Button>();
                btnStart.interactable = false;

                Image imgProg = trans.transform.Find("imgDisabled").GetComponent<Image>();
                rest = imgProg.fillAmount;
                imgProg.DOKill();
                imgProg.enabled = false;
                trans.gameObject.SetActive(false);
            }
        }

        // Each portal hides the start button at the same index, so m_listStart needs at least as
        // many entries as m_listPortal.
        for (int i = 0; i < m_logic.m_listPortal.Count; i++)
        {
            Component comp = m_logic.m_listStart[i];
            Transform trans = comp.transform;

            Button btnStart = trans.GetComponent<Button>();
            btnStart.interactable = false;
            trans.gameObject.SetActive(false);

            m_logic.m_listPortal[i].SetActive(true);
            m_logic.m_listPortal[i].GetComponent<Animator>().SetTrigger("Open");
        }

        // Bonus is fill left * 3 * countdown seconds: calling at fill 0.5 in the default mode
        // gives 0.5 * 3 * 20 = 30 gold, that is 3 for each of the 10 seconds skipped; a countdown
        // that ran out, or the first wave's fill of 0, gives none.
        ObscuredInt gold = 0;
        if (Globals.instance().m_mode == string.Empty)
        {
            gold = (int)(rest * INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC * NEXT_WAVE_PROG_TIME);
        }
        else
        {
            gold = (int)(rest * INCENTIVE_GOLD_FOR_FAST_CALL_PER_SEC * NEXT_WAVE_PROG_TIME_INFINITY);
        }

        if (gold > 0)
        {
            // The bonus gold flies from the first start button's position.
            StartCoroutine(m_logic.co_add_gold_from_world(gold, m_logic.m_listStart[0].transform.position, 0.125f, 70f));
        }

        gameObject.SendMessage ("start_wave");
	}

	/// <summary>
	/// Toggles reinforcement placement: a second press while its X is showing cancels it, otherwise
	/// every other selection is cleared and the logic waits for a summon touch.
	/// </summary>
	public void on_btn_socket1()
	{
        SoundPool.instance().play_sound("ui_memu_click2", null);

		if(m_btnSlot1X.gameObject.activeSelf)
		{
			on_btn_socket1_x ();
			return;
		}

		if(m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
		{
			m_logic.on_touch_cancel ();
		}

		TutorialProc.instance().hide ();
        
        // The tutorial pointer coroutine runs alongside; it waits 0.35 seconds, so the selection
        // below is already in place when it points.
        base.StartCoroutine (co_trigger_touch_tutorial (1));

		clear_selected();

        SoundPool.instance().play_sound("ingame_effect_skill_2-1", null);

        m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY);

		// Stops any tween on the button and resets its scale before the X marker is shown.
		m_btnSlot1.DOKill ();
		m_btnSlot1.localScale = Vector3.one;
		m_btnSlot1X.gameObject.SetActive (true);
	}

	/// <summary>
	/// If the logic has already left summon mode, a full cancel is asked for; otherwise only the
	/// mode is reset to none.
	/// </summary>
	void on_btn_socket1_x()
	{
		if (m_btnSlot1X.gameObject.activeSelf == false)
			return;
		
		if (m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_SUMMON_MERCENARY)
		{
			m_logic.on_touch_cancel ();
		}
		else
		{
			m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
		}

		on_socket1_x ();
	}

	/// <summary>
	/// Cancelling while the X is showing re-enables the button at once through cb_enable_socket1;
	/// the X is then hidden in every case.
	/// </summary>
	public void on_socket1_x()
	{
		if (m_btnSlot1X.gameObject.activeSelf == true)
		{
			cb_enable_socket1();
		}
		m_btnSlot1X.gameObject.SetActive(false);
    }

    /// <summary>
    /// Points the tutorial at the first live monster for the chosen socket, 1 for reinforcement and
    /// 2 for mass archer, only in the default mode and only if a monster exists.
    /// </summary>
    public IEnumerator co_trigger_touch_tutorial(int nSocket)
    {
        if (Globals.instance().m_mode != string.Empty) yield break;

        yield return new WaitForSeconds(0.35f);

        if (MonProc.s_listMonster.Count > 0)
        {
            if (nSocket == 1)
            {
                TutorialProc.instance().point(MonProc.s_listMonster[0].transform.position, TutorialProc.STEP.PLACE_REINFORCE, true, true);
            }
            else if (nSocket == 2)
            {
                TutorialProc.instance().point(MonProc.s_listMonster[0].transform.position, TutorialProc.STEP.ATTACK_MASS_ARCHER, true, true);
                yield return new WaitForSeconds(0.5f);
            }
        }
    }

    /// <summary>
    /// Same toggle flow as socket 1, for the thunderbolt touch mode, and it also shows the
    /// ThunderBolt icon while waiting.
    /// </summary>
    public void on_btn_socket2()
	{
        SoundPool.instance().play_sound("ui_memu_click2", null);

        if (m_btnSlot2X.gameObject.activeSelf)
		{
			on_btn_socket2_x ();
			return;
		}

		if(m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
		{
			m_logic.on_touch_cancel ();
		}

		TutorialProc.instance().hide ();
        
        base.StartCoroutine(co_trigger_touch_tutorial(2));

        clear_selected();

        SoundPool.instance().play_sound("ingame_effect_skill_3-1", null);

        m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_THUNDERBOLT);

        m_btnSlot2.DOKill ();
		m_btnSlot2.localScale = Vector3.one;
		m_btnSlot2X.gameObject.SetActive (true);
        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(true);
    }

	/// <summary>
	/// Mirrors on_btn_socket1_x for the thunderbolt mode.
	/// </summary>
	void on_btn_socket2_x()
	{
		if (m_btnSlot2X.gameObject.activeSelf == false)
			return;

		if (m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_THUNDERBOLT)
		{
			m_logic.on_touch_cancel ();
		}
		else
		{
			m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
		}

		on_socket2_x ();
	}

    public void on_socket2_x()
    {
        if (m_btnSlot2X.gameObject.activeSelf)
        {
            cb_enable_socket2();
        }
        m_btnSlot2X.gameObject.SetActive(false);
    }

	/// <summary>
	/// Toggles hero 1 move mode; unlike the sockets it does not cancel another mode and simply
	/// returns while any touch mode is active.
	/// </summary>
	public void on_btn_hero_move()
	{
		if(m_logic.m_curHero == null)
			return;

        SoundPool.instance().play_sound("ui_memu_click2", null);

        if (m_btnHero1X.gameObject.activeSelf)
		{
			on_btn_hero_move_cancel ();
			return;
		}

		if(m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
		{
			return;
		}

		m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE);
		m_logic.m_curHero.GetComponent<HeroProc> ().set_select_effect (true);
		m_btnHero1X.gameObject.SetActive (true);
	}

	/// <summary>
	/// Leaves move mode: a full cancel if the logic has gone to another mode, otherwise only a
	/// reset to none; then clears the X and the hero's select effect.
	/// </summary>
	public void on_btn_hero_move_cancel()
	{
		if (m_btnHero1X.gameObject.activeSelf == false)
			return;

		if (m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_MOVE)
		{
			m_logic.on_touch_cancel ();
		}
		else
		{
			m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
		}

		on_hero_move_cancel ();
	}

	public void on_hero_move_cancel()
	{
		m_btnHero1X.gameObject.SetActive (false);

		if (m_logic.m_curHero)
		{
			m_logic.m_curHero.GetComponent<HeroProc> ().set_select_effect (false);
		}
	}

	/// <summary>
	/// Ignored while the cooldown fill is above zero. A skill that needs a target enters touch mode
	/// with the X shown; any other skill fires at once at Vector2.zero and starts the cooldown only
	/// if it reports success.
	/// </summary>
	public void on_btn_hero_active()
	{
		if(m_logic.m_curHero == null)
			return;

		Image imgProg = m_btnHero1.Find ("imgProg").GetComponent<Image> ();
		if (imgProg.fillAmount > Mathf.Epsilon)
			return;

        SoundPool.instance().play_sound("ui_memu_click2", null);

        HeroProc hero = m_logic.m_curHero.GetComponent<HeroProc> ();
		if (hero.m_unitInfo.activeTouch)
		{
			if(m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
			{
				m_logic.on_touch_cancel ();
			}

			m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_ACTIVE);
			m_btnActive1X.gameObject.SetActive (true);
		}
		else
		{
			m_btnActive1X.gameObject.SetActive (false);

			if (hero.active_skill (Vector2.zero))
				regen_hero_active ();
		}
	}

	/// <summary>
	/// Plays the click sound before the X check, so it sounds even when nothing is cancelled.
	/// </summary>
	public void on_btn_hero_active_cancel()
	{
        SoundPool.instance().play_sound("ui_memu_click2", null);

        if (m_btnActive1X.gameObject.activeSelf == false)
			return;

		if (m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO_ACTIVE)
		{
			m_logic.on_touch_cancel ();
		}
		else
		{
			m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
		}

		on_hero_active_cancel ();
	}

	public void on_hero_active_cancel()
	{
		m_btnActive1X.gameObject.SetActive (false);
	}

	// 영웅 2
	public void on_btn_hero2_move()
	{
        if (m_logic.m_curHero2 == null)
            return;

        SoundPool.instance().play_sound("ui_memu_click2", null);

        if (m_btnHero2X.gameObject.activeSelf)
        {
            on_btn_hero2_move_cancel();
            return;
        }

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
        {
            return;
        }

        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_MOVE);
        m_logic.m_curHero2.GetComponent<HeroProc>().set_select_effect(true);
        m_btnHero2X.gameObject.SetActive(true);
    }

    public void on_btn_hero2_move_cancel()
    {
        if (m_btnHero2X.gameObject.activeSelf == false)
            return;

        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_MOVE)
        {
            m_logic.on_touch_cancel();
        }
        else
        {
            m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        }

        on_hero2_move_cancel();
    }

    public void on_hero2_move_cancel()
    {
        m_btnHero2X.gameObject.SetActive(false);

        if (m_logic.m_curHero2)
        {
            m_logic.m_curHero2.GetComponent<HeroProc>().set_select_effect(false);
        }
    }

    public void on_btn_hero2_active()
	{
		if(m_logic.m_curHero2 == null)
			return;

		Image imgProg = m_btnHero2.Find ("imgProg").GetComponent<Image> ();
		if (imgProg.fillAmount > Mathf.Epsilon)
			return;

        SoundPool.instance().play_sound("ui_memu_click2", null);

        HeroProc hero = m_logic.m_curHero2.GetComponent<HeroProc> ();
		if (hero.m_unitInfo.activeTouch)
		{
			if(m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
			{
				m_logic.on_touch_cancel ();
			}

			m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE);
			m_btnActive2X.gameObject.SetActive (true);
		}
		else
		{
			m_btnActive2X.gameObject.SetActive (false);

			if (hero.active_skill (Vector2.zero))
				regen_hero2_active ();
		}
	}

	public void on_btn_hero2_active_cancel()
	{
        SoundPool.instance().play_sound("ui_memu_click2", null);

        if (m_btnActive2X.gameObject.activeSelf == false)
			return;

		if (m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE)
		{
			m_logic.on_touch_cancel ();
		}
		else
		{
			m_logic.set_touch_mode (KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
		}

		on_hero2_active_cancel ();
	}

	public void on_hero2_active_cancel()
	{
		m_btnActive2X.gameObject.SetActive (false);
    }

	/// <summary>
	/// Spends hon to summon from a slot: the index must be in range, a slot allows at most 7
	/// summons, and nothing happens if the pool cannot pay the slot's cost.
	/// </summary>
	public void on_btn_summon_hon(int _index)
	{
		if(m_honSlot.Length <= _index)
			return;

		TutorialProc.instance().hide ();

		if(m_logic.get_touch_mode () != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
		{
			m_logic.on_touch_cancel ();
		}

		if (m_honSlot [_index].m_summonCount >= 7)
			return;
        
        SoundPool.instance().play_sound("soul_set", null);

        int honCost = m_honSlot[_index].m_honCost;
		if (decrease_hon_cost(honCost))
        {
            // Spent cost adds up in m_curHonCost so a later cancel can refund every summon at
            // once.
            m_curHonCost += honCost;
            m_logic.start_hon_monster(m_honSlot[_index].m_hon);
			m_honSlot [_index].on_summon();
		}
	}

    /// <summary>
    /// Refunds all hon spent since the last cancel, stops the pending summon in the logic, and
    /// resets each slot's summon state and shown cost.
    /// </summary>
    public void on_cancel_summon_hon()
    {
        if (m_logic.m_selectedHon.Count == 0)
            return;

        increase_hon_cost(m_curHonCost);
        m_curHonCost = 0;
        m_logic.stop_hon_monster();
        for (int i = 0; i < m_honSlot.Length; i++)
        {
            m_honSlot[i].on_clear_summon();
            m_honSlot[i].update_cost(m_honCost);
        }
    }

	/// <summary>
	/// Shows the hon slider's panel and updates the hon UI a frame later through co_update_hon.
	/// </summary>
	public void on_btn_update_hon()
    {
		TutorialProc.instance().hide ();

        m_sliderHonCost.transform.parent.gameObject.SetActive(true);
        StartCoroutine(co_update_hon());
    }
    
	IEnumerator co_update_hon()
	{
        yield return null;
        update_hon_cost_ui();
    }

	//#### 인벤토리 아이템 ####

    // 아이템북 버튼.
	public void on_btn_open_slot()
    {
        // Opening first fills the list while the view is briefly active, because refresh_item_ui
        // only rebuilds an active view, and then hides it again for the open animation.
        if (m_inventory.gameObject.activeSelf)
		{
            StartCoroutine(co_close_itembook());
		}
        else
        {
            m_inventory.gameObject.SetActive(true);
            refresh_item_ui();
            m_inventory.gameObject.SetActive(false);

            StartCoroutine(co_open_itembook());
		}
	}

    /// <summary>
    /// Plays the book's "open" then looping "idle" animation, waits 0.125 seconds, flattens every
    /// item to zero height, shows the view, and then grows the items back one per frame so they
    /// unfold in turn.
    /// </summary>
    IEnumerator co_open_itembook()
    {
        SoundPool.instance().play_sound("ingame_effect_item_1-1", null);
        yield return null;

        TutorialProc.instance().hide();

        m_spineItemBook.AnimationState.SetAnimation(0, "open", false);
        m_spineItemBook.AnimationState.AddAnimation(0, "idle", true, 0);

        yield return new WaitForSeconds(0.125f);

        Transform viewRoot = m_inventory.m_scrollContent.transform;
        for (int i = 0; i < viewRoot.childCount; i++)
        {
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
                continue;

            item.transform.localScale = new Vector3(1f, 0f);
        }

        m_inventory.gameObject.SetActive(true);

        for (int i = 0; i < viewRoot.childCount; i++)
        {
            yield return null;
            
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
                continue;

            item.transform.DOScaleY(1f, 0.125f);
        }

        yield break;
    }

    /// <summary>
    /// Waits one frame after the sound, then hides the view and plays the book's "close" animation.
    /// </summary>
    IEnumerator co_close_itembook()
    {
        SoundPool.instance().play_sound("ingame_effect_item_1-2", null);

        yield return null;

        m_inventory.gameObject.SetActive(false);
        m_spineItemBook.AnimationState.SetAnimation(0, "close", false);
    }

	// 슬롯(인벤토리) 닫기
	public void close_slot()
	{
        if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE)
        {
            m_logic.on_touch_cancel();
        }
        
        m_inventory.gameObject.SetActive (false);
        m_spineItemBook.AnimationState.SetAnimation(0, "close", false);
    }

    // 슬롯이 모두 비었으면 슬롯(인벤토리) 닫기.
	public void check_close_slot()
	{
		Transform viewRoot = m_inventory.m_scrollContent.transform;
        if (viewRoot.childCount == 0)
        {
            close_slot();
        }
	}

    // 아이템 구입 버튼.
    public void on_btn_buy_item(ScrollViewItem _item)
    {
        // The item's info is read at itemId - 1 in the "InGame" list, so that list must be ordered
        // by id starting at 1.
        int itemId = (int)s_itemList[_item.m_index];
        _ItemInfo itemInfo = ItemInfoLoader.instance().m_items["InGame"][itemId - 1];

        // Buying needs at least the item's sale price in gems; otherwise a ticker message is shown
        // and nothing changes.
        if (Globals.instance().curGems < (int)itemInfo.nSale)
        {
            TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("not_enough_jade"));
            return;
        }

        // Takes the gems, adds one item, saves, and updates both gem labels and the item list.
        Globals.instance().curGems -= (int)itemInfo.nSale;
        DataManager.instance().m_userData.add_item(itemId, "InGame", 1, 0);
        DataManager.instance().save_etc();

        m_curGems.text = Globals.instance().curGems.ToString("n0");
        m_curGemsAds.text = Globals.instance().curGems.ToString("n0");

        KgGameLogic.instance().m_scenePlay.refresh_item_ui();
    }

	// 슬롯 캐릭터 이펙트 실행
	public void regen_slot1(bool _full)
	{
		if (m_logic.m_curLevelData.disableSummon)
			return;

        // The cooldown is REINFORCE_DELAY, but a full regen uses 0.125 seconds once the tutorial
        // has reached the REINFORCE step and 5 seconds before that.
        float offset = (float)m_logic.REINFORCE_DELAY;
        if (_full)
        {
            if(TutorialProc.STEP.REINFORCE <= TutorialProc.instance().getCurStep())
            {
                offset = 0.125f;
            }
            else
            {
                offset = 5f;
            }
        }

        Button btnSlot1 = m_btnSlot1.GetComponent<Button> ();
        btnSlot1.interactable = false;
		m_btnSlot1X.gameObject.SetActive (false);

		Image imgProg = m_btnSlot1.Find ("imgProg").GetComponent<Image> ();
		imgProg.enabled = true;
        imgProg.fillAmount = 1f;
		imgProg.DOFillAmount (0f, offset).SetId(m_tagMenu).SetEase(Ease.Linear).OnComplete (() =>
        {
			cb_enable_socket1 ();
		}).timeScale = KgGameLogic.get_game_speed();
	}

	/// <summary>
	/// Ends the cooldown at once, also when called early from a cancel: kills the fill tween,
	/// empties it, re-enables the button, fires the "ON" animator trigger, and in the default mode
	/// lets the tutorial point at the button.
	/// </summary>
	void cb_enable_socket1()
	{
		Image imgProg = m_btnSlot1.Find ("imgProg").GetComponent<Image> ();
		imgProg.DOKill ();
		imgProg.fillAmount = 0f;

		Button btnSlot1 = m_btnSlot1.GetComponent<Button> ();
		btnSlot1.interactable = true;

        m_btnSlot1.localScale = Vector3.one;
        m_btnSlot1.GetComponent<Animator>().SetTrigger("ON");

        if (Globals.instance().m_mode == string.Empty)
        {
            TutorialProc.instance().point(m_btnSlot1.position, TutorialProc.STEP.PNT_REINFORCE_BTN);
        }
    }

	// 슬롯 캐릭터 이펙트 실행
	public void regen_slot2()
	{
		if (m_logic.m_curLevelData.disableThunder)
			return;

        // Cooldown is D + D * P + A from the mass archer delay and the meteor cooldown percent and
        // amount; with D = 30, P = 0.1 and A = 1 it is 30 + 3 + 1 = 34 seconds.
        float offset = (float)m_logic.MASS_ARCHER_DELAY + (float)m_logic.MASS_ARCHER_DELAY * m_logic.m_meteorCooltimeP + m_logic.m_meteorCooltimeA;

		Button btnSlot2 = m_btnSlot2.GetComponent<Button> ();
		btnSlot2.interactable = false;
        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(false);
        m_btnSlot2X.gameObject.SetActive (false);

		Image imgProg = m_btnSlot2.Find ("imgProg").GetComponent<Image> ();
		imgProg.enabled = true;
        imgProg.fillAmount = 1f;
		imgProg.DOFillAmount (0f, offset).SetId(m_tagMenu).SetEase(Ease.Linear).OnComplete (() =>
        {
			cb_enable_socket2 ();
		}).timeScale = KgGameLogic.get_game_speed();
	}

	/// <summary>
	/// Mirrors cb_enable_socket1 for the thunderbolt button, leaving its icon hidden.
	/// </summary>
	void cb_enable_socket2()
	{
		Image imgProg = m_btnSlot2.Find ("imgProg").GetComponent<Image> ();
		imgProg.DOKill ();
		imgProg.fillAmount = 0f;
        m_btnSlot2.Find("ThunderBolt_Icon").gameObject.SetActive(false);

        Button btnSlot2 = m_btnSlot2.GetComponent<Button> ();
		btnSlot2.interactable = true;

        m_btnSlot2.localScale = Vector3.one;
        m_btnSlot2.GetComponent<Animator>().SetTrigger("ON");

        if (Globals.instance().m_mode == string.Empty)
        {
            TutorialProc.instance().point(m_btnSlot2.position, TutorialProc.STEP.PNT_MASS_ARCHER_BTN);
        }
    }

	public void regen_summon_hon()
	{
        if (m_logic.m_curLevelData.disableHon)
        {
            return;
        }
    }

	void cb_enable_summon_hon()
	{

	}

	/// <summary>
	/// Starts hero 1's active skill cooldown, unless the level disables hero 1 or no first hero is
	/// chosen (index below 1).
	/// </summary>
	public void regen_hero_active()
	{
		if (m_logic.m_curLevelData.disableHero1 || Globals.instance().firstHeroIndex < 1)
			return;

		m_btnActive1X.gameObject.SetActive (false);
		Button btnHeroActive = m_btnActive1.GetComponent<Button> ();
		btnHeroActive.interactable = false;

		float offset = (float)m_logic.m_activeTime1;

		// The cooldown fill is on the hero button and lasts m_activeTime1 seconds at the current
		// game speed.
		Image imgProg = m_btnHero1.Find ("imgProg").GetComponent<Image> ();
		imgProg.enabled = true;
        imgProg.fillAmount = 1f;
		imgProg.DOFillAmount (0f, offset).SetId(m_tagMenu).SetEase(Ease.Linear).OnComplete (() =>
        {
			cb_enable_hero_active ();
		}).timeScale = KgGameLogic.get_game_speed();

		// Earlier active1 tweens are killed and the active button's root folds to zero height over
		// 0.25 seconds while the cooldown runs.
		DOTween.Kill(m_tagActive1);
		m_btnActive1Root.DOKill();
		m_btnActive1Root.DOScaleY(0f, 0.25f).SetId(m_tagMenu);
	}

	/// <summary>
	/// When the cooldown ends the root unfolds only if the hero is alive; a dead hero's active
	/// button stays disabled.
	/// </summary>
	void cb_enable_hero_active()
	{
		Image imgProg = m_btnHero1.Find ("imgProg").GetComponent<Image> ();
		imgProg.DOKill ();
		imgProg.fillAmount = 0f;

		if (m_logic.m_curHero.GetComponent<HeroProc> ().is_dead() == false)
		{
			m_btnActive1Root.DOScaleY(1f, 0.25f).SetId(m_tagMenu).OnComplete(() =>
			{
				cb_enable_hero_active_2();
			});
		}
		else
		{
			Button btnHeroActive = m_btnActive1.GetComponent<Button> ();
			btnHeroActive.interactable = false;
		}
	}

	/// <summary>
	/// The button is enabled only after the unfold finishes, and the hero's death is checked again
	/// since it may have happened during the 0.25 seconds.
	/// </summary>
	void cb_enable_hero_active_2()
	{
		if (m_logic.m_curHero.GetComponent<HeroProc> ().is_dead() == false)
		{
			Button btnHeroActive = m_btnActive1.GetComponent<Button> ();
			btnHeroActive.interactable = true;
		}

		m_btnActive1.localScale = Vector3.one;
	}

	/// <summary>
	/// Same as regen_hero_active for hero 2, which is also skipped on Hard difficulty.
	/// </summary>
	public void regen_hero2_active()
	{
		if (m_logic.m_curLevelData.disableHero2 || Globals.instance().secondHeroIndex < 1 || Globals.instance().m_eDifficulty == Globals.DIFFICULTY.Hard)
			return;

		m_btnActive2X.gameObject.SetActive (false);
		Button btnHeroActive = m_btnActive2.GetComponent<Button> ();
		btnHeroActive.interactable = false;

		float offset = (float)m_logic.m_activeTime2;

		Image imgProg = m_btnHero2.Find ("imgProg").GetComponent<Image> ();
		imgProg.enabled = true;
        imgProg.fillAmount = 1f;
		imgProg.DOFillAmount (0f, offset).SetId(m_tagMenu).SetEase(Ease.Linear).OnComplete (() =>
        {
			cb_enable_hero2_active ();
		}).timeScale = KgGameLogic.get_game_speed();

		DOTween.Kill(m_tagActive2);
		m_btnActive2Root.DOKill();
		m_btnActive2Root.DOScaleY(0f, 0.25f).SetId(m_tagMenu);
	}

	void cb_enable_hero2_active()
	{
		Image imgProg = m_btnHero2.Find ("imgProg").GetComponent<Image> ();
		imgProg.DOKill ();
		imgProg.fillAmount = 0f;

		if (m_logic.m_curHero2.GetComponent<HeroProc> ().is_dead() == false)
		{
			m_btnActive2Root.DOScaleY(1f, 0.25f).SetId(m_tagMenu).OnComplete(() =>
			{
				cb_enable_hero2_active_2();
			});
		}
		else
		{
			Button btnHeroActive = m_btnActive2.GetComponent<Button> ();
			btnHeroActive.interactable = false;
		}
	}

	void cb_enable_hero2_active_2()
	{
		if (m_logic.m_curHero2.GetComponent<HeroProc> ().is_dead() == false)
		{
			Button btnHeroActive = m_btnActive2.GetComponent<Button> ();
			btnHeroActive.interactable = true;
		}

		m_btnActive2.localScale = Vector3.one;
	}

    /// <summary>
    /// Starts hon regeneration when the pool is below 7; a full pool hides the regen animation and
    /// leaves no timer.
    /// </summary>
    public void start_hon_cost()
    {
        if (m_logic.m_curLevelData.disableHon)
        {
            return;
        }

        m_sliderHonCost.value = m_honCost;
		if (m_honCost < 7)
		{
			m_spineHonCost.gameObject.SetActive (true);
			// Delay per point is 9.3 + 9.3 * P + A from the logic's hon energy cooldown percent
			// and amount; with both 0 it is 9.3 seconds.
			float offset = 9.3f;
			offset += offset * m_logic.m_honEnergyCooltimeP + m_logic.m_honEnergyCooltimeA;
			m_tweenHonCost = DOVirtual.DelayedCall(offset, () =>
            {
				Invoke("on_increase_hon_cost", 0f);
			}).SetId(m_tagMenu);
		}
		else
		{
			m_spineHonCost.gameObject.SetActive (false);
			m_tweenHonCost = null;
		}
	}
        
    /// <summary>
    /// First half of a regen tick: moves the animation to the next empty cell and plays "enter",
    /// then adds the point 0.7 seconds later.
    /// </summary>
    void on_increase_hon_cost()
	{
		m_tweenHonCost = null;
		// Cells are 39 units apart starting at -175, so with 3 points the next cell is -175 + 4 *
		// 39 = -19.
		m_spineHonCost.transform.localPosition = new Vector3 (-175 + ((m_honCost + 1) * 39), 0f);
		m_spineHonCost.AnimationState.SetAnimation (0, "enter", false);
		m_spineHonCost.AnimationState.AddAnimation (0, "idle", true, 0);

		if (m_honCost < 7)
        {
			m_tweenHonCostInc = DOVirtual.DelayedCall(0.7f, () =>
			{
				Invoke("on_increase_hon_cost_inc", 0f);
			}).SetId(m_tagMenu);
		}
		else
		{
			m_tweenHonCost = null;
		}
	}

	/// <summary>
	/// Second half of a tick: adds one point, limited to 7, then update_hon_cost_ui schedules the
	/// next tick if still below 7. At zero cooldown bonuses a point takes about 9.3 + 0.7 = 10
	/// seconds.
	/// </summary>
	void on_increase_hon_cost_inc()
	{
		m_tweenHonCostInc = null;

		m_honCost += 1;
		if (m_honCost > 7)
		{
			m_honCost = 7;
		}
        
		update_hon_cost_ui ();
    }

	/// <summary>
	/// Pushes the pool to every slot and to the slider and label, then restarts the regen timer
	/// from zero while below 7, or hides the regen animation when full.
	/// </summary>
	void update_hon_cost_ui()
	{
		for (int i = 0; i < m_honSlot.Length; i++)
		{
			HonSlot honSlot = m_honSlot[i];
			honSlot.update_cost (m_honCost);
		}

		m_sliderHonCost.value = m_honCost;
		m_txtHonCost.text = m_honCost.ToString ();

		if (m_honCost < 7)
		{
			float offset = 9.3f;
			offset += offset * m_logic.m_honEnergyCooltimeP + m_logic.m_honEnergyCooltimeA;

			m_spineHonCost.gameObject.SetActive (true);

			// A pending tick is replaced, so only one regeneration runs.
			if(m_tweenHonCost != null)
			{
				m_tweenHonCost.Kill (false);
			}
			m_tweenHonCost = DOVirtual.DelayedCall(offset, () =>
            {
				Invoke("on_increase_hon_cost", 0f);
			}).SetId(m_tagMenu);
		}
		else
		{
			m_spineHonCost.gameObject.SetActive (false);
			m_tweenHonCost = null;
		}
	}

	/// <summary>
	/// Returns false and changes nothing when the pool is short; otherwise cancels both regen
	/// steps, takes the cost, and restarts the timer through update_hon_cost_ui, so a spend resets
	/// the progress toward the next point.
	/// </summary>
	bool decrease_hon_cost(int _cost)
	{
		if(m_honCost < _cost)
			return false;

		CancelInvoke ("on_increase_hon_cost");
		CancelInvoke ("on_increase_hon_cost_inc");
		if(m_tweenHonCost != null)
		{
			m_tweenHonCost.Kill (false);
		}
		if(m_tweenHonCostInc != null)
		{
			m_tweenHonCostInc.Kill (false);
		}

		m_honCost -= _cost;
		// The animation moves to the cell for the new count: spending 3 from 7 leaves 4 and places
		// it at -175 + 4 * 39 = -19.
		m_spineHonCost.transform.localPosition = new Vector3 (-175 + (m_honCost * 39), 0f);

		update_hon_cost_ui ();

		return true;
	}

	/// <summary>
	/// Refund path used by on_cancel_summon_hon; it does nothing when the pool is already 7, and
	/// otherwise cancels the pending regen steps like a spend.
	/// </summary>
	void increase_hon_cost(int _cost)
	{
		if(7 <= m_honCost)
			return;

		CancelInvoke ("on_increase_hon_cost");
		CancelInvoke ("on_increase_hon_cost_inc");
		if(m_tweenHonCost != null)
		{
			m_tweenHonCost.Kill (false);
		}
		if(m_tweenHonCostInc != null)
		{
			m_tweenHonCostInc.Kill (false);
		}

		m_honCost += _cost;
		// A refund never lifts the pool above 7 either.
		if (m_honCost > 7)
		{
			m_honCost = 7;
		}
		m_spineHonCost.transform.localPosition = new Vector3 (-175 + (m_honCost * 39), 0f);

		update_hon_cost_ui ();
	}

    // UI 위가 아닌 곳의 터치만 게임 로직에 전달한다.
    void handle_touch(_TouchEvent touchEvent)
    {
        // Builds a UI pointer at the touch position to test whether any UI lies under it.
        PointerEventData pointer = new PointerEventData(null);
        pointer.position = new Vector2(touchEvent.pos.x, touchEvent.pos.y);

        GraphicRaycaster raycaster = m_canvas.GetComponent<GraphicRaycaster>();
        List<RaycastResult> results = new List<RaycastResult>();
        raycaster.Raycast(pointer, results);
        // Any hit on the main canvas keeps the touch away from the game.
        if (results.Count > 0)
            return;

        // The popup canvas is tested only while its raycaster is enabled.
        GraphicRaycaster raycasterPopup = m_canvasPopup.GetComponent<GraphicRaycaster>();
        if (raycasterPopup.enabled)
        {
            List<RaycastResult> resultsPopup = new List<RaycastResult>();
            raycasterPopup.Raycast(pointer, resultsPopup);
            if (resultsPopup.Count > 0)
                return;
        }

        if (m_collider != null && !m_collider.IsRaycastLocationValid(pointer.position, Camera.main))
            return;

        // The screen point is turned into a world point on the z = 0 plane before it reaches the
        // logic.
        touchEvent.pos = Camera.main.ScreenToWorldPoint(new Vector3(pointer.position.x, pointer.position.y, 0f));
        touchEvent.pos.z = 0f;

        // Only touch begin and end reach the logic; moves and other phases are dropped.
        switch (touchEvent.touchPhase)
        {
            case TouchPhase.Began:
                m_logic.onTouchBegan(new Vector2(touchEvent.pos.x, touchEvent.pos.y));
                break;
            case TouchPhase.Moved:
                break;
            case TouchPhase.Ended:
                m_logic.onTouchEnded(new Vector2(touchEvent.pos.x, touchEvent.pos.y));
                break;
            default:
                break;
        }
    }

    // 아이템북 목록 갱신.
    public void refresh_item_ui()
    {
        // The list is rebuilt only while visible; when the item count is unchanged the scroll
        // position is put back, so refreshing does not jump the view.
        Vector3 contentPos = m_inventory.m_scrollContent.position;
        int prevCount = m_inventory.m_noOfItems;
        m_inventory.m_noOfItems = s_itemList.Length;
        if (m_inventory.gameObject.activeSelf)
        {
            m_inventory.initialize_list(false);
        }
        if (prevCount == m_inventory.m_noOfItems)
        {
            m_inventory.m_scrollContent.position = contentPos;
        }

        // Example: a selected item with the logic's item not yet working gives SELECTED; once the
        // logic reports it working, RUNNING.
        STATE state = STATE.IDLE;
        if (m_idxCurSelectedItem >= 0)
        {
            if (m_logic.m_isItemWorking)
            {
                state = STATE.RUNNING;
            }
            else
            {
                state = STATE.SELECTED;
            }
        }

        Transform viewRoot = m_inventory.m_scrollContent.transform;
        for (int i = 0; i < viewRoot.childCount; i++)
        {
            ScrollViewItem item = viewRoot.GetChild(i).GetComponent<ScrollViewItem>();
            if (null == item)
                continue;

            // Each child's index is set from its order, which ties it to the same position in
            // s_itemList.
            item.m_index = i;
            bool isSelected = i == m_idxCurSelectedItem;

            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id((int)s_itemList[i], "InGame");
            // Items whose lookup gives an id of 0 or less are left as they are.
            if (itemInfo.id <= 0)
                continue;

            ItemUserData userData = DataManager.instance().m_userData.get_item_user_data((int)s_itemList[i], "InGame", true);

            Button btnItem = item.transform.Find("btnItem").GetComponent<Button>();
            Image imgIcon = btnItem.transform.Find("imgIcon").GetComponent<Image>();
            if (null != imgIcon)
            {
                imgIcon.sprite = BundleManager.instance().load_resource<Sprite>("image", itemInfo.strPicFile, "/03_Item/");
                // The X marker and "hit" animation mark only the selected item while it waits for
                // a touch; while an item is RUNNING every item is greyed and disabled.
                imgIcon.transform.Find("imgX").gameObject.SetActive(isSelected && state == STATE.SELECTED);

                if (isSelected && state == STATE.SELECTED)
                {
                    SkeletonGraphic spineItem = item.transform.Find("btnItem/spineItemBook").GetComponent<SkeletonGraphic>();
                    spineItem.AnimationState.SetAnimation(0, "hit", false);
                    spineItem.AnimationState.AddAnimation(0, "idle1", true, 0);
                }

                if (state == STATE.RUNNING)
                {
                    btnItem.interactable = false;
                    imgIcon.color = Color.gray;
                }
                else
                {
                    btnItem.interactable = true;
                    imgIcon.color = Color.white;
                }
            }

            GameObject btnBuy = btnItem.transform.Find("Button_Buy").gameObject;
            // An owned item shows its count; an unowned item shows the buy button and its price.
            // Item id 7 never shows the buy button and shows its count even at zero.
            if (userData.cnt > 0 || itemInfo.id == 7)
            {
                btnBuy.SetActive(false);
                imgIcon.transform.Find("imgNumBG/RawImage").GetComponent<RawImage>().gameObject.SetActive(false);
            }
            else
            {
                btnBuy.SetActive(true);
                imgIcon.transform.Find("imgNumBG/RawImage").GetComponent<RawImage>().gameObject.SetActive(true);
            }

            Text txtVal = imgIcon.transform.Find("imgNumBG/txtVal").GetComponent<Text>();
            if (null != txtVal)
            {
                if (userData.cnt > 0 || itemInfo.id == 7)
                {
                    txtVal.text = string.Format("{0}", userData.cnt);
                }
                else
                {
                    txtVal.text = itemInfo.nSale.ToString();
                }
            }
        }
    }

    // 선택된 아이템 해제.
    public bool release_seleted_item()
    {
        if (m_idxCurSelectedItem < 0)
            return false;

        cancel_item_action();
        return true;
    }

    // 아이템 사용 버튼.
    public void on_btn_use_item(ScrollViewItem _item)
    {
        if (!_item)
            return;

        SoundPool.instance().play_sound("ui_memu_click2", null);

        // A visible X marks this item as the selected one, so the press cancels it; any other
        // press clears every selection and starts this item.
        if (_item.transform.Find("btnItem/imgIcon/imgX").gameObject.activeSelf)
        {
            cancel_item_action();
        }
        else
        {
            clear_selected();
            execute_item_action(_item);
        }
    }

    void finish_use_item()
    {
        m_idxCurSelectedItem = -1;
        refresh_item_ui();
    }

    /// <summary>
    /// Clears the selected item, resets the touch mode to none, and redraws the list.
    /// </summary>
    void cancel_item_action()
    {
        m_idxCurSelectedItem = -1;
        m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_NONE);
        refresh_item_ui();
    }

    /// <summary>
    /// Starts using an owned item: records it as selected, switches the logic to the touch mode for
    /// its id, and shows a green start message; ids 4 to 7 also name a launcher for
    /// co_show_item_launcher.
    /// </summary>
    void execute_item_action(ScrollViewItem item)
    {
        if (null == item)
            return;

        ItemUserData userData = DataManager.instance().m_userData.get_item_user_data((int)s_itemList[item.m_index], "InGame", false);
        // Only items with a positive count can be used; otherwise nothing is selected.
        if (userData == null || userData.cnt <= 0)
            return;

        m_idxCurSelectedItem = item.m_index;

        _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(userData.id, "InGame");
        if (itemInfo.id <= 0)
            return;

        string launcher = string.Empty;
        switch (itemInfo.id)
        {
            case 1:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_ADD_GOLD);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_add_gold_start"), new Color(0.1765f, 1f, 0f));
                break;
            case 2:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_ADD_LIFE);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_add_life_start"), new Color(0.1765f, 1f, 0f));
                break;
            case 3:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_FREEZE);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_freeze_start"), new Color(0.1765f, 1f, 0f));
                break;
            case 4:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_BIG_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_big_bomb_start"), new Color(0.1765f, 1f, 0f));
                launcher = "big_bomb_launcher";
                break;
            case 5:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SUPER_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_super_bomb_start"), new Color(0.1765f, 1f, 0f));
                launcher = "super_bomb_launcher";
                break;
            case 6:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_MEGA_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_mega_bomb_start"), new Color(0.1765f, 1f, 0f));
                launcher = "mega_bomb_launcher";
                break;
            case 7:
                m_logic.set_touch_mode(KgGameLogic.E_WAIT_TOUCH.EWAIT_SMALL_BOMB);
                TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ui_item_big_bomb_start"), new Color(0.1765f, 1f, 0f));
                launcher = "small_bomb_launcher";
                break;
        }

        if (!launcher.Equals(string.Empty))
        {
            StartCoroutine(co_show_item_launcher(launcher));
        }

        refresh_item_ui();
    }

    IEnumerator co_show_item_launcher(string strPicName)
    {
        yield break;
    }

    // 아이템으로 생명 추가.
    public IEnumerator co_add_life_with_item(int nAddCount)
    {
        RawImage imgHeart = GameObject.Find("Canvas/Menu_Root/dlgTop/Life_Star/Raw_Icon").GetComponent<RawImage>();
        if (null == imgHeart)
            yield break;

        // Grows the heart by 0.3 over 0.2 seconds for 10 yoyo loops, which is five grow-and-shrink
        // cycles lasting 2 seconds.
        imgHeart.transform.DOScale(0.3f, 0.2f).SetRelative(true).SetLoops(10, LoopType.Yoyo);

        int nCnt = 0;
        Text txtValue = GameObject.Find("Canvas/Menu_Root/dlgTop/Life_Star/Text_Value").GetComponent<Text>();
        // With nAddCount 3 and 10 lives the label shows 11, 12 and 13 over 0.3 seconds, and only
        // then is the stored life raised to 13.
        while (true)
        {
            nCnt++;
            yield return new WaitForSeconds(0.1f);

            txtValue.text = string.Format("{0}", m_logic.m_curGameLife + nCnt);
            if (nCnt >= nAddCount)
                break;
        }

        m_logic.m_curGameLife = m_logic.m_curGameLife + nAddCount;
        yield return new WaitForSeconds(2f);
    }
    
	/// <summary>
	/// Updates the life label and, while lives are above zero, the wave text, the current popup and
	/// the free chest labels.
	/// </summary>
	void refresh_ui()
	{
		if(null != m_stageLife)
		{
			m_stageLife.text = string.Format("{0}", m_logic.m_curGameLife);
		}

        if (m_logic.m_curGameLife <= 0) return;

		if (Globals.instance().m_mode == string.Empty)
		{
			// In the default mode the wave is capped at the total, so wave 12 of 10 shows "10/10";
			// the difficulty text key is "ui_mode" followed by the difficulty index plus one.
			int idCurWave = Mathf.Min(m_logic.m_idCurWave, m_logic.m_waveCount);
			if(null != m_waveCount)
			{
				m_waveCount.text = string.Format ("{0}/{1}", idCurWave, m_logic.m_waveCount);
			}
			if(null != m_stageDifficulty)
			{
				m_stageDifficulty.text = string.Format ("( {0} )", LocalTextLoader.instance().get_string("ui_mode" + ((int)Globals.instance().m_eDifficulty + 1)));
			}
		}
		else
		{
			if (null != m_waveCount)
			{
				// Other modes show only the raw wave number.
				m_waveCount.text = string.Format("{0}", m_logic.m_idCurWave);
			}
		}

        // 계속해서 갱신해야 할 팝업이 있다면 갱신한다.
        if (m_curPopup)
        {
            m_curPopup.SendMessage("refresh_ui", SendMessageOptions.DontRequireReceiver);
        }

        // free chest.
        m_txtFreeChestRate.text   = "x" + Globals.instance().m_freeChestRate.ToString();
        m_txtFreeChestReward.text = "x " + Globals.instance().m_freeChestAmount.ToString();

    }

    // 팝업 열기 (enableMove: 팝업 이동(drag) 가능한지)
    public Transform show_popup(string popupName, bool single, bool enableMove = false, bool popupX = true, CallbackNext _callback = null)
	{
		Transform popup = m_canvasPopup.transform.Find (popupName);
		if(null == popup)
		{
			return null;
		}

		// A current popup that is no longer active is forgotten, so it no longer blocks or matches
		// the new one.
		if(m_curPopup && !m_curPopup.isActiveAndEnabled)
		{
			m_curPopup = null;
		}

		// Asking for the popup that is already current returns it without animating it again.
		if(m_curPopup == popup.GetComponent<PopupBase>())
		{
			return popup;
		}

		if(m_curPopup && single == true)
		{
			PopupManager.instance().on_close_all_popup();
		}
        
        // Skill UI touch stays off while a popup is open; hide_popup turns it back on.
        m_logic.enable_ui_touch_for_skill(false);

        if (_callback != null)
        {
            // The callback gets the popup before it is registered and animated.
            _callback(popup);
        }

        m_curPopup = popup.GetComponent<PopupBase>();
        PopupManager.instance ().on_add_popup (popup.gameObject);

        // The popup grows from 0.1 to full size over 0.25 seconds with an overshoot ease.
        popup.localScale = new Vector3(0.1f, 0.1f);
        popup.DOScale(1f, 0.25f).SetEase(Ease.OutBack);


        if (popupX)
        {
            m_btnPopupX.gameObject.SetActive(true);
        }


        // The PinchMove on the close button drags the popup when enableMove is set; otherwise it
        // is disabled and its target cleared.
        PinchMove pinchMove = m_btnPopupX.transform.GetComponent<PinchMove>();
        if (enableMove)
        {
            pinchMove.enabled = true;
            pinchMove.m_popup = popup;
        }
        else
        {
            pinchMove.enabled = false;
            pinchMove.m_popup = null;
        }

        return popup;
    }

    /// <summary>
    /// Forgets the current popup, hides the close button, and turns skill UI touch back on. On
    /// Escape it also hides the tower range and cancels the touch mode, except in hero 2 active
    /// mode.
    /// </summary>
    public void hide_popup(bool _esc = false)
    {
        m_curPopup = null;

        if (_esc)
        {
            if (m_logic.m_curTower != null)
            {
                m_logic.m_curTower.transform.Find("imgArea").gameObject.SetActive(false);
            }
            m_logic.m_curTower = null;

            if (m_logic.get_touch_mode() != KgGameLogic.E_WAIT_TOUCH.EWAIT_HERO2_ACTIVE)
            {
                m_logic.on_touch_cancel();
            }
        }

        // close.
        m_btnPopupX.gameObject.SetActive(false);

        m_logic.enable_ui_touch_for_skill(true);
    }

    // free chest.
    public void on_btn_free_chest()
    {
        // A cover blocks input while the chest is claimed; both paths remove it when done.
        m_cover.SetActive(true);
        
        // "FreeChest" is read as a string, and a missing key counts as "0".
        string check = "0";
        if (DataManager.instance().m_userData.m_seure.ContainsKey("FreeChest"))
        {
            check = (string)DataManager.instance().m_userData.m_seure["FreeChest"];
        }
        int freePoss = System.Int32.Parse(check);

        // A flag of 0 means the reward needs a video ad first; any other value pays at once.
        if (freePoss == 0)
        {
            StartCoroutine(co_show_reward_video_free_chest());
        }
        else
        {
            // Reward is amount times rate, so an amount of 10 with a rate of 2 adds 20 gems.
            Globals.instance().curGems += (int)Globals.instance().m_freeChestAmount * (int)Globals.instance().m_freeChestRate;
            m_curGems.text    = Globals.instance().curGems.ToString("n0");
            m_curGemsAds.text = Globals.instance().curGems.ToString("n0");

            // Item id 1 of the "Cash" list gives the icon and name shown in the reward popup.
            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(1, "Cash");
            string tittle = LocalTextLoader.instance().get_string("ui_reward");

            string strDesc = string.Empty;
            string itemname = LocalTextLoader.instance().get_item_name(itemInfo.id.ToString(), itemInfo.type);
            strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), itemname, (int)Globals.instance().m_freeChestAmount * (int)Globals.instance().m_freeChestRate);

            strDesc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), strDesc);
            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(tittle, strDesc, itemInfo.strPicFile);

            // The flag goes back to "0" and is saved, so the next claim needs a video again.
            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3();
            m_cover.SetActive(false);
        }
    }

    /// <summary>
    /// Loads and shows a reward video, then pays the chest only if the ad reports a reward; the
    /// flag is reset to "0" either way.
    /// </summary>
    IEnumerator co_show_reward_video_free_chest()
    {
        if (!GoogleAdMob.instance().HasRequestRewardVideo)
        {
            GoogleAdMob.instance().RequestRewardBasedVideo();
        }

        if (!GoogleAdMob.instance().IsLoadedRewardVideo)
        {
            // Waits up to 10 seconds of frame time for the video to load, and gives up early if
            // the ad reports an error.
            float duration = 10f;
            while (!GoogleAdMob.instance().IsLoadedRewardVideo)
            {
                yield return null;

                duration -= Time.deltaTime;
                if (GoogleAdMob.instance().HasErrorRewardVideo || duration <= 0f)
                {
                    // On failure the cover is removed, a message is shown, and the shop's open
                    // flag is cleared.
                    m_cover.SetActive(false);
                    TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ads_failed"));
                    PopupShop.m_isOpenFreeChest = false;
                    yield break;
                }
            }
        }

        GoogleAdMob.instance().ShowRewardBasedVideo();
        // Waits while the video is on screen before removing the cover and checking the reward.
        while (GoogleAdMob.instance().showRewardVideo)
        {
            yield return null;
        }
        m_cover.SetActive(false);

        if (GoogleAdMob.instance().enableReward)
        {
            Globals.instance().curGems += (int)Globals.instance().m_freeChestAmount * (int)Globals.instance().m_freeChestRate;
            m_curGems.text    = Globals.instance().curGems.ToString("n0");
            m_curGemsAds.text = Globals.instance().curGems.ToString("n0");

            _ItemInfo itemInfo = ItemInfoLoader.instance().find_item_by_id(1, "Cash");
            string tittle = LocalTextLoader.instance().get_string("ui_reward");

            string strDesc = string.Empty;
            string itemname = LocalTextLoader.instance().get_item_name(itemInfo.id.ToString(), itemInfo.type);
            strDesc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), itemname, (int)Globals.instance().m_freeChestAmount * (int)Globals.instance().m_freeChestRate);

            strDesc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), strDesc);
            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(tittle, strDesc, itemInfo.strPicFile);

            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3();
        }
        else
        {
            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3();
        }

        // The shop's free chest flag is cleared on every path that reaches here.
        PopupShop.m_isOpenFreeChest = false;
        yield return null;
    }
}

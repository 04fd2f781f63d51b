/*
 * Runs the lobby scene. Awake registers the static instance and fits the screen and canvases to a
 * 720-high layout. The Start coroutine binds the currency labels into Globals and sets up in-app
 * purchases. It then shows the startup popups one after another, grants units on the first lobby
 * visit, and opens any menu that Globals asks for. update_ui refreshes the infinity button, the
 * trophy chest and the free chest, then starts co_update_ui, which fetches a network time (falling
 * back to the device clock) to drive the first-seven-days and daily rewards. Update handles
 * touches, the back key, the free-chest countdown and interstitial ad requests.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using GoogleMobileAds.Api;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;
using TMPro;
using DG.Tweening;
using Spine.Unity;

/// <summary>
/// The single lobby controller, reached through instance(); most of its state lives in Globals and
/// DataManager, and it reads and writes there rather than keeping its own copies.
/// </summary>
public class SceneLobby : MonoBehaviour {
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so instance() returns null before the lobby wakes and
    /// after it is destroyed.
    /// </summary>
    private static SceneLobby s_instance = null;

	public static SceneLobby instance() {
		return s_instance;
	}

    //-------------------------------------
    //ui
    public TextMeshProUGUI m_txtCurGem;
    public TextMeshProUGUI m_txtCurGold;
    public TextMeshProUGUI m_txtCurStar;

    /// <summary>
    /// Shows the trophy count as "count/5"; update_trophy writes it and Globals receives the
    /// reference in Start.
    /// </summary>
    public Text     m_txtCurTrophy;
    /// <summary>
    /// Interactable only while Globals.curTrophy is at least 5; see update_trophy.
    /// </summary>
    public Button   m_btnTrophy;
    /// <summary>
    /// Loops the "idle" animation when the trophy chest can be opened, and is reset to its setup
    /// pose otherwise.
    /// </summary>
    public SkeletonGraphic m_spineTrophy;

    public RectTransform m_canvasMap;
    public MenuMission m_menuMission;

    public PopupManager             m_popupManager;
    public PopupMapSelect           m_popupMapSelect;
    public PopupInfinity            m_popupInfinity;
    public PopupStarRating          m_popupStarRating;
    public PopupQuit                m_popupQuit;

    public Canvas[] m_canvasAreaRoots;

    /// <summary>
    /// These menus carry Toggle components; Start switches one on when Globals.m_showMenu asks for
    /// it.
    /// </summary>
    public Transform m_menuOption;
    public Transform m_menuUpgrade;
    public Transform m_menuHeroRoom;
    public Transform m_menuBook;
    public Transform m_menuQuest;
    public Transform m_menuShop;
    public Transform m_menuFreeChest;

    /// <summary>
    /// Grayed out, with its tooltip button shown, until stage 10 has at least one star; update_ui
    /// sets both looks.
    /// </summary>
    public Button   m_btnInfinity;
    public Button   m_btnInfinityTooltip;
    public GameObject m_infinityEffect;

    /// <summary>
    /// The free-chest button and the objects below it are switched so that either the countdown
    /// root or the reward root is visible. update_ui, Update and on_btn_free_chest all change them.
    /// </summary>
    public Button   m_btnFreeChest;
    public GameObject m_freeChestTimeRoot;
    public TextMeshProUGUI m_txtFreeChestTime;
    public GameObject m_freeChestReward;
    public Text       m_txtFreeChestReward;
    public GameObject m_freeChestRate;
    public Text       m_txtFreeChestRate;

    /// <summary>
    /// Turned on when the free chest is pressed, and off once the gems are granted, the ad finishes
    /// or the ad fails to load.
    /// </summary>
    public GameObject       m_cover;

    /// <summary>
    /// Active unless the "new_chapter" player pref equals PopupInfinity.NEW_CHAPTER; set in Start.
    /// </summary>
    public GameObject m_newChapterMark = null;
    public GameObject m_newShopMark = null;

    /// <summary>
    /// Created from the "common" bundle the first time update_ui finds a countdown running, and
    /// re-initialised from Globals.m_timeFreeChest on each update_ui and on resume.
    /// </summary>
    [HideInInspector]
    public EventPeriodTime  m_freeChestTime;
    [HideInInspector]
    public EventPeriodTime m_freeBombTime;

    //-------------------------------------
    [HideInInspector]
    public ObscuredInt      m_silverChestCount;

    /// <summary>
    /// 0 when the width-normalised height is below 720 and the canvases use Expand, 1 when they use
    /// MatchWidthOrHeight; set in Awake.
    /// </summary>
    [HideInInspector]
    public int m_screenMode;

    //-------------------------------------
    [HideInInspector]
    public List<_MapSelectInfo> m_mapInfos = new List<_MapSelectInfo>() {
        new _MapSelectInfo(){ id = 1, areaID = 0, x = -360, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 2, areaID = 0, x = -270, y = 74 },
        new _MapSelectInfo(){ id = 3, areaID = 0, x = -180, y = -74 },
        new _MapSelectInfo(){ id = 4, areaID = 0, x = 180, y = -74 },
        new _MapSelectInfo(){ id = 5, areaID = 0, x = 270, y = 74 },

        new _MapSelectInfo(){ id = 6, areaID = 0, x = -90, y = 74, cz = -1000 },
        new _MapSelectInfo(){ id = 7, areaID = 0, x = -270, y = 74 },
        new _MapSelectInfo(){ id = 8, areaID = 0, x = -180, y = -74 },
        new _MapSelectInfo(){ id = 9, areaID = 0, x = 270, y = 74 },
        new _MapSelectInfo(){ id = 10, areaID = 0, x = 180, y = -74 },

        new _MapSelectInfo(){ id = 11, areaID = 2, x = -180, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 12, areaID = 2, x = 0, y = -74, },
        new _MapSelectInfo(){ id = 13, areaID = 2, x = 180, y = 74 },
        new _MapSelectInfo(){ id = 14, areaID = 2, x = -90, y = 74 },
        new _MapSelectInfo(){ id = 15, areaID = 2, x = 0, y = 222 },

        new _MapSelectInfo(){ id = 16, areaID = 2, x = -90, y = 74, cz = -1000 },
        new _MapSelectInfo(){ id = 17, areaID = 2, x = -180, y = -74 },
        new _MapSelectInfo(){ id = 18, areaID = 2, x = 0, y = -74 },
        new _MapSelectInfo(){ id = 19, areaID = 2, x = 90, y = 74 },
        new _MapSelectInfo(){ id = 20, areaID = 2, x = 180, y = -74 },

        new _MapSelectInfo(){ id = 21, areaID = 4, x = -180, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 22, areaID = 4, x = -90, y = 74 },
        new _MapSelectInfo(){ id = 23, areaID = 4, x = 0, y = -74 },
        new _MapSelectInfo(){ id = 24, areaID = 4, x = 180, y = -74 },
        new _MapSelectInfo(){ id = 25, areaID = 4, x = 270, y = 74 },

        new _MapSelectInfo(){ id = 26, areaID = 4, x = 90, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 27, areaID = 4, x = -90, y = -74 },
        new _MapSelectInfo(){ id = 28, areaID = 4, x = -180, y = 74 },
        new _MapSelectInfo(){ id = 29, areaID = 4, x = 0, y = 74 },
        new _MapSelectInfo(){ id = 30, areaID = 4, x = 180, y = 74 },

        new _MapSelectInfo(){ id = 31, areaID = 1, x = -180, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 32, areaID = 1, x = 90, y = -74 },
        new _MapSelectInfo(){ id = 33, areaID = 1, x = 180, y = 74 },
        new _MapSelectInfo(){ id = 34, areaID = 1, x = -90, y = 74 },
        new _MapSelectInfo(){ id = 35, areaID = 1, x = 0, y = 222 },

        new _MapSelectInfo(){ id = 36, areaID = 1, x = 90, y = 74, cz = -1000 },
        new _MapSelectInfo(){ id = 37, areaID = 1, x = -90, y = 222 },
        new _MapSelectInfo(){ id = 38, areaID = 1, x = -90, y = -74 },
        new _MapSelectInfo(){ id = 39, areaID = 1, x = -180, y = 74 },
        new _MapSelectInfo(){ id = 40, areaID = 1, x = 180, y = -74 },

        new _MapSelectInfo(){ id = 41, areaID = 3, x = -180, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 42, areaID = 3, x = 0, y = -74 },
        new _MapSelectInfo(){ id = 43, areaID = 3, x = 180, y = -74 },
        new _MapSelectInfo(){ id = 44, areaID = 3, x = -90, y = 74 },
        new _MapSelectInfo(){ id = 45, areaID = 3, x = 90, y = 74 },

        new _MapSelectInfo(){ id = 46, areaID = 3, x = -90, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 47, areaID = 3, x = -180, y = 74 },
        new _MapSelectInfo(){ id = 48, areaID = 3, x = -270, y = -74 },
        new _MapSelectInfo(){ id = 49, areaID = 3, x = 90, y = -74 },
        new _MapSelectInfo(){ id = 50, areaID = 3, x = 180, y = 74 },

        new _MapSelectInfo(){ id = 51, areaID = 0, x = -270, y = 74, cz = -1000 },
        new _MapSelectInfo(){ id = 52, areaID = 0, x = -180, y = -74 },
        new _MapSelectInfo(){ id = 53, areaID = 0, x = 0, y = 74, },
        new _MapSelectInfo(){ id = 54, areaID = 0, x = 180, y = -74 },
        new _MapSelectInfo(){ id = 55, areaID = 0, x = 270, y = 74 },

        new _MapSelectInfo(){ id = 56, areaID = 2, x = -180, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 57, areaID = 2, x = 90, y = -74 },
        new _MapSelectInfo(){ id = 58, areaID = 2, x = -90, y = 74 },
        new _MapSelectInfo(){ id = 59, areaID = 2, x = 180, y = 74 },
        new _MapSelectInfo(){ id = 60, areaID = 2, x = 0, y = 222 },

        new _MapSelectInfo(){ id = 61, areaID = 4, x = -180, y = -74, cz = -1000 },
        new _MapSelectInfo(){ id = 62, areaID = 4, x = -90, y = 74 },
        new _MapSelectInfo(){ id = 63, areaID = 4, x = 0, y = -74 },
        new _MapSelectInfo(){ id = 64, areaID = 4, x = 180, y = -74 },
        new _MapSelectInfo(){ id = 65, areaID = 4, x = 270, y = 74 },

        new _MapSelectInfo(){ id = 66, areaID = 1, x = 90, y = 74, cz = -1000 },
        new _MapSelectInfo(){ id = 67, areaID = 1, x = -90, y = 222 },
        new _MapSelectInfo(){ id = 68, areaID = 1, x = -180, y = 74 },
        new _MapSelectInfo(){ id = 69, areaID = 1, x = -90, y = -74 },
        new _MapSelectInfo(){ id = 70, areaID = 1, x = 180, y = -74 },
    };


    //-------------------------------------
    [HideInInspector]
    public int m_screenNH = 720;
    /// <summary>
    /// Runs before Start, so the instance, frame rate, canvas scaling and resolution are in place
    /// before any other lobby code reads them.
    /// </summary>
    void Awake() {
		s_instance = this;

        // Uses the frame rate held by Globals, so Globals must be creatable this early.
        Application.targetFrameRate = Globals.instance().APP_FPS;

        //스크린 꺼짐 방지.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Height the screen would have if its width were scaled to 1280, using integer maths. For
        // example, 1920x1080 gives 1080*1280/1920 = 720, and 2340x1080 gives 590.
        int screenNewHeight = Screen.height * 1280 / Screen.width;

        // Kept as m_screenNH so other code can read the normalised height after Awake.
        m_screenNH = screenNewHeight;
        
        // Wider-than-reference screens (normalised height under 720) use Expand, so the whole
        // reference area stays visible. Others match width or height.
        if (screenNewHeight < 720) {
            // GameObject.Find only sees active objects, so "Canvas", "CanvasPopup" and
            // "CanvasTutorial" must exist and be active when the lobby wakes, or GetComponent is
            // called on null.
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            
            m_screenMode = 0;
        }
        else {
            // Same three canvases as above, switched to MatchWidthOrHeight for screens whose
            // normalised height is 720 or more.
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;

            m_screenMode = 1;
        }

        //resolution update
        int screenNew = 720 * Screen.width / Screen.height;

        // Renders fullscreen at 720 pixels high, with the width set to keep the aspect ratio. For
        // example, a 2340x1080 screen gives 720*2340/1080 = 1560.
        Screen.SetResolution(screenNew, 720, true);
        // The map canvas gets the same 720-high size, so map coordinates line up with the new
        // resolution.
        m_canvasMap.sizeDelta = new Vector2(screenNew, 720);

        Globals       global = Globals.instance();
        DataManager   data = DataManager.instance();
        FacebookManager facebookManager = FacebookManager.instance();
	}
	
	/// <summary>
	/// Start is a coroutine, so its steps are spread over several frames and waits. Anything that
	/// needs update_ui to have run must come after the first half-second.
	/// </summary>
	IEnumerator Start() {
        GoogleAdMob ad = GoogleAdMob.instance();

        // Sets the drag threshold to at least 0.5 cm in pixels, since dpi / 2.54 is pixels per
        // centimetre. At 320 dpi that is (int)(0.5*320/2.54) = 62. When Screen.dpi reports 0, the
        // Max keeps the existing threshold.
        int touchSize = Mathf.Max(UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold, (int)(0.5f * Screen.dpi / 2.54f));
        UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = touchSize;
        
        // Globals keeps these label references; the first text is written just below with "n0",
        // which adds group separators without decimals (12345 becomes 12,345 in an English
        // culture).
        Globals.instance().m_txtCurGem = m_txtCurGem;
        Globals.instance().m_txtCurGold = m_txtCurGold;
        Globals.instance().m_txtCurStar = m_txtCurStar;

        m_txtCurGem.text = Globals.instance().curGems.ToString("n0");
        m_txtCurGold.text = Globals.instance().curGold.ToString("n0");
        m_txtCurStar.text = Globals.instance().curStar.ToString("n0");

        // Only the reference is handed over here; the trophy text itself is written later by
        // update_trophy through update_ui.
        Globals.instance().m_txtCurTrophy = m_txtCurTrophy;

        // The free-chest UI starts hidden, grayed out and disabled until update_ui decides its
        // real state after the first wait.
        m_freeChestRate.SetActive(false);
        m_freeChestTimeRoot.SetActive(false);
        m_freeChestReward.SetActive(false);
        m_btnFreeChest.interactable = false;
        m_btnFreeChest.GetComponent<Image>().color = Color.gray;

        // Shifted 38 units left with +=, so the offset is applied once relative to the scene's
        // placement each time the lobby starts.
        Transform leftBottom = GameObject.Find("Canvas/LeftBottom").transform;
        leftBottom.localPosition += new Vector3(-38.0f, 0.0f);

        // One frame passes before the purchase setup below.
        yield return null;

        // The purchase manager is created, item purchase info is loaded, and then earlier
        // purchases are restored, in that order.
        IapManager.instance();
        ItemInfoLoader.instance().set_iap_info();
        IapManager.instance().RestorePurchases();

        // The Android menu image is always shown and the iOS one hidden; no platform check is made
        // here.
        leftBottom.Find("Image_MenuAndroid").gameObject.SetActive(true);
        leftBottom.Find("Image_MenuIOS").gameObject.SetActive(false);

        // Each 0.25 s wait separates a stage of setup: update_ui runs only after the first wait,
        // and the pref and popup checks only after the second.
        yield return new WaitForSeconds(0.25f);

        update_ui();

        yield return new WaitForSeconds(0.25f);

        // Missing pref reads as 0.
        int curNewChapter = PlayerPrefs.GetInt("new_chapter", 0);
        // The mark is shown unless the stored value equals PopupInfinity.NEW_CHAPTER (4).
        m_newChapterMark.SetActive(true && curNewChapter != PopupInfinity.NEW_CHAPTER);

        // Globals decides whether to show the new-shop marker.
        Globals.instance().show_new_shop();

        // check_rating may open a popup; the loop waits each frame until PopupManager has no
        // current popup, so the update check below never stacks on top of it.
        m_popupStarRating.check_rating();
        while (PopupManager.instance().curPopup) {
            yield return null;
        }

        // The update check gets the same wait, so the first-lobby grants and menu opening below
        // happen only after both popups are closed.
        PopupUpdateApp.instance().check_update(null);
        while (PopupManager.instance().curPopup) {
            yield return null;
        }

        // Runs only while Globals.m_firstLobby is 0; the flag is set first, so later lobby loads
        // in the same run skip these grants.
        if (Globals.instance().m_firstLobby == 0) {
            Globals.instance().m_firstLobby = 1;

            // Clearing stages 10, 20 and 30 gives mercenaries 2, 3 and 4. Each is added only when
            // that unit is missing or has gLv 0, so an owned, levelled unit is never replaced.
            if (Globals.instance().get_clear_state_star(10) > 0) {
                UnitUserData unit = DataManager.instance().get_unit_user_data(2, "Mercenary");
                if (unit == null || (int)unit.gLv == 0) {
                    DataManager.instance().m_userData.add_unit(new UnitUserData(2, "Mercenary"));
                }
            }

            if (Globals.instance().get_clear_state_star(20) > 0) {
                UnitUserData unit = DataManager.instance().get_unit_user_data(3, "Mercenary");
                if (unit == null || (int)unit.gLv == 0) {
                    DataManager.instance().m_userData.add_unit(new UnitUserData(3, "Mercenary"));
                }
            }

            if (Globals.instance().get_clear_state_star(30) > 0) {
                UnitUserData unit = DataManager.instance().get_unit_user_data(4, "Mercenary");
                if (unit == null || (int)unit.gLv == 0) {
                    DataManager.instance().m_userData.add_unit(new UnitUserData(4, "Mercenary"));
                }
            }

            //hon
            UnitUserData unitHon = DataManager.instance().get_unit_user_data(13, "Hon");
            // While Hon 13 is missing or at gLv 0, one HonPiece 13 is added on each first lobby
            // visit. When base data's firstHon is 0, hon slot 0 is also set to 13.
            if (unitHon == null || (int)unitHon.gLv == 0) {
                DataManager.instance().m_userData.add_item(new ItemUserData(13, "HonPiece", 1));

                if ((int)DataManager.instance().m_baseData.firstHon == 0) {
                    Globals.instance().set_hon_index(0, 13);
                }
            }

            //hero
            UnitUserData unitHero = DataManager.instance().get_unit_user_data(2, "Hero");
            // The hero is added only when it is entirely absent; unlike the other checks, a gLv of
            // 0 does not count as missing.
            if (unitHero == null) {
                DataManager.instance().m_userData.add_unit(new UnitUserData(2, "Hero", 0, 0));
            }

            //first 7 date.
            UnitUserData unitMerc = DataManager.instance().get_unit_user_data(12, "Mercenary");
            // Mercenary 12 is granted only once first7 is 4 or more, and only if it is missing or
            // at gLv 0.
            if (unitMerc == null || (int)unitMerc.gLv == 0) {
                if ((int)DataManager.instance().m_baseData.first7 > 3) {
                    DataManager.instance().m_userData.add_unit(new UnitUserData(12, "Mercenary"));
                }
            }
            
            // A single save_etc call persists every grant made above.
            DataManager.instance().save_etc();
        }

        // Values 1 to 5 switch on the matching menu toggle, and 6 opens the shop. Any other
        // positive value does nothing, but the request is cleared to 0 in every case, so it takes
        // effect once.
        if (Globals.instance().m_showMenu > 0) {
            switch (Globals.instance().m_showMenu) {
			case 1:
                m_menuOption.GetComponent<Toggle>().isOn = true;
				break;
			case 2:
                m_menuUpgrade.GetComponent<Toggle>().isOn = true;
                break;
            case 3:
                m_menuHeroRoom.GetComponent<Toggle>().isOn = true;
                break;
            case 4:
                m_menuBook.GetComponent<Toggle>().isOn = true;
                break;
            case 5:
                m_menuQuest.GetComponent<Toggle>().isOn = true;
                break;
			case 6:
                PopupShop.on_btn_s_go_shop_in_game();
                break;
			}
            Globals.instance().m_showMenu = 0;
        }
    }

    /// <summary>
    /// With _reset, the missions are rebuilt and the view jumps to the chapter of the current
    /// level, using integer division. Level 12 gives 12/5+1 = 3, and levels 0 to 4 give chapter 1.
    /// </summary>
    public void update_ui(bool _reset = false) {
        if (_reset) {
            m_menuMission.init_mission();
            m_menuMission.on_go_chapter((int)Globals.instance().m_level / 5 + 1);
        }

        // Infinity mode unlocks once stage 10 has a star: the button and its title turn bright,
        // the tooltip hides and the effect shows. Otherwise they are grayed and the tooltip is
        // shown.
        if (Globals.instance().get_clear_state_star(10) > 0) {
            m_btnInfinity.GetComponent<Image>().color = Color.white;
            m_btnInfinity.transform.Find("TMP_Title").GetComponent<TextMeshProUGUI>().color = new Color(1.0f, 0.945f, 0.65625f);
            m_btnInfinityTooltip.gameObject.SetActive(false);
            m_infinityEffect.SetActive(true);
        }
        else {
            m_btnInfinity.GetComponent<Image>().color = Color.gray;
            m_btnInfinity.transform.Find("TMP_Title").GetComponent<TextMeshProUGUI>().color = new Color(0.75f, 0.75f, 0.75f);
            m_btnInfinityTooltip.gameObject.SetActive(true);
            m_infinityEffect.SetActive(false);
        }

        refresh_world_map();

        update_trophy();

        // Both labels always show the current rate and amount; the rate badge is visible only when
        // the rate is above 1.
        m_txtFreeChestRate.text = "x" + Globals.instance().m_freeChestRate;
        m_txtFreeChestReward.text = "x " + Globals.instance().m_freeChestAmount;
        if ((int)Globals.instance().m_freeChestRate > 1) {
            m_freeChestRate.SetActive(true);
        }
        else {
            m_freeChestRate.SetActive(false);
        }

        // A positive m_timeFreeChest means a countdown is running: the button is disabled, the
        // timer is shown and the reward is hidden. Update then keeps the button state and gray
        // color in step with the remaining time.
        if ((int)Globals.instance().m_timeFreeChest > 0) {
            m_btnFreeChest.interactable = false;
            m_btnFreeChest.GetComponent<Image>().color = Color.white;
            m_freeChestTimeRoot.SetActive(true);
            m_freeChestReward.SetActive(false);

            // The EventPeriodTime is instantiated only once and then reused; each call
            // re-initialises it with the "FreeBox" key and the current time value.
            if (m_freeChestTime == null) {
                m_freeChestTime = BundleManager.instance().instantiate_resource<EventPeriodTime>("common", "eventTime", "/Prefabs/");
            }

            m_freeChestTime.init((ObscuredFloat)Globals.instance().m_timeFreeChest, "FreeBox", m_txtFreeChestTime);
        }
        else {
            // With no countdown, the chest can be taken straight away.
            m_btnFreeChest.interactable = true;
            m_btnFreeChest.GetComponent<Image>().color = Color.white;
            m_freeChestTimeRoot.SetActive(false);
            m_freeChestReward.SetActive(true);
        }


        // Each update_ui call starts another time fetch and daily-reward check.
        StartCoroutine(co_update_ui());
    }

    /// <summary>
    /// First asks a time server with a 5-second limit. On timeout or error it tries one of two
    /// fallback addresses chosen at random, reading only the HTTP Date header. If that also fails,
    /// it uses the device's UTC clock. The chosen time then drives the first-seven-days and daily
    /// reward checks.
    /// </summary>
    IEnumerator co_update_ui() {
        //업데이트 시간 계산은 서버에 받아오자.
        string url = "http://time.example/gettime.php";
        WWW www = new WWW(url);

        // The limit is counted down by frame deltaTime, so the wait ends after about 5 seconds of
        // frames even if the request never completes.
        float timer = 5.0f;
        bool failed = false;
        while (!www.isDone) {
            if (timer <= 0) {
                failed = true;
                break;
            }
            timer -= Time.deltaTime;

            yield return null;
        }

        string serverTime = string.Empty;

        if (failed || !string.IsNullOrEmpty(www.error)) {
            Debug.Log(www.error);
            www.Dispose();

            // Range(0, 2) with ints excludes 2, so each fallback is picked with even odds.
            int rand = UnityEngine.Random.Range(0, 2);
            if (rand == 0) {
                url = "https://docs.google.com/uc?id=FILE_ID_1";
            }
            else {
                url = "https://docs.google.com/uc?id=FILE_ID_2";
            }
            www = new WWW(url);

            timer = 5.0f;
            failed = false;
            while (!www.isDone) {
                if (timer <= 0) {
                    failed = true;
                    break;
                }
                timer -= Time.deltaTime;

                yield return null;
            }

            if (failed || !string.IsNullOrEmpty(www.error)) {
                failed = true;
                Debug.Log(www.error);
                // If both sources fail, the device UTC time is formatted so that TryParse below
                // can read it back.
                serverTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");

            }
            else {
                // Only the Date response header is used. Anything after "GMT" is cut off, so
                // TryParse gets just the date text.
                serverTime = www.responseHeaders["Date"];
                int remove = serverTime.IndexOf("GMT");

                if (remove >= 0) {
                    serverTime = serverTime.Substring(0, remove + "GMT".Length);
                }
            }
        }
        else {
            // The first server's response body is taken as the time text.
            serverTime = www.text;
        }

        www.Dispose();

        DateTime curTime;
        // Unparsable text from any source falls back to the device's UTC time.
        if (!DateTime.TryParse(serverTime, out curTime))
            curTime = DateTime.UtcNow;

        // Day stamps are stored as yyyyMMdd integers, so a later calendar day always compares
        // larger.
        ObscuredInt curTimeS = int.Parse(curTime.ToString("yyyyMMdd"));

        ObscuredInt first7DaysTimeS = DataManager.instance().m_baseData.first7Time;
        // When the stored first-seven-days stamp is from an earlier day and fewer than 7 days are
        // counted, Globals.on_add_first7 is called once for this check.
        if (first7DaysTimeS < curTimeS && DataManager.instance().m_baseData.first7 < 7) {
            Globals.instance().on_add_first7();
        }

        DateTime nextTime = curTime.AddDays(1);
        ObscuredInt nextTimeS = int.Parse(nextTime.ToString("yyyyMMdd"));

        string dailyTime = string.Empty;
        // The daily start day comes from the secure store. If it is missing or empty, it is taken
        // from base data's dailyTime, or today when that is 0. It is then written back and saved,
        // so later checks use the same start day.
        if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_time")) {
            dailyTime = DataManager.instance().m_userData.m_seure["daily_time"];
        }
        if (dailyTime == string.Empty) {

            if ((int)DataManager.instance().m_baseData.dailyTime == 0) {
                dailyTime = curTime.ToString("yyyyMMdd");
            }
            else {
                dailyTime = DataManager.instance().m_baseData.dailyTime.ToString();
            }

            DataManager.instance().m_userData.m_seure["daily_time"] = dailyTime;
            DataManager.instance().save_etc_data3(true);
        }
        
        // Requires an 8-digit yyyyMMdd string; the result is midnight of that day.
        DateTime dailyStartDay = new DateTime(int.Parse(dailyTime.Substring(0, 4)), int.Parse(dailyTime.Substring(4, 2)), int.Parse(dailyTime.Substring(6)));

        int dailyRewardCount = 0;

        // curTime carries the time of day while dailyStartDay is midnight, so the truncated
        // TotalDays counts whole days since the start day. For example, 2.5 days later gives 2, so
        // daily_reward_0 to daily_reward_2 are checked.
        TimeSpan diffTime = curTime - dailyStartDay;

        // A current time earlier than the start day gives -1, so the loop below runs zero times
        // and no daily reward is offered.
        if (diffTime < new TimeSpan()) {
            dailyRewardCount = -1;
        }
        else {
            dailyRewardCount = (int)diffTime.TotalDays;
        }

        // Scans from day 0 up to the elapsed day count for the first reward not yet claimed (a
        // missing key counts as "0"). It calls on_add_daily for that one only, so at most one
        // daily reward is raised per check.
        for (int i = 0; i <= dailyRewardCount; ++i) {
            string stateReward = "0";
            if (DataManager.instance().m_userData.m_seure.ContainsKey("daily_reward_" + i)) {
                stateReward = DataManager.instance().m_userData.m_seure["daily_reward_" + i];
            }

            if (stateReward == "0") {
                Globals.instance().on_add_daily();
                break;
            }
        }
    }

    // Update is called once per frame
    void Update() {
        //㄂터치 이벤트 ★★★★★★★★★★★★★★★★
        foreach (Touch touch in Input.touches) {
            // Each active touch is handed to handle_touch with its finger id, screen position and
            // phase.
            handle_touch(new _TouchEvent(touch.fingerId, new Vector3(touch.position.x, touch.position.y, 0), touch.phase));
        }

        //back key
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // The back key is handled in order of priority: it closes a showing interstitial, then
            // an open quit popup, then the top popup, and only with none of these open does it
            // show the quit popup.
            if (GoogleAdMob.instance().showInterstitial) {
                GoogleAdMob.instance().DestoryInterstitial();
            }
            else if (m_popupQuit.isActiveAndEnabled) {
                m_popupQuit.on_close_popup();
            }
            else if (m_popupManager.is_show_popup()) {
                m_popupManager.on_close_one_popup();
            }
            else {
                m_popupQuit.on_show_popup();
            }
        }

        // Polls the countdown only when the button and timer exist, the chest is not being opened
        // from the shop, and Globals still holds a positive countdown.
        if (m_btnFreeChest && m_freeChestTime && !PopupShop.m_isOpenFreeChest && (int)Globals.instance().m_timeFreeChest > 0) {
            bool compleate = m_freeChestTime.get_left_time() <= 0;

            // Once the timer reaches 0, the button becomes usable and the reward replaces the
            // countdown display.
            m_btnFreeChest.interactable = compleate;
            m_btnFreeChest.GetComponent<Image>().color = compleate ? Color.white : Color.gray;

            if (compleate) {
                m_freeChestTimeRoot.SetActive(false);
                m_freeChestReward.SetActive(true);
            }
            else {
                m_freeChestTimeRoot.SetActive(true);
                m_freeChestReward.SetActive(false);
            }
        }

        // m_isAdsLoading keeps at most one cb_check_ads call pending. After an ad error the next
        // request waits 30 s, otherwise 3 s.
        if (!m_isAdsLoading && !GoogleAdMob.instance().HasRequestInterstitial) {
            m_isAdsLoading = true;

            if (GoogleAdMob.instance().HasError) {
                Invoke("cb_check_ads", 30.0f);
            }
            else {
                Invoke("cb_check_ads", 3.0f);
            }
        }
    }

    /// <summary>
    /// Requests a rewarded video only while the "RewardBasedVideo" pref is 0 and no request or
    /// showing is in progress; it always clears m_skipRequestRewardVideo.
    /// </summary>
    void cb_request_reward_vedio() {
        if (PlayerPrefs.GetInt("RewardBasedVideo", 0) == 0) {
            if (!GoogleAdMob.instance().HasRequestRewardVideo && !GoogleAdMob.instance().showRewardVideo) {
                GoogleAdMob.instance().RequestRewardBasedVideo();
            }
        }

        m_skipRequestRewardVideo = false;
    }

    /// <summary>
    /// Requests an interstitial unless one is already requested or showing. Clearing m_isAdsLoading
    /// lets Update schedule the next check.
    /// </summary>
    void cb_check_ads() {
        if (!GoogleAdMob.instance().HasRequestInterstitial && !GoogleAdMob.instance().showInterstitial) {
            GoogleAdMob.instance().RequestInterstitial();
        }

        m_isAdsLoading = false;
    }

    /// <summary>
    /// Clears the static instance so instance() does not return a destroyed lobby.
    /// </summary>
    void OnDestroy() {
        s_instance = null;
    }

    void OnApplicationPause(Boolean pause) {
        // On resume, the countdown is rebuilt from Globals.m_timeFreeChest, but only once the
        // timer object exists.
        if (!pause && m_freeChestTime) {
            m_freeChestTime.init((ObscuredFloat)Globals.instance().m_timeFreeChest, "FreeBox", m_txtFreeChestTime);
        }
    }



    //-------------------------------------
    //map related

    public _MapSelectInfo find_stage_by_id(int _id) {
        // Ids run from 1 upward in list order, so id n is at index n-1. Ids above the list count
        // return an entry with id -1, and ids below 1 are outside what the list holds.
        if (_id <= m_mapInfos.Count) {
            return m_mapInfos[_id - 1];
        }

        return new _MapSelectInfo() { id = -1 };
    }

    /// <summary>
    /// Closes the top popup, shows map select for Globals' next map id with the true flag, and
    /// pushes it as the current popup.
    /// </summary>
    public void on_show_map_select_last() {
        PopupManager.instance().on_close_one_popup();
        m_popupMapSelect.on_btn_show(Globals.instance().get_next_map_id(), true);
        PopupManager.instance().on_add_popup(m_popupMapSelect.gameObject);
    }

    /// <summary>
    /// Same as the method above, but for a given map id and without the flag.
    /// </summary>
    public void on_show_map_selected(int _mapId) {
        PopupManager.instance().on_close_one_popup();
        m_popupMapSelect.on_btn_show(_mapId);
        PopupManager.instance().on_add_popup(m_popupMapSelect.gameObject);
    }

    void on_popup_closed_ok() {
        // Quits the application only when the confirmed popup is named "popupAskQuit".
        if (PopupOkCancel.instance().getName() == "popupAskQuit") {
            Application.Quit();
        }
    }

    /// <summary>
    /// Called by Social.localUser.Authenticate; on success it loads one player-centred, public,
    /// all-time score.
    /// </summary>
    void OnAuthenticateHandler(bool result, string errorMessage) {
        if (result) {
            Debug.Log("pgs logined~");

            // The player's score comes loaded from the service; a player with none keeps the local one.
            GooglePlayGames.PlayGamesPlatform.Instance.LoadScores("LEADERBOARD_ID", GooglePlayGames.BasicApi.LeaderboardStart.PlayerCentered, 1,
                GooglePlayGames.BasicApi.LeaderboardCollection.Public, GooglePlayGames.BasicApi.LeaderboardTimeSpan.AllTime, (score) => {
                if (score.PlayerScore != null) {
                    Globals.instance().m_infinityHighScore = (ObscuredLong) score.PlayerScore.value;
                }
            });
        }
        else {
            // On failure only the error is logged, and the high score is left untouched.
            Debug.Log("pgs login failed! : " + errorMessage);
        }
    }

    public void on_btn_gpgs() {
        // An already signed-in user causes no second activation.
        if (Social.Active.localUser.authenticated) {
            return;
        }

        //로그인 되어있지 않은 경우 로그인.
        GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();
        // Google Play Games is set up with saved games and made the active Social platform before
        // Authenticate, so the Social calls below go through it.
        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        GooglePlayGames.PlayGamesPlatform.Activate();

        Social.localUser.Authenticate(OnAuthenticateHandler);
    }

    /// <summary>
    /// Shows the achievements UI of the active Social platform.
    /// </summary>
    public void on_btn_google_achievement() {
        Social.ShowAchievementsUI();
    }

    /// <summary>
    /// Shows the leaderboard UI of the active Social platform.
    /// </summary>
    public void on_btn_google_leaderboard() {
        Social.ShowLeaderboardUI();
    }

    public void on_btn_more_game() {
        // Opens the store's developer page with the system URL handler.
        string uri = "http://play.google.com/store/apps/dev?id=DEVELOPER_ID";
        Application.OpenURL(uri);
    }

    public void on_btn_game_quit() {
        // Same quit popup that the back key opens when nothing else is showing.
        m_popupQuit.on_show_popup();
    }

    public void on_btn_infinity_mode() {
        // Opens the infinity popup in "infinity" mode and pushes it onto the popup stack.
        m_popupInfinity.on_btn_show("infinity");
        PopupManager.instance().on_add_popup(m_popupInfinity.gameObject);
    }

    public void on_btn_trophy_chest() {
        // The chest popup is opened first, because the reward callback below is attached to
        // PopupManager's curPopup.
        m_popupManager.on_show_popup_single("popupOpenChest");

        int chestID = -1;
        // The chest tier rises with the number of chests opened: counts 0 to 2 give chest 4, 3 to
        // 5 give chest 5, and 6 or more give chest 6.
        if ((int)Globals.instance().curTrophyOpenCount < 3) {
            chestID = 4;
        }
        else if ((int)Globals.instance().curTrophyOpenCount < 6) {
            chestID = 5;
        }
        else {
            chestID = 6;
        }

        // After the rewards are added and saved, 5 trophies are spent, the open count goes up by
        // 1, and the trophy display is refreshed.
        m_popupManager.curPopup.GetComponent<PopupOpenChest>().on_start(chestID, delegate (List<ItemUserData> _rewards) {
            DataManager.instance().m_userData.add_item(_rewards);
            DataManager.instance().save_etc();

            Globals.instance().curTrophy -= 5;
            Globals.instance().curTrophyOpenCount += 1;

            update_trophy();
        });
    }

    public void on_btn_free_chest() {
        // The cover goes up before either path; each path takes it down again when it finishes or
        // fails.
        m_cover.SetActive(true);

        // Sets the button and the countdown/reward visibility from Globals.m_timeFreeChest before
        // the grant.
        if ((int)Globals.instance().m_timeFreeChest > 0) {
            m_btnFreeChest.interactable = false;
            m_freeChestTimeRoot.SetActive(true);
            m_freeChestReward.SetActive(false);
        }
        else {
            m_btnFreeChest.interactable = true;
            m_freeChestTimeRoot.SetActive(false);
            m_freeChestReward.SetActive(true);
        }

        string foreReward = "0";
        if (DataManager.instance().m_userData.m_seure.ContainsKey("FreeChest")) {
            foreReward = DataManager.instance().m_userData.m_seure["FreeChest"];
        }

        // The "FreeChest" value must be numeric; missing reads as 0. Zero means the gems are
        // earned through a rewarded ad, and any other value grants them at once.
        int reward = int.Parse(foreReward);
        if (reward == 0) {
            //광고.
            StartCoroutine(co_show_reward_video_free_chest());
        }
        else {
            // Gems granted are amount times rate; an amount of 10 at rate 2 adds 20.
            Globals.instance().curGems += Globals.instance().m_freeChestAmount * Globals.instance().m_freeChestRate;

            _ItemInfo iteminfo = ItemInfoLoader.instance().find_item_by_id(1, "Cash");
            string rewardInfo = LocalTextLoader.instance().get_string("ui_reward");
            string strInfo = string.Empty;
            string itemName = LocalTextLoader.instance().get_item_name(iteminfo.id.ToString(), iteminfo.type);
            strInfo += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), itemName, ((int)Globals.instance().m_freeChestAmount * (int)Globals.instance().m_freeChestRate));
            // The reward line is built from the localised "ui_reward_desc" text and then wrapped
            // in "ui_first7day_received" text before it is shown.
            strInfo = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), strInfo);

            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(rewardInfo, strInfo, iteminfo.strPicFile, null, false);

            // After the direct grant, the flag is reset to "0" and saved, so the next press goes
            // back to the ad path.
            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3(true);
            m_cover.SetActive(false);
        }
    }

    /// <summary>
    /// Requests a rewarded video if none is requested, then waits up to 10 s of frames for it to
    /// load. On an error or timeout it drops the cover, shows "ads_failed", clears the shop's open
    /// flag and stops.
    /// </summary>
    IEnumerator co_show_reward_video_free_chest() {
        if (!GoogleAdMob.instance().HasRequestRewardVideo) {
            GoogleAdMob.instance().RequestRewardBasedVideo();
        }

        if (!GoogleAdMob.instance().IsLoadedRewardVideo) {
            float delay = 10.0f;
            while (!GoogleAdMob.instance().IsLoadedRewardVideo) {
                yield return null;

                delay -= Time.deltaTime;

                if (GoogleAdMob.instance().HasErrorRewardVideo || delay <= 0.0f) {
                    m_cover.SetActive(false);
                    TickerMessage.instance().add_text(LocalTextLoader.instance().get_string("ads_failed"));
                    PopupShop.m_isOpenFreeChest = false;
                    yield break;
                }
            }
        }

        // After the video is shown, the coroutine waits each frame until it has closed before
        // reading the reward result.
        GoogleAdMob.instance().ShowRewardBasedVideo();

        while (GoogleAdMob.instance().showRewardVideo) {
            yield return null;
        }

        m_cover.SetActive(false);

        // Gems are granted only if enableReward is set after the video. In both cases "FreeChest"
        // is reset to "0" and saved.
        if (GoogleAdMob.instance().enableReward) {
            Globals.instance().curGems += Globals.instance().m_freeChestAmount * Globals.instance().m_freeChestRate;

            // 광고보고 보상 받게 하자
            _ItemInfo iteminfo = ItemInfoLoader.instance().find_item_by_id(1, "Cash");
            string rewardInfo = LocalTextLoader.instance().get_string("ui_reward");
            string strInfo = string.Empty;
            string itemName = LocalTextLoader.instance().get_item_name(iteminfo.id.ToString(), iteminfo.type);
            strInfo += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), itemName, ((int)Globals.instance().m_freeChestAmount * (int)Globals.instance().m_freeChestRate));
            strInfo = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), strInfo);

            PopupManager.instance().on_add_popup("popupItemInfo");
            PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(rewardInfo, strInfo, iteminfo.strPicFile, null, false);

            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3(true);

            if (m_freeChestTime) {
                // on_save is called on the countdown only after a rewarded grant.
                m_freeChestTime.on_save();
            }
        }
        else {
            DataManager.instance().m_userData.m_seure["FreeChest"] = "0";
            DataManager.instance().save_etc_data3(true);
        }

        // Clearing the flag lets Update resume polling the free-chest countdown.
        PopupShop.m_isOpenFreeChest = false;

        yield return null;
    }

    public void on_btn_tooltip_open_infinity(Transform _pos) {
        // The tooltip is pushed first and then looked up through curPopup; the text is set only if
        // it carries a PopupTooltip.
        PopupManager.instance().on_add_popup("popupTooltip");
        PopupTooltip popupTooltip = PopupManager.instance().curPopup.GetComponent<PopupTooltip>();
        if (popupTooltip) {
            popupTooltip.set_key(LocalTextLoader.instance().get_string("open_infinity"), _pos.position, new Vector3(0, 180));
        }
    }

    public void on_btn_test() {
    }

    IEnumerator co_report_crash() {
        yield return null;

        // Sets the send flag, sends a test mail, then waits each frame until Helper reports
        // completion.
        Helper.s_sendMail = true;
        Helper.send_mail("This is test mail!");

        while (!Helper.s_sendComplete) {
            yield return null;
        }

        if (!Helper.s_sendMail) {
            yield break;
        }
    }

    public void update_trophy() {
        // The text shows the raw count over 5, so counts above 5 display as, for example, "7/5".
        m_txtCurTrophy.text = Globals.instance().curTrophy + "/5";

        // Below 5 the chest animation is cleared and the button disabled. At 5 or more, "idle"
        // loops on track 0 and the button is enabled.
        if ((int)Globals.instance().curTrophy < 5) {
            m_spineTrophy.AnimationState.ClearTrack(0);
            m_spineTrophy.Skeleton.SetToSetupPose();
            m_btnTrophy.interactable = false;
        }
        else {
            m_spineTrophy.AnimationState.SetAnimation(0, "idle", true);
            m_btnTrophy.interactable = true;
        }
    }

    //-------------------------------------
    private void refresh_world_map() {}

    private void handle_touch(_TouchEvent touchEvent) {
        // The screen point is projected at depth 1000 from the main camera, then z is flattened to
        // 0, so effects land on the 2D plane.
        touchEvent.pos = Camera.main.ScreenToWorldPoint(new Vector3(touchEvent.pos.x, touchEvent.pos.y, 1000.0f));
        touchEvent.pos.z = 0.0f;

        switch (touchEvent.touchPhase) {
            case TouchPhase.Began: {
                //터치 이펙트. ★★★★★★★★★★★★★★★★
                GameObject EFF_Click = PrefabPool.instance().pop_unit("EFF_Click", "prefab", "/Effect/");
                EFF_Click.transform.position = touchEvent.pos;
                EFF_Click.SetActive(true);

                PrefabPool.instance().return_to_pool("EFF_Click", EFF_Click, 1.0f);
            } break;
            case TouchPhase.Moved: {
            } break;
            case TouchPhase.Ended: {
            } break;
        }
    }

    //-------------------------------------
    //and more ads

    private bool m_skipRequestRewardVideo = false;
    /// <summary>
    /// True while a cb_check_ads call is pending; Update sets it and cb_check_ads clears it.
    /// </summary>
    private bool m_isAdsLoading = false;
}

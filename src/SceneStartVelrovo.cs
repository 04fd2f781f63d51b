/*
 * Each popup stage in Start is gated by polling its flag once per frame, so a later step runs only
 * after the earlier popup is dismissed. Awake fixes the resolution and camera size and publishes
 * the static instance, which stays null until this object wakes. The m_play flag, set on first
 * run, decides where on_load_next_scene goes: straight into the play scene for level 1, otherwise
 * the lobby. A crash-report coroutine mails each stored Unity crash report in turn.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using TMPro;
using DG.Tweening;

/// <summary>
/// Entry scene. Shows the loading spinner and runs the terms, GDPR, cross-promotion and more-game popups in order,
/// then waits for a touch to open the first stage or the lobby.
/// </summary>
public class SceneStartVelrovo : MonoBehaviour
{
    static SceneStartVelrovo s_instance = null;
    public static SceneStartVelrovo instance()
    {
        return s_instance;
    }

    public RawImage m_loadingImage;
    public GameObject m_gauge;
    public Transform m_bar;
    public Text m_txtVersion;
    public Button m_touch;
    public Text m_txtTouch;
    public TextMeshProUGUI m_txtMent;


    public PopupAcceptTerms m_popupAcceptTerms;
    public PopupCrossPromotion m_popupCrossPromotion;
    public PopupMoreGame m_popupMoreGame;

    bool m_play = false;
    [HideInInspector] public int m_newHeight = 720;
    bool m_wait = true;

    void Awake()
    {
        // instance() only returns this value and never creates one.
        s_instance = this;

        //fps
        Application.targetFrameRate = Globals.instance().APP_FPS;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // 왜곡현상 방지 player setting - resolution & allows resizing 사용
        m_newHeight = 1280 * Screen.height / Screen.width;
        // Integer math on 1280 * height / width keeps the aspect ratio, so 1920x1080 gives 720.
        Screen.SetResolution(1280, m_newHeight, true);

        // 화면밖으로 나간 탭들 방지, 메인카메라 크기 조정
        int orthoSize = m_newHeight / 2;
        // An orthographic size of half that height makes one world unit cover one pixel of the set
        // resolution.
        Camera.main.orthographicSize = orthoSize;

        DataManager.instance();
        FacebookManager.instance();
    }

    IEnumerator Start()
    {
        //crossPromotion image op 설정
        CpManager.instance().setCrossKind("row", "png", "720");

        RectTransform rtImage = m_loadingImage.GetComponent<RectTransform>();
        // Enlarges the loading image to 80% of screen height while keeping its proportions, so
        // 400x300 at height 720 becomes 768x576. Images already taller than that are left as they
        // are.
        if (m_newHeight * 0.8f > rtImage.sizeDelta.y)
        {
            //(원래 이미지 폭) * (타겟 이미지 높이) / (원래 이미지 높이) 
            float resizingWidth = rtImage.sizeDelta.x * (m_newHeight * 0.8f) / rtImage.sizeDelta.y;
            rtImage.sizeDelta = new Vector2(resizingWidth, m_newHeight * 0.8f);
        }

        m_gauge.gameObject.SetActive(true);
        // Spins the gauge endlessly, one full turn per second.
        m_bar.DORotate(new Vector3(0f, 0f, 360f), 1.0f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental);
        m_txtVersion.text = "Ver " + CurrentBundleVersion.version;
        m_txtMent.text =
            LocalTextLoader.instance().get_string("start_ment_1") + "\n" +
            LocalTextLoader.instance().get_string("start_ment_2") + "\n" +
            LocalTextLoader.instance().get_string("start_ment_3");

        yield return null;

        // Remembers the first run after Globals.firstRun is cleared, so the later popups are
        // skipped on this launch.
        bool firstRun = false;

        //튜토리얼 체크 일부
        if (Globals.instance().firstRun)
        {
            firstRun = true;
            //애플의 심사조건 - 팝업으로 약관 보여줘야. 지역 및 동의 
            if (Application.systemLanguage == SystemLanguage.Korean)
            {
                PopupManager.instance().on_add_popup("popupAcceptTerms");

                // 약관동의까지 대기
                while (m_popupAcceptTerms.accepted == false)
                    yield return null;

                PopupManager.instance().on_close_one_popup(false);
            }

            //faster start - 스테이지 프리-팩 필요없음
            Globals.instance().m_level = 1;
            // Preloads level 1 stage info and sets m_play, so the touch goes straight to play.
            yield return base.StartCoroutine(StageInfoLoader.instance().co_load((int)Globals.instance().m_level, Globals.instance().m_eDifficulty, true));
            m_play = true;
            Globals.instance().firstRun = false;
        }

        //툰타워 확인용
        if (PlayerPrefs.GetString("country") == string.Empty)
        {
            string code =  Helper.get_country_code();
            if(code == string.Empty)
            {
                code = "empty"; // 빈값이면 서버에서 다른국가로 올수가 있어서 빈값이라는 의미의 empty
            }
            // The code is stored lowercase, and only when no country has been saved yet.
            PlayerPrefs.SetString("country", code.ToLower());
        }

        // EU 국가에 해당하는지 체크하여 팝업 구성
        PopupGDPR1.instance().on_check_eu_gdpr();
        while (PopupGDPR1.instance().isShow == true)
        {
            yield return null;
        }

        // The cross-promotion and the more-game popup with the rating prompt appear only on later launches.
        if (!firstRun)
        {
            m_popupCrossPromotion.on_check();
            while (m_popupCrossPromotion.working)
                yield return null;

            m_popupMoreGame.m_checkRate = true; //rate 노출 처리
            PopupManager.instance().on_add_popup("popupMoreGame");
            while (m_popupMoreGame.working)
            {
                yield return null;
            }
        }

        m_gauge.gameObject.SetActive(false);
        m_touch.gameObject.SetActive(true);
        // The touch prompt fades between full and half opacity every half second.
        m_txtTouch.DOFade(0.5f, 0.5f).SetLoops(-1, LoopType.Yoyo);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes the cross-promotion popup first; otherwise it presses start on the
            // more-game popup.
            if (m_popupCrossPromotion.working)
            {
                m_popupCrossPromotion.on_btn_close_cross_promotion();
            }
            else if (m_popupMoreGame.working)
            {
                m_popupMoreGame.on_btn_start();
            }
        }
    }

    #region Google Play service
    void OnAuthenticateHandler(bool result, string errorMessage)
    {
        if (result)
        {
            Debug.Log("pgs logined~");
        }
        else
        {
            Debug.Log("pgs login failed! : " + errorMessage);
        }

        m_wait = false;
    }
    #endregion

    public void on_load_next_scene()
    {
        m_touch.gameObject.SetActive(false);
        TowerInfoLoader.instance().load();
        FighterInfoLoader.instance().load(false);

        // Tower and fighter info load first on both branches. The play branch also records the
        // stage folder, such as stage/stage1, for BundleManager.
        if (m_play == true)
        {
            BundleManager.instance().load_stage("stage/stage" + Globals.instance().m_level);
            SceneManager.LoadSceneAsync("play");
        }
        else
        {
            SceneManager.LoadSceneAsync("lobbyVelrovo");
        }
    }

    //리워드 비디오의 요청
    void request_reward_vedio()
    {
        // Requests a video only while the saved flag is 0 or absent.
        if (PlayerPrefs.GetInt("RewardBasedVideo", 0) == 0)
        {
            GoogleAdMob.instance().RequestRewardBasedVideo();
        }
    }

    #region crash report
    public void report_crash()
    {
        m_wait = true;
        StartCoroutine(co_report_crash());
    }

    IEnumerator co_report_crash()
    {
        yield return null;

        Helper.s_sendMail = true;
        UnityEngine.CrashReport[] reports = UnityEngine.CrashReport.reports;
        foreach (CrashReport report in reports)
        {
            // Each report is mailed and waited on until Helper signals completion, and it is
            // removed only after that.
            Helper.send_mail("Crash: " + report.time + "\r\n" + report.text);
            while (!Helper.s_sendComplete)
                yield return null;

            // If sending was turned off, the loop stops and leaves this report and any later ones
            // stored, with m_wait still true.
            if (!Helper.s_sendMail)
                yield break;

            report.Remove();
        }

        m_wait = false;
    }
    #endregion
}

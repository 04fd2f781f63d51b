/*
 * Sets up screen size, frame rate and canvas scaling for the start scene, passes its currency
 * labels to Globals, and sends its buttons to the lobby or to the first story sequence. Awake runs
 * before Start, so the canvas settings are in place before the labels are filled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class SceneStart : MonoBehaviour
{
    public TextMeshProUGUI m_txtCurGem;
    public TextMeshProUGUI m_txtCurGold;
    public TextMeshProUGUI m_txtCurStar;
    public Button m_startMain;

    void Awake()
    {
        //fps
        Application.targetFrameRate = Globals.instance().APP_FPS;

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // Computes the height for a 1280-wide screen at the device aspect ratio. 1920x1080 gives
        // 720 and keeps MatchWidthOrHeight, while 2400x1080 gives 576 and switches to Expand.
        float newHeight = 1280.0f * Screen.height / Screen.width;
        if (newHeight < 720.0f)
        {
            // The three named canvases must exist in the scene, or GetComponent is called on null.
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        }
        else
        {
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasPopup").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            GameObject.Find("CanvasTutorial").GetComponent<CanvasScaler>().screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        }

        Screen.SetResolution(1280, (int)newHeight, true);
    }

    void Start()
    {
        //[UGUI] 스크롤 렉트 강제 드래그 할 때, 잘못된 스크롤 값을 출력하는 버그
        int threshold = EventSystem.current.pixelDragThreshold;
        // Raises the drag threshold to at least half a centimetre. At 320 dpi that is 0.5 * 320 /
        // 2.54, about 63 pixels, and a dpi of 0 leaves the old value.
        EventSystem.current.pixelDragThreshold = Mathf.Max(threshold, (int)(0.5f * Screen.dpi / 2.54f));

        //init user resources 
        Globals.instance().m_txtCurGem = m_txtCurGem;
        Globals.instance().m_txtCurGold = m_txtCurGold;
        Globals.instance().m_txtCurStar = m_txtCurStar;

        // n0 prints whole numbers with group separators, such as 12,345 in an English culture.
        m_txtCurGem.text = Globals.instance().curGems.ToString("n0");
        m_txtCurGold.text = Globals.instance().curGold.ToString("n0");
        m_txtCurStar.text = Globals.instance().curStar.ToString("n0");
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
        }
    }

    //팝업 처리 할 때 버튼마다 함수를 만들지 말고, 고유 이름에 따라 구분지어 처리
    void on_popup_closed_ok()
    {
        //PopupOkCancel.instance().getName()을 통해 구분
        if (PopupOkCancel.instance().getName() == "popupAskQuit")
        {
            // Quits only when the closing popup is the quit prompt.
            Application.Quit();
        }
    }

    public void on_btn_lobby()
    {
        LoadScene.instance().set_next_scene("lobby", 1.25f, "loading");
    }

    public void on_btn_story_1()
    {
        StartCoroutine(co_story_1());
    }

    IEnumerator co_story_1()
    {
        // After a 3.5-second wait, the title and castle audio are hidden if found. Story 1 then
        // starts with the lobby music, and the tutorial moves to STORY_1.
        yield return new WaitForSeconds(3.5f);

        GameObject title = GameObject.Find("Canvas/Main_01/Kings_Title");
        if(title)
        {
            title.SetActive(false);
        }
        GameObject sound = GameObject.Find("Canvas/Main_02/Audio_Castle");
        if (sound)
        {
            sound.SetActive(false);
        }

        StoryTelling.instance().init(1, "BGM/bgm_lobby_1");
        TutorialProc.instance().next(TutorialProc.STEP.STORY_1);
    }
}

/*
 * Runs the main scene of a shooting game. It starts the serial and native hardware links, then
 * turns serial touches, keypad codes and keyboard keys into clicks and pushes. Each one goes to
 * whichever UI layer is on top: the dialog, the error dialog, the online keyboard, the slide menu
 * or the online lobby. State changes are requested by writing Define.eNewGameState, and StagePlay
 * applies them once per frame. Both states start at NONE, and most input is dropped until a
 * coroutine sees the serial port ready while the loading page is shown and requests the next
 * state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

public class Game_Mgr : MonoBehaviour
{
    #region Inspector Settings
    [SerializeField]
    private Camera UICamera;
    [SerializeField]
    private InputField inputField;
    #endregion


    //▼ 공유 변수 모음 Start
    public static Game_Mgr Instance;
    [System.NonSerialized]
    public static bool isInitgame = false;
    [System.NonSerialized]
    public bool isAning = false;
    bool isSendRequest = false;


    [System.NonSerialized]
    public Vector3 Bulletsize = Vector3.one;
    [System.NonSerialized]
    public Vector3 preMousePos = Vector3.zero;
    [System.NonSerialized]
    public Vector3 vecOriginScale = Vector3.one;
    //▲ 공유 변수 모음 End

    private bool bIsInstallBootCheck = false;
    private float fCursorTime;
    private float deltaTime;

    //▼ 외부 오브젝트 모음 Start
    #region UI
    public Canvas m_canvas;

    [Header("Online Multiplayer")]
    public OnlineLobbyUI onlineLobbyUI;
    public WifiInputPage keyboard_online;

    // Matchmaking UI
    [Header("Matchmaking UI")]
    public GameObject matchmakingOverlay;

    // Connection Error Dialog
    [Header("Connection Error Dialog")]
    public ConnectionErrorDialog connectionErrorDialog;
    #endregion
    #region Object
    public GameObject target;
    #endregion
    #region Script
    public Dialog_Page DialogPage;
    public SlideButton SlideMenu;
    #endregion

    public GameObject Page_Load;

    // Loading Screen

    public LoadingPageController loadingPageController;
    //▲ 외부 오브젝트 모음 End

    void Awake()
    {
        // Keeps the screen from sleeping, then forces a full-screen 1080 by 1920 portrait
        // resolution.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        //▼ 1080 x 1920 바탕화면으로 설정 Start
        Screen.SetResolution(1080, 1920, true);
        //▲ 1080 x 1920 바탕화면으로 설정 End
    }

    // Use this for initialization
    void Start()
    {
        // The first instance becomes the shared one; a later copy schedules its own object for
        // destruction.
        if (Instance == null) Instance = this;
        else if (Instance != this) Destroy(gameObject);

        // Reading the instance creates the localization manager if none exists, which starts its
        // language loading early.
        LocalizationManager locMgr = LocalizationManager.Instance;

        // Uses the loading controller already on the loading page or adds one, so SeriaPortCheking
        // normally takes its controller branch rather than the fade-out fallback.
        loadingPageController = Page_Load.GetComponent<LoadingPageController>();

        if (loadingPageController == null)
        {
            loadingPageController = Page_Load.AddComponent<LoadingPageController>();
        }

        // Set loading screen active by default
        Page_Load.SetActive(true);

        SingletonA<MHAlwaysOnTop>.Instance.BringWindowToTop();
        Singleton<MHSerialInterface>.Instance.StartA();
        Singleton<NativeInternaluart>.Instance.StartA();
        // Serial touch-end events arrive as OnClickEvent with isMouse left false, and keypad-down
        // events arrive as OnArcadePush key codes.
        Singleton<MHSerialInterface>.Instance.SetCallbackTouchEnded(OnClickEvent);
        Singleton<MHSerialInterface>.Instance.SetCallbackKeypadBegan(OnArcadePush);

        MHLogManager.LoadLog();

        // Config stores the effect volume as a percentage, so a value of 80 gives a listener
        // volume of 0.8.
        AudioListener.volume = SingletonA<Config>.Instance.GetValueInt("effectvolume") * 0.01f;

        Singleton<IEnumerators>.Instance.Initailze();

        // With both states at NONE, OnClickEvent and OnArcadePush drop input until StagePlay
        // commits a requested state.
        Define.eNowGameState = Define.GAMESTATE.GAMESTATE_NONE;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_NONE;

        Cursor.visible = false;

        UserID_Checking();

        // SeriaPortCheking waits for the serial link before leaving the loading page;
        // FullScreenCheck runs on a fixed delay independent of it.
        StartCoroutine(SeriaPortCheking());
        StartCoroutine(FullScreenCheck());

        LoadAllPlayData();
    }

    // Update is called once per frame
    void Update()
    {
        // Mouse releases are forwarded with isMouse true, and OnClickEvent returns on that before
        // any hit test, so only serial touches reach the UI.
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            OnClickEvent(Input.mousePosition.x, Input.mousePosition.y, true);
        }
        // Keyboard keys are mapped to the same string codes the keypad callback delivers. The
        // else-if chain handles at most one key per frame, in this order.
        if (Input.GetKeyDown(KeyCode.UpArrow)) // Up
        {
            OnArcadePush("U");
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow)) // Down
        {
            OnArcadePush("D");
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow)) // Left
        {
            OnArcadePush("L");
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow)) // Right
        {
            OnArcadePush("R");
        }
        else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) // Select
        {
            OnArcadePush("S");
        }
        else if (Input.GetKeyDown(KeyCode.LeftControl)) // Menu
        {
            OnArcadePush("M");
        }
        else if (Input.GetKeyDown(KeyCode.Space))
        {
            OnArcadePush("SPACE");
        }
        else if (Input.GetKeyDown(KeyCode.Backspace))
        {
            OnArcadePush("BACKSPACE");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
        {
            OnArcadePush("NUM_1");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
        {
            OnArcadePush("NUM_2");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
        {
            OnArcadePush("NUM_3");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
        {
            OnArcadePush("NUM_4");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
        {
            OnArcadePush("NUM_5");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
        {
            OnArcadePush("NUM_6");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
        {
            OnArcadePush("NUM_7");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
        {
            OnArcadePush("NUM_8");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
        {
            OnArcadePush("NUM_9");
        }
        else if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
        {
            OnArcadePush("NUM_0");
        }
        else if (Input.GetKeyDown(KeyCode.Delete))
        {
            OnArcadePush("DELETE");
        }


        // The dialog start flag is raised elsewhere and cleared here, so DialogSetting runs once
        // per request on the next Update.
        if (Define.bDialog_Start)
        {
            DialogPage.DialogSetting();
            Define.bDialog_Start = false;
        }
        // Applies any requested state change after this frame's input has been routed under the
        // old state.
        StagePlay();
    }

    /// <summary>
    /// 버튼 클릭 이벤트
    /// </summary>
    /// <param name="pointx">버튼 좌표-X</param>
    /// <param name="pointy">버튼 좌표-Y</param>
    public void OnClickEvent(float pointx, float pointy, bool isMouse = false)
    {
        // Touches are dropped before any state is entered and while the loading page covers the
        // screen.
        if (Define.eNowGameState == Define.GAMESTATE.GAMESTATE_NONE) return;
        if (Page_Load.gameObject.activeSelf) return;

        // The depth puts the world point 50 units beyond the UI camera's near plane, where the hit
        // test is made.
        Vector3 vecclickpoint = new Vector3(pointx, pointy, UICamera.nearClipPlane + 50.0f);
        if (!isMouse)
        {
            // Serial touch y is offset by the screen height; for example, with a height of 1920 a
            // reported y of -1000 becomes 920.
            vecclickpoint.y += Screen.height;
        }
        else
            return;

        Vector3 vecRayPosition = UICamera.ScreenToWorldPoint(vecclickpoint);

        //다이얼로그가 열려 있을 때
        if (DialogPage.gameObject.activeSelf)
        {
            // An open dialog takes every touch, ahead of the error dialog and everything below.
            DialogPage.OnClickEvent(vecRayPosition);
            return;
        }

        // Connection Error Dialog
        if (connectionErrorDialog != null && connectionErrorDialog.IsActive)
        {
            // The connection error dialog is next in priority and also consumes the touch.
            connectionErrorDialog.OnClickEvent(vecRayPosition);
            return;
        }

        //아케이드 사격 이벤트
        GameObject hit = Define.GetUIObj(vecRayPosition);
        // A hit goes to the first matching layer: the online keyboard, then the slide arrow, then
        // the slide menu buttons. If none applies, the touch falls through to the lobby check.
        if (null != hit)
        {
            //온라인 키보드 아케이드 사격 이벤트
            if (null != keyboard_online && keyboard_online.gameObject.activeInHierarchy)
            {
                //조준점 이펙트 생성 및 펑이펙트 생성
                GameObject effectposition = Define.CreateBullet(this.gameObject.transform, vecRayPosition);
                // The shot effect fades over 0.1 s on the keyboard, against 0.5 s for menu shots.
                StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(effectposition, 0.1f, true));

                // 클릭한 버튼이 키보드 버튼인 경우
                KeyButton keyBtn;
                // Only hits on a KeyButton press a key; any other hit while the keyboard is shown
                // still shows the shot and ends the touch.
                if (hit.transform.TryGetComponent<KeyButton>(out keyBtn))
                {
                    keyBtn.OnPointerDown(null);
                }

                return;
            }

            //조준점 이펙트 생성 및 펑이펙트 생성
            if (hit.name.Contains("SlideArrow"))
            {
                GameObject effectposition = Define.CreateBullet(this.gameObject.transform, vecRayPosition);
                StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(effectposition, 0.5f, true));
                //화살 버튼 이펙트
                SlideMenu.transform.Find("SlideArrow").GetComponent<Button>().onClick.Invoke();
                return;
            }
            // While the slide menu is open, only Stop, CP and Clear buttons are invoked; any other
            // hit still shows a shot and ends the touch here.
            if (Define.bSlide)
            {
                //조준점 이펙트 생성 및 펑이펙트 생성
    	        GameObject effectposition = Define.CreateBullet(this.gameObject.transform, vecRayPosition);
                StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(effectposition, 0.5f, true));
                //이펙트가 발동되면 2차 사격 버튼 실행
                if (hit.name.Contains("Stop"))
                    hit.GetComponent<Button>().onClick.Invoke();
                else if (hit.name.Contains("CP"))
                    hit.GetComponent<Button>().onClick.Invoke();
                else if (hit.name.Contains("Clear"))
                    hit.GetComponent<Button>().onClick.Invoke();
                return;
            }
        }

        // 일반 클릭 (타격 대상 없음) -> 온라인 로비 클릭
        if (Define.eNowGameState == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && onlineLobbyUI != null)
        {
            // The lobby gets touches that nothing above consumed, including a hit on another
            // object while the slide menu is closed.
            onlineLobbyUI.OnClickEvent(vecRayPosition);
        }
    }

    /// <summary>
    /// 넘파드 이벤트 전체
    /// </summary>
    /// <param name="keys">눌린 키</param>
    public void OnArcadePush(string keys)
    {
        //온라인 키보드 넘패드 이벤트
        if (null != keyboard_online && keyboard_online.gameObject.activeInHierarchy)
        {
            // The online keyboard gets keys before the NONE-state and loading-page checks, so it
            // receives them even when those checks would drop input.
            keyboard_online.Global_PassOnArcadeEvent(keys);
            return;
        }

        if (Define.eNowGameState == Define.GAMESTATE.GAMESTATE_NONE) return;
        if (Page_Load.gameObject.activeSelf) return;
        if (DialogPage.gameObject.activeSelf)
        {
            // After the keyboard the order is dialog, error dialog, slide menu, then lobby; the
            // first active one consumes the key.
            DialogPage.OnArcadePush(keys);
            return;
        }

        // Connection Error Dialog
        if (connectionErrorDialog != null && connectionErrorDialog.IsActive)
        {
            connectionErrorDialog.OnArcadePush(keys);
            return;
        }

        // Slide Menu
        if (SlideMenu.gameObject.activeSelf)
        {
            SlideMenu.OnArcadePush(keys);
            return;
        }

        // Online Lobby
        if (Define.eNowGameState == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && onlineLobbyUI != null)
        {
            onlineLobbyUI.OnArcadePush(keys);
        }
    }

    /// <summary>
    /// 게임 나가기
    /// </summary>
    public void QuitGame()
    {
        // Releases the serial link and the log manager before asking the application to exit.
        Singleton<MHSerialInterface>.Instance.Release();
        MHLogManager.Destroy();
        Application.Quit();
    }

    IEnumerator FullScreenCheck()
    {
        // Waits 3 s after start before asking the native side to check full screen, then sets the
        // boot check flag half a second later.
        yield return new WaitForSeconds(3.0f);
        Singleton<NativeInternaluart>.Instance.FullScreenCheck();

        yield return new WaitForSeconds(0.5f);
        bIsInstallBootCheck = true;
    }

    /// <summary>
    /// 전체 플레이데이터 로드 함수
    /// </summary>
    void LoadAllPlayData()
    {
        // Loads the stored rank data and the shooter list settings through the shared file
        // manager.
        Singleton<FileMgr>.Instance.LoadData(Define.strRankDataPath_0_5m);

        Singleton<FileMgr>.Instance.LoadShooterDataSetting(Define.ShooterList_0_5m);
    }

    void UserID_Checking()
    {
        // The user ID is read from the ATS JSON only if this file exists in the launcher output
        // folder; otherwise the static ID is left unchanged.
        string strFileName = "ats.bin";

        if (MHFileManager.IsFile("C:\\GunPower\\Gunpower\\Launcher\\Output", strFileName))
        {
            MHSerialInterface.userID = SingletonA<MHJsonParser>.Instance.GetStringValue(MHFileManager.LoadATS(), "UserID");
        }
    }


    void StagePlay()
    {
        // Does work only on a frame where a new state was requested. Leaving the lobby hides it;
        // entering the lobby clears the dialog and stops its coroutines before showing the lobby.
        if (Define.eNowGameState != Define.eNewGameState)
        {
            // Clean up previous state
            if (Define.eNowGameState == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY && onlineLobbyUI != null)
            {
                onlineLobbyUI.gameObject.SetActive(false);
            }

            // The state is committed between cleanup and setup, so the cleanup test still sees the
            // old state.
            Define.eNowGameState = Define.eNewGameState;

            // Set up new state
            if (Define.eNewGameState == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY)
            {
                DialogPage.Release();
                DialogPage.StopAllCoroutines();

                if (onlineLobbyUI != null)
                {
                    onlineLobbyUI.gameObject.SetActive(true);
                }
            }
        }
    }
    #region Seria Port Checking
    /// <summary>
    /// Polls once per frame until the serial port reports ready while the loading page is shown,
    /// then makes one transition and exits.
    /// </summary>
    IEnumerator SeriaPortCheking()
    {
        while (true)
        {
            bool bLobbyArrowClicked = Input.GetKeyUp(KeyCode.Mouse0);

            if (MHSerialInterface.bIsSeriaPort && Page_Load.activeSelf)
            {
                if (loadingPageController != null)
                {
                    // Transition through loading stages
                    loadingPageController.SetStage(LoadingPageController.LoadingStage.DeviceConnected);
                    // With a controller, the page is told the device is connected and the lobby is
                    // requested; the page is not hidden here.
                    Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
                    yield break;
                }
                else
                {
                    // Fallback to original fade out behavior
                    StartCoroutine(DelayBackGroundOut(Page_Load));
                    yield break;
                }
            }
            yield return null;
        }
    }
    IEnumerator DelayBackGroundOut(GameObject obj)
    {
        // Forces the page image opaque and holds it 0.5 s in real time. It then lowers alpha by
        // 0.019607843 per pass, which takes roughly 51 passes from 1 to reach zero, each waiting
        // at least a frame.
        Color color = obj.GetComponent<Image>().color;
        color.a = 1f;
        obj.GetComponent<Image>().color = color;
        yield return new WaitForSecondsRealtime(0.5f);
        do
        {
            yield return new WaitForSecondsRealtime(0.001f);
            color.a -= 0.019607843f;
            obj.GetComponent<Image>().color = color;

        }
        while (0f < color.a);
        color.a = 0f;
        obj.SetActive(false);
        // Once the page is hidden, OnClickEvent and OnArcadePush accept input, and StagePlay
        // applies PAGE2 on a later Update.
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE2;

    }
    #endregion

    #region Online Keyboard Event
    public void KeyboardSearch()
    {
    }

    public void KeyboardSearchOnline()
    {
        // Hands the text typed on the online keyboard to the lobby, only while that keyboard is
        // shown.
        if (null != keyboard_online && keyboard_online.gameObject.activeInHierarchy)
        {
            string strValue = keyboard_online.customInputField.text;
            if (onlineLobbyUI != null) onlineLobbyUI.OnKeyboardOnlineClosed(strValue);
        }
    }

    #endregion

    public void TargetHeightRandomChange()
    {
        Vector3 vecHeight = target.transform.localPosition;
        // Random.Range with ints excludes 3, so index is 0, 1 or 2; 0 falls to the default case
        // and gives 1193.
        int index = UnityEngine.Random.Range(0, 3);
        switch (index)
        {
            default: vecHeight.y = 1193; break;
            case 1: vecHeight.y = 1100; break;
            case 2: vecHeight.y = 1018; break;
        }
        target.transform.localPosition = vecHeight;
    }

    public void TargetHeightToCenter()
    {
        Vector3 vecHeight = target.transform.localPosition;
        // 1100 is the middle of the three heights used by TargetHeightRandomChange.
        vecHeight.y = 1100;
        target.transform.localPosition = vecHeight;
    }


}

/*
 * Drives the online lobby screen: Start asks OnlineGameManager to connect, wires the button
 * listeners and subscribes to socket and game-manager events, and OnDestroy removes those
 * subscriptions. Incoming chat messages become prefab rows capped at fifty, and user-list updates
 * rewrite one text line. A private screen state, starting at Loading, decides how arcade key
 * strings given to OnArcadePush are handled; reaching the Lobby game state shows the chat panel
 * and switches to Chat, while an error switches to Error. Opening the on-screen keyboard moves the
 * chat input to a second anchor and shrinks the log, and closing it or KeyboardFalse restores
 * both. World-position clicks from OnClickEvent and the S key both pass button objects to
 * DelayButtonOnClick instead of calling the handlers directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
// 온라인 로비 UI 컨트롤러 - 채팅 및 접속자 목록
public class OnlineLobbyUI : MonoBehaviour
{
    #region 필드
    [Header("Chat Panel")]
    [SerializeField] private GameObject chatPanel;              // 채팅 패널
    [SerializeField] private Text playerNameText;               // 내 닉네임
    [SerializeField] private GameObject chatMessagePrefab;      // 채팅 메시지 프리팹
    [SerializeField] private Transform chatContent;             // 채팅 Content
    [SerializeField] private Transform logChat;             // 채팅 logChat
    [SerializeField] private OnlineInputField chatInputField;              // 채팅 입력
    [SerializeField] private Transform chatInputFieldPos1;               // 채팅 입력 위치 1
    [SerializeField] private Transform chatInputFieldPos2;               // 채팅 입력 위치 2
    /// <summary>
    /// Index 1 is applied by OpenKeyboardForInput, and index 0 by ChatInputFieldPosChange and
    /// KeyboardFalse; the log loses 160 units of height (1300 to 1140) while the input field sits
    /// at chatInputFieldPos2.
    /// </summary>
    Vector2[] logChatSize = { new Vector2(1080, 1300), new Vector2(1080, 1140) }; // 채팅 로그 크기 (기본 / 키보드 열림)
    [SerializeField] private Button chatInputField_btn;               // 채팅 입력 버튼
    [SerializeField] private Button chatSendButton;             // 전송 버튼
    [SerializeField] private ScrollRect chatScrollRect;         // 채팅 스크롤
    [SerializeField] private Button backButton;                 // 뒤로 가기 버튼

    /// <summary>
    /// OnChatReceived enforces this by removing the oldest rows; when the 51st row is added, child
    /// 0 is removed and 50 remain.
    /// </summary>
    private const int MAX_CHAT_MESSAGES = 50;                   // 최대 채팅 메시지 수

    [Header("User List")]
    [SerializeField] private Text userListText;                 // 접속자 목록

    [Header("Error Dialog")]
    [SerializeField] private GameObject errorDialog;            // 오류 다이얼로그
    [SerializeField] private Text errorText;                    // 오류 메시지
    [SerializeField] private Button errorCloseButton;           // 닫기 버튼

    [Header("Loading")]
    [SerializeField] private GameObject loadingOverlay;         // 로딩 오버레이
    [SerializeField] private Text loadingText;                  // 로딩 텍스트
    [Header("Message Popup")]
    [SerializeField] private MessagePopup messagePopup;

    [Header("Arcade Input")]
    [SerializeField] private GameObject Img_ButtonSelect;        // 하이라이트 효과 오브젝트
    #endregion

   
    #region 변수
    // 아케이드 버튼 선택 인덱스
    // 매핑: L → chatInput, R → chatSend, D → back, U → 이전
    private enum ChatSelectTab
    {
        ChatInput = 0,
        ChatSendButton = 1,
        BackButton = 2,
    }
    /// <summary>
    /// Reset to ChatInput each time the Chat state is entered; L/R/D/U move it and S acts on it.
    /// </summary>
    private ChatSelectTab chatSelect = ChatSelectTab.ChatInput;
    private enum ErrorSelectTab
    {
        CloseButton = 0,
    }
    private ErrorSelectTab errorSelect = ErrorSelectTab.CloseButton;
    #endregion

    #region 상태
    /// <summary>
    /// 아케이드 화면 상태
    /// </summary>
    private enum ScreenState
    {
        Chat,       // 채팅 화면 - L/R/D/U 버튼으로 채팅입력/전송/뒤로가기
        Error,      // 에러 화면 - S 버튼으로 닫기
        Loading     // 로딩 화면 - 입력 무시
    }
    /// <summary>
    /// Starts as Loading so OnArcadePush ignores keys until ShowChatPanel or ShowError chooses
    /// another state.
    /// </summary>
    private ScreenState currentScreenState = ScreenState.Loading;

    /// <summary>
    /// 키보드 대표 타겟
    /// </summary> 
    private enum KeyboardTarget
    {
        None,
        ChatInput
    }
    /// <summary>
    /// Carries the open field from OpenKeyboardForInput to OnKeyboardOnlineClosed, which unfocuses
    /// that field and sets this back to None.
    /// </summary>
    private KeyboardTarget currentKeyboardTarget = KeyboardTarget.None;

    #endregion

    #region Unity 라이프사이클

    void Start()
    {
        // The handlers are attached only after this call, so this component sees state changes and
        // errors raised after ConnectToServer returns.
        OnlineGameManager.Instance.ConnectToServer();
        SetupButtons();
        SubscribeToEvents();
    }

    void OnDestroy()
    {
        // Removes the handlers added in SubscribeToEvents, with the same separate null check on
        // each singleton.
        UnsubscribeFromEvents();
    }
    #endregion

    #region 아케이드 버튼 이벤트
    /// <summary>
    /// Each of the four buttons is optional; an unassigned one gets no listener.
    /// </summary>
    private void SetupButtons()
    {
        if (chatInputField_btn != null)
        {
            chatInputField_btn.onClick.AddListener(OnChatInputFieldClicked);
        }

        if (chatSendButton != null)
        {
            chatSendButton.onClick.AddListener(OnChatSendClicked);
        }

        if (errorCloseButton != null)
        {
            errorCloseButton.onClick.AddListener(OnErrorCloseClicked);
        }

        if (backButton != null)
        {
            backButton.onClick.AddListener(OnBackButtonClicked);
        }
    }
    #endregion

    #region 이벤트 구독/해제

    /// <summary>
    /// ShowError is attached directly as the error handler, so every error message from
    /// OnlineGameManager opens the error dialog.
    /// </summary>
    private void SubscribeToEvents()
    {
        // SocketIOManager 이벤트
        SocketIOManager socketManager = SocketIOManager.Instance;
        if (socketManager != null)
        {
            socketManager.OnChatMessageReceived += OnChatMessageReceived;
            socketManager.OnUserListUpdated += OnUserListUpdated;
        }

        // OnlineGameManager 이벤트  
        OnlineGameManager gameManager = OnlineGameManager.Instance;
        if (gameManager != null)
        {
            gameManager.OnStateChanged += OnGameStateChanged;
            gameManager.OnError += ShowError;
        }
    }

    private void UnsubscribeFromEvents()
    {
        SocketIOManager socketManager = SocketIOManager.Instance;
        if (socketManager != null)
        {
            socketManager.OnChatMessageReceived -= OnChatMessageReceived;
            socketManager.OnUserListUpdated -= OnUserListUpdated;
        }

        OnlineGameManager gameManager = OnlineGameManager.Instance;
        if (gameManager != null)
        {
            gameManager.OnStateChanged -= OnGameStateChanged;
            gameManager.OnError -= ShowError;
        }
    }
    #endregion

    #region 게임 상태 핸들러

    /// <summary>
    /// Only Lobby changes the UI; Connecting and any other state leave it as it is.
    /// </summary>
    private void OnGameStateChanged(OnlineDefine.GameState state)
    {
        switch (state)
        {
            case OnlineDefine.GameState.Connecting:
                break;

            case OnlineDefine.GameState.Lobby:
                ShowChatPanel();
                break;
        }
    }

    /// <summary>
    /// 채팅 패널 표시 (연결/인증 완료 후)
    /// </summary>
    private void ShowChatPanel()
    {
        // Order matters: loading is hidden and the panel shown before SetScreenState(Chat) runs
        // last, so the highlight is placed on visible buttons.
        HideLoading();
        if (chatPanel != null)
        {
            chatPanel.SetActive(true);
        }
        if (errorDialog != null)
        {
            errorDialog.SetActive(false);
        }
        KeyboardFalse();

        // 플레이어 이름 표시
        UpdatePlayerName();

        // 접속자 목록 가져오기
        SocketIOManager.Instance?.GetUserList((success, users) =>
        {
            // The list is fetched once here; if the request fails, the text keeps its old value
            // until OnUserListUpdated delivers a list.
            if (success)
            {
                UpdateUserListUI(users);
            }
        });

        SetScreenState(ScreenState.Chat);
    }
    #endregion

    #region 아케이드 입력 핸들러
    private void OnChatInputFieldClicked()
    {
        // The on-screen button also moves the arcade highlight back to the input field.
        chatSelect = ChatSelectTab.ChatInput;
        OpenKeyboardForInput(KeyboardTarget.ChatInput);
        UpdateChatSelectUI();
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }

    private void OnChatSendClicked()
    {
        // A missing field or an empty result from GetTrimmedText returns early, so nothing is sent
        // and no sound plays.
        string message = chatInputField?.GetTrimmedText() ?? "";
        if (string.IsNullOrEmpty(message)) return;

        SocketIOManager.Instance?.SendChatMessage(message, (success) =>
        {
            if (success)
            {
                // The input is cleared only when the callback reports success, so after a failed
                // send the text stays for another try.
                chatInputField?.Clear();
            }
        });

        // Plays right after the request is made, before its callback has answered.
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
    }
    #endregion

    #region 채팅 이벤트 핸들러

    private void OnChatMessageReceived(int playerId, string playerName, string message, long timestamp)
    {
        if (chatContent == null || chatMessagePrefab == null) return;

        Color playerNameColor;
        // admin 체크
        if (playerName == "admin" || playerName == "lobbyoperator")
        {
            // Both operator account names are shown as "Admin" in red; the name matching
            // MHSerialInterface.userID gets green, and every other name gets gold (1, 0.843, 0).
            playerName = "Admin";
            playerNameColor = new Color(1f, 0f, 0f);
        }
        else if (playerName == MHSerialInterface.userID)
        {
            playerNameColor = new Color(0.047f, 1f, 0f);
        }
        else
        {
            playerNameColor = new Color(1f, 0.843f, 0f);
        }

        // 새 메시지 생성
        GameObject msgObj = Instantiate(chatMessagePrefab, chatContent);
        // A prefab without ChatMessageItem still adds an empty row that counts toward the limit.
        ChatMessageItem chatItem = msgObj.GetComponent<ChatMessageItem>();

        if (chatItem != null)
        {                          
            chatItem.Setup(playerName, message, playerNameColor, timestamp);
        }

        // 메시지 수 제한
        while (chatContent.childCount > MAX_CHAT_MESSAGES)
        {
            // Detaching first matters because Destroy only takes effect at the end of the frame;
            // without SetParent(null), childCount would not drop and this loop would never end.
            Transform oldest = chatContent.GetChild(0);
            oldest.SetParent(null);
            Destroy(oldest.gameObject);
        }

        // 스크롤 하단으로
        if (chatScrollRect != null)
        {
            // Scrolling waits in a coroutine because the new row's layout is not computed in this
            // frame.
            StartCoroutine(ScrollToBottom());
        }

        Debug.Log($"[CHAT] {playerName}: {message}");
    }

    private IEnumerator ScrollToBottom()
    {
        // After one frame the row is in place; the forced layout rebuild and canvas update make
        // the content height current before position 0, the bottom of a vertical ScrollRect, is
        // set.
        yield return null; // 한 프레임 대기
        if (chatContent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(chatContent as RectTransform);
        }
        Canvas.ForceUpdateCanvases();
        if (chatScrollRect != null)
        {
            chatScrollRect.verticalNormalizedPosition = 0f;
        }
    }
    private void ClearChatLog()
    {
        if (chatContent != null)
        {
            // Walks from the last index down; the rows stay children until their deferred Destroy
            // runs.
            for (int i = chatContent.childCount - 1; i >= 0; i--)
            {
                Destroy(chatContent.GetChild(i).gameObject);
            }
        }
    }
    private void OnUserListUpdated(List<OnlineDefine.ChatUser> users)
    {
        UpdateUserListUI(users);
    }

    private void UpdateUserListUI(List<OnlineDefine.ChatUser> users)
    {
        // A null list or an unassigned label leaves the previous text.
        if (userListText == null || users == null) return;

        // For users A and B the result is "접속자 (2명): A, B"; an empty list gives a count of 0 with
        // nothing after the colon.
        string listText = $"접속자 ({users.Count}명): ";
        List<string> names = new List<string>();

        foreach (var user in users)
        {
            names.Add(user.name);
        }

        listText += string.Join(", ", names);
        userListText.text = listText;
    }
    #endregion

    #region UI 업데이트    
    private void UpdatePlayerName()
    {
        // With no current profile, the name label keeps its previous text.
        OnlineDefine.PlayerProfile myProfile = SocketIOManager.Instance?.CurrentPlayer;
        if (myProfile == null) return;
        if (playerNameText != null)
        {
            playerNameText.text = myProfile.name;
        }
    }
    #endregion

    #region 버튼 핸들러
    private void OnBackButtonClicked()
    {
        Debug.Log("[LOBBY_UI] Back button clicked - returning to Page1");

        // Only the disconnect is wrapped, so an exception there is logged while the sound and
        // QuitGame still run.
        try
        {
            // 소켓 연결만 끊기 (SocketIOManager는 DontDestroyOnLoad 유지)
            if (SocketIOManager.Instance != null)
            {
                SocketIOManager.Instance.Disconnect();
            }          
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }

        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
        Game_Mgr.Instance.QuitGame();
    }

    #endregion

    #region FALLBACK
    private void ShowError(string message)
    {
        // The loading overlay is always hidden, but the dialog, the keyboard reset and the Error
        // state happen only when errorDialog is assigned.
        HideLoading();
        if (errorDialog != null)
        {
            errorDialog.SetActive(true);
            KeyboardFalse();
            if (errorText != null)
            {
                errorText.text = message;
            }
            SetScreenState(ScreenState.Error);
        }
    }
    private void OnErrorCloseClicked()
    {
        if (errorDialog != null)
        {
            errorDialog.SetActive(false);
        }
        // Always returns to Chat with the input selected, whatever state was active before the
        // error.
        SetScreenState(ScreenState.Chat);
    }
    private void ShowLoading(string message)
    {
        // The screen state becomes Loading only when the overlay is assigned.
        if (loadingOverlay != null)
        {
            loadingOverlay.SetActive(true);
            if (loadingText != null)
            {
                loadingText.text = message;
            }
            SetScreenState(ScreenState.Loading);
        }
    }

    public void HideLoading()
    {
        // Only the overlay is hidden; the screen state is left for the caller to set.
        if (loadingOverlay != null)
        {
            loadingOverlay.SetActive(false);
        }
    }

    /// <summary>
    /// 서버 연결 중 로딩 상태 표시.
    /// </summary>
    public void ShowConnectingLoading()
    {
        // Chat and error are hidden so only the overlay shows; the text comes from the
        // "lobby.connecting" key through Loc.Get.
        if (chatPanel != null)
        {
            chatPanel.SetActive(false);
        }
        if (errorDialog != null)
        {
            errorDialog.SetActive(false);
        }
        ShowLoading(Loc.Get("lobby.connecting"));
    }

    private void OpenKeyboardForInput(KeyboardTarget target)
    {
        // keyboard_online must be assigned; otherwise nothing moves and the keyboard stays closed.
        if (Game_Mgr.Instance.keyboard_online == null)
        {
            Debug.LogError("[LOBBY_UI] keyboard_online is null!");
            return;
        }

        // 타겟별로 keyboard_online에 CustomInputField 설정
        currentKeyboardTarget = target;

        CustomInputField targetField = null;
        if (target == KeyboardTarget.ChatInput)
        {
            targetField = chatInputField?.customInputField;
            // The input moves to the second anchor and the log shrinks to logChatSize[1], leaving
            // the lower screen to the keyboard.
            chatInputField.transform.position = chatInputFieldPos2.position; // 채팅 입력 필드 위치 변경 (2)
            logChat.TryGetComponent(out RectTransform logChatRect);
            logChatRect.sizeDelta = logChatSize[1];
            if (chatScrollRect != null)
            {
                StartCoroutine(ScrollToBottom());
            }
        }

        if (targetField != null)
        {
            // keyboard_online의 customInputField를 타겟 필드로 변경
            Game_Mgr.Instance.keyboard_online.customInputField = targetField;
            // The buffer is cleared and the field focused before the keyboard object is activated,
            // so it opens onto an empty, routed field.
            targetField.ClearBuffer();
            targetField.isFocused = true;
        }
        else
        {
            Debug.LogError($"[LOBBY_UI] CustomInputField is null for target: {target}");
            return;
        }

        // keyboard_online 활성화
        Game_Mgr.Instance.keyboard_online.gameObject.SetActive(true);
        Debug.Log($"[LOBBY_UI] Keyboard opened for: {target}");
    }
    /// <summary>
    /// 키보드가 닫힐 때 호출
    /// </summary>
    public void OnKeyboardOnlineClosed(string inputValue)
    {
        Debug.Log($"[LOBBY_UI] Keyboard closed, target: {currentKeyboardTarget}, value: {inputValue}");
        // Only the chat input target needs cleanup; with None, only the selection highlight is
        // refreshed.
        if (currentKeyboardTarget == KeyboardTarget.ChatInput)
        {
            if (chatInputField?.customInputField != null)
                chatInputField.customInputField.isFocused = false;
            ChatInputFieldPosChange();
            // Hands the send button's object to DelayButtonOnClick, the same route the S key uses
            // to send.
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatSendButton?.gameObject));
            chatInputField?.RefreshDisplay();
        }

        currentKeyboardTarget = KeyboardTarget.None;
        UpdateChatSelectUI();
    }



    /// <summary>
    /// 채팅 입력 필드를 기본 위치로 복원
    /// </summary>
    public void ChatInputFieldPosChange()
    {
        // Restores the first anchor and logChatSize[0]; unlike KeyboardFalse it leaves
        // keyboard_online active and checks no field for null.
        chatInputField.transform.position = chatInputFieldPos1.position; // 채팅 입력 필드 위치 변경 (1)
        logChat.TryGetComponent(out RectTransform logChatRect);
        logChatRect.sizeDelta = logChatSize[0];
        if (chatScrollRect != null)
        {
            StartCoroutine(ScrollToBottom());
        }
        UpdateChatSelectUI();
    }

    public void KeyboardFalse()
    {
        // Every step here is null-checked, so it can run from ShowChatPanel and ShowError however
        // the fields are assigned.
        if (chatInputField != null && chatInputFieldPos1 != null)
            chatInputField.transform.position = chatInputFieldPos1.position; // 채팅 입력 필드 위치 초기화

        if (logChat != null)
        {
            logChat.TryGetComponent(out RectTransform logChatRect);
            if (logChatRect != null)
            {
                logChatRect.sizeDelta = logChatSize[0];
                if (chatScrollRect != null)
                {
                    StartCoroutine(ScrollToBottom());
                }
            }
        }

        // keyboard_online도 비활성화 (화면 하단 검은 상자 제거)
        if (Game_Mgr.Instance?.keyboard_online != null)
        {
            Game_Mgr.Instance.keyboard_online.gameObject.SetActive(false);
        }
    }
    #endregion

    #region 버튼 효과음 및 하이라이트       
    public void OnClickEvent(Vector3 worldpos)
    {
        // A bullet effect is created and faded over 0.5 seconds for every click, including clicks
        // that hit no UI object.
        GameObject hitObj = Define.GetUIName(worldpos);

        //총알 이펙트 생성
        GameObject bullet = Define.CreateBullet(gameObject.transform, worldpos);
        StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(bullet, 0.5f, true));

        if (hitObj == null) return;

        string hitName = hitObj.name;

        // Names are tested by substring in this order and the first match wins; a hit matching
        // none of the four does nothing.
        if (hitName.Contains("chatInputField")) // 채팅 입력 필드 클릭
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatInputField_btn.gameObject));
        }

        else if (hitName.Contains("SendButton")) // 전송 버튼 클릭
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatSendButton.gameObject));
        }

        else if (hitName.Contains("BackButton")) // 뒤로가기 버튼 클릭
        {
            if (backButton != null)
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(backButton.gameObject));
            }
        }

        else if (hitName.Contains("ErrorCloseButton")) // 에러 닫기 버튼 클릭
        {
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(errorCloseButton.gameObject));
        }
    }

    #endregion

    #region 아케이드 키 입력
    public void OnArcadePush(string keys)
    {
        // Keys are dropped in Loading and in any state not listed.
        switch (currentScreenState)
        {
            case ScreenState.Chat:
                HandleChatArcadeInput(keys);
                break;

            case ScreenState.Error:
                HandleErrorArcadeInput(keys);
                break;

            default:
                break;
        }
    }

    // ===== 채팅 화면 입력 =====
    // 버튼: 채팅 입력(L) / 전송(R) / 뒤로가기(D)
    private void HandleChatArcadeInput(string keys)
    {
        // Transitions: from the input, R goes to send and D to back; from send, L goes to the
        // input and D to back; from back, U goes to the input. For example, R at back changes
        // nothing, then U returns to the input.
        if (keys == "L") // 왼쪽 → 채팅 입력
        {
            if (chatSelect == ChatSelectTab.ChatSendButton)
                chatSelect = ChatSelectTab.ChatInput;
        }
        else if (keys == "R") // 오른쪽 → 전송
        {
            if (chatSelect == ChatSelectTab.ChatInput)
                chatSelect = ChatSelectTab.ChatSendButton;
        }
        else if (keys == "D") // 아래 → 뒤로가기
        {
            if (chatSelect is ChatSelectTab.ChatInput or ChatSelectTab.ChatSendButton)
                chatSelect = ChatSelectTab.BackButton;
        }
        else if (keys == "U") // 위 → 이전 버튼
        {
            if (chatSelect == ChatSelectTab.BackButton)
                chatSelect = ChatSelectTab.ChatInput;
        }
        else if (keys == "S") // 선택 직접 실행
        {
            // S runs the current choice and returns before the highlight is redrawn.
            ExecuteChatSelect();
            return;
        }

        // Redrawn after every non-S key, even when the selection did not change.
        UpdateChatSelectUI();
    }
    // ===== 에러 화면 입력 =====

    private void HandleErrorArcadeInput(string keys)
    {
        // 에러 화면은 닫기 버튼만 있으므로 U/D 상관없이 S로 실행
        if (keys == "S")
        {
            // S presses the close button through DelayButtonOnClick, which leads to
            // OnErrorCloseClicked.
            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(errorCloseButton.gameObject));
            return;
        }
        // Any other key just puts the highlight back on the close button.
        UpdateErrorSelectUI();
    }

    // ===== 선택 실행 (현재 선택 탭에 따라 동작) =====
    private void ExecuteChatSelect()
    {
        switch (chatSelect)
        {
            case ChatSelectTab.ChatInput:
                // The input is opened directly here, while the other two choices go through
                // DelayButtonOnClick.
                OpenKeyboardForInput(KeyboardTarget.ChatInput);
                break;
            case ChatSelectTab.ChatSendButton:
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(chatSendButton?.gameObject));
                break;
            case ChatSelectTab.BackButton:
                if (backButton != null)
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(backButton.gameObject));
                break;
        }
    }
    // ===== 채팅 화면 버튼 하이라이트 =====
    private void UpdateChatSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        GameObject target = null;
        switch (chatSelect)
        {
            case ChatSelectTab.ChatInput:   target = chatInputField?.gameObject; break;
            case ChatSelectTab.ChatSendButton: target = chatSendButton?.gameObject; break;
            case ChatSelectTab.BackButton:  target = backButton?.gameObject; break;
        }

        // If the selected object is unassigned, the highlight is hidden instead of left on the old
        // spot.
        if (target != null)
        {
            Img_ButtonSelect.SetActive(true);
            Define.ButtonSelected(Img_ButtonSelect, target, 12.0f, 12.0f);
        }
        else
        {
            Img_ButtonSelect.SetActive(false);
        }
    }

    // ===== 에러 화면 버튼 하이라이트 =====
    private void UpdateErrorSelectUI()
    {
        if (Img_ButtonSelect == null) return;

        Img_ButtonSelect.SetActive(true);
        // The close button is the only target in the Error state.
        Define.ButtonSelected(Img_ButtonSelect, errorCloseButton.gameObject, 12.0f, 12.0f);
    }

    // ===== 화면 전환 =====
    private void SetScreenState(ScreenState newState)
    {
        // Define.ClearBullet runs on every state change, before the new state is stored.
        Define.ClearBullet();
        currentScreenState = newState;
        switch (newState)
        {
            case ScreenState.Chat:
                chatSelect = ChatSelectTab.ChatInput;
                UpdateChatSelectUI();
                break;

            case ScreenState.Error:
                errorSelect = ErrorSelectTab.CloseButton;
                UpdateErrorSelectUI();
                break;

            case ScreenState.Loading:
                // Loading offers no choices, so the highlight is hidden.
                if (Img_ButtonSelect != null) Img_ButtonSelect.SetActive(false);
                break;
        }
    }
    #endregion
}

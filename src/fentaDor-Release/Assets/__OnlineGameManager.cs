/*
 * A single persistent instance follows the socket connection and moves CurrentState through
 * Disconnected, Connecting and Lobby. It raises OnStateChanged only when the state really changes.
 * ConnectToServer starts a connection. When SocketIOManager reports it is connected, the saved
 * player name is sent as a login, and the result decides between Lobby and Disconnected. Four
 * handlers cover a failed reconnect, a failed first connection, a server shutdown and a
 * duplicate-login kick. They hide the lobby UI as needed and show a ConnectionErrorDialog whose
 * confirm button quits the game. Some fall back to setting Define.eNewGameState when no dialog
 * exists.
 */
using System;
using UnityEngine;
using static OnlineDefine;

/// <summary>
/// 온라인 게임 전용 매니저 (게임 진행 로직만)
/// 채팅 로직은 OnlineLobbyManager로 분리됨
/// </summary>
public class OnlineGameManager : MonoBehaviour
{
    public static OnlineGameManager Instance { get; private set; }

    public GameState CurrentState { get; private set; } = GameState.Disconnected;

    public event Action<GameState> OnStateChanged;
    public event Action<string> OnError;

    private void Awake()
    {
        // A second copy destroys its own GameObject and returns before it can overwrite Instance,
        // so the first instance keeps running across scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        SubscribeToEvents();
    }

    private void OnDestroy()
    {
        UnsubscribeFromEvents();
    }

    private void SubscribeToEvents()
    {
        var socketManager = SocketIOManager.Instance;
        // Subscription is tried once, in Start; if SocketIOManager.Instance is null at that
        // moment, no handlers are attached and nothing tries again later.
        if (socketManager == null) return;

        socketManager.OnConnected += HandleConnected;
        socketManager.OnDisconnected += HandleDisconnected;
        socketManager.OnError += HandleError;
        
        // 재연결 실패 콜백 (ConnectionMonitor 네트워크 체크에서 호출)
        socketManager.OnReconnectFailed += HandleReconnectFailed;
        
        // 초기 연결 실패 콜백 (Connect() 타임아웃에서 호출)
        socketManager.OnConnectionFailed += HandleConnectionFailed;
        
        // 서버 종료 콜백
        socketManager.OnServerShutdown += HandleServerShutdown;
        
        // 중복 접속 킥 콜백
        socketManager.OnForceLogout += HandleDuplicateUserKick;
    }

    private void UnsubscribeFromEvents()
    {
        var socketManager = SocketIOManager.Instance;
        if (socketManager == null) return;

        // Each handler added in SubscribeToEvents is removed here, one for one.
        socketManager.OnConnected -= HandleConnected;
        socketManager.OnDisconnected -= HandleDisconnected;
        socketManager.OnError -= HandleError;
        socketManager.OnReconnectFailed -= HandleReconnectFailed;
        socketManager.OnConnectionFailed -= HandleConnectionFailed;
        socketManager.OnServerShutdown -= HandleServerShutdown;
        socketManager.OnForceLogout -= HandleDuplicateUserKick;
    }

    public void ConnectToServer()
    {
        // A connection starts only from Disconnected; a call made while Connecting or in Lobby is
        // ignored, so a second connection is not started.
        if (CurrentState != GameState.Disconnected) return;
        SetState(GameState.Connecting);
        SocketIOManager.Instance.Connect();
    }

    private void HandleConnected()
    {
        Debug.Log("[CHAT] Connected to server");
        
        string playerName = GetSavedPlayerName();
        // On a failed login, OnError is raised with a "Login failed: " prefix before the state
        // returns to Disconnected, so listeners get the error before the state change.
        SocketIOManager.Instance.Login(playerName, (success, error) =>
        {
            if (success)
            {
                SetState(GameState.Lobby);
            }
            else
            {
                OnError?.Invoke("Login failed: " + error);
                SetState(GameState.Disconnected);
            }
        });
    }

    private void HandleDisconnected()
    {
        Debug.Log("[CHAT] Disconnected from server");
        SetState(GameState.Disconnected);
    }

    private void HandleError(string error)
    {
        Debug.LogError($"[CHAT] Error: {error}");
        // Errors are only logged and passed on; CurrentState is left as it is.
        OnError?.Invoke(error);
    }

    private void HandleReconnectFailed(SocketIOManager.ConnectionErrorType errorType)
    {
        Debug.Log($"[CHAT] Reconnect failed: {errorType}");
        // The state is reset before the dialog opens; when there is no dialog, only the game page
        // state is changed.
        SetState(GameState.Disconnected);
        
        // 에러 다이얼로그 표시
        if (ConnectionErrorDialog.Instance != null)
        {
            ConnectionErrorDialog.Instance.Show(errorType, false, onConfirm: () =>
            {
                Game_Mgr.Instance.QuitGame();
            });
        }
        else
        {
            // 다이얼로그가 없으면 HOME으로 폴백
            Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
        }
    }

    private void HandleConnectionFailed(SocketIOManager.ConnectionErrorType errorType)
    {
        Debug.Log($"[CHAT] Initial connection failed: {errorType}");
        SetState(GameState.Disconnected);
        
        // UI 로딩 숨기기
        if (Game_Mgr.Instance?.onlineLobbyUI != null)
        {
            // The loading indicator is hidden before the dialog shows; unlike the reconnect path,
            // nothing happens here when no dialog exists.
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
        }
        
        // 에러 다이얼로그 표시
        if (ConnectionErrorDialog.Instance != null)
        {
            ConnectionErrorDialog.Instance.Show(errorType, isInitialConnection: true, onConfirm: () =>
            {
                Game_Mgr.Instance.QuitGame();
            });
        }
    }

    // 서버 점검으로 인한 처리
    private void HandleServerShutdown(string message)
    {
        Debug.Log($"[CHAT] Server shutdown: {message}");
        SetState(GameState.Disconnected);

        // UI 로딩 숨기기
        if (Game_Mgr.Instance?.onlineLobbyUI != null)
        {
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
            // A shutdown also deactivates the whole lobby UI object, not just its loading
            // indicator.
            Game_Mgr.Instance.onlineLobbyUI.gameObject.SetActive(false);
        }

        // 에러 다이얼로그 표시
        if (ConnectionErrorDialog.Instance != null)
        {
            // The server's message is the dialog body, under a fixed title, with a localized
            // confirm label.
            ConnectionErrorDialog.Instance.Show("Server Maintenance", message, Loc.Get("common.confirm"), onConfirm: () =>
            {
                Game_Mgr.Instance.QuitGame();
            });
        }
        else
        {
            Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
        }
    }

    private void HandleDuplicateUserKick(string message)
    {
        Debug.Log($"[CHAT] Duplicate Connect Detect: {message}");
        if (SocketIOManager.Instance != null)
        {
            // This handler never calls SetState itself; CurrentState changes only through the
            // events that Disconnect raises.
            SocketIOManager.Instance.Disconnect();
        }

        // UI 로딩 숨기기
        if (Game_Mgr.Instance?.onlineLobbyUI != null)
        {
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
            Game_Mgr.Instance.onlineLobbyUI.gameObject.SetActive(false);
            Game_Mgr.Instance.onlineLobbyUI.KeyboardFalse();
        }

        // 에러 다이얼로그 표시
        if (ConnectionErrorDialog.Instance != null)
        {
            ConnectionErrorDialog.Instance.Show("User Connect Error!", Loc.Get("error.DuplicateConnect"), Loc.Get("common.confirm"), onConfirm: () =>
            {             
                Game_Mgr.Instance.QuitGame();
            });
        }
        // Unlike the other handlers, this one moves to the first page whether or not the dialog
        // was shown.
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
    }

    private void SetState(GameState newState)
    {
        // A call with the current state returns early. For example, after a failed login has
        // already set Disconnected, a following HandleDisconnected logs nothing and raises no
        // event.
        if (CurrentState == newState) return;
        Debug.Log($"[CHAT] State: {CurrentState} -> {newState}");
        CurrentState = newState;
        OnStateChanged?.Invoke(newState);
    }
}

/*
 * Runs a Socket.IO client over a raw WebSocket for login, chat and user-list traffic, and reports
 * connection changes through C# events. SocketIOManager builds the socket URL, waits first for the
 * socket to open and then for the namespace CONNECT, and goes back through HandleDisconnect on
 * every failure, which either retries after a delay or checks connectivity and tells the UI.
 * WebSocketConnection owns the ClientWebSocket: it sends queued messages one at a time and hands
 * each complete incoming text message to the manager. Received messages, acks, events and close
 * notices all pass through MainThreadDispatcher, whose Update runs queued actions on Unity's main
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Socket.IO client for game server using WebSocket.
/// Compatible with Socket.IO protocol v3/v4.
/// Login-only version - no game logic.
/// </summary>
public class SocketIOManager : MonoBehaviour
{
    [Header("Server Settings")]
    [SerializeField] private string serverUrl = "http://localhost:3000";
    /// <summary>
    /// Seconds ReconnectRoutine waits before each retry; with the default 2 and 3 attempts, a
    /// dropped link is retried at about 2 s intervals before the failure is reported.
    /// </summary>
    [SerializeField] private float reconnectInterval = 2f;
    /// <summary>
    /// HandleDisconnect keeps retrying while reconnectAttempts is below this value, so 3 allows
    /// three retries before CheckConnectionErrorAndNotify runs.
    /// </summary>
    [SerializeField] private int maxReconnectAttempts = 3;

    public static SocketIOManager Instance { get; private set; }

    // Connection state
    public OnlineDefine.ConnectionState ConnectionState { get; private set; } = OnlineDefine.ConnectionState.Disconnected;
    public bool IsConnected => ConnectionState == OnlineDefine.ConnectionState.Connected;
    public OnlineDefine.PlayerProfile CurrentPlayer { get; private set; }
    
    // Connection error tracking
    public enum ConnectionErrorType
    {
        None,
        InternetError,      // No internet connection
        ServerError         // Cannot reach server
    }
    public ConnectionErrorType LastConnectionError { get; private set; } = ConnectionErrorType.None;

    // WebSocket
    private WebSocketConnection webSocket;
    private int reconnectAttempts = 0;
    private Coroutine reconnectCoroutine;
    /// <summary>
    /// True until the namespace CONNECT arrives; a failure while it is true reports through
    /// OnConnectionFailed instead of retrying.
    /// </summary>
    private bool isInitialConnection = true;
    /// <summary>
    /// Set by server_shutdown and force_logout; while set, HandleDisconnect fires OnDisconnected
    /// but neither retries nor reports an error. Connect clears it.
    /// </summary>
    private bool isServerShutdown = false;

    // Callback tracking for acks
    private Dictionary<int, Action<Dictionary<string, object>>> pendingCallbacks = new Dictionary<int, Action<Dictionary<string, object>>>();
    /// <summary>
    /// Only ever incremented; Emit uses the new value as the ack id, so ids are not reused across
    /// reconnects.
    /// </summary>
    private int callbackId = 0;

    // Session
    private string sessionId;
    /// <summary>
    /// Set only by the namespace CONNECT packet; Emit and the heartbeat loop both stop working when
    /// it is false.
    /// </summary>
    private bool isNamespaceConnected = false;

    // Heartbeat
    private Coroutine heartbeatCoroutine;
    /// <summary>
    /// Seconds between ping_server emits from HeartbeatRoutine.
    /// </summary>
    private const float HEARTBEAT_INTERVAL = 20f;

    // Events - Connection
    public event Action OnConnected;
    public event Action OnDisconnected;
    public event Action<string> OnError;
    public event Action<ConnectionErrorType> OnReconnectFailed;
    public event Action<ConnectionErrorType> OnConnectionFailed;  // Called when initial connection fails (Start screen)
    public event Action<string> OnServerShutdown; // Called when server is shutting down

    // Events - Chat
    public event Action<int, string, string, long> OnChatMessageReceived; // playerId, playerName, message, timestamp
    public event Action<List<OnlineDefine.ChatUser>> OnUserListUpdated;

    // Events - Auth
    public event Action<string> OnForceLogout; // Reason for forced logout

    private void Awake()
    {
        // Keeps a single manager: a later copy, for example from a reloaded scene, destroys its
        // own GameObject, and the first instance survives scene loads.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy()
    {
        // Stops the reconnect and heartbeat coroutines and closes the socket, so no callback
        // reaches a destroyed component.
        Disconnect();
    }
    #region Connection Management

    /// <summary>
    /// Connect to the Socket.IO server
    /// </summary>
    public void Connect()
    {
        // Reconnecting is not in this guard, so calling Connect while a retry is pending starts a
        // fresh attempt and resets the attempt counter.
        if (ConnectionState == OnlineDefine.ConnectionState.Connecting || ConnectionState == OnlineDefine.ConnectionState.Connected)
            return;

        Debug.Log($"[SOCKET] Connecting to {serverUrl}");
        ConnectionState = OnlineDefine.ConnectionState.Connecting;
        isNamespaceConnected = false;
        // A connect started by the user counts as initial again, so if it fails the error is
        // reported rather than retried.
        isInitialConnection = true;
        isServerShutdown = false;
        reconnectAttempts = 0;
        LastConnectionError = ConnectionErrorType.None;  // Reset error type
        StartCoroutine(ConnectRoutine());
    }

    private IEnumerator ConnectRoutine()
    {
        // A new engine.io OPEN packet supplies the next session id; a stale one is dropped.
        sessionId = null;

        // Close existing connection
        if (webSocket != null)
        {
            // Closing the old socket before the new one exists stops two sockets from feeding
            // HandleMessage.
            webSocket.Close();
            webSocket = null;
        }

        // Build WebSocket URL for Socket.IO
        var wsUrl = serverUrl.Replace("http://", "ws://").Replace("https://", "wss://");
        var url = wsUrl + "/socket.io/?EIO=3&transport=websocket";

        // The local copy lets onClose tell whether this socket is still the current one after
        // later attempts replace webSocket.
        var connection = webSocket = new WebSocketConnection();
        bool connected = false;
        bool connectionAttemptDone = false;

        // Connect using coroutine
        StartCoroutine(webSocket.Connect(url,
            onOpen: () =>
            {
                connected = true;
                connectionAttemptDone = true;

                // Runs as soon as the socket opens, before the namespace handshake, and shows a
                // dialog whose text comes from the localisation keys; confirming it hides the
                // dialog.
                if (ConnectionErrorDialog.Instance != null)
                {
                    ConnectionErrorDialog.Instance.Show("ALART", Loc.Get("notice.CleanChat"), Loc.Get("common.confirm"), () =>
                    {
                        ConnectionErrorDialog.Instance.Hide();
                    });
                }
            },
            onMessage: (msg) => HandleMessage(msg),
            onError: (error) =>
            {
                Debug.LogError($"[SOCKET] Error: {error}");
                // onOpen is not called in this case, so connected stays false and the code below
                // treats the attempt as failed.
                connectionAttemptDone = true;  // Connection attempt finished with error
            },
            onClose: () =>
            {
                // A socket closed by a newer connection attempt no longer speaks for this manager
                if (webSocket == connection)
                    HandleDisconnect();
            }
        ));

        // Wait for connection to established (with timeout)
        float timeout = 10f;
        // Polls in 0.1 s steps; about 10 s pass before the wait gives up on the open/error
        // callback.
        while (!connectionAttemptDone && timeout > 0)
        {
            yield return new WaitForSeconds(0.1f);
            timeout -= 0.1f;
        }

        // Check if connection failed
        if (!connected)
        {
            // A failed or timed-out open goes through the same path as a dropped connection, so
            // retries and error reporting stay in one place.
            HandleDisconnect();
            yield break;
        }
        // Wait for namespace connection (with timeout)
        float nsTimeout = 5f;
        // The socket is open, but the session counts as connected only after the server answers
        // the "40" namespace request sent from HandleMessage.
        while (!isNamespaceConnected && nsTimeout > 0)
        {
            yield return new WaitForSeconds(0.1f);
            nsTimeout -= 0.1f;
        }

        if (!isNamespaceConnected)
        {
            // Close the open socket, so that a late namespace reply cannot mark it connected
            webSocket?.Close();
            // Clearing the field also makes the closed socket's onClose fail the identity check,
            // so HandleDisconnect runs only once for this failure.
            webSocket = null;
            HandleDisconnect();
        }
    }

    /// <summary>
    /// Disconnect from server
    /// </summary>
    public void Disconnect()
    {
        // Stops any scheduled retry first, so a deliberate disconnect is not followed by an
        // automatic reconnect.
        if (reconnectCoroutine != null)
        {
            StopCoroutine(reconnectCoroutine);
            reconnectCoroutine = null;
        }

        StopHeartbeat();

        if (webSocket != null)
        {
            webSocket.Close();
            webSocket = null;
        }

        // Connecting and Reconnecting also count here, so OnDisconnected fires if the user cancels
        // an attempt still in progress.
        var wasConnected = ConnectionState != OnlineDefine.ConnectionState.Disconnected;
        ConnectionState = OnlineDefine.ConnectionState.Disconnected;
        isNamespaceConnected = false;
        // Unlike HandleDisconnect, a deliberate disconnect also forgets the logged-in player and
        // the session id.
        CurrentPlayer = null;
        sessionId = null;

        if (wasConnected)
            OnDisconnected?.Invoke();
    }

    private void HandleDisconnect()
    {
        // Makes repeated failure signals for the same loss, such as the timeout path and a late
        // onClose, do nothing after the first.
        if (ConnectionState == OnlineDefine.ConnectionState.Disconnected)
            return;

        StopHeartbeat();

        ConnectionState = OnlineDefine.ConnectionState.Disconnected;
        isNamespaceConnected = false;

        // Requests still waiting for their ack fail (as Emit fails them when not connected)
        var unanswered = new List<Action<Dictionary<string, object>>>(pendingCallbacks.Values);
        // The callbacks are copied and the dictionary cleared before any is invoked, so a callback
        // that emits again cannot change the collection during the loop.
        pendingCallbacks.Clear();
        foreach (var callback in unanswered)
            callback?.Invoke(null);

        OnDisconnected?.Invoke();

        // Don't reconnect if server is shutting down
        if (isServerShutdown)
        {
            return;
        }

        // If this was the initial connection attempt (Start screen), check error and show error dialog
        if (isInitialConnection)
        {
            // The first connection never retries: it goes straight to the connectivity check and
            // OnConnectionFailed.
            StartCoroutine(CheckConnectionErrorAndNotify(isInitial: true));
            return;
        }

        // Example with the default of 3: after failures the counter reads 1, 2 and 3 as
        // ReconnectRoutine raises it, and the fourth failure sees 3, which is not below 3, so the
        // error is reported.
        if (reconnectAttempts < maxReconnectAttempts)
        {
            reconnectCoroutine = StartCoroutine(ReconnectRoutine());
        }
        else
        {
            // Failed to reconnect after max attempts - check error type
            StartCoroutine(CheckConnectionErrorAndNotify(isInitial: false));
        }
    }

    private IEnumerator ReconnectRoutine()
    {
        // The counter rises before the wait, so HandleDisconnect compares it against the limit
        // even when this attempt fails.
        reconnectAttempts++;
        ConnectionState = OnlineDefine.ConnectionState.Reconnecting;

        yield return new WaitForSeconds(reconnectInterval);

        // A Disconnect or Connect call during the wait changes the state, and this retry is then
        // skipped.
        if (ConnectionState == OnlineDefine.ConnectionState.Reconnecting)
        {
            isInitialConnection = false; // Mark as reconnection attempt
            // Runs ConnectRoutine as a nested coroutine, so the check below happens only after the
            // open and namespace waits have ended.
            yield return ConnectRoutine();
            
            // A failed attempt has gone through HandleDisconnect, which tries again or, after the last, notifies the user
            if (ConnectionState == OnlineDefine.ConnectionState.Connected)
            {
                // Reconnection successful, reset counter
                reconnectAttempts = 0;
            }
        }
    }

    /// <summary>
    /// Check connection error type (internet vs server) and notify user
    /// </summary>
    /// <param name="isInitial">True if this is the initial connection (Start screen), false if reconnection (Hall screen)</param>
    private IEnumerator CheckConnectionErrorAndNotify(bool isInitial)
    {
        // Test internet connectivity by pinging a reliable external site
        var pingRequest = new UnityWebRequest("https://www.google.com", "HEAD");
        // A HEAD request with a 5 s timeout to an external HTTPS site is enough to tell whether
        // the device can reach the internet at all.
        pingRequest.timeout = 5;
        
        yield return pingRequest.SendWebRequest();
        
        // Reaching the outside site while the game server failed points to the server; failing
        // both points to the device's connection.
        bool hasInternet = pingRequest.result == UnityWebRequest.Result.Success;
        pingRequest.Dispose();
        
        // Determine error type
        LastConnectionError = hasInternet ? ConnectionErrorType.ServerError : ConnectionErrorType.InternetError;
        
        // Fire appropriate event on main thread
        MainThreadDispatcher.Enqueue(() =>
        {
            if (isInitial)
            {
                // The initial connection and exhausted retries raise different events, so the
                // start screen and the in-game screens can react separately.
                OnConnectionFailed?.Invoke(LastConnectionError);
            }
            else
            {
                OnReconnectFailed?.Invoke(LastConnectionError);
            }
        });

        // This runs right away, while the event above runs on a later dispatcher Update.
        Game_Mgr.Instance.loadingPageController.Hide();
    }
    #endregion

    #region Message Handling

    private void HandleMessage(string message)
    {
        // Engine.io's first character gives the packet type, and for type 4 (message) the second
        // gives the Socket.IO type. "40" and "42" do not start with 0, 2 or 3, so the checks below
        // do not clash.
        if (string.IsNullOrEmpty(message)) return;

        // Engine.io packet types
        if (message.StartsWith("0")) // OPEN
        {
            var data = message.Substring(1);
            // The OPEN payload is JSON carrying "sid"; if that cannot be read, "40" is never sent
            // and ConnectRoutine's 5 s namespace wait runs out.
            var sid = ParseSessionId(data);
            if (!string.IsNullOrEmpty(sid))
            {
                sessionId = sid;
                Send("40"); // Connect to namespace
            }
        }
        else if (message.StartsWith("2")) // PING
        {
            // The engine.io ping from the server is answered with a pong, which keeps the server
            // from closing the socket.
            Send("3"); // PONG
        }
        else if (message.StartsWith("3")) // PONG
        {
            // Server responded to ping
        }
        else if (message.StartsWith("40")) // CONNECT (namespace)
        {
            // Ignores a repeated namespace CONNECT, so OnConnected and the heartbeat start only
            // once per session.
            if (isNamespaceConnected) return;

            isNamespaceConnected = true;
            ConnectionState = OnlineDefine.ConnectionState.Connected;
            // A successful connect restores the full retry budget for the next drop.
            reconnectAttempts = 0;
            isInitialConnection = false; // After successful connection, mark as not initial
            LastConnectionError = ConnectionErrorType.None;  // Reset error on successful connection

            // Dispatch to main thread since this is called from WebSocket thread
            MainThreadDispatcher.Enqueue(() =>
            {
                StartHeartbeat();
                OnConnected?.Invoke();
            });
        }
        else if (message.StartsWith("42")) // EVENT
        {
            // For example 42["chat_message_received",{...}] is passed on as the JSON array after
            // the "42" prefix.
            ProcessEvent(message.Substring(2));
        }
        else if (message.StartsWith("43")) // ACK
        {
            ProcessAck(message.Substring(2));
            // Every ack, whatever its id and whether or not a callback matched, hides the lobby
            // UI's loading indicator.
            Game_Mgr.Instance.onlineLobbyUI.HideLoading();
        }
    }

    private string ParseSessionId(string json)
    {
        try
        {
            // Any parse problem, a missing "sid" or a non-object payload gives null, and the
            // caller then skips the namespace request.
            var dict = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
            if (dict != null && dict.TryGetValue("sid", out object sid))
            {
                return sid.ToString();
            }
        }
        catch { }
        return null;
    }

    private void ProcessEvent(string jsonData)
    {
        try
        {
            // Socket.IO event format: ["eventName", data]
            var arr = MiniJSON.Json.Deserialize(jsonData) as List<object>;
            if (arr == null || arr.Count < 1) return;

            string eventName = arr[0].ToString();
            // If the second element is not a JSON object, handlers get null and each checks for
            // it.
            Dictionary<string, object> eventData = arr.Count > 1 ? arr[1] as Dictionary<string, object> : null;

            // Route events to main thread for Unity API safety
            MainThreadDispatcher.Enqueue(() => HandleEvent(eventName, eventData));
        }
        catch (Exception ex)
        {
            Debug.LogError($"[SOCKET] Error processing event: {ex.Message}");
        }
    }

    private void HandleEvent(string eventName, Dictionary<string, object> data)
    {
        // Event names not listed here are dropped without notice.
        switch (eventName)
        {
            // Chat events
            case "chat_message_received":
                HandleChatMessageReceived(data);
                break;
            case "user_list_updated":
                HandleUserListUpdated(data);
                break;
            
            // Server events
            case "server_shutdown":
                HandleServerShutdown(data);
                break;
            case "server_ping":
                // The reply is sent with Send rather than Emit, so it has no ack id and goes out
                // even before the namespace flag is set.
                Send("42[\"client_pong\"]");
                break;

            case "force_logout":
                HandleForceLogout(data);
                break;
        }
    }
    #endregion

    #region Event Handlers

    private void HandleChatMessageReceived(Dictionary<string, object> data)
    {
        if (data == null) return;
        // playerId must be present; the other fields fall back to an empty string or 0.
        var playerId = Convert.ToInt32(data["playerId"]);
        var playerName = data.TryGetValue("playerName", out var name) ? name.ToString() : "";
        var message = data.TryGetValue("message", out var msg) ? msg.ToString() : "";
        var timestamp = data.TryGetValue("timestamp", out var ts) ? Convert.ToInt64(ts) : 0;

        OnChatMessageReceived?.Invoke(playerId, playerName, message, timestamp);
    }

    private void HandleUserListUpdated(Dictionary<string, object> data)
    {
        if (data == null) return;
        var users = new List<OnlineDefine.ChatUser>();

        // A missing or malformed "users" field still raises OnUserListUpdated, with an empty list.
        if (data.TryGetValue("users", out object usersObj))
        {
            var usersList = usersObj as List<object>;
            if (usersList != null)
            {
                foreach (var u in usersList)
                {
                    var userDict = u as Dictionary<string, object>;
                    if (userDict != null)
                    {
                        users.Add(OnlineDefine.ChatUser.FromDictionary(userDict));
                    }
                }
            }
        }

        OnUserListUpdated?.Invoke(users);
    }

    private void HandleServerShutdown(Dictionary<string, object> data)
    {
        var message = "Server is shutting down";
        if (data != null && data.TryGetValue("message", out var msgObj))
        {
            message = msgObj.ToString();
        }
        
        // Set shutdown flag to prevent reconnection attempts
        isServerShutdown = true;
        
        OnServerShutdown?.Invoke(message);
    }

    private void HandleForceLogout(Dictionary<string, object> data)
    {
        var reason = "UNKNOWN";
        if (data != null && data.TryGetValue("reason", out var msgObj))
        {
            reason = msgObj.ToString();
        }

        // Uses the shutdown flag as well, so the disconnect that follows a forced logout is not
        // retried.
        isServerShutdown = true;
        CurrentPlayer = null;
        
        OnForceLogout?.Invoke(reason);
    }
    #endregion

    #region Acknowledgment Handling

    private void ProcessAck(string ackData)
    {
        try
        {
            // An ack body is the id followed by a JSON array: "17[{\"success\":true}]" gives idEnd
            // 2, id 17, and the first array element as the response.
            var idEnd = ackData.IndexOf('[');
            if (idEnd < 0) return;

            // A bad id throws FormatException, which is caught below and logged.
            var id = int.Parse(ackData.Substring(0, idEnd));
            var arr = MiniJSON.Json.Deserialize(ackData.Substring(idEnd)) as List<object>;
            if (arr == null || arr.Count < 1) return;

            var responseData = arr[0] as Dictionary<string, object>;

            // An ack whose id has no waiting callback, because it already ran or was failed by
            // HandleDisconnect, is ignored.
            if (pendingCallbacks.TryGetValue(id, out var callback))
            {
                // Removed before dispatch so that each callback runs at most once.
                pendingCallbacks.Remove(id);
                // Invoke callback on main thread since it involves UI operations
                MainThreadDispatcher.Enqueue(() => callback?.Invoke(responseData));
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"[SOCKET] Ack error: {ex.Message}");
        }
    }
    #endregion

    #region Emit Methods

    private void Send(string message)
    {
        // Does nothing when no socket exists; otherwise the message goes into
        // WebSocketConnection's send queue.
        webSocket?.Send(message);
    }

    private void Emit(string eventName, object data, Action<Dictionary<string, object>> callback = null)
    {
        if (!isNamespaceConnected)
        {
            // A request made before the namespace is connected fails at once with a null response,
            // the same as one cut off by a disconnect.
            callback?.Invoke(null);
            return;
        }

        var arr = new List<object> { eventName };
        if (data != null) arr.Add(data);

        var json = MiniJSON.Json.Serialize(arr);

        if (callback != null)
        {
            // With an ack id the packet becomes for example 421["login",{...}], and the server's
            // reply then arrives as 431[...].
            var id = ++callbackId;
            pendingCallbacks[id] = callback;
            Send($"42{id}{json}");
        }
        else
        {
            Send($"42{json}");
        }
    }
    #endregion

    #region Socket Events (Client -> Server)

    /// <summary>
    /// Login to game server
    /// </summary>
    public void Login(string playerID, Action<bool, string> callback)
    {
        Emit("login", new Dictionary<string, object>
        {
            { "deviceId", OnlineDefine.GetDeviceId() },
            { "playerID", playerID },
        }, response =>
        {
            // Success needs a response with a truthy "success" field; null, a missing field or
            // false all go to the failure branch.
            if (response != null && response.TryGetValue("success", out object success) && Convert.ToBoolean(success))
            {
                if (response.TryGetValue("player", out object playerObj))
                {
                    var playerDict = playerObj as Dictionary<string, object>;
                    if (playerDict != null)
                    {
                        CurrentPlayer = OnlineDefine.PlayerProfile.FromDictionary(playerDict);
                        OnlineDefine.SavePlayerName(CurrentPlayer.name);
                    }
                }

                // Load chat history
                if (response.TryGetValue("chatHistory", out object historyObj))
                {
                    var historyList = historyObj as List<object>;
                    if (historyList != null)
                    {
                        // Stored history is replayed through OnChatMessageReceived before the
                        // login callback runs, so listeners see old messages as if they had just
                        // arrived.
                        foreach (var msgObj in historyList)
                        {
                            var msgDict = msgObj as Dictionary<string, object>;
                            if (msgDict != null)
                            {
                                var playerId = Convert.ToInt32(msgDict["playerId"]);
                                var playerName = msgDict.TryGetValue("playerName", out var name) ? name.ToString() : "";
                                var message = msgDict.TryGetValue("message", out var msg) ? msg.ToString() : "";
                                var timestamp = msgDict.TryGetValue("timestamp", out var ts) ? Convert.ToInt64(ts) : 0;

                                OnChatMessageReceived?.Invoke(playerId, playerName, message, timestamp);
                            }
                        }
                    }
                }

                callback?.Invoke(true, null);
            }
            else
            {
                // The server's "error" text is used when present; otherwise the caller gets "Login
                // failed".
                string error = (response != null && response.TryGetValue("error", out object err)) ? err.ToString() : "Login failed";
                callback?.Invoke(false, error);
            }
        });
    }

    /// <summary>
    /// Send chat message
    /// </summary>
    public void SendChatMessage(string message, Action<bool> callback)
    {
        Emit("send_chat_message", new Dictionary<string, object>
        {
            { "message", message }
        }, response =>
        {
            // A failure from Emit, from a disconnect or from the server all come back as false.
            bool success = response != null && response.TryGetValue("success", out object s) && Convert.ToBoolean(s);
            callback?.Invoke(success);
        });
    }

    /// <summary>
    /// Get list of online users
    /// </summary>
    public void GetUserList(Action<bool, List<OnlineDefine.ChatUser>> callback)
    {
        Emit("get_user_list", null, response =>
        {
            if (response != null && response.TryGetValue("success", out object success) && Convert.ToBoolean(success))
            {
                var users = new List<OnlineDefine.ChatUser>();
                if (response.TryGetValue("users", out object usersObj))
                {
                    var usersList = usersObj as List<object>;
                    if (usersList != null)
                    {
                        foreach (var u in usersList)
                        {
                            var userDict = u as Dictionary<string, object>;
                            if (userDict != null)
                            {
                                users.Add(OnlineDefine.ChatUser.FromDictionary(userDict));
                            }
                        }
                    }
                }
                callback?.Invoke(true, users);
            }
            else
            {
                // The list is null on failure, so callers must check the flag before using it.
                callback?.Invoke(false, null);
            }
        });
    }

    /// <summary>
    /// Ping server to check latency
    /// </summary>
    public void PingServer(Action<float> callback)
    {
        long clientTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        Emit("ping_server", new Dictionary<string, object>
        {
            { "clientTime", clientTime }
        }, response =>
        {
            long responseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Half the round trip: sent at 1000 ms and answered at 1080 ms gives 40 ms. The
            // callback also runs with a null response, so a failed ping still reports a number.
            float latency = (responseTime - clientTime) / 2f;
            callback?.Invoke(latency);
        });
    }
    #endregion

    #region Heartbeat

    private void StartHeartbeat()
    {
        // Stopping any running loop first means a second CONNECT or a restart never leaves two
        // heartbeats going.
        StopHeartbeat();
        heartbeatCoroutine = StartCoroutine(HeartbeatRoutine());
    }

    private void StopHeartbeat()
    {
        if (heartbeatCoroutine != null)
        {
            StopCoroutine(heartbeatCoroutine);
            heartbeatCoroutine = null;
        }
    }

    private IEnumerator HeartbeatRoutine()
    {
        // Send client heartbeat periodically
        while (isNamespaceConnected)
        {
            yield return new WaitForSeconds(HEARTBEAT_INTERVAL);
            
            // Checked again after the wait, since the connection may have dropped while waiting.
            if (!isNamespaceConnected) break;
            
            // Send ping to server
            PingServer(latency =>
            {
            });
        }
    }
    #endregion
}
/// <summary>
/// Simple WebSocket wrapper for Unity
/// </summary>
public class WebSocketConnection
{
    /// <summary>
    /// Replaced on every Connect and set to null by Close; the send and receive loops check it
    /// before each step.
    /// </summary>
    private ClientWebSocket socket;
    /// <summary>
    /// Cancelled by Close, which ends a pending receive or send.
    /// </summary>
    private CancellationTokenSource cts;
    private Action<string> onMessage;
    private Action onClose;
    
    // Send queue to serialize sends (WebSocket only allows one send at a time)
    private Queue<string> sendQueue = new Queue<string>();
    /// <summary>
    /// Guards sendQueue and isSending, which Send, ProcessSendQueue and Close all change.
    /// </summary>
    private object sendLock = new object();
    /// <summary>
    /// True while a ProcessSendQueue loop owns the socket's send side; Send starts a new loop only
    /// when it is false.
    /// </summary>
    private bool isSending = false;

    /// <summary>
    /// A coroutine that waits frame by frame for ConnectAsync, then reports through exactly one of
    /// onOpen or onError.
    /// </summary>
    public IEnumerator Connect(string url, Action onOpen, Action<string> onMessage, Action<string> onError, Action onClose)
    {
        this.onMessage = onMessage;
        this.onClose = onClose;

        // Clear any pending sends
        lock (sendLock)
        {
            // Messages queued for the previous socket are dropped so they never go to the new one.
            sendQueue.Clear();
            isSending = false;
        }
        
        socket = new ClientWebSocket();
        cts = new CancellationTokenSource();

        var connectTask = socket.ConnectAsync(new Uri(url), cts.Token);

        // Wait for connection
        while (!connectTask.IsCompleted)
        {
            yield return null;
        }

        if (connectTask.IsFaulted)
        {
            // The first inner exception gives the real socket error message; without one the text
            // "Connection failed" is used.
            onError?.Invoke(connectTask.Exception?.InnerException?.Message ?? "Connection failed");
            yield break;
        }

        if (socket.State == WebSocketState.Open)
        {
            onOpen?.Invoke();
            // The receive loop starts only after onOpen, so the manager's connected flag is set
            // before any message can arrive.
            StartReceiveLoop();
        }
        else
        {
            onError?.Invoke("Failed to open WebSocket");
        }
        // Runs on open and on a not-open state, but not after a faulted connect, which has already
        // returned above.
        Game_Mgr.Instance.loadingPageController.Hide();
    }

    private async void StartReceiveLoop()
    {
        // Frames larger than 4096 bytes arrive in pieces, and the pieces are joined in
        // messageBuffer until EndOfMessage.
        var buffer = new byte[4096];
        var messageBuffer = new List<byte>();

        try
        {
            while (socket != null && socket.State == WebSocketState.Open)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cts.Token);

                if (result.MessageType == WebSocketMessageType.Close)
                    break;

                messageBuffer.AddRange(new ArraySegment<byte>(buffer, 0, result.Count));

                if (result.EndOfMessage)
                {
                    // Decoding only the complete message keeps a multi-byte UTF-8 character that
                    // is split across reads intact.
                    string message = Encoding.UTF8.GetString(messageBuffer.ToArray());
                    messageBuffer.Clear();

                    // Dispatch to main thread for Unity API safety
                    MainThreadDispatcher.Enqueue(() => onMessage?.Invoke(message));
                }
            }
        }
        catch (Exception)
        {
            // Connection closed or error
        }
        finally
        {
            // Dispatch close event to main thread
            MainThreadDispatcher.Enqueue(() => onClose?.Invoke());
        }
    }

    /// <summary>
    /// Queue a message to be sent. Messages are sent sequentially to avoid WebSocket state errors.
    /// </summary>
    public void Send(string message)
    {
        lock (sendLock)
        {
            sendQueue.Enqueue(message);
            // lock is re-entrant on one thread, so ProcessSendQueue can take sendLock again here
            // while Send still holds it.
            if (!isSending)
            {
                isSending = true;
                // async void: the first message starts sending right away, and later Send calls
                // only enqueue until the loop drains the queue.
                ProcessSendQueue();
            }
        }
    }
    
    /// <summary>
    /// Process queued messages one at a time.
    /// </summary>
    private async void ProcessSendQueue()
    {
        while (true)
        {
            string message;
            lock (sendLock)
            {
                if (sendQueue.Count == 0)
                {
                    // Clearing the flag under the same lock as the empty check means a message
                    // that Send queues at this moment starts a new loop.
                    isSending = false;
                    return;
                }
                message = sendQueue.Dequeue();
            }
            
            // If the socket is gone or not open, the dequeued message and the rest of the queue
            // are dropped in the cleanup below.
            if (socket == null || socket.State != WebSocketState.Open)
            {
                break;
            }
            
            try
            {
                var bytes = Encoding.UTF8.GetBytes(message);
                // Awaiting each send before taking the next keeps to ClientWebSocket's rule of one
                // outstanding send at a time.
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, cts.Token);
            }
            catch (Exception)
            {
                // Send failed, clear queue and mark as not sending
                lock (sendLock)
                {
                    // After a failed send the whole queue is discarded, and the next Send call
                    // starts again from an empty queue.
                    isSending = false;
                    sendQueue.Clear();
                }
                return;
            }
        }
        
        lock (sendLock)
        {
            isSending = false;
            sendQueue.Clear();
        }
    }

    public void Close()
    {
        try
        {
            // Clear send queue first
            lock (sendLock)
            {
                sendQueue.Clear();
                // Resetting the flag lets a later Connect and Send start a new send loop.
                isSending = false;
            }
            
            // Cancelling first ends any pending ReceiveAsync, so the receive loop leaves and
            // queues its onClose.
            cts?.Cancel();
            if (socket != null && socket.State == WebSocketState.Open)
            {
                // The close handshake is started but not awaited, and the socket is disposed right
                // after.
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Closing", CancellationToken.None);
            }
            socket?.Dispose();
        }
        catch { }
        // Set to null even if the block above threw, so later Send and loop checks see no socket.
        socket = null;
    }
}
/// <summary>
/// Helper to dispatch callbacks on the main Unity thread
/// </summary>
public class MainThreadDispatcher : MonoBehaviour
{
    /// <summary>
    /// Static and shared by all callers; both the producers and Update lock on this queue.
    /// </summary>
    private static readonly Queue<Action> actionQueue = new Queue<Action>();
    private static MainThreadDispatcher instance;

    private void Awake()
    {
        // A second dispatcher destroys itself. When Enqueue creates one, AddComponent runs this
        // Awake while instance is still null, so the new one registers itself here.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        lock (actionQueue)
        {
            // Actions queued by an action run in the same Update, because the lock is re-entrant
            // on the main thread.
            while (actionQueue.Count > 0)
            {
                // An action that throws leaves this loop, and any actions after it wait for the
                // next Update.
                actionQueue.Dequeue()?.Invoke();
            }
        }
    }

    /// <summary>
    /// Enqueue an action to be executed on the main thread
    /// </summary>
    public static void Enqueue(Action action)
    {
        // Creates a persistent dispatcher on first use, so callers need none in the scene.
        if (instance == null)
        {
            // Auto-create if doesn't exist
            var go = new GameObject("MainThreadDispatcher");
            instance = go.AddComponent<MainThreadDispatcher>();
        }

        lock (actionQueue)
        {
            actionQueue.Enqueue(action);
        }
    }
    public void OnApplicationQuit()
    {
        if (instance != null)
        {
            // Destroys the dispatcher's GameObject on quit; the static field still refers to it
            // after that.
            Destroy(gameObject);
        }
    }
}

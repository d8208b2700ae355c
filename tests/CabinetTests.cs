/*
 * Runs whole-cabinet tests on a simulated Android board against a separate chat server process.
 * ChatServer starts that server on a free loopback port and waits for its "listening" line. Peer
 * is a raw Socket.IO WebSocket client that plays an operator or another cabinet. Each test builds
 * the scene through Start or ToLobby, feeds board messages through CabinetScene.Uart, and steps
 * the engine with Until or Wait. It then checks dialog and chat text, name colours, the keypad
 * selection, and the plugin calls written to the console, which Printed collects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The chat server stand-in (stubs/ChatServer), started on a free loopback port.</summary>
sealed class ChatServer : IDisposable
{
    public readonly string Url = "http://127.0.0.1:" + FreePort();
    readonly Process process;

    /// <summary>
    /// Blocks until the server's output shows it is listening, so a test never connects before the
    /// socket is bound.
    /// </summary>
    public ChatServer()
    {
        var listening = new TaskCompletionSource();
        // Runs the server DLL from the test output folder through dotnet. It passes Url with a
        // trailing slash as the only argument and redirects stdout so it can be watched.
        process = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "ChatServer.dll")}\" {Url}/") { RedirectStandardOutput = true } };
        // e.Data is null when the stream closes, which "== true" turns into false. TrySetResult
        // keeps a repeated line from throwing.
        process.OutputDataReceived += (_, e) => { if (e.Data?.StartsWith("Chat server listening") == true) listening.TrySetResult(); };
        process.Start();
        process.BeginOutputReadLine();
        Assert.True(listening.Task.Wait(TimeSpan.FromSeconds(30)), "the chat server did not start");
    }

    /// <summary>
    /// Binding port 0 lets the OS pick an unused loopback port. The listener is stopped at once, so
    /// only the number is kept for the server to bind later.
    /// </summary>
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Calls the C library's kill directly. Signal 15 is SIGTERM, which lets the server announce
    /// its shutdown, whereas Process.Kill on Unix sends SIGKILL.
    /// </summary>
    [DllImport("libc", EntryPoint = "kill")] static extern int Signal(int pid, int sig);
    /// <summary>SIGTERM, as an operator stops it: it tells everyone server_shutdown.</summary>
    public void Stop() => Signal(process.Id, 15);

    public void Dispose()
    {
        // After Stop the process may already have exited, so Kill is only tried while it still
        // runs.
        if (!process.HasExited) process.Kill();
        process.Dispose();
    }
}

/// <summary>Another client of the chat server (an operator or a second cabinet), speaking Socket.IO 2 as the cabinet does.</summary>
sealed class Peer : IDisposable
{
    readonly ClientWebSocket ws = new ClientWebSocket();
    int ack;

    /// <summary>
    /// Follows the Engine.IO 3 handshake: it waits for the "0" open packet, then sends "40" to join
    /// the default namespace. It returns only once login has been acknowledged.
    /// </summary>
    public Peer(string url, string deviceId, string playerId)
    {
        ws.ConnectAsync(new Uri(url.Replace("http://", "ws://") + "/socket.io/?EIO=3&transport=websocket"), CancellationToken.None).Wait();
        Expect("0");
        Send("40");
        Emit("login", new { deviceId, playerID = playerId });
    }

    /// <summary>Sends an event and waits for its ack.</summary>
    public void Emit(string name, object data)
    {
        // A packet is "42", the ack id, then the JSON array [name, data]. Login takes ack 1, so a
        // Peer's first Say sends 422["send_chat_message",{"message":...}] and waits for "432[".
        Send($"42{++ack}" + JsonSerializer.Serialize(new object[] { name, data }));
        Expect("43" + ack + "[");
    }
    public void Say(string message) => Emit("send_chat_message", new { message });

    void Send(string text) => ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    /// <summary>
    /// Reads frames and drops every one whose text does not start with prefix, such as broadcasts
    /// and pings.
    /// </summary>
    void Expect(string prefix)
    {
        var buf = new byte[65536];
        while (true)
        {
            // Each receive gets its own 10 s timeout. An expired one surfaces as an exception from
            // Result and fails the test.
            var r = ws.ReceiveAsync(buf, new CancellationTokenSource(10000).Token).Result;
            if (Encoding.UTF8.GetString(buf, 0, r.Count).StartsWith(prefix)) return;
        }
    }

    public void Dispose() => ws.Dispose();
}

/// <summary>The cabinet through its scene (example/CabinetScene), as the Android board runs it.</summary>
public class CabinetTests : WorldTest, IDisposable
{
    /// <summary>
    /// These are the chat name colours the lobby test expects: green for the cabinet's own user,
    /// red for the admin and gold for any other user.
    /// </summary>
    static readonly Color Green = new Color(0.047f, 1f, 0f), Red = new Color(1f, 0f, 0f), Gold = new Color(1f, 0.843f, 0f);
    readonly TextWriter console = Console.Out;
    readonly StringWriter printed = new StringWriter();
    CabinetScene scene;

    /// <summary>
    /// All console output from this point, the engine's plugin calls included, goes into printed
    /// until Dispose restores the old writer.
    /// </summary>
    public CabinetTests() => Console.SetOut(TextWriter.Synchronized(printed));

    public new void Dispose()
    {
        Console.SetOut(console);
        base.Dispose();
    }

    string Printed { get { lock (printed) return printed.ToString(); } }

    /// <summary>Frames at about real speed (the network and the internet check run on the wall clock).</summary>
    static void Until(Func<bool> done, double seconds = 20)
    {
        // The limit is wall-clock time, 20 s by default. Each pass advances game time by 0.02 s
        // and sleeps 10 ms so the network threads get real time to answer.
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "condition not met in time");
            EngineHost.Step(0.02f);
            Thread.Sleep(10);
        }
    }
    /// <summary>
    /// end is fixed once from game time. Wait(0.3f) therefore needs 15 steps of 0.02 s, however
    /// long the network takes.
    /// </summary>
    static void Wait(float seconds) { float end = Time.time + seconds; Until(() => Time.time >= end); }

    void Start(string url, string userId = "kim")
    {
        // The platform is set before the scene is built so the Android board path (the uart
        // plugin) is the one taken.
        Application.platform = RuntimePlatform.Android;
        MHSerialInterface.userID = userId;
        CabinetScene.InstallNewMath();
        scene = CabinetScene.Build(url);
        // This stage is where the scene waits for the board's key, so callers can send the KEY
        // reply next.
        Until(() => scene.Loading.CurrentStage == LoadingPageController.LoadingStage.ConnectingDevice);
    }

    /// <summary>Starts, answers the board's key request, and waits for the lobby after login (the notice dialog showing).</summary>
    void ToLobby(string url, string userId = "kim")
    {
        Start(url, userId);
        // The key becomes the device id used for login.
        CabinetScene.Uart("{\"KEY\":\"CAB-01\"}");
        Until(() => scene.UserList.text != "" && scene.DialogPanel.activeSelf && !scene.Game.Page_Load.activeSelf);
    }

    /// <summary>
    /// Frames the key in braces as the board sends it, then lets 0.3 s of game time pass so it is
    /// handled.
    /// </summary>
    static void Keypad(string key) { CabinetScene.Uart("{" + key + "}"); Wait(0.3f); }

    /// <summary>The board's message for a shot at screen point (x, y up from the bottom), at 0 °C.</summary>
    static string Shot(float x, float y) => SensorTests.Shot(x, 1920 - y, 0);
    /// <summary>
    /// dx shifts the shot horizontally from the target's centre. It is used to aim between two
    /// keys.
    /// </summary>
    static void ShootAt(Component target, float dx = 0)
    {
        var p = target.transform.position;
        CabinetScene.Uart(Shot(p.x + dx, p.y));
        Wait(0.4f);
    }

    /// <summary>
    /// Each chat row has "Name" and "Message" Text children. Message text carries a ": " prefix,
    /// which UntilLastRow adds when comparing.
    /// </summary>
    Text Row(int i, string part) => scene.ChatContent.GetChild(i).Find(part).GetComponent<Text>();
    Text LastRow(string part) => Row(scene.ChatContent.childCount - 1, part);
    void UntilLastRow(string message) => Until(() => scene.ChatContent.childCount > 0 && LastRow("Message").text == ": " + message);
    /// <summary>
    /// The selection counts as on a button when their centres are less than 10 units apart (squared
    /// distance under 100).
    /// </summary>
    bool Selected(Component button) => ((Vector2)(scene.Selection.position - button.transform.position)).sqrMagnitude < 100;

    // 1: the loading page waits at "connecting the device" until the board answers the S request with its key
    [Fact]
    public void BoardKeyReplyTakesTheLoadingPageToTheLobby()
    {
        // Nothing listens on this port, but the test only checks the states around the key reply.
        Start("http://127.0.0.1:" + ChatServer.FreePort());
        // Two seconds without a key reply must leave the loading page up and the lobby hidden.
        Wait(2);
        Assert.True(scene.Game.Page_Load.activeSelf);
        Assert.False(scene.Lobby.gameObject.activeSelf);

        CabinetScene.Uart("{\"KEY\":\"CAB-01\"}");
        Assert.Contains("com.fentador.smt.NativeInternaluart.CallStatic(NativeuartSend, 1, S\\n)", Printed);
        Until(() => Define.eNowGameState == Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY);
        Assert.Equal(LoadingPageController.LoadingStage.DeviceConnected, scene.Loading.CurrentStage);
        Assert.Equal("CAB-01", MHSerialInterface.strMachineID);
        Assert.True(scene.Lobby.gameObject.activeSelf);
    }

    // 2: login with the machine and user id, history and user list, own/admin/other colours, at most 50 rows, Back quits
    [Fact]
    public void LobbyChatsThroughTheServer()
    {
        using var server = new ChatServer();
        // The admin speaks before the cabinet joins, so the cabinet receives the line as history
        // in row 0.
        using var admin = new Peer(server.Url, "OP-1", "admin");
        admin.Say("점검 공지");
        ToLobby(server.Url);

        Assert.Equal("건전한 채팅 문화를 지켜 주세요. 욕설과 비방은 제재될 수 있습니다.", scene.DialogMessage.text);
        Assert.Equal("접속자 (2명): admin, kim", scene.UserList.text);
        Assert.Equal("Admin", Row(0, "Name").text);
        Assert.Equal(Red, Row(0, "Name").color);
        Assert.Equal(": 점검 공지", Row(0, "Message").text);

        using var lee = new Peer(server.Url, "CAB-02", "lee");
        Until(() => scene.UserList.text == "접속자 (3명): admin, kim, lee");
        // The surrounding spaces are expected to be trimmed before sending.
        scene.ChatInput.GetComponent<OnlineInputField>().SetText("  안녕 hello ");
        scene.Send.onClick.Invoke();
        UntilLastRow("안녕 hello");
        Assert.Equal("kim", LastRow("Name").text);
        Assert.Equal(Green, LastRow("Name").color);
        Until(() => scene.ChatField.text == "");

        for (int i = 1; i <= 50; i++) lee.Say("line " + i);
        UntilLastRow("line 50");
        Assert.Equal(Gold, LastRow("Name").color);
        Assert.Equal(50, scene.ChatContent.childCount);
        Assert.Equal(": line 1", Row(0, "Message").text);

        // Back must both request quit and disconnect the socket synchronously.
        scene.Back.onClick.Invoke();
        Assert.True(EngineHost.QuitRequested);
        Assert.False(SocketIOManager.Instance.IsConnected);
    }

    // 3: each connection error shows its dialog; the initial connection's confirm quits; a refused login uses the lobby's panel
    [Theory]
    [InlineData("unreachable")]
    [InlineData("shutdown")]
    [InlineData("duplicate")]
    [InlineData("refused")]
    public void ConnectionErrorsShowTheirDialog(string error)
    {
        if (error == "unreachable")
        {
            // An unused port makes the connection fail. Whether the title says internet or server
            // depends on which check the manager reports as failing.
            Start("http://127.0.0.1:" + ChatServer.FreePort());
            CabinetScene.Uart("{\"KEY\":\"CAB-01\"}");
            Until(() => scene.DialogPanel.activeSelf && !scene.Game.Page_Load.activeSelf);
            string type = SocketIOManager.Instance.LastConnectionError == SocketIOManager.ConnectionErrorType.InternetError ? "인터넷" : "서버";
            Assert.Equal(type + " 연결 오류", scene.DialogTitle.text);
            Assert.StartsWith(type + "에 연결할 수 없습니다.", scene.DialogMessage.text);
            Keypad("S");
            Assert.True(EngineHost.QuitRequested);
            return;
        }
        using var server = new ChatServer();
        if (error == "refused")
        {
            Start(server.Url);
            // An empty key gives an empty deviceId, which the server refuses at login.
            CabinetScene.Uart("{\"KEY\":\"\"}");
            Until(() => scene.LobbyError.activeSelf && !scene.Game.Page_Load.activeSelf);
            Assert.Equal("Login failed: deviceId is required", scene.LobbyErrorText.text);
            Keypad("S");   // the notice dialog takes the first press
            Assert.True(scene.LobbyError.activeSelf);
            Keypad("S");
            Assert.False(scene.LobbyError.activeSelf);
            return;
        }
        ToLobby(server.Url);
        // Shutdown comes from SIGTERM to the server. Duplicate comes from a second login with the
        // same device and user ids.
        if (error == "shutdown") server.Stop();
        using var other = error == "duplicate" ? new Peer(server.Url, "CAB-01", "kim") : null;
        // Waits until the dialog title leaves its default "ALART" text, which means an error
        // dialog has replaced the notice.
        Until(() => scene.DialogTitle.text != "ALART");
        Assert.Equal(error == "shutdown" ? "Server Maintenance" : "User Connect Error!", scene.DialogTitle.text);
        Assert.Equal(error == "shutdown" ? "The server is shutting down for maintenance." : "같은 기기가 다른 곳에서 접속하여 연결이 종료되었습니다.", scene.DialogMessage.text);
        Assert.True(scene.DialogPanel.activeSelf);
        Assert.False(scene.Lobby.gameObject.activeSelf);
        Until(() => !SocketIOManager.Instance.IsConnected);
    }

    // 4: L/R/U/D/S move and press the lobby's selection, the notice dialog's confirm and the keyboard's focus
    [Fact]
    public void KeypadMovesAndPressesTheSelection()
    {
        using var server = new ChatServer();
        ToLobby(server.Url);
        // L while the notice dialog is open does not close it; only S does.
        Keypad("L");
        Assert.True(scene.DialogPanel.activeSelf);
        Keypad("S");
        Assert.False(scene.DialogPanel.activeSelf);

        Assert.True(Selected(scene.ChatInput));
        Keypad("R");
        Assert.True(Selected(scene.Send));
        Keypad("L");
        Assert.True(Selected(scene.ChatInput));
        Keypad("D");
        Assert.True(Selected(scene.Back));
        Keypad("U");
        Assert.True(Selected(scene.ChatInput));

        scene.ChatInput.GetComponent<OnlineInputField>().SetText("keypad");
        // R moves the selection to Send and S presses it, which sends the typed text.
        Keypad("R");
        Keypad("S");
        UntilLastRow("keypad");

        // L returns to the chat input and S opens the keyboard. D, R and S then move the keyboard
        // focus and type "w", and the highlight must sit under Key_W.
        Keypad("L");
        Keypad("S");
        Assert.True(scene.Keyboard.gameObject.activeSelf);
        Keypad("D");
        Keypad("R");
        Keypad("S");
        Assert.Equal("w", scene.ChatField.text);
        Assert.Equal(scene.Key("W").transform, scene.Keyboard.transform.Find("Key_W/FocusHighlight")?.parent);
    }

    // 5: shots become screen points that press the dialog's confirm, the chat input, keyboard keys and the send button;
    //    a shot between keys types nothing; each shot counts a detection, a hit-count message is no shot
    [Fact]
    public void ShotsPressButtonsAndKeys()
    {
        using var server = new ChatServer();
        ToLobby(server.Url);
        ShootAt(scene.Confirm);
        Assert.False(scene.DialogPanel.activeSelf);

        ShootAt(scene.ChatInput);
        Assert.True(scene.Keyboard.gameObject.activeSelf);
        ShootAt(scene.Key("H"));
        ShootAt(scene.Key("I"));
        ShootAt(scene.Key("I"), 54);   // the gap between I and O
        CabinetScene.Uart("{\"HC\":12,\"EC\":1}");
        Wait(0.3f);
        Assert.Equal("hi", scene.ChatField.text);
        Assert.Equal(12, MHSerialMsgSensor.nHitCount);
        Assert.Equal(5, Printed.Split("AddDetection").Length - 1);

        ShootAt(scene.Key("Close"));
        Assert.False(scene.Keyboard.gameObject.activeSelf);
        ShootAt(scene.Send);
        UntilLastRow("hi");
    }

    // 6: the keyboard types English with shift, Korean composed from jamo, symbols, back; labels follow; Enter sends and closes
    [Fact]
    public void KeyboardTypesALineAndEnterSendsIt()
    {
        using var server = new ChatServer();
        ToLobby(server.Url);
        scene.ChatInput.onClick.Invoke();
        Assert.True(scene.Keyboard.gameObject.activeSelf);
        // The input is raised from 400 to 580 while the keyboard is open and must return to 400
        // once it closes.
        Assert.Equal(580f, scene.ChatInput.transform.position.y);
        string Label(string id) => scene.Key(id).GetComponent<TMPro.TMP_Text>().text;
        // Calls OnPointerDown directly with null event data, skipping raycasts and shots.
        void Press(params string[] ids) { foreach (var id in ids) scene.Key(id).OnPointerDown(null); }

        Assert.Equal("a", Label("A"));
        Press("Shift");
        Assert.Equal("A", Label("A"));
        Press("H", "I", "Space", "Lang");
        Assert.Equal("ㅎ", Label("G"));
        // On the two-set layout these keys are ㅎㅏㄴ ㄱㅡㄹ ㅇㅏ ㅂㅏ, which must compose into 한글아바.
        Press("G", "K", "S", "R", "M", "F", "D", "K", "Q", "K");
        Assert.Equal("Hi 한글아바", scene.ChatField.text);
        // Back must remove all of 바, since the final text is 한글아!. #+= switches to symbols, where
        // V shows "!" and the switch key reads "abc".
        Press("Back", "#+=");
        Assert.Equal("!", Label("V"));
        Assert.Equal("abc", Label("#+="));
        Press("V", "Enter");

        Assert.False(scene.Keyboard.gameObject.activeSelf);
        Assert.Equal(400f, scene.ChatInput.transform.position.y);
        UntilLastRow("Hi 한글아!");
        Until(() => scene.ChatField.text == "");
    }
}

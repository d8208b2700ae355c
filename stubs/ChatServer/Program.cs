// Stand-in for the game's chat server: the Socket.IO 2 (Engine.IO 3) server that SocketIOManager
// (src/Assets/Scripts/SocketIOClient.cs) talks to over a plain WebSocket. Loopback only.
// Usage: ChatServer [http://localhost:3000/]   Stops on SIGINT / SIGTERM (not on end of input).
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

var address = args.Length > 0 ? args[0] : "http://localhost:3000/";
if (!Uri.TryCreate(address, UriKind.Absolute, out var uri) || uri.Scheme != "http" || !uri.IsLoopback)
{
    Console.Error.WriteLine($"Chat server: not a loopback http:// address: {address}");
    return 2;
}
var root = uri.GetLeftPart(UriPartial.Authority);
var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders();
builder.WebHost.UseUrls(root);
var app = builder.Build();
var hub = new ChatHub();
app.UseWebSockets();
app.Run(async ctx =>
{
    var q = ctx.Request.Query;
    if (ctx.Request.Path.Value?.Trim('/') != "socket.io") { ctx.Response.StatusCode = 404; return; }  // "//socket.io/" too
    if (!ctx.WebSockets.IsWebSocketRequest || q["transport"] != "websocket" || q["EIO"] != "3")
    {
        ctx.Response.StatusCode = 400;
        await ctx.Response.WriteAsync("{\"code\":0,\"message\":\"Only EIO=3 over transport=websocket\"}");
        return;
    }
    using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
    await hub.Serve(ws);
});
app.Lifetime.ApplicationStopping.Register(() => hub.Shutdown().Wait(TimeSpan.FromSeconds(5)));
try { await app.StartAsync(); }
catch (Exception e) { Console.Error.WriteLine($"Chat server: cannot listen on {root}/: {e.Message}"); return 1; }
Console.WriteLine($"Chat server listening on {root}/");
await app.WaitForShutdownAsync();
Console.WriteLine("Chat server stopped");
return 0;

record ChatLine(int playerId, string playerName, string message, long timestamp);

sealed class Conn(WebSocket ws, string sid)
{
    public readonly WebSocket Ws = ws;
    public readonly string Sid = sid;
    public readonly SemaphoreSlim SendLock = new(1, 1);
    public readonly TaskCompletionSource Done = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public string DeviceId, Name;  // Name != null once logged in
    public int Id;
}

sealed class ChatHub
{
    static readonly JsonSerializerOptions Json = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    readonly object gate = new();
    readonly List<Conn> conns = new();
    readonly List<ChatLine> history = new();
    readonly Dictionary<string, int> ids = new();  // deviceId -> player id
    bool stopping;

    static void Log(string line) => Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] {line}");
    static string Who(Conn c) => c.Name != null ? $"{c.Name} (id {c.Id})" : $"connection {c.Sid}";

    public async Task Serve(WebSocket ws)
    {
        var c = new Conn(ws, Guid.NewGuid().ToString("N")[..20]);
        lock (gate) { if (stopping) return; conns.Add(c); }
        Log($"connect {c.Sid}");
        await Send(c, "0" + JsonSerializer.Serialize(new { sid = c.Sid, upgrades = Array.Empty<string>(), pingInterval = 25000, pingTimeout = 60000 }));
        var buf = new byte[8192];
        var msg = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await ws.ReceiveAsync(buf, CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) break;
                msg.Write(buf, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var text = Encoding.UTF8.GetString(msg.GetBuffer(), 0, (int)msg.Length);
                msg.SetLength(0);
                await Handle(c, text);
            }
            if (ws.State == WebSocketState.CloseReceived)
                await Locked(c, () => ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", Timeout()));
        }
        catch (Exception) { }  // the peer went away without a close handshake
        finally { await Leave(c); c.Done.TrySetResult(); }
    }

    async Task Handle(Conn c, string text)
    {
        if (text.StartsWith('2')) { await Send(c, "3" + text[1..]); return; }  // Engine.IO ping -> pong
        if (text.StartsWith("40")) { await Send(c, "40"); return; }             // namespace "/" connect
        if (!text.StartsWith("42")) return;
        int i = 2;
        while (i < text.Length && char.IsAsciiDigit(text[i])) i++;
        int? ack = i > 2 ? int.Parse(text[2..i]) : null;
        string name = "?";
        object reply;
        Func<Task> then = null;
        try
        {
            var arr = JsonNode.Parse(text[i..]).AsArray();
            name = arr[0].GetValue<string>();
            var data = arr.Count > 1 ? arr[1] as JsonObject : null;
            (reply, then) = name switch
            {
                "login" => Login(c, data),
                "send_chat_message" => Chat(c, data),
                "get_user_list" => (new { success = true, users = Users() }, null),
                "ping_server" => (new { success = true, serverTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, null),
                "client_pong" => (null, null),
                _ => (new { success = false, error = "unknown event" }, null),
            };
            if (name is "get_user_list" or "ping_server" or "client_pong") Log($"{name} from {Who(c)}");
            else if (name is not ("login" or "send_chat_message")) Log($"unknown event '{name}' from {Who(c)}");
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException or ArgumentException or NullReferenceException)
        {
            Log($"bad packet from {Who(c)}: {text}");
            reply = new { success = false, error = "bad packet" };
        }
        if (ack != null && reply != null) await Send(c, $"43{ack}[{JsonSerializer.Serialize(reply, Json)}]");
        if (then != null) await then();
    }

    static string Str(JsonObject d, string key) =>
        d?[key] is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

    (object, Func<Task>) Login(Conn c, JsonObject d)
    {
        string device = Str(d, "deviceId"), playerId = Str(d, "playerID");
        if (string.IsNullOrEmpty(device))
        {
            Log($"login refused for {Who(c)}: no deviceId");
            return (new { success = false, error = "deviceId is required" }, null);
        }
        var name = string.IsNullOrEmpty(playerId) ? device : playerId;
        Conn older;
        ChatLine[] past;
        lock (gate)
        {
            older = conns.FirstOrDefault(o => o != c && o.DeviceId == device);
            if (older != null) older.DeviceId = older.Name = null;
            if (!ids.TryGetValue(device, out var id)) ids[device] = id = ids.Count + 1;
            (c.DeviceId, c.Name, c.Id) = (device, name, id);
            past = history.ToArray();
        }
        Log($"login {Who(c)} device {device}" + (older != null ? $", older connection {older.Sid} kicked" : ""));
        return (new { success = true, player = new { id = c.Id, name }, chatHistory = past }, async () =>
        {
            if (older != null) await Emit(older, "force_logout", new { reason = "Logged in from another place" });
            await Emit(LoggedIn(), "user_list_updated", new { users = Users() });
        });
    }

    (object, Func<Task>) Chat(Conn c, JsonObject d)
    {
        var text = Str(d, "message");
        if (c.Name == null || string.IsNullOrWhiteSpace(text))
        {
            Log($"message refused from {Who(c)}: {(c.Name == null ? "not logged in" : "empty message")}");
            return (new { success = false, error = c.Name == null ? "not logged in" : "empty message" }, null);
        }
        var line = new ChatLine(c.Id, c.Name, text, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        lock (gate) { history.Add(line); if (history.Count > 50) history.RemoveAt(0); }
        Log($"message from {Who(c)}: {text}");
        return (new { success = true }, () => Emit(LoggedIn(), "chat_message_received", line));
    }

    Conn[] LoggedIn() { lock (gate) return conns.Where(o => o.Name != null).ToArray(); }
    object[] Users() => LoggedIn().Select(o => (object)new { id = o.Id, name = o.Name }).ToArray();

    async Task Leave(Conn c)
    {
        bool was;
        string who;
        lock (gate) { conns.Remove(c); was = c.Name != null; who = Who(c); c.Name = null; }
        Log($"leave {who}");
        if (was && !stopping) await Emit(LoggedIn(), "user_list_updated", new { users = Users() });
    }

    public async Task Shutdown()
    {
        Conn[] all;
        lock (gate) { stopping = true; all = conns.ToArray(); }
        Log($"shutdown: telling {all.Length} connection(s)");
        await Task.WhenAll(all.Select(async c =>
        {
            await Emit(c, "server_shutdown", new { message = "The server is shutting down for maintenance." });
            await Task.Delay(500);  // let the client handle the event before it sees the socket close
            await Locked(c, () => c.Ws.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "server shutdown", Timeout()));
            if (await Task.WhenAny(c.Done.Task, Task.Delay(2000)) != c.Done.Task) c.Ws.Abort();
        }));
    }

    Task Emit(Conn c, string name, object data) => Emit([c], name, data);
    Task Emit(IEnumerable<Conn> to, string name, object data)
    {
        var packet = $"42{JsonSerializer.Serialize(new object[] { name, data }, Json)}";
        return Task.WhenAll(to.Select(c => Send(c, packet)));
    }

    static Task Send(Conn c, string text) =>
        Locked(c, () => c.Ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, Timeout()));

    static async Task Locked(Conn c, Func<Task> action)
    {
        await c.SendLock.WaitAsync();
        try { if (c.Ws.State is WebSocketState.Open or WebSocketState.CloseReceived) await action(); }
        catch (Exception) { }  // a dead peer: its receive loop ends and cleans up
        finally { c.SendLock.Release(); }
    }

    static CancellationToken Timeout() => new CancellationTokenSource(5000).Token;
}

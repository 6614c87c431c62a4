// Stand-in server for ZalsaDex. On ONE port it replaces every outside host the program talks to:
//   - OKX REST v5 (www.okx.com)                 -> /api/v5/...            (OkxExchange*.cs)
//   - OKX websockets (ws.okx.com:8443)          -> /ws/v5/public, /ws/v5/private
//   - Telegram Bot API (api.telegram.org)       -> POST /bot{token}/sendMessage   (OtherStubs.cs)
//   - licence server (/client/...)              -> POST /client/checkApproveKey, /client/getApproveKeyValid,
//                                                  /client/checkAppVersion
//   - signal relay websocket                    -> /relay
// plus control/inspection calls for tests:
//   POST /stub/price     {"instId":"BTC-USDT-SWAP","last":"65000"}  set a price, push tickers, fill crossing orders
//   GET  /stub/state     balance, posMode, leverage, positions, pending orders, history, all orders, tickers, open sockets
//   GET  /stub/telegram  the recorded Telegram messages
//
// Start:  dotnet run --project stubs -- --urls http://127.0.0.1:PORT
//
// Settings (command line "--Name=value" or environment "Name__Sub=value", i.e. ASP.NET configuration):
//   Okx:ApiKey        API key the client must send           (default "stub-key")
//   Okx:SecretKey     secret used to check signatures        (default "stub-secret")
//   Okx:Passphrase    passphrase the client must send        (default "stub-pass")
//   Okx:PosMode       starting position mode: long_short_mode or net_mode (default long_short_mode)
//   Okx:Balance       starting USDT cash balance             (default 10000)
//   Okx:Lever         leverage used until set-leverage is called (default 10)
//   Okx:FeeRate       fee per fill as a fraction of notional (default 0, e.g. 0.0005)
//   Telegram:Token    the only bot token that is accepted    (default "stub-token")
//   License:AppVersion newest program version               (default "1.2.5")
//   Stub:ParentPid    optional: the stand-in exits once this process is gone (used by the tests)
//
// All state lives in memory and is lost when the process ends.

using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Channels;
using Stubs;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var config = builder.Configuration;

var okx = new OkxExchange(config);
var others = new OtherStubs(config);

var app = builder.Build();
app.UseWebSockets();

app.Map("/api/{**rest}", okx.HandleRest);
app.Map("/ws/v5/public", ctx => okx.HandleSocket(ctx, isPrivate: false));
app.Map("/ws/v5/private", ctx => okx.HandleSocket(ctx, isPrivate: true));
others.Map(app);

app.MapPost("/stub/price", async (HttpContext ctx) =>
{
    JsonElement body;
    try { body = await JsonSerializer.DeserializeAsync<JsonElement>(ctx.Request.Body); }
    catch (JsonException) { return Results.Json(new { error = "body must be JSON" }, Json.Options, statusCode: 400); }
    var (ok, result) = okx.SetPrice(Json.Str(body, "instId"), Json.Str(body, "last"));
    return Results.Json(result, Json.Options, statusCode: ok ? 200 : 400);
});
app.MapGet("/stub/state", () => Results.Json(okx.State(), Json.Options));
app.MapGet("/stub/telegram", () => Results.Json(others.TelegramMessages(), Json.Options));

// 테스트가 띄운 경우: 부모 프로세스가 끝나면 같이 종료
if (int.TryParse(config["Stub:ParentPid"], out int parentPid))
{
    _ = Task.Run(async () =>
    {
        while (true)
        {
            try { using var p = System.Diagnostics.Process.GetProcessById(parentPid); if (p.HasExited) break; }
            catch (ArgumentException) { break; }
            await Task.Delay(1000);
        }
        app.Lifetime.StopApplication();
    });
}

app.Run();

namespace Stubs
{
    /// <summary>JSON settings and small readers shared by all stand-ins.</summary>
    public static class Json
    {
        // Korean text is written as is, not as \uXXXX escapes; null fields (e.g. a missing "id") are left out.
        public static readonly JsonSerializerOptions Options = new()
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
        };

        public static string Text(object value) => JsonSerializer.Serialize(value, Options);

        /// <summary>A field of a JSON object as text; numbers and booleans are given as written.</summary>
        public static string? Str(JsonElement obj, string name)
        {
            if (obj.ValueKind != JsonValueKind.Object || !obj.TryGetProperty(name, out var v)) return null;
            return v.ValueKind switch
            {
                JsonValueKind.String => v.GetString(),
                JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False => v.GetRawText(),
                _ => null,
            };
        }
    }

    /// <summary>
    /// One accepted websocket. Messages to send are queued and written by a single pump task, so sends
    /// never overlap and can be queued from inside a lock. A message goes out in frames of at most
    /// FrameSize bytes, as a server or proxy may split it; the client joins them.
    /// </summary>
    public sealed class WsPeer
    {
        readonly WebSocket socket;
        readonly Channel<string> outbox = Channel.CreateUnbounded<string>();
        const int FrameSize = 512;
        public readonly string ConnId = Guid.NewGuid().ToString("N")[..8];
        public readonly HashSet<string> Tickers = new();               // public: instIds subscribed to "tickers"
        public readonly List<JsonElement> OrderSubs = new();           // private: args of "orders" subscriptions
        public bool LoggedIn;

        public WsPeer(WebSocket socket) { this.socket = socket; }

        public void Send(string text) => outbox.Writer.TryWrite(text);
        public void Send(object message) => Send(Json.Text(message));

        /// <summary>Reads whole text messages until the client closes, then closes our side.</summary>
        public async Task RunAsync(Action<string> onMessage)
        {
            var pump = Task.Run(async () =>
            {
                await foreach (var text in outbox.Reader.ReadAllAsync())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    for (int at = 0; at == 0 || at < bytes.Length; at += FrameSize)
                        await socket.SendAsync(bytes.AsMemory(at, Math.Min(FrameSize, bytes.Length - at)), WebSocketMessageType.Text,
                            at + FrameSize >= bytes.Length, CancellationToken.None);
                }
            });
            try
            {
                while (true)
                {
                    string? text = await ReceiveText(socket);
                    if (text == null) break;
                    onMessage(text);
                }
            }
            catch (WebSocketException) { }
            finally
            {
                outbox.Writer.TryComplete();
                try { await pump; } catch (Exception) { }
                if (socket.State is WebSocketState.Open or WebSocketState.CloseReceived)
                {
                    try { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>Next whole message as text, or null when the client sent a close frame.</summary>
        public static async Task<string?> ReceiveText(WebSocket socket)
        {
            var buffer = new byte[4096];
            using var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close) return null;
                message.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return Encoding.UTF8.GetString(message.ToArray());
        }
    }
}

// Replaces three outside hosts besides OKX:
//   - the Telegram Bot API (https://api.telegram.org/bot{token}/sendMessage),
//   - the licence server (POST {LICENSE_URL}/client/checkApproveKey, /client/getApproveKeyValid,
//     /client/checkAppVersion), which here ALWAYS refuses every approve key,
//   - the signal relay websocket (RELAY_URL, here /relay), which checks the same key and so always
//     answers NOT_VALID and closes.

using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace Stubs;

public sealed class OtherStubs
{
    readonly string telegramToken;
    readonly string newestVersionText;
    readonly Version newestVersion;
    readonly List<object> telegramMessages = new();
    int nextMessageId = 1;

    public OtherStubs(IConfiguration config)
    {
        telegramToken = config["Telegram:Token"] ?? "stub-token";
        newestVersionText = config["License:AppVersion"] ?? "1.2.5";
        newestVersion = Version.Parse(newestVersionText);
    }

    public void Map(WebApplication app)
    {
        app.MapPost("/bot{token}/sendMessage", SendMessage);
        app.MapPost("/client/checkApproveKey", RefuseApproveKey);
        app.MapPost("/client/getApproveKeyValid", RefuseApproveKey);
        app.MapPost("/client/checkAppVersion", CheckAppVersion);
        app.Map("/relay", Relay);
    }

    static async Task<IFormCollection> Form(HttpRequest request) =>
        request.HasFormContentType ? await request.ReadFormAsync() : new FormCollection(null);

    // ---- Telegram ----

    public List<object> TelegramMessages() { lock (telegramMessages) return telegramMessages.ToList(); }

    async Task<IResult> SendMessage(HttpRequest request, string token)
    {
        if (token != telegramToken)
            return Results.Json(new { ok = false, error_code = 401, description = "Unauthorized" }, Json.Options, statusCode: 401);
        var form = await Form(request);
        string chatId = form["chat_id"].ToString(), text = form["text"].ToString();
        if (chatId == "")
            return Results.Json(new { ok = false, error_code = 400, description = "Bad Request: chat_id is empty" }, Json.Options, statusCode: 400);
        if (text == "")
            return Results.Json(new { ok = false, error_code = 400, description = "Bad Request: message text is empty" }, Json.Options, statusCode: 400);

        int messageId;
        lock (telegramMessages)
        {
            messageId = nextMessageId++;
            telegramMessages.Add(new { chat_id = chatId, text });
        }
        object chat = long.TryParse(chatId, out var numericId)
            ? new { id = numericId, first_name = "stub", type = "private" }
            : new { id = chatId, first_name = "stub", type = "channel" };
        var result = new
        {
            message_id = messageId,
            from = new { id = 7000000001L, is_bot = true, first_name = "stub", username = "stub_bot" },
            chat, date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), text,
        };
        return Results.Json(new { ok = true, result }, Json.Options);
    }

    // ---- licence server ----

    /// <summary>Both key checks refuse: there is no key that passes (fields of the program's MemberModel).</summary>
    static async Task<IResult> RefuseApproveKey(HttpRequest request)
    {
        var form = await Form(request);
        string approveKey = form["approveKey"].ToString(), programId = form["programId"].ToString();
        return Results.Json(new
        {
            resultCode = "9999",
            resultMessage = approveKey == "" ? "인증키가 없습니다." : "유효하지 않은 인증키입니다.",
            approveKey, programId, approveYn = "N", approveYnName = "미승인", validYn = "N",
        }, Json.Options);
    }

    /// <summary>versionCheck is "Y" when the posted appVersion is the newest (or newer), else "N".</summary>
    async Task<IResult> CheckAppVersion(HttpRequest request)
    {
        var form = await Form(request);
        string programId = form["programId"].ToString(), posted = form["appVersion"].ToString();
        if (programId == "")
            return Results.Json(new { resultCode = "9999", resultMessage = "programId가 없습니다." }, Json.Options);
        if (!Version.TryParse(posted, out var version))
            return Results.Json(new { resultCode = "9999", resultMessage = "appVersion 형식이 올바르지 않습니다." }, Json.Options);
        return Results.Json(new
        {
            resultCode = "0000", resultMessage = "",
            versionCheck = version >= newestVersion ? "Y" : "N", appVersion = newestVersionText,
        }, Json.Options);
    }

    // ---- relay ----

    /// <summary>
    /// Waits (up to 5 s) for the client's {"type":"LOGIN",...}, answers {"type":"NOT_VALID"} because the
    /// approve key can never be valid, then closes normally.
    /// </summary>
    static async Task Relay(HttpContext ctx)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        Task<string?> receive = WsPeer.ReceiveText(socket);
        if (await Task.WhenAny(receive, Task.Delay(5000)) == receive)
            receive = WsPeer.ReceiveText(socket); // first message read (its content does not matter)
        try
        {
            byte[] notValid = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { type = "NOT_VALID" }));
            await socket.SendAsync(notValid, WebSocketMessageType.Text, true, CancellationToken.None);
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "NOT_VALID", CancellationToken.None);
            // Wait for the client's close frame so the closing handshake completes.
            var deadline = Task.Delay(5000);
            while (await Task.WhenAny(receive, deadline) == receive && await receive != null)
                receive = WsPeer.ReceiveText(socket);
        }
        catch (Exception) { }
        if (socket.State != WebSocketState.Closed) socket.Abort();
    }
}

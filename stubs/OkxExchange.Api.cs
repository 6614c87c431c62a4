// Replaces the OKX API surface: the REST v5 endpoints of https://www.okx.com/api/v5/... (signed with
// OK-ACCESS-* headers) and the websockets wss://ws.okx.com:8443/ws/v5/public and /ws/v5/private.
// Requests are checked and turned into calls on the state in OkxExchange.cs.

using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;

namespace Stubs;

public sealed partial class OkxExchange
{
    static string Sign(string secret, string text) =>
        Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(text)));

    /// <summary>
    /// Checks the OK-ACCESS-* headers the way OKX does: sign = Base64(HMAC-SHA256(secret,
    /// timestamp + METHOD + path-with-query + body)). Returns (code, msg) of the refusal, or null.
    /// </summary>
    (string Code, string Msg)? CheckRestAuth(HttpRequest request, string pathAndQuery, string body)
    {
        string key = request.Headers["OK-ACCESS-KEY"].ToString(), sign = request.Headers["OK-ACCESS-SIGN"].ToString();
        string ts = request.Headers["OK-ACCESS-TIMESTAMP"].ToString(), pass = request.Headers["OK-ACCESS-PASSPHRASE"].ToString();
        if (key == "") return ("50103", "Request header OK-ACCESS-KEY can not be empty.");
        if (sign == "") return ("50106", "Request header OK-ACCESS-SIGN can not be empty.");
        if (ts == "") return ("50107", "Request header OK-ACCESS-TIMESTAMP can not be empty.");
        if (pass == "") return ("50104", "Request header OK-ACCESS-PASSPHRASE can not be empty.");
        if (!DateTimeOffset.TryParseExact(ts, "yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var time))
            return ("50112", "Invalid OK-ACCESS-TIMESTAMP");
        if (Math.Abs((DateTimeOffset.UtcNow - time).TotalSeconds) > 30) return ("50102", "Timestamp request expired");
        if (key != apiKey) return ("50111", "Invalid OK-ACCESS-KEY");
        if (pass != passphrase) return ("50105", "Invalid OK-ACCESS-PASSPHRASE");
        if (sign != Sign(secretKey, ts + request.Method.ToUpperInvariant() + pathAndQuery + body))
            return ("50113", "Invalid Sign");
        return null;
    }

    /// <summary>Every request under /api/. Market and public data need no signature unless a key is sent.</summary>
    public async Task HandleRest(HttpContext ctx)
    {
        string body = await new StreamReader(ctx.Request.Body, Encoding.UTF8).ReadToEndAsync();
        string path = ctx.Request.Path.Value ?? "", method = ctx.Request.Method.ToUpperInvariant();
        // The raw target is the path and query exactly as the client wrote (and signed) them.
        string target = ctx.Features.Get<IHttpRequestFeature>()?.RawTarget ?? path + ctx.Request.QueryString;
        bool isPublic = path.StartsWith("/api/v5/market/") || path.StartsWith("/api/v5/public/");

        if (!isPublic || ctx.Request.Headers.ContainsKey("OK-ACCESS-KEY"))
        {
            var refusal = CheckRestAuth(ctx.Request, target, body);
            if (refusal is { } r)
            {
                await Write(ctx, 401, Reply(r.Code, r.Msg, Array.Empty<object>()));
                return;
            }
        }

        JsonElement json = default;
        if (method == "POST")
        {
            try { json = JsonDocument.Parse(body == "" ? "{}" : body).RootElement.Clone(); }
            catch (JsonException)
            {
                await Write(ctx, 400, Reply("50002", "JSON syntax error", Array.Empty<object>()));
                return;
            }
        }

        var q = ctx.Request.Query;
        object? reply;
        lock (gate)
        {
            // Any GET path not listed here, such as candles or bills, answers code 0 with an empty
            // data array, where OKX would return the recorded data for those endpoints.
            reply = (method, path) switch
            {
                ("GET", "/api/v5/account/balance") => Balance(q["ccy"]),
                ("GET", "/api/v5/account/positions") => Positions(q["instId"]),
                ("GET", "/api/v5/account/config") => Config(),
                ("GET", "/api/v5/account/positions-history") => History(q["instId"], q["limit"]),
                ("GET", "/api/v5/trade/orders-pending") => Pending(q["instId"], q["ordType"]),
                ("GET", "/api/v5/trade/order") => OrderDetail(q["instId"], q["ordId"], q["clOrdId"]),
                ("GET", "/api/v5/market/tickers") => Tickers(q["instType"]),
                ("GET", "/api/v5/market/ticker") => Ticker(q["instId"]),
                ("GET", "/api/v5/public/instruments") => Instruments(q["instType"], q["instId"]),
                ("POST", "/api/v5/account/set-position-mode") => SetPositionMode(json),
                ("POST", "/api/v5/account/set-leverage") => SetLeverage(json),
                ("POST", "/api/v5/trade/order") => PlaceOrder(json),
                ("POST", "/api/v5/trade/cancel-order") => CancelOrder(json),
                ("GET", _) => Ok(Array.Empty<object>()),   // e.g. candles, bills: nothing recorded
                _ => null,
            };
        }
        if (reply == null) await Write(ctx, 404, Reply("50000", "Not Found", Array.Empty<object>()));
        else await Write(ctx, 200, reply);
    }

    static Task Write(HttpContext ctx, int status, object reply)
    {
        ctx.Response.StatusCode = status;
        return ctx.Response.WriteAsJsonAsync(reply, Json.Options);
    }

    // ---- websockets ----

    public async Task HandleSocket(HttpContext ctx, bool isPrivate)
    {
        if (!ctx.WebSockets.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            return;
        }
        using var socket = await ctx.WebSockets.AcceptWebSocketAsync();
        var peer = new WsPeer(socket);
        lock (gate) peers.Add(peer);
        try { await peer.RunAsync(text => OnSocketMessage(peer, isPrivate, text)); }
        finally { lock (gate) peers.Remove(peer); }
    }

    void OnSocketMessage(WsPeer peer, bool isPrivate, string text)
    {
        if (text == "ping")
        {
            peer.Send("pong");
            return;
        }
        JsonElement msg;
        try { msg = JsonDocument.Parse(text).RootElement.Clone(); }
        catch (JsonException) { msg = default; }
        string? op = Json.Str(msg, "op"), id = Json.Str(msg, "id");
        object Error(string code, string m) => new { id, @event = "error", code, msg = m, connId = peer.ConnId };
        if (msg.ValueKind != JsonValueKind.Object || !msg.TryGetProperty("args", out var args) || args.ValueKind != JsonValueKind.Array)
        {
            peer.Send(Error("60012", "Invalid request: " + text));
            return;
        }

        lock (gate)
        {
            if (op == "login")
            {
                if (!isPrivate) peer.Send(Error("60008", "The public channel does not support login"));
                else Login(peer, args.EnumerateArray().FirstOrDefault());
            }
            else if (op == "subscribe" || op == "unsubscribe")
            {
                foreach (var arg in args.EnumerateArray()) Subscribe(peer, isPrivate, op, arg, id);
            }
            else peer.Send(Error("60012", "Invalid request: " + text));
        }
    }

    /// <summary>Login sign = Base64(HMAC-SHA256(secret, timestamp + "GET" + "/users/self/verify")), timestamp in seconds.</summary>
    void Login(WsPeer peer, JsonElement arg)
    {
        string key = Json.Str(arg, "apiKey") ?? "", pass = Json.Str(arg, "passphrase") ?? "";
        string ts = Json.Str(arg, "timestamp") ?? "", sign = Json.Str(arg, "sign") ?? "";
        object Error(string code, string msg) => new { @event = "error", code, msg, connId = peer.ConnId };

        if (key == "" || pass == "" || ts == "" || sign == "") peer.Send(Error("60009", "Login failed."));
        else if (!TryDec(ts, out var seconds)) peer.Send(Error("60004", "Invalid timestamp"));
        else if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000m - seconds) > 30)
            peer.Send(Error("60006", "Timestamp request expired"));
        else if (key != apiKey) peer.Send(Error("60005", "Invalid apiKey"));
        else if (pass != passphrase) peer.Send(Error("60024", "Wrong passphrase"));
        else if (sign != Sign(secretKey, ts + "GET" + "/users/self/verify")) peer.Send(Error("60007", "Invalid sign"));
        else
        {
            peer.LoggedIn = true;
            peer.Send(new { @event = "login", code = "0", msg = "", connId = peer.ConnId });
        }
    }

    /// <summary>
    /// Public socket: "tickers" per instId (pushed at once and on every price change). Private socket
    /// (after login): "orders" per instType (SWAP or ANY), optionally one instId. Other channels are
    /// acknowledged and never pushed.
    /// </summary>
    void Subscribe(WsPeer peer, bool isPrivate, string op, JsonElement arg, string? id)
    {
        string channel = Json.Str(arg, "channel") ?? "", instId = Json.Str(arg, "instId") ?? "";
        object Error(string code, string msg) => new { id, @event = "error", code, msg, connId = peer.ConnId };
        if (channel == "") { peer.Send(Error("60012", "Invalid request: channel is missing")); return; }
        if (isPrivate && !peer.LoggedIn) { peer.Send(Error("60011", "Please log in")); return; }

        if (!isPrivate && channel == "tickers")
        {
            var i = Inst(instId);
            if (i == null)
            {
                peer.Send(Error("60018", $"Wrong URL or channel:{channel},instId:{instId} doesn't exist. Please use the correct URL, channel and parameters referring to API document."));
                return;
            }
            peer.Send(new { id, @event = op, arg, connId = peer.ConnId });
            if (op == "unsubscribe") peer.Tickers.Remove(instId);
            else if (peer.Tickers.Add(instId)) peer.Send(TickerPush(i));
            return;
        }
        if (isPrivate && channel == "orders")
        {
            string instType = Json.Str(arg, "instType") ?? "";
            if (instType is not ("SWAP" or "ANY" or "SPOT" or "MARGIN" or "FUTURES" or "OPTION"))
            {
                peer.Send(Error("60018", $"Wrong URL or channel:{channel},instType:{instType} doesn't exist."));
                return;
            }
            peer.OrderSubs.RemoveAll(s => Json.Str(s, "instType") == instType && (Json.Str(s, "instId") ?? "") == instId);
            if (op == "subscribe") peer.OrderSubs.Add(arg.Clone());
        }
        peer.Send(new { id, @event = op, arg, connId = peer.ConnId });
    }

    object TickerPush(Instrument i) => new { arg = new { channel = "tickers", instId = i.InstId }, data = new[] { TickerJson(i) } };

    void PushTicker(Instrument i)
    {
        foreach (var peer in peers.Where(p => p.Tickers.Contains(i.InstId))) peer.Send(TickerPush(i));
    }

    void PushOrder(Order order)
    {
        foreach (var peer in peers.Where(p => p.LoggedIn))
        {
            var sub = peer.OrderSubs.FirstOrDefault(s => Json.Str(s, "instType") is "SWAP" or "ANY"
                && (Json.Str(s, "instId") ?? "") is var id && (id == "" || id == order.InstId));
            if (sub.ValueKind != JsonValueKind.Object) continue;
            var arg = new Dictionary<string, object?> { ["channel"] = "orders", ["instType"] = Json.Str(sub, "instType"), ["uid"] = uid };
            if (Json.Str(sub, "instId") is { Length: > 0 } instId) arg["instId"] = instId;
            peer.Send(new { arg, data = new[] { OrderJson(order) } });
        }
    }
}

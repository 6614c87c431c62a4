// Replaces the OKX exchange itself (www.okx.com / ws.okx.com): the account, the market and the order
// matching behind the REST v5 and websocket APIs. This file holds the in-memory state and the trading
// rules; OkxExchange.Api.cs turns HTTP requests and websocket messages into calls on it.
//
// Rules: only swaps; a market order fills at once at the last price; a limit order fills at once (at the
// last price) when it already crosses, otherwise it rests until /stub/price moves the last price across it
// and then fills at its px. Opening = buy long / sell short, closing = sell long / buy short. Margin of an
// open = notional / lever, in the settle currency. No liquidation and no funding.

using System.Globalization;
using System.Text.Json;

namespace Stubs;

public sealed class Instrument
{
    public string InstId = "", SettleCcy = "", CtValCcy = "";
    public bool Inverse;                       // coin-margined (BTC-USD-SWAP): ctVal is in USD
    public decimal CtVal, LotSz, MinSz, TickSz, MaxLever;
    public decimal Last, Open24h, High24h, Low24h, VolCcy24h, Vol24h;
    public long Ts;

    /// <summary>Value of sz contracts at price px, in the settle currency.</summary>
    public decimal Notional(decimal sz, decimal px) => Inverse ? sz * CtVal / px : sz * CtVal * px;
    public decimal NotionalUsd(decimal sz, decimal px) => Inverse ? sz * CtVal : sz * CtVal * px;

    /// <summary>Profit of sz contracts bought (long) or sold (short) at avg and closed at px.</summary>
    public decimal Pnl(string posSide, decimal sz, decimal avg, decimal px)
    {
        decimal gain = Inverse ? sz * CtVal * (1 / avg - 1 / px) : sz * CtVal * (px - avg);
        return posSide == "short" ? -gain : gain;
    }
}

public sealed class Position
{
    public string PosId = "", InstId = "", PosSide = "", MgnMode = "";
    public decimal Lever, Pos, AvailPos, AvgPx, Margin, Pnl, Fee, OpenMaxPos, CloseTotalPos, CloseValue;
    public long CTime, UTime;
}

public sealed class Order
{
    public string OrdId = "", ClOrdId = "", InstId = "", TdMode = "", Side = "", PosSide = "", OrdType = "";
    public string State = "live", TradeId = "", ExecType = "";
    public bool IsClose;
    public decimal Sz, Px, Lever, ReservedMargin, AccFillSz, AvgPx, FillPx, FillSz, Pnl, Fee;
    public long CTime, UTime, FillTime;
}

public sealed partial class OkxExchange
{
    readonly object gate = new();
    /// <summary>
    /// uid is one fixed value for every run and every key, where each OKX account has its own.
    /// Config and every orders-channel push report this same value.
    /// </summary>
    readonly string apiKey, secretKey, passphrase, uid = "44000000000001";
    readonly decimal defaultLever, feeRate;
    string posMode;
    readonly Dictionary<string, decimal> cash = new();
    readonly List<Instrument> instruments = new();
    readonly Dictionary<string, decimal> levers = new();   // "instId|mgnMode|posSide" -> lever
    readonly List<Position> positions = new();
    readonly List<Order> orders = new();                   // every accepted order, oldest first
    readonly List<Dictionary<string, object?>> history = new(); // closed positions, newest first
    readonly List<WsPeer> peers = new();
    long nextId = 1;

    public OkxExchange(IConfiguration config)
    {
        apiKey = config["Okx:ApiKey"] ?? "stub-key";
        secretKey = config["Okx:SecretKey"] ?? "stub-secret";
        passphrase = config["Okx:Passphrase"] ?? "stub-pass";
        posMode = config["Okx:PosMode"] ?? "long_short_mode";
        if (posMode != "long_short_mode" && posMode != "net_mode")
            throw new ArgumentException("Okx:PosMode must be long_short_mode or net_mode");
        // Only USDT is funded, so an open on BTC-USD-SWAP, whose margin is due in BTC, is always
        // refused with 51008: Avail("BTC") is 0, while a real account can hold BTC.
        cash["USDT"] = Dec(config["Okx:Balance"] ?? "10000");
        defaultLever = Dec(config["Okx:Lever"] ?? "10");
        feeRate = Dec(config["Okx:FeeRate"] ?? "0");

        // Only these five swaps exist, with set contract values, lot sizes and starting prices.
        // Any other instId that is valid on OKX gets 51001 here.
        AddInstrument("BTC-USDT-SWAP", "USDT", "BTC", 0.01m, 0.01m, 0.1m, 100, 65000m, 64000m, 120000m);
        AddInstrument("ETH-USDT-SWAP", "USDT", "ETH", 0.1m, 0.01m, 0.01m, 100, 3500m, 3550m, 900000m);
        AddInstrument("SOL-USDT-SWAP", "USDT", "SOL", 1m, 0.01m, 0.01m, 50, 150m, 140m, 5000000m);
        AddInstrument("XRP-USDT-SWAP", "USDT", "XRP", 100m, 0.01m, 0.0001m, 75, 0.6m, 0.6m, 500000000m);
        AddInstrument("BTC-USD-SWAP", "BTC", "USD", 100m, 1m, 0.1m, 125, 65010m, 64010m, 8000m, inverse: true);
    }

    void AddInstrument(string instId, string settle, string ctValCcy, decimal ctVal, decimal lotSz, decimal tickSz,
        decimal maxLever, decimal last, decimal open, decimal volCcy, bool inverse = false)
    {
        instruments.Add(new Instrument
        {
            InstId = instId, SettleCcy = settle, CtValCcy = ctValCcy, CtVal = ctVal, LotSz = lotSz, MinSz = lotSz,
            TickSz = tickSz, MaxLever = maxLever, Inverse = inverse, Last = last, Open24h = open,
            High24h = Math.Max(last, open) * 1.02m, Low24h = Math.Min(last, open) * 0.98m, VolCcy24h = volCcy,
            Vol24h = inverse ? volCcy * last / ctVal : volCcy / ctVal, Ts = Now(),
        });
    }

    // ---- small helpers ----

    static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    static decimal Dec(string s) => decimal.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
    static bool TryDec(string? s, out decimal d) => decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);

    /// <summary>Numbers go out as strings, the way OKX v5 sends them.</summary>
    static string N(decimal d)
    {
        string s = d.ToString("0.############", CultureInfo.InvariantCulture);
        return s == "-0" ? "0" : s;
    }

    static object Reply(string code, string msg, object data) => new { code, msg, data };
    static object Ok(object data) => Reply("0", "", data);
    string NewId() => (700000000000000000L + nextId++).ToString();

    Instrument? Inst(string? instId) => instruments.Find(i => i.InstId == instId);
    decimal Cash(string ccy) => cash.TryGetValue(ccy, out var v) ? v : 0m;
    decimal UsdPrice(string ccy) => ccy == "USDT" ? 1m : Inst(ccy + "-USDT-SWAP")?.Last ?? 0m;
    decimal PosMarginOf(string ccy) => positions.Where(p => Inst(p.InstId)!.SettleCcy == ccy).Sum(p => p.Margin);
    decimal OrderFrozenOf(string ccy) =>
        orders.Where(o => o.State == "live" && !o.IsClose && Inst(o.InstId)!.SettleCcy == ccy).Sum(o => o.ReservedMargin);
    decimal Avail(string ccy) => Cash(ccy) - PosMarginOf(ccy) - OrderFrozenOf(ccy);
    decimal Upl(Position p) { var i = Inst(p.InstId)!; return i.Pnl(p.PosSide, p.Pos, p.AvgPx, i.Last); }
    decimal UplOf(string ccy) => positions.Where(p => Inst(p.InstId)!.SettleCcy == ccy).Sum(Upl);

    static string LeverKey(string instId, string mgnMode, string posSide) =>
        instId + "|" + mgnMode + "|" + (mgnMode == "isolated" ? posSide : "");
    decimal LeverFor(string instId, string mgnMode, string posSide) =>
        levers.TryGetValue(LeverKey(instId, mgnMode, posSide), out var l) ? l : defaultLever;

    // ---- JSON shapes ----

    Dictionary<string, object?> TickerJson(Instrument i) => new()
    {
        ["instType"] = "SWAP", ["instId"] = i.InstId, ["last"] = N(i.Last), ["lastSz"] = N(i.LotSz),
        ["askPx"] = N(i.Last + i.TickSz), ["askSz"] = "100", ["bidPx"] = N(i.Last - i.TickSz), ["bidSz"] = "100",
        ["open24h"] = N(i.Open24h), ["high24h"] = N(i.High24h), ["low24h"] = N(i.Low24h),
        ["volCcy24h"] = N(i.VolCcy24h), ["vol24h"] = N(i.Vol24h),
        ["sodUtc0"] = N(i.Open24h), ["sodUtc8"] = N(i.Open24h), ["ts"] = i.Ts.ToString(),
    };

    static Dictionary<string, object?> InstrumentJson(Instrument i) => new()
    {
        ["instType"] = "SWAP", ["instId"] = i.InstId, ["uly"] = i.InstId[..^5], ["instFamily"] = i.InstId[..^5],
        ["baseCcy"] = "", ["quoteCcy"] = "", ["settleCcy"] = i.SettleCcy, ["ctValCcy"] = i.CtValCcy,
        ["ctVal"] = N(i.CtVal), ["ctMult"] = "1", ["ctType"] = i.Inverse ? "inverse" : "linear",
        ["lotSz"] = N(i.LotSz), ["minSz"] = N(i.MinSz), ["tickSz"] = N(i.TickSz), ["lever"] = N(i.MaxLever),
        ["maxLmtSz"] = "100000000", ["maxMktSz"] = "100000", ["state"] = "live", ["listTime"] = "1611916828000",
        ["expTime"] = "", ["optType"] = "", ["stk"] = "", ["alias"] = "", ["category"] = "1",
    };

    Dictionary<string, object?> PositionJson(Position p)
    {
        var i = Inst(p.InstId)!;
        decimal upl = Upl(p);
        // liqPx comes from avgPx and lever alone, not from the maintenance margin OKX uses. For
        // example, a long at avgPx 65000 with lever 10 shows 65000 × (1 − 0.1) = 58500.
        decimal liq = p.PosSide == "short" ? p.AvgPx * (1 + 1 / p.Lever) : p.AvgPx * (1 - 1 / p.Lever);
        return new()
        {
            ["instType"] = "SWAP", ["instId"] = p.InstId, ["posId"] = p.PosId, ["posSide"] = p.PosSide,
            ["mgnMode"] = p.MgnMode, ["lever"] = N(p.Lever), ["pos"] = N(p.Pos), ["availPos"] = N(p.AvailPos),
            ["avgPx"] = N(p.AvgPx), ["nonSettleAvgPx"] = N(p.AvgPx), ["markPx"] = N(i.Last), ["last"] = N(i.Last),
            ["idxPx"] = N(i.Last), ["usdPx"] = N(UsdPrice(i.SettleCcy)), ["bePx"] = N(p.AvgPx), ["liqPx"] = N(liq),
            ["upl"] = N(upl), ["uplRatio"] = N(p.Margin == 0 ? 0 : upl / p.Margin),
            ["uplLastPx"] = N(upl), ["uplRatioLastPx"] = N(p.Margin == 0 ? 0 : upl / p.Margin),
            ["margin"] = N(p.Margin), ["imr"] = N(p.Margin), ["mmr"] = N(p.Margin * 0.1m), ["mgnRatio"] = "",
            ["notionalUsd"] = N(i.NotionalUsd(p.Pos, i.Last)), ["ccy"] = i.SettleCcy, ["posCcy"] = "",
            ["adl"] = "1", ["hedgedPos"] = "", ["availBal"] = "", ["baseBal"] = "", ["quoteBal"] = "",
            ["liab"] = "", ["liabCcy"] = "", ["interest"] = "", ["optVal"] = "", ["tradeId"] = "",
            ["pendingCloseOrdLiabVal"] = "", ["realizedPnl"] = N(p.Pnl + p.Fee), ["settledPnl"] = "",
            ["pnl"] = N(p.Pnl), ["fee"] = N(p.Fee), ["fundingFee"] = "0",
            ["cTime"] = p.CTime.ToString(), ["uTime"] = p.UTime.ToString(),
        };
    }

    /// <summary>
    /// One order as the REST order list and the "orders" websocket channel show it. Numeric fields the
    /// program reads as decimal (accFillSz, avgPx, pnl) are "0" rather than "" while nothing is filled.
    /// </summary>
    Dictionary<string, object?> OrderJson(Order o)
    {
        var i = Inst(o.InstId)!;
        bool filled = o.FillSz > 0;
        return new()
        {
            ["instType"] = "SWAP", ["instId"] = o.InstId, ["ordId"] = o.OrdId, ["clOrdId"] = o.ClOrdId, ["tag"] = "",
            ["px"] = o.OrdType == "market" ? "" : N(o.Px), ["sz"] = N(o.Sz), ["ordType"] = o.OrdType,
            ["side"] = o.Side, ["posSide"] = o.PosSide, ["tdMode"] = o.TdMode, ["tgtCcy"] = "", ["ccy"] = "",
            ["state"] = o.State, ["lever"] = N(o.Lever), ["accFillSz"] = N(o.AccFillSz), ["avgPx"] = N(o.AvgPx),
            ["fillPx"] = filled ? N(o.FillPx) : "", ["fillSz"] = N(o.FillSz), ["tradeId"] = o.TradeId,
            ["fillTime"] = filled ? o.FillTime.ToString() : "", ["fillPnl"] = N(o.Pnl), ["pnl"] = N(o.Pnl),
            ["fillFee"] = N(o.Fee), ["fillFeeCcy"] = i.SettleCcy, ["fee"] = N(o.Fee), ["feeCcy"] = i.SettleCcy,
            ["fillNotionalUsd"] = filled ? N(i.NotionalUsd(o.FillSz, o.FillPx)) : "",
            ["notionalUsd"] = N(i.NotionalUsd(o.Sz, o.OrdType == "market" ? i.Last : o.Px)),
            ["execType"] = o.ExecType, ["rebate"] = "0", ["rebateCcy"] = i.SettleCcy, ["category"] = "normal",
            ["reduceOnly"] = "false", ["cancelSource"] = "", ["source"] = "", ["amendResult"] = "",
            ["code"] = "0", ["msg"] = "", ["cTime"] = o.CTime.ToString(), ["uTime"] = o.UTime.ToString(),
        };
    }

    // ---- account reads ----

    object Balance(string? ccyFilter)
    {
        var wanted = string.IsNullOrEmpty(ccyFilter) ? null : ccyFilter.Split(',');
        var ccys = cash.Keys.Union(positions.Select(p => Inst(p.InstId)!.SettleCcy))
            .Where(c => wanted == null || wanted.Contains(c)).ToList();
        string now = Now().ToString();
        decimal totalEq = 0, totalImr = 0, totalFrozen = 0, totalUpl = 0;
        var details = new List<Dictionary<string, object?>>();
        foreach (var c in ccys)
        {
            decimal cashBal = Cash(c), posMargin = PosMarginOf(c), ordFrozen = OrderFrozenOf(c), upl = UplOf(c);
            decimal eq = cashBal + upl, usd = UsdPrice(c);
            totalEq += eq * usd; totalImr += posMargin * usd; totalFrozen += ordFrozen * usd; totalUpl += upl * usd;
            details.Add(new()
            {
                ["ccy"] = c, ["eq"] = N(eq), ["cashBal"] = N(cashBal), ["availBal"] = N(Avail(c)),
                ["availEq"] = N(Avail(c)), ["frozenBal"] = N(posMargin + ordFrozen), ["ordFrozen"] = N(ordFrozen),
                ["upl"] = N(upl), ["isoEq"] = N(posMargin + upl), ["isoUpl"] = N(upl), ["disEq"] = N(eq * usd),
                ["eqUsd"] = N(eq * usd), ["imr"] = N(posMargin), ["mmr"] = N(posMargin * 0.1m), ["mgnRatio"] = "",
                ["liab"] = "", ["interest"] = "", ["maxLoan"] = "", ["notionalLever"] = "", ["uTime"] = now,
            });
        }
        return Ok(new[]
        {
            new Dictionary<string, object?>
            {
                ["totalEq"] = N(totalEq), ["adjEq"] = N(totalEq), ["isoEq"] = N(totalImr + totalUpl),
                ["imr"] = N(totalImr), ["mmr"] = N(totalImr * 0.1m), ["ordFroz"] = N(totalFrozen), ["upl"] = N(totalUpl),
                ["mgnRatio"] = "", ["notionalUsd"] = "", ["borrowFroz"] = "", ["uTime"] = now, ["details"] = details,
            },
        });
    }

    object Positions(string? instId) =>
        Ok(positions.Where(p => string.IsNullOrEmpty(instId) || instId.Split(',').Contains(p.InstId))
            .OrderByDescending(p => p.CTime).Select(PositionJson).ToList());

    object Config() => Ok(new[]
    {
        new Dictionary<string, object?>
        {
            // Apart from posMode, these account settings never change: level, acctLv, perm and the
            // rest are fixed, whatever an OKX account would report.
            ["uid"] = uid, ["mainUid"] = uid, ["acctLv"] = "2", ["posMode"] = posMode, ["autoLoan"] = false,
            ["greeksType"] = "PA", ["level"] = "Lv1", ["levelTmp"] = "", ["ctIsoMode"] = "automatic",
            ["mgnIsoMode"] = "automatic", ["label"] = "stub", ["roleType"] = "0", ["perm"] = "read_only,trade",
            ["ip"] = "", ["kycLv"] = "2", ["type"] = "0",
        },
    });

    object Pending(string? instId, string? ordType) =>
        Ok(orders.Where(o => o.State == "live" && (string.IsNullOrEmpty(instId) || o.InstId == instId)
                && (string.IsNullOrEmpty(ordType) || o.OrdType == ordType))
            .OrderByDescending(o => o.CTime).Select(OrderJson).ToList());

    object OrderDetail(string? instId, string? ordId, string? clOrdId)
    {
        var o = orders.Find(o => o.InstId == instId && ((ordId ?? "") != "" ? o.OrdId == ordId : o.ClOrdId == clOrdId));
        return o == null ? Reply("51603", "Order does not exist", Array.Empty<object>()) : Ok(new[] { OrderJson(o) });
    }

    object History(string? instId, string? limitText)
    {
        int limit = int.TryParse(limitText, out var l) && l > 0 && l <= 100 ? l : 100;
        return Ok(history.Where(h => string.IsNullOrEmpty(instId) || (string?)h["instId"] == instId).Take(limit).ToList());
    }

    object Tickers(string? instType)
    {
        if (string.IsNullOrEmpty(instType)) return Reply("50014", "Parameter instType can not be empty.", Array.Empty<object>());
        // Any other instType gives an empty list here, where OKX returns tickers for spot, futures
        // or options.
        return Ok(instType == "SWAP" ? instruments.Select(TickerJson).ToList() : new());
    }

    object Ticker(string? instId)
    {
        var i = Inst(instId);
        return i == null ? Reply("51001", "Instrument ID does not exist", Array.Empty<object>()) : Ok(new[] { TickerJson(i) });
    }

    object Instruments(string? instType, string? instId)
    {
        if (string.IsNullOrEmpty(instType)) return Reply("50014", "Parameter instType can not be empty.", Array.Empty<object>());
        if (instType != "SWAP") return Ok(Array.Empty<object>());
        if (string.IsNullOrEmpty(instId)) return Ok(instruments.Select(InstrumentJson).ToList());
        var i = Inst(instId);
        return i == null ? Reply("51001", "Instrument ID does not exist", Array.Empty<object>()) : Ok(new[] { InstrumentJson(i) });
    }

    // ---- account settings ----

    object SetPositionMode(JsonElement body)
    {
        string? mode = Json.Str(body, "posMode");
        if (mode != "long_short_mode" && mode != "net_mode") return Reply("51000", "Parameter posMode error", Array.Empty<object>());
        if (mode != posMode && (positions.Count > 0 || orders.Any(o => o.State == "live")))
            return Reply("59000", "Settings failed. Close any open positions or orders before modifying settings.", Array.Empty<object>());
        posMode = mode;
        return Ok(new[] { new { posMode } });
    }

    object SetLeverage(JsonElement body)
    {
        string instId = Json.Str(body, "instId") ?? "", mgnMode = Json.Str(body, "mgnMode") ?? "";
        string posSide = Json.Str(body, "posSide") ?? "";
        var i = Inst(instId);
        object Fail(string code, string msg) => Reply(code, msg, Array.Empty<object>());
        if (i == null) return Fail("51001", "Instrument ID does not exist");
        if (mgnMode != "isolated" && mgnMode != "cross") return Fail("51000", "Parameter mgnMode error");
        if (!TryDec(Json.Str(body, "lever"), out var lever) || lever < 1)
            return Fail("51000", "Parameter lever error");
        if (lever > i.MaxLever) return Fail("59102", $"Leverage exceeds the maximum limit of {N(i.MaxLever)}x for this instrument");
        if (mgnMode == "isolated" && posMode == "long_short_mode" && posSide != "long" && posSide != "short")
            return Fail("51000", "Parameter posSide error");
        if (posMode == "net_mode") posSide = "net";

        // Open positions under this setting take the new leverage; their margin becomes notional / lever.
        var affected = positions.Where(p => p.InstId == instId && p.MgnMode == mgnMode
            && (mgnMode == "cross" || p.PosSide == posSide)).ToList();
        decimal extra = affected.Sum(p => i.Notional(p.Pos, p.AvgPx) / lever - p.Margin);
        if (extra > 0 && extra > Avail(i.SettleCcy))
            return Fail("59300", $"Margin call failed. Position does not exist or insufficient {i.SettleCcy} margin in account");
        foreach (var p in affected) { p.Margin = i.Notional(p.Pos, p.AvgPx) / lever; p.Lever = lever; p.UTime = Now(); }
        levers[LeverKey(instId, mgnMode, posSide)] = lever;
        return Ok(new[] { new { instId, lever = N(lever), mgnMode, posSide = mgnMode == "cross" ? "" : posSide } });
    }

    // ---- orders ----

    object PlaceOrder(JsonElement body)
    {
        string instId = Json.Str(body, "instId") ?? "", tdMode = Json.Str(body, "tdMode") ?? "";
        string side = Json.Str(body, "side") ?? "", posSide = Json.Str(body, "posSide") ?? "";
        string ordType = Json.Str(body, "ordType") ?? "", clOrdId = Json.Str(body, "clOrdId") ?? "";
        object Refuse(string sCode, string sMsg) => Reply("1", "Operation failed.", new[]
            { new { clOrdId, ordId = "", tag = "", ts = Now().ToString(), sCode, sMsg } });

        var i = Inst(instId);
        if (i == null) return Refuse("51001", "Instrument ID does not exist");
        if (tdMode != "isolated" && tdMode != "cross") return Refuse("51000", "Parameter tdMode error");
        if (side != "buy" && side != "sell") return Refuse("51000", "Parameter side error");
        if (ordType != "market" && ordType != "limit" && ordType != "post_only")
            return Refuse("51000", "Parameter ordType error");
        // OKX accepts net_mode orders with posSide net, but here every order is refused while in
        // that mode, even though SetPositionMode still allows switching to it.
        if (posMode == "net_mode")
            return Refuse("51000", "Parameter posSide error"); // this stand-in trades in long_short_mode only
        if (posSide != "long" && posSide != "short") return Refuse("51000", "Parameter posSide error");
        if (!TryDec(Json.Str(body, "sz"), out var sz) || sz <= 0) return Refuse("51000", "Parameter sz error");
        if (sz % i.LotSz != 0) return Refuse("51121", $"Order quantity must be a multiple of the lot size ({N(i.LotSz)}).");
        if (sz < i.MinSz) return Refuse("51020", "Your order should meet or exceed the minimum order amount.");
        decimal px = 0;
        if (ordType != "market" && (!TryDec(Json.Str(body, "px"), out px) || px <= 0))
            return Refuse("51000", "Parameter px error");
        if (clOrdId != "" && orders.Any(o => o.ClOrdId == clOrdId && o.State == "live"))
            return Refuse("51016", "Duplicated client order ID");

        bool isClose = (side == "sell" && posSide == "long") || (side == "buy" && posSide == "short");
        bool crosses = ordType == "market" || (side == "buy" ? i.Last <= px : i.Last >= px);
        if (ordType == "post_only" && crosses) return Refuse("51000", "Post only order cannot be filled immediately");
        decimal lever = LeverFor(instId, tdMode, posSide);
        var order = new Order
        {
            OrdId = NewId(), ClOrdId = clOrdId, InstId = instId, TdMode = tdMode, Side = side, PosSide = posSide,
            OrdType = ordType, Sz = sz, Px = px, Lever = lever, IsClose = isClose, CTime = Now(),
        };
        order.UTime = order.CTime;

        if (isClose)
        {
            var pos = positions.Find(p => p.InstId == instId && p.PosSide == posSide && p.MgnMode == tdMode);
            if (pos == null)
                return Refuse("51169", "Order failed because you don't have any positions in this direction for this contract to reduce or close.");
            if (sz > pos.AvailPos)
                return Refuse("51169", $"Order failed. The close amount ({N(sz)}) exceeds the available position ({N(pos.AvailPos)}).");
            pos.AvailPos -= sz;   // held by this order until it fills or is canceled
            order.Lever = pos.Lever;
        }
        else
        {
            decimal price = crosses ? i.Last : px;
            decimal margin = i.Notional(sz, price) / lever;
            decimal fee = i.Notional(sz, price) * feeRate;
            if (margin + fee > Avail(i.SettleCcy))
                return Refuse("51008", $"Order failed. Insufficient {i.SettleCcy} margin in account");
            order.ReservedMargin = margin;
        }

        orders.Add(order);
        if (crosses) Fill(order, i.Last, "T");
        else PushOrder(order);
        return Ok(new[] { new { clOrdId, ordId = order.OrdId, tag = "", ts = Now().ToString(), sCode = "0", sMsg = "Order placed" } });
    }

    object CancelOrder(JsonElement body)
    {
        string instId = Json.Str(body, "instId") ?? "", ordId = Json.Str(body, "ordId") ?? "";
        string clOrdId = Json.Str(body, "clOrdId") ?? "";
        var order = orders.Find(o => o.InstId == instId && o.State == "live"
            && (ordId != "" ? o.OrdId == ordId : clOrdId != "" && o.ClOrdId == clOrdId));
        if (order == null)
            return Reply("1", "Operation failed.", new[] { new { clOrdId, ordId, ts = Now().ToString(), sCode = "51400",
                sMsg = "Order cancellation failed as the order has been filled, canceled or does not exist." } });
        order.State = "canceled";
        order.UTime = Now();
        if (order.IsClose)
        {
            var pos = positions.Find(p => p.InstId == order.InstId && p.PosSide == order.PosSide && p.MgnMode == order.TdMode);
            if (pos != null) pos.AvailPos += order.Sz - order.AccFillSz;
        }
        PushOrder(order);
        return Ok(new[] { new { clOrdId = order.ClOrdId, ordId = order.OrdId, ts = Now().ToString(), sCode = "0", sMsg = "" } });
    }

    /// <summary>Fills the whole order at px: opens or grows a position, or shrinks one and books its PnL.</summary>
    void Fill(Order order, decimal px, string execType)
    {
        var i = Inst(order.InstId)!;
        long now = Now();
        // One feeRate serves both taker fills (T, at placing) and maker fills (M, from SetPrice),
        // where OKX charges separate maker and taker rates. With the default rate of 0, no fee is
        // booked at all.
        decimal sz = order.Sz, fee = -i.Notional(sz, px) * feeRate;
        var pos = positions.Find(p => p.InstId == order.InstId && p.PosSide == order.PosSide && p.MgnMode == order.TdMode);
        cash[i.SettleCcy] = Cash(i.SettleCcy) + fee;

        if (!order.IsClose)
        {
            if (pos == null)
            {
                pos = new Position { PosId = NewId(), InstId = order.InstId, PosSide = order.PosSide, MgnMode = order.TdMode,
                    Lever = order.Lever, CTime = now };
                positions.Add(pos);
            }
            pos.AvgPx = (pos.AvgPx * pos.Pos + px * sz) / (pos.Pos + sz);
            pos.Pos += sz;
            pos.AvailPos += sz;
            pos.Margin += i.Notional(sz, px) / order.Lever;
            pos.OpenMaxPos = Math.Max(pos.OpenMaxPos, pos.Pos);
        }
        else
        {
            decimal pnl = i.Pnl(order.PosSide, sz, pos!.AvgPx, px);
            cash[i.SettleCcy] = Cash(i.SettleCcy) + pnl;
            pos.Margin -= pos.Margin * sz / pos.Pos;
            pos.Pos -= sz;
            pos.Pnl += pnl;
            pos.CloseTotalPos += sz;
            pos.CloseValue += px * sz;
            order.Pnl = pnl;
        }
        pos.Fee += fee;
        pos.UTime = now;
        if (pos.Pos == 0) ClosePosition(pos, i, now);

        order.State = "filled";
        order.AccFillSz = order.FillSz = sz;
        order.AvgPx = order.FillPx = px;
        order.Fee = fee;
        order.TradeId = NewId();
        order.ExecType = execType;
        order.FillTime = order.UTime = now;
        // Vol24h and VolCcy24h only grow with the stub's own fills, and nothing ever drops old
        // volume out of a rolling 24-hour window as OKX does.
        i.Vol24h += sz;
        i.VolCcy24h += i.Inverse ? sz * i.CtVal / px : sz * i.CtVal;
        PushOrder(order);
    }

    void ClosePosition(Position p, Instrument i, long now)
    {
        positions.Remove(p);
        decimal openMargin = i.Notional(p.OpenMaxPos, p.AvgPx) / p.Lever;
        history.Insert(0, new Dictionary<string, object?>
        {
            ["instType"] = "SWAP", ["instId"] = p.InstId, ["uly"] = i.InstId[..^5], ["posId"] = p.PosId,
            ["mgnMode"] = p.MgnMode, ["posSide"] = p.PosSide, ["direction"] = p.PosSide, ["lever"] = N(p.Lever),
            ["type"] = "2", ["openAvgPx"] = N(p.AvgPx), ["nonSettleAvgPx"] = N(p.AvgPx),
            ["closeAvgPx"] = N(p.CloseValue / p.CloseTotalPos), ["openMaxPos"] = N(p.OpenMaxPos),
            ["closeTotalPos"] = N(p.CloseTotalPos), ["pnl"] = N(p.Pnl), ["fee"] = N(p.Fee), ["fundingFee"] = "0",
            ["liqPenalty"] = "0", ["realizedPnl"] = N(p.Pnl + p.Fee),
            ["pnlRatio"] = N(openMargin == 0 ? 0 : (p.Pnl + p.Fee) / openMargin), ["settledPnl"] = "",
            ["triggerPx"] = "", ["ccy"] = i.SettleCcy, ["cTime"] = p.CTime.ToString(), ["uTime"] = now.ToString(),
        });
    }

    // ---- test control ----

    /// <summary>POST /stub/price: moves the last price, pushes the ticker and fills resting orders it crosses.</summary>
    public (bool Ok, object Result) SetPrice(string? instId, string? lastText)
    {
        lock (gate)
        {
            var i = Inst(instId);
            if (i == null) return (false, new { error = "unknown instId " + instId });
            if (!TryDec(lastText, out var last) || last <= 0) return (false, new { error = "last must be a positive number" });
            i.Last = last;
            // High24h and Low24h can only widen; old extremes never age out of a 24-hour window.
            i.High24h = Math.Max(i.High24h, last);
            i.Low24h = Math.Min(i.Low24h, last);
            i.Ts = Now();
            PushTicker(i);
            var crossing = orders.Where(o => o.InstId == i.InstId && o.State == "live"
                && (o.Side == "buy" ? last <= o.Px : last >= o.Px)).ToList();
            foreach (var o in crossing) Fill(o, o.Px, "M");
            return (true, new { ticker = TickerJson(i), filled = crossing.Select(o => o.OrdId).ToList() });
        }
    }

    /// <summary>GET /stub/state: everything a test may want to check.</summary>
    public object State()
    {
        lock (gate)
        {
            var balances = cash.Keys.ToDictionary(c => c, c => new
            {
                cashBal = N(Cash(c)), margin = N(PosMarginOf(c)), ordFrozen = N(OrderFrozenOf(c)), availBal = N(Avail(c)),
                eq = N(Cash(c) + UplOf(c)),
            });
            return new
            {
                balance = balances, posMode, leverage = levers.ToDictionary(kv => kv.Key, kv => N(kv.Value)),
                positions = positions.Select(PositionJson).ToList(),
                pendingOrders = orders.Where(o => o.State == "live").Select(OrderJson).ToList(),
                history, orders = orders.Select(OrderJson).ToList(), tickers = instruments.Select(TickerJson).ToList(),
                sockets = peers.Count,
            };
        }
    }
}

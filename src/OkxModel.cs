/*
 * Defines plain data shapes, nested inside OkxModel, that mirror request and reply messages. There
 * are envelopes with code, msg and a data list for request replies, arg-plus-data shapes for
 * streamed channel messages, and login and subscribe request shapes. Okx-prefixed and
 * Bitget-prefixed types sit side by side, and some are reused: WsSubscribeReq builds an outgoing
 * subscription and also reads the arg echoed back in candle, fill and order messages. No type
 * holds logic, so the only rules are the property types. Decimal, long and int fields hold
 * numbers, string fields keep raw text, and a list field left unset stays null.
 */
using System.Collections.Generic;

namespace ZalsaDex
{
    /// <summary>
    /// Acts only as a container with no members of its own, so each shape is named through it, as
    /// in OkxModel.OkxTicker.
    /// </summary>
    public class OkxModel
    {
        /// <summary>
        /// Carries a candle message. arg says which channel and instId the rows belong to, and each
        /// entry of data is one candle as a positional string array, so readers index into it and
        /// parse each field themselves.
        /// </summary>
        public class WsCandlestickChannel
        {
            public string action { get; set; }
            public WsSubscribeReq arg { get; set; }
            /// <summary>
            /// Stays null when a message has no data field, so check it before iterating.
            /// </summary>
            public List<string[]> data { get; set; }
        }
        /// <summary>
        /// Builds an outgoing subscription and also reads the arg echoed back by
        /// WsCandlestickChannel, WsFillChannel and WsOrderChannel, so renaming or adding a property
        /// changes both the request written and the messages read.
        /// </summary>
        public class WsSubscribeReq
        {
            public string channel { get; set; }
            public string instId { get; set; }
        }
        /// <summary>
        /// Market message whose arg uses WsMarketChannelRes, a separate type with the same two
        /// fields as WsSubscribeReq, so a change to one is not carried over to the other.
        /// </summary>
        public class WsMarketChannel
        {
            public WsMarketChannelRes arg { get; set; }
            public List<OkxTicker> data { get; set; }
        }
        public class WsMarketChannelRes
        {
            public string channel { get; set; }
            public string instId { get; set; }
        }
        /// <summary>
        /// Login request holding the key, passphrase, timestamp and signature as strings, so any
        /// numeric value must be turned into text before it is set; since it holds the passphrase,
        /// serializing or logging an instance exposes it.
        /// </summary>
        public class WsLoginReq
        {
           
            public string apiKey { get; set; }
       
            public string passphrase { get; set; }
      
            public string timestamp { get; set; }
   
            public string sign { get; set; }
        }
        /// <summary>
        /// Subscription shape keyed by instType rather than instId, kept apart from WsSubscribeReq,
        /// and not used as the arg of any message type here.
        /// </summary>
        public class WsSubscribeReqOrder
        {     
            public string instType { get; set; }
            public string channel { get; set; }
        }
        /// <summary>
        /// Fill message whose rows use the BitgetFills shape, while its arg uses the same
        /// WsSubscribeReq as the other channel messages.
        /// </summary>
        public class WsFillChannel
        {
            public string action { get; set; }
            public WsSubscribeReq arg { get; set; }
            public List<BitgetFills> data { get; set; }
        }
        /// <summary>
        /// Order row in which quantities mix types: sz stays a string while accFillSz and avgPx are
        /// decimals. Comparing filled against ordered size therefore needs sz parsed first; for
        /// example sz "4" parsed to 4 with accFillSz 1 gives a ratio of 0.25.
        /// </summary>
        public class OkxAsset
        {
            public string instId { get; set; }
            public string ordId { get; set; }
            public string clOrdId { get; set; }
            public string side { get; set; }
            public string posSide { get; set; }
            public string ordType { get; set; }
            public string sz { get; set; }
            public decimal accFillSz { get; set; }
            public string fillPx { get; set; }
            public decimal avgPx { get; set; }
            public string state { get; set; }
            public string fee { get; set; }
            public string feeCcy { get; set; }
            public string ts { get; set; }
            public string fillNotionalUsd { get; set; }
        }
        /// <summary>
        /// Order message with eventType beside arg; its data holds OkxAsset rows.
        /// </summary>
        public class WsOrderChannel
        {
            public WsSubscribeReq arg { get; set; }
            public string eventType { get; set; }
            public List<OkxAsset> data { get; set; }
        }
        /// <summary>
        /// Order shape in which accBaseVolume, fillPrice, price and priceAvg are decimals, while
        /// size, baseVolume, leverage and every fee, time and id field are strings, so arithmetic
        /// across size and volume needs explicit parsing.
        /// </summary>
        public class BitgetOrders
        {
            public decimal accBaseVolume { get; set; }
            public string cTime { get; set; }
            public string clientOId { get; set; }
            public string fillFee { get; set; }
            public string fillFeeCoin { get; set; }
            public string fillNotionalUsd { get; set; }
            public decimal fillPrice { get; set; }
            public string baseVolume { get; set; }
            public string fillTime { get; set; }
            public string force { get; set; }
            public string instId { get; set; }
            public string leverage { get; set; }
            public string marginCoin { get; set; }
            public string marginMode { get; set; }
            public string notionalUsd { get; set; }
            public string orderId { get; set; }
            public string orderType { get; set; }
            public string pnl { get; set; }
            public string posMode { get; set; }
            public string posSide { get; set; }
            public decimal price { get; set; }
            public decimal priceAvg { get; set; }
            public string reduceOnly { get; set; }
            public string stpMode { get; set; }
            public string side { get; set; }
            public string size { get; set; }
            public string enterPointSource { get; set; }
            public string status { get; set; }
            public string tradeScope { get; set; }
            public string tradeId { get; set; }
            public string tradeSide { get; set; }
            public string uTime { get; set; }
        }
        /// <summary>
        /// Fill row in which price, baseVolume and quoteVolume are decimals ready for arithmetic,
        /// while profit, cTime and uTime stay strings and need parsing before being compared.
        /// </summary>
        public class BitgetFills
        {
            public string orderId { get; set; }
            public string tradeId { get; set; }
            public string symbol { get; set; }
            public string side { get; set; }
            public string orderType { get; set; }
            public string posMode { get; set; }
            public decimal price { get; set; }
            public decimal baseVolume { get; set; }
            public decimal quoteVolume { get; set; }
            public string profit { get; set; }
            public string tradeSide { get; set; }
            public string tradeScope { get; set; }
            public string cTime { get; set; }
            public string uTime { get; set; }
        }
        /// <summary>
        /// Candle reply whose data rows are positional string arrays, the same row shape as
        /// WsCandlestickChannel.data; it carries requestTime where ResOkxCandle carries instId.
        /// </summary>
        public class ResBitgetCandle
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string requestTime { get; set; }
            public List<string[]> data { get; set; }
        }
        /// <summary>
        /// Candle reply with the same row shape as ResBitgetCandle, with instId given once on the
        /// envelope rather than on each row.
        /// </summary>
        public class ResOkxCandle
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string instId { get; set; }
            public List<string[]> data { get; set; }
        }
        /// <summary>
        /// Envelope whose data is a list even when one order is expected, so a single order is read
        /// as the first item after checking the list is non-null and non-empty.
        /// </summary>
        public class ResOkxOrder
        {
            public string code { get; set; }
            public string msg { get; set; }
            public List<OkxOrder> data { get; set; }
        }
        /// <summary>
        /// Order row in which sz, accFillSz, pnl and realizedPnl are decimals and cTime and uTime
        /// are long, while px, fee, lever and both average prices stay strings.
        /// </summary>
        public class OkxOrder
        {
            public string instId { get; set; }
            public string ordId { get; set; }
            public string clOrdId { get; set; }
            public string side { get; set; }
            public string posSide { get; set; }
            public string px { get; set; }
            public decimal sz { get; set; }
            public decimal accFillSz { get; set; }
            public string state { get; set; }
            /// <summary>
            /// cTime and uTime are long here but strings in OkxAsset and OkxPosition, so timestamps
            /// from these shapes must be converted to one type before being compared or sorted.
            /// </summary>
            public long cTime { get; set; }
            public long uTime { get; set; }
            public string lever { get; set; }
            public decimal pnl { get; set; }
            public string fee { get; set; }
            public decimal realizedPnl { get; set; }
            public string openAvgPx { get; set; }
            public string closeAvgPx { get; set; }
            public string mgnMode { get; set; }
            public string openMaxPos { get; set; }
            public string closeTotalPos { get; set; }
        }
        /// <summary>
        /// Order row whose size, baseVolume, fee and totalProfits are decimals and whose times are
        /// long, while price and priceAvg stay strings.
        /// </summary>
        public class BitgetOrderList
        {
            public string symbol { get; set; }
            public decimal size { get; set; }
            public string orderId { get; set; }
            public string clientOid { get; set; }
            public decimal baseVolume { get; set; }
            public decimal fee { get; set; }
            public string price { get; set; }
            public string priceAvg { get; set; }
            public string status { get; set; }
            public string side { get; set; }
            public string force { get; set; }
            public decimal totalProfits { get; set; }
            public string posSide { get; set; }
            public string marginCoin { get; set; }
            public string quoteVolume { get; set; }
            /// <summary>
            /// An int, unlike the string lever on OkxOrder and OkxLeverage, so leverage from the
            /// two families must be brought to one type before being compared.
            /// </summary>
            public int leverage { get; set; }
            public string marginMode { get; set; }
            public string enterPointSource { get; set; }
            public string tradeSide { get; set; }
            public string posMode { get; set; }
            public string orderType { get; set; }
            public string orderSource { get; set; }
            public long cTime { get; set; }
            public long uTime { get; set; }
            public string presetStopSurplusPrice { get; set; }
            public string presetStopLossPrice { get; set; }
        }
        /// <summary>
        /// Position history row in which every amount, average price, fee and funding value is
        /// decimal and both times are long, so unlike OkxPosition it needs no parsing before
        /// arithmetic.
        /// </summary>
        public class BitgetPositionList
        {
            public string positionId { get; set; }
            public string marginCoin { get; set; }
            public string symbol { get; set; }
            public string holdSide { get; set; }
            public decimal openAvgPrice { get; set; }
            public decimal closeAvgPrice { get; set; }
            public string marginMode { get; set; }
            public decimal openTotalPos { get; set; }
            public decimal closeTotalPos { get; set; }
            public decimal pnl { get; set; }
            public decimal netProfit { get; set; }
            public decimal totalFunding { get; set; }
            public decimal openFee { get; set; }
            public decimal closeFee { get; set; }
            public long cTime { get; set; }
            public long uTime { get; set; }
        }
        /// <summary>
        /// Ticker envelope listing BitgetTicker rows, with requestTime on the envelope.
        /// </summary>
        public class ResBitgetTicker
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string requestTime { get; set; }
            public List<BitgetTicker> data { get; set; }
        }
        /// <summary>
        /// Ticker row in which only lastPr and quoteVolume are decimals; bid, ask, 24-hour and
        /// index values stay strings and need parsing before use in calculations.
        /// </summary>
        public class BitgetTicker
        {
            public string symbol { get; set; }
            public decimal lastPr { get; set; }
            public string askPr { get; set; }
            public string bidPr { get; set; }
            public string bidSz { get; set; }
            public string askSz { get; set; }
            public string high24h { get; set; }
            public string low24h { get; set; }
            public string ts { get; set; }
            public string change24h { get; set; }
            public string baseVolume { get; set; }
            public decimal quoteVolume { get; set; }
            public string usdtVolume { get; set; }
            public string openUtc { get; set; }
            public string changeUtc24h { get; set; }
            public string indexPrice { get; set; }
            public string holdingAmount { get; set; }
            public string deliveryStartTime { get; set; }
            public string deliveryTime { get; set; }
            public string deliveryStatus { get; set; }
            public string open24h { get; set; }
        }
        public class ResOkxTicker
        {
            public string code { get; set; }
            public string msg { get; set; }
            public List<OkxTicker> data { get; set; }
        }
        /// <summary>
        /// Ticker row whose prices and sizes, from last through low24h, are strings, while the
        /// volume, change and contract fields below are decimals.
        /// </summary>
        public class OkxTicker
        {
            public string channel { get; set; }
            public string instType { get; set; }
            public string instId { get; set; }
            public string last { get; set; }
            public string lastSz { get; set; }
            public string askPx { get; set; }
            public string askSz { get; set; }
            public string bidPx { get; set; }
            public string bidSz { get; set; }
            public string open24h { get; set; }
            public string high24h { get; set; }
            public string low24h { get; set; }
            /// <summary>
            /// volCcy24h, vol24h, volume, change24h, lotSz and ctVal are decimal, and any of them
            /// missing from a message stays at zero, so a zero here can mean absent rather than a
            /// real value.
            /// </summary>
            public decimal volCcy24h { get; set; }
            public decimal vol24h { get; set; }
            public string sodUtc0 { get; set; }
            public string sodUtc8 { get; set; }
            public string ts { get; set; }
            /// <summary>
            /// volume and change24h are kept on the same shape as the streamed ticker, so one
            /// OkxTicker list serves both the REST response and WsMarketChannel.
            /// </summary>
            public decimal volume { get; set; }
            public decimal change24h { get; set; }
            /// <summary>
            /// lotSz and ctVal are decimal here but strings on OkxInstrument, so moving a value
            /// from one to the other needs parsing; for example the text "0.01" becomes 0.01m.
            /// </summary>
            public decimal lotSz { get; set; }
            public decimal ctVal { get; set; }
        }
        /// <summary>
        /// Instrument envelope listing OkxInstrument rows.
        /// </summary>
        public class ResOkxInstrument
        {
            public string code { get; set; }
            public string msg { get; set; }
            public List<OkxInstrument> data { get; set; }
        }
        /// <summary>
        /// Instrument row holding only instId, lever, lotSz and ctVal, all as strings.
        /// </summary>
        public class OkxInstrument
        {
            public string instId { get; set; }
            public string lever { get; set; }
            public string lotSz { get; set; }
            public string ctVal { get; set; }
        }
        /// <summary>
        /// Leverage envelope listing OkxLeverage rows.
        /// </summary>
        public class ResOkxLeverage
        {
            public string code { get; set; }
            public string msg { get; set; }
            public List<OkxLeverage> data { get; set; }
        }
        /// <summary>
        /// Each row pairs a string lever with one instId, mgnMode and posSide.
        /// </summary>
        public class OkxLeverage
        {
            public string instId { get; set; }
            public string lever { get; set; }
            public string mgnMode { get; set; }
            public string posSide { get; set; }
        }
        public class ResOkxConfig
        {
            public string code { get; set; }
            public string msg { get; set; }
            public List<OkxConfig> data { get; set; }
        }
        /// <summary>
        /// Config row exposing only posMode; any other field of a reply has no property to land in.
        /// </summary>
        public class OkxConfig
        {
            public string posMode { get; set; }
        }
        /// <summary>
        /// Balance envelope nesting two lists: data holds OkxBalance entries and each entry holds
        /// its own details. Finding one currency's balance means taking an entry and scanning its
        /// details by ccy.
        /// </summary>
        public class ResOkxBalance
        {
            public string code { get; set; }
            public string msg { get; set; }
            public List<OkxBalance> data { get; set; }
        }
        public class OkxBalance
        {
            /// <summary>
            /// totalEq stays a string while eq and availBal on the details are decimals, so a total
            /// summed from details must be formatted, or totalEq parsed, before the two are
            /// compared.
            /// </summary>
            public string totalEq { get; set; }
            public List<OkxBalanceDetails> details { get; set; }
        }
        public class OkxBalanceDetails
        {
            public string ccy { get; set; }
            public decimal eq { get; set; }
            public decimal availBal { get; set; }
        }
        /// <summary>
        /// Envelope listing BitgetAsset rows, with requestTime beside code and msg.
        /// </summary>
        public class ResBitgetAsset
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string requestTime { get; set; }
            public List<BitgetAsset> data { get; set; }
        }
        /// <summary>
        /// Row that carries both account-level fields, such as accountEquity, and position-level
        /// fields, such as holdSide and liquidationPrice. Any it does not receive stay null for
        /// strings and zero for numbers. usdtBalance is a decimal here but a string on BitgetVal,
        /// and posId and instId exist only here.
        /// </summary>
        public class BitgetAsset
        {
            public string accountType { get; set; }
            public decimal usdtBalance { get; set; }
            public string posId { get; set; }
            public string instId { get; set; }
            public string marginCoin { get; set; }
            public string symbol { get; set; }
            public string holdSide { get; set; }
            public string openDelegateSize { get; set; }
            public string marginSize { get; set; }
            public string available { get; set; }
            public string locked { get; set; }
            public string total { get; set; }
            public int leverage { get; set; }
            public string achievedProfits { get; set; }
            public string openPriceAvg { get; set; }
            public string marginMode { get; set; }
            public string posMode { get; set; }
            public string unrealizedPL { get; set; }
            public string liquidationPrice { get; set; }
            public string keepMarginRate { get; set; }
            public string markPrice { get; set; }
            public string breakEvenPrice { get; set; }
            public string totalFee { get; set; }
            public string deductedFee { get; set; }
            public string marginRatio { get; set; }
            public string cTime { get; set; }
            public string crossedMaxAvailable { get; set; }
            public string isolatedMaxAvailable { get; set; }
            public string maxTransferOut { get; set; }
            public string accountEquity { get; set; }
            public string usdtEquity { get; set; }
            public string btcEquity { get; set; }
            public string crossedRiskRate { get; set; }
            public string coupon { get; set; }
            /// <summary>
            /// Stays null when a reply carries no bills field; each Bill keeps its amounts as
            /// strings.
            /// </summary>
            public List<Bill> bills { get; set; }
        }
        /// <summary>
        /// Position envelope listing OkxPosition rows.
        /// </summary>
        public class ResOkxPosition
        {
            public string code { get; set; }
            public string msg { get; set; }
            public List<OkxPosition> data { get; set; }
        }
        /// <summary>
        /// Position row in which every field, including amounts, prices, ratios and times, is a
        /// string, so any arithmetic or ordering needs each value parsed first.
        /// </summary>
        public class OkxPosition
        {
            public string instType { get; set; }
            public string mgnMode { get; set; }
            public string posId { get; set; }
            public string posSide { get; set; }
            public string pos { get; set; }
            public string hedgedPos { get; set; }
            public string baseBal { get; set; }
            public string quoteBal { get; set; }
            public string baseBorrowed { get; set; }
            public string baseInterest { get; set; }
            public string quoteBorrowed { get; set; }
            public string quoteInterest { get; set; }
            public string posCcy { get; set; }
            public string availPos { get; set; }
            public string avgPx { get; set; }
            public string nonSettleAvgPx { get; set; }
            public string markPx { get; set; }
            public string upl { get; set; }
            public string uplRatio { get; set; }
            public string uplLastPx { get; set; }
            public string uplRatioLastPx { get; set; }
            public string instId { get; set; }
            public string availBal { get; set; }
            public string lever { get; set; }
            public string liqPx { get; set; }
            public string imr { get; set; }
            public string margin { get; set; }
            public string mgnRatio { get; set; }
            public string mmr { get; set; }
            public string liab { get; set; }
            public string liabCcy { get; set; }
            public string interest { get; set; }
            public string tradeId { get; set; }
            public string optVal { get; set; }
            public string pendingCloseOrdLiabVal { get; set; }
            public string notionalUsd { get; set; }
            public string adl { get; set; }
            public string ccy { get; set; }
            public string last { get; set; }
            public string idxPx { get; set; }
            public string usdPx { get; set; }
            public string bePx { get; set; }
            public string realizedPnl { get; set; }
            public string settledPnl { get; set; }
            public string pnl { get; set; }
            public string fee { get; set; }
            public string fundingFee { get; set; }
            public string cTime { get; set; }
            public string uTime { get; set; }
        }
        /// <summary>
        /// Position envelope listing BitgetPosition rows.
        /// </summary>
        public class ResBitgetPosition
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string requestTime { get; set; }
            public List<BitgetPosition> data { get; set; }
        }
        /// <summary>
        /// Position row in which available, openPriceAvg and markPrice are decimals and leverage an
        /// int, so these combine without parsing. For example, (markPrice - openPriceAvg) *
        /// available with 105, 100 and 2 gives 10, while unrealizedPL and the other amounts stay
        /// strings.
        /// </summary>
        public class BitgetPosition
        {
            public string marginCoin { get; set; }
            public string symbol { get; set; }
            public string holdSide { get; set; }
            public string openDelegateSize { get; set; }
            public string marginSize { get; set; }
            public decimal available { get; set; }
            public string locked { get; set; }
            public string total { get; set; }
            public int leverage { get; set; }
            public string achievedProfits { get; set; }
            public decimal openPriceAvg { get; set; }
            public string marginMode { get; set; }
            public string posMode { get; set; }
            public string unrealizedPL { get; set; }
            public string liquidationPrice { get; set; }
            public string keepMarginRate { get; set; }
            public decimal markPrice { get; set; }
            public string breakEvenPrice { get; set; }
            public string totalFee { get; set; }
            public string deductedFee { get; set; }
            public string marginRatio { get; set; }
            public string cTime { get; set; }
        }
        /// <summary>
        /// Envelope whose data is a list of BitgetVal; BitgetRes2 wraps the same BitgetVal as a
        /// single object instead.
        /// </summary>
        public class BitgetRes
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string requestTime { get; set; }
            public List<BitgetVal> data { get; set; }
        }
        /// <summary>
        /// Close copy of BitgetAsset without posId and instId and with usdtBalance as a string;
        /// only leverage is numeric, so every amount read from it needs parsing.
        /// </summary>
        public class BitgetVal
        {
            public string accountType { get; set; }
            public string usdtBalance { get; set; }
            public string marginCoin { get; set; }
            public string symbol { get; set; }
            public string holdSide { get; set; }
            public string openDelegateSize { get; set; }
            public string marginSize { get; set; }
            public string available { get; set; }
            public string locked { get; set; }
            public string total { get; set; }
            public int leverage { get; set; }
            public string achievedProfits { get; set; }
            public string openPriceAvg { get; set; }
            public string marginMode { get; set; }
            public string posMode { get; set; }
            public string unrealizedPL { get; set; }
            public string liquidationPrice { get; set; }
            public string keepMarginRate { get; set; }
            public string markPrice { get; set; }
            public string breakEvenPrice { get; set; }
            public string totalFee { get; set; }
            public string deductedFee { get; set; }
            public string marginRatio { get; set; }
            public string cTime { get; set; }
            public string crossedMaxAvailable { get; set; }
            public string isolatedMaxAvailable { get; set; }
            public string maxTransferOut { get; set; }
            public string accountEquity { get; set; }
            public string usdtEquity { get; set; }
            public string btcEquity { get; set; }
            public string crossedRiskRate { get; set; }
            public string coupon { get; set; }
            public List<Bill> bills { get; set; }
        }
        /// <summary>
        /// Same envelope as BitgetRes except that data is one BitgetVal. A reply whose data is an
        /// array will not map onto this shape, and one whose data is a single object will not map
        /// onto BitgetRes.
        /// </summary>
        public class BitgetRes2
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string requestTime { get; set; }
            public BitgetVal data { get; set; }
        }
        /// <summary>
        /// Bill entry whose balance and amount are strings, so summing bills requires parsing each
        /// amount.
        /// </summary>
        public class Bill
        {
            public string symbol { get; set; }
            public string balance { get; set; }
            public string businessType { get; set; }
            public string amount { get; set; }
        }
        /// <summary>
        /// Order placement envelope whose data lists PlaceOrder items, each with its own sMsg, so a
        /// per-order message is read from each item rather than from the envelope msg; inTime and
        /// outTime stay strings.
        /// </summary>
        public class ResOkxPlaceOrder
        {
            public string code { get; set; }
            public string msg { get; set; }
            public string inTime { get; set; }
            public string outTime { get; set; }
            public List<PlaceOrder> data { get; set; }
        }
        public class PlaceOrder
        {
            public string clientOid { get; set; }
            public string orderId { get; set; }
            public string sMsg { get; set; }
        }
        /// <summary>
        /// Envelope with only code and msg and no data property, so any payload in a reply is
        /// dropped when read into this shape.
        /// </summary>
        public class ResAccountInformation
        {
            public string code { get; set; }
            public string msg { get; set; }
        }
        /// <summary>
        /// Account row whose fields are all strings, including regisTime, and which no envelope
        /// here wraps.
        /// </summary>
        public class AccountInformation
        {
            public string userId { get; set; }
            public string inviterId { get; set; }
            public string ips { get; set; }
            public string parentId { get; set; }
            public string traderType { get; set; }
            public string channelCode { get; set; }
            public string channel { get; set; }
            public string regisTime { get; set; }
        }
    }
}

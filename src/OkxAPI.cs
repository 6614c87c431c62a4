/*
 * Wraps the OKX v5 REST and WebSocket interfaces for USDT perpetual swaps. Each REST method builds
 * a path with its query already in it and hands it to requestAPI or requestAPIWithBody. Those sign
 * timestamp, method, path and body with HMAC-SHA256, block until the reply arrives, and return its
 * text; the caller logs it and deserializes it into an OkxModel type. The public socket subscribes
 * tickers for BTC and the coins in Common's two lists and passes each whole message to
 * MainForm.Ws_OnMessage, while the private socket logs in and passes messages to Ws_OnMessage_My.
 * The ping methods send a text ping on the current socket and start a new connection when that
 * send fails, with the loop-running flags keeping a second connection from starting while a
 * receive loop still owns the socket.
 */
using Newtonsoft.Json;
using static ZalsaDex.OkxModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ZalsaDex
{
    public class OkxAPI
    {
        /// <summary>
        /// Holds the key, secret and passphrase that both request methods and the private login
        /// read, and sends every REST request; built once in the constructor, which throws if any
        /// credential is blank.
        /// </summary>
        public MyHttpClient httpClient;
        /// <summary>
        /// Assigned inside getPublicWebSocketMarket's using block, so after a loop ends it still
        /// refers to a disposed socket; a later send on it throws, and getPublicWebSocketPing
        /// reacts to that by reconnecting.
        /// </summary>
        private ClientWebSocket publicWebSocket;
        private ClientWebSocket businessWebSocket;
        /// <summary>
        /// Assigned inside getPrivateWebSocketLogin's using block and read by the private ping and
        /// the order subscription; it stays null until the first login call.
        /// </summary>
        private ClientWebSocket privateWebSocket;
        // True from a connect until its receive loop ends without an error; while it holds, a
        // failed ping leaves the reconnect to that loop, so only one connection runs per socket.
        private bool publicLoopRunning;
        /// <summary>
        /// Private-socket counterpart of publicLoopRunning, set by getPrivateWebSocketLogin and
        /// read by getPrivateWebSocketPing.
        /// </summary>
        private bool privateLoopRunning;
        /// <summary>
        /// Credential checks happen in MyHttpClient's constructor, so an OkxAPI cannot be built
        /// with a null or whitespace-only key, secret or passphrase.
        /// </summary>
        public OkxAPI(string accessKey, string secretKey, string passPhrase)
        {
            httpClient = new MyHttpClient(accessKey, secretKey, passPhrase);
        }

        /// <summary>
        /// Fetches one swap instrument by putting the symbol straight into the query of the signed
        /// path; the symbol is not escaped, so it must already be a plain instId such as
        /// BTC-USDT-SWAP.
        /// </summary>
        public ResOkxInstrument getInstrument(string symbol)
        {
            // https://www.okx.com/docs-v5/zh/#rest-api-public-data
            string url = "/api/v5/public/instruments?instType=SWAP&instId=" + symbol;
            // queryString stays empty here and in every caller: the query is already part of url,
            // and url goes both into the prehash and into the request URI, so the signed text and
            // the sent path match.
            string queryString = "";
            string body = "";

            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getInstrument]" + res);
            return JsonConvert.DeserializeObject<ResOkxInstrument>(res);
        }

        /// <summary>
        /// Same request as getInstrument without instId, so the reply lists every swap instrument
        /// in one response.
        /// </summary>
        public ResOkxInstrument getInstrumentAll()
        {
            // https://www.okx.com/docs-v5/zh/#rest-api-public-data
            string url = "/api/v5/public/instruments?instType=SWAP";
            string queryString = "";
            string body = "";

            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getInstrumentAll]" + res);
            return JsonConvert.DeserializeObject<ResOkxInstrument>(res);
        }

        /// <summary>
        /// Loads tickers for all swaps, then keeps only the USDT-margined ones before returning.
        /// </summary>
        public ResOkxTicker getTickers()
        {
            // https://www.okx.com/docs-v5/zh/#rest-api-market-data
            string url = "/api/v5/market/tickers?instType=SWAP";
            string queryString = "";
            string body = "";

            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getTickers]" + res);
            ResOkxTicker resOkxTicker = JsonConvert.DeserializeObject<ResOkxTicker>(res);

            List<OkxTicker> tickers = new List<OkxTicker>();
            // If the deserialized reply has a null data list this loop throws, and nothing in this
            // method catches it.
            foreach (OkxTicker ticker in resOkxTicker.data)
            {
                // A suffix match: BTC-USDT-SWAP is kept, while BTC-USD-SWAP and BTC-USDC-SWAP are
                // dropped.
                if (ticker.instId.EndsWith("-USDT-SWAP") == true)
                    tickers.Add(ticker);
            }
            // The filtered list replaces data in the same object, so the caller sees only the kept
            // tickers.
            resOkxTicker.data = tickers;
            return resOkxTicker;
        }

        public ResOkxTicker getTicker(string symbol)
        {
            // https://www.okx.com/docs-v5/zh/#rest-api-market-data
            string url = "/api/v5/market/ticker?instId=" + symbol;
            string queryString = "";
            string body = "";

            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getTicker]" + res);
            ResOkxTicker resOkxTicker = JsonConvert.DeserializeObject<ResOkxTicker>(res);
            return resOkxTicker;
        }

        /// <summary>
        /// unit is sent as bar and count as limit. Any failure, whether in the request or in the
        /// JSON, is logged and turned into null, so callers must check the result for null.
        /// </summary>
        public ResOkxCandle getCandlestickData(string symbol, string unit, DateTime to = new DateTime(), int count = 1)
        {
            try
            {
                // Example: symbol BTC-USDT-SWAP, unit 1m and count 1 give
                // /api/v5/market/candles?instId=BTC-USDT-SWAP&bar=1m&limit=1.
                string url = "/api/v5/market/candles?instId=" + symbol + "&bar=" + unit + "&limit=" + count;
                string queryString = "";
                string body = "";

                string res = requestAPI(HttpMethod.Get, url, queryString, body);
                return JsonConvert.DeserializeObject<ResOkxCandle>(res);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR====getCandlestickData" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Signed GET of the account balance; the reply is only logged and deserialized, with no
        /// check of its code field here.
        /// </summary>
        public ResOkxBalance getAllAccountBalance()
        {
            // https://www.okx.com/docs-v5/zh/#order-book-trading-account-get-balance
            String url = "/api/v5/account/balance";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getAllAccountBalance]" + res);
            return JsonConvert.DeserializeObject<ResOkxBalance>(res);
        }

        /// <summary>
        /// Sends this v2 path to the same OKX_REST_URL base with the same OKX signing as every
        /// other call, and reads the reply as BitgetRes.
        /// </summary>
        public BitgetRes getAccounts()
        {
            String url = "/api/v2/mix/account/accounts?productType=USDT-FUTURES";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getAccounts]" + res);
            return JsonConvert.DeserializeObject<BitgetRes>(res);
        }

        public BitgetRes getAccount()
        {
            String url = "/api/v2/mix/account/accounts?productType=USDT-FUTURES&marginCoin=USDT";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getAccount]" + res);
            return JsonConvert.DeserializeObject<BitgetRes>(res);
        }

        /// <summary>
        /// Reads the same positions endpoint as getAllPositions but deserializes the reply into
        /// ResAccountInformation instead of ResOkxPosition.
        /// </summary>
        public ResAccountInformation getAccountInformation()
        {
            String url = "/api/v5/account/positions";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getAccountInformation]" + res);
            return JsonConvert.DeserializeObject<ResAccountInformation>(res);
        }

        public BitgetRes2 getBill()
        {
            String url = "/api/v2/mix/account/bill?productType=USDT-FUTURES";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getBill]" + res);
            return JsonConvert.DeserializeObject<BitgetRes2>(res);
        }

        public ResOkxPosition getAllPositions()
        {
            String url = "/api/v5/account/positions";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getAllPositions]" + res);
            return JsonConvert.DeserializeObject<ResOkxPosition>(res);
        }

        /// <summary>
        /// Lists open orders across all swap instruments in a single signed GET.
        /// </summary>
        public ResOkxOrder getPendingOrders()
        {
            // https://www.okx.com/docs-v5/zh/#order-book-trading-trade-get-order-list
            String url = "/api/v5/trade/orders-pending?instType=SWAP";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getPendingOrders]" + res);
            return JsonConvert.DeserializeObject<ResOkxOrder>(res);
        }

        public ResOkxOrder getHistoryOrders()
        {
            String url = "/api/v5/trade/orders-history?instType=SWAP";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getHistoryOrders]" + res);
            return JsonConvert.DeserializeObject<ResOkxOrder>(res);
        }

        /// <summary>
        /// Closed-position history for swaps, capped at 100 rows by limit and read into the order
        /// response type.
        /// </summary>
        public ResOkxOrder getHistoryPosition()
        {
            String url = "/api/v5/account/positions-history?instType=SWAP&limit=100";
            string queryString = "";
            string body = "";
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getHistoryPosition]" + res);
            return JsonConvert.DeserializeObject<ResOkxOrder>(res);
        }

        /// <summary>
        /// Posts a caller-built JSON body unchanged; the same string is signed and sent, so it must
        /// not be altered between the two. The raw reply text is returned, leaving error checks to
        /// the caller.
        /// </summary>
        public string setCancelOrder(string body)
        {
            String url = "/api/v5/trade/cancel-order";
            string queryString = "";
            Console.WriteLine("[setPlaceOrder body]" + body);
            string res = requestAPIWithBody(HttpMethod.Post, url, queryString, body);
            Console.WriteLine("[setCancelOrder response]" + res);
            return res;
        }

        /// <summary>
        /// Places an order from a caller-built JSON body and returns the raw reply text without
        /// parsing it.
        /// </summary>
        public string setPlaceOrder(string body)
        {
            String url = "/api/v5/trade/order";
            string queryString = "";
            Console.WriteLine("[setPlaceOrder body]" + body);
            string res = requestAPIWithBody(HttpMethod.Post, url, queryString, body);
            Console.WriteLine("[setPlaceOrder response]" + res);
            return res;
        }

        /// <summary>
        /// The leverage body is built by the caller; the reply is parsed into ResOkxLeverage.
        /// </summary>
        public ResOkxLeverage setLeverage(string body)
        {
            String url = "/api/v5/account/set-leverage";
            string queryString = "";
            Console.WriteLine("[setLeverage body]" + body);
            string res = requestAPIWithBody(HttpMethod.Post, url, queryString, body);
            Console.WriteLine("[setLeverage response]" + res);
            return JsonConvert.DeserializeObject<ResOkxLeverage>(res);
        }

        /// <summary>
        /// Parsed into ResOkxLeverage, the same type setLeverage uses.
        /// </summary>
        public ResOkxLeverage setPositionMode(string body)
        {
            String url = "/api/v5/account/set-position-mode";
            string queryString = "";
            Console.WriteLine("[setPositionMode body]" + body);
            string res = requestAPIWithBody(HttpMethod.Post, url, queryString, body);
            Console.WriteLine("[setPositionMode response]" + res);
            return JsonConvert.DeserializeObject<ResOkxLeverage>(res);
        }

        /// <summary>
        /// Logs the empty body before a signed GET of the account configuration.
        /// </summary>
        public ResOkxConfig getConfig()
        {
            String url = "/api/v5/account/config";
            string queryString = "";
            string body = "";
            Console.WriteLine("[getConfig body]" + body);
            string res = requestAPI(HttpMethod.Get, url, queryString, body);
            Console.WriteLine("[getConfig response]" + res);
            return JsonConvert.DeserializeObject<ResOkxConfig>(res);
        }


        // http://www.okx.com/docs/en/#spot_place_order
        // interface requestAPI reference 
        // https://www.okx.com/docs-v5/zh/#overview-signature-of-representative-code-okxapi-request
        private string requestAPIWithBody(HttpMethod httpMethod, string url, string queryString, string body)
        {
            // The same timestamp string goes into the prehash and the OK-ACCESS-TIMESTAMP header,
            // since the signature covers it.
            var timestamp = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            var strUrl = Constants.OKX_REST_URL + url;
            // The prehash is timestamp, then the upper-case method name from HttpMethod, then the
            // path with its query, then the body; a POST to /api/v5/trade/order signs the
            // timestamp followed by POST/api/v5/trade/order and the JSON text.
            var preHash = timestamp + httpMethod.Method + url + queryString + body;
            //sign
            var secretBytes = Encoding.ASCII.GetBytes(httpClient.SecretKey);
            var preHashBytes = Encoding.ASCII.GetBytes(preHash);
            byte[] hashedBytes;
            using (var hmac = new HMACSHA256(secretBytes))
                hashedBytes = hmac.ComputeHash(preHashBytes);
            // The base64 text of the HMAC-SHA256 digest is what goes into OK-ACCESS-SIGN.
            var hash = Convert.ToBase64String(hashedBytes);
            // 发送
            var requestMessage = new HttpRequestMessage(httpMethod, new Uri(strUrl));
            requestMessage.Headers.Add("OK-ACCESS-KEY", httpClient.AccessKey);
            requestMessage.Headers.Add("OK-ACCESS-SIGN", hash);
            requestMessage.Headers.Add("OK-ACCESS-PASSPHRASE", httpClient.PassPhrase);
            requestMessage.Headers.Add("OK-ACCESS-TIMESTAMP", timestamp);
            // The body goes out as UTF-8 with content type application/json.
            requestMessage.Content = new StringContent(body, Encoding.UTF8, "application/json");
            // Blocks the calling thread on .Result until the reply text is read, so a network
            // failure surfaces as an AggregateException. The HTTP status is not checked, so error
            // replies come back as text like any other.
            var response = httpClient.SendAsync(requestMessage).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        // http://www.okx.com/docs/en/#spot_place_order
        // interface requestAPI reference 
        // https://www.okx.com/docs-v5/zh/#overview-signature-of-representative-code-okxapi-request
        private string requestAPI(HttpMethod httpMethod, string url, string queryString, string body)
        {
            // Same signing as requestAPIWithBody; body is empty in every caller and no content is
            // attached, so the prehash reduces to timestamp, GET and the path.
            var timestamp = DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            var strUrl = Constants.OKX_REST_URL + url;
            var preHash = timestamp + httpMethod.Method + url + queryString + body;
            //sign
            var secretBytes = Encoding.ASCII.GetBytes(httpClient.SecretKey);
            var preHashBytes = Encoding.ASCII.GetBytes(preHash);
            byte[] hashedBytes;
            using (var hmac = new HMACSHA256(secretBytes))
                hashedBytes = hmac.ComputeHash(preHashBytes);
            var hash = Convert.ToBase64String(hashedBytes);
            // 发送
            var requestMessage = new HttpRequestMessage(httpMethod, new Uri(strUrl));
            requestMessage.Headers.Add("OK-ACCESS-KEY", httpClient.AccessKey);
            requestMessage.Headers.Add("OK-ACCESS-SIGN", hash);
            requestMessage.Headers.Add("OK-ACCESS-PASSPHRASE", httpClient.PassPhrase);
            requestMessage.Headers.Add("OK-ACCESS-TIMESTAMP", timestamp);
            var response = httpClient.SendAsync(requestMessage).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// HttpClient subclass that only adds the three credentials; the signing itself is done in
        /// OkxAPI.
        /// </summary>
        public class MyHttpClient : HttpClient
        {
            private string _accessKey;

            public string AccessKey
            {
                get { return _accessKey; }
                set { _accessKey = value; }
            }

            private string _secretKey;

            public string SecretKey
            {
                get { return _secretKey; }
                set { _secretKey = value; }
            }

            private string _passPhrase;

            public string PassPhrase
            {
                get { return _passPhrase; }
                set { _passPhrase = value; }
            }
            public MyHttpClient(string accessKey, string secretKey, string passPhrase)
            {
                // Whitespace-only values are rejected as well as null or empty ones, with
                // ArgumentNullException in each case.
                if (string.IsNullOrWhiteSpace(accessKey))
                    throw new ArgumentNullException("accessKey");
                if (string.IsNullOrWhiteSpace(secretKey))
                    throw new ArgumentNullException("secretKey");
                if (string.IsNullOrWhiteSpace(passPhrase))
                    throw new ArgumentNullException("passPhrase");
                _accessKey = accessKey;
                _secretKey = secretKey;
                _passPhrase = passPhrase;
            }
        }
        //   ws public

        // interface http API reference 
        // https://www.okx.com/docs-v5/zh/#overview-websocket
        // https://www.okx.com/docs-v5/zh/#socket-api-tickers-channel
        // https://www.okx.com/docs-v5/zh/#socket-api-candlesticks-channel
        public async void sendPublicWebSocketMarket(MainForm mainForm)
        {
            // Resends a ticker subscription on the socket that is already open, for example after
            // the coin lists change; it never connects, so with no socket yet it returns without
            // sending.
            try
            {
                if (publicWebSocket == null)
                {
                    return;
                }
                List<string> list = new List<string>();
                // BTC-USDT-SWAP is always added here, as in the initial subscription in
                // getPublicWebSocketMarket. Duplicates from the two coin lists are sent as they are.
                list.Add("BTC-USDT-SWAP");
                for (int i = 0; i < Common.coinAccountList.Count; ++i)
                {
                    list.Add(Common.coinAccountList[i]);
                }
                for (int i = 0; i < Common.coinHighList.Count; ++i)
                {
                    list.Add(Common.coinHighList[i]);
                }
                List<WsSubscribeReq> arg = new List<WsSubscribeReq>();
                foreach (string symbol in list)
                {
                    WsSubscribeReq item = new WsSubscribeReq();
                    item.channel = "tickers";
                    item.instId = symbol;
                    arg.Add(item);
                }
                // The anonymous object serializes to the same id, op and args shape as the
                // dictionary used in getPublicWebSocketMarket.
                var json = JsonConvert.SerializeObject(new
                {
                    id = "1",
                    op = "subscribe",
                    args = arg
                });
                Console.WriteLine("jsonPublicWebSocket2==============" + json);
                string request = json;
                var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(request));
                // On a closed or disposed socket this throws and the catch only logs it;
                // reconnecting is left to getPublicWebSocketPing.
                await publicWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ERROR][sendPublicWebSocketMarket]" + ex.Message);
            }
        }

        /// <summary>
        /// Opens the public connection, subscribes, then receives until the socket leaves Open.
        /// Being async void it cannot be awaited, and each call runs its own loop.
        /// </summary>
        public async void getPublicWebSocketMarket(MainForm mainForm)
        {
            try
            {
                // Set before connecting, so a ping that fails while the connect is still pending
                // does not start a second loop.
                publicLoopRunning = true;
                List<string> list = new List<string>();
                // BTC-USDT-SWAP feeds the BTC change label, with or without a holding in it.
                list.Add("BTC-USDT-SWAP");
                for (int i = 0; i < Common.coinAccountList.Count; ++i)
                {
                    list.Add(Common.coinAccountList[i]);
                }
                for (int i = 0; i < Common.coinHighList.Count; ++i)
                {
                    list.Add(Common.coinHighList[i]);
                }
                List<WsSubscribeReq> arg = new List<WsSubscribeReq>();
                foreach (string symbol in list)
                {
                    WsSubscribeReq item = new WsSubscribeReq();
                    item.channel = "tickers";
                    item.instId = symbol;
                    arg.Add(item);
                }
                var dic = new Dictionary<string, object>();
                dic.Add("id", "1");
                dic.Add("op", "subscribe");
                dic.Add("args", arg);
                var json = JsonConvert.SerializeObject(dic);
                Console.WriteLine("jsonPublicWebSocket1==============" + json);
                // The new socket replaces publicWebSocket before connecting, so ping and
                // resubscribe calls made from here on use it; leaving the using block disposes it
                // but leaves the field referring to it.
                using (publicWebSocket = new ClientWebSocket())
                {
                    var serverUri = new Uri(Constants.OKX_WS_URL + "/ws/v5/public");
                    await publicWebSocket.ConnectAsync(serverUri, CancellationToken.None);
                    string request = json;
                    var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(request));
                    await publicWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
                    // Each read fills this 1024-byte array, which is copied onto the end of buffer
                    // at offset until EndOfMessage.
                    var temporaryBuffer = new byte[1024]; // 임시 버퍼
                    var buffer = new byte[1024 * 5]; // 슬라이딩 메시지 버퍼
                    // offset counts the bytes gathered for the current message and goes back to 0
                    // once that message is decoded.
                    var offset = 0;
                    while (publicWebSocket.State == WebSocketState.Open)
                    {
                        WebSocketReceiveResult response;
                        do
                        {
                            // Example of the growth rule: with buffer at 5120 bytes and 5000
                            // gathered, a 1024-byte chunk needs 6024, so buffer grows to
                            // max(10240, 6024) = 10240.
                            response = await publicWebSocket.ReceiveAsync(new ArraySegment<byte>(temporaryBuffer), CancellationToken.None);
                            // 如果消息过大，调整数组 buffer
                            if (offset + response.Count > buffer.Length)
                                Array.Resize<byte>(ref buffer, Math.Max(buffer.Length * 2, offset + response.Count));
                            // 将读取到的内容复制到
                            Array.Copy(temporaryBuffer, 0, buffer, offset, response.Count);
                            offset += response.Count;
                            // 重置缓冲区
                            temporaryBuffer = new byte[1024];
                        } while (!response.EndOfMessage);

                        // A Close frame ends the loop without passing anything on. The method then
                        // returns normally, so no reconnect is scheduled from the catch block; the
                        // next failed ping connects again.
                        if (response.MessageType == WebSocketMessageType.Close)
                        {
                            await publicWebSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "Close response received", CancellationToken.None);
                            publicLoopRunning = false;
                            return;
                        }

                        // Only the gathered bytes are decoded, and only once the whole message is
                        // joined, so a multi-byte UTF-8 character split across chunks still
                        // decodes correctly.
                        var res = Encoding.UTF8.GetString(buffer, 0, offset);
                        // A fresh 5120-byte buffer per message keeps one large message from
                        // leaving a grown buffer behind.
                        buffer = new byte[1024 * 5];
                        offset = 0;
                        // Only empty text is dropped; every other message, whatever its content,
                        // goes to Ws_OnMessage, which therefore also receives non-ticker replies.
                        if (!String.IsNullOrEmpty(res))
                        {
                            mainForm.Ws_OnMessage(res);
                        }
                    }
                }
                // Reached when the state leaves Open without an exception and without the Close
                // branch above; clearing the flag lets the next failed ping reconnect.
                publicLoopRunning = false;
            }
            catch (Exception ex)
            {
                // Any error in connect, send or receive lands here. publicLoopRunning stays true
                // through the 3-second wait, and the retry starts a new loop without awaiting it,
                // so this call then ends.
                Console.WriteLine("[ERROR][getPublicWebSocketMarket]" + ex.Message);
                await Task.Delay(3000);
                this.getPublicWebSocketMarket(mainForm);
            }
        }

        /// <summary>
        /// Sends a literal text ping on the public socket; with no socket yet it opens the
        /// connection instead.
        /// </summary>
        public async void getPublicWebSocketPing(MainForm mainForm)
        {
            try
            {
                if (publicWebSocket == null)
                {
                    getPublicWebSocketMarket(mainForm);
                    return;
                }
                string request = "ping";
                var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(request));
                // Throws when the socket is disposed or no longer open, which leads to the
                // reconnect below.
                await publicWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ERROR][getPublicWebSocketPing]" + ex.Message);
                // A send failure on a closed or disposed socket starts a new public connection,
                // unless the receive loop is still running or waiting to reconnect.
                if (!publicLoopRunning)
                {
                    getPublicWebSocketMarket(mainForm);
                }
            }
        }

        // interface http API reference 
        // https://www.okx.com/docs-v5/zh/#websocket-api-subscribe
        // https://www.okx.com/docs-v5/zh/#order-book-trading-websocket-api
        // https://okcoinapi.github.io/docs/zh/#futures-websocket
        public string GenerateSignature(string timestamp, string method, string requestPath, string body, string secretKey)
        {
            // Unlike requestAPI, this signer upper-cases the method and encodes key and message as
            // UTF-8; the result is the base64 HMAC-SHA256 digest.
            string message = timestamp + method.ToUpper() + requestPath + body;
            byte[] keyBytes = Encoding.UTF8.GetBytes(secretKey);
            byte[] messageBytes = Encoding.UTF8.GetBytes(message);
            using (HMACSHA256 hmac = new HMACSHA256(keyBytes))
            {
                byte[] signatureBytes = hmac.ComputeHash(messageBytes);
                return Convert.ToBase64String(signatureBytes);
            }
        }

        public async void getPrivateWebSocketLogin(MainForm mainForm)
        {
            try
            {
                // The login timestamp is Unix time in seconds with three decimals: 1234567 ms
                // becomes 1234.567, and the invariant culture keeps the dot as the separator in
                // "1234.567".
                double timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
                string timestampStr = timestamp.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);
                // Signs GET /users/self/verify with an empty body, so the message is the timestamp
                // string followed by GET/users/self/verify.
                string sign = GenerateSignature(timestampStr, "GET", "/users/self/verify", "", httpClient.SecretKey);

                // interface http API reference 
                // https://www.okx.com/docs-v5/zh/#order-book-trading-websocket-api
                List<WsLoginReq> arg = new List<WsLoginReq>();
                WsLoginReq item = new WsLoginReq();
                item.apiKey = httpClient.AccessKey;
                item.timestamp = timestampStr;
                item.passphrase = httpClient.PassPhrase;
                item.sign = sign;
                arg.Add(item);

                var dic = new Dictionary<string, object>();
                dic.Add("op", "login");
                dic.Add("args", arg);
                var json = JsonConvert.SerializeObject(dic);
                Console.WriteLine("json==============login");
                // Set before connecting, so a ping that fails meanwhile does not start a second
                // login.
                privateLoopRunning = true;
                // The new socket replaces privateWebSocket before connecting, so ping and
                // subscribe calls use it; after the using block the field still refers to the
                // disposed socket.
                using (privateWebSocket = new ClientWebSocket())
                {
                    var serverUri = new Uri(Constants.OKX_WS_URL + "/ws/v5/private");
                    await privateWebSocket.ConnectAsync(serverUri, CancellationToken.None);
                    string request = json;
                    var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(request));
                    await privateWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
                    // Unlike the public loop, a Close frame is not handled separately: its payload
                    // is passed on like any message, and the loop ends once the state leaves Open.
                    while (privateWebSocket.State == WebSocketState.Open)
                    {
                        // ReceiveAsync results are joined until EndOfMessage, so a message larger
                        // than 10000 bytes or sent in fragments reaches the handler whole.
                        var bytesReceived = new ArraySegment<byte>(new byte[10000]);
                        // A new MemoryStream per message keeps fragments of different messages
                        // apart.
                        var message = new System.IO.MemoryStream();
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await privateWebSocket.ReceiveAsync(bytesReceived, CancellationToken.None);
                            message.Write(bytesReceived.Array, 0, result.Count);
                        } while (!result.EndOfMessage);
                        string stringSegment = Encoding.UTF8.GetString(message.ToArray());
                        // Every message on this socket, whatever its op, goes to Ws_OnMessage_My.
                        mainForm.Ws_OnMessage_My(stringSegment);
                    }
                }
                privateLoopRunning = false;
            }
            catch (Exception ex)
            {
                // Same 3-second wait and unawaited retry as the public loop; the retry computes a
                // fresh timestamp and signature.
                Console.WriteLine("[ERROR][getPrivateWebSocketLogin]" + ex.Message);
                await Task.Delay(3000);
                this.getPrivateWebSocketLogin(mainForm);
            }
        }

        /// <summary>
        /// Sends a literal text ping on the private socket; with no socket yet it logs in instead.
        /// </summary>
        public async void getPrivateWebSocketPing(MainForm mainForm)
        {
            try
            {
                if (privateWebSocket == null)
                {
                    getPrivateWebSocketLogin(mainForm);
                    return;
                }
                string request = "ping";
                var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(request));
                await privateWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ERROR][getPrivateWebSocketPing]" + ex.Message);
                // A failed ping triggers a full new login, not just a resubscribe, unless the
                // receive loop is still running or waiting to log in again.
                if (!privateLoopRunning)
                {
                    getPrivateWebSocketLogin(mainForm);
                }
            }
        }

        /// <summary>
        /// Subscribes to order updates for all swaps on the socket opened by
        /// getPrivateWebSocketLogin, so it must follow that connect. Before it, privateWebSocket is
        /// null and the exception is only logged. A reconnect opens a new socket without this
        /// subscription, so it has to be sent again.
        /// </summary>
        public async void getPrivateWebSocketOrder()
        {
            //https://www.okx.com/docs-v5/zh/#websocket-api-private-channel-order-channel
            Console.WriteLine("getPrivateWebSocketPosition==============");
            try
            {
                List<WsSubscribeReqOrder> arg = new List<WsSubscribeReqOrder>();
                WsSubscribeReqOrder item = new WsSubscribeReqOrder();
                item.channel = "orders";
                item.instType = "SWAP";
                arg.Add(item);

                // This subscribe message has no id field, unlike the public ones.
                var json = JsonConvert.SerializeObject(new
                {
                    op = "subscribe",
                    args = arg
                });
                Console.WriteLine("getWebSocket4 json==============" + json);
                string request = json;
                var bytesToSend = new ArraySegment<byte>(Encoding.UTF8.GetBytes(request));
                await privateWebSocket.SendAsync(bytesToSend, WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception ex)
            {
                Console.WriteLine("[ERROR][getPrivateWebSocketOrder]" + ex.Message);
            }
        }
    }
}

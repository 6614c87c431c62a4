/*
 * Keeps the session in two fields: StartWebSocketClient creates both fresh on each call, and Stop
 * acts on them. Cancelling the token ends any pending connect, send or receive, and aborting the
 * socket also ends the read loop. Each message is read in 8 KB pieces and joined until
 * EndOfMessage, and the complete text goes to the form. IsConnected reads the same socket field,
 * so it is false before any start and as soon as the socket leaves the Open state.
 */
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZalsaDex
{
    /// <summary>
    /// 트레이딩뷰 신호 중계서버 웹소켓 클라이언트
    /// </summary>
    public class MangoClient
    {
        private ClientWebSocket _webSocket;
        private CancellationTokenSource _cts;

        public bool IsConnected
        {
            get { return _webSocket != null && _webSocket.State == WebSocketState.Open; }
        }

        /// <summary>
        /// 중계서버 접속, 인증키 전송 후 수신 메시지를 form.Ws_OnMessageTradingView로 전달
        /// </summary>
        public async Task StartWebSocketClient(MainForm form, string authKey)
        {
            _cts = new CancellationTokenSource();
            _webSocket = new ClientWebSocket();
            try
            {
                await _webSocket.ConnectAsync(new Uri(Constants.RELAY_URL), _cts.Token);

                string login = JsonConvert.SerializeObject(new { type = "LOGIN", approveKey = authKey, programId = Constants.PROGRAM_ID });
                await _webSocket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(login)), WebSocketMessageType.Text, true, _cts.Token);

                byte[] buffer = new byte[8192];
                while (_webSocket.State == WebSocketState.Open)
                {
                    StringBuilder sb = new StringBuilder();
                    WebSocketReceiveResult result;
                    // A message longer than the buffer arrives in several reads, and EndOfMessage
                    // marks the last one, so sb holds the whole message text when this loop exits.
                    do
                    {
                        result = await _webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), _cts.Token);
                        sb.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);

                    // A close frame from the server is answered with CloseOutputAsync and ends the
                    // loop, and its payload is never passed to the form.
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await _webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    form.Ws_OnMessageTradingView(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                // Cancellation by Stop and connection failures both end up here. The error only
                // reaches the console and the task completes normally, so an awaiting caller sees
                // no exception.
                Console.WriteLine("[ERROR][MangoClient]" + ex.Message);
            }
            finally
            {
                // The socket is disposed on every exit path, so reconnecting means calling
                // StartWebSocketClient again, which builds a new one.
                _webSocket.Dispose();
            }
        }

        public void Stop()
        {
            // Abort moves the socket out of the Open state at once, so IsConnected turns false
            // even before the receive loop has unwound.
            _cts?.Cancel();
            _webSocket?.Abort();
        }
    }
}

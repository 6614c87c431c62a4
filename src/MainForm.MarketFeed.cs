/*
 * Loads the OKX market list and fills the ticker and high-volume grids, then handles the live
 * messages that follow. getCodeListByMarket fetches every ticker, adds 24h change, volume, lot
 * size and contract value to each, sorts by volume, tags or inserts buy-target rows, rebuilds the
 * ticker grid and then calls okxApi.sendPublicWebSocketMarket. While that runs, isRequestMarket is
 * false, so getRsiList and Ws_OnMessage return early until the finally block sets it back.
 * Ws_OnMessage passes ticker payloads to setRealTicker. Ws_OnMessage_My starts the order
 * subscription after a private login, records filled orders and refreshes account and positions on
 * state changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Net.Http;
using System.Timers;
using System.Threading;
using double_t = System.Double;
using System.Linq.Expressions;

namespace ZalsaDex
{
    public partial class MainForm : Form
    {
        #region 종목구하기
        /// <summary>
        /// [종목코드] 종목코드를 구한다.
        /// </summary>
        private void getCodeListByMarket()
        {
            // Without a login, the warning is queued with BeginInvoke and the method returns
            // before any state changes; the return inside the lambda only ends the lambda.
            if (!Common.isLogin)
            {
                this.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(this, "먼저  로그인 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }));
                return;
            }
            // Cleared here and set back in finally, which also runs on the early return after a
            // ticker error, so the flag cannot stay false after this method ends.
            this.isRequestMarket = false;
            try
            {
                this.loadingPictureBox.Show();

                // Rebuilt on every refresh, so it holds only the buy codes inserted at the top of
                // the high grid during this pass; getRsiList reads it.
                Common.coinHighList = new List<string>();

                // 시세정보 조회
                OkxModel.ResOkxTicker resTicker = okxApi.getTickers();
                // "0" is the success code; on any other code the message is logged and marketList
                // keeps its previous contents.
                if (!resTicker.code.Equals("0"))
                {
                    CommonFunction.WriteMessage(this.messageTextBox, $"[getTickers]ERROR" + resTicker.msg);
                    return;
                }
                Common.marketList = resTicker.data;

                foreach (OkxModel.OkxTicker item in Common.marketList)
                {
                    // Prices arrive as dot-decimal strings, so they are parsed with the invariant
                    // culture, as fill amounts are, whatever the locale.
                    var last = item.last == null ? 1 : Decimal.Parse(item.last, CultureInfo.InvariantCulture);
                    // Example: last 105 and open24h 100 give (105 - 100) / 100 * 100 = 5. An
                    // open24h of "0" throws a divide-by-zero, which the catch below turns into a
                    // logged error with no grids rebuilt.
                    var open24h = item.open24h == null ? 1 : decimal.Parse(item.open24h, CultureInfo.InvariantCulture);
                    var change24h = (last - open24h) / open24h * 100;
                    item.change24h = change24h;

                    // Volume is the 24h volCcy24h multiplied by the last price, so a coin with
                    // volCcy24h 2000 and last 3 gets 6000; this value drives the sort and the 거래대금
                    // columns.
                    var volume = item.volCcy24h * last;

                    item.volume = volume;
                }

                // 상품정보조회
                var instrumentLst = okxApi.getInstrumentAll();
                // Each ticker is compared with every instrument, with no break, so a ticker with
                // no matching instId keeps its earlier lotSz and ctVal; a null lotSz or ctVal
                // string becomes 0.
                foreach (OkxModel.OkxTicker item in Common.marketList)
                {

                    foreach (OkxModel.OkxInstrument item2 in instrumentLst.data)
                    {
                        if (item.instId.Equals(item2.instId))
                        {
                            // 최소주문수량
                            decimal lotSz = item2.lotSz == null ? 0M : Decimal.Parse(item2.lotSz, CultureInfo.InvariantCulture);
                            // 계약가치
                            decimal ctVal = item2.ctVal == null ? 0M : Decimal.Parse(item2.ctVal, CultureInfo.InvariantCulture);
                            item.lotSz = lotSz;
                            item.ctVal = ctVal;
                        }
                    }
                }

                // Find returns null when BTC-USDT-SWAP is not in the list, and reading change24h
                // then throws, ending the refresh in the catch before either grid is rebuilt.
                var change24 = Common.marketList.Find(delegate (OkxModel.OkxTicker o) { return o.instId.Equals("BTC-USDT-SWAP"); }).change24h;
                this.btcRateLabel.Text = String.Format("{0:F2}", change24);

                // Red for a rise, blue for a fall, black for no change; the same scheme is applied
                // to the grid cells below.
                if (change24 > 0M)
                {
                    this.btcRateLabel.ForeColor = Color.Red;
                }
                else if (change24 < 0)
                {
                    this.btcRateLabel.ForeColor = Color.Blue;
                }
                else
                {
                    this.btcRateLabel.ForeColor = Color.Black;
                }

                // 금일거래량 내림 차순
                var marketList = Common.marketList.OrderByDescending(p => p.volume).ToList();
                Common.marketList = marketList;

                // For each ticker whose code appears in the buy grid, a high-grid row with that
                // code is tagged 매수종목 with the buy row's leverage; if none exists, a new row is
                // added.
                if (buyItemUseCheckBox.Checked)
                {
                    foreach (OkxModel.OkxTicker item in Common.marketList)
                    {
                        for (int i = 0; i < buyMarketDataGridView.RowCount; i++)
                        {
                            var buyMarketCode = buyMarketDataGridView["매수_종목코드", i].Value.ToString();
                            var buyLeverage = buyMarketDataGridView["매수_레버리지", i].Value.ToString();

                            if (item.instId.Equals(buyMarketCode))
                            {
                                var isListed = false;

                                // The scan stops at the first high-grid row whose code matches, so
                                // only that row is tagged.
                                for (int j = 0; j < highMarketDataGridView.RowCount; j++)
                                {
                                    var codeH = highMarketDataGridView["거래대금_종목코드", j].Value.ToString();
                                    if (buyMarketCode.Equals(codeH))
                                    {
                                        highMarketDataGridView["거래대금_구분", j].Value = "매수종목";
                                        highMarketDataGridView["거래대금_구분", j].Style.BackColor = Color.Yellow;
                                        highMarketDataGridView["거래대금_레버리지", j].Value = buyLeverage;

                                        isListed = true;
                                        break;
                                    }
                                }
                                // Missing codes are inserted at row 0, so the newest appear on
                                // top, and they are also added to coinHighList.
                                if (!isListed)
                                {
                                    // 매수종목 대상에서 누락되어 표시한것 같아 누락시 표시
                                    var last = item.last == null ? 1 : Decimal.Parse(item.last, CultureInfo.InvariantCulture);
                                    var code = item.instId;
                                    var chg = item.change24h;
                                    var amt = item.volume;

                                    Common.coinHighList.Add(buyMarketCode);

                                    this.highMarketDataGridView.Rows.Insert(0);
                                    highMarketDataGridView["거래대금_구분", 0].Value = "매수종목";
                                    highMarketDataGridView["거래대금_시간", 0].Value = DateTime.Now.ToString("HH:mm:ss");
                                    highMarketDataGridView["거래대금_종목명", 0].Value = code.Trim();
                                    highMarketDataGridView["거래대금_종목코드", 0].Value = buyMarketCode.Trim();
                                    highMarketDataGridView["거래대금_현재가", 0].Value = String.Format("{0:G8}", last);
                                    highMarketDataGridView["거래대금_전일대비", 0].Value = String.Format("{0:F2}", chg);
                                    highMarketDataGridView["거래대금_거래대금", 0].Value = String.Format("{0:N0}", amt);
                                    highMarketDataGridView["거래대금_매수", 0].Value = "매수";
                                    highMarketDataGridView["거래대금_구분", 0].Style.BackColor = Color.Yellow;
                                    highMarketDataGridView["거래대금_매수", 0].Value = "Open";
                                    highMarketDataGridView["거래대금_레버리지", 0].Value = buyLeverage;

                                    if (chg > 0)
                                    {
                                        highMarketDataGridView["거래대금_전일대비", 0].Style.ForeColor = Color.Red;
                                    }
                                    else if (chg < 0)
                                    {
                                        highMarketDataGridView["거래대금_전일대비", 0].Style.ForeColor = Color.Blue;
                                    }
                                    else
                                    {
                                        highMarketDataGridView["거래대금_전일대비", 0].Style.ForeColor = Color.Black;
                                    }
                                }
                            }
                        }
                    }
                }

                // The grid is cleared and each ticker is inserted at idx in list order, so row n
                // shows the nth entry of the sorted marketList.
                this.tickerDataGridView.Rows.Clear();

                int idx = 0;
                foreach (OkxModel.OkxTicker item in Common.marketList)
                {
                    // A null last price shows as 1; this grid stores the decimal itself, while the
                    // high grid formats it with G8.
                    var last = item.last == null ? 1 : Decimal.Parse(item.last, CultureInfo.InvariantCulture);
                    var chg = item.change24h;
                    // String.Format writes a null argument as an empty string, so a null volume
                    // leaves the cell blank.
                    decimal? vol = item.volume;

                    this.tickerDataGridView.Rows.Insert(idx);

                    tickerDataGridView["종목_구분", idx].Value = "USDT";
                    tickerDataGridView["종목_종목추가", idx].Value = "종목추가";
                    tickerDataGridView["종목_조회시간", idx].Value = DateTime.Now.ToString("HH:mm:ss");
                    tickerDataGridView["종목_종목명", idx].Value = item.instId;
                    tickerDataGridView["종목_현재가", idx].Value = last;
                    tickerDataGridView["종목_전일대비", idx].Value = String.Format("{0:F2}", chg);
                    tickerDataGridView["종목_거래대금", idx].Value = String.Format("{0:N0}", vol);
                    tickerDataGridView["종목_종목코드", idx].Value = item.instId;

                    if (chg > 0)
                    {
                        tickerDataGridView["종목_전일대비", idx].Style.ForeColor = Color.Red;
                    }
                    else if (chg < 0)
                    {
                        tickerDataGridView["종목_전일대비", idx].Style.ForeColor = Color.Blue;
                    }
                    else
                    {
                        tickerDataGridView["종목_전일대비", idx].Style.ForeColor = Color.Black;
                    }
                    idx++;
                }

                // This runs while isRequestMarket is still false, so Ws_OnMessage drops any ticker
                // message that arrives before finally resets the flag.
                okxApi.sendPublicWebSocketMarket(this);


                CommonFunction.WriteMessage(this.messageTextBox, $"-------------------------------------------");
                CommonFunction.WriteMessage(this.messageTextBox, $"매수대상종목을 조회 하었습니다.");

            }
            catch (Exception ee)
            {
                // The catch and the finally both reset the flag and hide the loader, so the form
                // is usable again after an error.
                this.isRequestMarket = true;
                loadingPictureBox.Hide();

                CommonFunction.WriteMessage(this.messageTextBox, $"-------------------------------------------");
                CommonFunction.WriteMessage(this.messageTextBox, $"[getCodeListByMarket]오류가 발생하였습니다.\r\n[{ee.Message}]");
            }
            finally
            {
                this.isRequestMarket = true;
                loadingPictureBox.Hide();
            }
        }
#endregion

#region 종목명 구하기
        /// <summary>
        /// [종목코드] 종목명을 구한다.
        /// </summary>
        private string getMarketName(string market)
        {
            // Returns the instId itself when the code is in marketList, or an empty string
            // otherwise, e.g. "ETH-USDT-SWAP" gives back "ETH-USDT-SWAP" only if that ticker was
            // loaded.
            string retVal = "";
            var item = Common.marketList.Find(delegate (OkxModel.OkxTicker o) { return o.instId == market; });
            if (item != null)
            {
                retVal = item.instId;
            }
            return retVal;
        }
        #endregion

        #region 종목목록(rsi)조회
        /// <summary>
        /// [종목목록(rsi)] 종목목록(rsi)을 구한다.
        /// </summary>
        public void getRsiList()
        {
            if (!Common.isLogin)
            {
                this.BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(this, "먼저 OKX 로그인 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }));
                return;
            }

            // It also returns with no okxApi, or while a market refresh has isRequestMarket set to
            // false.
            if (okxApi == null)
            {
                return;
            }
            if (!isRequestMarket)
            {
                return;
            }

            loadingPictureBox.Show();

            // Account coins come first, followed by the buy codes added during the last refresh;
            // codes found in both lists appear twice.
            List<string> marketList = new List<string>();
            for (int i = 0; i < Common.coinAccountList.Count; i++)
            {
                marketList.Add(Common.coinAccountList[i]);
            }
            for (int i = 0; i < Common.coinHighList.Count; i++)
            {
                marketList.Add(Common.coinHighList[i]);
            }

            loadingPictureBox.Hide();
        }
#endregion

#region Ticker 조회
        /// <summary>
        /// [Ticker] 종목를 구한다.
        /// </summary>
        private OkxModel.OkxTicker getTicker(string market)
        {
            // On any failure the caller receives this empty ticker instead of null, so a missing
            // lotSz or ctVal shows up as a default value.
            var tickerData = new OkxModel.OkxTicker();
            try
            {

                var ticker = okxApi.getTicker(market);
                var data = ticker.data;

                // When the response holds several entries, the last one is kept.
                foreach (OkxModel.OkxTicker item in data)
                {
                    tickerData = item;
                }

                var instrument = okxApi.getInstrument(market);

                // Only the first instrument whose instId equals the requested code sets lotSz and
                // ctVal; a null string becomes 0.
                foreach (OkxModel.OkxInstrument item2 in instrument.data)
                {
                    if (market.Equals(item2.instId))
                    {
                        // 최소주문수량
                        decimal lotSz = item2.lotSz == null ? 0M : Decimal.Parse(item2.lotSz, CultureInfo.InvariantCulture);
                        // 계약가치
                        decimal ctVal = item2.ctVal == null ? 0M : Decimal.Parse(item2.ctVal, CultureInfo.InvariantCulture); 
                        tickerData.lotSz = lotSz;
                        tickerData.ctVal = ctVal;
                        break;
                    }
                }

                // Blocks the calling thread for 100 ms after both requests succeed; it is skipped
                // when an exception is thrown earlier.
                System.Threading.Thread.Sleep(100);
            }
            catch (Exception ee)
            {
                // Errors go only to the console, so the caller cannot tell a failed lookup from a
                // ticker with default values.
                Console.WriteLine($"[getTicker]오류가 발생하였습니다.\r\n[{ee.Message}]");
            }
            return tickerData;
        }
        #endregion

        #region 매매시작
        /// <summary>
        /// Both buttons only delegate to startCondition and stopCondition.
        /// </summary>
        private void startButton_Click(object sender, EventArgs e)
        {
            startCondition();
        }
        #endregion
        #region 매매종료
        private void stopButton_Click(object sender, EventArgs e)
        {
            stopCondition();
        }

        #endregion

        #region 실시간 데이터 URL 주문정보 체크 이벤트
        /// <summary>
        /// [실시간 데이터 URL 주문정보 체크] 
        /// </summary>
        public void Ws_OnMessage_My(string resultMessage)
        {
            // Every raw private message is logged before filtering, pongs included.
            Console.WriteLine("[Ws_OnMessage_My_resultMessage]" + resultMessage);

            try
            {
                // Private pongs must match the whole message exactly, whereas Ws_OnMessage drops
                // any message that contains "pong".
                if ("pong".Equals(resultMessage))
                {
                    System.Console.WriteLine("Ws_OnMessage_My pong ===============");
                    return;
                }

                // A successful login on the private stream (also after a reconnect) starts the order
                // subscription; the login reply itself carries no order data and is dropped.
                if (resultMessage.IndexOf("login") > -1)
                {
                    if (resultMessage.IndexOf("error") == -1)
                    {
                        okxApi.getPrivateWebSocketOrder();
                    }
                    return;
                }

                // A null message already throws at the IndexOf call above and ends in the catch,
                // so in practice this check only filters the empty string.
                if (string.IsNullOrEmpty(resultMessage))
                {
                    return;
                }

                // Replies without a data array, or that deserialize to null, are ignored.
                OkxModel.WsOrderChannel result = JsonConvert.DeserializeObject<OkxModel.WsOrderChannel>(resultMessage);
                if (result == null)
                {
                    return;
                }
                if (result.data == null)
                {
                    return;
                }

                foreach (var item in result.data)
                {
                    var instId = item.instId;
                    var price = item.avgPx;
                    var qty = item.accFillSz;
                    var status = item.state;
                    // A blank fillNotionalUsd counts as 0; otherwise it is parsed with the
                    // invariant culture so the decimal point is read the same in every locale.
                    var amt = string.IsNullOrWhiteSpace(item.fillNotionalUsd) ? 0 : decimal.Parse(item.fillNotionalUsd, System.Globalization.CultureInfo.InvariantCulture);
                    // 거래 완료
                    if ("filled".Equals(status))
                    {
                        // Opening a position (buy with long, sell with short) is labelled 매수 and
                        // closing it (sell with long, buy with short) 매도; any other pairing leaves
                        // the label empty, so the row reads only 체결(posSide).
                        var sideDis = "";
                        if ("buy".Equals(item.side) && "long".Equals(item.posSide))
                        {
                            sideDis = "매수";
                        }
                        else if ("sell".Equals(item.side) && "short".Equals(item.posSide))
                        {
                            sideDis = "매수";
                        }
                        else if ("sell".Equals(item.side) && "long".Equals(item.posSide))
                        {
                            sideDis = "매도";
                        }
                        else if ("buy".Equals(item.side) && "short".Equals(item.posSide))
                        {
                            sideDis = "매도";
                        }

                        var positionSide = item.posSide;

                        // [주문정보 저장]
                        this.saveOrder();
                        this.insertAutoDataGridView(sideDis + "체결(" + item.posSide + ")", instId, instId, price, qty, positionSide, amt);

                        requestAccount();
                        requestPositions();
                    }

                    // 거래 중
                    else if ("live".Equals(status))
                    {
                        // Live and canceled orders only refresh account and positions; any other
                        // state is skipped.
                        requestAccount();
                        requestPositions();
                    }

                    // 거래가 취소됨
                    else if ("canceled".Equals(status))
                    {
                        requestAccount();
                        requestPositions();
                    }
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine($"-------------------------------------------");
                Console.WriteLine($"[Ws_OnMessage_My]실시간 체결정보 응답중 에러가 발생하였습니다." + ee.Message);
            }
        }
        #endregion

        #region 실시간 URL 데이터 체크 이벤트
        /// <summary>
        /// [실시간 데이터 체크 ] 
        /// </summary>
        public void Ws_OnMessage(string requestMsg)
        {
            try
            {
                // All three flags must be true, so ticks are dropped until both account flags are
                // set and while a market refresh is rebuilding marketList.
                if (!isAccount)
                {
                    return;
                }
                if (!isAccount2)
                {
                    return;
                }
                if (!isRequestMarket)
                {
                    return;
                }

                // Any message containing "pong" anywhere is treated as a keep-alive reply and
                // dropped.
                if (requestMsg.Contains("pong"))
                {
                    System.Console.WriteLine("Ws_OnMessage pong ===============");
                    return;
                }

                // An array is split into single channel objects, and each is re-serialized so
                // setRealTicker always receives one object; entries without data are skipped.
                if (requestMsg.Contains("ticker"))
                {
                    if (requestMsg.TrimStart().StartsWith("["))
                    {
                        var list = JsonConvert.DeserializeObject<List<OkxModel.WsMarketChannel>>(requestMsg);

                        foreach (OkxModel.WsMarketChannel item in list)
                        {
                            if (item.data != null)
                            {
                                setRealTicker(JsonConvert.SerializeObject(item));
                            }
                        }
                    }
                    else
                    {
                        setRealTicker(requestMsg);
                    }
                }
            }
            catch (JsonException e)
            {
                // Only JSON errors are caught here; any other exception type propagates to whoever
                // raised the message.
                System.Console.WriteLine("JSON 파싱 오류 발생:" + requestMsg);
                Console.WriteLine(e.Message);
            }
        }
        #endregion
    }
}

/*
 * Places and cancels exchange orders, keeps the auto-trade buy and except lists in step across
 * memory, a JSON file and the grids, and checks the licence key against a remote server. Each
 * order method builds a dictionary, serializes it to JSON and sends it through okxApi. A response
 * code of "0" counts as success. The outcome is then written to messageTextBox and recorded as a
 * row through insertAutoDataGridView. Every buy-list edit here follows one order: change
 * Common.autoConfigList, write the whole list to Constants.AUTO_FILE_PATH, then rebuild the grids
 * with setupDataList. The licence methods post form data to Constants.LICENSE_URL and turn the
 * trading buttons on or off depending on whether resultCode is "0000".
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Globalization;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using static ZalsaDex.OkxModel;

namespace ZalsaDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Sends a leverage change for one instrument and position side. The method returns
        /// nothing, so a rejection is only visible as log lines in messageTextBox and the caller
        /// carries on either way.
        /// </summary>
        private void setLeverage(string market, string leverage, string marginMode, string holdSide)
        {
            // instType is fixed to "SWAP", so this request is only built for swap instruments;
            // leverage travels as the string the caller passed.
            IDictionary<string, object> requestBodyMap = new Dictionary<string, object>
            {
                { "instId", market },  
                { "instType", "SWAP" },  
                { "lever", leverage },  
                { "mgnMode", marginMode },
                { "posSide", holdSide }
            };

            var jsonBody = JsonConvert.SerializeObject(requestBodyMap);
            ResOkxLeverage res = okxApi.setLeverage(jsonBody);

            // Any code other than "0" is treated as failure, including a null code.
            if (!"0".Equals(res.code))
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "[레버리지 변경실패]주문하신 레버리로 변경이 실패 하였습니다");
                CommonFunction.WriteMessage(messageTextBox, "[종목명]" + market);
                CommonFunction.WriteMessage(messageTextBox, "[레버리지]" + leverage);
                CommonFunction.WriteMessage(messageTextBox, "[마진모드]" + marginMode);
                CommonFunction.WriteMessage(messageTextBox, "[포지션]" + holdSide);
            }
        }

        /// <summary>
        /// Returns true when the same ticker sent an identical order string less than 2 seconds
        /// after the last stored one. Example: an order at 10:00:00.0 is stored. The same string at
        /// 10:00:01.5 gives a 1.5 s gap and is a duplicate. At 10:00:02.0 the gap is exactly 2.0,
        /// which is not below 2, so it is accepted and stored.
        /// </summary>
        public bool IsDuplicateOrder(string ticker, string orderString)
        {
            // Uses local wall-clock time, so a system clock change between calls shifts the
            // measured gap.
            DateTime now = DateTime.Now;

            // 전역 저장소에서 이전 주문 정보 조회
            if (BEFORE_ORDER_STORE.TryGetValue(ticker, out OrderInfo lastOrder))
            {
                // 현재 시간과 이전 기록 시간의 차이를 계산 (초 단위)
                TimeSpan timeDiff = now - lastOrder.Timestamp;

                // 시간 차이가 2초 미만이고, 들어온 주문 문자열이 기존과 완전히 동일하다면 중복 판정
                if (timeDiff.TotalSeconds < 2 && lastOrder.orderString == orderString)
                {
                    // A duplicate returns without refreshing the store, so the 2-second window is
                    // always measured from the last accepted order, not from the last attempt.
                    return true;
                }
            }

            // 중복이 아니거나 2초가 지났다면 최신 정보로 저장소 갱신
            OrderInfo newOrder = new OrderInfo
            {
                orderString = orderString,
                Timestamp = now
            };
            // Overwrites any earlier entry for the ticker, so only one order string per ticker is
            // remembered; a different string replaces it at once.
            BEFORE_ORDER_STORE[ticker] = newOrder;

            return false;
        }

        /// <summary>
        /// Closes (part of) a position and returns a status code: 9 when automatic trading is off
        /// and the call is not manual, or when a manual call has no exchange API; 2 when the
        /// exchange rejects the order; 0 on success; 1 when any exception is thrown inside the try
        /// block.
        /// </summary>
        private int sellOrder(string orderType, string market, decimal volume, decimal price, string holdSide, bool isManual = false)
        {
            // Automatic callers are blocked while isTrading is false; manual calls skip this gate
            // and only need okxApi.
            if (!isTrading && !isManual)
            {
                return 9;
            }
            //매매확인
            if (isManual)
            {
                if (okxApi == null)
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "[수동매도 실패] 거래소에 로그인되어 있지 않습니다.");
                    return 9;
                }
            }

            // Starts at 1 so that reaching the end without a success path still reports failure.
            int RESULT_CODE = 1;
            try
            {
                String beforeMarket = market;

                String side = "";
                // Closing a long is a sell and closing a short is a buy. Any other holdSide leaves
                // side as an empty string, and the request is still sent with it.
                if ("long".Equals(holdSide))
                {
                    side = "sell";
                }
                else if ("short".Equals(holdSide))
                {
                    side = "buy";
                }

                // Defaults come from the UI: the order type from the sell-option combo and the
                // margin mode from the margin combo. The grid loop below may replace the margin
                // mode.
                String ordType = optionSellComboBox.Text;
                String marginModeText = marginModeComboBox.Text;

                //보유종목에 값이 있으면 보유종목 정보 기준으로 수행
                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    var gridMarket = stockDataGridView["잔고_종목코드", i].Value.ToString();
                    var gridMarginMode = stockDataGridView["잔고_마진모드", i].Value.ToString();
                    var gridHoldSide = stockDataGridView["잔고_포지션", i].Value.ToString();

                    // The first held row matching both instrument and position side wins. Its
                    // margin mode overrides the combo so the close uses the mode the position was
                    // opened with. If no row matches, the combo value is kept.
                    if (gridMarket.Equals(market) && gridHoldSide.Equals(holdSide))
                    {
                        marginModeText = gridMarginMode;
                        break;
                    }
                }

                // Only the exact order type "시장가매도" forces a market order. Every other caller,
                // including the manual close, uses the combo text up to the first ':'. For
                // example, text "limit:..." yields "limit", and text without a colon is used
                // whole.
                if ("시장가매도".Equals(orderType))
                {
                    ordType = "market";
                }
                else
                {
                    ordType = ordType.Split(':')[0];
                }

                // 매도수량을 종목의 lotSz 단위로 내림 (전량 청산 수량은 그대로)
                OkxTicker okxTicker = Common.marketList.Find(o => o.instId.Equals(market));
                // If the instrument is not in Common.marketList, Find returns null and the next
                // line throws; a lotSz of zero throws on division. Either way the catch returns 1.
                decimal lotSz = okxTicker.lotSz;
                // Rounds the size down to a whole number of lots. Example: volume 0.37 with lotSz
                // 0.1 gives Truncate(3.7) = 3, so 3 × 0.1 = 0.3.
                volume = decimal.Truncate(volume / lotSz) * lotSz;

                // sz and px are serialized as JSON numbers, and px is sent even for market orders.
                // clOrdId is a fresh GUID in "N" format, which is exactly 32 hex characters, so
                // the Substring keeps all of it.
                IDictionary<string, object> requestBodyMap = new Dictionary<string, object>
                {
                    { "instId", market },
                    { "tdMode", marginModeText },
                    { "side", side },
                    { "posSide", holdSide },
                    { "ordType", ordType },
                    { "sz", volume },
                    { "px", price },
                    { "clOrdId", Guid.NewGuid().ToString("N").Substring(0, 32) }
                };
                var jsonBody = JsonConvert.SerializeObject(requestBodyMap);
                // setPlaceOrder returns raw JSON here, unlike setLeverage, which returns a typed
                // object; a missing or malformed body makes the deserialize or res.code access
                // throw into the catch.
                OkxModel.ResOkxPlaceOrder res = JsonConvert.DeserializeObject<OkxModel.ResOkxPlaceOrder>(okxApi.setPlaceOrder(jsonBody));

                decimal ctVal = okxTicker.ctVal;
                // Computed from the rounded volume, so the grid records the size actually sent
                // rather than the caller's request.
                decimal coinAmount = CalcCoinAmount(volume, price, ctVal, lotSz);    //계산된 코인 수량

                // A rejection is still recorded in the auto-trade grid, with the exchange message
                // appended to the order type so the row shows why it failed.
                if (!"0".Equals(res.code))
                {
                    orderType = orderType + "-실패(" + res.msg + ")";
                    insertAutoDataGridView(orderType, market, beforeMarket, price, volume, holdSide, coinAmount);
                    return 2;
                }
                else
                {
                    insertAutoDataGridView(orderType, market, beforeMarket, price, volume, holdSide, coinAmount);
                    // After a successful close, the holdings are requested again so the position
                    // grid, and with it the margin-mode lookup above, reflects the new state.
                    RESULT_CODE = 0;

                    //보유종목업데이트
                    requestPositions();
                }
            }
            catch (Exception e)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, string.Format("[sellOrder]오류가 발생하였습니다.\r\n[{0}]", e.Message));

                // Any exception, including network or parsing errors from okxApi, maps to 1 and is
                // shown with its message; nothing is rethrown.
                RESULT_CODE = 1;
            }

            return RESULT_CODE;
        }

        /// <summary>
        /// Cancels one open order by exchange order id and returns 0 on success or 1 on rejection
        /// or exception. orderType, volume and price are used only for the log and the grid row.
        /// </summary>
        private int cancelOrder(string ordId, string orderType, string market, decimal volume, decimal price)
        {
            int RESULT_CODE = 1;
            try
            {
                var beforeMarket = market;

                IDictionary<string, object> requestBodyMap = new Dictionary<string, object>
                {
                    { "instId", market },
                    { "ordId", ordId }
                };

                var jsonBody = JsonConvert.SerializeObject(requestBodyMap);
                // The raw response string is kept so it can be printed in full when the cancel is
                // refused.
                var result = okxApi.setCancelOrder(jsonBody);
                OkxModel.ResOkxPlaceOrder res = JsonConvert.DeserializeObject<OkxModel.ResOkxPlaceOrder>(result);

                if (!"0".Equals(res.code))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "주문취소가 실패하였습니다");
                    CommonFunction.WriteMessage(messageTextBox, result);
                    RESULT_CODE = 1;
                }
                else
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, orderType + "가 성공하였습니다.");
                    CommonFunction.WriteMessage(messageTextBox, "[" + orderType + "]" + "[" + market + "]" + "[" + beforeMarket + "]");

                    // A cancel has no position side. The amount column gets price × volume here,
                    // unlike sellOrder, which passes a contract-based coin amount.
                    var holdSide = "";

                    insertAutoDataGridView(orderType, market, beforeMarket, price, volume, holdSide, price * volume);
                    RESULT_CODE = 0;
                }
            }
            catch (Exception e)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, string.Format("[cancelOrder]오류가 발생하였습니다.\r\n[{0}]", e.Message));
                RESULT_CODE = 1;
            }

            return RESULT_CODE;
        }

        /// <summary>
        /// Fires on every keystroke. When not logged in, each change queues a warning box through
        /// BeginInvoke, so the handler returns before the dialog is shown.
        /// </summary>
        private void searchTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!Common.isLogin)
            {
                BeginInvoke(new Action(() =>
                {
                    MessageBox.Show(this, "먼저 OKX 로그인 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }));
                return;
            }
            foreach (var marketData in Common.marketList)
            {
                if (!string.IsNullOrEmpty(searchTextBox.Text))
                {
                    // Only an exact, case-sensitive instId match fills the code and name fields,
                    // so partial input leaves them unchanged. The loop stops at the first match.
                    if (marketData.instId.Equals(searchTextBox.Text))
                    {
                        stockCodeTextBox.Text = marketData.instId;
                        stockNamelabel.Text = marketData.instId;
                        Console.WriteLine(marketData.instId);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds or replaces the current instrument in the buy list, persists it and refreshes the
        /// list grids and the buy-list market data.
        /// </summary>
        private void addBuyButton_Click(object sender, EventArgs e)
        {
            var 종목코드 = stockCodeTextBox.Text;
            var 종목명 = stockNamelabel.Text;
            // The cast truncates the up-down value, so a leverage of 12.7 is stored as "12".
            var 레버리지 = ((int)stockLeverageNumericUpDown.Value).ToString();

            //중복제거
            var removeData = Common.autoConfigList.Find(o => o.종목코드.Equals(종목코드) && o.구분.Equals("매수종목"));
            // Removes an existing buy entry for the same code before adding, so each code appears
            // at most once as "매수종목". Entries with another 구분 are left alone.
            if (removeData != null)
            {
                Common.autoConfigList.Remove(removeData);
            }
            AutoConfigModel autoData = new AutoConfigModel("매수종목", true, 종목코드, 종목명, 레버리지, "-");
            // The new entry goes to the end of the list, which setupDataList shows as the top grid
            // row.
            Common.autoConfigList.Add(autoData);
            var jsonString = JsonConvert.SerializeObject(Common.autoConfigList);
            // The whole list is rewritten each time, so the file always mirrors
            // Common.autoConfigList after this call.
            CommonFunction.WriteFile(Constants.AUTO_FILE_PATH, jsonString);

            setupDataList();

            getCodeListByMarketBuyList();
        }

        /// <summary>
        /// Column 1 loads the row into the input fields for editing, and column 2 deletes the
        /// entry. The indexes are fixed positions, so reordering the grid columns changes which
        /// action a click triggers.
        /// </summary>
        private void buyMarketDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            var rowIndex = e.RowIndex;
            if (e.ColumnIndex == 1)
            {
                var 종목코드 = buyMarketDataGridView["매수_종목코드", rowIndex].Value.ToString();
                var 구분 = buyMarketDataGridView["매수_구분", rowIndex].Value.ToString();
                // A null leverage cell becomes "" and falls back to the current up-down value, so
                // the parse below normally succeeds.
                var 레버리지 = buyMarketDataGridView["매수_레버리지", rowIndex].Value?.ToString() ?? "";
                if (string.IsNullOrEmpty(레버리지))
                {
                    레버리지 = stockLeverageNumericUpDown.Value.ToString() ?? "";
                }

                searchTextBox.Text = 종목코드;
                stockCodeTextBox.Text = 종목코드;
                stockNamelabel.Text = 종목코드;
                // A non-integer leverage string leaves the up-down value unchanged instead of
                // throwing.
                if (int.TryParse(레버리지, out int resultValue))
                {
                    stockLeverageNumericUpDown.Value = resultValue;
                }
            }
            else if (e.ColumnIndex == 2)
            {
                var 종목코드 = buyMarketDataGridView["매수_종목코드", rowIndex].Value.ToString();
                var 구분 = buyMarketDataGridView["매수_구분", rowIndex].Value.ToString();

                // The grid row is removed first; the config entry and file follow, and
                // setupDataList at the end rebuilds both list grids from the updated list.
                buyMarketDataGridView.Rows.RemoveAt(e.RowIndex);

                //설정데이터 삭제
                int index = Common.autoConfigList.FindIndex(s => s.종목코드.Equals(종목코드) && s.구분.Equals("매수종목"));
                if (index != -1)
                {
                    Common.autoConfigList.RemoveAt(index);
                }

                var jsonString = JsonConvert.SerializeObject(Common.autoConfigList);
                CommonFunction.WriteFile(Constants.AUTO_FILE_PATH, jsonString);

                // Scans from the bottom so RemoveAt does not shift rows not yet visited. It
                // removes only the first matching "매수종목" row for the code, together with its
                // coinHighList entry.
                for (int i = highMarketDataGridView.RowCount - 1; i >= 0; i--)
                {
                    if (highMarketDataGridView["거래대금_종목코드", i].Value?.ToString() == 종목코드)
                    {
                        //설정데이터 강제업데이트
                        if (highMarketDataGridView["거래대금_구분", i].Value?.ToString() == "매수종목")
                        {
                            highMarketDataGridView.Rows.RemoveAt(i);
                            Common.coinHighList.Remove(종목코드);
                            break;
                        }
                    }
                }
                setupDataList();
            }
        }

        /// <summary>
        /// Rebuilds the buy and except grids from scratch out of Common.autoConfigList. Entries
        /// whose 구분 is neither "매수종목" nor "제외종목" are skipped.
        /// </summary>
        private void setupDataList()
        {
            buyMarketDataGridView.Rows.Clear();
            exceptMarketDataGridView.Rows.Clear();
            for (int i = 0; i < Common.autoConfigList.Count; i++)
            {
                var autoConfigData = Common.autoConfigList[i];
                if ("매수종목".Equals(autoConfigData.구분))
                {
                    // Each row is inserted at index 0, so the grid shows the list in reverse: the
                    // last entry added appears first.
                    buyMarketDataGridView.Rows.Insert(0);
                    buyMarketDataGridView["매수_구분", 0].Value = autoConfigData.구분;
                    buyMarketDataGridView["매수_수정", 0].Value = "수정";
                    buyMarketDataGridView["매수_삭제", 0].Value = "삭제";
                    buyMarketDataGridView["매수_종목코드", 0].Value = autoConfigData.종목코드;
                    buyMarketDataGridView["매수_종목명", 0].Value = autoConfigData.종목명;

                    int leverageInt;
                    // Leverage is stored as text. "10" parses as an int, "10.5" fails the int
                    // parse but parses as a decimal and is cast down to 10, and an unparsable
                    // value such as "" takes the current up-down value.
                    if (!int.TryParse(autoConfigData.레버리지, out leverageInt))
                    {
                        decimal leverageDecimal;
                        if (decimal.TryParse(autoConfigData.레버리지, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out leverageDecimal))
                        {
                            leverageInt = (int)leverageDecimal;
                        }
                        else
                        {
                            //데이터가 없으면 기본값 셋팅
                            leverageInt = (int)stockLeverageNumericUpDown.Value;
                        }
                    }
                    buyMarketDataGridView["매수_레버리지", 0].Value = leverageInt;
                }
                else if ("제외종목".Equals(autoConfigData.구분))
                {
                    exceptMarketDataGridView.Rows.Insert(0);
                    exceptMarketDataGridView["제외_구분", 0].Value = autoConfigData.구분;
                    exceptMarketDataGridView["제외_삭제", 0].Value = "삭제";
                    exceptMarketDataGridView["제외_종목코드", 0].Value = autoConfigData.종목코드;
                    exceptMarketDataGridView["제외_종목명", 0].Value = autoConfigData.종목명;
                }
            }
        }

        /// <summary>
        /// Appends every entry from the saved JSON to Common.autoConfigList without clearing it
        /// first. A second call would therefore add the same entries again. An empty or missing
        /// file adds nothing.
        /// </summary>
        private void loadAutoConfig()
        {
            String autoConfigString = CommonFunction.ReadFile(Constants.AUTO_FILE_PATH);
            if (!string.IsNullOrEmpty(autoConfigString))
            {
                AutoConfigModel[] autoConfigs = JsonConvert.DeserializeObject<AutoConfigModel[]>(autoConfigString);
                for (int i = 0; i < autoConfigs.Length; i++)
                {
                    // Copies each field into a fresh model but always passes true for the second
                    // constructor argument, whatever the file held.
                    AutoConfigModel autoConfigData = new AutoConfigModel(autoConfigs[i].구분, true, autoConfigs[i].종목코드, autoConfigs[i].종목명, autoConfigs[i].레버리지, autoConfigs[i].롱숏);
                    Common.autoConfigList.Add(autoConfigData);
                }
            }
        }

        /// <summary>
        /// Refreshes the account first and then the positions, in that order.
        /// </summary>
        private void requestButton_Click(object sender, EventArgs e)
        {
            requestAccount();
            requestPositions();
        }

        private void highSearchButton_Click(object sender, EventArgs e)
        {
            getCodeListByMarket();
        }

        //프로그램
        #region

        private void helpMenuItem_Click_1(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Opens the update window modally, so the main form waits until it closes.
        /// </summary>
        private void 업데이트ToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            updateForm = new UpdateForm();
            updateForm.StartPosition = FormStartPosition.CenterParent;
            updateForm.ShowDialog();
        }

        /// <summary>
        /// Checks that a key is registered and then starts the asynchronous server check without
        /// waiting for it. A blank or whitespace key only logs a message and switches to the key
        /// registration tab.
        /// </summary>
        public void checkApproveKey()
        {
            var strApproveKey = _approveKeyValue;
            if (string.IsNullOrWhiteSpace(strApproveKey))
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "먼저 인증키 등록을 하시기 바랍니다.");
                tabControl3.SelectedTab= 인증키등록;
                return;
            }

            // The form body carries the key, the program id from Constants and the app version
            // string sent to the server.
            HttpContent sendData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("approveKey", strApproveKey),
                        new KeyValuePair<string, string>("programId", Constants.PROGRAM_ID),
                        new KeyValuePair<string, string>("appVersion", "1.2.5")
                    });
            requestCheckApproveKey(sendData);
        }

        /// <summary>
        /// async void cannot be awaited, so every error must be handled inside: a timeout, a
        /// network failure or a bad response ends in the catch and is only logged.
        /// </summary>
        async void requestCheckApproveKey(HttpContent sendData)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // A 5-second limit; when it elapses PostAsync throws a cancellation exception,
                    // which the catch below reports as a server connection error.
                    client.Timeout = TimeSpan.FromSeconds(5); // API 호출 타임아웃 설정
                    using (var response = await client.PostAsync(Constants.LICENSE_URL + "/client/checkApproveKey", sendData))
                    {
                        using (HttpContent content = response.Content)
                        {

                            string result = await content.ReadAsStringAsync();
                            Console.Out.WriteLine("requestCheckUserInfo=========" + result);
                            //데이터 request model로 리턴받기
                            USER_MEMBER = JsonConvert.DeserializeObject(result, typeof(MemberModel)) as MemberModel;
                            // Success only refreshes the licence period labels. It does not
                            // re-enable any button, unlike requestGetApproveKeyValid.
                            if ("0000".Equals(USER_MEMBER.resultCode))
                            {
                                periodStartLabel.Text = USER_MEMBER.startDate;
                                periodEndLabel.Text = USER_MEMBER.endDate;
                                periodTermLabel.Text = USER_MEMBER.remainDays;
                                periodApproveLabel.Text = USER_MEMBER.approveYnName;
                                approveDescLabel.Text = USER_MEMBER.approveDesc;
                            }
                            else
                            {
                                // Any result other than "0000" disables trading and login controls
                                // and clears isTrading before calling stopCondition, so automatic
                                // trading halts.
                                loginButton.Enabled = false;
                                requestButton.Enabled = false;
                                startButton.Enabled = false;
                                stopButton.Enabled = false;
                                isTrading = false;
                                highSearchButton.Enabled = false;
                                allSellStockButton.Enabled = false;

                                stopCondition();

                                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                CommonFunction.WriteMessage(messageTextBox, "인증키가 만료되었거나 유효하지 않습니다.");
                                CommonFunction.WriteMessage(messageTextBox, "정상적인 자동매매가 이루어지지 않습니다.");
                                CommonFunction.WriteMessage(messageTextBox, "즉시 망고트레이딩 자동매매를 종료 하시기 바랍니다.");
                                CommonFunction.WriteMessage(messageTextBox, "계속 사용을 원하시면 인증키를 새로 등록하시거나 서비스 연장신청 하시기 바랍니다.");

                                // 텔레그렘으로 이상 정보 전송
                                var log = "";
                                log += "[망고트레이딩 이용기간 만료 안내]\r\n";
                                log += "정상적인 자동매매가 이루어지지 않습니다.\r\n";
                                log += "인증키가 만료되었거나 유효하지 않습니다.\r\n";
                                log += "즉시 망고트레이딩 자동매매를 종료 하시기 바랍니다.\r\n";
                                log += "계속 사용을 원하시면 인증키를 새로 등록하시거나 서비스 연장신청 하시기 바랍니다.\r\n";
                                // Besides the on-screen log, the same expiry notice is sent
                                // through sendTelegramMessage.
                                sendTelegramMessage(log);

                                // The message box is queued with BeginInvoke, so this method
                                // finishes without waiting for the user to close it.
                                BeginInvoke(new Action(() =>
                                {
                                    var result = System.Windows.Forms.MessageBox.Show(this, "인증키가 만료되었거나 유효하지 않습니다.\r\n정상적인 자동매매가 이루어지지 않습니다.\r\n인증키를 새로 등록하시거나 서비스 연장신청 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }));
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // An exception here leaves every button and isTrading as they were; only a valid
                // non-"0000" response disables trading.
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, string.Format("서버접속 오류가 발생하였습니다.\r\n[{0}]", e.Message));
            }

            return;
        }

        /// <summary>
        /// Same key check and form body as checkApproveKey, but it posts to the validity endpoint,
        /// whose success path enables the controls and may start trading automatically.
        /// </summary>
        public void successVersionCheck()
        {
            var strApproveKey = _approveKeyValue;

            if (string.IsNullOrWhiteSpace(strApproveKey))
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "먼저 인증키 등록을 하시기 바랍니다.");

                // Both the warning and the tab switch run inside the queued action, so the tab
                // changes once the box has been closed.
                BeginInvoke(new Action(() =>
                {
                    var result = System.Windows.Forms.MessageBox.Show(this, "먼저 인증키 등록을 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    tabControl3.SelectedTab = 인증키등록;
                }));
                return;
            }

            HttpContent sendData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("approveKey", strApproveKey),
                        new KeyValuePair<string, string>("programId", Constants.PROGRAM_ID),
                        new KeyValuePair<string, string>("appVersion", "1.2.5")
                    });
            requestGetApproveKeyValid(sendData);
        }

        /// <summary>
        /// Asks the server whether a newer build exists and, if so, marks the update button. Every
        /// failure is swallowed silently, so startup never reports an error from this check.
        /// </summary>
        async void checkVersionOnStartup()
        {
            try
            {
                HttpContent sendData = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("programId", Constants.PROGRAM_ID),
                    new KeyValuePair<string, string>("appVersion", "1.2.5"),
                    new KeyValuePair<string, string>("appType", "WINDOW")
                });
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5); // API 호출 타임아웃 설정
                    using (var response = await client.PostAsync(Constants.LICENSE_URL + "/client/checkAppVersion", sendData))
                    {
                        using (HttpContent content = response.Content)
                        {
                            string result = await content.ReadAsStringAsync();
                            // SystemInfo parses the raw response string itself; a parse failure
                            // throws into the empty catch.
                            SystemInfo systemInfo = new SystemInfo(result);
                            // An update is advertised only when the call succeeds with "0000" and
                            // versionCheck is "N"; any other combination leaves the button as it
                            // is.
                            if ("0000".Equals(systemInfo.resultCode) && "N".Equals(systemInfo.versionCheck))
                            {
                                var newVersion = systemInfo.appVersion;
                                _updateNotice = "   ★ 새버전 v_" + newVersion + " 업데이트 가능";
                                updateButton.Text = "★ 업데이트";
                                updateButton.BackColor = System.Drawing.Color.FromArgb(195, 210, 222);
                                updateConnectionStatus();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Validates the key and, on success, unlocks the controls and fills the licence labels. It
        /// may then continue straight into login or trading when auto start is checked.
        /// </summary>
        async void requestGetApproveKeyValid(HttpContent sendData)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5); // API 호출 타임아웃 설정
                    using (var response = await client.PostAsync(Constants.LICENSE_URL + "/client/getApproveKeyValid", sendData))
                    {
                        using (HttpContent content = response.Content)
                        {

                            string result = await content.ReadAsStringAsync();
                            Console.Out.WriteLine("requestUserInfo=========" + result);
                            //데이터 request model로 리턴받기
                            USER_MEMBER = JsonConvert.DeserializeObject(result, typeof(MemberModel)) as MemberModel;
                            if ("0000".Equals(USER_MEMBER.resultCode))
                            {
                                // Buttons are re-enabled only while trading is stopped, so a
                                // running session keeps its current button states; stopButton is
                                // never touched on success.
                                if (!isTrading)
                                {
                                    loginButton.Enabled = true;
                                    requestButton.Enabled = true;
                                    startButton.Enabled = true;
                                    highSearchButton.Enabled = true;
                                    allSellStockButton.Enabled = true;
                                }
                                periodStartLabel.Text = USER_MEMBER.startDate;
                                periodEndLabel.Text = USER_MEMBER.endDate;
                                periodTermLabel.Text = USER_MEMBER.remainDays;
                                periodApproveLabel.Text = USER_MEMBER.approveYnName;
                                approveDescLabel.Text = USER_MEMBER.approveDesc;

                                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                CommonFunction.WriteMessage(messageTextBox, "[프로그램 인증완료] 정상적인 망고트레이딩 인증키 입니다.");

                                // Auto start takes one step per call: if not logged in it starts
                                // the exchange login; only when already logged in and not trading
                                // does it call startCondition.
                                if (autoStartCheckBox.Checked && !Common.isLogin)
                                {
                                    loginExchange();
                                }
                                else if (autoStartCheckBox.Checked && !isTrading)
                                {
                                    startCondition();
                                }
                            }
                            else
                            {
                                // Same lockout as in requestCheckApproveKey, but without
                                // stopCondition or a chat notification.
                                loginButton.Enabled = false;
                                requestButton.Enabled = false;
                                startButton.Enabled = false;
                                stopButton.Enabled = false;
                                isTrading = false;
                                highSearchButton.Enabled = false;
                                allSellStockButton.Enabled = false;

                                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                CommonFunction.WriteMessage(messageTextBox, "망고트레이딩 인증키가 유효하지 않습니다.");
                                CommonFunction.WriteMessage(messageTextBox, "인증키를 등록하시거나 서비스 연장신청 하시기 바랍니다.");

                                BeginInvoke(new Action(() =>
                                {
                                    var result = System.Windows.Forms.MessageBox.Show(this, "망고트레이딩 인증키가 유효하지 않습니다.\r\n인증키를 등록하시거나 서비스 연장신청 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    tabControl3.SelectedTab = 인증키등록;
                                }));
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, string.Format("서버접속 오류가 발생하였습니다.\r\n[{0}]", e.Message));
            }

            return;
        }

        #endregion

        //잔고
        #region

        private void stockDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Handles three row buttons: column 2 asks for a full manual close, column 3 toggles
            // the sell exclusion, and column 1 asks for a manual buy. Header clicks with RowIndex
            // -1 are ignored.
            if (e.ColumnIndex == 2 && e.RowIndex != -1)
            {
                int row = e.RowIndex;
                var 종목코드 = stockDataGridView["잔고_종목코드", row].Value.ToString();
                var 종목명 = stockDataGridView["잔고_종목명", row].Value.ToString();
                // Grid numbers are shown with thousands separators, so commas are stripped before
                // decimal.Parse. The parse uses the current culture, and an empty cell throws.
                decimal 가능수량 = decimal.Parse(stockDataGridView["잔고_가능수량", row].Value.ToString().Replace(",", ""));
                decimal 현재가 = decimal.Parse(stockDataGridView["잔고_현재가", row].Value.ToString().Replace(",", ""));
                decimal 매입금액 = decimal.Parse(stockDataGridView["잔고_매입금액", row].Value.ToString().Replace(",", ""));
                var 포지션 = stockDataGridView["잔고_포지션", row].Value.ToString();
                var 레버리지 = stockDataGridView["잔고_레버리지", row].Value.ToString();
                var 마진모드 = stockDataGridView["잔고_마진모드", row].Value.ToString();

                using (CenterWinDialog centerWinDialog = new CenterWinDialog(this))
                {
                    var result = MessageBox.Show(
                        ("종목명 : " + 종목명) +
                        "\n\r마진모드 : " + 마진모드 +
                        "\n\r매도수량 : " + 가능수량 +
                        "\n\r포지션 : " + 포지션 +
                        "\n\r레버리지 : " + 레버리지 +
                        "\n\r" +
                        "\n\r해당종목을 전체매도 하시겠습니까 ? ",
                        "수동매도(Close)", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        // The close uses the current price and the full available size. Because
                        // the order type is not "시장가매도", sellOrder takes the order type from the
                        // sell-option combo.
                        int sellResult = sellOrder("수동매도(Close)", 종목코드, 가능수량, 현재가, 포지션, true);
                        //매도 완료된 자동매매 상태 변경
                        if (sellResult == 0 || sellResult == 2)
                        {
                            OrderModel orderData = Common.orderList.Find(o => o.종목코드.Equals(종목코드) && o.포지션.Equals(포지션));
                            if (orderData != null)
                            {
                                // Both success (0) and exchange rejection (2) zero the tradable
                                // amount of the matching order, so the automatic logic stops
                                // treating it as sellable. Codes 9 and 1 leave it unchanged.
                                orderData.매매가능수량 = "0";
                            }
                        }
                    }
                }
            }
            else if (e.ColumnIndex == 3 && e.RowIndex != -1)
            {
                int row = e.RowIndex;
                var 종목코드 = stockDataGridView["잔고_종목코드", row].Value.ToString();
                var 종목명 = stockDataGridView["잔고_종목명", row].Value.ToString();
                var 포지션 = stockDataGridView["잔고_포지션", row].Value.ToString();
                // Reads the checkbox after the click. It sees the new state because
                // CurrentCellDirtyStateChanged commits the edit immediately.
                bool 매도제외 = Convert.ToBoolean(stockDataGridView["잔고_매도제외", row].Value);

                OrderModel orderData = Common.orderList.Find(o => (o.종목코드.Equals(종목코드) && o.포지션.Equals(포지션)));
                if (orderData != null)
                {
                    orderData.매도제외 = 매도제외;
                }
                // Orders are saved even when no matching order exists, in which case nothing in
                // the list has changed.
                saveOrder();

                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "[매도제외설정]" + "[" + 종목명 + "]" + "[" + 매도제외.ToString() + "]");
            }
            else if (e.ColumnIndex == 1 && e.RowIndex != -1)
            {
                int row = e.RowIndex;
                var 종목코드 = stockDataGridView["잔고_종목코드", row].Value.ToString();
                var 종목명 = stockDataGridView["잔고_종목명", row].Value.ToString();
                decimal 현재가 = decimal.Parse(stockDataGridView["잔고_현재가", row].Value.ToString().Replace(",", ""));
                var 포지션 = stockDataGridView["잔고_포지션", row].Value.ToString();
                int 레버리지 = int.Parse(stockDataGridView["잔고_레버리지", row].Value.ToString());

                decimal buyOrderOnceAmount = onceAmountNumericUpDown.Value;
                // Size is the once-per-order amount divided by the current price. Example: 100 at
                // a price of 25 gives 4. Any lot rounding is left to buyOrder.
                decimal 수량 = buyOrderOnceAmount / 현재가;
                var 마진모드 = stockDataGridView["잔고_마진모드", row].Value.ToString();

                using (CenterWinDialog centerWinDialog = new CenterWinDialog(this))
                {
                    var result = MessageBox.Show(
                        ("종목명 : " + 종목명) +
                        "\n\r마진모드 : " + 마진모드 +
                        "\n\r매수금액 : " + buyOrderOnceAmount +
                        "\n\r포지션 : " + 포지션 +
                        "\n\r레버리지 : " + 레버리지 +
                        "\n\r화면상단 1회매수금액과 보유자산의 현재값입니다." +
                        "\n\r" +
                        "\n\r해당종목을 매수 하시겠습니까 ? ",
                        "수동매수(Open)", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        buyOrder("수동매수(Open)", 종목코드, 수량, 현재가, buyOrderOnceAmount, 포지션, 레버리지, true);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Commits checkbox edits as soon as the cell becomes dirty, so CellContentClick reads the
        /// toggled value instead of the old one.
        /// </summary>
        private void stockDataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            stockDataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Runs on each timer tick and pings both the public and the private socket, but only while
        /// logged in.
        /// </summary>
        private void socketTimer_Tick(object sender, EventArgs e)
        {
            if (Common.isLogin)
            {
                okxApi.getPublicWebSocketPing(this);
                okxApi.getPrivateWebSocketPing(this);
            }
        }

        /// <summary>
        /// Checking the box fixes the buy window to the whole day (00:00 to 23:59) and locks both
        /// pickers. Unchecking only unlocks them and keeps those times.
        /// </summary>
        private void buyTime2CheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (buyTime2CheckBox.Checked)
            {
                DateTime dateTime1 = new DateTime(2010, 1, 1, 0, 0, 0); //2010-01-01 00:00:00
                buyTime2Picker1.Value = dateTime1;
                DateTime dateTime2 = new DateTime(2010, 1, 1, 23, 59, 0); //2010-01-01 23:59:00
                buyTime2Picker2.Value = dateTime2;
                buyTime2Picker1.Enabled = false;
                buyTime2Picker2.Enabled = false;
            }
            else
            {
                buyTime2Picker1.Enabled = true;
                buyTime2Picker2.Enabled = true;
            }
        }

        /// <summary>
        /// Sorts columns from index 6 onward numerically rather than as text. For example "1,200"
        /// against "950" compares 1200 &gt; 950 and returns 1, whereas a text sort would place
        /// "1,200" first.
        /// </summary>
        private void stockDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Index >= 6)
            {
                // The forced-liquidation column returns without setting Handled, so the grid's
                // default comparison applies to it.
                if (e.Column.Name.Equals("잔고_강제청산"))
                {
                    return;
                }

                var num1 = string.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", string.Empty));
                var num2 = string.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", string.Empty));
                if (num1 > num2)
                {
                    e.SortResult = 1;
                }
                else if (num1 < num2)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }
                // Handled tells the grid to use SortResult instead of its own comparison.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The same numeric comparison as the holdings grid, applied to columns from index 5 onward
        /// with no excluded column.
        /// </summary>
        private void highMarketDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Index >= 5)
            {
                var num1 = string.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", string.Empty));
                var num2 = string.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", string.Empty));
                if (num1 > num2)
                {
                    e.SortResult = 1;
                }
                else if (num1 < num2)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// The same numeric comparison for the auto-trade grid, starting at column index 4; earlier
        /// columns keep the default text sort.
        /// </summary>
        private void autoDataGridView_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            if (e.Column.Index >= 4)
            {
                var num1 = string.IsNullOrEmpty(e.CellValue1.ToString()) ? 0 : Convert.ToDouble(e.CellValue1.ToString().Replace(",", string.Empty));
                var num2 = string.IsNullOrEmpty(e.CellValue2.ToString()) ? 0 : Convert.ToDouble(e.CellValue2.ToString().Replace(",", string.Empty));
                if (num1 > num2)
                {
                    e.SortResult = 1;
                }
                else if (num1 < num2)
                {
                    e.SortResult = -1;
                }
                else
                {
                    e.SortResult = 0;
                }
                e.Handled = true;
            }
        }
    }
}

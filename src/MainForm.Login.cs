/*
 * Handles the exchange session, the order logic for incoming TradingView signals, the status
 * lights, the loading spinner, grid styling and the buy-target list. loginExchange creates the
 * okxApi client and checks the keys through a balance request. It fills the asset grid, makes sure
 * the position mode is hedge mode, then loads account data and opens the public and private
 * websockets. buyOrderTradingView reads the balance, open-order and buy-target grids together with
 * Common.orderList, runs limit and time checks, and places orders through buyOrder. Common.isLogin
 * and _mangoState are shared by updateConnectionStatus, updateMangoStatus and blinkTimer_Tick.
 * getCodeListByMarketBuyList returns at once unless login has already succeeded.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ZalsaDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// 트레이딩뷰 분할매수 주문
        /// </summary>
        /// <param name="wsData"></param>
        /// <returns></returns>
        private int buyOrderTradingView(TradingViewModel wsData)
        {
            string 종목코드 = "";
            try
            {
                // Example: "BTCUSDT.P" loses ".P", giving "BTCUSDT", then every "USDT", giving
                // "BTC", so the code becomes "BTC-USDT-SWAP".
                string 종목 = wsData.ticker.Replace(".P", "").Replace("USDT", "");
                종목코드 = 종목 + "-USDT-SWAP";
                // The price is parsed with the invariant culture, so "0.5" works under any locale.
                // A null or malformed price throws, and the catch below returns 1.
                decimal buyPrice = decimal.Parse(wsData.price, CultureInfo.InvariantCulture);
                // The form's default leverage, replaced below by a per-symbol value when per-item
                // leverage is turned on.
                int buyLeverage = (int)stockLeverageNumericUpDown.Value;

                double currentBTCPrice;
                // Commas are stripped first, so "65,000.5" parses as 65000.5. If parsing fails,
                // TryParse leaves the value at 0.
                double.TryParse(btcRateLabel.Text.Replace(",",""), NumberStyles.Any, CultureInfo.InvariantCulture, out currentBTCPrice);

                // Both ends of the buy window become four-digit HHmm strings, e.g. 09:30 gives
                // "0930", which is compared below as the integer 930.
                string buy_time_start = buyTime2Picker1.Value.ToString("HH") + buyTime2Picker1.Value.ToString("mm");
                string buy_time_end = buyTime2Picker2.Value.ToString("HH") + buyTime2Picker2.Value.ToString("mm");
                // The current time uses the same HHmm form, so the window check works to the
                // minute.
                string now_time = DateTime.Now.ToString("HHmm");

                //매수종목 레버리지 설정한경우 적용
                if (buyItemLeverageUseCheckBox.Checked)
                {
                    // Looks for the row in the buy-target grid whose code matches this symbol; the
                    // break below makes the first match win.
                    for (int rowindex = 0; rowindex < buyMarketDataGridView.RowCount; rowindex++)
                    {
                        // Empty cells read as "", so blank rows never match a symbol code.
                        string code = buyMarketDataGridView["매수_종목코드", rowindex].Value?.ToString() ?? "";
                        if (종목코드.Equals(code))
                        {
                            string leverage = buyMarketDataGridView["매수_레버리지", rowindex].Value?.ToString() ?? "";
                            // A whole-number leverage such as "10" is taken by int.TryParse; a
                            // value like "12.7" falls back to the decimal parse and is truncated
                            // to 12. If both parses fail, buyLeverage is left as whatever the
                            // failed int.TryParse wrote, which is 0.
                            if (!int.TryParse(leverage, out buyLeverage) && decimal.TryParse(leverage, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal leverageDecimal)) { buyLeverage = (int)leverageDecimal; }
                            break;
                        }
                    }
                }

                // 1. 자동매수 체크 여부
                if (autoBuyCheckBox.Checked)
                {
                    // canBuy is set by the time-window check first, and each later check can only
                    // clear it.
                    bool canBuy = true;
                    // tradingViewFind marks an add-on buy to a position already held on the same
                    // side. It lifts the total holding limit and makes the new buy count get
                    // saved.
                    bool tradingViewFind = false;
                    // Holds the number of split buys after this one, read from the saved order or
                    // the balance grid and then incremented.
                    int tradingViewBuyCount = 0;

                    // 6. 매수시간 체크
                    if (int.Parse(buy_time_start) <= int.Parse(buy_time_end))
                    {
                        if (int.Parse(buy_time_start) <= int.Parse(now_time) && int.Parse(now_time) <= int.Parse(buy_time_end))
                        {
                            // 시작 시간이 종료 시간보다 앞선 경우 정상 처리
                            canBuy = true;
                        }
                        else
                        {
                            canBuy = false;
                        }
                    }
                    else if (int.Parse(buy_time_start) > int.Parse(buy_time_end))
                    {
                        // 시작 시간이 종료 시간보다 이후일 경우 처리
                        if (int.Parse(buy_time_start) <= int.Parse(now_time) || int.Parse(now_time) <= int.Parse(buy_time_end))
                        {
                            canBuy = true;
                        }
                        else
                        {
                            canBuy = false;
                        }
                    }
                    // Nothing is ordered unless trading has been started; the method then falls
                    // through and returns 0.
                    if (isTrading)
                    {
                        // The base order value is the one-time amount; an add-on buy replaces it
                        // below with the split-buy amount.
                        decimal purchaseValue = onceAmountNumericUpDown.Value;
                        //분할매수 했을때 추가 매수인지 확인
                        decimal heldPurchaseAmount = 0;
                        // With split buying on, an existing position on the same symbol and side
                        // turns this signal into an add-on buy. Otherwise any held position or
                        // open order on that symbol and side blocks it.
                        if (tradingviewCheckBox.Checked)
                        {
                            for (int rowindex = 0; rowindex < stockDataGridView.RowCount; rowindex++)
                            {
                                // A row matches only on both symbol code and side, so a long and a
                                // short on one symbol are separate. A null cell makes ToString
                                // throw, which ends in the catch and returns 1.
                                if (종목코드.Equals(stockDataGridView["잔고_종목코드", rowindex].Value.ToString()) && wsData.position.Equals(stockDataGridView["잔고_포지션", rowindex].Value.ToString()))
                                {
                                    // Commas are removed before parsing, e.g. "1,250.5" becomes
                                    // 1250.5. No culture is passed, so the current culture
                                    // applies.
                                    heldPurchaseAmount = decimal.Parse(stockDataGridView["잔고_매입금액", rowindex].Value.ToString().Replace(",", ""));
                                    // The count comes from the saved order when there is one: a
                                    // split buy updates the order, and the grid only catches up on
                                    // the next balance refresh.
                                    OrderModel savedOrder = Common.orderList.Find(o => o.종목코드.Equals(종목코드) && o.포지션.Equals(wsData.position));
                                    tradingViewBuyCount = int.Parse((savedOrder?.트레이딩뷰매수횟수 ?? stockDataGridView["잔고_트레이딩뷰매수횟수", rowindex].Value.ToString()).Replace(",", ""));
                                    // Fixed add-on amount, truncated to a whole number by the int
                                    // cast, e.g. 25.7 becomes 25.
                                    purchaseValue = (int)tradingviewCountNumericUpDown.Value;
                                    if (tradingviewRadioButton1.Checked)
                                    {
                                        // Percentage mode: held 1,237 at 10% gives 1237 × 0.10 =
                                        // 123.7, which the int cast truncates to 123.
                                        purchaseValue = (int)(heldPurchaseAmount * ((int)tradingviewPercentNumericUpDown.Value * 0.01m));
                                    }
                                    //트레이딩뷰 매수설정 초과 시도금액 체크
                                    decimal tradingviewMaxUsdtBefore = tradingviewMaxNumericUpDown.Value;
                                    int tradingviewMaxCount = (int)tradingviewMaxCountNumericUpDown.Value;
                                    // The amount already held, before this add-on, is compared
                                    // with the maximum. A position exactly at the maximum still
                                    // passes.
                                    if (tradingviewMaxCheckBox.Checked && heldPurchaseAmount > tradingviewMaxUsdtBefore)
                                    {
                                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                        CommonFunction.WriteMessage(messageTextBox, "[트레이딩뷰 주문]트레이딩뷰 분할매수 최대한도를 초과 하였습니다.");
                                        CommonFunction.WriteMessage(messageTextBox, "[종목명]" + wsData.ticker);
                                        canBuy = false;
                                        tradingViewFind = false;
                                        // Leaves the row loop with canBuy false, so no order is
                                        // placed whatever the later checks find.
                                        break;
                                    }
                                    //트레이딩뷰 매수설정 초과 시도횟수 체크
                                    if (tradingviewMaxCountCheckBox.Checked && tradingViewBuyCount >= tradingviewMaxCount)
                                    {
                                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                        CommonFunction.WriteMessage(messageTextBox, "[트레이딩뷰 주문]트레이딩뷰 분할매수 최대횟수를 초과 하였습니다.");
                                        CommonFunction.WriteMessage(messageTextBox, "[종목명]" + wsData.ticker);
                                        canBuy = false;
                                        tradingViewFind = false;
                                        break;
                                    }
                                    // The count is raised before ordering, but it is written back
                                    // to the saved order only when buyOrder returns 0.
                                    tradingViewBuyCount++;
                                    tradingViewFind = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Without split buying, any held position on the same symbol and side
                            // blocks a new buy.
                            for (int rowindex = 0; rowindex < stockDataGridView.RowCount; rowindex++)
                            {
                                if (종목코드.Equals(stockDataGridView["잔고_종목코드", rowindex].Value.ToString()) && wsData.position.Equals(stockDataGridView["잔고_포지션", rowindex].Value.ToString()))
                                {
                                    canBuy = false;
                                    break;
                                }
                            }
                            // An unfilled order on the same symbol and side also blocks the buy,
                            // so a pending entry is not doubled.
                            for (int rowindex = 0; rowindex < outstandingDataGridView.RowCount; rowindex++)
                            {
                                if (종목코드.Equals(outstandingDataGridView["미체결_종목코드", rowindex].Value.ToString()) && wsData.position.Equals(outstandingDataGridView["미체결_포지션", rowindex].Value.ToString()))
                                {
                                    canBuy = false;
                                    break;
                                }
                            }
                        }
                        // 2. 보유현황 한도 체크
                        int totalCount = (int)totalCountNumericUpDown.Value;
                        // Every balance row counts as one holding, whatever its side.
                        int totalHoldCount = stockDataGridView.RowCount;
                        // Add-on buys skip the total holding limit. With a limit of 5 and 5 rows,
                        // a new symbol is refused but an add-on to one of those rows goes ahead.
                        if (!tradingViewFind && totalHoldCount >= totalCount)
                        {
                            canBuy = false;
                        }

                        // 7. 자동매수 체크
                        if (canBuy && autoBuyCheckBox.Checked)
                        {
                            // A zero price is refused here before it can reach the division below.
                            if (purchaseValue > 0 && buyPrice != 0)
                            {
                                // Quantity is value divided by price, e.g. 100 at a price of 25
                                // gives 4.
                                decimal buyAmount = purchaseValue / buyPrice;
                                // buyOrder is called only for a positive quantity, thanks to
                                // short-circuit evaluation. A return of 0 counts as success and is
                                // the only case that updates the saved order and the day counter.
                                if (buyAmount > 0 && buyOrder("매수주문(트레이딩뷰)", 종목코드, buyAmount, buyPrice, purchaseValue, wsData.position, buyLeverage, false) == 0)
                                {
                                    //트레이딩뷰 분할매수 이고 처음이 아니면 저장
                                    if (tradingViewFind)
                                    {
                                        // The saved order is found by symbol and side. If none
                                        // exists, nothing is updated but saveOrder still runs.
                                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(종목코드) && o.포지션.Equals(wsData.position));
                                        if (order != null)
                                        {
                                            order.구분 = "트레이딩뷰분할매수";
                                            order.트레이딩뷰매수횟수 = tradingViewBuyCount + "";
                                        }
                                        // saveOrder runs after the type and count fields are set,
                                        // so the new split-buy count is part of what it receives.
                                        saveOrder();

                                        //트레이딩뷰 반대포지션 매수 체크된경우
                                        if (tradingviewReverseCheckBox.Checked)
                                        {
                                            string waterReverseOption = waterReverseComboBox.Text;
                                            bool reverseState = false;
                                            string waterReversePosition = "";
                                            // The opposite side: "long" maps to "short", and any
                                            // other value maps to "long".
                                            if (wsData.position.Equals("long"))
                                            {
                                                waterReversePosition = "short";
                                            }
                                            else
                                            {
                                                waterReversePosition = "long";
                                            }
                                            // The opposite order fires only when the count equals
                                            // the number in the combo text, "1차" through "5차"
                                            // matching counts 1 to 5; any other text never fires.
                                            // Count 1 is reached here only when the stored count
                                            // was 0.
                                            if (waterReverseOption.Equals("1차") && tradingViewBuyCount == 1)
                                            {
                                                reverseState = true;
                                            }
                                            else if (waterReverseOption.Equals("2차") && tradingViewBuyCount == 2)
                                            {
                                                reverseState = true;
                                            }
                                            else if (waterReverseOption.Equals("3차") && tradingViewBuyCount == 3)
                                            {
                                                reverseState = true;
                                            }
                                            else if (waterReverseOption.Equals("4차") && tradingViewBuyCount == 4)
                                            {
                                                reverseState = true;
                                            }
                                            else if (waterReverseOption.Equals("5차") && tradingViewBuyCount == 5)
                                            {
                                                reverseState = true;
                                            }

                                            if (reverseState)
                                            {
                                                // Opposite-order value: either the fixed amount
                                                // truncated to an integer, or a percentage of the
                                                // amount held before this add-on, e.g. 500 held at
                                                // 50% gives 250.
                                                decimal reversePurchaseValue = (int)waterReverseCountNumericUpDown.Value;
                                                if (waterReverseRadioButton1.Checked)
                                                {
                                                    reversePurchaseValue = (int)(heldPurchaseAmount * ((int)waterReversePercentNumericUpDown.Value * 0.01m));
                                                }
                                                if (reversePurchaseValue > 0 && buyPrice != 0)
                                                {
                                                    // buyOrder sizes the order from
                                                    // reversePurchaseValue, the opposite order's own
                                                    // value; amount, based on purchaseValue, only
                                                    // enters its duplicate-order check.
                                                    decimal amount = purchaseValue / buyPrice;
                                                    if (amount > 0)
                                                    {
                                                        // The result is not checked. A failed opposite order
                                                        // leaves the main order, the saved count and the day
                                                        // counter as they are.
                                                        buyOrder("매수주문(반대)", 종목코드, amount, buyPrice, reversePurchaseValue, waterReversePosition, buyLeverage, false);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    // Raised once per successful main order, first buys and
                                    // add-ons alike; the opposite order adds nothing.
                                    DAY_BUY_COUNT++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an unparsable price or a null grid cell, is logged with
                // type, message and stack trace, and the method returns 1. Otherwise it returns 0
                // even when no order was placed.
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, $"[트레이딩뷰 매수주문]오류가 발생하였습니다.");
                CommonFunction.WriteMessage(messageTextBox, $"[예외타입] {ex.GetType().FullName}");
                CommonFunction.WriteMessage(messageTextBox, $"[메시지] {ex.Message}");
                CommonFunction.WriteMessage(messageTextBox, $"[발생위치] {ex.StackTrace}");
                return 1;
            }

            return 0;
        }
        /// <summary>
        /// async void, so the caller does not wait and cannot observe exceptions. loginExchange
        /// calls it after starting both websocket connections, and the 3-second pause places the
        /// order subscription after those calls.
        /// </summary>
        private async void getWebSocketMy()
        {
            await Task.Delay(3000);
            okxApi.getPrivateWebSocketOrder();
            Console.WriteLine("[getWebSocketMy]");
        }

        /// <summary>
        /// 망고 연결 상태 변경 시 상태등 아이콘과 텍스트를 갱신합니다.
        /// </summary>
        private void updateMangoStatus(string state)
        {
            // When called off the UI thread, the call is re-run on it through a blocking Invoke,
            // and the off-thread call then returns.
            if (InvokeRequired) { Invoke(new Action<string>(updateMangoStatus), state); return; }
            // blinkTimer_Tick reads _mangoState, and only "connected" blinks. An unknown state
            // string is still stored but leaves the label unchanged.
            _mangoState = state;
            switch (state)
            {
                case "connecting":
                    mangoStatusLabel.Image = _imgYellow;
                    mangoStatusLabel.Text  = "망고 연결중...";
                    break;
                case "connected":
                    mangoStatusLabel.Image = _imgBlue;
                    mangoStatusLabel.Text  = "망고 연결됨";
                    break;
                case "disconnected":
                    mangoStatusLabel.Image = _imgGray;
                    mangoStatusLabel.Text  = "망고 미연결";
                    break;
                case "force_disconnect":
                    mangoStatusLabel.Image = _imgRed;
                    mangoStatusLabel.Text  = "망고 강제종료";
                    break;
                case "invalid":
                    mangoStatusLabel.Image = _imgRed;
                    mangoStatusLabel.Text  = "망고 인증실패";
                    break;
            }
        }

        // ── 깜빡임 타이머: 로그인 시 녹색, 망고 연결됨 시 파란색 ────────
        private void blinkTimer_Tick(object sender, EventArgs e)
        {
            // Each tick flips the phase, alternating the dim and full icons; the timer's interval
            // sets the blink speed.
            _blinkPhase = !_blinkPhase;
            // Only a logged-in session blinks green. Otherwise the icon stays as
            // updateConnectionStatus last set it.
            if (Common.isLogin)
                connectionStatusLabel.Image = _blinkPhase ? _imgGreenDim : _imgGreen;
            if (_mangoState == "connected")
                mangoStatusLabel.Image = _blinkPhase ? _imgBlueDim : _imgBlue;
        }

        // ── 로딩 아이콘: System.Threading.Timer 기반 아크 회전 ────────────
        private void SetupSpinner()
        {
            // The timer is created stopped, with infinite due time and period; the VisibleChanged
            // handler starts it. Its callback runs on a thread-pool thread, so frames are drawn
            // off the UI thread.
            _spinnerTimer = new System.Threading.Timer(_ => DrawSpinnerFrame(),
                                                       null, Timeout.Infinite, Timeout.Infinite);

            // Showing the picture box starts drawing at once, with a 40 ms period (25 frames a
            // second); hiding it stops the timer.
            loadingPictureBox.VisibleChanged += (s, e) =>
            {
                if (loadingPictureBox.Visible)
                    _spinnerTimer.Change(0, 40);
                else
                    _spinnerTimer.Change(Timeout.Infinite, Timeout.Infinite);
            };
        }

        private void DrawSpinnerFrame()
        {
            // At 12 degrees per 40 ms frame, a turn takes 30 frames, or 1.2 seconds. The modulo
            // keeps the angle between 0 and 359.
            _spinnerAngle = (_spinnerAngle + 12) % 360;
            int size = 64;
            // A fresh bitmap is drawn each frame, and the picture box takes it over on the UI
            // thread.
            var bmp = new Bitmap(size, size);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(SystemColors.Control);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                int penWidth = 7;
                // With penWidth 7, integer division gives 3, so the inset is 5 and the side is 64
                // - 7 - 4 = 53. The circle spans 5 to 58, keeping the 7-pixel stroke inside the
                // 64-pixel bitmap.
                var rect = new Rectangle(penWidth / 2 + 2, penWidth / 2 + 2, size - penWidth - 4, size - penWidth - 4);
                // 배경 원 (연회색)
                using (var bgPen = new Pen(Color.FromArgb(220, 220, 220), penWidth))
                    g.DrawEllipse(bgPen, rect);
                // 회전 아크 (파란색, 양 끝 둥글게)
                using (var arcPen = new Pen(Color.FromArgb(52, 152, 219), penWidth)
                    { StartCap = System.Drawing.Drawing2D.LineCap.Round,
                      EndCap   = System.Drawing.Drawing2D.LineCap.Round })
                    g.DrawArc(arcPen, rect, _spinnerAngle, 100);
            }
            // UI 스레드에서 PictureBox에 적용 (비동기 – 타이머 스레드 블로킹 없음)
            try
            {
                // The swap is queued rather than invoked, so the timer thread never waits on the
                // UI. The old image is disposed only after the new one is assigned, so the box
                // never paints a disposed bitmap.
                loadingPictureBox.BeginInvoke((Action)(() =>
                {
                    var old = loadingPictureBox.Image;
                    loadingPictureBox.Image = bmp;
                    old?.Dispose();
                }));
            }
            catch { bmp.Dispose(); }
        }

        // ── 그리드 공통 스타일 적용 ────────────────────────
        private void ApplyGridStyles()
        {
            var steelHeader = Color.FromArgb(195, 210, 222);
            var steelFore   = Color.FromArgb(35, 50, 65);
            var steelSel    = Color.FromArgb(160, 180, 200);
            // These grids share one header style; a grid not in this array keeps its designer
            // settings.
            var grids       = new[] {
                stockDataGridView, outstandingDataGridView, assetDataGridView,
                tickerDataGridView, closeListDataGridView, closeStatDataGridView,
                tradingViewGridView, highMarketDataGridView, autoDataGridView,
                buyMarketDataGridView, exceptMarketDataGridView
            };
            foreach (var grid in grids)
            {
                // Without turning off header visual styles, WinForms draws the headers with the
                // system theme and ignores the colors set below.
                grid.EnableHeadersVisualStyles = false;
                grid.ColumnHeadersDefaultCellStyle.BackColor = steelHeader;
                grid.ColumnHeadersDefaultCellStyle.ForeColor = steelFore;
                grid.ColumnHeadersDefaultCellStyle.Font = new Font("맑은 고딕", 9f, FontStyle.Bold, GraphicsUnit.Point, 129);
                grid.ColumnHeadersDefaultCellStyle.SelectionBackColor = steelSel;
                grid.ColumnHeadersDefaultCellStyle.SelectionForeColor = steelFore;
                grid.AlternatingRowsDefaultCellStyle.BackColor =
                    Color.FromArgb(245, 248, 252);
            }
        }

        /// <summary>
        /// 거래소(OKX) 연결 상태등과 창 제목을 갱신합니다.
        /// </summary>
        private void updateConnectionStatus()
        {
            if (this.InvokeRequired) { this.Invoke(new Action(updateConnectionStatus)); return; }

            // The account tag appears only for profiles above 1, e.g. profile 2 gives " [계정 2]";
            // profile 1 gets no suffix.
            string accountTag = Constants.ProfileIndex > 1
                ? $" [계정 {Constants.ProfileIndex}]"
                : "";

            // Both branches build the same title; only the icon and label text depend on the login
            // state.
            if (Common.isLogin)
            {
                connectionStatusLabel.Image = _imgGreen;
                connectionStatusLabel.Text  = "OKX 연결됨";
                this.Text = Constants.PROGRAM_ALIAS + accountTag + _updateNotice;
            }
            else
            {
                connectionStatusLabel.Image = _imgRed;
                connectionStatusLabel.Text  = "OKX 미연결";
                this.Text = Constants.PROGRAM_ALIAS + accountTag + _updateNotice;
            }
        }

        /// <summary>
        /// Logs in to OKX step by step: balance check, account info, asset grid, login flag,
        /// position-mode check with an optional switch to hedge mode, account and position
        /// requests, websockets, optional auto start and the account timer. Each failure path sets
        /// Common.isLogin false, refreshes the status and re-enables the login button.
        /// </summary>
        private void loginExchange()
        {
            try
            {
                //api연결
                if (!string.IsNullOrEmpty(_secretKeyValue) && !string.IsNullOrEmpty(_accessKeyValue) && !string.IsNullOrEmpty(_passPhraseValue))
                {
                    // The OKX client is kept in the field okxApi. All later API and
                    // websocket calls go through it.
                    okxApi = new OkxAPI(_accessKeyValue, _secretKeyValue, _passPhraseValue);

                    //잔고조회
                    OkxModel.ResOkxBalance resultBalance = okxApi.getAllAccountBalance();
                    // The balance request also checks the credentials: only code "0" counts as
                    // success. Any other code shows the exchange message and stops here.
                    if (!resultBalance.code.Equals("0"))
                    {
                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messageTextBox, "OKX 로그인에 실패하였습니다.");
                        CommonFunction.WriteMessage(messageTextBox, resultBalance.msg);

                        Common.isLogin = false;
                        updateConnectionStatus();
                        loginButton.Enabled = true;
                        // The warning is queued with BeginInvoke, so it shows from the message
                        // loop after this method has finished.
                        this.BeginInvoke(new Action(() =>
                        {
                            MessageBox.Show(this, "OKX 로그인에 실패하였습니다 \r\nOKX_SECRET_KEY, OKX_ACCESS_KEY, OKX_PASS_PHRASE를 확인해주세요.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }));
                    }
                    else
                    {
                        okxApi.getAccountInformation();

                        //자산 목록 출력 (다시 로그인해도 중복되지 않도록 먼저 비움)
                        assetDataGridView.Rows.Clear();
                        // The grid was just cleared, so row indices start at 0 and follow each
                        // added row. Every currency detail across all balance entries gets one
                        // row.
                        int addRowIndex = 0;
                        foreach (OkxModel.OkxBalance balance in resultBalance.data)
                        {
                            foreach (OkxModel.OkxBalanceDetails detail in balance.details)
                            {
                                assetDataGridView.Rows.Add();
                                assetDataGridView["자산_타입", addRowIndex].Value = detail.ccy;
                                assetDataGridView["자산_잔액", addRowIndex].Value = detail.eq;
                                addRowIndex++;
                            }
                        }
                        //api연결 성공
                        Common.isLogin = true;
                        loginButton.Enabled = false;
                        nameLabel.Text = "OKX 로그인되었습니다.";
                        updateConnectionStatus();

                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messageTextBox, "OKX 로그인되었습니다.");
                        
                        //텔레그램 알림
                        sendTelegramMessage("OKX에 로그인되었습니다.");

                        // 포지션 모드 확인 (long_short_mode = 헤지모드, 망고 필수 전제조건)
                        OkxModel.ResOkxConfig resOkxConfig = okxApi.getConfig();
                        // Failing to read the configuration undoes the login, and the user must
                        // log in again.
                        if (!"0".Equals(resOkxConfig.code))
                        {
                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messageTextBox, "포지션모드조회 조회에 실패 하였습니다.");
                            CommonFunction.WriteMessage(messageTextBox, "잠시 후 다시 로그인 시도해 주시기 바랍니다..");
                            Common.isLogin = false;
                            updateConnectionStatus();
                            loginButton.Enabled = true;
                            this.BeginInvoke(new Action(() =>
                            {
                                MessageBox.Show(this, "포지션모드조회 조회에 실패 하였습니다 \n\r잠시 후 다시 로그인 시도해 주세요.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }));
                            return;
                        }

                        // An empty data list makes the [0] index throw, which ends in the catch
                        // and also resets the login state.
                        if (!"long_short_mode".Equals(resOkxConfig.data[0].posMode))
                        {
                            // This prompt is shown and awaited right here, unlike the queued
                            // warnings, because the answer decides whether login continues.
                            using (new CenterWinDialog(this))
                            {
                                DialogResult result = MessageBox.Show(
                                    "포지션모드는 헤지모드만 지원합니다.(포지션모드 실패)" +
                                    "\n\r포지션 모드 변경시 잔고(포지션),미체결 내역에 종목이 없어야 합니다." +
                                    "\n\r포지션모드(Position mode) 를 헤지모드(Hedge mode) 로 변경하시겠습니까?",
                                    "포지션모드 변경", MessageBoxButtons.YesNo);
                                if (result == DialogResult.Yes)
                                {
                                    // Serializes to the JSON body {"posMode":"long_short_mode"}.
                                    string posModeParam = JsonConvert.SerializeObject(new Dictionary<string, object>()
                                    {
                                        { "posMode", "long_short_mode" }
                                    });
                                    OkxModel.ResOkxLeverage posModeResult = okxApi.setPositionMode(posModeParam);
                                    if (!"0".Equals(posModeResult.code))
                                    {
                                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                        CommonFunction.WriteMessage(messageTextBox, "포지션모드 변경에 실패하였습니다.");
                                        CommonFunction.WriteMessage(messageTextBox, "포지션 모드 변경시 잔고(포지션),미체결 내역에 종목이 없어야 합니다.");
                                        CommonFunction.WriteMessage(messageTextBox, "먼저 OKX 사이트 로그인 후 포지션을 전부 매도 후 다시시도 하여 주세요.");
                                        Common.isLogin = false;
                                        updateConnectionStatus();
                                        loginButton.Enabled = true;
                                        return;
                                    }
                                    else
                                    {
                                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                        CommonFunction.WriteMessage(messageTextBox, "포지션모드 변경에 성공하였습니다");
                                    }
                                }
                                else
                                {
                                    // Declining the switch leaves the session logged out, since
                                    // only hedge mode is accepted.
                                    Common.isLogin = false;
                                    updateConnectionStatus();
                                    loginButton.Enabled = true;
                                    return;
                                }
                            }
                        }

                        //OKX는 주문 시 조회 비용 판단을 위해 잔고에 매입단가 값이 필요하므로 계좌정보 요청(미체결, 잔고, 거래설정(레버리지값))
                        requestAccount();
                        //잔고 보유 현황 조회
                        requestPositions();
                        //웹소켓 연결
                        okxApi.getPublicWebSocketMarket(this);
                        okxApi.getPrivateWebSocketLogin(this);
                        getWebSocketMy();

                        // 9. 자동시작 체크 되어있고 매수진행중이 아닐때 매수시작
                        if (autoStartCheckBox.Checked && !isTrading)
                        {
                            startCondition();
                        }

                        // 10. 계좌 조회 주기 체크
                        if (searchAccountTermCheckBox.Checked)
                        {
                            //타이머 설정
                            accountTimer.Interval = (int)searchAccountTermNumericUpDown.Value * 60000;
                            accountTimer.Start();
                        }
                    }
                }
                else
                {
                    // Reached when any key is missing; the login state is reset and the button
                    // stays usable.
                    Common.isLogin = false;
                    updateConnectionStatus();
                    loginButton.Enabled = true;
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "UPBIT_SECRET_KEY, UPBIT_ACCESS_KEY, BITGET_PASS_PHRASE를 입력하세요.");
                    this.BeginInvoke(new Action(() =>
                    {
                        MessageBox.Show(this, "UPBIT_SECRET_KEY, UPBIT_ACCESS_KEY, BITGET_PASS_PHRASE를 입력하세요.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }));
                }



            }
            catch (Exception ex)
            {
                // Any exception during login resets the session state; log lines already written
                // stay in place.
                Common.isLogin = false;
                updateConnectionStatus();
                loginButton.Enabled = true;
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "Upbit접속중 에러가 발생하였습니다." + ex.Message);
            }

        }

        /// <summary>
        /// async void helper that sends a GET to the given URL and prints the response headers to
        /// the console. The client, response and content are disposed when the block ends.
        /// </summary>
        private static async void GetRequest(string url)
        {
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.GetAsync(url))
            using (HttpContent responseContent = response.Content)
            {
                Console.WriteLine(responseContent.Headers);
            }
        }

        /// <summary>
        /// 종목목록 조회(Market)
        /// </summary>
        private void getCodeListByMarketBuyList()
        {
            // Returns before anything else when not logged in, because the work below depends on
            // okxApi.
            if (!Common.isLogin)
            {
                return;
            }


            try
            {
                // Showing the loading box starts the spinner through its VisibleChanged handler;
                // the finally block hides it again.
                loadingPictureBox.Show();
                // With buy-target mode on, every code in the buy-target grid is made to appear in
                // the high-volume grid, marked "매수종목".
                if (buyItemUseCheckBox.Checked)
                {
                    for (int rowindex = 0; rowindex < buyMarketDataGridView.RowCount; rowindex++)
                    {
                        string code = buyMarketDataGridView["매수_종목코드", rowindex].Value?.ToString() ?? "";
                        string leverage = buyMarketDataGridView["매수_레버리지", rowindex].Value?.ToString() ?? "";
                        if (!string.IsNullOrEmpty(code))
                        {
                            //거래대금 grid에 등록된 경우
                            bool find = false;
                            for (int rowindex2 = 0; rowindex2 < highMarketDataGridView.RowCount; rowindex2++)
                            {
                                string code2 = highMarketDataGridView["거래대금_종목코드", rowindex2].Value?.ToString() ?? "";
                                string division = highMarketDataGridView["거래대금_구분", rowindex2].Value?.ToString() ?? "";
                                // An existing row counts as found only when its type is already
                                // "매수종목". The matched row gets the yellow highlight and its
                                // leverage refreshed.
                                if (code.Equals(code2) && division.Equals("매수종목"))
                                {
                                    highMarketDataGridView["거래대금_구분", rowindex2].Value = "매수종목";
                                    highMarketDataGridView["거래대금_구분", rowindex2].Style.BackColor = Color.Yellow;
                                    highMarketDataGridView["거래대금_레버리지", rowindex2].Value = leverage;
                                    find = true;
                                    break;
                                }
                            }
                            if(!find)
                            {
                                // If Common.marketList is null or has no ticker for the code,
                                // ticker is null and the row shows zeros for price, change and
                                // volume.
                                OkxModel.OkxTicker ticker = Common.marketList?.Find(o => (o.instId).Equals(code));
                                decimal price = 0;
                                decimal change = 0;
                                decimal volume = 0;
                                if (ticker != null)
                                {
                                    // A missing last price shows as 0; otherwise it is parsed with
                                    // the invariant culture.
                                    price = ticker.last == null ? 0 : decimal.Parse(ticker.last, CultureInfo.InvariantCulture);
                                    change = ticker.change24h;
                                    volume = ticker.volume;
                                }

                                Common.coinHighList.Add(code);
                                // The new row is inserted at the top, so index 0 below addresses
                                // it and earlier rows move down.
                                highMarketDataGridView.Rows.Insert(0);
                                highMarketDataGridView["거래대금_구분", 0].Value = "매수종목";
                                highMarketDataGridView["거래대금_시간", 0].Value = DateTime.Now.ToString("HH:mm:ss");
                                highMarketDataGridView["거래대금_종목명", 0].Value = code.Trim();
                                highMarketDataGridView["거래대금_종목코드", 0].Value = code.Trim();
                                // G8 keeps eight significant digits, e.g. 12345.6789 shows as
                                // "12345.679". F2 turns 1.234 into "1.23", and N0 turns 1234567.8
                                // into "1,234,568" with the current culture's separator.
                                highMarketDataGridView["거래대금_현재가", 0].Value = string.Format("{0:G8}", price);
                                highMarketDataGridView["거래대금_전일대비", 0].Value = string.Format("{0:F2}", change);
                                highMarketDataGridView["거래대금_거래대금", 0].Value = string.Format("{0:N0}", volume);
                                highMarketDataGridView["거래대금_구분", 0].Style.BackColor = Color.Yellow;
                                highMarketDataGridView["거래대금_매수", 0].Value = "Open";
                                highMarketDataGridView["거래대금_레버리지", 0].Value = leverage;
                                // A rise is shown in red, a fall in blue, and no change in black.
                                if (change > 0)
                                {
                                    highMarketDataGridView["거래대금_전일대비", 0].Style.ForeColor = Color.Red;
                                }
                                else if (change < 0)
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

                //현재가 연결
                okxApi.sendPublicWebSocketMarket(this);

                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "매수대상종목을 조회 하었습니다.");
            }
            catch (Exception ex)
            {
                isRequestMarket = true;
                loadingPictureBox.Hide();
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, $"[getCodeListByMarketBuyList]오류가 발생하였습니다.\r\n[{ex.Message}]");
            }
            finally
            {
                // Runs after success and failure alike: the request is marked done and the spinner
                // is hidden, which also stops its timer.
                isRequestMarket = true;
                loadingPictureBox.Hide();
            }
        }
    }
}

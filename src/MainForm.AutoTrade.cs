/*
 * Runs the automatic trading side of the main form against the OKX exchange, where positions are
 * held long or short. A clock tick drives timed actions: the daily liquidation, forced sells after
 * a row's deadline, the buy-list reset and the cancelling of pending orders left open too long.
 * Buttons and the account timer trigger bulk sells and account refreshes. Orders go through
 * buyOrder, sellOrder and cancelOrder, which work on the holdings grid, the pending-orders grid
 * and the shared Common.orderList and Common.marketList. CalcSz converts USDT amounts into
 * contract counts from each market's contract value and lot size. Every placed buy is logged as a
 * new top row of autoDataGridView and in messageTextBox, and is sent to Telegram when that option
 * is on.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Management;
using System.Security.Cryptography;
using Newtonsoft.Json.Bson;
using System.Data.SqlClient;
using Label = System.Windows.Forms.Label;
using ZalsaDex;
using System.Windows.Forms;
using Button = System.Windows.Forms.Button;
using CheckBox = System.Windows.Forms.CheckBox;

namespace ZalsaDex
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Posts a message to the Telegram Bot API sendMessage method, prefixed with
        /// Constants.PROGRAM_ALIAS and a bracketed yyyy-MM-dd HH:mm:ss local timestamp on separate
        /// lines. Because it is async void, callers continue at once and never see the outcome;
        /// every failure ends up as a line in messageTextBox rather than as an exception.
        /// </summary>
        private async void sendTelegramMessage(string message)
        {
            try
            {
                var now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                message = Constants.PROGRAM_ALIAS + "\n[" + now + "]" + "\n" + message;

                // Nothing is sent unless the Telegram box is ticked and both _tokenValue and
                // _chatIdValue are non-empty; otherwise the method returns silently after building
                // the text.
                if (telegramCheckBox.Checked
                    && !string.IsNullOrEmpty(_tokenValue)
                    && !string.IsNullOrEmpty(_chatIdValue))
                {
                    var postValues = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("chat_id", _chatIdValue),
                new KeyValuePair<string, string>("text", message)
            };
                    // The chat id and text travel as form-urlencoded fields, so line breaks and
                    // symbols in the message are encoded by FormUrlEncodedContent.
                    var content = new FormUrlEncodedContent(postValues);
                    var uri = Constants.TELEGRAM_URL + "/bot" + _tokenValue + "/sendMessage";

                    // A new handler and client are created for each message and disposed when the
                    // send completes.
                    using (var handler = new HttpClientHandler())
                    using (var client = new HttpClient(handler))
                    {
                        // With a 5-second timeout, a slow or unreachable server makes PostAsync
                        // throw, and the outer catch reports it.
                        client.Timeout = System.TimeSpan.FromSeconds(5);

                        using (var response = await client.PostAsync(uri, content))
                        using (var resp = response.Content)
                        {
                            try
                            {
                                // The response body is handed to SystemInfo, and only its ok value
                                // is checked.
                                var systemInfo = new SystemInfo(await resp.ReadAsStringAsync());
                                // Only the exact string "True" counts as delivered; any other ok
                                // value is logged as a failed send.
                                if (!"True".Equals(systemInfo.ok))
                                {
                                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                    CommonFunction.WriteMessage(messageTextBox, "텔레그램 메시지 전송에 실패하였습니다.");
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors while reading or interpreting the response body are
                                // logged here, with the separator line, and are not rethrown.
                                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                CommonFunction.WriteMessage(messageTextBox, string.Format("텔레그램 전송중 오류가 발생하였습니다.\r\n[{0}]", ex.Message));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors before a response exists, such as a timeout or a network failure, are
                // logged here without a separator line.
                CommonFunction.WriteMessage(messageTextBox, string.Format("텔레그램 전송중 오류가 발생하였습니다.\r\n[{0}]", ex.Message));
            }
        }

        private void waterCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling the water option redraws the display through setAllDisplay.
            setAllDisplay();
        }

        private void label18_Click(object sender, EventArgs e)
        {

        }

        private void helpMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void MangoScheduleMenuItem_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Sells every holding row not marked 매도제외 through sellOrder. For sellType 전체종목매도 the
        /// quantity is scaled by allSellNumericUpDown; every other type, such as 당일청산, sells the
        /// full sellable quantity and afterwards cancels every pending buy order. The method blocks
        /// its thread with sleeps of about one second per order.
        /// </summary>
        private void allSellStock(string sellType, bool isManual = false)
        {
            // cnt counts orders already sent and paces them. Each order is followed by a 1 s
            // pause, and the 6th, 11th, 16th and later orders are preceded by an extra 1.2 s, so
            // ten orders spend about 11.2 s sleeping.
            int cnt = 0;
            // Rows are walked from the end: an accepted sell refreshes the grid, and a closed
            // position's row then drops out without moving the rows still to be sold.
            for (int i = stockDataGridView.RowCount - 1; i >= 0; i--)
            {
                string 종목코드 = stockDataGridView["잔고_종목코드", i].Value.ToString();
                string 종목명 = stockDataGridView["잔고_종목명", i].Value.ToString();
                decimal 매매가능수량 = decimal.Parse(stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", ""));
                // tmp가능수량 keeps the unscaled quantity, so the remainder after a partial attempt
                // can be computed below.
                decimal tmp가능수량 = decimal.Parse(stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", ""));
                decimal 현재가 = decimal.Parse(stockDataGridView["잔고_현재가", i].Value.ToString().Replace(",", ""));
                double pv = double.Parse(stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));
                decimal 매입금액 = decimal.Parse(stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));
                string 포지션 = stockDataGridView["잔고_포지션", i].Value.ToString();

                // Convert.ToBoolean turns a null cell into false, so a row whose exclusion box was
                // never set is sold.
                bool sellpass = Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value);

                if (sellpass == false)
                {
                    // 부분 매도일때 
                    if (sellType.Equals("전체종목매도"))
                    {
                        double sellPer = (double)allSellNumericUpDown.Value;
                        if (sellPer != 100)
                        {
                            // For a partial sale, the sellable quantity is scaled by the
                            // percentage. For example, 80% of 2.5 gives 2.0. sellOrder rounds the
                            // scaled amount down to the lot.
                            매매가능수량 = (decimal)(double.Parse(stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", "")) * (sellPer * 0.01));
                        }
                    }

                    if ((cnt % 5) == 0 && cnt != 0)
                    {
                        Thread.Sleep(1200);
                    }
                    // isManual is passed on to sellOrder: allSellStockButton_Click passes true,
                    // while the clock's daily liquidation uses the default false.
                    int result = sellOrder("매도주문(" + sellType + ")", 종목코드, 매매가능수량, 현재가, 포지션, isManual);
                    cnt += 1;
                    // An accepted sell (0) has already refreshed the grid and order list from the
                    // exchange; only a refused sell (2) is marked here, reducing the remaining
                    // quantity.
                    if (result == 2)
                    {
                        // Common.orderList entries are matched on both code and position; when
                        // none matches, only the grid cell below is changed.
                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(종목코드) && o.포지션.Equals(포지션));
                        if (order != null)
                        {
                            // The stored remainder is the unscaled quantity minus the attempted
                            // amount: 2.5 minus 2.0 stores "0.5", and at 100% it stores "0".
                            order.매매가능수량 = ((tmp가능수량 - 매매가능수량).ToString()) ?? "";
                        }
                        stockDataGridView["잔고_가능수량", i].Value = ((tmp가능수량 - 매매가능수량).ToString()) ?? "";
                    }
                    Thread.Sleep(1000);
                }
            }

            // The cancel pass covers every pending row whose 주문구분 contains 매수, on either position.
            // Pending sells are left in place, and rows are not removed from the grid here; only
            // the outcome is logged.
            if (!"전체종목매도".Equals(sellType))
            {
                // 당일청산 일 경우
                for (int i = 0; i < outstandingDataGridView.RowCount; i++)
                {
                    if (outstandingDataGridView["미체결_주문구분", i].Value.ToString().Contains("매수"))
                    {
                        string 종목코드 = outstandingDataGridView["미체결_종목코드", i].Value.ToString();
                        string 종목명 = outstandingDataGridView["미체결_종목명", i].Value.ToString();
                        string 미체결수량 = outstandingDataGridView["미체결_미체결수량", i].Value.ToString().Replace(",", "");
                        string 주문가격 = outstandingDataGridView["미체결_주문가격", i].Value.ToString().Replace(",", "");
                        string 주문번호 = outstandingDataGridView["미체결_주문번호", i].Value.ToString();
                        string 포지션 = outstandingDataGridView["미체결_포지션", i].Value.ToString();
                        // cancelOrder returning 0 means the cancel succeeded; any other value is
                        // logged as a failure and the loop goes on to the next row.
                        int result = cancelOrder(주문번호, "매수취소", 종목코드, decimal.Parse(미체결수량), decimal.Parse(주문가격));
                        if (result == 0)
                        {
                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messageTextBox, "매수주문 취소가 성공하였습니다...");
                            CommonFunction.WriteMessage(messageTextBox, "[매수취소요청][" + 종목코드 + "][" + 종목명 + "]");
                        }
                        else
                        {
                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messageTextBox, "매수주문 취소가 실패하였습니다...");
                            CommonFunction.WriteMessage(messageTextBox, "[매수취소요청][" + 종목코드 + "][" + 종목명 + "]");

                        }
                    }

                }
            }
        }


        /// <summary>
        /// Recomputes the account summary labels from the holdings grid. It is called on every
        /// clock tick but does nothing until isAccount has been raised. Purchase, profit/loss and
        /// valuation totals are sums over all rows, and the rate is profit/loss over purchase, in
        /// percent.
        /// </summary>
        private void showBalanceSummary()
        {
            try
            {
                // isAccount is raised by accountTimer_Tick, and by clockTimer_Tick every five
                // minutes while trading, so before the first raise the labels keep their current
                // text.
                if (!isAccount)
                {
                    return;
                }
                // 현금 주문가능 금액
                decimal 추정예탁자산총액 = decimal.Parse(amountLabel1.Text.Replace(",", ""));
                // 매입금액 총액
                decimal 매입금액합계 = 0;
                // 평가손익 총액
                decimal 평가손익합계 = 0;
                // 평가금액 총액
                decimal 평가금액합계 = 0;
                // 수익률
                decimal 수익률 = 0;
                // Commas are stripped before parsing each cell. A single unparsable cell throws
                // before any label is written, and the message goes only to the console.
                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    decimal 평가금액 = decimal.Parse(stockDataGridView["잔고_평가금액", i].Value.ToString().Replace(",", ""));          	//평가금액
                    decimal 평가손익 = decimal.Parse(stockDataGridView["잔고_평가손익", i].Value.ToString().Replace(",", ""));          	//평가손익
                    decimal 매입금액 = decimal.Parse(stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));         	//매입금액

                    매입금액합계 += 매입금액;
                    평가손익합계 += 평가손익;
                    평가금액합계 += 평가금액;
                }
                // Guards the division. A profit/loss of 50 on a purchase total of 1,000 gives a
                // rate of 5, shown as "5.00"; a zero profit/loss leaves the rate at 0.
                if (평가손익합계 != 0 && 매입금액합계 != 0)
                {
                    수익률 = (평가손익합계 / 매입금액합계) * 100;
                }

                // G8 writes the number without thousands separators, so a label reading 1,234.5 is
                // written back as 1234.5.
                amountLabel1.Text = string.Format("{0:G8}", 추정예탁자산총액);  // 주문가능금액
                amountLabel3.Text = string.Format("{0:G8}", 매입금액합계);   // 매입금액합계
                amountLabel4.Text = string.Format("{0:G8}", 평가손익합계);   // 평가손익
                amountLabel5.Text = string.Format("{0:G8}", 평가금액합계);   // 평가금액합계
                amountLabel6.Text = string.Format("{0:F2}", 수익률);  // 수익률


                // This second pass sums the 평가손익 column again, so amountLabel4 receives the same
                // total as the first loop.
                decimal 평가금액집계 = 0;
                for (int i = 0; i < stockDataGridView.RowCount; i++)
                {
                    decimal tmp_평가금액 = decimal.Parse(stockDataGridView["잔고_평가손익", i].Value.ToString().Replace(",", ""));          	//평가금액
                    평가금액집계 += tmp_평가금액;
                }
                amountLabel4.Text = string.Format("{0:G8}", 평가금액집계);

                // 수익평가금 is read back from the label just written, so it holds the same total
                // rounded to eight significant digits. The test below therefore depends only on
                // that total's sign: zero or a gain shows red, a loss shows blue.
                decimal 수익평가금 = decimal.Parse(amountLabel4.Text.Replace(",", ""));
                if (평가금액집계 + 수익평가금 >= 0)
                {
                    amountLabel4.ForeColor = Color.Red;
                    amountLabel6.ForeColor = Color.Red;
                }
                else
                {
                    amountLabel4.ForeColor = Color.Blue;
                    amountLabel6.ForeColor = Color.Blue;
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("-------------------------------------------");
                System.Console.WriteLine(string.Format("[showBalanceSummary]오류가 발생하였습니다.\r\n[{0}]", ex.Message));
            }
        }

        /// <summary>
        /// Sells the whole sellable quantity of every non-excluded holding whose 포지션 equals 전체포지션,
        /// then cancels every pending buy order of that same position. Rows are walked forward, and
        /// both an accepted (0) and a refused (2) sell set the quantity to "0" in Common.orderList
        /// and in the grid.
        /// </summary>
        private void allSellStockBit(string 전체포지션)
        {
            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messageTextBox, "비트코인 전체매도 를 실행합니다." + "[" + 전체포지션 + "]");

            int cnt = 0;
            for (int i = 0; i < stockDataGridView.RowCount; i++)
            {
                string 종목코드 = stockDataGridView["잔고_종목코드", i].Value.ToString();
                string 종목명 = stockDataGridView["잔고_종목명", i].Value.ToString();
                decimal 매매가능수량 = decimal.Parse(stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", ""));
                decimal 현재가 = decimal.Parse(stockDataGridView["잔고_현재가", i].Value.ToString().Replace(",", ""));
                decimal 매입금액 = decimal.Parse(stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));
                string 포지션 = stockDataGridView["잔고_포지션", i].Value.ToString();

                bool sellpass = Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value);

                if (sellpass == false && (전체포지션.Equals(포지션)))
                {
                    // 전량 매도가능
                    if ((cnt % 5) == 0 && cnt != 0)
                    {
                        Thread.Sleep(1200);
                    }
                    int result = sellOrder("매도주문(비트코인)", 종목코드, 매매가능수량, 현재가, 포지션);
                    cnt += 1;
                    if (result == 0 || result == 2)
                    {
                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(종목코드) && o.포지션.Equals(포지션));
                        if (order != null)
                        {
                            order.매매가능수량 = ("0");
                        }
                        stockDataGridView["잔고_가능수량", i].Value = ("0");

                    }
                    Thread.Sleep(1000);
                }
            }

            for (int i = 0; i < outstandingDataGridView.RowCount; i++)
            {
                if (outstandingDataGridView["미체결_주문구분", i].Value.ToString().Contains("매수"))
                {
                    string 종목코드 = outstandingDataGridView["미체결_종목코드", i].Value.ToString();
                    string 종목명 = outstandingDataGridView["미체결_종목명", i].Value.ToString();
                    string 미체결수량 = outstandingDataGridView["미체결_미체결수량", i].Value.ToString().Replace(",", "");
                    string 주문가격 = outstandingDataGridView["미체결_주문가격", i].Value.ToString().Replace(",", "");
                    string 주문번호 = outstandingDataGridView["미체결_주문번호", i].Value.ToString();
                    string 포지션 = outstandingDataGridView["미체결_포지션", i].Value.ToString();

                    // The position filter also applies to cancellations, so pending buys on the
                    // other side stay open.
                    if (전체포지션.Equals(포지션))
                    {
                        int result = cancelOrder(주문번호, "매수취소", 종목코드, decimal.Parse(미체결수량), decimal.Parse(주문가격));
                        if (result == 0)
                        {
                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messageTextBox, "매수주문 취소가 성공하였습니다...");
                            CommonFunction.WriteMessage(messageTextBox, "[매수취소요청][" + 종목코드 + "][" + 종목명 + "]");
                        }
                        else
                        {
                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                            CommonFunction.WriteMessage(messageTextBox, "매수주문 취소가 실패하였습니다...");
                            CommonFunction.WriteMessage(messageTextBox, "[매수취소요청][" + 종목코드 + "][" + 종목명 + "]");

                        }
                    }

                }

            }
        }


        /// <summary>
        /// Centres a 64×64 transparent loading picture over the client area and brings it to the
        /// front before SetupSpinner runs. With an 800×600 client area, for example, it sits at
        /// (368, 268).
        /// </summary>
        private void MainForm_Load(object sender, EventArgs e)
        {
            loadingPictureBox.Parent = this;
            loadingPictureBox.Image = null;
            loadingPictureBox.BackColor = Color.Transparent;
            loadingPictureBox.Size = new Size(64, 64); // spinner에 맞는 크기로
            loadingPictureBox.Location = new Point(
            (ClientSize.Width - loadingPictureBox.Width) / 2,
            (ClientSize.Height - loadingPictureBox.Height) / 2);
            loadingPictureBox.BringToFront();
            SetupSpinner();
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            // *** Main Form 이 활성화되었을때 ***
        }

        private void toolTipShowButton_Click(object sender, EventArgs e)
        {
            // Toggling this flag enables or silences toolTip1 as a whole. The button shows the
            // state in its text, its border colour and its border width, which is 2 when on and 1
            // when off.
            _toolTipEnabled = !_toolTipEnabled;
            toolTip1.Active = _toolTipEnabled;

            // 텍스트와 색상 변경
            toolTipShowButton.Text = _toolTipEnabled ? "도움말 ON" : "도움말 OFF";
            toolTipShowButton.FlatAppearance.BorderColor = _toolTipEnabled ? Color.FromArgb(80, 130, 190) : Color.FromArgb(140, 140, 140);

            // 즉시 테두리 두께 갱신
            toolTipShowButton.FlatAppearance.BorderSize = _toolTipEnabled ? 2 : 1;
        }

        // Auto DataGridView 에 주문정보 넣기
        private void insertAutoDataGridView(string 구분, string 종목코드, string 종목명, decimal 단가, decimal 수량, string 포지션, decimal 금액)
        {
            // Records one order at the top of autoDataGridView, writes the same fields to
            // messageTextBox and sends them as one Telegram message. When 구분 contains 매도, the rate
            // and profit/loss are copied from the first holdings row with the same code and
            // position; otherwise both stay "0".
            try
            {
                // Insert(0) shifts earlier rows down, so the newest order is always row 0, and
                // every cell write below addresses row 0.
                autoDataGridView.Rows.Insert(0);
                autoDataGridView["자동_구분", 0].Value = 구분;
                autoDataGridView["자동_시간", 0].Value = DateTime.Now.ToString("HH:mm:ss");
                autoDataGridView["자동_종목코드", 0].Value = 종목코드;
                autoDataGridView["자동_종목명", 0].Value = 종목명;
                autoDataGridView["자동_포지션", 0].Value = 포지션;
                autoDataGridView["자동_수량", 0].Value = 수량;
                autoDataGridView["자동_단가", 0].Value = 단가;
                autoDataGridView["자동_금액", 0].Value = 금액;

                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "[구분]" + 구분);
                CommonFunction.WriteMessage(messageTextBox, "[종목명]" + 종목명);
                CommonFunction.WriteMessage(messageTextBox, "[포지션]" + 포지션);
                CommonFunction.WriteMessage(messageTextBox, "[주문수량]" + 수량);
                CommonFunction.WriteMessage(messageTextBox, "[주문단가]" + 단가);
                CommonFunction.WriteMessage(messageTextBox, "[주문금액]" + 금액);

                string telegramText = "";
                telegramText += "[구분]" + 구분 + "" + "\n";
                telegramText += "[종목명]" + 종목명 + "" + "\n";
                telegramText += "[포지션]" + 포지션 + "" + "\n";
                // The Telegram text formats the numbers with G10, at most ten significant digits,
                // while the message box lines use the default decimal ToString.
                telegramText += "[주문수량]" + string.Format("{0:G10}", 수량) + "" + "\n";
                telegramText += "[주문단가]" + string.Format("{0:G10}", 단가) + "" + "\n";
                telegramText += "[주문금액]" + string.Format("{0:G10}", 금액) + "" + "\n";

                string earnRate = "0";      // 수익률
                string profitLoss = "0";           // 손익금
                // The sell test runs first, so a 구분 containing both words is coloured red. A
                // failed order keeps its original type word in 구분, so it is coloured like a
                // successful one.
                if (구분.Contains("매도"))
                {
                    autoDataGridView["자동_구분", 0].Style.ForeColor = Color.Red;
                    for (int i = 0; i < stockDataGridView.RowCount; i++)
                    {
                        // The match needs both code and position, because the holdings grid keys
                        // each row by the pair.
                        if (종목코드.Equals(stockDataGridView["잔고_종목코드", i].Value.ToString()) &&
                            포지션.Equals(stockDataGridView["잔고_포지션", i].Value.ToString()))
                        {
                            earnRate = stockDataGridView["잔고_수익률", i].Value.ToString();
                            profitLoss = stockDataGridView["잔고_평가손익", i].Value.ToString();
                            break;
                        }
                    }
                }
                else if (구분.Contains("매수"))
                {
                    autoDataGridView["자동_구분", 0].Style.ForeColor = Color.Blue;
                }
                // A matched row with an empty rate cell still shows "0"; profitLoss gets no such
                // default.
                if (string.IsNullOrEmpty(earnRate))
                {
                    earnRate = "0";
                }
                autoDataGridView["자동_수익률", 0].Value = earnRate;
                CommonFunction.WriteMessage(messageTextBox, "[수익률]" + earnRate);
                telegramText += "[수익률]" + earnRate + "" + "\n";

                // profitLoss is already a string here, so {0:G8} does not reformat it.
                profitLoss = string.Format("{0:G8}", profitLoss);
                autoDataGridView["자동_손익금", 0].Value = profitLoss;
                CommonFunction.WriteMessage(messageTextBox, "[손익금]" + profitLoss);
                telegramText += "[손익금]" + profitLoss + "" + "\n";

                autoDataGridView.ClearSelection();
                // The call is not awaited, so the Telegram post continues after this method
                // returns, and its failures appear only in messageTextBox.
                sendTelegramMessage(telegramText);
            }
            catch (Exception ex)
            {
                // Any exception, such as a missing column, is logged here, and the Telegram
                // message for this order is then not sent.
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, string.Format("[insertAutoDataGridView]오류가 발생하였습니다.\r\n[{0}]", ex.Message));
            }
        }

        private void updateButton_Click(object sender, EventArgs e)
        {
            // Opens UpdateForm modally, centred on this form, and keeps it in the updateForm
            // field; the call blocks until the dialog closes.
            updateForm = new UpdateForm();
            updateForm.StartPosition = FormStartPosition.CenterParent;
            updateForm.ShowDialog();
        }

        private void 업데이트ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu item reuses the button handler, so both paths behave the same.
            updateButton_Click(sender, e);
        }


        /// <summary>
        /// Asks for confirmation and then runs a manual 전체종목매도 at the percentage set in
        /// allSellNumericUpDown.
        /// </summary>
        private void allSellStockButton_Click(object sender, EventArgs e)
        {
            if (!Common.isLogin)
            {
                // The warning is queued with BeginInvoke, so it appears after this handler
                // returns.
                this.BeginInvoke((Action)(() =>
                {
                    MessageBox.Show(this, "먼저 OKX 로그인 하시기 바랍니다.", "", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }));
                return;
            }
            // Without an okxApi instance the handler returns without any message.
            if (okxApi == null) return;
            // The log and Telegram lines after allSellStock run only once every order and pause
            // has finished.
            using (new CenterWinDialog(this))
            {
                if (MessageBox.Show("보유자산의 전체종목을 " + this.allSellNumericUpDown.Value.ToString() + "% 매도하시겠습니까?", "전체종목매도", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    allSellStock("전체종목매도", true);
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "전체종목매도가 실행되었습니다.");
                    sendTelegramMessage("전체종목매도가 실행되었습니다. ");
                }
            }
        }

        /// <summary>
        /// Clicking column 0 of a pending-order row cancels that order manually; RowIndex -1 is the
        /// header and is ignored. The row is removed locally only when cancelOrder returns 0, so a
        /// failed cancel leaves it visible.
        /// </summary>
        private void outstandingDataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 && e.RowIndex != -1)
            {
                int i = e.RowIndex;
                string 종목코드 = outstandingDataGridView["미체결_종목코드", i].Value.ToString();
                string 종목명 = outstandingDataGridView["미체결_종목명", i].Value.ToString();
                decimal 미체결수량 = decimal.Parse(outstandingDataGridView["미체결_미체결수량", i].Value.ToString().Replace(",", ""));
                decimal 주문가격 = decimal.Parse(outstandingDataGridView["미체결_주문가격", i].Value.ToString().Replace(",", ""));
                string 주문번호 = outstandingDataGridView["미체결_주문번호", i].Value.ToString();

                int result = cancelOrder(주문번호, "수동주문취소", 종목코드, 미체결수량, 주문가격);
                if (result == 0)
                {
                    outstandingDataGridView.Rows.RemoveAt(i);
                }
            }
        }

        private void accountTimer_Tick(object sender, EventArgs e)
        {
            // The three refresh flags are raised on every tick, whatever the trading state.
            isAccount = true;
            isAccount2 = true;
            isRequestMarket = true;
            if (isTrading && this.searchAccountTermCheckBox.Checked)
            {
                // The interval is set from minutes; a setting of 3, for example, gives 180,000 ms.
                // The private order websocket, the account and the positions are then requested.
                accountTimer.Interval = (int)searchAccountTermNumericUpDown.Value * 60 * 1000;
                accountTimer.Start();

                okxApi.getPrivateWebSocketOrder();
                requestAccount();
                requestPositions();
            }
        }

        private void authTimer_Tick(object sender, EventArgs e)
        {
            // Each authorisation tick only re-runs checkApproveKey.
            checkApproveKey();
        }


        private void timerLabel_MouseEnter(object sender, EventArgs e)
        {
            // The label background stays black on enter, leave and mouse down, so hovering or
            // clicking causes no visible change.
            timerLabel.BackColor = Color.Black;
        }

        private void timerLabel_MouseLeave(object sender, EventArgs e)
        {
            timerLabel.BackColor = Color.Black;
        }

        private void timerLabel_MouseDown(object sender, MouseEventArgs e)
        {
            timerLabel.BackColor = Color.Black;
        }

        /// <summary>
        /// Drives the timed actions from the local clock. Each tick updates timerLabel and the
        /// balance summary, then compares formatted time strings to decide on the websocket
        /// refresh, the buy-list reset, the daily liquidation, forced sells and the pending-order
        /// cleanup. Each comparison matches exact seconds, so an action runs only if a tick falls
        /// inside its second.
        /// </summary>
        private void clockTimer_Tick(object sender, EventArgs e)
        {
            string nowText = DateTime.Now.ToString("MM-dd(ddd) HH:mm:ss");
            string nowHHmmss = DateTime.Now.ToString("HHmmss");
            string nowSS = DateTime.Now.ToString("ss");
            string 당일청산시간 = allSellDateTimePicker.Value.ToString("HH") + allSellDateTimePicker.Value.ToString("mm");
            string nowHM = DateTime.Now.ToString("HHmm");

            timerLabel.Text = nowText;

            // The reset fires at second 30 of the picker's minute: a picker time of 09:00 gives
            // "090030".
            string buyResetTime = buyTimePicker1.Value.ToString("HH") + buyTimePicker1.Value.ToString("mm") + "30";



            // HHmmss read as an integer is divisible by 500 only when the seconds are 00 and the
            // minutes are a multiple of five; 120500 and 121000 match, 120230 does not. The
            // websocket refresh therefore runs every five minutes while trading.
            if ((isTrading == true) && (int.Parse(nowHHmmss) % 500 == 0))
            {
                isAccount = true;
                isAccount2 = true;
                isRequestMarket = true;
                getWebSocketMy();
            }

            showBalanceSummary();      // 잔고 집계 및 평가손익 표시

            // ===> 매수등록 시간 (초기화)
            if (buyTimeCheckBox.Checked == true && buyResetTime.Equals(nowHHmmss))
            {
                buyResetItem();
            }

            // ===> 당일청산 시간에 매도 수행
            if (당일청산시간.Equals(nowHM) && !nowSS.Equals("00"))
            {
                if (isTrading == true && (allSellCheckBox.Checked == true))
                {
                    if (isAllSell == true)
                    {
                        isAllSell = false;
                        allSellStock("당일청산");
                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                        CommonFunction.WriteMessage(messageTextBox, "당일청산(매일) 프로세스가 실행 되었습니다.");
                        CommonFunction.WriteMessage(messageTextBox, "전체종목을 매도합니다.(매도제외 종목은 제외됩니다.)");
                        sendTelegramMessage("당일청산(매일) 프로세스가 실행 되었습니다. ");
                        sendTelegramMessage("전체종목을 매도합니다.(매도제외 종목은 제외됩니다.)");
                    }
                }
            }
            else
            {
                isAllSell = true;
            }

            // Hours and minutes add multiples of 100, so divisibility by 5 depends only on the
            // seconds. Forced sells and the pending cleanup run at seconds 00, 05, 10 and so on.
            if ((isTrading == true) && (int.Parse(nowHHmmss) % 5 == 0))
            {
                // ===> 시간청산 프로세스
                if (timeSellCheckBox.Checked == true)
                {
                    for (int i = 0; i < stockDataGridView.RowCount; i++)
                    {
                        // 잔고_강제청산 holds "-" when the row has no deadline, or a yyyy-MM-dd HH:mm:ss
                        // time when it does.
                        string compareDate = stockDataGridView["잔고_강제청산", i].Value.ToString();
                        if ("-".Equals(compareDate) == false)
                        {
                            DateTime dt = DateTime.ParseExact(compareDate, "yyyy-MM-dd HH:mm:ss", null);

                            DateTime now = DateTime.Now;
                            decimal 수익률 = decimal.Parse(stockDataGridView["잔고_수익률", i].Value.ToString());
                            // 바로 청산 가능할 때..                                                         
                            if (0 > System.DateTime.Compare(dt, now))
                            {
                                string 종목코드 = stockDataGridView["잔고_종목코드", i].Value.ToString();
                                string 종목명 = stockDataGridView["잔고_종목명", i].Value.ToString();
                                decimal 잔고수량 = decimal.Parse(stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", ""));
                                decimal 현재가 = decimal.Parse(stockDataGridView["잔고_현재가", i].Value.ToString().Replace(",", ""));
                                decimal 금액 = decimal.Parse(stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));
                                string 포지션 = stockDataGridView["잔고_포지션", i].Value.ToString();
                                if (잔고수량 > 0)
                                {
                                    int result = sellOrder("매도주문(강제청산)", 종목코드, 잔고수량, 현재가, 포지션);
                                    // An accepted sell (0) has already refreshed the grid and order
                                    // list, so row i may be gone; only a refused sell (2) is marked.
                                    if (result == 2)
                                    {
                                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(종목코드) && o.포지션.Equals(포지션));
                                        if (order != null)
                                        {
                                            order.매매가능수량 = ("0");
                                        }
                                        stockDataGridView["잔고_가능수량", i].Value = ("0");
                                    }
                                    else if (result != 0)
                                    {
                                        CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                        CommonFunction.WriteMessage(messageTextBox, "자동주문(강제청산) 매도주문이 실패하였습니다.");
                                        CommonFunction.WriteMessage(messageTextBox, "[자동주문 매도요청 실패][" + 종목코드 + "][" + 종목명 + "][" + result.ToString() + "]");
                                    }
                                }
                            }
                        }
                    }
                }

                // ===> 미체결 정리 프로세스
                for (int i = 0; i < outstandingDataGridView.RowCount; i++)
                {
                    // Pending rows with an empty 미체결_시간 are skipped, and the 매수매도 column decides
                    // whether the buy wait or the sell wait applies.
                    string tradeTime = outstandingDataGridView["미체결_시간", i].Value.ToString();

                    if (string.IsNullOrEmpty(tradeTime) == false)
                    {
                        DateTime orderTime = DateTime.ParseExact(tradeTime, "yyyy-MM-dd HH:mm:ss", null);
                        string 주문구분 = outstandingDataGridView["미체결_주문구분", i].Value.ToString();
                        string 체결구분 = outstandingDataGridView["미체결_매수매도", i].Value.ToString();
                        if (체결구분.Contains("매수"))
                        {
                            if (buyCancelCheckBox.Checked == true)
                            {
                                // An order placed at 10:00:00 with a 30-second wait is normally
                                // cancelled by the tick at 10:00:30. The parsed time has no
                                // fraction of a second, while now does, so now is already later.
                                DateTime cancelTime = orderTime.AddSeconds((double)buyWaitSecondNumericUpDown.Value);
                                DateTime now = System.DateTime.Now;
                                if (0 > DateTime.Compare(cancelTime, now))
                                {
                                    string 종목코드 = outstandingDataGridView["미체결_종목코드", i].Value.ToString();
                                    string 종목명 = outstandingDataGridView["미체결_종목명", i].Value.ToString();
                                    decimal 미체결수량 = decimal.Parse(outstandingDataGridView["미체결_미체결수량", i].Value.ToString().Replace(",", ""));
                                    decimal 주문가격 = decimal.Parse(outstandingDataGridView["미체결_주문가격", i].Value.ToString().Replace(",", ""));
                                    string 주문번호 = outstandingDataGridView["미체결_주문번호", i].Value.ToString();
                                    string 포지션 = outstandingDataGridView["미체결_포지션", i].Value.ToString();
                                    int 레버리지 = int.Parse(outstandingDataGridView["미체결_레버리지", i].Value.ToString());
                                    int result = cancelOrder(주문번호, "매수취소", 종목코드, 미체결수량, 주문가격);
                                    if (result == 0)
                                    {
                                        // RemoveAt shifts later rows up. The break right after
                                        // ends the pass, so at most one order is cancelled per
                                        // 5-second tick and no shifted index is read.
                                        outstandingDataGridView.Rows.RemoveAt(i);
                                        if (buyCancelDirectCheckBox.Checked == true)
                                        {
                                            // Re-sends the cancelled quantity as a market order.
                                            // The amount is contracts times contract value times
                                            // the old order price, and buyOrder converts that
                                            // amount back into contracts.
                                            decimal 계약가치 = Common.marketList.Find(o => o.instId.Equals(종목코드)).ctVal;
                                            // With 3 unfilled contracts, ctVal 0.01 and price
                                            // 60,000, the amount is 1,800, and CalcSz gives 1,800
                                            // / (60,000 × 0.01) = 3 contracts again. The leverage
                                            // read from the row is reused.
                                            buyOrder("시장가매수", 종목코드, 미체결수량, 주문가격, 미체결수량 * 계약가치 * 주문가격, 포지션, 레버리지);
                                        }
                                        break;
                                    }
                                    
                                }
                            }
                        }
                        else if (체결구분.Contains("매도"))
                        {
                            if (sellCancelCheckBox.Checked == true)
                            {

                                DateTime cancelTime = orderTime.AddSeconds((double)sellWaitSecondNumericUpDown.Value);
                                DateTime now = System.DateTime.Now;
                                if (0 > DateTime.Compare(cancelTime, now))
                                {
                                    string 종목코드 = outstandingDataGridView["미체결_종목코드", i].Value.ToString();
                                    string 종목명 = outstandingDataGridView["미체결_종목명", i].Value.ToString();
                                    decimal 미체결수량 = decimal.Parse(outstandingDataGridView["미체결_미체결수량", i].Value.ToString().Replace(",", ""));
                                    decimal 주문가격 = decimal.Parse(outstandingDataGridView["미체결_주문가격", i].Value.ToString().Replace(",", ""));
                                    string 주문번호 = outstandingDataGridView["미체결_주문번호", i].Value.ToString();
                                    string 포지션 = outstandingDataGridView["미체결_포지션", i].Value.ToString();
                                    int result = cancelOrder(주문번호, "매도취소", 종목코드, 미체결수량, 주문가격);
                                    if (result == 0)
                                    {
                                        outstandingDataGridView.Rows.RemoveAt(i);
                                        if (sellCancelDirectCheckBox.Checked == true)
                                        {                                            
                                            // The cancelled quantity is re-sent as 시장가매도 at the
                                            // old price. On 0 or 2 only the order-list quantity is
                                            // zeroed; the holdings grid is not touched here.
                                            int result2 = sellOrder("시장가매도", 종목코드, 미체결수량, 주문가격, 포지션);
                                            if (result2 == 0 || result2 == 2)
                                            {
                                                OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(종목코드) && o.포지션.Equals(포지션));
                                                if (order != null)
                                                {
                                                    order.매매가능수량 = ("0");
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    
                                }
                                
                            }
                        }

                    }
                }
            }

        }

        private decimal CalcSz(decimal coinAmount, decimal price, decimal ctVal, decimal lotSz)
        {
            // sz0 is the raw contract count for the USDT amount. decimal.GetBits()[3] holds the
            // scale in bits 16 to 23, which is byte 2 on a little-endian machine, so lotSz 0.01
            // gives decimals 2 and lotSz 1 gives 0.
            decimal sz0 = coinAmount / (price * ctVal);
            int decimals = BitConverter.GetBytes(decimal.GetBits(lotSz)[3])[2];
            // For 100 USDT at 60,000 with ctVal 0.01 and lotSz 0.01: 100 / 600 = 0.1666…, divided
            // by the lot that is 16.666…, rounded to 16.6667, truncated to 16 lots, giving 0.16.
            // Rounding to decimals + 2 places first lets a quotient such as 2.9999999 count as 3
            // lots. An amount below one lot gives 0, and a zero price, ctVal or lotSz throws
            // DivideByZeroException.
            return Math.Round(decimal.Truncate(Math.Round(sz0 / lotSz, decimals + 2, MidpointRounding.AwayFromZero)) * lotSz, decimals);
        }

        private decimal CalcCoinAmount(decimal size, decimal price, decimal ctVal, decimal lotSz)
        {
            // Gives the USDT value of a contract count. In the CalcSz example, 0.16 × 60,000 ×
            // 0.01 = 96, which is less than the requested 100 because the count was rounded down
            // to whole lots.
            return  size * price * ctVal;
        }

        /// <summary>
        /// Looks up the ticker for market in Common.marketList by instId and returns the CalcSz
        /// contract count for the given amount and price.
        /// </summary>
        private decimal getOrderSize(string market, decimal price, decimal totalAmount)
        {
            // totalAmount는 실제 금액인 코인 수량(USDT)
            OkxModel.OkxTicker okxTicker = Common.marketList.Find(o => o.instId.Equals(market));

            // If the market is not in Common.marketList, okxTicker is null and this line throws
            // NullReferenceException.
            decimal lotSz = okxTicker.lotSz;
            decimal ctVal = okxTicker.ctVal;

            return CalcSz(totalAmount, price, ctVal, lotSz);
        }


        /// <summary>
        /// Opens a long or short position. The amount is converted to contracts with CalcSz,
        /// leverage is set, and the JSON body goes to okxApi.setPlaceOrder. Each order actually
        /// sent, accepted or rejected, is logged through insertAutoDataGridView, and an accepted
        /// one also triggers requestPositions.
        /// </summary>
        private int buyOrder(string orderType, string market, decimal volume, decimal price, decimal totalAmount, string holdSide, int leverage, bool isManual = false)
        {
            // Return 9 means the order was refused before being sent: trading is off for an
            // automatic order, there is no exchange session for a manual one, or the same order
            // for the market was sent less than 2 seconds ago. Return 2 means the exchange
            // rejected it. Return 1 means an exception.
            if (!isTrading && !isManual)
            {
                return 9;
            }
            if (isManual && okxApi == null)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, "[수동매수 실패] 거래소에 로그인되어 있지 않습니다.");
                return 9;
            }
            int returnResult = 1;
            try
            {
                // The duplicate key joins every argument without separators, so two calls count as
                // the same order only when all values match textually; IsDuplicateOrder checks the
                // key per market.
                StringBuilder sb = new StringBuilder();
                sb.Append(orderType);
                sb.Append(market);
                sb.Append(volume.ToString());
                sb.Append(price.ToString());
                sb.Append(totalAmount.ToString());
                sb.Append(holdSide);
                sb.Append(leverage.ToString());
                if (IsDuplicateOrder(market, sb.ToString()))
                {
                    CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                    CommonFunction.WriteMessage(messageTextBox, "[중복주문] 2초 이내 동일 주문은 전송하지 않습니다. " + market);
                    return 9;
                }

                string srcMarket = market;
                string side = "";
                // long opens with buy and short with sell; any other holdSide leaves side empty,
                // and it is sent that way.
                if ("long".Equals(holdSide))
                {
                    side = "buy";
                }
                else if ("short".Equals(holdSide))
                {
                    side = "sell";
                }
                // The text before the first ':' in the combo becomes the order type, so
                // "limit:지정가" sends "limit", and text without ':' is sent whole. 시장가매수 always
                // sends market.
                string ord_type = this.optionBuyComboBox.Text;
                if ("시장가매수".Equals(orderType))
                {
                    ord_type = "market";
                }
                else
                {
                    ord_type = ord_type.Split(':')[0];
                }

                // The margin-mode combo text goes unchanged into tdMode.
                string mgnMode = marginModeComboBox.Text;

                OkxModel.OkxTicker okxTicker = Common.marketList.Find(o => o.instId.Equals(market));

                decimal lotSz = okxTicker.lotSz;
                decimal ctVal = okxTicker.ctVal;

                // sz is the contract count. coinAmount is its USDT value after rounding, and the
                // log records it as 금액, while sz is logged as 수량.
                decimal sz = CalcSz(totalAmount, price, ctVal, lotSz);

                decimal coinAmount = CalcCoinAmount(sz, price, ctVal, lotSz);

                // px is included even for market orders. A Guid in "N" format is exactly 32 hex
                // characters, so the Substring keeps all of it, and each request gets a new client
                // order id.
                var json = new Dictionary<string, object>
                {
                   {"instId",  market},                        // 거래 쌍 instID. 예) BTC-USDT
                    {"tdMode",  mgnMode},                       // isolated 또는 cross
                    {"side",  side},                            // buy sell
                    {"posSide",  holdSide},                     // long, short
                    {"ordType",  ord_type},                     // market, limit
                    {"sz",  sz},                       // 수량/cv
                    {"px",  price},
                    { "clOrdId", Guid.NewGuid().ToString("N").Substring(0, 32) },
                };

                string jsonBody = JsonConvert.SerializeObject(json);
                // Leverage is set before the order request, so the order opens with it.
                setLeverage(market, leverage.ToString() ?? "", mgnMode, holdSide);
                // Any exception from here on, including a market absent from Common.marketList or
                // a response that cannot be deserialized, ends in the catch with result 1.
                OkxModel.ResOkxPlaceOrder resOkxPlaceOrder = JsonConvert.DeserializeObject < OkxModel.ResOkxPlaceOrder>(okxApi.setPlaceOrder(jsonBody));

                // Code "0" means the order was accepted. A rejected order is still logged with the
                // failure message and returns 2, as sellOrder does.
                if (!"0".Equals(resOkxPlaceOrder.code))
                {
                    // The failed label combines orderType, the response msg and the first data
                    // entry's sMsg. If data is empty, the index throws, and the method returns 1
                    // instead of 2.
                    orderType = orderType + "-실패(" + resOkxPlaceOrder.msg + ") : " + resOkxPlaceOrder.data[0].sMsg;
                    // market is passed both as the code and as the name, so the auto grid shows
                    // the instrument id in both columns.
                    insertAutoDataGridView(orderType, market, srcMarket, price, sz, holdSide, coinAmount);
                    return 2;
                }
                insertAutoDataGridView(orderType, market, srcMarket, price, sz, holdSide, coinAmount);

                returnResult = 0;
                // An accepted order is followed by a positions request, so the holdings reflect
                // the new position.
                requestPositions();

                
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, string.Format("[buyOrder]오류가 발생하였습니다.\r\n[{0}]", ex.Message));
                returnResult = 1;
            }
            return returnResult;
        }

    }

}

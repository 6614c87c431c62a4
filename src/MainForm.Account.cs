/*
 * Fills the account views of the main form from exchange responses and keeps the per-position
 * order records and the buy and exclude lists on disk. requestAccount and requestPositions move
 * themselves onto the UI thread and return when not logged in. They clear isAccount or isAccount2
 * until their finally block. requestPositions rebuilds Common.orderList from the live positions,
 * carrying counters over from saved records, then saves it and refreshes the market subscription
 * before reading the closed history. Any response code other than "0" becomes an exception that is
 * logged to messageTextBox, and the rest of that request is skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ZalsaDex
{
    public partial class MainForm
    {
        /// <summary>
        /// 포지션별 주문기록 저장
        /// </summary>
        private void saveOrder()
        {
            // Writes the whole list as one JSON array. requestPositions calls this after dropping
            // records for positions that are no longer held.
            CommonFunction.WriteFile(Constants.ORDER_FILE_PATH, JsonConvert.SerializeObject(Common.orderList));
        }

        /// <summary>
        /// 포지션별 주문기록 불러오기 (파일이 없으면 빈 목록)
        /// </summary>
        private void loadOrder()
        {
            // If deserialization yields null, an empty list is used instead, so later Find calls
            // on Common.orderList do not meet null.
            Common.orderList = JsonConvert.DeserializeObject<List<OrderModel>>(CommonFunction.ReadFile(Constants.ORDER_FILE_PATH)) ?? new List<OrderModel>();
        }

        /// <summary>
        /// 분할 설정 그룹의 하위 항목을 그룹 체크박스에 따라 활성화
        /// </summary>
        private void setAllDisplay()
        {
            // Each group checkbox maps to the controls it gates. The loop below sets each child's
            // Enabled to its key's Checked state. Unchecking a group therefore disables its rows
            // but keeps their values.
            var groups = new Dictionary<CheckBox, Control[]>
            {
                { divideCheckBox, new Control[] { divideCheckBox1, divideCheckBox2, divideCheckBox3, divideCheckBox4, divideCheckBox5,
                    divideCountNumericUpDown1, divideCountNumericUpDown2, divideCountNumericUpDown3, divideCountNumericUpDown4, divideCountNumericUpDown5,
                    divideRateNumericUpDown1, divideRateNumericUpDown2, divideRateNumericUpDown3, divideRateNumericUpDown4, divideRateNumericUpDown5,
                    divideAmountNumericUpDown1, divideAmountNumericUpDown2, divideAmountNumericUpDown3, divideAmountNumericUpDown4, divideAmountNumericUpDown5,
                    divideRadioButton1, divideRadioButton2 } },
                { waterCheckBox, new Control[] { waterCheckBox1, waterCheckBox2, waterCheckBox3, waterCheckBox4, waterCheckBox5,
                    waterCountNumericUpDown1, waterCountNumericUpDown2, waterCountNumericUpDown3, waterCountNumericUpDown4, waterCountNumericUpDown5,
                    waterRateNumericUpDown1, waterRateNumericUpDown2, waterRateNumericUpDown3, waterRateNumericUpDown4, waterRateNumericUpDown5,
                    waterPercentNumericUpDown1, waterPercentNumericUpDown2, waterPercentNumericUpDown3, waterPercentNumericUpDown4, waterPercentNumericUpDown5,
                    waterRadioButton1, waterRadioButton2 } },
                { waterUpCheckBox, new Control[] { waterUpCheckBox1, waterUpCheckBox2, waterUpCheckBox3, waterUpCheckBox4, waterUpCheckBox5,
                    waterUpCountNumericUpDown1, waterUpCountNumericUpDown2, waterUpCountNumericUpDown3, waterUpCountNumericUpDown4, waterUpCountNumericUpDown5,
                    waterUpRateNumericUpDown1, waterUpRateNumericUpDown2, waterUpRateNumericUpDown3, waterUpRateNumericUpDown4, waterUpRateNumericUpDown5,
                    waterUpPercentNumericUpDown1, waterUpPercentNumericUpDown2, waterUpPercentNumericUpDown3, waterUpPercentNumericUpDown4, waterUpPercentNumericUpDown5,
                    waterUpRadioButton1, waterUpRadioButton2 } },
                { divideLossCheckBox, new Control[] { divideLossCheckBox1, divideLossCheckBox2, divideLossCheckBox3, divideLossCheckBox4, divideLossCheckBox5,
                    divideLossCountNumericUpDown1, divideLossCountNumericUpDown2, divideLossCountNumericUpDown3, divideLossCountNumericUpDown4, divideLossCountNumericUpDown5,
                    divideLossRateNumericUpDown1, divideLossRateNumericUpDown2, divideLossRateNumericUpDown3, divideLossRateNumericUpDown4, divideLossRateNumericUpDown5,
                    divideLossAmountNumericUpDown1, divideLossAmountNumericUpDown2, divideLossAmountNumericUpDown3, divideLossAmountNumericUpDown4, divideLossAmountNumericUpDown5,
                    divideLossRadioButton1, divideLossRadioButton2 } },
                // 트레이딩뷰 분할매수 (추가매수 금액, 최대한도, 최대횟수)
                { tradingviewCheckBox, new Control[] { tradingviewRadioButton1, tradingviewRadioButton2, tradingviewPercentNumericUpDown, tradingviewCountNumericUpDown,
                    tradingviewMaxCheckBox, tradingviewMaxNumericUpDown, tradingviewMaxCountCheckBox, tradingviewMaxCountNumericUpDown } }
            };
            foreach (KeyValuePair<CheckBox, Control[]> group in groups)
            {
                foreach (Control control in group.Value)
                {
                    control.Enabled = group.Key.Checked;
                }
            }
        }

        private void loginButton_Click(object sender, EventArgs e)
        {
            loginExchange();
        }

        /// <summary>
        /// 미체결 주문, USDT 잔고 조회
        /// </summary>
        private void requestAccount()
        {
            // Calling Invoke reruns the same method on the UI thread while the first call returns.
            // The grids and labels below may only be touched on that thread.
            if (InvokeRequired) { Invoke(new Action(requestAccount)); return; }
            if (!Common.isLogin) return;
            isAccount = false;
            try
            {
                //미체결
                OkxModel.ResOkxOrder resOrder = okxApi.getPendingOrders();
                // The message names the failing call. The balance query below is skipped when the
                // pending-order request fails.
                if (!"0".Equals(resOrder.code)) throw new Exception("[getPendingOrders]" + resOrder.msg);
                outstandingDataGridView.Rows.Clear();
                foreach (OkxModel.OkxOrder order in resOrder.data)
                {
                    // 신규(롱 buy, 숏 sell)는 매수, 청산은 매도
                    string 매수매도 = "buy".Equals(order.side) == "long".Equals(order.posSide) ? "매수" : "매도";
                    DataGridViewCellCollection cells = outstandingDataGridView.Rows[outstandingDataGridView.Rows.Add()].Cells;
                    cells["미체결_주문취소"].Value = "주문취소";
                    cells["미체결_종목명"].Value = order.instId;
                    cells["미체결_포지션"].Value = order.posSide;
                    cells["미체결_레버리지"].Value = (int)toDecimal(order.lever);
                    cells["미체결_주문수량"].Value = order.sz;
                    cells["미체결_주문가격"].Value = toDecimal(order.px);
                    // Unfilled quantity is the ordered size minus the accumulated fill. For
                    // example, 10 ordered with 4 filled shows 6.
                    cells["미체결_미체결수량"].Value = order.sz - order.accFillSz;
                    cells["미체결_주문구분"].Value = 매수매도;
                    cells["미체결_매수매도"].Value = 매수매도;
                    cells["미체결_시간"].Value = msToTime(order.cTime);
                    cells["미체결_주문번호"].Value = order.ordId;
                    cells["미체결_종목코드"].Value = order.instId;
                }

                //주문가능금액 (USDT)
                OkxModel.ResOkxBalance resBalance = okxApi.getAllAccountBalance();
                if (!"0".Equals(resBalance.code)) throw new Exception("[getAllAccountBalance]" + resBalance.msg);
                // Details from all balance entries are flattened, and the first USDT detail
                // supplies availBal. With no USDT detail the label shows 0.
                decimal usdt = resBalance.data.SelectMany(b => b.details).FirstOrDefault(d => "USDT".Equals(d.ccy))?.availBal ?? 0;
                // G8 keeps at most eight significant digits, so 1234.567891 shows as 1234.5679.
                amountLabel1.Text = string.Format("{0:G8}", usdt);
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, $"[requestAccount]오류가 발생하였습니다.\r\n[{ex.Message}]");
            }
            finally
            {
                isAccount = true;
            }
        }

        /// <summary>
        /// 보유 포지션, 주문기록, 마감내역/통계 조회
        /// </summary>
        private void requestPositions()
        {
            if (InvokeRequired) { Invoke(new Action(requestPositions)); return; }
            if (!Common.isLogin) return;
            isAccount2 = false;
            try
            {
                //첫 조회시 종목정보(ctVal, lotSz) 로드
                if (isAccountFirst)
                {
                    getCodeListByMarket();
                    isAccountFirst = Common.marketList.Count == 0;
                }

                OkxModel.ResOkxPosition resPosition = okxApi.getAllPositions();
                if (!"0".Equals(resPosition.code)) throw new Exception("[getAllPositions]" + resPosition.msg);
                List<OrderModel> orderList = new List<OrderModel>();
                stockDataGridView.Rows.Clear();
                foreach (OkxModel.OkxPosition position in resPosition.data)
                {
                    decimal 보유수량 = toDecimal(position.pos);
                    // Zero-size positions and instruments not ending in -USDT-SWAP are skipped.
                    // They get no grid row and no order record.
                    if (보유수량 == 0 || !position.instId.EndsWith("-USDT-SWAP")) continue;
                    decimal 가능수량 = toDecimal(position.availPos);
                    decimal 매입가 = toDecimal(position.avgPx);
                    decimal 현재가 = toDecimal(position.last);
                    int 레버리지 = (int)toDecimal(position.lever);
                    // An instrument missing from Common.marketList gets a fresh ticker instead of
                    // null. A null open24h then gives a previous price of 1, so the daily change
                    // still computes.
                    OkxModel.OkxTicker ticker = Common.marketList.Find(o => o.instId.Equals(position.instId)) ?? new OkxModel.OkxTicker();
                    decimal 전일가 = ticker.open24h == null ? 1 : toDecimal(ticker.open24h);

                    // setRealTicker와 같은 평가 계산 (숏은 부호 반대)
                    decimal 매입금액 = 보유수량 * 매입가 * ticker.ctVal;
                    decimal 손익_금액 = 보유수량 * 현재가 * ticker.ctVal - 매입금액;
                    decimal 평가손익율 = ((현재가 - 매입가) / 매입가) * 레버리지 * 100;
                    // For a short, a price rise is a loss, so both P/L and rate flip sign. With
                    // the numbers above, a short shows -2 and -50.
                    if ("short".Equals(position.posSide))
                    {
                        손익_금액 = 손익_금액 * decimal.MinusOne;
                        평가손익율 = 평가손익율 * decimal.MinusOne;
                    }

                    // 저장된 주문기록 이어받기 (없으면 새 기록)
                    OrderModel saved = Common.orderList.Find(o => o.종목코드 == position.instId && o.포지션 == position.posSide) ?? new OrderModel();
                    // A new record is built rather than the saved one being edited, so only the
                    // fields copied here survive. 매매가능수량 always comes from the live availPos.
                    OrderModel order = new OrderModel
                    {
                        종목코드 = position.instId,
                        포지션 = position.posSide,
                        구분 = saved.구분 ?? "-",
                        매매가능수량 = 가능수량.ToString(),
                        분할매수횟수 = saved.분할매수횟수 ?? "0",
                        분할매도횟수 = saved.분할매도횟수 ?? "0",
                        분할매수횟수이익 = saved.분할매수횟수이익 ?? "0",
                        분할매도횟수손실 = saved.분할매도횟수손실 ?? "0",
                        목표수익율 = saved.목표수익율 ?? "0",
                        스탑기준율 = saved.스탑기준율 ?? "0",
                        목표수익율손실 = saved.목표수익율손실 ?? "0",
                        스탑기준율손실 = saved.스탑기준율손실 ?? "0",
                        트레이딩뷰매수횟수 = saved.트레이딩뷰매수횟수 ?? "0",
                        매도제외 = saved.매도제외
                    };
                    orderList.Add(order);

                    DataGridViewCellCollection cells = stockDataGridView.Rows[stockDataGridView.Rows.Add()].Cells;
                    cells["잔고_구분"].Value = order.구분;
                    cells["잔고_매수"].Value = "Open";
                    cells["잔고_매도"].Value = "Close";
                    cells["잔고_매도제외"].Value = order.매도제외;
                    cells["잔고_종목명"].Value = position.instId;
                    cells["잔고_포지션"].Value = position.posSide;
                    cells["잔고_마진모드"].Value = position.mgnMode;
                    cells["잔고_레버리지"].Value = 레버리지;
                    cells["잔고_전일대비"].Value = String.Format("{0:F2}", (현재가 - 전일가) / 전일가 * 100);
                    cells["잔고_평가손익"].Value = String.Format("{0:G8}", 손익_금액);
                    cells["잔고_수익률"].Value = String.Format("{0:F2}", 평가손익율);
                    cells["잔고_매입가"].Value = 매입가;
                    cells["잔고_현재가"].Value = 현재가;
                    cells["잔고_매입금액"].Value = 매입금액;
                    cells["잔고_평가금액"].Value = 매입금액 + 손익_금액;
                    cells["잔고_보유수량"].Value = 보유수량;
                    // Held minus available quantity fills the 미체결 column. For example, 5 held with
                    // 3 available shows 2.
                    cells["잔고_미체결"].Value = 보유수량 - 가능수량;
                    cells["잔고_가능수량"].Value = 가능수량;
                    cells["잔고_트레이딩뷰매수횟수"].Value = order.트레이딩뷰매수횟수;
                    cells["잔고_분할매수횟수"].Value = order.분할매수횟수;
                    cells["잔고_분할매수횟수이익"].Value = order.분할매수횟수이익;
                    cells["잔고_분할매도횟수손실"].Value = order.분할매도횟수손실;
                    cells["잔고_분할매도횟수"].Value = order.분할매도횟수;
                    cells["잔고_목표수익율"].Value = order.목표수익율;
                    cells["잔고_스탑기준율"].Value = order.스탑기준율;
                    cells["잔고_목표수익율손실"].Value = order.목표수익율손실;
                    cells["잔고_스탑기준율손실"].Value = order.스탑기준율손실;
                    // 시간청산: 진입시간 + 설정 분
                    cells["잔고_강제청산"].Value = timeSellCheckBox.Checked ? msToTime((long)toDecimal(position.cTime), (double)timeSellNumericUpDown.Value) : "-";
                    cells["잔고_종목코드"].Value = position.instId;
                }

                // 보유하지 않은 포지션 기록은 제거
                Common.orderList = orderList;
                saveOrder();
                // Distinct codes merge long and short of one instrument into one entry before the
                // public market subscription is refreshed.
                Common.coinAccountList = orderList.Select(o => o.종목코드).Distinct().ToList();
                okxApi.sendPublicWebSocketMarket(this);

                // 저장된 횟수가 단계를 이어받으므로 차단목록 해제
                buyWaterItemList.Clear();
                buyWaterUpItemList.Clear();
                divideLossItemList.Clear();

                //마감내역
                OkxModel.ResOkxOrder resHistory = okxApi.getHistoryPosition();
                if (!"0".Equals(resHistory.code)) throw new Exception("[getHistoryPosition]" + resHistory.msg);
                closeListDataGridView.Rows.Clear();
                foreach (OkxModel.OkxOrder history in resHistory.data)
                {
                    // positionId, openFee, closeFee, totalFunding, marginCoin 은 OkxOrder에 값이 없음
                    DataGridViewCellCollection cells = closeListDataGridView.Rows[closeListDataGridView.Rows.Add()].Cells;
                    cells["cTime"].Value = msToTime(history.cTime);
                    cells["uTime"].Value = msToTime(history.uTime);
                    cells["symbol"].Value = history.instId;
                    cells["holdSide"].Value = history.posSide;
                    cells["pnl"].Value = history.pnl;
                    cells["openAvgPrice"].Value = history.openAvgPx;
                    cells["closeAvgPrice"].Value = history.closeAvgPx;
                    cells["marginMode"].Value = history.mgnMode;
                    cells["netProfit"].Value = history.realizedPnl;
                    cells["closeTotalPos"].Value = history.closeTotalPos;
                    cells["openTotalPos"].Value = history.openMaxPos;
                }

                //마감통계 (수수료 포함 실현손익 기준)
                closeStatDataGridView.Rows.Clear();
                // Closes are grouped by instrument. A close counts as a success only when
                // realizedPnl is above zero, so a break-even close counts as a failure.
                foreach (IGrouping<string, OkxModel.OkxOrder> item in resHistory.data.GroupBy(h => h.instId))
                {
                    int 성공 = item.Count(h => h.realizedPnl > 0);
                    DataGridViewCellCollection cells = closeStatDataGridView.Rows[closeStatDataGridView.Rows.Add()].Cells;
                    cells["통계_종목코드"].Value = item.Key;
                    cells["통계_손익금"].Value = String.Format("{0:G8}", item.Sum(h => h.realizedPnl));
                    cells["통계_횟수"].Value = item.Count();
                    cells["통계_성공"].Value = 성공;
                    cells["통계_실패"].Value = item.Count() - 성공;
                    // The 100m keeps the arithmetic in decimal, so 3 successes out of 4 gives
                    // 75.00. Every group has at least one item, so the divisor is never zero.
                    cells["통계_성공률"].Value = String.Format("{0:F2}", 성공 * 100m / item.Count());
                }
                decimal 총손익 = resHistory.data.Sum(h => h.realizedPnl);
                // 증거금 = 진입가 x 청산수량 x 계약가치 / 레버리지
                decimal 총증거금 = resHistory.data.Sum(h => toDecimal(h.openAvgPx) * toDecimal(h.closeTotalPos) * (Common.marketList.Find(o => o.instId.Equals(h.instId))?.ctVal ?? 0) / Math.Max(toDecimal(h.lever), 1));
                int 총횟수 = resHistory.data.Count;
                totalPnlLabel.Text = String.Format("{0:G8}", 총손익);
                // Zero margin or zero closes show 0 instead of dividing. For example, P/L 2 on
                // margin 4 gives 50.00.
                totalPnlRateLabel.Text = String.Format("{0:F2}", 총증거금 == 0 ? 0 : 총손익 / 총증거금 * 100);
                totalProfitRateLabel.Text = String.Format("{0:F2}", 총횟수 == 0 ? 0 : resHistory.data.Count(h => h.realizedPnl > 0) * 100m / 총횟수);
            }
            catch (Exception ex)
            {
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, $"[requestPositions]오류가 발생하였습니다.\r\n[{ex.Message}]");
            }
            finally
            {
                isAccount2 = true;
            }
        }

        // 거래소 숫자 문자열 → decimal (빈 값은 0)
        private static decimal toDecimal(string value)
        {
            // NumberStyles.Any under invariant culture accepts forms such as "1,000.5" or "1e-3".
            // The success flag is ignored, so null or unparsable text returns 0.
            decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out decimal result);
            return result;
        }

        // ms 시각 → 로컬 "yyyy-MM-dd HH:mm:ss" (분 더하기)
        private static string msToTime(long ms, double minutes = 0)
        {
            // Epoch milliseconds are converted to local time before the minutes are added, so 60
            // moves 09:15:00 to 10:15:00.
            return DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.AddMinutes(minutes).ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void searchTextBox2_TextChanged(object sender, EventArgs e)
        {
            // 종목코드가 정확히 일치할 때만 채움
            OkxModel.OkxTicker marketData = Common.marketList.Find(o => o.instId.Equals(searchTextBox2.Text));
            if (marketData != null)
            {
                stockCodeTextBox2.Text = marketData.instId;
                stockNamelabel2.Text = marketData.instId;
            }
        }

        private void exceptButton_Click(object sender, EventArgs e)
        {
            var 종목코드 = stockCodeTextBox2.Text;
            if (string.IsNullOrEmpty(종목코드)) return;

            //중복제거 후 제외종목 추가
            Common.autoConfigList.RemoveAll(o => o.종목코드.Equals(종목코드) && o.구분.Equals("제외종목"));
            Common.autoConfigList.Add(new AutoConfigModel("제외종목", true, 종목코드, stockNamelabel2.Text, "-", "-"));
            CommonFunction.WriteFile(Constants.AUTO_FILE_PATH, JsonConvert.SerializeObject(Common.autoConfigList));
            setupDataList();
        }

        private void exceptMarketDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks on the header row (index -1) or on any column other than the delete button
            // are ignored.
            if (e.RowIndex < 0 || e.ColumnIndex != exceptMarketDataGridView.Columns["제외_삭제"].Index) return;
            var 종목코드 = exceptMarketDataGridView["제외_종목코드", e.RowIndex].Value.ToString();

            //설정데이터 삭제
            Common.autoConfigList.RemoveAll(o => o.종목코드.Equals(종목코드) && o.구분.Equals("제외종목"));
            CommonFunction.WriteFile(Constants.AUTO_FILE_PATH, JsonConvert.SerializeObject(Common.autoConfigList));
            // 클릭 처리 후 목록 갱신
            BeginInvoke(new Action(setupDataList));
        }

        private void tickerDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != tickerDataGridView.Columns["종목_종목추가"].Index) return;

            // 매수종목 추가 버튼과 같은 처리 (레버리지는 stockLeverageNumericUpDown)
            stockCodeTextBox.Text = tickerDataGridView["종목_종목코드", e.RowIndex].Value.ToString();
            stockNamelabel.Text = stockCodeTextBox.Text;
            // Fills the code box and the name label, then reuses the add handler with the same
            // sender and event args, so its checks apply here too.
            addBuyButton_Click(sender, e);

            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
            CommonFunction.WriteMessage(messageTextBox, "[매수종목추가]" + stockCodeTextBox.Text);
        }

        private void highMarketDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex != highMarketDataGridView.Columns["거래대금_매수"].Index) return;
            int row = e.RowIndex;
            var 종목코드 = highMarketDataGridView["거래대금_종목코드", row].Value.ToString();
            // The price is parsed with NumberStyles.Any under the current culture. A zero or
            // negative price returns before any dialog, so the quantity below never divides by
            // zero.
            decimal 현재가 = decimal.Parse(highMarketDataGridView["거래대금_현재가", row].Value.ToString(), NumberStyles.Any);
            if (현재가 <= 0) return;
            var 포지션 = buyPositionComboBox.Text;
            var 마진모드 = marginModeComboBox.Text;
            // 행 레버리지가 없으면 기본 레버리지
            int 레버리지 = int.TryParse(highMarketDataGridView["거래대금_레버리지", row].Value?.ToString(), out int resultValue) ? resultValue : (int)stockLeverageNumericUpDown.Value;
            decimal buyOrderOnceAmount = onceAmountNumericUpDown.Value;

            // CenterWinDialog lives only for the duration of the message box and is disposed when
            // it closes.
            using (CenterWinDialog centerWinDialog = new CenterWinDialog(this))
            {
                var result = MessageBox.Show(
                    ("종목명 : " + 종목코드) +
                    "\n\r마진모드 : " + 마진모드 +
                    "\n\r매수금액 : " + buyOrderOnceAmount +
                    "\n\r포지션 : " + 포지션 +
                    "\n\r레버리지 : " + 레버리지 +
                    "\n\r화면상단 1회매수금액과 매수포지션, 매수대상의 현재가입니다." +
                    "\n\r" +
                    "\n\r해당종목을 매수 하시겠습니까 ? ",
                    "수동매수(Open)", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // Quantity is the once-amount divided by the current price, so 100 USDT at 25
                    // gives 4. The price and amount are passed alongside it.
                    buyOrder("수동매수(Open)", 종목코드, buyOrderOnceAmount / 현재가, 현재가, buyOrderOnceAmount, 포지션, 레버리지, true);
                }
            }
        }

        private void approveButton_Click(object sender, EventArgs e)
        {
            // 입력한 인증키를 설정과 함께 저장 후 인증
            saveConfig();
            successVersionCheck();
        }

        private void approveCheckButton_Click(object sender, EventArgs e)
        {
            checkApproveKey();
        }
    }
}

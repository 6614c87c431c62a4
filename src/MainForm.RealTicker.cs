/*
 * Handles one streamed OKX market-channel JSON message per call. It parses the first ticker,
 * updates the BTC daily-change label and, for a "tickers" message while an account is loaded,
 * revalues the matching rows of the holdings grid. A second pass over the same grid runs the
 * automatic rules for each matching row not excluded from selling: averaging down, pyramiding up,
 * trailing stops, take profit, staged profit and loss sells, and a stop loss, with orders placed
 * through buyOrder and sellOrder. Rule state is kept twice, in grid cells and in the matching
 * OrderModel of Common.orderList, and saveOrder is called after each change. Lists of code and
 * position pairs keep a rule from firing again while a pair is listed, and the high-volume grid is
 * refreshed last.
 */
namespace ZalsaDex
{
    using Newtonsoft.Json;
    using static ZalsaDex.OkxModel;
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public partial class MainForm : System.Windows.Forms.Form
    {
        /// <summary>실시간 수신 메시지 처리</summary>
        public void setRealTicker(string requestMsg)
        {
            // Everything below runs inside one try. A parse failure, a missing grid value or a
            // division by zero ends processing of this message at that point, and the catch at the
            // end only logs it, so no exception reaches the caller.
            try
            {
                // Newtonsoft.Json maps the raw text onto WsMarketChannel. Afterwards only data and
                // arg.channel are read from it.
                WsMarketChannel response = JsonConvert.DeserializeObject<WsMarketChannel>(requestMsg);
                OkxTicker ticker = null;
                // A message whose data array is null leaves ticker null, and the check below then
                // returns before any label or grid is touched.
                if (response.data != null)
                {
                    // Only the first element is used, so each call updates the UI and rules for a
                    // single instrument even if data carries several tickers.
                    ticker = response.data[0];
                }
                if (ticker == null)
                {
                    return;
                }
                // The instrument id, for example "BTC-USDT-SWAP", is the key matched against the
                // grid code columns, Common.marketList and Common.orderList.
                string sCode = ticker.instId;
                // sName holds the same instrument id as sCode. It only appears in ItemInfo entries
                // and in log lines.
                string sName = ticker.instId;

                // A null last or open24h field becomes 1 rather than 0, so the later divisions by
                // open24hPrice still have a non-zero divisor when the field is absent.
                // decimal.Parse uses the current culture, and an unparsable string throws into the
                // catch.
                System.Decimal price = (ticker.last == null) ? 1 : decimal.Parse(ticker.last);
                System.Decimal open24hPrice = (ticker.open24h == null) ? 1 : decimal.Parse(ticker.open24h);

                //BTC라벨에 현황 표시
                if (sCode.Equals("BTC-USDT-SWAP"))
                {
                    // Daily change in percent against the 24-hour open. With last 61200 and open
                    // 60000 the result is (1200 / 60000) * 100 = 2, shown as "2.00". An open24h of
                    // "0" throws DivideByZeroException, and the catch logs it.
                    decimal dayrate = ((price - open24hPrice) / open24hPrice) * 100;
                    btcRateLabel.Text = String.Format("{0:F2}", dayrate);

                    // Red for a rise, blue for a fall and black for no change. Every colored cell
                    // further down uses the same scheme.
                    if (dayrate > 0)
                    {
                        btcRateLabel.ForeColor = Color.Red;
                    }
                    else if (dayrate < 0)
                    {
                        btcRateLabel.ForeColor = Color.Blue;
                    }
                    else
                    {
                        btcRateLabel.ForeColor = Color.Black;
                    }
                }

                //실시간 티커 (잔고평가) UI 표시
                if ("tickers".Equals(response.arg.channel) && isAccount == true)
                {
                    // The first pass only refreshes display columns and places no orders. Every
                    // row whose code equals sCode is updated, so long and short rows of the same
                    // instrument both move. Grid numbers are stored as strings that may carry
                    // thousands separators, which is why each one is stripped of commas before it
                    // is parsed.
                    for (int i = 0; i < stockDataGridView.RowCount; i++)
                    {
                        if (sCode.Equals(this.stockDataGridView["잔고_종목코드", i].Value.ToString()))
                        {
                            // The leverage cell must hold a whole number. Otherwise int.Parse
                            // throws and the rest of this message is dropped through the catch.
                            int 레버리지 = int.Parse(this.stockDataGridView["잔고_레버리지", i].Value.ToString().Replace(",", ""));
                            decimal HPCurrent = price;
                            decimal HPvol = decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", ""));
                            decimal HPableQ = decimal.Parse(this.stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", ""));
                            decimal HPavgPrice = decimal.Parse(this.stockDataGridView["잔고_매입가", i].Value.ToString().Replace(",", ""));
                            decimal HPOrgAmount = decimal.Parse(this.stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));

                            string 포지션 = this.stockDataGridView["잔고_포지션", i].Value.ToString();
                            // ctVal is the per-contract value listed for this instrument in
                            // Common.marketList. Multiplying contracts by price by ctVal turns a
                            // contract count into a notional amount.
                            decimal ctVal = Common.marketList.Find(o => o.instId.Equals(sCode)).ctVal;

                            // Example: 2 contracts at price 30000 with ctVal 0.01 give a notional
                            // of 600. With a cost of 620 the signed profit or loss is -20 before
                            // the direction adjustment below.
                            decimal 평가금액 = (HPvol * HPCurrent * ctVal);
                            decimal 손익_금액 = 평가금액 - HPOrgAmount;
                            decimal 전일_대비등락율 = ((price - open24hPrice) / open24hPrice) * 100;
                            // The return is the price move relative to the average entry,
                            // multiplied by leverage. Entry 100, current 95 and leverage 10 give
                            // (-5 / 100) * 10 * 100 = -50.
                            System.Decimal 평가손익율 = ((HPCurrent - HPavgPrice) / HPavgPrice) * 레버리지 * 100;

                            // For a short row both the percent and the amount are negated, so a
                            // falling price shows as profit: -50 becomes +50, and the -20 from the
                            // example above becomes +20.
                            if ("short".Equals(포지션))
                            {
                                평가손익율 = 평가손익율 * System.Decimal.MinusOne;
                                손익_금액 = 손익_금액 * System.Decimal.MinusOne;
                            }

                            // The evaluation is rebuilt as cost plus signed profit or loss, so a
                            // short's value rises as price falls. In the example, cost 620 plus
                            // +20 shows 640 rather than the raw notional 600.
                            평가금액 = HPOrgAmount + 손익_금액;

                            // Price and evaluation are stored as decimals. The two rates are
                            // formatted with two decimals ("F2") and the profit or loss with "G8",
                            // at most eight significant digits. The rates written here are read
                            // back only for display; the rules below recompute their own.
                            this.stockDataGridView["잔고_현재가", i].Value = price;
                            this.stockDataGridView["잔고_수익률", i].Value = String.Format("{0:F2}", 평가손익율);
                            this.stockDataGridView["잔고_평가금액", i].Value = 평가금액;
                            this.stockDataGridView["잔고_평가손익", i].Value = String.Format("{0:G8}", 손익_금액);
                            this.stockDataGridView["잔고_전일대비", i].Value = String.Format("{0:F2}", 전일_대비등락율);

                            //디자인 - 색상
                            if (손익_금액 > 0)
                            {
                                this.stockDataGridView["잔고_평가손익", i].Style.ForeColor = Color.Red;
                            }
                            else if (손익_금액 < 0)
                            {
                                this.stockDataGridView["잔고_평가손익", i].Style.ForeColor = Color.Blue;
                            }
                            else
                            {
                                this.stockDataGridView["잔고_평가손익", i].Style.ForeColor = Color.Black;
                            }

                            if (평가손익율 > 0)
                            {
                                this.stockDataGridView["잔고_수익률", i].Style.ForeColor = Color.Red;
                            }
                            else if (평가손익율 < 0)
                            {
                                this.stockDataGridView["잔고_수익률", i].Style.ForeColor = Color.Blue;
                            }
                            else
                            {
                                this.stockDataGridView["잔고_수익률", i].Style.ForeColor = Color.Black;
                            }

                            if (전일_대비등락율 > 0)
                            {
                                this.stockDataGridView["잔고_전일대비", i].Style.ForeColor = Color.Red;
                            }
                            else if (전일_대비등락율 < 0)
                            {
                                this.stockDataGridView["잔고_전일대비", i].Style.ForeColor = Color.Blue;
                            }
                            else
                            {
                                this.stockDataGridView["잔고_전일대비", i].Style.ForeColor = Color.Black;
                            }
                        }
                    }

                    //HP 잔고에서 티커에 해당하는 종목 찾아서 처리
                    for (int i = 0; i < stockDataGridView.RowCount; i++)
                    {
                        if (this.stockDataGridView["잔고_종목코드", i].Value == null)
                        {
                            return;
                        }

                        // The second pass runs the trading rules, but only for rows whose code
                        // matches and whose sell-exclusion cell is false. Convert.ToBoolean
                        // returns false for a null cell, so a row whose checkbox was never set
                        // counts as not excluded.
                        if (Convert.ToBoolean(stockDataGridView["잔고_매도제외", i].Value) == false && sCode.Equals(this.stockDataGridView["잔고_종목코드", i].Value.ToString()))
                        {
                            // The quantities are parsed again because this pass is separate from
                            // the display pass. 매입금액 is the position cost and the base of every
                            // percent-mode buy amount below.
                            decimal HPCurrent = price;
                            decimal HPvol = decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", ""));
                            decimal HPableQ = decimal.Parse(this.stockDataGridView["잔고_가능수량", i].Value.ToString().Replace(",", ""));
                            decimal HPavgPrice = decimal.Parse(this.stockDataGridView["잔고_매입가", i].Value.ToString().Replace(",", ""));
                            decimal 매입금액 = decimal.Parse(this.stockDataGridView["잔고_매입금액", i].Value.ToString().Replace(",", ""));

                            int 레버리지 = int.Parse(this.stockDataGridView["잔고_레버리지", i].Value.ToString().Replace(",", ""));
                            string 포지션 = this.stockDataGridView["잔고_포지션", i].Value.ToString();

                            // Same leveraged, direction-signed return as in the display pass.
                            // Every buy and sell rule below compares against this single value.
                            decimal 평가손익율 = ((HPCurrent - HPavgPrice) / HPavgPrice) * 레버리지 * 100;

                            if ("short".Equals(포지션))
                            {
                                평가손익율 = 평가손익율 * System.Decimal.MinusOne;
                            }

                            // Stage counters for averaging buys done, pyramiding buys done, profit
                            // split sells done and loss split sells done. The last two columns may
                            // be empty, in which case a null cell counts as 0.
                            int 분할매수횟수 = int.Parse(this.stockDataGridView["잔고_분할매수횟수", i].Value.ToString().Replace(",", ""));
                            int 분할매도횟수 = int.Parse(this.stockDataGridView["잔고_분할매도횟수", i].Value.ToString().Replace(",", ""));
                            int 분할매수횟수이익 = int.Parse((this.stockDataGridView["잔고_분할매수횟수이익", i].Value ?? "0").ToString().Replace(",", ""));
                            int 분할매도횟수손실 = int.Parse((this.stockDataGridView["잔고_분할매도횟수손실", i].Value ?? "0").ToString().Replace(",", ""));

                            // When an OrderModel exists for this code and position, its counters
                            // and tradable quantity replace the grid values, so the saved copy
                            // takes precedence whenever the two differ. The rules below update
                            // both copies and call saveOrder.
                            OrderModel savedOrder = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                            if (savedOrder != null)
                            {
                                분할매수횟수 = int.Parse(savedOrder.분할매수횟수.Replace(",", ""));
                                분할매도횟수 = int.Parse(savedOrder.분할매도횟수.Replace(",", ""));
                                분할매수횟수이익 = int.Parse((savedOrder.분할매수횟수이익 ?? "0").Replace(",", ""));
                                분할매도횟수손실 = int.Parse((savedOrder.분할매도횟수손실 ?? "0").Replace(",", ""));
                                // HPableQ drives the sell block. After a full sell sets the saved
                                // tradable quantity to "0", later ticks skip every sell rule
                                // through the HPableQ > 0 guard.
                                HPableQ = decimal.Parse(savedOrder.매매가능수량.Replace(",", ""));
                            }

                            //--------------------------------------------------
                            //자동매수 (물타기)
                            //--------------------------------------------------
                            if (isTrading && autoBuyAllCheckBox.Checked && waterCheckBox.Checked)
                            {
                                // Averaging down runs only while trading is on and both the
                                // auto-buy-all and averaging options are checked. The threshold
                                // and amount start at 0, so when no tier applies, the amount check
                                // below fails and nothing is bought.
                                decimal 자동매수_물타기_손실별 = 0;
                                decimal 자동매수_물타기_금액 = 0;

                                // The tier follows the number of averaging buys already done:
                                // count 0 uses tier 1, count 1 uses tier 2, and so on up to count
                                // 4 for tier 5. Each tier needs a different count, so an unchecked
                                // tier means none applies, and after five buys no tier applies at
                                // all.
                                if (waterCheckBox1.Checked && 분할매수횟수 == 0)
                                {
                                    자동매수_물타기_손실별 = waterRateNumericUpDown1.Value;
                                    // In fixed mode the amount is the whole-number value of the
                                    // tier's count control. One radio button, waterRadioButton1,
                                    // switches all five tiers to percent mode, where the amount is
                                    // that percent of cost truncated to an integer: cost 250.7 at
                                    // 40 percent gives (int)100.28 = 100.
                                    자동매수_물타기_금액 = (int)waterCountNumericUpDown1.Value;
                                    if (waterRadioButton1.Checked)
                                        자동매수_물타기_금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown1.Value * 0.01M));
                                }
                                else if (waterCheckBox2.Checked && 분할매수횟수 == 1)
                                {
                                    자동매수_물타기_손실별 = waterRateNumericUpDown2.Value;
                                    자동매수_물타기_금액 = (int)waterCountNumericUpDown2.Value;
                                    if (waterRadioButton1.Checked)
                                        자동매수_물타기_금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown2.Value * 0.01M));
                                }
                                else if (waterCheckBox3.Checked && 분할매수횟수 == 2)
                                {
                                    자동매수_물타기_손실별 = waterRateNumericUpDown3.Value;
                                    자동매수_물타기_금액 = (int)waterCountNumericUpDown3.Value;
                                    if (waterRadioButton1.Checked)
                                        자동매수_물타기_금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown3.Value * 0.01M));
                                }
                                else if (waterCheckBox4.Checked && 분할매수횟수 == 3)
                                {
                                    자동매수_물타기_손실별 = waterRateNumericUpDown4.Value;
                                    자동매수_물타기_금액 = (int)waterCountNumericUpDown4.Value;
                                    if (waterRadioButton1.Checked)
                                        자동매수_물타기_금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown4.Value * 0.01M));
                                }
                                else if (waterCheckBox5.Checked && 분할매수횟수 == 4)
                                {
                                    자동매수_물타기_손실별 = waterRateNumericUpDown5.Value;
                                    자동매수_물타기_금액 = (int)waterCountNumericUpDown5.Value;
                                    if (waterRadioButton1.Checked)
                                        자동매수_물타기_금액 = (int)(매입금액 * ((int)waterPercentNumericUpDown5.Value * 0.01M));
                                }

                                // The rule is blocked while this code and position pair is in
                                // buyWaterItemList. The pair is added before buyOrder is called,
                                // so it stays blocked whether or not the order succeeds.
                                bool 선정여부 = true;

                                for (int k = 0; k < buyWaterItemList.Count; k++)
                                {
                                    ItemInfo info = buyWaterItemList[k];
                                    if (sCode.Equals(info.itemCode) && 포지션.Equals(info.position))
                                    {
                                        선정여부 = false;
                                        break;
                                    }
                                }

                                decimal 조건치 = 평가손익율;
                                // A buy needs the return to be at or below the tier's loss
                                // threshold and a positive amount. With a threshold of -30, a
                                // return of -31.5 qualifies and -29 does not.
                                if (선정여부 && 조건치 <= 자동매수_물타기_손실별 && (자동매수_물타기_금액) > 0)
                                {
                                    // The quantity is the amount divided by the current price in
                                    // decimal, for example 100 / 25000 = 0.004. buyOrder receives
                                    // both the quantity and the amount, and no rounding happens
                                    // here.
                                    decimal 주문수량 = (int)자동매수_물타기_금액 / HPCurrent; //주문수량

                                    if (주문수량 > 0)
                                    {
                                        // The counter is raised before the order so that the label
                                        // reads "매수주문(물타기1)" for the first averaging buy. If the
                                        // order fails, the grid and saved order keep the old
                                        // count, but the pair has already been added to the block
                                        // list.
                                        분할매수횟수++;

                                        ItemInfo 종목정보 = new ItemInfo(sCode, sName, 포지션);
                                        buyWaterItemList.Add(종목정보);

                                        int result_BuyOrder = buyOrder("매수주문(물타기" + 분할매수횟수.ToString() + ")", sCode, 주문수량, HPCurrent, 자동매수_물타기_금액, 포지션, 레버리지, false);
                                        // A result of 0 counts as success. Only then is the row
                                        // labelled and colored yellow, the saved order's label and
                                        // count updated, and saveOrder called.
                                        if (result_BuyOrder == 0)
                                        {
                                            stockDataGridView["잔고_구분", i].Value = "물타기";
                                            stockDataGridView["잔고_분할매수횟수", i].Value = "" + 분할매수횟수.ToString();
                                            stockDataGridView["잔고_구분", i].Style.BackColor = System.Drawing.Color.Yellow;

                                            OrderModel orderItem = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (orderItem != null)
                                            {
                                                orderItem.구분 = "물타기";
                                                orderItem.분할매수횟수 = "" + 분할매수횟수.ToString();
                                            }

                                            saveOrder();


                                            //2023-10-19, 반대 매수
                                            //2024-02-05, 반대 매수 개선
                                            if (waterReverseCheckBox.Checked)
                                            {
                                                // After a successful averaging buy, an opposite-side
                                                // buy can follow when the reverse option is on and
                                                // the combo box text names the stage just reached.
                                                // For example, "2차" matches only when this buy
                                                // raised the count to 2.
                                                string reverseStage = waterReverseComboBox.Text;
                                                bool isReverseStage = false;
                                                // "long" maps to "short", and any other position
                                                // string maps to "long".
                                                string 반대포지션 = 포지션.Equals("long") ? "short" : "long";
                                                if (reverseStage.Equals("1차") && 분할매수횟수 == 1)
                                                {
                                                    isReverseStage = true;
                                                }
                                                else if (reverseStage.Equals("2차") && 분할매수횟수 == 2)
                                                {
                                                    isReverseStage = true;
                                                }
                                                else if (reverseStage.Equals("3차") && 분할매수횟수 == 3)
                                                {
                                                    isReverseStage = true;
                                                }
                                                else if (reverseStage.Equals("4차") && 분할매수횟수 == 4)
                                                {
                                                    isReverseStage = true;
                                                }
                                                else if (reverseStage.Equals("5차") && 분할매수횟수 == 5)
                                                {
                                                    isReverseStage = true;
                                                }

                                                if (isReverseStage)
                                                {
                                                    // The reverse amount is either the fixed count value
                                                    // or, in percent mode, that percent of cost
                                                    // truncated to an integer, the same way the tier
                                                    // amounts are computed.
                                                    decimal 반대매수_금액 = (int)waterReverseCountNumericUpDown.Value;
                                                    if (waterReverseRadioButton1.Checked)
                                                        반대매수_금액 = (int)(매입금액 * ((int)waterReversePercentNumericUpDown.Value * 0.01M));
                                                    if(반대매수_금액 > 0 && HPCurrent != 0)
                                                    {
                                                        decimal 주문수량1 = (int)자동매수_물타기_금액 / HPCurrent; //주문수량
                                                        if (주문수량1 > 0)
                                                        {
                                                            // The reverse order's result is not checked, and
                                                            // neither the grid nor any saved order is updated
                                                            // for the opposite position.
                                                            buyOrder("매수주문(반대)", sCode, 주문수량1, HPCurrent, 반대매수_금액, 반대포지션, 레버리지, false);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // On failure, three lines go to messageTextBox with
                                            // the code, name and buyOrder result. Nothing else is
                                            // changed.
                                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                            CommonFunction.WriteMessage(messageTextBox, "분할매수 매수주문이 실패하였습니다.");
                                            CommonFunction.WriteMessage(messageTextBox, "[분할매수 매수요청 실패][" + sCode + "][" + sName + "][" + result_BuyOrder + "]");
                                        }
                                        // This break leaves the whole row loop, not only this
                                        // block. Once an averaging order has been attempted,
                                        // pyramiding, every sell rule and all remaining rows are
                                        // skipped for this message, while the high-volume grid
                                        // update after the loop still runs.
                                        break;
                                    }
                                }
                            }
                            //--------------------------------------------------


                            //--------------------------------------------------
                            //자동매수 (불타기)
                            //--------------------------------------------------
                            if (isTrading && autoBuyAllCheckBox.Checked && waterUpCheckBox.Checked)
                            {
                                // Pyramiding mirrors averaging down but uses 분할매수횟수이익 as its
                                // counter, its own tier controls and radio button, and
                                // buyWaterUpItemList as its block list. It buys when the return is
                                // at or above the tier's profit threshold.
                                decimal 자동매수_불타기_이익율 = 0;
                                decimal 자동매수_불타기_금액 = 0;

                                // As with averaging, count 0 selects tier 1 and count 4 selects
                                // tier 5. An unchecked tier or a count of 5 or more leaves the
                                // amount at 0, and no order is placed.
                                if (waterUpCheckBox1.Checked && 분할매수횟수이익 == 0)
                                {
                                    자동매수_불타기_이익율 = waterUpRateNumericUpDown1.Value;
                                    자동매수_불타기_금액 = (int)waterUpCountNumericUpDown1.Value;
                                    if (waterUpRadioButton1.Checked)
                                        자동매수_불타기_금액 = (int)(매입금액 * ((int)waterUpPercentNumericUpDown1.Value * 0.01M));
                                }
                                else if (waterUpCheckBox2.Checked && 분할매수횟수이익 == 1)
                                {
                                    자동매수_불타기_이익율 = waterUpRateNumericUpDown2.Value;
                                    자동매수_불타기_금액 = (int)waterUpCountNumericUpDown2.Value;
                                    if (waterUpRadioButton1.Checked)
                                        자동매수_불타기_금액 = (int)(매입금액 * ((int)waterUpPercentNumericUpDown2.Value * 0.01M));
                                }
                                else if (waterUpCheckBox3.Checked && 분할매수횟수이익 == 2)
                                {
                                    자동매수_불타기_이익율 = waterUpRateNumericUpDown3.Value;
                                    자동매수_불타기_금액 = (int)waterUpCountNumericUpDown3.Value;
                                    if (waterUpRadioButton1.Checked)
                                        자동매수_불타기_금액 = (int)(매입금액 * ((int)waterUpPercentNumericUpDown3.Value * 0.01M));
                                }
                                else if (waterUpCheckBox4.Checked && 분할매수횟수이익 == 3)
                                {
                                    자동매수_불타기_이익율 = waterUpRateNumericUpDown4.Value;
                                    자동매수_불타기_금액 = (int)waterUpCountNumericUpDown4.Value;
                                    if (waterUpRadioButton1.Checked)
                                        자동매수_불타기_금액 = (int)(매입금액 * ((int)waterUpPercentNumericUpDown4.Value * 0.01M));
                                }
                                else if (waterUpCheckBox5.Checked && 분할매수횟수이익 == 4)
                                {
                                    자동매수_불타기_이익율 = waterUpRateNumericUpDown5.Value;
                                    자동매수_불타기_금액 = (int)waterUpCountNumericUpDown5.Value;
                                    if (waterUpRadioButton1.Checked)
                                        자동매수_불타기_금액 = (int)(매입금액 * ((int)waterUpPercentNumericUpDown5.Value * 0.01M));
                                }

                                // The block list here is buyWaterUpItemList, separate from the
                                // averaging list. A pair that has averaged down can therefore
                                // still pyramid, and the reverse also holds.
                                bool 선정여부 = true;

                                for (int k = 0; k < buyWaterUpItemList.Count; k++)
                                {
                                    ItemInfo info = buyWaterUpItemList[k];
                                    if (sCode.Equals(info.itemCode) && 포지션.Equals(info.position))
                                    {
                                        선정여부 = false;
                                        break;
                                    }
                                }

                                decimal 조건치 = 평가손익율;
                                // With a threshold of 5, a return of 5.00 qualifies because the
                                // comparison is inclusive. A threshold of 0 lets any non-negative
                                // return qualify.
                                if (선정여부 && 조건치 >= 자동매수_불타기_이익율 && (자동매수_불타기_금액) > 0)
                                {
                                    // Same decimal division as averaging: amount 100 at price
                                    // 25000 gives 0.004.
                                    decimal 주문수량 = (int)자동매수_불타기_금액 / HPCurrent; //주문수량

                                    if (주문수량 > 0)
                                    {
                                        // The pyramiding counter is raised before ordering, giving
                                        // labels such as "매수주문(불타기1)".
                                        분할매수횟수이익++;

                                        ItemInfo 종목정보 = new ItemInfo(sCode, sName, 포지션);
                                        buyWaterUpItemList.Add(종목정보);

                                        int result_BuyOrder = buyOrder("매수주문(불타기" + 분할매수횟수이익.ToString() + ")", sCode, 주문수량, HPCurrent, 자동매수_불타기_금액, 포지션, 레버리지, false);
                                        if (result_BuyOrder == 0)
                                        {
                                            // Only a result of 0 marks the row orange and writes
                                            // the new pyramiding count to the grid and the saved
                                            // order before saveOrder.
                                            stockDataGridView["잔고_구분", i].Value = "불타기";
                                            stockDataGridView["잔고_분할매수횟수이익", i].Value = "" + 분할매수횟수이익.ToString();
                                            stockDataGridView["잔고_구분", i].Style.BackColor = System.Drawing.Color.Orange;

                                            OrderModel orderItem = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (orderItem != null)
                                            {
                                                orderItem.구분 = "불타기";
                                                orderItem.분할매수횟수이익 = "" + 분할매수횟수이익.ToString();
                                            }

                                            saveOrder();
                                        }
                                        else
                                        {
                                            // A failed pyramiding order is logged, and the grid
                                            // and saved order keep the old count.
                                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                            CommonFunction.WriteMessage(messageTextBox, "불타기 매수주문이 실패하였습니다.");
                                            CommonFunction.WriteMessage(messageTextBox, "[불타기 매수요청 실패][" + sCode + "][" + sName + "][" + result_BuyOrder + "]");
                                        }
                                        // As with averaging, this break ends the row loop, so no
                                        // sell rule or later row runs for this message.
                                        break;
                                    }
                                }
                            }
                            //--------------------------------------------------


                            //HP 자동매도주문 (트레일링스탑 포함)
                            if (isTrading && autoSellAllCheckBox.Checked && HPableQ > 0)
                            {
                                // Sell rules need trading on, auto-sell-all checked and a positive
                                // tradable quantity, and they use the current price as the order
                                // price. They are checked in a fixed order: trailing loss,
                                // trailing profit, take profit, reset after averaging, profit
                                // splits, loss splits, then stop loss. Each sell is followed by a
                                // break out of the row loop, so a message sends at most one sell
                                // order.
                                decimal 매매기준가 = HPCurrent;

                                if (sellTypeCheckBox3.Checked) //이익율
                                {
                                    // Trailing loss uses two cells: 목표수익율손실, the lowest return
                                    // recorded since it started, and 스탑기준율손실, the exit level. A
                                    // target of 0 means it has not started. Both cells hold F2
                                    // strings that are parsed back on every tick and must hold
                                    // numbers.
                                    decimal sellConditionItemTrailingLoss_start = startProfitNumericUpDown3.Value;

                                    string trailing_type = stockDataGridView["잔고_구분", i].Value.ToString();
                                    decimal trailingLossRate = decimal.Parse(this.stockDataGridView["잔고_목표수익율손실", i].Value.ToString());
                                    decimal trailingLossBaseRate = decimal.Parse(this.stockDataGridView["잔고_스탑기준율손실", i].Value.ToString());

                                    //트레일링스탑 손실
                                    if (trailingLossRate != 0)
                                    {
                                        //트레일링 손실
                                        if (평가손익율 > trailingLossBaseRate)
                                        {
                                            // The position is closed when the return climbs above
                                            // the exit level. With a start of -5 and a stop offset
                                            // of 2: at -6 the target becomes -6.00 and the exit
                                            // -4.00; at -8 they move to -8.00 and -6.00; a later
                                            // return of -5.5 is above -6 and closes the whole
                                            // tradable quantity.
                                            OrderModel order1 = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (order1 != null)
                                            {
                                                order1.매매가능수량 = "0";
                                            }

                                            // The tradable quantity is set to 0 in the grid and
                                            // the saved order, and saved, before sellOrder is
                                            // called. Following ticks therefore see 0 and skip the
                                            // sell block whatever the order's result turns out to
                                            // be.
                                            stockDataGridView["잔고_가능수량", i].Value = "0";
                                            stockDataGridView["잔고_구분", i].Value = "트레일링손실청산";

                                            saveOrder();
                                            int result_sellOrder = sellOrder("매도주문(트레일링스탑손실)", sCode, HPableQ, 매매기준가, 포지션, false);

                                            // Any result other than 0 or 2 is logged as a failure.
                                            // The zeroed tradable quantity stays in place either
                                            // way.
                                            if (result_sellOrder != 0 && result_sellOrder != 2)
                                            {
                                                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                                CommonFunction.WriteMessage(messageTextBox, "자동주문 매도주문이 실패하였습니다.");
                                                CommonFunction.WriteMessage(messageTextBox, "[자동주문 매도요청 실패][" + sCode + "][" + sName + "][" + result_sellOrder + "]");
                                            }
                                            break;
                                        }

                                        //트레일링 스탑 손실몰 진행
                                        if (평가손익율 < trailingLossRate)
                                        {
                                            // Each new low moves the target and exit down, keeping
                                            // the exit at the low plus the offset. Nothing is sold
                                            // and there is no break, so the later rules still run
                                            // on this tick.
                                            decimal 스탑기준율 = 평가손익율 + stopProfitNumericUpDown3.Value;

                                            stockDataGridView["잔고_목표수익율손실", i].Value = String.Format("{0:F2}", 평가손익율);
                                            stockDataGridView["잔고_스탑기준율손실", i].Value = String.Format("{0:F2}", 스탑기준율);

                                            OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (order != null)
                                            {
                                                order.목표수익율손실 = String.Format("{0:F2}", 평가손익율);
                                                order.스탑기준율손실 = String.Format("{0:F2}", 스탑기준율);
                                            }

                                            saveOrder();
                                        }
                                    }
                                    //트레일링 스탑 손실몰 시작
                                    else
                                    {
                                        // Trailing loss starts once the return is at or below the
                                        // start value. The first low and its exit level are
                                        // recorded, and the row is labelled "트레일링손실" and shaded
                                        // light gray in both the grid and the saved order.
                                        if (평가손익율 <= sellConditionItemTrailingLoss_start)
                                        {
                                            decimal 스탑기준율 = 평가손익율 + stopProfitNumericUpDown3.Value;

                                            stockDataGridView["잔고_구분", i].Value = "트레일링손실";
                                            stockDataGridView["잔고_목표수익율손실", i].Value = String.Format("{0:F2}", 평가손익율);
                                            stockDataGridView["잔고_구분", i].Style.BackColor = System.Drawing.Color.LightGray;
                                            stockDataGridView["잔고_스탑기준율손실", i].Value = String.Format("{0:F2}", 스탑기준율);

                                            OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (order != null)
                                            {
                                                order.구분 = "트레일링손실";
                                                order.목표수익율손실 = String.Format("{0:F2}", 평가손익율);
                                                order.스탑기준율손실 = String.Format("{0:F2}", 스탑기준율);
                                            }

                                            saveOrder();
                                        }
                                    }
                                }

                                // Trailing profit has the same structure, using the 목표수익율 and
                                // 스탑기준율 cells and its own start and stop controls. It counts as
                                // started only while the stored target is above 0.
                                if (sellTypeCheckBox2.Checked) //이익율
                                {
                                    decimal sellConditionItemTrailingProfit_start = startProfitNumericUpDown.Value;

                                    string trailing_type = stockDataGridView["잔고_구분", i].Value.ToString();
                                    decimal trailingProfitRate = decimal.Parse(this.stockDataGridView["잔고_목표수익율", i].Value.ToString());
                                    decimal trailingProfitBaseRate = decimal.Parse(this.stockDataGridView["잔고_스탑기준율", i].Value.ToString());

                                    //트레일링스탑 이익
                                    if (trailingProfitRate > 0)
                                    {
                                        //트레일링 이익 청산
                                        if (평가손익율 < trailingProfitBaseRate)
                                        {
                                            // The position is closed when the return falls below
                                            // the exit level. With a start of 5 and a stop offset
                                            // of -2: at 6 the target becomes 6.00 and the exit
                                            // 4.00; at 8 they move to 8.00 and 6.00; a later 5.9
                                            // is below 6 and sells the whole tradable quantity.
                                            // The sellOrder result is not checked here.
                                            OrderModel order1 = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (order1 != null)
                                            {
                                                order1.매매가능수량 = "0";
                                            }

                                            stockDataGridView["잔고_가능수량", i].Value = "0";
                                            stockDataGridView["잔고_구분", i].Value = "트레일링청산";

                                            saveOrder();

                                            sellOrder("매도주문(트레일링스탑)", sCode, HPableQ, 매매기준가, 포지션, false);
                                            break;
                                        }

                                        //트레일링 스탑 이익 진행
                                        if (평가손익율 > trailingProfitRate)
                                        {
                                            // Each new high moves the target and exit up. Nothing
                                            // is sold and there is no break, so take profit and
                                            // the rules after it are still evaluated.
                                            decimal 스탑기준율 = 평가손익율 + stopProfitNumericUpDown.Value;

                                            stockDataGridView["잔고_목표수익율", i].Value = String.Format("{0:F2}", 평가손익율);
                                            stockDataGridView["잔고_스탑기준율", i].Value = String.Format("{0:F2}", 스탑기준율);

                                            OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (order != null)
                                            {
                                                order.목표수익율 = String.Format("{0:F2}", 평가손익율);
                                                order.스탑기준율 = String.Format("{0:F2}", 스탑기준율);
                                            }

                                            saveOrder();
                                        }
                                    }
                                    //트레일링 스탑 이익 시작
                                    else
                                    {
                                        if (평가손익율 >= sellConditionItemTrailingProfit_start)
                                        {
                                            // Trailing profit starts once the return reaches the
                                            // start value. The row is labelled "트레일링", shaded
                                            // light gray, and the same values are written to the
                                            // saved order.
                                            decimal 스탑기준율 = 평가손익율 + stopProfitNumericUpDown.Value;

                                            stockDataGridView["잔고_구분", i].Value = "트레일링";
                                            stockDataGridView["잔고_목표수익율", i].Value = String.Format("{0:F2}", 평가손익율);
                                            stockDataGridView["잔고_구분", i].Style.BackColor = System.Drawing.Color.LightGray;
                                            stockDataGridView["잔고_스탑기준율", i].Value = String.Format("{0:F2}", 스탑기준율);

                                            OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                            if (order != null)
                                            {
                                                order.구분 = "트레일링";
                                                order.목표수익율 = String.Format("{0:F2}", 평가손익율);
                                                order.스탑기준율 = String.Format("{0:F2}", 스탑기준율);
                                            }

                                            saveOrder();
                                        }
                                    }
                                }

                                //이익실현 (기준보다 크면 주문발생)
                                if (takeProfitCheckBox.Checked)
                                {
                                    // Take profit sells the whole tradable quantity once the
                                    // return is at or above the threshold, after the same zero,
                                    // save, then sell sequence.
                                    decimal 이익실현_수익율 = takeProfitNumericUpDown.Value;

                                    if (평가손익율 >= 이익실현_수익율)
                                    {
                                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                        if (order != null)
                                        {
                                            order.매매가능수량 = "0";
                                        }

                                        stockDataGridView["잔고_가능수량", i].Value = "0";
                                        saveOrder();

                                        sellOrder("매도주문(이익실현)", sCode, HPableQ, 매매기준가, 포지션, false);
                                        break;
                                    }
                                }

                                //손실분할매수이익실현

                                if (waterResetBuyCheckBox.Checked && 분할매수횟수 > 0)
                                {
                                    // This reset applies only after at least one averaging buy.
                                    // Once the return reaches its own threshold, everything
                                    // tradable is sold through the same zero, save, then sell
                                    // sequence.
                                    decimal 이익실현_수익율 = waterProfitNumericUpDown.Value;

                                    if (평가손익율 >= 이익실현_수익율)
                                    {
                                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                        if (order != null)
                                        {
                                            order.매매가능수량 = "0";
                                        }

                                        stockDataGridView["잔고_가능수량", i].Value = "0";
                                        saveOrder();

                                        sellOrder("매도주문(손실분할매수이익실현)", sCode, HPableQ, 매매기준가, 포지션, false);
                                        break;
                                    }
                                }

                                //이익분할매도을 수익율별로 몇프로의 금액을 분할매도할 것인가를 계산하고 실행을 결정
                                if (divideCheckBox.Checked)
                                {
                                    // Five profit levels for staged selling are read from the
                                    // controls. The tier actually used depends on the split
                                    // counter below.
                                    decimal 분할매도_이익율_1 = divideRateNumericUpDown1.Value;
                                    decimal 분할매도_이익율_2 = divideRateNumericUpDown2.Value;
                                    decimal 분할매도_이익율_3 = divideRateNumericUpDown3.Value;
                                    decimal 분할매도_이익율_4 = divideRateNumericUpDown4.Value;
                                    decimal 분할매도_이익율_5 = divideRateNumericUpDown5.Value;

                                    // The reset check reads the split count straight from the grid
                                    // cell, while the tier selection further down uses 분할매도횟수,
                                    // which may have come from the saved order.
                                    int count = int.Parse(this.stockDataGridView["잔고_분할매도횟수", i].Value.ToString().Replace(",", ""));

                                    decimal 분할매도재기준율 = divideResetSellNumericUpDown.Value;

                                    // After at least one profit split, a return that falls below
                                    // the reset level sells the rest of the tradable quantity,
                                    // with failures other than result 2 logged.
                                    if (divideResetSellCheckBox.Checked && HPableQ > 0 && count > 0 && 평가손익율 < 분할매도재기준율)
                                    {
                                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                        if (order != null)
                                        {
                                            order.매매가능수량 = "0";
                                        }

                                        stockDataGridView["잔고_가능수량", i].Value = "0";
                                        saveOrder();

                                        int result_sellOrder = sellOrder("매도주문(이익분할매도이익보전)", sCode, HPableQ, 매매기준가, 포지션, false);

                                        if (result_sellOrder != 0 && result_sellOrder != 2)
                                        {
                                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                            CommonFunction.WriteMessage(messageTextBox, "자동주문 매도주문이 실패하였습니다.");
                                            CommonFunction.WriteMessage(messageTextBox, "[자동주문 매도요청 실패][" + sCode + "][" + sName + "][" + result_sellOrder + "]");
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        if (HPableQ > 0)
                                        {
                                            decimal 비교수익율 = 평가손익율;
                                            // This pre-check only asks whether any level has been
                                            // reached. A sale still needs the one tier whose
                                            // number follows the current split count, and with
                                            // every level missed sellQuantity stays 0.
                                            if (비교수익율 >= 분할매도_이익율_1 || 비교수익율 >= 분할매도_이익율_2 || 비교수익율 >= 분할매도_이익율_3 || 비교수익율 >= 분할매도_이익율_4 || 비교수익율 >= 분할매도_이익율_5)
                                            {
                                                decimal sellQuantity = 0;

                                                // Count 0 selects tier 1, up to count 4 for tier 5.
                                                // In amount mode the tier's amount and the current
                                                // price are passed to getOrderSize for the quantity.
                                                // In percent mode a held quantity of 3 at 50 percent
                                                // gives 1.5.
                                                if (divideCheckBox1.Checked && 비교수익율 >= 분할매도_이익율_1 && 분할매도횟수 == 0)
                                                {
                                                    if (divideRadioButton1.Checked)
                                                    {
                                                        // Percent mode sells a share of the held quantity,
                                                        // not of the available quantity. It is computed in
                                                        // double and parsed back to decimal; sellOrder rounds
                                                        // it down to the lot.
                                                        sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideCountNumericUpDown1.Value * 0.01)).ToString());
                                                    }
                                                    else
                                                    {
                                                        sellQuantity = getOrderSize(sCode, 매매기준가, divideAmountNumericUpDown1.Value);
                                                    }
                                                    // The counter is set to the tier number rather than
                                                    // incremented. It is written to the grid and the
                                                    // saved order only if the sale goes ahead below.
                                                    분할매도횟수 = 1;
                                                }
                                                else if (divideCheckBox2.Checked && 비교수익율 >= 분할매도_이익율_2 && 분할매도횟수 == 1)
                                                {
                                                    if (divideRadioButton1.Checked)
                                                    {
                                                        sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideCountNumericUpDown2.Value * 0.01)).ToString());
                                                    }
                                                    else
                                                    {
                                                        sellQuantity = getOrderSize(sCode, 매매기준가, divideAmountNumericUpDown2.Value);
                                                    }
                                                    분할매도횟수 = 2;
                                                }
                                                else if (divideCheckBox3.Checked && 비교수익율 >= 분할매도_이익율_3 && 분할매도횟수 == 2)
                                                {
                                                    if (divideRadioButton1.Checked)
                                                    {
                                                        sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideCountNumericUpDown3.Value * 0.01)).ToString());
                                                    }
                                                    else
                                                    {
                                                        sellQuantity = getOrderSize(sCode, 매매기준가, divideAmountNumericUpDown3.Value);
                                                    }
                                                    분할매도횟수 = 3;
                                                }
                                                else if (divideCheckBox4.Checked && 비교수익율 >= 분할매도_이익율_4 && 분할매도횟수 == 3)
                                                {
                                                    if (divideRadioButton1.Checked)
                                                    {
                                                        sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideCountNumericUpDown4.Value * 0.01)).ToString());
                                                    }
                                                    else
                                                    {
                                                        sellQuantity = getOrderSize(sCode, 매매기준가, divideAmountNumericUpDown4.Value);
                                                    }
                                                    분할매도횟수 = 4;
                                                }
                                                else if (divideCheckBox5.Checked && 비교수익율 >= 분할매도_이익율_5 && 분할매도횟수 == 4)
                                                {
                                                    if (divideRadioButton1.Checked)
                                                    {
                                                        sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideCountNumericUpDown5.Value * 0.01)).ToString());
                                                    }
                                                    else
                                                    {
                                                        sellQuantity = getOrderSize(sCode, 매매기준가, divideAmountNumericUpDown5.Value);
                                                    }
                                                    분할매도횟수 = 5;
                                                }

                                                // The check uses buyWaterItemList, the
                                                // averaging-down block list, and the sale adds to it
                                                // as well. While a pair is listed there, neither
                                                // averaging-down buys nor profit splits run for it.
                                                bool check = true;

                                                for (int k = 0; k < buyWaterItemList.Count; k++)
                                                {
                                                    ItemInfo info = buyWaterItemList[k];
                                                    if (sCode.Equals(info.itemCode) && 포지션.Equals(info.position))
                                                    {
                                                        check = false;
                                                        break;
                                                    }
                                                }

                                                if (sellQuantity > 0 & check)
                                                {
                                                    // The sale is capped at the tradable quantity. A
                                                    // held 10 at 50 percent gives 5, but with only 3
                                                    // tradable, 3 is sold and the tradable cell becomes
                                                    // 0.
                                                    if (HPableQ < sellQuantity)
                                                    {
                                                        sellQuantity = HPableQ;
                                                    }

                                                    ItemInfo 종목정보 = new ItemInfo(sCode, sName, 포지션);
                                                    buyWaterItemList.Add(종목정보);

                                                    // The remaining tradable quantity is written back,
                                                    // so later splits and full sells work from the
                                                    // reduced amount. The grid label is "매도이익", while
                                                    // the saved order gets "분할매도이익".
                                                    stockDataGridView["잔고_가능수량", i].Value = (HPableQ - sellQuantity).ToString();
                                                    stockDataGridView["잔고_구분", i].Value = "매도이익";
                                                    stockDataGridView["잔고_구분", i].Style.BackColor = System.Drawing.Color.Yellow;
                                                    stockDataGridView["잔고_분할매도횟수", i].Value = "" + 분할매도횟수;

                                                    OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                                    if (order != null)
                                                    {
                                                        order.구분 = "분할매도이익";
                                                        order.분할매도횟수 = "" + 분할매도횟수;
                                                        order.매매가능수량 = (HPableQ - sellQuantity).ToString();
                                                    }

                                                    saveOrder();

                                                    // The order label carries the tier number, for
                                                    // example "매도주문(분할매도이익2)". The result is not
                                                    // checked, and the break ends the row loop.
                                                    sellOrder("매도주문(분할매도이익" + 분할매도횟수 + ")", sCode, sellQuantity, 매매기준가, 포지션, false);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                                //손실율별 매도

                                if (divideLossCheckBox.Checked)
                                {
                                    // Loss splits mirror profit splits but compare with "at or
                                    // below", count with 분할매도횟수손실 and block with
                                    // divideLossItemList.
                                    decimal 분할매도_손실율_1 = divideLossRateNumericUpDown1.Value;
                                    decimal 분할매도_손실율_2 = divideLossRateNumericUpDown2.Value;
                                    decimal 분할매도_손실율_3 = divideLossRateNumericUpDown3.Value;
                                    decimal 분할매도_손실율_4 = divideLossRateNumericUpDown4.Value;
                                    decimal 분할매도_손실율_5 = divideLossRateNumericUpDown5.Value;
                                    int count = 분할매도횟수손실;
                                    if (HPableQ > 0)
                                    {
                                        decimal 비교수익율 = 평가손익율;
                                        if (비교수익율 <= 분할매도_손실율_1 || 비교수익율 <= 분할매도_손실율_2 || 비교수익율 <= 분할매도_손실율_3 || 비교수익율 <= 분할매도_손실율_4 || 비교수익율 <= 분할매도_손실율_5)
                                        {
                                            decimal sellQuantity = 0;

                                            // With levels of -10 and -20, a return of -12 and
                                            // count 0 sells tier 1. A return of -25 with count 0
                                            // also sells only tier 1, because tier 2 needs count
                                            // 1.
                                            if (divideLossCheckBox1.Checked && 비교수익율 <= 분할매도_손실율_1 && count == 0)
                                            {
                                                if (divideLossRadioButton1.Checked)
                                                {
                                                    sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideLossCountNumericUpDown1.Value * 0.01)).ToString());
                                                }
                                                else
                                                {
                                                    sellQuantity = getOrderSize(sCode, 매매기준가, divideLossAmountNumericUpDown1.Value);
                                                }
                                                count = 1;
                                            }
                                            else if (divideLossCheckBox2.Checked && 비교수익율 <= 분할매도_손실율_2 && count == 1)
                                            {
                                                if (divideLossRadioButton1.Checked)
                                                {
                                                    sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideLossCountNumericUpDown2.Value * 0.01)).ToString());
                                                }
                                                else
                                                {
                                                    sellQuantity = getOrderSize(sCode, 매매기준가, divideLossAmountNumericUpDown2.Value);
                                                }
                                                count = 2;
                                            }
                                            else if (divideLossCheckBox3.Checked && 비교수익율 <= 분할매도_손실율_3 && count == 2)
                                            {
                                                if (divideLossRadioButton1.Checked)
                                                {
                                                    sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideLossCountNumericUpDown3.Value * 0.01)).ToString());
                                                }
                                                else
                                                {
                                                    sellQuantity = getOrderSize(sCode, 매매기준가, divideLossAmountNumericUpDown3.Value);
                                                }
                                                count = 3;
                                            }
                                            else if (divideLossCheckBox4.Checked && 비교수익율 <= 분할매도_손실율_4 && count == 3)
                                            {
                                                if (divideLossRadioButton1.Checked)
                                                {
                                                    sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideLossCountNumericUpDown4.Value * 0.01)).ToString());
                                                }
                                                else
                                                {
                                                    sellQuantity = getOrderSize(sCode, 매매기준가, divideLossAmountNumericUpDown4.Value);
                                                }
                                                count = 4;
                                            }
                                            else if (divideLossCheckBox5.Checked && 비교수익율 <= 분할매도_손실율_5 && count == 4)
                                            {
                                                if (divideLossRadioButton1.Checked)
                                                {
                                                    sellQuantity = decimal.Parse(((double)decimal.Parse(this.stockDataGridView["잔고_보유수량", i].Value.ToString().Replace(",", "")) * ((int)divideLossCountNumericUpDown5.Value * 0.01)).ToString());
                                                }
                                                else
                                                {
                                                    sellQuantity = getOrderSize(sCode, 매매기준가, divideLossAmountNumericUpDown5.Value);
                                                }
                                                count = 5;
                                            }

                                            // divideLossItemList is separate from the buy lists,
                                            // so loss splits are not blocked by averaging or
                                            // pyramiding, and they do not block those rules in
                                            // turn.
                                            bool check = true;

                                            for (int k = 0; k < divideLossItemList.Count; k++)
                                            {
                                                ItemInfo info = divideLossItemList[k];
                                                if (sCode.Equals(info.itemCode) && 포지션.Equals(info.position))
                                                {
                                                    check = false;
                                                    break;
                                                }
                                            }

                                            // As with profit splits, the quantity is capped at the
                                            // tradable amount, and the pair is listed before the
                                            // order is sent.
                                            if (sellQuantity > 0 & check)
                                            {
                                                if (HPableQ < sellQuantity)
                                                {
                                                    sellQuantity = HPableQ;
                                                }

                                                ItemInfo 종목정보 = new ItemInfo(sCode, sName, 포지션);
                                                divideLossItemList.Add(종목정보);

                                                stockDataGridView["잔고_가능수량", i].Value = (HPableQ - sellQuantity).ToString();
                                                stockDataGridView["잔고_구분", i].Value = "분할매도손실";
                                                // The row is labelled "분할매도손실" and colored light
                                                // coral. The same label, the new counter and the
                                                // remaining tradable quantity go to the saved order.
                                                stockDataGridView["잔고_구분", i].Style.BackColor = System.Drawing.Color.LightCoral;
                                                stockDataGridView["잔고_분할매도횟수손실", i].Value = "" + count;

                                                OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                                if (order != null)
                                                {
                                                    order.구분 = "분할매도손실";
                                                    order.분할매도횟수손실 = "" + count;
                                                    order.매매가능수량 = (HPableQ - sellQuantity).ToString();
                                                }

                                                saveOrder();

                                                sellOrder("매도주문(분할매도손실" + count + ")", sCode, sellQuantity, 매매기준가, 포지션, false);
                                                break;
                                            }
                                        }
                                    }
                                }

                                //손실율 도달하면 매도
                                if (stopLossCheckBox.Checked)
                                {
                                    // The stop loss sells the whole tradable quantity once the
                                    // return is at or below the limit. With a limit of -50, a
                                    // return of -50.00 triggers it. It uses the same zero, save,
                                    // then sell sequence, and any result other than 0 or 2 is
                                    // logged.
                                    decimal 손실제한_손실율 = stopLossNumericUpDown.Value;
                                    if (평가손익율 <= 손실제한_손실율)
                                    {
                                        OrderModel order = Common.orderList.Find(o => o.종목코드.Equals(sCode) && o.포지션.Equals(포지션));
                                        if (order != null)
                                        {
                                            order.매매가능수량 = "0";
                                        }

                                        stockDataGridView["잔고_가능수량", i].Value = "0";
                                        saveOrder();

                                        int result_sellOrder = sellOrder("매도주문(손실제한)", sCode, HPableQ, 매매기준가, 포지션, false);
                                        if (result_sellOrder != 0 && result_sellOrder != 2)
                                        {
                                            CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                                            CommonFunction.WriteMessage(messageTextBox, "매도주문(손실제한)이 실패하였습니다.");
                                            CommonFunction.WriteMessage(messageTextBox, "[매도주문(손실제한) 실패][" + sCode + "][" + sName + "][" + result_sellOrder + "]");
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    //고빈도거래 종목리스트 실시간 업데이트
                    for (int i = 0; i < highMarketDataGridView.RowCount; i++)
                    {
                        // Every row of the high-volume grid whose code matches gets the price,
                        // daily change and turnover. This runs after the holdings loop has
                        // finished or broken out.
                        if (sCode.Equals(this.highMarketDataGridView["거래대금_종목코드", i].Value.ToString()))
                        {
                            decimal 현재가 = price;
                            decimal 전일대비율 = ((price - open24hPrice) / open24hPrice) * 100;
                            // Turnover is the 24-hour volume in currency times the current price.
                            // A volume of 1500 at 60000 gives 90000000, displayed with "N0" as
                            // "90,000,000".
                            decimal 거래대금 = ticker.volCcy24h * price; //거래대금

                            this.highMarketDataGridView["거래대금_현재가", i].Value = 현재가;
                            this.highMarketDataGridView["거래대금_전일대비", i].Value = String.Format("{0:F2}", 전일대비율);
                            this.highMarketDataGridView["거래대금_거래대금", i].Value = String.Format("{0:N0}", 거래대금);

                            //디자인 - 색상
                            if (전일대비율 > 0)
                            {
                                this.highMarketDataGridView["거래대금_전일대비", i].Style.ForeColor = Color.Red;
                            }
                            else if (전일대비율 < 0)
                            {
                                this.highMarketDataGridView["거래대금_전일대비", i].Style.ForeColor = Color.Blue;
                            }
                            else
                            {
                                this.highMarketDataGridView["거래대금_전일대비", i].Style.ForeColor = Color.Black;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The log line includes the exception message and the raw JSON, so the payload
                // that failed can be seen in messageTextBox.
                CommonFunction.WriteMessage(messageTextBox, "-------------------------------------------");
                CommonFunction.WriteMessage(messageTextBox, String.Format("[Ws_OnMessage]오류가 발생하였습니다.\r\n에러: {0}\r\n[{1}]", ex.Message, requestMsg));
            }
        }
    }
}

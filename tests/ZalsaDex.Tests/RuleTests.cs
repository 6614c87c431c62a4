using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZalsaDex.Tests
{
    /// <summary>
    /// A main window logged in to the stand-in the way loginExchange leaves it (client, isLogin,
    /// grid from requestPositions), without its websockets, so ticks reach setRealTicker only from
    /// the test. The stand-in is put in hedge mode and flattened first.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        public const string Sol = "SOL-USDT-SWAP";
        public readonly MainForm Form;
        private int seen;

        /// <param name="login">give the form the stand-in's client, isLogin, isTrading and its grid</param>
        /// <param name="fresh">flatten the stand-in and remove the profile's files first</param>
        public Rig(bool login = true, bool fresh = true)
        {
            Common.isLogin = false;
            Common.autoConfigList.Clear();
            if (fresh)
            {
                TestHost.Flat();
                TestHost.Mode("long_short_mode");
                foreach (string f in new[] { Constants.CONFIG_FILE_PATH, Constants.ORDER_FILE_PATH, Constants.AUTO_FILE_PATH }) File.Delete(f);
            }
            Form = TestHost.NewForm();
            TestHost.Get<ConcurrentDictionary<string, OrderInfo>>(Form, "BEFORE_ORDER_STORE").Clear();
            TestHost.Get<HashSet<string>>(Form, "processedSignalIds").Clear();
            seen = Orders().Count;
            if (login)
            {
                TestHost.Set(Form, "okxApi", TestHost.Api);
                Common.isLogin = true;
                TestHost.Set(Form, "isTrading", true);
                Sync();
            }
        }

        public void Dispose()
        {
            Common.isLogin = false;
            Common.autoConfigList.Clear();
            Form.Close();
            Form.Dispose();
        }

        /// <summary>Opens sz SOL contracts (1 by default) at 100 with leverage 10 and refreshes the grid.</summary>
        public Rig Open(string side, string sz = "1")
        {
            TestHost.SetPrice(Sol, "100");
            TestHost.Api.setLeverage(JsonConvert.SerializeObject(new { instId = Sol, lever = "10", mgnMode = "isolated", posSide = side }));
            TestHost.Api.setPlaceOrder(JsonConvert.SerializeObject(new { instId = Sol, tdMode = "isolated", side = side == "long" ? "buy" : "sell", posSide = side, ordType = "market", sz }));
            Sync();
            seen = Orders().Count;
            return this;
        }

        public void Sync() => TestHost.Call(Form, "requestPositions");

        /// <summary>Sets controls by name: check boxes and radio buttons to a bool, numeric boxes to a number, combo boxes to an item.</summary>
        public Rig With(params object[] nameValue)
        {
            for (int i = 0; i < nameValue.Length; i += 2)
            {
                object c = TestHost.Get<object>(Form, (string)nameValue[i]), v = nameValue[i + 1];
                if (c is CheckBox cb) cb.Checked = (bool)v;
                else if (c is RadioButton rb) rb.Checked = (bool)v;
                else if (c is NumericUpDown n) n.Value = Convert.ToDecimal(v);
                else if (c is ComboBox co) co.SelectedItem = v;
                else if (c is DateTimePicker d) d.Value = (DateTime)v;
            }
            return this;
        }

        /// <summary>Moves the stand-in's price and hands the program the ticker push.</summary>
        public void Tick(decimal last)
        {
            TestHost.SetPrice(Sol, Str(last));
            Form.setRealTicker("{\"arg\":{\"channel\":\"tickers\",\"instId\":\"" + Sol + "\"},\"data\":[{\"instId\":\"" + Sol
                + "\",\"last\":\"" + Str(last) + "\",\"open24h\":\"100\",\"volCcy24h\":\"1\"}]}");
        }

        public static JArray Orders() => (JArray)TestHost.State()["orders"];

        /// <summary>Orders the stand-in accepted since the last call, as "side posSide sz".</summary>
        public string[] NewOrders()
        {
            var all = Orders();
            var news = all.Skip(seen).Select(o => o["side"] + " " + o["posSide"] + " " + o["sz"]).ToArray();
            seen = all.Count;
            return news;
        }

        public DataGridView Grid(string name = "stockDataGridView") => TestHost.Get<DataGridView>(Form, name);

        public string Cell(string column, string side = "long")
        {
            var g = Grid();
            for (int i = 0; i < g.RowCount; i++)
                if (Sol.Equals(g["잔고_종목코드", i].Value) && side.Equals(g["잔고_포지션", i].Value)) return g[column, i].Value?.ToString();
            return null;
        }

        public static OrderModel Record(string side = "long") => Common.orderList.Find(o => o.종목코드 == Sol && o.포지션 == side);

        public static OrderModel Saved(string side = "long") =>
            JsonConvert.DeserializeObject<List<OrderModel>>(File.ReadAllText(Constants.ORDER_FILE_PATH)).Find(o => o.종목코드 == Sol && o.포지션 == side);

        public List<ItemInfo> List(string name) => TestHost.Get<List<ItemInfo>>(Form, name);

        public string Log => TestHost.Get<RichTextBox>(Form, "messageTextBox").Text;

        public static string Str(decimal d) => d.ToString("0.##########", CultureInfo.InvariantCulture);

        /// <summary>The contracts amount USDT buys at px on SOL (ctVal 1, lotSz 0.01), rounded down to the lot.</summary>
        public static string Sz(decimal amount, decimal px) => Str(decimal.Floor(amount / px * 100) / 100);
    }

    /// <summary>Puts the stand-in back to its position mode, flat, once a class's tests are done.</summary>
    public sealed class StandIn : IDisposable
    {
        private readonly string mode = TestHost.Mode("long_short_mode");

        public void Dispose()
        {
            TestHost.Flat();
            TestHost.Mode(mode);
        }
    }

    /// <summary>The rules setRealTicker applies to holdings on each ticker (SOL long or short, 1 contract at 100, leverage 10: 0.1% of price is 1% of rate).</summary>
    public class RuleTests : IClassFixture<StandIn>
    {
        public static IEnumerable<object[]> Stages() =>
            from rule in new[] { "water", "waterUp", "divide", "divideLoss" } from stage in Enumerable.Range(1, 5) select new object[] { rule, stage };

        /// <summary>
        /// Averaging, pyramiding and divided profit and loss sells take the stage after the saved
        /// count, at that stage's rate and not before, for that stage's amount (a share of the
        /// held quantity for sells), and the count advances in the record and the file.
        /// </summary>
        [Theory]
        [MemberData(nameof(Stages))]
        public void StageFollowsSavedCount(string rule, int stage)
        {
            using (var rig = new Rig().Open("long"))
            {
                bool buy = rule.StartsWith("water"), loss = rule == "water" || rule == "divideLoss";
                var counter = typeof(OrderModel).GetProperty(rule == "water" ? "분할매수횟수" : rule == "waterUp" ? "분할매수횟수이익" : rule == "divide" ? "분할매도횟수" : "분할매도횟수손실");
                rig.With(buy ? "autoBuyAllCheckBox" : "autoSellAllCheckBox", true, rule + "CheckBox", true);
                for (int k = 1; k <= 5; k++)
                    rig.With(rule + "CheckBox" + k, true, rule + "RateNumericUpDown" + k, (loss ? -10 : 10) * k, rule + "CountNumericUpDown" + k, 10 * k);
                counter.SetValue(Rig.Record(), (stage - 1).ToString());
                decimal hit = 100 + (loss ? -stage : stage);

                rig.Tick(hit + (loss ? 0.05m : -0.05m));
                Assert.Empty(rig.NewOrders());
                rig.Tick(hit);
                Assert.Equal(new[] { buy ? "buy long " + Rig.Sz(10 * stage, hit) : "sell long " + Rig.Str(0.1m * stage) }, rig.NewOrders());
                Assert.Equal(stage.ToString(), counter.GetValue(Rig.Saved()));
            }
        }

        /// <summary>
        /// A short's rate is the price fall: averaging buys (sells) more as the price rises, and
        /// the reverse order buys the opposite side at the chosen averaging stage only.
        /// </summary>
        [Fact]
        public void ShortAveragingAndReverseOrder()
        {
            using (var rig = new Rig().Open("short"))
            {
                rig.With("autoBuyAllCheckBox", true, "waterCheckBox", true, "waterCheckBox1", true, "waterCheckBox2", true,
                    "waterRateNumericUpDown1", -10, "waterCountNumericUpDown1", 10, "waterRateNumericUpDown2", -20, "waterCountNumericUpDown2", 20,
                    "waterReverseCheckBox", true, "waterReverseComboBox", "2차", "waterReverseCountNumericUpDown", 30);

                rig.Tick(99);
                rig.Tick(100.95m);
                Assert.Empty(rig.NewOrders());
                rig.Tick(101);
                Assert.Equal(new[] { "sell short " + Rig.Sz(10, 101) }, rig.NewOrders());
                rig.Tick(102.1m);
                Assert.Equal(new[] { "sell short " + Rig.Sz(20, 102.1m), "buy long " + Rig.Sz(30, 102.1m) }, rig.NewOrders());
                Assert.Equal(new[] { "2", "0" }, new[] { rig.Cell("잔고_분할매수횟수", "short"), Rig.Saved("short").분할매수횟수이익 });
            }
        }

        /// <summary>
        /// An entry for the code and side in a rule's block list holds that rule back:
        /// buyWaterItemList blocks averaging and divided profit sells, buyWaterUpItemList
        /// pyramiding, divideLossItemList divided loss sells; an entry for the other side or
        /// another rule's list does not.
        /// </summary>
        [Theory]
        [InlineData("buyWaterItemList", "long", "water", 99, false)]
        [InlineData("buyWaterItemList", "short", "water", 99, true)]
        [InlineData("buyWaterUpItemList", "long", "waterUp", 101, false)]
        [InlineData("buyWaterItemList", "long", "divide", 101, false)]
        [InlineData("divideLossItemList", "long", "divideLoss", 99, false)]
        [InlineData("buyWaterItemList", "long", "divideLoss", 99, true)]
        public void BlockListHoldsBackItsRule(string list, string blockedSide, string rule, double price, bool fires)
        {
            using (var rig = new Rig().Open("long"))
            {
                bool buy = rule.StartsWith("water");
                decimal rate = price < 100 ? -10 : 10;
                rig.With(buy ? "autoBuyAllCheckBox" : "autoSellAllCheckBox", true, rule + "CheckBox", true, rule + "CheckBox1", true,
                    rule + "RateNumericUpDown1", rate, rule + "CountNumericUpDown1", buy ? 10 : 30);
                rig.List(list).Add(new ItemInfo(Rig.Sol, Rig.Sol, blockedSide));

                rig.Tick((decimal)price);
                Assert.Equal(fires ? 1 : 0, rig.NewOrders().Length);
            }
        }

        /// <summary>
        /// Divided profit sells take the stage of the saved count (a share of the held quantity,
        /// rounded down to the lot, that the exchange accepts), and after one the remaining
        /// quantity is sold once the rate falls below the reset rate.
        /// </summary>
        [Fact]
        public void DividedProfitSellStagesAndReset()
        {
            using (var rig = new Rig().Open("long", "2.06"))
            {
                rig.With("autoSellAllCheckBox", true, "divideCheckBox", true, "divideRadioButton1", true,
                    "divideCheckBox1", true, "divideRateNumericUpDown1", 10, "divideCountNumericUpDown1", 30,
                    "divideCheckBox2", true, "divideRateNumericUpDown2", 20, "divideCountNumericUpDown2", 50,
                    "divideResetSellCheckBox", true, "divideResetSellNumericUpDown", 5);

                rig.Tick(100.4m);
                Assert.Empty(rig.NewOrders());
                rig.Tick(101);
                Assert.Equal(new[] { "sell long 0.61" }, rig.NewOrders());
                Assert.Equal("1.45", rig.Cell("잔고_가능수량"));
                rig.Tick(102);
                Assert.Equal(new[] { "sell long 0.72" }, rig.NewOrders());
                Assert.Equal("2", Rig.Saved().분할매도횟수);
                rig.Tick(100.4m);
                Assert.Equal(new[] { "sell long 0.73" }, rig.NewOrders());
                Assert.Empty(TestHost.State()["positions"]);
            }
        }

        /// <summary>A divided loss sell by amount sells what the amount buys at the price, on a short as the price rises, and counts on its own counter.</summary>
        [Fact]
        public void DividedLossSellByAmountOnShort()
        {
            using (var rig = new Rig().Open("short"))
            {
                rig.With("autoSellAllCheckBox", true, "divideLossCheckBox", true, "divideLossRadioButton2", true,
                    "divideLossCheckBox1", true, "divideLossRateNumericUpDown1", -10, "divideLossAmountNumericUpDown1", 30);

                rig.Tick(99);
                Assert.Empty(rig.NewOrders());
                rig.Tick(101);
                Assert.Equal(new[] { "buy short " + Rig.Sz(30, 101) }, rig.NewOrders());
                Assert.Equal(new[] { "1", "0" }, new[] { Rig.Saved("short").분할매도횟수손실, Rig.Saved("short").분할매도횟수 });
            }
        }

        /// <summary>
        /// A trailing stop starts at its start rate (target = rate, base = rate + step), follows
        /// a new high (profit) or low (loss), holds between target and base and closes the whole
        /// quantity once the rate crosses the base.
        /// </summary>
        [Theory]
        [InlineData("profit", 5, -2, 100.4, 100.5, 101.0, 100.8, 100.7, "5.00", "3.00", "10.00", "8.00")]
        [InlineData("loss", -10, 3, 99.1, 99.0, 98.5, 98.8, 98.9, "-10.00", "-7.00", "-15.00", "-12.00")]
        public void TrailingStopStartsFollowsAndExits(string kind, double start, double step, double before, double begin, double follow, double hold, double exit,
            string target1, string base1, string target2, string base2)
        {
            using (var rig = new Rig().Open("long"))
            {
                bool profit = kind == "profit";
                string suffix = profit ? "" : "3", col = profit ? "" : "손실";
                rig.With("autoSellAllCheckBox", true, "sellTypeCheckBox" + (profit ? "2" : "3"), true,
                    "startProfitNumericUpDown" + suffix, start, "stopProfitNumericUpDown" + suffix, step);

                rig.Tick((decimal)before);
                Assert.Equal("0", rig.Cell("잔고_목표수익율" + col));
                rig.Tick((decimal)begin);
                Assert.Equal(new[] { target1, base1 }, new[] { rig.Cell("잔고_목표수익율" + col), rig.Cell("잔고_스탑기준율" + col) });
                Assert.Equal(profit ? "트레일링" : "트레일링손실", Rig.Saved().구분);
                rig.Tick((decimal)follow);
                Assert.Equal(new[] { target2, base2 }, new[] { rig.Cell("잔고_목표수익율" + col), rig.Cell("잔고_스탑기준율" + col) });
                rig.Tick((decimal)hold);
                Assert.Equal(target2, rig.Cell("잔고_목표수익율" + col));
                Assert.Empty(rig.NewOrders());
                rig.Tick((decimal)exit);
                Assert.Equal(new[] { "sell long 1" }, rig.NewOrders());
                Assert.Empty(TestHost.State()["positions"]);
            }
        }

        /// <summary>
        /// Take profit, stop loss and the averaging take profit (only after an averaging buy)
        /// close the whole quantity at their rate and not just before it.
        /// </summary>
        [Theory]
        [InlineData("takeProfitCheckBox", "takeProfitNumericUpDown", 10, 100.9, 101.0, 0, true)]
        [InlineData("stopLossCheckBox", "stopLossNumericUpDown", -30, 97.1, 97.0, 0, true)]
        [InlineData("waterResetBuyCheckBox", "waterProfitNumericUpDown", 3, 100.2, 100.3, 1, true)]
        [InlineData("waterResetBuyCheckBox", "waterProfitNumericUpDown", 3, 100.2, 100.3, 0, false)]
        public void FullCloseAtItsRate(string check, string rate, double value, double near, double hit, int waterCount, bool closes)
        {
            using (var rig = new Rig().Open("long"))
            {
                Rig.Record().분할매수횟수 = waterCount.ToString();
                rig.With("autoSellAllCheckBox", true, check, true, rate, value);

                rig.Tick((decimal)near);
                Assert.Empty(rig.NewOrders());
                rig.Tick((decimal)hit);
                Assert.Equal(closes ? new[] { "sell long 1" } : new string[0], rig.NewOrders());
            }
        }

        /// <summary>
        /// A refused averaging buy (more than the margin covers) returns 2 and leaves the stage
        /// counter in the grid, the record and the file; its block entry keeps the next tick from
        /// trying again.
        /// </summary>
        [Fact]
        public void RefusedAveragingBuyDoesNotAdvance()
        {
            using (var rig = new Rig().Open("long"))
            {
                Assert.Equal(2, TestHost.Call(rig.Form, "buyOrder", "매수주문(테스트)", Rig.Sol, 100000m, 100m, 10000000m, "long", 10, false));
                Assert.Empty(rig.NewOrders());
                var auto = rig.Grid("autoDataGridView");
                Assert.Contains("Insufficient USDT margin", (string)auto["자동_구분", 0].Value);

                rig.With("autoBuyAllCheckBox", true, "waterCheckBox", true, "waterCheckBox1", true,
                    "waterRateNumericUpDown1", -10, "waterCountNumericUpDown1", 10000000);
                rig.Tick(99);
                Assert.Empty(rig.NewOrders());
                Assert.Equal(2, auto.RowCount);
                Assert.Equal("0", rig.Cell("잔고_분할매수횟수"));
                Assert.Equal("0", Rig.Record().분할매수횟수);
                Assert.Equal("0", Rig.Saved().분할매수횟수);

                rig.Tick(98.9m);
                Assert.Equal(2, auto.RowCount);
            }
        }
    }
}

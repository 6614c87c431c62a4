using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZalsaDex.Tests
{
    /// <summary>TradingView signals, order sizing and duplicates, settings, order records and refusals.</summary>
    public class RuleTestsSignals : IClassFixture<StandIn>
    {
        private static int signalId;

        private static void Signal(Rig rig, string exchange = "OKX", string ticker = "SOLUSDT.P", string price = "100", string position = "long",
            string action = "open", string timenow = null)
        {
            rig.Form.Ws_OnMessageTradingView(JsonConvert.SerializeObject(new { exchange, ticker, price, position, action,
                timenow = timenow ?? "t" + (++signalId) }));
        }

        private static Rig TradingView(params object[] settings)
        {
            var rig = new Rig();
            TestHost.SetPrice(Rig.Sol, "100");
            return rig.With("autoBuyCheckBox", true, "onceAmountNumericUpDown", 10).With(settings);
        }

        /// <summary>
        /// An open signal buys only from OKX, a perpetual (.P) chart, a numeric price, a long or
        /// short position (any case) and an open or close action, and only for a code that is
        /// not excluded and, with the target list in use, listed there.
        /// </summary>
        [Theory]
        [InlineData("OKX", "SOLUSDT.P", "100", "LONG", "Open", null, null, true)]
        [InlineData("BINANCE", "SOLUSDT.P", "100", "long", "open", null, null, false)]
        [InlineData("OKX", "SOLUSDT", "100", "long", "open", null, null, false)]
        [InlineData("OKX", "SOLUSDT.P", "abc", "long", "open", null, null, false)]
        [InlineData("OKX", "SOLUSDT.P", "100", "flat", "open", null, null, false)]
        [InlineData("OKX", "SOLUSDT.P", "100", "long", "buy", null, null, false)]
        [InlineData("OKX", "SOLUSDT.P", "100", "long", "open", "제외종목", Rig.Sol, false)]
        [InlineData("OKX", "SOLUSDT.P", "100", "long", "open", "매수종목", "BTC-USDT-SWAP", false)]
        [InlineData("OKX", "SOLUSDT.P", "100", "long", "open", "매수종목", Rig.Sol, true)]
        public void SignalChecks(string exchange, string ticker, string price, string position, string action, string list, string code, bool buys)
        {
            using (var rig = TradingView("exceptItemUseCheckBox", list == "제외종목", "buyItemUseCheckBox", list == "매수종목"))
            {
                if (list != null)
                {
                    Common.autoConfigList.Add(new AutoConfigModel(list, true, code, code, "10", "long"));
                    TestHost.Call(rig.Form, "setupDataList");
                }
                Signal(rig, exchange, ticker, price, position, action);
                Assert.Equal(buys ? new[] { "buy long 0.1" } : new string[0], rig.NewOrders());
                Assert.Equal(buys ? 1 : 0, rig.Grid("autoDataGridView").RowCount);
            }
        }

        /// <summary>A signal with a timenow already handled is skipped, even with another price; a new timenow buys again.</summary>
        [Fact]
        public void RepeatedSignalSkipped()
        {
            using (var rig = TradingView("tradingviewCheckBox", true, "tradingviewCountNumericUpDown", 20))
            {
                Signal(rig, timenow: "2024-01-01T00:00:00Z");
                Assert.Equal(new[] { "buy long 0.1" }, rig.NewOrders());
                Signal(rig, price: "100.5", timenow: "2024-01-01T00:00:00Z");
                Assert.Empty(rig.NewOrders());
                Signal(rig, price: "100.5", timenow: "2024-01-01T00:00:01Z");
                Assert.Equal(new[] { "buy long 0.19" }, rig.NewOrders());
                Signal(rig, timenow: "");
                Signal(rig, price: "100.5", timenow: "");
                Assert.Equal(2, rig.NewOrders().Length);
            }
        }

        /// <summary>The buy window holds HH:mm to HH:mm, and a start after the end reaches across midnight.</summary>
        [Fact]
        public void BuyWindowAcrossMidnight()
        {
            using (var rig = TradingView())
            {
                DateTime now = DateTime.Now, day = new DateTime(2010, 1, 1);
                Func<int, DateTime> at = m => day.AddMinutes(((int)now.TimeOfDay.TotalMinutes + m + 1440) % 1440);
                Action<DateTime, DateTime> window = (s, e) => rig.With("buyTime2Picker1", s, "buyTime2Picker2", e);

                window(now.Hour < 23 ? at(20) : at(-40), now.Hour < 23 ? at(40) : at(-20));
                Signal(rig);
                Assert.Empty(rig.NewOrders());
                if (now.TimeOfDay.TotalMinutes >= 20 && now.TimeOfDay.TotalMinutes < 1420)
                {
                    window(at(20), at(-20));
                    Signal(rig);
                    Assert.Empty(rig.NewOrders());
                }
                window(day.AddMinutes(1439), day.AddMinutes(1438));
                Signal(rig);
                Assert.Equal(new[] { "buy long 0.1" }, rig.NewOrders());
            }
        }

        /// <summary>
        /// A further buy on a held code and side is refused once its purchase amount is above the
        /// maximum or its split-buy count has reached the maximum count; otherwise it buys and
        /// the count advances.
        /// </summary>
        [Theory]
        [InlineData(99, 0, false)]
        [InlineData(0, 2, false)]
        [InlineData(100, 3, true)]
        public void SplitBuyLimits(int maxAmount, int maxCount, bool buys)
        {
            using (var rig = TradingView("tradingviewCheckBox", true, "tradingviewCountNumericUpDown", 20,
                "tradingviewMaxCheckBox", maxAmount > 0, "tradingviewMaxNumericUpDown", maxAmount,
                "tradingviewMaxCountCheckBox", maxCount > 0, "tradingviewMaxCountNumericUpDown", maxCount))
            {
                rig.Open("long");
                Rig.Record().트레이딩뷰매수횟수 = "2";
                Signal(rig);
                Assert.Equal(buys ? new[] { "buy long 0.2" } : new string[0], rig.NewOrders());
                Assert.Equal(buys ? "3" : "2", Rig.Record().트레이딩뷰매수횟수);
            }
        }

        /// <summary>
        /// Each split buy on a held position advances its count, and with the reverse option the
        /// split buy whose count matches the chosen stage also buys the opposite side.
        /// </summary>
        [Fact]
        public void SplitBuyReverseOrder()
        {
            using (var rig = TradingView("tradingviewCheckBox", true, "tradingviewCountNumericUpDown", 20,
                "tradingviewReverseCheckBox", true, "waterReverseComboBox", "2차", "waterReverseCountNumericUpDown", 30))
            {
                rig.Open("short");
                Signal(rig, position: "short");
                Assert.Equal(new[] { "sell short 0.2" }, rig.NewOrders());
                TestHost.SetPrice(Rig.Sol, "100.5");
                Signal(rig, price: "100.5", position: "short");
                Assert.Equal(new[] { "sell short 0.19", "buy long 0.29" }, rig.NewOrders());
                Assert.Equal("2", Rig.Saved("short").트레이딩뷰매수횟수);
            }
        }

        /// <summary>A close signal sells the whole available quantity of the matching code and side only.</summary>
        [Fact]
        public void CloseSignalSellsMatchingSide()
        {
            using (var rig = TradingView("autoSellCheckBox", true))
            {
                rig.Open("long").Open("short");
                Signal(rig, position: "SHORT", action: "close");
                Assert.Equal(new[] { "buy short 1" }, rig.NewOrders());
                Assert.Equal("1", rig.Cell("잔고_가능수량", "long"));
            }
        }

        /// <summary>The same order string for the same code counts as a duplicate for two seconds; another string or code does not.</summary>
        [Fact]
        public void DuplicateOrderWindow()
        {
            using (var rig = new Rig(login: false))
            {
                Func<string, string, bool> dup = (code, order) => (bool)TestHost.Call(rig.Form, "IsDuplicateOrder", code, order);
                Assert.False(dup("A", "x"));
                Assert.True(dup("A", "x"));
                Assert.False(dup("B", "x"));
                Assert.False(dup("A", "y"));
                Assert.True(dup("A", "y"));
                var store = TestHost.Get<ConcurrentDictionary<string, OrderInfo>>(rig.Form, "BEFORE_ORDER_STORE");
                store["A"].Timestamp = DateTime.Now.AddSeconds(-1.9);
                Assert.True(dup("A", "y"));
                store["A"].Timestamp = DateTime.Now.AddSeconds(-2.1);
                Assert.False(dup("A", "y"));
            }
        }

        /// <summary>buyOrder sends the same order once within two seconds and returns 9 for the repeat.</summary>
        [Fact]
        public void BuyOrderSkipsDuplicate()
        {
            using (var rig = new Rig())
            {
                TestHost.SetPrice(Rig.Sol, "100");
                object[] order = { "매수주문(테스트)", Rig.Sol, 0.1m, 100m, 10m, "long", 10, false };
                Assert.Equal(0, TestHost.Call(rig.Form, "buyOrder", order));
                Assert.Equal(9, TestHost.Call(rig.Form, "buyOrder", order));
                Assert.Equal(new[] { "buy long 0.1" }, rig.NewOrders());
            }
        }

        /// <summary>
        /// CalcSz rounds an amount down to whole lots of its instrument (lot 0.001 to 1),
        /// gives 0 below one lot, and CalcCoinAmount gives what the rounded size is worth.
        /// </summary>
        [Fact]
        public void OrderSizeRoundsDownToTheLot()
        {
            using (var rig = new Rig(login: false))
            {
                Func<decimal, decimal, decimal, decimal, decimal> sz = (amount, px, ctVal, lot) => (decimal)TestHost.Call(rig.Form, "CalcSz", amount, px, ctVal, lot);
                Assert.Equal(0.15m, sz(100, 65000, 0.01m, 0.01m));
                Assert.Equal(1.6m, sz(5, 3, 1, 0.1m));
                Assert.Equal(16m, sz(1000, 0.6m, 100, 1));
                Assert.Equal(0.3m, sz(0.3m, 1, 1, 0.1m));
                Assert.Equal(1.234m, sz(1.2345m, 1, 1, 0.001m));
                Assert.Equal(0m, sz(1, 65000, 0.01m, 0.01m));
                Assert.Equal(97.5m, (decimal)TestHost.Call(rig.Form, "CalcCoinAmount", 0.15m, 65000m, 0.01m, 0.01m));
            }
        }

        private static readonly string[] Secrets = { "acc-key-1234567", "sec-key-7654321", "pass-phrase-1", "123456:bot-token", "987654321", "APPROVE-1234" };
        private static readonly string[] Boxes = { "accessKeyTextBox", "secretKeyTextBox", "passPhraseTextBox", "telegramTokenTextBox", "telegramChatIdTextBox", "approveKeyTextBox" };
        /// <summary>The settings file keeps the first names of the two OKX key boxes as its keys.</summary>
        private static readonly string[] ConfigKeys = { "upbitAccessKeyTextBox", "upbitSecretKeyTextBox", "passPhraseTextBox", "telegramTokenTextBox", "telegramChatIdTextBox", "approveKeyTextBox" };
        private static readonly string[] Fields = { "_accessKeyValue", "_secretKeyValue", "_passPhraseValue", "_tokenValue", "_chatIdValue", "_approveKeyValue" };

        private static JObject SaveSettings()
        {
            using (var rig = new Rig(login: false))
            {
                for (int i = 0; i < Boxes.Length; i++) TestHost.Get<TextBox>(rig.Form, Boxes[i]).Text = Secrets[i];
                rig.With("waterRateNumericUpDown3", -33.5m, "sellTypeCheckBox3", true, "waterReverseComboBox", "3차", "tradingviewMaxCountNumericUpDown", 7);
                TestHost.Call(rig.Form, "saveConfig");
            }
            return JObject.Parse(File.ReadAllText(Constants.CONFIG_FILE_PATH));
        }

        private static void AssertLoaded(Rig rig)
        {
            for (int i = 0; i < Fields.Length; i++) Assert.Equal(Secrets[i], TestHost.Get<string>(rig.Form, Fields[i]));
            Assert.Equal(-33.5m, TestHost.Get<NumericUpDown>(rig.Form, "waterRateNumericUpDown3").Value);
            Assert.True(TestHost.Get<CheckBox>(rig.Form, "sellTypeCheckBox3").Checked);
            Assert.Equal("3차", TestHost.Get<ComboBox>(rig.Form, "waterReverseComboBox").Text);
            Assert.Equal(7m, TestHost.Get<NumericUpDown>(rig.Form, "tradingviewMaxCountNumericUpDown").Value);
        }

        /// <summary>
        /// Saved settings hold every secret encrypted (isEncrypted, version 2) and a new window loads
        /// them back with the other settings; a group saved unticked (불타기) follows its box after.
        /// </summary>
        [Fact]
        public void SettingsSavedEncryptedAndLoaded()
        {
            var json = SaveSettings();
            string text = json.ToString();
            foreach (string secret in Secrets) Assert.DoesNotContain(secret, text);
            Assert.True((bool)json["isEncrypted"]);
            Assert.Equal(2, (int)json["configVersion"]);
            using (var rig = new Rig(login: false, fresh: false))
            {
                AssertLoaded(rig);
                var stage = TestHost.Get<CheckBox>(rig.Form, "waterUpCheckBox1");
                Assert.False(stage.Enabled);
                rig.With("waterUpCheckBox", true);
                Assert.True(stage.Enabled);
                rig.With("waterUpCheckBox", false);
                Assert.False(stage.Enabled);
            }
            File.Delete(Constants.CONFIG_FILE_PATH);
        }

        /// <summary>A file of an older version with plain secrets (isEncrypted false, configVersion 1) loads them as they are.</summary>
        [Fact]
        public void PlainSettingsFileLoaded()
        {
            var json = SaveSettings();
            for (int i = 0; i < ConfigKeys.Length; i++) json[ConfigKeys[i]] = Secrets[i];
            json["isEncrypted"] = false;
            json["configVersion"] = 1;
            File.WriteAllText(Constants.CONFIG_FILE_PATH, json.ToString());
            using (var rig = new Rig(login: false, fresh: false)) AssertLoaded(rig);
            File.Delete(Constants.CONFIG_FILE_PATH);
        }

        /// <summary>
        /// Loaded keys show masked and read-only; a 보기 button shows the real value for editing,
        /// and a second press masks the edited value, which is what is kept and saved.
        /// </summary>
        [Fact]
        public void KeyMaskAndViewButtons()
        {
            SaveSettings();
            using (var rig = new Rig(login: false, fresh: false))
            {
                TextBox access = TestHost.Get<TextBox>(rig.Form, "accessKeyTextBox"), secret = TestHost.Get<TextBox>(rig.Form, "secretKeyTextBox");
                Button view = TestHost.Get<Button>(rig.Form, "btnViewSecretKey");
                Assert.Equal("acc-key-" + new string('*', 7), access.Text);
                Assert.Equal(new string('*', Secrets[1].Length), secret.Text);
                Assert.Equal(new string('*', 5) + "4321", TestHost.Get<TextBox>(rig.Form, "telegramChatIdTextBox").Text);
                Assert.Equal("APP" + new string('*', 9), TestHost.Get<TextBox>(rig.Form, "approveKeyTextBox").Text);
                Assert.True(secret.ReadOnly);
                Assert.Equal("보기", view.Text);

                TestHost.Call(rig.Form, "btnViewSecretKey_Click", view, EventArgs.Empty);
                Assert.Equal(Secrets[1], secret.Text);
                Assert.False(secret.ReadOnly);
                Assert.Equal("숨기기", view.Text);
                secret.Text = "new-secret";
                TestHost.Call(rig.Form, "btnViewSecretKey_Click", view, EventArgs.Empty);
                Assert.Equal(new string('*', 10), secret.Text);
                Assert.Equal("new-secret", TestHost.Get<string>(rig.Form, "_secretKeyValue"));

                TestHost.Call(rig.Form, "btnViewAccessKey_Click", null, EventArgs.Empty);
                access.Text = "typed-key";
                TestHost.Call(rig.Form, "saveConfig");
                var json = JObject.Parse(File.ReadAllText(Constants.CONFIG_FILE_PATH));
                Assert.Equal(new[] { "typed-key", "new-secret" }, new[] { CommonFunction.DecryptField((string)json["upbitAccessKeyTextBox"]), CommonFunction.DecryptField((string)json["upbitSecretKeyTextBox"]) });
            }
            File.Delete(Constants.CONFIG_FILE_PATH);
        }

        /// <summary>A position's order record (stage counts, trailing rates, sell exclusion) is saved on closing and taken up by a new window.</summary>
        [Fact]
        public void OrderRecordsSurviveRestart()
        {
            using (var rig = new Rig().Open("long"))
            {
                var record = Rig.Record();
                record.분할매수횟수 = "2";
                record.분할매도횟수손실 = "1";
                record.목표수익율 = "7.50";
                record.매도제외 = true;
            }
            Common.orderList = new List<OrderModel>();
            using (var rig = new Rig(fresh: false))
            {
                Assert.Equal(new object[] { "2", "1", "7.50", true },
                    new object[] { rig.Cell("잔고_분할매수횟수"), rig.Cell("잔고_분할매도횟수손실"), rig.Cell("잔고_목표수익율"), rig.Grid()["잔고_매도제외", 0].Value });
                Assert.Equal("2", Rig.Record().분할매수횟수);
            }
        }

        /// <summary>A login with a wrong API key leaves the window logged out, with the stand-in's refusal in the log and a warning.</summary>
        [Fact]
        public void WrongKeyRefused()
        {
            using (var rig = new Rig(login: false))
            {
                TestHost.Set(rig.Form, "_accessKeyValue", "wrong-key");
                TestHost.Set(rig.Form, "_secretKeyValue", TestHost.Secret);
                TestHost.Set(rig.Form, "_passPhraseValue", TestHost.Pass);
                TestHost.Dialogs.Clear();
                Common.isLogin = true;
                TestHost.Call(rig.Form, "loginExchange");
                Assert.False(Common.isLogin);
                Assert.Contains("Invalid OK-ACCESS-KEY", rig.Log);
                Assert.True(TestHost.Get<Button>(rig.Form, "loginButton").Enabled);
                Assert.True(TestHost.Pump(() => TestHost.Dialogs.Exists(d => d.Contains("OKX 로그인에 실패"))));
            }
        }
    }
}

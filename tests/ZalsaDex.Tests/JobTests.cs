/*
 * Drives the trading window end to end, with one xUnit test per job. Each test builds a MainForm
 * through Run, which clears the shared Common lists and the profile files, can log in to the
 * exchange that TestHost serves, then runs the test body inside the window's message loop and
 * always ends with Done. Bodies reach private controls, fields and protected handlers by name
 * through reflection (C, Handler, Tick, ClickCell) and change inputs with With and Press. They
 * check grid cells, the message log, the dialog texts TestHost records and the exchange's JSON
 * state. Static state is shared across tests (Common, the profile files, the signal counter), so
 * each test depends on Run's reset and on xUnit running one class's tests one after another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZalsaDex.Tests
{
    /// <summary>
    /// One test per job of shared/JOBS.md, through the main window as Program.Main builds and runs
    /// it, its handlers and the stand-ins. Jobs behind the licence check start behind it: the keys
    /// are put in the window and the login or start handler is called.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Instrument codes used throughout. Row, Pos and the grid checks compare them as plain
        /// strings, so they must match the exchange's instId values exactly.
        /// </summary>
        private const string Btc = "BTC-USDT-SWAP", Eth = "ETH-USDT-SWAP", Sol = "SOL-USDT-SWAP", Xrp = "XRP-USDT-SWAP";
        /// <summary>
        /// Counter behind Signal's default timenow. Because it is static it keeps rising across
        /// tests, so no two default signals ever share a timenow.
        /// </summary>
        private static int signalId;

        // ---- the window ----

        /// <summary>
        /// Builds a main window on a fresh profile and runs the body in the window's message loop;
        /// with login, the stand-in is made flat and hedged, then <paramref name="before"/> runs and
        /// the window logs in.
        /// </summary>
        private static void Run(Action<MainForm> body, bool login = true, bool fresh = true, Action before = null)
        {
            // Without this, dialog texts from an earlier test would satisfy Asked and the Dialogs
            // assertions.
            TestHost.Dialogs.Clear();
            if (login)
            {
                // The exchange is brought to no positions in hedge mode before the before hook
                // runs, so the hook always builds on the same account.
                TestHost.Flat();
                TestHost.Mode("long_short_mode");
            }
            // Runs after the exchange reset and before the window exists, so any position or order
            // it makes is already there when the window logs in.
            before?.Invoke();
            // Deleting the three profile files makes the window start with defaults, no targets
            // and no order records. Job05 passes fresh false to check what the previous window
            // saved.
            if (fresh)
                foreach (string p in new[] { Constants.CONFIG_FILE_PATH, Constants.AUTO_FILE_PATH, Constants.ORDER_FILE_PATH }) File.Delete(p);
            // Common is static and outlives a window, so the login flag and lists are cleared
            // before NewForm and no window starts with another test's data.
            Common.isLogin = false;
            Common.autoConfigList.Clear();
            Common.coinHighList.Clear();
            Common.coinAccountList.Clear();
            var f = TestHost.NewForm();
            // The window's pending-order store is emptied before the loop starts, so it holds no
            // entry the body did not cause.
            TestHost.Get<ConcurrentDictionary<string, OrderInfo>>(f, "BEFORE_ORDER_STORE").Clear();
            // Body and teardown run inside the window's message loop, so handlers, timers and
            // socket callbacks posted to the UI thread can run while the body waits.
            TestHost.InLoop(() =>
            {
                try
                {
                    // If a Login assertion fails, the body is skipped but the finally below still
                    // runs.
                    if (login) Login(f);
                    body(f);
                }
                finally
                {
                    // Set back to Yes so any confirmation raised during the close is answered Yes,
                    // whatever answer the body left behind.
                    TestHost.Answer = DialogResult.Yes;
                    // Runs even when the body throws, so a failing test still stops trading and
                    // closes its sockets and its window.
                    Done(f);
                }
            }, f);
        }

        private static void Login(MainForm f)
        {
            // The keys go straight into the private value fields the login handler reads,
            // bypassing the text boxes.
            TestHost.Set(f, "_accessKeyValue", TestHost.Key);
            TestHost.Set(f, "_secretKeyValue", TestHost.Secret);
            TestHost.Set(f, "_passPhraseValue", TestHost.Pass);
            // Called directly by name, so the handler runs synchronously and the checks below see
            // its result.
            Handler(f, "loginButton_Click");
            // The log is the failure message, so a refused login shows why it was refused.
            Assert.True(Common.isLogin, Log(f));
            var api = C<OkxAPI>(f, "okxApi");
            // A login only counts once both websockets are open. With Wait's default of 5000 ms, a
            // socket still connecting after that fails the test.
            Assert.True(Wait(() => Socket(api, "publicWebSocket")?.State == WebSocketState.Open
                && Socket(api, "privateWebSocket")?.State == WebSocketState.Open), "websockets");
        }

        /// <summary>Stops trading, closes the window's websockets (a clean close ends their loops) and the window.</summary>
        private static void Done(MainForm f)
        {
            // Pumps messages for 100 ms (the condition is never true) so work the body left queued
            // runs before trading stops.
            if (!f.IsDisposed) TestHost.Pump(() => false, 100);
            // Trading is switched off first, so no tick or push handled during the close places an
            // order.
            TestHost.Set(f, "isTrading", false);
            // Unticked only on a live window. After Job25's exit the window is already disposed
            // and this step is skipped.
            if (!f.IsDisposed) C<CheckBox>(f, "telegramCheckBox").Checked = false;
            var api = C<OkxAPI>(f, "okxApi");
            // Only sockets still open are closed. The close is not awaited, and a socket the body
            // already closed or aborted is left as it is.
            foreach (string name in new[] { "publicWebSocket", "privateWebSocket" })
            {
                // A null okxApi gives no socket, so windows that never logged in pass through this
                // loop.
                var socket = api == null ? null : Socket(api, name);
                if (socket?.State == WebSocketState.Open) socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            // Cleared again so the closed window's login cannot reach the next Run.
            Common.isLogin = false;
            // Closed only if the body did not already dispose the window.
            if (!f.IsDisposed) f.Close();
        }

        /// <summary>
        /// Reads a private member of the window by name through TestHost.Get, typed as T.
        /// </summary>
        private static T C<T>(MainForm f, string name) => TestHost.Get<T>(f, name);

        /// <summary>
        /// The whole text of the message log. Many assertions pass it as their failure message.
        /// </summary>
        private static string Log(MainForm f) => C<RichTextBox>(f, "messageTextBox").Text;

        private static DataGridView Grid(MainForm f, string name) => C<DataGridView>(f, name);

        /// <summary>
        /// The field is read again on each call, so after a reconnect this returns the new
        /// ClientWebSocket. Job27 relies on this to tell old and new sockets apart.
        /// </summary>
        private static ClientWebSocket Socket(OkxAPI api, string name) =>
            (ClientWebSocket)typeof(OkxAPI).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(api);

        /// <summary>
        /// Invokes a private event handler by name with a null sender and empty args, as a click
        /// would.
        /// </summary>
        private static void Handler(MainForm f, string name) => TestHost.Call(f, name, null, EventArgs.Empty);

        /// <summary>Sets controls by name: check boxes to a bool, numeric boxes to a number.</summary>
        private static void With(MainForm f, params object[] nameValue)
        {
            // Arguments come in name, value pairs. An odd count makes nameValue[i + 1] throw
            // IndexOutOfRangeException.
            for (int i = 0; i < nameValue.Length; i += 2)
            {
                // Read as object so the type test below can pick the setter.
                object c = C<object>(f, (string)nameValue[i]);
                // Any control that is not a CheckBox is cast to NumericUpDown, so naming another
                // kind throws InvalidCastException. A number outside the box's Minimum to Maximum
                // range makes Value throw ArgumentOutOfRangeException. For example, With(f,
                // "stopLossNumericUpDown", -5) sets -5m.
                if (c is CheckBox box) box.Checked = (bool)nameValue[i + 1];
                else ((NumericUpDown)c).Value = Convert.ToDecimal(nameValue[i + 1]);
            }
        }

        /// <summary>Opens the tab pages that hold the button, then clicks it.</summary>
        private static void Press(MainForm f, string button)
        {
            var b = C<Button>(f, button);
            // Walks up the Parent chain and selects every TabPage on the way, inner page first.
            // PerformClick does nothing on a button that cannot be selected, such as one on a
            // hidden page.
            for (Control c = b; c != null; c = c.Parent)
                if (c is TabPage page) ((TabControl)page.Parent).SelectedTab = page;
            b.PerformClick();
        }

        /// <summary>Raises the grid's click event for a cell, as a click on it does.</summary>
        private static void ClickCell(DataGridView g, string column, int row, string raise = "OnCellContentClick") =>
            typeof(DataGridView).GetMethod(raise, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(g, new object[] { new DataGridViewCellEventArgs(g.Columns[column].Index, row) });

        /// <summary>Raises a timer's Tick, as the timer does when it is due.</summary>
        private static void Tick(MainForm f, string timer) =>
            typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(C<System.Windows.Forms.Timer>(f, timer), new object[] { EventArgs.Empty });

        private static int Row(DataGridView g, string column, object value)
        {
            // Compares ToString forms, so the decimal 9 matches a cell holding "9". Empty cells
            // never match, and a null value throws.
            for (int i = 0; i < g.RowCount; i++)
                if (Equals(value.ToString(), g[column, i].Value?.ToString())) return i;
            // Returns -1 when no row matches. Callers assert on -1 to prove a row is gone, and
            // passing -1 to an indexer throws.
            return -1;
        }

        /// <summary>Ticks the holding's 매도제외 cell, as a click on it does.</summary>
        private static void Exclude(MainForm f, string instId)
        {
            var stock = Grid(f, "stockDataGridView");
            // The cell is set before the event is raised, because raising the grid's click event
            // does not toggle a check box cell itself.
            stock["잔고_매도제외", Row(stock, "잔고_종목코드", instId)].Value = true;
            // Row is looked up again rather than reused. A missing instrument gives -1 and the
            // indexer throws.
            ClickCell(stock, "잔고_매도제외", Row(stock, "잔고_종목코드", instId));
        }

        /// <summary>
        /// Feeds the TradingView handler the JSON the relay would send: SOLUSDT.P at 150, long,
        /// with the given action and exchange. Unless a timenow is passed, the counter makes it
        /// "job-1", "job-2" and so on; Job17 passes a fixed one to send a repeat.
        /// </summary>
        private static void Signal(MainForm f, string action, string exchange = "OKX", string timenow = null) =>
            f.Ws_OnMessageTradingView(JsonConvert.SerializeObject(new { exchange, ticker = "SOLUSDT.P", price = "150", position = "long", action,
                timenow = timenow ?? "job-" + ++signalId }));

        /// <summary>
        /// Pumps the window's messages until the condition holds or ms milliseconds pass, and
        /// returns whether it held; callers assert on the result.
        /// </summary>
        private static bool Wait(Func<bool> until, int ms = 5000) => TestHost.Pump(until, ms);

        /// <summary>
        /// Passes once any recorded dialog text contains the given text, waiting up to the default
        /// 5000 ms.
        /// </summary>
        private static void Asked(string text) => Assert.True(Wait(() => TestHost.Dialogs.Any(d => d.Contains(text))), "asked: " + text);

        /// <summary>
        /// Waits the same way on the message log. The failure message is the log as it stands after
        /// the wait.
        /// </summary>
        private static void Logged(MainForm f, string text) => Assert.True(Wait(() => Log(f).Contains(text)), Log(f));

        // ---- the stand-in ----

        private static JToken Position(string instId, string side) =>
            TestHost.State()["positions"].FirstOrDefault(p => (string)p["instId"] == instId && (string)p["posSide"] == side);

        /// <summary>
        /// Size of the open position as the exchange reports it, or "0" when there is none, so
        /// assertions can always compare strings.
        /// </summary>
        private static string Pos(string instId, string side) => (string)Position(instId, side)?["pos"] ?? "0";

        /// <summary>
        /// Places an order at the exchange through TestHost.Api, bypassing the window, in isolated
        /// margin, and returns data[0].ordId. px stays null for market orders. A limit buy under
        /// the price, such as SOL at 100 against 150, stays pending.
        /// </summary>
        private static string Order(string instId, string side, string posSide, string sz, string ordType = "market", string px = null) =>
            (string)JObject.Parse(TestHost.Api.setPlaceOrder(JsonConvert.SerializeObject(new { instId, tdMode = "isolated", side, posSide, ordType, sz, px })))["data"][0]["ordId"];

        /// <summary>
        /// The order's state at the exchange, such as "canceled". Single throws if the ordId is
        /// unknown or appears twice.
        /// </summary>
        private static string State(string ordId) => (string)TestHost.State()["orders"].Single(o => (string)o["ordId"] == ordId)["state"];

        /// <summary>Opens sz contracts at px at the stand-in, as if traded elsewhere.</summary>
        private static void Hold(string instId, string side, string sz, string px)
        {
            // The price is set first so the market order below fills at px. A long opens with buy,
            // a short with sell.
            TestHost.SetPrice(instId, px);
            Order(instId, side == "long" ? "buy" : "sell", side, sz);
        }

        /// <summary>
        /// True once any recorded Telegram message to that chat contains the text. Job24 and Job25
        /// use unique chat ids so other tests' messages cannot match.
        /// </summary>
        private static bool Sent(string chatId, string text) =>
            TestHost.Telegram().Any(m => (string)m["chat_id"] == chatId && ((string)m["text"]).Contains(text));

        // ---- jobs ----

        /// <summary>Job 1: the first free slot, a question before a second copy, no sixth, migration, folder, title, start lines.</summary>
        [Fact]
        public void Job01_Start()
        {
            // This test does not use Run: it calls Program.Main itself, so it clears the dialogs
            // on its own.
            TestHost.Dialogs.Clear();
            // Main is non-public, so it is found by reflection and invoked synchronously. Start
            // returns only when Main does.
            MethodInfo main = typeof(MainForm).Assembly.GetType("ZalsaDex.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var held = new List<Mutex>();
            // Holding a slot's named mutex makes that slot look taken to Main. The test thread
            // owns these mutexes and must release them itself.
            void Take(int slot) => held.Add(new Mutex(true, "Global\\ValraNex_OKX_" + slot));
            void Release()
            {
                // Released before disposal, because an owned mutex must be released by the thread
                // that holds it.
                foreach (var m in held) { m.ReleaseMutex(); m.Dispose(); }
                held.Clear();
            }
            string title = null, log = null, profile = null, appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // targets stays -1 if the closer never read a window. idle counts the ticks that meet
            // every condition for closing.
            int targets = -1, idle = 0;
            // the title as the window opens, before its start-up check (which follows this handler) adds a notice
            EventHandler opened = (s, e) => title = title ?? Application.OpenForms.OfType<MainForm>().FirstOrDefault()?.Text;
            // A WinForms timer made on the test thread, so it ticks every 100 ms inside Main's
            // message loop.
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) =>
            {
                // closes the window once its start-up check has asked for a key and the question is answered
                var form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                // The window is read and closed on the third tick that finds an open window, no
                // modal dialog and the licence key question already recorded, so the start-up work
                // has settled first.
                if (form == null || Application.OpenForms.Cast<Form>().Any(x => x.Modal)
                    || !TestHost.Dialogs.Any(d => d.Contains("먼저 인증키 등록을 하시기 바랍니다.")) || ++idle < 3) return;
                // Reset so the next Start counts its own three ticks.
                idle = 0;
                log = Log(form);
                // Read while this slot's window runs, because the finally later points the profile
                // back at slot 1.
                profile = Constants.PROFILE_DIR;
                targets = Grid(form, "buyMarketDataGridView").RowCount;
                // Closing the window ends Main's loop, so the pending Start call returns.
                form.Close();
            };
            void Start(DialogResult answer)
            {
                // The answer every dialog of this run gets: No for the second-copy question in one
                // run, Yes in the others.
                TestHost.Answer = answer;
                TestHost.Dialogs.Clear();
                // Set to null so the Idle handler records only this run's window, and stays null
                // if none opens.
                title = null;
                main.Invoke(null, null);
            }
            try
            {
                TestHost.AnswerDialogs(DialogResult.Yes);
                // Idle fires once Main's loop goes idle, which first happens after the window has
                // opened.
                Application.Idle += opened;
                closer.Start();
                // With all five slots taken, Main must refuse with the at-most-five message and
                // open no window, so title stays null.
                for (int i = 1; i <= 5; i++) Take(i);
                Start(DialogResult.Yes);
                Assert.Contains(TestHost.Dialogs, d => d.Contains("최대 5개까지 실행 가능합니다."));
                Assert.Null(title);
                Release();

                // slot 1 taken: asked, and No leaves slot 2 free; Yes opens slot 2 with its own folder and title
                Take(1);
                // With only slot 1 taken, Main asks about a second account. Answering No must open
                // nothing and leave slot 2 free.
                Start(DialogResult.No);
                Assert.Contains(TestHost.Dialogs, d => d.Contains("계정 2번으로 추가 실행하시겠습니까?"));
                Assert.Null(title);
                // createdNew is true only if no one held the slot 2 mutex, which proves Main did
                // not keep it after the No.
                using (var slot2 = new Mutex(true, "Global\\ValraNex_OKX_2", out bool free))
                {
                    Assert.True(free, "slot 2 released");
                    // Released at once so Main's next run can take slot 2.
                    slot2.ReleaseMutex();
                }
                // Yes opens slot 2: the title carries the account number and the profile folder
                // ends in Profile_2.
                Start(DialogResult.Yes);
                Assert.Equal("ZalsaDex (USDT-SWAP) Version 1.2.5 [계정 2]", title);
                Assert.Equal(Path.Combine(appData, "ZalsaDex", "Profile_2"), profile);
                // Frees slot 1 so the next run lands there.
                Release();

                // slot 1: old files migrated into the profile folder, start lines in the log
                Common.autoConfigList.Clear();
                // The profile's own file is removed and a file with one XRP target is written to
                // the old folder, so an XRP target seen after start can only have come from
                // migration.
                File.Delete(Path.Combine(appData, "ZalsaDex", "Profile_1", "autoConfig.json"));
                Directory.CreateDirectory(Path.Combine(appData, "ValraNex-OKX", "Profile_1"));
                File.WriteAllText(Path.Combine(appData, "ValraNex-OKX", "Profile_1", "autoConfig.json"),
                    JsonConvert.SerializeObject(new[] { new AutoConfigModel("매수종목", true, Xrp, Xrp, "3", "-") }));
                // Slot 1 has no account number in its title. The migrated file must sit in its
                // profile folder, with its one target in the grid.
                Start(DialogResult.Yes);
                Assert.Equal("ZalsaDex (USDT-SWAP) Version 1.2.5", title);
                Assert.Equal(Path.Combine(appData, "ZalsaDex", "Profile_1"), profile);
                Assert.Contains(Xrp, File.ReadAllText(Path.Combine(profile, "autoConfig.json")));
                // One row: the single XRP target written above.
                Assert.Equal(1, targets);
                Assert.Contains("자동매매 프로그램이 실행되었습니다.", log);
                Assert.Contains("1. 먼저 'OKX 로그인' 버튼을 클릭 합니다.", log);
            }
            finally
            {
                // Unhooked and disposed so later tests do not run these handlers.
                Application.Idle -= opened;
                closer.Dispose();
                Release();
                TestHost.Answer = DialogResult.Yes;
                // Slot 1 is restored and its folder set up again, because the slot 2 run pointed
                // Constants at Profile_2 and every other test uses Constants' file paths.
                Constants.ProfileIndex = 1;
                Constants.InitProfileDir();
                // Removes, recursively, the old folder made for the migration check.
                if (Directory.Exists(Path.Combine(appData, "ValraNex-OKX"))) Directory.Delete(Path.Combine(appData, "ValraNex-OKX"), true);
            }
        }

        /// <summary>Job 2: no key sends the user to the key tab; a refused key (at start or hourly) disables login and start.</summary>
        [Fact]
        public void Job02_LicenceCheck()
        {
            Run(f =>
            {
                // With no key saved, the window must ask for one, log the request and select the
                // key registration tab.
                TestHost.Idle(f);
                Asked("먼저 인증키 등록을 하시기 바랍니다.");
                Assert.Contains("먼저 인증키 등록을 하시기 바랍니다.", Log(f));
                Assert.Same(C<TabPage>(f, "인증키등록"), C<TabControl>(f, "tabControl3").SelectedTab);

                // Both buttons are enabled first, so the check below proves that a refused key
                // disables them.
                foreach (string b in new[] { "loginButton", "startButton" }) C<Button>(f, b).Enabled = true;
                C<TextBox>(f, "approveKeyTextBox").Text = "job2-key";
                Press(f, "approveButton");
                // The licence host refuses this key. Logged waits up to 5000 ms for the refusal to
                // reach the log.
                Logged(f, "망고트레이딩 인증키가 유효하지 않습니다.");
                Assert.False(C<Button>(f, "loginButton").Enabled || C<Button>(f, "startButton").Enabled);
                Asked("망고트레이딩 인증키가 유효하지 않습니다.");

                // Login is enabled again so the hourly check, run now by ticking authTimer, must
                // disable it.
                C<Button>(f, "loginButton").Enabled = true;
                Tick(f, "authTimer");
                Logged(f, "인증키가 만료되었거나 유효하지 않습니다.");
                Assert.False(C<Button>(f, "loginButton").Enabled);
                Asked("인증키가 만료되었거나 유효하지 않습니다.");
            }, login: false);
        }

        /// <summary>Job 3: the licence host names 1.3.0, so the title and the update button announce it.</summary>
        [Fact]
        public void Job03_VersionNotice()
        {
            Run(f =>
            {
                TestHost.Idle(f);
                // Waits for the update button's caption, then expects the window title to name the
                // newer version the licence host reports.
                Assert.True(Wait(() => C<Button>(f, "updateButton").Text == "★ 업데이트"));
                Assert.Contains("새버전 v_1.3.0 업데이트 가능", f.Text);
            }, login: false);
        }

        /// <summary>Job 4: the update button opens the update window.</summary>
        [Fact]
        public void Job04_UpdateDialog()
        {
            Run(f =>
            {
                Press(f, "updateButton");
                // The update window's title shows up among the recorded dialog texts.
                Assert.Contains(TestHost.Dialogs, d => d.StartsWith("ZalsaDex 업데이트"));
            }, login: false);
        }

        /// <summary>Job 5: every setting is saved (secrets encrypted), loaded back by the load button and at start.</summary>
        [Fact]
        public void Job05_Settings()
        {
            Dictionary<string, string> saved = null;
            Run(f =>
            {
                // Each entry is textbox:field. The box and the value field get the same marked
                // text, so the file check can search for it.
                var keys = new[] { "accessKeyTextBox:_accessKeyValue", "secretKeyTextBox:_secretKeyValue", "passPhraseTextBox:_passPhraseValue",
                    "telegramTokenTextBox:_tokenValue", "telegramChatIdTextBox:_chatIdValue", "approveKeyTextBox:_approveKeyValue" };
                foreach (string key in keys)
                {
                    C<TextBox>(f, key.Split(':')[0]).Text = "secret-" + key;
                    TestHost.Set(f, key.Split(':')[1], "secret-" + key);
                }
                // Minute offset for the pickers: 07:07, 07:14 and so on, so every picker differs.
                // The ninth picker would reach minute 63, and the DateTime constructor would
                // throw.
                int minute = 0;
                // Check boxes are flipped except buyTime2CheckBox, whose tick would force its
                // pickers to the whole day (Job29). Only radio buttons ending in 2 are flipped, so
                // one of each pair changes. Combo boxes take their last item.
                foreach (FieldInfo field in typeof(MainForm).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                {
                    object c = field.GetValue(f);
                    // Every numeric moves by one, downward when already at Maximum, so each
                    // differs from its default while staying in range.
                    if (c is NumericUpDown n) n.Value = n.Value < n.Maximum ? n.Value + 1 : n.Value - 1;
                    else if (c is CheckBox cb && field.Name != "buyTime2CheckBox") cb.Checked = !cb.Checked;
                    else if (c is RadioButton rb && field.Name.EndsWith("2")) rb.Checked = !rb.Checked;
                    else if (c is ComboBox co) co.SelectedIndex = co.Items.Count - 1;
                    else if (c is DateTimePicker d) d.Value = new DateTime(2010, 1, 1, 7, minute += 7, 0);
                }
                // The help toggle's question about saving is checked here. The changed tooltip
                // state is saved with the rest, since _toolTipEnabled is among the Settings keys.
                Press(f, "toolTipShowButton");
                Asked("적용을 원하시면 '설정저장' 버튼을 반드시 클릭하셔야 합니다.");
                // Snapshot taken before saving, so both the save and the later load are compared
                // against what was set.
                saved = Settings(f);
                Press(f, "saveButton");
                string file = File.ReadAllText(Constants.CONFIG_FILE_PATH);
                // None of the six marked secrets may appear as plain text in the saved file.
                foreach (string key in keys) Assert.DoesNotContain("secret-" + key, file);
                Unchanged(saved, f);

                // Two settings are changed after saving, and the load button must bring both back
                // to the snapshot.
                With(f, "onceAmountNumericUpDown", 10, "stopLossCheckBox", !C<CheckBox>(f, "stopLossCheckBox").Checked);
                Press(f, "loadButton");
                Unchanged(saved, f);
            }, login: false);
            // A second window on the same files (fresh false, no login) must load the saved
            // settings at start.
            Run(f => Unchanged(saved, f), login: false, fresh: false);
        }

        private static void Unchanged(Dictionary<string, string> saved, MainForm f)
        {
            var now = Settings(f);
            // Joins every differing setting as name, old value -> new value. Comparing that with
            // "" makes a failure list each changed setting.
            Assert.Equal("", string.Join(", ", saved.Where(kv => now[kv.Key] != kv.Value).Select(kv => kv.Key + " " + kv.Value + " -> " + now[kv.Key])));
        }

        /// <summary>The value of every setting control and key of the window, by name.</summary>
        private static Dictionary<string, string> Settings(MainForm f)
        {
            var values = new Dictionary<string, string>();
            foreach (FieldInfo field in typeof(MainForm).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                object c = field.GetValue(f);
                // Numerics go through double so 10m and 10.0m, which decimal prints differently,
                // give the same text. Pickers are compared to the minute.
                string v = c is NumericUpDown n ? ((double)n.Value).ToString() : c is CheckBox cb ? cb.Checked.ToString() : c is RadioButton rb ? rb.Checked.ToString()
                    : c is ComboBox co ? co.Text : c is DateTimePicker d ? d.Value.ToString("HH:mm") : null;
                // Fields whose names start with search are left out of the comparison.
                if (v != null && !field.Name.StartsWith("search")) values[field.Name] = v;
            }
            // The six key value fields and the tooltip flag are compared through ToString.
            foreach (string key in new[] { "_accessKeyValue", "_secretKeyValue", "_passPhraseValue", "_tokenValue", "_chatIdValue", "_approveKeyValue", "_toolTipEnabled" })
                values[key] = C<object>(f, key).ToString();
            return values;
        }

        /// <summary>Job 6: each of the six 보기 buttons shows and masks its key, keeping edits.</summary>
        [Fact]
        public void Job06_KeyShowHide()
        {
            Run(f =>
            {
                // Each entry is suffix:textbox:field stem. The button is btnView plus the suffix,
                // and the stored value is _stem plus Value.
                foreach (string key in new[] { "AccessKey:accessKeyTextBox:accessKey", "SecretKey:secretKeyTextBox:secretKey", "PassPhrase:passPhraseTextBox:passPhrase",
                    "Token:telegramTokenTextBox:token", "ChatId:telegramChatIdTextBox:chatId", "ApproveKey:approveKeyTextBox:approveKey" })
                {
                    string[] k = key.Split(':');
                    var box = C<TextBox>(f, k[1]);
                    string value = "abcdefghijklmn" + k[0], button = "btnView" + k[0];
                    box.Text = value;
                    // The first press shows the typed text and changes the caption to 숨기기.
                    Press(f, button);
                    Assert.Equal(value + " 숨기기", box.Text + " " + C<Button>(f, button).Text);
                    // The second press masks the box: read-only, with asterisks in place of the
                    // text, and the caption back to 보기.
                    Press(f, button);
                    Assert.True(box.ReadOnly && box.Text != value && box.Text.Contains("*"), k[0] + " masked: " + box.Text);
                    Assert.Equal("보기", C<Button>(f, button).Text);
                    // The third press shows the value again.
                    Press(f, button);
                    Assert.Equal(value, box.Text);
                    // An edit made while the text is shown must reach the stored field when the
                    // next press masks it.
                    box.Text = value + "2";
                    Press(f, button);
                    Assert.Equal(value + "2", C<string>(f, "_" + k[2] + "Value"));
                    // The masked text must not contain the old value.
                    Assert.DoesNotContain(value, box.Text);
                }
            }, login: false);
        }

        /// <summary>Job 7: the help button turns the tooltips off and on, with caption and border.</summary>
        [Fact]
        public void Job07_HelpOnOff()
        {
            Run(f =>
            {
                var button = C<Button>(f, "toolTipShowButton");
                button.PerformClick();
                // Off gives an inactive tooltip, an OFF caption and border 1. On again gives
                // active, ON and border 2.
                Assert.Equal("False 도움말 OFF 1", C<ToolTip>(f, "toolTip1").Active + " " + button.Text + " " + button.FlatAppearance.BorderSize);
                button.PerformClick();
                Assert.Equal("True 도움말 ON 2", C<ToolTip>(f, "toolTip1").Active + " " + button.Text + " " + button.FlatAppearance.BorderSize);
            }, login: false);
        }

        /// <summary>Job 8: auto start needs both keys; then the login starts trading.</summary>
        [Fact]
        public void Job08_AutoStart()
        {
            Run(f =>
            {
                var box = C<CheckBox>(f, "autoStartCheckBox");
                // Ticking with no keys is undone at once, and the user is asked for the secret
                // key.
                box.Checked = true;
                Assert.False(box.Checked);
                Asked("'UPBIT_SECRET_KEY'를 입력 하셔야 합니다.");
                TestHost.Set(f, "_secretKeyValue", TestHost.Secret);
                // With only the secret key set, the tick is still undone.
                box.Checked = true;
                Assert.False(box.Checked);
                TestHost.Set(f, "_accessKeyValue", TestHost.Key);
                // With both keys set it stays ticked and logs that auto start is set up.
                box.Checked = true;
                Assert.True(box.Checked);
                Assert.Contains("자동시작 설정이 완료 되었습니다.", Log(f));

                // Logging in with auto start ticked must start trading: flag set, start button
                // disabled, stop button enabled.
                Login(f);
                Assert.True(C<bool>(f, "isTrading"));
                Assert.False(C<Button>(f, "startButton").Enabled);
                Assert.True(C<Button>(f, "stopButton").Enabled);
            }, login: false, before: TestHost.Flat);
        }

        /// <summary>Job 9: a buy target found by its exact code is added with leverage, edited and deleted, in the file and the turnover grid.</summary>
        [Fact]
        public void Job09_BuyTargets()
        {
            Run(f =>
            {
                var targets = Grid(f, "buyMarketDataGridView");
                var turnover = Grid(f, "highMarketDataGridView");
                With(f, "buyItemUseCheckBox", true, "stockLeverageNumericUpDown", 7);
                // A partial code finds nothing, so the code box stays empty. Only the exact instId
                // fills it.
                C<TextBox>(f, "searchTextBox").Text = "ETH-USDT";
                Assert.Equal("", C<TextBox>(f, "stockCodeTextBox").Text);
                C<TextBox>(f, "searchTextBox").Text = Eth;
                Assert.Equal(Eth, C<TextBox>(f, "stockCodeTextBox").Text);
                Press(f, "addBuyButton");
                // One row with leverage 7. The turnover grid lists the instrument as a buy target
                // with the same leverage.
                Assert.Equal("1 7", targets.RowCount + " " + targets["매수_레버리지", 0].Value);
                int row = Row(turnover, "거래대금_종목코드", Eth);
                Assert.Equal("매수종목 7", turnover["거래대금_구분", row].Value + " " + turnover["거래대금_레버리지", row].Value);

                // Search cleared and leverage set to 1, so the edit cell must load both back.
                C<TextBox>(f, "searchTextBox").Text = "";
                With(f, "stockLeverageNumericUpDown", 1);
                ClickCell(targets, "매수_수정", 0);
                Assert.Equal(Eth, C<TextBox>(f, "searchTextBox").Text);
                Assert.Equal(7, C<NumericUpDown>(f, "stockLeverageNumericUpDown").Value);
                With(f, "stockLeverageNumericUpDown", 9);
                // Adding again with leverage 9 updates the existing row instead of adding a
                // second, and the file holds "9".
                Press(f, "addBuyButton");
                Assert.Equal("1 9", targets.RowCount + " " + targets["매수_레버리지", 0].Value);
                Assert.Equal("9", (string)JArray.Parse(File.ReadAllText(Constants.AUTO_FILE_PATH)).Single(t => (string)t["종목코드"] == Eth)["레버리지"]);

                // Delete removes the target from the grid, the file and the turnover grid.
                ClickCell(targets, "매수_삭제", 0);
                Assert.Equal(0, targets.RowCount);
                Assert.DoesNotContain(Eth, File.ReadAllText(Constants.AUTO_FILE_PATH));
                Assert.Equal(-1, Row(turnover, "거래대금_종목코드", Eth));
            });
        }

        /// <summary>Job 10: an excluded instrument is listed and kept in the file, TradingView opens for it are refused, and it can be deleted.</summary>
        [Fact]
        public void Job10_Exclusions()
        {
            Run(f =>
            {
                var grid = Grid(f, "exceptMarketDataGridView");
                // Excluded through the second search box. The row and the file must both hold SOL.
                C<TextBox>(f, "searchTextBox2").Text = Sol;
                Press(f, "exceptButton");
                Assert.Equal(Sol, grid["제외_종목코드", 0].Value);
                Assert.Contains(Sol, File.ReadAllText(Constants.AUTO_FILE_PATH));

                TestHost.Set(f, "isTrading", true);
                With(f, "autoBuyCheckBox", true, "exceptItemUseCheckBox", true);
                // The order count is taken so the check below can show the refused signal placed
                // nothing.
                int orders = TestHost.State()["orders"].Count();
                // The signal's ticker SOLUSDT.P stands for the excluded SOL swap here.
                Signal(f, "open");
                Assert.Contains("매수제외 종목으로 매수하지 않습니다.", Log(f));
                Assert.Equal(orders, TestHost.State()["orders"].Count());

                // The wait allows the row's removal to finish after the click returns.
                ClickCell(grid, "제외_삭제", 0);
                Assert.True(Wait(() => grid.RowCount == 0));
                Assert.DoesNotContain(Sol, File.ReadAllText(Constants.AUTO_FILE_PATH));
            });
        }

        /// <summary>Job 11: wrong keys refused; right keys: assets, hedge mode asked and set, account, websockets, account timer.</summary>
        [Fact]
        public void Job11_Login()
        {
            Run(f =>
            {
                // A wrong access key: the login fails, is logged and asked about, and the login
                // button stays usable.
                TestHost.Set(f, "_accessKeyValue", "wrong-key");
                TestHost.Set(f, "_secretKeyValue", TestHost.Secret);
                TestHost.Set(f, "_passPhraseValue", TestHost.Pass);
                Handler(f, "loginButton_Click");
                Assert.False(Common.isLogin);
                Assert.Contains("OKX 로그인에 실패하였습니다.", Log(f));
                Assert.True(C<Button>(f, "loginButton").Enabled);
                Asked("OKX 로그인에 실패하였습니다");

                // 포지션모드 변경을 거절하면 로그인 중단, 다시 로그인해도 자산은 한 번만
                TestHost.Set(f, "_accessKeyValue", TestHost.Key);
                // Answering No to the hedge mode question stops the login, and the exchange keeps
                // net_mode.
                TestHost.Answer = DialogResult.No;
                Handler(f, "loginButton_Click");
                TestHost.Answer = DialogResult.Yes;
                Assert.False(Common.isLogin);
                Assert.Equal("net_mode", (string)TestHost.State()["posMode"]);

                // Account refresh every 2 minutes: 2 × 60 000 gives the 120000 ms interval
                // asserted below.
                With(f, "searchAccountTermCheckBox", true, "searchAccountTermNumericUpDown", 2);
                Login(f);
                Asked("헤지모드(Hedge mode) 로 변경하시겠습니까?");
                Assert.Equal("long_short_mode", (string)TestHost.State()["posMode"]);
                var assets = Grid(f, "assetDataGridView");
                // One asset row per balance entry, and the USDT row shows the balance's eq.
                Assert.Equal(TestHost.State()["balance"].Count(), assets.RowCount);
                Assert.Equal((decimal)TestHost.State()["balance"]["USDT"]["eq"], Convert.ToDecimal(assets["자산_잔액", Row(assets, "자산_타입", "USDT")].Value));
                // Closed positions show at most 100 rows.
                Assert.Equal(Math.Min(100, TestHost.State()["history"].Count()), Grid(f, "closeListDataGridView").RowCount);
                var timer = C<System.Windows.Forms.Timer>(f, "accountTimer");
                Assert.True(timer.Enabled && timer.Interval == 120000);
            }, login: false, before: () =>
            {
                TestHost.Flat();
                TestHost.Mode("long_short_mode");
                // One XRP long is opened in hedge mode before the account is made flat and
                // switched to net mode, so the login meets net mode.
                Hold(Xrp, "long", "1", "0.6");
                TestHost.Flat();
                TestHost.Mode("net_mode");
            });
        }

        /// <summary>Job 12: the refresh button shows positions, pending orders, the available balance, closed positions and their statistics.</summary>
        [Fact]
        public void Job12_AccountRefresh()
        {
            Run(f =>
            {
                // Sets up an ETH long, a SOL limit buy at 100 under the 150 price that stays
                // pending, and an XRP short that is opened and then bought back, which closes it.
                Hold(Eth, "long", "1", "3500");
                TestHost.SetPrice(Sol, "150");
                string rest = Order(Sol, "buy", "long", "1", "limit", "100");
                Hold(Xrp, "short", "2", "0.6");
                Order(Xrp, "buy", "short", "2");
                // One refresh fills positions, pending orders, the balance, closed positions and
                // statistics.
                Handler(f, "requestButton_Click");

                var stock = Grid(f, "stockDataGridView");
                int eth = Row(stock, "잔고_종목코드", Eth);
                // The ETH long row must show size 1 and a 매입금액 of 350, read to two decimals.
                Assert.Equal("long 1 350", stock["잔고_포지션", eth].Value + " " + Convert.ToDecimal(stock["잔고_보유수량", eth].Value)
                    + " " + Convert.ToDecimal(stock["잔고_매입금액", eth].Value).ToString("0.##"));
                Assert.True(Row(Grid(f, "outstandingDataGridView"), "미체결_주문번호", rest) >= 0);
                Assert.Equal((decimal)TestHost.State()["balance"]["USDT"]["availBal"], decimal.Parse(C<Label>(f, "amountLabel1").Text));
                var history = TestHost.State()["history"].Take(100).ToList();
                Assert.Equal(history.Count, Grid(f, "closeListDataGridView").RowCount);
                var stat = Grid(f, "closeStatDataGridView");
                // The statistics count for XRP equals XRP's entries among the first 100 closed
                // positions.
                Assert.Equal(history.Count(h => (string)h["instId"] == Xrp).ToString(), stat["통계_횟수", Row(stat, "통계_종목코드", Xrp)].Value.ToString());
                // The total PnL label is the sum of realizedPnl over those entries, formatted G8.
                Assert.Equal(string.Format("{0:G8}", history.Sum(h => (decimal)h["realizedPnl"])), C<Label>(f, "totalPnlLabel").Text);
            });
        }

        /// <summary>Job 13: the market list by turnover, the BTC change label, buy targets in the turnover grid and their tickers.</summary>
        [Fact]
        public void Job13_MarketList()
        {
            Run(f =>
            {
                With(f, "buyItemUseCheckBox", true);
                // An XRP target is added to the list directly, and setupDataList rebuilds the
                // grids from it before the search.
                Common.autoConfigList.Add(new AutoConfigModel("매수종목", true, Xrp, Xrp, "3", "-"));
                TestHost.Call(f, "setupDataList");
                Handler(f, "highSearchButton_Click");

                // Expected order: USDT swaps only, sorted by 24h turnover (volCcy24h × last),
                // largest first.
                var tickers = TestHost.State()["tickers"].Where(t => ((string)t["instId"]).EndsWith("-USDT-SWAP"))
                    .OrderByDescending(t => (decimal)t["volCcy24h"] * (decimal)t["last"]).ToList();
                var grid = Grid(f, "tickerDataGridView");
                Assert.Equal(tickers.Select(t => (string)t["instId"]), Enumerable.Range(0, grid.RowCount).Select(i => (string)grid["종목_종목코드", i].Value));
                var btc = tickers.Single(t => (string)t["instId"] == Btc);
                // BTC change in percent to two decimals. For example, last 105 against open24h 100
                // gives (105 - 100) / 100 × 100 = "5.00".
                Assert.Equal(string.Format("{0:F2}", ((decimal)btc["last"] - (decimal)btc["open24h"]) / (decimal)btc["open24h"] * 100), C<Label>(f, "btcRateLabel").Text);
                var turnover = Grid(f, "highMarketDataGridView");
                Assert.Equal("매수종목", turnover["거래대금_구분", Row(turnover, "거래대금_종목코드", Xrp)].Value);

                // A price push must reach XRP's current-price cell in the turnover grid.
                TestHost.SetPrice(Xrp, "0.55");
                Assert.True(Wait(() => "0.55".Equals(turnover["거래대금_현재가", Row(turnover, "거래대금_종목코드", Xrp)].Value?.ToString())));
            });
        }

        /// <summary>Job 14: ticker pushes value the holdings and update the BTC label.</summary>
        [Fact]
        public void Job14_LiveTickers()
        {
            Run(f =>
            {
                var stock = Grid(f, "stockDataGridView");
                // A pushed ETH price must reach the holding's current-price cell. The return and
                // value cells follow from the same push.
                TestHost.SetPrice(Eth, "3850");
                Assert.True(Wait(() => "3850".Equals(stock["잔고_현재가", Row(stock, "잔고_종목코드", Eth)].Value?.ToString())), "holding valued");
                int row = Row(stock, "잔고_종목코드", Eth);
                Assert.Equal("100.00 385", stock["잔고_수익률", row].Value + " " + Convert.ToDecimal(stock["잔고_평가금액", row].Value).ToString("0.##"));

                // A pushed BTC price must bring the change label to 5.00.
                TestHost.SetPrice(Btc, "67200");
                Assert.True(Wait(() => C<Label>(f, "btcRateLabel").Text == "5.00"), "BTC label " + C<Label>(f, "btcRateLabel").Text);
            }, before: () =>
            {
                // BTC is priced and an ETH long opened before login, so the window loads the
                // holding.
                TestHost.SetPrice(Btc, "65000");
                Hold(Eth, "long", "1", "3500");
            });
        }

        /// <summary>Job 15: while trading, a ticker push that reaches the stop loss sells the holding.</summary>
        [Fact]
        public void Job15_RulesOnTicks()
        {
            Run(f =>
            {
                // Stop loss at -5 with auto sell on, and trading switched on so ticker pushes are
                // checked against it.
                With(f, "autoSellAllCheckBox", true, "stopLossCheckBox", true, "stopLossNumericUpDown", -5);
                TestHost.Set(f, "isTrading", true);
                // At 3490 the stop must not trigger, so the position is still 1 after 500 ms. At
                // 3479 it must close the position and log the stop-loss sell.
                TestHost.SetPrice(Eth, "3490");
                TestHost.Pump(() => false, 500);
                Assert.Equal("1", Pos(Eth, "long"));
                TestHost.SetPrice(Eth, "3479");
                Assert.True(Wait(() => Position(Eth, "long") == null), Log(f));
                Assert.Contains("매도주문(손실제한)", Log(f));
            }, before: () => Hold(Eth, "long", "1", "3500"));
        }

        /// <summary>Job 16: start and stop set the flag and buttons; with a key the relay is reached, refuses it, and trading stops.</summary>
        [Fact]
        public void Job16_StartStop()
        {
            Run(f =>
            {
                // Trading flag, start button enabled and stop button enabled, joined into one
                // string.
                string Buttons() => C<bool>(f, "isTrading") + " " + C<Button>(f, "startButton").Enabled + " " + C<Button>(f, "stopButton").Enabled;
                Handler(f, "startButton_Click");
                Assert.Equal("True False True", Buttons());
                Handler(f, "stopButton_Click");
                Assert.Equal("False True False", Buttons());
                Assert.Contains("자동매매가 중지되었습니다.", Log(f));

                // A unique key, so the member record the window loads can be recognised as this
                // test's.
                string key = "job16-" + Guid.NewGuid().ToString("N");
                TestHost.Set(f, "_approveKeyValue", key);
                TestHost.Idle(f);
                // Waits until the window's member record carries the key.
                Assert.True(Wait(() => C<MemberModel>(f, "USER_MEMBER").approveKey == key));
                Handler(f, "startButton_Click");
                Assert.True(C<bool>(f, "isTrading"));
                // Starting with a key shows the relay as connecting. The relay then refuses the
                // key, the refusal is logged and trading stops.
                Assert.Equal("망고 연결중...", C<ToolStripStatusLabel>(f, "mangoStatusLabel").Text);
                Logged(f, "망고트레이딩 인증키가 유효하지 않습니다.\n인증키를 확인해 주세요.\n접속을 종료합니다.");
                Assert.False(C<bool>(f, "isTrading") || C<Button>(f, "stopButton").Enabled);
            });
        }

        /// <summary>Job 17: relay control messages; an open signal buys, a repeated one is skipped, a close signal sells the position.</summary>
        [Fact]
        public void Job17_TradingViewSignals()
        {
            Run(f =>
            {
                // A relay control message updates the relay status label.
                f.Ws_OnMessageTradingView("{\"type\":\"CONNECT_SUCCESS\"}");
                Assert.Equal("망고 연결됨", C<ToolStripStatusLabel>(f, "mangoStatusLabel").Text);

                TestHost.Set(f, "isTrading", true);
                With(f, "autoBuyCheckBox", true, "autoSellCheckBox", true, "onceAmountNumericUpDown", 100);
                // A fixed timenow lets the same signal be sent twice. The first opens the SOL long
                // and lists the ticker in the signal grid.
                Signal(f, "open", timenow: "job17-open");
                Assert.Equal("0.66", Pos(Sol, "long"));
                Assert.Equal("SOLUSDT.P", Grid(f, "tradingViewGridView")["tradingview_ticker", 0].Value);
                // The repeat is logged as already handled and leaves the position unchanged.
                Signal(f, "open", timenow: "job17-open");
                Assert.Contains("이미 처리한 신호입니다.", Log(f));
                Assert.Equal("0.66", Pos(Sol, "long"));

                // A close signal with a new timenow closes the long.
                Signal(f, "close");
                Assert.Null(Position(Sol, "long"));
            }, before: () => TestHost.SetPrice(Sol, "150"));
        }

        /// <summary>Job 18: a fill pushed on the private websocket is logged in the auto-trade grid and the account is refreshed.</summary>
        [Fact]
        public void Job18_OrderStream()
        {
            Run(f =>
            {
                TestHost.Pump(() => false, 3500);
                // The fill is made at the exchange, not through the window, so it can reach the
                // grid only through the private websocket push.
                Hold(Eth, "long", "1", "3500");
                var auto = Grid(f, "autoDataGridView");
                Assert.True(Wait(() => Row(auto, "자동_구분", "매수체결(long)") >= 0), Log(f));
                Assert.Equal(Eth, auto["자동_종목코드", Row(auto, "자동_구분", "매수체결(long)")].Value);
                Assert.True(Wait(() => Row(Grid(f, "stockDataGridView"), "잔고_종목코드", Eth) >= 0));
            });
        }

        /// <summary>Job 19: the positions grid's Open and Close cells order after a confirmation; the 매도제외 tick is saved.</summary>
        [Fact]
        public void Job19_ManualOpenClose()
        {
            Run(f =>
            {
                var stock = Grid(f, "stockDataGridView");
                // Ticking 매도제외 sets the flag on the ETH order record and saves it to the order
                // file.
                Exclude(f, Eth);
                Assert.True(Common.orderList.Single(o => o.종목코드 == Eth).매도제외);
                Assert.Contains("\"매도제외\":true", File.ReadAllText(Constants.ORDER_FILE_PATH));

                With(f, "onceAmountNumericUpDown", 100);
                // With 100 per order, the Open cell asks for confirmation and adds to the long:
                // the 1 held becomes 1.28.
                ClickCell(stock, "잔고_매수", Row(stock, "잔고_종목코드", Eth));
                Asked("수동매수(Open)");
                Assert.Equal("1.28", Pos(Eth, "long"));

                // 숏을 청산해도 같은 종목 롱의 주문기록은 그대로
                Hold(Eth, "short", "1", "3500");
                // requestPositions refreshes the grid so the new short gets its own row. Its close
                // cell is found by position side.
                TestHost.Call(f, "requestPositions");
                ClickCell(stock, "잔고_매도", Row(stock, "잔고_포지션", "short"));
                Assert.Null(Position(Eth, "short"));
                Assert.Equal("1.28", Common.orderList.Single(o => o.종목코드 == Eth && o.포지션 == "long").매매가능수량);

                // Answering No to the close question leaves the long as it is. The Yes that
                // follows closes it.
                TestHost.Answer = DialogResult.No;
                ClickCell(stock, "잔고_매도", Row(stock, "잔고_종목코드", Eth));
                Assert.Equal("1.28", Pos(Eth, "long"));
                TestHost.Answer = DialogResult.Yes;
                ClickCell(stock, "잔고_매도", Row(stock, "잔고_종목코드", Eth));
                Assert.Null(Position(Eth, "long"));
            }, before: () => Hold(Eth, "long", "1", "3500"));
        }

        /// <summary>Job 20: the pending grid's first cell cancels the order at the exchange and removes the row.</summary>
        [Fact]
        public void Job20_CancelPending()
        {
            string ordId = null;
            Run(f =>
            {
                var pending = Grid(f, "outstandingDataGridView");
                // This column reacts to OnCellClick, not content click, so that raise method is
                // passed.
                ClickCell(pending, "미체결_주문취소", Row(pending, "미체결_주문번호", ordId), "OnCellClick");
                // The row leaves the grid, the order is canceled at the exchange and the cancel is
                // logged.
                Assert.Equal(-1, Row(pending, "미체결_주문번호", ordId));
                Assert.Equal("canceled", State(ordId));
                Assert.Contains("수동주문취소가 성공하였습니다.", Log(f));
            }, before: () =>
            {
                // A limit buy at 100 under the 150 price stays pending and is loaded at login.
                TestHost.SetPrice(Sol, "150");
                ordId = Order(Sol, "buy", "long", "1", "limit", "100");
            });
        }

        /// <summary>Job 21: after a confirmation, the set share of every holding not excluded is sold.</summary>
        [Fact]
        public void Job21_SellAllByPercent()
        {
            Run(f =>
            {
                // XRP is excluded, then 50% of every other holding is sold after the question: 2
                // ETH long becomes 1, 2 SOL short becomes 1, and XRP stays at 2.
                Exclude(f, Xrp);
                With(f, "allSellNumericUpDown", 50);
                Press(f, "allSellStockButton");
                Asked("보유자산의 전체종목을 50% 매도하시겠습니까?");
                Assert.Equal("1 1 2", Pos(Eth, "long") + " " + Pos(Sol, "short") + " " + Pos(Xrp, "long"));
            }, before: () =>
            {
                Hold(Eth, "long", "2", "3500");
                Hold(Sol, "short", "2", "150");
                Hold(Xrp, "long", "2", "0.6");
            });
        }

        /// <summary>
        /// Job 22: each second the clock and totals; every fifth second a holding past its time is
        /// closed and a stale buy is cancelled and the same quantity bought at market; at the daily
        /// close time every holding is sold and open buys are cancelled.
        /// </summary>
        [Fact]
        public void Job22_ClockTasks()
        {
            string stale = null;
            Run(f =>
            {
                TestHost.Set(f, "isTrading", true);
                // timerLabel is a Button whose text is the clock. It must match the current time,
                // formatted to the second.
                Assert.True(Wait(() => C<Button>(f, "timerLabel").Text == DateTime.Now.ToString("MM-dd(ddd) HH:mm:ss")));
                // amountLabel3 must come to a total of 150.
                Assert.True(Wait(() => decimal.TryParse(C<Label>(f, "amountLabel3").Text, out decimal total) && total == 150), C<Label>(f, "amountLabel3").Text);
                // Orders are counted now, so later checks look only at orders made after this
                // point.
                int orders = TestHost.State()["orders"].Count();

                // Zero seconds for both the holding time and the buy wait, with direct re-buy on,
                // so both tasks apply at the next five-second check.
                With(f, "timeSellCheckBox", true, "timeSellNumericUpDown", 0, "buyCancelCheckBox", true, "buyWaitSecondNumericUpDown", 0, "buyCancelDirectCheckBox", true);
                Handler(f, "requestButton_Click");
                // 7 s covers one five-second cycle with a margin. In that time the SOL long must
                // be closed.
                Assert.True(Wait(() => Position(Sol, "long") == null, 7000), "time close " + Log(f));
                // A new ETH market order must appear, placed after the stale limit buy.
                Assert.True(Wait(() => TestHost.State()["orders"].Skip(orders).Any(o => (string)o["instId"] == Eth && (string)o["ordType"] == "market"), 7000), "stale buy " + Log(f));
                // Both tasks are switched off so they do not act on the setup that follows.
                With(f, "timeSellCheckBox", false, "buyCancelCheckBox", false);
                Assert.Equal("canceled", State(stale));
                // The only new ETH order must be the market buy long of the same size, 1.
                Assert.Equal("buy long 1", string.Join(",", TestHost.State()["orders"].Skip(orders).Where(o => (string)o["instId"] == Eth)
                    .Select(o => o["side"] + " " + o["posSide"] + " " + o["sz"])));

                // A pending XRP limit buy and a SOL long are set up for the daily close to clear.
                string rest = Order(Xrp, "buy", "long", "1", "limit", "0.3");
                Hold(Sol, "long", "1", "150");
                Handler(f, "requestButton_Click");
                // After second 50, the test waits up to 11 s into the next minute, so the picker
                // set to now and the 8 s wait below fall within one minute.
                if (DateTime.Now.Second >= 50) Wait(() => DateTime.Now.Second < 10, 11000);
                // The daily close time is set to now and then ticked. Every position must be sold
                // and every pending order canceled.
                C<DateTimePicker>(f, "allSellDateTimePicker").Value = DateTime.Now;
                With(f, "allSellCheckBox", true);
                Assert.True(Wait(() => !TestHost.State()["positions"].Any() && !TestHost.State()["pendingOrders"].Any(), 8000), "daily close " + Log(f));
                Assert.Equal("canceled", State(rest));
            }, before: () =>
            {
                TestHost.SetPrice(Eth, "3500");
                TestHost.SetPrice(Xrp, "0.6");
                stale = Order(Eth, "buy", "long", "1", "limit", "3000");
                Hold(Sol, "long", "1", "150");
            });
        }

        /// <summary>Job 23: reset clears the log and the grids and refreshes the account.</summary>
        [Fact]
        public void Job23_Reset()
        {
            Run(f =>
            {
                Grid(f, "autoDataGridView").Rows.Add();
                // Rows are put in both grids: an auto-trade row directly and a signal row through
                // a signal. An ETH long is then opened.
                Signal(f, "open", exchange: "BINANCE");
                Hold(Eth, "long", "1", "3500");
                Press(f, "buyResetButton");
                // Reset empties both grids, replaces the log with the reset line so the login line
                // is gone, and refreshes the account, which lists the ETH long.
                Assert.Equal(0, Grid(f, "autoDataGridView").RowCount + Grid(f, "tradingViewGridView").RowCount);
                Assert.DoesNotContain("OKX 로그인되었습니다.", Log(f));
                Assert.Contains("메시지로그가 리셋 되었습니다.", Log(f));
                Assert.True(Row(Grid(f, "stockDataGridView"), "잔고_종목코드", Eth) >= 0);
            });
        }

        /// <summary>Job 24: with Telegram on, login, orders and signals are sent; a refusal is logged; off sends nothing.</summary>
        [Fact]
        public void Job24_Telegram()
        {
            string chat = "job24-" + Guid.NewGuid().ToString("N");
            Run(f =>
            {
                // Telegram is ticked and the token and chat set before login, so the login itself
                // is reported.
                With(f, "telegramCheckBox", true);
                TestHost.Set(f, "_tokenValue", TestHost.Token);
                TestHost.Set(f, "_chatIdValue", chat);
                Login(f);
                Assert.True(Wait(() => Sent(chat, "OKX에 로그인되었습니다.")));

                TestHost.Set(f, "isTrading", true);
                With(f, "autoBuyCheckBox", true, "onceAmountNumericUpDown", 100);
                Signal(f, "open");
                Assert.True(Wait(() => Sent(chat, "[구분]트레이딩뷰 신호수신") && Sent(chat, "[구분]매수주문(트레이딩뷰)")));

                // A wrong token makes sending fail, and the failure is logged after the next
                // signal.
                TestHost.Set(f, "_tokenValue", "wrong-token");
                Signal(f, "open", exchange: "BINANCE");
                Logged(f, "텔레그램 메시지 전송에 실패하였습니다.");

                TestHost.Set(f, "_tokenValue", TestHost.Token);
                With(f, "telegramCheckBox", false);
                // With Telegram off, the recorded message count must not change over the 500 ms
                // after a signal.
                int sent = TestHost.Telegram().Count;
                Signal(f, "open", exchange: "BINANCE");
                TestHost.Pump(() => false, 500);
                Assert.Equal(sent, TestHost.Telegram().Count);
            }, login: false, before: () =>
            {
                TestHost.Flat();
                TestHost.Mode("long_short_mode");
                TestHost.SetPrice(Sol, "150");
            });
        }

        /// <summary>Job 25: closing the window saves the order records; the exit button asks, saves, exits and says so on Telegram.</summary>
        [Fact]
        public void Job25_Exit()
        {
            string chat = "job25-" + Guid.NewGuid().ToString("N");
            // A record marked 매도제외 that must end up in the order file.
            var record = new OrderModel { 종목코드 = Eth, 포지션 = "long", 매매가능수량 = "1", 매도제외 = true };
            Run(f =>
            {
                Common.orderList = new List<OrderModel> { record };
                // The file is deleted so that only the save on close can recreate it.
                File.Delete(Constants.ORDER_FILE_PATH);
                f.Close();
                Assert.Contains(Eth, File.ReadAllText(Constants.ORDER_FILE_PATH));
            }, login: false);
            Run(f =>
            {
                With(f, "telegramCheckBox", true);
                TestHost.Set(f, "_tokenValue", TestHost.Token);
                TestHost.Set(f, "_chatIdValue", chat);
                // Answering No to the exit question keeps the window open.
                TestHost.Answer = DialogResult.No;
                Press(f, "exitButton");
                Assert.Contains(TestHost.Dialogs, d => d.Contains("자동매매 프로그램을 종료하시겠습니까?"));
                Assert.True(f.Visible);

                // no pumping after the exit: the loop must see its end
                TestHost.Answer = DialogResult.Yes;
                Common.orderList = new List<OrderModel> { record };
                File.Delete(Constants.ORDER_FILE_PATH);
                Press(f, "exitButton");
                // After Yes the window is disposed and the order file has been written again.
                Assert.True(f.IsDisposed);
                Assert.Contains(Eth, File.ReadAllText(Constants.ORDER_FILE_PATH));
            }, login: false);
            // Checked after Run returns, because the exit message can reach Telegram after the
            // window is gone.
            Assert.True(Wait(() => Sent(chat, "자동매매 프로그램이 종료되었습니다.")));
        }

        /// <summary>Job 26: the OKX light turns green at login and blinks, the relay light blinks blue when connected, the spinner turns while shown.</summary>
        [Fact]
        public void Job26_StatusLights()
        {
            Run(f =>
            {
                void Blinks(ToolStripStatusLabel light, string bright)
                {
                    // The bright image and its Dim counterpart, read by field name.
                    var images = new[] { C<Bitmap>(f, bright), C<Bitmap>(f, bright + "Dim") };
                    // Two ticks must show two different images, both from that pair.
                    Tick(f, "blinkTimer");
                    Image first = light.Image;
                    Tick(f, "blinkTimer");
                    Assert.True(images.Contains(first) && images.Contains(light.Image) && first != light.Image, bright + " blinks");
                }
                var okx = C<ToolStripStatusLabel>(f, "connectionStatusLabel");
                // Red before login; green and blinking once logged in.
                Assert.Same(C<Bitmap>(f, "_imgRed"), okx.Image);
                Login(f);
                Assert.Equal("OKX 연결됨", okx.Text);
                Blinks(okx, "_imgGreen");
                // The relay light blinks blue once the relay reports it is connected.
                f.Ws_OnMessageTradingView("{\"type\":\"CONNECT_SUCCESS\"}");
                Blinks(C<ToolStripStatusLabel>(f, "mangoStatusLabel"), "_imgBlue");

                var spinner = C<PictureBox>(f, "loadingPictureBox");
                // While shown, the spinner's frame must change. After it is hidden and 200 ms have
                // passed, the frame must stay the same for 300 ms.
                spinner.Show();
                Assert.True(Wait(() => spinner.Image != null));
                Image frame = spinner.Image;
                Assert.True(Wait(() => spinner.Image != frame), "turns");
                spinner.Hide();
                TestHost.Pump(() => false, 200);
                frame = spinner.Image;
                TestHost.Pump(() => false, 300);
                Assert.Same(frame, spinner.Image);
            }, login: false, before: TestHost.Flat);
        }

        /// <summary>
        /// Job 27: the socket timer pings both websockets and connects a closed one again at once (its
        /// login timestamp dot-decimal under a comma locale), and its fills arrive again; a socket
        /// dropped by an error is connected again once by its own loop, not a second time by a ping.
        /// </summary>
        [Fact]
        public void Job27_KeepAlive()
        {
            Run(f =>
            {
                var api = C<OkxAPI>(f, "okxApi");
                var pub = Socket(api, "publicWebSocket");
                // The window runs for 3.5 s before the private socket is closed.
                TestHost.Pump(() => false, 3500);
                var dropped = Socket(api, "privateWebSocket");
                // Closed normally from the client side, then awaited until its state is Closed.
                dropped.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                Assert.True(Wait(() => dropped.State == WebSocketState.Closed));
                var culture = Thread.CurrentThread.CurrentCulture;
                // Under de-DE the decimal separator is a comma. The reconnect started by the tick
                // must still succeed, which needs its login timestamp written dot-decimal.
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try { Tick(f, "socketTimer"); }
                finally { Thread.CurrentThread.CurrentCulture = culture; }
                // A new ClientWebSocket must replace the closed one and open, while the public
                // socket stays the same object.
                Assert.True(Wait(() => Socket(api, "privateWebSocket") != dropped && Socket(api, "privateWebSocket").State == WebSocketState.Open));
                Assert.Same(pub, Socket(api, "publicWebSocket"));
                Assert.Equal(WebSocketState.Open, pub.State);
                TestHost.Pump(() => false, 500);
                // A fill made after the reconnect must still reach the auto-trade grid.
                Hold(Eth, "long", "1", "3500");
                Assert.True(Wait(() => Row(Grid(f, "autoDataGridView"), "자동_구분", "매수체결(long)") >= 0, 2000), "fill after the reconnect");

                // The exchange's socket count before both sockets are aborted.
                int sockets = (int)TestHost.State()["sockets"];
                Socket(api, "publicWebSocket").Abort();
                Socket(api, "privateWebSocket").Abort();
                // Each aborted socket's own loop reconnects it once. The timer tick and 4 s of
                // pumping must not add a second connection, so the count returns to its earlier
                // value.
                Tick(f, "socketTimer");
                TestHost.Pump(() => false, 4000);
                Assert.True(Wait(() => (int)TestHost.State()["sockets"] == sockets, 2000), "sockets " + TestHost.State()["sockets"] + " of " + sockets);
                Assert.True(Socket(api, "publicWebSocket").State == WebSocketState.Open && Socket(api, "privateWebSocket").State == WebSocketState.Open);
            });
        }

        /// <summary>Job 28: the market grid's 종목추가 cell adds a buy target; the turnover grid's Open cell buys it, with its leverage, after a confirmation.</summary>
        [Fact]
        public void Job28_GridButtons()
        {
            Run(f =>
            {
                // 100 per order and leverage 4 are set in the window.
                With(f, "buyItemUseCheckBox", true, "onceAmountNumericUpDown", 100, "stockLeverageNumericUpDown", 4);
                Handler(f, "highSearchButton_Click");
                var market = Grid(f, "tickerDataGridView");
                // The 종목추가 cell on XRP's market row adds XRP as a buy target, in the grid and in
                // the file.
                ClickCell(market, "종목_종목추가", Row(market, "종목_종목코드", Xrp));
                Assert.Equal(Xrp, Grid(f, "buyMarketDataGridView")["매수_종목코드", 0].Value);
                Assert.Contains(Xrp, File.ReadAllText(Constants.AUTO_FILE_PATH));

                var turnover = Grid(f, "highMarketDataGridView");
                // Open on XRP's turnover row asks for confirmation and buys. The order carries
                // lever 4 from the window, not the 10 set at the exchange.
                ClickCell(turnover, "거래대금_매수", Row(turnover, "거래대금_종목코드", Xrp));
                Asked("수동매수(Open)");
                Assert.Equal("1.66", Pos(Xrp, "long"));
                Assert.Equal("4", (string)TestHost.State()["orders"].Last()["lever"]);
            }, before: () =>
            {
                TestHost.SetPrice(Xrp, "0.6");
                // Leverage 10 is set at the exchange beforehand, so lever 4 on the order shows the
                // window's setting was applied.
                TestHost.Api.setLeverage(JsonConvert.SerializeObject(new { instId = Xrp, lever = "10", mgnMode = "isolated", posSide = "long" }));
            });
        }

        /// <summary>Job 29: the whole-day tick sets the buy window to 00:00-23:59 and locks the pickers; unticking unlocks them.</summary>
        [Fact]
        public void Job29_BuyWindow()
        {
            Run(f =>
            {
                var from = C<DateTimePicker>(f, "buyTime2Picker1");
                var to = C<DateTimePicker>(f, "buyTime2Picker2");
                // Values other than the whole day are set first, so the tick has to change them.
                from.Value = new DateTime(2010, 1, 1, 9, 0, 0);
                to.Value = new DateTime(2010, 1, 1, 10, 0, 0);
                With(f, "buyTime2CheckBox", true);
                // Ticked, the pickers show 00:00 to 23:59 and both are disabled. Unticked, both
                // are enabled again.
                Assert.Equal("00:00-23:59 False", from.Value.ToString("HH:mm") + "-" + to.Value.ToString("HH:mm") + " " + (from.Enabled || to.Enabled));
                With(f, "buyTime2CheckBox", false);
                Assert.True(from.Enabled && to.Enabled);
            }, login: false);
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalsaDex.Tests
{
    /// <summary>
    /// Starts the stand-in of stubs/ once for the run, points the program's host settings at it and
    /// gives the program a temporary home, so its profile folder is a fresh one. The stand-in's
    /// licence host names 1.3.0 as the newest version, newer than the program's 1.2.5.
    /// </summary>
    public static class TestHost
    {
        public const string Key = "stub-key", Secret = "stub-secret", Pass = "stub-pass", Token = "stub-token";
        public static readonly string Url;
        private static readonly Process stub;
        private static readonly HttpClient http = new HttpClient();

        static TestHost()
        {
            string home = Path.Combine(Path.GetTempPath(), "zalsadex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;

            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            stub = Process.Start(new ProcessStartInfo("dotnet",
                $"{Path.Combine(root, "stubs", "bin", "Debug", "net10.0", "Stubs.dll")} --urls {Url} --Okx:PosMode=net_mode --License:AppVersion=1.3.0 --Stub:ParentPid={Process.GetCurrentProcess().Id}")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            stub.OutputDataReceived += (s, e) => { };
            stub.ErrorDataReceived += (s, e) => { };
            stub.BeginOutputReadLine();
            stub.BeginErrorReadLine();

            // Constants reads these once, when it is first touched; a test may touch it before this
            // class, so its fields are set here as well.
            foreach (var setting in new[] { "OKX_URL:OKX_REST_URL:" + Url, "OKX_WS_URL:OKX_WS_URL:" + Url.Replace("http", "ws"),
                "TELEGRAM_URL:TELEGRAM_URL:" + Url, "LICENSE_URL:LICENSE_URL:" + Url, "RELAY_URL:RELAY_URL:" + Url.Replace("http", "ws") + "/relay" })
            {
                string[] p = setting.Split(new[] { ':' }, 3);
                Environment.SetEnvironmentVariable("ZALSADEX_" + p[0], p[2]);
                typeof(Constants).GetField(p[1]).SetValue(null, p[2]);
            }

            for (int i = 0; i < 200; i++)
            {
                try { http.GetStringAsync(Url + "/stub/state").Wait(); break; }
                catch (Exception) { Thread.Sleep(100); }
            }
            Constants.ProfileIndex = 1;
            Constants.InitProfileDir();
            Api = new OkxAPI(Key, Secret, Pass);
        }

        /// <summary>The program's own OKX client on the stand-in, for setting up and clearing the account.</summary>
        public static readonly OkxAPI Api;

        /// <summary>Cancels every pending order and closes every position at the stand-in.</summary>
        public static void Flat()
        {
            foreach (var o in State()["pendingOrders"])
                Api.setCancelOrder(JsonConvert.SerializeObject(new { instId = (string)o["instId"], ordId = (string)o["ordId"] }));
            foreach (var p in State()["positions"])
                Api.setPlaceOrder(JsonConvert.SerializeObject(new { instId = (string)p["instId"], tdMode = (string)p["mgnMode"],
                    side = (string)p["posSide"] == "long" ? "sell" : "buy", posSide = (string)p["posSide"], ordType = "market", sz = (string)p["availPos"] }));
        }

        /// <summary>Puts the stand-in's account in the position mode (it must be flat) and gives the old one.</summary>
        public static string Mode(string mode)
        {
            string old = (string)State()["posMode"];
            if (old != mode) Api.setPositionMode("{\"posMode\":\"" + mode + "\"}");
            return old;
        }

        /// <summary>The stand-in's state: balance, positions, pending orders, history, orders.</summary>
        public static JObject State() => JObject.Parse(http.GetStringAsync(Url + "/stub/state").Result);

        public static JArray Telegram() => JArray.Parse(http.GetStringAsync(Url + "/stub/telegram").Result);

        public static void SetPrice(string instId, string last)
        {
            var body = new StringContent("{\"instId\":\"" + instId + "\",\"last\":\"" + last + "\"}", System.Text.Encoding.UTF8, "application/json");
            http.PostAsync(Url + "/stub/price", body).Result.EnsureSuccessStatusCode();
        }

        /// <summary>Runs the message loop until the condition holds or the time is up.</summary>
        public static bool Pump(Func<bool> until, int ms = 5000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                if (until()) return true;
                Thread.Sleep(20);
            }
            Application.DoEvents();
            return until();
        }

        /// <summary>
        /// Answers every message box that opens on this thread with the given result, and records
        /// its text in Dialogs.
        /// </summary>
        public static readonly System.Collections.Generic.List<string> Dialogs = new System.Collections.Generic.List<string>();
        [ThreadStatic] private static System.Windows.Forms.Timer answerTimer;
        public static DialogResult Answer = DialogResult.Yes;

        public static void AnswerDialogs(DialogResult result)
        {
            Answer = result;
            if (answerTimer != null) return;
            answerTimer = new System.Windows.Forms.Timer { Interval = 50 };
            answerTimer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.Modal && !(f is MainForm))
                    {
                        Dialogs.Add(f.Text + " " + f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f));
                        f.DialogResult = Answer;
                    }
                }
            };
            answerTimer.Start();
        }

        /// <summary>
        /// A main window built the way Program.Main builds it. Its start-up work (Application_Idle,
        /// which Program.Main's loop runs once at the first idle) waits for Idle(form), so it never
        /// fires in a later message loop, after the form is gone.
        /// </summary>
        public static MainForm NewForm()
        {
            AnswerDialogs(Answer);
            var form = new MainForm();
            Application.Idle -= IdleHandler(form);
            form.Show();
            Pump(() => false, 300);
            return form;
        }

        /// <summary>Runs the form's start-up work of the first idle: licence check, version check, lists.</summary>
        public static void Idle(MainForm form) => IdleHandler(form)(null, EventArgs.Empty);

        private static EventHandler IdleHandler(MainForm form) => (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), form,
            typeof(MainForm).GetMethod("Application_Idle", BindingFlags.Instance | BindingFlags.NonPublic));

        /// <summary>
        /// Runs the body inside a message loop, as the program's handlers run under Program.Main,
        /// so Application.MessageLoop holds: Application.Run on the given main window (as
        /// Program.Main runs it) or on a small hidden one. The loop ends when the body returns. Once
        /// the body has closed the loop's window (e.g. by Application.Exit) it must not Pump: under
        /// Mono a nested loop can take the quit message and the outer loop then never ends.
        /// </summary>
        public static void InLoop(Action body, Form main = null)
        {
            AnswerDialogs(Answer);
            Exception error = null;
            bool ran = false;
            var host = main ?? new Form { ShowInTaskbar = false, FormBorderStyle = FormBorderStyle.None, Size = new System.Drawing.Size(1, 1) };
            var start = new System.Windows.Forms.Timer { Interval = 1 };
            start.Tick += (s, e) =>
            {
                start.Stop();
                ran = true;
                try { body(); }
                catch (Exception ex) { error = ex; }
                if (!host.IsDisposed) host.Close();
            };
            start.Start();
            Application.Run(host);
            start.Dispose();
            if (main == null) host.Dispose();
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            if (!ran) throw new InvalidOperationException("The message loop ended before the body ran.");
        }

        public static object Call(object target, string name, params object[] args)
        {
            var m = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        public static T Get<T>(object target, string name)
        {
            var t = target.GetType();
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
            if (f != null) return (T)f.GetValue(target);
            return (T)t.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(target, value);
        }
    }
}

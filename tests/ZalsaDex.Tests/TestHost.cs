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
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalsaDex.Tests
{
    /// <summary>
    /// Starts the stand-in of stubs/ once for the run, points the program's host settings at it and
    /// gives the program a temporary home, so its profile folder is a fresh one.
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
                $"{Path.Combine(root, "stubs", "bin", "Debug", "net10.0", "Stubs.dll")} --urls {Url} --Okx:PosMode=net_mode --Stub:ParentPid={Process.GetCurrentProcess().Id}")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            stub.OutputDataReceived += (s, e) => { };
            stub.ErrorDataReceived += (s, e) => { };
            stub.BeginOutputReadLine();
            stub.BeginErrorReadLine();

            Environment.SetEnvironmentVariable("ZALSADEX_OKX_URL", Url);
            Environment.SetEnvironmentVariable("ZALSADEX_OKX_WS_URL", Url.Replace("http", "ws"));
            Environment.SetEnvironmentVariable("ZALSADEX_TELEGRAM_URL", Url);
            Environment.SetEnvironmentVariable("ZALSADEX_LICENSE_URL", Url);
            Environment.SetEnvironmentVariable("ZALSADEX_RELAY_URL", Url.Replace("http", "ws") + "/relay");

            for (int i = 0; i < 200; i++)
            {
                try { http.GetStringAsync(Url + "/stub/state").Wait(); break; }
                catch (Exception) { Thread.Sleep(100); }
            }
            Constants.ProfileIndex = 1;
            Constants.InitProfileDir();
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
        private static System.Windows.Forms.Timer answerTimer;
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

        /// <summary>A main window built the way Program.Main builds it.</summary>
        public static MainForm NewForm()
        {
            AnswerDialogs(Answer);
            var form = new MainForm();
            form.Show();
            Pump(() => false, 300);
            return form;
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

/*
 * Drives MainForm end to end against a local PanelServer.Server on a free loopback port. The
 * constructor gives each test a fresh panel with one valid PIN and a temporary reports folder, and
 * points the static Program.Api at it. The form runs on its own UI thread. Tests reach its private
 * controls by reflection, change them only through Invoke, and poll labels until the background
 * work updates them. Because Program.Api is static, these tests rely on the assembly-wide setting
 * that turns off parallel test runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Xunit;

namespace SelmeLia.Tests
{
    // The PIN → scan → upload flow against the panel stand-in (stubs/PanelServer) on loopback.
    public class FlowTests : IDisposable
    {
        readonly string reports = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly PanelServer.Server panel;

        /// <summary>
        /// xUnit builds a new instance for each test, so the single-use PIN below is unspent when
        /// every test starts.
        /// </summary>
        public FlowTests()
        {
            int port = FreePort();
            panel = new PanelServer.Server(port, new[] { "ZWN-111111" }, "Deneme Sunucusu", reports);
            panel.Start();
            Program.Api = "http://127.0.0.1:" + port;
        }

        public void Dispose() { panel.Stop(); if (Directory.Exists(reports)) Directory.Delete(reports, true); }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, which is released at once; tests either
        /// start the panel on it or leave it closed to get a refused connection.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port;
        }

        // Runs MainForm as Program does, on its own STA thread with a message loop.
        static MainForm Open()
        {
            MainForm form = null; var shown = new ManualResetEvent(false);
            var t = new Thread(() => { form = new MainForm(); form.Shown += (s, e) => shown.Set(); Application.Run(form); }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA); t.Start();
            // Waits up to 30 seconds for Shown, so the window handle exists before any Invoke
            // call.
            Assert.True(shown.WaitOne(30000));
            return form;
        }

        /// <summary>
        /// Reads a private instance field by name, so renaming a control in MainForm breaks these
        /// tests only at run time.
        /// </summary>
        static T Field<T>(MainForm f, string name) { return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f); }

        static string Ui(MainForm f, Func<string> read) { return (string)f.Invoke(read); }

        static void Click(MainForm f, string pin, bool agree)
        {
            // All three changes run in one Invoke on the UI thread, so the click sees the new text
            // and checkbox state.
            f.Invoke((Action)(() => { Field<TextBox>(f, "pinBox").Text = pin; Field<CheckBox>(f, "agree").Checked = agree; Field<Button>(f, "startBtn").PerformClick(); }));
        }

        static string WaitFor(MainForm f, Func<string> read, int seconds)
        {
            // Polls every 100 ms; returning "" on timeout lets the caller's assertion fail with
            // the observed value instead of hanging.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                string s = Ui(f, read);
                if (!string.IsNullOrEmpty(s)) return s;
            }
            return "";
        }

        [Fact]
        public void PinScanAndUploadEndOnDonePage()
        {
            MainForm f = Open();
            // The stub accepts only the exact string "ZWN-111111", so reaching the done page with
            // this lowercase-prefixed, space-padded input shows that MainForm normalises it before
            // sending.
            Click(f, "zwn-ZWN-111111 ", true);
            // 120 seconds leaves time for the full scan and upload.
            string title = WaitFor(f, () => Field<Label>(f, "doneTitle").Text, 120);
            Assert.Contains("rapor gönderildi", title);
            // The server name comes from the stub's start reply.
            Assert.Contains("Deneme Sunucusu", Ui(f, () => Field<Label>(f, "doneSub").Text));
            string stats = Ui(f, () => Field<Label>(f, "doneStats").Text);
            f.Invoke((Action)f.Close);

            // The stub writes one file, named after the token, for each accepted report, so a
            // single file means a single upload.
            string[] saved = Directory.GetFiles(reports);
            Assert.Single(saved);
            var report = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.Deserialize<Dictionary<string, object>>(File.ReadAllText(saved[0]));
            // The number before "toplam" in the stats label must equal the count of findings
            // actually uploaded.
            Assert.Equal(((ICollection)report["findings"]).Count.ToString(), Regex.Match(stats, @"(\d+) toplam").Groups[1].Value);
        }

        [Fact]
        public void PinPageRefusesBadInputAndShowsPanelErrors()
        {
            MainForm f = Open();
            Func<string> err = () => Field<Label>(f, "pinErr").Text;

            Click(f, "ZWN-", true);
            Assert.Contains("PIN kodunu gir", Ui(f, err));
            Click(f, "ZWN-111111", false);
            Assert.Contains("onay kutusunu", Ui(f, err));
            // Zero requests shows that both refusals were decided locally, before any call to the
            // panel.
            Assert.Equal(0, panel.Requests);

            Click(f, "ZWN-999999", true);
            // The stub's 403 text is shown verbatim, and the start button must be usable again for
            // a retry.
            Assert.Equal("PIN geçersiz veya daha önce kullanılmış.", WaitFor(f, err, 30));
            Assert.True((bool)f.Invoke((Func<bool>)(() => Field<Button>(f, "startBtn").Enabled)));

            // Nothing listens on this new port, so the next click fails to connect and the valid
            // PIN stays unspent.
            Program.Api = "http://127.0.0.1:" + FreePort();
            Click(f, "ZWN-111111", true);
            Assert.Contains("sunucusuna ulaşılamadı", WaitFor(f, err, 30));
            f.Invoke((Action)f.Close);
        }

        [Fact]
        public void HttpPostReturnsStatusAndPanelError()
        {
            int st;
            // Http.Post returns the parsed body even on an error status, so the stub's error text
            // can be read.
            var r = Http.Post("/api/scanner/start", new Dictionary<string, object> { { "pin", "ZWN-000000" } }, out st);
            Assert.Equal(403, st);
            Assert.Equal("PIN geçersiz veya daha önce kullanılmış.", r["error"]);

            string token = (string)Http.Post("/api/scanner/start", new Dictionary<string, object> { { "pin", "ZWN-111111" } }, out st)["token"];
            var report = new Dictionary<string, object> { { "token", token }, { "report", new Dictionary<string, object>() } };
            Http.Post("/api/scanner/report", report, out st);
            Assert.Equal(200, st);
            // The stub records the token after the first report, so sending the same body again
            // gives 409.
            r = Http.Post("/api/scanner/report", report, out st);
            Assert.Equal(409, st);
            Assert.Equal("Bu tarama için rapor zaten alındı.", r["error"]);

            Program.Api = "http://127.0.0.1:" + FreePort();
            r = Http.Post("/api/scanner/start", new Dictionary<string, object>(), out st);
            // A request that gets no response reports status 0, with an error message in the
            // returned dictionary.
            Assert.Equal(0, st);
            Assert.Contains("sunucusuna ulaşılamadı", (string)r["error"]);
        }
    }
}

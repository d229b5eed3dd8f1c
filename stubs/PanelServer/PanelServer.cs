// STAND-IN for the staff web panel's scanner API, which can't be had here. Written only from what
// MainForm.Work and Http.Post call: POST /api/scanner/start {pin, version} and
// POST /api/scanner/report {token, report}. Listens on 127.0.0.1 only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace PanelServer
{
    public class Server
    {
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = 12582912 };
        readonly HttpListener listener = new HttpListener();
        readonly HashSet<string> pins;
        readonly HashSet<string> tokens = new HashSet<string>(), reported = new HashSet<string>();
        readonly string server, reports;
        public int Requests;

        public Server(int port, IEnumerable<string> pins, string server, string reports)
        {
            this.pins = new HashSet<string>(pins); this.server = server; this.reports = reports;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() => { while (listener.IsListening) { try { Handle(listener.GetContext()); } catch { } } }) { IsBackground = true }.Start();
        }

        public void Stop() { listener.Close(); }

        void Handle(HttpListenerContext ctx)
        {
            Interlocked.Increment(ref Requests);
            string path = ctx.Request.Url.AbsolutePath, body;
            using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = sr.ReadToEnd();
            int status; object reply;
            lock (this) reply = Answer(ctx.Request.HttpMethod + " " + path, body, out status);
            Console.WriteLine("{0} {1} {2} -> {3}", DateTime.Now.ToString("HH:mm:ss"), ctx.Request.HttpMethod, path, status);
            byte[] data = Encoding.UTF8.GetBytes(Json.Serialize(reply));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        object Answer(string call, string body, out int status)
        {
            Dictionary<string, object> req;
            try { req = Json.Deserialize<Dictionary<string, object>>(body) ?? new Dictionary<string, object>(); }
            catch { req = new Dictionary<string, object>(); }
            if (call == "POST /api/scanner/start")
            {
                string pin = req.ContainsKey("pin") ? Convert.ToString(req["pin"]) : "";
                // PIN tek kullanımlık: doğrulanınca harcanır.
                if (!pins.Remove(pin)) { status = 403; return Error("PIN geçersiz veya daha önce kullanılmış."); }
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                status = 200;
                return new Dictionary<string, object> { { "token", token }, { "server", server } };
            }
            if (call == "POST /api/scanner/report")
            {
                string token = req.ContainsKey("token") ? Convert.ToString(req["token"]) : "";
                if (!tokens.Contains(token)) { status = 403; return Error("Geçersiz tarama anahtarı."); }
                if (reported.Contains(token)) { status = 409; return Error("Bu tarama için rapor zaten alındı."); }
                object report = req.ContainsKey("report") ? req["report"] : null;
                Directory.CreateDirectory(reports);
                File.WriteAllText(Path.Combine(reports, token + ".json"), Json.Serialize(report), new UTF8Encoding(false));
                reported.Add(token);
                var rep = report as Dictionary<string, object>;
                var findings = rep != null && rep.ContainsKey("findings") ? rep["findings"] as ICollection : null;
                Console.WriteLine("Rapor alındı: {0} ({1} bulgu)", token, findings == null ? 0 : findings.Count);
                status = 200;
                return new Dictionary<string, object> { { "ok", true } };
            }
            status = 404;
            return Error("Bulunamadı");
        }

        static Dictionary<string, object> Error(string text) { return new Dictionary<string, object> { { "error", text } }; }

        static void Main(string[] args)
        {
            int port = 8080; var pins = new List<string>(); string server = "Test Sunucusu", reports = "reports";
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--pin") pins.Add(args[i + 1]);
                else if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--reports") reports = args[i + 1];
            }
            new Server(port, pins, server, reports).Start();
            Console.WriteLine("Panel stand-in: http://127.0.0.1:{0}  PIN: {1}  raporlar: {2}", port, string.Join(", ", pins), Path.GetFullPath(reports));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

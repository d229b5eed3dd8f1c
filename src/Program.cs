/*
 * Reads an optional --api override and sets the TLS protocols. It then either runs a headless scan
 * and writes the report as JSON to a file, or starts the window UI.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace SelmeLia
{
    static class Program
    {
        public const string Version = "2.0.0";

        // API kök adresi (sonunda / olmadan). --api arg ile değiştirilebilir.
        public static string Api = "https://scanner-api.example";

        [STAThread]
        static void Main(string[] args)
        {
            // Stops one short of the end so args[i + 1] exists; a trailing --api with no value is
            // ignored, and a later --api wins.
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == "--api") Api = args[i + 1].TrimEnd('/');

            // If the runtime rejects TLS 1.3, the catch falls back to TLS 1.2 alone.
            try { ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13; }
            catch { ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12; }

            // GUI'siz self-test: --selftest <cikti.json>
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--selftest")
                {
                    var sc = new Scanner();
                    sc.Run();
                    var ser = new System.Web.Script.Serialization.JavaScriptSerializer { MaxJsonLength = 12582912 };
                    // Writes UTF-8 without a byte order mark, then returns so the GUI never opens.
                    File.WriteAllText(args[i + 1], ser.Serialize(sc.Report()), new System.Text.UTF8Encoding(false));
                    return;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

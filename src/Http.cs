/*
 * Sends a JSON POST to the server at Program.Api plus a path and turns every reply into a
 * string-keyed dictionary. Post serializes the body and writes it, then hands the response to
 * Read, whether the call succeeded or returned an HTTP error. A failed connection, or a reply that
 * cannot be parsed, becomes a dictionary with a single "error" entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace SelmeLia
{
    // Web panelli sunucuyla konuşan tek katman: JSON gönder/al, hata yönetimi.
    internal static class Http
    {
        /// <summary>
        /// Shared by both directions; MaxJsonLength of 12582912 (12 * 1024 * 1024) lets large JSON
        /// texts through.
        /// </summary>
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = 12582912 };

        public static Dictionary<string, object> Post(string path, object body, out int status)
        {
            // Status stays 0 only when no HTTP response arrives, so callers can tell a network
            // failure from an HTTP error code.
            status = 0;
            var req = (HttpWebRequest)WebRequest.Create(Program.Api + path);
            req.Method = "POST";
            req.ContentType = "application/json";
            req.UserAgent = "SelmeLia/" + Program.Version;
            req.Timeout = 35000;
            byte[] data = Encoding.UTF8.GetBytes(Json.Serialize(body));
            req.ContentLength = data.Length;
            try
            {
                using (Stream s = req.GetRequestStream()) s.Write(data, 0, data.Length);
                using (var resp = (HttpWebResponse)req.GetResponse())
                {
                    status = (int)resp.StatusCode;
                    return Read(resp);
                }
            }
            catch (WebException ex)
            {
                // Error statuses such as 404 or 500 still carry a body, which is parsed like a
                // success reply so the server's message reaches the caller.
                using (var resp = ex.Response as HttpWebResponse)
                {
                    if (resp == null)
                        return new Dictionary<string, object> { { "error", Program.Api + " sunucusuna ulaşılamadı (" + ex.Status + ")" } };
                    status = (int)resp.StatusCode;
                    return Read(resp);
                }
            }
        }

        static Dictionary<string, object> Read(HttpWebResponse resp)
        {
            using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                string text = sr.ReadToEnd();
                // A JSON null body yields an empty dictionary instead of null; a body that is not
                // a JSON object falls to the catch.
                try { return Json.Deserialize<Dictionary<string, object>>(text) ?? new Dictionary<string, object>(); }
                catch { return new Dictionary<string, object> { { "error", "Sunucudan geçersiz yanıt alındı" } }; }
            }
        }
    }
}

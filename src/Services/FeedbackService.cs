using System;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Envoi au serveur de retours (le même qui sert /rating-summary et /advice) : formulaire de
    /// retour, rapports de crash, rapport post-scan et ressenti sur le scan. Le body est du JSON
    /// écrit à la main ; un échec réseau donne un SendResult en échec, jamais une exception.
    /// </summary>
    internal static class FeedbackService
    {
        private const string BaseUrl = "https://diaghub-feedback.example";
        private const int TimeoutMs = 15000;

        internal sealed class SendResult
        {
            public bool Success { get; set; }
            public string ErrorMessage { get; set; }
        }

        // Formulaire de retour. La capture facultative part en base64 dans le même body.
        public static async Task<SendResult> SendAsync(string type, string zone, string message, string imagePath,
                                                       bool isAdmin, int rating, string replyEmail)
        {
            string screenshot = null;
            if (!string.IsNullOrEmpty(imagePath))
            {
                try { screenshot = Convert.ToBase64String(File.ReadAllBytes(imagePath)); }
                catch (Exception ex) { return new SendResult { Success = false, ErrorMessage = "Image illisible : " + ex.Message }; }
            }

            var sb = new StringBuilder("{");
            sb.Append("\"type\":").Append(JsonString(type));
            sb.Append(",\"zone\":").Append(JsonString(zone));
            sb.Append(",\"message\":").Append(JsonString(message));
            sb.Append(",\"reply_email\":").Append(JsonString(replyEmail ?? ""));
            sb.Append(",\"rating\":").Append(rating);
            sb.Append(",\"is_admin\":").Append(isAdmin ? "true" : "false");
            sb.Append(",\"app_version\":").Append(JsonString(ChangelogService.CurrentVersion));
            sb.Append(",\"os\":").Append(JsonString(Environment.OSVersion.VersionString));
            sb.Append(",\"session\":").Append(SessionContext.BuildSnapshotJson());
            if (screenshot != null)
            {
                sb.Append(",\"screenshot_name\":").Append(JsonString(Path.GetFileName(imagePath)));
                sb.Append(",\"screenshot_base64\":").Append(JsonString(screenshot));
            }
            sb.Append("}");
            return await PostJsonAsync("/feedback", sb.ToString());
        }

        // Rapport de crash (opt-in) : même canal que le formulaire, sans attendre la réponse.
        public static void SendCrashInBackground(string type, string message)
        {
            Task.Run(async () =>
            {
                bool isAdmin = false;
                try { isAdmin = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator); } catch { }
                try { await SendAsync(type, "crash", message, null, isAdmin, 0, ""); } catch { }
            });
        }

        // Rapport post-scan : le JSON du rapport devient scan_context.context.
        public static Task<SendResult> SendScanReportAsync(string reportJson, string machineId)
            => PostScanAsync("/scan-report", "context", reportJson, machineId);

        // Ressenti sur le scan, rattaché à la machine du rapport par machineId.
        public static Task<SendResult> SendScanRelevanceAsync(string relevanceJson, string machineId)
            => PostScanAsync("/scan-relevance", "relevance", relevanceJson, machineId);

        private static Task<SendResult> PostScanAsync(string path, string key, string json, string machineId)
        {
            string body = "{\"machine_id\":" + JsonString(machineId) +
                          ",\"app_version\":" + JsonString(ChangelogService.CurrentVersion) +
                          ",\"scan_context\":{\"" + key + "\":" + json + "}}";
            return PostJsonAsync(path, body);
        }

        /// <summary>
        /// A string as a JSON literal, quotes included; null gives JSON null.
        /// </summary>
        public static string JsonString(string s) => GlossaryExporter.QuoteString(s);

        // POST JSON ; tout échec (réseau, délai, HTTP non 2xx) devient un SendResult en échec.
        // Les appels synchrones tournent hors UI, ce qui laisse Timeout s'appliquer.
        internal static Task<SendResult> PostJsonAsync(string path, string json)
        {
            return Task.Run(() =>
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                    var request = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
                    request.Method = "POST";
                    request.ContentType = "application/json; charset=utf-8";
                    request.Timeout = TimeoutMs;
                    request.ReadWriteTimeout = TimeoutMs;
                    request.UserAgent = "DiagHub/" + ChangelogService.CurrentVersion;
                    byte[] data = Encoding.UTF8.GetBytes(json);
                    request.ContentLength = data.Length;
                    using (var stream = request.GetRequestStream())
                        stream.Write(data, 0, data.Length);
                    using (request.GetResponse()) { }
                    return new SendResult { Success = true };
                }
                catch (WebException ex) when (ex.Response is HttpWebResponse http)
                {
                    using (http)
                        return new SendResult { Success = false, ErrorMessage = "Le serveur a refusé l'envoi (HTTP " + (int)http.StatusCode + ")." };
                }
                catch (Exception ex)
                {
                    return new SendResult { Success = false, ErrorMessage = "Envoi impossible : " + ex.Message };
                }
            });
        }
    }
}

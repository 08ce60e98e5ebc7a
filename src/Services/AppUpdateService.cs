/*
 * Checks a remote JSON file for a newer release and returns its details, or null when there is
 * none or anything fails. Fields are read with regular expressions rather than a JSON parser, and
 * versions are compared as System.Version after Pad fills missing components.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DiagHubv2.Services
{
    internal class UpdateInfo
    {
        public string Version      { get; set; }
        public string DownloadUrl  { get; set; }
        public long   FileSizeBytes { get; set; }
        public string ReleaseNotes { get; set; }
    }

    static class AppUpdateService
    {
        private const string ApiUrl =
            "https://updates.diaghub.example/diaghub-releases/main/latest.json";

        /// <summary>
        /// Null covers network errors, a missing version or url, an unparsable version, and a
        /// remote version not greater than ChangelogService.CurrentVersion.
        /// </summary>
        internal static async Task<UpdateInfo> CheckAsync()
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
                using var client = new WebClient();
                client.Headers[HttpRequestHeader.UserAgent] = "DiagHub/" + ChangelogService.CurrentVersion;
                var json = await client.DownloadStringTaskAsync(ApiUrl);

                // Parse version
                var verMatch = Regex.Match(json, @"""version""\s*:\s*""([^""]+)""");
                // The first "version" key anywhere in the document is used.
                if (!verMatch.Success) return null;
                var remoteVer = verMatch.Groups[1].Value.Trim();

                // Compare
                if (!Version.TryParse(Pad(remoteVer), out var rv)) return null;
                if (!Version.TryParse(Pad(ChangelogService.CurrentVersion), out var cv)) return null;
                // Numeric comparison: "1.10" pads to 1.10.0 and is newer than 1.9.0, unlike a
                // string comparison.
                if (rv <= cv) return null;

                // Parse url
                var urlMatch = Regex.Match(json, @"""url""\s*:\s*""([^""]+)""");
                if (!urlMatch.Success) return null;

                // Parse size
                var sizeMatch = Regex.Match(json, @"""size""\s*:\s*(\d+)");
                // A missing or unparsable size gives 0.
                long size = sizeMatch.Success && long.TryParse(sizeMatch.Groups[1].Value, out var s) ? s : 0;

                // Parse notes
                var notesMatch = Regex.Match(json, @"""notes""\s*:\s*""((?:[^""\\]|\\.)*)""");
                // Only \n escapes are decoded; other escapes stay as written.
                var notes = notesMatch.Success
                    ? notesMatch.Groups[1].Value.Replace("\\n", "\n").Trim()
                    : "";

                return new UpdateInfo
                {
                    Version      = remoteVer,
                    DownloadUrl  = urlMatch.Groups[1].Value,
                    FileSizeBytes = size,
                    ReleaseNotes = notes
                };
            }
            catch { return null; }
        }

        private static string Pad(string v)
        {
            // Strings of three or more parts are returned unchanged; e.g. "2" becomes "2.0.0" and
            // "2.1" becomes "2.1.0".
            if (string.IsNullOrEmpty(v)) return "0.0.0";
            var parts = v.Split('.');
            if (parts.Length == 1) return v + ".0.0";
            if (parts.Length == 2) return v + ".0";
            return v;
        }
    }
}

using System;
using System.IO;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Lightweight usage telemetry for the jargon glossary. Appends one JSON line per hit to
    /// glossary-usage.log in the user data folder so QA can later spot terms which are looked up heavily but still misunderstood. Nothing is
    /// transmitted off-machine. The source tag is
    /// plain text (escaped for JSON here) so a new entry point for a glossary link
    /// is a one-word change at the call site rather than an enum migration.
    /// </summary>
    internal static class GlossaryUsageLogger
    {
        private static readonly object _lock = new object();

        // Canonical tags. Keeping them as constants (rather than an enum) means every call site
        // reads as plain text in the log and any new source is purely additive.
        public const string SrcHome         = "home";
        public const string SrcCategory     = "category";
        public const string SrcDetailDirect = "detail_direct";
        public const string SrcSearch       = "search";
        public const string SrcJargonClick  = "jargon_click";
        public const string SrcRecentPill   = "recent_pill";
        public const string SrcTipRail      = "tip_rail";
        public const string SrcContextual   = "contextual_pill";
        public const string SrcSources      = "sources_view";

        /// <summary>
        /// Writes one JSON line per call. A null source is logged as "unknown".
        /// </summary>
        public static void Log(string termKey, string source)
        {
            // A null or empty key writes nothing, so every line names a term.
            if (string.IsNullOrEmpty(termKey)) return;
            try
            {
                string logPath = Path.Combine(SystemInfoService.UserDataPath, "glossary-usage.log");
                // The doubled braces are literal JSON braces. The "o" format writes a
                // round-trippable UTC timestamp ending in Z.
                string record = string.Format(
                    "{{\"t\":\"{0}\",\"term\":\"{1}\",\"src\":\"{2}\"}}",
                    DateTime.UtcNow.ToString("o"),
                    JsonEscape(termKey),
                    JsonEscape(source ?? "unknown"));
                // Serialises appends within this process so two concurrent hits cannot interleave
                // their text into one corrupt line.
                lock (_lock)
                {
                    File.AppendAllText(logPath, record + Environment.NewLine);
                }
            }
            catch
            {
                // Telemetry is best-effort; never let it block UI navigation. A locked or
                // unwritable log just drops the record rather than stalling navigation.
            }
        }

        private static string JsonEscape(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // Backslashes must be doubled before quotes are escaped; in the other order, the
            // backslash added before each quote would be doubled too. For example, a"b becomes
            // a\"b.
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}

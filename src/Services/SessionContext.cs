/*
 * Records a per-session trail of module opens, scans, errors and free-form log lines in static
 * fields guarded by one lock, and renders it as JSON text for feedback and performance reports.
 * The session id, start time and username token are created lazily by whichever public call
 * arrives first, so callers need not call Initialize. Every recorder anonymizes and caps what it
 * stores as it goes, so the two builders only serialize existing state. Timestamps are kept as
 * millisecond offsets from session start rather than absolute times.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DiagHubv2.Services
{
    /// <summary>
    /// In-memory ring buffer describing what the user did this session.
    /// Attached to feedback submissions so triage starts with full context.
    ///
    /// Thread-safe via a single lock — feedback submission can occur on background
    /// Tasks while modules push breadcrumbs from WPF dispatcher threads.
    ///
    /// PII handling: this class anonymizes usernames from `Environment.UserName`
    /// and user profile paths before placing text in the snapshot.
    /// </summary>
    internal static class SessionContext
    {
        /// <summary>
        /// Bounds for the action queue, the runtime log tail and the stack lines copied from an
        /// exception.
        /// </summary>
        private const int MaxRecentActions = 8;
        private const int MaxRuntimeLogChars = 5000;
        private const int MaxStackTraceLines = 12;

        private static readonly object _lock = new object();
        /// <summary>
        /// Capacity is one more than the cap because PushActionUnsafe enqueues first and then
        /// dequeues, so the queue briefly holds nine entries.
        /// </summary>
        private static readonly Queue<ActionEntry> _recentActions = new Queue<ActionEntry>(MaxRecentActions + 1);
        /// <summary>
        /// Entries are stored as "kind:key" and compared case-insensitively, so "module:Disk" and
        /// "module:disk" count as one.
        /// </summary>
        private static readonly HashSet<string> _modulesUsed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The extra 256 characters leave room for the entry that pushes the buffer past its cap
        /// before LogUnsafe trims it.
        /// </summary>
        private static readonly StringBuilder _runtimeLog = new StringBuilder(MaxRuntimeLogChars + 256);
        private static Guid _sessionId = Guid.Empty;
        private static DateTime _sessionStartUtc = DateTime.MinValue;
        private static string _currentModule = null;
        private static string _currentModuleKind = null; // "module" or "tool"
        private static int _scanCount = 0;
        private static LastErrorInfo _lastError = null;
        /// <summary>
        /// Stays null until the session is initialized; Anonymize skips the username pass while it
        /// is null or empty.
        /// </summary>
        private static string _usernameToken = null;

        private static readonly Regex _userPathRegex = new Regex(
            @"([A-Za-z]:\\Users\\)[^\\\/""'<>|*?]+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Unlike the Windows pattern this one is case-sensitive. It also catches a backslash
        /// "\Users\" path without a drive letter. The excluded characters include '&lt;', so a
        /// segment already replaced with "&lt;user&gt;" is not matched again.
        /// </summary>
        private static readonly Regex _userPathUnixRegex = new Regex(
            @"(\\Users\\|/Users/|/home/)[^\\\/""'<>|*?]+",
            RegexOptions.Compiled);

        private struct ActionEntry
        {
            /// <summary>
            /// Milliseconds since _sessionStartUtc, not wall-clock time.
            /// </summary>
            public long TsOffsetMs;
            public string Kind;
            public string Target;
        }

        private class LastErrorInfo
        {
            /// <summary>
            /// Kept as an absolute UTC time and converted to an offset only when the snapshot is
            /// built.
            /// </summary>
            public DateTime AtUtc;
            public string Source;
            public string Type;
            public string Message;
            public string StackHead;
        }

        /// <summary>
        /// This is the only initializer that checks for an existing session, so repeated calls keep
        /// the same id. The *Unsafe paths call InitializeUnsafe only after seeing Guid.Empty while
        /// holding the lock.
        /// </summary>
        public static void Initialize()
        {
            lock (_lock)
            {
                if (_sessionId != Guid.Empty) return;
                _sessionId = Guid.NewGuid();
                _sessionStartUtc = DateTime.UtcNow;
                try { _usernameToken = Environment.UserName ?? ""; } catch { _usernameToken = ""; }
            }
        }

        public static Guid SessionId
        {
            // Calling Initialize while holding _lock works because Monitor locks are reentrant on
            // the same thread.
            get { lock (_lock) { if (_sessionId == Guid.Empty) Initialize(); return _sessionId; } }
        }

        public static int ScanCountSession { get { lock (_lock) return _scanCount; } }

        public static void RegisterModuleOpen(string key, string kind = "module")
        {
            if (string.IsNullOrEmpty(key)) return;
            lock (_lock)
            {
                // Only "module" and "tool" reach modules_used. Any other kind still becomes the
                // current module and is recorded as an action. A null kind is stored as null, is
                // recorded as "module" in the action, and is shown as "module" in the snapshot.
                if (_sessionId == Guid.Empty) InitializeUnsafe();
                _currentModule = key;
                _currentModuleKind = kind;
                if (kind == "module" || kind == "tool") _modulesUsed.Add(kind + ":" + key);
                PushActionUnsafe(kind ?? "module", key);
            }
        }

        public static void RegisterScan()
        {
            lock (_lock)
            {
                if (_sessionId == Guid.Empty) InitializeUnsafe();
                // Each scan also takes one of the eight action slots, so frequent scans can push
                // module opens out of the trail.
                _scanCount++;
                PushActionUnsafe("scan", "performance");
            }
        }

        public static void RegisterError(Exception ex, string source = null)
        {
            if (ex == null) return;
            lock (_lock)
            {
                if (_sessionId == Guid.Empty) InitializeUnsafe();
                // Only the latest error is kept; each call replaces the previous one.
                _lastError = new LastErrorInfo
                {
                    AtUtc = DateTime.UtcNow,
                    Source = source ?? "unknown",
                    Type = ex.GetType().FullName,
                    Message = Truncate(Anonymize(ex.Message ?? ""), 400),
                    StackHead = ExtractStackHead(ex.StackTrace)
                };
                PushActionUnsafe("error", ex.GetType().Name);
                // The raw message is passed here, but LogUnsafe anonymizes it and cuts it at 500
                // characters.
                LogUnsafe("[err] " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        public static void Log(string line)
        {
            if (string.IsNullOrEmpty(line)) return;
            lock (_lock)
            {
                if (_sessionId == Guid.Empty) InitializeUnsafe();
                LogUnsafe(line);
            }
        }

        /// <summary>
        /// Build a JSON fragment describing current session state. Caller is
        /// responsible for embedding it in the wider feedback payload JSON.
        /// </summary>
        public static string BuildSnapshotJson()
        {
            lock (_lock)
            {
                if (_sessionId == Guid.Empty) InitializeUnsafe();

                // The difference is cast to long, which drops fractional milliseconds.
                long uptimeMs = (long)(DateTime.UtcNow - _sessionStartUtc).TotalMilliseconds;
                var sb = new StringBuilder(512);
                sb.Append("{");
                sb.Append("\"session_id\":").Append(FeedbackService.JsonString(_sessionId.ToString("N")));
                sb.Append(",\"uptime_ms\":").Append(uptimeMs);
                sb.Append(",\"scan_count_session\":").Append(_scanCount);
                sb.Append(",\"current_module\":");
                if (_currentModule == null) sb.Append("null");
                else sb.Append(FeedbackService.JsonString((_currentModuleKind ?? "module") + ":" + _currentModule));
                sb.Append(",\"modules_used\":[");
                bool first = true;
                // HashSet enumeration order is unspecified, so the array order is not the order
                // modules were opened.
                foreach (string m in _modulesUsed)
                {
                    if (!first) sb.Append(",");
                    sb.Append(FeedbackService.JsonString(m));
                    first = false;
                }
                sb.Append("]");
                sb.Append(",\"recent_actions\":[");
                first = true;
                // The queue enumerates oldest first, so the array reads chronologically and holds
                // at most eight entries.
                foreach (ActionEntry a in _recentActions)
                {
                    if (!first) sb.Append(",");
                    sb.Append("{\"ts_offset_ms\":").Append(a.TsOffsetMs)
                      .Append(",\"kind\":").Append(FeedbackService.JsonString(a.Kind))
                      .Append(",\"target\":").Append(FeedbackService.JsonString(a.Target))
                      .Append("}");
                    first = false;
                }
                sb.Append("]");
                sb.Append(",\"last_error\":");
                if (_lastError == null) sb.Append("null");
                else
                {
                    // Same base as the action offsets, so the error can be placed among the recent
                    // actions.
                    long errOffsetMs = (long)(_lastError.AtUtc - _sessionStartUtc).TotalMilliseconds;
                    sb.Append("{\"ts_offset_ms\":").Append(errOffsetMs)
                      .Append(",\"source\":").Append(FeedbackService.JsonString(_lastError.Source))
                      .Append(",\"type\":").Append(FeedbackService.JsonString(_lastError.Type))
                      .Append(",\"message\":").Append(FeedbackService.JsonString(_lastError.Message))
                      .Append(",\"stack_head\":").Append(FeedbackService.JsonString(_lastError.StackHead))
                      .Append("}");
                }
                // Sent as one string with newline-separated "[+Ns] ..." entries, limited to the
                // last 5000 characters.
                sb.Append(",\"runtime_log_tail\":").Append(FeedbackService.JsonString(_runtimeLog.ToString()));
                sb.Append("}");
                return sb.ToString();
            }
        }

        /// <summary>
        /// Build a JSON fragment intended to live INSIDE the `scan_context.context`
        /// object, so the receiving side sees modules_used / scan_count when ingesting a
        /// performance report.
        /// </summary>
        public static string BuildScanContextFragment()
        {
            lock (_lock)
            {
                if (_sessionId == Guid.Empty) InitializeUnsafe();

                long uptimeMs = (long)(DateTime.UtcNow - _sessionStartUtc).TotalMilliseconds;
                var sb = new StringBuilder(256);
                // No surrounding braces are written, because the caller splices these members into
                // an existing object.
                sb.Append("\"session_id\":").Append(FeedbackService.JsonString(_sessionId.ToString("N")));
                sb.Append(",\"session_uptime_ms\":").Append(uptimeMs);
                sb.Append(",\"scan_count_session\":").Append(_scanCount);
                sb.Append(",\"modules_used_pre_scan\":[");
                bool first = true;
                foreach (string m in _modulesUsed)
                {
                    if (!first) sb.Append(",");
                    sb.Append(FeedbackService.JsonString(m));
                    first = false;
                }
                sb.Append("]");
                return sb.ToString();
            }
        }

        // === internal helpers ===

        private static void InitializeUnsafe()
        {
            // Callers must already hold _lock and must have seen Guid.Empty. Unlike Initialize, it
            // overwrites unconditionally.
            _sessionId = Guid.NewGuid();
            _sessionStartUtc = DateTime.UtcNow;
            try { _usernameToken = Environment.UserName ?? ""; } catch { _usernameToken = ""; }
        }

        private static void PushActionUnsafe(string kind, string target)
        {
            long offsetMs = (long)(DateTime.UtcNow - _sessionStartUtc).TotalMilliseconds;
            _recentActions.Enqueue(new ActionEntry { TsOffsetMs = offsetMs, Kind = kind, Target = target });
            while (_recentActions.Count > MaxRecentActions) _recentActions.Dequeue();
        }

        private static void LogUnsafe(string line)
        {
            string safe = Anonymize(line);
            if (safe.Length > 500) safe = safe.Substring(0, 500) + "…";
            // The offset is whole seconds, so an entry written 12.9 s in reads "[+12s] ...".
            string entry = "[+" + ((long)(DateTime.UtcNow - _sessionStartUtc).TotalSeconds) + "s] " + safe + "\n";
            _runtimeLog.Append(entry);
            if (_runtimeLog.Length > MaxRuntimeLogChars)
            {
                // The trim removes text from the front. If the buffer reaches 5120 characters, the
                // first 120 are dropped, which can cut the oldest remaining entry mid-line.
                int removeFrom = _runtimeLog.Length - MaxRuntimeLogChars;
                _runtimeLog.Remove(0, removeFrom);
            }
        }

        private static string ExtractStackHead(string stack)
        {
            if (string.IsNullOrEmpty(stack)) return "";
            // Splitting on both '\n' and '\r' and dropping empty pieces keeps CRLF traces from
            // producing blank lines, so twelve non-blank frames are kept.
            var lines = stack.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                             .Take(MaxStackTraceLines)
                             .Select(l => Anonymize(l.Trim()));
            return string.Join("\n", lines);
        }

        private static string Truncate(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return s;
            // The ellipsis is added after the cut, so a 450-character message with max 400 becomes
            // 401 characters.
            return s.Length > max ? s.Substring(0, max) + "…" : s;
        }

        /// <summary>
        /// Strip user-specific tokens from a string before logging or transmission.
        /// Conservative — leaves error type/module names intact (those are bugs we want
        /// surfaced), only scrubs obvious personal identifiers.
        /// </summary>
        internal static string Anonymize(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            // $1 keeps the drive and "\Users\" prefix and replaces only the next path segment:
            // "C:\Users\name\AppData" becomes "C:\Users\<user>\AppData".
            string result = _userPathRegex.Replace(text, "$1<user>");
            result = _userPathUnixRegex.Replace(result, "$1<user>");
            string un = _usernameToken;
            // Names shorter than three characters are skipped, which avoids replacing short word
            // fragments throughout the text.
            if (!string.IsNullOrEmpty(un) && un.Length >= 3)
            {
                try
                {
                    // Regex.Escape makes characters in the name match literally. The pattern is
                    // rebuilt on every call, and any regex failure leaves the path-scrubbed result
                    // as it is.
                    var rx = new Regex(@"\b" + Regex.Escape(un) + @"\b", RegexOptions.IgnoreCase);
                    result = rx.Replace(result, "<user>");
                }
                catch { }
            }
            return result;
        }
    }
}

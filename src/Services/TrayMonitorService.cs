/*
 * Polls temperature, SMART drive health and security status in the background and reports a
 * combined Snapshot through StateChanged. A one-shot timer runs OnTick, which reschedules itself
 * when it finishes, so ticks never overlap. Light temperature reads happen every tick. The sensor
 * read, SMART and security checks run only on every fifth tick, and their results are cached in
 * fields for the ticks in between. Per-category previous levels and notification timestamps decide
 * which categories are listed as worsened, which limits how often a rise is reported.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DiagHubv2.Models;
using System.Linq;

namespace DiagHubv2.Services
{
    internal sealed class TrayMonitorService : IDisposable
    {
        /// <summary>
        /// Ordered by severity; Max and IsWorse compare the numeric values.
        /// </summary>
        public enum Level
        {
            Ok = 0,
            Warn = 1,
            Crit = 2
        }

        private const int TempWarnC = 90;
        private const int TempCritC = 95;
        private const int TempConsecutiveBreaches = 2;
        /// <summary>
        /// With a 60 s poll and heavy reads every 5 ticks, the slow checks refresh about every five
        /// minutes.
        /// </summary>
        private const int PollMs = 60000;
        private const int SlowEveryTicks = 5;
        private static readonly TimeSpan NotifyCooldown = TimeSpan.FromMinutes(30);

        private DateTime _tempNotified = DateTime.MinValue;
        private DateTime _smartNotified = DateTime.MinValue;
        private DateTime _secNotified = DateTime.MinValue;

        private System.Threading.Timer _timer;
        private int _tick;
        private int _tempBreaches;
        private int _tempCritBreaches;
        private int _cachedHeavyMaxTempC = -1;
        private volatile bool _disposed;

        private Level _lastTemp;
        private Level _lastSmart;
        private Level _lastSecurity;

        private Level _cachedSmart;
        private string _cachedSmartHealth;
        private Level _cachedSecurity;
        private ResultSeverity _cachedSecState;

        private int _heavyReadFailures;

        public sealed class Snapshot
        {
            public Level Overall;
            public Level Temp;
            public Level Smart;
            public Level Security;
            /// <summary>
            /// -1 means no temperature source returned a value.
            /// </summary>
            public int MaxTempC = -1;
            public string SmartWorstHealth;
            public ResultSeverity SecurityState;
            public List<string> WorsenedCategories = new List<string>();
        }

        public event Action<Snapshot> StateChanged;

        public void Start()
        {
            if (_timer != null || _disposed) return;
            // A due time of 0 runs the first tick, which is a heavy one, at once; the infinite
            // period makes it one-shot until OnTick reschedules.
            _timer = new System.Threading.Timer(OnTick, null, 0, Timeout.Infinite);
        }

        private void OnTick(object _)
        {
            if (_disposed) return;
            try
            {
                // Tick 0, 5, 10 and so on are heavy, so the caches are filled on the very first
                // run.
                bool heavy = (_tick % SlowEveryTicks) == 0;
                _tick++;

                if (heavy)
                {
                    int h = ReadMaxTempC(includeHeavy: true);
                    // One failed heavy read keeps the previous cached value; only a second
                    // consecutive failure clears it to -1.
                    if (h >= 0)
                    {
                        _cachedHeavyMaxTempC = h;
                        _heavyReadFailures = 0;
                    }
                    else if (++_heavyReadFailures >= 2)
                    {
                        _cachedHeavyMaxTempC = -1;
                    }
                }

                int light = ReadMaxTempC(includeHeavy: false);
                // Takes the higher of the fresh light reading and the cached heavy reading; -1
                // only if both are missing.
                int maxTemp = Math.Max(light, _cachedHeavyMaxTempC);
                Level curTemp = EvaluateTemp(maxTemp);

                if (heavy)
                {
                    ReadSmart(out _cachedSmart, out _cachedSmartHealth);
                    ReadSecurity(out _cachedSecurity, out _cachedSecState);
                }

                Level curSmart = _cachedSmart;
                string smartHealth = _cachedSmartHealth;
                Level curSec = _cachedSecurity;
                ResultSeverity secState = _cachedSecState;

                var snap = new Snapshot
                {
                    Temp = curTemp,
                    Smart = curSmart,
                    Security = curSec,
                    MaxTempC = maxTemp,
                    SmartWorstHealth = smartHealth,
                    SecurityState = secState,
                };
                snap.Overall = Max(curTemp, Max(curSmart, curSec));

                var now = DateTime.UtcNow;
                // A category is listed only when it rose above its level on the previous tick, is
                // at least Warn, and has not been listed in the last 30 minutes. Because the
                // timestamps start at MinValue, the first rise always qualifies.
                if (IsWorse(curTemp, _lastTemp) && curTemp >= Level.Warn && (now - _tempNotified) > NotifyCooldown)
                {
                    snap.WorsenedCategories.Add("temp");
                    _tempNotified = now;
                }
                if (IsWorse(curSmart, _lastSmart) && curSmart >= Level.Warn && (now - _smartNotified) > NotifyCooldown)
                {
                    snap.WorsenedCategories.Add("smart");
                    _smartNotified = now;
                }
                if (IsWorse(curSec, _lastSecurity) && curSec >= Level.Warn && (now - _secNotified) > NotifyCooldown)
                {
                    snap.WorsenedCategories.Add("security");
                    _secNotified = now;
                }

                // Updated every tick, so a level that stays at Crit is not reported again, and a
                // drop and rise within the cooldown is not listed.
                _lastTemp = curTemp;
                _lastSmart = curSmart;
                _lastSecurity = curSec;

                // Raised on the timer's thread-pool thread, so handlers that touch UI must marshal
                // themselves.
                StateChanged?.Invoke(snap);
            }
            catch { }
            finally
            {
                // Checking _disposed here stops a tick that was running during Dispose from
                // rescheduling the timer.
                if (!_disposed)
                {
                    try { _timer?.Change(PollMs, Timeout.Infinite); } catch { }
                }
            }
        }

        private static int ReadMaxTempC(bool includeHeavy)
        {
            try
            {
                if (includeHeavy)
                {
                    var d = SensorsLive.GetSensorsData();
                    if (d?.Temperatures != null && d.Temperatures.Count > 0)
                        return (int)Math.Round(d.Temperatures.Max(t => t.Value));
                }
                else
                {
                    var temps = SensorsLive.GetTemperaturesLight();
                    if (temps != null && temps.Count > 0)
                        return (int)Math.Round(temps.Max(t => t.Value));
                }
            }
            catch { }
            return -1;
        }

        /// <summary>
        /// Applies hysteresis: a reading must stay at or above a threshold for two consecutive
        /// ticks before the level rises, while any reading below 90 °C or a missing reading returns
        /// Ok at once. Both counters are capped at two. Tracing 92, 96, 97: the first tick keeps
        /// the previous level, the second gives Warn (crit count 1), and the third gives Crit.
        /// </summary>
        private Level EvaluateTemp(int maxTemp)
        {
            if (maxTemp < 0)
            {
                _tempBreaches = 0;
                _tempCritBreaches = 0;
                return Level.Ok;
            }

            if (maxTemp >= TempWarnC)
            {
                if (_tempBreaches < TempConsecutiveBreaches) _tempBreaches++;
                if (maxTemp >= TempCritC)
                {
                    if (_tempCritBreaches < TempConsecutiveBreaches) _tempCritBreaches++;
                }
                else _tempCritBreaches = 0;

                // During the first breach the previous level is kept rather than forced to Ok, so
                // a Warn or Crit does not drop on a single hot tick.
                if (_tempBreaches < TempConsecutiveBreaches) return _lastTemp;
                if (_tempCritBreaches < TempConsecutiveBreaches) return Level.Warn;
                return Level.Crit;
            }

            _tempBreaches = 0;
            _tempCritBreaches = 0;
            return Level.Ok;
        }

        private static void ReadSmart(out Level level, out string worstHealth)
        {
            level = Level.Ok;
            worstHealth = null;
            try
            {
                var drives = SmartReader.ReadAll();
                if (drives == null || drives.Count == 0) return;

                // The first drive reporting "Bad" ends the scan as Crit. "Caution" raises the
                // level to Warn, and other values leave it unchanged.
                foreach (var d in drives)
                {
                    var h = (d.OverallHealth ?? "").Trim();
                    if (h.Equals("Bad", StringComparison.OrdinalIgnoreCase))
                    {
                        level = Level.Crit;
                        worstHealth = "Bad";
                        return;
                    }
                    if (h.Equals("Caution", StringComparison.OrdinalIgnoreCase) && level < Level.Warn)
                    {
                        level = Level.Warn;
                        worstHealth = "Caution";
                    }
                }
                // "OK" is set only when drives were read; an empty or null list leaves the health
                // text null.
                if (level == Level.Ok) worstHealth = "OK";
            }
            catch { }
        }

        private static void ReadSecurity(out Level level, out ResultSeverity state)
        {
            level = Level.Ok;
            state = ResultSeverity.Ok;
            try
            {
                var sec = SecurityService.GetSecurityStatus();
                if (sec == null) return;
                state = sec.State;
                // Only Critical and Warning raise the level; any other state, or a null status,
                // stays Ok.
                if (sec.State == ResultSeverity.Critical) level = Level.Crit;
                else if (sec.State == ResultSeverity.Warning) level = Level.Warn;
            }
            catch { }
        }

        private static Level Max(Level a, Level b) => a >= b ? a : b;
        private static bool IsWorse(Level cur, Level prev) => cur > prev;

        public void Dispose()
        {
            // Set before disposing the timer so a tick already running skips both its work and the
            // reschedule.
            _disposed = true;
            try { _timer?.Dispose(); } catch { }
            _timer = null;
            StateChanged = null;
        }
    }
}

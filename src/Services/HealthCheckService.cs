/*
 * Collects battery facts through WMI and scores a machine's hardware against a benchmark table.
 * BatteryService runs one query to learn whether a battery exists, then runs eight parallel WMI
 * queries, turns the raw numbers into display strings, and ComputeBatterySeverity reduces the
 * result to a ResultSeverity. BenchmarkService loads the embedded CPU and GPU list once into
 * static fields. Compute calls EnsureLoaded first, matches the machine's CPU and GPU names against
 * that list, and turns the scores into consumer percentiles. It then mixes these with RAM,
 * storage, VRAM, core count, CPU age and screen width into 0–100 profile scores returned in a
 * PrebuyScores.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DiagHubv2.Models;
using Microsoft.CSharp.RuntimeBinder;
using Mgmt = System.Management;

namespace DiagHubv2.Services
{
    internal static class BatteryService
    {
        /// <summary>
        /// When the first probe fails or finds no BatteryStatus object, this returns at once with
        /// HasBattery false and every other field at its default. Otherwise each later query keeps
        /// only the first object it gets back. Each query swallows its own exceptions, so a class
        /// the firmware lacks leaves just that one value at its default.
        /// </summary>
        public static BatteryInfo GetBatteryInfo()
        {
            var bat = new BatteryInfo();
            // The options are shared by every query, so each enumeration is bounded by the same
            // three-second timeout.
            var opts = new Mgmt.EnumerationOptions { Timeout = TimeSpan.FromSeconds(3) };
            try
            {
                var scope = new Mgmt.ManagementScope(@"root\WMI");
                var q = new Mgmt.ObjectQuery("SELECT Voltage FROM BatteryStatus");
                using var s = new Mgmt.ManagementObjectSearcher(scope, q, opts);
                bat.HasBattery = s.Get().Count > 0;
            }
            catch { bat.HasBattery = false; return bat; }
            if (!bat.HasBattery) return bat;

            // These locals are written from the tasks below. They are read only after
            // Task.WaitAll, which makes every write finish before the conversions that follow.
            UInt32 fullCap = 0, designCap = 0, voltage = 0, cycleCount = 0;
            string chemistry = "", manufacturer = "";

            var t1 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\WMI"), new Mgmt.ObjectQuery("SELECT FullChargedCapacity FROM BatteryFullChargedCapacity"), opts); foreach (Mgmt.ManagementObject m in s.Get()) { fullCap = Convert.ToUInt32(m["FullChargedCapacity"] ?? 0); break; } } catch { } });
            var t2 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\WMI"), new Mgmt.ObjectQuery("SELECT DesignedCapacity FROM BatteryStaticData"), opts); foreach (Mgmt.ManagementObject m in s.Get()) { designCap = Convert.ToUInt32(m["DesignedCapacity"] ?? 0); break; } } catch { } });
            // This task writes bat.Status directly. If the query fails, Status keeps its default,
            // and IsOnBattery below then comes out false.
            var t3 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\WMI"), new Mgmt.ObjectQuery("SELECT Charging,Discharging FROM BatteryStatus"), opts); foreach (Mgmt.ManagementObject m in s.Get()) { bool c2 = Convert.ToUInt16(m["Charging"] ?? 0) > 0, d2 = Convert.ToUInt16(m["Discharging"] ?? 0) > 0; bat.Status = c2 ? "En charge" : d2 ? "Sur batterie" : "Branché"; break; } } catch { } });
            var t4 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\WMI"), new Mgmt.ObjectQuery("SELECT DesignVoltage FROM BatteryStaticData"), opts); foreach (Mgmt.ManagementObject m in s.Get()) { voltage = Convert.ToUInt32(m["DesignVoltage"] ?? 0); break; } } catch { } });
            var t5 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\WMI"), new Mgmt.ObjectQuery("SELECT CycleCount FROM BatteryCycleCount"), opts); foreach (Mgmt.ManagementObject m in s.Get()) { cycleCount = Convert.ToUInt32(m["CycleCount"] ?? 0); break; } } catch { } });
            var t6 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\CIMV2"), new Mgmt.ObjectQuery("SELECT Chemistry FROM Win32_Battery"), opts); foreach (Mgmt.ManagementObject m in s.Get()) { chemistry = (m["Chemistry"] ?? "—").ToString()!; break; } } catch { } });
            var t7 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\CIMV2"), new Mgmt.ObjectQuery("SELECT Manufacturer FROM Win32_Battery"), opts); foreach (Mgmt.ManagementObject m in s.Get()) { manufacturer = (m["Manufacturer"] ?? "—").ToString()!; break; } } catch { } });

            // -1 means unknown. Only a reading from 1 up to 71582787 replaces it; zero, negatives
            // and anything larger are dropped.
            int runtimeMinutes = -1;
            var t8 = Task.Run(() => { try { using var s = new Mgmt.ManagementObjectSearcher(new Mgmt.ManagementScope(@"root\CIMV2"), new Mgmt.ObjectQuery("SELECT EstimatedRunTime FROM Win32_Battery"), opts); foreach (Mgmt.ManagementBaseObject m in s.Get()) { int rt = Convert.ToInt32(m["EstimatedRunTime"] ?? -1); if (rt > 0 && rt < 71582788) runtimeMinutes = rt; break; } } catch { } });

            Task.WaitAll(t1, t2, t3, t4, t5, t6, t7, t8);

            // Health and the capacity strings are set only when both capacities are non-zero;
            // otherwise those fields keep their defaults. Example: full 45000 and design 50000
            // give 90%, "45 Wh" and "50 Wh", since the raw values are divided by 1000 before the
            // Wh label.
            if (designCap > 0 && fullCap > 0)
            {
                var pct = Math.Round(100.0 * fullCap / designCap);
                bat.HealthPercent = $"{pct}%"; bat.HealthPercentInt = (int)pct;
                bat.DesignCapacity = $"{Math.Round(designCap / 1000.0)} Wh";
                bat.FullCapacity = $"{Math.Round(fullCap / 1000.0)} Wh";
            }
            // The design voltage is divided by 1000, so 11400 is shown as "11.4 V"; zero shows the
            // placeholder "—".
            bat.Voltage = voltage > 0 ? $"{voltage / 1000.0} V" : "—";
            bat.CycleCount = cycleCount > 0 ? cycleCount.ToString() : "—";
            bat.CycleCountInt = cycleCount > 0 ? (int)cycleCount : -1;
            // A missing property was already turned into "—" by its query, and an empty string is
            // mapped to "—" here, so the text is either a real value or exactly "—".
            bat.Chemistry = string.IsNullOrEmpty(chemistry) || chemistry == "—" ? "—" : chemistry;
            bat.Manufacturer = string.IsNullOrEmpty(manufacturer) || manufacturer == "—" ? "—" : manufacturer;
            bat.EstimatedRunTimeMinutes = runtimeMinutes;
            // The check relies on the exact status text chosen in the charging query, compared
            // without regard to case.
            bat.IsOnBattery = string.Equals(bat.Status, "Sur batterie", StringComparison.OrdinalIgnoreCase);
            return bat;
        }

        /// <summary>
        /// No object or no battery gives Info. Otherwise the result starts at Ok and is raised by
        /// health, then by runtime, then changed by cycle count. The cycle step must come last
        /// because it reads the severity built up so far. Example: 75% health gives Warning, and
        /// 450 cycles at the 400 threshold turn it into Critical.
        /// </summary>
        public static ResultSeverity ComputeBatterySeverity(BatteryInfo? bat)
        {
            if (bat == null || !bat.HasBattery) return ResultSeverity.Info;
            var sev = ResultSeverity.Ok;
            int h = bat.HealthPercentInt;
            // A negative health value is treated as unknown and skipped. Below 60 always gives
            // Critical, and 60–79 gives Warning.
            if (h >= 0)
            {
                if (h < 60) sev = ResultSeverity.Critical;
                else if (h < 80) sev = WorseOf(sev, ResultSeverity.Warning);
            }
            // Remaining runtime counts only while running on battery with a known estimate. Under
            // 30 minutes is Critical and 30–59 is Warning, and neither can lower what health
            // already set.
            if (bat.IsOnBattery && bat.EstimatedRunTimeMinutes >= 0)
            {
                if (bat.EstimatedRunTimeMinutes < 30) sev = WorseOf(sev, ResultSeverity.Critical);
                else if (bat.EstimatedRunTimeMinutes < 60) sev = WorseOf(sev, ResultSeverity.Warning);
            }
            int cy = bat.CycleCountInt;
            if (cy >= 0)
            {
                int cycleThreshold = GetCycleAggravationThreshold(bat.Manufacturer);
                // Cycle count only makes things worse: Warning becomes Critical and Ok becomes
                // Info. A Critical or Info result is left as it is.
                if (sev == ResultSeverity.Warning && cy >= cycleThreshold) sev = ResultSeverity.Critical;
                else if (sev == ResultSeverity.Ok && cy >= cycleThreshold) sev = ResultSeverity.Info;
            }
            return sev;
        }

        /// <summary>
        /// A manufacturer string containing the one listed name, in any case, gets 700 cycles.
        /// Anything else, including null or empty, gets 400.
        /// </summary>
        private static int GetCycleAggravationThreshold(string? manufacturer)
        {
            if (string.IsNullOrEmpty(manufacturer)) return 400;
            string mfLower = manufacturer.ToLowerInvariant();
            if (mfLower.Contains("apple")) return 700;
            return 400;
        }

        /// <summary>
        /// Critical ranks highest, then Warning, then Info, and every other value ranks 0. On a tie
        /// the first argument is returned.
        /// </summary>
        private static ResultSeverity WorseOf(ResultSeverity a, ResultSeverity b)
        {
            int Rank(ResultSeverity s) => s switch { ResultSeverity.Critical => 3, ResultSeverity.Warning => 2, ResultSeverity.Info => 1, _ => 0 };
            return Rank(b) > Rank(a) ? b : a;
        }
    }

    /// <summary>
    /// Holds what BenchmarkService.Compute returns. Each int is clamped to 0–100.
    /// </summary>
    public class PrebuyScores
    {
        public int Office { get; set; }
        public int Media { get; set; }
        public int Gaming { get; set; }
        public int Pro { get; set; }
        /// <summary>
        /// The four *Pct values are the component ratings used to build the profiles: CPU and GPU
        /// are consumer percentiles, and RAM and storage come from fixed tiers.
        /// </summary>
        public int CpuPct { get; set; }
        public int GpuPct { get; set; }
        public int RamPct { get; set; }
        public int StoragePct { get; set; }
        /// <summary>
        /// Each of these is the benchmark entry name that was matched, or "" when nothing matched.
        /// StorageMatched is only "SSD" or "HDD", taken from HasSsd.
        /// </summary>
        public string CpuMatched { get; set; } = "";
        public string GpuMatched { get; set; } = "";
        public string StorageMatched { get; set; } = "";
        public int ProVideo { get; set; }
        public int Pro3D { get; set; }
        public int ProDev { get; set; }
        public int ProML { get; set; }
    }

    public static class BenchmarkService
    {
        /// <summary>
        /// Each list holds (name, score) pairs in file order. The lists are filled by EnsureLoaded
        /// and left empty when loading fails.
        /// </summary>
        private static List<(string Name, int Score)> _cpu = new();
        private static List<(string Name, int Score)> _gpu = new();
        private static int _cpuMax = 1, _gpuMax = 1;
        private static bool _loaded;

        /// <summary>
        /// _loaded is set only after a successful parse. A failed load therefore leaves empty lists
        /// and is tried again on the next call, and while the lists are empty every match returns
        /// score 0.
        /// </summary>
        public static void EnsureLoaded()
        {
            if (_loaded) return;
            try
            {
                var uri = new Uri("pack://application:,,,/Data/BenchmarkData.json");
                var info = Application.GetResourceStream(uri);
                string json;
                using (var stream = info.Stream)
                using (var reader = new StreamReader(stream))
                    json = reader.ReadToEnd();

                // A missing section yields an empty list rather than an exception. A score too
                // large for int makes int.Parse throw, which lands in the catch below.
                _cpu = ParseNameScoreArray(json, "cpu");
                _gpu = ParseNameScoreArray(json, "gpu");

                _cpuMax = _cpu.Where(e => !IsEnterpriseChip(e.Name)).Select(e => e.Score).DefaultIfEmpty(65000).Max();
                _gpuMax = _gpu.Where(e => !IsEnterpriseGpu(e.Name)).Select(e => e.Score).DefaultIfEmpty(41310).Max();

                _loaded = true;
            }
            catch
            {
                _cpu = new(); _gpu = new();
            }
        }

        // Parse a JSON array of {"n":"name","s":score} objects under given key
        private static List<(string Name, int Score)> ParseNameScoreArray(string json, string section)
        {
            // The section name is put into the regex unescaped, and the first key in the text with
            // that name is the one used, however deeply it is nested.
            var result = new List<(string, int)>();
            // Find the section array
            var m = System.Text.RegularExpressions.Regex.Match(json, "\"" + section + "\"\\s*:\\s*\\[");
            if (!m.Success) return result;
            // The scan starts on the '[' itself, so depth becomes 1 at once. The matching ']' is
            // found even when nested arrays come before it.
            int start = m.Index + m.Length - 1; // position of '['
            // If no closing bracket is found, end stays at start, the substring is just "[", and
            // the result is empty.
            int depth = 0, end = start;
            for (int i = start; i < json.Length; i++)
            {
                if (json[i] == '[') depth++;
                else if (json[i] == ']') { depth--; if (depth == 0) { end = i; break; } }
            }
            string arr = json.Substring(start, end - start + 1);
            // Only entries written in exactly this compact form count: no whitespace, "n" before
            // "s", a name with no quote character, and a non-negative integer score. Entries in
            // any other shape are skipped silently.
            var re = new System.Text.RegularExpressions.Regex("\\{\"n\":\"([^\"]+)\",\"s\":(\\d+)\\}");
            foreach (System.Text.RegularExpressions.Match mm in re.Matches(arr))
                result.Add((mm.Groups[1].Value, int.Parse(mm.Groups[2].Value)));
            return result;
        }

        // Chipset tier maps
        private static readonly Dictionary<string, int> _chipsetIntel = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Z790"]=80,["Z690"]=75,["Z590"]=70,["Z490"]=65,["Z390"]=58,
            ["B760"]=65,["B660"]=60,["B560"]=55,["B460"]=50,["B365"]=45,
            ["H770"]=62,["H670"]=58,["H570"]=52,["H470"]=47,["H370"]=43,
            ["H610"]=45,["H510"]=42,["H410"]=38,["H310"]=33,
            ["W790"]=88,["W680"]=82,["C621"]=85,["C422"]=80,
        };
        private static readonly Dictionary<string, int> _chipsetAmd = new(StringComparer.OrdinalIgnoreCase)
        {
            ["X670E"]=88,["X670"]=83,["X570"]=78,["X470"]=68,["X370"]=58,
            ["B650E"]=75,["B650"]=72,["B550"]=68,["B450"]=60,["B350"]=50,
            ["A620"]=55,["A520"]=48,["A320"]=40,
        };

        /// <summary>
        /// Percentiles come first. Each profile is a weighted mix whose weights add up to 1.0, so
        /// it stays within 0–100 before the later shifts, multipliers and caps.
        /// </summary>
        public static PrebuyScores Compute(SystemInfo sysInfo)
        {
            EnsureLoaded();

            var (cpuScore, cpuMatched) = MatchCpu(sysInfo.Cpu);
            var (gpuScore, gpuMatched) = MatchGpu(sysInfo.Gpu);
            int chipScore = ScoreChipset(sysInfo.Motherboard);

            int cpuPct = RankPercentile(_cpu, cpuScore, IsEnterpriseChip);
            int gpuPct = RankPercentile(_gpu, gpuScore, IsEnterpriseGpu);
            int ramPct = ScoreRam(sysInfo.RamGb);
            int storPct = ScoreStorage(sysInfo.Storage, sysInfo.HasSsd, sysInfo.StorageBusType);

            // Sat rescales a percentile so that reaching the profile's threshold already counts as
            // 100. Example: Sat(44, 55) = 4400 / 55 = 80, and Sat(75, 65) is capped at 100.
            int Sat(int pct, int threshold) => Math.Min(100, pct * 100 / Math.Max(1, threshold));
            // Example: with cpu 44, ram 72, storage 75 and gpu 30, office = 80·0.30 + 100·0.35 +
            // 100·0.25 + 100·0.10 = 94.
            int office = Clamp((int)(Sat(cpuPct, 55) * 0.30 + Sat(ramPct, 60) * 0.35 + Sat(storPct, 65) * 0.25 + Sat(gpuPct, 20) * 0.10));
            int media  = Clamp((int)(Sat(cpuPct, 55) * 0.25 + Sat(gpuPct, 45) * 0.25 + Sat(ramPct, 70) * 0.20 + Sat(storPct, 65) * 0.30));
            int gaming = Clamp((int)(gpuPct * 0.55 + cpuPct * 0.25 + ramPct * 0.15 + storPct * 0.05));
            int pro    = Clamp((int)(Sat(cpuPct, 85) * 0.40 + gpuPct * 0.25 + Sat(ramPct, 90) * 0.25 + storPct * 0.10));

            // CPU generation bonus/penalty → uniform per-profile shift
            int cpuYear = GetCpuReleaseYear(sysInfo.Cpu);
            // An unrecognised or empty CPU name gives 2018, which maps to a −5 shift.
            int genBonus = GetGenerationBonus(cpuYear);
            office = Clamp(office + genBonus);
            media  = Clamp(media  + genBonus);
            // Integer division truncates toward zero, so −5 becomes −2 and +5 becomes +2.
            gaming = Clamp(gaming + genBonus / 2);   // GPU dominant, half effect
            pro    = Clamp(pro    + genBonus);

            // Apply VRAM modifiers and hard caps
            if (sysInfo.VramGb >= 4)
            {
                int vc = sysInfo.VramGb;
                // These VRAM shifts apply only from 4 GB up. Anything below 4 GB, including 0 when
                // the size is unknown, is handled by the caps further down instead.
                int gameVram = vc >= 16 ? 8 : vc >= 12 ? 5 : vc >= 8 ? 0 : vc >= 6 ? -5 : -10;
                int proVram  = vc >= 24 ? 15 : vc >= 12 ? 8 : vc >= 8 ? 0 : vc >= 6 ? -8 : -15;
                gaming = Clamp(gaming + gameVram);
                pro    = Clamp(pro    + proVram);
            }

            // Gaming is scaled down when the GPU percentile is more than 30 points above the CPU
            // percentile. Example: gpu 95 and cpu 40 give (95 − 40 − 30) / 200 = 0.125, so a
            // gaming score of 80 becomes 70.
            double anomaly = Math.Max(0, gpuPct - cpuPct - 30) / 200.0;
            gaming = Clamp((int)(gaming * (1 - anomaly)));

            if (sysInfo.ScreenWidth >= 3840) gaming = Clamp(gaming - 5);
            else if (sysInfo.ScreenWidth >= 2560) gaming = Clamp(gaming - 2);

            // These caps run after every bonus, so no earlier shift can lift a score past them. A
            // storage rating of 22 or less means a drive recognised as a hard disk, or an
            // unrecognised one.
            if (gpuPct <= 10) gaming = Math.Min(gaming, 25);
            if (ramPct <= 30) { office = Math.Min(office, 52); media = Math.Min(media, 48); }
            if (storPct <= 22) pro = Math.Min(pro, 48);
            if (sysInfo.VramGb < 4)  pro    = Math.Min(pro,    50);
            if (sysInfo.VramGb < 4)  gaming = Math.Min(gaming, 25);

            // Pro sub-profiles — weighted percentile composites
            int vramPct = ScoreVramPct(sysInfo.VramGb);
            // When the physical core count is unknown (0 or less), the CPU percentile takes its
            // place.
            int corePct = sysInfo.CpuPhysicalCores > 0 ? ScoreCores(sysInfo.CpuPhysicalCores) : cpuPct;

            // The weights of each sub-profile add up to 1.0. The VRAM cap below applies only when
            // the size is known and under 6 GB, so an unknown size of 0 is not capped there.
            int proVideo = Clamp((int)(cpuPct * 0.10 + corePct * 0.10 + gpuPct * 0.25 + ramPct * 0.25 + storPct * 0.20 + vramPct * 0.10));
            int pro3D    = Clamp((int)(cpuPct * 0.12 + corePct * 0.13 + gpuPct * 0.25 + ramPct * 0.20 + storPct * 0.10 + vramPct * 0.20));
            int proDev   = Clamp((int)(cpuPct * 0.18 + corePct * 0.27 + ramPct * 0.30 + storPct * 0.20 + gpuPct * 0.05));
            int proML    = Clamp((int)(gpuPct * 0.30 + vramPct * 0.40 + cpuPct * 0.15 + ramPct * 0.15));

            if (storPct <= 22) { proVideo = Math.Min(proVideo, 50); pro3D = Math.Min(pro3D, 50); }
            if (sysInfo.VramGb > 0 && sysInfo.VramGb < 6) { proVideo = Math.Min(proVideo, 60); pro3D = Math.Min(pro3D, 50); proML = Math.Min(proML, 45); }

            return new PrebuyScores
            {
                Office = office, Media = media, Gaming = gaming, Pro = pro,
                CpuPct = cpuPct, GpuPct = gpuPct, RamPct = ramPct, StoragePct = storPct,
                CpuMatched = cpuMatched, GpuMatched = gpuMatched,
                StorageMatched = sysInfo.HasSsd ? "SSD" : "HDD",
                ProVideo = proVideo, Pro3D = pro3D, ProDev = proDev, ProML = proML,
            };
        }

        /// <summary>
        /// Fixed tiers: at least 24 GB gives 100, and anything under 4 GB, including 0, gives 5.
        /// </summary>
        private static int ScoreVramPct(int vramGb)
        {
            if (vramGb >= 24) return 100;
            if (vramGb >= 16) return 90;
            if (vramGb >= 12) return 80;
            if (vramGb >= 10) return 70;
            if (vramGb >= 8)  return 60;
            if (vramGb >= 6)  return 40;
            if (vramGb >= 4)  return 20;
            return 5;
        }

        // Score physical CPU cores on a 0–100 percentile scale
        private static int ScoreCores(int cores)
        {
            // Example: 6 cores fall in the 6–7 tier and give 68; 1 core or fewer gives 10.
            if (cores >= 16) return 100;
            if (cores >= 12) return 95;
            if (cores >= 10) return 90;
            if (cores >= 8)  return 82;
            if (cores >= 6)  return 68;
            if (cores >= 4)  return 50;
            if (cores >= 2)  return 20;
            return 10;
        }

        private static (int score, string matched) MatchCpu(string? raw)
        {
            // A null or empty name, or a table that failed to load, gives (0, ""), which becomes a
            // 0 percentile.
            if (string.IsNullOrEmpty(raw) || _cpu.Count == 0) return (0, "");
            raw = NormalizeCpu(raw);
            return FuzzyMatch(_cpu, raw);
        }

        /// <summary>
        /// Example: "Brand(R) Model(TM) X1-2345 CPU @ 3.70GHz" becomes "brand model x1-2345". Text
        /// like "8-Core Processor" is removed as well.
        /// </summary>
        private static string NormalizeCpu(string s)
        {
            s = s.ToLowerInvariant();
            // Strip trademark markers, clock speed and generic words
            s = Regex.Replace(s, @"\(r\)|\(tm\)|\(c\)", "");
            s = Regex.Replace(s, @"@\s*[\d\.]+\s*ghz", "");
            s = Regex.Replace(s, @"\d+-core processor|\d+-core|\bprocessor\b|\bcpu\b", "");
            s = Regex.Replace(s, @"\s+", " ").Trim();
            return s;
        }

        /// <summary>
        /// Adapters are split on ", ", and the one whose matched entry has the highest score wins.
        /// A single adapter name that itself contains ", " would be split too.
        /// </summary>
        private static (int score, string matched) MatchGpu(string? raw)
        {
            if (string.IsNullOrEmpty(raw) || _gpu.Count == 0) return (0, "");
            // Several adapters are comma-separated; keep the best match
            var parts = raw.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
            int best = 0; string bestName = "";
            foreach (var part in parts)
            {
                var key = NormalizeGpu(part);
                var (s, n) = FuzzyMatch(_gpu, key);
                if (s > best) { best = s; bestName = n; }
            }
            return (best, bestName);
        }

        private static string NormalizeGpu(string? s)
        {
            s = (s ?? "").ToLowerInvariant();
            s = Regex.Replace(s, @"\(r\)|\(tm\)|\(c\)", "");
            s = Regex.Replace(s, @"\s+", " ").Trim();
            return s;
        }

        /// <summary>
        /// Three stages run in order, and a later stage is reached only when the earlier ones find
        /// nothing. First an exact case-insensitive name match, then mutual substring containment,
        /// then word overlap. The key must already be lowercase, because only the list names are
        /// lowercased here.
        /// </summary>
        private static (int, string) FuzzyMatch(List<(string Name, int Score)> list, string key)
        {
            // An empty key (a name that cleans down to nothing) matches nothing.
            if (key.Length == 0) return (0, "");
            // exact
            var exact = list.FirstOrDefault(e => e.Name.ToLowerInvariant() == key);
            // FirstOrDefault returns a zero-score tuple when nothing matches. An entry whose score
            // is 0 is therefore treated as no match as well.
            if (exact.Score > 0) return (exact.Score, exact.Name);
            // key contained in name or name in key
            int best = 0; string bestName = "";
            foreach (var (name, score) in list)
            {
                var nl = name.ToLowerInvariant();
                // When the name and key contain one another, the highest score wins and not the
                // closest name.
                if (nl.Contains(key) || key.Contains(nl))
                {
                    if (score > best) { best = score; bestName = name; }
                }
            }
            if (best > 0) return (best, bestName);
            // word overlap
            var words = key.Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
            // best is still 0 here, since a non-zero containment result has already returned. It
            // is set again only through the word-overlap winner.
            int bestOverlap = 0, bestScore = 0; string bestWordName = "";
            foreach (var (name, score) in list)
            {
                var nameWords = name.ToLowerInvariant().Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
                // Words of 2 characters or fewer, such as "i7" or "ti", are not counted. Ties on
                // overlap go to the higher score. A name is kept only when the shared words include
                // the model number (a word with a digit), so "intel" and "core" alone match nothing.
                var shared = words.Where(w => w.Length > 2 && nameWords.Contains(w)).ToList();
                // Words are split on spaces and hyphens, so in "x1-2345" the piece "x1" is too
                // short to count, while "2345" counts and supplies the required digit.
                if (!shared.Any(w => w.Any(char.IsDigit))) continue;
                int overlap = shared.Count;
                if (overlap > bestOverlap || (overlap == bestOverlap && score > bestScore))
                { bestOverlap = overlap; bestScore = score; bestWordName = name; best = score; }
            }
            // Require at least 2 meaningful word matches to avoid false positives
            if (bestOverlap < 2) return (0, "");
            return (best, bestWordName);
        }

        /// <summary>
        /// Only the first run of digits is read, so "15.9 GB" is rated as 15 (55) and "16 GB" gives
        /// 72. A string with no digits gives 20.
        /// </summary>
        private static int ScoreRam(string ramGb)
        {
            // Use first number only
            var m = Regex.Match(ramGb ?? "", @"(\d+)");
            if (!m.Success) return 20;
            int gb = int.Parse(m.Groups[1].Value);
            if (gb >= 64) return 100;
            if (gb >= 32) return 85;
            if (gb >= 16) return 72;
            if (gb >= 12) return 55;
            if (gb >= 8)  return 38;
            if (gb >= 6)  return 30;
            if (gb >= 4)  return 20;
            return 8;
        }

        private static int ScoreStorage(string? storage, bool hasSsd, string? busType)
        {
            string sl = (storage ?? "").ToLowerInvariant();
            // The bus type is compared with exact, case-sensitive text. The description, on the
            // other hand, is lowercased before any substring test.
            bool isNvme = busType == "NVMe" || sl.Contains("nvme");
            if (isNvme)
            {
                // Gen3 NVMe scores below Gen4+
                return IsGen4Nvme(sl) ? 90 : 75;
            }
            // Both SSD rules give 55. A description that mentions one of the listed disk terms
            // gives 22, and any other non-SSD drive gives 12.
            if (busType == "SATA" && hasSsd) return 55;
            if (hasSsd || sl.Contains("ssd") || sl.Contains("870 evo") || sl.Contains("860 evo") || sl.Contains("mx500") || sl.Contains("a400")) return 55;
            if (sl.Contains("7200") || sl.Contains("barracuda") || sl.Contains("wd blue") || sl.Contains("wd black")) return 22;
            return hasSsd ? 55 : 12;
        }

        /// <summary>
        /// The input is the lowercased description. A generation phrase, a listed model token or
        /// either regex is enough to rate the drive as fourth generation or newer; anything else is
        /// taken as older and scores 75.
        /// </summary>
        private static bool IsGen4Nvme(string sl)
        {
            if (sl.Contains("gen4") || sl.Contains("gen 4") || sl.Contains("pcie 4") ||
                sl.Contains("pcie4") || sl.Contains("pcie gen4") || sl.Contains("pcie 4.0"))
                return true;
            // Known PCIe 4.0 model tokens (both generic-label and descriptive naming)
            foreach (var m in new[] {
                "980 pro", "990 pro", "990 evo", "9100 pro",
                "sn850", "sn770", "sn740", "sn7100", "sn8100",
                "firecuda 530", "firecuda 540",
                "p5 plus", "t500", "t700", "t705", "kc3000",
                "fury renegade", "renegade", "nv3", "nm790", "nm800", "nm900",
                "platinum p41", "p44 pro", "mp600", "mp700",
                "legend 800", "legend 840", "legend 960", "rocket 4" })
                if (sl.Contains(m)) return true;
            if (Regex.IsMatch(sl, @"om\dp[a-z]p4")) return true;
            // Micron PCIe 4.0 consumer drives
            if (Regex.IsMatch(sl, @"micron[ _]?(2450|3400|2550|2500|3500)")) return true;
            return false;
        }

        /// <summary>
        /// _chipsetAmd is searched before _chipsetIntel. The first key found anywhere in the text,
        /// ignoring case, gives the value, and a name with no key, or an empty one, gives 50.
        /// </summary>
        private static int ScoreChipset(string? motherboard)
        {
            if (string.IsNullOrEmpty(motherboard)) return 50;
            foreach (var kv in _chipsetAmd)
                if (motherboard.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    return kv.Value;
            foreach (var kv in _chipsetIntel)
                if (motherboard.IndexOf(kv.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    return kv.Value;
            return 50;
        }

        // Percentage of consumer parts whose score is at or below the given score.
        private static int RankPercentile(List<(string Name, int Score)> list, int score, Func<string, bool> isEnterprise)
        {
            // No match (score 0) gives 0. Example: with 200 consumer entries, 150 of them scoring
            // at or below the given score, the result is 75.
            if (score <= 0) return 0;
            // Enterprise entries can still be matched by name. They are only left out of the
            // percentile, so a matched enterprise part that beats every consumer part ends up at
            // 100.
            var consumer = list.Where(e => !isEnterprise(e.Name)).ToList();
            if (consumer.Count == 0) return 0;
            return Clamp((int)(consumer.Count(e => e.Score <= score) * 100.0 / consumer.Count));
        }

        /// <summary>
        /// Both enterprise checks are plain case-insensitive substring tests on the entry name.
        /// </summary>
        private static bool IsEnterpriseChip(string name)
        {
            var n = name.ToLowerInvariant();
            return n.Contains("epyc") || n.Contains("xeon") || n.Contains("threadripper pro");
        }

        private static bool IsEnterpriseGpu(string name)
        {
            var n = name.ToLowerInvariant();
            return n.Contains("quadro") || n.Contains("tesla") || n.Contains("rtx pro") ||
                   n.Contains("rtx a") || n.Contains(" a2000") || n.Contains(" a4000") ||
                   n.Contains(" a5000") || n.Contains(" a6000") || n.Contains("nvidia l") ||
                   n.Contains("firepro") || n.Contains("radeon pro");
        }

        // Extract approximate release year from CPU name.
        // Intel: the thousands of the "i3/i5/i7/i9-NNNN(N)" model number give the generation.
        // AMD: "Ryzen N NNNN" — first digit of 4-digit series = generation.
        internal static int GetCpuReleaseYear(string cpuName)
        {
            // A null or empty name, or one no rule recognises, gives 2018.
            if (string.IsNullOrEmpty(cpuName)) return 2018;
            var n = cpuName.ToLowerInvariant();
            // Intel Core Ultra
            if (n.Contains("core ultra")) return 2024;
            // Intel Core i3/i5/i7/i9 with 4- or 5-digit model numbers (i7-8700K, i9-12900K)
            var im = System.Text.RegularExpressions.Regex.Match(n, @"i[3579]-(\d{4,5})");
            if (im.Success)
            {
                int model = int.Parse(im.Groups[1].Value);
                // Integer division by 1000 gives the generation. Example: 8700 gives 8, which is
                // 2018, and 12900 gives 12, which is 2022. Index 0 is only filler, and 14 is the
                // last index in the table.
                int gen = model / 1000;
                int[] gMap = { 0, 2011, 2012, 2013, 2015, 2015, 2015, 2017, 2018, 2019, 2020, 2021, 2022, 2023, 2024 };
                if (gen >= 1 && gen < gMap.Length) return gMap[gen];
                // Only five-digit models of generation 15 or higher reach this line, and they all
                // return 2024.
                if (gen >= 14) return 2024;   // later generations
            }
            // AMD Ryzen AI Max (checked before generic Ryzen AI)
            if (n.Contains("ryzen ai max")) return 2025;
            // AMD Ryzen AI
            if (n.Contains("ryzen ai")) return 2024;
            // AMD Ryzen N NNNN
            var ar = System.Text.RegularExpressions.Regex.Match(n, @"ryzen\s+\d+\s+(\d{4})");
            // A four-digit series starting with 0 matches none of the cases and falls through to
            // the budget check and then to 2018.
            if (ar.Success)
                switch (int.Parse(ar.Groups[1].Value) / 1000)
                {
                    case 1: return 2017;
                    case 2: return 2018;
                    case 3: return 2019;
                    case 4: return 2020;
                    case 5: return 2021;
                    case 6: case 7: return 2022;
                    case 8: return 2024;
                    case 9: return 2024;
                }
            // Budget chip fallbacks
            if (n.Contains("celeron") || n.Contains("pentium") || n.Contains("athlon")) return 2015;
            return 2018;
        }

        /// <summary>
        /// Example: 2024 gives +5, 2020 gives 0 and 2016 gives −10. Anything before 2015 gives −15.
        /// </summary>
        private static int GetGenerationBonus(int releaseYear)
        {
            if (releaseYear >= 2025) return +8;
            if (releaseYear >= 2023) return +5;
            if (releaseYear >= 2021) return +2;
            if (releaseYear >= 2019) return 0;
            if (releaseYear >= 2017) return -5;
            if (releaseYear >= 2015) return -10;
            return -15;
        }

        /// <summary>
        /// Keeps every profile and percentile within 0–100 after each shift.
        /// </summary>
        private static int Clamp(int v) => Math.Max(0, Math.Min(100, v));
    }
}

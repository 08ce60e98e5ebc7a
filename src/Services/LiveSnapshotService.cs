using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DiagHubv2.Services
{
    /// <summary>
    /// What the PC is doing when a symptom's result opens: load and temperatures, the busiest
    /// processes, and what the symptom asks for beside them (fan, battery, start-up programs).
    /// </summary>
    internal static class LiveSnapshotService
    {
        private const double Gb = 1024.0 * 1024 * 1024;

        /// <summary>
        /// Takes the first samples of the processor counter and of each process's CPU time, so
        /// the first capture shows real loads rather than zeros.
        /// </summary>
        public static void WarmUp()
        {
            try { SensorsLive.GetSensorsData(); }
            catch { }
            ProcessMonitor.Prime();
        }

        public static LiveSnapshot CaptureForSymptom(string symptomKey)
        {
            var snap = new LiveSnapshot();
            string key = (symptomKey ?? "").ToLowerInvariant();
            if (key == "crash")
            {
                snap.Note = "Un plantage ne se voit pas en direct : ce sont les mises à jour et les pilotes vérifiés ci-dessous qui en disent le plus.";
                return snap;
            }

            try
            {
                var sensors = SensorsLive.GetSensorsData();
                var cpu = sensors.SystemMetrics.FirstOrDefault(m => m.Name == "CPU usage");
                if (cpu != null) snap.Metrics["cpuPct"] = cpu.Value;
                AddMax(snap, "cpuTempC", sensors.Temperatures.Where(t => t.Source == "ACPI"));
                AddMax(snap, "gpuTempC", sensors.Temperatures.Where(t => t.Source == "D3DKMT"));
            }
            catch { }

            var (total, available) = NativeMethods.GetPhysicalMemory();
            if (total > 0)
            {
                snap.Metrics["ramUsedPct"] = 100.0 * (total - available) / total;
                snap.Metrics["ramUsedGb"] = (total - available) / Gb;
                snap.Metrics["ramTotalGb"] = total / Gb;
            }

            if (key == "noise")
            {
                // The GPU fan is the one fan Windows reports without a maker's driver.
                var fans = new List<SensorReading>();
                try { D3DKmtGpu.Read(new List<SensorReading>(), fans); }
                catch { }
                AddMax(snap, "fanRpm", fans);
            }
            else if (key == "battery")
            {
                try
                {
                    var power = SystemInformation.PowerStatus;
                    // The status is a set of flags (High, Charging...): only NoSystemBattery or
                    // Unknown alone mean there is no battery.
                    bool hasBattery = power.BatteryChargeStatus != BatteryChargeStatus.NoSystemBattery && power.BatteryChargeStatus != BatteryChargeStatus.Unknown;
                    if (hasBattery && power.BatteryLifePercent <= 1) snap.Metrics["batteryChargePct"] = power.BatteryLifePercent * 100;
                    // -1 while plugged in or when Windows has no estimate yet.
                    if (hasBattery && power.BatteryLifeRemaining > 0) snap.Metrics["batteryRunMinutes"] = power.BatteryLifeRemaining / 60;
                }
                catch { }
            }

            // All processes, busiest first (CPU, then memory).
            var processes = ProcessMonitor.GetTopProcesses(int.MaxValue);
            snap.TopProcesses = processes.Take(5).ToList();

            if (key == "slow" || key == "boot")
            {
                try
                {
                    var enabled = StartupService.GetStartupEntries().Where(e => e.IsEnabled).ToList();
                    snap.StartupAppsCount = enabled.Count;
                    // The heaviest are the start-up programs running now with the most memory.
                    var memoryByName = processes.GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                        .ToDictionary(g => g.Key, g => g.Sum(p => p.MemoryMb), StringComparer.OrdinalIgnoreCase);
                    snap.TopStartupImpact = enabled
                        .Select(e => (e.Name, Mb: memoryByName.TryGetValue(ProgramName(e.Command), out long mb) ? mb : 0))
                        .Where(e => e.Mb > 0)
                        .OrderByDescending(e => e.Mb)
                        .Take(3)
                        .Select(e => e.Name)
                        .ToList();
                }
                catch { }
            }

            if (snap.Metrics.Count == 0 && snap.TopProcesses.Count == 0)
                snap.Note = "Les mesures en direct ne sont pas disponibles sur ce PC.";
            return snap;
        }

        private static void AddMax(LiveSnapshot snap, string key, IEnumerable<SensorReading> readings)
        {
            var values = readings.Select(r => r.Value).ToList();
            if (values.Count > 0) snap.Metrics[key] = values.Max();
        }

        /// <summary>The process name a start-up command runs under: its program's file name without extension.</summary>
        private static string ProgramName(string command)
        {
            try { return Path.GetFileNameWithoutExtension(StartupService.ExePath(command)) ?? ""; }
            catch { return ""; }
        }
    }
}

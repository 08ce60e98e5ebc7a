/*
 * Estimates whether the CPU is being held below its maximum clock by sampling two performance
 * counters for a few seconds on the calling thread. It averages the valid samples and then reads
 * the hottest ACPI zone from TemperatureService. The frequency, load and temperature are
 * classified into a ThrottleResult. A null return means the counters could not be created, no
 * usable sample was taken, or something else threw.
 */
using System;
using System.Linq;
using System.Management;
using System.Threading;

namespace DiagHubv2.Services
{
    public enum ThrottleReason { None, Thermal, Power, Unknown }

    public class ThrottleResult
    {
        public bool Detected { get; set; }
        public int AvgMaxFreqPercent { get; set; }
        public int AvgCpuLoadPercent { get; set; }
        public double MaxTempCelsius { get; set; }
        public ThrottleReason Reason { get; set; }
        public string Detail { get; set; }
    }

    internal static class ThrottleDetectionService
    {
        public static ThrottleResult Detect(int sampleMs = 5000)
        {
            try
            {
                System.Diagnostics.PerformanceCounter pcMaxFreq = null;
                System.Diagnostics.PerformanceCounter pcCpuTime = null;

                try
                {
                    pcMaxFreq = new System.Diagnostics.PerformanceCounter(
                        "Processor Information", "% of Maximum Frequency", "_Total", true);
                    pcCpuTime = new System.Diagnostics.PerformanceCounter(
                        "Processor", "% Processor Time", "_Total", true);
                }
                catch { return null; }

                // Rate counters report 0 on their first read, so this primes them before the
                // measured samples are taken.
                try { pcMaxFreq.NextValue(); pcCpuTime.NextValue(); } catch { }

                Thread.Sleep(500);

                // One sample per half second, with at least two: the default 5000 ms gives 10
                // samples, about 5.5 s including the initial wait, and 800 ms gives 2.
                int stepCount = Math.Max(2, sampleMs / 500);
                double[] freqSamples = new double[stepCount];
                double[] cpuSamples = new double[stepCount];

                for (int i = 0; i < stepCount; i++)
                {
                    Thread.Sleep(500);
                    try
                    {
                        freqSamples[i] = pcMaxFreq.NextValue();
                        cpuSamples[i] = pcCpuTime.NextValue();
                    }
                    catch
                    {
                        // -1 marks a failed read so the filters below can drop it without shifting
                        // the other samples.
                        freqSamples[i] = -1;
                        cpuSamples[i] = -1;
                    }
                }

                pcMaxFreq.Dispose();
                pcCpuTime.Dispose();

                // Frequency must be strictly positive to count, while a load of exactly 0 is kept
                // as a real idle reading.
                var validFreq = freqSamples.Where(f => f > 0).ToArray();
                var validCpu = cpuSamples.Where(c => c >= 0).ToArray();

                if (validFreq.Length == 0 || validCpu.Length == 0)
                    return null;

                int avgFreq = (int)Math.Round(validFreq.Average());
                int avgCpu = (int)Math.Round(validCpu.Average());

                // Stays 0 when no thermal zone is available, which sends any detected throttling
                // to the Power branch below.
                double maxTemp = 0;
                try
                {
                    var acpiTemps = TemperatureService.GetAcpiTemperatures();
                    if (acpiTemps != null && acpiTemps.Count > 0)
                        maxTemp = acpiTemps.Max(t => t.Item2);
                }
                catch { }

                var r = new ThrottleResult
                {
                    AvgMaxFreqPercent = avgFreq,
                    AvgCpuLoadPercent = avgCpu,
                    MaxTempCelsius = maxTemp
                };

                // Below 15 % load the CPU may be slowing down simply because it is idle, so low
                // frequency proves nothing.
                if (avgCpu < 15)
                {
                    r.Reason = ThrottleReason.Unknown;
                    r.Detected = false;
                    r.Detail = "CPU au repos pendant l'echantillon, conclusion impossible";
                    return r;
                }

                // Under load, an average under 80 % of maximum frequency counts as throttling. For
                // example, 65 % frequency at 70 % load with a zone at 85 °C is reported as
                // Thermal, and the same sample at 60 °C as Power.
                if (avgFreq < 80)
                {
                    r.Detected = true;
                    if (maxTemp >= 80)
                    {
                        r.Reason = ThrottleReason.Thermal;
                        r.Detail = $"Bridage thermique : freq a {avgFreq}% sous charge, temp max {maxTemp:F0}°C";
                    }
                    else
                    {
                        r.Reason = ThrottleReason.Power;
                        r.Detail = $"Bridage non thermique : freq a {avgFreq}% sous charge sans temp critique (souvent batterie / mode eco)";
                    }
                    return r;
                }

                r.Detected = false;
                r.Reason = ThrottleReason.None;
                r.Detail = $"Freq stable a {avgFreq}% sous {avgCpu}% de charge, pas de bridage detecte";
                return r;
            }
            catch { return null; }
        }
    }
}

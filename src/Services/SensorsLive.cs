using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Live sensor readings: temperatures of the ACPI thermal zones (WMI) and of the GPU (D3DKMT),
    /// and the processor and memory load. A source that fails is left out of the result.
    /// </summary>
    internal static class SensorsLive
    {
        private static readonly object _cpuLock = new object();
        private static PerformanceCounter _cpuCounter;

        public static SensorsLiveData GetSensorsData()
        {
            var data = new SensorsLiveData();
            foreach (var zone in TemperatureService.GetAcpiTemperatures())
                data.Temperatures.Add(new SensorReading { Name = zone.Item1, Value = zone.Item2, Source = "ACPI" });
            data.Temperatures.AddRange(GetTemperaturesLight());

            double cpu = ReadCpuPercent();
            if (cpu >= 0)
                data.SystemMetrics.Add(new SensorReading { Name = "CPU usage", Value = cpu, Source = "PerformanceCounter" });
            var (total, available) = NativeMethods.GetPhysicalMemory();
            if (total > 0)
                data.SystemMetrics.Add(new SensorReading { Name = "RAM usage", Value = 100.0 * (total - available) / total, Source = "GlobalMemoryStatusEx" });
            return data;
        }

        /// <summary>
        /// The GPU temperatures only: one kernel call, with no WMI query.
        /// </summary>
        public static List<SensorReading> GetTemperaturesLight()
        {
            var temps = new List<SensorReading>();
            try { D3DKmtGpu.Read(temps, new List<SensorReading>()); }
            catch { }
            return temps;
        }

        /// <summary>
        /// Processor load in %, from a counter kept between calls. A rate counter needs two
        /// samples, so the call that creates it gives -1, as does a counter Windows refuses.
        /// </summary>
        private static double ReadCpuPercent()
        {
            lock (_cpuLock)
            {
                try
                {
                    if (_cpuCounter == null)
                    {
                        _cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
                        _cpuCounter.NextValue();
                        return -1;
                    }
                    return Math.Min(100, _cpuCounter.NextValue());
                }
                catch { return -1; }
            }
        }
    }
}

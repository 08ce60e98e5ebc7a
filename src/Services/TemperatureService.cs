/*
 * Reads the ACPI thermal zones exposed by WMI and returns one (label, °C) pair per zone with a
 * positive reading, in the order WMI enumerates them. Any WMI failure, including the two-second
 * enumeration timeout, is swallowed, and the list gathered so far is returned, possibly empty.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;

namespace DiagHubv2.Services
{
    internal static class TemperatureService
    {
        internal static List<Tuple<string, double>> GetAcpiTemperatures()
        {
            var result = new List<Tuple<string, double>>();
            try
            {
                var scope = new ManagementScope(@"root\WMI");
                var query = new ObjectQuery("SELECT InstanceName,CurrentTemperature FROM MSAcpi_ThermalZoneTemperature");
                var opts = new EnumerationOptions { Timeout = TimeSpan.FromSeconds(2) };
                using (var searcher = new ManagementObjectSearcher(scope, query, opts))
                {
                    int zoneIndex = 0;
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        // The WMI value is in tenths of a kelvin, so 3031 becomes 303.1 K and then
                        // 29.95 °C. Zones that report zero or nothing are skipped.
                        double kelvin = Convert.ToDouble(mo["CurrentTemperature"] ?? 0);
                        if (kelvin <= 0) continue;

                        double celsius = kelvin / 10.0 - 273.15;
                        string instance = (mo["InstanceName"] ?? "").ToString();
                        string friendly = FriendlyAcpiName(instance, zoneIndex);

                        result.Add(Tuple.Create(friendly, celsius));
                        // Only counts kept zones, so the fallback numbering has no gaps from
                        // skipped zones.
                        zoneIndex++;
                    }
                }
            }
            catch { }
            return result;
        }

        private static string FriendlyAcpiName(string instanceName, int index)
        {
            if (string.IsNullOrWhiteSpace(instanceName))
                return $"Zone thermique #{index + 1}";

            // Takes the first digits after "TZ" in the instance name, so a name containing "TZ00"
            // gives zone #1. Names without such digits fall back to the running index.
            var match = Regex.Match(instanceName, @"TZ(\d+)", RegexOptions.IgnoreCase);
            if (match.Success && int.TryParse(match.Groups[1].Value, out int tzNum))
                return $"Zone thermique #{tzNum + 1}";

            return $"Zone thermique #{index + 1}";
        }
    }
}

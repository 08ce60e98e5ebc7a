using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    /// <summary>
    /// State of the antivirus protection: Windows Defender's own WMI classes, or the Windows
    /// Security Center's list when another antivirus protects the PC.
    /// </summary>
    internal static class SecurityService
    {
        private const string DefenderNs = @"root\Microsoft\Windows\Defender";
        private const string DefenderName = "Windows Defender";
        private const string Disclaimer = "DiagHub lit l'état de la protection tel que Windows le rapporte. Aucun antivirus ne détecte 100 % des menaces : reste prudent avec les téléchargements et les pièces jointes.";

        public static SecurityInfo GetSecurityStatus()
        {
            var info = new SecurityInfo { ActiveProtection = "-", Disclaimer = Disclaimer };
            bool defenderAnswered = ReadDefender(info);
            bool centerAnswered = false;
            if (info.ActiveProtection != DefenderName) centerAnswered = ReadSecurityCenter(info);
            // Neither source answered: the state is unknown, not unprotected.
            if (!defenderAnswered && !centerAnswered)
                return new SecurityInfo { State = ResultSeverity.Info, Disclaimer = Disclaimer };

            info.IsAvailable = true;
            (info.State, info.StateLabel) = Rate(info);
            return info;
        }

        /// <summary>
        /// The worst finding wins: no antivirus, then real-time protection off, then signatures
        /// over a week old, then several threats in 30 days, then no Defender scan in 30 days.
        /// </summary>
        private static (ResultSeverity, string) Rate(SecurityInfo info)
        {
            if (info.ActiveProtection == "-") return (ResultSeverity.Critical, "securityNone");
            if (!info.IsRealtimeOn) return (ResultSeverity.Critical, "securityDisabled");
            if (!info.AreSignaturesUpToDate) return (ResultSeverity.Warning, "securityWatchSignatures");
            if (info.ThreatCount30Days >= 3) return (ResultSeverity.Warning, "securityWatchActivity");
            // Another antivirus's scans are not visible to Windows.
            if (info.ActiveProtection == DefenderName && (info.LastScanDate == null || (DateTime.Now - info.LastScanDate.Value).Days > 30))
                return (ResultSeverity.Warning, "securityWatchScan");
            if (info.ThreatCount30Days > 0) return (ResultSeverity.Ok, "securityActivityRecent");
            return (ResultSeverity.Ok, "securityProtected");
        }

        /// <summary>
        /// Fills the Defender fields when Defender is the active antivirus (not disabled, not in
        /// passive mode beside another product), and its detections of the last 30 days.
        /// Returns false when Defender's namespace does not answer.
        /// </summary>
        private static bool ReadDefender(SecurityInfo info)
        {
            try
            {
                var status = DiagUtils.Wmi(DefenderNs, "SELECT * FROM MSFT_MpComputerStatus").FirstOrDefault();
                if (status == null) return false;
                // AMRunningMode only exists from Windows 10 1903 on.
                string mode = Prop(status, "AMRunningMode") as string ?? "";
                if (true.Equals(Prop(status, "AntivirusEnabled")) && mode.IndexOf("Passive", StringComparison.OrdinalIgnoreCase) < 0)
                {
                    info.ActiveProtection = DefenderName;
                    info.IsRealtimeOn = true.Equals(Prop(status, "RealTimeProtectionEnabled"));
                    // The age is in days; 65535 and above mean never updated.
                    long age = Convert.ToInt64(Prop(status, "AntivirusSignatureAge") ?? 65535L);
                    info.AreSignaturesUpToDate = age <= 7;
                    info.SignaturesAge = age >= 65535 ? "-" : age == 0 ? "aujourd'hui" : age == 1 ? "hier" : "il y a " + age + " jours";
                    DateTime? quick = Date(Prop(status, "QuickScanEndTime"));
                    DateTime? full = Date(Prop(status, "FullScanEndTime"));
                    if (full != null && (quick == null || full > quick)) { info.LastScanDate = full; info.LastScanType = "Analyse complète"; }
                    else if (quick != null) { info.LastScanDate = quick; info.LastScanType = "Analyse rapide"; }
                }
                ReadThreats(info);
                return true;
            }
            catch { return false; }
        }

        private static void ReadThreats(SecurityInfo info)
        {
            try
            {
                var names = new Dictionary<string, string>();
                foreach (var t in DiagUtils.Wmi(DefenderNs, "SELECT ThreatID,ThreatName FROM MSFT_MpThreat"))
                    names[(t["ThreatID"] ?? "").ToString()] = (t["ThreatName"] ?? "").ToString();

                DateTime since = DateTime.Now.AddDays(-30);
                var recent = new List<ThreatInfo>();
                foreach (var d in DiagUtils.Wmi(DefenderNs, "SELECT ThreatID,InitialDetectionTime,ThreatStatusID FROM MSFT_MpThreatDetection"))
                {
                    DateTime? at = Date(d["InitialDetectionTime"]);
                    if (at == null || at < since) continue;
                    names.TryGetValue((d["ThreatID"] ?? "").ToString(), out string name);
                    recent.Add(new ThreatInfo { Name = string.IsNullOrEmpty(name) ? "Menace inconnue" : name, DetectedAt = at, ActionTaken = ThreatAction(Convert.ToInt32(d["ThreatStatusID"] ?? 0)) });
                }
                info.ThreatCount30Days = recent.Count;
                info.RecentThreats = recent.OrderByDescending(t => t.DetectedAt).Take(10).ToList();
            }
            catch { }
        }

        /// <summary>MSFT_MpThreatDetection.ThreatStatusID; codes above 100 are failed actions.</summary>
        private static string ThreatAction(int status)
        {
            switch (status)
            {
                case 1: return "Détectée";
                case 2: return "Nettoyée";
                case 3: return "Mise en quarantaine";
                case 4: return "Supprimée";
                case 5: return "Autorisée";
                case 6: return "Bloquée";
                default: return status > 100 ? "Échec du traitement" : "-";
            }
        }

        /// <summary>
        /// The Security Center's antivirus with protection on, another product before Defender.
        /// productState: bit 12 set when on, bits 4 to 7 zero when the signatures are up to date.
        /// Returns false when the Security Center does not answer.
        /// </summary>
        private static bool ReadSecurityCenter(SecurityInfo info)
        {
            try
            {
                var active = DiagUtils.Wmi(@"root\SecurityCenter2", "SELECT displayName,productState FROM AntiVirusProduct")
                    .Select(p => (Name: (p["displayName"] ?? "").ToString(), State: Convert.ToInt64(p["productState"] ?? 0L)))
                    .Where(p => (p.State & 0x1000) != 0 && p.Name.Length > 0)
                    .OrderBy(p => p.Name.Equals(DefenderName, StringComparison.OrdinalIgnoreCase) ? 1 : 0)
                    .ToList();
                if (active.Count > 0)
                {
                    info.ActiveProtection = active[0].Name;
                    info.IsRealtimeOn = true;
                    info.AreSignaturesUpToDate = (active[0].State & 0xF0) == 0;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>A property the class may lack on older Windows reads as null.</summary>
        private static object Prop(ManagementBaseObject mo, string name)
        {
            try { return mo[name]; }
            catch { return null; }
        }

        private static DateTime? Date(object cimDate)
        {
            try { return cimDate == null ? (DateTime?)null : ManagementDateTimeConverter.ToDateTime(cimDate.ToString()); }
            catch { return null; }
        }
    }
}

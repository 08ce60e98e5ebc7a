using System;
using System.Collections.Generic;

namespace DiagHubv2.Models
{
    /// <summary>
    /// Un scan enregistré dans l'historique (PcHistoryService, un fichier JSON par scan).
    /// Les scores et pourcentages vont de 0 à 100 ; -1 veut dire "pas de mesure".
    /// </summary>
    public class ScanRecord
    {
        /// <summary>
        /// Nom du fichier, posé par PcHistoryService.SaveScan.
        /// </summary>
        public string Id { get; set; } = "";
        public DateTime Timestamp { get; set; }
        public string MachineName { get; set; } = "";
        public string UserLabel { get; set; } = "";
        /// <summary>
        /// "health" ou "prebuy".
        /// </summary>
        public string ScanMode { get; set; } = "";
        /// <summary>
        /// 2 depuis la refonte du scoring thermique ; les scans plus anciens se relisent à 1.
        /// </summary>
        public int ScoreVersion { get; set; } = 2;
        public int HealthScore { get; set; } = -1;
        public int PowerScore { get; set; } = -1;
        public int OfficeScore { get; set; } = -1;
        public int MediaScore { get; set; } = -1;
        public int GamingScore { get; set; } = -1;
        public int ProScore { get; set; } = -1;
        public int StorageScore { get; set; } = -1;
        public int TemperatureScore { get; set; } = -1;
        public int UpdatesScore { get; set; } = -1;
        public int StartupScore { get; set; } = -1;
        public int BatteryCardScore { get; set; } = -1;
        public int BatteryHealthPct { get; set; } = -1;
        public bool HasBattery { get; set; }
        public bool HasSsd { get; set; }
        public string CpuName { get; set; } = "";
        public string GpuName { get; set; } = "";
        /// <summary>
        /// Texte de SystemInfo.RamGb, "-" quand inconnu.
        /// </summary>
        public string RamGb { get; set; } = "";
        public int CpuPct { get; set; } = -1;
        public int RamPct { get; set; } = -1;
        public int GpuPct { get; set; } = -1;
        public int StoragePct { get; set; } = -1;
        public int CriticalCount { get; set; }
        public int WarningCount { get; set; }
        public string MainIssue { get; set; } = "";
        /// <summary>
        /// "type:score:détecté" séparés par "|".
        /// </summary>
        public string ComponentGradesRaw { get; set; } = "";
    }

    /// <summary>
    /// Tous les scans d'un même PC, avec le dernier scan santé et le dernier scan préachat.
    /// </summary>
    public class PcGroup
    {
        public string MachineName { get; set; } = "";
        public string UserLabel { get; set; } = "";
        public ScanRecord LatestHealth { get; set; }
        public ScanRecord LatestPrebuy { get; set; }

        /// <summary>
        /// Le nom donné par l'utilisateur, sinon le nom de la machine.
        /// </summary>
        public string DisplayLabel => string.IsNullOrEmpty(UserLabel) ? MachineName : UserLabel;

        /// <summary>
        /// Le plus récent des deux derniers scans, null quand le groupe n'en a aucun.
        /// </summary>
        private ScanRecord Latest =>
            LatestPrebuy == null || (LatestHealth != null && LatestHealth.Timestamp > LatestPrebuy.Timestamp)
                ? LatestHealth : LatestPrebuy;

        public DateTime LastScanTime => Latest?.Timestamp ?? DateTime.MinValue;
        /// <summary>
        /// Score du dernier scan (santé ou puissance), -1 sans scan.
        /// </summary>
        public int GlobalScore => Latest == null ? -1 : Latest == LatestHealth ? Latest.HealthScore : Latest.PowerScore;
        public string CpuName => Latest?.CpuName ?? "-";
        public string RamGb => Latest?.RamGb ?? "-";
        public bool HasSsd => Latest?.HasSsd ?? false;
    }

    /// <summary>
    /// Avancement d'une analyse longue (scan Defender, recherche Windows Update).
    /// </summary>
    public class ScanProgress
    {
        public ScanState State { get; set; }
        /// <summary>
        /// 0 à 100.
        /// </summary>
        public int Percent { get; set; }
        public string Message { get; set; } = "";
        public int ThreatsFound { get; set; }
    }

    public enum ScanState { Idle, Starting, Scanning, Cancelling, CompleteClean, CompleteThreats, Failed, NotAvailable }

    /// <summary>
    /// Verdict de l'analyse d'un symptôme (SymptomAnalysisService).
    /// </summary>
    public class SymptomAnalysisResult
    {
        public string SymptomKey { get; set; } = "";
        public string SymptomLabel { get; set; } = "";
        public ResultSeverity Severity { get; set; }
        public string Verdict { get; set; } = "";
        public string VerdictDetail { get; set; } = "";
        public string Advice { get; set; } = "";
        public string SearchQuery { get; set; } = "";
        public bool SuggestFullAnalysis { get; set; }
        public DateTime AnalyzedAt { get; set; } = DateTime.Now;
        /// <summary>
        /// Cartes vérifiées pour ce symptôme, posées par la fenêtre après l'analyse.
        /// </summary>
        public List<CardVerification> VerifiedCards { get; set; } = new List<CardVerification>();
    }

    public class CardVerification
    {
        public string Key { get; set; } = "";
        public string Label { get; set; } = "";
        public ResultSeverity Severity { get; set; }
    }

    /// <summary>
    /// État de la protection antivirus (SecurityService).
    /// </summary>
    public class SecurityInfo
    {
        /// <summary>
        /// False quand l'état n'a pas pu être lu.
        /// </summary>
        public bool IsAvailable { get; set; }
        public ResultSeverity State { get; set; }
        /// <summary>
        /// Clé de traduction de l'état (ex. "securityProtected", "securityWatchSignatures").
        /// </summary>
        public string StateLabel { get; set; } = "";
        public bool IsRealtimeOn { get; set; }
        /// <summary>
        /// Nom de l'antivirus actif (ex. "Windows Defender").
        /// </summary>
        public string ActiveProtection { get; set; } = "";
        public bool AreSignaturesUpToDate { get; set; }
        /// <summary>
        /// Âge lisible des signatures, "-" quand inconnu.
        /// </summary>
        public string SignaturesAge { get; set; } = "-";
        public DateTime? LastScanDate { get; set; }
        public string LastScanType { get; set; }
        public int ThreatCount30Days { get; set; }
        public List<ThreatInfo> RecentThreats { get; set; } = new List<ThreatInfo>();
        public string Disclaimer { get; set; } = "";
    }

    public class ThreatInfo
    {
        public string Name { get; set; }
        public DateTime? DetectedAt { get; set; }
        public string ActionTaken { get; set; }
    }

    /// <summary>
    /// Étape de l'installation des mises à jour Windows.
    /// </summary>
    public enum InstallState { Idle, Searching, Downloading, Installing, Complete, Failed, NeedsElevation }
}

using System;
using System.Collections.Generic;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    /// <summary>
    /// Cause probable qui relie plusieurs résultats (SystemInfoService.SynthesizePatterns).
    /// </summary>
    public class SynthesisResult
    {
        public string Title { get; set; } = "";
        public string Cause { get; set; } = "";
        public string Consequence { get; set; } = "";
        public string Solution { get; set; } = "";
        public ResultSeverity Severity { get; set; }
    }

    /// <summary>
    /// Résultat de WindowsUpdateService.InstallUpdatesAsync.
    /// </summary>
    public class UpdateInstallResult
    {
        public bool Success { get; set; }
        public int InstalledCount { get; set; }
        public bool RebootRequired { get; set; }
        /// <summary>
        /// True quand Windows a refusé l'installation faute de droits administrateur.
        /// </summary>
        public bool NotElevated { get; set; }
        public string FailureReason { get; set; }
    }

    /// <summary>
    /// Un disque physique et ses attributs SMART (SmartReader). Un attribut null n'est pas
    /// exposé par le disque.
    /// </summary>
    public class SmartDrive
    {
        public int Index { get; set; }
        public string Model { get; set; } = "";
        public string Serial { get; set; } = "";
        public long SizeBytes { get; set; }
        public bool IsNvme { get; set; }
        /// <summary>
        /// "OK", "Caution", "Bad" ; vide quand inconnu.
        /// </summary>
        public string OverallHealth { get; set; } = "";
        public int? TemperatureC { get; set; }
        public int? PowerOnHours { get; set; }
        public int? PowerCycleCount { get; set; }
        /// <summary>
        /// Usure d'un SSD en % de son endurance.
        /// </summary>
        public int? PercentUsed { get; set; }
        public int? ReallocatedSectors { get; set; }
        public int? PendingSectors { get; set; }
        public int? UncorrectableSectors { get; set; }
        public long? DataReadGB { get; set; }
        public long? DataWrittenGB { get; set; }
    }

    /// <summary>
    /// Une mesure de capteur : °C pour une température, tr/min pour un ventilateur, % pour une
    /// charge.
    /// </summary>
    public class SensorReading
    {
        public string Name { get; set; } = "";
        /// <summary>
        /// Origine de la mesure (ex. "D3DKMT").
        /// </summary>
        public string Source { get; set; } = "";
        public double Value { get; set; }
    }

    /// <summary>
    /// Relevé des capteurs (SensorsLive.GetSensorsData).
    /// </summary>
    public class SensorsLiveData
    {
        public List<SensorReading> Temperatures { get; set; } = new List<SensorReading>();
        /// <summary>
        /// Charges système, dont "CPU usage" et "RAM usage" en %.
        /// </summary>
        public List<SensorReading> SystemMetrics { get; set; } = new List<SensorReading>();
    }

    /// <summary>
    /// Mesures prises au moment où un symptôme est ouvert (LiveSnapshotService).
    /// </summary>
    public class LiveSnapshot
    {
        /// <summary>
        /// Clés : cpuPct, ramUsedPct, ramUsedGb, ramTotalGb, cpuTempC, gpuTempC, fanRpm,
        /// batteryChargePct, batteryRunMinutes.
        /// </summary>
        public Dictionary<string, double> Metrics { get; set; } = new Dictionary<string, double>();
        public List<ProcessSnapshot> TopProcesses { get; set; } = new List<ProcessSnapshot>();
        public int StartupAppsCount { get; set; }
        /// <summary>
        /// Noms des programmes de démarrage les plus lourds.
        /// </summary>
        public List<string> TopStartupImpact { get; set; } = new List<string>();
        /// <summary>
        /// Quand non vide, remplace les mesures à l'affichage.
        /// </summary>
        public string Note { get; set; } = "";
    }

    /// <summary>
    /// Logiciels exigeants installés (InstalledAppsService.Detect).
    /// </summary>
    public class DetectedApps
    {
        public bool HasPhotoshop { get; set; }
        public bool HasLightroom { get; set; }
        public bool HasPremiere { get; set; }
        public bool HasDavinci { get; set; }
        public bool HasBlender { get; set; }
        public bool HasCinema4D { get; set; }
        public bool HasMaya { get; set; }
        public bool HasAutoCad { get; set; }
        public bool HasSolidWorks { get; set; }
        public bool HasUnity { get; set; }
        public bool HasUnreal { get; set; }
        public bool HasVisualStudio { get; set; }
        public bool HasJetBrains { get; set; }
    }

    public enum SpeedPhase { Idle, Latency, Download, Upload, Done, Error }

    /// <summary>
    /// Avancement du test de débit (SpeedTestService.Progress).
    /// </summary>
    public class SpeedProgress
    {
        public SpeedPhase Phase { get; set; }
        /// <summary>
        /// Ping en ms, -1 tant qu'il n'est pas mesuré.
        /// </summary>
        public int LatencyMs { get; set; } = -1;
        public double DownloadMbps { get; set; }
        public double UploadMbps { get; set; }
        /// <summary>
        /// Débit instantané de la phase en cours, en Mbps.
        /// </summary>
        public double InstantMbps { get; set; }
        /// <summary>
        /// Null : la fenêtre affiche le texte par défaut de la phase.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// Échantillon réseau (NetMonitorService.SampleAvailable).
    /// </summary>
    public class NetSampleArgs : EventArgs
    {
        public bool NetworkAvailable { get; set; }
        /// <summary>
        /// Ping en ms, -1 sans réponse.
        /// </summary>
        public int LatencyMs { get; set; } = -1;
        public float DownloadMbps { get; set; }
        public float UploadMbps { get; set; }
    }
}

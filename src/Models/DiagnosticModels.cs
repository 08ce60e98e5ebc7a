using System;
using System.Collections.Generic;

namespace DiagHubv2.Models
{
    public class SystemInfo
    {
        /// <summary>
        /// Display defaults stand in until detection fills these fields; an unknown value shows as
        /// text and never as null.
        /// </summary>
        public string Cpu { get; set; } = "Inconnu";
        /// <summary>
        /// Stays 0 when the core count cannot be read, whereas CpuCores falls back to "-" for
        /// display.
        /// </summary>
        public int CpuPhysicalCores { get; set; }
        public string CpuCores { get; set; } = "-";
        public string RamGb { get; set; } = "-";
        public string Gpu { get; set; } = "Inconnu";
        /// <summary>
        /// 0 can mean either no dedicated memory or a value that could not be read, because this
        /// field has no -1 marker.
        /// </summary>
        public int VramGb { get; set; }
        public string Storage { get; set; } = "-";
        public bool HasSsd { get; set; }
        public string WindowsVersion { get; set; } = "-";
        public string WindowsBuild { get; set; } = "-";
        public string MachineName { get; set; } = "-"; // nom de la machine (hostname)
        public string MachineModel { get; set; } = "-"; // modèle du PC (ex: "Latitude 7220", "Inspiron 15 3520")
        public string MachineManufacturer { get; set; } = "-"; // fabricant (ex: "Dell Inc.", "LENOVO", "HP")
        public string Motherboard { get; set; } = "-"; // carte mère au sens strict (BaseBoard, distinct de MachineModel)
        /// <summary>
        /// Width and height stay 0 when the screen size is unknown.
        /// </summary>
        public int ScreenWidth { get; set; }
        public int ScreenHeight { get; set; }
        public string StorageBusType { get; set; } = "unknown"; // "NVMe", "SATA", "unknown"...
    }
    public class BatteryInfo
    {
        public bool HasBattery { get; set; }
        public string HealthPercent { get; set; } = "-";
        public string DesignCapacity { get; set; } = "-";
        public string FullCapacity { get; set; } = "-";
        public string Status { get; set; } = "-";
        public bool IsOnBattery { get; set; }
        public string Voltage { get; set; } = "-";
        public string CycleCount { get; set; } = "-"; // nombre de cycles de charge depuis la fabrication
        public string Chemistry { get; set; } = "-"; // type de chimie (Li-ion, LiPo, NiMH)
        public string Manufacturer { get; set; } = "-"; // fabricant de la batterie
        /// <summary>
        /// -1 means the health percentage could not be read; any value from 0 upward is a real
        /// reading, so test against -1 rather than relying on the "-" text in HealthPercent.
        /// </summary>
        public int HealthPercentInt { get; set; } = -1; // valeur numérique de la santé batterie
        /// <summary>
        /// -1 means the cycle count could not be read; a lifetime estimate must skip this value
        /// instead of treating it as a brand-new battery with zero cycles.
        /// </summary>
        public int CycleCountInt { get; set; } = -1; // cycles numériques pour l'estimation de durée de vie résiduelle
        /// <summary>
        /// -1 means no runtime estimate was available, which keeps it distinct from a genuine
        /// reading of zero minutes.
        /// </summary>
        public int EstimatedRunTimeMinutes { get; set; } = -1; // autonomie estimée en minutes via WMI
    }

    public class DiskInfo
    {
        public string Model { get; set; } = "-";
        public string Size { get; set; } = "-";
        public string Health { get; set; } = "-";
        public string FreeSpace { get; set; } = "-";
    }

    public class StartupEntry
    {
        public string Name { get; set; } = "-";
        public string Publisher { get; set; } = "-";
        public string Location { get; set; } = "-";
        /// <summary>
        /// Empty by default instead of "-", so an entry with no command gives an empty string to
        /// whatever runs or parses it.
        /// </summary>
        public string Command { get; set; } = "";
        public bool IsEnabled { get; set; }
        /// <summary>
        /// False by default, so an entry is flagged only when something sets it explicitly.
        /// </summary>
        public bool IsSuspicious { get; set; } = false;
    }

    public class DiagnosticResult
    {
        public string Category { get; set; } = "";
        public string Title { get; set; } = "";
        public string Value { get; set; } = "";
        public ResultSeverity Severity { get; set; }
        public string Recommendation { get; set; } = "";
        public string SearchQuery { get; set; } = "";
        public string ActionLabel { get; set; } = "";
        public string ActionCommand { get; set; } = "";
    }

    /// <summary>
    /// Résultat structuré de l'analyse des pilotes (DiagnosticService.AnalyzeDrivers).
    /// </summary>
    public class DriverResult
    {
        /// <summary>
        /// Noms d'appareils avec code d'erreur (Gestionnaire de périphériques).
        /// </summary>
        public List<string> ErrorDeviceNames = new List<string>();
        /// <summary>Tous les appareils avec code d'erreur, objets complets.</summary>
        public List<DeviceError> ErrorDevices = new List<DeviceError>();
        /// <summary>
        /// This count is stored separately from the lists, so whatever fills the lists must also
        /// keep the count in step with ErrorDevices.
        /// </summary>
        public int ErrorDeviceCount;

        /// <summary>
        /// Noms des pilotes anciens.
        /// </summary>
        public List<string> OldDriverNames = new List<string>();
        /// <summary>
        /// Tous les pilotes anciens, objets complets.
        /// </summary>
        public List<OldDriver> OldDrivers = new List<OldDriver>();
        /// <summary>
        /// Same rule as ErrorDeviceCount: this value is not derived from OldDrivers and must be set
        /// along with that list.
        /// </summary>
        public int OldDriverCount;

        /// <summary>
        /// false si un appel de l'analyse a échoué.
        /// </summary>
        public bool FullAuditRan;

        /// <summary>
        /// Sévérité globale de l'analyse des pilotes.
        /// </summary>
        public HealthStatus Status = HealthStatus.Unknown;

        /// <summary>
        /// Raison d'échec de l'analyse.
        /// </summary>
        public string FailureReason = "";
    }

    /// <summary>
    /// Un appareil avec un code d'erreur Gestionnaire de périphériques actif.
    /// </summary>
    public class DeviceError
    {
        public string Name { get; set; } = "-";
        public int ErrorCode { get; set; }
        /// <summary>
        /// Libellé humain du code (ex. "Erreur 43").
        /// </summary>
        public string ErrorLabel { get; set; } = "-";
    }

    /// <summary>
    /// Un pilote installé ancien, avec l'objet complet plutôt qu'un simple nom affiché.
    /// </summary>
    public class OldDriver
    {
        public string DeviceName { get; set; } = "-";
        public string Manufacturer { get; set; } = "-";
        /// <summary>
        /// Left at DateTime.MinValue when no date is set; any age calculation would treat that as
        /// an extremely old driver.
        /// </summary>
        public DateTime DriverDate { get; set; }
        public string DriverVersion { get; set; } = "-";
        /// <summary>
        /// Classement affiché dans la bulle "Pilotes anciens".
        /// </summary>
        public string Category { get; set; } = "Autre";
    }

    /// <summary>
    /// Résumé léger du statut Windows Update (DiagnosticService.GetWindowsUpdateInfo).
    /// </summary>
    public class WindowsUpdateSummary
    {
        public bool ServiceAvailable { get; set; }
        /// <summary>
        /// -1 means the date of the last check is unknown, so zero keeps its meaning of a check
        /// made today.
        /// </summary>
        public int DaysSinceLastCheck { get; set; } = -1;
        /// <summary>
        /// Numéro de build actuel, "-" quand indisponible.
        /// </summary>
        public string CurrentBuild { get; set; } = "-";
        /// <summary>
        /// Libellé court humain de la version (ex. "Windows 11, build 22621").
        /// </summary>
        public string CurrentVersionLabel { get; set; } = "-";
        /// <summary>
        /// État à jour/retard du build.
        /// </summary>
        public BuildStatus BuildStatus { get; set; } = BuildStatus.Unknown;
        public bool IsWsusManaged { get; set; }
        /// <summary>
        /// Null when no successful search is known.
        /// </summary>
        public DateTime? LastSearchSuccess { get; set; }
        /// <summary>
        /// Nombre de builds de retard sur l'état courant.
        /// </summary>
        public int BuildVersionsBehind { get; set; }
        /// <summary>
        /// Raison d'un BuildStatus Unknown.
        /// </summary>
        public string FailureReason { get; set; } = "";
    }

    /// <summary>
    /// Détail complet renvoyé par DiagnosticService.GetWindowsUpdateDetails (IUpdateSearcher COM).
    /// </summary>
    public class WindowsUpdateDetails
    {
        public bool Success { get; set; }
        public bool IsWsusManaged { get; set; }
        public string CurrentBuild { get; set; } = "-";
        public string CurrentVersionLabel { get; set; } = "-";
        public BuildStatus BuildStatus { get; set; } = BuildStatus.Unknown;
        /// <summary>
        /// The category counts are stored apart from TotalCount and from the Updates list, so
        /// nothing here guarantees they add up to either.
        /// </summary>
        public int TotalCount { get; set; }
        public int SecurityCount { get; set; }
        public int CriticalCount { get; set; }
        public int DriverCount { get; set; }
        public int FeatureCount { get; set; }
        public int OptionalCount { get; set; }
        public bool RebootRequired { get; set; }
        public DateTime? LastSearchSuccess { get; set; }
        public List<UpdateEntry> Updates { get; set; } = new List<UpdateEntry>();
        public string FailureReason { get; set; } = "";
        /// <summary>
        /// A timed-out search can still leave Success false, and FailureReason stays empty unless
        /// it is filled in.
        /// </summary>
        public bool TimedOut { get; set; }
    }

    /// <summary>
    /// Sévérité d'un résultat, du moins grave au plus grave.
    /// </summary>
    public enum ResultSeverity { Ok, Info, Warning, Critical }

    /// <summary>
    /// Sévérité globale d'une analyse ; Unknown quand elle n'a pas pu conclure.
    /// </summary>
    public enum HealthStatus { Unknown, Ok, Warning, Critical }

    /// <summary>
    /// Retard du build Windows sur la dernière version publiée.
    /// </summary>
    public enum BuildStatus { Unknown, UpToDate, OneBehind, TwoOrMoreBehind }

    public enum UpdateCategory { Security, Critical, Cumulative, Feature, Driver, Optional, Other }

    /// <summary>
    /// Une mise à jour Windows en attente (IUpdate WUApi).
    /// </summary>
    public class UpdateEntry
    {
        public string Title { get; set; } = "";
        /// <summary>
        /// "KB" suivi du numéro, vide quand l'update n'en a pas.
        /// </summary>
        public string Kb { get; set; } = "";
        public UpdateCategory Category { get; set; } = UpdateCategory.Other;
        public bool IsSecurity { get; set; }
        public bool RebootRequired { get; set; }
        /// <summary>
        /// Taille de téléchargement lisible ("12 Mo"), vide quand inconnue.
        /// </summary>
        public string SizeLabel { get; set; } = "";
    }
}

/*
 * Turns a symptom keyword into one diagnostic verdict by reading live machine data and returning
 * the first rule that matches. AnalyzeBySymptom normalizes the key, maps two aliases onto
 * canonical names and sends it to one private analyzer per symptom. Each analyzer queries
 * SystemInfoService, StartupService, BatteryService or DriverService, then tests an ordered chain
 * of conditions and returns a fully built SymptomAnalysisResult from the first one that holds.
 * Nothing is cached between calls, so every analysis reads the machine again. Combined causes are
 * tested before their single-cause versions, because the combined condition is a subset of the
 * single one and would otherwise never be reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DiagHubv2.Models;

namespace DiagHubv2.Services
{
    internal static class SymptomAnalysisService
    {
        /// <summary>
        /// Example: "HOT" becomes "hot", maps to "heat" and runs AnalyzeHeat. An unrecognized or
        /// null key gets the unknown-symptom verdict, and every other field of that result keeps
        /// its default value.
        /// </summary>
        public static SymptomAnalysisResult AnalyzeBySymptom(string key)
        {
            // A null key becomes an empty string, so it reaches the default branch instead of
            // throwing. Invariant lowercasing keeps the match independent of the current culture's
            // casing rules.
            string normalized = (key ?? "").ToLowerInvariant();
            // Only "hot" and "crash" are aliases. Every other key is matched exactly as it was
            // normalized.
            string canonical = normalized == "hot" ? "heat" : normalized == "crash" ? "crashes" : normalized;

            // Only the default branch uses this instance. Every known symptom replaces it with the
            // analyzer's own result.
            SymptomAnalysisResult result = new SymptomAnalysisResult();
            switch (canonical)
            {
                case "slow":   result = AnalyzeSlow();   break;
                case "battery":result = AnalyzeBattery(); break;
                case "crashes":result = AnalyzeCrashes();break;
                case "heat":   result = AnalyzeHeat();   break;
                case "boot":   result = AnalyzeBoot();   break;
                default:
                    result.Verdict = "Symptôme inconnu";
                    break;
            }
            // The stored key is the normalized input, not the canonical name, so "hot" is kept as
            // "hot" even though the heat analysis ran. It is set after the switch so it applies to
            // every branch.
            result.SymptomKey = normalized;
            return result;
        }

        /// <summary>
        /// Checks run from the most specific cause to the most general, and the first match
        /// returns. Some results carry a search query built from the machine's manufacturer and
        /// model, and others ask for the full analysis.
        /// </summary>
        private static SymptomAnalysisResult AnalyzeSlow()
        {
            SystemInfo sysInfo = SystemInfoService.GetSystemInfo();
            List<StartupEntry> startup = StartupService.GetStartupRegistryOnly();

            // RAM is read by parsing the RamGb text. The ram > 0 guards on the next checks keep a
            // zero or negative reading from being reported as low memory.
            double ram = DiagUtils.ParseNumber(sysInfo.RamGb);
            int enabledCount = startup.Count(s => s.IsEnabled);

            // Example: 4 GB on a HDD matches here, 4 GB with an SSD falls through to the next
            // check, and 16 GB on a HDD reaches the disk-only check. Trim removes the trailing
            // space left when the model text is empty.
            if (ram > 0 && ram < 8 && !sysInfo.HasSsd)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "PC lent",
                    Verdict = "Cause probable : RAM insuffisante + disque lent",
                    VerdictDetail = "Vous avez " + sysInfo.RamGb + " de mémoire et un disque dur mécanique (HDD). Quand la mémoire est pleine, Windows déborde sur le disque : un HDD est 10× plus lent qu'un SSD pour ça.",
                    Advice = "1. Passer à 16 Go de RAM\n2. Remplacer le disque par un SSD",
                    Severity = ResultSeverity.Warning,
                    SearchQuery = ("upgrade RAM SSD " + sysInfo.MachineManufacturer + " " + sysInfo.MachineModel).Trim()
                };
            }
            // Only reached when an SSD is present, because the low-RAM-plus-HDD case has already
            // returned.
            if (ram > 0 && ram < 8)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "PC lent",
                    Verdict = "Cause probable : RAM insuffisante",
                    VerdictDetail = "Avec " + sysInfo.RamGb + ", Windows n'a presque plus de mémoire pour vos applications. Il jongle en permanence entre les programmes, ce qui cause les ralentissements.",
                    Advice = "Passer à 16 Go de RAM.",
                    Severity = ResultSeverity.Warning,
                    SearchQuery = ("upgrade RAM " + sysInfo.MachineManufacturer + " " + sysInfo.MachineModel).Trim()
                };
            }
            // Only reached when RAM is 8 GB or more, or the reading is not positive.
            if (!sysInfo.HasSsd)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "PC lent",
                    Verdict = "Cause probable : disque dur mécanique (HDD)",
                    VerdictDetail = "Votre disque est 5 à 10 fois plus lent qu'un SSD pour les tâches courantes : démarrage de Windows, ouverture d'applications, copie de fichiers.",
                    Advice = "Remplacer le disque par un SSD (moins de 100 € pour 1 To, effet immédiat).",
                    Severity = ResultSeverity.Info,
                    SearchQuery = ("SSD 1To " + sysInfo.MachineManufacturer + " " + sysInfo.MachineModel).Trim()
                };
            }
            // The threshold is strict: 21 enabled entries match, 20 do not. Only enabled registry
            // startup entries are counted.
            if (enabledCount > 20)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "PC lent",
                    Verdict = "Trop de programmes au démarrage",
                    VerdictDetail = enabledCount + " programmes se lancent en même temps que Windows et consomment mémoire et CPU en permanence.",
                    Advice = "Désactiver les non-essentiels dans le Gestionnaire des tâches (Ctrl+Maj+Échap → Démarrage).",
                    Severity = ResultSeverity.Info,
                    SuggestFullAnalysis = true
                };
            }
            // Fallback with Ok severity. It still sets SuggestFullAnalysis so the caller can offer
            // a deeper scan.
            return new SymptomAnalysisResult
            {
                SymptomLabel = "PC lent",
                Verdict = "Rien d'évident détecté",
                VerdictDetail = "Votre matériel semble adapté à un usage courant. La lenteur peut venir d'un virus, d'un logiciel spécifique ou d'un problème ponctuel.",
                Advice = "Lancez l'analyse complète pour un diagnostic approfondi.",
                Severity = ResultSeverity.Ok,
                SuggestFullAnalysis = true
            };
        }

        /// <summary>
        /// Battery health is compared against two bands. Without a battery, the health value is not
        /// consulted at all.
        /// </summary>
        private static SymptomAnalysisResult AnalyzeBattery()
        {
            BatteryInfo battery = BatteryService.GetBatteryInfo();
            // Tested first because the health thresholds below would be meaningless without a
            // battery.
            if (!battery.HasBattery)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Batterie",
                    Verdict = "Pas de batterie détectée",
                    VerdictDetail = "Cet ordinateur est un PC de bureau : il n'a pas de batterie.",
                    Advice = "Si c'est un laptop, la batterie est peut-être complètement déchargée ou déconnectée.",
                    Severity = ResultSeverity.Info
                };
            }

            // Example: 35 gives Critical, 50 gives Warning, 75 reaches the healthy verdict.
            // Because of the > 0 guard, a health reading of zero or below passes both checks and
            // also ends at the healthy verdict.
            double health = DiagUtils.ParseNumber(battery.HealthPercent);
            if (health > 0 && health < 40)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Batterie",
                    Verdict = "Batterie en fin de vie",
                    VerdictDetail = "Votre batterie ne retient plus que " + battery.HealthPercent + " de sa capacité d'origine. Elle peut s'éteindre sans prévenir et ne tient plus longtemps.",
                    Advice = "Remplacer la batterie dès que possible.",
                    Severity = ResultSeverity.Critical
                };
            }
            // The < 40 case has already returned, so this band covers 40 up to, but not including,
            // 60.
            if (health > 0 && health < 60)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Batterie",
                    Verdict = "Batterie qui s'affaiblit",
                    VerdictDetail = "Votre batterie est à " + battery.HealthPercent + " de sa capacité d'origine. Encore utilisable, mais l'autonomie a clairement diminué.",
                    Advice = "Prévoir un remplacement dans les prochains mois.",
                    Severity = ResultSeverity.Warning
                };
            }
            return new SymptomAnalysisResult
            {
                SymptomLabel = "Batterie",
                Verdict = "Batterie en bonne santé",
                VerdictDetail = "Votre batterie conserve " + battery.HealthPercent + " de sa capacité d'origine et fonctionne normalement.",
                Advice = "Si l'autonomie semble courte malgré une bonne santé, vérifiez les applications en arrière-plan qui consomment de l'énergie.",
                Severity = ResultSeverity.Ok
            };
        }

        /// <summary>
        /// Combines driver errors with suspicious startup entries. The joint case comes first, and
        /// each single cause is tested after it.
        /// </summary>
        private static SymptomAnalysisResult AnalyzeCrashes()
        {
            DriverResult driver = DriverService.GetDriverInfo();
            // A suspicious entry counts only when it is also enabled, so disabled suspicious
            // entries do not affect the verdict.
            int suspiciousStartup = StartupService.GetStartupRegistryOnly().Count(s => s.IsEnabled && s.IsSuspicious);

            if (driver.ErrorDeviceCount > 0 && suspiciousStartup > 0)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Plantages",
                    Verdict = "Pilotes défaillants + programmes suspects",
                    VerdictDetail = driver.ErrorDeviceCount + " pilote(s) en erreur et " + suspiciousStartup + " programme(s) suspect(s) au démarrage. Les deux ensemble sont une combinaison classique d'instabilité système.",
                    Advice = "1. Lancer Windows Update pour corriger les pilotes\n2. Examiner les programmes suspects au démarrage",
                    Severity = ResultSeverity.Warning
                };
            }
            // Only this branch lists the faulty devices by name, joined with commas from
            // ErrorDeviceNames.
            if (driver.ErrorDeviceCount > 0)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Plantages",
                    Verdict = "Pilotes défaillants détectés",
                    VerdictDetail = driver.ErrorDeviceCount + " pilote(s) en erreur : " + string.Join(", ", driver.ErrorDeviceNames) + ". Des pilotes défaillants sont une cause fréquente de crash.",
                    Advice = "Lancer Windows Update : Windows corrige automatiquement beaucoup de pilotes.",
                    Severity = ResultSeverity.Warning
                };
            }
            // Only reached when there are no driver errors, so this verdict concerns the startup
            // entries alone.
            if (suspiciousStartup > 0)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Plantages",
                    Verdict = "Programmes suspects au démarrage",
                    VerdictDetail = suspiciousStartup + " programme(s) inhabituel(s) détecté(s) au démarrage. Ils peuvent déstabiliser le système ou indiquer un logiciel malveillant.",
                    Advice = "Ouvre l'outil Démarrage de DiagHub et vérifie les programmes suspects avant de conseiller une désactivation.",
                    Severity = ResultSeverity.Warning
                };
            }
            // Ok fallback. It points to the Windows event log and sets SuggestFullAnalysis.
            return new SymptomAnalysisResult
            {
                SymptomLabel = "Plantages",
                Verdict = "Aucun problème matériel évident",
                VerdictDetail = "Aucun pilote défaillant ni programme suspect. Les plantages peuvent venir d'une application spécifique ou d'un problème matériel intermittent.",
                Advice = "Consultez l'Observateur d'événements Windows (tapez 'eventvwr' dans Démarrer) pour voir les journaux autour de l'heure des plantages.",
                Severity = ResultSeverity.Ok,
                SuggestFullAnalysis = true
            };
        }

        /// <summary>
        /// No temperature is read. The only machine data used is the SSD flag, which picks the
        /// optional aging hint, and the result is always Info.
        /// </summary>
        private static SymptomAnalysisResult AnalyzeHeat()
        {
            SystemInfo sysInfo = SystemInfoService.GetSystemInfo();
            // A missing SSD is taken as the sign of an older machine. In that case the hint text
            // is appended to the detail, and otherwise nothing is added.
            string agingHint = !sysInfo.HasSsd
                ? " Votre machine semble ancienne (disque mécanique détecté). La pâte thermique se dégrade après 5 à 7 ans : un nettoyage et un remplacement peuvent drastiquement réduire la chauffe."
                : "";

            return new SymptomAnalysisResult
            {
                SymptomLabel = "Chauffe",
                Verdict = "Mesure directe impossible sans outil dédié",
                VerdictDetail = "Windows ne donne pas accès aux capteurs de température sans logiciel spécialisé." + agingHint,
                Advice = "Ouvre l'outil Chauffe de DiagHub. Si Windows ne donne pas les capteurs, base le diagnostic sur les symptômes visibles : ventilateurs très forts, PC brûlant, baisse de performance.",
                Severity = ResultSeverity.Info
            };
        }

        /// <summary>
        /// All three data sources are read before any check, even when the first check returns.
        /// </summary>
        private static SymptomAnalysisResult AnalyzeBoot()
        {
            SystemInfo sysInfo = SystemInfoService.GetSystemInfo();
            List<StartupEntry> startup = StartupService.GetStartupRegistryOnly();
            DriverResult driver = DriverService.GetDriverInfo();
            int enabledCount = startup.Count(s => s.IsEnabled);

            // On a HDD the startup threshold is 15, lower than the 20 used with an SSD. Example: a
            // HDD with 16 enabled entries matches here, while a HDD with 10 entries gets the
            // disk-only verdict.
            if (!sysInfo.HasSsd && enabledCount > 15)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Démarrage lent",
                    Verdict = "Disque lent + trop de programmes au démarrage",
                    VerdictDetail = "Votre disque mécanique (HDD) est naturellement lent au démarrage, et " + enabledCount + " programmes se lancent en même temps. La combinaison peut dépasser 2 à 3 minutes.",
                    Advice = "1. Remplacer le disque par un SSD (priorité)\n2. Désactiver les programmes non essentiels au démarrage",
                    Severity = ResultSeverity.Warning,
                    SearchQuery = ("SSD " + sysInfo.MachineManufacturer + " " + sysInfo.MachineModel).Trim()
                };
            }
            // Any machine without an SSD ends here or above, so every check below applies only to
            // SSD machines.
            if (!sysInfo.HasSsd)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Démarrage lent",
                    Verdict = "Disque dur mécanique : cause principale",
                    VerdictDetail = "Un HDD peut mettre 1 à 3 minutes pour démarrer Windows. Un SSD fait la même chose en 10 à 20 secondes.",
                    Advice = "Remplacer le disque par un SSD : c'est la modification qui réduit le plus le temps de démarrage.",
                    Severity = ResultSeverity.Info,
                    SearchQuery = ("SSD " + sysInfo.MachineManufacturer + " " + sysInfo.MachineModel).Trim()
                };
            }
            // With an SSD, 16 to 20 enabled entries do not trigger this verdict and fall through
            // to the driver check.
            if (enabledCount > 20)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Démarrage lent",
                    Verdict = enabledCount + " programmes au démarrage",
                    VerdictDetail = "Malgré un SSD, " + enabledCount + " programmes se lancent simultanément et ralentissent l'initialisation de Windows.",
                    Advice = "Désactiver les non-essentiels dans le Gestionnaire des tâches (Ctrl+Maj+Échap → Démarrage).",
                    Severity = ResultSeverity.Info
                };
            }
            // Only reached with an SSD and at most 20 enabled entries. Example: an SSD machine
            // with 18 entries and one device in error gets this Warning.
            if (driver.ErrorDeviceCount > 0)
            {
                return new SymptomAnalysisResult
                {
                    SymptomLabel = "Démarrage lent",
                    Verdict = "Pilotes défaillants ralentissent le démarrage",
                    VerdictDetail = driver.ErrorDeviceCount + " pilote(s) en erreur. Windows tente de les initialiser à chaque démarrage, ce qui ajoute du temps.",
                    Advice = "Lancer Windows Update pour corriger les pilotes.",
                    Severity = ResultSeverity.Warning
                };
            }
            // Ok fallback for an SSD machine with at most 20 enabled startup entries and no driver
            // errors. It sets SuggestFullAnalysis.
            return new SymptomAnalysisResult
            {
                SymptomLabel = "Démarrage lent",
                Verdict = "Rien d'évident détecté",
                VerdictDetail = "Votre PC a un SSD et peu de programmes au démarrage. La lenteur peut venir d'une mise à jour Windows en cours ou d'un antivirus lourd.",
                Advice = "Vérifiez si Windows Update tourne en arrière-plan au moment du démarrage.",
                Severity = ResultSeverity.Ok,
                SuggestFullAnalysis = true
            };
        }
    }
}

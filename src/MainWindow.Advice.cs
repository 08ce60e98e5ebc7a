/*
 * Turns the window's stored diagnostic readings into lists of short advice strings in French or
 * English, and renders one string as a styled row. There are three entry points.
 * BuildActionableAdvice handles per-module cards and reads each module's State zone and Value
 * text. BuildPrebuyAdvice gives a purchase verdict from a score taken from the stored module
 * value. BuildSymptomAdvice fills a symptom checklist by mixing several readings: disk usage, RAM,
 * SSD flag, startup entries, temperature, battery health and driver results. Each builder reads
 * _lang once, and BuildAdviceItem wraps a single returned string in a bordered two-column row with
 * a leading arrow.
 */
using System;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Forms = System.Windows.Forms;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the advice for one module card. The module key picks a case, and inside each
        /// case the branches run from the most serious down. A break inside an if leaves the whole
        /// switch, so only one branch per case adds text. A key that matches no case yields an
        /// empty list.
        /// </summary>
        private List<string> BuildActionableAdvice(string moduleKey, ModuleData md)
        {
            // fr is true only for the exact value "fr"; any other _lang value gets the English
            // strings.
            bool fr = _lang == "fr";
            var advice = new List<string>();
            // A null State is treated as the healthy "ok" zone, so such modules fall through to
            // the last, reassuring branch of their case.
            string zone = md.State ?? "ok";

            switch (moduleKey)
            {
                // HasSsd must be exactly false for the HDD branch; a null _sysInfo or null flag
                // skips it. When it applies it comes before the zone checks, so a nearly full HDD
                // gets only the two SSD lines and not the cleanup steps.
                case "storage":
                    // Special case : HDD only
                    if (_sysInfo?.HasSsd == false)
                    {
                        advice.Add(fr ? "Remplace le HDD par un SSD pour gagner ×5 en réactivité. Un SSD 1 To coûte 50-80 €." : "Replace the HDD with an SSD for ×5 reactivity gain. A 1 TB SSD costs $50-80.");
                        advice.Add(fr ? "Pour migrer sans réinstaller : câble USB→SATA + Macrium Reflect Free (clonage gratuit)." : "To migrate without reinstall: USB→SATA cable + Macrium Reflect Free (free cloning).");
                        break;
                    }
                    // Critical : disk full
                    if (zone == "crit")
                    {
                        // The crit and warn branches are plain equality tests on the zone string,
                        // so any zone other than "crit", "warn" or a known-HDD case ends at the
                        // healthy message.
                        advice.Add(fr ? "Ouvre « Voir ce qui prend de la place » (bouton plus haut) pour identifier les gros dossiers." : "Open « See what takes space » (button above) to identify large folders.");
                        advice.Add(fr ? "Vide les fichiers temporaires et la corbeille (boutons en bas du visualiseur)." : "Clear temp files and recycle bin (buttons at the bottom of the visualizer).");
                        advice.Add(fr ? "Désinstalle les applis et les jeux que tu n'utilises plus (Réglages → Applications)." : "Uninstall apps and games you no longer use (Settings → Apps).");
                        break;
                    }
                    // Warning : nearly full
                    if (zone == "warn")
                    {
                        advice.Add(fr ? "Bon moment pour faire le ménage : désinstalle les applis inutilisées et vide ton dossier Téléchargements." : "Good time to clean up: uninstall unused apps and clear your Downloads folder.");
                        advice.Add(fr ? "Active Storage Sense (Réglages → Système → Stockage) pour automatiser le nettoyage." : "Enable Storage Sense (Settings → System → Storage) to automate cleanup.");
                        break;
                    }
                    // OK : healthy
                    advice.Add(fr ? "Aucune action urgente. Garde au moins 20 % d'espace libre pour préserver la fluidité long terme." : "No urgent action. Keep at least 20% free space to preserve long-term fluidity.");
                    break;

                case "memory":
                    // Takes the first run of digits in the display value as gigabytes, so "16 GB"
                    // gives 16. Then 4 hits the upgrade branch, 12 the light branch, and 32 the
                    // no-action line. A result of 0 (no number found) fails both ranged tests and
                    // also lands on the no-action line.
                    int ramGb = ParseRamGbFromValue(md.Value);
                    // < 8 GB : critical recommendation
                    if (ramGb > 0 && ramGb < 8)
                    {
                        advice.Add(fr ? "Upgrade vers 16 Go minimum : c'est le plus gros gain de performance possible sur ce PC." : "Upgrade to 16 GB minimum : that's the biggest performance gain possible on this PC.");
                        advice.Add(fr ? "Vérifie le type de RAM (DDR3/DDR4/DDR5) et le nombre d'emplacements dans Détails techniques avant d'acheter." : "Check RAM type (DDR3/DDR4/DDR5) and slot count in Tech Details before buying.");
                        break;
                    }
                    // 8-16 GB : light info
                    if (ramGb > 0 && ramGb < 16)
                    {
                        advice.Add(fr ? "Aucune action urgente. Si tu fais beaucoup de multitâche (15+ onglets, applis lourdes), passer à 16 Go améliorerait le confort." : "No urgent action. If you do heavy multitasking (15+ tabs, heavy apps), upgrading to 16 GB would help.");
                        break;
                    }
                    // >= 16 GB : reassuring
                    advice.Add(fr ? "Aucune action nécessaire : la mémoire vive ne sera pas un goulot d'étranglement sur ce PC." : "No action needed : RAM won't be a bottleneck on this PC.");
                    break;

                case "cpu":
                    // The CPU case reads neither zone nor value: the same two lines are returned
                    // whatever the reading.
                    advice.Add(fr ? "Aucune action directe : le processeur ne se remplace pas comme la RAM ou le stockage." : "No direct action : the CPU isn't replaceable like RAM or storage.");
                    advice.Add(fr ? "Si le PC paraît lent, le processeur est rarement le coupable : commence par stockage, RAM, démarrage." : "If the PC feels slow, CPU is rarely the culprit: start with storage, RAM, startup.");
                    break;

                case "gpu":
                    // Dedicated GPU detection
                    if (LooksDedicated(_sysInfo?.Gpu))
                    {
                        // LooksDedicated returns false for an empty name or a null _sysInfo, so an
                        // unknown GPU gets the integrated-graphics advice below.
                        advice.Add(fr ? "Garde les pilotes à jour via le site du constructeur (NVIDIA GeForce Experience / AMD Adrenalin)." : "Keep drivers up to date via the manufacturer's site (NVIDIA GeForce Experience / AMD Adrenalin).");
                        advice.Add(fr ? "Pour les jeux : ajuste les paramètres graphiques selon les FPS visés (60+ pour confort)." : "For games: tune graphics settings to match target FPS (60+ for comfort).");
                        break;
                    }
                    // Integrated/shared GPU : no action possible
                    advice.Add(fr ? "Pour le bureau, web et vidéo, c'est largement suffisant. Aucune action." : "For office, web and video, it's plenty. No action needed.");
                    advice.Add(fr ? "Pour jouer à des titres récents : règle les graphismes en bas/moyen, baisse la résolution si besoin." : "For recent games: set graphics to low/medium, lower resolution if needed.");
                    break;

                case "battery":
                    // A missing battery record is treated like a desktop with no battery. This
                    // check comes before the zone tests, so no wear advice is shown in that case.
                    if (_batteryInfo == null || !_batteryInfo.HasBattery)
                    {
                        advice.Add(fr ? "Pas de batterie sur ce PC fixe : section non applicable." : "No battery on this desktop : section not applicable.");
                        break;
                    }
                    // The zone tests here only run for a present battery, and crit is checked
                    // before warn so a critical battery never also gets the milder tips.
                    if (zone == "crit")
                    {
                        advice.Add(fr ? "Remplacement à envisager si tu utilises le PC en mobilité. Recherche « remplacement batterie [modèle PC] » (~80-150 €)." : "Consider replacement if you use the PC on the go. Search « battery replacement [PC model] » (~$80-150).");
                        advice.Add(fr ? "En attendant : garde le PC branché autant que possible et évite les décharges complètes (sous 10 %)." : "In the meantime: keep the PC plugged in when possible and avoid full discharges (below 10%).");
                        break;
                    }
                    if (zone == "warn")
                    {
                        advice.Add(fr ? "Pour ralentir l'usure : évite les décharges sous 20 %, et si possible ne charge pas systématiquement à 100 % (80 % suffit)." : "To slow wear: avoid discharges below 20%, and if possible don't always charge to 100% (80% is enough).");
                        advice.Add(fr ? "Désactive les apps qui consomment en arrière-plan (Réglages → Confidentialité → Activité en arrière-plan)." : "Disable background-consuming apps (Settings → Privacy → Background activity).");
                        break;
                    }
                    advice.Add(fr ? "Maintien des bonnes pratiques : reste entre 20 % et 80 % de charge autant que possible pour préserver la santé long terme." : "Keep good habits: stay between 20% and 80% charge as much as possible to preserve long-term health.");
                    break;

                case "temperature":
                    // The "unknown" zone is tested first and gets touch-based advice only. Any
                    // zone other than unknown, crit or warn ends at the annual-dusting line.
                    if (zone == "unknown")
                    {
                        advice.Add(fr ? "Capteur thermique non lisible sur ce PC. Au toucher : si l'ordinateur est très chaud sous le clavier ou souffle fort, c'est un signe de surchauffe." : "Thermal sensor unreadable on this PC. By touch: if the PC is very hot under the keyboard or blows hard, it's a sign of overheating.");
                        break;
                    }
                    if (zone == "crit")
                    {
                        advice.Add(fr ? "Dépoussière les ventilateurs et grilles d'aération avec une bombe d'air comprimé (PC éteint, débranché)." : "Dust the fans and vents with compressed air (PC off, unplugged).");
                        advice.Add(fr ? "Sur portable : surélève l'arrière du PC pour aérer le dessous, ne pose pas sur tissu ou couette." : "Laptop: raise the back to ventilate the bottom, don't rest on fabric or bedding.");
                        advice.Add(fr ? "Si la surchauffe persiste après dépoussiérage, la pâte thermique CPU/GPU peut être à refaire (5-7 ans typique)." : "If overheating persists after dusting, thermal paste may need replacement (typical 5-7 years).");
                        break;
                    }
                    if (zone == "warn")
                    {
                        advice.Add(fr ? "Dépoussière les ventilateurs et grilles 1-2 fois par an avec une bombe d'air comprimé." : "Dust fans and vents 1-2× per year with compressed air.");
                        advice.Add(fr ? "Vérifie qu'aucun objet ne bloque les sorties d'air (sac, surface molle…)." : "Check that no object blocks airflow (bag, soft surface…).");
                        break;
                    }
                    advice.Add(fr ? "Aucune action urgente. Un dépoussiérage annuel suffit à maintenir ce niveau." : "No urgent action. Annual dusting is enough to maintain this level.");
                    break;

                case "updates":
                    // Updates use the same crit, warn, otherwise ladder with early breaks; a null
                    // State, which became "ok" above, gets the keep-enabled line.
                    if (zone == "crit")
                    {
                        advice.Add(fr ? "Installe immédiatement via Windows Update (Réglages → Windows Update)." : "Install immediately via Windows Update (Settings → Windows Update).");
                        advice.Add(fr ? "Redémarre le PC quand demandé : certaines mises à jour ne s'appliquent qu'au redémarrage." : "Restart when prompted : some updates only apply at reboot.");
                        break;
                    }
                    if (zone == "warn")
                    {
                        advice.Add(fr ? "Lance Windows Update et installe les mises à jour en attente quand tu peux." : "Run Windows Update and install pending updates when you can.");
                        break;
                    }
                    advice.Add(fr ? "Garde Windows Update activé en automatique : c'est ta principale protection sécurité." : "Keep Windows Update enabled automatically : it's your main security protection.");
                    break;

                case "startup":
                    int entries = ParseIntFromValue(md.Value);
                    // This case uses an if/else chain instead of early breaks, so exactly one of
                    // the three groups is added before the single break at the end of the case.
                    if (zone == "crit")
                    {
                        advice.Add(fr ? "Ouvre le Gestionnaire des tâches (Ctrl+Shift+Échap) → onglet Démarrage." : "Open Task Manager (Ctrl+Shift+Esc) → Startup tab.");
                        advice.Add(fr ? "Désactive massivement : lanceurs de jeux (Steam/Epic), logiciels de mise à jour, apps tierces. Vise moins de 15 programmes." : "Disable massively: game launchers (Steam/Epic), updaters, third-party apps. Aim for under 15 programs.");
                        advice.Add(fr ? "À garder activés uniquement : antivirus, drivers (audio, GPU), apps de communication essentielles." : "Keep enabled only: antivirus, drivers (audio, GPU), essential communication apps.");
                    }
                    else if (zone == "warn")
                    {
                        advice.Add(fr ? "Ouvre le Gestionnaire des tâches (Ctrl+Shift+Échap) → onglet Démarrage et désactive ce qui n'est pas indispensable." : "Open Task Manager (Ctrl+Shift+Esc) → Startup tab and disable what's not essential.");
                        advice.Add(fr ? "Désactive en priorité : logiciels de mise à jour, apps en arrière-plan, lanceurs de jeux." : "Priority disable: updaters, background apps, game launchers.");
                    }
                    else
                    {
                        advice.Add(fr ? "Aucune action : niveau correct. Si tu installes de nouvelles applis qui s'ajoutent au démarrage, désactive-les depuis le Gestionnaire des tâches." : "No action : level is fine. If new apps add themselves to startup, disable them from Task Manager.");
                    }
                    break;
            }
            return advice;
        }

        /// <summary>
        /// Returns the first run of digits in value as an int. It returns 0 when value is null or
        /// empty, holds no digit, or the digits overflow int, because TryParse then fails. Only the
        /// first run counts, so "8.0 GB" gives 8.
        /// </summary>
        private static int ParseRamGbFromValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            var m = System.Text.RegularExpressions.Regex.Match(value, @"(\d+)");
            if (!m.Success) return 0;
            return int.TryParse(m.Value, out int n) ? n : 0;
        }

        /// <summary>
        /// Same parsing as ParseRamGbFromValue: the first digit run, or 0 on null, empty, no digits
        /// or overflow.
        /// </summary>
        private static int ParseIntFromValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            var m = System.Text.RegularExpressions.Regex.Match(value, @"(\d+)");
            if (!m.Success) return 0;
            return int.TryParse(m.Value, out int n) ? n : 0;
        }

        /// <summary>
        /// Decides whether a GPU name looks like a discrete card by case-insensitive substring
        /// tests on vendor and series words. For example "NVIDIA GeForce RTX 3060" matches on the
        /// first test. A null or empty name counts as not dedicated.
        /// </summary>
        private static bool LooksDedicated(string gpu)
        {
            if (string.IsNullOrEmpty(gpu)) return false;
            var g = gpu.ToLowerInvariant();
            // The "rx " and "arc " tests include a trailing space, so the word must be followed by
            // a space inside the name. The && with the arcade test binds tighter than the || chain
            // in C#, so that exclusion only qualifies the arc test.
            return g.Contains("nvidia") || g.Contains("geforce") || g.Contains("rtx") ||
                   g.Contains("gtx") || g.Contains("radeon") || g.Contains("rx ") ||
                   g.Contains("arc ") && !g.Contains("arcade");
        }

        /// <summary>
        /// Builds the one-line verdict for a pre-purchase usage profile. The key both selects the
        /// stored module data and picks the usage wording spliced into the sentence.
        /// </summary>
        private List<string> BuildPrebuyAdvice(string moduleKey)
        {
            bool fr = _lang == "fr";
            var advice = new List<string>();

            // A key absent from _moduleData returns the empty list, with no fallback message.
            if (!_moduleData.TryGetValue(moduleKey, out var md)) return advice;

            // Compute score (0-100) from value
            int score = 0;
            // The score is the first run of digits in the stored value, with null treated as
            // empty. If there are no digits, score stays 0. If the digits overflow int, TryParse
            // resets score to 0. Either way the verdict is "insufficient".
            var m = System.Text.RegularExpressions.Regex.Match(md.Value ?? "", @"(\d+)");
            if (m.Success) int.TryParse(m.Value, out score);

            // There are three bands: 75 and up, 45 to 74, and below 45. For example 80 gives the
            // excellent line, 60 the limited one and 30 the insufficient one.
            if (score >= 75)
            {
                // The usage phrase comes from GetPrebuyUsageFr or GetPrebuyUsageEn, so a key with
                // no mapping is inserted into the sentence as the raw key text.
                advice.Add(fr
                    ? "Très bon pour cet usage. Tu peux acheter ce PC sans hésiter pour " + GetPrebuyUsageFr(moduleKey) + "."
                    : "Excellent for this usage. You can buy this PC without hesitation for " + GetPrebuyUsageEn(moduleKey) + ".");
            }
            else if (score >= 45)
            {
                advice.Add(fr
                    ? "Correct mais limité. Le PC fonctionnera pour " + GetPrebuyUsageFr(moduleKey) + " mais sans confort sur les charges lourdes."
                    : "Decent but limited. The PC will work for " + GetPrebuyUsageEn(moduleKey) + " but without comfort on heavy loads.");
            }
            else
            {
                advice.Add(fr
                    ? "Insuffisant pour " + GetPrebuyUsageFr(moduleKey) + ". Cherche un PC avec plus de RAM, un SSD, et un meilleur GPU."
                    : "Insufficient for " + GetPrebuyUsageEn(moduleKey) + ". Look for a PC with more RAM, an SSD, and a better GPU.");
            }

            return advice;
        }

        /// <summary>
        /// Maps a usage profile key to a French phrase written to fit mid-sentence; any other key
        /// is returned unchanged.
        /// </summary>
        private string GetPrebuyUsageFr(string key)
        {
            return key switch
            {
                "office" => "la bureautique (Word, Excel, web)",
                "media" => "le multimédia (films, photos, streaming)",
                "gaming" => "les jeux vidéo récents",
                "pro" => "le travail créatif lourd (montage vidéo, 3D)",
                _ => key
            };
        }

        /// <summary>
        /// English counterpart of GetPrebuyUsageFr with the same four keys and the same
        /// pass-through for unknown keys.
        /// </summary>
        private string GetPrebuyUsageEn(string key)
        {
            return key switch
            {
                "office" => "office work (Word, Excel, web)",
                "media" => "multimedia (movies, photos, streaming)",
                "gaming" => "recent video games",
                "pro" => "heavy creative work (video editing, 3D)",
                _ => key
            };
        }

        /// <summary>
        /// Dispatches a symptom key to its builder, which appends to the shared list. Each builder
        /// adds at least one line unconditionally, so the fallback below appears only for a key
        /// that matches no case.
        /// </summary>
        private List<string> BuildSymptomAdvice(string symptomKey)
        {
            bool fr = _lang == "fr";
            var advice = new List<string>();

            switch (symptomKey)
            {
                case "slow":
                    BuildSlowAdvice(advice, fr);
                    break;
                case "hot":
                    BuildHotAdvice(advice, fr);
                    break;
                case "battery":
                    BuildBatteryAdvice(advice, fr);
                    break;
                case "crash":
                    BuildCrashAdvice(advice, fr);
                    break;
                case "boot":
                    BuildBootAdvice(advice, fr);
                    break;
                case "noise":
                    BuildNoiseAdvice(advice, fr);
                    break;
            }

            if (advice.Count == 0)
            {
                advice.Add(fr ? "Aucune recommandation spécifique." : "No specific recommendation.");
            }
            return advice;
        }

        /// <summary>
        /// Builds the slow-PC checklist from live readings: system drive usage, installed RAM, SSD
        /// presence and enabled startup entries. The conditional items come first, in the order
        /// storage type, disk space, RAM, startup. Two general steps are then always appended.
        /// </summary>
        private void BuildSlowAdvice(List<string> advice, bool fr)
        {
            // Disk full ?
            var diskResult = DiskService.GetSystemDriveUsage();
            // Only the first item of the returned tuple is read; it is compared as a used
            // percentage, and above 80 adds the cleanup line.
            int usedPct = diskResult.Item1;

            // RAM insuffisante ?
            int ramGb = ParseRamGb(_sysInfo?.RamGb);

            // HDD (pas SSD) ?
            bool hasSsd = _sysInfo?.HasSsd == true;

            // Démarrage chargé ?
            int enabledCount = _startupEntries?.Count(e => e.IsEnabled) ?? 0;

            // hasSsd is true only when the flag is exactly true, so a null _sysInfo or unknown
            // flag adds the SSD upgrade line. The startup count includes only enabled entries, and
            // a null list counts as 0.
            if (!hasSsd)
            {
                advice.Add(fr
                    ? "Remplace le HDD par un SSD : c'est l'upgrade qui transforme un PC lent en PC fluide. ~50€ pour 1 To, clonage gratuit avec Macrium Reflect Free."
                    : "Replace the HDD with an SSD: this is the upgrade that turns a slow PC into a fast one. ~$50 for 1 TB, free cloning with Macrium Reflect Free.");
            }

            if (usedPct > 80)
            {
                advice.Add(fr
                    ? "Libère de l'espace disque : ouvre la card Stockage → bouton « Voir ce qui prend de la place » pour identifier les gros dossiers à supprimer."
                    : "Free up disk space: open the Storage card → button « See what takes space » to find large folders to delete.");
            }

            // A RAM value of 0 is excluded, so only a parsed value from 1 to 7 adds the upgrade
            // line.
            if (ramGb > 0 && ramGb < 8)
            {
                advice.Add(fr
                    ? "Upgrade la RAM vers 16 Go : le plus gros gain de performance possible quand tu as moins de 8 Go. Vérifie le type (DDR3/DDR4/DDR5) dans la card Mémoire."
                    : "Upgrade RAM to 16 GB: biggest performance gain possible when below 8 GB. Check the type (DDR3/DDR4/DDR5) in the Memory card.");
            }

            // More than 15 enabled entries, for example 16, adds the startup line; exactly 15 does
            // not. The boot checklist uses a lower limit of 10.
            if (enabledCount > 15)
            {
                advice.Add(fr
                    ? "Allège le démarrage : Ctrl+Shift+Échap → onglet Démarrage → désactive les apps non essentielles (lanceurs de jeux, logiciels de mise à jour, apps tierces)."
                    : "Lighten startup: Ctrl+Shift+Esc → Startup tab → disable non-essential apps (game launchers, updaters, third-party apps).");
            }

            // These two general steps are added whatever the readings, so the slow checklist
            // always ends with them.
            advice.Add(fr
                ? "Redémarre le PC si ce n'est pas fait depuis longtemps : libère la RAM, applique les mises à jour en attente, ferme les programmes restés bloqués en arrière-plan."
                : "Restart the PC if it's been a while: frees RAM, applies pending updates, closes zombie processes.");

            advice.Add(fr
                ? "Vérifie les processus en arrière-plan : Gestionnaire des tâches → onglet Processus → trie par CPU et Mémoire pour repérer les gourmands."
                : "Check background processes: Task Manager → Processes tab → sort by CPU and Memory to spot the heavy ones.");
        }

        /// <summary>
        /// Splits the temperature into three bands: above 85 is critical, 70 to 85 inclusive is
        /// elevated, and anything below 70 gets touch-based advice. The critical band also adds a
        /// thermal-paste line at the very end, after the two general lines.
        /// </summary>
        private void BuildHotAdvice(List<string> advice, bool fr)
        {
            int tempC = ParseTempCelsius();
            // For example 86 is critical, 85 and 70 are elevated, and 69 falls to the else branch;
            // the two flags can never both be true.
            bool isCritical = tempC > 85;
            bool isElevated = tempC >= 70 && tempC <= 85;

            if (isCritical)
            {
                advice.Add(fr
                    ? "Coupe le PC 5-10 minutes pour le laisser refroidir, puis dépoussière les ventilateurs et grilles d'aération avec une bombe d'air comprimé (PC éteint, débranché)."
                    : "Shut the PC down for 5-10 minutes to cool, then dust fans and vents with compressed air (PC off, unplugged).");
            }
            else if (isElevated)
            {
                advice.Add(fr
                    ? "Dépoussière les ventilateurs et grilles d'aération avec une bombe d'air comprimé. À faire 1-2 fois par an."
                    : "Dust the fans and vents with compressed air. Do this 1-2× per year.");
            }
            else
            {
                advice.Add(fr
                    ? "Au toucher : si le PC est très chaud sous le clavier ou si le ventilateur tourne fort en permanence, dépoussière les ventilateurs."
                    : "By touch: if the PC feels very hot under the keyboard or the fan runs constantly loud, dust the fans.");
            }

            advice.Add(fr
                ? "Sur portable : surélève l'arrière du PC pour aérer le dessous. Ne pose jamais sur un tissu (couette, canapé) : ça bloque les sorties d'air."
                : "Laptop: raise the back to ventilate underneath. Never rest on fabric (bedding, couch) : blocks airflow.");

            advice.Add(fr
                ? "Ferme les apps lourdes en arrière-plan (jeux, montage vidéo) si tu n'en as pas besoin maintenant."
                : "Close heavy background apps (games, video editing) if not needed right now.");

            if (isCritical)
            {
                advice.Add(fr
                    ? "Si la surchauffe persiste après dépoussiérage, la pâte thermique CPU/GPU peut être à refaire (typiquement 5-7 ans). Réparateur ou tutoriel YouTube spécifique au modèle."
                    : "If overheating persists after dusting, thermal paste may need redoing (typical 5-7 years). Repair shop or model-specific YouTube tutorial.");
            }
        }

        /// <summary>
        /// With no battery record or no battery, the method returns right after the desktop
        /// message, so none of the tips below are added.
        /// </summary>
        private void BuildBatteryAdvice(List<string> advice, bool fr)
        {
            if (_batteryInfo == null || !_batteryInfo.HasBattery)
            {
                advice.Add(fr
                    ? "PC fixe : section non applicable. Pas de batterie à surveiller ici."
                    : "Desktop PC : section not applicable. No battery to monitor here.");
                return;
            }

            // Health from 0 to 59 adds two replacement lines, and 60 to 79 adds one wear line. A
            // negative value, or 80 and above, adds neither. The three general power tips follow
            // in every battery case, so 55 yields five lines, 72 four and 90 three.
            int healthPct = ParseHealthPercent(_batteryInfo.HealthPercent);

            if (healthPct >= 0 && healthPct < 60)
            {
                advice.Add(fr
                    ? "Envisage un remplacement de batterie (~80-150 €). Recherche « remplacement batterie [marque modèle] » pour le coût exact et les tutoriels."
                    : "Consider battery replacement (~$80-150). Search « battery replacement [brand model] » for exact cost and tutorials.");
                advice.Add(fr
                    ? "En attendant : garde le PC branché autant que possible, évite les décharges sous 10 %."
                    : "In the meantime: keep PC plugged in when possible, avoid discharges below 10%.");
            }
            else if (healthPct >= 60 && healthPct < 80)
            {
                advice.Add(fr
                    ? "Pour ralentir l'usure : reste entre 20 % et 80 % de charge autant que possible. Évite la charge à 100 % continue."
                    : "To slow wear: stay between 20% and 80% charge as much as possible. Avoid continuous 100% charge.");
            }

            advice.Add(fr
                ? "Désactive les apps qui consomment en arrière-plan : Réglages → Confidentialité → Activité en arrière-plan → désactive ce qui n'est pas essentiel."
                : "Disable background-consuming apps: Settings → Privacy → Background activity → turn off non-essentials.");

            advice.Add(fr
                ? "Réduis la luminosité d'écran (le plus gros consommateur) et désactive Bluetooth/Wifi quand non utilisés."
                : "Reduce screen brightness (top consumer) and disable Bluetooth/Wifi when unused.");

            advice.Add(fr
                ? "Active le mode Économie d'énergie : Réglages → Système → Alimentation et batterie → Mode d'alimentation → « Économie d'énergie »."
                : "Enable Battery Saver: Settings → System → Power & battery → Power mode → « Best Power Efficiency ».");
        }

        /// <summary>
        /// Builds the crash checklist from the stored diagnostic and driver results. Null results
        /// are replaced by an empty list and a new DriverResult so the checks below need no null
        /// tests. Conditional items come first, then three general repair steps are always
        /// appended.
        /// </summary>
        private void BuildCrashAdvice(List<string> advice, bool fr)
        {
            var diagnostics = _diagnosticResults ?? new List<DiagnosticResult>();
            var drivers = _driverResult ?? new DriverResult();

            // Updates pending ?
            var updatesIssue = diagnostics.Any(r => CategoryToModule(r.Category) == "updates" && r.Severity == ResultSeverity.Critical);
            // Set when any stored result that CategoryToModule maps to "updates" has Critical
            // severity; results of lower severity do not add this line.
            if (updatesIssue)
            {
                advice.Add(fr
                    ? "Installe immédiatement les mises à jour Windows en attente : Réglages → Windows Update. Redémarre quand demandé."
                    : "Immediately install pending Windows updates: Settings → Windows Update. Restart when prompted.");
            }

            // Drivers in error ?
            if (drivers.ErrorDeviceCount > 0)
            {
                // Any error device count above 0 adds the Device Manager step, independently of
                // the old-driver check below.
                advice.Add(fr
                    ? "Mets à jour les pilotes en erreur : clic droit Démarrer → Gestionnaire de périphériques → cherche les ⚠ jaunes → clic droit → Mettre à jour le pilote."
                    : "Update drivers with errors: right-click Start → Device Manager → look for yellow ⚠ → right-click → Update driver.");
            }

            // Old drivers ?
            if (drivers.OldDriverCount > 5)
            {
                // More than five old drivers are needed: 6 adds this hint, 5 does not.
                advice.Add(fr
                    ? "Mets à jour les pilotes anciens via Windows Update (les mises à jour optionnelles incluent souvent les drivers récents)."
                    : "Update old drivers via Windows Update (optional updates often include recent drivers).");
            }

            // The sfc, Event Viewer and memory-test steps are added unconditionally, so the crash
            // list is never empty even without stored results.
            advice.Add(fr
                ? "Lance sfc /scannow dans une invite admin (clic droit Démarrer → Terminal admin) pour réparer les fichiers système Windows corrompus."
                : "Run sfc /scannow in admin prompt (right-click Start → Terminal admin) to repair corrupted Windows system files.");

            advice.Add(fr
                ? "Identifie le crash exact : ouvre l'Observateur d'événements (eventvwr.msc) → Journaux Windows → Système → cherche les événements 'Erreur' rouges au moment du crash."
                : "Identify the exact crash: open Event Viewer (eventvwr.msc) → Windows Logs → System → look for red 'Error' events at crash time.");

            advice.Add(fr
                ? "Si crashes fréquents inexpliqués : teste la RAM avec Diagnostic mémoire Windows (mdsched.exe) : un défaut RAM cause des écrans bleus aléatoires."
                : "Frequent unexplained crashes: test RAM with Windows Memory Diagnostic (mdsched.exe) : bad RAM causes random blue screens.");
        }

        /// <summary>
        /// Builds the slow-boot checklist. As in BuildSlowAdvice, an unknown SSD flag counts as
        /// HDD. Here the startup limit is more than 10 enabled entries, and passing it adds two
        /// lines instead of one. Two general steps always follow.
        /// </summary>
        private void BuildBootAdvice(List<string> advice, bool fr)
        {
            bool hasSsd = _sysInfo?.HasSsd == true;
            int enabledCount = _startupEntries?.Count(e => e.IsEnabled) ?? 0;

            if (!hasSsd)
            {
                advice.Add(fr
                    ? "Remplace le HDD par un SSD : impact direct sur le boot (60s → 8s typique). C'est de loin l'upgrade le plus rentable."
                    : "Replace the HDD with an SSD: direct boot impact (typical 60s → 8s). By far the most worthwhile upgrade.");
            }

            if (enabledCount > 10)
            {
                advice.Add(fr
                    ? "Désactive les programmes au démarrage non essentiels : Ctrl+Shift+Échap → onglet Démarrage. Vise moins de 10 actifs."
                    : "Disable non-essential startup programs: Ctrl+Shift+Esc → Startup tab. Aim for under 10 active.");

                advice.Add(fr
                    ? "À désactiver en priorité : Steam, Epic, Discord, Spotify, Teams, OneDrive, logiciels de mise à jour Adobe/HP/Lenovo. Ces apps peuvent toutes se lancer manuellement."
                    : "Priority disable: Steam, Epic, Discord, Spotify, Teams, OneDrive, Adobe/HP/Lenovo updaters. These can all be started manually.");
            }

            // Fast Startup and single-antivirus steps are appended whatever the readings.
            advice.Add(fr
                ? "Active le démarrage rapide Windows : Réglages → Système → Alimentation et veille → Paramètres d'alimentation supplémentaires → « Choisir l'action des boutons » → cocher « Activer le démarrage rapide »."
                : "Enable Windows Fast Startup: Settings → System → Power & sleep → Additional power settings → « Choose what the power buttons do » → check « Turn on fast startup ».");

            advice.Add(fr
                ? "Vérifie que tu n'as qu'un seul antivirus actif : avoir Windows Defender + un antivirus tiers double les vérifications au boot."
                : "Make sure only one antivirus is active: having Windows Defender + a third-party antivirus doubles boot-time scans.");
        }

        /// <summary>
        /// Builds the noise checklist. The SSD test here reads HasSsd != false, so an unknown flag
        /// counts as SSD and the HDD clicking warning appears only when the flag is exactly false;
        /// this is the opposite of the slow and boot builders.
        /// </summary>
        private void BuildNoiseAdvice(List<string> advice, bool fr)
        {
            // Type of noise unknown — give generic advice on multiple fronts
            bool hasSsd = _sysInfo?.HasSsd != false;
            int tempC = ParseTempCelsius();

            if (!hasSsd)
            {
                advice.Add(fr
                    ? "Si tu entends un cliquetis NOUVEAU ou métallique sur ton HDD : sauvegarde tes données IMMÉDIATEMENT sur disque externe ou cloud : c'est un signe de défaillance imminente."
                    : "If you hear a NEW or metallic clicking on your HDD: backup your data IMMEDIATELY to external drive or cloud : sign of imminent failure.");
            }

            // Above 70 points to the overheating card; 70 or below gets the
            // fan-without-overheating line, so exactly one of the two fan lines is always added.
            if (tempC > 70)
            {
                advice.Add(fr
                    ? "Si le bruit vient du ventilateur qui tourne fort : applique les conseils de la carte « Surchauffe » (dépoussiérage, aération)."
                    : "If the noise comes from a loud fan: apply advice from « Overheating » card (dusting, airflow).");
            }
            else
            {
                advice.Add(fr
                    ? "Si bruit ventilateur fort sans surchauffe mesurée : ferme les apps lourdes en arrière-plan, ou dépoussière préventivement les grilles d'aération."
                    : "Loud fan without measured overheating: close heavy background apps, or preemptively dust the air vents.");
            }

            // The vibration, coil whine and recording tips are added unconditionally, giving at
            // least four lines in every case.
            advice.Add(fr
                ? "Si vibration ou cliquetis mécanique : vérifie qu'aucune vis du boîtier ne s'est dévissée, et que le PC repose sur une surface stable et plane."
                : "Mechanical vibration or rattle: check no case screw came loose, and the PC rests on a flat, stable surface.");

            advice.Add(fr
                ? "Si bruit aigu type sifflement (« coil whine ») : généralement bénin sur l'alimentation ou la carte graphique sous charge. Pas critique sauf si très fort en permanence."
                : "High-pitched whine (« coil whine »): usually benign from PSU or GPU under load. Not critical unless very loud constantly.");

            advice.Add(fr
                ? "Si bruit récent et inhabituel : enregistre-le avec ton smartphone et compare en ligne : la communauté reconnaît souvent la signature sonore d'une panne (ventilateur, HDD, alimentation)."
                : "New unusual noise: record it with your smartphone and search online : the community often recognizes a fault's sonic signature (fan, HDD, PSU).");
        }

        /// <summary>
        /// Builds one advice row: a faint bordered box holding a two-column grid, with an arrow
        /// glyph in the auto-width column and wrapped text in the star column. Only the banner
        /// color of the tuple is used, for the arrow; top, glow and bottom are not read here.
        /// </summary>
        private Border BuildAdviceItem(string text, (Color banner, Color top, Color glow, Color bottom) sc)
        {
            // Fill and border share one RGB value with alpha 10 and 26 out of 255, so the border
            // is slightly more opaque than the fill. The bottom margin of 8 spaces rows that are
            // stacked one after another.
            var border = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(10, 0x22, 0xD3, 0xEE)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(26, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 8)
            };

            // The auto column sizes to the arrow and the star column takes the remaining width,
            // which is what lets the body wrap within the row.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Top alignment keeps the arrow at the first line when the body wraps onto several
            // lines. Its right margin of 12 separates it from the text.
            var arrow = new TextBlock
            {
                Text = "›",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                Foreground = new SolidColorBrush(sc.banner),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 12, 0)
            };
            Grid.SetColumn(arrow, 0);
            grid.Children.Add(arrow);

            var body = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(230, 246, 251)),
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20,
                VerticalAlignment = VerticalAlignment.Top
            };
            // The text is passed to SetJargonInlines rather than set through the Text property, so
            // the body's content is whatever that method builds from the string.
            SetJargonInlines(body, text);
            Grid.SetColumn(body, 1);
            grid.Children.Add(body);

            // The grid becomes the border's only child; the caller receives the border and is
            // responsible for placing it in a panel.
            border.Child = grid;
            return border;
        }
    }
}

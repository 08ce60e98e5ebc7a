using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DiagHubv2.Models;

namespace DiagHubv2.Services;

/// <summary>
/// Analyzes each system component and returns a vulgarized report
/// with a letter grade A-E.
/// </summary>
public static class ComponentAnalysisService
{
    /// <summary>
    /// Builds one grade per CPU, GPU and motherboard, plus one for RAM and up to three for disks.
    /// An input that is null, empty or "Inconnu" gives no entry, so the list can be shorter than
    /// the number of analyzers.
    /// </summary>
    public static List<ComponentGrade> Analyze(SystemInfo sysInfo)
    {
        var grades = new List<ComponentGrade?>
        {
            AnalyzeCpu(sysInfo.Cpu),
            AnalyzeGpu(sysInfo.Gpu),
        };

        grades.AddRange(AnalyzeRam());
        grades.AddRange(AnalyzeStorage());
        grades.Add(AnalyzeMotherboard(sysInfo.Motherboard));

        // Analyzers return null when their input is empty or unknown. This filter removes those
        // entries so the later loop never reads a null element.
        var result = grades.Where(r => r != null).ToList()!;

        // Enrich with benchmark scores.
        PrebuyScores scores = BenchmarkService.Compute(sysInfo);
        foreach (var c in result)
        {
            // Score comes from the benchmark percentages for cpu, gpu, ram and storage. Every
            // other type, here only "motherboard", falls back to a fixed value derived from its
            // letter grade.
            switch (c.Type?.ToLowerInvariant())
            {
                case "cpu":     c.Score = scores.CpuPct; break;
                case "gpu":     c.Score = scores.GpuPct; break;
                case "ram":     c.Score = scores.RamPct; break;
                case "storage": c.Score = scores.StoragePct; break;
                default:        c.Score = GradeToScore(c.Grade); break;
            }
        }

        return result;
    }

    /// <summary>
    /// Fixed score per letter when no benchmark percentage exists. For example "B" gives 70, and
    /// any unknown letter gives 0.
    /// </summary>
    private static int GradeToScore(string grade) => grade switch
    {
        "A" => 90,
        "B" => 70,
        "C" => 50,
        "D" => 28,
        "E" => 10,
        _   => 0
    };

    private static ComponentGrade? AnalyzeCpu(string cpuName)
    {
        // "Inconnu" is compared as a whole string, so an unknown CPU produces no grade at all
        // instead of falling through to "E".
        if (string.IsNullOrEmpty(cpuName) || cpuName == "Inconnu")
            return null;

        // All substring tests below use lowercase patterns, so the name is lowercased first.
        string n = cpuName.ToLowerInvariant();
        string grade, commentFr, commentEn;

        // Order matters because the matches are substrings. "ryzen 9 5950" must be tested before
        // the broader "ryzen 9 5" in the B branch, otherwise it would be graded B.
        if (n.Contains("core ultra") || n.Contains("i9-14") || n.Contains("i9-13")
            || n.Contains("ryzen 9 9") || n.Contains("ryzen 9 7") || n.Contains("ryzen 9 5950"))
        {
            grade = "A";
            commentFr = "Processeur haut de gamme de dernière ou avant-dernière génération. Performances excellentes pour tous les usages, y compris les rendus intensifs et les jeux en haute résolution.";
            commentEn = "Top-tier processor from the latest or previous generation. Excellent performance for all workloads including heavy rendering and high-resolution gaming.";
        }
        else if (n.Contains("i7-14") || n.Contains("i7-13") || n.Contains("i7-12")
                 || n.Contains("ryzen 7 9") || n.Contains("ryzen 7 7") || n.Contains("ryzen 7 5")
                 || n.Contains("i9-12") || n.Contains("i9-11") || n.Contains("ryzen 9 5"))
        {
            grade = "B";
            commentFr = "Processeur performant, bien adapté aux usages exigeants. Légèrement en retrait face aux modèles les plus récents, mais reste une très bonne base pour les prochaines années.";
            commentEn = "Powerful processor, well suited for demanding workloads. Slightly behind the very latest models but remains an excellent foundation for the years ahead.";
        }
        else if (n.Contains("i5-13") || n.Contains("i5-14") || n.Contains("i5-12")
                 || n.Contains("ryzen 5 7") || n.Contains("ryzen 5 9") || n.Contains("ryzen 5 5600")
                 || n.Contains("i7-11") || n.Contains("i7-10") || n.Contains("ryzen 7 3"))
        {
            grade = "C";
            commentFr = "Processeur de milieu de gamme solide pour la bureautique, le multimédia et les jeux en résolution standard. Peut montrer ses limites sur des tâches très parallélisées.";
            commentEn = "Solid mid-range processor for office work, multimedia and standard-resolution gaming. May show limits under highly parallelized workloads.";
        }
        else if (n.Contains("i5-10") || n.Contains("i5-11") || n.Contains("i3-12")
                 || n.Contains("ryzen 5 3") || n.Contains("ryzen 5 2") || n.Contains("ryzen 3"))
        {
            grade = "D";
            commentFr = "Processeur vieillissant. Correct pour la bureautique légère, mais insuffisant pour le gaming récent ou les applications créatives. À considérer si le prix reflète l'âge du composant.";
            commentEn = "Aging processor. Adequate for light office work but insufficient for recent gaming or creative applications. Consider carefully if the price reflects the component's age.";
        }
        else
        {
            grade = "E";
            commentFr = "Processeur ancien ou d'entrée de gamme. Performances limitées pour les usages modernes. À réserver aux postes de bureautique très basiques.";
            commentEn = "Old or entry-level processor. Limited performance for modern uses. Suitable only for very basic office tasks.";
        }

        return new ComponentGrade
        {
            Type = "cpu",
            Icon = "M9,3 H15 V9 H21 V15 H15 V21 H9 V15 H3 V9 H9 V3 Z M11,7 V11 H7 V13 H11 V17 H13 V13 H17 V11 H13 V7 Z",
            Label_FR = "Processeur",
            Label_EN = "Processor",
            Detected = cpuName,
            Grade = grade,
            Comment_FR = commentFr,
            Comment_EN = commentEn
        };
    }

    private static ComponentGrade? AnalyzeGpu(string gpuRaw)
    {
        if (string.IsNullOrEmpty(gpuRaw) || gpuRaw == "Inconnu")
            return null;

        // Take the first GPU name only (multiple GPUs are joined with ", ")
        string gpu = gpuRaw.Split(new[]{", "}, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
        // "Detected" shows only the first GPU, so a second card in the list is neither graded nor
        // displayed.
        string n = gpu.ToLowerInvariant();
        string grade, commentFr, commentEn;

        // iGPU (Intel UHD / Iris Xe / AMD Vega integrated)
        if (n.Contains("intel uhd") || n.Contains("intel iris") ||
            n.Contains("radeon vega") || n.Contains("radeon graphics") ||
            n.Contains("intel hd graphics"))
        {
            grade = "C";
            commentFr = "Graphique intégré au processeur. Suffisant pour la bureautique, la vidéo standard et les jeux légers. Ne convient pas au gaming récent ni à la création graphique intensive.";
            commentEn = "Integrated graphics. Sufficient for office work, standard video and light gaming. Not suitable for recent gaming or intensive creative work.";
        }
        // Top tier current gen
        else if ((n.Contains("rtx 40") && !n.Contains("rtx 4060")) || n.Contains("rtx 50") ||
                 n.Contains("rx 7900") || n.Contains("rx 7800"))
        {
            grade = "A";
            commentFr = "Carte graphique haut de gamme récente. Capable de faire tourner tous les jeux actuels en très haute résolution avec les paramètres au maximum, y compris le ray tracing.";
            commentEn = "Recent high-end graphics card. Capable of running all current games at very high resolution with maximum settings, including ray tracing.";
        }
        // Upper mid-range
        else if (n.Contains("rtx 30") || n.Contains("rx 6900") || n.Contains("rx 6800") ||
                 n.Contains("rx 6700") || n.Contains("rtx 4060") || n.Contains("rx 7600") ||
                 n.Contains("arc a770") || n.Contains("arc a750"))
        {
            grade = "B";
            commentFr = "Carte graphique performante. Excellent rapport qualité/prix pour le gaming en 1080p ou 1440p, et capable de gérer les applications créatives courantes.";
            commentEn = "Capable graphics card. Excellent value for 1080p or 1440p gaming and handles most creative applications well.";
        }
        // Mid-range
        else if (n.Contains("gtx 16") || n.Contains("rx 5") || n.Contains("rtx 20") ||
                 n.Contains("rx 6600") || n.Contains("rx 6500") || n.Contains("arc a580") ||
                 n.Contains("gtx 1080") || n.Contains("gtx 1070"))
        {
            grade = "C";
            commentFr = "Carte graphique de milieu de gamme. Correcte pour le gaming en 1080p sur des titres de 2022 ou antérieurs. Montre ses limites sur les jeux les plus récents en haute résolution.";
            commentEn = "Mid-range graphics card. Adequate for 1080p gaming on 2022 titles or older. Shows limits with the most recent games at high resolution.";
        }
        // Entry level
        else if (n.Contains("gtx 10") || n.Contains("rx 5") || n.Contains("rx 4") ||
                 n.Contains("gt "))
        {
            grade = "D";
            commentFr = "Carte graphique ancienne. Performances insuffisantes pour le gaming récent. Convient encore pour la bureautique, la vidéo en 1080p et les jeux anciens ou peu exigeants.";
            commentEn = "Older graphics card. Insufficient performance for recent gaming. Still suitable for office work, 1080p video and older or less demanding games.";
        }
        else
        {
            grade = "C";
            commentFr = "Carte graphique dédiée identifiée. Les performances exactes dépendent du modèle précis.";
            commentEn = "Dedicated graphics card identified. Exact performance depends on the specific model.";
        }

        return new ComponentGrade
        {
            Type = "gpu",
            Icon = "M2,6 H22 V16 H2 Z M4,8 V14 H20 V8 Z M8,18 H16 V20 H8 Z M11,16 V18 H13 V16 Z",
            Label_FR = "Carte graphique",
            Label_EN = "Graphics card",
            Detected = gpu,
            Grade = grade,
            Comment_FR = commentFr,
            Comment_EN = commentEn
        };
    }

    /// <summary>
    /// Returns at most one aggregate RAM entry. Any WMI failure is swallowed and gives an empty
    /// list, so RAM is simply left out of the report.
    /// </summary>
    private static List<ComponentGrade> AnalyzeRam()
    {
        var results = new List<ComponentGrade>();
        try
        {
            long totalBytes = 0;
            int speedMhz = 0;
            var modules = new List<string>();
            int memoryType = 0;
            var mfrSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using (var ram = new System.Management.ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory"))
            {
                foreach (System.Management.ManagementObject m in ram.Get())
                {
                    // A missing property counts as 0. Capacity is summed across modules, while
                    // speed and memory type keep the highest value seen.
                    long cap = Convert.ToInt64(m["Capacity"] ?? 0);
                    totalBytes += cap;

                    int spd = Convert.ToInt32(m["Speed"] ?? 0);
                    if (spd > speedMhz) speedMhz = spd;

                    int memTypeVal = Convert.ToInt32(m["SMBIOSMemoryType"] ?? 0);
                    if (memTypeVal > memoryType) memoryType = memTypeVal;

                    string manufacturer = (m["Manufacturer"] ?? "").ToString()!.Trim();
                    string partNumber = (m["PartNumber"] ?? "").ToString()!.Trim();
                    string locator = (m["DeviceLocator"] ?? "").ToString()!.Trim();

                    // Filter known placeholder values
                    if (!string.IsNullOrEmpty(manufacturer) &&
                        manufacturer != "Unknown" &&
                        !manufacturer.StartsWith("04") &&
                        manufacturer.Length > 2)
                        mfrSet.Add(manufacturer);

                    // Integer division in GiB, so a 512 MiB module shows "0 Go".
                    long gb = cap / (1024L * 1024 * 1024);
                    string mod = $"{locator} : {gb} Go";
                    if (!string.IsNullOrEmpty(partNumber) && partNumber != "Unknown")
                        mod += $" : {manufacturer} {partNumber} {spd} MHz".Trim();
                    modules.Add(mod);
                }
            }

            // Memory type mapping: SMBIOS 24=DDR3, 26=DDR4, 34=DDR5
            string typeLabel = memoryType >= 34 ? "DDR5" : memoryType >= 26 ? "DDR4" : memoryType == 24 ? "DDR3" : "DDR4";
            if (memoryType == 34) typeLabel = "DDR5";
            else if (memoryType == 26) typeLabel = "DDR4";
            else if (memoryType == 24) typeLabel = "DDR3";

            long totalGb = totalBytes / (1024L * 1024 * 1024);
            // The French fallback text is also inserted into the English comment if no brand is
            // found. It only happens in the final else, because every other branch needs a
            // reputable brand.
            string mfrJoined = mfrSet.Count > 0 ? string.Join(", ", mfrSet) : "fabricant non renseigné";

            string detectedText = $"{totalGb} Go {typeLabel}";
            if (speedMhz > 0) detectedText += $" · {speedMhz} MHz";
            detectedText += $" · {mfrJoined}";
            if (modules.Count > 0)
                detectedText += "\n" + string.Join("\n", modules);

            // Case-sensitive Contains on each name, although the set itself compares names
            // ignoring case. So "KINGSTON" does not count as reputable.
            bool reputableBrand = mfrSet.Any(b =>
                b.Contains("Corsair") || b.Contains("G.Skill") || b.Contains("Kingston") ||
                b.Contains("Crucial") || b.Contains("Samsung") || b.Contains("SK Hynix") ||
                b.Contains("Micron") || b.Contains("TeamGroup") || b.Contains("Patriot") ||
                b.Contains("ADATA") || b.Contains("PNY") || b.Contains("Mushkin") ||
                b.Contains("Lexar") || b.Contains("Klevv"));

            string grade;
            string commentFr;
            string commentEn;

            // Branch order matters: for each type the higher-speed test must come before the
            // brand-only test. DDR5 from a brand that is not listed falls through to the generic
            // C.
            if (typeLabel == "DDR5" && speedMhz >= 5200 && reputableBrand)
            {
                grade = "A";
                commentFr = $"{mfrJoined} est un fabricant de mémoire reconnu. Le DDR5 à {speedMhz} MHz représente la technologie actuelle la plus avancée pour la mémoire grand public : bande passante très supérieure au DDR4, idéale pour les processeurs récents Intel et AMD qui en tirent pleinement parti.";
                commentEn = $"{mfrJoined} is a reputable memory manufacturer. DDR5 at {speedMhz} MHz represents the most advanced current consumer memory technology: far superior bandwidth to DDR4, ideal for recent Intel and AMD processors that fully leverage it.";
            }
            else if (typeLabel == "DDR5" && reputableBrand)
            {
                grade = "B";
                commentFr = $"{mfrJoined} est un fabricant fiable. Le DDR5 est la génération actuelle de mémoire vive. La fréquence de {speedMhz} MHz est correcte : les modèles à 5600 MHz et au-delà offrent un gain de performance supplémentaire sur les plateformes récentes.";
                commentEn = $"{mfrJoined} is a reliable manufacturer. DDR5 is the current memory generation. The {speedMhz} MHz frequency is adequate : models at 5600 MHz and above offer additional performance gains on recent platforms.";
            }
            else if (typeLabel == "DDR4" && speedMhz >= 3200 && reputableBrand)
            {
                grade = "B";
                commentFr = $"{mfrJoined} est un fabricant sérieux. Le DDR4 à {speedMhz} MHz est une mémoire performante, encore très compétente pour la grande majorité des usages. Elle équipe encore la plupart des machines vendues aujourd'hui.";
                commentEn = $"{mfrJoined} is a serious manufacturer. DDR4 at {speedMhz} MHz is capable memory, still highly competent for the vast majority of workloads. It still equips most machines sold today.";
            }
            else if (typeLabel == "DDR4" && reputableBrand)
            {
                grade = "C";
                commentFr = $"{mfrJoined} est un fabricant reconnu. Le DDR4 à {speedMhz} MHz est la génération précédente : fonctionnel et répandu, mais moins performant que le DDR5 sur les plateformes qui le supportent.";
                commentEn = $"{mfrJoined} is a known manufacturer. DDR4 at {speedMhz} MHz is the previous generation : functional and widespread, but less performant than DDR5 on platforms that support it.";
            }
            else if (typeLabel == "DDR3")
            {
                grade = "D";
                commentFr = "Le DDR3 est une mémoire ancienne. Bien que fonctionnelle, elle est significativement plus lente que les générations actuelles et indique un système vieillissant.";
                commentEn = "DDR3 is old memory. While functional, it is significantly slower than current generations and indicates an aging system.";
            }
            else
            {
                grade = "C";
                commentFr = "Mémoire identifiée. Les informations fabricant sont incomplètes : certains systèmes OEM ne renseignent pas tous les champs SPD.";
                commentEn = "Memory identified. Manufacturer information is incomplete : some OEM systems do not populate all SPD fields.";
            }

            // Under 8 GiB in total (integer GiB, so 7.9 GiB counts as 7) caps the grade at D,
            // whatever the type. The comment text is not changed to match.
            if (totalGb < 8 && grade != "D" && grade != "E")
                grade = "D";

            results.Add(new ComponentGrade
            {
                Type = "ram",
                Icon = "M4,6 H20 V10 H4 Z M4,14 H20 V18 H4 Z M7,6 V10 M10,6 V10 M13,6 V10 M16,6 V10 M7,14 V18 M10,14 V18 M13,14 V18 M16,14 V18",
                Label_FR = "Mémoire (RAM)",
                Label_EN = "Memory (RAM)",
                Detected = detectedText,
                Grade = grade,
                Comment_FR = commentFr,
                Comment_EN = commentEn
            });
        }
        catch { }
        return results;
    }

    private static List<ComponentGrade> AnalyzeStorage()
    {
        var results = new List<ComponentGrade>();
        try
        {
            // At most the first three physical disks are graded, in the order DiskService returns
            // them.
            var disks = DiskService.GetPhysicalDisks().Take(3);
            foreach (var disk in disks)
            {
                string model = (disk.Model ?? "").ToLowerInvariant();
                string grade;
                string commentFr;
                string commentEn;

                // "wd" and "intel" are bare substrings, so any model containing those letters
                // counts as reputable.
                bool reputableBrand = model.Contains("samsung") || model.Contains("western digital") ||
                    model.Contains("wd") || model.Contains("seagate") || model.Contains("crucial") ||
                    model.Contains("micron") || model.Contains("kingston") || model.Contains("sk hynix") ||
                    model.Contains("sandisk") || model.Contains("intel") || model.Contains("corsair") ||
                    model.Contains("sabrent") || model.Contains("teamgroup") || model.Contains("adata");

                // A drive counts as NVMe from either the bus label or a known model name. This
                // covers drives whose bus label lacks "nvme".
                bool isNvme = (disk.TypeLabel?.ToLowerInvariant().Contains("nvme") == true)
                    || model.Contains("nvme") || model.Contains("sn850") || model.Contains("sn770") ||
                    model.Contains("980 pro") || model.Contains("990 pro") || model.Contains("970 evo");

                bool isSata = disk.IsSsd && !isNvme;
                // Any drive not reported as SSD is treated as mechanical, including one of unknown
                // type.
                bool isMechanical = !disk.IsSsd;

                if (isNvme && reputableBrand)
                {
                    // High-end NVMe (990 PRO, SN850, Firecuda 530)
                    bool topTier = model.Contains("980 pro") || model.Contains("990 pro") ||
                        model.Contains("sn850") || model.Contains("sn770") ||
                        model.Contains("firecuda 530") || model.Contains("p5 plus");

                    // Top tier only applies when the brand is also recognised. "firecuda" and "p5
                    // plus" models need "seagate" or "crucial" in the model string to reach this
                    // branch.
                    grade = topTier ? "A" : "B";
                    commentFr = topTier
                        ? "SSD NVMe Gen 4 d'un fabricant reconnu. Vitesses séquentielles de l'ordre de 6 000-7 000 Mo/s en lecture : parmi les plus rapides du marché grand public. Temps de chargement quasi instantanés pour les jeux et applications lourdes."
                        : "SSD NVMe Gen 3 d'un fabricant fiable. Vitesses séquentielles autour de 3 000-3 500 Mo/s : nettement supérieur à un SSD SATA, idéal pour le quotidien et le gaming.";
                    commentEn = topTier
                        ? "Gen 4 NVMe SSD from a reputable manufacturer. Sequential read speeds around 6,000-7,000 MB/s : among the fastest consumer drives available. Near-instant load times for games and heavy applications."
                        : "Gen 3 NVMe SSD from a reliable manufacturer. Sequential read speeds around 3,000-3,500 MB/s : significantly faster than SATA SSD, ideal for everyday use and gaming.";
                }
                else if (isNvme)
                {
                    grade = "B";
                    commentFr = "SSD NVMe. Performances élevées en lecture/écriture séquentielle. Le fabricant n'est pas parmi les marques habituellement référencées : vérifier les avis et la garantie avant achat.";
                    commentEn = "NVMe SSD. High sequential read/write performance. The manufacturer is not among the most commonly referenced brands : check reviews and warranty before purchase.";
                }
                else if (isSata && reputableBrand)
                {
                    grade = "C";
                    commentFr = "SSD SATA d'un fabricant reconnu. Vitesses plafonnant à ~550 Mo/s : correct pour la bureautique et le multimédia, mais limité par rapport au NVMe pour les jeux et applications lourdes.";
                    commentEn = "SATA SSD from a reputable manufacturer. Speeds capped at ~550 MB/s : adequate for office work and multimedia, but limited compared to NVMe for gaming and heavy applications.";
                }
                else if (isSata)
                {
                    grade = "C";
                    commentFr = "SSD SATA. Bien plus rapide qu'un disque dur mécanique pour le démarrage et les applications. Performances plafonnées par l'interface SATA (~550 Mo/s).";
                    commentEn = "SATA SSD. Much faster than a mechanical hard drive for boot and applications. Performance capped by the SATA interface (~550 MB/s).";
                }
                else if (isMechanical && (model.Contains("7200") || model.Contains("barracuda") || model.Contains("black")))
                {
                    grade = "D";
                    commentFr = "Disque dur mécanique 7 200 tr/min. Performances faibles comparées aux SSD (100-200 Mo/s). Acceptable pour le stockage de masse secondaire, insuffisant comme disque principal en 2025.";
                    commentEn = "7,200 RPM mechanical hard drive. Low performance compared to SSDs (100-200 MB/s). Acceptable as secondary mass storage, insufficient as a primary drive in 2025.";
                }
                else
                {
                    grade = "E";
                    commentFr = "Disque dur mécanique lent. Démarrage et chargements très lents. Le remplacement par un SSD est fortement recommandé.";
                    commentEn = "Slow mechanical hard drive. Very slow boot and loading times. Replacement with an SSD is strongly recommended.";
                }

                results.Add(new ComponentGrade
                {
                    Type = "storage",
                    Icon = "M6,4 H18 A2,2 0 0 1 20,6 V18 A2,2 0 0 1 18,20 H6 A2,2 0 0 1 4,18 V6 A2,2 0 0 1 6,4 Z M8,8 H16 M8,12 H13 M15,15 A1,1 0 1 0 15,13 A1,1 0 0 0 15,15 Z",
                    Label_FR = "Stockage",
                    Label_EN = "Storage",
                    Detected = (disk.TypeLabel + " " + disk.Model + " " + disk.Size).Trim(),
                    Grade = grade,
                    Comment_FR = commentFr,
                    Comment_EN = commentEn
                });
            }
        }
        catch { }
        return results;
    }

    private static ComponentGrade? AnalyzeMotherboard(string motherboard)
    {
        // A "-" value means no motherboard was identified, and no entry is produced.
        if (string.IsNullOrEmpty(motherboard) || motherboard == "-")
            return null;

        string n = motherboard.ToLowerInvariant();
        string grade;
        string commentFr;
        string commentEn;

        // Bare "msi" and "rog" substrings can also match inside unrelated words.
        bool knownBrand = n.Contains("asus") || n.Contains("asustek") || n.Contains("msi") ||
                          n.Contains("gigabyte") || n.Contains("aorus") || n.Contains("rog") ||
                          n.Contains("asrock") || n.Contains("evga") || n.Contains("biostar") ||
                          n.Contains("nzxt");

        // "b650e" is premium, but a plain "b650" is standard. Because the premium check comes
        // first, a B650E board gets A.
        bool premiumChipset = n.Contains("z790") || n.Contains("z690") || n.Contains("x670") ||
                              n.Contains("x570") || n.Contains("b650e") || n.Contains("w790") ||
                              n.Contains("z590") || n.Contains("x470") || n.Contains("trx40");

        bool standardChipset = n.Contains("b760") || n.Contains("b660") || n.Contains("b550") ||
                               n.Contains("b650") || n.Contains("h770") || n.Contains("z490") ||
                               n.Contains("b560") || n.Contains("h570") || n.Contains("b460");

        if (knownBrand && premiumChipset)
        {
            grade = "A";
            commentFr = "Carte mère haut de gamme d'un fabricant reconnu. Un chipset supérieur garantit davantage de slots PCIe, de ports USB et d'options d'overclocking : gage de longévité et d'évolutivité.";
            commentEn = "High-end motherboard from a reputable manufacturer. A superior chipset provides more PCIe slots, USB ports and overclocking options : a sign of longevity and upgradeability.";
        }
        else if (knownBrand && standardChipset)
        {
            grade = "B";
            commentFr = "Carte mère milieu de gamme d'un fabricant fiable. Bon équilibre fonctionnalités/prix, compatible avec les processeurs actuels. Suffisante pour la grande majorité des configurations.";
            commentEn = "Mid-range motherboard from a reliable manufacturer. Good feature-to-price balance, compatible with current processors. Sufficient for the vast majority of builds.";
        }
        else if (knownBrand)
        {
            grade = "C";
            commentFr = "Carte mère d'entrée de gamme d'un fabricant reconnu. Fonctionnelle, avec moins de ports et d'options que les modèles supérieurs. Vérifier la compatibilité avec d'éventuelles évolutions.";
            commentEn = "Entry-level motherboard from a known manufacturer. Functional with fewer ports and options than higher-tier models. Check compatibility for any future upgrades.";
        }
        else
        {
            grade = "C";
            commentFr = "Carte mère identifiée. Fabricant peu documenté : préférer des marques établies (ASUS, MSI, Gigabyte, ASRock) pour une meilleure garantie de compatibilité et de support.";
            commentEn = "Motherboard identified. Manufacturer is less documented : prefer established brands (ASUS, MSI, Gigabyte, ASRock) for better compatibility and support guarantees.";
        }

        return new ComponentGrade
        {
            Type = "motherboard",
            Icon = "M3,3 H21 V21 H3 Z M7,7 H11 V11 H7 Z M13,7 H17 V11 H13 Z M7,13 H11 V17 H7 Z M13,13 H17 V17 H13 Z",
            Label_FR = "Carte mère",
            Label_EN = "Motherboard",
            Detected = motherboard,
            Grade = grade,
            Comment_FR = commentFr,
            Comment_EN = commentEn
        };
    }

    /// <summary>
    /// Any value other than A to D, including "E", maps to red.
    /// </summary>
    public static string GradeColor(string grade) => grade switch
    {
        "A" => "#34D399",
        "B" => "#60A5FA",
        "C" => "#F59E0B",
        "D" => "#F97316",
        _   => "#EF4444"
    };
}

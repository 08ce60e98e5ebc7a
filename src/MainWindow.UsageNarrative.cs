/*
 * Builds the usage section of the performance view: a legend row of grade swatches and, for one
 * usage key ("office", "media", "gaming", "pro"), a narrated verdict. BuildUsageNarrativeBlock
 * detects installed apps and asks a language-specific builder for an ordered list of sentences. It
 * renders the first sentence as a large lead and the rest as bulleted rows. The French builder
 * picks each sentence by threshold: the usage score sets the lead, component percentages reduced
 * to 1–5 levels by ScoreLevel set the remarks, and the integrated-GPU test, SSD flag, screen
 * width, VRAM and detected apps add or replace sentences. Order in the list matters, because index
 * 0 is always shown as the lead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using DiagHubv2.Models;
using Microsoft.Win32;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Lays out one column per sample score in a horizontal row. Each column holds a tinted box
        /// with the grade text and a small tier label under it. The language is French only when
        /// _lang is exactly "fr".
        /// </summary>
        internal UIElement BuildPerfLegendContent()
        {
            bool fr = _lang == "fr";
            // Sample scores, highest first, so the legend runs left to right from the best grade
            // to the worst. Each score goes through the same GetUsageGradeColor / GetUsageGrade /
            // GetUsageTierLabel calls, so the legend stays in step with however those helpers band
            // a score.
            var grades = new[] { 98, 86, 70, 52, 36, 20 };
            var cols = new StackPanel
            {
                Orientation = Orientation.Horizontal
            };
            foreach (var g in grades)
            {
                // One colour per grade is reused at three opacities below: alpha 28 for the fill,
                // 170 for the border, and the colour as returned for the grade text.
                var c = GetUsageGradeColor(g);
                var col = new StackPanel
                {
                    Margin = new Thickness(7, 0, 7, 0),
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                var box = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(28, c.R, c.G, c.B)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(170, c.R, c.G, c.B)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(5),
                    Width = 40,
                    Height = 26,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = GetUsageGrade(g),
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 13,
                        FontWeight = FontWeights.Bold,
                        Foreground = new SolidColorBrush(c),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    }
                };
                col.Children.Add(box);
                // The tier label sits 4 px under the box in 8 pt text. It uses the same light cyan
                // as the narrative text, so only the box carries the grade colour.
                col.Children.Add(new TextBlock
                {
                    Text = GetUsageTierLabel(g, fr),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 8,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(150, 197, 242, 251)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 4, 0, 0)
                });
                // Columns are added in the order of the grades array, which fixes the
                // left-to-right order of the legend.
                cols.Children.Add(col);
            }
            return cols;
        }
        /// <summary>
        /// Returns only the one-sentence verdict for a usage key, from the matching bench score.
        /// Thresholds are tested from 95 down to 50, so the first match wins. For example, Gaming
        /// 80 fails 95 and 87, passes 72 and returns the "correct experience" sentence; anything
        /// under 50 gets the "limited" sentence.
        /// </summary>
        private static string BuildUsageIntroText(string key, PrebuyScores bench, bool fr)
        {
            if (fr)
            {
                switch (key)
                {
                    case "office":
                        int s = bench.Office;
                        if (s >= 95) return "Ce PC écrase la bureautique : il est taillé pour bien plus que ça.";
                        if (s >= 87) return "Pour la bureautique, ce PC est bien dimensionné.";
                        if (s >= 72) return "Pour la bureautique, ce PC est tout à fait adapté.";
                        if (s >= 50) return "Ce PC est suffisant pour les tâches bureautique courantes.";
                        return "Pour la bureautique, ce PC montre ses limites.";

                    case "media":
                        int m = bench.Media;
                        if (m >= 95) return "Ce PC est surdimensionné pour le multimédia : 4K, HDR, rien ne lui résiste.";
                        if (m >= 87) return "Pour regarder des films ou écouter de la musique, ce PC est à l'aise.";
                        if (m >= 72) return "Pour le multimédia courant, ce PC s'en sort bien.";
                        if (m >= 50) return "Ce PC est suffisant pour la lecture multimédia dans la plupart des cas.";
                        return "Pour le multimédia, ce PC présente quelques limites.";

                    case "gaming":
                        int g = bench.Gaming;
                        if (g >= 95) return "Ce PC est une bête de jeu : les titres les plus exigeants tournent sans compromis.";
                        if (g >= 87) return "Pour jouer, ce PC est dans la bonne zone.";
                        if (g >= 72) return "Ce PC offre une expérience gaming correcte sur la majorité des titres.";
                        if (g >= 50) return "Ce PC peut faire tourner des jeux, mais avec des compromis.";
                        return "Pour le gaming, les performances de ce PC sont limitées.";

                    case "pro":
                        int p = bench.Pro;
                        if (p >= 95) return "Ce PC est taillé pour la création exigeante : il dépasse les besoins de la plupart des professionnels.";
                        if (p >= 87) return "Pour la création ou un usage professionnel, ce PC est bien équipé.";
                        if (p >= 72) return "Pour la création, ce PC s'en sort bien sur la plupart des tâches.";
                        if (p >= 50) return "Ce PC gère les projets de création de petite à moyenne envergure.";
                        return "Pour de la création professionnelle exigeante, ce PC montre ses limites.";
                }
            }
            else
            {
                switch (key)
                {
                    case "office":
                        int s = bench.Office;
                        if (s >= 95) return "This PC is massively overpowered for office use : it handles it effortlessly.";
                        if (s >= 87) return "For office use, this PC is well-suited.";
                        if (s >= 72) return "For office use, this PC is a solid fit.";
                        if (s >= 50) return "For office use, this PC handles the basics fine.";
                        return "For office use, this PC shows its limits.";

                    case "media":
                        int m = bench.Media;
                        if (m >= 95) return "This PC is overkill for media : 4K, HDR, nothing slows it down.";
                        if (m >= 87) return "For watching movies or listening to music, this PC is comfortable.";
                        if (m >= 72) return "For everyday media use, this PC does well.";
                        if (m >= 50) return "For media playback, this PC is sufficient in most cases.";
                        return "For media use, this PC has some limitations.";

                    case "gaming":
                        int g = bench.Gaming;
                        if (g >= 95) return "This PC is a gaming beast : even the most demanding titles run without compromise.";
                        if (g >= 87) return "For gaming, this PC is in the right zone.";
                        if (g >= 72) return "This PC delivers a decent gaming experience on most titles.";
                        if (g >= 50) return "This PC can run games but with compromises.";
                        return "For gaming, this PC's performance is limited.";

                    case "pro":
                        int p = bench.Pro;
                        if (p >= 95) return "This PC is built for demanding creative work : it exceeds what most professionals need.";
                        if (p >= 87) return "For creative or professional work, this PC is well-equipped.";
                        if (p >= 72) return "For creative work, this PC handles most tasks well.";
                        if (p >= 50) return "For creative use, this PC manages small to medium projects.";
                        return "For demanding professional creative work, this PC shows its limits.";
                }
            }
            // Reached only when the key matches none of the four cases, in either language.
            return "";
        }

        /// <summary>
        /// Reduces a 0–100 percentage to a 1–5 level with cutoffs 80/65/45/25, so the narrative can
        /// compare components on one scale. Examples: 85 gives 5, 70 gives 4, 45 gives 3, 24 gives
        /// 1. Negative values give 1 and values above 100 give 5.
        /// </summary>
        private static int ScoreLevel(int score)
        {
            if (score >= 80) return 5;
            if (score >= 65) return 4;
            if (score >= 45) return 3;
            if (score >= 25) return 2;
            return 1;
        }
        /// <summary>
        /// Détecte un GPU intégré : vrai tant qu'aucune carte NVIDIA ou Radeon dédiée
        /// (hors Vega et Radeon(TM) Graphics) n'est listée.
        /// </summary>
        private static bool IsIntegratedGpu(string gpuName)
        {
            // Missing GPU info counts as integrated, so no sentence that assumes a dedicated card
            // is chosen when the name is unknown.
            if (string.IsNullOrEmpty(gpuName)) return true;
            // Si plusieurs GPU listés, on prend le total : tant qu'une carte dédiée est présente, le verdict reste clair
            var parts = gpuName.Split(',');
            // Each comma-separated entry is tested on its own. A single dedicated match anywhere
            // returns false at once, so the order of the entries does not change the result.
            foreach (var p in parts)
            {
                // Lower-cased with the invariant culture so the substring tests ignore case and do
                // not depend on the user's locale.
                var nLo = p.Trim().ToLowerInvariant();
                if (nLo.Contains("nvidia") || nLo.Contains("geforce") || nLo.Contains("rtx") || nLo.Contains("gtx")) return false;
                // "radeon" counts as dedicated unless the same entry also contains "vega" or
                // "radeon(tm)". An entry like "radeon(tm) graphics" therefore stays integrated,
                // while a plain "radeon" entry returns false.
                if (nLo.Contains("radeon") && !nLo.Contains("vega") && !nLo.Contains("radeon(tm)")) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the raw usage score for the key with no banding; unknown keys give 0.
        /// </summary>
        private static int ComputeUsageScore(string key, PrebuyScores bench)
        {
            switch (key)
            {
                case "office":  return bench.Office;
                case "media":   return bench.Media;
                case "gaming":  return bench.Gaming;
                case "pro":     return bench.Pro;
                default:        return 0;
            }
        }

        /// <summary>
        /// Runs app detection on each call, then lets the language flag choose which builder
        /// produces the sentences. Strings become TextBlocks through SetJargonInlines rather than
        /// plain Text.
        /// </summary>
        private UIElement BuildUsageNarrativeBlock(string key, PrebuyScores bench, SystemInfo sysInfo, bool fr)
        {
            var apps = InstalledAppsService.Detect();
            var blocks = fr ? BuildUsageNarrativeFr(key, bench, sysInfo, apps) : BuildUsageNarrativeEn(key, bench, sysInfo, apps);
            var panel = new StackPanel { Margin = new Thickness(0, 2, 0, 0) };
            // An empty list yields an empty panel that keeps only its top margin. The French
            // builder always adds at least one sentence on every path, including the default case.
            if (blocks.Count == 0) return panel;

            var intro = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 16,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(240, 197, 242, 251)),
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 24,
                Margin = new Thickness(0, 0, 0, 14)
            };
            // The lead is larger (16 pt, medium weight, 24 px line height) than the bullets. The
            // French builder always places the overall usage verdict first, so that verdict
            // becomes this lead.
            SetJargonInlines(intro, blocks[0]); // 1er item = narration légère
            panel.Children.Add(intro);

            // Divider entre le lead et les bullets — uniquement s'il y a au moins un bullet
            if (blocks.Count > 1)
            {
                panel.Children.Add(new Border
                {
                    Height = 1,
                    Background = new SolidColorBrush(Color.FromArgb(25, 34, 211, 238)),
                    Margin = new Thickness(0, 0, 0, 12)
                });
            }

            // Starts at 1 because index 0 was already used as the lead. Each later string becomes
            // a two-column grid row.
            for (int i = 1; i < blocks.Count; i++)
            {
                var row = new Grid { Margin = new Thickness(0, 0, 0, 10) };
                // The auto column takes only the bullet's width and the star column takes the
                // rest, so wrapped text stays indented beside the bullet instead of flowing under
                // it.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Top alignment and a 1 px top margin keep the bullet level with the first line
                // when the text wraps over several lines.
                var bullet = new TextBlock
                {
                    Text = "•",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(180, 34, 211, 238)),
                    Margin = new Thickness(0, 1, 12, 0),
                    VerticalAlignment = VerticalAlignment.Top
                };
                Grid.SetColumn(bullet, 0);
                row.Children.Add(bullet);

                var tb = new TextBlock
                {
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 14,
                    Foreground = new SolidColorBrush(Color.FromArgb(220, 197, 242, 251)),
                    TextWrapping = TextWrapping.Wrap,
                    LineHeight = 21
                };
                // Uses the same inline builder as the lead, so any formatting it applies looks the
                // same in lead and bullets.
                SetJargonInlines(tb, blocks[i]);
                Grid.SetColumn(tb, 1);
                row.Children.Add(tb);

                panel.Children.Add(row);
            }
            return panel;
        }

        /// <summary>
        /// Builds the ordered French sentence list for one usage key. The verdict always comes
        /// first, then component remarks, then app-specific remarks in the pro case. Each topic is
        /// an if/else chain, so it adds at most one sentence. Chains ending in a plain else always
        /// add one; chains ending in "else if (!hasSsd)" can add nothing.
        /// </summary>
        private static List<string> BuildUsageNarrativeFr(string key, PrebuyScores bench, SystemInfo sysInfo, DetectedApps apps)
        {
            var blocks = new List<string>();
            // A result of 0 is treated below as an unknown size: the sentences fall back to
            // generic wording instead of printing "0 Go".
            int ramGb = ParseRamGb(sysInfo.RamGb);
            bool hasSsd = sysInfo.HasSsd;
            bool gpuIsIgpu = IsIntegratedGpu(sysInfo.Gpu);

            // Niveaux composants pour logique narrative coordonnée
            int cpuLvl  = ScoreLevel(bench.CpuPct);
            // The four component levels are computed once before the switch, so every case reads
            // the same values. For example, a GpuPct of 70 gives gpuLvl 4.
            int gpuLvl  = ScoreLevel(bench.GpuPct);
            int ramLvl  = ScoreLevel(bench.RamPct);
            int storLvl = ScoreLevel(bench.StoragePct);

            switch (key)
            {
                case "office":
                {
                    // Same 95/87/72/50 verdict bands as BuildUsageIntroText, picked from the
                    // Office score.
                    int s = bench.Office;
                    if (s >= 95)      blocks.Add("Ce PC écrase la bureautique : il est taillé pour bien plus que ça.");
                    else if (s >= 87) blocks.Add("Pour la bureautique, ce PC est bien dimensionné.");
                    else if (s >= 72) blocks.Add("Pour la bureautique, ce PC est tout à fait adapté.");
                    else if (s >= 50) blocks.Add("Pour la bureautique, ce PC est suffisant pour les tâches courantes.");
                    else              blocks.Add("Pour la bureautique, ce PC montre ses limites.");

                    // When the RAM size is unknown, the sentences read "the available memory"
                    // instead of a size.
                    string ramTxt = ramGb > 0 ? ramGb + " Go" : "la mémoire disponible";
                    if (ramLvl >= 5)      blocks.Add("Avec " + ramTxt + " de mémoire, tu peux ouvrir autant d'onglets et d'applis que tu veux sans ralentissement.");
                    else if (ramLvl >= 4) blocks.Add("Avec " + ramTxt + ", jongler entre plusieurs applications ne pose aucun problème.");
                    else if (ramLvl >= 3) blocks.Add("La mémoire est correcte pour un usage standard, mais ouvrir beaucoup d'onglets et d'applis simultanément peut créer une légère lenteur.");
                    else if (ramLvl >= 2) blocks.Add("Attention : avec 8 Go, si tu cumules Chrome, Teams et d'autres applis ouvertes en même temps, tu risques de ressentir des lags.");
                    else                  blocks.Add("La mémoire est trop faible : les ralentissements seront fréquents dès que tu ouvres plusieurs applications.");

                    // A CPU remark is added only for a weak processor (level 1 or 2, i.e. CpuPct
                    // under 45). Stronger CPUs get no office CPU sentence at all.
                    if (cpuLvl <= 2)      blocks.Add("Le processeur est limité : les gros fichiers Excel ou les présentations complexes pourraient le faire peiner.");

                    // Level 4+ storage gets the "very fast" sentence and level 3 gets the SSD
                    // sentence. Below that, the hard-drive warning appears only when HasSsd is
                    // false. An SSD at level 1–2 adds no storage sentence.
                    if (storLvl >= 4)      blocks.Add("Le stockage très rapide rend le tout réactif : Windows et les applis s'ouvrent en quelques secondes.");
                    else if (storLvl >= 3) blocks.Add("Le SSD assure un démarrage rapide et des ouvertures d'applications fluides.");
                    else if (!hasSsd)      blocks.Add("Attention : le disque dur mécanique ralentit l'expérience au quotidien : démarrer Windows, ouvrir une application ou déplacer des fichiers prend plus de temps. Un remplacement par un SSD aurait un impact immédiat.");
                    break;
                }

                case "media":
                {
                    // The media verdict uses the Media score. The GPU remark that follows gives
                    // integrated graphics precedence over gpuLvl, so an integrated GPU always gets
                    // the streaming advice whatever its level.
                    int m = bench.Media;
                    if (m >= 95)      blocks.Add("Ce PC est surdimensionné pour le multimédia : 4K, HDR, rien ne lui résiste.");
                    else if (m >= 87) blocks.Add("Pour regarder des films, des séries ou écouter de la musique, ce PC est à l'aise.");
                    else if (m >= 72) blocks.Add("Pour le multimédia courant, ce PC s'en sort bien.");
                    else if (m >= 50) blocks.Add("Pour la lecture multimédia, ce PC est suffisant dans la plupart des cas.");
                    else              blocks.Add("Pour le multimédia, ce PC présente quelques limites.");

                    // Commentaire GPU calibré sur gpuLvl
                    if (gpuIsIgpu)        blocks.Add("Sans carte graphique dédiée, la 4K en local n'est pas garantie. Le streaming (Netflix, YouTube) passera mieux grâce au décodage hardware du navigateur.");
                    else if (gpuLvl >= 4) blocks.Add("La carte graphique gère sans effort les vidéos en haute définition et même en 4K.");
                    else if (gpuLvl >= 3) blocks.Add("La carte graphique assure une lecture HD fluide. La 4K est possible mais peut varier selon le format.");
                    else                  blocks.Add("La carte graphique est modeste : la lecture de vidéos 4K en local pourrait saccader.");

                    // Same storage banding as office, with media wording. Again, a slow SSD (level
                    // 1–2) adds nothing.
                    if (storLvl >= 4)      blocks.Add("Le stockage très rapide permet d'accéder instantanément à des fichiers vidéo même très lourds.");
                    else if (storLvl >= 3) blocks.Add("Le SSD rend l'accès à ta médiathèque rapide.");
                    else if (!hasSsd)      blocks.Add("Le disque dur mécanique peut provoquer des saccades au démarrage de fichiers vidéo lourds : le streaming en ligne sera plus fluide que la lecture en local.");

                    // The RAM remark is added only when memory is weak (level 1–2). It is phrased
                    // as an afterthought ("Par ailleurs") because it always comes after the GPU
                    // and storage remarks.
                    if (ramLvl <= 2)
                        blocks.Add("Par ailleurs, la mémoire est un peu juste : ne laisse pas trop d'applications tourner en même temps.");
                    break;
                }

                case "gaming":
                {
                    // With an integrated GPU the Gaming score is ignored for the lead: the "modern
                    // games will not run" sentence replaces every verdict band.
                    int g = bench.Gaming;
                    if (gpuIsIgpu)
                        blocks.Add("Sans carte graphique dédiée, les jeux modernes ne tourneront pas sur ce PC. Seuls les titres légers ou anciens seront jouables.");
                    else
                        blocks.Add(g >= 95 ? "Ce PC est une bête de jeu : les titres les plus exigeants tournent sans compromis."
                                 : g >= 87 ? "Pour jouer, ce PC est dans la bonne zone."
                                 : g >= 72 ? "Pour jouer, ce PC offre une expérience correcte sur la majorité des titres."
                                 : g >= 50 ? "Pour jouer, ce PC peut faire tourner des jeux, mais avec des compromis."
                                 :           "Pour le gaming, les performances de ce PC sont limitées.");

                    // GPU narrative calibré sur gpuLvl
                    if (gpuLvl >= 5 && !gpuIsIgpu)
                        blocks.Add("La carte graphique est solide : les jeux récents tournent en 1080p sans difficulté, certains titres même en 1440p.");
                    else if (gpuLvl >= 4 && !gpuIsIgpu)
                        blocks.Add("La carte graphique gère bien les jeux récents en 1080p. En montant la résolution ou en poussant la qualité, il faudra faire des compromis.");
                    else if (gpuLvl >= 3 && !gpuIsIgpu)
                        blocks.Add("La carte graphique est correcte pour des jeux de 2020-2022. Les derniers AAA demanderont de réduire les réglages graphiques.");
                    else if (!gpuIsIgpu)
                        blocks.Add("La carte graphique est faible : la plupart des jeux récents nécessiteront des paramètres bas pour tourner.");

                    // Warns of a CPU bottleneck only when the CPU is under 45 and the GPU is at 45
                    // or above. For example, CpuPct 40 (level 2) with GpuPct 70 (level 4) adds the
                    // warning; this condition does not test gpuIsIgpu.
                    if (cpuLvl <= 2 && gpuLvl >= 3)
                        blocks.Add("Attention : le processeur risque de freiner la carte graphique sur les jeux ouverts (open-world, multijoueur).");

                    // The fallback makes the sentence read "Avec assez de mémoire" when the size
                    // is unknown. The chain below uses == for levels 3 and 2, with level 1 landing
                    // in the final else.
                    string ramTxt = ramGb > 0 ? ramGb + " Go" : "assez de";
                    if (ramLvl >= 4)      blocks.Add("Avec " + ramTxt + " mémoire, les jeux actuels tournent sans soucis.");
                    else if (ramLvl == 3) blocks.Add("La mémoire est suffisante pour la majorité des jeux actuels.");
                    else if (ramLvl == 2) blocks.Add("Avec 8 Go, c'est le minimum pour jouer : certains jeux récents très gourmands pourraient provoquer des micro-saccades si la mémoire est saturée.");
                    else                  blocks.Add("La mémoire est insuffisante pour jouer dans de bonnes conditions.");

                    // For gaming, every storage level from 3 up shares one SSD sentence. The
                    // hard-drive sentence still needs HasSsd false, so a slow SSD adds nothing.
                    if (storLvl >= 3)      blocks.Add("Le SSD réduit les temps de chargement entre les niveaux : un vrai confort en jeu.");
                    else if (!hasSsd)      blocks.Add("Le disque dur allonge beaucoup les temps de chargement des jeux. Sur des titres comme GTA ou Cyberpunk, attendre plusieurs minutes entre les zones est courant : un SSD ferait une vraie différence.");

                    // Note selon la résolution de l'écran
                    if (!gpuIsIgpu && sysInfo.ScreenWidth >= 3840)
                    {
                        // Width is tested from 3840 down, so a 4K screen gets only the 4K note.
                        // Screens narrower than 2560, or machines with an integrated GPU, get no
                        // resolution note.
                        blocks.Add("Note : ton écran est en 4K. À cette résolution, le GPU travaille ~2× plus qu'en 1080p : un GPU correct y devient juste, et un GPU haut de gamme y devient confortable. Tu peux toujours jouer en 1440p ou 1080p pour gagner des FPS sur les jeux exigeants.");
                    }
                    else if (!gpuIsIgpu && sysInfo.ScreenWidth >= 2560)
                    {
                        blocks.Add("Note : ton écran est en 1440p. Légèrement plus exigeant qu'en 1080p, mais ton GPU s'en sort bien à cette résolution.");
                    }
                    break;
                }

                case "pro":
                {
                    // The pro verdict is a nested conditional on the Pro score with the same
                    // 95/87/72/50 bands. The CPU and RAM chains that follow each always add
                    // exactly one sentence, from cpuLvl and ramLvl.
                    int p = bench.Pro;
                    blocks.Add(p >= 95 ? "Ce PC est taillé pour la création exigeante : il dépasse les besoins de la plupart des professionnels."
                             : p >= 87 ? "Pour de la création ou un usage professionnel, ce PC est bien équipé."
                             : p >= 72 ? "Pour la création, ce PC s'en sort bien sur la plupart des tâches."
                             : p >= 50 ? "Pour la création, ce PC gère les projets de petite à moyenne envergure."
                             :           "Pour de la création professionnelle exigeante, ce PC montre ses limites.");

                    // CPU pro commentaire
                    if (cpuLvl >= 5)      blocks.Add("Le processeur est puissant : exports vidéo, rendus et compilations sont rapides.");
                    else if (cpuLvl >= 4) blocks.Add("Le processeur est bon : les exports et les rendus sont fluides, sans atteindre le niveau d'une machine haut de gamme.");
                    else if (cpuLvl >= 3) blocks.Add("Le processeur est correct pour la retouche photo et le montage léger. Pour de la vidéo 4K ou de la modélisation 3D, les temps de traitement seront longs.");
                    else                  blocks.Add("Le processeur est trop lent pour de la création exigeante : les exports vidéo et les rendus 3D seront très longs.");

                    // RAM pro commentaire
                    string ramTxt = ramGb > 0 ? ramGb + " Go" : "la mémoire disponible";
                    // Levels 5 and 4 quote ramTxt (the size, or the generic wording when the size
                    // is 0). Levels 3 and below use fixed text.
                    if (ramLvl >= 5)      blocks.Add("Avec " + ramTxt + " de mémoire, tu peux travailler sur des projets lourds (vidéo 4K, 3D complexe) sans saturation.");
                    else if (ramLvl >= 4) blocks.Add(ramTxt + " sont suffisants pour le montage HD et la retouche photo. Pour de la vidéo 4K ou de la modélisation 3D complexe, tu pourrais te retrouver un peu juste.");
                    else if (ramLvl >= 3) blocks.Add("La mémoire est un peu limitée pour la création pro : les projets lourds risquent de saturer la RAM.");
                    else                  blocks.Add("La mémoire est insuffisante pour de la création pro. Premiere, Blender et Photoshop recommandent généralement 16 Go minimum pour travailler confortablement.");

                    // GPU pro commentaire — calibré sur gpuLvl
                    if (gpuLvl >= 4 && !gpuIsIgpu)      blocks.Add("La carte graphique accélère les exports vidéo et les rendus 3D via CUDA ou OpenCL : un vrai gain de temps.");
                    else if (gpuLvl >= 3 && !gpuIsIgpu) blocks.Add("La carte graphique peut aider à accélérer les exports, même si elle n'est pas haut de gamme.");
                    else                                blocks.Add("Sans carte graphique dédiée performante, les exports vidéo et les rendus 3D s'appuieront entièrement sur le processeur.");

                    // Storage pro commentaire
                    if (storLvl >= 4)      blocks.Add("Le stockage très rapide est parfait pour la création : les projets lourds s'ouvrent vite et le scrubbing vidéo est fluide.");
                    else if (storLvl >= 3) blocks.Add("Le SSD permet d'ouvrir les projets rapidement.");
                    else if (!hasSsd)      blocks.Add("Attention : le disque dur est un frein sérieux pour la création. Les fichiers source lourds (vidéo RAW, textures 3D) seront très lents à charger.");

                    // VRAM bloc dédié — quantifie ce que "GPU dédié" implique concrètement.
                    int vram = sysInfo.VramGb;

                    // DaVinci Resolve / Premiere Pro detected
                    if (apps.HasPremiere || apps.HasDavinci)
                    {
                        // When both video editors are detected, only one sentence is added, and it
                        // names Premiere Pro.
                        string appName = apps.HasPremiere ? "Premiere Pro" : "DaVinci Resolve";
                        // VRAM bands are 12, 8 and 4 GB, tested highest first. A vram of 0,
                        // whether unknown or absent, falls to the final "no solid dedicated GPU"
                        // sentence. For example, 6 GB picks the "aim for 1080p" sentence.
                        if (vram >= 12)
                            blocks.Add(appName + " détecté : ton GPU et ses " + vram + " Go de VRAM gèrent le montage 4K avec effets et HDR sans souci.");
                        else if (vram >= 8)
                            blocks.Add(appName + " détecté : ton GPU avec 8 Go VRAM gère le montage 4K standard. Pour des séquences HDR ou multipistes complexes, tu pourras sentir la limite.");
                        else if (vram >= 4)
                            blocks.Add(appName + " détecté : avec " + vram + " Go de VRAM, vise du 1080p : la 4K avec effets va régulièrement plafonner la mémoire GPU.");
                        else
                            blocks.Add(appName + " détecté : sans GPU dédié solide, l'encodage et la lecture se feront sur le processeur : exports lents et timeline saccadée en 4K.");
                    }

                    // Blender / Maya / Cinema 4D + 3D rendering
                    if (apps.HasBlender || apps.HasCinema4D || apps.HasMaya)
                    {
                        // The lowest band covers everything under 8 GB, including 0. Inside the
                        // sentence, 0 switches the wording to "ta VRAM actuelle" instead of "0
                        // Go".
                        if (vram >= 12)
                            blocks.Add("Logiciel 3D détecté (Blender / Cinema 4D / Maya) : tes " + vram + " Go de VRAM permettent des rendus CUDA fluides sur des scènes complexes.");
                        else if (vram >= 8)
                            blocks.Add("Logiciel 3D détecté : 8 Go VRAM = correct pour des scènes moyennes. Les rendus très texturés ou les sculpts haute densité risquent de saturer la mémoire GPU.");
                        else
                            blocks.Add("Logiciel 3D détecté : avec " + (vram > 0 ? vram + " Go" : "ta VRAM actuelle") + ", les scènes complexes ne tiendront pas en mémoire GPU : il faudra basculer en rendu CPU (plus lent) ou simplifier les scènes.");
                    }

                    // Photoshop / Lightroom RAM
                    if (apps.HasPhotoshop || apps.HasLightroom)
                    {
                        // This check uses the raw ramGb, not ramLvl: 32 and 16 GB are the cutoffs.
                        // An unknown size (0) lands in the "under 16 GB" sentence.
                        if (ramGb >= 32)
                            blocks.Add("Photoshop / Lightroom détecté : " + ramGb + " Go RAM = confort total même sur des fichiers RAW 50+ Mpx.");
                        else if (ramGb >= 16)
                            blocks.Add("Photoshop / Lightroom détecté : 16 Go RAM est OK pour la majorité des cas. Sur des compositions multi-calques très lourdes, tu pourras sentir des ralentissements.");
                        else
                            blocks.Add("Photoshop / Lightroom détecté : avec moins de 16 Go RAM, les gros fichiers RAW et les compositions complexes vont ramer sérieusement.");
                    }

                    // Visual Studio / IDEs dev — RAM + CPU pour compilation
                    if (apps.HasVisualStudio || apps.HasJetBrains)
                    {
                        // The closing phrase is chosen in order. Both CPU and RAM at level 4+ give
                        // "well equipped"; otherwise a CPU at level 3+ gives "correct"; anything
                        // else gives "limited". For example, cpuLvl 4 with ramLvl 3 fails the
                        // first test and gets "correct".
                        blocks.Add("IDE de développement détecté (Visual Studio / JetBrains) : pour la compilation et l'indexation, ce qui compte c'est CPU multicoeur + RAM. Ton PC est " +
                            (cpuLvl >= 4 && ramLvl >= 4 ? "bien équipé pour ça." : cpuLvl >= 3 ? "correct, mais les gros projets compileront lentement." : "limité : privilégie des projets de petite taille."));
                    }

                    // Unity / Unreal Engine — toutes ressources
                    if (apps.HasUnity || apps.HasUnreal)
                    {
                        // Unlike the other app checks, the game-engine remark is judged on the
                        // overall Pro score, with a cutoff of 70, not on a component level.
                        blocks.Add("Moteur de jeu détecté (Unity / Unreal) : c'est l'usage le plus exigeant tous composants confondus : CPU pour la compilation, GPU pour le viewport, RAM pour les assets. " +
                            (p >= 70 ? "Ton PC encaisse correctement." : "Ton PC va peiner sur les gros projets : vise des scènes simples ou prépare-toi à des temps de chargement longs."));
                    }

                    // CAO / SolidWorks / AutoCAD — GPU OpenGL
                    if (apps.HasAutoCad || apps.HasSolidWorks)
                    {
                        // The CAD remark depends only on gpuLvl (4+, 3, or lower) and does not
                        // consult the integrated-GPU flag.
                        blocks.Add("CAO détectée (AutoCAD / SolidWorks) : ces logiciels préfèrent des GPU pro (Quadro) mais fonctionnent bien sur du gaming. Ton GPU " +
                            (gpuLvl >= 4 ? "tient parfaitement la route sur des modèles courants." : gpuLvl >= 3 ? "fera l'affaire sur des assemblages moyens, mais peinera sur les très gros." : "sera limité : les assemblages complexes ralentiront en navigation."));
                    }
                    break;
                }

                // An unknown key yields a single sentence, so BuildUsageNarrativeBlock shows only
                // a lead, with no divider and no bullets.
                default:
                    blocks.Add("Analyse non disponible pour cet usage.");
                    break;
            }

            // Returned in the order the sentences were added; the caller relies on index 0 being
            // the lead.
            return blocks;
        }

    }
}

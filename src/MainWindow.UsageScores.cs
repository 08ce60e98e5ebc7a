/*
 * Builds the WPF pieces of the per-usage score view: a bar row for each component score, cards
 * that explain the weak components with a suggested action, and the mappings from a usage score to
 * a label, a grade letter and a color. BuildUsageWhyBlock reads the detected hardware from
 * _sysInfo and gets the component scores from GetUsageComponents. It keeps only the components
 * that are not overkill and score below 75, asks GetComponentWhyAction for the explanation and
 * action text, and wraps each one with BuildWhyItem. Every text method takes a fr flag that picks
 * French or English strings.
 */
using System;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // Construit une ligne de score de composant :
        //   libelle (110px) | barre (fond teinte + hachures de score) | note (32px).
        // Un sous-libelle optionnel s'affiche sous le libelle principal.
        // Les composants overkill passent en violet avec un balayage lumineux anime
        // et un bord lumineux pulsant sur la partie remplie de la barre.
        private static UIElement BuildComponentScoreRow(string label, int score, bool overkill = false, string subLabel = null)
        {
            // A negative score means there is no row to show: an empty zero-height Border is
            // returned, so the caller can still add it to a panel without it taking space.
            if (score < 0)
                return new Border { Height = 0 };
            // Overkill overrides the score color, so an overkill component is purple whatever its
            // score is. Otherwise the color comes from GetColorForScore. The bar tint, hatching
            // and score label all take their color from this value.
            var accent = overkill ? Color.FromRgb(192, 86, 255) : GetColorForScore(score);

            // Three columns: a fixed 110 px label column, a bar column that takes all remaining
            // width, and a fixed 32 px column for the number. The bottom margin spaces stacked
            // rows 10 px apart.
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });

            var lbl = new TextBlock
            {
                Text = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(150, 197, 242, 251))
            };

            // Sous-libelle affiche sous le label principal : label + sous-label empiles
            // verticalement dans un StackPanel place en colonne 0.
            if (subLabel == null)
            {
                // With no sub-label, the main label sits alone in column 0 and is centered
                // vertically against the bar.
                lbl.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(lbl, 0);
                grid.Children.Add(lbl);
            }
            else
            {
                // With a sub-label, both texts go into a vertically centered StackPanel, so the
                // pair stays centered on the bar as one block.
                var lblStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                lblStack.Children.Add(lbl);
                lblStack.Children.Add(new TextBlock
                {
                    Text = subLabel,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 9,
                    Foreground = new SolidColorBrush(Color.FromArgb(95, 197, 242, 251)), // #c5f2fb5F
                    Margin = new Thickness(0, 1, 0, 0)
                });
                Grid.SetColumn(lblStack, 0);
                grid.Children.Add(lblStack);
            }

            // The bar width is clamped to 1..99 so that neither star column below is ever zero.
            // For example, a score of 0 gives columns 1* and 99*, a score of 100 or more gives 99*
            // and 1*, and a score of 63 gives 63* and 37*.
            int barPercent = Math.Max(1, Math.Min(99, score));

            var barGrid = new Grid
            {
                Height = 8,
                Margin = new Thickness(6, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            // The two star columns split the bar width in proportion to barPercent and 100 -
            // barPercent. Column 0 is the filled part of the bar and column 1 is the empty rest.
            barGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(barPercent, GridUnitType.Star) });
            barGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100 - barPercent, GridUnitType.Star) });

            // NIVEAU 1 : fond de teinte leger borde a borde sur les deux colonnes.
            var mainRect = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(18, accent.R, accent.G, accent.B)),
                CornerRadius = new CornerRadius(2)
            };
            // The tint spans both columns, so the whole track is shown faintly behind the filled
            // part.
            Grid.SetColumnSpan(mainRect, 2);
            barGrid.Children.Add(mainRect);

            // NIVEAU 2 : hachures de score sur la colonne gauche (largeur = score).
            var fillRect = new Border
            {
                Background = BuildHatchBrush(accent),
                CornerRadius = new CornerRadius(2)
            };
            // The hatched fill is added after the tint, so it is drawn on top of it, and it only
            // covers column 0, the score-proportional width.
            Grid.SetColumn(fillRect, 0);
            barGrid.Children.Add(fillRect);

            // Only overkill rows get the two animated layers. Both go in column 0, so they follow
            // the filled width.
            if (overkill)
            {
                // Balayage lumineux anime sur la partie remplie (transparent -> violet clair ->
                // blanc -> violet clair -> transparent, 2.2s aller-retour) + bord lumineux pulsant.
                var gleamBrush = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop(Colors.Transparent, 0.0),
                        new GradientStop(Color.FromArgb(80, 230, 220, 255), 0.35),  // violet clair
                        new GradientStop(Color.FromArgb(255, 255, 255, 255), 0.5),  // blanc
                        new GradientStop(Color.FromArgb(80, 230, 220, 255), 0.65),  // violet clair
                        new GradientStop(Colors.Transparent, 1.0)
                    }
                };
                // RelativeTransform : translation exprimee en fraction du rectangle cible,
                // depart a -1.5 (bande hors champ a gauche).
                var gleamTransform = new TranslateTransform(-1.5, 0);
                // RelativeTransform offsets are fractions of the painted element's size. At -1.5
                // the whole gradient, which is one width wide, is fully left of the fill. At 1.5
                // it is fully right, so the band crosses the fill once per pass.
                gleamBrush.RelativeTransform = gleamTransform;

                // Animation : aller-retour infini de -1.5 à 1.5 sur 2.2s en ease in-out (SineEase)
                var gleamAnim = new DoubleAnimation(-1.5, 1.5, new Duration(TimeSpan.FromMilliseconds(2200)))
                {
                    // AutoReverse with Forever makes the gleam sweep left to right and back again
                    // endlessly. Each pass lasts 2.2 s, so a full round trip is 4.4 s.
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                };
                // The animation is started right away on the brush's transform, not through a
                // storyboard, so it runs as soon as the row is built.
                gleamTransform.BeginAnimation(TranslateTransform.XProperty, gleamAnim);

                // Added after fillRect in column 0, so the moving band is drawn over the hatching.
                // Hit testing is disabled so the overlay does not catch mouse input.
                var fillGleam = new Border
                {
                    Background = gleamBrush,
                    CornerRadius = new CornerRadius(2),
                    IsHitTestVisible = false
                };
                Grid.SetColumn(fillGleam, 0);
                barGrid.Children.Add(fillGleam);

                // Bord lumineux (violet pur #C056FF) pulsant : DropShadowEffect sur overlay
                var glowEffect = new DropShadowEffect
                {
                    Color = Color.FromRgb(192, 86, 255),
                    BlurRadius = 16,
                    ShadowDepth = 0,
                    Opacity = 1.0
                };

                // The glow opacity eases between 0.1 and 1.0 over 1.6 s per direction. This is a
                // different period from the gleam, so the two effects drift in and out of phase.
                var glowPulse = new DoubleAnimation(0.1, 1.0, new Duration(TimeSpan.FromMilliseconds(1600)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut }
                };
                // The opacity animation is applied to the DropShadowEffect itself, so only the
                // glow pulses while the 1 px border stays fixed.
                glowEffect.BeginAnimation(DropShadowEffect.OpacityProperty, glowPulse);

                // The transparent overlay carries a 1 px purple border and the glow effect. The -1
                // margin pushes it one pixel outside the fill on every side, so the border
                // surrounds the hatching instead of covering its edge pixels.
                var glowOverlay = new Border
                {
                    Background = Brushes.Transparent,
                    BorderBrush = new SolidColorBrush(Color.FromArgb(230, 192, 86, 255)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(2),
                    Margin = new Thickness(-1),
                    IsHitTestVisible = false,
                    Effect = glowEffect
                };
                Grid.SetColumn(glowOverlay, 0); // Positionner sur la colonne gauche (barPercent)
                barGrid.Children.Add(glowOverlay);
            }

            // The whole bar goes into the middle star column of the row grid.
            Grid.SetColumn(barGrid, 1);
            grid.Children.Add(barGrid);

            // The label shows the raw score, not the clamped barPercent, so a score of 100 still
            // reads 100 even though the bar stops at 99*.
            var scoreLbl = new TextBlock
            {
                Text = score.ToString(),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(200, accent.R, accent.G, accent.B)),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(scoreLbl, 2);
            grid.Children.Add(scoreLbl);

            return grid;
        }

        // Procedural diagonal hatch brush: 5x5 tile, 1.4px stroke in the accent color.
        private static Brush BuildHatchBrush(Color c)
        {
            // One line from the bottom-left to the top-right corner of a 5x5 cell. When the cell
            // is tiled, the lines join into continuous diagonal stripes.
            var geom = new GeometryGroup();
            geom.Children.Add(new LineGeometry(new Point(0, 5), new Point(5, 0)));
            // Absolute viewport units keep each tile 5 px square whatever size the fill is, so the
            // stripe spacing stays the same for short and long bars.
            return new DrawingBrush
            {
                Drawing = new GeometryDrawing(null, new Pen(new SolidColorBrush(Color.FromArgb(190, c.R, c.G, c.B)), 1.4), geom),
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 5, 5),
                ViewportUnits = BrushMappingMode.Absolute
            };
        }

        // Construit le bloc "Why this rating" pour un usage donne :
        // items avec nom colore + explication + action.
        // Retourne null si aucun composant ne nuit (overkill ou score >= 75 partout).
        private UIElement BuildUsageWhyBlock(string usageKey, PrebuyScores bench, bool fr)
        {
            // With no detected system info, a new SystemInfo supplies default values. The RAM,
            // GPU, SSD and VRAM facts below are read from it once and passed to every component.
            var info = _sysInfo ?? new SystemInfo();
            int ramGb = ParseRamGb(info.RamGb);
            bool isIGpu = IsIntegratedGpu(info.Gpu);
            bool hasSsd = info.HasSsd;
            int vramGb = info.VramGb;

            // The index of each entry in the returned array is passed on as the component index,
            // so the array order must match the cases of GetComponentWhyAction: processor,
            // graphics card, memory, storage.
            var components = GetUsageComponents(usageKey, bench, fr);
            var panel = new StackPanel();
            for (int i = 0; i < components.Length; i++)
            {
                var (compLabel, compScore, compOverkill) = components[i];
                // Components marked overkill or scoring 75 or more get no card, so only the
                // components that pull the rating down are explained.
                if (compOverkill || compScore >= 75)
                    continue;

                // The score is passed in but the text is chosen only from the index, the usage and
                // the hardware facts.
                GetComponentWhyAction(i, usageKey, compScore, ramGb, isIGpu, hasSsd, vramGb, fr, out string why, out string action);
                // An index with no matching case leaves why empty, and an empty why means no card
                // is added.
                if (!string.IsNullOrEmpty(why))
                    panel.Children.Add(BuildWhyItem(compLabel, GetColorForScore(compScore), why, action));
            }

            // Returning null instead of an empty panel lets the caller tell that nothing needs
            // explaining and skip the whole block.
            return panel.Children.Count > 0 ? panel : null;
        }

        // compIndex : 0 = processeur, 1 = carte graphique, 2 = memoire, 3 = stockage.
        private static void GetComponentWhyAction(int compIndex, string usage, int score, int ramGb, bool isIGpu, bool hasSsd, int vramGb, bool fr, out string why, out string action)
        {
            // Both outputs start empty, so any path that does not set them, such as the default
            // case, leaves why empty and the caller skips the item.
            why = "";
            action = "";
            // ramText is the RAM size with a unit, or a generic phrase when the size is unknown.
            // For example, ramGb 8 gives "8 GB" or "8 Go", while 0 or a negative value gives "the
            // installed memory".
            string ramText = ramGb <= 0
                ? (fr ? "la mémoire installée" : "the installed memory")
                : ramGb.ToString() + (fr ? " Go" : " GB");

            // Every case ends in a return, so exactly one component's text is produced per call.
            switch (compIndex)
            {
                case 0:
                    // Any usage key other than gaming, pro or media falls into the last branch,
                    // which has office wording.
                    if (usage == "gaming")
                    {
                        why = fr
                            ? "Le processeur est juste pour le jeu : sur les jeux ouverts (open-world) ou en multijoueur, il peut brider la carte graphique et faire chuter les FPS."
                            : "The processor is on the low side for gaming: in open-world or multiplayer games it can bottleneck the graphics card and drop your FPS.";
                        action = fr
                            ? "Le processeur ne s'upgrade pas facilement : à viser plutôt au moment d'un prochain achat (modèle récent de 6 cœurs ou plus)."
                            : "The processor isn't easy to upgrade: aim for a recent 6-core-plus model on your next purchase instead.";
                    }
                    else if (usage == "pro")
                    {
                        why = fr
                            ? "Le processeur est limité pour la création : exports vidéo, rendus 3D et compilations seront longs."
                            : "The processor is limited for creative work: video exports, 3D renders and compiles will be slow.";
                        action = fr
                            ? "Pour la création, le processeur multicœur est le critère n°1 : c'est ce qu'il faut regarder en premier à l'achat."
                            : "For creative work, the multi-core CPU is criterion #1: look at it first when buying.";
                    }
                    else if (usage == "media")
                    {
                        why = fr
                            ? "Le processeur est modeste, mais pour lire des vidéos et de la musique ça reste suffisant."
                            : "The processor is modest, but it's still fine for playing video and music.";
                        action = fr
                            ? "Pas un frein pour le multimédia : aucune action nécessaire ici."
                            : "Not a bottleneck for media: no action needed here.";
                    }
                    else
                    {
                        why = fr
                            ? "Le processeur est limité : les gros fichiers Excel ou les présentations chargées peuvent le faire peiner."
                            : "The processor is limited: large Excel files or heavy presentations may make it struggle.";
                        action = fr
                            ? "En bureautique ça reste secondaire : pas un frein au quotidien pour la navigation et le texte."
                            : "For office use it stays secondary: not a daily bottleneck for browsing and documents.";
                    }
                    return;

                case 1:
                    if (usage == "gaming")
                    {
                        // Integrated graphics get their own text and return early, so the
                        // dedicated-card wording below is never mixed in.
                        if (isIGpu)
                        {
                            why = fr
                                ? "Pas de carte graphique dédiée : les jeux modernes ne tourneront pas, seuls les titres légers ou anciens passent."
                                : "No dedicated graphics card: modern games won't run, only light or older titles will work.";
                            action = fr
                                ? "Pour jouer, il faut un PC avec un GPU dédié (NVIDIA GTX/RTX ou AMD Radeon)."
                                : "For gaming, you need a PC with a dedicated GPU (NVIDIA GTX/RTX or AMD Radeon).";
                            return;
                        }
                        why = fr
                            ? "La carte graphique est juste pour le jeu récent : sur les gros titres (AAA), il faudra baisser les réglages."
                            : "The graphics card is on the low side for recent gaming: on big AAA titles you'll need to lower the settings.";
                        action = fr
                            ? "Correct en 1080p réglages moyens ; pour du 1440p ou de l'ultra, vise une carte plus puissante."
                            : "Fine at 1080p medium settings; for 1440p or ultra, aim for a more powerful card.";
                    }
                    else if (usage == "pro")
                    {
                        if (isIGpu)
                        {
                            why = fr
                                ? "Sans carte graphique dédiée, les exports vidéo et rendus 3D reposent entièrement sur le processeur (beaucoup plus lent)."
                                : "Without a dedicated graphics card, video exports and 3D renders rely entirely on the CPU (much slower).";
                            action = fr
                                ? "Pour accélérer les exports et rendus via la carte graphique, vise un GPU dédié avec au moins 8 Go de VRAM."
                                : "To speed up exports and renders through the graphics card, aim for a dedicated GPU with at least 8 GB of VRAM.";
                            return;
                        }
                        why = fr
                            ? "La carte graphique aide, mais reste modeste pour la création lourde (montage 4K, 3D)."
                            : "The graphics card helps, but stays modest for heavy creative work (4K editing, 3D).";
                        // A VRAM value of 0 counts as unknown. Only a known amount below 8 GB
                        // switches to the text that quotes it: for example, vramGb 6 gives "With 6
                        // GB of VRAM, target 1080p…", while 0 or 8 gives the generic 8 GB-plus
                        // advice.
                        bool vramKnownAndLow = vramGb > 0 && vramGb < 8;
                        if (fr)
                        {
                            action = vramKnownAndLow
                                ? "Avec " + vramGb.ToString() + " Go de VRAM, vise du 1080p ; un GPU 8 Go+ accélère nettement la 4K et la 3D."
                                : "Un GPU avec 8 Go+ de VRAM accélère nettement les exports et rendus.";
                        }
                        else
                        {
                            action = vramKnownAndLow
                                ? "With " + vramGb.ToString() + " GB of VRAM, target 1080p; an 8 GB-plus GPU clearly speeds up 4K and 3D."
                                : "A GPU with 8 GB-plus of VRAM clearly speeds up exports and renders.";
                        }
                    }
                    else if (usage == "media")
                    {
                        // For media, only the explanation depends on whether the GPU is
                        // integrated. The action after this if/else is shared by both cases.
                        if (isIGpu)
                        {
                            why = fr
                                ? "Sans carte graphique dédiée, la 4K en lecture locale n'est pas garantie. Le streaming (Netflix, YouTube) passe mieux grâce au décodage du navigateur."
                                : "Without a dedicated graphics card, local 4K playback isn't guaranteed. Streaming (Netflix, YouTube) works better thanks to browser decoding.";
                        }
                        else
                        {
                            why = fr
                                ? "La carte graphique est modeste : la 4K en lecture locale peut saccader sur certains formats. Le streaming (Netflix, YouTube) passe sans souci."
                                : "The graphics card is modest: local 4K playback may stutter on some formats. Streaming (Netflix, YouTube) plays fine.";
                        }
                        action = fr
                            ? "Pour du multimédia courant c'est suffisant ; une carte plus costaude n'est utile que pour la 4K locale exigeante."
                            : "For everyday media it's enough; a beefier card only matters for demanding local 4K.";
                    }
                    else
                    {
                        why = fr
                            ? "La carte graphique est modeste, mais la bureautique n'en demande pas plus."
                            : "The graphics card is modest, but office use doesn't need more.";
                        action = fr
                            ? "Aucune action nécessaire pour cet usage."
                            : "No action needed for this use.";
                    }
                    return;

                case 2:
                    if (usage == "gaming")
                    {
                        // The gaming memory text is tiered by detected size: 16 or more, 12 to 15,
                        // 1 to 11, and 0 or less. For example, ramGb 8 takes the third branch,
                        // with the "bare minimum" wording and the two-stick 16 GB advice.
                        if (ramGb >= 16)
                        {
                            // This branch's text names 16 GB directly and does not use ramText, so
                            // a system with 32 GB that lands here still reads as 16 GB.
                            why = fr
                                ? "16 Go est la norme actuelle pour jouer et couvre la quasi-totalité des jeux. La barre n'est pas au vert max seulement parce que le très haut de gamme vise désormais 32 Go (jeux les plus récents + streaming en parallèle)."
                                : "16 GB is today's gaming standard and covers almost every game. The bar isn't full green only because the high end now targets 32 GB (newest games plus streaming alongside).";
                            action = fr
                                ? "Rien à faire pour jouer aujourd'hui : 32 Go n'est utile que si tu streames en même temps ou vises les configs extrêmes."
                                : "Nothing to do for gaming today: 32 GB only helps if you stream at the same time or chase extreme builds.";
                        }
                        else if (ramGb >= 12)
                        {
                            why = fr
                                ? "Avec " + ramText + ", ça passe sur la majorité des jeux mais reste juste : les titres récents les plus gourmands peuvent saturer."
                                : "With " + ramText + ", most games are fine but it stays tight: the most demanding recent titles can saturate.";
                            action = fr
                                ? "Passer à 16 Go (la norme gaming actuelle) donne une vraie marge, upgrade peu coûteux."
                                : "Moving to 16 GB (today's gaming standard) gives real headroom, a cheap upgrade.";
                        }
                        else if (ramGb >= 1)
                        {
                            why = fr
                                ? "Avec " + ramText + ", tu es au strict minimum pour jouer : les jeux récents gourmands saturent la mémoire et provoquent des micro-saccades."
                                : "With " + ramText + ", you're at the bare minimum for gaming: demanding recent games fill up memory and cause micro-stutters.";
                            action = fr
                                ? "Vise 16 Go en 2 barrettes plutôt qu'une seule (plus rapide) : c'est l'upgrade le moins cher pour le plus gros gain."
                                : "Aim for 16 GB across 2 sticks rather than one (faster): it's the cheapest upgrade for the biggest gain.";
                        }
                        else
                        {
                            // Reached when ramGb is 0 or negative, which is why the text covers
                            // both low and undetected memory.
                            why = fr
                                ? "La mémoire est faible ou n'a pas pu être détectée : sous 16 Go, les jeux récents gourmands risquent de saturer la mémoire et de saccader."
                                : "Memory is low or could not be detected: below 16 GB, demanding recent games may fill up memory and stutter.";
                            action = fr
                                ? "Pour jouer sereinement, vise 16 Go en 2 barrettes."
                                : "For comfortable gaming, aim for 16 GB across 2 sticks.";
                        }
                    }
                    else if (usage == "pro")
                    {
                        // The pro memory text does not depend on the detected size and does not
                        // use ramText.
                        why = fr
                            ? "Pour la création, la mémoire est limitée : les projets lourds (vidéo 4K, 3D, calques multiples) vont saturer la RAM."
                            : "For creative work, memory is limited: heavy projects (4K video, 3D, many layers) will saturate the RAM.";
                        action = fr
                            ? "Vise 16 Go minimum, 32 Go pour de la vidéo 4K ou de la 3D confortable."
                            : "Aim for 16 GB minimum, 32 GB for comfortable 4K video or 3D.";
                    }
                    else if (usage == "office")
                    {
                        why = fr
                            ? "Avec " + ramText + ", cumuler beaucoup d'onglets Chrome, Teams et d'autres applis en même temps peut faire ramer."
                            : "With " + ramText + ", stacking lots of Chrome tabs, Teams and other apps at once can cause lag.";
                        action = fr
                            ? "Passer à 16 Go rend le multitâche confortable : l'upgrade le plus rentable en bureautique."
                            : "Moving to 16 GB makes multitasking comfortable: the most worthwhile office upgrade.";
                    }
                    else
                    {
                        // Reached for media and for any unrecognized usage key, because office has
                        // its own branch above.
                        why = fr
                            ? "La mémoire est un peu juste : évite de laisser trop d'applications ouvertes pendant la lecture."
                            : "Memory is a bit tight: avoid leaving too many apps open during playback.";
                        action = fr
                            ? "16 Go suffit largement pour le multimédia."
                            : "16 GB is plenty for media use.";
                    }
                    return;

                case 3:
                    // A missing SSD is checked before the usage, so every usage gets the same HDD
                    // text and advice, and the function returns right away.
                    if (!hasSsd)
                    {
                        why = fr
                            ? "Le disque est un disque dur mécanique (HDD) : démarrage de Windows, ouverture d'applis et chargements sont nettement ralentis."
                            : "The drive is a mechanical hard disk (HDD): Windows startup, app launches and loading are noticeably slowed.";
                        action = fr
                            ? "Passer à un SSD est l'upgrade le plus rentable : effet immédiat sur la réactivité au quotidien."
                            : "Switching to an SSD is the most worthwhile upgrade: an immediate effect on day-to-day responsiveness.";
                        return;
                    }
                    if (usage == "gaming")
                    {
                        why = fr
                            ? "Le SSD fait le job, mais un SSD NVMe réduirait encore les temps de chargement des jeux."
                            : "The SSD does the job, but an NVMe SSD would cut game loading times even further.";
                        action = fr
                            ? "Suffisant pour jouer ; un NVMe réduit surtout les temps de chargement des gros jeux."
                            : "Fine for gaming; an NVMe mainly cuts loading times on big games.";
                    }
                    else
                    {
                        why = fr
                            ? "Le stockage est correct ; un SSD NVMe serait plus rapide sur les gros transferts et chargements."
                            : "Storage is fine; an NVMe SSD would be faster on large transfers and loads.";
                        // Outside gaming, only the action changes: pro gets the
                        // project-and-editing wording, and every other usage gets the generic one.
                        if (usage == "pro")
                        {
                            action = fr
                                ? "Suffisant ; un NVMe accélère l'ouverture des projets lourds et le montage vidéo."
                                : "Fine; an NVMe speeds up opening heavy projects and video editing.";
                        }
                        else
                        {
                            action = fr
                                ? "Suffisant pour cet usage ; un NVMe n'apporte un vrai gain que sur le jeu ou la création."
                                : "Fine for this use; NVMe only brings a real gain for gaming or creative work.";
                        }
                    }
                    return;

                // Indexes outside 0..3 leave both outputs empty.
                default:
                    return;
            }
        }

        // Item du bloc "Why" : nom du composant colore + explication, puis action en couleur d'accent.
        private Border BuildWhyItem(string compLabel, Color accent, string why, string action)
        {
            // The card uses low-alpha tints of the accent, 14 for the fill and 40 for the border,
            // so each card carries its component's score color faintly.
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(14, accent.R, accent.G, accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 8)
            };

            var stack = new StackPanel();

            var whyText = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 20
            };
            // The component name and the explanation are two Runs in one TextBlock, so they wrap
            // together as one paragraph. The two spaces separate the colored name from the text.
            whyText.Inlines.Add(new Run(compLabel + "  ")
            {
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(accent)
            });
            whyText.Inlines.Add(new Run(why)
            {
                Foreground = new SolidColorBrush(Color.FromArgb(222, 197, 242, 251))
            });
            stack.Children.Add(whyText);

            // An empty action leaves the card with only the explanation line.
            if (!string.IsNullOrEmpty(action))
            {
                // JargonAutoText builds the action line. Its foreground, line height and top
                // margin are then set here, so the arrow line uses the accent color and sits 5 px
                // below the explanation.
                var actionText = JargonAutoText(13, "→  " + action, null);
                actionText.Foreground = new SolidColorBrush(Color.FromArgb(235, accent.R, accent.G, accent.B));
                actionText.LineHeight = 19;
                actionText.Margin = new Thickness(0, 5, 0, 0);
                stack.Children.Add(actionText);
            }

            card.Child = stack;
            return card;
        }

        private static string GetUsageLabel(string key, bool fr)
        {
            // The four usage keys used by GetComponentWhyAction each have a fixed display label.
            switch (key)
            {
                case "office":
                    return fr ? "BUREAUTIQUE" : "OFFICE USE";
                case "media":
                    return fr ? "MULTIMEDIA" : "MEDIA & STREAMING";
                case "gaming":
                    return "GAMING";
                case "pro":
                    return fr ? "CREATION / PRO" : "CREATIVE / PRO";
                default:
                    // An unknown key is shown as the key itself in upper case.
                    return key.ToUpper();
            }
        }

        private static string GetUsageTierLabel(int score, bool fr)
        {
            // The same thresholds (96, 78, 62, 46, 30) are used by GetUsageGrade and
            // GetUsageGradeColor, so the tier label, the grade letter and the color stay in step.
            // For example, a score of 62 gives OPTIMAL, grade A and the third color.
            if (score >= 96)
                return "GOD MODE";
            if (score >= 78)
                return fr ? "SURPUISSANT" : "POWERHOUSE";
            if (score >= 62)
                return "OPTIMAL";
            if (score >= 46)
                return fr ? "SOLIDE" : "SOLID";
            if (score >= 30)
                return fr ? "LIMITÉ" : "LIMITED";
            return fr ? "INSUFFISANT" : "INSUFFICIENT";
        }

        private static string GetUsageGrade(int score)
        {
            // A score of 96 or more is S+. The boundaries are inclusive, so 95 is S and 29 is D.
            if (score >= 96)
                return "S+";
            if (score >= 78)
                return "S";
            if (score >= 62)
                return "A";
            if (score >= 46)
                return "B";
            if (score >= 30)
                return "C";
            return "D";
        }

        private static Color GetUsageGradeColor(int score)
        {
            // Each band returns a fixed RGB color. The top band uses the same purple as the
            // overkill accent in BuildComponentScoreRow.
            if (score >= 96)
                return Color.FromRgb(192, 86, 255);
            if (score >= 78)
                return Color.FromRgb(155, 48, 255);
            if (score >= 62)
                return Color.FromRgb(34, 211, 238);
            if (score >= 46)
                return Color.FromRgb(52, 211, 153);
            if (score >= 30)
                return Color.FromRgb(245, 158, 11);
            return Color.FromRgb(239, 68, 68);
        }
    }
}

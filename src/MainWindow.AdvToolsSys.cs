/*
 * Builds the disk-health and live-sensors tabs of the main window's advanced tools as WPF element
 * trees, plus the cards, tiles and text formatting they share. The disk tab reads SMART data
 * through SmartReader.ReadAll on the thread pool, then on the UI thread builds one card per drive.
 * Each card's layout depends on administrator rights and on which SMART values the drive returned,
 * and it ends with advice chosen from the drive's normalized overall health. The sensors tab
 * starts a two-second DispatcherTimer whose ticks read SensorsLive in the background, keep the
 * result in _sensorsLiveData and redraw tiles in place. Severity keys ("crit", "warn", "info",
 * "ok") pass through SeverityColor everywhere, and _currentAdvTab, _advToolsCts, _advToolsTimer
 * and _lastThrottleResult tie the tabs to the rest of the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Builds one drive's card. The header with the name and the overall badge always comes
        /// first. After it the card takes one of three layouts: for a non-admin user, the locked
        /// panel and nothing else; when every SMART field is null, an explanation plus advice;
        /// otherwise an indicator grid plus advice. fr picks the French strings and admin decides
        /// whether any SMART value is shown at all.
        /// </summary>
        private FrameworkElement BuildDiskHealthCard(SmartDrive d, bool fr, bool admin)
        {
            Border card = BuildAdvCard(20);
            StackPanel sp = new StackPanel();
            card.Child = sp;

            // The drive's free-text health becomes one of four keys, and that key alone sets the
            // dot, the badge and the advice. Indicator tiles are graded on their own values, so a
            // tile can be red while the badge reads healthy.
            string health = NormalizeHealth(d.OverallHealth);
            Color overallColor = SeverityColor(health);
            // NormalizeHealth only returns "crit", "warn", "info" or "ok". The final branch
            // therefore covers exactly "ok".
            string healthLabel = fr ?
                (health == "crit" ? "DÉFAILLANCE PROBABLE" :
                 health == "warn" ? "VIGILANCE" :
                 health == "info" ? "ÉTAT INCONNU" : "BON ÉTAT") :
                (health == "crit" ? "LIKELY FAILURE" :
                 health == "warn" ? "WATCH" :
                 health == "info" ? "UNKNOWN" : "HEALTHY");

            // ── Header drive name + overall badge ──
            Grid headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 14) };
            // The star column takes all remaining width for the name block. The Auto column sizes
            // to the badge, which pins the badge to the right edge.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            StackPanel namePanel = new StackPanel();
            StackPanel nameLine = new StackPanel { Orientation = Orientation.Horizontal };
            // Status dot in the health colour. A zero-depth drop shadow in the same colour gives
            // it a glow instead of an offset shadow.
            nameLine.Children.Add(new System.Windows.Shapes.Ellipse
            {
                Width = 9, Height = 9,
                Fill = new SolidColorBrush(overallColor),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = overallColor, BlurRadius = 10, ShadowDepth = 0, Opacity = 1 }
            });
            // When Model is null or empty, the title falls back to a label built from the drive
            // index.
            nameLine.Children.Add(new TextBlock
            {
                Text = string.IsNullOrEmpty(d.Model) ? ("Disque " + d.Index) : d.Model,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 16,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                VerticalAlignment = VerticalAlignment.Center
            });
            namePanel.Children.Add(nameLine);

            // The left margin of 19 equals the dot's width of 9 plus its right margin of 10. This
            // lines the subtitle up under the drive name rather than under the dot.
            TextBlock nameSub = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(180, 150, 200, 215)),
                Margin = new Thickness(19, 4, 0, 0)
            };
            // Interface type as clickable jargon (NVMe / SATA)
            string iface = d.IsNvme ? "NVMe" : "SATA";
            // Any drive not flagged IsNvme is shown as SATA. The jargon key is the lower-case form
            // of the displayed word.
            string ifaceKey = d.IsNvme ? "nvme" : "sata";
            nameSub.Inlines.Add(BuildJargonRun(iface, ifaceKey));
            // The size comes from FormatGb only when positive, otherwise a dash, and the serial
            // segment is left out when empty. For example, an NVMe drive of 500,107,862,016 bytes
            // with a serial reads "NVMe · 466 Go · S/N …".
            nameSub.Inlines.Add(new Run("   ·   " + (d.SizeBytes > 0 ? FormatGb(d.SizeBytes) : "—") +
                (string.IsNullOrEmpty(d.Serial) ? "" : "   ·   S/N " + d.Serial)));
            namePanel.Children.Add(nameSub);

            Grid.SetColumn(namePanel, 0);
            headerGrid.Children.Add(namePanel);

            // The badge fill is the health colour at alpha 50, under a border and text at full
            // opacity, so the colour reads as a tint.
            Border healthBadge = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(50, overallColor.R, overallColor.G, overallColor.B)),
                BorderBrush = new SolidColorBrush(overallColor),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(10, 5, 10, 5),
                VerticalAlignment = VerticalAlignment.Top
            };
            healthBadge.Child = new TextBlock
            {
                Text = healthLabel,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(overallColor)
            };
            Grid.SetColumn(healthBadge, 1);
            headerGrid.Children.Add(healthBadge);
            // The header is added before any branch, so all three layouts below share it.
            sp.Children.Add(headerGrid);

            // ── SMART locked panel (when not admin) : replaces the indicator row
            if (!admin)
            {
                // For a non-admin user the card stops here: no indicators and no advice are shown,
                // whatever SMART values the drive object holds.
                sp.Children.Add(BuildLockedSmartPanel(fr));
                return card;
            }

            // ── FALLBACK detection : SMART data missing on this drive ──
            // If none of the granular SMART indicators are present, show a
            // humble explanation card instead of an empty grid. This covers
            // legacy SATA controllers, USB enclosures, virtualised drives.
            bool noSmartData = d.TemperatureC == null &&
                               d.PowerOnHours == null &&
                               d.PowerCycleCount == null &&
                               d.ReallocatedSectors == null &&
                               d.PendingSectors == null &&
                               d.UncorrectableSectors == null &&
                               d.PercentUsed == null &&
                               d.DataReadGB == null &&
                               d.DataWrittenGB == null;

            // The test needs all nine nullable fields to be null. A single present value, even 0,
            // sends the drive to the indicator grid instead.
            if (noSmartData)
            {
                // This explanation box takes the place of the whole indicator grid, not just the
                // empty tiles.
                Border unknownCard = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(20, 150, 200, 215)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(96, 150, 200, 215)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(14, 12, 14, 12),
                    Margin = new Thickness(0, 0, 0, 14)
                };
                StackPanel uc = new StackPanel();
                uc.Children.Add(new TextBlock
                {
                    Text = fr ? "DONNÉES SMART NON DISPONIBLES" : "SMART DATA UNAVAILABLE",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(220, 150, 200, 215)),
                    Margin = new Thickness(0, 0, 0, 6)
                });
                uc.Children.Add(new TextBlock
                {
                    Text = fr ?
                        "Ce disque est détecté mais ne renvoie pas de données SMART détaillées (température, heures, secteurs). " +
                        "C'est fréquent sur les contrôleurs SATA anciens, les disques externes USB ou virtualisés. " +
                        "Le statut global reste fiable, les détails ne sont juste pas exposés par le firmware." :
                        "This drive is detected but doesn't return detailed SMART data (temperature, hours, sectors). " +
                        "This is common on older SATA controllers, USB drives, or virtualized setups. " +
                        "The overall health remains reliable, the firmware just doesn't expose the details.",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 12,
                    LineHeight = 18,
                    Foreground = new SolidColorBrush(Color.FromArgb(200, 197, 242, 251)),
                    TextWrapping = TextWrapping.Wrap
                });
                unknownCard.Child = uc;
                sp.Children.Add(unknownCard);
                // Still add the advice (with the backup reminder)
                sp.Children.Add(BuildDiskHealthAdvice(d, health, fr));
                // Returning here keeps the indicator grid below from being built for a drive with
                // no values.
                return card;
            }

            // ── Indicators grid ──
            WrapPanel ind = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };

            // Temperature
            AddIndicator(ind,
                fr ? "Température" : "Temperature",
                d.TemperatureC != null ? d.TemperatureC + " °C" : "—",
                d.TemperatureC != null ? (d.TemperatureC > 70 ? "crit" : d.TemperatureC > 60 ? "warn" : "ok") : "ok",
                fr ? "Élevée si >55 °C en idle. Critique au-dessus de 70 °C." : "High above 55 °C idle. Critical above 70 °C.");

            // Power on hours
            AddIndicator(ind,
                fr ? "Heures alimenté" : "Power-on hours",
                d.PowerOnHours != null ? FormatHours(d.PowerOnHours.Value, fr) : "—",
                "ok",
                fr ? "Total heures sous tension. >40 000 h = âge avancé." : "Total powered hours. >40 000 h = advanced age.");

            // Power cycles
            AddIndicator(ind,
                fr ? "Cycles allumage" : "Power cycles",
                d.PowerCycleCount != null ? d.PowerCycleCount.ToString() : "—",
                "ok",
                fr ? "Nombre d'allumages depuis fabrication." : "Number of power-ons since manufacture.");

            // Reallocated sectors
            if (d.ReallocatedSectors != null)
            {
                // Temperature, hours and cycles always get a tile, with a dash when missing.
                // Temperature is graded 71 °C and up as crit and 61–70 as warn, so 60 stays ok.
                // Reallocated sectors get a tile whenever the value is known, including 0 (ok),
                // and any count above 0 turns it warn.
                AddIndicator(ind,
                    fr ? "Secteurs réalloués" : "Reallocated sectors",
                    d.ReallocatedSectors.ToString(),
                    d.ReallocatedSectors.Value > 0 ? "warn" : "ok",
                    fr ? "Secteurs défectueux remplacés. Tout >0 = signal d'alerte." : "Defective sectors replaced. Any >0 = warning signal.");
            }
            // Pending sectors only get a tile when the count is above 0, so a healthy drive shows
            // no tile rather than a zero. The severity is fixed at warn.
            if (d.PendingSectors != null && d.PendingSectors.Value > 0)
            {
                AddIndicator(ind,
                    fr ? "Secteurs en attente" : "Pending sectors",
                    d.PendingSectors.ToString(), "warn",
                    fr ? "Secteurs instables non encore réalloués. Début de défaillance." : "Unstable sectors not yet reallocated. Beginning failure.");
            }
            // Same rule as pending sectors, but any nonzero count is fixed at crit.
            if (d.UncorrectableSectors != null && d.UncorrectableSectors.Value > 0)
            {
                AddIndicator(ind,
                    fr ? "Secteurs incorrigibles" : "Uncorrectable",
                    d.UncorrectableSectors.ToString(), "crit",
                    fr ? "Données définitivement perdues. Sauvegarde immédiate." : "Data definitively lost. Immediate backup.");
            }
            // The wear tile appears only when the drive reports PercentUsed, which the tile labels
            // as SSD wear.
            if (d.PercentUsed != null)
            {
                // Bands are strict: 80 stays ok, 81 becomes warn, 95 is still warn and 96 becomes
                // crit.
                AddIndicator(ind,
                    fr ? "Usure (SSD)" : "Wear (SSD)",
                    d.PercentUsed + " %",
                    d.PercentUsed.Value > 95 ? "crit" : d.PercentUsed.Value > 80 ? "warn" : "ok",
                    fr ? "Pourcentage de la durée de vie consommée. 100 % = fin de garantie endurance." : "% of write-endurance consumed. 100% = end of endurance warranty.");
            }
            // Read and written totals are shown as reported with a fixed unit suffix and are
            // always graded ok. They are informational only.
            if (d.DataReadGB != null)
            {
                AddIndicator(ind,
                    fr ? "Données lues" : "Data read",
                    d.DataReadGB + " Go", "ok",
                    fr ? "Volume cumulé lu depuis fabrication." : "Cumulative read since manufacture.");
            }
            if (d.DataWrittenGB != null)
            {
                AddIndicator(ind,
                    fr ? "Données écrites" : "Data written",
                    d.DataWrittenGB + " Go", "ok",
                    fr ? "Volume cumulé écrit depuis fabrication." : "Cumulative writes since manufacture.");
            }

            // The WrapPanel moves tiles to a new row as the card narrows. The advice block always
            // follows the grid.
            sp.Children.Add(ind);
            sp.Children.Add(BuildDiskHealthAdvice(d, health, fr));
            return card;
        }

        /// <summary>
        /// Used in two places: inside a drive card when the user is not admin, and under the
        /// empty-list note of the disk tab. The button offers an elevated restart of the
        /// application.
        /// </summary>
        private FrameworkElement BuildLockedSmartPanel(bool fr)
        {
            Border b = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 12, 22, 32)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 245, 158, 11)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, 10)
            };
            StackPanel sp = new StackPanel();
            b.Child = sp;
            sp.Children.Add(new TextBlock
            {
                Text = fr ? "🔒 SMART détaillé verrouillé" : "🔒 Detailed SMART locked",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromArgb(220, 245, 200, 130)),
                Margin = new Thickness(0, 0, 0, 8)
            });
            sp.Children.Add(new TextBlock
            {
                Text = fr ?
                    "Pour voir la température, les heures alimenté, les cycles d'allumage et les secteurs réalloués, DiagHub a besoin des droits administrateur Windows." :
                    "To see temperature, power-on hours, power cycles and reallocated sectors, DiagHub needs Windows administrator rights.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 198, 230, 240)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 12)
            });
            Border btn = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(50, 34, 211, 238)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(16, 9, 16, 9),
                HorizontalAlignment = HorizontalAlignment.Left,
                Cursor = Cursors.Hand
            };
            btn.Child = new TextBlock
            {
                Text = fr ? "Activer le SMART détaillé" : "Enable detailed SMART",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238))
            };
            // Hover only raises the button fill from alpha 50 to 80. The leave handler restores
            // the original brush.
            btn.MouseEnter += (s, e) => btn.Background = new SolidColorBrush(Color.FromArgb(80, 34, 211, 238));
            btn.MouseLeave += (s, e) => btn.Background = new SolidColorBrush(Color.FromArgb(50, 34, 211, 238));
            btn.MouseLeftButtonUp += (s, e) =>
            {
                // The window placement is saved before the relaunch attempt, because a successful
                // relaunch is followed at once by shutting this instance down.
                SaveWindowPlacement();
                // This instance shuts down only when TryRelaunchAsAdmin returns true; on false it
                // stays open as it was. The "--open=advtools-disk" argument is handed to the
                // relaunched process.
                if (TryRelaunchAsAdmin("--open=advtools-disk"))
                    Application.Current.Shutdown();
            };
            sp.Children.Add(btn);
            sp.Children.Add(new TextBlock
            {
                Text = fr ? "DiagHub va se relancer · Windows te demandera ton accord." : "DiagHub will restart · Windows will ask for your consent.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(140, 198, 230, 240)),
                Margin = new Thickness(0, 8, 0, 0),
                FontStyle = FontStyles.Italic
            });
            return b;
        }

        /// <summary>
        /// A tile is a Border holding a StackPanel whose children are [label, value] in that order.
        /// RenderSensorTiles casts into exactly this shape and reads Children[1] to update values
        /// in place, so changing the structure or order breaks that update. The tooltip is a plain
        /// string.
        /// </summary>
        private void AddIndicator(WrapPanel parent, string label, string value, string severity, string tooltip)
        {
            Color c = SeverityColor(severity);
            // MinWidth 130 keeps short values like "—" from producing narrow tiles. The right and
            // bottom margins of 8 space tiles in the WrapPanel.
            Border card = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 12, 22, 32)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(40, c.R, c.G, c.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 0, 8, 8),
                MinWidth = 130,
                ToolTip = tooltip
            };
            StackPanel sp = new StackPanel();
            card.Child = sp;
            sp.Children.Add(new TextBlock
            {
                Text = label.ToUpperInvariant(),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 9,
                Foreground = new SolidColorBrush(Color.FromArgb(160, 150, 200, 215))
            });
            sp.Children.Add(new TextBlock
            {
                Text = value,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(c),
                Margin = new Thickness(0, 4, 0, 0)
            });
            parent.Children.Add(card);
        }

        /// <summary>
        /// Draws a thin separator, then tips chosen by severity, each as a chevron plus wrapped
        /// text, then a backup shortcut for crit and warn only. "info" and "ok" both fall into the
        /// final else branch and get the same reassurance tip.
        /// </summary>
        private FrameworkElement BuildDiskHealthAdvice(SmartDrive d, string severity, bool fr)
        {
            StackPanel sp = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            // A 1-pixel-high border serves as a horizontal rule above the tips.
            sp.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromArgb(30, 34, 211, 238)), Margin = new Thickness(0, 0, 0, 12) });

            List<string> tips = new List<string>();
            // "crit" gets three tips: back up now, avoid heavy writes and replace the drive.
            // "warn" gets two, and every other key gets one.
            if (severity == "crit")
            {
                tips.Add(fr ? "🔴 SAUVEGARDE TES DONNÉES IMMÉDIATEMENT sur disque externe ou cloud : la défaillance peut survenir à tout moment."
                            : "🔴 BACK UP YOUR DATA IMMEDIATELY to external drive or cloud : failure can occur at any moment.");
                tips.Add(fr ? "Évite toute écriture lourde (montage vidéo, gros transferts) en attendant le remplacement."
                            : "Avoid heavy writes (video editing, large transfers) until replacement.");
                tips.Add(fr ? "Remplacer le disque : SSD NVMe 1 To autour de 60-80 €. Compatible avec la plupart des PC < 8 ans."
                            : "Replace the drive: 1 TB NVMe SSD ~$60-80. Compatible with most PCs <8 years old.");
            }
            else if (severity == "warn")
            {
                tips.Add(fr ? "Mets en place une sauvegarde régulière (Sauvegarde Windows ou cloud OneDrive/Google Drive)."
                            : "Set up regular backups (Windows Backup or OneDrive/Google Drive cloud).");
                tips.Add(fr ? "Surveille l'évolution : si les indicateurs s'aggravent, planifie un remplacement."
                            : "Monitor evolution: if indicators worsen, plan a replacement.");
            }
            else
            {
                tips.Add(fr ? "Aucune action urgente. Continue à faire des sauvegardes périodiques (la panne disque arrive sans signe sur 30 % des cas)."
                            : "No urgent action. Keep doing periodic backups (disk failure happens without warning in 30% of cases).");
            }

            // Each tip is a horizontal row. A horizontal StackPanel measures children with
            // unlimited width, so the MaxWidth of 700 on the text is what makes it wrap.
            foreach (string tip in tips)
            {
                StackPanel lp = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
                // The chevron takes the severity colour, so the bullets match the badge of the
                // card above.
                lp.Children.Add(new TextBlock
                {
                    Text = "›",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 13,
                    Foreground = new SolidColorBrush(SeverityColor(severity)),
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 1, 10, 0)
                });
                TextBlock tipText = new TextBlock
                {
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 13,
                    Foreground = new SolidColorBrush(Color.FromRgb(230, 246, 251)),
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 700
                };
                // The tip string goes through SetJargonInlines, which fills the block's inlines
                // instead of a plain Text assignment.
                SetJargonInlines(tipText, tip);
                lp.Children.Add(tipText);
                sp.Children.Add(lp);
            }

            // Action button — backup shortcut
            if (severity == "crit" || severity == "warn")
            {
                // Shown only for crit and warn. The other keys get no action button.
                Border backupBtn = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(50, 34, 211, 238)),
                    BorderBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(16, 9, 16, 9),
                    Margin = new Thickness(0, 10, 0, 0),
                    Cursor = Cursors.Hand,
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                backupBtn.Child = new TextBlock
                {
                    Text = fr ? "OUVRIR SAUVEGARDE WINDOWS  →" : "OPEN WINDOWS BACKUP  →",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 11,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238))
                };
                backupBtn.MouseLeftButtonUp += (s, e) =>
                {
                    // An ms-settings URI is not an executable, so UseShellExecute must be true for
                    // the shell to resolve it. Any exception is swallowed, and the click then does
                    // nothing.
                    try { Process.Start(new ProcessStartInfo("ms-settings:backup") { UseShellExecute = true }); } catch { }
                };
                sp.Children.Add(backupBtn);
            }
            return sp;
        }

        /// <summary>
        /// Matching is case-insensitive by substring, and the failure words are tested first, then
        /// caution words, then healthy words, so the first group that matches wins. Examples: "Pred
        /// Fail" gives crit, "Caution" gives warn, "OK" gives ok, "Unknown" gives info. Null or
        /// empty also gives info.
        /// </summary>
        private static string NormalizeHealth(string h)
        {
            if (string.IsNullOrEmpty(h)) return "info";
            string x = h.ToLowerInvariant();
            if (x.Contains("bad") || x.Contains("critical") || x.Contains("fail")) return "crit";
            if (x.Contains("caution") || x.Contains("warn") || x.Contains("attention")) return "warn";
            if (x.Contains("ok") || x.Contains("good") || x.Contains("healthy")) return "ok";
            return "info";
        }

        /// <summary>
        /// Uses binary units (1024³ bytes per Go). 500,107,862,016 bytes is 465.8, rounded to "466
        /// Go". 2,000,398,934,016 bytes is 1863.0 Go, which is 1024 or more, so it is divided again
        /// to 1.82 and formatted with one decimal as "1.8 To".
        /// </summary>
        private static string FormatGb(long bytes)
        {
            if (bytes <= 0) return "—";
            double gb = bytes / 1024.0 / 1024.0 / 1024.0;
            // ToString("0.0") uses the current culture, so the decimal separator follows the
            // user's locale.
            if (gb >= 1024) return (gb / 1024.0).ToString("0.0") + " To";
            return ((int)Math.Round(gb)) + " Go";
        }

        private static string FormatHours(int hours, bool fr)
        {
            // Below 24 h the raw hours are shown alone. For example, 20 gives "20 h" and 30 gives
            // "1 d  (30 h)".
            if (hours < 24) return hours + (fr ? " h" : " h");
            int days = hours / 24;
            // Integer division drops partial days, so 47 h still shows 1 day. The raw hour count
            // is kept in brackets for precision.
            if (days < 365) return days + (fr ? " j" : " d") + "  (" + hours + " h)";
            // Years are days divided by 365, ignoring leap days: 43,800 h is 1825 days, giving
            // "5.0 yr  (43800 h)".
            double years = days / 365.0;
            return years.ToString("0.0") + (fr ? " ans" : " yr") + "  (" + hours + " h)";
        }

        // =================================================================
        //  DISK HEALTH TAB
        // =================================================================

        /// <summary>
        /// One BuildDiskHealthCard per physical drive. SmartReader runs off the UI thread; its
        /// result is dropped when the user has left the tab in the meantime.
        /// </summary>
        private FrameworkElement BuildDiskHealthTab()
        {
            // Language and admin rights are read once. The whole tab, including cards built later
            // in the continuation, uses these captured values.
            bool fr = _lang == "fr";
            bool admin = IsAdmin();
            StackPanel panel = new StackPanel();
            panel.Children.Add(BuildAdvSectionHeader(fr ? "SANTÉ DES DISQUES" : "DISK HEALTH",
                fr ? JargonRichLine(12, "État ", ("SMART", "smart"), " de chaque disque physique : température, heures d'utilisation, secteurs défectueux, usure.")
                   : JargonRichLine(12, ("SMART", "smart"), " status of each physical drive: temperature, power-on hours, bad sectors, wear.")));

            StackPanel drivesPanel = new StackPanel();
            // This placeholder stays until the continuation clears the panel, whatever the
            // outcome.
            drivesPanel.Children.Add(BuildAdvNoteCard(fr ? "Lecture des disques en cours…" : "Reading drives…"));
            panel.Children.Add(drivesPanel);

            // ReadAll runs on the thread pool. The continuation is scheduled on the
            // synchronization context captured here, so this method must be called on the UI
            // thread. The continuation runs whether the read succeeded or faulted.
            Task.Run(() => SmartReader.ReadAll()).ContinueWith(t =>
            {
                // The check runs before anything is touched, so a result arriving after the user
                // left the tab is discarded without editing the detached panel.
                if (_currentAdvTab != "disk") return;
                drivesPanel.Children.Clear();
                if (t.IsFaulted)
                {
                    // GetBaseException unwraps the AggregateException from the task to the
                    // innermost error, so the panel shows the real message.
                    drivesPanel.Children.Add(BuildErrorPanel(t.Exception.GetBaseException().Message));
                    return;
                }
                List<SmartDrive> drives = t.Result;
                // A null result and an empty list are handled the same way.
                if (drives == null || drives.Count == 0)
                {
                    drivesPanel.Children.Add(BuildAdvNoteCard(fr ?
                        "Aucun disque n'a répondu à la lecture SMART. Les disques virtuels, certains contrôleurs RAID et les boîtiers USB ne transmettent pas ces données à Windows." :
                        "No drive answered the SMART read. Virtual disks, some RAID controllers and USB enclosures don't pass this data on to Windows."));
                    // Without administrator rights Windows withholds SMART, which alone can leave
                    // the list empty.
                    if (!admin) drivesPanel.Children.Add(BuildLockedSmartPanel(fr));
                    return;
                }
                // Cards are added in the order ReadAll returned the drives.
                foreach (SmartDrive d in drives) drivesPanel.Children.Add(BuildDiskHealthCard(d, fr, admin));
            }, TaskScheduler.FromCurrentSynchronizationContext());

            // The panel is returned at once with only the placeholder; the drive cards arrive
            // later through the continuation.
            return panel;
        }

        /// <summary>A plain line of text in an advanced-tools card: loading and empty states.</summary>
        private Border BuildAdvNoteCard(string text)
        {
            // Loading and empty-state notes share the same card chrome and dimmed wrapping text.
            Border card = BuildAdvCard(16);
            card.Child = new TextBlock
            {
                Text = text,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(150, 198, 230, 240)),
                TextWrapping = TextWrapping.Wrap
            };
            return card;
        }

        // =================================================================
        //  SENSORS TAB
        // =================================================================

        /// <summary>
        /// Temperatures and system load, read by SensorsLive every two seconds off the UI thread
        /// (the last reading is kept in _sensorsLiveData), then the CPU throttling measured during
        /// the last analysis. StopAdvToolsTimers stops the timer and cancels a read in flight.
        /// </summary>
        private FrameworkElement BuildSensorsTab()
        {
            bool fr = _lang == "fr";
            StackPanel panel = new StackPanel();
            panel.Children.Add(BuildAdvSectionHeader(fr ? "CAPTEURS EN DIRECT" : "LIVE SENSORS",
                fr ? JargonRichLine(12, "Températures et charge de ton PC, relevées toutes les 2 secondes. Au-delà de 85 °C, le processeur se ", ("bride", "throttle"), " pour se protéger.")
                   : JargonRichLine(12, "Your PC's temperatures and load, read every 2 seconds. Above 85 °C the processor ", ("throttles", "throttle"), " to protect itself.")));

            // Each WrapPanel and note TextBlock is created here and kept in locals, so Refresh can
            // redraw into them after the cards are built.
            WrapPanel temps = new WrapPanel();
            TextBlock tempsNote = new TextBlock();
            panel.Children.Add(BuildSensorsCard(fr ? "TEMPÉRATURES" : "TEMPERATURES", temps, tempsNote));
            WrapPanel metrics = new WrapPanel();
            TextBlock metricsNote = new TextBlock();
            panel.Children.Add(BuildSensorsCard(fr ? "CHARGE SYSTÈME" : "SYSTEM LOAD", metrics, metricsNote));
            // Both notes start with the loading text. RenderSensors overwrites them on the first
            // render and hides each note whose list has readings.
            tempsNote.Text = metricsNote.Text = fr ? "Lecture des capteurs…" : "Reading sensors…";
            // The throttle card is built once from the last analysis. The two-second timer never
            // rebuilds it.
            panel.Children.Add(BuildThrottleCard(fr));

            // The source is stored in the field so stopping can cancel it. The local copy is what
            // this tab's continuations test, so they keep checking their own source even after the
            // field is replaced by a newer tab.
            var cts = new System.Threading.CancellationTokenSource();
            _advToolsCts = cts;
            // Captured here because the continuation writes WPF elements and must run back on the
            // UI thread.
            TaskScheduler ui = TaskScheduler.FromCurrentSynchronizationContext();
            // Refresh runs from this method and from DispatcherTimer ticks, and the continuation
            // runs on the UI scheduler. The flag is therefore only touched on the UI thread and
            // needs no lock.
            bool reading = false;
            void Refresh()
            {
                // A slow read is not stacked with the next tick's.
                if (reading) return;
                reading = true;
                // The token stops only a task that has not started yet. A read already running
                // finishes, and its result is dropped by the check below. The continuation runs
                // for completed, faulted and canceled tasks alike.
                Task.Run(() => SensorsLive.GetSensorsData(), cts.Token).ContinueWith(t =>
                {
                    // The flag is reset before the cancellation check, so it is cleared on every
                    // path.
                    reading = false;
                    if (cts.IsCancellationRequested) return;
                    // A failed read keeps the previous values on screen.
                    if (t.Status == TaskStatus.RanToCompletion && t.Result != null) _sensorsLiveData = t.Result;
                    // Rendering happens even after a failed read, which redraws from the last good
                    // data.
                    RenderSensors(temps, tempsNote, metrics, metricsNote, fr);
                }, ui);
            }

            // The first read is started immediately, so the tiles don't wait two seconds for the
            // first tick.
            Refresh();
            // The timer is kept in the field so it can be stopped when the tab closes.
            // DispatcherTimer ticks run on the UI thread.
            _advToolsTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            _advToolsTimer.Tick += (s, e) => Refresh();
            _advToolsTimer.Start();
            return panel;
        }

        /// <summary>
        /// Wraps a title, the tile panel and the note in a card. Only the note's styling is set
        /// here; its text comes from the caller and RenderSensors.
        /// </summary>
        private Border BuildSensorsCard(string title, WrapPanel tiles, TextBlock note)
        {
            Border card = BuildAdvCard(16);
            StackPanel sp = new StackPanel();
            sp.Children.Add(BuildAdvSectionHeader(title));
            sp.Children.Add(tiles);
            note.FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight");
            note.FontSize = 12;
            note.Foreground = new SolidColorBrush(Color.FromArgb(200, 197, 242, 251));
            note.TextWrapping = TextWrapping.Wrap;
            sp.Children.Add(note);
            card.Child = sp;
            return card;
        }

        private void RenderSensors(WrapPanel temps, TextBlock tempsNote, WrapPanel metrics, TextBlock metricsNote, bool fr)
        {
            // Reads the shared snapshot once per render. Null lists count as empty, so the notes
            // appear and the tile panels end up with no tiles.
            SensorsLiveData data = _sensorsLiveData;
            List<SensorReading> t = data.Temperatures ?? new List<SensorReading>();
            List<SensorReading> m = data.SystemMetrics ?? new List<SensorReading>();
            tempsNote.Text = fr ?
                "Aucune sonde de température lisible : ce PC n'expose pas ses capteurs à Windows (fréquent sur les PC de bureau et certaines cartes mères)." :
                "No readable temperature probe: this PC doesn't expose its sensors to Windows (common on desktops and some motherboards).";
            // The note text is reassigned on every render, replacing the loading text. It stays
            // visible only while its list is empty.
            tempsNote.Visibility = t.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            metricsNote.Text = fr ? "Mesures système indisponibles." : "System metrics unavailable.";
            metricsNote.Visibility = m.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            RenderSensorTiles(temps, t, true, fr);
            RenderSensorTiles(metrics, m, false, fr);
        }

        /// <summary>
        /// The tiles are rebuilt only when the list of sensors changes. Otherwise only each value
        /// and its colour change, so a tooltip the user is reading stays open.
        /// </summary>
        private void RenderSensorTiles(WrapPanel tiles, List<SensorReading> readings, bool isTemperature, bool fr)
        {
            // The sensor names in order form a key: readings named CPU and GPU give "CPU|GPU". Any
            // sensor appearing, disappearing or changing place changes the key.
            string names = string.Join("|", readings.Select(r => r.Name));
            // The panel's Tag holds the key of the tiles on screen. It is null on the first call,
            // which forces a rebuild.
            bool rebuild = !(tiles.Tag is string shown && shown == names);
            if (rebuild)
            {
                // Tiles are cleared only on a rebuild; otherwise the existing tiles are reused one
                // for one.
                tiles.Children.Clear();
                tiles.Tag = names;
            }
            for (int i = 0; i < readings.Count; i++)
            {
                SensorReading r = readings[i];
                string value, severity;
                if (isTemperature)
                {
                    // Same bands as the temperature symptom: above 85 °C critical, from 70 °C high.
                    value = r.Value.ToString("0") + " °C";
                    // 70 and 85 are both warn and only values above 85 become crit; 69 stays ok.
                    severity = r.Value > 85 ? "crit" : r.Value >= 70 ? "warn" : "ok";
                }
                else
                {
                    // The system metrics are loads in %.
                    value = r.Value.ToString("0") + " %";
                    // Loads use strict bands: 75 stays ok, 76 is warn, 90 is still warn and 91 is
                    // crit.
                    severity = r.Value > 90 ? "crit" : r.Value > 75 ? "warn" : "ok";
                }

                if (rebuild)
                {
                    // The source prefix is added only when the reading names one.
                    string source = string.IsNullOrEmpty(r.Source) ? "" : (fr ? "Source : " : "Source: ") + r.Source + ". ";
                    // Tooltips are set only when tiles are built. In-place updates never touch
                    // them, so a tooltip keeps its text until the sensor list changes.
                    AddIndicator(tiles, SensorLabel(r.Name, fr), value, severity, source + (isTemperature
                        ? (fr ? "Normal sous 70 °C, élevé de 70 à 85 °C, critique au-delà." : "Normal below 70 °C, high from 70 to 85 °C, critical above.")
                        : (fr ? "Mesure en direct." : "Live reading.")));
                    // A new tile already holds the current value and colour, so the in-place
                    // update below is skipped.
                    continue;
                }
                // AddIndicator's tile: a border around the label and the value.
                Border tile = (Border)tiles.Children[i];
                TextBlock valueText = (TextBlock)((StackPanel)tile.Child).Children[1];
                Color c = SeverityColor(severity);
                valueText.Text = value;
                // Fresh brushes are assigned on each tick for the value text and for the alpha-40
                // border, as AddIndicator builds them.
                valueText.Foreground = new SolidColorBrush(c);
                tile.BorderBrush = new SolidColorBrush(Color.FromArgb(40, c.R, c.G, c.B));
            }
        }

        /// <summary>SensorsLive names the two loads in English ("CPU usage", "RAM usage").</summary>
        private static string SensorLabel(string name, bool fr)
        {
            // Only these two English names are translated. Any other name is shown as SensorsLive
            // gave it.
            if (name == "CPU usage") return fr ? "Charge CPU" : "CPU load";
            if (name == "RAM usage") return fr ? "Mémoire utilisée" : "Memory used";
            return name;
        }

        /// <summary>
        /// The throttling test runs during the analysis (ThrottleDetectionService); before any
        /// analysis the card says so instead of showing figures.
        /// </summary>
        private FrameworkElement BuildThrottleCard(bool fr)
        {
            // The result is read once, so the card shows whatever throttle result existed when the
            // tab was built.
            ThrottleResult thr = _lastThrottleResult;
            Border card = BuildAdvCard(16);
            StackPanel sp = new StackPanel();
            card.Child = sp;
            sp.Children.Add(BuildAdvSectionHeader(fr ? "BRIDAGE DU PROCESSEUR · DERNIÈRE ANALYSE" : "CPU THROTTLING · LAST ANALYSIS"));

            string severity, text;
            // Before any analysis the card shows only this info verdict, with no indicator tiles.
            if (thr == null)
            {
                severity = "info";
                text = fr ? "Pas encore mesuré : le test de bridage (throttle) se fait pendant l'analyse du PC. Lance une analyse pour le voir ici."
                          : "Not measured yet: the throttle test runs during the PC analysis. Run an analysis to see it here.";
            }
            else if (thr.Detected && thr.Reason == ThrottleReason.Thermal)
            {
                // Only throttling flagged with the Thermal reason is graded crit.
                severity = "crit";
                text = fr ? $"Bridage thermique : sous charge, le processeur ne tournait qu'à {thr.AvgMaxFreqPercent} % de sa fréquence maximale, à {thr.MaxTempCelsius:F0} °C. Dépoussière les ventilateurs ; si ça persiste, la pâte thermique est à refaire."
                          : $"Thermal throttling: under load the processor ran at only {thr.AvgMaxFreqPercent}% of its maximum frequency, at {thr.MaxTempCelsius:F0} °C. Dust the fans; if it persists, the thermal paste needs replacing.";
            }
            else if (thr.Detected)
            {
                // Power-limit throttling (eco mode, battery) says nothing about heat.
                severity = "info";
                // Detected throttling for any reason other than Thermal is graded info.
                text = fr ? $"Le processeur se bride un peu (mode éco ou batterie), sans rapport avec la chaleur : {thr.AvgMaxFreqPercent} % de sa fréquence maximale sous charge."
                          : $"The processor throttles a bit (eco mode or battery), unrelated to heat: {thr.AvgMaxFreqPercent}% of its maximum frequency under load.";
            }
            else if (thr.Reason == ThrottleReason.Unknown)
            {
                // This branch is reached only when nothing was detected. An Unknown reason then
                // means the measurement was inconclusive.
                severity = "info";
                text = fr ? $"Processeur au repos pendant la mesure ({thr.AvgCpuLoadPercent} % de charge) : impossible de conclure."
                          : $"Processor idle during the measurement ({thr.AvgCpuLoadPercent}% load): no conclusion possible.";
            }
            else
            {
                // Not detected with a known reason is the only ok verdict.
                severity = "ok";
                text = fr ? $"Aucun bridage : fréquence stable à {thr.AvgMaxFreqPercent} % du maximum sous {thr.AvgCpuLoadPercent} % de charge."
                          : $"No throttling: frequency steady at {thr.AvgMaxFreqPercent}% of maximum under {thr.AvgCpuLoadPercent}% load.";
            }

            TextBlock verdict = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(SeverityColor(severity)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 10)
            };
            // The verdict goes through SetJargonInlines, like the advice tips, and takes the
            // verdict's severity colour.
            SetJargonInlines(verdict, text);
            sp.Children.Add(verdict);
            // Without a result there are no figures to show, so the card ends after the verdict.
            if (thr == null) return card;

            WrapPanel ind = new WrapPanel();
            // The frequency tile is warn whenever throttling was detected, whatever the reason. A
            // power-limit case therefore shows an info verdict above a warn tile.
            AddIndicator(ind, fr ? "Fréquence" : "Frequency", thr.AvgMaxFreqPercent + " %", thr.Detected ? "warn" : "ok",
                fr ? "Moyenne de la fréquence en % du maximum. Sous 80 % en charge = bridage." : "Average frequency as % of maximum. Below 80% under load = throttling.");
            AddIndicator(ind, fr ? "Charge CPU" : "CPU load", thr.AvgCpuLoadPercent + " %", "ok",
                fr ? "Charge moyenne pendant la mesure. Sous 15 %, pas de conclusion possible." : "Average load during the measurement. Below 15%, no conclusion is possible.");
            // A maximum temperature of 0 or below shows a dash and stays ok because it is under
            // 80. 79 is ok and 80 and above is crit.
            AddIndicator(ind, fr ? "Temp. max" : "Max temp", thr.MaxTempCelsius > 0 ? thr.MaxTempCelsius.ToString("0") + " °C" : "—",
                thr.MaxTempCelsius >= 80 ? "crit" : "ok",
                fr ? "Zone la plus chaude pendant la mesure. À 80 °C et plus, le bridage est thermique." : "Hottest zone during the measurement. At 80 °C and above, throttling is thermal.");
            sp.Children.Add(ind);
            return card;
        }
    }
}

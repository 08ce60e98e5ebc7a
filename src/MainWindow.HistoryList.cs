/*
 * Builds the "evaluated PCs" history panel inside PcHistoryContent entirely in code, as a header
 * plus a scrollable accordion with one item per PC group returned by PcHistoryService.
 * ReloadHistory queries the service, optionally reorders by score and caches the result in
 * _historyGroups. BuildHistoryList then tears down and regenerates the whole visual tree from that
 * cache. Three fields drive every rebuild: _historySortKey picks the order, _historyExpanded holds
 * the machine name of the single open item, and _historyRenaming holds the machine name whose
 * label is being edited. Click handlers change those fields and call BuildHistoryList again (or
 * ReloadHistory when the data or order must change), rather than editing existing elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window, IComponentConnector
    {
        // Compteur PC évalués (nombre de PC distincts en DB)
        internal int GetPcHistoryCount()
        {
            // Any exception from the service is swallowed and reported as zero, so callers get a
            // count even when the database cannot be read.
            try { return PcHistoryService.GetPcGroups().Count; }
            catch { return 0; }
        }

        // Re-charge les groupes PC depuis la DB et reconstruit la liste
        private void ReloadHistory()
        {
            // Replaces the cache with a fresh query, so the "date" order is simply whatever order
            // the service returns; no explicit date sort happens here.
            _historyGroups = PcHistoryService.GetPcGroups();
            // Only "score" triggers a reorder. OrderByDescending is stable, so groups with equal
            // scores keep their service order, and negative scores (shown as "—") end up last.
            if (_historySortKey == "score")
                _historyGroups = _historyGroups.OrderByDescending(g => g.GlobalScore).ToList();
            BuildHistoryList();
        }

        /// <summary>
        /// Rebuilds the panel from the cached _historyGroups without touching the database, which
        /// is why expand and rename clicks call this instead of ReloadHistory. ReloadHistory must
        /// have run at least once before, since the cache is dereferenced with a null-forgiving
        /// operator.
        /// </summary>
        private void BuildHistoryList()
        {
            bool fr = _lang == "fr";
            // Children, rows and columns are all cleared because the grid is reused on every
            // rebuild; without this the row definitions and elements would pile up on each call.
            PcHistoryContent.Children.Clear();
            PcHistoryContent.RowDefinitions.Clear();
            PcHistoryContent.ColumnDefinitions.Clear();

            // Row 0 = header (Auto), Row 1 = scroll (Star)
            PcHistoryContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star row gives the scroll viewer all the height left after the header, so only
            // the list scrolls and the header stays in place.
            PcHistoryContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Header : titre + badge count + sort toggle + close
            var header = BuildHeader(fr);
            Grid.SetRow(header, 0);
            PcHistoryContent.Children.Add(header);

            // Horizontal scrolling is disabled so long labels are constrained to the panel width
            // instead of widening the content.
            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness(0, 16, 0, 0)
            };
            var stack = new StackPanel();

            // An empty database shows a single hint line in place of accordion items.
            if (_historyGroups!.Count == 0)
            {
                stack.Children.Add(new TextBlock
                {
                    Text = fr ? "Aucun PC enregistre : lance un scan pour commencer." : "No PC recorded yet : run a scan to get started.",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 15,
                    Foreground = new SolidColorBrush(Color.FromArgb(120, 0xC5, 0xF2, 0xFB)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 60, 0, 0)
                });
            }
            else
            {
                // Each group becomes one accordion item, in the order the cache already holds.
                foreach (var g in _historyGroups)
                    stack.Children.Add(BuildAccordionItem(g, fr));
            }

            scroll.Content = stack;
            Grid.SetRow(scroll, 1);
            PcHistoryContent.Children.Add(scroll);
        }

        /// <summary>
        /// Two columns: the title and count badge take the star width, and the actions stay at
        /// their natural width on the right.
        /// </summary>
        private UIElement BuildHeader(bool fr)
        {
            var outer = new Grid { Margin = new Thickness(0, 0, 0, 4) };
            outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            outer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Titre + badge count
            var left = new StackPanel { Orientation = Orientation.Horizontal };
            left.Children.Add(new TextBlock
            {
                Text = fr ? "MES PC EVALUES" : "MY EVALUATED PCs",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 20, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(230, 0xC5, 0xF2, 0xFB)),
                VerticalAlignment = VerticalAlignment.Center
            });
            // The count badge is hidden when there are no groups, so a zero badge is never shown
            // next to the title.
            if (_historyGroups!.Count > 0)
            {
                left.Children.Add(new Border
                {
                    Margin = new Thickness(12, 0, 0, 0),
                    Padding = new Thickness(9, 3, 9, 3),
                    CornerRadius = new CornerRadius(10),
                    Background = new SolidColorBrush(Color.FromArgb(40, 0x22, 0xD3, 0xEE)),
                    Child = new TextBlock
                    {
                        Text = _historyGroups.Count.ToString(),
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                        VerticalAlignment = VerticalAlignment.Center
                    }
                });
            }
            Grid.SetColumn(left, 0);
            outer.Children.Add(left);

            // Sort toggle + close
            var actions = new StackPanel { Orientation = Orientation.Horizontal };
            // The sort toggle only appears with two or more groups, because reordering a single
            // item has no visible effect.
            if (_historyGroups!.Count > 1)
                actions.Children.Add(BuildSortToggle(fr));

            var closeBtn = MakeHistoryCloseButton();
            // The close button only calls HidePcHistory; the history fields are left as they are.
            closeBtn.Click += (s, e) => HidePcHistory();
            actions.Children.Add(closeBtn);

            Grid.SetColumn(actions, 1);
            outer.Children.Add(actions);
            return outer;
        }

        /// <summary>
        /// Pill-shaped toggle whose label shows the current sort key. For example, with
        /// _historySortKey "score" and English it reads "SORT: SCORE".
        /// </summary>
        private UIElement BuildSortToggle(bool fr)
        {
            var pill = new Border
            {
                Padding = new Thickness(10, 5, 10, 5),
                CornerRadius = new CornerRadius(6),
                Background = new SolidColorBrush(Color.FromArgb(20, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(70, 0x22, 0xD3, 0xEE)),
                Cursor = Cursors.Hand,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            var label = new TextBlock
            {
                Text = (fr ? "TRI : " : "SORT: ") + (_historySortKey == "score" ? (fr ? "SCORE" : "SCORE") : (fr ? "RÉCENT" : "RECENT")),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(210, 0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center
            };
            pill.Child = label;
            // Flips between "score" and "date" and then reloads from the service. A reload is
            // needed because the score sort replaced the cached list, so the date order can only
            // be recovered by querying again.
            pill.MouseLeftButtonUp += (s, e) =>
            {
                _historySortKey = _historySortKey == "score" ? "date" : "score";
                ReloadHistory();
            };
            // The hover effect only swaps the background alpha, 45 on enter and 20 on leave,
            // matching the initial brush.
            pill.MouseEnter += (s, e) => pill.Background = new SolidColorBrush(Color.FromArgb(45, 0x22, 0xD3, 0xEE));
            pill.MouseLeave += (s, e) => pill.Background = new SolidColorBrush(Color.FromArgb(20, 0x22, 0xD3, 0xEE));
            return pill;
        }

        /// <summary>
        /// Wraps the always-visible row and, when this group is the expanded one, its detail panel,
        /// in a vertical stack.
        /// </summary>
        private UIElement BuildAccordionItem(PcGroup g, bool fr)
        {
            // Expansion is keyed by MachineName, so at most one machine is open at a time and
            // opening another one implicitly closes the previous one.
            var expanded = _historyExpanded == g.MachineName;
            var wrapper = new StackPanel { Margin = new Thickness(0, 0, 0, 6) };

            // Row header (toujours visible)
            var row = BuildPcRow(g, expanded, fr);
            // The captured expanded value matches this build only, which is consistent because
            // every click rebuilds the list.
            row.MouseLeftButtonUp += (s, e) =>
            {
                // The inline rename/delete buttons and the rename box set Handled on their own
                // mouse-up, and this early return stops those clicks from also toggling the row.
                if (e.Handled) return;
                _historyExpanded = expanded ? null : g.MachineName;
                // Toggling any row cancels an ongoing rename, so an edit box never survives a
                // change of expanded item.
                _historyRenaming = null;
                BuildHistoryList();
            };
            wrapper.Children.Add(row);

            // Panel expanded
            if (expanded)
                wrapper.Children.Add(BuildExpandedPanel(g, fr));

            return wrapper;
        }

        /// <summary>
        /// The row's look depends on expanded: it keeps only its top corners rounded and uses a
        /// brighter border, so it visually joins the detail panel below, which rounds only its
        /// bottom corners and has no top border.
        /// </summary>
        private Border BuildPcRow(PcGroup g, bool expanded, bool fr)
        {
            var outer = new Border
            {
                Padding = new Thickness(18, 14, 18, 14),
                CornerRadius = expanded
                    ? new CornerRadius(12, 12, 0, 0)
                    : new CornerRadius(12),
                Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x07, 0x0E, 0x16)),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(expanded
                    ? Color.FromArgb(80, 0x22, 0xD3, 0xEE)
                    : Color.FromArgb(30, 0xC5, 0xF2, 0xFB)),
                Cursor = Cursors.Hand
            };

            // Three columns: name and specs in the star column, then the chevron, then the score
            // badge at natural width.
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Left: nom éditable + specs + dual badge
            var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The row whose machine name matches _historyRenaming shows an editable text box
            // pre-filled with the current label, instead of the plain name.
            if (_historyRenaming == g.MachineName)
            {
                var renameBox = new TextBox
                {
                    Text = g.DisplayLabel,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 16,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromArgb(240, 0xC5, 0xF2, 0xFB)),
                    Background = new SolidColorBrush(Color.FromArgb(40, 0x22, 0xD3, 0xEE)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(120, 0x22, 0xD3, 0xEE)),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(8, 4, 8, 4),
                    CaretBrush = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                    SelectionBrush = new SolidColorBrush(Color.FromArgb(80, 0x22, 0xD3, 0xEE))
                };
                // Focus and select-all run on Loaded because the box only exists in the visual
                // tree after the rebuild that created it.
                renameBox.Loaded += (s, e) => { renameBox.Focus(); renameBox.SelectAll(); };
                renameBox.KeyDown += (s, e) =>
                {
                    // Enter commits through CommitRename. Escape clears the rename state and
                    // reloads, discarding the typed text.
                    if (e.Key == Key.Return) { CommitRename(g, renameBox.Text); e.Handled = true; }
                    else if (e.Key == Key.Escape) { _historyRenaming = null; ReloadHistory(); e.Handled = true; }
                };
                // Leaving the box also commits, so clicking elsewhere saves the edit instead of
                // dropping it.
                renameBox.LostFocus += (s, e) => CommitRename(g, renameBox.Text);
                // Marking the mouse-up as handled keeps clicks inside the text box from bubbling
                // to the row and toggling the accordion while the user is editing.
                renameBox.MouseLeftButtonUp += (s, e) => e.Handled = true;
                left.Children.Add(renameBox);
            }
            else
            {
                var nameRow = new StackPanel { Orientation = Orientation.Horizontal };
                nameRow.Children.Add(new TextBlock
                {
                    Text = g.DisplayLabel,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 16, FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromArgb(225, 0xC5, 0xF2, 0xFB)),
                    VerticalAlignment = VerticalAlignment.Center
                });
                // Each button handler marks its event handled first, so the row's own mouse-up
                // handler returns early and the accordion state is not changed by the same click.
                if (expanded)  // boutons rename/supprimer visibles uniquement quand déplié
                {
                    nameRow.Children.Add(BuildInlineIconButton("✎", fr ? "Renommer" : "Rename",
                        (s, e) => { e.Handled = true; _historyRenaming = g.MachineName; BuildHistoryList(); }, false));
                    nameRow.Children.Add(BuildInlineIconButton("🗑", fr ? "Supprimer" : "Delete",
                        (s, e) => { e.Handled = true; ConfirmAndDelete(g, fr); }, true));
                }
                left.Children.Add(nameRow);
            }

            // Builds the spec line from whatever is known. For example, CpuName "-", RamGb "16"
            // and HasSsd true give "16 Go  ·  SSD". The storage part is always present, so the
            // line is never empty.
            var specParts = new List<string>();
            // "-" and "Inconnu" are treated as unknown CPU values and left out. Other names are
            // passed through ShortenSpec with a limit of 32.
            if (g.CpuName != "-" && g.CpuName != "Inconnu")
                specParts.Add(ShortenSpec(g.CpuName, 32));
            if (g.RamGb != "-")
                specParts.Add($"{g.RamGb} Go");
            specParts.Add(g.HasSsd ? "SSD" : "HDD");
            left.Children.Add(new TextBlock
            {
                Text = string.Join("  ·  ", specParts),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(110, 0xC5, 0xF2, 0xFB)),
                Margin = new Thickness(0, 4, 0, 0)
            });

            // The "full verdict" badge only appears when the latest health and latest prebuy
            // records both exist for this PC.
            if (g.LatestHealth != null && g.LatestPrebuy != null)
            {
                var dualBadge = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 4, 0, 0) };
                dualBadge.Children.Add(new Border
                {
                    Padding = new Thickness(6, 2, 6, 2),
                    CornerRadius = new CornerRadius(4),
                    Background = new SolidColorBrush(Color.FromArgb(25, 0x22, 0xD3, 0xEE)),
                    BorderThickness = new Thickness(1),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(70, 0x22, 0xD3, 0xEE)),
                    Child = new TextBlock
                    {
                        Text = fr ? "VERDICT COMPLET" : "FULL VERDICT",
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 8,
                        Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE))
                    }
                });
                left.Children.Add(dualBadge);
            }

            Grid.SetColumn(left, 0);
            grid.Children.Add(left);

            // Chevron
            var chevron = new TextBlock
            {
                Text = expanded ? "▲" : "▼",
                FontSize = 9,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                Foreground = new SolidColorBrush(Color.FromArgb(80, 0xC5, 0xF2, 0xFB)),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(16, 0, 16, 0)
            };
            Grid.SetColumn(chevron, 1);
            grid.Children.Add(chevron);

            // Score badge
            int score = g.GlobalScore;
            // One color from ScoreColorHistory is reused at three alphas: 30 for the fill, 100 for
            // the border and 220 for the text.
            var col = ScoreColorHistory(score);
            var scoreBadge = new Border
            {
                MinWidth = 44, Padding = new Thickness(10, 6, 10, 6),
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Color.FromArgb(30, col.R, col.G, col.B)),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(100, col.R, col.G, col.B)),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = score >= 0 ? score.ToString() : "—",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 15, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(Color.FromArgb(220, col.R, col.G, col.B)),
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            };
            Grid.SetColumn(scoreBadge, 2);
            grid.Children.Add(scoreBadge);

            outer.Child = grid;
            return outer;
        }

        /// <summary>
        /// Detail panel with four layouts: a message when neither record exists, two side-by-side
        /// sections when both exist, or one section plus a rescan hint for the missing scan type. A
        /// components list is appended below in any of the cases that have data.
        /// </summary>
        private UIElement BuildExpandedPanel(PcGroup g, bool fr)
        {
            var panel = new Border
            {
                Padding = new Thickness(18, 16, 18, 18),
                CornerRadius = new CornerRadius(0, 0, 12, 12),
                Background = new SolidColorBrush(Color.FromArgb(0xFF, 0x05, 0x0A, 0x12)),
                BorderThickness = new Thickness(1, 0, 1, 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, 0x22, 0xD3, 0xEE))
            };

            // Déterminer si les données sont dispo
            bool hasHealth = g.LatestHealth != null;
            bool hasPrebuy = g.LatestPrebuy != null;

            // With neither record there is nothing to chart, so the method returns early and the
            // components step is skipped.
            if (!hasHealth && !hasPrebuy)
            {
                panel.Child = new TextBlock
                {
                    Text = fr ? "Aucune donnee disponible." : "No data available.",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.FromArgb(80, 0xC5, 0xF2, 0xFB))
                };
                return panel;
            }

            var grid = new Grid();

            // 2 colonnes : santé (gauche) + puissance (droite)
            // Si le scan le plus récent manque l'une des sections (ex : mono-scan prebuy → LatestHealth = null),
            // on retombe sur un layout 1 colonne pleine largeur pour l'autre section.
            if (hasHealth && hasPrebuy)
            {
                // The fixed 24-pixel middle column is only a gap; the sections go in columns 0 and
                // 2 and share the remaining width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var healthSection = BuildHealthSection(g.LatestHealth!, fr);
                var powerSection  = BuildPowerSection(g.LatestPrebuy!, fr);

                Grid.SetColumn(healthSection, 0);
                Grid.SetColumn(powerSection,  2);
                grid.Children.Add(healthSection);
                grid.Children.Add(powerSection);
            }
            else if (hasHealth)
            {
                // Mono-scan Health → section santé + hint
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Two equal columns keep the single section at half width, with column 1 passed to
                // BuildRescanHint for the hint about the missing prebuy scan.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var healthSection = BuildHealthSection(g.LatestHealth!, fr);
                Grid.SetColumn(healthSection, 0);
                grid.Children.Add(healthSection);

                var rescanPrebuy = BuildRescanHint(fr, "prebuy", 1);
                grid.Children.Add(rescanPrebuy);
            }
            else
            {
                // Mono-scan Prebuy → section puissance + hint
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // Same layout as the health-only case, mirrored: the power section stays on the
                // left and the hint asks for a health scan.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var powerSection = BuildPowerSection(g.LatestPrebuy!, fr);
                Grid.SetColumn(powerSection, 0);
                grid.Children.Add(powerSection);

                var rescanHealth = BuildRescanHint(fr, "health", 1);
                grid.Children.Add(rescanHealth);
            }

            // Sections composants (prebuy)
            var componentGrades = ParseComponentGrades(g.LatestPrebuy?.ComponentGradesRaw);
            if (componentGrades.Count > 0)
            {
                // The component rows carry the prebuy timestamp in their title and are stacked
                // under the section grid, which is why the grid is wrapped in a second stack panel
                // here.
                var compSection = new StackPanel { Margin = new Thickness(0, 16, 0, 0) };
                compSection.Children.Add(BuildSectionTitle(fr ? "COMPOSANTS" : "COMPONENTS", g.LatestPrebuy!.Timestamp, fr));
                foreach (var (name, pct, grade) in componentGrades)
                    compSection.Children.Add(BuildComponentHistoryRow(name, pct, grade, fr));

                var combined = new StackPanel();
                combined.Children.Add(grid);
                combined.Children.Add(compSection);
                panel.Child = combined;
            }
            else
            {
                panel.Child = grid;
            }

            return panel;
        }

        /// <summary>
        /// Health column: a title with the scan timestamp, an optional legacy note, then one bar
        /// per sub-score.
        /// </summary>
        private UIElement BuildHealthSection(Models.ScanRecord r, bool fr)
        {
            var col = new StackPanel();
            col.Children.Add(BuildSectionTitle(fr ? "ETAT DE SANTE" : "HEALTH STATUS", r.Timestamp, fr));

            // Warning legacy : ce scan a sa temperature scoree avec l'ancien systeme.
            if (r.ScoreVersion <= 1)
            {
                col.Children.Add(new TextBlock
                {
                    Text = fr
                        ? "Scoring temperature de ce scan : ancienne version (avant refonte du 26 mai)."
                        : "Temperature scoring on this scan: legacy (pre-2026-05-26 refactor).",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 10,
                    FontStyle = FontStyles.Italic,
                    Foreground = new SolidColorBrush(Color.FromArgb(150, 0xFB, 0xBF, 0x24)),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 6)
                });
            }

            // Five bars in a fixed order: storage, battery, temperature, updates, startup. Each
            // score is passed to BuildBarRow as stored on the record.
            var items = new[]
            {
                (Label: fr ? "Stockage" : "Storage",  Val: r.StorageScore),
                (Label: fr ? "Batterie" : "Battery",  Val: r.BatteryCardScore),
                (Label: fr ? "Temperature" : "Temperature", Val: r.TemperatureScore),
                (Label: fr ? "Mises a jour" : "Updates",   Val: r.UpdatesScore),
                (Label: fr ? "Demarrage" : "Startup", Val: r.StartupScore),
            };
            foreach (var (label, val) in items)
                col.Children.Add(BuildBarRow(label, val));
            return col;
        }

        /// <summary>
        /// Power column: the same title style as the health column, followed by CPU, RAM, GPU and
        /// storage percentage bars from the same record.
        /// </summary>
        private UIElement BuildPowerSection(Models.ScanRecord r, bool fr)
        {
            var col = new StackPanel();
            col.Children.Add(BuildSectionTitle(fr ? "PUISSANCE" : "PERFORMANCE", r.Timestamp, fr));
            var items = new[]
            {
                (Label: fr ? "Processeur" : "CPU",     Val: r.CpuPct),
                (Label: fr ? "Mémoire (RAM)" : "RAM", Val: r.RamPct),
                (Label: fr ? "Carte graph." : "GPU",     Val: r.GpuPct),
                (Label: fr ? "Stockage" : "Storage", Val: r.StoragePct),
            };
            foreach (var (label, val) in items)
                col.Children.Add(BuildBarRow(label, val));
            return col;
        }
    }
}

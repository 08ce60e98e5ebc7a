/*
 * Builds and runs the process tab: a search box, a summary header and a table of up to 30
 * processes from Services.ProcessMonitor that refreshes every second without being rebuilt.
 * BuildProcessTab primes the monitor on a worker thread. Then, on the UI thread, it fills the
 * table once and starts a one-second DispatcherTimer that calls RefreshProcessTable. Each refresh
 * updates or adds rows keyed by PID in _processRows and drops rows whose PID left the filtered
 * list. It then moves rows into the order set by _processSortBy and _processSortDesc, unless
 * _processUserInteracting is set. The search text reaches the table only through
 * _processSearchFilter, which is read on the next refresh, and each row's context menu calls
 * KillProcess, LocateProcess or SearchProcessOnline with the snapshot that row was built from.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Shapes;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns the tab's content at once. The table card stays empty until the continuation
        /// below fills it, so the first rows appear only after ProcessMonitor.Prime returns.
        /// </summary>
        private FrameworkElement BuildProcessTab()
        {
            // The button handlers and the timer capture fr, so a language change shows in this tab
            // only after the tab is built again.
            var fr = _lang == "fr";
            // Rows kept from an earlier build point at controls of an old panel. Clearing the map
            // here makes the first refresh build every row anew inside the new table.
            _processRows.Clear();

            var panel = new StackPanel();
            panel.Children.Add(BuildAdvSectionHeader(fr ? "PROCESSUS ACTIFS" : "ACTIVE PROCESSES",
                fr ? JargonRichLine(12, "Identifie quels programmes consomment ton PC en temps réel. Top 30 par utilisation ", ("CPU", "cpu"), ".")
                   : JargonRichLine(12, "Identify which programs are consuming your PC in real time. Top 30 by ", ("CPU", "cpu"), " usage.")));

            // ---- Search bar ----
            var searchBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(40, 12, 22, 32)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(60, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(10, 5, 8, 5),
                Margin = new Thickness(0, 0, 0, 12)
            };
            // There are three columns: the icon, a star column shared by the text box and its
            // placeholder, and the clear button.
            var searchGrid = new Grid();
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var searchIcon = new TextBlock
            {
                Text = "🔍",
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(160, 198, 230, 240)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            searchGrid.Children.Add(searchIcon);
            _processSearchBox = new TextBox
            {
                Background = System.Windows.Media.Brushes.Transparent,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                CaretBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The text box and the placeholder share column 1, so the placeholder text sits
            // exactly where typed text appears.
            Grid.SetColumn(_processSearchBox, 1);
            // Placeholder
            var placeholder = new TextBlock
            {
                Text = fr ? "Filtrer par nom de processus…" : "Filter by process name…",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(120, 198, 230, 240)),
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };
            // The placeholder has IsHitTestVisible set to false, so clicks on it pass through to
            // the text box below and focus it.
            Grid.SetColumn(placeholder, 1);
            var clearBtn = new TextBlock
            {
                Text = "✕",
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(160, 198, 230, 240)),
                VerticalAlignment = VerticalAlignment.Center,
                Cursor = System.Windows.Input.Cursors.Hand,
                Visibility = Visibility.Collapsed,
                Margin = new Thickness(8, 0, 0, 0)
            };
            // Setting the text raises TextChanged, which empties the filter and swaps the
            // placeholder and the clear button back.
            clearBtn.MouseLeftButtonUp += (s, _) => { _processSearchBox.Text = ""; };
            Grid.SetColumn(clearBtn, 2);
            _processSearchBox.TextChanged += (s, _) =>
            {
                // Only the field changes here. The table applies the filter on the next timer
                // tick, so typing takes effect within about a second.
                _processSearchFilter = _processSearchBox.Text ?? "";
                placeholder.Visibility = string.IsNullOrEmpty(_processSearchFilter) ? Visibility.Visible : Visibility.Collapsed;
                clearBtn.Visibility = string.IsNullOrEmpty(_processSearchFilter) ? Visibility.Collapsed : Visibility.Visible;
            };
            // The placeholder is added after the text box so it draws on top of it in the shared
            // column.
            searchGrid.Children.Add(_processSearchBox);
            searchGrid.Children.Add(placeholder);
            searchGrid.Children.Add(clearBtn);
            searchBorder.Child = searchGrid;
            panel.Children.Add(searchBorder);

            var tableCard = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, 34, 211, 238)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(46, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 12)
            };

            var tablePanel = new StackPanel();
            tableCard.Child = tablePanel;

            // Track mouse interaction — freeze reordering while the user clicks
            tablePanel.MouseDown += (s, e) => _processUserInteracting = true;
            // While this flag is set, RefreshProcessTable skips reordering, so a row does not
            // slide away between mouse down and mouse up.
            tablePanel.MouseUp += (s, e) => _processUserInteracting = false;

            // Capturer le thread UI AVANT de lancer la tâche de fond
            var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            // Prime CPU baselines on a background thread, then populate the table.
            Task.Run(() => Services.ProcessMonitor.Prime())
                .ContinueWith(_ =>
                {
                    // The user may have left the tab while Prime ran. Returning here keeps a timer
                    // from starting for a table that is no longer shown.
                    if (_currentAdvTab != "process") return;
                    // This first call finds the panel empty, so it builds the three scaffold
                    // children before adding rows.
                    RefreshProcessTable(tablePanel, fr);

                    // The timer is stored in the shared _advToolsTimer field. Each one-second tick
                    // does a full refresh, including a WMI memory query.
                    _advToolsTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                    _advToolsTimer.Tick += (s, ev) => RefreshProcessTable(tablePanel, fr);
                    _advToolsTimer.Start();
                }, uiScheduler);

            panel.Children.Add(tableCard);

            var infoCard = BuildAdvCard(16);
            var infoText = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 198, 230, 240)),
                TextWrapping = TextWrapping.Wrap
            };
            SetJargonInlines(infoText, fr ? "💡 Si un processus consomme > 50 % du CPU en idle = anormal. Recherche-le en ligne pour savoir à quoi il sert."
                                  : "💡 If a process consumes > 50% CPU at idle = abnormal. Search for it online to understand its purpose.");
            infoCard.Child = infoText;
            panel.Children.Add(infoCard);

            return panel;
        }

        // =================================================================
        //  FLICKER-FREE PROCESS TABLE (Diff & Update)
        // =================================================================
        private void RefreshProcessTable(System.Windows.Controls.StackPanel tablePanel, bool fr)
        {
            // An empty panel means a first build or a header click. The scaffold built here is
            // three children: summary grid, column headers and separator. Later checks compare the
            // child count with 3.
            if (tablePanel.Children.Count == 0)
            {
                var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 12), Height = 24 };
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                var cpuSummaryTb = new TextBlock { Text = "CPU : -- %", FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 10, FontWeight = System.Windows.FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 24, 0) };
                Grid.SetColumn(cpuSummaryTb, 0);
                headerGrid.Children.Add(cpuSummaryTb);
                var ramSummaryTb = new TextBlock { Text = "RAM : -- / -- Go", FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 10, FontWeight = System.Windows.FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)), VerticalAlignment = VerticalAlignment.Center };
                Grid.SetColumn(ramSummaryTb, 1);
                headerGrid.Children.Add(ramSummaryTb);
                // The panel's Tag keeps the two summary text blocks so later refreshes can update
                // them without searching the visual tree.
                tablePanel.Tag = new TextBlock[] { cpuSummaryTb, ramSummaryTb };

                tablePanel.Children.Add(headerGrid);
                var headerCol = new Grid { Margin = new Thickness(0, 0, 0, 8), Height = 28 };
                // The proportions 0.30/0.15/0.15/0.20/0.20 match the grid in
                // BuildProcessRowVisuals, so each header lines up over its row cells.
                headerCol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.30, GridUnitType.Star) });
                headerCol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                headerCol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
                headerCol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star) });
                headerCol.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star) });

                // Column keys for sorting (indices 0-4):
                // 0=Name, 1=PID, 2=CPU, 3=Memory, 4=Status
                var colKeys = new string[] { "name", "pid", "cpu", "mem", "status" };
                var colNames = new string[] { fr ? "Nom" : "Name", fr ? "PID" : "PID", fr ? "CPU %" : "CPU %", fr ? "Mémoire (Mo)" : "Memory (MB)", fr ? "Statut" : "Status" };

                for (int i = 0; i < colKeys.Length; i++)
                {
                    int ci = i;
                    string colKey = colKeys[ci];
                    // The arrow and highlight are fixed when the header is built. They change only
                    // because a click clears and rebuilds the whole table.
                    bool isActiveCol = _processSortBy == colKey;
                    string arrow = isActiveCol ? (_processSortDesc ? " ▼" : " ▲") : "";

                    var headerBtn = new System.Windows.Controls.Button
                    {
                        Content = colNames[i] + arrow,
                        Background = System.Windows.Media.Brushes.Transparent,
                        Foreground = new SolidColorBrush(isActiveCol ? Color.FromRgb(34, 211, 238) : Color.FromArgb(150, 198, 230, 240)),
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 11,
                        FontWeight = isActiveCol ? System.Windows.FontWeights.Bold : System.Windows.FontWeights.SemiBold,
                        Padding = new Thickness(6, 0, 6, 0),
                        BorderThickness = new Thickness(0, 0, 0, isActiveCol ? 1 : 0),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                        Cursor = System.Windows.Input.Cursors.Hand,
                        ToolTip = (fr ? "Cliquer pour trier : re-cliquer pour inverser" : "Click to sort : click again to reverse")
                    };
                    // Hover effect
                    headerBtn.MouseEnter += (s, _) => { if (!isActiveCol) headerBtn.Foreground = new SolidColorBrush(Color.FromRgb(220, 240, 250)); };
                    // Hover recoloring applies only to inactive columns, so the active column
                    // keeps its accent color.
                    headerBtn.MouseLeave += (s, _) => { if (!isActiveCol) headerBtn.Foreground = new SolidColorBrush(Color.FromArgb(150, 198, 230, 240)); };
                    headerBtn.Click += (s, _) =>
                    {
                        // Example: clicking CPU while sorted by CPU descending flips to ascending.
                        // Clicking Name while on CPU switches to Name, descending.
                        if (_processSortBy == colKey)
                            _processSortDesc = !_processSortDesc; // toggle
                        else
                        {
                            _processSortBy = colKey;
                            _processSortDesc = true; // default to desc
                        }
                        // Clearing both the panel and _processRows forces the scaffold and every
                        // row to be rebuilt. The new arrow therefore shows at once, not on the
                        // next tick.
                        tablePanel.Children.Clear();
                        _processRows.Clear();
                        RefreshProcessTable(tablePanel, fr);
                    };

                    Grid.SetColumn(headerBtn, ci);
                    headerCol.Children.Add(headerBtn);
                }
                tablePanel.Children.Add(headerCol);
                tablePanel.Children.Add(new Border
                {
                    Height = 1,
                    Background = new SolidColorBrush(Color.FromArgb(60, 34, 211, 238)),
                    Margin = new Thickness(0, 0, 0, 8)
                });
            }

            // The list is capped at 30, so both the table and the summary totals cover at most the
            // 30 processes returned.
            var processes = Services.ProcessMonitor.GetTopProcesses(30);
            var activePids = new HashSet<int>();

            if (processes == null || processes.Count == 0)
            {
                // A count of 3 means only the scaffold is present. The message is then added once,
                // not again on every empty tick, and any existing rows are left untouched.
                if (_processRows.Count == 0 && tablePanel.Children.Count == 3)
                {
                    var emptyTb = new TextBlock
                    {
                        Text = fr ? "Aucun processus détecté." : "No processes detected.",
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Color.FromArgb(150, 198, 230, 240)),
                        Margin = new Thickness(0, 16, 0, 0)
                    };
                    tablePanel.Children.Add(emptyTb);
                }
                return;
            }

            // Supprimer le message "Aucun processus" s'il est présent et que les processus sont de retour
            if (tablePanel.Children.Count > 3)
            {
                // Only the last child is checked, because the empty message is added only after a
                // scaffold with no rows. The text test matches either language's wording.
                var lastChild = tablePanel.Children[tablePanel.Children.Count - 1] as TextBlock;
                if (lastChild != null && (lastChild.Text.Contains("Aucun processus") || lastChild.Text.Contains("No processes")))
                {
                    tablePanel.Children.RemoveAt(tablePanel.Children.Count - 1);
                }
            }

            // Apply search filter
            var filteredList = processes
                .Where(p => string.IsNullOrEmpty(_processSearchFilter)
                         || p.Name.IndexOf(_processSearchFilter, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();

            // Apply sorting
            filteredList = ApplySortToProcesses(filteredList, _processSortBy, _processSortDesc);

            // Update summary header from the COMPLETE process list (not filtered,
            // not sorted) so the totals don't change when the user toggles the
            // CPU / Memory sort order.
            var summaryTbs = tablePanel.Tag as TextBlock[];
            // The Tag is set only by the scaffold code above, so this guard holds after any first
            // build.
            if (summaryTbs != null && summaryTbs.Length == 2)
            {
                // The sums use the returned list before the search filter, so typing in the box
                // does not change them. Example: three processes at 12.5, 3.0 and 0.4 % show "CPU
                // : 15.9 %".
                double totalCpu = processes.Sum(p => p.CpuPercent);
                long totalMemoryMb = processes.Sum(p => p.MemoryMb);
                summaryTbs[0].Text = $"CPU : {totalCpu:F1} %";
                long physicalRamMb = 0;
                try
                {
                    // WMI reports TotalVisibleMemorySize in kilobytes, and it is queried again on
                    // every refresh. Example: 16,777,216 KB / 1024 = 16,384 MB, which is shown
                    // below as 16.0 Go.
                    var physSearcher = new System.Management.ManagementObjectSearcher("SELECT TotalVisibleMemorySize FROM Win32_OperatingSystem");
                    foreach (System.Management.ManagementBaseObject phys in physSearcher.Get())
                    {
                        object val = phys["TotalVisibleMemorySize"];
                        if (val != null && long.TryParse(val.ToString(), out long kbRam))
                            physicalRamMb = kbRam / 1024;
                    }
                } catch { }
                // Any WMI failure leaves physicalRamMb at 0, which puts "--" in place of the
                // total. Example: 6,144 MB in use shows "RAM : 6.0 / -- Go".
                double usedGb = totalMemoryMb / 1024.0;
                double totalGb = physicalRamMb / 1024.0;
                summaryTbs[1].Text = physicalRamMb > 0
                    ? $"RAM : {usedGb:F1} / {totalGb:F1} Go"
                    : $"RAM : {usedGb:F1} / -- Go";
            }

            // Upsert rows — instant, no flicker
            foreach (var proc in filteredList)
            {
                // Each PID shown this tick is recorded, so rows for processes that ended or that
                // the filter now hides can be removed below.
                activePids.Add(proc.Pid);
                // An existing row only has its texts and colors replaced. The controls stay in
                // place, which avoids flicker and keeps hover state.
                if (_processRows.TryGetValue(proc.Pid, out var visuals))
                {
                    UpdateProcessRowValues(visuals, proc, fr);
                }
                else
                {
                    visuals = BuildProcessRowVisuals(proc, fr);
                    _processRows[proc.Pid] = visuals;
                    // New rows are appended at the end; ReorderProcessRows then moves them into
                    // their sorted place.
                    tablePanel.Children.Add(visuals.Container);
                }
            }

            // Remove dead rows
            var pidsToRemove = _processRows.Keys.Where(pid => !activePids.Contains(pid)).ToList();
            // Rows hidden by the search filter are removed here too, so clearing the search later
            // builds them again as new rows.
            foreach (var pid in pidsToRemove)
            {
                tablePanel.Children.Remove(_processRows[pid].Container);
                _processRows.Remove(pid);
            }

            // Only reorder when the user is NOT interacting with the table.
            if (!_processUserInteracting)
            {
                // While the mouse is held down in the table, rows keep their positions but values
                // still update. The order catches up on the first tick after release.
                ReorderProcessRows(tablePanel, filteredList);
            }
        }

        /// <summary>
        /// Refreshes a row in place from a newer snapshot under the same PID. The status cell and
        /// the context menu handlers stay as they were built.
        /// </summary>
        private void UpdateProcessRowValues(ProcessRowVisuals visuals, Services.ProcessSnapshot proc, bool fr)
        {
            visuals.NameTb.Text = proc.Name;
            visuals.PidTb.Text = proc.Pid.ToString();
            visuals.CpuTb.Text = proc.CpuPercent.ToString("F1") + " %";
            visuals.MemTb.Text = proc.MemoryMb.ToString();

            var severity = proc.GetSeverity();
            Color pipColor = SeverityColor(severity);
            // A new brush is assigned on every tick, so the dot follows the current severity.
            visuals.Pip.Fill = new SolidColorBrush(pipColor);
            // The glow's color is changed on the existing effect, so the effect object itself is
            // never replaced.
            if (visuals.Pip.Effect is DropShadowEffect dse) dse.Color = pipColor;

            // The tooltip is rebuilt on every tick so it shows the current name and path.
            visuals.Container.ToolTip = new System.Windows.Controls.ToolTip
            {
                Content = $"Nom : {proc.Name}\nPID : {proc.Pid}\nPath : {proc.FilePath}"
            };
        }

        /// <summary>
        /// Builds one row: a bordered five-cell grid using the header's proportions, plus its
        /// context menu and tooltip. It returns the controls that UpdateProcessRowValues changes
        /// later.
        /// </summary>
        private ProcessRowVisuals BuildProcessRowVisuals(Services.ProcessSnapshot proc, bool fr)
        {
            var visuals = new ProcessRowVisuals();

            var rowBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(30, 12, 22, 32)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(8),
                Margin = new Thickness(0, 0, 0, 6),
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // The resting border is fully transparent at width 1, so hovering only changes its
            // color and the row content does not shift.
            rowBorder.MouseEnter += (s, _) => { rowBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(34, 211, 238)); rowBorder.BorderThickness = new Thickness(1); };
            rowBorder.MouseLeave += (s, _) => { rowBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 34, 211, 238)); };

            var rowMenu = new System.Windows.Controls.ContextMenu();
            var miKill = new System.Windows.Controls.MenuItem { Header = fr ? "Arrêter le processus" : "Kill Process" };
            // The menu handlers capture this snapshot. If the same PID later shows a different
            // name, these actions still use the name and path from when the row was built.
            miKill.Click += (s, _) => KillProcess(proc, fr);
            rowMenu.Items.Add(miKill);

            var miLocate = new System.Windows.Controls.MenuItem { Header = fr ? "Localiser le fichier" : "Locate File" };
            miLocate.Click += (s, _) => LocateProcess(proc);
            rowMenu.Items.Add(miLocate);

            var miSearch = new System.Windows.Controls.MenuItem { Header = fr ? "Rechercher en ligne" : "Search Online" };
            miSearch.Click += (s, _) => SearchProcessOnline(proc);
            rowMenu.Items.Add(miSearch);

            rowBorder.ContextMenu = rowMenu;
            rowBorder.ToolTip = new System.Windows.Controls.ToolTip
            {
                Content = $"Nom : {proc.Name}\nPID : {proc.Pid}\nPath : {proc.FilePath}"
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.30, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.15, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.20, GridUnitType.Star) });

            var nameSp = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

            // The dot's fill and glow take the same severity color, which UpdateProcessRowValues
            // later changes together.
            var dot = new System.Windows.Shapes.Ellipse
            {
                Width = 7, Height = 7,
                Fill = new SolidColorBrush(SeverityColor(proc.GetSeverity())),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = SeverityColor(proc.GetSeverity()),
                    BlurRadius = 6,
                    ShadowDepth = 0,
                    Opacity = 0.8
                }
            };
            nameSp.Children.Add(dot);
            visuals.Pip = dot;

            var nameTb = new TextBlock
            {
                Text = proc.Name,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            nameSp.Children.Add(nameTb);
            visuals.NameTb = nameTb;

            var nameCol = new Border { Child = nameSp, Padding = new Thickness(6, 0, 6, 0) };
            Grid.SetColumn(nameCol, 0);
            grid.Children.Add(nameCol);

            var pidTb = new TextBlock
            {
                Text = proc.Pid.ToString(),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 198, 230, 240)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 6, 0)
            };
            Grid.SetColumn(pidTb, 1);
            grid.Children.Add(pidTb);
            visuals.PidTb = pidTb;

            var cpuTb = new TextBlock
            {
                Text = proc.CpuPercent.ToString("F1") + " %",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 198, 230, 240)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 6, 0)
            };
            Grid.SetColumn(cpuTb, 2);
            grid.Children.Add(cpuTb);
            visuals.CpuTb = cpuTb;

            var memTb = new TextBlock
            {
                Text = proc.MemoryMb.ToString(),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 198, 230, 240)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 6, 0)
            };
            Grid.SetColumn(memTb, 3);
            grid.Children.Add(memTb);
            visuals.MemTb = memTb;

            var statTb = new TextBlock
            {
                Text = "En cours",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromRgb(59, 130, 246)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 6, 0)
            };
            Grid.SetColumn(statTb, 4);
            grid.Children.Add(statTb);
            // UpdateProcessRowValues does not change StatusTb, so this cell keeps the text set
            // here.
            visuals.StatusTb = statTb;

            rowBorder.Child = grid;
            visuals.Container = rowBorder;

            return visuals;
        }

        // =================================================================
        //  SORT, REORDER AND ROW ACTIONS
        // =================================================================

        /// <summary>
        /// Sorts on the header's keys: name, pid, cpu, mem, status (any other key sorts on CPU).
        /// Ties keep PID order, so equal rows do not swap places from one tick to the next.
        /// </summary>
        private static List<Services.ProcessSnapshot> ApplySortToProcesses(List<Services.ProcessSnapshot> list, string sortBy, bool desc)
        {
            // Each comparison orders ascending. The direction comes only from choosing OrderBy or
            // OrderByDescending below.
            Comparison<Services.ProcessSnapshot> compare;
            switch (sortBy)
            {
                case "name": compare = (a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase); break;
                case "pid": compare = (a, b) => a.Pid.CompareTo(b.Pid); break;
                case "mem": compare = (a, b) => a.MemoryMb.CompareTo(b.MemoryMb); break;
                case "status": compare = (a, b) => a.Status.CompareTo(b.Status); break;
                default: compare = (a, b) => a.CpuPercent.CompareTo(b.CpuPercent); break;
            }
            var comparer = Comparer<Services.ProcessSnapshot>.Create(compare);
            // LINQ ordering is stable, and the ThenBy on PID breaks ties in ascending order
            // whichever direction is chosen. Example: two processes at 0.0 % with PIDs 812 and 4
            // list as 4 then 812 in both CPU directions.
            var sorted = desc ? list.OrderByDescending(p => p, comparer) : list.OrderBy(p => p, comparer);
            return sorted.ThenBy(p => p.Pid).ToList();
        }

        /// <summary>
        /// Moves the existing rows into the list's order. A row already in its place is not
        /// touched, so it keeps its hover and its open menu; nothing is rebuilt.
        /// </summary>
        private void ReorderProcessRows(System.Windows.Controls.StackPanel panel, List<Services.ProcessSnapshot> list)
        {
            // There is one row per listed process after the header scaffold, so the first row
            // slot is the number of the other children.
            int first = panel.Children.Count - list.Count;
            // A negative slot would mean fewer children than listed processes; the panel is then
            // left as it is.
            if (first < 0) return;
            for (int i = 0; i < list.Count; i++)
            {
                // A listed PID with no row is skipped, so its slot is taken by the next row that
                // does exist.
                if (!_processRows.TryGetValue(list[i].Pid, out var visuals)) continue;
                int current = panel.Children.IndexOf(visuals.Container);
                // Rows before slot first + i are already in place, so a misplaced row is found
                // further down. Removing it and inserting it at that slot shifts only the rows
                // after it. Example: with first = 3, the row for list[0] found at index 7 moves to
                // index 3.
                if (current < 0 || current == first + i) continue;
                panel.Children.RemoveAt(current);
                panel.Children.Insert(first + i, visuals.Container);
            }
        }

        private void KillProcess(Services.ProcessSnapshot proc, bool fr)
        {
            bool confirm = ShowConfirmDialog(
                fr ? "Arrêter le processus" : "Kill process",
                fr ? $"Arrêter « {proc.Name} » (PID {proc.Pid}) ?\n\nSes données non enregistrées seront perdues. Arrêter un processus de Windows peut rendre le système instable jusqu'au prochain redémarrage."
                   : $"Kill \"{proc.Name}\" (PID {proc.Pid})?\n\nIts unsaved data will be lost. Killing a Windows process can make the system unstable until the next restart.",
                fr ? "Arrêter" : "Kill",
                fr ? "Annuler" : "Cancel",
                true);
            // Nothing is killed unless the user confirms the dialog.
            if (!confirm) return;

            string ended = fr ? "Ce processus s'est déjà terminé." : "This process has already ended.";
            string error = null;
            try
            {
                // The PID is looked up again at click time, because the snapshot may be up to a
                // tick old or older.
                using (var p = Process.GetProcessById(proc.Pid))
                {
                    // The row's snapshot may be old: a PID now held by another program is not killed.
                    if (!string.Equals(p.ProcessName, proc.Name, StringComparison.OrdinalIgnoreCase))
                        error = ended;
                    else
                    {
                        p.Kill();
                        // This blocks the UI thread for up to 3 seconds while the process exits. A
                        // process still running after that gives no message.
                        p.WaitForExit(3000);
                    }
                }
            }
            // GetProcessById throws ArgumentException for a PID that no longer runs.
            catch (ArgumentException) { error = ended; }
            catch (InvalidOperationException) { error = ended; }
            catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 5)
            {
                // Native error 5 is the Win32 access-denied code, raised when the caller lacks
                // rights over the target process.
                error = fr ? "Accès refusé : ce processus appartient à Windows ou à un autre utilisateur. Relance DiagHub en administrateur pour l'arrêter."
                           : "Access denied: this process belongs to Windows or another user. Restart DiagHub as administrator to kill it.";
            }
            catch (Exception ex) { error = ex.Message; }

            // Only failures show a dialog. After a successful kill the row disappears on the first
            // refresh that no longer lists the PID.
            if (error != null)
                ShowInfoDialog(fr ? "Impossible d'arrêter" : "Could not kill", $"{proc.Name} (PID {proc.Pid})\n\n{error}");
        }

        private void LocateProcess(Services.ProcessSnapshot proc)
        {
            // The language is read here because the menu handler passes only the snapshot.
            bool fr = _lang == "fr";
            // ProcessMonitor gives "-" when Windows keeps the executable's path from DiagHub.
            if (string.IsNullOrEmpty(proc.FilePath) || proc.FilePath == "-" || !File.Exists(proc.FilePath))
            {
                // An empty path, the "-" marker, or a path that no longer exists on disk all lead
                // to this dialog, so explorer is never started with a bad path.
                ShowInfoDialog(fr ? "Fichier introuvable" : "File not found",
                    fr ? $"Windows ne donne pas l'emplacement de « {proc.Name} » : processus système, ou protégé. Relance DiagHub en administrateur pour le voir."
                       : $"Windows doesn't give the location of \"{proc.Name}\": system or protected process. Restart DiagHub as administrator to see it.");
                return;
            }
            // The path is wrapped in quotes so a path with spaces reaches explorer as one
            // argument. A failure to start explorer is shown as an error dialog.
            try
            {
                // /select opens the folder with the executable highlighted.
                Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + proc.FilePath + "\"") { UseShellExecute = true });
            }
            catch (Exception ex) { ShowInfoDialog(fr ? "Erreur" : "Error", ex.Message); }
        }

        /// <summary>
        /// Any failure to open the browser is swallowed, so the menu click then does nothing
        /// visible.
        /// </summary>
        private void SearchProcessOnline(Services.ProcessSnapshot proc)
        {
            // ProcessName has no extension; "name.exe" is what people search for.
            try { Process.Start("https://www.google.com/search?q=" + Uri.EscapeDataString(proc.Name + ".exe")); }
            catch { }
        }
    }
}

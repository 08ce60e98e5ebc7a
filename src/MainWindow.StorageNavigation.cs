/*
 * Drives navigation in a disk-usage viewer: it builds tree item headers showing a node's size and
 * share of its parent, moves through folder levels, and runs a debounced name search that lists
 * matches and dims treemap tiles that do not match. The level being viewed is the top of
 * `_storageBreadcrumb`, a stack that runs from the scan root to the current folder. Each
 * navigation step changes that stack and then calls `RenderCurrentLevel`. `_activeSearch` and
 * `_activeExtFilter` are combined when tiles are dimmed, so a name search and an extension filter
 * apply together. Search hits come from `CollectMatches`; clicking one goes to the node through
 * `FindPath` and `NavigateToNode`, and a file hit also makes its tile flash. Buttons for temp
 * cleanup, emptying the recycle bin, rescanning and closing the overlay are handled at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics.Eventing.Reader;
using DiagHubv2.Services;
using Microsoft.Win32;
using FolderNode = DiagHubv2.Services.StorageScanner.FolderNode;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds a two-row header grid. Row 0 holds a colour dot, the name and the formatted size.
        /// Row 1 holds an 80 px bar and a percentage, and appears only for non-root nodes whose
        /// `parentTotal` is positive. The ratio is `node.Size / parentTotal`: for example, 250 MB
        /// out of 1000 MB gives 0.25, so the bar fill is 20 px and the label reads "25.0%". A
        /// `parentTotal` of 0 gives a ratio of 0 instead of dividing by zero.
        /// </summary>
        private FrameworkElement BuildTreeItemHeader(FolderNode node, long parentTotal, bool isRoot)
        {
            // The second brush from `ColorsForNode` fills both the dot and the bar.
            // `BuildSearchResultRow` takes the same brush for its dot, so a node keeps one colour
            // in both views.
            var colors = ColorsForNode(node);
            Brush dotBrush = colors.Item2;
            double ratio = parentTotal > 0 ? (double)node.Size / parentTotal : 0;

            var root = new Grid { Margin = new Thickness(0, 1, 0, 1) };
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var dot = new Rectangle { Width = 8, Height = 8, Fill = dotBrush, Margin = new Thickness(0, 0, 8, 0),
                                       VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(dot, 0); Grid.SetRowSpan(dot, 1);
            root.Children.Add(dot);

            // `MaxWidth` with character ellipsis caps long names at 180 px. The star-sized middle
            // column then cannot push the auto-sized size column out of view.
            var nameText = new TextBlock
            {
                Text = node.Name + (node.IsFile ? "" : "  "),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                FontWeight = node.IsFile ? FontWeights.Normal : FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 180
            };
            Grid.SetColumn(nameText, 1); Grid.SetRow(nameText, 0);
            root.Children.Add(nameText);

            var sizeText = new TextBlock
            {
                Text = StorageScanner.FormatBytes(node.Size),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(0xDC, 0xC6, 0xE6, 0xF0)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 0, 0)
            };
            Grid.SetColumn(sizeText, 2); Grid.SetRow(sizeText, 0);
            root.Children.Add(sizeText);

            // The root header skips the percentage row because it has no parent to compare
            // against.
            if (!isRoot && parentTotal > 0)
            {
                var percentRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 1, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(percentRow, 1); Grid.SetColumnSpan(percentRow, 2); Grid.SetRow(percentRow, 1);
                root.Children.Add(percentRow);

                var bar = new Grid { Width = 80, Height = 3, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
                bar.Children.Add(new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0x32, 0x22, 0xD3, 0xEE)),
                    CornerRadius = new CornerRadius(1)
                });
                // The fill is at least 2 px wide so tiny shares stay visible. For example, a ratio
                // of 0.005 gives 0.4 px, which is raised to 2.
                bar.Children.Add(new Border
                {
                    Background = dotBrush,
                    CornerRadius = new CornerRadius(1),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Width = Math.Max(2, 80 * ratio)
                });
                percentRow.Children.Add(bar);

                // `ToString("0.0")` follows the current culture, so the decimal separator can be a
                // comma.
                percentRow.Children.Add(new TextBlock
                {
                    Text = (ratio * 100).ToString("0.0") + "%",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 9,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0x96, 0xC8, 0xD7)),
                    VerticalAlignment = VerticalAlignment.Center
                });
            }

            // The tooltip shows the name and size, then the file count for folders that have at
            // least one file, then the path cut to 70 characters by `TruncatePath`.
            var tooltip = node.Name + "\n" + StorageScanner.FormatBytes(node.Size);
            if (!node.IsFile && node.FileCount > 0) tooltip += " · " + node.FileCount + " fichiers";
            if (!string.IsNullOrEmpty(node.Path)) tooltip += "\n" + TruncatePath(node.Path, 70);
            root.ToolTip = tooltip;

            return root;
        }

        /// <summary>
        /// Pushes the node and re-renders only if it has children, after a rescan when needed. A
        /// null node, a leaf or an empty folder leaves the stack and the display unchanged.
        /// </summary>
        private void DrillInto(FolderNode node)
        {
            if (node == null) return;
            // A node scanned in aggregated form lists only its files. It is rescanned on demand
            // for its files and subfolders, and the flag is cleared, so later drills skip the
            // rescan.
            if (node.ChildrenAggregatedOnly && !string.IsNullOrEmpty(node.Path))
            {
                node.Children = StorageScanner.ScanChildren(node.Path);
                node.ChildrenAggregatedOnly = false;
            }
            // The rescan can also return no children, and that case falls through to this return
            // too.
            if (node.Children == null || node.Children.Count == 0) return;
            _storageBreadcrumb.Push(node);
            RenderCurrentLevel();
        }

        /// <summary>
        /// Pops until `target` is on top, but never pops the last entry. For example, stack [root,
        /// A, B, C] with target A pops C and B. A target that is not in the stack pops everything
        /// down to the root.
        /// </summary>
        private void BackTo(FolderNode target)
        {
            while (_storageBreadcrumb.Count > 1 && _storageBreadcrumb.Peek() != target)
                _storageBreadcrumb.Pop();
            RenderCurrentLevel();
        }

        // ─── Debounced search (180ms) — évite de re-griser tout le treemap à chaque touche ───
        private void StorageSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A null `Text` is treated as empty, so the placeholder and clear button always get a
            // definite state.
            var text = StorageSearchBox.Text ?? "";
            StorageSearchPlaceholder.Visibility = string.IsNullOrEmpty(text) ? Visibility.Visible : Visibility.Collapsed;
            BtnStorageSearchClear.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;

            // The timer and its `Tick` handler are created once. Later keystrokes only restart the
            // timer, so handlers never pile up.
            if (_searchDebounce == null)
            {
                _searchDebounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(180) };
                // `Tick` stops the timer so the search runs once per pause. It reads
                // `StorageSearchBox.Text` when it fires, so the search uses the latest text, not
                // the text of the keystroke that started the timer.
                _searchDebounce.Tick += (s, ev) => { _searchDebounce.Stop(); ExecuteSearch(StorageSearchBox.Text); };
            }
            _searchDebounce.Stop(); // reset à chaque touche
            _searchDebounce.Start();
        }

        private void BtnStorageSearchClear_Click(object sender, RoutedEventArgs e)
        {
            // Setting `Text` starts the debounce through `TextChanged`. The direct
            // `ExecuteSearch("")` clears the search at once instead of 180 ms later.
            StorageSearchBox.Text = "";
            ExecuteSearch("");
        }

        private void ExecuteSearch(string query)
        {
            // A query that is empty or only whitespace means no search. Any other query is trimmed
            // before matching.
            _activeSearch = string.IsNullOrWhiteSpace(query) ? null : query.Trim();

            if (_activeSearch == null)
            {
                // Pas de recherche → on revient au mode treemap classique, sans focus
                StorageSearchResultsScroll.Visibility = Visibility.Collapsed;
                StorageTreeView.Visibility = Visibility.Visible;
                ApplySearchHighlight(null);
                // After the name highlight is reset, the extension filter still active is applied
                // again.
                ApplyExtFilter(_activeExtFilter);
                return;
            }

            // In search mode the tree view is replaced by the results list, and treemap tiles are
            // dimmed by name as well.
            StorageTreeView.Visibility = Visibility.Collapsed;
            StorageSearchResultsScroll.Visibility = Visibility.Visible;
            BuildSearchResults(_activeSearch);
            ApplySearchHighlight(_activeSearch);
        }

        /// <summary>Remplit le panel latéral avec les nodes qui matchent le terme. Click = reveal.</summary>
        private void BuildSearchResults(string query)
        {
            // The panel is cleared first, so a new search replaces the old rows instead of
            // appending to them. With no scan root or an empty query, the panel stays empty.
            StorageSearchResults.Children.Clear();
            if (_storageRoot == null || string.IsNullOrEmpty(query)) return;

            var matches = new List<(FolderNode node, FolderNode parent)>();
            // Collection stops at 200 nodes in depth-first order, and sorting happens afterwards.
            // The 100 largest rows shown are therefore the largest among the first 200 found, not
            // among the whole tree.
            CollectMatches(_storageRoot, null, query, matches, 200);

            if (matches.Count == 0)
            {
                StorageSearchResults.Children.Add(new TextBlock
                {
                    Text = "Aucun résultat pour « " + query + " »",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 13,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0xC6, 0xE6, 0xF0)),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 8, 0, 0)
                });
                return;
            }

            // Sort par size desc pour pousser les plus gros en haut
            matches.Sort((a, b) => b.node.Size.CompareTo(a.node.Size));

            // Header compteur
            int topN = Math.Min(100, matches.Count);
            StorageSearchResults.Children.Add(new TextBlock
            {
                Text = matches.Count + (matches.Count > 1 ? " résultats" : " résultat") + (matches.Count > topN ? " (top " + topN + " affichés)" : ""),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 9,
                Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0xC6, 0xE6, 0xF0)),
                Margin = new Thickness(0, 0, 0, 8)
            });

            for (int i = 0; i < topN; i++)
            {
                var m = matches[i];
                StorageSearchResults.Children.Add(BuildSearchResultRow(m.node, m.parent));
            }
        }

        /// <summary>
        /// Walks the tree depth-first, checking each node before its children. Both files and
        /// folders count when their name contains the query, ignoring case. Each hit is stored with
        /// its direct parent, which is null for the root. The walk stops once `acc` holds `max`
        /// entries.
        /// </summary>
        private static void CollectMatches(FolderNode node, FolderNode parent, string query, List<(FolderNode, FolderNode)> acc, int max)
        {
            if (node == null || acc.Count >= max) return;
            if (node.Name != null && node.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                acc.Add((node, parent));
            if (node.Children == null) return;
            foreach (var c in node.Children)
            {
                // Checking before each child stops the walk across siblings at every level, not
                // just the current one.
                if (acc.Count >= max) return;
                CollectMatches(c, node, query, acc, max);
            }
        }

        /// <summary>
        /// The row shows the node's name, path and size. Hovering brightens the border alpha from
        /// 0x28 to 0xB4. A click passes the captured node and parent to `RevealSearchHit`.
        /// </summary>
        private FrameworkElement BuildSearchResultRow(FolderNode node, FolderNode parent)
        {
            var colors = ColorsForNode(node);
            Brush dotBrush = colors.Item2;

            var row = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x28, 0x0C, 0x16, 0x20)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x28, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(0, 0, 0, 4),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var stack = new StackPanel();
            row.Child = stack;

            // Ligne nom + size
            var nameRow = new StackPanel { Orientation = Orientation.Horizontal };
            stack.Children.Add(nameRow);

            nameRow.Children.Add(new Rectangle
            {
                Width = 6, Height = 6, Fill = dotBrush,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            nameRow.Children.Add(new TextBlock
            {
                Text = node.Name,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                FontWeight = node.IsFile ? FontWeights.Normal : FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 220,
                VerticalAlignment = VerticalAlignment.Center
            });

            // Ligne path (tronquée) + size
            var pathText = new TextBlock
            {
                Text = TruncatePath(node.Path ?? "", 50),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 9,
                Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                Margin = new Thickness(12, 1, 0, 1),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            stack.Children.Add(pathText);

            // Folder rows always show the file count, even when it is 0. The tree tooltip shows it
            // only when it is positive.
            var sizeText = new TextBlock
            {
                Text = StorageScanner.FormatBytes(node.Size)
                     + (node.IsFile ? "" : "  ·  " + node.FileCount + " fichiers"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(0xDC, 0xC6, 0xE6, 0xF0)),
                Margin = new Thickness(12, 1, 0, 0)
            };
            stack.Children.Add(sizeText);

            // Hover + click
            row.MouseEnter += (s, e) => row.BorderBrush = new SolidColorBrush(Color.FromArgb(0xB4, 0x22, 0xD3, 0xEE));
            row.MouseLeave += (s, e) => row.BorderBrush = new SolidColorBrush(Color.FromArgb(0x28, 0x22, 0xD3, 0xEE));
            row.MouseLeftButtonUp += (s, e) => RevealSearchHit(node, parent);

            return row;
        }

        /// <summary>Reveal : si dossier → drill-down ; si fichier → drill-down sur le parent + flash sur la tuile.</summary>
        private void RevealSearchHit(FolderNode node, FolderNode parent)
        {
            if (node == null) return;
            if (!node.IsFile && node.Children != null && node.Children.Count > 0)
            {
                // Dossier avec contenu → on drill dedans
                NavigateToNode(node);
                return;
            }
            // Fichier (ou dossier placeholder sans enfants) → drill dans le parent + flash visuel
            if (parent != null)
            {
                NavigateToNode(parent);
                // Called after `NavigateToNode`, so it looks for the tile among the treemap
                // children present once the parent level has been rendered.
                FlashHighlight(node);
            }
        }

        /// <summary>Reconstruit le breadcrumb pour atteindre le node cible, puis re-render.</summary>
        private void NavigateToNode(FolderNode target)
        {
            if (target == null || _storageRoot == null) return;
            var pathChain = new List<FolderNode>();
            if (FindPath(_storageRoot, target, pathChain))
            {
                _storageBreadcrumb.Clear();
                foreach (var n in pathChain) _storageBreadcrumb.Push(n);
                RenderCurrentLevel();
            }
        }

        /// <summary>
        /// A depth-first search with backtracking. `acc` always holds the chain from the root to
        /// `current`, and a failed branch removes its own entry, so on success `acc` is exactly the
        /// path. For example, root→A→B with target B builds [root], then [root, A], then [root, A,
        /// B]. Only folder children are searched, so a file can be found only if it is the starting
        /// node itself.
        /// </summary>
        private static bool FindPath(FolderNode current, FolderNode target, List<FolderNode> acc)
        {
            acc.Add(current);
            if (current == target) return true;
            if (current.Children != null)
                foreach (var c in current.Children) if (!c.IsFile && FindPath(c, target, acc)) return true;
            acc.RemoveAt(acc.Count - 1);
            return false;
        }

        /// <summary>Pulse visuel : halo cyan sur la tuile cible après un reveal.</summary>
        private void FlashHighlight(FolderNode target)
        {
            // Only the first tile whose `Block.Node` is the target is animated. If no tile holds
            // it, the loop ends with no effect.
            foreach (var child in StorageTreemap.Children)
            {
                if (!(child is Border b)) continue;
                if (!(b.Tag is SquarifiedTreemap.Block blk)) continue;
                if (blk.Node != target) continue;

                // Animations : opacity 0.35 → 1 (aller-retour, répété 2x) + DropShadow halo cyan
                var anim = new DoubleAnimation(0.35, 1.0, new Duration(TimeSpan.FromMilliseconds(220)))
                {
                    AutoReverse = true,
                    RepeatBehavior = new RepeatBehavior(2.0)
                };
                b.BeginAnimation(UIElement.OpacityProperty, anim);
                // `ShadowDepth` 0 puts the shadow right under the tile, so the blur shows as an
                // even halo on all edges.
                b.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Color.FromRgb(0x22, 0xD3, 0xEE),
                    BlurRadius = 24, ShadowDepth = 0, Opacity = 0.95
                };
                break;
            }
        }

        /// <summary>Grise les tuiles qui ne matchent pas la recherche courante (ext ET nom).</summary>
        private void ApplySearchHighlight(string query)
        {
            foreach (var child in StorageTreemap.Children)
            {
                if (!(child is Border b)) continue;
                if (!(b.Tag is SquarifiedTreemap.Block block)) continue;

                bool matchSearch = true;
                if (!string.IsNullOrEmpty(query))
                {
                    matchSearch = block.Node.Name != null && block.Node.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0;
                    // A folder whose own name does not match stays bright if a bounded search
                    // finds a matching descendant.
                    if (!matchSearch && !block.Node.IsFile)
                        matchSearch = SubtreeContainsName(block.Node, query, 1000);
                }

                bool matchExt = true;
                if (_activeExtFilter != null)
                {
                    // File extensions are compared ignoring case. For folders the result depends
                    // on `ExtensionsRecursive.Contains`, which follows that collection's own
                    // comparison.
                    matchExt = (block.Node.IsFile && string.Equals(block.Node.Extension, _activeExtFilter, StringComparison.OrdinalIgnoreCase))
                              || (!block.Node.IsFile && block.Node.ExtensionsRecursive != null &&
                                  block.Node.ExtensionsRecursive.Contains(_activeExtFilter));
                }

                bool match = matchSearch && matchExt;
                b.Opacity = match ? (block.IsAggregatedOthers ? 0.45 : 1.0) : 0.12;
            }
        }

        /// <summary>Recursion bornée : retourne vrai si le sous-arbre contient un fichier/dossier dont le nom matche.</summary>
        private static bool SubtreeContainsName(FolderNode node, string query, int budget)
        {
            if (node == null || budget <= 0) return false;
            if (node.Name != null && node.Name.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (node.Children == null) return false;
            int remaining = budget - 1;
            foreach (var c in node.Children)
            {
                if (SubtreeContainsName(c, query, remaining--)) return true;
                if (remaining <= 0) return false;
            }
            return false;
        }

        // ─── Overlay button handlers ───
        private void BtnStorageBack_Click(object sender, RoutedEventArgs e)
        {
            // Going back pops one level but never removes the root.
            if (_storageBreadcrumb.Count <= 1) return;
            _storageBreadcrumb.Pop();
            RenderCurrentLevel();
        }

        private void UpdateBreadcrumb()
        {
            // The back button is disabled and dimmed at the root level.
            BtnStorageBack.IsEnabled = _storageBreadcrumb.Count > 1;
            BtnStorageBack.Opacity = _storageBreadcrumb.Count > 1 ? 1.0 : 0.35;

            StorageBreadcrumb.Children.Clear();
            var crumbs = _storageBreadcrumb.Reverse().ToList(); // Stack → ordre root→courant
            for (int i = 0; i < crumbs.Count; i++)
            {
                var crumb = crumbs[i];
                bool isLast = i == crumbs.Count - 1;

                // A crumb with an empty `Name` shows its `Path`. The last crumb is the current
                // level: it is cyan and has an arrow cursor. Earlier crumbs use a hand cursor.
                var lbl = new TextBlock
                {
                    Text = string.IsNullOrEmpty(crumb.Name) ? crumb.Path : crumb.Name,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 11,
                    Foreground = new SolidColorBrush(isLast ? Color.FromRgb(0x22, 0xD3, 0xEE) : Color.FromArgb(0xB4, 0xC6, 0xE6, 0xF0)),
                    Cursor = isLast ? System.Windows.Input.Cursors.Arrow : System.Windows.Input.Cursors.Hand,
                    VerticalAlignment = VerticalAlignment.Center
                };

                if (!isLast)
                {
                    var captured = crumb;
                    // Clicking an earlier crumb pops the stack back to that folder through
                    // `BackTo`.
                    lbl.MouseLeftButtonUp += (s, e) => BackTo(captured);
                }
                StorageBreadcrumb.Children.Add(lbl);

                if (!isLast)
                {
                    StorageBreadcrumb.Children.Add(new TextBlock
                    {
                        Text = "  ›  ",
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 11,
                        Foreground = new SolidColorBrush(Color.FromArgb(0x78, 0xC6, 0xE6, 0xF0)),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                }
            }
        }

        /// <summary>
        /// The progress panel and the body content replace each other; they are never visible
        /// together.
        /// </summary>
        private void ShowScanProgressUI(bool show)
        {
            StorageScanProgress.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            StorageBodyContent.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }

        // ─── Actions handlers ───
        private void BtnStorageClean_Click(object sender, RoutedEventArgs e)
        {
            // The action runs only if `ShowConfirmDialog` returns true. It then runs synchronously
            // on the UI thread before its result is shown as a toast.
            ConfirmAction(
                title: "Vider les fichiers temporaires",
                message: "Supprime les fichiers Temp Windows et utilisateur de plus de 7 jours.\n\nAucun fichier personnel ne sera touché.",
                onConfirm: () =>
                {
                    var result = StorageActions.CleanTempFiles();
                    ShowStorageActionResult(result);
                });
        }

        private void BtnStorageRecycle_Click(object sender, RoutedEventArgs e)
        {
            ConfirmAction(
                title: "Vider la corbeille",
                message: "Vide définitivement la corbeille Windows. Les fichiers ne seront plus récupérables.",
                onConfirm: () =>
                {
                    var result = StorageActions.EmptyRecycleBin();
                    ShowStorageActionResult(result);
                });
        }

        private void BtnStorageRescan_Click(object sender, RoutedEventArgs e)
        {
            // The rescan targets the drive holding the system directory, or "C:\\" if
            // `GetPathRoot` returns null. Both views are cleared and the progress panel shown
            // before `StartScan` begins.
            var root = System.IO.Path.GetPathRoot(System.Environment.SystemDirectory) ?? "C:\\";
            StorageTreemap.Children.Clear();
            StorageTreeView.Items.Clear();
            ShowScanProgressUI(true);
            StartScan(root);
        }

        private void BtnCloseStorage_Click(object sender, RoutedEventArgs e)
        {
            CloseStorageVisualizer();
        }

        internal void CloseStorageVisualizer()
        {
            // Cancels a scan still running. Any exception from `Cancel`, such as one from a source
            // already disposed, is ignored so closing still goes ahead.
            if (_storageScanCts != null) {
                try { _storageScanCts.Cancel(); } catch { }
            }
            // The fade starts from the overlay's current opacity, so closing partway through a
            // fade-in does not jump. The content is cleared and `TopChrome` restored only when the
            // fade completes, so the content stays visible while it fades.
            var fade = new DoubleAnimation(StorageOverlay.Opacity, 0, new Duration(TimeSpan.FromMilliseconds(180)));
            fade.Completed += (s, e) => {
                StorageOverlay.Visibility = Visibility.Collapsed;
                StorageTreemap.Children.Clear();
                StorageTreeView.Items.Clear();
                TopChrome.Visibility = Visibility.Visible;
            };
            StorageOverlay.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        private void ConfirmAction(string title, string message, Action onConfirm)
        {
            // The third argument is the confirm button's label. `onConfirm` runs only when the
            // dialog returns true.
            if (ShowConfirmDialog(title, message, "Confirmer")) {
                onConfirm?.Invoke();
            }
        }

        private void ShowStorageActionResult(StorageActions.ActionResult result)
        {
            StorageActionToast.Text = result.Message ?? "";
            // Cyan marks success and amber marks failure.
            StorageActionToast.Foreground = new SolidColorBrush(result.Success ? Color.FromRgb(0x22, 0xD3, 0xEE) : Color.FromRgb(0xF5, 0x9E, 0x0B));
            StorageActionToast.Visibility = Visibility.Visible;
            var fadeIn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(180)));

            // The fade-out is started from the fade-in's `Completed` handler and waits 4 s before
            // running, so the toast fades in over 0.18 s, holds for 4 s, then fades over 0.22 s
            // before being collapsed.
            var fadeOut = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(220))) { BeginTime = TimeSpan.FromSeconds(4) };
            fadeOut.Completed += (s, e) => StorageActionToast.Visibility = Visibility.Collapsed;
            fadeIn.Completed += (s, e) => StorageActionToast.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            StorageActionToast.BeginAnimation(UIElement.OpacityProperty, fadeIn);
        }
    }
}

/*
 * Drives the storage view for the folder on top of the breadcrumb stack and keeps its panels in
 * step. RenderCurrentLevel redraws the treemap, lazy tree, extension legend and header stats from
 * one node; the legend is always built from the scan root. Treemap blocks and tree items drill
 * down on a click or double-click, and treemap blocks also carry a context menu to open,
 * uninstall, recycle or inspect a path. A successful recycle edits the scanned tree in place,
 * subtracting the removed size and file count up the ancestor chain, then redraws. Tree children
 * are built only when a node is expanded, and aggregated-only folders are scanned from disk at
 * that moment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Re-rend le breadcrumb + treemap + tree + légende + stats header au niveau courant (tête de stack).
        /// </summary>
        private void RenderCurrentLevel()
        {
            // The breadcrumb is a stack whose top is the level on display; with nothing pushed yet
            // there is no level to draw.
            if (_storageBreadcrumb.Count == 0) return;
            var current = _storageBreadcrumb.Peek();
            UpdateBreadcrumb();
            BuildTreemap(current);
            BuildTreeView(current);
            // La légende porte sur le dossier racine du scan (compte tout, peu importe le niveau).
            BuildLegend(_storageRoot);
            // Runs after BuildLegend so the filter is reapplied to the freshly built views.
            ApplyExtFilter(_activeExtFilter);
            StorageHeaderTotal.Text = StorageScanner.FormatBytes(current.Size);
            // CountFolders counts every folder below this level, not only direct children, while
            // FileCount comes from the node as stored.
            int folderCount = CountFolders(current);
            int fileCount = current.FileCount;
            // Counts above one take the plural, so 0 and 1 both read as singular.
            StorageHeaderStats.Text = folderCount.ToString() + (folderCount > 1 ? " dossiers" : " dossier") +
                                      "  ·  " + fileCount.ToString() + (fileCount > 1 ? " fichiers" : " fichier");

            // DriveInfo sur le disque du scan.
            try
            {
                // The drive comes from the scan root, not the current level. It falls back to the
                // root of the system directory, and then to C:\ if neither yields one.
                string root = System.IO.Path.GetPathRoot(_storageRoot?.Path ?? "") ?? System.IO.Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
                var drive = new DriveInfo(root);
                long free = drive.AvailableFreeSpace;
                long total = drive.TotalSize;
                // Used space is derived as total minus the space available to the current user.
                long used = total - free;
                StorageHeaderDrive.Text = "Disque " + root.TrimEnd('\\') + "  ·  " + StorageScanner.FormatBytes(used) +
                    " utilisés / " + StorageScanner.FormatBytes(total) + "  ·  " + StorageScanner.FormatBytes(free) + " libres";
            }
            catch
            {
                // Any failure to read the drive (bad root, drive not ready) leaves the drive line
                // blank instead of breaking the render.
                StorageHeaderDrive.Text = "";
            }
        }

        /// <summary>
        /// Légende : cumule la taille par extension dans tout l'arbre du scan, affiche les 10 plus grosses,
        /// chaque chip sert à filtrer (Tout / .mp4 / .log etc.).
        /// </summary>
        private void BuildLegend(StorageScanner.FolderNode root)
        {
            // Cleared first so a call with a null root or no extensions leaves an empty legend,
            // not stale chips.
            StorageLegend.Children.Clear();
            if (root == null) return;
            // Keys compare case-insensitively, so ".MP4" and ".mp4" add into one total.
            var totals = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            CollectExtTotals(root, totals);
            if (totals.Count == 0) return;

            // Only the ten largest extensions get a chip; smaller ones still count toward the
            // "Tout" total.
            var sorted = totals.OrderByDescending(kv => kv.Value).Take(10).ToList();
            // Chip "Tout"
            StorageLegend.Children.Add(BuildLegendChip(null, "Tout", 0, totals.Values.Sum()));
            foreach (var kv in sorted)
                StorageLegend.Children.Add(BuildLegendChip(kv.Key, kv.Key, kv.Value, totals.Values.Sum()));
        }

        /// <summary>
        /// Walks the whole subtree depth-first and adds each file's size to its extension's total;
        /// folders only pass the walk on, and files without an extension are skipped.
        /// </summary>
        private static void CollectExtTotals(StorageScanner.FolderNode node, Dictionary<string, long> acc)
        {
            if (node == null) return;
            if (node.IsFile && !string.IsNullOrEmpty(node.Extension))
            {
                if (acc.TryGetValue(node.Extension, out var s)) acc[node.Extension] = s + node.Size;
                else acc[node.Extension] = node.Size;
            }
            if (node.Children != null)
                foreach (var c in node.Children) CollectExtTotals(c, acc);
        }

        /// <summary>
        /// Builds one legend chip: extension colours when active, a neutral look otherwise; the dot
        /// always keeps the extension colour. The click toggles the shared _activeExtFilter.
        /// </summary>
        private FrameworkElement BuildLegendChip(string ext, string label, long size, long total)
        {
            Brush bg, border;
            // A null or empty extension means the "Tout" chip, which uses a fixed colour pair
            // instead of ColorsForExtension.
            if (!string.IsNullOrEmpty(ext))
            {
                (bg, border) = ColorsForExtension(ext);
            }
            else
            {
                bg = new SolidColorBrush(Color.FromArgb(0x3C, 0x22, 0xD3, 0xEE));
                border = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE));
            }

            // "Tout" is active when no filter is set; an extension chip is active when it matches
            // the filter, ignoring case.
            bool isActive = (_activeExtFilter == null && ext == null)
                         || (_activeExtFilter != null && string.Equals(_activeExtFilter, ext, StringComparison.OrdinalIgnoreCase));
            var b2 = new Border
            {
                Background = isActive ? bg : new SolidColorBrush(Color.FromArgb(0x28, 0x0C, 0x16, 0x20)),
                BorderBrush = isActive ? border : new SolidColorBrush(Color.FromArgb(0x3C, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                Padding = new Thickness(8, 4, 8, 4),
                Margin = new Thickness(0, 0, 6, 6),
                Cursor = Cursors.Hand
            };
            var sp = new StackPanel { Orientation = Orientation.Horizontal };
            b2.Child = sp;
            var dot = new Rectangle
            {
                Width = 8, Height = 8, Fill = border,
                Margin = new Thickness(0, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            sp.Children.Add(dot);
            sp.Children.Add(new TextBlock
            {
                Text = label,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10, FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                VerticalAlignment = VerticalAlignment.Center
            });
            // Size text only appears for a positive size, which keeps it off the "Tout" chip.
            if (size > 0)
            {
                sp.Children.Add(new TextBlock
                {
                    Text = "  " + StorageScanner.FormatBytes(size),
                    FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0xC6, 0xE6, 0xF0)),
                    VerticalAlignment = VerticalAlignment.Center
                });
            }

            b2.MouseLeftButtonUp += (s, e) =>
            {
                // Clicking "Tout" or the chip already active clears the filter; any other chip
                // selects its extension. Example: filter ".log", clicking ".log" gives null,
                // clicking ".mp4" gives ".mp4".
                _activeExtFilter = (ext == null || string.Equals(ext, _activeExtFilter, StringComparison.OrdinalIgnoreCase)) ? null : ext;
                // The legend is rebuilt so each chip recomputes its active look from the new
                // filter.
                BuildLegend(_storageRoot);
                ApplyExtFilter(_activeExtFilter);
            };
            return b2;
        }

        private void ApplyExtFilter(string ext)
        {
            // Reapplies the current search highlight; the ext argument is not read here.
            ApplySearchHighlight(_activeSearch);
        }

        private static int CountFolders(StorageScanner.FolderNode node)
        {
            if (node == null || node.Children == null) return 0;
            int n = 0;
            // Only non-file children count, and each adds its own folder count. Example: a level
            // holding folder A (containing folder B and a file) plus a file counts 2.
            foreach (var c in node.Children) if (!c.IsFile) { n++; n += CountFolders(c); }
            return n;
        }

        private void BuildTreemap(StorageScanner.FolderNode parent)
        {
            // Cleared first so every exit path, including the wait for measurement, leaves no
            // stale blocks.
            StorageTreemap.Children.Clear();
            if (parent == null || parent.Children == null || parent.Children.Count == 0)
            {
                ShowEmptyTreemap();
                return;
            }
            double w = StorageTreemap.ActualWidth;
            double h = StorageTreemap.ActualHeight;
            // Premier rendu peut arriver avant que le canvas soit mesuré.
            if (w < 10 || h < 10)
            {
                // Removing before adding keeps one subscription when several renders happen before
                // the canvas has a size.
                StorageTreemap.SizeChanged -= OnTreemapSizeChanged;
                StorageTreemap.SizeChanged += OnTreemapSizeChanged;
                return;
            }

            // Squarified treemap.
            var blocks = SquarifiedTreemap.Layout(parent.Children, new Rect(0, 0, w, h), 64);
            // Each block from the layout becomes one absolutely placed element on the canvas.
            foreach (var block in blocks)
            {
                StorageTreemap.Children.Add(CreateBlockVisual(block));
            }
        }

        private void OnTreemapSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rebuilds from the current stack top instead of a captured node, so the level shown
            // is the latest one.
            if (_storageBreadcrumb.Count == 0) return;
            if (StorageTreemap.ActualWidth < 10 || StorageTreemap.ActualHeight < 10) return;
            // Unsubscribes only once the canvas is big enough, so tiny intermediate sizes keep the
            // handler waiting.
            StorageTreemap.SizeChanged -= OnTreemapSizeChanged;
            BuildTreemap(_storageBreadcrumb.Peek());
        }

        /// <summary>
        /// Turns one layout block into a cushion-shaded Border placed at the block's bounds. An
        /// aggregated "others" block is dimmed to 0.45 opacity and gets no click or context menu.
        /// </summary>
        private FrameworkElement CreateBlockVisual(SquarifiedTreemap.Block block)
        {
            var (bg, accent) = ColorsForNode(block.Node);
            double opacity = block.IsAggregatedOthers ? 0.45 : 1.0;
            var gradatedBg = BuildCushionBrush(bg);
            var border = new Border
            {
                Width = block.Bounds.Width,
                Height = block.Bounds.Height,
                Background = gradatedBg,
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x78, 0x04, 0x07, 0x0D)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                Cursor = block.IsAggregatedOthers ? Cursors.Arrow : Cursors.Hand,
                Tag = block,
                Opacity = opacity,
                ToolTip = BuildBlockTooltip(block)
            };

            // Canvas places children by these attached properties, so the Border's own position
            // comes only from the block bounds.
            Canvas.SetLeft(border, block.Bounds.X);
            Canvas.SetTop(border, block.Bounds.Y);

            var overlay = new Grid();
            border.Child = overlay;

            // Rail de 3 px à gauche du block
            var accentRail = new Rectangle
            {
                Width = 3,
                Fill = accent,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Stretch
            };
            overlay.Children.Add(accentRail);

            // Si le block a la place, afficher nom + taille.
            if (block.Bounds.Width >= 90 && block.Bounds.Height >= 38)
            {
                var stack = new StackPanel { Margin = new Thickness(10, 8, 10, 8), VerticalAlignment = VerticalAlignment.Top };
                stack.Children.Add(new TextBlock
                {
                    Text = block.Node.Name.ToUpperInvariant(),
                    FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 11, FontWeight = FontWeights.SemiBold,
                    Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });
                stack.Children.Add(new TextBlock
                {
                    Text = StorageScanner.FormatBytes(block.Node.Size),
                    FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    Margin = new Thickness(0, 2, 0, 0),
                    Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0xC6, 0xE6, 0xF0))
                });
                overlay.Children.Add(stack);
            }

            // Hover effect : border brightens + drop shadow
            border.MouseEnter += (s, e) =>
            {
                // Hover swaps in a brighter border and a glow; MouseLeave puts back the same
                // border brush used at creation and drops the effect.
                border.BorderBrush = new SolidColorBrush(Color.FromArgb(0xDC, 0x22, 0xD3, 0xEE));
                border.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = Color.FromRgb(0x22, 0xD3, 0xEE),
                    BlurRadius = 16, ShadowDepth = 0, Opacity = 0.8
                };
            };
            border.MouseLeave += (s, e) =>
            {
                border.BorderBrush = new SolidColorBrush(Color.FromArgb(0x78, 0x04, 0x07, 0x0D));
                border.Effect = null;
            };

            // Drill-down sur dossier ; rien sur fichier ni sur le bloc "Autres".
            if (!block.IsAggregatedOthers)
            {
                border.MouseLeftButtonUp += (s, e) =>
                {
                    // Files have nothing to drill into, so the click does nothing for them.
                    if (block.Node.IsFile) return;
                    DrillInto(block.Node);
                };
                // Menu contextuel (clic droit)
                border.ContextMenu = BuildNodeContextMenu(block.Node);
            }

            return border;
        }

        // ─── CONTEXT MENU ─────────────────────────────────────────────

        private ContextMenu BuildNodeContextMenu(StorageScanner.FolderNode node)
        {
            // A node without a path gets no menu, since every entry acts on the path.
            if (string.IsNullOrEmpty(node.Path)) return null;
            var menu = new ContextMenu
            {
                Background = new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x50, 0x22, 0xD3, 0xEE)),
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13
            };
            // Files get the "open location" wording because OpenInExplorer selects them inside
            // their parent folder.
            menu.Items.Add(BuildMenuItem(node.IsFile ? "Ouvrir l'emplacement (Explorateur)" : "Ouvrir dans l'Explorateur", () => OpenInExplorer(node)));
            menu.Items.Add(new Separator());
            // The uninstall entry only appears for folders whose path looks like an install
            // location; it opens the system apps page, not an uninstaller for this folder.
            if (LooksLikeInstalledApp(node))
            {
                menu.Items.Add(BuildMenuItem("Désinstaller (Réglages → Applications)", () => OpenAppsAndFeatures()));
                menu.Items.Add(new Separator());
            }
            menu.Items.Add(BuildMenuItem("Envoyer à la corbeille", () => DeleteToRecycleBin(node)));
            menu.Items.Add(new Separator());
            menu.Items.Add(BuildMenuItem("Propriétés Windows", () => ShowWindowsProperties(node)));
            return menu;
        }

        /// <summary>
        /// Matches on lowercased path substrings, so case does not matter. Example: "C:\Program
        /// Files (x86)\Foo" lowercases to a string containing "\program files" and matches. Files
        /// and empty paths never match.
        /// </summary>
        private static bool LooksLikeInstalledApp(StorageScanner.FolderNode node)
        {
            if (node == null || node.IsFile || string.IsNullOrEmpty(node.Path)) return false;
            string p = node.Path.ToLowerInvariant();
            return p.Contains("\\program files")
                || p.Contains("\\appdata\\local\\programs")
                || p.Contains("\\appdata\\roaming\\")
                || p.Contains("\\steamapps\\common\\");
        }

        private void OpenAppsAndFeatures()
        {
            try
            {
                // The settings URI needs shell execute to be resolved by the OS; failures are
                // reported in the status area instead of thrown.
                Process.Start(new ProcessStartInfo("ms-settings:appsfeatures") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ShowStorageActionResult(new StorageActions.ActionResult { Success = false, Message = "Échec : " + ex.Message });
            }
        }

        private System.Windows.Controls.MenuItem BuildMenuItem(string header, Action onClick)
        {
            var mi = new System.Windows.Controls.MenuItem
            {
                Header = header,
                Background = new SolidColorBrush(Color.FromRgb(0x07, 0x0E, 0x16)),
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF))
            };
            // The action runs directly on the UI thread from the Click event.
            mi.Click += (s, e) => onClick();
            return mi;
        }

        private void OpenInExplorer(StorageScanner.FolderNode node)
        {
            try
            {
                if (node.IsFile)
                {
                    // The /select switch opens the parent folder with the file highlighted; the
                    // path is quoted so spaces survive argument parsing.
                    Process.Start(new ProcessStartInfo("explorer.exe", "/select,\"" + node.Path + "\"") { UseShellExecute = true });
                }
                else
                {
                    Process.Start(new ProcessStartInfo("explorer.exe", "\"" + node.Path + "\"") { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                ShowStorageActionResult(new StorageActions.ActionResult { Success = false, Message = "Impossible d'ouvrir : " + ex.Message });
            }
        }

        /// <summary>
        /// Asks for confirmation, then sends the node's path to the recycle bin through the shell,
        /// and on success removes the node from the scanned tree and redraws.
        /// </summary>
        private void DeleteToRecycleBin(StorageScanner.FolderNode node)
        {
            string what = node.IsFile ? "ce fichier" : "ce dossier (et tout son contenu)";
            string title = node.IsFile ? "Supprimer le fichier" : "Supprimer le dossier";
            string body = "Envoyer " + what + " à la corbeille ?\n\n" + node.Path +
                          "\n\nTaille : " + StorageScanner.FormatBytes(node.Size) +
                          "\n\nTu pourras le récupérer depuis la corbeille tant que celle-ci n'est pas vidée.";
            bool confirmed = ShowConfirmDialog(title, body, "Envoyer à la corbeille", null, true);
            if (!confirmed) return;

            // Tracked outside the try so the finally block can free the native buffer on every
            // exit, early returns included.
            IntPtr pathList = IntPtr.Zero;
            try
            {
                // The shell file operation reads pFrom as a list of paths ended by a double null,
                // hence this special buffer.
                pathList = NativeMethods.AllocDoubleNullTerminated(node.Path);
                if (pathList == IntPtr.Zero)
                {
                    ShowStorageActionResult(new StorageActions.ActionResult { Success = false, Message = "Chemin invalide." });
                    return;
                }
                var op = new NativeMethods.SHFILEOPSTRUCT
                {
                    hwnd = IntPtr.Zero,
                    wFunc = 3,      // FO_DELETE
                    pFrom = pathList,
                    pTo = IntPtr.Zero,
                    fFlags = 0x50   // FOF_ALLOWUNDO | FOF_NOCONFIRMATION
                };
                int rc = NativeMethods.SHFileOperation(ref op);
                // A non-zero code or an abort flag counts as failure, and the tree is left
                // untouched so it still matches the disk.
                if (rc != 0 || op.fAnyOperationsAborted)
                {
                    ShowStorageActionResult(new StorageActions.ActionResult { Success = false, Message = "Suppression échouée ou annulée (code " + rc + ")." });
                    return;
                }
                // The node is removed before the redraw so sizes and counts on screen drop at once
                // without rescanning.
                RemoveNodeFromTree(node);
                RenderCurrentLevel();
                // Reading node.Size after removal is fine: only the ancestors' sizes are changed,
                // not the removed node's own.
                ShowStorageActionResult(new StorageActions.ActionResult { Success = true, Message = StorageScanner.FormatBytes(node.Size) + " envoyés à la corbeille.", FreedBytes = node.Size });
            }
            catch (Exception ex)
            {
                ShowStorageActionResult(new StorageActions.ActionResult { Success = false, Message = "Erreur : " + ex.Message });
            }
            finally
            {
                if (pathList != IntPtr.Zero) Marshal.FreeHGlobal(pathList);
            }
        }

        /// <summary>Retire un node de l'arbre et corrige les Size et FileCount du parent. Met à jour _storageRoot en cascade.</summary>
        private void RemoveNodeFromTree(StorageScanner.FolderNode target)
        {
            if (_storageRoot == null || target == null) return;
            RemoveNodeRecursive(_storageRoot, target);
        }

        /// <summary>
        /// Finds target by reference with a depth-first search. Its direct parent removes it, and
        /// every ancestor on the way back up subtracts its size and file count. Example: root 100,
        /// A 60, target 20 inside A gives A 40 and root 80.
        /// </summary>
        private static bool RemoveNodeRecursive(StorageScanner.FolderNode parent, StorageScanner.FolderNode target)
        {
            if (parent.Children == null) return false;
            for (int i = 0; i < parent.Children.Count; i++)
            {
                if (ReferenceEquals(parent.Children[i], target))
                {
                    parent.Size -= target.Size;
                    // Both size and file count are clamped so a mismatch between parent and child
                    // totals never goes negative.
                    if (parent.Size < 0) parent.Size = 0;
                    parent.FileCount = Math.Max(0, parent.FileCount - target.FileCount);
                    parent.Children.RemoveAt(i);
                    return true;
                }
                // A true result from the subtree means target sat below this child, so this level
                // adjusts its totals too and stops searching.
                if (RemoveNodeRecursive(parent.Children[i], target))
                {
                    parent.Size -= target.Size;
                    if (parent.Size < 0) parent.Size = 0;
                    parent.FileCount = Math.Max(0, parent.FileCount - target.FileCount);
                    return true;
                }
            }
            return false;
        }

        private void ShowWindowsProperties(StorageScanner.FolderNode node)
        {
            try { NativeMethods.SHObjectProperties(IntPtr.Zero, 2 /* SHOP_FILEPATH */, node.Path, null); }
            catch (Exception ex) { ShowStorageActionResult(new StorageActions.ActionResult { Success = false, Message = "Impossible : " + ex.Message }); }
        }

        /// <summary>
        /// Builds a multi-line tooltip: name, kind, size with percentages, file count for folders,
        /// and a shortened path.
        /// </summary>
        private string BuildBlockTooltip(SquarifiedTreemap.Block block)
        {
            var n = block.Node;
            string sizeStr = StorageScanner.FormatBytes(n.Size);
            // The aggregated block stands for many small items, so it only gets its name, size and
            // a note.
            if (block.IsAggregatedOthers)
                return n.Name + "\n" + sizeStr + "\n(petits éléments regroupés)";
            string kind;
            if (n.IsFile)
                kind = string.IsNullOrEmpty(n.Extension) ? "Fichier" : "Fichier " + n.Extension;
            else
            {
                kind = StorageScanner.CategoryLabel(n.Category);
                // For a folder, Extension is shown as its majority extension beside the category
                // label.
                if (!string.IsNullOrEmpty(n.Extension)) kind += " · " + n.Extension + " majoritaire";
            }
            // Pourcentage vs dossier courant (parent direct visible) si disponible
            var parent = _storageBreadcrumb.Count > 0 ? _storageBreadcrumb.Peek() : null;
            var root = _storageRoot;
            // Percent of the current level. Example: 250 bytes in a 1000-byte level gives "25.0%
            // du dossier". A zero-size level shows no percent.
            string pct = parent != null && parent.Size > 0 ? "  (" + (n.Size * 100.0 / parent.Size).ToString("0.0") + "% du dossier)" : "";
            // The whole-scan percent is left out when the current level is the scan root, since it
            // would repeat the first one.
            string spct = root != null && root.Size > 0 && !ReferenceEquals(root, parent) ? "  (" + (n.Size * 100.0 / root.Size).ToString("0.0") + "% du disque scanné)" : "";
            string fileCountStr = (!n.IsFile && n.FileCount > 0) ? ("\n" + n.FileCount.ToString() + (n.FileCount > 1 ? " fichiers" : " fichier")) : "";
            string pathShort = string.IsNullOrEmpty(n.Path) ? "" : ("\n" + TruncatePath(n.Path, 70));
            return n.Name + "\n" + kind + "\n" + sizeStr + pct + (spct.Length == 0 ? "" : spct) + fileCountStr + pathShort;
        }

        private void ShowEmptyTreemap()
        {
            var tb = new TextBlock
            {
                Text = "Ce dossier est vide ou n'a pas pu être lu.",
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0xC6, 0xE6, 0xF0)),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Canvas ignores the alignment properties above, so these fixed offsets from the
            // canvas centre position the message.
            Canvas.SetLeft(tb, StorageTreemap.ActualWidth / 2 - 120);
            Canvas.SetTop(tb, StorageTreemap.ActualHeight / 2 - 8);
            StorageTreemap.Children.Add(tb);
        }

        private void BuildTreeView(StorageScanner.FolderNode parent)
        {
            StorageTreeView.Items.Clear();
            if (parent == null) return;
            // The root item gets its own size as parentTotal, since it is measured against itself.
            var rootItem = BuildTreeItem(parent, parent.Size, isRoot: true);
            StorageTreeView.Items.Add(rootItem);
            // Set after the item is in the tree so the lazy Expanded handler runs and fills the
            // first level.
            rootItem.IsExpanded = true;
        }

        private TreeViewItem BuildTreeItem(StorageScanner.FolderNode node, long parentTotal, bool isRoot)
        {
            var item = new TreeViewItem
            {
                Header = BuildTreeItemHeader(node, parentTotal, isRoot),
                Tag = node,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF))
            };
            // Lazy-load : on ajoute un placeholder to déclenche l'expand event.
            if (node.Children != null && (node.Children.Count > 0 || node.ChildrenAggregatedOnly))
            {
                // A null placeholder makes the expander arrow show without building children;
                // OnTreeItemExpandedLazy replaces it on first expand.
                item.Items.Add(null);
                item.Expanded += OnTreeItemExpandedLazy;
            }
            // double-clic sur dossier → drill-down dans le treemap
            item.PreviewMouseDoubleClick += (s, e) =>
            {
                // Every enclosing item raises the event too, outermost first: only the clicked
                // item, which the first click selected, drills down.
                var src = s as TreeViewItem;
                // Returns early for the outer items raising the same event, as the existing
                // comment describes.
                if (src == null || !src.IsSelected) return;
                var n = src.Tag as StorageScanner.FolderNode;
                if (n != null && !n.IsFile)
                {
                    DrillInto(n);
                    // Marking it handled stops the double-click from also toggling the item's
                    // expansion.
                    e.Handled = true;
                }
            };
            return item;
        }

        /// <summary>
        /// Builds an item's children on first expand. Expanded bubbles, so ancestors also get the
        /// event from a child's expand; the placeholder check makes them return at once.
        /// </summary>
        private void OnTreeItemExpandedLazy(object sender, RoutedEventArgs e)
        {
            var item = sender as TreeViewItem;
            if (item == null) return;
            // Only an item still holding its single null placeholder is loaded; anything else has
            // been built already.
            if (item.Items.Count != 1 || item.Items[0] != null) return; // déjà chargé
            // The placeholder is cleared before the null-node checks, so an item that fails them
            // ends up empty and is not retried.
            item.Items.Clear();
            var node = item.Tag as StorageScanner.FolderNode;
            if (node == null) return;
            if (node.Children == null) return;        // pas de sous-niveau réellement
            if (node.ChildrenAggregatedOnly && !string.IsNullOrEmpty(node.Path) && !node.IsFile)
            {
                // Chargement à la demande (Files + Folders bruts sous ce dossier).
                node.Children = StorageScanner.ScanChildren(node.Path, System.Threading.CancellationToken.None);
                // Clearing the flag stops a later expand of a rebuilt item for this node from
                // scanning the disk again.
                node.ChildrenAggregatedOnly = false;
            }
            long parentTotal = node.Size;
            // Cap 50 enfants pour préserver les perfs.
            foreach (var child in node.Children.Where(c => c.Size > 0).OrderByDescending(c => c.Size).Take(50).ToList())
            {
                item.Items.Add(BuildTreeItem(child, parentTotal, isRoot: false));
            }
        }
    }
}

/*
 * Builds the WPF elements for the PC history drawer and the Pre-buy power report overlay in code,
 * and handles the actions they raise. History rows map a 0–100 score, or a negative "no score", to
 * a bar, a colour and a text. Rename and delete call PcHistoryService, reset the shared
 * _historyRenaming and _historyExpanded state, then rebuild or reload the list. The report path
 * scores _sysInfo through BenchmarkService, fills PowerReportBody, and shows the overlay. Export
 * then renders that same body at double resolution to a PNG under Pictures and puts the image on
 * the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        // ═══════════════════════════════════════════════════════════
        //  PC HISTORY DRAWER
        //  Inline rename + delete, per-component health rows, mini bar chart.
        // ═══════════════════════════════════════════════════════════
        private UIElement BuildBarRow(string label, int score)
        {
            // Maps the score to the filled fraction of the bar, so 78 gives 0.78. A negative score
            // means "no data" and still gets a 5% sliver, so the row keeps a visible stub instead
            // of an empty track.
            double frac = score >= 0 ? score / 100.0 : 0.05;
            // Negative scores come back grey from ScoreColorHistory. The fill and the value text
            // below also drop to a faint alpha for that case.
            var c = ScoreColorHistory(score);
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 7) };
            // The three columns are a fixed 100px label, a star-sized bar that takes the remaining
            // width, and a fixed 32px numeric value.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
            // Uses the same theme font as the rest of DiagHub — JetBrains Mono
            // here would read as foreign inside the otherwise Inter-typed drawer.
            grid.Children.Add(new TextBlock {
                Text = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(160, 197, 242, 251)),
                VerticalAlignment = VerticalAlignment.Center,
            });

            // The track grid holds the background Border and the fill grid in the same cell, so
            // the fill is drawn on top of the full-width background.
            var track = new Grid { Height = 6, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            track.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(3),
                Background = new SolidColorBrush(Color.FromArgb(25, 197, 242, 251)),
            });
            // The fill width comes from two star columns weighted frac and 1 − frac. For a score
            // of 78 that is 0.78* and 0.22*, so the bar scales with the drawer width without
            // measuring anything. The fill Border sits in column 0 by default.
            var fillGrid = new Grid();
            fillGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(frac, GridUnitType.Star) });
            fillGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.0 - frac, GridUnitType.Star) });
            // The right-hand corners are squared off unless the score reaches 100. A partial bar
            // therefore ends in a flat edge, and only a full bar is rounded at both ends like the
            // track.
            fillGrid.Children.Add(new Border
            {
                CornerRadius = new CornerRadius(3, score < 100 ? 0 : 3, score < 100 ? 0 : 3, 3),
                Background = new SolidColorBrush(Color.FromArgb(score >= 0 ? (byte)180 : (byte)40, c.R, c.G, c.B)),
            });
            track.Children.Add(fillGrid);
            Grid.SetColumn(track, 1);
            grid.Children.Add(track);

            // Prints the numeric score, or an em dash for a negative score.
            var val = new TextBlock
            {
                Text = score >= 0 ? score.ToString() : "—",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromArgb(score >= 0 ? (byte)185 : (byte)55, c.R, c.G, c.B)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(val, 2);
            grid.Children.Add(val);
            return grid;
        }

        /// <summary>
        /// Builds a heading row with the title on the left and the scan timestamp right-aligned in
        /// an auto-sized column.
        /// </summary>
        private UIElement BuildSectionTitle(string title, DateTime scanDate, bool fr)
        {
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 10) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
            grid.Children.Add(new TextBlock
            {
                Text = title,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12, FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
            });
            // French puts the day first ("22 May 14:30" style) and English puts the month first.
            // Neither format includes the year.
            var dt = new TextBlock
            {
                Text = scanDate.ToString(fr ? "dd MMM HH:mm" : "MMM dd HH:mm"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(80, 197, 242, 251)),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(dt, 1);
            grid.Children.Add(dt);
            return grid;
        }

        /// <summary>
        /// Any missingMode other than "health" falls through to the PERFORMANCE message. The caller
        /// chooses the grid column through col, since the border only sets Grid.Column and does not
        /// add itself to a parent.
        /// </summary>
        private UIElement BuildRescanHint(bool fr, string missingMode, int col)
        {
            string msg = missingMode == "health"
                ? (fr ? "Relancer en mode\nEtat de sante\npour completer." : "Rescan in\nHealth mode\nto complete.")
                : (fr ? "Relancer en mode\nPERFORMANCE\npour compléter." : "Rescan in\nPERFORMANCE mode\nto complete.");
            var border = new Border
            {
                Margin = new Thickness(12, 0, 0, 0),
                Padding = new Thickness(12, 10, 12, 10),
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Color.FromArgb(12, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(25, 34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Top,
            };
            border.Child = new TextBlock
            {
                Text = msg,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(100, 34, 211, 238)),
                TextWrapping = System.Windows.TextWrapping.Wrap,
            };
            Grid.SetColumn(border, col);
            return border;
        }

        /// <summary>
        /// The bands are: below 0 grey (no data), 75 and above green, 45–74 amber, and below 45
        /// red. For example, 50 is amber and 44 is red.
        /// </summary>
        private static System.Windows.Media.Color ScoreColorHistory(int score)
            => score < 0
                ? System.Windows.Media.Color.FromRgb(120, 150, 160)
                : score >= 75 ? System.Windows.Media.Color.FromRgb(52, 211, 153)
                : score >= 45 ? System.Windows.Media.Color.FromRgb(245, 158, 11)
                : System.Windows.Media.Color.FromRgb(239, 68, 68);

        /// <summary>
        /// Builds a borderless close glyph button. It uses its own template so that the default
        /// button chrome does not draw.
        /// </summary>
        private static Button MakeHistoryCloseButton()
        {
            var btn = new Button
            {
                Content = "✕",
                Width = 32, Height = 32,
                FontSize = 14,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                Cursor = Cursors.Hand,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                Foreground = new SolidColorBrush(Color.FromArgb(120, 197, 242, 251)),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            };
            // The template holds only a Border bound to the button's Background and a centred
            // ContentPresenter. Because Background is Transparent, no hover or pressed chrome
            // appears.
            var tpl = new ControlTemplate(typeof(Button));
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            var cp = new FrameworkElementFactory(typeof(ContentPresenter));
            cp.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            cp.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(cp);
            tpl.VisualTree = border;
            btn.Template = tpl;
            return btn;
        }

        // Row 2 helpers — short, single-line summaries under CPU/GPU/RAM/SSD.
        private static string ShortenSpec(string? s, int max)
        {
            // Null, empty or the "-" placeholder all display as an em dash. Text longer than max
            // is cut to max characters plus an ellipsis, so "Intel Core i7-9700" with max 10
            // becomes "Intel Core…".
            if (string.IsNullOrEmpty(s) || s == "-") return "—";
            return s.Length <= max ? s : s.Substring(0, max) + "…";
        }

        // Inline icon button used by the pencil (rename) and the trash (delete).
        // We don't use WPF Button here because the chrome borders/padding
        // would push the row around — a flat TextBlock is cleaner and reads
        // as "icon" rather than "button".
        private UIElement BuildInlineIconButton(string glyph, string tooltip, MouseButtonEventHandler onClick, bool danger = false)
        {
            // A danger button uses red and any other uses the cyan accent. Only the alpha changes
            // on hover, from 110 at rest to 230 under the mouse.
            var accent = danger
                ? Color.FromRgb(0xEF, 0x44, 0x44)
                : Color.FromRgb(0x22, 0xD3, 0xEE);
            var tb = new TextBlock
            {
                Text = glyph,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromArgb(110, accent.R, accent.G, accent.B)),
                Cursor = Cursors.Hand,
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                ToolTip = tooltip,
            };
            tb.MouseEnter += (_, _) => tb.Foreground = new SolidColorBrush(Color.FromArgb(230, accent.R, accent.G, accent.B));
            tb.MouseLeave += (_, _) => tb.Foreground = new SolidColorBrush(Color.FromArgb(110, accent.R, accent.G, accent.B));
            // The action fires on left-button release. The caller supplies the handler, such as
            // rename or delete.
            tb.MouseLeftButtonUp += onClick;
            return tb;
        }

        /// <summary>
        /// Ends an inline rename for one machine group. It persists the new label only when it is
        /// non-empty and actually changed.
        /// </summary>
        private void CommitRename(PcGroup g, string newLabel)
        {
            // Idempotent — Enter then LostFocus would otherwise call us twice.
            if (_historyRenaming != g.MachineName) return;
            // The guard is cleared before any other work, so a second commit from the same edit
            // (Enter followed by LostFocus) hits the early return above.
            _historyRenaming = null;

            var trimmed = (newLabel ?? "").Trim();
            // A blank or unchanged label touches no storage. It only rebuilds the list so the
            // editor is replaced by the normal row again.
            if (string.IsNullOrEmpty(trimmed) || trimmed == g.DisplayLabel)
            {
                BuildHistoryList();
                return;
            }
            // A failing rename is swallowed, and ReloadHistory still runs, so the drawer shows
            // whatever the service actually stored.
            try { PcHistoryService.RenameGroup(g.MachineName, trimmed); }
            catch { /* best-effort */ }
            ReloadHistory();
        }

        /// <summary>
        /// Asks for confirmation, then deletes every scan of the machine group and refreshes the
        /// drawer.
        /// </summary>
        private void ConfirmAndDelete(PcGroup g, bool fr)
        {
            string title = fr ? "Supprimer ce PC ?" : "Delete this PC?";
            // The display label is put into the localized text by replacing the literal "{0}"
            // marker, not through string.Format.
            string body  = (fr
                ? "Tous les scans pour « {0} » seront supprimés définitivement."
                : "All scans for \"{0}\" will be deleted permanently.").Replace("{0}", g.DisplayLabel);
            string ok = fr ? "Supprimer" : "Delete";
            string cancel = fr ? "Annuler" : "Cancel";
            // Cancelling returns before any state or storage changes.
            if (!ShowConfirmDialog(title, body, ok, cancel, confirmIsDestructive: true)) return;
            try { PcHistoryService.DeleteGroup(g.MachineName); }
            catch { /* best-effort */ }
            // Drops the expanded and renaming markers if they point at the deleted machine, so the
            // rebuilt list carries no state for a group that no longer exists.
            if (_historyExpanded == g.MachineName) _historyExpanded = null;
            if (_historyRenaming == g.MachineName) _historyRenaming = null;
            ReloadHistory();
        }

        // componentGrades format: "cpu:78:Intel i7|gpu:B:Intel UHD|ram:A:16GB"
        // We return (type, score, detected) tuples. Score values that are letter
        // grades (A/B/C/D/E) are mapped to a numeric equivalent so the bar
        // renderer keeps working.
        private static System.Collections.Generic.List<(string type, int score, string detected)> ParseComponentGrades(string? raw)
        {
            // A null or empty input returns an empty list. Entries are separated by '|'.
            var result = new System.Collections.Generic.List<(string, int, string)>();
            if (string.IsNullOrEmpty(raw)) return result;
            foreach (var entry in raw.Split('|'))
            {
                // Splits into at most three parts, so a detected name that itself contains ':'
                // stays whole in parts[2]. Entries with fewer than three parts are skipped.
                var parts = entry.Split(new[] { ':' }, 3);
                if (parts.Length != 3) continue;
                var type = parts[0].Trim();
                var detected = parts[2].Trim();
                int score;
                // A non-numeric score goes through LetterToScore, so "gpu:B:Intel UHD" yields
                // ("gpu", 70, "Intel UHD"). Numeric scores are kept exactly as written.
                if (!int.TryParse(parts[1].Trim(), out score))
                    score = LetterToScore(parts[1].Trim());
                result.Add((type, score, detected));
            }
            return result;
        }

        /// <summary>
        /// The match is exact and case-sensitive: "a" or any unknown text maps to 0.
        /// </summary>
        private static int LetterToScore(string letter) => letter switch
        {
            "A" => 90,
            "B" => 70,
            "C" => 50,
            "D" => 28,
            "E" => 10,
            _   => 0,
        };

        /// <summary>
        /// Returns a StackPanel holding a clickable header (type chip, detected name, chevron,
        /// score badge) and a collapsed description row that the header click toggles.
        /// </summary>
        private UIElement BuildComponentHistoryRow(string type, int score, string detected, bool fr)
        {
            var c = ScoreColorHistory(score);
            var outer = new StackPanel();

            // Header row (always visible) — chip + desc + chevron + badge.
            var item = new Border
            {
                Padding = new Thickness(0, 8, 0, 8),
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(15, 197, 242, 251)),
                Cursor = Cursors.Hand,
            };
            var grid = new Grid();
            // The columns are a 70px type chip, a star-sized name that trims with an ellipsis, an
            // auto-width chevron, and a 30px score badge.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = System.Windows.GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });

            // Component chip — mono label only, no per-type colour.
            var lbl = new TextBlock
            {
                Text = TypeLabel(type),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 9.0,
                Foreground = new SolidColorBrush(Color.FromArgb(170, 34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Center,
            };
            grid.Children.Add(lbl);

            var name = new TextBlock
            {
                Text = string.IsNullOrEmpty(detected) ? "—" : detected,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(230, 197, 242, 251)),
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(name, 1);
            grid.Children.Add(name);

            // Chevron — flips when the comment row is toggled.
            var chevText = new TextBlock
            {
                Text = "▼",
                FontSize = 7,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                Foreground = new SolidColorBrush(Color.FromArgb(50, 34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0),
                Tag = "chev",
            };
            Grid.SetColumn(chevText, 2);
            grid.Children.Add(chevText);

            // The badge prints the raw score, unlike BuildBarRow, so a negative score shows as a
            // negative number here.
            var badge = new Border
            {
                Width = 30, Height = 18,
                Background = new SolidColorBrush(Color.FromArgb(35, c.R, c.G, c.B)),
                BorderBrush = new SolidColorBrush(c),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = score.ToString(),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 9, FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(c),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                },
            };
            Grid.SetColumn(badge, 3);
            grid.Children.Add(badge);
            item.Child = grid;
            outer.Children.Add(item);

            // Comment row — plain text under header, collapsed by default
            var comment = new Border
            {
                Visibility  = Visibility.Collapsed,
                Padding     = new Thickness(0, 4, 0, 8),
                BorderThickness = new Thickness(0, 0, 0, 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(10, 197, 242, 251)),
                Tag         = "cmt",
                Child       = new TextBlock
                {
                    Text       = GetGradeDescription(score, fr),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize   = 11,
                    Foreground = new SolidColorBrush(Color.FromArgb(185, 197, 242, 251)),
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                },
            };
            outer.Children.Add(comment);

            // Toggle comment + chevron on header click
            item.MouseLeftButtonUp += (_, _) => {
                // The current visibility of the description row is the only toggle state. The
                // chevron is derived from it: ▼ when collapsed, ▲ when open.
                bool expanded = comment.Visibility == System.Windows.Visibility.Visible;
                comment.Visibility = expanded ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                chevText.Text = expanded ? "▼" : "▲";
            };

            return outer;
        }

        /// <summary>
        /// Matching is case-insensitive. "storage" is shown as SSD and "motherboard" as MB, any
        /// other type is upper-cased as is, and a null type becomes "?".
        /// </summary>
        private static string TypeLabel(string type) => type?.ToLowerInvariant() switch
        {
            "cpu"         => "CPU",
            "gpu"         => "GPU",
            "ram"         => "RAM",
            "storage"     => "SSD",
            "motherboard" => "MB",
            _             => (type ?? "?").ToUpper(),
        };

        /// <summary>
        /// The description bands are 75/50/25. These differ from the colour bands in
        /// ScoreColorHistory (75/45), so a score of 48 gets an amber badge with the
        /// "Correct/Decent" text. Negative scores fall to the lowest description.
        /// </summary>
        private static string GetGradeDescription(int score, bool fr)
        {
            if (fr)
            {
                if (score >= 75) return "Excellent : haut de gamme recent, performant pour tous les usages.";
                if (score >= 50) return "Tres bon : milieu/haut de gamme, solide pour les prochaines annees.";
                if (score >= 25) return "Correct : entree de gamme, suffisant pour usage quotidien simple.";
                return "Depasse : limite pour un usage quotidien, a surveiller.";
            }
            if (score >= 75) return "Excellent : recent high-end, solid for all workloads.";
            if (score >= 50) return "Very good : mid to high range, reliable for years to come.";
            if (score >= 25) return "Decent : entry level, fine for basic daily use.";
            return "Outdated : limited for daily use, monitor closely.";
        }

        private void BtnPowerReport_Click(object sender, RoutedEventArgs e)
        {
            // The content is rebuilt before the overlay is shown, so each opening reflects the
            // current _sysInfo rather than an earlier render.
            BuildPowerReportContent();
            PowerReportOverlay.Visibility = Visibility.Visible;
        }

        private void BtnPowerReportClose_Click(object sender, RoutedEventArgs e)
        {
            PowerReportOverlay.Visibility = Visibility.Collapsed;
        }

        // Renders the overlay to PNG, writes to %USERPROFILE%\Pictures\DiagHub-Reports\
        // + filename DiagHub-{hostname}-{yyyyMMdd-HHmm}.png (already legible — vendor + model
        // are already in the body, so the filename just disambiguates across PCs).
        // Also pushes the bitmap to the clipboard for quick paste into chat/email.
        private void BtnPowerReportExport_Click(object sender, RoutedEventArgs e)
        {
            // Every failure inside this block, including folder creation and file writing, ends in
            // the failure label and is not rethrown.
            try {
                FrameworkElement content = PowerReportBody;
                // Forces a layout pass so ActualWidth and ActualHeight are valid. A body smaller
                // than 100×100 DIPs returns silently without a message.
                content.UpdateLayout();
                int w = (int)Math.Ceiling(content.ActualWidth);
                int h = (int)Math.Ceiling(content.ActualHeight);
                if (w < 100 || h < 100) return;

                // Rendering at 192 dpi into w×2 by h×2 pixels keeps the same logical size at twice
                // the pixel density. For example, 600×400 DIPs becomes a 1200×800 bitmap.
                const int scale = 2;
                var rtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    w * scale, h * scale, 192, 192,
                    System.Windows.Media.PixelFormats.Pbgra32);
                rtb.Render(content);

                // Composites the capture over an opaque dark rectangle, so transparent areas of
                // the body come out dark in the PNG and on the clipboard instead of see-through.
                // The rectangles are in DIPs and fill the whole 192-dpi target.
                var dv  = new System.Windows.Media.DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    dc.DrawRectangle(
                        new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(4, 7, 13)),
                        null,
                        new System.Windows.Rect(0, 0, w, h));
                    dc.DrawImage(rtb, new System.Windows.Rect(0, 0, w, h));
                }
                var finalRtb = new System.Windows.Media.Imaging.RenderTargetBitmap(
                    w * scale, h * scale, 192, 192,
                    System.Windows.Media.PixelFormats.Pbgra32);
                finalRtb.Render(dv);

                // Save to Pictures\DiagHub-Reports\, named per-machine so a tech
                // who exports from N PCs ends up with N legible files instead
                // of a wall of identical "DiagHub-2026-05-22.png".
                string folder = System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures),
                    "DiagHub-Reports");
                System.IO.Directory.CreateDirectory(folder);
                // Uses "PC" when _sysInfo is null. Otherwise the machine name is made file-name
                // safe and capped at 24 characters.
                string host = SanitizePathFragment(_sysInfo?.MachineName ?? "PC");
                // The timestamp has minute precision, and FileMode.Create overwrites. A second
                // export from the same host within the same minute therefore replaces the earlier
                // file.
                string fileName = $"DiagHub-{host}-{DateTime.Now:yyyyMMdd-HHmm}.png";
                string fullPath = System.IO.Path.Combine(folder, fileName);
                using (var fs = new System.IO.FileStream(fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(finalRtb));
                    encoder.Save(fs);
                }

                // Also park it on the clipboard so the user can paste it
                // straight into Slack/email without hunting the file system.
                try { System.Windows.Clipboard.SetImage(finalRtb); } catch { }

                // The success label shows the file name only, not the folder path.
                FlashExportLabel(_lang == "fr"
                    ? $"✓ COPIÉ + {fileName}"
                    : $"✓ COPIED + {fileName}");
            }
            catch (Exception ex)
            {
                // Shows the exception message after a localized failure prefix.
                FlashExportLabel((_lang == "fr" ? "✗ ÉCHEC : " : "✗ FAILED: ") + ex.Message);
            }
        }

        /// <summary>
        /// Temporarily replaces the export button caption and restores the text it had when this
        /// call started. It does nothing if the label element is absent.
        /// </summary>
        private void FlashExportLabel(string msg)
        {
            if (BtnPowerReportExportLabel == null) return;
            var original = BtnPowerReportExportLabel.Text;
            BtnPowerReportExportLabel.Text = msg;
            var t = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(2400),
            };
            // The timer stops itself on its first tick, so it acts as a one-shot 2.4-second delay.
            t.Tick += (_, _) => { t.Stop(); BtnPowerReportExportLabel.Text = original; };
            t.Start();
        }

        /// <summary>
        /// Returns "PC" for null or whitespace input. Otherwise each character invalid in a file
        /// name becomes '_', and the result is truncated to 24 characters.
        /// </summary>
        private static string SanitizePathFragment(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return "PC";
            foreach (var ch in System.IO.Path.GetInvalidFileNameChars()) s = s.Replace(ch, '_');
            return s.Length > 24 ? s.Substring(0, 24) : s;
        }

        // Only visible in Pre-buy mode when a scan is complete.
        internal void UpdatePowerReportButtonVisibility()
        {
            // Returns early if the button element is not available yet.
            if (BtnPowerReport == null) return;
            bool show = _viewMode == "prebuy"
                     && _scanCompletePrebuy;
            BtnPowerReport.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Clears and refills PowerReportBody. The order of appends sets the vertical layout:
        /// header, radar, divider, then the usage section.
        /// </summary>
        private void BuildPowerReportContent()
        {
            PowerReportBody.Children.Clear();

            // A null _sysInfo is scored as a default SystemInfo, so the overlay always has four
            // usage scores to draw.
            var p = BenchmarkService.Compute(_sysInfo ?? new SystemInfo());
            var (office, media, gaming, pro) = (p.Office, p.Media, p.Gaming, p.Pro);
            // The global score is the integer mean of the four usage scores, so the division
            // truncates. For example, 80+70+55+90 = 295, and 295/4 = 73.
            int globalScore = (office + media + gaming + pro) / 4;

            // ── Header : grade + tier + specs ──────────────────────────────
            PowerReportBody.Children.Add(BuildReportHeader(globalScore));

            PowerReportBody.Children.Add(Spacer(20));

            // ── Radar chart centred ────────────────────────────────────────
            PowerReportBody.Children.Add(BuildRadar(office, media, gaming, pro));

            PowerReportBody.Children.Add(Spacer(24));

            // ── Divider then horizontal usage bars ─────────────────────────
            PowerReportBody.Children.Add(HRule());

            PowerReportBody.Children.Add(Spacer(20));

            PowerReportBody.Children.Add(BuildBottomSection(p, office, media, gaming, pro, globalScore));
        }

        // ── Header label helpers ────────────────────────────────────────────
        // Used by the report-overlay (Pre-buy view) rendering.

        private UIElement BuildReportHeader(int globalScore)
        {
            // The grade, its colour and the tier all come from the same global score. The tier
            // label is always requested with fr: true, whatever _lang is.
            var col = GetUsageGradeColor(globalScore);
            string grade = GetUsageGrade(globalScore);
            string tier = GetUsageTierLabel(globalScore, fr: true);

            var row = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            row.Children.Add(new System.Windows.Controls.TextBlock {
                Text = grade,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 28,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(230, col.R, col.G, col.B)),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = col, BlurRadius = 18, ShadowDepth = 0, Opacity = 0.9 },
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new System.Windows.Thickness(0, 0, 16, 0),
            });

            var textColumn = new System.Windows.Controls.StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
            textColumn.Children.Add(new System.Windows.Controls.TextBlock {
                Text = tier,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 18,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(200, col.R, col.G, col.B)),
            });

            // The specs line starts with "score/100" and appends only the CPU, RAM (with the "Go"
            // unit) and GPU fields that are non-empty. It ends with the current time, not the scan
            // time.
            string specs = $"{globalScore}/100";
            if (_sysInfo is not null)
            {
                if (!string.IsNullOrEmpty(_sysInfo.Cpu)) specs += $"  ·  {_sysInfo.Cpu}";
                if (!string.IsNullOrEmpty(_sysInfo.RamGb)) specs += $"  ·  {_sysInfo.RamGb} Go";
                if (!string.IsNullOrEmpty(_sysInfo.Gpu)) specs += $"  ·  {_sysInfo.Gpu}";
            }
            specs += $"  ·  {DateTime.Now:dd MMM yyyy HH:mm}";

            textColumn.Children.Add(new System.Windows.Controls.TextBlock {
                Text = specs,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(120, 150, 200, 215)),
                Margin = new System.Windows.Thickness(0, 6, 0, 0),
                TextWrapping = System.Windows.TextWrapping.Wrap,
            });

            row.Children.Add(textColumn);
            return row;
        }
    }
}

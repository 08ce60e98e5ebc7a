/*
 * Builds the glossary page's header, term list and detail pane as WPF elements in code, plus two
 * helpers: a rounded button template and read-only selectable text. RefreshGlossaryList filters
 * GlossaryService entries by the shared fields _glossarySearchText and _glossarySelectedCategory,
 * then asks BuildGlossaryListItem for one row per entry. Clicking a row stores its key in
 * _glossarySelectedTermKey and logs the click. In category browsing, the click then refreshes the
 * list and RefreshGlossaryDetail in place. From a search, it switches _glossaryView to Detail,
 * clears the search and rebuilds the body. The list and detail methods return early when their
 * target panel field is still null, so they only do work once the page has created those panels.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using DiagHubv2.Models;
using DiagHubv2.Services;
using Microsoft.Win32;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns a three-column header: the title with the total term count, an export button and
        /// a close button; fr picks French or English for the labels this method writes itself.
        /// </summary>
        private Grid BuildGlossaryHeader(bool fr)
        {
            // The first column is star-sized so the title takes the leftover width, and the two
            // Auto columns hug the buttons placed in columns 1 and 2 below.
            var h = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto } } };
            var titleStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            // Kept in a variable rather than inlined so the pulse animation further down can
            // target this same effect instance.
            var titleEffect = new System.Windows.Media.Effects.DropShadowEffect { Color = System.Windows.Media.Color.FromRgb(0x22, 0xD3, 0xEE), BlurRadius = 12, ShadowDepth = 0, Opacity = 0.6 };
            var title = new TextBlock
            {
                Text = T("glossaryTitle"),
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14, FontWeight = FontWeights.Medium,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center,
                Effect = titleEffect
            };
            // Subtle breathing glow so the title doesn't look static.
            var titlePulse = new System.Windows.Media.Animation.DoubleAnimation(0.5, 0.85, new Duration(TimeSpan.FromMilliseconds(2400)))
            {
                // With AutoReverse, each cycle goes 0.5 → 0.85 → 0.5, so one full breath lasts
                // 4800 ms, and Forever repeats it for as long as the element lives.
                AutoReverse = true,
                RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever,
                EasingFunction = new System.Windows.Media.Animation.SineEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut }
            };
            // While running, the animation overrides the 0.6 Opacity set on the effect, starting
            // from the animation's 0.5.
            titleEffect.BeginAnimation(System.Windows.Media.Effects.DropShadowEffect.OpacityProperty, titlePulse);
            titleStack.Children.Add(title);
            // Counts every entry from GlossaryService.All(), so the number ignores the current
            // category filter and search text; for example, 120 entries show as "  ·  120 terms".
            int total = GlossaryService.All().Count;
            titleStack.Children.Add(new TextBlock
            {
                Text = "  ·  " + total + (fr ? " termes" : " terms"),
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 1, 0, 0)
            });
            Grid.SetColumn(titleStack, 0);
            h.Children.Add(titleStack);

            // Writes the glossary as JSON (GlossaryExporter) and tells its path; built like the ✕ beside it.
            var export = new Button
            {
                Content = fr ? "EXPORTER" : "EXPORT",
                Height = 28, Padding = new Thickness(10, 0, 10, 0), Margin = new Thickness(0, 0, 8, 0),
                Background = System.Windows.Media.Brushes.Transparent,
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x40, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x95, 0xC8, 0xD7)),
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // Any exception from the export is caught here and its message is shown in the same
            // toast, so a failed export never escapes the click handler.
            export.Click += (s, e) =>
            {
                try { ShowExportToast((fr ? "✓  Glossaire exporté : " : "✓  Glossary exported: ") + GlossaryExporter.ExportToJson()); }
                catch (Exception ex) { ShowExportToast(fr ? $"Erreur export : {ex.Message}" : $"Export error: {ex.Message}"); }
            };
            Grid.SetColumn(export, 1);
            h.Children.Add(export);

            var x = new Button
            {
                Content = "\u2715", // ✕
                Width = 28, Height = 28,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x40, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x95, 0xC8, 0xD7)),
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // The close button only calls HideGlossaryPage; this header keeps no state of its own.
            x.Click += (s, e) => HideGlossaryPage();
            Grid.SetColumn(x, 2);
            h.Children.Add(x);
            return h;
        }
        /// <summary>
        /// Rebuilds the whole list panel from scratch on every call, so callers change the shared
        /// search and category fields first, then call this.
        /// </summary>
        private void RefreshGlossaryList()
        {
            if (_glossaryListPanel == null) return;
            _glossaryListPanel.Children.Clear();
            // Kept as a lazy sequence so the filters below chain up, and it is materialised once
            // at ToList.
            var entries = GlossaryService.All().AsEnumerable();
            bool searching = !string.IsNullOrWhiteSpace(_glossarySearchText);
            // The category filter applies only when not searching, so a search always spans every
            // category.
            if (!searching && !string.IsNullOrEmpty(_glossarySelectedCategory))
                entries = entries.Where(e => e.Category == _glossarySelectedCategory);
            if (searching)
            {
                // The null-forgiving operator holds because searching was already checked.
                // Trimming lets " wifi " match "WiFi", although the results header below shows the
                // untrimmed text.
                var q = _glossarySearchText!.Trim();
                // A case-insensitive substring match on the term or on the French text; the row
                // highlight later looks only at the term.
                entries = entries.Where(e =>
                    (e.Term != null && e.Term.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (e.Fr != null && e.Fr.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            var list = entries.ToList();
            // Update results counter
            if (searching && _glossarySearchResultsHeader != null)
            {
                bool fr = _lang == "fr";
                // Plural only when Count > 1, so 0 and 1 both take the singular. For example, 3
                // matches for "disk" read `3 results for "disk"` in English, and French wraps the
                // query in guillemets.
                _glossarySearchResultsHeader.Text = list.Count + " " + (fr ? (list.Count > 1 ? "résultats pour « " : "résultat pour « ") : (list.Count > 1 ? "results for \"" : "result for \"")) + _glossarySearchText + (fr ? " »" : "\"");
            }
            // An empty result covers both a search with no hits and a category with no entries.
            if (list.Count == 0)
            {
                // Empty-state with a one-click way back to Home so the user
                // isn't stranded on a useless list.
                bool fr = _lang == "fr";
                var emptyStack = new StackPanel { Margin = new Thickness(4, 24, 0, 0) };
                emptyStack.Children.Add(new TextBlock { Text = T("glossaryNoResults"), FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, FontStyle = FontStyles.Italic, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xA0, 0x96, 0xC8, 0xD7)), Margin = new Thickness(0, 0, 0, 12) });
                var backBtn = new Border
                {
                    Padding = new Thickness(14, 8, 14, 8),
                    Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x28, 0x22, 0xD3, 0xEE)),
                    BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xA0, 0x22, 0xD3, 0xEE)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    Cursor = System.Windows.Input.Cursors.Hand
                };
                backBtn.Child = new TextBlock { Text = (fr ? "\u2190 Voir toutes les catégories" : "\u2190 See all categories"), FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 11, FontWeight = FontWeights.Medium, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x22, 0xD3, 0xEE)) };
                // Resets search text, search box, view, category and selected term together, then
                // rebuilds the whole glossary content rather than just this list, so the Home view
                // appears.
                backBtn.MouseLeftButtonUp += (s, e) => { _glossarySearchText = ""; if (_glossarySearchBox != null) _glossarySearchBox.Text = ""; _glossaryView = GlossaryView.Home; _glossarySelectedCategory = null; _glossarySelectedTermKey = null; BuildGlossaryContent(); };
                emptyStack.Children.Add(backBtn);
                _glossaryListPanel.Children.Add(emptyStack);
                return;
            }
            // Rows are added in the order GlossaryService.All() returns them; no sorting happens
            // here.
            foreach (var entry in list)
                _glossaryListPanel.Children.Add(BuildGlossaryListItem(entry));
        }
        /// <summary>
        /// Builds one clickable row: a colored bar, an optional icon, the term (with any search
        /// match highlighted) and its category, plus hover and click behaviour.
        /// </summary>
        private System.Windows.Controls.Border BuildGlossaryListItem(GlossaryEntry entry)
        {
            // A null key becomes "" so the comparisons and the usage log below always receive a
            // string.
            string key = entry.Key ?? "";
            // Selected styling is fixed when the row is built, which is why a click rebuilds the
            // whole list to move the highlight.
            bool selected = string.Equals(_glossarySelectedTermKey, key, StringComparison.OrdinalIgnoreCase);
            bool hasCategoryIcon = !string.IsNullOrEmpty(entry.Icon);
            // Each term colors itself by its category for instant visual chunking.
            var accent = GetCategoryColor(entry.Category);
            var item = new Border
            {
                Padding = new Thickness(8, 8, 10, 8),
                Margin = new Thickness(0, 0, 0, 3),
                CornerRadius = new CornerRadius(3),
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = selected
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x28, accent.R, accent.G, accent.B))
                    : System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(1),
                BorderBrush = selected
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xB4, accent.R, accent.G, accent.B))
                    : System.Windows.Media.Brushes.Transparent
            };
            var st = new Grid();
            st.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4) });
            // 32 px leaves room for the icon; without one, an 8 px gap still separates the bar
            // from the text.
            st.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(hasCategoryIcon ? 32 : 8) });
            st.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Colored bar on the left edge — always visible.
            var bar = new Border { Background = new System.Windows.Media.SolidColorBrush(accent), Width = 3, CornerRadius = new CornerRadius(2), VerticalAlignment = VerticalAlignment.Stretch, HorizontalAlignment = System.Windows.HorizontalAlignment.Left, Margin = new Thickness(0, 2, 0, 2) };
            Grid.SetColumn(bar, 0);
            st.Children.Add(bar);
            // Leading icon — only when the entry has one.
            if (hasCategoryIcon)
            {
                var iconTb = new TextBlock
                {
                    Text = entry.Icon,
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji"),
                    FontSize = 18,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(8, 0, 8, 0),
                    Foreground = new System.Windows.Media.SolidColorBrush(accent),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = accent, BlurRadius = 5, ShadowDepth = 0, Opacity = 0.4 }
                };
                Grid.SetColumn(iconTb, 1);
                st.Children.Add(iconTb);
            }
            var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // A selected row shows its term in the category accent color; other rows use the light
            // default.
            var tb = new TextBlock
            {
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Foreground = selected ? new System.Windows.Media.SolidColorBrush(accent) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC5, 0xF2, 0xFB))
            };
            // Highlight search match — accent background behind the matched substring.
            if (!string.IsNullOrWhiteSpace(_glossarySearchText))
            {
                var q = _glossarySearchText!.Trim();
                // Looks only in Term. Entries that matched the search through their French text
                // give -1 here and show the plain term.
                int idx = entry.Term.IndexOf(q, StringComparison.OrdinalIgnoreCase);
                if (idx >= 0)
                {
                    // For example, Term "Bluetooth" with query "tooth" gives idx 4, so this adds
                    // "Blue" first.
                    if (idx > 0) tb.Inlines.Add(new System.Windows.Documents.Run(entry.Term.Substring(0, idx)));
                    // The matched slice keeps the term's own casing, because it is cut from Term
                    // using the query length, not taken from the query.
                    tb.Inlines.Add(new System.Windows.Documents.Run(entry.Term.Substring(idx, q.Length)) { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x78, accent.R, accent.G, accent.B)), FontWeight = FontWeights.Bold });
                    // In the "Bluetooth" example, 4 + 5 equals the length 9, so no trailing run is
                    // added.
                    if (idx + q.Length < entry.Term.Length) tb.Inlines.Add(new System.Windows.Documents.Run(entry.Term.Substring(idx + q.Length)));
                }
                else tb.Inlines.Add(new System.Windows.Documents.Run(entry.Term));
            }
            else tb.Inlines.Add(new System.Windows.Documents.Run(entry.Term));
            textStack.Children.Add(tb);
            // Category tag under the term — shows where the term lives.
            textStack.Children.Add(new TextBlock
            {
                Text = entry.Category ?? "",
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x96, accent.R, accent.G, accent.B)),
                Margin = new Thickness(0, 1, 0, 0)
            });
            Grid.SetColumn(textStack, 2);
            st.Children.Add(textStack);
            item.Child = st;
            // Checks the live selection field rather than the captured selected flag, so the
            // selected row keeps its stronger colors when hovered.
            item.MouseEnter += (s, e) => {
                if (!string.Equals(_glossarySelectedTermKey, key, StringComparison.OrdinalIgnoreCase))
                {
                    item.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x16, accent.R, accent.G, accent.B));
                    item.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x64, accent.R, accent.G, accent.B));
                }
            };
            // Leaving clears back to transparent, again skipping the selected row so its highlight
            // survives.
            item.MouseLeave += (s, e) => {
                if (!string.Equals(_glossarySelectedTermKey, key, StringComparison.OrdinalIgnoreCase))
                {
                    item.Background = System.Windows.Media.Brushes.Transparent;
                    item.BorderBrush = System.Windows.Media.Brushes.Transparent;
                }
            };
            // The selection key is stored before anything else so both the in-place refresh and
            // the view rebuild see the new term.
            item.MouseLeftButtonUp += (s, e) => {
                _glossarySelectedTermKey = key;
                // Computed before the search text is cleared below, so both the logged source and
                // the branch taken reflect the state at the moment of the click.
                bool searchMode = !string.IsNullOrWhiteSpace(_glossarySearchText);
                DiagHubv2.Services.GlossaryUsageLogger.Log(key, searchMode ? DiagHubv2.Services.GlossaryUsageLogger.SrcSearch : DiagHubv2.Services.GlossaryUsageLogger.SrcCategory);
                // In category browsing, the list is rebuilt first so the previous row loses its
                // highlight, then the detail pane gets the entry directly and skips the key
                // lookup.
                if (!searchMode && _glossaryDetailPanel != null)
                {
                    RefreshGlossaryList();
                    RefreshGlossaryDetail(entry);
                }
                else
                {
                    // A click from search results leaves search mode: it switches to the Detail
                    // view, empties the search field and box, and rebuilds the body, while the
                    // stored key stays set.
                    _glossaryView = GlossaryView.Detail;
                    _glossarySearchText = ""; if(_glossarySearchBox != null) _glossarySearchBox.Text = "";
                    RebuildBody();
                }
            };
            return item;
        }
        /// <summary>
        /// Renders one entry into the detail panel: the accent bar, header, category, main text,
        /// the French-only explanation section, then care and myth tips.
        /// </summary>
        private void RefreshGlossaryDetail(GlossaryEntry? preselected = null)
        {
            if (_glossaryDetailPanel == null) return;
            _glossaryDetailPanel.Children.Clear();
            // A passed entry wins. Otherwise the entry is looked up from the stored selection key,
            // and a failed lookup falls through to the hint below.
            var entry = preselected ?? GlossaryService.Get(_glossarySelectedTermKey);

            // Record this term in the recently-viewed list.
            if (entry != null) PushRecentTerm(entry.Key);
            // Nothing selected, or an unknown key, shows a hint instead of an empty panel.
            if (entry == null)
            {
                _glossaryDetailPanel.Children.Add(new TextBlock { Text = T("glossarySelectHint"), FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 12, FontStyle = FontStyles.Italic, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
                return;
            }
            // The language is read from _lang on every render, so switching language only shows
            // after the next refresh.
            bool fr = _lang == "fr";
            var accent = GetCategoryColor(entry.Category);
            // Top accent bar — solid, in category color. Gives the
            // detail panel a unified visual identity with the list items.
            _glossaryDetailPanel.Children.Add(new Border { Height = 3, Background = new System.Windows.Media.SolidColorBrush(accent), CornerRadius = new CornerRadius(2), Margin = new Thickness(0, 0, 0, 14), HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch });
            // Term header with full-name label preserved (no truncation).
            var headerStack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            if (!string.IsNullOrEmpty(entry.Icon))
            {
                headerStack.Children.Add(new TextBlock
                {
                    Text = entry.Icon,
                    FontFamily = new System.Windows.Media.FontFamily("Segoe UI Emoji"),
                    FontSize = 22,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    Foreground = new System.Windows.Media.SolidColorBrush(accent),
                    Effect = new System.Windows.Media.Effects.DropShadowEffect { Color = accent, BlurRadius = 6, ShadowDepth = 0, Opacity = 0.5 }
                });
            }
            headerStack.Children.Add(new TextBlock
            {
                Text = entry.Term,
                FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 24, FontWeight = FontWeights.Medium,
                Foreground = new System.Windows.Media.SolidColorBrush(accent),
                VerticalAlignment = VerticalAlignment.Center
            });
            _glossaryDetailPanel.Children.Add(headerStack);
            // The category line is skipped when the entry has no category; ToUpperInvariant keeps
            // the uppercasing independent of the user's culture.
            if (!string.IsNullOrEmpty(entry.Category))
            {
                _glossaryDetailPanel.Children.Add(new TextBlock
                {
                    Text = entry.Category.ToUpperInvariant(),
                    FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 11, FontWeight = FontWeights.Medium,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xB4, accent.R, accent.G, accent.B)),
                    Margin = new Thickness(0, 0, 0, 16)
                });
            }
            // English mode shows En with no fallback to Fr, unlike the care tips below.
            string mainText = fr ? entry.Fr : entry.En;
            var main = JargonAutoText(15, mainText, entry.Key);
            main.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xDC, 0xF0, 0xFC));
            main.LineHeight = 22;
            main.Margin = new Thickness(0, 0, 0, 4);
            _glossaryDetailPanel.Children.Add(main);
            // This section appears only in French, and only when the entry has that text.
            if (fr && !string.IsNullOrEmpty(entry.WhyDiagHub))
            {
                _glossaryDetailPanel.Children.Add(new Border { Height = 1, Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x50, 0x22, 0xD3, 0xEE)), Margin = new Thickness(0, 18, 0, 12) });
                _glossaryDetailPanel.Children.Add(new TextBlock { Text = T("glossaryWhySection"), FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 11, FontWeight = FontWeights.Medium, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xB4, 0x22, 0xD3, 0xEE)), Margin = new Thickness(0, 0, 0, 8) });
                var whyText = JargonAutoText(14, entry.WhyDiagHub, entry.Key);
                whyText.FontStyle = FontStyles.Italic;
                whyText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xC5, 0xF2, 0xFB));
                whyText.LineHeight = 20;
                _glossaryDetailPanel.Children.Add(whyText);
            }
            // CareTips — green "Care" section + red "Myth" section, both lang-aware.
            if (entry.CareTips != null && entry.CareTips.Count > 0)
            {
                // Splitting keeps each group in its original order, and the care section is always
                // rendered above the myth section whatever order the tips came in.
                var careTips = entry.CareTips.Where(c => !c.IsMyth).ToList();
                var mythTips = entry.CareTips.Where(c => c.IsMyth).ToList();
                // A section's divider and heading are added only when the section has at least one
                // tip.
                if (careTips.Count > 0)
                {
                    _glossaryDetailPanel.Children.Add(new Border { Height = 1, Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x50, 0x34, 0xD3, 0x99)), Margin = new Thickness(0, 18, 0, 10) });
                    _glossaryDetailPanel.Children.Add(new TextBlock { Text = T("glossaryCareSection"), FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 11, FontWeight = FontWeights.Medium, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xC8, 0x34, 0xD3, 0x99)), Margin = new Thickness(0, 0, 0, 10) });
                    foreach (var tip in careTips)
                        _glossaryDetailPanel.Children.Add(BuildCareTipLine(tip, fr, false));
                }
                // Myth tips get a red divider and heading, against the green used for care tips.
                if (mythTips.Count > 0)
                {
                    _glossaryDetailPanel.Children.Add(new Border { Height = 1, Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x50, 0xF8, 0x71, 0x71)), Margin = new Thickness(0, 16, 0, 12) });
                    _glossaryDetailPanel.Children.Add(new TextBlock { Text = T("glossaryMythSection"), FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 11, FontWeight = FontWeights.Medium, Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xC8, 0xF8, 0x71, 0x71)), Margin = new Thickness(0, 0, 0, 10) });
                    foreach (var tip in mythTips)
                        _glossaryDetailPanel.Children.Add(BuildCareTipLine(tip, fr, true));
                }
            }
        }
        /// <summary>
        /// Builds one tip line: a marker glyph (✕ for a myth, • for care advice) beside wrapped
        /// text in that section's colors.
        /// </summary>
        private FrameworkElement BuildCareTipLine(CareTip tip, bool fr, bool isMyth)
        {
            var st = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
            // The marker is aligned to the top so it stays on the first line when the text wraps
            // onto several lines.
            st.Children.Add(new TextBlock { Text = isMyth ? "\u2715" : "\u2022", FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 14, FontWeight = FontWeights.Medium, Foreground = isMyth ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xDC, 0xF8, 0x71, 0x71)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xDC, 0x34, 0xD3, 0x99)), Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Top });
            // A horizontal StackPanel gives its children unlimited width, so this fixed 360 px
            // width is what makes the text wrap.
            var textStack = new StackPanel { Width = 360 };
            // French always shows Fr; English shows En, or falls back to Fr when En is null or
            // empty.
            string t = fr ? tip.Fr : (string.IsNullOrEmpty(tip.En) ? tip.Fr : tip.En);
            var tb = new TextBlock { Text = t, FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13, LineHeight = 19, Foreground = isMyth ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xC8, 0xF8, 0xC8, 0xC8)) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xD2, 0xF0, 0xE6)), TextWrapping = TextWrapping.Wrap };
            textStack.Children.Add(tb);
            st.Children.Add(textStack);
            return st;
        }
        /// <summary>
        /// Builds a Button template: a Border with corner radius 8 around a centered
        /// ContentPresenter, with no triggers, so no hover or pressed visuals come from it.
        /// </summary>
        private ControlTemplate CreateRoundedButtonTemplate(System.Windows.Media.Color bgColor)
        {
            var template = new ControlTemplate(typeof(Button));
            var borderFactory = new FrameworkElementFactory(typeof(Border));
            // TemplateBinding carries the button's own Background into the Border, so callers set
            // the color through the button's Background property.
            borderFactory.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            borderFactory.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            // Padding is the only other button property passed through; BorderBrush and
            // BorderThickness set on the button do not show with this template.
            borderFactory.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            
            var presenterFactory = new FrameworkElementFactory(typeof(ContentPresenter));
            // The content is centered both ways inside the rounded Border, whatever alignment the
            // button's content requests.
            presenterFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Center);
            presenterFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Center);
            borderFactory.AppendChild(presenterFactory);
            
            // The Border factory is the root, so the ContentPresenter appended to it becomes its
            // single child.
            template.VisualTree = borderFactory;
            return template;
        }

        /// <summary>Selectable, read-only text. Wraps a string in a
        /// TextBox styled to look like a label but supporting Ctrl+A / Ctrl+C
        /// so technicians can paste it into tickets, log lines, etc.</summary>
        private TextBox SelectableText(string text, double fontSize,
            System.Windows.Media.Brush foreground,
            FontWeight? fontWeight = null,
            Thickness? margin = null,
            double lineHeight = 0,
            System.Windows.TextAlignment alignment = System.Windows.TextAlignment.Left,
            double maxWidth = 0)
        {
            // A TextBox rather than a TextBlock gives mouse selection and copying; zero border and
            // padding make it line up with nearby TextBlocks.
            var tb = new TextBox
            {
                Text = text ?? "",
                FontSize = fontSize,
                Foreground = foreground,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
                Margin = margin ?? new Thickness(0),
                IsReadOnly = true,
                IsReadOnlyCaretVisible = false,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = alignment,
                Cursor = System.Windows.Input.Cursors.IBeam,
                HorizontalAlignment = alignment == System.Windows.TextAlignment.Center
                    ? System.Windows.HorizontalAlignment.Center
                    : System.Windows.HorizontalAlignment.Stretch
            };
            // The font weight is set only when one is given, so otherwise the TextBox keeps its
            // default weight.
            if (fontWeight.HasValue) tb.FontWeight = fontWeight.Value;
            // A maxWidth of 0 (the default) means no limit; only positive values cap the width and
            // force wrapping there.
            if (maxWidth > 0) tb.MaxWidth = maxWidth;
            // TextBox already wraps; lineHeight is irrelevant for display but accepted for callers' ergonomics.
            return tb;
        }
    }
}

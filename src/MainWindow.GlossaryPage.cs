/*
 * Builds the glossary user interface in two parts: text blocks that turn glossary terms found in
 * free text into clickable jargon runs, and a full-screen glossary overlay. Term matching is
 * case-insensitive and longest-first, accepts only whole-word, non-overlapping hits, then sorts
 * the hits by position and splits the text into plain and jargon runs. The overlay keeps its state
 * in shared fields (_glossaryView, _glossarySearchText, _glossarySelectedCategory,
 * _glossarySelectedTermKey). ShowGlossaryPage builds a three-row grid and fades it in. RebuildBody
 * picks search results or the current view, then refreshes the breadcrumb, and both the search box
 * and Escape navigation go through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ----------------------------------------------------------------
        // ---------- Glossary full-screen page -------------------
        // ----------------------------------------------------------------

        /// <summary>
        /// Replace the contents of a TextBlock with inline runs built from
        /// GlossaryService-driven jargon matching. Each segment of fullText
        /// whose case-insensitive form matches a glossary term is rendered
        /// through BuildJargonRun. Non-matching text is added as plain runs.
        /// </summary>
        internal void SetJargonInlines(TextBlock tb, string fullText)
        {
            // A null target is ignored. The clear runs before the empty-text check, so empty text
            // leaves the block with no inlines.
            if (tb == null) return;
            tb.Inlines.Clear();
            if (string.IsNullOrEmpty(fullText)) return;
            var pairs = new System.Collections.Generic.List<(string term, string key)>();
            foreach (var e in DiagHubv2.Services.GlossaryService.All())
            {
                if (e == null) continue;
                if (string.IsNullOrEmpty(e.Term) || string.IsNullOrEmpty(e.Key)) continue;
                // Terms shorter than three characters are never highlighted here; with word
                // boundaries alone, very short terms would still match often.
                if (e.Term.Length < 3) continue;
                pairs.Add((e.Term, e.Key));
            }
            // With no usable terms, the whole text becomes one plain run.
            if (pairs.Count == 0) { tb.Inlines.Add(new Run(fullText)); return; }
            // Longest terms go first so a long term claims its span before a shorter term inside
            // it. With terms "ABC" and "ABC DEF" in "ABC DEF", "ABC DEF" covers 0..6, and "ABC" at
            // 0 is then rejected as overlapping. Equal lengths keep the order from All(), because
            // OrderByDescending is stable.
            var sorted = pairs.OrderByDescending(k => k.term.Length).ToArray();
            var matches = new System.Collections.Generic.List<(int start, int len, string matched, string key)>();
            // One flag per character marks positions already claimed by an accepted match; this is
            // what keeps the final spans disjoint.
            bool[] covered = new bool[fullText.Length];
            foreach (var kvp in sorted)
            {
                int idx = 0;
                while (idx < fullText.Length)
                {
                    // Each search resumes at idx, so every occurrence of the term is visited left
                    // to right.
                    int found = fullText.IndexOf(kvp.term, idx, StringComparison.OrdinalIgnoreCase);
                    if (found < 0) break;
                    bool overlap = false;
                    for (int i = found; i < found + kvp.term.Length; i++)
                    {
                        if (covered[i]) { overlap = true; break; }
                    }
                    // Both neighbours must be non-alphanumeric or the text edge. For example,
                    // "ram" found at index 4 of "program" is rejected because the preceding 'g' is
                    // a letter.
                    bool leftOk = (found == 0) || !char.IsLetterOrDigit(fullText[found - 1]);
                    bool rightOk = (found + kvp.term.Length == fullText.Length) || !char.IsLetterOrDigit(fullText[found + kvp.term.Length]);
                    if (!overlap && leftOk && rightOk)
                    {
                        for (int i = found; i < found + kvp.term.Length; i++) covered[i] = true;
                        string matched = fullText.Substring(found, kvp.term.Length);
                        matches.Add((found, kvp.term.Length, matched, kvp.key));
                    }
                    // The scan moves past the occurrence whether it was accepted or not; term
                    // length is at least 3, so the loop always advances.
                    idx = found + kvp.term.Length;
                }
            }
            // Matches were gathered term by term, not in text order, so they are sorted by start
            // before the text is stitched together.
            matches.Sort((a, b) => a.start.CompareTo(b.start));
            int cursor = 0;
            foreach (var m in matches)
            {
                // Text between the previous match end and this match start is emitted as a plain
                // run.
                if (m.start > cursor) tb.Inlines.Add(new Run(fullText.Substring(cursor, m.start - cursor)));
                tb.Inlines.Add(BuildJargonRun(m.matched, m.key));
                cursor = m.start + m.len;
            }
            // Any text after the last match becomes a final plain run.
            if (cursor < fullText.Length) tb.Inlines.Add(new Run(fullText.Substring(cursor)));
        }

        // Smart auto detection TextBlock : scans GlossaryService
        // and wraps every matching Term as a clickable jargon Run.
        internal TextBlock JargonAutoText(double fontSize, string fullText, string excludeKey = null)
        {
            // Empty text returns a block that sets only font family and size.
            if (string.IsNullOrEmpty(fullText))
                return new TextBlock { FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = fontSize };
            var pairs = new System.Collections.Generic.List<(string term, string key)>();
            foreach (var e in DiagHubv2.Services.GlossaryService.All())
            {
                if (e == null) continue;
                if (string.IsNullOrEmpty(e.Term) || string.IsNullOrEmpty(e.Key)) continue;
                // Entries whose key equals excludeKey (compared case-insensitively) are left out,
                // so that term is not turned into a link.
                if (!string.IsNullOrEmpty(excludeKey) && string.Equals(e.Key, excludeKey, StringComparison.OrdinalIgnoreCase)) continue;
                if (e.Term.Length < 3) continue;
                pairs.Add((e.Term, e.Key));
            }
            // The filtered pairs go to JargonInText, which styles the block and does the matching.
            return JargonInText(fontSize, fullText, pairs.ToArray());
        }

        // Inline version : detect any of the provided (term, key) matches
        // inside fullText and wrap each match as a clickable jargon Run.
        internal TextBlock JargonInText(double fontSize, string fullText, params (string term, string key)[] keywords)
        {
            // Shared styling for jargon text; the line height is the font size plus 6, so a size
            // of 14 gives 20.
            var tb = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = fontSize,
                Foreground = new SolidColorBrush(Color.FromRgb(0xC5, 0xF2, 0xFB)),
                TextWrapping = TextWrapping.Wrap,
                LineHeight = fontSize + 6
            };
            if (string.IsNullOrEmpty(fullText)) return tb;
            // With no keywords, the text is added as a single plain run.
            if (keywords == null || keywords.Length == 0)
            {
                tb.Inlines.Add(new Run(fullText));
                return tb;
            }
            // Unlike the glossary-driven callers, this path drops only empty terms and applies no
            // minimum length; a zero-length term would find a match at every index.
            var ordered = keywords.Where(k => !string.IsNullOrEmpty(k.term)).OrderByDescending(k => k.term.Length).ToArray();
            var matches = new System.Collections.Generic.List<(int start, int len, string matched, string key)>();
            bool[] covered = new bool[fullText.Length];
            foreach (var kvp in ordered)
            {
                int idx = 0;
                while (idx < fullText.Length)
                {
                    // The matching from here on is the same as in SetJargonInlines:
                    // case-insensitive search, overlap check against covered, and whole-word
                    // check.
                    int found = fullText.IndexOf(kvp.term, idx, StringComparison.OrdinalIgnoreCase);
                    if (found < 0) break;
                    bool overlap = false;
                    for (int i = found; i < found + kvp.term.Length; i++)
                    {
                        if (covered[i]) { overlap = true; break; }
                    }
                    // Require word-boundary on BOTH sides so a term never
                    // matches inside a longer word.
                    bool leftOk = (found == 0) || !char.IsLetterOrDigit(fullText[found - 1]);
                    bool rightOk = (found + kvp.term.Length == fullText.Length) || !char.IsLetterOrDigit(fullText[found + kvp.term.Length]);
                    if (!overlap && leftOk && rightOk)
                    {
                        for (int i = found; i < found + kvp.term.Length; i++) covered[i] = true;
                        string matched = fullText.Substring(found, kvp.term.Length);
                        matches.Add((found, kvp.term.Length, matched, kvp.key));
                    }
                    // Advancing by the term length (at least 1 here) guarantees the while loop
                    // ends.
                    idx = found + kvp.term.Length;
                }
            }
            // Sorting by start puts the disjoint spans in reading order for the run assembly
            // below.
            matches.Sort((a, b) => a.start.CompareTo(b.start));
            int cursor = 0;
            foreach (var m in matches)
            {
                if (m.start > cursor) tb.Inlines.Add(new Run(fullText.Substring(cursor, m.start - cursor)));
                tb.Inlines.Add(BuildJargonRun(m.matched, m.key));
                cursor = m.start + m.len;
            }
            if (cursor < fullText.Length) tb.Inlines.Add(new Run(fullText.Substring(cursor)));
            return tb;
        }

        // ---------- Full-screen GlossaryPage rendering helpers ---------
        private static Color GetCategoryColor(string cat)
        {
            // A null category is looked up as the empty string; any category with no entry falls
            // back to the default cyan accent.
            if (_categoryColors.TryGetValue(cat ?? "", out var c)) return c;
            return Color.FromRgb(0x22, 0xD3, 0xEE);
        }

        // Open the glossary as a navigable full-screen page (from MENU > GLOSSARY).
        // When opened on the Home view, the search query and selection are cleared.
        internal void ShowGlossaryPage()
        {
            // Only the Home view resets search and selection; Category and Detail keep their
            // state, so reopening returns to the same place.
            if (_glossaryView == GlossaryView.Home)
            {
                _glossarySearchText = "";
                _glossarySelectedCategory = null;
                _glossarySelectedTermKey = null;
            }
            // The content is rebuilt on every open, because HideGlossaryPage clears the children
            // once its fade-out ends.
            BuildGlossaryContent();
            GlossaryOverlay.Visibility = Visibility.Visible;
            // Opacity is forced to 0 first so the 220 ms fade always starts from invisible, even
            // after a hide.
            GlossaryOverlay.Opacity = 0;
            GlossaryOverlay.BeginAnimation(UIElement.OpacityProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(220))));
            // Auto-focus search box
            if (_glossarySearchBox != null) _glossarySearchBox.Focus();
            // '/' keyboard shortcut
            if (!_glossaryHotkeyHooked)
            {
                // The flag makes sure the '/' handler is attached once; otherwise each open would
                // add another handler.
                _glossaryHotkeyHooked = true;
                this.GlossaryOverlay.PreviewKeyDown += (s, e) =>
                {
                    // The handler stays attached after the overlay is hidden, so it checks
                    // visibility itself.
                    if (this.GlossaryOverlay.Visibility != Visibility.Visible) return;
                    // Both the main '/' key (Oem2) and the numpad divide key jump to search. The
                    // key is consumed only when the box is not already focused, so '/' can still
                    // be typed into a query.
                    if (e.Key == System.Windows.Input.Key.Oem2 || e.Key == System.Windows.Input.Key.Divide)
                    {
                        if (_glossarySearchBox != null && !_glossarySearchBox.IsKeyboardFocused)
                        {
                            _glossarySearchBox.Focus();
                            _glossarySearchBox.SelectAll();
                            e.Handled = true;
                        }
                    }
                };
            }
        }

        // Track recently opened terms (max 4).
        private void PushRecentTerm(string termKey)
        {
            if (string.IsNullOrEmpty(termKey)) return;
            // Case-insensitive removal stops duplicates; the term then moves to the front. For
            // example, [a,b,c,d] plus "C" gives [C,a,b,d], and then adding "e" gives [e,C,a,b]
            // after index 4 is trimmed.
            _glossaryRecentTerms.RemoveAll(t => string.Equals(t, termKey, StringComparison.OrdinalIgnoreCase));
            _glossaryRecentTerms.Insert(0, termKey);
            while (_glossaryRecentTerms.Count > 4) _glossaryRecentTerms.RemoveAt(4);
        }

        // Open the page directly on a specific term detail view.
        internal void ShowGlossaryPage(string termKey)
        {
            // The view is set to Detail before the call, so the Home reset inside ShowGlossaryPage
            // is skipped and the chosen term survives.
            _glossarySelectedTermKey = termKey;
            _glossaryView = GlossaryView.Detail;
            ShowGlossaryPage();
        }

        internal void HideGlossaryPage()
        {
            // The fade starts from the current opacity, so hiding during the fade-in continues
            // without a jump.
            var anim = new System.Windows.Media.Animation.DoubleAnimation(GlossaryOverlay.Opacity, 0,
                new Duration(TimeSpan.FromMilliseconds(180)));
            // The overlay is collapsed and its children cleared only after the fade ends, so
            // content stays visible while it fades.
            anim.Completed += (s, e) =>
            {
                GlossaryOverlay.Visibility = Visibility.Collapsed;
                GlossaryContent.Children.Clear();
            };
            GlossaryOverlay.BeginAnimation(UIElement.OpacityProperty, anim);
        }

        private void GlossaryBackdrop_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            HideGlossaryPage();
        }

        // ESC navigation: clear the search first, then return to Home.
        // Returns true if the ESC was consumed (so caller doesn't close page).
        internal bool TryGlossaryEscapeBack()
        {
            // Escape works in two stages: a non-blank search is cleared first and the current view
            // stays.
            if (!string.IsNullOrWhiteSpace(_glossarySearchText))
            {
                _glossarySearchText = "";
                if (_glossarySearchBox != null) _glossarySearchBox.Text = "";
                RebuildBody();
                return true;
            }
            // With no search, any non-Home view returns to Home with selection cleared.
            if (_glossaryView != GlossaryView.Home)
            {
                _glossaryView = GlossaryView.Home;
                _glossarySelectedCategory = null;
                _glossarySelectedTermKey = null;
                RebuildBody();
                RebuildBreadcrumb();
                return true;
            }
            // False means Escape was not used here, so the caller may close the page.
            return false;
        }

        private void BuildGlossaryContent()
        {
            GlossaryContent.Children.Clear();
            // Rows and columns are cleared as well as children, because the same grid is rebuilt
            // on each open.
            GlossaryContent.RowDefinitions.Clear();
            GlossaryContent.ColumnDefinitions.Clear();
            bool fr = _lang == "fr";

            // Row 0 holds the header and row 1 the breadcrumb/search bar, both sized to content;
            // row 2, the body, takes the remaining height.
            GlossaryContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GlossaryContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GlossaryContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var header = BuildGlossaryHeader(fr);
            Grid.SetRow(header, 0);
            GlossaryContent.Children.Add(header);

            var subHeader = new StackPanel();
            subHeader.Children.Add(BuildSubHeader(fr));
            // A 1 px divider. The GradientStops set in the initializer replace the constructor's
            // two stops, so the line fades from transparent to cyan at the middle and back to
            // transparent.
            subHeader.Children.Add(new Border
            {
                Height = 1, Margin = new Thickness(0, 14, 0, 0),
                Background = new LinearGradientBrush(
                    Color.FromArgb(0x00, 0x22, 0xD3, 0xEE),
                    Color.FromArgb(0x78, 0x22, 0xD3, 0xEE), 0)
                {
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop(Color.FromArgb(0x00, 0x22, 0xD3, 0xEE), 0),
                        new GradientStop(Color.FromArgb(0x78, 0x22, 0xD3, 0xEE), 0.5),
                        new GradientStop(Color.FromArgb(0x00, 0x22, 0xD3, 0xEE), 1)
                    },
                    StartPoint = new Point(0, 0), EndPoint = new Point(1, 0)
                }
            });
            Grid.SetRow(subHeader, 1);
            GlossaryContent.Children.Add(subHeader);

            // Only this body grid is replaced when navigating; the header and sub-header stay in
            // place.
            _glossaryBody = new Grid { Margin = new Thickness(0, 16, 0, 0) };
            Grid.SetRow(_glossaryBody, 2);
            GlossaryContent.Children.Add(_glossaryBody);

            // Initial body
            RebuildBody();
        }

        private FrameworkElement BuildSubHeader(bool fr)
        {
            // Three columns: breadcrumb sized to content, a flexible spacer, and a search box
            // fixed at 280 px.
            var row = new Grid { Margin = new Thickness(0, 14, 0, 0) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });

            _glossaryBreadcrumb = new StackPanel
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            Grid.SetColumn(_glossaryBreadcrumb, 0);
            row.Children.Add(_glossaryBreadcrumb);

            // The breadcrumb panel was just created, so it is filled here for the current view.
            RebuildBreadcrumb();

            // Right: search field
            var searchBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x14, 0x22, 0xD3, 0xEE)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x50, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(10, 6, 10, 6),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            // The box starts from _glossarySearchText, so a query kept across a close and reopen
            // appears again.
            _glossarySearchBox = new TextBox
            {
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = new SolidColorBrush(Color.FromRgb(0xDC, 0xF0, 0xFC)),
                CaretBrush = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Text = _glossarySearchText ?? ""
            };
            // The hint sits in the same cell as the text box and is not hit-testable, so clicks
            // pass through to the box.
            var placeholder = new TextBlock
            {
                Text = T("glossarySearchHint"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(0x64, 0x96, 0xC8, 0xD7)),
                IsHitTestVisible = false,
                Visibility = string.IsNullOrEmpty(_glossarySearchText) ? Visibility.Visible : Visibility.Collapsed
            };
            // Each edit updates the shared search text, toggles the hint and rebuilds the body, so
            // results follow typing.
            _glossarySearchBox.TextChanged += (s, e) =>
            {
                _glossarySearchText = _glossarySearchBox.Text ?? "";
                placeholder.Visibility = string.IsNullOrEmpty(_glossarySearchText) ? Visibility.Visible : Visibility.Collapsed;
                RebuildBody();
            };
            var searchInner = new Grid();
            searchInner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchInner.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(_glossarySearchBox, 0);
            Grid.SetColumn(placeholder, 0);
            searchInner.Children.Add(_glossarySearchBox);
            searchInner.Children.Add(placeholder);
            var clearBtn = new TextBlock
            {
                Text = "✕",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0x96, 0xC8, 0xD7)),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 0, 0),
                Visibility = string.IsNullOrEmpty(_glossarySearchText) ? Visibility.Collapsed : Visibility.Visible
            };
            // Setting Text to empty raises TextChanged, which rebuilds the body and hides this
            // button.
            clearBtn.MouseLeftButtonUp += (s, e) => { _glossarySearchText = ""; if (_glossarySearchBox != null) _glossarySearchBox.Text = ""; };
            // This handler was added after the first one, so it runs after it and reads the
            // already-updated _glossarySearchText.
            _glossarySearchBox.TextChanged += (s, e) =>
            {
                clearBtn.Visibility = string.IsNullOrEmpty(_glossarySearchText) ? Visibility.Collapsed : Visibility.Visible;
            };
            Grid.SetColumn(clearBtn, 1);
            searchInner.Children.Add(clearBtn);

            searchBorder.Child = searchInner;
            Grid.SetColumn(searchBorder, 2);
            row.Children.Add(searchBorder);

            return row;
        }

        private void RebuildBreadcrumb()
        {
            // Nothing is done before BuildSubHeader has created the panel.
            if (_glossaryBreadcrumb == null) return;
            _glossaryBreadcrumb.Children.Clear();
            // The Home view shows no breadcrumb.
            if (_glossaryView == GlossaryView.Home) return;

            // The accent is cyan by default, or the colour of the selected category or of the
            // detailed term's category.
            Color accent = Color.FromRgb(0x22, 0xD3, 0xEE);
            if (_glossaryView == GlossaryView.Category && !string.IsNullOrEmpty(_glossarySelectedCategory))
                accent = GetCategoryColor(_glossarySelectedCategory);
            else if (_glossaryView == GlossaryView.Detail && !string.IsNullOrEmpty(_glossarySelectedTermKey))
            {
                var t = DiagHubv2.Services.GlossaryService.Get(_glossarySelectedTermKey);
                if (t != null) accent = GetCategoryColor(t.Category);
            }

            // The Home pill resets view, selection and search. Clearing the box also fires
            // TextChanged, which rebuilds the body again.
            var homeBtn = BuildBackPill(T("glossaryBreadcrumbHome"), accent, () =>
            {
                _glossaryView = GlossaryView.Home;
                _glossarySelectedCategory = null;
                _glossarySelectedTermKey = null;
                _glossarySearchText = "";
                if (_glossarySearchBox != null) _glossarySearchBox.Text = "";
                RebuildBody(); RebuildBreadcrumb();
            });
            _glossaryBreadcrumb.Children.Add(homeBtn);

            // After the pill, a separator and the category name, or the term's display name for
            // Detail, are shown in the accent colour.
            if (_glossaryView == GlossaryView.Category && !string.IsNullOrEmpty(_glossarySelectedCategory))
            {
                _glossaryBreadcrumb.Children.Add(new TextBlock
                {
                    Text = "  ·  " + _glossarySelectedCategory,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xC8, accent.R, accent.G, accent.B)),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                });
            }
            else if (_glossaryView == GlossaryView.Detail && !string.IsNullOrEmpty(_glossarySelectedTermKey))
            {
                var t = DiagHubv2.Services.GlossaryService.Get(_glossarySelectedTermKey);
                if (t != null)
                {
                    _glossaryBreadcrumb.Children.Add(new TextBlock
                    {
                        Text = "  ·  " + t.Term,
                        FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Color.FromArgb(0xC8, accent.R, accent.G, accent.B)),
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    });
                }
            }
        }

        private void RebuildBody()
        {
            // Nothing is done before BuildGlossaryContent has created the body grid.
            if (_glossaryBody == null) return;
            _glossaryBody.Children.Clear();
            _glossaryBody.RowDefinitions.Clear();
            _glossaryBody.ColumnDefinitions.Clear();

            bool fr = _lang == "fr";

            // Search pre-empts everything
            if (!string.IsNullOrWhiteSpace(_glossarySearchText))
            {
                // Any non-blank query shows results no matter which view is selected; the view is
                // kept and comes back once the query is cleared.
                BuildSearchResultsView(fr);
            }
            else
            {
                switch (_glossaryView)
                {
                    case GlossaryView.Home:     BuildViewHome(fr); break;
                    case GlossaryView.Category: BuildViewCategory(fr); break;
                    case GlossaryView.Detail:   BuildViewDetail(fr); break;
                }
            }
            // The breadcrumb is refreshed after every body rebuild so it matches the current view.
            RebuildBreadcrumb();
            // Animate body opening
            _glossaryBody.Opacity = 0;
            // A 160 ms fade-in with a cubic ease-out, applied on each rebuild so view changes and
            // search updates fade in.
            _glossaryBody.BeginAnimation(UIElement.OpacityProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(160)))
                {
                    EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
                });
        }
    }
}

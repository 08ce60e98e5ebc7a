/*
 * Drives a tips overlay with two views, a category grid (Home) and a list of tips for one category
 * or for myths. The current view is held in _tipsView and _tipsCategory. Every navigation method
 * sets that state and then calls BuildTipsContent, which clears TipsContent and rebuilds it
 * entirely from GlossaryService.All(). The home view turns category cards into navigation through
 * OpenTipsCategory, and the back pill in the category view returns through TipsBackToHome.
 * ShowTipsPage always starts on Home, and HideTipsPage fades the overlay out before clearing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Resetting to Home here means reopening the overlay never resumes the category that was
        /// last open.
        /// </summary>
        internal void ShowTipsPage()
        {
            _tipsView = TipsView.Home;
            _tipsCategory = null;
            BuildTipsContent();
            TipsOverlay.Visibility = Visibility.Visible;
            TipsOverlay.Opacity = 0;
            TipsOverlay.BeginAnimation(System.Windows.UIElement.OpacityProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(220))));
        }

        internal void HideTipsPage()
        {
            // The fade starts from the current opacity, so closing during the 220 ms fade-in
            // continues smoothly instead of jumping back to 1.
            var fade = new System.Windows.Media.Animation.DoubleAnimation(TipsOverlay.Opacity, 0, new Duration(TimeSpan.FromMilliseconds(180)));
            // Clearing happens only once the fade ends, so the content stays visible while it
            // fades. BuildTipsContent clears the grid again on the next opening anyway.
            fade.Completed += (s, e) =>
            {
                TipsOverlay.Visibility = Visibility.Collapsed;
                TipsContent.Children.Clear();
            };
            TipsOverlay.BeginAnimation(System.Windows.UIElement.OpacityProperty, fade);
        }

        private void TipsBackdrop_Click(object sender, MouseButtonEventArgs e) => HideTipsPage();

        /// <summary>
        /// Receives either a glossary category name or TipsMythsKey. BuildTipsCategoryView tells
        /// the two apart by comparing against TipsMythsKey.
        /// </summary>
        private void OpenTipsCategory(string category)
        {
            _tipsView = TipsView.Category;
            _tipsCategory = category;
            BuildTipsContent();
        }

        private void TipsBackToHome()
        {
            _tipsView = TipsView.Home;
            _tipsCategory = null;
            BuildTipsContent();
        }

        /// <summary>
        /// Row and column definitions are cleared together with the children, because the grid is
        /// reused on every rebuild and would otherwise collect extra rows. Row 0 holds the header
        /// and the star row 1 holds the scrolling body.
        /// </summary>
        private void BuildTipsContent()
        {
            TipsContent.Children.Clear();
            TipsContent.RowDefinitions.Clear();
            TipsContent.ColumnDefinitions.Clear();

            bool fr = _lang == "fr";

            // Count tips and myths
            int totalTips = 0, totalMyths = 0;
            foreach (var e in GlossaryService.All())
            {
                // Entries with a null CareTips list are skipped, so they add nothing to either
                // total. These totals cover every entry whatever its category, so they can exceed
                // the sum of the counts shown on the home cards.
                if (e.CareTips == null) continue;
                foreach (var t in e.CareTips)
                {
                    if (t.IsMyth) totalMyths++; else totalTips++;
                }
            }

            TipsContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TipsContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var header = BuildTipsHeader(fr, totalTips, totalMyths);
            Grid.SetRow(header, 0);
            TipsContent.Children.Add(header);

            var scroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Margin = new Thickness(0, 18, 0, 0)
            };
            var body = new StackPanel();
            scroll.Content = body;
            Grid.SetRow(scroll, 1);
            TipsContent.Children.Add(scroll);

            if (_tipsView == TipsView.Home) BuildTipsHomeView(body, fr);
            else BuildTipsCategoryView(body, fr);
        }

        private void BuildTipsHomeView(StackPanel body, bool fr)
        {
            body.Children.Add(new TextBlock
            {
                Text = fr ? "Choisis une catégorie d'astuces à explorer." : "Pick a tip category to explore.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 16,
                Foreground = new SolidColorBrush(Color.FromArgb(190, 197, 242, 251)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 18)
            });

            // Count tips per category from glossary (exclude myths).
            var counts = new Dictionary<string, int>();
            foreach (var e in GlossaryService.All())
            {
                if (e.CareTips == null) continue;
                // Only non-myth tips are counted here, and n == 0 skips the entry. A category
                // whose tips are all myths therefore gets no card of its own.
                int n = e.CareTips.Count(t => !t.IsMyth);
                if (n == 0) continue;
                // A null category is counted under "". It only gets a card if
                // GlossaryService.Categories() contains "", because the filter below drops every
                // name that is not in that list.
                var cat = e.Category ?? "";
                counts[cat] = counts.TryGetValue(cat, out var c) ? c + n : n;
            }

            // Ordered categories: follow the canonical Categories list order, keep only those with data.
            var cats = GlossaryService.Categories()
                .Where(c => counts.ContainsKey(c))
                .ToList();

            // This count also feeds the header total, and it decides whether the extra myths card
            // is added after the category cards.
            int mythsCount = GlossaryService.All()
                .Where(e => e.CareTips != null)
                .SelectMany(e => e.CareTips)
                .Count(t => t.IsMyth);

            int totalCards = cats.Count + (mythsCount > 0 ? 1 : 0);
            // Five or more cards give 5 columns, 4 or 5 cards give 4, and fewer give at least 2.
            // Rows are rounded up: 7 cards give 5 columns and 2 rows, 3 cards give 3 columns and 1
            // row, and 0 cards give 2 columns and 0 rows.
            int columns = totalCards >= 6 ? 5 : totalCards >= 4 ? 4 : Math.Max(2, totalCards);
            int rows = (int)Math.Ceiling(totalCards / (double)columns);

            var grid = new UniformGrid
            {
                Rows = rows,
                Columns = columns
            };

            int animIndex = 0;
            foreach (var c in cats)
            {
                int count = counts[c];
                // The plural form is used only when the count is above 1. For example, 1 gives "1
                // tip" and 3 gives "3 tips" (in French "astuce"/"astuces").
                string meta = count.ToString() + (fr ? (count > 1 ? " astuces" : " astuce") : (count > 1 ? " tips" : " tip"));
                var card = BuildCategoryCard(c, count, fr, GetCategoryTeaser(c, fr), meta, cat => OpenTipsCategory(cat));
                StaggerIn(card, animIndex++);
                grid.Children.Add(card);
            }

            if (mythsCount > 0)
            {
                string metaText = mythsCount.ToString() + (fr ? (mythsCount > 1 ? " idées reçues" : " idée reçue") : (mythsCount > 1 ? " myths" : " myth"));
                // The myths card uses a fixed title, a red accent and a ✕ glyph. Its callback
                // ignores the argument it receives and always opens TipsMythsKey.
                var card = BuildCategoryCard(
                    fr ? "Idées reçues" : "Myths",
                    mythsCount,
                    fr,
                    fr ? "Croyances contredites par les sources fabricants." : "Beliefs contradicted by manufacturer sources.",
                    metaText,
                    _ => OpenTipsCategory(TipsMythsKey),
                    "✕",
                    Color.FromRgb(248, 113, 113));
                StaggerIn(card, animIndex++);
                grid.Children.Add(card);
            }

            body.Children.Add(grid);
        }

        // Fade-in entrance with a small delay offset per card for stagger effect.
        private void StaggerIn(UIElement el, int index)
        {
            el.Opacity = 0;
            var anim = new System.Windows.Media.Animation.DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(280)))
            {
                // Each card starts 60 ms after the one before it. Card 3, for example, begins at
                // 180 ms and is fully shown at 460 ms. Since the myths card takes the next index,
                // it appears last.
                BeginTime = TimeSpan.FromMilliseconds(60 * index),
                EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            };
            el.BeginAnimation(System.Windows.UIElement.OpacityProperty, anim);
        }

        private void BuildTipsCategoryView(StackPanel body, bool fr)
        {
            // Outside the myths view, _tipsCategory is expected to be non-null because
            // OpenTipsCategory set it. The ! on the next lines relies on this.
            bool isMyths = _tipsCategory == TipsMythsKey;
            var accent = isMyths ? Color.FromRgb(248, 113, 113) : GetCategoryColor(_tipsCategory);
            var displayLabel = isMyths ? (fr ? "Idées reçues" : "Myths") : _tipsCategory!;
            body.Children.Add(BuildTipsBreadcrumb(displayLabel, accent, fr));

            if (isMyths)
            {
                body.Children.Add(new TextBlock
                {
                    Text = fr
                        ? "Ces croyances populaires sont contredites par les sources fabricants ou peer-reviewed."
                        : "These widespread beliefs are contradicted by manufacturer or peer-reviewed sources.",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 12,
                    FontStyle = FontStyles.Italic,
                    Foreground = new SolidColorBrush(Color.FromArgb(180, 248, 150, 150)),
                    Margin = new Thickness(0, 0, 0, 12),
                    TextWrapping = TextWrapping.Wrap
                });
            }

            var pairs = new List<Tuple<GlossaryEntry, CareTip>>();
            foreach (var entry in GlossaryService.All())
            {
                if (entry.CareTips == null) continue;
                foreach (var t in entry.CareTips)
                {
                    // Myths are collected from every category, while regular tips must match the
                    // open category exactly by string. The cards keep the order of
                    // GlossaryService.All() and of each entry's CareTips.
                    if (isMyths)
                    {
                        if (t.IsMyth) pairs.Add(Tuple.Create(entry, t));
                    }
                    else
                    {
                        if (!t.IsMyth && entry.Category == _tipsCategory)
                            pairs.Add(Tuple.Create(entry, t));
                    }
                }
            }

            foreach (var p in pairs)
            {
                // In the category view each card is coloured by its entry's category. Because of
                // the filter above, that category always equals the open one, so all cards share
                // one accent.
                var tipAccent = isMyths ? accent : GetCategoryColor(p.Item1.Category);
                body.Children.Add(BuildTipCard(p.Item1, p.Item2, tipAccent, p.Item2.IsMyth, fr));
            }
        }

        // Title row: glowing "ASTUCES" label with the tip and myth totals, close X on the right.
        private Grid BuildTipsHeader(bool fr, int totalTips, int totalMyths)
        {
            var gold = Color.FromRgb(245, 200, 50);
            var h = new Grid();
            h.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            h.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleStack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            titleStack.Children.Add(new TextBlock
            {
                Text = fr ? "ASTUCES" : "TIPS",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(gold),
                VerticalAlignment = VerticalAlignment.Center,
                Effect = new DropShadowEffect { Color = gold, BlurRadius = 12, ShadowDepth = 0, Opacity = 0.6 }
            });
            // Counts of 0 or 1 take the singular form. For example, 1 tip and 3 myths give "  ·  1
            // tip  ·  3 myths".
            titleStack.Children.Add(new TextBlock
            {
                Text = "  ·  " + totalTips + (fr ? (totalTips > 1 ? " astuces" : " astuce") : (totalTips > 1 ? " tips" : " tip"))
                     + "  ·  " + totalMyths + (fr ? (totalMyths > 1 ? " idées reçues" : " idée reçue") : (totalMyths > 1 ? " myths" : " myth")),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 1, 0, 0)
            });
            Grid.SetColumn(titleStack, 0);
            h.Children.Add(titleStack);

            var x = new Button
            {
                Content = "\u2715",
                Width = 28,
                Height = 28,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromRgb(0x95, 0xC8, 0xD7)),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                Cursor = Cursors.Hand
            };
            x.Click += (s, e) => HideTipsPage();
            Grid.SetColumn(x, 1);
            h.Children.Add(x);
            return h;
        }

        // One tip: the glossary term it belongs to, the tip text (myths prefixed), its source.
        private Border BuildTipCard(GlossaryEntry entry, CareTip tip, Color accent, bool isMyth, bool fr)
        {
            var stack = new StackPanel();
            // A non-empty Icon is placed before the term with two spaces. Without one, only the
            // term is shown.
            stack.Children.Add(new TextBlock
            {
                Text = (string.IsNullOrEmpty(entry.Icon) ? "" : entry.Icon + "  ") + entry.Term,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(accent),
                Margin = new Thickness(0, 0, 0, 6)
            });
            // English falls back to the French text when no translation exists.
            string text = fr ? tip.Fr : (string.IsNullOrEmpty(tip.En) ? tip.Fr : tip.En);
            stack.Children.Add(new TextBlock
            {
                Text = isMyth ? (fr ? "Idée reçue : " : "Myth: ") + text : text,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                LineHeight = 20,
                Foreground = isMyth
                    ? new SolidColorBrush(Color.FromArgb(0xE4, 0xF8, 0xD6, 0xD6))
                    : new SolidColorBrush(Color.FromRgb(0xE6, 0xF6, 0xFB)),
                TextWrapping = TextWrapping.Wrap
            });
            // The source line is added only when Source is non-empty, so tips without a source
            // have no trailing line.
            if (!string.IsNullOrEmpty(tip.Source))
            {
                stack.Children.Add(new TextBlock
                {
                    Text = (fr ? "Source : " : "Source: ") + tip.Source,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    Foreground = new SolidColorBrush(Color.FromArgb(160, 150, 200, 215)),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 8, 0, 0)
                });
            }
            return new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(90, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 14, 16, 14),
                Margin = new Thickness(0, 0, 0, 10),
                Child = stack
            };
        }

        private Border BuildBackPill(string text, Color accent, Action onClick)
        {
            // The idle and hover backgrounds are the accent at alpha 30 and 64. The border uses
            // alpha 130 and the glow opacity 0.28, so the pill works with any accent colour.
            var bgIdle = Color.FromArgb(30, accent.R, accent.G, accent.B);
            var bgHover = Color.FromArgb(64, accent.R, accent.G, accent.B);

            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(new TextBlock
            {
                Text = "←",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(accent),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            });
            content.Children.Add(new TextBlock
            {
                Text = text,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(accent),
                VerticalAlignment = VerticalAlignment.Center
            });

            var pill = new Border
            {
                Background = new SolidColorBrush(bgIdle),
                BorderBrush = new SolidColorBrush(Color.FromArgb(130, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(15, 10, 17, 10),
                Cursor = System.Windows.Input.Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Center,
                Child = content,
                Effect = new DropShadowEffect
                {
                    Color = accent,
                    BlurRadius = 10,
                    ShadowDepth = 0,
                    Opacity = 0.28
                }
            };
            pill.MouseEnter += (s, e) => pill.Background = new SolidColorBrush(bgHover);
            pill.MouseLeave += (s, e) => pill.Background = new SolidColorBrush(bgIdle);
            // Marking the release as handled stops it from bubbling on to handlers on ancestor
            // elements. onClick then rebuilds the content, which removes this pill.
            pill.MouseLeftButtonUp += (s, e) => { e.Handled = true; onClick(); };
            return pill;
        }

        private FrameworkElement BuildTipsBreadcrumb(string label, Color accent, bool fr)
        {
            var sep = new TextBlock
            {
                Text = "  ›  ",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(110, 197, 242, 251)),
                VerticalAlignment = VerticalAlignment.Center
            };
            var labelTb = new TextBlock
            {
                Text = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(accent),
                VerticalAlignment = VerticalAlignment.Center
            };

            // The back pill uses the same gold as the header title and always leads to
            // TipsBackToHome. The separator and the label in the category's accent follow it.
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 14),
                Children = { BuildBackPill(fr ? "Astuces" : "Tips", Color.FromRgb(245, 200, 50), TipsBackToHome), sep, labelTb }
            };
        }
    }
}

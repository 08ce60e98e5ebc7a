/*
 * Builds the glossary screens of the main window as WPF elements created in code: a home hub with
 * a row of recently viewed terms above a grid of animated category cards, a category view with a
 * term list beside a detail pane, a standalone detail view, and a search results column. Each
 * builder adds its content to the shared _glossaryBody grid. Several of them store the panels they
 * create in fields, and then call RefreshGlossaryList or RefreshGlossaryDetail, which fill those
 * panels. Clicks on pills and cards update the selection fields and _glossaryView, then call
 * RebuildBody to draw the new view. The fr flag picks French or English text throughout.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using DiagHubv2.Services;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Brushes = System.Windows.Media.Brushes;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Lays out the hub in up to three rows: the subtitle, the optional recently viewed pills,
        /// then the category grid in a star row that takes the remaining height. Rows are appended
        /// to _glossaryBody and then addressed as 0, 1 and 2 below, so those indices line up only
        /// when the body has no row definitions yet.
        /// </summary>
        private void BuildViewHome(bool fr)
        {
            // The recent row and its extra Auto row definition exist only when at least one recent
            // key is recorded; the same flag moves the grid from row 1 to row 2 and tightens the
            // subtitle's bottom margin from 18 to 14.
            bool hasRecent = _glossaryRecentTerms.Count > 0;

            _glossaryBody.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            if (hasRecent)
                _glossaryBody.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _glossaryBody.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Subtitle — smaller and more discreet now that "vu récemment" competes for attention
            var subtitle = new TextBlock
            {
                Text = fr ? "Choisis une catégorie à explorer." : "Pick a category to explore.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 16,
                FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromArgb(190, 197, 242, 251)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, hasRecent ? 14 : 18),
            };
            Grid.SetRow(subtitle, 0);
            _glossaryBody.Children.Add(subtitle);

            // "Vu récemment" pills row — sits ABOVE the category grid, the first interactive
            // element the user sees on the hub.
            if (hasRecent)
            {
                var recentWrapper = new StackPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 18),
                };
                recentWrapper.Children.Add(new TextBlock
                {
                    Text = fr ? "VU RÉCEMMENT" : "RECENTLY VIEWED",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 10,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(Color.FromArgb(120, 34, 211, 238)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 0, 0, 8),
                });
                // A horizontal StackPanel never wraps, so each extra recent term widens this
                // single line of pills.
                var pillsRow = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                };
                // Keys are shown in the order the collection yields them. A key that
                // GlossaryService.Get does not resolve is skipped, so the row can hold fewer pills
                // than keys, or none while still taking row 1.
                foreach (var key in _glossaryRecentTerms)
                {
                    var entry = GlossaryService.Get(key);
                    if (entry != null) pillsRow.Children.Add(BuildRecentPill(entry));
                }
                recentWrapper.Children.Add(pillsRow);
                // Row 1 is valid here only because hasRecent also added the second Auto row at the
                // top.
                Grid.SetRow(recentWrapper, 1);
                _glossaryBody.Children.Add(recentWrapper);
            }

            // Terms are counted per category so each card can show its total. Entries with a null
            // Category are counted under the empty key, which appears on the hub only if
            // Categories() returns that empty key.
            var allTerms = GlossaryService.All();
            var counts = allTerms.GroupBy(e => e.Category ?? "")
                                 .ToDictionary(g => g.Key, g => g.Count());
            // Categories with zero terms are dropped entirely.
            var sortedCats = GlossaryService.Categories()
                                 .Where(c => counts.TryGetValue(c, out int n) && n > 0)
                                 .ToList();
            // 5 columns for 6+ categories, 4 for 4-5, otherwise at least 2.
            int cats = sortedCats.Count >= 6 ? 5
                     : sortedCats.Count >= 4 ? 4
                     : Math.Max(2, sortedCats.Count);
            // Rows rounds up so a partial last row still gets space. For example, 10 categories
            // give 5 columns and 2 rows, 5 give 4 columns and 2 rows with 3 empty cells, 3 give 3
            // columns and 1 row, and a single category still gets 2 columns. With no categories,
            // rows is 0 and the grid stays empty.
            int rows = (int)Math.Ceiling((double)sortedCats.Count / cats);

            var grid = new UniformGrid
            {
                Rows = rows, Columns = cats,
                Margin = new Thickness(0, 0, 0, 0),
            };
            // cardIndex only drives the entrance delay and follows the filtered Categories()
            // order.
            int cardIndex = 0;
            foreach (var key in sortedCats)
            {
                // The indexer cannot throw here, because sortedCats kept only keys for which
                // TryGetValue succeeded.
                int termCount = counts[key];

                var card = BuildCategoryCard(key, termCount, fr, GetCategoryTeaser(key, fr));
                // --- Staggered entrance animation ---
                // Each card fades in with a 60ms stagger based on its grid order.
                card.Opacity = 0;
                // Opacity starts at 0 so a card stays hidden during its delay. For example, the
                // fourth card (cardIndex 3) begins at 180 ms and is fully shown at 460 ms.
                var fadeIn = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(280)))
                {
                    BeginTime = TimeSpan.FromMilliseconds(cardIndex * 60),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                };
                // The animation holds its final value of 1 by default, overriding the local 0 set
                // above once it completes.
                card.BeginAnimation(OpacityProperty, fadeIn);

                grid.Children.Add(card);
                cardIndex++;
            }
            // This index must match the row definitions added at the top: 2 with the recent row, 1
            // without.
            Grid.SetRow(grid, hasRecent ? 2 : 1);
            _glossaryBody.Children.Add(grid);
        }

        // One-line teaser under a category card (glossary hub and tips home). Unknown
        // categories get none, and the card then shows no teaser line.
        private static string GetCategoryTeaser(string categoryKey, bool fr)
        {
            // C# requires case labels to be compile-time constants, so the GlossaryService
            // category members used here are constant strings, and any key that differs from them
            // in spelling or case falls to default.
            switch (categoryKey)
            {
                case GlossaryService.CatMateriel: return fr ? "Processeur, mémoire, carte graphique, refroidissement." : "Processor, memory, graphics card, cooling.";
                case GlossaryService.CatStockage: return fr ? "SSD, disques durs, santé et usure." : "SSDs, hard drives, health and wear.";
                case GlossaryService.CatEnergie: return fr ? "Batterie, charge et consommation." : "Battery, charging and power use.";
                case GlossaryService.CatSysteme: return fr ? "BIOS, Windows et son entretien." : "BIOS, Windows and its upkeep.";
                case GlossaryService.CatSecurite: return fr ? "Antivirus, menaces et chiffrement." : "Antivirus, threats and encryption.";
                case GlossaryService.CatMaj: return fr ? "Les différents types de mises à jour." : "The different kinds of updates.";
                case GlossaryService.CatDemarrage: return fr ? "Ce qui se lance avec Windows." : "What starts along with Windows.";
                case GlossaryService.CatAffichage: return fr ? "Écrans, résolution et fluidité." : "Screens, resolution and smoothness.";
                case GlossaryService.CatConnectique: return fr ? "Ports et connexions sans fil." : "Ports and wireless links.";
                case GlossaryService.CatReseau: return fr ? "Box, Wi-Fi et connexion Internet." : "Router, Wi-Fi and Internet link.";
                default: return null;
            }
        }

        /// <summary>
        /// Compact horizontal pill for the "Recently viewed" row at the top of the hub.
        /// Emoji + term label. Click goes directly to the detail view.
        /// </summary>
        private Border BuildRecentPill(GlossaryEntry entry)
        {
            // The pill is tinted with its category accent: fill at alpha 22 of 255 and border at
            // 100. The hover handlers below raise the fill to 50 and restore it to 22.
            var accent = GetCategoryColor(entry.Category);
            var pill = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(22, accent.R, accent.G, accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(100, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                Padding = new Thickness(10, 5, 12, 5),
                Margin = new Thickness(4, 0, 4, 0),
                Cursor = Cursors.Hand,
            };
            var innerRow = new StackPanel { Orientation = Orientation.Horizontal };
            // A missing icon collapses to an empty string, so the emoji TextBlock is not added and
            // the pill shows only the term.
            string emoji = !string.IsNullOrEmpty(entry.Icon) ? entry.Icon : "";
            if (!string.IsNullOrEmpty(emoji))
            {
                innerRow.Children.Add(new TextBlock
                {
                    Text = emoji,
                    FontFamily = new FontFamily("Segoe UI Emoji"),
                    FontSize = 14,
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Foreground = new SolidColorBrush(accent),
                    Effect = new DropShadowEffect { Color = accent, BlurRadius = 4, ShadowDepth = 0, Opacity = 0.45 },
                });
            }
            innerRow.Children.Add(new TextBlock
            {
                Text = entry.Term,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(accent),
                VerticalAlignment = VerticalAlignment.Center,
            });
            pill.Child = innerRow;
            pill.MouseEnter += (s, e) => pill.Background = new SolidColorBrush(Color.FromArgb(50, accent.R, accent.G, accent.B));
            pill.MouseLeave += (s, e) => pill.Background = new SolidColorBrush(Color.FromArgb(22, accent.R, accent.G, accent.B));
            // The selection and view are set before RebuildBody so that the rebuild draws the
            // detail view for this entry. The category selection is left as it was, and the click
            // is logged with the recent-pill source tag before the rebuild.
            pill.MouseLeftButtonUp += (s, e) =>
            {
                // Recently-viewed pill → go directly to the term detail (skip the category list).
                _glossarySelectedTermKey = entry.Key;
                _glossaryView = GlossaryView.Detail;
                GlossaryUsageLogger.Log(entry.Key, GlossaryUsageLogger.SrcRecentPill);
                RebuildBody();
            };
            return pill;
        }

        /// <summary>
        /// Builds a single glossary category card used on the hub grid.
        /// Features:
        ///   - Subtle tilt that follows the cursor (±1.5° skew)
        ///   - Pulsing cyan border while hovering
        ///   - Scale-up animation on hover
        ///   - Emoji glow breathes while idle and intensifies on hover
        /// </summary>
        private Border BuildCategoryCard(string categoryKey, int termCount, bool fr,
            string teaser = null, string countLabel = null, Action<string> onClick = null,
            string emojiOverride = null, Color? accentOverride = null)
        {
            // emojiOverride wins, then the category lookup, then the tag emoji. The accent
            // likewise prefers accentOverride over GetCategoryColor.
            string emoji = emojiOverride
                         ?? (_categoryEmojis.TryGetValue(categoryKey, out var e) ? e : "🏷");
            var accent = accentOverride ?? GetCategoryColor(categoryKey);

            // --- Card shell ---
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(140, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 18, 16, 18),
                Margin = new Thickness(8),
                Cursor = Cursors.Hand,
            };

            var inner = new StackPanel
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            // --- Emoji (big, glowing, pulsing while card hovered) ---
            var emojiGlow = new DropShadowEffect
            {
                Color = accent, BlurRadius = 10, ShadowDepth = 0, Opacity = 0.55,
            };
            // The emoji's glow effect object is shared with the handlers below, which switch its
            // opacity between idle breathing, hover pulsing and a fixed value.
            var emojiBlock = new TextBlock
            {
                Text = emoji,
                FontFamily = new FontFamily("Segoe UI Emoji"), FontSize = 40,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 10),
                Foreground = new SolidColorBrush(accent),
                Effect = emojiGlow,
            };
            // Ambient glow pulse — slow 3200ms breath on the emoji glow opacity (0.4 → 0.65).
            // Tonal in intensity, so it won't feel jumpy; it just gives each card a sense of life.
            var breathAnim = new DoubleAnimation(0.4, 0.65, new Duration(TimeSpan.FromMilliseconds(3200)))
            {
                // AutoReverse makes one full breath 6400 ms long (3200 ms up, 3200 ms down),
                // repeated until another animation replaces it.
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
            };
            // The idle breath starts as soon as the card is built. MouseEnter replaces it, and
            // MouseLeave sets the glow to a fixed 0.55, after which the breathing does not resume
            // for this card.
            emojiGlow.BeginAnimation(DropShadowEffect.OpacityProperty, breathAnim);

            // Children stack in order: emoji, a title taken from the category key, the count line,
            // then the optional teaser. Without a countLabel, the count is singular for 0 and 1
            // and plural above 1; for example, 1 gives "1 term" and 12 gives "12 termes" in
            // French.
            inner.Children.Add(emojiBlock);

            // --- Title ---
            inner.Children.Add(new TextBlock
            {
                Text = categoryKey,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(accent),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
            });
            // Term count — smaller, dimmer, monospace to read as a "specification" stat.
            inner.Children.Add(new TextBlock
            {
                Text = countLabel ?? (termCount.ToString() + (fr
                    ? (termCount > 1 ? " termes" : " terme")
                    : (termCount > 1 ? " terms" : " term"))),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(160, 150, 200, 215)),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0),
            });

            // --- Optional one-line teaser of what the category actually covers ---
            if (!string.IsNullOrEmpty(teaser))
            {
                // MaxWidth 150 wraps the teaser into a narrow centred block, so a longer teaser
                // makes the card taller rather than wider.
                inner.Children.Add(new TextBlock
                {
                    Text = teaser,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 11,
                    LineHeight = 15,
                    Foreground = new SolidColorBrush(Color.FromArgb(150, 197, 242, 251)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 150,
                    Margin = new Thickness(0, 7, 0, 0),
                });
            }

            card.Child = inner;

            // --- Tilt + hover animation wiring ---
            card.RenderTransformOrigin = new Point(0.5, 0.5);
            // Skew is added before scale, so each point is skewed first and then scaled. An origin
            // of 0.5,0.5 makes both pivot around the card centre. Render transforms do not affect
            // layout, so neighbouring cards in the UniformGrid never shift.
            var cardScale = new ScaleTransform(1.0, 1.0);
            var cardSkew = new SkewTransform(0, 0);
            var cardXform = new TransformGroup();
            cardXform.Children.Add(cardSkew);
            cardXform.Children.Add(cardScale);
            card.RenderTransform = cardXform;

            // Border brush we mutate for the pulsing hover effect (animating Color directly
            // so the brush can keep its composite opacity).
            SolidColorBrush borderHoverBrush = null;

            // Tilt: follow cursor position with a ±1.5° skew. Intentionally subtle —
            // enough to feel alive without distorting the card.
            const double TILT_RANGE_DEG = 1.5;
            card.MouseMove += (s, args) =>
            {
                // Skips a card that has not been measured yet, where dividing by a zero width or
                // height would produce infinite or NaN angles.
                if (card.ActualWidth < 1 || card.ActualHeight < 1) return;
                var pos = args.GetPosition(card);
                // For example, x = 75 on a 100-wide card gives nx = 0.5 and AngleX = 0.75°, while
                // the top edge gives ny = -1 and AngleY = +1.5°.
                double nx = (pos.X / card.ActualWidth)  * 2.0 - 1.0;  // -1..1
                double ny = (pos.Y / card.ActualHeight) * 2.0 - 1.0;
                // In WPF an animated value outranks a local one. The tilt-back animation from
                // MouseLeave keeps holding 0, so it must be removed before the local angles below
                // can take effect.
                cardSkew.BeginAnimation(SkewTransform.AngleXProperty, null);
                cardSkew.BeginAnimation(SkewTransform.AngleYProperty, null);
                cardSkew.AngleX =  nx * TILT_RANGE_DEG;
                cardSkew.AngleY = -ny * TILT_RANGE_DEG;
            };

            card.MouseEnter += (s, args) =>
            {
                // Hover border brush; its color is animated below.
                borderHoverBrush = new SolidColorBrush(Color.FromArgb(235, 34, 211, 238));
                // A new brush on each hover gives the pulse animation a brush that only this card
                // uses. The reference is kept so MouseLeave can stop the pulse.
                card.BorderBrush = borderHoverBrush;
                card.Effect = new DropShadowEffect
                {
                    Color = Color.FromRgb(34, 211, 238),
                    BlurRadius = 28, ShadowDepth = 0, Opacity = 0.50,
                };

                // Quick scale-up on hover. Subtle enough that the tile doesn't feel cheap.
                var scaleIn = new DoubleAnimation(1.0, 1.03, new Duration(TimeSpan.FromMilliseconds(150)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                };
                // scaleIn starts explicitly from 1.0, so re-entering during the exit animation
                // snaps the card to 1.0 before it grows to 1.03 over 150 ms.
                cardScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleIn);
                cardScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleIn);

                // Pulsing cyan border — animate color between two cyan shades.
                var pulseAnim = new ColorAnimation(
                    Color.FromArgb(180, 34, 211, 238),
                    Color.FromArgb(240, 34, 211, 238),
                    new Duration(TimeSpan.FromMilliseconds(1600)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                // The border alpha swings between 180 and 240 of 255; each round trip takes 3200
                // ms because of AutoReverse.
                borderHoverBrush.BeginAnimation(SolidColorBrush.ColorProperty, pulseAnim);

                // Emoji glow kicks up on hover.
                var glowIn = new DoubleAnimation(0.55, 0.85, new Duration(TimeSpan.FromMilliseconds(900)))
                {
                    AutoReverse = true,
                    RepeatBehavior = RepeatBehavior.Forever,
                    EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut },
                };
                // Replaces the idle breath on the same effect object: the glow opacity now cycles
                // between 0.55 and 0.85, a 1800 ms round trip.
                emojiGlow.BeginAnimation(DropShadowEffect.OpacityProperty, glowIn);
            };

            card.MouseLeave += (s, args) =>
            {
                // Restores the resting border at alpha 140 as a new brush and removes the hover
                // shadow completely.
                card.BorderBrush = new SolidColorBrush(Color.FromArgb(140, 34, 211, 238));
                card.Effect = null;

                // Reverse the scale and ease the tilt back to zero.
                var scaleOut = new DoubleAnimation(1.03, 1.0, new Duration(TimeSpan.FromMilliseconds(150)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn },
                };
                // Because scaleOut starts from a fixed 1.03, leaving during a press (scale 0.97)
                // makes the card jump up before it shrinks back to 1.0.
                cardScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleOut);
                cardScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleOut);

                // tiltBack sets only a target, so each angle eases from wherever the last
                // MouseMove left it to 0 over 220 ms, then holds 0 until MouseMove clears the
                // animation.
                var tiltBack = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(220)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                };
                cardSkew.BeginAnimation(SkewTransform.AngleXProperty, tiltBack);
                cardSkew.BeginAnimation(SkewTransform.AngleYProperty, tiltBack);

                // The null check covers a leave without a matching enter. Stopping the pulse on
                // the detached brush and dropping the reference leaves the next MouseEnter to
                // create a new one.
                if (borderHoverBrush != null)
                {
                    borderHoverBrush.BeginAnimation(SolidColorBrush.ColorProperty, null);
                    borderHoverBrush = null;
                }

                // Clearing the animation lets the local value of 0.55 show; an active animation
                // would otherwise override the assignment.
                emojiGlow.BeginAnimation(DropShadowEffect.OpacityProperty, null);
                emojiGlow.Opacity = 0.55;
            };

            // Clicking with mouse-down: quick press-shrink before the mouse-up grow-back.
            card.PreviewMouseLeftButtonDown += (s, args) =>
            {
                // Only a target is given, so the press shrinks the card from its current scale,
                // normally 1.03 while hovered, to 0.97 in 80 ms.
                var pressAnim = new DoubleAnimation(0.97, new Duration(TimeSpan.FromMilliseconds(80)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                };
                cardScale.BeginAnimation(ScaleTransform.ScaleXProperty, pressAnim);
                cardScale.BeginAnimation(ScaleTransform.ScaleYProperty, pressAnim);
            };
            // Preview events tunnel and run before the bubbling MouseLeftButtonUp below, so the
            // release animation starts before the click handler can rebuild the view.
            card.PreviewMouseLeftButtonUp += (s, args) =>
            {
                // Return to hover-size quickly; MouseLeave will ease it the rest of the way out.
                var releaseAnim = new DoubleAnimation(1.03, new Duration(TimeSpan.FromMilliseconds(140)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                };
                cardScale.BeginAnimation(ScaleTransform.ScaleXProperty, releaseAnim);
                cardScale.BeginAnimation(ScaleTransform.ScaleYProperty, releaseAnim);
            };

            // A caller-supplied onClick takes over entirely and receives the category key.
            // Otherwise the card selects this category, clears any selected term, switches to the
            // category view and rebuilds.
            card.MouseLeftButtonUp += (s, args) =>
            {
                if (onClick != null)
                {
                    onClick(categoryKey);
                    return;
                }
                _glossarySelectedCategory = categoryKey;
                _glossarySelectedTermKey  = null;
                _glossaryView = GlossaryView.Category;
                RebuildBody();
            };
            return card;
        }

        /// <summary>
        /// Builds two rows: a title with the emoji and category name, then a split grid with a
        /// 280-pixel term list, a 24-pixel gap and a detail pane that takes the rest of the width.
        /// </summary>
        private void BuildViewCategory(bool fr)
        {
            _glossaryBody.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _glossaryBody.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var catColor = GetCategoryColor(_glossarySelectedCategory);
            // A null selection is looked up as the empty string, so it falls back to the tag emoji
            // unless an empty key exists; the title below also shows empty text.
            var emoji = _categoryEmojis.TryGetValue(_glossarySelectedCategory ?? "", out var e) ? e : "🏷";

            var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 16) };
            titleRow.Children.Add(new TextBlock
            {
                Text = emoji,
                FontFamily = new FontFamily("Segoe UI Emoji"), FontSize = 32,
                Margin = new Thickness(0, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(catColor),
                Effect = new DropShadowEffect { Color = catColor, BlurRadius = 7, ShadowDepth = 0, Opacity = 0.5 },
            });
            titleRow.Children.Add(new TextBlock
            {
                Text = _glossarySelectedCategory ?? "",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 26,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(catColor),
                VerticalAlignment = VerticalAlignment.Center,
            });
            Grid.SetRow(titleRow, 0);
            _glossaryBody.Children.Add(titleRow);

            var split = new Grid();
            split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });
            split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            split.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Stored in fields so RefreshGlossaryList, called at the end, writes into these new
            // elements. Disabling horizontal scrolling makes the list content measure to the
            // 280-pixel column width.
            _glossaryListScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
            _glossaryListPanel = new StackPanel();
            _glossaryListScroll.Content = _glossaryListPanel;
            Grid.SetColumn(_glossaryListScroll, 0);
            split.Children.Add(_glossaryListScroll);

            // The detail pane is tinted with the category colour: fill at alpha 20 and border at
            // 80.
            var detailBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(20, catColor.R, catColor.G, catColor.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(80, catColor.R, catColor.G, catColor.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(20, 18, 20, 18),
            };
            var detailScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
            _glossaryDetailPanel = new StackPanel();
            detailScroll.Content = _glossaryDetailPanel;
            detailBorder.Child = detailScroll;
            Grid.SetColumn(detailBorder, 2);
            split.Children.Add(detailBorder);

            Grid.SetRow(split, 1);
            _glossaryBody.Children.Add(split);

            // Both refreshes run only after the fields above point at the newly created panels;
            // the detail refresh is passed null.
            RefreshGlossaryList();
            RefreshGlossaryDetail(null);
        }

        /// <summary>
        /// Shows one term without a list. No row or column is set on the scroller, so it goes into
        /// row 0 of _glossaryBody.
        /// </summary>
        private void BuildViewDetail(bool fr)
        {
            var detailScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
            // Cap width so long descriptions / action lists don't stretch the full
            // window. 760 px lands comfortably on a 1600-wide maximized surface while
            // still fitting within a 1280-wide windowed layout.
            _glossaryDetailPanel = new StackPanel
            {
                MaxWidth = 760,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            detailScroll.Content = _glossaryDetailPanel;
            _glossaryBody.Children.Add(detailScroll);
            // The panel is assigned to the field before RefreshGlossaryDetail runs, which is
            // passed null here as in the category view.
            RefreshGlossaryDetail(null);
        }

        /// <summary>
        /// Builds a single centred column: a header line above the result list, both inside one
        /// scroller so they scroll together.
        /// </summary>
        private void BuildSearchResultsView(bool fr)
        {
            _glossaryListScroll = new ScrollViewer
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
            // Search results sit in a centered column capped at 720px.
            var resultsContainer = new StackPanel
            {
                MaxWidth = 720,
                HorizontalAlignment = HorizontalAlignment.Center,
            };
            // The header is created with no text here and kept in a field; the category view has
            // no such header.
            _glossarySearchResultsHeader = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(180, 34, 211, 238)),
                Margin = new Thickness(8, 0, 0, 12),
            };
            resultsContainer.Children.Add(_glossarySearchResultsHeader);
            _glossaryListPanel = new StackPanel();
            resultsContainer.Children.Add(_glossaryListPanel);
            // Here the scroller's content is the container, not _glossaryListPanel itself as in
            // the category view, so the list panel sits one level deeper.
            _glossaryListScroll.Content = resultsContainer;
            _glossaryBody.Children.Add(_glossaryListScroll);
            // Runs after both list fields and the header field are set, so the refresh fills the
            // list panel created just above.
            RefreshGlossaryList();
        }
    }
}

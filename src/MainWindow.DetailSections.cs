/*
 * Builds the content of the main window's detail panel: doc-style section headers, the symptom
 * pre-scan view, the per-symptom list of cause cards, explanation text, advice lists and care tips
 * drawn from the glossary. BuildSymptomPreScanContent clears the panel, adds a header row and a
 * separator, then calls AddDetailSection twice, each time wrapping content made by a helper in
 * this class. What gets built depends on shared window state read at build time: _lang (exactly
 * "fr" selects French, any other value English), _viewMode, _detailIsSymptom, _moduleData,
 * _diagnosticResults and the score-progress timer. All text and colors are fixed when the elements
 * are created, so that state must be set before these builders run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // ════════════════════════════════════════════════════════════
        // MODAL SHARED HELPERS
        // ════════════════════════════════════════════════════════════


        // In the doc-style detail panel, every section is separated by a
        // small mono header (icon + title + extending rule line) rather than
        // a colored card: bordered icon tile, mono label, gradient separator.
        private void AddDetailSection(string label, string icon,
                                       Color stateColor, Color glowColor,
                                       UIElement content,
                                       StackPanel? target = null)
        {
            // The 26-unit top margin spaces each section from the one above it, and the header's
            // 12-unit bottom margin separates the header from its content.
            var section = new StackPanel { Margin = new Thickness(0, 26, 0, 0) };

            var header = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            // Three columns: the icon tile and the label size to their content, and the star
            // column takes whatever width is left, so the rule line always reaches the right edge.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The tile is a fixed 20x20 box whose outline uses glowColor, while the glyph inside
            // uses stateColor, so callers can give the frame and the symbol different intensities.
            var iconBg = new Border
            {
                Width = 20, Height = 20,
                CornerRadius = new CornerRadius(2),
                BorderBrush = new SolidColorBrush(glowColor),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 10, 0)
            };
            iconBg.Child = new TextBlock
            {
                Text = icon,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(stateColor),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            Grid.SetColumn(iconBg, 0);
            header.Children.Add(iconBg);

            var labelTb = new TextBlock
            {
                Text = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromArgb(230, 180, 220, 235)),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            Grid.SetColumn(labelTb, 1);
            header.Children.Add(labelTb);

            // LinearGradientBrush with angle 0 runs horizontally, so the one-unit rule fades from
            // translucent cyan at the label's end to transparent at the right edge.
            var rule = new Border
            {
                Height = 1,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Background = new LinearGradientBrush(
                    Color.FromArgb(46, 34, 211, 238),
                    Colors.Transparent, 0)
            };
            Grid.SetColumn(rule, 2);
            header.Children.Add(rule);

            section.Children.Add(header);
            // Content goes below the header inside the same section. The section is appended to
            // target when one is passed and to DetailContent otherwise, so sections appear in the
            // order they are added.
            section.Children.Add(content);
            (target ?? DetailContent).Children.Add(section);
        }

        /// <summary>
        /// Matches exactly six lowercase keys, with case-sensitive comparison: "hot" returns true,
        /// "Hot" or "temperature" return false. BuildExplainContent and BuildAdviceList choose
        /// symptom-specific text only when this is true and _detailIsSymptom is also set.
        /// </summary>
        private static bool IsSymptomKey(string key)
            => key == "slow" || key == "hot" || key == "battery"
            || key == "crash" || key == "boot" || key == "noise";

        // ── Symptom pre-scan view ───────────────────────────────────────
        private void BuildSymptomPreScanContent(string moduleKey)
        {
            // Both detail containers are cleared and the tech footer is collapsed, so this view
            // replaces whatever detail was shown before. The tech container is left empty in this
            // view.
            DetailContent.Children.Clear();
            DetailTechContent.Children.Clear();
            DetailTechFooter.Visibility = Visibility.Collapsed;

            bool fr = _lang == "fr";
            Color screenLight = Color.FromRgb(0x22, 0xD3, 0xEE);
            var sc = GetStateBrushes("ok");  // accent for the icon ring (always cyan in this view)

            // Header bar with a small dedicated close button so the user
            // can exit the detail panel.
            var detHead = new Grid { Margin = new Thickness(0, 0, 0, 20) };
            // The label takes the star column and the close button the auto column, which pins the
            // button to the right edge whatever the label's length.
            detHead.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detHead.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // "SYMPTÔME · <KEY>" in the mono boot-log color
            var detLbl = new TextBlock
            {
                Text = (fr ? "SYMPTÔME · " : "SYMPTOM · ") + moduleKey.ToUpperInvariant(),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215)),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            Grid.SetColumn(detLbl, 0);
            detHead.Children.Add(detLbl);
            var detClose = new Button
            {
                Content = "×", Width = 28, Height = 28,
                Cursor = System.Windows.Input.Cursors.Hand,
                Background = System.Windows.Media.Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(64, 0x22, 0xd3, 0xee)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromArgb(178, 150, 200, 215)),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
            };
            // The close button only hides the panel. It does not clear the content built here; the
            // next build does that.
            detClose.Click += (s, e) => HideDetailPanel();
            Grid.SetColumn(detClose, 1);
            detHead.Children.Add(detClose);
            DetailContent.Children.Add(detHead);

            // Thin separator under the header for visual balance.
            DetailContent.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromArgb(31, 0x22, 0xd3, 0xee)),
                Margin = new Thickness(0, 0, 0, 0),
            });

            // ── Section 1: "What is this?" — the symptom explanation ────
            AddDetailSection(
                T("whatIs"), "?",
                screenLight, Color.FromArgb(0x80, screenLight.R, screenLight.G, screenLight.B),
                BuildExplainContent(moduleKey, sc));

            // ── Section 2: "Component analysis" — pre-scan placeholder ───
            // The progress bar it shows when a scan is in flight, or a CTA
            // to kick one off, lives here so the user always knows what
            // happens next.
            bool scanning = _scoreProgressTimer != null && _scoreProgressTimer.IsEnabled;
            // scanning is true only while the progress timer exists and is enabled. Together with
            // fr it picks one of four status sentences: scanning or not, in French or English.
            var analysisContent = new StackPanel { Margin = new Thickness(0, 4, 0, 0) };
            analysisContent.Children.Add(new TextBlock
            {
                Text = scanning
                    ? (fr ? "Analyse des composants cibles en cours…"
                          : "Analyzing target components…")
                    : (fr ? "Lance l'analyse pour voir la cause probable."
                          : "Run the analysis to see the likely cause."),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromArgb(190, 197, 242, 251)),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 14)
            });

            // Progress bar (animated only while scanning).
            var trackFill = new Border
            {
                Height = 3,
                Width = 0,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Background = new SolidColorBrush(screenLight),
                CornerRadius = new CornerRadius(2),
            };
            // The glow uses the same cyan as the fill with zero shadow depth, so it shows as a
            // halo around the bar and not as an offset shadow.
            trackFill.Effect = new DropShadowEffect
            {
                Color = screenLight,
                BlurRadius = 6,
                ShadowDepth = 0,
                Opacity = 0.8
            };
            // The track's width of 280 matches the target width of the fill animation below, so
            // the two must be changed together or the fill will stop short of the track or run
            // past it.
            var trackBorder = new Border
            {
                Height = 3,
                Width = 280,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Background = new SolidColorBrush(Color.FromArgb(25, 0x22, 0xd3, 0xee)),
                CornerRadius = new CornerRadius(2),
                Margin = new Thickness(0, 0, 0, 16),
                Child = trackFill
            };
            analysisContent.Children.Add(trackBorder);

            if (scanning)
            {
                // The animation lasts for the time still left out of 2700 ms and never less than
                // 200 ms. If 1000 ms have passed it runs 1700 ms, and if 2600 have passed the 100
                // ms remainder is raised to 200. The fill always starts at width 0, so reopening
                // the panel during a scan redraws the bar from empty and still ends near the
                // scan's expected finish.
                double dur = Math.Max(200, 2700 - _scoreProgressElapsed);
                trackFill.BeginAnimation(Border.WidthProperty,
                    new DoubleAnimation(0, 280, new System.Windows.Duration(TimeSpan.FromMilliseconds(dur)))
                    { EasingFunction = new System.Windows.Media.Animation.CubicEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }});
            }
            else
            {
                // Big primary CTA — explicit accent so the user knows the
                // next action when no scan is running.
                analysisContent.Children.Add(BuildPreScanLaunchButton(fr));
            }

            // The second section's label is chosen directly by fr and does not go through T,
            // unlike the first section's title.
            AddDetailSection(
                fr ? "ANALYSE COMPOSANTS" : "COMPONENT ANALYSIS", "⌕",
                screenLight, Color.FromArgb(0x80, screenLight.R, screenLight.G, screenLight.B),
                analysisContent);
        }

        // Big cyan-bordered launch button shown under the loading bar until
        // the user kicks off the cause scan.
        private UIElement BuildPreScanLaunchButton(bool fr)
        {
            // A Border is used instead of a Button, so clicks come from MouseLeftButtonUp and
            // hover comes from the MouseEnter and MouseLeave handlers below, not from a button
            // template.
            var btn = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(13, 0x22, 0xd3, 0xee)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(128, 0x22, 0xd3, 0xee)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(16, 8, 16, 8),
                Cursor = System.Windows.Input.Cursors.Hand,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            btn.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = Color.FromRgb(0x22, 0xd3, 0xee),
                BlurRadius = 10,
                ShadowDepth = 0,
                Opacity = 0.4,
            };
            btn.Child = new TextBlock
            {
                Text = fr ? "LANCER L'ANALYSE" : "RUN ANALYSIS",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xd3, 0xee)),
            };
            // The panel is hidden first and the launch handler is then called with null sender and
            // null event args, so BtnLaunchAnalysis_Click must not read either parameter.
            btn.MouseLeftButtonUp += (s, e) =>
            {
                HideDetailPanel();
                BtnLaunchAnalysis_Click(null, null);
            };
            // Hover raises the background alpha from 13 to 26, and leaving restores 13. That
            // resting value must stay equal to the one set when the Border is created, or the
            // button will change look after the first hover.
            btn.MouseEnter += (s, e) => btn.Background = new SolidColorBrush(Color.FromArgb(26, 0x22, 0xd3, 0xee));
            btn.MouseLeave += (s, e) => btn.Background = new SolidColorBrush(Color.FromArgb(13, 0x22, 0xd3, 0xee));
            return btn;
        }

        // "Components to check" card that pairs with the symptom explanation.
        // Renders the card list mapped to the symptom as a small boot-style
        // status table.
        private StackPanel? BuildSymptomCausesContent(string symptomKey, (Color accent, Color glow, Color bgTop, Color bgBot) sc)
        {
            // Returns null when the symptom maps to no cards at all, so the caller has to skip the
            // section in that case. The StackPanel created just above is then unused.
            var content = new StackPanel();
            var cards = CardsForSymptom(symptomKey).ToList();
            if (cards.Count == 0) return null;

            int problemsCount = 0;
            // Iterate using the same source as IdentifyWarnings (_moduleData) so the count is always
            // consistent with fix buttons shown.
            foreach (var card in cards)
            {
                // A card with no entry in _moduleData is skipped silently: it gets no row and does
                // not count as a problem.
                if (!_moduleData.TryGetValue(card, out var cardData)) continue;
                // Only the states "warn" and "crit" count as problems. Any other state, including
                // an unknown one, produces a neutral "not the cause" row.
                bool isProblem = cardData.State == "warn" || cardData.State == "crit";
                var row = BuildCauseCard(card, cardData, isProblem, sc);
                content.Children.Add(row);
                if (isProblem) problemsCount++;
            }
            // Put an honest "what we found / what we didn't" summary above the
            // card list, pointing the user at software causes we couldn't
            // measure ourselves.
            var findingTextBlock = new TextBlock
            {
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromArgb(217, 220, 240, 248)),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                LineHeight = 20,
                Margin = new Thickness(0, 0, 0, 14)
            };
            // With storage at "warn", memory at "ok" and cpu missing from _moduleData,
            // problemsCount is 1 and the English text reads "Here are 1 measurement(s)…". If every
            // mapped card is missing from _moduleData, no rows are added but the "didn't measure
            // anything" sentence still appears.
            if (problemsCount == 0)
            {
                findingTextBlock.Text = _lang == "fr"
                    ? "On n'a rien mesuré sur ce PC qui explique précisément ce ressenti. Cela peut venir d'une cause logicielle (Windows, application) ou d'un usage particulier."
                    : "We didn't measure anything on this PC that precisely explains this feeling. This may come from a software cause (Windows, app) or unusual usage.";
            }
            else
            {
                findingTextBlock.Text = _lang == "fr"
                    ? $"Voici {problemsCount} mesure(s) qui peuvent expliquer ce ressenti :"
                    : $"Here are {problemsCount} measurement(s) that may explain this feeling:";
            }
            // The summary is inserted at index 0 after the loop because its wording depends on
            // problemsCount, which is known only once every row has been built.
            content.Children.Insert(0, findingTextBlock);

            return content;
        }

        // Card builder for a single measured component: status dot + title + verdict + value.
        private Border BuildCauseCard(string cardKey, ModuleData cardData, bool isProblem,
            (Color accent, Color glow, Color bgTop, Color bgBot) sc)
        {
            // Item1 of the tuple from GetStateBrushes is used as the state color for the dot, the
            // problem border and the value text.
            var brushes = GetStateBrushes(cardData.State);
            // Problem rows get a darker card (alpha 51 against 20), so they stand out even before
            // the colored border is seen.
            var card = new SolidColorBrush(Color.FromArgb(isProblem ? (byte)51 : (byte)20, 0x16, 0x20, 0x2A));

            // Problem rows are outlined in the state color at alpha 140. Other rows get a faint
            // cyan outline whatever their state.
            var row = new Border
            {
                Background = card,
                BorderBrush = isProblem
                    ? new SolidColorBrush(Color.FromArgb(140, brushes.Item1.R, brushes.Item1.G, brushes.Item1.B))
                    : new SolidColorBrush(Color.FromArgb(40, 0x22, 0xd3, 0xee)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 0, 8),
            };
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Status dot in the state color; problem rows get a glow.
            var statusDot = new Ellipse
            {
                Width = 8, Height = 8,
                Fill = new SolidColorBrush(brushes.Item1),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0),
            };
            if (isProblem)
            {
                statusDot.Effect = new DropShadowEffect
                {
                    Color = brushes.Item1,
                    BlurRadius = 8,
                    ShadowDepth = 0,
                    Opacity = 1
                };
            }
            Grid.SetColumn(statusDot, 0);
            grid.Children.Add(statusDot);

            var titleStack = new StackPanel { VerticalAlignment = System.Windows.VerticalAlignment.Center };
            // The title is looked up with the key "mod_" plus the card key, so "storage" reads the
            // translation "mod_storage".
            titleStack.Children.Add(new TextBlock
            {
                Text = T("mod_" + cardKey),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
            });
            // Only problem rows get a specific verdict. All other rows share one fixed "checked"
            // phrase in the current language.
            string verdict = isProblem ? GetCauseVerdictText(cardKey, cardData.State) : (_lang == "fr" ? "Vérifié, pas en cause" : "Checked, not the cause");
            titleStack.Children.Add(new TextBlock
            {
                Text = verdict,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(178, 150, 200, 215)),
                Margin = new Thickness(0, 2, 0, 0),
                TextWrapping = System.Windows.TextWrapping.Wrap,
            });
            Grid.SetColumn(titleStack, 1);
            grid.Children.Add(titleStack);

            // A null or empty measured value is shown as an em dash so the right-hand column is
            // never blank.
            var verdictValueTb = new TextBlock
            {
                Text = string.IsNullOrEmpty(cardData.Value) ? "—" : cardData.Value,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.SemiBold,
                Foreground = new SolidColorBrush(isProblem ? brushes.Item1 : Color.FromArgb(178, 150, 200, 215)),
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 0, 0),
            };
            Grid.SetColumn(verdictValueTb, 2);
            grid.Children.Add(verdictValueTb);
            row.Child = grid;
            return row;
        }

        // Human-readable verdict for a problem card's state, as a single
        // line the row can fit.
        private string GetCauseVerdictText(string cardKey, string state)
        {
            // Any state other than "crit" gets the milder wording, so ("storage", "crit") in
            // English returns "Drive almost full" and ("storage", "warn") returns "Drive getting
            // full". cpu and gpu ignore severity, and unknown keys fall back to a generic phrase.
            bool fr = _lang == "fr";
            bool crit = state == "crit";
            return cardKey switch
            {
                "storage" => fr ? (crit ? "Disque presque plein" : "Disque bien rempli") : (crit ? "Drive almost full" : "Drive getting full"),
                "memory" => fr ? (crit ? "Mémoire vive très basse" : "Mémoire vive limitée") : (crit ? "RAM very low" : "RAM limited"),
                "cpu" => fr ? "Processeur d'entrée de gamme" : "Entry-level processor",
                "gpu" => fr ? "Carte graphique limitée" : "Limited graphics card",
                "battery" => fr ? (crit ? "Batterie très usée" : "Batterie en perte") : (crit ? "Battery very worn" : "Battery wearing"),
                "temperature" => fr ? (crit ? "Température élevée" : "Température en charge élevée") : (crit ? "High temperature" : "Elevated temperature"),
                "updates" => fr ? (crit ? "Mise à jour critique manquante" : "Mises à jour à installer") : (crit ? "Critical update missing" : "Updates pending"),
                "startup" => fr ? (crit ? "Trop de programmes au démarrage" : "Démarrage chargé") : (crit ? "Too many startup programs" : "Heavy startup"),
                _ => fr ? "Mesure problématique" : "Issue detected"
            };
        }

        /// <summary>
        /// The first matching rule wins: prebuy mode comes before symptom mode, so "hot" in prebuy
        /// mode reads "explain_prebuy_hot". A symptom key reads "explain_sym_" only when
        /// _detailIsSymptom is set; everything else reads "explain_" plus the key.
        /// </summary>
        private TextBlock BuildExplainContent(string moduleKey, (Color accent, Color glow, Color bgTop, Color bgBot) sc)
        {
            string explainKey;
            if (_viewMode == "prebuy")
                explainKey = "explain_prebuy_" + moduleKey;
            else if (_detailIsSymptom && IsSymptomKey(moduleKey))
                explainKey = "explain_sym_" + moduleKey;
            else
                explainKey = "explain_" + moduleKey;
            return new TextBlock
            {
                Text = T(explainKey),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromArgb(217, 220, 240, 248)),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                LineHeight = 22,
            };
        }

        /// <summary>
        /// Uses the same three-way choice as BuildExplainContent, so advice and explanation always
        /// come from the same mode. Each line is rendered by BuildAdviceItem with the brushes for
        /// the given state.
        /// </summary>
        private StackPanel BuildAdviceList(string moduleKey, string state)
        {
            var list = new StackPanel();
            var brushes = GetStateBrushes(state);
            var advice = _viewMode == "prebuy"
                ? BuildPrebuyAdvice(moduleKey)
                : (_detailIsSymptom && IsSymptomKey(moduleKey))
                    ? BuildSymptomAdvice(moduleKey)
                    : BuildHardwareAdvice(moduleKey);
            foreach (var line in advice)
                list.Children.Add(BuildAdviceItem(line, brushes));
            return list;
        }

        // ════════════════════════════════════════════════════════════
        // DETAIL PANEL
        // ════════════════════════════════════════════════════════════

        // ── Build care-tips block: contextual pill + curated DB entry ──────────
        // "Lifespan & Care" — pulls the GlossaryService entry matching the
        // component (e.g. Storage → "ssd") and renders its care tips as
        // pill-cards. Clicking the entry link is logged so we can measure
        // how often this surface is used.
        private FrameworkElement? BuildCareTipsBlock(string? moduleKey)
        {
            // Returns null in three cases: no module key, no glossary term mapped to the module in
            // _moduleCareTerm, or an entry that is missing or has no care tips. Callers have to
            // treat null as "no care section".
            if (moduleKey == null) return null;
            if (!_moduleCareTerm.TryGetValue(moduleKey, out var termKey)) return null;
            var entry = GlossaryService.Get(termKey);
            if (entry?.CareTips == null || entry.CareTips.Count == 0) return null;

            bool fr = _lang == "fr";
            var amber = Color.FromRgb(0xF5, 0xC8, 0x32);
            var red = Color.FromRgb(0xF8, 0x71, 0x71);

            var stack = new StackPanel();
            // Show at most 3 non-myth tips + 1 myth.
            foreach (var tip in entry.CareTips.Where(x => !x.IsMyth).Take(3))
            {
                // English falls back to the French text when En is empty. French mode uses Fr as
                // it stands, even when it is empty.
                string text = fr ? tip.Fr : (string.IsNullOrEmpty(tip.En) ? tip.Fr : tip.En);
                stack.Children.Add(BuildCareTipItem(text, amber, isMyth: false, fr));
            }
            // Only the first myth in the entry's order is shown, after the non-myth tips, so the
            // myth card always comes last before the link.
            var myth = entry.CareTips.FirstOrDefault(x => x.IsMyth);
            if (myth != null)
            {
                string text = fr ? myth.Fr : (string.IsNullOrEmpty(myth.En) ? myth.Fr : myth.En);
                stack.Children.Add(BuildCareTipItem(text, red, isMyth: true, fr));
            }

            // "→ Open entry" link opens the matching glossary page.
            var more = new TextBlock
            {
                Cursor = System.Windows.Input.Cursors.Hand,
                Margin = new Thickness(2, 2, 0, 0),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
            };
            // The link text ends with the entry's own Term, so it names the glossary page it
            // opens.
            more.Inlines.Add(new System.Windows.Documents.Run((fr ? "→ Ouvrir la fiche " : "→ Open entry ") + entry.Term)
            {
                Foreground = new SolidColorBrush(Color.FromArgb(200, amber.R, amber.G, amber.B)),
                TextDecorations = TextDecorations.Underline,
            });
            // The click is logged before the page opens, so it is counted even when
            // ShowGlossaryPage throws. Any such exception is swallowed and the panel stays as it
            // is.
            more.MouseLeftButtonUp += (s, e) =>
            {
                GlossaryUsageLogger.Log(termKey, GlossaryUsageLogger.SrcContextual);
                try { ShowGlossaryPage(termKey); } catch { }
            };
            stack.Children.Add(more);

            return stack;
        }

        /// <summary>
        /// Both background (alpha 0x0C) and border (alpha 0x1E) are tinted from the accent passed
        /// in, so amber tips and red myths are styled by this one builder.
        /// </summary>
        private Border BuildCareTipItem(string text, Color accent, bool isMyth, bool fr)
        {
            var item = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x0C, accent.R, accent.G, accent.B)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x1E, accent.R, accent.G, accent.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(12, 10, 12, 10),
                Margin = new Thickness(0, 0, 0, 8),
            };
            var g = new Grid();
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var bullet = new TextBlock
            {
                Text = isMyth ? "✕" : "›",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = new SolidColorBrush(accent),
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                Margin = new Thickness(0, 2, 12, 0)
            };
            Grid.SetColumn(bullet, 0);
            g.Children.Add(bullet);

            // A myth gets a localized prefix, so an English myth "X" is shown as "Myth: X" in a
            // pink text color, with a cross as its bullet instead of an arrow.
            var tipText = isMyth ? (fr ? "Idée reçue : " : "Myth: ") + text : text;
            var textBlock = new TextBlock
            {
                Text = tipText,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                Foreground = isMyth
                    ? new SolidColorBrush(Color.FromArgb(0xE4, 0xF8, 0xD6, 0xD6))
                    : new SolidColorBrush(Color.FromRgb(0xE6, 0xF6, 0xFB)),
                TextWrapping = System.Windows.TextWrapping.Wrap,
                LineHeight = 20,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
            };
            Grid.SetColumn(textBlock, 1);
            g.Children.Add(textBlock);

            item.Child = g;
            return item;
        }

        // Hardware recommendations come from the diagnostic results of the
        // component (at most 3). When there are none, the panel shows a
        // single neutral line.
        private System.Collections.Generic.List<string> BuildHardwareAdvice(string moduleKey)
        {
            // A null _diagnosticResults is treated as an empty list, which leads straight to the
            // fallback line.
            bool fr = _lang == "fr";
            var lines = new System.Collections.Generic.List<string>();
            // Results are matched to the module through CategoryToModule. Take(3) runs before the
            // blank check, so blank recommendations use up slots: three matches with one blank
            // give only two lines, even when later matches have text.
            foreach (var r in (_diagnosticResults ?? new System.Collections.Generic.List<DiagnosticResult>()).Where(d => CategoryToModule(d.Category) == moduleKey).Take(3))
            {
                if (string.IsNullOrWhiteSpace(r.Recommendation)) continue;
                lines.Add(r.Recommendation);
            }
            // The fallback line means the returned list is never empty, so BuildAdviceList always
            // renders at least one item.
            if (lines.Count == 0)
            {
                lines.Add(fr ? "Aucun problème spécifique détecté sur ce composant." : "No specific issue detected on this component.");
            }
            return lines;
        }
    }
}

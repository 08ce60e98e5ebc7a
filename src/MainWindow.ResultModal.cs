/*
 * Builds the result view of the symptom modal from a severity string ("ok", "warn" or "crit") and
 * the per-card states held in `_moduleData`. `BuildModalContent` returns a separate all-good
 * layout when the severity is "ok". Otherwise it stacks a severity banner above a body with a live
 * snapshot, the list of checked cards, advice and a button row. Card states decide the dot
 * colours, which cards are listed as in alert, and which advanced tool, if any, the button row
 * offers. Every button closes the modal through `HideSymptomResultModal`. The tool button then
 * opens the advanced tools for the chosen key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        private UIElement BuildModalContent(string symptomKey)
        {
            // The severity is computed once here and passed down to the banner, the advice block
            // and the button row, so all three agree on it.
            string severity = ComputeSymptomSeverity(symptomKey);
            if (severity == "ok") return BuildAllGoodContent(symptomKey);
            var cardKeys = CardsForSymptom(symptomKey).ToList();
            var grid = new Grid { RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } } };
            var banner = BuildSeverityBanner(symptomKey, severity);
            Grid.SetRow(banner, 0);
            grid.Children.Add(banner);
            var body = new StackPanel { Margin = new Thickness(28, 22, 28, 22) };
            // The snapshot is captured when the modal is built, so the live block shows values
            // from that moment.
            var snap = LiveSnapshotService.CaptureForSymptom(symptomKey);
            body.Children.Add(BuildLiveBlock(snap, symptomKey));
            body.Children.Add(BuildSectionLabel("CE QU'ON A VÉRIFIÉ"));
            body.Children.Add(BuildVerifiedCardsList(cardKeys));
            body.Children.Add(BuildSectionLabel("CE QU'ON TE CONSEILLE", topMargin: 20));
            body.Children.Add(BuildAdviceBlock(symptomKey, severity, cardKeys));
            body.Children.Add(BuildContinueButtonRow(severity, cardKeys));
            Grid.SetRow(body, 1);
            grid.Children.Add(body);
            return grid;
        }

        private UIElement BuildAllGoodContent(string symptomKey)
        {
            // One green is reused for the halo glow, the disk border and the check glyph.
            var greenSoft = Color.FromRgb(52, 211, 153);
            var content = new StackPanel { Margin = new Thickness(36, 34, 36, 30), HorizontalAlignment = HorizontalAlignment.Center };
            content.Children.Add(new TextBlock { Text = "DIAGNOSTIC CIBLÉ  ·  " + T("sym_" + symptomKey).ToUpperInvariant(), FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 11, Foreground = new SolidColorBrush(Color.FromArgb(150, 150, 200, 215)), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, 20) });
            // A corner radius of half the 104 size makes the border a circle. The radial gradient
            // fades from green at alpha 70 in the centre to fully transparent at the rim.
            var halo = new Border { Width = 104, Height = 104, CornerRadius = new CornerRadius(52), HorizontalAlignment = HorizontalAlignment.Center, Background = new RadialGradientBrush { GradientStops = { new GradientStop(Color.FromArgb(70, 52, 211, 153), 0), new GradientStop(Color.FromArgb(0, 52, 211, 153), 1) } }, Effect = new DropShadowEffect { Color = greenSoft, BlurRadius = 26, ShadowDepth = 0, Opacity = 0.45 } };
            var disk = new Border { Width = 78, Height = 78, CornerRadius = new CornerRadius(39), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Background = new SolidColorBrush(Color.FromArgb(36, 52, 211, 153)), BorderBrush = new SolidColorBrush(greenSoft), BorderThickness = new Thickness(2) };
            disk.Child = new TextBlock { Text = "✓", FontFamily = new FontFamily("Segoe UI"), FontSize = 42, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(greenSoft), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            halo.Child = disk;
            content.Children.Add(halo);
            content.Children.Add(new TextBlock { Text = "Tout va bien", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 27, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 18, 0, 8) });
            content.Children.Add(new TextBlock { Text = "Sur ce que tu as ressenti, rien de problématique côté matériel. Si ça persiste, ça peut venir d'un logiciel ou d'un virus : l'analyse complète va plus loin.", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13, LineHeight = 19, Foreground = new SolidColorBrush(Color.FromArgb(170, 180, 215, 225)), HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 380 });
            var btn = BuildModalButton("Continuer", primary: true);
            btn.HorizontalAlignment = HorizontalAlignment.Center;
            btn.Margin = new Thickness(0, 24, 0, 0);
            // On the all-good screen the only action is to close the modal.
            btn.Click += (s, e) => { HideSymptomResultModal(); };
            content.Children.Add(btn);
            return content;
        }

        private UIElement BuildSeverityBanner(string symptomKey, string severity)
        {
            // The tuple switch picks both the accent colour and the headline. Any value other than
            // "crit" or "warn" falls through to the green branch.
            var (accent, topLabel) = severity switch
            {
                "crit" => (Color.FromRgb(239, 68, 68), "Problème confirmé"),
                "warn" => (Color.FromRgb(245, 158, 11), "À surveiller : pas urgent"),
                _ => (Color.FromRgb(52, 211, 153), "Sur les éléments vérifiés, rien de problématique.")
            };
            // Only the bottom edge gets a border, drawn in the accent colour at alpha 64, and only
            // the top corners are rounded.
            var banner = new Border { BorderThickness = new Thickness(0, 0, 0, 1), BorderBrush = new SolidColorBrush(Color.FromArgb(64, accent.R, accent.G, accent.B)), Padding = new Thickness(28, 22, 28, 20), CornerRadius = new CornerRadius(10, 10, 0, 0) };
            var sp = new StackPanel();
            var kicker = new TextBlock { Text = "RÉSULTAT DU DIAGNOSTIC CIBLÉ  ·  " + T("sym_" + symptomKey).ToUpperInvariant(), FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 12, Foreground = new SolidColorBrush(Color.FromArgb(160, 150, 200, 215)), Margin = new Thickness(0, 0, 0, 10) };
            sp.Children.Add(kicker);
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(new Ellipse { Width = 12, Height = 12, Fill = new SolidColorBrush(accent), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) });
            row.Children.Add(new TextBlock { Text = topLabel, FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 18, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap });
            sp.Children.Add(row);
            banner.Child = sp;
            return banner;
        }

        /// <summary>
        /// Callers use topMargin to space a later section away from the block above it; the advice
        /// section passes 20.
        /// </summary>
        private TextBlock BuildSectionLabel(string text, double topMargin = 0)
        {
            return new TextBlock { Text = text, FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 14, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(Color.FromArgb(230, 180, 220, 235)), Margin = new Thickness(0, topMargin, 0, 10) };
        }

        private UIElement BuildVerifiedCardsList(List<string> cardKeys)
        {
            var sp = new StackPanel();
            foreach (var key in cardKeys)
            {
                var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 3, 0, 3) };
                Color dot;
                // When `_showCardPills` is set and the card has data, the check mark takes the
                // colour of that card's state. Otherwise it uses a fixed cyan at alpha 180. A
                // check mark is drawn for every card whatever its state.
                if (_showCardPills && _moduleData.TryGetValue(key, out var md))
                    dot = GetSeverityColorForState(md.State);
                else
                    dot = Color.FromArgb(180, 34, 211, 238);
                row.Children.Add(new TextBlock { Text = "✓", FontFamily = new FontFamily("Segoe UI"), FontSize = 14, FontWeight = FontWeights.Bold, Foreground = new SolidColorBrush(dot), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 12, 0) });
                row.Children.Add(new TextBlock { Text = T("mod_" + key), FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), VerticalAlignment = VerticalAlignment.Center });
                sp.Children.Add(row);
            }
            return sp;
        }

        private UIElement BuildAdviceBlock(string symptomKey, string severity, List<string> cardKeys)
        {
            var sp = new StackPanel();
            if (severity == "ok")
            {
                sp.Children.Add(new TextBlock { Text = "Aucune action requise pour le moment.", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
                sp.Children.Add(new TextBlock { Text = "Si le problème persiste, il peut venir d'un logiciel, d'un virus, ou d'un composant que ce scan ne couvre pas. L'analyse complète est plus large.", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromArgb(179, 180, 215, 225)), TextWrapping = TextWrapping.Wrap });
                return sp;
            }
            // Advice comes first from the analysis service, but only when it reports a non-Ok
            // severity with non-blank text. If not, the block lists cards in alert. If there are
            // none, it prompts for a full analysis.
            var analysis = SymptomAnalysisService.AnalyzeBySymptom(symptomKey);
            if (analysis != null && analysis.Severity != Models.ResultSeverity.Ok && !string.IsNullOrWhiteSpace(analysis.Advice))
                sp.Children.Add(new TextBlock { Text = analysis.Advice, FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), TextWrapping = TextWrapping.Wrap, LineHeight = 21 });
            else
            {
                // Cards missing from `_moduleData` are skipped, and the filter keeps the order of
                // cardKeys.
                var problemKeys = cardKeys.Where(k => _moduleData.TryGetValue(k, out var md) && (md.State == "crit" || md.State == "warn")).ToList();
                if (problemKeys.Count > 0)
                {
                    // One card in alert gives the singular sentence; two or more give the plural
                    // one.
                    sp.Children.Add(new TextBlock { Text = problemKeys.Count == 1 ? "Une composante vérifiée est en alerte :" : "Plusieurs composantes vérifiées sont en alerte :", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
                    foreach (var k in problemKeys)
                    {
                        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                        // The indexer finds every k here, because `problemKeys` only holds keys
                        // that TryGetValue matched a moment earlier.
                        row.Children.Add(new Ellipse { Width = 6, Height = 6, Fill = new SolidColorBrush(GetSeverityColorForState(_moduleData[k].State)), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2, 0, 12, 0) });
                        row.Children.Add(new TextBlock { Text = T("mod_" + k), FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), VerticalAlignment = VerticalAlignment.Center });
                        sp.Children.Add(row);
                    }
                    sp.Children.Add(new TextBlock { Text = "Ouvre la carte concernée depuis le tableau de bord pour le détail.", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromArgb(179, 180, 215, 225)), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
                }
                else
                    sp.Children.Add(new TextBlock { Text = "Lance l'analyse complète pour un diagnostic approfondi.", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), TextWrapping = TextWrapping.Wrap });
            }
            return sp;
        }

        private UIElement BuildContinueButtonRow(string severity, List<string> cardKeys)
        {
            var row = new Grid { Margin = new Thickness(0, 26, 0, 0) };
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // No tool is looked up for "ok". For "warn" or "crit", the tool comes from the worst
            // card states among cardKeys and may still be null.
            string toolKey = severity == "ok" ? null : GetTopAdvancedToolForCards(cardKeys);
            string toolLabelFr = toolKey != null ? GetAdvancedToolLabelFr(toolKey) : null;

            // The hint goes in the star column 0, so it takes the space left of the buttons and
            // wraps there.
            if (severity == "ok")
            {
                var hint = new TextBlock { Text = "Tu peux tester un autre symptôme depuis le tableau de bord.", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 14, Foreground = new SolidColorBrush(Color.FromArgb(179, 180, 215, 225)), VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap };
                row.Children.Add(hint);
            }

            Button toolBtn = null;
            // `GetAdvancedToolLabelFr` returns a label for every key, so in practice this depends
            // only on toolKey being non-null.
            if (toolKey != null && toolLabelFr != null)
            {
                // The tool button looks primary only for "crit". The Continue button takes the
                // primary look in every other case, so exactly one of the two stands out.
                toolBtn = BuildModalButton("Ouvrir " + toolLabelFr, primary: severity == "crit");
                // The modal is hidden before the advanced tools open.
                toolBtn.Click += (s, e) => { HideSymptomResultModal(); ShowAdvancedTools(toolKey, true); };
            }
            var continueBtn = BuildModalButton("Continuer", primary: severity != "crit");
            continueBtn.Click += (s, e) => { HideSymptomResultModal(); };
            // Columns 1 and 2 are Auto and column 0 is star, so the buttons sit at the right edge.
            // With "crit", Continue is in column 1 and the tool button is rightmost in column 2.
            // With "warn" the order is swapped. When there is no tool button, only Continue is
            // placed, in column 2.
            if (severity == "crit" && toolBtn != null)
            {
                Grid.SetColumn(continueBtn, 1); row.Children.Add(continueBtn);
                Grid.SetColumn(toolBtn, 2); toolBtn.Margin = new Thickness(10, 0, 0, 0); row.Children.Add(toolBtn);
            }
            else if (severity == "warn" && toolBtn != null)
            {
                Grid.SetColumn(toolBtn, 1); row.Children.Add(toolBtn);
                Grid.SetColumn(continueBtn, 2); continueBtn.Margin = new Thickness(10, 0, 0, 0); row.Children.Add(continueBtn);
            }
            else
            {
                Grid.SetColumn(continueBtn, 2); row.Children.Add(continueBtn);
            }
            return row;
        }

        /// <summary>
        /// A primary button has a solid teal fill, no border and light text. A secondary button has
        /// a translucent cyan fill and a 1 px cyan border. Both use the same rounded template with
        /// radius 12.
        /// </summary>
        private Button BuildModalButton(string text, bool primary)
        {
            return new Button
            {
                Content = text,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(primary ? Color.FromRgb(240, 252, 255) : Color.FromRgb(180, 215, 225)),
                Background = new SolidColorBrush(primary ? Color.FromRgb(14, 116, 144) : Color.FromArgb(24, 34, 211, 238)),
                BorderThickness = new Thickness(primary ? 0 : 1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(128, 34, 211, 238)),
                Padding = new Thickness(24, 11, 24, 11),
                Cursor = Cursors.Hand,
                Template = BuildRoundedButtonTemplate(12)
            };
        }

        /// <summary>
        /// Maps a card key to a tool key. "cpu" and "memory" both lead to "process", and any other
        /// card gives null.
        /// </summary>
        private static string GetAdvancedToolForCard(string cardKey)
        {
            return cardKey switch { "storage" => "storage", "battery" => "battery", "temperature" => "sensors", "startup" => "autoruns", "cpu" => "process", "memory" => "process", _ => null };
        }

        /// <summary>
        /// Searches in two passes, first for cards whose state is "crit" and then for "warn", each
        /// in CardPriorityOrder, and returns the first tool found. For example, with cardKeys {cpu,
        /// storage}, cpu "warn" and storage "crit", the first pass returns "storage" whatever their
        /// priority. With only cpu at "warn", it returns "process". It returns null when no card in
        /// alert maps to a tool.
        /// </summary>
        private string GetTopAdvancedToolForCards(List<string> cardKeys)
        {
            foreach (var key in CardPriorityOrder)
            {
                // Only cards that belong to this symptom count, even if other cards appear earlier
                // in the priority order.
                if (!cardKeys.Contains(key)) continue;
                if (!_moduleData.TryGetValue(key, out var md)) continue;
                if (md.State != "crit") continue;
                var tool = GetAdvancedToolForCard(key);
                // A "crit" card with no tool is passed over, so a lower-priority "crit" card that
                // does have a tool can still win.
                if (tool != null) return tool;
            }
            // This pass is reached only when no "crit" card yielded a tool.
            foreach (var key in CardPriorityOrder)
            {
                if (!cardKeys.Contains(key)) continue;
                if (!_moduleData.TryGetValue(key, out var md)) continue;
                if (md.State != "warn") continue;
                var tool = GetAdvancedToolForCard(key);
                if (tool != null) return tool;
            }
            return null;
        }

        /// <summary>
        /// Unknown keys fall back to a generic label, so this never returns null.
        /// </summary>
        private static string GetAdvancedToolLabelFr(string toolKey)
        {
            return toolKey switch { "storage" => "le gestionnaire de stockage", "battery" => "l'outil batterie", "sensors" => "les capteurs", "autoruns" => "le démarrage avancé", "process" => "les processus", "disk" => "l'outil disque", _ => "l'outil avancé" };
        }

        /// <summary>
        /// The red, amber and green match the banner accents for the same severities. Any other
        /// state, including null, gives a translucent grey-blue at alpha 140.
        /// </summary>
        private static Color GetSeverityColorForState(string state)
        {
            switch (state)
            {
                case "crit":
                    return Color.FromRgb(239, 68, 68);
                case "warn":
                    return Color.FromRgb(245, 158, 11);
                case "ok":
                    return Color.FromRgb(52, 211, 153);
                default:
                    return Color.FromArgb(140, 150, 200, 215);
            }
        }
    }
}

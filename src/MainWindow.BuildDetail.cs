/*
 * Builds parts of the main window's slide-in detail panel in code: a tech-specs card with a
 * one-click copy button, a mapping from category labels to module keys, and the full security
 * view. The security view opens through ShowSecurityDetail, which resets module-card hover,
 * rebuilds the content from _securityInfo and _scanProgress, then animates the panel in.
 * BuildSecurityDetailContent stacks header, hero card, state paragraph, optional signature-update
 * button, scan call-to-action, status strip, recent threats and disclaimer into DetailContent in
 * that order. UpdateProtectionPill and the panel border share SecurityStateGlowColor, so both show
 * the same colour for a given state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    /// <summary>
    /// Detail panel: modules + security, tech specs, copy-to-clipboard, animations.
    /// </summary>
    public partial class MainWindow
    {
        // ── Module Detail Builders ──

        private UIElement BuildTechSpecsContent(ModuleData md, (Color t, Color m1, Color m2, Color mb) sc)
        {
            // Card outer border
            var card = new Border { Background = new SolidColorBrush(Color.FromArgb(0x59, 0x00, 0x00, 0x00)), BorderBrush = new SolidColorBrush(Color.FromArgb(0x1F, 0x22, 0xD3, 0xEE)), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(3), Padding = new Thickness(0) };
            // Two auto-height rows: row 0 holds the header bar with the copy button, row 1 the
            // parsed spec lines.
            var cardGrid = new Grid();
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // header bar
            cardGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // rows
            card.Child = cardGrid;

            // Card header bar — "SPECS" label + copy icon button at right
            var cardHeader = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(0x28, 0x22, 0xD3, 0xEE)),
                Margin = new Thickness(0),
            };
            // The star column takes the leftover width, so the auto-sized copy button stays pinned
            // to the right edge of the header.
            cardHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var specsLabel = new TextBlock
            {
                Text = _lang == "fr" ? "SPECS" : "SPECS",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                Foreground = new SolidColorBrush(Color.FromArgb(0xB4, 0xC6, 0xE6, 0xF0)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(14, 6, 0, 6),
            };
            Grid.SetColumn(specsLabel, 0);
            cardHeader.Children.Add(specsLabel);

            // Copy button — clipboard icon + hover background
            var copyBtn = new Border
            {
                Background = Brushes.Transparent,
                Cursor = Cursors.Hand,
                Padding = new Thickness(10, 4, 12, 4),
                Margin = new Thickness(0, 2, 4, 2),
            };
            var copyRow = new StackPanel { Orientation = Orientation.Horizontal };
            copyRow.Children.Add(new TextBlock
            {
                Text = "⧉",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 6, 0),
            });
            var copyLabel = new TextBlock
            {
                Text = _lang == "fr" ? "Copier" : "Copy",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 12,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                VerticalAlignment = VerticalAlignment.Center,
            };
            copyRow.Children.Add(copyLabel);
            copyBtn.Child = copyRow;
            // Hover swaps the background brush between a tinted fill and transparent, so the
            // border acts as a flat button without a control template.
            copyBtn.MouseEnter += (s, e) => copyBtn.Background = new SolidColorBrush(Color.FromArgb(0x28, 0x22, 0xD3, 0xEE));
            copyBtn.MouseLeave += (s, e) => copyBtn.Background = Brushes.Transparent;
            // Clicking copies one value, not the whole spec text, flashes a confirmation label,
            // then restores it after 1.4 s; any exception from parsing or the clipboard is
            // swallowed and the label is left unchanged.
            copyBtn.MouseLeftButtonUp += (s, e) =>
            {
                try
                {
                    // Copy just the 'Model'/'Details' value, or else the first line
                    var lines = (md.TechSpecs ?? "").Split(new[] { "\r\n", "\n", "|" }, StringSplitOptions.RemoveEmptyEntries);
                    // The first line whose key is "model", "modèle", "details" or "détails"
                    // (case-insensitive) wins; for "CPU: X1|Model: AB-12" the loop stops on the
                    // second entry and copies "AB-12".
                    string copyText = null;
                    foreach (var line in lines)
                    {
                        // A split count of 2 keeps colons inside the value, so "Time: 12:30" gives
                        // key "Time" and value "12:30".
                        var p = line.Split(new[] { ':' }, 2);
                        if (p.Length == 2)
                        {
                            var k = p[0].Trim().ToLowerInvariant();
                            if (k == "modèle" || k == "model" || k == "détails" || k == "details")
                            { copyText = p[1].Trim(); break; }
                        }
                    }
                    // With no matching key the first trimmed line is used; an empty or null
                    // TechSpecs leaves no lines, so copyText stays null and an empty string is
                    // passed instead.
                    if (copyText == null && lines.Length > 0) copyText = lines[0].Trim();
                    System.Windows.Clipboard.SetText(copyText ?? "");
                    copyLabel.Text = _lang == "fr" ? "Copié !" : "Copied!";
                    // A fresh one-shot timer per click: the Tick handler stops itself, so the
                    // label resets exactly once, 1.4 s after each click.
                    var t = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1.4) };
                    t.Tick += (s2, e2) => { copyLabel.Text = _lang == "fr" ? "Copier" : "Copy"; t.Stop(); };
                    t.Start();
                }
                catch { }
            };
            Grid.SetColumn(copyBtn, 1);
            cardHeader.Children.Add(copyBtn);
            Grid.SetRow(cardHeader, 0);
            cardGrid.Children.Add(cardHeader);

            // Content rows
            var specsRows = new StackPanel { Margin = new Thickness(14, 12, 14, 12) };
            // The same separators as the copy handler (CRLF, LF and "|") are used here, so the
            // rows shown match the lines the copy button searches; a null or empty TechSpecs
            // leaves the content row empty.
            if (!string.IsNullOrEmpty(md.TechSpecs))
            {
                var lines = md.TechSpecs.Split(new[] { "\r\n", "\n", "|" }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < lines.Length; i++)
                {
                    // Here the line is trimmed before splitting, and each part is trimmed again; a
                    // line without a colon yields a one-element array handled below.
                    string[] p = lines[i].Trim().Split(new[] { ':' }, 2);
                    var lineGrid = new Grid { Margin = new Thickness(0, 0, 0, 6) };
                    // A fixed 140-px key column keeps the values aligned across rows; long keys
                    // wrap inside it rather than pushing the value column.
                    lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                    lineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    var keyTb = new TextBlock { Text = p[0].Trim(), FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 13, Foreground = new SolidColorBrush(Color.FromArgb(0xA0, 0x96, 0xC8, 0xD7)), TextWrapping = TextWrapping.Wrap };
                    Grid.SetColumn(keyTb, 0);
                    lineGrid.Children.Add(keyTb);

                    // Lines without a colon render as a single full-width entry: the key text
                    // spans both columns and takes the brighter value colour instead of the muted
                    // key colour.
                    if (p.Length > 1)
                    {
                        var valTb = new TextBlock { Text = p[1].Trim(), FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"), FontSize = 13, Foreground = new SolidColorBrush(Color.FromRgb(0xE6, 0xF6, 0xFB)), TextWrapping = TextWrapping.Wrap };
                        Grid.SetColumn(valTb, 1);
                        lineGrid.Children.Add(valTb);
                    }
                    else
                    {
                        Grid.SetColumnSpan(keyTb, 2);
                        keyTb.Foreground = new SolidColorBrush(Color.FromRgb(0xE6, 0xF6, 0xFB));
                    }

                    specsRows.Children.Add(lineGrid);
                    // Separators go only between rows, so n spec lines produce n−1 divider borders
                    // and nothing after the last one.
                    if (i < lines.Length - 1)
                    {
                        specsRows.Children.Add(new Border { Height = 1, Background = new SolidColorBrush(Color.FromArgb(0x0F, 0x22, 0xD3, 0xEE)), Margin = new Thickness(0, 0, 0, 6) });
                    }
                }
            }
            Grid.SetRow(specsRows, 1);
            cardGrid.Children.Add(specsRows);

            return card;
        }

        // ── Maps a category label (French or English) to a module key ──
        private static string CategoryToModule(string category)
        {
            // Null or empty input returns null, the same result as an unrecognised label.
            if (string.IsNullOrEmpty(category)) return null;
            // Matching is by lowercase substring and the first rule that hits wins, so order
            // matters: "Disk temperature" maps to "storage" because the storage rule is tested
            // before the temperature rule.
            var c = category.ToLowerInvariant();
            if (c.Contains("stock") || c.Contains("disk") || c.Contains("disque")) return "storage";
            if (c.Contains("ram") || c.Contains("mémoire") || c.Contains("memoire") || c.Contains("memory")) return "memory";
            if (c.Contains("cpu") || c.Contains("processeur") || c.Contains("processor")) return "cpu";
            // "vid" catches both "video" and "vidéo"; "Mémoire vive" lowercases to contain
            // "mémoire" and maps to "memory" two rules earlier.
            if (c.Contains("gpu") || c.Contains("graph") || c.Contains("vid")) return "gpu";
            if (c.Contains("batt")) return "battery";
            if (c.Contains("temp") || c.Contains("chaleur") || c.Contains("heat")) return "temperature";
            if (c.Contains("update") || c.Contains("mise") || c.Contains("windows")) return "updates";
            if (c.Contains("start") || c.Contains("démarr") || c.Contains("boot")) return "startup";
            return null;
        }

        // ─────────────────────────────────────────────# SECURITY DETAIL PANEL (scan UI, status strip, threats)
        // ─────────────────────────────────────────────

        internal void ShowSecurityDetail()
        {
            // Clears the hover visuals on every module card first, since the panel covers the grid
            // and no MouseLeave would reach them.
            foreach (var k in _moduleCardBorders.Keys)
                OnModuleCardHover(k, false);

            // Clearing _selectedModule while setting _securityDetailOpen marks the panel as
            // showing security rather than a module.
            _selectedModule = null;
            _securityDetailOpen = true;
            // Content is rebuilt before the panel becomes visible, so the slide-in never shows the
            // previous module's content.
            BuildSecurityDetailContent();
            TopChrome.Visibility = Visibility.Collapsed;
            DetailBackdrop.Visibility = Visibility.Visible;
            DetailPanel.Visibility = Visibility.Visible;
            // A new TranslateTransform placed 460 px to the right is assigned on every open, so
            // the animation always starts off-screen even if an earlier animation left the panel
            // elsewhere.
            DetailPanel.RenderTransform = new TranslateTransform(460, 0);
            var anim = new DoubleAnimation(460, 0, TimeSpan.FromMilliseconds(320))
            { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
            DetailPanel.RenderTransform.BeginAnimation(TranslateTransform.XProperty, anim);
            DetailBackdrop.Opacity = 0;
            DetailBackdrop.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(220)));
            // The panel border uses the same state glow colour as the protection pill, at the
            // semi-transparent alpha that SecurityStateGlowColor returns.
            DetailPanelBorder.Color = SecurityStateGlowColor();
        }

        // The PROTECTION pill of the top strip opens the security detail.
        private void BtnProtection_Click(object sender, RoutedEventArgs e)
        {
            ShowSecurityDetail();
        }

        // Pill colour and short wording from the last SecurityInfo: the same state colours as the
        // detail panel, and the "securityPill_" text of its state key ("securityWatchScan" →
        // "securityPill_watchScan"). Until a status has been read it stays neutral cyan with "—".
        internal void UpdateProtectionPill()
        {
            // Returns early while the pip or label elements are still null, so calls made before
            // they exist do nothing.
            if (ProtectionPip == null || ProtectionLabelValue == null) return;
            var label = _securityInfo?.StateLabel;
            // "security" is 8 characters, so requiring Length > 8 guarantees label[8] exists for
            // the key rewrite below; any other label counts as unknown.
            bool known = !string.IsNullOrEmpty(label) && label.StartsWith("security") && label.Length > 8;
            var c = known ? SecurityStateGlowColor() : Color.FromRgb(0x22, 0xD3, 0xEE);
            // Color is a value type, so forcing alpha to 0xFF changes only this local copy: the
            // pip is fully opaque while the panel border keeps the translucent glow.
            c.A = 0xFF;
            ProtectionPip.Fill = new SolidColorBrush(c);
            if (ProtectionPipGlow != null) ProtectionPipGlow.Color = c;
            // Rewrites the state key by dropping "security", lowercasing the next character and
            // prefixing "securityPill_": "securityWatchScan" gives 'w' + "atchScan" →
            // "securityPill_watchScan".
            ProtectionLabelValue.Text = known ? T("securityPill_" + char.ToLowerInvariant(label[8]) + label.Substring(9)) : "—";
            ProtectionLabelValue.Foreground = new SolidColorBrush(c);
            // Red means action required: the pip pulses to catch the eye (as the tutorial says);
            // any other state stops the pulse.
            if (known && _securityInfo.State == ResultSeverity.Critical) BeginOpacityAnimation(ProtectionPip, 1.4, 1.0, 0.3);
            else ProtectionPip.BeginAnimation(UIElement.OpacityProperty, null);
        }

        private Color SecurityStateGlowColor()
        {
            // With no status read yet a neutral colour is returned; Warning and Critical get their
            // own colours, and every other state falls to the default protected colour, all at
            // alpha 0x8C.
            if (_securityInfo == null) return Color.FromArgb(0x8C, 0x22, 0xD3, 0xEE);
            switch (_securityInfo.State)
            {
                case ResultSeverity.Warning: return Color.FromArgb(0x8C, 0xFB, 0xBF, 0x24);
                case ResultSeverity.Critical: return Color.FromArgb(0x8C, 0xF8, 0x71, 0x71);
                default: return Color.FromArgb(0x8C, 0x34, 0xD3, 0x99);
            }
        }

        private void BuildSecurityDetailContent()
        {
            // Both content hosts are cleared and the tech footer hidden, so module-detail
            // leftovers never appear under the security view.
            DetailContent.Children.Clear();
            DetailTechContent.Children.Clear();
            DetailTechFooter.Visibility = Visibility.Collapsed;
            // A null _securityInfo is replaced by a default SecurityInfo, so the builders below
            // never need null checks on info.
            var info = _securityInfo ?? new SecurityInfo();
            // Same three-way choice as SecurityStateGlowColor but fully opaque; any state other
            // than Warning or Critical gets the protected colour.
            var stateColor = info.State == ResultSeverity.Warning ? Color.FromRgb(251, 191, 36)
                : info.State == ResultSeverity.Critical ? Color.FromRgb(248, 113, 113)
                : Color.FromRgb(52, 211, 153);
            // A 2-px accent line in the state colour; its negative left, right and top margins
            // pull it outward past the content's edges.
            DetailContent.Children.Add(new Border
            {
                Height = 2,
                Margin = new Thickness(-36, -32, -36, 24),
                Background = new LinearGradientBrush(Colors.Transparent, stateColor, 0)
                    .WithAngle(90, Colors.Transparent, stateColor, Colors.Transparent),
            });
            DetailContent.Children.Add(BuildSecurityHeader(stateColor));
            DetailContent.Children.Add(BuildSecurityHero(info, stateColor));
            // Body paragraph — personalized message for the current state
            var stateKey = string.IsNullOrEmpty(info.StateLabel) ? "securityProtected" : info.StateLabel;
            // The body paragraph is looked up under the state key plus "_detail", with an empty
            // StateLabel treated as "securityProtected".
            var bodyKey = stateKey + "_detail";
            var bodyText = T(bodyKey);
            // The paragraph is added only when T returns something other than the key it was
            // given, so a state with no "_detail" entry simply has no body text.
            if (bodyText != bodyKey)
            {
                DetailContent.Children.Add(new TextBlock
                {
                    Text = bodyText,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 14,
                    LineHeight = 22,
                    Foreground = new SolidColorBrush(Color.FromRgb(197, 242, 251)),
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, 20),
                });
            }
            // Stale antivirus signatures → one-click update
            if (stateKey == "securityWatchSignatures")
            {
                var sigPanel = new StackPanel { Margin = new Thickness(0, 0, 0, 20) };
                // The signature-update button is always enabled and calls
                // RunDefenderSignatureUpdate; it appears only for the "securityWatchSignatures"
                // state.
                var sigBtn = MakeScanButton(
                        T("sigUpdateBtn"),
                        Color.FromArgb(0xA0, 0x22, 0xD3, 0xEE),
                        Color.FromRgb(34, 211, 238),
                        Color.FromArgb(0x1C, 0x22, 0xD3, 0xEE),
                        true,
                        (s, e) => RunDefenderSignatureUpdate());
                sigPanel.Children.Add(sigBtn);
                sigPanel.Children.Add(new TextBlock
                {
                    Text = T("sigUpdateBtnHint"),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 12,
                    Foreground = new SolidColorBrush(Color.FromArgb(0x8C, 0x96, 0xC8, 0xD7)),
                    Margin = new Thickness(2, 6, 0, 0),
                });
                DetailContent.Children.Add(sigPanel);
            }
            // The scan call-to-action and status strip come before the threat list, so they stay
            // near the top however many threats follow.
            DetailContent.Children.Add(BuildSecurityScanCta(info));
            DetailContent.Children.Add(BuildSecurityStatusStrip(info));
            // ThreatCount30Days fills the {0} placeholder of the section title, even when
            // RecentThreats is empty.
            AddSecuritySectionTitle(string.Format(T("securityRecentSection"), info.ThreatCount30Days));
            // Null and empty threat lists are handled alike with the "no threats" text; otherwise
            // each threat gets one line plus an 8-px spacer after the list.
            if (info.RecentThreats == null || info.RecentThreats.Count == 0)
            {
                DetailContent.Children.Add(new TextBlock
                {
                    Text = T("securityNoThreats"),
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                    FontSize = 14,
                    Foreground = new SolidColorBrush(Color.FromArgb(0xB3, 0x96, 0xC8, 0xD7)),
                    Margin = new Thickness(0, 0, 0, 20),
                });
            }
            else
            {
                foreach (var t in info.RecentThreats)
                    DetailContent.Children.Add(BuildThreatLine(t));
                DetailContent.Children.Add(new Border { Height = 8 });
            }
            // Hero disclaimer at the bottom (antivirus + threats jargon translate...)
            DetailContent.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromArgb(0x2E, 0x22, 0xD3, 0xEE)),
                Margin = new Thickness(0, 12, 0, 16),
            });
            // The French and English branches pass the same text key but different surface words;
            // both map their word for threats to "menace" as the second element of the pair.
            var disclaimerTb = _lang == "fr"
                ? JargonInText(13, T("securityDisclaimer"),
                    ("antivirus", "antivirus"),
                    ("menaces", "menace"))
                : JargonInText(13, T("securityDisclaimer"),
                    ("antivirus", "antivirus"),
                    ("threats", "menace"));
            disclaimerTb.LineHeight = 18;
            disclaimerTb.Foreground = new SolidColorBrush(Color.FromArgb(0x96, 0x96, 0xC8, 0xD7));
            disclaimerTb.Margin = new Thickness(0, 0, 0, 12);
            DetailContent.Children.Add(disclaimerTb);
        }

        private Grid BuildSecurityHeader(Color stateColor)
        {
            // Star column for the title and auto column for the 28×28 close button, which keeps
            // the button at the right edge.
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 20) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var title = new TextBlock
            {
                Text = "PROTECTION",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(stateColor),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(title, 0);
            grid.Children.Add(title);

            var close = new Button
            {
                Content = "✕",
                Width = 28,
                Height = 28,
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(Color.FromRgb(149, 200, 215)),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                Cursor = Cursors.Hand,
            };
            // The close button reuses HideDetailPanel, the same path used to close a module
            // detail.
            close.Click += (s, e) => HideDetailPanel();
            Grid.SetColumn(close, 1);
            grid.Children.Add(close);
            return grid;
        }

        private Border BuildSecurityHero(SecurityInfo info, Color stateColor)
        {
            // The card border is the state colour at alpha 0xB4, so the hero outline follows
            // Warning, Critical or protected like the rest of the panel.
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(0xB4, stateColor.R, stateColor.G, stateColor.B)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(18, 16, 18, 16),
                Margin = new Thickness(0, 0, 0, 14),
            };
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Shield glyph in the auto column, text block filling the rest; both are vertically
            // centred on each other.
            var shield = BuildShieldGlyph(info.State, stateColor);
            shield.Margin = new Thickness(0, 0, 16, 0);
            shield.VerticalAlignment = VerticalAlignment.Center;
            Grid.SetColumn(shield, 0);
            row.Children.Add(shield);
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // Uses the same fallback as the body paragraph, so an empty StateLabel shows the
            // "securityProtected" headline.
            var stateKey = string.IsNullOrEmpty(info.StateLabel) ? "securityProtected" : info.StateLabel;
            text.Children.Add(new TextBlock
            {
                Text = T(stateKey),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 22,
                FontWeight = FontWeights.Normal,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 4),
            });
            // An ActiveProtection of exactly "-" is replaced by the "none detected" text; any
            // other value, including an empty string, is shown as is.
            text.Children.Add(new TextBlock
            {
                Text = info.ActiveProtection != "-" ? info.ActiveProtection : T("securityNoneDetected"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(0xC8, 0x96, 0xC8, 0xD7)),
            });
            Grid.SetColumn(text, 1);
            row.Children.Add(text);
            card.Child = row;
            return card;
        }

        private Canvas BuildShieldGlyph(ResultSeverity state, Color stateColor)
        {
            // A 56×56 canvas: the path coordinates and the glyph's fixed width and height are laid
            // out for this size.
            var canvas = new Canvas { Width = 56, Height = 56 };
            // Outline stroked in the state colour and filled with the same colour at alpha 0x1C.
            var outline = new System.Windows.Shapes.Path
            {
                Data = System.Windows.Media.Geometry.Parse("M28,3 L52,12 L52,30 C52,46 38,52 28,53 C18,52 4,46 4,30 L4,12 Z"),
                Stroke = new SolidColorBrush(stateColor),
                StrokeThickness = 1.5,
                Fill = new SolidColorBrush(Color.FromArgb(0x1C, stateColor.R, stateColor.G, stateColor.B)),
            };
            canvas.Children.Add(outline);
            // Warning shows "!", Critical shows "✕", and every other state shows "✓", matching the
            // colour rules used elsewhere.
            var glyph = state == ResultSeverity.Warning ? "!"
                : state == ResultSeverity.Critical ? "✕"
                : "✓";
            var glyphTb = new TextBlock
            {
                Text = glyph,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = state == ResultSeverity.Warning ? 26 : 22,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(stateColor),
                Width = 56, Height = 56,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Font size and top offset change together: Warning uses 26 and 11, the other glyphs
            // 22 and 14; adjust both when changing either.
            Canvas.SetTop(glyphTb, state == ResultSeverity.Warning ? 11 : 14);
            Canvas.SetLeft(glyphTb, 0);
            canvas.Children.Add(glyphTb);
            return canvas;
        }

        /// <summary>
        /// The order of checks matters: availability problems are tested first and return a "scan
        /// unavailable" card, so the scan progress state is only read once a Defender scan can
        /// actually run.
        /// </summary>
        private FrameworkElement BuildSecurityScanCta(SecurityInfo info)
        {
            // Defender off but a third-party AV is active → real malware scan would fail with misleading "paused" error
            if (info.IsAvailable && !SecurityScanService.IsDefenderActiveProtection(info))
            {
                // A third-party product is named in the message, and no Windows Security fallback
                // is offered, unlike the two branches below.
                return BuildScanUnavailableCta(
                    string.Format(T("scanNotAvailableThirdParty"), info.ActiveProtection),
                    openWindowsSecurityFallback: false);
            }
            // No real AV at all → error message, nothing to scan
            if (!info.IsAvailable)
            {
                // Both this case and a missing MpCmdRun path show the same "no Defender" text and
                // offer the Windows Security fallback.
                return BuildScanUnavailableCta(T("scanNotAvailableNoDefender"), openWindowsSecurityFallback: true);
            }
            // Defender is present but MpCmdRun.exe is missing on this Windows build → bug, not normal state
            if (SecurityScanService.FindMpCmdRunPath() == null)
            {
                return BuildScanUnavailableCta(T("scanNotAvailableNoDefender"), openWindowsSecurityFallback: true);
            }
            // A null _scanProgress is treated as Idle, so the panel shows the start-scan card
            // before any scan has run.
            var progress = _scanProgress ?? new ScanProgress { State = ScanState.Idle };
            switch (progress.State)
            {
                // Starting, Scanning and Cancelling share the in-progress card; the progress
                // object is passed on for its details.
                case ScanState.Starting:
                case ScanState.Scanning:
                case ScanState.Cancelling:
                    return BuildScanInProgressCta(progress);
                case ScanState.CompleteClean:
                    // Clean and threat results both allow a rescan and differ only in text and
                    // accent colour.
                    return BuildScanResultCta(T("scanResultClean"), Color.FromRgb(52, 211, 153), allowRescan: true);
                case ScanState.CompleteThreats:
                    return BuildScanResultCta(T("scanResultThreats"), Color.FromRgb(248, 113, 113), allowRescan: true);
                case ScanState.Failed:
                    return BuildScanFailedCta();
                // Idle and any state not listed above fall back to the idle start-scan card.
                default:
                    return BuildScanIdleCta();
            }
        }

        // Builds a scan button with a unified visual recipe (label + accent border color + fill tone).
        // Used by every state of the AV scan panel so the paddings, font, layout and border recipes stay identical.
        private Button MakeScanButton(
            string label,
            Color border,
            Color textColor,
            Color bg,
            bool enabled,
            RoutedEventHandler onClick)
        {
            // Stretches to the full width with a 46-px minimum height; the disabled look comes
            // only from IsEnabled and the "No" cursor.
            var btn = new Button
            {
                Content = label,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Padding = new Thickness(16, 14, 16, 14),
                Background = new SolidColorBrush(bg),
                BorderBrush = new SolidColorBrush(border),
                BorderThickness = new Thickness(1),
                Foreground = new SolidColorBrush(textColor),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                IsEnabled = enabled,
                Cursor = enabled ? Cursors.Hand : Cursors.No,
                MinHeight = 46,
            };
            // The click handler is attached only to enabled buttons with a non-null handler, so a
            // button created disabled stays inert even if it is enabled later.
            if (onClick != null && enabled) btn.Click += onClick;
            return btn;
        }
    }
}

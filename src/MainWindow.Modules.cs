using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using DiagHubv2.Models;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        // ===== Module cards =====
        private Border BuildModuleCard(string key, int animIdx)
        {
            // A key with no entry in _moduleData still gets a card, built from an empty ModuleData
            // so its state falls through to the default palette.
            var data = _moduleData.TryGetValue(key, out var d) ? d : new ModuleData { Key = key };
            var sc = GetStateBrushes(data.State);

            // Translate module key into display label
            var displayLabel = T("mod_" + key);

            // In prebuy view, cards are wider and taller to fit the grade badge on the right.
            // The outer bottom margin keeps a hard boundary between stacked cards.
            var isPrebuyMode = _viewMode == "prebuy";
            // Prebuy widens the card by 50 but caps it at 340, so a responsive width of 260 gives
            // 310 and one of 320 gives 340.
            var cardMinWidth = isPrebuyMode
                ? System.Math.Min(340, _responsiveCardWidth + 50)
                : _responsiveCardWidth;
            var cardOuterMargin = isPrebuyMode ? 80 : 14;
            var cardPadding = isPrebuyMode
                ? new Thickness(22, 22, 22, 22)
                : new Thickness(18, 16, 18, 16);
            var valueFontSize = isPrebuyMode ? 22 : 18;

            // Outer card border
            var cardBorder = new Border
            {
                Background = Brushes.Transparent,
                Margin = new Thickness(0, 0, 0, cardOuterMargin),
                // Soft drop so adjacent cards read as distinct boxes even when their contents
                // are similar (e.g. POWER | HEALTH both with single-line labels).
                Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = System.Windows.Media.Color.FromArgb(0xFF, 0x00, 0x03, 0x0A),
                    BlurRadius = 14,
                    ShadowDepth = 3,
                    Opacity = 0.38,
                    Direction = 270,
                }
            };

            var content = new Grid();

            // Background gradient
            var bgBrush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
                GradientStops = new GradientStopCollection
                {
                    new GradientStop(System.Windows.Media.Color.FromArgb(0xA5, 0x14, 0x20, 0x30), 0),
                    new GradientStop(System.Windows.Media.Color.FromArgb(0x78, 0x05, 0x0A, 0x12), 1),
                }
            };

            var innerCard = new Border
            {
                Width = cardMinWidth,
                Background = bgBrush,
                BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x3C, 0x22, 0xD3, 0xEE)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Cursor = System.Windows.Input.Cursors.Hand,
            };

            var cardGrid = new Grid
            {
                Margin = cardPadding,
                VerticalAlignment = VerticalAlignment.Center
            };
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Icon box — larger in prebuy mode
            var iconBoxSize = isPrebuyMode ? 52 : 44;
            var iconBox = new Border
            {
                Width = iconBoxSize,
                Height = iconBoxSize,
                Background = new SolidColorBrush(sc.fillBg),
                BorderBrush = new SolidColorBrush(sc.stroke),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var iconVisual = BuildIcon(key, new SolidColorBrush(sc.fg), isPrebuyMode ? 30 : 20);
            iconVisual.HorizontalAlignment = HorizontalAlignment.Center;
            iconVisual.VerticalAlignment = VerticalAlignment.Center;
            iconBox.Child = iconVisual;
            // The registries filled here (icon box, pip, value label, grade parts, brackets,
            // border, sub-label) are what UpdateSingleModuleCard looks up by key; a part not
            // registered here is never repainted after a scan.
            _moduleIconBoxes[key] = iconBox;
            Grid.SetColumn(iconBox, 0);
            cardGrid.Children.Add(iconBox);

            // Storage card needs a wider value column (long drive names like "WD_BLACK SN770 1TB").
            var isStorageCard = key == "storage";

            // Label + sub-label
            var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 8, 0) };
            var nameText = new TextBlock
            {
                Text = displayLabel,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = isPrebuyMode ? 18 : 16,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xE6, 0xF6, 0xFB)),
                Margin = new Thickness(0, 0, 0, 4),
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            // Only the gpu card gets a tooltip, in French when _lang is "fr" and in English for
            // any other language.
            if (key == "gpu")
                nameText.ToolTip = _lang == "fr" ? "Carte graphique" : "Graphics card";

            var subPanel = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            var statePip = new Ellipse
            {
                Width = 7, Height = 7,
                Fill = new SolidColorBrush(sc.fg),
                Margin = new Thickness(0, 0, 7, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            statePip.Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                Color = sc.fg,
                BlurRadius = 6,
                ShadowDepth = 0,
                Opacity = 1,
            };
            // The pip is registered before the view-mode branch below may collapse it;
            // UpdateSingleModuleCard always sets it back to Visible when it repaints.
            _moduleStatePips[key] = statePip;
            subPanel.Children.Add(statePip);

            // Info-only modules show a plain Model/Capacity sub-label.
            // In advanced view, the sub-label is hardware-first regardless of state.
            string subText;
            // Advanced view takes precedence over state: even info modules get the hardware
            // sub-label here, and only their pip is hidden.
            if (_viewMode == "advanced")
            {
                if (data.State == "info")
                {
                    statePip.Visibility = Visibility.Collapsed;  // No state to announce on info modules
                }
                subText = GetHardwareSubLabel(key, _lang).ToUpperInvariant();
            }
            else if (data.State == "info")
            {
                subText = GetInfoSubLabel(key, _lang).ToUpperInvariant();
            }
            else
            {
                // Health-centric — Prebuy and Standard share the same label here.
                subText = ComputeHealthSubLabel(key, data);
            }

            var subBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xB3, 0x96, 0xC8, 0xD7));
            var subLabel = new TextBlock
            {
                Text = subText,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                FontWeight = FontWeights.Medium,
                Foreground = subBrush,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            subPanel.Children.Add(subLabel);

            textStack.Children.Add(nameText);
            textStack.Children.Add(subPanel);
            Grid.SetColumn(textStack, 1);
            cardGrid.Children.Add(textStack);

            // ===== Trailing column: grade badge (prebuy) OR state-coloured value (others) =====
            // Standard and Advanced modes keep the mono value label.
            // Prebuy mode replaces it with a grade badge so the user gets a
            // "is this buy-worthy?" verdict instead of a diagnostic state.
            if (isPrebuyMode)
            {
                // The octagon path spans 0..48 on both axes, matching the 48×48 container so the
                // shape fills it exactly.
                var octagonGeometry = System.Windows.Media.Geometry.Parse("M 9,0 L 39,0 L 48,9 L 48,39 L 39,48 L 9,48 L 0,39 L 0,9 Z");
                var fillLayerColor = System.Windows.Media.Color.FromArgb(0x3C, 0x22, 0xD3, 0xEE);

                var gradeContainer = new Grid
                {
                    Width = 48,
                    Height = 48,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Margin = new Thickness(8, 0, 0, 0),
                    // Hidden until the scan completes — avoids the cyan-default flash before
                    // UpdateModuleCards paints the real grade colour in.
                    Opacity = _scanComplete ? 1 : 0
                };

                var gradeFill = new Path
                {
                    Data = octagonGeometry,
                    Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                        0x19, fillLayerColor.R, fillLayerColor.G, fillLayerColor.B)),
                };

                var gradeStroke = new System.Windows.Shapes.Path
                {
                    Data = octagonGeometry,
                    Fill = System.Windows.Media.Brushes.Transparent,
                    Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                        0xB4, fillLayerColor.R, fillLayerColor.G, fillLayerColor.B)),
                    StrokeThickness = 1.5,
                    Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = fillLayerColor,
                        BlurRadius = 10,
                        ShadowDepth = 0,
                        Opacity = 0.6,
                    }
                };

                // The ellipsis stays until UpdateSingleModuleCard writes the grade letter.
                var gradeLabel = new TextBlock
                {
                    Text = "…",
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = 14,
                    FontWeight = FontWeights.Bold,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(
                        0xDC, fillLayerColor.R, fillLayerColor.G, fillLayerColor.B)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                };

                // Children are added in paint order: fill, then stroke on top of it, then the
                // letter on top of both.
                gradeContainer.Children.Add(gradeFill);
                gradeContainer.Children.Add(gradeStroke);
                gradeContainer.Children.Add(gradeLabel);

                // UpdateSingleModuleCard finds the badge container only through the registered
                // fill's Parent, so the fill must stay a direct child of gradeContainer.
                _moduleGradeFills[key]   = gradeFill;
                _moduleGradeStrokes[key] = gradeStroke;
                _moduleGradeLabels[key]  = gradeLabel;

                Grid.SetColumn(gradeContainer, 2);
                cardGrid.Children.Add(gradeContainer);

                // No-op TextBlock so the shared registration capture path stays uniform.
                _moduleValueLabels[key] = new TextBlock { Visibility = Visibility.Collapsed };
            }
            else
            {
                var stateColor = ModuleValueColor(data.State, sc);
                // Storage value is allowed to grow wider so multi-drive labels read clean.
                // The value stays blank until the scan has completed.
                var initialValueText = _scanComplete
                    ? (string.IsNullOrEmpty(data.Value) ? "—" : data.Value)
                    : "";
                var valueLabel = new TextBlock
                {
                    Text = initialValueText,
                    FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                    FontSize = valueFontSize,
                    FontWeight = FontWeights.Medium,
                    Foreground = new SolidColorBrush(stateColor),
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    MaxWidth = isStorageCard ? 135 : 95,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    TextAlignment = TextAlignment.Right,
                };
                Grid.SetColumn(valueLabel, 2);
                cardGrid.Children.Add(valueLabel);

                _moduleValueLabels[key] = valueLabel;
            }

            // Wrap cardGrid in outer Grid so a subtle top sheen can sit on top
            var innerWrapper = new Grid();
            innerWrapper.Children.Add(cardGrid);

            // Top sheen — a one-pixel highlight along the top edge of the card.
            var topSheen = new Border
            {
                VerticalAlignment = VerticalAlignment.Top,
                Height = 1,
                Margin = new Thickness(8, 0, 8, 0),
                Background = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(1, 0),
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop(System.Windows.Media.Color.FromArgb(0x1C, 0xFF, 0xFF, 0xFF), 0),
                        new GradientStop(System.Windows.Media.Color.FromArgb(0x00, 0xFF, 0xFF, 0xFF), 1),
                    }
                },
                IsHitTestVisible = false,
            };
            innerWrapper.Children.Add(topSheen);

            innerCard.Child = innerWrapper;
            content.Children.Add(innerCard);

            // Overlay grid for the L-bracket corner accents (creates the "machined frame" look).
            var outerGrid = new Grid { IsHitTestVisible = false };  // clicks pass through to innerCard

            // The flag pairs pick the corner: (true,true) top-left, (true,false) top-right,
            // (false,true) bottom-left, (false,false) bottom-right; the names and the array order
            // below depend on this mapping.
            var tlBracket = BuildCornerBracket(top: true,  left: true,  color: sc.fg);
            var trBracket = BuildCornerBracket(top: true,  left: false, color: sc.fg);
            var blBracket = BuildCornerBracket(top: false, left: true,  color: sc.fg);
            var brBracket = BuildCornerBracket(top: false, left: false, color: sc.fg);

            outerGrid.Children.Add(tlBracket);
            outerGrid.Children.Add(trBracket);
            outerGrid.Children.Add(blBracket);
            outerGrid.Children.Add(brBracket);

            _moduleCornerBrackets[key] = new[] { tlBracket, trBracket, blBracket, brBracket };

            content.Children.Add(outerGrid);
            cardBorder.Child = content;

            // The inner border, not the outer cardBorder, is registered, because hover and update
            // recolour the inner border while the outer one keeps its opacity for the entrance
            // animation.
            _moduleCardBorders[key] = innerCard;
            _moduleStateLabels[key] = subLabel;

            innerCard.MouseEnter += (s, e) => OnModuleCardHover(key, true);
            innerCard.MouseLeave += (s, e) => OnModuleCardHover(key, false);
            innerCard.MouseLeftButtonUp += (s, e) =>
            {
                // Clicks do nothing until the scan has finished, so no detail or verdict page
                // opens while data is still partial.
                if (!_scanComplete) return;
                // Module-specific surface per view:
                //   Prebuy    — usage verdict page
                //   Others    — health detail page
                if (_viewMode == "prebuy") ShowUsageVerdict(key);
                else ShowDetailPanel(key, false);
            };

            // Opacity starts at 0 so the card stays hidden during the BeginTime delay; the delay
            // is 400 ms plus 60 ms per index, so index 3 starts at 580 ms and is fully shown at
            // 1080 ms.
            cardBorder.Opacity = 0;
            var anim = new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(500))
            {
                BeginTime = TimeSpan.FromMilliseconds(animIdx * 60 + 400),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            cardBorder.BeginAnimation(OpacityProperty, anim);

            return cardBorder;
        }

        private void OnModuleCardHover(string key, bool hover)
        {
            // A hover on a key that was never built is ignored.
            if (!_moduleCardBorders.TryGetValue(key, out var inner)) return;

            // Read live data so we react to current state (e.g. after a Re-scan)
            var data = _moduleData.TryGetValue(key, out var d) ? d : new ModuleData { Key = key };
            var sc = GetStateBrushes(data.State);
            var isPrebuyHover = _viewMode == "prebuy";

            // Prebuy mode: tint hover/selection by grade colour. Otherwise default state colour.
            var hoverColor = sc.fg;

            if (isPrebuyHover)
            {
                // In prebuy the scores are recomputed on every hover; a null _sysInfo is replaced
                // with an empty SystemInfo so scoring still runs.
                var hoverScores = BenchmarkService.Compute(_sysInfo ?? new SystemInfo());
                hoverColor = GetUsageGradeColor(ComputeUsageScore(key, hoverScores));
            }

            if (hover)
            {
                var innerAlpha = (byte)0xA0;   // ~63% opacity — bright but still tinted
                inner.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(innerAlpha, hoverColor.R, hoverColor.G, hoverColor.B));
                inner.Effect = new System.Windows.Media.Effects.DropShadowEffect
                {
                    Color = hoverColor, BlurRadius = 24, ShadowDepth = 0, Opacity = 0.5
                };
            }
            else
            {
                // On mouse leave, a selected card keeps a stronger border (0xC8 grade or 0xCC
                // cyan) than an unselected one.
                if (_selectedModule == key)
                {
                    inner.BorderBrush = isPrebuyHover
                        ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xC8, hoverColor.R, hoverColor.G, hoverColor.B))
                        : new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xCC, 0x22, 0xD3, 0xEE));
                }
                else
                {
                    // Default state: 110α (~43%) of the grade colour in prebuy;
                    // 0x3C (~22%) cyan in the other views.
                    inner.BorderBrush = isPrebuyHover
                        ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x6E, hoverColor.R, hoverColor.G, hoverColor.B))
                        : new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x3C, 0x22, 0xD3, 0xEE));
                }
                // Removing the glow on leave makes the hover effect the only one that uses it.
                inner.Effect = null;
            }
        }

        // Called after each scan. Only updates values/state labels on existing cards — does
        // NOT rebuild. The outer card opacity is owned by its entrance animation, so we never
        // fight it. Updated state surfaces through border tint, pip, and value-label colour.
        internal void UpdateModuleCards()
        {
            // Only keys in LeftKeys and RightKeys are refreshed; a built card whose key is in
            // neither list keeps its build-time look.
            foreach (var key in LeftKeys.Concat(RightKeys))
                UpdateSingleModuleCard(key);
        }

        private void UpdateSingleModuleCard(string key)
        {
            // A key without data is skipped entirely, so its card keeps whatever it showed before.
            if (!_moduleData.TryGetValue(key, out var data)) return;

            var sc = GetStateBrushes(data.State);

            if (_moduleValueLabels.TryGetValue(key, out var lbl))
            {
                var newText = string.IsNullOrEmpty(data.Value) ? "—" : data.Value;
                // Unlike the build path, this shows an em dash even before the scan, because the
                // method itself has no scan check.
                SetJargonInlines(lbl, newText);
                lbl.Foreground = new SolidColorBrush(ModuleValueColor(data.State, sc));
            }

            // Sub-label: view-mode-aware so switching modes without a rescan re-renders correctly.
            if (_moduleStateLabels.TryGetValue(key, out var stLbl))
            {
                string subText;
                if (_viewMode == "advanced")
                {
                    subText = GetHardwareSubLabel(key, _lang).ToUpperInvariant();
                }
                else if (_viewMode == "prebuy")
                {
                    // Usage verdict tier for the module's score.
                    var scores = DiagHubv2.Services.BenchmarkService.Compute(_sysInfo ?? new DiagHubv2.Models.SystemInfo());
                    int score = ComputeUsageScore(key, scores);
                    // Prebuy shows the usage tier here, but the first build showed the health
                    // label; the two match only after the first update.
                    subText = "• " + GetUsageTierLabel(score, _lang == "fr");
                }
                else if (data.State == "info")
                {
                    subText = GetInfoSubLabel(key, _lang).ToUpperInvariant();
                }
                else
                {
                    subText = "• " + ComputeHealthSubLabel(key, data);
                }
                SetJargonInlines(stLbl, subText);
                stLbl.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xB3, 0x96, 0xC8, 0xD7));
            }

            if (_moduleStatePips.TryGetValue(key, out var pip))
            {
                pip.Fill = new SolidColorBrush(sc.fg);
                if (pip.Effect is System.Windows.Media.Effects.DropShadowEffect dsp)
                    dsp.Color = sc.fg;
                // This un-collapses a pip that advanced view hid on an info module.
                pip.Visibility = Visibility.Visible;
            }

            // Prebuy mode: override the state-driven border/bracket/icon-box colours with the
            // grade colour. Other modes keep the state-coloured palette.
            var isPrebuyUpdate = _viewMode == "prebuy";
            // accentColor starts as the state colour, so every view other than prebuy paints
            // borders, brackets, glyphs and the background with the state colour.
            var accentColor = sc.fg;
            if (isPrebuyUpdate)
            {
                var scores = DiagHubv2.Services.BenchmarkService.Compute(_sysInfo ?? new DiagHubv2.Models.SystemInfo());
                var score = ComputeUsageScore(key, scores);
                accentColor = GetUsageGradeColor(score);
                var gradeLetter = GetUsageGrade(score);

                // Octagon fill + stroke
                if (_moduleGradeFills.TryGetValue(key, out var gradeFill))
                {
                    gradeFill.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x1C, accentColor.R, accentColor.G, accentColor.B));
                }
                if (_moduleGradeStrokes.TryGetValue(key, out var gradeStroke))
                {
                    gradeStroke.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xBE, accentColor.R, accentColor.G, accentColor.B));
                    gradeStroke.Effect = new System.Windows.Media.Effects.DropShadowEffect
                    {
                        Color = accentColor,
                        BlurRadius = 10,
                        ShadowDepth = 0,
                        Opacity = 0.65,
                    };
                }
                // Letter
                if (_moduleGradeLabels.TryGetValue(key, out var gradeLabel))
                {
                    gradeLabel.Text = gradeLetter;
                    gradeLabel.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xE6, accentColor.R, accentColor.G, accentColor.B));
                }
                // Reveal the badge container now that the grade is painted.
                if (_moduleGradeFills.TryGetValue(key, out var gradeFillForParent) &&
                    gradeFillForParent.Parent is System.Windows.Controls.Grid parentGrid)
                {
                    parentGrid.Opacity = 1;
                }

                // Pip
                if (_moduleStatePips.TryGetValue(key, out var pipP))
                {
                    pipP.Fill = new SolidColorBrush(accentColor);
                    if (pipP.Effect is System.Windows.Media.Effects.DropShadowEffect dsr) dsr.Color = accentColor;
                }
            }

            // Border tinted to grade colour (mirrors prebuy hover pattern).
            if (_moduleCardBorders.TryGetValue(key, out var inner))
            {
                // In views other than prebuy, the resting border is 0x2E cyan, slightly fainter
                // than the 0x3C that build and mouse-leave use.
                inner.BorderBrush = isPrebuyUpdate
                    ? new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x6E, accentColor.R, accentColor.G, accentColor.B))
                    : new SolidColorBrush(System.Windows.Media.Color.FromArgb(0x2E, 0x22, 0xD3, 0xEE));

                // Subtle colour-tinted background gradient
                // Each channel adds a scaled share of the tint to the base colour: with R=255, the
                // top stop's red is 0x14+14=0x22. Integer division keeps the result small, and the
                // Min caps it at 255 before the byte cast.
                var bg = new LinearGradientBrush
                {
                    StartPoint = new Point(0, 0),
                    EndPoint = new Point(0, 1),
                    GradientStops = new GradientStopCollection
                    {
                        new GradientStop(System.Windows.Media.Color.FromArgb(0xA5,
                            (byte)Math.Min(255, 0x14 + accentColor.R * 14 / 255),
                            (byte)Math.Min(255, 0x20 + accentColor.G * 10 / 255),
                            (byte)Math.Min(255, 0x30 + accentColor.B * 10 / 255)), 0),
                        new GradientStop(System.Windows.Media.Color.FromArgb(0x78,
                            (byte)Math.Min(255, 0x05 + accentColor.R * 9 / 255),
                            (byte)Math.Min(255, 0x0A + accentColor.G * 7 / 255),
                            (byte)Math.Min(255, 0x12 + accentColor.B * 7 / 255)), 1)
                    }
                };
                inner.Background = bg;
            }

            // Corner brackets
            if (_moduleCornerBrackets.TryGetValue(key, out var brackets))
            {
                var bracketBrush = new SolidColorBrush(accentColor);
                // Null entries are skipped so a bracket that failed to build does not stop the
                // rest being recoloured.
                foreach (var b in brackets) if (b != null) b.BorderBrush = bracketBrush;
            }

            // Icon box + icon glyph colour follow grade in prebuy, state otherwise.
            if (_moduleIconBoxes.TryGetValue(key, out var iconBox))
            {
                // Prebuy: icon box uses the grade colour. Other modes: state colours.
                System.Windows.Media.Color iconBg = isPrebuyUpdate
                    ? System.Windows.Media.Color.FromArgb(0x1E, accentColor.R, accentColor.G, accentColor.B)
                    : sc.fillBg;
                System.Windows.Media.Color iconBorder = isPrebuyUpdate
                    ? System.Windows.Media.Color.FromArgb(0x64, accentColor.R, accentColor.G, accentColor.B)
                    : sc.stroke;
                iconBox.Background  = new SolidColorBrush(iconBg);
                iconBox.BorderBrush = new SolidColorBrush(iconBorder);

                // The icon is wrapped in a Viewbox — dig through to reach the inner Canvas
                // and recolour the strokes.
                if (iconBox.Child is Viewbox vb && vb.Child is Canvas cv)
                {
                    var iconBrush = new SolidColorBrush(accentColor);
                    foreach (var child in cv.Children)
                    {
                        if (child is System.Windows.Shapes.Path glyphPath)
                        {
                            // Only visible (non-transparent) strokes and fills are recoloured;
                            // fills keep their own alpha.
                            if (glyphPath.Stroke is SolidColorBrush sb && sb.Color.A > 0)
                                glyphPath.Stroke = iconBrush;
                            // The fill keeps its own alpha and takes only the new RGB, so
                            // translucent fills stay translucent.
                            if (glyphPath.Fill is SolidColorBrush fb && fb.Color.A > 0)
                                glyphPath.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(fb.Color.A, accentColor.R, accentColor.G, accentColor.B));
                        }
                    }
                }
            }
        }

        // Rebuild the column header labels after a language swap
        internal void RebuildModuleColumnStrings()
        {
            if (ModulesHeaderText != null) ModulesHeaderText.Text = T("modulesTitle");
            // Rebuilding the columns creates new cards in build-time state, so values and grades
            // are repainted only when a scan has already completed.
            BuildModuleColumns();
            if (_scanComplete) UpdateModuleCards();
        }

        // ===== Shared helpers =====
        private static System.Windows.Media.Color ModuleValueColor(string state,
            (System.Windows.Media.Color fg, System.Windows.Media.Color stroke, System.Windows.Media.Color fillBg, System.Windows.Media.Color textWarn) sc)
        {
            // Only warn and crit colour the value label; every other state, info and unknown
            // included, shows cyan.
            if (state == "warn" || state == "crit") return sc.fg;
            return System.Windows.Media.Color.FromRgb(0x22, 0xD3, 0xEE);
        }

        private static (System.Windows.Media.Color fg, System.Windows.Media.Color stroke, System.Windows.Media.Color fillBg, System.Windows.Media.Color textWarn) GetStateBrushes(string state)
        {
            switch (state)
            {
                case "warn":    return (System.Windows.Media.Color.FromRgb(0xF5, 0x9E, 0x0B), System.Windows.Media.Color.FromArgb(0x8C, 0xF5, 0x9E, 0x0B), System.Windows.Media.Color.FromArgb(0x1F, 0xF5, 0x9E, 0x0B), System.Windows.Media.Color.FromRgb(0xFB, 0xBF, 0x24));
                case "crit":    return (System.Windows.Media.Color.FromRgb(0xEF, 0x44, 0x44), System.Windows.Media.Color.FromArgb(0x8C, 0xEF, 0x44, 0x44), System.Windows.Media.Color.FromArgb(0x24, 0xEF, 0x44, 0x44), System.Windows.Media.Color.FromRgb(0xFC, 0xA5, 0xA5));
                case "unknown": return (System.Windows.Media.Color.FromRgb(0x8C, 0x96, 0xA0), System.Windows.Media.Color.FromArgb(0x78, 0x8C, 0x96, 0xA0), System.Windows.Media.Color.FromArgb(0x1F, 0x8C, 0x96, 0xA0), System.Windows.Media.Color.FromRgb(0xB4, 0xBE, 0xC8));
                // Info-only module (spec readout)
                case "info":    return (System.Windows.Media.Color.FromRgb(0x34, 0xD3, 0x99), System.Windows.Media.Color.FromArgb(0x8C, 0x34, 0xD3, 0x99), System.Windows.Media.Color.FromArgb(0x1F, 0x34, 0xD3, 0x99), System.Windows.Media.Color.FromRgb(0x86, 0xEF, 0xAC));
                // Any state not listed, including null or "ok", gets the same green palette as
                // info.
                default:        return (System.Windows.Media.Color.FromRgb(0x34, 0xD3, 0x99), System.Windows.Media.Color.FromArgb(0x8C, 0x34, 0xD3, 0x99), System.Windows.Media.Color.FromArgb(0x1F, 0x34, 0xD3, 0x99), System.Windows.Media.Color.FromRgb(0x86, 0xEF, 0xAC));
            }
        }

        private string GetStateLabelText(string state)
        {
            // Prebuy mode shows verdict-oriented labels.
            var isPrebuy = _viewMode == "prebuy";
            switch (state)
            {
                case "warn":    return isPrebuy ? T("warnPrebuyLabel") : T("warnLabel");
                case "crit":    return isPrebuy ? T("critPrebuyLabel") : T("critLabel");
                case "unknown": return T("unknownLabel");
                // Any state not matched above, info and null included, gets the OK label.
                default:        return isPrebuy ? T("okPrebuyLabel")  : T("okLabel");
            }
        }

        // Plain sub-label for modules that only carry spec facts (Memory, CPU, GPU).
        private static string GetInfoSubLabel(string key, string lang)
        {
            var fr = lang == "fr";
            switch (key)
            {
                case "memory": return fr ? "Capacité totale" : "Total capacity";
                case "cpu":    return fr ? "Modèle"          : "Model";
                case "gpu":    return fr ? "Modèle"          : "Model";
                // An unknown key gives an empty sub-label instead of an exception.
                default:       return "";
            }
        }

        // Advanced-view sub-label: what the card's value measures, whatever its state. The
        // spec-only modules keep their GetInfoSubLabel wording.
        private static string GetHardwareSubLabel(string key, string lang)
        {
            var fr = lang == "fr";
            switch (key)
            {
                case "storage":     return fr ? "Espace libre (C:)"       : "Free space (C:)";
                case "battery":     return fr ? "Santé de la batterie"    : "Battery health";
                case "temperature": return fr ? "Température"             : "Temperature";
                case "updates":     return "Windows Update";
                case "startup":     return fr ? "Programmes au démarrage" : "Startup programs";
                default:            return GetInfoSubLabel(key, lang);
            }
        }

        // Contextual per-state label of a health card: its own verdict line for a warn or crit
        // state, null for any other state so the generic state label is used. GetCauseVerdictText
        // writes in _lang, the language the only caller passes.
        private string GetContextualHealthLabel(string key, string state, string lang)
            => state == "warn" || state == "crit" ? GetCauseVerdictText(key, state) : null;

        // Module glyph: the IconPaths shape of the key, stroked in a 24×24 canvas and scaled to
        // size. Viewbox → Canvas → Path is the structure TintViewboxIcon and the card updates
        // walk to recolour it.
        private static Viewbox BuildIcon(string key, Brush brush, double size)
        {
            var canvas = new Canvas { Width = 24, Height = 24 };
            if (IconPaths.TryGetValue(key, out var data))
                canvas.Children.Add(new Path
                {
                    Data = Geometry.Parse(data),
                    Stroke = brush,
                    StrokeThickness = 1.6,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeLineJoin = PenLineJoin.Round,
                    Fill = Brushes.Transparent,
                });
            return new Viewbox { Width = size, Height = size, Stretch = Stretch.Uniform, Child = canvas };
        }

        // One L-shaped corner accent of the "machined frame": a 14 px border drawing only its
        // two outer edges, pinned to its corner. The callers' flags read as (top, left), so
        // (true, true) is the top-left corner and (false, false) the bottom-right one.
        private static Border BuildCornerBracket(bool top, bool left, System.Windows.Media.Color color)
        {
            return new Border
            {
                Width = 14,
                Height = 14,
                BorderBrush = new SolidColorBrush(color),
                BorderThickness = new Thickness(left ? 2 : 0, top ? 2 : 0, left ? 0 : 2, top ? 0 : 2),
                HorizontalAlignment = left ? HorizontalAlignment.Left : HorizontalAlignment.Right,
                VerticalAlignment = top ? VerticalAlignment.Top : VerticalAlignment.Bottom,
                IsHitTestVisible = false,
            };
        }

        // Health-focused sub-label: the module description if present, otherwise the
        // contextual per-state label (not in prebuy), otherwise the generic state label.
        private string ComputeHealthSubLabel(string key, ModuleData data)
        {
            // The description always wins; in prebuy the contextual label is skipped (null), so
            // the fallback below uses the state label. A contextual lookup that itself returns
            // null also falls through to it.
            var sub = !string.IsNullOrEmpty(data.Description)
                ? data.Description
                : _viewMode == "prebuy"
                    ? null
                    : GetContextualHealthLabel(key, data.State, _lang);
            if (sub == null) sub = GetStateLabelText(data.State);
            return sub.ToUpperInvariant();
        }
    }
}

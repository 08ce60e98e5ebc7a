/*
 * Builds and animates a slide-in panel of symptom chips, and turns the cards linked to a symptom
 * into labelled severity entries. ShowSymptomsPanel rebuilds the header, chips and footer through
 * BuildSymptomsContent, then slides the panel in from the left and fades in the backdrop.
 * HideSymptomsPanel runs the reverse animations, and the chips are removed only when the slide
 * finishes. Each chip built by BuildSymptomChip passes its key to ChooseSymptom when clicked.
 * BuildVerifiedCards reads the shared _moduleData to give each card a severity, and
 * UpdateSymptomsButton tints the toolbar button from _activeSymptoms.
 */
using DiagHubv2.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Returns one entry per card key from CardsForSymptom, in that order. Each entry holds the
        /// key, the label from LocalizedCardLabel and a severity read from that card's module
        /// state.
        /// </summary>
        private List<CardVerification> BuildVerifiedCards(string symptomKey)
        {
            var result = new List<CardVerification>();
            var targetCards = CardsForSymptom(symptomKey);
            foreach (var cardKey in targetCards)
            {
                string labelLocalized = LocalizedCardLabel(cardKey);
                ResultSeverity severity = ResultSeverity.Ok;

                // A card with no entry in _moduleData stays at ResultSeverity.Ok, so a missing
                // module reads the same as a healthy one.
                if (_moduleData.TryGetValue(cardKey, out var md))
                {
                    // Only the exact strings "crit", "warn" and "info" raise the severity. Any
                    // other state, including null or a different case such as "Crit", falls to
                    // default and gives Ok.
                    switch (md.State)
                    {
                        case "crit": severity = ResultSeverity.Critical; break;
                        case "warn": severity = ResultSeverity.Warning; break;
                        case "info": severity = ResultSeverity.Info; break;
                        default: severity = ResultSeverity.Ok; break;
                    }
                }

                result.Add(new CardVerification
                {
                    Key = cardKey,
                    Label = labelLocalized,
                    Severity = severity
                });
            }
            return result;
        }

        /// <summary>
        /// The labels are fixed French strings and do not depend on _lang. An unknown key is
        /// returned unchanged, so "fan" would display as "fan".
        /// </summary>
        private static string LocalizedCardLabel(string cardKey)
        {
            return cardKey switch
            {
                "storage" => "Stockage",
                "memory" => "Mémoire (RAM)",
                "cpu" => "Processeur",
                "gpu" => "Carte graphique",
                "battery" => "Batterie",
                "temperature" => "Température",
                "updates" => "Mises à jour",
                "startup" => "Démarrage",
                _ => cardKey
            };
        }

        /// <summary>
        /// The content is rebuilt before the panel becomes visible, so each opening shows freshly
        /// built chips and footer text for the current _lang.
        /// </summary>
        private void ShowSymptomsPanel()
        {
            BuildSymptomsContent();
            SymptomsBackdrop.Visibility = Visibility.Visible;
            SymptomsPanel.Visibility = Visibility.Visible;

            // A new TranslateTransform is assigned on every call. HideSymptomsPanel compares
            // transforms by reference, so this new instance makes any pending hide handler skip
            // this reopened panel. The panel starts 340 px to the left, and the hide animation
            // slides back to that same offset.
            SymptomsPanel.RenderTransform = new TranslateTransform(-340, 0);
            var slide = new System.Windows.Media.Animation.DoubleAnimation(
                -340, 0, new Duration(TimeSpan.FromMilliseconds(320)))
            {
                EasingFunction = new System.Windows.Media.Animation.CubicEase
                { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut }
            };
            ((TranslateTransform)SymptomsPanel.RenderTransform)
                .BeginAnimation(TranslateTransform.XProperty, slide);

            // The opacity is reset to 0 so the fade always starts from fully transparent, even if
            // a previous hide left it partly faded.
            SymptomsBackdrop.Opacity = 0;
            SymptomsBackdrop.BeginAnimation(System.Windows.UIElement.OpacityProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 1,
                    new Duration(TimeSpan.FromMilliseconds(220))));
        }

        /// <summary>
        /// Slides the panel 340 px to the left over 260 ms, ending faster (EaseIn), and fades out
        /// the backdrop over 200 ms. Each element is collapsed only when its own animation
        /// completes.
        /// </summary>
        private void HideSymptomsPanel()
        {
            // A panel that is already collapsed returns at once, so clicking the backdrop again
            // starts no new animations.
            if (SymptomsPanel.Visibility != Visibility.Visible) return;

            var slide = new System.Windows.Media.Animation.DoubleAnimation(
                0, -340, new Duration(TimeSpan.FromMilliseconds(260)))
            {
                EasingFunction = new System.Windows.Media.Animation.CubicEase
                { EasingMode = System.Windows.Media.Animation.EasingMode.EaseIn }
            };
            // Children are cleared only after the slide ends, so the content stays visible while
            // it moves out. A ShowSymptomsPanel call before this fires replaces the transform,
            // and the handler then leaves the reopened panel alone.
            var hidingTransform = SymptomsPanel.RenderTransform;
            slide.Completed += (s, e) =>
            {
                if (!ReferenceEquals(SymptomsPanel.RenderTransform, hidingTransform)) return;
                SymptomsPanel.Visibility = Visibility.Collapsed;
                SymptomsHeader.Children.Clear();
                SymptomsContent.Children.Clear();
                SymptomsFooter.Children.Clear();
            };
            // When the transform is not a TranslateTransform, the panel collapses at once and the
            // slide never starts. Its Completed handler then never runs and the children stay in
            // place until the next BuildSymptomsContent clears them.
            if (SymptomsPanel.RenderTransform is TranslateTransform tt)
                tt.BeginAnimation(TranslateTransform.XProperty, slide);
            else
                SymptomsPanel.Visibility = Visibility.Collapsed;

            // This fade always starts at 1, not at the current opacity. Closing during the 220 ms
            // fade-in therefore snaps the backdrop to fully opaque before it fades out.
            var fade = new System.Windows.Media.Animation.DoubleAnimation(
                1, 0, new Duration(TimeSpan.FromMilliseconds(200)));
            fade.Completed += (s, e) => SymptomsBackdrop.Visibility = Visibility.Collapsed;
            SymptomsBackdrop.BeginAnimation(System.Windows.UIElement.OpacityProperty, fade);
        }

        private void SymptomsBackdrop_Click(object sender, MouseButtonEventArgs e) =>
            HideSymptomsPanel();

        /// <summary>
        /// Clears each of the three containers before filling it, so calling this again replaces
        /// the content instead of adding a second copy.
        /// </summary>
        private void BuildSymptomsContent()
        {
            SymptomsHeader.Children.Clear();

            var header = new Grid();
            // The star column gives the title text the remaining width so it can wrap. The auto
            // column keeps the close button at its 26 px size on the right.
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titleStack = new StackPanel();
            titleStack.Children.Add(new TextBlock
            {
                Text = T("symptomsTitle"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 9.5,
                Foreground = new SolidColorBrush(Color.FromArgb(140, 150, 200, 215)),
                Margin = new Thickness(0, 0, 0, 8)
            });
            titleStack.Children.Add(new TextBlock
            {
                Text = T("symptomsSub"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13.5,
                Foreground = new SolidColorBrush(Color.FromArgb(191, 180, 215, 225)),
                TextWrapping = TextWrapping.Wrap
            });
            Grid.SetColumn(titleStack, 0);
            header.Children.Add(titleStack);

            var closeBtn = new Button
            {
                Content = "×",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                Width = 26,
                Height = 26,
                Cursor = System.Windows.Input.Cursors.Hand,
                BorderThickness = new Thickness(1),
                BorderBrush = new SolidColorBrush(Color.FromArgb(56, 34, 211, 238)),
                Background = System.Windows.Media.Brushes.Transparent,
                Foreground = new SolidColorBrush(Color.FromArgb(178, 150, 200, 215)),
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(12, 0, 0, 0),
                Padding = new Thickness(0)
            };
            // The × button closes the panel by the same route as the backdrop click.
            closeBtn.Click += (s, e) => HideSymptomsPanel();
            Grid.SetColumn(closeBtn, 1);
            header.Children.Add(closeBtn);

            SymptomsHeader.Children.Add(header);

            SymptomsContent.Children.Clear();
            // The chips follow the order of SymptomKeys, with one chip for each key.
            foreach (var key in SymptomKeys)
                SymptomsContent.Children.Add(BuildSymptomChip(key));

            SymptomsFooter.Children.Clear();
            // The footer text is chosen directly from _lang: "fr" gives French, and every other
            // value gives English.
            SymptomsFooter.Children.Add(new TextBlock
            {
                Text = _lang == "fr"
                    ? "Choisis ce que tu ressens, on s'occupe du reste."
                    : "Pick what you're feeling, we'll handle the rest.",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(128, 150, 200, 215)),
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap
            });
        }

        /// <summary>
        /// Returns early when BtnSymptoms is null or not visible, so a hidden button keeps its
        /// previous brushes. Otherwise any active symptom switches it to amber tones, and an empty
        /// set restores the cyan tones.
        /// </summary>
        private void UpdateSymptomsButton()
        {
            if (BtnSymptoms == null || BtnSymptoms.Visibility != Visibility.Visible) return;
            bool hasActive = _activeSymptoms.Count > 0;
            BtnSymptoms.Background = new SolidColorBrush(hasActive
                ? Color.FromArgb(31, 245, 158, 11)
                : Color.FromArgb(15, 34, 211, 238));
            BtnSymptoms.BorderBrush = new SolidColorBrush(hasActive
                ? Color.FromArgb(140, 245, 158, 11)
                : Color.FromArgb(89, 34, 211, 238));
        }

        /// <summary>
        /// The chip is a three-column grid: an auto-width icon, a star-width text column whose
        /// description wraps, and an auto-width arrow.
        /// </summary>
        private Border BuildSymptomChip(string key)
        {
            var chip = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(8, 34, 211, 238)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(46, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(14, 12, 12, 12),
                Margin = new Thickness(0, 0, 0, 8),
                Cursor = System.Windows.Input.Cursors.Hand
            };

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var iconElem = BuildIcon(key, new SolidColorBrush(Color.FromArgb(220, 197, 242, 251)), 20);
            iconElem.VerticalAlignment = VerticalAlignment.Center;
            iconElem.Margin = new Thickness(0, 0, 12, 0);
            Grid.SetColumn(iconElem, 0);
            grid.Children.Add(iconElem);

            var textStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            // The title and description text come from T using the keys "sym_" and "symdesc_"
            // followed by the symptom key, so each symptom needs both entries.
            textStack.Children.Add(new TextBlock
            {
                Text = T("sym_" + key),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255))
            });
            textStack.Children.Add(new TextBlock
            {
                Text = T("symdesc_" + key),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromArgb(140, 180, 215, 225)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 2, 0, 0)
            });
            Grid.SetColumn(textStack, 1);
            grid.Children.Add(textStack);

            var arrow = new TextBlock
            {
                Text = "›",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 18,
                Foreground = new SolidColorBrush(Color.FromArgb(120, 34, 211, 238)),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 2, 0)
            };
            Grid.SetColumn(arrow, 2);
            grid.Children.Add(arrow);

            chip.Child = grid;

            // Selection happens on the mouse button release. The hover handlers swap in brighter
            // brushes and then restore the exact brushes set in the constructor, so any change to
            // the idle colors must be made in both places.
            chip.MouseLeftButtonUp += (s, e) => ChooseSymptom(key);
            chip.MouseEnter += (s, e) =>
            {
                chip.Background = new SolidColorBrush(Color.FromArgb(20, 34, 211, 238));
                chip.BorderBrush = new SolidColorBrush(Color.FromArgb(102, 34, 211, 238));
            };
            chip.MouseLeave += (s, e) =>
            {
                chip.Background = new SolidColorBrush(Color.FromArgb(8, 34, 211, 238));
                chip.BorderBrush = new SolidColorBrush(Color.FromArgb(46, 34, 211, 238));
            };

            return chip;
        }
    }
}

/*
 * Runs the full tutorial tour over the main window. StartFullTour resets `_tutorialFullStep` to 0
 * and fades in the overlay, backdrop and modal. ShowFullTourSlide then rebuilds the header, body
 * and footer for the current step each time it is called, and picks that step's highlighted
 * controls, guide line and prebuy label pulse. The Previous and Next buttons only change
 * `_tutorialFullStep` and call ShowFullTourSlide again. Skip and Done both end in HideTutorial,
 * which removes highlight, guide line and pulse before fading the overlay out and marking the
 * tutorial seen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        /// <summary>
        /// Empties TutorialGuideCanvas. Opacity and dash-offset animations are detached from each
        /// Shape first, so no animation keeps driving a removed shape. Any exception is swallowed,
        /// so a guide-line problem never blocks slide changes or closing the tutorial.
        /// </summary>
        private void ClearGuideLine()
        {
            try
            {
                if (TutorialGuideCanvas == null) return;
                // Only Shape children have animations detached here; any other child is removed by
                // Clear without that step.
                foreach (UIElement child in TutorialGuideCanvas.Children)
                {
                    if (child is Shape shape)
                    {
                        shape.BeginAnimation(UIElement.OpacityProperty, null);
                        shape.BeginAnimation(Shape.StrokeDashOffsetProperty, null);
                    }
                }
                TutorialGuideCanvas.Children.Clear();
            }
            catch { }
        }

        /// <summary>
        /// Builds the advanced-tools slide body as a vertical stack: a rich paragraph with the icon
        /// name in bold, then two plain paragraphs. Empty 6-unit Borders serve as spacers. `fr`
        /// picks the French text, otherwise English.
        /// </summary>
        private FrameworkElement BuildSlide_AdvancedTools(bool fr)
        {
            var panel = new StackPanel();

            var p1 = TutoRichTextBlock(14);
            p1.Inlines.Add(RunNormal(fr
                ? "Quand le diagnostic principal ne te suffit plus, l'"
                : "When the main diagnostic isn't enough for you, the "));
            p1.Inlines.Add(RunBold(fr ? "icône (···) en haut à droite" : "(···) icon top-right"));
            p1.Inlines.Add(RunNormal(fr
                ? " ouvre une boîte à outils plus poussée."
                : " opens a deeper toolbox."));
            panel.Children.Add(p1);
            panel.Children.Add(new Border { Height = 6 });

            panel.Children.Add(TutoPara(fr
                ? "Tu peux y lire l'état de santé réel de ton matériel, observer en direct ce qui se passe à l'intérieur de ton PC (températures, programmes les plus gourmands, activité du système), reprendre la main sur ce qui se lance au démarrage, examiner ta batterie en détail, et explorer ton espace de stockage dossier par dossier pour voir ce qui le remplit."
                : "There you can read your hardware's real health, watch live what's happening inside your PC (temperatures, the most demanding programs, system activity), take back control of what launches at startup, inspect your battery in detail, and explore your storage folder by folder to see what's filling it.", 14));
            panel.Children.Add(new Border { Height = 6 });

            panel.Children.Add(TutoPara(fr
                ? "C'est le même diagnostic, en plus approfondi : fait pour comprendre le pourquoi derrière le verdict. Le vocabulaire y est un peu plus technique, mais le tableau de bord et les symptômes te donnent déjà tout l'essentiel si tu préfères rester simple."
                : "It's the same diagnostic, just deeper: made to understand the why behind the verdict. The vocabulary is a bit more technical, but the dashboard and symptoms already give you all the essentials if you'd rather keep things simple.", 13));

            return panel;
        }

        /// <summary>
        /// The opacity animation is removed before setting Opacity to 1. HideTutorial's fade-out
        /// holds its end value of 0, and a held animation overrides the local value, so without
        /// this a second tour would stay invisible.
        /// </summary>
        private void StartFullTour()
        {
            TutorialOverlay.BeginAnimation(UIElement.OpacityProperty, null);
            TutorialOverlay.Opacity = 1;
            TutorialOverlay.Visibility = Visibility.Visible;

            // The tour always restarts at the first step, and the welcome bubble is collapsed so
            // only the backdrop and modal show.
            _tutorialFullStep = 0;
            TutorialWelcomeBubble.Visibility = Visibility.Collapsed;
            TutorialBackdrop.Visibility = Visibility.Visible;
            TutorialModal.Visibility = Visibility.Visible;

            // The slide is filled before the fades start, so the modal appears already populated.
            // Backdrop and modal then both fade from 0 to 1 over 220 ms.
            ShowFullTourSlide();

            TutorialBackdrop.Opacity = 0;
            TutorialBackdrop.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(220))));
            TutorialModal.Opacity = 0;
            TutorialModal.BeginAnimation(UIElement.OpacityProperty,
                new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(220))));
        }

        /// <summary>
        /// Rebuilds everything for the current `_tutorialFullStep` from scratch, so calling it
        /// again after the step changes is enough to move between slides. Titles for both languages
        /// are fetched, and the choice between them uses `_lang`.
        /// </summary>
        private void ShowFullTourSlide()
        {
            bool fr = _lang == "fr";
            var (titleFr, titleEn) = GetFullTourTitle(_tutorialFullStep);

            // 7 étapes (index 0..6).
            FrameworkElement?[] toHighlight = _tutorialFullStep switch
            {
                0 => new FrameworkElement?[] { LeftColumn, RightColumn },
                1 => new FrameworkElement?[] { SphereCanvas },
                2 => new FrameworkElement?[] { SymptomsNavBar },
                3 => new FrameworkElement?[] { BtnMore },
                4 => new FrameworkElement?[] { BtnProtection },
                5 => new FrameworkElement?[] { BtnModePrebuy },
                6 => new FrameworkElement?[] { BtnSignaler },
                _ => null
            };

            // Steps 0 to 6 map to the controls to spotlight. Any other step yields null, which
            // hides the highlight instead.
            if (toHighlight != null)
                HighlightElement(toHighlight);
            else
                HideHighlight();

            // Step 3 draws its guide line at once. Steps 4 and 6 queue theirs at Loaded dispatcher
            // priority, so the drawing runs after pending layout work. Every other step clears any
            // previous line.
            if (_tutorialFullStep == 3)
                DrawGuideLineToBtnMore();
            else if (_tutorialFullStep == 4)
                Dispatcher.BeginInvoke(new Action(DrawGuideLineToBtnProtection), System.Windows.Threading.DispatcherPriority.Loaded);
            else if (_tutorialFullStep == 6)
                Dispatcher.BeginInvoke(new Action(DrawGuideLineToBtnSignaler), System.Windows.Threading.DispatcherPriority.Loaded);
            else
                ClearGuideLine();

            // The prebuy label pulses only on step 5. Every other step stops it, so leaving step 5
            // in either direction ends the pulse.
            if (_tutorialFullStep == 5)
                StartPrebuyLabelPulse();
            else
                StopPrebuyLabelPulse();

            // The modal sits 140 units above the bottom on step 5 and 32 units on every other
            // step.
            TutorialModal.Margin = new Thickness(0, 0, 0, _tutorialFullStep == 5 ? 140 : 32);

            TutorialModalHeader.Children.Clear();

            TutorialModalHeader.Children.Add(new TextBlock
            {
                Text = fr ? "TUTORIEL" : "TUTORIAL",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 15,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush(Color.FromRgb(0x22, 0xD3, 0xEE)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 6)
            });

            // The counter is 1-based: step 0 shows "1 / " followed by FullTourSlideCount.
            TutorialModalHeader.Children.Add(new TextBlock
            {
                Text = (_tutorialFullStep + 1) + " / " + FullTourSlideCount,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 10,
                Foreground = new SolidColorBrush(Color.FromArgb(0xB0, 0x22, 0xD3, 0xEE)),
                Margin = new Thickness(0, 0, 0, 6)
            });

            // isLast centres the title and swaps the footer's Skip and Next pair for a single Done
            // button.
            bool isLast = _tutorialFullStep == FullTourSlideCount - 1;

            TutorialModalHeader.Children.Add(new TextBlock
            {
                Text = fr ? titleFr : titleEn,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 22,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(0xF0, 0xFC, 0xFF)),
                TextAlignment = isLast ? TextAlignment.Center : TextAlignment.Left,
                HorizontalAlignment = isLast ? HorizontalAlignment.Center : HorizontalAlignment.Left
            });

            TutorialModalBody.Children.Clear();
            TutorialModalBody.Children.Add(BuildFullTourBody(_tutorialFullStep, fr));

            // The footer grid is rebuilt with three columns: Previous in auto column 0, Skip
            // centred in the star column 1, and Next or Done in auto column 2. Column definitions
            // are cleared as well, so repeated calls do not pile up columns.
            TutorialModalFooter.Children.Clear();
            TutorialModalFooter.ColumnDefinitions.Clear();
            TutorialModalFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            TutorialModalFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            TutorialModalFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Previous exists only from step 1 on, and Next only before the last step, so these
            // buttons keep the step between 0 and FullTourSlideCount - 1.
            if (_tutorialFullStep > 0)
            {
                var prevBtn = BuildSmallTutorialButton(fr ? "← Précédent" : "← Previous", () =>
                {
                    _tutorialFullStep--;
                    ShowFullTourSlide();
                }, false, true, false);
                Grid.SetColumn(prevBtn, 0);
                TutorialModalFooter.Children.Add(prevBtn);
            }

            // Done and Skip both call EndFullTour, so finishing and skipping are treated alike and
            // both mark the tutorial seen.
            if (isLast)
            {
                var doneBtn = BuildSmallTutorialButton(fr ? "Terminer ✓" : "Done ✓", () =>
                {
                    EndFullTour();
                }, true, false, false);
                Grid.SetColumn(doneBtn, 2);
                TutorialModalFooter.Children.Add(doneBtn);
            }
            else
            {
                var skipBtn = BuildSmallTutorialButton(fr ? "Passer" : "Skip", () =>
                {
                    EndFullTour();
                }, false, false, true);
                Grid.SetColumn(skipBtn, 1);
                skipBtn.HorizontalAlignment = HorizontalAlignment.Center;
                TutorialModalFooter.Children.Add(skipBtn);

                var nextBtn = BuildSmallTutorialButton(fr ? "Suivant →" : "Next →", () =>
                {
                    _tutorialFullStep++;
                    ShowFullTourSlide();
                }, true, false, false);
                Grid.SetColumn(nextBtn, 2);
                TutorialModalFooter.Children.Add(nextBtn);
            }
        }

        /// <summary>
        /// Closing the full tour always records the tutorial as seen.
        /// </summary>
        private void EndFullTour()
        {
            HideTutorial(markSeen: true);
        }

        /// <summary>
        /// Highlight, guide line and pulse are stopped immediately. The tutorial panels are
        /// collapsed only when the 180 ms overlay fade completes, and TryShowChangelogHint runs at
        /// that point. The fade keeps holding opacity 0, which StartFullTour removes.
        /// MarkTutorialSeen runs right away rather than after the fade.
        /// </summary>
        private void HideTutorial(bool markSeen)
        {
            HideHighlight();
            ClearGuideLine();
            StopPrebuyLabelPulse();

            var fadeOut = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(180)));
            fadeOut.Completed += (s, e) =>
            {
                TutorialOverlay.Visibility = Visibility.Collapsed;
                TutorialWelcomeBubble.Visibility = Visibility.Collapsed;
                TutorialContextBubble.Visibility = Visibility.Collapsed;
                TutorialModal.Visibility = Visibility.Collapsed;
                TutorialBackdrop.Visibility = Visibility.Collapsed;
                TutorialIntro.Visibility = Visibility.Collapsed;
                TryShowChangelogHint();
            };
            TutorialOverlay.BeginAnimation(UIElement.OpacityProperty, fadeOut);

            if (markSeen) MarkTutorialSeen();
        }
    }
}

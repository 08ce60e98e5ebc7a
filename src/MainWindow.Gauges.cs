/*
 * Builds the placeholder shown in the symptom modal while a targeted check runs, and fades in
 * whatever content the modal panel currently holds. The placeholder stacks a pulsing symptom icon,
 * a title in French or English depending on `_lang`, the localized names of the cards being
 * checked, and a bar that fills once over a fixed time. A close button sits over the top-right
 * corner. `FadeInModalContent` works on `_symptomModalPanel.Child` and does nothing when the panel
 * or its child is null.
 */
using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace DiagHubv2
{
    public partial class MainWindow
    {
        private UIElement BuildAnalyzingContent(string symptomKey)
        {
            bool isFr = _lang == "fr";
            var stack = new StackPanel { Margin = new Thickness(40, 48, 40, 48), HorizontalAlignment = HorizontalAlignment.Center };
            var icon = BuildIcon(symptomKey, new SolidColorBrush(Color.FromRgb(34, 211, 238)), 20);
            icon.Width = 44; icon.Height = 44;
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            // The fade runs 650 ms up and auto-reverses, so one round trip is 1300 ms; a repeat
            // limit of exactly 1300 ms means the icon pulses once and then stops.
            icon.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation { From = 0.55, To = 1.0, Duration = new Duration(TimeSpan.FromMilliseconds(650)), AutoReverse = true, RepeatBehavior = new RepeatBehavior(TimeSpan.FromMilliseconds(1300)), EasingFunction = new SineEase { EasingMode = EasingMode.EaseInOut } });
            stack.Children.Add(icon);
            stack.Children.Add(new TextBlock { Text = isFr ? "Analyse en cours" : "Analyzing", FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 20, FontWeight = FontWeights.SemiBold, Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)), HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 20, 0, 8) });
            // Each card key for the symptom becomes its localized "mod_" label, and the labels are
            // joined with ", " in the text below.
            var names = CardsForSymptom(symptomKey).Select(k => T("mod_" + k));
            stack.Children.Add(new TextBlock { Text = (isFr ? "On vérifie : " : "Checking: ") + string.Join(", ", names), FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"), FontSize = 13, Foreground = new SolidColorBrush(Color.FromArgb(176, 180, 215, 225)), HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 360, Margin = new Thickness(0, 0, 0, 24) });
            // ClipToBounds keeps the scaled fill inside the track's 240 by 4 rounded bar.
            var track = new Border { Width = 240, Height = 4, CornerRadius = new CornerRadius(2), Background = new SolidColorBrush(Color.FromArgb(40, 34, 211, 238)), HorizontalAlignment = HorizontalAlignment.Center, ClipToBounds = true };
            // The render origin at x 0 anchors the scale on the left edge, so the fill grows
            // rightward instead of outward from the centre.
            var fill = new Border { Width = 240, Height = 4, CornerRadius = new CornerRadius(2), Background = new SolidColorBrush(Color.FromRgb(34, 211, 238)), HorizontalAlignment = HorizontalAlignment.Left, RenderTransformOrigin = new Point(0, 0.5) };
            var scale = new ScaleTransform(0, 1);
            fill.RenderTransform = scale;
            // The bar goes from 0 to full width over a fixed 1250 ms, whatever the state of any
            // check.
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation { From = 0, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(1250)), EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut } });
            track.Child = fill;
            stack.Children.Add(track);
            // The stack and the close button share the Grid's single cell, so the close button
            // overlays the content and is aligned to the top-right.
            var panel = new Grid { Children = { stack } };
            var closeX = BuildModalCloseX();
            closeX.HorizontalAlignment = HorizontalAlignment.Right;
            closeX.Margin = new Thickness(0, 14, 14, 0);
            panel.Children.Add(closeX);
            return panel;
        }

        private void FadeInModalContent()
        {
            var child = _symptomModalPanel?.Child;
            if (child == null) return;
            // Passing null removes any running opacity animation. Without this, an animated value
            // would override the local Opacity = 0 set next.
            child.BeginAnimation(UIElement.OpacityProperty, null);
            child.Opacity = 0;
            child.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation { From = 0, To = 1, Duration = new Duration(TimeSpan.FromMilliseconds(200)) });
        }
    }
}

/*
 * Runs a symptom-driven diagnosis inside a modal overlay on the main window, plus colour and text
 * helpers. ShowSymptomsModal creates a backdrop and a panel once, then fills the panel with a grid
 * of symptom cards. Choosing a card records that symptom, shows analyzing content, and after a 1.3
 * s DispatcherTimer runs the diagnostic and swaps in the result content. HideSymptomResultModal
 * slides and fades the panel out, then clears the active symptoms. The flow shares
 * _symptomModalBackdrop, _symptomModalPanel, _symptomModalVisible, _symptomAnalyzeTimer and
 * _activeSymptoms. The helpers map storage categories and file extensions to brush pairs, shade
 * brushes into gradients, shorten paths and look up localized strings.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Win32;
using DiagHubv2.Services;
using Forms = System.Windows.Forms;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Builds the result content ahead of time but keeps both elements hidden and the visible
        /// flag false. A later ShowSymptomResultModal then finds a child in place and shows it
        /// without rebuilding.
        /// </summary>
        internal void PrepareSymptomResultModal(string symptomKey)
        {
            BuildSymptomModalUI(symptomKey);
            if (_symptomModalBackdrop != null)
                _symptomModalBackdrop.Visibility = Visibility.Hidden;
            if (_symptomModalPanel != null)
                _symptomModalPanel.Visibility = Visibility.Hidden;
            _symptomModalVisible = false;
        }

        internal void ShowSymptomResultModal(string symptomKey)
        {
            // An open modal is left as it is, so a repeated call does not reset it or restart its
            // animations.
            if (_symptomModalVisible) return;
            // A rebuild happens only when the shell or its content is missing. Otherwise the
            // content prepared earlier is shown and symptomKey goes unused.
            if (_symptomModalBackdrop == null || _symptomModalPanel == null || _symptomModalPanel.Child == null)
                BuildSymptomModalUI(symptomKey);
            ShowSymptomModalPanel();
        }

        /// <summary>
        /// Calling BeginAnimation with a null timeline removes any animation still held from a
        /// hide. Without that, the held end values (opacity 0, Y offset 40) would override the
        /// opacity and offset set below.
        /// </summary>
        private void ShowSymptomModalPanel()
        {
            _symptomModalBackdrop.Visibility = Visibility.Visible;
            _symptomModalPanel.Visibility = Visibility.Visible;
            _symptomModalVisible = true;
            _symptomModalBackdrop.BeginAnimation(UIElement.OpacityProperty, null);
            _symptomModalPanel.BeginAnimation(UIElement.OpacityProperty, null);
            // The old transform's animation is cleared before the transform is replaced, so the
            // panel always reopens at offset zero.
            if (_symptomModalPanel.RenderTransform is TranslateTransform ty)
                ty.BeginAnimation(TranslateTransform.YProperty, null);
            _symptomModalBackdrop.Opacity = 1;
            _symptomModalPanel.Opacity = 1;
            _symptomModalPanel.RenderTransform = new TranslateTransform(0, 0);
        }

        internal void HideSymptomResultModal()
        {
            // This no-ops when the modal is already hidden, so the close button and other callers
            // can call it freely.
            if (!_symptomModalVisible) return;
            // The pending analyze tick is stopped here because _symptomModalVisible stays true
            // until the hide animation completes. A tick firing during those 180 ms would
            // otherwise still pass its visibility check and swap in result content.
            if (_symptomAnalyzeTimer != null)
            {
                _symptomAnalyzeTimer.Stop();
                _symptomAnalyzeTimer = null;
            }
            // The panel slides down 40 px over 180 ms with ease-in. Its Completed handler is the
            // only place in this method that hides the elements and clears the visible flag.
            var hideA = new DoubleAnimation(0, 40, new Duration(TimeSpan.FromMilliseconds(180)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            hideA.Completed += (s, e) =>
            {
                _symptomModalPanel.Visibility = Visibility.Hidden;
                _symptomModalBackdrop.Visibility = Visibility.Hidden;
                _symptomModalVisible = false;
                // The chosen symptom is dropped once the modal closes, and the nav chips are
                // redrawn to match the cleared set.
                _activeSymptoms.Clear();
                RefreshNavChipStates();
            };
            // ShowSymptomModalPanel installs a TranslateTransform, so this test normally holds.
            // The backdrop fade (200 ms) runs slightly longer than the panel fade (180 ms).
            if (_symptomModalPanel.RenderTransform is TranslateTransform ty)
                ty.BeginAnimation(TranslateTransform.YProperty, hideA);
            _symptomModalPanel.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(180))));
            _symptomModalBackdrop.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0, new Duration(TimeSpan.FromMilliseconds(200))));
        }

        /// <summary>
        /// Each element is created at most once and added to RootGrid. Later calls reuse the
        /// existing Border and only its Child changes.
        /// </summary>
        private void EnsureSymptomModalShell()
        {
            if (_symptomModalBackdrop == null)
            {
                _symptomModalBackdrop = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(170, 0, 0, 0)),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };
                // Left clicks on the backdrop are marked handled so they stop there. Clicking
                // outside the panel does not close the modal.
                _symptomModalBackdrop.MouseLeftButtonDown += (s, e) => { e.Handled = true; };
                // Z-index 90 for the backdrop and 91 for the panel keep the panel drawn above its
                // own dimming layer.
                Panel.SetZIndex(_symptomModalBackdrop, 90);
                RootGrid.Children.Add(_symptomModalBackdrop);
            }

            if (_symptomModalPanel == null)
            {
                // The width is clamped to [380, 560] from ActualWidth - 80 at creation time only.
                // For example, a window 1000 wide gives 920, clamped to 560; a window 400 wide
                // gives 320, raised to 380. Later resizes do not change it.
                _symptomModalPanel = new Border
                {
                    Width = Math.Max(380, Math.Min(560, ActualWidth - 80)),
                    Background = new SolidColorBrush(Color.FromRgb(7, 14, 22)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(78, 34, 211, 238)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(10),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(0)
                };
                Panel.SetZIndex(_symptomModalPanel, 91);
                RootGrid.Children.Add(_symptomModalPanel);
            }
        }

        private void BuildSymptomModalUI(string symptomKey)
        {
            EnsureSymptomModalShell();
            _symptomModalPanel.Child = BuildModalContent(symptomKey);
        }

        /// <summary>
        /// This has no visibility check and always replaces the panel content with the picker. It
        /// therefore also switches an open result view back to the card grid.
        /// </summary>
        internal void ShowSymptomsModal()
        {
            EnsureSymptomModalShell();
            _symptomModalPanel.Child = BuildSymptomPickerContent();
            ShowSymptomModalPanel();
            FadeInModalContent();
        }

        /// <summary>
        /// The fr flag only drives the eyebrow label; every other text goes through T. The header
        /// is a two-column grid, with the titles in a star column and the close button in an auto
        /// column.
        /// </summary>
        private UIElement BuildSymptomPickerContent()
        {
            var fr = _lang == "fr";
            var root = new StackPanel { Margin = new Thickness(28, 24, 28, 26) };

            var headerRow = new Grid { Margin = new Thickness(0, 0, 0, 20) };
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var titles = new StackPanel();
            titles.Children.Add(new TextBlock
            {
                Text = fr ? "DIAGNOSTIC CIBLÉ" : "TARGETED DIAGNOSIS",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 11,
                Foreground = new SolidColorBrush(Color.FromArgb(150, 150, 200, 215)),
                Margin = new Thickness(0, 0, 0, 8)
            });
            titles.Children.Add(new TextBlock
            {
                Text = T("symptomsTitle"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 21,
                FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                TextWrapping = TextWrapping.Wrap
            });
            titles.Children.Add(new TextBlock
            {
                Text = T("symptomsSub"),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 13,
                Foreground = new SolidColorBrush(Color.FromArgb(170, 180, 215, 225)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 6, 0, 0)
            });
            // A short accent bar sits under the titles and grows from its left edge.
            var spine = new Border
            {
                Height = 2,
                Width = 56,
                CornerRadius = new CornerRadius(1),
                Background = new SolidColorBrush(Color.FromRgb(34, 211, 238)),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 14, 0, 0),
                RenderTransformOrigin = new Point(0, 0.5)
            };
            // ScaleX starts at 0 so the bar stays collapsed during the 120 ms BeginTime. It then
            // grows to full width over 380 ms, anchored by the (0, 0.5) transform origin.
            var spineScale = new ScaleTransform(0, 1);
            spine.RenderTransform = spineScale;
            spineScale.BeginAnimation(ScaleTransform.ScaleXProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(380)))
            {
                BeginTime = TimeSpan.FromMilliseconds(120),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });
            titles.Children.Add(spine);
            Grid.SetColumn(titles, 0);
            headerRow.Children.Add(titles);

            var closeX = BuildModalCloseX();
            Grid.SetColumn(closeX, 1);
            headerRow.Children.Add(closeX);

            root.Children.Add(headerRow);

            // Cards are laid out in two equal columns. The running index feeds each card's
            // staggered entrance, so an odd count leaves the last cell empty.
            var grid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 2 };
            int idx = 0;
            foreach (var key in SymptomKeys)
                grid.Children.Add(BuildSymptomModalCard(key, idx++));
            root.Children.Add(grid);
            return root;
        }

        /// <summary>
        /// The close button goes through HideSymptomResultModal, so closing also stops a pending
        /// analyze timer.
        /// </summary>
        private Button BuildModalCloseX()
        {
            var btn = new Button
            {
                Content = "✕",
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
                FontSize = 14,
                Width = 30,
                Height = 30,
                Cursor = Cursors.Hand,
                Foreground = new SolidColorBrush(Color.FromArgb(178, 150, 200, 215)),
                Background = Brushes.Transparent,
                BorderBrush = new SolidColorBrush(Color.FromArgb(56, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                VerticalAlignment = VerticalAlignment.Top,
                Template = BuildRoundedButtonTemplate(6)
            };
            btn.Click += (s, e) => HideSymptomResultModal();
            return btn;
        }

        private Border BuildSymptomModalCard(string key, int index)
        {
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(12, 22, 34)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(56, 34, 211, 238)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(16, 16, 16, 16),
                Margin = new Thickness(5),
                Cursor = Cursors.Hand
            };

            var inner = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var icon = BuildIcon(key, new SolidColorBrush(Color.FromArgb(230, 197, 242, 251)), 20);
            icon.Width = 30;
            icon.Height = 30;
            icon.HorizontalAlignment = HorizontalAlignment.Center;
            icon.Margin = new Thickness(0, 0, 0, 10);
            inner.Children.Add(icon);
            inner.Children.Add(new TextBlock
            {
                Text = T("sym_" + key),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 14,
                FontWeight = FontWeights.Medium,
                Foreground = new SolidColorBrush(Color.FromRgb(240, 252, 255)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center
            });
            inner.Children.Add(new TextBlock
            {
                Text = T("symdesc_" + key),
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 11.5,
                Foreground = new SolidColorBrush(Color.FromArgb(140, 180, 215, 225)),
                HorizontalAlignment = HorizontalAlignment.Center,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 4, 0, 0)
            });
            card.Child = inner;

            // The scale and translate transforms are grouped so hover zoom and the entrance slide
            // animate independently on the same card.
            var scale = new ScaleTransform(1, 1);
            var translate = new TranslateTransform(0, 12);
            var tg = new TransformGroup();
            tg.Children.Add(scale);
            tg.Children.Add(translate);
            card.RenderTransform = tg;
            card.RenderTransformOrigin = new Point(0.5, 0.5);
            // Opacity starts at 0 so a card stays invisible until its delayed fade begins.
            card.Opacity = 0;
            // Entrances are staggered 55 ms apart after a 60 ms lead. Card 0 starts at 60 ms and
            // card 3 at 3*55+60 = 225 ms.
            var enterBegin = TimeSpan.FromMilliseconds(index * 55 + 60);
            card.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, new Duration(TimeSpan.FromMilliseconds(300)))
            {
                BeginTime = enterBegin,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });
            translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(12, 0, new Duration(TimeSpan.FromMilliseconds(320)))
            {
                BeginTime = enterBegin,
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            });

            card.MouseEnter += (s, e) =>
            {
                card.Background = new SolidColorBrush(Color.FromRgb(16, 32, 48));
                card.BorderBrush = new SolidColorBrush(Color.FromArgb(150, 34, 211, 238));
                var dur = new Duration(TimeSpan.FromMilliseconds(150));
                // Only a target value is given, so each animation starts from the current scale.
                // Leaving mid-grow reverses smoothly instead of jumping. The same animation object
                // drives both axes to keep the zoom uniform.
                var anim = new DoubleAnimation(1.03, dur) { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } };
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, anim);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, anim);
            };
            card.MouseLeave += (s, e) =>
            {
                card.Background = new SolidColorBrush(Color.FromRgb(12, 22, 34));
                card.BorderBrush = new SolidColorBrush(Color.FromArgb(56, 34, 211, 238));
                var revert = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(150)));
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, revert);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, revert);
            };

            // Selection fires on button release over the card and hands off its symptom key.
            card.MouseLeftButtonUp += (s, e) => OnSymptomCardChosen(key);
            return card;
        }

        /// <summary>
        /// Only one symptom is active at a time: the set is cleared before the chosen key is added.
        /// </summary>
        private void OnSymptomCardChosen(string key)
        {
            _activeSymptoms.Clear();
            _activeSymptoms.Add(key);
            _symptomModalPanel.Child = BuildAnalyzingContent(key);
            FadeInModalContent();

            // Any earlier timer is stopped first, so rapid picks leave just one pending tick.
            if (_symptomAnalyzeTimer != null) _symptomAnalyzeTimer.Stop();
            _symptomAnalyzeTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1300) };
            _symptomAnalyzeTimer.Tick += (s, e) =>
            {
                // Stopping and nulling the timer first makes the tick run once. It also lets
                // HideSymptomResultModal see that nothing is pending.
                _symptomAnalyzeTimer.Stop();
                _symptomAnalyzeTimer = null;
                if (!_symptomModalVisible) return;
                // The diagnostic call runs before BuildModalContent, so the result content is
                // built only after it returns.
                RunSymptomDiagnostic(key);
                _symptomModalPanel.Child = BuildModalContent(key);
                FadeInModalContent();
            };
            _symptomAnalyzeTimer.Start();
        }

        /// <summary>
        /// Item1 is a darker tone at alpha 220 and Item2 a brighter opaque tone of the same hue.
        /// Other and any unlisted category fall to the grey default.
        /// </summary>
        private ValueTuple<Brush, Brush> ColorsForCategory(StorageScanner.FolderCategory cat)
        {
            switch (cat)
            {
                case StorageScanner.FolderCategory.Videos:
                    return (BrushArgb(220, 93, 76, 188), BrushRgb(125, 102, 220));
                case StorageScanner.FolderCategory.Photos:
                    return (BrushArgb(220, 188, 88, 130), BrushRgb(231, 130, 165));
                case StorageScanner.FolderCategory.Music:
                    return (BrushArgb(220, 60, 140, 100), BrushRgb(74, 222, 128));
                case StorageScanner.FolderCategory.Games:
                    return (BrushArgb(220, 175, 110, 36), BrushRgb(245, 158, 11));
                case StorageScanner.FolderCategory.Apps:
                    return (BrushArgb(220, 28, 130, 158), BrushRgb(34, 211, 238));
                case StorageScanner.FolderCategory.Documents:
                    return (BrushArgb(220, 56, 110, 178), BrushRgb(96, 165, 250));
                case StorageScanner.FolderCategory.Downloads:
                    return (BrushArgb(220, 180, 138, 38), BrushRgb(251, 191, 36));
                case StorageScanner.FolderCategory.System:
                    return (BrushArgb(220, 74, 85, 98), BrushRgb(148, 163, 184));
                case StorageScanner.FolderCategory.Cache:
                    return (BrushArgb(220, 168, 78, 78), BrushRgb(239, 68, 68));
                case StorageScanner.FolderCategory.Cloud:
                    return (BrushArgb(220, 56, 144, 188), BrushRgb(56, 189, 248));
                default:
                    return (BrushArgb(220, 60, 74, 90), BrushRgb(100, 130, 150));
            }
        }

        private ValueTuple<Brush, Brush> ColorsForExtension(string ext)
        {
            // A null extension is treated as empty and gets the default pair. Lower-casing lets
            // ".MP4" match ".mp4".
            switch ((ext ?? "").ToLowerInvariant())
            {
                case ".mp4": case ".mkv": case ".avi": case ".mov": case ".webm":
                case ".flv": case ".wmv": case ".m4v":
                    // Several extension groups reuse category pairs: video matches Videos, images
                    // Photos, audio Music, archives Games, executables Apps, libraries and drivers
                    // System, office files Documents, and data or log files Downloads.
                    return (BrushArgb(220, 93, 76, 188), BrushRgb(125, 102, 220));
                case ".jpg": case ".jpeg": case ".png": case ".gif": case ".bmp":
                case ".webp": case ".heic": case ".raw": case ".tiff": case ".svg":
                    return (BrushArgb(220, 188, 88, 130), BrushRgb(231, 130, 165));
                case ".mp3": case ".flac": case ".wav": case ".m4a": case ".ogg":
                case ".aac": case ".wma":
                    return (BrushArgb(220, 60, 140, 100), BrushRgb(74, 222, 128));
                case ".zip": case ".rar": case ".7z": case ".tar": case ".gz":
                case ".bz2": case ".xz":
                    return (BrushArgb(220, 175, 110, 36), BrushRgb(245, 158, 11));
                case ".exe": case ".msi": case ".bat": case ".cmd":
                case ".sh": case ".com":
                    return (BrushArgb(220, 28, 130, 158), BrushRgb(34, 211, 238));
                case ".dll": case ".sys": case ".drv": case ".ocx": case ".cpl":
                    return (BrushArgb(220, 74, 85, 98), BrushRgb(148, 163, 184));
                case ".pdf": case ".doc": case ".docx": case ".xls": case ".xlsx":
                case ".ppt": case ".pptx": case ".odt": case ".ods":
                    return (BrushArgb(220, 56, 110, 178), BrushRgb(96, 165, 250));
                case ".txt": case ".md": case ".json": case ".xml": case ".html":
                case ".htm": case ".css": case ".js": case ".ts": case ".tsx":
                case ".jsx": case ".py": case ".cs": case ".cpp": case ".c":
                case ".h": case ".rs": case ".go": case ".rb": case ".java":
                case ".kt": case ".swift":
                    return (BrushArgb(220, 40, 110, 130), BrushRgb(80, 180, 200));
                case ".db": case ".sqlite": case ".csv": case ".tsv": case ".log":
                    return (BrushArgb(220, 180, 138, 38), BrushRgb(251, 191, 36));
                case ".ttf": case ".otf": case ".woff": case ".woff2": case ".eot":
                    return (BrushArgb(220, 130, 90, 175), BrushRgb(180, 140, 220));
                case ".iso": case ".vhd": case ".vhdx": case ".vmdk": case ".img":
                    return (BrushArgb(220, 40, 70, 130), BrushRgb(96, 130, 200));
                default:
                    // The fallback uses alpha 200 rather than 220, so unknown extensions look a
                    // little fainter than every listed group.
                    return (BrushArgb(200, 70, 82, 98), BrushRgb(130, 150, 175));
            }
        }

        private ValueTuple<Brush, Brush> ColorsForNode(StorageScanner.FolderNode node)
        {
            // Files are always coloured by extension. A folder uses its extension only when it has
            // one and its category is Other; otherwise its category decides.
            if (node.IsFile) return ColorsForExtension(node.Extension);
            if (!string.IsNullOrEmpty(node.Extension) && node.Category == StorageScanner.FolderCategory.Other)
                return ColorsForExtension(node.Extension);
            return ColorsForCategory(node.Category);
        }

        private static SolidColorBrush BrushRgb(byte r, byte g, byte b) =>
            new SolidColorBrush(Color.FromRgb(r, g, b));

        private static SolidColorBrush BrushArgb(byte a, byte r, byte g, byte b) =>
            new SolidColorBrush(Color.FromArgb(a, r, g, b));

        /// <summary>
        /// A non-solid brush is returned unchanged. A solid colour becomes a diagonal gradient from
        /// a lighter tint through the base colour at 0.55 to a darker shade, with alpha kept.
        /// </summary>
        private static Brush BuildCushionBrush(Brush baseBrush)
        {
            if (!(baseBrush is SolidColorBrush solid)) return baseBrush;
            var c = solid.Color;
            // Each channel moves 22% of the way toward 255, with casts truncating. For example, R
            // = 100 gives 100 + 155 * 0.22 = 134.1, so 134.
            var light = Color.FromArgb(
                c.A,
                (byte)Math.Min(255, c.R + (255 - c.R) * 0.22),
                (byte)Math.Min(255, c.G + (255 - c.G) * 0.22),
                (byte)Math.Min(255, c.B + (255 - c.B) * 0.22));
            // Each channel is scaled to 65%, so R = 100 becomes 65.
            var dark = Color.FromArgb(
                c.A,
                (byte)(c.R * 0.65),
                (byte)(c.G * 0.65),
                (byte)(c.B * 0.65));
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(1, 1),
                GradientStops =
                {
                    new GradientStop(light, 0),
                    new GradientStop(c, 0.55),
                    new GradientStop(dark, 1)
                }
            };
            // Freezing makes the gradient read-only, which lets WPF share it without change
            // tracking.
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// The result is the first 12 characters, an ellipsis, and the last max - 13 characters,
        /// totalling exactly max. For example, a 50-character path with max 30 keeps 12 + 1 + 17 =
        /// 30. A null path becomes "". max must be at least 13 so the tail length is not negative.
        /// </summary>
        private static string TruncatePath(string path, int max)
        {
            if (string.IsNullOrEmpty(path) || path.Length <= max) return path ?? "";
            return path.Substring(0, 12) + "…" + path.Substring(path.Length - (max - 13));
        }

        /// <summary>
        /// The French table is used when _lang is "fr" and the English table otherwise. A missing
        /// key comes back as the key itself, so absent translations show their key rather than
        /// failing.
        /// </summary>
        private string T(string key)
        {
            if (!(_lang == "fr" ? StrFr : StrEn).TryGetValue(key, out var text))
                return key;
            return text;
        }
    }
}

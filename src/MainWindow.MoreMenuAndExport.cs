/*
 * Builds the window's "more" menu in code, opens the floating widgets, saves screenshots and
 * refreshes the localized labels. BuildMoreMenu clears MoreMenuContent and re-adds headers, items
 * and one toggle through three builder helpers. Each item's handler first collapses MoreMenuPanel
 * and then runs its action. The data-sharing toggle flips the stored consent and rebuilds the
 * whole menu, so the switch is redrawn in its new state. ExportScreenshot renders RootGrid to a
 * PNG in the folder chosen by CapturesFolder, copies the image to the clipboard, reports through
 * the fading toast and may queue a one-time notice about the folder.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Management;
using DiagHubv2.Models;
using DiagHubv2.Services;
using WinForms = System.Windows.Forms;

namespace DiagHubv2;

public partial class MainWindow
{
    /// <summary>
    /// Rebuilds the menu from scratch, and the order of the calls below sets the visual order. The
    /// Optimize entry depends on _viewMode being "simple" and _scanComplete being true when the
    /// menu is built, so it only appears or disappears when this runs again.
    /// </summary>
    private void BuildMoreMenu()
    {
        // Clearing first lets this method be called again, as the toggle does, without appending
        // duplicates. AddMoreMenuSection also relies on an empty panel to give the first header
        // its smaller top margin.
        MoreMenuContent.Children.Clear();
        bool isFr = _lang == "fr";

        AddMoreMenuSection(isFr ? "CE PC" : "THIS PC");
        // The history entry is added only for a positive count. A count of 1 gives the singular
        // label, and 3 gives "My evaluated PCs  ·  3 PCs". The French label keeps "PC" in both
        // cases.
        int evaluated = GetPcHistoryCount();
        if (evaluated > 0)
        {
            string t = isFr ? (evaluated == 1 ? "Mes PC evalues  ·  1 PC" : $"Mes PC evalues  ·  {evaluated} PC") : (evaluated == 1 ? "My evaluated PCs  ·  1 PC" : $"My evaluated PCs  ·  {evaluated} PCs");
            AddMoreMenuItem(t, null, () => { MoreMenuPanel.Visibility = Visibility.Collapsed; ShowPcHistory(); });
        }

        // The existing button handlers are reused and called with null for both the sender and the
        // event args.
        AddMoreMenuItem(T("pcInfo"), null, () => { MoreMenuPanel.Visibility = Visibility.Collapsed; BtnInfos_Click(null, null); });
        AddMoreMenuItem(T("exportReport"), null, () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; BtnOpenReport_Click(null, null); });
        // "Optimiser mon PC" (plan d'optim) : proposé dans ce menu en affichage Simple, une fois le scan terminé.
        if (_viewMode == "simple" && _scanComplete)
            AddMoreMenuItem(isFr ? "Optimiser mon PC" : "Optimize my PC",
                isFr ? "Espace, démarrage et mises à jour, pas à pas" : "Space, startup and updates, step by step", () =>
            { MoreMenuPanel.Visibility = Visibility.Collapsed; BuildHealthActionPlan(); ShowOptimizeProposal(); });
        // autoTuto: true asks the advanced tools view to start with its tutorial.
        AddMoreMenuItem(T("advancedTools"), null, () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; ShowAdvancedTools(null, autoTuto: true); });

        AddMoreMenuSection(isFr ? "SURVEILLANCE" : "MONITORING");
        // Widget monitoring : CPU/RAM/temp/ping/débit en direct
        AddMoreMenuItem(isFr ? "Widget monitoring" : "Monitoring widget", isFr ? "CPU, RAM, température, ping, débit en direct" : "CPU, RAM, temperature, ping, throughput live", () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; OpenMonitorWidget(); });
        AddMoreMenuItem(isFr ? "Widget réseau" : "Network widget", isFr ? "Ping et débit en direct, test de débit" : "Live ping and throughput, speed test", () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; OpenNetworkWidget(); });
        AddMoreMenuItem(isFr ? "Surveiller en arrière-plan" : "Monitor in background", isFr ? "Température, disque et protection, fenêtre masquée" : "Temperature, disk & protection, window hidden", () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; EnterBackgroundMonitor(); });

        AddMoreMenuSection(isFr ? "AIDE & RÉGLAGES" : "HELP & SETTINGS");
        AddMoreMenuItem(isFr ? "Apprendre  ·  glossaire & astuces" : "Learn  ·  glossary & tips", isFr ? "Comprendre les termes techniques + conseils d'entretien" : "Understand technical terms + maintenance tips", () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; ShowGlossaryPage(); });
        AddMoreMenuItem(isFr ? "Astuces" : "Tips", isFr ? "Conseils d'entretien et idées reçues" : "Care tips and myths", () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; ShowTipsPage(); });
        AddMoreMenuItem(isFr ? "Aide & tutoriel" : "Help & tutorial", isFr ? "Revoir le tour de DiagHub" : "Replay the DiagHub tour", () =>
        { MoreMenuPanel.Visibility = Visibility.Collapsed; RelaunchTutorial(); });
        // Consent is read once here only to draw the switch in its current state.
        bool consentGranted = Services.ScanReportService.GetConsent() == Services.ScanReportService.Consent.Granted;
        AddMoreMenuToggle(isFr ? "Partage de données" : "Data sharing", isFr ? "Rapport anonyme pour améliorer DiagHub" : "Anonymous report to improve DiagHub", consentGranted, () =>
        {
            // Consent is read again at click time instead of using consentGranted. Any state other
            // than Granted is therefore treated as off, and clicking it asks SetConsent for the
            // opposite of that. The menu is then rebuilt so the switch redraws.
            Services.ScanReportService.SetConsent(!(Services.ScanReportService.GetConsent() == Services.ScanReportService.Consent.Granted));
            BuildMoreMenu();
        });
    }

    /// <summary>
    /// The first header in an empty panel gets a 4-unit top margin. Later headers get 14 units,
    /// which separates them from the items of the section above.
    /// </summary>
    private void AddMoreMenuSection(string title)
    {
        bool isFirst = MoreMenuContent.Children.Count == 0;
        MoreMenuContent.Children.Add(new TextBlock
        {
            Text = title,
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#JetBrains Mono"),
            FontSize = 9,
            FontWeight = FontWeights.Medium,
            Foreground = new SolidColorBrush(Color.FromArgb(125, 34, 211, 238)),
            Margin = new Thickness(8, isFirst ? 4 : 14, 8, 6),
        });
    }

    /// <summary>
    /// Adds a clickable row. A null or empty subtitle leaves out the second, smaller line.
    /// </summary>
    private void AddMoreMenuItem(string title, string? sub, Action onClick)
    {
        var item = new Border
        {
            Padding = new Thickness(14, 7, 14, 7),
            Cursor = System.Windows.Input.Cursors.Hand,
            Background = Brushes.Transparent,
            CornerRadius = new CornerRadius(4),
        };
        var sp = new StackPanel();
        sp.Children.Add(new TextBlock
        {
            Text = title,
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.FromArgb(225, 197, 242, 251)),
        });
        if (!string.IsNullOrEmpty(sub))
        {
            sp.Children.Add(new TextBlock
            {
                Text = sub,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10.5,
                Foreground = new SolidColorBrush(Color.FromArgb(95, 150, 200, 215)),
                Margin = new Thickness(0, 1, 0, 0),
                TextWrapping = TextWrapping.Wrap,
            });
        }
        item.Child = sp;
        // A new faint cyan brush is created on each hover. On leave the row goes back to
        // transparent.
        item.MouseEnter += (s, e) => item.Background = new SolidColorBrush(Color.FromArgb(20, 34, 211, 238));
        item.MouseLeave += (s, e) => item.Background = Brushes.Transparent;
        // The action runs on left-button release over the row, and a null action is ignored.
        item.MouseLeftButtonUp += (s, e) => onClick?.Invoke();
        MoreMenuContent.Children.Add(item);
    }

    /// <summary>Entrée du menu avec interrupteur on/off à droite (partage de données, etc.).</summary>
    private void AddMoreMenuToggle(string title, string? sub, bool on, Action onClick)
    {
        // Same row style as AddMoreMenuItem, but in a two-column grid. The text fills the star
        // column and the switch takes only the space it needs in the auto column.
        var item = new Border
        {
            Padding = new Thickness(14, 7, 14, 7),
            Cursor = System.Windows.Input.Cursors.Hand,
            Background = Brushes.Transparent,
            CornerRadius = new CornerRadius(4),
        };
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var left = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        left.Children.Add(new TextBlock
        {
            Text = title,
            FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
            FontSize = 13,
            Foreground = new SolidColorBrush(Color.FromArgb(225, 197, 242, 251)),
        });
        if (!string.IsNullOrEmpty(sub))
        {
            left.Children.Add(new TextBlock
            {
                Text = sub,
                FontFamily = new FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                FontSize = 10.5,
                Foreground = new SolidColorBrush(Color.FromArgb(95, 150, 200, 215)),
                Margin = new Thickness(0, 1, 0, 0),
                TextWrapping = TextWrapping.Wrap,
            });
        }
        Grid.SetColumn(left, 0);
        grid.Children.Add(left);

        // The switch only shows the `on` value it was built with, with a green border and a knob
        // on the right when on, and a grey border and a knob on the left when off. Clicking does
        // not redraw it; the caller rebuilds the menu.
        var onColor = Color.FromRgb(74, 222, 128);   // vert = actif
        var offColor = Color.FromArgb(150, 150, 200, 215);
        var track = new Border
        {
            Width = 38, Height = 20,
            CornerRadius = new CornerRadius(10),
            Background = new SolidColorBrush(on ? Color.FromArgb(55, 74, 222, 128) : Color.FromArgb(28, 150, 200, 215)),
            BorderBrush = new SolidColorBrush(on ? onColor : offColor),
            BorderThickness = new Thickness(1),
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0, 0, 0),
        };
        var knob = new System.Windows.Shapes.Ellipse
        {
            Width = 12, Height = 12,
            Fill = new SolidColorBrush(on ? onColor : offColor),
            HorizontalAlignment = on ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(3, 0, 3, 0),
        };
        track.Child = knob;
        Grid.SetColumn(track, 1);
        grid.Children.Add(track);

        item.Child = grid;
        item.MouseEnter += (s, e) => item.Background = new SolidColorBrush(Color.FromArgb(20, 34, 211, 238));
        item.MouseLeave += (s, e) => item.Background = Brushes.Transparent;
        item.MouseLeftButtonUp += (s, e) => onClick?.Invoke();
        MoreMenuContent.Children.Add(item);
    }

    // Ouvre le widget réseau (fenêtre flottante rattachée à la fenêtre principale).
    private void OpenNetworkWidget()
    {
        // An open widget is brought to the front instead of opening a second one. If Activate
        // throws, the old reference is dropped and a new window is created.
        if (_netWidget != null)
        {
            try { _netWidget.Activate(); return; }
            catch { _netWidget = null; }
        }
        // Owner ties the network widget to the main window. The monitoring widget below has no
        // owner and stays independent.
        _netWidget = new NetWidget { Owner = this };
        // Clearing the field on close lets the next call create a fresh window.
        _netWidget.Closed += (s, e) => _netWidget = null;
        _netWidget.Show();
    }

    // Ouvre le widget DiagHub Monitoring (fenêtre flottante indépendante).
    private void OpenMonitorWidget()
    {
        if (_monitorWidget != null)
        {
            try { _monitorWidget.Activate(); return; }
            catch { _monitorWidget = null; }
        }
        _monitorWidget = new MonitorWidget();
        _monitorWidget.Closed += (s, e) => _monitorWidget = null;
        _monitorWidget.Show();
    }

    /// <summary>
    /// Forwards to ExportScreenshot, which handles and reports its own errors.
    /// </summary>
    private void BtnExportImage_Click(object sender, RoutedEventArgs e)
    {
        ExportScreenshot();
    }

    /// <summary>Dossier des captures : personnalise s'il existe, sinon %USERPROFILE%\Documents\DiagHub\Captures.</summary>
    internal static string CapturesFolder()
    {
        // Personal is the user's Documents folder. A custom folder is used when it is not blank.
        string fallback = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DiagHub", "Captures");
        string dir = string.IsNullOrWhiteSpace(_customCaptureDir) ? fallback : _customCaptureDir!;
        // If the custom folder cannot be created, the default is used. A failure there is
        // swallowed, so the returned path may not exist. File.Create in ExportScreenshot then
        // throws, and that error ends up in its error toast.
        try { Directory.CreateDirectory(dir); }
        catch
        {
            dir = fallback;
            try { Directory.CreateDirectory(dir); } catch { }
        }
        return dir;
    }

    private void ExportScreenshot()
    {
        bool isFr = _lang == "fr";
        try
        {
            // Measure and Arrange at the current size bring the layout up to date before
            // rendering.
            RootGrid.Measure(new Size(RootGrid.ActualWidth, RootGrid.ActualHeight));
            RootGrid.Arrange(new Rect(0, 0, RootGrid.ActualWidth, RootGrid.ActualHeight));

            // The size is truncated to whole units at 96 DPI, so the bitmap has the window's size
            // in device-independent units, not screen pixels. A zero width or height makes this
            // throw, which leads to the error toast.
            var bitmap = new RenderTargetBitmap(
                (int)RootGrid.ActualWidth,
                (int)RootGrid.ActualHeight,
                96, 96, PixelFormats.Pbgra32);
            bitmap.Render(RootGrid);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            string dir = CapturesFolder();
            // The name has a resolution of one second. Two captures in the same second give the
            // same path, and File.Create overwrites the first.
            string file = Path.Combine(dir, $"DiagHub-{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.png");
            using (var fs = File.Create(file)) encoder.Save(fs);

            // Copie automatique dans le presse-papier (Ctrl+V direct dans Teams/Slack/email)
            try { System.Windows.Clipboard.SetImage(bitmap); } catch { }

            // The toast reports both steps even if the clipboard copy failed silently just above.
            ShowExportToast(isFr
                ? "✓  Capture enregistrée + copiée dans le presse-papier"
                : "✓  Screenshot saved + copied to clipboard");

            // Premiere capture de la session : l'astuce passe APRES le toast (tiens ~4 s)
            if (!_captureNoticeQueued && !CaptureDirNoticed())
            {
                // The flag is set before queuing, so later captures in this session do not queue
                // the notice again. Background priority lets the toast render first.
                _captureNoticeQueued = true;
                Dispatcher.BeginInvoke(new Action(ShowCaptureFolderNotice),
                    System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        catch (Exception ex)
        {
            // Any failure in layout, rendering, folder creation or the file write ends here, and
            // only the exception message is shown.
            ShowExportToast(isFr
                ? $"Erreur export : {ex.Message}"
                : $"Export error: {ex.Message}");
        }
    }

    /// <summary>
    /// Shows the message at full opacity, holds it for 3.8 s, then fades it over 0.5 s and
    /// collapses it, about 4.3 s in total.
    /// </summary>
    internal void ShowExportToast(string message)
    {
        ExportToastText.Text = message;
        ExportToast.Visibility = Visibility.Visible;
        // Removing the running animation first makes the Opacity = 1 below take effect. A second
        // toast during a fade therefore restarts at full opacity.
        ExportToast.BeginAnimation(OpacityProperty, null);
        ExportToast.Opacity = 1;
        var fade = new System.Windows.Media.Animation.DoubleAnimation(1, 0,
            new Duration(TimeSpan.FromMilliseconds(500)))
        {
            BeginTime = TimeSpan.FromMilliseconds(3800),
        };
        fade.Completed += (s, e) => ExportToast.Visibility = Visibility.Collapsed;
        ExportToast.BeginAnimation(OpacityProperty, fade);
    }

    private void UpdateBottomChrome()
    {
        // The same English text is set in both languages.
        BottomLeft.Text = "DIAGNOSTIC ENGINE";
    }

    private void BtnAbout_Click(object sender, RoutedEventArgs e)
    {
        string ver = ChangelogService.CurrentVersion;
        bool isFr = _lang == "fr";
        string title = T("aboutDiag");
        string accessCode = ActivationService.GetActivatedCode();
        // A six-character code is shown as 4 + 2 with a dash, so "ABCD12" becomes "ABCD-12". Codes
        // of any other length are shown unchanged.
        string display = accessCode.Length == 6 ? accessCode.Substring(0, 4) + "-" + accessCode.Substring(4, 2) : accessCode;
        string body = $"DiagHub v{ver}\n" +
                      (isFr ? "Diagnostic PC portable" : "Portable PC diagnostic") + "\n\n.NET Framework 4.8 · WPF\n" +
                      (isFr ? "Conçu par Jordan Vell" : "Built by Jordan Vell") + "\n\n" +
                      (isFr ? "Code d'accès : " : "Access code: ") + display;
        ShowInfoDialog(title, body, "OK");
    }

    /// <summary>
    /// Reapplies the language-dependent texts to named controls, using T() or a direct check for
    /// "fr".
    /// </summary>
    private void UpdateUIStrings()
    {
        bool isFr = _lang == "fr";
        MetaScanLabel.Text = T("scanLast") + " :";
        BtnChangelogPillLabel.Text = T("changelogTitle");
        BtnOptimizePc.Content = isFr ? "OPTIMISER MON PC" : "OPTIMIZE MY PC";
        BtnAbout.Content = isFr ? "À PROPOS" : "ABOUT";
        SphereIdleHint.Text = isFr ? "Sphère en veille" : "Sphere dormant";
        BtnUpdateInstall.Content = isFr ? "Installer" : "Install";
        BtnUpdateLater.Content = isFr ? "Plus tard" : "Later";
        IntroTitle.Text = T("booting");
        IntroSub.Text = T("bootSub");
        // The mode labels and UpdateModeButtons run only when BtnModeSimple exists.
        if (BtnModeSimple != null)
        {
            BtnModeSimpleLabel.Text = T("advancedOff");
            BtnModePrebuyLabel.Text = T("prebuy");
            UpdateModeButtons();
        }
        // The symptoms label is updated only while the button is visible. A hidden button keeps
        // its old text until this runs again while it is shown.
        if (BtnSymptoms.Visibility == Visibility.Visible) BtnSymptomsLabel.Text = T("symptomsCta").ToUpperInvariant();
        // The bottom bar text is set only after a scan has completed.
        if (_scanComplete)
        {
            UpdateBottomChrome();
        }
    }
}

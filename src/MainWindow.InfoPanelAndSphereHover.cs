/*
 * Runs a group of MainWindow actions: the clean and report buttons, shell launches of settings
 * URIs and files, the PC info overlay, an opt-in layout dump, a press-and-hold brand gesture that
 * replays the intro, and the sphere's hover effects and rescan caption. The info overlay fetches
 * system data on a BackgroundWorker and builds its rows on the UI thread once the worker
 * completes. Layout instrumentation does nothing unless DIAGHUB_LAYOUTDUMP is "1"; when it is set,
 * one-shot DispatcherTimers and a hotkey write element geometry, measured relative to RootGrid, to
 * a log file. After each scan, NotifyScanFinishedForContextual drops the hover glow so it is
 * rebuilt in the state color, shows the rescan controls and starts a 30-second caption refresh.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using DiagHubv2.Services;
using DiagHubv2.Models;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Joins the given lines with the platform newline and drops null, empty and
        /// whitespace-only entries, so optional lines leave no blank gaps. For example ("A", "",
        /// null, "B") gives "A" and "B" on two lines.
        /// </summary>
        private string JoinCardText(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines.Where(line => !string.IsNullOrWhiteSpace(line)));
        }

        /// <summary>
        /// Maps a severity to a hex color string. Critical, Warning and Ok each have their own
        /// value, and any other severity falls through to the default.
        /// </summary>
        private string SeverityColor(ResultSeverity severity)
        {
            switch (severity)
            {
                case ResultSeverity.Critical:
                    return "#ef4444";
                case ResultSeverity.Warning:
                    return "#f59e0b";
                case ResultSeverity.Ok:
                    return "#10b981";
                default:
                    return "#22D3EE";
            }
        }

        /// <summary>
        /// Only Critical and Warning metrics are tinted with their severity color. Ok and every
        /// other severity share one fixed color, so healthy values do not stand out.
        /// </summary>
        private string MetricValueColor(ResultSeverity severity)
        {
            return severity == ResultSeverity.Critical || severity == ResultSeverity.Warning
                ? SeverityColor(severity)
                : "#f1f5f9";
        }

        private void BtnClean_Click(object sender, RoutedEventArgs e)
        {
            // The dialog text promises that only temp files older than 7 days and the recycle bin
            // are touched; it describes what SystemInfoService is expected to do.
            string body =
                "Cette action va :\n\n" +
                "• Supprimer les fichiers temporaires de plus de 7 jours\n" +
                "• Vider la corbeille\n\n" +
                "Aucune modification du registre ou des programmes de démarrage.";
            // Nothing is deleted unless the user confirms the dialog.
            if (!ShowConfirmDialog("Nettoyer ce PC", body, "Nettoyer"))
            {
                return;
            }

            // Each step runs in its own try block, so a failure in one does not stop the other and
            // the summary dialog always appears. If the temp cleanup throws, bytesCleaned stays 0
            // and "0 Mo" is reported.
            long bytesCleaned = 0;
            try { bytesCleaned = SystemInfoService.CleanTempFiles(); }
            catch { }
            try { SystemInfoService.EmptyRecycleBin(); }
            catch { }
            // Converts bytes to mebibytes rounded to one decimal. For example 5,767,168 bytes /
            // 1,048,576 = 5.5.
            double mb = Math.Round(bytesCleaned / (1024.0 * 1024.0), 1);
            ShowInfoDialog("Nettoyage terminé",
                "Nettoyage terminé !\n\n" +
                "• " + mb + " Mo de fichiers temporaires supprimés\n" +
                "• Corbeille vidée");
        }

        private void BtnOpenReport_Click(object sender, RoutedEventArgs e)
        {
            // The report needs a finished scan with at least one diagnostic result; otherwise the
            // user is asked to run an analysis first.
            if (!_scanComplete || _diagnosticResults == null || _diagnosticResults.Count == 0)
            {
                ShowInfoDialog("Information", "Le rapport n'a pas encore été généré. Lance d'abord une analyse.");
                return;
            }

            // The saved HTML file is reused unless there is no path yet, the file has been
            // deleted, or the symptom count has changed since it was written. The symptom count is
            // the only value compared, so other changes that keep that count reuse the existing
            // file.
            if (string.IsNullOrEmpty(_lastReportPath)
                || !File.Exists(_lastReportPath)
                || _lastReportSymptomCount != _symptomResults.Count)
            {
                try
                {
                    _lastReportPath = HtmlReportService.SaveReport(_sysInfo, _batteryInfo, _startupEntries, _diagnosticResults, _driverResult, _symptomResults, _securityInfo);
                    // The count is stored only after a successful save, so a failed save forces
                    // another attempt on the next click.
                    _lastReportSymptomCount = _symptomResults.Count;
                }
                catch (Exception ex)
                {
                    ShowInfoDialog("Erreur", "Impossible de générer le rapport : " + ex.Message);
                    return;
                }
            }

            // Errors from LaunchUri would be caught here, but LaunchUri already swallows its own
            // exceptions, so this handler sees none.
            try { LaunchUri(_lastReportPath); }
            catch (Exception ex) { ShowInfoDialog("Erreur", "Impossible d'ouvrir le rapport : " + ex.Message); }
        }

        /// <summary>
        /// Opens an action target through the shell. Null or blank commands do nothing, and any
        /// launch exception is ignored.
        /// </summary>
        private void LaunchActionCommand(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
            {
                return;
            }

            try
            {
                // ms-settings: URIs are launched directly only when the OS major version is 10 or
                // higher. Older systems open wuapp.exe if that file exists, and otherwise the
                // Windows Update control panel page, whatever settings page the URI named.
                if (command.StartsWith("ms-settings:", StringComparison.OrdinalIgnoreCase))
                {
                    if (Environment.OSVersion.Version.Major >= 10)
                    {
                        Process.Start(new ProcessStartInfo { FileName = command, UseShellExecute = true });
                    }
                    else
                    {
                        string wuapp = @"C:\Windows\System32\wuapp.exe";
                        if (File.Exists(wuapp))
                        {
                            Process.Start(new ProcessStartInfo { FileName = wuapp, UseShellExecute = true });
                        }
                        else
                        {
                            Process.Start(new ProcessStartInfo { FileName = @"C:\Windows\System32\control.exe", Arguments = "/name Microsoft.WindowsUpdate", UseShellExecute = true });
                        }
                    }
                    // Returning here keeps ms-settings URIs from also reaching the generic launch
                    // below.
                    return;
                }

                // UseShellExecute lets the shell resolve URLs, documents and registered protocols
                // as well as executables.
                Process.Start(new ProcessStartInfo { FileName = command, UseShellExecute = true });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens a file or URL with its default handler through the shell. Blank input is skipped,
        /// and launch failures are ignored.
        /// </summary>
        private void LaunchUri(string target)
        {
            if (string.IsNullOrWhiteSpace(target))
            {
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo { FileName = target, UseShellExecute = true });
            }
            catch
            {
            }
        }

        // ============================================================
        // OVERLAY MES INFOS (vue pédagogique)
        // Affiche les composants du PC en langage familial : Modèle, CPU, RAM, etc.
        // Réutilise SystemInfo déjà existant — pas de WMI lourd ici.
        // ============================================================
        private void BtnInfos_Click(object sender, RoutedEventArgs e)
        {
            // Shows the overlay at once with a loading placeholder, so the panel appears before
            // the slow system query finishes.
            InfoOverlay.Visibility = Visibility.Visible;
            InfoDetails.Children.Clear();
            InfoDetails.Children.Add(new TextBlock
            {
                Text       = "Chargement des informations du PC...",
                FontSize   = 14,
                Foreground = new System.Windows.Media.SolidColorBrush(
                                 (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#94a3b8")),
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin     = new Thickness(0,24,0,24)
            });

            // Petit fade-in du panneau
            var fade = new System.Windows.Media.Animation.DoubleAnimation(0, 1,
                       TimeSpan.FromMilliseconds(250));
            // Every open replays a fade from 0 to 1, replacing any fade-out still running from the
            // close button.
            InfoOverlay.BeginAnimation(UIElement.OpacityProperty, fade);

            // Fetch info en arrière-plan (évite de figer l'UI au lancement du panneau)
            var bw = new System.ComponentModel.BackgroundWorker();
            // DoWork runs on a thread-pool thread and only produces data; it touches no UI
            // elements.
            bw.DoWork += (s, args) =>
            {
                args.Result = DiagHubv2.Services.SystemInfoService.GetSystemInfo();
            };
            // RunWorkerCompleted runs back on the UI thread, because the worker was started from
            // it, so InfoDetails can be changed here.
            bw.RunWorkerCompleted += (s, args) =>
            {
                InfoDetails.Children.Clear();
                // When DoWork throws, the exception is in args.Error and reading args.Result would
                // throw instead, so this branch returns before the cast.
                if (args.Error != null)
                {
                    InfoDetails.Children.Add(new TextBlock
                    {
                        Text       = "Impossible de charger les informations du PC.",
                        FontSize   = 14,
                        Foreground = new System.Windows.Media.SolidColorBrush(
                                         (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ef4444")),
                        TextWrapping = TextWrapping.Wrap
                    });
                    return;
                }
                var info = (DiagHubv2.Models.SystemInfo)args.Result;
                RenderInfoPanel(info);
            };
            bw.RunWorkerAsync();
        }

        private void BtnCloseInfo_Click(object sender, RoutedEventArgs e)
        {
            var fade = new System.Windows.Media.Animation.DoubleAnimation(1, 0,
                       TimeSpan.FromMilliseconds(200));
            // The overlay is collapsed only after the fade ends, so it stays visible while it
            // fades out.
            fade.Completed += (s, _) => InfoOverlay.Visibility = Visibility.Collapsed;
            InfoOverlay.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        private void RenderInfoPanel(Models.SystemInfo info)
        {
            // Clears the list again so a render never adds rows on top of earlier ones.
            InfoDetails.Children.Clear();

            // MODÈLE / FABRICANT
            if (info.MachineModel != "-" && info.MachineModel != "")
            {
                // The model row is skipped when the model is "-" or empty. A "-" manufacturer
                // becomes an empty subtitle, which AddInfoRow then leaves out.
                AddInfoRow("Modèle",
                           info.MachineModel,
                           info.MachineManufacturer != "-" ? info.MachineManufacturer : "");
            }
            // CARTE MÈRE
            if (info.Motherboard != "-" && info.Motherboard != "")
                AddInfoRow("Carte mère", info.Motherboard, "");
            // PROCESSEUR
            AddInfoRow("Processeur (CPU)", info.Cpu, info.CpuCores);
            // RAM
            AddInfoRow("Mémoire (RAM)", info.RamGb, "Mémoire disponible pour faire tourner tes applications");
            // GPU
            AddInfoRow("Carte graphique (GPU)", info.Gpu, "Gère l'affichage, les jeux et la vidéo");
            // DISQUE
            AddInfoRow("Stockage", info.Storage, info.HasSsd ? "SSD : rapide" : "Disque dur mécanique : lent");
            // WINDOWS
            AddInfoRow("Windows", info.WindowsVersion, info.WindowsBuild);
        }

        /// <summary>
        /// Adds one two-column row to InfoDetails, followed by a one-pixel separator, so the last
        /// row also ends with a separator.
        /// </summary>
        private void AddInfoRow(string label, string value, string subtitle)
        {
            var row = new Grid
            {
                Margin = new Thickness(0, 0, 0, 16)
            };
            // The label column has a fixed width of 180 and the value column takes the rest, so
            // every row's values line up.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var labelText = new TextBlock
            {
                Text       = label,
                FontSize   = 12,
                Foreground = new System.Windows.Media.SolidColorBrush(
                                 (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#94a3b8")),
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Top
            };
            row.Children.Add(labelText);
            Grid.SetColumn(labelText, 0);

            var valuePanel = new StackPanel();
            // Both the value and the subtitle are built by SelectableText; the label is a plain
            // TextBlock.
            valuePanel.Children.Add(SelectableText(
                value, 15, System.Windows.Media.Brushes.White,
                margin: new Thickness(0, 0, 0, 2)));
            // A null or empty subtitle adds no second line, which keeps short rows compact.
            if (!string.IsNullOrEmpty(subtitle))
            {
                valuePanel.Children.Add(SelectableText(
                    subtitle, 12,
                    new System.Windows.Media.SolidColorBrush(
                        (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#475569"))));
            }
            row.Children.Add(valuePanel);
            Grid.SetColumn(valuePanel, 1);

            InfoDetails.Children.Add(row);

            // Séparateur léger
            var sep = new Border
            {
                Height     = 1,
                Background = new System.Windows.Media.SolidColorBrush(
                                 (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1f2d45")),
                Margin     = new Thickness(0, 0, 0, 16)
            };
            InfoDetails.Children.Add(sep);
        }
        // ============================================================
        // /OVERLAY MES INFOS
        // ============================================================

        // ============================================================
        // LAYOUT DUMP — INSTRUMENTATION
        // Journal d'audit des géométries réelles WPF (points device pixels,
        // RootGrid.ActualHeight = frame visible fiable).
        // Activation : $env:DIAGHUB_LAYOUTDUMP="1" avant lancement de l'exe.
        // Le logging est totalement inerte quand la variable est absente.
        // ============================================================

        internal static bool LayoutDumpEnabled =>
            Environment.GetEnvironmentVariable("DIAGHUB_LAYOUTDUMP") == "1";

        /// <summary>
        /// The log file sits in SystemInfoService.UserDataPath and is only ever appended to, so
        /// dumps from several runs build up in it.
        /// </summary>
        private static string LayoutDumpPath =>
            System.IO.Path.Combine(DiagHubv2.Services.SystemInfoService.UserDataPath, "layout-dump.log");

        private void InitLayoutDump()
        {
            // When dumping is disabled, none of the window sizing, hotkey, autoscan, forced
            // warnings, dump timers or captures below are set up.
            if (!LayoutDumpEnabled)
            {
                return;
            }

            // Taille de fenêtre pour l'audit du viewport réel
            // DIAGHUB_WINMAX=1       : maximisée (comportement historique)
            // DIAGHUB_WINW/H=w,h     : taille normale w x h, placée en (40,40)
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (Environment.GetEnvironmentVariable("DIAGHUB_WINMAX") == "1")
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        string w = Environment.GetEnvironmentVariable("DIAGHUB_WINW");
                        string h = Environment.GetEnvironmentVariable("DIAGHUB_WINH");
                        double dw, dh;
                        // Both DIAGHUB_WINW and DIAGHUB_WINH must parse as invariant-culture
                        // numbers; if either is missing or invalid, the window is left as it is.
                        if (double.TryParse(w, System.Globalization.NumberStyles.Any,
                                System.Globalization.CultureInfo.InvariantCulture, out dw) &&
                            double.TryParse(h, System.Globalization.NumberStyles.Any,
                                System.Globalization.CultureInfo.InvariantCulture, out dh))
                        {
                            this.WindowState = WindowState.Normal;
                            this.Left = 40;
                            this.Top = 40;
                            this.Width = dw;
                            this.Height = dh;
                        }
                    }
                }
                catch
                {
                }
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Raccourci clavier : Ctrl+Shift+L dumpe l'état courant à la demande
            this.PreviewKeyDown += (s, e) =>
            {
                // The mask tests only Control and Shift, so both must be held. Alt may also be
                // down; it does not block the match.
                if (e.Key == Key.L && (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift))
                                   == (ModifierKeys.Control | ModifierKeys.Shift))
                {
                    DumpLayout("hotkey");
                    e.Handled = true;
                }
            };

            // Dumps horodatés sur la trajectoire du scan automatique
            // Avec DIAGHUB_AUTOSCAN=1 le scan est auto-déclenché
            //   (rescan à T+1.6s). Sans ça, toutes les captures étaient en état initial.
            bool autoScan = Environment.GetEnvironmentVariable("DIAGHUB_AUTOSCAN") == "1";
            // With autoscan the first dump waits 6800 ms instead of 1400 ms, to leave time for the
            // rescan fired at 1600 ms. A positive DIAGHUB_DUMPDELAY overrides either value, and
            // zero, negative or unparsable values are ignored.
            int baseDelay = autoScan ? 6800 : 1400;
            int dumpDelay;
            if (int.TryParse(Environment.GetEnvironmentVariable("DIAGHUB_DUMPDELAY"),
                out dumpDelay) && dumpDelay > 0)
            {
                baseDelay = dumpDelay;
            }
            if (autoScan)
            {
                var scanTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1600) };
                // Each timer stops itself on its first tick, which makes it a one-shot; the lambda
                // captures the local timer variable to do this.
                scanTimer.Tick += (s, e) => { scanTimer.Stop(); try { RescanFromSphere(); } catch { } };
                scanTimer.Start();
            }

            // DIAGHUB_FORCEWARN=1 : injection de warn/crit SYNTHÉTIQUES pour visualiser la
            // scène sévérité (batterie = warn, température = crit) sur un matériel sain.
            if (Environment.GetEnvironmentVariable("DIAGHUB_FORCEWARN") == "1")
            {
                var fwTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1300) };
                fwTimer.Tick += (s, e) => { fwTimer.Stop(); try
                {
                    // Changes only modules that exist in _moduleData. The card, explanation block
                    // and layout updates then redraw the forced states as if a scan had found
                    // them.
                    _scanCompleteHealth = true;
                    if (_moduleData.TryGetValue("battery", out ModuleData bmod)) bmod.State = "warn";
                    if (_moduleData.TryGetValue("temperature", out ModuleData tmod)) tmod.State = "crit";
                    VerdictText.Text = "Quelques points a surveiller sur ton PC.";
                    VerdictArea.Opacity = 1.0;
                    UpdateModuleCards();
                    UpdateComprendreBlock();
                    ApplyResponsiveLayout();
                } catch { } };
                fwTimer.Start();
            }
            // Example: with autoscan and no override, dumps run at 6800 ms and 9600 ms after this
            // call; without autoscan, at 1400 ms and 4200 ms.
            ScheduleDump("settled", baseDelay);
            ScheduleDump("late", baseDelay + 2800);

            // DIAGHUB_AUTOCAPTURE=1 : capture d'écran automatique 1.6s après le dump "settled"
            if (Environment.GetEnvironmentVariable("DIAGHUB_AUTOCAPTURE") == "1")
            {
                // The capture runs 1600 ms after the "settled" dump. For example, at a 1400 ms
                // base delay it runs at 3000 ms, before the "late" dump at 4200 ms.
                var capTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(baseDelay + 1600) };
                capTimer.Tick += (s, e) => { capTimer.Stop(); try { ExportScreenshot(); } catch { } };
                capTimer.Start();
            }
        }

        /// <summary>
        /// Starts a one-shot timer that writes a dump labelled with tag after ms milliseconds; the
        /// lambda stops the captured timer so it fires only once.
        /// </summary>
        private void ScheduleDump(string tag, int ms)
        {
            var t = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            t.Tick += (s, e) => { t.Stop(); DumpLayout(tag); };
            t.Start();
        }

        private void DumpLayout(string tag)
        {
            // Checked again here because DumpLayout can be reached from the hotkey as well as from
            // the timers.
            if (!LayoutDumpEnabled)
            {
                return;
            }
            try
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("================================================================");
                sb.AppendLine($"[{DateTime.Now:HH:mm:ss.fff}] DUMP tag={tag}  mode={_viewMode}  scanComplete={_scanComplete}");
                sb.AppendLine($"Window ActualSize = {this.ActualWidth:0} x {this.ActualHeight:0}   State={this.WindowState}");
                // A missing RootScale is logged as a scale of 1.0.
                double sx = RootScale != null ? RootScale.ScaleX : 1.0;
                double sy = RootScale != null ? RootScale.ScaleY : 1.0;
                sb.AppendLine($"RootGrid ActualSize = {RootGrid?.ActualWidth:0} x {RootGrid?.ActualHeight:0}   " +
                              $"Width={(RootGrid != null && !double.IsNaN(RootGrid.Width) ? RootGrid.Width.ToString("0") : "NaN")}  " +
                              $"RootScale = {sx:0.000} x {sy:0.000}");
                sb.AppendLine($"_requiredContentH = {_requiredContentH:0}   (cards fit si RootGrid.H >= requise)");

                // Clipping is judged against RootGrid's height when it has been laid out (more
                // than 1), and against the window height otherwise.
                double winH = RootGrid != null && RootGrid.ActualHeight > 1 ? RootGrid.ActualHeight : this.ActualHeight;

                if (MainStage != null)
                {
                    LogElem(sb, "MainStage", MainStage, winH);
                    sb.AppendLine($"   MainStage.Margin = {MainStage.Margin}");
                    var rows = MainStage.RowDefinitions;
                    for (int i = 0; i < rows.Count; i++)
                    {
                        sb.AppendLine($"   Row[{i}].ActualHeight = {rows[i].ActualHeight:0}");
                    }
                }

                LogElem(sb, "SymptomsNavBar", SymptomsNavBar, winH);

                LogColumn(sb, "LeftColumn", LeftColumn, winH);
                LogColumn(sb, "RightColumn", RightColumn, winH);

                LogElem(sb, "VerdictStack", VerdictStack, winH);
                if (VerdictStack != null)
                {
                    sb.AppendLine($"   VerdictStack.Margin = {VerdictStack.Margin}");
                }
                LogElem(sb, "ComprendreBlock", ComprendreBlock, winH);
                if (ComprendreBlock != null)
                {
                    sb.AppendLine($"   ComprendreBlock.Visibility = {ComprendreBlock.Visibility}");
                }

                LogElem(sb, "SubSphereBar", SubSphereBar, winH);
                LogElem(sb, "SphereViewbox", SphereViewbox, winH);
                if (SphereViewbox != null)
                {
                    sb.AppendLine($"   SphereViewbox.Margin = {SphereViewbox.Margin}  Max={SphereViewbox.MaxWidth:0}x{SphereViewbox.MaxHeight:0}");
                }
                LogElem(sb, "BottomLeft(footer)", BottomLeft, winH);

                sb.AppendLine();
                // The whole dump is built first and written in one append, so a failure while
                // building it writes no partial block.
                System.IO.File.AppendAllText(LayoutDumpPath, sb.ToString());
            }
            catch (Exception ex)
            {
                // A failing dump leaves a single error line instead; if even that write fails, it
                // is ignored.
                try { System.IO.File.AppendAllText(LayoutDumpPath, "DUMP ERROR: " + ex.Message + "\n"); }
                catch { }
            }
        }

        // Colonne : bounds + Width effective + enfants + verdict CLIPPED par enfant
        private void LogColumn(System.Text.StringBuilder sb, string name, Panel col, double winH)
        {
            // Logs the panel's own bounds, then each FrameworkElement child. A child is marked
            // CLIPPED when its top is above -0.5 or its bottom is below winH + 0.5. Example: winH
            // 900, y 820, h 100 gives bottom 920 > 900.5, so it is flagged.
            LogElem(sb, name, col, winH);
            if (col == null)
            {
                return;
            }
            sb.AppendLine($"   {name}.Width={(double.IsNaN(col.Width) ? "NaN" : col.Width.ToString("0"))}  " +
                          $"Children={col.Children.Count}  VAlign={(col as FrameworkElement)?.VerticalAlignment}");
            for (int i = 0; i < col.Children.Count; i++)
            {
                if (col.Children[i] is FrameworkElement card)
                {
                    var (x, y, w, h, ok) = Bounds(card);
                    string flag = ok ? ((y < -0.5 || y + h > winH + 0.5) ? " <<< CLIPPED" : "") : " (no-transform)";
                    sb.AppendLine($"     card[{i}] y={y:0} h={h:0} (bottom={y + h:0}){flag}");
                }
            }
        }

        /// <summary>
        /// The same half-pixel tolerance flags the element itself when it extends outside the
        /// visible frame.
        /// </summary>
        private void LogElem(System.Text.StringBuilder sb, string name, FrameworkElement el, double winH)
        {
            if (el == null)
            {
                sb.AppendLine($"{name} = null");
                return;
            }
            var (x, y, w, h, ok) = Bounds(el);
            // No position can be given for elements that are hidden, collapsed, narrower than 1 or
            // not under RootGrid, so only their Visibility is logged.
            if (!ok)
            {
                sb.AppendLine($"{name} : no transform (Visibility={el.Visibility})");
                return;
            }
            string flag = (y < -0.5 || y + h > winH + 0.5) ? "  <<< overflows window" : "";
            sb.AppendLine($"{name} : x={x:0} y={y:0} w={w:0} h={h:0} (bottom={y + h:0}) vis={el.Visibility}{flag}");
        }

        // Bounds d'un FrameworkElement, coordonnées device pixels rapportées à RootGrid
        // (frame visible fiable — le Window.ActualHeight WPF est à contre-temps au plein-écran)
        private (double x, double y, double w, double h, bool ok) Bounds(FrameworkElement el)
        {
            // Returns the element's top-left corner in RootGrid's coordinates, with its actual
            // size. Every failure gives ok = false, including a TransformToAncestor exception when
            // the element is not under RootGrid.
            try
            {
                if (el == null || RootGrid == null)
                {
                    return (0, 0, 0, 0, false);
                }
                if (el.Visibility != Visibility.Visible || el.ActualWidth < 1)
                {
                    return (0, 0, 0, 0, false);
                }
                var p = el.TransformToAncestor(RootGrid).Transform(new System.Windows.Point(0, 0));
                return (p.X, p.Y, el.ActualWidth, el.ActualHeight, true);
            }
            catch
            {
                return (0, 0, 0, 0, false);
            }
        }

        private void BrandEasterEgg_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A second press while a hold is running does not start another timer.
            if (_brandHoldTimer != null)
            {
                return;
            }
            // Holding for BrandHoldMillis fires the tick; releasing the button or leaving the
            // element before then cancels it.
            _brandHoldTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(BrandHoldMillis) };
            _brandHoldTimer.Tick += BrandHold_Tick;
            _brandHoldTimer.Start();

            // The fade matches the timer, so reaching opacity 0.45 coincides with the replay
            // firing.
            var anim = new DoubleAnimation(0.9, 0.45, new Duration(TimeSpan.FromMilliseconds(BrandHoldMillis)));
            BrandEasterEgg.BeginAnimation(OpacityProperty, anim);
        }

        private void BrandEasterEgg_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CancelBrandHold();
        }

        private void BrandEasterEgg_MouseLeave(object sender, MouseEventArgs e)
        {
            CancelBrandHold();
        }

        /// <summary>
        /// Stops and detaches the timer and clears the field, which allows a new hold.
        /// BeginAnimation with null removes the fade, so setting Opacity to 1.0 afterwards takes
        /// effect.
        /// </summary>
        private void CancelBrandHold()
        {
            if (_brandHoldTimer == null)
            {
                return;
            }
            _brandHoldTimer.Stop();
            _brandHoldTimer.Tick -= BrandHold_Tick;
            _brandHoldTimer = null;
            BrandEasterEgg.BeginAnimation(OpacityProperty, null);
            BrandEasterEgg.Opacity = 1.0;
        }

        private void BrandHold_Tick(object sender, EventArgs e)
        {
            // Cancelling first restores the opacity and clears the timer before the intro replay
            // starts.
            CancelBrandHold();
            BtnReplayIntro_Click(null, null);
        }

        // Appelé à la complétion du scan, pour que le sous-titre
        // contextuel sous la sphère s'affiche immédiatement et se rafraîchisse toutes les 30 s.
        private void NotifyScanFinishedForContextual()
        {
            // Stores the scan time used to build the elapsed text in the rescan caption.
            _lastScanTime = DateTime.Now;

            // Affichage du hit area + caption de re-scan
            if (_hoverBoostGlow != null) SphereCanvas.Children.Remove(_hoverBoostGlow);
            _hoverBoostGlow = null; // force la recréation du glow au prochain survol
            SphereHitArea.Visibility = Visibility.Visible;
            BtnSphereRescanCaption.Visibility = Visibility.Visible;
            BtnSignalerBottom.Visibility = Visibility.Visible;
            UpdateSphereRescanCaption();
            UpdatePowerReportButtonVisibility();
            UpdateOptimizeButtonVisibility();

            // The refresh timer is created only once, so later scans restart it without adding
            // another Tick handler.
            if (_captionUpdateTimer == null)
            {
                _captionUpdateTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
                _captionUpdateTimer.Tick += (s, e) => UpdateSphereRescanCaption();
            }
            _captionUpdateTimer.Start();
        }

        private void UpdateSphereRescanCaption()
        {
            if (SphereRescanCaptionLabel == null) return;
            // In prebuy mode the caption is a fixed rescan prompt with no elapsed time.
            if (_viewMode == "prebuy")
            {
                SphereRescanCaptionLabel.Text = " RE-SCANNER";
                return;
            }
            // Before any scan, _lastScanTime is still DateTime.MinValue and the label is left
            // unchanged.
            if (_lastScanTime == DateTime.MinValue) return;

            var elapsed = DateTime.Now - _lastScanTime;
            int totalMin = (int)elapsed.TotalMinutes;
            string newText;
            // Elapsed minutes are truncated. Example: 135 minutes gives hours 2 and mins 15, shown
            // as 2H15; 65 minutes gives 1H05, because mins uses the 00 format.
            if (totalMin < 1)
                newText = " CLIQUER LA SPH\u00C8RE POUR RE-SCANNER";
            else if (totalMin < 60)
                newText = $" DERNIER SCAN IL Y A {totalMin} MIN \u00B7 RE-SCANNER";
            else
            {
                int hours = totalMin / 60;
                int mins = totalMin % 60;
                newText = $" DERNIER SCAN IL Y A {hours}H{mins:00} \u00B7 RE-SCANNER";
            }
            SphereRescanCaptionLabel.Text = newText;
        }

        // ─────────────────────────────────────────────
        // Sphere scale (hover)
        // ─────────────────────────────────────────────

        // Pas de pulsing périodique : juste un scale smooth on hover pour affordance cliquable.
        private void EnsureSphereScale()
        {
            // Created once on first hover. A center origin makes the sphere grow about its middle
            // instead of its top-left corner.
            if (_sphereHoverScale != null) return;
            _sphereHoverScale = new ScaleTransform(1.0, 1.0);
            SphereCanvas.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            SphereCanvas.RenderTransform = _sphereHoverScale;
        }

        // ─────────────────────────────────────────────
        // SPRITE HOVER BOOST GLOW
        // ─────────────────────────────────────────────
        // Ellipse 520x520 avec RadialGradientBrush opacité maximale au centre,
        // inséré dans SphereCanvas à Children[1] (juste après outerGlow).
        // Animé au hover pour faire déborder visuellement par-dessus le panel.

        private void EnsureHoverBoostGlow()
        {
            // Built lazily and kept until NotifyScanFinishedForContextual drops it. Its color is
            // fixed when it is built: the state color after a scan, the accent color before.
            if (_hoverBoostGlow != null) return;

            // Couleur selon état (accent teal clair par défaut)
            Color col = _scanComplete ? GetStateColor() : Color.FromRgb(34, 211, 238); // accent

            var brush = new RadialGradientBrush();
            // Alpha falls from 90 at the center to 0 at the edge, giving a soft halo with no hard
            // rim.
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(90, col.R, col.G, col.B), 0.00));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(50, col.R, col.G, col.B), 0.35));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(18, col.R, col.G, col.B), 0.65));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(0,  col.R, col.G, col.B), 1.00));

            _hoverBoostGlow = new Ellipse
            {
                Width  = 520,
                Height = 520,
                Fill   = brush,
                Opacity = 0,
                IsHitTestVisible = false
            };
            Canvas.SetLeft(_hoverBoostGlow, 20);
            Canvas.SetTop(_hoverBoostGlow, 20);
            // Insert juste après outerGlow (children[0]) mais avant core (children[2])
            int insertIdx = Math.Min(1, SphereCanvas.Children.Count);
            SphereCanvas.Children.Insert(insertIdx, _hoverBoostGlow);
        }

        private void SphereHitArea_MouseEnter(object sender, MouseEventArgs e)
        {
            // Both helpers return early once their objects exist, so repeated hovers reuse the
            // same transform and glow.
            EnsureSphereScale();
            EnsureHoverBoostGlow();

            // Only the target value is set, so the animation starts from the current scale;
            // entering during a shrink continues smoothly from where it is.
            var scaleAnim = new DoubleAnimation(1.03, new Duration(TimeSpan.FromMilliseconds(260)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            // The same animation drives both axes, so the sphere scales evenly.
            _sphereHoverScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleAnim);
            _sphereHoverScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleAnim);

            // Hover boost glow : déborde par-dessus le panel (Opacity 0.65 max)
            var glowAnim = new DoubleAnimation(0.65, new Duration(TimeSpan.FromMilliseconds(280)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            _hoverBoostGlow.BeginAnimation(OpacityProperty, glowAnim);

            // Caption plus lumineuse au survol
            SphereRescanCaptionLabel.Foreground = new SolidColorBrush(Color.FromRgb(197, 242, 251));
        }

        private void SphereHitArea_MouseLeave(object sender, MouseEventArgs e)
        {
            // If the mouse never entered, there is no transform to reset.
            if (_sphereHoverScale == null) return;
            // The return animations are a little slower than the hover-in ones (320 ms and 360 ms
            // against 260 ms and 280 ms) and ease in.
            var scaleBackAnim = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(320)))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
            };
            _sphereHoverScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleBackAnim);
            _sphereHoverScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleBackAnim);

            if (_hoverBoostGlow != null)
            {
                var glowFade = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(360)))
                {
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn }
                };
                _hoverBoostGlow.BeginAnimation(OpacityProperty, glowFade);
            }

            // Caption revient à dim
            SphereRescanCaptionLabel.Foreground = new SolidColorBrush(Color.FromArgb(144, 150, 200, 215));
        }

        private void SphereHitArea_Click(object sender, MouseButtonEventArgs e)
        {
            // A click on the hit area starts the same rescan that the autoscan timer triggers.
            RescanFromSphere();
        }
    }
}

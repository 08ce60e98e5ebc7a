using DiagHubv2.Services;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DiagHubv2.Models;
using System.ComponentModel;
using System.Windows.Shapes;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;

namespace DiagHubv2
{
    /// <summary>
    /// Fenêtre principale de DiagHub.
    /// </summary>
    public partial class MainWindow : Window
    {
        // ─── Advanced Tools overlay ───
        private int _planProblemCount;
        private bool _planHasProblems;
        private string _currentAdvTab;
        private bool _advWheelHooked;
        private DispatcherTimer _advToolsTimer;
        private System.Threading.CancellationTokenSource _advToolsCts;

        // Premier passage dans le pôle expert (takeover plein écran invitant)
        private Grid _advTutoOverlay;
        private Border _advTutoCard;
        private const string AdvTutoRegistryKey = @"Software\DiagHub";
        private const string AdvTutoRegistryName = "AdvToolsTutoSeen";

        private BackgroundWorker _diagWorker;

        // Throttle thermique CPU -- lecture des raisons de la derniere mesure
        internal DiagHubv2.Services.ThrottleResult _lastThrottleResult;
        // ─── State ───
        private DateTime _scanStartTime;
        private DiagHubv2.Services.UpdateInfo _updateInfo;

        // ─── Guide de capture ───
        private Grid _captureGuideOverlay;
        private Border _captureGuideCard;
        private DispatcherTimer _coachTimer;
        private const string CaptureRegistryKey = @"Software\DiagHub";
        private const string CaptureDirValueName = "CaptureDir";
        private const string CaptureNoticedName = "CaptureDirNoticed";
        // CaptureDir personnalise (registre)
        private static string _customCaptureDir;
        private bool _captureNoticeQueued; // notice signaler déjà tentée cette session

        // ─── Changelog ───
        private const string ChangelogRegistryKey = @"Software\DiagHub";
        private const string ChangelogRegistryName = "LastSeenVersion";
        private bool _changelogHintPending;

        // === Live preview dev-only ===
        private Border _devPreviewPanel;
        private TextBlock _devStateDisplay;
        private bool _devPreviewVisible;
        private string _lastDevScenario;

        // Sauvegarde pour restaurer proprement après preview
        private Dictionary<string, string> _devSavedModuleStates;
        private int _devSavedScore;
        private string _devSavedScenario;
        // ─── Élévation ───
        private const string ElevateRegistryKey = @"Software\DiagHub";
        private const string ElevateRegistryName = "AlwaysElevate";
        private const string ElevTaskName = "DiagHubElevated";
        private const string ElevTaskExePathName = "TaskExePath";
        
        // ─── Sondage de sortie ───
        private bool _exitSurveyShown;       // one-shot
        private bool _exitSurveyClosing;     // anti re-entry : fermeture in-flight du sondage
        private string _esRelevance, _esDirection, _esFluidity, _esUsefulness;
        private int _esRating;
        private string _esComment;
        private int _esStep;
        private bool _esInDirection;
        private Window _exitSurveyWindow;
        private StackPanel _esQuestionArea, _esProgressDots;
        private TextBlock _esBackBtn; private TextBox _esCommentBox;
        private StackPanel _esStarsRow;
        private string _feedbackImagePath;   // capture optionnelle
        private bool _feedbackSending;       // anti double-envoi
        // ─── Glossaire ───
        private GlossaryView _glossaryView;
        private Grid _glossaryBody;
        private StackPanel _glossaryBreadcrumb;
        private string _glossarySelectedCategory;
        private string _glossarySelectedTermKey;
        private TextBox _glossarySearchBox;
        private StackPanel _glossaryListPanel;
        private ScrollViewer _glossaryListScroll;
        private StackPanel _glossaryDetailPanel;
        private bool _glossaryHotkeyHooked;
        private TextBlock _glossarySearchResultsHeader;
        // ─── Topbar / sphère ───
        private DispatcherTimer _brandHoldTimer;
        private const int BrandHoldMillis = 2000;
        private DispatcherTimer _captionUpdateTimer;
        private ScaleTransform _sphereHoverScale;
        private Ellipse _hoverBoostGlow;
        private Storyboard _protectionPipPulse;
        // ─── Optimisation ───
        private Grid _optimizeOverlay;
        private Border _optimizeCard;
        private bool _optimizeProposalShown;
        private Func<UIElement>[] _optSteps;
        private int _optStepIndex;
        private long _optFreedBytes;
        private int _optStartupDisabled;
        private int _optUpdatesInstalled;
        private bool _optUpdatesReboot;
        private CancellationTokenSource _optUpdateCts;
        private const string OptimizeRegistryKey = @"Software\DiagHub";
        private const string OptimizeRegistryName = "OptimizeProposalSeen";
        private const double ProgressTrackWidth = 360;
        // ─── Historique ───
        private string _historyExpanded;
        private string _historyRenaming;
        internal string _lastRelevanceAnswer;
        internal string _lastRelevanceDirection;
        // ─── Variables ───
        private CancellationTokenSource _scanCts;
        private DateTime _scanResultShownAt;

        private Border _sphereAtmosphere;
        private Path _scoreArcPath;
        private TextBlock _scoreTxt;
        private TextBlock _scoreIndexLabel;
        private TextBlock _scoreOnTenLabel;
        private TextBlock _stateLabel;
        private Ellipse _statePip;
        private Ellipse _innerPulseRing;       // anneau autour du score
        private Ellipse _outerGlow;            // halo pulsant externe
        private Path _scanSweep;               // balayage rotatif pendant scan
        private Canvas _scanSweepContainer;    // container pour masquer _scanSweep
        private Ellipse _deepGlow;             // halo atmosphérique
        private ScaleTransform _outerGlowScale;
        private ScaleTransform _innerPulseScale;

        // ─── Animation du score ───
        private DispatcherTimer _scoreProgressTimer;
        private int _displayScore;             // score affiché
        private double _scoreProgressElapsed;  // secondes écoulées

        // ─── Geometry constants ───
        private const double CX = 280;
        private const double CY = 280;
        private const double ARC_R = 160;
        private const double CIRC = 1005.3096491487338;   // 2π × 160

        private Ellipse _sphereHaloEllipse;
        private Color _lastAmbientColor = Color.FromRgb(0x1A, 0x2A, 0x3A);
        private Color _lastArcColor = Color.FromRgb(0x22, 0xC5, 0x5E);
        // Cache des arcs
        private PathGeometry _arcGeoCache;
        private PathFigure _arcFigCache;
        private ArcSegment _arcSeg1Cache;
        private ArcSegment _arcSeg2Cache;
        private SolidColorBrush _arcStrokeBrush;
        private CancellationTokenSource _storageScanCts;
        private StorageScanner.FolderNode _storageRoot;
        private bool _storageScanRunning;
        // Progression live du scan stockage
        private DateTime _scanStartedAt;
        private DispatcherTimer _scanLiveTimer;
        private int _scanLastFoldersCount;
        // Filtres stockage
        private string _activeExtFilter;       // null = pas de filtre ext
        private string _activeSearch;          // null = pas de recherche
        private DispatcherTimer _searchDebounce;
        // ── State ──
        private Border _symptomModalBackdrop;
        private Border _symptomModalPanel;
        private bool _symptomModalVisible;
        internal bool _showCardPills;   // pilules sur la sphère : réglage interne (off)
        private DispatcherTimer _symptomAnalyzeTimer;
        private bool _symptomsNavBuilt;
        private DispatcherTimer _focusedDiagTimer;
        private bool _focusedDiagActive;
        private string _savedStateLabelText; // pour restaurer le libellé après focused diag
        private TipsView _tipsView;
        private string _tipsCategory;
        private const string TipsMythsKey = "__myths__";
        // ─── Détail des composants de l'indice santé ───
        private System.Collections.Generic.List<DiagHubv2.Services.ComponentGrade> _componentGrades;
        private bool _componentsExpanded;
        // ─── Monitoring ───
        private bool _processUserInteracting;
        // ─── Widget liste des processus : recherche ───
        private TextBox _processSearchBox;
        private DiagHubv2.Services.TrayMonitorService _trayMonitor;
        private WinForms.NotifyIcon _notifyIcon;
        private bool _backgroundMonitorActive;
        private bool _trayQuitRequested;
        // ─── Signal global posé par une 2ᵉ instance ───
        private const string ShowSignalName = @"Local\DiagHub.ShowSignal";
        private EventWaitHandle _showSignal;
        private const string TutorialFlagRegistryKey = @"Software\DiagHub";
        private const string TutorialFlagRegistryName = "TutorialSeen";
        private const string TutorialFlagRegistryNameAdmin = "TutorialSeenAdmin";

        // -- Visite animée 7 slides post-scan --
        private int _tutorialFullStep;     // slide courante 0..6
        private const int FullTourSlideCount = 7;
        private Brush _prebuyLabelOriginalBrush; // couleur mémorisée avant pulse rouge
        internal bool _updatesInstallReboot;
        internal int _updatesInstallCount;
        private CancellationTokenSource _updatesInstallCts;
        private CancellationTokenSource _updatesScanCts;
        private DateTime _updatesScanResultShownAt;
        private DiagHubv2.Models.WindowsUpdateDetails _lastUpdateDetails;
        private bool _usageVerdictOpen;

        // ─── Persistance position/taille/état fenêtre ───
        private const string WinPlacementKey = @"Software\DiagHub";
        private const string RegWinLeft = "WindowLeft";
        private const string RegWinTop = "WindowTop";
        private const string RegWinWidth = "WindowWidth";
        private const string RegWinHeight = "WindowHeight";
        private int _score;
        private bool _scanCompleteHealth;
        private bool _scanCompletePrebuy;
        private DateTime _sessionStart;
        private DispatcherTimer _sessionTimer;
        private bool _introDone;
        internal bool _pendingTourAfterScan;
        internal bool _isDesktop;
        private DispatcherTimer _resizeDebounce;
        // Mise à l'échelle
        private const double NaturalW = 1200;
        private const double NaturalH = 820;
        private double _requiredContentH;
        private bool _scaleRefreshQueued;
        // Widgets surveillance flottants
        private NetWidget _netWidget;
        private MonitorWidget _monitorWidget;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DestroyIcon(IntPtr handle);

        // ─── Instance unique ───

        /// <summary>
        /// Si DiagHub tourne déjà (son signal nommé existe), le pose pour que l'instance ouverte
        /// passe au premier plan et renvoie true ; sinon false.
        /// </summary>
        internal static bool SignalExistingInstance()
        {
            try
            {
                using (var existing = EventWaitHandle.OpenExisting(ShowSignalName))
                {
                    existing.Set();
                    return true;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Crée le signal nommé ; un thread d'arrière-plan ramène la fenêtre au premier plan chaque
        /// fois qu'une 2ᵉ instance le pose.
        /// </summary>
        private void StartShowSignalListener()
        {
            EventWaitHandle signal;
            try { signal = new EventWaitHandle(false, EventResetMode.AutoReset, ShowSignalName); }
            catch { return; }
            _showSignal = signal;
            var listener = new Thread(() =>
            {
                try
                {
                    // TryRelaunchAsAdmin vide _showSignal puis pose le signal : la boucle s'arrête
                    // et le nom est libéré pour l'instance élevée.
                    while (signal.WaitOne() && ReferenceEquals(_showSignal, signal))
                        Dispatcher.BeginInvoke(new Action(BringToFront));
                    signal.Dispose();
                }
                catch { }
            }) { IsBackground = true, Name = "DiagHub.ShowSignal" };
            listener.Start();
        }

        // ─── Élévation ───

        private static string CurrentExePath => System.Reflection.Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// « Toujours en administrateur » choisi (HKCU\Software\DiagHub AlwaysElevate = 1) et
        /// processus non admin : relance élevée par la tâche planifiée si elle vise cet exe (pas de
        /// popup UAC), sinon par le verbe runas. True quand une instance élevée a été lancée.
        /// </summary>
        internal static bool TryAutoElevateAtStartup()
        {
            try
            {
                if (IsAdmin()) return false;
                string taskExe;
                using (var key = Registry.CurrentUser.OpenSubKey(ElevateRegistryKey))
                {
                    if (key == null || Convert.ToString(key.GetValue(ElevateRegistryName)) != "1") return false;
                    taskExe = key.GetValue(ElevTaskExePathName) as string;
                }
                if (string.Equals(taskExe, CurrentExePath, StringComparison.OrdinalIgnoreCase)
                    && RunSchtasks("/Run /TN \"" + ElevTaskName + "\"") == 0)
                    return true;
                return StartElevated("");
            }
            catch { return false; }
        }

        /// <summary>
        /// Crée la tâche planifiée de relance silencieuse (droits les plus élevés) et la recrée
        /// quand l'exe a changé de place ; le chemin visé est mémorisé sous TaskExePath. Créer une
        /// tâche /RL HIGHEST demande un processus admin : sans droits, rien n'est tenté.
        /// </summary>
        internal static void EnsureElevationTask()
        {
            try
            {
                if (!IsAdmin()) return;
                string exe = CurrentExePath;
                using (var key = Registry.CurrentUser.CreateSubKey(ElevateRegistryKey))
                {
                    if (key == null) return;
                    if (string.Equals(key.GetValue(ElevTaskExePathName) as string, exe, StringComparison.OrdinalIgnoreCase)
                        && RunSchtasks("/Query /TN \"" + ElevTaskName + "\"") == 0)
                        return;
                    // Déclencheur unique à 00:00 (déjà passé) : la tâche ne part que par /Run.
                    if (RunSchtasks("/Create /F /TN \"" + ElevTaskName + "\" /TR \"\\\"" + exe + "\\\"\" /SC ONCE /ST 00:00 /RL HIGHEST") == 0)
                        key.SetValue(ElevTaskExePathName, exe);
                }
            }
            catch { }
        }

        private static int RunSchtasks(string arguments)
        {
            var psi = new System.Diagnostics.ProcessStartInfo("schtasks.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
            };
            using (var proc = System.Diagnostics.Process.Start(psi))
            {
                if (proc == null || !proc.WaitForExit(15000)) return -1;
                return proc.ExitCode;
            }
        }

        // Lance cet exe avec le verbe runas ; false si l'UAC est refusé (Win32Exception 1223).
        private static bool StartElevated(string arguments)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(CurrentExePath, arguments ?? "")
                {
                    UseShellExecute = true,
                    Verb = "runas",
                    WorkingDirectory = System.IO.Path.GetDirectoryName(CurrentExePath)
                });
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Relance DiagHub élevé avec <paramref name="args"/> (ex. --open=advtools-disk). True quand
        /// la nouvelle instance a démarré : l'appelant ferme alors celle-ci, sans sondage ni
        /// passage en arrière-plan.
        /// </summary>
        private bool TryRelaunchAsAdmin(string args)
        {
            if (!StartElevated(args)) return false;
            _trayQuitRequested = true;
            _exitSurveyShown = true;
            // Libère le signal d'instance unique, sinon l'instance élevée se croirait en double.
            var signal = _showSignal;
            _showSignal = null;
            try { signal?.Set(); } catch { }
            return true;
        }

        /// <summary>Outil à rouvrir après une relance (--open=advtools-disk donne "disk"), sinon null.</summary>
        private static string GetRestoreToolFromArgs()
        {
            const string prefix = "--open=advtools-";
            foreach (var arg in Environment.GetCommandLineArgs())
            {
                if (arg.Length > prefix.Length && arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return arg.Substring(prefix.Length);
            }
            return null;
        }

        /// <summary>
        /// Premier lancement : propose une seule fois « toujours lancer en administrateur » et
        /// mémorise la réponse (AlwaysElevate "1" ou "0"). Sur oui, relance élevée tout de suite.
        /// True quand le dialogue a été montré : l'appelant ne montre alors pas le tutoriel.
        /// </summary>
        private bool TryShowFirstLaunchElevationDialog()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(ElevateRegistryKey))
                {
                    if (key?.GetValue(ElevateRegistryName) != null) return false;
                }
            }
            catch { return false; }

            bool fr = _lang == "fr";
            bool always = ShowConfirmDialog(
                fr ? "Profondeur du diagnostic" : "Diagnostic depth",
                fr ? "Certaines analyses demandent les droits administrateur Windows : SMART détaillé des disques, services et tâches au démarrage, installation des mises à jour.\n\nLancer DiagHub toujours en administrateur ?"
                   : "Some checks need Windows administrator rights: detailed disk SMART, startup services and tasks, installing updates.\n\nAlways run DiagHub as administrator?",
                fr ? "Toujours en administrateur" : "Always as administrator",
                fr ? "Non merci" : "No thanks");
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(ElevateRegistryKey))
                    key?.SetValue(ElevateRegistryName, always ? "1" : "0");
            }
            catch { }

            // L'instance élevée, dont le drapeau de tutoriel est distinct, montrera le tutoriel.
            if (always && !IsAdmin())
            {
                SaveWindowPlacement();
                if (TryRelaunchAsAdmin(""))
                {
                    Application.Current.Shutdown();
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Compte les modules en état critique ou en alerte pour le plan d'action santé.
        /// </summary>
        internal void BuildHealthActionPlan()
        {
            // Both fields are reset before the mode check. Outside simple mode they stay at zero
            // and false instead of keeping the counts from an earlier simple-mode pass.
            _planProblemCount = 0;
            _planHasProblems = false;

            // BuildHealthActionPlan in mode Simple only.
            if (_viewMode != "simple") return;
            foreach (var kvp in _moduleData)
            {
                // A missing module value counts as no state. Only the exact strings "crit" and
                // "warn" count as problems, so any other state, including null, is left out of the
                // count.
                string s = kvp.Value?.State;
                if (s == "crit" || s == "warn") _planProblemCount++;
            }
            // _planHasProblems is true when at least one module is in "warn" or "crit". Two
            // warnings and one critical give a count of 3.
            _planHasProblems = _planProblemCount > 0;
        }

        /// <summary>
        /// Ouvre l'overlay « Outils avancés » : liste des outils, ou directement
        /// l'outil demandé.
        /// </summary>
        internal void ShowAdvancedTools(string initialTool = null, bool autoTuto = true)
        {
            // The top bar is hidden while the overlay is shown. CloseAdvancedTools brings it back
            // only if the storage overlay is not open.
            TopChrome.Visibility = Visibility.Collapsed;
            AdvancedToolsOverlay.Visibility = Visibility.Visible;
            // The opacity starts at 0 before the animation is set, so the overlay never flashes at
            // full opacity for one frame before the 220 ms fade-in.
            AdvancedToolsOverlay.Opacity = 0;
            AdvancedToolsOverlay.BeginAnimation(System.Windows.UIElement.OpacityProperty,
                new System.Windows.Media.Animation.DoubleAnimation(0, 1, new System.Windows.Duration(System.TimeSpan.FromMilliseconds(220))));

            // The handler is added only on the first opening. AdvToolsDetailView outlives each
            // open and close cycle, so adding it on every opening would stack handlers and scroll
            // several times per notch.
            if (!_advWheelHooked)
            {
                _advWheelHooked = true;
                // Molette de la vue détail : un ScrollViewer interne qui peut encore
                // défiler garde la main, sinon la vue détail défile.
                AdvToolsDetailView.PreviewMouseWheel += (s, ev) =>
                {
                    // An event that another handler already marked as handled is left alone, so a
                    // control that handles the wheel itself is not also scrolled from the outside.
                    if (ev.Handled) return;
                    ScrollViewer inner = FindInnerScrollViewer(ev.OriginalSource as DependencyObject);
                    // The outer view only steps aside when the inner viewer can still move in the
                    // wheel's direction. Once the inner viewer reaches its top or bottom, the same
                    // gesture carries on into the detail view.
                    if (inner != null && !ReferenceEquals(inner, AdvToolsDetailView) && CanInnerScroll(inner, ev.Delta))
                        return; // le scrollviewer interne consommera à son tour
                    // The raw wheel delta is used as pixels. A notch of 120 moves the view 120
                    // units up or down, and the view clamps the offset to its own range.
                    AdvToolsDetailView.ScrollToVerticalOffset(AdvToolsDetailView.VerticalOffset - ev.Delta);
                    ev.Handled = true;
                };
            }

            // Toujours reconstruire la liste à la (re)ouverture.
            BuildAdvToolsList();

            // A null or empty initialTool opens the list. Any other value is passed to ShowAdvTool
            // as it stands.
            if (string.IsNullOrEmpty(initialTool))
            {
                ShowToolList();
            }
            else
            {
                ShowAdvTool(initialTool);
            }

            // Passing autoTuto as false lets a caller open the tools without the first-visit
            // tutorial being offered.
            if (autoTuto)
                MaybeOfferAdvToolsTuto();
        }

        // Remonte depuis la source jusqu'à la vue détail et renvoie le premier ScrollViewer rencontré.
        private ScrollViewer FindInnerScrollViewer(DependencyObject source)
        {
            // The walk stops at the detail view itself, so the outer view is never returned as its
            // own inner viewer. Null means no nested ScrollViewer lies between the source and the
            // detail view.
            while (source != null && !ReferenceEquals(source, AdvToolsDetailView))
            {
                if (source is ScrollViewer viewer)
                    return viewer;
                // Visual and Visual3D nodes walk up through the visual tree. Other nodes, such as
                // content elements inside a TextBlock (a Run, a Hyperlink), have no visual parent,
                // so they go through the logical tree instead. Without this split the walk would
                // stop early at such a node.
                source = source is Visual || source is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(source)
                    : LogicalTreeHelper.GetParent(source);
            }
            return null;
        }

        private bool CanInnerScroll(ScrollViewer sv, double delta)
        {
            // A positive wheel delta means scrolling up, which is only possible while the offset
            // is above 0. A negative or zero delta means scrolling down, which is only possible
            // while there is height left below. At either end the inner viewer gives way, so the
            // wheel moves the detail view instead.
            if (delta > 0)
                return sv.VerticalOffset > 0;
            return sv.VerticalOffset < sv.ScrollableHeight;
        }

        /// <summary>
        /// Ferme l'overlay "Outils avancés" (panel + state global). Symétrique de
        /// ShowAdvancedTools.
        /// </summary>
        internal void CloseAdvancedTools()
        {
            // The fade starts from the current opacity rather than 1, so closing in the middle of
            // the opening fade continues smoothly instead of jumping.
            var fade = new System.Windows.Media.Animation.DoubleAnimation(AdvancedToolsOverlay.Opacity, 0,
                new System.Windows.Duration(System.TimeSpan.FromMilliseconds(180)));
            // All cleanup waits for the fade to finish. Collapsing the overlay or clearing its
            // body earlier would cut the 180 ms fade short.
            fade.Completed += (s, e) =>
            {
                AdvancedToolsOverlay.Visibility = Visibility.Collapsed;
                // The tool body is emptied when the overlay closes. Each opening rebuilds the list
                // or the selected tool, so nothing from the last session stays in the tree.
                AdvToolsBody.Children.Clear();
                // Ne réaffiche la barre du haut que si l'overlay stockage n'est pas ouvert
                if (StorageOverlay.Visibility != Visibility.Visible)
                    TopChrome.Visibility = Visibility.Visible;
                // The timers of the advanced tools stop together with the overlay, so nothing
                // keeps refreshing a hidden panel. The current tab is then reset so the next
                // opening starts clean.
                StopAdvToolsTimers();
                _currentAdvTab = null;
            };
            // BeginAnimation on OpacityProperty replaces any opacity animation still running,
            // including the fade-in from ShowAdvancedTools.
            AdvancedToolsOverlay.BeginAnimation(System.Windows.UIElement.OpacityProperty, fade);
        }

        private void BtnCloseAdvTools_Click(object sender, System.Windows.RoutedEventArgs e) => CloseAdvancedTools();
        private void BtnAdvBack_Click(object sender, System.Windows.RoutedEventArgs e) => ShowToolList();

        // ════════════════ Liste des outils ════════════════

        /// <summary>
        /// Construit la grille des outils disponibles dans l'overlay, sur deux colonnes.
        /// </summary>
        private void BuildAdvToolsList()
        {
            // Children, columns and rows are all cleared before the rebuild. ShowAdvancedTools
            // calls this on every opening, and without the clearing the cards and grid definitions
            // would pile up each time.
            AdvToolsListView.Children.Clear();
            AdvToolsListView.ColumnDefinitions.Clear();
            AdvToolsListView.RowDefinitions.Clear();

            // 2 colonnes 50/50.
            AdvToolsListView.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            AdvToolsListView.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });

            // Rounds up so an odd tool count still gets a row for its last card: 5 tools give (5 +
            // 1) / 2 = 3 rows, 4 tools give 2. Each row is Auto height, so a row is as tall as its
            // tallest card.
            int rows = (AdvTabs.Length + 1) / 2;
            for (int r = 0; r < rows; r++)
                AdvToolsListView.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = System.Windows.GridLength.Auto });

            bool fr = _lang == "fr";
            for (int i = 0; i < AdvTabs.Length; i++)
            {
                var tab = AdvTabs[i];
                // A language other than "fr" always takes the English pair.
                var card = BuildToolCard(tab.Key, tab.Icon, fr ? tab.FrLabel : tab.EnLabel, fr ? tab.FrSubtitle : tab.EnSubtitle);
                // Cards fill left to right, then top to bottom. Index i goes to column i % 2 and
                // row i / 2, so card 0 sits at (row 0, col 0), card 1 at (0, 1), card 2 at (1, 0),
                // and a fifth card at (2, 0) leaves the right cell of the last row empty.
                System.Windows.Controls.Grid.SetColumn(card, i % 2);
                System.Windows.Controls.Grid.SetRow(card, i / 2);
                AdvToolsListView.Children.Add(card);
            }
        }

        // Description d'une tool-card, avec les termes techniques liés au glossaire.
        private System.Windows.Controls.TextBlock BuildAdvToolDescription(string toolKey, string description)
        {
            bool fr = _lang == "fr";
            // The four known tool keys get fixed, bilingual descriptions with glossary links, and
            // for these the description argument is ignored. Any other key falls back to plain
            // text built from the description argument.
            switch (toolKey)
            {
                case "disk":
                    return fr
                        ? JargonRichLine(12, "Santé ", ("SMART", "smart"), ", température, secteurs défectueux")
                        : JargonRichLine(12, ("SMART", "smart"), " health, temperature, bad sectors");

                case "process":
                    return fr
                        ? JargonRichLine(12, "Programmes actifs, ", ("CPU", "cpu"), " et ", ("RAM", "ram"), " en temps réel")
                        : JargonRichLine(12, "Active programs, ", ("CPU", "cpu"), " and ", ("RAM", "ram"), " in real-time");

                case "battery":
                    return fr
                        ? JargonRichLine(12, ("Cycles", "cycle"), " de charge, autonomie estimée, santé")
                        : JargonRichLine(12, "Charge ", ("cycles", "cycle"), ", estimated autonomy, health");

                case "autoruns":
                    return fr
                        ? JargonRichLine(12, "Apps, ", ("services", "service windows"), " et ", ("tâches", "tâche planifiée"), " au démarrage Windows")
                        : JargonRichLine(12, "Apps, ", ("services", "service windows"), " and ", ("tasks", "tâche planifiée"), " at Windows startup");

                // The fallback uses the same 12 pt size as the linked lines, so cards keep the
                // same look whether or not their description has glossary links.
                default:
                    return new System.Windows.Controls.TextBlock
                    {
                        Text = description,
                        FontFamily = new System.Windows.Media.FontFamily("pack://application:,,,/Fonts/#Inter Tight"),
                        FontSize = 12,
                        TextWrapping = System.Windows.TextWrapping.Wrap
                    };
            }
        }
    }
}

/*
 * Turns benchmark scores, detected hardware and installed applications into English verdict
 * sentences for one usage type, and sets up the main window. The constructor builds the layout
 * first, then session services, a once-per-second clock timer, the module columns and the event
 * handlers for closing, loading and the keyboard. Window position, size and maximized state go to
 * the current user's registry in SaveWindowPlacement and are read back by RestoreWindowPlacement
 * once the window has a native handle. Escape closes one open overlay or panel per key press,
 * checked in a fixed priority order. The fields at the end hold shared per-window state: module
 * visuals, symptom selections, process list sorting, scan progress and the current language and
 * view mode.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading.Tasks;
using DiagHubv2.Services;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        // Persistance de la position/taille de la fenêtre (HKCU\Software\DiagHub).
        private const string RegWinState = "WindowState";

        // Verdict d'usage en anglais (office / media / gaming / pro), à partir des scores
        // bench, du matériel détecté et des logiciels installés.
        private static List<string> BuildUsageNarrativeEn(
            string key, Services.PrebuyScores bench, Models.SystemInfo sysInfo, Services.DetectedApps apps)
        {
            // The sentences are added in order: an overall verdict from the usage score first,
            // then remarks on each component. Every branch, including the default one, adds at
            // least one line, so the returned list is never empty.
            var lines = new List<string>();
            // A RAM value of zero or less is treated as unknown below: the sentences then say "the
            // available memory" or "enough" instead of a number of gigabytes.
            int ramGb = ParseRamGb(sysInfo.RamGb);
            bool hasSsd = sysInfo.HasSsd;
            // When this is true it changes the GPU sentences in the media, gaming and pro
            // verdicts, whatever gpuLevel says, and it skips the display-resolution note for
            // gaming.
            bool integratedGpu = IsIntegratedGpu(sysInfo.Gpu);
            // Each component's percentage is reduced to a level by ScoreLevel, and the branches
            // below compare these levels against fixed thresholds such as <= 2, >= 3, >= 4 and >=
            // 5.
            int cpuLevel = ScoreLevel(bench.CpuPct);
            int gpuLevel = ScoreLevel(bench.GpuPct);
            int ramLevel = ScoreLevel(bench.RamPct);
            int storageLevel = ScoreLevel(bench.StoragePct);

            // The key picks the usage type; any value other than "office", "media", "gaming" or
            // "pro" falls through to the default message.
            switch (key)
            {
                case "office":
                {
                    // The opening sentence uses the thresholds 95, 87, 72 and 50; for example, an
                    // office score of 90 fails the first test and passes the second, giving
                    // "well-suited", while 49 gets the "shows its limits" line.
                    int score = bench.Office;
                    lines.Add(score >= 95 ? "This PC is massively overpowered for office use : it handles it effortlessly."
                        : score >= 87 ? "For office use, this PC is well-suited."
                        : score >= 72 ? "For office use, this PC is a solid fit."
                        : score >= 50 ? "For office use, this PC handles the basics fine."
                        : "For office use, this PC shows its limits.");

                    // Only the two highest RAM levels put the number of gigabytes into the text;
                    // the lower levels use fixed sentences.
                    string ramText = ramGb > 0 ? $"{ramGb} GB" : "the available memory";
                    if (ramLevel >= 5)
                        lines.Add($"With {ramText} of RAM, you can open as many tabs and apps as you want without slowdowns.");
                    else if (ramLevel >= 4)
                        lines.Add($"With {ramText}, switching between multiple apps is no problem.");
                    else if (ramLevel >= 3)
                        lines.Add("Memory is fine for standard use, but opening many browser tabs and apps simultaneously may cause a slight slowdown.");
                    else if (ramLevel >= 2)
                        lines.Add("Be careful with 8 GB: stacking Chrome, Teams and other apps at the same time may cause lag.");
                    else
                        lines.Add("Memory is too low for comfortable office use : slowdowns will be frequent with more than a couple apps open.");

                    // A weak CPU only adds a warning here; a mid or strong CPU adds nothing for
                    // office use.
                    if (cpuLevel <= 2)
                        lines.Add("The processor is limited : large Excel files or complex presentations may cause it to struggle.");

                    // If the storage level is below 3 but an SSD is present, none of these
                    // branches matches and no storage sentence is added; the hard-drive advice
                    // appears only when HasSsd is false.
                    if (storageLevel >= 4)
                        lines.Add("The fast storage makes everything snappy : Windows and apps open in seconds.");
                    else if (storageLevel >= 3)
                        lines.Add("The SSD ensures fast startup and responsive app launches.");
                    else if (!hasSsd)
                        lines.Add("Note: the mechanical hard drive slows down everyday use : starting Windows, opening apps and moving files will take longer. Replacing it with an SSD would make an immediate difference.");
                    break;
                }
                case "media":
                {
                    // The media verdict uses the same 95/87/72/50 score steps as the other usage
                    // types, with media-specific wording.
                    int score = bench.Media;
                    lines.Add(score >= 95 ? "This PC is overkill for media : 4K, HDR, nothing slows it down."
                        : score >= 87 ? "For watching movies, series or listening to music, this PC is comfortable."
                        : score >= 72 ? "For everyday media use, this PC does well."
                        : score >= 50 ? "For media playback, this PC is sufficient in most cases."
                        : "For media use, this PC has some limitations.");

                    // An integrated GPU is checked before gpuLevel, so a high GPU level on an
                    // integrated chip still gets the cautious 4K sentence.
                    if (integratedGpu)
                        lines.Add("Without a dedicated graphics card, local 4K playback isn't guaranteed. Streaming platforms (Netflix, YouTube) will work better thanks to the browser's hardware decoding.");
                    else if (gpuLevel >= 4)
                        lines.Add("The graphics card handles HD and 4K video without effort.");
                    else if (gpuLevel >= 3)
                        lines.Add("The graphics card handles HD video smoothly. 4K is possible but may vary depending on the format.");
                    else
                        lines.Add("The graphics card is modest : local 4K video files may stutter.");

                    if (storageLevel >= 4)
                        lines.Add("The fast storage gives instant access to even the heaviest video files.");
                    else if (storageLevel >= 3)
                        lines.Add("The SSD makes accessing your media library quick and smooth.");
                    else if (!hasSsd)
                        lines.Add("The mechanical drive may cause stuttering at the start of heavy video files : online streaming will be smoother than local playback.");

                    // Memory is mentioned for media only when it is low (level 2 or less);
                    // otherwise the media verdict is silent about RAM.
                    if (ramLevel <= 2)
                        lines.Add("Also, memory is a bit tight : avoid running too many apps in parallel.");
                    break;
                }
                case "gaming":
                {
                    // For gaming, every GPU sentence except the last needs a dedicated GPU, so an
                    // integrated GPU always gets the "modern games won't run" line regardless of
                    // its level.
                    int score = bench.Gaming;
                    lines.Add(score >= 95 ? "This PC is a gaming beast : even the most demanding titles run without compromise."
                        : score >= 87 ? "For gaming, this PC is in the right zone."
                        : score >= 72 ? "For gaming, this PC delivers a decent experience on most titles."
                        : score >= 50 ? "For gaming, this PC can run games but with compromises."
                        : "For gaming, this PC's performance is limited.");

                    // The chain runs from the highest level down, so a dedicated GPU at level 5
                    // gets only the 1440p sentence and not the lower ones.
                    if (gpuLevel >= 5 && !integratedGpu)
                        lines.Add("The graphics card is solid : recent games run at 1080p without issue, some titles even at 1440p.");
                    else if (gpuLevel >= 4 && !integratedGpu)
                        lines.Add("The graphics card handles recent games at 1080p well. Higher resolutions or max settings will require trade-offs.");
                    else if (gpuLevel >= 3 && !integratedGpu)
                        lines.Add("The graphics card is adequate for games from 2020-2022. The latest AAA titles will need reduced settings.");
                    else if (!integratedGpu)
                        lines.Add("The graphics card is weak : most recent games will need low settings to run properly.");
                    else
                        lines.Add("Without a dedicated graphics card, modern games won't run. Only light or older titles will be playable.");

                    // The bottleneck warning needs both a weak CPU (level 2 or less) and a
                    // reasonable GPU (level 3 or more); with a weak GPU too, the GPU sentence
                    // already covers it.
                    if (cpuLevel <= 2 && gpuLevel >= 3)
                        lines.Add("The processor may bottleneck the graphics card in open-world and multiplayer games.");

                    // Unlike the office branch, this uses exact matches for levels 3 and 2, so any
                    // level below 2 gets the "insufficient" sentence.
                    if (ramLevel >= 4)
                        lines.Add("With " + (ramGb > 0 ? $"{ramGb} GB" : "enough") + " of RAM, current games run without issues.");
                    else if (ramLevel == 3)
                        lines.Add("Memory is adequate for most current games.");
                    else if (ramLevel == 2)
                        lines.Add("8 GB is the minimum for gaming : some demanding titles may stutter if memory fills up.");
                    else
                        lines.Add("Memory is insufficient for comfortable gaming.");

                    // The storage check for gaming has two steps only: level 3 or more praises the
                    // SSD, and a missing SSD gets the loading-time warning.
                    if (storageLevel >= 3)
                        lines.Add("The SSD cuts down loading times between levels : a real comfort for gaming.");
                    else if (!hasSsd)
                        lines.Add("The hard drive significantly increases game loading times. On open-world games like GTA or Cyberpunk, waiting several minutes between zones is common : an SSD would make a big difference.");

                    // Screen width is tested from the largest value down: 3840 pixels or more gets
                    // the 4K note, 2560 to 3839 gets the 1440p note, and narrower displays get
                    // none.
                    if (!integratedGpu && sysInfo.ScreenWidth >= 3840)
                        lines.Add("Note: your display is 4K. At this resolution, the GPU works ~2× harder than at 1080p : a decent GPU becomes borderline, and a high-end GPU becomes comfortable. You can always drop to 1440p or 1080p for higher FPS on demanding titles.");
                    else if (!integratedGpu && sysInfo.ScreenWidth >= 2560)
                        lines.Add("Note: your display is 1440p. Slightly more demanding than 1080p, but your GPU handles this resolution well.");
                    break;
                }
                case "pro":
                {
                    // The pro score is also reused by the game-engine remark below, which uses its
                    // own threshold of 70.
                    int score = bench.Pro;
                    lines.Add(score >= 95 ? "This PC is built for demanding creative work : it exceeds what most professionals need."
                        : score >= 87 ? "For creative or professional work, this PC is well-equipped."
                        : score >= 72 ? "For creative work, this PC handles most tasks well."
                        : score >= 50 ? "For creative use, this PC manages small to medium projects."
                        : "For demanding professional creative work, this PC shows its limits.");

                    // Processor, memory, GPU and storage each add exactly one sentence here,
                    // except storage, which adds none when the level is below 3 and an SSD is
                    // present.
                    if (cpuLevel >= 5)
                        lines.Add("The processor is powerful : video exports, renders and compilations are fast.");
                    else if (cpuLevel >= 4)
                        lines.Add("The processor is good: exports and renders are comfortable, though not at workstation level.");
                    else if (cpuLevel >= 3)
                        lines.Add("The processor handles light photo editing and basic video work. For 4K or 3D modelling, processing times will be long.");
                    else
                        lines.Add("The processor is too slow for demanding creative work : video exports and 3D renders will take a very long time.");

                    // Same fallback as the office branch: a RAM value of zero or less shows as
                    // "the available memory".
                    string ramText = ramGb > 0 ? $"{ramGb} GB" : "the available memory";
                    if (ramLevel >= 5)
                        lines.Add($"With {ramText} of RAM, you can work on heavy projects (4K video, complex 3D) without saturation.");
                    else if (ramLevel >= 4)
                        lines.Add($"{ramText} is enough for HD editing and photo retouching. For 4K video or complex 3D modelling, you may find it a bit tight.");
                    else if (ramLevel >= 3)
                        lines.Add("Memory is a bit limited for professional creative work : large projects may saturate the RAM.");
                    else
                        lines.Add("Memory is insufficient for professional creative work. Premiere, Blender and Photoshop typically need at least 16 GB to work comfortably.");

                    // As in gaming, an integrated GPU always lands in the last branch, so its
                    // exports are described as CPU-only.
                    if (gpuLevel >= 4 && !integratedGpu)
                        lines.Add("The graphics card accelerates video exports and 3D renders via CUDA or OpenCL : a real time saver.");
                    else if (gpuLevel >= 3 && !integratedGpu)
                        lines.Add("The graphics card can help accelerate exports, even if it's not a high-end card.");
                    else
                        lines.Add("Without a dedicated graphics card, video exports and 3D renders will rely entirely on the processor.");

                    if (storageLevel >= 4)
                        lines.Add("The fast storage is ideal for creative work : heavy projects open quickly and video scrubbing is smooth.");
                    else if (storageLevel >= 3)
                        lines.Add("The SSD allows projects to open quickly.");
                    else if (!hasSsd)
                        lines.Add("Note: the hard drive is a serious bottleneck for creative work. Large source files (RAW video, 3D textures) will be very slow to load.");

                    // The application-specific remarks below read VRAM directly in gigabytes
                    // rather than the GPU benchmark level.
                    int vramGb = sysInfo.VramGb;
                    // At most one editor remark is added even when both editors are installed.
                    if (apps.HasPremiere || apps.HasDavinci)
                    {
                        // Premiere Pro takes precedence: if both are detected, the sentence names
                        // Premiere Pro.
                        string editor = apps.HasPremiere ? "Premiere Pro" : "DaVinci Resolve";
                        if (vramGb >= 12)
                            lines.Add($"{editor} detected: your GPU with {vramGb} GB VRAM handles 4K editing with effects and HDR without issue.");
                        else if (vramGb >= 8)
                            lines.Add($"{editor} detected: your GPU with 8 GB VRAM handles standard 4K editing. For HDR or complex multi-track sequences, you may hit limits.");
                        else if (vramGb >= 4)
                            lines.Add($"{editor} detected: with {vramGb} GB VRAM, target 1080p : 4K with effects will regularly cap GPU memory.");
                        else
                            lines.Add($"{editor} detected: without a solid dedicated GPU, encoding and playback will run on the CPU : slow exports and stuttering 4K timelines.");
                    }

                    // One 3D remark covers Blender, Cinema 4D and Maya together; VRAM of zero or
                    // less reads as "your current VRAM".
                    if (apps.HasBlender || apps.HasCinema4D || apps.HasMaya)
                    {
                        if (vramGb >= 12)
                            lines.Add($"3D software detected (Blender / Cinema 4D / Maya): your {vramGb} GB VRAM allows smooth CUDA renders on complex scenes.");
                        else if (vramGb >= 8)
                            lines.Add("3D software detected: 8 GB VRAM = OK for medium scenes. Heavy textures or high-density sculpts will saturate GPU memory.");
                        else
                            lines.Add("3D software detected: with " + (vramGb > 0 ? $"{vramGb} GB" : "your current VRAM") + ", complex scenes won't fit in GPU memory : fall back to CPU rendering (slower) or simplify scenes.");
                    }

                    // This check uses raw gigabytes, not the RAM level: for example 24 GB passes
                    // >= 16 but fails >= 32 and gets the 16 GB sentence.
                    if (apps.HasPhotoshop || apps.HasLightroom)
                    {
                        if (ramGb >= 32)
                            lines.Add($"Photoshop / Lightroom detected: {ramGb} GB RAM = full comfort even on 50+ MP RAW files.");
                        else if (ramGb >= 16)
                            lines.Add("Photoshop / Lightroom detected: 16 GB RAM is fine for most cases. On very heavy multi-layer compositions, you may feel slowdowns.");
                        else
                            lines.Add("Photoshop / Lightroom detected: with less than 16 GB RAM, large RAW files and complex compositions will lag noticeably.");
                    }

                    // The IDE ending needs both CPU and RAM at level 4 or more for
                    // "well-equipped"; otherwise only the CPU level decides between the two weaker
                    // endings.
                    if (apps.HasVisualStudio || apps.HasJetBrains)
                    {
                        lines.Add("Development IDE detected (Visual Studio / JetBrains): for compilation and indexing, what matters is multi-core CPU + RAM. Your PC is "
                            + (cpuLevel >= 4 && ramLevel >= 4 ? "well-equipped for this."
                                : cpuLevel >= 3 ? "decent, but large projects will compile slowly."
                                : "limited : stick to small projects."));
                    }

                    // The ending depends on the pro score: 70 or more gives "handles it well", so
                    // a score of 69 gets the struggle warning.
                    if (apps.HasUnity || apps.HasUnreal)
                    {
                        lines.Add("Game engine detected (Unity / Unreal): this is the most demanding use case across all components : CPU for compilation, GPU for viewport, RAM for assets. "
                            + (score >= 70 ? "Your PC handles it well."
                                : "Your PC will struggle on large projects : target simple scenes or prepare for long load times."));
                    }

                    // The CAD ending uses only gpuLevel and does not check for an integrated GPU.
                    if (apps.HasAutoCad || apps.HasSolidWorks)
                    {
                        lines.Add("CAD detected (AutoCAD / SolidWorks): these tools prefer pro GPUs (Quadro) but work fine on gaming GPUs. Your GPU "
                            + (gpuLevel >= 4 ? "handles common models effortlessly."
                                : gpuLevel >= 3 ? "will do fine on medium assemblies, but struggle on very large ones."
                                : "is limited : complex assemblies will slow down navigation."));
                    }
                    break;
                }
                default:
                    // An unknown key still returns a one-line list, so callers always get at least
                    // one sentence.
                    lines.Add("Analysis not available for this usage type.");
                    break;
            }

            // The list is returned in the order the sentences were added, overall verdict first.
            return lines;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // The base call runs first; then the native handle exists and restoring the saved
            // placement can change Left, Top, size and WindowState.
            base.OnSourceInitialized(e);
            // La fenêtre a désormais un HWND : on peut restaurer la dernière
            // position/taille utilisateur (HKCU\Software\DiagHub).
            RestoreWindowPlacement();
            // Runs after placement is restored, in the same source-initialized step.
            LoadCaptureDir();
        }

        private void SaveWindowPlacement()
        {
            // Every registry or conversion error is swallowed, so saving placement never throws;
            // at worst nothing is written.
            try
            {
                // A minimized window writes nothing, so the last normal or maximized placement is
                // kept.
                if (WindowState == WindowState.Minimized) return;

                // The state is stored as 2 for maximized and 0 otherwise; RestoreWindowPlacement
                // treats any value other than 2 as normal.
                int savedState = WindowState == WindowState.Maximized ? 2 : 0;
                // Taille/position en mode fenêtré (RestoreBounds si la fenêtre est maximisée).
                Rect rb = savedState == 2 ? RestoreBounds : new Rect(Left, Top, Width, Height);
                // Bounds count as valid only if the rectangle is non-empty, at least 1×1 and free
                // of NaN in every coordinate.
                bool boundsValid = !rb.IsEmpty && rb.Width >= 1 && rb.Height >= 1
                                   && !double.IsNaN(rb.Left) && !double.IsNaN(rb.Top)
                                   && !double.IsNaN(rb.Width) && !double.IsNaN(rb.Height);
                // A normal window with invalid bounds writes nothing, while a maximized window
                // with invalid bounds still saves its state without coordinates.
                if (!boundsValid && savedState != 2) return;

                // CreateSubKey opens the key or creates it, and the using declaration closes the
                // key when the method returns.
                using var rkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(WinPlacementKey);
                if (rkey == null) return;
                // The state is written before the bounds, so a maximized window with unusable
                // bounds still restores as maximized next time.
                rkey.SetValue(RegWinState, savedState, Microsoft.Win32.RegistryValueKind.DWord);
                // The four coordinates are rounded to whole pixels and stored as DWORDs; for
                // example a Left of 100.6 is saved as 101.
                if (boundsValid)
                {
                    rkey.SetValue(RegWinLeft, (int)Math.Round(rb.Left), Microsoft.Win32.RegistryValueKind.DWord);
                    rkey.SetValue(RegWinTop, (int)Math.Round(rb.Top), Microsoft.Win32.RegistryValueKind.DWord);
                    rkey.SetValue(RegWinWidth, (int)Math.Round(rb.Width), Microsoft.Win32.RegistryValueKind.DWord);
                    rkey.SetValue(RegWinHeight, (int)Math.Round(rb.Height), Microsoft.Win32.RegistryValueKind.DWord);
                }
            }
            catch { }
        }

        // Sans placement enregistré -> WindowState: maximized. Sinon rétablit position/taille/état.
        private void RestoreWindowPlacement()
        {
            // Any failure, for example a value that Convert.ToInt32 cannot read, is swallowed and
            // leaves the window with whatever was set before the error.
            try
            {
                // With no saved key, the window starts maximized.
                using var rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(WinPlacementKey);
                if (rkey == null)
                {
                    WindowState = WindowState.Maximized;
                    return;
                }

                // A key without the state value is treated like no saved placement at all: the
                // window is maximized.
                object? s = rkey.GetValue(RegWinState);
                if (s == null)
                {
                    WindowState = WindowState.Maximized;
                    return;
                }

                // The state is applied only at the very end, after any bounds have been set, so a
                // maximized window also gets its normal-size bounds for when it is restored down.
                int savedState = Convert.ToInt32(s);
                object? lObj = rkey.GetValue(RegWinLeft);
                object? tObj = rkey.GetValue(RegWinTop);
                object? wObj = rkey.GetValue(RegWinWidth);
                object? hObj = rkey.GetValue(RegWinHeight);

                // Bounds are applied only when all four values are present; if any is missing,
                // only the state is restored.
                if (lObj != null && tObj != null && wObj != null && hObj != null)
                {
                    // The stored integers are converted to double because WPF window coordinates
                    // are doubles.
                    double l = Convert.ToInt32(lObj);
                    double t = Convert.ToInt32(tObj);
                    double w = Convert.ToInt32(wObj);
                    double h = Convert.ToInt32(hObj);

                    // Écran virtuel (ensemble des moniteurs).
                    Rect vs = new Rect(
                        System.Windows.SystemParameters.VirtualScreenLeft,
                        System.Windows.SystemParameters.VirtualScreenTop,
                        System.Windows.SystemParameters.VirtualScreenWidth,
                        System.Windows.SystemParameters.VirtualScreenHeight);

                    // Clamp de la taille à l'écran virtuel, sans descendre sous MinWidth/MinHeight.
                    w = Math.Max(MinWidth, Math.Min(w, vs.Width));
                    // Each dimension is first capped to the virtual screen, then raised to the
                    // minimum size; for example a saved width of 3000 on a 1920-wide virtual
                    // screen becomes 1920, unless MinWidth is larger.
                    h = Math.Max(MinHeight, Math.Min(h, vs.Height));
                    // The offscreen test below uses this clamped rectangle, so it checks the size
                    // the window will actually get.
                    Rect savedRect = new Rect(l, t, w, h);

                    // Offscreen check : si moins de 40 px du rect restent dans le virtual screen, fallback
                    // sur le monitor primaire WorkArea (centre la fenêtre dedans).
                    bool offscreen = savedRect.Left >= vs.Right - 40
                                  || savedRect.Right <= vs.Left + 40
                                  || savedRect.Top >= vs.Bottom - 40
                                  || savedRect.Bottom <= vs.Top + 40;
                    // The window counts as offscreen when less than 40 pixels of it overlap the
                    // virtual screen on any side; for example with a virtual screen from 0 to
                    // 1920, a saved Left of 1900 is past 1880 and triggers the fallback.
                    if (offscreen)
                    {
                        // The window keeps its clamped size and is centered in the primary work
                        // area; for example a 1200-wide window in a 1920-wide work area starting
                        // at 0 gets Left = (1920 − 1200) / 2 = 360.
                        Rect primary = System.Windows.SystemParameters.WorkArea;
                        l = primary.Left + (primary.Width - w) / 2;
                        t = primary.Top + (primary.Height - h) / 2;
                    }

                    // Bypasse WindowStartupLocation (override Left/Top explicite).
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    // WindowStartupLocation is set to Manual just above, so these explicit values
                    // are used instead of the startup location rule.
                    Left = l;
                    Top = t;
                    Width = w;
                    Height = h;
                }

                // Any saved state other than 2 restores a normal window.
                WindowState = (savedState == 2) ? WindowState.Maximized : WindowState.Normal;
            }
            catch { }
        }

        /// <summary>
        /// Per-mode scan-complete gate.
        /// </summary>
        private bool _scanComplete
        {
            // Returns the flag of the current view mode: "prebuy" reads the pre-buy flag, and
            // every other mode reads the health flag.
            get { return _viewMode == "prebuy" ? _scanCompletePrebuy : _scanCompleteHealth; }
        }

        public MainWindow()
        {
            // InitializeComponent and InitializeLayout must run first, because the builders and
            // handlers below use the named elements InitializeLayout creates and PlaceLayout places.
            InitializeComponent();
            // InitializeLayout comes before PlaceLayout, because PlaceLayout places elements that
            // InitializeLayout creates.
            InitializeLayout();
            PlaceLayout();
            // Session, crash logging, the show-signal listener, legacy-data cleanup and the
            // post-update check are started here, during construction, before any timer or handler
            // is attached.
            Services.SessionContext.Initialize();
            InstallCrashLogger();
            StartShowSignalListener();
            Services.SystemInfoService.CleanupLegacyData();
            // The warm-up runs on a thread-pool thread and is not awaited, so the constructor
            // carries on without waiting for it.
            Task.Run(() => { Services.LiveSnapshotService.WarmUp(); });
            CheckPostUpdate();

            // The session start time is recorded before the clock timer starts.
            _sessionStart = DateTime.Now;
            // The timer fires every second on the UI dispatcher, so its Tick handler can set text
            // on controls directly.
            _sessionTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _sessionTimer.Tick += SessionTimer_Tick;
            _sessionTimer.Start();

            // Read before the columns are built: desktops get no battery card (RightKeys).
            _isDesktop = Services.FormFactorService.IsDesktop();
            // The sphere, module columns and more-menu are built after the layout and after
            // _isDesktop is read.
            BuildSphere();
            BuildModuleColumns();
            BuildMoreMenu();

            // On close, the security scan, the updates scan and the install work are each
            // disposed, in that order.
            Closed += (s, e) =>
            {
                DisposeSecurityScanOnExit();
                DisposeUpdatesScanOnExit();
                DisposeInstallOnExit();
            };

            // Everything here waits until the window is loaded and laid out, so the responsive
            // layout is applied before the intro and the scan start.
            Loaded += (s, e) =>
            {
                ApplyResponsiveLayout();
                StartIntroAndScan();
                // Clicking the backdrop behind the usage verdict closes it, just like Escape does.
                UsageVerdictBackdrop.MouseLeftButtonUp += (bs, be) => HideUsageVerdict();
                Services.AdviceService.EnsureLoadedAsync();
                InitDevPreview();
                InitLayoutDump();
                CheckAppUpdateAsync();
                LoadTopRatingAsync();
                StartDashStarWobble();
            };

            // Print Screen is handled on key up, and F12 on key down just below; both export a
            // screenshot and mark the key as handled.
            PreviewKeyUp += (s, e) =>
            {
                // Key.Snapshot is the Print Screen key.
                if (e.Key == Key.Snapshot)
                {
                    ExportScreenshot();
                    e.Handled = true;
                }
            };

            // Échap ferme l'élément ouvert le plus au premier plan.
            PreviewKeyDown += (s, e) =>
            {
                // F12 returns before the Escape checks, so it never closes an overlay.
                if (e.Key == Key.F12)
                {
                    ExportScreenshot();
                    e.Handled = true;
                    return;
                }
                // Every key other than Escape and F12 is left for other handlers.
                if (e.Key != Key.Escape) return;

                // The checks run from the most foreground element down, and each one that matches
                // closes only that element, marks the key handled and returns, so one Escape press
                // closes one layer.
                if (_captureGuideOverlay != null && _captureGuideOverlay.Visibility == Visibility.Visible)
                {
                    HideCaptureGuide();
                    e.Handled = true;
                    return;
                }
                if (_advTutoOverlay != null && _advTutoOverlay.Visibility == Visibility.Visible)
                {
                    HideAdvToolsTuto();
                    e.Handled = true;
                    return;
                }
                if (_optimizeOverlay != null && _optimizeOverlay.Visibility == Visibility.Visible)
                {
                    HideOptimizeFlow();
                    e.Handled = true;
                    return;
                }
                if (FeedbackOverlay.Visibility == Visibility.Visible)
                {
                    HideFeedbackOverlay();
                    e.Handled = true;
                    return;
                }
                if (ChangelogOverlay.Visibility == Visibility.Visible)
                {
                    HideChangelogOverlay();
                    e.Handled = true;
                    return;
                }
                if (TutorialOverlay.Visibility == Visibility.Visible)
                {
                    HideTutorial(true);
                    e.Handled = true;
                    return;
                }
                // In the advanced tools overlay, Escape first goes back from a tool's detail view
                // to the list; only a second press closes the overlay.
                if (AdvancedToolsOverlay.Visibility == Visibility.Visible)
                {
                    if (AdvToolsDetailView.Visibility == Visibility.Visible)
                        ShowToolList();
                    else
                        CloseAdvancedTools();
                    e.Handled = true;
                    return;
                }
                if (StorageOverlay.Visibility == Visibility.Visible)
                {
                    CloseStorageVisualizer();
                    e.Handled = true;
                    return;
                }
                if (TipsOverlay.Visibility == Visibility.Visible)
                {
                    HideTipsPage();
                    e.Handled = true;
                    return;
                }
                if (InfoOverlay.Visibility == Visibility.Visible)
                {
                    // The close button's click handler is called directly with null sender and
                    // arguments.
                    BtnCloseInfo_Click(null, null);
                    e.Handled = true;
                    return;
                }
                // The symptom modal and the usage verdict are tracked by boolean fields instead of
                // a control's Visibility.
                if (_symptomModalVisible)
                {
                    HideSymptomResultModal();
                    e.Handled = true;
                    return;
                }
                if (_usageVerdictOpen)
                {
                    HideUsageVerdict();
                    e.Handled = true;
                    return;
                }
                if (DetailPanel.Visibility == Visibility.Visible)
                {
                    HideDetailPanel();
                    e.Handled = true;
                    return;
                }
                if (SymptomsPanel.Visibility == Visibility.Visible)
                {
                    HideSymptomsPanel();
                    e.Handled = true;
                    return;
                }
                if (MoreMenuPanel.Visibility == Visibility.Visible)
                {
                    MoreMenuPanel.Visibility = Visibility.Collapsed;
                    e.Handled = true;
                    return;
                }
                // The glossary is checked last, so it closes only when nothing above it is open;
                // if nothing at all is open, the key stays unhandled.
                if (GlossaryOverlay.Visibility == Visibility.Visible)
                {
                    // When TryGlossaryEscapeBack returns true, Escape has only stepped back inside
                    // the glossary and the page stays open.
                    if (TryGlossaryEscapeBack())
                    {
                        e.Handled = true;
                        return;
                    }
                    HideGlossaryPage();
                    e.Handled = true;
                }
            };
        }

        private void SessionTimer_Tick(object sender, EventArgs e)
        {
            // The clock shows hours and minutes only, so although the timer fires every second the
            // text changes once a minute; the rest of the text is fixed.
            BottomRight.Text = $"{DateTime.Now:HH:mm} · LOCAL · COR·0x4A";
        }

        /// <summary>
        /// Starts empty, meaning no glossary search text.
        /// </summary>
        private string _glossarySearchText = "";
        /// <summary>
        /// Read-only reference: the list itself is never replaced, only its contents can change.
        /// </summary>
        private readonly System.Collections.Generic.List<string> _glossaryRecentTerms = new();

        /// <summary>
        /// Until a scan time is stored, this holds DateTime.MinValue, which is earlier than any
        /// real time.
        /// </summary>
        private System.DateTime _lastScanTime = System.DateTime.MinValue;
        /// <summary>
        /// These dictionaries share one string key per module and each holds one kind of visual for
        /// its module card, so a module's card, labels, pips, brackets and grade shapes are looked
        /// up by the same key.
        /// </summary>
        private readonly Dictionary<string, Border> _moduleCardBorders = new();
        private readonly Dictionary<string, Border> _moduleIconBoxes = new();
        private readonly Dictionary<string, TextBlock> _moduleValueLabels = new();
        private readonly Dictionary<string, TextBlock> _moduleStateLabels = new();
        private readonly Dictionary<string, Ellipse> _moduleStatePips = new();
        private readonly Dictionary<string, Border[]> _moduleCornerBrackets = new();
        private readonly Dictionary<string, System.Windows.Shapes.Path> _moduleGradeFills = new();
        private readonly Dictionary<string, System.Windows.Shapes.Path> _moduleGradeStrokes = new();
        private readonly Dictionary<string, TextBlock> _moduleGradeLabels = new();
        /// <summary>
        /// Holds the data object for each module under the same key as its visuals.
        /// </summary>
        private readonly Dictionary<string, ModuleData> _moduleData = new();
        private System.Collections.Generic.List<Models.PcGroup> _historyGroups = new();
        private string _historySortKey = "date";
        /// <summary>
        /// Scan progress starts in the Idle state.
        /// </summary>
        private Models.ScanProgress _scanProgress = new() { State = Models.ScanState.Idle };
        private readonly System.Collections.Generic.List<Ellipse> _coronaRings = new();
        /// <summary>
        /// Not read-only, unlike most lists here, so the whole list can be swapped for a new one.
        /// </summary>
        private System.Collections.Generic.List<Action> _deferredAnimations = new();

        // ===== Storage Visualizer =====
        private readonly System.Collections.Generic.Stack<Services.StorageScanner.FolderNode>
            _storageBreadcrumb = new();

        // ===== Multi-langue : "fr" par défaut. =====
        private string _lang = "fr";

        // ===== Système Symptômes : ensemble des symptômes actifs + contrôles dynamiques =====
        private readonly HashSet<string> _activeSymptoms = new();
        /// <summary>
        /// Symptom navigation chips and diagnostic texts are keyed by string; the active symptoms
        /// set above holds each key at most once.
        /// </summary>
        private readonly Dictionary<string, Border> _navChips = new();
        private readonly System.Collections.Generic.List<UIElement> _focusedDiagSweeps = new();
        private readonly System.Collections.Generic.List<Border> _focusedDiagClippedCards = new();
        /// <summary>
        /// Diagnostic text per symptom, keyed by a string.
        /// </summary>
        private readonly Dictionary<string, string> _symptomDiag = new();

        // ===== Panneau "Procs" (processus live) =====
        private System.Collections.Generic.Dictionary<int, ProcessRowVisuals> _processRows = new();
        private string _processSearchFilter = "";
        /// <summary>
        /// The process list starts sorted by "cpu" in descending order.
        /// </summary>
        private string _processSortBy = "cpu";
        /// <summary>
        /// True means descending order.
        /// </summary>
        private bool _processSortDesc = true;

        // ===== Capteurs (données live) =====
        private DiagHubv2.Services.SensorsLiveData _sensorsLiveData = new();

        // ===== Windows Update — état d'install + scan =====
        internal string _updatesInstallMessage = "";
        internal int _updatesInstallPercent = -1; // -1 = pas de %, 0-100 = stage en cours.
        /// <summary>
        /// The updates scan tracks its progress apart from the main scan and also starts Idle.
        /// </summary>
        private Models.ScanProgress _updatesScanProgress = new() { State = Models.ScanState.Idle };

        // ---- Données ----
        private Models.SystemInfo _sysInfo = new();
        private Models.BatteryInfo _batteryInfo = new();
        private List<Models.StartupEntry> _startupEntries = new();
        private List<Models.DiagnosticResult> _diagnosticResults = new();
        private Models.DriverResult _driverResult = new();
        private Models.SecurityInfo _securityInfo = new();
        /// <summary>
        /// An empty string means no report path has been stored yet.
        /// </summary>
        private string _lastReportPath = "";

        private readonly List<Models.SymptomAnalysisResult> _symptomResults = new();
        /// <summary>
        /// -1 is below any real symptom count.
        /// </summary>
        private int _lastReportSymptomCount = -1;

        // ===== Scenarios =====
        private string _scenario = "green";

        /// <summary>
        /// The default view mode is "simple"; _scanComplete reads the pre-buy flag only when this
        /// is "prebuy".
        /// </summary>
        private string _viewMode = "simple";

        // Responsive : largeur des cartes diagnostic.
        private int _responsiveCardWidth = 290;
    }
}

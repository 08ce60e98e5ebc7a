/*
 * Builds the window's whole element tree in code. InitializeLayout creates every element the
 * fields name and attaches the event handlers. PlaceLayout then sets sizes, text and brushes,
 * nests the elements and adds them all to RootGrid, which becomes the window's content.
 * InitializeLayout must run first, because PlaceLayout reads every field it sets. Three static
 * helpers do the nesting: PlaceIn stacks children in order, PlaceInRow builds a centred horizontal
 * row with side spacing, and PlaceInDock splits a DockPanel into top, bottom and fill parts. The
 * rest of the class shows, hides and fills these elements through the fields.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using MessageBox = System.Windows.MessageBox;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Script.Serialization;
using System.ServiceProcess;
using Microsoft.Win32;

namespace DiagHubv2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each field is null until InitializeLayout assigns it, and it has no parent until
        /// PlaceLayout places it, so code that reads these before both have run finds null or a
        /// detached element.
        /// </summary>
        internal Grid RootGrid;
        /// <summary>
        /// RootGrid uses this scale as its LayoutTransform; its ScaleX and ScaleY start at 1, so
        /// the layout stays unscaled until they change.
        /// </summary>
        internal ScaleTransform RootScale;
        internal Border AmbientGlowTop;
        internal Border AmbientGlowBottom;
        internal Grid TopChrome;
        internal Border BrandEasterEgg;
        internal TextBlock BrandLabel;
        internal Button BtnProtection;
        internal System.Windows.Shapes.Path ProtectionPip;
        /// <summary>
        /// PlaceLayout sets this effect on ProtectionPip; as a field, its properties can be changed
        /// on the live effect without replacing it.
        /// </summary>
        internal DropShadowEffect ProtectionPipGlow;
        internal TextBlock ProtectionLabelKey;
        internal TextBlock ProtectionLabelValue;
        internal Button BtnChangelogPill;
        internal TextBlock BtnChangelogPillLabel;
        internal Border ProtectionDivider;
        internal Button BtnSignaler;
        internal TextBlock BtnSignalerLabel;
        internal Button BtnRateStar;
        /// <summary>
        /// The star glyph inside BtnRateStar uses this rotation, pivoting on the glyph's centre;
        /// its Angle starts at 0.
        /// </summary>
        internal RotateTransform DashStarRotate;
        internal TextBlock MetaScanLabel;
        internal TextBlock MetaLastScan;
        internal Border TopRatingPill;
        internal TextBlock TopRatingValue;
        internal TextBlock TopRatingCount;
        internal Button LangFRBtn;
        internal Button LangENBtn;
        internal Button BtnMore;
        internal Button BtnMinimize;
        internal Button BtnMaximize;
        internal Button BtnClose;
        internal Grid MainStage;
        internal StackPanel LeftColumn;
        internal StackPanel VerdictStack;
        internal Border ComponentsCard;
        internal StackPanel ComponentsCardBadges;
        internal TextBlock ComponentsCardChevron;
        internal Border ComponentsExpandedPanel;
        internal StackPanel ComponentsExpandedContent;
        internal StackPanel VerdictArea;
        internal TextBlock VerdictText;
        internal TextBlock VerdictSubText;
        internal TextBlock SphereClickHint;
        internal StackPanel ComprendreBlock;
        internal Border ModeSegmentBorder;
        internal Button BtnModeSimple;
        internal Ellipse BtnModeSimpleDot;
        internal TextBlock BtnModeSimpleLabel;
        internal Button BtnModePrebuy;
        internal Ellipse BtnModePrebuyDot;
        internal TextBlock BtnModePrebuyLabel;
        internal StackPanel ModulesHeader;
        internal TextBlock ModulesHeaderText;
        internal StackPanel RightColumn;
        internal Grid SubSphereBar;
        internal StackPanel SubSphereButtons;
        internal Button BtnOptimizePc;
        internal Button BtnLaunchAnalysis;
        internal TextBlock BtnLaunchLabel;
        internal Button BtnSphereRescanCaption;
        /// <summary>
        /// A Run is an inline piece of text, not a UIElement; PlaceLayout wraps it in a TextBlock
        /// that becomes BtnSphereRescanCaption's content, so changing its Text changes the caption.
        /// </summary>
        internal Run SphereRescanCaptionLabel;
        internal Button BtnPowerReport;
        internal Button BtnSignalerBottom;
        internal TextBlock BtnSignalerBottomLabel;
        internal Border SymptomsNavBar;
        internal TextBlock SymptomsNavTitle;
        internal StackPanel SymptomsNavChips;
        internal Grid UsageVerdictOverlay;
        internal System.Windows.Shapes.Rectangle UsageVerdictBackdrop;
        internal Border UsageVerdictCard;
        internal Viewbox SphereViewbox;
        internal Canvas SphereCanvas;
        internal Ellipse SphereHitArea;
        internal Border PerfLegend;
        internal TextBlock SphereIdleHint;
        internal Border PowerReportOverlay;
        internal Button BtnPowerReportExport;
        internal TextBlock BtnPowerReportExportLabel;
        internal Button BtnPowerReportClose;
        internal ScrollViewer PowerReportScroll;
        internal StackPanel PowerReportBody;
        internal Grid BottomChrome;
        internal Button BtnAbout;
        internal TextBlock BottomLeft;
        internal TextBlock BottomRight;
        internal Button BtnSymptoms;
        internal TextBlock BtnSymptomsLabel;
        internal Border DetailBackdrop;
        internal Border DetailPanel;
        /// <summary>
        /// A brush, not an element: PlaceLayout sets it as DetailPanel's BorderBrush, so changing
        /// its Color recolours that border without touching the panel. No colour is set here, so it
        /// starts transparent.
        /// </summary>
        internal SolidColorBrush DetailPanelBorder;
        internal ScrollViewer DetailScroll;
        internal StackPanel DetailContent;
        internal Border DetailTechFooter;
        internal StackPanel DetailTechContent;
        internal Border SymptomsBackdrop;
        internal Border SymptomsPanel;
        internal StackPanel SymptomsHeader;
        internal StackPanel SymptomsContent;
        internal StackPanel SymptomsFooter;
        internal Border MoreMenuPanel;
        internal StackPanel MoreMenuContent;
        internal Border InfoOverlay;
        internal StackPanel InfoDetails;
        internal Button BtnCloseInfo;
        internal Grid AdvancedToolsOverlay;
        internal Border AdvancedToolsPanel;
        internal Button BtnAdvBack;
        internal TextBlock AdvToolsHeaderTitle;
        internal TextBlock AdvToolsSubtitle;
        internal Button BtnAdvToolsHelp;
        internal Button BtnCloseAdvTools;
        internal Grid AdvToolsListView;
        internal ScrollViewer AdvToolsDetailView;
        internal Grid AdvToolsBody;
        internal Border StorageOverlay;
        internal Button BtnStorageBack;
        internal StackPanel StorageBreadcrumb;
        internal TextBlock StorageHeaderTotal;
        internal TextBlock StorageHeaderStats;
        internal TextBlock StorageHeaderDrive;
        internal Button BtnCloseStorage;
        internal Grid StorageBodyHost;
        internal StackPanel StorageScanProgress;
        internal TextBlock StorageScanRootLabel;
        internal TextBlock StorageScanCounter;
        internal Grid StorageBodyContent;
        internal Canvas StorageTreemap;
        internal WrapPanel StorageLegend;
        internal TextBox StorageSearchBox;
        internal TextBlock StorageSearchPlaceholder;
        internal Button BtnStorageSearchClear;
        internal TreeView StorageTreeView;
        internal ScrollViewer StorageSearchResultsScroll;
        internal StackPanel StorageSearchResults;
        internal Button BtnStorageClean;
        internal Button BtnStorageRecycle;
        internal Button BtnStorageRescan;
        internal TextBlock StorageActionToast;
        internal Grid ChangelogOverlay;
        internal TextBlock ChangelogHeaderTitle;
        internal TextBlock ChangelogSubtitle;
        internal Button BtnCloseChangelog;
        internal StackPanel ChangelogContent;
        internal Canvas ChangelogHintCanvas;
        internal Grid PcHistoryOverlay;
        internal Grid PcHistoryContent;
        internal Grid GlossaryOverlay;
        internal Border GlossaryBackdrop;
        internal Grid GlossaryContent;
        internal Grid TipsOverlay;
        internal Border TipsBackdrop;
        internal Grid TipsContent;
        internal Grid FeedbackOverlay;
        internal Border FeedbackOverlayPanel;
        internal TextBlock FeedbackThankYou;
        internal TextBlock FeedbackHeaderTitle;
        internal TextBlock FeedbackSubtitle;
        internal Button BtnCloseFeedback;
        internal ComboBox FeedbackZoneCombo;
        internal TextBlock FeedbackTextLabel;
        internal TextBox FeedbackTextBox;
        internal TextBlock FeedbackCharCount;
        internal Button BtnFeedbackAttachImage;
        internal TextBlock FeedbackImagePath;
        internal Button BtnFeedbackRemoveImage;
        internal TextBlock FeedbackCaptureHint;
        internal TextBlock FeedbackEmailLabel;
        internal TextBox FeedbackEmailBox;
        internal TextBlock FeedbackStatus;
        internal Button BtnFeedbackCancel;
        internal Button BtnFeedbackSend;
        internal Grid CaptureCoachLayer;
        internal Grid TutorialOverlay;
        internal Border TutorialBackdrop;
        internal Grid TutorialHighlightLayer;
        internal Border TutorialWelcomeBubble;
        internal StackPanel TutorialWelcomeContent;
        internal Border TutorialContextBubble;
        internal StackPanel TutorialContextContent;
        internal Canvas TutorialGuideCanvas;
        internal Border TutorialIntro;
        internal StackPanel TutorialIntroContent;
        internal Border TutorialModal;
        internal StackPanel TutorialModalHeader;
        internal StackPanel TutorialModalBody;
        internal Grid TutorialModalFooter;
        internal Border ExportToast;
        internal TextBlock ExportToastText;
        internal Grid IntroOverlay;
        internal Canvas IntroCanvas;
        internal StackPanel IntroTextPanel;
        internal TextBlock IntroTitle;
        internal TextBlock IntroSub;
        internal Border IntroProgress;
        internal Border IntroProgressFill;
        internal Grid UpdateOverlay;
        internal TextBlock UpdateVersionText;
        internal TextBlock UpdateSizeText;
        internal Grid UpdateButtonsPanel;
        internal Button BtnUpdateInstall;
        internal Button BtnUpdateLater;
        internal ProgressBar UpdateProgressBar;
        internal TextBlock UpdateProgressText;

        /// <summary>
        /// Creates the elements and attaches handlers, but does no nesting, sizing or styling,
        /// which is PlaceLayout's work. A second call would replace every element and subscribe the
        /// three window handlers again, so each of those window events would then run its handler
        /// twice.
        /// </summary>
        private void InitializeLayout()
        {
            StateChanged += Window_StateChanged;
            SizeChanged += Window_SizeChanged;
            MouseLeftButtonDown += Window_MouseLeftButtonDown;

            RootGrid = new Grid();
            RootScale = new ScaleTransform();
            AmbientGlowTop = new Border();
            AmbientGlowBottom = new Border();
            TopChrome = new Grid();

            BrandEasterEgg = new Border();
            // Preview events tunnel from the root down, so the border sees the press and release
            // before BrandLabel, its child, which is what the pointer is actually over.
            BrandEasterEgg.PreviewMouseLeftButtonDown += BrandEasterEgg_MouseDown;
            BrandEasterEgg.PreviewMouseLeftButtonUp += BrandEasterEgg_MouseUp;
            BrandEasterEgg.MouseLeave += BrandEasterEgg_MouseLeave;
            BrandLabel = new TextBlock();

            BtnProtection = new Button();
            BtnProtection.Click += BtnProtection_Click;
            ProtectionPip = new System.Windows.Shapes.Path();
            ProtectionPipGlow = new DropShadowEffect();
            ProtectionLabelKey = new TextBlock();
            ProtectionLabelValue = new TextBlock();

            BtnChangelogPill = new Button();
            BtnChangelogPill.Click += BtnChangelogPill_Click;
            BtnChangelogPillLabel = new TextBlock();
            ProtectionDivider = new Border();

            BtnSignaler = new Button();
            BtnSignaler.Click += BtnSignaler_Click;
            BtnSignalerLabel = new TextBlock();

            BtnRateStar = new Button();
            BtnRateStar.Click += BtnRateStar_Click;
            DashStarRotate = new RotateTransform();
            MetaScanLabel = new TextBlock();
            MetaLastScan = new TextBlock();
            TopRatingPill = new Border();
            TopRatingValue = new TextBlock();
            TopRatingCount = new TextBlock();

            LangFRBtn = new Button();
            LangFRBtn.Click += LangFR_Click;
            LangENBtn = new Button();
            LangENBtn.Click += LangEN_Click;
            BtnMore = new Button();
            BtnMore.Click += BtnMore_Click;
            BtnMinimize = new Button();
            BtnMinimize.Click += BtnMinimize_Click;
            BtnMaximize = new Button();
            BtnMaximize.Click += BtnMaximize_Click;
            BtnClose = new Button();
            BtnClose.Click += BtnClose_Click;

            MainStage = new Grid();
            LeftColumn = new StackPanel();
            VerdictStack = new StackPanel();
            VerdictStack.SizeChanged += VerdictStack_SizeChanged;
            ComponentsCard = new Border();
            // A Border has no Click event, so a left-button release over the card stands in for
            // one.
            ComponentsCard.MouseLeftButtonUp += ComponentsCard_Click;
            ComponentsCardBadges = new StackPanel();
            ComponentsCardChevron = new TextBlock();
            ComponentsExpandedPanel = new Border();
            ComponentsExpandedContent = new StackPanel();
            VerdictArea = new StackPanel();
            VerdictText = new TextBlock();
            VerdictSubText = new TextBlock();
            SphereClickHint = new TextBlock();
            ComprendreBlock = new StackPanel();

            ModeSegmentBorder = new Border();
            BtnModeSimple = new Button();
            BtnModeSimple.Click += BtnModeSimple_Click;
            BtnModeSimpleDot = new Ellipse();
            BtnModeSimpleLabel = new TextBlock();
            BtnModePrebuy = new Button();
            BtnModePrebuy.Click += BtnModePrebuy_Click;
            BtnModePrebuyDot = new Ellipse();
            BtnModePrebuyLabel = new TextBlock();
            ModulesHeader = new StackPanel();
            ModulesHeaderText = new TextBlock();

            RightColumn = new StackPanel();
            SubSphereBar = new Grid();
            SubSphereBar.SizeChanged += SubSphereBar_SizeChanged;
            SubSphereButtons = new StackPanel();
            BtnOptimizePc = new Button();
            BtnOptimizePc.Click += BtnOptimizePc_Click;
            BtnLaunchAnalysis = new Button();
            BtnLaunchAnalysis.Click += BtnLaunchAnalysis_Click;
            BtnLaunchLabel = new TextBlock();
            BtnSphereRescanCaption = new Button();
            BtnSphereRescanCaption.Click += BtnSphereRescanCaption_Click;
            SphereRescanCaptionLabel = new Run();
            BtnPowerReport = new Button();
            BtnPowerReport.Click += BtnPowerReport_Click;
            BtnSignalerBottom = new Button();
            BtnSignalerBottom.Click += BtnSignalerBottom_Click;
            BtnSignalerBottomLabel = new TextBlock();

            SymptomsNavBar = new Border();
            // IsVisibleChanged fires when the bar's own Visibility changes and also when an
            // ancestor hides or shows it.
            SymptomsNavBar.IsVisibleChanged += SymptomsNavBar_VisChanged;
            SymptomsNavBar.SizeChanged += SymptomsNavBar_SizeChanged;
            SymptomsNavTitle = new TextBlock();
            SymptomsNavChips = new StackPanel();

            UsageVerdictOverlay = new Grid();
            UsageVerdictBackdrop = new System.Windows.Shapes.Rectangle();
            UsageVerdictCard = new Border();

            SphereViewbox = new Viewbox();
            SphereCanvas = new Canvas();
            SphereHitArea = new Ellipse();
            SphereHitArea.MouseEnter += SphereHitArea_MouseEnter;
            SphereHitArea.MouseLeave += SphereHitArea_MouseLeave;
            SphereHitArea.MouseLeftButtonUp += SphereHitArea_Click;
            PerfLegend = new Border();
            SphereIdleHint = new TextBlock();

            PowerReportOverlay = new Border();
            BtnPowerReportExport = new Button();
            BtnPowerReportExport.Click += BtnPowerReportExport_Click;
            BtnPowerReportExportLabel = new TextBlock();
            BtnPowerReportClose = new Button();
            BtnPowerReportClose.Click += BtnPowerReportClose_Click;
            PowerReportScroll = new ScrollViewer();
            PowerReportBody = new StackPanel();

            BottomChrome = new Grid();
            BtnAbout = new Button();
            BtnAbout.Click += BtnAbout_Click;
            BottomLeft = new TextBlock();
            BottomRight = new TextBlock();
            BtnSymptoms = new Button();
            BtnSymptoms.Click += BtnSymptoms_Click;
            BtnSymptomsLabel = new TextBlock();

            DetailBackdrop = new Border();
            // The backdrops react on the press (MouseLeftButtonDown), not on the release as
            // ComponentsCard and the sphere hit area do.
            DetailBackdrop.MouseLeftButtonDown += DetailBackdrop_Click;
            DetailPanel = new Border();
            DetailPanelBorder = new SolidColorBrush();
            DetailScroll = new ScrollViewer();
            DetailContent = new StackPanel();
            DetailTechFooter = new Border();
            DetailTechContent = new StackPanel();

            SymptomsBackdrop = new Border();
            SymptomsBackdrop.MouseLeftButtonDown += SymptomsBackdrop_Click;
            SymptomsPanel = new Border();
            SymptomsHeader = new StackPanel();
            SymptomsContent = new StackPanel();
            SymptomsFooter = new StackPanel();

            MoreMenuPanel = new Border();
            MoreMenuContent = new StackPanel();

            InfoOverlay = new Border();
            InfoDetails = new StackPanel();
            BtnCloseInfo = new Button();
            BtnCloseInfo.Click += BtnCloseInfo_Click;

            AdvancedToolsOverlay = new Grid();
            AdvancedToolsPanel = new Border();
            BtnAdvBack = new Button();
            BtnAdvBack.Click += BtnAdvBack_Click;
            AdvToolsHeaderTitle = new TextBlock();
            AdvToolsSubtitle = new TextBlock();
            BtnAdvToolsHelp = new Button();
            BtnAdvToolsHelp.Click += BtnAdvToolsHelp_Click;
            BtnCloseAdvTools = new Button();
            BtnCloseAdvTools.Click += BtnCloseAdvTools_Click;
            AdvToolsListView = new Grid();
            AdvToolsDetailView = new ScrollViewer();
            AdvToolsBody = new Grid();

            StorageOverlay = new Border();
            BtnStorageBack = new Button();
            BtnStorageBack.Click += BtnStorageBack_Click;
            StorageBreadcrumb = new StackPanel();
            StorageHeaderTotal = new TextBlock();
            StorageHeaderStats = new TextBlock();
            StorageHeaderDrive = new TextBlock();
            BtnCloseStorage = new Button();
            BtnCloseStorage.Click += BtnCloseStorage_Click;
            StorageBodyHost = new Grid();
            StorageScanProgress = new StackPanel();
            StorageScanRootLabel = new TextBlock();
            StorageScanCounter = new TextBlock();
            StorageBodyContent = new Grid();
            StorageTreemap = new Canvas();
            StorageLegend = new WrapPanel();
            StorageSearchBox = new TextBox();
            // TextChanged fires on every edit, including when code sets Text, such as clearing the
            // box.
            StorageSearchBox.TextChanged += StorageSearchBox_TextChanged;
            StorageSearchPlaceholder = new TextBlock();
            BtnStorageSearchClear = new Button();
            BtnStorageSearchClear.Click += BtnStorageSearchClear_Click;
            StorageTreeView = new TreeView();
            StorageSearchResultsScroll = new ScrollViewer();
            StorageSearchResults = new StackPanel();
            BtnStorageClean = new Button();
            BtnStorageClean.Click += BtnStorageClean_Click;
            BtnStorageRecycle = new Button();
            BtnStorageRecycle.Click += BtnStorageRecycle_Click;
            BtnStorageRescan = new Button();
            BtnStorageRescan.Click += BtnStorageRescan_Click;
            StorageActionToast = new TextBlock();

            ChangelogOverlay = new Grid();
            ChangelogHeaderTitle = new TextBlock();
            ChangelogSubtitle = new TextBlock();
            BtnCloseChangelog = new Button();
            BtnCloseChangelog.Click += BtnCloseChangelog_Click;
            ChangelogContent = new StackPanel();
            ChangelogHintCanvas = new Canvas();

            PcHistoryOverlay = new Grid();
            PcHistoryContent = new Grid();

            GlossaryOverlay = new Grid();
            GlossaryBackdrop = new Border();
            GlossaryBackdrop.MouseLeftButtonDown += GlossaryBackdrop_Click;
            GlossaryContent = new Grid();

            TipsOverlay = new Grid();
            TipsBackdrop = new Border();
            TipsBackdrop.MouseLeftButtonDown += TipsBackdrop_Click;
            TipsContent = new Grid();

            FeedbackOverlay = new Grid();
            FeedbackOverlayPanel = new Border();
            FeedbackThankYou = new TextBlock();
            FeedbackHeaderTitle = new TextBlock();
            FeedbackSubtitle = new TextBlock();
            BtnCloseFeedback = new Button();
            BtnCloseFeedback.Click += BtnCloseFeedback_Click;
            FeedbackZoneCombo = new ComboBox();
            FeedbackTextLabel = new TextBlock();
            FeedbackTextBox = new TextBox();
            FeedbackCharCount = new TextBlock();
            BtnFeedbackAttachImage = new Button();
            BtnFeedbackAttachImage.Click += BtnFeedbackAttachImage_Click;
            FeedbackImagePath = new TextBlock();
            BtnFeedbackRemoveImage = new Button();
            BtnFeedbackRemoveImage.Click += BtnFeedbackRemoveImage_Click;
            FeedbackCaptureHint = new TextBlock();
            FeedbackEmailLabel = new TextBlock();
            FeedbackEmailBox = new TextBox();
            FeedbackStatus = new TextBlock();
            BtnFeedbackCancel = new Button();
            // Cancel shares the close button's handler, so both end the feedback form the same
            // way.
            BtnFeedbackCancel.Click += BtnCloseFeedback_Click;
            BtnFeedbackSend = new Button();
            BtnFeedbackSend.Click += BtnFeedbackSend_Click;
            CaptureCoachLayer = new Grid();

            TutorialOverlay = new Grid();
            TutorialBackdrop = new Border();
            TutorialHighlightLayer = new Grid();
            TutorialWelcomeBubble = new Border();
            TutorialWelcomeContent = new StackPanel();
            TutorialContextBubble = new Border();
            TutorialContextContent = new StackPanel();
            TutorialGuideCanvas = new Canvas();
            TutorialIntro = new Border();
            TutorialIntroContent = new StackPanel();
            TutorialModal = new Border();
            TutorialModalHeader = new StackPanel();
            TutorialModalBody = new StackPanel();
            TutorialModalFooter = new Grid();

            ExportToast = new Border();
            ExportToastText = new TextBlock();

            IntroOverlay = new Grid();
            IntroCanvas = new Canvas();
            IntroTextPanel = new StackPanel();
            IntroTitle = new TextBlock();
            IntroSub = new TextBlock();
            IntroProgress = new Border();
            IntroProgressFill = new Border();

            UpdateOverlay = new Grid();
            UpdateVersionText = new TextBlock();
            UpdateSizeText = new TextBlock();
            UpdateButtonsPanel = new Grid();
            BtnUpdateInstall = new Button();
            BtnUpdateInstall.Click += BtnUpdateInstall_Click;
            BtnUpdateLater = new Button();
            BtnUpdateLater.Click += BtnUpdateLater_Click;
            UpdateProgressBar = new ProgressBar();
            UpdateProgressText = new TextBlock();
        }

        /// <summary>
        /// Places every element that InitializeLayout creates into one tree under RootGrid, the
        /// window's content. RootGrid has no rows: the code adds its own full-page overlays to it
        /// without a row span, and ReserveLayoutSpace gives MainStage and the sphere the margins
        /// that keep the top strip and the bottom band free. TopChrome sits at the top,
        /// BottomChrome at the bottom and MainStage between them. Every overlay and panel lies
        /// above the rest and starts collapsed, except IntroOverlay, which the intro shows first.
        /// </summary>
        private void PlaceLayout()
        {
            // Alpha 210 of 255 makes the scrim about 82% opaque, so the screen behind an overlay
            // still shows faintly. The panel and accent brushes are fully opaque.
            var scrim = new SolidColorBrush(Color.FromArgb(210, 4, 7, 13));
            // Each of these three brushes is one instance shared by many elements, so changing its
            // Color at run time recolours every element that uses it at once.
            var panel = new SolidColorBrush(Color.FromRgb(7, 14, 22));
            var accent = new SolidColorBrush(Color.FromRgb(34, 211, 238));
            // A centred card in the panel colour, for the overlays that hold a single block.
            Border Card(UIElement child, double maxWidth) => new Border
            {
                Background = panel, Padding = new Thickness(16), Margin = new Thickness(40),
                MaxWidth = maxWidth, VerticalAlignment = VerticalAlignment.Center, Child = child
            };

            // A second call of PlaceLayout would throw as soon as it re-adds an element that is
            // already in the tree, because a WPF element can have only one parent.
            Content = RootGrid;
            // A LayoutTransform, unlike a RenderTransform, applies before measure and arrange, so
            // every child is laid out at the scaled size.
            RootGrid.LayoutTransform = RootScale;

            // The ambient glows lie behind everything. UpdateAmbientColors blends the score colour
            // into their gradient stops.
            AmbientGlowTop.VerticalAlignment = VerticalAlignment.Top;
            AmbientGlowBottom.VerticalAlignment = VerticalAlignment.Bottom;
            foreach (var glow in new[] { AmbientGlowTop, AmbientGlowBottom })
            {
                // Only the height is fixed. With the default horizontal stretch, each glow spans
                // the full width as a 300 px band at its edge of the window.
                glow.Height = 300;
                // With hit testing off, a press on a spot where only the glow lies is not captured
                // by it.
                glow.IsHitTestVisible = false;
                // Each glow gets its own brush, so one can be recoloured alone. The centre has
                // alpha 40 and fades to fully transparent at the rim, in the same cyan as accent.
                glow.Background = new RadialGradientBrush(Color.FromArgb(40, 34, 211, 238), Color.FromArgb(0, 34, 211, 238));
            }

            // Top strip: brand, protection, changelog, signal and rating on the left; scan meta,
            // rating pill, language, more and the window buttons on the right. A press in its
            // first 66 px drags the window (Window_MouseLeftButtonDown).
            BrandLabel.Text = "DiagHub";
            BrandEasterEgg.Child = BrandLabel;
            // A circle of radius 4 centred at (4, 4) spans 0 to 8 on both axes, so the Path draws
            // an 8 by 8 dot with no negative offset.
            ProtectionPip.Data = new EllipseGeometry(new Point(4, 4), 4, 4);
            ProtectionPip.Effect = ProtectionPipGlow;
            ProtectionLabelKey.Text = "PROTECTION";
            // PlaceInRow overwrites each child's Margin with 4 px left and right. Spacing for a
            // row member must therefore be set after its row is built.
            BtnProtection.Content = PlaceInRow(ProtectionPip, ProtectionLabelKey, ProtectionLabelValue);
            BtnChangelogPill.Content = BtnChangelogPillLabel;
            ProtectionDivider.Width = 1;
            BtnSignalerLabel.Text = "⚑ SIGNALER";
            BtnSignaler.Content = BtnSignalerLabel;
            // A RenderTransform does not affect layout, and the origin (0.5, 0.5) is the glyph's
            // centre, so turning DashStarRotate spins the star in place without moving its
            // neighbours.
            BtnRateStar.Content = new TextBlock { Text = "★", RenderTransform = DashStarRotate, RenderTransformOrigin = new Point(0.5, 0.5) };
            TopRatingPill.Child = PlaceInRow(TopRatingValue, TopRatingCount);
            LangFRBtn.Content = "FR";
            LangENBtn.Content = "EN";
            BtnMore.Content = "···";
            BtnMinimize.Content = "—";
            BtnMaximize.Content = "□";
            BtnClose.Content = "✕";
            var topLeft = PlaceInRow(BrandEasterEgg, BtnProtection, BtnChangelogPill, ProtectionDivider, BtnSignaler, BtnRateStar);
            // This overrides the centring that PlaceInRow gives every row and pins the group to
            // the strip's left edge; topRight does the same on the right.
            topLeft.HorizontalAlignment = HorizontalAlignment.Left;
            var topRight = PlaceInRow(MetaScanLabel, MetaLastScan, TopRatingPill, LangFRBtn, LangENBtn, BtnMore, BtnMinimize, BtnMaximize, BtnClose);
            topRight.HorizontalAlignment = HorizontalAlignment.Right;
            // RootGrid has no rows, so this fixed 66 px band overlaps whatever else is placed at
            // the top of the same cell.
            TopChrome.Height = 66;
            TopChrome.VerticalAlignment = VerticalAlignment.Top;
            PlaceIn(TopChrome, topLeft, topRight);

            // MainStage: the module columns beside the sphere column, whose width
            // ApplyResponsiveLayout sets; under the sphere, the sub-sphere bar and the verdict
            // stack. BuildModuleColumns fills the two columns with the module cards.
            MainStage.ColumnDefinitions.Add(new ColumnDefinition());
            // The columns are star, 280 px and star: the middle column is fixed and the two sides
            // split the rest equally. A 1280 px wide stage gives (1280 - 280) / 2 = 500 px to each
            // side.
            MainStage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });
            MainStage.ColumnDefinitions.Add(new ColumnDefinition());
            // The first row takes whatever height the two Auto rows below it leave free.
            MainStage.RowDefinitions.Add(new RowDefinition());
            MainStage.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            MainStage.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Each side stack hugs the middle column: the left stack aligns right and the right
            // stack aligns left, so the free space gathers at the window edges.
            LeftColumn.HorizontalAlignment = HorizontalAlignment.Right;
            RightColumn.HorizontalAlignment = HorizontalAlignment.Left;
            LeftColumn.VerticalAlignment = RightColumn.VerticalAlignment = VerticalAlignment.Center;
            // LeftColumn keeps the default column 0 and row 0; RightColumn goes to column 2 of the
            // same row.
            Grid.SetColumn(RightColumn, 2);

            // A transparent background lets a release anywhere on the card count as its click.
            ComponentsCard.Background = Brushes.Transparent;
            ComponentsCard.Child = PlaceInRow(ComponentsCardBadges, ComponentsCardChevron);
            ComponentsExpandedPanel.Child = ComponentsExpandedContent;
            // Wrapping lets these texts break lines inside the 280 px middle column, where
            // VerdictStack, and VerdictArea with it, end up.
            VerdictText.TextWrapping = VerdictSubText.TextWrapping = SphereClickHint.TextWrapping = TextWrapping.Wrap;
            PlaceIn(VerdictArea, VerdictText, VerdictSubText, SphereClickHint);
            // Both dots are 6 by 6 px and share the accent brush.
            BtnModeSimpleDot.Width = BtnModeSimpleDot.Height = BtnModePrebuyDot.Width = BtnModePrebuyDot.Height = 6;
            BtnModeSimpleDot.Fill = BtnModePrebuyDot.Fill = accent;
            BtnModeSimple.Content = PlaceInRow(BtnModeSimpleDot, BtnModeSimpleLabel);
            BtnModePrebuy.Content = PlaceInRow(BtnModePrebuyDot, BtnModePrebuyLabel);
            ModeSegmentBorder.Child = PlaceInRow(BtnModeSimple, BtnModePrebuy);
            ModulesHeader.Children.Add(ModulesHeaderText);
            // The order given here is the top-to-bottom order inside VerdictStack, which keeps the
            // StackPanel's default vertical orientation.
            PlaceIn(VerdictStack, ComponentsCard, ComponentsExpandedPanel, VerdictArea, ComprendreBlock, ModeSegmentBorder, ModulesHeader);

            BtnLaunchLabel.Text = "LANCER L'ANALYSE";
            BtnLaunchAnalysis.Content = BtnLaunchLabel;
            // The TextBlock(Inline) constructor puts the Run inside the new TextBlock, so the Run
            // is the caption's only text.
            BtnSphereRescanCaption.Content = new TextBlock(SphereRescanCaptionLabel);
            BtnPowerReport.Content = "RAPPORT DE PERFORMANCE";
            BtnSignalerBottomLabel.Text = "⚑ SIGNALER";
            BtnSignalerBottom.Content = BtnSignalerBottomLabel;
            // SubSphereButtons stays vertical, so these five buttons stack one above another in
            // this order.
            PlaceIn(SubSphereButtons, BtnOptimizePc, BtnLaunchAnalysis, BtnSphereRescanCaption, BtnPowerReport, BtnSignalerBottom);
            SubSphereButtons.HorizontalAlignment = HorizontalAlignment.Center;
            SubSphereBar.Children.Add(SubSphereButtons);
            // The button bar and VerdictStack both sit in the 280 px middle column, in rows 1 and
            // 2, under the stretching row 0.
            Grid.SetColumn(SubSphereBar, 1);
            Grid.SetRow(SubSphereBar, 1);
            Grid.SetColumn(VerdictStack, 1);
            Grid.SetRow(VerdictStack, 2);
            PlaceIn(MainStage, LeftColumn, RightColumn, SubSphereBar, VerdictStack);

            // The symptoms bar sits under the top strip; ReserveLayoutSpace moves MainStage and the
            // sphere below it.
            SymptomsNavBar.Child = PlaceIn(new StackPanel(), SymptomsNavTitle, SymptomsNavChips);
            SymptomsNavBar.HorizontalAlignment = HorizontalAlignment.Center;
            SymptomsNavBar.VerticalAlignment = VerticalAlignment.Top;
            // 76 px is the strip's 66 px plus a 10 px gap, so the bar starts just under TopChrome.
            SymptomsNavBar.Margin = new Thickness(0, 76, 0, 0);

            // The sphere and its idle hint take the margins ReserveLayoutSpace gives them, above
            // the sub-sphere bar, and lie above the atmosphere UpdateAmbientColors adds at Z-index
            // 2. BuildSphere clears SphereCanvas, so the hit area lies beside the canvas.
            SphereCanvas.Width = SphereCanvas.Height = 2 * CX;
            // The canvas is a square of side 2 * CX. The hit ellipse, 2 * ARC_R across, has fixed
            // sizes, so the shared Grid cell centres it over the canvas.
            SphereHitArea.Width = SphereHitArea.Height = 2 * ARC_R;
            // A transparent fill, unlike no fill at all, makes the whole circle hit-testable, so
            // enter, leave and release events fire anywhere inside it.
            SphereHitArea.Fill = Brushes.Transparent;
            // The Viewbox scales this Grid uniformly to fit its space, so canvas coordinates keep
            // their values at any window size. The hit area is added second, so it lies above the
            // canvas.
            SphereViewbox.Child = PlaceIn(new Grid(), SphereCanvas, SphereHitArea);
            SphereIdleHint.HorizontalAlignment = HorizontalAlignment.Center;
            SphereIdleHint.VerticalAlignment = VerticalAlignment.Center;
            // With hit testing off, the hint never blocks presses meant for the sphere hit area
            // under it.
            SphereIdleHint.IsHitTestVisible = false;
            Panel.SetZIndex(SphereViewbox, 3);
            // RootGrid children without a Z-index stay at 0, so these two draw above the stage,
            // strip and bottom band wherever they overlap.
            Panel.SetZIndex(SphereIdleHint, 3);
            PerfLegend.HorizontalAlignment = HorizontalAlignment.Center;
            PerfLegend.VerticalAlignment = VerticalAlignment.Bottom;
            // Bottom-aligned with a 20 px margin, the legend's lower edge falls inside the 86 px
            // BottomChrome band. BottomChrome is added later at the same Z-index, so it draws over
            // the legend where they overlap.
            PerfLegend.Margin = new Thickness(0, 0, 0, 20);

            BtnSymptoms.Content = BtnSymptomsLabel;
            var bottomLeft = PlaceInRow(BtnAbout, BottomLeft, BtnSymptoms);
            bottomLeft.HorizontalAlignment = HorizontalAlignment.Left;
            BottomRight.HorizontalAlignment = HorizontalAlignment.Right;
            BottomRight.VerticalAlignment = VerticalAlignment.Center;
            // A fixed 86 px band aligned to RootGrid's bottom edge.
            BottomChrome.Height = 86;
            BottomChrome.VerticalAlignment = VerticalAlignment.Bottom;
            PlaceIn(BottomChrome, bottomLeft, BottomRight);

            // All of these share RootGrid's single cell, placed by their own alignment and size.
            // At equal Z-index a later child draws over an earlier one, so the glows lie under
            // everything and BottomChrome lies over the stage.
            PlaceIn(RootGrid, AmbientGlowTop, AmbientGlowBottom, TopChrome, MainStage, SymptomsNavBar, SphereViewbox, SphereIdleHint, PerfLegend, BottomChrome);
            // These parts of the main screen start hidden; the code shows each once it applies.
            foreach (var hidden in new UIElement[] { TopRatingPill, ComponentsCard, ComponentsExpandedPanel, ComprendreBlock, ModeSegmentBorder, ModulesHeader,
                BtnOptimizePc, BtnLaunchAnalysis, BtnSphereRescanCaption, BtnPowerReport, BtnSymptoms, SymptomsNavBar, SphereHitArea, SphereIdleHint, PerfLegend })
                hidden.Visibility = Visibility.Collapsed;

            // A press beside the usage verdict card closes it (the Loaded handler wires the
            // backdrop).
            UsageVerdictBackdrop.Fill = Brushes.Transparent;
            UsageVerdictCard.Background = panel;
            UsageVerdictCard.VerticalAlignment = VerticalAlignment.Center;
            // The backdrop is added first and fills the overlay, so the card draws over it and a
            // press beside the card lands on the backdrop.
            PlaceIn(UsageVerdictOverlay, UsageVerdictBackdrop, UsageVerdictCard);

            PowerReportOverlay.Background = scrim;
            BtnPowerReportExportLabel.Text = "EXPORTER";
            BtnPowerReportExport.Content = BtnPowerReportExportLabel;
            BtnPowerReportClose.Content = "✕";
            PowerReportScroll.Content = PowerReportBody;
            // The export and close row docks to the top, the scroll view takes the rest, and the
            // Card caps the whole at 760 px wide.
            PowerReportOverlay.Child = Card(PlaceInDock(PlaceInRow(BtnPowerReportExport, BtnPowerReportClose), null, PowerReportScroll), 760);

            // The detail panel slides in from the right and the symptoms panel from the left; a
            // press on either backdrop closes its panel. The more menu drops down under BtnMore.
            DetailBackdrop.Background = SymptomsBackdrop.Background = scrim;
            DetailPanel.Background = SymptomsPanel.Background = MoreMenuPanel.Background = panel;
            // The border draws with the DetailPanelBorder brush, so its colour follows that field.
            DetailPanel.BorderBrush = DetailPanelBorder;
            DetailPanel.BorderThickness = new Thickness(1);
            // Right alignment keeps the panel against the window's right edge at whatever width it
            // gets.
            DetailPanel.HorizontalAlignment = HorizontalAlignment.Right;
            // The detail builders cancel this padding with negative margins on their top accent.
            DetailContent.Margin = new Thickness(36, 32, 36, 32);
            DetailScroll.Content = DetailContent;
            DetailTechFooter.Child = DetailTechContent;
            // The tech footer starts collapsed, so the scroll view fills the whole panel until the
            // footer is shown.
            DetailTechFooter.Visibility = Visibility.Collapsed;
            // The footer docks to the bottom and the scroll view fills the space above it.
            DetailPanel.Child = PlaceInDock(null, DetailTechFooter, DetailScroll);
            SymptomsPanel.Width = 340;
            SymptomsPanel.HorizontalAlignment = HorizontalAlignment.Left;
            // The header sits on top and the footer at the bottom, with the scrolling symptoms
            // list between them, all in a fixed 340 px column at the left.
            SymptomsPanel.Child = PlaceInDock(SymptomsHeader, SymptomsFooter, new ScrollViewer { Content = SymptomsContent });
            MoreMenuPanel.Width = 320;
            MoreMenuPanel.HorizontalAlignment = HorizontalAlignment.Right;
            MoreMenuPanel.VerticalAlignment = VerticalAlignment.Top;
            // A 60 px top margin puts the menu's top edge 6 px above the strip's 66 px lower edge,
            // and 12 px in from the right edge. Its Z-index of 10 draws it over the strip.
            MoreMenuPanel.Margin = new Thickness(0, 60, 12, 0);
            MoreMenuPanel.Child = MoreMenuContent;

            InfoOverlay.Background = scrim;
            BtnCloseInfo.Content = "✕";
            // The close button sits alone in the top row above the scrolling details, in a card
            // capped at 640 px.
            InfoOverlay.Child = Card(PlaceInDock(PlaceInRow(BtnCloseInfo), null, new ScrollViewer { Content = InfoDetails }), 640);

            // ApplyResponsiveLayout sizes the advanced tools panel; the list and the detail view
            // take turns in its body.
            AdvancedToolsOverlay.Background = scrim;
            AdvancedToolsPanel.Background = panel;
            BtnAdvBack.Content = "←";
            BtnAdvToolsHelp.Content = "?";
            BtnCloseAdvTools.Content = "✕";
            AdvToolsDetailView.Content = AdvToolsBody;
            // The list view and the detail view share one Grid cell, so showing one and collapsing
            // the other switches the body between them. The list starts visible.
            AdvToolsDetailView.Visibility = Visibility.Collapsed;
            // The header row holds back, the title with its subtitle stacked, help and close.
            var advHeader = PlaceInRow(BtnAdvBack, PlaceIn(new StackPanel(), AdvToolsHeaderTitle, AdvToolsSubtitle), BtnAdvToolsHelp, BtnCloseAdvTools);
            AdvancedToolsPanel.Child = PlaceInDock(advHeader, null, PlaceIn(new Grid(), AdvToolsListView, AdvToolsDetailView));
            AdvancedToolsOverlay.Children.Add(AdvancedToolsPanel);

            // The storage manager fills the window: a header, the scan progress or the treemap
            // with its side bar (legend, search, tree or search results), and the actions.
            StorageOverlay.Background = panel;
            BtnStorageBack.Content = "←";
            BtnCloseStorage.Content = "✕";
            StorageBreadcrumb.Orientation = Orientation.Horizontal;
            StorageSearchPlaceholder.Text = "Rechercher…";
            StorageSearchPlaceholder.VerticalAlignment = VerticalAlignment.Center;
            // With hit testing off, a click on the placeholder passes through to the search box
            // under it.
            StorageSearchPlaceholder.IsHitTestVisible = false;
            BtnStorageSearchClear.Content = "✕";
            // The clear button shares the search box's cell and overlaps the box's right end.
            BtnStorageSearchClear.HorizontalAlignment = HorizontalAlignment.Right;
            // Three parts start hidden: the clear button, the search results (so the tree view
            // shows in the side bar) and the action toast.
            BtnStorageSearchClear.Visibility = StorageSearchResultsScroll.Visibility = StorageActionToast.Visibility = Visibility.Collapsed;
            StorageSearchResultsScroll.Content = StorageSearchResults;
            BtnStorageClean.Content = "Vider les fichiers temporaires";
            BtnStorageRecycle.Content = "Vider la corbeille";
            BtnStorageRescan.Content = "Relancer l'analyse";
            StorageBodyContent.ColumnDefinitions.Add(new ColumnDefinition());
            // Star and 320 px: the treemap takes all the width the fixed side bar leaves.
            StorageBodyContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(320) });
            // The side bar docks the legend and the search field to its top. The tree view and the
            // search results fill the rest and share one Grid cell.
            var storageSide = PlaceInDock(PlaceIn(new StackPanel(), StorageLegend, PlaceIn(new Grid(), StorageSearchBox, StorageSearchPlaceholder, BtnStorageSearchClear)),
                null, PlaceIn(new Grid(), StorageTreeView, StorageSearchResultsScroll));
            // The treemap stays in the default column 0.
            Grid.SetColumn(storageSide, 1);
            PlaceIn(StorageBodyContent, StorageTreemap, storageSide);
            StorageScanProgress.HorizontalAlignment = HorizontalAlignment.Center;
            StorageScanProgress.VerticalAlignment = VerticalAlignment.Center;
            PlaceIn(StorageScanProgress, StorageScanRootLabel, StorageScanCounter);
            // The scan progress and the body content share StorageBodyHost's single cell. The
            // progress panel is centred and added first, so the content draws over it.
            PlaceIn(StorageBodyHost, StorageScanProgress, StorageBodyContent);
            // The header row is at the top, the action row at the bottom, and the body host fills
            // between them.
            StorageOverlay.Child = PlaceInDock(
                PlaceInRow(BtnStorageBack, StorageBreadcrumb, StorageHeaderTotal, StorageHeaderStats, StorageHeaderDrive, BtnCloseStorage),
                PlaceInRow(BtnStorageClean, BtnStorageRecycle, BtnStorageRescan, StorageActionToast),
                StorageBodyHost);

            ChangelogOverlay.Background = scrim;
            BtnCloseChangelog.Content = "✕";
            // The title block and close button form the header above the scrolling changelog, in a
            // card capped at 640 px.
            ChangelogOverlay.Children.Add(Card(PlaceInDock(PlaceInRow(PlaceIn(new StackPanel(), ChangelogHeaderTitle, ChangelogSubtitle), BtnCloseChangelog),
                null, new ScrollViewer { Content = ChangelogContent }), 640));

            // History, glossary and tips fill a page inset from the window's edges; a press on
            // the glossary or tips backdrop closes its page.
            PcHistoryOverlay.Background = GlossaryBackdrop.Background = TipsBackdrop.Background = scrim;
            // Each page gets the opaque panel brush and a 40 px inset on every side, so its
            // overlay's scrim shows around it as a frame.
            foreach (var page in new[] { PcHistoryContent, GlossaryContent, TipsContent })
            {
                page.Background = panel;
                page.Margin = new Thickness(40);
            }
            // History has no backdrop element: the scrim is the overlay Grid's own background, and
            // no press handler is attached to it here.
            PcHistoryOverlay.Children.Add(PcHistoryContent);
            // The backdrop is added first, so the page lies over it and only presses in the 40 px
            // frame reach the backdrop.
            PlaceIn(GlossaryOverlay, GlossaryBackdrop, GlossaryContent);
            PlaceIn(TipsOverlay, TipsBackdrop, TipsContent);

            // ApplyResponsiveLayout sets the feedback panel's width.
            FeedbackOverlay.Background = scrim;
            FeedbackOverlayPanel.Background = panel;
            FeedbackOverlayPanel.Padding = new Thickness(16);
            FeedbackOverlayPanel.VerticalAlignment = VerticalAlignment.Center;
            BtnCloseFeedback.Content = "✕";
            BtnFeedbackAttachImage.Content = "Parcourir…";
            BtnFeedbackRemoveImage.Content = "✕";
            BtnFeedbackCancel.Content = "Annuler";
            BtnFeedbackSend.Content = "Envoyer";
            FeedbackThankYou.TextWrapping = FeedbackSubtitle.TextWrapping = FeedbackCaptureHint.TextWrapping = FeedbackStatus.TextWrapping = TextWrapping.Wrap;
            // AcceptsReturn lets Enter insert a line break. With wrapping on and a fixed 120 px
            // height, the box keeps its size as the text grows.
            FeedbackTextBox.AcceptsReturn = true;
            FeedbackTextBox.TextWrapping = TextWrapping.Wrap;
            FeedbackTextBox.Height = 120;
            // This is the form's top-to-bottom order: title and close, thank-you and subtitle,
            // zone choice, text box with its counter, image picker, capture hint, e-mail, status,
            // and the two action buttons.
            FeedbackOverlayPanel.Child = PlaceIn(new StackPanel(), PlaceInRow(FeedbackHeaderTitle, BtnCloseFeedback), FeedbackThankYou, FeedbackSubtitle,
                FeedbackZoneCombo, FeedbackTextLabel, FeedbackTextBox, FeedbackCharCount,
                PlaceInRow(BtnFeedbackAttachImage, FeedbackImagePath, BtnFeedbackRemoveImage), FeedbackCaptureHint,
                FeedbackEmailLabel, FeedbackEmailBox, FeedbackStatus, PlaceInRow(BtnFeedbackCancel, BtnFeedbackSend));
            FeedbackOverlay.Children.Add(FeedbackOverlayPanel);

            // The tutorial's highlight layer and guide canvas share RootGrid's origin, as
            // HighlightElement and the guide lines expect.
            TutorialBackdrop.Background = scrim;
            // Both layers let presses fall through to whatever lies under them, such as the
            // backdrop.
            TutorialHighlightLayer.IsHitTestVisible = TutorialGuideCanvas.IsHitTestVisible = false;
            TutorialWelcomeBubble.Child = TutorialWelcomeContent;
            TutorialContextBubble.Child = TutorialContextContent;
            TutorialIntro.Child = TutorialIntroContent;
            TutorialModal.Child = PlaceIn(new StackPanel(), TutorialModalHeader, TutorialModalBody, TutorialModalFooter);
            // All four bubbles share the panel look, a 560 px cap and centring. They start
            // collapsed, so they stay hidden even after the tutorial overlay shows.
            foreach (var bubble in new[] { TutorialWelcomeBubble, TutorialContextBubble, TutorialIntro, TutorialModal })
            {
                bubble.Background = panel;
                bubble.Padding = new Thickness(20);
                bubble.MaxWidth = 560;
                bubble.VerticalAlignment = VerticalAlignment.Center;
                bubble.Visibility = Visibility.Collapsed;
            }
            // This runs after the loop, so only the modal moves to the bottom edge and the others
            // stay centred.
            TutorialModal.VerticalAlignment = VerticalAlignment.Bottom;
            // Added in this order at equal Z-index, the backdrop draws lowest, then the highlight
            // layer and the guide lines, then the bubbles and the modal on top.
            PlaceIn(TutorialOverlay, TutorialBackdrop, TutorialHighlightLayer, TutorialGuideCanvas, TutorialWelcomeBubble, TutorialContextBubble, TutorialIntro, TutorialModal);

            ExportToast.Background = panel;
            ExportToast.Padding = new Thickness(12);
            ExportToast.HorizontalAlignment = HorizontalAlignment.Center;
            ExportToast.VerticalAlignment = VerticalAlignment.Bottom;
            // A 100 px bottom margin lifts the toast clear of the 86 px bottom band, with 14 px to
            // spare.
            ExportToast.Margin = new Thickness(0, 0, 0, 100);
            ExportToast.Child = ExportToastText;

            // The intro covers the screen in the window's background. StartIntroAndScan centres
            // its logo on IntroCanvas's size and grows IntroProgressFill to 280.
            IntroOverlay.Background = Background;
            IntroCanvas.Width = NaturalW;
            IntroCanvas.Height = NaturalH;
            PlaceIn(IntroTextPanel, IntroTitle, IntroSub);
            // The track is 280 by 3 px, with a faint cyan at alpha 40.
            IntroProgress.Width = 280;
            IntroProgress.Height = 3;
            IntroProgress.Background = new SolidColorBrush(Color.FromArgb(40, 34, 211, 238));
            // Left-aligned, with no width and no child, the fill measures 0 px wide, so the bar
            // starts empty until its width is set.
            IntroProgressFill.HorizontalAlignment = HorizontalAlignment.Left;
            IntroProgressFill.Background = accent;
            IntroProgress.Child = IntroProgressFill;
            var introBelow = PlaceIn(new StackPanel(), IntroTextPanel, IntroProgress);
            introBelow.HorizontalAlignment = HorizontalAlignment.Center;
            introBelow.VerticalAlignment = VerticalAlignment.Center;
            // A 200 px top margin on a centred panel moves its centre 100 px below the overlay's
            // centre, so the text and bar sit under the middle of the screen.
            introBelow.Margin = new Thickness(0, 200, 0, 0);
            PlaceIn(IntroOverlay, IntroCanvas, introBelow);

            UpdateOverlay.Background = scrim;
            // Later comes before Install in the row, so Install is the right-hand button.
            UpdateButtonsPanel.Children.Add(PlaceInRow(BtnUpdateLater, BtnUpdateInstall));
            UpdateProgressBar.Height = 6;
            // The progress bar and its text start collapsed under the buttons in the card.
            UpdateProgressBar.Visibility = UpdateProgressText.Visibility = Visibility.Collapsed;
            UpdateOverlay.Children.Add(Card(PlaceIn(new StackPanel(), UpdateVersionText, UpdateSizeText, UpdateButtonsPanel, UpdateProgressBar, UpdateProgressText), 420));

            // Every overlay and panel spans RootGrid above the main screen, at Z-index 10 (below
            // the guide overlays the code adds at 30), and starts collapsed except the intro.
            foreach (var overlay in new FrameworkElement[] { UsageVerdictOverlay, PowerReportOverlay, DetailBackdrop, DetailPanel, SymptomsBackdrop, SymptomsPanel,
                MoreMenuPanel, InfoOverlay, AdvancedToolsOverlay, StorageOverlay, ChangelogOverlay, ChangelogHintCanvas, PcHistoryOverlay, GlossaryOverlay,
                TipsOverlay, FeedbackOverlay, CaptureCoachLayer, TutorialOverlay, ExportToast, IntroOverlay, UpdateOverlay })
            {
                // All of these get Z-index 10, so among them a later item in this list draws on
                // top: DetailPanel above DetailBackdrop, SymptomsPanel above SymptomsBackdrop, and
                // UpdateOverlay above every other one.
                Panel.SetZIndex(overlay, 10);
                overlay.Visibility = Visibility.Collapsed;
                // None of these has a row or column set, and RootGrid has neither, so each covers
                // the whole window unless its own size and alignment say otherwise.
                RootGrid.Children.Add(overlay);
            }
            // This runs after the loop has collapsed every overlay, so the intro is the only
            // overlay visible when PlaceLayout returns.
            IntroOverlay.Visibility = Visibility.Visible;
        }

        // Adds the children to the panel in order and returns the panel.
        private static T PlaceIn<T>(T panel, params UIElement[] children) where T : Panel
        {
            // Order matters: it is the stacking order in a StackPanel and the drawing order at
            // equal Z-index in a Grid. Add throws on a null child or on one that already has a
            // parent.
            foreach (var child in children)
                panel.Children.Add(child);
            // Returning the same panel lets calls nest inline, as in PlaceIn(new StackPanel(),
            // ...).
            return panel;
        }

        // A centred horizontal row, with a little space on each side of every child.
        private static StackPanel PlaceInRow(params UIElement[] children)
        {
            // Every FrameworkElement child's Margin becomes 4 px left and right and 0 above and
            // below, so neighbours end up 8 px apart. Any earlier margin is lost.
            foreach (var child in children)
                if (child is FrameworkElement element) element.Margin = new Thickness(4, 0, 4, 0);
            // The row is centred both ways; callers that need another alignment set it on the
            // returned panel.
            return PlaceIn(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }, children);
        }

        // A DockPanel with an optional top and bottom part around the part that fills the rest.
        private static DockPanel PlaceInDock(UIElement top, UIElement bottom, UIElement fill)
        {
            var dock = new DockPanel();
            // A null top or bottom is left out, so the fill part also takes that space.
            if (top != null) { DockPanel.SetDock(top, Dock.Top); dock.Children.Add(top); }
            if (bottom != null) { DockPanel.SetDock(bottom, Dock.Bottom); dock.Children.Add(bottom); }
            // The fill part must be added last, because DockPanel's LastChildFill, on by default,
            // gives all remaining space to the last child. A null fill makes Add throw.
            dock.Children.Add(fill);
            return dock;
        }
    }
}

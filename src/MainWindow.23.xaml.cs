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
        /// These fields are filled in by InitializeLayout rather than by XAML, so each is null
        /// until that method runs. Handlers are attached to the specific instances created there.
        /// Assigning a new object to a field later leaves the old handlers on the old instance and
        /// none on the new one.
        /// </summary>
        internal Grid RootGrid;
        /// <summary>
        /// The root scale transform is held directly so the whole layout can be scaled through its
        /// ScaleX and ScaleY.
        /// </summary>
        internal ScaleTransform RootScale;
        internal Border AmbientGlowTop;
        internal Border AmbientGlowBottom;
        internal Grid TopChrome;
        internal Border BrandEasterEgg;
        internal TextBlock BrandLabel;
        internal Button BtnProtection;
        internal System.Windows.Shapes.Path ProtectionPip;
        internal DropShadowEffect ProtectionPipGlow;
        internal TextBlock ProtectionLabelKey;
        internal TextBlock ProtectionLabelValue;
        internal Button BtnChangelogPill;
        internal TextBlock BtnChangelogPillLabel;
        internal Border ProtectionDivider;
        internal Button BtnSignaler;
        internal TextBlock BtnSignalerLabel;
        internal Button BtnRateStar;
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
        /// Creates every named element and attaches its event handlers. Nothing here is parented to
        /// a panel; it only allocates the objects and wires events. Any code that reads these
        /// fields must run after this method, or it will hit null.
        /// </summary>
        private void InitializeLayout()
        {
            // The window-level handlers are subscribed before any field below is assigned. If one
            // of these events fired while this method was still running, its handler would see
            // null fields.
            StateChanged += Window_StateChanged;
            SizeChanged += Window_SizeChanged;
            MouseLeftButtonDown += Window_MouseLeftButtonDown;

            RootGrid = new Grid();
            RootScale = new ScaleTransform();
            AmbientGlowTop = new Border();
            AmbientGlowBottom = new Border();
            TopChrome = new Grid();

            BrandEasterEgg = new Border();
            // Preview (tunnelling) events reach the border before any child element can mark them
            // handled. Down, up and leave together let a press be followed from start to finish,
            // including when the pointer slips off.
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
            // The rotate transform is kept as a field so its Angle can be animated or set
            // directly, without searching the visual tree for it.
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
            // SizeChanged fires after layout has measured the element, so sizes read inside the
            // handler are actual rendered sizes, not requested ones.
            VerdictStack.SizeChanged += VerdictStack_SizeChanged;
            ComponentsCard = new Border();
            // Border has no Click event, so a left-button release stands in for one. The release
            // must happen over the border for this handler to run.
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
            // SubSphereBar also reacts to its own size changes, in the same way as VerdictStack
            // above.
            SubSphereBar.SizeChanged += SubSphereBar_SizeChanged;
            SubSphereButtons = new StackPanel();
            BtnOptimizePc = new Button();
            BtnOptimizePc.Click += BtnOptimizePc_Click;
            BtnLaunchAnalysis = new Button();
            BtnLaunchAnalysis.Click += BtnLaunchAnalysis_Click;
            BtnLaunchLabel = new TextBlock();
            BtnSphereRescanCaption = new Button();
            BtnSphereRescanCaption.Click += BtnSphereRescanCaption_Click;
            // A Run is an inline text element, not a control. It has to sit inside a TextBlock or
            // another inline host to be shown, and it is stored so its text can be changed on its
            // own.
            SphereRescanCaptionLabel = new Run();
            BtnPowerReport = new Button();
            BtnPowerReport.Click += BtnPowerReport_Click;
            BtnSignalerBottom = new Button();
            BtnSignalerBottom.Click += BtnSignalerBottom_Click;
            BtnSignalerBottomLabel = new TextBlock();

            SymptomsNavBar = new Border();
            // IsVisibleChanged also fires when an ancestor is hidden or shown, not only when this
            // bar's own Visibility changes.
            SymptomsNavBar.IsVisibleChanged += SymptomsNavBar_VisChanged;
            // The symptoms bar watches both its visibility and its size, so work that depends on
            // it can run again whenever either one changes.
            SymptomsNavBar.SizeChanged += SymptomsNavBar_SizeChanged;
            SymptomsNavTitle = new TextBlock();
            SymptomsNavChips = new StackPanel();

            UsageVerdictOverlay = new Grid();
            UsageVerdictBackdrop = new System.Windows.Shapes.Rectangle();
            UsageVerdictCard = new Border();

            SphereViewbox = new Viewbox();
            SphereCanvas = new Canvas();
            // The ellipse acts as the sphere's hit area, so hover and click respond only inside
            // its round shape, not across the canvas's rectangular bounds.
            SphereHitArea = new Ellipse();
            SphereHitArea.MouseEnter += SphereHitArea_MouseEnter;
            SphereHitArea.MouseLeave += SphereHitArea_MouseLeave;
            // As with the components card, a button release on the shape stands in for a click.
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
            // Backdrops respond on button press rather than release, so a single press outside the
            // panel is enough to trigger the handler.
            DetailBackdrop.MouseLeftButtonDown += DetailBackdrop_Click;
            DetailPanel = new Border();
            // The panel's border brush is a separate object held in its own field. Its Color can
            // be changed in place, and everything that uses this brush updates together.
            DetailPanelBorder = new SolidColorBrush();
            DetailScroll = new ScrollViewer();
            DetailContent = new StackPanel();
            DetailTechFooter = new Border();
            DetailTechContent = new StackPanel();

            SymptomsBackdrop = new Border();
            // The symptoms backdrop follows the same press-to-act pattern as the detail backdrop.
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
            // TextChanged fires on every edit, including when code sets the text, so clearing the
            // box from code also runs the search handler.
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
            // The glossary backdrop uses the same press-to-act pattern.
            GlossaryBackdrop.MouseLeftButtonDown += GlossaryBackdrop_Click;
            GlossaryContent = new Grid();

            TipsOverlay = new Grid();
            TipsBackdrop = new Border();
            // The tips backdrop uses the same press-to-act pattern.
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
            // Cancel shares the close button's handler, so both paths leave the feedback form in
            // exactly the same way.
            BtnFeedbackCancel.Click += BtnCloseFeedback_Click;
            BtnFeedbackSend = new Button();
            BtnFeedbackSend.Click += BtnFeedbackSend_Click;
            // The capture coach layer is a Grid created alongside the feedback controls. No
            // handlers are attached to it here.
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
            // The progress bar and its text are created together with the install and later
            // buttons. Only the two buttons get handlers in this method.
            UpdateProgressBar = new ProgressBar();
            UpdateProgressText = new TextBlock();
        }
    }
}

/*
 * Main report window that loads test data and keeps the plot, the sample and summary tables, the
 * header and the print preview in step with a section tree editor. The startup path runs in
 * stages: it loads config, opens the database on a worker thread, applies localization, extracts
 * X/Y series, builds the sample table, fills and selects the axes, draws, then binds the tables.
 * With no path or no samples it drops into a shell mode that skips the database. The workbench
 * document's change, selection and editor-session events copy its state back into form fields and
 * schedule preview refreshes. Refreshes are debounced by a timer and deferred while an editor
 * session is open. A reference-counted progress bar is shared by long tasks.
 */
using AntdUI;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.WindowsForms; // 仅用于操控 PlotView 坐标
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, CallaRio.Features.Charting.SectionWorkbench.IDetailTableTransferProvider, CallaRio.Features.Charting.SectionWorkbench.ISummaryTableSelectionProvider
    {
        /// <summary>
        /// 功能:处理数据库/数据源相关操作。
        /// </summary>
        private readonly string _dbPath;
        /// <summary>
        /// 功能:处理列表/集合相关操作。
        /// </summary>
        private readonly List<CallaRio.Models.SampleKey> _samples;
        /// <summary>
        /// Both a non-blank path and at least one sample are needed. When this is false,
        /// LoadStartupDataAsync prepares the shell UI and returns before touching the database.
        /// </summary>
        private bool HasStartupSelection => !string.IsNullOrWhiteSpace(_dbPath) && _samples.Count > 0;
        /// <summary>
        /// Adds two checks to HasStartupSelection: the database object must exist (it is created in
        /// startup stage 2) and the file must still be on disk at the moment of the check.
        /// </summary>
        private bool CanRebuildReportData => HasStartupSelection && _db != null && File.Exists(_dbPath);
        /// <summary>
        /// These hold the constructor's default channel arguments until the axis combos, config
        /// defaults and workbench plot selection are applied during startup.
        /// </summary>
        private int _xChan; // channel numbers (transition if -1)
        private int _yChan;
        // Exposed for external orchestrator to consume the already-built sample table and parameter descriptors
        internal DataTable SampleTable => _sampleTable;
        /// <summary>
        /// Returns whatever list the field holds when called. A caller that keeps the reference
        /// does not see a later replacement of the field.
        /// </summary>
        internal System.Collections.Generic.List<CallaRio.Features.Charting.SampleTableBuilder.ParameterDescriptor> ParameterDescriptors => _parameterDescriptors;
        /// <summary>
        /// The three template properties return null while no template is active, through the
        /// null-conditional access.
        /// </summary>
        internal string ActiveTemplateDisplayName => _activeTemplate?.DisplayName;
        internal string ActiveTemplateStandardCode => _activeTemplate?.StdCode;
        internal string ActiveTemplateStandardKey => _activeTemplate?.StandardKey;
        /// <summary>
        /// These forward to the plot editor's controls, so they are only usable after
        /// InitializeComponent has created _plotEditor.
        /// </summary>
        private System.Windows.Forms.ComboBox cboX => _plotEditor.XAxisComboBox;
        private System.Windows.Forms.ComboBox cboY => _plotEditor.YAxisComboBox;
        private System.Windows.Forms.ComboBox cboXUnit => _plotEditor.XAxisUnitComboBox;
        private System.Windows.Forms.ComboBox cboYUnit => _plotEditor.YAxisUnitComboBox;
        private AntdUI.Label LabelXAxis => _plotEditor.XAxisLabel;
        private AntdUI.Label LabelYAxis => _plotEditor.YAxisLabel;
        private AntdUI.Label LabelXUnit => _plotEditor.XAxisUnitLabel;
        private AntdUI.Label LabelYUnit => _plotEditor.YAxisUnitLabel;
        /// <summary>
        /// Turns a nullable double into literal text. Null gives "NULL". Otherwise G17 with the
        /// invariant culture round-trips exactly and always uses '.', so 0.1 becomes
        /// "0.10000000000000001" on any locale.
        /// </summary>
        private static string Lit(double? v) => v == null ? "NULL" : v.Value.ToString("G17", System.Globalization.CultureInfo.InvariantCulture);
        private const int CH_STRESS = -101;
        private const int CH_STRAIN = -102;
        /// <summary>
        /// Null until startup stage 2 constructs it on a worker thread; CanRebuildReportData checks
        /// for that.
        /// </summary>
        private CallaRio.Infrastructure.Data.SqlDb _db;
        // Sample table state
        private DataTable _sampleTable;
        private List<CallaRio.Features.Charting.SampleTableBuilder.ParameterDescriptor> _parameterDescriptors;
        private HashSet<string> _selectedParameters;
        // Selection order tracking for first-selected heading color
        /// <summary>
        /// 功能:处理列表/集合相关操作。
        /// </summary>
        private List<string> _selectedParameterOrder = new List<string>();
        // Report table bindings (help preserve selection / formatting metadata)
        private DataTable _reportDetailTable;
        private DataTable _reportSummaryTable;
        // Preview document cache to persist pagination between export / ctd injection
        private CallaRio.Printing.ReportPrintDocument _previewDocument;

        /// <summary>
        /// 功能:处理列表/集合相关操作。
        /// </summary>
        private readonly List<SampleCurveInfo> sampleCurves = new List<SampleCurveInfo>(); // 供打印使用
        private CallaRio.Rendering.ReportRenderOptions _printOptions = CallaRio.Rendering.ReportRenderOptions.A4Portrait(15);
        /// <summary>
        /// 功能:处理数据库/数据源相关操作。
        /// </summary>
        private Dictionary<int, string> channelNamesById = new Dictionary<int, string>();

        /// <summary>
        /// 功能:处理页眉相关设置与编辑。
        /// </summary>
        private string _logoPath;
        private bool _logoVisible = true; // 仍保留标记，用于打印/导出逻辑
        /// <summary>
        /// Receives the report title, info section title, report time and logo path from this
        /// form's controls.
        /// </summary>
        private readonly CallaRio.Features.Charting.Report.ReportViewModel _reportViewModel = new CallaRio.Features.Charting.Report.ReportViewModel();
        /// <summary>
        /// Keys are compared without regard to case, so "Operator" and "operator" share one entry.
        /// The display order is kept separately in _infoFieldOrder.
        /// </summary>
        private readonly Dictionary<string, string> _infoFieldValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _infoFieldOrder = new List<string>();
        private readonly ToolTip _logoToolTip = new ToolTip();
        /// <summary>
        /// Assigned by startup stage 3 from ExtractStartupDataAsync.
        /// </summary>
        CallaRio.Infrastructure.Export.ModuleJsonReadandWrite.ReportExtractionResult _extraction;   // 供绘图 & 打印共用
        // 数据抽取与模块设置是启动必需项；此后除显式外部重载外，日常切换不再重复读取。
        private bool _moduleDataLoaded = false;
        private bool _updatingAxisSelection = false; // 防止过程中重复触发
        /// <summary>
        /// Ctrl+H flips this between its two values through ToggleHeaderDisplayMode.
        /// </summary>
        private ChartForm.HeaderDisplayMode _headerDisplayMode = ChartForm.HeaderDisplayMode.TitleWithSymbol;
        /// <summary>
        /// While true, ProcessCmdKey consumes every key except Alt+F4.
        /// </summary>
        private bool _startupLoading = true;
        /// <summary>
        /// 功能:处理列表/集合相关操作。
        /// </summary>
        private readonly Dictionary<System.Windows.Forms.Control, bool> _startupCommandStates = new Dictionary<System.Windows.Forms.Control, bool>();
        private bool _startupStarted;
        private bool _startupSucceeded;
        private bool _startupCloseRequested;
        /// <summary>
        /// True only while the startup DrawAll call runs. It is reset in a finally block, so a
        /// drawing exception cannot leave it set.
        /// </summary>
        private bool _startupDrawingPlot;
        // New UI constants
        // 增加到 15 s，适应不同机器的抽取耗时差异（之前 6 s 偏短）
        private const int ExtractionTimeoutMs = 15000;
        private bool _isExtractionBusy = false;

        private const double PhysicalPrinterRightMarginCompensationMm = 5d;
        private const double PhysicalPrinterBottomMarginCompensationMm = 10d;
        private const string ColumnResultField = "结果文件";
        private const string ColumnColor = "颜色";
        private const string ColumnSpecimen = "试样";

        // Summary stat selection state
        private readonly (string Key, string Display, string Column)[] _statDefinitions = new[]
        {
            ("Count", "Sample Count (n)", "StatCount"),
            ("Mean", "x̄", "StatMean"),
            ("Min", "m", "StatMin"),
            ("Max", "M", "StatMax"),
            ("MeanAbsDev", "MAD", "StatMeanAbsDev"),
            ("StdDev", "s", "StatStdDev"),
            ("CoeffVar", "CV", "StatCoeffVar"),
            ("MaxNormRes", "MNR", "StatMNR")
        };
        /// <summary>
        /// Stat keys are matched without regard to case.
        /// </summary>
        private readonly HashSet<string> _selectedStatKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private bool _showSummaryStats = true;
        private bool _hasCustomStatSelection = false; // 首次保存后标记
        private bool _showFeatureDots = false; // 控制特征点显示
        private bool _showCyclicCurveAnalysis = false;
        private CallaRio.Features.Charting.Analysis.CyclicForceDisplacementResult _cyclicCurveAnalysisResult;
        private bool _suppressSummaryToggle;
        private bool _suppressInfoTitleChange;
        private bool _suppressTemplateSelection;
        private bool _suppressFieldEvents;
        private bool _refreshingLanguage;
        private string _selectedTemplateId;
        private TemplateOption _activeTemplate;
        private List<CallaRio.Features.Charting.SampleTableBuilder.ParameterDescriptor> _lastSummaryDescriptors = new List<CallaRio.Features.Charting.SampleTableBuilder.ParameterDescriptor>();
        // 顶部基础信息字段状态（用于恢复原始顺序）
        private FieldConfig _config = new FieldConfig();
        private string _infoSectionTitle = "基础信息";

        // New: bindings for summaryGrid rows
        /// <summary>
        /// 功能:处理Table相关数据绑定与表格刷新。
        /// </summary>
        private readonly BindingSource _binding = new BindingSource();
        /// <summary>
        /// 功能:处理列表/集合相关操作。
        /// </summary>
        private readonly BindingList<FieldViewModel> _fields = new BindingList<FieldViewModel>();

        // Shell navigation and commands

        /// <summary>
        /// 功能:处理列表/集合相关操作。
        /// </summary>
        private readonly List<TemplateOption> _templateOptions = new List<TemplateOption>();
        /// <summary>
        /// 功能:处理数据库/数据源相关操作。
        /// </summary>
        private readonly Dictionary<string, int> _plotChannelIdsByName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Debounce timer. Each highlight change restarts it, so a burst of selections within 220
        /// ms gives a single preview refresh on the tick.
        /// </summary>
        private readonly System.Windows.Forms.Timer _selectionPreviewTimer = new System.Windows.Forms.Timer { Interval = 220 };

        // UI editing state
        private int progressRowIndex = -1;
        private float rowProgress = 0;

        // Multiline summary selection (middle button + panels)
        private readonly ListBox lstSelectedParameters = new ListBox();

        private readonly CallaRio.Configuration.SoftwarePreferencesStore _preferencesStore = new CallaRio.Configuration.SoftwarePreferencesStore();
        private readonly System.Threading.CancellationTokenSource _updateLifetime = new System.Threading.CancellationTokenSource();
        private bool _preferencesErrorShown;
        private bool _updateDialogOpen;
        private readonly Dictionary<string, (string Key, CallaRio.Models.PlotSection Plot)> _workbenchPlotCache = new Dictionary<string, (string Key, CallaRio.Models.PlotSection Plot)>(StringComparer.OrdinalIgnoreCase);
        private ReportWorkbenchDocument _workbenchDocument;
        private SectionNodeType? _highlightedWorkbenchSectionType;
        private System.Windows.Forms.DataGridView dgvFixfile;
        /// <summary>
        /// Counts open editor sessions. Started events raise it and completed events lower it,
        /// never below zero. Plot syncing and deferred refreshes wait until it is back to zero.
        /// </summary>
        private int _sectionEditorSessionDepth;
        private bool _previewRefreshDeferredDuringEditor;
        private bool _suppressLanguageSelection;
        private AntdUI.TourForm _tourSession;
        private System.Windows.Forms.Form _tourPopover;
        private const int TourPopoverHeight = 140;

        // 设计器控件
        private System.ComponentModel.IContainer components;
        private OxyPlot.WindowsForms.PlotView plot;
        private AntdUI.LabelTime labelTime1;
        private CallaRio.Controls.Workbench.FixFileBoxEditorControl fixfile;
        private AntdUI.Table sampleGrid;
        private AntdUI.Table summaryGrid;
        private AntdUI.Panel previewPanel;
        private System.Windows.Forms.ToolStrip _previewToolbar;
        private System.Windows.Forms.ToolStripButton btnPrevPage;
        private System.Windows.Forms.ToolStripButton btnNextPage;
        private System.Windows.Forms.ToolStripButton btnZoomOut;
        private System.Windows.Forms.ToolStripButton btnZoomIn;
        private System.Windows.Forms.ToolStripButton btnZoomReset;
        private System.Windows.Forms.ToolStripButton btnZoomAuto;
        private System.Windows.Forms.ToolStripButton btnNodeHighlight;
        private System.Windows.Forms.SplitContainer splitPanle1;
        private System.Windows.Forms.Panel yeimei;
        private System.Windows.Forms.PictureBox headerLogoPictureBox;
        private AntdUI.Input infoTitleInput;
        private CallaRio.Controls.Workbench.SectionTreeEditorControl sectionTreeEditor;
        private CallaRio.Controls.Workbench.PlotBoxEditorControl _plotEditor;
        private System.Windows.Forms.ComboBox templateSelector;
        private AntdUI.PageHeader windowBar;
        private AntdUI.Dropdown btn_global;
        private System.Windows.Forms.TableLayoutPanel layoutMain;
        private AntdUI.Spin startupSpin;
        private AntdUI.Panel workbenchBody;
        private System.Windows.Forms.TableLayoutPanel rightWorkbenchLayout;
        private AntdUI.Button MubanSave;
        private AntdUI.Button MubanEdit;
        private AntdUI.Button MubanDel;
        private AntdUI.Button PrintPdf;
        private AntdUI.Button PrintWord;
        private AntdUI.Button PrintHtml;
        private AntdUI.Button PrintExcel;
        private AntdUI.Button OpenCtd;
        private AntdUI.Panel panel1;
        private AntdUI.Label Title;
        private AntdUI.TooltipComponent tooltipBottom;
        private AntdUI.Dropdown HelpBtn;
        private AntdUI.Button softwareUpdatesButton;
        private AntdUI.Progress Progress;
        private CallaRio.Controls.Preview.SilentPrintPreviewControl _previewControl;
        private AntdUI.Button ExportCyclicExcel;

        /// <summary>
        /// Wires editor and grid events, applies labels and workbench defaults, stores the path and
        /// the de-duplicated samples, then disables startup commands. The data load itself waits
        /// for the Shown event. The X/Y defaults become the initial channels.
        /// </summary>
        public ChartForm(string dbPath, List<CallaRio.Models.SampleKey> samples, int defaultXChan = 4098, int defaultYChan = 4097)
        {
            // 窗体初始化
            InitializeComponent();
            // InitializeComponent must run first: every subscription below attaches to
            // designer-created controls.
            _selectionPreviewTimer.Tick += SelectionPreviewTimer_Tick;
            _plotEditor.XAxisComboBox.SelectedIndexChanged += CmbXAxis_SelectedValueChanged;
            _plotEditor.YAxisComboBox.SelectedIndexChanged += CmbYAxis_SelectedValueChanged;
            _plotEditor.CommandRequested += HandleSectionEditorCommand;

            //注册表单和grid的事件
            dgvFixfile = fixfile.Grid;
            // The fix-file grid is taken from the editor control so the font and header code below
            // can address it directly.
            fixfile.CommandRequested += Fixfile_CommandRequested;

            //修改字体大小
            var tableFont = new System.Drawing.Font("Segoe UI", summaryGrid.Font.Size, System.Drawing.FontStyle.Regular);
            summaryGrid.Font = tableFont;
            // If the editor exposes no grid, only the summary grid gets the new font.
            if (dgvFixfile != null)
            {
                dgvFixfile.DefaultCellStyle.Font = tableFont;
                dgvFixfile.ColumnHeadersDefaultCellStyle.Font = tableFont;
            }
            ApplyLocalizedPanelLabels();
            InitializeHeaderControls();
            InitializeLanguageDropdown();
            InitializeSectionWorkbench();
            UpdateSummaryPanelVisibility();
            // With KeyPreview set, the form sees key events before the focused child control does.
            KeyPreview = true; // 允许窗体级快捷键
            this.KeyDown += ChartForm_KeyDown;

            _dbPath = dbPath ?? string.Empty;
            // A null list becomes empty, which later routes startup into shell mode. Distinct uses
            // SampleKey's equality and keeps the first occurrence of each key in its original
            // order.
            _samples = (samples ?? new List<CallaRio.Models.SampleKey>()).Distinct().ToList();
            _xChan = defaultXChan; _yChan = defaultYChan;      // fallback = Load/Stress
            this.Text = string.Empty;
            // 给初始窗口一个更合理的大小（前端按 1000x640 显示更协调）
            this.Width = 1000;
            this.Height = 640;

            // 绑定字段变更
            _fields.ListChanged += Fields_ListChanged;
            _reportViewModel.ReportTitle = string.Empty;
            _reportViewModel.InfoSectionTitle = ResolveInfoSectionTitle();
            AdjustInfoTitleWidth();

            // The spinner starts on the first stage's text, matching the first stage
            // LoadStartupDataAsync announces.
            startupSpin.Text = Localization.LocalizationProvider.T("StartupLoadingTemplate");
            SetStartupCommandsEnabled(false);
            // Loading is deferred until the window is on screen, so the spinner and the disabled
            // commands are visible during it.
            this.Shown += ChartForm_Shown;
        }

        /// <summary>
        /// Returns early if the designer did not create the editor. _workbenchDocument then stays
        /// null, and DocumentChanged does nothing. Otherwise it creates a default document,
        /// subscribes to the editor's events, loads the document, and pulls header, page, footer
        /// and detail state from it once.
        /// </summary>
        private void InitializeSectionWorkbench()
        {
            if (sectionTreeEditor == null)
            {
                return;
            }

            _workbenchDocument = ReportWorkbenchDocumentFactory.CreateDefault();
            sectionTreeEditor.DocumentChanged += SectionTreeEditor_DocumentChanged;
            sectionTreeEditor.SelectedNodeChanged += SectionTreeEditor_SelectedNodeChanged;
            sectionTreeEditor.EditorCommandRequested += SectionTreeEditor_EditorCommandRequested;
            sectionTreeEditor.EditorSessionStarted += SectionTreeEditor_EditorSessionStarted;
            sectionTreeEditor.EditorSessionCompleted += SectionTreeEditor_EditorSessionCompleted;
            sectionTreeEditor.LoadDocument(_workbenchDocument);
            SyncHeaderStateFromWorkbenchNode();
            SyncPageSettingsStateFromWorkbenchNode();
            SyncFooterStateFromWorkbenchNode();
            SyncDetailSelectionFromWorkbenchNode();
        }

        /// <summary>
        /// Copies header, page, footer and info-field state from the document on every change. It
        /// then handles at most one of detail selection, summary selection or the selected plot
        /// node before refreshing the preview.
        /// </summary>
        private void SectionTreeEditor_DocumentChanged(object sender, EventArgs e)
        {
            if (_workbenchDocument == null)
            {
                return;
            }

            SyncHeaderStateFromWorkbenchNode();
            SyncPageSettingsStateFromWorkbenchNode();
            SyncFooterStateFromWorkbenchNode();
            SyncFieldsFromWorkbenchInfoNodes();
            // The first matching branch wins. A detail selection takes the summary selection too,
            // rebinds the sample table and returns, so a plot change made in the same event is not
            // handled until the next one.
            if (SyncDetailSelectionFromWorkbenchNode())
            {
                SyncSummarySelectionFromWorkbenchNode();
                BindSampleTable();
                return;
            }
            if (SyncSummarySelectionFromWorkbenchNode())
            {
                RefreshSummaryTableSelection();
                return;
            }

            // A plot node is only applied when no editor session is open. During a session the
            // change falls through to the plain preview refresh below.
            var selectedPlotNodeId = sectionTreeEditor?.SelectedNode?.Type == SectionNodeType.PlotSection
                ? sectionTreeEditor.SelectedNode.Id
                : null;
            if (selectedPlotNodeId != null && _sectionEditorSessionDepth == 0)
            {
                SyncPlotSelectionFromWorkbenchNode(selectedPlotNodeId);
                DrawAll();
                RefreshPreview(false);
                return;
            }

            // Workbench document changes must be visible immediately. The editor's
            // PreRender callback has already crossed the async boundary and therefore
            // must not create a second preview task or go through the pending coordinator.
            RefreshPreview(false);
        }

        /// <summary>
        /// Only acts while the highlight button is checked. ResolveWorkbenchPreviewType groups
        /// child nodes under their section, so moving between two detail columns keeps DetailTable
        /// and does not restart the timer.
        /// </summary>
        private void SectionTreeEditor_SelectedNodeChanged(object sender, EventArgs e)
        {
            if (!btnNodeHighlight.Checked)
            {
                return;
            }

            var nextHighlight = ResolveWorkbenchPreviewType(sectionTreeEditor?.SelectedNode);
            if (_highlightedWorkbenchSectionType == nextHighlight)
            {
                return;
            }

            _highlightedWorkbenchSectionType = nextHighlight;
            // Stop then Start restarts the full 220 ms interval instead of letting an earlier
            // countdown fire.
            _selectionPreviewTimer.Stop();
            _selectionPreviewTimer.Start();
        }

        /// <summary>
        /// A pending highlight refresh is cancelled so it cannot fire while an editor is open.
        /// </summary>
        private void SectionTreeEditor_EditorSessionStarted(object sender, EventArgs e)
        {
            _selectionPreviewTimer.Stop();
            _sectionEditorSessionDepth++;
        }

        /// <summary>
        /// An unmatched completion at depth zero is ignored. A refresh happens only when the
        /// outermost session closes and the window handle is still alive.
        /// </summary>
        private void SectionTreeEditor_EditorSessionCompleted(object sender, EventArgs e)
        {
            if (_sectionEditorSessionDepth == 0)
            {
                return;
            }

            _sectionEditorSessionDepth--;
            if (_sectionEditorSessionDepth != 0 || IsDisposed || !IsHandleCreated)
            {
                return;
            }

            // Refresh if one was deferred during the session, or if highlighting is on and a node
            // is selected. The flag is cleared before refreshing, so a deferral is used only once.
            var shouldRefresh = _previewRefreshDeferredDuringEditor
                || (btnNodeHighlight.Checked && sectionTreeEditor?.SelectedNode != null);
            _previewRefreshDeferredDuringEditor = false;
            if (shouldRefresh)
            {
                // Root Properties changes preview only after the editor closes. This prevents
                // the editor's UI snapshot from being overwritten while controls are still open.
                RefreshPreview(false);
            }
        }

        /// <summary>
        /// Stopping first makes the timer one-shot: each restart yields at most one refresh.
        /// </summary>
        private void SelectionPreviewTimer_Tick(object sender, EventArgs e)
        {
            _selectionPreviewTimer.Stop();
            if (btnNodeHighlight.Checked && !IsDisposed && IsHandleCreated)
            {
                RefreshPreview(false);
            }
        }

        /// <summary>
        /// Editor commands from the tree take the same path as those from the plot editor.
        /// </summary>
        private void SectionTreeEditor_EditorCommandRequested(object sender, CallaRio.Features.Charting.SectionWorkbench.SectionEditorCommandEventArgs e)
        {
            HandleSectionEditorCommand(sender, e);
        }

        /// <summary>
        /// Maps child node types to their parent section, for example InfoField to InfoSection and
        /// PlotSeries to PlotSection. Any other type, such as DetailTable itself, is returned
        /// unchanged, and null stays null.
        /// </summary>
        private static SectionNodeType? ResolveWorkbenchPreviewType(ReportSectionNode node)
        {
            if (node == null)
            {
                return null;
            }

            return node.Type == SectionNodeType.InfoField
                ? SectionNodeType.InfoSection
                : node.Type == SectionNodeType.DetailColumn
                    ? SectionNodeType.DetailTable
                    : node.Type == SectionNodeType.SummaryItem
                        ? SectionNodeType.SummaryTable
                        : node.Type == SectionNodeType.PlotSeries
                            ? SectionNodeType.PlotSection
                            : node.Type == SectionNodeType.ImageItem
                                ? SectionNodeType.ImageSection
                                : node.Type == SectionNodeType.SignatureItem
                                    ? SectionNodeType.SignatureSection
                                    : node.Type == SectionNodeType.FooterItem
                                        ? SectionNodeType.Footer
                                        : node.Type == SectionNodeType.NoteItem
                                            ? SectionNodeType.NoteSection
                                            : node.Type;
        }

        /// <summary>
        /// Sets the header date, restores the logo and hooks the double-click actions. Logo
        /// failures are swallowed so the window still opens without a logo.
        /// </summary>
        private void InitializeHeaderControls()
        {
            // 默认当前日期，双击刷新为当前时间（dd-MM-yyyy）

            if (labelTime1 != null)
            {
                var now = DateTime.Now; // 始终刷新
                // Day and month are written with two digits, day first. The raw DateTime is kept
                // in Tag and in the view model for later redraws.
                labelTime1.Text = now.ToString("dd-MM-yyyy");
                labelTime1.Tag = now; // 保存原始 DateTime，切换 UI 语言时据此重绘
                _reportViewModel.ReportTime = now;
                // Double-click re-reads the clock and refreshes the preview so the report shows
                // the new time.
                labelTime1.DoubleClick += (_, __) =>
                {
                    var refreshed = DateTime.Now;
                    labelTime1.Text = refreshed.ToString("dd-MM-yyyy");
                    labelTime1.Tag = refreshed;
                    _reportViewModel.ReportTime = refreshed;
                    RefreshPreview(false);
                };
            }

            // Logo 恢复
            try
            {
                var img = CallaRio.Infrastructure.Data.LogoStorage.LoadForDisplay();
                if (img != null) headerLogoPictureBox.Image = img;
            }
            catch { }
            // 解析图片路径供后续使用
            try
            {
                // Writes or locates a logo file for the current image. On failure the path is
                // cleared, so logo output has no file to use.
                _logoPath = CallaRio.Infrastructure.Data.LogoStorage.EnsureLogoFile(headerLogoPictureBox?.Image);
                _reportViewModel.LogoPath = _logoPath;
            }
            catch { _logoPath = null; }

            // 双击 picture 切换 Logo
            if (headerLogoPictureBox != null)
            {
                headerLogoPictureBox.Cursor = Cursors.Hand;
                // Double-clicking the logo opens the change prompt.
                headerLogoPictureBox.DoubleClick += (_, __) => PromptChangeLogo();
                _logoToolTip.SetToolTip(headerLogoPictureBox, "双击更换页眉 Logo");
            }
        }

        // ================= 进度与状态管理 =================

        private int _progressOwners = 0;

        /// <summary>
        /// Reference-counted progress. Only the first owner resets and shows the bar; later owners
        /// replace just its text. Example: two tasks begin (count 2), the first ends (count 1, bar
        /// untouched), the second ends (count 0, bar full with success state).
        /// </summary>
        private void BeginLongTask(string text)
        {
            if (_progressOwners == 0)
            {
                // 第一个长任务 -> 显示进度条
                Progress.Value = 0;
                Progress.State = AntdUI.TType.None;
                Progress.Visible = true;
            }
            Progress.Text = text;
            _progressOwners++;
        }

        /// <summary>
        /// Callers pass a percentage.
        /// </summary>
        private void ReportProgress(int value, string text = null)
        {
            // Out-of-range values are clamped, so 120 shows as 100 and -5 as 0; the bar takes the
            // percentage as a fraction. A blank text keeps the current one.
            Progress.Value = Math.Clamp(value, 0, 100) / 100f;
            if (!string.IsNullOrWhiteSpace(text)) Progress.Text = text;
        }

        private void EndLongTask()
        {
            // A surplus end call is ignored, so the count never drops below zero.
            if (_progressOwners <= 0) return;
            _progressOwners--;
            if (_progressOwners == 0)
            {
                // Visibility is not changed here; the bar stays shown at full with the success
                // state.
                Progress.Value = 1;
                Progress.State = AntdUI.TType.Success;
            }
        }

        /// <summary>
        /// 功能:加载全部启动阶段所需数据（数据库、抽取、样本查询）。
        /// 这是前台启动流程的核心阻塞点。
        /// </summary>
        private async Task LoadStartupDataAsync()
        {
            // 阶段1：加载配置
            await SetStartupStageAsync("StartupLoadingTemplate");
            // Config and detail selection load before the selection check, so shell mode has them
            // as well.
            LoadConfig();
            SyncDetailSelectionFromWorkbenchNode();
            // Shell mode returns without opening the database, and _moduleDataLoaded stays false.
            if (!HasStartupSelection)
            {
                PrepareShellModeUi();
                return;
            }

            // 阶段2：加载数据库
            await SetStartupStageAsync("ProgressLoadingDatabase");
            // The database object is built off the UI thread. Each await in this method is
            // followed by ThrowIfStartupClosing before UI state is touched.
            _db = await Task.Run(() => new CallaRio.Infrastructure.Data.SqlDb(_dbPath, true));
            ThrowIfStartupClosing();
            // The language comes from the system only once. Setting the flag makes later runs keep
            // whatever language is already chosen.
            if (!CallaRio.Infrastructure.DbHelper.ModuleDeclare.LanguageOverrideSpecified)
            {
                CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID = CallaRio.Infrastructure.DbHelper.ModuleFunction.GetSystemLanuageID();
                CallaRio.Infrastructure.DbHelper.ModuleDeclare.LanguageOverrideSpecified = true;
            }
            CallaRio.Infrastructure.DbHelper.ModuleFunction.LoadUnitFormReg(CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID);
            ApplyLocalizationResources();
            // 语言改变后再加载数据库，保证本地化样本名称与轴选择器
            await Task.Run(() =>
            {
                // If either call returns false, an InvalidOperationException naming the path is
                // thrown on the worker thread and re-raised by the await.
                if (!CallaRio.Infrastructure.DbHelper.ModuleFunction.OpenDataAndTemplate(_dbPath, 0) || !CallaRio.Infrastructure.DbHelper.ModuleFunction.LoadDatabase(_dbPath))
                    throw new InvalidOperationException(CallaRio.Localization.LocalizationProvider.Format("ErrorLoadDatabase", _dbPath));
            });
            ThrowIfStartupClosing();
            // Axis channel names are localized again here, after the database is loaded.
            ApplyLocalizedAxisChannelNames();
            // Set only once the database loads, so the later steps can assume module data exists.
            _moduleDataLoaded = true;

            // 阶段3：抽取全样本 X/Y 数据（启动必需项）。
            await SetStartupStageAsync("ProgressGeneratingSeries");
            // Extraction completes before template options are rebuilt and before the sample table
            // is built.
            _extraction = await ExtractStartupDataAsync();
            ThrowIfStartupClosing();
            ApplyLocalizedCurveLayoutNames();
            RefreshTemplateOptions();

            // 阶段4：构建样本查询表
            await SetStartupStageAsync("ProgressBindingData");
            // The table is built on a worker thread from the path and the de-duplicated sample
            // list.
            _sampleTable = await Task.Run(() =>
                CallaRio.Features.Charting.SampleTableBuilder.Build(_dbPath, _samples));
            ThrowIfStartupClosing();
            // 在后台线程完成后，主线程执行 UI 初始化
            InitializeAxisCombos();
            ApplyInitialAxisSelection();
            ApplyAxisDefaultsFromConfig();
            SyncPlotSelectionFromWorkbenchNode(null);
            await SetStartupStageAsync("ProgressDrawingPlot");
            _startupDrawingPlot = true;
            try
            {
                DrawAll();
            }
            finally
            {
                _startupDrawingPlot = false;
            }

            // Tables bind after the plot is drawn, and workbench children are materialized only
            // once data exists.
            BindSampleTable();
            MaterializeWorkbenchChildrenAfterDataLoad();

            // 标题 & 环境
            try
            {
                // Takes the text after the last backslash up to the last dot. "D:\tests\run01.db"
                // gives "run01" and "D:\a\b.c.db" gives "b.c". The result is stored in the shared
                // module state and in the title.
                CallaRio.Infrastructure.DbHelper.ModuleDeclare.fileNameWithoutExtension = Regex.Match(_dbPath, @"[^\\]+(?=\.[^.]+$)").Value;
                Title.Text = CallaRio.Infrastructure.DbHelper.ModuleDeclare.fileNameWithoutExtension;
            }
            catch (Exception)
            {
                // On failure the title is set to a single space and the exception is rethrown to
                // the startup caller.
                Title.Text = " ";
                throw;
            }
        }

        /// <summary>
        /// 功能:空数据库启动模式的纯 UI 准备，不访问文件系统。
        /// </summary>
        private void PrepareShellModeUi()
        {
            // The constructor clears Text, so shell mode normally sets this fixed caption.
            if (string.IsNullOrWhiteSpace(this.Text))
            {
                this.Text = "CallaRio";
            }
        }

        // 处理快捷键：Ctrl+H 切换表头显示模式
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            // Returning true marks the key as handled. During startup this blocks every shortcut
            // and keystroke except Alt+F4, which still reaches the base handler to close the
            // window.
            if (_startupLoading && keyData != (System.Windows.Forms.Keys.Alt | System.Windows.Forms.Keys.F4))
            {
                return true;
            }
            // Ctrl+H
            if (keyData == (System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.H))
            {
                ToggleHeaderDisplayMode();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Flips between the two header modes and mirrors the choice into _config.UseSymbolHeader.
        /// Only the sample table is rebound; no data is re-extracted.
        /// </summary>
        private void ToggleHeaderDisplayMode()
        {
            _headerDisplayMode = _headerDisplayMode == ChartForm.HeaderDisplayMode.TitleWithSymbol
                ? ChartForm.HeaderDisplayMode.SymbolWithUnit
                : ChartForm.HeaderDisplayMode.TitleWithSymbol;

            // 同步配置中的副本，确保导出、打印与预览一致
            if (_config != null)
            {
                _config.UseSymbolHeader = _headerDisplayMode == ChartForm.HeaderDisplayMode.SymbolWithUnit;
            }

            // 仅刷新表头文本绑定与预览，避免触发抽取或重建报告
            BindSampleTable();
        }

        // ================= Localization helpers =================
        internal static string LocalizeText(string key, params object[] args)
        {
            // A blank key gives an empty string. Null or empty args use a plain lookup; otherwise
            // the arguments are formatted into the text.
            if (string.IsNullOrWhiteSpace(key)) return string.Empty;
            return args == null || args.Length <= 0
                ? Localization.LocalizationProvider.T(key)
                : Localization.LocalizationProvider.Format(key, args);
        }

        /// <summary>
        /// Shows an error notification and always returns DialogResult.None, so callers never get a
        /// user choice back.
        /// </summary>
        private DialogResult ShowError(string key, params object[] args)
        {
            ShowNotification(AntdUI.Notification.error, "PromptErrorTitle", key, args);
            return DialogResult.None;
        }
        private void ApplyLocalizationResources()
        {
            // Channel names are localized before the axis combos are refilled, and the refill
            // keeps the current selection.
            ApplyLocalizedAxisChannelNames();
            ApplyLocalizedPanelLabels();
            ApplyTooltipLocalization();
            // Re-apply combo (axis) items remapped through ChannelNameLocalizer for latest ModuleDeclare.LangugeID
            RefreshAxisComboItems(preserveSelection: true);
            ApplyFixFileColumnHeaders();

        }

        /// <summary>
        /// Sets each control's tooltip text from its localization key. Any control that is null is
        /// skipped.
        /// </summary>
        private void ApplyTooltipLocalization()
        {
            tooltipBottom?.SetTip(softwareUpdatesButton, Localization.LocalizationProvider.T("SoftwareUpdates"));
            if (tooltipBottom == null)
            {
                return;
            }

            if (templateSelector != null)
                tooltipBottom.SetTip(templateSelector, Localization.LocalizationProvider.T("TooltipTemplateSelect"));
            if (MubanEdit != null)
                tooltipBottom.SetTip(MubanEdit, Localization.LocalizationProvider.T("TooltipTemplateEdit"));
            if (MubanDel != null)
                tooltipBottom.SetTip(MubanDel, Localization.LocalizationProvider.T("TooltipTemplateDelete"));
            if (MubanSave != null)
                tooltipBottom.SetTip(MubanSave, Localization.LocalizationProvider.T("TooltipTemplateSave"));
            if (OpenCtd != null)
                tooltipBottom.SetTip(OpenCtd, Localization.LocalizationProvider.T("OpenCtdTitle"));
            if (PrintPdf != null)
                tooltipBottom.SetTip(PrintPdf, Localization.LocalizationProvider.T("TooltipExportPdf"));
            if (PrintWord != null)
                tooltipBottom.SetTip(PrintWord, Localization.LocalizationProvider.T("TooltipExportWord"));
            if (PrintHtml != null)
                tooltipBottom.SetTip(PrintHtml, Localization.LocalizationProvider.T("TooltipExportHtml"));
            if (PrintExcel != null)
                tooltipBottom.SetTip(PrintExcel, Localization.LocalizationProvider.T("TooltipExportExcel"));
            if (ExportCyclicExcel != null)
                tooltipBottom.SetTip(ExportCyclicExcel, Localization.LocalizationProvider.T("TooltipCyclicAnalysisExportExcel"));
            if (btn_global != null)
                tooltipBottom.SetTip(btn_global, Localization.LocalizationProvider.T("TooltipLanguageSwitch"));
            if (HelpBtn != null)
                tooltipBottom.SetTip(HelpBtn, Localization.LocalizationProvider.T("TooltipHelp"));
        }
    }
}

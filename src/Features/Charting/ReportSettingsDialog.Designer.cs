using System;
using AntdUI;
using CallaRio.Localization;
using CallaRio.Rendering;

namespace CallaRio.Features.Charting;

internal class ReportSettingsDialog : BorderlessForm
{
	private ReportFontOptions _fontOptions;

	private readonly global::System.Windows.Forms.FontDialog _fontDialog = new global::System.Windows.Forms.FontDialog();

	private global::AntdUI.Tabs tabs;

	private global::AntdUI.TabPage pageTab;

	private global::AntdUI.TabPage tableTab;

	private global::AntdUI.TabPage fontTab;

	private global::AntdUI.TabPage visibilityTab;

	private global::AntdUI.PageHeader pageHeader;

	private global::System.Windows.Forms.FlowLayoutPanel actionPanel;

	private global::AntdUI.Button okButton;

	private global::AntdUI.Button cancelButton;

	private global::System.Windows.Forms.TableLayoutPanel pagePanel;

	private global::System.Windows.Forms.TableLayoutPanel tablePanel;

	private global::System.Windows.Forms.TableLayoutPanel fontPanel;

	private global::System.Windows.Forms.TableLayoutPanel visibilityPanel;

	private global::AntdUI.Label lblPageSize;

	private global::AntdUI.Label lblOrientation;

	private global::AntdUI.Label lblMarginLeft;

	private global::AntdUI.Label lblMarginTop;

	private global::AntdUI.Label lblMarginRight;

	private global::AntdUI.Label lblMarginBottom;

	private global::AntdUI.Label lblInfoLine;

	private global::AntdUI.Label lblTableRow;

	private global::AntdUI.Label lblTableHeaderRow;

	private global::AntdUI.Label lblHeaderHeight;

	private global::AntdUI.Label lblFixFileRows;

	private global::AntdUI.Label lblDetailColumns;

	private global::AntdUI.Label lblAutoDetailColumns;

	private global::AntdUI.Label lblTableBorderStyle;

	private global::AntdUI.Label lblTitleFont;

	private global::AntdUI.Label lblSectionFont;

	private global::AntdUI.Label lblHeaderFont;

	private global::AntdUI.Label lblBodyFont;

	private global::AntdUI.Label lblInfoFont;

	private global::AntdUI.Label lblShowHeader;

	private global::AntdUI.Label lblShowFooter;

	private global::AntdUI.Label lblShowDate;

	private global::AntdUI.Label lblShowSign;

	private global::AntdUI.Label lblShowPlotGrid;

	private global::AntdUI.Label lblDateFormat;

	private global::System.Windows.Forms.ComboBox cboPageSize;

	private global::System.Windows.Forms.ComboBox cboOrientation;

	private global::System.Windows.Forms.ComboBox cboDateFormat;

	private global::System.Windows.Forms.NumericUpDown marginLeft;

	private global::System.Windows.Forms.NumericUpDown marginTop;

	private global::System.Windows.Forms.NumericUpDown marginRight;

	private global::System.Windows.Forms.NumericUpDown marginBottom;

	private global::System.Windows.Forms.NumericUpDown infoLine;

	private global::System.Windows.Forms.NumericUpDown tableRow;

	private global::System.Windows.Forms.NumericUpDown tableHeaderRow;

	private global::System.Windows.Forms.NumericUpDown headerHeight;

	private global::System.Windows.Forms.NumericUpDown fixFileRows;

	private global::System.Windows.Forms.NumericUpDown detailColumns;

	private global::System.Windows.Forms.CheckBox autoDetailColumns;

	private global::System.Windows.Forms.ComboBox cboTableBorderStyle;

	private global::System.Windows.Forms.CheckBox showHeader;

	private global::System.Windows.Forms.CheckBox showFooter;

	private global::System.Windows.Forms.CheckBox showDate;

	private global::System.Windows.Forms.CheckBox showSign;

	private global::System.Windows.Forms.CheckBox showPlotGrid;

	private global::AntdUI.Button titleFont;

	private global::AntdUI.Button sectionFont;

	private global::AntdUI.Button headerFont;

	private global::AntdUI.Button bodyFont;

	private global::AntdUI.Button infoFont;

	public ReportRenderOptions Options { get; private set; }

	public ReportSettingsDialog(ReportRenderOptions options)
	{
		Options = options;
		_fontOptions = options.FontOptions ?? new ReportFontOptions();
		InitializeComponent();
		InitializeSettings(options);
		HookSettingsEvents();
		ApplyLocalization();
	}

	private void ApplyLocalization()
	{
		((global::System.Windows.Forms.Control)(object)pageHeader).Text = LocalizationProvider.T("PrintDialogTitle");
		((global::System.Windows.Forms.Control)(object)pageTab).Text = LocalizationProvider.T("PrintDialogPageSize");
		((global::System.Windows.Forms.Control)(object)tableTab).Text = LocalizationProvider.T("ChartSectionData");
		((global::System.Windows.Forms.Control)(object)fontTab).Text = LocalizationProvider.T("PrintDialogFontFamily");
		((global::System.Windows.Forms.Control)(object)visibilityTab).Text = LocalizationProvider.T("PrintDialogShowHeader");
		((global::System.Windows.Forms.Control)(object)lblPageSize).Text = LocalizationProvider.T("PrintDialogPageSize");
		((global::System.Windows.Forms.Control)(object)lblOrientation).Text = LocalizationProvider.T("PrintDialogOrientation");
		((global::System.Windows.Forms.Control)(object)lblMarginLeft).Text = LocalizationProvider.T("PrintDialogMarginLeft");
		((global::System.Windows.Forms.Control)(object)lblMarginTop).Text = LocalizationProvider.T("PrintDialogMarginTop");
		((global::System.Windows.Forms.Control)(object)lblMarginRight).Text = LocalizationProvider.T("PrintDialogMarginRight");
		((global::System.Windows.Forms.Control)(object)lblMarginBottom).Text = LocalizationProvider.T("PrintDialogMarginBottom");
		((global::System.Windows.Forms.Control)(object)lblInfoLine).Text = LocalizationProvider.T("PrintDialogInfoLine");
		((global::System.Windows.Forms.Control)(object)lblTableRow).Text = LocalizationProvider.T("PrintDialogTableRow");
		((global::System.Windows.Forms.Control)(object)lblTableHeaderRow).Text = LocalizationProvider.T("PrintDialogTableHeaderRow");
		((global::System.Windows.Forms.Control)(object)lblHeaderHeight).Text = LocalizationProvider.T("PrintDialogHeaderHeight");
		((global::System.Windows.Forms.Control)(object)lblFixFileRows).Text = LocalizationProvider.T("PrintDialogFixFileRow");
		((global::System.Windows.Forms.Control)(object)lblDetailColumns).Text = LocalizationProvider.T("PrintDialogDetailColumns");
		((global::System.Windows.Forms.Control)(object)lblAutoDetailColumns).Text = LocalizationProvider.T("PrintDialogAutoDetailColumns");
		((global::System.Windows.Forms.Control)(object)lblTableBorderStyle).Text = LocalizationProvider.T("PrintDialogTableBorderStyle");
		((global::System.Windows.Forms.Control)(object)autoDetailColumns).Text = LocalizationProvider.T("CommonEnable");
		((global::System.Windows.Forms.Control)(object)lblShowHeader).Text = LocalizationProvider.T("PrintDialogShowHeader");
		((global::System.Windows.Forms.Control)(object)lblShowFooter).Text = LocalizationProvider.T("PrintDialogShowFooter");
		((global::System.Windows.Forms.Control)(object)lblShowDate).Text = LocalizationProvider.T("PrintDialogShowDate");
		((global::System.Windows.Forms.Control)(object)lblShowSign).Text = LocalizationProvider.T("PrintDialogShowSign");
		((global::System.Windows.Forms.Control)(object)lblShowPlotGrid).Text = LocalizationProvider.T("PrintDialogShowPlotGridBackground");
		((global::System.Windows.Forms.Control)(object)showHeader).Text = (((global::System.Windows.Forms.Control)(object)showFooter).Text = (((global::System.Windows.Forms.Control)(object)showDate).Text = (((global::System.Windows.Forms.Control)(object)showSign).Text = (((global::System.Windows.Forms.Control)(object)showPlotGrid).Text = LocalizationProvider.T("CommonEnable")))));
		((global::System.Windows.Forms.Control)(object)lblDateFormat).Text = LocalizationProvider.T("PrintDialogDateFormat");
		((global::System.Windows.Forms.Control)(object)lblTitleFont).Text = LocalizationProvider.T("PrintDialogTitleFont");
		((global::System.Windows.Forms.Control)(object)lblSectionFont).Text = LocalizationProvider.T("PrintDialogSectionFont");
		((global::System.Windows.Forms.Control)(object)lblHeaderFont).Text = LocalizationProvider.T("PrintDialogHeaderFont");
		((global::System.Windows.Forms.Control)(object)lblBodyFont).Text = LocalizationProvider.T("PrintDialogBodyFont");
		((global::System.Windows.Forms.Control)(object)lblInfoFont).Text = LocalizationProvider.T("PrintDialogInfoFont");
		((global::System.Windows.Forms.Control)(object)okButton).Text = LocalizationProvider.T("CommonOk");
		((global::System.Windows.Forms.Control)(object)cancelButton).Text = LocalizationProvider.T("CommonCancel");
		SetItems(cboOrientation, "PrintDialogOrientationPortrait", "PrintDialogOrientationLandscape");
		SetItems(cboDateFormat, "PrintDialogDateFormatShortDate", "PrintDialogDateFormatIsoDate", "PrintDialogDateFormatDateTime");
		SetItems(cboTableBorderStyle, "PrintDialogBorderStyleFull", "PrintDialogBorderStyleRowLines", "PrintDialogBorderStyleNone");
	}

	private static void SetItems(global::System.Windows.Forms.ComboBox combo, params string[] keys)
	{
		int selectedIndex = combo.SelectedIndex;
		combo.Items.Clear();
		foreach (string key in keys)
		{
			combo.Items.Add(LocalizationProvider.T(key));
		}
		combo.SelectedIndex = ((selectedIndex >= 0 && selectedIndex < combo.Items.Count) ? selectedIndex : ((combo.Items.Count > 0) ? 0 : (-1)));
	}

	private void InitializeSettings(ReportRenderOptions options)
	{
		cboPageSize.SelectedIndex = options.PageSize switch
		{
			ReportPageSize.A3 => 1, 
			ReportPageSize.A5 => 2, 
			_ => 0, 
		};
		cboOrientation.SelectedIndex = ((options.Orientation == ReportPageOrientation.Landscape) ? 1 : 0);
		cboDateFormat.SelectedIndex = options.DateFormat switch
		{
			ReportDateDisplayFormat.IsoDate => 1, 
			ReportDateDisplayFormat.DateTime => 2, 
			_ => 0, 
		};
		marginLeft.Value = (decimal)options.MarginLeftMm;
		marginTop.Value = (decimal)options.MarginTopMm;
		marginRight.Value = (decimal)options.MarginRightMm;
		marginBottom.Value = (decimal)options.MarginBottomMm;
		infoLine.Value = (decimal)options.InfoLineHeightMm;
		tableRow.Value = (decimal)options.TableRowHeightMm;
		tableHeaderRow.Value = (decimal)options.TableHeaderRowHeightMm;
		headerHeight.Value = (decimal)options.HeaderHeightMm;
		fixFileRows.Value = options.FixFileRow;
		detailColumns.Value = options.DetailColumnsPerSection;
		autoDetailColumns.Checked = options.AutoDetailColumns;
		cboTableBorderStyle.SelectedIndex = options.TableBorderStyle switch
		{
			TableBorderStyle.RowLines => 1, 
			TableBorderStyle.None => 2, 
			_ => 0, 
		};
		showHeader.Checked = options.ShowHeader;
		showFooter.Checked = options.ShowFooter;
		showDate.Checked = options.ShowDate;
		showSign.Checked = options.ShowSign;
		showPlotGrid.Checked = options.ShowPlotGridBackground;
		cboDateFormat.Enabled = showDate.Checked;
		UpdateFontButtons();
	}

	private void HookSettingsEvents()
	{
		System.Windows.Forms.ComboBox[] comboBoxes = new global::System.Windows.Forms.ComboBox[3] { cboPageSize, cboOrientation, cboDateFormat };
		foreach (global::System.Windows.Forms.ComboBox combobox in comboBoxes)
		{
			combobox.SelectedValueChanged += SettingsChanged;
		}
		global::System.Windows.Forms.NumericUpDown[] numericInputs = new global::System.Windows.Forms.NumericUpDown[10] { marginLeft, marginTop, marginRight, marginBottom, infoLine, tableRow, tableHeaderRow, headerHeight, fixFileRows, detailColumns };
		foreach (global::System.Windows.Forms.NumericUpDown nud in numericInputs)
		{
			nud.ValueChanged += SettingsChanged;
		}
		global::System.Windows.Forms.CheckBox[] checkBoxes = new global::System.Windows.Forms.CheckBox[5] { autoDetailColumns, showHeader, showFooter, showSign, showPlotGrid };
		foreach (global::System.Windows.Forms.CheckBox checkbox in checkBoxes)
		{
			checkbox.CheckedChanged += SettingsChanged;
		}
		showDate.CheckedChanged += delegate
		{
			cboDateFormat.Enabled = showDate.Checked;
			SettingsChanged(this, EventArgs.Empty);
		};
		((global::System.Windows.Forms.Control)(object)titleFont).Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Title = font
				};
			}, _fontOptions.Title);
		};
		((global::System.Windows.Forms.Control)(object)sectionFont).Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					SectionTitle = font
				};
			}, _fontOptions.SectionTitle);
		};
		((global::System.Windows.Forms.Control)(object)headerFont).Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Header = font
				};
			}, _fontOptions.Header);
		};
		((global::System.Windows.Forms.Control)(object)bodyFont).Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Body = font
				};
			}, _fontOptions.Body);
		};
		((global::System.Windows.Forms.Control)(object)infoFont).Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Info = font
				};
			}, _fontOptions.Info);
		};
		((global::System.Windows.Forms.Control)(object)okButton).Click += delegate
		{
			Options = BuildOptions();
			base.DialogResult = global::System.Windows.Forms.DialogResult.OK;
			((global::System.Windows.Forms.Form)this).Close();
		};
		((global::System.Windows.Forms.Control)(object)cancelButton).Click += delegate
		{
			base.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			((global::System.Windows.Forms.Form)this).Close();
		};
		pageHeader.BackClick += delegate
		{
			base.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			((global::System.Windows.Forms.Form)this).Close();
		};
	}

	private void SettingsChanged(object sender, EventArgs e)
	{
	}

	private ReportRenderOptions BuildOptions()
	{
		ReportRenderOptions result = Options with
		{
			PageSize = cboPageSize.SelectedIndex switch
			{
				1 => ReportPageSize.A3, 
				2 => ReportPageSize.A5, 
				_ => ReportPageSize.A4, 
			},
			Orientation = ((cboOrientation.SelectedIndex == 1) ? ReportPageOrientation.Landscape : ReportPageOrientation.Portrait),
			DateFormat = cboDateFormat.SelectedIndex switch
			{
				1 => ReportDateDisplayFormat.IsoDate, 
				2 => ReportDateDisplayFormat.DateTime, 
				_ => ReportDateDisplayFormat.ShortDate, 
			},
			MarginLeftMm = (double)marginLeft.Value,
			MarginTopMm = (double)marginTop.Value,
			MarginRightMm = (double)marginRight.Value,
			MarginBottomMm = (double)marginBottom.Value,
			InfoLineHeightMm = (double)infoLine.Value,
			TableRowHeightMm = (double)tableRow.Value,
			TableHeaderRowHeightMm = (double)tableHeaderRow.Value,
			HeaderHeightMm = (double)headerHeight.Value,
			FixFileRow = (int)fixFileRows.Value,
			DetailColumnsPerSection = (int)detailColumns.Value,
			TableBorderStyle = cboTableBorderStyle.SelectedIndex switch
			{
				1 => TableBorderStyle.RowLines, 
				2 => TableBorderStyle.None, 
				_ => TableBorderStyle.Full, 
			},
			AutoDetailColumns = autoDetailColumns.Checked,
			ShowHeader = showHeader.Checked,
			ShowFooter = showFooter.Checked,
			ShowDate = showDate.Checked,
			ShowSign = showSign.Checked,
			ShowPlotGridBackground = showPlotGrid.Checked,
			FontOptions = _fontOptions
		};
		return result;
	}

	private void PickFont(Action<FontSpec> setter, FontSpec current)
	{
		using global::System.Drawing.Font source = new global::System.Drawing.Font(current.FontFamily, (float)current.Size, current.Style);
		_fontDialog.Font = source;
		if (((global::System.Windows.Forms.CommonDialog)(object)_fontDialog).ShowDialog((global::System.Windows.Forms.IWin32Window)(object)this) == global::System.Windows.Forms.DialogResult.OK)
		{
			setter(new FontSpec(_fontDialog.Font.FontFamily.Name, _fontDialog.Font.Size, _fontDialog.Font.Style));
			UpdateFontButtons();
		}
	}

	private void UpdateFontButtons()
	{
		((global::System.Windows.Forms.Control)(object)titleFont).Text = Describe(_fontOptions.Title);
		((global::System.Windows.Forms.Control)(object)sectionFont).Text = Describe(_fontOptions.SectionTitle);
		((global::System.Windows.Forms.Control)(object)headerFont).Text = Describe(_fontOptions.Header);
		((global::System.Windows.Forms.Control)(object)bodyFont).Text = Describe(_fontOptions.Body);
		((global::System.Windows.Forms.Control)(object)infoFont).Text = Describe(_fontOptions.Info);
	}

	private static string Describe(FontSpec spec)
	{
		return $"{spec.FontFamily}, {spec.Size:0.#}pt";
	}

	private void InitializeComponent()
	{
		AntdUI.Tabs.StyleLine styleLine = new AntdUI.Tabs.StyleLine();
		this.pageHeader = new AntdUI.PageHeader();
		this.tabs = new AntdUI.Tabs();
		this.pageTab = new AntdUI.TabPage();
		this.pagePanel = new System.Windows.Forms.TableLayoutPanel();
		this.lblPageSize = new AntdUI.Label();
		this.cboPageSize = new System.Windows.Forms.ComboBox();
		this.lblOrientation = new AntdUI.Label();
		this.cboOrientation = new System.Windows.Forms.ComboBox();
		this.lblMarginLeft = new AntdUI.Label();
		this.marginLeft = new System.Windows.Forms.NumericUpDown();
		this.lblMarginTop = new AntdUI.Label();
		this.marginTop = new System.Windows.Forms.NumericUpDown();
		this.lblMarginRight = new AntdUI.Label();
		this.marginRight = new System.Windows.Forms.NumericUpDown();
		this.lblMarginBottom = new AntdUI.Label();
		this.marginBottom = new System.Windows.Forms.NumericUpDown();
		this.tableTab = new AntdUI.TabPage();
		this.tablePanel = new System.Windows.Forms.TableLayoutPanel();
		this.lblInfoLine = new AntdUI.Label();
		this.infoLine = new System.Windows.Forms.NumericUpDown();
		this.lblTableRow = new AntdUI.Label();
		this.tableRow = new System.Windows.Forms.NumericUpDown();
		this.lblTableHeaderRow = new AntdUI.Label();
		this.tableHeaderRow = new System.Windows.Forms.NumericUpDown();
		this.lblHeaderHeight = new AntdUI.Label();
		this.headerHeight = new System.Windows.Forms.NumericUpDown();
		this.lblFixFileRows = new AntdUI.Label();
		this.fixFileRows = new System.Windows.Forms.NumericUpDown();
		this.lblDetailColumns = new AntdUI.Label();
		this.detailColumns = new System.Windows.Forms.NumericUpDown();
		this.lblAutoDetailColumns = new AntdUI.Label();
		this.autoDetailColumns = new System.Windows.Forms.CheckBox();
		this.lblTableBorderStyle = new AntdUI.Label();
		this.cboTableBorderStyle = new System.Windows.Forms.ComboBox();
		this.fontTab = new AntdUI.TabPage();
		this.fontPanel = new System.Windows.Forms.TableLayoutPanel();
		this.lblTitleFont = new AntdUI.Label();
		this.titleFont = new AntdUI.Button();
		this.lblSectionFont = new AntdUI.Label();
		this.sectionFont = new AntdUI.Button();
		this.lblHeaderFont = new AntdUI.Label();
		this.headerFont = new AntdUI.Button();
		this.lblBodyFont = new AntdUI.Label();
		this.bodyFont = new AntdUI.Button();
		this.lblInfoFont = new AntdUI.Label();
		this.infoFont = new AntdUI.Button();
		this.visibilityTab = new AntdUI.TabPage();
		this.visibilityPanel = new System.Windows.Forms.TableLayoutPanel();
		this.lblShowHeader = new AntdUI.Label();
		this.showHeader = new System.Windows.Forms.CheckBox();
		this.lblShowFooter = new AntdUI.Label();
		this.showFooter = new System.Windows.Forms.CheckBox();
		this.lblShowDate = new AntdUI.Label();
		this.showDate = new System.Windows.Forms.CheckBox();
		this.lblShowSign = new AntdUI.Label();
		this.showSign = new System.Windows.Forms.CheckBox();
		this.lblShowPlotGrid = new AntdUI.Label();
		this.showPlotGrid = new System.Windows.Forms.CheckBox();
		this.lblDateFormat = new AntdUI.Label();
		this.cboDateFormat = new System.Windows.Forms.ComboBox();
		this.actionPanel = new System.Windows.Forms.FlowLayoutPanel();
		this.okButton = new AntdUI.Button();
		this.cancelButton = new AntdUI.Button();
		this.tabs.SuspendLayout();
		this.pageTab.SuspendLayout();
		this.pagePanel.SuspendLayout();
		((global::System.ComponentModel.ISupportInitialize)this.marginLeft).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.marginTop).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.marginRight).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.marginBottom).BeginInit();
		this.tableTab.SuspendLayout();
		this.tablePanel.SuspendLayout();
		((global::System.ComponentModel.ISupportInitialize)this.infoLine).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.tableRow).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.tableHeaderRow).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.headerHeight).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.fixFileRows).BeginInit();
		((global::System.ComponentModel.ISupportInitialize)this.detailColumns).BeginInit();
		this.fontTab.SuspendLayout();
		this.fontPanel.SuspendLayout();
		this.visibilityTab.SuspendLayout();
		this.visibilityPanel.SuspendLayout();
		this.actionPanel.SuspendLayout();
		base.SuspendLayout();
		this.pageHeader.CloseSize = 42;
		this.pageHeader.DividerShow = true;
		((global::System.Windows.Forms.Control)(object)this.pageHeader).Dock = global::System.Windows.Forms.DockStyle.Top;
		((global::System.Windows.Forms.Control)(object)this.pageHeader).Location = new global::System.Drawing.Point(0, 0);
		((global::System.Windows.Forms.Control)(object)this.pageHeader).Name = "pageHeader";
		this.pageHeader.ShowButton = true;
		((global::System.Windows.Forms.Control)(object)this.pageHeader).Size = new global::System.Drawing.Size(534, 42);
		((global::System.Windows.Forms.Control)(object)this.pageHeader).TabIndex = 2;
		((global::System.Windows.Forms.Control)(object)this.pageHeader).Text = "页面设置";
		((global::System.Windows.Forms.Control)(object)this.tabs).Controls.Add(this.pageTab);
		((global::System.Windows.Forms.Control)(object)this.tabs).Controls.Add(this.tableTab);
		((global::System.Windows.Forms.Control)(object)this.tabs).Controls.Add(this.fontTab);
		((global::System.Windows.Forms.Control)(object)this.tabs).Controls.Add(this.visibilityTab);
		((global::System.Windows.Forms.Control)(object)this.tabs).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.tabs).Location = new global::System.Drawing.Point(0, 42);
		((global::System.Windows.Forms.Control)(object)this.tabs).Name = "tabs";
		this.tabs.Pages.Add(this.pageTab);
		this.tabs.Pages.Add(this.tableTab);
		this.tabs.Pages.Add(this.fontTab);
		this.tabs.Pages.Add(this.visibilityTab);
		((global::System.Windows.Forms.Control)(object)this.tabs).Size = new global::System.Drawing.Size(534, 430);
		this.tabs.Style = styleLine;
		((global::System.Windows.Forms.Control)(object)this.tabs).TabIndex = 0;
		((global::System.Windows.Forms.ScrollableControl)(object)this.pageTab).AutoScroll = true;
		((global::System.Windows.Forms.Control)(object)this.pageTab).Controls.Add(this.pagePanel);
		((global::System.Windows.Forms.Control)(object)this.pageTab).Location = new global::System.Drawing.Point(0, 30);
		((global::System.Windows.Forms.Control)(object)this.pageTab).Name = "pageTab";
		((global::System.Windows.Forms.Control)(object)this.pageTab).Size = new global::System.Drawing.Size(534, 400);
		((global::System.Windows.Forms.Control)(object)this.pageTab).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.pageTab).Text = "页面";
		((global::System.Windows.Forms.Control)(object)this.pagePanel).AutoSize = true;
		((global::System.Windows.Forms.Panel)(object)this.pagePanel).AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.pagePanel.ColumnCount = 2;
		this.pagePanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Absolute, 150f));
		this.pagePanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 100f));
		this.pagePanel.Controls.Add(this.lblPageSize, 0, 0);
		this.pagePanel.Controls.Add(this.cboPageSize, 1, 0);
		this.pagePanel.Controls.Add(this.lblOrientation, 0, 1);
		this.pagePanel.Controls.Add(this.cboOrientation, 1, 1);
		this.pagePanel.Controls.Add(this.lblMarginLeft, 0, 2);
		this.pagePanel.Controls.Add(this.marginLeft, 1, 2);
		this.pagePanel.Controls.Add(this.lblMarginTop, 0, 3);
		this.pagePanel.Controls.Add(this.marginTop, 1, 3);
		this.pagePanel.Controls.Add(this.lblMarginRight, 0, 4);
		this.pagePanel.Controls.Add(this.marginRight, 1, 4);
		this.pagePanel.Controls.Add(this.lblMarginBottom, 0, 5);
		this.pagePanel.Controls.Add(this.marginBottom, 1, 5);
		((global::System.Windows.Forms.Control)(object)this.pagePanel).Dock = global::System.Windows.Forms.DockStyle.Top;
		((global::System.Windows.Forms.Control)(object)this.pagePanel).Location = new global::System.Drawing.Point(0, 0);
		((global::System.Windows.Forms.Control)(object)this.pagePanel).Name = "pagePanel";
		((global::System.Windows.Forms.Control)(object)this.pagePanel).Padding = new global::System.Windows.Forms.Padding(12);
		this.pagePanel.RowCount = 6;
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		((global::System.Windows.Forms.Control)(object)this.pagePanel).Size = new global::System.Drawing.Size(534, 252);
		((global::System.Windows.Forms.Control)(object)this.pagePanel).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblPageSize).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblPageSize).Location = new global::System.Drawing.Point(15, 15);
		((global::System.Windows.Forms.Control)(object)this.lblPageSize).Name = "lblPageSize";
		((global::System.Windows.Forms.Control)(object)this.lblPageSize).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblPageSize).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblPageSize).Text = "页面大小";
		((global::System.Windows.Forms.Control)(object)this.cboPageSize).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboPageSize.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboPageSize.Items.AddRange(new object[3] { "A4", "A3", "A5" });
		((global::System.Windows.Forms.Control)(object)this.cboPageSize).Location = new global::System.Drawing.Point(165, 15);
		((global::System.Windows.Forms.Control)(object)this.cboPageSize).Name = "cboPageSize";
		((global::System.Windows.Forms.Control)(object)this.cboPageSize).Size = new global::System.Drawing.Size(354, 25);
		((global::System.Windows.Forms.Control)(object)this.cboPageSize).TabIndex = 1;
		((global::System.Windows.Forms.Control)(object)this.lblOrientation).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblOrientation).Location = new global::System.Drawing.Point(15, 53);
		((global::System.Windows.Forms.Control)(object)this.lblOrientation).Name = "lblOrientation";
		((global::System.Windows.Forms.Control)(object)this.lblOrientation).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblOrientation).TabIndex = 2;
		((global::System.Windows.Forms.Control)(object)this.lblOrientation).Text = "方向";
		((global::System.Windows.Forms.Control)(object)this.cboOrientation).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboOrientation.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboOrientation.Items.AddRange(new object[2] { "纵向", "横向" });
		((global::System.Windows.Forms.Control)(object)this.cboOrientation).Location = new global::System.Drawing.Point(165, 53);
		((global::System.Windows.Forms.Control)(object)this.cboOrientation).Name = "cboOrientation";
		((global::System.Windows.Forms.Control)(object)this.cboOrientation).Size = new global::System.Drawing.Size(354, 25);
		((global::System.Windows.Forms.Control)(object)this.cboOrientation).TabIndex = 3;
		((global::System.Windows.Forms.Control)(object)this.lblMarginLeft).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblMarginLeft).Location = new global::System.Drawing.Point(15, 91);
		((global::System.Windows.Forms.Control)(object)this.lblMarginLeft).Name = "lblMarginLeft";
		((global::System.Windows.Forms.Control)(object)this.lblMarginLeft).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblMarginLeft).TabIndex = 4;
		((global::System.Windows.Forms.Control)(object)this.lblMarginLeft).Text = "左边距 (mm)";
		this.marginLeft.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.marginLeft).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginLeft.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.marginLeft).Location = new global::System.Drawing.Point(165, 91);
		this.marginLeft.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.marginLeft).Name = "marginLeft";
		((global::System.Windows.Forms.Control)(object)this.marginLeft).Size = new global::System.Drawing.Size(354, 23);
		((global::System.Windows.Forms.Control)(object)this.marginLeft).TabIndex = 5;
		((global::System.Windows.Forms.Control)(object)this.lblMarginTop).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblMarginTop).Location = new global::System.Drawing.Point(15, 129);
		((global::System.Windows.Forms.Control)(object)this.lblMarginTop).Name = "lblMarginTop";
		((global::System.Windows.Forms.Control)(object)this.lblMarginTop).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblMarginTop).TabIndex = 6;
		((global::System.Windows.Forms.Control)(object)this.lblMarginTop).Text = "上边距 (mm)";
		this.marginTop.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.marginTop).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginTop.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.marginTop).Location = new global::System.Drawing.Point(165, 129);
		this.marginTop.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.marginTop).Name = "marginTop";
		((global::System.Windows.Forms.Control)(object)this.marginTop).Size = new global::System.Drawing.Size(354, 23);
		((global::System.Windows.Forms.Control)(object)this.marginTop).TabIndex = 7;
		((global::System.Windows.Forms.Control)(object)this.lblMarginRight).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblMarginRight).Location = new global::System.Drawing.Point(15, 167);
		((global::System.Windows.Forms.Control)(object)this.lblMarginRight).Name = "lblMarginRight";
		((global::System.Windows.Forms.Control)(object)this.lblMarginRight).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblMarginRight).TabIndex = 8;
		((global::System.Windows.Forms.Control)(object)this.lblMarginRight).Text = "右边距 (mm)";
		this.marginRight.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.marginRight).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginRight.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.marginRight).Location = new global::System.Drawing.Point(165, 167);
		this.marginRight.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.marginRight).Name = "marginRight";
		((global::System.Windows.Forms.Control)(object)this.marginRight).Size = new global::System.Drawing.Size(354, 23);
		((global::System.Windows.Forms.Control)(object)this.marginRight).TabIndex = 9;
		((global::System.Windows.Forms.Control)(object)this.lblMarginBottom).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblMarginBottom).Location = new global::System.Drawing.Point(15, 205);
		((global::System.Windows.Forms.Control)(object)this.lblMarginBottom).Name = "lblMarginBottom";
		((global::System.Windows.Forms.Control)(object)this.lblMarginBottom).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblMarginBottom).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblMarginBottom).Text = "下边距 (mm)";
		this.marginBottom.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.marginBottom).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginBottom.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.marginBottom).Location = new global::System.Drawing.Point(165, 205);
		this.marginBottom.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.marginBottom).Name = "marginBottom";
		((global::System.Windows.Forms.Control)(object)this.marginBottom).Size = new global::System.Drawing.Size(354, 23);
		((global::System.Windows.Forms.Control)(object)this.marginBottom).TabIndex = 1;
		((global::System.Windows.Forms.ScrollableControl)(object)this.tableTab).AutoScroll = true;
		((global::System.Windows.Forms.Control)(object)this.tableTab).Controls.Add(this.tablePanel);
		((global::System.Windows.Forms.Control)(object)this.tableTab).Location = new global::System.Drawing.Point(-1120, -1040);
		((global::System.Windows.Forms.Control)(object)this.tableTab).Name = "tableTab";
		((global::System.Windows.Forms.Control)(object)this.tableTab).Size = new global::System.Drawing.Size(560, 520);
		((global::System.Windows.Forms.Control)(object)this.tableTab).TabIndex = 1;
		((global::System.Windows.Forms.Control)(object)this.tableTab).Text = "表格";
		((global::System.Windows.Forms.Control)(object)this.tablePanel).AutoSize = true;
		((global::System.Windows.Forms.Panel)(object)this.tablePanel).AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.tablePanel.ColumnCount = 2;
		this.tablePanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Absolute, 150f));
		this.tablePanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 100f));
		this.tablePanel.Controls.Add(this.lblInfoLine, 0, 0);
		this.tablePanel.Controls.Add(this.infoLine, 1, 0);
		this.tablePanel.Controls.Add(this.lblTableRow, 0, 1);
		this.tablePanel.Controls.Add(this.tableRow, 1, 1);
		this.tablePanel.Controls.Add(this.lblTableHeaderRow, 0, 2);
		this.tablePanel.Controls.Add(this.tableHeaderRow, 1, 2);
		this.tablePanel.Controls.Add(this.lblHeaderHeight, 0, 3);
		this.tablePanel.Controls.Add(this.headerHeight, 1, 3);
		this.tablePanel.Controls.Add(this.lblFixFileRows, 0, 4);
		this.tablePanel.Controls.Add(this.fixFileRows, 1, 4);
		this.tablePanel.Controls.Add(this.lblDetailColumns, 0, 5);
		this.tablePanel.Controls.Add(this.detailColumns, 1, 5);
		this.tablePanel.Controls.Add(this.lblAutoDetailColumns, 0, 6);
		this.tablePanel.Controls.Add(this.autoDetailColumns, 1, 6);
		this.tablePanel.Controls.Add(this.lblTableBorderStyle, 0, 7);
		this.tablePanel.Controls.Add(this.cboTableBorderStyle, 1, 7);
		((global::System.Windows.Forms.Control)(object)this.tablePanel).Dock = global::System.Windows.Forms.DockStyle.Top;
		((global::System.Windows.Forms.Control)(object)this.tablePanel).Location = new global::System.Drawing.Point(0, 0);
		((global::System.Windows.Forms.Control)(object)this.tablePanel).Name = "tablePanel";
		((global::System.Windows.Forms.Control)(object)this.tablePanel).Padding = new global::System.Windows.Forms.Padding(12);
		this.tablePanel.RowCount = 8;
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		((global::System.Windows.Forms.Control)(object)this.tablePanel).Size = new global::System.Drawing.Size(560, 328);
		((global::System.Windows.Forms.Control)(object)this.tablePanel).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblInfoLine).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblInfoLine).Location = new global::System.Drawing.Point(15, 15);
		((global::System.Windows.Forms.Control)(object)this.lblInfoLine).Name = "lblInfoLine";
		((global::System.Windows.Forms.Control)(object)this.lblInfoLine).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblInfoLine).TabIndex = 2;
		((global::System.Windows.Forms.Control)(object)this.lblInfoLine).Text = "信息行高 (mm)";
		this.infoLine.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.infoLine).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.infoLine.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.infoLine).Location = new global::System.Drawing.Point(165, 15);
		this.infoLine.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.infoLine).Name = "infoLine";
		((global::System.Windows.Forms.Control)(object)this.infoLine).Size = new global::System.Drawing.Size(380, 23);
		((global::System.Windows.Forms.Control)(object)this.infoLine).TabIndex = 3;
		((global::System.Windows.Forms.Control)(object)this.lblTableRow).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblTableRow).Location = new global::System.Drawing.Point(15, 53);
		((global::System.Windows.Forms.Control)(object)this.lblTableRow).Name = "lblTableRow";
		((global::System.Windows.Forms.Control)(object)this.lblTableRow).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblTableRow).TabIndex = 4;
		((global::System.Windows.Forms.Control)(object)this.lblTableRow).Text = "表格行高 (mm)";
		this.tableRow.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.tableRow).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.tableRow.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.tableRow).Location = new global::System.Drawing.Point(165, 53);
		this.tableRow.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.tableRow).Name = "tableRow";
		((global::System.Windows.Forms.Control)(object)this.tableRow).Size = new global::System.Drawing.Size(380, 23);
		((global::System.Windows.Forms.Control)(object)this.tableRow).TabIndex = 5;
		((global::System.Windows.Forms.Control)(object)this.lblTableHeaderRow).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblTableHeaderRow).Location = new global::System.Drawing.Point(15, 91);
		((global::System.Windows.Forms.Control)(object)this.lblTableHeaderRow).Name = "lblTableHeaderRow";
		((global::System.Windows.Forms.Control)(object)this.lblTableHeaderRow).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblTableHeaderRow).TabIndex = 6;
		((global::System.Windows.Forms.Control)(object)this.lblTableHeaderRow).Text = "表头行高 (mm)";
		this.tableHeaderRow.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.tableHeaderRow).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.tableHeaderRow.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.tableHeaderRow).Location = new global::System.Drawing.Point(165, 91);
		this.tableHeaderRow.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.tableHeaderRow).Name = "tableHeaderRow";
		((global::System.Windows.Forms.Control)(object)this.tableHeaderRow).Size = new global::System.Drawing.Size(380, 23);
		((global::System.Windows.Forms.Control)(object)this.tableHeaderRow).TabIndex = 7;
		((global::System.Windows.Forms.Control)(object)this.lblHeaderHeight).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblHeaderHeight).Location = new global::System.Drawing.Point(15, 129);
		((global::System.Windows.Forms.Control)(object)this.lblHeaderHeight).Name = "lblHeaderHeight";
		((global::System.Windows.Forms.Control)(object)this.lblHeaderHeight).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblHeaderHeight).TabIndex = 8;
		((global::System.Windows.Forms.Control)(object)this.lblHeaderHeight).Text = "页眉高度 (mm)";
		this.headerHeight.DecimalPlaces = 1;
		((global::System.Windows.Forms.Control)(object)this.headerHeight).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.headerHeight.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		((global::System.Windows.Forms.Control)(object)this.headerHeight).Location = new global::System.Drawing.Point(165, 129);
		this.headerHeight.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.headerHeight).Name = "headerHeight";
		((global::System.Windows.Forms.Control)(object)this.headerHeight).Size = new global::System.Drawing.Size(380, 23);
		((global::System.Windows.Forms.Control)(object)this.headerHeight).TabIndex = 9;
		((global::System.Windows.Forms.Control)(object)this.lblFixFileRows).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblFixFileRows).Location = new global::System.Drawing.Point(15, 167);
		((global::System.Windows.Forms.Control)(object)this.lblFixFileRows).Name = "lblFixFileRows";
		((global::System.Windows.Forms.Control)(object)this.lblFixFileRows).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblFixFileRows).TabIndex = 10;
		((global::System.Windows.Forms.Control)(object)this.lblFixFileRows).Text = "基础信息行数";
		((global::System.Windows.Forms.Control)(object)this.fixFileRows).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.fixFileRows).Location = new global::System.Drawing.Point(165, 167);
		this.fixFileRows.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.fixFileRows).Name = "fixFileRows";
		((global::System.Windows.Forms.Control)(object)this.fixFileRows).Size = new global::System.Drawing.Size(380, 23);
		((global::System.Windows.Forms.Control)(object)this.fixFileRows).TabIndex = 11;
		((global::System.Windows.Forms.Control)(object)this.lblDetailColumns).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblDetailColumns).Location = new global::System.Drawing.Point(15, 205);
		((global::System.Windows.Forms.Control)(object)this.lblDetailColumns).Name = "lblDetailColumns";
		((global::System.Windows.Forms.Control)(object)this.lblDetailColumns).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblDetailColumns).TabIndex = 12;
		((global::System.Windows.Forms.Control)(object)this.lblDetailColumns).Text = "明细列数";
		((global::System.Windows.Forms.Control)(object)this.detailColumns).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.detailColumns).Location = new global::System.Drawing.Point(165, 205);
		this.detailColumns.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.detailColumns.Minimum = new global::System.Decimal(new int[4] { 1, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.detailColumns).Name = "detailColumns";
		((global::System.Windows.Forms.Control)(object)this.detailColumns).Size = new global::System.Drawing.Size(380, 23);
		((global::System.Windows.Forms.Control)(object)this.detailColumns).TabIndex = 13;
		this.detailColumns.Value = new global::System.Decimal(new int[4] { 1, 0, 0, 0 });
		((global::System.Windows.Forms.Control)(object)this.lblAutoDetailColumns).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblAutoDetailColumns).Location = new global::System.Drawing.Point(15, 243);
		((global::System.Windows.Forms.Control)(object)this.lblAutoDetailColumns).Name = "lblAutoDetailColumns";
		((global::System.Windows.Forms.Control)(object)this.lblAutoDetailColumns).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblAutoDetailColumns).TabIndex = 14;
		((global::System.Windows.Forms.Control)(object)this.lblAutoDetailColumns).Text = "自动列分配";
		((global::System.Windows.Forms.Control)(object)this.autoDetailColumns).Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		((global::System.Windows.Forms.Control)(object)this.autoDetailColumns).Location = new global::System.Drawing.Point(165, 243);
		((global::System.Windows.Forms.Control)(object)this.autoDetailColumns).Name = "autoDetailColumns";
		((global::System.Windows.Forms.Control)(object)this.autoDetailColumns).Size = new global::System.Drawing.Size(80, 32);
		((global::System.Windows.Forms.Control)(object)this.autoDetailColumns).TabIndex = 15;
		((global::System.Windows.Forms.Control)(object)this.autoDetailColumns).Text = "启用";
		((global::System.Windows.Forms.Control)(object)this.lblTableBorderStyle).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblTableBorderStyle).Location = new global::System.Drawing.Point(15, 281);
		((global::System.Windows.Forms.Control)(object)this.lblTableBorderStyle).Name = "lblTableBorderStyle";
		((global::System.Windows.Forms.Control)(object)this.lblTableBorderStyle).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblTableBorderStyle).TabIndex = 16;
		((global::System.Windows.Forms.Control)(object)this.lblTableBorderStyle).Text = "表格边框";
		((global::System.Windows.Forms.Control)(object)this.cboTableBorderStyle).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboTableBorderStyle.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboTableBorderStyle.Items.AddRange(new object[3] { "完整边框", "行边框", "无边框" });
		((global::System.Windows.Forms.Control)(object)this.cboTableBorderStyle).Location = new global::System.Drawing.Point(165, 281);
		((global::System.Windows.Forms.Control)(object)this.cboTableBorderStyle).Name = "cboTableBorderStyle";
		((global::System.Windows.Forms.Control)(object)this.cboTableBorderStyle).Size = new global::System.Drawing.Size(380, 25);
		((global::System.Windows.Forms.Control)(object)this.cboTableBorderStyle).TabIndex = 17;
		((global::System.Windows.Forms.ScrollableControl)(object)this.fontTab).AutoScroll = true;
		((global::System.Windows.Forms.Control)(object)this.fontTab).Controls.Add(this.fontPanel);
		((global::System.Windows.Forms.Control)(object)this.fontTab).Location = new global::System.Drawing.Point(-1120, -1040);
		((global::System.Windows.Forms.Control)(object)this.fontTab).Name = "fontTab";
		((global::System.Windows.Forms.Control)(object)this.fontTab).Size = new global::System.Drawing.Size(560, 520);
		((global::System.Windows.Forms.Control)(object)this.fontTab).TabIndex = 2;
		((global::System.Windows.Forms.Control)(object)this.fontTab).Text = "字体";
		((global::System.Windows.Forms.Control)(object)this.fontPanel).AutoSize = true;
		((global::System.Windows.Forms.Panel)(object)this.fontPanel).AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.fontPanel.ColumnCount = 2;
		this.fontPanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Absolute, 150f));
		this.fontPanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 100f));
		this.fontPanel.Controls.Add(this.lblTitleFont, 0, 0);
		this.fontPanel.Controls.Add(this.titleFont, 1, 0);
		this.fontPanel.Controls.Add(this.lblSectionFont, 0, 1);
		this.fontPanel.Controls.Add(this.sectionFont, 1, 1);
		this.fontPanel.Controls.Add(this.lblHeaderFont, 0, 2);
		this.fontPanel.Controls.Add(this.headerFont, 1, 2);
		this.fontPanel.Controls.Add(this.lblBodyFont, 0, 3);
		this.fontPanel.Controls.Add(this.bodyFont, 1, 3);
		this.fontPanel.Controls.Add(this.lblInfoFont, 0, 4);
		this.fontPanel.Controls.Add(this.infoFont, 1, 4);
		((global::System.Windows.Forms.Control)(object)this.fontPanel).Dock = global::System.Windows.Forms.DockStyle.Top;
		((global::System.Windows.Forms.Control)(object)this.fontPanel).Location = new global::System.Drawing.Point(0, 0);
		((global::System.Windows.Forms.Control)(object)this.fontPanel).Name = "fontPanel";
		((global::System.Windows.Forms.Control)(object)this.fontPanel).Padding = new global::System.Windows.Forms.Padding(12);
		this.fontPanel.RowCount = 5;
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		((global::System.Windows.Forms.Control)(object)this.fontPanel).Size = new global::System.Drawing.Size(560, 214);
		((global::System.Windows.Forms.Control)(object)this.fontPanel).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblTitleFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblTitleFont).Location = new global::System.Drawing.Point(15, 15);
		((global::System.Windows.Forms.Control)(object)this.lblTitleFont).Name = "lblTitleFont";
		((global::System.Windows.Forms.Control)(object)this.lblTitleFont).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblTitleFont).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblTitleFont).Text = "标题字体";
		((global::System.Windows.Forms.Control)(object)this.titleFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.titleFont).Location = new global::System.Drawing.Point(165, 15);
		((global::System.Windows.Forms.Control)(object)this.titleFont).Name = "titleFont";
		((global::System.Windows.Forms.Control)(object)this.titleFont).Size = new global::System.Drawing.Size(380, 32);
		((global::System.Windows.Forms.Control)(object)this.titleFont).TabIndex = 1;
		((global::System.Windows.Forms.Control)(object)this.lblSectionFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblSectionFont).Location = new global::System.Drawing.Point(15, 53);
		((global::System.Windows.Forms.Control)(object)this.lblSectionFont).Name = "lblSectionFont";
		((global::System.Windows.Forms.Control)(object)this.lblSectionFont).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblSectionFont).TabIndex = 2;
		((global::System.Windows.Forms.Control)(object)this.lblSectionFont).Text = "区块标题字体";
		((global::System.Windows.Forms.Control)(object)this.sectionFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.sectionFont).Location = new global::System.Drawing.Point(165, 53);
		((global::System.Windows.Forms.Control)(object)this.sectionFont).Name = "sectionFont";
		((global::System.Windows.Forms.Control)(object)this.sectionFont).Size = new global::System.Drawing.Size(380, 32);
		((global::System.Windows.Forms.Control)(object)this.sectionFont).TabIndex = 3;
		((global::System.Windows.Forms.Control)(object)this.lblHeaderFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblHeaderFont).Location = new global::System.Drawing.Point(15, 91);
		((global::System.Windows.Forms.Control)(object)this.lblHeaderFont).Name = "lblHeaderFont";
		((global::System.Windows.Forms.Control)(object)this.lblHeaderFont).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblHeaderFont).TabIndex = 4;
		((global::System.Windows.Forms.Control)(object)this.lblHeaderFont).Text = "表头字体";
		((global::System.Windows.Forms.Control)(object)this.headerFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.headerFont).Location = new global::System.Drawing.Point(165, 91);
		((global::System.Windows.Forms.Control)(object)this.headerFont).Name = "headerFont";
		((global::System.Windows.Forms.Control)(object)this.headerFont).Size = new global::System.Drawing.Size(380, 32);
		((global::System.Windows.Forms.Control)(object)this.headerFont).TabIndex = 5;
		((global::System.Windows.Forms.Control)(object)this.lblBodyFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblBodyFont).Location = new global::System.Drawing.Point(15, 129);
		((global::System.Windows.Forms.Control)(object)this.lblBodyFont).Name = "lblBodyFont";
		((global::System.Windows.Forms.Control)(object)this.lblBodyFont).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblBodyFont).TabIndex = 6;
		((global::System.Windows.Forms.Control)(object)this.lblBodyFont).Text = "正文字体";
		((global::System.Windows.Forms.Control)(object)this.bodyFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.bodyFont).Location = new global::System.Drawing.Point(165, 129);
		((global::System.Windows.Forms.Control)(object)this.bodyFont).Name = "bodyFont";
		((global::System.Windows.Forms.Control)(object)this.bodyFont).Size = new global::System.Drawing.Size(380, 32);
		((global::System.Windows.Forms.Control)(object)this.bodyFont).TabIndex = 7;
		((global::System.Windows.Forms.Control)(object)this.lblInfoFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblInfoFont).Location = new global::System.Drawing.Point(15, 167);
		((global::System.Windows.Forms.Control)(object)this.lblInfoFont).Name = "lblInfoFont";
		((global::System.Windows.Forms.Control)(object)this.lblInfoFont).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblInfoFont).TabIndex = 8;
		((global::System.Windows.Forms.Control)(object)this.lblInfoFont).Text = "信息字体";
		((global::System.Windows.Forms.Control)(object)this.infoFont).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.infoFont).Location = new global::System.Drawing.Point(165, 167);
		((global::System.Windows.Forms.Control)(object)this.infoFont).Name = "infoFont";
		((global::System.Windows.Forms.Control)(object)this.infoFont).Size = new global::System.Drawing.Size(380, 32);
		((global::System.Windows.Forms.Control)(object)this.infoFont).TabIndex = 9;
		((global::System.Windows.Forms.ScrollableControl)(object)this.visibilityTab).AutoScroll = true;
		((global::System.Windows.Forms.Control)(object)this.visibilityTab).Controls.Add(this.visibilityPanel);
		((global::System.Windows.Forms.Control)(object)this.visibilityTab).Location = new global::System.Drawing.Point(-1120, -1040);
		((global::System.Windows.Forms.Control)(object)this.visibilityTab).Name = "visibilityTab";
		((global::System.Windows.Forms.Control)(object)this.visibilityTab).Size = new global::System.Drawing.Size(560, 520);
		((global::System.Windows.Forms.Control)(object)this.visibilityTab).TabIndex = 3;
		((global::System.Windows.Forms.Control)(object)this.visibilityTab).Text = "可见性";
		((global::System.Windows.Forms.Control)(object)this.visibilityPanel).AutoSize = true;
		((global::System.Windows.Forms.Panel)(object)this.visibilityPanel).AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
		this.visibilityPanel.ColumnCount = 2;
		this.visibilityPanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Absolute, 150f));
		this.visibilityPanel.ColumnStyles.Add(new global::System.Windows.Forms.ColumnStyle(global::System.Windows.Forms.SizeType.Percent, 100f));
		this.visibilityPanel.Controls.Add(this.lblShowHeader, 0, 0);
		this.visibilityPanel.Controls.Add(this.showHeader, 1, 0);
		this.visibilityPanel.Controls.Add(this.lblShowFooter, 0, 1);
		this.visibilityPanel.Controls.Add(this.showFooter, 1, 1);
		this.visibilityPanel.Controls.Add(this.lblShowDate, 0, 2);
		this.visibilityPanel.Controls.Add(this.showDate, 1, 2);
		this.visibilityPanel.Controls.Add(this.lblShowSign, 0, 3);
		this.visibilityPanel.Controls.Add(this.showSign, 1, 3);
		this.visibilityPanel.Controls.Add(this.lblShowPlotGrid, 0, 4);
		this.visibilityPanel.Controls.Add(this.showPlotGrid, 1, 4);
		this.visibilityPanel.Controls.Add(this.lblDateFormat, 0, 5);
		this.visibilityPanel.Controls.Add(this.cboDateFormat, 1, 5);
		((global::System.Windows.Forms.Control)(object)this.visibilityPanel).Dock = global::System.Windows.Forms.DockStyle.Top;
		((global::System.Windows.Forms.Control)(object)this.visibilityPanel).Location = new global::System.Drawing.Point(0, 0);
		((global::System.Windows.Forms.Control)(object)this.visibilityPanel).Name = "visibilityPanel";
		((global::System.Windows.Forms.Control)(object)this.visibilityPanel).Padding = new global::System.Windows.Forms.Padding(12);
		this.visibilityPanel.RowCount = 6;
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		((global::System.Windows.Forms.Control)(object)this.visibilityPanel).Size = new global::System.Drawing.Size(560, 252);
		((global::System.Windows.Forms.Control)(object)this.visibilityPanel).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblShowHeader).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblShowHeader).Location = new global::System.Drawing.Point(15, 15);
		((global::System.Windows.Forms.Control)(object)this.lblShowHeader).Name = "lblShowHeader";
		((global::System.Windows.Forms.Control)(object)this.lblShowHeader).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblShowHeader).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.lblShowHeader).Text = "显示页眉";
		((global::System.Windows.Forms.Control)(object)this.showHeader).Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		((global::System.Windows.Forms.Control)(object)this.showHeader).Location = new global::System.Drawing.Point(165, 15);
		((global::System.Windows.Forms.Control)(object)this.showHeader).Name = "showHeader";
		((global::System.Windows.Forms.Control)(object)this.showHeader).Size = new global::System.Drawing.Size(80, 32);
		((global::System.Windows.Forms.Control)(object)this.showHeader).TabIndex = 1;
		((global::System.Windows.Forms.Control)(object)this.showHeader).Text = "启用";
		((global::System.Windows.Forms.Control)(object)this.lblShowFooter).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblShowFooter).Location = new global::System.Drawing.Point(15, 53);
		((global::System.Windows.Forms.Control)(object)this.lblShowFooter).Name = "lblShowFooter";
		((global::System.Windows.Forms.Control)(object)this.lblShowFooter).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblShowFooter).TabIndex = 2;
		((global::System.Windows.Forms.Control)(object)this.lblShowFooter).Text = "显示页脚";
		((global::System.Windows.Forms.Control)(object)this.showFooter).Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		((global::System.Windows.Forms.Control)(object)this.showFooter).Location = new global::System.Drawing.Point(165, 53);
		((global::System.Windows.Forms.Control)(object)this.showFooter).Name = "showFooter";
		((global::System.Windows.Forms.Control)(object)this.showFooter).Size = new global::System.Drawing.Size(80, 32);
		((global::System.Windows.Forms.Control)(object)this.showFooter).TabIndex = 3;
		((global::System.Windows.Forms.Control)(object)this.showFooter).Text = "启用";
		((global::System.Windows.Forms.Control)(object)this.lblShowDate).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblShowDate).Location = new global::System.Drawing.Point(15, 91);
		((global::System.Windows.Forms.Control)(object)this.lblShowDate).Name = "lblShowDate";
		((global::System.Windows.Forms.Control)(object)this.lblShowDate).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblShowDate).TabIndex = 4;
		((global::System.Windows.Forms.Control)(object)this.lblShowDate).Text = "显示日期";
		((global::System.Windows.Forms.Control)(object)this.showDate).Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		((global::System.Windows.Forms.Control)(object)this.showDate).Location = new global::System.Drawing.Point(165, 91);
		((global::System.Windows.Forms.Control)(object)this.showDate).Name = "showDate";
		((global::System.Windows.Forms.Control)(object)this.showDate).Size = new global::System.Drawing.Size(80, 32);
		((global::System.Windows.Forms.Control)(object)this.showDate).TabIndex = 5;
		((global::System.Windows.Forms.Control)(object)this.showDate).Text = "启用";
		((global::System.Windows.Forms.Control)(object)this.lblShowSign).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblShowSign).Location = new global::System.Drawing.Point(15, 129);
		((global::System.Windows.Forms.Control)(object)this.lblShowSign).Name = "lblShowSign";
		((global::System.Windows.Forms.Control)(object)this.lblShowSign).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblShowSign).TabIndex = 6;
		((global::System.Windows.Forms.Control)(object)this.lblShowSign).Text = "显示签字区";
		((global::System.Windows.Forms.Control)(object)this.showSign).Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		((global::System.Windows.Forms.Control)(object)this.showSign).Location = new global::System.Drawing.Point(165, 129);
		((global::System.Windows.Forms.Control)(object)this.showSign).Name = "showSign";
		((global::System.Windows.Forms.Control)(object)this.showSign).Size = new global::System.Drawing.Size(80, 32);
		((global::System.Windows.Forms.Control)(object)this.showSign).TabIndex = 7;
		((global::System.Windows.Forms.Control)(object)this.showSign).Text = "启用";
		((global::System.Windows.Forms.Control)(object)this.lblShowPlotGrid).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblShowPlotGrid).Location = new global::System.Drawing.Point(15, 167);
		((global::System.Windows.Forms.Control)(object)this.lblShowPlotGrid).Name = "lblShowPlotGrid";
		((global::System.Windows.Forms.Control)(object)this.lblShowPlotGrid).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblShowPlotGrid).TabIndex = 8;
		((global::System.Windows.Forms.Control)(object)this.lblShowPlotGrid).Text = "显示绘图网格";
		((global::System.Windows.Forms.Control)(object)this.showPlotGrid).Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		((global::System.Windows.Forms.Control)(object)this.showPlotGrid).Location = new global::System.Drawing.Point(165, 167);
		((global::System.Windows.Forms.Control)(object)this.showPlotGrid).Name = "showPlotGrid";
		((global::System.Windows.Forms.Control)(object)this.showPlotGrid).Size = new global::System.Drawing.Size(80, 32);
		((global::System.Windows.Forms.Control)(object)this.showPlotGrid).TabIndex = 9;
		((global::System.Windows.Forms.Control)(object)this.showPlotGrid).Text = "启用";
		((global::System.Windows.Forms.Control)(object)this.lblDateFormat).Dock = global::System.Windows.Forms.DockStyle.Fill;
		((global::System.Windows.Forms.Control)(object)this.lblDateFormat).Location = new global::System.Drawing.Point(15, 205);
		((global::System.Windows.Forms.Control)(object)this.lblDateFormat).Name = "lblDateFormat";
		((global::System.Windows.Forms.Control)(object)this.lblDateFormat).Size = new global::System.Drawing.Size(144, 32);
		((global::System.Windows.Forms.Control)(object)this.lblDateFormat).TabIndex = 10;
		((global::System.Windows.Forms.Control)(object)this.lblDateFormat).Text = "日期格式";
		((global::System.Windows.Forms.Control)(object)this.cboDateFormat).Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboDateFormat.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboDateFormat.Items.AddRange(new object[3] { "短日期", "ISO 日期", "日期时间" });
		((global::System.Windows.Forms.Control)(object)this.cboDateFormat).Location = new global::System.Drawing.Point(165, 205);
		((global::System.Windows.Forms.Control)(object)this.cboDateFormat).Name = "cboDateFormat";
		((global::System.Windows.Forms.Control)(object)this.cboDateFormat).Size = new global::System.Drawing.Size(380, 25);
		((global::System.Windows.Forms.Control)(object)this.cboDateFormat).TabIndex = 11;
		((global::System.Windows.Forms.Control)(object)this.actionPanel).Controls.Add(this.okButton);
		((global::System.Windows.Forms.Control)(object)this.actionPanel).Controls.Add(this.cancelButton);
		((global::System.Windows.Forms.Control)(object)this.actionPanel).Dock = global::System.Windows.Forms.DockStyle.Bottom;
		this.actionPanel.FlowDirection = global::System.Windows.Forms.FlowDirection.RightToLeft;
		((global::System.Windows.Forms.Control)(object)this.actionPanel).Location = new global::System.Drawing.Point(0, 472);
		((global::System.Windows.Forms.Control)(object)this.actionPanel).Name = "actionPanel";
		((global::System.Windows.Forms.Control)(object)this.actionPanel).Padding = new global::System.Windows.Forms.Padding(12, 8, 12, 8);
		((global::System.Windows.Forms.Control)(object)this.actionPanel).Size = new global::System.Drawing.Size(534, 48);
		((global::System.Windows.Forms.Control)(object)this.actionPanel).TabIndex = 1;
		((global::System.Windows.Forms.Control)(object)this.okButton).Location = new global::System.Drawing.Point(425, 11);
		((global::System.Windows.Forms.Control)(object)this.okButton).Name = "okButton";
		((global::System.Windows.Forms.Control)(object)this.okButton).Size = new global::System.Drawing.Size(82, 32);
		((global::System.Windows.Forms.Control)(object)this.okButton).TabIndex = 0;
		((global::System.Windows.Forms.Control)(object)this.okButton).Text = "确定";
		this.okButton.Type = AntdUI.TTypeMini.Primary;
		((global::System.Windows.Forms.Control)(object)this.cancelButton).Location = new global::System.Drawing.Point(337, 11);
		((global::System.Windows.Forms.Control)(object)this.cancelButton).Name = "cancelButton";
		((global::System.Windows.Forms.Control)(object)this.cancelButton).Size = new global::System.Drawing.Size(82, 32);
		((global::System.Windows.Forms.Control)(object)this.cancelButton).TabIndex = 1;
		((global::System.Windows.Forms.Control)(object)this.cancelButton).Text = "取消";
		((global::System.Windows.Forms.ContainerControl)(object)this).ClientSize = new global::System.Drawing.Size(534, 520);
		((global::System.Windows.Forms.Control)(object)this).Controls.Add(this.tabs);
		((global::System.Windows.Forms.Control)(object)this).Controls.Add(this.actionPanel);
		((global::System.Windows.Forms.Control)(object)this).Controls.Add(this.pageHeader);
		((global::System.Windows.Forms.Form)(object)this).MaximizeBox = false;
		((global::System.Windows.Forms.Form)(object)this).MinimizeBox = false;
		((global::System.Windows.Forms.Form)(object)this).MinimumSize = new global::System.Drawing.Size(480, 520);
		((global::System.Windows.Forms.Control)(object)this).Name = "ReportSettingsDialog";
		((global::System.Windows.Forms.Form)(object)this).ShowInTaskbar = false;
		((global::System.Windows.Forms.Form)(object)this).StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "页面设置";
		this.tabs.ResumeLayout(false);
		this.pageTab.ResumeLayout(false);
		this.pageTab.PerformLayout();
		this.pagePanel.ResumeLayout(false);
		((global::System.ComponentModel.ISupportInitialize)this.marginLeft).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.marginTop).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.marginRight).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.marginBottom).EndInit();
		this.tableTab.ResumeLayout(false);
		this.tableTab.PerformLayout();
		this.tablePanel.ResumeLayout(false);
		((global::System.ComponentModel.ISupportInitialize)this.infoLine).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.tableRow).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.tableHeaderRow).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.headerHeight).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.fixFileRows).EndInit();
		((global::System.ComponentModel.ISupportInitialize)this.detailColumns).EndInit();
		this.fontTab.ResumeLayout(false);
		this.fontTab.PerformLayout();
		this.fontPanel.ResumeLayout(false);
		this.visibilityTab.ResumeLayout(false);
		this.visibilityTab.PerformLayout();
		this.visibilityPanel.ResumeLayout(false);
		this.actionPanel.ResumeLayout(false);
		base.ResumeLayout(false);
	}
}

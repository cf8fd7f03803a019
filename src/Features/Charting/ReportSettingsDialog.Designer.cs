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
		pageHeader.Text = LocalizationProvider.T("PrintDialogTitle");
		pageTab.Text = LocalizationProvider.T("PrintDialogPageSize");
		tableTab.Text = LocalizationProvider.T("ChartSectionData");
		fontTab.Text = LocalizationProvider.T("PrintDialogFontFamily");
		visibilityTab.Text = LocalizationProvider.T("PrintDialogShowHeader");
		lblPageSize.Text = LocalizationProvider.T("PrintDialogPageSize");
		lblOrientation.Text = LocalizationProvider.T("PrintDialogOrientation");
		lblMarginLeft.Text = LocalizationProvider.T("PrintDialogMarginLeft");
		lblMarginTop.Text = LocalizationProvider.T("PrintDialogMarginTop");
		lblMarginRight.Text = LocalizationProvider.T("PrintDialogMarginRight");
		lblMarginBottom.Text = LocalizationProvider.T("PrintDialogMarginBottom");
		lblInfoLine.Text = LocalizationProvider.T("PrintDialogInfoLine");
		lblTableRow.Text = LocalizationProvider.T("PrintDialogTableRow");
		lblTableHeaderRow.Text = LocalizationProvider.T("PrintDialogTableHeaderRow");
		lblHeaderHeight.Text = LocalizationProvider.T("PrintDialogHeaderHeight");
		lblFixFileRows.Text = LocalizationProvider.T("PrintDialogFixFileRow");
		lblDetailColumns.Text = LocalizationProvider.T("PrintDialogDetailColumns");
		lblAutoDetailColumns.Text = LocalizationProvider.T("PrintDialogAutoDetailColumns");
		lblTableBorderStyle.Text = LocalizationProvider.T("PrintDialogTableBorderStyle");
		autoDetailColumns.Text = LocalizationProvider.T("CommonEnable");
		lblShowHeader.Text = LocalizationProvider.T("PrintDialogShowHeader");
		lblShowFooter.Text = LocalizationProvider.T("PrintDialogShowFooter");
		lblShowDate.Text = LocalizationProvider.T("PrintDialogShowDate");
		lblShowSign.Text = LocalizationProvider.T("PrintDialogShowSign");
		lblShowPlotGrid.Text = LocalizationProvider.T("PrintDialogShowPlotGridBackground");
		showHeader.Text = (showFooter.Text = (showDate.Text = (showSign.Text = (showPlotGrid.Text = LocalizationProvider.T("CommonEnable")))));
		lblDateFormat.Text = LocalizationProvider.T("PrintDialogDateFormat");
		lblTitleFont.Text = LocalizationProvider.T("PrintDialogTitleFont");
		lblSectionFont.Text = LocalizationProvider.T("PrintDialogSectionFont");
		lblHeaderFont.Text = LocalizationProvider.T("PrintDialogHeaderFont");
		lblBodyFont.Text = LocalizationProvider.T("PrintDialogBodyFont");
		lblInfoFont.Text = LocalizationProvider.T("PrintDialogInfoFont");
		okButton.Text = LocalizationProvider.T("CommonOk");
		cancelButton.Text = LocalizationProvider.T("CommonCancel");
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
		titleFont.Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Title = font
				};
			}, _fontOptions.Title);
		};
		sectionFont.Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					SectionTitle = font
				};
			}, _fontOptions.SectionTitle);
		};
		headerFont.Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Header = font
				};
			}, _fontOptions.Header);
		};
		bodyFont.Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Body = font
				};
			}, _fontOptions.Body);
		};
		infoFont.Click += delegate
		{
			PickFont(delegate(FontSpec font)
			{
				_fontOptions = _fontOptions with
				{
					Info = font
				};
			}, _fontOptions.Info);
		};
		okButton.Click += delegate
		{
			Options = BuildOptions();
			base.DialogResult = global::System.Windows.Forms.DialogResult.OK;
			Close();
		};
		cancelButton.Click += delegate
		{
			base.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			Close();
		};
		pageHeader.BackClick += delegate
		{
			base.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
			Close();
		};
	}

	private void SettingsChanged(object sender, EventArgs e)
	{
	}

	private ReportRenderOptions BuildOptions()
	{
		return Options with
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
	}

	private void PickFont(Action<FontSpec> setter, FontSpec current)
	{
		using global::System.Drawing.Font source = new global::System.Drawing.Font(current.FontFamily, (float)current.Size, current.Style);
		_fontDialog.Font = source;
		if (_fontDialog.ShowDialog(this) == global::System.Windows.Forms.DialogResult.OK)
		{
			setter(new FontSpec(_fontDialog.Font.FontFamily.Name, _fontDialog.Font.Size, _fontDialog.Font.Style));
			UpdateFontButtons();
		}
	}

	private void UpdateFontButtons()
	{
		titleFont.Text = Describe(_fontOptions.Title);
		sectionFont.Text = Describe(_fontOptions.SectionTitle);
		headerFont.Text = Describe(_fontOptions.Header);
		bodyFont.Text = Describe(_fontOptions.Body);
		infoFont.Text = Describe(_fontOptions.Info);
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
		this.pageHeader.Dock = global::System.Windows.Forms.DockStyle.Top;
		this.pageHeader.Location = new global::System.Drawing.Point(0, 0);
		this.pageHeader.Name = "pageHeader";
		this.pageHeader.ShowButton = true;
		this.pageHeader.Size = new global::System.Drawing.Size(534, 42);
		this.pageHeader.TabIndex = 2;
		this.pageHeader.Text = "页面设置";
		this.tabs.Controls.Add(this.pageTab);
		this.tabs.Controls.Add(this.tableTab);
		this.tabs.Controls.Add(this.fontTab);
		this.tabs.Controls.Add(this.visibilityTab);
		this.tabs.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.tabs.Location = new global::System.Drawing.Point(0, 42);
		this.tabs.Name = "tabs";
		this.tabs.Pages.Add(this.pageTab);
		this.tabs.Pages.Add(this.tableTab);
		this.tabs.Pages.Add(this.fontTab);
		this.tabs.Pages.Add(this.visibilityTab);
		this.tabs.Size = new global::System.Drawing.Size(534, 430);
		this.tabs.Style = styleLine;
		this.tabs.TabIndex = 0;
		this.pageTab.AutoScroll = true;
		this.pageTab.Controls.Add(this.pagePanel);
		this.pageTab.Location = new global::System.Drawing.Point(0, 30);
		this.pageTab.Name = "pageTab";
		this.pageTab.Size = new global::System.Drawing.Size(534, 400);
		this.pageTab.TabIndex = 0;
		this.pageTab.Text = "页面";
		this.pagePanel.AutoSize = true;
		this.pagePanel.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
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
		this.pagePanel.Dock = global::System.Windows.Forms.DockStyle.Top;
		this.pagePanel.Location = new global::System.Drawing.Point(0, 0);
		this.pagePanel.Name = "pagePanel";
		this.pagePanel.Padding = new global::System.Windows.Forms.Padding(12);
		this.pagePanel.RowCount = 6;
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.pagePanel.Size = new global::System.Drawing.Size(534, 252);
		this.pagePanel.TabIndex = 0;
		this.lblPageSize.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblPageSize.Location = new global::System.Drawing.Point(15, 15);
		this.lblPageSize.Name = "lblPageSize";
		this.lblPageSize.Size = new global::System.Drawing.Size(144, 32);
		this.lblPageSize.TabIndex = 0;
		this.lblPageSize.Text = "页面大小";
		this.cboPageSize.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboPageSize.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboPageSize.Items.AddRange(new object[3] { "A4", "A3", "A5" });
		this.cboPageSize.Location = new global::System.Drawing.Point(165, 15);
		this.cboPageSize.Name = "cboPageSize";
		this.cboPageSize.Size = new global::System.Drawing.Size(354, 25);
		this.cboPageSize.TabIndex = 1;
		this.lblOrientation.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblOrientation.Location = new global::System.Drawing.Point(15, 53);
		this.lblOrientation.Name = "lblOrientation";
		this.lblOrientation.Size = new global::System.Drawing.Size(144, 32);
		this.lblOrientation.TabIndex = 2;
		this.lblOrientation.Text = "方向";
		this.cboOrientation.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboOrientation.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboOrientation.Items.AddRange(new object[2] { "纵向", "横向" });
		this.cboOrientation.Location = new global::System.Drawing.Point(165, 53);
		this.cboOrientation.Name = "cboOrientation";
		this.cboOrientation.Size = new global::System.Drawing.Size(354, 25);
		this.cboOrientation.TabIndex = 3;
		this.lblMarginLeft.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblMarginLeft.Location = new global::System.Drawing.Point(15, 91);
		this.lblMarginLeft.Name = "lblMarginLeft";
		this.lblMarginLeft.Size = new global::System.Drawing.Size(144, 32);
		this.lblMarginLeft.TabIndex = 4;
		this.lblMarginLeft.Text = "左边距 (mm)";
		this.marginLeft.DecimalPlaces = 1;
		this.marginLeft.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginLeft.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.marginLeft.Location = new global::System.Drawing.Point(165, 91);
		this.marginLeft.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.marginLeft.Name = "marginLeft";
		this.marginLeft.Size = new global::System.Drawing.Size(354, 23);
		this.marginLeft.TabIndex = 5;
		this.lblMarginTop.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblMarginTop.Location = new global::System.Drawing.Point(15, 129);
		this.lblMarginTop.Name = "lblMarginTop";
		this.lblMarginTop.Size = new global::System.Drawing.Size(144, 32);
		this.lblMarginTop.TabIndex = 6;
		this.lblMarginTop.Text = "上边距 (mm)";
		this.marginTop.DecimalPlaces = 1;
		this.marginTop.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginTop.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.marginTop.Location = new global::System.Drawing.Point(165, 129);
		this.marginTop.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.marginTop.Name = "marginTop";
		this.marginTop.Size = new global::System.Drawing.Size(354, 23);
		this.marginTop.TabIndex = 7;
		this.lblMarginRight.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblMarginRight.Location = new global::System.Drawing.Point(15, 167);
		this.lblMarginRight.Name = "lblMarginRight";
		this.lblMarginRight.Size = new global::System.Drawing.Size(144, 32);
		this.lblMarginRight.TabIndex = 8;
		this.lblMarginRight.Text = "右边距 (mm)";
		this.marginRight.DecimalPlaces = 1;
		this.marginRight.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginRight.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.marginRight.Location = new global::System.Drawing.Point(165, 167);
		this.marginRight.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.marginRight.Name = "marginRight";
		this.marginRight.Size = new global::System.Drawing.Size(354, 23);
		this.marginRight.TabIndex = 9;
		this.lblMarginBottom.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblMarginBottom.Location = new global::System.Drawing.Point(15, 205);
		this.lblMarginBottom.Name = "lblMarginBottom";
		this.lblMarginBottom.Size = new global::System.Drawing.Size(144, 32);
		this.lblMarginBottom.TabIndex = 0;
		this.lblMarginBottom.Text = "下边距 (mm)";
		this.marginBottom.DecimalPlaces = 1;
		this.marginBottom.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.marginBottom.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.marginBottom.Location = new global::System.Drawing.Point(165, 205);
		this.marginBottom.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.marginBottom.Name = "marginBottom";
		this.marginBottom.Size = new global::System.Drawing.Size(354, 23);
		this.marginBottom.TabIndex = 1;
		this.tableTab.AutoScroll = true;
		this.tableTab.Controls.Add(this.tablePanel);
		this.tableTab.Location = new global::System.Drawing.Point(-1120, -1040);
		this.tableTab.Name = "tableTab";
		this.tableTab.Size = new global::System.Drawing.Size(560, 520);
		this.tableTab.TabIndex = 1;
		this.tableTab.Text = "表格";
		this.tablePanel.AutoSize = true;
		this.tablePanel.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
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
		this.tablePanel.Dock = global::System.Windows.Forms.DockStyle.Top;
		this.tablePanel.Location = new global::System.Drawing.Point(0, 0);
		this.tablePanel.Name = "tablePanel";
		this.tablePanel.Padding = new global::System.Windows.Forms.Padding(12);
		this.tablePanel.RowCount = 8;
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.tablePanel.Size = new global::System.Drawing.Size(560, 328);
		this.tablePanel.TabIndex = 0;
		this.lblInfoLine.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblInfoLine.Location = new global::System.Drawing.Point(15, 15);
		this.lblInfoLine.Name = "lblInfoLine";
		this.lblInfoLine.Size = new global::System.Drawing.Size(144, 32);
		this.lblInfoLine.TabIndex = 2;
		this.lblInfoLine.Text = "信息行高 (mm)";
		this.infoLine.DecimalPlaces = 1;
		this.infoLine.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.infoLine.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.infoLine.Location = new global::System.Drawing.Point(165, 15);
		this.infoLine.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.infoLine.Name = "infoLine";
		this.infoLine.Size = new global::System.Drawing.Size(380, 23);
		this.infoLine.TabIndex = 3;
		this.lblTableRow.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblTableRow.Location = new global::System.Drawing.Point(15, 53);
		this.lblTableRow.Name = "lblTableRow";
		this.lblTableRow.Size = new global::System.Drawing.Size(144, 32);
		this.lblTableRow.TabIndex = 4;
		this.lblTableRow.Text = "表格行高 (mm)";
		this.tableRow.DecimalPlaces = 1;
		this.tableRow.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.tableRow.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.tableRow.Location = new global::System.Drawing.Point(165, 53);
		this.tableRow.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.tableRow.Name = "tableRow";
		this.tableRow.Size = new global::System.Drawing.Size(380, 23);
		this.tableRow.TabIndex = 5;
		this.lblTableHeaderRow.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblTableHeaderRow.Location = new global::System.Drawing.Point(15, 91);
		this.lblTableHeaderRow.Name = "lblTableHeaderRow";
		this.lblTableHeaderRow.Size = new global::System.Drawing.Size(144, 32);
		this.lblTableHeaderRow.TabIndex = 6;
		this.lblTableHeaderRow.Text = "表头行高 (mm)";
		this.tableHeaderRow.DecimalPlaces = 1;
		this.tableHeaderRow.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.tableHeaderRow.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.tableHeaderRow.Location = new global::System.Drawing.Point(165, 91);
		this.tableHeaderRow.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.tableHeaderRow.Name = "tableHeaderRow";
		this.tableHeaderRow.Size = new global::System.Drawing.Size(380, 23);
		this.tableHeaderRow.TabIndex = 7;
		this.lblHeaderHeight.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblHeaderHeight.Location = new global::System.Drawing.Point(15, 129);
		this.lblHeaderHeight.Name = "lblHeaderHeight";
		this.lblHeaderHeight.Size = new global::System.Drawing.Size(144, 32);
		this.lblHeaderHeight.TabIndex = 8;
		this.lblHeaderHeight.Text = "页眉高度 (mm)";
		this.headerHeight.DecimalPlaces = 1;
		this.headerHeight.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.headerHeight.Increment = new global::System.Decimal(new int[4] { 5, 0, 0, 65536 });
		this.headerHeight.Location = new global::System.Drawing.Point(165, 129);
		this.headerHeight.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.headerHeight.Name = "headerHeight";
		this.headerHeight.Size = new global::System.Drawing.Size(380, 23);
		this.headerHeight.TabIndex = 9;
		this.lblFixFileRows.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblFixFileRows.Location = new global::System.Drawing.Point(15, 167);
		this.lblFixFileRows.Name = "lblFixFileRows";
		this.lblFixFileRows.Size = new global::System.Drawing.Size(144, 32);
		this.lblFixFileRows.TabIndex = 10;
		this.lblFixFileRows.Text = "基础信息行数";
		this.fixFileRows.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.fixFileRows.Location = new global::System.Drawing.Point(165, 167);
		this.fixFileRows.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.fixFileRows.Name = "fixFileRows";
		this.fixFileRows.Size = new global::System.Drawing.Size(380, 23);
		this.fixFileRows.TabIndex = 11;
		this.lblDetailColumns.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblDetailColumns.Location = new global::System.Drawing.Point(15, 205);
		this.lblDetailColumns.Name = "lblDetailColumns";
		this.lblDetailColumns.Size = new global::System.Drawing.Size(144, 32);
		this.lblDetailColumns.TabIndex = 12;
		this.lblDetailColumns.Text = "明细列数";
		this.detailColumns.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.detailColumns.Location = new global::System.Drawing.Point(165, 205);
		this.detailColumns.Maximum = new global::System.Decimal(new int[4] { 9999, 0, 0, 0 });
		this.detailColumns.Minimum = new global::System.Decimal(new int[4] { 1, 0, 0, 0 });
		this.detailColumns.Name = "detailColumns";
		this.detailColumns.Size = new global::System.Drawing.Size(380, 23);
		this.detailColumns.TabIndex = 13;
		this.detailColumns.Value = new global::System.Decimal(new int[4] { 1, 0, 0, 0 });
		this.lblAutoDetailColumns.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblAutoDetailColumns.Location = new global::System.Drawing.Point(15, 243);
		this.lblAutoDetailColumns.Name = "lblAutoDetailColumns";
		this.lblAutoDetailColumns.Size = new global::System.Drawing.Size(144, 32);
		this.lblAutoDetailColumns.TabIndex = 14;
		this.lblAutoDetailColumns.Text = "自动列分配";
		this.autoDetailColumns.Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		this.autoDetailColumns.Location = new global::System.Drawing.Point(165, 243);
		this.autoDetailColumns.Name = "autoDetailColumns";
		this.autoDetailColumns.Size = new global::System.Drawing.Size(80, 32);
		this.autoDetailColumns.TabIndex = 15;
		this.autoDetailColumns.Text = "启用";
		this.lblTableBorderStyle.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblTableBorderStyle.Location = new global::System.Drawing.Point(15, 281);
		this.lblTableBorderStyle.Name = "lblTableBorderStyle";
		this.lblTableBorderStyle.Size = new global::System.Drawing.Size(144, 32);
		this.lblTableBorderStyle.TabIndex = 16;
		this.lblTableBorderStyle.Text = "表格边框";
		this.cboTableBorderStyle.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboTableBorderStyle.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboTableBorderStyle.Items.AddRange(new object[3] { "完整边框", "行边框", "无边框" });
		this.cboTableBorderStyle.Location = new global::System.Drawing.Point(165, 281);
		this.cboTableBorderStyle.Name = "cboTableBorderStyle";
		this.cboTableBorderStyle.Size = new global::System.Drawing.Size(380, 25);
		this.cboTableBorderStyle.TabIndex = 17;
		this.fontTab.AutoScroll = true;
		this.fontTab.Controls.Add(this.fontPanel);
		this.fontTab.Location = new global::System.Drawing.Point(-1120, -1040);
		this.fontTab.Name = "fontTab";
		this.fontTab.Size = new global::System.Drawing.Size(560, 520);
		this.fontTab.TabIndex = 2;
		this.fontTab.Text = "字体";
		this.fontPanel.AutoSize = true;
		this.fontPanel.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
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
		this.fontPanel.Dock = global::System.Windows.Forms.DockStyle.Top;
		this.fontPanel.Location = new global::System.Drawing.Point(0, 0);
		this.fontPanel.Name = "fontPanel";
		this.fontPanel.Padding = new global::System.Windows.Forms.Padding(12);
		this.fontPanel.RowCount = 5;
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.fontPanel.Size = new global::System.Drawing.Size(560, 214);
		this.fontPanel.TabIndex = 0;
		this.lblTitleFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblTitleFont.Location = new global::System.Drawing.Point(15, 15);
		this.lblTitleFont.Name = "lblTitleFont";
		this.lblTitleFont.Size = new global::System.Drawing.Size(144, 32);
		this.lblTitleFont.TabIndex = 0;
		this.lblTitleFont.Text = "标题字体";
		this.titleFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.titleFont.Location = new global::System.Drawing.Point(165, 15);
		this.titleFont.Name = "titleFont";
		this.titleFont.Size = new global::System.Drawing.Size(380, 32);
		this.titleFont.TabIndex = 1;
		this.lblSectionFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblSectionFont.Location = new global::System.Drawing.Point(15, 53);
		this.lblSectionFont.Name = "lblSectionFont";
		this.lblSectionFont.Size = new global::System.Drawing.Size(144, 32);
		this.lblSectionFont.TabIndex = 2;
		this.lblSectionFont.Text = "区块标题字体";
		this.sectionFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.sectionFont.Location = new global::System.Drawing.Point(165, 53);
		this.sectionFont.Name = "sectionFont";
		this.sectionFont.Size = new global::System.Drawing.Size(380, 32);
		this.sectionFont.TabIndex = 3;
		this.lblHeaderFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblHeaderFont.Location = new global::System.Drawing.Point(15, 91);
		this.lblHeaderFont.Name = "lblHeaderFont";
		this.lblHeaderFont.Size = new global::System.Drawing.Size(144, 32);
		this.lblHeaderFont.TabIndex = 4;
		this.lblHeaderFont.Text = "表头字体";
		this.headerFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.headerFont.Location = new global::System.Drawing.Point(165, 91);
		this.headerFont.Name = "headerFont";
		this.headerFont.Size = new global::System.Drawing.Size(380, 32);
		this.headerFont.TabIndex = 5;
		this.lblBodyFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblBodyFont.Location = new global::System.Drawing.Point(15, 129);
		this.lblBodyFont.Name = "lblBodyFont";
		this.lblBodyFont.Size = new global::System.Drawing.Size(144, 32);
		this.lblBodyFont.TabIndex = 6;
		this.lblBodyFont.Text = "正文字体";
		this.bodyFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.bodyFont.Location = new global::System.Drawing.Point(165, 129);
		this.bodyFont.Name = "bodyFont";
		this.bodyFont.Size = new global::System.Drawing.Size(380, 32);
		this.bodyFont.TabIndex = 7;
		this.lblInfoFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblInfoFont.Location = new global::System.Drawing.Point(15, 167);
		this.lblInfoFont.Name = "lblInfoFont";
		this.lblInfoFont.Size = new global::System.Drawing.Size(144, 32);
		this.lblInfoFont.TabIndex = 8;
		this.lblInfoFont.Text = "信息字体";
		this.infoFont.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.infoFont.Location = new global::System.Drawing.Point(165, 167);
		this.infoFont.Name = "infoFont";
		this.infoFont.Size = new global::System.Drawing.Size(380, 32);
		this.infoFont.TabIndex = 9;
		this.visibilityTab.AutoScroll = true;
		this.visibilityTab.Controls.Add(this.visibilityPanel);
		this.visibilityTab.Location = new global::System.Drawing.Point(-1120, -1040);
		this.visibilityTab.Name = "visibilityTab";
		this.visibilityTab.Size = new global::System.Drawing.Size(560, 520);
		this.visibilityTab.TabIndex = 3;
		this.visibilityTab.Text = "可见性";
		this.visibilityPanel.AutoSize = true;
		this.visibilityPanel.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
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
		this.visibilityPanel.Dock = global::System.Windows.Forms.DockStyle.Top;
		this.visibilityPanel.Location = new global::System.Drawing.Point(0, 0);
		this.visibilityPanel.Name = "visibilityPanel";
		this.visibilityPanel.Padding = new global::System.Windows.Forms.Padding(12);
		this.visibilityPanel.RowCount = 6;
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.RowStyles.Add(new global::System.Windows.Forms.RowStyle(global::System.Windows.Forms.SizeType.Absolute, 38f));
		this.visibilityPanel.Size = new global::System.Drawing.Size(560, 252);
		this.visibilityPanel.TabIndex = 0;
		this.lblShowHeader.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblShowHeader.Location = new global::System.Drawing.Point(15, 15);
		this.lblShowHeader.Name = "lblShowHeader";
		this.lblShowHeader.Size = new global::System.Drawing.Size(144, 32);
		this.lblShowHeader.TabIndex = 0;
		this.lblShowHeader.Text = "显示页眉";
		this.showHeader.Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		this.showHeader.Location = new global::System.Drawing.Point(165, 15);
		this.showHeader.Name = "showHeader";
		this.showHeader.Size = new global::System.Drawing.Size(80, 32);
		this.showHeader.TabIndex = 1;
		this.showHeader.Text = "启用";
		this.lblShowFooter.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblShowFooter.Location = new global::System.Drawing.Point(15, 53);
		this.lblShowFooter.Name = "lblShowFooter";
		this.lblShowFooter.Size = new global::System.Drawing.Size(144, 32);
		this.lblShowFooter.TabIndex = 2;
		this.lblShowFooter.Text = "显示页脚";
		this.showFooter.Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		this.showFooter.Location = new global::System.Drawing.Point(165, 53);
		this.showFooter.Name = "showFooter";
		this.showFooter.Size = new global::System.Drawing.Size(80, 32);
		this.showFooter.TabIndex = 3;
		this.showFooter.Text = "启用";
		this.lblShowDate.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblShowDate.Location = new global::System.Drawing.Point(15, 91);
		this.lblShowDate.Name = "lblShowDate";
		this.lblShowDate.Size = new global::System.Drawing.Size(144, 32);
		this.lblShowDate.TabIndex = 4;
		this.lblShowDate.Text = "显示日期";
		this.showDate.Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		this.showDate.Location = new global::System.Drawing.Point(165, 91);
		this.showDate.Name = "showDate";
		this.showDate.Size = new global::System.Drawing.Size(80, 32);
		this.showDate.TabIndex = 5;
		this.showDate.Text = "启用";
		this.lblShowSign.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblShowSign.Location = new global::System.Drawing.Point(15, 129);
		this.lblShowSign.Name = "lblShowSign";
		this.lblShowSign.Size = new global::System.Drawing.Size(144, 32);
		this.lblShowSign.TabIndex = 6;
		this.lblShowSign.Text = "显示签字区";
		this.showSign.Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		this.showSign.Location = new global::System.Drawing.Point(165, 129);
		this.showSign.Name = "showSign";
		this.showSign.Size = new global::System.Drawing.Size(80, 32);
		this.showSign.TabIndex = 7;
		this.showSign.Text = "启用";
		this.lblShowPlotGrid.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblShowPlotGrid.Location = new global::System.Drawing.Point(15, 167);
		this.lblShowPlotGrid.Name = "lblShowPlotGrid";
		this.lblShowPlotGrid.Size = new global::System.Drawing.Size(144, 32);
		this.lblShowPlotGrid.TabIndex = 8;
		this.lblShowPlotGrid.Text = "显示绘图网格";
		this.showPlotGrid.Anchor = global::System.Windows.Forms.AnchorStyles.Left;
		this.showPlotGrid.Location = new global::System.Drawing.Point(165, 167);
		this.showPlotGrid.Name = "showPlotGrid";
		this.showPlotGrid.Size = new global::System.Drawing.Size(80, 32);
		this.showPlotGrid.TabIndex = 9;
		this.showPlotGrid.Text = "启用";
		this.lblDateFormat.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.lblDateFormat.Location = new global::System.Drawing.Point(15, 205);
		this.lblDateFormat.Name = "lblDateFormat";
		this.lblDateFormat.Size = new global::System.Drawing.Size(144, 32);
		this.lblDateFormat.TabIndex = 10;
		this.lblDateFormat.Text = "日期格式";
		this.cboDateFormat.Dock = global::System.Windows.Forms.DockStyle.Fill;
		this.cboDateFormat.DropDownStyle = global::System.Windows.Forms.ComboBoxStyle.DropDownList;
		this.cboDateFormat.Items.AddRange(new object[3] { "短日期", "ISO 日期", "日期时间" });
		this.cboDateFormat.Location = new global::System.Drawing.Point(165, 205);
		this.cboDateFormat.Name = "cboDateFormat";
		this.cboDateFormat.Size = new global::System.Drawing.Size(380, 25);
		this.cboDateFormat.TabIndex = 11;
		this.actionPanel.Controls.Add(this.okButton);
		this.actionPanel.Controls.Add(this.cancelButton);
		this.actionPanel.Dock = global::System.Windows.Forms.DockStyle.Bottom;
		this.actionPanel.FlowDirection = global::System.Windows.Forms.FlowDirection.RightToLeft;
		this.actionPanel.Location = new global::System.Drawing.Point(0, 472);
		this.actionPanel.Name = "actionPanel";
		this.actionPanel.Padding = new global::System.Windows.Forms.Padding(12, 8, 12, 8);
		this.actionPanel.Size = new global::System.Drawing.Size(534, 48);
		this.actionPanel.TabIndex = 1;
		this.okButton.Location = new global::System.Drawing.Point(425, 11);
		this.okButton.Name = "okButton";
		this.okButton.Size = new global::System.Drawing.Size(82, 32);
		this.okButton.TabIndex = 0;
		this.okButton.Text = "确定";
		this.okButton.Type = AntdUI.TTypeMini.Primary;
		this.cancelButton.Location = new global::System.Drawing.Point(337, 11);
		this.cancelButton.Name = "cancelButton";
		this.cancelButton.Size = new global::System.Drawing.Size(82, 32);
		this.cancelButton.TabIndex = 1;
		this.cancelButton.Text = "取消";
		((global::System.Windows.Forms.ContainerControl)(object)this).ClientSize = new global::System.Drawing.Size(534, 520);
		this.Controls.Add(this.tabs);
		this.Controls.Add(this.actionPanel);
		this.Controls.Add(this.pageHeader);
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.MinimumSize = new global::System.Drawing.Size(480, 520);
		this.Name = "ReportSettingsDialog";
		this.ShowInTaskbar = false;
		this.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterParent;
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

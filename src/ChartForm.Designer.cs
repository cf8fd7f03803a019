using System.Windows.Forms;
using CallaRio.Controls.Workbench;

namespace CallaRio
{
    partial class ChartForm
    {
        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.sectionTreeEditor = new CallaRio.Controls.Workbench.SectionTreeEditorControl();
            this.fixfile = new FixFileBoxEditorControl();
            this._plotEditor = new PlotBoxEditorControl();
            this.plot = new OxyPlot.WindowsForms.PlotView();
            this.labelTime1 = new AntdUI.LabelTime();
            this.templateSelector = new System.Windows.Forms.ComboBox();
            this.infoTitleInput = new AntdUI.Input();
            this.yeimei = new System.Windows.Forms.Panel();
            this.headerLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.windowBar = new AntdUI.PageHeader();
            this.Title = new AntdUI.Label();
            this.panel1 = new AntdUI.Panel();
            this.MubanEdit = new AntdUI.Button();
            this.MubanDel = new AntdUI.Button();
            this.MubanSave = new AntdUI.Button();
            this.OpenCtd = new AntdUI.Button();
            this.PrintPdf = new AntdUI.Button();
            this.PrintWord = new AntdUI.Button();
            this.PrintHtml = new AntdUI.Button();
            this.PrintExcel = new AntdUI.Button();
            this.ExportCyclicExcel = new AntdUI.Button();
            this.btn_global = new AntdUI.Dropdown();
            this.HelpBtn = new AntdUI.Dropdown();
            this.softwareUpdatesButton = new AntdUI.Button();
            this.Progress = new AntdUI.Progress();
            this.sampleGrid = new AntdUI.Table();
            this.summaryGrid = new AntdUI.Table();
            this.previewPanel = new AntdUI.Panel();
            this._previewControl = new CallaRio.Controls.Preview.SilentPrintPreviewControl();
            this._previewToolbar = new System.Windows.Forms.ToolStrip();
            this.btnPrevPage = new System.Windows.Forms.ToolStripButton();
            this.btnNextPage = new System.Windows.Forms.ToolStripButton();
            this.btnZoomOut = new System.Windows.Forms.ToolStripButton();
            this.btnZoomIn = new System.Windows.Forms.ToolStripButton();
            this.btnZoomReset = new System.Windows.Forms.ToolStripButton();
            this.btnZoomAuto = new System.Windows.Forms.ToolStripButton();
            this.btnNodeHighlight = new System.Windows.Forms.ToolStripButton();
            this.splitPanle1 = new System.Windows.Forms.SplitContainer();
            this.rightWorkbenchLayout = new System.Windows.Forms.TableLayoutPanel();
            this.layoutMain = new System.Windows.Forms.TableLayoutPanel();
            this.workbenchBody = new AntdUI.Panel();
            this.startupSpin = new AntdUI.Spin();
            this.tooltipBottom = new AntdUI.TooltipComponent();
            yeimei.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.headerLogoPictureBox).BeginInit();
            this.windowBar.SuspendLayout();
            this.panel1.SuspendLayout();
            this.previewPanel.SuspendLayout();
            this._previewToolbar.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.splitPanle1).BeginInit();
            this.splitPanle1.Panel1.SuspendLayout();
            this.splitPanle1.Panel2.SuspendLayout();
            this.splitPanle1.SuspendLayout();
            this.rightWorkbenchLayout.SuspendLayout();
            this.layoutMain.SuspendLayout();
            this.workbenchBody.SuspendLayout();
            this.SuspendLayout();
            // 
            // sectionTreeEditor
            // 
            this.sectionTreeEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sectionTreeEditor.Location = new System.Drawing.Point(3, 3);
            this.sectionTreeEditor.Name = "sectionTreeEditor";
            this.sectionTreeEditor.Size = new System.Drawing.Size(363, 1046);
            this.sectionTreeEditor.TabIndex = 0;
            // 
            // fixfile
            // 
            this.fixfile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fixfile.Location = new System.Drawing.Point(0, 0);
            this.fixfile.Name = "fixfile";
            this.fixfile.Size = new System.Drawing.Size(538, 292);
            this.fixfile.TabIndex = 0;
            // 
            // _plotEditor
            // 
            this._plotEditor.Location = new System.Drawing.Point(0, 0);
            this._plotEditor.Name = "_plotEditor";
            this._plotEditor.Size = new System.Drawing.Size(453, 148);
            this._plotEditor.TabIndex = 0;
            // 
            // plot
            // 
            this.plot.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.plot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plot.Location = new System.Drawing.Point(0, 0);
            this.plot.Margin = new System.Windows.Forms.Padding(0, 12, 0, 12);
            this.plot.Name = "plot";
            this.plot.PanCursor = System.Windows.Forms.Cursors.Hand;
            this.plot.Size = new System.Drawing.Size(843, 349);
            this.plot.TabIndex = 1;
            this.plot.ZoomHorizontalCursor = System.Windows.Forms.Cursors.SizeWE;
            this.plot.ZoomRectangleCursor = System.Windows.Forms.Cursors.SizeNWSE;
            this.plot.ZoomVerticalCursor = System.Windows.Forms.Cursors.SizeNS;
            // 
            // labelTime1
            // 
            this.labelTime1.Dock = System.Windows.Forms.DockStyle.Right;
            this.labelTime1.Location = new System.Drawing.Point(685, 0);
            this.labelTime1.Name = "labelTime1";
            this.labelTime1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelTime1.ShowTime = false;
            this.labelTime1.Size = new System.Drawing.Size(158, 38);
            this.labelTime1.TabIndex = 8;
            this.labelTime1.Text = "xx";
            // 
            // templateSelector
            // 
            this.templateSelector.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;
            this.templateSelector.DisplayMember = "DisplayName";
            this.templateSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.templateSelector.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.templateSelector.FormattingEnabled = true;
            this.templateSelector.Location = new System.Drawing.Point(0, 10);
            this.templateSelector.Margin = new System.Windows.Forms.Padding(4, 3, 4, 10);
            this.templateSelector.Name = "templateSelector";
            this.templateSelector.Size = new System.Drawing.Size(162, 25);
            this.templateSelector.TabIndex = 10;
            this.tooltipBottom.SetTip(this.templateSelector, "选择模板");
            this.templateSelector.ValueMember = "Id";
            this.templateSelector.SelectedIndexChanged += new System.EventHandler(this.templateSelector_SelectedIndexChanged);
            // 
            // infoTitleInput
            // 
            this.infoTitleInput.BorderWidth = 0F;
            this.infoTitleInput.Location = new System.Drawing.Point(3, 47);
            this.infoTitleInput.Margin = new System.Windows.Forms.Padding(3, 3, 3, 8);
            this.infoTitleInput.Name = "infoTitleInput";
            this.infoTitleInput.Round = true;
            this.infoTitleInput.Size = new System.Drawing.Size(843, 25);
            this.infoTitleInput.TabIndex = 0;
            this.infoTitleInput.Text = "试验报告";
            this.infoTitleInput.TextChanged += new System.EventHandler(this.infoTitleInput_TextChanged);
            // 
            // yeimei
            // 
            this.yeimei.Controls.Add(this.headerLogoPictureBox);
            this.yeimei.Controls.Add(this.labelTime1);
            this.yeimei.Dock = System.Windows.Forms.DockStyle.Fill;
            this.yeimei.Location = new System.Drawing.Point(3, 3);
            this.yeimei.Name = "yeimei";
            this.yeimei.Size = new System.Drawing.Size(843, 38);
            this.yeimei.TabIndex = 1;
            // 
            // headerLogoPictureBox
            // 
            this.headerLogoPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.headerLogoPictureBox.Location = new System.Drawing.Point(0, 0);
            this.headerLogoPictureBox.Name = "headerLogoPictureBox";
            this.headerLogoPictureBox.Size = new System.Drawing.Size(99, 38);
            this.headerLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.headerLogoPictureBox.TabIndex = 0;
            this.headerLogoPictureBox.TabStop = false;
            // 
            // windowBar
            // 
            this.windowBar.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.windowBar.CloseSize = new System.Nullable<int>(60);
            this.windowBar.Controls.Add(this.Title);
            this.windowBar.Controls.Add(this.panel1);
            this.windowBar.Controls.Add(this.MubanEdit);
            this.windowBar.Controls.Add(this.MubanDel);
            this.windowBar.Controls.Add(this.MubanSave);
            this.windowBar.Controls.Add(this.OpenCtd);
            this.windowBar.Controls.Add(this.PrintPdf);
            this.windowBar.Controls.Add(this.PrintWord);
            this.windowBar.Controls.Add(this.PrintHtml);
            this.windowBar.Controls.Add(this.PrintExcel);
            this.windowBar.Controls.Add(this.ExportCyclicExcel);
            this.windowBar.Controls.Add(this.btn_global);
            this.windowBar.Controls.Add(this.HelpBtn);
            this.windowBar.Controls.Add(this.softwareUpdatesButton);
            this.windowBar.Controls.Add(this.Progress);
            this.windowBar.DividerMargin = 3;
            this.windowBar.DividerShow = true;
            this.windowBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.windowBar.IconRatio = new System.Nullable<float>(2F);
            this.windowBar.Location = new System.Drawing.Point(3, 3);
            this.windowBar.MinimumSize = new System.Drawing.Size(0, 25);
            this.windowBar.Name = "windowBar";
            this.windowBar.ShowButton = true;
            this.windowBar.ShowIcon = true;
            this.windowBar.Size = new System.Drawing.Size(1194, 42);
            this.windowBar.SubText = "";
            this.windowBar.TabIndex = 9;
            this.windowBar.Text = "CallaRio 26.11.20";
            // 
            // Title
            // 
            this.Title.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Title.Location = new System.Drawing.Point(354, 0);
            this.Title.Name = "Title";
            this.Title.Size = new System.Drawing.Size(299, 42);
            this.Title.TabIndex = 18;
            this.Title.Text = "";
            // 
            // panel1
            // 
            this.panel1.Back = System.Drawing.Color.Transparent;
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.BackgroundImageLayout = AntdUI.TFit.None;
            this.panel1.BorderStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            this.panel1.Controls.Add(this.templateSelector);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point(653, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(177, 42);
            this.panel1.TabIndex = 17;
            // 
            // MubanEdit
            // 
            this.MubanEdit.Dock = System.Windows.Forms.DockStyle.Right;
            this.MubanEdit.Ghost = true;
            this.MubanEdit.IconRatio = 1.2F;
            this.MubanEdit.IconSvg = "EditOutlined";
            this.MubanEdit.Location = new System.Drawing.Point(830, 0);
            this.MubanEdit.Name = "MubanEdit";
            this.MubanEdit.Radius = 0;
            this.MubanEdit.Size = new System.Drawing.Size(30, 42);
            this.MubanEdit.TabIndex = 13;
            this.tooltipBottom.SetTip(this.MubanEdit, "编辑模板");
            this.MubanEdit.WaveSize = 0;
            this.MubanEdit.Click += new System.EventHandler(this.MubanEdit_Click);
            // 
            // MubanDel
            // 
            this.MubanDel.Dock = System.Windows.Forms.DockStyle.Right;
            this.MubanDel.Ghost = true;
            this.MubanDel.IconRatio = 1.2F;
            this.MubanDel.IconSvg = "DeleteOutlined";
            this.MubanDel.Location = new System.Drawing.Point(860, 0);
            this.MubanDel.Name = "MubanDel";
            this.MubanDel.Radius = 0;
            this.MubanDel.Size = new System.Drawing.Size(30, 42);
            this.MubanDel.TabIndex = 12;
            this.tooltipBottom.SetTip(this.MubanDel, "删除模板");
            this.MubanDel.WaveSize = 0;
            this.MubanDel.Click += new System.EventHandler(this.MubanDel_Click);
            // 
            // MubanSave
            // 
            this.MubanSave.Dock = System.Windows.Forms.DockStyle.Right;
            this.MubanSave.Ghost = true;
            this.MubanSave.IconRatio = 1.2F;
            this.MubanSave.IconSvg = "SaveOutlined";
            this.MubanSave.Location = new System.Drawing.Point(890, 0);
            this.MubanSave.Name = "MubanSave";
            this.MubanSave.Radius = 0;
            this.MubanSave.Size = new System.Drawing.Size(30, 42);
            this.MubanSave.TabIndex = 11;
            this.tooltipBottom.SetTip(this.MubanSave, "保存模板");
            this.MubanSave.WaveSize = 0;
            this.MubanSave.Click += new System.EventHandler(this.MubanSave_Click);
            // 
            // OpenCtd
            // 
            this.OpenCtd.Dock = System.Windows.Forms.DockStyle.Left;
            this.OpenCtd.Ghost = true;
            this.OpenCtd.IconRatio = 1.2F;
            this.OpenCtd.IconSvg = "FileAddOutlined";
            this.OpenCtd.Location = new System.Drawing.Point(324, 0);
            this.OpenCtd.Name = "OpenCtd";
            this.OpenCtd.Radius = 0;
            this.OpenCtd.Size = new System.Drawing.Size(30, 42);
            this.OpenCtd.TabIndex = 14;
            this.tooltipBottom.SetTip(this.OpenCtd, "打开 .ctd 文件");
            this.OpenCtd.WaveSize = 0;
            this.OpenCtd.Click += new System.EventHandler(this.OpenCtd_Click);
            // 
            // PrintPdf
            // 
            this.PrintPdf.Dock = System.Windows.Forms.DockStyle.Left;
            this.PrintPdf.Ghost = true;
            this.PrintPdf.IconRatio = 1.2F;
            this.PrintPdf.IconSvg = "FilePdfOutlined";
            this.PrintPdf.Location = new System.Drawing.Point(294, 0);
            this.PrintPdf.Name = "PrintPdf";
            this.PrintPdf.Radius = 0;
            this.PrintPdf.Size = new System.Drawing.Size(30, 42);
            this.PrintPdf.TabIndex = 16;
            this.tooltipBottom.SetTip(this.PrintPdf, "导出 PDF");
            this.PrintPdf.WaveSize = 0;
            this.PrintPdf.Click += new System.EventHandler(this.PrintPdf_Click);
            // 
            // PrintWord
            // 
            this.PrintWord.Dock = System.Windows.Forms.DockStyle.Left;
            this.PrintWord.Ghost = true;
            this.PrintWord.IconRatio = 1.2F;
            this.PrintWord.IconSvg = "FileWordOutlined";
            this.PrintWord.Location = new System.Drawing.Point(264, 0);
            this.PrintWord.Name = "PrintWord";
            this.PrintWord.Radius = 0;
            this.PrintWord.Size = new System.Drawing.Size(30, 42);
            this.PrintWord.TabIndex = 15;
            this.tooltipBottom.SetTip(this.PrintWord, "导出 Word");
            this.PrintWord.WaveSize = 0;
            this.PrintWord.Click += new System.EventHandler(this.PrintWord_Click);
            // 
            // PrintHtml
            // 
            this.PrintHtml.Dock = System.Windows.Forms.DockStyle.Left;
            this.PrintHtml.Ghost = true;
            this.PrintHtml.IconRatio = 1.2F;
            this.PrintHtml.IconSvg = "Html5Outlined";
            this.PrintHtml.Location = new System.Drawing.Point(234, 0);
            this.PrintHtml.Name = "PrintHtml";
            this.PrintHtml.Radius = 0;
            this.PrintHtml.Size = new System.Drawing.Size(30, 42);
            this.PrintHtml.TabIndex = 21;
            this.tooltipBottom.SetTip(this.PrintHtml, "导出 HTML");
            this.PrintHtml.WaveSize = 0;
            this.PrintHtml.Click += new System.EventHandler(this.PrintHtml_Click);
            // 
            // PrintExcel
            // 
            this.PrintExcel.Dock = System.Windows.Forms.DockStyle.Left;
            this.PrintExcel.Ghost = true;
            this.PrintExcel.IconRatio = 1.2F;
            this.PrintExcel.IconSvg = "FileExcelOutlined";
            this.PrintExcel.Location = new System.Drawing.Point(204, 0);
            this.PrintExcel.Name = "PrintExcel";
            this.PrintExcel.Radius = 0;
            this.PrintExcel.Size = new System.Drawing.Size(30, 42);
            this.PrintExcel.TabIndex = 22;
            this.tooltipBottom.SetTip(this.PrintExcel, "导出 Excel");
            this.PrintExcel.WaveSize = 0;
            this.PrintExcel.Click += new System.EventHandler(this.PrintExcel_Click);
            // 
            // ExportCyclicExcel
            // 
            this.ExportCyclicExcel.Dock = System.Windows.Forms.DockStyle.Left;
            this.ExportCyclicExcel.Enabled = false;
            this.ExportCyclicExcel.Ghost = true;
            this.ExportCyclicExcel.IconRatio = 1.2F;
            this.ExportCyclicExcel.IconSvg = "FileExcelOutlined";
            this.ExportCyclicExcel.Location = new System.Drawing.Point(174, 0);
            this.ExportCyclicExcel.Name = "ExportCyclicExcel";
            this.ExportCyclicExcel.Radius = 0;
            this.ExportCyclicExcel.Size = new System.Drawing.Size(30, 42);
            this.ExportCyclicExcel.TabIndex = 23;
            this.ExportCyclicExcel.Visible = false;
            this.ExportCyclicExcel.WaveSize = 0;
            this.ExportCyclicExcel.Click += new System.EventHandler(this.ExportCyclicExcel_Click);
            // 
            // btn_global
            // 
            this.btn_global.Dock = System.Windows.Forms.DockStyle.Right;
            this.btn_global.DropDownRadius = new System.Nullable<int>(6);
            this.btn_global.Ghost = true;
            this.btn_global.IconRatio = 1.2F;
            this.btn_global.IconSvg = "GlobalOutlined";
            this.btn_global.Location = new System.Drawing.Point(920, 0);
            this.btn_global.Name = "btn_global";
            this.btn_global.Placement = AntdUI.TAlignFrom.BL;
            this.btn_global.Radius = 0;
            this.btn_global.Size = new System.Drawing.Size(30, 42);
            this.btn_global.TabIndex = 7;
            this.tooltipBottom.SetTip(this.btn_global, "Language");
            this.btn_global.WaveSize = 0;
            this.btn_global.SelectedValueChanged += new AntdUI.ObjectNEventHandler(this.btn_global_SelectedValueChanged);
            // 
            // HelpBtn
            // 
            this.HelpBtn.Dock = System.Windows.Forms.DockStyle.Right;
            this.HelpBtn.DropDownRadius = new System.Nullable<int>(6);
            this.HelpBtn.Ghost = true;
            this.HelpBtn.IconRatio = 1.3F;
            this.HelpBtn.IconSvg = "AlertOutlined";
            this.HelpBtn.Location = new System.Drawing.Point(950, 0);
            this.HelpBtn.Name = "HelpBtn";
            this.HelpBtn.Placement = AntdUI.TAlignFrom.BL;
            this.HelpBtn.Radius = 0;
            this.HelpBtn.Size = new System.Drawing.Size(30, 42);
            this.HelpBtn.TabIndex = 19;
            this.tooltipBottom.SetTip(this.HelpBtn, "使用指南");
            this.HelpBtn.WaveSize = 0;
            this.HelpBtn.Click += new System.EventHandler(this.HelpBtn_Click);
            // 
            // softwareUpdatesButton
            // 
            this.softwareUpdatesButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.softwareUpdatesButton.Ghost = true;
            this.softwareUpdatesButton.IconSvg = "CloudDownloadOutlined";
            this.softwareUpdatesButton.Name = "softwareUpdatesButton";
            this.softwareUpdatesButton.Size = new System.Drawing.Size(30, 42);
            this.softwareUpdatesButton.Radius = 0;
            this.softwareUpdatesButton.WaveSize = 0;
            this.softwareUpdatesButton.Click += new System.EventHandler(this.SoftwareUpdates_Click);
            // 
            // Progress
            // 
            this.Progress.BadgeSize = 0.8F;
            this.Progress.Dock = System.Windows.Forms.DockStyle.Right;
            this.Progress.Location = new System.Drawing.Point(980, 0);
            this.Progress.Name = "Progress";
            this.Progress.Shape = AntdUI.TShapeProgress.Circle;
            this.Progress.Size = new System.Drawing.Size(34, 42);
            this.Progress.TabIndex = 20;
            this.Progress.Text = "progress1";
            // 
            // sampleGrid
            // 
            this.sampleGrid.AutoSizeColumnsMode = AntdUI.ColumnsMode.Fill;
            this.sampleGrid.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.sampleGrid.BorderCellWidth = 0F;
            this.sampleGrid.CellImpactHeight = new System.Nullable<bool>(false);
            this.sampleGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sampleGrid.EmptyText = "-";
            this.sampleGrid.Gap = new System.Nullable<int>(12);
            this.sampleGrid.Location = new System.Drawing.Point(0, 0);
            this.sampleGrid.Margin = new System.Windows.Forms.Padding(0, 12, 0, 12);
            this.sampleGrid.Name = "sampleGrid";
            this.sampleGrid.Radius = 15;
            this.sampleGrid.Size = new System.Drawing.Size(843, 172);
            this.sampleGrid.TabIndex = 4;
            this.sampleGrid.Text = "table1";
            this.sampleGrid.RowPaint += new AntdUI.Table.CellPaintRowEventHandler(this.sampleGrid_RowPaint);
            this.sampleGrid.CellPaint += new AntdUI.Table.CellPaintEventHandler(this.sampleGrid_CellPaint);
            // 
            // summaryGrid
            // 
            this.summaryGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.summaryGrid.Gap = new System.Nullable<int>(12);
            this.summaryGrid.Location = new System.Drawing.Point(0, 0);
            this.summaryGrid.Margin = new System.Windows.Forms.Padding(0, 12, 0, 12);
            this.summaryGrid.Name = "summaryGrid";
            this.summaryGrid.Radius = 15;
            this.summaryGrid.Size = new System.Drawing.Size(843, 136);
            this.summaryGrid.TabIndex = 5;
            this.summaryGrid.Text = "table2";
            // 
            // previewPanel
            // 
            this.previewPanel.BackColor = System.Drawing.Color.White;
            this.previewPanel.Controls.Add(this._previewControl);
            this.previewPanel.Controls.Add(this._previewToolbar);
            this.previewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.previewPanel.Location = new System.Drawing.Point(0, 0);
            this.previewPanel.Name = "previewPanel";
            this.previewPanel.Padding = new System.Windows.Forms.Padding(0, 0, 6, 0);
            this.previewPanel.Size = new System.Drawing.Size(827, 1052);
            this.previewPanel.TabIndex = 0;
            // 
            // _previewControl
            // 
            this._previewControl.AutoZoom = false;
            this._previewControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._previewControl.Location = new System.Drawing.Point(0, 25);
            this._previewControl.Name = "_previewControl";
            this._previewControl.Size = new System.Drawing.Size(821, 1027);
            this._previewControl.TabIndex = 2;
            this._previewControl.Zoom = 1D;
            // 
            // _previewToolbar
            // 
            this._previewToolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._previewToolbar.ImageScalingSize = new System.Drawing.Size(20, 20);
            this._previewToolbar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPrevPage,
            this.btnNextPage,
            this.btnZoomOut,
            this.btnZoomIn,
            this.btnZoomReset,
            this.btnZoomAuto,
            this.btnNodeHighlight});
            this._previewToolbar.Location = new System.Drawing.Point(0, 0);
            this._previewToolbar.Name = "_previewToolbar";
            this._previewToolbar.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this._previewToolbar.Size = new System.Drawing.Size(821, 25);
            this._previewToolbar.TabIndex = 1;
            // 
            // btnPrevPage
            // 
            this.btnPrevPage.Name = "btnPrevPage";
            this.btnPrevPage.Size = new System.Drawing.Size(48, 22);
            this.btnPrevPage.Text = "上一页";
            this.btnPrevPage.Click += new System.EventHandler(this.BtnPrevPage_Click);
            // 
            // btnNextPage
            // 
            this.btnNextPage.Name = "btnNextPage";
            this.btnNextPage.Size = new System.Drawing.Size(48, 22);
            this.btnNextPage.Text = "下一页";
            this.btnNextPage.Click += new System.EventHandler(this.BtnNextPage_Click);
            // 
            // btnZoomOut
            // 
            this.btnZoomOut.Name = "btnZoomOut";
            this.btnZoomOut.Size = new System.Drawing.Size(36, 22);
            this.btnZoomOut.Text = "缩小";
            this.btnZoomOut.Click += new System.EventHandler(this.BtnZoomOut_Click);
            // 
            // btnZoomIn
            // 
            this.btnZoomIn.Name = "btnZoomIn";
            this.btnZoomIn.Size = new System.Drawing.Size(36, 22);
            this.btnZoomIn.Text = "放大";
            this.btnZoomIn.Click += new System.EventHandler(this.BtnZoomIn_Click);
            // 
            // btnZoomReset
            // 
            this.btnZoomReset.Name = "btnZoomReset";
            this.btnZoomReset.Size = new System.Drawing.Size(44, 22);
            this.btnZoomReset.Text = "100%";
            this.btnZoomReset.Click += new System.EventHandler(this.BtnZoomReset_Click);
            // 
            // btnZoomAuto
            // 
            this.btnZoomAuto.Name = "btnZoomAuto";
            this.btnZoomAuto.Size = new System.Drawing.Size(39, 22);
            this.btnZoomAuto.Text = "Auto";
            this.btnZoomAuto.Click += new System.EventHandler(this.btnZoomAuto_Click);
            // 
            // btnNodeHighlight
            // 
            this.btnNodeHighlight.CheckOnClick = true;
            this.btnNodeHighlight.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnNodeHighlight.Name = "btnNodeHighlight";
            this.btnNodeHighlight.Size = new System.Drawing.Size(60, 22);
            this.btnNodeHighlight.Text = "节点高亮";
            this.btnNodeHighlight.CheckedChanged += new System.EventHandler(this.BtnNodeHighlight_CheckedChanged);
            // 
            // splitPanle1
            // 
            this.splitPanle1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitPanle1.Enabled = false;
            this.splitPanle1.Location = new System.Drawing.Point(0, 0);
            this.splitPanle1.Name = "splitPanle1";
            // 
            // splitPanle1.Panel1
            // 
            this.splitPanle1.Panel1.Controls.Add(this.previewPanel);
            this.splitPanle1.Panel1MinSize = 200;
            // 
            // splitPanle1.Panel2
            // 
            this.splitPanle1.Panel2.Controls.Add(this.rightWorkbenchLayout);
            this.splitPanle1.Size = new System.Drawing.Size(1200, 1052);
            this.splitPanle1.SplitterDistance = 827;
            this.splitPanle1.TabIndex = 0;
            // 
            // rightWorkbenchLayout
            // 
            this.rightWorkbenchLayout.ColumnCount = 1;
            this.rightWorkbenchLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.rightWorkbenchLayout.Controls.Add(this.sectionTreeEditor, 0, 0);
            this.rightWorkbenchLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightWorkbenchLayout.Location = new System.Drawing.Point(0, 0);
            this.rightWorkbenchLayout.Name = "rightWorkbenchLayout";
            this.rightWorkbenchLayout.RowCount = 1;
            this.rightWorkbenchLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.rightWorkbenchLayout.Size = new System.Drawing.Size(369, 1052);
            this.rightWorkbenchLayout.TabIndex = 13;
            // 
            // layoutMain
            // 
            this.layoutMain.ColumnCount = 1;
            this.layoutMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Controls.Add(this.windowBar, 0, 0);
            this.layoutMain.Controls.Add(this.workbenchBody, 0, 1);
            this.layoutMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutMain.Location = new System.Drawing.Point(0, 0);
            this.layoutMain.Name = "layoutMain";
            this.layoutMain.RowCount = 2;
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 48F));
            this.layoutMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.layoutMain.Size = new System.Drawing.Size(1200, 1100);
            this.layoutMain.TabIndex = 14;
            // 
            // workbenchBody
            // 
            this.workbenchBody.Controls.Add(this.splitPanle1);
            this.workbenchBody.Controls.Add(this.startupSpin);
            this.workbenchBody.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workbenchBody.Location = new System.Drawing.Point(0, 48);
            this.workbenchBody.Margin = new System.Windows.Forms.Padding(0);
            this.workbenchBody.Name = "workbenchBody";
            this.workbenchBody.Radius = 0;
            this.workbenchBody.Size = new System.Drawing.Size(1200, 1052);
            this.workbenchBody.TabIndex = 10;
            // 
            // startupSpin
            // 
            this.startupSpin.CirSize = new System.Nullable<int>(36);
            this.startupSpin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.startupSpin.Location = new System.Drawing.Point(0, 0);
            this.startupSpin.Name = "startupSpin";
            this.startupSpin.Size = new System.Drawing.Size(1200, 1052);
            this.startupSpin.TabIndex = 1;
            this.startupSpin.Text = "正在加载模板…";
            // 
            // tooltipBottom
            // 
            this.tooltipBottom.ArrowAlign = AntdUI.TAlign.BR;
            this.tooltipBottom.Delay = 100;
            this.tooltipBottom.Font = new System.Drawing.Font("Microsoft YaHei UI", 12F);
            this.tooltipBottom.Radius = 45;
            // 
            // ChartForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(1200, 1100);
            this.Controls.Add(this.layoutMain);
            this.Icon = global::CallaRio.Properties.Resources.logo;
            this.MinimumSize = new System.Drawing.Size(1000, 799);
            this.Name = "ChartForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TestReadyReporter";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Resize += new System.EventHandler(this.ChartForm_Resize);
            yeimei.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.headerLogoPictureBox).EndInit();
            this.windowBar.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.previewPanel.ResumeLayout(false);
            this.previewPanel.PerformLayout();
            this._previewToolbar.ResumeLayout(false);
            this._previewToolbar.PerformLayout();
            this.splitPanle1.Panel1.ResumeLayout(false);
            this.splitPanle1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.splitPanle1).EndInit();
            this.splitPanle1.ResumeLayout(false);
            this.rightWorkbenchLayout.ResumeLayout(false);
            this.layoutMain.ResumeLayout(false);
            this.workbenchBody.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}

using AntdUI;

namespace CallaRio.Controls.Workbench
{
    partial class PlotBoxEditorControl
    {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            PlotBoxLayout = new TableLayoutPanel();
            windowBar = new PageHeader();
            featureDotsLabel = new AntdUI.Label();
            ShowFeatureDotBtn = new Switch();
            ReDrawBtn = new AntdUI.Button();
            CyclicAnalysisBtn = new AntdUI.Button();
            plotEditorAxisLayoutPanel = new TableLayoutPanel();
            LabelYAxis = new AntdUI.Label();
            LabelYUnit = new AntdUI.Label();
            cboY = new ComboBox();
            cboYUnit = new ComboBox();
            LabelXAxis = new AntdUI.Label();
            LabelXUnit = new AntdUI.Label();
            cboX = new ComboBox();
            cboXUnit = new ComboBox();
            PlotBoxLayout.SuspendLayout();
            windowBar.SuspendLayout();
            plotEditorAxisLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // PlotBoxLayout
            // 
            PlotBoxLayout.ColumnCount = 1;
            PlotBoxLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            PlotBoxLayout.Controls.Add(windowBar, 0, 0);
            PlotBoxLayout.Controls.Add(plotEditorAxisLayoutPanel, 0, 1);
            PlotBoxLayout.Dock = DockStyle.Fill;
            PlotBoxLayout.Location = new System.Drawing.Point(0, 0);
            PlotBoxLayout.Name = "PlotBoxLayout";
            PlotBoxLayout.RowCount = 2;
            PlotBoxLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            PlotBoxLayout.RowStyles.Add(new RowStyle());
            PlotBoxLayout.Size = new System.Drawing.Size(453, 148);
            PlotBoxLayout.TabIndex = 19;
            // 
            // windowBar
            // 
            windowBar.BackgroundImageLayout = ImageLayout.Stretch;
            windowBar.CloseSize = 60;
            windowBar.Controls.Add(featureDotsLabel);
            windowBar.Controls.Add(ShowFeatureDotBtn);
            windowBar.Controls.Add(ReDrawBtn);
            windowBar.Controls.Add(CyclicAnalysisBtn);
            windowBar.DividerMargin = 3;
            windowBar.DividerShow = true;
            windowBar.Dock = DockStyle.Fill;
            windowBar.IconRatio = 2F;
            windowBar.Location = new System.Drawing.Point(3, 3);
            windowBar.MinimumSize = new System.Drawing.Size(0, 25);
            windowBar.Name = "windowBar";
            windowBar.ShowButton = true;
            windowBar.ShowIcon = true;
            windowBar.Size = new System.Drawing.Size(447, 26);
            windowBar.SubText = "";
            windowBar.TabIndex = 22;
            windowBar.Text = "CallaRio";
            // 
            // featureDotsLabel
            // 
            featureDotsLabel.AutoSizeMode = AntdUI.TAutoSize.Auto;
            featureDotsLabel.Dock = DockStyle.Bottom;
            featureDotsLabel.Location = new System.Drawing.Point(82, 0);
            featureDotsLabel.Name = "featureDotsLabel";
            featureDotsLabel.Size = new System.Drawing.Size(90, 16);
            featureDotsLabel.TabIndex = 26;
            featureDotsLabel.Text = "显示/隐藏特征点";
            // 
            // ShowFeatureDotBtn
            // 
            ShowFeatureDotBtn.Dock = DockStyle.Bottom;
            ShowFeatureDotBtn.Location = new System.Drawing.Point(172, 0);
            ShowFeatureDotBtn.Name = "ShowFeatureDotBtn";
            ShowFeatureDotBtn.Size = new System.Drawing.Size(35, 26);
            ShowFeatureDotBtn.TabIndex = 24;
            ShowFeatureDotBtn.WaveSize = 0;
            ShowFeatureDotBtn.Click += ShowFeatureDotBtn_Click;
            // 
            // ReDrawBtn
            // 
            ReDrawBtn.Dock = DockStyle.Bottom;
            ReDrawBtn.Ghost = true;
            ReDrawBtn.IconRatio = 1.2F;
            ReDrawBtn.IconSvg = "RedoOutlined";
            ReDrawBtn.Location = new System.Drawing.Point(207, 0);
            ReDrawBtn.Name = "ReDrawBtn";
            ReDrawBtn.Radius = 0;
            ReDrawBtn.Size = new System.Drawing.Size(30, 26);
            ReDrawBtn.TabIndex = 23;
            ReDrawBtn.WaveSize = 0;
            ReDrawBtn.Click += ReDrawBtn_Click;
            // 
            // CyclicAnalysisBtn
            // 
            CyclicAnalysisBtn.Dock = DockStyle.Bottom;
            CyclicAnalysisBtn.Ghost = true;
            CyclicAnalysisBtn.IconRatio = 1.2F;
            CyclicAnalysisBtn.IconSvg = "LineChartOutlined";
            CyclicAnalysisBtn.Location = new System.Drawing.Point(237, 0);
            CyclicAnalysisBtn.Name = "CyclicAnalysisBtn";
            CyclicAnalysisBtn.Radius = 0;
            CyclicAnalysisBtn.Size = new System.Drawing.Size(30, 26);
            CyclicAnalysisBtn.TabIndex = 25;
            CyclicAnalysisBtn.WaveSize = 0;
            CyclicAnalysisBtn.Click += CyclicAnalysisBtn_Click;
            // 
            // plotEditorAxisLayoutPanel
            // 
            plotEditorAxisLayoutPanel.ColumnCount = 2;
            plotEditorAxisLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            plotEditorAxisLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            plotEditorAxisLayoutPanel.Controls.Add(LabelYAxis, 0, 0);
            plotEditorAxisLayoutPanel.Controls.Add(LabelYUnit, 1, 0);
            plotEditorAxisLayoutPanel.Controls.Add(cboY, 0, 1);
            plotEditorAxisLayoutPanel.Controls.Add(cboYUnit, 1, 1);
            plotEditorAxisLayoutPanel.Controls.Add(LabelXAxis, 0, 2);
            plotEditorAxisLayoutPanel.Controls.Add(LabelXUnit, 1, 2);
            plotEditorAxisLayoutPanel.Controls.Add(cboX, 0, 3);
            plotEditorAxisLayoutPanel.Controls.Add(cboXUnit, 1, 3);
            plotEditorAxisLayoutPanel.Dock = DockStyle.Fill;
            plotEditorAxisLayoutPanel.Location = new System.Drawing.Point(3, 35);
            plotEditorAxisLayoutPanel.Name = "plotEditorAxisLayoutPanel";
            plotEditorAxisLayoutPanel.RowCount = 4;
            plotEditorAxisLayoutPanel.RowStyles.Add(new RowStyle());
            plotEditorAxisLayoutPanel.RowStyles.Add(new RowStyle());
            plotEditorAxisLayoutPanel.RowStyles.Add(new RowStyle());
            plotEditorAxisLayoutPanel.RowStyles.Add(new RowStyle());
            plotEditorAxisLayoutPanel.Size = new System.Drawing.Size(447, 110);
            plotEditorAxisLayoutPanel.TabIndex = 21;
            // 
            // LabelYAxis
            // 
            LabelYAxis.AutoSizeMode = AntdUI.TAutoSize.Auto;
            LabelYAxis.Dock = DockStyle.Fill;
            LabelYAxis.Location = new System.Drawing.Point(3, 3);
            LabelYAxis.Name = "LabelYAxis";
            LabelYAxis.Size = new System.Drawing.Size(61, 16);
            LabelYAxis.TabIndex = 9;
            LabelYAxis.Text = "LabelYAxis";
            // 
            // LabelYUnit
            // 
            LabelYUnit.AutoSizeMode = AntdUI.TAutoSize.Auto;
            LabelYUnit.Dock = DockStyle.Fill;
            LabelYUnit.Location = new System.Drawing.Point(226, 3);
            LabelYUnit.Name = "LabelYUnit";
            LabelYUnit.Size = new System.Drawing.Size(62, 16);
            LabelYUnit.TabIndex = 10;
            LabelYUnit.Text = "LabelYUnit";
            // 
            // cboY
            // 
            cboY.Dock = DockStyle.Fill;
            cboY.DropDownStyle = ComboBoxStyle.DropDownList;
            cboY.FlatStyle = FlatStyle.Flat;
            cboY.Location = new System.Drawing.Point(3, 25);
            cboY.Name = "cboY";
            cboY.Size = new System.Drawing.Size(217, 25);
            cboY.TabIndex = 2;
            // 
            // cboYUnit
            // 
            cboYUnit.Dock = DockStyle.Fill;
            cboYUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            cboYUnit.FlatStyle = FlatStyle.Flat;
            cboYUnit.Location = new System.Drawing.Point(226, 25);
            cboYUnit.Name = "cboYUnit";
            cboYUnit.Size = new System.Drawing.Size(218, 25);
            cboYUnit.TabIndex = 5;
            // 
            // LabelXAxis
            // 
            LabelXAxis.AutoSizeMode = AntdUI.TAutoSize.Auto;
            LabelXAxis.Dock = DockStyle.Fill;
            LabelXAxis.Location = new System.Drawing.Point(3, 56);
            LabelXAxis.Name = "LabelXAxis";
            LabelXAxis.Size = new System.Drawing.Size(62, 16);
            LabelXAxis.TabIndex = 11;
            LabelXAxis.Text = "LabelXAxis";
            // 
            // LabelXUnit
            // 
            LabelXUnit.AutoSizeMode = AntdUI.TAutoSize.Auto;
            LabelXUnit.Dock = DockStyle.Fill;
            LabelXUnit.Location = new System.Drawing.Point(226, 56);
            LabelXUnit.Name = "LabelXUnit";
            LabelXUnit.Size = new System.Drawing.Size(63, 16);
            LabelXUnit.TabIndex = 12;
            LabelXUnit.Text = "LabelXUnit";
            // 
            // cboX
            // 
            cboX.Dock = DockStyle.Fill;
            cboX.DropDownStyle = ComboBoxStyle.DropDownList;
            cboX.FlatStyle = FlatStyle.Flat;
            cboX.Location = new System.Drawing.Point(3, 78);
            cboX.Name = "cboX";
            cboX.Size = new System.Drawing.Size(217, 25);
            cboX.TabIndex = 3;
            // 
            // cboXUnit
            // 
            cboXUnit.Dock = DockStyle.Fill;
            cboXUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            cboXUnit.FlatStyle = FlatStyle.Flat;
            cboXUnit.Location = new System.Drawing.Point(226, 78);
            cboXUnit.Name = "cboXUnit";
            cboXUnit.Size = new System.Drawing.Size(218, 25);
            cboXUnit.TabIndex = 6;
            // 
            // PlotBoxEditorControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(PlotBoxLayout);
            Name = "PlotBoxEditorControl";
            Size = new System.Drawing.Size(453, 148);
            PlotBoxLayout.ResumeLayout(false);
            windowBar.ResumeLayout(false);
            windowBar.PerformLayout();
            plotEditorAxisLayoutPanel.ResumeLayout(false);
            plotEditorAxisLayoutPanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private TableLayoutPanel PlotBoxLayout;
        private TableLayoutPanel plotEditorAxisLayoutPanel;
        private AntdUI.Label LabelYAxis;
        private AntdUI.Label LabelYUnit;
        private ComboBox cboY;
        private ComboBox cboYUnit;
        private AntdUI.Label LabelXAxis;
        private AntdUI.Label LabelXUnit;
        private ComboBox cboX;
        private ComboBox cboXUnit;
        private AntdUI.Button ReDrawBtn;
        private Switch ShowFeatureDotBtn;
        private AntdUI.Label featureDotsLabel;
        private AntdUI.Button CyclicAnalysisBtn;
        private PageHeader windowBar;
    }
}

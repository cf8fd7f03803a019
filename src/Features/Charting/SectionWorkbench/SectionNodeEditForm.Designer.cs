using AntdUI;
using WinFormsPanel = System.Windows.Forms.Panel;

namespace CallaRio.Features.Charting.SectionWorkbench;

internal partial class SectionNodeEditForm
{
    private System.ComponentModel.IContainer? components = null;

    private System.Windows.Forms.TableLayoutPanel layoutRoot = null!;
    private System.Windows.Forms.TableLayoutPanel layoutEditor = null!;
    private AntdUI.Label lblName = null!;
    private AntdUI.Label lblEditorKind = null!;
    private AntdUI.Label lblVisible = null!;
    private AntdUI.Label lblData = null!;
    private AntdUI.Input txtName = null!;
    private AntdUI.Select cboEditorKind = null!;
    private AntdUI.Checkbox chkVisible = null!;
    private AntdUI.Input txtData = null!;
    private WinFormsPanel buttonBar = null!;
    private System.Windows.Forms.FlowLayoutPanel buttonPanel = null!;
    private AntdUI.Button btnOk = null!;
    private AntdUI.Button btnCancel = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        layoutRoot = new System.Windows.Forms.TableLayoutPanel();
        layoutEditor = new System.Windows.Forms.TableLayoutPanel();
        lblName = new AntdUI.Label();
        lblEditorKind = new AntdUI.Label();
        lblVisible = new AntdUI.Label();
        lblData = new AntdUI.Label();
        txtName = new AntdUI.Input();
        cboEditorKind = new AntdUI.Select();
        chkVisible = new AntdUI.Checkbox();
        txtData = new AntdUI.Input();
        buttonBar = new System.Windows.Forms.Panel();
        buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
        btnOk = new AntdUI.Button();
        btnCancel = new AntdUI.Button();
        layoutRoot.SuspendLayout();
        layoutEditor.SuspendLayout();
        buttonBar.SuspendLayout();
        buttonPanel.SuspendLayout();
        SuspendLayout();

        layoutRoot.ColumnCount = 1;
        layoutRoot.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        layoutRoot.Controls.Add(layoutEditor, 0, 0);
        layoutRoot.Controls.Add(buttonBar, 0, 1);
        layoutRoot.Dock = System.Windows.Forms.DockStyle.Fill;
        layoutRoot.Location = new System.Drawing.Point(16, 16);
        layoutRoot.Margin = new System.Windows.Forms.Padding(0);
        layoutRoot.Name = "layoutRoot";
        layoutRoot.RowCount = 2;
        layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        layoutRoot.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 52F));
        layoutRoot.Size = new System.Drawing.Size(668, 488);
        layoutRoot.TabIndex = 0;

        layoutEditor.ColumnCount = 2;
        layoutEditor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
        layoutEditor.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        layoutEditor.Controls.Add(lblName, 0, 0);
        layoutEditor.Controls.Add(lblEditorKind, 0, 1);
        layoutEditor.Controls.Add(lblVisible, 0, 2);
        layoutEditor.Controls.Add(lblData, 0, 3);
        layoutEditor.Controls.Add(txtName, 1, 0);
        layoutEditor.Controls.Add(cboEditorKind, 1, 1);
        layoutEditor.Controls.Add(chkVisible, 1, 2);
        layoutEditor.Controls.Add(txtData, 1, 3);
        layoutEditor.Dock = System.Windows.Forms.DockStyle.Fill;
        layoutEditor.Location = new System.Drawing.Point(0, 0);
        layoutEditor.Margin = new System.Windows.Forms.Padding(0);
        layoutEditor.Name = "layoutEditor";
        layoutEditor.RowCount = 4;
        layoutEditor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 38F));
        layoutEditor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 38F));
        layoutEditor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 38F));
        layoutEditor.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        layoutEditor.Size = new System.Drawing.Size(668, 436);
        layoutEditor.TabIndex = 0;

        lblName.Dock = System.Windows.Forms.DockStyle.Fill;
        lblName.Location = new System.Drawing.Point(3, 0);
        lblName.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
        lblName.Name = "lblName";
        lblName.Size = new System.Drawing.Size(114, 38);
        lblName.TabIndex = 0;
        lblName.Text = "名称";
        lblName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

        lblEditorKind.Dock = System.Windows.Forms.DockStyle.Fill;
        lblEditorKind.Location = new System.Drawing.Point(3, 38);
        lblEditorKind.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
        lblEditorKind.Name = "lblEditorKind";
        lblEditorKind.Size = new System.Drawing.Size(114, 38);
        lblEditorKind.TabIndex = 1;
        lblEditorKind.Text = "编辑器";
        lblEditorKind.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

        lblVisible.Dock = System.Windows.Forms.DockStyle.Fill;
        lblVisible.Location = new System.Drawing.Point(3, 76);
        lblVisible.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
        lblVisible.Name = "lblVisible";
        lblVisible.Size = new System.Drawing.Size(114, 38);
        lblVisible.TabIndex = 2;
        lblVisible.Text = "显示";
        lblVisible.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

        lblData.Dock = System.Windows.Forms.DockStyle.Fill;
        lblData.Location = new System.Drawing.Point(3, 114);
        lblData.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
        lblData.Name = "lblData";
        lblData.Size = new System.Drawing.Size(114, 322);
        lblData.TabIndex = 3;
        lblData.Text = "数据 JSON";
        lblData.TextAlign = System.Drawing.ContentAlignment.TopLeft;

        txtName.Dock = System.Windows.Forms.DockStyle.Fill;
        txtName.Location = new System.Drawing.Point(123, 3);
        txtName.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        txtName.Name = "txtName";
        txtName.Round = true;
        txtName.Size = new System.Drawing.Size(545, 32);
        txtName.TabIndex = 4;

        cboEditorKind.ClickEnd = true;
        cboEditorKind.Dock = System.Windows.Forms.DockStyle.Fill;
        cboEditorKind.DropDownRadius = 8;
        cboEditorKind.List = false;
        cboEditorKind.Location = new System.Drawing.Point(123, 41);
        cboEditorKind.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        cboEditorKind.Name = "cboEditorKind";
        cboEditorKind.Size = new System.Drawing.Size(545, 32);
        cboEditorKind.TabIndex = 5;

        chkVisible.AutoSize = true;
        chkVisible.Dock = System.Windows.Forms.DockStyle.Left;
        chkVisible.Location = new System.Drawing.Point(123, 79);
        chkVisible.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        chkVisible.Name = "chkVisible";
        chkVisible.Size = new System.Drawing.Size(15, 32);
        chkVisible.TabIndex = 6;
        chkVisible.Text = string.Empty;

        txtData.Dock = System.Windows.Forms.DockStyle.Fill;
        txtData.Location = new System.Drawing.Point(123, 117);
        txtData.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        txtData.Multiline = true;
        txtData.Name = "txtData";
        txtData.Round = true;
        txtData.Size = new System.Drawing.Size(545, 316);
        txtData.TabIndex = 7;
        txtData.WordWrap = false;

        buttonBar.Controls.Add(buttonPanel);
        buttonBar.Dock = System.Windows.Forms.DockStyle.Fill;
        buttonBar.Location = new System.Drawing.Point(0, 436);
        buttonBar.Margin = new System.Windows.Forms.Padding(0);
        buttonBar.Name = "buttonBar";
        buttonBar.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
        buttonBar.Size = new System.Drawing.Size(668, 52);
        buttonBar.TabIndex = 1;

        buttonPanel.Controls.Add(btnOk);
        buttonPanel.Controls.Add(btnCancel);
        buttonPanel.Dock = System.Windows.Forms.DockStyle.Right;
        buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        buttonPanel.Location = new System.Drawing.Point(484, 8);
        buttonPanel.Margin = new System.Windows.Forms.Padding(0);
        buttonPanel.Name = "buttonPanel";
        buttonPanel.Size = new System.Drawing.Size(184, 44);
        buttonPanel.TabIndex = 0;
        buttonPanel.WrapContents = false;

        btnOk.Name = "btnOk";
        btnOk.Size = new System.Drawing.Size(88, 32);
        btnOk.TabIndex = 0;
        btnOk.Text = "确定";
        btnOk.Type = AntdUI.TTypeMini.Primary;
        btnOk.WaveSize = 0;
        btnOk.Click += btnOk_Click;

        btnCancel.Name = "btnCancel";
        btnCancel.Size = new System.Drawing.Size(88, 32);
        btnCancel.TabIndex = 1;
        btnCancel.Text = "取消";
        btnCancel.WaveSize = 0;
        btnCancel.Click += btnCancel_Click;

        AcceptButton = btnOk;
        AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new System.Drawing.Size(700, 520);
        Controls.Add(layoutRoot);
        Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
        Margin = new System.Windows.Forms.Padding(4);
        Name = "SectionNodeEditForm";
        Padding = new System.Windows.Forms.Padding(16);
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        Text = "编辑节点";
        layoutRoot.ResumeLayout(false);
        layoutEditor.ResumeLayout(false);
        layoutEditor.PerformLayout();
        buttonBar.ResumeLayout(false);
        buttonPanel.ResumeLayout(false);
        ResumeLayout(false);
    }

    System.Windows.Forms.DialogResult ISectionNodeEditDialog.ShowDialog(System.Windows.Forms.IWin32Window owner)
    {
        return ShowDialog(owner);
    }
}

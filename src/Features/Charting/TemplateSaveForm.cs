/*
 * Collects a template name, type, standard code, description and two default flags in a modal
 * dialog. The constructor builds the controls, fills the type list, applies localized texts and
 * then writes the caller's defaults. After the dialog closes, the caller reads the results through
 * read-only properties, with text values trimmed. A non-blank title argument replaces the
 * localized title. Type keys and labels come from TemplateStandardHelper.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AntdUI;
using CallaRio.Localization;
using CallaRio.Features.Charting.SectionWorkbench;

namespace CallaRio.Features.Charting;

/// <summary>
/// 模板保存对话框：输入模板名称 + 类型。返回用户输入。
/// </summary>
internal class TemplateSaveForm : AntdUI.BorderlessForm
{
    private System.ComponentModel.IContainer? components = null;
    private System.Windows.Forms.TableLayoutPanel layout;
    private AntdUI.Label lblName;
    private AntdUI.Label lblStandard;
    private AntdUI.Label lblStdCode;
    private AntdUI.Label lblDescription;
    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.ComboBox cboStandard;
    private System.Windows.Forms.TextBox txtStdCode;
    private System.Windows.Forms.TextBox txtDescription;
    private System.Windows.Forms.CheckBox chkDefault;
    private System.Windows.Forms.CheckBox chkStandardDefault;
    private System.Windows.Forms.FlowLayoutPanel buttonsPanel;
    private AntdUI.Button btnOk;
    private AntdUI.Button btnCancel;

    /// <summary>
    /// Trimming means whitespace-only input comes back as an empty string, not null.
    /// </summary>
    public string TemplateName => txtName.Text.Trim();
    /// <summary>
    /// If nothing is selected, this falls back to the first option's key, the same default that
    /// NormalizeKey uses.
    /// </summary>
    public string Standard => (cboStandard.SelectedItem as StandardItem)?.Value ?? TemplateStandardHelper.Options[0].Key;
    public string StandardCode => txtStdCode.Text.Trim();
    public string Description => txtDescription.Text.Trim();
    public bool IsDefault => chkDefault.Checked;
    public bool IsStandardDefault => chkStandardDefault.Checked;

    public TemplateSaveForm(string defaultName, string defaultStandard, string defaultStdCode, string defaultDescription = "", bool defaultIsDefault = false, bool defaultIsStandardDefault = false, string title = null)
    {
        InitializeComponent();
        // Localization runs before the external title is assigned, so it must be told not to set
        // the title or it would overwrite a caller's title.
        bool useExternalTitle = !string.IsNullOrWhiteSpace(title);
        PopulateStandardOptions(defaultStandard);
        ApplyLocalization(setTitle: !useExternalTitle);
        txtName.Text = defaultName;
        txtStdCode.Text = defaultStdCode;
        txtDescription.Text = defaultDescription;
        chkDefault.Checked = defaultIsDefault;
        chkStandardDefault.Checked = defaultIsStandardDefault;
        if (useExternalTitle)
        {
            Text = title;
        }
    }

    private void ApplyLocalization(bool setTitle)
    {
        lblName.Text = LocalizationProvider.T("TemplateSaveNameLabel");
        lblStandard.Text = LocalizationProvider.T("TemplateSaveStandardLabel");
        lblStdCode.Text = LocalizationProvider.T("TemplateSaveStandardCodeLabel");
        lblDescription.Text = LocalizationProvider.T("TemplateSaveDescriptionLabel");
        chkDefault.Text = LocalizationProvider.T("TemplateSaveDefaultCheck");
        chkStandardDefault.Text = LocalizationProvider.T("TemplateSaveTypeDefaultCheck");
        btnOk.Text = LocalizationProvider.T("CommonOk");
        btnCancel.Text = LocalizationProvider.T("CommonCancel");
        if (setTitle)
        {
            Text = LocalizationProvider.T("TemplateSaveTitle");
        }
    }

    /// <summary>
    /// 填充模板类型下拉框，默认选中项按 <paramref name="defaultKey"/> 定位。
    /// </summary>
    private void PopulateStandardOptions(string defaultKey)
    {
        // Normalizing lets a default given in another case or as a localized label still match;
        // for example, "standard_bend" becomes "STANDARD_BEND". An unknown key comes back
        // unchanged, matches no item, and falls through to the first-item selection below.
        string effectiveKey = TemplateStandardHelper.NormalizeKey(defaultKey);
        // Items are added directly, so the displayed text comes from StandardItem.ToString, which
        // returns the label.
        cboStandard.DisplayMember = nameof(StandardItem.Text);
        cboStandard.ValueMember = nameof(StandardItem.Value);
        cboStandard.Items.Clear();
        foreach (var opt in TemplateStandardHelper.Options)
        {
            var item = new StandardItem(opt.Key, opt.GetLabel());
            cboStandard.Items.Add(item);
            if (string.Equals(opt.Key, effectiveKey, StringComparison.OrdinalIgnoreCase))
            {
                cboStandard.SelectedItem = item;
            }
        }
        // This covers a default key that matched no option.
        if (cboStandard.SelectedIndex < 0 && cboStandard.Items.Count > 0)
        {
            cboStandard.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Pairs the stored type key (Value) with its localized label (Text) for the combo box.
    /// </summary>
    private sealed class StandardItem
    {
        public StandardItem(string value, string text)
        {
            Value = value;
            Text = text;
        }

        public string Value { get; }
        public string Text { get; }
        public override string ToString() => Text;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out a 2-column table, with a 90 px label column and a stretching input column. It has 6
    /// rows, and the description row takes the spare height. The button panel is docked at the
    /// bottom. The hard-coded Chinese texts are replaced by ApplyLocalization. The buttons'
    /// DialogResult values close the dialog without click handlers.
    /// </summary>
    private void InitializeComponent()
    {
        this.layout = new System.Windows.Forms.TableLayoutPanel();
        this.lblName = new AntdUI.Label();
        this.lblStandard = new AntdUI.Label();
        this.lblStdCode = new AntdUI.Label();
        this.lblDescription = new AntdUI.Label();
        this.txtName = new System.Windows.Forms.TextBox();
        this.cboStandard = new System.Windows.Forms.ComboBox();
        this.txtStdCode = new System.Windows.Forms.TextBox();
        this.txtDescription = new System.Windows.Forms.TextBox();
        this.chkDefault = new System.Windows.Forms.CheckBox();
        this.chkStandardDefault = new System.Windows.Forms.CheckBox();
        this.buttonsPanel = new System.Windows.Forms.FlowLayoutPanel();
        this.btnOk = new AntdUI.Button();
        this.btnCancel = new AntdUI.Button();
        this.layout.SuspendLayout();
        this.buttonsPanel.SuspendLayout();
        this.SuspendLayout();

        this.layout.ColumnCount = 2;
        this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
        this.layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.layout.Controls.Add(this.lblName, 0, 0);
        this.layout.Controls.Add(this.lblStandard, 0, 1);
        this.layout.Controls.Add(this.lblStdCode, 0, 2);
        this.layout.Controls.Add(this.lblDescription, 0, 3);
        this.layout.Controls.Add(this.txtName, 1, 0);
        this.layout.Controls.Add(this.cboStandard, 1, 1);
        this.layout.Controls.Add(this.txtStdCode, 1, 2);
        this.layout.Controls.Add(this.txtDescription, 1, 3);
        this.layout.Controls.Add(this.chkDefault, 1, 4);
        this.layout.Controls.Add(this.chkStandardDefault, 1, 5);
        this.layout.Dock = System.Windows.Forms.DockStyle.Fill;
        this.layout.Location = new Point(12, 12);
        this.layout.Name = "layout";
        this.layout.RowCount = 6;
        this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
        this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.layout.RowStyles.Add(new System.Windows.Forms.RowStyle());
        this.layout.Size = new Size(360, 215);
        this.layout.TabIndex = 0;

        this.lblName.AutoSizeMode = AntdUI.TAutoSize.Auto;
        this.lblName.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lblName.Location = new Point(3, 6);
        this.lblName.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
        this.lblName.Name = "lblName";
        this.lblName.Size = new Size(60, 16);
        this.lblName.TabIndex = 0;
        this.lblName.Text = "模板名称：";

        this.lblStandard.AutoSizeMode = AntdUI.TAutoSize.Auto;
        this.lblStandard.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lblStandard.Location = new Point(3, 35);
        this.lblStandard.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
        this.lblStandard.Name = "lblStandard";
        this.lblStandard.Size = new Size(60, 16);
        this.lblStandard.TabIndex = 1;
        this.lblStandard.Text = "模板类型：";

        this.lblStdCode.AutoSizeMode = AntdUI.TAutoSize.Auto;
        this.lblStdCode.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lblStdCode.Location = new Point(3, 66);
        this.lblStdCode.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
        this.lblStdCode.Name = "lblStdCode";
        this.lblStdCode.Size = new Size(60, 16);
        this.lblStdCode.TabIndex = 2;
        this.lblStdCode.Text = "标准代号：";

        this.lblDescription.AutoSizeMode = AntdUI.TAutoSize.Auto;
        this.lblDescription.Dock = System.Windows.Forms.DockStyle.Fill;
        this.lblDescription.Location = new Point(3, 95);
        this.lblDescription.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
        this.lblDescription.Name = "lblDescription";
        this.lblDescription.Size = new Size(60, 16);
        this.lblDescription.TabIndex = 3;
        this.lblDescription.Text = "备注说明：";

        this.txtName.Dock = System.Windows.Forms.DockStyle.Fill;
        this.txtName.Location = new Point(93, 3);
        this.txtName.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        this.txtName.Name = "txtName";
        this.txtName.Size = new Size(267, 23);
        this.txtName.TabIndex = 4;

        this.cboStandard.Dock = System.Windows.Forms.DockStyle.Fill;
        this.cboStandard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
        this.cboStandard.FormattingEnabled = true;
        this.cboStandard.Location = new Point(93, 32);
        this.cboStandard.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        this.cboStandard.Name = "cboStandard";
        this.cboStandard.Size = new Size(267, 25);
        this.cboStandard.TabIndex = 5;

        this.txtStdCode.Dock = System.Windows.Forms.DockStyle.Fill;
        this.txtStdCode.Location = new Point(93, 63);
        this.txtStdCode.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        this.txtStdCode.Name = "txtStdCode";
        this.txtStdCode.Size = new Size(267, 23);
        this.txtStdCode.TabIndex = 6;

        this.txtDescription.Dock = System.Windows.Forms.DockStyle.Fill;
        this.txtDescription.Location = new Point(93, 92);
        this.txtDescription.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        this.txtDescription.Multiline = true;
        this.txtDescription.Name = "txtDescription";
        this.txtDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
        this.txtDescription.Size = new Size(267, 63);
        this.txtDescription.TabIndex = 7;

        this.chkDefault.AutoSize = true;
        this.chkDefault.Location = new Point(93, 161);
        this.chkDefault.Margin = new System.Windows.Forms.Padding(3, 3, 0, 3);
        this.chkDefault.Name = "chkDefault";
        this.chkDefault.Size = new Size(99, 21);
        this.chkDefault.TabIndex = 8;
        this.chkDefault.Text = "设为默认模板";
        this.chkDefault.UseVisualStyleBackColor = true;

        this.chkStandardDefault.Location = new Point(93, 188);
        this.chkStandardDefault.Name = "chkStandardDefault";
        this.chkStandardDefault.Size = new Size(104, 24);
        this.chkStandardDefault.TabIndex = 9;

        this.buttonsPanel.Controls.Add(this.btnOk);
        this.buttonsPanel.Controls.Add(this.btnCancel);
        this.buttonsPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.buttonsPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
        this.buttonsPanel.Location = new Point(12, 239);
        this.buttonsPanel.Name = "buttonsPanel";
        this.buttonsPanel.Size = new Size(360, 36);
        this.buttonsPanel.TabIndex = 1;

        this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.btnOk.Location = new Point(282, 3);
        this.btnOk.Name = "btnOk";
        this.btnOk.Size = new Size(75, 32);
        this.btnOk.TabIndex = 0;
        this.btnOk.Text = "确定";

        this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCancel.Location = new Point(201, 3);
        this.btnCancel.Name = "btnCancel";
        this.btnCancel.Size = new Size(75, 32);
        this.btnCancel.TabIndex = 1;
        this.btnCancel.Text = "取消";

        this.AcceptButton = this.btnOk;
        this.AutoScaleDimensions = new SizeF(7F, 17F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BorderWidth = 0;
        this.CancelButton = this.btnCancel;
        this.ClientSize = new Size(384, 287);
        this.Controls.Add(this.layout);
        this.Controls.Add(this.buttonsPanel);
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "TemplateSaveForm";
        this.Padding = new System.Windows.Forms.Padding(12);
        this.Radius = 10;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        this.Text = "保存模板";
        this.TopMost = true;
        this.layout.ResumeLayout(false);
        this.layout.PerformLayout();
        this.buttonsPanel.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}

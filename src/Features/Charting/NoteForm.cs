/*
 * A dialog for editing a note: a title, a plain-or-rich mode choice and a body. The caller passes
 * defaults to the constructor and shows the form. After OK it reads NoteTitle, InputText,
 * IsRichText and InputRtf. The constructor fills the controls first and then calls
 * ApplyLocalization, which fills the mode list and selects plain (index 0) or rich (index 1).
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CallaRio.Localization;

namespace CallaRio.Features.Charting
{
    public class NoteForm : AntdUI.BorderlessForm
    {
        /// <summary>
        /// Stored before InitializeComponent; ApplyLocalization reads it only as the fallback mode
        /// when the combo has no valid selection.
        /// </summary>
        private readonly bool _initialRichText;

        public string NoteTitle
        {
            get { return txtTitle?.Text?.Trim() ?? string.Empty; }
        }

        public string InputText
        {
            get { return txtInput?.Text ?? string.Empty; }
        }

        public bool IsRichText
        {
            // SelectedIndex -1 or 0, or a null combo (null == 1), gives false.
            get { return cboMode?.SelectedIndex == 1; }
        }

        public string InputRtf
        {
            // Returns formatting even in plain mode, so callers check IsRichText first.
            get { return txtInput?.Rtf ?? string.Empty; }
        }

        public NoteForm(string defaultTitle = "", string defaultText = "", bool isRichText = false, string defaultRtf = null)
        {
            _initialRichText = isRichText;
            // Creates every control, so it must run before the lines below touch them.
            InitializeComponent();
            txtTitle.Text = defaultTitle;
            txtInput.Text = defaultText;
            txtTitle.SelectAll();
            txtTitle.Focus();
            // RTF replaces the plain text only in rich mode with non-blank RTF; RichTextBox throws
            // on malformed RTF, and the catch restores the plain default.
            if (isRichText && !string.IsNullOrWhiteSpace(defaultRtf))
            {
                try
                {
                    txtInput.Rtf = defaultRtf;
                }
                catch
                {
                    txtInput.Text = defaultText;
                }
            }

            ApplyLocalization();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void ApplyLocalization()
        {
            // Captured first because Items.Clear resets the selection to -1; this lets a repeated
            // call keep the user's mode.
            int selectedIndex = cboMode.SelectedIndex;
            btnOk.Text = LocalizationProvider.T("CommonOk");
            btnCancel.Text = LocalizationProvider.T("CommonCancel");
            lblTitle.Text = LocalizationProvider.T("NoteTitle");
            lblMode.Text = LocalizationProvider.T("NoteMode");
            lblContent.Text = LocalizationProvider.T("NoteContent");
            cboMode.Items.Clear();
            cboMode.Items.Add(LocalizationProvider.T("NotePlainText"));
            cboMode.Items.Add(LocalizationProvider.T("NoteRichText"));
            // On the first call the combo is empty, so selectedIndex is -1; with isRichText true
            // this picks 1.
            int fallbackIndex = _initialRichText ? 1 : 0;
            if (selectedIndex >= 0 && selectedIndex < cboMode.Items.Count)
            {
                cboMode.SelectedIndex = selectedIndex;
            }
            else if (cboMode.Items.Count > 0)
            {
                cboMode.SelectedIndex = Math.Min(fallbackIndex, cboMode.Items.Count - 1);
            }
        }

        #region Designer generated code

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Chinese captions set here are overwritten by ApplyLocalization. buttonPanel is added
        /// after mainLayout, so it docks to the bottom strip first and mainLayout fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainLayout = new TableLayoutPanel();
            this.lblTitle = new Label();
            this.txtTitle = new TextBox();
            this.lblMode = new Label();
            this.cboMode = new ComboBox();
            this.lblContent = new Label();
            this.txtInput = new RichTextBox();
            this.buttonPanel = new Panel();
            this.btnCancel = new Button();
            this.btnOk = new Button();

            this.mainLayout.SuspendLayout();
            this.buttonPanel.SuspendLayout();
            this.SuspendLayout();

            // 
            // mainLayout
            // 
            this.mainLayout.ColumnCount = 2;
            this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 86F));
            this.mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.mainLayout.Controls.Add(this.lblTitle, 0, 0);
            this.mainLayout.Controls.Add(this.txtTitle, 1, 0);
            this.mainLayout.Controls.Add(this.lblMode, 0, 1);
            this.mainLayout.Controls.Add(this.cboMode, 1, 1);
            this.mainLayout.Controls.Add(this.lblContent, 0, 2);
            this.mainLayout.Controls.Add(this.txtInput, 1, 2);
            this.mainLayout.Dock = DockStyle.Fill;
            this.mainLayout.Location = new Point(0, 0);
            this.mainLayout.Margin = new Padding(0);
            this.mainLayout.Name = "mainLayout";
            this.mainLayout.Padding = new Padding(9, 10, 9, 0);
            this.mainLayout.RowCount = 3;
            this.mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.mainLayout.Size = new Size(700, 442);
            this.mainLayout.TabIndex = 0;

            // 
            // lblTitle
            // 
            this.lblTitle.Dock = DockStyle.Fill;
            this.lblTitle.Location = new Point(11, 10);
            this.lblTitle.Margin = new Padding(2, 0, 2, 0);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size(82, 32);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "备注标题";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // txtTitle
            // 
            this.txtTitle.Dock = DockStyle.Fill;
            this.txtTitle.Location = new Point(97, 13);
            this.txtTitle.Margin = new Padding(2, 3, 2, 3);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new Size(592, 23);
            this.txtTitle.TabIndex = 1;

            // 
            // lblMode
            // 
            this.lblMode.Dock = DockStyle.Fill;
            this.lblMode.Location = new Point(11, 42);
            this.lblMode.Margin = new Padding(2, 0, 2, 0);
            this.lblMode.Name = "lblMode";
            this.lblMode.Size = new Size(82, 32);
            this.lblMode.TabIndex = 2;
            this.lblMode.Text = "内容模式";
            this.lblMode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

            // 
            // cboMode
            // 
            this.cboMode.Dock = DockStyle.Left;
            this.cboMode.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboMode.FormattingEnabled = true;
            this.cboMode.Location = new Point(97, 45);
            this.cboMode.Margin = new Padding(2, 3, 2, 3);
            this.cboMode.Name = "cboMode";
            this.cboMode.Size = new Size(141, 25);
            this.cboMode.TabIndex = 3;

            // 
            // lblContent
            // 
            this.lblContent.Dock = DockStyle.Fill;
            this.lblContent.Location = new Point(11, 74);
            this.lblContent.Margin = new Padding(2, 0, 2, 0);
            this.lblContent.Name = "lblContent";
            this.lblContent.Size = new Size(82, 368);
            this.lblContent.TabIndex = 4;
            this.lblContent.Text = "备注内容";
            this.lblContent.TextAlign = System.Drawing.ContentAlignment.TopRight; // 顶部对齐，因为高度明显大了

            // 
            // txtInput
            // 
            this.txtInput.Dock = DockStyle.Fill;
            this.txtInput.Location = new Point(97, 77);
            this.txtInput.Margin = new Padding(2, 3, 2, 3);
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new Size(592, 362);
            this.txtInput.TabIndex = 5;
            this.txtInput.Text = "";

            // 
            // buttonPanel
            // 
            this.buttonPanel.Controls.Add(this.btnCancel);
            this.buttonPanel.Controls.Add(this.btnOk);
            this.buttonPanel.Dock = DockStyle.Bottom;
            this.buttonPanel.Location = new Point(0, 442);
            this.buttonPanel.Name = "buttonPanel";
            this.buttonPanel.Padding = new Padding(0, 12, 0, 12);
            this.buttonPanel.Size = new Size(700, 61);
            this.buttonPanel.TabIndex = 2;

            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Top;
            this.btnCancel.Location = new Point(382, 12);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(120, 37);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Top;
            this.btnOk.Location = new Point(198, 12);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(120, 37);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "确定";
            this.btnOk.Click += new EventHandler(this.btnOk_Click);

            // 
            // NoteForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(700, 503);
            this.Controls.Add(this.mainLayout);
            this.Controls.Add(this.buttonPanel);
            this.Margin = new Padding(2, 3, 2, 3);
            this.Name = "NoteForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "备注编辑";

            this.mainLayout.ResumeLayout(false);
            this.mainLayout.PerformLayout();
            this.buttonPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private TableLayoutPanel mainLayout;
        private Label lblTitle;
        private Label lblMode;
        private Label lblContent;
        private TextBox txtTitle;
        private ComboBox cboMode;
        private RichTextBox txtInput;
        private Panel buttonPanel;
        private Button btnCancel;
        private Button btnOk;

        #endregion
    }
}

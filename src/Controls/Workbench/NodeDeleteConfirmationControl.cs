/*
 * Shows a fixed-size delete prompt with a localized title, the node's name and an impact message,
 * and turns clicks on its two buttons into Confirmed or Cancelled events. The constructor builds
 * the layout first, then overwrites the placeholder texts with localized ones.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AntdUI;
using CallaRio.Localization;
using Button = AntdUI.Button;
using Label = AntdUI.Label;

namespace CallaRio.Controls.Workbench;

internal class NodeDeleteConfirmationControl : UserControl
{
    private Label messageLabel;

    private Label titleLabel;

    private Label nodeNameLabel;

    private Button confirmButton;

    private Button cancelButton;

    public event EventHandler? Confirmed;

    public event EventHandler? Cancelled;

    public string NodeName
    {
        // A null label text is returned as an empty string.
        get => nodeNameLabel.Text ?? string.Empty;
        set => nodeNameLabel.Text = value;
    }

    public NodeDeleteConfirmationControl()
        : this(string.Empty)
    {
    }

    public NodeDeleteConfirmationControl(string nodeName)
    {
        // This must run first, because the labels and buttons stay null until it creates them.
        InitializeComponent();
        titleLabel.Text = LocalizationProvider.T("CommonDelete");
        nodeNameLabel.Text = nodeName;
        messageLabel.Text = LocalizationProvider.T("SectionDeleteImpact");
        confirmButton.Text = LocalizationProvider.T("CommonDelete");
        cancelButton.Text = LocalizationProvider.T("CommonCancel");
        // The handlers only raise events, so the host decides whether to close the control.
        confirmButton.Click += delegate
        {
            Confirmed?.Invoke(this, EventArgs.Empty);
        };
        cancelButton.Click += delegate
        {
            Cancelled?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>
    /// Cancel has the lower TabIndex, so tab order reaches it before Delete.
    /// </summary>
    private void InitializeComponent()
    {
        messageLabel = new Label();
        titleLabel = new Label();
        nodeNameLabel = new Label();
        confirmButton = new Button();
        cancelButton = new Button();
        base.SuspendLayout();
        titleLabel.Location = new Point(4, 2);
        titleLabel.Size = new Size(352, 26);
        titleLabel.Name = "titleLabel";
        titleLabel.Font = new Font("Microsoft YaHei UI", 11f, FontStyle.Bold);
        titleLabel.Text = "删除节点";
        nodeNameLabel.Location = new Point(4, 31);
        nodeNameLabel.Size = new Size(352, 28);
        nodeNameLabel.Name = "nodeNameLabel";
        nodeNameLabel.Font = new Font("Microsoft YaHei UI", 10f, FontStyle.Bold);
        nodeNameLabel.AutoEllipsis = true;
        nodeNameLabel.Text = "";
        messageLabel.Location = new Point(4, 61);
        messageLabel.Size = new Size(352, 38);
        messageLabel.Name = "messageLabel";
        messageLabel.TextMultiLine = true;
        messageLabel.AutoEllipsis = true;
        messageLabel.Text = "此操作也会删除该节点下的所有子节点。";
        cancelButton.Location = new Point(204, 105);
        cancelButton.Size = new Size(72, 32);
        cancelButton.Name = "cancelButton";
        cancelButton.Text = "取消";
        cancelButton.TabIndex = 0;
        confirmButton.Location = new Point(284, 105);
        confirmButton.Size = new Size(72, 32);
        confirmButton.Name = "confirmButton";
        confirmButton.Text = "删除";
        confirmButton.Type = TTypeMini.Error;
        confirmButton.TabIndex = 1;
        base.AutoScaleMode = AutoScaleMode.Font;
        base.Size = new Size(360, 141);
        base.Name = "NodeDeleteConfirmationControl";
        base.Controls.Add(messageLabel);
        base.Controls.Add(titleLabel);
        base.Controls.Add(nodeNameLabel);
        base.Controls.Add(messageLabel);
        base.Controls.Add(cancelButton);
        base.Controls.Add(confirmButton);
        base.ResumeLayout(false);
    }
}

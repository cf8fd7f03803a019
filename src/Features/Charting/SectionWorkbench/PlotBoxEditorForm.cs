/*
 * Wraps a PlotBoxEditorControl in a modal borderless dialog bound to one section node. Each
 * DataChanged from the editor stores the editor's state in the node and raises an ApplyPlotChanges
 * command. The editor's own commands are re-raised with the form as sender, so the owner sees one
 * command source and the node stays current while the dialog is open. OK and Cancel only set
 * DialogResult and close.
 */
using System;
using System.Text.Json.Nodes;
using CallaRio.Controls.Workbench;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Features.Charting.SectionWorkbench;

/// <summary>
/// 曲线节点的专属编辑窗口：承载 PlotBoxEditorControl，并以自身为 sender 转发其命令。
/// </summary>
internal sealed class PlotBoxEditorForm : AntdUI.BorderlessForm, ISectionNodeEditDialog, ISectionNodeCommandSource
{
    private readonly AntdUI.Button btnOk = new();
    private readonly AntdUI.Button btnCancel = new();
    private readonly ReportSectionNode _node;

    public PlotBoxEditorForm(ReportSectionNode node)
    {
        _node = node ?? throw new ArgumentNullException(nameof(node));
        Editor = new PlotBoxEditorControl { Dock = System.Windows.Forms.DockStyle.Fill };

        // The ordinal passed is 1-based: Order 0 gives 1, and any negative Order is clamped to 1.
        Text = CallaRio.Localization.SectionNodeLocalization.ResolveDisplayName(
            node.Type,
            node.DisplayName,
            Math.Max(1, node.Order + 1));
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new System.Drawing.Size(520, 300);

        var layout = new System.Windows.Forms.TableLayoutPanel
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Padding = new System.Windows.Forms.Padding(12)
        };
        layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
        // The editor fills the remaining height; the button row is fixed at 44 pixels.
        layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44f));

        // Data is loaded before the handlers below are attached, so the initial load is never
        // written back or announced.
        Editor.LoadData(node.Data);
        // The node follows the editor, so the main window reads the current axes and units from
        // the document while the dialog is open.
        Editor.DataChanged += (_, _) =>
        {
            UpdateNodeData(Editor.SaveData());
            CommandRequested?.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.ApplyPlotChanges));
        };
        // Re-raised with this form as sender, so handlers can read NodeId and Data from it.
        Editor.CommandRequested += (_, e) => CommandRequested?.Invoke(this, e);
        layout.Controls.Add(Editor, 0, 0);

        // Right-to-left flow puts the first button added, OK, at the right edge with Cancel to its
        // left.
        var buttons = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft,
            WrapContents = false
        };
        btnOk.Text = CallaRio.Localization.LocalizationProvider.T("CommonOk");
        btnOk.AutoSize = true;
        btnOk.Click += (_, _) =>
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Close();
        };
        btnCancel.Text = CallaRio.Localization.LocalizationProvider.T("CommonCancel");
        btnCancel.AutoSize = true;
        btnCancel.Click += (_, _) =>
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();
        };
        buttons.Controls.Add(btnOk);
        buttons.Controls.Add(btnCancel);
        layout.Controls.Add(buttons, 0, 1);
        Controls.Add(layout);
        // Enter presses OK and Escape presses Cancel.
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }

    public string NodeId => _node.Id;

    public PlotBoxEditorControl Editor { get; }

    public string DisplayName => _node.DisplayName;

    public SectionEditorKind EditorKind => _node.EditorKind;

    public bool IsVisible => _node.Visible;

    /// <summary>
    /// Each read calls SaveData, so the value is the editor's current state.
    /// </summary>
    public JsonObject Data => Editor.SaveData();

    public event EventHandler<SectionEditorCommandEventArgs>? CommandRequested;

    /// <summary>
    /// Replaces the node's Data object. Because each edit calls this, the node already holds every
    /// change by the time either button closes the dialog.
    /// </summary>
    public void UpdateNodeData(JsonObject data)
    {
        _node.Data = data;
    }

    System.Windows.Forms.DialogResult ISectionNodeEditDialog.ShowDialog(System.Windows.Forms.IWin32Window owner) => ShowDialog(owner);
}

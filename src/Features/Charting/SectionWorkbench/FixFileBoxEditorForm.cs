/*
 * Wraps a FixFileBoxEditorControl in a modal borderless dialog for one ReportSectionNode. The
 * constructor loads node.Data into the editor once, and the Data property reads the editor's
 * current state back through SaveData. Commands raised by the editor are re-raised from this form.
 * OK and Cancel set DialogResult and close the form. The interface ShowDialog rebinds the editor's
 * host chart form to the owner before showing.
 */
using System;
using System.Text.Json.Nodes;
using AntdUI;
using CallaRio.Controls.Workbench;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Features.Charting.SectionWorkbench;

/// <summary>
/// 内置节点“定制加固文件盒数据”的专属编辑窗口。
/// </summary>
internal sealed class FixFileBoxEditorForm : AntdUI.BorderlessForm, ISectionNodeEditDialog, ISectionNodeCommandSource
{
    private readonly AntdUI.Button btnOk = new();
    private readonly AntdUI.Button btnCancel = new();
    private readonly ReportSectionNode _node;
    private readonly FixFileBoxEditorControl _editor;

    public FixFileBoxEditorForm(ReportSectionNode node, ChartForm? hostChartForm = null)
    {
        // A null node throws here because the title, the loaded data and the pass-through
        // properties all read it.
        _node = node ?? throw new ArgumentNullException(nameof(node));
        _editor = new();
        _editor.HostChartForm = hostChartForm;

        // The display index is Order + 1 clamped to at least 1, so Order 0 gives 1 and Order -5
        // also gives 1.
        Text = CallaRio.Localization.SectionNodeLocalization.ResolveDisplayName(
            node.Type,
            node.DisplayName,
            Math.Max(1, node.Order + 1));
        StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new System.Drawing.Size(920, 620);

        var layout = new System.Windows.Forms.TableLayoutPanel
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            ColumnCount = 1,
            RowCount = 2,
            Padding = new System.Windows.Forms.Padding(12)
        };
        layout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
        layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
        // Row 0 gets all remaining height for the editor, and row 1 is a fixed 44 px strip for the
        // buttons.
        layout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 44f));

        _editor.Dock = System.Windows.Forms.DockStyle.Fill;
        // The editor gets the node's data only here, and edits are never written back to the node;
        // callers read them through Data.
        _editor.LoadData(node.Data);
        _editor.CommandRequested += Editor_CommandRequested;
        layout.Controls.Add(_editor, 0, 0);

        // With right-to-left flow and OK added first, OK sits at the far right with Cancel to its
        // left.
        var buttons = new System.Windows.Forms.FlowLayoutPanel
        {
            Dock = System.Windows.Forms.DockStyle.Fill,
            FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft,
            WrapContents = false,
            Padding = new System.Windows.Forms.Padding(0),
            Margin = new System.Windows.Forms.Padding(0)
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
        AcceptButton = btnOk;
        CancelButton = btnCancel;
    }

    public string DisplayName => _node.DisplayName;

    public SectionEditorKind EditorKind => _node.EditorKind;

    public bool IsVisible => _node.Visible;

    /// <summary>
    /// Each read calls SaveData, so read it after the dialog closes with OK to get the final edits.
    /// </summary>
    public JsonObject Data => _editor.SaveData();

    public event EventHandler<SectionEditorCommandEventArgs>? CommandRequested;

    System.Windows.Forms.DialogResult ISectionNodeEditDialog.ShowDialog(System.Windows.Forms.IWin32Window owner)
    {
        // An owner that is not a ChartForm sets HostChartForm to null, replacing whatever the
        // constructor was given.
        _editor.HostChartForm = owner as ChartForm;
        return ShowDialog(owner);
    }

    private void Editor_CommandRequested(object? sender, SectionEditorCommandEventArgs e)
    {
        // The form is passed as sender, so subscribers see the dialog rather than the inner editor
        // control.
        CommandRequested?.Invoke(this, e);
    }
}

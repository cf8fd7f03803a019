using System.Text.Json.Nodes;
using AntdUI;
using CallaRio.Charting;
using CallaRio.Features.Charting;
using CallaRio.Infrastructure;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;
using WinFormsPanel = System.Windows.Forms.Panel;
using WinFormsTreeView = System.Windows.Forms.TreeView;

namespace CallaRio.Features.Charting.SectionWorkbench;

public sealed record DetailTableTransferRow(
    string Key,
    string Label,
    string Value,
    int Order);

public sealed class SectionEditorCommandEventArgs : EventArgs
{
    public SectionEditorCommandEventArgs(SectionEditorCommandKind kind, bool? isChecked = null)
    {
        Kind = kind;
        IsChecked = isChecked;
    }

    public SectionEditorCommandKind Kind { get; }

    /// <summary>
    /// Null whenever the caller omits the checked state, since the constructor defaults it to null.
    /// </summary>
    public bool? IsChecked { get; }
}

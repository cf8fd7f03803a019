using System.Text.Json.Nodes;
using AntdUI;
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

public enum SectionEditorCommandKind
{
    OpenParameterTransfer,
    ToggleHeaderDisplay,
    RedrawPreview,
    ApplyPlotChanges,
    OpenCyclicCurveAnalysis,
    AxisSelectionChanged,
    ToggleFeatureDots,
    ToggleSummarySection,
    ChangeHeaderLogo,
    EditReportTime,
    OpenReportSettings,
    OpenStatSelection
}

/// <summary>
/// A dialog that edits one section node; the section tree opens it and reads Data back on OK.
/// </summary>
public interface ISectionNodeEditDialog : IDisposable
{
    string DisplayName { get; }

    SectionEditorKind EditorKind { get; }

    bool IsVisible { get; }

    JsonObject? Data { get; }

    DialogResult ShowDialog(IWin32Window owner);
}

/// <summary>
/// An editor dialog whose buttons ask the main window to act while it is open.
/// </summary>
public interface ISectionNodeCommandSource
{
    event EventHandler<SectionEditorCommandEventArgs> CommandRequested;
}

/// <summary>
/// The content editor hosted by a container dialog.
/// </summary>
public interface ISectionContainerContentEditor
{
    event EventHandler DataChanged;

    event EventHandler<SectionEditorCommandEventArgs> CommandRequested;

    void LoadData(JsonObject? data);

    JsonObject SaveData();
}

/// <summary>
/// The main window opens the detail-table parameter picker for the section tree.
/// </summary>
public interface IDetailTableTransferProvider
{
    IReadOnlyList<DetailTableTransferRow> OpenDetailParameterTransfer(IReadOnlyCollection<string> selectedKeys);
}

/// <summary>
/// The main window opens the statistics picker for the section tree; null means cancelled.
/// </summary>
public interface ISummaryTableSelectionProvider
{
    IReadOnlyList<string>? OpenStatSelectionDialog(IReadOnlyCollection<string> selectedKeys);
}

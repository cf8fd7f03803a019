/*
 * Drives SectionTreeEditorControl on a default document through reflection. A node is selected
 * through the private _tree control and a private method is invoked; the test then compares the
 * document's sections, the editor's selection and a count of DocumentChanged events. The editor
 * sits in a Host form that also answers the statistics picker. The helpers read the root's
 * children in the tree's own order: Order, then name.
 */
using System.Reflection;
using System.Windows.Forms;
using CallaRio.Controls.Workbench;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Tests;

/// <summary>
/// The section tree's edits on a default document, driven as its menus and buttons drive them:
/// select a node in the tree, then call the private method they call.
/// </summary>
public sealed class SectionTreeTests : IDisposable
{
    private readonly Host _host = new();
    private readonly SectionTreeEditorControl _editor = new();
    private readonly ReportWorkbenchDocument _document = ReportWorkbenchDocumentFactory.CreateDefault();
    private int _changes;

    public SectionTreeTests()
    {
        _host.Controls.Add(_editor);
        _editor.LoadDocument(_document);
        // Subscribing after LoadDocument means _changes counts only the events raised by the edit
        // under test.
        _editor.DocumentChanged += (_, _) => _changes++;
    }

    public void Dispose() => _host.Dispose();

    /// <summary>The main window hosts the tree and answers the statistics picker of a new summary table.</summary>
    private sealed class Host : Form, ISummaryTableSelectionProvider
    {
        /// <summary>
        /// Whatever is already chosen, the picker answers Mean and StdDev, so a new summary table
        /// gets those two statistics.
        /// </summary>
        public IReadOnlyList<string>? OpenStatSelectionDialog(IReadOnlyCollection<string> selectedKeys) => new[] { "Mean", "StdDev" };
    }

    /// <summary>The add-container menu adds under the root (parent null); a root Header skips the editor and goes second.</summary>
    [Theory]
    [InlineData(SectionNodeType.SummaryTable, -1)]
    [InlineData(SectionNodeType.Header, 1)]
    public void AddedNodeGoesUnderTheRootAtItsPlace(SectionNodeType type, int position)
    {
        var before = RootChildren();

        Call("AddNode", null, type);

        var after = RootChildren();
        var added = Assert.Single(after.Except(before));
        Assert.Equal((Root.Id, type), (added.ParentId, added.Type));
        // Position -1 stands for the end: a SummaryTable lands after all existing children, and a
        // Header lands at index 1.
        Assert.Equal(position < 0 ? before.Count : position, after.IndexOf(added));
        // After the add, the Orders of the root's children must be renumbered 0, 1, 2 and so on.
        Assert.Equal(Enumerable.Range(0, after.Count), after.Select(node => node.Order));
        Assert.Same(added, _editor.SelectedNode);
        Assert.NotEqual(0, _changes);
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(1)]
    public void MovingSwapsWithTheNeighbourAndRenumbers(int delta)
    {
        var children = RootChildren();
        for (var i = 0; i < children.Count; i++)
        {
            // Spacing the Orders 0, 3, 6 and so on lets the test see that the move renumbers them
            // rather than just trading two values.
            children[i].Order = 3 * i;
        }

        var moved = children.Single(node => node.Type == SectionNodeType.DetailTable);
        // For the expected result, the DetailTable and its neighbour at index+delta trade places
        // in the local list. The list holds the document's own node objects, so their Orders can
        // be checked afterwards.
        var index = children.IndexOf(moved);
        (children[index], children[index + delta]) = (children[index + delta], children[index]);
        Select(moved);

        Call("MoveSelected", delta);

        Assert.Equal(children, RootChildren());
        Assert.Equal(Enumerable.Range(0, children.Count), children.Select(node => node.Order));
        Assert.NotEqual(0, _changes);
    }

    [Fact]
    public void DeletingRemovesTheNodeWithItsWholeSubtree()
    {
        var plot = RootChildren().Single(node => node.Type == SectionNodeType.PlotSection);
        ReportWorkbenchDocumentFactory.AddChild(_document, plot.Id, SectionNodeType.PlotSeries);
        ReportWorkbenchDocumentFactory.AddChild(_document, plot.Id, SectionNodeType.PlotSeries);
        _editor.LoadDocument(_document);
        // This keeps everything except the plot section and its direct children, which include the
        // two series just added.
        var kept = _document.Sections.Where(node => node != plot && node.ParentId != plot.Id).ToList();
        Select(plot);

        // DeleteSelected asks in a popover; its Confirmed handler runs these three.
        Call("RemoveSubtree", plot.Id);
        Call("NormalizeDefaultSiblingNames", plot.ParentId, plot.Type);
        // The null is wrapped in an array because a lone null for a params parameter would pass no
        // argument array at all.
        Call("SaveAndRefresh", new object?[] { null });

        Assert.Equal(kept, _document.Sections);
        Assert.Null(_editor.SelectedNode);
        Assert.NotEqual(0, _changes);

        // The deletion leaves a gap in the Orders; a node added next still goes last.
        Call("AddNode", null, SectionNodeType.SummaryTable);
        Assert.Equal(SectionNodeType.SummaryTable, RootChildren().Last().Type);
        // As many distinct Orders as children means the new node took no Order already in use,
        // despite the gap.
        Assert.Equal(RootChildren().Count, RootChildren().Select(node => node.Order).Distinct().Count());
    }

    /// <summary>Ctrl+Up and Ctrl+Down move no system node, and no node past one.</summary>
    [Theory]
    [InlineData(SectionNodeType.ReportTitle, 1)]
    [InlineData(SectionNodeType.InfoSection, -1)]
    public void SystemNodesKeepTheirPlaces(SectionNodeType type, int delta)
    {
        var children = RootChildren();
        Select(children.Single(node => node.Type == type));

        Call("MoveSelected", delta);

        Assert.Equal(children, RootChildren());
        // Zero events: the refused move raised no DocumentChanged either.
        Assert.Equal(0, _changes);
    }

    [Fact]
    public void DeletingAStatisticTakesItOutOfTheSummaryTable()
    {
        Call("AddNode", null, SectionNodeType.SummaryTable);
        var summary = RootChildren().Last();
        var mean = _document.Sections.Single(node => node.ParentId == summary.Id && node.DisplayName.Contains("Mean"));

        Call("RemoveSubtree", mean.Id);
        Call("SaveAndRefresh", new object?[] { null });

        // Removing the Mean child node and saving also rewrites the SelectedStats array in the
        // table's Data.
        Assert.Equal(new[] { "StdDev" }, summary.Data!["SelectedStats"]!.AsArray().Select(stat => stat!.ToString()));
    }

    /// <summary>Delete asks for confirmation only for a deletable node and never deletes without it.</summary>
    [Theory]
    [InlineData(SectionNodeType.PageSettings, false)]
    [InlineData(SectionNodeType.ReportTitle, false)]
    [InlineData(SectionNodeType.Footer, false)]
    [InlineData(SectionNodeType.Header, true)]
    [InlineData(SectionNodeType.NoteSection, true)]
    public void OnlyNonSystemNodesAndTheHeaderCanBeDeleted(SectionNodeType type, bool deletable)
    {
        var node = RootChildren().Single(candidate => candidate.Type == type);
        var sections = _document.Sections.ToList();
        Select(node);

        Call("DeleteSelected", false);

        // The confirmation popover is kept in a private field. Closing it unconfirmed must leave
        // both the sections and the event count untouched.
        var confirmation = (Form?)Field("_deleteConfirmation");
        confirmation?.Close();
        Assert.Equal(deletable, confirmation != null);
        Assert.Equal(sections, _document.Sections);
        Assert.Equal(0, _changes);
    }

    private ReportSectionNode Root => _document.Sections.Single(node => node.Type == SectionNodeType.Root);

    /// <summary>The order the tree shows: Order, then name.</summary>
    private List<ReportSectionNode> RootChildren()
        => _document.Sections.Where(node => node.ParentId == Root.Id)
            .OrderBy(node => node.Order).ThenBy(node => node.DisplayName, StringComparer.OrdinalIgnoreCase).ToList();

    private void Select(ReportSectionNode node) => ((AntdUI.Tree)Field("_tree")!).SelectID(node.Id, false);

    private object? Field(string name)
        => typeof(SectionTreeEditorControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(_editor);

    /// <summary>
    /// If a private member is renamed, GetMethod or GetField returns null and these helpers throw.
    /// An exception inside the invoked method reaches the test wrapped in
    /// TargetInvocationException.
    /// </summary>
    private void Call(string method, params object?[] arguments)
        => typeof(SectionTreeEditorControl).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(_editor, arguments);
}

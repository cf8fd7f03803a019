/*
 * Shows a report's section nodes as an AntdUI tree, with a toolbar and a context menu, and edits
 * them in place. The nodes are a flat list linked by ParentId. Commands add nodes, edit them
 * through type-specific dialogs, rename them, delete subtrees, reorder them by buttons, keys or
 * dragging, and toggle visibility. Every committed change goes through SaveAndRefresh, which
 * rebuilds the Data of info, detail and summary sections from their child nodes, raises
 * DocumentChanged, rebuilds the tree and updates the commands. LoadDocument must run first; until
 * then the commands return without effect. Modal work is wrapped in nested editor sessions, and
 * some commands go to the host through EditorCommandRequested or interfaces on the host form.
 */
using AntdUI;
using System.ComponentModel;
using System.Drawing;
using System.Text.Json.Nodes;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Features.Charting.SectionWorkbench;

public class SectionTreeEditorControl : UserControl
{
    /// <summary>
    /// Document being edited. It is null until LoadDocument, and nearly every method returns early
    /// while it is null.
    /// </summary>
    private ReportWorkbenchDocument? _document;
    /// <summary>
    /// Id of the first Root node with a blank ParentId. Its children become the top-level tree
    /// items, and nodes added without a parent are attached to it.
    /// </summary>
    private string? _rootId;
    /// <summary>
    /// Id of the node under the left-button press. It stays set for the whole press so that
    /// MouseMove and CommitDragReorder can see it.
    /// </summary>
    private string? _dragSourceNodeId;
    /// <summary>
    /// Id of the node last under the cursor during a press. CommitDragReorder moves the source in
    /// front of this node.
    /// </summary>
    private string? _dragTargetNodeId;
    /// <summary>
    /// Tree item currently tinted as the drop target. It is kept so that its tint can be removed
    /// when the target changes or the drag ends.
    /// </summary>
    private TreeItem? _dragTargetItem;
    /// <summary>
    /// Press location. The cursor must move beyond SystemInformation.DragSize from here before the
    /// press counts as a drag.
    /// </summary>
    private Point _dragStartPoint;
    /// <summary>
    /// Set once the drag threshold is passed. Without it CommitDragReorder ignores the release, so
    /// a plain click never reorders anything.
    /// </summary>
    private bool _isDragging;
    /// <summary>
    /// Set only when a press lands on a tree item that has an id. MouseMove and MouseUp ignore a
    /// press that started elsewhere.
    /// </summary>
    private bool _mouseDownOnTree;
    /// <summary>
    /// Number of editor sessions currently open. EditorSessionStarted is raised on the change from
    /// 0 to 1, and EditorSessionCompleted on the change from 1 to 0.
    /// </summary>
    private int _editorSessionDepth;

    private System.ComponentModel.IContainer? components;
    private TableLayoutPanel layoutRoot = null!;
    private FlowLayoutPanel _toolbar = null!;
    private AntdUI.Tree _tree = null!;
    private ToolTip _tip = null!;
    private System.Windows.Forms.ContextMenuStrip _contextMenu = null!;
    private ToolStripMenuItem _menuAddChild = null!;
    private ToolStripMenuItem _menuAddSibling = null!;
    private ToolStripMenuItem _menuEdit = null!;
    private ToolStripMenuItem _menuRename = null!;
    private ToolStripMenuItem _menuToggleHeaderDisplay = null!;
    private ToolStripMenuItem _menuEditReportTime = null!;
    private ToolStripMenuItem _menuHeaderLogoVisible = null!;
    private ToolStripMenuItem _menuDeleteHeaderLogo = null!;
    private ToolStripMenuItem _menuDelete = null!;
    private ToolStripMenuItem _menuMoveUp = null!;
    private ToolStripMenuItem _menuMoveDown = null!;
    private ToolStripMenuItem _menuTitleVisible = null!;
    private ToolStripMenuItem _menuContentVisible = null!;
    private ToolStripSeparator _menuSeparator1 = null!;
    private ToolStripSeparator _menuSeparator2 = null!;
    private ToolStripSeparator _menuSeparator3 = null!;
    private AntdUI.Button btnAddChild = null!;
    private AntdUI.Button btnAddSibling = null!;
    private AntdUI.Button btnAddContainer = null!;
    private AntdUI.Button btnEdit = null!;
    private AntdUI.Button btnDelete = null!;
    private AntdUI.Button btnMoveUp = null!;
    private AntdUI.Button btnMoveDown = null!;

    /// <summary>
    /// One detail-table row as read from Data["Rows"]. Order is the parsed Order value, or the
    /// row's position when there is no Order value.
    /// </summary>
    private sealed record DetailRowData(string Key, string Label, string Value, int Order);
    /// <summary>
    /// One info-section row as read from Data["Rows"]. Unlike detail rows, info rows carry no
    /// Order; their position in the array sets the order.
    /// </summary>
    private sealed record InfoRowData(string Key, string Label, string Value);

    /// <summary>
    /// Node held in the Tag of the selected tree item. BuildTreeItem puts every node into its
    /// item's Tag, so this is null only when nothing is selected.
    /// </summary>
    public ReportSectionNode? SelectedNode => _tree.SelectItem?.Tag as ReportSectionNode;

    public event EventHandler? DocumentChanged;
    public event EventHandler? SelectedNodeChanged;
    /// <summary>
    /// Raised for work this control hands to the host: report settings, header logo change, report
    /// time and header display. It also relays commands from editor dialogs that implement
    /// ISectionNodeCommandSource.
    /// </summary>
    public event EventHandler<SectionEditorCommandEventArgs>? EditorCommandRequested;
    public event EventHandler? EditorSessionStarted;
    public event EventHandler? EditorSessionCompleted;
    /// <summary>
    /// These properties expose inner controls so that a caller can locate them on screen.
    /// GetTourNodeRectangle does the same for a node of a given type.
    /// </summary>
    public Control TourStructureTree => _tree;
    public Control TourAddContainerButton => btnAddContainer;
    public Control TourEditButton => btnEdit;
    public Control TourDeleteButton => btnDelete;
    public Control TourMoveUpButton => btnMoveUp;
    public Control TourMoveDownButton => btnMoveDown;

    /// <summary>
    /// ConfigureToolbarExtras must run after InitializeComponent, because it uses btnAddContainer,
    /// _tip and _toolbar, which are created there.
    /// </summary>
    public SectionTreeEditorControl()
    {
        InitializeComponent();
        ConfigureToolbarExtras();
    }

    /// <summary>
    /// InitializeComponent creates btnAddContainer and adds it to the toolbar, but sets none of its
    /// properties and no click handler. This method supplies size, localized text, tooltip and the
    /// handler.
    /// </summary>
    private void ConfigureToolbarExtras()
    {
        var addContainerButton = btnAddContainer;
        if (addContainerButton is not null)
        {
            addContainerButton.AutoSize = true;
            addContainerButton.Margin = new Padding(2);
            addContainerButton.Name = "btnAddContainer";
            addContainerButton.Size = new Size(88, 30);
            addContainerButton.TabIndex = 2;
            addContainerButton.Text = LocalizationProvider.T("SectionAddContainer");
            addContainerButton.WaveSize = 0;
            // Removing the handler before adding it leaves exactly one subscription even if this
            // runs more than once. Otherwise a single click would open several container menus.
            addContainerButton.Click -= BtnAddContainer_Click;
            addContainerButton.Click += BtnAddContainer_Click;
            _tip.SetToolTip(addContainerButton, LocalizationProvider.T("SectionAddContainer"));
        }

        // After InitializeComponent the button is already in the toolbar, so this block is skipped
        // there. Math.Min keeps the index valid when the toolbar holds fewer controls: with two
        // controls in total, Count-1 is 1.
        if (addContainerButton is not null && !_toolbar.Controls.Contains(addContainerButton))
        {
            _toolbar.Controls.Add(addContainerButton);
            _toolbar.Controls.SetChildIndex(addContainerButton, Math.Min(2, _toolbar.Controls.Count - 1));
        }
    }

    private void BtnAddContainer_Click(object? sender, EventArgs e)
    {
        AddContainer();
    }

    /// <summary>
    /// Derives flags from the selected node's type and sets each menu item's Visible, Enabled and
    /// Checked state before the menu shows. System nodes (Root, PageSettings, Header, Footer,
    /// ReportTitle) are not removable. Projection children lose rename and edit. When a Header is
    /// selected, only rename, the report-time item, the two logo items and delete remain.
    /// </summary>
    private void ContextMenu_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        var node = SelectedNode;
        var hasNode = node is not null;
        var isSystem = IsSystemNode(node);
        var isRemovable = hasNode && !isSystem;
        var isDataProjection = IsDataProjectionChild(node);
        var canMutateChild = isRemovable && !isDataProjection;
        var isFooterNode = node?.Type == SectionNodeType.Footer;
        // node! cannot fail here, because isRemovable is true only for a non-null node and &&
        // stops before the dereference.
        var canToggleTitle = isRemovable && (ReportWorkbenchCatalog.IsContainer(node!.Type) || isFooterNode);
        // Footers get the content-visibility toggle even though they fail isRemovable as system
        // nodes.
        var canToggleContent = canToggleTitle || isFooterNode;
        var canEdit = isRemovable && ReportWorkbenchCatalog.IsContainer(node!.Type);
        var canEditDetailTable = isRemovable && node!.Type == SectionNodeType.DetailTable;
        var isHeaderNode = node?.Type == SectionNodeType.Header;
        var isPageSettingsNode = node?.Type == SectionNodeType.PageSettings;
        var isReportTitleNode = node?.Type == SectionNodeType.ReportTitle;
        var canDelete = CanDeleteNode(node);

        var isHeaderSelected = isHeaderNode;
        _menuAddChild.Visible = false;
        _menuAddSibling.Visible = false;
        _menuSeparator1.Visible = false;
        var canEditReportTime = isPageSettingsNode || isHeaderNode;
        // Edit covers ordinary nodes plus page settings, footer and report title. It is hidden for
        // the header, where a double-click changes the logo instead.
        _menuEdit.Visible = (canMutateChild || isPageSettingsNode || isFooterNode || isReportTitleNode) && !isHeaderSelected;
        // Rename is offered for system nodes as well; only Root and projection children are
        // excluded.
        _menuRename.Visible = hasNode && node!.Type != SectionNodeType.Root && !isDataProjection;
        _menuToggleHeaderDisplay.Visible = canEditDetailTable;
        _menuEditReportTime.Visible = canEditReportTime;
        _menuHeaderLogoVisible.Visible = isHeaderNode;
        _menuDeleteHeaderLogo.Visible = isHeaderNode;
        _menuDelete.Visible = canDelete;
        _menuSeparator2.Visible = !isHeaderSelected && (canEdit || canEditDetailTable || canEditReportTime);
        _menuTitleVisible.Visible = !isHeaderSelected && canToggleTitle;
        _menuContentVisible.Visible = !isHeaderSelected && (canToggleContent || isReportTitleNode);
        _menuSeparator3.Visible = !isHeaderSelected && isRemovable && !isDataProjection;
        _menuMoveUp.Visible = !isHeaderSelected && isRemovable;
        _menuMoveDown.Visible = !isHeaderSelected && isRemovable;

        _menuAddChild.Enabled = false;
        _menuAddSibling.Enabled = false;
        _menuEdit.Enabled = canMutateChild || isPageSettingsNode || isFooterNode || isReportTitleNode;
        _menuRename.Enabled = hasNode && node!.Type != SectionNodeType.Root && !isDataProjection;
        _menuToggleHeaderDisplay.Enabled = canEditDetailTable;
        _menuEditReportTime.Enabled = canEditReportTime;
        // The header check runs first, so node! is dereferenced only when a header is selected.
        var hasLogo = isHeaderNode && HasHeaderLogo(node!);
        _menuHeaderLogoVisible.Enabled = hasLogo;
        _menuDeleteHeaderLogo.Enabled = hasLogo;
        _menuDelete.Enabled = canDelete;
        _menuMoveUp.Enabled = isRemovable;
        _menuMoveDown.Enabled = isRemovable;
        _menuTitleVisible.Checked = node is not null && canToggleTitle && node.TitleVisible;
        _menuContentVisible.Checked = node is not null && (canToggleContent || isReportTitleNode) && node.Visible;
        // The check mark follows LogoVisible, which ReadHeaderLogoVisible treats as true when it
        // is missing or unreadable.
        _menuHeaderLogoVisible.Checked = isHeaderNode && ReadHeaderLogoVisible(node!);

        // The menu is cancelled only when there is neither a selection nor a loaded document.
        if (!hasNode && _document is null)
        {
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Reuses SectionNodeEditForm in title mode to change only DisplayName. A cancelled dialog or a
    /// blank name leaves the node untouched and saves nothing.
    /// </summary>
    private void RenameSelected()
    {
        var node = SelectedNode;
        if (_document is null || node is null || node.Type == SectionNodeType.Root || IsDataProjectionChild(node))
        {
            return;
        }

        // A using declaration is disposed at the end of the method, after SaveAndRefresh. So
        // EditorSessionCompleted is raised after DocumentChanged.
        using var editSession = BeginEditorSession();
        using var form = new SectionNodeEditForm(node, null, isTitleMode: true);
        form.Text = LocalizationProvider.T("SectionRename");
        if (form.ShowDialog(FindForm()) != DialogResult.OK)
        {
            return;
        }

        var newName = form.DisplayName;
        if (string.IsNullOrWhiteSpace(newName))
        {
            return;
        }

        node.DisplayName = newName;
        SaveAndRefresh(node.Id);
    }

    /// <summary>
    /// Five structural types that cannot be moved or dragged, and only a Header among them can be
    /// deleted. A null node yields false, because the pattern match on a null Type fails.
    /// </summary>
    private static bool IsSystemNode(ReportSectionNode? node)
    {
        return node?.Type is SectionNodeType.Root or SectionNodeType.PageSettings or SectionNodeType.Header or SectionNodeType.Footer or SectionNodeType.ReportTitle;
    }

    /// <summary>
    /// EditSelected and RenameSelected refuse these types. The Sync methods rebuild info fields,
    /// detail columns and summary items from their parent's Data, so direct edits to those nodes
    /// would not last.
    /// </summary>
    private static bool IsDataProjectionChild(ReportSectionNode? node)
    {
        return node?.Type is SectionNodeType.InfoField or SectionNodeType.DetailColumn or SectionNodeType.SummaryItem or SectionNodeType.ImageItem;
    }

    /// <summary>
    /// Header is the one system type that may be deleted. MoveSelected and dragging still refuse to
    /// move headers.
    /// </summary>
    private static bool CanDeleteNode(ReportSectionNode? node)
    {
        return node is not null && (node.Type == SectionNodeType.Header || !IsSystemNode(node));
    }

    /// <summary>
    /// Prepares a document for display in a fixed order: resolve the root, reconcile info sections
    /// in both directions, build detail and summary children from Data, then reset dragging and
    /// rebuild. Child nodes may be added or removed here, but DocumentChanged is not raised.
    /// </summary>
    public void LoadDocument(ReportWorkbenchDocument document)
    {
        _document = document ?? throw new ArgumentNullException(nameof(document));
        // Only a Root with a blank ParentId qualifies. If none exists, _rootId stays null and
        // RebuildTree repeats the lookup.
        _rootId = _document.Sections.FirstOrDefault(x => x.Type == SectionNodeType.Root && string.IsNullOrWhiteSpace(x.ParentId))?.Id;

        // The ToList snapshot is needed because the loop adds and removes InfoField nodes in
        // Sections, which would break enumeration of the live list.
        foreach (var infoNode in _document.Sections
            .Where(x => x.Type == SectionNodeType.InfoSection)
            .OrderBy(x => x.Order)
            .ToList())
        {
            // Data is first filled from children, and only when it has no rows. Then the children
            // are regenerated from that Data, so both sides agree before SaveAndRefresh later
            // rebuilds Data from the children.
            EnsureInfoSectionDataFromChildren(infoNode);
            SyncInfoSectionChildrenFromData(infoNode);
        }

        EnsureDetailTableChildrenFromData();
        EnsureSummaryTableChildrenFromData();

        // The tree is marked empty before rebuilding; RebuildTree then sets Empty from the real
        // item count.
        _tree.Empty = true;
        _tree.EmptyText = LocalizationProvider.T("SectionEmpty");
        // Clears any drag tint or half-finished drag left over from the previously loaded
        // document.
        ResetDragState();
        RebuildTree();
        UpdateCommandSurface();
    }

    /// <summary>
    /// Reapplies localized texts and tooltips, then rebuilds the tree so that node texts and
    /// subtitles use the new language.
    /// </summary>
    public void ApplyLocalization()
    {
        btnAddContainer.Text = LocalizationProvider.T("SectionAddContainer");
        btnEdit.Text = LocalizationProvider.T("CommonEdit");
        btnDelete.Text = LocalizationProvider.T("CommonDelete");
        btnMoveUp.Text = LocalizationProvider.T("CommonMoveUp");
        btnMoveDown.Text = LocalizationProvider.T("CommonMoveDown");
        _tree.EmptyText = LocalizationProvider.T("SectionEmpty");
        _menuAddChild.Text = LocalizationProvider.T("SectionAddChild");
        _menuAddSibling.Text = LocalizationProvider.T("SectionAddSibling");
        _menuEdit.Text = LocalizationProvider.T("CommonEdit");
        _menuRename.Text = LocalizationProvider.T("SectionRename");
        _menuToggleHeaderDisplay.Text = LocalizationProvider.T("SectionToggleHeader");
        _menuEditReportTime.Text = LocalizationProvider.T("SectionEditDate");
        _menuHeaderLogoVisible.Text = LocalizationProvider.T("HeaderLogoVisibility");
        _menuDeleteHeaderLogo.Text = LocalizationProvider.T("HeaderDeleteLogo");
        _menuDelete.Text = LocalizationProvider.T("CommonDelete");
        _menuTitleVisible.Text = LocalizationProvider.T("SectionTitleVisibility");
        _menuContentVisible.Text = LocalizationProvider.T("SectionContentVisibility");
        _menuMoveUp.Text = LocalizationProvider.T("CommonMoveUp");
        _menuMoveDown.Text = LocalizationProvider.T("CommonMoveDown");
        _tip.SetToolTip(btnAddContainer, LocalizationProvider.T("SectionAddContainer"));
        _tip.SetToolTip(btnEdit, LocalizationProvider.T("CommonEdit"));
        _tip.SetToolTip(btnDelete, LocalizationProvider.T("CommonDelete"));
        _tip.SetToolTip(btnMoveUp, LocalizationProvider.T("CommonMoveUp"));
        _tip.SetToolTip(btnMoveDown, LocalizationProvider.T("CommonMoveDown"));
        // The selected id is read before RebuildTree clears the items, so the same node can be
        // selected again afterwards.
        var selectId = SelectedNode?.Id;
        RebuildTree(selectId);
        UpdateCommandSurface();
    }

    /// <summary>
    /// Finds the first item, in depth-first pre-order, whose node has the requested type, and
    /// returns the bounds of its text area in this control's coordinates. It returns null when no
    /// such item exists or when the area has zero or negative size.
    /// </summary>
    public Rectangle? GetTourNodeRectangle(SectionNodeType type)
    {
        var item = EnumerateTreeItems(_tree.Items).FirstOrDefault(x => x.Tag is ReportSectionNode node && node.Type == type);
        if (item is null)
        {
            return null;
        }

        var itemBounds = item.Rect("Text", true);
        if (itemBounds.Width <= 0 || itemBounds.Height <= 0)
        {
            return null;
        }

        // _tree sits inside layoutRoot, so its coordinates are converted to screen coordinates and
        // then to this control's coordinates instead of being used as they are.
        var screenLocation = _tree.PointToScreen(itemBounds.Location);
        return new Rectangle(PointToClient(screenLocation), itemBounds.Size);
    }

    /// <summary>
    /// Clears _mouseDownOnTree first, so a press on empty space leaves MouseMove and MouseUp with
    /// nothing to do. Other mouse buttons are ignored.
    /// </summary>
    private void Tree_MouseDown(object? sender, MouseEventArgs e)
    {
        _mouseDownOnTree = false;
        if (e.Button != MouseButtons.Left && e.Button != MouseButtons.Right)
        {
            return;
        }

        var item = HitTestTreeItem(e.Location);
        if (item is null)
        {
            return;
        }

        var nodeId = GetTreeItemId(item);
        if (string.IsNullOrWhiteSpace(nodeId))
        {
            return;
        }

        _mouseDownOnTree = true;
        if (e.Button == MouseButtons.Right)
        {
            // Right-click selects the item before the context menu opens, because
            // ContextMenu_Opening reads SelectedNode rather than the cursor position.
            _tree.SelectID(nodeId, true);
            return;
        }

        if (e.Button == MouseButtons.Left)
        {
            // Source and target both start as the pressed node. If the cursor never reaches
            // another item, CommitDragReorder sees equal ids and does nothing.
            _dragSourceNodeId = nodeId;
            _dragTargetNodeId = nodeId;
            SetDragTargetItem(item);
            _dragStartPoint = e.Location;
            _isDragging = false;
        }
    }

    /// <summary>
    /// While the left button is held, the drop target follows the cursor. Dragging starts as soon
    /// as either axis exceeds the system drag size: with a 4×4 drag size, a 5-pixel horizontal move
    /// starts the drag.
    /// </summary>
    private void Tree_MouseMove(object? sender, MouseEventArgs e)
    {
        if (!_mouseDownOnTree || e.Button != MouseButtons.Left || _dragSourceNodeId is null)
        {
            return;
        }

        if (!_isDragging)
        {
            if (Math.Abs(e.X - _dragStartPoint.X) < SystemInformation.DragSize.Width && Math.Abs(e.Y - _dragStartPoint.Y) < SystemInformation.DragSize.Height)
            {
                return;
            }

            _isDragging = true;
        }

        // Moving over empty space keeps the previous target, so the drop still goes to the last
        // item passed over.
        var item = HitTestTreeItem(e.Location);
        if (item is null)
        {
            return;
        }

        var nodeId = GetTreeItemId(item);
        if (string.IsNullOrWhiteSpace(nodeId))
        {
            return;
        }

        _dragTargetNodeId = nodeId;
        SetDragTargetItem(item);
    }

    /// <summary>
    /// A release without a valid press, or with a button other than left, only clears drag state. A
    /// left release hit-tests the final position once more and then lets CommitDragReorder decide
    /// whether a real drag took place.
    /// </summary>
    private void Tree_MouseUp(object? sender, MouseEventArgs e)
    {
        if (!_mouseDownOnTree)
        {
            ResetDragState();
            return;
        }

        if (e.Button != MouseButtons.Left)
        {
            ResetDragState();
            return;
        }

        var item = HitTestTreeItem(e.Location);
        if (item is not null)
        {
            var nodeId = GetTreeItemId(item);
            if (!string.IsNullOrWhiteSpace(nodeId))
            {
                _dragTargetNodeId = nodeId;
                SetDragTargetItem(item);
            }
        }

        CommitDragReorder();
        // CommitDragReorder resets the other drag fields on every path, so only this flag is left
        // to clear here.
        _mouseDownOnTree = false;
    }

    /// <summary>
    /// Double-click routing: a header asks the host to change its logo, a report title opens the
    /// title dialog, and other types go to EditSelected only when the catalog marks them as
    /// containers. Root and non-container nodes are ignored.
    /// </summary>
    private void Tree_NodeMouseDoubleClick(object? sender, EventArgs e)
    {
        var node = SelectedNode;
        if (node is null || node.Type == SectionNodeType.Root)
        {
            return;
        }
        if (node.Type == SectionNodeType.Header)
        {
            RequestEditorCommand(new SectionEditorCommandEventArgs(SectionEditorCommandKind.ChangeHeaderLogo));
            return;
        }
        if (node.Type == SectionNodeType.ReportTitle)
        {
            EditReportTitle(node);
            return;
        }
        if (!ReportWorkbenchCatalog.IsContainer(node.Type))
        {
            return;
        }

        EditSelected();
    }

    /// <summary>
    /// Reads the item's id by reflection, probing ID, Id and Name in that order and returning the
    /// first non-blank value. BuildTreeItem sets both ID and Name to the node id, so either
    /// property gives the node id.
    /// </summary>
    private static string? GetTreeItemId(object item)
    {
        var type = item.GetType();
        foreach (var propertyName in new[] { "ID", "Id", "Name" })
        {
            var property = type.GetProperty(propertyName);
            if (property is null)
            {
                continue;
            }

            var value = property.GetValue(item)?.ToString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }
        }

        return null;
    }

    /// <summary>
    /// The buttons are updated before listeners hear of the selection change, so handlers see the
    /// command state that matches the new node.
    /// </summary>
    private void OnTreeSelectionChanged()
    {
        UpdateCommandSurface();
        SelectedNodeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// F2 edits, Delete deletes, Insert adds a child, and Ctrl+Up or Ctrl+Down moves the node. Each
    /// key is marked handled even when the command declines to act.
    /// </summary>
    private void Tree_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.F2)
        {
            EditSelected();
            e.Handled = true;
            return;
        }

        if (e.KeyCode == Keys.Delete)
        {
            DeleteSelected();
            e.Handled = true;
            return;
        }

        if (e.KeyCode == Keys.Insert)
        {
            AddChild();
            e.Handled = true;
            return;
        }

        if (e.Control && e.KeyCode == Keys.Up)
        {
            MoveSelected(-1);
            e.Handled = true;
            return;
        }

        if (e.Control && e.KeyCode == Keys.Down)
        {
            MoveSelected(1);
            e.Handled = true;
        }
    }

    /// <summary>
    /// With nothing selected, shows the child types allowed under Root, with a null parent, and
    /// AddNode then falls back to the root id. With Root or a container selected, shows that node's
    /// child types. Any other selection does nothing.
    /// </summary>
    private void AddChild()
    {
        var selected = SelectedNode;
        if (_document is null)
        {
            return;
        }

        if (selected is null)
        {
            ShowAddNodeMenu(null, ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root));
            return;
        }

        if (selected.Type == SectionNodeType.Root || ReportWorkbenchCatalog.IsContainer(selected.Type))
        {
            var childTypes = ReportWorkbenchCatalog.GetChildTypes(selected.Type);
            ShowAddNodeMenu(selected, childTypes);
        }
    }

    /// <summary>
    /// A system node or no selection falls back to adding a top-level node. Otherwise a node of the
    /// same type is added under the same parent. For top-level nodes FindNode returns the Root
    /// node, which is a valid parent.
    /// </summary>
    private void AddSibling()
    {
        var selected = SelectedNode;
        if (_document is null)
        {
            return;
        }

        if (selected is null || IsSystemNode(selected))
        {
            ShowAddNodeMenu(null, ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root));
            return;
        }

        var parent = FindNode(selected.ParentId);
        AddNode(parent, selected.Type);
    }

    /// <summary>
    /// Opens a popup at the cursor with the fixed container types. Each choice calls AddNode with a
    /// null parent, so the new container goes directly under the root.
    /// </summary>
    private void AddContainer()
    {
        if (_document is null)
        {
            return;
        }

        var menu = new System.Windows.Forms.ContextMenuStrip();
        foreach (var type in GetAddableContainerTypes())
        {
            var item = new ToolStripMenuItem(GetTypeLabel(type)) { Tag = type };
            // Each loop pass has its own item variable, so every handler reads the Tag of its own
            // menu entry.
            item.Click += (_, _) => AddNode(null, (SectionNodeType)item.Tag!);
            menu.Items.Add(item);
        }

        menu.Show(Cursor.Position);
    }

    /// <summary>
    /// Header is on this list, so a deleted header can be added again; AddNode places a top-level
    /// header second among its siblings.
    /// </summary>
    private static IReadOnlyList<SectionNodeType> GetAddableContainerTypes()
    {
        return
        [
            SectionNodeType.Header,
            SectionNodeType.InfoSection,
            SectionNodeType.DetailTable,
            SectionNodeType.SummaryTable,
            SectionNodeType.PlotSection,
            SectionNodeType.ImageSection,
            SectionNodeType.SignatureSection,
            SectionNodeType.NoteSection
        ];
    }

    /// <summary>
    /// Removes Root, ReportTitle and duplicate types from the list. With no types left nothing
    /// happens, with one type it is added directly without a menu, and with more a popup at the
    /// cursor lets the user choose.
    /// </summary>
    private void ShowAddNodeMenu(ReportSectionNode? parent, IReadOnlyList<SectionNodeType> types)
    {
        if (_document is null)
        {
            return;
        }

        var uniqueTypes = types
            .Where(type => type != SectionNodeType.Root && type != SectionNodeType.ReportTitle)
            .Distinct()
            .ToList();
        if (uniqueTypes.Count == 0)
        {
            return;
        }

        if (uniqueTypes.Count == 1)
        {
            AddNode(parent, uniqueTypes[0]);
            return;
        }

        var menu = new System.Windows.Forms.ContextMenuStrip();
        foreach (var type in uniqueTypes)
        {
            var item = new ToolStripMenuItem(GetTypeLabel(type)) { Tag = type };
            item.Click += (_, _) => AddNode(parent, (SectionNodeType)item.Tag!);
            menu.Items.Add(item);
        }

        var anchor = System.Windows.Forms.Cursor.Position;
        menu.Show(anchor);
    }

    /// <summary>
    /// Creates a node, adds it to Sections, lets the matching editor fill it in, and saves. A
    /// cancelled editor takes the node out again. A top-level header skips the editor and is
    /// inserted in second position.
    /// </summary>
    private void AddNode(ReportSectionNode? parent, SectionNodeType type)
    {
        if (_document is null)
        {
            return;
        }

        // Root passed together with a parent is replaced by the parent's first catalog child type.
        // If the result is still Root, or is ReportTitle, the guard below stops.
        if (type == SectionNodeType.Root && parent is not null)
        {
            type = ReportWorkbenchCatalog.GetChildTypes(parent.Type).FirstOrDefault();
        }

        if (type is SectionNodeType.Root or SectionNodeType.ReportTitle)
        {
            return;
        }

        // Parent resolution order: the given parent, the cached root id, any Root node, and
        // finally empty, which aborts.
        var parentId = parent?.Id ?? _rootId ?? _document.Sections.FirstOrDefault(x => x.Type == SectionNodeType.Root)?.Id ?? string.Empty;
        if (string.IsNullOrWhiteSpace(parentId))
        {
            return;
        }

        var siblings = GetSiblings(parentId).ToList();
        // The name index counts same-type siblings plus one, and Order equals the sibling count,
        // so the node goes last. Example: two existing InfoSections under the parent give
        // default-name index 3.
        var count = siblings.Count(x => x.Type == type) + 1;
        var newNode = new ReportSectionNode
        {
            Id = Guid.NewGuid().ToString("N"),
            ParentId = parentId,
            Type = type,
            DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(type, count),
            Order = siblings.Count,
            Visible = true,
            EditorKind = ReportWorkbenchCatalog.GetDefaultEditorKind(type),
            Data = CreateDefaultNodeData(type)
        };

        // The node is added before the editor opens, because the editors and the Sync methods look
        // it up, and its children, in Sections. It is removed again if the editor is cancelled.
        _document.Sections.Add(newNode);

        // A top-level header goes to index 1 among the existing siblings, ordered by Order and
        // then by name, and all siblings are renumbered. Example: A(0), B(1), C(2) becomes A(0),
        // Header(1), B(2), C(3). With no siblings it gets index 0.
        if (type == SectionNodeType.Header && string.Equals(parentId, _rootId, StringComparison.OrdinalIgnoreCase))
        {
            var siblingsByOrder = GetSiblings(parentId)
                .Where(x => !string.Equals(x.Id, newNode.Id, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.Order)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                .ToList();
            siblingsByOrder.Insert(Math.Min(1, siblingsByOrder.Count), newNode);
            RenumberSiblings(parentId, siblingsByOrder);
            SaveAndRefresh(newNode.Id);
            return;
        }

        // When the editor is cancelled or fails, the node is removed and the tree is rebuilt with
        // nothing selected.
        if (!EditNode(newNode))
        {
            _document.Sections.Remove(newNode);
            SaveAndRefresh();
            return;
        }

        // Same-type siblings that still carry default names are renumbered by position. A second
        // SaveAndRefresh then publishes the renamed siblings, because EditNode already saved once
        // on success.
        NormalizeDefaultSiblingNames(parentId, type);
        SaveAndRefresh(newNode.Id);
    }

    /// <summary>
    /// Gives image items, note sections and note items Data with all the keys their editors read.
    /// Every other type starts with an empty JsonObject.
    /// </summary>
    private static JsonObject CreateDefaultNodeData(SectionNodeType type)
    {
        return type switch
        {
            SectionNodeType.ImageItem => new JsonObject
            {
                ["SourcePath"] = string.Empty,
                ["Caption"] = string.Empty,
                ["WidthMm"] = 0,
                ["HeightMm"] = 0,
                ["CaptionVisible"] = true
            },
            SectionNodeType.NoteSection => new JsonObject
            {
                ["NoteTitle"] = "备注",
                ["NoteText"] = string.Empty,
                ["NoteIsRichText"] = false,
                ["NoteRtf"] = string.Empty
            },
            SectionNodeType.NoteItem => new JsonObject
            {
                ["NoteText"] = string.Empty,
                ["NoteIsRichText"] = false,
                ["NoteRtf"] = string.Empty
            },
            _ => new JsonObject()
        };
    }

    /// <summary>
    /// Reached from EditSelected on an ImageSection: editing the section adds a new image item
    /// below it through the image editor. On cancel the node is removed without a refresh, unlike
    /// AddNode.
    /// </summary>
    private void CreateImageItem(ReportSectionNode imageSection)
    {
        if (_document is null)
        {
            return;
        }

        var siblings = GetSiblings(imageSection.Id).ToList();
        var node = new ReportSectionNode
        {
            Id = Guid.NewGuid().ToString("N"),
            ParentId = imageSection.Id,
            Type = SectionNodeType.ImageItem,
            DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.ImageItem, siblings.Count(x => x.Type == SectionNodeType.ImageItem) + 1),
            Order = siblings.Count,
            Visible = true,
            TitleVisible = true,
            EditorKind = ReportWorkbenchCatalog.GetDefaultEditorKind(SectionNodeType.ImageItem),
            Data = CreateDefaultNodeData(SectionNodeType.ImageItem)
        };

        _document.Sections.Add(node);
        if (!EditNode(node))
        {
            _document.Sections.Remove(node);
            return;
        }

        NormalizeDefaultSiblingNames(imageSection.Id, SectionNodeType.ImageItem);
        SaveAndRefresh(node.Id);
    }

    /// <summary>
    /// Routes the selected node to its editing flow. PageSettings goes to the host, ReportTitle,
    /// DetailTable and SummaryTable have their own dialogs, and ImageSection adds a new image item.
    /// Every other type goes to the dialog chosen by CreateEditor. Root and projection children are
    /// refused.
    /// </summary>
    private void EditSelected()
    {
        var node = SelectedNode;
        if (_document is null || node is null || node.Type == SectionNodeType.Root)
        {
            return;
        }

        if (IsDataProjectionChild(node))
        {
            return;
        }

        if (node.Type == SectionNodeType.PageSettings)
        {
            RequestEditorCommand(new SectionEditorCommandEventArgs(SectionEditorCommandKind.OpenReportSettings));
            return;
        }

        if (node.Type == SectionNodeType.ReportTitle)
        {
            EditReportTitle(node);
            return;
        }

        if (node.Type == SectionNodeType.DetailTable)
        {
            EditDetailTable(node);
            return;
        }

        if (node.Type == SectionNodeType.SummaryTable)
        {
            EditSummaryTable(node);
            return;
        }

        if (node.Type == SectionNodeType.ImageSection)
        {
            CreateImageItem(node);
            return;
        }

        // allowedTypes holds the catalog child types of the parent's type. CreateEditor uses it
        // only in its generic SectionNodeEditForm fallback.
        var allowedTypes = node.ParentId is null
            ? ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root)
            : ReportWorkbenchCatalog.GetChildTypes(FindNode(node.ParentId)?.Type ?? SectionNodeType.Root);

        // The three using declarations are disposed in reverse order: the command subscription
        // first, then the dialog, then the session. So EditorSessionCompleted is raised after the
        // dialog is gone and after any save. A null subscription is allowed and disposes nothing.
        using var editSession = BeginEditorSession();
        using var editor = CreateEditor(node, allowedTypes);
        using var editorCommandSubscription = HookEditorDialog(editor);
        var result = editor.ShowDialog(FindForm());
        if (result != DialogResult.OK)
        {
            return;
        }
        // Any exception while copying results or syncing is shown in a message box. Fields
        // assigned before the exception stay on the node, and no SaveAndRefresh follows.
        try
        {
            node.DisplayName = editor.DisplayName;
            node.EditorKind = editor.EditorKind;
            node.Visible = editor.IsVisible;
            node.Data = editor.Data;

            // Children must be regenerated from the new Data before SaveAndRefresh. Otherwise
            // SaveAndRefresh would rebuild Data from the old children and discard the edit.
            if (node.Type == SectionNodeType.InfoSection)
            {
                SyncInfoSectionChildrenFromData(node);
            }
            else if (node.Type == SectionNodeType.DetailTable)
            {
                SyncDetailTableChildrenFromData(node);
            }

            SaveAndRefresh(node.Id);
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                FindForm(),
                ex.Message,
                LocalizationProvider.T("SectionEditTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return;
        }
    }

    /// <summary>
    /// Same flow as EditSelected, used right after a node is created. It returns true only when the
    /// dialog was accepted and the result applied. Unlike EditSelected, it does not redirect
    /// PageSettings or ImageSection.
    /// </summary>
    private bool EditNode(ReportSectionNode node)
    {
        if (_document is null || node.Type == SectionNodeType.Root)
        {
            return false;
        }

        if (node.Type == SectionNodeType.DetailTable)
        {
            return EditDetailTable(node);
        }

        if (node.Type == SectionNodeType.ReportTitle)
        {
            return EditReportTitle(node);
        }

        if (node.Type == SectionNodeType.SummaryTable)
        {
            return EditSummaryTable(node);
        }

        var allowedTypes = node.ParentId is null
            ? ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root)
            : ReportWorkbenchCatalog.GetChildTypes(FindNode(node.ParentId)?.Type ?? SectionNodeType.Root);

        using var editSession = BeginEditorSession();
        using var editor = CreateEditor(node, allowedTypes);
        using var editorCommandSubscription = HookEditorDialog(editor);
        var result = editor.ShowDialog(FindForm());
        if (result != DialogResult.OK)
        {
            return false;
        }
        try
        {
            node.DisplayName = editor.DisplayName;
            node.EditorKind = editor.EditorKind;
            node.Visible = editor.IsVisible;
            node.Data = editor.Data;

            if (node.Type == SectionNodeType.InfoSection)
            {
                SyncInfoSectionChildrenFromData(node);
            }
            else if (node.Type == SectionNodeType.DetailTable)
            {
                SyncDetailTableChildrenFromData(node);
            }

            SaveAndRefresh(node.Id);
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                FindForm(),
                ex.Message,
                LocalizationProvider.T("SectionEditTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return false;
        }
    }

    /// <summary>
    /// Needs the host form to implement IDetailTableTransferProvider and warns otherwise. The
    /// dialog starts from the current row keys. A null or empty result counts as a cancel and
    /// leaves Data as it was; an accepted result replaces Data with a fresh Rows array.
    /// </summary>
    private bool EditDetailTable(ReportSectionNode node)
    {
        // The session opens before the provider check, so even the warning box appears inside an
        // editor session.
        using var editSession = BeginEditorSession();
        var transferProvider = FindForm() as IDetailTableTransferProvider;
        if (transferProvider is null)
        {
            MessageBox.Show(
                FindForm(),
                LocalizationProvider.T("SectionParameterTransferUnavailable"),
                LocalizationProvider.T("SectionEditTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return false;
        }

        var seedKeys = ReadDetailRows(node.Data)
            .Select(row => row.Key)
            .Where(key => !string.IsNullOrWhiteSpace(key))
            .ToList();

        var selectedRows = transferProvider.OpenDetailParameterTransfer(seedKeys);
        if (selectedRows is null || selectedRows.Count == 0)
        {
            return false;
        }

        node.Data = new JsonObject
        {
            ["Rows"] = new JsonArray(selectedRows.Select(row => new JsonObject
            {
                ["Key"] = row.Key ?? string.Empty,
                ["Label"] = row.Label ?? string.Empty,
                ["Value"] = row.Value ?? string.Empty,
                ["Order"] = row.Order
            }).ToArray())
        };

        // A blank name gets the default name with index Order+1, but at least 1; for example,
        // Order 2 gives index 3.
        node.DisplayName = string.IsNullOrWhiteSpace(node.DisplayName)
            ? ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.DetailTable, Math.Max(1, node.Order + 1))
            : node.DisplayName;

        // Children are synced from the new Rows before the save, for the same reason as in
        // EditSelected: the save rebuilds Rows from the children.
        SyncDetailTableChildrenFromData(node);
        SaveAndRefresh(node.Id);
        return true;
    }

    /// <summary>
    /// Edits only the title text, in title mode. A blank result is refused; an accepted name is
    /// trimmed and the editor kind is fixed to Text.
    /// </summary>
    private bool EditReportTitle(ReportSectionNode node)
    {
        using var editSession = BeginEditorSession();
        using var form = new SectionNodeEditForm(node, null, isTitleMode: true)
        {
            Text = SectionNodeLocalization.GetTypeName(SectionNodeType.ReportTitle)
        };

        if (form.ShowDialog(FindForm()) != DialogResult.OK)
        {
            return false;
        }

        var newName = form.DisplayName;
        if (string.IsNullOrWhiteSpace(newName))
        {
            return false;
        }

        node.DisplayName = newName.Trim();
        node.EditorKind = SectionEditorKind.Text;
        SaveAndRefresh(node.Id);
        return true;
    }

    /// <summary>
    /// Needs the host form to implement ISummaryTableSelectionProvider. A null result is a cancel,
    /// but an empty list is accepted and clears all items. Blank keys are dropped before they are
    /// stored.
    /// </summary>
    private bool EditSummaryTable(ReportSectionNode node)
    {
        using var editSession = BeginEditorSession();

        if (FindForm() is not ISummaryTableSelectionProvider selectionProvider)
        {
            MessageBox.Show(
                FindForm(),
                LocalizationProvider.T("SectionStatisticsEditorUnavailable"),
                LocalizationProvider.T("SectionEditTitle"),
                MessageBoxButtons.OK,
                MessageBoxIcon.Warning);
            return false;
        }

        var currentKeys = ReadSummaryKeys(node.Data).ToList();
        var selectedKeys = selectionProvider.OpenStatSelectionDialog(currentKeys);
        if (selectedKeys is null)
        {
            return false;
        }

        node.Data = new JsonObject
        {
            ["Enabled"] = true,
            ["SelectedStats"] = new JsonArray(selectedKeys
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => (JsonNode?)JsonValue.Create(x))
                .ToArray())
        };

        // Children are rebuilt from SelectedStats first, because SaveAndRefresh regenerates
        // SelectedStats from the children. The second call only fills in a missing table name.
        SyncSummaryTableChildrenFromData(node);
        SyncSummaryTableFromData(node);
        SaveAndRefresh(node.Id);
        return true;
    }

    /// <summary>
    /// The event is raised directly, outside an editor session, so no session events surround the
    /// host's handling of it.
    /// </summary>
    private void ToggleHeaderDisplayFromMenu()
    {
        EditorCommandRequested?.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.ToggleHeaderDisplay));
    }

    private void EditReportTimeFromMenu()
    {
        RequestEditorCommand(new SectionEditorCommandEventArgs(SectionEditorCommandKind.EditReportTime));
    }

    /// <summary>
    /// Flips the current visibility. A missing LogoVisible counts as true, so the first toggle
    /// stores false. Without a logo path the command does nothing, which matches the disabled menu
    /// item.
    /// </summary>
    private void ToggleHeaderLogoVisible()
    {
        var node = SelectedNode;
        if (_document is null || node?.Type != SectionNodeType.Header || !HasHeaderLogo(node))
        {
            return;
        }

        node.Data ??= new JsonObject();
        node.Data["LogoVisible"] = !ReadHeaderLogoVisible(node);
        SaveAndRefresh(node.Id);
    }

    /// <summary>
    /// Blanks the path and hides the logo. After this HasHeaderLogo returns false, which disables
    /// both logo menu items the next time the menu opens.
    /// </summary>
    private void DeleteHeaderLogo()
    {
        var node = SelectedNode;
        if (_document is null || node?.Type != SectionNodeType.Header)
        {
            return;
        }

        node.Data ??= new JsonObject();
        node.Data["LogoPath"] = string.Empty;
        node.Data["LogoVisible"] = false;
        SaveAndRefresh(node.Id);
    }

    /// <summary>
    /// A header with no Data, or with no LogoPath property, counts as having a logo. Only a present
    /// LogoPath that is blank or JSON null counts as none.
    /// </summary>
    private static bool HasHeaderLogo(ReportSectionNode? node)
    {
        if (node?.Type != SectionNodeType.Header)
        {
            return false;
        }

        if (node.Data is null || !node.Data.TryGetPropertyValue("LogoPath", out var logoPathNode))
        {
            return true;
        }

        return !string.IsNullOrWhiteSpace(logoPathNode?.ToString());
    }

    /// <summary>
    /// Reads LogoVisible through its text form, which bool.TryParse accepts in any letter case. A
    /// missing or unparseable value counts as visible.
    /// </summary>
    private static bool ReadHeaderLogoVisible(ReportSectionNode? node)
    {
        if (node?.Data is not null
            && node.Data.TryGetPropertyValue("LogoVisible", out var logoVisibleNode)
            && bool.TryParse(logoVisibleNode?.ToString(), out var value))
        {
            return value;
        }

        return true;
    }

    /// <summary>
    /// Chooses the dialog by node type. Specific types are checked before the generic container
    /// check, so moving that check earlier would give them the wrong dialog. For InfoSection, Data
    /// is first filled from the children. For PlotSection, a ChartForm host takes a snapshot before
    /// the dialog opens.
    /// </summary>
    private ISectionNodeEditDialog CreateEditor(ReportSectionNode node, IReadOnlyCollection<SectionNodeType> allowedTypes)
    {
        if (node.Type == SectionNodeType.InfoSection)
        {
            EnsureInfoSectionDataFromChildren(node);
            return new FixFileBoxEditorForm(node, FindForm() as ChartForm);
        }

        if (node.Type == SectionNodeType.PlotSection)
        {
            if (FindForm() is ChartForm chartForm)
            {
                chartForm.PreparePlotSectionSnapshot(node);
            }

            return new PlotBoxEditorForm(node);
        }

        if (node.Type == SectionNodeType.ImageItem)
        {
            return new ImageItemEditorForm(node);
        }

        if (node.Type == SectionNodeType.NoteSection)
        {
            return new NoteSectionEditorDialog(node);
        }

        if (node.Type == SectionNodeType.SignatureSection)
        {
            return new SignatureSectionEditorDialog(node);
        }

        if (node.Type == SectionNodeType.Footer)
        {
            return new FooterSectionEditorDialog(node);
        }

        if (node.Type == SectionNodeType.NoteItem)
        {
            return new NoteSectionEditorDialog(node);
        }

        if (ReportWorkbenchCatalog.IsContainer(node.Type))
        {
            return new SectionContainerEditForm(node);
        }

        return new SectionNodeEditForm(node, allowedTypes, false);
    }

    /// <summary>
    /// Removes the node and every node below it, then renames the remaining default-named siblings.
    /// The remaining siblings keep their Order values, gaps included, and GetChildren still sorts
    /// them correctly.
    /// </summary>
    private void DeleteSelected()
    {
        var node = SelectedNode;
        if (_document is null || node is null || !CanDeleteNode(node))
        {
            return;
        }

        RemoveSubtree(node.Id);
        NormalizeDefaultSiblingNames(node.ParentId, node.Type);
        SaveAndRefresh();
    }

    /// <summary>
    /// Renames only siblings whose names SectionNodeLocalization recognises as defaults, numbering
    /// them by their position in Order. Custom-named siblings still take up a position: a custom
    /// name at position 0 and a default at position 1 gives the default index 2. A single sibling
    /// gets index 1.
    /// </summary>
    private void NormalizeDefaultSiblingNames(string? parentId, SectionNodeType type)
    {
        if (_document is null || string.IsNullOrWhiteSpace(parentId))
        {
            return;
        }

        var siblings = _document.Sections
            .Where(x => string.Equals(x.ParentId, parentId, StringComparison.OrdinalIgnoreCase) && x.Type == type)
            .OrderBy(x => x.Order)
            .ToList();
        if (siblings.Count == 0)
        {
            return;
        }

        for (var i = 0; i < siblings.Count; i++)
        {
            if (SectionNodeLocalization.IsDefaultDisplayName(type, siblings[i].DisplayName))
            {
                siblings[i].DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(type, siblings.Count == 1 ? 1 : i + 1);
            }
        }
    }

    /// <summary>
    /// Swaps the node with its neighbour in Order and renumbers all siblings from 0. The move does
    /// nothing at either end or when the neighbour is a system node. Example: orders 0, 1, 2 with
    /// the last node selected and delta -1 swaps the last two nodes.
    /// </summary>
    private void MoveSelected(int delta)
    {
        var node = SelectedNode;
        if (_document is null || node is null || IsSystemNode(node))
        {
            return;
        }

        // The siblings are the nodes with the same ParentId, Root-type nodes included; they are
        // sorted by Order before the index is looked up.
        var siblings = GetSiblings(node.ParentId).OrderBy(x => x.Order).ToList();
        var index = siblings.FindIndex(x => x.Id == node.Id);
        if (index < 0)
        {
            return;
        }

        var targetIndex = index + delta;
        if (targetIndex < 0 || targetIndex >= siblings.Count || IsSystemNode(siblings[targetIndex]))
        {
            return;
        }

        (siblings[index], siblings[targetIndex]) = (siblings[targetIndex], siblings[index]);
        RenumberSiblings(node.ParentId, siblings);
        SaveAndRefresh(node.Id);
    }

    /// <summary>
    /// Collects the ids of the subtree breadth-first and then removes them in one RemoveAll pass.
    /// Because the HashSet skips ids already seen, repeated or cyclic parent links cannot make the
    /// loop run forever.
    /// </summary>
    private void RemoveSubtree(string id)
    {
        if (_document is null)
        {
            return;
        }

        var queue = new Queue<string>();
        var removed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        queue.Enqueue(id);

        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            if (!removed.Add(current))
            {
                continue;
            }

            foreach (var child in _document.Sections.Where(x => string.Equals(x.ParentId, current, StringComparison.OrdinalIgnoreCase)).Select(x => x.Id))
            {
                queue.Enqueue(child);
            }
        }

        _document.Sections.RemoveAll(x => removed.Contains(x.Id));
    }

    /// <summary>
    /// Rebuilding the tree recreates every item, so the selection is restored by node id. With no
    /// id given, nothing is selected afterwards.
    /// </summary>
    private void SaveAndRefresh(string? selectNodeId = null)
    {
        if (_document is null)
        {
            return;
        }

        // Info, detail and summary Data is rebuilt from their child nodes here, before listeners
        // hear of the change. Whatever the children say wins over any Rows written directly into
        // Data.
        SyncInfoSectionsFromChildren();
        SyncDetailSectionsFromChildren();
        SyncSummarySectionsFromChildren();
        // DocumentChanged is raised after the sync and before the tree rebuild, so listeners see
        // the reconciled Data while the tree still shows the previous items.
        DocumentChanged?.Invoke(this, EventArgs.Empty);
        RebuildTree(selectNodeId);
        UpdateCommandSurface();
    }

    /// <summary>
    /// Fills Data from the InfoField children only when Data has no non-empty Rows array. With no
    /// children either, Data stays as it was.
    /// </summary>
    private void EnsureInfoSectionDataFromChildren(ReportSectionNode infoNode)
    {
        if (_document is null || infoNode.Type != SectionNodeType.InfoSection)
        {
            return;
        }

        if (infoNode.Data?["Rows"] is JsonArray existingRows && existingRows.Count > 0)
        {
            return;
        }

        var rows = _document.Sections
            .Where(x => string.Equals(x.ParentId, infoNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.InfoField)
            .OrderBy(x => x.Order)
            .Select(BuildInfoRowObject)
            .ToList();

        if (rows.Count == 0)
        {
            return;
        }

        infoNode.Data = new JsonObject
        {
            ["Rows"] = new JsonArray(rows.ToArray())
        };
    }

    /// <summary>
    /// Makes the InfoField children match Data["Rows"]. Each row reuses an unused child, matched by
    /// key, then label, then position, or creates a new one. The child's fields are then rewritten
    /// with Order equal to the row index. Children left unmatched are removed, and reuse keeps ids
    /// stable so the selection survives.
    /// </summary>
    private void SyncInfoSectionChildrenFromData(ReportSectionNode infoNode)
    {
        if (_document is null || infoNode.Type != SectionNodeType.InfoSection)
        {
            return;
        }

        var rows = ReadInfoRows(infoNode.Data).ToList();

        var existingChildren = _document.Sections
            .Where(x => string.Equals(x.ParentId, infoNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.InfoField)
            .OrderBy(x => x.Order)
            .ToList();

        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var child = MatchInfoChild(existingChildren, used, row, i);
            if (child is null)
            {
                child = new ReportSectionNode
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ParentId = infoNode.Id,
                    Type = SectionNodeType.InfoField,
                    Visible = true,
                    EditorKind = SectionEditorKind.Text
                };
                _document.Sections.Add(child);
            }

            child.ParentId = infoNode.Id;
            child.Type = SectionNodeType.InfoField;
            child.Order = i;
            // Example: Label "Batch" with Value "42" gives the display name "Batch: 42".
            // NormalizeInfoFieldLabel strips the suffix again when this name is read back as a
            // label.
            child.DisplayName = BuildInfoFieldLabel(row.Key, row.Value, row.Label, i + 1);
            child.Visible = true;
            child.EditorKind = SectionEditorKind.Text;
            // FieldInput repeats Value in the child's Data; BuildInfoRowObject reads only Key,
            // Value, FieldLabel and Label from it.
            child.Data = new JsonObject
            {
                ["Key"] = row.Key ?? string.Empty,
                ["Label"] = row.Label ?? string.Empty,
                ["Value"] = row.Value ?? string.Empty,
                ["FieldInput"] = row.Value ?? string.Empty
            };
        }

        // existingChildren is a separate list, so removing from Sections here does not disturb
        // this loop.
        foreach (var child in existingChildren)
        {
            if (!used.Contains(child.Id))
            {
                _document.Sections.Remove(child);
            }
        }
    }

    /// <summary>
    /// The ToList snapshot is needed because each sync adds and removes DetailColumn nodes in
    /// Sections.
    /// </summary>
    private void EnsureDetailTableChildrenFromData()
    {
        if (_document?.Sections is null)
        {
            return;
        }

        foreach (var detailNode in _document.Sections
            .Where(x => x.Type == SectionNodeType.DetailTable)
            .OrderBy(x => x.Order)
            .ToList())
        {
            EnsureDetailTableChildrenFromData(detailNode);
        }
    }

    /// <summary>
    /// When Data exists but has no Rows array, converts SelectedParameters into Rows, using
    /// SelectedParameterLabels for the labels. A missing or blank label falls back to the key.
    /// Example: keys [A, B] with labels ["Alpha"] gives rows (A, Alpha, 0) and (B, B, 1).
    /// </summary>
    private void EnsureDetailTableChildrenFromData(ReportSectionNode detailNode)
    {
        if (_document is null || detailNode.Type != SectionNodeType.DetailTable)
        {
            return;
        }

        if (detailNode.Data is not null
            && detailNode.Data["Rows"] is not JsonArray)
        {
            var selectedKeys = detailNode.Data["SelectedParameters"] is JsonArray selectedParameters
                ? selectedParameters.Select(x => x?.ToString() ?? string.Empty).ToList()
                : [];
            var selectedLabels = detailNode.Data["SelectedParameterLabels"] is JsonArray selectedLabelsNode
                ? selectedLabelsNode.Select(x => x?.ToString() ?? string.Empty).ToList()
                : [];

            var rows = new List<DetailRowData>();

            if (selectedKeys.Count > 0)
            {
                rows.AddRange(selectedKeys.Select((key, index) =>
                {
                    var label = index < selectedLabels.Count && !string.IsNullOrWhiteSpace(selectedLabels[index])
                        ? selectedLabels[index]
                        : key;

                    return new DetailRowData(key, label, string.Empty, index);
                }));
            }

            if (rows.Count > 0)
            {
                detailNode.Data["Rows"] = new JsonArray(rows.Select(row => new JsonObject
                {
                    ["Key"] = row.Key,
                    ["Label"] = row.Label,
                    ["Value"] = row.Value,
                    ["Order"] = row.Order
                }).ToArray());
            }
        }

        // When Rows is missing or empty, the children are left as they are; SaveAndRefresh later
        // rebuilds Rows from them.
        if (detailNode.Data is null || detailNode.Data["Rows"] is not JsonArray existingRows || existingRows.Count == 0)
        {
            return;
        }

        SyncDetailTableChildrenFromData(detailNode);
    }

    private void EnsureSummaryTableChildrenFromData()
    {
        if (_document?.Sections is null)
        {
            return;
        }

        foreach (var summaryNode in _document.Sections
            .Where(x => x.Type == SectionNodeType.SummaryTable)
            .OrderBy(x => x.Order)
            .ToList())
        {
            EnsureSummaryTableChildrenFromData(summaryNode);
        }
    }

    /// <summary>
    /// Existing SummaryItem children take priority: their keys overwrite SelectedStats, and then
    /// the children are relabelled from it. Only when there are no keyed children are new children
    /// created from a non-empty SelectedStats.
    /// </summary>
    private void EnsureSummaryTableChildrenFromData(ReportSectionNode summaryNode)
    {
        if (_document is null || summaryNode.Type != SectionNodeType.SummaryTable)
        {
            return;
        }

        var existingKeys = _document.Sections
            .Where(x => string.Equals(x.ParentId, summaryNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.SummaryItem)
            .OrderBy(x => x.Order)
            .Select(GetSummaryChildKey)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .ToList();

        if (existingKeys.Count > 0)
        {
            summaryNode.Data ??= new JsonObject();
            summaryNode.Data["Enabled"] = true;
            summaryNode.Data["SelectedStats"] = new JsonArray(existingKeys.Select(x => (JsonNode?)JsonValue.Create(x)).ToArray());

            SyncSummaryTableChildrenFromData(summaryNode);
            return;
        }

        if (summaryNode.Data is not null && summaryNode.Data["SelectedStats"] is JsonArray selectedStats && selectedStats.Count > 0)
        {
            SyncSummaryTableChildrenFromData(summaryNode);
        }
    }

    /// <summary>
    /// Works like the info-section sync, with three differences. A child's Order is the row's own
    /// Order, not its index. The display name is the label, or the key when the label is blank.
    /// Data holds FieldKey, FieldLabel and FieldValue.
    /// </summary>
    private void SyncDetailTableChildrenFromData(ReportSectionNode detailNode)
    {
        if (_document is null || detailNode.Type != SectionNodeType.DetailTable)
        {
            return;
        }

        var rows = ReadDetailRows(detailNode.Data).ToList();

        var existingChildren = _document.Sections
            .Where(x => string.Equals(x.ParentId, detailNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.DetailColumn)
            .OrderBy(x => x.Order)
            .ToList();

        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            var child = MatchDetailChild(existingChildren, used, row, i);
            if (child is null)
            {
                child = new ReportSectionNode
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ParentId = detailNode.Id,
                    Type = SectionNodeType.DetailColumn,
                    Visible = true,
                    EditorKind = SectionEditorKind.Text
                };
                _document.Sections.Add(child);
            }

            child.ParentId = detailNode.Id;
            child.Type = SectionNodeType.DetailColumn;
            child.Order = row.Order;
            child.DisplayName = string.IsNullOrWhiteSpace(row.Label) ? row.Key : row.Label;
            child.Visible = true;
            child.EditorKind = SectionEditorKind.Text;
            child.Data = new JsonObject
            {
                ["FieldKey"] = row.Key ?? string.Empty,
                ["FieldLabel"] = row.Label ?? string.Empty,
                ["FieldValue"] = row.Value ?? string.Empty
            };
        }

        foreach (var child in existingChildren)
        {
            if (!used.Contains(child.Id))
            {
                _document.Sections.Remove(child);
            }
        }
    }

    /// <summary>
    /// Matches children to keys by key alone, ignoring case. Each match is marked used, so a
    /// duplicate key gets a new child instead of sharing the first one. Order is the key's index,
    /// and children whose keys were not selected are removed.
    /// </summary>
    private void SyncSummaryTableChildrenFromData(ReportSectionNode summaryNode)
    {
        if (_document is null || summaryNode.Type != SectionNodeType.SummaryTable)
        {
            return;
        }

        var selectedKeys = ReadSummaryKeys(summaryNode.Data).ToList();

        var existingChildren = _document.Sections
            .Where(x => string.Equals(x.ParentId, summaryNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.SummaryItem)
            .OrderBy(x => x.Order)
            .ToList();

        var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < selectedKeys.Count; i++)
        {
            var key = selectedKeys[i];
            var child = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(GetSummaryChildKey(x), key, StringComparison.OrdinalIgnoreCase));
            if (child is null)
            {
                child = new ReportSectionNode
                {
                    Id = Guid.NewGuid().ToString("N"),
                    ParentId = summaryNode.Id,
                    Type = SectionNodeType.SummaryItem,
                    Visible = true,
                    EditorKind = SectionEditorKind.Text
                };
                _document.Sections.Add(child);
            }
            else
            {
                used.Add(child.Id);
            }

            child.ParentId = summaryNode.Id;
            child.Type = SectionNodeType.SummaryItem;
            child.Order = i;
            child.DisplayName = BuildSummaryItemLabel(key, i + 1);
            child.Visible = true;
            child.EditorKind = SectionEditorKind.Text;
            child.Data = new JsonObject
            {
                ["Key"] = key,
                ["Label"] = child.DisplayName
            };
        }

        foreach (var child in existingChildren)
        {
            if (!used.Contains(child.Id))
            {
                _document.Sections.Remove(child);
            }
        }
    }

    /// <summary>
    /// Replaces each info section's whole Data with a Rows array built from its InfoField children
    /// in Order. Any other keys in Data are dropped, and a section with no children ends up with an
    /// empty Rows array.
    /// </summary>
    private void SyncInfoSectionsFromChildren()
    {
        if (_document?.Sections is null)
        {
            return;
        }

        foreach (var infoNode in _document.Sections
            .Where(x => x.Type == SectionNodeType.InfoSection)
            .OrderBy(x => x.Order)
            .ToList())
        {
            var rows = _document.Sections
                .Where(x => string.Equals(x.ParentId, infoNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.InfoField)
                .OrderBy(x => x.Order)
                .Select(BuildInfoRowObject)
                .ToArray();

            if (rows.Length == 0)
            {
                infoNode.Data = new JsonObject
                {
                    ["Rows"] = new JsonArray()
                };
                continue;
            }

            infoNode.Data = new JsonObject
            {
                ["Rows"] = new JsonArray(rows)
            };
        }
    }

    /// <summary>
    /// Replaces each detail table's Data with Rows built from its DetailColumn children, including
    /// every child's Order. A table with no columns gets an empty Rows array.
    /// </summary>
    private void SyncDetailSectionsFromChildren()
    {
        if (_document?.Sections is null)
        {
            return;
        }

        foreach (var detailNode in _document.Sections
            .Where(x => x.Type == SectionNodeType.DetailTable)
            .OrderBy(x => x.Order)
            .ToList())
        {
            var rows = _document.Sections
                .Where(x => string.Equals(x.ParentId, detailNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.DetailColumn)
                .OrderBy(x => x.Order)
                .Select(BuildDetailRowObject)
                .ToArray();

            if (rows.Length == 0)
            {
                detailNode.Data = new JsonObject
                {
                    ["Rows"] = new JsonArray()
                };
                continue;
            }

            detailNode.Data = new JsonObject
            {
                ["Rows"] = new JsonArray(rows)
            };
        }
    }

    /// <summary>
    /// Replaces each summary table's Data with Enabled set to true and SelectedStats built from the
    /// children's keys in Order. Blank keys are skipped.
    /// </summary>
    private void SyncSummarySectionsFromChildren()
    {
        if (_document?.Sections is null)
        {
            return;
        }

        foreach (var summaryNode in _document.Sections
            .Where(x => x.Type == SectionNodeType.SummaryTable)
            .OrderBy(x => x.Order)
            .ToList())
        {
            var selectedKeys = _document.Sections
                .Where(x => string.Equals(x.ParentId, summaryNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.SummaryItem)
                .OrderBy(x => x.Order)
                .Select(GetSummaryChildKey)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToArray();

            summaryNode.Data = new JsonObject
            {
                ["Enabled"] = true,
                ["SelectedStats"] = new JsonArray(selectedKeys.Select(x => (JsonNode?)JsonValue.Create(x)).ToArray())
            };
        }
    }

    /// <summary>
    /// Matching order is key, then label, then the fallbackIndex-th unused child, counted by
    /// position and not by Order. Example: children [X, Y, Z] with X already used and fallbackIndex
    /// 1 gives Z. Each child it returns is marked used.
    /// </summary>
    private static ReportSectionNode? MatchInfoChild(IReadOnlyList<ReportSectionNode> existingChildren, HashSet<string> used, InfoRowData row, int fallbackIndex)
    {
        if (!string.IsNullOrWhiteSpace(row.Key))
        {
            var byKey = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(GetInfoChildKey(x), row.Key, StringComparison.OrdinalIgnoreCase));
            if (byKey is not null)
            {
                used.Add(byKey.Id);
                return byKey;
            }
        }

        if (!string.IsNullOrWhiteSpace(row.Label))
        {
            var byLabel = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(GetInfoChildLabel(x), row.Label, StringComparison.OrdinalIgnoreCase));
            if (byLabel is not null)
            {
                used.Add(byLabel.Id);
                return byLabel;
            }
        }

        var byOrder = existingChildren.Where(x => !used.Contains(x.Id)).ElementAtOrDefault(fallbackIndex);
        if (byOrder is not null)
        {
            used.Add(byOrder.Id);
        }

        return byOrder;
    }

    /// <summary>
    /// The key comes from GetInfoChildKey, which reaches FieldKey when there is no Key. The value
    /// comes from FieldValue, and Order from the node, so the sync can read it back.
    /// </summary>
    private static JsonObject BuildDetailRowObject(ReportSectionNode node)
    {
        var key = GetInfoChildKey(node);
        var value = node.Data?["FieldValue"]?.ToString() ?? string.Empty;
        var label = GetInfoChildLabel(node);

        return new JsonObject
        {
            ["Key"] = key,
            ["Label"] = label,
            ["Value"] = value,
            ["Order"] = node.Order
        };
    }

    /// <summary>
    /// Probes Key, StatKey, Name and Label in that order and returns the first non-blank value,
    /// trimmed. Without one it falls back to the trimmed DisplayName, or an empty string.
    /// </summary>
    private static string GetSummaryChildKey(ReportSectionNode node)
    {
        if (node.Data is not null)
        {
            foreach (var key in new[] { "Key", "StatKey", "Name", "Label" })
            {
                if (node.Data[key] is null)
                {
                    continue;
                }

                var value = node.Data[key]?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value.Trim();
                }
            }
        }

        return node.DisplayName?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// A non-blank key becomes "key (symbol)", for example "mean" gives "mean (x̄)", or the key
    /// alone when it has no symbol. A blank key gets the default item name with index at least 1.
    /// </summary>
    private static string BuildSummaryItemLabel(string key, int index)
    {
        var trimmedKey = (key ?? string.Empty).Trim();
        var symbol = GetSummaryStatSymbol(trimmedKey);
        if (!string.IsNullOrWhiteSpace(trimmedKey))
        {
            return string.IsNullOrWhiteSpace(symbol)
                ? trimmedKey
                : $"{trimmedKey} ({symbol})";
        }

        var defaultName = ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.SummaryItem, Math.Max(1, index));
        return string.IsNullOrWhiteSpace(symbol)
            ? defaultName
            : $"{defaultName} ({symbol})";
    }

    private static string GetSummaryStatSymbol(string? key)
    {
        // The key is trimmed and lower-cased before matching, so "Mean " and "mean" give the same
        // symbol. Unknown keys give an empty string.
        return (key ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "count" => "n",
            "mean" => "x̄",
            "min" => "m",
            "max" => "M",
            "meanabsdev" => "MAD",
            "stddev" => "s",
            "coeffvar" => "CV",
            "maxnormres" => "MNR",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Skips entries that are not objects. Order is parsed from the row when its text is an
    /// integer; otherwise it is the count of object rows seen before this one. Example: three rows
    /// with no Order get 0, 1 and 2.
    /// </summary>
    private static IEnumerable<DetailRowData> ReadDetailRows(JsonObject? data)
    {
        if (data is null)
        {
            yield break;
        }

        if (data["Rows"] is not JsonArray rows)
        {
            yield break;
        }

        var index = 0;
        foreach (var row in rows.OfType<JsonObject>())
        {
            var key = row["Key"]?.ToString() ?? string.Empty;
            var label = row["Label"]?.ToString() ?? string.Empty;
            var value = row["Value"]?.ToString() ?? string.Empty;
            var orderText = row["Order"]?.ToString() ?? string.Empty;
            var order = index++;
            if (int.TryParse(orderText, out var parsedOrder))
            {
                order = parsedOrder;
            }

            yield return new DetailRowData(key, label, value, order);
        }
    }

    /// <summary>
    /// Match order: key, read through GetInfoChildKey so FieldKey counts; label against
    /// DisplayName; the same Order; then Order equal to fallbackIndex. Null tells the caller to
    /// create a new column.
    /// </summary>
    private static ReportSectionNode? MatchDetailChild(IReadOnlyList<ReportSectionNode> existingChildren, HashSet<string> used, DetailRowData row, int fallbackIndex)
    {
        if (!string.IsNullOrWhiteSpace(row.Key))
        {
            var byKey = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(GetInfoChildKey(x), row.Key, StringComparison.OrdinalIgnoreCase));
            if (byKey is not null)
            {
                used.Add(byKey.Id);
                return byKey;
            }
        }

        if (!string.IsNullOrWhiteSpace(row.Label))
        {
            var byLabel = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(x.DisplayName, row.Label, StringComparison.OrdinalIgnoreCase));
            if (byLabel is not null)
            {
                used.Add(byLabel.Id);
                return byLabel;
            }
        }

        var byOrder = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && x.Order == row.Order);
        if (byOrder is not null)
        {
            used.Add(byOrder.Id);
            return byOrder;
        }

        var byIndex = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && x.Order == fallbackIndex);
        if (byIndex is not null)
        {
            used.Add(byIndex.Id);
            return byIndex;
        }

        return null;
    }

    /// <summary>
    /// Probes Key, FieldKey, Field and ParamName and returns the first non-blank value, trimmed.
    /// Otherwise it returns DisplayName untrimmed, which can be null.
    /// </summary>
    private static string? GetInfoChildKey(ReportSectionNode node)
    {
        foreach (var key in new[] { "Key", "FieldKey", "Field", "ParamName" })
        {
            if (node.Data?[key] is null)
            {
                continue;
            }

            var value = node.Data[key]?.ToString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return node.DisplayName;
    }

    private static string? GetInfoChildLabel(ReportSectionNode node)
    {
        foreach (var key in new[] { "Label", "FieldLabel", "Title" })
        {
            if (node.Data?[key] is null)
            {
                continue;
            }

            var value = node.Data[key]?.ToString();
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return node.DisplayName;
    }

    /// <summary>
    /// Key and Value are read only from those exact properties. The label prefers FieldLabel, then
    /// Label, then DisplayName; since ?? skips only null, an empty FieldLabel still wins over
    /// Label.
    /// </summary>
    private static JsonObject BuildInfoRowObject(ReportSectionNode node)
    {
        var key = node.Data?["Key"]?.ToString() ?? string.Empty;
        var value = node.Data?["Value"]?.ToString() ?? string.Empty;
        var rawLabel = node.Data?["FieldLabel"]?.ToString() ?? node.Data?["Label"]?.ToString() ?? node.DisplayName;
        var label = NormalizeInfoFieldLabel(rawLabel, value);

        return new JsonObject
        {
            ["Key"] = key,
            ["Label"] = label,
            ["Value"] = value
        };
    }

    /// <summary>
    /// Removes a trailing copy of the value, ignoring case, plus the separators before it. Example:
    /// label "Batch: 42" with value "42" gives "Batch". A blank label or value returns the trimmed
    /// label unchanged.
    /// </summary>
    private static string NormalizeInfoFieldLabel(string? label, string? value)
    {
        var trimmedLabel = (label ?? string.Empty).Trim();
        var trimmedValue = (value ?? string.Empty).Trim();
        if (string.IsNullOrWhiteSpace(trimmedLabel) || string.IsNullOrWhiteSpace(trimmedValue))
        {
            return trimmedLabel;
        }

        return trimmedLabel.EndsWith(trimmedValue, StringComparison.OrdinalIgnoreCase)
            ? trimmedLabel[..^trimmedValue.Length].TrimEnd().TrimEnd(':', '：', '-', '–').Trim()
            : trimmedLabel;
    }

    /// <summary>
    /// Rows that are not objects are skipped, and missing properties become empty strings. The
    /// order comes from the array position only.
    /// </summary>
    private static IEnumerable<InfoRowData> ReadInfoRows(JsonObject? data)
    {
        if (data is null)
        {
            yield break;
        }

        if (data["Rows"] is not JsonArray rows)
        {
            yield break;
        }

        foreach (var row in rows.OfType<JsonObject>())
        {
            var key = row["Key"]?.ToString() ?? string.Empty;
            var label = row["Label"]?.ToString() ?? string.Empty;
            var value = row["Value"]?.ToString() ?? string.Empty;

            yield return new InfoRowData(key, label, value);
        }
    }

    /// <summary>
    /// Reorders only after a real drag onto a different node. Both nodes must exist, neither may be
    /// a system node, and they must share a parent. Every path ends in ResetDragState, so no tint
    /// or stale id remains.
    /// </summary>
    private void CommitDragReorder()
    {
        if (_document is null || _dragSourceNodeId is null || _dragTargetNodeId is null || !_isDragging)
        {
            ResetDragState();
            return;
        }

        if (string.Equals(_dragSourceNodeId, _dragTargetNodeId, StringComparison.OrdinalIgnoreCase))
        {
            ResetDragState();
            return;
        }

        var source = FindNode(_dragSourceNodeId);
        var target = FindNode(_dragTargetNodeId);
        if (source is null || target is null || IsSystemNode(source) || IsSystemNode(target))
        {
            ResetDragState();
            return;
        }

        if (!string.Equals(source.ParentId, target.ParentId, StringComparison.OrdinalIgnoreCase))
        {
            ResetDragState();
            return;
        }

        MoveNodeBefore(source, target);
        SaveAndRefresh(source.Id);
        ResetDragState();
    }

    /// <summary>
    /// Walks the items depth-first in pre-order and returns the first one whose text area or full
    /// row contains the point. It returns null when no document is loaded or the tree is empty.
    /// </summary>
    private TreeItem? HitTestTreeItem(Point location)
    {
        if (_document is null || _tree.Items.Count == 0)
        {
            return null;
        }

        foreach (var item in EnumerateTreeItems(_tree.Items))
        {
            var textRect = item.Rect("Text", true);
            if (textRect.Contains(location))
            {
                return item;
            }

            var rowRect = item.Rect("", true);
            if (rowRect.Contains(location))
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Lazily yields each item before its sub-items, recursively, whether or not the item is
    /// expanded.
    /// </summary>
    private static IEnumerable<TreeItem> EnumerateTreeItems(IEnumerable<TreeItem> items)
    {
        foreach (var item in items)
        {
            yield return item;
            if (item.Sub.Count > 0)
            {
                foreach (var child in EnumerateTreeItems(item.Sub))
                {
                    yield return child;
                }
            }
        }
    }

    /// <summary>
    /// Removes the source and inserts it at the target's former index, adjusted for the removal.
    /// Example: [A, B, C, D] with A dragged onto C becomes [B, A, C, D]; D dragged onto B becomes
    /// [A, D, B, C]. The list is then renumbered from 0.
    /// </summary>
    private void MoveNodeBefore(ReportSectionNode source, ReportSectionNode target)
    {
        if (_document is null)
        {
            return;
        }

        var siblings = GetSiblings(source.ParentId).OrderBy(x => x.Order).ToList();
        var sourceIndex = siblings.FindIndex(x => x.Id == source.Id);
        var targetIndex = siblings.FindIndex(x => x.Id == target.Id);
        if (sourceIndex < 0 || targetIndex < 0)
        {
            return;
        }

        var moving = siblings[sourceIndex];
        siblings.RemoveAt(sourceIndex);
        // Removing an earlier element moves the target back by one, so without this adjustment the
        // source would land after the target.
        if (sourceIndex < targetIndex)
        {
            targetIndex--;
        }

        siblings.Insert(targetIndex, moving);
        RenumberSiblings(source.ParentId, siblings);
    }

    private void ResetDragState()
    {
        _dragSourceNodeId = null;
        _dragTargetNodeId = null;
        SetDragTargetItem(null);
        _dragStartPoint = Point.Empty;
        _isDragging = false;
    }

    /// <summary>
    /// Clears the previous item's tint, then tints the new item: alpha 42 during a drag and 20
    /// before the threshold. Invalidate repaints the tree so the change shows at once.
    /// </summary>
    private void SetDragTargetItem(TreeItem? item)
    {
        if (_dragTargetItem is not null && !ReferenceEquals(_dragTargetItem, item))
        {
            _dragTargetItem.Back = null;
        }

        _dragTargetItem = item;
        if (_dragTargetItem is not null)
        {
            _dragTargetItem.Back = _isDragging ? Color.FromArgb(42, 210, 55, 55) : Color.FromArgb(20, 210, 55, 55);
        }

        _tree.Invalidate();
    }

    /// <summary>
    /// Subscribes to the dialog's commands and returns a handle that unsubscribes once. It returns
    /// null when the dialog raises no commands.
    /// </summary>
    private IDisposable? HookEditorDialog(ISectionNodeEditDialog dialog)
    {
        if (dialog is not ISectionNodeCommandSource commandSource)
        {
            return null;
        }

        EventHandler<SectionEditorCommandEventArgs> handler = EditorDialog_CommandRequested;
        commandSource.CommandRequested += handler;
        return new DelegateDisposable(() =>
        {
            commandSource.CommandRequested -= handler;
        });
    }

    /// <summary>
    /// The dialog is passed on as the sender instead of this control, so listeners can tell which
    /// dialog asked.
    /// </summary>
    private void EditorDialog_CommandRequested(object? sender, SectionEditorCommandEventArgs e)
    {
        EditorCommandRequested?.Invoke(sender, e);
    }

    /// <summary>
    /// The command is raised inside a session, so session listeners see Started before the host
    /// handles it and Completed after.
    /// </summary>
    private void RequestEditorCommand(SectionEditorCommandEventArgs command)
    {
        using var editSession = BeginEditorSession();
        EditorCommandRequested?.Invoke(this, command);
    }

    /// <summary>
    /// Nested sessions raise their events once, at the outermost boundaries. Each returned handle
    /// decrements at most once, because DelegateDisposable runs its action a single time, and the
    /// guard keeps the count from going below zero.
    /// </summary>
    private IDisposable BeginEditorSession()
    {
        if (_editorSessionDepth++ == 0)
        {
            EditorSessionStarted?.Invoke(this, EventArgs.Empty);
        }

        return new DelegateDisposable(() =>
        {
            if (_editorSessionDepth == 0)
            {
                return;
            }

            _editorSessionDepth--;
            if (_editorSessionDepth == 0)
            {
                EditorSessionCompleted?.Invoke(this, EventArgs.Empty);
            }
        });
    }

    /// <summary>
    /// Clears and rebuilds every item from Sections, expands them all, and selects selectNodeId
    /// when one is given. The children of the root form the top level, and the root itself is not
    /// shown.
    /// </summary>
    private void RebuildTree(string? selectNodeId = null)
    {
        if (_document is null)
        {
            _tree.Items.Clear();
            _tree.Empty = true;
            return;
        }

        if (_rootId is null)
        {
            _rootId = _document.Sections.FirstOrDefault(x => x.Type == SectionNodeType.Root && string.IsNullOrWhiteSpace(x.ParentId))?.Id;
        }
        _tree.Items.Clear();
        foreach (var root in GetChildren(_rootId))
        {
            _tree.Items.Add(BuildTreeItem(root));
        }

        _tree.Empty = _tree.Items.Count == 0;
        _tree.ExpandAll(true);

        if (!string.IsNullOrWhiteSpace(selectNodeId))
        {
            _tree.SelectID(selectNodeId, true);
        }
    }

    /// <summary>
    /// Sets toolbar state from the selection. The add buttons are always hidden. Edit shows for
    /// editable containers and report titles, delete follows CanDeleteNode, and move shows for any
    /// non-system node. Edit is enabled for more nodes than it is shown for.
    /// </summary>
    private void UpdateCommandSurface()
    {
        var node = SelectedNode;
        var hasNode = node is not null;
        var isSystemNode = IsSystemNode(node);
        var isDataProjectionChild = IsDataProjectionChild(node);
        var canMutateChild = hasNode && !isSystemNode && !isDataProjectionChild;
        var canDelete = CanDeleteNode(node);
        var canEdit = canMutateChild && ReportWorkbenchCatalog.IsContainer(node!.Type);
        var canMoveOrToggle = hasNode && !isSystemNode;

        btnAddChild.Visible = false;
        btnAddSibling.Visible = false;
        var isReportTitleNode = node?.Type == SectionNodeType.ReportTitle;
        btnEdit.Visible = canEdit || isReportTitleNode;
        btnDelete.Visible = canDelete;
        btnMoveUp.Visible = canMoveOrToggle;
        btnMoveDown.Visible = canMoveOrToggle;
        btnAddChild.Enabled = false;
        btnAddSibling.Enabled = false;
        btnEdit.Enabled = canMutateChild || isReportTitleNode;
        btnDelete.Enabled = canDelete;
        btnMoveUp.Enabled = canMoveOrToggle;
        btnMoveDown.Enabled = canMoveOrToggle;

        // Tooltips are reset only for nodes that can be edited or moved; for other nodes the
        // previous tooltips stay.
        if (canEdit)
        {
            _tip.SetToolTip(btnAddChild, LocalizationProvider.T("SectionAddChild"));
            _tip.SetToolTip(btnAddSibling, LocalizationProvider.T("SectionAddSibling"));
            _tip.SetToolTip(btnEdit, LocalizationProvider.T("CommonEdit"));
            _tip.SetToolTip(btnDelete, LocalizationProvider.T("CommonDelete"));
            _tip.SetToolTip(btnMoveUp, LocalizationProvider.T("CommonMoveUp"));
            _tip.SetToolTip(btnMoveDown, LocalizationProvider.T("CommonMoveDown"));
        }
        else if (canMoveOrToggle)
        {
            _tip.SetToolTip(btnDelete, LocalizationProvider.T("CommonDelete"));
            _tip.SetToolTip(btnMoveUp, LocalizationProvider.T("CommonMoveUp"));
            _tip.SetToolTip(btnMoveDown, LocalizationProvider.T("CommonMoveDown"));
        }
    }

    /// <summary>
    /// Builds items recursively. ID and Name both hold the node id, which GetTreeItemId and
    /// SelectID depend on, and Tag holds the node for SelectedNode.
    /// </summary>
    private TreeItem BuildTreeItem(ReportSectionNode node)
    {
        var item = new TreeItem
        {
            ID = node.Id,
            Name = node.Id,
            Text = GetTreeText(node),
            SubTitle = BuildSubtitle(node),
            Tag = node,
            Visible = true,
            Expand = true,
            Enabled = true
        };

        foreach (var child in GetChildren(node.Id))
        {
            item.Sub.Add(BuildTreeItem(child));
        }

        return item;
    }

    /// <summary>
    /// Sorted by Order, then by DisplayName ignoring case, so equal Order values still give a
    /// stable order. Root-type nodes are skipped so a root never appears as a child. It yields
    /// nothing when no document is loaded.
    /// </summary>
    private IEnumerable<ReportSectionNode> GetChildren(string? parentId)
    {
        foreach (var node in _document?.Sections
                     .Where(x => string.Equals(x.ParentId, parentId, StringComparison.OrdinalIgnoreCase))
                     .OrderBy(x => x.Order)
                     .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                     ?? Enumerable.Empty<ReportSectionNode>())
        {
            if (node.Type == SectionNodeType.Root)
            {
                continue;
            }

            yield return node;
        }
    }

    /// <summary>
    /// Unlike GetChildren, this list is unsorted and includes Root-type nodes; callers sort it
    /// themselves when they need order.
    /// </summary>
    private IEnumerable<ReportSectionNode> GetSiblings(string? parentId)
    {
        return _document?.Sections.Where(x => string.Equals(x.ParentId, parentId, StringComparison.OrdinalIgnoreCase))
               ?? Enumerable.Empty<ReportSectionNode>();
    }

    private string GetTreeText(ReportSectionNode node)
    {
        // The index passed for a default name is Order+1, but at least 1, so Order 0 resolves as
        // the first default name.
        var name = SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
        return name;
    }

    /// <summary>
    /// The subtitle is the type name, with a note for a hidden title, hidden content or both.
    /// </summary>
    private string BuildSubtitle(ReportSectionNode node)
    {
        var typeLabel = GetTypeLabel(node.Type);
        if (node.TitleVisible && node.Visible)
        {
            return typeLabel;
        }

        if (!node.TitleVisible && !node.Visible)
        {
            return $"{typeLabel} ({LocalizationProvider.T("SectionTitleHidden")}, {LocalizationProvider.T("SectionContentHidden")})";
        }

        return node.TitleVisible
            ? $"{typeLabel} ({LocalizationProvider.T("SectionContentHidden")})"
            : $"{typeLabel} ({LocalizationProvider.T("SectionTitleHidden")})";
    }

    private ReportSectionNode? FindNode(string? id)
    {
        if (_document is null || string.IsNullOrWhiteSpace(id))
        {
            return null;
        }

        return _document.Sections.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Sets ParentId and then Order from 0 in list order, so the list order becomes the stored
    /// order.
    /// </summary>
    private static void RenumberSiblings(string? parentId, IReadOnlyList<ReportSectionNode> siblings)
    {
        for (var i = 0; i < siblings.Count; i++)
        {
            siblings[i].ParentId = parentId;
            siblings[i].Order = i;
        }
    }

    /// <summary>
    /// Allowed for non-system nodes and additionally for Footer and ReportTitle.
    /// </summary>
    private void ToggleSelectedTitleVisible()
    {
        var node = SelectedNode;
        if (_document is null || node is null || (IsSystemNode(node) && node.Type != SectionNodeType.Footer && node.Type != SectionNodeType.ReportTitle))
        {
            return;
        }

        node.TitleVisible = !node.TitleVisible;
        SaveAndRefresh(node.Id);
    }

    /// <summary>
    /// Visible is the content flag that BuildSubtitle shows and that the content menu check mark
    /// reflects.
    /// </summary>
    private void ToggleSelectedContentVisible()
    {
        var node = SelectedNode;
        if (_document is null || node is null || (IsSystemNode(node) && node.Type != SectionNodeType.Footer && node.Type != SectionNodeType.ReportTitle))
        {
            return;
        }

        node.Visible = !node.Visible;
        SaveAndRefresh(node.Id);
    }

    private static string GetTypeLabel(SectionNodeType type)
    {
        return SectionNodeLocalization.GetTypeName(type);
    }

    private string GetLocalizedDefaultDisplayName(SectionNodeType type, int index)
    {
        return SectionNodeLocalization.GetDefaultDisplayName(type, index);
    }

    /// <summary>
    /// Combines label and value as "label: value" when both are present; otherwise it uses the one
    /// that is present. When both are blank it uses the default InfoField name with index at least
    /// 1.
    /// </summary>
    private static string BuildInfoFieldLabel(string? fieldId, string? inputValue, string? fallbackDisplayName = null, int index = 0)
    {
        var field = (fallbackDisplayName ?? string.Empty).Trim();
        var input = (inputValue ?? string.Empty).Trim();
        if (!string.IsNullOrWhiteSpace(field) && !string.IsNullOrWhiteSpace(input))
        {
            return $"{field}: {input}";
        }

        if (!string.IsNullOrWhiteSpace(field))
        {
            return field;
        }

        if (!string.IsNullOrWhiteSpace(input))
        {
            return input;
        }

        if (!string.IsNullOrWhiteSpace(fallbackDisplayName))
        {
            return fallbackDisplayName.Trim();
        }

        return ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.InfoField, Math.Max(1, index));
    }

    /// <summary>
    /// Yields only non-blank keys, trimmed, from SelectedStats; missing Data or a missing array
    /// yields nothing.
    /// </summary>
    private static IEnumerable<string> ReadSummaryKeys(JsonObject? data)
    {
        if (data is null)
        {
            yield break;
        }

        if (data["SelectedStats"] is not JsonArray stats)
        {
            yield break;
        }

        foreach (var key in stats.Select(x => x?.ToString() ?? string.Empty))
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                yield return key.Trim();
            }
        }
    }

    /// <summary>
    /// The only effect is that a blank DisplayName gets the default table name with index Order+1,
    /// but at least 1.
    /// </summary>
    private static void SyncSummaryTableFromData(ReportSectionNode node)
    {
        var selectedKeys = ReadSummaryKeys(node.Data).ToList();
        if (selectedKeys.Count == 0)
        {
            node.DisplayName = string.IsNullOrWhiteSpace(node.DisplayName)
                ? ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.SummaryTable, Math.Max(1, node.Order + 1))
                : node.DisplayName;
            return;
        }

        node.DisplayName = string.IsNullOrWhiteSpace(node.DisplayName)
            ? ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.SummaryTable, Math.Max(1, node.Order + 1))
            : node.DisplayName;
    }

    /// <summary>
    /// components owns _tip and _contextMenu, so disposing it releases both with this control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components is not null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

#pragma warning disable CA1859 // WinForms Designer 生成代码需要保持 IContainer 返回类型

    /// <summary>
    /// Lays out a fixed 42-pixel toolbar row above a tree that fills the rest, and wires every
    /// button, key, mouse and menu event to the methods above. ApplyLocalization replaces most of
    /// the literal texts set here.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        layoutRoot = new TableLayoutPanel();
        _toolbar = new FlowLayoutPanel();
        btnAddChild = new AntdUI.Button();
        btnAddSibling = new AntdUI.Button();
        btnAddContainer = new AntdUI.Button();
        btnEdit = new AntdUI.Button();
        btnDelete = new AntdUI.Button();
        btnMoveUp = new AntdUI.Button();
        btnMoveDown = new AntdUI.Button();
        _tree = new AntdUI.Tree();
        _tip = new ToolTip(components);
        _contextMenu = new System.Windows.Forms.ContextMenuStrip(components);
        _menuAddChild = new ToolStripMenuItem();
        _menuAddSibling = new ToolStripMenuItem();
        _menuSeparator1 = new ToolStripSeparator();
        _menuEdit = new ToolStripMenuItem();
        _menuRename = new ToolStripMenuItem();
        _menuToggleHeaderDisplay = new ToolStripMenuItem();
        _menuEditReportTime = new ToolStripMenuItem();
        _menuHeaderLogoVisible = new ToolStripMenuItem();
        _menuDeleteHeaderLogo = new ToolStripMenuItem();
        _menuDelete = new ToolStripMenuItem();
        _menuSeparator2 = new ToolStripSeparator();
        _menuTitleVisible = new ToolStripMenuItem();
        _menuContentVisible = new ToolStripMenuItem();
        _menuSeparator3 = new ToolStripSeparator();
        _menuMoveUp = new ToolStripMenuItem();
        _menuMoveDown = new ToolStripMenuItem();
        layoutRoot.SuspendLayout();
        _toolbar.SuspendLayout();
        _contextMenu.SuspendLayout();
        SuspendLayout();
        // 
        // layoutRoot
        // 
        layoutRoot.ColumnCount = 1;
        layoutRoot.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        layoutRoot.Controls.Add(_toolbar, 0, 0);
        layoutRoot.Controls.Add(_tree, 0, 1);
        layoutRoot.Dock = DockStyle.Fill;
        layoutRoot.Location = new Point(0, 0);
        layoutRoot.Margin = new Padding(0);
        layoutRoot.Name = "layoutRoot";
        layoutRoot.RowCount = 2;
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.Absolute, 42F));
        layoutRoot.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        layoutRoot.Size = new Size(720, 560);
        layoutRoot.TabIndex = 0;
        // 
        // _toolbar
        // 
        _toolbar.AutoSize = true;
        _toolbar.Controls.Add(btnAddChild);
        _toolbar.Controls.Add(btnAddSibling);
        _toolbar.Controls.Add(btnAddContainer);
        _toolbar.Controls.Add(btnEdit);
        _toolbar.Controls.Add(btnMoveUp);
        _toolbar.Controls.Add(btnMoveDown);
        _toolbar.Controls.Add(btnDelete);
        _toolbar.Dock = DockStyle.Fill;
        _toolbar.Location = new Point(0, 0);
        _toolbar.Margin = new Padding(0);
        _toolbar.Name = "_toolbar";
        _toolbar.Padding = new Padding(4, 4, 4, 2);
        _toolbar.Size = new Size(720, 42);
        _toolbar.TabIndex = 0;
        _toolbar.WrapContents = true;
        // 
        // btnAddChild
        // 
        btnAddChild.AutoSize = true;
        btnAddChild.Margin = new Padding(2);
        btnAddChild.Name = "btnAddChild";
        btnAddChild.Size = new Size(88, 30);
        btnAddChild.TabIndex = 0;
        btnAddChild.Text = "添加子节点";
        btnAddChild.WaveSize = 0;
        btnAddChild.Click += (_, _) => AddChild();
        _tip.SetToolTip(btnAddChild, "添加当前节点的子节点");
        // 
        // btnAddSibling
        // 
        btnAddSibling.AutoSize = true;
        btnAddSibling.Margin = new Padding(2);
        btnAddSibling.Name = "btnAddSibling";
        btnAddSibling.Size = new Size(88, 30);
        btnAddSibling.TabIndex = 1;
        btnAddSibling.Text = "添加同级";
        btnAddSibling.WaveSize = 0;
        btnAddSibling.Click += (_, _) => AddSibling();
        _tip.SetToolTip(btnAddSibling, "在当前节点同级添加一个新节点");
        // 
        // btnEdit
        // 
        btnEdit.AutoSize = true;
        btnEdit.Margin = new Padding(2);
        btnEdit.Name = "btnEdit";
        btnEdit.Size = new Size(64, 30);
        btnEdit.TabIndex = 2;
        btnEdit.Text = "编辑";
        btnEdit.WaveSize = 0;
        btnEdit.Click += (_, _) => EditSelected();
        _tip.SetToolTip(btnEdit, "编辑当前选中的节点");
        // 
        // btnDelete
        // 
        btnDelete.AutoSize = true;
        btnDelete.Margin = new Padding(2);
        btnDelete.Name = "btnDelete";
        btnDelete.Size = new Size(64, 30);
        btnDelete.TabIndex = 3;
        btnDelete.Text = "删除";
        btnDelete.WaveSize = 0;
        btnDelete.Click += (_, _) => DeleteSelected();
        _tip.SetToolTip(btnDelete, "删除当前选中的节点");
        // 
        // btnMoveUp
        // 
        btnMoveUp.AutoSize = true;
        btnMoveUp.Margin = new Padding(2);
        btnMoveUp.Name = "btnMoveUp";
        btnMoveUp.Size = new Size(64, 30);
        btnMoveUp.TabIndex = 4;
        btnMoveUp.Text = "上移";
        btnMoveUp.WaveSize = 0;
        btnMoveUp.Click += (_, _) => MoveSelected(-1);
        _tip.SetToolTip(btnMoveUp, "将当前节点上移");
        // 
        // btnMoveDown
        // 
        btnMoveDown.AutoSize = true;
        btnMoveDown.Margin = new Padding(2);
        btnMoveDown.Name = "btnMoveDown";
        btnMoveDown.Size = new Size(64, 30);
        btnMoveDown.TabIndex = 5;
        btnMoveDown.Text = "下移";
        btnMoveDown.WaveSize = 0;
        btnMoveDown.Click += (_, _) => MoveSelected(1);
        _tip.SetToolTip(btnMoveDown, "将当前节点下移");
        // 
        // _tree
        // 
        _tree.BackActive = Color.FromArgb(28, 210, 55, 55);
        _tree.BackHover = Color.FromArgb(18, 210, 55, 55);
        _tree.BlockNode = true;
        _tree.Checkable = false;
        _tree.ContextMenuStrip = _contextMenu;
        _tree.Dock = DockStyle.Fill;
        _tree.ForeActive = Color.FromArgb(220, 160, 35, 35);
        _tree.GapIndent = 18;
        _tree.Location = new Point(0, 42);
        _tree.Margin = new Padding(0);
        _tree.Multiple = false;
        _tree.Name = "_tree";
        _tree.Round = true;
        _tree.Size = new Size(720, 518);
        _tree.TabIndex = 1;
        _tree.SelectChanged += (_, _) => OnTreeSelectionChanged();
        _tree.MouseDown += Tree_MouseDown;
        _tree.MouseMove += Tree_MouseMove;
        _tree.MouseUp += Tree_MouseUp;
        _tree.MouseLeave += (_, _) => ResetDragState();
        _tree.NodeMouseDoubleClick += Tree_NodeMouseDoubleClick;
        _tree.KeyDown += Tree_KeyDown;
        // 
        // _contextMenu
        // 
        _contextMenu.ImageScalingSize = new Size(20, 20);
        _contextMenu.Items.AddRange(new ToolStripItem[] { _menuAddChild, _menuAddSibling, _menuSeparator1, _menuEdit, _menuRename, _menuToggleHeaderDisplay, _menuEditReportTime, _menuHeaderLogoVisible, _menuDeleteHeaderLogo, _menuDelete, _menuSeparator2, _menuTitleVisible, _menuContentVisible, _menuSeparator3, _menuMoveUp, _menuMoveDown });
        _contextMenu.Name = "_contextMenu";
        _contextMenu.Size = new Size(169, 220);
        _contextMenu.Opening += ContextMenu_Opening;
        // 
        // _menuAddChild
        // 
        _menuAddChild.Name = "_menuAddChild";
        _menuAddChild.Size = new Size(167, 26);
        _menuAddChild.Text = "添加子节点";
        _menuAddChild.Click += (_, _) => AddChild();
        // 
        // _menuAddSibling
        // 
        _menuAddSibling.Name = "_menuAddSibling";
        _menuAddSibling.Size = new Size(167, 26);
        _menuAddSibling.Text = "添加同级";
        _menuAddSibling.Click += (_, _) => AddSibling();
        // 
        // _menuEdit
        // 
        _menuEdit.Name = "_menuEdit";
        _menuEdit.Size = new Size(167, 26);
        _menuEdit.Text = "编辑";
        _menuEdit.Click += (_, _) => EditSelected();
        // 
        // _menuRename
        // 
        _menuRename.Name = "_menuRename";
        _menuRename.Size = new Size(167, 26);
        _menuRename.Text = "编辑标题";
        _menuRename.Click += (_, _) => RenameSelected();
        // 
        // _menuToggleHeaderDisplay
        // 
        _menuToggleHeaderDisplay.Name = "_menuToggleHeaderDisplay";
        _menuToggleHeaderDisplay.Size = new Size(167, 26);
        _menuToggleHeaderDisplay.Text = "切换表头显示";
        _menuToggleHeaderDisplay.Click += (_, _) => ToggleHeaderDisplayFromMenu();
        // 
        // _menuEditReportTime
        // 
        _menuEditReportTime.Name = "_menuEditReportTime";
        _menuEditReportTime.Size = new Size(167, 26);
        _menuEditReportTime.Text = "修改日期";
        _menuEditReportTime.Click += (_, _) => EditReportTimeFromMenu();
        // 
        // _menuHeaderLogoVisible
        // 
        _menuHeaderLogoVisible.CheckOnClick = false;
        _menuHeaderLogoVisible.Name = "_menuHeaderLogoVisible";
        _menuHeaderLogoVisible.Size = new Size(167, 26);
        _menuHeaderLogoVisible.Text = "显示页眉图片";
        _menuHeaderLogoVisible.Click += (_, _) => ToggleHeaderLogoVisible();
        // 
        // _menuDeleteHeaderLogo
        // 
        _menuDeleteHeaderLogo.Name = "_menuDeleteHeaderLogo";
        _menuDeleteHeaderLogo.Size = new Size(167, 26);
        _menuDeleteHeaderLogo.Text = "删除页眉图片";
        _menuDeleteHeaderLogo.Click += (_, _) => DeleteHeaderLogo();
        // 
        // _menuDelete
        // 
        _menuDelete.Name = "_menuDelete";
        _menuDelete.Size = new Size(167, 26);
        _menuDelete.Text = "删除";
        _menuDelete.Click += (_, _) => DeleteSelected();
        // 
        // _menuTitleVisible
        // 
        _menuTitleVisible.Name = "_menuTitleVisible";
        _menuTitleVisible.Size = new Size(167, 26);
        _menuTitleVisible.Text = "标题可见性";
        _menuTitleVisible.Click += (_, _) => ToggleSelectedTitleVisible();
        // 
        // _menuContentVisible
        // 
        _menuContentVisible.Name = "_menuContentVisible";
        _menuContentVisible.Size = new Size(167, 26);
        _menuContentVisible.Text = "内容可见性";
        _menuContentVisible.Click += (_, _) => ToggleSelectedContentVisible();
        // 
        // _menuMoveUp
        // 
        _menuMoveUp.Name = "_menuMoveUp";
        _menuMoveUp.Size = new Size(167, 26);
        _menuMoveUp.Text = "上移";
        _menuMoveUp.Click += (_, _) => MoveSelected(-1);
        // 
        // _menuMoveDown
        // 
        _menuMoveDown.Name = "_menuMoveDown";
        _menuMoveDown.Size = new Size(167, 26);
        _menuMoveDown.Text = "下移";
        _menuMoveDown.Click += (_, _) => MoveSelected(1);
        // 
        // SectionTreeEditorControl
        // 
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(layoutRoot);
        Name = "SectionTreeEditorControl";
        Size = new Size(720, 560);
        layoutRoot.ResumeLayout(false);
        layoutRoot.PerformLayout();
        _toolbar.ResumeLayout(false);
        _toolbar.PerformLayout();
        _contextMenu.ResumeLayout(false);
        ResumeLayout(false);
    }

    /// <summary>
    /// Runs the given action on the first Dispose only. Later calls return at once, so a handle can
    /// never end a session or remove a handler twice.
    /// </summary>
    private sealed class DelegateDisposable : IDisposable
    {
        private readonly Action _dispose;
        private bool _disposed;

        public DelegateDisposable(Action dispose)
        {
            _dispose = dispose;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _dispose();
        }
    }
}

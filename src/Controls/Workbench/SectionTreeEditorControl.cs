/*
 * A WinForms control that edits the section tree of a ReportWorkbenchDocument, a flat Sections
 * list linked by ParentId and ordered by Order, shown through an AntdUI Tree that is rebuilt from
 * scratch after each change. Toolbar buttons, keys, the context menu, double-click and drag all
 * change nodes in that list, then SaveAndRefresh copies child rows back into parent data, raises
 * DocumentChanged, rebuilds the tree and selects a node again. Info, detail and summary sections
 * hold their rows both in the parent's JSON Data and as child nodes. LoadDocument builds the
 * children from the data, and later edits flow from the children back into the data.
 */
using System.Drawing;
using System.Text.Json.Nodes;
using System.Windows.Forms;
using AntdUI;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Controls.Workbench
{
    public partial class SectionTreeEditorControl : UserControl, IMessageFilter
    {
        /// <summary>
        /// Assigned by LoadDocument. Until that is called it is null despite default!, which is why
        /// methods still test it against null.
        /// </summary>
        private ReportWorkbenchDocument _document = default!;
        /// <summary>
        /// Id of the Root node that has no ParentId. Root's children become the top-level tree
        /// items, and new top-level nodes are parented to it.
        /// </summary>
        private string? _rootId;
        /// <summary>
        /// Id of the node under the last left press. It is kept until ResetDragState clears it.
        /// </summary>
        private string? _dragSourceNodeId;
        /// <summary>
        /// Id of the node last hovered during a drag. It stays on the last node when the pointer
        /// moves over empty space.
        /// </summary>
        private string? _dragTargetNodeId;
        /// <summary>
        /// The item whose Back colour is tinted as the drag target. It must be untinted when the
        /// target changes or the drag ends.
        /// </summary>
        private TreeItem? _dragTargetItem;
        private Point _dragStartPoint;
        /// <summary>
        /// Becomes true once the pointer has moved at least the system drag distance from
        /// _dragStartPoint. Without it a plain click would be treated as a drop.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// True only when the last press landed on an item that has an id. The move and release
        /// handlers check it so presses on empty space are ignored.
        /// </summary>
        private bool _mouseDownOnTree;
        /// <summary>
        /// Nesting depth of BeginEditorSession. The started and completed events fire only on the
        /// 0→1 and 1→0 steps.
        /// </summary>
        private int _editorSessionDepth;
        /// <summary>
        /// The open delete confirmation popover. At most one is kept, and a second delete request
        /// only activates it.
        /// </summary>
        private Form? _deleteConfirmation;

        /// <summary>
        /// Raised by SaveAndRefresh after the section data has been re-synced and before the tree
        /// is rebuilt.
        /// </summary>
        public event EventHandler? DocumentChanged;
        public event EventHandler? SelectedNodeChanged;
        /// <summary>
        /// Host commands from this control and from editor dialogs. Dialog commands are forwarded
        /// with the dialog as sender.
        /// </summary>
        public event EventHandler<SectionEditorCommandEventArgs>? EditorCommandRequested;
        public event EventHandler? EditorSessionStarted;
        public event EventHandler? EditorSessionCompleted;

        /// <summary>
        /// The scroll bar hooks keep the inline title input aligned while scrolling. The Disposed
        /// handler closes the menu, the title editor and the delete popover, which are separate
        /// windows.
        /// </summary>
        public SectionTreeEditorControl()
        {
            InitializeComponent();
            _tree.ScrollBar.ValueXChanged += UpdateTitleInputPosition;
            _tree.ScrollBar.ValueYChanged += UpdateTitleInputPosition;
            ConfigureToolbarExtras();
            Disposed += (_, __) =>
            {
                _activeMenu?.Close();
                CloseTitleEditor();
                _deleteConfirmation?.Close();
            };
        }

        /// <summary>
        /// Configures btnAddContainer. Removing and then adding the click handler keeps a single
        /// subscription even if this runs again. The button is added at position 2 only when the
        /// toolbar does not already hold it, and the index is capped at the last position.
        /// </summary>
        private void ConfigureToolbarExtras()
        {
            var btnContainer = btnAddContainer;
            if (btnContainer != null)
            {
                btnContainer.AutoSize = true;
                btnContainer.Margin = new Padding(2);
                btnContainer.Name = "btnAddContainer";
                btnContainer.Size = new Size(88, 30);
                btnContainer.TabIndex = 2;
                btnContainer.Text = LocalizationProvider.T("SectionAddContainer");
                btnContainer.WaveSize = 0;
                btnContainer.Click -= BtnAddContainer_Click;
                btnContainer.Click += BtnAddContainer_Click;
                _tip.SetToolTip(btnContainer, LocalizationProvider.T("SectionAddContainer"));
            }

            if (btnContainer is not null && !_toolbar.Controls.Contains(btnContainer))
            {
                _toolbar.Controls.Add(btnContainer);
                _toolbar.Controls.SetChildIndex(btnContainer, Math.Min(2, _toolbar.Controls.Count - 1));
            }
        }

        private void BtnAddContainer_Click(object? sender, EventArgs e) => AddContainer();

        /// <summary>
        /// Opens the inline title editor, with the same refusals as ShowTitleEditor for Root and
        /// data projection children.
        /// </summary>
        private void RenameSelected()
        {
            var selected = SelectedNode;
            if (_document == null || selected is null || selected.Type == SectionNodeType.Root || IsDataProjectionChild(selected))
            {
                return;
            }

            ShowTitleEditor(selected);
        }

        /// <summary>
        /// The five fixed system kinds. They cannot be moved, dragged or toggled, and all of them
        /// except Header cannot be deleted.
        /// </summary>
        private static bool IsSystemNode(ReportSectionNode? node)
            => node?.Type is SectionNodeType.Root or SectionNodeType.Header or SectionNodeType.PageSettings or
                SectionNodeType.Footer or SectionNodeType.ReportTitle;

        /// <summary>
        /// Kinds that mirror rows in their parent's JSON data. They cannot be renamed or edited
        /// directly, and their names are rewritten by the sync methods.
        /// </summary>
        private static bool IsDataProjectionChild(ReportSectionNode? node)
            => node?.Type is SectionNodeType.InfoField or SectionNodeType.DetailColumn or SectionNodeType.SummaryItem or SectionNodeType.ImageItem;

        /// <summary>
        /// Header is the only deletable system kind. A null node gives false.
        /// </summary>
        private static bool CanDeleteNode(ReportSectionNode? node)
            => node != null && (node.Type == SectionNodeType.Header || !IsSystemNode(node));

        /// <summary>
        /// Any open edit and menu are closed first because they hold the previous document. A null
        /// document throws ArgumentNullException. Child nodes are then rebuilt from the data stored
        /// on each info, detail and summary section before the tree is built.
        /// </summary>
        public void LoadDocument(ReportWorkbenchDocument document)
        {
            CloseTitleEditor();
            _activeMenu?.Close();
            _document = document ?? throw new ArgumentNullException(nameof(document));
            // The Root is the first Root-type node with a blank ParentId. It is null if there is
            // none, and RebuildTree retries the lookup later.
            _rootId = _document.Sections.FirstOrDefault(x => x.Type == SectionNodeType.Root && string.IsNullOrWhiteSpace(x.ParentId))?.Id;
            // For each info section, rows are taken from existing children only when the data has
            // none, then the children are made to match the rows. ToList takes a snapshot because
            // the sync adds and removes entries in Sections.
            foreach (var infoNode in _document.Sections
                         .Where(x => x.Type == SectionNodeType.InfoSection)
                         .OrderBy(x => x.Order)
                         .ToList())
            {
                EnsureInfoSectionDataFromChildren(infoNode);
                SyncInfoSectionChildrenFromData(infoNode);
            }
            EnsureDetailTableChildrenFromData();
            EnsureSummaryTableChildrenFromData();
            // Empty starts true and is corrected by RebuildTree once items exist.
            _tree.Empty = true;
            _tree.EmptyText = LocalizationProvider.T("SectionEmpty");
            ResetDragState();
            RebuildTree();
            UpdateCommandSurface();
        }

        /// <summary>
        /// Null when nothing is selected or when the selected item's Tag is not a node.
        /// </summary>
        public ReportSectionNode? SelectedNode => _tree.SelectItem?.Tag as ReportSectionNode;

        public Control TourStructureTree => _tree;
        public Control TourAddContainerButton => btnAddContainer;
        public Control TourEditButton => btnEdit;
        public Control TourDeleteButton => btnDelete;
        public Control TourMoveUpButton => btnMoveUp;
        public Control TourMoveDownButton => btnMoveDown;

        /// <summary>
        /// Closes the inline editor and menu, swaps the button texts and tooltips, then rebuilds
        /// the tree so type labels and default names are shown in the new language, keeping the
        /// current selection.
        /// </summary>
        public void ApplyLocalization()
        {
            CloseTitleEditor();
            _activeMenu?.Close();
            btnAddContainer.Text = LocalizationProvider.T("SectionAddContainer");
            btnEdit.Text = LocalizationProvider.T("CommonEdit");
            btnDelete.Text = LocalizationProvider.T("CommonDelete");
            btnMoveUp.Text = LocalizationProvider.T("CommonMoveUp");
            btnMoveDown.Text = LocalizationProvider.T("CommonMoveDown");
            _tree.EmptyText = LocalizationProvider.T("SectionEmpty");
            _tip.SetToolTip(btnAddContainer, LocalizationProvider.T("SectionAddContainer"));
            _tip.SetToolTip(btnEdit, LocalizationProvider.T("CommonEdit"));
            _tip.SetToolTip(btnDelete, LocalizationProvider.T("CommonDelete"));
            _tip.SetToolTip(btnMoveUp, LocalizationProvider.T("CommonMoveUp"));
            _tip.SetToolTip(btnMoveDown, LocalizationProvider.T("CommonMoveDown"));
            var selectedId = SelectedNode?.Id;
            RebuildTree(selectedId);
            UpdateCommandSurface();
        }

        /// <summary>
        /// Finds the first item of the given kind in depth-first order and returns its text
        /// rectangle converted from tree coordinates into this control's coordinates via screen
        /// coordinates. Returns null when no such item exists or its rectangle is empty.
        /// </summary>
        public Rectangle? GetTourNodeRectangle(SectionNodeType type)
        {
            var item = EnumerateTreeItems(_tree.Items)
                .FirstOrDefault(x => x.Tag is ReportSectionNode node && node.Type == type);
            if (item is null)
            {
                return null;
            }

            var rect = item.Rect("Text", true);
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return null;
            }

            var clientPoint = _tree.PointToScreen(rect.Location);
            return new Rectangle(PointToClient(clientPoint), rect.Size);
        }

        /// <summary>
        /// The flag is cleared first so a press on empty space does not reuse an earlier press. A
        /// right press selects the item so the menu opened on release targets it. A left press
        /// records the drag source, the target and the start point without starting a drag.
        /// </summary>
        private void Tree_MouseDown(object? sender, MouseEventArgs e)
        {
            _mouseDownOnTree = false;
            if (e.Button is not (MouseButtons.Left or MouseButtons.Right))
            {
                return;
            }

            var item = HitTestTreeItem(e.Location);
            if (item is null)
            {
                return;
            }

            var itemId = GetTreeItemId(item);
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return;
            }

            _mouseDownOnTree = true;
            if (e.Button == MouseButtons.Right)
            {
                _tree.SelectID(itemId, true);
            }
            else if (e.Button == MouseButtons.Left)
            {
                _dragSourceNodeId = itemId;
                _dragTargetNodeId = itemId;
                SetDragTargetItem(item);
                _dragStartPoint = e.Location;
                _isDragging = false;
            }
        }

        /// <summary>
        /// A drag begins only after moving at least SystemInformation.DragSize on one axis. With a
        /// 4×4 size, a move of (3, 2) stays a click while a move of (5, 0) starts the drag.
        /// </summary>
        private void Tree_MouseMove(object? sender, MouseEventArgs e)
        {
            if (!_mouseDownOnTree || e.Button != MouseButtons.Left)
            {
                return;
            }

            if (_dragSourceNodeId == null)
            {
                return;
            }

            if (!_isDragging)
            {
                var dx = Math.Abs(e.X - _dragStartPoint.X);
                var dy = Math.Abs(e.Y - _dragStartPoint.Y);
                var dragSize = SystemInformation.DragSize;
                if (dx < dragSize.Width && dy < dragSize.Height)
                {
                    return;
                }

                _isDragging = true;
            }

            var item = HitTestTreeItem(e.Location);
            if (item == null)
            {
                return;
            }

            var itemId = GetTreeItemId(item);
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return;
            }

            // The target follows the hovered item. Empty space or items without an id leave the
            // previous target in place.
            _dragTargetNodeId = itemId;
            SetDragTargetItem(item);
        }

        /// <summary>
        /// A right release shows the menu only when it is over the node that is already selected,
        /// normally the one selected on the press. A left release takes the item under the pointer
        /// as the final target and calls CommitDragReorder, which ignores plain clicks because
        /// _isDragging is still false.
        /// </summary>
        private void Tree_MouseUp(object? sender, MouseEventArgs e)
        {
            if (!_mouseDownOnTree)
            {
                ResetDragState();
                return;
            }

            if (e.Button == MouseButtons.Right)
            {
                ResetDragState();
                if (HitTestTreeItem(e.Location)?.Tag is ReportSectionNode itemNode && ReferenceEquals(itemNode, SelectedNode))
                {
                    ShowNodeMenu(_tree.PointToScreen(e.Location));
                }
                return;
            }

            if (e.Button != MouseButtons.Left)
            {
                ResetDragState();
                return;
            }

            var item = HitTestTreeItem(e.Location);
            if (item != null)
            {
                var itemId = GetTreeItemId(item);
                if (!string.IsNullOrWhiteSpace(itemId))
                {
                    _dragTargetNodeId = itemId;
                    SetDragTargetItem(item);
                }
            }

            CommitDragReorder();
            _mouseDownOnTree = false;
        }

        /// <summary>
        /// A double-click on a Header asks the host to change the logo, one on a ReportTitle opens
        /// inline renaming, one on a container opens its editor, and one on any other node does
        /// nothing.
        /// </summary>
        private void Tree_NodeMouseDoubleClick(object? sender, EventArgs e)
        {
            var selected = SelectedNode;
            if (selected is null || selected.Type == SectionNodeType.Root)
            {
                return;
            }

            if (selected.Type == SectionNodeType.Header)
            {
                RequestEditorCommand(new SectionEditorCommandEventArgs(SectionEditorCommandKind.ChangeHeaderLogo));
                return;
            }

            if (selected.Type == SectionNodeType.ReportTitle)
            {
                EditReportTitle(selected);
                return;
            }

            if (!ReportWorkbenchCatalog.IsContainer(selected.Type))
            {
                return;
            }

            EditSelected();
        }

        /// <summary>
        /// Reads the first non-blank value among the properties ID, Id and Name through reflection.
        /// BuildTreeItem sets both ID and Name to the node id, so this returns the node id.
        /// </summary>
        private static string? GetTreeItemId(object item)
        {
            var itemType = item.GetType();
            foreach (var propName in new[] { "ID", "Id", "Name" })
            {
                var prop = itemType.GetProperty(propName);
                if (prop == null)
                {
                    continue;
                }

                var value = prop.GetValue(item)?.ToString();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// A selection change closes any inline edit, updates the toolbar, then notifies the host,
        /// in that order.
        /// </summary>
        private void OnTreeSelectionChanged()
        {
            CloseTitleEditor();
            UpdateCommandSurface();
            SelectedNodeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Apps or Shift+F10 opens the menu under the selected item's text, or at the tree origin
        /// when there is no rectangle; ShowNodeMenu does nothing without a selection. F2 runs
        /// EditSelected rather than inline rename. Delete asks for confirmation at the node, Insert
        /// adds a child, and Ctrl+Up and Ctrl+Down move the node.
        /// </summary>
        private void Tree_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Apps || (e.Shift && e.KeyCode == Keys.F10))
            {
                var selectedItem = _tree.SelectItem;
                var selectedRect = selectedItem?.Rect("Text", true);
                var location = selectedRect is Rectangle rect
                    ? new Point(rect.Left, rect.Bottom)
                    : Point.Empty;
                ShowNodeMenu(_tree.PointToScreen(location));
                e.SuppressKeyPress = true;
                return;
            }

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
        /// Without a selection it offers top-level kinds under Root. For Root or a container it
        /// offers that kind's child types. Any other selected node does nothing.
        /// </summary>
        private void AddChild()
        {
            var selected = SelectedNode;
            if (_document == null)
            {
                return;
            }

            if (selected == null)
            {
                ShowAddNodeMenu(null, ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root));
                return;
            }

            if (selected.Type == SectionNodeType.Root || ReportWorkbenchCatalog.IsContainer(selected.Type))
            {
                var addableTypes = ReportWorkbenchCatalog.GetChildTypes(selected.Type);
                ShowAddNodeMenu(selected, addableTypes);
            }
        }

        /// <summary>
        /// With no selection or a system node selected it offers top-level kinds. Otherwise it adds
        /// a node of the same kind under the same parent directly, with no menu.
        /// </summary>
        private void AddSibling()
        {
            var selected = SelectedNode;
            if (_document == null)
            {
                return;
            }

            if (selected == null || IsSystemNode(selected))
            {
                ShowAddNodeMenu(null, ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root));
                return;
            }

            var parent = FindNode(selected.ParentId);
            AddNode(parent, selected.Type);
        }

        /// <summary>
        /// Always adds at top level under Root, choosing from the fixed container list below.
        /// </summary>
        private void AddContainer() => ShowAddNodeMenu(null, GetAddableContainerTypes());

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
                SectionNodeType.NoteSection,
            ];
        }

        /// <summary>
        /// Root and ReportTitle are removed and duplicates dropped. A single remaining kind is
        /// added at once without a menu, and several kinds open a menu at the cursor. selectTarget
        /// is false, so the selection is left unchanged, but the action is still dropped if the
        /// parent was removed meanwhile.
        /// </summary>
        private void ShowAddNodeMenu(ReportSectionNode? parent, IReadOnlyList<SectionNodeType> types)
        {
            if (_document == null)
            {
                return;
            }

            var availableTypes = types
                .Where(type => type != SectionNodeType.Root && type != SectionNodeType.ReportTitle)
                .Distinct()
                .ToList();
            if (availableTypes.Count == 0)
            {
                return;
            }

            if (availableTypes.Count == 1)
            {
                AddNode(parent, availableTypes[0]);
                return;
            }

            var items = availableTypes.Select(type => new ContextMenuStripItem(GetTypeLabel(type))
            {
                Tag = new Action(() => AddNode(parent, type))
            }).Cast<IContextMenuStripItem>().ToArray();
            ShowWorkbenchMenu(items, Cursor.Position, parent, selectTarget: false);
        }

        /// <summary>
        /// A Root kind under a parent is replaced by that parent's first child type. The parent id
        /// falls back from the given parent to _rootId, then to any Root node, and adding stops
        /// when all of them are blank. A top-level Header skips the editor. Any other new node
        /// opens its editor and is removed again if that is cancelled or fails.
        /// </summary>
        private void AddNode(ReportSectionNode? parent, SectionNodeType type)
        {
            if (_document == null)
            {
                return;
            }

            if (type == SectionNodeType.Root && parent != null)
            {
                type = ReportWorkbenchCatalog.GetChildTypes(parent.Type).FirstOrDefault();
            }

            if (type == SectionNodeType.Root || type == SectionNodeType.ReportTitle)
            {
                return;
            }

            var parentId = parent?.Id ?? _rootId ?? _document.Sections.FirstOrDefault(x => x.Type == SectionNodeType.Root)?.Id ?? string.Empty;
            if (string.IsNullOrWhiteSpace(parentId))
            {
                return;
            }

            var siblings = GetSiblings(parentId).ToList();
            // The default name is numbered after the siblings of the same type, and the new node
            // goes last, after the highest sibling Order. Example: two existing NoteSections among
            // five siblings ordered 0–4 give name number 3 and Order 5.
            var index = siblings.Count(x => x.Type == type) + 1;
            var newNode = new ReportSectionNode
            {
                Id = Guid.NewGuid().ToString("N"),
                ParentId = parentId,
                Type = type,
                DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(type, index),
                Order = ReportWorkbenchDocumentFactory.GetNextOrder(_document, parentId),
                Visible = true,
                EditorKind = ReportWorkbenchCatalog.GetDefaultEditorKind(type),
                Data = CreateDefaultNodeData(type),
            };

            _document.Sections.Add(newNode);
            // A top-level Header is placed second among the existing siblings. Example: siblings
            // A(0), B(1), C(2) become A, Header, B, C renumbered 0–3. With no siblings the Header
            // takes position 0.
            if (type == SectionNodeType.Header && string.Equals(parentId, _rootId, StringComparison.OrdinalIgnoreCase))
            {
                var reorderedSiblings = GetSiblings(parentId)
                    .Where(x => !string.Equals(x.Id, newNode.Id, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(x => x.Order)
                    .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                reorderedSiblings.Insert(Math.Min(1, reorderedSiblings.Count), newNode);
                RenumberSiblings(parentId, reorderedSiblings);
                SaveAndRefresh(newNode.Id);
                return;
            }
            // EditNode has already refreshed the tree on success. On failure the node is removed
            // and the tree refreshed so it disappears.
            if (!EditNode(newNode))
            {
                _document.Sections.Remove(newNode);
                SaveAndRefresh();
                return;
            }
            // Default names are renumbered after the addition so the new node's number fits its
            // position by Order.
            NormalizeDefaultSiblingNames(parentId, type);
            SaveAndRefresh(newNode.Id);
        }

        /// <summary>
        /// Seed JSON for the kinds whose editors expect fixed keys. NoteSection gets a fixed
        /// default title, and every other kind gets an empty object.
        /// </summary>
        private static JsonObject CreateDefaultNodeData(SectionNodeType type)
            => type switch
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

        /// <summary>
        /// Adds an image under an image section and opens its editor. On cancel the node is removed
        /// without a refresh, because no refresh has happened since it was added.
        /// </summary>
        private void CreateImageItem(ReportSectionNode imageSection)
        {
            if (_document == null)
            {
                return;
            }

            var siblings = GetSiblings(imageSection.Id).ToList();
            var node = new ReportSectionNode
            {
                Id = Guid.NewGuid().ToString("N"),
                ParentId = imageSection.Id,
                Type = SectionNodeType.ImageItem,
                DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(
                    SectionNodeType.ImageItem,
                    siblings.Count(x => x.Type == SectionNodeType.ImageItem) + 1),
                Order = ReportWorkbenchDocumentFactory.GetNextOrder(_document, imageSection.Id),
                Visible = true,
                TitleVisible = true,
                EditorKind = ReportWorkbenchCatalog.GetDefaultEditorKind(SectionNodeType.ImageItem),
                Data = CreateDefaultNodeData(SectionNodeType.ImageItem),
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
        /// Dispatches by kind. PageSettings goes to the host as a command, ReportTitle to inline
        /// rename, and detail and summary tables to their provider dialogs. An image section adds a
        /// new image item instead of editing itself. Every other kind opens an edit dialog.
        /// </summary>
        private void EditSelected()
        {
            var selected = SelectedNode;
            if (_document == null || selected == null || selected.Type == SectionNodeType.Root)
            {
                return;
            }

            if (IsDataProjectionChild(selected))
            {
                return;
            }

            if (selected.Type == SectionNodeType.PageSettings)
            {
                RequestEditorCommand(new SectionEditorCommandEventArgs(SectionEditorCommandKind.OpenReportSettings));
                return;
            }

            if (selected.Type == SectionNodeType.ReportTitle)
            {
                EditReportTitle(selected);
                return;
            }

            if (selected.Type == SectionNodeType.DetailTable)
            {
                EditDetailTable(selected);
                return;
            }

            if (selected.Type == SectionNodeType.SummaryTable)
            {
                EditSummaryTable(selected);
                return;
            }

            if (selected.Type == SectionNodeType.ImageSection)
            {
                CreateImageItem(selected);
                return;
            }

            // The kinds the dialog may choose from are the child types of the node's parent kind.
            // A parentless node, or one whose parent is not found, uses Root's list.
            var childTypes = selected.ParentId == null
                ? ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root)
                : ReportWorkbenchCatalog.GetChildTypes(FindNode(selected.ParentId)?.Type ?? SectionNodeType.Root);

            // The session starts before the dialog shows. The using declarations release in
            // reverse order, so the command hook is removed, then the dialog is disposed, then the
            // session ends.
            using var _ = BeginEditorSession();
            using ISectionNodeEditDialog dialog = CreateEditor(selected, childTypes);
            using var hookScope = HookEditorDialog(dialog);
            // Only OK applies changes. Values are copied from the dialog, then child nodes are
            // re-synced for info sections and detail tables.
            if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
            {
                return;
            }

            try
            {
                selected.DisplayName = dialog.DisplayName;
                selected.EditorKind = dialog.EditorKind;
                selected.Visible = dialog.IsVisible;
                selected.Data = dialog.Data;

                if (selected.Type == SectionNodeType.InfoSection)
                {
                    SyncInfoSectionChildrenFromData(selected);
                }
                else if (selected.Type == SectionNodeType.DetailTable)
                {
                    SyncDetailTableChildrenFromData(selected);
                }

                SaveAndRefresh(selected.Id);
            }
            catch (Exception ex)
            {
                // Any exception while applying the values or refreshing is shown in a message box
                // instead of propagating.
                MessageBox.Show(FindForm(), ex.Message, LocalizationProvider.T("SectionEditTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as EditSelected but for any node, including one just added. It returns true
        /// only when changes were applied and saved, which lets AddNode and CreateImageItem keep or
        /// discard the new node. Detail and summary tables go to their provider dialogs.
        /// </summary>
        private bool EditNode(ReportSectionNode node)
        {
            if (_document == null || node.Type is SectionNodeType.Root or SectionNodeType.ReportTitle)
            {
                return false;
            }

            if (node.Type == SectionNodeType.DetailTable)
            {
                return EditDetailTable(node);
            }

            if (node.Type == SectionNodeType.SummaryTable)
            {
                return EditSummaryTable(node);
            }

            var childTypes = node.ParentId == null
                ? ReportWorkbenchCatalog.GetChildTypes(SectionNodeType.Root)
                : ReportWorkbenchCatalog.GetChildTypes(FindNode(node.ParentId)?.Type ?? SectionNodeType.Root);

            using var _ = BeginEditorSession();
            using ISectionNodeEditDialog dialog = CreateEditor(node, childTypes);
            using var hookScope = HookEditorDialog(dialog);
            if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
            {
                return false;
            }

            try
            {
                node.DisplayName = dialog.DisplayName;
                node.EditorKind = dialog.EditorKind;
                node.Visible = dialog.IsVisible;
                node.Data = dialog.Data;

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
                MessageBox.Show(FindForm(), ex.Message, LocalizationProvider.T("SectionEditTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Parsed forms of the row objects stored in a section's JSON Data.
        /// </summary>
        private sealed record DetailRowData(string Key, string Label, string Value, int Order);

        private sealed record InfoRowData(string Key, string Label, string Value);

        /// <summary>
        /// Runs its action on the first Dispose only and ignores later calls, so a session or hook
        /// is released exactly once.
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

        /// <summary>
        /// Requires the host form to implement the transfer provider and passes it the keys already
        /// chosen. A null or empty result counts as cancelled. Otherwise Data is replaced with a
        /// Rows array alone, so other keys in the old data are dropped.
        /// </summary>
        private bool EditDetailTable(ReportSectionNode node)
        {
            using var _ = BeginEditorSession();
            if (FindForm() is not IDetailTableTransferProvider transferProvider)
            {
                MessageBox.Show(FindForm(), LocalizationProvider.T("SectionParameterTransferUnavailable"), LocalizationProvider.T("SectionEditTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            var selectedKeys = ReadDetailRows(node.Data)
                .Select(row => row.Key)
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .ToList();
            var columns = transferProvider.OpenDetailParameterTransfer(selectedKeys);
            if (columns == null || columns.Count == 0)
            {
                return false;
            }

            node.Data = new JsonObject
            {
                ["Rows"] = new JsonArray(columns.Select(row => (JsonNode)new JsonObject
                {
                    // Missing key, label or value become empty strings so every row has all four
                    // fields.
                    ["Key"] = row.Key ?? string.Empty,
                    ["Label"] = row.Label ?? string.Empty,
                    ["Value"] = row.Value ?? string.Empty,
                    ["Order"] = row.Order,
                }).ToArray())
            };
            // A blank name gets the default numbered by position: Order 2 gives number 3, and
            // negative orders floor at 1.
            node.DisplayName = string.IsNullOrWhiteSpace(node.DisplayName)
                ? ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.DetailTable, Math.Max(1, node.Order + 1))
                : node.DisplayName;
            SyncDetailTableChildrenFromData(node);
            SaveAndRefresh(node.Id);
            return true;
        }

        private void EditReportTitle(ReportSectionNode node)
        {
            ShowTitleEditor(node);
        }

        /// <summary>
        /// Requires the host form to implement the selection provider. A null result means
        /// cancelled, while an empty list is accepted and clears the stats. Blank entries are
        /// dropped and Data is replaced with Enabled and SelectedStats alone.
        /// </summary>
        private bool EditSummaryTable(ReportSectionNode node)
        {
            using var _ = BeginEditorSession();
            if (FindForm() is not ISummaryTableSelectionProvider provider)
            {
                MessageBox.Show(FindForm(), LocalizationProvider.T("SectionStatisticsEditorUnavailable"), LocalizationProvider.T("SectionEditTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            var selectedKeys = ReadSummaryKeys(node.Data).ToList();
            var selectedStats = provider.OpenStatSelectionDialog(selectedKeys);
            if (selectedStats is null)
            {
                return false;
            }

            node.Data = new JsonObject
            {
                ["Enabled"] = true,
                ["SelectedStats"] = new JsonArray(selectedStats
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => (JsonNode)JsonValue.Create(x)!)
                    .ToArray())
            };

            // Children are rebuilt from the new keys before the name fallback and the save.
            SyncSummaryTableChildrenFromData(node);
            SyncSummaryTableFromData(node);
            SaveAndRefresh(node.Id);
            return true;
        }

        private void ToggleHeaderDisplayFromMenu()
        {
            EditorCommandRequested?.Invoke(this, new SectionEditorCommandEventArgs(SectionEditorCommandKind.ToggleHeaderDisplay));
        }

        private void EditReportTimeFromMenu()
        {
            RequestEditorCommand(new SectionEditorCommandEventArgs(SectionEditorCommandKind.EditReportTime));
        }

        /// <summary>
        /// Flips the stored flag. A missing or unparseable flag counts as visible, so the first
        /// toggle writes false. Nothing happens when there is no logo.
        /// </summary>
        private void ToggleHeaderLogoVisible()
        {
            var selected = SelectedNode;
            if (_document is null ||
                selected?.Type != SectionNodeType.Header ||
                !HasHeaderLogo(selected))
            {
                return;
            }

            selected.Data ??= new JsonObject();
            selected.Data["LogoVisible"] = !ReadHeaderLogoVisible(selected);
            SaveAndRefresh(selected.Id);
        }

        /// <summary>
        /// Clears the path and hides the logo. Afterwards HasHeaderLogo returns false, which
        /// disables both logo menu items.
        /// </summary>
        private void DeleteHeaderLogo()
        {
            var selected = SelectedNode;
            if (_document is null || selected?.Type != SectionNodeType.Header)
            {
                return;
            }

            selected.Data ??= new JsonObject();
            selected.Data["LogoPath"] = string.Empty;
            selected.Data["LogoVisible"] = false;
            SaveAndRefresh(selected.Id);
        }

        /// <summary>
        /// True for a Header when Data is missing, when LogoPath is missing, or when LogoPath is
        /// non-blank. Only a LogoPath that is present but blank gives false.
        /// </summary>
        private static bool HasHeaderLogo(ReportSectionNode? node)
        {
            if (node?.Type != SectionNodeType.Header)
            {
                return false;
            }

            return node.Data is not { } data ||
                !data.TryGetPropertyValue("LogoPath", out var logoPath) ||
                !string.IsNullOrWhiteSpace(logoPath?.ToString());
        }

        /// <summary>
        /// Defaults to true. bool.TryParse accepts "true" or "false" in any letter case, which
        /// matches how JSON booleans print.
        /// </summary>
        private static bool ReadHeaderLogoVisible(ReportSectionNode? node)
        {
            if (node?.Data is { } data &&
                data.TryGetPropertyValue("LogoVisible", out var visible) &&
                bool.TryParse(visible?.ToString(), out var value))
            {
                return value;
            }

            return true;
        }

        /// <summary>
        /// Picks the dialog by kind. Info sections first get rows from their children so the dialog
        /// sees current fields. Plot sections first ask a ChartForm host to prepare a snapshot.
        /// Containers without a dedicated dialog get the generic container form, and everything
        /// else gets the generic node form limited to allowedTypes.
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

            return new SectionNodeEditForm(node, allowedTypes);
        }

        /// <summary>
        /// Shows a non-modal confirmation popover, anchored at the node or, from the toolbar, at
        /// the Delete button. Because the popover stays open while other things change, the confirm
        /// handler checks again that the document, the node and the deletion rule still hold before
        /// removing the node with all its descendants.
        /// </summary>
        private void DeleteSelected(bool anchorToNode = true)
        {
            CloseTitleEditor();
            var node = SelectedNode;
            if (_document == null || node == null || !CanDeleteNode(node))
            {
                return;
            }

            if (_deleteConfirmation is { IsDisposed: false })
            {
                _deleteConfirmation.Activate();
                return;
            }

            // Captured so the confirm handler can tell whether another document was loaded
            // meanwhile.
            var document = _document;
            var content = new NodeDeleteConfirmationControl(GetTreeText(node));
            // Declared before the handlers so their closures see the form once open assigns it.
            Form? popup = null;
            content.Cancelled += (_, __) => popup?.Close();
            content.Confirmed += (_, __) =>
            {
                popup?.Close();
                if (IsDisposed || !ReferenceEquals(_document, document) || !document.Sections.Contains(node) || !CanDeleteNode(node))
                {
                    return;
                }

                RemoveSubtree(node.Id);
                NormalizeDefaultSiblingNames(node.ParentId, node.Type);
                SaveAndRefresh();
            };

            // If open returns null, the field becomes null too and the content is disposed here,
            // since FormClosed will never run.
            popup = Popover.open(CreateDeleteConfirmationConfig(node, content, anchorToNode));
            _deleteConfirmation = popup;
            if (popup is null)
            {
                content.Dispose();
                return;
            }

            popup.KeyPreview = true;
            popup.KeyDown += (_, e) =>
            {
                if (e.KeyCode == Keys.Escape)
                {
                    e.SuppressKeyPress = true;
                    popup.Close();
                }
            };
            // Clears the field so a later delete opens a new popover, and disposes the content
            // control created here.
            popup.FormClosed += (_, __) =>
            {
                _deleteConfirmation = null;
                content.Dispose();
            };
        }

        /// <summary>
        /// The toolbar path anchors to btnDelete with no custom point. The node path anchors to the
        /// tree and points at the node's text.
        /// </summary>
        private Popover.Config CreateDeleteConfirmationConfig(
            ReportSectionNode node,
            NodeDeleteConfirmationControl content,
            bool anchorToNode)
            => CreateNodePopoverConfig(node, content, anchorToNode ? _tree : btnDelete, anchorToNode);

        /// <summary>
        /// Content colours are matched to the popover's elevated background. When anchoring to a
        /// node, CustomPoint is the visible part of its text in screen coordinates. If the node is
        /// scrolled out of view, the intersection is empty and the popover keeps its default
        /// placement.
        /// </summary>
        private Popover.Config CreateNodePopoverConfig(
            ReportSectionNode node,
            Control content,
            Control anchor,
            bool anchorToNode = true)
        {
            var config = new Popover.Config(anchor, content)
            {
                ArrowAlign = TAlign.Bottom,
                ColorScheme = TAMode.Auto,
                Back = AntdUI.Style.Get(AntdUI.Colour.BgElevated, TAMode.Auto, nameof(Popover)),
                Focus = true
            };
            content.BackColor = config.Back.Value;
            content.ForeColor = AntdUI.Style.Get(AntdUI.Colour.TextBase, TAMode.Auto, nameof(Popover));
            if (anchorToNode)
            {
                var item = EnumerateTreeItems(_tree.Items)
                    .FirstOrDefault(x => x.Tag is ReportSectionNode itemNode && itemNode.Id == node.Id);
                if (item is not null)
                {
                    var bounds = Rectangle.Intersect(item.Rect("Text", true), _tree.ClientRectangle);
                    if (bounds.Width > 0 && bounds.Height > 0)
                    {
                        config.CustomPoint = _tree.RectangleToScreen(bounds);
                    }
                }
            }
            return config;
        }

        /// <summary>
        /// Renumbers every node of one kind under a parent that still has a default name, by its
        /// position in Order among all same-kind siblings. Custom names stay but still count.
        /// Example: three notes with the second renamed leaves the defaults numbered 1 and 3. A
        /// lone node is numbered 1.
        /// </summary>
        private void NormalizeDefaultSiblingNames(string? parentId, SectionNodeType type)
        {
            if (_document == null || string.IsNullOrWhiteSpace(parentId))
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
                if (!SectionNodeLocalization.IsDefaultDisplayName(type, siblings[i].DisplayName))
                {
                    continue;
                }

                siblings[i].DisplayName = ReportWorkbenchCatalog.GetDefaultDisplayName(type, siblings.Count == 1 ? 1 : i + 1);
            }
        }

        /// <summary>
        /// Swaps the node with its neighbour in the Order-sorted list and renumbers that list
        /// 0..n−1. Example: [Header, A, B] at orders 0–2 — moving A up stops at Header, while
        /// moving B up gives [Header, B, A]. Nothing happens at either edge.
        /// </summary>
        private void MoveSelected(int delta)
        {
            var node = SelectedNode;
            if (_document == null || node == null || IsSystemNode(node))
            {
                return;
            }

            var siblings = GetSiblings(node.ParentId).OrderBy(x => x.Order).ToList();
            var index = siblings.FindIndex(x => x.Id == node.Id);
            if (index < 0)
            {
                return;
            }

            var target = index + delta;
            if (target < 0 || target >= siblings.Count || IsSystemNode(siblings[target]))
            {
                return;
            }

            (siblings[index], siblings[target]) = (siblings[target], siblings[index]);
            RenumberSiblings(node.ParentId, siblings);
            SaveAndRefresh(node.Id);
        }

        /// <summary>
        /// Collects the ids of the node and all its descendants breadth-first through ParentId
        /// links, comparing ids case-insensitively, then removes them in a single pass. The removed
        /// set stops repeated visits when links form a cycle.
        /// </summary>
        private void RemoveSubtree(string id)
        {
            if (_document == null)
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

                foreach (var childId in _document.Sections.Where(x => string.Equals(x.ParentId, current, StringComparison.OrdinalIgnoreCase)).Select(x => x.Id))
                {
                    queue.Enqueue(childId);
                }
            }

            _document.Sections.RemoveAll(x => removed.Contains(x.Id));
        }

        /// <summary>
        /// Parent data is rebuilt from the child nodes for all three row-holding kinds before
        /// DocumentChanged, so listeners read data that matches the tree. The tree is then rebuilt
        /// and the given node selected.
        /// </summary>
        private void SaveAndRefresh(string? selectNodeId = null)
        {
            if (_document == null)
            {
                return;
            }

            SyncInfoSectionsFromChildren();
            SyncDetailSectionsFromChildren();
            SyncSummarySectionsFromChildren();
            DocumentChanged?.Invoke(this, EventArgs.Empty);
            RebuildTree(selectNodeId);
            UpdateCommandSurface();
        }

        /// <summary>
        /// Only fills rows when Data has no Rows or an empty Rows array, so rows that already exist
        /// win over the children.
        /// </summary>
        private void EnsureInfoSectionDataFromChildren(ReportSectionNode infoNode)
        {
            if (_document == null || infoNode.Type != SectionNodeType.InfoSection)
            {
                return;
            }

            if (infoNode.Data != null && infoNode.Data["Rows"] is JsonArray dataRows && dataRows.Count > 0)
            {
                return;
            }

            var infoChildren = _document.Sections
                .Where(x => string.Equals(x.ParentId, infoNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.InfoField)
                .OrderBy(x => x.Order)
                .ToList();
            if (infoChildren.Count == 0)
            {
                return;
            }

            var rows = infoChildren.Select(BuildInfoRowObject).ToList();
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
        /// Makes the InfoField children match the rows: one child per row, reusing existing
        /// children through MatchInfoChild and creating the rest. Each child's Order becomes its
        /// row index and its name becomes "Label: Value", for example "Batch: 7". Children that
        /// match no row are removed.
        /// </summary>
        private void SyncInfoSectionChildrenFromData(ReportSectionNode infoNode)
        {
            if (_document == null || infoNode.Type != SectionNodeType.InfoSection)
            {
                return;
            }

            var rows = ReadInfoRows(infoNode.Data).ToList();
            var existingChildren = _document.Sections
                .Where(x => string.Equals(x.ParentId, infoNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.InfoField)
                .OrderBy(x => x.Order)
                .ToList();

            var usedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var index = 0; index < rows.Count; index++)
            {
                var row = rows[index];
                var node = MatchInfoChild(existingChildren, usedIds, row, index);
                if (node == null)
                {
                    node = new ReportSectionNode
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        ParentId = infoNode.Id,
                        Type = SectionNodeType.InfoField,
                        Visible = true,
                        EditorKind = SectionEditorKind.Text,
                    };
                    _document.Sections.Add(node);
                }

                node.ParentId = infoNode.Id;
                node.Type = SectionNodeType.InfoField;
                node.Order = index;
                node.DisplayName = BuildInfoFieldLabel(row.Key, row.Value, row.Label, index + 1);
                node.Visible = true;
                node.EditorKind = SectionEditorKind.Text;
                node.Data = new JsonObject
                {
                    ["Key"] = row.Key ?? string.Empty,
                    ["Label"] = row.Label ?? string.Empty,
                    ["Value"] = row.Value ?? string.Empty,
                    ["FieldInput"] = row.Value ?? string.Empty
                };
            }

            foreach (var stale in existingChildren.Where(x => !usedIds.Contains(x.Id)))
            {
                _document.Sections.Remove(stale);
            }
        }

        /// <summary>
        /// Runs the per-table pass over a snapshot, since it adds and removes entries in Sections.
        /// </summary>
        private void EnsureDetailTableChildrenFromData()
        {
            if (_document?.Sections == null)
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
        /// When Data has no Rows array but has SelectedParameters, Rows is built from them, with
        /// labels from the parallel SelectedParameterLabels falling back to the key. Example: keys
        /// [a, b] with labels ["A"] give rows (a, A, 0) and (b, b, 1). Children are synced only
        /// when there is at least one row, so existing columns stay otherwise.
        /// </summary>
        private void EnsureDetailTableChildrenFromData(ReportSectionNode detailNode)
        {
            if (_document == null || detailNode.Type != SectionNodeType.DetailTable)
            {
                return;
            }

            if (detailNode.Data != null && detailNode.Data["Rows"] is not JsonArray dataRows)
            {
                var keys = detailNode.Data["SelectedParameters"] is JsonArray keyArray
                    ? keyArray.Select(x => x?.ToString() ?? string.Empty).ToList()
                    : new List<string>();
                var labels = detailNode.Data["SelectedParameterLabels"] is JsonArray labelArray
                    ? labelArray.Select(x => x?.ToString() ?? string.Empty).ToList()
                    : new List<string>();
                if (keys.Count > 0)
                {
                    detailNode.Data["Rows"] = new JsonArray(keys.Select((key, index) =>
                    {
                        var label = index < labels.Count && !string.IsNullOrWhiteSpace(labels[index]) ? labels[index] : key;
                        return (JsonNode)new JsonObject
                        {
                            ["Key"] = key,
                            ["Label"] = label,
                            ["Value"] = string.Empty,
                            ["Order"] = index
                        };
                    }).ToArray());
                }
            }

            if (detailNode.Data != null && detailNode.Data["Rows"] is JsonArray rows && rows.Count > 0)
            {
                SyncDetailTableChildrenFromData(detailNode);
            }
        }

        private void EnsureSummaryTableChildrenFromData()
        {
            if (_document?.Sections == null)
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
        /// Existing SummaryItem children take priority. If any exist, SelectedStats is rewritten
        /// from their keys, otherwise children are created from the stored SelectedStats. Blank
        /// keys are ignored.
        /// </summary>
        private void EnsureSummaryTableChildrenFromData(ReportSectionNode summaryNode)
        {
            if (_document == null || summaryNode.Type != SectionNodeType.SummaryTable)
            {
                return;
            }

            var existing = _document.Sections
                .Where(x => string.Equals(x.ParentId, summaryNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.SummaryItem)
                .OrderBy(x => x.Order)
                .Select(GetSummaryChildKey)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            if (existing.Count > 0)
            {
                summaryNode.Data ??= new JsonObject();
                summaryNode.Data["Enabled"] = true;
                summaryNode.Data["SelectedStats"] = new JsonArray(existing.Select(x => (JsonNode)JsonValue.Create(x)!).ToArray());
                SyncSummaryTableChildrenFromData(summaryNode);
                return;
            }

            if (summaryNode.Data is { } data && data["SelectedStats"] is JsonArray stats && stats.Count > 0)
            {
                SyncSummaryTableChildrenFromData(summaryNode);
            }
        }

        /// <summary>
        /// Like the info sync, but matching tries key, then display name, then stored Order, then
        /// Order equal to the row position. Each child keeps the row's Order rather than its index,
        /// and its name is the label, or the key when the label is blank.
        /// </summary>
        private void SyncDetailTableChildrenFromData(ReportSectionNode detailNode)
        {
            if (_document == null || detailNode.Type != SectionNodeType.DetailTable)
            {
                return;
            }

            var rows = ReadDetailRows(detailNode.Data).ToList();
            var existingChildren = _document.Sections
                .Where(x => string.Equals(x.ParentId, detailNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.DetailColumn)
                .OrderBy(x => x.Order)
                .ToList();

            var usedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var index = 0; index < rows.Count; index++)
            {
                var row = rows[index];
                var node = MatchDetailChild(existingChildren, usedIds, row, index);
                if (node == null)
                {
                    node = new ReportSectionNode
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        ParentId = detailNode.Id,
                        Type = SectionNodeType.DetailColumn,
                        Visible = true,
                        EditorKind = SectionEditorKind.Text,
                    };
                    _document.Sections.Add(node);
                }

                node.ParentId = detailNode.Id;
                node.Type = SectionNodeType.DetailColumn;
                node.Order = row.Order;
                node.DisplayName = string.IsNullOrWhiteSpace(row.Label) ? row.Key : row.Label;
                node.Visible = true;
                node.EditorKind = SectionEditorKind.Text;
                node.Data = new JsonObject
                {
                    ["FieldKey"] = row.Key ?? string.Empty,
                    ["FieldLabel"] = row.Label ?? string.Empty,
                    ["FieldValue"] = row.Value ?? string.Empty,
                };
            }

            foreach (var stale in existingChildren.Where(x => !usedIds.Contains(x.Id)))
            {
                _document.Sections.Remove(stale);
            }
        }

        /// <summary>
        /// Matches children by key alone, case-insensitively. Each child gets Order equal to its
        /// index and a label built from the key and its stat symbol. Unmatched children are
        /// removed.
        /// </summary>
        private void SyncSummaryTableChildrenFromData(ReportSectionNode summaryNode)
        {
            if (_document == null || summaryNode.Type != SectionNodeType.SummaryTable)
            {
                return;
            }

            var keys = ReadSummaryKeys(summaryNode.Data).ToList();
            var existingChildren = _document.Sections
                .Where(x => string.Equals(x.ParentId, summaryNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.SummaryItem)
                .OrderBy(x => x.Order)
                .ToList();

            var usedIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (var index = 0; index < keys.Count; index++)
            {
                var key = keys[index];
                var node = existingChildren.FirstOrDefault(x => !usedIds.Contains(x.Id) &&
                    string.Equals(GetSummaryChildKey(x), key, StringComparison.OrdinalIgnoreCase));
                if (node == null)
                {
                    node = new ReportSectionNode
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        ParentId = summaryNode.Id,
                        Type = SectionNodeType.SummaryItem,
                        Visible = true,
                        EditorKind = SectionEditorKind.Text,
                    };
                    _document.Sections.Add(node);
                }
                else
                {
                    // Matches are recorded here because this method does its own lookup instead of
                    // using a match helper.
                    usedIds.Add(node.Id);
                }

                node.ParentId = summaryNode.Id;
                node.Type = SectionNodeType.SummaryItem;
                node.Order = index;
                node.DisplayName = BuildSummaryItemLabel(key, index + 1);
                node.Visible = true;
                node.EditorKind = SectionEditorKind.Text;
                node.Data = new JsonObject
                {
                    ["Key"] = key,
                    ["Label"] = node.DisplayName
                };
            }

            foreach (var stale in existingChildren.Where(x => !usedIds.Contains(x.Id)))
            {
                _document.Sections.Remove(stale);
            }
        }

        /// <summary>
        /// Overwrites each info section's Data with only a Rows array built from its InfoField
        /// children in Order. Any other keys are dropped, and a section without children gets an
        /// empty Rows array.
        /// </summary>
        private void SyncInfoSectionsFromChildren()
        {
            if (_document?.Sections == null)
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
        /// Same for detail tables, where each row also carries its column's Order.
        /// </summary>
        private void SyncDetailSectionsFromChildren()
        {
            if (_document?.Sections == null)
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

                detailNode.Data = new JsonObject
                {
                    ["Rows"] = new JsonArray(rows.Length == 0 ? [] : rows)
                };
            }
        }

        /// <summary>
        /// SelectedStats is rebuilt from the children's keys, and Enabled is set to true.
        /// </summary>
        private void SyncSummarySectionsFromChildren()
        {
            if (_document?.Sections == null)
            {
                return;
            }

            foreach (var summaryNode in _document.Sections
                         .Where(x => x.Type == SectionNodeType.SummaryTable)
                         .OrderBy(x => x.Order)
                         .ToList())
            {
                var selected = _document.Sections
                    .Where(x => string.Equals(x.ParentId, summaryNode.Id, StringComparison.OrdinalIgnoreCase) && x.Type == SectionNodeType.SummaryItem)
                    .OrderBy(x => x.Order)
                    .Select(GetSummaryChildKey)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToArray();

                summaryNode.Data = new JsonObject
                {
                    ["Enabled"] = true,
                    ["SelectedStats"] = new JsonArray(selected.Select(x => (JsonNode)JsonValue.Create(x)!).ToArray())
                };
            }
        }

        /// <summary>
        /// Tries in turn: an unused child with the same key, then the same label, both
        /// case-insensitive, then the n-th still-unused child, where n is the row index. The match
        /// is added to used so no child serves two rows.
        /// </summary>
        private static ReportSectionNode? MatchInfoChild(IReadOnlyList<ReportSectionNode> existingChildren, HashSet<string> used, InfoRowData row, int fallbackIndex)
        {
            if (!string.IsNullOrWhiteSpace(row.Key))
            {
                var byKey = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(GetInfoChildKey(x), row.Key, StringComparison.OrdinalIgnoreCase));
                if (byKey != null)
                {
                    used.Add(byKey.Id);
                    return byKey;
                }
            }

            if (!string.IsNullOrWhiteSpace(row.Label))
            {
                var byLabel = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(GetInfoChildLabel(x), row.Label, StringComparison.OrdinalIgnoreCase));
                if (byLabel != null)
                {
                    used.Add(byLabel.Id);
                    return byLabel;
                }
            }

            // The index counts only children that are still unused, so a row can get a different
            // child than the one at that position in the full list.
            var byIndex = existingChildren.Where(x => !used.Contains(x.Id)).ElementAtOrDefault(fallbackIndex);
            if (byIndex != null)
            {
                used.Add(byIndex.Id);
            }

            return byIndex;
        }

        /// <summary>
        /// Key and label use the info helpers' lists of fallback names, and the value comes from
        /// FieldValue, which is the key SyncDetailTableChildrenFromData writes.
        /// </summary>
        private static JsonObject BuildDetailRowObject(ReportSectionNode node)
            => new()
            {
                ["Key"] = GetInfoChildKey(node),
                ["Label"] = GetInfoChildLabel(node),
                ["Value"] = node.Data?["FieldValue"]?.ToString() ?? string.Empty,
                ["Order"] = node.Order
            };

        /// <summary>
        /// Returns the first non-blank value among Key, StatKey, Name and Label in Data, trimmed,
        /// and otherwise the trimmed display name or an empty string.
        /// </summary>
        private static string GetSummaryChildKey(ReportSectionNode node)
        {
            if (node.Data != null)
            {
                foreach (var key in new[] { "Key", "StatKey", "Name", "Label" })
                {
                    if (node.Data[key] is JsonNode value)
                    {
                        var text = value.ToString();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            return text.Trim();
                        }
                    }
                }
            }

            return node.DisplayName?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// A known key gets its symbol appended: "mean" or "Mean" gives "Mean (x̄)". An unknown key
        /// is returned as is. A blank key falls back to the default item name for the index.
        /// </summary>
        private static string BuildSummaryItemLabel(string? key, int index)
        {
            var normalizedKey = (key ?? string.Empty).Trim();
            var symbol = GetSummaryStatSymbol(normalizedKey);
            if (!string.IsNullOrWhiteSpace(normalizedKey))
            {
                return string.IsNullOrWhiteSpace(symbol) ? normalizedKey : $"{normalizedKey} ({symbol})";
            }

            var label = ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.SummaryItem, Math.Max(1, index));
            return string.IsNullOrWhiteSpace(symbol) ? label : $"{label} ({symbol})";
        }

        /// <summary>
        /// Case-insensitive lookup. An empty string means no symbol suffix is added.
        /// </summary>
        private static string GetSummaryStatSymbol(string key)
            => key.Trim().ToLowerInvariant() switch
            {
                "count" => "n",
                "mean" => "x̄",
                "min" => "m",
                "max" => "M",
                "meanabsdev" => "MAD",
                "stddev" => "s",
                "coeffvar" => "CV",
                "maxnormres" => "MNR",
                _ => string.Empty,
            };

        /// <summary>
        /// Array entries that are not objects are skipped. The order comes from the row's Order
        /// when it parses, and otherwise from a running count of object rows. Example: rows with
        /// Order missing, "5" and missing give orders 0, 5 and 2.
        /// </summary>
        private static IEnumerable<DetailRowData> ReadDetailRows(JsonObject? data)
        {
            if (data?["Rows"] is not JsonArray array)
            {
                yield break;
            }

            var index = 0;
            foreach (var rowJson in array.OfType<JsonObject>())
            {
                var key = rowJson["Key"]?.ToString() ?? string.Empty;
                var label = rowJson["Label"]?.ToString() ?? string.Empty;
                var value = rowJson["Value"]?.ToString() ?? string.Empty;
                var orderText = rowJson["Order"]?.ToString() ?? string.Empty;
                var order = index++;
                if (int.TryParse(orderText, out var parsedOrder))
                {
                    order = parsedOrder;
                }

                yield return new DetailRowData(key, label, value, order);
            }
        }

        /// <summary>
        /// Tries an unused child by key, then by display name, then by stored Order equal to the
        /// row's Order, then by Order equal to the row position. Unlike the info version, it
        /// returns null rather than taking the n-th unused child.
        /// </summary>
        private static ReportSectionNode? MatchDetailChild(IReadOnlyList<ReportSectionNode> existingChildren, HashSet<string> used, DetailRowData row, int fallbackIndex)
        {
            if (!string.IsNullOrWhiteSpace(row.Key))
            {
                var byKey = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(GetInfoChildKey(x), row.Key, StringComparison.OrdinalIgnoreCase));
                if (byKey != null)
                {
                    used.Add(byKey.Id);
                    return byKey;
                }
            }

            if (!string.IsNullOrWhiteSpace(row.Label))
            {
                var byLabel = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && string.Equals(x.DisplayName, row.Label, StringComparison.OrdinalIgnoreCase));
                if (byLabel != null)
                {
                    used.Add(byLabel.Id);
                    return byLabel;
                }
            }

            var byOrder = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && x.Order == row.Order);
            if (byOrder != null)
            {
                used.Add(byOrder.Id);
                return byOrder;
            }

            var byIndex = existingChildren.FirstOrDefault(x => !used.Contains(x.Id) && x.Order == fallbackIndex);
            if (byIndex != null)
            {
                used.Add(byIndex.Id);
                return byIndex;
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-blank value among Key, FieldKey, Field and ParamName, trimmed.
        /// Otherwise it returns the display name, which may be null.
        /// </summary>
        private static string? GetInfoChildKey(ReportSectionNode node)
        {
            foreach (var name in new[] { "Key", "FieldKey", "Field", "ParamName" })
            {
                if (node.Data?[name] is JsonNode value && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return value.ToString().Trim();
                }
            }

            return node.DisplayName;
        }

        /// <summary>
        /// Returns the first non-blank value among Label, FieldLabel and Title, trimmed. Otherwise
        /// it returns the display name.
        /// </summary>
        private static string? GetInfoChildLabel(ReportSectionNode node)
        {
            foreach (var name in new[] { "Label", "FieldLabel", "Title" })
            {
                if (node.Data?[name] is JsonNode value && !string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return value.ToString().Trim();
                }
            }

            return node.DisplayName;
        }

        /// <summary>
        /// The label comes from FieldLabel, then Label, then the display name; only a missing key
        /// falls through, while an empty one is used as is. Since child names are built as "Label:
        /// Value", NormalizeInfoFieldLabel removes the value suffix again.
        /// </summary>
        private static JsonObject BuildInfoRowObject(ReportSectionNode node)
        {
            var key = node.Data?["Key"]?.ToString() ?? string.Empty;
            var value = node.Data?["Value"]?.ToString() ?? string.Empty;
            var label = node.Data?["FieldLabel"]?.ToString() ?? node.Data?["Label"]?.ToString() ?? node.DisplayName;
            return new JsonObject
            {
                ["Key"] = key,
                ["Label"] = NormalizeInfoFieldLabel(label, value),
                ["Value"] = value
            };
        }

        /// <summary>
        /// Removes a trailing copy of the value, case-insensitive, then trims spaces and trailing
        /// colons or dashes. Example: "Batch: 7" with value "7" gives "Batch". A label equal to its
        /// value gives an empty string, and a blank label or value returns the trimmed label.
        /// </summary>
        private static string NormalizeInfoFieldLabel(string? label, string? value)
        {
            var normalizedLabel = (label ?? string.Empty).Trim();
            var normalizedValue = (value ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(normalizedLabel) ||
                string.IsNullOrWhiteSpace(normalizedValue) ||
                !normalizedLabel.EndsWith(normalizedValue, StringComparison.OrdinalIgnoreCase))
            {
                return normalizedLabel;
            }

            var truncated = normalizedLabel[..^normalizedValue.Length];
            return truncated.TrimEnd().TrimEnd(':', '：', '-', '–').Trim();
        }

        /// <summary>
        /// Array entries that are not objects are skipped, and missing fields become empty strings.
        /// </summary>
        private static IEnumerable<InfoRowData> ReadInfoRows(JsonObject? data)
        {
            if (data?["Rows"] is not JsonArray array)
            {
                yield break;
            }

            foreach (var rowJson in array.OfType<JsonObject>())
            {
                yield return new InfoRowData(
                    rowJson["Key"]?.ToString() ?? string.Empty,
                    rowJson["Label"]?.ToString() ?? string.Empty,
                    rowJson["Value"]?.ToString() ?? string.Empty);
            }
        }

        /// <summary>
        /// A reorder happens only after a real drag between two different non-system nodes that
        /// share a parent. Every exit path resets the drag state, which also removes the highlight.
        /// </summary>
        private void CommitDragReorder()
        {
            if (_document == null || _dragSourceNodeId == null || _dragTargetNodeId == null || !_isDragging)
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
            if (source == null || target == null)
            {
                ResetDragState();
                return;
            }

            if (IsSystemNode(source) || IsSystemNode(target))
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
        /// Returns the first item, depth-first, whose text rectangle or whole row rectangle
        /// contains the point. It returns null with no document or an empty tree.
        /// </summary>
        private TreeItem? HitTestTreeItem(Point location)
        {
            if (_document == null || _tree.Items.Count == 0)
            {
                return null;
            }

            foreach (var item in EnumerateTreeItems(_tree.Items))
            {
                if (item.Rect("Text", true).Contains(location) || item.Rect(string.Empty, true).Contains(location))
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Pre-order walk, parent before its children. It includes items under collapsed parents.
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
        /// Places the source just before the target. Example: [A, B, C, D] with A dropped on C
        /// gives [B, A, C, D], because removing A shifts C's index down by one. D dropped on B
        /// gives [A, D, B, C].
        /// </summary>
        private void MoveNodeBefore(ReportSectionNode source, ReportSectionNode target)
        {
            if (_document == null)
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

            var movingNode = siblings[sourceIndex];
            siblings.RemoveAt(sourceIndex);
            if (sourceIndex < targetIndex)
            {
                targetIndex--;
            }

            siblings.Insert(targetIndex, movingNode);
            RenumberSiblings(source.ParentId, siblings);
        }

        /// <summary>
        /// Clears the source, the target, the highlight and the drag flag together, so the next
        /// press starts fresh.
        /// </summary>
        private void ResetDragState()
        {
            _dragSourceNodeId = null;
            _dragTargetNodeId = null;
            SetDragTargetItem(null);
            _dragStartPoint = Point.Empty;
            _isDragging = false;
        }

        /// <summary>
        /// Removes the tint from the previous item, then tints the new one more strongly during a
        /// drag than after a plain press. Invalidating the tree makes the change visible.
        /// </summary>
        private void SetDragTargetItem(TreeItem? item)
        {
            if (_dragTargetItem != null && _dragTargetItem != item)
            {
                _dragTargetItem.Back = null;
            }

            _dragTargetItem = item;
            if (_dragTargetItem != null)
            {
                _dragTargetItem.Back = _isDragging
                    ? Color.FromArgb(42, 210, 55, 55)
                    : Color.FromArgb(20, 210, 55, 55);
            }

            _tree.Invalidate();
        }

        /// <summary>
        /// Only dialogs that implement ISectionNodeCommandSource are hooked. Disposing the result
        /// unsubscribes. A null result is allowed by the callers' using declarations.
        /// </summary>
        private IDisposable? HookEditorDialog(ISectionNodeEditDialog dialog)
        {
            if (dialog is not ISectionNodeCommandSource commandSource)
            {
                return null;
            }

            EventHandler<SectionEditorCommandEventArgs> handler = EditorDialog_CommandRequested;
            commandSource.CommandRequested += handler;
            return new DelegateDisposable(() => commandSource.CommandRequested -= handler);
        }

        private void EditorDialog_CommandRequested(object? sender, SectionEditorCommandEventArgs e) => EditorCommandRequested?.Invoke(sender, e);

        /// <summary>
        /// The session brackets the synchronous event handlers, so the host sees started and
        /// completed around its own handling.
        /// </summary>
        private void RequestEditorCommand(SectionEditorCommandEventArgs command)
        {
            using var _ = BeginEditorSession();
            EditorCommandRequested?.Invoke(this, command);
        }

        /// <summary>
        /// The depth counter makes sessions nest. Example: a command requested while an edit
        /// dialog's session is open moves the depth 1→2→1 and raises no events; only the outer
        /// dispose fires completed. Disposing at depth zero does nothing, so the count never goes
        /// negative.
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
        /// Every item is recreated, so any inline edit is closed first because its item disappears.
        /// The root id is looked up again if unset, all items are expanded, and the requested node
        /// is selected by id.
        /// </summary>
        private void RebuildTree(string? selectNodeId = null)
        {
            CloseTitleEditor();
            if (_document == null)
            {
                _tree.Items.Clear();
                _tree.Empty = true;
                return;
            }

            _rootId ??= _document.Sections.FirstOrDefault(x => x.Type == SectionNodeType.Root && string.IsNullOrWhiteSpace(x.ParentId))?.Id;
            _tree.Items.Clear();
            foreach (var child in GetChildren(_rootId!))
            {
                _tree.Items.Add(BuildTreeItem(child));
            }

            _tree.Empty = _tree.Items.Count == 0;
            _tree.ExpandAll(true);

            if (!string.IsNullOrWhiteSpace(selectNodeId))
            {
                _tree.SelectID(selectNodeId!, true);
            }
        }

        /// <summary>
        /// Add child and Add sibling are always hidden and disabled. Edit shows for containers and
        /// ReportTitle, Delete whenever CanDeleteNode allows, and the move buttons for non-system
        /// nodes. Example: with a Header selected, only Delete is visible.
        /// </summary>
        private void UpdateCommandSurface()
        {
            var selected = SelectedNode;
            var editable = selected != null && !IsSystemNode(selected);
            var contentEditable = editable && !IsDataProjectionChild(selected);
            var deletable = CanDeleteNode(selected);
            var container = contentEditable && ReportWorkbenchCatalog.IsContainer(selected!.Type);
            var systemEditable = editable && !container;
            btnAddChild.Visible = false;
            btnAddSibling.Visible = false;
            var titleEditable = selected?.Type == SectionNodeType.ReportTitle;
            btnEdit.Visible = container || titleEditable;
            btnDelete.Visible = deletable;
            btnMoveUp.Visible = editable;
            btnMoveDown.Visible = editable;
            btnAddChild.Enabled = false;
            btnAddSibling.Enabled = false;
            btnEdit.Enabled = contentEditable || titleEditable;
            btnDelete.Enabled = deletable;
            btnMoveUp.Enabled = editable;
            btnMoveDown.Enabled = editable;
            if (container)
            {
                _tip.SetToolTip(btnAddChild, LocalizationProvider.T("SectionAddChild"));
                _tip.SetToolTip(btnAddSibling, LocalizationProvider.T("SectionAddSibling"));
                _tip.SetToolTip(btnEdit, LocalizationProvider.T("CommonEdit"));
                _tip.SetToolTip(btnDelete, LocalizationProvider.T("CommonDelete"));
                _tip.SetToolTip(btnMoveUp, LocalizationProvider.T("CommonMoveUp"));
                _tip.SetToolTip(btnMoveDown, LocalizationProvider.T("CommonMoveDown"));
            }
            else if (systemEditable)
            {
                _tip.SetToolTip(btnDelete, LocalizationProvider.T("CommonDelete"));
                _tip.SetToolTip(btnMoveUp, LocalizationProvider.T("CommonMoveUp"));
                _tip.SetToolTip(btnMoveDown, LocalizationProvider.T("CommonMoveDown"));
            }
        }

        /// <summary>
        /// Builds the item and its whole subtree recursively. ID and Name both hold the node id for
        /// GetTreeItemId and SelectID, and Tag holds the node for SelectedNode.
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
                Enabled = true,
            };

            foreach (var child in GetChildren(node.Id))
            {
                item.Sub.Add(BuildTreeItem(child));
            }

            return item;
        }

        /// <summary>
        /// Children are sorted by Order, then by name without regard to case. Root-type nodes are
        /// never shown as children.
        /// </summary>
        private IEnumerable<ReportSectionNode> GetChildren(string parentId)
        {
            if (_document == null)
            {
                yield break;
            }

            foreach (var child in _document.Sections
                .Where(x => string.Equals(x.ParentId, parentId, StringComparison.OrdinalIgnoreCase))
                .OrderBy(x => x.Order)
                .ThenBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase))
            {
                if (child.Type != SectionNodeType.Root)
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Parent ids are compared case-insensitively and the result is unsorted, so callers sort
        /// by Order themselves. A null parent id matches nodes whose ParentId is null.
        /// </summary>
        private IEnumerable<ReportSectionNode> GetSiblings(string? parentId)
            => _document?.Sections.Where(x => string.Equals(x.ParentId, parentId, StringComparison.OrdinalIgnoreCase)) ?? Enumerable.Empty<ReportSectionNode>();

        /// <summary>
        /// The position used for default names is Order + 1, with a minimum of 1.
        /// </summary>
        private string GetTreeText(ReportSectionNode node)
        {
            return SectionNodeLocalization.ResolveDisplayName(node.Type, node.DisplayName, Math.Max(1, node.Order + 1));
        }

        /// <summary>
        /// The type label plus markers for a hidden title, hidden content, or both.
        /// </summary>
        private string BuildSubtitle(ReportSectionNode node)
        {
            var type = GetTypeLabel(node.Type);
            if (node.TitleVisible && node.Visible)
            {
                return type;
            }

            if (!node.TitleVisible && !node.Visible)
            {
                return $"{type} ({LocalizationProvider.T("SectionTitleHidden")}, {LocalizationProvider.T("SectionContentHidden")})";
            }

            return !node.TitleVisible
                ? $"{type} ({LocalizationProvider.T("SectionTitleHidden")})"
                : $"{type} ({LocalizationProvider.T("SectionContentHidden")})";
        }

        /// <summary>
        /// Case-insensitive id lookup that returns null for a blank id or no document.
        /// </summary>
        private ReportSectionNode? FindNode(string? id)
        {
            if (_document == null || string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            return _document.Sections.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Rewrites Order as 0..n−1 in list order and sets each node's parent. Gaps or duplicate
        /// orders in the list are removed this way.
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
        /// Flips the title flag and refreshes. Most system kinds are refused.
        /// </summary>
        private void ToggleSelectedTitleVisible()
        {
            var selected = SelectedNode;
            if (_document == null || selected == null || IsSystemNode(selected) && selected.Type is not SectionNodeType.Footer and not SectionNodeType.ReportTitle)
            {
                return;
            }

            selected.TitleVisible = !selected.TitleVisible;
            SaveAndRefresh(selected.Id);
        }

        private void ToggleSelectedContentVisible()
        {
            var selected = SelectedNode;
            if (_document == null || selected == null || IsSystemNode(selected) && selected.Type is not SectionNodeType.Footer and not SectionNodeType.ReportTitle)
            {
                return;
            }

            selected.Visible = !selected.Visible;
            SaveAndRefresh(selected.Id);
        }

        private static string GetTypeLabel(SectionNodeType type)
            => SectionNodeLocalization.GetTypeName(type);

        private string GetLocalizedDefaultDisplayName(SectionNodeType type, int index)
        {
            return SectionNodeLocalization.GetDefaultDisplayName(type, index);
        }

        /// <summary>
        /// Builds "Label: Value" when both are non-blank, otherwise the label alone, the value
        /// alone, or finally the default InfoField name numbered by index, with a minimum of 1.
        /// </summary>
        private static string BuildInfoFieldLabel(string? fieldId, string? inputValue, string? fallbackDisplayName = null, int index = 0)
        {
            var resolvedLabel = (fallbackDisplayName ?? string.Empty).Trim();
            var value = (inputValue ?? string.Empty).Trim();

            if (!string.IsNullOrWhiteSpace(resolvedLabel) && !string.IsNullOrWhiteSpace(value))
            {
                return $"{resolvedLabel}: {value}";
            }

            if (!string.IsNullOrWhiteSpace(resolvedLabel))
            {
                return resolvedLabel;
            }

            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            if (!string.IsNullOrWhiteSpace(fallbackDisplayName))
            {
                return fallbackDisplayName!.Trim();
            }

            return ReportWorkbenchCatalog.GetDefaultDisplayName(SectionNodeType.InfoField, Math.Max(1, index));
        }

        /// <summary>
        /// Yields trimmed non-blank entries of SelectedStats, or nothing when the array is missing.
        /// </summary>
        private static IEnumerable<string> ReadSummaryKeys(JsonObject? data)
        {
            if (data?["SelectedStats"] is not JsonArray array)
            {
                yield break;
            }

            foreach (var key in array.Select(x => x?.ToString() ?? string.Empty))
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    yield return key.Trim();
                }
            }
        }

        /// <summary>
        /// Gives a blank name the default SummaryTable name numbered by Order + 1, and leaves other
        /// names unchanged.
        /// </summary>
        private static void SyncSummaryTableFromData(ReportSectionNode node)
        {
            var selected = ReadSummaryKeys(node.Data).ToList();
            if (selected.Count == 0)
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
    }
}

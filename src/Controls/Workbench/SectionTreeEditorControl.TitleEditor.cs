/*
 * Inline renaming: an AntdUI Input hosted inside the tree is placed over a tree item's text,
 * filled with the node's shown title, and realigned on every tree paint, resize and scroll. Enter
 * saves through CloseTitleEditor. Escape, a selection change, losing focus, or a mouse press
 * outside the input closes it without saving. Presses outside are detected by an application
 * message filter that is registered only while editing. The four _title fields describe the open
 * edit and are cleared together when it closes, and an editor session spans the whole edit.
 */
using System.Drawing;
using System.Windows.Forms;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Controls.Workbench
{
    public partial class SectionTreeEditorControl
    {
        /// <summary>
        /// Win32 mouse-button-down message ids for the non-client area followed by the client area.
        /// PreFilterMessage compares incoming messages against them to detect presses outside the
        /// input.
        /// </summary>
        private const int WmNcLButtonDown = 0x00A1;
        private const int WmNcRButtonDown = 0x00A4;
        private const int WmNcMButtonDown = 0x00A7;
        private const int WmNcXButtonDown = 0x00AB;
        private const int WmLButtonDown = 0x0201;
        private const int WmRButtonDown = 0x0204;
        private const int WmMButtonDown = 0x0207;
        private const int WmXButtonDown = 0x020B;

        /// <summary>
        /// The document that was loaded when editing began. A save is applied only if this is still
        /// the loaded document.
        /// </summary>
        private ReportWorkbenchDocument? _titleDocument;
        private ReportSectionNode? _titleNode;
        private AntdUI.TreeItem? _titleItem;
        /// <summary>
        /// The editor session started when the input appears. CloseTitleEditor disposes it in its
        /// finally block, so EditorSessionCompleted fires even if saving throws.
        /// </summary>
        private IDisposable? _titleSession;

        /// <summary>
        /// Refuses Root, data projection children and nodes that are not in the current document.
        /// It first closes any open edit, the delete popover and drag state, so only one
        /// interaction is active at a time.
        /// </summary>
        private void ShowTitleEditor(ReportSectionNode node)
        {
            if (_document is null || node.Type == SectionNodeType.Root ||
                IsDataProjectionChild(node) || !_document.Sections.Contains(node))
            {
                return;
            }

            CloseTitleEditor();
            _deleteConfirmation?.Close();
            ResetDragState();
            // The tree item is found by reference to the node through its Tag, searching nested
            // items depth-first.
            var item = EnumerateTreeItems(_tree.Items).FirstOrDefault(x => ReferenceEquals(x.Tag, node));
            if (item is null)
            {
                return;
            }

            _tree.Focus(item, 0, false);
            _titleDocument = _document;
            _titleNode = node;
            _titleItem = item;
            titleInput.Font = _tree.Font;
            titleInput.Text = GetTreeText(node);
            // When the item cannot be placed, for example under a collapsed parent or scrolled out
            // of view, the fields just set are cleared again and no session starts.
            if (!PositionTitleInput())
            {
                CloseTitleEditor();
                return;
            }

            _titleSession = BeginEditorSession();
            // The filter is added only after every _title field is set, because PreFilterMessage
            // reads _titleNode to decide whether to act.
            Application.AddMessageFilter(this);
            titleInput.Visible = true;
            titleInput.BringToFront();
            titleInput.Focus();
            titleInput.SelectAll();
        }

        /// <summary>
        /// Returns false when the item is hidden, under a collapsed parent, outside the tree's
        /// client height, or when it leaves less than 40 DPI-scaled pixels of width. Example at 144
        /// DPI, a scale of 1.5: padding 6, minimum height 42, and a text box 20 high at top 100
        /// gives height max(32, 42) = 42 and top 100 − (42 − 20) / 2 = 89.
        /// </summary>
        private bool PositionTitleInput()
        {
            var item = _titleItem;
            if (_titleNode is null || item is null || !item.Visible)
            {
                return false;
            }

            for (var parent = item.ParentItem; parent is not null; parent = parent.ParentItem)
            {
                if (!parent.Expand)
                {
                    return false;
                }
            }

            var textBounds = item.Rect("Text", false);
            var dpiScale = _tree.ScreenDpi / 96f;
            var padding = (int)Math.Ceiling(4f * dpiScale);
            var rightEdge = _tree.ClientSize.Width - (int)Math.Ceiling(18f * dpiScale);
            var left = Math.Max(0, textBounds.Left - padding);
            var height = Math.Max(textBounds.Height + padding * 2, (int)Math.Ceiling(28f * dpiScale));
            var top = textBounds.Top - (height - textBounds.Height) / 2;
            if (textBounds.Width <= 0 || textBounds.Height <= 0 ||
                rightEdge - left < 40f * dpiScale ||
                textBounds.Top < 0 || textBounds.Bottom > _tree.ClientSize.Height)
            {
                return false;
            }

            // The input spans from just left of the text to the right edge minus an 18-pixel
            // scaled margin. Its top is clamped so the whole input stays within the tree's height.
            var bounds = new Rectangle(
                left,
                Math.Clamp(top, 0, Math.Max(0, _tree.Height - height)),
                rightEdge - left,
                height);
            // This runs on every tree paint, so bounds are set only when they change, which avoids
            // extra layout work on each repaint.
            if (titleInput.Bounds != bounds)
            {
                titleInput.Bounds = bounds;
            }

            return true;
        }

        /// <summary>
        /// Hooked to the tree's Paint and SizeChanged events and to its scroll bars, so the input
        /// follows scrolling and closes once its item is no longer placeable.
        /// </summary>
        private void UpdateTitleInputPosition(object? sender, EventArgs e)
        {
            if (_titleNode is not null && !PositionTitleInput())
            {
                CloseTitleEditor();
            }
        }

        /// <summary>
        /// A save with blank trimmed text keeps the editor open and selects the text again.
        /// Otherwise the _title fields are cleared before anything else, so calls made again during
        /// the close, such as from LostFocus when the input hides or from RebuildTree inside
        /// SaveAndRefresh, return at once.
        /// </summary>
        private void CloseTitleEditor(bool save = false, bool focusTree = false)
        {
            if (_titleNode is null)
            {
                return;
            }

            var newTitle = (titleInput.Text ?? string.Empty).Trim();
            if (save && newTitle.Length == 0)
            {
                titleInput.Focus();
                titleInput.SelectAll();
                return;
            }

            var document = _titleDocument;
            var node = _titleNode;
            var session = _titleSession;
            _titleNode = null;
            _titleItem = null;
            _titleDocument = null;
            _titleSession = null;
            Application.RemoveMessageFilter(this);
            try
            {
                titleInput.Visible = false;
                // The title is applied only when the control is alive, the same document is
                // loaded, the node is still in it, and the text differs from what the tree shows.
                // A ReportTitle node is also switched to the Text editor kind.
                if (save && !IsDisposed && ReferenceEquals(_document, document) &&
                    document!.Sections.Contains(node!) &&
                    newTitle != GetTreeText(node!))
                {
                    node!.DisplayName = newTitle;
                    if (node.Type == SectionNodeType.ReportTitle)
                    {
                        node.EditorKind = SectionEditorKind.Text;
                    }
                    SaveAndRefresh(node.Id);
                }
                if (focusTree && !IsDisposed && !Disposing)
                {
                    _tree.Focus();
                }
            }
            finally
            {
                session?.Dispose();
            }
        }

        /// <summary>
        /// Suppressing the key press stops the input from also handling Enter or Escape as ordinary
        /// typed keys.
        /// </summary>
        private void TitleInput_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.KeyData is not (Keys.Enter or Keys.Escape))
            {
                return;
            }

            e.SuppressKeyPress = true;
            CloseTitleEditor(e.KeyData == Keys.Enter, true);
        }

        /// <summary>
        /// While editing, Enter and Escape are caught here, before normal key routing, so they
        /// close the editor instead of reaching other handlers on the form.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData)
        {
            if (_titleNode is not null && keyData is Keys.Enter or Keys.Escape)
            {
                CloseTitleEditor(keyData == Keys.Enter, true);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Sees every message on the UI thread while an edit is open. A button press on any window
        /// other than the input or a control inside it closes the editor without saving. Returning
        /// false lets the press continue to its target.
        /// </summary>
        bool IMessageFilter.PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            var editing = _titleNode is not null && m.Msg is
                WmNcLButtonDown or WmNcRButtonDown or WmNcMButtonDown or WmNcXButtonDown or
                WmLButtonDown or WmRButtonDown or WmMButtonDown or WmXButtonDown;
            if (editing)
            {
                var source = Control.FromChildHandle(m.HWnd);
                if (!ReferenceEquals(source, titleInput) &&
                    (source is null || !titleInput.Contains(source)))
                {
                    CloseTitleEditor();
                }
            }

            return false;
        }
    }
}

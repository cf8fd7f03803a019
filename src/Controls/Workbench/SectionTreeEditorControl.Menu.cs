/*
 * Builds and shows the right-click menu for tree nodes. BuildNodeMenu turns a node's kind into a
 * list of localized items, and each item carries its command as an Action in its Tag.
 * ShowWorkbenchMenu opens an AntdUI context menu and holds the chosen Action until the menu has
 * both reported the selection and closed. It then runs the Action on the UI message queue, but
 * only if the same document is still loaded and the target node still exists. _activeMenu tracks
 * the single open menu, so opening a new one closes the previous one.
 */
using System.Drawing;
using System.Windows.Forms;
using AntdUI;
using CallaRio.Localization;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Controls.Workbench
{
    public partial class SectionTreeEditorControl
    {
        /// <summary>
        /// The menu form currently open, or null. It is closed before another menu opens, and
        /// OnClose clears it only while it still refers to the same form, so a late close of an
        /// older menu does not clear a newer one.
        /// </summary>
        private Form? _activeMenu;

        /// <summary>
        /// Item visibility comes from flags computed once per node. Example: a PageSettings node
        /// gets Edit, Rename and Edit date only. A Header gets Rename, Edit date, the two logo
        /// items, which are enabled only when HasHeaderLogo is true, and Delete, but no Edit and no
        /// move items.
        /// </summary>
        private IContextMenuStripItem[] BuildNodeMenu(ReportSectionNode node)
        {
            var items = new List<IContextMenuStripItem>();
            var systemNode = IsSystemNode(node);
            var dataProjectionChild = IsDataProjectionChild(node);
            var header = node.Type == SectionNodeType.Header;
            var container = !systemNode && ReportWorkbenchCatalog.IsContainer(node.Type);
            var pageSettingsNode = node.Type == SectionNodeType.PageSettings;
            var reportTitleNode = node.Type == SectionNodeType.ReportTitle;
            var footerNode = node.Type == SectionNodeType.Footer;

            // ID is the localization key and Tag is the Action that ShowWorkbenchMenu's selectItem
            // later runs. Disabled items are ignored there even if clicked.
            void item(string key, Action action, bool enabled = true, bool check = false)
                => items.Add(new ContextMenuStripItem(LocalizationProvider.T(key))
                {
                    ID = key,
                    Tag = action,
                    Enabled = enabled,
                    Checked = check,
                });

            // Adds a divider only after at least one item and never after another divider, so the
            // menu never starts with a divider or shows two in a row.
            void separator()
            {
                if (items.Count > 0 && items[^1] is not ContextMenuStripItemDivider)
                {
                    items.Add(new ContextMenuStripItemDivider());
                }
            }

            // Edit is offered for ordinary non-projection nodes and for three system kinds. Root
            // and Header never get it from this menu.
            if (!header && ((!systemNode && !dataProjectionChild) || pageSettingsNode || reportTitleNode || footerNode))
            {
                item("CommonEdit", EditSelected);
            }
            if (node.Type != SectionNodeType.Root && !dataProjectionChild)
            {
                item("SectionRename", RenameSelected);
            }
            if (node.Type == SectionNodeType.DetailTable)
            {
                item("SectionToggleHeader", ToggleHeaderDisplayFromMenu);
            }
            if (pageSettingsNode || header)
            {
                item("SectionEditDate", EditReportTimeFromMenu);
            }
            if (header)
            {
                var hasLogo = HasHeaderLogo(node);
                item("HeaderLogoVisibility", ToggleHeaderLogoVisible, hasLogo, ReadHeaderLogoVisible(node));
                item("HeaderDeleteLogo", DeleteHeaderLogo, hasLogo);
            }
            // CanDeleteNode lets Header through among the system kinds, so Header shows Delete
            // while Root, PageSettings, Footer and ReportTitle do not.
            if (CanDeleteNode(node))
            {
                item("CommonDelete", () => DeleteSelected());
            }
            if (!header)
            {
                if (container)
                {
                    separator();
                }
                if (container)
                {
                    item("SectionTitleVisibility", ToggleSelectedTitleVisible, check: node.TitleVisible);
                }
                if (container || footerNode || reportTitleNode)
                {
                    item("SectionContentVisibility", ToggleSelectedContentVisible, check: node.Visible);
                }
                // Only non-system nodes can be reordered. For data projection children the move
                // items follow without a divider.
                if (!systemNode)
                {
                    if (!dataProjectionChild)
                    {
                        separator();
                    }
                    item("CommonMoveUp", () => MoveSelected(-1));
                    item("CommonMoveDown", () => MoveSelected(1));
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Nothing opens without a selection and a loaded document. selectTarget is true so that,
        /// when the action runs, the node is selected again if the selection moved while the menu
        /// was open.
        /// </summary>
        private void ShowNodeMenu(Point screenLocation)
        {
            var selected = SelectedNode;
            if (selected is null || _document is null)
            {
                return;
            }

            ShowWorkbenchMenu(BuildNodeMenu(selected), screenLocation, selected, selectTarget: true);
        }

        private void ShowWorkbenchMenu(
            IContextMenuStripItem[] items,
            Point location,
            ReportSectionNode? target,
            bool selectTarget)
        {
            if (_document is null || items.Length == 0)
            {
                return;
            }

            _activeMenu?.Close();
            var document = _document;
            Form? menu = null;
            Action? pendingAction = null;
            bool menuClosed = false;
            bool actionQueued = false;

            // Runs the chosen action at most once, and only after both the selection and the close
            // have happened, in whichever order they arrive. actionQueued blocks the second
            // caller. BeginInvoke defers the action until the menu's own event handling has
            // finished.
            void runPendingAction()
            {
                if (!menuClosed || pendingAction is null || actionQueued || IsDisposed || !IsHandleCreated)
                {
                    return;
                }

                actionQueued = true;
                var action = pendingAction;
                BeginInvoke(new Action(() =>
                {
                    // The action is dropped if the control was disposed, another document was
                    // loaded, or the target node was removed while the menu was open.
                    if (IsDisposed || !ReferenceEquals(_document, document) ||
                        target != null && !document.Sections.Contains(target))
                    {
                        return;
                    }

                    if (selectTarget && target != null && !ReferenceEquals(SelectedNode, target))
                    {
                        _tree.SelectID(target.Id, true);
                    }

                    action();
                }));
            }

            void selectItem(IContextMenuStrip item)
            {
                if (item is not ContextMenuStripItem { Enabled: true, Tag: Action action })
                {
                    return;
                }

                // Only the first selected item counts. Later selections before the close do not
                // replace it.
                if (pendingAction is null)
                {
                    pendingAction = action;
                }

                runPendingAction();
            }

            // OnClose marks the menu as closed and then tries runPendingAction, so a selection
            // that was reported earlier waits for this point.
            var config = new AntdUI.ContextMenuStrip.Config(_tree, selectItem, items, 6)
            {
                Location = location,
                ColorScheme = TAMode.Auto,
                CallSleep = 0,
                OnClose = () =>
                {
                    menuClosed = true;
                    if (ReferenceEquals(_activeMenu, menu))
                    {
                        _activeMenu = null;
                    }

                    runPendingAction();
                },
            };

            // menu is assigned only after open returns. OnClose compares _activeMenu with this
            // captured variable to decide whether to clear the field.
            menu = AntdUI.ContextMenuStrip.open(config);
            _activeMenu = menu;
        }
    }
}

/*
 * Keeps every item in Items and shows it in the left or right ListBox according to its IsTarget
 * flag, while _targetOrder fixes the right-hand order. Buttons, double clicks, the search boxes,
 * dragging and the up/down methods change IsTarget or _targetOrder and then call Reload, which
 * reconciles _targetOrder with Items and refills both lists. Callers fill Items, call Reload to
 * show them, and read the outcome with GetTargetItems.
 */
namespace CallaRio.Controls.Selection;

/// <summary>
/// One entry of a <see cref="Transfer"/>; Value is the key handed back to the caller.
/// </summary>
public class TransferItem
{
    public TransferItem(string text, object value)
    {
        Text = text;
        Value = value;
    }

    public string Text { get; set; }

    public object Value { get; set; }

    public string? ID { get; set; }

    public string? Name { get; set; }

    public object? Tag { get; set; }

    public string? LocalizationText { get; set; }

    public bool Enabled { get; set; } = true;

    public bool Visible { get; set; } = true;

    /// <summary>
    /// True while the item stands in the right (target) list.
    /// </summary>
    public bool IsTarget { get; set; }

    public bool Selected { get; set; }

    /// <summary>
    /// This text is both what the ListBox shows and what the search boxes match against, so a
    /// localized text replaces Text in both places.
    /// </summary>
    public override string ToString() => string.IsNullOrWhiteSpace(LocalizationText) ? Text : LocalizationText!;
}

/// <summary>
/// A two-list picker: items move between the source list (left) and the target list (right) with
/// the arrow buttons or a double click; the target list keeps the order the user gives it.
/// </summary>
public class Transfer : UserControl
{
    /// <summary>
    /// Right-list items in display order; it can lag behind Items until Reload prunes and extends
    /// it.
    /// </summary>
    private readonly List<TransferItem> _targetOrder = new();
    private readonly ListBox _sourceList = new() { Dock = DockStyle.Fill, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };
    private readonly ListBox _targetList = new() { Dock = DockStyle.Fill, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };
    private readonly System.Windows.Forms.Label _sourceTitle = new() { Dock = DockStyle.Top, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
    private readonly System.Windows.Forms.Label _targetTitle = new() { Dock = DockStyle.Top, Height = 22, TextAlign = ContentAlignment.MiddleLeft };
    private readonly TextBox _sourceSearch = new() { Dock = DockStyle.Top };
    private readonly TextBox _targetSearch = new() { Dock = DockStyle.Top };
    private readonly ToolTip _toolTip = new();
    /// <summary>
    /// The target-list row pressed when a drag began, or -1 when no drag is pending.
    /// </summary>
    private int _dragIndex = -1;

    public Transfer()
    {
        var toTarget = new System.Windows.Forms.Button { Text = ">", Width = 40, Height = 30, Anchor = AnchorStyles.None };
        var toSource = new System.Windows.Forms.Button { Text = "<", Width = 40, Height = 30, Anchor = AnchorStyles.None };
        var buttons = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(4, 120, 4, 0) };
        buttons.Controls.Add(toTarget);
        buttons.Controls.Add(toSource);
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 56));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        layout.Controls.Add(Side(_sourceList, _sourceSearch, _sourceTitle), 0, 0);
        layout.Controls.Add(buttons, 1, 0);
        layout.Controls.Add(Side(_targetList, _targetSearch, _targetTitle), 2, 0);
        Controls.Add(layout);

        toTarget.Click += (_, _) => Move(_sourceList, toTarget: true);
        toSource.Click += (_, _) => Move(_targetList, toTarget: false);
        _sourceList.DoubleClick += (_, _) => Move(_sourceList, toTarget: true);
        _targetList.DoubleClick += (_, _) => Move(_targetList, toTarget: false);
        _sourceSearch.TextChanged += (_, _) => Reload();
        _targetSearch.TextChanged += (_, _) => Reload();
        // Dragging starts only with DragSort on and no target filter, because DropDragged treats
        // list indices as positions in _targetOrder, and the two only line up while the list is
        // unfiltered.
        _targetList.MouseDown += (_, e) => _dragIndex = DragSort && string.IsNullOrEmpty(_targetSearch.Text) ? _targetList.IndexFromPoint(e.Location) : -1;
        // Every mouse release ends the gesture; a plain click drops onto its own row, which
        // DropDragged ignores.
        _targetList.MouseUp += (_, e) => DropDragged(_targetList.IndexFromPoint(e.Location));
    }

    public List<TransferItem> Items { get; } = new();

    public string SourceTitle { get => _sourceTitle.Text; set => _sourceTitle.Text = value; }

    public string TargetTitle { get => _targetTitle.Text; set => _targetTitle.Text = value; }

    public string SearchPlaceholderSource { get => _toolTip.GetToolTip(_sourceSearch); set => _toolTip.SetToolTip(_sourceSearch, value); }

    public string SearchPlaceholderTarget { get => _toolTip.GetToolTip(_targetSearch); set => _toolTip.SetToolTip(_targetSearch, value); }

    public bool ShowSearch
    {
        get => _sourceSearch.Visible;
        set => _sourceSearch.Visible = _targetSearch.Visible = value;
    }

    /// <summary>
    /// The target list can be reordered by dragging an item onto another position.
    /// </summary>
    public bool DragSort { get; set; }

    /// <summary>
    /// Items moved to the target list go to its end; otherwise they take their place in Items order.
    /// </summary>
    public bool ChangeToBottom { get; set; }

    /// <summary>
    /// Shows Items again: those marked IsTarget on the right, in the order they were given or moved.
    /// </summary>
    public void Reload()
    {
        // Drops entries moved back to the source or removed from Items, so the order holds only
        // current targets.
        _targetOrder.RemoveAll(item => !item.IsTarget || !Items.Contains(item));
        // Targets not yet ordered, such as items marked IsTarget before the first Reload, are
        // appended in Items order.
        _targetOrder.AddRange(Items.Where(item => item.IsTarget && !_targetOrder.Contains(item)));
        Fill(_sourceList, Items.Where(item => !item.IsTarget), _sourceSearch.Text);
        Fill(_targetList, _targetOrder, _targetSearch.Text);
    }

    public List<TransferItem> GetTargetItems() => _targetOrder.ToList();

    public void MoveTargetSelectionUp() => MoveTargetSelection(-1);

    public void MoveTargetSelectionDown() => MoveTargetSelection(1);

    private static Control Side(ListBox list, TextBox search, System.Windows.Forms.Label title)
    {
        var panel = new System.Windows.Forms.Panel { Dock = DockStyle.Fill };
        panel.Controls.Add(list);
        panel.Controls.Add(search);
        panel.Controls.Add(title);
        return panel;
    }

    private static void Fill(ListBox list, IEnumerable<TransferItem> items, string filter)
    {
        list.BeginUpdate();
        list.Items.Clear();
        // Hidden items never show. A blank filter shows everything; otherwise the trimmed filter
        // is matched as a case-insensitive substring in the current culture, so "ab " finds "Tab".
        foreach (var item in items.Where(i => i.Visible && (string.IsNullOrWhiteSpace(filter) || i.ToString().IndexOf(filter.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0)))
        {
            list.Items.Add(item);
        }

        list.EndUpdate();
    }

    private void Move(ListBox list, bool toTarget)
    {
        // Disabled items stay where they are even when selected.
        var moved = list.SelectedItems.Cast<TransferItem>().Where(item => item.Enabled).ToList();
        foreach (var item in moved)
        {
            item.IsTarget = toTarget;
            _targetOrder.Remove(item);
            if (toTarget && ChangeToBottom)
            {
                _targetOrder.Add(item);
            }
        }

        // Without ChangeToBottom the whole order is discarded, so Reload rebuilds it from Items
        // and the right list returns to Items order, which also drops any earlier reordering.
        if (toTarget && !ChangeToBottom)
        {
            _targetOrder.Clear();
        }

        Reload();
    }

    private void MoveTargetSelection(int step)
    {
        var selected = _targetList.SelectedItems.Cast<TransferItem>().ToList();
        if (selected.Count != 1)
        {
            return;
        }

        var index = _targetOrder.IndexOf(selected[0]);
        var newIndex = index + step;
        // Stops at either end. With three items, moving the first up gives -1 and moving the last
        // down gives 3, so nothing changes.
        if (index < 0 || newIndex < 0 || newIndex >= _targetOrder.Count)
        {
            return;
        }

        _targetOrder.RemoveAt(index);
        _targetOrder.Insert(newIndex, selected[0]);
        Reload();
        // Reload refilled the ListBox and lost the selection, so the moved item is selected again,
        // which lets repeated moves continue.
        _targetList.ClearSelected();
        _targetList.SelectedItem = selected[0];
    }

    private void DropDragged(int dropIndex)
    {
        var from = _dragIndex;
        _dragIndex = -1;
        // IndexFromPoint gives -1 when the pointer is off any item. Example: with order A, B, C,
        // dragging from 0 to 2 removes A to leave B, C, then inserts it at 2 to give B, C, A.
        if (from < 0 || dropIndex < 0 || from == dropIndex || from >= _targetOrder.Count || dropIndex >= _targetOrder.Count)
        {
            return;
        }

        var item = _targetOrder[from];
        _targetOrder.RemoveAt(from);
        _targetOrder.Insert(dropIndex, item);
        Reload();
        _targetList.SelectedItem = item;
    }
}

// Stand-in for the AntdUI library, written for this project: only the members CallaRio calls.
// An owner-drawn tree of TreeItems.
namespace AntdUI;

public class TreeItem
{
    private bool _visible = true, _expand;
    private string _text, _subTitle;
    internal Tree? Tree;
    internal int Depth;
    internal Rectangle RowBounds, TextBounds;

    public TreeItem()
    {
        Sub.Added = item => { item.ParentItem = this; item.Tree = null; };
        Sub.Changed = () => Owner?.Changed();
    }

    public object Tag { get; set; }
    public string ID { get; set; }
    public string Name { get; set; }
    public string Text { get => _text; set { _text = value; Owner?.Changed(); } }
    public string SubTitle { get => _subTitle; set { _subTitle = value; Owner?.Changed(); } }
    public bool Visible { get => _visible; set { _visible = value; Owner?.Changed(); } }
    public bool Expand { get => _expand; set { _expand = value; Owner?.Changed(); } }
    public bool Enabled { get; set; } = true;
    public Color? Back { get; set; }
    public TreeItem ParentItem { get; internal set; }
    public ItemList<TreeItem> Sub { get; } = new();

    internal Tree? Owner => ParentItem != null ? ParentItem.Owner : Tree;

    /// <summary>
    /// Bounds in the tree's client coordinates (following the scroll position): "Text" = the text,
    /// any other key = the whole row. Empty while the item is not shown.
    /// </summary>
    public Rectangle Rect(string key, bool b)
    {
        var tree = Owner;
        if (tree == null) return Rectangle.Empty;
        tree.EnsureLayout();
        var r = key == "Text" ? TextBounds : RowBounds;
        if (!r.IsEmpty) r.Offset(0, -tree.ScrollY);
        return r;
    }
}

/// <summary>Scroll notifications of the Tree (it scrolls vertically only).</summary>
public class TreeScrollBar
{
#pragma warning disable CS0067
    public event EventHandler ValueXChanged;
#pragma warning restore CS0067
    public event EventHandler ValueYChanged;

    internal void RaiseY(object sender) => ValueYChanged?.Invoke(sender, EventArgs.Empty);
}

/// <summary>
/// Shows Items nested by Sub (collapsed when Expand is false, hidden when Visible is false). A left
/// press selects an item (SelectChanged), a press on the arrow toggles it, a double click raises
/// NodeMouseDoubleClick.
/// </summary>
public class Tree : Control
{
    private readonly VScrollBar _bar = new() { Visible = false };
    private readonly List<TreeItem> _shown = new();
    private bool _dirty = true;
    private TreeItem _selected, _hover;
    private bool _empty;
    private string _emptyText;

    public Tree()
    {
        SetStyle(Style.Paint | ControlStyles.Selectable, true);
        BackColor = Color.White;
        Items.Added = item => { item.ParentItem = null; item.Tree = this; };
        Items.Changed = Changed;
        _bar.ValueChanged += (_, _) => { Invalidate(); ScrollBar.RaiseY(this); };
        Controls.Add(_bar);
    }

    public Color BackActive { get; set; } = Color.FromArgb(230, 244, 255);
    public Color BackHover { get; set; } = Color.FromArgb(10, 0, 0, 0);
    public Color ForeActive { get; set; } = Style.Primary;
    public bool BlockNode { get; set; }
    public bool Checkable { get; set; }
    public bool Multiple { get; set; }
    public bool Round { get; set; }
    public int GapIndent { get; set; } = 12;
    public bool Empty { get => _empty; set { _empty = value; Invalidate(); } }
    public string EmptyText { get => _emptyText; set { _emptyText = value; Invalidate(); } }
    public ItemList<TreeItem> Items { get; } = new();
    public TreeScrollBar ScrollBar { get; } = new();

    public TreeItem SelectItem { get { EnsureLayout(); return _selected; } }

    public event EventHandler SelectChanged;
    public event EventHandler NodeMouseDoubleClick;

    internal int ScrollY => _bar.Visible ? _bar.Value : 0;
    private int RowHeight => Font.Height + 14;

    private static IEnumerable<TreeItem> Walk(IEnumerable<TreeItem> items)
    {
        foreach (var item in items)
        {
            yield return item;
            foreach (var sub in Walk(item.Sub)) yield return sub;
        }
    }

    internal void Changed() { _dirty = true; Invalidate(); }

    internal void EnsureLayout()
    {
        if (!_dirty) return;
        _dirty = false;
        _shown.Clear();
        foreach (var item in Walk(Items)) item.RowBounds = item.TextBounds = Rectangle.Empty;
        int y = 0;
        void Place(IEnumerable<TreeItem> items, int depth)
        {
            foreach (var item in items.Where(x => x.Visible))
            {
                item.Depth = depth;
                int h = string.IsNullOrEmpty(item.SubTitle) ? RowHeight : RowHeight + Font.Height;
                item.RowBounds = new Rectangle(0, y, 0, h);
                int x = 4 + depth * GapIndent + 18;
                item.TextBounds = new Rectangle(x, y + (RowHeight - Font.Height) / 2, TextRenderer.MeasureText(item.Text ?? "", Font).Width, Font.Height);
                _shown.Add(item);
                y += h;
                if (item.Expand) Place(item.Sub, depth + 1);
            }
        }
        Place(Items, 0);
        if (_selected != null && !Walk(Items).Contains(_selected)) _selected = null;
        if (_hover != null && !_shown.Contains(_hover)) _hover = null;
        bool bar = y > ClientSize.Height;
        int width = ClientSize.Width - (bar ? _bar.Width : 0);
        foreach (var item in _shown) item.RowBounds.Width = width;
        _bar.SetBounds(ClientSize.Width - _bar.Width, 0, _bar.Width, ClientSize.Height);
        _bar.Visible = bar;
        if (bar)
        {
            _bar.Maximum = y;
            _bar.LargeChange = Math.Max(1, ClientSize.Height);
            _bar.SmallChange = RowHeight;
            _bar.Value = Math.Min(_bar.Value, Math.Max(0, y - ClientSize.Height + 1));
        }
        else _bar.Value = 0;
    }

    public void SelectID(string id, bool focus)
    {
        var item = Walk(Items).FirstOrDefault(x => x.ID == id);
        if (item == null) return;
        if (focus) Focus(item, 0, false);
        Select(item);
    }

    /// <summary>Scrolls the item into view (expanding its parents).</summary>
    public void Focus(TreeItem item, int gap, bool b)
    {
        for (var p = item.ParentItem; p != null; p = p.ParentItem) if (!p.Expand) p.Expand = true;
        EnsureLayout();
        if (!_bar.Visible || item.RowBounds.IsEmpty) return;
        int max = Math.Max(0, _bar.Maximum - _bar.LargeChange + 1);
        if (item.RowBounds.Top - gap < _bar.Value) _bar.Value = Math.Max(0, item.RowBounds.Top - gap);
        else if (item.RowBounds.Bottom + gap > _bar.Value + ClientSize.Height) _bar.Value = Math.Min(max, item.RowBounds.Bottom + gap - ClientSize.Height);
    }

    public void ExpandAll(bool value)
    {
        foreach (var item in Walk(Items)) item.Expand = value;
    }

    private void Select(TreeItem item)
    {
        EnsureLayout();
        if (ReferenceEquals(_selected, item)) return;
        _selected = item;
        Invalidate();
        SelectChanged?.Invoke(this, EventArgs.Empty);
    }

    private TreeItem HitItem(Point p)
    {
        EnsureLayout();
        p.Offset(0, ScrollY);
        return _shown.FirstOrDefault(x => x.RowBounds.Contains(p));
    }

    private bool OnArrow(TreeItem item, Point p) => item.Sub.Any(x => x.Visible) && p.X >= 4 + item.Depth * GapIndent && p.X < item.TextBounds.X;

    protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); Changed(); }
    protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); Changed(); }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        Focus();
        var item = HitItem(e.Location);
        if (item != null && e.Button == MouseButtons.Left)
        {
            if (OnArrow(item, e.Location)) item.Expand = !item.Expand;
            else if (item.Enabled) Select(item);
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        var item = HitItem(e.Location);
        if (item != null && e.Button == MouseButtons.Left && !OnArrow(item, e.Location)) NodeMouseDoubleClick?.Invoke(this, e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        var item = HitItem(e.Location);
        if (!ReferenceEquals(item, _hover)) { _hover = item; Invalidate(); }
        base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e) { _hover = null; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if (!_bar.Visible) return;
        int max = Math.Max(0, _bar.Maximum - _bar.LargeChange + 1);
        _bar.Value = Math.Max(0, Math.Min(max, _bar.Value - e.Delta / 120 * 3 * RowHeight));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        EnsureLayout();
        var g = e.Graphics;
        if (_shown.Count == 0)
        {
            if (_empty && !string.IsNullOrEmpty(_emptyText))
                TextRenderer.DrawText(g, _emptyText, Font, ClientRectangle, Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            base.OnPaint(e);
            return;
        }
        int scroll = ScrollY;
        foreach (var item in _shown)
        {
            var row = item.RowBounds;
            row.Offset(0, -scroll);
            if (row.Bottom < 0 || row.Top > Height) continue;
            var block = Rectangle.Inflate(row, -2, -1);
            int radius = Round ? 6 : 0;
            bool selected = ReferenceEquals(item, _selected);
            if (selected) Style.FillRound(g, BackActive, block, radius);
            else if (ReferenceEquals(item, _hover)) Style.FillRound(g, BackHover, block, radius);
            if (item.Back is Color back) Style.FillRound(g, back, block, radius);
            var text = item.TextBounds;
            text.Offset(0, -scroll);
            if (item.Sub.Any(x => x.Visible))
            {
                int cx = 4 + item.Depth * GapIndent + 7, cy = text.Y + text.Height / 2;
                using var arrow = new SolidBrush(Style.TextSecondary);
                g.FillPolygon(arrow, item.Expand
                    ? new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 3) }
                    : new[] { new Point(cx - 2, cy - 4), new Point(cx + 3, cy), new Point(cx - 2, cy + 4) });
            }
            var fore = !item.Enabled ? Color.Gray : selected ? ForeActive : ForeColor;
            const TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding;
            TextRenderer.DrawText(g, item.Text, Font, new Rectangle(text.X, text.Y, Math.Max(0, row.Width - text.X - 4), text.Height), fore, flags);
            if (!string.IsNullOrEmpty(item.SubTitle))
                TextRenderer.DrawText(g, item.SubTitle, Font, new Rectangle(text.X, text.Bottom + 2, Math.Max(0, row.Width - text.X - 4), Font.Height), Style.TextSecondary, flags);
        }
        base.OnPaint(e);
    }
}

// Stand-in for the AntdUI library, written for this project: only the members CallaRio calls.
// An owner-drawn, read-only table of a DataTable's rows.
using System.Data;
using System.Globalization;

namespace AntdUI;

/// <summary>A table column: key = data column name, title = header text.</summary>
public class Column
{
    public Column(string key, string title)
    {
        Key = key;
        Title = title;
    }

    internal string Key { get; }
    internal string Title { get; }
    internal int MinWidth { get; private set; }
    internal bool Ellipsis { get; private set; }
    internal bool Fixed { get; private set; }
    internal ColumnAlign Align { get; private set; }

    /// <summary>
    /// When set, the cell shows what it returns for (value, record, row index) instead of the value:
    /// an ICell is drawn with its Paint, anything else as its ToString().
    /// </summary>
    public Func<object?, object, int, object?>? Render { get; set; }

    public Column SetMinWidth(string width)
    {
        MinWidth = int.TryParse(width?.Replace("px", ""), out var w) ? w : 0;
        return this;
    }

    public Column SetEllipsis(bool value) { Ellipsis = value; return this; }
    public Column SetAlign(ColumnAlign align) { Align = align; return this; }
    public Column SetFixed(bool value) { Fixed = value; return this; }
}

/// <summary>A cell object a Column.Render callback may return; the table calls Paint with the cell's bounds.</summary>
public abstract class ICell
{
    public abstract void Paint(Graphics g, Rectangle rect);
}

/// <summary>The drawing surface handed to RowPaint handlers.</summary>
public class Canvas
{
    private readonly Graphics _g;

    internal Canvas(Graphics g) => _g = g;

    public void Fill(Color color, Rectangle rect)
    {
        using var brush = new SolidBrush(color);
        _g.FillRectangle(brush, rect);
    }
}

public class TablePaintRowEventArgs : EventArgs
{
    internal TablePaintRowEventArgs(Canvas g, Rectangle rect, int rowIndex)
    {
        this.g = g;
        Rect = rect;
        RowIndex = rowIndex;
    }

    public Canvas g { get; }
    public Rectangle Rect { get; }
    public int RowIndex { get; }
}

public class TablePaintEventArgs : EventArgs { }

public class TableSetRowStyleEventArgs : EventArgs { }

/// <summary>
/// Shows the rows of DataSource (a DataTable or DataView; other lists are read by property name) under
/// Columns (all data columns when Columns is empty), with EmptyText when there are no rows. Fixed
/// columns stay put when scrolling sideways. RowPaint is raised for each painted row after its
/// background, CellPaint after each cell.
/// </summary>
public class Table : Control
{
    private readonly VScrollBar _vBar = new() { Visible = false };
    private readonly HScrollBar _hBar = new() { Visible = false };
    private object _source;
    private DataView _view;
    private List<object> _rows = new();
    private List<Column> _cols = new();
    private int[] _widths = new int[0];
    private string _emptyText;
    private bool _dirty = true;

    public delegate void CellPaintEventHandler(object sender, TablePaintEventArgs e);

    public delegate void CellPaintRowEventHandler(object sender, TablePaintRowEventArgs e);

    public class CellStyleInfo { }

    public Table()
    {
        SetStyle(Style.Paint | ControlStyles.Selectable, true);
        BackColor = Color.White;
        Columns.Changed = Changed;
        _vBar.ValueChanged += (_, _) => Invalidate();
        _hBar.ValueChanged += (_, _) => Invalidate();
        Controls.Add(_vBar);
        Controls.Add(_hBar);
    }

    public ItemList<Column> Columns { get; } = new();
    public ColumnsMode AutoSizeColumnsMode { get; set; }
    public float BorderCellWidth { get; set; } = 1;
    public bool? CellImpactHeight { get; set; }
    public string EmptyText { get => _emptyText; set { _emptyText = value; Invalidate(); } }
    public int? Gap { get; set; }
    public int Radius { get; set; }

    public event CellPaintRowEventHandler RowPaint;
    public event CellPaintEventHandler CellPaint;

    public object DataSource
    {
        get => _source;
        set
        {
            if (_view != null) _view.ListChanged -= OnListChanged;
            _source = value;
            _view = value as DataView ?? (value as DataTable)?.DefaultView;
            if (_view != null) _view.ListChanged += OnListChanged;
            Changed();
        }
    }

    private int Pad => Gap ?? 12;
    private int RowHeight => Font.Height + Pad;

    private void OnListChanged(object sender, EventArgs e)
    {
        if (!InvokeRequired) Changed();
        else if (IsHandleCreated) BeginInvoke(new Action(Changed));
    }

    /// <summary>Rows, columns and widths are worked out again at the next paint.</summary>
    private void Changed()
    {
        _dirty = true;
        Invalidate();
    }

    private static object GetValue(object record, string key)
    {
        var row = record is DataRowView view ? view.Row : record as DataRow;
        if (row != null) return row.Table.Columns.Contains(key) && row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached ? row[key] : null;
        return record?.GetType().GetProperty(key)?.GetValue(record, null);
    }

    private static string Format(object value) => value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);

    private void Reload()
    {
        _dirty = false;
        _rows = _view != null ? _view.Cast<object>().ToList()
            : _source is System.Collections.IEnumerable list && _source is not string ? list.Cast<object>().ToList() : new List<object>();
        _cols = Columns.Count > 0 || _view == null ? Columns.ToList()
            : _view.Table.Columns.Cast<DataColumn>().Select(c => new Column(c.ColumnName, c.Caption)).ToList();
        _widths = _cols.Select(c =>
        {
            int w = TextRenderer.MeasureText(c.Title ?? "", Font).Width;
            foreach (var record in _rows.Take(200))
                if (c.Render == null) w = Math.Max(w, TextRenderer.MeasureText(Format(GetValue(record, c.Key)), Font).Width);
            return Math.Max(c.MinWidth, Math.Min(w, 320) + 2 * Pad);
        }).ToArray();
        UpdateBars();
    }

    /// <summary>Shows the scroll bars the content needs.</summary>
    private void UpdateBars()
    {
        int total = _widths.Sum(), content = (_rows.Count + 1) * RowHeight;
        bool v = content > ClientSize.Height;
        bool h = total > ClientSize.Width - (v ? _vBar.Width : 0);
        v = content > ClientSize.Height - (h ? _hBar.Height : 0);
        int viewW = Math.Max(0, ClientSize.Width - (v ? _vBar.Width : 0)), viewH = Math.Max(0, ClientSize.Height - (h ? _hBar.Height : 0));
        _vBar.SetBounds(ClientSize.Width - _vBar.Width, 0, _vBar.Width, viewH);
        _hBar.SetBounds(0, ClientSize.Height - _hBar.Height, viewW, _hBar.Height);
        Setup(_vBar, v, content, viewH);
        Setup(_hBar, h, total, viewW);
    }

    private static void Setup(ScrollBar bar, bool show, int content, int view)
    {
        bar.Visible = show;
        if (!show) { bar.Value = 0; return; }
        bar.Maximum = content;
        bar.LargeChange = Math.Max(1, view);
        bar.SmallChange = 20;
        bar.Value = Math.Min(bar.Value, Math.Max(0, content - view + 1));
    }

    protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); UpdateBars(); }
    protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); Changed(); }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if (!_vBar.Visible) return;
        int max = Math.Max(0, _vBar.Maximum - _vBar.LargeChange + 1);
        _vBar.Value = Math.Max(0, Math.Min(max, _vBar.Value - e.Delta / 120 * 3 * RowHeight));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (_dirty) Reload();
        var g = e.Graphics;
        int rowH = RowHeight, scrollY = _vBar.Visible ? _vBar.Value : 0, scrollX = _hBar.Visible ? _hBar.Value : 0;
        int viewW = ClientSize.Width - (_vBar.Visible ? _vBar.Width : 0), viewH = ClientSize.Height - (_hBar.Visible ? _hBar.Height : 0);
        var widths = _widths.ToArray();
        int total = widths.Sum();
        if (AutoSizeColumnsMode == ColumnsMode.Fill && total > 0 && total < viewW)
        {
            for (int i = 0; i < widths.Length; i++) widths[i] = _widths[i] * viewW / total;
            widths[widths.Length - 1] += viewW - widths.Sum();
        }
        // Leading fixed columns stay put; the others scroll and are clipped to the right of them.
        int fixedCount = _cols.TakeWhile(c => c.Fixed).Count(), fixedRight = widths.Take(fixedCount).Sum();
        var xs = new int[widths.Length];
        for (int i = 0, x = 0; i < widths.Length; x += widths[i], i++) xs[i] = i < fixedCount ? x : x - scrollX;
        using var line = new Pen(Color.FromArgb(240, 240, 240), Math.Max(1, BorderCellWidth));
        using var headBack = new SolidBrush(Style.Fill);
        var canvas = new Canvas(g);

        int first = scrollY / rowH, last = Math.Min(_rows.Count - 1, (scrollY + viewH) / rowH);
        for (int r = first; r <= last; r++)
        {
            var rowRect = new Rectangle(0, rowH * (r + 1) - scrollY, viewW, rowH);
            g.SetClip(new Rectangle(0, rowH, viewW, viewH - rowH));
            RowPaint?.Invoke(this, new TablePaintRowEventArgs(canvas, rowRect, r));
            for (int c = 0; c < _cols.Count; c++)
            {
                var cell = new Rectangle(xs[c], rowRect.Y, widths[c], rowH);
                g.SetClip(Rectangle.Intersect(new Rectangle(0, rowH, viewW, viewH - rowH), c < fixedCount ? cell
                    : Rectangle.Intersect(cell, new Rectangle(fixedRight, 0, viewW, viewH))));
                object value = GetValue(_rows[r], _cols[c].Key);
                object shown = _cols[c].Render != null ? _cols[c].Render(value, _rows[r], r) : value;
                if (shown is ICell icell) icell.Paint(g, Rectangle.Inflate(cell, -4, -4));
                else TextRenderer.DrawText(g, shown is string s ? s : Format(shown), Font, Rectangle.Inflate(cell, -Pad / 2, 0), ForeColor, CellFlags(_cols[c]));
                if (BorderCellWidth > 0) g.DrawLine(line, cell.Right - 1, cell.Top, cell.Right - 1, cell.Bottom);
                CellPaint?.Invoke(this, new TablePaintEventArgs());
            }
            g.SetClip(new Rectangle(0, rowH, viewW, viewH - rowH));
            g.DrawLine(line, 0, rowRect.Bottom - 1, viewW, rowRect.Bottom - 1);
        }
        g.ResetClip();

        g.FillRectangle(headBack, 0, 0, viewW, rowH);
        using var bold = new Font(Font, FontStyle.Bold);
        for (int c = 0; c < _cols.Count; c++)
        {
            var cell = new Rectangle(xs[c], 0, widths[c], rowH);
            g.SetClip(c < fixedCount ? cell : Rectangle.Intersect(cell, new Rectangle(fixedRight, 0, viewW, rowH)));
            TextRenderer.DrawText(g, _cols[c].Title, bold, Rectangle.Inflate(cell, -Pad / 2, 0), ForeColor, CellFlags(_cols[c]));
        }
        g.ResetClip();
        if (_rows.Count == 0 && !string.IsNullOrEmpty(_emptyText))
        {
            var area = _cols.Count > 0 ? new Rectangle(0, rowH, viewW, Math.Max(rowH, viewH - rowH)) : ClientRectangle;
            TextRenderer.DrawText(g, _emptyText, Font, area, Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }
    }

    private static TextFormatFlags CellFlags(Column c) =>
        TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix | TextFormatFlags.PreserveGraphicsClipping |
        (c.Align == ColumnAlign.Center ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left) |
        (c.Ellipsis ? TextFormatFlags.EndEllipsis : 0);
}

// Stand-in for the AntdUI library, written for this project: only the members CallaRio calls.
// Simple controls, owner-drawn on plain WinForms (Input and Select wrap a TextBox / ComboBox).
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace AntdUI;

public class Button : Control, IButtonControl
{
    /// <summary>
    /// Only these icon names show anything, as a text character in front of Text. AntdUI's Button
    /// draws IconSvg as an SVG image. In this stub, any other name gives no icon.
    /// </summary>
    private static readonly Dictionary<string, string> Glyphs = new()
    {
        ["AlertOutlined"] = "?", ["ArrowDownOutlined"] = "↓", ["ArrowUpOutlined"] = "↑", ["CloudDownloadOutlined"] = "⇩",
        ["DeleteOutlined"] = "✕", ["DownOutlined"] = "▼", ["EditOutlined"] = "✎", ["FileAddOutlined"] = "+",
        ["FileExcelOutlined"] = "X", ["FilePdfOutlined"] = "P", ["FileWordOutlined"] = "W", ["GlobalOutlined"] = "文A",
        ["Html5Outlined"] = "H", ["LineChartOutlined"] = "∿", ["MinusOutlined"] = "−", ["PlusOutlined"] = "+",
        ["RedoOutlined"] = "↻", ["SaveOutlined"] = "S", ["UpOutlined"] = "▲",
    };

    private TTypeMini _type;
    private bool _hover, _down;
    internal bool Busy;

    public Button()
    {
        SetStyle(Style.Paint | ControlStyles.Selectable, true);
        SetStyle(ControlStyles.StandardDoubleClick, false);
        BackColor = Color.Transparent;
        Size = new Size(75, 32);
    }

    public DialogResult DialogResult { get; set; }
    public bool Ghost { get; set; }
    public float IconRatio { get; set; } = 0.7f;
    public string IconSvg { get; set; }
    public int Radius { get; set; } = 6;
    /// <summary>
    /// WaveSize is only stored. This stub draws no click wave, while AntdUI animates one of this
    /// size.
    /// </summary>
    public int WaveSize { get; set; } = 4;
    public TTypeMini Type { get => _type; set { _type = value; Invalidate(); } }

    public void NotifyDefault(bool value) { }

    public void PerformClick() { if (Enabled && Visible) OnClick(EventArgs.Empty); }

    /// <summary>As with a WinForms button, a set DialogResult is handed to the form (which ends a modal dialog).</summary>
    protected override void OnClick(EventArgs e)
    {
        var form = FindForm();
        if (form != null && DialogResult != DialogResult.None) form.DialogResult = DialogResult;
        base.OnClick(e);
    }

    public override Size GetPreferredSize(Size proposedSize)
    {
        var text = TextRenderer.MeasureText(Caption(), Font);
        return new Size(text.Width + 24, Math.Max(32, text.Height + 12));
    }

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }
    protected override void OnMouseEnter(EventArgs e) { _hover = true; Invalidate(); base.OnMouseEnter(e); }
    protected override void OnMouseLeave(EventArgs e) { _hover = _down = false; Invalidate(); base.OnMouseLeave(e); }
    protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) { _down = true; Invalidate(); } base.OnMouseDown(e); }
    protected override void OnMouseUp(MouseEventArgs e) { _down = false; Invalidate(); base.OnMouseUp(e); }
    protected override void OnKeyUp(KeyEventArgs e) { if (e.KeyCode == Keys.Space) PerformClick(); base.OnKeyUp(e); }

    private string Caption()
    {
        string glyph = IconSvg != null && Glyphs.TryGetValue(IconSvg, out var g) ? g : null;
        return string.IsNullOrEmpty(Text) ? glyph ?? "" : glyph == null ? Text : glyph + " " + Text;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        var rect = new Rectangle(0, 0, Width - 1, Height - 1);
        var accent = _type == TTypeMini.Primary ? Style.Primary : _type == TTypeMini.Error ? Style.Error : Color.Empty;
        var fore = accent.IsEmpty ? (_hover ? Style.Primary : ForeColor) : accent;
        if (!accent.IsEmpty && !Ghost)
        {
            Style.FillRound(g, !Enabled ? Style.Fill : _down ? ControlPaint.Dark(accent, 0.1f) : _hover ? ControlPaint.Light(accent, 0.3f) : accent, rect, Radius);
            fore = Color.White;
        }
        else
        {
            if (_hover || _down) Style.FillRound(g, Color.FromArgb(_down ? 30 : 14, 0, 0, 0), rect, Radius);
            if (!Ghost) Style.DrawRound(g, _hover ? Style.Primary : Style.Border, rect, Radius);
        }
        if (!Enabled) fore = Color.FromArgb(190, 190, 190);
        if (Busy)
        {
            using var pen = new Pen(fore, 2);
            int d = Math.Min(14, Height - 8);
            g.DrawArc(pen, (Width - d) / 2, (Height - d) / 2, d, d, -90, 270);
            return;
        }
        bool iconOnly = string.IsNullOrEmpty(Text);
        using var font = iconOnly ? new Font(Font.FontFamily, Font.Size * Math.Max(1f, IconRatio + 0.2f)) : null;
        TextRenderer.DrawText(g, Caption(), font ?? Font, rect, fore,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
    }
}

/// <summary>A button that, when it has Items, opens a list below itself and reports the picked value.</summary>
public class Dropdown : Button
{
    private object _value;

    public Dropdown() => Items.Changed = Invalidate;

    public ItemList<object> Items { get; } = new();
    /// <summary>
    /// DropDownRadius is only stored here. The list opens in a plain MenuForm and takes no radius
    /// from it.
    /// </summary>
    public int? DropDownRadius { get; set; }
    /// <summary>
    /// Only BL starts the list at the bottom-left corner. Every other value starts it at the
    /// bottom-right corner, so this stub never opens the list above the button, unlike AntdUI,
    /// which places it by each TAlignFrom value.
    /// </summary>
    public TAlignFrom Placement { get; set; } = TAlignFrom.BL;
    public bool Loading { get => Busy; set { Busy = value; Invalidate(); } }

    public object SelectedValue
    {
        get => _value;
        set
        {
            if (Equals(_value, value)) return;
            _value = value;
            SelectedValueChanged?.Invoke(this, new ObjectNEventArgs(value));
        }
    }

    public event ObjectNEventHandler SelectedValueChanged;

    protected override void OnClick(EventArgs e)
    {
        base.OnClick(e);
        if (Items.Count == 0 || Busy) return;
        var entries = Items.Select(x =>
        {
            var value = x is SelectItem s ? s.Value : x;
            return (IContextMenuStripItem)new ContextMenuStripItem(x?.ToString() ?? "") { Tag = value, Checked = Equals(value, _value) };
        }).ToArray();
        var at = PointToScreen(Placement == TAlignFrom.BL ? new Point(0, Height) : new Point(Width, Height));
        new MenuForm(this, at, entries, item => SelectedValue = ((ContextMenuStripItem)item).Tag, null).Show(FindForm());
    }
}

public class Label : Control
{
    private ContentAlignment _align = ContentAlignment.MiddleLeft;
    private bool _ellipsis, _multiLine;
    private TAutoSize _autoSize;

    public Label()
    {
        SetStyle(Style.Paint, true);
        SetStyle(ControlStyles.Selectable, false);
        BackColor = Color.Transparent;
        Size = new Size(100, 23);
    }

    public ContentAlignment TextAlign { get => _align; set { _align = value; Invalidate(); } }
    public bool AutoEllipsis { get => _ellipsis; set { _ellipsis = value; Invalidate(); } }
    public bool TextMultiLine { get => _multiLine; set { _multiLine = value; Invalidate(); } }
    public TAutoSize AutoSizeMode { get => _autoSize; set { _autoSize = value; AutoSize = value == TAutoSize.Auto; Fit(); } }

    public override Size GetPreferredSize(Size proposedSize)
    {
        var size = TextRenderer.MeasureText(string.IsNullOrEmpty(Text) ? " " : Text, Font);
        return size + Padding.Size;
    }

    private void Fit() { if (AutoSize && Dock == DockStyle.None) Size = GetPreferredSize(Size.Empty); }

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Fit(); Invalidate(); }
    protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); Fit(); Invalidate(); }
    protected override void OnAutoSizeChanged(EventArgs e) { base.OnAutoSizeChanged(e); Fit(); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var rect = new Rectangle(Padding.Left, Padding.Top, Width - Padding.Horizontal, Height - Padding.Vertical);
        bool wrap = _multiLine || rect.Height >= 2 * Font.Height;
        var flags = Style.Flags(_align) | (wrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine) | (_ellipsis ? TextFormatFlags.EndEllipsis : 0);
        TextRenderer.DrawText(e.Graphics, Text, Font, rect, Enabled ? ForeColor : Color.Gray, flags);
    }
}

/// <summary>Shows the Text it is given (the program writes the date itself).</summary>
public class LabelTime : Control
{
    public LabelTime()
    {
        SetStyle(Style.Paint, true);
        BackColor = Color.Transparent;
    }

    /// <summary>
    /// ShowTime is only stored. AntdUI's LabelTime draws the current time itself, while this stub
    /// draws only Text.
    /// </summary>
    public bool ShowTime { get; set; }

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }

    protected override void OnPaint(PaintEventArgs e) =>
        TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
}

/// <summary>A rounded box around a borderless TextBox; its text, keys and focus events are the Input's.</summary>
public class Input : Control
{
    private readonly TextBox _box = new() { BorderStyle = System.Windows.Forms.BorderStyle.None };

    public Input()
    {
        SetStyle(Style.Paint, true);
        SetStyle(ControlStyles.Selectable, false);
        BackColor = _box.BackColor = Color.White;
        Size = new Size(200, 32);
        _box.TextChanged += (_, e) => OnTextChanged(e);
        _box.KeyDown += (_, e) => OnKeyDown(e);
        _box.GotFocus += (_, _) => Invalidate();
        _box.LostFocus += (_, e) => { Invalidate(); OnLostFocus(e); };
        Controls.Add(_box);
    }

    public float BorderWidth { get; set; } = 1;
    public bool Round { get; set; }
    /// <summary>
    /// WaveSize is ignored here. AntdUI draws a focus wave of this size around the Input, while
    /// this stub only recolours the border.
    /// </summary>
    public int WaveSize { get; set; } = 4;
    public int Radius { get; set; } = 6;
    public bool Multiline { get => _box.Multiline; set { _box.Multiline = value; _box.ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None; PerformLayout(); } }
    public bool WordWrap { get => _box.WordWrap; set => _box.WordWrap = value; }
    public bool ReadOnly { get => _box.ReadOnly; set => _box.ReadOnly = value; }
    public override string Text { get => _box.Text; set => _box.Text = value; }

    public void SelectAll() => _box.SelectAll();

    public new bool Focus() => _box.Focus();

    protected override void OnBackColorChanged(EventArgs e) { base.OnBackColorChanged(e); _box.BackColor = BackColor; }
    protected override void OnMouseDown(MouseEventArgs e) { _box.Focus(); base.OnMouseDown(e); }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        int pad = Round ? Height / 2 : 8;
        if (_box.Multiline) _box.SetBounds(8, 6, Math.Max(0, Width - 14), Math.Max(0, Height - 12));
        else _box.SetBounds(pad, Math.Max(0, (Height - _box.PreferredHeight) / 2), Math.Max(0, Width - 2 * pad), _box.PreferredHeight);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var rect = new Rectangle(0, 0, Width - 1, Height - 1);
        int radius = Round ? Height / 2 : Radius;
        Style.FillRound(e.Graphics, BackColor, rect, radius);
        if (BorderWidth > 0) Style.DrawRound(e.Graphics, _box.Focused ? Style.Primary : Style.Border, rect, radius, BorderWidth);
    }
}

/// <summary>A drop-down list (a ComboBox) of SelectItems; SelectedValue is the value of the chosen item.</summary>
public class Select : Control
{
    /// <summary>
    /// A standard ComboBox does the listing here, so ClickEnd, DropDownRadius and List are only
    /// stored and change nothing. AntdUI's Select draws its own popup list instead.
    /// </summary>
    private readonly ComboBox _box = new() { DropDownStyle = ComboBoxStyle.DropDownList };
    private object _pending;

    public Select()
    {
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        BackColor = Color.Transparent;
        Size = new Size(200, 32);
        Items.Changed = Fill;
        Controls.Add(_box);
    }

    public ItemList<object> Items { get; } = new();
    public bool ClickEnd { get; set; }
    public int? DropDownRadius { get; set; }
    public bool List { get; set; }

    public object SelectedValue
    {
        get => _box.SelectedItem is SelectItem s ? s.Value : _box.SelectedItem;
        set { _pending = value; _box.SelectedIndex = IndexOf(value); }
    }

    private static object ValueOf(object item) => item is SelectItem s ? s.Value : item;

    private int IndexOf(object value)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            var v = ValueOf(Items[i]);
            if (Equals(v, value) || (v != null && value != null && v.ToString() == value.ToString())) return i;
        }
        return -1;
    }

    private void Fill()
    {
        var keep = _box.SelectedIndex >= 0 ? SelectedValue : _pending;
        _box.BeginUpdate();
        _box.Items.Clear();
        foreach (var item in Items) _box.Items.Add(item);
        _box.EndUpdate();
        _box.SelectedIndex = IndexOf(keep);
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        _box.SetBounds(0, Math.Max(0, (Height - _box.Height) / 2), Width, _box.Height);
    }
}

public class Checkbox : Control
{
    private bool _checked;

    public Checkbox()
    {
        SetStyle(Style.Paint | ControlStyles.Selectable, true);
        SetStyle(ControlStyles.StandardDoubleClick, false);
        BackColor = Color.Transparent;
        Size = new Size(120, 24);
    }

    /// <summary>Raises CheckedChanged on every change, from a click or from code.</summary>
    public bool Checked
    {
        get => _checked;
        set
        {
            if (_checked == value) return;
            _checked = value;
            Invalidate();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler CheckedChanged;

    public override Size GetPreferredSize(Size proposedSize)
    {
        var text = TextRenderer.MeasureText(Text ?? "", Font);
        return new Size(text.Width + 28, Math.Max(24, text.Height + 6));
    }

    protected override void OnClick(EventArgs e) { Checked = !Checked; base.OnClick(e); }
    protected override void OnKeyUp(KeyEventArgs e) { if (e.KeyCode == Keys.Space) OnClick(e); base.OnKeyUp(e); }
    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); if (AutoSize && Dock == DockStyle.None) Size = GetPreferredSize(Size.Empty); Invalidate(); }
    protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); Invalidate(); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        var box = new Rectangle(2, (Height - 16) / 2, 16, 16);
        var accent = Enabled ? Style.Primary : Color.Silver;
        if (_checked)
        {
            Style.FillRound(g, accent, box, 3);
            using var pen = new Pen(Color.White, 2);
            g.DrawLines(pen, new[] { new Point(box.X + 4, box.Y + 8), new Point(box.X + 7, box.Y + 11), new Point(box.X + 12, box.Y + 5) });
        }
        else
        {
            Style.FillRound(g, Enabled ? Color.White : Style.Fill, box, 3);
            Style.DrawRound(g, Style.Border, box, 3);
        }
        TextRenderer.DrawText(g, Text, Font, new Rectangle(24, 0, Width - 24, Height), Enabled ? ForeColor : Color.Gray,
            TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
    }
}

/// <summary>An on/off switch; a click flips Checked before Click is raised.</summary>
public class Switch : Control
{
    private bool _checked;

    public Switch()
    {
        SetStyle(Style.Paint | ControlStyles.Selectable, true);
        SetStyle(ControlStyles.StandardDoubleClick, false);
        BackColor = Color.Transparent;
        Size = new Size(44, 24);
    }

    /// <summary>
    /// Setting Checked only repaints and raises no event, whereas AntdUI's Switch raises
    /// CheckedChanged. The knob also jumps rather than sliding.
    /// </summary>
    public bool Checked { get => _checked; set { _checked = value; Invalidate(); } }
    public int WaveSize { get; set; } = 4;

    protected override void OnClick(EventArgs e) { Checked = !Checked; base.OnClick(e); }

    protected override void OnPaint(PaintEventArgs e)
    {
        int h = Math.Max(8, Math.Min(Height - 4, 22)), w = Math.Min(Width - 4, h * 2);
        var track = new Rectangle((Width - w) / 2, (Height - h) / 2, w, h);
        Style.FillRound(e.Graphics, _checked ? Style.Primary : Color.FromArgb(191, 191, 191), track, h / 2);
        var knob = new Rectangle(_checked ? track.Right - h + 2 : track.X + 2, track.Y + 2, h - 4, h - 4);
        using var brush = new SolidBrush(Color.White);
        e.Graphics.FillEllipse(brush, knob);
    }
}

/// <summary>A container; Back fills it with rounded corners (Radius).</summary>
public class Panel : ScrollableControl
{
    private Color? _back;

    public Panel()
    {
        SetStyle(Style.Paint, true);
        BackColor = Color.Transparent;
    }

    public Color? Back { get => _back; set { _back = value; Invalidate(); } }
    public new TFit BackgroundImageLayout { get; set; }
    public DashStyle BorderStyle { get; set; }
    public int Radius { get; set; }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (_back is { A: > 0 } back) Style.FillRound(e.Graphics, back, new Rectangle(0, 0, Width - 1, Height - 1), Radius);
    }
}

/// <summary>Value runs from 0 to 1. Line shape: a bar; Circle: a ring. Text is shown as a tooltip.</summary>
public class Progress : Control
{
    private readonly ToolTip _tip = new();
    private float _value;
    private TType _state;

    public Progress()
    {
        SetStyle(Style.Paint, true);
        BackColor = Color.Transparent;
        Size = new Size(200, 24);
    }

    public float BadgeSize { get; set; } = 0.6f;
    public TShapeProgress Shape { get; set; }
    public float Value { get => _value; set { _value = Math.Max(0, Math.Min(1, value)); Invalidate(); } }
    public TType State { get => _state; set { _state = value; Invalidate(); } }

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); _tip.SetToolTip(this, Text); }
    protected override void Dispose(bool disposing) { if (disposing) _tip.Dispose(); base.Dispose(disposing); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        var color = _state == TType.Success ? Style.Success : _state == TType.Error ? Style.Error : Style.Primary;
        var percent = _state == TType.Success ? "✓" : (int)Math.Round(_value * 100) + "%";
        if (Shape == TShapeProgress.Circle)
        {
            int d = Math.Min(Width, Height) - 6;
            if (d <= 4) return;
            var ring = new Rectangle((Width - d) / 2, (Height - d) / 2, d, d);
            using (var back = new Pen(Style.Fill, 3)) g.DrawEllipse(back, ring);
            using (var pen = new Pen(color, 3)) if (_value > 0) g.DrawArc(pen, ring, -90, 360 * _value);
            using var font = new Font(Font.FontFamily, Math.Max(5f, d / 4.5f));
            TextRenderer.DrawText(g, percent, font, ring, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            return;
        }
        int textWidth = TextRenderer.MeasureText("100%", Font).Width;
        int h = Math.Min(8, Height);
        var track = new Rectangle(0, (Height - h) / 2, Math.Max(h, Width - textWidth - 4), h);
        Style.FillRound(g, Style.Fill, track, h / 2);
        if (_value > 0) Style.FillRound(g, color, new Rectangle(track.X, track.Y, Math.Max(h, (int)(track.Width * _value)), h), h / 2);
        TextRenderer.DrawText(g, percent, Font, new Rectangle(track.Right + 4, 0, textWidth, Height), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
    }
}

/// <summary>A loading overlay: a turning arc with Text under it, animated while visible.</summary>
public class Spin : Control
{
    private readonly Timer _timer = new() { Interval = 80 };
    private int _angle;

    public Spin()
    {
        SetStyle(Style.Paint, true);
        BackColor = Color.White;
        _timer.Tick += (_, _) => { _angle = (_angle + 30) % 360; Invalidate(); };
    }

    public int? CirSize { get; set; }

    protected override void OnVisibleChanged(EventArgs e) { base.OnVisibleChanged(e); _timer.Enabled = Visible; }
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); _timer.Enabled = Visible; }
    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
    protected override void Dispose(bool disposing) { if (disposing) _timer.Dispose(); base.Dispose(disposing); }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        int d = CirSize ?? 36;
        int top = (Height - d - Font.Height - 12) / 2;
        using (var pen = new Pen(Style.Primary, Math.Max(2, d / 10))) g.DrawArc(pen, (Width - d) / 2, top, d, d, _angle, 270);
        TextRenderer.DrawText(g, Text, Font, new Rectangle(0, top + d + 12, Width, Font.Height + 4), Style.Primary,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix);
    }
}

/// <summary>Pages under a row of headers (TabPage.Text); a click on a header shows its page.</summary>
public class Tabs : Control
{
    private int _selected;

    public Tabs()
    {
        SetStyle(AntdUI.Style.Paint, true);
        Pages.Added = page => { if (!Controls.Contains(page)) Controls.Add(page); };
        Pages.Changed = () => { PerformLayout(); Invalidate(); };
    }

    public ItemList<TabPage> Pages { get; } = new();
    /// <summary>
    /// Style is only stored, and StyleLine is empty. This stub draws every header in the one
    /// underline look, while AntdUI draws the look its Style object describes.
    /// </summary>
    public StyleLine Style { get; set; }

    private int HeaderHeight => Font.Height + 16;

    public override Rectangle DisplayRectangle => new(0, HeaderHeight, Width, Math.Max(0, Height - HeaderHeight));

    private IEnumerable<Rectangle> HeaderRects()
    {
        int x = 0;
        foreach (var page in Pages)
        {
            int w = TextRenderer.MeasureText(page.Text ?? "", Font).Width + 24;
            yield return new Rectangle(x, 0, w, HeaderHeight);
            x += w;
        }
    }

    protected override void OnLayout(LayoutEventArgs e)
    {
        for (int i = 0; i < Pages.Count; i++)
        {
            Pages[i].Bounds = DisplayRectangle;
            Pages[i].Visible = i == _selected;
        }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        int i = HeaderRects().ToList().FindIndex(r => r.Contains(e.Location));
        if (i >= 0 && i != _selected) { _selected = i; PerformLayout(); Invalidate(); }
        base.OnMouseDown(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        using (var line = new Pen(AntdUI.Style.Border)) g.DrawLine(line, 0, HeaderHeight - 1, Width, HeaderHeight - 1);
        int i = 0;
        foreach (var r in HeaderRects())
        {
            bool active = i == _selected;
            TextRenderer.DrawText(g, Pages[i++].Text, Font, r, active ? AntdUI.Style.Primary : ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            if (active) { using var brush = new SolidBrush(AntdUI.Style.Primary); g.FillRectangle(brush, r.X + 8, r.Bottom - 3, r.Width - 16, 3); }
        }
    }

    public class StyleLine { }
}

public class TabPage : ScrollableControl
{
    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Parent?.Invalidate(); }
}

/// <summary>Hover tips on controls (a WinForms ToolTip).</summary>
public class TooltipComponent : Component
{
    private readonly ToolTip _tip = new();

    /// <summary>
    /// ArrowAlign, Font and Radius are only stored. A plain WinForms ToolTip draws the tip, with no
    /// arrow or rounded corners as AntdUI's own tooltip has.
    /// </summary>
    public TAlign ArrowAlign { get; set; }
    public int Delay { get => _tip.InitialDelay; set => _tip.InitialDelay = value; }
    public Font Font { get; set; }
    public int Radius { get; set; }

    public void SetTip(Control control, string text) => _tip.SetToolTip(control, text);

    protected override void Dispose(bool disposing) { if (disposing) _tip.Dispose(); base.Dispose(disposing); }
}

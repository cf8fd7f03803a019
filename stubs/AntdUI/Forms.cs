// Stand-in for the AntdUI library, written for this project: only the members CallaRio calls.
// Frameless forms and the PageHeader title bar that moves, maximises, minimises and closes them.
namespace AntdUI;

/// <summary>The main window: a form without the system frame; its PageHeader is the title bar.</summary>
public class Window : Form
{
    public Window()
    {
        // Only the system frame is removed. Unlike AntdUI's Window, this stub adds no edge
        // resizing or shadow, so the window can be moved only by PageHeader's drag.
        FormBorderStyle = FormBorderStyle.None;
        BackColor = Color.White;
    }
}

/// <summary>A frameless dialog with a thin border (BorderWidth, 0 for none).</summary>
public class BorderlessForm : Form
{
    public BorderlessForm()
    {
        FormBorderStyle = FormBorderStyle.None;
        BackColor = Color.White;
        SetStyle(ControlStyles.ResizeRedraw, true);
    }

    /// <summary>
    /// Radius is only stored. OnPaint draws square corners whatever its value, unlike AntdUI's
    /// BorderlessForm, which rounds them.
    /// </summary>
    public int Radius { get; set; }
    public int BorderWidth { get; set; } = 1;

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (BorderWidth <= 0) return;
        using var pen = new Pen(Style.Border, BorderWidth);
        e.Graphics.DrawRectangle(pen, BorderWidth / 2f, BorderWidth / 2f, Width - BorderWidth, Height - BorderWidth);
    }
}

/// <summary>
/// A title bar: icon, Text and SubText on the left, then its child controls (laid out by their Dock in
/// the space between), then close / maximise / minimise buttons when ShowButton. With ShowButton it also
/// drags its form. The close button raises BackClick and closes the form (a modal one reports Cancel
/// unless its DialogResult was set).
/// </summary>
public class PageHeader : Control
{
    private int? _closeSize;
    private int _dividerMargin;
    private bool _dividerShow, _showButton, _showIcon, _maximizeBox = true, _minimizeBox = true;
    private float? _iconRatio;
    private string _subText;
    private int _hot = -1, _pressed = -1;
    private bool _drag;
    private Point _dragFrom, _formFrom;

    public PageHeader()
    {
        SetStyle(Style.Paint, true);
        BackColor = Color.Transparent;
        Size = new Size(300, 40);
    }

    public int? CloseSize { get => _closeSize; set { _closeSize = value; Changed(); } }
    public int DividerMargin { get => _dividerMargin; set { _dividerMargin = value; Changed(); } }
    public bool DividerShow { get => _dividerShow; set { _dividerShow = value; Changed(); } }
    public float? IconRatio { get => _iconRatio; set { _iconRatio = value; Changed(); } }
    public bool ShowButton { get => _showButton; set { _showButton = value; Changed(); } }
    public bool ShowIcon { get => _showIcon; set { _showIcon = value; Changed(); } }
    public string SubText { get => _subText; set { _subText = value; Changed(); } }
    public bool FullBox { get; set; }
    public bool MaximizeBox { get => _maximizeBox; set { _maximizeBox = value; Changed(); } }
    public bool MinimizeBox { get => _minimizeBox; set { _minimizeBox = value; Changed(); } }

    public event EventHandler BackClick;

    private void Changed() { PerformLayout(); Invalidate(); }

    private int ButtonWidth => _closeSize ?? 48;
    private int IconSize => Math.Max(0, Math.Min(Height - 8, (int)(Font.Height * (_iconRatio ?? 1.4f))));

    /// <summary>Window buttons from the right edge: 0 close, 1 maximise, 2 minimise.</summary>
    private List<int> Buttons()
    {
        var list = new List<int>();
        if (!_showButton) return list;
        var form = FindForm();
        list.Add(0);
        if (_maximizeBox && (form?.MaximizeBox ?? true)) list.Add(1);
        if (_minimizeBox && (form?.MinimizeBox ?? true)) list.Add(2);
        return list;
    }

    private Rectangle ButtonRect(int slot) => new(Width - (slot + 1) * ButtonWidth, 0, ButtonWidth, Height);

    private int HitButton(Point p)
    {
        int n = Buttons().Count;
        for (int i = 0; i < n; i++) if (ButtonRect(i).Contains(p)) return i;
        return -1;
    }

    private int TitleWidth()
    {
        bool text = !string.IsNullOrEmpty(Text), sub = !string.IsNullOrEmpty(_subText);
        if (!_showIcon && !text && !sub) return 0;
        int x = 12;
        if (_showIcon) x += IconSize + 8;
        if (text) x += TextRenderer.MeasureText(Text, Font).Width + 4;
        if (sub) x += TextRenderer.MeasureText(_subText, Font).Width + 4;
        if (_dividerShow) x += 2 * Math.Max(_dividerMargin, 4) + 1;
        return x;
    }

    public override Rectangle DisplayRectangle
    {
        get
        {
            int left = TitleWidth(), right = Buttons().Count * ButtonWidth;
            return new Rectangle(left, 0, Math.Max(0, Width - left - right), Height);
        }
    }

    protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Changed(); }
    protected override void OnParentChanged(EventArgs e) { base.OnParentChanged(e); Changed(); }

    /// <summary>
    /// Children docked left, right or fill are docked in the space between the title and the
    /// window buttons; the others stand in a row there from the left, in the order they were
    /// added, each keeping its width and taking the header's height.
    /// </summary>
    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        var area = DisplayRectangle;
        int x = area.Left;
        foreach (Control c in Controls)
        {
            if (!c.Visible || c.Dock is DockStyle.Left or DockStyle.Right or DockStyle.Fill) continue;
            c.Dock = DockStyle.None;
            c.SetBounds(x, area.Top, c.Width, area.Height);
            x += c.Width;
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        var g = e.Graphics;
        int x = 12;
        if (_showIcon)
        {
            var icon = FindForm()?.Icon;
            if (icon != null) g.DrawIcon(icon, new Rectangle(x, (Height - IconSize) / 2, IconSize, IconSize));
            x += IconSize + 8;
        }
        const TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;
        if (!string.IsNullOrEmpty(Text))
        {
            int w = TextRenderer.MeasureText(Text, Font).Width;
            TextRenderer.DrawText(g, Text, Font, new Rectangle(x, 0, w + 4, Height), ForeColor, flags);
            x += w + 4;
        }
        if (!string.IsNullOrEmpty(_subText))
        {
            int w = TextRenderer.MeasureText(_subText, Font).Width;
            TextRenderer.DrawText(g, _subText, Font, new Rectangle(x, 0, w + 4, Height), Style.TextSecondary, flags);
            x += w + 4;
        }
        if (_dividerShow && x > 12)
        {
            x += Math.Max(_dividerMargin, 4);
            using var pen = new Pen(Style.Border);
            g.DrawLine(pen, x, Height / 4, x, Height - Height / 4);
        }
        var buttons = Buttons();
        var form = FindForm();
        for (int i = 0; i < buttons.Count; i++)
        {
            var r = ButtonRect(i);
            bool hot = i == _hot;
            if (hot) { using var back = new SolidBrush(buttons[i] == 0 ? Style.Error : Color.FromArgb(20, 0, 0, 0)); g.FillRectangle(back, r); }
            using var pen = new Pen(hot && buttons[i] == 0 ? Color.White : ForeColor);
            int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2, s = 5;
            if (buttons[i] == 0) { g.DrawLine(pen, cx - s, cy - s, cx + s, cy + s); g.DrawLine(pen, cx - s, cy + s, cx + s, cy - s); }
            else if (buttons[i] == 2) g.DrawLine(pen, cx - s, cy, cx + s, cy);
            else if (form?.WindowState == FormWindowState.Maximized) { g.DrawRectangle(pen, cx - s, cy - s + 2, 2 * s - 2, 2 * s - 2); g.DrawLines(pen, new[] { new Point(cx - s + 2, cy - s), new Point(cx + s, cy - s), new Point(cx + s, cy + s - 2) }); }
            else g.DrawRectangle(pen, cx - s, cy - s, 2 * s, 2 * s);
        }
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        int hot = HitButton(e.Location);
        if (hot != _hot) { _hot = hot; Invalidate(); }
        var form = FindForm();
        if (_drag && form != null)
        {
            var p = Cursor.Position;
            form.Location = new Point(_formFrom.X + p.X - _dragFrom.X, _formFrom.Y + p.Y - _dragFrom.Y);
        }
        base.OnMouseMove(e);
    }

    protected override void OnMouseLeave(EventArgs e) { _hot = -1; Invalidate(); base.OnMouseLeave(e); }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            _pressed = HitButton(e.Location);
            var form = FindForm();
            if (_pressed < 0 && _showButton && e.Clicks == 1 && form is { TopLevel: true, WindowState: FormWindowState.Normal })
            {
                _drag = true;
                _dragFrom = Cursor.Position;
                _formFrom = form.Location;
                Capture = true;
            }
        }
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        _drag = false;
        Capture = false;
        int hit = HitButton(e.Location), pressed = _pressed;
        _pressed = -1;
        base.OnMouseUp(e);
        if (hit >= 0 && hit == pressed) Act(Buttons()[hit]);
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        if (_showButton && HitButton(e.Location) < 0 && Buttons().Contains(1)) Act(1);
    }

    private void Act(int button)
    {
        var form = FindForm();
        if (button == 0)
        {
            BackClick?.Invoke(this, EventArgs.Empty);
            if (form == null || form.IsDisposed || !form.Visible) return;
            if (form.Modal && form.DialogResult == DialogResult.None) form.DialogResult = DialogResult.Cancel;
            form.Close();
        }
        else if (form != null)
        {
            form.WindowState = button == 2 ? FormWindowState.Minimized
                : form.WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            Invalidate();
        }
    }
}

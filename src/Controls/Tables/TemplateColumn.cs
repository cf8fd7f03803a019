using System.Drawing.Drawing2D;
using AntdUI;

namespace CallaRio.Controls.Tables;

/// <summary>
/// A table column whose cells show what its Render callback returns instead of the bound value.
/// </summary>
public class TemplateColumn : Column
{
    public TemplateColumn(string key, string title)
        : base(key, title)
    {
    }
}

/// <summary>
/// A round colour swatch in a table cell; an empty swatch is drawn as a grey ring.
/// </summary>
public sealed class ColorDotCell : ICell
{
    public ColorDotCell(Color color, bool isEmpty, int diameter)
    {
        Color = color;
        IsEmpty = isEmpty;
        Diameter = diameter;
    }

    public Color Color { get; }

    public bool IsEmpty { get; }

    public int Diameter { get; }

    public override void Paint(Graphics g, Rectangle rect)
    {
        var size = Math.Min(Diameter, Math.Min(rect.Width, rect.Height));
        var dot = new Rectangle(rect.X + (rect.Width - size) / 2, rect.Y + (rect.Height - size) / 2, size, size);
        var smoothing = g.SmoothingMode;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        if (IsEmpty)
        {
            g.DrawEllipse(Pens.DarkGray, dot);
        }
        else
        {
            using var brush = new SolidBrush(Color);
            g.FillEllipse(brush, dot);
        }

        g.SmoothingMode = smoothing;
    }
}

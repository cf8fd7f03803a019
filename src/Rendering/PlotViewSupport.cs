/*
 * Draws round colour swatches, either as a new bitmap or directly onto an existing `Graphics`,
 * with the graphics state restored afterwards. It also restyles a `PlotModel` for export for the
 * life of a disposable scope. The scope sets a white background and turns grid lines on or off,
 * and `Dispose` puts back the backgrounds and axis grid styles captured when it was created.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.WindowsForms;

namespace CallaRio.Rendering;

internal static class ColorSwatchHelper
{
    /// <summary>
    /// The size is clamped to at least 8 and the inset to at least 1; size 16 with inset 2 gives a
    /// 12×12 circle at (2,2). The caller owns and must dispose the returned bitmap.
    /// </summary>
    public static Image CreateBitmap(Color color, int size = 16, int inset = 2)
    {
        var bitmapSize = Math.Max(8, size);
        var insetValue = Math.Max(1, inset);
        var bitmap = new Bitmap(bitmapSize, bitmapSize);
        using var graphics = Graphics.FromImage(bitmap);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.Clear(Color.Transparent);

        var rect = new Rectangle(insetValue, insetValue, bitmapSize - insetValue * 2, bitmapSize - insetValue * 2);
        using var fillBrush = new SolidBrush(color);
        using var borderPen = new Pen(Color.FromArgb(200, 200, 200), 1f);
        graphics.FillEllipse(fillBrush, rect);
        graphics.DrawEllipse(borderPen, rect);

        return bitmap;
    }

    /// <summary>
    /// Does nothing for a null `Graphics` or empty bounds. The border is 6% of the width, at least
    /// 1; for example, a width of 40 gives 2.4.
    /// </summary>
    public static void DrawCircle(Graphics graphics, RectangleF bounds, Color color)
    {
        if (graphics is null || bounds.Width <= 0 || bounds.Height <= 0)
        {
            return;
        }

        // The saved state is restored on exit, so the smoothing change does not leak to the
        // caller's later drawing.
        using var scope = new GraphicsStateScope(graphics);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;

        using var fillBrush = new SolidBrush(color);
        using var borderPen = new Pen(Color.FromArgb(200, 200, 200), Math.Max(1f, bounds.Width * 0.06f));
        graphics.FillEllipse(fillBrush, bounds);
        graphics.DrawEllipse(borderPen, bounds);
    }

    private sealed class GraphicsStateScope : IDisposable
    {
        private readonly Graphics _graphics;
        private readonly GraphicsState _state;

        public GraphicsStateScope(Graphics graphics)
        {
            _graphics = graphics;
            _state = graphics.Save();
        }

        public void Dispose() => _graphics.Restore(_state);
    }
}

internal static class PlotExportStyleScope
{
    /// <summary>
    /// Intended as `using var s = Apply(model, flag)` around an export. A null model returns a
    /// shared no-op disposable.
    /// </summary>
    public static IDisposable Apply(PlotModel? model, bool showPlotGridBackground)
    {
        if (model == null)
        {
            return EmptyDisposable.Instance;
        }

        return new Scope(model, showPlotGridBackground);
    }

    private sealed class Scope : IDisposable
    {
        private readonly PlotModel _model;
        private readonly OxyColor _background;
        private readonly OxyColor _plotAreaBackground;
        private readonly List<AxisState> _axisStates = [];

        public Scope(PlotModel model, bool showPlotGridBackground)
        {
            _model = model;
            _background = model.Background;
            _plotAreaBackground = model.PlotAreaBackground;

            // State must be captured before any of the changes below, or `Dispose` would restore
            // the export styling.
            foreach (var axis in model.Axes)
            {
                _axisStates.Add(new AxisState(axis, axis.MajorGridlineStyle, axis.MinorGridlineStyle));
            }

            _model.Background = OxyColors.White;
            _model.PlotAreaBackground = showPlotGridBackground
                ? OxyColor.FromRgb(248, 248, 248)
                : OxyColors.White;

            foreach (var axis in _model.Axes)
            {
                // With the grid shown, only axes whose style is `None` are switched on, so custom
                // styles are kept; with it hidden, every axis is cleared.
                if (showPlotGridBackground)
                {
                    if (axis.MajorGridlineStyle == LineStyle.None)
                    {
                        axis.MajorGridlineStyle = LineStyle.Solid;
                    }

                    if (axis.MinorGridlineStyle == LineStyle.None)
                    {
                        axis.MinorGridlineStyle = LineStyle.Dot;
                    }
                }
                else
                {
                    axis.MajorGridlineStyle = LineStyle.None;
                    axis.MinorGridlineStyle = LineStyle.None;
                }
            }

            // `InvalidatePlot(false)` redraws without refreshing series data.
            _model.InvalidatePlot(false);
        }

        public void Dispose()
        {
            _model.Background = _background;
            _model.PlotAreaBackground = _plotAreaBackground;
            // Only axes present at construction are restored; axes added during the scope keep
            // whatever they have.
            foreach (var state in _axisStates)
            {
                state.Axis.MajorGridlineStyle = state.MajorGridlineStyle;
                state.Axis.MinorGridlineStyle = state.MinorGridlineStyle;
            }

            _model.InvalidatePlot(false);
        }
    }

    private sealed record AxisState(Axis Axis, LineStyle MajorGridlineStyle, LineStyle MinorGridlineStyle);

    private sealed class EmptyDisposable : IDisposable
    {
        public static readonly EmptyDisposable Instance = new();
        public void Dispose()
        {
        }
    }
}

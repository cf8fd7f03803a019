// Stand-in for OxyPlot.WindowsForms.PlotView (package OxyPlot.WindowsForms, which no registry
// reachable here serves). Written from CallaRio's own calls only:
// a WinForms control that holds a PlotModel and draws it. Drawing goes through
// OxyPlot.SkiaSharp's PngExporter: the model is rendered to a PNG at the control's client size,
// decoded into a Bitmap and painted. There is no mouse interaction (pan/zoom/tracker); the
// cursor properties are only stored.
//
// Deliberately not done: the control does not attach itself to the model as its view, so a model
// can be handed to exporters or reassigned freely, and PlotModel.InvalidatePlot(...) on the model
// does not reach this control (the program always calls PlotView.InvalidatePlot after a change).
//
// Only PlotView is declared in this namespace: the program imports OxyPlot, OxyPlot.Series, ...
// together with OxyPlot.WindowsForms, so any other OxyPlot type name here would be ambiguous.

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace OxyPlot.WindowsForms
{
    /// <summary>
    /// Shows a <see cref="PlotModel"/>. <see cref="Model"/> and <see cref="InvalidatePlot"/> may be
    /// used from any thread and before the control has a window handle; the model is rendered
    /// lazily on the UI thread the next time the control paints.
    /// </summary>
    public class PlotView : Control
    {
        private PlotModel model;

        // Last rendering and what it was made from. Touched only on the UI thread (OnPaint,
        // Dispose).
        private Bitmap rendered;
        private PlotModel renderedModel;
        private Size renderedSize;
        private string renderError;

        // Set by Model/InvalidatePlot from any thread, cleared when a rendering starts.
        private volatile bool renderPending = true;

        public PlotView()
        {
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.ResizeRedraw,
                true);
            BackColor = Color.White;
        }

        /// <summary>
        /// The model shown. The getter returns exactly the instance last set (null included); it is
        /// never wrapped or copied.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PlotModel Model
        {
            get => model;
            set
            {
                model = value;
                renderPending = true;
                RequestRepaint();
            }
        }

        /// <summary>Cursor for panning (stored only; this stand-in has no interaction).</summary>
        [Category("OxyPlot")]
        public Cursor PanCursor { get; set; } = Cursors.Hand;

        /// <summary>Cursor for horizontal zoom (stored only).</summary>
        [Category("OxyPlot")]
        public Cursor ZoomHorizontalCursor { get; set; } = Cursors.SizeWE;

        /// <summary>Cursor for rectangle zoom (stored only).</summary>
        [Category("OxyPlot")]
        public Cursor ZoomRectangleCursor { get; set; } = Cursors.SizeNWSE;

        /// <summary>Cursor for vertical zoom (stored only).</summary>
        [Category("OxyPlot")]
        public Cursor ZoomVerticalCursor { get; set; } = Cursors.SizeNS;

        /// <summary>
        /// Marks the plot for redrawing. Every redraw renders the model afresh, which makes OxyPlot
        /// re-read the series data, so <paramref name="updateData"/> needs no separate handling.
        /// Safe without a handle (nothing to repaint yet) and from non-UI threads.
        /// </summary>
        public void InvalidatePlot(bool updateData = true)
        {
            renderPending = true;
            RequestRepaint();
        }

        private void RequestRepaint()
        {
            if (!IsHandleCreated || IsDisposed || Disposing)
            {
                // Nothing to do yet: OnPaint renders whenever the control is shown.
                return;
            }

            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(() => Invalidate()));
                }
                else
                {
                    Invalidate();
                }
            }
            catch (InvalidOperationException)
            {
                // The handle went away between the check and the call (ObjectDisposedException
                // included).
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            renderPending = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);

            Size size = ClientSize;
            PlotModel current = model;
            if (current == null || size.Width <= 0 || size.Height <= 0)
            {
                DropRendering();
                base.OnPaint(e);
                return;
            }

            if (renderPending || rendered == null && renderError == null ||
                !ReferenceEquals(renderedModel, current) || renderedSize != size)
            {
                Render(current, size);
            }

            if (rendered != null)
            {
                g.DrawImageUnscaled(rendered, 0, 0);
            }
            else if (!string.IsNullOrEmpty(renderError))
            {
                TextRenderer.DrawText(
                    g,
                    renderError,
                    Font,
                    ClientRectangle,
                    Color.DarkRed,
                    TextFormatFlags.WordBreak | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }

            base.OnPaint(e);
        }

        private void Render(PlotModel current, Size size)
        {
            renderPending = false;
            renderedModel = current;
            renderedSize = size;
            renderError = null;

            Bitmap next = null;
            try
            {
                var exporter = new global::OxyPlot.SkiaSharp.PngExporter
                {
                    Width = size.Width,
                    Height = size.Height,
                    Dpi = 96,
                };

                using (var png = new MemoryStream())
                {
                    exporter.Export(current, png);
                    png.Position = 0;
                    // Copy out of the decoded image so the bitmap does not depend on the stream.
                    using (Image decoded = Image.FromStream(png))
                    {
                        next = new Bitmap(decoded);
                    }
                }
            }
            catch (Exception ex)
            {
                next?.Dispose();
                next = null;
                renderError = "PlotView: " + ex.GetType().Name + ": " + ex.Message;
            }

            Bitmap old = rendered;
            rendered = next;
            old?.Dispose();
        }

        private void DropRendering()
        {
            Bitmap old = rendered;
            rendered = null;
            renderedModel = null;
            renderedSize = Size.Empty;
            renderError = null;
            old?.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DropRendering();
            }

            base.Dispose(disposing);
        }
    }
}

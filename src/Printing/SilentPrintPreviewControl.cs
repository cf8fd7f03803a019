/*
 * Renders a PrintDocument's pages to bitmaps by printing it through a PreviewPrintController, then
 * draws the selected page itself in OnPaint. Setting Document or calling InvalidatePreview
 * rebuilds the bitmap list, while StartPage, Zoom and AutoZoom only repaint. At paint time
 * GetPageBounds turns the zoom into a centred rectangle. The control owns the copied bitmaps and
 * disposes them on every rebuild and on Dispose, and these setters do not forward values to the
 * hidden base-class properties.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

namespace CallaRio.Controls.Preview;

/// <summary>
/// 使用 PreviewPrintController 生成预览图并自行绘制，避免系统控件绘制无关背景。
/// </summary>
internal sealed class SilentPrintPreviewControl : PrintPreviewControl
{
    private PrintDocument? _document;
    /// <summary>
    /// Copies of the rendered pages, owned by this control; cleared and disposed before every
    /// rebuild.
    /// </summary>
    private readonly List<Bitmap> _previewPages = new();
    /// <summary>
    /// Zero-based index of the shown page; paint clamps it, so a value past the end shows the last
    /// page.
    /// </summary>
    private int _startPage;
    private double _zoom = 1;
    private bool _autoZoom = true;

    public new PrintDocument? Document
    {
        get => _document;
        set
        {
            if (ReferenceEquals(_document, value))
            {
                return;
            }

            _document = value;
            InvalidatePreview();
        }
    }

    public new int StartPage
    {
        get => _startPage;
        set
        {
            // Negatives become 0; there is no upper bound here because the page count can change
            // on the next rebuild.
            _startPage = Math.Max(0, value);
            Invalidate();
        }
    }

    public new double Zoom
    {
        get => _zoom;
        set
        {
            // An explicit zoom, clamped to 0.1–8.0, turns auto zoom off so this value is used as
            // is.
            _zoom = Math.Clamp(value, 0.1, 8.0);
            _autoZoom = false;
            Invalidate();
        }
    }

    public bool AutoZoom
    {
        get => _autoZoom;
        set
        {
            _autoZoom = value;
            Invalidate();
        }
    }

    /// <summary>
    /// Installs the document and renders its pages. False means the control is gone or the
    /// document could not be rendered; the caller then keeps ownership of the document.
    /// </summary>
    public Task<bool> SetDocumentAsync(PrintDocument document)
    {
        if (IsDisposed)
        {
            return Task.FromResult(false);
        }

        try
        {
            // The setter prints the whole document synchronously, so the returned task is already
            // complete; an exception from printing lands in the catch below.
            Document = document;
            return Task.FromResult(true);
        }
        catch
        {
            // Assigns the field directly, bypassing the setter, so no second print is attempted.
            _document = null;
            ClearPreviewPages();
            return Task.FromResult(false);
        }
    }

    public void InvalidatePreview()
    {
        RebuildPreviewPages();
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(this.BackColor);
        e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
        e.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        e.Graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

        if (_previewPages.Count == 0)
        {
            DrawEmptyState(e.Graphics);
            return;
        }

        // Clamped again because StartPage may have been set beyond the rebuilt page count.
        var pageIndex = Math.Clamp(_startPage, 0, _previewPages.Count - 1);
        var page = _previewPages[pageIndex];
        var pageBounds = GetPageBounds(page, this.ClientRectangle);

        // The shadow is the page rectangle grown 6 pixels per side and shifted 4 pixels right and
        // down, drawn first so the white page covers most of it.
        using var shadowBrush = new SolidBrush(Color.FromArgb(48, 0, 0, 0));
        var shadowBounds = Rectangle.Inflate(pageBounds, 6, 6);
        shadowBounds.Offset(4, 4);
        e.Graphics.FillRectangle(shadowBrush, shadowBounds);
        e.Graphics.FillRectangle(Brushes.White, pageBounds);
        e.Graphics.DrawRectangle(Pens.DimGray, pageBounds);
        e.Graphics.DrawImage(page, pageBounds);
        DrawPageInfo(e.Graphics, pageBounds, pageIndex + 1, _previewPages.Count);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        // Auto zoom derives its scale from the client size, so a resize needs a repaint.
        if (_autoZoom)
        {
            Invalidate();
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ClearPreviewPages();
        }

        base.Dispose(disposing);
    }

    private void RebuildPreviewPages()
    {
        ClearPreviewPages();

        if (_document == null)
        {
            return;
        }

        // With a PreviewPrintController in place, Print renders pages to images instead of sending
        // them to a printer.
        var controller = new PreviewPrintController();
        var originController = _document.PrintController;
        try
        {
            _document.PrintController = controller;
            _document.Print();

            foreach (var page in controller.GetPreviewPageInfo())
            {
                if (page?.Image != null)
                {
                    // new Bitmap makes a separate copy, so the stored page does not depend on the
                    // controller's images.
                    _previewPages.Add(new Bitmap(page.Image));
                }
            }
        }
        finally
        {
            // Restored in finally so the document gets its own controller back even when Print
            // throws.
            _document.PrintController = originController;
        }

        // Keeps the current page if it still exists, otherwise moves to the last page; with no
        // pages it becomes 0.
        _startPage = Math.Clamp(_startPage, 0, Math.Max(0, _previewPages.Count - 1));
    }

    private void ClearPreviewPages()
    {
        foreach (var page in _previewPages)
        {
            page.Dispose();
        }
        _previewPages.Clear();
    }

    private Rectangle GetPageBounds(Image page, Rectangle client)
    {
        // 24-pixel margin on each side; a client narrower or shorter than 48 pixels yields
        // Rectangle.Empty.
        var content = Rectangle.Inflate(client, -24, -24);
        if (content.Width <= 0 || content.Height <= 0)
        {
            return Rectangle.Empty;
        }

        // Auto zoom fits the whole page: a client of 848×648 gives content 800×600, and a page of
        // 850×1100 gets min(0.941, 0.545) = 0.545, so it draws at 464×600 at (192, 24).
        var zoom = _autoZoom
            ? Math.Min((double)content.Width / page.Width, (double)content.Height / page.Height)
            : _zoom;
        // A zero image width or height makes the ratio infinite or NaN; scale 1 is used instead.
        if (double.IsNaN(zoom) || double.IsInfinity(zoom) || zoom <= 0)
        {
            zoom = 1.0;
        }

        var width = Math.Max(1, (int)Math.Round(page.Width * zoom));
        var height = Math.Max(1, (int)Math.Round(page.Height * zoom));
        // Centred in the content area; a page larger than the area gets a negative offset and
        // overflows both sides equally.
        var x = content.X + (content.Width - width) / 2;
        var y = content.Y + (content.Height - height) / 2;
        return new Rectangle(x, y, width, height);
    }

    private static void DrawPageInfo(Graphics g, Rectangle pageBounds, int pageIndex, int pageCount)
    {
        // Skipped when GetPageBounds found no room for the page.
        if (pageBounds == Rectangle.Empty)
        {
            return;
        }

        var text = $"{pageIndex}/{pageCount}";
        using var font = SystemFonts.MessageBoxFont ?? SystemFonts.DefaultFont;
        var size = g.MeasureString(text, font);
        // The label's right edge sits 4 pixels inside the page's right edge and its bottom 6
        // pixels above the page's bottom.
        var infoBounds = new RectangleF(
            pageBounds.Right - size.Width - 10,
            pageBounds.Bottom - size.Height - 8,
            size.Width + 6,
            size.Height + 2);

        using var infoBrush = new SolidBrush(Color.FromArgb(180, 255, 255, 255));
        using var borderPen = new Pen(Color.FromArgb(100, 0, 0, 0));
        using var textBrush = new SolidBrush(Color.DimGray);
        g.FillRectangle(infoBrush, infoBounds);
        g.DrawRectangle(borderPen, infoBounds.X, infoBounds.Y, infoBounds.Width, infoBounds.Height);
        g.DrawString(text, font, textBrush, infoBounds.X + 3, infoBounds.Y + 1);
    }

    private static void DrawEmptyState(Graphics g)
    {
        using var font = SystemFonts.MessageBoxFont ?? SystemFonts.DefaultFont;
        using var brush = new SolidBrush(Color.Gray);
        var text = "No preview available";
        var size = g.MeasureString(text, font);
        // Centred in the visible clip area.
        g.DrawString(text, font, brush, (g.VisibleClipBounds.Width - size.Width) / 2f, (g.VisibleClipBounds.Height - size.Height) / 2f);
    }
}

/*
 * Exports the report to PDF by letting ReportPrintDocument lay out pages through a GDI+
 * PreviewPrintController. Each preview page image is redrawn onto a GDI+ bitmap sized to the page
 * at 220 DPI, converted to a SkiaSharp bitmap through an in-memory PNG, and drawn to fill one PDF
 * page sized in points. The PDF therefore holds only raster images. Preview page images are
 * disposed in a finally block once all pages are written.
 */
using System.Drawing;
using System.Drawing.Printing;
using SkiaSharp;
using CallaRio.Models;
using CallaRio.Rendering;

namespace CallaRio.Printing;

public static class PdfReportExporter
{
    /// <summary>
    /// At 220 DPI an A4 portrait page rasterizes to 1819 × 2572 px: 210/25.4 × 220 ≈ 1818.9 and
    /// 297/25.4 × 220 ≈ 2572.4.
    /// </summary>
    private const int RasterDpi = 220;

    public static void Export(string filePath, ReportModel model, ReportRenderOptions? options = null)
    {
        if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("PDF 输出路径不能为空。", nameof(filePath));
        if (model is null) throw new ArgumentNullException(nameof(model));

        options ??= ReportRenderOptions.A4Portrait();
        var directory = Path.GetDirectoryName(filePath);
        // A bare file name has no directory part, so nothing is created.
        if (!string.IsNullOrWhiteSpace(directory)) Directory.CreateDirectory(directory);

        // Use the GDI+ preview controller as the page engine; its preview pages are
        // rasterized to SkiaSharp bitmaps and written into the PDF.
        var preview = new PreviewPrintController();
        using var printDoc = new ReportPrintDocument(model, options) { PrintController = preview };
        // Printing through the preview controller captures each page as an image instead of
        // sending it to a printer.
        printDoc.Print();
        var pages = preview.GetPreviewPageInfo();
        if (pages is null || pages.Length == 0) throw new InvalidOperationException("未生成任何可导出的预览页。");

        var (pageWidthMm, pageHeightMm) = ResolvePageSizeMm(options);
        // Points are 1/72 inch, so A4 becomes about 595.28 × 841.89 pt.
        float pageWidthPt = MmToPoint(pageWidthMm);
        float pageHeightPt = MmToPoint(pageHeightMm);
        int rasterWidthPx = Math.Max(1, (int)Math.Round(pageWidthMm / 25.4 * RasterDpi));
        int rasterHeightPx = Math.Max(1, (int)Math.Round(pageHeightMm / 25.4 * RasterDpi));

        using var document = SKDocument.CreatePdf(filePath);
        using var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };
        try
        {
            foreach (var source in pages)
            {
                // Each preview image is stretched to the full raster size, whatever its own
                // dimensions.
                using var pageBitmap = RenderPreviewPage(source.Image, rasterWidthPx, rasterHeightPx);
                using var skBitmap = ToSkBitmap(pageBitmap);
                using var canvas = document.BeginPage(pageWidthPt, pageHeightPt);
                canvas.Clear(SKColors.White);
                // The bitmap is scaled into the whole page rectangle, so the 1819 px raster spans
                // 595 pt.
                canvas.DrawBitmap(skBitmap, new SKRect(0, 0, pageWidthPt, pageHeightPt), paint);
                document.EndPage();
            }
        }
        finally
        {
            // This runs even when a page fails to render, so preview images are released on every
            // path.
            foreach (var page in pages) page.Image?.Dispose();
        }

        // Close finishes the PDF stream before the using declarations dispose the document and
        // paint.
        document.Close();
    }

    private static Bitmap RenderPreviewPage(Image? source, int widthPx, int heightPx)
    {
        var bitmap = new Bitmap(widthPx, heightPx, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        // This sets only the bitmap's DPI metadata; the pixel size is fixed by the arguments
        // above.
        bitmap.SetResolution(RasterDpi, RasterDpi);
        using var graphics = Graphics.FromImage(bitmap);
        graphics.Clear(Color.White);
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        // A null source leaves a blank white page rather than failing.
        if (source is not null) graphics.DrawImage(source, new Rectangle(0, 0, widthPx, heightPx));
        return bitmap;
    }

    private static SKBitmap ToSkBitmap(Bitmap bitmap)
    {
        using var ms = new MemoryStream();
        bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
        // Rewinding is required because Save leaves the stream at its end, where Decode would find
        // no data.
        ms.Position = 0;
        return SKBitmap.Decode(ms) ?? throw new InvalidOperationException("预览页转换为 PDF 位图失败。");
    }

    private static (double WidthMm, double HeightMm) ResolvePageSizeMm(ReportRenderOptions options)
    {
        var portrait = options.PageSize switch
        {
            ReportPageSize.A3 => (WidthMm: 297.0, HeightMm: 420.0),
            ReportPageSize.A5 => (WidthMm: 148.0, HeightMm: 210.0),
            _ => (WidthMm: 210.0, HeightMm: 297.0),
        };

        // Landscape swaps the portrait dimensions, so A5 becomes 210 × 148 mm.
        return options.Orientation == ReportPageOrientation.Landscape
            ? (portrait.HeightMm, portrait.WidthMm)
            : portrait;
    }

    private static float MmToPoint(double mm) => (float)(mm * 72.0 / 25.4);
}

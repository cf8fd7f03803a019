/*
 * Turns an in-memory report model into printed pages through the System.Drawing print pipeline.
 * Each OnPrintPage call draws the content frame and an optional header. It then walks the ordered
 * section blocks from a cursor that persists between pages. Every block renderer advances a shared
 * vertical position and returns false when the block runs out of room, which ends the page so the
 * next call resumes at that same block. Per-block progress lives in fields keyed by the block's
 * state key and is reset in OnBeginPrint: table segment and row, image index, info row, held note
 * text, and drawn-once sets. Plots are exported through OxyPlot and SkiaSharp, cached as bitmaps
 * and disposed with the job. All layout uses hundredths of an inch, converted from millimetres by
 * MmToHi.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using OxyPlot;          // For PlotModel
using OxyPlot.SkiaSharp;  // For PngExporter
using SkiaSharp;


using CallaRio.Infrastructure;
using CallaRio.Localization;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Rendering;
using ModuleDeclare = CallaRio.Infrastructure.DbHelper.ModuleDeclare;

using ContentAlignment = System.Drawing.ContentAlignment;

namespace CallaRio.Printing;

/// <summary>
/// 强类型报表打印文档。
/// 负责把内存里的 ReportModel 按配置的纸张大小和方向渲染成可阅读的页面。
/// </summary>
public sealed class ReportPrintDocument : PrintDocument
{
    /// <summary>
    /// Source data for every page; the constructor rejects null, so it is never null afterwards.
    /// </summary>
    private readonly ReportModel _model;
    /// <summary>
    /// Layout settings; when the caller passes none, A4 portrait defaults are used.
    /// </summary>
    private readonly ReportRenderOptions _options;
    /// <summary>
    /// Fallback info title, trimmed, or empty when the model's title is blank, and DrawInfoFields
    /// then draws no title row.
    /// </summary>
    private readonly string _infoSectionTitle;
    /// <summary>
    /// Fonts and string formats from here on are created once in the constructor and released only
    /// in Dispose, so they outlive individual print jobs.
    /// </summary>
    private readonly Font _fontReportTitle;
    private readonly Font _fontSectionTitle;
    private readonly Font _fontValue;
    private readonly Font _fontInfoLabel;
    private readonly Font _fontInfoValue;
    private readonly Font _fontTableHeader;
    private readonly Font _fontTableCell;
    private readonly Font _fontCaption;
    /// <summary>
    /// Each format is named by its alignment pair: for example CenterLeft is near-aligned
    /// horizontally and centred vertically, used for info labels and values.
    /// </summary>
    private readonly StringFormat _formatTopLeft;
    private readonly StringFormat _formatCenter;
    private readonly StringFormat _formatCenterLeft;
    private readonly StringFormat _formatCenterRight;
    private readonly StringFormat _formatTopCenter;
    private readonly StringFormat _formatTopRight;
    /// <summary>
    /// Resume state for detail tables: for each block key, the table segment and the first undrawn
    /// row to continue from on the next page.
    /// </summary>
    private readonly Dictionary<string, int> _detailSectionIndices = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, int> _detailRowIndices = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Same resume state for summary tables, kept separately so a detail block and a summary block
    /// never share a cursor even with equal keys.
    /// </summary>
    private readonly Dictionary<string, int> _summarySectionIndices = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, int> _summaryRowIndices = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Index of the next image to draw for each image block key; images before it are not redrawn
    /// on later pages.
    /// </summary>
    private readonly Dictionary<string, int> _imageIndices = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A key already in one of these sets makes its renderer return true without drawing, so a key
    /// repeated in the render order is drawn only once per print job.
    /// </summary>
    private readonly HashSet<string> _renderedInfoSections = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _renderedReportTitles = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _renderedSignatures = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Plot bitmaps keyed by block, paired with their height in hundredths of an inch; the cache
    /// owns the images and DisposePlotImages releases them.
    /// </summary>
    private readonly Dictionary<string, (Image Image, float MaxHeight)> _plotImages = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Index into the render order of the block to draw next; it survives between OnPrintPage calls
    /// so a page starts at the block that did not fit before.
    /// </summary>
    private int _sectionCursor;
    /// <summary>
    /// One-based page counter shown in the footer; FinishPage increments it only when another page
    /// follows.
    /// </summary>
    private int _pageNumber;
    private string? _pendingNoteText; // 存储分页时未渲染的备注正文
    private int _infoRowCursor; // First info grid row not yet drawn when an info section spans pages
    private float _pageBodyTop; // y where the first block of the current page starts
    /// <summary>
    /// Full draws a rectangle round every header and data cell, while RowLines draws only
    /// horizontal lines above and below each data row; any other style draws no table lines.
    /// </summary>
    private bool UsesFullTableBorders =>
        _options.TableBorderStyle == TableBorderStyle.Full;

    private bool UsesRowLineBorders =>
        _options.TableBorderStyle == TableBorderStyle.RowLines;

    /// <summary>
    /// True only when a highlight type has been set and equals the given type, so a null
    /// HighlightedSectionType turns every highlight off.
    /// </summary>
    private bool ShouldHighlight(SectionNodeType type)
    {
        return HighlightedSectionType.HasValue && HighlightedSectionType.Value == type;
    }

    /// <summary>
    /// Zero or negative sizes, such as a block that advanced y by nothing, draw no highlight at
    /// all.
    /// </summary>
    private void DrawSectionHighlight(Graphics g, float left, float top, float width, float height)
    {
        if (width <= 0 || height <= 0) return;
        // The fill's alpha is 18 of 255 and the outline's 150, so content drawn earlier remains
        // visible beneath the tint.
        using var brush = new SolidBrush(Color.FromArgb(18, 210, 55, 55));
        using var pen = new Pen(Color.FromArgb(150, 210, 55, 55), MmToHi(0.25f));
        g.FillRectangle(brush, left, top, width, height);
        g.DrawRectangle(pen, left, top, width, height);
    }

    /// <summary>
    /// Read on every page, so it must be set before printing starts to affect the whole job.
    /// </summary>
    public SectionNodeType? HighlightedSectionType { get; set; }

    /// <summary>
    /// Builds fonts, formats and page settings once; nothing here depends on a Graphics object, so
    /// measuring is left to print time.
    /// </summary>
    public ReportPrintDocument(ReportModel model, ReportRenderOptions? options = null)
    {
        _model = model ?? throw new ArgumentNullException(nameof(model));
        _options = options ?? ReportRenderOptions.A4Portrait();
        // A blank model title becomes empty, which DrawInfoFields treats as no title.
        _infoSectionTitle = string.IsNullOrWhiteSpace(model.InfoSectionTitle)
            ? string.Empty
            : model.InfoSectionTitle.Trim();

        // Missing font options fall back to a default set rather than failing.
        var fonts = _options.FontOptions ?? new ReportFontOptions();
        _fontReportTitle = CreateFont(fonts.Title);
        _fontSectionTitle = CreateFont(fonts.SectionTitle);
        _fontValue = CreateFont(fonts.Body);
        _fontInfoValue = CreateFont(fonts.Info);
        // Labels reuse the info family and size with bold added to whatever style the info font
        // already has.
        _fontInfoLabel = CreateFont(fonts.Info.FontFamily, fonts.Info.Size, fonts.Info.Style | FontStyle.Bold);
        _fontTableHeader = CreateFont(fonts.Header);
        _fontTableCell = CreateFont(fonts.Body);
        // Captions are one point smaller than body text but never below 6: a 10 pt body gives 9 pt
        // captions, a 6.5 pt body gives 6 pt.
        _fontCaption = CreateFont(fonts.Body.FontFamily, Math.Max(6, fonts.Body.Size - 1), fonts.Body.Style);
        _formatTopLeft = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Near };
        _formatCenter = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
        _formatCenterLeft = new StringFormat { Alignment = StringAlignment.Near, LineAlignment = StringAlignment.Center };
        _formatCenterRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
        _formatTopCenter = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Near };
        _formatTopRight = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Near };

        // Orientation and paper come from options; CreatePaperSize gives portrait dimensions and
        // Landscape swaps them.
        DefaultPageSettings.Landscape = _options.Orientation == ReportPageOrientation.Landscape;
        DefaultPageSettings.PaperSize = CreatePaperSize(_options.PageSize);
    }

    /// <summary>
    /// Resets all pagination state so a second print or preview of the same document starts again
    /// from the first block on page 1.
    /// </summary>
    protected override void OnBeginPrint(PrintEventArgs e)
    {
        base.OnBeginPrint(e);
        _sectionCursor = 0;
        _pageNumber = 1;
        _pendingNoteText = null;
        _infoRowCursor = 0;
        _detailSectionIndices.Clear();
        _detailRowIndices.Clear();
        _summarySectionIndices.Clear();
        _summaryRowIndices.Clear();
        _imageIndices.Clear();
        _renderedInfoSections.Clear();
        _renderedReportTitles.Clear();
        _renderedSignatures.Clear();
        // Plots from an earlier job are released here and rebuilt lazily by DrawPlot on first use.
        DisposePlotImages();
    }

    /// <summary>
    /// Releases the plot bitmaps once the job ends; fonts and formats stay until Dispose.
    /// </summary>
    protected override void OnEndPrint(PrintEventArgs e)
    {
        base.OnEndPrint(e);
        DisposePlotImages();
    }

    /// <summary>
    /// Fonts, formats and plots are released only on explicit disposal; the finalizer path leaves
    /// managed objects alone.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _fontReportTitle.Dispose();
            _fontSectionTitle.Dispose();
            _fontValue.Dispose();
            _fontInfoLabel.Dispose();
            _fontInfoValue.Dispose();
            _formatTopRight.Dispose();
            _fontTableHeader.Dispose();
            _fontTableCell.Dispose();
            _fontCaption.Dispose();
            _formatTopLeft.Dispose();
            _formatCenter.Dispose();
            _formatCenterLeft.Dispose();
            _formatCenterRight.Dispose();
            _formatTopCenter.Dispose();
            DisposePlotImages();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Draws exactly one page; whether another page follows is decided by whether every block in
    /// the render order completed.
    /// </summary>
    protected override void OnPrintPage(PrintPageEventArgs e)
    {
        base.OnPrintPage(e);

        var g = e.Graphics;
        // Without a Graphics there is nothing to draw on, so the job is ended.
        if (g is null)
        {
            e.HasMorePages = false;
            return;
        }

        // With a printer Graphics the Display unit is a hundredth of an inch, matching PageBounds
        // and every MmToHi value used below.
        g.PageUnit = GraphicsUnit.Display;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

        // The content rectangle is the sheet minus the margins: for A4 portrait about 827 units
        // wide, 10 mm margins of 39.37 each leave about 748.
        var pageWidthHi = e.PageBounds.Width;
        var pageHeightHi = e.PageBounds.Height;
        var marginLeftHi = MmToHi((float)_options.MarginLeftMm);
        var marginRightHi = MmToHi((float)_options.MarginRightMm);
        var marginTopHi = MmToHi((float)_options.MarginTopMm);
        var marginBottomHi = MmToHi((float)_options.MarginBottomMm);
        var contentLeft = marginLeftHi;
        var contentRight = pageWidthHi - marginRightHi;
        var contentTop = marginTopHi;
        var contentBottom = pageHeightHi - marginBottomHi;
        var contentWidth = contentRight - contentLeft;
        // Desired rows per column bucket in the info grid, passed through to DrawInfoFields.
        var fixFileRow = _options.FixFileRow;

        // The frame around the content area is drawn first on every page, including a page that
        // then fails to fit its header.
        DrawPageBorder(g, contentLeft, contentTop, contentRight, contentBottom);

        var y = contentTop;
        // Starts true when no header is configured, so the footer can still be drawn; with a
        // header it turns true only once the header has fitted.
        var headerDrawn = !_options.ShowHeader;

        // Closes the page: draws the footer when allowed, reports to the print system whether more
        // pages follow, and advances the page number only in that case.
        void FinishPage(bool hasMorePages)
        {
            if (headerDrawn && _options.ShowFooter)
            {
                DrawFooter(g, contentLeft, contentBottom, contentWidth);
            }

            e.HasMorePages = hasMorePages;
            if (hasMorePages)
            {
                _pageNumber++;
            }
        }

        // The header repeats on every page and occupies the top of the content area before any
        // block.
        if (_options.ShowHeader)
        {
            var headerTop = y;
            // A header that does not fit ends the page at once with more pages requested and no
            // footer.
            if (!DrawHeader(g, contentLeft, ref y, contentWidth, contentBottom))
            {
                FinishPage(hasMorePages: true);
                return;
            }

            if (ShouldHighlight(SectionNodeType.Header))
            {
                DrawSectionHighlight(g, contentLeft, headerTop, contentWidth, y - headerTop);
            }
            headerDrawn = true;
        }

        // Records the body's starting y, so the note and image renderers can tell whether they are
        // still at the top of an otherwise empty page.
        _pageBodyTop = y;
        // Read afresh on each page; a model without an explicit order gets the fixed default
        // sequence.
        var renderOrder = GetRenderOrder();
        while (_sectionCursor < renderOrder.Count)
        {
            var block = renderOrder[_sectionCursor];
            // Each renderer moves y down by what it drew and returns false when the block did not
            // fully fit; unknown block types are counted as done.
            var blockRendered = block.Type switch
            {
                SectionNodeType.ReportTitle => RenderReportTitle(g, block, contentLeft, ref y, contentWidth, contentBottom),
                SectionNodeType.InfoSection => RenderInfoSection(g, block, contentLeft, ref y, contentWidth, contentBottom, fixFileRow),
                SectionNodeType.DetailTable => RenderDetailTables(g, block, contentLeft, ref y, contentWidth, contentBottom),
                SectionNodeType.PlotSection => RenderPlotSection(g, block, contentLeft, ref y, contentWidth, contentBottom),
                SectionNodeType.SummaryTable => RenderSummaryTables(g, block, contentLeft, ref y, contentWidth, contentBottom),
                SectionNodeType.ImageSection => RenderImagesSection(g, block, contentLeft, ref y, contentWidth, contentBottom),
                SectionNodeType.SignatureSection => RenderSignatureSection(g, block, contentLeft, ref y, contentWidth, contentBottom),
                SectionNodeType.NoteSection => RenderNoteSection(g, block, contentLeft, ref y, contentWidth, contentBottom),
                _ => true
            };

            // The cursor is not advanced on failure, so the next page calls the same renderer,
            // which resumes from its stored per-key state.
            if (!blockRendered)
            {
                FinishPage(hasMorePages: true);
                return;
            }

            _sectionCursor++;
        }

        // Every block in the render order has completed, so this is the last page.
        FinishPage(hasMorePages: false);
    }

    /// <summary>
    /// Picks the footer text from the style: for example custom text "Batch 7" on page 3 becomes
    /// "Batch 7", four spaces, then the localised page text.
    /// </summary>
    private void DrawFooter(Graphics g, float left, float bottom, float width)
    {
        var pageText = LocalizationProvider.Format("PrintFooterPage", _pageNumber);
        var customText = _options.FooterText?.Trim() ?? string.Empty;
        var footerText = _options.FooterStyle switch
        {
            ReportFooterStyle.PageNumber => pageText,
            ReportFooterStyle.CustomText => customText,
            ReportFooterStyle.CustomTextWithPageNumber => string.IsNullOrWhiteSpace(customText)
                ? pageText
                : customText + "    " + pageText,
            _ => pageText
        };

        // A blank result, such as CustomText with no text configured, leaves the footer empty.
        if (string.IsNullOrWhiteSpace(footerText))
        {
            return;
        }

        // The footer sits 2 mm below the content bottom, inside the bottom margin, one body-font
        // line high.
        var footerGap = MmToHi(2);
        var footerTop = bottom + footerGap;
        var footerRect = new RectangleF(left, footerTop, width, _fontValue.GetHeight(g));
        using var footerBrush = new SolidBrush(Color.DimGray);
        using var footerFormat = new StringFormat
        {
            Alignment = ToHorizontalAlignment(_options.FooterAlignment)
        };
        g.DrawString(footerText, _fontValue, footerBrush, footerRect, footerFormat);
    }

    /// <summary>
    /// Only the horizontal part of the alignment matters; centre variants and any other value map
    /// to Center.
    /// </summary>
    private static StringAlignment ToHorizontalAlignment(ContentAlignment alignment)
    {
        return alignment switch
        {
            ContentAlignment.TopLeft or ContentAlignment.MiddleLeft or ContentAlignment.BottomLeft => StringAlignment.Near,
            ContentAlignment.TopRight or ContentAlignment.MiddleRight or ContentAlignment.BottomRight => StringAlignment.Far,
            _ => StringAlignment.Center,
        };
    }

    /// <summary>
    /// A non-empty SectionOrder from the model wins; otherwise the default sequence uses empty node
    /// ids, so state keys become type names and content comes from model-level fields.
    /// </summary>
    private IReadOnlyList<ReportSectionBlock> GetRenderOrder()
    {
        if (_model.SectionOrder is { Count: > 0 })
        {
            return _model.SectionOrder;
        }

        return
        [
            new ReportSectionBlock(string.Empty, SectionNodeType.ReportTitle),
            new ReportSectionBlock(string.Empty, SectionNodeType.InfoSection),
            new ReportSectionBlock(string.Empty, SectionNodeType.DetailTable),
            new ReportSectionBlock(string.Empty, SectionNodeType.SummaryTable),
            new ReportSectionBlock(string.Empty, SectionNodeType.PlotSection),
            new ReportSectionBlock(string.Empty, SectionNodeType.ImageSection),
            new ReportSectionBlock(string.Empty, SectionNodeType.SignatureSection),
            new ReportSectionBlock(string.Empty, SectionNodeType.NoteSection)
        ];
    }

    /// <summary>
    /// Node id when present, otherwise the type name; two id-less blocks of the same type therefore
    /// share one key and one set of resume state.
    /// </summary>
    private string GetSectionStateKey(ReportSectionBlock block)
    {
        if (!string.IsNullOrWhiteSpace(block.NodeId))
        {
            return block.NodeId;
        }

        return block.Type.ToString();
    }

    /// <summary>
    /// Returns null when the block has no id, the model has no content map, or the id is absent,
    /// and callers then fall back to model-level data.
    /// </summary>
    private ReportSectionContent? GetSectionContent(ReportSectionBlock block)
    {
        if (!string.IsNullOrWhiteSpace(block.NodeId) &&
            _model.SectionContent is not null &&
            _model.SectionContent.TryGetValue(block.NodeId, out var content))
        {
            return content;
        }

        return null;
    }

    /// <summary>
    /// Draws the info grid for a block, possibly across several pages, and marks the key as drawn
    /// before attempting it.
    /// </summary>
    private bool RenderInfoSection(
        Graphics g,
        ReportSectionBlock block,
        float left,
        ref float y,
        float width,
        float bottom,
        int fixFileRow)
    {
        var key = GetSectionStateKey(block);
        // Add returns false for a key drawn earlier in this job, so the block is skipped as
        // complete.
        if (!_renderedInfoSections.Add(key))
        {
            return true;
        }

        var content = GetSectionContent(block);
        // Block content overrides the model, and a null field inside the block content still falls
        // back to the model's value.
        var fields = content?.InfoFields ?? _model.InfoFields;
        var sectionTitle = content?.InfoSectionTitle ?? _infoSectionTitle;
        // The highlight covers only what was drawn on the page where the section finishes.
        var top = y;

        if (!DrawInfoFields(
            g,
            fields,
            sectionTitle,
            left,
            ref y,
            width,
            bottom,
            fixFileRow))
        {
            // The key is only kept once the whole section has been drawn. A failure removes it so
            // the section is tried again on the next page, from the first row not yet drawn.
            _renderedInfoSections.Remove(key);
            return false;
        }

        if (ShouldHighlight(SectionNodeType.InfoSection))
        {
            DrawSectionHighlight(g, left, top, width, y - top);
        }
        return true;
    }

    /// <summary>
    /// Draws the report title once per key, centred across the content width, with 4 mm of space
    /// below.
    /// </summary>
    private bool RenderReportTitle(Graphics g, ReportSectionBlock block, float left, ref float y, float width, float bottom)
    {
        var key = GetSectionStateKey(block);
        // A key drawn earlier in this job counts as complete without drawing again.
        if (!_renderedReportTitles.Add(key))
        {
            return true;
        }

        var title = GetSectionContent(block)?.ReportTitle ?? _model.Header.ReportTitle;
        // A blank title draws nothing but keeps its key marked as drawn.
        if (string.IsNullOrWhiteSpace(title))
        {
            return true;
        }

        var top = y;
        var titleHeight = _fontReportTitle.GetHeight(g) + MmToHi(4);
        // Title line plus its 4 mm gap must fit; otherwise the key is released so the title is
        // tried on the next page.
        if (y + titleHeight > bottom)
        {
            _renderedReportTitles.Remove(key);
            return false;
        }

        var titleRect = new RectangleF(left, y, width, _fontReportTitle.GetHeight(g));
        g.DrawString(title.Trim(), _fontReportTitle, Brushes.Black, titleRect, _formatTopCenter);
        y += titleHeight;

        if (ShouldHighlight(SectionNodeType.ReportTitle))
        {
            DrawSectionHighlight(g, left, top, width, y - top);
        }
        return true;
    }

    /// <summary>
    /// Draws one plot per block; DrawPlot either draws the whole image or nothing, so there is no
    /// partial state to store here.
    /// </summary>
    private bool RenderPlotSection(Graphics g, ReportSectionBlock block, float left, ref float y, float width, float bottom)
    {
        var key = GetSectionStateKey(block);
        var plot = GetSectionContent(block)?.Plot ?? _model.Plot;

        var top = y;
        if (!DrawPlot(g, key, plot, left, ref y, width, bottom))
        {
            return false;
        }

        if (ShouldHighlight(SectionNodeType.PlotSection))
        {
            DrawSectionHighlight(g, left, top, width, y - top);
        }
        return true;
    }

    /// <summary>
    /// Resumes the block's image list at its stored index and saves the index DrawImages leaves,
    /// whether or not every image fitted.
    /// </summary>
    private bool RenderImagesSection(Graphics g, ReportSectionBlock block, float left, ref float y, float width, float bottom)
    {
        var key = GetSectionStateKey(block);
        var images = GetSectionContent(block)?.Images ?? _model.Images;
        var index = _imageIndices.TryGetValue(key, out var storedIndex) ? storedIndex : 0;
        // An empty list or a finished list completes immediately without adding space.
        if (index >= images.Count)
        {
            return true;
        }

        // A 1 mm top gap and 1 mm indent precede the images; DrawImages allows for this gap when
        // judging whether it is at the top of a page.
        y += MmToHi(1);
        var result = DrawImages(g, images, ref index, left + MmToHi(1), ref y, width, bottom);
        _imageIndices[key] = index;
        return result;
    }

    /// <summary>
    /// Draws the signature row once per key; when ShowSign is off the block counts as complete
    /// without drawing.
    /// </summary>
    private bool RenderSignatureSection(Graphics g, ReportSectionBlock block, float left, ref float y, float width, float bottom)
    {
        var key = GetSectionStateKey(block);
        if (_renderedSignatures.Contains(key) || !_options.ShowSign)
        {
            return true;
        }

        var top = y;
        // The key is added only after the row has fitted, so a row that did not fit is retried on
        // the next page.
        if (!RenderSignatureLine(g, left, ref y, width, bottom))
        {
            return false;
        }

        if (ShouldHighlight(SectionNodeType.SignatureSection))
        {
            DrawSectionHighlight(g, left, top, width, y - top);
        }
        _renderedSignatures.Add(key);
        return true;
    }

    /// <summary>
    /// Draws a boxed note with optional title; a block with neither title nor text counts as
    /// complete.
    /// </summary>
    private bool RenderNoteSection(Graphics g, ReportSectionBlock block, float left, ref float y, float width, float bottom)
    {
        var content = GetSectionContent(block);
        var noteTitle = content?.NoteTitle ?? _model.NoteTitle ?? string.Empty;
        var noteText = content?.NoteText ?? _model.NoteText ?? string.Empty;
        if (string.IsNullOrEmpty(noteText) && string.IsNullOrEmpty(noteTitle))
        {
            return true;
        }

        var top = y;
        // The box is inset from both content edges; pagination of the body is handled inside
        // RenderNoteBox_Simple.
        if (!RenderNoteBox_Simple(g, noteTitle, noteText, left + 10, ref y, width - 20, bottom))
        {
            return false;
        }

        if (ShouldHighlight(SectionNodeType.NoteSection))
        {
            DrawSectionHighlight(g, left + MmToHi(10), top, width - MmToHi(20), y - top);
        }
        return true;
    }

    /// <summary>
    /// Unpacks a font spec into family, size and style.
    /// </summary>
    private static Font CreateFont(FontSpec spec)
    {
        return CreateFont(spec.FontFamily, spec.Size, spec.Style);
    }

    /// <summary>
    /// Sizes below 4 points are raised to 4; if constructing the font throws, a fixed fallback
    /// family is used at the same size and style.
    /// </summary>
    private static Font CreateFont(string family, double size, FontStyle style)
    {
        var safeSize = (float)Math.Max(4, size);
        try
        {
            return new Font(family, safeSize, style, GraphicsUnit.Point);
        }
        catch
        {
            return new Font("Microsoft YaHei UI", safeSize, style, GraphicsUnit.Point);
        }
    }

    /// <summary>
    /// Draws a block's detail table segments in turn, resuming from the stored segment and row and
    /// saving them again if a page runs out.
    /// </summary>
    private bool RenderDetailTables(Graphics g, ReportSectionBlock block, float left, ref float y, float width, float bottom)
    {
        var key = GetSectionStateKey(block);
        var tables = GetSectionContent(block)?.DetailTables ?? _model.DetailTables;
        // Missing state means the block has not started: segment 0, row 0.
        var section = _detailSectionIndices.TryGetValue(key, out var storedSection) ? storedSection : 0;
        var row = _detailRowIndices.TryGetValue(key, out var storedRow) ? storedRow : 0;

        while (section < tables.Count)
        {
            var tableSection = tables[section];
            // Segments with no columns or no rows draw nothing and are skipped.
            if (tableSection.Columns.Count == 0 || tableSection.Rows.Count == 0)
            {
                section++;
                row = 0;
                continue;
            }

            // Only the segment at index 0 carries a title; an empty segment 0 means no title is
            // drawn for the block.
            var renderTitle = section == 0;
            var top = y;
            if (!DrawTable(g, tableSection, ref row, left, ref y, width, bottom, renderTitle))
            {
                // For example, segment 1 stopped at row 12 resumes on the next page at that row,
                // with the header row drawn again and no title.
                _detailSectionIndices[key] = section;
                _detailRowIndices[key] = row;
                return false;
            }

            if (ShouldHighlight(SectionNodeType.DetailTable))
            {
                DrawSectionHighlight(g, left, top, width, y - top);
            }
            section++;
            row = 0;
        }

        // Stores the finished position, so a repeat of this key later in the order finds no
        // segments left.
        _detailSectionIndices[key] = section;
        _detailRowIndices[key] = row;
        return true;
    }

    /// <summary>
    /// Same segment-by-segment pagination as the detail tables, using the summary state
    /// dictionaries.
    /// </summary>
    private bool RenderSummaryTables(Graphics g, ReportSectionBlock block, float left, ref float y, float width, float bottom)
    {
        var key = GetSectionStateKey(block);
        var tables = GetSectionContent(block)?.SummaryTables ?? _model.SummaryTableSegments;
        // With no segments the single summary table is used, or an empty default-titled table that
        // the loop below skips because it has no columns.
        if (tables is null || tables.Count == 0)
        {
            tables = [_model.SummaryTable ?? new TableSection(LocalizationProvider.T("ReportSummaryDefaultTitle"), [], [])];
        }

        var section = _summarySectionIndices.TryGetValue(key, out var storedSection) ? storedSection : 0;
        var row = _summaryRowIndices.TryGetValue(key, out var storedRow) ? storedRow : 0;

        while (section < tables.Count)
        {
            var tableSection = tables[section];
            if (tableSection.Columns.Count == 0 || tableSection.Rows.Count == 0)
            {
                section++;
                row = 0;
                continue;
            }

            var renderTitle = section == 0;
            var top = y;
            if (!DrawTable(g, tableSection, ref row, left, ref y, width, bottom, renderTitle))
            {
                _summarySectionIndices[key] = section;
                _summaryRowIndices[key] = row;
                return false;
            }

            if (ShouldHighlight(SectionNodeType.SummaryTable))
            {
                DrawSectionHighlight(g, left, top, width, y - top);
            }
            section++;
            row = 0;
        }

        _summarySectionIndices[key] = section;
        _summaryRowIndices[key] = row;
        return true;
    }

    /// <summary>
    /// Frames the content rectangle with a 0.2 mm pen, leaving the margins outside.
    /// </summary>
    private void DrawPageBorder(Graphics g, float left, float top, float right, float bottom)
    {
        using var pen = new Pen(Color.Black, MmToHi(0.2f));
        g.DrawRectangle(pen, left, top, right - left, bottom - top);
    }

    /// <summary>
    /// Lays out the header band: logo at the left, date right-aligned at the band's bottom, then a
    /// rule and a 4 mm gap. Returns false without drawing when the band does not fit.
    /// </summary>
    private bool DrawHeader(Graphics g, float left, ref float y, float width, float bottom)
    {
        var bottomGap = MmToHi(4);
        var configuredHeaderHeight = MmToHi((float)_options.HeaderHeightMm);
        var rightMargin = MmToHi(2);
        // Caps the logo's height at the configured height minus 1 mm, but never below 6 mm: a 15
        // mm header allows 14 mm, about 55.1 units.
        var minHeaderContentHeight = Math.Max(configuredHeaderHeight - MmToHi(1), MmToHi(6));

        var dateText = string.Empty;
        var dateHeight = 0f;
        var dateWidth = 0f;
        // Reserves 6 mm plus the measured date width at the right, so the scaled logo does not run
        // into the date.
        var reservedRightWidth = MmToHi(6);

        if (_options.ShowDate)
        {
            dateText = ReportDateFormatHelper.Format(_model.Header.ReportTime, _options.DateFormat);
            dateHeight = _fontValue.GetHeight(g);
            dateWidth = g.MeasureString(dateText, _fontValue).Width;
            reservedRightWidth += dateWidth;
        }

        Image? logoImage = null;
        var logoWidthHi = 0f;
        var logoHeightHi = 0f;

        // The logo file is loaded on every page and disposed after drawing or on any failure.
        if (_model.Header.LogoVisible &&
            !string.IsNullOrWhiteSpace(_model.Header.LogoPath) &&
            File.Exists(_model.Header.LogoPath))
        {
            try
            {
                logoImage = Image.FromFile(_model.Header.LogoPath);

                // A resolution reported as zero or less is treated as 96 dpi, so the size
                // conversion below has a usable divisor.
                var horizontalResolution = logoImage.HorizontalResolution <= 0 ? 96 : logoImage.HorizontalResolution;
                var verticalResolution = logoImage.VerticalResolution <= 0 ? 96 : logoImage.VerticalResolution;

                // Pixels divided by dpi gives inches, times 100 gives hundredths: 300 px at 96 dpi
                // is 312.5 units.
                var sourceWidthHi = logoImage.Width / horizontalResolution * 100f;
                var sourceHeightHi = logoImage.Height / verticalResolution * 100f;

                if (sourceWidthHi > 0 && sourceHeightHi > 0)
                {
                    var availableLogoWidth = Math.Max(0, width - reservedRightWidth);
                    var availableLogoHeight = minHeaderContentHeight;

                    var scaleByWidth = availableLogoWidth / sourceWidthHi;
                    var scaleByHeight = availableLogoHeight / sourceHeightHi;
                    // The smaller fit wins: a 312.5 by 156.25 logo with 55.1 units of height
                    // allowed scales by 0.353, to about 110 by 55.1.
                    var displayScale = Math.Min(scaleByWidth, scaleByHeight);

                    // A non-positive or infinite scale, such as when no width is left beside the
                    // date, falls back to 1.
                    if (float.IsInfinity(displayScale) || displayScale <= 0)
                    {
                        displayScale = 1f;
                    }

                    // Scaling is capped at 1, so a small logo is never enlarged.
                    if (displayScale > 1f)
                    {
                        displayScale = 1f;
                    }

                    logoWidthHi = sourceWidthHi * displayScale;
                    logoHeightHi = sourceHeightHi * displayScale;
                }
            }
            catch
            {
                logoImage?.Dispose();
                logoImage = null;
                logoWidthHi = 0f;
                logoHeightHi = 0f;
            }
        }

        // The band is as tall as the tallest of the date line, the logo and the configured height.
        var contentHeight = Math.Max(
            _options.ShowDate ? dateHeight : 0f,
            logoHeightHi);

        contentHeight = Math.Max(contentHeight, configuredHeaderHeight);

        // Nothing is drawn when the band does not fit; the logo is released before returning.
        if (y + contentHeight > bottom)
        {
            logoImage?.Dispose();
            return false;
        }

        var xCursor = left;

        if (logoImage is not null)
        {
            g.DrawImage(
                logoImage,
                xCursor,
                y,
                logoWidthHi,
                logoHeightHi);

            // The date area starts 4 mm to the right of the logo.
            xCursor += logoWidthHi + MmToHi(4);
            logoImage.Dispose();
        }

        if (_options.ShowDate)
        {
            // The date rectangle runs from after the logo to 2 mm short of the right edge, and its
            // bottom lines up with the band's bottom.
            var dateRectRight = left + width - rightMargin;
            var dateRectWidth = dateRectRight - xCursor;
            var dateRect = new RectangleF(
                xCursor,
                y + (contentHeight - dateHeight),
                dateRectWidth,
                dateHeight);

            g.DrawString(
                dateText,
                _fontValue,
                Brushes.Black,
                dateRect,
                _formatTopRight);
        }

        // The rule sits directly under the band, across the full content width.
        var lineY = y + contentHeight;
        using (var pen = new Pen(Color.Black, MmToHi(0.2f)))
        {
            g.DrawLine(pen, left, lineY, left + width, lineY);
        }

        // The following content starts 4 mm below the rule.
        y += contentHeight + bottomGap;
        return true;
    }

    /// <summary>
    /// Draws fields as a grid filled column by column, with up to desiredRows rows per column
    /// bucket. It resumes from _infoRowCursor when a page break split the grid, and the title
    /// appears only when the grid starts.
    /// </summary>
    private bool DrawInfoFields(
        Graphics g,
        IReadOnlyList<InfoField> fields,
        string sectionTitle,
        float left,
        ref float y,
        float width,
        float bottom,
        int desiredRows)
    {
        // The title is drawn only at row 0, so a grid continuing onto a new page does not repeat
        // it.
        if (_infoRowCursor == 0 && !string.IsNullOrWhiteSpace(sectionTitle))
        {
            var sectionHeight = _fontSectionTitle.GetHeight(g) + MmToHi(2);
            if (y + sectionHeight > bottom)
            {
                return false;
            }

            var rect = new RectangleF(left, y, width, _fontSectionTitle.GetHeight(g));
            g.DrawString(sectionTitle, _fontSectionTitle, Brushes.Black, rect, _formatTopLeft);
            y += sectionHeight;
        }

        // No fields means only the title, if any, is drawn.
        if (fields is null || fields.Count == 0)
        {
            return true;
        }

        // The widest WidthMm across all fields sets the label column; a non-positive maximum falls
        // back to 60 mm.
        var maxLabelMm = fields.Max(f => f.WidthMm);
        if (maxLabelMm <= 0)
        {
            maxLabelMm = 60;
        }

        var labelColumnWidthHi = MmToHi((float)maxLabelMm);
        var labelNamesMaxWidth = 0f;
        // Measures the widest label, colon included, plus 1 mm; blank labels are ignored.
        foreach (var field in fields)
        {
            if (string.IsNullOrWhiteSpace(field.Label))
            {
                continue;
            }

            var labelText = field.Label.Trim() + ":";
            var labelWidth = g.MeasureString(labelText, _fontInfoLabel).Width + MmToHi(1);
            if (labelWidth > labelNamesMaxWidth)
            {
                labelNamesMaxWidth = labelWidth;
            }
        }

        // A value column must at least fit four digits plus 4 mm and never less than 15 mm.
        var valueColumnMinWidthHi = g.MeasureString("0000", _fontInfoValue).Width + MmToHi(4);
        valueColumnMinWidthHi = Math.Max(valueColumnMinWidthHi, MmToHi(15));

        // A bucket must fit either the configured label width or the widest label plus a value
        // column, whichever is larger.
        var fieldCellMinWidthHi = Math.Max(
            labelColumnWidthHi,
            labelNamesMaxWidth + valueColumnMinWidthHi);

        // Buckets per page is how many minimum cells fit across the width, at least 1 and at most
        // the field count.
        var maxFieldBucketsPerPage = Math.Max(
            1,
            (int)Math.Floor(width / Math.Max(fieldCellMinWidthHi, 1)));
        var maxFieldBucketsForData = Math.Min(maxFieldBucketsPerPage, fields.Count);

        // With 10 fields, desiredRows 3 and room for 4 buckets, 4 buckets of 3 rows are used; with
        // room for only 2, 2 times 3 is under 10, so rows grow to 5.
        var rowsPerBucket = Math.Max(1, desiredRows);
        var bucketsNeeded = (int)Math.Ceiling(fields.Count / (double)rowsPerBucket);
        var fieldBucketsPerPage = Math.Max(1, Math.Min(maxFieldBucketsForData, bucketsNeeded));
        var desiredRowCount = rowsPerBucket;

        if (fieldBucketsPerPage * desiredRowCount < fields.Count)
        {
            fieldBucketsPerPage = Math.Max(1, maxFieldBucketsForData);
            desiredRowCount = (int)Math.Ceiling(fields.Count / (double)fieldBucketsPerPage);
        }

        // Buckets share the width equally, so a cell may be wider than its minimum.
        var columnWidthHi = width / fieldBucketsPerPage;

        var labelHeight = _fontInfoLabel.GetHeight(g);
        var valueHeight = _fontInfoValue.GetHeight(g);
        // Row height is the configured line height, raised to the taller of the label and value
        // fonts.
        var rowHeight = Math.Max(MmToHi((float)_options.InfoLineHeightMm), Math.Max(labelHeight, valueHeight));
        // 2 mm separates drawn rows; the gap is not part of the fit test.
        var rowGap = MmToHi(2);

        // Resumes at the stored row; if a row does not fit, its index is kept so the next page
        // continues there.
        for (var row = _infoRowCursor; row < desiredRowCount; row++)
        {
            if (y + rowHeight > bottom)
            {
                _infoRowCursor = row;
                return false;
            }

            var rendered = false;
            for (var bucket = 0; bucket < fieldBucketsPerPage; bucket++)
            {
                // Fields fill columns first: with 5 rows, bucket 1 row 2 holds field 7.
                var fieldIndex = bucket * desiredRowCount + row;
                if (fieldIndex >= fields.Count)
                {
                    // Slots past the last field stay empty, and a row with no field at all does
                    // not move y.
                    continue;
                }

                rendered = true;
                var field = fields[fieldIndex];
                var columnLeft = left + bucket * columnWidthHi;
                var labelText = field.Label?.Trim() ?? string.Empty;
                var valueText = field.Value ?? string.Empty;

                var displayLabel = string.IsNullOrEmpty(labelText)
                    ? string.Empty
                    : labelText + ":";

                // The label takes its measured width, capped so the value keeps its minimum when
                // the bucket allows it.
                var labelWidthHi = 0f;
                if (!string.IsNullOrEmpty(displayLabel))
                {
                    labelWidthHi = g.MeasureString(displayLabel, _fontInfoLabel).Width + MmToHi(1);
                    var maxLabelWidthHi = columnWidthHi - valueColumnMinWidthHi;
                    if (maxLabelWidthHi > 0)
                    {
                        labelWidthHi = Math.Min(labelWidthHi, maxLabelWidthHi);
                    }
                }

                if (!string.IsNullOrEmpty(displayLabel))
                {
                    var labelRect = new RectangleF(columnLeft, y, labelWidthHi, rowHeight);
                    g.DrawString(displayLabel, _fontInfoLabel, Brushes.Black, labelRect, _formatCenterLeft);
                }

                // The value gets the rest of the bucket; if that is under the minimum, the value
                // keeps the minimum and the label shrinks, down to zero.
                var valueWidthHi = columnWidthHi - labelWidthHi;
                if (valueWidthHi < valueColumnMinWidthHi)
                {
                    valueWidthHi = valueColumnMinWidthHi;
                    labelWidthHi = Math.Max(0, columnWidthHi - valueWidthHi);
                }

                var valueRect = new RectangleF(columnLeft + labelWidthHi, y, valueWidthHi, rowHeight);
                g.DrawString(valueText, _fontInfoValue, Brushes.Black, valueRect, _formatCenterLeft);
            }

            if (rendered)
            {
                y += rowHeight + rowGap;
            }
        }

        // One cursor serves every info block; resetting it here lets the next info block start
        // from row 0.
        _infoRowCursor = 0;
        return true;
    }

    /// <summary>
    /// Draws a table from rowIndex on, advancing rowIndex by reference, and returns false when the
    /// page fills. Before drawing anything it needs room for the title (only when starting), the
    /// header row and one data row.
    /// </summary>
    private bool DrawTable(
        Graphics g,
        TableSection table,
        ref int rowIndex,
        float left,
        ref float y,
        float width,
        float bottom,
        bool renderTitle)
    {
        // A table without rows, or one already finished, completes at once.
        if (table is null || table.Rows.Count == 0)
        {
            return true;
        }

        if (rowIndex >= table.Rows.Count)
        {
            return true;
        }

        var rowHeight = MmToHi((float)_options.TableRowHeightMm);
        // A header row height of zero or less means the header uses the data row height.
        var headerRowHeight = _options.TableHeaderRowHeightMm > 0
            ? MmToHi((float)_options.TableHeaderRowHeightMm)
            : rowHeight;
        var tableBottomPadding = MmToHi(4);
        var titleHeight = 0f;

        // The title is drawn only when the table starts; continuation pages begin with the header
        // row.
        if (renderTitle && rowIndex == 0)
        {
            titleHeight = _fontSectionTitle.GetHeight(g) + MmToHi(2);
        }

        var minimumHeight = titleHeight + headerRowHeight + rowHeight;
        if (rowIndex >= table.Rows.Count)
        {
            minimumHeight = titleHeight + headerRowHeight;
        }

        if (y + minimumHeight > bottom)
        {
            return false;
        }

        var startY = y;

        if (renderTitle && rowIndex == 0)
        {
            var titleRect = new RectangleF(left, y, width, _fontSectionTitle.GetHeight(g));
            g.DrawString(table.Title, _fontSectionTitle, Brushes.Black, titleRect, _formatTopLeft);
            y += titleHeight;
        }

        // Column widths are recomputed on every page from the same content, so they do not change
        // between pages.
        var columnWidths = CalculateColumnWidths(g, table, width);
        // The header row repeats on every page the table spans.
        if (!DrawTableHeaderRow(g, table, columnWidths, left, ref y, width, bottom, headerRowHeight))
        {
            y = startY;
            return false;
        }

        var renderedAnyRow = false;
        while (rowIndex < table.Rows.Count)
        {
            // When rows stop fitting, rowIndex keeps the first undrawn row; y is rewound to startY
            // only if this page drew no data row.
            if (y + rowHeight > bottom)
            {
                if (!renderedAnyRow)
                {
                    y = startY;
                }

                return false;
            }

            DrawTableDataRow(g, table, rowIndex, columnWidths, left, y, rowHeight);
            y += rowHeight;
            rowIndex++;
            renderedAnyRow = true;
        }

        // The 4 mm bottom padding is added only after the last row.
        y += tableBottomPadding;
        return true;
    }

    /// <summary>
    /// Draws one header cell per column with centred text, framed only in Full border mode;
    /// RowLines mode draws no header lines.
    /// </summary>
    private bool DrawTableHeaderRow(
        Graphics g,
        TableSection table,
        float[] columnWidths,
        float left,
        ref float y,
        float width,
        float bottom,
        float headerHeight)
    {
        if (y + headerHeight > bottom)
        {
            return false;
        }

        var xCursor = left;
        for (var i = 0; i < table.Columns.Count; i++)
        {
            var columnWidth = columnWidths[i];
            var cellRect = new RectangleF(xCursor, y, columnWidth, headerHeight);
            if (UsesFullTableBorders)
            {
                g.DrawRectangle(Pens.Black, cellRect.X, cellRect.Y, cellRect.Width, cellRect.Height);
            }
            g.DrawString(table.Columns[i].Header, _fontTableHeader, Brushes.Black, cellRect, _formatCenter);
            xCursor += columnWidth;
        }

        y += headerHeight;
        return true;
    }

    /// <summary>
    /// Draws one data row. Missing or empty cells show "-", colour-swatch columns draw a circle
    /// plus optional label, and the border style decides the frames or lines.
    /// </summary>
    private void DrawTableDataRow(
        Graphics g,
        TableSection table,
        int rowIndex,
        float[] columnWidths,
        float left,
        float y,
        float rowHeight)
    {
        var row = table.Rows[rowIndex];
        var xCursor = left;
        Pen? tablePen = null;
        float firstRichColumnX = float.NaN;
        float lastRichColumnRightX = float.NaN;

        // A thin 0.1 mm pen is needed only for RowLines mode and is released in the finally block.
        if (UsesRowLineBorders)
        {
            tablePen = new Pen(Color.Black, MmToHi(0.1f));
        }

        try
        {
            for (var i = 0; i < table.Columns.Count; i++)
            {
                var columnWidth = columnWidths[i];
                var cellRect = new RectangleF(xCursor, y, columnWidth, rowHeight);
                var column = table.Columns[i];
                // Decoration decides which cells get frames in Full mode and which columns the
                // horizontal lines span in RowLines mode.
                var decorateColumn = ShouldDecorateDataColumn(table, column, i);
                if (UsesFullTableBorders && decorateColumn)
                {
                    g.DrawRectangle(Pens.Black, cellRect.X, cellRect.Y, cellRect.Width, cellRect.Height);
                }
                else if (UsesRowLineBorders && decorateColumn)
                {
                    // Tracks the left edge of the first decorated cell and the right edge of the
                    // last, which bound the row lines.
                    if (float.IsNaN(firstRichColumnX))
                    {
                        firstRichColumnX = cellRect.X;
                    }

                    lastRichColumnRightX = cellRect.Right;
                }

                // Cells beyond the row's length or empty cells show a dash.
                var value = i < row.Cells.Count && !string.IsNullOrEmpty(row.Cells[i])
                    ? row.Cells[i]
                    : "-";

                // A swatch cell needs a parsable colour; otherwise the raw value is drawn centred
                // as text.
                if (column.CellKind == TableCellKind.ColorSwatch &&
                    TryParseColorPayload(value, out var color, out var colorLabel))
                {
                    // The swatch is the row height minus 4 mm, capped at 10 mm: an 8 mm row gives
                    // 4 mm. It is inset 2 mm and centred vertically.
                    var swatchSize = Math.Min(rowHeight - MmToHi(4), MmToHi(10));
                    var swatchRect = new RectangleF(
                        cellRect.X + MmToHi(2),
                        cellRect.Y + (cellRect.Height - swatchSize) / 2,
                        swatchSize,
                        swatchSize);
                    ColorSwatchHelper.DrawCircle(g, swatchRect, color);

                    if (!string.IsNullOrWhiteSpace(colorLabel))
                    {
                        // The label starts 2 mm after the swatch and uses the remaining cell
                        // width.
                        var textRect = new RectangleF(
                            swatchRect.Right + MmToHi(2),
                            cellRect.Y,
                            cellRect.Width - (swatchRect.Width + MmToHi(4)),
                            rowHeight);
                        g.DrawString(colorLabel, _fontTableCell, Brushes.Black, textRect, _formatCenterLeft);
                    }
                }
                else
                {
                    var format = _formatCenter;
                    g.DrawString(value, _fontTableCell, Brushes.Black, cellRect, format);
                }
                xCursor += columnWidth;
            }

            // RowLines draws a line at the top and at the bottom of the row across the decorated
            // span; neighbouring rows share the same y for these lines.
            if (UsesRowLineBorders && tablePen is not null && !float.IsNaN(firstRichColumnX) && lastRichColumnRightX > firstRichColumnX)
            {
                g.DrawLine(tablePen, firstRichColumnX, y, lastRichColumnRightX, y);
                g.DrawLine(tablePen, firstRichColumnX, y + rowHeight, lastRichColumnRightX, y + rowHeight);
            }
        }
        finally
        {
            tablePen?.Dispose();
        }
    }

    /// <summary>
    /// Draws the note box, splitting the body across pages when the box is taller than an empty
    /// page. Held text lives in _pendingNoteText, and the method returns false whenever text
    /// remains for a later page.
    /// </summary>
    private bool RenderNoteBox_Simple(Graphics g, string title, string text, float left, ref float y, float width, float bottom)
    {
        var titleText = string.IsNullOrWhiteSpace(title) ? string.Empty : title.Trim();
        // Text held from the previous page takes priority over the block's own text.
        var bodyText = _pendingNoteText ?? text ?? string.Empty;
        // A blank body still reserves space by line count: "\n\n" reserves three lines of body
        // height.
        var logicalLineCount = Math.Max(1, CountLogicalLines(bodyText));
        var hasBodyContent = !string.IsNullOrWhiteSpace(bodyText) && bodyText.Any(ch => !char.IsWhiteSpace(ch));
        // Title and body are measured 8 units narrower than the box, with 2 mm under the title and
        // 4 mm of body padding.
        var titleSize = string.IsNullOrWhiteSpace(titleText)
            ? SizeF.Empty
            : g.MeasureString(titleText, _fontSectionTitle, (int)(width - 8));
        var textSize = hasBodyContent
            ? g.MeasureString(bodyText, _fontValue, (int)(width - 8))
            : new SizeF(0, _fontValue.GetHeight(g) * logicalLineCount);
        var titleHeight = string.IsNullOrWhiteSpace(titleText) ? 0 : titleSize.Height + MmToHi(2);
        var textHeight = textSize.Height + MmToHi(4);
        var totalHeight = titleHeight + textHeight;

        string? remainder = null;
        if (y + totalHeight > bottom)
        {
            // A box not at the top of the page, or one with a blank body, is never split.
            if (y > _pageBodyTop || !hasBodyContent)
            {
                // A note box that fits an empty page is never split. When the whole box does not
                // fit, the body is held and the section moves intact to the next page.
                _pendingNoteText = bodyText;
                return false;
            }

            // A box taller than an empty page fills the rest of this page and carries the
            // remaining body text over.
            totalHeight = bottom - y;
            textHeight = totalHeight - titleHeight;
            g.MeasureString(bodyText, _fontValue, new SizeF(width - 8, Math.Max(1, textHeight - MmToHi(4))), _formatTopLeft, out var fittedChars, out _);
            // At least one character is drawn, so every page makes progress: with 2000 characters
            // of which 700 fit, 700 are drawn and 1300 are held.
            fittedChars = Math.Max(1, fittedChars);
            remainder = fittedChars < bodyText.Length ? bodyText[fittedChars..] : null;
            bodyText = bodyText[..fittedChars];
        }

        // The held body from the previous page is already in bodyText; the hold then keeps only
        // text still to draw, so later pages draw from the block's own text.
        var renderText = bodyText;
        // Null once the whole body is drawn, which also clears any earlier hold.
        _pendingNoteText = remainder;

        // The outline covers the whole box; a title is centred with a rule beneath it spanning the
        // full box width.
        g.DrawRectangle(Pens.Black, left, y, width, totalHeight);
        var innerLeft = left + MmToHi(1);
        var innerWidth = width - MmToHi(2);
        var currentY = y + MmToHi(1);

        if (!string.IsNullOrWhiteSpace(titleText))
        {
            var titleRect = new RectangleF(innerLeft, currentY, innerWidth, titleHeight);
            using var titleFormat = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Near
            };
            g.DrawString(titleText, _fontSectionTitle, Brushes.Black, titleRect, titleFormat);
            currentY += titleHeight;
            g.DrawLine(Pens.Black, left, currentY, left + width, currentY);
        }

        if (hasBodyContent)
        {
            using var textFormat = new StringFormat
            {
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Near
            };
            // The body is inset 1 mm inside the box and its height is clamped at zero.
            var textRect = new RectangleF(innerLeft, currentY + MmToHi(1), innerWidth, Math.Max(0, textHeight - MmToHi(2)));
            g.DrawString(renderText, _fontValue, Brushes.Black, textRect, textFormat);
        }

        y += totalHeight;
        // False while text remains, so the section cursor stays on this block and the next page
        // continues from the held text.
        return remainder is null;
    }

    /// <summary>
    /// Counts lines treating CRLF, CR and LF each as one break: "a\r\nb\rc" has 3; an empty string
    /// counts as 1.
    /// </summary>
    private static int CountLogicalLines(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 1;
        }

        var normalized = text.Replace("\r\n", "\n").Replace('\r', '\n');
        return Math.Max(1, normalized.Split('\n').Length);
    }

    /// <summary>
    /// 渲染标准签名：姓名 + 线条 + 姓名 + 线条
    /// </summary>
    private bool RenderSignatureLine(Graphics g, float left, ref float y, float width, float bottom)
    {
        // The signature row takes a fixed 10 mm and is drawn whole or not at all.
        var sigHeight = MmToHi(10);
        if (y + sigHeight > bottom)
        {
            return false;
        }

        // Each side is inset 10 mm from its content edge, and each name is followed by a 40 mm
        // line; the pen width 1 is one hundredth of an inch.
        var margin = MmToHi(10);
        var lineWidth = MmToHi(40);
        using var pen = new Pen(Color.Black, 1);

        // 测量姓名文字宽度以便线条紧贴文字的末尾
        var leftNameSize = g.MeasureString(ModuleDeclare.Name1, _fontSectionTitle);
        var rightNameSize = g.MeasureString(ModuleDeclare.Name2, _fontSectionTitle);

        // Names are drawn 2 mm below the row top; each line sits at the bottom of the measured
        // name height, 2 units higher.
        var lineY = y + MmToHi(2);
        var textY = lineY + leftNameSize.Height - 2;

        // --- 左侧签名 ---
        var leftTextX = left + margin;
        g.DrawString(ModuleDeclare.Name1, _fontSectionTitle, Brushes.Black, leftTextX, lineY);
        
        // 线条紧贴文字末尾
        var leftLineX = leftTextX + leftNameSize.Width;
        g.DrawLine(pen, leftLineX, textY, leftLineX + lineWidth, textY);

        // --- 右侧签名 ---
        // 计算右侧名字和右侧线条的总宽度，以此为基准对齐右边缘
        var rightBlockWidth = rightNameSize.Width + lineWidth;
        // The right name and its line form one block whose end lies 10 mm inside the right edge.
        var rightStartX = left + width - margin - rightBlockWidth;

        g.DrawString(ModuleDeclare.Name2, _fontSectionTitle, Brushes.Black, rightStartX, lineY);
        
        var rightLineX = rightStartX + rightNameSize.Width;
        g.DrawLine(pen, rightLineX, textY, rightLineX + lineWidth, textY);

        y += sigHeight;
        return true;
    }


    /// <summary>
    /// Only a null column is left undecorated; the table and index do not affect the result.
    /// </summary>
    private static bool ShouldDecorateDataColumn(TableSection table, TableColumn column, int columnIndex)
    {
        if (column is null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Keeps only the first line of a header, with carriage returns removed and trimmed:
    /// "Force\n(N)" becomes "Force"; a blank header becomes empty.
    /// </summary>
    private static string NormalizeHeader(string? header)
    {
        if (string.IsNullOrWhiteSpace(header))
        {
            return string.Empty;
        }

        var text = header.Replace("\r", string.Empty);
        var lineBreakIndex = text.IndexOf('\n');
        if (lineBreakIndex >= 0)
        {
            text = text[..lineBreakIndex];
        }

        return text.Trim();
    }

    /// <summary>
    /// True when the trimmed header matches the specimen localiser, a fixed English or fixed
    /// literal word, or one of the two localised sample titles, ignoring case.
    /// </summary>
    private static bool IsSampleColumnHeader(string header)
    {
        header = header.Trim();
        var sampleTitle = LocalizationProvider.T("ReportHeaderSample");
        var sampleNoTitle = LocalizationProvider.T("ReportHeaderSampleNo");
        var trimmed = header.Trim();
        return SpecimenLabelLocalizer.MatchesSpecimen(trimmed)
            || trimmed.Equals("Sample", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Specimen", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals(sampleTitle, StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("试样号", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("TestNo", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals(sampleNoTitle, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// 渲染折线图图片，渲染结果按区块缓存。
    /// </summary>
    private bool DrawPlot(Graphics g, string stateKey, PlotSection plot, float left, ref float y, float width, float bottom)
    {
        // A missing plot or plot model counts as complete, so the block draws nothing.
        if (plot is null || plot.Model is null)
        {
            return true;
        }

        // The bitmap is rendered once per key and reused, including when it did not fit and is
        // retried on the next page.
        if (!_plotImages.TryGetValue(stateKey, out var cachedPlot))
        {
            var rendered = RenderPlot(plot, width);
            // When no image can be produced, the block counts as complete.
            if (rendered is null)
            {
                return true;
            }

            cachedPlot = rendered.Value;
            _plotImages[stateKey] = cachedPlot;
        }

        // The 4 mm gap below the plot is added after drawing and is not part of the fit test.
        var plotHeight = cachedPlot.MaxHeight + MmToHi(4);

        // 空间不够就推到下一页
        if (y + cachedPlot.MaxHeight > bottom)
        {
            return false;
        }

        // The bitmap is stretched to the full content width at its stored height.
        g.DrawImage(cachedPlot.Image, left, y, width, cachedPlot.MaxHeight);
        y += plotHeight;
        return true;
    }

    /// <summary>
    /// Releases every cached plot bitmap and empties the cache, so DrawPlot renders again on next
    /// use.
    /// </summary>
    private void DisposePlotImages()
    {
        foreach (var plot in _plotImages.Values)
        {
            plot.Image.Dispose();
        }

        _plotImages.Clear();
    }
    /// <summary>
    /// 渲染图片列表中的图片，自动处理分页
    /// </summary>
    private bool DrawImages(Graphics g, IReadOnlyList<ImageSection> images, ref int index, float left, ref float y, float width, float bottom)
    {
        // Draws images from index on, each with an optional caption, and advances index past each
        // image drawn.
        if (images is null || images.Count == 0)
        {
            return true;
        }

        while (index < images.Count)
        {
            var image = images[index];
            // WidthMm sets the width, limited to the content width; zero or less uses the full
            // width.
            var maxWidth = image.WidthMm > 0 ? MmToHi((float)image.WidthMm) : width;
            if (maxWidth > width)
            {
                maxWidth = width;
            }

            var maxHeight = image.HeightMm > 0 ? MmToHi((float)image.HeightMm) : 0f;

            // The image bytes are decoded on every attempt, including retries on later pages.
            using var stream = new MemoryStream(image.ImageData);
            using var bitmap = System.Drawing.Image.FromStream(stream);

            // 未指定高度时按图片宽高比计算
            var displayHeight = maxHeight;
            // Without a set height the aspect ratio decides it: 748 wide for a 1200 by 800 bitmap
            // gives about 498.7.
            if (displayHeight <= 0 && bitmap.Width > 0)
            {
                displayHeight = maxWidth * bitmap.Height / bitmap.Width;
            }

            // When no height can be derived, it falls back to 0.6 of the width.
            if (displayHeight <= 0)
            {
                displayHeight = maxWidth * 0.6f;
            }

            float captionHeight = 0;
            float captionSpacing = 0;
            bool hasCaption = image.CaptionVisible && !string.IsNullOrWhiteSpace(image.Caption);
            if (hasCaption)
            {
                captionHeight = _fontCaption.GetHeight(g) + MmToHi(2);
            }

            // An image block is the image, its caption and 4 mm of spacing.
            var totalBlockHeight = displayHeight + captionHeight + MmToHi(4);
            // Each image moves whole to the next page. index keeps pointing at it, so images
            // already drawn are not repeated. One taller than an empty page is scaled down to fit.
            if (y + totalBlockHeight > bottom)
            {
                var fittedHeight = bottom - y - captionHeight - MmToHi(4);
                if (y > _pageBodyTop + MmToHi(1) || fittedHeight <= 0)
                {
                    return false; // 本页放不下
                }

                // Width shrinks by the same ratio as height to keep the aspect: shrinking 1200
                // tall to 1000 scales the width by about 0.833.
                maxWidth *= fittedHeight / displayHeight;
                displayHeight = fittedHeight;
            }

            var rowTop = y;
            // Hundredths of an inch become device pixels via the Graphics dpi, so 498.7 units at
            // 600 dpi is about 2992 px.
            var renderWidthPx = Math.Max(1, (int)Math.Round(maxWidth / 100f * g.DpiX));
            var renderHeightPx = Math.Max(1, (int)Math.Round(displayHeight / 100f * g.DpiY));
            using var resampledBitmap = CreateResampledBitmap(bitmap, renderWidthPx, renderHeightPx);
            g.DrawImage(resampledBitmap, left, y, maxWidth, displayHeight);
            y += displayHeight;

            if (hasCaption)
            {
                // The caption is centred over the full content width, 2 mm below the image.
                var captionRect = new RectangleF(left, y + MmToHi(2), width, _fontCaption.GetHeight(g));
                g.DrawString(image.Caption, _fontCaption, Brushes.Black, captionRect, _formatTopCenter);
                y += captionHeight;
            }
            else
            {
                y += MmToHi(4);
            }

            // The highlight spans this image's own width and its caption.
            if (ShouldHighlight(SectionNodeType.ImageSection))
            {
                DrawSectionHighlight(g, left, rowTop, maxWidth, y - rowTop);
            }
            index++;
        }
        return true;
    }

    /// <summary>
    /// Redraws the source at the requested pixel size with high-quality settings and keeps the
    /// source's dpi; the caller owns and disposes the result.
    /// </summary>
    private static Bitmap CreateResampledBitmap(System.Drawing.Image source, int width, int height)
    {
        var bitmap = new Bitmap(width, height);
        bitmap.SetResolution(source.HorizontalResolution, source.VerticalResolution);

        using var graphics = Graphics.FromImage(bitmap);
        graphics.CompositingQuality = CompositingQuality.HighQuality;
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        graphics.SmoothingMode = SmoothingMode.HighQuality;
        graphics.DrawImage(source, 0, 0, width, height);
        return bitmap;
    }

    /// <summary>
    /// OxyPlot 使用 SkiaSharp 在内存画布上绘制折线图
    /// 打印到纸张
    /// </summary>
    private (Image Image, float MaxHeight)? RenderPlot(PlotSection plot, float contentWidthHi)
    {
        // Returns null without a model, which DrawPlot treats as nothing to draw.
        var model = plot.Model;
        if (model is null)
        {
            return null;
        }

        // 使用纸张实际可打印的宽度
        var widthInch = contentWidthHi / 100.0;
        var heightInch = plot.HeightMm > 0 ? plot.HeightMm / 25.4 : widthInch * 0.6;

        // 按 300 DPI 导出，保证打印清晰
        var exportWidth = Math.Max(1, (int)Math.Round(widthInch * 300));
        var exportHeight = Math.Max(1, (int)Math.Round(heightInch * 300));

        using var pngStream = new MemoryStream();

        // 使用 OxyPlot.SkiaSharp 的 PngExporter 导出为 PNG 图像
        var exporter = new PngExporter
        {
            Width = exportWidth,
            Height = exportHeight,
            Dpi = 300
        };

        // The export style applies only for this export, and the scope is disposed as soon as it
        // completes.
        using (PlotExportStyleScope.Apply(model, _options.ShowPlotGridBackground))
        {
            exporter.Export(model, pngStream);
        }

        _ = SkiaSharp.SKFontManager.Default.MatchFamily("Microsoft YaHei UI");
        pngStream.Position = 0;

        // Copying into a new Bitmap means the cached image does not need the stream, which is
        // disposed when the method returns.
        using var source = System.Drawing.Image.FromStream(pngStream);
        var plotImage = new Bitmap(source);
        // The stored height is in hundredths of an inch and matches the height used for the
        // export.
        var heightHi = (float)(heightInch * 100);

        return (plotImage, heightHi);
    }

    /// <summary>
    /// SkiaSharp 字体诊断工具
    /// 打印系统所有可用字体到文件
    /// </summary>
    private static void DumpSkiaFonts()
    {
        // Writes the font family names known to SkiaSharp to a text file beside the application,
        // replacing any earlier file, then shows the count and path.
        var fonts = SKFontManager.Default.FontFamilies;
        var path = Path.Combine(AppContext.BaseDirectory, "skia-fonts.txt");
        File.WriteAllLines(path, fonts);
        MessageBox.Show(LocalizationProvider.Format("PrintFontsDumpMessage", fonts.Count(), path));
    }

    /// <summary>
    /// 计算每一列的宽度，根据表格内容动态分配空间
    /// 颜色列固定较窄、第二列按内容宽度适度扩展
    /// 其余列等分剩余空间
    /// </summary>
    /// <param name="g">图形对象，用于测量字符串宽度</param>
    /// <param name="table">表格对象，包含所有列定义</param>
    /// <param name="availableWidth">当前可用的页面宽度</param>
    /// <returns>包含每一列实际分配长度的数组</returns>
    private float[] CalculateColumnWidths(Graphics g, TableSection table, float availableWidth)
    {
        // Colour columns get a fixed width and the column at index 1 is sized from its content;
        // every other column shares what remains equally.
        var columns = table.Columns;
        var columnWidths = new float[columns.Count];
        if (columns.Count == 0) return columnWidths;

        var cellPaddingHi = MmToHi(2);  // 保持 2 mm
        var rowHeightHi = MmToHi((float)_options.TableRowHeightMm);
        // This mirrors the swatch size in DrawTableDataRow, with a 3 mm floor: an 8 mm row gives 4
        // mm, so the column is min(4 + 2 + 15, 30) = 21 mm.
        var colorCellMinContentWidth = Math.Max(MmToHi(3), Math.Min(rowHeightHi - MmToHi(4), MmToHi(10)));
        // 其余列的最小宽度
        var minContentWidth = MmToHi(10);
        var maxColumnContentWidth = MmToHi(15);
        var maxValueColumnContentWidth = MmToHi(40);

        float fixedWidth = 0;
        var flexibleColumns = 0;

        for (var i = 0; i < columns.Count; i++)
        {
            var column = columns[i];
            // A colour column is placed in the colour branch even at index 1, so it is never
            // measured.
            if (column.CellKind == TableCellKind.ColorSwatch)
            {
                var swatchLane = colorCellMinContentWidth + cellPaddingHi;
                columnWidths[i] = Math.Min(swatchLane + MmToHi(15), MmToHi(30));
                fixedWidth += columnWidths[i];
            }
            else if (i == 1)
            {
                var colWidth = 0f;
                if (!string.IsNullOrWhiteSpace(column.Header))
                {
                    colWidth = g.MeasureString(column.Header, _fontTableHeader).Width + cellPaddingHi * 2;
                }

                if (table.Rows is not null)
                {
                    foreach (var row in table.Rows)
                    {
                        if (row.Cells.Count > i && !string.IsNullOrWhiteSpace(row.Cells[i]))
                        {
                            var cellWidth = g.MeasureString(row.Cells[i], _fontTableCell).Width + cellPaddingHi * 2;
                            if (cellWidth > colWidth)
                            {
                                colWidth = cellWidth;
                            }
                        }
                    }
                }

                // The content-sized width is clamped to between 15 mm and 40 mm, header and cells
                // measured with 2 mm padding on each side.
                colWidth = Math.Max(maxColumnContentWidth, Math.Min(colWidth, maxValueColumnContentWidth));
                columnWidths[i] = colWidth;
                fixedWidth += columnWidths[i];
            }
            else
            {
                columnWidths[i] = 0;
                flexibleColumns++;
            }
        }

        // With 748 units and a 118.1-unit column 1, three other columns get 209.97 each; a
        // negative remainder is treated as zero.
        var remainingWidth = availableWidth - fixedWidth;
        if (remainingWidth < 0) remainingWidth = 0;

        var flexibleWidthPerCol = flexibleColumns > 0 ? remainingWidth / flexibleColumns : 0;
        // Flexible columns are never narrower than 10 mm, even if that pushes the total past the
        // available width.
        var baseFlexibleWidth = Math.Max(flexibleWidthPerCol, minContentWidth);

        for (var i = 0; i < columns.Count; i++)
        {
            // Zero marks a flexible column, since every fixed width computed above is positive.
            if (columnWidths[i] == 0)
            {
                columnWidths[i] = baseFlexibleWidth;
            }
        }

        return columnWidths;
    }

    /// <summary>
    /// Paper sizes are in hundredths of an inch in portrait orientation; any other value falls back
    /// to A4, where 210 by 297 mm gives 827 by 1169.
    /// </summary>
    private static PaperSize CreatePaperSize(ReportPageSize size)
    {
        return size switch
        {
            ReportPageSize.A3 => new PaperSize("A3", MmToHiInt(297), MmToHiInt(420)),
            ReportPageSize.A5 => new PaperSize("A5", MmToHiInt(148), MmToHiInt(210)),
            _ => new PaperSize("A4", MmToHiInt(210), MmToHiInt(297)),
        };
    }

    /// <summary>
    /// Splits an optional "colour|label" payload at the first pipe: "#336699|Batch 1" gives that
    /// colour and label "Batch 1"; without a pipe the whole value is the colour.
    /// </summary>
    private static bool TryParseColorPayload(string value, out Color color, out string label)
    {
        label = string.Empty;
        if (string.IsNullOrWhiteSpace(value))
        {
            color = Color.Empty;
            return false;
        }

        var payload = value.Trim();
        var colorText = payload;
        var separatorIndex = payload.IndexOf('|');
        if (separatorIndex >= 0)
        {
            colorText = payload[..separatorIndex].Trim();
            label = payload[(separatorIndex + 1)..].Trim();
        }

        if (TryParseHexColor(colorText, out color))
        {
            return true;
        }

        // On failure the label becomes the whole payload when none was given; the cell drawer then
        // shows the raw value as text instead.
        label = string.IsNullOrWhiteSpace(label) ? payload : label;
        return false;
    }

    /// <summary>
    /// Accepts exactly six hex digits with an optional leading '#', so three-digit or eight-digit
    /// forms fail; the output is White on failure.
    /// </summary>
    private static bool TryParseHexColor(string? value, out Color color)
    {
        color = Color.White;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        var span = value.Trim().AsSpan();
        if (span.Length == 0)
        {
            return false;
        }

        if (span[0] == '#')
        {
            span = span[1..];
        }

        if (span.Length != 6 || !int.TryParse(span, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
        {
            return false;
        }

        // The parsed integer holds red in its high byte, then green, then blue, and the colour is
        // fully opaque.
        var r = (byte)((rgb >> 16) & 0xFF);
        var g = (byte)((rgb >> 8) & 0xFF);
        var b = (byte)(rgb & 0xFF);
        color = Color.FromArgb(255, r, g, b);
        return true;
    }

    /// <summary>
    /// 25.4 mm is 100 hundredths of an inch, so 10 mm becomes about 39.37.
    /// </summary>
    private static float MmToHi(float mm)
    {
        return (float)(mm * 100 / 25.4);
    }

    /// <summary>
    /// Rounded integer form for APIs that take whole hundredths, such as PaperSize.
    /// </summary>
    private static int MmToHiInt(double mm)
    {
        return (int)Math.Round(mm * 100 / 25.4);
    }
}

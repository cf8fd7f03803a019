/*
 * Writes a report model to a single-sheet Excel workbook through the Open XML SDK, laying out text
 * rows from the top and anchoring rendered plots and embedded pictures as drawings over the rows
 * they cover. Export builds the package, stylesheet, worksheet and drawing part, then walks the
 * sections in the model's order, or a fixed default order when none is given. A single row counter
 * is passed by reference through every writer, so each writer appends its rows at the current
 * position and advances the counter past everything it placed, including the rows an image covers.
 * Cell style indices 0 to 4 written by the row writers must match the CellFormats order built in
 * CreateStyles.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OxyPlot.SkiaSharp;
using CallaRio.Localization;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Rendering;
using Bold = DocumentFormat.OpenXml.Spreadsheet.Bold;
using BlipFill = DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill;
using Fill = DocumentFormat.OpenXml.Spreadsheet.Fill;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using Fonts = DocumentFormat.OpenXml.Spreadsheet.Fonts;
using FromMarker = DocumentFormat.OpenXml.Drawing.Spreadsheet.FromMarker;
using ForegroundColor = DocumentFormat.OpenXml.Spreadsheet.ForegroundColor;
using Italic = DocumentFormat.OpenXml.Spreadsheet.Italic;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties;
using NonVisualPictureDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties;
using NonVisualPictureProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties;
using PatternFill = DocumentFormat.OpenXml.Spreadsheet.PatternFill;
using Picture = DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture;
using ShapeProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties;
using Text = DocumentFormat.OpenXml.Spreadsheet.Text;
using Underline = DocumentFormat.OpenXml.Spreadsheet.Underline;
using Path = System.IO.Path;
using LeftBorder = DocumentFormat.OpenXml.Spreadsheet.LeftBorder;
using RightBorder = DocumentFormat.OpenXml.Spreadsheet.RightBorder;
using TopBorder = DocumentFormat.OpenXml.Spreadsheet.TopBorder;
using BottomBorder = DocumentFormat.OpenXml.Spreadsheet.BottomBorder;

namespace CallaRio.Printing;

public static class ExcelReportExporter
{
    /// <summary>
    /// Height in millimetres of a 15-point Excel row (15 / 72 × 25.4 ≈ 5.2917), used to turn a
    /// picture height into a count of rows to skip.
    /// </summary>
    private const double DefaultExcelRowHeightMm = 5.2916666667;
    /// <summary>
    /// Integer division gives exactly 36000 EMUs per millimetre, which matches 914400 EMUs per inch
    /// divided by 25.4.
    /// </summary>
    private const double EmusPerMillimeter = 360000000 / 10000;
    /// <summary>
    /// Resolution used to turn a plot's size in millimetres into PNG pixels.
    /// </summary>
    private const int PlotDpi = 150;

    /// <summary>
    /// Creates or overwrites the file at filePath and fills it with the whole report, writing the
    /// header, sections, signature block and footer in that order; options default to A4 portrait
    /// when null.
    /// </summary>
    public static void Export(
        string filePath,
        ReportModel model,
        ReportRenderOptions? options = null
    )
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("Excel 输出路径不能为空。", nameof(filePath));
        }

        ArgumentNullException.ThrowIfNull(model);
        options ??= ReportRenderOptions.A4Portrait();
        // A bare file name has no directory part, so only a real parent path is created.
        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        using var document = SpreadsheetDocument.Create(
            filePath,
            SpreadsheetDocumentType.Workbook
        );
        var workbook = document.AddWorkbookPart();
        workbook.Workbook = new Workbook();
        var stylesPart = workbook.AddNewPart<WorkbookStylesPart>();
        stylesPart.Stylesheet = CreateStyles(options);
        stylesPart.Stylesheet.Save();

        var worksheetPart = workbook.AddNewPart<WorksheetPart>();
        var data = new SheetData();
        var columns = new Columns();
        // Gives the first 32 columns a fixed width of 14 so the layout does not depend on Excel's
        // default width.
        for (uint column = 1; column <= 32; column++)
        {
            columns.Append(
                new Column
                {
                    Min = column,
                    Max = column,
                    Width = 14,
                    CustomWidth = true,
                }
            );
        }

        // Columns must come before SheetData inside the worksheet, which is why they are passed in
        // this order.
        worksheetPart.Worksheet = new Worksheet(columns, data);
        // A single drawing part is created up front and shared by every plot and image, even if
        // none ends up being added.
        var drawings = worksheetPart.AddNewPart<DrawingsPart>();
        drawings.WorksheetDrawing = new WorksheetDrawing();
        worksheetPart.Worksheet.Append(
            new Drawing { Id = worksheetPart.GetIdOfPart(drawings) }
        );
        uint row = 1;
        if (options.ShowHeader)
        {
            WriteHeader(data, model.Header, options, ref row);
        }

        // When the model gives an explicit order, only the listed sections are written, each
        // looked up by its node id for per-section content.
        foreach (var block in model.SectionOrder ?? Array.Empty<ReportSectionBlock>())
        {
            WriteSection(data, drawings, block, model, options, ref row);
        }

        // With no explicit order, the sections are written in this fixed sequence with empty node
        // ids, so every one falls back to the model-level content.
        if ((model.SectionOrder ?? Array.Empty<ReportSectionBlock>()).Count == 0)
        {
            WriteSection(
                data,
                drawings,
                new ReportSectionBlock(string.Empty, SectionNodeType.ReportTitle),
                model,
                options,
                ref row
            );
            WriteSection(
                data,
                drawings,
                new ReportSectionBlock(string.Empty, SectionNodeType.InfoSection),
                model,
                options,
                ref row
            );
            WriteSection(
                data,
                drawings,
                new ReportSectionBlock(string.Empty, SectionNodeType.DetailTable),
                model,
                options,
                ref row
            );
            WriteSection(
                data,
                drawings,
                new ReportSectionBlock(string.Empty, SectionNodeType.PlotSection),
                model,
                options,
                ref row
            );
            WriteSection(
                data,
                drawings,
                new ReportSectionBlock(string.Empty, SectionNodeType.SummaryTable),
                model,
                options,
                ref row
            );
            WriteSection(
                data,
                drawings,
                new ReportSectionBlock(string.Empty, SectionNodeType.ImageSection),
                model,
                options,
                ref row
            );
            WriteSection(
                data,
                drawings,
                new ReportSectionBlock(string.Empty, SectionNodeType.NoteSection),
                model,
                options,
                ref row
            );
        }

        // The default sequence above has no signature section, so it is added here under the same
        // ShowSign rule that WriteSection uses.
        if ((model.SectionOrder ?? Array.Empty<ReportSectionBlock>()).Count == 0)
        {
            if (options.ShowSign)
            {
                WriteTitle(
                    data,
                    LocalizationProvider.T("SectionNodeSignatureSection"),
                    ref row
                );
                WriteValues(
                    data,
                    [
                        $"{LocalizationProvider.T("SignaturePerson1")}: ________________",
                        $"{LocalizationProvider.T("SignaturePerson2")}: ________________",
                    ],
                    0,
                    ref row
                );
            }
        }

        if (!string.IsNullOrWhiteSpace(options.FooterText))
        {
            // Leaves one blank row between the body and the footer.
            row++;
            WriteValues(data, [options.FooterText!], 0, ref row);
        }

        // The widest row sets how far report-title merges reach, with at least two columns; an
        // empty sheet also yields 2.
        var lastUsedColumn = Math.Max(
            2,
            data.Elements<Row>().Select(x => x.Elements<Cell>().Count()).DefaultIfEmpty(2).Max()
        );
        var merges = new MergeCells();
        // Style index 4 is used only for the report title, so each title row is merged across the
        // used width; for example, with a five-column table and the title on row 3 the merge is
        // A3:E3.
        foreach (
            var item in data
                .Elements<Row>()
                .Where(x =>
                    x.Elements<Cell>().Any(cell => cell.StyleIndex?.Value == 4)
                )
        )
        {
            merges.Append(
                new MergeCell
                {
                    Reference = $"A{item.RowIndex}:{ColumnName(lastUsedColumn)}{item.RowIndex}",
                }
            );
        }

        if (merges.HasChildren)
        {
            // mergeCells must follow sheetData and precede the drawing element already appended,
            // so it is inserted right after the data.
            worksheetPart.Worksheet.InsertAfter(merges, data);
        }

        // The sheet entry is added only now, after the worksheet part is complete, and the three
        // parts are saved before the document is disposed.
        var sheets = workbook.Workbook.AppendChild(new Sheets());
        sheets.Append(
            new Sheet
            {
                Name = "Report",
                SheetId = 1,
                Id = workbook.GetIdOfPart(worksheetPart),
            }
        );
        worksheetPart.Worksheet.Save();
        drawings.WorksheetDrawing.Save();
        workbook.Workbook.Save();
    }

    /// <summary>
    /// Writes one section block at the current row. Content stored under the block's node id
    /// overrides the model-level fields; without a node id or a matching entry each case uses the
    /// model's own values.
    /// </summary>
    private static void WriteSection(
        SheetData data,
        DrawingsPart? drawings,
        ReportSectionBlock block,
        ReportModel model,
        ReportRenderOptions options,
        ref uint row
    )
    {
        var content =
            !string.IsNullOrWhiteSpace(block.NodeId)
            && model.SectionContent != null
            && model.SectionContent.TryGetValue(block.NodeId!, out var candidate)
                ? candidate
                : null;
        switch (block.Type)
        {
            case SectionNodeType.ReportTitle:
                var reportTitle = content?.ReportTitle ?? model.Header.ReportTitle;
                if (!string.IsNullOrWhiteSpace(reportTitle))
                {
                    WriteValues(data, [reportTitle], 4, ref row);
                    var titleSize =
                        (options.FontOptions ?? new ReportFontOptions()).Title.Size;
                    // The row just appended is the title row; its height grows with the title
                    // font, so a 20-point title gives 30 and anything up to 16 points keeps the
                    // minimum of 24.
                    data.Elements<Row>().Last().Height = Math.Max(
                        24,
                        titleSize * 1.5
                    );
                }

                break;
            case SectionNodeType.InfoSection:
                var infoFields = content?.InfoFields ?? model.InfoFields;
                // An info section with no fields writes nothing, not even its title.
                if (infoFields.Count > 0)
                {
                    WriteTitle(
                        data,
                        content?.InfoSectionTitle ?? model.InfoSectionTitle,
                        ref row
                    );
                    foreach (var field in infoFields)
                    {
                        // Each field becomes a label cell in column A and a value cell in column
                        // B.
                        WriteValues(data, [field.Label, field.Value], 0, ref row);
                    }
                }

                break;
            case SectionNodeType.DetailTable:
                foreach (
                    var table in content?.DetailTables ?? model.DetailTables
                )
                {
                    WriteTable(data, table, options, ref row);
                }

                break;
            case SectionNodeType.SummaryTable:
                // Section content wins; otherwise the segmented summary tables are used, falling
                // back to the single summary table when there are no segments.
                IReadOnlyList<TableSection> summaries = content?.SummaryTables
                    ?? (
                        model.SummaryTableSegments.Count == 0
                            ? [model.SummaryTable]
                            : model.SummaryTableSegments
                    );
                foreach (var table in summaries)
                {
                    WriteTable(data, table, options, ref row);
                }

                break;
            case SectionNodeType.PlotSection:
                WritePlot(data, drawings, content?.Plot ?? model.Plot, options, ref row);
                break;
            case SectionNodeType.ImageSection:
                WriteImages(data, drawings, content?.Images ?? model.Images, options, ref row);
                break;
            case SectionNodeType.NoteSection:
                var noteTitle = content?.NoteTitle ?? model.NoteTitle;
                var noteText = content?.NoteText ?? model.NoteText;
                // The note is written if either part has text; an empty title is skipped by
                // WriteTitle, but the text row is still written.
                if (
                    !string.IsNullOrWhiteSpace(noteTitle)
                    || !string.IsNullOrWhiteSpace(noteText)
                )
                {
                    WriteTitle(data, noteTitle, ref row);
                    WriteValues(data, [noteText], 0, ref row);
                }

                break;
            case SectionNodeType.SignatureSection:
                if (options.ShowSign)
                {
                    WriteTitle(
                        data,
                        LocalizationProvider.T("SectionNodeSignatureSection"),
                        ref row
                    );
                    WriteValues(
                        data,
                        [
                            $"{LocalizationProvider.T("SignaturePerson1")}: ________________",
                            $"{LocalizationProvider.T("SignaturePerson2")}: ________________",
                        ],
                        0,
                        ref row
                    );
                }

                break;
        }
    }

    /// <summary>
    /// Writes the company line and, when enabled, the report time in a fixed culture-neutral
    /// format, then leaves one blank row; with neither present only the blank row is consumed.
    /// </summary>
    private static void WriteHeader(
        SheetData data,
        HeaderSection header,
        ReportRenderOptions options,
        ref uint row
    )
    {
        if (!string.IsNullOrWhiteSpace(header.CompanyName))
        {
            WriteValues(data, [header.CompanyName], 0, ref row);
        }

        if (options.ShowDate)
        {
            WriteValues(
                data,
                [header.ReportTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)],
                0,
                ref row
            );
        }

        row++;
    }

    /// <summary>
    /// Writes a table as an optional title row, a header row in style 1 and one style-2 row per
    /// source row, followed by one blank spacer row. A table without columns is skipped entirely,
    /// rows included.
    /// </summary>
    private static void WriteTable(
        SheetData data,
        TableSection table,
        ReportRenderOptions options,
        ref uint row
    )
    {
        if (table.Columns.Count == 0)
        {
            return;
        }

        WriteTitle(data, table.Title, ref row);
        var headers = table.Columns.Select(x => x.Header).ToArray();
        WriteValues(data, headers, 1, ref row);
        foreach (var sourceRow in table.Rows)
        {
            // Cells are written left to right from column A, so a source row with more or fewer
            // cells than there are headers is written as is.
            WriteValues(data, sourceRow.Cells, 2, ref row);
        }

        row++;
    }

    /// <summary>
    /// Renders the plot to a PNG at PlotDpi and anchors it below its title, spanning the full
    /// content width.
    /// </summary>
    private static void WritePlot(
        SheetData data,
        DrawingsPart? drawings,
        PlotSection plot,
        ReportRenderOptions options,
        ref uint row
    )
    {
        if (plot.Model is null)
        {
            return;
        }

        var contentWidthMm = GetContentWidthMm(options);
        // Without an explicit height the plot is 0.6 times the content width; for A4 portrait with
        // 20 mm side margins that is 170 mm × 102 mm, or about 1004 × 602 pixels, with pixel
        // floors of 300 × 180.
        var heightMm = plot.HeightMm > 0 ? plot.HeightMm : contentWidthMm * 0.6;
        var widthPx = Math.Max(300, (int)Math.Round(contentWidthMm / 25.4 * PlotDpi));
        var heightPx = Math.Max(180, (int)Math.Round(heightMm / 25.4 * PlotDpi));
        WriteTitle(data, plot.Model.Title ?? string.Empty, ref row);
        // The scope is held by a using declaration, so it is disposed when the method returns,
        // after the PNG export and image insertion below.
        using var plotStyleScope = PlotExportStyleScope.Apply(
            plot.Model,
            options.ShowPlotGridBackground
        );
        using var stream = new MemoryStream();
        var exporter = new PngExporter { Width = widthPx, Height = heightPx };
        exporter.Export(plot.Model, stream);
        // The row counter moves past the picture only when it was actually added, leaving the
        // title row as the last written row otherwise.
        if (
            AddImage(
                drawings,
                stream.ToArray(),
                row,
                contentWidthMm,
                heightMm,
                "ReportPlot"
            )
        )
        {
            row += RowsForHeight(heightMm);
        }
    }

    /// <summary>
    /// Adds each non-empty picture in list order, sized to fit the content width, with its caption
    /// as a title row above it when the caption is visible and not blank.
    /// </summary>
    private static void WriteImages(
        SheetData data,
        DrawingsPart? drawings,
        IReadOnlyList<ImageSection> images,
        ReportRenderOptions options,
        ref uint row
    )
    {
        var contentWidthMm = GetContentWidthMm(options);
        foreach (var image in images)
        {
            if (image.ImageData is null || image.ImageData.Length == 0)
            {
                continue;
            }

            var (widthMm, heightMm) = ResolveImageSize(
                image.ImageData,
                image.WidthMm,
                image.HeightMm,
                contentWidthMm
            );
            if (image.CaptionVisible && !string.IsNullOrWhiteSpace(image.Caption))
            {
                WriteTitle(data, image.Caption!, ref row);
            }

            if (AddImage(drawings, image.ImageData, row, widthMm, heightMm, "ReportImage"))
            {
                row += RowsForHeight(heightMm);
            }
        }
    }

    /// <summary>
    /// Blank titles consume no row; any other title becomes a single style-3 cell in column A.
    /// </summary>
    private static void WriteTitle(SheetData data, string value, ref uint row)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            WriteValues(data, [value], 3, ref row);
        }
    }

    /// <summary>
    /// Appends one row at the current index with one inline-string cell per value in columns A, B,
    /// C and so on, then advances the counter. Header rows (style 1) are 24 points high and all
    /// others 20; null values become empty text, and an empty sequence still consumes a row.
    /// </summary>
    private static void WriteValues(
        SheetData data,
        IEnumerable<string> values,
        uint style,
        ref uint row
    )
    {
        var element = new Row
        {
            RowIndex = row,
            Height = style == 1 ? 24 : 20,
            CustomHeight = true,
        };
        {
            var index = 0;
            foreach (var value in values)
            {
                element.Append(
                    new Cell
                    {
                        CellReference = ColumnName(++index) + row,
                        DataType = CellValues.InlineString,
                        StyleIndex = style,
                        InlineString = new InlineString(new Text(value ?? string.Empty)),
                    }
                );
            }
        }

        data.Append(element);
        row++;
    }

    /// <summary>
    /// Embeds the bytes as an image part and anchors them with their top-left corner at column A of
    /// the given one-based row. Returns false without touching the package when there are no bytes
    /// or a dimension is not positive, so callers know not to reserve rows.
    /// </summary>
    private static bool AddImage(
        DrawingsPart? drawings,
        byte[] bytes,
        uint row,
        double widthMm,
        double heightMm,
        string name
    )
    {
        if (bytes.Length == 0 || widthMm <= 0 || heightMm <= 0)
        {
            return false;
        }

        // The drawing part is expected to be non-null here; Export always passes the one it
        // created. The content type comes from the leading bytes and an unrecognised format
        // throws.
        var part = drawings!.AddImagePart(ResolveImageContentType(bytes));
        using (var stream = new MemoryStream(bytes))
        {
            part.FeedData(stream);
        }

        var relationshipId = drawings.GetIdOfPart(part);
        var worksheetDrawing = drawings.WorksheetDrawing!;
        var width = ToEmu(widthMm);
        var height = ToEmu(heightMm);
        // Each anchor appended adds one child, so numbering by child count gives every picture in
        // this drawing a distinct id and name.
        var index = (uint)(worksheetDrawing.ChildElements.Count + 1);
        worksheetDrawing.Append(
            new OneCellAnchor(
                new FromMarker(
                    new ColumnId("0"),
                    new ColumnOffset("0"),
                    new RowId((row - 1).ToString()),
                    new RowOffset("0")
                ),
                new Extent { Cx = width, Cy = height },
                new Picture(
                    new NonVisualPictureProperties(
                        new NonVisualDrawingProperties
                        {
                            Id = index,
                            Name = name + index,
                        },
                        new NonVisualPictureDrawingProperties()
                    ),
                    new BlipFill(
                        new Blip { Embed = relationshipId },
                        new Stretch(new FillRectangle())
                    ),
                    new ShapeProperties(
                        new Transform2D(
                            new Offset { X = 0, Y = 0 },
                            new Extents { Cx = width, Cy = height }
                        ),
                        new PresetGeometry(new AdjustValueList())
                        {
                            Preset = ShapeTypeValues.Rectangle,
                        }
                    )
                ),
                new ClientData()
            )
        );
        return true;
    }

    /// <summary>
    /// Works out a picture's size in millimetres from the requested size, the picture's own pixels
    /// and resolution, and the available width.
    /// </summary>
    private static (double WidthMm, double HeightMm) ResolveImageSize(
        byte[] bytes,
        double requestedWidthMm,
        double requestedHeightMm,
        double maxWidthMm
    )
    {
        double ratio = 0,
            sourceWidthMm = 0,
            sourceHeightMm = 0;
        // Reading only the header is enough for size and resolution; if the bytes cannot be read
        // as an image, the aspect ratio falls back to 1.6 and the source sizes stay zero.
        try
        {
            using var source = new MemoryStream(bytes, writable: false);
            using var image = System.Drawing.Image.FromStream(
                source,
                false,
                true
            );
            ratio = image.Height <= 0 ? 0 : image.Width / (double)image.Height;
            var horizontalResolution =
                image.HorizontalResolution > 0 ? image.HorizontalResolution : 96;
            var verticalResolution =
                image.VerticalResolution > 0 ? image.VerticalResolution : 96;
            sourceWidthMm = image.Width / horizontalResolution * 25.4;
            sourceHeightMm = image.Height / verticalResolution * 25.4;
        }
        catch
        {
            ratio = 4 / 2.5;
        }

        // A positive requested dimension always replaces the source one; a missing dimension is
        // then derived from the other through the aspect ratio.
        var width = requestedWidthMm > 0 ? requestedWidthMm : sourceWidthMm;
        var height = requestedHeightMm > 0 ? requestedHeightMm : sourceHeightMm;
        if (width <= 0 && height > 0 && ratio > 0)
        {
            width = height * ratio;
        }

        if (height <= 0 && width > 0 && ratio > 0)
        {
            height = width / ratio;
        }

        // If no width could be found the picture takes the full content width, and a still-missing
        // height uses the ratio, floored at 0.1 so it never divides by zero.
        if (width <= 0)
        {
            width = maxWidthMm;
        }

        if (height <= 0)
        {
            height = width / Math.Max(0.1, ratio);
        }

        // Too-wide pictures are scaled down proportionally; the 211.7 × 158.75 mm example above
        // becomes 170 × 127.5 mm with a 170 mm limit.
        if (width > maxWidthMm)
        {
            var scale = maxWidthMm / width;
            width = maxWidthMm;
            height *= scale;
        }

        // Neither dimension is returned below 1 mm.
        return (Math.Max(1, width), Math.Max(1, height));
    }

    /// <summary>
    /// Chooses the image part's MIME type by matching the leading signature bytes against the five
    /// formats returned below, checked in order, and throws for anything else.
    /// </summary>
    private static string ResolveImageContentType(byte[] bytes)
    {
        if (
            bytes.Length >= 8
            && bytes[0] == 0x89
            && bytes[1] == 0x50
            && bytes[2] == 0x4E
            && bytes[3] == 0x47
        )
        {
            return "image/png";
        }

        if (
            bytes.Length >= 3
            && bytes[0] == 0xFF
            && bytes[1] == 0xD8
            && bytes[2] == 0xFF
        )
        {
            return "image/jpeg";
        }

        if (
            bytes.Length >= 6
            && bytes[0] == (byte)'G'
            && bytes[1] == (byte)'I'
            && bytes[2] == (byte)'F'
        )
        {
            return "image/gif";
        }

        if (bytes.Length >= 2 && bytes[0] == (byte)'B' && bytes[1] == (byte)'M')
        {
            return "image/bmp";
        }

        if (
            bytes.Length >= 4
            && (
                (bytes[0] == (byte)'I' && bytes[1] == (byte)'I' && bytes[2] == 0x2A && bytes[3] == 0x00)
                || (
                    bytes[0] == (byte)'M'
                    && bytes[1] == (byte)'M'
                    && bytes[2] == 0x00
                    && bytes[3] == 0x2A
                )
            )
        )
        {
            return "image/tiff";
        }

        throw new InvalidDataException("Excel 导出的图片格式不受支持。");
    }

    /// <summary>
    /// Converts millimetres to EMUs with a floor of 1; for example, 170 mm gives 6,120,000.
    /// </summary>
    private static long ToEmu(double millimeters) => Math.Max(1L, (long)Math.Round(millimeters * EmusPerMillimeter));

    /// <summary>
    /// Reserves enough default-height rows to cover the picture plus one spare; for example, 102 mm
    /// gives ceil(19.28) + 1 = 21 rows.
    /// </summary>
    private static uint RowsForHeight(double heightMm) =>
        Math.Max(1u, (uint)Math.Ceiling(heightMm / DefaultExcelRowHeightMm) + 1);

    /// <summary>
    /// Returns the page width left between the side margins for the chosen size and orientation; an
    /// unlisted size is treated as A4, negative margins count as zero, and the result is never
    /// below 40 mm. For example, A4 landscape with 15 mm margins gives 297 − 30 = 267 mm.
    /// </summary>
    private static double GetContentWidthMm(ReportRenderOptions options)
    {
        var (width, height) = options.PageSize switch
        {
            ReportPageSize.A3 => (297.0, 420.0),
            ReportPageSize.A5 => (148.0, 210.0),
            _ => (210.0, 297.0),
        };
        if (options.Orientation == ReportPageOrientation.Landscape)
        {
            (width, height) = (height, width);
        }

        return Math.Max(
            40,
            width
                - Math.Max(0, options.MarginLeftMm)
                - Math.Max(0, options.MarginRightMm)
        );
    }

    /// <summary>
    /// Converts a one-based column number to letters in bijective base 26: 1 gives A, 26 gives Z,
    /// 27 gives AA and 28 gives AB; zero or less gives an empty string.
    /// </summary>
    private static string ColumnName(int index)
    {
        var result = string.Empty;
        for (; index > 0; index /= 26)
        {
            // Decrementing before each digit makes the letters run A to Z rather than including a
            // zero digit, which is what lets 26 map to Z instead of a two-letter name.
            index--;
            result = (char)('A' + index % 26) + result;
        }

        return result;
    }

    /// <summary>
    /// Builds the stylesheet whose list positions the writers refer to by index. The fonts are
    /// body, bold header, section title and report title; the cell formats are 0 default, 1 table
    /// header, 2 table cell, 3 section title and 4 report title.
    /// </summary>
    private static Stylesheet CreateStyles(ReportRenderOptions options)
    {
        var fonts = options.FontOptions ?? new ReportFontOptions();
        return new Stylesheet(
            new Fonts(
                new Font(
                    new FontName { Val = fonts.Body.FontFamily },
                    new FontSize { Val = fonts.Body.Size }
                ),
                new Font(
                    new FontName { Val = fonts.Header.FontFamily },
                    new FontSize { Val = fonts.Header.Size },
                    new Bold()
                ),
                CreateTitleFont(fonts.SectionTitle),
                CreateTitleFont(fonts.Title)
            ),
            new Fills(
                new Fill(new PatternFill { PatternType = PatternValues.None }),
                new Fill(new PatternFill { PatternType = PatternValues.Gray125 }),
                new Fill(
                    new PatternFill(new ForegroundColor { Rgb = "D9EAF7" })
                    {
                        // Excel expects the first two fills to be None and Gray125, so the light
                        // header colour sits at index 2, which is the FillId used by table
                        // headers.
                        PatternType = PatternValues.Solid,
                    }
                )
            ),
            new Borders(
                new Border(),
                new Border(
                    new LeftBorder { Style = BorderStyleValues.Thin },
                    new RightBorder { Style = BorderStyleValues.Thin },
                    new TopBorder { Style = BorderStyleValues.Thin },
                    new BottomBorder { Style = BorderStyleValues.Thin }
                )
            ),
            new CellFormats(
                new CellFormat(),
                new CellFormat
                {
                    FontId = 1,
                    FillId = 2,
                    BorderId = 1,
                    Alignment = new Alignment
                    {
                        Horizontal = HorizontalAlignmentValues.Center,
                        Vertical = VerticalAlignmentValues.Center,
                        WrapText = true,
                    },
                },
                new CellFormat
                {
                    FontId = 0,
                    BorderId = 1,
                    Alignment = new Alignment
                    {
                        Vertical = VerticalAlignmentValues.Center,
                        WrapText = true,
                    },
                },
                new CellFormat
                {
                    FontId = 2,
                    ApplyFont = true,
                    Alignment = new Alignment
                    {
                        Horizontal = HorizontalAlignmentValues.Left,
                        Vertical = VerticalAlignmentValues.Center,
                    },
                },
                new CellFormat
                {
                    FontId = 3,
                    ApplyFont = true,
                    Alignment = new Alignment
                    {
                        Horizontal = HorizontalAlignmentValues.Center,
                        Vertical = VerticalAlignmentValues.Center,
                        WrapText = true,
                    },
                }
            )
        );
    }

    /// <summary>
    /// Builds a title font from the family and size of the spec and adds bold, italic, underline
    /// and strike elements for each matching FontStyle flag; AddChild throws if an element cannot
    /// be placed in the font.
    /// </summary>
    private static Font CreateTitleFont(FontSpec spec)
    {
        var font = new Font();
        font.AddChild(new FontName { Val = spec.FontFamily }, throwOnError: true);
        font.AddChild(new FontSize { Val = spec.Size }, throwOnError: true);
        if (spec.Style.HasFlag(System.Drawing.FontStyle.Bold))
        {
            font.AddChild(new Bold(), throwOnError: true);
        }

        if (spec.Style.HasFlag(System.Drawing.FontStyle.Italic))
        {
            font.AddChild(new Italic(), throwOnError: true);
        }

        if (spec.Style.HasFlag(System.Drawing.FontStyle.Underline))
        {
            font.AddChild(new Underline(), throwOnError: true);
        }

        if (spec.Style.HasFlag(System.Drawing.FontStyle.Strikeout))
        {
            font.AddChild(new Strike(), throwOnError: true);
        }

        return font;
    }
}

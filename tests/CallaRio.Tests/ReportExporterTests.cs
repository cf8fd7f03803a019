/*
 * Tests the HTML, Excel, PDF, Word and print exporters against one fixed report model from Model,
 * with options from Options changed per test. Exports go to a per-test temporary folder and are
 * read back as text, as PDF bytes or through Open XML; Xlsx.Sheets flattens a workbook to rows of
 * cell strings. The Word test and the Excel inspector reach into the written packages, and the
 * Word export is started through a private ChartForm method by reflection. One test switches the
 * current culture and restores it in finally.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Text.RegularExpressions;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Printing;
using CallaRio.Rendering;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using OxyPlot;
using OxyPlot.Series;
using TableColumn = CallaRio.Models.TableColumn;

namespace CallaRio.Tests;

/// <summary>Reads a workbook as sheets of rows of cell texts, in file order.</summary>
internal static class Xlsx
{
    /// <summary>
    /// Sheets come back in workbook order. Each row holds only the cells written into it, as their
    /// InnerText, so position in the array follows the file rather than column letters.
    /// </summary>
    public static List<List<string[]>> Sheets(SpreadsheetDocument document)
    {
        var workbook = document.WorkbookPart!;
        // GetPartById resolves the sheet's relationship id to its worksheet part.
        return workbook.Workbook.Sheets!.Elements<Sheet>()
            .Select(sheet => ((WorksheetPart)workbook.GetPartById(sheet.Id!)).Worksheet.Descendants<Row>()
                .Select(row => row.Elements<Cell>().Select(cell => cell.InnerText).ToArray())
                .ToList())
            .ToList();
    }
}

public class ReportExporterTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, so the fixed file names used below never collide.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "callario-tests-" + Guid.NewGuid().ToString("N"));

    public ReportExporterTests() => Directory.CreateDirectory(_dir);

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Every column is 30 wide; rows are plain string arrays in header order.
    /// </summary>
    private static TableSection Table(string title, string[] headers, params string[][] rows)
        => new(title, headers.Select(h => new TableColumn(h, 30)).ToList(), rows.Select(r => new TableRow(r)).ToList());

    /// <summary>
    /// The third detail cell holds markup and an ampersand for the escaping tests. With no order
    /// given, the section order is empty, and the first HTML test shows that an empty order still
    /// renders the title, info, tables and plot.
    /// </summary>
    private static ReportModel Model(IReadOnlyList<ReportSectionBlock>? order = null, IReadOnlyDictionary<string, ReportSectionContent>? content = null)
    {
        var plot = new PlotModel { Title = "Force curve" };
        plot.Series.Add(new LineSeries { Points = { new DataPoint(0, 0), new DataPoint(1, 2), new DataPoint(2, 3) } });
        // A fixed timestamp keeps the output independent of the clock.
        return new ReportModel(
            Header: new HeaderSection("ACME Labs", "Tensile Report", string.Empty, new DateTime(2024, 5, 6, 7, 8, 9)),
            SectionOrder: order ?? Array.Empty<ReportSectionBlock>(),
            InfoSectionTitle: "Specimen",
            InfoFields: new[] { new InfoField("Operator", "Ann") },
            DetailTables: new[] { Table("Details", new[] { "No.", "Fmax", "Note" }, new[] { "1", "12.5", "<b>A&B</b>" }, new[] { "2", "13.1", "ok" }) },
            Plot: new PlotSection(plot, 80),
            SummaryTable: Table("Summary", new[] { "Statistic", "Fmax" }, new[] { "Mean", "12.8" }),
            SummaryTableSegments: Array.Empty<TableSection>(),
            Images: Array.Empty<ImageSection>(),
            SectionContent: content);
    }

    /// <summary>
    /// This starts from the A4 portrait defaults and overrides fields with a record `with` copy.
    /// FooterText is fixed so the footer tests can search for it.
    /// </summary>
    private static ReportRenderOptions Options(
        TableBorderStyle border = TableBorderStyle.RowLines,
        ReportFooterStyle footer = ReportFooterStyle.PageNumber,
        bool showFooter = true,
        ReportPageOrientation orientation = ReportPageOrientation.Portrait)
        => ReportRenderOptions.A4Portrait() with
        {
            TableBorderStyle = border,
            FooterStyle = footer,
            FooterText = "FOOTER-TEXT",
            ShowFooter = showFooter,
            Orientation = orientation,
        };

    private string Html(ReportModel model, ReportRenderOptions? options = null)
    {
        var path = Path.Combine(_dir, "report.html");
        HtmlReportExporter.Export(path, model, options ?? Options());
        return File.ReadAllText(path);
    }

    /// <summary>
    /// The inspect callback runs while the package is still open, before `using` disposes it;
    /// Single also asserts the workbook has exactly one sheet.
    /// </summary>
    private List<string[]> ExcelRows(ReportModel model, ReportRenderOptions? options = null, Action<SpreadsheetDocument>? inspect = null)
    {
        var path = Path.Combine(_dir, "report.xlsx");
        ExcelReportExporter.Export(path, model, options ?? Options());
        using var document = SpreadsheetDocument.Open(path, false);
        inspect?.Invoke(document);
        return Xlsx.Sheets(document).Single();
    }

    [Fact]
    public void Html_contains_title_info_tables_and_the_rendered_plot()
    {
        var html = Html(Model());

        Assert.Contains("Tensile Report</section>", html);
        Assert.Contains("<span>Operator</span><b>Ann</b>", html);
        Assert.Contains(">Details</h2>", html);
        Assert.Contains("<td>1</td><td>12.5</td>", html);
        Assert.Contains(">Summary</h2>", html);
        Assert.Contains("<td>Mean</td><td>12.8</td>", html);
        // A base64 PNG data URI of at least 100 characters shows that the plot was really
        // rasterised and embedded.
        Assert.Matches("<section class=\"section plot\"><img src=\"data:image/png;base64,[A-Za-z0-9+/]{100,}", html);
    }

    [Fact]
    public void Html_follows_the_section_order_and_uses_per_node_content()
    {
        // This order puts summary before title before details and leaves out info and plot, so
        // both ordering and omission are tested.
        var order = new[]
        {
            new ReportSectionBlock("sum", SectionNodeType.SummaryTable),
            new ReportSectionBlock("title", SectionNodeType.ReportTitle),
            new ReportSectionBlock("detail", SectionNodeType.DetailTable),
        };
        // Content is keyed by block id, so "title" here replaces the header's report title for
        // that block only.
        var content = new Dictionary<string, ReportSectionContent> { ["title"] = new(ReportTitle: "Node Title") };

        var html = Html(Model(order, content));

        // The header title is replaced by the node's title, and the info section is not in the
        // order, so neither text may appear.
        Assert.DoesNotContain("Tensile Report", html);
        Assert.DoesNotContain("Operator", html);
        var summary = html.IndexOf(">Summary</h2>", StringComparison.Ordinal);
        var title = html.IndexOf("Node Title</section>", StringComparison.Ordinal);
        var details = html.IndexOf(">Details</h2>", StringComparison.Ordinal);
        // summary >= 0 rules out "not found", whose -1 would otherwise satisfy the first
        // comparison.
        Assert.True(summary >= 0 && summary < title && title < details, $"{summary} {title} {details}");
    }

    [Fact]
    public void Html_escapes_cell_text()
    {
        var html = Html(Model());

        // <, > and & must be written as entities, so cell text cannot inject markup.
        Assert.Contains("<td>&lt;b&gt;A&amp;B&lt;/b&gt;</td>", html);
        Assert.DoesNotContain("<b>A&B</b>", html);
    }

    /// <summary>
    /// The first cell splits at '|' into a valid #RRGGBB colour and a label, which gives a swatch.
    /// The second has no such colour before the pipe, so the whole cell, pipe included, is written
    /// as escaped text.
    /// </summary>
    [Theory]
    [InlineData("#1A2B3C|Batch A", "<td><span class=\"swatch\" style=\"background:#1A2B3C\"></span>Batch A</td>")]
    [InlineData("red;x|<i>", "<td>red;x|&lt;i&gt;</td>")]
    public void Html_colour_swatch_only_for_an_exact_hex_colour(string cell, string expected)
    {
        var swatchTable = new TableSection("Colours", new[] { new TableColumn("Colour", 20, CellKind: TableCellKind.ColorSwatch) }, new[] { new TableRow(new[] { cell }) });
        // `with` replaces only the detail tables and keeps the rest of the model.
        var model = Model() with { DetailTables = new[] { swatchTable } };

        Assert.Contains(expected, Html(model));
    }

    /// <summary>
    /// With None, expectedRule is null, so both rules must be absent.
    /// </summary>
    [Theory]
    [InlineData(TableBorderStyle.Full, "th,td{border:1px solid #777}")]
    [InlineData(TableBorderStyle.RowLines, "tr{border-bottom:1px solid #aaa}")]
    [InlineData(TableBorderStyle.None, null)]
    public void Html_table_borders_follow_the_border_style(TableBorderStyle style, string? expectedRule)
    {
        var html = Html(Model(), Options(border: style));

        foreach (var rule in new[] { "th,td{border:1px solid #777}", "tr{border-bottom:1px solid #aaa}" })
        {
            // Comparing booleans checks both that the expected rule is present and that the other
            // rule is absent.
            Assert.Equal(rule == expectedRule, html.Contains(rule));
        }
    }

    /// <summary>
    /// HTML writes only the custom footer styles' text (no page numbers in HTML).
    /// </summary>
    [Theory]
    [InlineData(ReportFooterStyle.CustomText, true)]
    [InlineData(ReportFooterStyle.CustomTextWithPageNumber, true)]
    [InlineData(ReportFooterStyle.PageNumber, false)]
    [InlineData(ReportFooterStyle.None, false)]
    public void Html_footer_text_appears_only_for_custom_text_styles(ReportFooterStyle style, bool expected)
    {
        var options = Options(footer: style, showFooter: true);
        Assert.Equal(expected, Html(Model(), options).Contains("<footer>FOOTER-TEXT</footer>"));
    }

    [Fact]
    public void Html_css_numbers_keep_a_decimal_point_under_a_decimal_comma_culture()
    {
        // CurrentCulture is per thread, so the old value is saved and restored in finally;
        // otherwise later tests on this thread would run under de-DE.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var html = Html(Model(), Options() with { MarginTopMm = 12.5, TableRowHeightMm = 7.5 });

            // Under de-DE, 12.5 would format as "12,5", which is invalid CSS; the other three
            // margins of 15mm come from the A4 defaults.
            Assert.Contains("margin:12.5mm 15mm 15mm 15mm}", html);
            Assert.Contains("height:7.5mm;", html);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void Excel_writes_title_info_tables_and_the_plot_image()
    {
        string? mergedTitle = null;
        var imageCount = 0;
        var rows = ExcelRows(Model(), inspect: document =>
        {
            var sheet = document.WorkbookPart!.WorksheetParts.Single();
            // Only one merged range is expected, and the title row is the one it must cover.
            mergedTitle = sheet.Worksheet.Descendants<MergeCell>().Single().Reference!.Value;
            imageCount = sheet.DrawingsPart!.ImageParts.Count();
        });

        var titleRow = rows.FindIndex(r => r.SequenceEqual(new[] { "Tensile Report" }));
        Assert.True(titleRow >= 0);
        // The backreference \1 requires the range to start and end on the same row, spanning
        // columns A through C.
        Assert.Matches(new Regex(@"^A(\d+):C\1$"), mergedTitle);
        Assert.Contains(rows, r => r.SequenceEqual(new[] { "Operator", "Ann" }));
        var detailHeader = rows.FindIndex(r => r.SequenceEqual(new[] { "No.", "Fmax", "Note" }));
        Assert.True(detailHeader > 0);
        // A table's title sits alone in the row just above its header.
        Assert.Equal("Details", rows[detailHeader - 1].Single());
        // Unlike HTML, Excel keeps the markup text literally.
        Assert.Equal(new[] { "1", "12.5", "<b>A&B</b>" }, rows[detailHeader + 1]);
        var summaryHeader = rows.FindIndex(r => r.SequenceEqual(new[] { "Statistic", "Fmax" }));
        Assert.Equal(new[] { "Mean", "12.8" }, rows[summaryHeader + 1]);
        Assert.Equal(1, imageCount);
    }

    [Fact]
    public void Pdf_is_written_with_pages_of_the_chosen_size_and_orientation()
    {
        var path = Path.Combine(_dir, "report.pdf");

        PdfReportExporter.Export(path, Model(), Options(orientation: ReportPageOrientation.Landscape));

        // ISO-8859-1 maps each byte to exactly one character, so binary PDF content can be
        // searched with a regex without decoding errors.
        var text = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path));
        Assert.StartsWith("%PDF", text);
        var box = Regex.Match(text, @"/MediaBox \[0 0 ([\d.]+) ([\d.]+)\]");
        Assert.True(box.Success);
        // A4 is 297 × 210 mm, which is about 841.9 × 595.3 points at 72 points per inch; landscape
        // puts the longer side first. Precision 0 compares both values rounded to whole numbers.
        Assert.Equal(841.9, double.Parse(box.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture), 0);
        Assert.Equal(595.3, double.Parse(box.Groups[2].Value, System.Globalization.CultureInfo.InvariantCulture), 0);
    }

    [Fact]
    public void Word_export_puts_the_section_properties_after_the_report_content()
    {
        var path = Path.Combine(_dir, "report.docx");
        // A form with no samples is enough for the export, which is reached through a private
        // method by reflection.
        using (var form = new ChartForm(string.Empty, new List<SampleKey>()))
        {
            typeof(ChartForm).GetMethod("ExportReportToDocx", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(form, new object[] { path });
        }

        using var document = WordprocessingDocument.Open(path, false);
        var body = document.MainDocumentPart!.Document.Body!;
        Assert.True(body.ChildElements.Count > 1);
        // WordprocessingML expects the body's section properties as its last child; content added
        // after them would break this.
        Assert.IsType<DocumentFormat.OpenXml.Wordprocessing.SectionProperties>(body.LastChild);
    }

    /// <summary>
    /// Info rows, a note box and an image that are each taller than a page go on from where they
    /// stopped, are split or are shrunk to the page, so the print ends.
    /// </summary>
    [Fact]
    public void Print_ends_when_info_rows_a_note_or_an_image_are_taller_than_a_page()
    {
        // A 100 × 1000 pixel bitmap is saved as PNG bytes, so the image section is taller than a
        // page.
        using var tall = new Bitmap(100, 1000);
        using var png = new MemoryStream();
        tall.Save(png, System.Drawing.Imaging.ImageFormat.Png);
        // Sixty info fields and a 150-line note give blocks that cannot fit on one page.
        var model = Model() with
        {
            InfoFields = Enumerable.Range(1, 60).Select(field => new InfoField("Field " + field, "Value")).ToList(),
            Images = new[] { new ImageSection("Tall", png.ToArray(), 0, 0, true) },
            NoteTitle = "Notes",
            NoteText = string.Join("\n", Enumerable.Range(1, 150).Select(line => "Line " + line)),
        };
        // PreviewPrintController renders pages in memory instead of sending them to a printer.
        using var document = new ReportPrintDocument(model, Options() with { FixFileRow = 60 }) { PrintController = new PreviewPrintController() };
        var pages = 0;
        // Cancelling once the count passes 20 stops a layout that never ends; pages then reaches
        // 21 and the range check fails.
        document.PrintPage += (_, e) => e.Cancel = ++pages > 20;

        document.Print();

        // Finishing within 4 to 10 pages shows that every oversized block was continued, split or
        // shrunk, not repeated.
        Assert.InRange(pages, 4, 10);
    }
}

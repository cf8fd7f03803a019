/*
 * Builds a single self-contained HTML page from a ReportModel and writes it to disk as UTF-8.
 * Export writes the CSS from the render options, an optional header, then each section block in
 * the model's order, falling back to a fixed default order when none is given, and finally the
 * footer. AppendSection picks the content for a block, preferring per-node overrides and otherwise
 * using the model-level data, and hands it to one Append* method per section kind. Logos, plots
 * and images are embedded as base64 data URIs, so the output file has no external dependencies.
 */
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;
using CallaRio.Models;
using CallaRio.Localization;
using CallaRio.Rendering;
using OxyPlot.SkiaSharp;

namespace CallaRio.Printing;

public static class HtmlReportExporter
{
    public static void Export(string filePath, ReportModel model, ReportRenderOptions? options = null)
    {
        if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("HTML 输出路径不能为空。", nameof(filePath));
        ArgumentNullException.ThrowIfNull(model);
        // A null options argument means A4 portrait defaults, and missing font options mean a
        // default ReportFontOptions, so all later helpers can dereference both without checks.
        options ??= ReportRenderOptions.A4Portrait();
        // The initial capacity of 32,768 chars only reduces reallocations; embedded base64 images
        // will usually grow the builder past it.
        var html = new StringBuilder(32_768);
        var fonts = options.FontOptions ?? new ReportFontOptions();
        var culture = LocalizationProvider.GetCultureForLanguage(CallaRio.Infrastructure.DbHelper.ModuleDeclare.LangugeID);
        // The html lang attribute takes the culture name resolved from LangugeID, for example
        // "zh-CN", encoded like all other text.
        html.Append($"<!doctype html><html lang=\"{E(culture.Name)}\"><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"><style>");
        AppendCss(html, options, fonts);
        html.Append("</style></head><body><main class=\"report\">");
        if (options.ShowHeader) AppendHeader(html, model.Header, options, fonts);
        var order = model.SectionOrder ?? Array.Empty<ReportSectionBlock>();
        // An explicit order decides both which sections appear and how many times; the signature
        // appears here only if the order contains a SignatureSection block.
        foreach (var block in order) AppendSection(html, block, model, options, fonts);
        // A null or empty SectionOrder falls back to seven sections in a fixed sequence, each
        // built with an empty NodeId so only model-level data is used; the signature is then
        // appended when ShowSign is set.
        if (order.Count == 0)
        {
            AppendSection(html, new(string.Empty, Models.SectionWorkbench.SectionNodeType.ReportTitle), model, options, fonts);
            AppendSection(html, new(string.Empty, Models.SectionWorkbench.SectionNodeType.InfoSection), model, options, fonts);
            AppendSection(html, new(string.Empty, Models.SectionWorkbench.SectionNodeType.DetailTable), model, options, fonts);
            AppendSection(html, new(string.Empty, Models.SectionWorkbench.SectionNodeType.PlotSection), model, options, fonts);
            AppendSection(html, new(string.Empty, Models.SectionWorkbench.SectionNodeType.SummaryTable), model, options, fonts);
            AppendSection(html, new(string.Empty, Models.SectionWorkbench.SectionNodeType.ImageSection), model, options, fonts);
            AppendSection(html, new(string.Empty, Models.SectionWorkbench.SectionNodeType.NoteSection), model, options, fonts);
            if (options.ShowSign) AppendSignature(html, fonts);
        }
        AppendFooter(html, options, fonts);
        html.Append("</main></body></html>");
        // UTF8Encoding(false) writes no byte order mark, matching the meta charset declared in the
        // head.
        File.WriteAllText(filePath, html.ToString(), new UTF8Encoding(false));
    }

    private static void AppendSection(StringBuilder html, ReportSectionBlock block, ReportModel model, ReportRenderOptions options, ReportFontOptions fonts)
    {
        // Per-node content is looked up only when the block has a non-blank NodeId present in
        // SectionContent; otherwise content is null. Each field below falls back to the model
        // separately, so an override can replace the table list yet keep the model's note.
        var content = !string.IsNullOrWhiteSpace(block.NodeId) && model.SectionContent?.TryGetValue(block.NodeId, out var c) == true ? c : null;
        switch (block.Type)
        {
            case Models.SectionWorkbench.SectionNodeType.ReportTitle:
                AppendReportTitle(html, content?.ReportTitle ?? model.Header.ReportTitle, fonts); break;
            case Models.SectionWorkbench.SectionNodeType.InfoSection:
                AppendInfo(html, content?.InfoFields ?? model.InfoFields, content?.InfoSectionTitle ?? model.InfoSectionTitle, fonts); break;
            case Models.SectionWorkbench.SectionNodeType.DetailTable:
                foreach (var table in content?.DetailTables ?? model.DetailTables) AppendTable(html, table, fonts); break;
            case Models.SectionWorkbench.SectionNodeType.PlotSection:
                AppendPlot(html, content?.Plot ?? model.Plot, options, fonts); break;
            case Models.SectionWorkbench.SectionNodeType.SummaryTable:
                // Summary tables come from the node override, else from SummaryTableSegments when
                // it has any entries, else from the single SummaryTable wrapped in a one-element
                // array.
                foreach (var table in content?.SummaryTables ?? (model.SummaryTableSegments.Count > 0 ? model.SummaryTableSegments : new TableSection[] { model.SummaryTable })) AppendTable(html, table, fonts); break;
            case Models.SectionWorkbench.SectionNodeType.ImageSection:
                foreach (var image in content?.Images ?? model.Images) AppendImage(html, image, fonts); break;
            case Models.SectionWorkbench.SectionNodeType.NoteSection:
                AppendNote(html, content?.NoteTitle ?? model.NoteTitle, content?.NoteText ?? model.NoteText, fonts); break;
            case Models.SectionWorkbench.SectionNodeType.SignatureSection:
                if (options.ShowSign) AppendSignature(html, fonts); break;
        }
    }

    private static void AppendHeader(StringBuilder html, HeaderSection header, ReportRenderOptions options, ReportFontOptions fonts)
    {
        html.Append("<header class=\"report-header\">");
        // The logo is read from disk at export time and embedded; a hidden logo, blank path or
        // missing file leaves only the text part of the header.
        if (header.LogoVisible && !string.IsNullOrWhiteSpace(header.LogoPath) && File.Exists(header.LogoPath))
        {
            var bytes = File.ReadAllBytes(header.LogoPath);
            html.Append($"<img class=\"logo\" src=\"{ImageDataUri(bytes, header.LogoPath)}\">");
        }
        html.Append("<div>");
        if (!string.IsNullOrWhiteSpace(header.CompanyName)) html.Append($"<div class=\"company\">{E(header.CompanyName)}</div>");
        if (options.ShowDate) html.Append($"<div class=\"date\">{E(ReportDateFormatHelper.Format(header.ReportTime, options.DateFormat))}</div>");
        html.Append("</div></header>");
    }

    private static void AppendReportTitle(StringBuilder html, string title, ReportFontOptions fonts)
    {
        if (string.IsNullOrWhiteSpace(title)) return;
        // A blank title emits nothing. Size uses the invariant culture so 10.5 is written as
        // "10.5" and not "10,5"; the Bold and Italic flags map to weight 700 and italic, otherwise
        // 400 and normal.
        html.Append($"<section class=\"report-title\" style=\"font-family:{E(Font(fonts.Title))};font-size:{fonts.Title.Size.ToString(CultureInfo.InvariantCulture)}pt;font-weight:{(fonts.Title.Style.HasFlag(FontStyle.Bold)?"700":"400")};font-style:{(fonts.Title.Style.HasFlag(FontStyle.Italic)?"italic":"normal")}\">{E(title)}</section>");
    }

    private static void AppendInfo(StringBuilder html, IReadOnlyList<Models.InfoField> fields, string? title, ReportFontOptions fonts)
    {
        // An empty field list skips the whole section, title included. Fields flow into the
        // two-column grid defined in the CSS, label first, value second.
        if (fields.Count == 0) return;
        SectionStart(html, title, fonts.SectionTitle);
        html.Append("<div class=\"info-grid\">");
        foreach (var field in fields) html.Append($"<div class=\"info-cell\"><span>{E(field.Label)}</span><b>{E(field.Value)}</b></div>");
        html.Append("</div></section>");
    }

    private static void AppendTable(StringBuilder html, Models.TableSection table, ReportFontOptions fonts)
    {
        // A table with no columns emits nothing, even if it has rows.
        if (table.Columns.Count == 0) return;
        SectionStart(html, table.Title, fonts.SectionTitle);
        html.Append("<table><thead><tr>");
        // Widths are formatted "0.##", so 25.456 mm becomes "25.46mm"; with table-layout:fixed
        // these header widths set the column widths.
        foreach (var col in table.Columns) html.Append($"<th style=\"width:{col.WidthMm.ToString("0.##", CultureInfo.InvariantCulture)}mm;text-align:{Align(col.Alignment)}\">{E(col.Header)}</th>");
        html.Append("</tr></thead><tbody>");
        foreach (var row in table.Rows)
        {
            html.Append("<tr>");
            for (var i = 0; i < row.Cells.Count; i++)
            {
                var value = row.Cells[i];
                // A cell past the last column borrows that column's kind: with 3 columns and 5
                // cells, cells 3 and 4 use column 2's kind. A ColorSwatch cell that fails to parse
                // is rendered as plain encoded text.
                if (table.Columns[Math.Min(i, table.Columns.Count - 1)].CellKind == Models.TableCellKind.ColorSwatch && TryParseColor(value, out var color, out var label))
                    html.Append($"<td><span class=\"swatch\" style=\"background:{color}\"></span>{E(label)}</td>");
                else html.Append($"<td>{E(value)}</td>");
            }
            html.Append("</tr>");
        }
        html.Append("</tbody></table></section>");
    }

    private static void AppendPlot(StringBuilder html, PlotSection plot, ReportRenderOptions options, ReportFontOptions fonts)
    {
        if (plot.Model is null) return;
        // The style scope stays in effect through the PNG export below and is disposed when the
        // method returns.
        using var exportStyleScope = PlotExportStyleScope.Apply(plot.Model, options.ShowPlotGridBackground);
        using var ms = new MemoryStream();
        // The bitmap is a fixed 1400 px wide, with height at 4 px per millimetre and a floor of
        // 300: 60 mm gives 240, raised to 300, and 100 mm gives 400. CSS then scales it to the
        // page width.
        new PngExporter { Width = 1400, Height = Math.Max(300, (int)(plot.HeightMm * 4)) }.Export(plot.Model, ms);
        html.Append($"<section class=\"section plot\"><img src=\"{ImageDataUri(ms.ToArray(), ".png")}\"></section>");
    }

    private static void AppendImage(StringBuilder html, ImageSection image, ReportFontOptions fonts)
    {
        // The ".png" name makes ImageDataUri label the data as image/png whatever the bytes
        // contain. Width and height are written in millimetres with up to two decimals.
        html.Append($"<section class=\"section image\"><img style=\"width:{image.WidthMm.ToString("0.##", CultureInfo.InvariantCulture)}mm;height:{image.HeightMm.ToString("0.##", CultureInfo.InvariantCulture)}mm\" src=\"{ImageDataUri(image.ImageData, ".png")}\">");
        if (image.CaptionVisible && !string.IsNullOrWhiteSpace(image.Caption)) html.Append($"<div class=\"caption\">{E(image.Caption)}</div>");
        html.Append("</section>");
    }

    private static void AppendNote(StringBuilder html, string? title, string text, ReportFontOptions fonts)
    {
        // The note is dropped only when both title and text are blank. The text is encoded, and
        // the note's pre-wrap CSS keeps its line breaks.
        if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(text)) return;
        SectionStart(html, title ?? string.Empty, fonts.SectionTitle);
        html.Append($"<div class=\"note\">{E(text)}</div></section>");
    }

    private static void AppendSignature(StringBuilder html, ReportFontOptions fonts)
    {
        // Titles and signer labels come from localization keys; the underscores are blank lines
        // for handwritten signatures.
        SectionStart(html, LocalizationProvider.T("SectionNodeSignatureSection"), fonts.SectionTitle);
        html.Append($"<div class=\"signature\"><span>{E(LocalizationProvider.T("SignaturePerson1"))}: ________________</span><span>{E(LocalizationProvider.T("SignaturePerson2"))}: ________________</span></div></section>");
    }

    private static void AppendFooter(StringBuilder html, ReportRenderOptions options, ReportFontOptions fonts)
    {
        // Only the two custom-text footer styles produce text; every other style, or a blank
        // FooterText, writes no footer element.
        var text = options.FooterStyle == ReportFooterStyle.CustomText || options.FooterStyle == ReportFooterStyle.CustomTextWithPageNumber ? options.FooterText : string.Empty;
        if (!string.IsNullOrWhiteSpace(text)) html.Append($"<footer>{E(text)}</footer>");
    }

    /// <summary>
    /// Opens a section element that the caller must close; the h2 is written only for a non-blank
    /// title, with the same weight and italic mapping as the report title.
    /// </summary>
    private static void SectionStart(StringBuilder html, string? title, FontSpec font)
    {
        html.Append("<section class=\"section\">");
        if (!string.IsNullOrWhiteSpace(title)) html.Append($"<h2 style=\"font-family:{E(Font(font))};font-size:{font.Size.ToString(CultureInfo.InvariantCulture)}pt;font-weight:{(font.Style.HasFlag(FontStyle.Bold)?"700":"400")};font-style:{(font.Style.HasFlag(FontStyle.Italic)?"italic":"normal")}\">{E(title!)}</h2>");
    }

    /// <summary>
    /// Every piece of model text goes through this; null becomes an empty string, so callers need
    /// no null checks.
    /// </summary>
    private static string E(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);
    private static string Align(Models.ContentAlignment value) => value switch { Models.ContentAlignment.Center => "center", Models.ContentAlignment.Right => "right", _ => "left" };
    private static string Font(FontSpec spec) => CssFont(spec.FontFamily) + ", sans-serif";
    /// <summary>
    /// Double quotes are removed from the family name before it is wrapped in quotes, so the name
    /// cannot end the CSS string early; a null family falls back to a fixed default. Font then adds
    /// sans-serif as a generic fallback.
    /// </summary>
    private static string CssFont(string family) => "\"" + (family ?? "Microsoft YaHei UI").Replace("\"", string.Empty) + "\"";

    private static string ImageDataUri(byte[] data, string name)
    {
        // Only .jpg or .jpeg endings, in any case, give image/jpeg; any other name, including a
        // bare ".png", gives image/png.
        var mimeType = name.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase) ? "image/jpeg" : "image/png";
        return "data:" + mimeType + ";base64," + Convert.ToBase64String(data);
    }

    private static void AppendCss(StringBuilder html, ReportRenderOptions options, ReportFontOptions fonts)
    {
        // Margins follow CSS shorthand order: top, right, bottom, left. The trailing "*" is the
        // universal selector whose rule body opens at the start of the next Append, so the two
        // literals must stay joined.
        html.Append("@page{size:").Append(PageSize(options)).Append(options.Orientation == ReportPageOrientation.Landscape ? " landscape" : " portrait").Append(";margin:").Append(options.MarginTopMm.ToString(CultureInfo.InvariantCulture)).Append("mm ").Append(options.MarginRightMm.ToString(CultureInfo.InvariantCulture)).Append("mm ").Append(options.MarginBottomMm.ToString(CultureInfo.InvariantCulture)).Append("mm ").Append(options.MarginLeftMm.ToString(CultureInfo.InvariantCulture)).Append("mm}*");
        html.Append("{box-sizing:border-box}body{margin:0;color:#111;background:#fff;font-family:").Append(Font(fonts.Body)).Append(";font-size:").Append(fonts.Body.Size.ToString(CultureInfo.InvariantCulture)).Append("pt}.report{max-width:210mm;margin:auto}.report-header{display:flex;gap:12mm;align-items:center;min-height:").Append(options.HeaderHeightMm.ToString(CultureInfo.InvariantCulture)).Append("mm;border-bottom:1px solid #888}.logo{max-width:35mm;max-height:18mm;object-fit:contain}.report-title{margin:6mm 0 4mm;text-align:center;font-weight:700;break-inside:avoid}.company,.date{font-size:").Append(fonts.Info.Size.ToString(CultureInfo.InvariantCulture)).Append("pt}.section{margin-top:6mm;break-inside:avoid}.section h2{margin:0 0 2mm}.info-grid{display:grid;grid-template-columns:repeat(2,minmax(0,1fr));border-top:1px solid #999}.info-cell{display:flex;gap:4mm;padding:2mm;border-bottom:1px solid #999}.info-cell span{font-family:").Append(Font(fonts.Header)).Append(";font-size:").Append(fonts.Header.Size.ToString(CultureInfo.InvariantCulture)).Append("pt;min-width:30mm}.info-cell b{font-weight:normal}table{width:100%;border-collapse:collapse;table-layout:fixed}th,td{padding:2mm;height:").Append(options.TableRowHeightMm.ToString(CultureInfo.InvariantCulture)).Append("mm;font-family:").Append(Font(fonts.Body)).Append(";font-size:").Append(fonts.Body.Size.ToString(CultureInfo.InvariantCulture)).Append("pt;word-break:break-word}");
        // Full draws every cell border and RowLines draws a line under each row; any other style
        // adds no rule, leaving the tables unlined.
        if (options.TableBorderStyle == TableBorderStyle.Full) html.Append("th,td{border:1px solid #777}");
        else if (options.TableBorderStyle == TableBorderStyle.RowLines) html.Append("tr{border-bottom:1px solid #aaa}");
        // This th rule follows the shared th,td rule, so its height, padding and header font
        // override the body values. A header row height of zero or less falls back to the body row
        // height.
        html.Append("th{height:").Append((options.TableHeaderRowHeightMm > 0 ? options.TableHeaderRowHeightMm : options.TableRowHeightMm).ToString(CultureInfo.InvariantCulture)).Append("mm;padding:1.5mm 2mm;vertical-align:middle;text-align:center;line-height:1.25;white-space:normal;overflow-wrap:anywhere;font-family:")
            .Append(Font(fonts.Header)).Append(";font-size:").Append(fonts.Header.Size.ToString(CultureInfo.InvariantCulture)).Append("pt;font-weight:")
            .Append(fonts.Header.Style.HasFlag(FontStyle.Bold) ? "700" : "400").Append(";background:#f1f3f5;color:#111}.plot img{display:block;width:100%;max-height:110mm;object-fit:contain}.image{text-align:center}.image img{max-width:100%;object-fit:contain}.caption,.note,footer{text-align:center;white-space:pre-wrap}.signature{display:flex;justify-content:space-around;padding:12mm 0}.swatch{display:inline-block;width:4mm;height:4mm;border-radius:50%;vertical-align:middle;margin-right:2mm;border:1px solid #777}footer{margin-top:10mm;border-top:1px solid #aaa;padding-top:2mm;break-inside:avoid}");
    }

    private static string PageSize(ReportRenderOptions options) => options.PageSize switch { ReportPageSize.A3=>"A3", ReportPageSize.A5=>"A5", _=>"A4" };
    private static bool TryParseColor(string value,out string color,out string label)
    {
        // The defaults make a failed parse leave the whole original value as the label and the
        // colour empty.
        color=string.Empty;label=value;
        var separator=value.IndexOf('|');
        var candidate=(separator>=0?value[..separator]:value).Trim();
        // Only '#' plus exactly six hex digits is accepted, so "#F00" or "red" fail. This limits
        // the unencoded text that reaches the style attribute.
        if(!System.Text.RegularExpressions.Regex.IsMatch(candidate,"^#[0-9A-Fa-f]{6}$")) return false;
        color=candidate;
        // "#FF0000|Pump A" gives colour "#FF0000" and label "Pump A"; "#FF0000" with no separator
        // gives an empty label.
        label=separator<0 ? string.Empty : value[(separator+1)..].Trim();
        return true;
    }
}

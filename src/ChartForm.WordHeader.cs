/*
 * Builds the report header for a Word document as a borderless, full-width one-row table with an
 * optional logo cell on the left and a right-aligned date cell. The logo is loaded from disk and
 * scaled to fit within the header height and the width the date text leaves free. Both cell widths
 * come from that result. The table is appended to the body, followed by a separator paragraph. The
 * drawingId counter is passed by ref, so the caller's id sequence carries whatever
 * CreateImageDrawing assigns across drawings.
 */
using System;
using System.Globalization;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Models;
using CallaRio.Rendering;
using SystemImage = System.Drawing.Image;

namespace CallaRio
{
    public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        // 向 Word 报表正文追加表头区（logo 与日期）；使用 logo 的尺寸和日期格式控制表头显示，并把结果写入正文。
        private void AppendHeaderSection(
            MainDocumentPart mainPart,
            Body body,
            HeaderSection header,
            double contentWidthMm,
            ref int drawingId,
            ReportRenderOptions options)
        {
            // Null options fall back to default A4 portrait options, and missing font options fall
            // back to a fresh default set.
            ReportRenderOptions renderOptions = options ?? ReportRenderOptions.A4Portrait(15d);
            ReportFontOptions fontOptions = renderOptions.FontOptions ?? new ReportFontOptions();
            // A Pct width of 5000 is in fiftieths of a percent, so the table spans 100% of the
            // text width, and every border is Nil so no frame appears.
            Table table = new Table(
                new TableProperties(
                    new TableWidth
                    {
                        Type = TableWidthUnitValues.Pct,
                        Width = "5000"
                    },
                    new TableBorders(
                        new TopBorder { Val = BorderValues.Nil },
                        new BottomBorder { Val = BorderValues.Nil },
                        new LeftBorder { Val = BorderValues.Nil },
                        new RightBorder { Val = BorderValues.Nil },
                        new InsideHorizontalBorder { Val = BorderValues.Nil },
                        new InsideVerticalBorder { Val = BorderValues.Nil })));

            double headerHeightMm = renderOptions.HeaderHeightMm;
            ReportFontOptions headerFontOptions = renderOptions.FontOptions ?? new ReportFontOptions();
            double dateWidthMm = 0;
            string dateText = string.Empty;
            if (renderOptions.ShowDate)
            {
                dateText = ReportDateFormatHelper.Format(header.ReportTime, renderOptions.DateFormat);
                // The measured date width gets a 6 mm pad. This width is reserved before the logo
                // is sized, so a long date shrinks the logo's width budget.
                dateWidthMm = EstimateTextWidthMm(dateText, headerFontOptions.Body) + 6;
            }

            // The logo is kept 1 mm shorter than the header but never under 6 mm tall, even when
            // the header itself is shorter.
            double logoMaxHeightMm = Math.Max(6, headerHeightMm - 1);
            double logoMaxWidthMm = Math.Max(0, contentWidthMm - dateWidthMm);
            double logoWidthMm = 0;
            double logoHeightMm = 0;
            Drawing logoDrawing = null;

            if (header.LogoVisible && !string.IsNullOrWhiteSpace(header.LogoPath) && File.Exists(header.LogoPath))
            {
                try
                {
                    using (SystemImage logoImage = SystemImage.FromFile(header.LogoPath))
                    {
                        // Images reporting zero DPI are treated as 96 DPI so the
                        // pixel-to-millimetre conversion never divides by zero.
                        double horizontalResolution = logoImage.HorizontalResolution > 0 ? logoImage.HorizontalResolution : 96d;
                        double verticalResolution = logoImage.VerticalResolution > 0 ? logoImage.VerticalResolution : 96d;
                        double originalWidthMm = logoImage.Width / horizontalResolution * 25.4d;
                        double originalHeightMm = logoImage.Height / verticalResolution * 25.4d;
                        if (originalWidthMm > 0 && originalHeightMm > 0)
                        {
                            // The tighter of the two ratios wins, so the aspect ratio is kept. For
                            // example, a 400x200 px image at 96 DPI is 105.83x52.92 mm; with a 150
                            // mm width budget and a 19 mm height budget the scale is min(1.417,
                            // 0.359) = 0.359, giving about 38x19 mm.
                            double scale = Math.Min(logoMaxWidthMm / originalWidthMm, logoMaxHeightMm / originalHeightMm);
                            // A zero width budget (the date fills the content width) gives scale
                            // 0, which falls back to the natural size.
                            if (double.IsInfinity(scale) || scale <= 0)
                            {
                                scale = 1;
                            }

                            // Logos are only ever shrunk, never enlarged beyond their natural
                            // size.
                            if (scale > 1)
                            {
                                scale = 1;
                            }

                            logoWidthMm = originalWidthMm * scale;
                            logoHeightMm = originalHeightMm * scale;
                        }

                        // This fallback is reached only for images with no measurable size; it
                        // caps the width at 20 mm.
                        if (logoWidthMm <= 0 || logoHeightMm <= 0)
                        {
                            logoWidthMm = Math.Min(logoMaxWidthMm, 20d);
                            logoHeightMm = Math.Min(logoMaxHeightMm, headerHeightMm);
                        }

                        logoDrawing = CreateImageDrawing(
                            mainPart,
                            File.ReadAllBytes(header.LogoPath),
                            logoWidthMm,
                            logoHeightMm,
                            ref drawingId,
                            "Logo");
                    }
                }
                catch
                {
                    logoDrawing = null;
                }
            }

            // Zeroing the size makes the cell-width calculations below ignore a logo that was not
            // produced.
            if (logoDrawing == null)
            {
                logoWidthMm = 0;
                logoHeightMm = 0;
            }

            DocumentFormat.OpenXml.Wordprocessing.TableRow row = new DocumentFormat.OpenXml.Wordprocessing.TableRow();

            // The empty paragraph keeps the cell valid, since a Word table cell must contain at
            // least one paragraph.
            TableCell logoCell = new TableCell(new Paragraph());
            logoCell.Append(new TableCellProperties(
                new TableCellWidth
                {
                    Type = TableWidthUnitValues.Dxa,
                    Width = MmToTwip(logoDrawing == null ? 0 : logoWidthMm).ToString(CultureInfo.InvariantCulture)
                },
                new TableCellVerticalAlignment { Val = TableVerticalAlignmentValues.Center }));

            if (logoDrawing != null)
            {
                // The placeholder paragraph is swapped for one holding the drawing, so the cell
                // still has exactly one paragraph.
                logoCell.RemoveAllChildren<Paragraph>();
                logoCell.Append(new Paragraph(
                    new ParagraphProperties(new Justification { Val = JustificationValues.Left }),
                    logoDrawing));
            }

            row.Append(logoCell);
            double logoGapMm = logoDrawing == null ? 0 : 5;
            // The date cell takes the remaining width minus a 5 mm gap, for example 180 − 38 − 5 =
            // 137 mm, floored at PhysicalPrinterBottomMarginCompensationMm.
            double middleCellWidthMm = Math.Max(PhysicalPrinterBottomMarginCompensationMm, contentWidthMm - logoWidthMm - logoGapMm);
            TableCell middleCell = new TableCell();

            middleCell.Append(new TableCellProperties(
                new TableCellWidth
                {
                    Type = TableWidthUnitValues.Dxa,
                    Width = MmToTwip(middleCellWidthMm).ToString(CultureInfo.InvariantCulture)
                }));
            // The second cell is added to the row only when a date is shown.
            if (renderOptions.ShowDate)
            {
                middleCell.Append(CreateStyledParagraph(dateText, fontOptions.Body, JustificationValues.Right, false));
                row.Append(middleCell);
            }

            table.Append(row);
            body.Append(table);
            // The separator paragraph follows the table, so later content starts below the header.
            body.Append(CreateSeparatorParagraph());
        }
    }
}

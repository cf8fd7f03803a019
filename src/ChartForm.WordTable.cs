/*
 * Builds a Word (Open XML) table for one report section. It picks a border set from the print
 * options, adds one grid column per section column, writes a centered header row, then adds one
 * body row per source row with one cell per column. Millimetre sizes are converted with MmToTwip,
 * and text runs come from CreateRun and CreateRunProperties using the header or body fonts. Values
 * in color-swatch columns are decoded by TryParseColorPayload. The finished table is returned to
 * the caller, not inserted into a document here.
 */
using System;

namespace CallaRio
{
    public partial class ChartForm
    {
        /// <summary>
        /// Reads section.Columns and section.Rows without null checks. An empty Columns list yields
        /// an empty grid, a header row with no cells and body rows with no cells.
        /// </summary>
        private DocumentFormat.OpenXml.Wordprocessing.Table BuildSectionTable(CallaRio.Models.TableSection section)
        {
            // Border sizes are in eighths of a point, so 8U is 1 pt and 6U is 0.75 pt. Full draws
            // every edge, with outer lines heavier than inner ones. RowLines keeps the top, bottom
            // and inside horizontal lines and sets the verticals to Nil. Any other style value
            // sets every border to Nil, giving a borderless table.
            var options = _printOptions.TableBorderStyle switch
            {
                CallaRio.Rendering.TableBorderStyle.Full => new DocumentFormat.OpenXml.Wordprocessing.TableBorders(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.TopBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 8U }, new DocumentFormat.OpenXml.Wordprocessing.BottomBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 8U }, new DocumentFormat.OpenXml.Wordprocessing.LeftBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 8U }, new DocumentFormat.OpenXml.Wordprocessing.RightBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 8U }, new DocumentFormat.OpenXml.Wordprocessing.InsideHorizontalBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 6U }, new DocumentFormat.OpenXml.Wordprocessing.InsideVerticalBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 6U } }),
                CallaRio.Rendering.TableBorderStyle.RowLines => new DocumentFormat.OpenXml.Wordprocessing.TableBorders(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.TopBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 6U }, new DocumentFormat.OpenXml.Wordprocessing.BottomBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 6U }, new DocumentFormat.OpenXml.Wordprocessing.LeftBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil }, new DocumentFormat.OpenXml.Wordprocessing.RightBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil }, new DocumentFormat.OpenXml.Wordprocessing.InsideHorizontalBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Single, Size = 4U }, new DocumentFormat.OpenXml.Wordprocessing.InsideVerticalBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil } }),
                _ => new DocumentFormat.OpenXml.Wordprocessing.TableBorders(new DocumentFormat.OpenXml.OpenXmlElement[] { new DocumentFormat.OpenXml.Wordprocessing.TopBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil }, new DocumentFormat.OpenXml.Wordprocessing.BottomBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil }, new DocumentFormat.OpenXml.Wordprocessing.LeftBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil }, new DocumentFormat.OpenXml.Wordprocessing.RightBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil }, new DocumentFormat.OpenXml.Wordprocessing.InsideHorizontalBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil }, new DocumentFormat.OpenXml.Wordprocessing.InsideVerticalBorder { Val = DocumentFormat.OpenXml.Wordprocessing.BorderValues.Nil } })
            };

            // A Pct width is counted in fiftieths of a percent, so "5000" means 100% of the
            // available text width.
            var table = new DocumentFormat.OpenXml.Wordprocessing.Table(
                new DocumentFormat.OpenXml.Wordprocessing.TableProperties(
                    new DocumentFormat.OpenXml.Wordprocessing.TableWidth { Type = DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Pct, Width = "5000" },
                    options));
            var grid = new DocumentFormat.OpenXml.Wordprocessing.TableGrid();
            foreach (var column in section.Columns)
            {
                // A column with zero or negative WidthMm falls back to 25 mm. For example, WidthMm
                // 0 gives a 25 mm grid column. The invariant culture keeps the width string free
                // of locale-specific formatting.
                var width = column.WidthMm > 0 ? column.WidthMm : 25d;
                grid.Append(new DocumentFormat.OpenXml.Wordprocessing.GridColumn { Width = MmToTwip(width).ToString(System.Globalization.CultureInfo.InvariantCulture) });
            }

            // The grid is appended before any row, which follows the schema order of table
            // properties, then grid, then rows.
            table.Append(grid);
            // When FontOptions is null, a default ReportFontOptions supplies the header and body
            // fonts.
            var fonts = _printOptions.FontOptions ?? new CallaRio.Rendering.ReportFontOptions();
            // The header height falls back in steps: the header height if it is positive,
            // otherwise the body row height, otherwise 9 mm. For example, a header height of 0
            // with a row height of 7 gives 7, and 0 with 0 gives 9.
            var headerHeightMm = _printOptions.TableHeaderRowHeightMm > 0
                ? _printOptions.TableHeaderRowHeightMm
                : _printOptions.TableRowHeightMm;
            if (headerHeightMm <= 0)
            {
                headerHeightMm = 9d;
            }

            var headerHeightTwip = MmToTwip(headerHeightMm);
            // The height has no height rule, so Word treats it as a minimum and a row grows with
            // wrapped text. The cast is safe because headerHeightMm is positive by this point.
            var headerRow = new DocumentFormat.OpenXml.Wordprocessing.TableRow(new DocumentFormat.OpenXml.Wordprocessing.TableRowProperties(
                new DocumentFormat.OpenXml.Wordprocessing.TableRowHeight
                {
                    Val = (uint)headerHeightTwip
                }));
            foreach (var column in section.Columns)
            {
                // Header cells use Auto width, so their widths come from the grid columns. Text is
                // centered both horizontally and vertically.
                var cell = new DocumentFormat.OpenXml.Wordprocessing.TableCell(
                    new DocumentFormat.OpenXml.Wordprocessing.TableCellProperties(
                        new DocumentFormat.OpenXml.Wordprocessing.TableCellWidth { Type = DocumentFormat.OpenXml.Wordprocessing.TableWidthUnitValues.Auto },
                        new DocumentFormat.OpenXml.Wordprocessing.TableCellVerticalAlignment
                        {
                            Val = DocumentFormat.OpenXml.Wordprocessing.TableVerticalAlignmentValues.Center
                        }),
                    new DocumentFormat.OpenXml.Wordprocessing.Paragraph(
                        new DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(
                            new DocumentFormat.OpenXml.Wordprocessing.Justification
                            {
                                Val = DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Center
                            }),
                        CreateRun(column.Header, fonts.Header)));
                headerRow.Append(cell);
            }

            table.Append(headerRow);
            // Body rows have a floor of 300 twips, about 5.3 mm. A zero or negative
            // TableRowHeightMm therefore still gives a visible row, and the uint cast below never
            // sees a negative value.
            var rowHeightTwip = Math.Max(MmToTwip(_printOptions.TableRowHeightMm), 300);
            for (var rowIndex = 0; rowIndex < section.Rows.Count; rowIndex++)
            {
                var row = new DocumentFormat.OpenXml.Wordprocessing.TableRow(
                    new DocumentFormat.OpenXml.Wordprocessing.TableRowProperties(
                        new DocumentFormat.OpenXml.Wordprocessing.TableRowHeight
                        {
                            Val = (uint)rowHeightTwip
                        }));
                var sourceRow = section.Rows[rowIndex];
                // The loop runs over columns rather than source cells, so every row matches the
                // grid. Extra source cells are ignored, and missing or null cells become empty
                // strings. For example, with three columns and a row of two cells, the third cell
                // is empty.
                for (var cellIndex = 0; cellIndex < section.Columns.Count; cellIndex++)
                {
                    var value = cellIndex < sourceRow.Cells.Count ? sourceRow.Cells[cellIndex] ?? string.Empty : string.Empty;
                    var column = section.Columns[cellIndex];
                    var cell = new DocumentFormat.OpenXml.Wordprocessing.TableCell(
                        new DocumentFormat.OpenXml.Wordprocessing.TableCellProperties(
                            new DocumentFormat.OpenXml.Wordprocessing.TableCellVerticalAlignment
                            {
                                Val = DocumentFormat.OpenXml.Wordprocessing.TableVerticalAlignmentValues.Center
                            }));
                    // Every body cell is centered; alignment never changes inside this loop.
                    var alignment = DocumentFormat.OpenXml.Wordprocessing.JustificationValues.Center;
                    DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph;
                    // The swatch layout is used only when the column is a ColorSwatch and the
                    // payload parses. If parsing fails, the raw value is shown as plain text in
                    // the else branch.
                    if (column.CellKind == CallaRio.Models.TableCellKind.ColorSwatch
                        && TryParseColorPayload(value, out var swatchColor, out var swatchText))
                    {
                        paragraph = new DocumentFormat.OpenXml.Wordprocessing.Paragraph(
                            new DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(
                                new DocumentFormat.OpenXml.Wordprocessing.Justification
                                {
                                    Val = alignment
                                }));
                        // The bullet glyph is drawn bold in the parsed swatch color and uses the
                        // body font settings.
                        paragraph.Append(new DocumentFormat.OpenXml.Wordprocessing.Run(
                            new DocumentFormat.OpenXml.Wordprocessing.Text("●"))
                        {
                            RunProperties = CreateRunProperties(fonts.Body, forceBold: true, color: swatchColor)
                        });
                        // A label is added only when it is not blank, separated from the bullet by
                        // a space run that has no run properties.
                        if (!string.IsNullOrWhiteSpace(swatchText))
                        {
                            paragraph.Append(new DocumentFormat.OpenXml.Wordprocessing.Run(
                                new DocumentFormat.OpenXml.Wordprocessing.Text(" ")));
                            paragraph.Append(CreateRun(swatchText, fonts.Body));
                        }
                    }
                    else
                    {
                        paragraph = new DocumentFormat.OpenXml.Wordprocessing.Paragraph(
                            new DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties(
                                new DocumentFormat.OpenXml.Wordprocessing.Justification
                                {
                                    Val = alignment
                                }),
                            CreateRun(value, fonts.Body));
                    }

                    // Each cell gets exactly one paragraph, even for an empty value, so no cell is
                    // left without content.
                    cell.Append(paragraph);
                    row.Append(cell);
                }

                table.Append(row);
            }

            return table;
        }
    }
}

/*
 * Writes report sections into a Word (Open XML) document body. AppendInfoFields lays label/value
 * info fields out in a borderless grid table, sized from the print options and the widest field.
 * AppendTableSection writes a titled data table built by BuildSectionTable. Each method appends,
 * in order, an optional section-title paragraph, the table and a spacer paragraph, so sections
 * appear in the body in the order the methods are called.
 */
using AntdUI;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Models;
using CallaRio.Rendering;
using Body = DocumentFormat.OpenXml.Wordprocessing.Body;
using BodyProperties = DocumentFormat.OpenXml.Drawing.BodyProperties;
using Color = System.Drawing.Color;
using DataTable = System.Data.DataTable;
using TabStop = DocumentFormat.OpenXml.Wordprocessing.TabStop;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;
using TableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using TableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using TableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;
using WordBold = DocumentFormat.OpenXml.Wordprocessing.Bold;
using WordColor = DocumentFormat.OpenXml.Wordprocessing.Color;
using WordItalic = DocumentFormat.OpenXml.Wordprocessing.Italic;
using WordJustificationValues = DocumentFormat.OpenXml.Wordprocessing.JustificationValues;
using WordParagraphMarkRunProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphMarkRunProperties;
using WordRun = DocumentFormat.OpenXml.Wordprocessing.Run;
using WordRunFonts = DocumentFormat.OpenXml.Wordprocessing.RunFonts;
using WordRunProperties = DocumentFormat.OpenXml.Wordprocessing.RunProperties;
using WordTableRowHeight = DocumentFormat.OpenXml.Wordprocessing.TableRowHeight;
using WordTableStyle = DocumentFormat.OpenXml.Wordprocessing.TableStyle;
using WordUnderlineValues = DocumentFormat.OpenXml.Wordprocessing.UnderlineValues;

namespace CallaRio
{
    public partial class ChartForm : Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
    {
        #region 方法
        private void AppendInfoFields(Body body, IReadOnlyList<InfoField> fields, double contentWidthMm, string sectionTitle)
        {
            // Without print options the layout falls back to A4 portrait defaults; a zero or
            // negative FixFileRow is treated as one row.
            ReportRenderOptions options = _printOptions ?? ReportRenderOptions.A4Portrait(15.0);
            int fixedRows = Math.Max(1, options.FixFileRow);
            ReportFontOptions fontOptions = options.FontOptions ?? new ReportFontOptions();
            if (!string.IsNullOrWhiteSpace(sectionTitle))
            {
                body.Append(CreateStyledParagraph(sectionTitle, fontOptions.SectionTitle, WordJustificationValues.Left, false));
            }
            // The widest field sets one shared column width for every field. The list must be
            // non-empty, because Max throws on an empty sequence.
            double maxFieldWidthMm = fields.Max(field => field.WidthMm);
            if (maxFieldWidthMm <= 0.0)
            {
                maxFieldWidthMm = 60.0;
            }
            // Columns that fit the content width, with each column at least
            // PhysicalPrinterBottomMarginCompensationMm wide, and never more columns than fields.
            // Example (assuming that constant is no more than 60): 180 mm content with a widest
            // field of 60 mm gives floor(180 / 60) = 3.
            int maxColumns = Math.Max(1, (int)Math.Floor(contentWidthMm / Math.Max(PhysicalPrinterBottomMarginCompensationMm, maxFieldWidthMm)));
            maxColumns = Math.Min(maxColumns, fields.Count);
            // Aim for FixFileRow rows; if the fitting columns cannot hold every field, the row
            // count grows instead. Example: 7 fields, 2 fixed rows, 3 fitting columns gives 4
            // needed columns, so 3 columns. Since 3 × 2 < 7, rows become ceil(7 / 3) = 3.
            int neededColumns = Math.Max(1, (int)Math.Ceiling((double)fields.Count / fixedRows));
            int columnCount = Math.Max(1, Math.Min(maxColumns, neededColumns));
            int rowCount = fixedRows;
            if (columnCount * rowCount < fields.Count)
            {
                columnCount = Math.Max(1, maxColumns);
                rowCount = (int)Math.Ceiling((double)fields.Count / columnCount);
            }
            // The content width is split evenly, so every column gets the same width regardless of
            // each field's own WidthMm.
            double columnWidthMm = contentWidthMm / columnCount;

            Table table = new Table(
                new TableProperties(
                    new TableWidth { Type = TableWidthUnitValues.Pct, Width = "5000" },
                    new TableBorders(
                        new TopBorder { Val = BorderValues.Nil },
                        new BottomBorder { Val = BorderValues.Nil },
                        new LeftBorder { Val = BorderValues.Nil },
                        new RightBorder { Val = BorderValues.Nil },
                        new InsideHorizontalBorder { Val = BorderValues.Nil },
                        new InsideVerticalBorder { Val = BorderValues.Nil })));

            TableGrid tableGrid = new TableGrid();
            for (int column = 0; column < columnCount; column++)
            {
                tableGrid.Append(new GridColumn
                {
                    Width = MmToTwip(columnWidthMm).ToString(CultureInfo.InvariantCulture)
                });
            }
            table.Append(tableGrid);

            // Rows are at least 240 twips (12 pt) high, even if InfoLineHeightMm converts to less.
            int rowHeightTwips = Math.Max(MmToTwip(options.InfoLineHeightMm), 240);
            for (int row = 0; row < rowCount; row++)
            {
                TableRow tableRow = new TableRow(
                    new TableRowProperties(
                        new WordTableRowHeight { Val = (uint)rowHeightTwips }));
                for (int column = 0; column < columnCount; column++)
                {
                    // Fields fill column by column: with 3 rows, row 0 of column 1 shows field 3,
                    // so reading order runs down each column before moving right.
                    int fieldIndex = column * rowCount + row;
                    TableCell tableCell = new TableCell();
                    tableCell.Append(new TableCellProperties(
                        new TableCellWidth
                        {
                            Type = TableWidthUnitValues.Dxa,
                            Width = MmToTwip(columnWidthMm).ToString(CultureInfo.InvariantCulture)
                        }));
                    if (fieldIndex < fields.Count)
                    {
                        InfoField infoField = fields[fieldIndex];
                        // Blank labels are dropped, and non-blank labels are trimmed and given a
                        // trailing colon. Values are kept exactly as given, with null becoming
                        // empty.
                        string label = (!string.IsNullOrWhiteSpace(infoField.Label)) ? infoField.Label.Trim() : string.Empty;
                        string labelText = (!string.IsNullOrEmpty(label)) ? (label + ":") : string.Empty;
                        string valueText = infoField.Value ?? string.Empty;
                        Paragraph paragraph = new Paragraph(
                            new ParagraphProperties(
                                new Justification { Val = WordJustificationValues.Left }));
                        if (!string.IsNullOrEmpty(labelText))
                        {
                            // The label run is bold and the value run is not, both in the Info
                            // font.
                            paragraph.Append(CreateRun(labelText, fontOptions.Info, true, null));
                        }
                        if (!string.IsNullOrEmpty(valueText))
                        {
                            // The separating space is added only when both a label and a value are
                            // present, so neither appears with a stray leading space.
                            if (!string.IsNullOrEmpty(labelText))
                            {
                                paragraph.Append(new WordRun(new Text(" ")));
                            }
                            paragraph.Append(CreateRun(valueText, fontOptions.Info, false, null));
                        }
                        tableCell.Append(paragraph);
                    }
                    else
                    {
                        // Cells past the last field still get an empty paragraph, because Word
                        // expects every table cell to contain at least one paragraph.
                        tableCell.Append(new Paragraph(new WordRun(new Text(string.Empty))));
                    }
                    tableRow.Append(tableCell);
                }
                table.Append(tableRow);
            }
            body.Append(table);
            // The trailing spacer paragraph keeps the next section from sitting directly against
            // this table.
            AddSpacerParagraph(body);
        }

        private void AppendTableSection(Body body, TableSection section)
        {
            // Nothing is written, not even the title, for a null section or one with no columns or
            // no rows.
            if (section == null || section.Columns.Count == 0 || section.Rows.Count == 0)
            {
                return;
            }
            if (!string.IsNullOrWhiteSpace(section.Title))
            {
                // The title uses the SectionTitle font from the print options, falling back to
                // default font options when they have none. It is left-aligned, matching the
                // info-field section titles.
                body.Append(new OpenXmlElement[1]
                {
                    CreateStyledParagraph(section.Title, (_printOptions.FontOptions ?? new ReportFontOptions()).SectionTitle, WordJustificationValues.Left, false)
                });
            }
            Table element = BuildSectionTable(section);
            body.Append(new OpenXmlElement[1]
            {
                element
            });
            AddSpacerParagraph(body);
        }
        #endregion
    }
}

/*
 * Writes a successful cyclic force–displacement analysis result to a new .xlsx workbook with two
 * worksheets: the raw time, displacement and force samples, and the averaged curve with loading,
 * unloading and average force per displacement. Export checks its input, normalizes the scale
 * factors, builds a small stylesheet and creates both worksheet parts before registering them as
 * sheets. It then fills a header row and numeric rows through WriteRow and WriteNumericRow, which
 * use ColumnName for A1-style cell references. Sheet names and column headers come from localized
 * strings, cleaned by SanitizeSheetName and WithUnit, and both worksheets and the workbook are
 * saved before the document is disposed.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Globalization;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;

namespace CallaRio.Features.Charting.Analysis;

public static class CyclicForceDisplacementExcelExporter
{
    /// <summary>
    /// Only displacement and force values are multiplied by the scale factors; time is written
    /// unchanged.
    /// </summary>
    public static void Export(
        string filePath,
        CyclicForceDisplacementResult result,
        double displacementScale,
        double forceScale,
        string displacementUnit,
        string forceUnit)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentException("Excel 输出路径不能为空。", nameof(filePath));
        }

        ArgumentNullException.ThrowIfNull(result);
        // A failed analysis is rejected with its own error message, so no partial workbook is
        // produced from it.
        if (!result.Succeeded)
        {
            throw new InvalidOperationException(result.Error!);
        }

        // A zero, negative, NaN or infinite scale becomes 1, so a bad factor leaves values
        // unscaled instead of zeroing or corrupting every cell.
        displacementScale = NormalizeScale(displacementScale);
        forceScale = NormalizeScale(forceScale);

        // A bare file name has no directory part, so nothing is created and the file goes to the
        // current directory.
        var directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        using var document = SpreadsheetDocument.Create(filePath, SpreadsheetDocumentType.Workbook);
        var workbookPart = document.AddWorkbookPart();
        workbookPart.Workbook = new Workbook();

        var stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
        stylesPart.Stylesheet = CreateStyles();
        stylesPart.Stylesheet.Save();

        var rawSheetName = SanitizeSheetName(CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisRawDataSheet"), "RawData");
        var averageSheetName = SanitizeSheetName(CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisAverageDataSheet"), "AverageCurve");
        // Excel needs sheet names to be unique regardless of case, so a clash gets " 2" appended
        // and is sanitized again to stay within the length limit.
        if (string.Equals(rawSheetName, averageSheetName, StringComparison.OrdinalIgnoreCase))
        {
            averageSheetName = SanitizeSheetName(averageSheetName + " 2", "AverageCurve");
        }

        // The parts are created first because GetIdOfPart needs their relationship ids when the
        // Sheet entries are built below.
        var rawWorksheetPart = CreateWorksheet(workbookPart, out var rawData);
        var averageWorksheetPart = CreateWorksheet(workbookPart, out var averageData);

        // SheetId 1 and 2 and the append order set the tab order: raw data first, then the average
        // curve.
        var sheets = workbookPart.Workbook.AppendChild(new Sheets());
        sheets.Append(new DocumentFormat.OpenXml.OpenXmlElement[]
        {
            new Sheet
            {
                Name = rawSheetName,
                SheetId = 1,
                Id = workbookPart.GetIdOfPart(rawWorksheetPart)
            }
        });
        sheets.Append(new DocumentFormat.OpenXml.OpenXmlElement[]
        {
            new Sheet
            {
                Name = averageSheetName,
                SheetId = 2,
                Id = workbookPart.GetIdOfPart(averageWorksheetPart)
            }
        });

        var displacementHeader = WithUnit(CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisDisplacementColumn"), displacementUnit);
        var forceHeader = WithUnit(CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisForceColumn"), forceUnit);

        // Style index 1 is the bold, centered format defined in CreateStyles.
        WriteRow(rawData, 1, new[]
        {
            CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisTimeColumn"),
            displacementHeader,
            forceHeader
        }, 1);

        // Data starts below the header, so N points fill rows 2 through N+1.
        uint rowIndex = 2;
        foreach (var point in result.RawPoints)
        {
            WriteNumericRow(rawData, rowIndex++, new[]
            {
                point.Time,
                point.Displacement * displacementScale,
                point.Force * forceScale
            });
        }

        WriteRow(averageData, 1, new[]
        {
            displacementHeader,
            WithUnit(CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisLoadingForceColumn"), forceUnit),
            WithUnit(CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisUnloadingForceColumn"), forceUnit),
            WithUnit(CallaRio.Localization.LocalizationProvider.T("CyclicCurveAnalysisAverageForceColumn"), forceUnit)
        }, 1);

        rowIndex = 2;
        foreach (var point in result.AverageCurve)
        {
            WriteNumericRow(averageData, rowIndex++, new[]
            {
                point.Displacement * displacementScale,
                point.LoadingForce * forceScale,
                point.UnloadingForce * forceScale,
                point.AverageForce * forceScale
            });
        }

        rawWorksheetPart.Worksheet.Save();
        averageWorksheetPart.Worksheet.Save();
        workbookPart.Workbook.Save();
    }

    /// <summary>
    /// The Columns element is placed before SheetData because the worksheet schema requires that
    /// order; columns A through H get width 18.
    /// </summary>
    private static WorksheetPart CreateWorksheet(WorkbookPart workbookPart, out SheetData data)
    {
        var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
        data = new SheetData();
        var columns = new Columns(new DocumentFormat.OpenXml.OpenXmlElement[]
        {
            new Column { Min = 1, Max = 8, Width = 18, CustomWidth = true }
        });
        worksheetPart.Worksheet = new Worksheet(columns, data);
        return worksheetPart;
    }

    /// <summary>
    /// Inline strings are used, so no shared string table part is needed; a null value becomes an
    /// empty cell text.
    /// </summary>
    private static void WriteRow(SheetData data, uint rowIndex, IReadOnlyList<string> values, uint styleIndex)
    {
        var row = new Row { RowIndex = rowIndex, CustomHeight = true, Height = 20 };
        for (var i = 0; i < values.Count; i++)
        {
            row.Append(new DocumentFormat.OpenXml.OpenXmlElement[]
            {
                new Cell
                {
                    CellReference = ColumnName(i + 1) + rowIndex,
                    DataType = CellValues.InlineString,
                    StyleIndex = styleIndex,
                    InlineString = new InlineString(new DocumentFormat.OpenXml.OpenXmlElement[]
                    {
                        new Text(values[i] ?? string.Empty)
                    })
                }
            });
        }

        data.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { row });
    }

    /// <summary>
    /// Cells get no style index and therefore use the default format 0.
    /// </summary>
    private static void WriteNumericRow(SheetData data, uint rowIndex, IReadOnlyList<double> values)
    {
        var row = new Row { RowIndex = rowIndex };
        for (var i = 0; i < values.Count; i++)
        {
            row.Append(new DocumentFormat.OpenXml.OpenXmlElement[]
            {
                new Cell
                {
                    CellReference = ColumnName(i + 1) + rowIndex,
                    DataType = CellValues.Number,
                    CellValue = new CellValue(values[i].ToString("G17", CultureInfo.InvariantCulture))
                }
            });
        }

        data.Append(new DocumentFormat.OpenXml.OpenXmlElement[] { row });
    }

    /// <summary>
    /// Font 0 and format 0 are the defaults for unstyled cells; format 1 points at bold font 1 with
    /// centered text for headers. The first two fills, None and Gray125, are the two fills that
    /// spreadsheet applications expect at the start of the fill list.
    /// </summary>
    private static Stylesheet CreateStyles()
    {
        var fonts = new Fonts(new DocumentFormat.OpenXml.OpenXmlElement[]
        {
            new Font(new DocumentFormat.OpenXml.OpenXmlElement[]
            {
                new FontName { Val = "Calibri" },
                new FontSize { Val = 11D }
            }),
            new Font(new DocumentFormat.OpenXml.OpenXmlElement[]
            {
                new FontName { Val = "Calibri" },
                new FontSize { Val = 11D },
                new Bold()
            })
        });

        var fills = new Fills(new DocumentFormat.OpenXml.OpenXmlElement[]
        {
            new Fill(new DocumentFormat.OpenXml.OpenXmlElement[] { new PatternFill { PatternType = PatternValues.None } }),
            new Fill(new DocumentFormat.OpenXml.OpenXmlElement[] { new PatternFill { PatternType = PatternValues.Gray125 } })
        });

        var borders = new Borders(new DocumentFormat.OpenXml.OpenXmlElement[] { new Border() });
        var cellFormats = new CellFormats(new DocumentFormat.OpenXml.OpenXmlElement[]
        {
            new CellFormat(),
            new CellFormat
            {
                FontId = 1,
                Alignment = new Alignment { Horizontal = HorizontalAlignmentValues.Center }
            }
        });

        return new Stylesheet(new DocumentFormat.OpenXml.OpenXmlElement[] { fonts, fills, borders, cellFormats });
    }

    private static double NormalizeScale(double value)
    {
        return double.IsFinite(value) && value > 0 ? value : 1;
    }

    private static string WithUnit(string label, string unit)
    {
        // For example, label "Force" with unit "N" gives "Force (N)", while a blank unit leaves
        // "Force" unchanged.
        return string.IsNullOrWhiteSpace(unit) ? label : label + " (" + unit + ")";
    }

    private static string SanitizeSheetName(string value, string fallback)
    {
        // A blank localized name falls back to the given default before cleaning.
        var trimmed = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        // These are the characters that Excel does not allow in sheet names; each is replaced with
        // an underscore.
        foreach (var invalid in new[] { ':', '\\', '/', '?', '*', '[', ']' })
        {
            trimmed = trimmed.Replace(invalid, '_');
        }

        // Names are cut to 31 characters, Excel's maximum sheet name length.
        return trimmed.Length > 31 ? trimmed[..31] : trimmed;
    }

    /// <summary>
    /// Converts a 1-based column number to letters in bijective base 26; an input of 0 or less
    /// yields an empty string.
    /// </summary>
    private static string ColumnName(int index)
    {
        var dividend = index;
        var columnName = string.Empty;
        while (dividend > 0)
        {
            // The decrement makes 26 map to "Z" rather than "A@": for 28, dividend becomes 27,
            // giving 'B' and 1; then 0 gives 'A', so the result is "AB".
            dividend--;
            columnName = (char)('A' + dividend % 26) + columnName;
            dividend /= 26;
        }

        return columnName;
    }
}

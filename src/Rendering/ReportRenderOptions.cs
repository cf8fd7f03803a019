/*
 * Holds every page, margin, row-height, column, visibility, font, date and footer setting a report
 * render needs, as one positional record whose trailing parameters have defaults. A4Portrait
 * builds a ready preset, and ReportDateFormatHelper turns a date into text in the chosen display
 * format. FontOptions may be null, so readers of it must allow for that.
 */
using System;
using System.Drawing;

namespace CallaRio.Rendering;

/// <summary>
/// 报告渲染配置。
/// </summary>
public record ReportRenderOptions(
    ReportPageSize PageSize,
    ReportPageOrientation Orientation,
    double MarginLeftMm,
    double MarginTopMm,
    double MarginRightMm,
    double MarginBottomMm,
    double InfoLineHeightMm,
    double TableRowHeightMm,
    double TableHeaderRowHeightMm,
    double HeaderHeightMm,
    int FixFileRow,
    int DetailColumnsPerSection,
    TableBorderStyle TableBorderStyle = TableBorderStyle.Full,
    bool ShowHeader = true,
    bool ShowFooter = false,
    bool ShowDate = true,
    bool ShowSign = false,
    ReportFontOptions? FontOptions = null,
    bool AutoDetailColumns = false,
    bool ShowPlotGridBackground = true,
    ReportDateDisplayFormat DateFormat = ReportDateDisplayFormat.ShortDate,
    ReportFooterStyle FooterStyle = ReportFooterStyle.PageNumber,
    string FooterText = CallaRioApp.AppName,
    ContentAlignment FooterAlignment = ContentAlignment.MiddleCenter)
{
    /// <summary>
    /// The single margin value is used for all four sides. The preset differs from the record's own
    /// defaults: it uses RowLines borders instead of Full and shows the footer, which the defaults
    /// leave off.
    /// </summary>
    public static ReportRenderOptions A4Portrait(double marginMm = 15)
    {
        return new ReportRenderOptions(
            PageSize: ReportPageSize.A4,
            Orientation: ReportPageOrientation.Portrait,
            MarginLeftMm: marginMm,
            MarginTopMm: marginMm,
            MarginRightMm: marginMm,
            MarginBottomMm: marginMm,
            InfoLineHeightMm: 1,
            TableRowHeightMm: 9,
            TableHeaderRowHeightMm: 0,
            HeaderHeightMm: 21,
            FixFileRow: 3,
            DetailColumnsPerSection: 9,
            TableBorderStyle: TableBorderStyle.RowLines,
            ShowHeader: true,
            ShowFooter: true,
            ShowDate: true,
            ShowSign: false,
            FontOptions: new ReportFontOptions(),
            AutoDetailColumns: false,
            ShowPlotGridBackground: true,
            DateFormat: ReportDateDisplayFormat.ShortDate,
            FooterStyle: ReportFooterStyle.PageNumber,
            FooterText: CallaRioApp.AppName,
            FooterAlignment: ContentAlignment.MiddleCenter);
    }
}

internal static class ReportDateFormatHelper
{
    /// <summary>
    /// Invariant culture keeps the output the same on any machine locale. Every value other than
    /// IsoDate and DateTime, including ShortDate and any undefined enum value, falls to the
    /// two-digit day, month and year pattern separated by dots.
    /// </summary>
    public static string Format(DateTime value, ReportDateDisplayFormat format)
    {
        return format switch
        {
            ReportDateDisplayFormat.IsoDate => value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
            ReportDateDisplayFormat.DateTime => value.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
            _ => value.ToString("dd.MM.yy", System.Globalization.CultureInfo.InvariantCulture),
        };
    }
}

/*
 * Enums for rendering options: page size and orientation, table border style, date display format
 * and footer style.
 */
namespace CallaRio.Rendering;

public enum ReportPageSize
{
    A4,
    A3,
    A5
}

public enum ReportPageOrientation
{
    Portrait,
    Landscape
}

public enum TableBorderStyle
{
    Full,
    RowLines,
    None
}

public enum ReportDateDisplayFormat
{
    ShortDate,
    IsoDate,
    DateTime
}

public enum ReportFooterStyle
{
    PageNumber,
    CustomText,
    CustomTextWithPageNumber,
    None
}

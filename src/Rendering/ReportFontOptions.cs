/*
 * Records that hold font choices for a report: FontSpec pairs a family, a size and a style, and
 * ReportFontOptions keeps one FontSpec each for title, section title, header, body and info text.
 * The parameterless constructors keep the property initializers as they are. The parameterized
 * constructors fill in gaps instead of failing.
 */
using System;
using System.Drawing;

namespace CallaRio.Rendering;

/// <summary>
/// 单个报告元素的字体规格。
/// </summary>
public sealed record FontSpec
{
    public string FontFamily { get; init; } = "Microsoft YaHei UI";
    public double Size { get; init; } = 12;
    public FontStyle Style { get; init; }

    public FontSpec()
    {
    }

    public FontSpec(string fontFamily, double size, FontStyle style)
    {
        FontFamily = string.IsNullOrWhiteSpace(fontFamily) ? "Microsoft YaHei UI" : fontFamily;
        // Sizes below 4 are raised to 4, so a size of 2 becomes 4 while 12 stays 12.
        Size = Math.Max(4, size);
        Style = style;
    }
}

/// <summary>
/// 报告标题、表头、表格、文本信息等字体配置。
/// </summary>
public sealed record ReportFontOptions
{
    public FontSpec Title { get; init; } = new("Microsoft YaHei UI", 15, FontStyle.Bold);
    public FontSpec SectionTitle { get; init; } = new("Microsoft YaHei UI", 13, FontStyle.Bold);
    public FontSpec Header { get; init; } = new("Microsoft YaHei UI", 10, FontStyle.Bold);
    public FontSpec Body { get; init; } = new("Microsoft YaHei UI", 12, FontStyle.Regular);
    public FontSpec Info { get; init; } = new("Microsoft YaHei UI", 11, FontStyle.Regular);

    public ReportFontOptions()
    {
    }

    public ReportFontOptions(
        FontSpec title,
        FontSpec sectionTitle,
        FontSpec header,
        FontSpec body,
        FontSpec info)
    {
        // Property initializers run before this body, so a null argument keeps the default spec,
        // such as 15 pt bold for Title.
        Title = title ?? Title;
        SectionTitle = sectionTitle ?? SectionTitle;
        Header = header ?? Header;
        Body = body ?? Body;
        Info = info ?? Info;
    }
}

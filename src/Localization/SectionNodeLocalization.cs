/*
 * Names are matched case-insensitively against the type's translation in each supported language,
 * the catalog default and legacy names. A match may carry an optional positive number suffix, and
 * is then rebuilt from the active language's type name. Names that match nothing pass through
 * unchanged. Resource keys are chosen per node type, and unlisted types use a generic key.
 */
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Localization;

/// <summary>
/// Keeps template node names independent from the language active at save time.
/// Known defaults in any supported language are shown in the active language.
/// </summary>
internal static class SectionNodeLocalization
{
    public static string GetTypeName(SectionNodeType type)
    {
        return LocalizationProvider.T(GetResourceKey(type));
    }

    public static string GetDefaultDisplayName(SectionNodeType type, int index)
    {
        var baseName = GetTypeName(type);
        // Index 0 or 1 gives the bare name; index 3 gives the name followed by " 3".
        return index <= 1 ? baseName : $"{baseName} {index}";
    }

    /// <summary>
    /// Maps built-in default names, with or without a number, to the active language.
    /// Custom names remain plain text.
    /// </summary>
    public static string ResolveDisplayName(SectionNodeType type, string? displayName, int fallbackIndex)
    {
        // Null or blank names fall back to the generated default for fallbackIndex.
        var value = displayName?.Trim() ?? string.Empty;
        if (value.Length == 0)
            return GetDefaultDisplayName(type, fallbackIndex);

        // The first matching base name wins. Which language it came from does not affect the
        // result, since the result is rebuilt from the active type name plus the normalized
        // suffix.
        foreach (var baseName in GetKnownDefaultBaseNames(type))
            if (TryMatchGeneratedName(value, baseName, out var suffix))
                return GetTypeName(type) + suffix;

        return value;
    }

    public static bool IsDefaultDisplayName(SectionNodeType type, string? displayName)
    {
        var value = displayName?.Trim() ?? string.Empty;
        // Blank names never count as defaults here, whereas ResolveDisplayName fills them in.
        return value.Length > 0 && GetKnownDefaultBaseNames(type).Any(baseName =>
            TryMatchGeneratedName(value, baseName, out _));
    }

    /// <summary>
    /// Lazily yields candidates: each supported language's trimmed translation (blanks skipped),
    /// then the catalog default for index 1, then legacy names. Duplicates only cost an extra
    /// comparison.
    /// </summary>
    private static IEnumerable<string> GetKnownDefaultBaseNames(SectionNodeType type)
    {
        var key = GetResourceKey(type);
        foreach (var languageId in SupportedLanguageIds)
        {
            var translated = LocalizationProvider.T(key, languageId);
            if (!string.IsNullOrWhiteSpace(translated))
                yield return translated.Trim();
        }

        yield return ReportWorkbenchCatalog.GetDefaultDisplayName(type, 1);

        // Templates saved by earlier builds used fixed section names.
        foreach (var legacy in GetLegacyEnglishNames(type))
            yield return legacy;
    }

    private static bool TryMatchGeneratedName(string value, string baseName, out string suffix)
    {
        suffix = string.Empty;
        // A case-insensitive exact match means there is no number suffix.
        if (string.Equals(value, baseName, StringComparison.OrdinalIgnoreCase))
            return true;

        var prefix = baseName + " ";
        if (!value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            return false;

        var number = value[prefix.Length..];
        // The remainder must parse to an integer of at least 1 and is re-formatted. For example,
        // "Footer 02" gives suffix " 2", while "Footer 0" or "Footer x" stay custom text.
        if (!int.TryParse(number, out var index) || index < 1)
            return false;

        suffix = $" {index}";
        return true;
    }

    /// <summary>
    /// Types without a dedicated entry fall back to the generic resource key.
    /// </summary>
    private static string GetResourceKey(SectionNodeType type) => type switch
    {
        SectionNodeType.Root => "SectionNodeRoot",
        SectionNodeType.PageSettings => "SectionNodePageSettings",
        SectionNodeType.Header => "SectionNodeHeader",
        SectionNodeType.ReportTitle => "SectionNodeReportTitle",
        SectionNodeType.InfoSection => "SectionNodeInfoSection",
        SectionNodeType.DetailTable => "SectionNodeDetailTable",
        SectionNodeType.SummaryTable => "SectionNodeSummaryTable",
        SectionNodeType.PlotSection => "SectionNodePlotSection",
        SectionNodeType.ImageSection => "SectionNodeImageSection",
        SectionNodeType.SignatureSection => "SectionNodeSignatureSection",
        SectionNodeType.Footer => "SectionNodeFooter",
        SectionNodeType.NoteSection => "SectionNodeNoteSection",
        SectionNodeType.InfoField => "SectionNodeInfoField",
        SectionNodeType.DetailColumn => "SectionNodeDetailColumn",
        SectionNodeType.SummaryItem => "SectionNodeSummaryItem",
        SectionNodeType.PlotSeries => "SectionNodePlotSeries",
        SectionNodeType.ImageItem => "SectionNodeImageItem",
        SectionNodeType.SignatureItem => "SectionNodeSignatureItem",
        SectionNodeType.FooterItem => "SectionNodeFooterItem",
        SectionNodeType.NoteItem => "SectionNodeNoteItem",
        _ => "SectionNodeGeneric"
    };

    // Covers templates saved before the multilingual base names were introduced.
    private static IEnumerable<string> GetLegacyEnglishNames(SectionNodeType type) => type switch
    {
        SectionNodeType.Root => ["Root"],
        SectionNodeType.PageSettings => ["Page Settings"],
        SectionNodeType.Header => ["Header"],
        SectionNodeType.ReportTitle => ["Test Report", "Отчёт об испытаниях", "Raport z badań"],
        SectionNodeType.InfoSection => ["Info Section", "Info Fields"],
        SectionNodeType.DetailTable => ["Detail Table", "Data Columns"],
        SectionNodeType.SummaryTable => ["Summary Table", "Statistics"],
        SectionNodeType.PlotSection => ["Plot Section", "Axis Channels & Units"],
        SectionNodeType.ImageSection => ["Image Section"],
        SectionNodeType.SignatureSection => ["Signature Section"],
        SectionNodeType.Footer => ["Footer"],
        SectionNodeType.NoteSection => ["Note Section", "Notes Section"],
        SectionNodeType.InfoField => ["Info Field"],
        SectionNodeType.DetailColumn => ["Detail Column"],
        SectionNodeType.SummaryItem => ["Summary Item"],
        SectionNodeType.PlotSeries => ["Plot Series"],
        SectionNodeType.ImageItem => ["Image Item"],
        SectionNodeType.SignatureItem => ["Signature Item"],
        SectionNodeType.FooterItem => ["Footer Item"],
        SectionNodeType.NoteItem => ["Note Item"],
        _ => []
    };

    /// <summary>
    /// Language IDs whose translations count as known default names.
    /// </summary>
    private static readonly int[] SupportedLanguageIds = [0, 1, 8, 7];
}

/*
 * Puts the specimen term at the start of a label into the report language. It uses a four-entry
 * term table keyed by language ID, and a regex that recognizes any of the four terms.
 */
using System.Text.RegularExpressions;
using CallaRio.Infrastructure.DbHelper;

namespace CallaRio.Localization;

/// <summary>
/// Shows the specimen term according to the active report language.
/// </summary>
internal static class SpecimenLabelLocalizer
{
    private static readonly Dictionary<int, string> LocalizedTerms = new()
    {
        [0] = "试样",
        [1] = "Specimen",
        [8] = "Образец",
        [7] = "Próbka"
    };

    /// <summary>
    /// The pattern is anchored and case-insensitive, so only a leading term is replaced; "specimen
    /// 3" becomes the active term followed by " 3".
    /// </summary>
    private static readonly Regex SpecimenPrefixRegex = new(
        @"^(试样|Specimen|Образец|Próbka)",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static string Localize(string? text, int? languageId = null)
    {
        // Null becomes empty; whitespace-only text is returned unchanged and untrimmed.
        if (string.IsNullOrWhiteSpace(text))
            return text ?? string.Empty;

        var term = GetLocalizedTerm(languageId);
        return SpecimenPrefixRegex.Replace(text.Trim(), term);
    }

    /// <summary>Formats an exported specimen label with the active report language.</summary>
    public static string FormatWithNumber(string value, int? languageId = null)
    {
        // Trim removes the trailing space when value is empty, leaving just the term.
        return $"{GetLocalizedTerm(languageId)} {value}".Trim();
    }

    public static string GetLocalizedTerm(int? languageId = null)
    {
        // With no argument the global language is used. A normalized ID with no entry falls back
        // to the term stored under key 0.
        var normalized = ModuleFunction.NormalizeLanguageIdExternal(languageId ?? ModuleDeclare.LangugeID);
        return LocalizedTerms.TryGetValue(normalized, out var term)
            ? term
            : LocalizedTerms[0];
    }

    public static bool MatchesSpecimen(string? text)
    {
        return !string.IsNullOrWhiteSpace(text) && SpecimenPrefixRegex.IsMatch(text.Trim());
    }
}

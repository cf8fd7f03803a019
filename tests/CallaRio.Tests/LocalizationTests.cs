/*
 * Checks LocalizationProvider's texts for one key. T takes the language as an argument, while
 * Format reads the process-wide ModuleDeclare.LangugeID, so the second test sets that value and
 * Dispose restores the one captured when the test instance was built.
 */
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Localization;

namespace CallaRio.Tests;

/// <summary>
/// LocalizationProvider.Format follows the process-wide ModuleDeclare language, hence the collection.
/// </summary>
[Collection("ModuleDeclare")]
public sealed class LocalizationTests : IDisposable
{
    private const string Key = "UpdateCurrentVersion";
    private static readonly int[] Languages = { 0, 1, 7, 8 };
    private readonly int _language = ModuleDeclare.LangugeID;

    public void Dispose() => ModuleDeclare.LangugeID = _language;

    [Fact]
    public void EachLanguageHasItsOwnTextForAKey()
    {
        var texts = Languages.Select(language => LocalizationProvider.T(Key, language)).ToList();

        Assert.DoesNotContain(Key, texts);
        Assert.Equal(Languages.Length, texts.Distinct().Count());
    }

    [Fact]
    public void FormatFillsThePlaceholderOfTheCurrentLanguagesText()
    {
        const int language = 8;
        ModuleDeclare.LangugeID = language;

        var text = LocalizationProvider.Format(Key, "2.5.1");

        Assert.Equal(LocalizationProvider.T(Key, language).Replace("{0}", "2.5.1"), text);
        // This proves the text held {0}: without it, Replace would change nothing and the two
        // strings would be equal.
        Assert.NotEqual(LocalizationProvider.T(Key, language), text);
    }
}

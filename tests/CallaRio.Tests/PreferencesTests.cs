/*
 * Round-trips SoftwarePreferencesStore through a JSON file in a fresh temporary folder. Printing
 * options saved by one store are read back by another. The automatic update check is gated by the
 * time of the last check and by the AutoCheck switch.
 */
using CallaRio.Configuration;
using CallaRio.Rendering;

namespace CallaRio.Tests;

public class PreferencesTests : IDisposable
{
    /// <summary>
    /// A new GUID-named folder for each test instance keeps the tests apart, and Dispose deletes
    /// that whole folder, not just the file.
    /// </summary>
    private readonly string _path = Path.Combine(Path.GetTempPath(), "callario-prefs-" + Guid.NewGuid().ToString("N"), "preferences.json");
    private static readonly DateTimeOffset Now = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);

    public void Dispose()
    {
        var directory = Path.GetDirectoryName(_path)!;
        if (Directory.Exists(directory)) Directory.Delete(directory, recursive: true);
    }

    [Fact]
    public void Saved_print_options_are_read_back_instead_of_the_seed()
    {
        var seed = ReportRenderOptions.A4Portrait();
        var saved = seed with
        {
            PageSize = ReportPageSize.A3,
            Orientation = ReportPageOrientation.Landscape,
            MarginLeftMm = 22.5,
            TableBorderStyle = TableBorderStyle.None,
            FooterStyle = ReportFooterStyle.CustomTextWithPageNumber,
            FooterText = "Lab 7",
            FontOptions = new ReportFontOptions { Body = new FontSpec("Noto Sans", 9, System.Drawing.FontStyle.Italic) },
        };

        Assert.Equal(seed, new SoftwarePreferencesStore(_path).InitializePrinting(seed));
        new SoftwarePreferencesStore(_path).SavePrinting(saved);

        // A new store reads the file, so equality shows that every changed option was written out,
        // not just kept in memory.
        Assert.Equal(saved, new SoftwarePreferencesStore(_path).InitializePrinting(seed));
    }

    [Fact]
    public void Automatic_update_check_runs_at_most_once_a_day()
    {
        var store = new SoftwarePreferencesStore(_path);

        Assert.True(store.TryBeginAutomaticCheck(Now));
        // A check 23 hours after a started one is refused; one at 25 hours is allowed even from a
        // new store, so the check time is kept in the file.
        Assert.False(store.TryBeginAutomaticCheck(Now.AddHours(23)));
        Assert.True(new SoftwarePreferencesStore(_path).TryBeginAutomaticCheck(Now.AddHours(25)));
    }

    [Fact]
    public void No_automatic_update_check_when_auto_check_is_off()
    {
        var store = new SoftwarePreferencesStore(_path);
        store.UpdateUpdates(updates => updates with { AutoCheck = false });

        Assert.False(store.TryBeginAutomaticCheck(Now));
        Assert.Null(store.ReadUpdates().LastCheckedAtUtc);
    }
}

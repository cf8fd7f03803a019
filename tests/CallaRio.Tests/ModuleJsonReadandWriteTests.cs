/*
 * Exercises ModuleJsonReadandWrite in three ways: loading and saving the template profile JSON,
 * extracting curve series from a sample database made by SampleData, and the layout of the
 * template save dialog. The constructor gives each test a fresh temporary folder, and Dispose
 * removes it, so profile and database files never carry over between tests. The extraction tests
 * read the same points straight from the database through StoredPoints. AssertPoints then divides
 * those values by the unit coefficient and compares them with a float-sized tolerance.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using CallaRio.Features.Charting;
using CallaRio.Infrastructure.Export;
using CallaRio.Models.SectionWorkbench;

namespace CallaRio.Tests;

/// <summary>
/// The extraction tests load a database into the process-wide module data (ModuleDeclare), so
/// they share a collection with the other tests that do.
/// </summary>
[Collection("ModuleDeclare")]
public sealed class ModuleJsonReadandWriteTests : IDisposable
{
    /// <summary>
    /// The "N" Guid format gives 32 hex digits with no hyphens, and xUnit builds a new instance per
    /// test, so every test gets its own folder name.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "callario-mj-" + Guid.NewGuid().ToString("N"));

    public ModuleJsonReadandWriteTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public void Dispose()
    {
        try
        {
            // An IOException is swallowed so that a file still held open cannot fail a test that
            // has passed; the folder then stays in the temp directory.
            Directory.Delete(_folder, recursive: true);
        }
        catch (IOException)
        {
        }
    }

    private string ProfilePath => Path.Combine(_folder, "reportProfile.json");

    [Fact]
    public void MissingProfileLoadsAsEmpty()
    {
        // No file is written first, so Load has to treat a missing profile as success with an
        // empty template list.
        var store = new ModuleJsonReadandWrite(ProfilePath);

        Assert.True(store.Load());
        Assert.Empty(store.GetTemplates());
    }

    [Fact]
    public void CorruptProfileFailsToLoad()
    {
        // The JSON is cut off mid-object; Load must return false and leave the store with no
        // templates rather than a partial list.
        File.WriteAllText(ProfilePath, "{ \"Templates\": [ { \"DisplayName\": ");
        var store = new ModuleJsonReadandWrite(ProfilePath);

        Assert.False(store.Load());
        Assert.Empty(store.GetTemplates());
    }

    [Fact]
    public void TemplateWithWorkbenchRoundTripsThroughSaveAndLoad()
    {
        // The settings and sections made by the default factory are the data the round trip
        // compares field by field.
        var workbench = ReportWorkbenchDocumentFactory.CreateDefault(new JsonObject { ["infoSectionTitle"] = "拉伸试验" });
        var item = new ModuleJsonReadandWrite.TemplateItem
        {
            ItemID = Guid.NewGuid(),
            TemplateKey = "tensile-1",
            DisplayName = "Tensile",
            IsDefault = true,
            Workbench = workbench
        };
        var store = new ModuleJsonReadandWrite(ProfilePath);
        store.UpsertTemplate(item);
        Assert.True(store.Save());

        // A second store on the same path proves the values come back from the file and not from
        // the first instance's memory.
        var reloaded = new ModuleJsonReadandWrite(ProfilePath);
        Assert.True(reloaded.Load());

        var loaded = Assert.Single(reloaded.GetTemplates());
        // The lookup key is the ItemID in "N" format, and Assert.Same shows GetTemplate returns
        // the very object that GetTemplates lists.
        Assert.Same(loaded, reloaded.GetTemplate(item.ItemID.ToString("N")));
        Assert.Equal(("tensile-1", "Tensile", true), (loaded.TemplateKey, loaded.DisplayName, loaded.IsDefault));
        // Settings and each section's Data are compared as JSON text, so the check is on content,
        // not on object identity.
        Assert.Equal(workbench.Settings!.ToJsonString(), loaded.Workbench!.Settings!.ToJsonString());
        // Sections are compared in order as tuples, so their order, parent links, types, names and
        // data must all survive the save.
        Assert.Equal(
            workbench.Sections.Select(node => (node.Id, node.ParentId, node.Type, node.DisplayName, node.Order, node.Data!.ToJsonString())),
            loaded.Workbench.Sections.Select(node => (node.Id, node.ParentId, node.Type, node.DisplayName, node.Order, node.Data!.ToJsonString())));
    }

    [Fact]
    public void TemplateSaveDialogKeepsEveryFieldAboveItsButtons()
    {
        using var dialog = new TemplateSaveForm("Tensile", string.Empty, string.Empty);
        // Forcing layout first makes Bottom and Top reflect the arranged positions rather than the
        // designer defaults.
        dialog.PerformLayout();

        // The private fields "layout" and "buttonsPanel" are read by reflection; renaming either
        // makes GetField return null and the test throw.
        var fields = (System.Windows.Forms.Control)typeof(TemplateSaveForm).GetField("layout", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(dialog)!;
        var buttons = (System.Windows.Forms.Control)typeof(TemplateSaveForm).GetField("buttonsPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(dialog)!;
        Assert.True(fields.Bottom <= buttons.Top, $"fields end at {fields.Bottom}, buttons start at {buttons.Top}");
    }

    [Fact]
    public void ExtractGivesEachChosenSpecimenItsStoredPointsInTheLayoutUnits()
    {
        var db = MakeSampleDatabase();
        // This takes the two highest TestNo values in descending order, and the test expects
        // CurveSeries in that same order.
        var chosen = SampleData.Query(db, "SELECT TestNo FROM TestRunList ORDER BY TestNo DESC").Take(2).ToList();

        var result = new ModuleJsonReadandWrite(ProfilePath).Extract(db, chosen, includeDisabled: false);

        // Exactly one curve layout is expected, and its X and Y parameter ids are checked before
        // the points.
        var layout = Assert.Single(result.CurveLayout);
        Assert.Equal(("4098", "4097"), (layout.XParamId, layout.YParamId));
        Assert.Equal(chosen, result.CurveSeries.Select(series => series.TestNo));
        foreach (var series in result.CurveSeries)
        {
            Assert.Equal((layout.XUnit, layout.YUnit), (series.XUnit, series.YUnit));
            // Each series' own coefficients are passed in, so this checks that the points agree
            // with the units the series reports.
            AssertPoints(StoredPoints(db, series.TestNo, "4098", "4097"), series, series.XUnitCoeff, series.YUnitCoeff);
        }
    }

    [Fact]
    public void SelectionSeriesAreInTheRequestedUnits()
    {
        var db = MakeSampleDatabase();
        // The lowest TestNo is used.
        var testNo = SampleData.Query(db, "SELECT TestNo FROM TestRunList ORDER BY TestNo").First();

        // Each axis gets a unit name and a coefficient; with 0.001 and 1000, a stored X of 2 must
        // come back as 2000 and a stored Y of 5000 as 5.
        var series = Assert.Single(new ModuleJsonReadandWrite(ProfilePath).BuildCurveSeriesForSelection(
            db, new HashSet<string> { testNo }, "Load-Time", "Time", 4096, "ms", 0.001, "Load", 4097, "kN", 1000));

        Assert.Equal((testNo, "ms", "kN"), (series.TestNo, series.XUnit, series.YUnit));
        AssertPoints(StoredPoints(db, testNo, "4096", "4097"), series, 0.001, 1000);
    }

    private static void AssertPoints(List<(double X, double Y)> stored, ModuleJsonReadandWrite.CurveSeries series, double xCoeff, double yCoeff)
    {
        // Without this, an empty query and an empty series would pass the comparison vacuously.
        Assert.NotEmpty(stored);
        Assert.Equal(stored.Count, series.Points.Count);
        for (var i = 0; i < stored.Count; i++)
        {
            // The module keeps curve values as float.
            Assert.Equal(stored[i].X / xCoeff, series.Points[i].X, 1e-5 * Math.Max(1, Math.Abs(stored[i].X / xCoeff)));
            Assert.Equal(stored[i].Y / yCoeff, series.Points[i].Y, 1e-5 * Math.Max(1, Math.Abs(stored[i].Y / yCoeff)));
        }
    }

    private string MakeSampleDatabase()
    {
        var output = Path.Combine(_folder, "sample.ctd");
        SampleData.MakeDatabase(output);
        // This fails with a plain message when the generator produced no file, instead of failing
        // later inside a query.
        Assert.True(File.Exists(output), "make-sample-db.sh wrote no database");
        return output;
    }

    private static List<(double X, double Y)> StoredPoints(string db, string testNo, string xColumn, string yColumn)
    {
        // SQL joins each row's two values with '|' into one text line, and the code splits it
        // again. Table and column names are numbers, so they are bracket-quoted. Rows come in
        // rowid order, which is the stored order, and values are parsed with the invariant
        // culture.
        return SampleData.Query(db, $"SELECT [{xColumn}] || '|' || [{yColumn}] FROM [{testNo}] ORDER BY rowid")
            .Select(line => line.Split('|'))
            .Select(parts => (double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture)))
            .ToList();
    }
}

/*
 * Checks the program's database readers against a fresh sample database made for each test, which
 * SampleData.Query also reads on its own. The lazy UnitsRegistry writes unit tables into the
 * current user's registry on first construction only, before anything loads. Tests set the global
 * ModuleDeclare.LangugeID and load into static ModuleDeclare state, so Dispose restores the
 * language captured at construction. The shared collection keeps such tests from running in
 * parallel. Most checks rebuild rows in SQL as '|'-joined text and compare them with what the
 * loaders or builders produced.
 */
using System.Data;
using System.Globalization;
using System.Reflection;
using CallaRio.Features.Charting;
using CallaRio.Infrastructure.Data;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Models;
using Microsoft.Win32;

namespace CallaRio.Tests;

/// <summary>
/// Opens a database made by stubs/data/make-sample-db.sh through the program's classes and checks
/// what they read against the file itself (read with the sqlite3 shell) and the registry unit
/// tables written by stubs/data/make-units-registry.sh.
/// </summary>
[Collection("ModuleDeclare")]
public sealed class TestDatabaseTests : IDisposable
{
    /// <summary>
    /// A static Lazy runs WriteUnitTables on the first construction only; later instances get the
    /// cached true.
    /// </summary>
    private static readonly Lazy<bool> UnitsRegistry = new(() =>
    {
        SampleData.WriteUnitTables();
        return true;
    });

    private readonly string _folder = Path.Combine(Path.GetTempPath(), "callario-db-" + Guid.NewGuid().ToString("N"));
    private readonly string _db;
    /// <summary>
    /// The value is captured at field initialisation, before any test changes it, so Dispose can
    /// put it back.
    /// </summary>
    private readonly int _language = ModuleDeclare.LangugeID;

    public TestDatabaseTests()
    {
        // Reading the value and discarding it forces the registry write before the database is
        // made or loaded.
        _ = UnitsRegistry.Value;
        Directory.CreateDirectory(_folder);
        _db = Path.Combine(_folder, "sample.ctd");
        SampleData.MakeDatabase(_db);
    }

    public void Dispose()
    {
        ModuleDeclare.LangugeID = _language;
        try
        {
            Directory.Delete(_folder, recursive: true);
        }
        catch (IOException)
        {
        }
    }

    [Fact]
    public void QueryReturnsEveryRowAndColumnAsText()
    {
        // The statement joins runs to one parameter's values and orders by TestNo, so both readers
        // return rows in the same order.
        const string sql = "SELECT t.TestNo, t.SpecimenID, v.ParamValue FROM TestRunList t JOIN ParamValue v ON v.TestNo = t.TestNo WHERE v.ParamId = 69682 ORDER BY t.TestNo";
        using var db = new SqlDb(_db);

        var table = SqliteQueryHelper.Execute(db.Handle, sql);

        Assert.Equal(new[] { "TestNo", "SpecimenID", "ParamValue" }, table.Columns.Cast<DataColumn>().Select(column => column.ColumnName));
        // Query returns each row as one line with columns separated by '|', so joining ItemArray
        // the same way compares the two readers row by row as text.
        Assert.Equal(Query(sql), table.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
    }

    [Fact]
    public void FailingQueryThrowsWithTheStatement()
    {
        const string sql = "SELECT * FROM NoSuchTable";
        using var db = new SqlDb(_db);

        var error = Assert.Throws<InvalidOperationException>(() => SqliteQueryHelper.Execute(db.Handle, sql));

        // The exception message has to include the failing statement.
        Assert.Contains(sql, error.Message);
    }

    /// <summary>The start-up joins both loaders in this order (ChartForm.cs); each fills the same globals.</summary>
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(8)]
    public void LoadersReadSpecimensCurvesAndParametersInTheChosenLanguage(int language)
    {
        // The language global is read by the loaders; Dispose restores it.
        ModuleDeclare.LangugeID = language;
        // The input count is read straight from the file to compare against the loaded parameter
        // list.
        var inputCount = int.Parse(Query("SELECT count(*) FROM InPutList").Single());

        Assert.True(ModuleFunction.OpenDataAndTemplate(_db));
        AssertLoaded(language);
        // Only OpenDataAndTemplate appends the specimen-number parameter (id 0) to the input list.
        Assert.Equal(inputCount + 1, ModuleDeclare.SearchDataInfo.UserParm.Length);
        Assert.Equal(0, ModuleDeclare.SearchDataInfo.UserParm.Last().ParamID);

        // After the second loader, UserParm equals the file's input count again, so LoadDatabase
        // replaces the list rather than appending to it.
        Assert.True(ModuleFunction.LoadDatabase(_db));
        AssertLoaded(language);
        Assert.Equal(inputCount, ModuleDeclare.SearchDataInfo.UserParm.Length);
    }

    [Fact]
    public void SampleTableHasARowPerSpecimenWithItsStoredValuesInDisplayUnits()
    {
        var table = BuildSampleTable();

        // COALESCE takes the numeric value when present and the text otherwise.
        var stored = Query("SELECT TestNo || '|' || ParamId || '|' || COALESCE(ParamValue, ParamText) FROM ParamValue")
            .Select(line => line.Split('|'))
            .ToList();
        Assert.Equal(Query("SELECT TestNo || '|' || SpecimenID FROM TestRunList ORDER BY TestNo"),
            table.Rows.Cast<DataRow>().Select(row => $"{row["TestNo"]}|{row["试样"]}"));
        foreach (var value in stored)
        {
            var cell = table.Rows.Cast<DataRow>().Single(row => (string)row["TestNo"] == value[0])["Param_" + value[1]];
            // A stored value that is not a number must appear in the table unchanged.
            if (!double.TryParse(value[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var raw))
            {
                Assert.Equal(value[2], cell);
                continue;
            }

            // Fm is shown in kN and A in % (the units of the sample file); ModifyRule sets the step.
            var (coefficient, step) = value[1] switch
            {
                "262154" => (1000d, 0.01),
                "262164" or "262174" => (1d, 1d),
                "262184" => (0.01, 0.5),
                _ => (1d, 0.01)
            };
            // The extra 1e-9 on each side absorbs floating-point error at exactly half a step.
            Assert.InRange(Convert.ToDouble(cell) - raw / coefficient, -step / 2 - 1e-9, step / 2 + 1e-9);
        }
    }

    /// <summary>A system with a decimal comma, and a specimen named like a number.</summary>
    [Fact]
    public void ReportTableShowsTheStoredValuesAndTheSpecimenNameAsTyped()
    {
        // "007" would lose its zeros if treated as a number; the table must show it as typed.
        SampleData.Query(_db, "UPDATE TestRunList SET SpecimenID = '007' WHERE TestNo = 1");
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE, a cell formatted by the current culture would differ from the stored text
        // and fail the second assertion.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var table = BuildSampleTable();
            using var form = new ChartForm(string.Empty, new List<SampleKey>());

            // CreateTableSection is private and is reached by reflection with the table, a title,
            // true and null.
            var section = (TableSection)typeof(ChartForm).GetMethod("CreateTableSection", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, new object?[] { table, "Details", true, null })!;

            var cells = section.Rows[0].Cells;
            Assert.Equal("007", cells[table.Columns.IndexOf("试样")]);
            Assert.Equal(Query("SELECT ParamValue FROM ParamValue WHERE TestNo = 1 AND ParamId = 69682").Single(), cells[table.Columns.IndexOf("Param_69682")]);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SummaryTableGivesTheStatisticsOfTheDetailValues()
    {
        var table = BuildSampleTable();
        // The builder stores the parameter descriptors in the table's ExtendedProperties under
        // "ParameterColumns".
        var descriptors = (List<SampleTableBuilder.ParameterDescriptor>)table.ExtendedProperties["ParameterColumns"];
        using var form = new ChartForm(string.Empty, new List<SampleKey>());

        typeof(ChartForm).GetMethod("UpdateSummaryTable", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(form, new object[] { table, descriptors });

        var summary = (DataTable)typeof(ChartForm).GetField("_reportSummaryTable", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)!;
        // Only descriptors with InputType 10 get summary columns; the first summary column holds
        // the statistic labels.
        var numeric = descriptors.Where(descriptor => descriptor.InputType == 10).ToList();
        Assert.Equal(numeric.Select(descriptor => descriptor.Field), summary.Columns.Cast<DataColumn>().Skip(1).Select(column => column.ColumnName));
        foreach (var descriptor in numeric)
        {
            var values = table.Rows.Cast<DataRow>().Select(row => Convert.ToDouble(row[descriptor.Field])).ToList();
            var mean = values.Average();
            // This is the sample standard deviation with n − 1; for values 10 and 12 the mean is
            // 11 and s = √2 ≈ 1.41.
            var stdDev = Math.Sqrt(values.Sum(value => (value - mean) * (value - mean)) / (values.Count - 1));
            foreach (var (label, expected) in new[] { ("n", values.Count), ("x̄", mean), ("m", values.Min()), ("M", values.Max()), ("s", stdDev) })
            {
                var row = summary.Rows.Cast<DataRow>().Single(r => (string)r[0] == label);
                // Each expected statistic, the count included, is rounded to two places away from
                // zero and then matched to nine places.
                Assert.Equal(Math.Round(expected, 2, MidpointRounding.AwayFromZero), (double)row[descriptor.Field], 9);
            }
        }
    }

    private DataTable BuildSampleTable()
    {
        // A fixed language, with both loaders run in start-up order, gives the builder the globals
        // it reads.
        ModuleDeclare.LangugeID = 1;
        Assert.True(ModuleFunction.OpenDataAndTemplate(_db) && ModuleFunction.LoadDatabase(_db));
        // Each sample key pairs the TestNo with a "#" label.
        var samples = Query("SELECT TestNo FROM TestRunList ORDER BY TestNo").Select(no => new SampleKey(int.Parse(no), "#" + no)).ToList();
        return SampleTableBuilder.Build(_db, samples);
    }

    private void AssertLoaded(int language)
    {
        var runs = Query("SELECT TestNo || '|' || SpecimenID || '|' || StartTime || '|' || FinishTime FROM TestRunList ORDER BY TestNo")
            .Select(line => line.Split('|'))
            .ToList();
        // SearchFileInfo must hold one entry per run, in TestNo order, with the times converted by
        // ShownTime.
        Assert.Equal(
            runs.Select(run => (run[0], run[1], ShownTime(run[2]), ShownTime(run[3]))),
            ModuleDeclare.SearchFileInfo.Select(file => (file.SampleNo, file.SpecimenID, file.StartTime, file.FinishTime)));

        for (var i = 0; i < runs.Count; i++)
        {
            var curve = ModuleDeclare.MainCurve[i];
            // The four columns are read in a fixed order and compared position by position with
            // the four fields of each loaded point.
            var stored = Query($"SELECT [4096] || '|' || [4097] || '|' || [4098] || '|' || [4099] FROM [{runs[i][0]}] ORDER BY rowid")
                .Select(line => line.Split('|').Select(part => double.Parse(part, CultureInfo.InvariantCulture)).ToArray())
                .ToList();
            Assert.Equal(runs[i][0], curve.TestNo);
            Assert.Equal(stored.Count, curve.SampleData.Count);
            for (var p = 0; p < stored.Count; p++)
            {
                var point = curve.SampleData[p];
                var read = new double[] { point.fPlayTime, point.fLoadValue, point.fPositionValue, point.fExtensometerValue };
                for (var c = 0; c < 4; c++)
                {
                    // Curve values are kept as float.
                    Assert.Equal(stored[p][c], read[c], 1e-6 * Math.Max(1, Math.Abs(stored[p][c])));
                }
            }
        }

        // UNION ALL collects the three parameter lists. displayName{language} picks the name
        // column for the language number, so language 8 reads displayName8.
        var parameters = Query(string.Join(" UNION ALL ", new[] { "InPutList", "CalcList", "OutPutList" }.Select(list =>
                $"SELECT ParamID || '|' || displayName{language} || '|' || UnitClass || '|' || UnitIndex FROM {list}")))
            .Select(line => line.Split('|'))
            .ToList();
        var loaded = ModuleDeclare.SearchDataInfo.UserParm.Concat(ModuleDeclare.SearchDataInfo.CalParam).Concat(ModuleDeclare.SearchDataInfo.ResultParm).ToList();
        foreach (var parameter in parameters)
        {
            // Single requires each stored ParamID to appear exactly once across the three loaded
            // lists.
            var param = loaded.Single(p => p.ParamID.ToString(CultureInfo.InvariantCulture) == parameter[0]);
            var unit = UnitFromRegistry(language, parameter[2], parameter[3]);
            Assert.Equal((parameter[1], unit.Name, unit.Coefficient), (param.ParamName, param.ParamUnit, param.UnitCoeffi));
        }
    }

    /// <summary>Stored times are Unix seconds, shown at UTC+8.</summary>
    private static string ShownTime(string unixSeconds)
        => DateTimeOffset.FromUnixTimeSeconds(long.Parse(unixSeconds)).UtcDateTime.AddHours(8).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    private static (string Name, float Coefficient) UnitFromRegistry(int language, string unitClass, string unitIndex)
    {
        using var key = Registry.CurrentUser.OpenSubKey($@"{ModuleDeclare.UnitsRegistryRoot}\{language}\{unitClass}");
        if (key?.GetValue(unitIndex) is not string value)
        {
            // With no key or no value, the expectation becomes an empty unit name with coefficient
            // 1.
            return (string.Empty, 1f);
        }

        var parts = value.Split(',');
        // A value of "kN,1000" gives ("kN", 1000f); the coefficient is parsed with the invariant
        // culture so a decimal point parses the same under any culture.
        return (parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture));
    }

    private List<string> Query(string sql) => SampleData.Query(_db, sql);
}

using CallaRio.Features.Charting.Analysis;
using DocumentFormat.OpenXml.Packaging;

namespace CallaRio.Tests;

public class CyclicAnalysisTests
{
    private const int StepsPerCycle = 40;
    private const double Lag = 0.3;

    /// <summary>
    /// Force = sin(phase), displacement = sin(phase - Lag), time = phase: each cycle runs
    /// zero -> positive -> negative -> zero and closes on its start displacement. The lag keeps
    /// every sample off displacement 0 and makes loading and unloading differ.
    /// </summary>
    private static List<CyclicForceDisplacementPoint> Cycles(int count, double displacementOffset = 0, bool rectified = false)
    {
        var points = new List<CyclicForceDisplacementPoint>();
        // The bound is inclusive, so the last cycle closes on its start sample: count * 40 + 1
        // points, e.g. 121 for three cycles ending at phase 6π.
        for (var k = 0; k <= count * StepsPerCycle; k++)
        {
            var phase = 2 * Math.PI * k / StepsPerCycle;
            // Rounding to 12 digits turns values like sin(π), about 1.2e-16, into exact 0, so the
            // force zero crossings fall on samples rather than on tiny positive or negative
            // values.
            var force = Math.Round(Math.Sin(phase), 12);
            points.Add(new(phase, Math.Sin(phase - Lag) + displacementOffset, rectified ? Math.Abs(force) : force));
        }

        return points;
    }

    private static CyclicForceDisplacementResult Analyze(IEnumerable<CyclicForceDisplacementPoint> points, int target = 1, bool fallback = true)
        => new CyclicForceDisplacementAnalyzer().Analyze(points, new CyclicForceDisplacementOptions
        {
            TargetCycleIndex = target,
            FallbackToLastCompleteCycle = fallback,
        });

    [Fact]
    public void Finds_the_requested_complete_cycle()
    {
        // Cycle indices are 1-based: cycle 2 of 3 runs from phase 2π to 4π.
        var result = Analyze(Cycles(3), target: 2);

        Assert.True(result.Succeeded, result.Error);
        Assert.Equal(3, result.CompleteCycleCount);
        Assert.Equal(2, result.ActualCycleIndex);
        Assert.False(result.FallbackApplied);
        Assert.Equal(2 * Math.PI, result.SelectedCycle[0].Time, 9);
        Assert.Equal(4 * Math.PI, result.SelectedCycle[^1].Time, 9);
    }

    [Fact]
    public void Splits_the_cycle_at_its_force_peaks()
    {
        var result = Analyze(Cycles(2));

        Assert.True(result.Succeeded, result.Error);
        var cycle = result.SelectedCycle;
        var maxForce = cycle.Max(p => p.Force);
        var minForce = cycle.Min(p => p.Force);
        Assert.Equal(cycle[0], result.LoadingBranch[0]);
        Assert.Equal(maxForce, result.LoadingBranch[^1].Force);
        Assert.Equal(result.LoadingBranch[^1], result.UnloadingBranch[0]);
        Assert.Equal(minForce, result.UnloadingBranch[^1].Force);
        Assert.Equal(result.UnloadingBranch[^1], result.ReturnBranch[0]);
        Assert.Equal(cycle[^1], result.ReturnBranch[^1]);
    }

    [Fact]
    public void Average_curve_is_ascending_averages_both_branches_and_crosses_zero_displacement()
    {
        var result = Analyze(Cycles(2));

        Assert.True(result.Succeeded, result.Error);
        Assert.DoesNotContain(result.RawPoints, p => p.Displacement == 0);
        var curve = result.AverageCurve;
        Assert.All(curve.Zip(curve.Skip(1), (a, b) => b.Displacement - a.Displacement), step => Assert.True(step > 0));
        Assert.All(curve, p => Assert.Equal((p.LoadingForce + p.UnloadingForce) / 2, p.AverageForce, 9));
        // No raw sample has displacement 0 (checked above), so this single zero point must be one
        // the analyzer places between samples.
        var zero = curve.Select((p, i) => (p, i)).Single(x => x.p.Displacement == 0).i;
        // The zero point must be interior, so it has neighbours on both sides to compare with.
        Assert.InRange(zero, 1, curve.Count - 2);
        var (before, after) = (curve[zero - 1].AverageForce, curve[zero + 1].AverageForce);
        Assert.InRange(curve[zero].AverageForce, Math.Min(before, after), Math.Max(before, after));
    }

    [Theory]
    [InlineData("too few points")]
    [InlineData("no negative force")]
    [InlineData("displacement never below zero")]
    public void Unusable_data_fails(string fault)
    {
        var points = fault switch
        {
            "too few points" => Cycles(1).Take(14).ToList(),
            "no negative force" => Cycles(2, rectified: true),
            _ => Cycles(2, displacementOffset: 5),
        };

        var result = Analyze(points);

        Assert.False(result.Succeeded);
        Assert.NotEmpty(result.Error);
        Assert.Empty(result.AverageCurve);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Target_past_the_end_falls_back_to_the_last_cycle_only_when_allowed(bool fallback)
    {
        var result = Analyze(Cycles(3), target: 9, fallback: fallback);

        Assert.Equal(fallback, result.Succeeded);
        if (fallback)
        {
            // With three cycles the last complete one is index 3, ending at 6π.
            Assert.Equal(3, result.ActualCycleIndex);
            Assert.True(result.FallbackApplied);
            Assert.Equal(6 * Math.PI, result.SelectedCycle[^1].Time, 9);
        }
    }

    [Fact]
    public void Excel_export_writes_scaled_raw_points_and_the_average_curve()
    {
        var result = Analyze(Cycles(2));
        var path = Path.Combine(Path.GetTempPath(), $"cyclic-{Guid.NewGuid():N}.xlsx");
        try
        {
            // 1000 scales displacement and 0.001 scales force, as the checks on the third point
            // below show.
            CyclicForceDisplacementExcelExporter.Export(path, result, 1000, 0.001, "mm", "kN");

            using var document = SpreadsheetDocument.Open(path, false);
            var sheets = Xlsx.Sheets(document);
            Assert.Equal(2, sheets.Count);
            var raw = sheets[0];
            // One extra row for the header.
            Assert.Equal(result.RawPoints.Count + 1, raw.Count);
            Assert.EndsWith("(mm)", raw[0][1]);
            Assert.EndsWith("(kN)", raw[0][2]);
            // Row 0 is the header, so sheet row 3 holds RawPoints[2].
            var third = result.RawPoints[2];
            Assert.Equal(third.Displacement * 1000, double.Parse(raw[3][1], System.Globalization.CultureInfo.InvariantCulture), 9);
            Assert.Equal(third.Force * 0.001, double.Parse(raw[3][2], System.Globalization.CultureInfo.InvariantCulture), 12);
            Assert.Equal(result.AverageCurve.Count + 1, sheets[1].Count);
        }
        finally
        {
            File.Delete(path);
        }
    }
}

/*
 * Defines the immutable data types for a cyclic force-displacement analysis: time-stamped input
 * samples, averaged output points, tuning options and a result object. The result carries the raw
 * samples, a selected cycle split into loading, unloading and return branches, an average curve,
 * and cycle bookkeeping. Results are created only inside the assembly, either through the full
 * constructor or through Failure.
 */
using System;
using System.Collections.Generic;

namespace CallaRio.Features.Charting.Analysis;

/// <summary>
/// One sample. As a positional record it is immutable and compares by value, so two samples with
/// equal time, displacement and force are equal.
/// </summary>
public sealed record CyclicForceDisplacementPoint(
    double Time,
    double Displacement,
    double Force);

/// <summary>
/// One averaged point pairing a loading and an unloading force at a shared displacement. Nothing
/// here computes AverageForce from the other two values; it is stored as given.
/// </summary>
public sealed record CyclicForceDisplacementAveragePoint(
    double Displacement,
    double LoadingForce,
    double UnloadingForce,
    double AverageForce);

/// <summary>
/// Init-only settings, set through an object initializer. ClosureTolerance, DirectionHysteresis and
/// ForceZeroTolerance have no initializer and so default to zero, while their ratio counterparts
/// default to nonzero values.
/// </summary>
public sealed class CyclicForceDisplacementOptions
{
    public int TargetCycleIndex { get; init; } = 1;
    public bool FallbackToLastCompleteCycle { get; init; } = true;
    public int MinimumPointsPerBranch { get; init; } = 5;
    public double MinimumCycleSpanRatio { get; init; } = 0.05;
    public double ClosureTolerance { get; init; }
    public double ClosureToleranceRatio { get; init; } = 0.05;
    public double DirectionHysteresis { get; init; }
    public double ForceZeroTolerance { get; init; }
    public double ForceZeroToleranceRatio { get; init; } = 0.02;
    public double MinimumPeakMagnitudeRatio { get; init; } = 0.75;
}

public sealed class CyclicForceDisplacementResult
{
    /// <summary>
    /// Internal, so only code in the same assembly can build a result. Each list is stored by
    /// reference as passed, without copying.
    /// </summary>
    internal CyclicForceDisplacementResult(
        bool succeeded,
        string error,
        IReadOnlyList<CyclicForceDisplacementPoint> rawPoints,
        IReadOnlyList<CyclicForceDisplacementPoint> selectedCycle,
        IReadOnlyList<CyclicForceDisplacementPoint> loadingBranch,
        IReadOnlyList<CyclicForceDisplacementPoint> unloadingBranch,
        IReadOnlyList<CyclicForceDisplacementPoint> returnBranch,
        IReadOnlyList<CyclicForceDisplacementAveragePoint> averageCurve,
        int completeCycleCount,
        int requestedCycleIndex,
        int actualCycleIndex,
        bool fallbackApplied)
    {
        Succeeded = succeeded;
        Error = error;
        RawPoints = rawPoints;
        SelectedCycle = selectedCycle;
        LoadingBranch = loadingBranch;
        UnloadingBranch = unloadingBranch;
        ReturnBranch = returnBranch;
        AverageCurve = averageCurve;
        CompleteCycleCount = completeCycleCount;
        RequestedCycleIndex = requestedCycleIndex;
        ActualCycleIndex = actualCycleIndex;
        FallbackApplied = fallbackApplied;
    }

    public bool Succeeded { get; }
    public string Error { get; }
    public IReadOnlyList<CyclicForceDisplacementPoint> RawPoints { get; }
    public IReadOnlyList<CyclicForceDisplacementPoint> SelectedCycle { get; }
    public IReadOnlyList<CyclicForceDisplacementPoint> LoadingBranch { get; }
    public IReadOnlyList<CyclicForceDisplacementPoint> UnloadingBranch { get; }
    public IReadOnlyList<CyclicForceDisplacementPoint> ReturnBranch { get; }
    public IReadOnlyList<CyclicForceDisplacementAveragePoint> AverageCurve { get; }
    public int CompleteCycleCount { get; }
    public int RequestedCycleIndex { get; }
    public int ActualCycleIndex { get; }
    public bool FallbackApplied { get; }

    /// <summary>
    /// Keeps the raw points and requested index so callers can still show the input and what was
    /// asked for. Every derived list is a non-null empty array, and the counts and actual index are
    /// zero.
    /// </summary>
    internal static CyclicForceDisplacementResult Failure(
        IReadOnlyList<CyclicForceDisplacementPoint> rawPoints,
        int requestedCycleIndex,
        string error)
    {
        return new CyclicForceDisplacementResult(
            false,
            error,
            rawPoints,
            Array.Empty<CyclicForceDisplacementPoint>(),
            Array.Empty<CyclicForceDisplacementPoint>(),
            Array.Empty<CyclicForceDisplacementPoint>(),
            Array.Empty<CyclicForceDisplacementPoint>(),
            Array.Empty<CyclicForceDisplacementAveragePoint>(),
            0,
            requestedCycleIndex,
            0,
            false);
    }
}

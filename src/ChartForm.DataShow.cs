/*
 * Helpers used when showing chart data. They pick or add a combo-box value, format an optional
 * unit suffix, and number feature points across the candidate curves. BuildFeaturePointNumberMap
 * gives each distinct ParamId a display number, and AppendFeaturePointLegend reads that map to add
 * legend-only entries pairing each number with its label.
 */
using AntdUI;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using System.Data;
using CallaRio.Configuration;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.Analysis;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure.DbHelper;
using static CallaRio.Infrastructure.DbHelper.PublicStructure;
using CallaRio.Infrastructure.Export;
using static CallaRio.Infrastructure.Export.ModuleJsonReadandWrite;
using CallaRio.Models;
using CallaRio.Models.SectionWorkbench;
using CallaRio.Rendering;
using CallaRio.Localization;

using Application = System.Windows.Forms.Application;
namespace CallaRio;

public partial class ChartForm
{
    /// <summary>
    /// Matches the value case-insensitively against each item's text and selects it. A value not in
    /// the list is added first, so a matching item always exists to select. A blank value leaves
    /// the selection unchanged.
    /// </summary>
    private static void EnsureComboSelection(System.Windows.Forms.ComboBox combo, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return;

        int matchIndex = -1;
        for (int index = 0; index < combo.Items.Count; index++)
        {
            if (string.Equals(combo.Items[index]?.ToString(), value, StringComparison.OrdinalIgnoreCase))
            {
                matchIndex = index;
                break;
            }
        }

        // When no item matches, the value is appended, so the new last index becomes the one to
        // select.
        if (matchIndex < 0)
        {
            combo.Items.Add(value);
            matchIndex = combo.Items.Count - 1;
        }

        combo.SelectedIndex = matchIndex;
    }

    private static string FormatUnit(string unit)
    {
        // For example "kN" becomes " (kN)", while a blank unit gives an empty string, so callers
        // can append the result to an axis title without checking.
        return string.IsNullOrWhiteSpace(unit) ? string.Empty : $" ({unit})";
    }

    /// <summary>
    /// Numbers start at 1 and follow the order in which a ParamId first appears, curve by curve and
    /// then point by point. ParamIds of zero or below are skipped, and a repeated ParamId keeps its
    /// first number. Curves with ParamIds 5, 7 and then 7, 3 give 5→1, 7→2, 3→3.
    /// </summary>
    private static Dictionary<int, int> BuildFeaturePointNumberMap(IReadOnlyList<CurveSeries> candidates)
    {
        var map = new Dictionary<int, int>();
        if (candidates == null || candidates.Count == 0)
            return map;

        int nextNumber = 1;
        foreach (CurveSeries curve in candidates)
        {
            foreach (CurveFeaturePoint featurePoint in curve.FeaturePoints)
            {
                if (featurePoint.ParamId <= 0 || map.ContainsKey(featurePoint.ParamId))
                    continue;

                map[featurePoint.ParamId] = nextNumber++;
            }
        }

        return map;
    }

    private static void AppendFeaturePointLegend(
        PlotModel model,
        IReadOnlyList<CurveSeries> candidates,
        IReadOnlyDictionary<int, int> featurePointNumberMap)
    {
        if (model == null || candidates == null || candidates.Count == 0 || featurePointNumberMap == null || featurePointNumberMap.Count == 0)
            return;

        // The first label seen for each ParamId wins. A numbered ParamId with no recorded label
        // comes out as "N - " with nothing after the dash.
        var featureNameMap = new Dictionary<int, string>();
        foreach (CurveSeries curve in candidates)
        {
            foreach (CurveFeaturePoint featurePoint in curve.FeaturePoints)
            {
                if (featurePoint.ParamId > 0 && !featureNameMap.ContainsKey(featurePoint.ParamId))
                    featureNameMap[featurePoint.ParamId] = featurePoint.Label;
            }
        }

        // Entries are sorted by their assigned number, so the legend reads 1, 2, 3… whatever order
        // the dictionary enumerates in.
        List<string> legendEntries = featurePointNumberMap
            .OrderBy(pair => pair.Value)
            .Select(pair =>
            {
                featureNameMap.TryGetValue(pair.Key, out string featureName);
                return $"{pair.Value} - {featureName}";
            })
            .ToList();

        if (legendEntries.Count == 0)
            return;

        foreach (string legendEntry in legendEntries)
        {
            // Each entry is a transparent, zero-width series with no points, so it draws nothing
            // on the plot and appears only as a legend line such as "1 - label".
            model.Series.Add(new LineSeries
            {
                Title = legendEntry,
                Color = OxyColors.Transparent,
                StrokeThickness = 0,
                RenderInLegend = true
            });
        }
    }
}

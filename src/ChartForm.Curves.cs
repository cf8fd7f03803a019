/*
 * Draws the chart's curves. DrawAll reads the axis selection and makes sure report extraction data
 * is loaded. It filters the extracted curve series down to the current samples and axes, then
 * builds an OxyPlot model of scaled line series, optional numbered feature dots and a
 * cyclic-analysis overlay. When no cached series match, it resolves channel ids and unit metadata,
 * generates series on demand and appends them to the shared extraction cache. EnsureExtraction
 * fills _extraction behind a timeout and returns at once after that; the channel lookups and
 * DrawAll read it. Helpers resolve sample labels, channel ids and unit coefficients, and write the
 * chosen axes back into the config defaults.
 */
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using AntdUI;
using OxyPlot.WindowsForms;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Annotations;
using OxyPlot.Legends;
using OxyPlot.Series;
using CallaRio.Features.Charting;
using CallaRio.Features.Charting.Analysis;
using CallaRio.Features.Charting.Report;
using CallaRio.Features.Charting.SectionWorkbench;
using CallaRio.Infrastructure;
using CallaRio.Infrastructure.DbHelper;
using CallaRio.Infrastructure.Export;
using CallaRio.Localization;
using CallaRio.Models;

namespace CallaRio;

public partial class ChartForm : AntdUI.Window, IDetailTableTransferProvider, ISummaryTableSelectionProvider
{
    /// <summary>
    /// Shows a modal date dialog. On OK it stores the date in the report view model, mirrors it
    /// into labelTime1 and refreshes the preview; Cancel or closing the dialog changes nothing.
    /// </summary>
    private void PromptChangeReportTime()
    {
        var currentValue = _reportViewModel.ReportTime;

        // An unset ReportTime equals default(DateTime), so the picker opens on today's date
        // instead of that default value.
        var current = currentValue == default ? DateTime.Now : _reportViewModel.ReportTime;
        using var form = new Form
        {
            Text = LocalizationProvider.T("SectionEditDate"),
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ShowInTaskbar = false,
            ClientSize = new Size(280, 120)
        };

        // The picker shows only a date; later steps keep only .Date, so any time part is dropped.
        var picker = new DateTimePicker
        {
            Dock = DockStyle.Top,
            Value = current.Date,
            Format = DateTimePickerFormat.Custom,
            CustomFormat = "yyyy-MM-dd"
        };

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            Height = 40,
            Padding = new Padding(8)
        };

        var okButton = new AntdUI.Button
        {
            Text = LocalizationProvider.T("CommonOk"),
            DialogResult = DialogResult.OK,
            AutoSize = true
        };

        var cancelButton = new AntdUI.Button
        {
            Text = LocalizationProvider.T("CommonCancel"),
            DialogResult = DialogResult.Cancel,
            AutoSize = true
        };

        // With RightToLeft flow, the first control added sits rightmost, so OK is at the right
        // edge and Cancel is to its left.
        buttonPanel.Controls.Add(okButton);
        buttonPanel.Controls.Add(cancelButton);
        form.Controls.Add(picker);
        form.Controls.Add(buttonPanel);
        // Enter triggers OK and Escape triggers Cancel, and both close the dialog through their
        // DialogResult values.
        form.AcceptButton = okButton;
        form.CancelButton = cancelButton;

        if (form.ShowDialog(this) != DialogResult.OK)
        {
            return;
        }

        // Only the date part is stored, which makes the time midnight.
        _reportViewModel.ReportTime = picker.Value.Date;
        if (labelTime1 is not null)
        {
            // The label shows day-month-year while the picker uses year-month-day; Tag keeps the
            // DateTime value itself beside the formatted text.
            labelTime1.Text = picker.Value.Date.ToString("dd-MM-yyyy");
            labelTime1.Tag = picker.Value.Date;
        }

        RefreshPreview(false);
    }

    private void DrawAll()
    {
        // While the form is still loading at startup, drawing is skipped unless
        // _startupDrawingPlot allows it.
        if (_startupLoading && !_startupDrawingPlot)
        {
            return;
        }

        // Both the plot and sampleCurves are cleared so no stale curves or colour entries remain.
        if (!CanRebuildReportData)
        {
            plot.Model = null;
            plot.InvalidatePlot(true);
            sampleCurves.Clear();
            return;
        }

        // This BeginLongTask is paired with EndLongTask in the finally block, which runs on every
        // early return below; EnsureExtraction opens its own nested pair.
        BeginLongTask(LocalizationProvider.T("ProgressDrawingPlot"));
        try
        {
        if (!EnsureExtraction())
        {
            plot.Model = null;
            plot.InvalidatePlot(true);
            sampleCurves.Clear();
            return;
        }

        ReportProgress(20, LocalizationProvider.T("ProgressDrawingPlot"));

        // Fails only when an axis name is still blank after the config defaults were tried; the
        // plot is blanked, but sampleCurves is left as it was.
        if (!TryGetAxisSelection(out var xName, out var xUnit, out var yName, out var yUnit))
        {
            ShowInfo("InfoSelectAxis");
            plot.Model = null;
            plot.InvalidatePlot(true);
            return;
        }

        ReportProgress(35, LocalizationProvider.T("ProgressDrawingPlot"));
        // _xChan and _yChan must be updated here, because the unit scaling and axis titles below
        // read them.
        UpdateAxisChannelsAndDefaults(xName, xUnit, yName, yUnit);

        // Test numbers are formatted with the invariant culture to match the string TestNo on each
        // series; the comparison ignores case.
        var sampleSet = new HashSet<string>(_samples.Select(s => s.TestNo.ToString(CultureInfo.InvariantCulture)), StringComparer.OrdinalIgnoreCase);
        // Axis names must match, ignoring case; a unit filters only when one is selected. For
        // example, an empty xUnit accepts series whose XUnit is either "mm" or "in".
        var curves = _extraction.CurveSeries
            .Where(series => sampleSet.Contains(series.TestNo)
                             && string.Equals(series.XName, xName, StringComparison.OrdinalIgnoreCase)
                             && string.Equals(series.YName, yName, StringComparison.OrdinalIgnoreCase)
                             && (string.IsNullOrEmpty(xUnit) || string.Equals(series.XUnit, xUnit, StringComparison.OrdinalIgnoreCase))
                             && (string.IsNullOrEmpty(yUnit) || string.Equals(series.YUnit, yUnit, StringComparison.OrdinalIgnoreCase)))
            .ToList();

        ReportProgress(50, LocalizationProvider.T("ProgressGeneratingSeries"));
        if (curves.Count == 0)
        {
            // Generating series needs both channel ids; if either cannot be resolved, a titled
            // empty model is shown.
            if (!TryResolveChannelIdForAxis(xName, xUnit, isXAxis: true, out var xRequested)
                || !TryResolveChannelIdForAxis(yName, yUnit, isXAxis: false, out var yRequested))
            {
                plot.Model = new PlotModel { Title = "未匹配" };
                plot.InvalidatePlot(true);
                sampleCurves.Clear();
                return;
            }

            var resolvedXUnit = xUnit;
            var resolvedYUnit = yUnit;
            // These flags record whether the user left each unit blank, so the unit combos are
            // changed only in that case.
            var applyXMetadata = string.IsNullOrWhiteSpace(resolvedXUnit);
            var applyYMetadata = string.IsNullOrWhiteSpace(resolvedYUnit);

            double xCoeff = 1d, yCoeff = 1d;
            if (TryResolveUnitMetadata(xRequested, out var xChannelUnit, out var xChannelCoeff))
            {
                if (string.IsNullOrWhiteSpace(resolvedXUnit))
                {
                    resolvedXUnit = xChannelUnit;
                }

                // A non-positive channel coefficient is ignored and the default of 1 is kept.
                if (xChannelCoeff > 0)
                {
                    xCoeff = xChannelCoeff;
                }
            }
            if (TryResolveUnitMetadata(yRequested, out var yChannelUnit, out var yChannelCoeff))
            {
                if (string.IsNullOrWhiteSpace(resolvedYUnit))
                {
                    resolvedYUnit = yChannelUnit;
                }

                if (yChannelCoeff > 0)
                {
                    yCoeff = yChannelCoeff;
                }
            }

            if (applyXMetadata && !string.IsNullOrWhiteSpace(resolvedXUnit))
            {
                EnsureAxisSelection(cboXUnit, resolvedXUnit);
            }

            if (applyYMetadata && !string.IsNullOrWhiteSpace(resolvedYUnit))
            {
                EnsureAxisSelection(cboYUnit, resolvedYUnit);
            }

            // The fallback creates a new extractor and reloads the report profile each time it
            // runs.
            var extractor = new ModuleJsonReadandWrite(FieldProfileLoader.ResolveProfilePath("reportProfile.json"));
            extractor.Load();

            // The series name is built as Y then X, for example yName "Force" and xName "Disp"
            // give "Force-Disp".
            var generated = extractor.BuildCurveSeriesForSelection(
                _dbPath,
                sampleSet!,
                yName + "-" + xName,
                xName,
                xRequested,
                string.IsNullOrWhiteSpace(resolvedXUnit) ? string.Empty : resolvedXUnit,
                xCoeff,
                yName,
                yRequested,
                string.IsNullOrWhiteSpace(resolvedYUnit) ? string.Empty : resolvedYUnit,
                yCoeff);

            // From here on, the axis titles and scaling use the units resolved from channel
            // metadata.
            xUnit = resolvedXUnit;
            yUnit = resolvedYUnit;

            if (generated.Count == 0)
            {
                plot.Model = new PlotModel { Title = "xxxx"};
                plot.InvalidatePlot(true);
                sampleCurves.Clear();
                return;
            }

            // Adding the generated series to the shared cache lets the next draw with the same
            // selection find them in the filter above, so they are not generated again.
            foreach (var series in generated)
            {
                _extraction.CurveSeries.Add(series);
            }

            curves = generated;
        }

        ReportProgress(60, LocalizationProvider.T("ProgressGeneratingSeries"));

        ReportProgress(65, LocalizationProvider.T("ProgressDrawingPlot"));

        // If the unit is still blank, it is taken from the first curve and selected in the combo
        // with events suppressed.
        if (string.IsNullOrWhiteSpace(xUnit))
        {
            var inferredXUnit = curves.FirstOrDefault()?.XUnit;
            if (!string.IsNullOrWhiteSpace(inferredXUnit))
            {
                EnsureAxisSelection(cboXUnit, inferredXUnit);
                xUnit = inferredXUnit;
            }
        }

        if (string.IsNullOrWhiteSpace(yUnit))
        {
            var inferredYUnit = curves.FirstOrDefault()?.YUnit;
            if (!string.IsNullOrWhiteSpace(inferredYUnit))
            {
                EnsureAxisSelection(cboYUnit, inferredYUnit);
                yUnit = inferredYUnit;
            }
        }

        var model = new PlotModel
        {
            IsLegendVisible = true
        };
        model.Legends.Add(new Legend
        {
            LegendPosition = LegendPosition.TopLeft,
            LegendPlacement = LegendPlacement.Inside
        });

        // The map is built from all curves; its numbers label the feature dots and the feature
        // legend.
        var featurePointNumberMap = BuildFeaturePointNumberMap(curves);

        model.Axes.Add(new LinearAxis
        {
            Position = AxisPosition.Bottom,
            Title = ResolveLocalizedChannelName(_xChan, xName) + FormatUnit(xUnit),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot
        });
        model.Axes.Add(new LinearAxis
        {
            Position = AxisPosition.Left,
            Title = ResolveLocalizedChannelName(_yChan, yName) + FormatUnit(yUnit),
            MajorGridlineStyle = LineStyle.Solid,
            MinorGridlineStyle = LineStyle.Dot
        });
        sampleCurves.Clear();
        // One distinct hue per curve; the index modulo the palette size picks each curve's colour.
        var palette = OxyPalettes.HueDistinct(Math.Max(1, curves.Count)).Colors;
        // Cyclic mode needs force-displacement axes, the analysis toggle on and a successful
        // result; a null result counts as not successful.
        var forceDisplacementCyclicMode = IsForceDisplacementAxes()
            && _showCyclicCurveAnalysis
            && (_cyclicCurveAnalysisResult?.Succeeded ?? false);
        var suppressSampleCurves = forceDisplacementCyclicMode;

        for (var i = 0; i < curves.Count; i++)
        {
            // In cyclic mode the loop exits before drawing anything, so no sample lines are drawn
            // and sampleCurves stays empty.
            if (suppressSampleCurves)
            {
                break;
            }

            var series = curves[i];
            var color = palette[i % palette.Count];
            var legendLabel = ResolveSampleLabel(series.TestNo);

            var line = new LineSeries
            {
                Color = color,
                StrokeThickness = 1.6,
                MarkerType = MarkerType.None
            };

            // A series' own unit coefficient falls back to 1 when it is not positive.
            var xPointCoeff = series.XUnitCoeff > 0 ? series.XUnitCoeff : 1d;
            var yPointCoeff = series.YUnitCoeff > 0 ? series.YUnitCoeff : 1d;
            var selectedXCoeff = GetSelectedUnitCoefficient(_xChan, xUnit, xPointCoeff);
            var selectedYCoeff = GetSelectedUnitCoefficient(_yChan, yUnit, yPointCoeff);
            // Scale is the stored coefficient divided by the selected one. For example, a stored
            // coefficient of 1 and a selected one of 1000 give 0.001. If the selected coefficient
            // is not positive, the scale stays 1.
            var xScale = selectedXCoeff > 0 ? xPointCoeff / selectedXCoeff : 1d;
            var yScale = selectedYCoeff > 0 ? yPointCoeff / selectedYCoeff : 1d;

            foreach (var point in series.Points)
            {
                // 引伸计通道值必须排除 0 点，否则引伸计会出现错误的零点跳跃
                var isExtensometerX = IsExtensometerChannel(_xChan);
                var isExtensometerY = IsExtensometerChannel(_yChan);
                // The near-zero test uses 1e-10 and applies only to an axis bound to an
                // extensometer channel; if either axis qualifies, the whole point is skipped.
                if (isExtensometerX && Math.Abs(point.X) < 1e-10) continue;
                if (isExtensometerY && Math.Abs(point.Y) < 1e-10) continue;
                line.Points.Add(new DataPoint(point.X * xScale, point.Y * yScale));
            }

            model.Series.Add(line);

            // Feature dots take the line's colour with a white outline, so they stand out on the
            // curve.
            if (_showFeatureDots && series.FeaturePoints.Count > 0)
            {
                var dotSeries = new ScatterSeries
                {
                    MarkerType = MarkerType.Circle,
                    MarkerFill = color,
                    MarkerStroke = OxyColors.White,
                    MarkerStrokeThickness = 1.0,
                    MarkerSize = 4.5
                };

                foreach (var featurePoint in series.FeaturePoints)
                {
                    // Feature points use the same scale as the line, so the dots sit on the drawn
                    // curve.
                    var scatterX = featurePoint.X * xScale;
                    var scatterY = featurePoint.Y * yScale;
                    dotSeries.Points.Add(new ScatterPoint(scatterX, scatterY));

                    // A number label is added only for parameter ids present in the map.
                    if (featurePointNumberMap.TryGetValue(featurePoint.ParamId, out var pointNumber))
                    {
                        model.Annotations.Add(new TextAnnotation
                        {
                            Text = pointNumber.ToString(CultureInfo.InvariantCulture),
                            TextPosition = new DataPoint(scatterX, scatterY),
                            Stroke = OxyColors.Transparent,
                            TextColor = color
                        });
                    }
                }

                model.Series.Add(dotSeries);
            }

            // One label and colour entry is added per drawn curve, in curve order.
            sampleCurves.Add(new SampleCurveInfo(legendLabel, color));
        }

        // The feature legend is added whenever dots are enabled, including in cyclic mode where no
        // dots were drawn.
        if (_showFeatureDots)
        {
            AppendFeaturePointLegend(model, curves, featurePointNumberMap);
        }

        if (forceDisplacementCyclicMode)
        {
            // The display factor is the reciprocal of the selected coefficient, for example 1000
            // gives 0.001; clamping to double.Epsilon avoids dividing by zero or a negative.
            var displayXCoeff = 1d / Math.Max(GetSelectedUnitCoefficient(_xChan, xUnit, 1d), double.Epsilon);
            var displayYCoeff = 1d / Math.Max(GetSelectedUnitCoefficient(_yChan, yUnit, 1d), double.Epsilon);
            // The boolean argument tells whether the X axis is the CD_POSI channel.
            AppendCyclicCurveAnalysisSeries(model, _cyclicCurveAnalysisResult!, _xChan == ModuleDeclare.CD_POSI, displayXCoeff, displayYCoeff);
        }

        ApplyPlotFonts(model);

        plot.Model = model;
        plot.InvalidatePlot(true);

        ReportProgress(90, LocalizationProvider.T("ProgressDrawingPlot"));
        ApplySampleColors();
        sampleGrid?.Refresh();
        ReportProgress(100, LocalizationProvider.T("ProgressComplete"));
        }
        finally
        {
            EndLongTask();
        }
    }

    /// <summary>
    /// Returns true only for the three channel ids listed; DrawAll uses it to drop zero-valued
    /// points.
    /// </summary>
    private static bool IsExtensometerChannel(int channelId)
    {
        return channelId switch
        {
            4099 or 0x2800 or 0x2810 => true,
            _ => false
        };
    }

    // Utilities

    private string ResolveSampleLabel(string testNoText)
    {
        // Lookup order: the sample table's specimen column for the first row with a matching
        // TestNo, then the _samples label or specimen id, and finally the specimen id alone.
        if (string.IsNullOrWhiteSpace(testNoText))
        {
            return string.Empty;
        }

        // The table is used only when it has both the TestNo column and the specimen column.
        if (_sampleTable != null && _sampleTable.Columns.Contains("TestNo") && _sampleTable.Columns.Contains(ColumnSpecimen))
        {
            foreach (DataRow row in _sampleTable.Rows)
            {
                if (string.Equals(row["TestNo"]?.ToString(), testNoText, StringComparison.OrdinalIgnoreCase))
                {
                    var label = row[ColumnSpecimen]?.ToString();
                    label = SpecimenLabelLocalizer.Localize(label);
                    if (!string.IsNullOrWhiteSpace(label))
                    {
                        return label;
                    }
                    // Only the first matching row is checked; a blank label there falls through to
                    // _samples.
                    break;
                }
            }
        }

        foreach (var sample in _samples)
        {
            if (string.Equals(sample.TestNo.ToString(CultureInfo.InvariantCulture), testNoText, StringComparison.OrdinalIgnoreCase))
            {
                return SpecimenLabelLocalizer.Localize(string.IsNullOrWhiteSpace(sample.Label) ? ResolveSpecimenId(testNoText) : sample.Label);
            }
        }

        return SpecimenLabelLocalizer.Localize(ResolveSpecimenId(testNoText));
    }

    /// <summary>
    /// Replaces _sampleTable with a new table built from the database path and the current samples.
    /// </summary>
    private void RefreshSampleTable()
    {
        _sampleTable = SampleTableBuilder.Build(_dbPath, _samples);
    }

    /// <summary>
    /// Searches the global SearchFileInfo list by sample number. On a match, a blank SpecimenID
    /// gives a numbered label and any other ID is localized; with no match the raw text is returned
    /// unlocalized.
    /// </summary>
    private static string ResolveSpecimenId(string testNoText)
    {
        if (string.IsNullOrWhiteSpace(testNoText))
        {
            return string.Empty;
        }

        if (ModuleDeclare.SearchFileInfo != null)
        {
            foreach (var sample in ModuleDeclare.SearchFileInfo)
            {
                if (string.Equals(sample.SampleNo, testNoText, StringComparison.OrdinalIgnoreCase))
                {
                    return string.IsNullOrWhiteSpace(sample.SpecimenID) ? SpecimenLabelLocalizer.FormatWithNumber(testNoText) : SpecimenLabelLocalizer.Localize(sample.SpecimenID);
                }
            }
        }

        return testNoText;
    }

    /// <summary>
    /// Uses the first AxisChannelName entry with this ParamId; a non-positive coefficient is
    /// normalised to 1. Ids of zero or below are rejected, and on false the outputs keep an empty
    /// name and a coefficient of 1.
    /// </summary>
    private static bool TryResolveUnitMetadata(int channelId, out string unitName, out double unitCoefficient)
    {
        unitName = string.Empty;
        unitCoefficient = 1d;

        if (channelId <= 0)
        {
            return false;
        }

        foreach (var channel in ModuleDeclare.AxisChannelName)
        {
            if (channel.ParamId != channelId)
            {
                continue;
            }

            unitName = channel.UnitName ?? string.Empty;
            unitCoefficient = channel.UnitCoeffi > 0 ? channel.UnitCoeffi : 1d;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs once: the flag is set only after every step succeeds, so if a step throws, the next
    /// call tries again.
    /// </summary>
    private void EnsureModuleDataLoaded()
    {
        if (_moduleDataLoaded)
        {
            return;
        }

        if (!HasStartupSelection)
        {
            throw new InvalidOperationException("Database path is not specified.");
        }

        ModuleFunction.OpenDataAndTemplate(_dbPath, 0);
        ModuleFunction.LoadDatabase(_dbPath);
        ApplyLocalizedAxisChannelNames();
        _moduleDataLoaded = true;
    }

    /// <summary>
    /// Returns true at once when extraction data is already cached. It returns false when the
    /// database handle is null, the path is blank, the file is missing, extraction times out or
    /// extraction throws. Exceptions from loading module data or the profile are not caught here
    /// and reach the caller.
    /// </summary>
    public bool EnsureExtraction()
    {
        if (_extraction != null)
        {
            return true;
        }

        if (_db == null || string.IsNullOrWhiteSpace(_dbPath) || !File.Exists(_dbPath))
        {
            return false;
        }

        BeginLongTask(LocalizationProvider.T("ProgressLoadingDatabase"));
        ReportProgress(5, LocalizationProvider.T("ProgressLoadingDatabase"));
        try
        {
            EnsureModuleDataLoaded();
            ReportProgress(30, LocalizationProvider.T("ProgressLoadingDatabase"));

        var extractor = new ModuleJsonReadandWrite(FieldProfileLoader.ResolveProfilePath("reportProfile.json"));
        extractor.Load();
            ReportProgress(35, LocalizationProvider.T("ProgressLoadingDatabase"));

        // Test numbers are de-duplicated ignoring case, and blank ones are removed.
        var curveExportTestNos = _samples
            .Select(s => s.TestNo.ToString(CultureInfo.InvariantCulture))
            .Where(no => !string.IsNullOrWhiteSpace(no))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
            ReportProgress(45, LocalizationProvider.T("ProgressGeneratingSeries"));

        // The busy state is reset in the inner finally even when extraction fails.
        SetExtractionBusy(true);
        try
        {
            ReportProgress(55, LocalizationProvider.T("ProgressGeneratingSeries"));
            // On timeout, _extraction stays null, so a later call tries extraction again.
            if (!TryExtractWithTimeout(extractor, _dbPath, curveExportTestNos, out var extraction))
            {
                ShowInfo("InfoExtractionTimeout");
                return false;
            }

            _extraction = extraction;
            ReportProgress(65, LocalizationProvider.T("ProgressGeneratingSeries"));
            ApplyLocalizedCurveLayoutNames();
            RefreshTemplateOptions();
            ReportProgress(85, LocalizationProvider.T("ProgressApplyingLocalization"));
            ReportProgress(100, LocalizationProvider.T("ProgressComplete"));
            return true;
        }
        catch (Exception ex)
        {
            ShowError("ErrorLoadReportCurves", ex.Message);
            return false;
        }
        finally
        {
            SetExtractionBusy(false);
        }
        }
        finally
        {
            EndLongTask();
        }
    }

    /// <summary>
    /// Runs Extract on the thread pool and blocks the calling thread for up to ExtractionTimeoutMs.
    /// If Extract throws, Wait rethrows it wrapped in an AggregateException, which the catch in
    /// EnsureExtraction reports.
    /// </summary>
    private bool TryExtractWithTimeout(
    ModuleJsonReadandWrite store,
    string databasePath,
    List<string> testNos,
    out ModuleJsonReadandWrite.ReportExtractionResult extraction)
    {
        extraction = null!;

        var task = Task.Run(() => store.Extract(databasePath, testNos, false));

        if (!task.Wait(ExtractionTimeoutMs))
        {
            return false;
        }

        extraction = task.Result;
        return true;
    }


    /// <summary>
    /// Does nothing if the state is unchanged. Otherwise it toggles the wait cursors and the
    /// button's loading state, then calls DoEvents so the UI shows this before the blocking wait.
    /// </summary>
    private void SetExtractionBusy(bool busy)
    {
        if (_isExtractionBusy == busy)
        {
            return;
        }

        _isExtractionBusy = busy;
        UseWaitCursor = busy;
        btn_global.Loading = busy;
        plot.Cursor = busy ? Cursors.WaitCursor : Cursors.Default;
        Application.DoEvents();
    }

    /// <summary>
    /// Names come from the combo text, but units come only from SelectedItem. Config defaults are
    /// used only when a name is blank; a channel id of 0 means there is no default, and units are
    /// filled from defaults only in that branch.
    /// </summary>
    private bool TryGetAxisSelection(out string xName, out string xUnit, out string yName, out string yUnit)
    {
        xName = cboX.Text?.Trim() ?? string.Empty;
        xUnit = cboXUnit.SelectedItem?.ToString()?.Trim() ?? string.Empty;
        yName = cboY.Text?.Trim() ?? string.Empty;
        yUnit = cboYUnit.SelectedItem?.ToString()?.Trim() ?? string.Empty;

        if (string.IsNullOrEmpty(xName) || string.IsNullOrEmpty(yName))
        {
            var defaults = _config?.AxisDefaults;
            if (defaults != null)
            {
                if (string.IsNullOrEmpty(xName) && defaults.DefaultXChannel != 0 &&
                    TryResolveChannelName(defaults.DefaultXChannel, out var defX))
                {
                    xName = defX ?? string.Empty;
                    EnsureAxisSelection(cboX, xName);
                }

                if (string.IsNullOrEmpty(yName) && defaults.DefaultYChannel != 0 &&
                    TryResolveChannelName(defaults.DefaultYChannel, out var defY))
                {
                    yName = defY ?? string.Empty;
                    EnsureAxisSelection(cboY, yName);
                }

                if (string.IsNullOrEmpty(xUnit) && !string.IsNullOrEmpty(defaults.DefaultXUnit))
                {
                    xUnit = defaults.DefaultXUnit;
                    EnsureAxisSelection(cboXUnit, xUnit);
                }

                if (string.IsNullOrEmpty(yUnit) && !string.IsNullOrEmpty(defaults.DefaultYUnit))
                {
                    yUnit = defaults.DefaultYUnit;
                    EnsureAxisSelection(cboYUnit, yUnit);
                }
            }
        }

        if (string.IsNullOrEmpty(xName) || string.IsNullOrEmpty(yName))
        {
            return false;
        }

        // Both names are re-selected in their combos, with events suppressed, before returning
        // success.
        EnsureAxisSelection(cboX, xName);
        EnsureAxisSelection(cboY, yName);
        return true;
    }

    /// <summary>
    /// A channel id comes first from the extraction layout by name and unit, then by name alone; if
    /// neither resolves, the previous channel is kept. The result is written into the config
    /// defaults, which are created if missing, and blank units are written as they are.
    /// </summary>
    private void UpdateAxisChannelsAndDefaults(string xName, string xUnit, string yName, string yUnit)
    {
        var xChannel = ResolveChannelIdFromLayout(xName, xUnit, isXAxis: true);
        var yChannel = ResolveChannelIdFromLayout(yName, yUnit, isXAxis: false);

        if (xChannel == null && TryResolveChannelId(xName, out var xId))
        {
            xChannel = xId;
        }

        if (yChannel == null && TryResolveChannelId(yName, out var yId))
        {
            yChannel = yId;
        }

        if (xChannel.HasValue)
        {
            _xChan = xChannel.Value;
        }

        if (yChannel.HasValue)
        {
            _yChan = yChannel.Value;
        }

        if (_config == null)
        {
            _config = new FieldConfig();
        }

        _config.AxisDefaults ??= new AxisDefaults();
        _config.AxisDefaults.DefaultXChannel = _xChan;
        _config.AxisDefaults.DefaultYChannel = _yChan;
        _config.AxisDefaults.DefaultXUnit = xUnit;
        _config.AxisDefaults.DefaultYUnit = yUnit;
    }

    /// <summary>
    /// Returns the first layout item whose name matches ignoring case, whose unit matches or is not
    /// given, and whose parameter id parses as an integer. Items with unparseable ids are skipped,
    /// and the result is null when there is no extraction layout.
    /// </summary>
    private int? ResolveChannelIdFromLayout(string axisName, string unit, bool isXAxis)
    {
        if (_extraction?.CurveLayout == null)
        {
            return null;
        }

        foreach (var item in _extraction.CurveLayout)
        {
            if (isXAxis)
            {
                if (string.Equals(item.XName, axisName, StringComparison.OrdinalIgnoreCase)
                    && (string.IsNullOrEmpty(unit) || string.Equals(item.XUnit, unit, StringComparison.OrdinalIgnoreCase))
                    && int.TryParse(item.XParamId, out var id))
                {
                    return id;
                }

                continue;
            }

            if (string.Equals(item.YName, axisName, StringComparison.OrdinalIgnoreCase)
                && (string.IsNullOrEmpty(unit) || string.Equals(item.YUnit, unit, StringComparison.OrdinalIgnoreCase))
                && int.TryParse(item.YParamId, out var yId))
            {
                return yId;
            }
        }

        return null;
    }

    /// <summary>
    /// Tries the extraction layout first and falls back to a lookup by name alone, which ignores
    /// the unit.
    /// </summary>
    private bool TryResolveChannelIdForAxis(string axisName, string? axisUnit, bool isXAxis, out int channelId)
    {
        var layoutChannel = ResolveChannelIdFromLayout(axisName, axisUnit ?? string.Empty, isXAxis);
        if (layoutChannel.HasValue)
        {
            channelId = layoutChannel.Value;
            return true;
        }

        return TryResolveChannelId(axisName, out channelId);
    }

    /// <summary>
    /// The selection is made inside SuppressAxisEvents; DrawAll and TryGetAxisSelection use this to
    /// update the combos while they read the selection.
    /// </summary>
    private void EnsureAxisSelection(ComboBox combo, string value)
    {
        SuppressAxisEvents(() => EnsureComboSelection(combo, value));
    }
}

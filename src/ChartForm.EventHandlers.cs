/*
 * Event handling for the chart/report form. Collapse-panel tool buttons pass through a chain of
 * handlers keyed on button name. Section-editor commands resync form state from workbench nodes,
 * drop cached plots, redraw and refresh the preview. A cyclic force–displacement overlay is built
 * from the first sample's curve, drawn as an average curve, and can be exported to Excel in the
 * units chosen on the axes. The file also covers the report settings dialog, loading the workbench
 * document for the active template, and moving rows in the field grid.
 */
using AntdUI;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.WindowsForms;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using CallaRio.Configuration;
using CallaRio.Controls.Workbench;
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
    /// Handlers are tried in order and the first one that claims the button name ends the dispatch.
    /// The summary handler comes last and its return value is not used.
    /// </summary>
    private void Tool_ButtonClick(object? sender, CollapseButtonClickEventArgs e)
    {
        if (HandleFixFileToolButton(e))
        {
            return;
        }

        if (HandleTreeToolButton(e))
        {
            return;
        }

        if (HandlePlotToolButton(e))
        {
            return;
        }

        HandleSummaryToolButton(e);
    }

    private void FixFileAddButton_Click(object? sender, EventArgs e)
    {
        AddTextFieldsFromParameters();
    }

    private void FixFileDeleteButton_Click(object? sender, EventArgs e)
    {
        if (dgvFixfile.CurrentRow != null)
        {
            RemoveField();
        }
    }

    private void FixFileItemUpButton_Click(object? sender, EventArgs e)
    {
        MoveSelectedRow(dgvFixfile, -1);
    }

    private void FixFileItemDownButton_Click(object? sender, EventArgs e)
    {
        MoveSelectedRow(dgvFixfile, 1);
    }

    /// <summary>
    /// Returns true for every name it owns, even when nothing happened (FixDelBtn with no current
    /// row), so later handlers never see these names.
    /// </summary>
    private bool HandleFixFileToolButton(CollapseButtonClickEventArgs e)
    {
        switch (e.Value.Name)
        {
            case "BtnEdit":
                OpenParameterTransferDialog();
                return true;
            case "FixAddBtn":
                AddTextFieldsFromParameters();
                return true;
            case "FixDelBtn":
                if (dgvFixfile.CurrentRow != null)
                {
                    RemoveField();
                }

                return true;
            case "FixItemUp":
                MoveSelectedRow(dgvFixfile, -1);
                return true;
            case "FixItemDown":
                MoveSelectedRow(dgvFixfile, 1);
                return true;
            default:
                return false;
        }
    }

    private bool HandleTreeToolButton(CollapseButtonClickEventArgs e)
    {
        switch (e.Value.Name)
        {
            case "Tab2EditBtn":
                OpenStatSelectionDialog();
                return true;
            case "TabSwitchBtn":
                ToggleHeaderDisplayMode();
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Always returns false, so every name reaching it falls through to the summary handler.
    /// </summary>
    private bool HandlePlotToolButton(CollapseButtonClickEventArgs e)
    {
        _ = e.Value.Name;
        return false;
    }

    private bool HandleSummaryToolButton(CollapseButtonClickEventArgs e)
    {
        if (e.Value.Name != "CalSwitchBtn")
        {
            return false;
        }

        // While _suppressSummaryToggle is set, a CalSwitchBtn click is still claimed but does not
        // toggle the summary section.
        if (_suppressSummaryToggle)
        {
            return true;
        }

        ToggleSummarySection(e.Value.Checked);
        return true;
    }

    private void Fixfile_CommandRequested(object? sender, SectionEditorCommandEventArgs e)
    {
        HandleSectionEditorCommand(sender, e);
    }

    /// <summary>
    /// Commands tied to one plot come from a PlotBoxEditorForm, whose NodeId selects the workbench
    /// node and its cached plot. Other senders only get the form-wide behaviour.
    /// </summary>
    private void HandleSectionEditorCommand(object? sender, SectionEditorCommandEventArgs e)
    {
        switch (e.Kind)
        {
            case SectionEditorCommandKind.OpenParameterTransfer:
                OpenParameterTransferDialog();
                break;
            case SectionEditorCommandKind.ToggleHeaderDisplay:
                ToggleHeaderDisplayMode();
                break;
            case SectionEditorCommandKind.RedrawPreview:
                // The selection is synced from the node before its cache entry is dropped. DrawAll
                // then uses the node's settings, and the forced refresh rebuilds that plot instead
                // of reusing a cached one.
                if (sender is PlotBoxEditorForm redrawForm)
                {
                    SyncPlotSelectionFromWorkbenchNode(redrawForm.NodeId);
                    _workbenchPlotCache.Remove(redrawForm.NodeId);
                }
                DrawAll();
                RefreshPreview(force: true);
                break;
            // Unlike RedrawPreview, this only drops the node's cached plot and refreshes without
            // forcing; it does not run DrawAll.
            case SectionEditorCommandKind.ApplyPlotChanges:
                if (sender is PlotBoxEditorForm applyForm)
                {
                    _workbenchPlotCache.Remove(applyForm.NodeId);
                }
                RefreshPreview(force: false);
                break;
            case SectionEditorCommandKind.OpenCyclicCurveAnalysis:
                if (sender is PlotBoxEditorForm cyclicForm)
                {
                    SyncPlotSelectionFromWorkbenchNode(cyclicForm.NodeId);
                }
                ToggleCyclicCurveAnalysis();
                break;
            case SectionEditorCommandKind.AxisSelectionChanged:
                if (sender is PlotBoxEditorForm axisForm)
                {
                    PlotBoxEditorControl editorControl = axisForm.Editor;
                    // The unit combos are repopulated inside SuppressAxisEvents so their change
                    // events do not fire while the items are being rebuilt.
                    SuppressAxisEvents(() =>
                    {
                        RefreshAxisUnits(editorControl.XAxisComboBox, editorControl.XAxisUnitComboBox, isXAxis: true);
                        RefreshAxisUnits(editorControl.YAxisComboBox, editorControl.YAxisUnitComboBox, isXAxis: false);
                    });
                    // A channel id is replaced only when the combo text resolves to one;
                    // unresolved text keeps the previous _xChan or _yChan.
                    if (TryResolveChannelId(editorControl.XAxisComboBox.Text?.Trim() ?? string.Empty, out int xChan))
                    {
                        _xChan = xChan;
                    }
                    if (TryResolveChannelId(editorControl.YAxisComboBox.Text?.Trim() ?? string.Empty, out int yChan))
                    {
                        _yChan = yChan;
                    }

                    // Any cyclic overlay is discarded when the axes change. Turning it back on
                    // runs the force/displacement axis check again.
                    ClearCyclicCurveAnalysis();

                    // The editor's current state is saved back into the node after the channels
                    // are updated.
                    axisForm.UpdateNodeData(editorControl.SaveData());
                }
                break;
            case SectionEditorCommandKind.ToggleFeatureDots:
                if (sender is PlotBoxEditorForm featureForm)
                {
                    // For a plot editor the dot setting lives in the node data, so it is pushed
                    // and then synced into form state. Other senders set the form-wide flag
                    // directly, and a null IsChecked keeps the current value.
                    featureForm.UpdateNodeData(featureForm.Data);
                    SyncPlotSelectionFromWorkbenchNode(featureForm.NodeId);
                }
                else
                {
                    _showFeatureDots = e.IsChecked ?? _showFeatureDots;
                }

                DrawAll();
                RefreshPreview(force: true);
                break;
            case SectionEditorCommandKind.ToggleSummarySection:
                ToggleSummarySection(e.IsChecked ?? _showSummaryStats);
                break;
            case SectionEditorCommandKind.ChangeHeaderLogo:
                PromptChangeLogo();
                // The header section is rewritten from form state before the container data is
                // synced, so the tree node carries the newly chosen logo.
                WriteWorkbenchSectionData(SectionNodeType.Header, BuildHeaderSectionData());
                SyncWorkbenchContainerDataFromState();
                RefreshPreview(force: false);
                break;
            case SectionEditorCommandKind.EditReportTime:
                PromptChangeReportTime();
                WriteWorkbenchSectionData(SectionNodeType.PageSettings, BuildPageSettingsSectionData());
                SyncWorkbenchContainerDataFromState();
                RefreshPreview(force: false);
                break;
            case SectionEditorCommandKind.OpenReportSettings:
                ShowReportSettingsPanel();
                break;
            // Claimed but deliberately does nothing here.
            case SectionEditorCommandKind.OpenStatSelection:
                break;
        }
    }

    /// <summary>
    /// Only the average curve is added. Each point is mapped onto the plot axes through
    /// ToCyclicPlotPoint with the caller's scales.
    /// </summary>
    private static void AppendCyclicCurveAnalysisSeries(
        PlotModel model,
        CyclicForceDisplacementResult result,
        bool displacementOnXAxis,
        double xScale,
        double yScale)
    {
        var averageSeries = new LineSeries
        {
            Title = LocalizationProvider.T("CyclicCurveAnalysisAverageCurve"),
            Color = OxyColors.Firebrick,
            StrokeThickness = 2.8,
            LineStyle = LineStyle.Solid
        };

        foreach (CyclicForceDisplacementAveragePoint point in result.AverageCurve)
        {
            averageSeries.Points.Add(ToCyclicPlotPoint(point.Displacement, point.AverageForce, displacementOnXAxis, xScale, yScale));
        }

        model.Series.Add(averageSeries);

    }

    /// <summary>
    /// 将循环平均数据点转换为绘图坐标。
    /// 父方法 <see cref="AppendCyclicCurveAnalysisSeries"/> 读入的数据固定是
    /// <c>Displacement</c> 与 <c>AverageForce</c>（试验机单位），因此这里
    /// 再按 X/Y 轴把它们分别放到正确的位置上，并把绘图系数
    /// <paramref name="xScale"/> / <paramref name="yScale"/> 施加到各自的值上。
    /// </summary>
    /// <param name="displacement">平均曲线点的位移值（试验机单位）。</param>
    /// <param name="force">平均曲线点的力值（试验机单位）。</param>
    /// <param name="displacementOnXAxis">位移是否落在 X 轴上。</param>
    /// <param name="xScale">施加在 X 轴值上的绘图系数。</param>
    /// <param name="yScale">施加在 Y 轴值上的绘图系数。</param>
    private static DataPoint ToCyclicPlotPoint(
        double displacement,
        double force,
        bool displacementOnXAxis,
        double xScale,
        double yScale)
    {
        // Displacement 2 and force 10 with xScale 0.5 and yScale 0.001 give (1, 0.01) when
        // displacement is on X, and (5, 0.002) otherwise.
        return displacementOnXAxis
            ? new DataPoint(displacement * xScale, force * yScale)
            : new DataPoint(force * xScale, displacement * yScale);
    }

    /// <summary>
    /// 切换编辑器内的循环曲线分析覆盖层。
    /// </summary>
    private void ToggleCyclicCurveAnalysis()
    {
        // A second call turns the overlay off, discards the result, and redraws.
        if (_showCyclicCurveAnalysis)
        {
            _showCyclicCurveAnalysis = false;
            _cyclicCurveAnalysisResult = null;
            DrawAll();
            RefreshPreview(force: true);
            return;
        }

        // The preconditions are checked in order: report data can be rebuilt, then the axes are
        // force and displacement. Each failure shows a message and leaves the overlay off.
        if (!CanRebuildReportData)
        {
            ShowInfo("InfoLoadDatabaseBeforeAction", LocalizationProvider.T("CyclicCurveAnalysisTitle"));
            return;
        }

        if (!IsForceDisplacementAxes())
        {
            ShowInfo("InfoCyclicRequiresForceDisplacementAxes");
            return;
        }

        try
        {
            EnsureModuleDataLoaded();

            // Only the first sample's test number is analysed.
            if (!TryBuildCyclicAnalysisPoints(_samples[0].TestNo, out List<CyclicForceDisplacementPoint> points))
            {
                ShowInfo("InfoCyclicCurveDataUnavailable");
                return;
            }

            // A failed analysis reports result.Error and leaves the previous state untouched.
            CyclicForceDisplacementResult result = new CyclicForceDisplacementAnalyzer().Analyze(points);
            if (!result.Succeeded)
            {
                ShowInfo("CyclicCurveAnalysisFailure", result.Error);
                return;
            }

            // The result is stored before the flag is set and the export button shown, because
            // DrawAll reads both when drawing the overlay.
            _cyclicCurveAnalysisResult = result;
            _showCyclicCurveAnalysis = true;
            ExportCyclicExcel.Visible = true;
            ExportCyclicExcel.Enabled = true;
            DrawAll();
            RefreshPreview(force: true);
        }
        catch (Exception ex)
        {
            ShowError("ErrorCyclicCurveAnalysis", ex.Message);
        }
    }

    private bool IsForceDisplacementAxes()
    {
        // Either orientation is accepted: displacement on X with load on Y, or the reverse.
        return (_xChan == ModuleDeclare.CD_POSI && _yChan == ModuleDeclare.CD_LOAD) || (_xChan == ModuleDeclare.CD_LOAD && _yChan == ModuleDeclare.CD_POSI);
    }

    private void ClearCyclicCurveAnalysis()
    {
        _showCyclicCurveAnalysis = false;
        _cyclicCurveAnalysisResult = null;
        // The export button is checked for null before it is hidden and disabled.
        if (ExportCyclicExcel != null)
        {
            ExportCyclicExcel.Visible = false;
            ExportCyclicExcel.Enabled = false;
        }
    }

    private void ExportCyclicCurveAnalysisExcel()
    {
        // Nothing is exported unless the overlay is shown and holds a successful result.
        if (!_showCyclicCurveAnalysis || _cyclicCurveAnalysisResult?.Succeeded != true)
        {
            return;
        }

        try
        {
            if (!TryGetAxisSelection(out _, out string xUnit, out _, out string yUnit))
            {
                ShowInfo("InfoSelectAxis");
                return;
            }

            // Each quantity takes its unit from whichever axis carries its channel, which relies
            // on the axes being force and displacement.
            string displacementUnit = _xChan == ModuleDeclare.CD_POSI ? xUnit : yUnit;
            string forceUnit = _xChan == ModuleDeclare.CD_LOAD ? xUnit : yUnit;
            // A scale is the inverse of the unit coefficient, so a coefficient of 1000 gives
            // 0.001. Math.Max with double.Epsilon keeps a zero or negative coefficient from
            // reaching the division.
            double displacementScale = 1d / Math.Max(GetSelectedUnitCoefficient(ModuleDeclare.CD_POSI, displacementUnit, 1d), double.Epsilon);
            double forceScale = 1d / Math.Max(GetSelectedUnitCoefficient(ModuleDeclare.CD_LOAD, forceUnit, 1d), double.Epsilon);

            using SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = LocalizationProvider.T("ExportExcelTitle"),
                Filter = LocalizationProvider.T("ExportExcelFilter"),
                FileName = $"{ModuleDeclare.fileNameWithoutExtension}_cyclic_{DateTime.Now:ddMMyy_HHmmss}.xlsx"
            };

            if (saveFileDialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            CyclicForceDisplacementExcelExporter.Export(
                saveFileDialog.FileName,
                _cyclicCurveAnalysisResult,
                displacementScale,
                forceScale,
                displacementUnit,
                forceUnit);
            ShowInfo("InfoCyclicCurveExportSuccess", saveFileDialog.FileName);
        }
        catch (Exception ex)
        {
            ShowError("ErrorCyclicCurveExport", ex.Message);
        }
    }

    private void ExportCyclicExcel_Click(object? sender, EventArgs e)
    {
        ExportCyclicCurveAnalysisExcel();
    }

    /// <summary>
    /// Test numbers are compared as invariant-culture strings, ignoring case. The first curve with
    /// a matching TestNo and at least one sample is used, and each sample becomes a (time,
    /// position, load) point. When no curve matches, the method returns false with an empty list.
    /// </summary>
    private static bool TryBuildCyclicAnalysisPoints(
        int testNo,
        out List<CyclicForceDisplacementPoint> points)
    {
        string requestedTestNo = testNo.ToString(CultureInfo.InvariantCulture);

        foreach (CurveInnerStruct curve in ModuleDeclare.MainCurve)
        {
            if (!string.Equals(
                    curve.TestNo,
                    requestedTestNo,
                    StringComparison.OrdinalIgnoreCase) ||
                curve.SampleData is not { Count: > 0 })
            {
                continue;
            }

            points = curve.SampleData
                .Select(item => new CyclicForceDisplacementPoint(
                    item.fPlayTime,
                    item.fPositionValue,
                    item.fLoadValue))
                .ToList();
            return points.Count > 0;
        }

        points = new List<CyclicForceDisplacementPoint>();
        return false;
    }

    /// <summary>
    /// The options are saved before being assigned. If saving throws, _printOptions keeps its old
    /// value and the preview is not refreshed.
    /// </summary>
    private void ShowReportSettingsPanel()
    {
        using ReportSettingsDialog dialog = new(_printOptions);
        if (dialog.ShowDialog(this) != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        try
        {
            _preferencesStore.SavePrinting(dialog.Options);
            _printOptions = dialog.Options;
        }
        catch (Exception ex)
        {
            ShowWarning("ErrorPreferences", ex.Message);
            return;
        }

        RefreshPreview(force: false);
    }

    /// <summary>
    /// The document is the template's workbench cloned when it has sections, otherwise a default
    /// built from the template's config JSON. It is then normalized and given a title node. After
    /// loading it into the editor, header, page-settings and footer state are read back from its
    /// nodes, so these sync calls must follow LoadDocument.
    /// </summary>
    private void LoadWorkbenchForActiveTemplate()
    {
        if (sectionTreeEditor == null)
        {
            return;
        }

        _workbenchDocument = CloneWorkbenchDocument(_activeTemplate?.Workbench) ??
            ReportWorkbenchDocumentFactory.CreateDefault(ParseConfigAsJson(_activeTemplate?.ConfigJson));
        ReportWorkbenchDocumentFactory.MovePageSettingsBeforeHeaderForLegacyDefaults(_workbenchDocument);
        // A document without settings falls back to the template's config JSON, when there is any.
        if (_workbenchDocument.Settings is null)
        {
            if (!string.IsNullOrWhiteSpace(_activeTemplate?.ConfigJson))
            {
                _workbenchDocument.Settings = ParseConfigAsJson(_activeTemplate.ConfigJson);
            }
        }
        ReportWorkbenchDocumentFactory.EnsureReportTitleNode(_workbenchDocument);
        sectionTreeEditor.LoadDocument(_workbenchDocument);
        SyncHeaderStateFromWorkbenchNode();
        SyncPageSettingsStateFromWorkbenchNode();
        SyncFooterStateFromWorkbenchNode();
    }

    /// <summary>
    /// Returns null when the source has no sections, which makes the caller build a default
    /// document. Settings are deep-copied through a JSON round trip and each section through Clone,
    /// so editing the document does not change the template.
    /// </summary>
    private static ReportWorkbenchDocument? CloneWorkbenchDocument(ReportWorkbenchDocument? source)
    {
        if (source?.Sections is not { Count: > 0 })
        {
            return null;
        }

        return new ReportWorkbenchDocument
        {
            SchemaVersion = source.SchemaVersion,
            Settings = source.Settings == null ? null : System.Text.Json.Nodes.JsonNode.Parse(source.Settings.ToJsonString()) as System.Text.Json.Nodes.JsonObject,
            Sections = source.Sections.Select(section => section.Clone()).ToList()
        };
    }

    /// <summary>
    /// Malformed JSON, or JSON whose root is not an object, gives null instead of throwing.
    /// </summary>
    private static System.Text.Json.Nodes.JsonObject? ParseConfigAsJson(string? configJson)
    {
        try
        {
            return string.IsNullOrWhiteSpace(configJson)
                ? null
                : System.Text.Json.Nodes.JsonNode.Parse(configJson) as System.Text.Json.Nodes.JsonObject;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A direction of -1 moves the current row up and +1 moves it down, by reordering the bound
    /// list rather than the grid rows.
    /// </summary>
    private void MoveSelectedRow(System.Windows.Forms.DataGridView grid, int direction)
    {
        if (grid.CurrentRow == null || grid.CurrentRow.IsNewRow)
        {
            return;
        }

        BindingList<FieldViewModel>? list = _binding.DataSource as BindingList<FieldViewModel>;
        if (list == null)
        {
            return;
        }

        int rowIndex = grid.CurrentRow.Index;
        int targetIndex = rowIndex + direction;
        // When users can add rows, the grid's last row is the new-row placeholder and is excluded.
        // Five grid rows including it allow targets up to index 3.
        int allowMaxIndex = grid.Rows.Count - (grid.AllowUserToAddRows ? 2 : 1);
        if (targetIndex < 0 || targetIndex > allowMaxIndex)
        {
            return;
        }

        // The move is also bounded by the list, in case the grid and the bound list differ in
        // length.
        if (targetIndex >= list.Count || rowIndex >= list.Count)
        {
            return;
        }

        FieldViewModel item = list[rowIndex];
        // Removing first and then inserting at the target swaps neighbours. Moving index 2 down
        // removes it and reinserts it at 3, after the item that was at 3.
        list.RemoveAt(rowIndex);
        list.Insert(targetIndex, item);
        // Focus stays in the same column and the grid scrolls so the moved row is the first one
        // visible.
        int focusColumn = Math.Max(0, grid.CurrentCell?.ColumnIndex ?? 0);
        grid.CurrentCell = grid.Rows[targetIndex].Cells[focusColumn];
        grid.FirstDisplayedScrollingRowIndex = Math.Max(0, targetIndex);
    }
}
